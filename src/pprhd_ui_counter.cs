/*
 * Shows an objective with a count toward a target on a fading UI panel. InitObjectiveCounter
 * resets the count and shows the panel, and count_progress adds one. Update redraws the text each
 * frame. Once the count reaches the target, it shows the completion text in green and raises the
 * relay and the UnityEvent. Without autoInitiate the panel stays invisible until
 * InitObjectiveCounter is called.
 */
using Sigtrap.Relays;
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;

public class pprhd_ui_counter : MonoBehaviour
{
    public int max_count;
    public bool autoInitiate;

    public string objective_text = "objective_text";
    public TextMeshProUGUI objectiveText;
    public TextMeshProUGUI counterText;

    public Relay onReachedMax = new Relay();

    public UnityEvent onReachedMaxUnity = new UnityEvent();

    private int current_count;
    private bool objInitiated;
    private bool isReachedMax;
    private CanvasGroup myGroup;

    // Start is called before the first frame update
    void Start()
    {
        myGroup = GetComponent<CanvasGroup>();
        if (!autoInitiate)
        {
            myGroup.alpha = 0;
        }

        if (autoInitiate)
        {
            InitObjectiveCounter(objective_text, max_count);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!objInitiated)
        {
            return;
        }

        if (isReachedMax)
        {
            return;
        }

        objectiveText.text = objective_text;
        // For example, a count of 2 out of 5 shows 2 in white, then a small "out of", then 5 at
        // half size.
        counterText.text =
            "<color=white>" + current_count + "</color><size=25%>out of</size><size=50%>" + max_count + "</size>";

        // Completion needs the count to reach or pass max_count. It runs once, because isReachedMax stops all later
        // updates. With max_count 0 it completes on the first frame.
        if (current_count >= max_count)
        {
            GameSounds.Instance.PlayOneShotAttached("event:/SFX/Level/Pillars/Start", gameObject);
            isReachedMax = true;
            counterText.text = "اكتمل";
            counterText.color = Color.green;
            onReachedMax.Dispatch();
            onReachedMaxUnity.Invoke();
        }
    }

    /// <summary>
    /// Uses myGroup, so it relies on Start having assigned it first.
    /// </summary>
    public void InitObjectiveCounter(string objText, int maxCount)
    {
        GameSounds.Instance.PlayOneShotAttached("event:/SFX/Level/Door/VaultDoorBigClose", gameObject);
        myGroup.DOFade(1f, 1f);
        current_count = 0;
        counterText.color = Color.white;
        isReachedMax = false;
        objective_text = objText;
        max_count = maxCount;
        objInitiated = true;
    }

    public void count_progress()
    {
        GameSounds.Instance.PlayOneShotAttached("event:/SFX/Level/Switches/ActivateSwitch", gameObject);
        // Only the number changes here; the text and the completion check follow on the next
        // Update.
        current_count++;
    }

    public void HideCounter()
    {
        // Only fades the panel out; the counter stays initiated and keeps updating.
        myGroup.DOFade(0f, 1f);
    }
}
