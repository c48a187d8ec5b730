using Installers.Base;
using UnityEngine.Pool;
using UnityEngine;

namespace DALDELOR.Scripts.ToolsEngine
{
    /// <summary>
    /// Adds Instance reference to the MonoBehaviour
    /// Be careful with Singleton in Project Installer - as it's called at scene load
    /// May cause "Singleton.Instance is NULL warnings"
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class Singleton<T> : Singleton, IBindable where T : MonoBehaviour
    {
        public static T Instance { get; private set; }

        private void Awake()
        {
            // A second instance logs and skips OnAwake, so Instance keeps the first one.
            if (Instance != null)
            {
                Debug.LogError("Two singletons detected! Existing: " + Instance + ", new: " + this);
                return;
            }

            Instance = FindObjectOfType<T>();
            OnAwake();
        }

        private void OnDestroy()
        {
            // Cleared on destroy so a later instance can register.
            if (Instance == this)
                Instance = null;
        }
    }

public abstract class Singleton : BaseBehaviour
{
    protected virtual void OnAwake() { }
}

}
