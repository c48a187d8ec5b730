/*
 * Asset holding two texture pools. Each property read returns a random texture from its pool, and
 * an empty pool makes the read throw.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[CreateAssetMenu(fileName = "New Blood Decal Data", menuName = "Decal Data", order = 51)]
public class blood_decal_data : ScriptableObject
{


	[SerializeField] private Texture[] get_hit_light_list;
	[SerializeField] private Texture[] get_hit_death_list;
	public Texture GetHitLightList => get_hit_light_list [ Random.Range(0, get_hit_light_list.Length) ];
	public Texture GetHitDeathList => get_hit_death_list [ Random.Range(0, get_hit_death_list.Length) ];
}
