using System;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using Characters;
using Cysharp.Threading.Tasks;
using Extensions;
using Gameplay;
using Gameplay.UI;
using Inventory;
using DALDELOR.Scripts.ToolsEngine;
using Difficulties;
using Installers.Base;
using Progress;
using Saves;
using StateMachine;
using StateMachine.States;
using Survival.MapGen;
using Survival.UI;
using UI;
using UniRx;
using UnityEngine;
using Player;
using Steamworks;
using Zenject;
using Controls;



namespace Survival {
    /// <summary>
    /// Scene behaviour that publishes the run's state, waves and difficulty through ISurvivalMode
    /// and IDifficultyProvider; the static Instance is set in Construct and cleared in Dispose.
    /// </summary>
    public class SurvivalMode : BaseBehaviour, ISurvivalMode, IDifficultyProvider, IBindable, IDisposable {
        [Inject] private IGameStateMachine _gameStateMachine;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IGameGlobal _gameGlobal;
        [Inject] private IGame _game;
        [Inject] private IGameUI _gameUI;
        [Inject] private IPlayer _player;
        [Inject] private IPlayerCamera _playerCamera;
        [Inject] private ILevelProgress _levelProgress;
        [Inject] private IGameMusic _gameMusic;

        [Inject] private ICharactersService _charactersService;
        [Inject] private IDifficultiesService _difficultiesService;
        [Inject] private ISteam _steam;
        [Inject] private IInput _input;

        [Inject] private SurvivalModeGameplayUI _gameplayUI;
        [Inject] private SurvivalModeResultPopup _resultPopup;
        [Inject] private SurvivalModeLevelUpPopup _levelUpPopup;
        [Inject] private Items.IRewardsService _rewardsService;
        /// <summary>
        /// Optional injections may be null: the targets panel is checked before each marker call,
        /// and the map and enemy managers are checked before the tab map is built.
        /// </summary>
        [Inject(Optional = true)] private ILevelTargetsPanel _targetsPanel;
        [Inject(Optional = true)] private IMapManager _mapManager;
        [Inject(Optional = true)] private PPRHD_EnemyManager _enemyManager;
        [Inject] private PPRHD_GameData _gameData;

        /// <summary>
        /// Construct replaces this list with the scene's Spawn_point_&lt;number&gt; transforms, so
        /// inspector entries are kept only when Construct runs on a disabled component.
        /// </summary>
        [SerializeField] private List<Transform> _playerSpawnPoints = new List<Transform>();
        [SerializeField] private bool _selectSelfOnStart;
        /// <summary>
        /// Selects the difficulty config that scales score, gold drop rate and the other difficulty
        /// values below.
        /// </summary>
        [SerializeField] private ReactiveProperty<DifficultyType> _gameDifficulty = new ReactiveProperty<DifficultyType>(DifficultyType.Normal);

        [Space]
        [SerializeField] private SurvivalModeConfig _config;
        [SerializeField] private SurvivalModeType _type;
        [SerializeField] private SurvivalModeStats stats;

        /// <summary>
        /// BuildRunWaves overwrites this with Environment.TickCount each time random waves are
        /// built, so after that it holds the seed of the current run.
        /// </summary>
        [SerializeField] private int _randomWavesSeed;
        /// <summary>
        /// Set from the map builder's reported Seed after a successful build; MapSeed exposes it
        /// only while a generated map exists.
        /// </summary>
        [SerializeField] private int _mapSeed;

        /// <summary>
        /// Wrappers around every registered PPRHD_AI_Spawner; Construct rebuilds the list and
        /// BuildMap appends the spawners the generated map placed.
        /// </summary>
        [SerializeField] private List<SurvivalModeSpawner> _spawners = new List<SurvivalModeSpawner>();
        /// <summary>
        /// Scratch candidate list shared by both spawner pickers; each pick clears it first, so it
        /// holds nothing meaningful between picks.
        /// </summary>
        [SerializeField] private List<SurvivalModeSpawner> _spawnersStack = new List<SurvivalModeSpawner>();
        [SerializeField] private ReactiveProperty<SurvivalModeState> _state = new ReactiveProperty<SurvivalModeState>();
        /// <summary>
        /// Reset to 0 on every state change; Update advances it while the game is not paused.
        /// </summary>
        [SerializeField] private ReactiveProperty<float> _stateTime = new ReactiveProperty<float>();
        /// <summary>
        /// 0 until the first wave or Fight starts, then 1-based; CurrentWaveEntries subtracts one
        /// to index _runWaves.
        /// </summary>
        [SerializeField] private ReactiveProperty<int> _waveIndex = new ReactiveProperty<int>(0);
        /// <summary>
        /// Run clock for squad windows, difficulty easing, respawn times and wave spawn pacing; it
        /// only advances in Fight and is zeroed only the first time Fight is entered.
        /// </summary>
        [SerializeField] private ReactiveProperty<float> _waveTime = new ReactiveProperty<float>();
        [SerializeField] private GameObject _sharpers;
        [SerializeField] private PPRHD_RandomSpawner_Group _barrelSpawners;

        [Space]
        [SerializeField] private List<Music> _musicTracks = new List<Music>();

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Guards against adding listeners twice when RegisterSpawners runs again after BuildMap.
        /// </summary>
        private readonly HashSet<PPRHD_AI_Spawner> _registeredSpawners = new HashSet<PPRHD_AI_Spawner>();
        /// <summary>
        /// Holds only squad-spawned enemies, and its Count is the alive total compared against the
        /// cap in IsAtAliveCap; wave enemies never enter it.
        /// </summary>
        private readonly Dictionary<IAgent, SquadRuntime> _enemyToSquad = new Dictionary<IAgent, SquadRuntime>();
        private readonly List<SquadRuntime> _runtimeSquads = new List<SquadRuntime>();

        /// <summary>
        /// One entry list per wave, wave N at index N-1; a null wave in a fixed config stays null
        /// and becomes a wave with nothing to spawn.
        /// </summary>
        private readonly List<List<SurvivalSquadEntry>> _runWaves = new List<List<SurvivalSquadEntry>>();
        /// <summary>
        /// Wave enemies still alive; OnEnemyDied and PruneWaveEnemies both remove from it, and a
        /// wave can only clear when it is empty.
        /// </summary>
        private readonly List<IAgent> _waveAliveEnemies = new List<IAgent>();
        /// <summary>
        /// Enemies that currently show a targets-panel marker, so each one is marked once and
        /// hidden again when it dies or the wave ends.
        /// </summary>
        private readonly List<IAgent> _markedWaveEnemies = new List<IAgent>();
        // 1:1 with the current wave's squad entries, counted DOWN.
        private int[] _waveRemaining = Array.Empty<int>();
        /// <summary>
        /// Completed and disposed in Dispose, after which subscribers receive no more wave events.
        /// </summary>
        private readonly Subject<SurvivalWaveEvent> _waveEvents = new Subject<SurvivalWaveEvent>();

        private SurvivalMapBuilder _mapBuilder;
        private SurvivalTabMap _tabMap;
        /// <summary>
        /// Non-null only during SpawnFromSquad's Spawn call, which lets OnEnemySpawned assign the
        /// new enemy to that squad.
        /// </summary>
        private SurvivalMode.SquadRuntime _currentlySpawningSquad;

        /// <summary>
        /// Fetched in Start; OnExperienceChanged and GetProgressInfo read it, so neither works
        /// before Start reaches that step.
        /// </summary>
        private IGameResource _experienceResource;
        /// <summary>
        /// Counts spawns from both squads and waves; GetNextSpawner compares it with
        /// FirstNearSpawnsCount.
        /// </summary>
        private int _totalEnemySpawnsCount;
        /// <summary>
        /// Fractional score left over between AddScore calls, always kept below 1 after a whole
        /// point is taken out.
        /// </summary>
        private float _scoreRemainder;
        private bool _waveTimeStarted;
        /// <summary>
        /// Set by FinishRun; OnPlayerDie and OnVictory check it so a run finishes at most once.
        /// </summary>
        private bool _finished;

        /// <summary>
        /// Null unless random waves were built; endless mode only extends its wave list while this
        /// exists.
        /// </summary>
        private System.Random _waveRandom;
        /// <summary>
        /// Ramp length from the wave generator; exposed as EndlessRampWaves only in endless mode.
        /// </summary>
        private int _waveRamp;
        /// <summary>
        /// Carried from one generated wave to the next through NextShieldStreak.
        /// </summary>
        private int _shieldStreak;
        /// <summary>
        /// Wave time at which TickWave may spawn its next paced enemy; StartNextWave sets it to the
        /// current time so a new wave can spawn at once.
        /// </summary>
        private float _nextWaveSpawnTime;
        /// <summary>
        /// True only during SpawnNextWaveEnemy's Spawn call, so OnEnemySpawned records the enemy as
        /// a wave enemy.
        /// </summary>
        private bool _spawningForWave;

        /// <summary>
        /// In whole-wave mode a wave of 25 enemies takes three frames: 10, 10, then 5.
        /// </summary>
        private const int WholeWaveSpawnsPerFrame = 10;
        /// <summary>
        /// Reset at each wave start so the LastEnemies event fires at most once per wave.
        /// </summary>
        private bool _lastEnemiesAnnounced;

