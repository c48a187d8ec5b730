/*
 * Runs the player's style combo. UpdateComboMeter looks up a ComboActionSO and scales its score by
 * weapon freshness, airborne time and a per-weapon factor. It then adds the result to the meter
 * and session score and picks a rank from rankThresholds. ComboDecaying, called from outside,
 * drains points at a rank-scaled rate. At the rank's lower bound the rank is held instead, and
 * once the hold timer runs out on the ground, ResetComboMeter pays coins from the session score
 * and peak rank and clears all state. While game time counts, Update tracks airborne time and
 * restores weapon freshness, and OnWeaponUsed wears freshness down per shot.
 */
using System.Collections.Generic;
using System.Linq;
using Survival;
using Febucci.UI.Effects;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Serialization;
using UniRx;
using Zenject;

public class PPRHD_ComboMeter : Singleton<PPRHD_ComboMeter> {

    public bool ShowComboMeter;

    [Inject]
    private IWeapons weapons;
    
    [Header("Combo Actions")]
    [SerializeField] private List<ComboActionSO> comboActions;
    /// <summary>
    /// Built in Start from comboActions; UpdateComboMeter ignores combo types missing from it.
    /// </summary>
    private Dictionary<PPRHD_Combos, ComboActionSO> _comboLookup;


    
    [Header("Rank Thresholds")]
    [Tooltip("Max points for each rank: D, C, B, A, S, SS, SSS, ULTIMATE")]
    [SerializeField] public int[] rankThresholds = { 200, 400, 800, 1200, 2000, 3500, 5000, 9000 };
    
    /// <summary>
    /// Points banked during the current combo; they feed the coin reward and are zeroed on reset.
    /// </summary>
    private readonly ReactiveProperty<int> _comboSessionScore = new ReactiveProperty<int>(0);
    private readonly ReactiveProperty<int> _currencySessionScore = new ReactiveProperty<int>(0);
    
    // Public property for external access
    public bool IsComboActive => _currentAmountOfPoints > 0f;
    
    public int CurrentRank => _currentRank;
    public float CurrentAmountOfPoints => _currentAmountOfPoints;
    
    public IReadOnlyReactiveProperty<int> ComboSessionScore => _comboSessionScore;
    public IReadOnlyReactiveProperty<int> CurrencySessionScore => _currencySessionScore;
    
    /// <summary>
    /// Per-weapon score multiplier kept between 0.1 and 3. It starts at 1 in Start, is raised to 3
    /// on every reset, is worn down per shot and is restored while the weapon is not held.
    /// </summary>
    public Dictionary<PPRHD_weapon_type, float> freshness;
    [Header("Freshness")]
    private float minFreshnessMultiplier = 0.1f;
    private float maxFreshnessMultiplier = 3f;

    

    public void AddSessionScore(int amount)
    {
        _comboSessionScore.Value += amount;
    }
    
    public void ResetSessionScore()
    {
        _comboSessionScore.Value = 0;
    }


    [Header("COMBO")]
    private float _currentAmountOfPoints = 0f;
    private int _currentRank = 0; // 0=D, 1=C, 2=B, 3=A, 4=S, 5=SS, 6=SSS, 7=ULTIMATE

    public const int RANK_COUNT = 8;
    public static readonly string[] RankNames = { "D", "C", "B", "A", "S", "SS", "SSS", "ULTIMATE" };
    
    private PPRHD_weapon_type _lastWeaponType = PPRHD_weapon_type.None;
    
    /// <summary>
    /// Grace timer for a held rank; it is recreated with GetHoldDurationForRank whenever a hold
    /// begins.
    /// </summary>
    private ManualTimer _rankHoldingTimer = new ManualTimer(2.2f);
    /// <summary>
    /// Highest rank reached since the last reset; it is read only by the coin reward.
    /// </summary>
    private int _peakRankThisSession = 0;
    
    
    [Header("Airborne")]
    [SerializeField] private float AirBornUpSpeedMp = 1f;
    [SerializeField] private float AirBornDownSpeedMp = 1.3f;

