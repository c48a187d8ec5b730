/*
 * Holds asset data that maps damage types to per-body-part gib prefabs, plus default gibs and
 * leftovers. GetAllBodyPartOutcomes flattens every prefab reachable through the damage-type and
 * body-part lists into one list, skipping null entries at each level.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "MELDEVO_DamageTypeOutcomes_", menuName = "DALDELOR/Data/MELDEVO_DamageTypeOutcomes")]
public class MELDEVO_DamageTypeOutcomes : SerializedScriptableObject
{
	public bool useColliderCenterAsVFXCenter = false;
	public float GibsSizeMp = 1f;
	public List<GameObject> DefaultGibs = new List<GameObject>();
	public List<MELDEVO_DamageTypeOutcome> DamageTypeOutcomes = new List<MELDEVO_DamageTypeOutcome>();
	public List<GameObject> StaticLeftovers = new List<GameObject>();
}

[System.Serializable]
public class MELDEVO_DamageTypeOutcome
{
	public List<PPRHD_damage_type> DamageType = new List<PPRHD_damage_type>();
	public List<MELDEVO_BodyPartOutcomes> BodyPartOutcomesList;
}

[System.Serializable]
public class MELDEVO_BodyPartOutcomes
{
	public string ColliderBodyPartName;
	public List<GameObject> OutcomesToSpawn = new List<GameObject>();
}

public static class DamageOutcomeUtils
{
	public static List<GameObject> GetAllBodyPartOutcomes(MELDEVO_DamageTypeOutcomes data, bool includeDefaultGibs = false)
	{
		if (data == null)
		{
			return new List<GameObject>();
		}

		// If DamageTypeOutcomes is null, the ?. makes the whole chain null, which the next check
		// replaces with an empty sequence.
		IEnumerable<GameObject> outcomes =
			data.DamageTypeOutcomes
				?.Where(d => d != null && d.BodyPartOutcomesList != null)
				.SelectMany(d => d.BodyPartOutcomesList)
				.Where(b => b != null && b.OutcomesToSpawn != null)
				.SelectMany(b => b.OutcomesToSpawn);

		if (outcomes == null)
		{
			outcomes = Enumerable.Empty<GameObject>();
		}

		if (includeDefaultGibs == true)
		{
			IEnumerable<GameObject> defaultGibs = data.DefaultGibs;
			// Default gibs go first, so they lead the result.
			outcomes = (defaultGibs ?? Enumerable.Empty<GameObject>()).Concat(outcomes);
		}

		// Nulls are dropped and duplicates removed, keeping the first occurrence: DefaultGibs [A]
		// with outcomes [B, A, null] gives [A, B].
		return outcomes
			.Where(go => go != null)
			.Distinct()
			.ToList();
	}
}
