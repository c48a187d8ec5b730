/*
 * Makes a changeable object show one letter of an alphabet, where the enum value of each letter is
 * its index in graphicsToChangeList. Each draw moves to the next letter, or jumps to
 * nextLetterAfterFirstChange when that isn't Null, and updates currentLetter to match. When a draw
 * lands on currentLetterEqualLetter, a one-second timer fires CurrentLetterEqual, and erasing
 * before then cancels it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using GarleRix.Scripting;
using UnityTimer;

public class PPRHD_DrawableLetter : PPRHD_DrawableChangableObject
{
    public enum DrawableLetter
    {
        A, B, C, D, E,
        F, G, H, I, J,
        K, L, M, N, O,
        P, Q, R, S, T,
        U, V, W, X, Y,
        /// <summary>
        /// Null marks no fixed next letter; other values must match list positions.
        /// </summary>
        Z, QuestionMark, ExclP, One, Null = 1000
    }

    public DrawableLetter currentLetter;
    public GameObject GraphicsErazed;

    [Header("Scripting")]
    public DrawableLetter currentLetterEqualLetter;
    [SLevelScript("On Letter Matched", Category = "Drawing")]
    public UnityEvent CurrentLetterEqual;
    [Header("Experimental")]
    public DrawableLetter nextLetterAfterFirstChange;

    Timer timer;
    public override void OnDrawn()
    {
        base.OnDrawn();
        GraphicsErazed.SetActive(false);
        GameSounds.Instance.PlayOneShot("event:/SFX/Pencil/LetterChange", transform.position);
        
        if (currentLetter == currentLetterEqualLetter)
        {
            // Redrawing restarts the one-second wait instead of queuing a second invoke.
            timer?.Cancel();
            timer = Timer.Register(1f, () => CurrentLetterEqual?.Invoke());
        }
    }

    public override void OnErazed()
    {
        base.OnErazed();
        // Erasing within the second after a match keeps the event from firing.
        timer?.Cancel();
        GraphicsErazed.SetActive(true);
        // The scribble overlay is turned by a random integer amount from 0 to 179 about its own
        // forward axis, so repeated erases look different.
        GraphicsErazed.transform.RotateAround(GraphicsErazed.transform.forward, Random.Range(0, 180));
    }

    protected override void Start()
    {
        base.Start();
        // Starting the index at the shown letter makes the first draw show the following one: C
        // (2) moves to D (3).
        LastUsedIndex = (int)currentLetter;
    }

    public override GameObject GetNextObjectToSpawn(List<GameObject> objects)
    {
        if (nextLetterAfterFirstChange != DrawableLetter.Null)
        {
            // While set, every draw shows this same letter instead of stepping through the
            // alphabet.
            LastUsedIndex = (int)nextLetterAfterFirstChange;
        }
        else
        {
            LastUsedIndex++;
            if (LastUsedIndex >= objects.Count)
            {
                LastUsedIndex = 0;
            }
        }

        // currentLetter follows the index, so the match check in OnDrawn sees the letter just
        // turned on.
        currentLetter = (DrawableLetter)LastUsedIndex;
        return objects[LastUsedIndex];
    }

    public void EditorSwitchLetter()
    {
        if (graphicsToChangeList.Count > 0)
        {
            foreach (var go in graphicsToChangeList)
            {
                go.SetActive(false);
            }

            // Hides every letter first, so only the newly chosen one stays visible.
            GetNextObjectToSpawn(graphicsToChangeList).SetActive(true);
        }
    }
}