    [SerializeField] private float airborneFlatMultiplier = 1.5f; // flat score boost while in air
    [SerializeField] private float airborneMinTime = 0.1f; // seconds of grace time before extra reward kicks in
    [SerializeField] private float airborneMaxTime = 1f; // seconds until max extra reward is reached
    [SerializeField] private float airborneMaxExtraMultiplier = 2f; // multiplier reached at max airborne time

    /// <summary>
    /// Accumulated air, slide and dash time that drives GetAirborneMultiplier; only UpdateAirborne
    /// adds to it.
    /// </summary>
    private float _airborneTime = 0f;
    
    // Rank decay multipliers: D, C, B, A, S, SS, SSS, ULTIMATE
    [Header("Rank Decay Multipliers")]
    [Tooltip("Decay speed multiplier for each rank: D, C, B, A, S, SS, SSS, ULTIMATE")]
    [SerializeField] public float[] rankDecayMultipliers = { 1.0f, 1.3f, 1.6f, 1.9f, 2.2f, 2.5f, 2.8f, 3.1f };
    
    /// <summary>
    /// True while points are pinned at the current rank's lower bound; decay pauses and the hold
    /// timer decides whether the combo ends.
    /// </summary>
    private bool _rankOnHold = false;
    /// <summary>
    /// Keeps accumulated airborne time alive for 0.1 s after a slide or dash ends on the ground.
    /// </summary>
    private float _slideDashHoldTimer = 0f;
    public float Freshness1Val
    {
        // Maps freshness to 0..1 for the UI: a freshness of 1 gives (1-0.1)/(3-0.1) ≈ 0.31, and
        // the max of 3 gives 1.
        get => Mathf.InverseLerp(minFreshnessMultiplier, maxFreshnessMultiplier, GetFreshnessMultiplierUI());
    }
    public float Airborn1Val
    {
        // Airborne multiplier divided by its max: 0.5 at the neutral 1, 0.75 at the flat 1.5
        // boost, and 1 at full air time.
        get => GetAirborneMultiplier() / airborneMaxExtraMultiplier;
    }
    
    [Inject]
    private PPRHD_player_inventory _inventory;
    
    /// <summary>
    /// In psycho runs decay stops, penalties are ignored and shots cost no freshness.
    /// </summary>
    private static bool IsPsychoMode => PPRHD_UI.Instance != null && PPRHD_UI.Instance.IsPsychoRun;
    
    void Start()
    {
        // Replaces the initializer's timer with the rank-based duration, which is 2.2 s for every
        // rank.
        _rankHoldingTimer = new ManualTimer(GetHoldDurationForRank(_currentRank));
        
        // Build ComboType to SO lookup
        _comboLookup = new Dictionary<PPRHD_Combos, ComboActionSO>();
        
        if (comboActions != null)
        {
            foreach (var action in comboActions)
            {
                // Null entries and None types are skipped; a later entry with the same ComboType
                // replaces an earlier one.
                if (action != null && action.ComboType != PPRHD_Combos.None)
                    _comboLookup[action.ComboType] = action;
            }
        }
        
        
        // Every listed weapon starts at neutral freshness 1.
        freshness = new Dictionary<PPRHD_weapon_type, float>();
        freshness.Add(PPRHD_weapon_type.Pistol, 1f);
        freshness.Add(PPRHD_weapon_type.Shotgun, 1f);
        freshness.Add(PPRHD_weapon_type.MachineGun, 1f);
        freshness.Add(PPRHD_weapon_type.RocketLauncher, 1f);
        freshness.Add(PPRHD_weapon_type.RailGun, 1f);
        freshness.Add(PPRHD_weapon_type.Nuke, 1f);
        freshness.Add(PPRHD_weapon_type.Pencil, 1f);

        _lastWeaponType = PPRHD_weapon_type.None;
    }

