/*
 * States of a skill tree node, from locked to bought or hidden.
 */
namespace UI.Skills
{
    public enum SkillNodeState
    {
        None,
        Locked,
        Available,
        Bought,
        Hidden
    }
}
