/*
 * Counts up and down toward a threshold, shows the player how many steps remain, and fires a
 * completion once when the threshold is reached. Count keeps the total at zero or above and raises
 * OnCount on every call. On the first reach it plays a sound or shows a message chosen by
 * CustomMessage, then raises OnCountReached. Reset re-arms it.
 */
using Localization;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;

public class Counter : MELDEVO_ScriptingEntity_base
{
    public int countTo = 3;
    private int count = 0;
    private bool countReached = false;
    public string CustomMessage;

    public UnityEvent<int> OnCount;
    public UnityEvent OnCountReached;

    public void Count(int amount)
    {
        count += amount;
        // Counting down from 0 stays at 0 instead of going negative.
        if(count < 0)
            count = 0;
        
        // With countTo 3 and count 1, this shows "2" followed by the localized more_to_go text.
        if(count < countTo)
            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay(
                (countTo - count) + " " + "more_to_go".Localized(), false, true, false);
        
        OnCount?.Invoke(count);

        // countReached makes completion fire once. Counting past the threshold, or dropping below
        // it and climbing back, does not fire it again until Reset.
        if (count >= countTo && !countReached)
        {
            countReached = true;

            // secret_revealed plays a sound instead of showing text. A null or empty value falls
            // back to the sequence_complete text, and any other value is shown as is.
            if (CustomMessage == 
                "secret_revealed")
            {
                PPRHD_Music.Instance.PlaySound("event:/SFX/UI/SecretAppearSomewhere", Vector3.zero, false);
            }
            else if(string.IsNullOrEmpty(CustomMessage))
                DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay(
                    "sequence_complete", false, true, false);
            else
                DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay(
                    CustomMessage, false, true, false);
            
            OnCountReached?.Invoke();
        }
    }
    
    public void SimpleCountUp()
    {
        Count(1);
    }
    
    public void SimpleCountDown()
    {
        Count(-1);
    }
    
    public new void Reset()
    {
        count = 0;
        countReached = false;
    }
}