        /// <summary>
        /// Eight sectors of 45 degrees each around the player, used by GetWaveSpawnerAround.
        /// </summary>
        private const int WaveSpawnSectors = 8;

        // Recycling state: last time a spawner was actually spawned from.
        private int _spawnerUseOrder;
        // Per compass sector - the use order it was last picked at in the current wave.
        private readonly int[] _waveSectorLastUse = new int[WaveSpawnSectors];
        /// <summary>
        /// Scratch flags for the current pick: which sectors hold at least one candidate spawner.
        /// </summary>
        private readonly bool[] _waveSectorHasSpawner = new bool[WaveSpawnSectors];

        /// <summary>
        /// Sorts ascending, so spawners that were never used (LastUseOrder 0) and the least
        /// recently used come first.
        /// </summary>
        private static readonly Comparison<SurvivalModeSpawner> ByLastUse =
            (a, b) => a.LastUseOrder.CompareTo(b.LastUseOrder);

        /// <summary>
        /// Seconds, counted with ignoreTimeScale, between a victory and the end screen.
        /// </summary>
        private const float VictoryScreenDelay = 2;
        /// <summary>
        /// Effectively unlimited; these markers go away through UnmarkWaveEnemy or
        /// ClearWaveMarkers, not by timing out.
        /// </summary>
        private const float WaveEnemyMarkerDuration = 9999f;
        public const string LeaderboardName = "endless_survival_nexus";
        public const string WavesLeaderboardName = "endless_survival_nexus_waves";
        /// <summary>
        /// Puts waves above score in one int: the score gets the lower six decimal digits.
        /// </summary>
        public const int WavesLeaderboardMultiplier = 1000000;
        private const float GoldCoinMarkerDuration = float.PositiveInfinity;

        SurvivalModeConfig ISurvivalMode.Config => _config;
        bool ISurvivalMode.IsEnabled => enabled;

        public SurvivalModeType Type {
            get => _type;
            set => _type = value.OrEnabled();
        }

        PlayerProgressInfo ISurvivalMode.ProgressInfo => GetProgressInfo();
        SurvivalModeStats ISurvivalMode.Stats => stats;

        public static ISurvivalMode Instance { get; private set; }

        public SurvivalModeResult Result { get; private set; }

        IReadOnlyReactiveProperty<SurvivalModeState> ISurvivalMode.State => _state;
        IReadOnlyReactiveProperty<int> ISurvivalMode.CurrentWave => _waveIndex;
        IReadOnlyReactiveProperty<float> ISurvivalMode.WaveTime => _waveTime;
        IReadOnlyReactiveProperty<float> ISurvivalMode.StateTime => _stateTime;
        IGameResource ISurvivalMode.XpResource => _experienceResource;

        int ISurvivalMode.TotalWaves => TotalWaveCount;
        /// <summary>
        /// Zero outside endless mode even when a ramp length was computed.
        /// </summary>
        int ISurvivalMode.EndlessRampWaves => IsEndless ? _waveRamp : 0;
        /// <summary>
        /// Counts only wave-tracked enemies; for example 3 alive with remaining counts [2, 0, 4]
        /// reports 9. Squad enemies are not included.
        /// </summary>
        int ISurvivalMode.WaveEnemiesLeft => _waveAliveEnemies.Count + RemainingToSpawn;

        // Only a summary value; the break ticks off the same clock the gameplay uses.
        float ISurvivalMode.BreakTimeLeft => _state.Value == SurvivalModeState.Break
            ? Mathf.Max(0f, CurrentBreakDuration - _stateTime.Value)
            : 0f;

        private Characters.Character Character => Characters.Character.Current;
        /// <summary>
        /// Null when the difficulties service is missing; callers fall back to a factor of 1.
        /// </summary>
        private Configs.Difficulty DifficultyConfig => _difficultiesService?.GetConfig(_gameDifficulty.Value);

        float[] ISurvivalMode.MedalThresholds => _config.GetMedalThresholds(_type);

        /// <summary>
        /// Waves mode is judged by waves cleared, classic mode by final score; FinishRun compares
        /// this value against the medal thresholds.
        /// </summary>
        float ISurvivalMode.MedalValue => IsWaves ? stats.Waves.Value : stats.FinalScore;

        /// <summary>
        /// Floored at 0.01, and a missing difficulty config gives 1.
        /// </summary>
        float ISurvivalMode.GoldDropRate => Mathf.Max(0.01f, DifficultyConfig?.SurvivalGoldDropRate ?? 1f);

        IObservable<SurvivalWaveEvent> ISurvivalMode.WaveEvents => _waveEvents;
        int ISurvivalMode.MapSeed => _mapBuilder ? _mapSeed : 0;

        IReadOnlyReactiveProperty<DifficultyType> IDifficultyProvider.CurrentDifficultyRx => _gameDifficulty;

        DifficultyType IDifficultyProvider.CurrentDifficulty {
            get => _gameDifficulty.Value;
            set => _gameDifficulty.Value = value;
        }

        // The waves config, null without a mode config.
        private SurvivalWavesConfig WavesConfig => _config != null ? _config.Waves : null;

        private bool IsWaves => _type == SurvivalModeType.Waves;

        /// <summary>
        /// Endless requires a waves config; TotalWaveCount then reports 0, and waves are generated
        /// on demand.
        /// </summary>
        private bool IsEndless => WavesConfig != null && WavesConfig.IsEndless;

        /// <summary>
        /// Prefers the built wave list; when it is empty it falls back to the configured WaveCount.
        /// For example, classic mode with 5 configured waves still reports 5.
        /// </summary>
        private int TotalWaveCount => IsEndless ? 0 : (_runWaves.Count > 0 ? _runWaves.Count : (WavesConfig != null ? WavesConfig.WaveCount : 0));

        /// <summary>
        /// Lower bound for rate-scaled intervals and respawn delays, so a high difficulty rate
        /// cannot spawn every frame.
        /// </summary>
        private const float MinScaledInterval = 0.5f;

        /// <summary>
        /// Instance is assigned before the enabled check, so even a disabled component becomes
        /// Instance, but only an enabled one gathers spawners and spawn points.
        /// </summary>
        protected override void Construct() {
            Instance = this;
            if (!enabled) return;

            _spawners.Clear();
            _registeredSpawners.Clear();
            RegisterSpawners();

            // Keeps transforms named Spawn_point_ followed by an integer and sorts them by that
            // number, so Spawn_point_10 comes after Spawn_point_2 and names such as Spawn_point_a
            // are skipped.
            _playerSpawnPoints = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(t => t.name.StartsWith("Spawn_point_") && int.TryParse(t.name.Substring("Spawn_point_".Length), out _))
                .OrderBy(t => int.Parse(t.name.Substring("Spawn_point_".Length)))
                .ToList();
        }

        // Registers every spawner in the scene once and listens to its enemies.
        private void RegisterSpawners() {
            // Inactive spawners are not found, so spawners that are inactive when this runs never
            // take part in the run.
            foreach (var spawner in FindObjectsByType<PPRHD_AI_Spawner>(FindObjectsInactive.Exclude)) {
                // HashSet.Add returns false for a spawner already registered, so a second pass
                // skips it.
                if (!_registeredSpawners.Add(spawner)) continue;
                spawner.SpawnOnStart = false;
                spawner.SpawnVFX2 = false;
                // Every spawn and death now reaches OnEnemySpawned and OnEnemyDied, which tell
                // squad, wave and untracked enemies apart.
                spawner.OnEnemySpawned.AddListener(OnEnemySpawned, false);
                spawner.OnEnemyDied.AddListener(OnEnemyDied, false);
                _spawners.Add(new SurvivalModeSpawner(spawner));
            }
        }

        // Builds the generated map, then registers the spawners it placed.
        public void BuildMap(int seed) {
            if (!enabled) return;
            // When the builder is missing or its Build fails, _mapBuilder ends up null and Start
            // takes the plain-scene path: teleport to a spawn point, and leaderboard submission
            // remains possible.
            _mapBuilder = FindAnyObjectByType<SurvivalMapBuilder>();
            if (!_mapBuilder) return;
            if (!_mapBuilder.Build(seed)) {
                _mapBuilder = null;
                return;
            }
            _mapSeed = _mapBuilder.Seed;
            // Picks up the spawners the map just created; those already registered in Construct
            // are skipped.
            RegisterSpawners();
        }

        // Places the player at the generated map's start, without the teleport sound and particles.
        private void MovePlayerToMapStart() {
            var start = _mapBuilder.PlayerStart;
            var locomotion = Singleton<PPRHD_player_locomotion_rb>.Instance;
            // Leaves the player where it is when either the map start or the locomotion singleton
            // is missing.
            if (!start || !locomotion) return;
            locomotion.Stop();
            // Both the rigidbody and the transform are moved so the physics body and the transform
            // agree in the same frame.
            locomotion.rb.position = start.position;
            locomotion.transform.position = start.position;
            locomotion.PlayerCamera.transform.forward = start.forward;
            Singleton<PPRHD_player_camera>.Instance.Forward = start.forward;
        }

