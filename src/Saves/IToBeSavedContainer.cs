/*
 * Maps a saved object's name to an int id, and that id to its prefab.
 */
namespace Saves
{
    public interface IToBeSavedContainer
    {
        bool TryGetId(string name, out int id);
        bool TryGetPrefab(int id, out ToBeSaved prefab);
    }
}
