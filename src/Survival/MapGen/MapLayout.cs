/*
 * Holds the outcome of one map-generation run as plain fields with no logic: seed, attempts,
 * success or error, placed pieces with their connections and caps, counters and bounds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Survival.MapGen {
    public sealed class MapLayout {
        public int Seed;
        public int Attempts;
        public bool Success;
        public string Error;

        public MapScheme Scheme;

        /// <summary>
        /// Readonly fixes only the list references, so entries can still be added or cleared.
        /// </summary>
        public readonly List<MapPlacement> Placements = new List<MapPlacement>();
        public readonly List<MapConnection> Connections = new List<MapConnection>();
        public readonly List<MapDoorRef> Caps = new List<MapDoorRef>();
        /// <summary>
        /// Starts at -1, which matches no list index, until a start is set.
        /// </summary>
        public int StartPlacement = -1;

        public int LoopCount;
        public int ExtraLinkCount;
        public int SplitCount;
        public int TouchingCount;

        public int CorridorCells;
        public Vector3Int Min;
        public Vector3Int Max;
    }
}
