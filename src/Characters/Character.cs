/*
 * Holds one character's saved progress (level, health, armor, inventory, weapons, abilities,
 * applied items and stats) and a static reactive slot for the active character. After Zenject
 * injects it, Construct rebuilds the stat list from the stat configs of the character's game mode,
 * gives level 1 to stats whose first level is free, and then overlays the serialized levels. An
 * upgrade is checked against locks, max level and the upgrade resource, applied to the stat, paid
 * for, and followed by a lock re-check of every stat and an optional profile save. Load copies
 * values from another instance into this one. The damage hooks let the available stats react in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Configs;
using DG.Tweening;
using FlowCanvas;
using FMOD.Studio;
using Inventory;
using ParadoxNotion.Serialization;
using UnityEngine.SceneManagement;
using Sigtrap.Relays;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;
using Progress;
using Proto;
using Survival;
using StatType = Characters.Stats.StatType;
using StatState = Characters.Stats.StatState;
using StatLock = Characters.Stats.StatLock;
using StatGroup = Characters.Stats.StatGroup;
using Extensions;
using Items;
using UniRx;
using Zenject;

namespace Characters
{
    [Serializable]
    public class Character : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Static backing for Current; being reactive, it lets CurrentRx subscribers see each swap
        /// of the active character.
        /// </summary>
        private static readonly ReactiveProperty<Character> _current = new ReactiveProperty<Character>();

        public const int MIN_LEVEL = 1;

        /// <summary>
        /// These fields are set only when Zenject injects this instance, so UpgradeResource,
        /// MaxLevel, GetStat and UpdateStatsLocks need injection done first.
        /// </summary>
        [Inject] private ProtoConfig _protoConfig;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private SurvivalModeProgressConfig _progressConfig;
        [Inject] private StatConfig[] _statConfigs;
        [Inject] private DiContainer _diContainer;

        /// <summary>
        /// Construct rebuilds this list from configs, then loads the entries that were deserialized
        /// into it back into the rebuilt stats by type.
        /// </summary>
        [SerializeField] private List<CharacterStat> _stats = new List<CharacterStat>();
        public CharacterType Type;
        public GameMode GameMode;
        public bool IsUnlocked;
        public ReactiveProperty<int> Level = new ReactiveProperty<int>(MIN_LEVEL);
        public float Health;
        public float Armor;
        public CharacterInventory Inventory = new CharacterInventory();
        /// <summary>
        /// OnBeforeSerialize sets this, and OnAfterDeserialize consumes and clears it.
        /// </summary>
        private CharacterInventory _bufferedCharacterInventory;
        public IEnumerable<CharacterStat> Stats => _stats;

        public IWeapons.Serialized Weapons = new IWeapons
            .Serialized(PPRHD_weapon_type.None, null, null, null);

        public IAbilities.Serialized Abilities = new IAbilities.Serialized();
        public List<ItemType> AppliedItems = new List<ItemType>();
        private Subject<StatType> _onStatUnlocked = new Subject<StatType>();

        public static Character Current
        {
            get => _current.Value;
            set => _current.Value = value;
        }

        public static IReadOnlyReactiveProperty<Character> CurrentRx => _current;
        /// <summary>
        /// Looked up in the inventory by the resource id from ProtoConfig; upgrade costs are
        /// checked against and spent from it.
        /// </summary>
        public IGameResource UpgradeResource => Inventory.Get(_protoConfig.UpgradeStatResource);
        public CharacterConfig Config { get; private set; }
        /// <summary>
        /// Only stats in the Available state; both damage handlers walk this sequence in list
        /// order.
        /// </summary>
        public IEnumerable<CharacterStat> AvailableStats => _stats.Where(s => s.State.Value == StatState.Available);
        public int MaxLevel => _progressConfig.MaxLevel;
        /// <summary>
        /// The float cast avoids integer division: Level 5 with MaxLevel 20 gives 0.25, not 0.
        /// </summary>
        public float LevelsProgress => (float)Level.Value / MaxLevel;

        /// <summary>
        /// Runs when Unity registers subsystems, so the static slot starts empty at each runtime
        /// start even if static state survived from an earlier play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetCharacter()
        {
            _current.Value = null;
        }

        /// <summary>
        /// Config is set here; an instance without it gets it in Construct from ICharactersConfigs
        /// by Type.
        /// </summary>
        public Character(CharacterConfig config, GameMode gameMode)
        {
            Config = config;
            Type = config.Type;
            GameMode = gameMode;
        }

        public bool HasAppliedItem(ItemType itemType)
        {
            return AppliedItems.Contains(itemType);
        }

        public IObservable<StatType> OnStatUnlocked => _onStatUnlocked;

        [Inject]
        public void Construct(DiContainer diContainer, ICharactersConfigs charactersConfigs)
        {
            // The subject is recreated if it is null at this point, so OnStatUnlocked and
            // TryUpgrade can use it.
            _onStatUnlocked ??= new Subject<StatType>();
            var ownStatConfigs = _statConfigs.Where(c => c.Mode == GameMode).ToList();
            var serializedStats = new List<CharacterStat>(_stats);
            _stats = new List<CharacterStat>();
            foreach (var statConfig in ownStatConfigs)
            {
                GetStat(statConfig.Type).CheckIfAvailableFromStart();
            }

            LoadStats(serializedStats);
            diContainer.Inject(Inventory);
            // Config is looked up only when the constructor did not already set it.
            Config ??= charactersConfigs.GetConfig(Type);
        }

        /// <summary>
        /// The config is searched across all modes. Without a config it logs an error and returns
        /// the existing stat, which can be null. A missing stat is created and added unless
        /// createIfNotExist is false, with only a warning if the config belongs to another mode. An
        /// existing stat is re-pointed to the config object found here.
        /// </summary>
        public CharacterStat GetStat(StatType statType, bool createIfNotExist = true)
        {
            var config = _statConfigs.FirstOrDefault(c => c.Type == statType);
            var existingStat = _stats.Find(s => s.Type == statType);
            if (config == null)
            {
                Debug.LogError($"There is not stat config for type \"{statType}\"");
                return existingStat;
            }

            if (existingStat == null)
            {
                if (createIfNotExist)
                {
                    if (GameMode != config.Mode)
                    {
                        Debug.LogWarning($"Stat \"{statType}\" is not available for \"{GameMode}\" game mode");
                    }

                    existingStat = new CharacterStat(config);
                    _stats.Add(existingStat);
                }
            }
            else if (existingStat.Config != config)
            {
                existingStat.Config = config;
            }

            return existingStat;
        }

        /// <summary>
        /// One snapshot of this character is shared by all stats. Stats that are already Available
        /// skip the check inside CheckLockState, so this call can unlock stats but never lock one.
        /// It saves only when save is true and ProtoConfig.SaveEveryValueChange is set.
        /// </summary>
        public void UpdateStatsLocks(bool save)
        {
            GameSnapshot gameSnapshot = new GameSnapshot(this);
            foreach (var stat in _stats)
            {
                stat.CheckLockState(gameSnapshot);
            }

            if (save && _protoConfig.SaveEveryValueChange)
            {
                _gameProfile.Save();
            }
        }

        public bool TryUpgrade(StatType statType, bool forFree)
        {
            if (CanBeUpgraded(statType, forFree, out int upgradeCost))
            {
                var stat = GetStat(statType);
                // Captured before the upgrade: a stat at level 0 is being opened by this upgrade,
                // and OnStatUnlocked fires only in that case.
                bool isAvailable = stat.Level.Value == 0;
                if (stat.TryUpgrade())
                {
                    if (!forFree)
                    {
                        // The cost filled in by CanBeUpgraded is spent only after the stat has
                        // accepted the upgrade.
                        UpgradeResource.Add(-upgradeCost);
                    }

                    UpdateStatsLocks(true);
                    if (isAvailable)
                    {
                        _onStatUnlocked.OnNext(statType);
                    }

                    return true;
                }
            }

            return false;
        }

        public IEnumerable<CharacterStat> GetAvailableToUpgradeStats(bool forFree)
        {
            // Lazy: every enumeration runs CanBeUpgraded again, including its lock check, for each
            // stat.
            return _stats.Where(s => CanBeUpgraded(s.Type, forFree, out int upgradeCost));
        }

        /// <summary>
        /// GetStat creates the stat if needed. upgradeCost stays -1 when the stat is missing or
        /// blocked, or when forFree is true. A cost of 30 passes with exactly 30 of the resource
        /// and fails with 29.
        /// </summary>
        public bool CanBeUpgraded(StatType statType, bool forFree, out int upgradeCost)
        {
            var stat = GetStat(statType);
            upgradeCost = -1;
            if (stat == null || !stat.CanBeUpgraded) return false;
            if (forFree) return true;

            upgradeCost = GetUpgradeCost(statType);

            return upgradeCost <= UpgradeResource.AmountInt;
        }

        public int GetUpgradeCost(StatType statType)
        {
            return GetUpgradeCost(statType, Level.Value + 1);
        }

        /// <summary>
        /// Returns the config's cost for that level, or -1 when level is outside 1..MaxLevel.
        /// </summary>
        public int GetUpgradeCost(StatType statType, int level)
        {
            return GetStat(statType).Config.GetUpgradeCost(level);
        }

        /// <summary>
        /// A value of any other type is ignored, but locks are still re-checked and the profile may
        /// still be saved.
        /// </summary>
        public void SetData<T>(T data)
        {
            switch (data)
            {
                case IWeapons.Serialized weapons:
                    Weapons = weapons;
                    break;
                case IAbilities.Serialized abilities:
                    Abilities = abilities;
                    break;
            }
            
            UpdateStatsLocks(true);
        }

        public T GetData<T>()
        {
            // The counterpart of SetData: the stored data of the asked type, or default.
            if (Weapons is T weapons) return weapons;
            if (Abilities is T abilities) return abilities;
            return default;
        }

        /// <summary>
        /// Gives each serialization pass a new empty inventory for OnAfterDeserialize to fill.
        /// </summary>
        public void OnBeforeSerialize()
        {
            _bufferedCharacterInventory = new CharacterInventory();
        }

        /// <summary>
        /// The deserialized Inventory is loaded into the buffer created in code and swapped in, and
        /// the buffer is cleared. Without a buffer, Inventory is kept as deserialized.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (_bufferedCharacterInventory == null)
            {
                return;
            }

            _bufferedCharacterInventory.Load(Inventory);
            Inventory = _bufferedCharacterInventory;
            _bufferedCharacterInventory = null;
        }

        /// <summary>
        /// Every stat returns to level 0 and state None. The lock re-check then makes each stat
        /// whose locks resolve Available again at level 0, and the profile is saved if the config
        /// allows it.
        /// </summary>
        public void ResetStatsProgress()
        {
            foreach (var stat in _stats)
            {
                stat.Reset();
            }
            UpdateStatsLocks(true);
        }

        /// <summary>
        /// A null source becomes a new character with the same config and mode. Injecting it runs
        /// its Construct, so it holds default values and free stats at level 1, and this call
        /// resets this character to that state.
        /// </summary>
        public void Load(Character serializedCharacter)
        {
            if (serializedCharacter == null)
            {
                serializedCharacter = new Character(Config, GameMode);
                _diContainer.Inject(serializedCharacter);
            }

            Health = serializedCharacter.Health;
            Armor = serializedCharacter.Armor;
            Level.Value = serializedCharacter.Level.Value;
            Inventory.Load(serializedCharacter.Inventory);
            Weapons = serializedCharacter.Weapons;
            Abilities = serializedCharacter.Abilities;
            // This assigns the source's list reference, so both characters then share one list.
            AppliedItems = serializedCharacter.AppliedItems;
            LoadStats(serializedCharacter);
        }

        // Один шаг доступных статов на жест урона игроку. Первый стат, который
        // принял жест или сбил его, заканчивает обход: статы, расположенные выше
        // в списке доступных, получают приоритет.
        public bool TryHandleDamageToPlayer(PPRHD_Damage damage, out Gameplay.DamageHandleResult result)
        {
            result = Gameplay.DamageHandleResult.None;
            foreach (CharacterStat stat in AvailableStats)
            {
                result = stat.TryHandleDamageToPlayer(damage);
                if (result != Gameplay.DamageHandleResult.None)
                {
                    // OnHandled is called once, with the winning result, before the loop stops.
                    damage.OnHandled(result);
                    break;
                }
            }

            return result != Gameplay.DamageHandleResult.None;
        }

        // То же правило обхода для жестов игрока во врагов.
        public bool TryHandleDamageFromPlayer(PPRHD_Health_Base damagedHealth, PPRHD_Damage damage,
            out Gameplay.DamageHandleResult result)
        {
            result = Gameplay.DamageHandleResult.None;
            foreach (CharacterStat stat in AvailableStats)
            {
                result = stat.TryHandleDamageFromPlayer(damagedHealth, damage);
                if (result != Gameplay.DamageHandleResult.None)
                {
                    damage.OnHandled(result);
                    break;
                }
            }

            return result != Gameplay.DamageHandleResult.None;
        }

        /// <summary>
        /// A null character gives a null list, which the overload treats as nothing to load.
        /// </summary>
        private void LoadStats(Character serializedCharacter)
        {
            var serializedStats = serializedCharacter?._stats;
            LoadStats(serializedStats);
        }

        /// <summary>
        /// A null or empty list leaves every stat untouched. Otherwise stats absent from the list
        /// are first reset to level 0 and state None. Each saved entry is then loaded into the stat
        /// of its type, which GetStat creates if needed, and entries whose type has no config give
        /// null and are skipped.
        /// </summary>
        private void LoadStats(List<CharacterStat> serializedStats)
        {
            if (serializedStats == null || serializedStats.Count == 0) return;

            foreach (var stat in _stats)
            {
                if (serializedStats.Find(s => s.Type == stat.Type) == null)
                {
                    stat.Reset();
                }
            }

            foreach (var serializedStat in serializedStats)
            {
                GetStat(serializedStat.Type)?.Load(serializedStat);
            }
        }

        /// <summary>
        /// The result is a Character whose values Load can copy back into a live instance.
        /// </summary>
        public Character Save()
        {
            return this.CopyUsingJson();
        }
    }
}
