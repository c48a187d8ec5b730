/*
 * Drives a window of selectable nodes joined by connection lines, taking input from pointer events
 * and from a gamepad or keyboard navigation stick. Construct gathers the child nodes, connections,
 * info panel and hints panel; RebuildNodeConnections then makes the connection objects match each
 * node's Unlocks list, creating and destroying objects as needed. Pointer moves update
 * OverlappedNode, and clicks and navigation go through TrySelectNode, which always clears the
 * previous selection first, so at most one node is selected in SelectedNode. Subclasses extend
 * hint display, gamepad input, node filtering and demonstration playback through the virtual
 * hooks.
 */
namespace UI.NodeWindows
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Controls;
    using Cysharp.Threading.Tasks;
    using Extensions;
    using UniRx;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class NodesWindow<TWindow, TNode, TNodeInfo> : DraggableContentWindow<TWindow>, INodesWindow  
        where TWindow : BaseWindow<TWindow>
        where TNode : NodeBase
        where TNodeInfo : NodeInfo
    {
        /// <summary>
        /// Minimum stick magnitude, from 0 to 1, for navigation to count; with 0.4, an input of
        /// length 0.3 is ignored.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _navigationDeadZone = 0.4f;
        
        [SerializeField]
        protected RectTransform _connectionsContainer;
        
        [SerializeField]
        protected NodeConnection _connectionPrefab;
        
        protected readonly ReactiveProperty<NodeBase> OverlappedNode = new();
        protected readonly ReactiveProperty<NodeBase> SelectedNode = new();
        protected readonly List<TNode> NodesToDemonstrate = new();
        
        /// <summary>
        /// Latch that allows one navigation step per stick push; it is cleared only when navigation
        /// input becomes null, or when the window is disabled.
        /// </summary>
        private bool _waitNavigationRelease;
        
        public TNodeInfo NodeInfo { get; private set; }
        
        protected List<TNode> Nodes { get; private set; }
        
        protected List<NodeConnection> Connections { get; private set; }

        protected GamepadHintsPanel GamepadHintsPanel { get; private set; }

        protected enum Sfx
        {
            NodeSelect,
            NodeUnselect,
            NodeOverlap
        }
        
        protected override void Construct()
        {
            base.Construct();
            
            NodeInfo = GetComponentInChildren<TNodeInfo>(true);
            // Hidden at construction so the panel never shows stale data before a node has been
            // chosen.
            NodeInfo.Hide();
            
            Nodes = GetComponentsInChildren<TNode>(true).ToList();
            Connections = GetComponentsInChildren<NodeConnection>(true).ToList();
            
            GamepadHintsPanel = GetComponentInChildren<GamepadHintsPanel>(true);

            // Skipping the current value means the hint refreshes only on later zoom changes, not
            // once immediately on subscribe.
            Zoom
                .SkipLatestValueOnSubscribe()
                .Subscribe(_ => UpdateGamepadHint())
                .AddTo(this);
        }
        
        /// <summary>
        /// Re-reads the child nodes and connections so edits to the hierarchy are picked up, then
        /// reuses the connection whose From and To match each unlock pair, or copies the prefab
        /// into the connections container for a new pair. Each connection used in the pass is
        /// tracked so that leftovers can be destroyed afterwards.
        /// </summary>
        protected void RebuildNodeConnections()
        {
            Nodes = GetComponentsInChildren<TNode>(true).ToList();
            Connections = GetComponentsInChildren<NodeConnection>(true).ToList();
            
            var activeConnections = new HashSet<NodeConnection>();
            
            foreach (var node in Nodes)
            {
                // Null unlock entries are removed first so no connection is linked to a missing
                // node.
                node.RemoveNullUnlocks();
                
                if (!node.Unlocks.Any())
                {
                    continue;
                }

                foreach (var unlockedNode in node.Unlocks)
                {
                    // The chained AddTo calls record a new copy in Connections and every used
                    // connection in activeConnections; the final loop depends on that set.
                    var connection = (Connections.Find(c => c.From == node && c.To == unlockedNode) ??
                        _connectionPrefab
                            .Copy(_connectionsContainer)
                            .AddTo(Connections))
                            .AddTo(activeConnections);
                    
                    connection.Activate();
                    connection.Link(node, unlockedNode);
                }
            }
            
            // Iterates backwards so RemoveAt does not shift entries still to be checked;
            // DestroyImmediate is used because this also runs when the application is not playing.
            for (var i = Connections.Count - 1; i >= 0; i--)
            {
                if (!activeConnections.Contains(Connections[i]))
                {
                    DestroyImmediate(Connections[i].gameObject);
                    Connections.RemoveAt(i);
                }
            }
            
            UpdateNodeConnectionsStates();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Outside play mode the connections are rebuilt every frame, so edits to Unlocks show
            // in the lines straight away.
            if (!Application.isPlaying)
            {
                RebuildNodeConnections();
            }
        }

        protected override void OnUpdate()
        {
            if (IgnoreInput)
            {
                return;
            }
            base.OnUpdate();
            
            UpdateNodesNavigation();
            UpdateGamePadInput();
        }
        
        /// <summary>
        /// With no selection, the first push selects the node closest to the window centre; later
        /// pushes move to the nearest node in the pushed direction, and nothing changes when no
        /// node lies that way.
        /// </summary>
        private void UpdateNodesNavigation()
        {
            var navigationDirection = GetNodesNavigationDirection();
            
            if (navigationDirection == null)
            {
                return;
            }
            
            Debug.Log($"Navigation direction: {navigationDirection}");
            
            if (SelectedNode.Value == null)
            {
                SelectNodeClosestToWindowCenter();
                return;
            }
            
            var selectedNode = FindNodeByNavigationDirection(SelectedNode.Value, navigationDirection.Value);
            if (selectedNode != null)
            {
                TrySelectNode(selectedNode);
            }
        }
        
        protected virtual void UpdateGamepadHint()
        {
        }

        /// <summary>
        /// Offers zoom in only below MaxZoom and zoom out only above MinZoom, so at either limit
        /// the hint for the blocked direction is left out.
        /// </summary>
        protected virtual IEnumerable<(GameKey key, string text)> GetGamepadKeysHints()
        {
            if (Zoom.Value < MaxZoom)
            {
                yield return (GameKey.ZoomIn, "zoom_in");
            }
            if (Zoom.Value > MinZoom)
            {
                yield return (GameKey.ZoomOut, "zoom_out");
            }
        }

        protected virtual IEnumerable<TNode> GetNodesForNavigation()
        {
            return Nodes.Where(node => node.IsSelectable);
        }
        
        /// <summary>
        /// Measures distance from the window's own transform position; with no selectable nodes
        /// FirstOrDefault yields null and TrySelectNode returns false.
        /// </summary>
        private void SelectNodeClosestToWindowCenter()
        {
            var nodeClosestToCenter = GetNodesForNavigation()
                .OrderBy(n => Vector3.Distance(n.transform.position, transform.position))
                .FirstOrDefault();

            TrySelectNode(nodeClosestToCenter);
        }
        
        /// <summary>
        /// Returns the input vector only on the first frame it passes the dead zone; the stick must
        /// return to no input before another step is reported.
        /// </summary>
        private Vector3? GetNodesNavigationDirection()
        {
            var inputVector = GameInput.GetNavigationInput();
            
            if (inputVector == null)
            {
                if (_waitNavigationRelease)
                {
                    _waitNavigationRelease = false;
                }
                return null;
            }
            
            if (_waitNavigationRelease)
            {
                return null;
            }
            
            if (inputVector.Value.magnitude < _navigationDeadZone)
            {
                return null;
            }
            
            _waitNavigationRelease = true;
            return inputVector;
        }

        /// <summary>
        /// Keeps nodes within 45 degrees of the pushed direction, compared in 2D, and picks the
        /// nearest by squared distance. Pushing (1, 0), a node at offset (1, 1) sits at 45 degrees
        /// and qualifies, one at (1, 2) is about 63 degrees and is skipped.
        /// </summary>
        private TNode FindNodeByNavigationDirection(NodeBase currentNode, Vector3 navigationDirection)
        {
            var currentPosition = currentNode.transform.position;

            var nodesDirectionData = GetNodesForNavigation()
                .Where(node => node != currentNode)
                .Select(node => new
                {
                    Node = node,
                    Direction = node.transform.position - currentPosition
                })
                .Where(data => Vector2.Angle(navigationDirection, data.Direction) <= 45f)
                .ToList();

            if (nodesDirectionData.Count == 0)
            {
                return null;
            }

            return nodesDirectionData
                .OrderBy(data => data.Direction.sqrMagnitude)
                .First()
                .Node;
        }

        protected virtual void UpdateGamePadInput()
        {
        }

        /// <summary>
        /// Default waits one frame and then invokes the callback, so callers always get their
        /// completion continuation.
        /// </summary>
        protected virtual async UniTask TryPlayDemonstration(Action onComplete = null)
        {
            await UniTask.Yield();
            onComplete?.Invoke();
        }
        
        public void UpdateNodeConnectionsStates()
        {
            foreach (var connection in Connections)
            {
                connection.UpdateState();
            }
        }

        /// <summary>
        /// Connections is null until Construct runs, so early calls return at once.
        /// </summary>
        public void UpdateNodeConnectionsPositions()
        {
            if (Connections == null)
            {
                return;
            }
            // Forces canvas layout first so the node positions read by each connection are current
            // for this frame.
            Canvas.ForceUpdateCanvases();
            foreach (var connection in Connections)
            {
                if (connection == null || connection.From == null || connection.To == null)
                {
                    continue;
                }
                connection.UpdatePosition();
            }
        }

        protected NodeConnection GetConnection(NodeBase from, NodeBase to)
        {
            return Connections.Find(c => c.From == from && c.To == to);
        }

        /// <summary>
        /// Pressing empty space clears the selection at once; presses on a node are left for
        /// OnPointerClick to handle.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (IgnoreEvent(eventData) || TryGetOverlappedNode(eventData, out _))
            {
                return;
            }
            UnselectNode();
        }

        /// <summary>
        /// Clicks ending a drag are ignored. Clicking a node other than the selected one selects
        /// it, while clicking the selected node again, or empty space, unselects it, so repeated
        /// clicks toggle a node.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (IgnoreEvent(eventData) || WasDragging)
            {
                return;
            }

            if (TryGetOverlappedNode(eventData, out var overlappedNode) && SelectedNode.Value != overlappedNode)
            {
                TrySelectNode(overlappedNode);
                return;
            }
            
            UnselectNode();
        }

        /// <summary>
        /// The old selection is cleared before validation, so a null or unselectable node still
        /// leaves nothing selected.
        /// </summary>
        protected virtual bool TrySelectNode(TNode node)
        {
            UnselectNode();
            
            if (node == null || !node.IsSelectable)
            {
                return false;
            }
            
            SelectedNode.Value = node;
            node.Select();

            PlaySfx(Sfx.NodeSelect);
            
            return true;
        }

        public override void OnPointerMove(PointerEventData eventData)
        {
            if (IgnoreEvent(eventData))
            {
                return;
            }
            
            // The overlap sound request is made on every pointer move over a node, not only when
            // the hovered node changes.
            if (TryGetOverlappedNode(eventData, out var node))
            {
                OverlappedNode.Value = node;
                PlaySfx(Sfx.NodeOverlap);
                return;
            }

            OverlappedNode.Value = null;
        }
                
        private bool TryGetOverlappedNode(PointerEventData eventData, out TNode node)
        {
            return TryGetOverlapped(eventData, out node);
        }
        
        /// <summary>
        /// Uses the object under the pointer or, failing that, its nearest parent with the
        /// component, so hits on a node's child graphics still resolve to the node.
        /// </summary>
        private bool TryGetOverlapped<T>(PointerEventData eventData, out T component) where T : Component
        {
            var overlappedObject = eventData.pointerCurrentRaycast.gameObject;
            if (overlappedObject == null)
            {
                component = null;
            }
            else if (!overlappedObject.TryGetComponent<T>(out component))
            {
                component = overlappedObject.GetComponentInParent<T>();
            }

            return component != null;
        }

        private void UnselectNode()
        {
            SelectedNode.Value?.Unselect();
            SelectedNode.Value = null;
        }
        
        protected void PlaySfx(Sfx sfx)
        {
            // Select and unselect both map to the same scroll sound; overlap and any other value
            // map to None, so nothing plays for them.
            var sound = sfx switch
            {
                Sfx.NodeSelect => global::Sfx.UI_Scroll,
                Sfx.NodeUnselect => global::Sfx.UI_Scroll,
                _ => global::Sfx.None
            };
            
            if (sound != global::Sfx.None)
            {
                GameSounds.Instance.PlayOneShot(sound, default);
            }
        }

        /// <summary>
        /// Resets the navigation latch and the selection so the window starts with no selected node
        /// when it is enabled again.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            _waitNavigationRelease = false;
            UnselectNode();
        }
    }
}
