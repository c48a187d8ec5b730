/*
 * Grows a gore puddle from zero to its prefab scale times 0.8–1.2 over 5–10 seconds, and removes
 * it from the gore manager's counters when destroyed.
 */
using DG.Tweening;
using UnityEngine;
using Zenject;

public class MELDEVO_BloodPuddle : MonoBehaviour, PPRHD_GoreObject
{
	[field: SerializeField] public PPRHD_GoreType GoreObjectType { get; set; }
	[Inject]
	private PPRHD_GoreManager goreManager;
	public bool IsDestroying { get; set; }
	
	public Vector3 MaxScale;

	private void Start()
	{
		// The authored scale is read before zeroing, since it is the tween's target.
		MaxScale = transform.localScale;
		transform.localScale = Vector3.zero;
		
		transform.DOScale(MaxScale * Random.Range(0.8f, 1.2f), Random.Range(5f, 10f)).SetLink(gameObject);
	}

	public void StartDestroying()
	{
		IsDestroying = true;
		Destroy(gameObject);
	}

	public void OnDestroy()
	{
		PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
	}
}
