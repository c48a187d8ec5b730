/*
 * Runs the heal ability in two modes picked by the player's character type. The normal mode shows
 * the syringe, sets a slow-motion override and suppresses fire. The Otherworlder mode needs a full
 * blood bar, makes the player immortal, ramps slow motion and starts psycho mode, which is handed
 * the activation explosion. TryStartAbility gates the start on blood, OnUpdate heals and drains
 * blood until none is left and then stops the ability, and StopAbility undoes the state of the
 * current mode. On the way out the syringe crossfades into Unenject, and UnityUpdate polls the
 * animator until that state has played through or a deadline passes, then runs the base hide.
 */
using FMOD.Studio;
using System.Collections;
using Assets.Scripts.Utils;
using Characters.Stats;
using DALDELOR.Scripts.ToolsEngine;
using StateMachine;
using UnityEngine;
using Zenject;

public class PPRHD_heal_ability : PPRHD_ability_base
{
	[Inject]
	IGameStateMachine _gameStateMachine;
	[Inject]
	PPRHD_player_camera _playerCamera;
	[Inject]
	IGameSounds _sounds;

	public float BloodCost = 50;

	public float HealAmount = 50;

	[UnityEngine.SerializeField]
	private System.Collections.Generic.List<Sprite> _psychoStartSprites = new System.Collections.Generic.List<Sprite>();

	[UnityEngine.SerializeField]
	private System.Collections.Generic.List<Sprite> _psychoEndSprites = new System.Collections.Generic.List<Sprite>();


	[Header("Otherworlder")]

	[SerializeField]
	private float _overworlderMaxBlood = 100;

	[SerializeField]
	private float _overworlderBloodCost = 50;

	[SerializeField]
	private float _overworlderDamageMp = 2;

	[SerializeField]
	private float _overworlderKickDamage = 50;

	[SerializeField]
	[Range(0f, 1f)] private float _overworlderKickBloodRestorePercent = 0.15f;

	[SerializeField] private float _overworlderActivationExplosionDamage = 100;

	[SerializeField] private float _overworlderActivationExplosionForce = 50f;
	[SerializeField] private bool _overworlderActivationExplosionForceAIToFall = true;

	[SerializeField] private PPRHD_Explosion.PPRHD_ExplosionScale _overworlderActivationExplosionScale = PPRHD_Explosion.PPRHD_ExplosionScale.big;

	[SerializeField] private float _overworlderActivationSlowmoScale = 0.05f;

	[SerializeField] private float _overworlderActivationSlowmoRestoreTime = 1.5f;

	[SerializeField]
	private float _overworlderMoveSpeedMp = 1.5f;

	private EventInstance injectionLoopEvent;
	private EventInstance injectionLoopHealingEvent;

	public float OverworlderMoveSpeedMp => _overworlderMoveSpeedMp;

	public float OverworlderMaxBlood => _overworlderMaxBlood;

	public float OverworlderDamageMp => _overworlderDamageMp;

	public float OverworlderKickDamage => _overworlderKickDamage;

	public float OverworlderKickBloodRestorePercent => _overworlderKickBloodRestorePercent;

	public override AbilityType Type => AbilityType.Heal;

	/// <summary>
	/// Read from the player on each access, so every branch below follows the character type at
	/// that moment.
	/// </summary>
	private bool IsOtherworlder =>
		PPRHD_player_locomotion_rb.Instance.CharacterType == Characters.CharacterType.Otherworlder;

	// the otherworlder heals without the syringe
	public bool ShowsSyringe => !IsOtherworlder;

	/// <summary>
	/// An Otherworlder run cannot be ended by input; it ends when OnUpdate runs out of blood or
	/// StopAbility is called from outside.
	/// </summary>
	protected override bool CanByStoppedByInput => !IsOtherworlder && base.CanByStoppedByInput;

