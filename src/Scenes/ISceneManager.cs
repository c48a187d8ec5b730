/*
 * Declares asynchronous scene loading and unloading by name, with optional additive mode,
 * completion callback and progress reporting, plus queries about the active scene and the current
 * level's progress.
 */
using Cysharp.Threading.Tasks;
using Saves;
using System;

namespace Scenes
{
    public interface ISceneManager
    {
        ILevelProgress CurrentLevel { get; set; }
        bool ActiveSceneIsGameplay { get; }
        bool ActiveSceneIsSurvivalMode { get; }
        string ActiveScene { get; }
        string ActiveSceneLocalizationKey { get; }

        UniTask LoadScene(string name, bool additive = false, Action onComplete = null, IProgress<float> progress = null);
        UniTask UnloadScene(string name, Action onComplete = null, IProgress<float> progress = null);
        bool IsGameplayScene(string sceneName);
    }
}
