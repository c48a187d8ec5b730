/*
 * Enumerates per-agent state flags, with None as the zero default value.
 */
namespace AI.Agents
{
    public enum AgentFlag
    {
        None,
        PlayerWasDetected,
        Jumping,
        PainStateJustEnded,
        InPain,
        IsFall,
        IsAttacking,
        IsTauting,
        IsStunned
    }
}
