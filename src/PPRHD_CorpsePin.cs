/*
 * Pins a corpse against a nearby level wall when the killing damage carries a pin clip. TryPin
 * finds the corpse's largest solid box, casts along the pin direction for a wall, and turns the
 * box's thinnest axis toward the wall normal. It then tries in-plane rotations and upward lifts
 * until the posed box overlaps no level geometry. The component it adds moves the kinematic body
 * into that pose with its solid colliders off. On arrival it snaps the final pose, thins the box
 * and turns colliders back on. OnDisable restores the saved collider and rigidbody settings and
 * removes the component.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_CorpsePin : MonoBehaviour
{
	private const float MaxWallDistance = 4f;

	private const float FlySpeed = 15f;

	private const float MinFlyTime = 0.08f;

	private const float WallGap = 0.07f;

	private const float WallClearance = 0.02f;

	private const float PoseClearance = 0.01f;

	/// <summary>
	/// Shared result buffers for the non-allocating queries. Only the first 8 hits or overlaps are
	/// examined.
	/// </summary>
	private static readonly RaycastHit[] Hits = new RaycastHit[8];

	private static readonly Collider[] Overlaps = new Collider[8];

	/// <summary>
	/// In-plane turns about the wall normal, tried in order: as posed, flipped, then the two
	/// quarter turns.
	/// </summary>
	private static readonly float[] InPlaneAngles = new float[4] { 0f, 180f, 90f, -90f };

	/// <summary>
	/// Offsets along the wall's up direction, tried for each turn, giving at most 16 candidate
	/// poses.
	/// </summary>
	private static readonly float[] WallLifts = new float[4] { 0f, 0.15f, 0.3f, 0.5f };

	private static int _levelMask;

	private Rigidbody _rb;

	private Collider[] _colliders;

	private BoxCollider _box;

	private Vector3 _boxSize;

	private Vector3 _pinnedBoxSize;

	private bool _wasKinematic;

	private RigidbodyInterpolation _interpolation;

	private Vector3 _startPosition;

	private Quaternion _startRotation;

	private Vector3 _endPosition;

	private Quaternion _endRotation;

	private float _flyTime;

	private float _flyTimer;

	private bool _flying;

	private bool _arrivePending;

	private Vector3 _pinLocal;

	private Vector3 _normal;

	private static int LevelMask
	{
		get
		{
			// A value of 0 means not yet fetched, so the Default layer mask is looked up once and
			// cached.
			if (_levelMask == 0)
			{
				_levelMask = LayerMask.GetMask("Default");
			}
			return _levelMask;
		}
	}

	public static bool CanPin(PPRHD_Corpse corpse)
	{
		BoxCollider box;
		Vector3 size;
		return FindPinBox(corpse, out box, out size);
	}

	public static bool TryPin(PPRHD_Corpse corpse, PPRHD_Damage damage, Transform dyingBody)
	{
		BoxCollider box;
		Vector3 size;
		// Pinning needs a clip, a non-zero direction, a solid box and a rigidbody on the corpse.
		if (!damage.PinClip || damage.PinDirection == Vector3.zero || !FindPinBox(corpse, out box, out size))
		{
			return false;
		}
		Rigidbody rb = corpse.rb;
		Transform transform = corpse.transform;
		Vector3 normalized = damage.PinDirection.normalized;
		if (!TryFindWall(damage.HitPosition, normalized, dyingBody, transform, out var wall))
		{
			return false;
		}
		Transform transform2 = box.transform;
		// Index of the box's smallest world dimension, with ties going to x and then y. Example: a
		// size of (0.4, 1.2, 0.1) gives 2 (z).
		int thinAxis = ((size.x <= size.y && size.x <= size.z) ? 0 : ((size.y <= size.z) ? 1 : 2));
		Vector3 axis = thinAxis switch
		{
			1 => transform2.up, 
			0 => transform2.right, 
			_ => transform2.forward, 
		};
		Vector3 pinPoint = transform2.InverseTransformPoint(damage.HitPosition);
		for (int i = 0; i < 3; i++)
		{
			float margin = box.size[i] * 0.45f;
			// The pin point sits on the box's centre plane along the thin axis and is clamped to
			// within 45% of the box size from the centre on the other axes. Example: size 1,
			// centre 0, hit at 0.8 clamps to 0.45.
			pinPoint[i] = ((i == thinAxis) ? box.center[i] : Mathf.Clamp(pinPoint[i], box.center[i] - margin, box.center[i] + margin));
		}
		Vector3 pinLocal = transform.InverseTransformPoint(transform2.TransformPoint(pinPoint));
		Vector3 boxCenterLocal = transform.InverseTransformPoint(transform2.TransformPoint(box.center));
		// The pin point, box centre and box rotation are expressed relative to the corpse root, so
		// each candidate root pose can rebuild them in world space.
		Quaternion boxRotationLocal = Quaternion.Inverse(transform.rotation) * transform2.rotation;
		Vector3 localScale = transform.lossyScale;
		// Uses whichever sign of the thin axis already points along the wall normal, so the body
		// turns the least.
		float side = ((Vector3.Dot(axis, wall.normal) >= 0f) ? 1f : (-1f));
		Quaternion baseRotation = Quaternion.FromToRotation(axis * side, wall.normal) * transform.rotation;
		// Half thickness is capped at 0.05, so a pinned box is at most 0.1 thick.
		float halfThickness = Mathf.Min(size[thinAxis] * 0.5f, 0.05f);
		Vector3 halfExtents = size * 0.5f + Vector3.one * PoseClearance;
		// The test box is the body box grown by PoseClearance, but only 90% of the pinned half
		// thickness along the thin axis.
		halfExtents[thinAxis] = halfThickness * 0.9f;
		Vector3 wallUp = Vector3.ProjectOnPlane(Vector3.up, wall.normal);
		// The squared length is 1 minus the square of the normal's vertical part. On floors and
		// ceilings it falls below 0.1, so only the zero lift is tried.
		int liftCount = ((wallUp.sqrMagnitude > 0.1f) ? WallLifts.Length : 1);
		wallUp.Normalize();
		foreach (float angle in InPlaneAngles)
		{
			Quaternion rotation = Quaternion.AngleAxis(angle, wall.normal) * baseRotation;
			for (int j = 0; j < liftCount; j++)
			{
				// The root position is chosen so that the pin point ends WallGap off the wall,
				// raised by the current lift.
				Vector3 endPosition = wall.point + wall.normal * WallGap + wallUp * WallLifts[j] - rotation * Vector3.Scale(pinLocal, localScale);
				if (!IsBlocked(endPosition + rotation * Vector3.Scale(boxCenterLocal, localScale), halfExtents, rotation * boxRotationLocal, dyingBody, transform))
				{
					Vector3 pinnedBoxSize = box.size;
					// Converts the pinned world thickness into the box's local units. Example: 0.1
					// thick with an axis scale of 2 gives 0.05. The 0.0001 floor prevents division
					// by zero.
					pinnedBoxSize[thinAxis] = halfThickness * 2f / Mathf.Max(Mathf.Abs(transform2.lossyScale[thinAxis]), 0.0001f);
					corpse.gameObject.AddComponent<PPRHD_CorpsePin>().Begin(rb, box, pinnedBoxSize, endPosition, rotation, pinLocal, wall.normal, damage.PinClip);
					return true;
				}
			}
		}
		// Every tried pose overlapped level geometry.
		return false;
	}

	private void Begin(Rigidbody rb, BoxCollider box, Vector3 pinnedBoxSize, Vector3 endPosition, Quaternion endRotation, Vector3 pinLocal, Vector3 normal, GameObject clipPrefab)
	{
		_rb = rb;
		_box = box;
		// The original size, kinematic flag and interpolation are stored so OnDisable can restore
		// them.
		_boxSize = box.size;
		_pinnedBoxSize = pinnedBoxSize;
		_pinLocal = pinLocal;
		_normal = normal;
		_startPosition = base.transform.position;
		_startRotation = base.transform.rotation;
		_endPosition = endPosition;
		_endRotation = endRotation;
		Vector3 a = base.transform.TransformPoint(pinLocal);
		Vector3 b = endPosition + endRotation * Vector3.Scale(pinLocal, base.transform.lossyScale);
		// Flight time is the distance the pin point travels divided by 15, never less than 0.08.
		// Example: 3 units gives 0.2 s.
		_flyTime = Mathf.Max(0.08f, Vector3.Distance(a, b) / 15f);
		_flyTimer = 0f;
		_flying = true;
		_colliders = GetComponentsInChildren<Collider>();
		// Solid colliders are switched off for the flight so the body passes through whatever is
		// in its path.
		SetCollidersEnabled(isEnabled: false);
		_wasKinematic = rb.isKinematic;
		_interpolation = rb.interpolation;
		rb.isKinematic = true;
		rb.interpolation = RigidbodyInterpolation.Interpolate;
		rb.position = _startPosition;
		rb.rotation = _startRotation;
		// The clip is spawned at launch and fixed in the body's local space, so it travels with
		// the corpse.
		SpawnPinClip(clipPrefab);
	}

	private void FixedUpdate()
	{
		if (_arrivePending)
		{
			// Arrival runs one fixed step after the last MovePosition, so the final pose is set
			// directly on the rigidbody.
			Arrive();
		}
		else if (_flying)
		{
			_flyTimer += Time.fixedDeltaTime;
			float num = Mathf.Clamp01(_flyTimer / _flyTime);
			_rb.MovePosition(Vector3.Lerp(_startPosition, _endPosition, num));
			// Position moves linearly while rotation eases out as 1-(1-t)^2. Example: at half the
			// time, the rotation is 75% done.
			_rb.MoveRotation(Quaternion.Slerp(_startRotation, _endRotation, 1f - (1f - num) * (1f - num)));
			if (num >= 1f)
			{
				_flying = false;
				_arrivePending = true;
			}
		}
	}

	private void Arrive()
	{
		_arrivePending = false;
		// The body stays kinematic after arrival, which keeps it fixed on the wall until the
		// component is disabled.
		_rb.position = _endPosition;
		_rb.rotation = _endRotation;
		_box.size = _pinnedBoxSize;
		SetCollidersEnabled(isEnabled: true);
		Vector3 pos = _endPosition + _endRotation * Vector3.Scale(_pinLocal, base.transform.lossyScale);
		PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, pos, _normal);
	}

	private void SpawnPinClip(GameObject clipPrefab)
	{
		Quaternion rotation = Quaternion.AngleAxis(Random.Range(0f, 360f), _normal) * Quaternion.LookRotation(_normal);
		// The clip's rotation relative to the final body pose, so once the body arrives the clip
		// faces along the wall normal with a random roll.
		Quaternion quaternion = Quaternion.Inverse(_endRotation) * rotation;
		GameObject gameObject = Pool.Instance.Spawn(clipPrefab, base.transform.TransformPoint(_pinLocal), base.transform.rotation * quaternion);
		// Half of the clips are mirrored on x for variety.
		if (Random.value < 0.5f)
		{
			Vector3 localScale = gameObject.transform.localScale;
			localScale.x = 0f - localScale.x;
			gameObject.transform.localScale = localScale;
		}
		MELDEVO_StuckClips.StickLocal(gameObject, base.transform, _pinLocal, quaternion);
	}

	private void OnDisable()
	{
		if ((bool)_box)
		{
			_box.size = _boxSize;
		}
		SetCollidersEnabled(isEnabled: true);
		if ((bool)_rb)
		{
			_rb.isKinematic = _wasKinematic;
			_rb.interpolation = _interpolation;
		}
		// The component removes itself, so the restore in this method runs once.
		Object.Destroy(this);
	}

	private void SetCollidersEnabled(bool isEnabled)
	{
		if (_colliders == null)
		{
			return;
		}
		Collider[] colliders = _colliders;
		foreach (Collider collider in colliders)
		{
			// Trigger colliders and destroyed colliders are left alone.
			if ((bool)collider && !collider.isTrigger)
			{
				collider.enabled = isEnabled;
			}
		}
	}

	private static bool FindPinBox(PPRHD_Corpse corpse, out BoxCollider box, out Vector3 size)
	{
		box = null;
		size = Vector3.zero;
		if (!corpse || !corpse.rb)
		{
			return false;
		}
		box = FindBodyBox(corpse.transform, out size);
		// Converts to false when FindBodyBox returns no box.
		return box;
	}

	private static BoxCollider FindBodyBox(Transform root, out Vector3 size)
	{
		BoxCollider result = null;
		size = Vector3.zero;
		float num = 0f;
		BoxCollider[] componentsInChildren = root.GetComponentsInChildren<BoxCollider>();
		foreach (BoxCollider boxCollider in componentsInChildren)
		{
			if (!boxCollider.isTrigger)
			{
				Vector3 vector = Vector3.Scale(boxCollider.size, boxCollider.transform.lossyScale);
				// Absolute values keep the size and volume positive under negative scale.
				vector = new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
				float num2 = vector.x * vector.y * vector.z;
				// Picks the solid box with the largest world volume. When volumes are equal, the
				// earlier box is kept.
				if (num2 > num)
				{
					num = num2;
					result = boxCollider;
					size = vector;
				}
			}
		}
		return result;
	}

	private static bool TryFindWall(Vector3 origin, Vector3 direction, Transform dyingBody, Transform corpse, out RaycastHit wall)
	{
		wall = default(RaycastHit);
		int num = Physics.RaycastNonAlloc(origin, direction, Hits, 4f, LevelMask, QueryTriggerInteraction.Ignore);
		bool result = false;
		float num2 = float.MaxValue;
		for (int i = 0; i < num; i++)
		{
			RaycastHit raycastHit = Hits[i];
			// Keeps the nearest hit within 4 units that is tagged "geo", has no rigidbody, does
			// not belong to the corpse or the dying body, and faces back against the cast
			// direction.
			if (!(raycastHit.distance >= num2) && raycastHit.collider.CompareTag("geo") && !raycastHit.rigidbody && !IsOwn(raycastHit.collider, dyingBody, corpse) && !(Vector3.Dot(raycastHit.normal, direction) >= 0f))
			{
				num2 = raycastHit.distance;
				wall = raycastHit;
				result = true;
			}
		}
		return result;
	}

	private static bool IsBlocked(Vector3 center, Vector3 halfExtents, Quaternion rotation, Transform dyingBody, Transform corpse)
	{
		int num = Physics.OverlapBoxNonAlloc(center, halfExtents, Overlaps, rotation, LevelMask, QueryTriggerInteraction.Ignore);
		for (int i = 0; i < num; i++)
		{
			if (!IsOwn(Overlaps[i], dyingBody, corpse))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsOwn(Collider col, Transform dyingBody, Transform corpse)
	{
		Transform transform = col.transform;
		// The dying body may be absent or destroyed, so it is only checked when it still exists.
		return (((bool)dyingBody && transform.IsChildOf(dyingBody)) || transform.IsChildOf(corpse)) ? true : false;
	}
}
