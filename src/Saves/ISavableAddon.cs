namespace Saves
{
    /// <summary>
    /// Marker beside ISavable for savables that come with another savable on the same object.
    /// </summary>
    public interface ISavableAddon
    {
    }
}
