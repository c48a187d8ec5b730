using UnityEngine;
using UnityTimer;

public class PPRHD_AutoDeactivator : MonoBehaviour
{
    public float DeactivationTime = 0.2f;
	void OnEnable()
	{
		// Each activation turns the object off again after DeactivationTime.
		Timer.Register(DeactivationTime, () =>
		{
			gameObject.SetActive(false);
		});
	}
}
