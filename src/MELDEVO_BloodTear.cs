/*
 * Stretches a blood streak down from zero height over 15–30 seconds, randomly mirrored.
 */
using DG.Tweening;
using UnityEngine;

public class MELDEVO_BloodTear : MonoBehaviour
{
	public Vector3 MaxScale;

	private void Start()
	{
		MaxScale = transform.localScale;
		// The integer range excludes 2, so 0 or 1 becomes -1 or 1.
		var negativeMp = (Random.Range(0, 2) * 2 - 1); // Math is Math, что не говори
		transform.localScale = new Vector3(Random.Range(0.12f, 0.7f) * negativeMp, 0, 1);
		
		transform.DOScale(new Vector3(transform.localScale.x, MaxScale.y * Random.Range(0.8f, 1.3f), transform.localScale.z), Random.Range(15f, 30f)).SetLink(gameObject);
	}
}
