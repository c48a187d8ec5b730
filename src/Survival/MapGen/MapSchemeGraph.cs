/*
 * Graph of a map scheme: nodes carry a role, a target cell, a degree and a parent, edges hold two
 * ints A and B with a loop flag, and Order is a list of ints. The lists are readonly references,
 * but their contents can still change.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace Survival.MapGen
{
    public sealed class MapSchemeNode
    {
        public MapRoomRoles Role;
        public Vector3Int Target;
        public int Degree;
        /// <summary>
        /// -1 marks a node with no parent.
        /// </summary>
        public int Parent = -1;
    }

    public sealed class MapSchemeEdge
    {
        public int A;
        public int B;
        public bool Loop;
    }

    public sealed class MapScheme
    {
        public string Name;
        public MapSchemeShape Shape;
        public readonly List<MapSchemeNode> Nodes = new();
        public readonly List<MapSchemeEdge> Edges = new();
        public readonly List<int> Order = new();
    }
}