    public void ManualStopCombo()
    {
        ResetComboMeter();
    }
    
    /// <summary>
    /// False when nothing is equipped.
    /// </summary>
    public bool IsWeaponEquiped(PPRHD_weapon_type weaponType)
    {
        return (weapons.EquippedWeapon != null && weapons.EquippedWeapon.myWeaponType == weaponType);
    }
    
    

    // How fast the equipped weapon's extra freshness wears off while a combo is shown
    public float FreshnessHoldDecaySpeedForWeapon(PPRHD_weapon_type weaponType)
    {
        // Units per second that the held weapon's freshness above 1 falls while the combo shows. A
        // Pistol at 0.5 takes 4 s to fall from 3 to 1, and a Pencil never loses its extra
        // freshness.
        float freshnessspeed = 1f;
        switch (weaponType)
        {
            case PPRHD_weapon_type.Pistol:
                freshnessspeed = 0.5f;
                break;
            case PPRHD_weapon_type.Shotgun:
                freshnessspeed = 0.5f;
                break;
            case PPRHD_weapon_type.MachineGun:
                freshnessspeed = 1f;
                break;
            case PPRHD_weapon_type.RocketLauncher:
                freshnessspeed = 0.6f;
                break;
            case PPRHD_weapon_type.RailGun:
                freshnessspeed = 1f;
                break;
            case PPRHD_weapon_type.Nuke:
                freshnessspeed = 0.6f;
                break;
            case PPRHD_weapon_type.Pencil:
                freshnessspeed = 0f;
                break;
        }

        return freshnessspeed;
    }
    
    public float FreshnessDecaySpeedForWeaponPerShot(PPRHD_weapon_type weaponType)
    {
        // Freshness removed per shot once a weapon is at or below 1. Pistol and Shotgun use the
        // 0.07 default, so a Pistol goes 1 → 0.93 → 0.86, while Nuke and Pencil lose nothing.
        float freshnessspeed = 0.07f;
        switch (weaponType)
        {
            case PPRHD_weapon_type.MachineGun:
                freshnessspeed = 0.025f;
                break;
            case PPRHD_weapon_type.RocketLauncher:
                freshnessspeed = 0.12f;
                break;
            case PPRHD_weapon_type.RailGun:
                freshnessspeed = 0.25f;
                break;
            case PPRHD_weapon_type.Nuke:
                freshnessspeed = 0f;
                break;
            case PPRHD_weapon_type.Pencil:
                freshnessspeed = 0f;
                break;
        }

        return freshnessspeed;
    }

    // How fast each weapon's freshness recovers when not in use
    public float FreshnessRestoreSpeedForWeapon(PPRHD_weapon_type weaponType)
    {
        // Units per second that an unheld weapon regains, capped at 3; a Shotgun at 1/s climbs
        // from 0.1 to 3 in 2.9 s.
        float freshnessspeed = 0.4f;
        switch (weaponType)
        {
            case PPRHD_weapon_type.Pistol:
                freshnessspeed = 0.4f;
                break;
            case PPRHD_weapon_type.Shotgun:
                freshnessspeed = 1f;
                break;
            case PPRHD_weapon_type.MachineGun:
                freshnessspeed = 0.4f;
                break;
            case PPRHD_weapon_type.RailGun:
                freshnessspeed = 2f;
                break;
            case PPRHD_weapon_type.RocketLauncher:
                freshnessspeed = 0.4f;
                break;
            case PPRHD_weapon_type.Nuke:
                freshnessspeed = 2f;
                break;
            case PPRHD_weapon_type.Pencil:
                freshnessspeed = 3f;
                break;
        }

        return freshnessspeed;
    }
    
    /// <summary>
    /// Gets the grace period duration for a given rank before the meter resets.
    /// </summary>
    private float GetHoldDurationForRank(int rank)
    {
        // The rank argument is not read; every rank gets the same 2.2 s hold.
        return 2.2f;
    }
    

    
    // Update is called once per frame
    void Update()
    {
        // Airborne time and freshness only change while the game counts time.
        if(PPRHD_Game.Instance.CountTime)
        {
            UpdateAirborne(Time.deltaTime);
            UpdateFreshness(Time.deltaTime);
        }
    }

