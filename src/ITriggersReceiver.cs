/*
 * Lets an object receive Unity trigger-enter callbacks through an interface.
 */
using UnityEngine;

public interface ITriggersReceiver
{
	
	
	public void OnTriggerEnter(Collider other);
}
