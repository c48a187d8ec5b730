/*
 * Scene installer whose bindings and post-resolve hook are both empty, so it registers nothing.
 */
using UnityEngine;
using Zenject;

namespace Installers
{
    public class InitSceneInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            
        }

        public void OnPostResolve()
        {
            
        }
    }
}
