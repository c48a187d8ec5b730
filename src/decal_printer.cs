/*
 * When this object hits something tagged "geo", prints a blood decal at the first contact point
 * with a 50% chance, at most once per enable.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class decal_printer : MonoBehaviour
{
	private int decals_amount_to_print = 1;

	int printed_decals = 0;

	private void OnEnable()
	{
		// The count restarts each time the object is enabled.
		printed_decals = 0;
	}

	void OnCollisionEnter(Collision other)
	{
		if( other.transform.CompareTag("geo") && printed_decals < decals_amount_to_print && ( Random.value >= 0.5f ) )
		{
			PPRHD_VFX_tools.PrintBloodDecal(other.contacts[0].point, other.contacts[0].normal, 0.25f);
			printed_decals++;
		}
	}
}