    private void UpdateAirborne(float dt)
    {
        var locomotion = PPRHD_player_locomotion_rb.Instance;
        if (locomotion == null) return;

        bool airborne = !locomotion.IsRealGrounded;
        bool sliding = locomotion.IsSliding;
        bool dashing = locomotion.IsDashing;

        float upSpeedMp = AirBornUpSpeedMp;
        float slideDashMp = 0.5f;
        float dashMp = 0.75f;

        // In the air, time grows at AirBornUpSpeedMp with no cap here; GetAirborneMultiplier
        // bounds the effect through InverseLerp.
        if (airborne)
        {
            _airborneTime += dt * upSpeedMp;
            return;
        }

        // Slides add time at half rate and dashes at 0.75, capped at airborneMaxTime, and each
        // frame of either rearms the 0.1 s grace timer.
        if (sliding || dashing)
        {
            float slideDashRate = sliding ? slideDashMp : dashMp;
            _airborneTime += dt*slideDashRate;
            _airborneTime = Mathf.Min(_airborneTime, airborneMaxTime);
            _slideDashHoldTimer = 0.1f;
            return;
        }

        // After a slide or dash ends on the ground, the accumulated time survives until the grace
        // timer runs out.
        if (_slideDashHoldTimer > 0f)
        {
            _slideDashHoldTimer -= dt;
            return;
        }

        // landed normally — reset
        _airborneTime = 0f;
    }
    
    public float GetFreshnessMultiplierUI()
    {
        // Gives neutral 1 when nothing is equipped; otherwise it reads the equipped weapon's
        // freshness through the singleton instance.
        if (weapons.EquippedWeapon != null)
        {
            return PPRHD_ComboMeter.Instance.GetFreshnessMultiplier(weapons.EquippedWeapon.myWeaponType);
        }
        return 1f;
    }

    public float GetAirborneMultiplier()
    {
        var locomotion = PPRHD_player_locomotion_rb.Instance;
        if (locomotion == null) return 1f;

        bool airborne = !locomotion.IsRealGrounded;
        bool sliding = locomotion.IsSliding;
        bool dashing = locomotion.IsDashing;

        // Only pays out while airborne, sliding, dashing or inside the post-slide grace window.
        if (!(airborne || sliding || dashing || _slideDashHoldTimer > 0)) return 1f;
        if (_airborneTime < airborneMinTime) return 1f;

        // At 0.55 s, t = (0.55-0.1)/(1-0.1) = 0.5, giving Lerp(1.5, 2, 0.5) = 1.75; at exactly 0.1
        // s it is already the flat 1.5.
        float t = Mathf.InverseLerp(airborneMinTime, airborneMaxTime, _airborneTime);
        return Mathf.Lerp(airborneFlatMultiplier, airborneMaxExtraMultiplier, t);
    }
    
