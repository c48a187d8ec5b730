/*
 * Keeps a fixed pool of burning spots at the places where fuel blobs land. Each frame, Step ages
 * the spots, emits their particles, drives a shared set of lights and scorch decals, moves one
 * looping sound to the spot nearest the player, and at a fixed interval applies a fire status
 * effect to whatever is within reach. Leave creates a spot or relights one already there. Setup
 * supplies the fire preset, and EnsureInit builds the pools on the first Setup or Leave; until
 * then Step does nothing. Spots, light slots and scorches point at each other as owners, and
 * EndSpot, AttachLight and AttachScorch keep both sides of each link in step.
 */
using System;
using System.Collections.Generic;
using Configs;
using Difficulties;
using FMOD.Studio;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Огонь, оставленный комками. Каждый комок, упав на поверхность, зажигает в этом месте
/// горящее пятно со своими частицами и своим следом копоти. Пятно садится по нормали
/// на пол и стены; потолок и тела с rigidbody не горят.
///
/// Раз в igniteInterval пятна ищут вокруг себя, кого поджечь. Игрок загорается,
/// только простояв в огне дольше задержки. Свет из инспектора делится между пятнами:
/// пятна рядом со светящимся обходятся без своего.
/// </summary>
public class MELDEVO_FireSpots : MonoBehaviour
{
	/// <summary>
	/// Игрок сейчас стоит хотя бы в одном огне.
	/// </summary>
	public static bool IsPlayerInFire => _withPlayer.Count > 0;
	
	/// <summary>
	/// Огонь за комком, который после дальности струи падает к земле, сама струя к этому месту
	/// уже гаснет. Падение и урон настраиваются в огнемётной трубе.
	/// </summary>
	[Serializable]
	public class DropLayer
	{
		public ParticleSystem system;
		[Tooltip("сколько частиц в секунду оставляет один падающий комок, комков в струе 20 в секунду")]
		public float rate = 30f;
		[Tooltip("размер частицы в метрах, от и до")]
		public Vector2 size = new(0.3f, 0.5f);
		[Tooltip("жизнь частицы в секундах, от и до")]
		public Vector2 lifetime = new(0.2f, 0.35f);
		/// <summary>
		/// The emitted velocity is the blob velocity times this fraction, plus a random vector
		/// inside a sphere of radius velocityJitter.
		/// </summary>
		[Tooltip("какую долю скорости комка частица берёт с собой")]
		[Range(0f, 1f)]
		public float inheritVelocity = 0.5f;
		[Tooltip("случайный разлёт скорости м/с")]
		public float velocityJitter = 0.3f;
	}
	
	/// <summary>
	/// Слой частиц огня пятна, у каждого своя система частиц.
	/// </summary>
	[Serializable]
	public class Layer
	{
		public ParticleSystem system;
		[Tooltip("сколько частиц в секунду выпускает одно пятно в полную силу")]
		public float rate = 10f;
		[Tooltip("размер частицы в метрах, от и до")]
		public Vector2 size = new(0.4f, 0.7f);
		[Tooltip("жизнь частицы в секундах, от и до")]
		public Vector2 lifetime = new(0.5f, 0.8f);
		/// <summary>
		/// Rise is along world up whatever the surface is, and outSpeed is added along the spot
		/// normal; both are multiplied by scale.
		/// </summary>
		[Tooltip("скорость вверх м/с, от и до")]
		public Vector2 riseSpeed = new(0.8f, 1.6f);
		[Tooltip("скорость от поверхности м/с, огонь на стене отходит от неё")]
		public float outSpeed = 0.1f;
		[Tooltip("случайный разлёт скорости м/с")]
		public float velocityJitter = 0.3f;
		[Tooltip("какая доля радиуса пятна занята точками вылета")]
		[Range(0f, 1.5f)]
		public float spread = 0.8f;
		[Tooltip("на сколько метров над поверхностью вылетает частица")]
		public float lift = 0.05f;
		/// <summary>
		/// Particle size goes from this fraction at intensity 0 to full size at intensity 1. For
		/// example, 0.4 at intensity 0.5 gives 0.7 of full size.
		/// </summary>
		[Tooltip("размер частиц гаснущего пятна в долях от полного")]
		[Range(0f, 1f)]
		public float fadedSize = 0.4f;
	}

