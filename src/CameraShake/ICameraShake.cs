/*
 * A camera shake is initialized with the camera pose, then updated with delta time and pose,
 * reporting displacement and completion.
 */
using UnityEngine;

namespace CameraShake
{
    public interface ICameraShake
    {
        Displacement CurrentDisplacement { get; }
        bool IsFinished { get; }
        
        void Initialize(Vector3 cameraPosition, Quaternion cameraRotation);
        void Update(float deltaTime, Vector3 cameraPosition, Quaternion cameraRotation);
    }
}
