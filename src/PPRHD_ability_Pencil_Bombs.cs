/*
 * Throws pencil bombs. Each use plays the draw animation and sound, spawns the bomb prefab at a
 * point checked against level geometry, and gives its rigidbody an impulse along the camera
 * forward. The maximum use count is three plus the bomb amount upgrade level; it is applied on
 * each level change through a UniRx subscription and again when the game loads. Helpers also
 * compute aim directions and a DOTween path that flies a rigidbody to a hit and detonates it.
 */
using System;
using DALDELOR.Scripts.ToolsEngine;
using UniRx;
using DG.Tweening;
using UnityEngine;
using Zenject;
using Characters.Stats;

public class PPRHD_ability_Pencil_Bombs : PPRHD_ability_pencil_base
{
    
    [SerializeField]private float _force = 0;
    [SerializeField] private Vector2 ThrowingForceRange = new Vector2(0, 10);
    [SerializeField] private GameObject _grenadePrefab;
    [SerializeField] private float _downThrowForceMultiplier = 0.3f;
    
    const float BombCenterHeight     = 0.5f;
    const float BombProbeRadius      = 0.5f;
    const float BombProbeSkin        = 0.05f;
    const float MinHorizontalThrowOffset = 1.3f;

    protected override float RestoreMultiplier =>   1 *
                                                    Characters.Stats.StatType.PencilBomb_RegenSpeed_Upgrade.Value();

    private Vector3 ThrowPoint => Player.PlayerCamera.transform.position + Player.PlayerCamera.transform.forward * 1.5f;
    public override AbilityType Type => AbilityType.Pencil_Bomb;

    protected override string UnequipClip => "Draw_Unequip";
    
    private void Start()
    {
        Characters.Stats.StatType.PencilBomb_Amount_Upgrade.GetStat().Level
            .Subscribe(UpgradeBombAmount)
            .AddTo(this);
    }

    private void UpgradeBombAmount(int lvl)
    {
        // Level 0 gives 3 bombs and level 2 gives 5.
        UpdateMaxUseCount(3 + lvl);
    }

    public override void StartAbility()
    {
        base.StartAbility();
        ThrowAGrenade(GetAimDirection());
    }

