using Configs;
using Installers.Base;
using UnityEngine;

namespace Installers
{
    /// <summary>
    /// Asset installer that binds nothing; created from the DALDELOR/Installers asset menu.
    /// </summary>
    [CreateAssetMenu(fileName = "LevelConfigsInstaller", menuName = "DALDELOR/Installers/LevelConfigsInstaller")]
    public class LevelConfigsInstaller : BaseScriptableInstaller
    {
        public override void InstallBindings()
        {
        }
    }
}