	/// <summary>
	/// Масштаб пятна: огонь вместе со светом, след копоти и зона поджога, а также
	/// слияние пятен и подъём света. Уже выпущенные частицы сохраняют свой размер.
	/// </summary>
	[Min(0.05f)]
	[Tooltip("общий масштаб пятна: ширина и высота огня, размер частиц и следа, зона поджога, " +
	         "слияние и подъём света. 1 = как настроено ниже")]
	public float scale = 1f;
	[Tooltip("сколько секунд горит пятно")]
	public float lifetime = 4f;
	[Tooltip("на сколько секунд время горения случайно отличается, чтобы след гас не разом")]
	public float lifetimeJitter = 0.4f;
	[Tooltip("радиус огня пятна в метрах")]
	public float radius = 0.55f;
	/// <summary>
	/// Scaled by scale and compared squared. A merge also needs the two normals to face within
	/// MergeFacing of each other.
	/// </summary>
	[Tooltip("комок ближе этого к горящему пятну не ставит новое, а разжигает старое заново")]
	public float mergeDistance = 0.6f;
	/// <summary>
	/// Read once in EnsureInit to size the spot array, with a minimum of 1; changing it later does
	/// not resize the pool.
	/// </summary>
	[Tooltip("больше пятен сразу не горит, новое гасит то, которому меньше всего осталось")]
	public int maxSpots = 24;
	[Tooltip("за сколько секунд пятно разгорается")]
	public float fadeInTime = 0.15f;
	/// <summary>
	/// A spot's target intensity is TimeLeft divided by this, clamped to 1. With 0.8, a spot with
	/// 0.4 s left burns at 0.5.
	/// </summary>
	[Tooltip("за сколько секунд до конца пятно начинает гаснуть")]
	public float fadeOutTime = 0.8f;
	[Tooltip("на чём остаются пятна, тела с rigidbody их не держат")]
	public LayerMask surfaceMask = 1;
	/// <summary>
	/// A normal is rejected when its y is below minus this value. With 0.5, surfaces facing down at
	/// up to 30 degrees below horizontal still burn.
	/// </summary>
	[Tooltip("поверхность, смотрящая вниз сильнее этого, считается потолком и не горит")]
	[Range(0f, 1f)]
	public float ceilingLimit = 0.5f;

	[Tooltip("радиус поджога вокруг пятна")]
	public float igniteRadius = 0.6f;
	[Tooltip("как часто пятна ищут, кого поджечь")]
	public float igniteInterval = 0.1f;
	/// <summary>
	/// Multiplied by the current difficulty's HazardDelayMp when a difficulty config is present;
	/// see PlayerDelay.
	/// </summary>
	[Tooltip("сколько секунд игрок стоит в огне до поджога, сложность меняет это как у лавы")]
	public float playerDelay = 0.5f;
	[Tooltip("слои того, что может загореться от пятна")]
	public LayerMask targetMask = -1;

	[Tooltip("огонь за комком, который после дальности струи падает к земле, сама струя к этому " +
	         "месту уже гаснет. падение и урон настраиваются в огнемёте")]
	public DropLayer[] dropLayers = Array.Empty<DropLayer>();

	[Tooltip("общий множитель размера частиц")]
	public float sizeScale = 1f;
	[Tooltip("слои частиц пятен: языки, клубы, свечение, искры, дым")]
	public Layer[] layers = Array.Empty<Layer>();

	/// <summary>
	/// Each light's inspector intensity and range are captured at init as its maximum and base
	/// range. The light stays disabled until a spot owns it.
	/// </summary>
	[Tooltip("свет пятен, группа пятен рядом делит один свет")]
	public Light[] lights = Array.Empty<Light>();
	[Tooltip("пятна ближе этого к пятну со светом остаются без своего света")]
	public float lightSpacing = 2.5f;
	[Tooltip("на сколько метров свет поднят над пятном")]
	public float lightLift = 0.4f;
	[Tooltip("за сколько секунд свет загорается и гаснет")]
	public float lightFadeTime = 0.3f;
	/// <summary>
	/// Perlin noise mapped to -1..1 scales intensity by 1 plus or minus this fraction.
	/// </summary>
	[Range(0f, 1f)]
	public float lightFlicker = 0.3f;
	public float lightFlickerSpeed = 8f;

	/// <summary>
	/// Deactivated in EnsureInit; copies are instantiated under this transform the first time each
	/// scorch slot is used.
	/// </summary>
	[Tooltip("выключенная декаль образец, следы копируются с неё")]
	public DecalProjector scorchTemplate;
	[Tooltip("сколько следов живёт сразу")]
	public int maxScorches = 32;
	[Tooltip("размер следа в долях диаметра пятна")]
	public float scorchScale = 1.6f;
	[Tooltip("глубина декали в метрах")]
	public float scorchDepth = 0.5f;
	[Range(0f, 1f)]
	[Tooltip("непрозрачность следа")]
	public float scorchOpacity = 0.85f;
	[Tooltip("за сколько секунд горения след темнеет полностью")]
	public float scorchBuildTime = 1.5f;
	[Tooltip("сколько секунд след держится после того, как огонь погас")]
	public float scorchHoldTime = 5f;
	[Tooltip("за сколько секунд след бледнеет до конца")]
	public float scorchFadeTime = 10f;

