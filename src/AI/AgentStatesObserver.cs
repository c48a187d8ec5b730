/*
 * Records which state kinds an agent has entered: a distinct set of all of them, plus a short
 * history that skips immediate repeats.
 */
using System;
using System.Linq;

namespace AI
{
    [Serializable]
    public class AgentStatesObserver
    {
        private const int STATES_COUNT = 20;

        private System.Collections.Generic.List<PPRHD_AI_State> allStates = new System.Collections.Generic.List<PPRHD_AI_State>();
        private System.Collections.Generic.List<PPRHD_AI_State> lastStates = new System.Collections.Generic.List<PPRHD_AI_State>();
        
        public void OnStateChanged(PPRHD_AI_State newState)
        {
            if (!allStates.Contains(newState))
                allStates.Add(newState);

            if (newState == lastStates.LastOrDefault())
                return;
            
            lastStates.Add(newState);
            // The oldest entry is dropped once the count reaches 20 after an add, so the history
            // holds at most 19 states.
            if (lastStates.Count >= STATES_COUNT)
                lastStates.RemoveAt(0);
        }
    }
}
