/*
 * Reveals a row of level images at the end of a level. ShowWhatAlreadyShoudBeShown hides every
 * image, then shows those whose object names mark earlier levels. ShowFinalImages runs a timed
 * sequence at most once per component: a 3-2-1 countdown, then images revealed one by one with
 * sounds, then the continue prompt.
 */
using System.Collections;
using System.Collections.Generic;
using Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelEndFinalImagePanel : MonoBehaviour
{
    public List<Image> Images;
    public TextMeshProUGUI countdownText;
    public GameObject continueText;

    private bool _alreadyStarted;

    public void ShowWhatAlreadyShoudBeShown(int levelNumber)
    {
        foreach (Image image in Images)
        {
            image.gameObject.SetActive(false);
        }

        // Indices run from 0 to levelNumber-1, so for levelNumber 2 the names containing lvl0 and
        // lvl1 are shown and the current level's own image stays hidden.
        for (int i = 0; i < levelNumber; ++i) //start level at 0
        {
            SetActiveImagesWithLevelInName(i);
        }
    }

    public void ShowFinalImages(int thislevelNumber)
    {
        // The flag is never cleared, so a second call on the same component does nothing even
        // after the sequence has ended.
        if (_alreadyStarted) return;
        _alreadyStarted = true;

        StartCoroutine(Countdown(thislevelNumber));
        
    }

    IEnumerator Countdown(int levelNumber)
    {
        foreach (Image image in Images)
            image.SetActive(false);
        // Shows "3...", "2...", "1..." one second apart, so the reveal starts three seconds after
        // the call.
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString() + "...";
            //sound
            GameSounds.Instance?.PlayOneShot("event:/SFX/UI/RollingNumber");
            yield return new WaitForSeconds(1);
        }
        countdownText.gameObject.SetActive(false);

        // Images are taken by list index here, not by name; with levelNumber 3, indices 0 to 2
        // appear 0.5 s apart and the prompt follows a second later, 5.5 s after the start in all.
        for (int i = 0; i < levelNumber; i++)
        {
            Images[i].gameObject.SetActive(true);
            // The last image plays the letter sound only when a start-info instance exists and
            // this level is not the final one.
            if (i < levelNumber - 1)
            {
                GameSounds.Instance?.PlayOneShot("event:/SFX/UI/LetterAppear");
            }
            else if (PPRHD_info_player_start.Instance && !PPRHD_info_player_start.Instance.thisLevelIsFinal)
            {
                GameSounds.Instance?.PlayOneShot("event:/SFX/UI/LetterAppear");
            }
                
            yield return new WaitForSeconds(0.5f);
        }
        yield return new WaitForSeconds(1f);
        continueText.SetActive(true);
        GameSounds.Instance?.PlayOneShot("event:/SFX/UI/SentenceAppear");
    }

    void SetActiveImagesWithLevelInName(int levelNumber)
    {
        // Matching is by substring, so an image named Icon_lvl2 turns on when the loop reaches 2.
        string imageName = "lvl" + levelNumber.ToString();
        foreach (Image image in Images)
        {
            if (image.gameObject.name.Contains(imageName))
            {
                image.gameObject.SetActive(true);
            }
        }
    }


}
