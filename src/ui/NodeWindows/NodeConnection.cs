/*
 * Draws a line image between two nodes and colours it by the state that From reports for To. Link
 * sets both ends, then UpdatePosition places, rotates and stretches the rect so it runs from the
 * edge of From to the edge of To. UpdateState then shows the line only when both nodes are active
 * and, in play mode, From is unlocked. The component runs in edit mode too, so the editor
 * refreshes lines and changes are flagged with TrySetDirty. PlayAppearAnimation grows the line
 * from zero width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace UI.NodeWindows
{
    [ExecuteInEditMode]
    public class NodeConnection : BaseBehaviour
    {
        public NodeBase                 From;
        public NodeBase                 To;
        [SerializeField] private float  _appearDuration = .2f;
        [SerializeField] private Ease   _appearEase     = Ease.OutCubic;
        [SerializeField] private Image  _image;
        /// <summary>
        /// Looked up by state with FirstOrDefault, so if two entries share a state only the first
        /// one counts.
        /// </summary>
        [SerializeField] private List<ConnectionColor> _colors;

        [NonSerialized] private State _preview;

        public enum State
        {
            None,
            Active,
            Inactive,
            Bought
        }

        [Serializable]
        public class ConnectionColor
        {
            public State State = State.Active;
            public Color Color = Color.white;
        }

        private RectTransform    _rectTransform;
        /// <summary>
        /// These remember the node pivots from the last update, so TrySetDirty is only called when
        /// a node actually moved; both are null until the first UpdatePosition.
        /// </summary>
        private Vector3?         _previousPositionFrom;
        private Vector3?         _previousPositionTo;

        public void Setup(ReactiveProperty<NodeBase> selectedNode)
        {
            // The handler is attached only when a CanvasGroup exists, and it sets alpha to 1 on
            // every selection change.
            if (TryGetComponent(out CanvasGroup canvasGroup))
            {
                selectedNode.Subscribe(node =>
                {
                    canvasGroup.alpha = node == null ? 1f : 1f;
                }).AddTo(this);
            }
        }

        public void Link(NodeBase from, NodeBase to)
        {
            From = from;
            To   = to;
            // Position must be set before state, because UpdateState may deactivate this
            // GameObject.
            UpdatePosition();
            UpdateState();
        }

        public void UpdatePosition()
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            // localPosition is relative to the parent, so the world edge points are converted into
            // the parent's space.
            var parentRect = _rectTransform.parent;

            Vector3 pivotTo = To.transform.position;
            Vector3 pivotFrom = From.transform.position;

            var (worldStart, worldEnd) = GetWorldEdges();
            Vector3 localStart = parentRect != null ? parentRect.InverseTransformPoint(worldStart) : worldStart;
            Vector3 localEnd   = parentRect != null ? parentRect.InverseTransformPoint(worldEnd)   : worldEnd;

            Vector3 toEnd   = localEnd - localStart;
            Vector3 toNode  = parentRect != null
                ? parentRect.InverseTransformPoint(pivotTo) - parentRect.InverseTransformPoint(pivotFrom)
                : pivotTo - pivotFrom;

            // When the nodes overlap, the edge vector points against the centre vector and the
            // width becomes 0. Example at scale 1 with radii 30: centres 100 apart give start 30
            // and end 70, so the length is 40; centres 50 apart give start 30 and end 20, the dot
            // product is negative and the length is 0.
            float length  = Vector3.Dot(toEnd, toNode) > 0 ? toEnd.magnitude : 0;
            // The angle comes from the centre line, so a To node directly above From gives 90
            // degrees.
            float zAngle  = Mathf.Atan2(toNode.y, toNode.x) * Mathf.Rad2Deg;

            _rectTransform.localPosition = localStart;
            _rectTransform.localRotation = Quaternion.Euler(0, 0, zAngle);
            _rectTransform.sizeDelta     = new Vector2(length, _rectTransform.sizeDelta.y);

            // The first call only records the pivots, so it never marks the object dirty.
            if (_previousPositionFrom == null) _previousPositionFrom = pivotFrom;
            if (_previousPositionTo   == null) _previousPositionTo   = pivotTo;
            if (_previousPositionFrom != pivotFrom || _previousPositionTo != pivotTo)
            {
                _previousPositionFrom = pivotFrom;
                _previousPositionTo   = pivotTo;
                this.TrySetDirty();
            }
        }

        private (Vector3 worldStart, Vector3 worldEnd) GetWorldEdges()
        {
            Vector3 pivotTo   = To.transform.position;
            Vector3 pivotFrom = From.transform.position;
            // Unity's normalized returns zero for coincident centres, and then both edges fall on
            // the centres.
            Vector3 direction = (pivotTo - pivotFrom).normalized;

            // Only the x component of lossyScale is used to turn each radius into world distance.
            Vector3 worldStart = pivotFrom + direction * (From.Radius * From.RectTransform.lossyScale.x);
            Vector3 worldEnd   = pivotTo   - direction * (To.Radius   * To.RectTransform.lossyScale.x);

            return (worldStart, worldEnd);
        }
        
        private void LogGeometry()
        {
            var parent = _rectTransform != null ? _rectTransform.parent : transform.parent;
            var self   = _rectTransform != null ? _rectTransform        : GetComponent<RectTransform>();

            float worldDist = (To.transform.position - From.transform.position).magnitude;
            float parentScale = parent != null ? parent.lossyScale.x : 1f;
            float selfScale   = self.lossyScale.x;
            float fromRadiusUnscaled = From.Radius;
            float toRadiusUnscaled   = To.Radius;
            float sizeDeltaX         = self.sizeDelta.x;

            Debug.Log($"[{name}] worldDist={worldDist:F2} " +
                      $"parentLossy={parentScale:F3} ownLossy={selfScale:F3} " +
                      $"fromRadius={fromRadiusUnscaled:F2} (lossy {From.RectTransform.lossyScale.x:F3}) " +
                      $"toRadius={toRadiusUnscaled:F2} (lossy {To.RectTransform.lossyScale.x:F3}) " +
                      $"sizeDelta={sizeDeltaX:F2}", this);
        }

        public void UpdateState()
        {
            // Outside play mode the unlock check is skipped, so the editor shows every line
            // between active nodes.
            bool isActive = From.gameObject.activeInHierarchy
                            && To.gameObject.activeInHierarchy
                            && (From.IsUnlocked || !Application.isPlaying);

            // helps with undo/redo
            bool activeStateChanged = gameObject.activeSelf != isActive;
            // This toggles the connection's own GameObject, which hides the line image together
            // with it.
            gameObject.SetActive(isActive);

            UpdateConnectionColorState();
        
            if (activeStateChanged) this.TrySetDirty();
        }

        private void UpdateConnectionColorState()
        {
            // The state is only looked up when both ends are set.
            if (From == null || To == null) return;

            var state = From.GetConnectionState(To);
            ApplyColor(state);
        }

        private void ApplyColor(State state)
        {
            // If no colour is configured for the state, an error is logged and the image keeps its
            // current colour.
            var fromConnection = _colors.FirstOrDefault(color => color.State == state);
            if (fromConnection == null)
            {
                Debug.LogError($"There is no color for state {state}, using default color");
                return;
            }
            
            // to prevent marking dirty
            if (fromConnection.Color != _image.color)
            {
                _image.color = fromConnection.Color;
                _image.TrySetDirty();
            }
        }

        private void Preview()
        {
            var fromConnection = _colors.FirstOrDefault(color => color.State == _preview);
            if (fromConnection == null)
            {
                Debug.LogError($"There is no color for state {_preview}");
            }
            // to prevent marking dirty
            else if (fromConnection.Color != _image.color)
            {
                _image.color = fromConnection.Color;
                _image.TrySetDirty();
            }

            _preview = State.None;
            this.TrySetDirty();
        }

        public async UniTask PlayAppearAnimation()
        {
            // The width is collapsed to 0 and then scaled to full over three times
            // _appearDuration, which is 0.6 s at the default 0.2. SetUpdate(true) makes DOTween
            // ignore Time.timeScale, so the animation still plays while the game is paused.
            transform.localScale = Vector3.one.WithX(0);
            await transform.Activate().DOScale(Vector3.one, _appearDuration * 3).SetEase(_appearEase).SetUpdate(true).AwaitCompletion();
        }
    }
}
