/*
 * A node window that can refresh the states of its node connections.
 */
namespace UI.NodeWindows
{
    public interface INodesWindow
    {
        void UpdateNodeConnectionsStates();
    }
}
