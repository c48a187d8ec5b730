/*
 * Asset that holds one configured AI state and hands out either the shared instance or an
 * independent copy built from its JSON.
 */
using UnityEngine;

namespace AI
{
    [CreateAssetMenu(fileName = "AIState", menuName = "DALDELOR/AI/State")]
    public class AIStateScriptableObject : ScriptableObject
    {
        [SerializeField] private AIStateWrapper _state;
        
        [System.NonSerialized] private string _serializedCopySource;

        /// <summary>
        /// Get AI State. Copy if needed.
        /// </summary>
        public AIState GetState(bool copy = false)
        {
            if(!copy)
                return _state.State;

            // The JSON is taken once, at the first copy request, so later edits to the shared
            // state do not reach copies made afterwards.
            if (_serializedCopySource == null)
                _serializedCopySource = JsonUtility.ToJson(_state.State);
            
            return JsonUtility.FromJson(_serializedCopySource, _state.State.GetType()) as AIState;
        }
    }
}
