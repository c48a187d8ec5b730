/*
 * Builds a level's container around the PPRHD_info_player_start found among this object's parents.
 * OnPreInstall finds it and spawns its level requirements; InstallBindings binds the start, its
 * LevelStates, the injectables in both object trees, level progress keyed by scene name, targets
 * paths, rewards and a pool. OnPostResolve then hands the container to dev options and tells a
 * current loading state that the level is loaded.
 */
using Characters.Stats;
using Gameplay;
using Installers.Base;
using Inventory;
using Items;
using StateMachine;
using StateMachine.States;
using UnityEngine;
using Zenject;

namespace Installers
{
    public class LevelInstaller : BaseMonoInstaller
    {
        [Inject] private IGameStateMachine _gameStateMachine;
        [Inject] private Options.DevOptions _devOptions;
        
        private GameObject _requirements;
        private PPRHD_info_player_start _levelStart;

        public void OnPreInstall()
        {
            _levelStart = GetComponentInParent<PPRHD_info_player_start>();

            if (_levelStart)
            {
                _requirements = _levelStart.SpawnLevelRequirements(null);
            }
        }
        
        public void OnPostResolve()
        {
            _devOptions.SetDIContainer(Container);
            _gameStateMachine.CurrentAs<LoadingState>()?.OnLevelLoaded();
        }

        public override void InstallBindings()
        {
            // InstallBindings relies on OnPreInstall having found a player start; with none found,
            // the level gets no bindings at all.
            if (!_levelStart)
            {
                return;
            }

            Bind(_levelStart, true);
            Bind(_levelStart.GetComponent<LevelStates>(), true);

            BindInjectables(_requirements);
            BindInjectables(_levelStart.gameObject);

            Bind<Saves.LevelProgress>(gameObject.scene.name);

            Bind<LevelTargetsPaths>((Transform)null);
            Bind<RewardsService>();

            Bind<Pool>((Transform)null);
        }
    }
}
