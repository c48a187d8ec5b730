// Stand-in for Zenject.ProjectContext: the root container, made on first use of Instance. Unity builds it from the
// ProjectContext prefab in Resources; here the start sets ProjectContext.Builder, which gets the new (still inactive)
// "ProjectContext" object and adds the installers to Installers / ScriptableObjectInstallers as the prefab would hold them.
// Start-up: ScriptableObjectInstallers then Installers are injected and installed in order, queued objects are injected,
// NonLazy bindings made, the object is switched on (its children's Awake run now), then IInitializable.Initialize runs.
// IDisposables bound here are disposed on quit or when the object is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class ProjectContext : MonoBehaviour
    {
        private static ProjectContext _instance;

        public static Action<ProjectContext> Builder;

        public List<MonoInstaller> Installers { get; set; } = new List<MonoInstaller>();
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers { get; set; } = new List<ScriptableObjectInstaller>();

        public DiContainer Container { get; private set; }

        public static ProjectContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    var gameObject = new GameObject("ProjectContext");
                    gameObject.SetActive(false);
                    Object.DontDestroyOnLoad(gameObject);
                    _instance = gameObject.AddComponent<ProjectContext>();
                    _instance.Initialize();
                }
                return _instance;
            }
        }

        public void EnsureIsInitialized()
        {
        }

        private void Initialize()
        {
            Container = new DiContainer { DefaultParent = transform };
            Builder?.Invoke(this);
            foreach (ScriptableObjectInstaller installer in ScriptableObjectInstallers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (MonoInstaller installer in Installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
            Container.ResolveRoots();
            gameObject.SetActive(true);
            Container.InitializeAll();
        }

        private void OnApplicationQuit()
        {
            Container?.DisposeAll();
        }

        private void OnDestroy()
        {
            Container?.DisposeAll();
            if (_instance == this) _instance = null;
        }
    }
}
