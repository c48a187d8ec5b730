using System.Collections.Generic;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
using UnityEditor;
#endif

public static class EditorAssetsLocator
{
    private static readonly Dictionary<Type, Object>
        _cachedAssets = new Dictionary<Type, Object>();

    public static bool TryGet<T>(out T asset) where T : Object
    {
        Debug.LogError("EditorAssetsLocator shouldn't be used in builds!");
        asset = null;
        return false;
    }

    public static List<T> LoadAssets<T>(this List<T> assetsList)
    {
        return assetsList;
    }

    public static T Get<T>() where T : Object
    {
        TryGet<T>(out var asset);
        return asset;
    }

    public static void Open<T>() where T : Object
    {
#if UNITY_EDITOR
        var asset = Get<T>();
        AssetDatabase.OpenAsset(asset);
#endif
    }

    public static void Select<T>() where T : Object
    {
#if UNITY_EDITOR
        var asset = Get<T>();
        Selection.SetActiveObjectWithContext(asset, null);
#endif
    }
}
