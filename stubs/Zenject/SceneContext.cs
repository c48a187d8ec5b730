// Stand-in for Zenject.SceneContext: the container of one scene, a child of the ProjectContext's. As in Zenject it
// runs by itself in Awake, so whoever builds the scene sets Installers / ScriptableObjectInstallers and subscribes
// PreInstall / PostResolve while its object is still inactive, then switches it on; for other objects' Awake to see
// their [Inject] members, the SceneContext must wake first. Run(): PreInstall; every MonoBehaviour under the scene's
// root objects (inactive too, installers excepted) is queued for injection; ScriptableObjectInstallers then Installers
// are injected and installed; the queued objects are injected, NonLazy bindings made, IInitializable.Initialize
// called; PostResolve. IDisposables bound here are disposed on quit or when the SceneContext is destroyed (scene unload).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        private bool _hasRun;

        public event Action PreInstall;
        public event Action PostResolve;

        public List<MonoInstaller> Installers { get; set; } = new List<MonoInstaller>();
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers { get; set; } = new List<ScriptableObjectInstaller>();

        public DiContainer Container { get; private set; }

        private void Awake()
        {
            Run();
        }

        public void Run()
        {
            if (_hasRun) return;
            _hasRun = true;

            ProjectContext.Instance.EnsureIsInitialized();
            Container = new DiContainer(ProjectContext.Instance.Container);
            PreInstall?.Invoke();

            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
                DiContainer.CollectInjectables(root, behaviours);
            foreach (MonoBehaviour behaviour in behaviours)
                Container.QueueForInject(behaviour);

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
            Container.InitializeAll();
            PostResolve?.Invoke();
        }

        private void OnApplicationQuit()
        {
            Container?.DisposeAll();
        }

        private void OnDestroy()
        {
            Container?.DisposeAll();
        }
    }
}