	protected override void ShowFirstPersonObjectOnAbilityStart()
	{
		if (IsOtherworlder)
		{
			return;
		}

		base.ShowFirstPersonObjectOnAbilityStart();

		// 0 starts the injection from the first frame
		if (_animator && _animator.isActiveAndEnabled && _animator.HasState(0, InjectState))
		{
			_animator.Play(InjectState, 0, 0);
		}
	}

	[Header("Animation")]
	[Tooltip("animator of the first person syringe with the Inject FusingLoop Unenject states, taken from its children when empty")]
	[SerializeField] private Animator _animator;

	protected override void EndFirstPersonObject()
	{
		// Death, a missing or disabled animator, or a controller without Unenject take the plain
		// hide at once.
		if (IsStoppingOnDeath || !_animator || !_animator.isActiveAndEnabled || !_animator.HasState(0, UnenjectState))
		{
			base.EndFirstPersonObject();
			return;
		}
		_unenjecting = true;
		_unenjectSeen = false;
		// Provisional deadline in unscaled time, so slow motion does not stretch it: with the 0.1
		// s default blend it is 0.35 s from now. It is replaced once Unenject is first seen.
		_unenjectEndAt = UnityEngine.Time.unscaledTime + _unenjectBlend + 0.25f;
		_animator.CrossFadeInFixedTime(UnenjectState, _unenjectBlend, 0, 0);
	}

	// the unenject clip has no end time of its own, the wait ends when the animator
	// has played the Unenject state through, the fallback times out
	private bool _unenjecting;
	private bool _unenjectSeen;
	private float _unenjectEndAt;
	private bool _suppressPsychoStop;

	[Tooltip("seconds of the blend from FusingLoop into Unenject")]
	[SerializeField] private float _unenjectBlend = 0.1f;

	private static readonly int InjectState = Animator.StringToHash("Inject");
	private static readonly int UnenjectState = Animator.StringToHash("Unenject");

	protected override void UnityUpdate()
	{
		if (!_unenjecting)
		{
			return;
		}
		if (!_animator)
		{
			_unenjecting = false;
			return;
		}
		if (!_animator.isActiveAndEnabled)
		{
			FinishUnenject();
			return;
		}

		// During a blend the next state is read, so Unenject counts as reached while it is still
		// fading in.
		bool inTransition = _animator.IsInTransition(0);
		AnimatorStateInfo info = inTransition
			? _animator.GetNextAnimatorStateInfo(0)
			: _animator.GetCurrentAnimatorStateInfo(0);
		if (info.shortNameHash == UnenjectState)
		{
			// an empty state counts as done, no end time to meet
			bool empty = inTransition
				? _animator.GetNextAnimatorClipInfoCount(0) == 0
				: _animator.GetCurrentAnimatorClipInfoCount(0) == 0;
			if (empty)
			{
				FinishUnenject();
				return;
			}
			// on the first contact with the state, the fallback end is set from the rest of the clip
			float playHead = info.normalizedTime * info.length;
			if (!_unenjectSeen)
			{
				_unenjectSeen = true;
				// The deadline becomes the rest of the clip plus 0.1 s: a 0.5 s clip seen at
				// playhead 0.1 s gives now + 0.5 s.
				_unenjectEndAt = UnityEngine.Time.unscaledTime + info.length - playHead + 0.1f;
			}
			// a looping state never settles, wait for the next wrap
			bool finished = info.loop
				? playHead + UnityEngine.Time.unscaledDeltaTime >= info.length
				: playHead >= info.length;
			if (finished)
			{
				FinishUnenject();
				return;
			}
		}

		// Also reached when Unenject never shows up, so the end still finishes at the provisional
		// deadline.
		if (UnityEngine.Time.unscaledTime >= _unenjectEndAt)
		{
			FinishUnenject();
		}
	}

	private void FinishUnenject()
	{
		// Does nothing when no unenject is pending, so StartAbility can call it every time and the
		// base hide runs at most once per end.
		if (!_unenjecting)
		{
			return;
		}
		_unenjecting = false;
		base.EndFirstPersonObject();
	}

	public override void StopOnDeath()
	{
		// Clears the pending unenject so UnityUpdate does not hide the object after the death
		// stop.
		_unenjecting = false;
		base.StopOnDeath();
	}


