/*
 * Base behaviour for one selectable node in a node window: it exposes the node's id, unlock state
 * and unlocked children, and it manages the name label and the selection frame. Setup must run
 * first. It finds the parent window, caches components and subscribes to the shared selected-node
 * property and to language changes, so the name is refreshed when the language changes. Select and
 * Unselect toggle the frame and the IsSelected flag.
 */
using Extensions;
using Localization;
using Options;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UniRx;

namespace UI.NodeWindows
{
    public abstract class NodeBase : BaseBehaviour
    {
        public abstract string                  Id          { get; }
        public abstract bool                    IsUnlocked  { get; }
        public abstract IEnumerable<NodeBase>    Unlocks    { get; }

        [SerializeField] protected TMP_Text _nodeName;
        [SerializeField] private GameObject _selectionFrame;
        protected         bool              IsSelected;
        protected INodesWindow NodesWindow { get; private set; }

        [NonSerialized] private RectTransform _rectTransform;
        /// <summary>
        /// The component is fetched on first access, so this works even before Setup has cached it.
        /// </summary>
        public RectTransform RectTransform => _rectTransform ?? (_rectTransform = this.GetComponent<RectTransform>());

        /// <summary>
        /// Half the rect width in local units; NodeConnection multiplies it by lossyScale.x so each
        /// line ends on the node's edge and not at its centre.
        /// </summary>
        public float        Radius => RectTransform.sizeDelta.x / 2;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Null until Setup caches it.
        /// </summary>
        public  CanvasGroup CanvasGroup => _canvasGroup;

        public abstract void RemoveNullUnlocks();

        public abstract NodeConnection.State GetConnectionState(NodeBase to);

        public virtual bool      IsSelectable  => IsUnlocked;
        public virtual string    LocalizedName => Localization.LocalizationService.Localized(Id);


        protected virtual void OnValidate() { }

        public virtual void Setup(IReadOnlyReactiveProperty<float> zoom, IReadOnlyReactiveProperty<NodeBase> selectedNode)
        {
            NodesWindow = GetComponentInParent<INodesWindow>(true);
            
            this.Cache(out _rectTransform);
            this.Cache(out _canvasGroup);

            // AddTo(this) ties the subscription to this GameObject's lifetime.
            selectedNode.Subscribe(HandleSelectedNode).AddTo(this);

            if (_selectionFrame) _selectionFrame.Deactivate();

            // If no options instance or language property exists, the name is applied only once,
            // by the next line.
            GameOptions.Instance?.Language?.Subscribe(_ => { ApplyName(); }).AddTo(this);
            ApplyName();
        }
        
        protected virtual void ApplyName()
        {
            if (!_nodeName) return;

            var oldName = _nodeName.text;
            _nodeName.text = LocalizedName;
            // The label is hidden when the localized name is empty.
            _nodeName.SetActive(!_nodeName.text.IsNullOrEmpty());

            // TrySetDirty is called only when the text really changed.
            if (oldName != _nodeName.text) _nodeName.TrySetDirty();
        }

        public virtual void Select()
        {
            // to show selected skill on top
            this.transform.SetAsLastSibling();
            
            if (_selectionFrame) _selectionFrame.Activate();

            IsSelected = true;
        }

        public virtual void Unselect()
        {
            if (_selectionFrame) _selectionFrame.Deactivate();
            IsSelected = false;
        }

        protected virtual void HandleSelectedNode(NodeBase node) { }
    }
}
