using UnityEngine;

public class Autorotate : MonoBehaviour {

	public Vector3 rotationSpeed;
    private Vector3 rotationPos = Vector3.zero;
	
	
	// Update is called once per frame
	void Update ()
	{
        // Accumulated Euler angles turn each axis at rotationSpeed degrees per second.
        rotationPos += rotationSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(rotationPos);
    }
}
