/*
 * Test savable that stores its transform position and Euler angles and writes both back on load.
 * DontSave is always false, so the owning ToBeSaved never skips it as unchanged.
 */
using UnityEngine;

namespace Saves.Tests
{
    [RequireComponent(typeof(ToBeSaved))]
    public class SaveTargetTest : MonoBehaviour, ISavable
    {
        public System.Type SavedDataType => typeof(Saved);

        public bool DontSave => false;

        public object Save()
        {
            var t = transform;
            return new Saved
            {
                Position = t.position,
                Rotation = t.eulerAngles,
            };
        }

        public void Load(object data)
        {
            var castedData = (Saved) data;
            transform.position = castedData.Position;
            transform.eulerAngles = castedData.Rotation;
        }

        /// <summary>
        /// Private nested type; ToBeSaved reaches it only through SavedDataType when it
        /// deserializes.
        /// </summary>
        class Saved
        {
            public Vector3 Position;
            public Vector3 Rotation;
        }
    }
}