	[EventRef]
	[Tooltip("одна петля огня у ближайшего к игроку пятна")]
	public string loopSound = "event:/SFX/Level/Fire/FireLoop";
	[Tooltip("за ним ходит звук")]
	public Transform soundEmitter;

	/// <summary>
	/// Once the collider-to-manager cache reaches this size, it is cleared completely.
	/// </summary>
	const int MaxCachedTargets = 256;
	/// <summary>
	/// Size of the shared overlap buffer, so each spot's check gets at most this many colliders
	/// back.
	/// </summary>
	const int OverlapSize = 32;
	/// <summary>
	/// Minimum dot product between normals for a merge, which means within 60 degrees.
	/// </summary>
	const float MergeFacing = 0.5f;

	// пулы заводятся один раз, в Update ничего не выделяется
	Spot[] _spots;
	/// <summary>
	/// Spots in the range [0, _count) are live; the Spot objects past that point are idle and get
	/// reused.
	/// </summary>
	int _count;
	/// <summary>
	/// Built only from the non-null entries of lights, so it can be shorter than the inspector
	/// array.
	/// </summary>
	LightSlot[] _lightSlots;
	Scorch[] _scorches;
	/// <summary>
	/// Number of scorches with InUse set, which lets UpdateScorches return early when none are
	/// active.
	/// </summary>
	int _scorchesInUse;
	readonly Collider[] _overlap = new Collider[OverlapSize];
	/// <summary>
	/// Null lookups are cached too, so colliders without a manager are not searched again.
	/// </summary>
	readonly Dictionary<Collider, MELDEVO_StatusEffectManager> _targets = new(64);
	/// <summary>
	/// Cleared at each ignite check, so a manager is handled once per check even when several spots
	/// or colliders reach it.
	/// </summary>
	readonly HashSet<MELDEVO_StatusEffectManager> _touched = new();
	/// <summary>
	/// Shared by all instances; IsPlayerInFire is true while any instance's last check found the
	/// player.
	/// </summary>
	static readonly HashSet<MELDEVO_FireSpots> _withPlayer = new();
	StatusEffectPreset _fire;
	/// <summary>
	/// Starts at 0, so the first Step runs Ignite straight away.
	/// </summary>
	float _igniteTimer;
	/// <summary>
	/// Adds up ignite intervals while the player stays in contact; any check without the player
	/// resets it.
	/// </summary>
	float _playerTime;
	EventInstance _loop;
	bool _loopOn;

	/// <summary>Сколько пятен горит сейчас.</summary>
	public int Count => _count;

	float PlayerDelay
	{
		get
		{
			Difficulty diff = DifficultiesService.Instance?.CurrentDifficultyConfig;
			return diff != null ? playerDelay * diff.HazardDelayMp : playerDelay;
		}
	}

	public void Setup(StatusEffectPreset fire)
	{
		_fire = fire;
		// Runs after _fire is stored. A second Setup only swaps the preset, because EnsureInit
		// builds the pools once.
		EnsureInit();
	}

	void EnsureInit()
	{
		if (_spots != null)
			return;
		// Changes made later to maxSpots, lights or maxScorches do not take effect, because of the
		// guard above.
		_spots = new Spot[Mathf.Max(1, maxSpots)];
		for (int i = 0; i < _spots.Length; i++)
			_spots[i] = new Spot();
		int count = lights != null ? lights.Length : 0;
		List<LightSlot> slots = new(count);
		for (int i = 0; i < count; i++)
		{
			Light light = lights[i];
			if (!light)
				continue;
			// A random seed gives each light its own row of Perlin noise, so they do not flicker
			// together.
			slots.Add(new LightSlot { Light = light, MaxIntensity = light.intensity, Range = light.range,
				Seed = UnityEngine.Random.value * 100f });
			light.enabled = false;
			light.intensity = 0f;
		}
		_lightSlots = slots.ToArray();
		_scorches = new Scorch[Mathf.Max(0, maxScorches)];
		for (int i = 0; i < _scorches.Length; i++)
			_scorches[i] = new Scorch();
		if (scorchTemplate)
			scorchTemplate.gameObject.SetActive(false);
	}

