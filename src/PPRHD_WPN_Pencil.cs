/*
 * A first-person pencil weapon: primary fire either sharpens it against a nearby sharpener or
 * draws on whatever the camera ray hits, and ErazeMethod erases drawings, meat and corpses to heal
 * the player and refill ink. FireAction1 is the entry point. It casts rays, lets DrawFreeReality
 * handle drawables and meat first, checks ink and blood in the player inventory, then hands off to
 * Draw, which branches on the current drawing's mode. The inherited fired flag blocks repeat fire
 * until CustomSetFiredFalse runs, either at once or from FireEndTimer. Update recasts the
 * crosshair ray, eases the ink blend shape, tints the glow and sets hasCrossHair for each mode.
 */
using System.Collections.Generic;
using System.Linq;
using Characters;
using Characters.Stats;
using Configs;
using Controls;
using DG.Tweening;
using FMODUnity;
using Difficulties;
using Localization;
using DALDELOR.Scripts.ToolsEngine;
using Storage;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

public class PPRHD_WPN_Pencil : PPRHD_WPN_Base
{
	[Inject] private IStorageService _storageService;
	[Inject] private IInput _input;
	[Inject] private IGameSounds _gameSounds;
	/// <summary>
	/// Pool of every drawing archetype; UnlockDrawing looks one up here by mode and copies it into
	/// AvialableDrawings.
	/// </summary>
	[Inject] private PPRHD_Pencil_Drawing[] _allDrawings;
	[Inject] private IAbilities _abilities;

	public ScriptableObj_PPRHD_pencil_drawings_list PprhdPencilDrawingsList;
	private List<GameObject> _decalsToDraw = new List<GameObject>();
	private GameObject _lastDrawnDecal;

	public PPRHD_Pencil_Drawing currentDrawing;

	public LayerMask CheckPencilErazer;
	public ParticleSystem DrawableObjectsDetection;

	[Header("PENCIL GRAPHICS")]
	public SkinnedMeshRenderer skinnedMeshRenderer;

	public Transform SharpeningsVFXTransform;
	public SkinnedMeshRenderer woodPartShiny;

	/// <summary>
	/// Blend-shape target: 96 at empty ink down to 0 at full ink; griffith_amount_lerped chases it
	/// in UpdateGraphics.
	/// </summary>
	private float griffith_amount_real;
	private float griffith_amount_lerped;
	/// <summary>
	/// Seconds the fired lock stays on after a draw attempt that did not hit a sharpener.
	/// </summary>
	public float fireRate = 0.25f;
	public float fireRateForSharpening = 0.25f;
	public float fireRateEraze = 1f;

	/// <summary>
	/// Cancelled at the start of every fire, so at most one pending unlock exists and a stale one
	/// cannot clear fired early.
	/// </summary>
	protected UnityTimer.Timer FireEndTimer;
	private UnityTimer.Timer SharpenPencilTimer;

	public LayerMask pencilWeaponLayerMask;
	private RaycastHit crossHairRaycastHit;
	private bool fired2;
	private LayerMask _pencilWeaponSharperMask;

	[Header("PENCIL")]
	public List<PPRHD_Pencil_Drawing> AvialableDrawings = new List<PPRHD_Pencil_Drawing>();
	/// <summary>
	/// Holds only Bombs.
	/// </summary>
	public List<PPRHD_Pencil_mode> AllPossibleInSurvivalMode { get; } = new List<PPRHD_Pencil_mode> { PPRHD_Pencil_mode.Bombs };

	private float erazerDelay = 0.4f;
	/// <summary>
	/// Update picks the emissive target colour and particle emission rate from this value.
	/// </summary>
	public enum PencilGlowState
	{
		NoGlow = 0,
		Draw = 10,
		Eraze = 20
	}
	/// <summary>
	/// World-unit radius around the weapon used by IsCorpseNearby; it is squared there to avoid a
	/// square root.
	/// </summary>
	public float corpseGlowRadius = 6f;
	public PPRHD_WPN_Pencil.PencilGlowState PencilGlow;
	/// <summary>
	/// Cached in Start after base.Start; Unity module structs write through to their particle
	/// system, so setting rateOverTime on the copy takes effect.
	/// </summary>
	private ParticleSystem.EmissionModule emissionModule;
	private Tweener tween;

