/*
 * Shows a details panel for one node by activating its game object and remembering that node, and
 * hides it on request, either unconditionally or only for that node.
 */
namespace UI.NodeWindows
{
    using UnityEngine;

    public class NodeInfo : BaseBehaviour
    {
        public bool IsShown => gameObject.activeSelf;

        protected NodeBase CurrentNode { get; set; }

        protected void Show(NodeBase currentNode)
        {
            CurrentNode = currentNode;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Does nothing unless the panel currently shows this node, so closing a stale node never
        /// hides another node's details.
        /// </summary>
        public virtual void HideFor(NodeBase node)
        {
            if (CurrentNode == node)
            {
                Hide();
            }
        }
        
        public virtual void Hide()
        {
            gameObject.SetActive(false);
            CurrentNode = null;
        }
    }
}
