using System.Collections.Generic;
using UnityEngine;

public class TriggerMonitor : MonoBehaviour
{
	public LayerMask collisionMask;
	private HashSet<Collider> collidingObjects = new HashSet<Collider>();

	private void OnTriggerEnter(Collider other)
	{
		// Verifica si el objeto con el que colisionamos está en la máscara de colisión
		if (IsInLayerMask(other.gameObject, collisionMask))
		{
			collidingObjects.Add(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// Removal ignores the mask, so a collider whose layer changed while inside is still
		// dropped.
		collidingObjects.Remove(other);
	}

	public Collider[] GetCollidingObjects()
	{
		// Returns a copy, so callers can't change the tracked set.
		return new List<Collider>(collidingObjects).ToArray();
	}

	private bool IsInLayerMask(GameObject obj, LayerMask mask)
	{
		return (mask.value & (1 << obj.layer)) != 0;
	}
}
