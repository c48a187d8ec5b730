/*
 * Exposes an inspector AutoStart flag; its Start method has an empty body.
 */
using UnityEngine;

public class MELDEVO_DropletSpawner : MonoBehaviour
{
	public bool AutoStart;
	private bool UnderDecalSpawned;

	private void Start()
	{
		
	}
}