	// the syringe animator is taken from the first person object children when
	// it was not assigned
	public override void InitAbility()
	{
		base.InitAbility();
		// Fills only an unassigned animator; the search includes inactive children.
		if (!_animator && firstPersonObject)
		{
			_animator = firstPersonObject.GetComponentInChildren<Animator>(true);
		}
	}

	public override void StartAbility()
	{
		// a fast end still running would hide the prefab while this ability is on
		FinishUnenject();
		// An Otherworlder start cancels a running jumpscare before the ability takes over.
		if (IsOtherworlder && PPRHD_player_camera.Instance.IsJumpScared)
		{
			PPRHD_player_camera.Instance.StopJumpscare();
		}
		base.StartAbility();
		if (IsOtherworlder)
		{
			PPRHD_player_locomotion_rb.Instance.Health.UpdateImmortal(true);
			MELDEVO_AI_Sensor.NotifyNearbySensors(PPRHD_player_locomotion_rb.Instance.transform.position, 20.0f);
			PPRHD_player_feedback.Instance.slowmo_ramp_to_normal(_overworlderActivationSlowmoScale, _overworlderActivationSlowmoRestoreTime);
			// The lambda gives psycho mode the activation explosion, built from the serialized
			// settings at the player's position.
			PPRHD_UI.Instance.StartPsychoMode(-1.0f, _psychoStartSprites, _psychoEndSprites, false, false, false, true, () =>
			{
				PPRHD_Game.Instance.SpawnExplosion(true, PPRHD_player_locomotion_rb.Instance.transform.position, PPRHD_player_locomotion_rb.Instance.gameObject, _overworlderActivationExplosionScale, 0f, _overworlderActivationExplosionDamage, _overworlderActivationExplosionForce, _overworlderActivationExplosionForceAIToFall);
			}, true);
		}
		else
		{
			// The 0.2 scale goes through the difficulty settings; StopAbility clears the override
			// with null.
			_gameStateMachine.SetSlowMoOverride(Configs.Difficulty.ApplyPlayerSlowMo(0.2f));
			PPRHD_player_locomotion_rb.Instance.IsInSlowMo = true;
			PPRHD_player_locomotion_rb.Instance.StatusEffectManager.SuppressFire = true;
		}
		// Each loop instance is created once and reused across starts while it stays valid.
		if (!injectionLoopEvent.isValid())
		{
			injectionLoopEvent = _sounds.CreateInstanceAndAttachToObject("event:/SFX/Player/SlowmotionInjection",
				firstPersonObject);
		}
		if (!injectionLoopHealingEvent.isValid())
		{
			injectionLoopHealingEvent = _sounds.CreateInstanceAndAttachToObject("event:/SFX/Player/SlowmotionInjectionHeal",
				firstPersonObject);
		}

		// Any level of the healing perk picks the healing loop instead of the plain one.
		if (StatType.HealAbility_Healing_Perk.Level() > 0)
		{
			if (injectionLoopHealingEvent.isValid())
				injectionLoopHealingEvent.start();
		}
		else
		{
			if (injectionLoopEvent.isValid())
				injectionLoopEvent.start();
		}
	}

	// stops the ability while leaving the psycho mode on screen, for when another
	// sequence takes the screen over
	public void StopForPsychoTakeover()
	{
		if (!IsAbilityRunning || !IsOtherworlder)
		{
			return;
		}
		// The flag makes StopAbility leave psycho mode running and is reset at once, so later
		// stops close it as usual.
		_suppressPsychoStop = true;
		StopAbility();
		_suppressPsychoStop = false;
	}

