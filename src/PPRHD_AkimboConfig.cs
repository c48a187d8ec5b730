/*
 * Holds per-weapon settings for dual-wielding in a ScriptableObject asset that is loaded from
 * Resources on first use. For returns the entry for a weapon, or shared defaults when there is no
 * asset or no matching entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_AkimboConfig", menuName = "DALDELOR/PPRHD_AkimboConfig")]
public class PPRHD_AkimboConfig : ScriptableObject
{
	[Serializable]
	public class Settings
	{
		public PPRHD_weapon_type Weapon;

		public bool Volley;

		public float SpreadScale = 1.5f;

		public float Stray = 1.5f;

		public float RecoilScale = 1.5f;

		[Range(0f, 1f)]
		public float Gap = 0.5f;

		public float DrawDelay = 0.15f;
	}

	private const string ResourcePath = "Configs/PPRHD_AkimboConfig";

	private const string Help = "Как пушка ведёт себя, когда их две в руках. Пушка без строки берёт значения по умолчанию.\n\nSpreadScale — во сколько раз растёт собственный разброс пушки, у дробовика и сноп дроби. 1 = как с одной.\nStray — на сколько градусов максимум каждый выстрел уходит от прицела в случайную сторону. Действует и на пушки без своего разброса (пистолет, рейлган). 0 = без увода.\nRecoilScale — во сколько раз сильнее отдача уводит камеру с каждого выстрела. 1 = как с одной.\nGap — какую долю fireRate вторая пушка ждёт после выстрела первой при новом нажатии. 0 = пушки независимы, быстрое двойное нажатие даёт два выстрела подряд, дальше у каждой своя перезарядка. При зажатой кнопке всегда ждёт минимум половину fireRate.\nVolley — обе пушки стреляют одновременно залпом, а не по очереди. Патроны тратят обе, звук и отдача камеры один раз.\nDrawDelay — через сколько секунд после правой пушки достаётся левая, со своим звуком.";

	/// <summary>
	/// One shared default instance is returned to every caller, so changing its fields affects all
	/// weapons without a row.
	/// </summary>
	private static readonly Settings Fallback = new Settings();

	private static PPRHD_AkimboConfig _instance;

	/// <summary>
	/// Marks that loading was tried. A missing asset is not looked up again, and all later calls
	/// use the defaults.
	/// </summary>
	private static bool _loaded;

	public List<Settings> Weapons = new List<Settings>();

	public static Settings For(PPRHD_weapon_type weapon)
	{
		if (!_loaded)
		{
			_instance = Resources.Load<PPRHD_AkimboConfig>("Configs/PPRHD_AkimboConfig");
			_loaded = true;
		}
		if (_instance != null)
		{
			// Linear scan in list order. If a weapon appears more than once, the first row wins.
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
