using AI.Agents;
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

/// <summary>
/// Base status effect with no MonoBehaviour of its own. MELDEVO_StatusEffectManager's Update
/// drives it through UpdateStatusEffect, and subclasses hook in by overriding the virtual methods.
/// </summary>
public class MELDEVO_StatusEffect
{
    [Header("Generic")]

    public string statusEffectTag = "";
    public bool CanOnlyBeOne = false;
    public bool EndAuto = false; //if false have destroy it manually
    public float TimeToExist = 10f;
    public bool ApplyEffectOnPeriod = false; // DOT
    public float ApplyEffectPeriod = 1f;


    protected ManualTimer EndStatusTimer;
    protected ManualTimer ApplyEffectOnPeriodTimer;

    public MELDEVO_StatusEffectManager myManager;

    bool _isRunning = false;

    public OverlayStyle myOverlayStyle;


    public StatusEffectPreset SourcePreset;
    public bool IsExtinguished; //used for overlayspawn

    public enum OverlayStyle
    {
        none,
        Toxic,
        SlowGoo,
        Fire,
        Death,
    }
    
    public enum StatusEffectMechanic
    {
        none,
        DamageOverTime,
        SpeedMp,
    }
    

    public virtual void StartStatusEffect()
    {
        if (EndAuto)
            EndStatusTimer = new ManualTimer(TimeToExist, false);


        // The period is jittered by up to 0.1 s either way, so 1 s becomes 0.9–1.1 s. Effects
        // added in the same frame then need not tick together.
        if (ApplyEffectOnPeriod)
            ApplyEffectOnPeriodTimer = new ManualTimer(ApplyEffectPeriod + UnityEngine.Random.Range(-0.1f, 0.1f), false);


        _isRunning = true;
    }


    
    public void ManualStopStatusEffect()
    {
        StopStatusEffect();
    }

    public bool IsRunning() {  return _isRunning; }

    //горание "поджигает" заново: обновляем время жизни вместо блока CanOnlyBeOne
    public void RestartLifetime()
    {
        // Without EndAuto no end timer exists, so this does nothing.
        EndStatusTimer?.Restart();
    }

    public virtual void StopStatusEffect()
    {
        _isRunning = false;
    }

    //объект (NPC/игрок/проп) погиб — снимаем эффект
    public virtual void OnCarrierDied(PPRHD_Damage damage)
    {
        StopStatusEffect();
    }

    public virtual void UpdateStatusEffect()
    {
        if (EndAuto)
        {
            // The timers exist only if their flag was true when StartStatusEffect ran. Turning a
            // flag on afterwards reaches a null timer here.
            EndStatusTimer.Update(true);

            if (EndStatusTimer.IsFinished.Value == true)
            {
                OnExpired();
                // OnExpired runs before removal. The manager's removal then calls StopStatusEffect
                // with IsExtinguished false, and the periodic block below still runs in this call.
                myManager.RemoveStatusEffect(statusEffectTag);
            }
        }
        
        if (ApplyEffectOnPeriod)
        {
            ApplyEffectOnPeriodTimer.Update(true);

            if (ApplyEffectOnPeriodTimer.IsFinished.Value == true)
            {
                EffectAppliedOnPeriod();
                ApplyEffectOnPeriodTimer.Restart();
            }
        }
    }


    //logic

    
    
    public virtual void OnExpired() { }//end of lifetime
    public virtual void EffectAppliedOnPeriod() { }



}
