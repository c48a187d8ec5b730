/*
 * One upgradeable stat of a character. It has a level from 0 to its config's value count, a state
 * of None, Locked or Available, and relays raised on upgrade, state change and unlock. Values and
 * costs come from its StatConfig. Its locks are the config's locks followed by locks added at
 * runtime, and CheckLockState resolves them all against a GameSnapshot. Static and instance
 * helpers build localized names and descriptions and fill in the %val%, %valp% and %lvl%
 * placeholders.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Sigtrap.Relays;
using UniRx;
using UnityEngine;

using Extensions;
using Localization;
using Characters.Stats;
using StatType = Characters.Stats.StatType;
using StatState = Characters.Stats.StatState;
using StatLockType = Characters.Stats.StatLockType;
using StatLock = Characters.Stats.StatLock;

namespace Characters
{
    [System.Serializable]
    public class CharacterStat : System.IDisposable, ISerializationCallbackReceiver
    {
        public StatType Type;
        /// <summary>
        /// At level 0 StatConfig.GetValue returns 1, so a stat that has not been taken reads as 1.
        /// </summary>
        public float Value => Config.GetValue(Level.Value);
        public Configs.StatConfig Config { get; set; }
        public bool IsMaxLevel => Level.Value == Config.MaxLevel;
        /// <summary>
        /// Clamped to 1..MaxLevel, so at max level this equals the current level.
        /// </summary>
        public int NextLevel => Mathf.Clamp(Level.Value + 1, 1, Config.MaxLevel);
        private const string AKIMBO_TOKEN = "skill_akimbo";
        private const string FIRE2_TOKEN = "skill_fire2";
        public ReactiveProperty<int> Level = new ReactiveProperty<int>(0);
        public ReactiveProperty<StatState> State = new ReactiveProperty<StatState>(StatState.None);
        public Relay<int> OnLevelUpgraded = new Relay<int>();
        public Relay<StatState> OnStateChanged = new Relay<StatState>();
        public Relay OnUnlocked = new Relay();
        /// <summary>
        /// Config locks come first, then the dynamic ones; the sequence is rebuilt on each
        /// enumeration.
        /// </summary>
        private IEnumerable<StatLock> Locks {
            get {
                foreach (StatLock stat in Config.Locks)
                {
                    yield return stat;
                }

                foreach (StatLock stat in _dynamicLocks)
                {
                    yield return stat;
                }
            }
        }
        private List<StatLock> _dynamicLocks = new List<StatLock>();

        public CharacterStat(Configs.StatConfig config)
        {
            Type = config.Type;
            Config = config;
        }

        public void OnBeforeSerialize()
        {

        }

        /// <summary>
        /// The relays are recreated if deserialization left them null, so the Dispatch calls below
        /// have an object to call.
        /// </summary>
        public void OnAfterDeserialize()
        {
            OnLevelUpgraded ??= new Relay<int>();
            OnStateChanged ??= new Relay<StatState>();
        }

        /// <summary>
        /// This getter has a side effect: it first re-evaluates locks against an empty snapshot,
        /// which can change State. A stat at max level is never upgradeable.
        /// </summary>
        public bool CanBeUpgraded
        {
            get
            {
                CheckLockState();
                return State.Value != StatState.Locked && !IsMaxLevel;
            }
        }

        /// <summary>
        /// The level rises by one, and OnLevelUpgraded gets the new level: going from 2 to 3
        /// dispatches 3.
        /// </summary>
        public bool TryUpgrade()
        {
            if (!CanBeUpgraded)
            {
                return false;
            }

            if (State.Value == StatState.None)
            {
                SetState(StatState.Available);
            }

            Level.Value++;
            OnLevelUpgraded.Dispatch(Level.Value);
            return true;
        }

        /// <summary>
        /// The same state is ignored, so relays fire only on a real change. OnUnlocked fires only
        /// for Locked to Available, not for None to Available.
        /// </summary>
        private void SetState(StatState state)
        {
            if (State.Value == state)
            {
                return;
            }

            StatState oldState = State.Value;
            State.Value = state;
            OnStateChanged.Dispatch(state);
            if (oldState == StatState.Locked && state == StatState.Available)
            {
                OnUnlocked.Dispatch();
            }
        }

        public override string ToString()
        {
            return $"{Type}, lvl {Level.Value}, value {Value}";
        }

        /// <summary>
        /// Available sticks: once it is reached, locks are not checked again, and only Reset or
        /// Load can move the stat out of it. A missing snapshot is replaced by GameSnapshot(null).
        /// </summary>
        public void CheckLockState(GameSnapshot gameSnapshot = null)
        {
            if (State.Value == StatState.Available)
            {
                return;
            }

            gameSnapshot ??= new GameSnapshot(null);
            StatState newState = StatLock.AllResolved(gameSnapshot, Locks) ? StatState.Available : StatState.Locked;
            SetState(newState);
        }

        /// <summary>
        /// Returning to None makes the next CheckLockState evaluate the locks again.
        /// </summary>
        public void Reset()
        {
            Level.Value = 0;
            SetState(StatState.None);
        }

        /// <summary>
        /// Needs at least one entry in Values, since First throws on an empty array. The free level
        /// goes through TryUpgrade, so locks still apply.
        /// </summary>
        public void CheckIfAvailableFromStart()
        {
            if (Level.Value == 0 && Config.Values.First().Cost == 0)
            {
                TryUpgrade();
            }
        }

        public void Dispose()
        {
            Reset();
            Level.Dispose();
            State.Dispose();
            OnLevelUpgraded.RemoveAll(true, true);
            OnStateChanged.RemoveAll(true, true);
        }

        /// <summary>
        /// The saved level and state are copied, then locks are checked. A saved Locked state
        /// becomes Available if its locks now resolve, while a saved Available state is kept.
        /// </summary>
        public void Load(CharacterStat source)
        {
            Level.Value = source.Level.Value;
            SetState(source.State.Value);
            CheckLockState();
        }

        public DamageHandleResult TryHandleDamageToPlayer(PPRHD_Damage damage)
        {
            return DamageHandleResult.None;
        }

        public DamageHandleResult TryHandleDamageFromPlayer(PPRHD_Health_Base damagedHealth,
            PPRHD_Damage damage)
        {
            return DamageHandleResult.None;
        }

        /// <summary>
        /// A lock equal to an existing one in Type and Value is ignored. Returns this so calls can
        /// be chained.
        /// </summary>
        public CharacterStat AddStatLock(StatLock statLock)
        {
            if (_dynamicLocks.Any(l => l.Type == statLock.Type && l.Value == statLock.Value))
            {
                return this;
            }

            _dynamicLocks.Add(statLock);

            return this;
        }

        /// <summary>
        /// With no custom token, akimbo types and types with a Fire2 weapon get a weapon-based
        /// name. Otherwise the token is tried with a level suffix, such as token_2 for level 2, and
        /// falls back to the bare token.
        /// </summary>
        public static string GetLocalizedName(StatType type, int level, string customToken = "")
        {
            if (customToken.IsNullOrEmpty() && type.IsAkimbo())
            {
                return GetGunSkillName(AKIMBO_TOKEN, type.AkimboWeapon());
            }

            if (customToken.IsNullOrEmpty() && type.Fire2Weapon() != PPRHD_weapon_type.None)
            {
                return GetGunSkillName(FIRE2_TOKEN, type.Fire2Weapon());
            }

            var token = !customToken.IsNullOrEmpty()
                ? customToken
                : type.GetLocalizationToken();

            if (!LocalizationService.TryGetLocalized($"{token}_{level}", out var localized))
            {
                localized = LocalizationService.Localized(token);
            }

            return localized;
        }

        /// <summary>
        /// The weapon name comes from pickup_weapon_ plus the lowercased enum name. If the pattern
        /// exists and contains {0}, the name is formatted into it; otherwise it is appended after a
        /// space.
        /// </summary>
        private static string GetGunSkillName(string token, PPRHD_weapon_type weapon)
        {
            var gunName = LocalizationService.Localized("pickup_weapon_" + weapon.ToString().ToLowerInvariant());
            if (!(LocalizationService.TryGetLocalized(token, out var pattern) && pattern.Contains("{0}")))
            {
                return LocalizationService.Localized(token) + " " + gunName;
            }

            return LocalizationService.Localized(token, gunName);
        }

        public string GetLocalizedDescription(bool nextLevel = true, Color? valuesColor = null, string customDescriptionToken = "")
        {
            // Uses the same clamp as NextLevel, so at max level it describes the current level.
            int usedLevel = nextLevel ? Mathf.Clamp(Level.Value + 1, 1, Config.MaxLevel) : Level.Value;
            return GetLocalizedDescription(usedLevel, valuesColor, customDescriptionToken);
        }

        /// <summary>
        /// The token is looked up with the same level-suffix fallback as names, and the value is
        /// taken from the config at that level.
        /// </summary>
        public string GetLocalizedDescription(int level, Color? valuesColor = null, string customDescriptionToken = "")
        {
            var token = !customDescriptionToken.IsNullOrEmpty()
                ? customDescriptionToken
                : Type.GetLocalizationToken(true);

            if (!LocalizationService.TryGetLocalized($"{token}_{level}", out var localized))
            {
                localized = LocalizationService.Localized(token);
            }

            var value = Config.GetValue(level);

            return GetLocalizedDescription(localized, value, level, valuesColor);
        }

        /// <summary>
        /// InvariantCulture makes the decimal separator a dot. A value of 0.25 gives %val% 0.25 and
        /// %valp% 25%. When a color is passed, each inserted value is wrapped in 160% size and
        /// color tags using the RGB hex of that color.
        /// </summary>
        private static string GetLocalizedDescription(string rawLocalized, float value, int level = 1,
            Color? valuesColor = null)
        {
            string GetValue(string original)
            {
                if (valuesColor == null) return original;
                return $"<size=160%><color=#{ColorUtility.ToHtmlStringRGB(valuesColor.Value)}>{original}</color></size>";
            }

            var ci = System.Globalization.CultureInfo.InvariantCulture;

            string result = rawLocalized
                .Replace("%val%", GetValue(value.ToString("0.##", ci)))
                .Replace("%valp%", GetValue((value * 100).ToString("0.#", ci) + "%"))
                .Replace("%lvl%", GetValue(level.ToString()));
            return result;
        }
    }
}
