/*
 * Treats the buttons under this object as one group. Start gathers them, publishes their
 * GameObjects through ITargetsGroup.SubTargets and hooks CountPress to each button's
 * on_used_unity_event. Each use raises OneButtonPressed and shows how many presses remain. When
 * the running count reaches the number of buttons, a completion or custom message appears and
 * AllButtonsArePressed fires. Lock and unlock calls are passed on to every button in the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Gameplay;
using GarleRix.Scripting;
using UniRx;
using UnityEngine.Events;
using Zenject;

public class PPRHD_Button_Group : BaseBehaviour, ITargetsGroup
{
    public List<MELDEVO_button> Buttons;
    public string CustomMessage = "";

    [SLevelScript("On All Buttons Pressed", Category = "Buttons")]
    public UnityEvent AllButtonsArePressed;
    [SLevelScript("On One Button Pressed", Category = "Buttons")]
    public UnityEvent OneButtonPressed;
    
    private readonly ReactiveCollection<GameObject> _buttons = new();
    private int buttonPressedCount;
    
    IReadOnlyReactiveCollection<GameObject> ITargetsGroup.SubTargets => _buttons;
    
    private void Start()
    {
        // Overwrites any list set in the inspector, so only the active MELDEVO_button components
        // on this object or its children at Start are tracked.
        Buttons = GetComponentsInChildren<MELDEVO_button>().ToList();
        Buttons.Select(b => b.gameObject).AddTo(_buttons);
        
        foreach (var button in Buttons)
        {
            button.on_used_unity_event.AddListener(CountPress);
        }

        // Seeds the count with buttons already used, so a group restored with 2 of 3 used needs
        // one more press.
        buttonPressedCount = Buttons.Count(b => b.Used);
    }

    private void CountPress()
    {
        OneButtonPressed.Invoke();
        buttonPressedCount++;
        
        // With 4 buttons and 1 counted press, this shows "3 " followed by the localized more_to_go
        // text.
        PPRHD_player_feedback.Instance.DrawMessageGameplay((Buttons.Count-buttonPressedCount)+" "+Localization.LocalizationService.Localized("more_to_go"), bold: true);

        // Because this is an equality test, completion fires on the press that makes the count
        // match the list size and not on any later press.
        if (buttonPressedCount == Buttons.Count)
        {
            // With no CustomMessage the sequence_complete text is shown; the value secret_revealed
            // also plays a sound.
            if (CustomMessage == "")
            {
                PPRHD_player_feedback.Instance.DrawMessageGameplay("sequence_complete", bold: true); 
            }
            else
            {
                PPRHD_player_feedback.Instance.DrawMessageGameplay(CustomMessage, bold: true);
                if (CustomMessage == "secret_revealed")
                {
                    PPRHD_Music.Instance.PlaySound("event:/SFX/UI/SecretAppearSomewhere", Vector3.zero, false);
                }
            }
                
            AllButtonsArePressed?.Invoke();
        }

    }

    public void UnlockAllButtons()
    {
        foreach (var button in Buttons)
        {
            button.LockUnlock(false);
        }
    }
    
    public void LockAllButtons()
    {
        foreach (var button in Buttons)
        {
            button.LockUnlock(true);
        }
    }

    /// <summary>
    /// Only replaces the Buttons list; listeners and SubTargets are set up in Start alone.
    /// </summary>
    public void AddAllChildrenToTheList()
    {
        Buttons = GetComponentsInChildren<MELDEVO_button>().ToList();
    }
}
