/*
 * Generic layer over NodeBase that binds a node to its own node type and info panel: the untyped
 * members forward to typed versions, and unselecting also hides this node's info panel.
 */
using System.Collections.Generic;

namespace UI.NodeWindows
{
    public abstract class NodeBase<TNode, TNodeInfo> : NodeBase 
        where TNode : NodeBase<TNode, TNodeInfo> 
        where TNodeInfo : NodeInfo
    {
        protected abstract TNodeInfo NodeInfo { get; }

        public sealed override void RemoveNullUnlocks()
        {
            // Pruning only happens when Unlocks is backed by a List<TNode>; any other collection
            // is left as it is.
            if (Unlocks is List<TNode> list)
            {
                list.RemoveAll(n => n == null);
            }
        }

        public abstract NodeConnection.State GetConnectionState(TNode to);

        public override NodeConnection.State GetConnectionState(NodeBase to) => GetConnectionState((TNode)to);

        public override void Unselect()
        {
            base.Unselect();
            NodeInfo.HideFor(this);
        }
    }
}
