/*
 * Relays calls on an enemy's animator object to its parent aggro agent. It triggers attack states,
 * moves out of pain, plays sound-pack or FMOD sounds at the agent's position, and starts screen
 * shake. Awake must run before Start, because Start reads the agent's states to build the attack
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using AI.States;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_AI_AnimatorMethodsReplicator : MonoBehaviour
{
    private Animator _animator;
    private IAggroAgent _agent;
    public bool ZombieHackFix = false;
    /// <summary>
    /// AttackAction fires only the state equal to this value, so it must be set first; while it is
    /// null, nothing matches.
    /// </summary>
    [HideInInspector]
    public AttackState lastAttackState;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        // The agent may sit on this object or on any parent.
        _agent = GetComponentInParent<IAggroAgent>();
    }

    List<AttackState> _attackStates = new List<AttackState>();
    void Start()
    {
        // OfType skips null entries and any state that is not an AttackState.
        _attackStates.AddRange(_agent.AllStates.OfType<AttackState>());
    }

    public void AttackAction()
    {
        var player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        // A dead player cancels the attack. A missing player or missing health does not block it.
        if (player != null && player.Health != null && player.Health.IsDead)
        {
            return;
        }
        foreach (var attackState in _attackStates)
        {
            // The agent must also be grounded; an airborne agent skips the attack entirely.
            if (attackState == lastAttackState && _agent.IsGrounded)
            {
                attackState.AttackAction();
            }
        }
    }

    public void PainEnd()
    {
        // This avoids restarting the pain state's successor when the agent is already in it.
        if (_agent.CurrentState != _agent.GetState<PainState>().NextState)
        {
            _agent.RunState(_agent.GetState<PainState>().NextState);
        }
    }

    private void play_random_animation(string animation_name, int anim_count)
    {
        // The integer Random.Range excludes its upper bound, so anim_count 3 yields a suffix of 1,
        // 2 or 3, for example "hit_2".
        _animator.Play(animation_name + "_" + UnityEngine.Random.Range(1, anim_count + 1).ToString());
    }

    public void PlaySoundAttack()
    {
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Attack), _agent.Position);
    }

    public void PlaySoundDeath()
    {
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Death), _agent.Position);
    }

    public void PlaySoundGetHit()
    {
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.GetHit), _agent.Position);
    }

    public void PlaySoundIdle()
    {
        
    }

    public void PlaySoundFootstep()
    {
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Footstep), _agent.Position);
    }

    public void PlaySoundWarn()
    {
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Warn), _agent.Position);
    }

    /// <summary>
    /// The parent agent must be an AggroEnemy, since the as cast gives null for any other agent
    /// type.
    /// </summary>
    public void FlashBeforeAttack()
    {
        (_agent as AI.Behaviours.AggroEnemy).GetState<AttackState>().FlashBeforeAttack();
    }

    public void PlayeSoundPackSound(string soundName)
    {
        // Looks the sound up by name in the sound pack, whereas the next method uses the pack's
        // custom-sound lookup.
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetSound(soundName), _agent.Position);
    }

    public void PlayeCustomSound(string soundName)
    {
        GameSounds.Instance.PlayOneShot(_agent.SoundPack.TryGetCustomSound(soundName), _agent.Position);
    }


    public void PlayeCustomFMODSound(string soundName)
    {
        // The string is handed straight to the sound player as the event path, with no sound-pack
        // lookup.
        GameSounds.Instance.PlayOneShot(soundName, _agent.Position);
    }

    public void ShakeHandyHelper()
    {
        // Starts a continuous camera shake, then plays two fixed one-shot events at the agent's
        // position.
        Singleton<PPRHD_player_feedback>.Instance.ContShakeStart(7, 0.5f, new Vector3(0, 0, 0));
        GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/HandyHelper/DeathwaveSpawn", _agent.Position);
        GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/HandyHelper/PunchGroundImpact", _agent.Position);
    }
}
