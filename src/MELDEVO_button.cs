/*
 * In-world button that runs its configured result when the player uses it. The result is gated by
 * lock state, single use and, optionally, a keycard in the inventory. The Zenject Construct
 * registers the lore node and records the pressable part's rest position and colour. Start wires
 * OnUsePressed to the access checks, which call ButtonAction. ButtonAction marks the button used,
 * unlocks lore, fires the UnityEvent now or after ResultDelay, plays feedback, and can end the
 * level or heal. The nested State holds the locked, used and explored flags; it is the saved data
 * and also drives the lights and map markers.
 */
using System;
using DG.Tweening;
using Extensions;
using FMODUnity;
using JetBrains.Annotations;
using Lore;
using Lore.UI;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using Sigtrap.Relays;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Zenject;

public class MELDEVO_button : MELDEVO_ScriptingEntity_base, PPRHD_Usable, Saves.ISavable
{
    
    [Inject] private IMapManager mapManager;
    [Inject] private LoreMap _loreMap;
    [Inject] private IPlayer player;
    
    /// <summary>
    /// Localization key rather than display text; UsableText passes it to
    /// LocalizationService.Localized.
    /// </summary>
    public string UseButtonText = "Use";
    public string UsedTextSucces = "";
    public string UsedTextLocked = "";
    public string LoreNodeId = "";
    /// <summary>
    /// Seconds before on_used_unity_event fires; 0 or less fires it at once, while sound, shake and
    /// victory never wait for it.
    /// </summary>
    public float ResultDelay;
    
    public bool UseOnce = true;

    [Header("Graphics")]
    public bool ShakeOnUse = true;

    public MapManager.MarkerType MarkerType = MapManager.MarkerType.Button;

    [Header("Game")]
    public bool EndLevel;
    public float healAmountOnUse;
    
    public MELDEVO_button.ButtonAccessType DoorAccess = MELDEVO_button.ButtonAccessType.Generic;
    public enum ButtonAccessType {  Generic = 10, BlueKey = 31, RedKey = 32, YellowKey = 33}
    
    /// <summary>
    /// Optional. If set, it needs a Renderer (read in Construct) and a DOTweenAnimation (played on
    /// press).
    /// </summary>
    public GameObject PressableObject;
    private Vector3 PressableObjectOGpos;
    private Color PressableObjectOGColor;
    
    //Sounds
    [Header("Sound")]
    [EventRef]
    [FormerlySerializedAs("Sound")]
    public string SoundSuccess = "event:/SFX/Level/Switches/ActivateSwitch";
    [EventRef]
    public string SoundAccesDenied;

    [EventRef]
    public string SoundAfterDelay;
    
    //lights
    public GameObject GreenLight;
    /// <summary>
    /// Both lights must be assigned, or ColorLightsUpdate leaves them untouched.
    /// </summary>
    public GameObject RedLight;
    
    [SLevelScript("On Used", Category = "Buttons")]
    public UnityEvent on_used_unity_event;
    
    /// <summary>
    /// Saved and restored as a whole by Save and Load; ShowUseButton, the press handler, the lights
    /// and the markers all read it.
    /// </summary>
    [SerializeField] private State state;
    [Serializable]
    public class State
    {
        public bool Locked;
        public bool Used;
        public bool Explored;
    }

    public string UsableText
    {
        get
        {
            // An EndLevel button always shows the end-level token, so the setter's change to
            // UseButtonText is not shown for it.
            if (EndLevel)
            {
                return Localization.LocalizationService.Localized(EndLevelTextToken);
            }
            return Localization.LocalizationService.Localized(UseButtonText);
        }
        set => UseButtonText = value;
    }
    public PPRHD_UsableType UsableType => PPRHD_UsableType.Use;
    public Relay OnUsePressed { get; set; }

    /// <summary>
    /// Locked always hides the prompt, while Used hides it only when UseOnce is set. ButtonAction
    /// sets Used only for UseOnce buttons, so a reusable button stays usable.
    /// </summary>
    public virtual bool ShowUseButton => !state.Locked && (!state.Used || !UseOnce);

    public bool Used => state.Used;
    
    private const string EndLevelTextToken = "end_the_level";

    /// <summary>
    /// Renderer.materials returns this renderer's own material instances, so the stored colour and
    /// later recolouring affect only this button.
    /// </summary>
    protected override void Construct()
    {
        base.Construct();

        RegisterLoreNode();
        
        if (PressableObject)
        {
            PressableObjectOGpos = PressableObject.transform.localPosition;
            PressableObjectOGColor = PressableObject.GetComponent<Renderer>().materials[0].color;
        }
    }

