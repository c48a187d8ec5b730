/*
 * Keeps input binding overrides between sessions. Enabling loads them as JSON from the PlayerPrefs
 * key "rebinds" into the action asset, and disabling writes the asset's current overrides back.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public class RebindSaveLoad : Singleton<RebindSaveLoad>
{
    public InputActionAsset actions;

    public void OnEnable()
    {
        LoadPlayerBinds();
    }

    public void LoadPlayerBinds()
    {
        var rebinds = PlayerPrefs.GetString("rebinds");
        // A missing key yields an empty string, so nothing is applied.
        if (!string.IsNullOrEmpty(rebinds))
            actions.LoadBindingOverridesFromJson(rebinds);
    }

    public void OnDisable()
    {
        SavePlayerBinds();
    }

    public void SavePlayerBinds()
    {
        var rebinds = actions.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebinds);
    }
}
