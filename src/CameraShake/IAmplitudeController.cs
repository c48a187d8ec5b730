/*
 * Controls a shake amplitude: set a target, finish gradually, or finish immediately.
 */
namespace CameraShake
{
    public interface IAmplitudeController
    {
        void SetTargetAmplitude(float value);
        void Finish();
        void FinishImmediately();
    }
}
