/*
 * A FlagsContainer over AgentFlag values, adding no members.
 */
namespace AI.Agents
{
    public class AgentFlags : FlagsContainer<AgentFlag>
    {
    }
}
