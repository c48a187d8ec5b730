/*
 * Flags choosing whether levels and spawnables prewarm shaders at startup, and whether traced
 * prewarming applies.
 */
using UnityEngine;

namespace ShaderPrewarm
{
	public interface IPrewarmConfig
	{
		bool PrewarmLevelsOnStart { get; }
		bool PrewarmSpawnablesOnStart { get; }

		bool IsShaderTraceSupported { get; }
		bool ForceTracedPrewarm { get; }
	}
}
