/*
 * Runs level-wide gameplay for one scene as a singleton: it tracks level statistics and play time,
 * drives the style combo meter from enemy damage and death events, awards achievements and
 * character unlocks, and spawns explosions, pickups and effects. Dependencies arrive by injection,
 * and Construct waits for the level initialization state before setting the level maxima, so those
 * limits exist only after that await. Enemy events come in through handlers subscribed in
 * OnEnable, feed a short sliding window of death timestamps for multikills, and end in combo meter
 * updates. Victory closes a level by recording stats, building the rank, saving progress, showing
 * the end screen and enabling next-level input a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Sigtrap.Relays;

using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using UI;
using Video;
using Proto;

using Zenject;
using UniRx;

using Lore.UI;

using IReadOnlyReactiveProperty=UniRx.IReadOnlyReactiveProperty<bool>;
using StateMachine;
using UnityTimer;
using DG.Tweening;


public class PPRHD_Game : Singleton<PPRHD_Game>, IGame
{
    public const float OneHpManDamageMp = 4f;

    // FIELDS: ------------------------------------------------------
    [Inject] private ILevelInfo _levelInfo;
    [Inject] private Progress.ILevelsConfig _levelsConfig;
    [Inject] private IGameGlobal _gameGlobal;
    [Inject] private Controls.IInput _input;
    [Inject] private IGameStateMachine _gameStateMachine;
    [Inject] private Saves.ILevelProgress _levelProgress;
    [Inject] private Options.IGameOptions _gameOptions;
    [Inject] private Progress.IGameProfile _gameProfile;
    [Inject] private ISteam _steam;
    [Inject] private Gameplay.ILevelStates _levelStates;

    [Inject] private IPlayer _player;
    [Inject] private IWeapons _weapons;
    [Inject] private IAbilities _abilities;

    [Inject] private PPRHD_UI_LevelEndScreen _levelEndScreen;
    [Inject] private Subtitles _subtitles;
    [Inject] private ProtoPopup _protoPopup;
    [Inject] private PPRHD_UI_Reading _readingScreen;
    [Inject] private CinematicUI _cinematicUI;
    [Inject] private Difficulties.IDifficultiesService _difficultyService;
    [Inject] private LoreMap _loreMap;

    [Inject] private Inventory.IInventory _inventory;

    /// <summary>
    /// Number of enemy deaths still inside the timeSpan window; OnEnemyDead increments it with each
    /// enqueue and decrements it with each dequeue, so it tracks the queue length.
    /// </summary>
    private int deathCount;
    public bool DEBUG_MODE;
    /// <summary>
    /// Static cache behind Data, shared by all instances and filled on first access.
    /// </summary>
    private static PPRHD_GameData _data;
    public bool enableGameOverControlls;
    public bool enableNextLevelInput;

    /// <summary>
    /// Looks up the heal ability on every read; null when the ability manager is absent or its Heal
    /// entry is not a PPRHD_heal_ability.
    /// </summary>
    private static PPRHD_heal_ability HealAbility => Singleton<PPRHD_player_ability_manager>.Instance != null ? Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Heal) as PPRHD_heal_ability : null;
    /// <summary>
    /// True only when the player locomotion singleton exists, the current character is the
    /// Otherworlder, and the heal ability is running; SpawnPickup uses it to suppress blood drops.
    /// </summary>
    public static bool OverworlderHealDamageActive =>
        Singleton<PPRHD_player_locomotion_rb>.Instance != null &&
        Singleton<PPRHD_player_locomotion_rb>.Instance.CharacterType == Characters.CharacterType.Otherworlder &&
        (HealAbility?.IsAbilityRunning ?? false);

    /// <summary>
    /// Tuning values come from the heal ability when it exists, otherwise these fixed defaults
    /// apply, such as 100 max blood and a 1.5 move speed multiplier.
    /// </summary>
    public static float OverworlderMaxBlood => HealAbility != null ? HealAbility.OverworlderMaxBlood : 100f;
    public static float OverworlderMoveSpeedMp => HealAbility != null ? HealAbility.OverworlderMoveSpeedMp : 1.5f;
    public static float OverworlderDamageMp => HealAbility != null ? HealAbility.OverworlderDamageMp : 2f;
    public static float OverworlderKickDamage => HealAbility != null ? HealAbility.OverworlderKickDamage : 50f;
    public static float OverworlderKickBloodRestorePercent => HealAbility != null ? HealAbility.OverworlderKickBloodRestorePercent : 0.15f;

    public static PPRHD_GameData Data
    {
        get
        {
            // Loads the asset from Resources only while the cache is empty; Resources.Load returns
            // null for a missing asset, so a failed load leaves the field null and is tried again
            // on the next access.
            if (_data == null)
            {
                _data = Resources.Load<PPRHD_GameData>("PPRHD/PPRHD_GameData");
            }
            return _data;
        }
    }

    /// <summary>
    /// Static relays, shared by all instances rather than owned by one.
    /// </summary>
    public static Relay OnTriggeredVictory = new Relay();
    public static Relay OnTriggeredLose = new Relay();
    /// <summary>
    /// Times of recent enemy deaths, oldest first, forming the sliding window for multikill
    /// detection.
    /// </summary>
    private Queue<float> deathTimestamps = new Queue<float>();
    /// <summary>
    /// With a 0.1 second window, two deaths inside that span are enough for UpdateScore to add a
    /// multikill.
    /// </summary>
    int maxDeathsInSpan = 2;
    float timeSpan = .1f; // Adjust this value as needed
    /// <summary>
    /// Reactive fight flag, also exposed through the explicit IGame implementation below.
    /// </summary>
    public ReactiveProperty<bool> IsFight = new();
    
    public PPRHD_Game(float timeMax)
    {

    }

    /// <summary>
    /// Subscribes to the static enemy health events; OnDisable removes the same handlers, so a
    /// disabled or destroyed instance stops receiving them.
    /// </summary>
    private void OnEnable()
    {
        PPRHD_AI_Health.OnEnemyDead += OnEnemyDead;
        PPRHD_AI_Health.OnEnemyDamaged += OnEnemyDamaged;
    }

    private void OnDisable()
    {
        PPRHD_AI_Health.OnEnemyDead -= OnEnemyDead;
        PPRHD_AI_Health.OnEnemyDamaged -= OnEnemyDamaged;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    public void OnNewGameStarted()
    {
        _gameProfile.Flags.SetNewGameStarted(true);
    }
    /// <summary>
    /// Level time advances only while the state machine is in a play state, so pauses and other
    /// states are not counted.
    /// </summary>
    public bool CountTime => _gameStateMachine.IsIn<StateMachine.States.IPlayState>();
    public IReadOnlyReactiveProperty IsPausedRx => _gameStateMachine.IsPausedRx;

    public Progress.LevelStats LevelStats => _levelProgress.LevelStats;
    ReactiveProperty<bool> IGame.IsFight => IsFight;

    // METHODS: -----------------------------------------------------
    public void RunSlowMo(float timeScale = 0.2f, float duration = 0f)
    {
        // The requested scale is first adjusted by the difficulty settings, and the player is
        // flagged as in slow motion whether or not a transition duration is given.
        SetTimescale(Configs.Difficulty.ApplyPlayerSlowMo(timeScale), duration);
        Singleton<PPRHD_player_locomotion_rb>.Instance.IsInSlowMo = true;
    }

    public void StopSlowMo(float duration = 0f)
    {
        SetTimescale(1f, duration);
        // The flag stays set when the state machine holds a slow-motion override, so stopping this
        // slow-mo does not clear one that is still active.
        Singleton<PPRHD_player_locomotion_rb>.Instance.IsInSlowMo = _gameStateMachine.HasSlowMoOverride;
    }

    /// <summary>
    /// Running timescale tween, kept so the next request can cancel it.
    /// </summary>
    Tween _timeScaleTween;
    private void SetTimescale(float timeScale, float duration)
    {
        // Kills any running tween first, so an older transition cannot keep writing the timescale
        // after this call.
        _timeScaleTween?.Kill();
        if (duration > 0f)
        {
            // Tweens from the current Time.timeScale to the target and pushes each step through
            // the state machine, for example 1 down to 0.2 over 0.5 seconds.
            _timeScaleTween = DOTween.To(() => Time.timeScale, x =>
            {
                _gameStateMachine.ChangeTimeScale(x);
            }, timeScale, duration);
        }
        else
        {
            // A zero or negative duration applies the scale at once.
            _gameStateMachine.ChangeTimeScale(timeScale);
        }
    }

    /// <summary>
    /// Async void, so the caller does not wait; LevelStats maxima are set only once the level
    /// initialization state is reached.
    /// </summary>
    protected override async void Construct()
    {
        base.Construct();

        // Starts from an empty queue, so deaths recorded before this setup do not count toward
        // multikills.
        deathTimestamps = new Queue<float>();
        await _gameStateMachine.GetAsync<StateMachine.States.LevelInitializationState>();

        var levelName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        // Secret, kill and lore maxima come from the level info, while time and score limits come
        // from the config keyed by the active scene name.
        LevelStats.SetMaxValues(_levelInfo.SecretsMax, _levelInfo.KillsMax, _levelsConfig.GetMaxTime(levelName), _levelsConfig.GetMaxScore(levelName), _levelInfo.LoreOnLevel);
    }

    private void Update()
    {
        // Opens the popup on its input only when it is not already open, so a press while it is
        // open does nothing.
        if (_input.PressedProtoPopup && !_protoPopup.IsOpened)
        {
            _protoPopup.Open();
        }

        if (CountTime)
        {
            LevelStats.IncreaseTime(Time.deltaTime);
            // Relies on enum order: any difficulty ranked below Hardcore also adds the frame time
            // to a separate below-hardcore counter.
            if (_difficultyService.CurrentDifficultyConfig.Type < Difficulties.DifficultyType.Hardcore)
            {
                LevelStats.IncreaseTimeBelowHardcore(Time.deltaTime);
            }
        }


        // Maps the combo meter rank to a decay multiplier, rising from 1 at rank 0 to 8 at rank 7
        // so higher ranks drain faster; ranks outside 0 to 7 keep the default of 1.
        int currentStyleRank = Singleton<PPRHD_ComboMeter>.Instance.CurrentRank;
        float styleRankLoseValue = 1f;
        switch (currentStyleRank)
        {
            case 0:
                styleRankLoseValue = 1.0f;
                break;
            case 1:
                styleRankLoseValue = 1.25f;
                break;
            case 2:
                styleRankLoseValue = 1.50f;
                break;
            case 3:
                styleRankLoseValue = 2.0f;
                break;
            case 4:
                styleRankLoseValue = 3.0f;
                break;
            case 5:
                styleRankLoseValue = 4.0f;
                break;
            case 6:
                styleRankLoseValue = 6.0f;
                break;
            case 7:
                styleRankLoseValue = 8.0f;
                break;
        }


        // Decay runs only while time counts, so the combo holds during pauses.
        if (CountTime)
        {
            Singleton<PPRHD_ComboMeter>.Instance.ComboDecaying(styleRankLoseValue);
        }


        // The Golden character check is skipped in survival mode; outside it, the check runs every
        // frame until that character is unlocked.
        if (Survival.SurvivalMode.Instance == null || !Survival.SurvivalMode.Instance.IsEnabled)
        {
            if (!_gameProfile.IsCharacterUnlocked(Characters.CharacterType.Golden))
            {
            // Both thresholds must hold at once: 50 gold coins with 4999 coins does not unlock,
            // while 50 with 5000 does.
            if (_inventory.Get(PPRHD_ResourceType.gold_coins).AmountInt >= 50 && _inventory.Get(PPRHD_ResourceType.coins).AmountInt >= 5000)
            {
                    _gameProfile.UnlockCharacter(Characters.CharacterType.Golden);
                _steam.UnlockAchievement("char_golden");
            }
        }
    }
    }


    public void EnableReadingMode(PPRHD_Letter pprhdLetterObject)
    {
        _readingScreen.Open(pprhdLetterObject);
    }

    public void PlayCinematic(UnityEngine.Video.VideoClip video, bool endLevel = false)
    {
        // Volume is set before playback, scaled by both cinematic and master volume.
        SetAudioSourceVolume(true);
        _cinematicUI.PlayCinematic(_audioSource, video, endLevel);
    }

    /// <summary>
    /// One source shared by cinematics and audio tapes, looked up among this object and its
    /// children on first use.
    /// </summary>
    private AudioSource _audioSource;

    private void SetAudioSourceVolume(bool forCinematic)
    {
        // The is null test checks only the C# reference, not Unity's destroyed-object state, so
        // the first found source stays cached.
        if (_audioSource is null)
        {
            _audioSource = GetComponentInChildren<AudioSource>();
        }

        // Options are percentages: cinematic 80 and master 50 give 0.8 × 0.5 = 0.4, while tapes
        // use master alone, so master 50 gives 0.5.
        float volume = (forCinematic ? _gameOptions.CinematicVolume / 100f : 1f) * (_gameOptions.MasterVolume / 100f);
        _audioSource.volume = volume;
    }

    public void PlayAudioTape(AudioClip clip)
    {
        // Tapes share the cinematic source, so starting a tape replaces whatever clip it held.
        SetAudioSourceVolume(false);
        _audioSource.clip = clip;
        _audioSource.Play();
        // Subtitles are shown for the source that is now playing.
        _subtitles.Show(_audioSource, false);
    }

    #region Objects Spawner
    public PPRHD_Explosion SpawnExplosion(bool AutoDetonate, Vector3 position,
                                                GameObject WhoDetonatedExplosion = null,
                                                PPRHD_Explosion.PPRHD_ExplosionScale scale = PPRHD_Explosion.PPRHD_ExplosionScale.medium,
                                                float DamageAmountToPlayer = 50f, float DamageAmountToEnemies = 50f,
                                                float HitForce = 50f, bool ForceAIToFall = false, float DecalScale = 1,
                                                bool ShakeMono = false, float shakeMp = 1.0f, bool spawnAmmo = false,
                                                PPRHD_Health_Base whoExploded = null)
    {
        // Explosions come from the pool and are configured before any detonation, so a reused
        // instance takes this call's settings.
        PPRHD_Explosion explosionScript = Pool.Instance.Spawn(Data.ExplosionPrefab, position, Quaternion.identity).GetComponent<PPRHD_Explosion>();
        explosionScript.SetupExplosion(WhoDetonatedExplosion, scale, DamageAmountToPlayer, DamageAmountToEnemies, HitForce, ForceAIToFall, DecalScale, ShakeMono, shakeMp, spawnAmmo, whoExploded);

        // Without auto-detonation the configured explosion is returned undetonated and the caller
        // decides when to detonate it.
        if (AutoDetonate)
        {
            explosionScript.DetonateExplosion();
        }

        return explosionScript;
    }

    public void SpawnDeathWave(Vector3 position, float maxRadius = 6f, float speed = 15f, float damage = 10f)
    {
        // Instantiated rather than pooled, placed 0.01 units above the given position and rotated
        // to face straight up.
        PPRHD_DeathWave deathWave = Instantiate(Data.DeathWave, position + Vector3.up * .01f, Quaternion.LookRotation(Vector3.up)).GetComponent<PPRHD_DeathWave>();
        deathWave.MaxRadius = maxRadius;
        deathWave.SizeSpeed = speed;
        deathWave.DamageAmount = damage;
    }

    public PPRHD_ItemPickup SpawnPickup(PPRHD_ItemPickupType archetypeToSpawn, Vector3 posToSpawn)
    {
        // Blood pickups are not spawned while the Otherworlder heal ability runs; callers get null
        // and must handle it.
        if (archetypeToSpawn == PPRHD_ItemPickupType.blood && OverworlderHealDamageActive)
        {
            return null;
        }

        GameObject archetypeGO;
        // A missing archetype logs an error and returns null instead of throwing.
        if (!Data.PickUpArchetypes.TryGetValue(archetypeToSpawn, out archetypeGO))
        {
            Debug.LogError("No archetype " + archetypeToSpawn + " was found in Game Data!");
            return null;
        }

        GameObject spawnedPickup = null;
        //пикапы заспавненные в скриптах
        PoolEntry poolEntry;
        // Prefabs carrying a PoolEntry go through the pool; others are instantiated directly.
        if (archetypeGO.TryGetComponent(out poolEntry))
        {
            spawnedPickup = Pool.Instance.Spawn(archetypeGO, posToSpawn, Quaternion.identity);
        }
        else
        {
            spawnedPickup = Instantiate(archetypeGO, posToSpawn, Quaternion.identity);
        }

        // Returns null when the spawned object has no PPRHD_ItemPickup component.
        return spawnedPickup.GetComponent<PPRHD_ItemPickup>();
    }

    public GameObject SpawnRandomObj(PPRHD_SpawnableObjects archetypeToSpawn, Vector3 posToSpawn)
    {
        GameObject archetypeGO;
        if (!Data.SpawnableObjects.TryGetValue(archetypeToSpawn, out archetypeGO))
        {
            Debug.LogError("No archetype " + archetypeToSpawn + " was found in Game Data!");
            return null;
        }

        // Spawnable objects are always instantiated directly, never pooled.
        return Instantiate(archetypeGO, posToSpawn, Quaternion.identity);
    }
    #endregion

    #region StyleMeter and Achievements
    public void CountSecret(bool addResource, string secretTag)
    {
        // Records the secret by tag in level stats; with addResource, one secrets resource is also
        // credited to the player inventory.
        LevelStats.OnSecretCollected(secretTag);
        if (addResource)
        {
            Singleton<PPRHD_player_inventory>.Instance.AddResourceAmount(PPRHD_ResourceType.secrets, 1);
        }
    }

    public bool IsSecretCounted(string secretTag)
    {
        // Lets callers skip a secret already counted under the same tag.
        return LevelStats.IsCollected(secretTag);
    }

    public void CountKill()
    {
        LevelStats.CountKill();
    }

    public void CountScore(int score)
    {
        LevelStats.CountScore(score);
    }

    public void Victory()
    {
        // Order matters: the finishing character and the hardcore mark are recorded before the
        // rank is built from LevelStats.
        LevelStats.AddFinishedCharacter(_gameProfile.CurrentCharacter);
        // The hardcore mark needs both a current difficulty of Hardcore or above and stats showing
        // the level was mostly played on hardcore.
        if (_difficultyService.CurrentDifficultyConfig.Type >= Difficulties.DifficultyType.Hardcore && LevelStats.IsPlayedMostlyOnHardcore())
        {
            LevelStats.SetHardcore();
        }

        if (_levelInfo.IsFinalLevel)
        {
            _gameProfile.Flags.SetJustFinished(true);
        }

        // Stops every tape player in the scene before the end screen appears.
        foreach (var tape in FindObjectsOfType<TapePlayer>())
        {
            tape.ForceStopAudioTape();
        }

        Progress.LevelRank rank = new Progress.LevelRank(LevelStats);
        // Perfect status is read from the saved profile before OnWin runs; a level with no saved
        // stats counts as not perfect.
        bool isPerfect = _gameProfile.GetLevelStats(LevelStats.LevelName)?.IsPerfect() ?? false;

        _levelProgress.OnWin(rank);
        _gameGlobal.OnLevelPassed(_levelInfo);


        // The win screen is shown only after progress has been handed to the level progress and
        // global services.
        PPRHD_UI.Instance.ShowScreen_YouWin();
        // This final-level check reads the player start object, separate from the level info flag
        // used above.
        var LastLevel = PPRHD_info_player_start.Instance.thisLevelIsFinal;
        _levelEndScreen.InitScreen(LevelStats, rank, LastLevel, isPerfect);

        if (LastLevel)
        {
            AutosplitData.isRunning = 2;
        }

        if (LastLevel)
        {
            _steam.UnlockAchievement("the_end");
            _gameProfile.UnlockCharacter(Characters.CharacterType.Speedrunner);
            _steam.UnlockAchievement("char_speedrunner");
            // The Hp1 unlock needs the final level finished with at most one point of health
            // missing, for example 99 of 100 qualifies and 98.5 does not.
            if (_player.Health.HealthAmount >= _player.Health.HealthAmountMax - 1)
            {
                _gameProfile.UnlockCharacter(Characters.CharacterType.Hp1);
                _steam.UnlockAchievement("char_hp1");
            }
        }

        // Per-character completion achievements are checked against the profile after OnWin has
        // run.
        if (_gameProfile.AllLevelsFinishedOnCharacter(_gameProfile.CurrentCharacter))
        {
            if (_gameProfile.CurrentCharacter == Characters.CharacterType.Hp1)
            {
                _steam.UnlockAchievement("all_char_hp1");
            }
            if (_gameProfile.CurrentCharacter == Characters.CharacterType.Jeb)
            {
                _steam.UnlockAchievement("all_char_jeb");
            }
        }

        // Profile-wide rank and hardcore achievements are re-checked on every victory.
        if (_gameProfile.OneRankUltimate())
        {
            _steam.UnlockAchievement("perfect_one");
        }

        if (_gameProfile.AllLevelsRankUltimate())
        {
            _steam.UnlockAchievement("perfect_all");
        }

        if (_gameProfile.AllLevelsFinishedOnHardcore())
        {
            _steam.UnlockAchievement("hardcore_all");
        }

        // Next-level input turns on one second after the end screen is set up.
        Timer.Register(1f, () =>
        {
            enableNextLevelInput = true;
        });
    }

    public string RankItStyle(int value)
    {
        // Thresholds are tested in ascending order and each match overwrites the last, so the
        // highest reached wins: 720 passes 300, 400, 500 and 700 and returns Skeleton, while 0 or
        // below matches none and returns the initial string.
        string styleRank = "";

        if (value > 0) // starts at 0
        {
            styleRank = "Draft";
        }
        if (value >= 300)
        {
            styleRank = "Cardboard";
        }
        if (value >= 400)
        {
            styleRank = "Body tissue";
        }
        if (value >= 500)
        {
            styleRank = "Arteries";
        }
        if (value >= 700)
        {
            styleRank = "Skeleton";
        }
        if (value >= 850)
        {
            styleRank = "SSpecimen";
        }
        if (value >= 1000)
        {
            styleRank = "SSSymbiosis";
        }
        if (value >= 1500)
        {
            styleRank = "Ultimate being";
        }

        return styleRank;
    }
    public int RankItStyleNumber(int value)
    {
        // Same thresholds as RankItStyle, returning indices 0 to 7: 720 gives 4, 1500 or more
        // gives 7, and anything under 300, including 0 and negatives, gives 0.
        int styleRankIndex = 0;

        if (value > 0) // starts at 0
        {
            styleRankIndex = 0;
        }
        if (value >= 300)
        {
            styleRankIndex = 1;
        }
        if (value >= 400)
        {
            styleRankIndex = 2;
        }
        if (value >= 500)
        {
            styleRankIndex = 3;
        }
        if (value >= 700)
        {
            styleRankIndex = 4;
        }
        if (value >= 850)
        {
            styleRankIndex = 5;
        }
        if (value >= 1000)
        {
            styleRankIndex = 6;
        }
        if (value >= 1500)
        {
            styleRankIndex = 7;
        }

        return styleRankIndex;
    }

        #endregion

    /// <summary>
    /// Shows the win screen with a null rank, without saving progress or awarding anything.
    /// </summary>
    public void VictoryDemo()
    {
        PPRHD_UI.Instance.ShowScreen_YouWin();
        _levelEndScreen.InitScreen(LevelStats, null, true);
    }

    public void TeleportPlayerToTransform(Transform tp_point)
    {
        // Stops the player before relocating it.
        Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();

        Singleton<PPRHD_player_locomotion_rb>.Instance.transform.SetPositionAndRotation(tp_point.position, tp_point.rotation);
        // The camera's stored pitch and yaw are set from the target rotation so the view matches
        // the new facing.
        Vector3 ROT = tp_point.rotation.eulerAngles;
        Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.yRotation = ROT.y;
        Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.xRotation = ROT.x;
        Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.transform.forward = tp_point.forward;
    }

    private void OnEnemyDead(PPRHD_Damage damage, PPRHD_AI_Health pprhdAIHealth)
    {
        // Explosion can't lead to fastkill because lack of knowledge whether player exploded or artillerist in Splitgate
        bool shouldTryFastKillCombos = damage.Attacker == Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject &&
            damage.DamageType is PPRHD_damage_type.BulletGeneric or
            PPRHD_damage_type.KickedObjectImpact;
        if (shouldTryFastKillCombos)
        {
            Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
        }

        // Each death is timestamped, then entries older than timeSpan are dropped: deaths at 5.00
        // and 5.05 give a count of 2, and a third at 5.20 drops both and leaves 1.
        deathCount++;
        deathTimestamps.Enqueue(Time.time);
        // Remove timestamps that are outside the time span
        while (deathTimestamps.Count > 0 && Time.time - deathTimestamps.Peek() > timeSpan)
        {
            deathTimestamps.Dequeue();
            deathCount--;
        }

        // Scoring runs after the window update, so UpdateScore sees this death in deathCount.
        UpdateScore(damage, pprhdAIHealth);
    }

    /// <summary>
    /// Thin pass-through to the combo meter singleton.
    /// </summary>
    public void UpdateComboMeter(PPRHD_Combos comboType, bool isBoss = false, float scoreMultiplier = 1.0f, PPRHD_weapon_type weaponTypeOverride = PPRHD_weapon_type.None)
    {
        Singleton<PPRHD_ComboMeter>.Instance.UpdateComboMeter(comboType, isBoss, scoreMultiplier, weaponTypeOverride);
    }

    void UpdateScore(PPRHD_Damage damage, PPRHD_AI_Health pprhdAIHealth)
    {
        // The boss flag is passed to every combo update for this kill.
        bool isBossKilled = pprhdAIHealth.Agent.Health.bossHealth;

        // Explosion kills add Kaboom and then also reach the health-based kill combos below, since
        // they are neither wall hits nor jump kills.
        if (damage.DamageType == PPRHD_damage_type.Explosion)
        {
            Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.Kaboom, isBossKilled, 1.0f, PPRHD_weapon_type.None);
        }

        // Multiplier for the air-kill combo: 1 for light enemies, 2 for mid, 4 for heavy.
        int enemyHealthKillScaleDiff = 1;
        if (damage.DamageType == PPRHD_damage_type.WallHit)
        {
            UpdateComboMeter(PPRHD_Combos.WallKick);
        }
        else if (damage.DamageType == PPRHD_damage_type.PlayerJumpOn)
        {
            UpdateComboMeter(PPRHD_Combos.GoombaKill);
        }
        // Normal vanilla behaviour
        else
        {

            // Buckets by the enemy's maximum health: up to 125 is Kill, above 125 up to 300 is
            // MidKill, above 300 is HeavyKill.
            if (pprhdAIHealth.Agent.Health.HealthAmountMax <= 125f)
            {
                Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.Kill, isBossKilled);
            }
            if (pprhdAIHealth.Agent.Health.HealthAmountMax > 125f && pprhdAIHealth.Agent.Health.HealthAmountMax <= 300f)
            {
                Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.MidKill, isBossKilled);
                enemyHealthKillScaleDiff = 2;
            }
            if (pprhdAIHealth.Agent.Health.HealthAmountMax > 300f)
            {
                Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.HeavyKill, isBossKilled);
                enemyHealthKillScaleDiff = 4;
            }
            // Airborne enemies add AirKill scaled by the bucket, so a 200-health enemy killed
            // midair gives MidKill plus AirKill at 2.
            if (pprhdAIHealth.Agent.IsGrounded == false)
            {
                Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.AirKill, isBossKilled, enemyHealthKillScaleDiff);
            }


        }

        //MULTIKILLS
        if (deathCount >= maxDeathsInSpan)
        {
            // Every death that leaves two or more in the window adds MultiKill with a freeze frame
            // and slow-mo, so a third quick kill triggers it again.
            Singleton<PPRHD_player_feedback>.Instance.freeze_frame_than_slowmo(0.2f, 1, 0.5f);

            Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.MultiKill, isBossKilled);
        }
    }

    void OnEnemyDamaged(PPRHD_Damage damage, PPRHD_AI_Health pprhdAIHealth)
    {
        // Only bullet, shotgun pellet and laser damage, or damage from a rocket launcher or nuke
        // weapon, reaches the combo meter; anything else returns at once.
        if (damage.DamageType != PPRHD_damage_type.BulletGeneric &&
            damage.DamageType != PPRHD_damage_type.ShotgunPellet &&
            damage.DamageType != PPRHD_damage_type.Lazer &&
            (!damage.UsedWeapon || damage.UsedWeapon.myWeaponType is not PPRHD_weapon_type.RocketLauncher and not PPRHD_weapon_type.Nuke))
        {
            return;
        }

        bool isBossDamaged = pprhdAIHealth.Agent.Health.bossHealth;

        // Later checks override earlier ones, so rocket and nuke weapons beat pellet and laser
        // types, and Fire, which passes the filter only with one of those weapons, ends as
        // FireDot.
        PPRHD_Combos combo = PPRHD_Combos.HitBullet;
        float multiplier = 1.0f;
        if (damage.DamageType == PPRHD_damage_type.ShotgunPellet)
        {
            combo = PPRHD_Combos.HitShotgun;
        }
        if (damage.DamageType == PPRHD_damage_type.Lazer)
        {
            combo = PPRHD_Combos.HitLazer;
        }
        if (damage.UsedWeapon && damage.UsedWeapon.myWeaponType == PPRHD_weapon_type.RocketLauncher)
        {
            combo = PPRHD_Combos.HitRocket;
        }
        if (damage.UsedWeapon && damage.UsedWeapon.myWeaponType == PPRHD_weapon_type.Nuke)
        {
            combo = PPRHD_Combos.HitNuke;
        }
        if (damage.DamageType == PPRHD_damage_type.Fire)
        {
            combo = PPRHD_Combos.FireDot;
        }
        // Weapon type is None when no weapon was used.
        PPRHD_weapon_type weaponType = damage.UsedWeapon ? damage.UsedWeapon.myWeaponType : PPRHD_weapon_type.None;
        Singleton<PPRHD_Game>.Instance.UpdateComboMeter(combo, isBossDamaged, multiplier, weaponType);
        // Mana grows with the damage dealt, divided by 100.
        Singleton<PPRHD_PlayerMana>.Instance.AddMana(damage.DamageAmount / 100);
    }

    public void OnCoinsCollected(float amount)
    {
    }

    /// <summary>
    /// Reads the position straight from the player locomotion singleton.
    /// </summary>
    public UnityEngine.Vector3 playerPosition() => Singleton<PPRHD_player_locomotion_rb>.Instance.transform.position;

    /// <summary>
    /// Level state calls delegate to the injected level states service; PPRHD_Game_Proxy exposes
    /// the same calls.
    /// </summary>
    public void SwitchToNextLevelState()
    {
        _levelStates.RunNextState();
    }

    public void SwitchLevelState(int stateIndex)
    {
        _levelStates.RunState(stateIndex);
    }
    public void ShowTargetMarker(GameObject gameObject)
    {
        _levelStates.ShowOrCreateMarker(gameObject);
    }
    public void HideTargetMarker(GameObject gameObject)
    {
        _levelStates.HideMarker(gameObject);
    }

    public void CoinBonus()
    {
        // Fixed ammo top-up announced with a message, a sound and a faint yellow flash at alpha
        // 0.1.
        Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory("coin_bonus", true);

        GameSounds.Instance.PlayOneShot("event:/SFX/UI/SecretDiscovered", transform.position);

        var color = Color.yellow;
        color.a = 0.1f;
        Singleton<PPRHD_player_feedback>.Instance.flash_screen(color, 1, -1);

        // The inventory is taken from the player locomotion object, not the inventory singleton
        // that CountSecret uses.
        PPRHD_player_inventory playerInventory = Singleton<PPRHD_player_locomotion_rb>.Instance.GetComponent<PPRHD_player_inventory>();

        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, 20f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 24f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, 5f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ink, 999999f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, 10f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, 3f);
    }

    public void SuperCoinBonus()
    {
        // Larger version of CoinBonus: bigger amounts, rockets added, and a stronger flash at
        // alpha 0.2 with red added to yellow.
        Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory("super_coin_bonus", true);

        GameSounds.Instance.PlayOneShot("event:/SFX/UI/StartRitual", transform.position);

        var color = Color.yellow + Color.red;
        color.a = 0.2f;
        Singleton<PPRHD_player_feedback>.Instance.flash_screen(color, 1, -1);

        PPRHD_player_inventory playerInventory = Singleton<PPRHD_player_locomotion_rb>.Instance.GetComponent<PPRHD_player_inventory>();
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, 100f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 100f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, 40f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ink, 999999f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, 70f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, 18f);
        playerInventory.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, 3f);
    }

    public void ManualStopCombo()
    {
        // Ends the current combo at once through the combo meter.
        Singleton<PPRHD_ComboMeter>.Instance.ManualStopCombo();
    }

    public void UnlockLore(string nodeId, bool addToCounter = true, bool delayNotification = false)
    {
        // With addToCounter false the node is unlocked in the lore map but not counted toward the
        // level's lore stats.
        if (addToCounter)
        {
            LevelStats.OnLoreCollected(nodeId);
        }
        _loreMap.UnlockNode(nodeId, delayNotification);
    }
    
}
