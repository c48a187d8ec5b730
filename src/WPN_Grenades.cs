/*
 * Grenade weapon built on the shootable weapon base. Primary fire throws one physics grenade
 * toward whatever the camera's centre ray hits. Secondary fire handles its own ammo, sound, recoil
 * and fire-rate checks, then throws a spread of up to three grenades. Each thrown grenade stays in
 * _spawnedGrenades until its detonation relay removes it.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;
using CameraShake;

public class WPN_Grenades : PPRHD_WPN_Shootable
{
    [Header("GRENADES")]
    public GameObject grenadeProjectile;
    public Transform throwPoint;

    public Vector3 throwingForce = new Vector3(0, 10, 40);
    public Vector3 rotationTorque = new Vector3(10, 0, 0);
    public List<GrenadeProjectile> _spawnedGrenades = new List<GrenadeProjectile>();
    protected override bool CanDoubleBarrel => false;

    protected override void FireAShot()
    {
        Vector3 aimDirection = AimDirection();
        player.PlayerCamera.Animator.SetTrigger("GrenadeThrow");
        ThrowAGrenade(aimDirection);
    }

    /// <summary>
    /// Aims from the throw point toward the first hit on the listed layers along the camera's
    /// forward ray, or toward a point 1000 units out if nothing is hit. A non-default offset is
    /// rotated into camera space and moves the ray's start, so (0,0,10) starts the ray 10 units
    /// ahead of the camera.
    /// </summary>
    Vector3 AimDirection(Vector3 offset = default)
    {
        if(offset != default)
            offset = player.PlayerCamera.transform.TransformDirection(offset);
        Ray ray = new Ray(player.PlayerCamera.transform.position + offset, player.PlayerCamera.transform.forward);

        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask("Default", "PPRHD_Dynamic", "PPRHD_AI")))
        {
            return (hit.point - throwPoint.position).normalized;
        }
        else
        {
            return (ray.GetPoint(1000) - throwPoint.position).normalized;
        }
    }

    void ThrowAGrenade(Vector3 aimDirection)
    {
        GrenadeProjectile spawnedGrenadeProjectile = Instantiate(grenadeProjectile, throwPoint.position, Quaternion.identity).GetComponent<GrenadeProjectile>();
        // Only the z of throwingForce (along the aim) and its y (camera up) are applied as
        // impulses, so the defaults give 40 along the aim plus 10 upward.
        spawnedGrenadeProjectile.RB.AddForce(aimDirection * throwingForce.z + player.PlayerCamera.transform.up * throwingForce.y, ForceMode.Impulse);
        spawnedGrenadeProjectile.RB.AddTorque(player.PlayerCamera.transform.rotation * rotationTorque, ForceMode.Impulse);

        _spawnedGrenades.Add(spawnedGrenadeProjectile);

        // AddOnce detaches the handler after the first detonation, so the list entry is removed
        // exactly once.
        spawnedGrenadeProjectile.OnGrenadeDetonated.AddOnce(() =>
        {
            _spawnedGrenades.Remove(spawnedGrenadeProjectile);
        });
    }
    protected override void FireAction2()
    {
        FireAction3();
    }
    void FireAction3()
    {
        int grenadesNumber = 3;

        if (_isReloading) { return; }
        // fired stays true until the fire-rate timer below resets it, when that timer is in use.
        if (fired) { return; }

        fired = true;
        int ammo = 0;
        ammo = (int)PPRHD_player_inventory.Instance.GetResourceAmount(myAmmoType);

        // Whenever ammo is 3 or less, the volley size equals the ammo count: 3 gives 3, 2 gives 2,
        // 1 gives 1 and 0 gives 0.
        if (ammo - grenadesNumber <= 0)
        {
            grenadesNumber = ammo;
        }

        if (ammo == 2)
            PPRHD_player_feedback.Instance.DrawMessageGameplay("low_ammo");
        if (ammo == 1 || ammo <= 0)
            if (!infiniteAmmo)
            {
                PPRHD_player_feedback.Instance.DrawMessageGameplay("no_ammo");
                _animator.SetBool("HasAmmo", false);
            }
        // With finite ammo, the volley is refused when ammo is 0 or cannot cover
        // fireAmmoConsumption for every grenade, and fired is reset so a later attempt can run.
        if (ammo == 0 || ammo - (fireAmmoConsumption * grenadesNumber) < 0)
        {
            if (!infiniteAmmo)
            {
                GameSounds.Instance.PlayOneShot(EmptySound);
                fired = false;
                return;
            }
        }

        GameSounds.Instance.PlayOneShot("event:/SFX/Weapons/GrenadeSpecialThrow");
        // Recoil on the weapon
        recoil(recoilX, recoilY, recoilZ, kickBackZ);
        // Camera shake
        if (EjectShellOnEachShot) { EjectShell(Shell, Vector3.zero, shellForce); } // Вынимает гильзу из винтовки

        switch (_recoilShakeType)
        {
            case RecoilShakeType.bounce:  // Трясет камеру в стиле "Бьет табакеркой в нос"
                CameraShaker.Shake(new BounceShake(recoilShakeParamsBounce));

                break;
            case RecoilShakeType.perlin:
                CameraShaker.Shake(new PerlinShake(recoilShakeParamsPerlin));
                break;
        }

        // Fire ends
        if (!fireRateDependsOnAnimation)
        {
            _fireRateTimer?.Cancel();
            // Replaces any pending fire-rate timer; when it elapses it clears fired and raises
            // OnFireEnded.
            _fireRateTimer = UnityTimer.Timer.Register(BoostedWait(fireRate), () =>
            {
                fired = false;
                OnFireEnded?.Dispatch();
            });
        }
        #region Messy_Shit_Here
        _animator.SetTrigger("Fire");
        // End

        //  Effects
        PlayMuzzle();
        #endregion
        if (!infiniteAmmo)
        {
            // Ammo for the whole volley is deducted once, before any grenade spawns.
            PPRHD_player_inventory.Instance.AddResourceAmount(myAmmoType, -fireAmmoConsumption * grenadesNumber); // Тратит патроны
        }

        // With two grenades, one ray starts 10 units ahead and the other 10 units behind the
        // camera, and each direction is nudged by plus or minus 0.2 of camera right. With three
        // grenades, the centre one uses the plain aim and the outer two follow the same pattern.
        for (int i = 0; i < grenadesNumber; i++)
        {
            player.PlayerCamera.Animator.SetTrigger("GrenadeThrow");
            if(grenadesNumber == 1)
                ThrowAGrenade(AimDirection());
            if (grenadesNumber == 2)
            {
                if (i == 0)
                    ThrowAGrenade(AimDirection(new Vector3(0, 0, 10)) + player.PlayerCamera.transform.right * 0.2f);
                    else
                    ThrowAGrenade(AimDirection(new Vector3(0, 0, -10)) + player.PlayerCamera.transform.right * -1 * 0.2f);
            }


            if (grenadesNumber == 3)
            {

                if (i == 0)
                    ThrowAGrenade(AimDirection(new Vector3(0, 0, 10)) + player.PlayerCamera.transform.right * 0.2f);

                if (i == 1)
                    ThrowAGrenade(AimDirection());

                if (i == 2)
                    ThrowAGrenade(AimDirection(new Vector3(0, 0, -10)) + player.PlayerCamera.transform.right * -1 * 0.2f);
            }
        }

        NotifyNearbyEnemies(transform.position);

    }

}
