/*
 * Declares the shader prewarm contract: prewarm with a camera and VFX root, prewarm a named level,
 * and check a scene's need, plus a shared static running flag.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace ShaderPrewarm
{
    public interface IShadersPrewarmService
    {
        UniTask RunPrewarm(Camera camera, GameObject allVfx, Action onPrewarmFinished);

        UniTask PrewarmShadersOnLevel(string level, bool additive, Action onPrewarmFinished = null);

        bool IsPrewarmNeeded(string sceneName);

        public static bool IsRunning { get; private set; }

        public static void SetRunning(bool isRunning)
        {
            IsRunning = isRunning;
        }
    }
}
