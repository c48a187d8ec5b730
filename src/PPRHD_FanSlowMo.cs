/*
 * Spinning fan hazard. While IsRunning is true, Update turns the blade each frame at either normal
 * or slow speed. Blocker is enabled only at normal speed. The slow case holds when the player is
 * in slow motion, or is an Otherworlder whose Heal ability is running. OnTriggerEnter hits
 * whatever enters: the player is stopped, pushed and damaged unless the fan is slowed; AI agents
 * are damaged, sent into Fall and knocked back; other rigidbodies are only pushed. A per-transform
 * cooldown limits each object to one hit per HitCooldown seconds. FanStop ends all of this and
 * lets the blade wind down.
 */
using System.Collections.Generic;
using AI.Agents;
using DALDELOR.Scripts.Audio;
using Characters;
using Extensions;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Serialization;
using UnityTimer;

public class PPRHD_FanSlowMo : MonoBehaviour
{
    public Transform spiningPart;
    public GameObject Blocker;
    
#pragma warning disable FBD002
    public float DamageAmount = 5;
    public float PushForceAmount = 30;
    public float SpinSpeedNormal = 0.1f;
    public float SpinSpeedSlow = 0.025f;
    public float HitCooldown = 1f;
#pragma warning restore FBD002

    /// <summary>
    /// Time.time of the last accepted hit, keyed by the root transform that was hit; read and
    /// written only by CanHit.
    /// </summary>
    private readonly Dictionary<Transform, float> _lastHitTime = new();
    
    /// <summary>
    /// Passed to RotateAround as degrees per Update call, not scaled by deltaTime.
    /// </summary>
    private float SpinSpeed;
    private Vector3 PushDir;

    [FormerlySerializedAs("IsStopped")] public bool IsRunning;
    
    private bool IsFanSlowed
    {
        get
        {
            PPRHD_player_locomotion_rb player = Singleton<PPRHD_player_locomotion_rb>.Instance;

            if(player == null)
                return false;
            
            // Player slow motion slows the fan whatever the character type.
            if(player.IsInSlowMo) 
                return true;

            // Apart from slow motion, only an Otherworlder with Heal running slows the fan.
            if(player.CharacterType != CharacterType.Otherworlder)
                return false;
            
            PPRHD_ability_base healAbility =
                Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Heal);

            if(healAbility == null)
                return false;
            
            return healAbility.IsAbilityRunning;
        }
    }

    private bool CanHit(Transform root)
    {
        // A null root bypasses the cooldown and is always allowed.
        if(root == null)
            return true;

        // Example: HitCooldown 1 and last hit at 10.0. A touch at 10.6 is rejected, and the stamp
        // is not refreshed. A touch at 11.0 is accepted and the stamp becomes 11.0.
        if (_lastHitTime.TryGetValue(root, out var last) && Time.time - last < HitCooldown)
            return false;

        _lastHitTime[root] = Time.time;
        return true;
    }

    private void Start()
    {
    }
       
    public void FanStop()
    {
        IsRunning = false;

        // Update only sets Blocker while the fan is running, so after this it stays off.
        Blocker.SetActive(false);
        
        SoundEmitter soundEmitter = GetComponentInChildren<SoundEmitter>();
        if(soundEmitter != null)
            soundEmitter.Stop();
    }

    private void OnTriggerEnter(Collider other)
    {
        if(!IsRunning)
            return;
        
        PushDir = other.transform.position - transform.position;
        // The push is horizontal only. If the other object is straight above the fan, the
        // projection is zero and normalized yields a zero vector.
        PushDir = Vector3.ProjectOnPlane(PushDir, Vector3.up).normalized;
        
        if (other.GetComponentInParent<PPRHD_player_locomotion_rb>())
        {
            // While slowed, the player passes through unharmed, and the cooldown is not consumed.
            if(IsFanSlowed)
                return;

            if(!CanHit(Singleton<PPRHD_player_locomotion_rb>.Instance.transform))
                return;
            
            Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();
            // Impulse of one unit up plus PushForceAmount away from the fan; HitCooldown is also
            // passed as the call's duration argument.
            Singleton<PPRHD_player_locomotion_rb>.Instance.AddForceToPlayerNoControl(Vector3.up + (PushDir * PushForceAmount), ForceMode.Impulse, HitCooldown);
            Singleton<PPRHD_player_locomotion_rb>.Instance.Health.Damage(new PPRHD_Damage(DamageAmount));
        }
        
        else if(other.TryGetComponentInParent(out IAgent agent))
        {
            if(!CanHit(agent.Transform))
                return;
            
            agent.Health.Damage(new PPRHD_Damage(DamageAmount, transform.position, PushDir, PushForceAmount));

            // Fall is only started when not already active, so a second hit does not restart it.
            if(agent.CurrentState != PPRHD_AI_State.Fall)
                agent.RunState(PPRHD_AI_State.Fall);
            
            agent.Rigidbody.AddTorque(agent.Transform.right * 2f, ForceMode.Impulse);
            agent.Rigidbody.AddForce(agent.Transform.forward * 1.1f, ForceMode.Impulse);
            // VelocityChange ignores mass, so every agent gets the same speed change away from the
            // fan.
            agent.Rigidbody.AddForce(PushDir * PushForceAmount, ForceMode.VelocityChange);
        }
      
        else if (other.GetComponentInParent<Rigidbody>())
        {
            Rigidbody rb = other.GetComponentInParent<Rigidbody>();

            // The cooldown is keyed by the rigidbody's own transform.
            if(!CanHit(rb.transform))
                return;
            
            rb.AddForce((PushDir * PushForceAmount), ForceMode.VelocityChange);
        }
    }

    private void Update()
    {
        if(IsRunning)
        {
            if (IsFanSlowed)
            {
                SpinSpeed = SpinSpeedSlow;
                Blocker.SetActive(false);
            }
            else
            {
                SpinSpeed = SpinSpeedNormal;
                Blocker.SetActive(true); 
            }
        }
        else if(SpinSpeed > 0)
        {
            // Winds down at 50 per second. A small speed like 0.1 usually drops below zero in one
            // frame, and the next Update sets it to 0.
            SpinSpeed -= Time.deltaTime * 50;
        }
        else if(SpinSpeed < 0)
        {
            SpinSpeed = 0;
        }
        
        // Spins the part in place about its own up axis through its own position.
        spiningPart.transform.RotateAround(spiningPart.transform.position, spiningPart.transform.up, SpinSpeed);
    }
}
