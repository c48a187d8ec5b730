/*
 * A drawable wire segment that carries power through a graph of neighbouring wires to receivers.
 * Drawing or erasing sets IsOperational, swaps the drawn and erased graphics, spawns a spark and
 * asks the power controller to recompute the whole network. During that recompute, DestributePower
 * marks this wire, recurses into every neighbour except the caller, then hands the power value to
 * this wire's receivers.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UniRx;
using UnityEngine;

public class PPRHD_DrawableWire : PPRHD_DrawableChangableObject
{
    [Header("WIRE")]
    public bool IsOperationalOnStart = true;
    public ReactiveProperty<bool> IsOperational;
    public List<PPRHD_DrawableWire> connectedNodes = new List<PPRHD_DrawableWire>();
    public List<PPRHD_DrawableWireReciever> connectedReceivers = new List<PPRHD_DrawableWireReciever>();
    public List<PPRHD_DrawableWireGenerator> connectedGenerators = new List<PPRHD_DrawableWireGenerator>();
    
    public bool isPowered = false;

    [Header("GRAPHICS")]
    public GameObject erasedGraphics;
    public GameObject drawnGraphics;

    public void DestributePower(PPRHD_DrawableWire parentNode, float power)
    {
        // UpdatePowerStatus clears isPowered first, so a wire passes power on once per update and
        // a loop of wires ends; an unpowered wire keeps the 0 its receivers were reset to.
        if (isPowered || !(parentNode.isPowered && parentNode.IsOperational.Value))
            return;
        isPowered = true;

        foreach (var node in connectedNodes)
        {
            if (node == parentNode)
                continue;

            // The recursion is depth first, so a long chain adds one call level per wire.
            node.DestributePower(this, power);
        }
        foreach (var reciever in connectedReceivers)
        {
            // isPowered was just set, so receivers get full power or 0 depending on this wire's
            // own IsOperational. An erased wire is still marked powered, but its neighbours refuse
            // the power because they check this wire as their parent.
            if (isPowered && IsOperational.Value)
                reciever.ProvidePower(power);
            else
                reciever.ProvidePower(0f);
        }
    }
    
    protected override void Start()
    {
        base.Start();
        
        if(!startDrawn)
            Eraze();

        IsOperational = new ReactiveProperty<bool>(IsOperationalOnStart);
        
        // A wire that starts non-operational is shown as erased by calling OnErazed directly.
        // alreadyDrawn is cleared without Eraze, so no erase events fire and the lock is not
        // checked.
        if (!IsOperationalOnStart)
        {
            alreadyDrawn = false;
            OnErazed();
        }
    }

    void Reset()
    {
        VFXOnStart = false;
    }

    public override void OnDrawn()
    {
        base.OnDrawn();

        // The value is set before NodeStatusChanged because the controller reads IsOperational
        // when it recomputes.
        IsOperational.Value = true;
        
        graphicsCurrent.SetActive(false);
        drawnGraphics.SetActive(true);
        erasedGraphics.SetActive(false);
        
        Pool.Instance.Spawn(
            PPRHD_VFX_tools.Data.ElectricSparkOnce_Light,
            transform.position + transform.up * 0.1f,
            Unity.Mathematics.quaternion.identity,
            true);
        
        // Every draw and every erase triggers a full network recompute.
        Singleton<PPRHD_PowerSystemController>.Instance.NodeStatusChanged(this);
    }
    public override void OnErazed()
    {
        base.OnErazed();
        
        IsOperational.Value = false;
        
        graphicsCurrent.SetActive(false);
        drawnGraphics.SetActive(false);
        erasedGraphics.SetActive(true);
        
        Pool.Instance.Spawn(
            PPRHD_VFX_tools.Data.ElectricSparkOnce,
            transform.position + transform.up * 0.1f,
            Unity.Mathematics.quaternion.identity,
            true);
        
        Singleton<PPRHD_PowerSystemController>.Instance.NodeStatusChanged(this);
    }
}
