/*
 * Contract for the in-game map. It opens and closes the map, manages markers keyed by target
 * object, and saves either directly or as a UniTask. It also loads from a saved game and sets up
 * floors within an area.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IMapManager
{
    void ShowMap();

    void CloseMap();

    MapMarker AddMapMarker(GameObject target, Vector3 position, MapManager.MarkerType markerType, bool keepInScreenRange = false);

    /// <summary>
    /// Removal is keyed by the target GameObject, not by the MapMarker that AddMapMarker returned.
    /// </summary>
    void RemoveMapMarker(GameObject target);

    bool HasMarkerOfType(MapManager.MarkerType markerType);

    void Save(string fileName);

    UniTask SaveTask(string fileName);

    void Load(Progress.SavedGame savedGame);

    IReadOnlyReactiveProperty<bool> IsMapOpened { get; }

    void UseNavMeshFloors(Bounds area, float baseY, float floorHeight);
}
