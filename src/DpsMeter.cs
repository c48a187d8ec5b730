using UnityEngine;

/// <summary>
/// Logs the damage per second an object takes over each burst of hits: a burst ends one second
/// after its last hit. A damage doll can't die, so it can be hit for as long as needed.
/// </summary>
public class DpsMeter : MonoBehaviour
{
    public bool DamageDoll;

    private const float BurstGap = 1f;

    private PPRHD_Health_Base _health;
    private float _damage;
    private float _firstHitTime = -1f;
    private float _lastHitTime;

    private void Start()
    {
        _health = GetComponent<PPRHD_Health_Base>();
        if (_health == null)
        {
            return;
        }

        _health.Immortal |= DamageDoll;
        _health.OnDamaged.AddListener(OnDamaged);
    }

    private void OnDamaged(PPRHD_Damage damage)
    {
        if (_firstHitTime < 0f)
        {
            _firstHitTime = Time.time;
        }

        _lastHitTime = Time.time;
        _damage += damage.DamageAmount;
    }

    private void Update()
    {
        if (_firstHitTime < 0f || Time.time - _lastHitTime < BurstGap)
        {
            return;
        }

        Debug.Log($"{name}: {_damage / Mathf.Max(_lastHitTime - _firstHitTime, 1f):0.#} DPS ({_damage:0.#} damage)");
        _damage = 0f;
        _firstHitTime = -1f;
    }

    private void OnDestroy()
    {
        if (_health != null)
        {
            _health.OnDamaged.RemoveListener(OnDamaged);
        }
    }
}
