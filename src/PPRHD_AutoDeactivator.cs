using UnityEngine;
using UnityTimer;

public class PPRHD_AutoDeactivator : MonoBehaviour
{
    public float DeactivationTime = 0.2f;
	void OnEnable()
	{
		gameObject.SetActive(false);
		// Turning the object back on fires OnEnable again, so this disable and timer pair runs on
		// every activation.
		Timer.Register(DeactivationTime, () =>
		{
			gameObject.SetActive(true);
		});
	}
}
