/*
 * Animates a blood droplet that waits 3 seconds, then falls to the surface below it, spawning a
 * small splash and a blood decal where it lands and turning to face that surface. A droplet facing
 * mostly down sags slightly and then drops; any other droplet is treated as stuck to a wall and
 * slides down at a random speed. While sliding, Update checks each frame that the wall is still
 * there, and if it is gone, it kills the slide and drops straight to the same end point.
 * StartDestroying shrinks the droplet before destroying it, and OnDestroy takes it out of the gore
 * counters.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class MELDEVO_Droplet: MonoBehaviour, PPRHD_GoreObject
{
	[field: SerializeField] public PPRHD_GoreType GoreObjectType { get; set; }
	public bool IsDestroying { get; set; }
	
	private Vector3 startPos;
	private Vector3 endPos;
	private Coroutine ScaleDownCoroutine;
	
	private bool IsOnWall = false;
	
	private Sequence WallFalling;

	private void Start()
	{
		startPos = transform.position;
		transform.localScale *= Random.Range(0.5f, 1.25f);
		
		Vector3 r = transform.rotation.eulerAngles;
		r.z += Random.Range(-90, 90);
		transform.rotation = Quaternion.Euler(r);

		// A dot product of at least 0.5 means forward is within 60 degrees of straight down.
		if (Vector3.Dot(transform.forward, Vector3.down) >= 0.5f)
		{
			// If this ray hits nothing, no tween is built and the droplet stays where it spawned.
			RaycastHit castResult = EasyRaycastVisualizer3D.Raycast(
				transform.position, 
				Vector3.down, 
				1000, 
				LayerMask.GetMask("Default"));
			if (castResult.collider != null)
			{
				endPos = castResult.point;
				
				Vector3 _r = transform.rotation.eulerAngles;
				_r.z += Random.Range(-70, 70);
				float speed = 0.5f;

				Sequence s = DOTween.Sequence().SetLink(gameObject);
				s.AppendInterval(3);
				s.Append(transform.DOMove(startPos + Vector3.down * 0.1f, Random.Range(0.7f, 1.5f)));
				s.AppendCallback(() =>
				{
					transform.right = Vector3.down;
				});
				s.Append(transform.DOMove(endPos, speed).SetEase(Ease.InCirc).OnComplete(delegate
				{
					Pool.Instance.Spawn(PPRHD_VFX_tools.Data.ParticlesBloodSmallDrop, endPos, Quaternion.identity);
					PPRHD_VFX_tools.PrintBloodDecal(castResult.point, castResult.normal, 0.5f, false);
					
					transform.forward = castResult.normal;
					transform.RotateAround(transform.position, Vector3.up, UnityEngine.Random.Range(0, 180));
				}));
				
				// Duration is read after the moves are added, so with a 1 s sag it is 3 + 1 + 0.5
				// = 4.5 s; inserted at 3 s, the rotation ends at 7.5 s.
				s.Insert(3, transform.DORotate(_r, s.Duration()));
			}
		}
		else
		{
			// The ray origin is pushed 0.01 along forward, and the end point is pulled back by the
			// same amount.
			RaycastHit castResult = EasyRaycastVisualizer3D.Raycast(
				transform.position + transform.forward * 0.01f, 
				Vector3.down, 
				1000, 
				LayerMask.GetMask("Default"));
			
			if (castResult.collider != null)
			{
				IsOnWall = true;
				
				endPos = castResult.point + transform.forward * -0.01f;
				Vector3 _endPos = endPos;
				
				Vector3 _r = transform.rotation.eulerAngles;
				_r.z += Random.Range(-70, 70);
				// The slide time is distance over speed, so 3 units at 30 units per second takes
				// 0.1 s.
				float speed = Random.Range(1f, 60f);

				WallFalling = DOTween.Sequence().SetLink(gameObject);
				WallFalling.AppendInterval(3);
				WallFalling.Append(transform.DOMove(_endPos, Vector3.Distance(transform.position, _endPos) / speed).SetEase(Ease.InCirc).OnComplete(delegate
				{
					Pool.Instance.Spawn(PPRHD_VFX_tools.Data.ParticlesBloodSmallDrop, endPos, Quaternion.identity);
					
					transform.forward = castResult.normal;
					transform.RotateAround(transform.position, Vector3.up, UnityEngine.Random.Range(0, 180));
					
					PPRHD_VFX_tools.PrintBloodDecal(castResult.point, castResult.normal, 0.5f, false);
				}));
				
				WallFalling.Insert(3, transform.DORotate(_r, WallFalling.Duration()));
			}
		}
	}

	private void Update()
	{
		if (IsOnWall)
		{
			if (!CheckIfWallIsPresent())
			{
				IsOnWall = false;
				
				WallFalling.Kill();
				
				// This ray only gates the drop and places the decal; the move still targets the
				// stored endPos.
				RaycastHit castResult = EasyRaycastVisualizer3D.Raycast(
					transform.position, 
					Vector3.down, 
					1000, 
					LayerMask.GetMask("Default"));
				
				if (castResult.collider != null)
				{
					transform.DOMove(endPos, 0.5f).SetEase(Ease.InCirc).SetLink(gameObject).OnComplete(delegate
					{
						Pool.Instance.Spawn(PPRHD_VFX_tools.Data.ParticlesBloodSmallDrop, endPos, Quaternion.identity);
						
						PPRHD_VFX_tools.PrintBloodDecal(castResult.point, castResult.normal, 0.5f, false);
						
						transform.forward = castResult.normal;
						transform.RotateAround(transform.position, Vector3.up, UnityEngine.Random.Range(0, 180));
					});
				}
			}
		}
	}

	private bool CheckIfWallIsPresent()
	{
		// The ray starts 0.3 in front of the droplet and runs 0.5 backward, reaching 0.2 behind
		// its position.
		RaycastHit castResult = EasyRaycastVisualizer3D.Raycast(
			transform.position + transform.forward * 0.3f, 
			transform.forward * -1f, 
			0.5f, 
			LayerMask.GetMask("Default"));

		if (castResult.collider)
		{
			return true;
			
		}
		return false;
	}

	public void StartDestroying()
	{
		IsDestroying = true;
	    
		ScaleDownCoroutine = StartCoroutine(ScaleDown());
	}

	private IEnumerator ScaleDown()
	{
		while (transform.localScale != Vector3.zero)
		{
			// Each frame keeps 1 - 10·deltaTime of the scale; at 60 fps that is about 83%, so the
			// shrink eases out until Unity's approximate equality with zero ends the loop.
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 10);
			yield return null;
		}
		Destroy(gameObject);
	
		StopCoroutine(ScaleDownCoroutine);
	}

	public void OnDestroy()
	{
		// This runs for the destroy started by ScaleDown as well.
		PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
	}
}
