/*
 * Runs the lore map window. On construction it binds each node to its state from the lore service
 * and records that starting state. It then catches up automatic unlocks and queues every later
 * unlock for an animated demonstration. Opening the window resets the zoom and fills in the
 * per-level counter. It focuses the last unlocked node, highlights nodes registered for the
 * current level and overrides the music; closing stops the music and fades out. A "next new"
 * control cycles through newly unlocked nodes in random order, repeating none until all have been
 * visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controls;
using Cysharp.Threading.Tasks;
using Extensions;
using Scenes;
using Loc = Localization.LocalizationService;
using TMPro;
using UI;
using UI.Base;
using UI.NodeWindows;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace Lore.UI
{
    public class LoreMap : NodesWindow<LoreMap, LoreNode, LoreNodeInfo>
    {
        [Inject] private ILoreService _loreService;
        [Inject] private ISceneManager _sceneManager;
        [Inject] private IFadePanelWholeGame _fadePanelWholeGame;
        [Inject] private IInput _input;
        [Inject] private IGameMusic _gameMusic;

        private const Music LoreMusic = Music.EP0_Prologue1_Prologue1_2Ambient;
        /// <summary>
        /// Level name mapped to the node ids registered while that level was current; filled only
        /// by RegisterNodeOnLevel.
        /// </summary>
        private readonly Dictionary<string, List<string>> _nodesOnLevel = new();
        [SerializeField, Space] private GameObject _levelInfoContainer;
        [SerializeField] private TMP_Text _levelName;
        [SerializeField] private TMP_Text _nodesCounter;
        [SerializeField] private Button _nextNewButton;
        [SerializeField] private bool _playDemonstrationAnimation = true;

        /// <summary>
        /// Each node's state as loaded at construction; the demonstration prepares nodes from these
        /// so their appearance animates from the old state.
        /// </summary>
        private readonly Dictionary<string, LoreNodeState> _startStates = new();
        /// <summary>
        /// Ids already jumped to by NextNewNode; cleared once every newly unlocked node has been
        /// visited or none remain.
        /// </summary>
        private readonly HashSet<string> _visitedNewNodes = new();

        private List<string> NodesOnLevel => GetNodesOnLevel(_sceneManager.CurrentLevel?.LevelName);
        /// <summary>
        /// Recomputed on every access from the current level's registered ids.
        /// </summary>
        private List<string> UnlockedNodesOnLevel => NodesOnLevel.Where(_loreService.IsUnlocked).ToList();

        private void TestUnlockNode(int index)
        {
            var node = Nodes[index];
            UnlockNode(node.Id);
        }

        protected override void Construct()
        {
            base.Construct();

            foreach (var lNode in Nodes)
            {
                var nodeState = _loreService.GetNodeState(lNode.Id, lNode.DefaultState);
                lNode.Setup(nodeState, Zoom, SelectedNode);

                // Snapshot taken before any unlock in this session, for TryPlayDemonstration.
                _startStates[lNode.Id] = nodeState.Value;
                // Any state change re-evaluates whether the next-new button is shown; the
                // subscription lives as long as this component.
                nodeState.Subscribe(_ => UpdateNextNewButton()).AddTo(this);
            }

            // Runs only after the loop has set up every node's state.
            CatchUpUnlocks();
            _loreService.TryGrantAllLoreReward();

            foreach (var connection in Connections)
                connection.Setup(SelectedNode);

            _loreService.OnNodeUnlocked.Subscribe(OnNodeUnlocked).AddTo(this);
        }

        private void OnNodeUnlocked(Lore.LoreNodeInfo nodeInfo)
        {
            var unlockedNode = Nodes.Find(n => n.Id == nodeInfo.Id);

            // The node is queued here and animated later by TryPlayDemonstration.
            NodesToDemonstrate.Add(unlockedNode);
            UpdateNextNewButton();
        }

        public void TryOpen()
        {
            var currentWindow = GameUI.CurrentWindow.Value;
            // From any other window the call is ignored.
            if (currentWindow is GameplayUI or PPRHD_UI_PauseGameWindow or PPRHD_MainMenu)
                Open();
        }

        public override LoreMap Open(params object[] args)
        {
            // A repeated open leaves zoom, focus and selection untouched.
            if (IsOpened)
                return this;

            SetZoom(0.5f);
            UpdateCounter();
            UpdateGamepadHint();
            UpdateNextNewButton();

            _loreService.OnLoreMapOpened?.Dispatch();

            _fadePanelWholeGame.FadeOut(0.5f);

            var lastUnlockedNode = _loreService.LastUnlockedNode();
            if (lastUnlockedNode != null)
            {
                var firstNode = Nodes.Find(n => n.Id == lastUnlockedNode.Id);
                Focus(firstNode);
                TrySelectNode(firstNode);
            }
            else
            {
                Focus(Nodes.First());
                TrySelectNode(Nodes.First());
            }

            // In the main menu all highlights are off; elsewhere a node is highlighted exactly
            // when it is registered for the current level.
            if (GameUI.CurrentWindow.Value is not PPRHD_MainMenu)
            {
                foreach (var node in Nodes)
                    if (IsThisNodeOnThisLevel(node.Id))
                        node.EnableThisLevelHighlight(true);
                    else
                        node.EnableThisLevelHighlight(false);
            }
            else
            {
                foreach (var node in Nodes)
                    node.EnableThisLevelHighlight(false);
            }

            var window = base.Open(args);
            _gameMusic.PlayOverride(LoreMusic);

            UpdateNodeConnectionsStates();

            return window;
        }

        public override void Close()
        {
            _gameMusic.StopOverride();

            // Unity's overloaded == is true for a destroyed fade panel, so in that case, or while
            // this window is being destroyed, it closes at once instead of waiting on a fade
            // callback.
            if (IsDestroying || _fadePanelWholeGame is UnityEngine.Object fadePanelObject && fadePanelObject == null)
            {
                base.Close();
                return;
            }

            // The base close is deferred to the fade's callback.
            _fadePanelWholeGame.FadeInOut(() => { base.Close(); });
        }

        private void UpdateCounter()
        {
            var levelName = _sceneManager.CurrentLevel?.LevelName;
            var hasLevelName = !levelName.IsNullOrEmpty();
            _levelInfoContainer.SetActive(hasLevelName);
            if (!hasLevelName)
                return;

            _levelName.text = Loc.Localized(levelName);

            var foundOnLevelText = Loc.Localized("found_on_level");
            // Splits the label at its first space: "found on level" becomes "found", a line break,
            // then "on level" at 75% size via TMP rich text.
            var spaceIndex = foundOnLevelText.IndexOf(" ", StringComparison.Ordinal);
            if (spaceIndex >= 0)
            {
                foundOnLevelText = $"{foundOnLevelText[..spaceIndex]}\n<size=75%>{foundOnLevelText[(spaceIndex + 1)..]}";
            }

            // For example, 3 of 7 registered nodes unlocked gives "3/7 found…".
            _nodesCounter.text = $"{UnlockedNodesOnLevel.Count}/{NodesOnLevel.Count} {foundOnLevelText}";
        }

        /// <summary>
        /// Unknown or already unlocked ids are a no-op. Otherwise the service receives the ids of
        /// this node's children, then children flagged AutoUnlock are unlocked recursively with the
        /// same delayNotification.
        /// </summary>
        public void UnlockNode(string nodeId, bool delayNotification = false)
        {
            var node = Nodes.Find(n => n.Id == nodeId);
            if (node == null)
            {
                Debug.LogWarning("lore node " + nodeId + " not found on map");
                return;
            }

            if (node.IsUnlocked)
                return;

            _loreService.UnlockNode(nodeId, node.Unlocks.Select(u => u.Id), Enumerable.Empty<string>(), delayNotification);

            // Cast requires every entry in Unlocks to be a LoreNode.
            foreach (var autoUnlock in node.Unlocks.Cast<LoreNode>().Where(u => u.AutoUnlock))
                UnlockNode(autoUnlock.Id, delayNotification);
        }

        private void CatchUpUnlocks()
        {
            // Tells the service to catch up this node with its children's ids, then descends into
            // AutoUnlock children not yet opened.
            void CatchUp(LoreNode node)
            {
                _loreService.CatchUpNode(node.Id, node.Unlocks.Select(u => u.Id));
                foreach (var autoUnlock in node.Unlocks.Cast<LoreNode>().Where(u => u.AutoUnlock && !u.IsOpened))
                    CatchUp(autoUnlock);
            }

            // The opened nodes are copied to a list first, because catching up may change node
            // states during iteration.
            foreach (var node in Nodes.Where(n => n.IsOpened).ToList())
                CatchUp(node);
        }

        public void RegisterNodeOnLevel(string nodeId)
        {
            // Empty ids are ignored, and an id is stored at most once per level.
            if (nodeId == "")
                return;

            var currentLevel = _sceneManager.CurrentLevel;

            if (!_nodesOnLevel.TryGetValue(currentLevel.LevelName, out var nodes))
            {
                nodes = new List<string>();
                _nodesOnLevel.Add(currentLevel.LevelName, nodes);
            }

            if (!nodes.Contains(nodeId))
                nodes.Add(nodeId);
        }

        protected override bool TrySelectNode(LoreNode node)
        {
            if (!base.TrySelectNode(node))
                return false;

            // Only after the base accepts the selection is the info panel hidden and a focus
            // animation started, without awaiting it.
            NodeInfo.Hide();
            FocusAnimated(node).Forget();
            return true;
        }

        public void TrySelectNodeButton(LoreNode node)
        {
            TrySelectNode(node);
        }

        protected override async UniTask TryPlayDemonstration(Action onComplete = null)
        {
            // Without the animation flag or queued nodes, it just selects the first node and
            // completes immediately.
            if (!_playDemonstrationAnimation || NodesToDemonstrate.Count == 0)
            {
                TrySelectNode(Nodes.First());
                onComplete?.Invoke();
                return;
            }

            // Input stays blocked until the whole sequence finishes.
            IgnoreInput = true;

            var demonstratedNodes = NodesToDemonstrate.Select(id => Nodes.Find(n => n.Id == id.Id)).ToArray();
            var playedNodes = new List<string>();
            // Child id mapped to the connection from a queued parent; its animation waits until
            // that child's own turn.
            var connectionToDemonstratedNodes = new Dictionary<string, NodeConnection>();
            foreach (var node in demonstratedNodes)
            {
                // All queued nodes and their children are reset to their start states and their
                // connections hidden before any animation plays.
                node.PrepareForAppearAnimation(_startStates[node.Id]);
                foreach (var unlock in node.Unlocks.Cast<LoreNode>())
                {
                    GetConnection(node, unlock).Deactivate();

                    if (!NodesToDemonstrate.Contains(unlock))
                        unlock.PrepareForAppearAnimation(_startStates[unlock.Id]);
                }
            }

            async UniTask PlayNodeUnlock(LoreNode node)
            {
                // Stops a node reached from several parents from animating twice.
                if (playedNodes.Contains(node.Id))
                    return;

                playedNodes.Add(node.Id);
                await node.PlayAppearAnimation();
            }

            foreach (var node in demonstratedNodes)
            {
                await Delay(0.1f);

                if (connectionToDemonstratedNodes.TryGetValue(node.Id, out var prevConnection))
                    prevConnection.PlayAppearAnimation().Forget();

                await FocusAnimated(node);

                await Delay(0.1f);

                await PlayNodeUnlock(node);

                if (node.IsUnlocked)
                {
                    foreach (var child in node.Unlocks.Cast<LoreNode>())
                    {
                        var connection = GetConnection(node, child);

                        // A queued child gets its connection later, when the child itself is
                        // demonstrated.
                        if (NodesToDemonstrate.Contains(child))
                        {
                            connectionToDemonstratedNodes[child.Id] = connection;
                            continue;
                        }

                        await Delay(0.1f);

                        await connection.PlayAppearAnimation();
                        await PlayNodeUnlock(child);
                    }

                    TrySelectNode(node);
                    node.OpenDescription();
                }
            }

            // The queue is emptied only after every node has played.
            NodesToDemonstrate.Clear();

            IgnoreInput = false;
            onComplete?.Invoke();
        }

        internal static async UniTask Delay(float delay = 0.1f)
        {
            // Uses real time, so a timeScale of 0 does not stall the sequence.
            await UniTask.Delay(TimeSpan.FromSeconds(delay), ignoreTimeScale: true);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (IgnoreInput)
                return;

            if (GameInput.GetKeyDown(GameKey.Ok))
            {
                // The sound plays even when nothing is selected; Ok toggles the selected node's
                // description.
                global::Sfx.UI_Select.PlayOneShot();
                if (SelectedNode.Value != null)
                {
                    var loreNode = SelectedNode.Value as LoreNode;
                    if (!loreNode.DescriptionIsShown)
                        loreNode.OpenDescription();
                    else
                        loreNode.CloseDescription();
                }
            }

            // Needs a gamepad, the right trigger and a visible next-new button.
            if (_nextNewButton.IsActive() && (_input.IsGamepad && _input.GetKeyDown(GameKey.RightTrigger)))
                NextNewNode();
        }

        public bool IsThisNodeOnThisLevel(string id)
        {
            return NodesOnLevel != null && NodesOnLevel.Contains(id);
        }

        public List<string> GetNodesOnLevel(string levelName)
        {
            // An unknown level yields an empty list; registered ids are kept only if the service
            // reports them on the map.
            return _nodesOnLevel.GetValueOrDefault(levelName, new List<string>()).Where(_loreService.IsOnMap).ToList();
        }

        public void NextNewNode()
        {
            // Example: new nodes A, B and C, with A selected and none visited, leaves B and C as
            // candidates. If B is picked, the next call offers A and C. Once all three are visited
            // the set resets.
            var newNodes = Nodes.Where(n => n.State?.Value == LoreNodeState.NewlyUnlocked).ToList();
            if (newNodes.Count == 0)
            {
                _visitedNewNodes.Clear();
                UpdateNextNewButton();
                return;
            }

            var notVisitedNewNodes = newNodes.Where(n => !_visitedNewNodes.Contains(n.Id)).ToList();
            if (notVisitedNewNodes.Count == 0)
            {
                _visitedNewNodes.Clear();
                notVisitedNewNodes = newNodes;
            }

            var currentSelected = SelectedNode.Value as LoreNode;

            var candidates = notVisitedNewNodes.Where(n => n != currentSelected).ToList();
            // The current selection is picked again only when it is the sole candidate.
            if (candidates.Count == 0)
                candidates = notVisitedNewNodes;

            var randomNode = candidates[Random.Range(0, candidates.Count)];
            _visitedNewNodes.Add(randomNode.Id);
            
            TrySelectNode(randomNode);
            UpdateNextNewButton();
        }

        private void UpdateNextNewButton()
        {
            // Shown exactly when some node's state is NewlyUnlocked; a node without State counts
            // as not new.
            _nextNewButton.gameObject.SetActive(Nodes.Any(n => n.State?.Value == LoreNodeState.NewlyUnlocked));
        }
    }
}
