/*
 * Spins this object around Z by _speed degrees per unscaled second.
 */
using UnityEngine;

namespace UI
{
    public class UISpin : MonoBehaviour
    {
        [SerializeField] private float _speed = -90f;

        private void Update() => transform.Rotate(0f, 0f, _speed * Time.unscaledDeltaTime);
    }
}
