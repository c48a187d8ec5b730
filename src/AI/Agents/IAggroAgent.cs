using UnityEngine;

namespace AI.Agents
{
    /// <summary>
    /// Represents an agent that is aware of (at least has to have a reference to) the target
    /// </summary>
    public interface IAggroAgent : IAgent
    {
        /// <summary>
        /// Settable, so the target can be reassigned or set to null at runtime.
        /// </summary>
        Transform TargetTransform { get; set; }
    }
}
