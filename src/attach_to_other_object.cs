/*
 * Every frame, moves this object's position and/or rotation toward the target object's, plus fixed
 * offsets, using the lerp factors.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class attach_to_other_object : MonoBehaviour
{
	[Header("object")]
	public GameObject object_to_attach;

	[Header("position")]
	public bool attach_position;
	public Vector3 attach_position_offset = Vector3.zero;
	public  float lerp_attach_position_factor = 1;

	[Header ("rotation")]
	public bool attach_rotation;
	public Quaternion attach_rotation_offset = Quaternion.identity;
	public float lerp_attach_rotation_factor = 1;

	void Update ()
	{
		if(object_to_attach)
		{
			if(attach_position)
			{
				// A factor of 1 snaps to the target each frame. A factor of 0.5 closes half the
				// remaining gap per frame, so the smoothing depends on frame rate.
				transform.position = Vector3.Lerp(transform.position, object_to_attach.transform.position + attach_position_offset, lerp_attach_position_factor);
			}

			if(attach_rotation)
			{
				// The offset is multiplied on the right, so it acts in the target's local frame.
				transform.rotation = Quaternion.Lerp(transform.rotation, object_to_attach.transform.rotation * attach_rotation_offset, lerp_attach_rotation_factor);
			}
		}
	}	
}
