/*
 * Flashlight ability that cycles through light levels on each press instead of spending charges.
 * OnInputPressed either advances the level or turns the light off, and the overridden StartAbility
 * and StopAbility switch on the matching GameObject in _lightLevels. The highest reachable level
 * comes from the FlashlightLevel_Upgrade stat, subscribed once that stat exists. While the light
 * is on, a timer can trigger flickering, and turning it off sometimes re-arms that timer. Quick
 * on/off toggles raise OnFlashlightPulse, and the current level and on state are saved and
 * restored.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils;
using Characters;
using Characters.Stats;
using DG.Tweening;
using Extensions;
using FMODUnity;
using Sigtrap.Relays;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;
using System;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_ability_flashlight : PPRHD_ability_base
{
    [SerializeField] public List<GameObject> _lightLevels = new();
	private bool _isFlickering;
	public PPRHD_LightFlicker LightFlicker;
	
	public bool IsFlickering => _isFlickering;
	
	private float flickerThreshold = 0.5f;
	private float lastToggleTime = 0f;
	private int toggleCount = 0;
	public Relay OnFlashlightPulse = new();


    private ManualTimer _flickerTimer = new ManualTimer(5);

    public override AbilityType Type => AbilityType.Flashlight;
    private bool _canStartFlickering;

    private int _currentLightLevel;
    private int _maxLightLevel;

	private void Start()
	{
		// If the stat is not unlocked yet, subscription waits for its unlock event.
		var stat = StatType.FlashlightLevel_Upgrade.GetStat();
		if (stat == null)
		{
			Character.Current.OnStatUnlocked
				.Where(s => s == StatType.FlashlightLevel_Upgrade)
				.Subscribe(_ =>
				{
					SubscribeLevel();
				})
				.AddTo(this);
			return;
		}
		SubscribeLevel();
	}

    public void CanFlicker(bool canFlicker) => _canStartFlickering = canFlicker;

	private void SubscribeLevel() => StatType.FlashlightLevel_Upgrade.GetStat().Level.Subscribe(UpgradeFlashLight).AddTo(this);
	private void UpgradeFlashLight(int lvl)
	{
		_maxLightLevel = lvl;
	}

    /// <summary>
    /// This runs before the base input logic checks the running state, so if
    /// abilityCanBeStoppedByInput were true, the same press would turn the light on and then stop
    /// it again.
    /// </summary>
    public override void OnInputPressed()
    {
        base.OnInputPressed();
		if (!IsUnlocked)
			return;

		if (Singleton<PPRHD_player_locomotion_rb>.Instance.IsInStrangeZone)
		{
            Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("You broke your flashlight", false, true, false);
			return;
        }

		SwitchLightLevelOrOff();
    }

    /// <summary>
    /// Always returns false, so the base input path never starts or restarts the light; only
    /// OnInputPressed does.
    /// </summary>
    public override bool TryStartAbility() => false;

    private bool SwitchLightLevelOrOff()
    { 
        if (IsAbilityRunning)
        {
			// Example with 3 lights and max level 1: from off, a press turns on level 0; the next
			// press moves to 1; the next finds 2 above the stat level and turns the light off,
			// resetting to level 0.
			if (_currentLightLevel + 1 <= _maxLightLevel && _currentLightLevel + 1 < _lightLevels.Count)
			{
                _currentLightLevel++;
            }
			else
			{
				_currentLightLevel = 0;
				StopAbility();
				return false;
			}
        }
        // Also re-lights the flashlight after a level advance.
        StartAbility();
		return true;
    }

	public void Flickering(bool start)
	{
		// Repeated calls with the same state do nothing, so OnUpdate can call this every frame.
		if (_isFlickering == start)
			return;
		_isFlickering = start;
		LightFlicker.enabled = start;
		if (!start)
			LightFlicker.Restore();

		// There is a 25% chance of a random stinger sound when flickering begins.
		if (start && RandomUtil.GetChance(25))
		{
			var eventPath = RandomUtil.Next("event:/SFX/Stingers/Short/StingerShort3", "event:/SFX/Stingers/Short/StingerShort5", "event:/SFX/Stingers/Short/StingerShort6");

			PPRHD_Music.Instance.PlaySound(eventPath, default, true);
		}
	}

    /// <summary>
    /// Skips base.StartAbility, so no charge is spent, no stop timer is armed and the weapon is not
    /// hidden.
    /// </summary>
    public override void StartAbility()
    {
        _isAbilityRunning.Value = true;
        ShowFirstPersonObjectOnAbilityStart();
        OnAbilityStarted?.Dispatch();

        foreach (var light in _lightLevels)
        {
            light.SetActive(false);
        }

        _lightLevels[_currentLightLevel].SetActive(true);
        Sfx.Player_FlashlightOn.PlayOneShot();

		HandleFlashlightPulse();
    }

    public override void StopAbility()
    {
        HideFirstPersonObject();

        // Half the time, turning off stops flickering and re-arms the timer with a random 10 to 35
        // second delay; otherwise the previous flicker state carries over.
        if (RandomUtil.GetChance(50))
		{
			Flickering(false);
            _flickerTimer.TotalDuration = UnityEngine.Random.Range(10f, 35f);
            _flickerTimer.Restart();
        }

        foreach (var light in _lightLevels)
        {
            light.SetActive(false);
        }

        base.StopAbility();
		// A death stop skips the off sound and the pulse check.
		if (IsStoppingOnDeath)
			return;

        Sfx.Player_FlashlightOff.PlayOneShot();
		HandleFlashlightPulse();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (!_canStartFlickering)
            return;

        // OnUpdate runs only while the light is on, so the flicker countdown pauses while it is
        // off.
        _flickerTimer.Update(true);
        if (_flickerTimer.IsFinished.Value)
        {
            Flickering(true);
        }
    }

	private void HandleFlashlightPulse()
	{
		float timeSinceLastToggle = Time.time - lastToggleTime;
		lastToggleTime = Time.time;

		// A pulse fires when two toggles come within 0.5 s: on at 10.0 and off at 10.3 gives 0.3,
		// which fires it. Level changes count as toggles too.
		if (timeSinceLastToggle <= flickerThreshold)
		{
			OnFlashlightPulse?.Dispatch();
			toggleCount = 0;
		}
	}

    protected override void OnGameLoaded()
    {
        base.OnGameLoaded();
        // base.Deserialize calls this, so _maxLightLevel is current before the saved level is
        // clamped.
        UpgradeFlashLight(StatType.FlashlightLevel_Upgrade.Level());
    }

    public override Serialized Serialize()
    {
        var data = base.Serialize();
        data.IsRunning = IsAbilityRunning;
        data.CustomLevel = _currentLightLevel;
        return data;
    }

    public override void Deserialize(Serialized serialized)
    {
        base.Deserialize(serialized);

        if (!serialized.IsUnlocked)
            return;

        var totalLevels = _lightLevels?.Count ?? 0;
        var maxLightIndexByArray = Mathf.Max(0, totalLevels - 1);
        var configuredMaxLightIndex = Mathf.Max(0, _maxLightLevel);
        var clampUpper = Mathf.Min(maxLightIndexByArray, configuredMaxLightIndex);
        // Example: 4 lights, stat level 2 and saved level 5 give an upper bound of min(3, 2) = 2,
        // so the light restores at level 2; an empty list bounds it to 0.
        _currentLightLevel = Mathf.Clamp(serialized.CustomLevel, 0, clampUpper);

        if (serialized.IsRunning && !IsAbilityRunning && totalLevels > 0)
        {
            try
            {
                StartAbility();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }

}
