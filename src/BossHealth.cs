/*
 * Shows the combined health of several PPRHD_Health_Base parts as one boss bar. InitBossHealth
 * copies the part list and sizes the bar from the sums. It then hooks each part's damage and death
 * events and its reactive health values, recording every hook so Unsubscribe can remove it on
 * re-init or when the boss dies. A damage event recomputes the sum with the hit subtracted from
 * the struck part, and any drop shakes the bar and the name and dispatches bossDamaged. When every
 * part is dead the bar is zeroed, bossDied fires, the object hides and a freeze-frame and screen
 * flash play.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using Sigtrap.Relays;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;



public class BossHealth : MonoBehaviour
{
    /// <summary>
    /// Dispatched once, when AllDead first holds during OnMemberDied, just before this object is
    /// deactivated.
    /// </summary>
    public Relay bossDied = new Relay();

    public Slider bar;
    public TextMeshProUGUI textName;

    /// <summary>
    /// Taken from the bar in Start, so Start must have run before UpdateBar sees a drop.
    /// </summary>
    private SimpleShaker _shaker;

    /// <summary>
    /// Replaced by a copy in InitBossHealth, so later edits to the caller's list do not change
    /// which parts are summed.
    /// </summary>
    private List<PPRHD_Health_Base> _healths = new List<PPRHD_Health_Base>();

    /// <summary>
    /// True from the end of InitBossHealth until every part is dead; while false, RefreshBar,
    /// UpdateBar and OnMemberDied return at once.
    /// </summary>
    public bool IsInited;

    /// <summary>
    /// Keeps the exact delegate instances given to AddListener, because RemoveListener only matches
    /// those same references; a freshly made lambda would not remove anything.
    /// </summary>
    private readonly List<(PPRHD_Health_Base h, Action<PPRHD_Damage> damaged, Action<PPRHD_Damage> died)> _subscriptions
        = new List<(PPRHD_Health_Base, Action<PPRHD_Damage>, Action<PPRHD_Damage>)>();

    /// <summary>
    /// Holds the Rx subscriptions to each part's health values; Clear in Unsubscribe disposes them
    /// between bosses, Dispose in OnDestroy ends them for good.
    /// </summary>
    private readonly CompositeDisposable _healthChanges = new CompositeDisposable();

    /// <summary>
    /// Dispatched from UpdateBar only when the recomputed value is lower than before.
    /// </summary>
    public Relay bossDamaged = new Relay();

    /// <summary>
    /// rt is the name label's RectTransform and baseAnchoredPos its rest position, which ShakeText
    /// restores before and after every shake.
    /// </summary>
    RectTransform rt;
    Vector2 baseAnchoredPos;
    Tween shakeTween;

    void Start()
    {
        _shaker = bar.GetComponent<SimpleShaker>();    
        rt = textName.rectTransform;
        // Captured once, so repeated or interrupted shakes always return to the same spot instead
        // of drifting.
        baseAnchoredPos = rt.anchoredPosition;
    }

    void OnDestroy()
    {
        _healthChanges.Dispose();
    }

    public void InitBossHealth(string bossName, List<PPRHD_Health_Base> healthBases)
    {
        // Drops the previous boss's listeners first, so calling this again does not stack handlers
        // on the same parts.
        Unsubscribe();

        // OnMemberDied deactivates this object at the end of a fight; the next init shows it
        // again.
        gameObject.SetActive(true);

        _healths = new List<PPRHD_Health_Base>(healthBases);

        // maxValue is set before value because the Slider clamps value to its range: with an old
        // max of 100 and a new sum of 300, setting value first would leave it at 100.
        bar.maxValue = SumMaxHealth();
        bar.value = SumHealth();

        textName.text = bossName.Localized();

        foreach (var h in _healths)
        {
            // Null entries are skipped here and in every sum and check below.
            if (h == null) continue;

            var hh = h;

            // Passes the event's DamageAmount as pending damage, which SumHealth subtracts from
            // this part's current HealthAmount.
            Action<PPRHD_Damage> onDamaged = damage => UpdateBar(hh, damage.DamageAmount);
            // Every single death re-checks whether the whole boss is dead.
            Action<PPRHD_Damage> onDied = _ => OnMemberDied();

            hh.OnDamaged.AddListener(onDamaged);
            hh.OnDied.AddListener(onDied);

            _subscriptions.Add((hh, onDamaged, onDied));

            // SkipLatestValueOnSubscribe drops the value emitted on subscribe, so only later
            // max-health changes trigger a refresh.
            hh.HealthAmountMaxRx
              .SkipLatestValueOnSubscribe()
              .Subscribe(_ => RefreshBar())
              .AddTo(_healthChanges);

            // Later current-health changes rebuild the bar from scratch, with no pending damage.
            hh.HealthAmountRx
              .SkipLatestValueOnSubscribe()
              .Subscribe(_ => RefreshBar())
              .AddTo(_healthChanges);
        }

        IsInited = true;

        // Handles a boss that is already finished: with an empty list, only nulls or all parts
        // dead, AllDead is true and the boss dies immediately.
        OnMemberDied();
    }

    /// <summary>
    /// Sums the health of live, non-null parts, each clamped at zero; the damaged part has
    /// pendingDamage subtracted unless it is Immortal. Example: parts at 50 and 30, the 30 one hit
    /// for 40, gives 50 + max(0, -10) = 50.
    /// </summary>
    private float SumHealth(PPRHD_Health_Base damaged = null, float pendingDamage = 0f)
    {
        float sum = 0f;

        foreach (var h in _healths)
        {
            if (h == null) continue;
            // A dead part counts as zero even if its HealthAmount is still positive.
            if (h.IsDead) continue;

            float v = h.HealthAmount;

            if (h == damaged && !h.Immortal)
                v -= pendingDamage;

            sum += Mathf.Max(0f, v);
        }

        return sum;
    }

    /// <summary>
    /// Dead parts still count here, so the bar's range stays fixed while its value falls: two parts
    /// of 100 give a max of 200, and after one dies the value is at most 100.
    /// </summary>
    private float SumMaxHealth()
    {
        float sum = 0f;

        foreach (var h in _healths)
        {
            if (h == null) continue;
            sum += h.HealthAmountMax;
        }

        return sum;
    }

    private void RefreshBar()
    {
        if (!IsInited)
            return;
        
        bar.maxValue = SumMaxHealth();
        bar.value = SumHealth();
    }


    /// <summary>
    /// Returns true for an empty list or one holding only nulls.
    /// </summary>
    private bool AllDead()
    {
        foreach (var h in _healths)
        {
            if (h != null && !h.IsDead)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Public entry used by the damage handlers; effects fire only when the value drops, so a hit
    /// on an Immortal part or a zero hit gives no shake.
    /// </summary>
    public void UpdateBar(PPRHD_Health_Base healthBase, float damage)
    {
        if (!IsInited)
            return;

        float before = bar.value;

        bar.value = SumHealth(healthBase, damage);
        if (bar.value < before)
        {
            _shaker.TriggerShakeCustom(0.1f, 0.1f, 0.5f);
            ShakeText();
            bossDamaged?.Dispatch();
        }


    }

    private void OnMemberDied()
    {
        if (!IsInited)
            return;

        // The bar is refreshed on every death, even when other parts are still alive.
        bar.value = SumHealth();

        if (!AllDead())
            return;

        // Cleared before teardown, so any handler reached during Unsubscribe or bossDied returns
        // early instead of touching the bar again.
        IsInited = false;
        Unsubscribe();

        // при необходимости можно явно обнулить:
        bar.value = 0f;

        bossDied?.Dispatch();

        gameObject.SetActive(false);

        // Death feedback goes through the PPRHD_player_feedback singleton, which must exist when
        // the last part dies.
        Singleton<PPRHD_player_feedback>.Instance.freeze_frame_than_slowmo(0.2f, 1f, 0.5f);
        var color = Color.white;
        // A white flash at a quarter of full opacity.
        color.a = 0.25f;
        Singleton<PPRHD_player_feedback>.Instance.flash_screen(color, 1f, -1f);
    }

    private void Unsubscribe()
    {
        foreach (var (h, damaged, died) in _subscriptions)
        {
            // Unity reports destroyed objects as null, so parts destroyed since init are skipped
            // rather than touched.
            if (h == null) continue;

            h.OnDamaged.RemoveListener(damaged);
            h.OnDied.RemoveListener(died);
        }

        _subscriptions.Clear();
        // Clear disposes every Rx subscription but keeps the container usable for the next
        // InitBossHealth.
        _healthChanges.Clear();
    }

    /// <summary>
    /// Snaps the label back, kills any running shake (whose OnKill also restores the position),
    /// then starts a new 0.2 s shake. Both callbacks return the label to rest whether the shake
    /// finishes or is cut off.
    /// </summary>
    void ShakeText()
    {
        rt.anchoredPosition = baseAnchoredPos;

        if (shakeTween != null && shakeTween.IsActive())
            shakeTween.Kill();


            shakeTween = rt
                .DOShakeAnchorPos(
                    duration: 0.2f,
                    strength: 10f,
                    vibrato: 20,
                    randomness: 90,
                    snapping: false,
                    fadeOut: true,
                    ShakeRandomnessMode.Full
                )
                .SetEase(Ease.OutQuad)
                .OnKill(() => rt.anchoredPosition = baseAnchoredPos)
                .OnComplete(() => rt.anchoredPosition = baseAnchoredPos);
    }


}
