/*
 * Skill tree window built on the generic node window. It sets up every skill node, shows the gold
 * count of the owning character and switches between the campaign and survival node roots. In
 * survival mode the owner is the survival-upgrades character, otherwise the current character, so
 * the mode must be set before Open for the right resource to be bound. Open fades the screen,
 * zooms to half, binds the coin label, notifies the nodes, refreshes stat locks and focuses the
 * first available node. It then calls base Open and refreshes the connections.
 */
using Characters;
using Controls;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using Extensions;
using Inventory;
using Lore;
using Progress;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI.NodeWindows;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Debug = UnityEngine.Debug;

namespace UI.Skills
{
    public class SkillTree : NodesWindow<SkillTree, SkillNode, SkillNodeInfo>
    {
        [Inject] private IFeedbackPanel          _feedbackPanel;
        [Inject] private IFadePanelWholeGame     _fadePanelWholeGame;
        [Inject] private Progress.IGameProfile   _gameProfile;
        [SerializeField] private float           _demoDuration = 1;
        [SerializeField] private Button          _addCoinsButton;
        [SerializeField] private TMP_Text        _resourceText;
        [SerializeField] private GameObject      _campaignSkills;
        [SerializeField] private GameObject      _survivalSkills;

        public bool      IsSurvivalMode    { get; private set; }
        public Transform SurvivalSkillsRoot => _survivalSkills != null ? _survivalSkills.transform : null;

        /// <summary>
        /// This is null when the profile or its survival upgrades are missing.
        /// </summary>
        public Character OwnerCharacter => IsSurvivalMode ? _gameProfile?.SurvivalUpgrades?.Character : Character.Current;

        /// <summary>
        /// Null when there is no owner character; in that case Open leaves the coin label unbound.
        /// </summary>
        private IGameResource Resource => OwnerCharacter?.Inventory.Get(PPRHD_ResourceType.gold_coins);

        protected override void Construct()
        {
            base.Construct();

            foreach (var node in Nodes)
            {
                // Every node shares the window's Zoom and SelectedNode properties.
                node.Setup(Zoom, SelectedNode);

                if (node.Stat != null)
                {
                    // add to demonstration
                    node.Stat.OnUnlocked.AddOnce(() => NodesToDemonstrate.Add(node));
                }


                // set parents on awake to have a proper parent state before selecting nodes
                var unlocks = node.Unlocks.Cast<SkillNode>();
                // Cast throws if an unlock is not a SkillNode.
                foreach (var unlock in unlocks)
                {
                    unlock.SetParentState(node.State);
                }
            }

            // The button adds 10 gold to the current Resource and flashes white feedback.
            _addCoinsButton.SetListener(() =>
            {
                Resource.Add(10);
                _feedbackPanel.Show(FeedbackColor.White);
            });
        }

        public void SetSurvivalMode(bool survival)
        {
            IsSurvivalMode = survival;

            if (_campaignSkills != null) _campaignSkills.SetActive(!survival);
            if (_survivalSkills != null) _survivalSkills.SetActive(survival);

            var activeRoot = survival ? _survivalSkills : _campaignSkills;
            // The active root becomes the drag bounds, and the drag position is reset to it.
            if (activeRoot != null && activeRoot.transform is RectTransform root)
            {
                _dragBounds = root;
                ResetDragPosition();
            }
        }
        
        public override SkillTree Open(params object[] args)
        {
            _fadePanelWholeGame.FadeOut(0.5f);
            SetZoom(.5f);

            // The amount is rounded for display, so 12.6 shows as 13; the subscription is kept in
            // ActiveDisposables.
            Resource?.AmountRx.Subscribe(v => _resourceText.text = Mathf.RoundToInt(v).ToString()).AddTo(ActiveDisposables);

            // call OnWindowOpened on all nodes 
            foreach (var node in Nodes)
            {
                node.OnWindowOpened();
            }

            OwnerCharacter?.UpdateStatsLocks(false);

            UpdateGamepadHint();

            // The result is not awaited, and as written it finishes synchronously.
            TryPlayDemonstration().Forget();
            
            var skillTree = base.Open(args);

            // Connection states and positions are refreshed only after base.Open returns.
            UpdateNodeConnectionsStates();
            UpdateNodeConnectionsPositions();

            return skillTree;
        }

        /// <summary>
        /// Gamepad navigation only visits nodes that are selectable (by default unlocked) and
        /// active in the hierarchy.
        /// </summary>
        protected override IEnumerable<SkillNode> GetNodesForNavigation() => Nodes.Where(node => node.IsSelectable && node.gameObject.activeInHierarchy);

        protected override async UniTask TryPlayDemonstration(Action onComplete = null)
        {
            // When no active node is in the Available state, nothing is focused but onComplete
            // still runs.
            var availableNode = FindFirstAvailableNode();
            if (availableNode)
            {
                Focus(availableNode);
            }

            onComplete?.Invoke();
        }

        private async UniTask PlayDemonstration()
        {
            if (!NodesToDemonstrate.Any()) return;

            var ignoredNodes = new List<SkillNode>();

            NodesToDemonstrate.SelectMany(GetChildrenNodes).Distinct().ForEach(c => c.alpha = 0);

            // get demo node
            var demoNode = NodesToDemonstrate.PeekFirst();
            ignoredNodes.AddRange(NodesToDemonstrate);

            // collect all tree
            var canvases = GetChildrenNodes(demoNode).Distinct().ToList();
            var first = canvases.First();
            DOGetter<float> getA = () => first.alpha;
            DOSetter<float> setA = v => canvases.ForEach(c => c.alpha = v);

            // show node
            await FocusAnimated(demoNode);

            // play demonstration animation
            await DOTween.To(getA, setA, 1, _demoDuration).SetEase(Ease.Linear).SetUpdate(true).AwaitCompletion();

            // if there's next node that should be demonstrated we do it
            if (NodesToDemonstrate.Any())
            {
                await PlayDemonstration();
            }
            else
            {
                TrySelectNode(demoNode);
            }

            IEnumerable<CanvasGroup> GetChildrenNodes(SkillNode node)
            {
                if (node == null || node.State.Value == SkillNodeState.Hidden || ignoredNodes.Contains(node)) yield break;
                yield return node.GetComponent<CanvasGroup>();

                foreach (var connection in Connections.Where(c => c.To == node))
                {
                    yield return connection.GetComponent<CanvasGroup>();
                }

                // I don't know why, but sometimes unlocks has null objects, even connections list doesn't have
                foreach (var child in node.Unlocks.Cast<SkillNode>().SelectMany(GetChildrenNodes))
                {
                    yield return child;
                }
            }
        }

        protected override bool TrySelectNode(SkillNode node)
        {
            // The base class decides whether selection succeeds; only then is the focus animation
            // started, without waiting for it.
            if (!base.TrySelectNode(node)) return false;

            FocusAnimated(node).Forget();
            return true;
        }

        protected override void UpdateGamePadInput()
        {
            // With a node selected, the Ok key starts a purchase through the info panel.
            if (GameInput.GetKeyDown(GameKey.Ok) && SelectedNode.Value)
            {
                NodeInfo.TryBuy();
            }
        }

        private void CalculateTotalCost()
        {
            var total = Nodes.Sum(n => n.UpgradeCost);
            Debug.Log($"Total skills cost: {total}");
        }

        /// <summary>
        /// Returns the first match in Nodes order, or null when none is active and Available.
        /// </summary>
        private SkillNode FindFirstAvailableNode() => Nodes.Find(n => n.gameObject.activeInHierarchy && n.State.Value == SkillNodeState.Available);
    }
}