    /// <summary>
    /// Uses Time.deltaTime itself, so each call drains one frame's worth; comboDecayMp scales the
    /// rate.
    /// </summary>
    public void ComboDecaying(float comboDecayMp)
    {
        // Nothing to do once the meter is empty and no rank is being held.
        if (_currentAmountOfPoints <= 0f && _rankOnHold == false)
            return;

        // In psycho runs the hold timer is kept fresh and points never drain.
        if (IsPsychoMode)
        {
            _rankHoldingTimer.Restart();
            return;
        }

        if (!_rankOnHold)
        {
            // Apply rank-specific decay multiplier
            float rankDecayMp = (rankDecayMultipliers != null && _currentRank >= 0 && _currentRank < rankDecayMultipliers.Length) 
                ? rankDecayMultipliers[_currentRank] : 1f;
            // At rank A (multiplier 1.9) with comboDecayMp 1, a 0.016 s frame loses 15×0.016×1.9 ≈
            // 0.46 points.
            _currentAmountOfPoints -= 15f * Time.deltaTime * comboDecayMp * rankDecayMp;
        }

        // Reaching the rank's lower bound starts a hold instead of dropping a rank: points are
        // pinned to that bound and a new timer starts. At rank D the bound is 0, which is why the
        // early return above also checks _rankOnHold.
        if (_currentAmountOfPoints <= GetMinMaxPointsBasedOnRank(_currentRank).x)
        {
            float minPoints = GetMinMaxPointsBasedOnRank(_currentRank).x;
            if (!_rankOnHold)
            {
                _rankOnHold = true;
                _currentAmountOfPoints = minPoints;
                _rankHoldingTimer = new ManualTimer(GetHoldDurationForRank(_currentRank));
                _rankHoldingTimer.Restart();
            }

            // The hold timer advances only on the ground and restarts in the air, so the combo
            // ends after 2.2 s of continuous ground time.
            if (PPRHD_player_locomotion_rb.Instance.IsCustomGrounded)
            {
                _rankHoldingTimer.Update(true);
                if (_rankHoldingTimer.IsFinished.Value)
                {
                    ResetComboMeter();
                    return;
                }
            }
            else
            {
                _rankHoldingTimer.Restart();
            }
        }
    }

    private void ResetComboMeter()
    {
        // Survival mode pays no coins; otherwise the reward comes from the session score before it
        // is cleared below.
        int landedReward = Survival.SurvivalMode.Instance != null && Survival.SurvivalMode.Instance.IsEnabled ? 0 : CalculateCurrencyReward();
        if(landedReward> 0)
        {
            _inventory.AddResourceAmount(PPRHD_ResourceType.coins, landedReward);
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupPaperclip", transform.position);
            string currencyShortString = Localization.LocalizationService.Localized("<sprite=5>");
            PPRHD_player_feedback.Instance.DrawMessageGameplay(string.Format("+<size=200%>{0}{1}", landedReward, currencyShortString));
        }
        
        ShowComboMeter = false;
        _currentAmountOfPoints = 0f;
        _currentRank = 0;
        _rankOnHold = false;
        _peakRankThisSession = 0;
        _airborneTime = 0f;
        _slideDashHoldTimer = 0f;
        
        // Every weapon returns to full freshness for the next combo.
        foreach (var w in freshness.Keys.ToList())
        {
            freshness[w] = maxFreshnessMultiplier;
        }
        
        // The UI bar returns to rank D's range, 0 to rankThresholds[0].
        PPRHD_UI.Instance.SetMinComboPoints(0f);
        PPRHD_UI.Instance.SetMaxComboPoints(rankThresholds[0]);
        _rankHoldingTimer.Restart();
        
        ResetSessionScore();
    }
    
    private int CalculateCurrencyReward()
    {
        int bankedScore = _comboSessionScore.Value;

        float rankWeight = GetCurrencyMultiplier(_peakRankThisSession);
        int peakRankBonus = GetPeakRankBonus(_peakRankThisSession);

        // With 5000 banked points and peak rank S: floor(5000×1.35×0.02) = 135, plus the bonus of
        // 18 gives 153, and ×0.3 floors to 45 coins. A small session floors to 0, which skips the
        // payout.
        int reward = Mathf.FloorToInt((Mathf.FloorToInt(bankedScore* rankWeight * 0.02f) + peakRankBonus)*0.3f);

        return reward; // 0 = no reward
    }
    
    /// <summary>
    /// Rank weight for the reward; ranks outside 0..7 use 1.
    /// </summary>
    private float GetCurrencyMultiplier(int rank)
    {
        switch (rank)
        {
            case 0: return 0.8f;  // D
            case 1: return 0.9f;  // C
            case 2: return 1.0f;  // B
            case 3: return 1.15f; // A
            case 4: return 1.35f; // S
            case 5: return 1.6f;  // SS
            case 6: return 1.9f;  // SSS
            case 7: return 2.3f;  // ULTIMATE
            default: return 1f;
        }
    }
    
