using System;
using System.Collections.Generic;

namespace GarleRix.Scripting
{
    /// <summary>
    /// A link from a node's output port to another node's input port, by node id and port name.
    /// </summary>
    [Serializable]
    public sealed class SLink
    {
        public string From;
        public string Output;
        public string To;
        public string Input;
    }

    /// <summary>
    /// The value typed into an input that no link feeds.
    /// </summary>
    public sealed class SLiteral
    {
        public string Node;
        public string Input;
        public SValue Value;
    }

    /// <summary>
    /// A level script's nodes, the links between their ports and the values typed into inputs.
    /// </summary>
    [Serializable]
    public sealed class SGraph
    {
        public List<SNode> Nodes = new List<SNode>();
        public List<SLink> Links = new List<SLink>();
        [NonSerialized] public List<SLiteral> Literals = new List<SLiteral>();

        public T Add<T>(T node) where T : SNode
        {
            Nodes.Add(node);
            return node;
        }

        public void Connect(SNode from, string output, SNode to, string input)
        {
            Links.Add(new SLink { From = from.Id, Output = output, To = to.Id, Input = input });
        }

        public void Set(SNode node, string input, SValue value)
        {
            Literals.RemoveAll(l => l.Node == node.Id && l.Input == input);
            Literals.Add(new SLiteral { Node = node.Id, Input = input, Value = value });
        }
    }
}