        /// <summary>
        /// Setup waits for the play state, five frames and 0.05 seconds of scaled time before
        /// touching the player, weapons or spawners; nothing below runs if the object is destroyed
        /// first.
        /// </summary>
        private async void Start() {
            if (_selectSelfOnStart) {
                this.TrySelectInEditor();
            }
            // Waits below are cancelled when this object is destroyed.
            var ct = this.GetCancellationTokenOnDestroy();
            try {
                await UniTask.WaitUntil(() => _gameStateMachine.IsIn<IPlayState>(), cancellationToken: ct);
                await UniTask.DelayFrame(5, cancellationToken: ct);
                await UniTask.Delay(TimeSpan.FromSeconds(0.05f), false, cancellationToken: ct);
                // The map's navmesh builds asynchronously; surrounding the player before
                // it is ready leaves the spawners without a single reachable point.
                if (_mapBuilder) {
                    // The lambda also checks for a destroyed builder, so the wait ends instead of
                    // hanging if the map builder goes away.
                    await UniTask.WaitUntil(() => !_mapBuilder || _mapBuilder.IsNavReady, cancellationToken: ct);
                }
            }
            catch (OperationCanceledException) {
                return;
            }
            catch (Exception e) {
                Debug.LogException(e);
                return;
            }
            // A destroyed Unity object compares equal to null even when no cancellation was
            // raised, so the setup stops here.
            if (this == null) return;

            // Precedence groups this as: no waves config, or a non-endless config with zero waves;
            // endless configs pass even with a WaveCount of 0.
            if (IsWaves && (WavesConfig == null || !WavesConfig.IsEndless && WavesConfig.WaveCount == 0)) {
                Debug.LogError("SurvivalMode: wave based selected but SurvivalModeConfig.Waves has no waves, running classic instead");
                _type = SurvivalModeType.Classic;
            }

            // Runs before anything reads TotalWaveCount or CurrentWaveEntries, since both depend
            // on _runWaves.
            if (IsWaves) BuildRunWaves();

            // FinishRun, MedalValue and OnWaveCleared all read stats.Waves, so it is created here
            // when the serialized stats lack it.
            stats.Waves ??= new ReactiveProperty<int>();

            if (_mapBuilder) MovePlayerToMapStart();
            else TryTeleportPlayerToRandomSpawnPoint();

            // The tab map needs the map builder, the map manager and the enemy manager.
            if (_mapBuilder && _mapManager != null && _enemyManager != null) {
                _tabMap = new SurvivalTabMap(_mapManager, _enemyManager, _mapBuilder);
            }
            // Weapons, upgrade objects and squads are set up before the first RunState, so Fight
            // never starts without them.
            GiveSurvivalStartingWeapons();
            ActivateSurvivalUpgradeObjects();
            BuildRuntimeSquads();

            // Must come before the subscription below and before any GetProgressInfo call, which
            // both use _experienceResource.
            _experienceResource = Character.Inventory.Get(_config.Progress.ExperienceResource, true);

            // Pairwise emits from the second value on, and only increases pass the filter, so the
            // Remove in OnExperienceChanged does not trigger it again.
            _experienceResource.AmountRx.Pairwise()
                .Where(p => p.Current > p.Previous)
                .Subscribe(p => OnExperienceChanged(p.Current))
                .AddTo(_disposables);

            if (Singleton<PPRHD_ComboMeter>.Instance != null) {
                // Only positive changes count: a combo score going from 120 to 150 adds 30, and a
                // reset to 0 adds nothing.
                Singleton<PPRHD_ComboMeter>.Instance.ComboSessionScore.Pairwise()
                    .Where(p => p.Current > p.Previous)
                    .Subscribe(p => AddScore(p.Current - p.Previous)).AddTo(_disposables);
            }

            RunState(SurvivalModeState.Prepare);
            PlayRandomMusicTrack();

            if (_gameplayUI != null) _gameplayUI.Open();
            _gameGlobal.OnSurvivalModeStarted();
        }

        /// <summary>
        /// Scales by the difficulty multiplier and carries fractions: with 1.5, adding 3 gives 4.5,
        /// so 4 is scored and 0.5 kept; adding 1 next gives 2.0, so 2 is scored. Negative
        /// multipliers count as 0.
        /// </summary>
        private void AddScore(int amount) {
            float multiplier = Mathf.Max(0f, DifficultyConfig?.SurvivalScoreMultiplier ?? 1f);
            _scoreRemainder += amount * multiplier;
            int whole = Mathf.FloorToInt(_scoreRemainder);
            if (whole <= 0) return;
            _scoreRemainder -= whole;
            stats.Score.Value += whole;
        }

        private void PlayRandomMusicTrack() {
            // Plays nothing if there is no music service or no track list; a random pick of
            // Music.None also stays silent.
            if (_gameMusic == null || _musicTracks == null || _musicTracks.Count == 0) return;
            var music = _musicTracks.GetRandomItem();
            if (music == Music.None) return;
            _gameMusic.Play(music);
        }

        /// <summary>
        /// Ignored once the run has finished, so a death after a victory does not turn it into a
        /// loss.
        /// </summary>
        public void OnPlayerDie() {
            if (_finished) return;
            FinishRun(false);
        }

        /// <summary>
        /// The coin count is written into stats before TransferGoldCoinsToUpgradesVault empties the
        /// character's coins, so the result still shows the coins collected.
        /// </summary>
        private void FinishRun(bool victory) {
            _finished = true;
            ClearWaveMarkers();

            var coins = Character?.Inventory.Get(PPRHD_ResourceType.gold_coins, true);
            stats.Coins.Value = coins != null ? coins.AmountInt : 0;

            Result = new SurvivalModeResult {
                Character = Character,
                Stats = stats,
                Type = _type,
                Victory = victory
            };

            TransferGoldCoinsToUpgradesVault();
            _gameProfile.OnNewSurvivalModeResult(Result);
            // Reaching the fourth medal threshold (index 3) unlocks the Otherworlder character and
            // the related Steam achievement.
            if (_config != null && Result.MedalValue >= _config.GetMedalThresholds(_type)[3]) {
                _gameProfile.UnlockCharacter(CharacterType.Otherworlder);
                _steam?.UnlockAchievement("char_survival");
            }
            SubmitFinalScoreToLeaderboard();

            // On death the run's weapons are removed here; on victory they are removed
            // once the victory screen shows.
            if (!victory && Singleton<PPRHD_player_weapon_manager>.Instance != null) {
                Singleton<PPRHD_player_weapon_manager>.Instance.RemoveAllRuntimeWeapons();
            }

            // Entering Result stops the per-state logic in Update, so no more spawning or wave
            // ticking happens.
            RunState(SurvivalModeState.Result);
        }

        /// <summary>
        /// Runtime weapons are removed first, then the pistol is given; each other weapon is given
        /// only if its unlock stat level is above 0, and the pistol is equipped at the end.
        /// </summary>
        private void GiveSurvivalStartingWeapons() {
            var weapons = Singleton<PPRHD_player_weapon_manager>.Instance;
            if (weapons == null) return;

            weapons.RemoveAllRuntimeWeapons();
            GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.Pistol);

