/*
 * Exposes a float weight for weighted random selection among items.
 */
namespace Extensions
{
    public interface IRandomizedByWeight
    {
        float RandomWeight { get; }
    }
}
