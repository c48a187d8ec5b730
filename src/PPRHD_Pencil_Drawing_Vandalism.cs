/*
 * Extends the pencil drawing so it can spawn decals built from image files in the storage
 * service's decals folder, either alongside or instead of its fixed prefabs. RefreshDrawings scans
 * the folder and reuses cached decals whose file write time has not changed. For each new image it
 * loads a texture and a material copy, creates a template object, and rebuilds the _generated
 * list. GetNextObjectToSpawn then picks from that list, in order or at random, and falls back to
 * GameObjectsToSpawn when player decals are off or the list is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Utils;
using Extensions;
using Storage;
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_Pencil_Drawing_Players", menuName = "DALDELOR/PPRHD_Pencil_Drawing_Players", order = 1)]
public class PPRHD_Pencil_Drawing_Vandalism : PPRHD_Pencil_Drawing
{
    [SerializeField]
    private bool _randomOrder;

    [SerializeField]
    private bool _includeNonPlayerDecals = true;

    [SerializeField]
    private bool _includePlayersDecals;

    [SerializeField]
    private Material _material;

    [SerializeField]
    private GameObject _prefab;

    [SerializeField]
    private Texture2D _defaultVandalismDecal;

    private static readonly HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg"
    };

    /// <summary>
    /// Keyed by full file path. Unreadable images stay here with IsValid false, so they are not
    /// loaded again until their write time changes.
    /// </summary>
    private readonly Dictionary<string, PlayerDecal> _playerDecals = new Dictionary<string, PlayerDecal>();
    private readonly List<GameObject> _generated = new List<GameObject>();

    /// <summary>
    /// Reset to -1 on refresh so that the first in-order pick is index 0.
    /// </summary>
    private int _lastUsedDecalIndex;

    private class PlayerDecal
    {
        public string Name;
        public DateTime WriteTime;
        public bool IsValid;
        public Texture2D Texture;
        public Material Material;
        public GameObject Template;
    }

    public void RefreshDrawings(IStorageService storageService, bool force)
    {
        if (!_includePlayersDecals)
        {
            return;
        }

        var folder = storageService.DecalsPath;

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }

        var imagePaths = Directory.GetFiles(folder)
            .Where(p => ImageExtensions.Contains(Path.GetExtension(p)))
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // An empty folder is given the default decal, saved as default.png, which then becomes the
        // only image path.
        if (imagePaths.Length == 0 && _defaultVandalismDecal != null)
        {
            var defaultDecalPath = Path.Combine(folder, "default.png");

            storageService.SaveTextureAsPNG(_defaultVandalismDecal, defaultDecalPath);

            imagePaths = new[] {defaultDecalPath};
        }

        // Without force, nothing is rebuilt unless the set of files, a write time, or a valid
        // decal's objects differ from the cache.
        if (!force && !HasChanges(imagePaths))
        {
            return;
        }

        // ToList copies the keys so entries can be removed during the loop. Decals whose file is
        // gone or has been rewritten lose their template here, and any that still exist are
        // reloaded below.
        foreach (var key in _playerDecals.Keys.ToList())
        {
            if (!imagePaths.Contains(key) || _playerDecals[key].WriteTime != File.GetLastWriteTimeUtc(key))
            {
                ReleaseDecal(_playerDecals[key]);
                _playerDecals.Remove(key);
            }
        }

        // The list is rebuilt from scratch: first the fixed prefabs when included, then one
        // template per valid image in case-insensitive path order.
        _lastUsedDecalIndex = -1;
        _generated.Clear();

        if (_includeNonPlayerDecals)
        {
            _generated.AddRange(GameObjectsToSpawn);
        }

        foreach (var imagePath in imagePaths)
        {
            // Reloads when the decal is not cached, or when a valid decal's material or texture
            // object has been destroyed, using Unity's null check.
            if (!_playerDecals.TryGetValue(imagePath, out var decal) || decal.IsValid && (!decal.Material || !decal.Texture))
            {
                decal = LoadDecal(imagePath);
                _playerDecals[imagePath] = decal;
            }

            if (!decal.IsValid)
            {
                continue;
            }

            if (!decal.Template)
            {
                decal.Template = CreateTemplate(decal);
            }

            _generated.Add(decal.Template);
        }
    }

    /// <summary>
    /// A count mismatch settles the question at once. When the counts match, each path is checked
    /// for a cache entry, an equal write time and, if it is valid, live template, material and
    /// texture.
    /// </summary>
    private bool HasChanges(string[] imagePaths)
    {
        if (imagePaths.Length != _playerDecals.Count)
        {
            return true;
        }

        foreach (var imagePath in imagePaths)
        {
            if (!_playerDecals.TryGetValue(imagePath, out var decal) || decal.WriteTime != File.GetLastWriteTimeUtc(imagePath))
            {
                return true;
            }

            if (!decal.IsValid)
            {
                continue;
            }

            if (!decal.Template || !decal.Material || !decal.Texture)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Always returns a decal carrying the name and write time. IsValid is set only after the bytes
    /// decode as an image, so read and decode failures are logged and cached as invalid.
    /// </summary>
    private PlayerDecal LoadDecal(string path)
    {
        var decal = new PlayerDecal
        {
            Name = Path.GetFileNameWithoutExtension(path),
            WriteTime = File.GetLastWriteTimeUtc(path)
        };

        byte[] data;

        try
        {
            data = File.ReadAllBytes(path);
        }
        catch (Exception exception)
        {
            Debug.LogWarning($"Failed to read vandalism decal {path}: {exception.Message}");
            return decal;
        }

        // The 2x2 size is a starting value, because LoadImage resizes the texture to match the
        // image.
        var texture = new Texture2D(2, 2)
        {
            name = decal.Name
        };

        if (!texture.LoadImage(data))
        {
            Destroy(texture);
            Debug.LogWarning($"Vandalism decal {path} is not a valid png or jpg image, skipped");
            return decal;
        }

        decal.IsValid = true;
        decal.Texture = texture;
        // Each decal gets its own copy of _material, so their textures never share one material.
        decal.Material = new Material(_material)
        {
            name = $"{_material.name}({decal.Name})",
            mainTexture = texture
        };

        return decal;
    }

    private GameObject CreateTemplate(PlayerDecal decal)
    {
        var template = _prefab.Copy(null, true);

        template.name = decal.Name;

        // Only the first MeshRenderer found under the copy receives the decal material.
        template.GetComponentInChildren<MeshRenderer>().sharedMaterial = decal.Material;
        template.transform.position = new Vector3(0f, -15550, 0f); //very low so we will have time to apply DrawingAppear effect and didn't see it

        return template;
    }

    /// <summary>
    /// Only the template object is destroyed here.
    /// </summary>
    private static void ReleaseDecal(PlayerDecal decal)
    {
        if (decal.Template)
        {
            Destroy(decal.Template);
        }
    }

    public override GameObject GetNextObjectToSpawn()
    {
        // Player decals are used only when they are enabled and the last refresh produced at least
        // one entry.
        var items = _includePlayersDecals && _generated.Count > 0 ? _generated : GameObjectsToSpawn;

        if (items.Count == 0)
        {
            return null;
        }

        // In-order picks cycle through the list: with 3 items the index runs 0, 1, 2, then the
        // pre-increment reaches 3 and wraps to 0. The same index is used for whichever list is
        // chosen.
        return _randomOrder
            ? items.NextItem()
            : items[++_lastUsedDecalIndex >= items.Count ? _lastUsedDecalIndex = 0 : _lastUsedDecalIndex];
    }
}
