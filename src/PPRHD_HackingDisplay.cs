/*
 * Drives a hackable computer screen through three power states (off, good and bad), each of which
 * swaps its graphics, log text, light and sound and raises a matching UnityEvent. Drawing switches
 * it to good, and erasing switches it to off. The good state fires GoodPower only after a
 * compilation timer, whose per-frame callback animates dots in the log and then shows the final
 * message. Start silently reapplies the inspector-set State after half a second. With
 * LockAfterSucces on, reaching successState locks the display, so later switches are ignored, and
 * the locked screen replaces the default one when compilation ends.
 */
using Assets.Scripts.Utils;
using FMODUnity;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using Saves;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;
using Zenject;

public class PPRHD_HackingDisplay : PPRHD_DrawableObjectBase
{
    public string UsePressedText = "";

    public string SuccesMessage = "";

    public string CustomMessage;

    public PPRHD_HackDisplayPower State;

    /// <summary>
    /// Once set, SwitchState returns immediately and OnUpdateCompiling shows the locked screen;
    /// nothing in this class clears it.
    /// </summary>
    private bool locked;

    public bool LockAfterSucces;

    public GameObject DisplayDefault;

    public GameObject LockedDisplay;

    public TextMeshPro LockedDisplayText;

    public string LockedDisplayMessage = "";

    public TextMeshPro Log;

    public float compilationTime = 4f;

    public PPRHD_HackDisplayPower successState = PPRHD_HackDisplayPower.good;

    [SLevelScript("On Good Power", Category = "Power")]
    public UnityEvent GoodPower;

    public UnityEvent BadPower;

    [SLevelScript("On Off Power", Category = "Power")]
    public UnityEvent OffPower;

    public GameObject Graphics_Good;

    public GameObject LightGood;

    public GameObject Graphics_Good_FromStart;

    public GameObject Graphics_Bad;

    private Timer GoodPowerTimer;
    private float timer;
    private int dotCount;
    private string dots = "";

    
    [Inject]
    private void Construct()
    {
    }

    protected override void Start()
    {
        base.Start();
        // After a half-second delay, this reapplies the inspector-chosen State with NoSound set.
        // For good, it shows the from-start graphics instead of the normal good ones, though the
        // compilation timer still runs and fires GoodPower.
        Timer.Register(0.5f, () =>
        {
            SwitchState(State, false, true);
            if (State == PPRHD_HackDisplayPower.good)
            {
                Graphics_Good.SetActive(false);
                Graphics_Good_FromStart.SetActive(true);
            }
        });
    }
    
    private void SwitchState(PPRHD_HackDisplayPower state, bool fromSave = false, bool NoSound = false)
    {
        if (locked)
            return;

        // With LockAfterSucces on, entering successState locks the display and untags the object.
        // The lock is taken before the switch is applied, so this transition still completes and
        // only later ones are ignored.
        if (LockAfterSucces && successState == state)
        {
            locked = true;
            tag = "Untagged";
        }

        if (!NoSound)
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/Level/Computer/ComputerMessageChange", transform.position);
        }