	/// <summary>Комок бросил огонь на поверхность: горящее пятно секунда-другая.</summary>
	public void Leave(Collider surface, Vector3 point, Vector3 normal)
	{
		// Nothing happens for a missing collider, a collider attached to a rigidbody, or a layer
		// outside surfaceMask.
		if (!surface || surface.attachedRigidbody ||
		    ((int)surfaceMask & (1 << surface.gameObject.layer)) == 0)
			return;
		if (normal.y < -ceilingLimit)
			return;
		EnsureInit();
		// The distance is squared so it can be compared against sqrMagnitude without square roots.
		float merge = mergeDistance * scale;
		merge *= merge;
		for (int i = 0; i < _count; i++)
		{
			Spot spot = _spots[i];
			// Only live spots are checked and the first match wins. A relight resets Age and
			// rerolls Lifetime but keeps the spot's intensity, light and scorch.
			if ((spot.Point - point).sqrMagnitude > merge || Vector3.Dot(spot.Normal, normal) < MergeFacing)
				continue;
			spot.Age = 0f;
			spot.Lifetime = RollLifetime();
			return;
		}
		Spot fresh;
		if (_count < _spots.Length)
		{
			// Takes the next idle Spot object from the pool tail.
			fresh = _spots[_count++];
		}
		else
		{
			// When the pool is full, the spot with the least time left is evicted in place and
			// _count stays the same. EndSpot may first hand that spot's light to a neighbour.
			int oldest = 0;
			for (int i = 1; i < _count; i++)
				if (_spots[i].TimeLeft < _spots[oldest].TimeLeft)
					oldest = i;
			fresh = _spots[oldest];
			EndSpot(fresh);
		}
		fresh.Point = point;
		fresh.Normal = normal;
		// The reference axis is switched to right when the normal is nearly vertical, so the cross
		// product never vanishes. Normal, AcrossA and AcrossB then form an orthonormal basis for
		// particle offsets and decal rotation.
		fresh.AcrossA = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
		fresh.AcrossB = Vector3.Cross(normal, fresh.AcrossA);
		fresh.Age = 0f;
		fresh.Lifetime = RollLifetime();
		// Starting at 0 lets AgeSpots ramp the spot up over fadeInTime.
		fresh.Intensity = 0f;
		// Must run after Point is set, because both attach methods read the spot's position.
		AttachLight(fresh);
		AttachScorch(fresh);
	}

	/// <summary>
	/// For example, 4 ± 0.4 gives a lifetime between 3.6 and 4.4 s, with a floor of 0.1 s.
	/// </summary>
	float RollLifetime() =>
		Mathf.Max(0.1f, lifetime + UnityEngine.Random.Range(-lifetimeJitter, lifetimeJitter));

	/// <summary>Огненный след комка, что летит сам по себе, вне струи: после дальности
	/// огнемёта или падая с высоты. Частицы выпускаются вдоль пути комка за этот кадр.</summary>
	public void EmitFuelTrail(Vector3 position, Vector3 velocity, float deltaTime)
	{
		if (deltaTime <= 0f || dropLayers == null)
			return;
		ParticleSystem.EmitParams emit = new() { applyShapeToPosition = false };
		foreach (DropLayer trail in dropLayers)
		{
			if (trail == null || !trail.system || trail.rate <= 0f)
				continue;
			// The fractional part is rounded up at random, so the average matches the rate. With
			// rate 30 and dt 0.016, amount is 0.48, giving 1 particle with 48% chance and none
			// otherwise.
			float amount = trail.rate * deltaTime;
			int count = (int)amount;
			if (UnityEngine.Random.value < amount - count)
				count++;
			for (int i = 0; i < count; i++)
			{
				// Spreads positions back along the path the blob covered this frame, so the trail
				// stays continuous.
				emit.position = position - velocity * (UnityEngine.Random.value * deltaTime);
				emit.velocity = velocity * trail.inheritVelocity +
				                UnityEngine.Random.insideUnitSphere * trail.velocityJitter;
				// Multiplied by sizeScale only; spot scale does not affect trail particles.
				emit.startSize = UnityEngine.Random.Range(trail.size.x, trail.size.y) * sizeScale;
				emit.startLifetime = UnityEngine.Random.Range(trail.lifetime.x, trail.lifetime.y);
				trail.system.Emit(emit, 1);
			}
		}
	}

	/// <summary>
	/// Step is public, so the same update can also be driven with a custom deltaTime.
	/// </summary>
	void Update() => Step(Time.deltaTime);

