/*
 * Shows one level of a character stat upgrade as a skill-tree node and lets the player buy it,
 * with a side panel that shows the selected node's name, description, cost and buy button. Setup
 * caches the tree and binds the stat. OnWindowOpened then computes the node's state from its
 * parent, the stat and the owner's gold, and subscribes so the state is recomputed whenever any of
 * them change. Select hands the panel this node's purchase callback, which checks the state and
 * the gold, upgrades the stat, charges the cost and refreshes the connection lines. Child nodes
 * read this node's reactive state as their parent state, and so do the panel and the lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.Stats;
using Configs;
using Extensions;
using Installers;
using Inventory;
using Localization;
using Progress;
using Sirenix.OdinInspector;
using Tint;
using UI.NodeWindows;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Skills
{
    [ExecuteInEditMode]
    public class SkillNode : NodeBase<SkillNode, SkillNodeInfo>, ISerializationCallbackReceiver
    {
        
        [Inject] private IUINotification _uiNotification;
        [Inject] private IGameSounds _sounds;
        [Inject] private IGameProfile _gameProfile;

        #region Inspector

        /// <summary>
        /// Changing the stat type in the inspector looks up the matching config through
        /// OnTypeChanged.
        /// </summary>
        [SerializeField] [OnValueChanged(nameof(OnTypeChanged))] private StatType _statType;
        [SerializeField] private StatConfig _config;
        /// <summary>
        /// The node counts as bought once the stat's level reaches this value; it is also part of
        /// the object name.
        /// </summary>
        [SerializeField] [OnValueChanged(nameof(OnSetupChanged))] private int _level = 1;
        
        [Range(0f, 1f)]
        [SerializeField] private float _notAvailableAlpha = 0.2f;
        
        /// <summary>
        /// Nodes that this one unlocks, exposed through Unlocks; AddMyUnlock appends to this list.
        /// </summary>
        [SerializeField] private List<SkillNode> _unlocks;

        [Space]
        [SerializeField] [OnValueChanged(nameof(OnSetupChanged))] private Sprite _customSprite;
        [SerializeField] [OnValueChanged(nameof(OnSetupChanged))] private string _customLocalizationToken;
        [SerializeField] private string _customDescriptionToken;
        /// <summary>
        /// A positive value overrides the config cost in UpgradeCost.
        /// </summary>
        [SerializeField] private int _customCost;
        
        [Space]
        [SerializeField] private CanvasGroup _targetCanvas;
        [SerializeField] private Image _icon;
        [SerializeField] private TMPro.TMP_Text _levelText;
        [SerializeField] private RectTransform _UpgradedGraphis;
        /// <summary>
        /// Fetched lazily through Cache the first time HandleState runs without it.
        /// </summary>
        [SerializeField] [HideInInspector] private SkillNodeUITint _tint;

        #endregion
        
        /// <summary>
        /// Derived by HandleState; child nodes observe it as their parent state through
        /// SetParentState.
        /// </summary>
        private readonly ReactiveProperty<SkillNodeState> _state = new ReactiveProperty<SkillNodeState>();
        /// <summary>
        /// A null parent state means the node has no parent, and HandleState treats that as a
        /// bought parent.
        /// </summary>
        private IReadOnlyReactiveProperty<SkillNodeState> _parentState;

        /// <summary>
        /// True when the node sits under the tree's survival root; it selects the owner character
        /// and makes purchases save the profile.
        /// </summary>
        private bool _isSurvival;
        
        public CharacterStat Stat { get; private set; }
        
        private SkillTree _skillTree; 
        
        public override string Id => _config?.Type.ToString();
        /// <summary>
        /// Outside play mode every node counts as unlocked; in play mode the stat must be
        /// Available.
        /// </summary>
        public override bool IsUnlocked => !Application.isPlaying || Stat?.State.Value == StatState.Available;
        public override bool IsSelectable => true;
        
        public override IEnumerable<NodeBase> Unlocks => _unlocks;
        public override string LocalizedName => CharacterStat.GetLocalizedName(_statType, _level, _customLocalizationToken);
        
        
        private Character OwnerCharacter => _isSurvival ? _gameProfile?.SurvivalUpgrades?.Character : Character.Current;
        private IGameResource Resource => OwnerCharacter?.Inventory.Get(PPRHD_ResourceType.gold_coins, true);

        public IReadOnlyReactiveProperty<SkillNodeState> State => _state;

        /// <summary>
        /// Uses the custom cost if it is positive, otherwise the config cost for this node's level,
        /// and -1 when there is no config.
        /// </summary>
        public int UpgradeCost =>
            _customCost > 0
                ? _customCost
                : _config?.GetUpgradeCost(_level, _customCost) ?? -1;

        /// <summary>
        /// A missing resource counts as int.MaxValue, so no shown cost can exceed it.
        /// </summary>
        public bool IsEnoughResource => (Resource?.AmountInt ?? int.MaxValue) >= UpgradeCost;

        public string CustomDescriptionToken => _customDescriptionToken;
        
        public int Level => _level;

        private ProjectConfigsInstaller _configsInstaller;

        protected override SkillNodeInfo NodeInfo => _skillTree.NodeInfo;

        public override void Setup(IReadOnlyReactiveProperty<float> zoom, IReadOnlyReactiveProperty<NodeBase> selectedNode)
        {
            base.Setup(zoom, selectedNode);

            // _skillTree must be set first, because the survival check and NodeInfo both read it.
            Cache(out _skillTree, true, true);

            _isSurvival = _skillTree.SurvivalSkillsRoot != null && transform.IsChildOf(_skillTree.SurvivalSkillsRoot);

            InitializeStat();
            MELDEVO_UI_DoubleIcon.Apply(_icon, _statType.AkimboWeapon(),
                _statType.IsAkimbo() ? MELDEVO_UI_DoubleIcon.Mode.Double : MELDEVO_UI_DoubleIcon.Mode.Single, false);
        }

        private void InitializeStat()
        {
            // Once a stat is bound it is kept, so later calls do nothing.
            if (Stat != null) return;
            
            // The assignment inside the condition binds Stat, and it only runs when both the
            // config and the owner exist; otherwise the node is deactivated.
            if (_config == null || OwnerCharacter == null || (Stat = OwnerCharacter.GetStat(_config.Type, true)) == null)
                gameObject.SetActive(false);
            else
            {
                gameObject.SetActive(true);
                // The upgraded marker starts hidden; HandleState shows it once the node is bought.
                _UpgradedGraphis.gameObject.SetActive(false);
            }
        }

        public void OnWindowOpened()
        {
            // Retried here because Setup may have left Stat null and deactivated the node.
            if (Stat == null)
                InitializeStat();
            if (Stat == null) 
                return;

            // Runs once now, because the subscriptions below skip the current value.
            HandleState();

            HandleStateOnChange(Stat.State);
            HandleStateOnChange(Stat.Level);
            HandleStateOnChange(Resource.AmountRx);
            HandleStateOnChange(_parentState);

            // HandleState repeats this check, since it reactivates any node that is not hidden.
            if(_gameProfile.CurrentCharacter == CharacterType.Hp1 && _statType == StatType.Player_Health_Max_Upgrade)
            {
                gameObject.SetActive(false);
            }

        }

        public override void Select()
        {
            // The panel's buy button now purchases this node.
            NodeInfo.Show(this, OnPressedBuy);
            base.Select();
        }

        public override void Unselect()
        {
            NodeInfo.HideFor(this);
            base.Unselect();
        }

        public void SetParentState(IReadOnlyReactiveProperty<SkillNodeState> parentState) => _parentState = parentState;

        /// <summary>
        /// Checks run in order: an already-bought node is ignored silently, a node that is not
        /// Available or not affordable gets a red notice and a sound, and a failed TryUpgrade
        /// returns without charging anything.
        /// </summary>
        private void OnPressedBuy()
        {
            if (State.Value == SkillNodeState.Bought) return;
            
            if (State.Value != SkillNodeState.Available)
            {
                _uiNotification.Show("cant_upgrade".Localized() ?? "", FeedbackColor.Red, true, true);
                _sounds.PlayOneShot(Sfx.Shop_ShopCantAfford);
                return;
            }
            
            if (!IsEnoughResource)
            {
                _uiNotification.Show("not_enough_shop".Localized(), FeedbackColor.Red, true, true);
                _sounds.PlayOneShot(Sfx.Shop_ShopCantAfford);
                return;
            }
            
            if (!Stat.TryUpgrade())
                return;
            
            _uiNotification.Show(LocalizedName + " " + "upgraded".Localized(), FeedbackColor.White, false, true);
            // The cost depends only on _level and _customCost, not on the stat's new level, so the
            // amount removed matches the amount shown before the purchase.
            Resource.Remove(UpgradeCost);
            // The states of both ends have changed, so the connection lines are recomputed.
            NodesWindow.UpdateNodeConnectionsStates();
            _sounds.PlayOneShot(Sfx.Shop_ShopBuy);
            if (_isSurvival)
                _gameProfile.Save();
        }

        /// <summary>
        /// Null properties, such as a missing parent state, are skipped. Subscriptions end when
        /// ActiveDisposables is disposed.
        /// </summary>
        private void HandleStateOnChange<T>(IReadOnlyReactiveProperty<T> property)
        {
            if (property == null) return;

            property.SkipLatestValueOnSubscribe()
                .Subscribe(_ => HandleState())
                .AddTo(ActiveDisposables);
        }

        private void HandleState()
        {
            // Unity's overloaded null check makes callbacks that arrive after destruction do
            // nothing.
            if (this == null || gameObject == null) return;

            bool hidden = _parentState?.Value == SkillNodeState.Hidden;
            bool parentBought = _parentState == null || _parentState.Value == SkillNodeState.Bought;
            bool bought = Stat?.Level.Value >= _level;
            bool locked = Stat?.State.Value == StatState.Locked;

            // Hidden wins first, then Locked when the parent is not bought, then Bought. For
            // example, a stat at level 3 on a node of level 2 with a bought parent gives Bought. A
            // null Stat makes the level comparison false, which gives Available.
            SkillNodeState state =
                hidden || locked
                    ? SkillNodeState.Hidden
                    : !parentBought
                        ? SkillNodeState.Locked
                        : bought
                            ? SkillNodeState.Bought
                            : SkillNodeState.Available;

            if (_tint == null)
                Cache(out _tint, true, true);

            switch (state)
            {
                // This guarded case must come before the plain Available case below; an Available
                // node without enough gold falls through to "NotEnough".
                case SkillNodeState.Available when IsEnoughResource:
                    _tint.Apply("Enough");
                    break;
                
                case SkillNodeState.Bought:
                    _UpgradedGraphis?.gameObject.SetActive(true);
                    // Each time the bought state is handled, the marker is rotated by a new random
                    // angle.
                    _UpgradedGraphis?.gameObject.transform.Rotate(0,0,UnityEngine.Random.Range(0,270));
                    _tint.Reset();
                    break;
                
                case SkillNodeState.Locked:
                case SkillNodeState.Available:
                    _tint.Apply("NotEnough");
                    break;
                
                default:
                    _tint.Reset();
                    break;
            }

            // Refreshes the panel for whichever node it currently shows, and only while it is
            // active.
            if (Application.isPlaying && NodeInfo.gameObject.activeSelf)
                NodeInfo.UpdateView();

            if (_levelText)
            {
                _levelText.text = _level.ToString();
            }
  
            // Set after tinting, so child nodes and the panel react to the final state.
            _state.Value = state;

            // Any non-hidden state reactivates the object, including one that Setup deactivated
            // earlier.
            gameObject.SetActive(state != SkillNodeState.Hidden);
            
            if(Application.isPlaying && _gameProfile != null && _gameProfile.CurrentCharacter == CharacterType.Hp1 && _statType == StatType.Player_Health_Max_Upgrade)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnSetupChanged()
        {
            // Keeps _statType in line with the assigned config before the visuals are refreshed.
            if (_config != null && _config.Type != _statType)
                _statType = _config.Type;
            
            ApplyIcon();
            ApplyLevel();
            ApplyName();
            
            HandleState();
        }

        public void AddMyUnlock(SkillNode node)
        {
            _unlocks.Add(node);
        }

        private void OnTypeChanged()
        {
            // The installer is located once and then reused on later type changes.
            if (_configsInstaller == null)
                _configsInstaller = EditorAssetsLocator.Get<ProjectConfigsInstaller>();
            
            // The first config whose type matches; if none matches, _config becomes null and
            // ApplyLevel names the node "EmptyNode".
            _config = _configsInstaller.StatConfigs.Find(c => c.Type == _statType);
            
            OnSetupChanged();
        }
        
        private void ApplyIcon()
        {
            var previous = _icon.sprite;
            // A custom sprite takes priority over the config sprite; the icon is hidden when
            // neither exists.
            _icon.sprite = _customSprite ? _customSprite : _config != null ? _config.Sprite : null;
            _icon.SetActive(_icon.sprite);
            
            // Marked dirty only on a real change, so unchanged nodes don't modify the scene.
            if(previous != _icon.sprite) _icon.TrySetDirty();
        }

        private void ApplyLevel()
        {
            var previous = name;
            // For example, a config of type T at level 3 gives the name "T_3".
            name = _config == null ? "EmptyNode" : $"{Id}_{_level}";
            
            if(previous != name) this.TrySetDirty();
        }

        public void OnBeforeSerialize() { }

        public void OnAfterDeserialize() { }
        
        /// <summary>
        /// Builds a dropdown of every stat type except those whose names start with "surv_".
        /// </summary>
        private List<ValueDropdownItem> GetFilteredStatTypes()
            => Enum.GetValues(typeof(StatType))
                .OfType<StatType>()
                .Where(s => !s.ToString().StartsWith("surv_"))
                .Select(s => new ValueDropdownItem(s.ToString(), s))
                .ToList();

        public override NodeConnection.State GetConnectionState(SkillNode to)
        {
            // With no stat or no target, the line is drawn as Active.
            if (Stat == null || to == null)
                return NodeConnection.State.Active;

            var toState = to.State.Value;

            // Bought to Bought gives a Bought line; Bought or Available to Available gives Active;
            // every other pair, such as Available to Locked, gives Inactive.
            switch (State.Value)
            {
                case SkillNodeState.Bought when toState == SkillNodeState.Bought:
                    return NodeConnection.State.Bought;
                    
                case SkillNodeState.Bought when toState == SkillNodeState.Available:
                case SkillNodeState.Available when toState == SkillNodeState.Available:
                    return NodeConnection.State.Active;
            }
            
            return NodeConnection.State.Inactive;
        }

        protected override void OnDestroy()
        {
            // Both subscription sets are disposed before the base teardown runs.
            LifetimeDisposables.Dispose();
            ActiveDisposables.Dispose();
            
            base.OnDestroy();
        }
    }
    
    #region NodeInfo

    /// <summary>
    /// Panel for the selected SkillNode: it shows the title, description, cost and bought marker,
    /// and routes the buy button to the callback given by Show.
    /// </summary>
    public class SkillNodeInfo : NodeInfo
    {
        [SerializeField] private Color _valuesColor = Color.white;
        [SerializeField] private Color _notEnoughResourceColor = Color.red;
        
        [SerializeField] private TMPro.TMP_Text _title;
        [SerializeField] private TMPro.TMP_Text _description;
        [SerializeField] private GameObject _boughtText;
        [SerializeField] private TMPro.TMP_Text _cost;
        [SerializeField] private Button _buyButton;
        [SerializeField] private GameObject _buyButtonPanel;

        
        /// <summary>
        /// Captured the first time an unbought node is shown, so the cost can go back to this color
        /// after being shown in red.
        /// </summary>
        private Color? _originalCostColor;

        private Action _onPressedBuy;

        private SkillNode CurrentNode => (SkillNode)base.CurrentNode;

        protected override void Construct()
        {
            base.Construct();
            
            // The listener invokes whichever callback the latest Show stored, so it is registered
            // only once.
            _buyButton.SetListener(() => _onPressedBuy?.Invoke(), true);
        }

        public SkillNodeInfo Show(SkillNode node, Action onPressedBuy)
        {
            Show(node);

            // The subscription fires right away with the current state, then hides the buy button
            // whenever the node leaves Available.
            CurrentNode.State.Subscribe(s => _buyButton.SetActive(s == SkillNodeState.Available)).AddTo(ActiveDisposables);

            _onPressedBuy = onPressedBuy;
            
            UpdateView();

            return this;
        }

        public void UpdateView()
        {
            _title.text = CurrentNode.LocalizedName;
            _description.text = CurrentNode.Stat.GetLocalizedDescription(CurrentNode.Level, _valuesColor, CurrentNode.CustomDescriptionToken);

            var boughtOrInstalled = CurrentNode.State.Value == SkillNodeState.Bought;
            
            _boughtText.SetActive(boughtOrInstalled);

            _buyButton.SetActive(CurrentNode.State.Value == SkillNodeState.Available);
            // The whole buy panel is hidden only for Locked nodes; for Bought nodes only the
            // button is hidden.
            _buyButtonPanel.SetActive(CurrentNode.State.Value != SkillNodeState.Locked);

            // Cost is shown only for unbought nodes, in red when the owner can't afford it.
            if (!boughtOrInstalled)
            {
                _cost.text = $"{CurrentNode.UpgradeCost} {"<sprite=6>".Localized()}";
                if (!_originalCostColor.HasValue)
                    _originalCostColor = _cost.color;
                _cost.color = CurrentNode.IsEnoughResource ? _originalCostColor.Value : _notEnoughResourceColor;
            }
        }
        
        /// <summary>
        /// Does the same thing as pressing the buy button.
        /// </summary>
        public void TryBuy() => _onPressedBuy?.Invoke();
    }

    #endregion
}
