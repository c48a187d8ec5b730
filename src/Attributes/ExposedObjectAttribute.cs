/*
 * Marker Unity PropertyAttribute with no fields, constructor or behaviour of its own.
 */
namespace Attributes
{
    public class ExposedObjectAttribute : UnityEngine.PropertyAttribute
    {
    }
}
