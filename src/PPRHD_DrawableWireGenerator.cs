/*
 * A power source whose on/off state and output are reported to the power controller, which then
 * recomputes the network.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_DrawableWireGenerator : MonoBehaviour
{
    public bool isOperational
    {
        get => _isOperational;
        set
        {
            // Only a real change notifies, so setting the same value causes no recompute.
            // SetOutput, by contrast, notifies even when the amount is unchanged.
            if (_isOperational != value)
            {
                _isOperational = value;
                Singleton<PPRHD_PowerSystemController>.Instance.GeneratorPowerChanged(this);
            }
        }
    }
    
    private bool _isOperational = true;
    public float powerOutput = 10f; // Amount of power this generator provides
    
    /// <summary>
    /// The controller assigns this at startup to the first wire whose 1-unit search finds this
    /// generator.
    /// </summary>
    public PPRHD_DrawableWire connectedNode;

    public void SetOutput(float amount)
    {
        powerOutput = amount;
        Singleton<PPRHD_PowerSystemController>.Instance.GeneratorPowerChanged(this);
    }
}
