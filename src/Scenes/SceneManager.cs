/*
 * Thin wrapper over Unity's scene loading that also sorts scene names. Init and Main_Menu are the
 * only non-gameplay scenes, and both survival scene names count as survival mode. Loads and
 * unloads are awaited through UniTask, report progress, and then run an optional completion
 * callback.
 */
using System;
using Cysharp.Threading.Tasks;
using Extensions;
using Saves;
using UnityEngine.SceneManagement;

namespace Scenes
{
    public class SceneManager : ISceneManager
    {
        private const string INIT_SCENE = "Init";
        public const string MAIN_MENU_SCENE = "Main_Menu";
        public const string SURVIVAL_MODE_SCENE = "endless_survival_nexus";
        public const string SURVIVAL_PROCEDURAL_SCENE = "survival_procedural";
        
        public ILevelProgress CurrentLevel { get; set; }
        
        public bool ActiveSceneIsGameplay => IsGameplayScene(ActiveScene);
        public bool ActiveSceneIsSurvivalMode => ActiveScene == SURVIVAL_MODE_SCENE || ActiveScene == SURVIVAL_PROCEDURAL_SCENE;

        public string ActiveScene { get => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }
        public string ActiveSceneLocalizationKey => GetLocalizationKey(ActiveScene);

        /// <summary>
        /// Both survival scenes share one key: survival_procedural maps to endless_survival_nexus,
        /// and any other name is returned unchanged.
        /// </summary>
        public static string GetLocalizationKey(string sceneName) => 
            sceneName == SURVIVAL_PROCEDURAL_SCENE ? SURVIVAL_MODE_SCENE : sceneName;
        
        /// <summary>
        /// Returns true for any name other than Init and Main_Menu. That includes an empty string,
        /// which IsGameplayScene rejects.
        /// </summary>
        public static bool IsLevel(string sceneName) => 
            sceneName.Contains("ht_") || (sceneName != INIT_SCENE && sceneName != MAIN_MENU_SCENE);
        
        public async UniTask LoadScene(string name, bool additive = false, Action onComplete = null, IProgress<float> progress = null)
        {
            // Single mode replaces all open scenes, while additive keeps them open. Prewarming
            // loads levels additively so it can unload each one afterwards.
            var mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
            await UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name, mode).ToUniTask(progress);
            onComplete?.Invoke();
        }
        
        public async UniTask UnloadScene(string name, Action onComplete = null, IProgress<float> progress = null)
        {
            await UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(name).ToUniTask(progress);
            onComplete?.Invoke();
        }
            
        public bool IsGameplayScene(string sceneName) => 
            !sceneName.IsNullOrEmpty() && sceneName != INIT_SCENE && sceneName != MAIN_MENU_SCENE;
    }
}
