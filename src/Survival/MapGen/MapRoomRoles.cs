/*
 * Bit flags for room roles, so one room can combine Start, Arena and Room.
 */
using System;
using WeightedRandomization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Survival.MapGen
{
    [Flags]
    public enum MapRoomRoles {
        None = 0,
        Start = 1 << 0,
        Arena = 1 << 1,
        Room = 1 << 2,
    }
}
