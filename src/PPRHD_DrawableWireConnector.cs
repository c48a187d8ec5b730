/*
 * Collects child wires and clears their neighbour lists. ConnectChildren and DisconnectChildren
 * both only clear each wire's connectedNodes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PPRHD_DrawableWireConnector : MonoBehaviour
{
    public List<PPRHD_DrawableWire> Wires;
    
    public void GetAllChildren()
    {
        Wires = GetComponentsInChildren<PPRHD_DrawableWire>().ToList();
    }

    public void ConnectChildren()
    {
        if (Wires == null || Wires.Count == 0)
            return;

        for (int i = 0; i < Wires.Count; i++)
        {
            var wire = Wires[i];
            if (wire != null)
            {
                wire.connectedNodes.Clear();
            }
        }
    }

    /// <summary>
    /// Unlike ConnectChildren, this needs Wires to be set and free of null entries. GetAllChildren
    /// fills the list.
    /// </summary>
    public void DisconnectChildren()
    {
        // Remove wire from connected nodes lists
        foreach (var connectedNode in Wires)
        {
            connectedNode.connectedNodes.Clear();
        }
    }
}