            // The pencil unlock also opens its three pencil abilities, if the ability manager
            // exists.
            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Pencil_Unlock) > 0) {
                GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.Pencil);
                var abilities = Singleton<PPRHD_player_ability_manager>.Instance;
                if (abilities != null) {
                    abilities.Unlock(AbilityType.Pencil_Use);
                    abilities.Unlock(AbilityType.Pencil_Erase);
                    abilities.Unlock(AbilityType.Pencil_Bomb);
                }
            }

            var abilityManager = Singleton<PPRHD_player_ability_manager>.Instance;

            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Shotgun_Unlock) > 0) {
                GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.Shotgun);
            }
            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Machinegun_Unlock) > 0) {
                GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.MachineGun);
            }
            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Railgun_Unlock) > 0) {
                GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.RailGun);
            }
            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Rocket_Unlock) > 0) {
                GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.RocketLauncher);
            }
            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Nuke_Unlock) > 0) {
                GiveWeaponWithFullAmmo(weapons, PPRHD_weapon_type.Nuke);
            }

            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_SlowMotion) > 0) {
                abilityManager.Unlock(AbilityType.Heal);
            }

            weapons.Equip(PPRHD_weapon_type.Pistol, false);
        }

        /// <summary>
        /// Handles the scene's inspector-assigned objects: barrels spawn when the upgrade is owned,
        /// and the sharpers object is switched on or off to match the upgrade.
        /// </summary>
        private void ActivateSurvivalUpgradeObjects() {
            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Barrels) > 0 && _barrelSpawners) {
                _barrelSpawners.SpawnAllSpawners();
            }

            if (Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_PencilSharpers) > 0) {
                if (_sharpers) _sharpers.SetActive(true);
            } else if (_sharpers) {
                _sharpers.SetActive(false);
            }

            // A generated map carries its own upgrade objects.
            if (_mapBuilder) ActivateMapUpgradeObjects();
        }

        // Map-generated counterpart of the inspector hooks above; the same stat levels gate them.
        private void ActivateMapUpgradeObjects() {
            bool barrels = Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_Barrels) > 0;
            bool sharpers = Characters.Stats.StatExtensions.Level(Characters.Stats.StatType.Survival_PencilSharpers) > 0;
            // Sharpers groups are toggled to match the upgrade; any other group spawns barrels
            // only when barrels are unlocked and it carries a spawner group component, and is
            // otherwise left as it is.
            foreach (var group in _mapBuilder.UpgradeGroups) {
                if (!group) continue;
                if (group.Upgrade == SurvivalPieceUpgrade.Sharpers) {
                    group.gameObject.SetActive(sharpers);
                } else if (barrels && group.TryGetComponent<PPRHD_RandomSpawner_Group>(out var spawners)) {
                    spawners.SpawnAllSpawners();
                }
            }
        }

        private static void GiveWeaponWithFullAmmo(PPRHD_player_weapon_manager weapons, PPRHD_weapon_type type) {
            // Adds MaxAmount to the ammo of the weapon returned by PickUp; if no weapon or no ammo
            // comes back, nothing is added.
            var existing = weapons.PickUp(type);
            if (existing != null && existing.Ammo != null) {
                existing.Ammo.Add(existing.Ammo.MaxAmount);
            }
        }

        public static string GetLeaderboardName(SurvivalModeType type)
            => type == SurvivalModeType.Waves ? WavesLeaderboardName : LeaderboardName;

        // Topmost waves win; on the same wave, higher score - encoded as one value the
        // leaderboard can rank by.
        public static int GetWavesLeaderboardScore(int waves, int score)
            => waves * WavesLeaderboardMultiplier + Mathf.Clamp(score, 0, WavesLeaderboardMultiplier - 1);

        // Submits the finished run's value to the mode's leaderboard.
        private void SubmitFinalScoreToLeaderboard() {
            // Nothing is submitted without a connected Steam session.
            if (_steam == null || !_steam.IsConnected.Value) return;
            if (_mapBuilder) return; // generated map runs are not ranked
            // Waves runs use the combined encoding; classic runs submit the rounded final score.
            int value = IsWaves
                ? GetWavesLeaderboardScore(stats.Waves.Value, stats.Score.Value)
                : Mathf.RoundToInt(stats.FinalScore);
            // Submitted fire-and-forget; the outcome of the call is not awaited here.
            _steam.SubmitLevelScore(GetLeaderboardName(_type), value).Forget();
        }

        /// <summary>
        /// Moves the whole coin amount from the run's character to the vault character and saves
        /// the profile; it does nothing if either character is missing or there are no coins.
        /// </summary>
        private void TransferGoldCoinsToUpgradesVault() {
            var vaultCharacter = _gameProfile?.SurvivalUpgrades?.Character;
            if (vaultCharacter == null || Character == null) return;
            var coins = Character.Inventory.Get(PPRHD_ResourceType.gold_coins, true);
            if (coins == null || coins.AmountInt <= 0) return;
            vaultCharacter.Inventory.Get(PPRHD_ResourceType.gold_coins, true).Add(coins.AmountInt);
            coins.Remove(coins.AmountInt);
            _gameProfile.Save();
        }

        /// <summary>
        /// With no argument, takes the first available character that belongs to survival mode and
        /// is unlocked.
        /// </summary>
        public void SetCharacter(CharacterType? characterType = null) {
            var type = characterType ?? _charactersService.AvailableCharacters
                .First(c => c.GameMode == GameMode.Survival && c.IsUnlocked).Type;
            _charactersService.SetSurvivalCharacter(type);
        }

        public void HighlightGoldCoin(GameObject coin) {
            if (coin == null) return;
            // The highlight effect is spawned as a child of the coin, so it moves with the coin
            // and is removed along with it.
            var fx = _config != null ? _config.GoldCoinDrop?.Fx : null;
            if (fx != null) {
                Instantiate(fx, coin.transform, false);
            }
            MarkPickup(coin, GoldCoinMarkerDuration, LevelStateTarget.Type.Coin);
        }

        /// <summary>
        /// The marker lasts for the given duration; if the target has a pickup component, picking
        /// it up hides the marker early.
        /// </summary>
        public void MarkPickup(GameObject target, float duration, LevelStateTarget.Type icon) {
            if (target == null || _targetsPanel == null) return;
            _targetsPanel.ShowTemporaryMarker(target, duration, icon);
            if (target.TryGetComponent<PPRHD_ItemPickup>(out var pickup)) {
                // The delegate is declared before it is assigned so the lambda can refer to itself
                // and remove its own listener after the first pickup.
                Action onPickedUp = null;
                onPickedUp = () => {
                    pickup.OnItemPickedUpRelay.RemoveListener(onPickedUp);
                    _targetsPanel.HideTemporaryMarker(target);
                };
                pickup.OnItemPickedUpRelay.AddListener(onPickedUp, false);
            }
        }

        /// <summary>
        /// Levels up at most once per XP increase and only while the gameplay UI is the current
        /// window, so no level-up starts while the popup is open. Extra XP carries over: 14 XP
        /// against a requirement of 10 leaves 4 after the level-up.
        /// </summary>
        private void OnExperienceChanged(float value) {
            var info = GetProgressInfo();
            if (!info.IsMaxLevel && info.CurrentXp >= info.NextLevelXp && _gameUI.CurrentWindow.Value is SurvivalModeGameplayUI) {
                Character.Level.Value++;
                _experienceResource.Remove(info.NextLevelXp);
                // The popup's close resumes the state the level was gained in.
                var state = _state.Value;
                RunState(SurvivalModeState.LevelUp);
                // RunState back to Fight does not reset the wave clock, because _waveTimeStarted
                // is already true.
                _levelUpPopup.SetOnClosed(() => RunState(state));
            }
        }

        // Listener on every registered spawner's OnEnemySpawned.
        private void OnEnemySpawned(IAgent enemy) {
            // Squad attribution wins over the wave flag; enemies spawned with neither flag set are
            // not tracked by this class at all.
            if (_currentlySpawningSquad != null) {
                _currentlySpawningSquad.AliveEnemies.AddIfNotContains(enemy);
                _enemyToSquad[enemy] = _currentlySpawningSquad;
            } else if (_spawningForWave) {
                _waveAliveEnemies.AddIfNotContains(enemy);
            }
            // Spawn effects are played for every enemy from a registered spawner, tracked or not.
            if (_config.SpawnVFX) {
                PPRHD_VFX_tools.SpawnEnemySpawnVfx(enemy);
            }
        }

        // Listener on every registered spawner's OnEnemyDied.
        private void OnEnemyDied(IAgent enemy) {
            // Wave enemies are only untracked and unmarked; they never respawn.
            if (_waveAliveEnemies.Remove(enemy)) {
                UnmarkWaveEnemy(enemy);
                return;
            }
            // Enemies not tracked by a squad, or already removed from the map, are ignored.
            if (!_enemyToSquad.TryGetValue(enemy, out var squad)) return;
            _enemyToSquad.Remove(enemy);
            squad.AliveEnemies.RemoveIfContains(enemy);

            // Respawn only during Fight.
            if (_state.Value != SurvivalModeState.Fight) return;
            // Finished squads, and squads whose config has respawn turned off, do not queue a
            // respawn.
            if (squad.Finished) return;
            if (!squad.Config.Respawn.Enabled) return;

            // With delay 4, rate 2 and jitter 0.5, ScaleByRate gives 2 and jitter moves it to
            // between 1.5 and 2.5 seconds of wave time; the result is floored at 0.5.
            float delay = ScaleByRate(squad.Config.Respawn.Delay) + RandomJitter(squad.Config.Respawn.DelayJitter);
            delay = Mathf.Max(MinScaledInterval, delay);
            squad.Pending.Add(new PendingRespawn {
                Type = enemy.EnemyType,
                Time = _waveTime.Value + delay
            });
        }

        /// <summary>
        /// Progress from 0 to 1 over DifficultyDuration of wave time: with a duration of 600, a
        /// wave time of 150 gives 0.25. The 0.0001 floor avoids dividing by zero.
        /// </summary>
        private float DifficultyT {
            get {
                float duration = Mathf.Max(0.0001f, _config.DifficultyDuration);
                return Mathf.Clamp01(_waveTime.Value / duration);
            }
        }

        /// <summary>
        /// Eases from 1 up to IntervalRateMultiplierMax: with max 3 and a curve value of 0.5 the
        /// rate is 2. A max below 1 counts as 1, so intervals never get longer.
        /// </summary>
        private float CurrentIntervalRateMultiplier {
            get {
                float eased = Mathf.Clamp01(_config.IntervalRateMultiplierCurve.Evaluate(DifficultyT));
                return Mathf.Lerp(1f, Mathf.Max(1f, _config.IntervalRateMultiplierMax), eased);
            }
        }

        /// <summary>
        /// Eases from MaxAliveEnemies toward the larger of it and MaxAliveEnemiesMax: 10 to 30 at
        /// an eased value of 0.25 gives 15. A result of 0 means no cap.
        /// </summary>
        private int CurrentMaxAliveEnemies {
            get {
                float eased = Mathf.Clamp01(_config.MaxAliveEnemiesCurve.Evaluate(DifficultyT));
                float cap = Mathf.Lerp(
                    _config.MaxAliveEnemies,
                    Mathf.Max(_config.MaxAliveEnemies, _config.MaxAliveEnemiesMax),
                    eased
                );
                return Mathf.Max(0, Mathf.RoundToInt(cap));
            }
        }

        /// <summary>
        /// Interval 3 at rate 2 becomes 1.5, while 0.6 at rate 2 would be 0.3 and is raised to 0.5.
        /// </summary>
        private float ScaleByRate(float interval) {
            float rate = Mathf.Max(0.0001f, CurrentIntervalRateMultiplier);
            return Mathf.Max(MinScaledInterval, interval / rate);
        }

        /// <summary>
        /// Counts only squad enemies; wave enemies are capped separately in TickWave.
        /// </summary>
        private bool IsAtAliveCap() {
            int cap = CurrentMaxAliveEnemies;
            return cap > 0 && _enemyToSquad.Count >= cap;
        }

        /// <summary>
        /// A squad may top up to the cap only while it is the only ACTIVE squad at the
        /// moment, one that shares the time window with the others gets an equal share
        /// of the cap - so declaring infinite squads forever can not freeze the rest.
        /// </summary>
        private bool CanSpawnFor(SquadRuntime squad) {
            if (IsAtAliveCap()) return false;
            int cap = CurrentMaxAliveEnemies;
            if (cap <= 0) return true;
            float time = _waveTime.Value;
            int activeCount = 0;
            // Only squads that are unfinished and inside their time window count. For example, a
            // cap of 15 with 4 active squads gives each a share of ceil(3.75) = 4.
            for (int i = 0; i < _runtimeSquads.Count; i++) {
                var other = _runtimeSquads[i];
                if (!other.Finished && other.IsActiveAt(time)) activeCount++;
            }
            if (activeCount <= 1) return true;
            int share = Mathf.Max(1, Mathf.CeilToInt((float)cap / activeCount));
            return squad.AliveEnemies.Count < share;
        }

        /// <summary>
        /// Entering the current state again does nothing and keeps the state timer running;
        /// otherwise the timer restarts at 0.
        /// </summary>
        private void RunState(SurvivalModeState state) {
            if (state == _state.Value) return;

            _state.Value = state;
            _stateTime.Value = 0;

            switch (state) {
                case SurvivalModeState.Fight:
                    // Classic mode has no StartNextWave, so its first Fight sets the index to 1;
                    // the wave clock starts only once and keeps running across later Fight
                    // entries.
                    if (_waveIndex.Value == 0) _waveIndex.Value = 1;
                    if (!_waveTimeStarted) {
                        _waveTime.Value = 0;
                        _waveTimeStarted = true;
                    }
                    break;
                case SurvivalModeState.Prepare:
                    break;
                case SurvivalModeState.LevelUp:
                    // Every level-up opens the popup with three rewards from the rewards service.
                    _levelUpPopup.Open(_rewardsService.GetSurvivalModeLevelUpRewards(3));
                    break;
            }

            Debug.Log($"Survival state changed to {state}");
        }

        private void Update() {
            // While paused, no timers advance and no spawning happens.
            if (_gameStateMachine.IsPaused) return;

            // Unscaled delta, so slow motion or a zero time scale does not slow the run's timers.
            float deltaTime = Time.unscaledDeltaTime;
            _stateTime.Value += deltaTime;

            // Run time counts Fight, LevelUp and Break, but not Prepare or Result.
            if (_state.Value is SurvivalModeState.Fight or SurvivalModeState.LevelUp or SurvivalModeState.Break) {
                stats.Time.Value += deltaTime;
            }

            switch (_state.Value) {
                case SurvivalModeState.Prepare:
                    // When Prepare ends, classic goes to Fight; waves mode goes to Break if the
                    // first-wave delay is positive (the index is still 0), otherwise the first
                    // wave starts at once.
                    if (_stateTime.Value > _config.States.PrepareTime) {
                        if (!IsWaves) RunState(SurvivalModeState.Fight);
                        else if (CurrentBreakDuration > 0) RunState(SurvivalModeState.Break);
                        else StartNextWave();
                    }
                    break;
                case SurvivalModeState.Break:
                    if (_stateTime.Value >= CurrentBreakDuration) StartNextWave();
                    break;
                case SurvivalModeState.Fight:
                    // The wave clock advances only here, so LevelUp and Break freeze squad
                    // windows, respawn timers and difficulty.
                    _waveTime.Value += deltaTime;
                    if (IsWaves) TickWave();
                    else TickSquads();
                    break;
            }
        }

        // Before the first wave the first-wave delay applies, afterwards the break duration.
        private float CurrentBreakDuration {
            get {
                var cfg = WavesConfig;
                if (cfg == null) return 0;
                // While the index is 0, the break is the first-wave delay; after any wave has
                // started it is BreakDuration.
                return _waveIndex.Value == 0 ? cfg.FirstWaveDelay : cfg.BreakDuration;
            }
        }

        /// <summary>
        /// Sum of the per-entry counts still to spawn in the current wave; 0 after a cheat clear or
        /// for a wave with no entries.
        /// </summary>
        private int RemainingToSpawn {
            get {
                int remaining = 0;
                for (int i = 0; i < _waveRemaining.Length; i++) remaining += _waveRemaining[i];
                return remaining;
            }
        }

        /// <summary>
        /// Fixed configs copy each wave's entry list as is; random configs seed a fresh generator
        /// from the tick count, so each run gets new waves, and generate WaveCount waves up front.
        /// </summary>
        private void BuildRunWaves() {
            _runWaves.Clear();
            var cfg = WavesConfig;
            if (cfg == null) return;

            if (!cfg.IsRandom) {
                if (cfg.UseRandomWaves) Debug.LogError("SurvivalMode: UseRandomWaves is on but RandomConfig is empty, using the Waves list");
                foreach (var wave in cfg.Waves) _runWaves.Add(wave != null ? wave.Enemies : null);
                return;
            }

            int amount = cfg.WaveCount;

            // The ramp is computed before any wave is generated, because every Generate call
            // receives it.
            _waveRamp = SurvivalWaveGenerator.RampLength(cfg.RandomConfig, cfg, amount);
            _randomWavesSeed = Environment.TickCount;
            _waveRandom = new System.Random(_randomWavesSeed);
            _shieldStreak = 0;
            while (_runWaves.Count < amount) AddRandomWave();
        }

        private void AddRandomWave() {
            var cfg = WavesConfig.RandomConfig;
            // The wave number passed is 1-based (list count plus 1), and the shield streak from
            // the previous wave is passed in and then updated.
            var wave = SurvivalWaveGenerator.Generate(cfg, _runWaves.Count + 1, _waveRamp, _gameData, _waveRandom, log: true, _shieldStreak);
            _shieldStreak = SurvivalWaveGenerator.NextShieldStreak(cfg, wave, _shieldStreak);
            _runWaves.Add(wave);
        }

        /// <summary>
        /// The old index doubles as the new wave's 0-based slot: index 2 becomes 3 and reads
        /// _runWaves[2].
        /// </summary>
        private void StartNextWave() {
            int wave = _waveIndex.Value;
            // The wave index advances by the counter, not by _runWaves.Count.
            _waveIndex.Value = wave + 1;

            // Endless extends its wave list as it goes.
            if (IsEndless && _waveRandom != null) {
                while (_runWaves.Count <= wave) AddRandomWave();
            }

            var entries = wave < _runWaves.Count ? _runWaves[wave] : null;
            int count = entries?.Count ?? 0;
            _waveRemaining = new int[count];
            // Null entries and negative amounts become 0, so they never take part in the weighted
            // pick.
            for (int i = 0; i < count; i++) _waveRemaining[i] = Mathf.Max(0, entries[i]?.Amount ?? 0);

            // Clearing the per-wave tracking also resets sector recency, so every sector starts
            // equal in each wave.
            _waveAliveEnemies.Clear();
            ClearWaveMarkers();
            Array.Clear(_waveSectorLastUse, 0, WaveSpawnSectors);
            _lastEnemiesAnnounced = false;

            // From Break this enters Fight; when called during Fight with no break, RunState is a
            // no-op and the state timer keeps counting.
            RunState(SurvivalModeState.Fight);
            // Set after RunState so the first paced spawn of the new wave can happen on the next
            // tick.
            _nextWaveSpawnTime = _waveTime.Value;
            SendWaveEvent(SurvivalWaveEventType.Started);
        }

        /// <summary>
        /// Each event carries the current 1-based wave and the total, which is 0 in endless mode.
        /// </summary>
        private void SendWaveEvent(SurvivalWaveEventType type, int count = 0) {
            _waveEvents.OnNext(new SurvivalWaveEvent {
                Type = type,
                Wave = _waveIndex.Value,
                TotalWaves = TotalWaveCount,
                Count = count
            });
        }

        private void TickWave() {
            // Pruning first makes the alive count used by the cap and the cleared check reflect
            // enemies destroyed or disabled without a death callback.
            PruneWaveEnemies();

            var cfg = WavesConfig;
            int remaining = RemainingToSpawn;
            // Whole-wave mode ignores both the alive cap and the spawn interval; paced mode spawns
            // one enemy per interval, and only below the wave's cap.
            if (remaining > 0 && cfg.SpawnWholeWave) {
                for (int i = 0; i < WholeWaveSpawnsPerFrame && RemainingToSpawn > 0; i++) SpawnNextWaveEnemy();
                remaining = RemainingToSpawn;
            } else if (remaining > 0 && _waveTime.Value >= _nextWaveSpawnTime) {
                int cap = cfg.GetMaxAliveEnemies(_waveIndex.Value);
                // A cap of 0 or less means no cap; while at the cap, _nextWaveSpawnTime is not
                // moved, so the spawn is retried on the next frame.
                if (cap <= 0 || _waveAliveEnemies.Count < cap) {
                    SpawnNextWaveEnemy();
                    // The interval is not scaled by difficulty and is floored at 0.05 seconds.
                    _nextWaveSpawnTime = _waveTime.Value + Mathf.Max(0.05f, cfg.SpawnInterval);
                    remaining = RemainingToSpawn;
                }
            }

            if (remaining > 0) return;

            // Only once nothing is left to spawn: no enemies alive clears the wave, otherwise the
            // remaining few may get marked.
            if (_waveAliveEnemies.Count == 0) OnWaveCleared();
            else MarkLastWaveEnemies();
        }

        private void SpawnNextWaveEnemy() {
            var entries = CurrentWaveEntries;
            if (entries == null) return;

            // Each entry's weight is its priority weight times its remaining count. For example, A
            // (weight 2, 3 left) gives 6 and B (weight 1, 4 left) gives 4; a roll of 7 out of 10
            // picks B.
            float totalWeight = 0;
            for (int i = 0; i < _waveRemaining.Length; i++) {
                if (_waveRemaining[i] <= 0) continue;
                totalWeight += SurvivalEnemyPriority.GetWeight(entries[i].Type) * _waveRemaining[i];
            }
            if (totalWeight <= 0) return;

            float rolled = UnityEngine.Random.value * totalWeight;
            int chosen = -1;
            float accumulated = 0;
            for (int i = 0; i < _waveRemaining.Length; i++) {
                if (_waveRemaining[i] <= 0) continue;
                accumulated += SurvivalEnemyPriority.GetWeight(entries[i].Type) * _waveRemaining[i];
                // chosen follows every non-empty entry, so a roll that float rounding pushes past
                // the total lands on the last one.
                chosen = i;
                if (rolled < accumulated) break;
            }
            if (chosen < 0) return;

            _waveRemaining[chosen]--;
            // SpawnFromAllSides uses the sector picker; otherwise the same picker as squads is
            // used.
            var spawner = WavesConfig.SpawnFromAllSides ? GetWaveSpawnerAround() : GetNextSpawner();
            if (spawner == null) return;
            // The flag is cleared in finally, so an exception thrown during Spawn cannot leave
            // later spawns marked as wave enemies.
            _spawningForWave = true;
            try {
                spawner.Spawn(entries[chosen].Type, 1);
            }
            finally {
                _spawningForWave = false;
            }
            _totalEnemySpawnsCount++;
        }

        private List<SurvivalSquadEntry> CurrentWaveEntries {
            get {
                int i = _waveIndex.Value - 1;
                return i >= 0 && i < _runWaves.Count ? _runWaves[i] : null;
            }
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip the element that slides into the removed
        /// slot.
        /// </summary>
        private void PruneWaveEnemies() {
            for (int i = _waveAliveEnemies.Count - 1; i >= 0; i--) {
                var enemy = _waveAliveEnemies[i];
                // Destroyed agents surface as a destroyed Unity object, not a null reference;
                // inactive or dead agents no longer count either.
                if (enemy is UnityEngine.Object obj && obj == null
                    || enemy.GameObject == null || !enemy.GameObject.activeInHierarchy
                    || enemy.Health == null || enemy.Health.IsDead) {
                    _waveAliveEnemies.RemoveAt(i);
                    UnmarkWaveEnemy(enemy);
                }
            }
        }

        // Marks the remaining enemies once few enough are left, announcing it once per wave.
        private void MarkLastWaveEnemies() {
            var cfg = WavesConfig;
            // A MarkLastEnemiesCount of 0 or less turns marking off; otherwise marking waits until
            // at most that many enemies remain.
            if (cfg.MarkLastEnemiesCount <= 0) return;
            if (_waveAliveEnemies.Count > cfg.MarkLastEnemiesCount) return;

            if (!_lastEnemiesAnnounced) {
                _lastEnemiesAnnounced = true;
                SendWaveEvent(SurvivalWaveEventType.LastEnemies, _waveAliveEnemies.Count);
            }
            if (_targetsPanel == null) return;
            foreach (var enemy in _waveAliveEnemies) {
                // Enemies already marked are skipped, so each one gets a single marker.
                if (_markedWaveEnemies.Contains(enemy)) continue;
                _markedWaveEnemies.Add(enemy);
                _targetsPanel.ShowTemporaryMarker(enemy.GameObject, WaveEnemyMarkerDuration, LevelStateTarget.Type.Enemy);
            }
        }

        private void UnmarkWaveEnemy(IAgent enemy) {
            // Only enemies that were marked have a marker to hide.
            if (!_markedWaveEnemies.Remove(enemy)) return;
            if (_targetsPanel != null && enemy.GameObject != null) {
                _targetsPanel.HideTemporaryMarker(enemy.GameObject);
            }
        }

        private void ClearWaveMarkers() {
            if (_targetsPanel != null) {
                foreach (var enemy in _markedWaveEnemies) {
                    if (enemy.GameObject != null) _targetsPanel.HideTemporaryMarker(enemy.GameObject);
                }
            }
            _markedWaveEnemies.Clear();
        }

        /// <summary>
        /// stats.Waves records the wave just cleared. A non-endless run that clears its last wave
        /// wins; otherwise the run takes a break or starts the next wave at once.
        /// </summary>
        private void OnWaveCleared() {
            ClearWaveMarkers();
            stats.Waves.Value = _waveIndex.Value;
            if (!IsEndless && _waveIndex.Value >= TotalWaveCount) {
                SendWaveEvent(SurvivalWaveEventType.Victory);
                OnVictory();
                return;
            }
            if (CurrentBreakDuration > 0) {
                // The state changes to Break before the Cleared event is sent, so listeners
                // already see the break when they handle the event.
                RunState(SurvivalModeState.Break);
                SendWaveEvent(SurvivalWaveEventType.Cleared);
            }
            else {
                // No break: the next wave starts right away.
                SendWaveEvent(SurvivalWaveEventType.Cleared);
                StartNextWave();
            }
        }

        /// <summary>
        /// Does nothing if the run already ended, for example through a death.
        /// </summary>
        private void OnVictory() {
            if (_finished) return;
            // The player can no longer die once the run is won.
            if (_player?.Health != null) _player.Health.Immortal = true;
            FinishRun(true);
            ShowVictoryScreenAsync().Forget();
        }

        private async UniTaskVoid ShowVictoryScreenAsync() {
            // Cancelled when this object is destroyed.
            try {
                // Waits two seconds of unscaled time; if the object is destroyed first, the end
                // screen is skipped.
                await UniTask.Delay(TimeSpan.FromSeconds(VictoryScreenDelay), ignoreTimeScale: true,
                    cancellationToken: this.GetCancellationTokenOnDestroy());
            }
            catch (OperationCanceledException) {
                return;
            }
            var weapons = Singleton<PPRHD_player_weapon_manager>.Instance;
            if (weapons != null) {
                // Weapons are hidden and removed, movement stops and input is disabled before the
                // end screen shows, so the player cannot act behind it.
                weapons.HideWeaponAndLockWeaponUse(false);
                weapons.RemoveAllRuntimeWeapons();
            }
            if (Singleton<PPRHD_player_locomotion_rb>.Instance != null) {
                Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();
            }
            _input?.DisableInput();
            Singleton<PPRHD_UI>.Instance.HideHealthPulse();
            Singleton<PPRHD_UI>.Instance.ShowScreen_YouDead();
        }

        // Cheat: finish the CURRENT wave (all spawns + all alive enemies).
        public void CheatFinishWave() {
            if (!IsWaves || _state.Value != SurvivalModeState.Fight) return;
            // Zeroing the counts and alive list lets OnWaveCleared run normally; the enemies still
            // in the scene are not destroyed.
            Array.Clear(_waveRemaining, 0, _waveRemaining.Length);
            _waveAliveEnemies.Clear();
            OnWaveCleared();
        }

        // Classic mode cheat: wind the same timebase the HUD shows (WaveTime) forward,
        // so spawners/squads fire as if that much real time had passed.
        public void CheatAddClassicTime(float seconds) {
            if (IsWaves) return;
            // Adding time during Prepare starts the fight first, so the added time also counts
            // toward squad windows.
            if (_state.Value == SurvivalModeState.Prepare) RunState(SurvivalModeState.Fight);
            if (_state.Value != SurvivalModeState.Fight) return;
            _waveTime.Value += seconds;
            stats.Time.Value += seconds;
        }

        /// <summary>
        /// Null squad configs are skipped; each remaining one gets a fresh runtime that has not
        /// started.
        /// </summary>
        private void BuildRuntimeSquads() {
            _runtimeSquads.Clear();
            if (_config.Squads == null) return;
            foreach (var squad in _config.Squads) {
                if (squad == null) continue;
                _runtimeSquads.Add(new SquadRuntime { Config = squad });
            }
        }

        /// <summary>
        /// A squad before its start time is just skipped; one past the end of a finite window is
        /// finished, and its queued respawns are dropped.
        /// </summary>
        private void TickSquads() {
            float time = _waveTime.Value;
            foreach (var squad in _runtimeSquads) {
                if (squad.Finished) continue;

                if (!squad.IsActiveAt(time)) {
                    if (squad.Started && !squad.Config.IsInfinite && time >= squad.Config.StartTime + squad.Config.Duration) {
                        squad.Finished = true;
                        squad.Pending.Clear();
                    }
                    continue;
                }

                // The first active frame starts the squad; later frames advance it, and queued
                // respawns are handled every active frame.
                if (!squad.Started) {
                    StartSquad(squad);
                } else {
                    AdvanceSquad(squad);
                }

                ProcessPendingRespawns(squad);
            }
        }

        /// <summary>
        /// Bursts spawn the whole burst, continuous squads spawn one enemy; on failure
        /// NextEventTime is set to the current time, so the squad is eligible again on the next
        /// tick.
        /// </summary>
        private void StartSquad(SquadRuntime squad) {
            squad.Started = true;

            if (squad.Config.Mode == SpawnMode.Burst) {
                // Keep retrying each frame while capped / no spawner is free, so the
                // squad's window is still honored.
                if (TrySpawnBurst(squad)) {
                    squad.NextEventTime = _waveTime.Value + GetBurstInterval(squad);
                } else {
                    squad.NextEventTime = _waveTime.Value;
                }
            } else {
                if (TrySpawnContinuousOne(squad)) {
                    squad.NextEventTime = _waveTime.Value + ScaleByRate(squad.Config.Continuous.Interval);
                } else {
                    squad.NextEventTime = _waveTime.Value;
                }
            }
        }

        private void AdvanceSquad(SquadRuntime squad) {
            if (_waveTime.Value < squad.NextEventTime) return;

            // Continuous intervals shrink with difficulty through ScaleByRate; when a spawn fails,
            // NextEventTime stays in the past.
            if (squad.Config.Mode == SpawnMode.Continuous) {
                if (TrySpawnContinuousOne(squad)) {
                    squad.NextEventTime = _waveTime.Value + ScaleByRate(squad.Config.Continuous.Interval);
                }
                // On miss, NextEventTime <= _waveTime, next frame retries.
            } else {
                if (squad.Config.Burst.Repeat) {
                    if (TrySpawnBurst(squad)) {
                        squad.NextEventTime = _waveTime.Value + GetBurstInterval(squad);
                    }
                    // On miss, the next frame retries.
                } else {
                    // A burst without repeat is pushed to infinity, so AdvanceSquad never spawns
                    // for it again.
                    squad.NextEventTime = float.PositiveInfinity;
                }
            }
        }

        /// <summary>
        /// Burst intervals are not scaled by difficulty: 10 with a jitter of 2 gives 8 to 12
        /// seconds, floored just above 0.
        /// </summary>
        private float GetBurstInterval(SquadRuntime squad) {
            float rawInterval = squad.Config.Burst.RepeatInterval + RandomJitter(squad.Config.Burst.RandomJitter);
            return Mathf.Max(0.0001f, rawInterval);
        }

        /// <summary>
        /// Iterates backwards so RemoveAt is safe; as soon as the squad hits its cap the loop
        /// stops, and later due entries wait for the next frame.
        /// </summary>
        private void ProcessPendingRespawns(SquadRuntime squad) {
            for (int i = squad.Pending.Count - 1; i >= 0; i--) {
                if (_waveTime.Value < squad.Pending[i].Time) continue;
                if (!CanSpawnFor(squad)) return;

                var pending = squad.Pending[i];
                squad.Pending.RemoveAt(i);
                SpawnFromSquad(squad, pending.Type, 1);
            }
        }

        /// <summary>
        /// Amounts are copied fresh on each call and spawned until they run out or the cap is
        /// reached; what the cap blocks is not carried over. With amounts of 5 and a share of 3,
        /// three spawn and two are dropped. It returns true if at least one spawn was attempted.
        /// </summary>
        private bool TrySpawnBurst(SquadRuntime squad) {
            if (!CanSpawnFor(squad)) return false;

            var enemies = squad.Config.Enemies;
            if (enemies == null || enemies.Count == 0) return false;

            // Per-type remaining count, counted DOWN; indexes mirror `enemies`.
            int[] remaining = new int[enemies.Count];
            for (int i = 0; i < enemies.Count; i++) {
                var entry = enemies[i];
                remaining[i] = entry != null ? Mathf.Max(0, entry.Amount) : 0;
            }

            bool anySucceeded = false;
            while (true) {
                // Per-spawn cap check.
                if (!CanSpawnFor(squad)) return anySucceeded;

                float totalWeight = 0f;
                for (int i = 0; i < enemies.Count; i++) {
                    if (remaining[i] <= 0) continue;
                    totalWeight += SurvivalEnemyPriority.GetWeight(enemies[i].Type) * remaining[i];
                }
                if (totalWeight <= 0f) return anySucceeded; // nothing left to spawn

                float rolled = UnityEngine.Random.value * totalWeight;
                int chosen = -1;
                float accumulated = 0f;
                for (int i = 0; i < enemies.Count; i++) {
                    if (remaining[i] <= 0) continue;
                    accumulated += SurvivalEnemyPriority.GetWeight(enemies[i].Type) * remaining[i];
                    if (rolled < accumulated) {
                        chosen = i;
                        break;
                    }
                }
                if (chosen < 0) {
                    // float rounding safety net: land on the last non-empty type
                    for (int i = enemies.Count - 1; i >= 0; i--) {
                        if (remaining[i] > 0) {
                            chosen = i;
                            break;
                        }
                    }
                    if (chosen < 0) return anySucceeded;
                }

                SpawnFromSquad(squad, enemies[chosen].Type, 1);
                remaining[chosen]--;
                anySucceeded = true;
            }
        }

        /// <summary>
        /// Amounts act only as relative weights here (at least 1 each) and are never counted down,
        /// so a continuous squad keeps spawning for its whole window.
        /// </summary>
        private bool TrySpawnContinuousOne(SquadRuntime squad) {
            if (!CanSpawnFor(squad)) return false;

            var enemies = squad.Config.Enemies;
            if (enemies == null || enemies.Count == 0) return false;

            float totalWeight = 0f;
            for (int i = 0; i < enemies.Count; i++) {
                if (enemies[i] == null) continue;
                totalWeight += SurvivalEnemyPriority.GetWeight(enemies[i].Type) * Mathf.Max(1, enemies[i].Amount);
            }
            if (totalWeight <= 0f) return false;

            float rolled = UnityEngine.Random.value * totalWeight;
            SurvivalSquadEntry chosen = null;
            float accumulated = 0f;
            for (int i = 0; i < enemies.Count; i++) {
                if (enemies[i] == null) continue;
                accumulated += SurvivalEnemyPriority.GetWeight(enemies[i].Type) * Mathf.Max(1, enemies[i].Amount);
                if (rolled < accumulated) {
                    chosen = enemies[i];
                    break;
                }
            }
            // A roll pushed past the total by float rounding falls back to the last entry.
            if (chosen == null) chosen = enemies[enemies.Count - 1];

            SpawnFromSquad(squad, chosen.Type, 1);
            return true;
        }

        /// <summary>
        /// When no spawner is found nothing spawns and the spawn counter does not grow.
        /// </summary>
        private void SpawnFromSquad(SquadRuntime squad, PPRHD_EnemyType type, int amount) {
            if (amount <= 0) return;
            var spawner = GetNextSpawner();
            if (spawner == null) return;
            // Reset in finally so a throwing Spawn cannot leave later enemies assigned to this
            // squad.
            _currentlySpawningSquad = squad;
            try {
                spawner.Spawn(type, amount);
            }
            finally {
                _currentlySpawningSquad = null;
            }
            _totalEnemySpawnsCount++;
        }

        /// <summary>
        /// Uniform offset between -magnitude and +magnitude; a magnitude of 0 or less adds nothing.
        /// </summary>
        private static float RandomJitter(float magnitude) {
            if (magnitude <= 0f) return 0f;
            return UnityEngine.Random.Range(-magnitude, magnitude);
        }

        /// <summary>
        /// Per-run state for one configured squad; NextEventTime and pending respawn times are in
        /// wave-time seconds.
        /// </summary>
        private class SquadRuntime {
            public SurvivalSquad Config;
            public bool Started;
            public bool Finished;
            public float NextEventTime;
            public readonly List<IAgent> AliveEnemies = new List<IAgent>();
            public readonly List<PendingRespawn> Pending = new List<PendingRespawn>();

            /// <summary>
            /// The window is half-open: start time included, start plus duration excluded; infinite
            /// squads stay active forever once started.
            /// </summary>
            public bool IsActiveAt(float time) {
                if (time < Config.StartTime) return false;
                if (Config.IsInfinite) return true;
                return time < Config.StartTime + Config.Duration;
            }
        }

        /// <summary>
        /// One queued respawn: which enemy type, and the wave time at which it becomes due.
        /// </summary>
        private struct PendingRespawn {
            public PPRHD_EnemyType Type;
            public float Time;
        }

        /// <summary>
        /// At max level, only Level and IsMaxLevel are filled in; otherwise the requirement is the
        /// progress curve at the next level, rounded, so level 3 reads the curve at 4.
        /// </summary>
        private PlayerProgressInfo GetProgressInfo() {
            int maxLevel = _config.Progress.MaxLevel;
            int level = Characters.Character.Current.Level.Value;
            var result = new PlayerProgressInfo {
                Level = Characters.Character.Current.Level.Value,
                IsMaxLevel = level == maxLevel
            };
            if (result.IsMaxLevel) return result;

            result.CurrentXp = _experienceResource.AmountInt;
            int nextLevel = level + 1;
            float floatXp = _config.Progress.ProgressCurve.Evaluate(nextLevel);
            result.NextLevelXp = Mathf.RoundToInt(floatXp);
            return result;
        }

        /// <summary>
        /// For example, level 6 gives inner 5, linear 25 and quad floor(2.5) = 2, for a requirement
        /// of 37.
        /// </summary>
        public static int GetExpForNextLevel(int level) {
            if (level < 1) return 0;
            // level 1 => 10, then +5 each next level plus a small quadratic term.
            int inner = level - 1;
            int linear = 5 * inner;
            int quad = Mathf.FloorToInt(0.1f * Mathf.Pow(inner, 2f));
            int requirement = 10 + linear + quad;
            return requirement;
        }

        // Picking spawner.
        private SurvivalModeSpawner GetNextSpawner() {
            _spawnersStack.Clear();
            var point = _player.Position;

            // First spawns: only spawners near the player.
            if (_totalEnemySpawnsCount < _config.FirstNearSpawnsCount) {
                // sqrMagnitude, not Vector3.distance: no sqrt on every check.
                float nearSqr = _config.NearSpawnRadius * _config.NearSpawnRadius;
                for (int i = 0; i < _spawners.Count; i++) {
                    if ((_spawners[i].Position - point).sqrMagnitude <= nearSqr) {
                        _spawnersStack.Add(_spawners[i]);
                    }
                }
                // A single nearby spawner that was just used is dropped.
                if (_spawnersStack.Count == 1 && IsLastUsedSpawner(_spawnersStack[0])) _spawnersStack.Clear();
            }

            // Near ring empty: spawners at least MinSpawnDistanceToPlayer away, then any spawner.
            if (_spawnersStack.Count == 0) {
                // Uses a squared distance like the near ring; if every spawner is closer than
                // this, the next step falls back to all spawners.
                float minSqr = _config.MinSpawnDistanceToPlayer * _config.MinSpawnDistanceToPlayer;
                for (int i = 0; i < _spawners.Count; i++) {
                    if ((_spawners[i].Position - point).sqrMagnitude >= minSqr) {
                        _spawnersStack.Add(_spawners[i]);
                    }
                }
            }
            if (_spawnersStack.Count == 0) {
                _spawnersStack.AddRange(_spawners);
            }

            if (_spawnersStack.Count == 0) return null;

            // Camera filter: when a visible spawner other than the last used one exists,
            // only the visible spawners stay candidates.
            bool hasVisibleChoice = false;
            for (int i = 0; i < _spawnersStack.Count; i++) {
                if (!IsLastUsedSpawner(_spawnersStack[i]) && _playerCamera.IsVisible(_spawnersStack[i].Spawner)) {
                    hasVisibleChoice = true;
                    break;
                }
            }
            // Invisible spawners are dropped only when a visible one other than the last used
            // spawner exists, so the last used spawner alone never narrows the choice.
            if (hasVisibleChoice) {
                for (int i = _spawnersStack.Count - 1; i >= 0; i--) {
                    if (!_playerCamera.IsVisible(_spawnersStack[i].Spawner)) _spawnersStack.RemoveAt(i);
                }
            }
            return PickOldestFromStack();
        }

        // Wave spawns go all around the player: the candidates are split into compass
        // sectors and the least recently used sector gets the spawn. No near ring and
        // no camera filter here.
        private SurvivalModeSpawner GetWaveSpawnerAround() {
            var point = _player.Position;
            float minSqr = _config.MinSpawnDistanceToPlayer * _config.MinSpawnDistanceToPlayer;

            _spawnersStack.Clear();
            for (int i = 0; i < _spawners.Count; i++) {
                if ((_spawners[i].Position - point).sqrMagnitude >= minSqr) _spawnersStack.Add(_spawners[i]);
            }
            if (_spawnersStack.Count == 0) _spawnersStack.AddRange(_spawners);
            if (_spawnersStack.Count == 0) return null;

            Array.Clear(_waveSectorHasSpawner, 0, WaveSpawnSectors);
            for (int i = 0; i < _spawnersStack.Count; i++) {
                _waveSectorHasSpawner[GetSpawnSector(_spawnersStack[i].Position, point)] = true;
            }

            // Least recently used sector gets this spawn; a tie picks one at random.
            int sector = -1;
            int oldest = int.MaxValue;
            int ties = 0;
            for (int i = 0; i < WaveSpawnSectors; i++) {
                if (!_waveSectorHasSpawner[i]) continue;
                int since = _waveSectorLastUse[i];
                if (since < oldest) {
                    oldest = since;
                    sector = i;
                    ties = 1;
                } else if (since == oldest) {
                    // Reservoir sampling over ties: the k-th tied sector replaces the choice with
                    // probability 1/k, so with three tied sectors each ends up with probability
                    // 1/3.
                    if (UnityEngine.Random.Range(0, ++ties) == 0) sector = i;
                }
            }

            for (int i = _spawnersStack.Count - 1; i >= 0; i--) {
                if (GetSpawnSector(_spawnersStack[i].Position, point) != sector) _spawnersStack.RemoveAt(i);
            }

            var chosen = PickOldestFromStack();
            // Stamped after PickOldestFromStack has incremented the use order, so this sector
            // becomes the most recently used one for the rest of the wave.
            _waveSectorLastUse[sector] = _spawnerUseOrder;
            return chosen;
        }

        /// <summary>
        /// Angle measured on the ground plane from +x toward +z: 100 degrees gives 100 / 45 =
        /// sector 2. The clamp keeps rounding near 360 inside sector 7.
        /// </summary>
        private static int GetSpawnSector(Vector3 position, Vector3 center) {
            float angle = Mathf.Atan2(position.z - center.z, position.x - center.x) * Mathf.Rad2Deg;
            if (angle < 0f) angle += 360f;
            return Mathf.Clamp((int)(angle / (360f / WaveSpawnSectors)), 0, WaveSpawnSectors - 1);
        }

        // Picks at random among the less recently used half of the candidates.
        private SurvivalModeSpawner PickOldestFromStack() {
            int count = _spawnersStack.Count;
            if (count == 0) return null;
            _spawnersStack.Sort(ByLastUse);
            var spawner = _spawnersStack[UnityEngine.Random.Range(0, (count + 1) / 2)];
            // Stamping with the incremented counter makes this spawner the one IsLastUsedSpawner
            // recognises.
            spawner.LastUseOrder = ++_spawnerUseOrder;
            return spawner;
        }

        private bool IsLastUsedSpawner(SurvivalModeSpawner spawner) {
            // Before any pick the counter is 0 and every spawner's order is 0, so without the
            // guard every spawner would count as last used.
            return _spawnerUseOrder > 0 && spawner.LastUseOrder == _spawnerUseOrder;
        }

        private void TryTeleportPlayerToRandomSpawnPoint() {
            // Destroyed or empty entries are filtered out; with no valid point the player stays
            // where it is.
            var spawnPoints = _playerSpawnPoints.Where(p => p != null).ToArray();
            if(spawnPoints.Length == 0) return;
            var spawnPoint = spawnPoints.GetRandomItem();

            var playerLocomotion = Singleton<PPRHD_player_locomotion_rb>.Instance;
            var oldPos = playerLocomotion.transform.position;
            var newPos = spawnPoint.position;

            playerLocomotion.Stop();
            playerLocomotion.rb.position = newPos;
            playerLocomotion.transform.position = newPos;
            playerLocomotion.PlayerCamera.transform.forward = spawnPoint.forward;
            Singleton<PPRHD_player_camera>.Instance.Forward = spawnPoint.forward;
            
            // The teleport sound and particles play at both the old and new positions; the
            // particles at the destination are lowered by one unit.
            GameSounds.Instance.PlayOneShot("event:/SFX/Level/Teleporter/Teleport", oldPos);
            GameSounds.Instance.PlayOneShot("event:/SFX/Level/Teleporter/Teleport", newPos);
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.SpawnLong, oldPos);
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.SpawnLong, newPos - Vector3.up);
        }

        /// <summary>
        /// Tears down the tab map and subscriptions, ends the wave event stream, clears Instance,
        /// restores the campaign character and reports the end of survival mode.
        /// </summary>
        public void Dispose() {
            _tabMap?.Dispose();
            _disposables.Dispose();
            _waveEvents.OnCompleted();
            _waveEvents.Dispose();
            Instance = null;
            _charactersService.SetCampaignCharacter();
            _gameGlobal.OnSurvivalModeFinished();
        }
    }
}