	public override void StopAbility()
	{
		base.StopAbility();
		if (IsOtherworlder)
		{
			// another sequence owns the psycho mode when it took the screen over
			if (!_suppressPsychoStop)
			{
				PPRHD_UI.Instance.StopPsychoMode(_psychoEndSprites, false, true);
			}
			PPRHD_player_locomotion_rb.Instance.Health.UpdateImmortal(false);
		}
		else
		{
			_gameStateMachine.SetSlowMoOverride(null);
			PPRHD_player_locomotion_rb.Instance.IsInSlowMo = false;
			PPRHD_player_locomotion_rb.Instance.StatusEffectManager.SuppressFire = false;
		}

		// The pickup sound is skipped when the stop comes from death.
		if (!IsStoppingOnDeath)
			GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupHealth");

		if (injectionLoopEvent.isValid())
		{
			injectionLoopEvent.stop(STOP_MODE.ALLOWFADEOUT);
		}
		if (injectionLoopHealingEvent.isValid())
		{
			injectionLoopHealingEvent.stop(STOP_MODE.ALLOWFADEOUT);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		//deactivate slowmo when destroyed
		if (_gameStateMachine?.HasSlowMoOverride == true)
		{
			_gameStateMachine.SetSlowMoOverride(null);
		}
	}

	public override bool TryStartAbility()
	{
		// The Otherworlder needs a full bar: 80 of 100 blood is refused, and the message shows
		// only when the ability is unlocked.
		if (IsOtherworlder &&
			PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) <
			PPRHD_player_inventory.Instance.GetMaxResourceAmount(PPRHD_ResourceType.blood))
		{
			if (IsUnlocked)
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("not_enough_blood",false,true);
			}

			return false;
		}
		// The normal mode starts with any blood above zero.
		if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) > 0)
		{
			//apply healing
			StartAbility();
			Color c = Color.white;
			c.a = 0.1f;
			PPRHD_player_feedback.Instance.flash_screen(c, 1.0f, -1.0f);

			GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupHealth");

			return true;
		}
		else
		{
			if (IsUnlocked)
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("not_enough_blood",false,true);
			}
		}
		return false;
	}

	public override void OnUpdate()
	{
		if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) > 0)
		{
			// Healing per call scales with timeScale and the perk value.
			PPRHD_player_locomotion_rb.Instance.Health.Heal(Time.timeScale * HealAmount * StatType.HealAbility_Healing_Perk.Value(), false, false, true);
			// A 5% chance per call, scaled by the perk value, plays the heal effect in normal mode
			// only.
			if (!IsOtherworlder && RandomUtil.GetChance(0.05f * StatType.HealAbility_Healing_Perk.Value()))
			{
				_playerCamera.healVfx.PlayHealVFX();
			}
			if (IsOtherworlder)
			{
				// Drained per second through deltaTime: at the default 50 per second, 100 blood
				// lasts about 2 s of scaled time.
				PPRHD_player_inventory.Instance.AddResourceAmount(
					PPRHD_ResourceType.blood, -_overworlderBloodCost * UnityEngine.Time.deltaTime);
			}
			else
			{
				// Normal mode drains a fixed BloodCost per call, scaled by timeScale rather than
				// by frame time.
				PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.blood, -Time.timeScale * BloodCost);
			}
		}
		else
		{
			// The message is shown only in normal mode, but the ability stops in both modes.
			if (IsUnlocked && !IsOtherworlder)
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("no_blood",false,true);
			}
			StopAbility();
		}
	}

	/// <summary>
	/// Heals in 0.1 s steps that spread HealAmount over abilityUseTime: a 2 s use time gives 20
	/// steps of HealAmount/20, ending when the time is used up or health is full.
	/// </summary>
	IEnumerator heal()
	{
		float time_elapsed = 0;
		float t2 = abilityUseTime / 0.1f;
		while (true)
		{
			PPRHD_player_locomotion_rb.Instance.Health.Heal(HealAmount / t2, false, true, true);

			time_elapsed += 0.1f;
			if (time_elapsed >= abilityUseTime ||
			    PPRHD_player_locomotion_rb.Instance.Health.HealthAmount ==
			    PPRHD_player_locomotion_rb.Instance.Health.HealthAmountMax)
			{
				StopCoroutine(healTimer);
				OnAbilityEnded?.Dispatch();
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	Coroutine healTimer;

}
