// Stand-in for the CameraShake library's interfaces and Degree enum. The game carries copies of these
// three types in src/CameraShake; they belong to the library (CameraShaker takes ICameraShake), so
// the stand-in declares them and the game's copies are left out of the build.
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

    public interface IAmplitudeController
    {
        void SetTargetAmplitude(float value);

        void Finish();

        void FinishImmediately();
    }

    public enum Degree
    {
        Linear,
        Quadratic,
        Cubic,
        Quadric,
    }
}
