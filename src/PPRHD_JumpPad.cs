/*
 * Launches the player when something carrying the player locomotion component enters a child
 * trigger, either straight up or on an arc toward a target transform. The pad can be switched on
 * and off, which toggles the jump field object and the on/off lights. Its activated flag is kept
 * in a small serializable State that the save system stores. Construct wires the trigger, hides
 * the target marker and applies activatedOnStart.
 */
using System;
using Blobcreate.ProjectileToolkit;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using Saves;
using UnityEngine;

public class PPRHD_JumpPad : BaseBehaviour, ISavable
{
    [Header("Base")]
    public bool activatedOnStart = true;
    
    public Transform jumpTarget;
    
    public GameObject jumpField;

    public float ForceAmount = 100;
    
    /// <summary>
    /// Holds the only saved data; DontSave is true while the pad is deactivated, so only an
    /// activated pad is written to a save.
    /// </summary>
    [SerializeField] private State state;
    private PPRHD_SimpleTrigger _trigger;

    [Header("Lights")]
    public Light lightOn;

    public Light lightOff;

    protected override void Construct()
    {
        _trigger = GetComponentInChildren<PPRHD_SimpleTrigger>();
        _trigger.OnObjectEntersRelay.AddListener((LaunchInAir));
        
        if (jumpTarget)
        {
            // The target is only read for its position, so its object is hidden at runtime.
            jumpTarget.gameObject.SetActive(false);
        }
        
        state.Activated = activatedOnStart;
        
        if (state.Activated)
        {
            ActivateJumpPad();
        }
        else
        {
            DeactivateJumpPad();
        }
        
        UpdateLights();
    }

    /// <summary>
    /// Builds a marker sphere 10 units above the pad with its colliders disabled, so it can serve
    /// as jumpTarget without blocking anything.
    /// </summary>
    private void AddTarget()
    {
        jumpTarget = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
        if (jumpTarget.GetComponent<SphereCollider>())
        {
            jumpTarget.GetComponent<SphereCollider>().enabled = false;
        }

        if (jumpTarget.GetComponent<MeshCollider>())
        {
            jumpTarget.GetComponent<MeshCollider>().enabled = false;
        }

        jumpTarget.transform.parent = transform;
        jumpTarget.transform.localPosition = Vector3.zero;
        jumpTarget.transform.localPosition += Vector3.up * 10f;
    }

    
    private void LaunchInAir(GameObject gameObject)
    {
        if (gameObject.GetComponentInParent<PPRHD_player_locomotion_rb>())
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/Level/JumpPad/JumpPadLaunch", transform.position);
            
            Singleton<PPRHD_player_locomotion_rb>.Instance.AllowDoubleJump();
            
            // For a targeted jump, motion and crouch are cleared and both velocities zeroed first,
            // so the computed velocity alone decides the arc. VelocityChange then applies it
            // regardless of mass.
            if (jumpTarget)
            {
                Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();
                Singleton<PPRHD_player_locomotion_rb>.Instance.CustomCrouch(false);
                Singleton<PPRHD_player_locomotion_rb>.Instance.rb.linearVelocity = Vector3.zero;
                Singleton<PPRHD_player_locomotion_rb>.Instance.rb.angularVelocity = Vector3.zero;
                
                Vector3 d =
                    Projectile.VelocityByHeight(Singleton<PPRHD_player_locomotion_rb>.Instance.transform.position,
                        jumpTarget.transform.position, 5);
                Singleton<PPRHD_player_locomotion_rb>.Instance.rb.AddForce(d, ForceMode.VelocityChange);
            }
            else
            {
                // Without a target, the player gets ForceAmount straight up as a velocity change;
                // for example, 100 adds 100 units per second of upward velocity.
                Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();
                Singleton<PPRHD_player_locomotion_rb>.Instance.rb.AddForce(Vector3.up * ForceAmount, ForceMode.VelocityChange);
            }
        }
    }

    [SLevelScript(Category = "Objects")]
    public void ActivateJumpPad()
    {
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ElectricSparkOnce_Light, jumpField.transform.position,
            Vector3.up);
        jumpField.SetActive(true);
        GameSoundsExtensions.PlayOneShot(Sfx.PROTOTYPE_Level_PowerOn, transform.position);
        state.Activated = true;
        UpdateLights();
    }

    public void DeactivateJumpPad()
    {
        jumpField.SetActive(false);
        state.Activated = false;
        UpdateLights();
    }
    
    private void OnDrawGizmosSelected()
    {
        if (jumpTarget)
        {
            Gizmos.DrawSphere(jumpTarget.transform.position, 1);
        }
    }

    private void UpdateLights()
    {
        if (state.Activated)
        {
            lightOn.gameObject.SetActive(true);
            lightOff.gameObject.SetActive(false);
        }
        else
        {
            lightOn.gameObject.SetActive(false);
            lightOff.gameObject.SetActive(true);
        }
    }

    #region Save/Load
    public Type SavedDataType => typeof(State);
    public bool DontSave => state.NotTriggered;

    public object Save()
    {
        return state;
    }

    /// <summary>
    /// Replaces the state wholesale and reapplies it, so an activated pad replays its sparks and
    /// power-on sound on load.
    /// </summary>
    public void Load(object data)
    {
        state = (State)data;
        
        if (state.Activated)
        {
            ActivateJumpPad();
        }
        else
        {
            DeactivateJumpPad();
        }
    }

    [Serializable]
    public class State
    {
        public bool Activated;
        public bool NotTriggered => !Activated;
    }

    #endregion
}
