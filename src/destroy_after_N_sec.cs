/*
 * Destroys its GameObject destroy_time seconds after Start.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class destroy_after_N_sec : MonoBehaviour
{
	public float destroy_time = 1;

	void Start()
	{
		// Invoke finds the method by name, so this string must match destroy_me.
		Invoke("destroy_me", destroy_time);
	}

	void destroy_me()
	{
		Destroy(gameObject);
	}
}
