/*
 * Singleton that holds the player's mana as an observable float. Additions are uncapped,
 * subtractions that would go below zero are refused, and the fill level is measured against a
 * fixed maximum of 100.
 */
using DALDELOR.Scripts.ToolsEngine;
using UniRx;

public class PPRHD_PlayerMana : Singleton<PPRHD_PlayerMana>
{
    private readonly ReactiveProperty<float> _manaCurrent = new ReactiveProperty<float>();
    private float _manaMax = 100;

    public IReadOnlyReactiveProperty<float> ManaCurrent => _manaCurrent;

    public void AddMana(float amount)
    {
        _manaCurrent.Value += amount;
    }

    public bool ReduceMana(float amount)
    {
        // Subtracting exactly the current value is allowed and leaves 0.
        if (_manaCurrent.Value - amount < 0)
        {
            return false;
        }

        _manaCurrent.Value -= amount;

        return true;
    }

    /// <summary>
    /// Gives current divided by 100, or that times 100 when returnFloat is false; for example, 50
    /// mana gives 0.5 or 50.
    /// </summary>
    public float GetCurrentManaPercent(bool returnFloat = true)
    {
        var percent = _manaCurrent.Value / _manaMax;

        if (!returnFloat)
        {
            percent *= 100;
        }

        return percent;
    }
}
