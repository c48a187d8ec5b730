/*
 * A trigger volume that reacts when the player's locomotion body enters it. Entry first checks the
 * lock and once-only flags, then runs every effect switched on in the inspector, in order: lore,
 * events, psycho sprites, tutorial popup, level end, cinematic or audio tape, secret discovery,
 * story text, flashlight and sliding changes, music, sound and autosave. Progress is kept in a
 * serializable State object, which the save system reads through Save and Load. Start applies
 * LockedOnStart only when Load has not run. Exit happens on physics exit, or when FixedUpdate
 * finds a tracked object deactivated.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Extensions;
using FMODUnity;
using Lore.UI;
using DALDELOR.Scripts.ToolsEngine;
using Saves;
using GarleRix.Scripting;
using Sigtrap.Relays;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using Zenject;
using Input = UnityEngine.Input;


public class MELDEVO_Trigger : MELDEVO_ScriptingEntity_base, ISavable
{

    [Inject] private IMapManager mapManager;

    [Inject] private IPlayer player;

    [Inject] private Options.IGameOptions gameOptions;

    [Inject] private IGameGlobal _gameGlobal;

    [Inject] private ILevelInfo _levelInfo;

    [Inject] private IAbilities _abilities;

    [Inject] private LoreMap _loreMap;

    [Inject] private PPRHD_UI _ui;

    [Inject] private DialogPopup _dialogPopup;

    public Sigtrap.Relays.Relay OnEnterRelay = new Sigtrap.Relays.Relay();

    public string NextLevel = "";
    public bool TriggerOnce = true;
    public string SaveTag = "trigger_";

    [Header("Trigger")] public bool IsSecret = false;

    [SerializeField] private string _secretTag = default;
    /// <summary>
    /// Falls back to the GameObject name, logging an error, so the secret is still counted and
    /// looked up under some key.
    /// </summary>
    private string SecretTag
    {
        get
        {
            if (_secretTag.IsNullOrEmpty())
            {
                Debug.LogError(name + " has empty _secretTag!", this); 
                return name;
            }
            return _secretTag;
        }
    }
    public bool LevelEnd = false;

    [SLevelScript("On Trigger Enter", Category = "Triggers")]
    public UnityEvent OnMELDEVOTriggerEnter;

    [SLevelScript("On Trigger Exit", Category = "Triggers")]
    public UnityEvent OnMELDEVOTriggerExit;

    public bool LockedOnStart = false;

    [Header("Save")] public bool TriggerSave = false;

    [Header("Add gameplay things")] public bool IsStragneZoneEnter = false;
    public bool IsStragneZoneExit = false;

    public bool FlashlightFlickeringZoneEnter = false;
    public bool FlashlightFlickeringZoneExit = false;

    public bool ForceFlashlightFlicker = false;

    public bool ForceJumpIfSliding = false;

    public bool ForceStopSliding = false;

    [TextArea]
    public string PlayerInTriggerShowText = "";

    public bool ShowTextOnlyOnce = false;

    public bool ShowTextOnlyWhenInTrigger = false;

    #region Music
    [Header("Music")]
    [EventRef] public string Sound = "";
    public Music MusicTrackToStart = 0;
    public GameMusic.Region MusicParamToPass = 0;
    public bool StopTheMusic = false;
    public bool ForceStopTheMusic = false;
    public bool PsychoFastSwitch = false;
    #endregion

    [Header("Tutorial")]
    public string TutorialToken = "";
    public Sprite TutorialSprite = default;

    [Header("Debug")] public bool isDebugDrawInGame = false;

    public VideoClip PlayCinematic = default;
    public AudioClip PlayAudioTape = default;
    public bool EndLevelOnCinematicEnd = false;

    [Header("Lore")] 
    public string LoreNodeId = "";

    [Header("Psycho")]
    public List<Sprite> PsychoSprites = new List<Sprite>();


    [SerializeField] private State state = default;
    private bool _loaded;

    public bool IsTriggeredOnce => state.TriggeredOnce;

    [HideInInspector] public List<GameObject> GameObjectsInTheTrigger = new List<GameObject>();

    /// <summary>
    /// Registers the lore node and the secret with the level while it is being constructed, before
    /// the player can enter.
    /// </summary>
    protected override void Construct()
    {
        base.Construct();

        if (LoreNodeId != "")
        {
            _loreMap.RegisterNodeOnLevel(LoreNodeId);
        }

        if (IsSecret)
        {
            _levelInfo.RegisterSecret();
        }
    }

    protected override void Start()
    {
        base.Start();

        // Requires a MeshRenderer; the volume stays visible only when debug drawing is on.
        if (!isDebugDrawInGame)
            GetComponent<MeshRenderer>().enabled = false;

        // UnlockLock(false) sets Locked, so the trigger ignores the player until something calls
        // UnlockLock(true). A state restored by Load is kept.
        if (LockedOnStart && !_loaded)
            UnlockLock(false);
    }

    /// <summary>
    /// Passing true clears Locked; passing false sets it, and TriggerEnterObject then ignores the
    /// player.
    /// </summary>
    public void UnlockLock(bool unlock)
    {
        state.Locked = !unlock;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Destroyed entries are dropped first so the loop never reads null. Because
        // TriggerExitObject removes the entry while i keeps advancing, the element that shifts
        // into slot i is checked on the next FixedUpdate.
        GameObjectsInTheTrigger.RemoveAll(x => x == null);
        for (int i = 0; i < GameObjectsInTheTrigger.Count; i++)
        {
            if(!GameObjectsInTheTrigger[i].activeSelf)
            {
                TriggerExitObject(GameObjectsInTheTrigger[i]);
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        CheckMarkerExploration();
    }


    private void OnTriggerEnter(Collider other)
    {
        // Skipped while prewarming. A player who is already tracked is not re-entered, so effects
        // do not run twice while they stay inside.
        if (!IsPrewarming && other.TryGetComponentInParent(out PPRHD_player_locomotion_rb playerController, false))
        {
            if (playerController != null && !GameObjectsInTheTrigger.Contains(playerController.gameObject))
                TriggerEnterObject(playerController.gameObject);
        }
    }

    private void TriggerEnterObject(GameObject triggerObject)
    {
        // A locked trigger returns before tracking the player, so OnTriggerExit later finds
        // nothing and no exit event fires.
        if (state.Locked)
        {
            return;
        }


        // With TriggerOnce off, every entry runs all effects again; the per-effect flags in State
        // still limit the cinematic, secret and text steps.
        if (TriggerOnce && state.TriggeredOnce)
        {
            return;
        }

        GameObjectsInTheTrigger.Add(triggerObject);
        // Set even when TriggerOnce is off, which makes NotTriggered false and so causes this
        // trigger's state to be saved.
        state.TriggeredOnce = true;

        #region Lore
        if (LoreNodeId != "")
        {
           PPRHD_Game.Instance.UnlockLore(LoreNodeId, true, true);
        }
        #endregion

        OnEnterRelay?.Dispatch();

        OnMELDEVOTriggerEnter?.Invoke();

        #region Psycho sprites
        if (PsychoSprites.Count > 0)
        {
            if (PsychoFastSwitch)
                PPRHD_UI.Instance.StartPsychoMode(-1, PsychoSprites, null, true);
            else
                PPRHD_UI.Instance.StartPsychoMode(-1, PsychoSprites);
        }
        #endregion

        if (gameOptions.ShowTutorials)
        {
            if (TutorialToken != "" || TutorialSprite != null)
            {
                // The "vandalism_tip" tutorial is suppressed on consoles; every other token or
                // sprite opens the popup.
                if (!(TutorialToken == "vandalism_tip" && _gameGlobal.IsThisConsole()))
                    _dialogPopup.Open(TutorialToken, TutorialSprite).AddHoldAnyKey();
            }
        }

        if (LevelEnd)
        {
            _levelEnd();
        }

        // CinematicPlayed is shared with the audio tape below. If both a clip and a tape are set,
        // entering plays only the clip, because the flag is already true when the tape check runs.
        if (PlayCinematic && !state.CinematicPlayed)
        {
            state.CinematicPlayed = true;
            if (gameOptions.ShowCinematics)
                PPRHD_Game.Instance.PlayCinematic(PlayCinematic, EndLevelOnCinematicEnd);
            else
            {
                // With cinematics turned off, the level still ends when the clip was meant to end
                // it.
                if (EndLevelOnCinematicEnd)
                    _levelEnd();
            }
        }

        if (PlayAudioTape && !state.CinematicPlayed)
        {
            state.CinematicPlayed = true;
            PPRHD_Game.Instance.PlayAudioTape(PlayAudioTape);
        }

        // Runs once per saved state: it swaps the map marker to SecretDone, plays the discovery
        // sound and counts the secret under SecretTag.
        if (IsSecret && !state.SecretTriggeredOnce)
        {
            mapManager.RemoveMapMarker(gameObject);
            mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.SecretDone);
            GameSounds.Instance.PlayOneShot("event:/SFX/UI/SecretDiscovered", Vector3.zero);
            state.SecretTriggeredOnce = true;

            _ui.MessengerSecretFound.DrawMessageStory("secret_found");
            PPRHD_Game.Instance.CountSecret(true, SecretTag);
        }

        if (PlayerInTriggerShowText != "")
        {
            if (ShowTextOnlyOnce)
            {
                // This return leaves the whole method, so on later entries the strange-zone,
                // flashlight, sliding, music, sound and autosave steps below are skipped as well.
                if (state.TextShowed)
                    return;

                state.TextShowed = true;
            }

            if(ShowTextOnlyWhenInTrigger)
                _ui.ShowStoryTriggerBoxText(PlayerInTriggerShowText);
            else
                PPRHD_player_feedback.Instance.DrawMessageStory(PlayerInTriggerShowText);
        }

        if (IsStragneZoneEnter)
        {
            PPRHD_player_locomotion_rb.Instance.IsInStrangeZone = true;

            if (_abilities.Get(AbilityType.Flashlight).TryStopAbility())
                PPRHD_Music.Instance.PlaySound("event:/SFX/Level/Electricity/ElectricSpark");

            // The default message appears only when no custom story text was configured.
            if(PlayerInTriggerShowText == "")
                PPRHD_player_feedback.Instance.DrawMessageStory("You broke your flashlight...");
        }

        if (IsStragneZoneExit)
        {
            PPRHD_player_locomotion_rb.Instance.IsInStrangeZone = false;

            if (PlayerInTriggerShowText == "")
                PPRHD_player_feedback.Instance.DrawMessageStory("You found a spare flashlight");
        }

        if (FlashlightFlickeringZoneEnter)
        {
            ((PPRHD_ability_flashlight)PPRHD_player_ability_manager.Instance.Get(AbilityType.Flashlight)).CanFlicker(true);
        }

        if (FlashlightFlickeringZoneExit)
        {
            ((PPRHD_ability_flashlight)PPRHD_player_ability_manager.Instance.Get(AbilityType.Flashlight)).CanFlicker(false);
        }

        if (ForceFlashlightFlicker)
        {
            ((PPRHD_ability_flashlight)PPRHD_player_ability_manager.Instance.Get(AbilityType.Flashlight)).Flickering(true);
        }

        if (ForceJumpIfSliding)
        {
            if (PPRHD_player_locomotion_rb.Instance.IsSlidingForAFewSec)
            {
                PPRHD_player_locomotion_rb.Instance.ManualJump(1.5f, 0);

                GameSounds.Instance.PlayOneShot("event:/SFX/Player/CriticalHit", transform.position);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/Jump", transform.position);

            }
        }

        if (ForceStopSliding)
        {
            PPRHD_player_locomotion_rb.Instance.EnableDisableSlide(false);
        }

        // Both branches need a non-zero MusicTrackToStart. A non-zero MusicParamToPass then only
        // updates the region parameter instead of starting that track.
        if (MusicTrackToStart != 0)
        {
            if (MusicParamToPass != 0)
                GameMusic.Instance.UpdateRegionParam(MusicParamToPass);
            else
                GameMusic.Instance.Play(MusicTrackToStart);
        }

        if (StopTheMusic)
        {
            GameMusic.Instance.Stop();
        }

        if (ForceStopTheMusic)
        {
            GameMusic.Instance.ForceStop();
        }

        if (Sound != "")
        {
            GameSounds.Instance.PlayOneShot(Sound, GetComponent<Collider>().bounds.center);
        }

        // SecretTriggeredOnce is set only by the secret step above, so a secret trigger has just
        // set it and never autosaves, while a non-secret trigger autosaves on every entry that
        // gets this far. One second of invincibility is granted before the save.
        if (TriggerSave && !state.SecretTriggeredOnce)
        {
            Player.Health.PPRHD_invincibility_frames = 1f;
            _gameGlobal.AutoSave(SaveTag);
        }
    }

    /// <summary>
    /// An empty NextLevel leaves the level info's next level unchanged before Victory is called.
    /// </summary>
    void _levelEnd()
    {
        if (NextLevel != "")
        {
            _levelInfo.NextLevel = NextLevel;
        }
        PPRHD_Game.Instance.Victory();
    }

    private void OnTriggerExit(Collider other)
    {
        // Only players that were tracked on entry produce an exit, which keeps exit events paired
        // with entries.
        if (other.GetComponentInParent<PPRHD_player_locomotion_rb>() && GameObjectsInTheTrigger.Contains(other.GetComponentInParent<PPRHD_player_locomotion_rb>().gameObject))
        {
            TriggerExitObject(other.GetComponentInParent<PPRHD_player_locomotion_rb>().gameObject);
        }
    }

    private void TriggerExitObject(GameObject triggerObject)
    {
        GameObjectsInTheTrigger.Remove(triggerObject);

        // Hides the story box that the entry showed when ShowTextOnlyWhenInTrigger is set.
        if (ShowTextOnlyWhenInTrigger)
            _ui.ShowStoryTriggerBoxText(PlayerInTriggerShowText, false);

        OnMELDEVOTriggerExit?.Invoke();
    }

    /// <summary>
    /// Clears only SecretTriggeredOnce; TriggeredOnce, CinematicPlayed, TextShowed and Explored
    /// keep their values.
    /// </summary>
    public void ResetTriggeredOnce()
    {
        state.SecretTriggeredOnce = false;
    }


    private void OnDisable()
    {
        for (int i = 0; i < GameObjectsInTheTrigger.Count; i++)
        {
            GameObjectsInTheTrigger.Remove(GameObjectsInTheTrigger[i]);
        }

        // OnMELDEVOTriggerExit is not invoked here; only the story box text is hidden.
        if (ShowTextOnlyWhenInTrigger)
            _ui.ShowStoryTriggerBoxText(PlayerInTriggerShowText, false);
    }

    public Type SavedDataType => typeof(State);
    /// <summary>
    /// Untouched triggers are skipped by the save system. A LockedOnStart trigger is always saved,
    /// because otherwise an unlocked state would be lost and Start would lock it again after a
    /// reload.
    /// </summary>
    public bool DontSave => state.NotTriggered && !LockedOnStart;

    /// <summary>
    /// Returns the live State instance that this trigger keeps mutating.
    /// </summary>
    public object Save() => state;

    /// <summary>
    /// Setting _loaded stops Start from re-applying LockedOnStart over the restored Locked flag.
    /// Secrets the player had already approached get their map marker back, with the marker type
    /// matching SecretTriggeredOnce.
    /// </summary>
    public void Load(object data)
    {
        state = (State)data;
        _loaded = true;
         
        if (state.Explored && IsSecret)
        {
            if (state.SecretTriggeredOnce)
                mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.SecretDone);
            else
                mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.Secret);
        }
    }


    /// <summary>
    /// Called every Update. The first time the player comes within 15 units of a secret, it marks
    /// the secret explored and adds a marker, SecretDone if the game already counted SecretTag and
    /// Secret otherwise.
    /// </summary>
    private void CheckMarkerExploration()
    {
        if (IsSecret && Vector3.Distance(player.Transform.position, transform.position) <= 15 && !state.Explored)
        {
            state.Explored = true;
            if (PPRHD_Game.Instance.IsSecretCounted(SecretTag))
                mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.SecretDone);
            else
                mapManager.AddMapMarker(gameObject, transform.GetObjectCenter(), MapManager.MarkerType.Secret);
        }
    }

    /// <summary>
    /// The saved progress of one trigger; each flag guards one effect so it survives reloads.
    /// </summary>
    [Serializable]
    public class State
    {
        public bool Locked;
        public bool TriggeredOnce;
        public bool CinematicPlayed;
        public bool SecretTriggeredOnce;
        public bool TextShowed;
        public bool Explored;

        /// <summary>
        /// True only for a trigger that is neither locked nor entered; DontSave uses it.
        /// </summary>
        public bool NotTriggered => !Locked && !TriggeredOnce;
    }
}
