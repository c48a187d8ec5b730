/*
 * Zombie melee enemy that adds a dash (Attack2) to the chase. Chase counts a dash cooldown and,
 * once it has elapsed and the target is within DashDistance, switches to Attack2. TryDashAction
 * cancels the dash if the path is blocked; otherwise it disables the NavMeshAgent, faces the
 * target and fires the Dash trigger. EnableMeleeCol and DisableMeleeCol switch the dash hitbox and
 * restore the agent, and Attack2 returns to Chase once DashFinished is set. An FMOD engage sound
 * plays during Chase.
 */
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using DALDELOR.Scripts;
using UnityEngine;
using UnityTimer;

public class PPRHD_AI_Zombie : PPRHD_AI_MeleeBase
{
    [Header("Zombie")]
    
    public PPRHD_AI_MeleeCollider DashMeleeCollider;
    
    public float DashDistance = 3f;

    private float chaseTimerBeforeFistDash;
    
    private bool dashOnCooldown;
    
    public float DashTime = 1f;
    
    public float DashCooldownTime = 10f;

    /// <summary>
    /// Counts up only during Chase and resets when a dash starts; with DashCooldownTime 10, a dash
    /// needs 10 seconds of chase time.
    /// </summary>
    public float dashCooldownTimer = 0f;

    private bool boosted;

    private float boostedCooldowned;
    
    private bool DashFinished;

    private EventInstance engageSoundInstance;

    /// <summary>
    /// Copied in Start, after Awake has set the offset, so BoostSpeed can restore it.
    /// </summary>
    private Vector3 randomChaseOffsetAroundTargetStored;
    
    protected override void Awake()
    {
        base.Awake();

        engageSoundInstance = GameSounds.Instance.CreateInstance(SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Engage));
        
        // Damage taken during an unfinished dash ends it and re-enables the agent.
        _health.OnDamaged.AddListener((PPRHD_Damage damage) =>
        {
            if (!DashFinished)
            {
                DisableMeleeCol();
            }
        });
        
        // A melee hit ends the dash without re-enabling the agent.
        _health.OnHitByMelee.AddListener(() =>
        {
            DashMeleeCollider.gameObject.SetActive(false);
            DashFinished = true;
        });
    }

    private void Start()
    {
        randomChaseOffsetAroundTargetStored = randomChaseOffsetAroundTarget;
    }

    protected override void StateHandler()
    {
        base.StateHandler();

        if (CurrentState == PPRHD_AI_State.Attack2)
        {
            STATE_DashAttack_Update();
        }
    }

    protected override void StartStates(PPRHD_AI_State state)
    {
        base.StartStates(state);

        if (state == PPRHD_AI_State.Attack2)
        {
            STATE_DashAttack_Start();
        }
    }

    protected override void EndStates(PPRHD_AI_State state)
    {
        base.EndStates(state);
        
        if (state == PPRHD_AI_State.Attack2)
        {
            STATE_DashAttack_End();
        }
    }

    protected override void STATE_Chase_Start()
    {
        base.STATE_Chase_Start();

        engageSoundInstance.start();
    }

    protected override void STATE_Chase_Update()
    {
        engageSoundInstance.set3DAttributes(transform.position.To3DAttributes());
        
        
        chaseTimerBeforeFistDash += Time.deltaTime;
        
        // Once elapsed, the cooldown waits, checking range each frame, until the target is close
        // enough.
        if (dashCooldownTimer >= DashCooldownTime)
        {
            if (Vector3.Distance(transform.position, TargetTransform.position) <= DashDistance)
            {
                dashCooldownTimer = 0;
                RunState(PPRHD_AI_State.Attack2);
            }
        }
        else
        {
            dashCooldownTimer += Time.deltaTime;
        }
        
        base.STATE_Chase_Update();
    }

    /// <summary>
    /// Doubles speed and drops the chase offset for 5 seconds via UnityTimer, then halves speed and
    /// restores the offset; the boosted flag prevents stacking.
    /// </summary>
    private void BoostSpeed()
    {
        if (boosted)
        {
            return;
        }
        Debug.Log("Boosted");
        boosted = true;
        
        MovingSpeed *= 2f;
        randomChaseOffsetAroundTarget = Vector3.zero;
        Timer.Register(5f, () =>
        {
            randomChaseOffsetAroundTarget = randomChaseOffsetAroundTargetStored;
            boosted = false;
            
            MovingSpeed *= 0.5f;
        });
    }
    
    protected override void STATE_Chase_End()
    {
        base.STATE_Chase_End();
        engageSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
    }

    private void STATE_DashAttack_Start()
    {
        DashFinished = false;
        
        TryDashAction();
    }

    public void TryDashAction()
    {
        // Aims at a navmesh point sampled within 10 of the target.
        Vector3 direction = SampleNavMeshPoint(10f, TargetTransform.position) - transform.position;
    
        RaycastHit hit;
        // A blocked dash is cancelled by marking it finished, so the next update returns to Chase.
        if (EasyRaycastVisualizer3D.SphereCast(transform.position + Vector3.up, 1f, direction, out hit, DashDistance,LayerMask.GetMask("Default", "PPRHD_Dynamic")))
        {
            DashFinished = true;
            return; //attack was canceled
        }
        
        // AddOnce: the first target damaged turns the hitbox off, so a dash hits only once.
        DashMeleeCollider.OnDamagedAnything.AddOnce((GameObject o) => DashMeleeCollider.gameObject.SetActive(false));
        
        _navMeshAgent.destination = transform.position;
        // The agent stays off until DisableMeleeCol.
        _navMeshAgent.enabled = false;
        
        transform.forward = direction;
        
        _animator.SetTrigger("Dash");
    }

    private void EnableMeleeCol()
    {
        DashMeleeCollider.gameObject.SetActive(true);

        // For the player, its last grounded position is used, then moved one unit back along the
        // zombie's facing; DOTween moves the zombie there in 0.14 s, and SetLink kills the tween
        // with the GameObject.
        Vector3 pos = TargetTransform.position;

        if (TargetTransform == player.transform)
        {
            pos = player.lastGroundedPos;
        }

        pos += transform.forward * -1;
        
        transform.DOMove(SampleNavMeshPoint(5f, pos), 0.14f).SetLink(gameObject);
    }

    private void DisableMeleeCol()
    {
        // The agent is left off while falling.
        if (CurrentState != PPRHD_AI_State.Fall)
        {
            _navMeshAgent.enabled = true;
        }
        
        DashMeleeCollider.gameObject.SetActive(false);
        DashFinished = true;
    }

    private void adr(GameObject o)
    {
        DashMeleeCollider.gameObject.SetActive(false);
    }
    
    private void STATE_DashAttack_Update()
    {
        
        if (DashFinished)
        {
            RunState(PPRHD_AI_State.Chase);
            return;
        }

    }

    private void STATE_DashAttack_End()
    {
        
    }

    private void OnDestroy()
    {
        engageSoundInstance.stop(STOP_MODE.IMMEDIATE);
    }

    protected override void STATE_Pain_Start()
    {
        base.STATE_Pain_Start();
        
        // When hit by anything other than the player, the dash hitbox may also damage AI.
        if (_health.LastAttacker != null && _health.LastAttacker != player.gameObject)
        {
            DashMeleeCollider.EnableAIDamage();
        }
    }

    /// <summary>
    /// A normal melee hit plus large blood particles half a unit up and one unit ahead, pointing
    /// back.
    /// </summary>
    public void AtackAction_FAKE()
    {
        AttackAction();
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBig, transform.position + Vector3.up * 0.5f + transform.forward, transform.forward * -1);
    }
}