        switch (state)
        {
            case PPRHD_HackDisplayPower.no:
                State = PPRHD_HackDisplayPower.no;
                Graphics_Good.SetActive(false);
                Graphics_Bad.SetActive(false);
                GoodPowerTimer?.Cancel();
                OffPower?.Invoke();
                LightGood.SetActive(false);
                Log.text = "خطأ في التجميع";
                
                if (!NoSound)
                {
                    GameSounds.Instance.PlayOneShot(
                        "event:/SFX/Audiologs/Release/Computer/ComputerHacks_FailCompilationError", transform.position);
                }
                
                // alreadyDrawn mirrors the power state: it is false when off and true for good and
                // bad, which is what Draw and Eraze test.
                alreadyDrawn = false;
                break;
            case PPRHD_HackDisplayPower.good:
                State = PPRHD_HackDisplayPower.good;
                Graphics_Good.SetActive(true);
                Graphics_Bad.SetActive(false);
                Log.text = "ماذا؟ جارٍ التجميع";
                
                if (!NoSound)
                {
                    GameSounds.Instance.PlayOneShot(
                        "event:/SFX/Audiologs/Release/Computer/ComputerHacks_Compilation", transform.position);
                }
                
                alreadyDrawn = true;
                GoodPowerTimer?.Cancel();
                // Any earlier compilation is cancelled first, so only one completion can fire.
                // OnUpdateCompiling runs each frame until compilationTime seconds pass, and then
                // the callback raises GoodPower and turns on the light.
                GoodPowerTimer = Timer.Register(compilationTime,
                    () =>
                    {
                        GoodPower?.Invoke();
                        LightGood.SetActive(true);

                        // The story message is skipped while a save is being loaded and when
                        // SuccesMessage is empty.
                        if (SuccesMessage != "" && IsLoadingSave == false)
                        {
                            Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(SuccesMessage, false, 1f);
                        }
                        
                        if (!NoSound)
                        {
                            // Picks one of two permission-granted sounds with even odds.
                            if (RandomUtil.GetChance(50))
                            {
                                GameSounds.Instance.PlayOneShot(
                                    "event:/SFX/Audiologs/Release/Computer/ComputerHacks_SuccesPermissionGranted",
                                    transform.position);
                            }
                            else
                            {
                                GameSounds.Instance.PlayOneShot(
                                    "event:/SFX/Audiologs/Release/Computer/ComputerHacks_WhateverPermissionGranted",
                                    transform.position);
                            }
                        }
                    },
                    OnUpdateCompiling);
                break;
            case PPRHD_HackDisplayPower.bad:
                State = PPRHD_HackDisplayPower.bad;
                Graphics_Good.SetActive(false);
                Graphics_Bad.SetActive(true);
                BadPower?.Invoke();
                GoodPowerTimer?.Cancel();
                alreadyDrawn = true;
                LightGood.SetActive(false);
                Log.text = "إغلاق تام!!!";
                
                if (!NoSound)
                {
                    GameSounds.Instance.PlayOneShot(
                        "event:/SFX/Audiologs/Release/Computer/ComputerHacks_FailPermissionRevoked", transform.position);
                }
                
                break;
        }
    }

    /// <summary>
    /// Per-frame callback of the compilation timer; it redraws the log with a growing dot trail
    /// every 0.2 seconds of accumulated frame time.
    /// </summary>
    private void OnUpdateCompiling(float f)
    {
        timer += Time.deltaTime;

        if (timer >= 0.2f)
        {
            for (int i = 0; i < dotCount; i++)
            {
                dots += ".";
            }

            Log.text = "ماذا؟ جارٍ التجميع" + dots;
            // dotCount cycles 1, 2, 3, 1. Starting from 0, the first tick shows no dots and sets
            // 1; then 1 gives 2, 2 gives 3, and 3 % 3 + 1 gives 1 again.
            dotCount = dotCount % 3 + 1;
            dots = "";
            timer = 0f;
        }

        // Once the time reported by the timer reaches compilationTime, the final message replaces
        // the dots; the message-change sound plays only for the default text.
        if (f >= compilationTime)
        {
            if (CustomMessage != "")
            {
                Log.text = CustomMessage;
            }
            else
            {
                Log.text = "حسنًا، لا يهم";
                GameSounds.Instance.PlayOneShot("event:/SFX/Level/Computer/ComputerMessageChange", transform.position);
            }

            // A display locked by this success swaps to the locked screen, using
            // LockedDisplayMessage only when one is set.
            if (locked)
            {
                DisplayDefault.SetActive(false);
                LockedDisplay.SetActive(true);

                if (LockedDisplayMessage != "")
                {
                    LockedDisplayText.text = LockedDisplayMessage;
                }
            }
        }
    }

    /// <summary>
    /// Acts only from the undrawn state: it marks the display drawn and starts the good state with
    /// sound.
    /// </summary>
    public override void Draw(bool silent = false)
    {
        if (alreadyDrawn)
            return;

        alreadyDrawn = true;
        DrawnOrErasedOnce = true;
        SwitchState(PPRHD_HackDisplayPower.good);
    }

    /// <summary>
    /// Acts only on a drawn display: it hides the from-start graphics and switches power off, which
    /// cancels a pending compilation.
    /// </summary>
    public override void Eraze()
    {
        if (!alreadyDrawn)
            return;

        alreadyDrawn = false;
        DrawnOrErasedOnce = true;
        Graphics_Good_FromStart.SetActive(false);
        SwitchState(PPRHD_HackDisplayPower.no);
    }

    
    /// <summary>
    /// Persistence is left entirely to the base class.
    /// </summary>
    public override bool DontSave => base.DontSave;

    public override object Save()
    {
        return base.Save();
    }

    public override void Load(object data)
    {
        base.Load(data);
    }
}