	/// <summary>
	/// Selects the first available drawing, so AvialableDrawings must hold at least one entry or
	/// indexing throws. It also builds the draw and sharpener layer masks.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		SelectDrawing(AvialableDrawings[0].myDrawingMode);
		pencilWeaponLayerMask =  LayerMask.GetMask(new string[] { "Default", "PPRHD_Dynamic", "PPRHD_AI", "PPRHD_DynamicNoRaycast", "PPRHD_Explosives" });
		_pencilWeaponSharperMask = LayerMask.GetMask(new string[] { "PPRHD_SharpObjs" });
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Re-evaluated every time the weapon is enabled, so the manager flag follows whether
		// RealityHacker has been unlocked.
		if (AvialableDrawings.Any(x => x.myDrawingMode == PPRHD_Pencil_mode.RealityHacker))
		{
			PPRHD_player_weapon_manager.Instance.PlayerRHActivated = true;
		}
		else
		{
			PPRHD_player_weapon_manager.Instance.PlayerRHActivated = false;
		}
	}

	protected override void Start()
	{
		base.Start();
		PencilUIUpdate();
		emissionModule = DrawableObjectsDetection.emission;
	}

	/// <summary>
	/// DrawCount rises with each "Fire" animation trigger and HitCount with each "Hit" trigger from
	/// sharpening.
	/// </summary>
	public int DrawCount { get; private set; }
	public int HitCount { get; private set; }

	protected override void FireAction1()
	{
		if (fired)
		{
			return;
		}
		fired = true;
		// Ray of 4 units from the camera; when nothing is hit, raycastHit.collider stays null and
		// later branches key off that.
		PPRHD_raycasting_tools.Instance.RayCastCheckForSomething(CameraTransform.position, CameraTransform.forward,4f,out RaycastHit raycastHit,false,pencilWeaponLayerMask);
		// A sharpener within a 1-unit sphere one unit ahead takes priority over drawing for the
		// rest of this method.
		bool sharpCheck = Physics.CheckSphere(CameraTransform.position + CameraTransform.forward, 1f, _pencilWeaponSharperMask);
		bool shouldClearFired = true;
		FireEndTimer?.Cancel();
		if (raycastHit.collider)
		{
			// DrawFreeReality acts at once on drawables and meat without a cost check. When it
			// handles the hit, the flag turns false so Draw is skipped later and nothing is drawn
			// twice.
			shouldClearFired = !DrawFreeReality(raycastHit);
		}
		// Sharpening releases the lock right away, so it can repeat on every fire input; drawing
		// keeps the lock for fireRate seconds.
		if(sharpCheck)
		{
			CustomSetFiredFalse();
		}
		else
		{
			FireEndTimer = UnityTimer.Timer.Register(fireRate, CustomSetFiredFalse);
		}
		// Neither a surface nor a sharpener: drop the pending timer and unlock immediately, so an
		// empty swing costs no cooldown.
		if ((!sharpCheck && !raycastHit.collider))
		{
			FireEndTimer?.Cancel();
			CustomSetFiredFalse();
			return;
		}
		if (!sharpCheck)
		{
			// Ink Cost Check
			bool haveEnoughToDraw1 = PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ink) - currentDrawing.ink_cost == currentDrawing.ink_cost && currentDrawing.ink_cost > 0;
			// Blood Cost Check
			bool haveEnoughToDraw2 = PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) - currentDrawing.blood_cost == currentDrawing.ink_cost && currentDrawing.blood_cost > 0;
			// Ink "nosure"
			bool noTimeToDraw1 = (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ink) - currentDrawing.ink_cost < currentDrawing.ink_cost && currentDrawing.ink_cost > 0) || (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ink)<=0 && currentDrawing.ink_cost>0);
			// Blood "nosure"
			bool noTimeToDraw2 = (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) - currentDrawing.blood_cost < currentDrawing.ink_cost && currentDrawing.blood_cost > 0) || (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) <= 0 && currentDrawing.blood_cost > 0);
			if (haveEnoughToDraw1 && haveEnoughToDraw2)
			{
				this.ShowNotEnoughResourceTextMessage(ink: true, blood: true, low: true);
			}

			if (haveEnoughToDraw1)
			{
				this.ShowNotEnoughResourceTextMessage(ink: true, low: true);
			}
			if (haveEnoughToDraw2)
			{
				this.ShowNotEnoughResourceTextMessage(blood: true, low: true);
			}

			if (noTimeToDraw1 && noTimeToDraw2)
			{
				this.ShowNotEnoughResourceTextMessage(ink: true, blood: true, low:false);
			}

			if (noTimeToDraw1)
			{
				this.ShowNotEnoughResourceTextMessage(ink: true, low: false);
			}
			if (noTimeToDraw2)
			{
				this.ShowNotEnoughResourceTextMessage(blood: true, low: false);
			}

			// Aborts when paying would leave a negative balance for a positive cost, e.g. 3 ink
			// with cost 5 gives -2. The lock set above still holds until the timer fires.
			if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ink) - currentDrawing.ink_cost < 0f && currentDrawing.ink_cost > 0)
			{
				return;
			}

			if (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.blood) - currentDrawing.blood_cost < 0f && currentDrawing.blood_cost > 0)
			{
				return;
			}
		}
		// Any hit plays "Fire" and counts a draw, even when DrawFreeReality already handled it;
		// only unhandled hits reach Draw.
		if (sharpCheck)
		{
			SharpenPencil(FindCloseSharper());
		}
		else
		{
			if (raycastHit.collider)
			{
				_animator.SetTrigger("Fire");
				DrawCount++;
			}
			if (raycastHit.collider && shouldClearFired)
			{
				Draw(raycastHit);
			}
		}
	}

	/// <summary>
	/// Returns true when it handled the hit. A drawable from GetPreferredDrawable is checked first,
	/// then PPRHD_Meat on the hit collider itself (not its parents).
	/// </summary>
	public bool DrawFreeReality(RaycastHit raycastHit)
	{
		var drawable = GetPreferredDrawable(raycastHit);
		if (drawable != null)
		{
			GameSounds.Instance.PlayOneShot("event:/SFX/Weapons/PencilDraw");
			// DrawDrawnObject resolves the drawable again and also checks for meat, so a collider
			// carrying both gets both reactions.
			DrawDrawnObject(raycastHit); 
			return true;
		}

		if (raycastHit.collider.TryGetComponent(out PPRHD_Meat meat))
		{
			GameSounds.Instance.PlayOneShot("event:/SFX/Weapons/PencilDraw");
			DrawingParticlesSpawn(raycastHit);
			meat.OnGetDrawn();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans the same 1-unit sphere as the sharpCheck in FireAction1 and returns the first collider
	/// with a PPRHD_PencilSharper in its parents. It can return null, which SharpenPencil accepts.
	/// </summary>
	private PPRHD_PencilSharper FindCloseSharper()
	{
		Vector3 sharpPos = CameraTransform.position + CameraTransform.forward;
		int sharpCount = Physics.OverlapSphereNonAlloc(sharpPos, 1f, _closeSharperBuffer, _pencilWeaponSharperMask);
		for (int i = 0; i < sharpCount; i++)
		{
			PPRHD_PencilSharper sharper = _closeSharperBuffer[i].GetComponentInParent<PPRHD_PencilSharper>();
			if (sharper)
			{
				return sharper;
			}
		}
		return null;
	}

	/// <summary>
	/// Each call adds 1 ink, gives audio and text feedback, and plays the "Hit" animation. With a
	/// sharper, it also spawns shavings and turns that sharper's viewmodel.
	/// </summary>
	public void SharpenPencil(PPRHD_PencilSharper sharper = null)
	{
		
		_gameSounds.PlayOneShot("event:/SFX/Level/Switches/ActivateSwitch", CameraTransform.position + CameraTransform.forward);
		PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.ink, 1f);
		PPRHD_player_feedback.Instance.DrawMessageGameplay("pencil_cooldown_reduced".Localized());
		if (_animator == null)
		{
			// Searches inactive children too, so a missing animator reference is filled in even
			// when the animator is currently disabled.
			_animator = GetComponentInChildren<Animator>(true);
		}
		if (_animator != null && _animator.isActiveAndEnabled)
		{
			_animator.SetTrigger("Hit");
			HitCount++;
		}

		// Example: 5 of 10 ink gives Lerp(96, 0, 0.5) = 48. UpdateGraphics snaps down to the lower
		// weight at once, so a refill shows instantly.
		griffith_amount_real = Mathf.Lerp(96f, 0f, (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ink) / PPRHD_player_inventory.Instance.GetMaxResourceAmount(PPRHD_ResourceType.ink)));
		Vector3 sharpWorldPos = CameraTransform.position + CameraTransform.forward * 0.5f;
		PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PencilSharpening, sharpWorldPos, CameraTransform.forward);
		if (sharper)
		{
			sharper.SpawnShavings(sharpWorldPos, CameraTransform.position);
			sharper.TurnViewmodel(sharpWorldPos);
		}
		PPRHD_player_feedback.Instance.ShakeSmall();
	}

	public void ErazeMethod()
	{

		RaycastHit raycastHit = new RaycastHit();
		// The sphere cast of radius 1 starts one unit behind the camera and reaches 8 units, which
		// also catches objects right at the camera.
		raycastHit = EasyRaycastVisualizer3D.SphereCast(CameraTransform.position - CameraTransform.forward, 1f, CameraTransform.forward, 8f, CheckPencilErazer);
		if (!raycastHit.collider || 
			!raycastHit.collider.GetComponentInParent<PPRHD_Corpse>())
		{
			// When the cast missed or hit something that is not a corpse, a nearby corpse found by
			// TryGetCloseCorpseHit replaces the result.
			if (TryGetCloseCorpseHit(out RaycastHit closeCorpseHit))
			{
				raycastHit = closeCorpseHit;
			}
		}
		// This ray only places eraser particles on world geometry; it does not choose the erase
		// target.
		if (Physics.Raycast(new Ray(CameraTransform.position, CameraTransform.forward), out RaycastHit raycastHit2, 8f, LayerMask.GetMask(new string[] { "Default", "PPRHD_Dynamic" })))
		{
			PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesErazer, raycastHit2);
		}
		if (raycastHit.collider)
		{
			Erase(raycastHit);
		}
	}

	/// <summary>
	/// Looks for corpses that are not destroying or dead within 1.5 units of a point half a unit
	/// ahead, ignoring triggers. It returns a real RaycastHit on the nearest one, or false when
	/// none qualifies.
	/// </summary>
	private bool TryGetCloseCorpseHit(out RaycastHit hit)
	{
		hit = default;
		Vector3 origin = CameraTransform.position;
		Vector3 forward = CameraTransform.forward;
		Vector3 center = origin + forward * 0.5f;
		int count = Physics.OverlapSphereNonAlloc(center, 1.5f, _closeCorpseBuffer, CheckPencilErazer, QueryTriggerInteraction.Ignore);
		float bestDistance = float.MaxValue;
		for (int i = 0; i < count; i++)
		{
			Collider collider = _closeCorpseBuffer[i];
			PPRHD_Corpse corpse = collider.GetComponentInParent<PPRHD_Corpse>();
			if (!corpse || corpse.IsDestroying || corpse.IsDead)
			{
				continue;
			}
			Vector3 closestPoint = collider.ClosestPoint(origin);
			Vector3 toTarget = closestPoint - origin;
			// Skips corpses behind the camera, unless their closest point is within 1 cm of the
			// camera (squared distance 0.0001), where direction is meaningless.
			if (toTarget.sqrMagnitude > 0.0001f && Vector3.Dot(toTarget, forward) < 0f)
			{
				continue;
			}
			// Casts against this collider alone from 2 units behind the camera, 1 unit past the
			// closest point, to get a proper hit point and normal; bestDistance keeps the smallest
			// squared distance.
			Vector3 rayOrigin = origin - forward * 2f;
			Vector3 rayVector = closestPoint - rayOrigin;
			if (collider.Raycast(new Ray(rayOrigin, rayVector.normalized), out RaycastHit candidate, rayVector.magnitude + 1f) &&
				toTarget.sqrMagnitude < bestDistance)
			{
				bestDistance = toTarget.sqrMagnitude;
				hit = candidate;
			}
		}
		return hit.collider;
	}

	/// <summary>
	/// Handles Vandalism, RealityHacker and Bombs; any other mode draws nothing. Vandalism also
	/// needs currentDrawing to be the vandalism subtype.
	/// </summary>
	private void Draw(RaycastHit _raycastHit)
	{
		if (_raycastHit.transform)
		{

			switch (currentDrawing.myDrawingMode)
			{
				case PPRHD_Pencil_mode.Vandalism:
					{
						if (currentDrawing is not PPRHD_Pencil_Drawing_Vandalism vandalismDrawing)
						{
							break;
						}
						GameSounds.Instance.PlayOneShot("event:/SFX/Pencil/Vandalism", transform.position);
						// Called with false before each stamp, whereas SelectDrawing and
						// UnlockDrawing call it with true.
						vandalismDrawing.RefreshDrawings(_storageService, false);
						DrawFunnyShit(_raycastHit);
						break;
					}
				case PPRHD_Pencil_mode.RealityHacker:
					{
						DrawDrawnObject(_raycastHit);
						break;
					}
				case PPRHD_Pencil_mode.Bombs:
					{
						DrawBomb(_raycastHit);
						break;
					}
			}
		}
	}

	/// <summary>
	/// Does nothing when the drawing has no objects to spawn. Otherwise it pays ink and blood,
	/// updates the blend-shape target, places a spawner decal, and swaps it for the real object
	/// after timeToSpawn seconds.
	/// </summary>
	private void DrawBomb(RaycastHit _raycastHit)
	{
		if (currentDrawing.GameObjectsToSpawn.Count > 0)
		{
			PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.ink, -currentDrawing.ink_cost);
			PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.blood, -currentDrawing.blood_cost);
			griffith_amount_real = Mathf.Lerp(96f, 0f, (PPRHD_player_inventory.Instance.GetResourceAmount(PPRHD_ResourceType.ink) / PPRHD_player_inventory.Instance.GetMaxResourceAmount(PPRHD_ResourceType.ink)));

			GameObject drawing_obj = this.Instantiate(currentDrawing.DrawingSpawner, _raycastHit.point + _raycastHit.normal * GraffitiSurfaceOffset, Quaternion.LookRotation(_raycastHit.normal));
			Vector3 directionToPlayer = PPRHD_static_tools.GetDirectionAtoB(drawing_obj.transform.position, player.transform.position);
			// A dot above 0.5 means the surface normal is within 60 degrees of up (a floor).
			// Floors drop the vertical part of the player direction; other surfaces drop z.
			if(Vector3.Dot(Vector3.up, drawing_obj.transform.forward) > 0.5f)
			{
				directionToPlayer.y = 0f;
			}
			else
			{
				directionToPlayer.z = 0f;
			}
			// Keeps the decal facing along the normal and turns its up axis away from the player.
			drawing_obj.transform.rotation = quaternion.LookRotation(drawing_obj.transform.forward, -directionToPlayer);
			DrawingParticlesSpawn(_raycastHit);

			// Captured in a local, so switching modes before the timer fires still spawns from the
			// drawing that placed the bomb.
			PPRHD_Pencil_Drawing bombDrawing = currentDrawing;
			UnityTimer.Timer.Register(bombDrawing.timeToSpawn, delegate
			{
				var obj = bombDrawing.GetNextObjectToSpawn();
				// Spawns one unit out along the decal's facing, plays PPRHD_DrawingAppear when
				// present, then removes the spawner decal.
				if (this.Instantiate(obj, drawing_obj.transform.position + drawing_obj.transform.forward, Quaternion.identity).TryGetComponent(out PPRHD_DrawingAppear appear))
				{
					appear.Play();
				}
				Destroy(drawing_obj);
			});
		}
	}

	/// <summary>
	/// Distances in world units along the surface normal. A decal sits 0.001 off the surface, each
	/// overlapping layer adds 0.0005, and the stack never goes past 0.03.
	/// </summary>
	private const float GraffitiSurfaceOffset = 0.001f;
	private const float GraffitiStackStep = 0.0005f;
	private const float GraffitiMaxOffset = 0.03f;

	/// <summary>
	/// Stamps the next vandalism object at the hit, facing the surface and turned toward the player
	/// like bombs, lifted above overlapping graffiti. It returns early when the drawing yields no
	/// object.
	/// </summary>
	private void DrawFunnyShit(RaycastHit _raycastHit)
	{
		GameObject drawing_obj = currentDrawing.GetNextObjectToSpawn();
		if (!drawing_obj)
		{
			return;
		}

		GameObject drawing_obj2 = this.Instantiate(drawing_obj, _raycastHit.point + _raycastHit.normal * GraffitiSurfaceOffset, Quaternion.LookRotation(_raycastHit.normal));
		Vector3 directionToPlayer = PPRHD_static_tools.GetDirectionAtoB(drawing_obj2.transform.position, player.transform.position);
		if (Vector3.Dot(Vector3.up, drawing_obj2.transform.forward) > 0.5f)
		{
			directionToPlayer.y = 0f;
		}
		else
		{
			directionToPlayer.z = 0f;
		}
		drawing_obj2.transform.rotation = quaternion.LookRotation(drawing_obj2.transform.forward, -directionToPlayer);

		drawing_obj2.transform.position = _raycastHit.point + _raycastHit.normal * GetGraffitiStackOffset(drawing_obj2, _raycastHit.point, _raycastHit.normal);

		// On a rigidbody the decal is parented with its world pose kept, and gets a
		// PPRHD_DecalDynamicParent only when it lacks one.
		if (_raycastHit.rigidbody != null)
		{
			drawing_obj2.transform.SetParent(_raycastHit.rigidbody.transform, true);
			if (!drawing_obj2.TryGetComponent(out PPRHD_DecalDynamicParent parent))
			{
				drawing_obj2.AddComponent<PPRHD_DecalDynamicParent>();
			}
		}

		DrawingParticlesSpawn(_raycastHit);

	}

	/// <summary>
	/// Returns the height above the surface that puts this graffiti on top of parallel graffiti it
	/// overlaps. The graffiti is already instantiated, so the IsChildOf check filters out its own
	/// colliders.
	/// </summary>
	private float GetGraffitiStackOffset(GameObject graffiti, Vector3 point, Vector3 normal)
	{
		float offset = GraffitiSurfaceOffset;
		Renderer graffitiRenderer = graffiti.GetComponentInChildren<Renderer>();
		if (!graffitiRenderer)
		{
			return offset;
		}

		Bounds bounds = graffitiRenderer.bounds;
		// Expand adds 0.06 to the box size, 0.03 per side. The search sphere then uses twice the
		// expanded half-diagonal, on the graffiti's own layer with triggers included. Only the
		// first 128 colliders are considered.
		bounds.Expand(GraffitiMaxOffset * 2f);
		int count = Physics.OverlapSphereNonAlloc(bounds.center, bounds.extents.magnitude * 2f, _graffitiOverlapBuffer, 1 << graffiti.layer, QueryTriggerInteraction.Collide);
		for (int i = 0; i < count; i++)
		{
			Transform other = _graffitiOverlapBuffer[i].transform;
			if (other.IsChildOf(graffiti.transform))
			{
				continue;
			}
			// Only decals within about 8 degrees of the same facing (dot 0.99) and within 0.03 of
			// the surface plane count as stacked.
			if (Vector3.Dot(other.forward, normal) < 0.99f)
			{
				continue;
			}
			float distance = Vector3.Dot(other.position - point, normal);
			if (distance < -GraffitiMaxOffset || distance > GraffitiMaxOffset)
			{
				continue;
			}
			Renderer otherRenderer = other.GetComponentInChildren<Renderer>();
			if (otherRenderer && otherRenderer.bounds.Intersects(bounds))
			{
				// Example: overlapping decals at 0.001 and 0.0015 give max(0.001, 0.0015, 0.002) =
				// 0.002.
				offset = Mathf.Max(offset, distance + GraffitiStackStep);
			}
		}

		return Mathf.Min(offset, GraffitiMaxOffset);
	}

	private void DrawDrawnObject(RaycastHit raycastHit)
	{
		var drawable = GetPreferredDrawable(raycastHit);
		if (drawable != null)
		{
			DrawingParticlesSpawn(raycastHit);
			drawable.Draw();
		}
		if (raycastHit.collider.TryGetComponent(out PPRHD_Meat meat))
		{
			DrawingParticlesSpawn(raycastHit);
			meat.OnGetDrawn();
		}
	}

	/// <summary>
	/// The object PPRHD_UseCollider currently targets wins when it is an active drawable, even if
	/// the ray hit something else. The Unity != null check also rejects destroyed objects that the
	/// pattern match lets through.
	/// </summary>
	private static PPRHD_DrawableObjectBase GetPreferredDrawable(RaycastHit raycastHit)
	{
		if (PPRHD_UseCollider.Instance != null &&
			PPRHD_UseCollider.Instance.CurrentUsable.Value is PPRHD_DrawableObjectBase aimedDrawable &&
			aimedDrawable != null &&
			aimedDrawable.gameObject.activeInHierarchy)
		{
			return aimedDrawable;
		}
		if (raycastHit.collider != null && raycastHit.collider.TryGetComponent(out PPRHD_DrawableObjectBase drawable))
		{
			return drawable;
		}
		return null;
	}

	private void DrawingParticlesSpawn(RaycastHit _raycastHit)
	{
		// The dust lasts the current drawing's timeToSpawn, matching the bomb spawn delay. The
		// spawned effect must carry a ParticleSystem.
		ParticleSystem particleSystem = PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PencilDust, _raycastHit).GetComponent<ParticleSystem>();
		ParticleSystem.MainModule mainModule = particleSystem.main;
		mainModule.duration = currentDrawing.timeToSpawn;
		particleSystem.Play();
	}

	/// <summary>
	/// amount is the eraser's base value, 0.1 plus a random share of the surv_pencil_heal stat;
	/// damage starts at 10. Erasing a drawable zeroes damage, and the outcome depends on which
	/// health type sits in the hit's parents.
	/// </summary>
	private void Erase(RaycastHit _raycastHit)
	{
		float damage = 10f;
		float amount = 0.1f + UnityEngine.Random.Range(0f, StatType.surv_pencil_heal.Value());
		Collider hitObj = _raycastHit.collider;

		var usableComponent = GetPreferredDrawable(_raycastHit) ?? hitObj.GetComponentInParent<PPRHD_DrawableObjectBase>();
		if (usableComponent != null)
		{
			damage = 0f;
			usableComponent.Eraze();
		}
		if (hitObj.GetComponentInParent<PPRHD_Meat>())
		{
			hitObj.GetComponentInParent<PPRHD_Meat>().OnIWasErazed?.Dispatch();
		}
		PPRHD_Health_Base health = hitObj.GetComponentInParent<PPRHD_Health_Base>();
		// Story difficulty doubles the random heal ceiling.
		float difficultyMultiplier = Difficulty.Current.Type == DifficultyType.Story ? 2 : 1;
		if (health && health is PPRHD_AI_Health aiHealth)
		{
			PPRHD_Entity_Health actorHealth = health as PPRHD_Entity_Health;
			// Rewards only when this erase would bring the AI to zero or below: a heal scaled by
			// healingMp, 2 ink, and 0.15 times the stat of bomb cooldown progress.
			if (health.HealthAmount - amount <= 0)
			{
				float value = UnityEngine.Random.Range(7f, 10f 
									* StatType.PencilEraser_Healing_Upgrade.Value() 
									* difficultyMultiplier) * actorHealth.healingMp;
				PPRHD_player_locomotion_rb.Instance.Health.Heal(value);
				PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.ink, 2f);
				_abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.15f * StatType.PencilBomb_RegenByErase_Upgrade.Value());
			}
			PPRHD_ComboMeter.Instance.OnWeaponUsed(myWeaponType);
		}

		// Corpses always give the heal, ink and cooldown rewards. amount becomes 999 so the damage
		// below finishes them off.
		if (health is PPRHD_Corpse corpse)
		{
			
			PPRHD_Entity_Health botHealth = health as PPRHD_Entity_Health;
			PPRHD_player_locomotion_rb.Instance.Health.Heal(UnityEngine.Random.Range(7f, 10f 
				* StatType.surv_pencil_heal.Value() 
				* difficultyMultiplier) * botHealth.healingMp);
			PPRHD_player_inventory.Instance.AddResourceAmount(PPRHD_ResourceType.ink, 2f);
			_abilities.Get(AbilityType.Pencil_Bomb).AddCooldownProgress(0.15f * StatType.PencilBomb_RegenByErase_Upgrade.Value());

			amount = 999f;
		}
		if (health)
		{
			PPRHD_Damage damageData = new(
				amount * StatType.PencilEraser_Damage_Upgrade.Value(), 
				_raycastHit.point, 
				player.Orientation.forward, 
				damage, 
				player.gameObject,
				_raycastHit.collider, 
				false, 
				PPRHD_damage_type.Eraser);
			health.Damage(damageData);
			if (health is PPRHD_Entity_Health entityHealth)
			{
				PPRHD_VFX_tools.SpawnParticlesAuto(damageData, entityHealth);
			}
		}
		// Erasing a pencil decal destroys the hit collider's GameObject itself.
		if (hitObj.GetComponentInParent<PPRHD_pencil_decal>())
		{
			Destroy(hitObj.gameObject);
		}
	}

	/// <summary>
	/// Ink messages pass "low_ink" and "no_ink", while the others pass rich-text strings with
	/// sprite tags. Blood messages pass two extra arguments to DrawMessageGameplay.
	/// </summary>
	private void ShowNotEnoughResourceTextMessage(bool ink = false, bool blood = false, bool low = false)
	{
		if(ink && blood)
		{
			if (low)
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("Low <sprite=0> INK and <sprite=1> BLOOD");
			}
			else
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("<color=red>No <sprite=0> INK and <sprite=1> BLOOD</color>");
			}
		}
		else if(ink)
		{
			if (low)
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("low_ink");
			}
			else
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("no_ink");
			}
		}
		else if(blood)
		{
			if (low)
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("Low <sprite=1> BLOOD", false, true);
			}
			else
			{
				PPRHD_player_feedback.Instance.DrawMessageGameplay("<color=red>No <sprite=1> BLOOD</color>", false, true);
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		// Needed for proper hightlight.
		Physics.Raycast(CameraTransform.position, CameraTransform.forward, out crossHairRaycastHit, 4f, pencilWeaponLayerMask);
		UpdateGraphics();
		
		// Glow
		bool draw = Physics.OverlapSphere(base.transform.position, 6, pencilWeaponLayerMask).Any(x => x.CompareTag("PPRHD_Drawable"));
		PencilGlow = (draw || IsCorpseNearby()) ? PencilGlowState.Draw : PencilGlowState.NoGlow;
		switch (PencilGlow)
		{
			case PPRHD_WPN_Pencil.PencilGlowState.NoGlow:
				{
					Color color = woodPartShiny.materials[0].GetColor("_EmissiveColor");
					Color color2 = Color.black;
					// Lerping by a fraction of deltaTime each frame eases the colour toward the
					// target; fading to black runs twice as fast as glowing green.
					Color color3 = Color.Lerp(color, color2, Time.deltaTime * 2f);
					woodPartShiny.materials[0].SetColor("_EmissiveColor", color3);
					emissionModule.rateOverTime = 0f;
					break;
				}
			case PPRHD_WPN_Pencil.PencilGlowState.Draw:
				{
					Color color4 = woodPartShiny.materials[0].GetColor("_EmissiveColor");
					Color color5 = Color.green;
					Color color6 = Color.Lerp(color4, color5, Time.deltaTime);
					woodPartShiny.materials[0].SetColor("_EmissiveColor", color6);
					emissionModule.rateOverTime = 10f;
					break;
				}
			case PPRHD_WPN_Pencil.PencilGlowState.Eraze:
				{
					Color color7 = woodPartShiny.materials[0].GetColor("_EmissiveColor");
					Color color8 = (Color.magenta + Color.white) * 2f;
					Color color9 = Color.Lerp(color7, color8, Time.deltaTime);
					woodPartShiny.materials[0].SetColor("_EmissiveColor", color9);
					emissionModule.rateOverTime = 10f;
					break;
				}
		}
		// Bombs show the crosshair on any surface in the 4-unit ray; the other modes show it only
		// on drawables.
		switch (currentDrawing.myDrawingMode)
		{
			case PPRHD_Pencil_mode.RealityHacker:
				{
					hasCrossHair = crossHairRaycastHit.collider && crossHairRaycastHit.collider.CompareTag("PPRHD_Drawable");
					break;
				}
			case PPRHD_Pencil_mode.Vandalism:
				{
					hasCrossHair = crossHairRaycastHit.collider && crossHairRaycastHit.collider.CompareTag("PPRHD_Drawable");
					break;
				}
			case PPRHD_Pencil_mode.Bombs:
				{
					hasCrossHair = crossHairRaycastHit.collider;
					break;
				}
		}
	}

	private bool IsCorpseNearby()
	{
		PPRHD_ability_base bombAbility = _abilities?.Get(AbilityType.Pencil_Bomb);
		if (bombAbility == null || !bombAbility.IsUnlocked || !player)
		{
			return false;
		}
		// No glow when erasing gains nothing: the bomb is fully charged and health is at 100
		// percent.
		if (bombAbility.CooldownProgress.Value >= 1f && player.Health.HealthPercent >= 100f)
		{
			return false;
		}

		float radiusSqr = corpseGlowRadius * corpseGlowRadius;
		foreach (PPRHD_Corpse corpse in PPRHD_Corpse.Active)
		{
			if (corpse.IsDestroying)
			{
				continue;
			}
			Vector3 delta = corpse.transform.position - transform.position;
			if (delta.sqrMagnitude <= radiusSqr)
			{
				return true;
			}
		}
		return false;
	}

	public override void UpdateInput()
	{
		base.UpdateInput();
		if (_input.GetKeyDown(GameKey.PrevPencilMode))
		{
			SwitchState(false);
		}
		if (_input.GetKeyDown(GameKey.NextPencilMode))
		{
			SwitchState(true);
		}
	}

	private void UpdateGraphics()
	{
		// Rising weight (ink spent) eases in, while falling weight (ink gained) snaps at once.
		if (griffith_amount_lerped < griffith_amount_real)
		{
			griffith_amount_lerped = Mathf.Lerp(griffith_amount_lerped, griffith_amount_real, Time.deltaTime);
		}
		else
		{
			griffith_amount_lerped = griffith_amount_real;
		}
		skinnedMeshRenderer.SetBlendShapeWeight(0, griffith_amount_lerped);
	}

	private void SwitchState(bool next)
	{
		int num = AvialableDrawings.IndexOf(currentDrawing);
		// Wraps around both ends. With 3 drawings, next from index 2 gives 0 and previous from
		// index 0 gives 2. currentDrawing is expected to be in the list.
		int mode = (next && num + 1 == AvialableDrawings.Count) ? 0 : ((!next && num == 0) ? (AvialableDrawings.Count - 1) : ((!next) ? (num - 1) : (num + 1)));
		SelectDrawing(AvialableDrawings[mode].myDrawingMode);
	}

	private void PencilUIUpdate()
	{
		PPRHD_UI.Instance.PencilModeCurrentModeImage.sprite = currentDrawing.UIImage;
		PPRHD_UI.Instance.PencilModeCurrentModeImage.SetNativeSize();
		PPRHD_UI.Instance.PencilModeCurrentModeImage.rectTransform.localScale = Vector3.one * 0.25f;
		// Rewinds an unfinished punch so repeated switches never stack scale on the icon.
		if (tween != null && !tween.IsComplete())
		{
			tween.Rewind();
		}

		tween = PPRHD_UI.Instance.PencilModeCurrentModeImage.transform.DOPunchScale(new(0f,-0.25f*1,0f),0.25f, 1);
		// The bar shows the ink cost only, not the blood cost.
		PPRHD_UI.Instance.pencilBar.Cost=currentDrawing.ink_cost;
	}

	public void UnlockDrawing(PPRHD_Pencil_mode drawingMode)
	{
		PPRHD_Pencil_Drawing drawing = _allDrawings.FirstOrDefault(x => x.myDrawingMode == drawingMode);

		if (drawing == null)
		{
			Debug.LogError($"No archetype {drawingMode} was found in Game Data!");
			return;
		}
		// Already-unlocked drawings return here without a message or reselection.
		if (AvialableDrawings.Contains(drawing))
		{
			return;
		}
		if (drawing is PPRHD_Pencil_Drawing_Vandalism vandalismDrawing)
		{
			vandalismDrawing.RefreshDrawings(_storageService, true);
		}
		PPRHD_player_feedback.Instance.DrawMessageGameplay(drawing.DrawingName, false, true);
		AvialableDrawings.Add(drawing);
		SelectDrawing(drawingMode);
	}

	public void SelectDrawing(PPRHD_Pencil_mode mode)
	{
		// First throws when the mode is not in AvialableDrawings, so only unlocked modes can be
		// selected. The UI refresh runs before the vandalism refresh.
		currentDrawing = AvialableDrawings.First((PPRHD_Pencil_Drawing x) => x.myDrawingMode == mode);
		PencilUIUpdate();
		if (currentDrawing is PPRHD_Pencil_Drawing_Vandalism vandalismDrawing)
		{
			vandalismDrawing.RefreshDrawings(_storageService, true);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	/// <summary>
	/// Reused buffers for the non-allocating overlap queries; colliders past each buffer's size are
	/// silently left out.
	/// </summary>
	private readonly Collider[] _closeSharperBuffer = new Collider[8];
	private readonly Collider[] _closeCorpseBuffer = new Collider[16];
	private readonly Collider[] _graffitiOverlapBuffer = new Collider[128];
}