    /// <summary>
    /// Flat coin bonus for the peak rank; ranks outside 0..7 get 0.
    /// </summary>
    private int GetPeakRankBonus(int rank)
    {
        switch (rank)
        {
            case 0: return 0;   // D — nothing
            case 1: return 2;   // C
            case 2: return 5;   // B
            case 3: return 10;  // A
            case 4: return 18;  // S
            case 5: return 30;  // SS
            case 6: return 50;  // SSS
            case 7: return 80;  // ULTIMATE
            default: return 0;
        }
    }

    
    public Vector2 GetMinMaxPointsBasedOnRank(int rank)
    {
        // Returns (0,0) for a missing or short threshold array or a rank outside 0..7; rank 2
        // gives (400, 800).
        if (rankThresholds == null || rankThresholds.Length < RANK_COUNT || rank < 0 || rank >= RANK_COUNT)
        {
            return Vector2.zero;
        }

        float minPoints = rank == 0 ? 0 : rankThresholds[rank-1];
        float maxPoints = rankThresholds[rank];
        
        return new Vector2(minPoints, maxPoints);
    }

    public void UpdateComboMeter(PPRHD_Combos comboType, bool isBoss = false, float scoreMultiplier = 1f, PPRHD_weapon_type weaponTypeOverride = PPRHD_weapon_type.None)
    {
        // A null lookup, as before Start has run, or an unregistered combo only logs a warning.
        if (_comboLookup == null || !_comboLookup.TryGetValue(comboType, out var action))
        {
            Debug.LogWarning($"[ComboMeter] ComboActionSO not found for {comboType}");
            return;
        }
        
        // Get values from Scriptable Object
        float bossMultiplier = isBoss ? action.BossMultiplier : 1f;
        // BaseScore 50 with BossMultiplier 2 on a boss and scoreMultiplier 1 gives 100.
        float finalScore = action.BaseScore * bossMultiplier* scoreMultiplier;
        // Zero or negative results only count during an active or held combo, so a penalty cannot
        // start one.
        bool onlyIfCombo = finalScore <= 0f;
        
        // Call internal method with Scriptable Object values
        UpdateComboMeterInternal(finalScore, action.ComboName, onlyIfCombo, weaponTypeOverride);
        
    }

