/*
 * Stores per-profile survival progress: the single mode character and which medal tiers were
 * reached. The medals are kept as two independent sets of four flags, one for classic runs and one
 * for Waves. IsMedalAchieved and MarkMedalAchieved choose the set by mode type and the flag by
 * tier; flags are only ever set here, never cleared. Construct runs when Zenject injects this
 * object, creating the character on first use and injecting into it.
 */
using System.Linq;
using Characters;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Survival
{
    [System.Serializable]
    public class SurvivalUpgradesProgress
    {
        // Персонаж режима — один на профиль.
        [SerializeField] private Character _character;

        /// <summary>
        /// FormerlySerializedAs lets data stored under the _…Shown names load into these fields.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_bronzeShown")] private bool _bronzeAchieved;
        [SerializeField, FormerlySerializedAs("_silverShown")] private bool _silverAchieved;
        [SerializeField, FormerlySerializedAs("_goldShown")] private bool _goldAchieved;
        [SerializeField, FormerlySerializedAs("_platinumShown")] private bool _platinumAchieved;

        // Отдельная дорожка медалей для режима Waves (значение — макс. волна):
        // отсчёт не влияет на классический Survival, и наоборот.
        [SerializeField] private bool _wavesBronzeAchieved;
        [SerializeField] private bool _wavesSilverAchieved;
        [SerializeField] private bool _wavesGoldAchieved;
        [SerializeField] private bool _wavesPlatinumAchieved;

        public Character Character => _character;

        /// <summary>
        /// The default type is Classic, and any type other than Waves also reads the classic set.
        /// Tier values outside the four cases return false.
        /// </summary>
        public bool IsMedalAchieved(SurvivalMedalTier tier, SurvivalModeType type = SurvivalModeType.Classic)
        {
            if (type == SurvivalModeType.Waves)
            {
                switch (tier)
                {
                    case SurvivalMedalTier.Bronze: return _wavesBronzeAchieved;
                    case SurvivalMedalTier.Silver: return _wavesSilverAchieved;
                    case SurvivalMedalTier.Gold: return _wavesGoldAchieved;
                    case SurvivalMedalTier.Platinum: return _wavesPlatinumAchieved;
                    default: return false;
                }
            }

            switch (tier)
            {
                case SurvivalMedalTier.Bronze: return _bronzeAchieved;
                case SurvivalMedalTier.Silver: return _silverAchieved;
                case SurvivalMedalTier.Gold: return _goldAchieved;
                case SurvivalMedalTier.Platinum: return _platinumAchieved;
                default: return false;
            }
        }

        /// <summary>
        /// Marking is idempotent, and tier values outside the four cases change nothing. Any
        /// non-Waves type writes the classic set.
        /// </summary>
        public void MarkMedalAchieved(SurvivalMedalTier tier, SurvivalModeType type = SurvivalModeType.Classic)
        {
            if (type == SurvivalModeType.Waves)
            {
                switch (tier)
                {
                    case SurvivalMedalTier.Bronze: _wavesBronzeAchieved = true; break;
                    case SurvivalMedalTier.Silver: _wavesSilverAchieved = true; break;
                    case SurvivalMedalTier.Gold: _wavesGoldAchieved = true; break;
                    case SurvivalMedalTier.Platinum: _wavesPlatinumAchieved = true; break;
                }

                // Without this return, a Waves medal would also set the matching classic flag.
                return;
            }

            switch (tier)
            {
                case SurvivalMedalTier.Bronze: _bronzeAchieved = true; break;
                case SurvivalMedalTier.Silver: _silverAchieved = true; break;
                case SurvivalMedalTier.Gold: _goldAchieved = true; break;
                case SurvivalMedalTier.Platinum: _platinumAchieved = true; break;
            }
        }

        [Inject]
        private void Construct(DiContainer diContainer, ICharactersConfigs charactersConfigs)
        {
            // A deserialized character is kept. Otherwise the first available survival character
            // type is used, or the enum's default value if that list is empty.
            if (_character == null)
            {
                var characterType = charactersConfigs.AvailableSurvivalCharacters.FirstOrDefault();
                var characterConfig = charactersConfigs.GetConfig(characterType);
                _character = new Character(characterConfig, GameMode.Survival);
                _character.IsUnlocked = true;
            }

            // This runs on every Construct, so a loaded character and a newly created one both get
            // their dependencies.
            diContainer.Inject(_character);
        }
    }
}
