using UnityEngine;

//Destroys the object after a delay
public class KillTime : MonoBehaviour
{
    public float KillDelayTime = 1.0f; //how many seconds until the object is destroyed

    void Awake() 
	{
        // The delay is read once in Awake; changing it later has no effect.
        Destroy(this.gameObject, KillDelayTime);
	}
}
