/*
 * A flags container keyed by strings for progress; it adds no members.
 */
using AI.Agents;

namespace Progress
{
    public interface IProgressFlags : IFlagsContainer<string>
    {
    }
}
