/*
 * Declares an empty class in the Actions namespace with no members or behaviour.
 */
namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_On_Health_Changed
    {
    }
}