    private void ThrowAGrenade(Vector3 aimDirection)
    {
        _animator.Play("draw");

        CountDraw();
        GameSounds.Instance.PlayOneShot("event:/SFX/Weapons/PencilDraw");

        var grenade = Instantiate(_grenadePrefab, GetSafeThrowPoint(), Quaternion.identity);
        if (grenade.TryGetComponent(out PPRHD_DrawingAppear appear))
        {
            appear.Play();
        }

        grenade.TryGetComponent(out Rigidbody rb);

        EasyRaycastVisualizer3D.SphereCast(
            Player.PlayerCamera.transform.position + Player.PlayerCamera.transform.forward, 0.1f,
            Player.PlayerCamera.transform.forward, 20,
            LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI", "PPRHD_Explosives", "PPRHD_Doors"), QueryTriggerInteraction.UseGlobal, true);

        Vector3 direction = Player.PlayerCamera.transform.forward;
        // A downward pitch blends the force toward _downThrowForceMultiplier. With the default of
        // 0.3, a direction.y of -1 gives 0.3 times _force and -0.5 gives 0.65 times; level or
        // upward aims clamp to full force.
        float throwingForce =
            _force * Mathf.Lerp(1f, _downThrowForceMultiplier, Mathf.Clamp01(-direction.y));

        rb.isKinematic = false;
        rb.AddForce(direction * throwingForce, ForceMode.Impulse);
    }

    // When the throw point is nearly straight above/below the camera, push it
    // forward along the player's flat look direction so the bomb keeps a
    // minimum horizontal distance.
    private Vector3 GetDesiredThrowPoint()
    {
        Vector3 aimPoint = ThrowPoint;
        Vector3 toAim = aimPoint - Player.PlayerCamera.transform.position;
        toAim.y = 0f;
        // ThrowPoint is 1.5 units along the camera forward, so its flat distance is 1.5 times the
        // cosine of the pitch. Looking level gives 1.5 and no push; looking 60 degrees down gives
        // 0.75 and a push of 0.55.
        float horizontalDistance = toAim.magnitude;

        if (horizontalDistance < MinHorizontalThrowOffset)
        {
            Vector3 lookFlat = Vector3.ProjectOnPlane(Player.Orientation.forward, Vector3.up).normalized;
            aimPoint += lookFlat * (MinHorizontalThrowOffset - horizontalDistance);
        }

        return aimPoint;
    }

    private Vector3 GetSafeThrowPoint()
    {
        Vector3 desiredPoint = GetDesiredThrowPoint();
        Vector3 origin       = Player.PlayerCamera.transform.position;

        // Compare at the bomb's own center height.
        Vector3 toDesiredCenter = desiredPoint + Vector3.up * BombCenterHeight - origin;
        float distance          = toDesiredCenter.magnitude;
        // An offset near zero gives no direction that can be normalized, so the desired point is
        // returned without a check.
        if (distance < 0.0001f)
            return desiredPoint;

        Vector3 direction = toDesiredCenter / distance;
        int probeMask     = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_Doors");

        // The camera spot is checked first because SphereCast does not report colliders that
        // already overlap the sphere where it starts.
        if (Physics.CheckSphere(origin, BombProbeRadius, probeMask, QueryTriggerInteraction.Ignore))
        {
            // The origin itself is blocked: spawn the bomb just below the camera.
            return origin - Vector3.up * BombCenterHeight;
        }

        if (Physics.SphereCast(origin, BombProbeRadius, direction, out var hit, distance, probeMask,
                QueryTriggerInteraction.Ignore))
        {
            // The center stops 0.05 short of the hit and is then lowered by the center height to
            // give the spawn position. A hit at 1.0 puts the center 0.95 along, and hits closer
            // than 0.05 clamp to the camera.
            float safeDistance = Mathf.Max(0f, hit.distance - BombProbeSkin);
            return origin + direction * safeDistance - Vector3.up * BombCenterHeight;
        }

        return desiredPoint;
    }

    private void PathKick(RaycastHit raycastHit, Rigidbody rb)
    {
        Vector3 aim;
        // A zero hit point falls back to the collider's bounds center, pushed 0.5 out along the
        // normal.
        if (raycastHit.point != Vector3.zero)
            aim = raycastHit.point + Vector3.up;
        else
            aim = raycastHit.collider.bounds.center + raycastHit.normal * 0.5f;

        // The midpoint is raised 2 units so the CatmullRom curve arcs.
        Vector3 mid = Vector3.Lerp(rb.transform.position, aim, 0.5f) + Vector3.up * 2f;

        Vector3[] autoPath = { rb.transform.position, mid, aim };
        // Integer Random.Range excludes 15, so with SetSpeedBased the speed is 50 to 64 units per
        // second.
        float autoMoveSpeed = 50f + UnityEngine.Random.Range(0, 15);

        if (Vector3.Distance(rb.transform.position, aim) <= 25f)
        {
            // Within 25 units the arc is dropped for a straight path to one unit below the aim,
            // which is the hit point itself when that point was nonzero.
            autoPath = new Vector3[] { rb.transform.position, aim - Vector3.up };
        }

        rb.DOPath(autoPath, autoMoveSpeed, PathType.CatmullRom, PathMode.Full3D)
            .SetEase(Ease.Linear)
            .SetSpeedBased(true)
            .OnComplete(() =>
            {
                PPRHD_Damage d = new PPRHD_Damage();
                d.DamageAmount = 9999;

                // The explosive component is fetched from the rigidbody's own object on arrival
                // and given a 9999 damage record.
                rb.GetComponent<PPRHD_Destructibe_Explosive>().InstantDeath(d);
            });
    }


    private Vector3 AimDirection(Vector3 offset = default)
    {
        if (offset != default)
        {
            offset = Player.PlayerCamera.transform.TransformDirection(offset);
        }

        var ray = new Ray(Player.PlayerCamera.transform.position + offset, Player.PlayerCamera.transform.forward);
        var layerMask = LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI");


        // A miss aims at a point 1000 units along the ray, and the direction is measured from
        // ThrowPoint, not from the camera.
        var hitPosition = Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask) ? hit.point : ray.GetPoint(1000);

        var dir = hitPosition - ThrowPoint;
        return dir.normalized;
    }

    private Vector3 GetAimDirection()
    {
        Vector3 centerScreen = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        // The screen-center ray is cast 100 units against the default raycast layers; on a miss
        // the ray's own direction is returned.
        Ray ray = Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.Camera.ScreenPointToRay(centerScreen);

        if (Physics.Raycast(ray, out RaycastHit hit, 100f))
        {
            return (hit.point - ThrowPoint).normalized;
        }

        return ray.direction.normalized;
    }

    protected override void OnGameLoaded()
    {
        base.OnGameLoaded();
        UpgradeBombAmount(Characters.Stats.StatType.PencilBomb_Amount_Upgrade.Level());
    }
}
