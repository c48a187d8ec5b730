using System;
using System.Collections.Generic;

namespace GarleRix.Scripting
{
    /// <summary>
    /// A level script as a save holds it: each node's state and the timers still running.
    /// </summary>
    [Serializable]
    public class SLevelScriptState
    {
        public List<SNodeState> Nodes = new List<SNodeState>();
        public List<STimerState> Timers = new List<STimerState>();
    }

    [Serializable]
    public class SNodeState
    {
        public string Id;
        public List<string> Data = new List<string>();
    }

    [Serializable]
    public class STimerState
    {
        public string Node;
        public int Tag;
        public float Remaining;
    }
}
