/*
 * Asset that stores three prewarm flags and reports whether the running graphics API supports
 * shader tracing. Each property setter writes its serialized field and then calls TrySetDirty on
 * the asset, so changes made from code go through the same path as the fields.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;
using UnityEngine.Rendering;

namespace ShaderPrewarm
{
    [CreateAssetMenu(fileName = "PrewarmConfig", menuName = "DALDELOR/PrewarmConfig")]
    public class PrewarmConfig : ScriptableObject, IPrewarmConfig
    {
        /// <summary>
        /// Metal, Vulkan and Direct3D12 are the only APIs listed; IsShaderTraceSupported checks the
        /// current device against this list on every read.
        /// </summary>
        private static readonly List<GraphicsDeviceType> _devicesWithShaderTrace = new()
        {
            GraphicsDeviceType.Metal,
            GraphicsDeviceType.Vulkan,
            GraphicsDeviceType.Direct3D12
        };
        
        [SerializeField] private bool _forceTracedPrewarm;
        [SerializeField] private bool _prewarmOnStart;
        [SerializeField] private bool _prewarmSpawnablesOnStart;

        public bool IsShaderTraceSupported => _devicesWithShaderTrace.Contains(SystemInfo.graphicsDeviceType);
        
        public bool ForceTracedPrewarm
        {
            get => _forceTracedPrewarm;
            set
            {
                _forceTracedPrewarm = value;
                this.TrySetDirty();
            }
        }
        
        public bool PrewarmLevelsOnStart
        {
            get => _prewarmOnStart;
            set
            {
                _prewarmOnStart = value;
                this.TrySetDirty();
            }
        }
        
        public bool PrewarmSpawnablesOnStart
        {
            get => _prewarmSpawnablesOnStart;
            set
            {
                _prewarmSpawnablesOnStart = value;
                this.TrySetDirty();
            }
        }
    }
}
