/*
 * Registers a handler for every scene load before any scene loads, then walks each root object of
 * the loaded scene, including inactive children, and turns off every enabled HDRP light component
 * whose Light is baked as fully Baked and shows no emissive mesh, storing how many it turned off.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

/// <summary>
/// On every scene load, disables the HDRP light data of lights whose
/// lighting is fully baked.
/// </summary>
public static class BakedLightsDisabler
{
    /// <summary>The lights disabled in the most recently loaded scene.</summary>
    public static int DisabledInLastScene { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Init()
    {
        // Removing the handler before adding it keeps a single subscription even if Init runs more
        // than once in a session.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        var disabled = 0;
        foreach (var root in scene.GetRootGameObjects())
        {
            // Passing true also collects components on inactive objects, so lights enabled later
            // are already off.
            foreach (var lightData in root
                         .GetComponentsInChildren<HDAdditionalLightData>(true))
            {
                // Components that are already disabled are neither touched nor counted.
                if (lightData.enabled && IsBakedOnly(lightData))
                {
                    lightData.enabled = false;
                    disabled++;
                }
            }
        }

        // Overwritten on every load, additive ones included, since mode is ignored.
        DisabledInLastScene = disabled;
    }

    private static bool IsBakedOnly(HDAdditionalLightData lightData)
    {
        // Area lights that show their emissive mesh are kept.
        if (lightData.displayAreaLightEmissiveMesh)
            return false;

        // Without a Light component there is no baking output to check, so the component stays on.
        if (lightData.TryGetComponent<Light>(out var light) == false)
            return false;

        var bakingOutput = light.bakingOutput;
        // Mixed and Realtime lights fail this test, as does any light not yet baked.
        return bakingOutput.isBaked &&
            bakingOutput.lightmapBakeType == LightmapBakeType.Baked;
    }
}
