/*
 * Main-menu statistics window. Construct builds, once, one level mark per non-menu level and one
 * weapon icon per weapon sorted by slot. Each Open rebuilds the character rows, recomputes the
 * summary counters from profile stats and picks a default character. The selection is a
 * ReactiveProperty: a row click or a navigation focus sets it, and each change redraws the
 * character panel. Close destroys the rows behind a fade, or at once while the window is being
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.UI;
using Extensions;
using Localization;
using Progress;
using TMPro;
using UI.Base;
using UI.Navigation;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.MainMenu
{
    /// <summary>
    /// One numbered cell in the per-character level strip, colored by finished state and switched
    /// between a plain and a "perfect" number label.
    /// </summary>
    public class StatisticsLevelMark : MonoBehaviour
    {
        [SerializeField] Color _finishedColor = new Color(0.553f, 0.059f, 0.059f, 1f);
        [SerializeField] Color _notFinishedColor = new Color(0f, 0f, 0f, 0.6f);
        [SerializeField] Color _finishedTextColor = Color.white;
        [SerializeField] Color _notFinishedTextColor = new Color(1f, 1f, 1f, 0.3f);

        [SerializeField] Image _background;
        [SerializeField] TextMeshProUGUI _index;
        [SerializeField] TextMeshProUGUI _perfectIndex;
        [SerializeField] GameObject _hardcoreBlood;
        [SerializeField] GameObject _currentMarker;

        public void Setup(int index)
        {
            _index.text = index.ToString();

            // The perfect label copies the plain label's font settings and text, so the two differ
            // only in what the scene gives each.
            _perfectIndex.font = _index.font;
            _perfectIndex.fontSharedMaterial = _index.fontSharedMaterial;
            _perfectIndex.fontSize = _index.fontSize;
            _perfectIndex.fontStyle = _index.fontStyle;
            _perfectIndex.text = _index.text;
        }

        public void Set(bool isFinished, bool isPerfect, bool isHardcore, bool isCurrent)
        {
            _currentMarker.SetActive(isCurrent);
            _background.color = isFinished ? _finishedColor : _notFinishedColor;
            // Only the plain label is recolored, so a perfect mark keeps the color set on
            // _perfectIndex.
            _index.color = isFinished ? _finishedTextColor : _notFinishedTextColor;
            // Exactly one of the two number labels is visible at a time.
            _index.gameObject.SetActive(!isPerfect);
            _perfectIndex.gameObject.SetActive(isPerfect);
            _hardcoreBlood.SetActive(isHardcore);
        }
    }

    public class StatisticsPopup : BaseWindow<StatisticsPopup>
    {
        /// <summary>
        /// Matches the three independent checks in CountStars.
        /// </summary>
        const int STARS_PER_LEVEL = 3;
        /// <summary>
        /// Shown where a total cannot be computed yet.
        /// </summary>
        const string UNKNOWN = "???";

        [Inject] IGameProfile _gameProfile;
        [Inject] ICharactersService _charactersService;
        [Inject] ICharactersConfigs _charactersConfigs;
        [Inject] ILevelsConfig _levelsConfig;
        [Inject] Lore.ILoreService _loreService;
        [Inject] List<PPRHD_WPN_Base> _weapons;
        [Inject] IFadePanelWholeGame _fadePanelWholeGame;
        [Inject] DiContainer _diContainer;
        [Inject] ICursorUI _cursor;

        [SerializeField] TextMeshProUGUI _title;

        [Header("Summary")]
        [SerializeField] StatisticsCounter _charactersCounter;
        [SerializeField] StatisticsCounter _levelsCounter;
        [SerializeField] StatisticsCounter _starsCounter;
        [SerializeField] StatisticsCounter _secretsCounter;
        [SerializeField] StatisticsCounter _loreCounter;

        [Header("Character")]
        [SerializeField] CharacterGridView _characterTemplate;
        [SerializeField] TextMeshProUGUI _characterName;
        [SerializeField] Image _characterIcon;
        [SerializeField] GameObject _characterCompletedGlow;
        [SerializeField] MarqueeText _chapter;
        [SerializeField] StatisticsCounter _characterLevelsCounter;
        [SerializeField] StatisticsLevelMark _levelMarkTemplate;
        [SerializeField] StatisticsCounter _weaponsCounter;
        [SerializeField] StatisticsWeaponIcon _weaponTemplate;

        /// <summary>
        /// Rows are rebuilt on every Open, while _levelMarks and _weaponIcons are built once and
        /// indexed in step with _levels and _sortedWeapons.
        /// </summary>
        readonly List<CharacterGridView> _rows = new List<CharacterGridView>();
        readonly List<StatisticsLevelMark> _levelMarks = new List<StatisticsLevelMark>();
        readonly List<StatisticsWeaponIcon> _weaponIcons = new List<StatisticsWeaponIcon>();
        readonly ReactiveProperty<Character> _selected = new ReactiveProperty<Character>();

        List<string> _levels;
        List<PPRHD_WPN_Base> _sortedWeapons;

        /// <summary>
        /// Index into _levels of the last save's level, or -1 when there is no usable save.
        /// </summary>
        int _continueLevelIndex = -1;

        protected override void Construct()
        {
            base.Construct();

            _characterTemplate.Deactivate();
            _levelMarkTemplate.Deactivate();
            _weaponTemplate.Deactivate();

            _levels = _levelsConfig.Levels.Where(l => l != "Main_Menu").ToList();
            _sortedWeapons = _weapons.OrderBy(w => w.slotNumber).ToList();

            // Marks are numbered from 1, so the level at index 0 shows "1".
            for (int i = 0; i < _levels.Count; i++)
                _levelMarkTemplate.Copy().AddTo(_levelMarks).Setup(i + 1);

            foreach (var weapon in _sortedWeapons)
                _weaponTemplate.Copy().AddTo(_weaponIcons).Setup(weapon.Sprite);

            // A ReactiveProperty pushes its current value on subscribe; that value is null here,
            // which ShowCharacter ignores. AddTo(this) ties the subscription to this object's
            // lifetime.
            _selected.Subscribe(ShowCharacter).AddTo(this);
            Navigation.CurrentTarget.Subscribe(OnTargetFocused).AddTo(this);
        }

        public override StatisticsPopup Open(params object[] args)
        {
            _title.text = Loc("statistics", "الإحصاءات");
            // Clearing first makes the later assignment a real change, so ShowCharacter redraws
            // with fresh stats even when the same character is picked again.
            _selected.Value = null;

            _continueLevelIndex = GetContinueLevelIndex();
            CreateRows();
            UpdateSummary();

            var window = base.Open(args);

            //select campaign character progress by default
            var alwaysUnlocked = _rows.Select(r => r.Character).ToList();
            // Prefers the profile's current character if it is unlocked, otherwise the first
            // unlocked one. If none is unlocked the selection stays null and the panel is not
            // redrawn.
            _selected.Value = alwaysUnlocked.FirstOrDefault(c => c.IsUnlocked && IsCurrent(c))
                                           ?? alwaysUnlocked.FirstOrDefault(c => c.IsUnlocked);

            var row = _rows.FirstOrDefault(r => r.Character == _selected.Value);
            // The Unity bool check skips focusing when no row matches.
            if (row) Navigation.FocusFirstTargetIn(row.transform);

            return window;
        }

        public override void Close()
        {
            // While the window is being destroyed there is no fade, and teardown happens at once.
            if (IsDestroying)
            {
                ClearRows();
                base.Close();
                return;
            }

            // Rows are cleared only in the fade's end callback, so they stay visible under the
            // fade.
            _fadePanelWholeGame.FadeInOut(
                callbackEnd: () =>
                {
                    ClearRows();
                    base.Close();
                },
                durationIn: 0.2f,
                durationOut: 0.5f
            );
        }

        /// <summary>
        /// Yields characters in config order, skipping any type with no available Campaign-mode
        /// character.
        /// </summary>
        IEnumerable<Character> CampaignCharacters()
        {
            foreach (var type in _charactersConfigs.AvailableCampaignCharacters)
            {
                var character = _charactersService.AvailableCharacters
                    .FirstOrDefault(c => c.Type == type && c.GameMode == GameMode.Campaign);

                if (character != null)
                    yield return character;
            }
        }

        bool IsCurrent(Character character) =>
            character.Type == _gameProfile.CurrentCharacter;

        void CreateRows()
        {
            ClearRows();

            foreach (var character in CampaignCharacters())
            {
                // The copy is injected so its own [Inject] fields get filled.
                var row = _characterTemplate.Copy()
                    .Inject(_diContainer)
                    .AddTo(_rows);

                // Rows share the selection property, and a row click goes through Select, which
                // ignores locked characters.
                row.Init(character, _selected, onSelect: () => Select(character));

                if (row.TryGetComponent(out StatisticsCharacterRow statsRow))
                    statsRow.Set(
                        isCompleted: character.IsUnlocked && IsCompleted(character),
                        isCurrent: character.IsUnlocked && IsCurrent(character)
                    );

                if (row.TryGetComponent(out NavigationTarget target))
                {
                    // Locked rows cannot take navigation focus, so OnTargetFocused never selects
                    // them.
                    target.enabled = character.IsUnlocked;
                    target.HideCursorIcon = true;
                }

                if (!character.IsUnlocked)
                    SetRowLocked(row);
            }
        }

        static void SetRowLocked(CharacterGridView row)
        {
            if (row.TryGetComponent(out Button button))
                button.interactable = false;

            if (row.TryGetComponent(out PPRHD_UI_Button rowButton))
                rowButton.enabled = false;
        }

        void ClearRows()
        {
            foreach (var row in _rows)
            {
                // If the cursor sits inside a row, it is moved back under the window before the
                // row is destroyed, so it is not destroyed with the row.
                if (_cursor is Component cursorComponent && cursorComponent && cursorComponent.transform.IsChildOf(row.transform))
                    cursorComponent.transform.SetParent(transform, false);

                Destroy(row.gameObject);
            }
            
            _rows.Clear();
        }

        void Select(Character character)
        {
            if (character.IsUnlocked)
                _selected.Value = character;
        }

        void OnTargetFocused(NavigationTarget target)
        {
            if (target == null) return;
            // Only focus on a row's own transform selects, and any other target is ignored.
            var row = _rows.FirstOrDefault(r => r.transform == target.transform);
            if (row != null) Select(row.Character);
        }

        void UpdateSummary()
        {
            var campaignCharacters = CampaignCharacters().ToList();
            _charactersCounter.Set(Loc("stats_characters", "Characters"),
                Ratio(campaignCharacters.Count(c => c.IsUnlocked), campaignCharacters.Count));

            int levelsFinished = 0, starsEarned = 0, secretsCollected = 0, secretsTotal = 0;
            foreach (var level in _levels)
            {
                var stats = _gameProfile.GetLevelStats(level);
                // A level with no stats counts as unfinished and adds nothing, not even to
                // secretsTotal.
                if (stats == null) continue;

                var collected = _gameProfile.GetGlobalLevelStats(level).SecretsCollected;
                levelsFinished++;
                // Global secrets are capped per level; for example, 7 collected with a maximum of
                // 5 adds 5.
                secretsCollected += Mathf.Min(collected, stats.SecretsMax);
                secretsTotal += stats.SecretsMax;
                starsEarned += CountStars(level, stats, collected);
            }

            _levelsCounter.Set(Loc("stats_levels", "Levels"), Ratio(levelsFinished, _levels.Count));
            // The star total is the level count times three; for example, 10 levels gives "x/30".
            _starsCounter.Set(Loc("stats_stars", "Stars"), Ratio(starsEarned, _levels.Count * STARS_PER_LEVEL));

            // The secrets total is shown only once every level has stats, otherwise something like
            // "4/???".
            _secretsCounter.Set(Loc("secrets", "Secrets"), levelsFinished == _levels.Count
                ? Ratio(secretsCollected, secretsTotal)
                : $"{secretsCollected}/{UNKNOWN}");

            int loreTotal = _loreService.MapNodesCount;

            _loreCounter.Set(Loc("ui_lore", "Lore"),
                loreTotal > 0 ? Ratio(_loreService.UnlockedMapNodesCount, loreTotal) : UNKNOWN);
        }

        int GetContinueLevelIndex()
        {
            var save = _gameProfile.GetLastSave(SaveType.None);
            // The save must have a non-empty CurrentLevel, yet LevelToLoad is the level looked up.
            // IndexOf returns -1 when that level is not in _levels.
            string level = save != null && !string.IsNullOrEmpty(save.CurrentLevel) ? save.LevelToLoad : null;
            return level != null ? _levels.IndexOf(level) : -1;
        }

        static string ChapterName(string level) =>
            LocalizationService.Localized(level).Replace("\\n", " ").Replace("\n", " ").Replace("  ", " ");

        /// <summary>
        /// Gives one star each for all secrets, a score at or above the level's maximum score, and
        /// a positive time within the maximum time; for example, secrets 3/3, a low score and a
        /// time of 95 against 120 give 2.
        /// </summary>
        int CountStars(string level, LevelStats stats, int secretsCollected)
        {
            int stars = 0;
            if (secretsCollected >= stats.SecretsMax) stars++;
            if (stats.Score >= _levelsConfig.GetMaxScore(level)) stars++;
            if (stats.Time > 0f && stats.Time <= _levelsConfig.GetMaxTime(level)) stars++;
            return stars;
        }

        bool IsFinishedBy(string level, Character character)
        {
            var stats = _gameProfile.GetLevelStats(level);
            // Stats are kept per level, and a level counts for a character only if its type is in
            // that level's finished list.
            return stats != null && stats.FinishedWithTheseCharacters.Contains(character.Type);
        }

        bool IsCompleted(Character character) =>
            _levels.All(level => IsFinishedBy(level, character));

        void ShowCharacter(Character character)
        {
            if (character == null) return;

            // The chapter name and current-level marker are shown only for the profile's current
            // character.
            int continueLevelIndex = IsCurrent(character) ? _continueLevelIndex : -1;

            _characterName.text = character.Type.Localized();
            _characterIcon.sprite = _charactersConfigs.GetConfig(character.Type)?.Sprite;
            _chapter.gameObject.SetActive(continueLevelIndex >= 0);
            if (continueLevelIndex >= 0)
                _chapter.SetText(ChapterName(_levels[continueLevelIndex]));

            // The first configured campaign type counts as the main character. Perfect and
            // hardcore marks come from per-level stats, not per-character stats, so only that
            // character shows them.
            bool isMainCharacter = character.Type == _charactersConfigs.AvailableCampaignCharacters.FirstOrDefault();
            int levelsFinished = 0;

            for (int i = 0; i < _levels.Count; i++)
            {
                string level = _levels[i];
                var stats = _gameProfile.GetLevelStats(level);
                bool finished = IsFinishedBy(level, character);
                bool isPerfect = isMainCharacter && stats != null
                                                 && stats.MeetsPerfectRequirements(_levelsConfig.GetMaxScore(level), _levelsConfig.GetMaxTime(level), stats.SecretsMax);
                bool isHardcore = isMainCharacter && stats != null && stats.IsFinishedOnHardcore();

                _levelMarks[i].Set(finished, isPerfect, isHardcore, i == continueLevelIndex);

                if (finished)
                    levelsFinished++;
            }

            // With zero levels, 0 equals 0 and the glow turns on.
            _characterCompletedGlow.SetActive(levelsFinished == _levels.Count);
            _characterLevelsCounter.Set(Loc("stats_levels_finished", "المراحل المكتملة"),
                Ratio(levelsFinished, _levels.Count));

            // A character with no weapon data gets an empty set, so every icon is dimmed.
            var weapons = new HashSet<PPRHD_weapon_type>(character.Weapons?.AvailableWeapons ?? Enumerable.Empty<PPRHD_weapon_type>());
            int found = 0;

            for (int i = 0; i < _sortedWeapons.Count; i++)
            {
                bool has = weapons.Contains(_sortedWeapons[i].myWeaponType);

                if (has)
                    found++;

                // The icon index matches the weapon index, because both lists were built in slot
                // order in Construct.
                _weaponIcons[i].Set(has);
            }

            _weaponsCounter.Set(Loc("ui_weapons", "Weapons"), Ratio(found, _sortedWeapons.Count));
        }

        /// <summary>
        /// Turns yellow when the value reaches a positive max; for example, "3/3" is yellow and
        /// "0/0" stays plain.
        /// </summary>
        static string Ratio(int value, int max)
        {
            string text = $"{value}/{max}";
            return max > 0 && value >= max ? $"<color=yellow>{text}</color>" : text;
        }

        /// <summary>
        /// Trailing colons and spaces are trimmed, so "Secrets: " becomes "Secrets", and the
        /// fallback is used when the token has no translation.
        /// </summary>
        static string Loc(string token, string fallback) =>
            LocalizationService.TryGetLocalized(token, out string value) ? value.TrimEnd(':', ' ') : fallback;
    }
}