    private void UpdateComboMeterInternal(float score=10f, string text="", bool onlyIfAlreadyCombo=false, PPRHD_weapon_type weaponType = PPRHD_weapon_type.None)//playerskill
    {
        // Snapshot taken before the hold flag and rank change, used below to keep a held rank.
        bool wasOnHold = _rankOnHold;
        int previousRank = _currentRank;
        
        if (onlyIfAlreadyCombo && _currentAmountOfPoints <= 0f && !_rankOnHold) return;
        
        if (score < 0 && IsPsychoMode) return;
        
        if (text != "" && PPRHD_UI.Instance.Log.gameObject.activeSelf)
        {
            PPRHD_UI.Instance.Log.AddMessage(text);
        }

        // Any accepted score, a penalty included, ends a hold and restarts the grace timer.
        _rankOnHold = false;
        _rankHoldingTimer.Restart();

        // A negative score is replaced by a fixed penalty sized by rank, such as -200 at rank B; a
        // rank outside 0..7 keeps the original value.
        if (score < 0)
        {
            switch (_currentRank)
            {
                case 0:
                    score = -50f;
                    break;
                case 1:
                    score = -100f;
                    break;
                case 2:
                    score = -200f;
                    break;
                case 3:
                    score = -400f;
                    break;
                case 4:
                    score = -600f;
                    break;
                case 5:
                    score = -2000f;
                    break;
                case 6:
                    score = -3000f;
                    break;
                case 7:
                    score = -5000f; // ULTIMATE
                    break;
            }
        }
        
        // A weapon type missing from freshness is swapped for the equipped weapon's type; None
        // stays None.
        if (weapons != null && weapons.EquippedWeapon != null && weaponType != PPRHD_weapon_type.None && !freshness.ContainsKey(weaponType))
        {
            weaponType = weapons.EquippedWeapon.myWeaponType;
        }
        
        float freshnessMultiplier = 1f;
        // Freshness and airborne bonuses scale only positive scores, so penalties keep their fixed
        // size.
        if (score > 0f && weaponType != PPRHD_weapon_type.None)
        {
            freshnessMultiplier = GetFreshnessMultiplier(weaponType);
        }

        float airborneMultiplier = 1f;
        if (score > 0f)
        {
            airborneMultiplier = GetAirborneMultiplier();
        }
        
        // Pistol halves the score; None, Pencil and unlisted types keep 1.
        float flashMultiplier = 1f;
        switch (weaponType)
        {
            case PPRHD_weapon_type.Pistol:
                flashMultiplier = 0.5f;
                break;
            case PPRHD_weapon_type.RocketLauncher:
                flashMultiplier = 1f;
                break;
            case PPRHD_weapon_type.MachineGun:
                flashMultiplier = 1f;
                break;
            case PPRHD_weapon_type.Shotgun:
                flashMultiplier = 1f;
                break;
            case PPRHD_weapon_type.RailGun:
                flashMultiplier = 1f;
                break;
            case PPRHD_weapon_type.Nuke:
                flashMultiplier = 1f;
                break;
            case PPRHD_weapon_type.Pencil:
                break;
        }

        // Base 20 with a Shotgun at freshness 3 and airborne multiplier 1.5 gives 20×3×1.5×1 = 90.
        float actualScore = score * freshnessMultiplier * airborneMultiplier * flashMultiplier;
        
        _currentAmountOfPoints += actualScore;
        
        // _rankOnHold was cleared above, so any total at or below zero resets the meter here.
        if (_currentAmountOfPoints <= 0f && !_rankOnHold)
        {
            ResetComboMeter();
            return;
        }
        ShowComboMeter = true;
        
        float scoreIncrease = actualScore;
        
        // Only gains are banked, rounded up: 12.3 banks 13 and a penalty banks 0.
        int finalComboScore = Mathf.CeilToInt(Mathf.Max(0f, scoreIncrease));
        AddSessionScore(finalComboScore);
        PPRHD_Game.Instance.CountScore(finalComboScore);
        
        // Points are capped at the ULTIMATE threshold, 9000 by default.
        _currentAmountOfPoints = Mathf.Clamp(_currentAmountOfPoints, 0f, rankThresholds[7]);

        // Picks the first rank whose (min, max] range holds the points, such as 950 in (800,
        // 1200], which is rank A. ULTIMATE has no upper bound, and the UI bar gets the chosen
        // rank's range.
        for (int i = 0; i < RANK_COUNT; i++)
        {
            float minPoints = i == 0 ? 0 : rankThresholds[i-1];
                
            float maxPoints = rankThresholds[i];
            // Check if current points fall into this rank's thresholds
            bool inRange = i == 7
                ? CurrentAmountOfPoints > minPoints
                : CurrentAmountOfPoints > minPoints && CurrentAmountOfPoints <= maxPoints;
            
            // Special case: first rank includes starting from 0
            if (i == 0 && CurrentAmountOfPoints > 0 && CurrentAmountOfPoints <= maxPoints)
            {
                inRange = true;
            }
            
            if (inRange)
            {
                _currentRank = i;
                PPRHD_UI.Instance.SetMinComboPoints(minPoints);
                PPRHD_UI.Instance.SetMaxComboPoints(maxPoints);
                break;
            }
        }
        
        // If a positive score lands during a hold and the loop chose a rank below the held one,
        // the held rank and its bar range are put back.
        if ( wasOnHold && score > 0f && _currentRank < previousRank)
        {
            _currentRank = previousRank; // Restore the previous rank
            Vector2 minmax = GetMinMaxPointsBasedOnRank(previousRank);
            PPRHD_UI.Instance.SetMinComboPoints(minmax.x);
            PPRHD_UI.Instance.SetMaxComboPoints(minmax.y);
        }
        
        // Soft floor: if points are at or below 30% of the current rank's upper threshold,
        // raise them to that floor. Not applied to the lowest rank.
        if (_currentAmountOfPoints <= GetMinMaxPointsBasedOnRank(_currentRank).y * 0.3f && _currentRank != 0)
        {
            // At rank A the floor is 0.3×1200 = 360 points.
            _currentAmountOfPoints += GetMinMaxPointsBasedOnRank(_currentRank).y * 0.3f - _currentAmountOfPoints;
        }

        // The peak only rises; on reset it sets the reward weight and bonus.
        _peakRankThisSession = Mathf.Max(_peakRankThisSession, _currentRank);
        
    }
    
