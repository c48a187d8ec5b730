/*
 * Forwards Unity trigger enter and exit events as relay dispatches carrying the other collider's
 * GameObject, so listeners need no trigger callbacks.
 */
using Sigtrap.Relays;
using UnityEngine;

public class PPRHD_SimpleTrigger : MonoBehaviour
{
	public Relay<GameObject> OnObjectEntersRelay = new Relay<GameObject>();

	public Relay<GameObject> OnObjectExitsRelay = new Relay<GameObject>();
	private void OnTriggerEnter(Collider other)
	{
		OnObjectEntersRelay?.Dispatch(other.gameObject);
	}

	private void OnTriggerExit(Collider other)
	{
		OnObjectExitsRelay?.Dispatch(other.gameObject);
	}
}
