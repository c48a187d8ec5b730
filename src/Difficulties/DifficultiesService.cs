/*
 * Looks up difficulty configs and sends the current difficulty to whichever provider is active:
 * the survival mode instance when it exists and is enabled, otherwise the game profile. Reads,
 * writes and the reactive stream of CurrentDifficulty all go through that choice, so turning
 * survival on or off redirects them. Construct publishes the injected instance as the static
 * Instance.
 */
using System.Collections.Generic;
using System.Linq;
using Configs;
using JetBrains.Annotations;
using Progress;
using Survival;
using UniRx;
using Zenject;

namespace Difficulties
{
    public class DifficultiesService : IDifficultiesService, IDifficultyProvider
    {
        [Inject] private List<Difficulty> _difficulties;
        [Inject] private IGameProfile     _gameProfile;

        #region Behaviour

        /// <summary>
        /// Disabled configs are left out, and the rest are sorted by their numeric enum value, not
        /// by list order.
        /// </summary>
        public IEnumerable<DifficultyType> AvailableDifficulties => _difficulties.Where(d => d.IsEnabled).Select(d => d.Type).OrderBy(type => (int)type);

        /// <summary>
        /// Falls back to the first configured difficulty when the provider's value has no matching
        /// config.
        /// </summary>
        public Difficulty CurrentDifficultyConfig => GetConfig(CurrentProvider.CurrentDifficulty) ?? _difficulties.First();

        private IDifficultyProvider CurrentProvider => SurvivalMode.Instance?.IsEnabled is true ? SurvivalMode.Instance : _gameProfile;

        [CanBeNull] public static IDifficultiesService Instance { get; private set; }

        [Inject]
        private void Construct() => Instance = this;

        public IReadOnlyReactiveProperty<DifficultyType> CurrentDifficultyRx => CurrentProvider.CurrentDifficultyRx;

        public DifficultyType CurrentDifficulty
        {
            get => CurrentProvider.CurrentDifficulty;
            set => CurrentProvider.CurrentDifficulty = value;
        }

        /// <summary>
        /// Linear scan that returns the first config with a matching type, or null when none
        /// matches.
        /// </summary>
        public Difficulty GetConfig(DifficultyType type)
        {
            for (int i = 0; i < _difficulties.Count; i++)
            {
                if (_difficulties[i].Type == type)
                {
                    return _difficulties[i];
                }
            }

            return null;
        }

        #endregion
    }
}
