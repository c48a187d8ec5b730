/*
 * Manages a collectible that the player gets by touching it, by being pulled toward them, or by
 * standing near it while it lies on the ground, or that is sent to the player after a long fall.
 * Every route ends in ConsumePickUp. It applies the effect chosen by PprhdPickupType to the
 * player's health, armor, inventory, weapons, abilities or buffs, then shows feedback, raises the
 * pickup events, and destroys the object or returns it to the pool. Idle items spin and bob
 * through DOTween, and EnableRB switches between that kinematic mode and a physics-driven one.
 * Save stores the position, rotation and physics mode once, and Load restores them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Extensions;
using Gameplay;
using Progress;
using Saves;
using Sigtrap.Relays;
using UnityEngine;
using UnityEngine.Events;
using DALDELOR.Scripts.ToolsEngine;
using UnityTimer;
using Zenject;
using Characters.Stats;

/// <summary>
/// Savable false makes DontSave true. Poolable items are recycled through Pool.Instance instead of
/// being destroyed, and OnEnable re-arms their timers on each reuse.
/// </summary>
[RequireComponent(typeof(ToBeSaved))]
public class PPRHD_ItemPickup : BaseBehaviour, ISavable, IPoolablePPRHD
{
    public bool
        Savable = true,
        Poolable;

    [Inject] private IGameProfile _gameProfile;
    [Inject] private ISteam _steam;
    public PPRHD_ItemPickupType PprhdPickupType;
    public float distanceToPlayerToStartMagnet = 25;
    public float distanceToPlayerToStartMagnetRB = 25;

    /// <summary>
    /// Quantity used by ConsumePickUp. It is cast to int for ammo. The weapon pickups that grant a
    /// fixed ammo count do not read it. For coins it is overwritten with 1 outside survival mode.
    /// </summary>
    public float amount;

    private bool _meRB;

    /// <summary>
    /// When true, the item gets no spin or bob tweens, and FixedUpdate collects it whenever the
    /// player is within 1.5 units, with no trigger contact needed.
    /// </summary>
    public bool lyingOnGround;

    private PPRHD_player_locomotion_rb _player;
    private PPRHD_player_weapon_manager _weapons;
    private PPRHD_player_inventory _inventory;
    private PPRHD_player_ability_manager _abilities;

    public bool pickupMessageFast;
    /// <summary>
    /// Suppresses the screen flash that ConsumePickUp otherwise plays for every pickup.
    /// </summary>
    public bool NoFlash;
    
    /// <summary>
    /// Set by _start_magnet. While it and _canBeMagneted are both true, FixedUpdate pulls the item
    /// toward the player and TryFallRescue stays off. OnTriggerEnter also skips its full-ammo
    /// check.
    /// </summary>
    [HideInInspector] public bool isMagneting = false;
    private Rigidbody _rigidbody;

    /// <summary>
    /// Предмет может притягиваться (нужно для подбора предметов сразу после дропа, ожидание коллизий)
    /// </summary>
    private bool _canBeMagneted = false;
    
    /// <summary>
    /// Shown by DrawPickupLog for every non-coin type. For buff_random it is replaced by the rolled
    /// buff's message.
    /// </summary>
    public string PickupMessage = "null";
    public List<MELDEVO_Action> OnPickup_PPRHD_actions = new List<MELDEVO_Action>();

    public bool spawnedOnMyOwn;

    /// <summary>
    /// Seconds before the item shrinks away. Zero or a negative value turns expiry off.
    /// </summary>
    public float timeToDestroy;
    /// <summary>
    /// Cancelled before each re-register so each item has at most one pending expiry. It is also
    /// cancelled in OnDespawned and OnDestroy.
    /// </summary>
    private Timer DestroyTimer;
    /// <summary>
    /// Kept so OnDespawned can stop a shrink that is already running.
    /// </summary>
    private Tweener _destroyScaleTween;
    
    /// <summary>
    /// Both this event and the relay fire after the effect and feedback, but before the object is
    /// destroyed or despawned.
    /// </summary>
    public UnityEvent OnItemPickedUp;
    public Relay OnItemPickedUpRelay = new Relay();

    public bool IsMeRB
    {
        get => _meRB;
        set => _meRB = value;
    }

    /// <summary>
    /// Reset to magnetStartSpeed when the pull starts, then raised by magnetAcceleration each
    /// second. With the defaults 10 and 12, the speed is 16 after half a second.
    /// </summary>
    private float magnetSpeed = 10f;
    public float magnetStartSpeed = 10f;
    public float magnetAcceleration = 12f;
    
    /// <summary>
    /// Idle animations from RunAnimations. KillAllDTWAnims kills only moveTween, so the spin
    /// continues while the item is pulled or physics-driven. OnDestroy's DOKill stops both.
    /// </summary>
    private TweenerCore<Quaternion, Vector3, QuaternionOptions> rotationTween;
    private TweenerCore<Vector3, Vector3, VectorOptions> moveTween;
    private Sequence _sequence;
    
    public bool canBePickedUp = true;

    /// <summary>
    /// Turns on or off every Collider on this object, trigger or not, so trigger contact with the
    /// player follows the flag.
    /// </summary>
    public void MakePickable(bool pickable)
    {
        canBePickedUp = pickable;
        if(pickable)
        {
            foreach (var collider in GetComponents<Collider>())
            {
                collider.enabled = true;
            }
        }
        else
        {
            foreach (var collider in GetComponents<Collider>())
            {
                collider.enabled = false;
            }
        }
    }
    /// <summary>
    /// Pooled items fetch the Rigidbody in Awake. Construct fetches it again for every item.
    /// </summary>
    private void Awake()
    {
        if (Poolable)
            _rigidbody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Starts the idle spin and bob unless the object is being created during prewarming.
    /// </summary>
    protected override void Construct()
    {
        _rigidbody = GetComponent<Rigidbody>();
        if (!IsPrewarming)
        {
            RunAnimations();
        }
    }

    /// <summary>
    /// Each reactivation of a pooled item re-arms the 0.15 s magnet delay and the expiry timer,
    /// because OnDespawned cleared both.
    /// </summary>
    private void OnEnable()
    {
        if (Poolable)
        {
            // With UnityTimer's arguments, false means not looped, true means real time that
            // ignores Time.timeScale, and this is the owner that the timer is tied to.
            Timer.Register(0.15f, () => { _canBeMagneted = true; }, null, false, true, this);
            StartDestroyTimer();
        }
    }

    /// <summary>
    /// Needs PPRHD_player_locomotion_rb.Instance to exist by now. FixedUpdate and ConsumePickUp use
    /// the cached player components without null checks.
    /// </summary>
    private void Start()
    {
        _player = PPRHD_player_locomotion_rb.Instance;
        _weapons = _player.GetComponent<PPRHD_player_weapon_manager>();
        _inventory = _player.GetComponent<PPRHD_player_inventory>();
        _abilities = _player.GetComponent<PPRHD_player_ability_manager>();

        Timer.Register(0.15f,
            () => { _canBeMagneted = true; }, null, false, true, this);

        // Non-pooled items start expiry here. Pooled ones already started it in OnEnable.
        if (!Poolable)
            StartDestroyTimer();
    }

    /// <summary>
    /// When the timer fires, the item scales to zero linearly over 1 second, then is destroyed or
    /// despawned.
    /// </summary>
    private void StartDestroyTimer()
    {
        if (timeToDestroy <= 0)
        {
            return;
        }

        DestroyTimer?.Cancel();
        DestroyTimer = Timer.Register(timeToDestroy, () =>
        {
            _destroyScaleTween = transform.DOScale(Vector3.zero, 1).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (!Poolable)
                    Destroy(gameObject);
                else
                    OnDespawned();
            });
        });
    }

    public void EnableCanBeMagneted()
    {
        _canBeMagneted = true;
    }

    /// <summary>
    /// Arms a one-shot rescue. The height is the drop that triggers it, measured from the current
    /// y.
    /// </summary>
    public void EnableFallRescue(float height)
    {
        _fallRescueHeight = height;
        _fallStartY = transform.position.y;
    }

    /// <summary>
    /// Tracks only a continuous fall. Any step where the vertical velocity is above -0.5 moves the
    /// start point to the current y. Example: height 20 and a fall starting at y 5 triggers at y
    /// -15, because 5 - (-15) = 20. The item then jumps to the player and is consumed, and the
    /// height is zeroed so it cannot fire again.
    /// </summary>
    private bool TryFallRescue()
    {
        // The rescue stays off when not armed, while the item is being pulled, while it is
        // kinematic, or when no player is cached.
        if (_fallRescueHeight <= 0 || isMagneting || _rigidbody.isKinematic || !_player)
            return false;

        float currentY = _rigidbody.position.y;
        if (_rigidbody.linearVelocity.y > -FallRescueStopSpeed)
        {
            _fallStartY = currentY;
            return false;
        }

        if (_fallStartY - currentY < _fallRescueHeight)
            return false;

        _fallRescueHeight = 0;
        // The item is moved onto the player before consuming, so position-based pickup sounds play
        // at the player.
        transform.position = _player.transform.position;
        ConsumePickUp();
        return true;
    }

    /// <summary>
    /// Spins 360 degrees around y every 2.5 s and bobs 0.5 units up and down over 1 s. Both loop
    /// forever relative to the current transform.
    /// </summary>
    private void RunAnimations()
    {
        if (!lyingOnGround)
        {
            rotationTween = transform.DORotate(new Vector3(0, 360, 0), 2.5f, RotateMode.Fast)
                .SetRelative().SetLoops(-1, LoopType.Restart)
                .SetEase(Ease.Linear);

            moveTween = transform.DOMove(new Vector3(0, 0.5f), 1).SetEase(Ease.InOutCubic).SetRelative()
                .SetLoops(-1, LoopType.Yoyo);
        }
    }
    /// <summary>
    /// Passing true kills the bob, makes the body dynamic, and enables the solid sphere colliders
    /// and the trail. Passing false first records position and rotation as the save snapshot, then
    /// does the reverse. Trigger colliders are left alone, so pickup still works. A TrailRenderer
    /// must be present.
    /// </summary>
    public void EnableRB(bool enable = true)
    {
        if(enable)
        {
            KillAllDTWAnims();
        }
        else
        {
            // This snapshot leaves UseRigidbody false, which matches the kinematic mode being set
            // in this branch.
            _initialState = new State
            {
                Position = transform.position,
                Rotation = transform.eulerAngles
            };
            // Velocity is cleared while the body is still dynamic, just before it turns kinematic.
            if (_rigidbody.linearVelocity.magnitude < .01 && !_rigidbody.isKinematic)
                _rigidbody.linearVelocity = Vector3.zero;
        }

        _rigidbody.isKinematic = !enable;
        
        foreach (var collider in GetComponents<SphereCollider>())
        {
            if(!collider.isTrigger)
                collider.enabled = enable;
        }

        GetComponent<TrailRenderer>().enabled = enable;
    }

    /// <summary>
    /// Ignored during the first 0.15 s after spawn or reuse, unless EnableCanBeMagneted was called.
    /// </summary>
    public void start_magnet()
    {
        if(_canBeMagneted)
            _start_magnet();
    }

    private void _start_magnet()
    {
        KillAllDTWAnims();
        magnetSpeed = magnetStartSpeed;
        isMagneting = true;
    }
    
    private void KillAllDTWAnims()
    {
        moveTween?.Kill();
    }

    private bool CanSeePlayer()
    {
        Vector3 start = transform.position;
        Vector3 end = _player.transform.position + Vector3.up;
        return Physics.Linecast(start, end, out var hit, LayerMask.NameToLayer("PPRHD_Player"));
    }

    /// <summary>
    /// Each physics step runs in this order: settle tiny velocities, try the fall rescue, pull
    /// toward the player, check nearness for ground items. The returns stop an item from being
    /// consumed twice in one step.
    /// </summary>
    private void FixedUpdate()
    {
        // Speeds below 0.01 are snapped to zero so a resting body stops drifting.
        if (_rigidbody.linearVelocity.magnitude < .01 && !_rigidbody.isKinematic)
            _rigidbody.linearVelocity = Vector3.zero;
        
        if (TryFallRescue())
            return;

        if (_canBeMagneted && isMagneting)
        {
            // Time.deltaTime returns the fixed step inside FixedUpdate. With a 0.02 s step and
            // speed 10, the item covers 20% of the remaining gap. Slerp clamps t at 1, so once the
            // speed passes 50 the item snaps onto the player.
            magnetSpeed += magnetAcceleration * Time.deltaTime;
            transform.position = Vector3.Slerp(transform.position, _player.transform.position,
                Time.deltaTime * magnetSpeed);

            // The item is collected within 1 unit of the player's pivot.
            if (Vector3.Distance(transform.position, _player.transform.position) <= 1)
            {
                ConsumePickUp();
                return;
            }
        }

        if (lyingOnGround && Vector3.Distance(transform.position, _player.transform.position) <= 1.5f)
        {
            ConsumePickUp();
        }
    }
    
    /// <summary>
    /// Reacts to any collider that has the player component on itself or a parent.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        var player = other.GetComponentInParent<PPRHD_player_locomotion_rb>();
        if (!player) return;
        
        // Pistol and shotgun ammo stays in place while that resource is at its maximum, unless it
        // is already being pulled in.
        if (!isMagneting && PprhdPickupType == PPRHD_ItemPickupType.pistol_ammo &&
            PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ammo_pistol) >=
            PPRHD_player_inventory.Instance.GetMaxResourceAmount(PPRHD_ResourceType.ammo_pistol))
            return;
        if (!isMagneting && PprhdPickupType == PPRHD_ItemPickupType.shotgun_ammo &&
            PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ammo_shotgun) >=
            PPRHD_player_inventory.Instance.GetMaxResourceAmount(PPRHD_ResourceType.ammo_shotgun))
            return;
        foreach (var action in OnPickup_PPRHD_actions)
        {
        }

        ConsumePickUp();
    }

    /// <summary>
    /// Applies the effect for the type, flashes the screen unless NoFlash, logs the pickup, raises
    /// the events, and removes the item. Types not listed here still get the feedback and removal.
    /// </summary>
    void ConsumePickUp()
    {
        var message = PickupMessage;
        switch (PprhdPickupType)
        {
            case PPRHD_ItemPickupType.health:
                _player.Health.Heal(amount);
                _player.StatusEffectManager.TryExtinguishFire();
                break;
            case PPRHD_ItemPickupType.health_shard:
                _player.Health.Heal(amount, allowOverHeal : true);
                _player.StatusEffectManager.TryExtinguishFire();
                break;
            case PPRHD_ItemPickupType.armorDefault:
                _player.Armor.Pickup(PprhdPickupType, amount);
                Sfx.Player_PickupAmmoSuper.PlayOneShot();
                break;
            case PPRHD_ItemPickupType.coin:
                // With no survival mode, or with it disabled, every coin counts as 1 before the
                // upgrade stat multiplies it. For example, a stat value of 2 adds 2 coins.
                if (Survival.SurvivalMode.Instance == null || !Survival.SurvivalMode.Instance.IsEnabled)
                    amount = 1;
                _inventory.AddResourceAmount(PPRHD_ResourceType.coins, amount * Characters.Stats.StatType.NormalClips_Amount_Upgrade.Value());
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);

                break;
            case PPRHD_ItemPickupType.gold_coin:
                _inventory.AddResourceAmount(PPRHD_ResourceType.gold_coins, amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;
            case PPRHD_ItemPickupType.pistol_ammo:
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSimple", transform.position);
                break;
            case PPRHD_ItemPickupType.shotgun_ammo:
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_pistol:
                _weapons.PickUp(PPRHD_weapon_type.Pistol);
                // Weapon pickups grant a fixed starting ammo count rather than amount. The railgun
                // is the exception and uses amount.
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_pistol, 50);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_shotgun:
                _weapons.PickUp(PPRHD_weapon_type.Shotgun);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_shotgun, 15);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_machinegun:
                _weapons.PickUp(PPRHD_weapon_type.MachineGun);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, 500);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.ammo_machinegun_mid:
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_machinegun, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_railgun:
                _weapons.PickUp(PPRHD_weapon_type.RailGun);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.ammo_railgun_mid:
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_railgun, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_grenades:
                _weapons.PickUp(PPRHD_weapon_type.Grenades);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, 5);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.ammo_grenades_small:
                _weapons.PickUp(PPRHD_weapon_type.Grenades);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_grenades, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_rocketlauncher:
                _weapons.PickUp(PPRHD_weapon_type.RocketLauncher);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, 15);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_nuke:
                _weapons.PickUp(PPRHD_weapon_type.Nuke);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_nuke, 3);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.ammo_nuke:
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_nuke, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.ammo_rocketlauncher_small:
                _inventory.AddResourceAmount(PPRHD_ResourceType.ammo_rockets, (int) amount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                break;
            case PPRHD_ItemPickupType.wpn_pencil:
                _weapons.PickUp(PPRHD_weapon_type.Pencil);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ink, 999);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupAmmoSuper", transform.position);
                _abilities.Unlock(AbilityType.Pencil_Bomb);
                _abilities.Unlock(AbilityType.Pencil_Erase);
                _abilities.Unlock(AbilityType.Pencil_Use);
                break;
            case PPRHD_ItemPickupType.blood:
                // If the player's blood is zero or less, 10 is granted instead of amount. Amount 3
                // on an empty pool therefore gives 10.
                var bloodAmount = amount;
                if (_inventory.GetResourceAmount(PPRHD_ResourceType.blood) <= 0)
                {
                    bloodAmount = 10;
                }

                _inventory.AddResourceAmount(PPRHD_ResourceType.blood, bloodAmount);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;
            // Adds coins equal to amount with no upgrade multiplier. It adds 2 blood, or 10 when
            // the blood pool is empty.
            case PPRHD_ItemPickupType.coin_blood:
                _inventory.AddResourceAmount(PPRHD_ResourceType.coins, amount);
                float bloodAmount2 = 2;
                if (_inventory.GetResourceAmount(PPRHD_ResourceType.blood) <= 0)
                {
                    bloodAmount2 = 10;
                }

                _inventory.AddResourceAmount(PPRHD_ResourceType.blood, bloodAmount2);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);

                break;
            case PPRHD_ItemPickupType.ability_heal:
                _abilities.Unlock(AbilityType.Heal);
                _inventory.AddResourceAmount(PPRHD_ResourceType.blood, 150);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.ability_stungrenades:
                _abilities.Unlock(AbilityType.Grenades);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.ability_firegrenades:
                _abilities.Unlock(AbilityType.FireGrenades);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.ability_scissors:
                _abilities.Unlock(AbilityType.Scissors);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.ability_targets:
                _abilities.Unlock(AbilityType.Targets);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            // Each pencil drawing pickup grants the pencil, unlocks one drawing mode and equips
            // the pencil. Only vandalism also adds ink.
            case PPRHD_ItemPickupType.pencilAbility_reality:
                _weapons.PickUp(PPRHD_weapon_type.Pencil);
                _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.RealityHacker);
                _weapons.Equip(PPRHD_weapon_type.Pencil);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.pencilAbility_vandalism:
                _weapons.PickUp(PPRHD_weapon_type.Pencil);
                _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.Vandalism);
                _inventory.AddResourceAmount(PPRHD_ResourceType.ink, 10);
                _weapons.Equip(PPRHD_weapon_type.Pencil);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.pencilAbility_bombs:
                _weapons.PickUp(PPRHD_weapon_type.Pencil);
                _weapons.Get<PPRHD_WPN_Pencil>().UnlockDrawing(PPRHD_Pencil_mode.Bombs);
                _weapons.Equip(PPRHD_weapon_type.Pencil);
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
                break;

            case PPRHD_ItemPickupType.key_blue:
                GameSounds.Instance.PlayOneShot("event:/SFX/Level/Keycard/KeycardPickup", transform.position);
                _inventory.AddResourceAmount(PPRHD_ResourceType.key_blue, 1);
                break;
            case PPRHD_ItemPickupType.key_red:
                GameSounds.Instance.PlayOneShot("event:/SFX/Level/Keycard/KeycardPickup", transform.position);
                _inventory.AddResourceAmount(PPRHD_ResourceType.key_red, 1);
                break;
            case PPRHD_ItemPickupType.key_yellow:
                GameSounds.Instance.PlayOneShot("event:/SFX/Level/Keycard/KeycardPickup", transform.position);
                _inventory.AddResourceAmount(PPRHD_ResourceType.key_yellow, 1);
                break;
            case PPRHD_ItemPickupType.buff_damage:
            case PPRHD_ItemPickupType.buff_fire_rate:
            case PPRHD_ItemPickupType.buff_akimbo:
            case PPRHD_ItemPickupType.buff_invulnerability:
                // ToBuff maps these four pickup types to their buff.
                Gameplay.PlayerBuffs.Of(_player.gameObject).Apply(PprhdPickupType.ToBuff());
                break;
            case PPRHD_ItemPickupType.buff_random:
                // With no config, or a roll of None, no buff is applied and the default
                // PickupMessage is logged. The config's message may be null when the rolled buff
                // has no entry.
                var rolled = PlayerBuffsConfig.Instance != null
                    ? PlayerBuffsConfig.Instance.RollRandom()
                    : Gameplay.PlayerBuffType.None;
                if (rolled != Gameplay.PlayerBuffType.None)
                {
                    Gameplay.PlayerBuffs.Of(_player.gameObject).Apply(rolled);
                    message = PlayerBuffsConfig.For(rolled)?.PickupMessage;
                }

                break;
        }
        if (!NoFlash)
            PPRHD_player_feedback.Instance.TOOLS_FlashScreenPickup();
        // Regular coins always log the running total labeled with the resource name. Gold coins
        // log it only outside survival mode, and log nothing inside it.
        if (PprhdPickupType == PPRHD_ItemPickupType.coin || PprhdPickupType == PPRHD_ItemPickupType.gold_coin)
        {
            var asGold = PprhdPickupType == PPRHD_ItemPickupType.gold_coin;
            if (!asGold || Survival.SurvivalMode.Instance == null || !Survival.SurvivalMode.Instance.IsEnabled)
            {
                var amountSpriteTag = Localization.LocalizationService.Localized(asGold ? "<sprite=6>" : "<sprite=5>");
                var resource = asGold ? PPRHD_ResourceType.gold_coins : PPRHD_ResourceType.coins;
                // The logged total is read after the add above, so it already includes this
                // pickup.
                var amountInTotal = _inventory.GetResourceAmount(resource).RoundToInt();
                PPRHD_player_feedback.Instance.DrawPickupLogTotal($"{resource}", $"{amountInTotal}{amountSpriteTag}");
            }
        }
        else
        {
            PPRHD_player_feedback.Instance.DrawPickupLog(message);
        }

        OnItemPickedUp?.Invoke();
        OnItemPickedUpRelay?.Dispatch();

        if (!Poolable)
            Destroy(gameObject);
        else
        {
            OnDespawned();
        }
    }

    /// <summary>
    /// Kills every tween on this transform, including spin, bob and shrink, and cancels expiry so
    /// neither touches a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        transform.DOKill();

        DestroyTimer?.Cancel();
    }

    public System.Type SavedDataType => typeof(State);
    public bool DontSave => !Savable;

    /// <summary>
    /// The snapshot is taken once, at the first Save or at EnableRB(false), whichever comes first.
    /// Every later save returns that same object.
    /// </summary>
    public object Save()
    {
        if (_initialState == null)
        {
            _initialState = new State
            {
                Position = transform.position,
                Rotation = transform.eulerAngles,
                UseRigidbody = !_rigidbody.isKinematic
            };
        }

        return _initialState;
    }


    /// <summary>
    /// Items saved as physics-driven are raised 0.5 units before being placed. The offset is
    /// written into the passed State itself. EnableRB then restores the mode.
    /// </summary>
    public void Load(object data)
    {
        State state = (State) data;
        if (state.UseRigidbody)
        {
            state.Position += new Vector3(0, 0.5f);
        }

        transform.position = state.Position;
        transform.eulerAngles = state.Rotation;
        EnableRB(state.UseRigidbody);
    }

    /// <summary>
    /// A rescue height of 0 means off. The constant is the downward speed a step must exceed for
    /// the fall to keep counting.
    /// </summary>
    private float _fallRescueHeight;
    private float _fallStartY;
    private const float FallRescueStopSpeed = 0.5f;

    /// <summary>
    /// Null until the first Save or EnableRB(false).
    /// </summary>
    private State _initialState;

    public class State
    {
        public Vector3 Position;
        public Vector3 Rotation;
        public bool UseRigidbody;
    }

    /// <summary>
    /// Clears timers, the shrink, the magnet state, the fall rescue and the motion so a reused item
    /// starts fresh, then hands the object to the pool. Velocities are cleared only on a dynamic
    /// body.
    /// </summary>
    public void OnDespawned()
    {
        DestroyTimer?.Cancel();
        DestroyTimer = null;
        _destroyScaleTween?.Kill();
        _destroyScaleTween = null;

        _canBeMagneted = false;
        isMagneting = false;
        _fallRescueHeight = 0;

        if (_rigidbody && !_rigidbody.isKinematic)
        {
            _rigidbody.linearVelocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
        }

        TrailRenderer trail;
        // Clears the trail so a reused item does not draw a line from its old position.
        if (TryGetComponent(out trail))
            trail.Clear();

        Pool.Instance.Despawn(gameObject);
    }
}
