/*
 * A node on the lore map that draws itself from a reactive state given in Setup. Each state change
 * runs RedrawState, which toggles the locked, visible-locked, unlocked and new-mark objects, sets
 * the alpha and shows the name or "????". Clicks go through LoreMap for selection and open the
 * LoreNodeInfo panel, which NodeInfo reaches through the LoreMap cached in Setup. Large nodes stay
 * visible even while Hidden. Setup must run before any member that reads State.Value or NodeInfo.
 */
using System;
using System.Collections.Generic;
using Controls;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Extensions;
using Localization;
using Sirenix.OdinInspector;
using UI.NodeWindows;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using UniRx;
using Zenject;

namespace Lore.UI;

[SelectionBase]
public class LoreNode : NodeBase<LoreNode, LoreNodeInfo>, IPointerClickHandler
{
    [Inject]
    private ILoreService _loreService;

    [Inject]
    private Progress.IGameProfile _gameProfile;

    /// <summary>
    /// Also names the GameObject and forms the description key, Id + "_desc".
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("Id")]
    private string _id;

    /// <summary>
    /// Cast to int to index _sizes, so its values must stay within the three array slots; Large
    /// also makes the node AlwaysShown.
    /// </summary>
    [SerializeField]
    private LoreNodeSize _size = LoreNodeSize.Medium;

    /// <summary>
    /// Level id that LevelHint checks against the profile's started levels.
    /// </summary>
    [SerializeField]
    private string _level;

    [SerializeField]
    private Sprite _icon;

    [SerializeField]
    private LoreNodeState _defaultState = LoreNodeState.Hidden;

    /// <summary>
    /// When set, LoreNodeInfo shows a cinematic button instead of the icon and description.
    /// </summary>
    public VideoClip _playCinematic;

    [SerializeField]
    private string _descriptionToken;

    [SerializeField]
    private Sprite _descriptionIcon;

    [SerializeField]
    private bool _autoUnlock;

    /// <summary>
    /// Targets of this node's unlocks, exposed through Unlocks and extended by AddMyUnlock.
    /// </summary>
    [Space]
    [SerializeField]
    private List<LoreNode> _unlocks;

    /// <summary>
    /// Width and height per size, indexed by the numeric value of _size.
    /// </summary>
    [Space]
    [Header("Visual")]
    [SerializeField]
    private Vector2[] _sizes = new Vector2[3]
    {
        new Vector2(100f, 100f),
        new Vector2(150f, 150f),
        new Vector2(200f, 200f)
    };

    [SerializeField]
    private Image _iconImage;

    [SerializeField]
    private GameObject _locked;

    [SerializeField]
    private GameObject _lockedVisible;

    [SerializeField]
    private GameObject _unlocked;

    [SerializeField]
    private GameObject _newlyMark;

    [SerializeField]
    private GameObject _currentLevelHighlight;

    /// <summary>
    /// The appear tween runs for three times this value, and the state redraw happens after one
    /// third of it.
    /// </summary>
    [Header("Animation")]
    [SerializeField]
    private float _appearDuration = 0.2f;

    [SerializeField]
    private Ease _appearEase = Ease.OutBounce;

    /// <summary>
    /// Filled in Setup; NodeInfo and button selection both go through it.
    /// </summary>
    private LoreMap _loreMap;

    public Button LoreButton;

    public string localisedTextResult => DescText();

    public bool AutoUnlock => _autoUnlock;

    private bool AlwaysShown => _size == LoreNodeSize.Large;

    public IReadOnlyReactiveProperty<LoreNodeState> State { get; private set; }

    public LoreNodeState DefaultState => _defaultState;

    public override string Id => _id;

    /// <summary>
    /// Unlocked and NewlyUnlocked count as unlocked, a Hidden Large node also counts, and Locked or
    /// a missing State does not.
    /// </summary>
    public override bool IsUnlocked
    {
        get
        {
            if (State?.Value is not (LoreNodeState.Unlocked or LoreNodeState.NewlyUnlocked))
            {
                LoreNodeState? state = State?.Value;
                if (state.HasValue && state == LoreNodeState.Hidden)
                {
                    return AlwaysShown;
                }
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// False before Setup; after it, any state except Hidden is selectable, and Hidden only for
    /// Large nodes.
    /// </summary>
    public override bool IsSelectable
    {
        get
        {
            if (State != null)
            {
                if (State.Value != LoreNodeState.Hidden)
                {
                    return true;
                }
                return AlwaysShown;
            }
            return false;
        }
    }

    /// <summary>
    /// Unlike IsUnlocked, a Hidden Large node is not opened, so LoreNodeInfo shows it as closed.
    /// </summary>
    public bool IsOpened
    {
        get
        {
            LoreNodeState? value = State?.Value;
            bool isOpened;
            if (value == LoreNodeState.Unlocked || value == LoreNodeState.NewlyUnlocked)
            {
                isOpened = true;
            }
            else
            {
                isOpened = false;
            }
            return isOpened;
        }
    }

    public override IEnumerable<NodeBase> Unlocks => _unlocks;

    protected override LoreNodeInfo NodeInfo => _loreMap.NodeInfo;

    public string DescriptionToken => _descriptionToken;

    public Sprite DescriptionIcon => _descriptionIcon;

    /// <summary>
    /// Reads State directly, so it needs Setup to have run.
    /// </summary>
    public LoreNodeState currentState => State.Value;

    public bool DescriptionIsShown => NodeInfo.IsShown;

    /// <summary>
    /// Editor-time refresh. State is null here, so ApplyName shows the localized name.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();
        ApplyIcon();
        ApplySize();
        ApplyName();
        ApplyGameObjectName();
    }

    protected override void ApplyName()
    {
        base.ApplyName();
        // Locked nodes and Hidden Large nodes hide their name as "????".
        if ((State?.Value == LoreNodeState.Hidden && AlwaysShown) || State?.Value == LoreNodeState.Locked)
        {
            _nodeName.text = "????";
        }
        else
        {
            _nodeName.text = LocalizedName;
        }
    }

    /// <summary>
    /// Returns null unless a level is set, the profile is injected and that level has been started;
    /// in that case it returns the localized level name. LoreNodeInfo falls back to "????" on null.
    /// </summary>
    public string LevelHint
    {
        get
        {
            if (_level.IsNullOrEmpty() || _gameProfile == null || !_gameProfile.Flags.IsLevelStarted(_level))
            {
                return null;
            }
            return _level.Localized();
        }
    }

    private void ApplyGameObjectName()
    {
        string name = base.name;
        // An empty Id gives "EmptyNode", while a null Id gives an empty name.
        base.name = ((Id != "") ? (Id ?? "") : "EmptyNode");
        // Only marks the object dirty when the name actually changed.
        if (!(base.name == name))
        {
            this.TrySetDirty();
        }
    }

    /// <summary>
    /// State must be assigned before the subscription below, because RedrawState and the name logic
    /// read it.
    /// </summary>
    public void Setup(IReadOnlyReactiveProperty<LoreNodeState> nodeState, IReadOnlyReactiveProperty<float> zoom, IReadOnlyReactiveProperty<NodeBase> selectedNode)
    {
        this.Cache(out _loreMap);
        State = nodeState;
        base.Setup(zoom, selectedNode);
        // With UniRx's ReactiveProperty, the current value is pushed at once, so the node draws
        // its first state here. AddTo ends the subscription with this component.
        nodeState.Subscribe(HandleNodeState).AddTo(this);
        // A button press both selects the node on the map and opens its description, but only when
        // it is selectable.
        LoreButton.OnClickAsObservable().Subscribe(delegate
        {
            if (IsSelectable)
            {
                _loreMap.TrySelectNodeButton(this);
                OpenDescription();
            }
        });
    }

    /// <summary>
    /// Does nothing; for this node, selection only shows through the alpha updates in Select and
    /// Unselect.
    /// </summary>
    protected override void HandleSelectedNode(NodeBase node)
    {
    }

    private void HandleNodeState(LoreNodeState state)
    {
        RedrawState(state);
    }

    /// <summary>
    /// With no argument, it draws the current State value; PrepareForAppearAnimation passes a state
    /// so it can draw an earlier look.
    /// </summary>
    private void RedrawState(LoreNodeState? state = null)
    {
        LoreNodeState loreNodeState = state ?? State.Value;
        state = loreNodeState;
        // A hidden node is deactivated entirely, unless it is Large.
        bool visible = loreNodeState != LoreNodeState.Hidden || AlwaysShown;
        base.gameObject.SetActive(visible);
        if (!visible)
        {
            return;
        }
        _locked.SetActive(state == LoreNodeState.Locked);
        _lockedVisible.SetActive(state == LoreNodeState.Hidden && AlwaysShown);
        _unlocked.SetActive(state == LoreNodeState.Unlocked || state == LoreNodeState.NewlyUnlocked);
        if (state == LoreNodeState.NewlyUnlocked)
        {
            _newlyMark.SetActive(value: true);
        }
        else if (_newlyMark.activeSelf)
        {
            // Leaving NewlyUnlocked shrinks the mark over 0.2 s, independent of time scale, and
            // only then deactivates it; a mark that is already off is left alone.
            _newlyMark.transform.DOScale(0f, 0.2f).SetEase(Ease.OutBounce).SetUpdate(isIndependentUpdate: true)
                .OnComplete(delegate
                {
                    _newlyMark.SetActive(value: false);
                });
        }
        UpdateAlpha(state);
        // Same rule as ApplyName, without the base call.
        if ((state == LoreNodeState.Hidden && AlwaysShown) || state == LoreNodeState.Locked)
        {
            _nodeName.text = "????";
        }
        else
        {
            _nodeName.text = LocalizedName;
        }
    }

    private void UpdateAlpha(LoreNodeState? state = null)
    {
        LoreNodeState value = state ?? State.Value;
        state = value;
        // Only a plain Unlocked node is dimmed to 0.8, and only while the info panel is closed;
        // every other case uses 1.
        CanvasGroup.alpha = (state == LoreNodeState.Unlocked && !NodeInfo.IsShown) ? 0.8f : 1f;
    }

    private void ApplyIcon()
    {
        _iconImage.sprite = _icon;
    }

    private void ApplySize()
    {
        // Small, Medium and Large map to 100, 150 and 200 squares by default.
        Vector2 sizeDelta = _sizes[(int)_size];
        RectTransform.sizeDelta = sizeDelta;
    }

    /// <summary>
    /// Alpha is updated before the base selection runs.
    /// </summary>
    public override void Select()
    {
        UpdateAlpha();
        base.Select();
    }

    public void OpenDescription()
    {
        // Opening a newly unlocked node reports it to the lore service as discovered.
        if (State.Value == LoreNodeState.NewlyUnlocked)
        {
            _loreService.DiscoverNode(Id);
        }
        NodeInfo.Show(this);
    }

    public void CloseDescription()
    {
        NodeInfo.Hide();
    }

    public override void Unselect()
    {
        UpdateAlpha();
        base.Unselect();
    }

    public override string ToString()
    {
        return "Lore node (" + Id + ")";
    }

    /// <summary>
    /// A left click opens the description only on a node that is already selected.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left && IsSelected)
        {
            OpenDescription();
        }
    }

    /// <summary>
    /// Starts from 0.9 scale if the node was active, or 0 if not, then activates it and scales to 1
    /// without regard to time scale. With _appearDuration 0.2, the tween takes 0.6 s and the real
    /// state is drawn at 0.2 s.
    /// </summary>
    public async UniTask PlayAppearAnimation()
    {
        base.transform.localScale = (base.gameObject.activeSelf ? (0.9f * Vector3.one) : Vector3.zero);
        float tweenDuration = _appearDuration * 3f;
        TweenerCore<Vector3, Vector3, VectorOptions> tween = base.transform.Activate().DOScale(Vector3.one, tweenDuration).SetEase(_appearEase)
            .SetUpdate(isIndependentUpdate: true);
        await UniTask.Delay(TimeSpan.FromSeconds(tweenDuration / 3f), ignoreTimeScale: true);
        RedrawState();
        await tween.AwaitCompletion();
    }

    /// <summary>
    /// Sets the look before the appear animation: a Hidden non-Large node is deactivated, Hidden
    /// Large and Locked are drawn in that state, and any other state is left unchanged.
    /// </summary>
    public void PrepareForAppearAnimation(LoreNodeState startState)
    {
        switch (startState)
        {
            case LoreNodeState.Hidden:
                if (!AlwaysShown)
                {
                    base.transform.Deactivate();
                    break;
                }
                RedrawState(LoreNodeState.Hidden);
                break;
            case LoreNodeState.Locked:
                RedrawState(LoreNodeState.Locked);
                break;
        }
    }

    public void EnableThisLevelHighlight(bool enable)
    {
        _currentLevelHighlight.SetActive(enable);
    }

    public void AddMyUnlock(LoreNode node)
    {
        _unlocks.Add(node);
    }

    /// <summary>
    /// A link is active only when both ends are exactly Unlocked; NewlyUnlocked counts as inactive.
    /// </summary>
    public override NodeConnection.State GetConnectionState(LoreNode to)
    {
        if (State.Value == LoreNodeState.Unlocked && to != null && to.State.Value == LoreNodeState.Unlocked)
        {
            return NodeConnection.State.Active;
        }
        return NodeConnection.State.Inactive;
    }

    /// <summary>
    /// Uses the same key that LoreNodeInfo.Show localizes.
    /// </summary>
    public string DescText()
    {
        return (_id + "_desc").Localized();
    }
}
