/*
 * Serializable pair of a placement number and a door number, both set together by the constructor.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace Survival.MapGen
{
    [System.Serializable]
    public struct MapDoorRef
    {
        public int Placement;
        public int Door;

        public MapDoorRef(int placement, int door)
        {
            Placement = placement;
            Door = door;
        }
    }
}
