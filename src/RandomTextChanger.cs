/*
 * Cycles a 3D text through the configured list in order. Each message shows for showTextTime, then
 * a placeholder shows for textChangePause, with a sound at each change. The list is refilled once
 * it is exhausted, so the sequence repeats.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RandomTextChanger : MonoBehaviour
{
    public TextMeshPro textMeshProUGUI;
    public float showTextTime = 5f;
    public float textChangePause = 2f;

    public List<string> texts = new List<string>();

    private List<string> remainingTexts;

    private bool changingText = false;
    private int currentIndex = 0;
    
    [FMODUnity.EventRef]
    public string ChangeTextSound = "event:/SFX/Level/DigitalMessageBoardChange";

    void Start()
    {
        for (int i = 0; i < texts.Count; i++)
        {
            // Turns the two-character sequence backslash-n into a real line break.
            texts[i] = texts[i].Replace("\\n", "\n");
        }
        
        remainingTexts = new List<string>(texts);
        currentIndex = 0;
        // An empty texts list throws here. The first text appears at once, and the coroutine's
        // first pass shows it again because remainingTexts still starts with it.
        textMeshProUGUI.text = texts[currentIndex];
        StartCoroutine(ChangeTextCoroutine());
    }

    IEnumerator ChangeTextCoroutine()
    {
        while (true)
        {
            GameSounds.Instance.PlayOneShot(ChangeTextSound, transform.position);

            if (remainingTexts.Count > 0)
            {
                textMeshProUGUI.text = remainingTexts[0];
                remainingTexts.RemoveAt(0);
            }
            else
            {
                remainingTexts = new List<string>(texts);
                textMeshProUGUI.text = remainingTexts[0];
                remainingTexts.RemoveAt(0);
            }
            
            yield return new WaitForSeconds(showTextTime);
            textMeshProUGUI.text = "??????";
            GameSounds.Instance.PlayOneShot(ChangeTextSound, transform.position);
            
            yield return new WaitForSeconds(textChangePause);
        }
    }
}
