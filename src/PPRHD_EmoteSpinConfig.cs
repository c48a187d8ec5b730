/*
 * Holds per-weapon settings for the weapon spin emote in a ScriptableObject asset that is loaded
 * from Resources on first use. For returns the entry for a weapon, or shared defaults when there
 * is no asset or no matching entry. Each field's tooltip gives its unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_EmoteSpinConfig", menuName = "DALDELOR/PPRHD_EmoteSpinConfig")]
public class PPRHD_EmoteSpinConfig : ScriptableObject
{
	[Serializable]
	public class Settings
	{
		public PPRHD_weapon_type Weapon;

		[Tooltip("пока зажата кнопка выстрела спин не стартует чтобы автоматическая стрельба не дёргала его на каждом выстреле")]
		public bool WaitFireRelease;

		[Tooltip("крутить в другую сторону без галки против часовой на экране а пушка с осью поперёк экрана как Nuke кувыркается верхом вперёд")]
		public bool Reverse;

		[Tooltip("сколько оборотов обе пушки делают вместе в начале эквипа когда их две, сразу на скорости Speed и с торможением Stop и заносом как при отпускании кнопки, 0 без спина")]
		public int DoubleEquipTurns;

		[Tooltip("обороты в секунду пока кнопка зажата")]
		public float Speed = 2f;

		[Tooltip("секунды разгона от нуля до полной скорости")]
		public float RampUp = 0.2f;

		[Tooltip("секунды торможения с полной скорости до целого оборота после отпускания кнопки не резче этого")]
		public float Stop = 0.4f;

		[Tooltip("на сколько градусов пушка по инерции проскакивает целый оборот после отпускания кнопки 0 без заноса")]
		public float Overshoot = 12f;

		[Tooltip("сколько раз в секунду пушка качается туда обратно пока успокаивается после заноса")]
		public float WobbleFrequency = 3f;

		[Tooltip("как быстро гаснут качания после заноса от 0 до 1 меньше дольше качается ближе к 1 почти без обратного качания")]
		[Range(0.05f, 0.95f)]
		public float WobbleDamping = 0.35f;

		[Tooltip("секунды после выстрела когда крутить нельзя каждый выстрел начинает отсчёт заново")]
		public float AfterShot = 0.25f;

		[Tooltip("секунды торможения с полной скорости после выстрела пушка докручивает вперёд до целого оборота с тем же заносом только жёстче чем при отпускании")]
		public float Cancel = 0.3f;
	}

	private const string ResourcePath = "Configs/PPRHD_EmoteSpinConfig";

	/// <summary>
	/// One shared default instance is returned for every weapon without a row, so changing its
	/// fields at runtime affects all of them.
	/// </summary>
	private static readonly Settings Fallback = new Settings();

	private static PPRHD_EmoteSpinConfig _instance;

	/// <summary>
	/// Marks that loading was tried. A missing asset is not looked up again, and all later calls
	/// get the defaults.
	/// </summary>
	private static bool _loaded;

	[Tooltip("пушка без строки крутится со значениями по умолчанию")]
	public List<Settings> Weapons = new List<Settings>();

	public static Settings For(PPRHD_weapon_type weapon)
	{
		if (!_loaded)
		{
			_instance = Resources.Load<PPRHD_EmoteSpinConfig>("Configs/PPRHD_EmoteSpinConfig");
			_loaded = true;
		}
		if (_instance != null)
		{
			// Linear scan in list order. If a weapon has several rows, the first one is returned.
			foreach (Settings weapon2 in _instance.Weapons)
			{
				if (weapon2.Weapon == weapon)
				{
					return weapon2;
				}
			}
		}
		return Fallback;
	}
}