	public void Step(float deltaTime)
	{
		if (deltaTime <= 0f || _spots == null)
			return;
		// AgeSpots runs first, so expired spots are removed and swapped out before particles,
		// lights, sound and ignition read the live range.
		AgeSpots(deltaTime);
		EmitParticles(deltaTime);
		UpdateLights(deltaTime);
		UpdateScorches(deltaTime);
		UpdateSound();
		_igniteTimer -= deltaTime;
		if (_igniteTimer <= 0f)
		{
			// Ignite is passed the configured interval, with a floor of 0.02 s, not the real
			// elapsed time. When frames are longer than the interval, it runs once per frame.
			float elapsed = Mathf.Max(0.02f, igniteInterval);
			_igniteTimer = elapsed;
			Ignite(elapsed);
		}
	}

	void AgeSpots(float deltaTime)
	{
		float fadeIn = Mathf.Max(0.01f, fadeInTime);
		float fadeOut = Mathf.Max(0.01f, fadeOutTime);
		// Iterates backwards because RemoveAt moves the last live spot into slot i.
		for (int i = _count - 1; i >= 0; i--)
		{
			Spot spot = _spots[i];
			spot.Age += deltaTime;
			if (spot.Age >= spot.Lifetime)
			{
				RemoveAt(i);
				continue;
			}
			// Once the spot is inside the final fadeOutTime seconds, the target drops linearly to
			// 0.
			float target = Mathf.Clamp01(spot.TimeLeft / fadeOut);
			// разгорается постепенно, гаснет сразу вслед за оставшимся временем
			spot.Intensity = target > spot.Intensity
				? Mathf.MoveTowards(spot.Intensity, target, deltaTime / fadeIn)
				: target;
		}
	}

	/// <summary>
	/// Swaps with the last live spot so live spots stay contiguous. The removed object lands at the
	/// pool tail for reuse, and the order of the other spots changes.
	/// </summary>
	void RemoveAt(int index)
	{
		Spot spot = _spots[index];
		EndSpot(spot);
		int last = _count - 1;
		_spots[index] = _spots[last];
		_spots[last] = spot;
		_count = last;
	}

