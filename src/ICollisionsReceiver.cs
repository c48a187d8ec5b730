/*
 * Lets an object receive Unity collision-enter callbacks through an interface rather than a
 * concrete type.
 */
using UnityEngine;

public interface ICollisionsReceiver
{
	
	
	public void OnCollisionEnter(Collision other);
}
