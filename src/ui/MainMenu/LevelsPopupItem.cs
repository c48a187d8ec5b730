/*
 * Fills one level card in the levels popup with the player's results for one level: index,
 * localized name, preview, time, score, secrets and lore counts, star and badge markers, the
 * characters the level was finished with, and friends' scores. Setup first clears every marker so
 * a freshly copied card starts blank. It then fills in values only when the profile has stats for
 * the level, and shows placeholders otherwise. Finally it subscribes to the Steam connection to
 * load friend scores and to profile time-sync events to redraw the time. OnDestroy disposes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using Localization;
using Lore;
using Progress;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

namespace UI.MainMenu
{
    public class LevelsPopupItem : MonoBehaviour
    {
        public string LevelName { get; private set; }

        [Inject] private IGameProfile _gameProfile;
        [Inject] private CharactersConfigs _charactersConfigs;
        [Inject] private ILoreService _loreService;
        [Inject] private ILevelsConfig _levelsConfig;
        [Inject] private ISteam _steam;

        /// <summary>
        /// Both subscriptions are replaced on each SubscribeToAsyncData call and disposed in
        /// OnDestroy, so a card holds at most one of each.
        /// </summary>
        private IDisposable _steamConnectedSub;
        private IDisposable _timeSyncedSub;

        [SerializeField] private PPRHD_FriendScoresList _friendScoresList;
        [SerializeField] private TextMeshProUGUI _levelIndex;
        [SerializeField] private TextMeshProUGUI _levelName;
        [SerializeField] private Image _preview;
        [SerializeField] private TextMeshProUGUI _timeResult;
        [SerializeField] [FormerlySerializedAs("_killsResult")] private TextMeshProUGUI _scoreResult;
        [SerializeField] private TextMeshProUGUI _secretsResult;
        [SerializeField] private CanvasGroup _timeStar;
        [SerializeField] [FormerlySerializedAs("_killsStar")] private CanvasGroup _scoreStar;
        [SerializeField] private CanvasGroup _secretsStar;
        [SerializeField] private GameObject _loreLabel;
        [SerializeField] private TextMeshProUGUI _loreResult;
        [SerializeField] private GameObject _perfect;
        [SerializeField] private GameObject _finishedWith;
        [SerializeField] private GameObject _finishedWithIconsContainer;
        [SerializeField] private Image _finishedWithIcon;
        [SerializeField] private GameObject _hardcore;
        [SerializeField] private Button _playButton;
        [SerializeField] private List<GameObject> rankImage = new List<GameObject>();


        private void Awake()
        {
        }

        private void SubscribeToAsyncData()
        {
            // Disposing first means a repeated Setup does not stack a second subscription.
            _steamConnectedSub?.Dispose();
            if (_steam != null)
            {
                // Friend scores load on each true connection value. With no Steam service they
                // load once, right away.
                _steamConnectedSub = _steam.IsConnected
                    .Where(connected => connected)
                    .Subscribe(_ => InitFriendScores(LevelName));
            }
            else
            {
                InitFriendScores(LevelName);
            }

            _timeSyncedSub?.Dispose();
            if (_gameProfile != null)
            {
                // Only sync events for this card's level redraw the time; events for other levels
                // are filtered out.
                _timeSyncedSub = _gameProfile.OnLevelTimeSynced
                    .Where(syncedLevel => syncedLevel == LevelName)
                    .Subscribe(_ => RefreshTimeDisplay());
            }
        }

        private void OnDestroy()
        {
            _steamConnectedSub?.Dispose();
            _steamConnectedSub = null;
            _timeSyncedSub?.Dispose();
            _timeSyncedSub = null;
        }

        public void Setup(int index, string levelName, Action<LevelsPopupItem, int> onSelected)
        {
            // Markers are reset before anything is read because the card is a copy of a template
            // and must not keep another level's look.
            DisableMedalAnimations();
            _secretsStar.alpha = 0;
            _scoreStar.alpha = 0;
            _timeStar.alpha = 0;
            _perfect.SetActive(false);
            _finishedWith.SetActive(false);
            _finishedWithIconsContainer.SetActive(false);
            _hardcore.SetActive(false);
            // Lore keeps this placeholder unless collected lore is counted below.
            _loreResult.text = "???/???";
            var levelStats = _gameProfile.GetLevelStats(levelName);
            LevelName = levelName;
            _levelIndex.text = "lvl".Localized() + " " + index;
            _levelName.text = levelName.Localized();
            _preview.sprite = _levelsConfig.GetLevelImage(levelName);
            // Played or available levels get a full-white preview. Any other level keeps the
            // template's tint.
            if (levelStats != null || _gameProfile.AvailableLevels.Contains(levelName))
            {
                _preview.color = Color.white;
            }

            if (levelStats != null)
            {
                var time = _levelsConfig.GetMaxTime(levelName);
                var score = _levelsConfig.GetMaxScore(levelName);
                var globalStats = _gameProfile.GetGlobalLevelStats(levelName);
                // The collected secrets come from the global stats, while the maximum comes from
                // the level stats.
                _secretsResult.text = $"{globalStats.SecretsCollected}/{levelStats.SecretsMax}";
                _scoreResult.text = $"{levelStats.Score}/{score}";
                RefreshTimeDisplay();
                // Only lore entries that _loreService.IsOnMap accepts are passed to the level
                // stats for counting.
                var loreResult = levelStats.CountLoreOnLevel(globalStats.LoreCollected.Where(_loreService.IsOnMap));
                // The lore row is switched on only when at least one piece counts. At zero it
                // keeps its template state and the placeholder text.
                if (loreResult > 0)
                {
                    _loreResult.SetActive(true);
                    _loreLabel.SetActive(true);
                    _loreResult.text = $"{loreResult}/{levelStats.LoreMax}";
                }

                // Reaching or passing the maximum lights the star and prepends a colour tag, which
                // TextMeshPro applies to the rest of the text. With 12 of 12 secrets the text
                // becomes "<color=yellow>12/12".
                if (globalStats.SecretsCollected >= levelStats.SecretsMax)
                {
                    _secretsStar.alpha = 1;
                    _secretsResult.text = "<color=yellow>" + _secretsResult.text;
                }

                if (levelStats.Score >= score)
                {
                    _scoreStar.alpha = 1;
                    _scoreResult.text = "<color=yellow>" + _scoreResult.text;
                }
                if (loreResult >= levelStats.LoreMax)
                {
                    _loreResult.text = "<color=green>" + _loreResult.text;
                }

                // Perfect is decided by the level stats against the configured score and time
                // limits and the secrets maximum.
                if (levelStats.MeetsPerfectRequirements(score, time, levelStats.SecretsMax))
                {
                    _perfect.SetActive(true);
                }

                if (levelStats.GetFinishedCharacters().Count > 0)
                {
                    _finishedWith.SetActive(true);
                    _finishedWithIconsContainer.SetActive(true);
                    // One icon copy is made per finished character whose config exists and has a
                    // LegSprite. Characters without one get no icon.
                    foreach (var character in levelStats.GetFinishedCharacters())
                    {
                        var characterConfig = _charactersConfigs.GetConfig(character);
                        if (characterConfig?.LegSprite != null)
                        {
                            var icon = _finishedWithIcon.Copy();
                            icon.sprite = characterConfig.Sprite;
                        }
                    }
                }

                if (levelStats.IsFinishedOnHardcore())
                {
                    _hardcore.SetActive(true);
                }
                // The template icon is hidden after copying so that only the copies show.
                _finishedWithIcon.gameObject.SetActive(false);
            }
            else
            {
                // Never-played levels show placeholders for all three results, and their stars
                // stay off from the reset above.
                _secretsResult.text = "???/???";
                _scoreResult.text = "???/???";
                _timeResult.text = "???/???";
            }

            SubscribeToAsyncData();
            
        }

        /// <summary>
        /// Covers the three stars and the perfect and hardcore badges, including inactive children.
        /// The visual managers are switched off. DOComplete runs before DOKill, so each tween jumps
        /// to its end state before it is removed.
        /// </summary>
        private void DisableMedalAnimations()
        {
            foreach (var container in new Component[] { _timeStar, _scoreStar, _secretsStar, _perfect.transform, _hardcore.transform })
            {
                foreach (var visual in container.GetComponentsInChildren<DOTweenVisualManager>(true))
                    visual.enabled = false;
                foreach (var anim in container.GetComponentsInChildren<DOTweenAnimation>(true))
                {
                    anim.isActive = false;
                    anim.DOComplete();
                    anim.DOKill();
                }
            }
        }

        private void RefreshTimeDisplay()
        {
            // Guards calls that arrive before Setup has set LevelName, or on a card without a time
            // field.
            if (string.IsNullOrEmpty(LevelName) || _timeResult == null)
            {
                return;
            }

            // Stats are re-read from the profile on every call, so a time-sync event shows the
            // newly synced value.
            var stats = _gameProfile.GetLevelStats(LevelName);
            if (stats == null)
            {
                _timeResult.text = "???/???";
                _timeStar.alpha = 0;
                return;
            }

            var maxTime = _levelsConfig.GetMaxTime(LevelName);
            var baseText = PPRHD_static_tools.FormatTime(stats.Time) + "/" + PPRHD_static_tools.FormatTime(maxTime);
            // The star needs a positive time within the limit. With a maximum of 120, a time of 95
            // lights it, while 0 or 130 does not.
            if (stats.Time > 0 && stats.Time <= maxTime)
            {
                _timeStar.alpha = 1;
                _timeResult.text = "<color=yellow>" + baseText;
            }
            else
            {
                _timeStar.alpha = 0;
                _timeResult.text = baseText;
            }
        }

        private void InitFriendScores(string levelName)
        {
            // Sets the level on the list before starting its refresh. The refresh runs without
            // being awaited.
            if (_friendScoresList == null) return;
            _friendScoresList.levelName = levelName;
            _friendScoresList.Refresh().Forget();
        }
    }
}
