/*
 * Throws a boomerang projectile from 1.5 units ahead of the camera when the ability starts, and a
 * later ability input calls Die on it while the object still exists. The public reactive charge
 * value resets to zero at each throw and grows by frame time on every update.
 */
using UniRx;
using DG.Tweening;
using UnityEngine;
using Zenject;

public class PPRDH_ability_scissors : PPRHD_ability_base
{
    [Inject] private PPRHD_player_locomotion_rb _player;
    [Inject] private PPRHD_player_camera        _camera;
    
    [SerializeField] private GameObject _projectile;

    private BoomerangProjectile _boomerangProjectile;
    
    public ReactiveProperty<float> charge   = new ReactiveProperty<float>();
    public override AbilityType Type => AbilityType.Scissors;
    
    private Vector3 ThrowPoint => _camera.transform.position + _camera.transform.forward * 1.5f;

    public override void StartAbility()
    {
        _boomerangProjectile = ThrowAGrenade(_camera.transform.forward);
        // The rotation goes back to identity after ThrowAGrenade pointed the object along the
        // camera forward, and only then does LaunchPrj run.
        _boomerangProjectile.transform.rotation = Quaternion.identity;
        _boomerangProjectile.LaunchPrj();
        
        charge.Value = 0;
        
        base.StartAbility();
    }

    public override void OnGetAbilityInput()
    {
        base.OnGetAbilityInput();
        if (_boomerangProjectile)
        {
            _boomerangProjectile.Die();
        }
    }

    private BoomerangProjectile ThrowAGrenade(Vector3 aimDirection)
    {
        var grenade = Instantiate(_projectile, ThrowPoint, Quaternion.identity);
        grenade.transform.forward = aimDirection;

        grenade.TryGetComponent(out BoomerangProjectile projectile);
        return projectile;
    }


    public override void OnUpdate()
    {
        // This counts seconds since the last throw, so half a second after a throw it reads about
        // 0.5 at any frame rate.
        charge.Value += Time.deltaTime;
        base.OnUpdate();
    }
}
