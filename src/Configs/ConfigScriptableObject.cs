/*
 * Base classes for config assets. The generic layer fixes the abstract Type to the concrete
 * subclass T and narrows Create and CreateInstance so they return T. The non-generic base holds
 * the shared Create entry point, which here only logs an error and returns null.
 */
using System;
using EnhancedEditor;
using UnityEngine;

namespace Configs
{
    public abstract class ConfigScriptableObject<T>: ConfigScriptableObject where T : ConfigScriptableObject<T>
    {
        /// <summary>
        /// Sealed, so every subclass reports exactly its own generic argument as Type.
        /// </summary>
        protected sealed override Type Type => typeof(T);
        
        public new T Create(string name = null, bool skipSave = false, bool reloadConfigsInstaller = false)
        {
            return base.Create(name, skipSave, reloadConfigsInstaller) as T;
        }

        public static T CreateInstance()
        {
            return CreateInstance<T>();
        }
    }

    public abstract class ConfigScriptableObject: ScriptableObject
    {
        protected abstract Type Type { get; }
        private string TypeName => Type.Name.Replace("Config", "").Replace("SO", "");

        private string FolderPath => ($"Assets/Resources/Configs/{TypeName}s").Replace("ys", "ies");

        public ConfigScriptableObject Create(string name = null, bool skipSave = false, bool reloadConfigsInstaller = false)
        {
            Debug.LogError("ScriptableObject creation is only supported in the Unity Editor.");
            return null;
        }

        protected static void SaveAndRefreshAssets()
        {
           
        }

        private void OnDestroy()
        {
            // Runs whenever a config object is destroyed, as a reminder to keep the installer's
            // list in step.
            Debug.LogWarning("Dont forget to update ProjectConfigsInstaller!!!");
        }
    }
}
