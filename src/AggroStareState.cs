/*
 * Keeps the agent turned toward the player and builds an aggro value while the player is within
 * aggroDistance and the look-at trigger reports looking, and drains it otherwise. When the value
 * passes 3 the state runs nextStateAfterAggroed; when it drains to zero it stops the looping sound
 * and runs nextStateReturnToPiece. The shaker strength and an FMOD loop attached to the agent
 * follow this build-up. OnAgentStart must run before the first OnUpdate because it fetches the
 * look-at trigger, the shaker and the sound instance. Once the agent has been aggroed, IsTriggered
 * never reports true again.
 */
using System;
using AI;
using AI.Agents;
using AI.Behaviours;
using FMODUnity;
using UnityEngine;

public class AggroStareState : TriggerableAIState 
{
    public float aggroDistance = 15f;
    public PPRHD_AI_State nextStateAfterAggroed;
    public PPRHD_AI_State nextStateReturnToPiece;

    private float _aggroAmount;
    /// <summary>
    /// Set once aggro passes 3 or MakeMeAggroed is called, and never cleared here, so it blocks
    /// IsTriggered for the rest of the agent's life.
    /// </summary>
    private bool _aggroedOnce;

    public string aggroSoundLoop;
    private FMOD.Studio.EventInstance _aggroSoundLoopInstance;
    private PPRHD_LookAtTrigger _lookAtTrigger;
    private SimpleShaker _shaker;
    private bool _isAggroing;

    public override PPRHD_AI_State Type => PPRHD_AI_State.AggroStareState;
    protected override bool IsCooldownScaledByTempo => false;

    public override void OnAgentStart()
    {
        base.OnAgentStart();
        _lookAtTrigger = Agent.GetComponent<PPRHD_LookAtTrigger>();
        _shaker = Agent.GraphicsTransform.GetComponent<SimpleShaker>();
        _aggroSoundLoopInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(aggroSoundLoop, Agent.transform);
    }

    public override void OnEnter(params object[] args)
    {
        ((AggroEnemy)Agent).TargetTransform = Player.transform;
        // Cleared again in OnExit.
        Animator.SetBool("isStaring", true);
        base.OnEnter(args);
    }

    public void MakeMeAggroed()
    {
        _aggroedOnce = true;
        // 999 is far past the threshold of 3, so the shaker runs at full strength until OnExit
        // resets the value to 0.
        _aggroAmount = 999f;
        RunState(nextStateAfterAggroed);
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        if (_aggroSoundLoopInstance.isValid())
            _aggroSoundLoopInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(Agent.gameObject));
        Agent.RotateAgentInstant(Player.transform.position);
        // Lerp clamps its factor to 0..1, so aggro 1.5 gives 1 and anything at or above 3 gives
        // the maximum of 2.
        _shaker.multiplier = Mathf.Lerp(0f, 2, _aggroAmount / 3);
        
        if (Vector3.Distance(Agent.transform.position, Player.transform.position) < aggroDistance && _lookAtTrigger.isLooking)
        {
            // _isAggroing keeps the loop from being restarted every frame while aggro builds.
            if (_aggroSoundLoopInstance.isValid() && !_isAggroing)
            {
                _isAggroing = true;
                _aggroSoundLoopInstance.start();
            }
            _aggroAmount += Time.deltaTime;
            if (_aggroAmount > 3f)
            {
                if (!_aggroedOnce)
                {
                    _aggroedOnce = true;
                }
                RunState(nextStateAfterAggroed);
            }
        }
        else
        {
            // The value can end slightly below zero after the last step, which the check below
            // catches in the same frame. On entry the value is 0, so if the player is out of range
            // or not looking on the first update, the state leaves at once.
            if (_aggroAmount > 0) _aggroAmount -= Time.deltaTime;

            if (_aggroAmount <= 0)
            {
                _isAggroing = false;
                if (_aggroSoundLoopInstance.isValid())
                {
                    _aggroSoundLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
                RunState(nextStateReturnToPiece);
            }
        }
    }
    
    public override void OnExit()
    {
        Animator.SetBool("isStaring", false);
        base.OnExit();
        // Each entry starts from zero aggro.
        _aggroAmount = 0f;
        _shaker.multiplier = 0f;
        if (_aggroSoundLoopInstance.isValid())
        {
            _aggroSoundLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    public override bool IsTriggered()
    {
        if (Agent.Sensor.IgnoreEverything)
            return false;

        if (_aggroedOnce)
            return false;

        // No retrigger while already staring or while falling, in pain, hiding or stunned.
        if (Agent.CurrentStateType == PPRHD_AI_State.AggroStareState ||
            Agent.CurrentStateType == PPRHD_AI_State.Fall ||
            Agent.CurrentStateType == PPRHD_AI_State.Pain ||
            Agent.CurrentStateType == PPRHD_AI_State.Hide ||
            Agent.CurrentStateType == PPRHD_AI_State.Stun)
            return false;

        // Only distance matters here; whether the player is looking is checked each frame in
        // OnUpdate.
        if (Vector3.Distance(Agent.transform.position, Player.transform.position) < aggroDistance)
            return true;

        return false;
    }

    public override void OnAgentDied()
    {
        base.OnAgentDied();
        if (_aggroSoundLoopInstance.isValid())
        {
            _aggroSoundLoopInstance.release();
            _aggroSoundLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
            
    }
    
}
