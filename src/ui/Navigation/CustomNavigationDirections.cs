/*
 * Holds per-direction override targets set in the inspector; TryGetCustomTarget returns false for
 * an unset slot or an unknown direction.
 */
using UnityEngine;

namespace UI.Navigation
{
    public class CustomNavigationDirections : MonoBehaviour
    {
        public GameObject Left;
        public GameObject Right;
        public GameObject Up;
        public GameObject Down;

        public bool TryGetCustomTarget(Direction direction, out GameObject target)
        {
            target = direction switch
            {
                Direction.Left => Left,
                Direction.Right => Right,
                Direction.Up => Up,
                Direction.Down => Down,
                _ => null,
            };
	        return target != null;
        }
    }
}
