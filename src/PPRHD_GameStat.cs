/*
 * Writes one statistic into a TextMeshPro label each frame, chosen by _type and read from services
 * injected by Zenject. The statistic is one of: level time, score, kills, secrets, state progress,
 * lore, coins or gold coins. Counted stats show as "current/max" and turn yellow (green for lore)
 * once the goal is reached. In survival mode, time comes from the survival stats and the score
 * text is left untouched. With _hideInSurvival set, the label and the _hideWith objects are
 * switched off at Start. OnEnable refreshes the text at once instead of waiting a frame.
 */
using Gameplay;
using Inventory;
using Saves;
using Survival;
using TMPro;
using UnityEngine;
using Zenject;
using static PPRHD_static_tools;

public class PPRHD_GameStat : MonoBehaviour
{
    /// <summary>
    /// Update does nothing while _levelProgress or _levelStates is still null.
    /// </summary>
    [Inject] private ILevelProgress _levelProgress;
    
    [Inject] private ISurvivalMode _survivalMode;
    [Inject] private ILevelStates _levelStates;
    [Inject] private IPlayerInventory _playerInventory;

    [SerializeField] private Type _type;
    [SerializeField] private bool _timeNoMilliseconds;
    [SerializeField] private bool _timeNoSize;
    [SerializeField] private TextMeshProUGUI _textMeshProUGUI;

    [Tooltip("Прячется в сурвайвале вместе с подписью, там этого стата нет.")]
    [SerializeField] private bool _hideInSurvival;
    [SerializeField] private GameObject[] _hideWith;

    private bool _isSurvivalMode;

    private void Start()
    {
        // Called at runtime too, so a missing label reference is filled from the children.
        OnValidate();
        
        // Read once; later changes to survival mode are not picked up.
        _isSurvivalMode = _survivalMode.IsEnabled;

        if (_isSurvivalMode && _hideInSurvival)
            HideInSurvival();
    }

    private void HideInSurvival()
    {
        for (int i = 0; i < _hideWith.Length; i++)
        {
            // Null entries are skipped.
            if (_hideWith[i])
                _hideWith[i].SetActive(false);
        }
        
        // Disabling this object also stops Update.
        gameObject.SetActive(false);
    }

    private void OnValidate()
    {
        if (!_textMeshProUGUI)
            _textMeshProUGUI = GetComponentInChildren<TextMeshProUGUI>();
    }

    private bool ShowTimeSetup => _type == Type.Time;
    
    private void OnEnable()
    {
        Update();
    }

    private void Update()
    {
        string FormatTimeCustom(float time, bool timeNoSize, bool timeNoMillisec) => FormatTime(time, timeNoSize, timeNoMillisec);

        void SetText(string text) => _textMeshProUGUI.text = text;

        if(_levelProgress == null || _levelStates == null)
            return;

        switch (_type)
        {
            case Type.None:
                break;
            case Type.Time:
                
                // Survival time honours the inspector flags, while level time always passes true
                // for both.
                if (_isSurvivalMode)
                {
                    SetText(FormatSurvivalTime(_survivalMode.Stats.Time.Value));
                }
                else
                {
                    float time = _levelProgress.LevelStats.Time;

                    string timeString = FormatTimeCustom(time, true, true);
                    string timeMaxString = FormatTimeCustom(_levelProgress.LevelStats.TimeMax, true, true);
                    
                    string text = "<size=80%>" + timeString;
                    // Lower is better, so a time equal to TimeMax counts as best. Example: 75
                    // against 90 shows yellow.
                    bool isBestTime = time <= _levelProgress.LevelStats.TimeMax;
                    SetText((isBestTime ? "<color=yellow>" : "<color=red>") + text);
                }

                break;
            case Type.Kills:

                int killsCounted = _levelProgress.LevelStats.KillsCounted;
                int killsMax = _levelProgress.LevelStats.KillsMax;
                
                // Example: 12/12 is yellow; with a max of 0, 0/0 is already yellow.
                bool isBestKills = killsCounted >= killsMax;
                SetText(isBestKills ? $"<color=yellow>{killsCounted}/{killsMax}" : $"{killsCounted}/{killsMax}");

                break;
            case Type.Secrets:
                int secretsCollected = _levelProgress.LevelStats.SecretsCollected;
                int secretsMax = _levelProgress.LevelStats.SecretsMax;
                
                bool isBestSecrets = secretsCollected >= secretsMax;
                SetText(isBestSecrets ? $"<color=yellow>{secretsCollected}/{secretsMax}" : $"{secretsCollected}/{secretsMax}");
                break;
            case Type.State:
                int currentStateIndex = _levelStates.CurrentStateIndex.Value;
                int totalStates = _levelStates.TotalStates;
                
                // Equality, not >=, so an index above the total stays uncoloured.
                bool isBestState = currentStateIndex == totalStates;
                SetText(isBestState ? $"<color=yellow>{currentStateIndex}/{totalStates}" : $"{currentStateIndex}/{totalStates}");
                break;
            case Type.Lore:
                int lorePickedUp = _levelProgress.LevelStats.LoreCollectedOnLevel;
                int loreMax = _levelProgress.LevelStats.LoreMax;
                
                bool isMaxReached = lorePickedUp >= loreMax;
                SetText(isMaxReached ? $"<color=green>{lorePickedUp}/{loreMax}" : $"{lorePickedUp}/{loreMax}");
                break;
            case Type.Score:
                // In survival this case sets nothing, keeping whatever text the label had.
                if (!_isSurvivalMode)
                {
                    int score = _levelProgress.LevelStats.Score;
                    int scoreMax = _levelProgress.LevelStats.ScoreMax;
                
                    bool isBestScore = score >= scoreMax;
                    SetText(isBestScore ? $"<color=yellow>{score}/{scoreMax}": $"{score}/{scoreMax}");
                }
                break;
            case Type.Coins:
                IGameResource coinsResources = _playerInventory.Get(PPRHD_ResourceType.coins);
                SetText(coinsResources.AmountInt.ToString());
                break;
            case Type.GoldCoins:
                IGameResource goldCoinsResources = _playerInventory.Get(PPRHD_ResourceType.gold_coins);
                SetText(goldCoinsResources.AmountInt.ToString());
                break;
        }
    }
    string FormatSurvivalTime(float time) => FormatTime(time, _timeNoSize, _timeNoMilliseconds);
    /// <summary>
    /// Unity serializes _type by the enum's integer value, so reordering these members changes what
    /// existing objects show.
    /// </summary>
    public enum Type
    {
        None,
        Time,
        Score,
        Kills,
        Secrets,
        State,
        Lore,
        Coins,
        GoldCoins,
    }
}
