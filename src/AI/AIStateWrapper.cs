/*
 * Keeps a polymorphic AIState serializable by Unity by storing its type name and its JSON side by
 * side. Before serialization the live state is written into those two strings, or rebuilt from
 * them when only the null marker is held. After deserialization the type name is resolved through
 * AIState.TryGetType and the JSON is overwritten onto an instance of that type. A name that cannot
 * be resolved resets the wrapper to AIState.Null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

namespace AI
{
    [Serializable]
    public class AIStateWrapper : ISerializationCallbackReceiver
    {
        [SerializeField] private string _typeName;
        [SerializeField, HideInInspector, Space] private string _serializedState;
        
        private bool TypeSelectionIsHidden => !_typeName.IsNullOrEmpty(); 
        
        public AIState State { get; private set; } = AIState.Null;
        public Type StateType => State != AIState.Null ? State.GetType() : null;
        private bool IsSerializedEmpty => string.IsNullOrEmpty(_serializedState) || _serializedState == "{}";

        public AIStateWrapper() {}

        public AIStateWrapper(AIState state)
        {
            State = state;
        }

        private void OpenStateClass()
        {
         
        }

        public void OnBeforeSerialize()
        {
            // With only the null marker present, the strings are the sole source, so the state is
            // rebuilt from them, or cleared when the type name no longer resolves.
            if (State == AIState.Null)
            { 
                if (TryGetType(out var type))
                {
                    State = Activator.CreateInstance(type) as AIState;
                    JsonUtility.FromJsonOverwrite(_serializedState, State);
                }
                else
                {
                    Clear();
                }
            }
            else if (State != null)
            {
                _typeName = State.GetType().Name;
                _serializedState = JsonUtility.ToJson(State, prettyPrint: true);
            }
        }

        public void OnAfterDeserialize()
        {
            if (TryGetType(out var type))
            {
                // An existing instance of the right type is reused and overwritten in place;
                // otherwise a fresh one is created.
                if (State.GetType() != type)
                    State = Activator.CreateInstance(type) as AIState;

                // Empty text or "{}" carries no values, so the new instance keeps its defaults.
                if(!IsSerializedEmpty)
                    JsonUtility.FromJsonOverwrite(_serializedState, State);
            }
            else
            {
                _typeName = _serializedState = string.Empty;
                State = AIState.Null;
            }
        }

        public bool TryGetType(out Type type) => AIState.TryGetType(_typeName, out type);
        
        private IEnumerable<string> GetAvailableStates()
        {
            // The leading empty entry stands for choosing no state.
            List<string> statesList = new() {String.Empty};
            statesList.AddRange(AIState.AvailableTypes.Select(s => s.Name));
            
            return statesList;
        }
        
        /// <summary>
        /// Create new type state
        /// </summary>
        private void OnStateTypeChanged()
        {
            // A fresh instance drops the previous state's values; OnBeforeSerialize then writes
            // out the new type name and JSON.
            if (TryGetType(out var type))
            {
                State = Activator.CreateInstance(type) as AIState;
            }

            OnBeforeSerialize();
        }

        private void Clear()
        {
            _typeName = _serializedState = String.Empty;
            State = AIState.Null;
        }
    }
}
