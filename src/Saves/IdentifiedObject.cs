/*
 * MonoBehaviour that carries a serialized guid string and keeps its registration with the injected
 * level progress in step with whether it is active. Injection runs Construct, which registers the
 * object if it is active. OnEnable registers again. OnDisable unregisters by guid, unless
 * IgnoreUnityEvents reports that the game is exiting or not in a play state.
 */
using Extensions;

using StateMachine;
using StateMachine.States;
using UnityEngine;
using Zenject;

namespace Saves
{
    public class IdentifiedObject : MonoBehaviour
    {
        [Inject] private IGameStateMachine _gameStateMachine;
        [Inject] private ILevelProgress _levelProgress;
        [SerializeField] private string guid;
        
        public string Guid => guid;

        private bool IsPrefab => gameObject.IsPrefab() || gameObject.IsOpenedAsPrefab();

        /// <summary>
        /// Runs after the fields are injected. An OnEnable that fired before injection found
        /// _levelProgress null and registered nothing, so an active object is registered here
        /// instead.
        /// </summary>
        [Inject]
        protected virtual void Construct()
        {
            if (gameObject.activeSelf)
                OnEnabled();
            else
                OnDisabled();
        }
        
        public string GenerateNewGuid()
        {
            SetGuid(Utils.GenerateGuid());
            return guid;
        }
        
        public IdentifiedObject SetGuid(string guid)
        {
            this.guid = guid;
            return this;
        }

        public void ClearGuid() => guid = string.Empty;

        public override string ToString()
        {
            return $"{base.ToString()}({guid})";
        }

        #region Unity Events
        
        private void OnEnable() => OnEnabled();
        protected virtual void OnEnabled() => _levelProgress?.RegisterObject(this);

        private void OnDestroy()
        {
            if (IgnoreUnityEvents())
                return;
            OnDestroyed();
        }
        
        protected virtual void OnDestroyed() { }

        private void OnDisable()
        {
            if (IgnoreUnityEvents())
                return;
            
            _levelProgress.UnregisterIdentifiedObject(Guid);
            OnDisabled();
        }

        protected virtual void OnDisabled() { }

        /// <summary>
        /// Returns true when level progress was never injected, when the state machine is exiting,
        /// or when the current state is not an IPlayState. The disable and destroy hooks then do
        /// nothing.
        /// </summary>
        protected bool IgnoreUnityEvents()
        {
            if (_levelProgress == null || _gameStateMachine.IsExiting)
                return true;
            
            return _gameStateMachine?.CurrentState.Value is not IPlayState;
        }
        
        #endregion
    }
}
