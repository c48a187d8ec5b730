/*
 * ScriptableObject config for one pencil drawing, holding its slot, ink, blood and health costs,
 * UI sprite and the prefabs it spawns. It is exposed through IConfig, with its type and localized
 * texts taken from the drawing mode.
 */
using Assets.Scripts.Utils;
using Configs;
using Localization;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_Pencil_Drawing_", menuName = "DALDELOR/PPRHD_Pencil_Drawing", order = 1)]
public class PPRHD_Pencil_Drawing : ScriptableObject, IConfig
{
    public Sprite Sprite;

    public int slotNumber;

    public int ink_cost;
    public int blood_cost;
    public int health_cost;

    public string DrawingName = "DRAWING";
    public Sprite UIImage;

    public PPRHD_Pencil_mode myDrawingMode;
    public float timeToSpawn = 1f;
    public List<GameObject> GameObjectsToSpawn;
    public GameObject DrawingSpawner;

    private Controls.GameKey? _gameKey;

    protected virtual bool ShowObjectsToSpawn => true;

    /// <summary>
    /// Parses the mode's enum name as a GameKey and caches the result. A name with no matching key
    /// yields the default key, and that value is cached as well.
    /// </summary>
    public Controls.GameKey HotKey => _gameKey ??=
        System.Enum.TryParse<Controls.GameKey>(myDrawingMode.ToString(), out var key)
            ? key : default;

    /// <summary>
    /// Subclasses override this to pick from other lists.
    /// </summary>
    public virtual GameObject GetNextObjectToSpawn()
    {
        return GameObjectsToSpawn.NextItem();
    }

    

    #region IConfig

    public object Type => myDrawingMode;
    Sprite IConfig.Sprite => Sprite;
    
    public string Localized => myDrawingMode.Localized();
    
    public string LocalizedDescription => myDrawingMode.LocalizedDescription();

    public bool IsEnabled => true;


    #endregion
}
