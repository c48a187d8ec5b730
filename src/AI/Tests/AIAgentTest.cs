/*
 * Debug component that logs each change of the agent's current state, as previous and current.
 */
using AI.Agents;
using UniRx;
using UnityEngine;
using Zenject;

namespace AI.Tests
{
    public class AIAgentTest : MonoBehaviour
    {
        /// <summary>
        /// Skipping the value present at subscription means only real changes reach Pairwise. AddTo
        /// ties the subscription to this object's lifetime.
        /// </summary>
        private void Awake() =>
            GetComponent<AIAgentBase>().CurrentState
                .SkipLatestValueOnSubscribe()
                .Pairwise()
                .Subscribe(HandleAgentState)
                .AddTo(this);
        
        private void HandleAgentState(Pair<AIState> state) =>
            Debug.Log($"{name}'s state changed from {state.Previous} to {state.Current}");
    }
}
