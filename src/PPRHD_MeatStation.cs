/*
 * Turns the energy state of a child PPRHD_Meat into a power station: Awake subscribes to its
 * good-energy, bad-energy and death events. Each handler hides the game's target marker on this
 * object, records the power type, plays a sound and particles, and toggles the three VFX objects.
 * Good and bad power fire their level-script events after Delay through a timer, cancelling any
 * pending one so only the latest state reports. Losing power cancels the timer and fires at once;
 * OnPowerStateChanged fires immediately in every case.
 */
using System;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;

public class PPRHD_MeatStation : MonoBehaviour
{
	public GameObject VFX_Good;
	public GameObject VFX_Bad;
	public GameObject VFX_PowerOn;

	public enum PowerOutType
	{
		Good,
		Bad,
		None
	}

	public PowerOutType CurrentPowerOutType => _currentPowerOutType;

	/// <summary>
	/// None until the meat reports energy.
	/// </summary>
	private PPRHD_MeatStation.PowerOutType _currentPowerOutType = PPRHD_MeatStation.PowerOutType.None;
	private PPRHD_Meat _meat;

	[SLevelScript(Category = "Power")]
	public UnityEvent OnPowerGood;

	[SLevelScript(Category = "Power")]
	public UnityEvent OnPowerBad;

	[SLevelScript(Category = "Power")]
	public UnityEvent OnNoPower;

	public UnityEvent OnPowerStateChanged;

	/// <summary>
	/// Seconds between a good or bad change and its OnPowerGood or OnPowerBad event.
	/// </summary>
	public float Delay = 1.3f;

	private Timer DelayTimer;

	private void Awake()
	{
		// Awake expects a PPRHD_Meat among the children.
		this._meat = base.GetComponentInChildren<PPRHD_Meat>();
		this._meat.GoodEnergyOn.AddListener(new Action(this.PowerGood), false);
		this._meat.BadEnergyOn.AddListener(new Action(this.PowerBad), false);
		this._meat.OnDied.AddListener(new Action<PPRHD_Damage>(this.NoPower), false);
	}

	public void PowerGood()
	{
		Singleton<PPRHD_Game>.Instance.HideTargetMarker(base.gameObject);
		
		PPRHD_MeatStation pprhdMeatStation = this;
		this._currentPowerOutType = PPRHD_MeatStation.PowerOutType.Good;
		GameSounds.Instance.PlayOneShot("event:/SFX/PROTOTYPE/Level/PowerOn", base.transform.position);
		// Particles spawn at VFX_Bad's position in all three handlers.
		PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Spawn, pprhdMeatStation.VFX_Bad.transform.position, new Vector3?(Vector3.up), 2f);
		pprhdMeatStation.VFX_Good.SetActive(true);
		pprhdMeatStation.VFX_Bad.SetActive(false);
		pprhdMeatStation.VFX_PowerOn.SetActive(true);
		DelayTimer?.Cancel();
		this.DelayTimer = Timer.Register(this.Delay, (() =>
		{
			OnPowerGood?.Invoke();
		}));
		
		OnPowerStateChanged?.Invoke();
	}

	public void PowerBad()
	{
		Singleton<PPRHD_Game>.Instance.HideTargetMarker(base.gameObject);

		PPRHD_MeatStation pprhdMeatStation = this;
		this._currentPowerOutType = PPRHD_MeatStation.PowerOutType.Bad;
		GameSounds.Instance.PlayOneShot("event:/SFX/PROTOTYPE/Level/PowerOn", base.transform.position);
		PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Spawn, pprhdMeatStation.VFX_Bad.transform.position, new Vector3?(Vector3.up), 2f);
		pprhdMeatStation.VFX_Good.SetActive(false);
		pprhdMeatStation.VFX_Bad.SetActive(true);
		pprhdMeatStation.VFX_PowerOn.SetActive(true);
		DelayTimer?.Cancel();
		this.DelayTimer = Timer.Register(this.Delay, (() =>
		{
			OnPowerBad?.Invoke();
		}));
		
		OnPowerStateChanged?.Invoke();
	}

	public void NoPower(PPRHD_Damage pprhdDamage)
	{
		Singleton<PPRHD_Game>.Instance.HideTargetMarker(base.gameObject);

		PPRHD_MeatStation pprhdMeatStation = this;
		this._currentPowerOutType = PPRHD_MeatStation.PowerOutType.None;
		GameSounds.Instance.PlayOneShot("event:/SFX/Level/Electricity/ElectricSpark", base.transform.position);
		PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Spawn, pprhdMeatStation.VFX_Bad.transform.position, new Vector3?(Vector3.up), 2f);
		pprhdMeatStation.VFX_Good.SetActive(false);
		pprhdMeatStation.VFX_Bad.SetActive(false);
		pprhdMeatStation.VFX_PowerOn.SetActive(false);
		// Cancelling keeps a delayed good or bad event from firing after power is lost.
		DelayTimer?.Cancel();
		this.OnNoPower?.Invoke();
		
		OnPowerStateChanged?.Invoke();
	}
}
