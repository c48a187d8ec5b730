/*
 * Flight test modes: horizontal, two vertical variants, or both together.
 */
namespace Blobcreate.ProjectileToolkit
{
    public enum FlightTestMode
    {
        Horizontal,
        VerticalB,
        VerticalA,
        Both
    }
}
