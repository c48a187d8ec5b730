/*
 * Data types for survival map generation: door-to-door connections tagged as tree, loop or
 * touching, placements of a piece with rotation, integer offset and node index, piece kinds,
 * scheme shapes and piece upgrades.
 */
using System;
using WeightedRandomization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Survival.MapGen
{
    [Serializable]
    public struct MapConnection
    {
        public MapDoorRef A;
        public MapDoorRef B;
        public MapConnectionKind Kind;
    }

    public enum MapConnectionKind
    {
        Tree,
        Loop,
        Touching,
    }

    public enum MapPieceKind
    {
        Room,
        Corridor,
        Cap,
        Passage,
        Joint,
    }

    [Serializable]
    public struct MapPlacement
    {
        public int Piece;
        public int Rotation;
        public Vector3Int Offset;
        public int Node;
    }

    public enum MapSchemeShape
    {
        Ring,
        FigureEight,
    }

    public enum SurvivalPieceUpgrade
    {
        Barrels,
        Sharpers,
    }
}
