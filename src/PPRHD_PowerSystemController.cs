/*
 * A scene-wide singleton that works out which wires and receivers carry power. Start caches the
 * generators and wires, links each wire to the wires, generators and receivers within a 1-unit
 * sphere, then runs a first update. UpdatePowerStatus clears all power first. Then, for each
 * working generator whose wire is operational, it powers that wire and its receivers and lets
 * DestributePower spread outward through the neighbours. Wire and generator changes call back in
 * for a full recompute.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_PowerSystemController : Singleton<PPRHD_PowerSystemController>
{
    private List<PPRHD_DrawableWireGenerator> generators = new();
    private List<PPRHD_DrawableWire> nodes = new();
    private List<PPRHD_DrawableWire> alreadyConnectedNodes = new();
    
    private void Start()
    {
        // Cache generators and nodes at startup
        generators = FindObjectsOfType<PPRHD_DrawableWireGenerator>().ToList();
        // Only active objects found at Start are cached, so wires or generators added later are
        // not part of the network.
        nodes = FindObjectsOfType<PPRHD_DrawableWire>().ToList();
        
        InitializeConnections();
        UpdatePowerStatus();
    }

    private void InitializeConnections()
    {
        foreach (var wireNode in nodes)
        {
            // Find nearby nodes (adjust detection radius as needed)
            var nearbyObjects = Physics.OverlapSphere(wireNode.transform.position, 1f);
            
            foreach (var obj in nearbyObjects)
            {
                var connectedNode = obj.GetComponent<PPRHD_DrawableWire>();
                // Each wire runs this search, so two wires in range of each other end up linked
                // both ways. Once a link is added, the other checks are skipped for that collider.
                if (connectedNode != null && connectedNode != wireNode && !wireNode.connectedNodes.Contains(connectedNode))
                {
                    wireNode.connectedNodes.Add(connectedNode);
                    continue;
                }

                var generator = obj.GetComponent<PPRHD_DrawableWireGenerator>();
                // A generator or receiver joins only the first wire that finds it, because
                // connectedNode must still be null.
                if (generator != null && generator.connectedNode == null && !wireNode.connectedGenerators.Contains(generator))
                {
                    wireNode.connectedGenerators.Add(generator);
                    generator.connectedNode = wireNode;
                    continue;
                }

                var reciever = obj.GetComponent<PPRHD_DrawableWireReciever>();
                if (reciever != null && reciever.connectedNode == null && !wireNode.connectedReceivers.Contains(reciever))
                {
                    wireNode.connectedReceivers.Add(reciever);
                    reciever.connectedNode = wireNode;
                }
            }
        }
    }

    private void UpdatePowerStatus()
    {
        // Reset power states
        foreach (var node in nodes)
            node.isPowered = false;
        // Receivers are found anew on each update and reset to 0, so any receiver that is not
        // reached loses its power.
        foreach (var reciever in FindObjectsOfType<PPRHD_DrawableWireReciever>())
            reciever.ProvidePower(0f);

        foreach (var generator in generators)
        {
            // A working generator with output 10 next to an erased wire supplies nothing, so that
            // wire's receivers stay at 0.
            if(generator.isOperational && generator.connectedNode != null && generator.connectedNode.IsOperational.Value)
            {
                generator.connectedNode.isPowered = true;
                foreach (var reciever in generator.connectedNode.connectedReceivers)
                {
                    // Outputs are not added together. A second generator overwrites values it
                    // reaches directly, and it stops at wires already marked powered.
                    reciever.ProvidePower(generator.powerOutput);
                }
                
                foreach (var node in generator.connectedNode.connectedNodes)
                {
                    node.DestributePower(generator.connectedNode, generator.powerOutput);
                }
            }
        }
    }

    public void PropagatePower(PPRHD_DrawableWire parentNode, float availablePower)
    {
        
    }

    /// <summary>
    /// The argument is ignored, and every change recomputes the whole network.
    /// </summary>
    public void NodeStatusChanged(PPRHD_DrawableWire node)
    {
        UpdatePowerStatus();
    }

    public void GeneratorPowerChanged(PPRHD_DrawableWireGenerator generator)
    {
        UpdatePowerStatus();
    }

    // Interface for nodes that can receive power
    public interface IWireNode
    {
        bool Powered { get; }
        void ReceiveSignal(bool signal);
    }
}
