/*
 * Acts as the default savable that ToBeSaved adds when an object has no main savable of its own.
 * Initialize records the starting pose and active flag, and DontSave reports true while the object
 * is still close to that snapshot. Save stores the active flag, position and rotation. Load
 * restores them and lifts loot corpses and grabbables slightly above the saved position.
 */
using UnityEngine;

namespace Saves
{
    [RequireComponent(typeof(ToBeSaved))]
    public class SimpleSavable : MonoBehaviour, ISavable
    {
        [SerializeField] private float _verticalLoadOffset;

        private Vector3 _initialPosition;
        private Quaternion _initialRotation;
        private bool _wasActiveAtStart;

        public System.Type SavedDataType => typeof(Saved);

        /// <summary>
        /// Tolerances: an object moved 0.05 units and turned 0.5 degrees still counts as unchanged,
        /// but moving 0.2 units or toggling active makes it savable.
        /// </summary>
        public bool DontSave =>
            _wasActiveAtStart == gameObject.activeSelf
            && Vector3.Distance(_initialPosition, transform.position) < 0.1f
            && Quaternion.Angle(_initialRotation, transform.rotation) < 1.0f;

        /// <summary>
        /// Must run before DontSave is queried; without it the snapshot stays at zero position,
        /// default rotation and inactive.
        /// </summary>
        public void Initialize()
        {
            _initialPosition = transform.position;
            _initialRotation = transform.rotation;
            _wasActiveAtStart = gameObject.activeSelf;
        }

        public object Save()
        {
            var q = transform.rotation;
            // Rotation is stored as the raw quaternion components in a Vector4, which
            // ToBeSaved.TryDecodeOrientation later recognises because its length is close to 1.
            return new Saved
            {
                IsActive = gameObject.activeSelf,
                Position = transform.position,
                Rotation = new Vector4(q.x, q.y, q.z, q.w),
            };
        }

        public void Load(object data)
        {
            var castedData = (Saved) data;
            // Activation is applied before the transform, so an object saved as inactive is still
            // moved into place.
            gameObject.SetActive(castedData.IsActive);
            transform.position = castedData.Position + GetSpawnLoadOffset();
            var r = castedData.Rotation;
            transform.rotation = new Quaternion(r.x, r.y, r.z, r.w);
        }

        private Vector3 GetSpawnLoadOffset()
        {
            // Either component triggers the lift; the out variables are only used for the type
            // test.
            if (TryGetComponent<PPRHD_LootDropper_Corpse>(out var lootDropper)
                || TryGetComponent<PPRHD_Grabbable>(out var grabbable))
            {
                return new Vector3(0, 0.5f, 0);
            }

            return Vector3.zero;
        }

        public class Saved
        {
            public bool IsActive;
            public Vector3 Position;
            public Vector4 Rotation;
        }
    }
}