    protected override void Start()
    {
        base.Start();
        
        // The EndLevel marker is added here, and alreadyHaveMarker stops AddMarker from adding a
        // second, normal marker when the player comes near.
        if (EndLevel)
        {
            mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.EndLevel);
            alreadyHaveMarker = true;
        }
        
        // The relay is created here, so OnUsePressed is null before Start, and listeners attached
        // before Start are lost when it is replaced.
        OnUsePressed = new Relay();
        OnUsePressed.AddListener(() =>
        {
            // Runs before the checks, so the locked message appears on every press of a locked
            // button.
            UsedTextLockedShow();

            //Only if not locked and not used
            if (!state.Locked && !state.Used)
            {
                switch (DoorAccess)
                {
                    case MELDEVO_button.ButtonAccessType.Generic:
                        ButtonAction();
                        break;

                    case MELDEVO_button.ButtonAccessType.BlueKey:
                        // The keycard is only checked for a count above zero; this code does not
                        // remove it from the inventory.
                        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.key_blue) > 0)
                            ButtonAction();
                        else
                        {
                            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance
                                .DrawMessageGameplay("need_a_keycard_blue");
                            if (SoundAccesDenied != "")
                            {
                                GameSounds.Instance.PlayOneShot(SoundAccesDenied, transform.position);
                            }
                        }

                        break;

                    case MELDEVO_button.ButtonAccessType.RedKey:
                        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.key_red) > 0)
                            ButtonAction();
                        else
                        {
                            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance
                                .DrawMessageGameplay("need_a_keycard_red");
                            if (SoundAccesDenied != "")
                            {
                                GameSounds.Instance.PlayOneShot(SoundAccesDenied, transform.position);
                            }
                        }

