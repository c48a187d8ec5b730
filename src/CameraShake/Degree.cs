/*
 * Names four polynomial degrees, ordered from Linear upward, for camera shake code.
 */
namespace CameraShake
{
    public enum Degree
    {
        Linear,
        Quadratic,
        Cubic,
        Quadric
    }
}
