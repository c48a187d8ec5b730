/*
 * Holds player stamina as a reactive value clamped to 0..max every frame. Spending is refused when
 * it would go below zero; otherwise it pauses regeneration until a zero-length timer turns it back
 * on. While unpaused and allowed, regeneration adds restore speed times unscaled time.
 */
using DALDELOR.Scripts.ToolsEngine;
using UniRx;
using UnityEngine;
using UnityTimer;
using Zenject;

public class PPRHD_PlayerStaminaController : Singleton<PPRHD_PlayerStaminaController>
{
    [Inject] private IGame _game;
    
    public IReadOnlyReactiveProperty<float> StaminaCurrent => _staminaCurrent;
    private readonly ReactiveProperty<float> _staminaCurrent = new();
    private float _staminaMax = 1;
    private float _restoreSpeed;
    private ManualTimer _restoreCooldown = new(1f, false);
    private bool _canRegenerate = true;
    private Timer _restoreCooldownTimer;
    private PPRHD_player_locomotion_rb _player;

    void Start()
    {
        _player = Singleton<PPRHD_player_locomotion_rb>.Instance;
    }

    void Update()
    {
        // Sliding or crouching sets restore speed to 0 and allows regeneration.
        if (_player.IsSliding || _player.IsCrouching)
        {
            _restoreSpeed = 0;
            _canRegenerate = true;
        }

        if (!_game.IsPaused && _canRegenerate)
        {
            _staminaCurrent.Value += Time.unscaledDeltaTime * _restoreSpeed;
        }

        _staminaCurrent.Value = Mathf.Clamp(_staminaCurrent.Value, 0, _staminaMax);
    }

    public void AddStamina(float amount)
    {
        _staminaCurrent.Value += amount;
    }

    public bool ReduceStamina(float amount)
    {
        // An exact spend down to zero is allowed; anything more leaves stamina unchanged.
        if (_staminaCurrent.Value - amount < 0)
        {
            return false;
        }
        else
        {
            _staminaCurrent.Value -= amount;
            _canRegenerate = false;
            _restoreCooldownTimer?.Cancel();
            // Cancelling the previous timer keeps only one pending re-enable. With a duration of
            // 0, it fires on the timer's next update.
            _restoreCooldownTimer = Timer.Register(0, () => _canRegenerate = true);
            return true;
        }
    }

    public float GetCurrentStaminaPercent(bool returnFloat = true)
    {
        float curStaminaPercent = _staminaCurrent.Value / _staminaMax;
        // For example, 0.4 of a max of 1 returns 0.4, or 40 when returnFloat is false.
        return returnFloat ? curStaminaPercent : curStaminaPercent * 100;
    }
}