    private void UpdateFreshness(float dt)
    {
        // Nothing changes without a freshness table or an equipped weapon.
        if (freshness == null || weapons?.EquippedWeapon == null)
            return;

        
        var equippedWeapon = weapons.EquippedWeapon.myWeaponType;

        // If weapon changed, initialize tracking
        if (_lastWeaponType != equippedWeapon)
        {
            _lastWeaponType = equippedWeapon;
        }

        // Extra freshness of the held weapon wears off down to 1 while a combo is shown
        if (ShowComboMeter && !IsPsychoMode && freshness.ContainsKey(equippedWeapon) && freshness[equippedWeapon] > 1f)
        {
            // The held weapon's freshness above 1 falls at its hold speed and is clamped at 1; a
            // RocketLauncher at 0.6/s needs about 3.3 s to go from 3 to 1.
            freshness[equippedWeapon] -= FreshnessHoldDecaySpeedForWeapon(equippedWeapon) * dt;
            if (freshness[equippedWeapon] < 1f)
            {
                freshness[equippedWeapon] = 1f;
            }
        }

        // Restore freshness for weapons NOT being used
        foreach (var w in freshness.Keys.ToList())
        {
            // Only the held weapon is excluded, so every other weapon, including ones worn below
            // 1, climbs back toward 3.
            if (w != equippedWeapon)
            {
                float restoreSpeed = FreshnessRestoreSpeedForWeapon(w);
                freshness[w] = Mathf.Min(maxFreshnessMultiplier, freshness[w] + restoreSpeed * dt);
            }
        }
    }

    public void OnWeaponUsed(PPRHD_weapon_type weaponType)
    {
        if (freshness == null)
            return;

        // Weapon types not yet in the table join it at full freshness.
        if (!freshness.ContainsKey(weaponType))
        {
            freshness.Add(weaponType, maxFreshnessMultiplier);
        }

        // Shots cost no freshness when at most one weapon other than Pencil and Nuke is available.
        if (weapons.AvailableWeapons.ToArray().Count(w => w != PPRHD_weapon_type.Pencil && w!= PPRHD_weapon_type.Nuke) <= 1)
           return;

        // Per-shot loss starts only once the bonus above 1 has worn off, and it stops at 0.1.
        if (freshness[weaponType] <= 1f && !IsPsychoMode)
        {
            float decaySpeed = FreshnessDecaySpeedForWeaponPerShot(weaponType);
            freshness[weaponType] = Mathf.Max(minFreshnessMultiplier, freshness[weaponType] - decaySpeed);
        }
        
    }

    private float GetFreshnessMultiplier(PPRHD_weapon_type weaponType)
    {
        if (freshness == null)
            return 1f;
        
        if (weaponType == PPRHD_weapon_type.Pencil)
            return 1f; // No freshness penalty for the pencil
        
        // Types absent from the table count as a neutral 1.
        return freshness.TryGetValue(weaponType, out float f) ? f : 1f;
    }
}
