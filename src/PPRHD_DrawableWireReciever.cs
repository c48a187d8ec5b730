/*
 * A powered machine that turns on when the power supplied to it reaches powerRequired.
 * ProvidePower only stores the value. LateUpdate compares it every frame, writes isPowered and
 * spins the gear graphics at an eased speed. Powering on starts the gears and, after a random 1 to
 * 2 second delay, raises OnPoweredOn, its relay and a spark. Powering off cancels any pending
 * start and raises the off events at once, and both changes refresh the lights.
 */
using System.Collections.Generic;
using FMODUnity;
using GarleRix.Scripting;
using Sigtrap.Relays;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;
using Random = UnityEngine.Random;

public class PPRHD_DrawableWireReciever : MonoBehaviour
{
    public float powerRequired = 5f;
    public ReactiveProperty<bool> isPowered = new ReactiveProperty<bool>(false);
    public PPRHD_DrawableWire connectedNode;
    [SLevelScript(Category = "Power")]
    public UnityEvent OnPoweredOn;
    [SLevelScript(Category = "Power")]
    public UnityEvent OnPoweredOff;
    public Relay OnPoweredOnRelay = new Relay();
    public Relay OnPoweredOffRelay = new Relay();

    public List<Transform> GearsGraphics;
    public float gearRotationSpeed = 0.05f;
    public Light LightGood;
    public PPRHD_LightFlicker LightBad;
    
    private Timer operationalStartupTimer;
    private float _currentPower;
    private float _gearRotationSpeedCurrent;
    private bool _gearRotate;

    private void Start()
    {
        UpdateLights();
        // ReactiveProperty sends its current value on Subscribe, so the handler runs once at start
        // with false, raising OnPoweredOff and a spark.
        isPowered.Subscribe(operational =>
        {
            if (operational)
            {
                _gearRotate = true;
                // Cancelling first means a quick off-on-off-on leaves only the last start pending.
                operationalStartupTimer?.Cancel();
                operationalStartupTimer = Timer.Register(Random.Range(1f, 2f), () =>
                {
                    OnPoweredOn?.Invoke();
                    OnPoweredOnRelay?.Dispatch();
                    Pool.Instance.Spawn(
                        PPRHD_VFX_tools.Data.ElectricSparkOnce_Light,
                        transform.position + transform.up * 0.1f,
                        Quaternion.identity,
                        true).transform.localScale *= 1.5f;
                });
            }
            else if (!operational)
            {
                _gearRotate = false;
                // A power-off during the startup delay stops OnPoweredOn from ever firing for that
                // start.
                operationalStartupTimer?.Cancel();
                OnPoweredOff?.Invoke();
                OnPoweredOffRelay?.Dispatch();
                Pool.Instance.Spawn(
                    PPRHD_VFX_tools.Data.ElectricSparkOnce,
                    transform.position + transform.up * 0.1f,
                    Quaternion.identity,
                    true).transform.localScale *= 1.5f;
            }

            UpdateLights();
        });
    }

    public void UpdateLights()
    {
        if (isPowered.Value)
        {
            LightBad.gameObject.SetActive(false);
            LightGood.gameObject.SetActive(true);
        }
        else
        {
            LightBad.gameObject.SetActive(true);
            LightGood.gameObject.SetActive(false);
        }
    }

    public void ProvidePower(float power)
    {
        _currentPower = power;
    }

    void LateUpdate()
    {
        // Lerp eases toward the target speed. At 60 fps, each frame closes about 3% of the
        // remaining gap.
        if (_gearRotationSpeedCurrent != gearRotationSpeed)
        {
            if (_gearRotate)
            {
                _gearRotationSpeedCurrent = Mathf.Lerp(_gearRotationSpeedCurrent, gearRotationSpeed, Time.deltaTime * 2f);
            }
            else
            {
                _gearRotationSpeedCurrent = Mathf.Lerp(_gearRotationSpeedCurrent, 0f, Time.deltaTime * 2f);
            }
        }

        foreach (var gearGraphics in GearsGraphics)
        {
            // The angle is applied every frame and not scaled by deltaTime, so the spin speed
            // depends on the frame rate.
            gearGraphics.RotateAround(gearGraphics.forward, _gearRotationSpeedCurrent);
        }

        // Because power is read only here, the controller's reset to 0 and re-supply within one
        // recompute never shows as a flicker. Assigning an unchanged value does not notify the
        // subscriber. With powerRequired 5, a supply of 10 turns the receiver on.
        isPowered.Value = (_currentPower >= powerRequired);
    }
}
