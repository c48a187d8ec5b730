/*
 * Maps a damage type to a handling result from three inspector lists, each active only while its
 * own flag is on. The checks run in the order ignore, reflect, avoid, so a type listed in several
 * enabled lists gets the first match. For example, with reflect and avoid both enabled and the
 * type in both lists, the result is Reflected. A type that is unlisted, or listed only under
 * disabled flags, gives None.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay
{
	[System.Serializable]
	public class DamageHandlerConfig
	{
		[SerializeField] private bool _ignoreDamage;
		[SerializeField] private List<PPRHD_damage_type> _ignoredDamageTypes = new List<PPRHD_damage_type>();

		[SerializeField] private bool _reflectDamage;	
		[SerializeField] private List<PPRHD_damage_type> _reflectedDamageTypes = new List<PPRHD_damage_type>();
	
		[SerializeField] private bool _avoidDamage;
		[SerializeField] private List<PPRHD_damage_type> _avoidedDamageTypes = new List<PPRHD_damage_type>();

		public DamageHandleResult GetHandleResult(PPRHD_damage_type damageType)
		{
			if (_ignoreDamage && _ignoredDamageTypes.Contains(damageType))
				return DamageHandleResult.Ignored;
			
			if (_reflectDamage && _reflectedDamageTypes.Contains(damageType))
				return DamageHandleResult.Reflected;
			
			if (_avoidDamage && _avoidedDamageTypes.Contains(damageType))
				return DamageHandleResult.Avoided;
			
			return DamageHandleResult.None;
		}
	}
}