                        break;
                    case ButtonAccessType.YellowKey:
                        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.key_yellow) > 0)
                            ButtonAction();
                        else
                        {
                            DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_feedback>.Instance
                                .DrawMessageGameplay("need_a_keycard_yellow");
                            if (SoundAccesDenied != "")
                            {
                                GameSounds.Instance.PlayOneShot(SoundAccesDenied, transform.position);
                            }
                        }
                        break;
                }
            }
        });

        // A button already used from loaded state is shown pressed from the start.
        if (state.Used) { ButtonSpecificDefaultStuff(); }

        ColorLightsUpdate();
    }

    /// <summary>
    /// Public and virtual: calling it directly skips the keycard and Used checks in the press
    /// handler, but not the Locked check.
    /// </summary>
    public virtual void ButtonAction()
    {
        if (state.Locked) { return; }

        if (UseOnce)
        {
            state.Used = true;

            // Only single-use buttons lose their map marker on use.
            mapManager.RemoveMapMarker(gameObject);
        }

        if (LoreNodeId != "")
        {
            Singleton<PPRHD_Game>.Instance.UnlockLore(LoreNodeId, true, true);
        }
        
        // Captured by the timer's update callback and shared with it, so the after-delay sound
        // plays only once and not on every later tick.
        bool delayedSoundPlayedOnce = false;
        if (ResultDelay > 0)
        {
            UnityTimer.Timer.Register(ResultDelay, () =>
            {
                on_used_unity_event.Invoke();
            },(f) =>
            {
                // The update callback gets the elapsed time; with ResultDelay 2 the sound plays at
                // 1.8 s, 0.2 s before the event fires.
                if (f / ResultDelay >= 0.9f)
                {
                    if (delayedSoundPlayedOnce == false)
                    {
                        delayedSoundPlayedOnce = true;
                        if (SoundAfterDelay != "")
                        {
                            GameSounds.Instance.PlayOneShot(SoundAfterDelay, transform.position);
                        }
                    }
                }
            });
        }
        else
        {
            on_used_unity_event.Invoke();
        }

        //MELDEVO sound
        GameSounds.Instance.PlayOneShot(SoundSuccess, transform.position);
        

        if (ShakeOnUse) { Singleton<PPRHD_player_feedback>.Instance.ShakeSmall(); }
        
        if (UsedTextSucces != "")
        {
            Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(UsedTextSucces);
        }
        
        // Runs after state.Used is set, so ColorLightsUpdate turns both lights off for a
        // single-use button.
        ButtonSpecificDefaultStuff();

        ColorLightsUpdate();
        
        
        //Finish game
        if (EndLevel) { Singleton<PPRHD_Game>.Instance.Victory(); }
        
        //GiveHealth
        if (healAmountOnUse > 0)
        {
            Singleton<PPRHD_player_locomotion_rb>.Instance.Health.Heal(healAmountOnUse);
        }
    }

    [SLevelScript("Lock", Category = "Buttons")]
    public void LockUnlock(bool lockOrNot)
    {
        // Changes only the flag and the lights; map markers are not added or removed here.
        state.Locked = lockOrNot;

        ColorLightsUpdate();
    }
    
    /// <summary>
    /// for derived classes
    /// </summary>
    public virtual void ButtonSpecificDefaultStuff()
    {
        if (PressableObject)
        {
            // Resets the position before the tween plays, so repeated presses start from the rest
            // position, and turns the first material black.
            PressableObject.transform.localPosition = PressableObjectOGpos;
            PressableObject.GetComponent<DOTweenAnimation>().DOPlay();
            PressableObject.GetComponent<Renderer>().materials[0].color = new Color(0, 0, 0);
            
            if (!UseOnce)
            {
                // Only reusable buttons return to their rest position and original colour, after
                // 0.2 s; single-use buttons stay black.
                UnityTimer.Timer.Register(.2f,
                    () =>
                    {
                        PressableObject.transform.localPosition = PressableObjectOGpos;
                        PressableObject.GetComponent<Renderer>().materials[0].color = PressableObjectOGColor;
                    });
            }
        }
    }

    private void ColorLightsUpdate()
    {
        if (!GreenLight || !RedLight) { return; } //doesn't have lights

        // The key colour tints GreenLight only; RedLight keeps its own colour.
        if (DoorAccess == ButtonAccessType.BlueKey) { GreenLight.GetComponent<Light>().color = Color.blue; }
        if (DoorAccess == ButtonAccessType.RedKey) { GreenLight.GetComponent<Light>().color = Color.red; }
        if (DoorAccess == ButtonAccessType.YellowKey) { GreenLight.GetComponent<Light>().color = Color.yellow; }


        if (state.Locked)
        {
            GreenLight.SetActive(false);
            RedLight.SetActive(true);
        }
        else
        {
            GreenLight.SetActive(true);
            RedLight.SetActive(false);
        }

        // Used wins over Locked: a used button shows neither light, whatever its lock state.
        if (state.Used)
        {
            GreenLight.SetActive(false);
            RedLight.SetActive(false);
        }
    }

    #region MapMark

    protected override void Update()
    {
        base.Update();

        ExplorationCheck();
    }

    private void ExplorationCheck()
    {
        // Checked every frame within 50 units of the player. Explored is set only once, so a
        // marker is attempted only on the first approach.
        if (Vector3.Distance(player.Transform.position, transform.position) <= 50f && !state.Explored)
        {
            state.Explored = true;
            AddMarker();
        }
    }

    private bool alreadyHaveMarker;
    private void AddMarker()
    {
        if (alreadyHaveMarker) return;

        // A button that is locked on that first approach gets no marker, and unlocking it later
        // does not add one, because Explored is already true.
        if (!state.Locked && MarkerType != MapManager.MarkerType.None)
        {
            mapManager.AddMapMarker
            (gameObject, transform.GetObjectCenter(), MarkerType);
        }
    }

    #endregion

    #region SAVE
    public Type SavedDataType => typeof(State);
    /// <summary>
    /// A button that is neither used nor locked is not saved, so an Explored flag on its own is not
    /// kept.
    /// </summary>
    public bool DontSave => !state.Used && !state.Locked;
    public object Save()
    {
        // Returns the live State instance itself.
        return state;
    }
    

    public void Load(object data)
    {
        // The cast throws if data is not a State. Markers are rebuilt from the loaded flags: used
        // Inspect or Letter buttons get a SecretDone marker, and unused ones get their normal
        // marker.
        state = (State) data;
        if (state.Explored)
        {
            if (state.Used)
            {
                if (MarkerType == MapManager.MarkerType.Inspect || MarkerType == MapManager.MarkerType.Letter)
                { mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.SecretDone); }
            }
            else AddMarker();
        }

    }

    #endregion
    public void RegisterLoreNode()
    {
        if (LoreNodeId != "")
        {
            _loreMap.RegisterNodeOnLevel(LoreNodeId);
        }
    }
    
    void UsedTextLockedShow()
    {
        // Inactive buttons show no locked message.
        if (!gameObject.activeSelf) { return; }
        if (state.Locked)
        {
            if (UsedTextLocked != "")
            {
                Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(UsedTextLocked);
            }
        }
    }
}