	void EndSpot(Spot spot)
	{
		// Releasing the scorch makes UpdateScorches start its hold time and then its fade.
		if (spot.Scorch != null)
		{
			spot.Scorch.Owner = null;
			spot.Scorch = null;
		}
		LightSlot slot = spot.Light;
		if (slot == null)
			return;
		// An unclaimed slot has no owner, so UpdateLights fades it to zero.
		spot.Light = null;
		slot.Owner = null;
		// свет отдают ближнему к этому месту горящему пятну без света
		float spacing = lightSpacing * scale;
		spacing *= spacing;
		Spot best = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < _count; i++)
		{
			Spot other = _spots[i];
			// The skip is needed because the ending spot is still inside the live range while this
			// runs.
			if (other == spot || other.Light != null)
				continue;
			float dist = (other.Point - spot.Point).sqrMagnitude;
			if (dist < spacing && dist < bestDist)
			{
				bestDist = dist;
				best = other;
			}
		}
		if (best == null)
			return;
		slot.Owner = best;
		best.Light = slot;
	}

	void EmitParticles(float deltaTime)
	{
		if (_count == 0 || layers == null)
			return;
		ParticleSystem.EmitParams emit = new() { applyShapeToPosition = false };
		foreach (Layer layer in layers)
		{
			if (layer == null || !layer.system || layer.rate <= 0f)
				continue;
			// For example, radius 0.55, scale 1 and spread 0.8 place emission points in a 0.44 m
			// disk lying in the surface plane.
			float around = radius * scale * layer.spread;
			float lift = layer.lift * scale;
			float outSpeed = layer.outSpeed * scale;
			float jitter = layer.velocityJitter * scale;
			for (int i = 0; i < _count; i++)
			{
				Spot spot = _spots[i];
				// Fading spots emit proportionally fewer particles, with the same random rounding
				// as the fuel trail.
				float amount = layer.rate * spot.Intensity * deltaTime;
				int count = (int)amount;
				if (UnityEngine.Random.value < amount - count)
					count++;
				if (count == 0)
					continue;
				float size = sizeScale * scale * Mathf.Lerp(layer.fadedSize, 1f, spot.Intensity);
				for (int n = 0; n < count; n++)
				{
					Vector2 offset = UnityEngine.Random.insideUnitCircle * around;
					emit.position = spot.Point + spot.Normal * lift +
					                spot.AcrossA * offset.x + spot.AcrossB * offset.y;
					emit.velocity = Vector3.up * (UnityEngine.Random.Range(layer.riseSpeed.x, layer.riseSpeed.y) * scale) +
					                spot.Normal * outSpeed +
					                UnityEngine.Random.insideUnitSphere * jitter;
					emit.startSize = UnityEngine.Random.Range(layer.size.x, layer.size.y) * size;
					emit.startLifetime = UnityEngine.Random.Range(layer.lifetime.x, layer.lifetime.y);
					layer.system.Emit(emit, 1);
				}
			}
		}
	}

	// свет пятна: рядом со светящимся пятном новичок остаётся без света, иначе берёт свободный
	// слот, а если свободных нет, отбирает свет у пятна, которому меньше всего осталось
	void AttachLight(Spot spot)
	{
		if (_lightSlots.Length == 0)
			return;
		float spacing = lightSpacing * scale;
		spacing *= spacing;
		LightSlot free = null;
		LightSlot oldest = null;
		foreach (LightSlot slot in _lightSlots)
		{
			Spot owner = slot.Owner;
			if (owner == null)
			{
				if (free == null)
					free = slot;
				continue;
			}
			// A spot near an already lit spot gets no light, even when free slots remain.
			if ((owner.Point - spot.Point).sqrMagnitude < spacing) // рядом уже есть пятно со светом
				return;
			if (oldest == null || owner.TimeLeft < oldest.Owner.TimeLeft)
				oldest = slot;
		}
		// Free slots come first. Otherwise the light is taken from the owner with the least time
		// left, and that owner's link is cleared.
		LightSlot take = free ?? oldest;
		if (take.Owner != null)
			take.Owner.Light = null;
		take.Owner = spot;
		spot.Light = take;
	}

	void UpdateLights(float deltaTime)
	{
		// Level moves toward its target at 1/lightFadeTime per second.
		float step = deltaTime / Mathf.Max(0.01f, lightFadeTime);
		foreach (LightSlot slot in _lightSlots)
		{
			Light light = slot.Light;
			if (!light)
				continue;
			Spot owner = slot.Owner;
			// The target is the owner's intensity, so a light handed to another spot jumps to the
			// new position and blends toward that spot's brightness.
			slot.Level = Mathf.MoveTowards(slot.Level, owner != null ? owner.Intensity : 0f, step);
			if (slot.Level <= 0f)
			{
				if (light.enabled)
				{
					light.enabled = false;
					light.intensity = 0f;
				}
				continue;
			}
			if (!light.enabled)
				light.enabled = true;
			// The range is recomputed from the stored base range, so changes to scale apply while
			// the game runs.
			float range = slot.Range * scale;
			if (!Mathf.Approximately(light.range, range))
				light.range = range;
			if (owner != null)
				light.transform.position = owner.Point +
				                           (owner.Normal + Vector3.up) * (lightLift * scale);
			float flicker = Mathf.PerlinNoise(slot.Seed, Time.time * lightFlickerSpeed) * 2f - 1f;
			light.intensity = slot.MaxIntensity * slot.Level * (1f + flicker * lightFlicker);
		}
	}

	// след копоти: декаль из шаблона, лежит на поверхности по нормали и темнеет за время горения,
	// у потушенного пятна след бледнеет и отдаётся; шаблон выключен, декали свои
	void AttachScorch(Spot spot)
	{
		if (!scorchTemplate || _scorches.Length == 0)
			return;
		Scorch take = null;
		foreach (Scorch scorch in _scorches)
		{
			// An unused slot is taken first. Otherwise the palest decal whose spot has ended is
			// taken; decals under burning spots are never taken.
			if (!scorch.InUse)
			{
				take = scorch;
				break;
			}
			if (scorch.Owner == null && (take == null || scorch.Opacity < take.Opacity))
				take = scorch; // живой след без огня, самый бледный под замену
		}
		if (take == null)
			return; // все следы под горящими пятнами, сверх лимита декали не плодим
		if (!take.Projector)
		{
			take.Projector = Instantiate(scorchTemplate, transform);
			take.Projector.name = "scorch";
		}
		if (!take.InUse)
		{
			take.InUse = true;
			_scorchesInUse++;
		}
		take.Owner = spot;
		take.Opacity = 0f;
		take.OutTime = 0f;
		take.Applied = 0f;
		spot.Scorch = take;
		// проектор смотрит в поверхность против нормали, поворот вокруг неё случайный
		DecalProjector decal = take.Projector;
		// Forward is minus the normal, so the projector points into the surface; AcrossA is
		// perpendicular to the normal, so it is a valid up vector.
		Quaternion rotation = Quaternion.LookRotation(-spot.Normal, spot.AcrossA) *
		                      Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
		decal.transform.SetPositionAndRotation(spot.Point, rotation);
		// For example, radius 0.55, scale 1 and scorchScale 1.6 give 1.76 m, varied by ±15%.
		float size = radius * scale * 2f * scorchScale * UnityEngine.Random.Range(0.85f, 1.15f);
		// Depth never shrinks below scorchDepth when scale is under 1.
		decal.size = new Vector3(size, size, scorchDepth * Mathf.Max(1f, scale));
		decal.pivot = Vector3.zero;
		// Starts invisible; UpdateScorches raises the opacity while the spot burns.
		decal.fadeFactor = 0f;
		if (!decal.gameObject.activeSelf)
			decal.gameObject.SetActive(true);
	}

	void UpdateScorches(float deltaTime)
	{
		if (_scorchesInUse == 0)
			return;
		// Opacity climbs 0 to 1 over scorchBuildTime seconds of burning; a spot that burns 0.75 s
		// with a build time of 1.5 s leaves a half-dark scorch.
		float buildStep = deltaTime / Mathf.Max(0.01f, scorchBuildTime);
		float fadeStep = deltaTime / Mathf.Max(0.01f, scorchFadeTime);
		foreach (Scorch scorch in _scorches)
		{
			if (!scorch.InUse)
				continue;
			if (scorch.Owner != null)
			{
				scorch.Opacity = Mathf.MoveTowards(scorch.Opacity, 1f, buildStep);
			}
			else
			{
				// Counts the seconds since the owner ended; fading starts only after
				// scorchHoldTime.
				scorch.OutTime += deltaTime;
				if (scorch.OutTime > scorchHoldTime)
					scorch.Opacity = Mathf.MoveTowards(scorch.Opacity, 0f, fadeStep);
			}
			// The slot is freed once its faded decal reaches zero or its projector object has been
			// destroyed.
			if (!scorch.Projector || (scorch.Owner == null && scorch.Opacity <= 0f))
			{
				scorch.InUse = false;
				_scorchesInUse--;
				if (scorch.Projector)
					scorch.Projector.gameObject.SetActive(false);
				continue;
			}
			float fade = scorch.Opacity * scorchOpacity;
			// Writes smaller than 0.004 are skipped, so the decal is not updated every frame for
			// tiny changes.
			if (Mathf.Abs(fade - scorch.Applied) <= 0.004f)
				continue;
			scorch.Applied = fade;
			scorch.Projector.fadeFactor = fade;
		}
	}

	// сфера вокруг каждого горящего пятна: кого она задела и не заслоняет статика, тот загорается,
	// игрок загорается только после задержки
	void Ignite(float elapsed)
	{
		MELDEVO_StatusEffectManager player = null;
		if (_count > 0)
		{
			_touched.Clear();
			PPRHD_raycasting_tools raycasting = PPRHD_raycasting_tools.Instance;
			// Without the raycasting tool the mask is 0, and the occlusion linecast is skipped.
			int geometry = raycasting != null ? raycasting.CheckOnlyStaticGeometry.value : 0;
			float reach = igniteRadius * scale;
			for (int f = 0; f < _count; f++)
			{
				Spot spot = _spots[f];
				// The centre is raised by half the reach along the normal, so most of the sphere
				// sits above the surface.
				Vector3 center = spot.Point + spot.Normal * (reach * 0.5f);
				int found = Physics.OverlapSphereNonAlloc(center, reach, _overlap, targetMask,
					QueryTriggerInteraction.Ignore);
				for (int i = 0; i < found; i++)
				{
					Collider collider = _overlap[i];
					Vector3 target = collider.bounds.center;
					MELDEVO_StatusEffectManager manager = FindTarget(collider);
					if (!manager || _touched.Contains(manager))
						continue;
					// The line runs from the sphere centre to the collider's bounds centre. A
					// manager blocked here is not marked as touched, so another spot can still
					// reach it.
					if (geometry != 0 && Physics.Linecast(center, target, geometry,
						    QueryTriggerInteraction.Ignore))
						continue;
					_touched.Add(manager);
					// The player is not set on fire here; UpdatePlayer applies the delay.
					if (manager.PlayerLocomotion)
					{
						player = manager;
						continue;
					}
					if (_fire)
						manager.AddOrRefreshStatusEffect(_fire);
				}
			}
		}
		// Runs even with no spots, so the player timer and the shared set are reset.
		UpdatePlayer(player, elapsed);
	}

	void UpdatePlayer(MELDEVO_StatusEffectManager player, float elapsed)
	{
		if (!player)
		{
			_playerTime = 0f;
			_withPlayer.Remove(this);
			return;
		}
		_withPlayer.Add(this);
		// With an interval of 0.1 and a delay of 0.5, the effect lands at about the fifth check in
		// a row. The timer then resets, so the effect repeats at roughly that rate for as long as
		// the player stays in the fire.
		_playerTime += elapsed;
		if (_playerTime < PlayerDelay)
			return;
		_playerTime = 0f;
		if (_fire)
			player.AddStatusEffect(_fire);
	}

	MELDEVO_StatusEffectManager FindTarget(Collider collider)
	{
		if (_targets.TryGetValue(collider, out MELDEVO_StatusEffectManager cached))
			return cached;
		// Clearing the whole cache keeps memory bounded without tracking which entries are stale.
		if (_targets.Count >= MaxCachedTargets)
			_targets.Clear(); // записи не убираются сами, кэш режется целиком
		cached = collider.GetComponentInParent<MELDEVO_StatusEffectManager>();
		_targets[collider] = cached;
		return cached;
	}

	void UpdateSound()
	{
		if (string.IsNullOrEmpty(loopSound) || !soundEmitter || GameSounds.Instance == null)
			return;
		// инстанс мог стать недействительным извне, тогда петлю заводят заново
		if (_loopOn && !_loop.isValid())
			_loopOn = false;
		Spot nearest = null;
		if (_count > 0)
		{
			PPRHD_player_locomotion_rb player = PPRHD_player_locomotion_rb.Instance;
			// Distance is measured from the player locomotion instance, or from this object when
			// there is none.
			Vector3 listener = player ? player.transform.position : transform.position;
			float best = float.MaxValue;
			for (int i = 0; i < _count; i++)
			{
				float dist = (_spots[i].Point - listener).sqrMagnitude;
				if (dist < best)
				{
					best = dist;
					nearest = _spots[i];
				}
			}
		}
		if (nearest == null)
		{
			if (_loopOn)
			{
				_loopOn = false;
				// The stopped instance is kept, so a later spot restarts it with start() and does
				// not create it again.
				_loop.stop(STOP_MODE.ALLOWFADEOUT);
			}
			return;
		}
		soundEmitter.position = nearest.Point;
		if (!_loopOn)
		{
			if (!_loop.isValid())
				_loop = GameSounds.Instance.CreateInstanceAndAttachToObject(loopSound, soundEmitter);
			_loop.start();
			_loopOn = true;
		}
		// Volume follows the nearest spot's intensity, so the loop fades along with that spot.
		_loop.setVolume(nearest.Intensity);
	}

	void OnDisable()
	{
		// Removes this instance from the shared set, so IsPlayerInFire does not stay true for a
		// disabled instance.
		_withPlayer.Remove(this);
		_playerTime = 0f;
		if (_loop.isValid())
		{
			_loop.stop(STOP_MODE.IMMEDIATE);
			_loop.release();
			_loop.clearHandle();
		}
		_loopOn = false;
	}

	// одно горящее пятно: место на поверхности, время жизни, сила огня, свет и след копоти
	class Spot
	{
		/// <summary>
		/// AcrossA and AcrossB are unit tangents in the surface plane, set in Leave.
		/// </summary>
		public Vector3 Point, Normal, AcrossA, AcrossB;
		public float Age, Lifetime;
		public float Intensity; // 0 спавн, 1 полное горение
		public LightSlot Light;
		public Scorch Scorch;
		public float TimeLeft => Lifetime - Age;
	}

	// один свет из инспектора: переходит от гаснущего пятна к соседнему
	class LightSlot
	{
		public Light Light;
		public float MaxIntensity;
		public float Range;
		/// <summary>
		/// Row used in PerlinNoise for this light's flicker.
		/// </summary>
		public float Seed;
		/// <summary>
		/// Current brightness fraction in 0..1, which follows the owner's intensity or 0 when there
		/// is no owner.
		/// </summary>
		public float Level;
		public Spot Owner;
	}

	// один проектор следа копоти из шаблона, пул по maxScorches
	class Scorch
	{
		/// <summary>
		/// Null until the slot is first used; then instantiated from scorchTemplate.
		/// </summary>
		public DecalProjector Projector;
		/// <summary>
		/// Null once the spot ends, which starts the hold and fade.
		/// </summary>
		public Spot Owner;
		public bool InUse;
		/// <summary>
		/// Darkness in 0..1, before scorchOpacity is applied.
		/// </summary>
		public float Opacity;
		public float OutTime;
		/// <summary>
		/// The last fadeFactor written to the projector, used to skip small updates.
		/// </summary>
		public float Applied;
	}
}
