/*
 * Keeps a short on-screen log whose entries stay fully visible for messageDuration, fade out over
 * fadeDuration and then return to a pool of inactive objects. AddMessage merges repeats of the
 * same text into one entry with an xN counter, while SetMessage updates an entry in place by id.
 * Both refresh the timer of an existing entry and drop the oldest entry when maxMessages is
 * reached. Both do nothing while gatePanel is inactive. ComboLogEntry holds each entry's object,
 * fade group and last refresh time.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class ScrollingLog : MonoBehaviour
{
    public int maxMessages = 10;
    public float messageDuration = 5f;
    public float fadeDuration = 1f;

    private List<ComboLogEntry> messageQueue = new List<ComboLogEntry>();

    public GameObject logTextPrefab;
    public Transform logContent;
    public GameObject gatePanel;

    // Optional pooling (reduces allocations)
    private Stack<GameObject> entryPool = new Stack<GameObject>();

    private GameObject AcquireEntryGameObject()
    {
        // Destroyed pooled objects compare equal to null and are skipped, and a new object is
        // instantiated only when the pool runs dry.
        while (entryPool.Count > 0)
        {
            var go = entryPool.Pop();
            if (go == null) continue;

            go.transform.SetParent(logContent, false);
            // Moving to the last sibling puts reused entries at the bottom, matching their order
            // in messageQueue.
            go.transform.SetAsLastSibling();
            go.SetActive(true);
            return go;
        }

        var created = Instantiate(logTextPrefab, logContent);
        created.transform.SetAsLastSibling();
        return created;
    }

    private void ReleaseEntryGameObject(GameObject go)
    {
        if (go == null) return;

        go.SetActive(false);
        // Keep it parented under content so layout groups don’t explode,
        // but it won’t be visible.
        entryPool.Push(go);
    }

    public void AddMessage(string message)
    {
        if (gatePanel != null && !gatePanel.activeSelf)
            return;

        // Matches on text, not id, so an entry created by SetMessage whose text equals the message
        // is merged too.
        var existing = messageQueue.FirstOrDefault(x => x.text == message);

        if (existing != null)
        {
            existing.count++;
            // Example: a third identical message sets count to 3 and displays the localized text
            // followed by " x3".
            existing.AssignNewText(existing.text, existing.count);

            // Refresh timer + make it visible again
            existing.lastUpdateTime = Time.time;
            if (existing.canvasGroup != null) existing.canvasGroup.alpha = 1f;

            return;
        }

        // The oldest entry is at index 0 because entries are only appended, so eviction removes
        // the earliest added entry even if it was refreshed more recently.
        if (messageQueue.Count >= maxMessages)
            RemoveOldestMessage();

        var entry = new ComboLogEntry();
        entry.id = message;
        entry.text = message;
        entry.count = 1;

        SetupEntry(entry);
        entry.AssignNewText(entry.text, entry.count);

        entry.lastUpdateTime = Time.time;
        messageQueue.Add(entry);
    }


    public void SetMessage(string id, string displayText)
    {
        if (gatePanel != null && !gatePanel.activeSelf)
            return;

        var existing = messageQueue.FirstOrDefault(x => x.id == id);
        if (existing != null)
        {
            existing.text = displayText;
            existing.SetText(displayText);

            existing.lastUpdateTime = Time.time;
            if (existing.canvasGroup != null) existing.canvasGroup.alpha = 1f;

            return;
        }

        if (messageQueue.Count >= maxMessages)
            RemoveOldestMessage();

        var entry = new ComboLogEntry();
        entry.id = id;
        entry.text = displayText;
        entry.count = 1;

        SetupEntry(entry);
        entry.SetText(displayText);

        entry.lastUpdateTime = Time.time;
        messageQueue.Add(entry);
    }
    
    private void SetupEntry(ComboLogEntry entry)
    {
        var go = AcquireEntryGameObject();
        entry.logTextGameObject = go;

        // A prefab without a CanvasGroup still works, but its entry never fades and simply
        // vanishes when released.
        go.TryGetComponent<CanvasGroup>(out var cg);
        entry.canvasGroup = cg;
        if (cg != null) cg.alpha = 1f;
    }

    private void Update()
    {
        float now = Time.time;

        // Iterate backwards so we can safely remove
        for (int i = messageQueue.Count - 1; i >= 0; i--)
        {
            var e = messageQueue[i];
            if (e == null || e.logTextGameObject == null)
            {
                messageQueue.RemoveAt(i);
                continue;
            }

            // Example: with duration 5 and fade 1, an entry refreshed at t=10 stays opaque until
            // 15, is at 50% alpha at 15.5 and is released at 16.
            float visibleUntil = e.lastUpdateTime + messageDuration;
            if (now < visibleUntil)
            {
                if (e.canvasGroup != null) e.canvasGroup.alpha = 1f;
                continue;
            }

            float fadeT = now - visibleUntil;
            if (fadeT >= fadeDuration)
            {
                messageQueue.RemoveAt(i);
                ReleaseEntryGameObject(e.logTextGameObject);

                // prevent weird refs if something else holds it
                e.logTextGameObject = null;
                e.canvasGroup = null;
            }
            else
            {
                float fade = 1f - (fadeT / fadeDuration);
                if (e.canvasGroup != null) e.canvasGroup.alpha = fade;
            }
        }
    }

    private void RemoveOldestMessage()
    {
        if (messageQueue.Count <= 0) return;

        var oldest = messageQueue[0];
        messageQueue.RemoveAt(0);

        if (oldest != null)
        {
            ReleaseEntryGameObject(oldest.logTextGameObject);
            oldest.logTextGameObject = null;
            oldest.canvasGroup = null;
        }
    }

    public void ClearLog()
    {
        for (int i = 0; i < messageQueue.Count; i++)
        {
            var e = messageQueue[i];
            if (e == null) continue;

            // Objects go back to the pool rather than being destroyed, so later messages reuse
            // them.
            ReleaseEntryGameObject(e.logTextGameObject);
            e.logTextGameObject = null;
            e.canvasGroup = null;
        }

        messageQueue.Clear();
    }
}



public class ComboLogEntry
{
    public int count;
    public string id;
    public string text;

    public GameObject logTextGameObject;
    public CanvasGroup canvasGroup;

    public float lastUpdateTime; // when we last refreshed



    /// <summary>
    /// Localizes the stored key first and then appends the counter, so the " xN" suffix is never
    /// passed to localization.
    /// </summary>
    public void AssignNewText(string text, int counter)
    {
        var display = Localization.LocalizationService.Localized(text);
        if (counter > 1)
        {
            display += " x" + counter;
        }

        logTextGameObject.GetComponent<TextMeshProUGUI>().text = display;
    }
    
    public void SetText(string display)
    {
        // Localizes the given text with no counter suffix.
        logTextGameObject.GetComponent<TextMeshProUGUI>().text = Localization.LocalizationService.Localized(display);
    }
}
