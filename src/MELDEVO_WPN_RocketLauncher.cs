/*
 * Runs a secondary flamethrower mode on the rocket launcher. While the secondary key is held and
 * the flame is unlocked, it spends rocket ammo as fuel and emits pooled fire blobs from one or
 * both muzzles. Each blob is moved by hand each frame with gravity, drag and sphere casts. Blobs
 * die on walls and leave fire spots there, and they pass through targets, adding damage to a
 * per-target pending burn. ApplyBurns pays that damage out once per tick. Input must arrive
 * through UpdateInput each frame, and Update drives the rest in the order state, simulate, emit,
 * apply.
 */
using System.Collections.Generic;
using CameraShake;
using Characters;
using Controls;
using Gameplay;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using UnityEngine;
using Zenject;
using DALDELOR.Scripts.Weapons;

public class MELDEVO_WPN_RocketLauncher : PPRHD_WPN_Shootable
{
 [Inject] private IGameProfile _flameProfile;

 [Tooltip("сколько секунд огня из одного сопла даёт одна ракета, две пушки тратят вдвое быстрее")]
 public float flameSecondsPerRocket = 1f;
 [Tooltip("сколько огненных комков в секунду вылетает из сопла")]
 public float flameBlobsPerSecond = 20f;
 [Tooltip("скорость комка на вылете м/с")]
 public float flameSpeed = 22f;
 [Tooltip("торможение комка в воздухе, больше = короче струя")]
 public float flameDrag = 1.2f;
 [Tooltip("тяжесть комка м/с2, даёт дугу вниз")]
 public float flameGravity = 5f;
 [Tooltip("сколько секунд живёт комок, вместе со скоростью и торможением даёт дальность около 10 м")]
 public float flameLifetime = 0.75f;
 [Tooltip("после дальности комок не гаснет, а гнётся к земле с этим добавочным ускорением м/с2 и жжёт как струя")]
 public float flameFallGravity = 20f;
 [Tooltip("за сколько секунд после дальности добавочное падение набирает полную силу, больше = плавнее изгиб струи вниз")]
 public float flameFallBlend = 0.25f;
 [Tooltip("комок, который падает дольше этого и ни во что не попал, пропадает, например в пропасти")]
 public float flameMaxFallTime = 3f;
 [Tooltip("радиус поджога у сопла и в конце полёта, струя быстро раздувается в первые метры и дальше держит ширину как огонь на вид")]
 public Vector2 flameRadius = new Vector2(0.2f, 1.4f);
 [Tooltip("радиус, с которым комок гаснет о стены и пол")]
 public float flameWallRadius = 0.1f;
 [Tooltip("разброс комков вокруг прицела")]
 public float flameSpread = 0.04f;
 [Tooltip("струя сходится в точку под прицелом, но не дальше этого")]
 public float flameAimDistance = 12f;
 [Tooltip("какую долю скорости игрока комок берёт с собой, 1 = струя держится у сопла при стрейфе")]
 public float flameInheritVelocity = 1f;
 [Tooltip("урон одного комка по цели, огонь копит урон и бьёт им тиком")]
 public float flameDamagePerBlob = 3f;
 [Tooltip("как часто накопленный урон огня бьёт по одной цели, реже = меньше звуков, хитмаркеров и пейнов")]
 public float flameDamageTick = 0.25f;
 [Tooltip("сколько клубов чёрного дыма в секунду идёт от врага под струёй, показывает что огонь попадает, 0 = без дыма")]
 public float flameHitSmokeRate = 12f;
 [Tooltip("поджог при попадании, пока струя на цели огонь не гаснет")]
 public StatusEffectPreset flameStatusEffect;
 [Tooltip("стены и пропы гасят комок, а то во что он упёрся горит и получает урон")]
 public LayerMask flameWallMask;
 [Tooltip("враги и трупы горят насквозь, комок летит дальше")]
 public LayerMask flameTargetMask;
 [Tooltip("вид струи в мире")]
 public MELDEVO_FlameStream flameStreamPrefab;
 [Tooltip("горящие пятна, которые комки оставляют на полу и стенах")]
 public MELDEVO_FireSpots flameSpotsPrefab;
 [Tooltip("пушка уходит назад с каждым комком")]
 public float flameKickBack = 0.004f;
 [Tooltip("пушка задирает ствол на столько градусов с каждым комком, пока льётся огонь копится как отдача, при 20 комках в секунду и returnAmount 8 держится около 2.5 таких значений")]
 public float flameKickUp = 2f;
 [Tooltip("пушка уезжает вверх на столько метров с каждым комком, копится так же как задирание ствола")]
 public float flameLiftUp = 0.005f;
 [Tooltip("пушка дрожит на столько градусов с каждым комком")]
 public float flameJitter = 1.2f;
 [Tooltip("лёгкая тряска камеры пока льётся огонь")]
 public BounceShake.Params flameShake = new BounceShake.Params
 {
  positionStrength = 0f,
  rotationStrength = 0.15f,
  freq = 25f,
  numBounces = 3,
  randomness = 0.5f
 };
 [Tooltip("через сколько секунд тряска камеры повторяется")]
 public float flameShakePeriod = 0.15f;
 [FMODUnity.EventRef] public string flameStartSound = "event:/SFX/Weapons/FlamerShootStart";
 [FMODUnity.EventRef] public string flameLoopSound = "event:/SFX/Weapons/FlamerShootLoop";
 [FMODUnity.EventRef] public string flameStopSound = "event:/SFX/Weapons/FlamerShootEnd";
 [FMODUnity.EventRef, Tooltip("звучит в точке попадания на каждом тике урона по цели, то есть раз в flameDamageTick на каждое тело под струёй")]
 public string flameHitSound = "event:/SFX/Weapons/FlamerHit";

 /// <summary>
 /// Fuel is taken from the inventory in chunks of this size, while the fractional cost per blob
 /// builds up in _fuelDebt.
 /// </summary>
 private const float FuelStep = 0.03125f;
 private const float FlameAlarmPeriod = 0.5f;
 private const float MinFlameAimDistance = 1.5f;
 /// <summary>
 /// Once the collider cache reaches this many entries it is cleared whole instead of growing.
 /// </summary>
 private const int MaxCachedTargets = 256;

 /// <summary>
 /// A simulated fire particle, pooled through _freeBlobs; Burned holds the components this blob has
 /// already hit, so each target is hit once per blob.
 /// </summary>
 private class FlameBlob
 {
  public Vector3 Position;
  public Vector3 Velocity;
  public float Age;
  public readonly List<Component> Burned = new List<Component>(4);
 }

 /// <summary>
 /// Damage gathered for one health component between ticks, plus the last hit point and direction
 /// used when that damage is dealt.
 /// </summary>
 private class PendingBurn
 {
  public float Amount;
  public float LastApplyTime;
  public float NextSmokeTime;
  public Vector3 Point;
  public Vector3 Direction;
  public Collider Collider;
 }

 /// <summary>
 /// Either field may be null; a collider with neither is ignored by Burn.
 /// </summary>
 private struct FlameTarget
 {
  public PPRHD_Health_Base Health;
  public MELDEVO_StatusEffectManager Effects;
 }

 private MELDEVO_FlameStream _stream;
 private MELDEVO_FireSpots _spots;
 private FMOD.Studio.EventInstance _flameLoop;
 private readonly List<FlameBlob> _blobs = new List<FlameBlob>(64);
 private readonly Stack<FlameBlob> _freeBlobs = new Stack<FlameBlob>(64);
 private readonly Dictionary<Collider, FlameTarget> _targets = new Dictionary<Collider, FlameTarget>(64);
 private readonly Dictionary<PPRHD_Health_Base, PendingBurn> _burns = new Dictionary<PPRHD_Health_Base, PendingBurn>(16);
 private readonly Stack<PendingBurn> _freeBurns = new Stack<PendingBurn>(16);
 private readonly List<PPRHD_Health_Base> _finishedBurns = new List<PPRHD_Health_Base>(16);
 /// <summary>
 /// Shared buffer for SphereCastNonAlloc, so one blob step can register at most 16 target hits.
 /// </summary>
 private readonly RaycastHit[] _hits = new RaycastHit[16];
 private bool _flameHeld;
 private bool _altFireHeld;
 private bool _flameUnlocked;
 private bool _flameOn;
 private bool _flameEmptyShown;
 /// <summary>
 /// Starts far in the past so FlameHeld is false until UpdateInput has run at least once.
 /// </summary>
 private int _flameInputFrame = -10;
 private float _flameEmitDebt;
 private float _fuelDebt;
 private float _nextFlameShakeTime;
 private float _nextFlameAlarmTime;

 /// <summary>
 /// Counts as held only if UpdateInput ran this frame or the previous one, so the flame stops by
 /// itself when input stops being routed to this weapon.
 /// </summary>
 private bool FlameHeld => _flameHeld && Time.frameCount - _flameInputFrame <= 1;
 private bool HasFlameFuel => infiniteAmmo || Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(myAmmoType) > 0f;
 private bool IsFlameReady => Input.CameraEnabled && canBeFired && IsEquiped
                              && Singleton<PPRHD_player_weapon_manager>.Instance.EquippedWeapon == this;

 protected override void Start()
 {
  base.Start();
  EnsureStream();
 }

 /// <summary>
 /// The stream and spots objects are created without a parent, so they don't follow the weapon, and
 /// OnDestroy must destroy them.
 /// </summary>
 private void EnsureStream()
 {
  if (!_stream && flameStreamPrefab)
  {
   _stream = Instantiate(flameStreamPrefab, transform.position, Quaternion.identity, null);
   _stream.Setup(flameGravity, flameDrag, flameLifetime);
  }
  if (!_spots && flameSpotsPrefab)
  {
   _spots = Instantiate(flameSpotsPrefab, Vector3.zero, Quaternion.identity, null);
   _spots.Setup(flameStatusEffect);
  }
 }

 protected override void OnDestroy()
 {
  base.OnDestroy();
  // The loop instance is reused across bursts, so here it is stopped at once and released rather
  // than faded.
  if (_flameLoop.isValid())
  {
   _flameLoop.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
   _flameLoop.release();
  }
  if (_stream) Destroy(_stream.gameObject);
  if (_spots) Destroy(_spots.gameObject);
 }

 protected override void OnDisable()
 {
  base.OnDisable();
  // Disabling stops the flame without the stop sound and returns all blobs and burns to their
  // pools, so nothing keeps burning from a hidden weapon.
  _flameHeld = false;
  if (_flameOn) StopFlame(false);
  ClearFlame();
 }

 //зажат вторичный огонь и огнемёт открыт, иначе ввод идёт обычным путём
 public override void UpdateInput()
 {
  _flameInputFrame = Time.frameCount;
  bool altHeld = Input.GetKey(GameKey.FireSecondary);
  // Unlock state is checked only on the press edge, not every frame the key is held.
  if (altHeld && !_altFireHeld) _flameUnlocked = Characters.Stats.StatExtensions.IsRocketFlameUnlocked();
  _altFireHeld = altHeld;
  _flameHeld = altHeld && _flameUnlocked;
  // Clearing fireKeyDown and skipping base input keeps primary fire from shooting while the flame
  // is held.
  if (_flameHeld) fireKeyDown = false;
  else base.UpdateInput();
 }

 public override void ResetInput()
 {
  base.ResetInput();
  _flameHeld = false;
 }

 //струя не выстрел, комки сами жгут
 protected override void FireAction2() { }

 //отражение огня игнорируется
 public override void OnReflected(PPRHD_Damage damage, Vector3 direction, PPRHD_Health_Base health)
 {
  if (damage.DamageType == PPRHD_damage_type.Fire) return;
  base.OnReflected(damage, direction, health);
 }

 protected override void Update()
 {
  base.Update();
  UpdateFlame(Time.deltaTime);
 }

 private void UpdateFlame(float deltaTime)
 {
  // Flame is on only when held, ready and fuelled; it turns on and off on the edges of that
  // condition.
  bool held = FlameHeld;
  bool ready = IsFlameReady;
  bool streaming = held && ready && HasFlameFuel;

  if (streaming && !_flameOn) StartFlame();
  else if (!streaming && _flameOn) StopFlame(true);

  // The empty feedback plays once per hold, and releasing the key rearms it.
  if (!held) _flameEmptyShown = false;
  else if (ready && !streaming && !_flameEmptyShown) OnFlameEmpty();

  //летящие комки дальше работают и на кадре отпускания, иначе струя рвётся
  SimulateBlobs(deltaTime);
  if (_flameOn) EmitFlame(deltaTime);
  // Burns run after both, so hits from this frame can be paid out on this frame's tick.
  ApplyBurns();
 }

 private void StartFlame()
 {
  EnsureStream();
  _flameOn = true;
  // Starting the debt at 1 emits a blob on the very first frame instead of waiting for the rate to
  // build up.
  _flameEmitDebt = 1f;
  // Zeroing these times makes the first frame shake the camera and alert enemies right away.
  _nextFlameShakeTime = 0f;
  _nextFlameAlarmTime = 0f;
  Singleton<PPRHD_ComboMeter>.Instance.OnWeaponUsed(myWeaponType);
  if (!string.IsNullOrEmpty(flameStartSound)) GameSounds.Instance.PlayOneShot(flameStartSound, default, false);
  if (!string.IsNullOrEmpty(flameLoopSound))
  {
   if (!_flameLoop.isValid()) _flameLoop = GameSounds.Instance.CreateInstanceAndAttachToObject(flameLoopSound, this);
   _flameLoop.start();
  }
 }

 private void StopFlame(bool playSound)
 {
  _flameOn = false;
  if (_flameLoop.isValid()) _flameLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
  if (playSound && !string.IsNullOrEmpty(flameStopSound)) GameSounds.Instance.PlayOneShot(flameStopSound, default, false);
 }

 private void OnFlameEmpty()
 {
  _flameEmptyShown = true;
  GameSounds.Instance.PlayOneShot(EmptySound, default, false);
  Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("no_ammo", false, true);
  Singleton<PPRHD_player_weapon_manager>.Instance.TryToFindAndEquipWeaponWithAmmo();
 }

 private void ClearFlame()
 {
  foreach (FlameBlob blob in _blobs) _freeBlobs.Push(blob);
  _blobs.Clear();
  foreach (PendingBurn burn in _burns.Values) _freeBurns.Push(burn);
  _burns.Clear();
  _targets.Clear();
 }

 private void EmitFlame(float deltaTime)
 {
  Transform cameraTransform = CameraTransform;
  float range = FlameAimDistance(cameraTransform);
  Vector3 aimPoint = cameraTransform.position + cameraTransform.forward * range;
  Vector3 inherited = player != null && player.rb != null ? player.rb.linearVelocity * flameInheritVelocity : Vector3.zero;
  int guns = LeftDrawn ? 2 : 1;

  // With a double barrel the right side's fire point is used; the left side emits from its own
  // fire point only when LeftDrawn.
  Transform muzzle = IsDoubleBarrel ? RightSide.FirePoint : firePoint;
  // Emission debt carries fractions across frames: at 20 blobs per second and 60 fps each frame
  // adds about 0.33, so a blob leaves about every third frame.
  _flameEmitDebt += deltaTime * flameBlobsPerSecond;
  while (_flameEmitDebt >= 1f)
  {
   _flameEmitDebt -= 1f;
   if (!SpendFuel(guns))
   {
    // When fuel runs out the backlog is dropped. _flameOn stays set until the next UpdateFlame
    // sees no fuel and calls StopFlame.
    _flameEmitDebt = 0f;
    break;
   }
   // Head is how long ago this blob would have left at an even rate: leftover debt 0.3 at 20 per
   // second gives 0.015 s, and the blob is advanced by that much so blobs stay evenly spaced.
   float head = _flameEmitDebt / flameBlobsPerSecond;
   EmitBlob(RightSide, muzzle, cameraTransform, aimPoint, inherited, head);
   if (LeftDrawn) EmitBlob(LeftSide, LeftSide.FirePoint, cameraTransform, aimPoint, inherited, head);
   TryApplyStreamRecoil();
  }

  //пряди летят от сопла и сходятся в aimPoint
  if (_flameOn && _stream)
  {
   // The visual cone radius matches the blob spread at full speed: 22 m/s times 0.04 gives 0.88
   // when SpreadScale is 1.
   float coneRadius = flameSpeed * flameSpread * SpreadScale;
   _stream.QueueSpray(0, muzzle, cameraTransform, range, inherited, flameSpeed, coneRadius, flameLifetime,
    (int)flameWallMask);
   if (LeftDrawn) _stream.QueueSpray(1, LeftSide.FirePoint, cameraTransform, range, inherited, flameSpeed, coneRadius,
    flameLifetime, (int)flameWallMask);
  }

  float time = Time.time;
  if (time >= _nextFlameShakeTime)
  {
   _nextFlameShakeTime = time + flameShakePeriod;
   CameraShaker.Shake(new BounceShake(flameShake));
  }
  if (time >= _nextFlameAlarmTime)
  {
   _nextFlameAlarmTime = time + FlameAlarmPeriod;
   NotifyNearbyEnemies(transform.position);
  }
 }

 //точка прицела там, во что упирается луч камеры, но не ближе MinFlameAimDistance
 private float FlameAimDistance(Transform cameraTransform)
 {
  if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out RaycastHit aim,
   flameAimDistance, (int)flameWallMask | (int)flameTargetMask, QueryTriggerInteraction.Ignore))
   return Mathf.Max(aim.distance, MinFlameAimDistance);
  return flameAimDistance;
 }

 private bool SpendFuel(int guns)
 {
  if (infiniteAmmo) return true;
  PPRHD_player_inventory inventory = Singleton<PPRHD_player_inventory>.Instance;
  float fullBefore = inventory.GetResourceAmount(myAmmoType);
  if (fullBefore <= 0f) return false;
  // Each emission costs guns divided by seconds-per-rocket times blobs-per-second: 1 / (1 × 20) =
  // 0.05 for one gun, 0.1 for two. From debt 0.05 one 0.03125 chunk is taken, leaving 0.01875; the
  // next call reaches 0.06875 and takes two.
  _fuelDebt += guns / Mathf.Max(0.01f, flameSecondsPerRocket * flameBlobsPerSecond);
  while (_fuelDebt >= FuelStep)
  {
   _fuelDebt -= FuelStep;
   float left = inventory.GetResourceAmount(myAmmoType);
   // A chunk never removes more than what is left, so the amount does not go below zero.
   inventory.AddResourceAmount(myAmmoType, -Mathf.Min(FuelStep, left));
  }
  // Low-ammo shows only on the call that takes the whole-number amount from above 2 down to
  // exactly 2.
  if (Mathf.FloorToInt(fullBefore) > 2 && Mathf.FloorToInt(inventory.GetResourceAmount(myAmmoType)) == 2)
   Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("low_ammo", false, true);
  return true;
 }

 private void EmitBlob(Side side, Transform muzzle, Transform cameraTransform, Vector3 aimPoint, Vector3 inherited, float head)
 {
  if (!muzzle) return;
  Vector3 origin = muzzle.position;
  // The spread offset is built in camera space and turned into world space below, so it is spread
  // around the aim direction.
  Vector3 spray = (Vector3)(Random.insideUnitCircle * (flameSpread * SpreadScale)) + DoubleBarrelStray();
  Vector3 direction = (aimPoint - origin).normalized + cameraTransform.TransformDirection(spray);
  Vector3 velocity = direction.normalized * flameSpeed + inherited;
  FlameBlob blob = _freeBlobs.Count > 0 ? _freeBlobs.Pop() : new FlameBlob();
  blob.Burned.Clear();
  blob.Age = 0f;
  blob.Velocity = velocity;
  // The blob starts at the camera and is first swept to the muzzle. A wall between the two puts it
  // out, and targets on that path are burned.
  blob.Position = cameraTransform.position;
  // A blob that fails the sweep or its head step goes straight back to the pool. Recoil below
  // still applies for every emitted blob.
  if (MoveBlob(blob, origin, out _) && (head <= 0f || StepBlob(blob, head))) _blobs.Add(blob);
  else _freeBlobs.Push(blob);

  //пушка дёргается с каждым комком, пока льётся огонь это копится как отдача
  side.TargetPosition += new Vector3(0f, flameLiftUp, -flameKickBack);
  side.TargetRotation += new Vector3(Random.Range(-flameJitter, flameJitter) - flameKickUp,
   Random.Range(-flameJitter, flameJitter),
   Random.Range(-flameJitter, flameJitter));
  CountShot(side);
 }

 private void SimulateBlobs(float deltaTime)
 {
  if (deltaTime <= 0f) return;
  // Walks backwards and removes by swapping in the last element, so removal is constant-time and
  // no blob is skipped.
  for (int i = _blobs.Count - 1; i >= 0; i--)
  {
   FlameBlob blob = _blobs[i];
   if (StepBlob(blob, deltaTime)) continue;
   int last = _blobs.Count - 1;
   _blobs[i] = _blobs[last];
   _blobs.RemoveAt(last);
   _freeBlobs.Push(blob);
  }
 }

 private bool StepBlob(FlameBlob blob, float deltaTime)
 {
  //струя держит заданную дальность, а после неё дожигает недолгий огонь, который клонится к земле и жжёт по пути
  bool falling = blob.Age >= flameLifetime;
  // Past its lifetime the blob bends down: with lifetime 0.75 and blend 0.25, at age 0.875 blend
  // is 0.5 and gravity is 5 + 20 × 0.5 = 15.
  float blend = falling ? Mathf.Clamp01((blob.Age - flameLifetime) / Mathf.Max(0.01f, flameFallBlend)) : 0f;
  float gravity = flameGravity + flameFallGravity * blend;
  blob.Velocity += Vector3.down * (gravity * deltaTime);
  // Drag scales velocity per step and is clamped at zero: at 1.2 and a 0.016 s step velocity keeps
  // 98.08%, and a step of 1/1.2 s or longer stops it.
  blob.Velocity *= Mathf.Max(0f, 1f - flameDrag * deltaTime);
  blob.Age += deltaTime;
  if (!MoveBlob(blob, blob.Position + blob.Velocity * deltaTime, out _)) return false;
  // Only falling blobs leave a fuel trail; blobs still inside their range leave none.
  if (falling && _spots) _spots.EmitFuelTrail(blob.Position, blob.Velocity, deltaTime);
  // A blob that hits nothing is dropped after lifetime plus max fall time, 0.75 + 3 = 3.75 s with
  // the defaults.
  return blob.Age < flameLifetime + flameMaxFallTime;
 }

 //шаг одного комка, шар уходит в стену только до её сферкаста, враги перед ней горят, за ней уцелеют
 //true = дошёл в конец, false = потух о стену, в wallNormal нормаль этой стены
 private bool MoveBlob(FlameBlob blob, Vector3 end, out Vector3 wallNormal)
 {
  wallNormal = Vector3.zero;
  Vector3 start = blob.Position;
  Vector3 delta = end - start;
  float length = delta.magnitude;
  if (length < 0.0001f) return true;
  Vector3 direction = delta / length;
  float reach = length;
  // Walls use the thin wall radius and targets use the wide flame radius, so the flame can reach
  // bodies beside a narrow gap without passing through the wall.
  bool hitWall = Physics.SphereCast(start, flameWallRadius, direction, out RaycastHit wallHit, length,
   (int)flameWallMask, QueryTriggerInteraction.Ignore);
  if (hitWall) reach = wallHit.distance;

  //кольцо комка раздувается от сопла к концу дальности, и встречу ищут по всему этому ходу, иначе у сопла
  //узкий шар пропускал противников левее и правее, куда огонь уже долетел
  float radius = FlameRadiusAt(flameRadius, blob.Age / flameLifetime);
  // The target cast stops at the wall distance, so bodies beyond the wall are not burned.
  int count = Physics.SphereCastNonAlloc(start, radius, direction, _hits, reach, (int)flameTargetMask,
   QueryTriggerInteraction.Ignore);
  for (int i = 0; i < count; i++)
  {
   RaycastHit target = _hits[i];
   //если между ходом комка и телом стоит стена, комок до тела не дошёл
   //точка попадания берётся на самом теле, иначе из кольца шара она уходит далеко от него
   Vector3 from = target.distance > 0f ? target.point : start;
   Vector3 to = target.distance > 0f ? target.point : SurfacePoint(target.collider, start);
   // The check starts at the sphere centre where the hit happened and ends at the hit point, so a
   // wall between the blob's path and the body blocks the burn.
   if (Physics.Linecast(start + direction * target.distance, to, (int)flameWallMask, QueryTriggerInteraction.Ignore)) continue;
   Burn(blob, target.collider, from, direction);
  }
  if (!hitWall)
  {
   blob.Position = end;
   return true;
  }
  blob.Position = start + direction * reach;
  wallNormal = wallHit.normal;
  // The wall collider is burned too, so props with health or status effects take damage from the
  // blob that stops on them.
  Burn(blob, wallHit.collider, wallHit.point, direction);
  LeaveSpot(wallHit, start, direction);
  return false;
 }

 //кольцо комка раздувается с возрастом быстрее линейного
 public static float FlameRadiusAt(Vector2 radius, float age01)
 {
  // The square root makes the radius grow fast near the muzzle: at age01 0.25 the radius is
  // lerp(0.2, 1.4, 0.5) = 0.8. Past the range it stays at the end radius.
  return Mathf.Lerp(radius.x, radius.y, Mathf.Sqrt(Mathf.Clamp01(age01)));
 }

 private void LeaveSpot(RaycastHit wall, Vector3 start, Vector3 direction)
 {
  if (!_spots) return;
  // A sphere cast that starts inside the wall reports distance 0, so the spot is placed at the
  // blob's start, facing back along its path.
  if (wall.distance > 0f) _spots.Leave(wall.collider, wall.point, wall.normal);
  else _spots.Leave(wall.collider, start, -direction);
 }

 //огонь копит урон и бьёт тиком, иначе комков десятки в секунду друг за другом
 private void Burn(FlameBlob blob, Collider collider, Vector3 point, Vector3 direction)
 {
  if (!collider) return;
  FlameTarget target = FindTarget(collider);
  // Health is preferred over effects as the key in Burned, so a body with both counts once per
  // blob.
  Component thing = target.Health ? (Component)target.Health : target.Effects;
  if (!thing || blob.Burned.Contains(thing)) return;

  blob.Burned.Add(thing);
  // The status effect is refreshed before the dead check, so corpses with a status manager keep
  // burning visually while taking no damage.
  if (target.Effects && flameStatusEffect) target.Effects.AddOrRefreshStatusEffect(flameStatusEffect);
  if (!target.Health || target.Health.IsDead) return;

  PendingBurn burn = AddBurn(target.Health, collider, point, direction);
  //дым от врага показывает, что огонь по нему попадает
  if (target.Health is PPRHD_AI_Health) HitSmoke(burn, collider, point, direction);
 }

 //дым от одной цели идёт не чаще flameHitSmokeRate клубов в секунду
 private void HitSmoke(PendingBurn burn, Collider collider, Vector3 point, Vector3 direction)
 {
  if (!_stream || flameHitSmokeRate <= 0f) return;
  float time = Time.time;
  if (time < burn.NextSmokeTime) return;
  float period = 1f / flameHitSmokeRate;
  // Smoke that is at most one period late keeps its schedule, to hold a steady rate. Further
  // behind, including the first hit where NextSmokeTime is negative infinity, the schedule
  // restarts from now.
  float previous = time - burn.NextSmokeTime < period ? burn.NextSmokeTime : time;
  burn.NextSmokeTime = previous + period;
  _stream.EmitHitSmoke(SurfacePoint(collider, point), direction);
 }

 //ClosestPoint не работает с невыпуклой сеткой, для неё остаётся сама точка
 private static Vector3 SurfacePoint(Collider collider, Vector3 point)
 {
  // For a non-convex mesh the given point is returned unchanged.
  if (collider is MeshCollider mesh && !mesh.convex) return point;
  return collider.ClosestPoint(point);
 }

 //компоненты тела считаются один раз, иначе каждый комок струи на той же фигуре ищет их заново
 private FlameTarget FindTarget(Collider collider)
 {
  if (_targets.TryGetValue(collider, out FlameTarget target)) return target;
  // Misses are cached too, so colliders without health or effects are not searched again.
  if (_targets.Count >= MaxCachedTargets) _targets.Clear();
  target.Health = collider.GetComponentInParent<PPRHD_Health_Base>();
  target.Effects = collider.GetComponentInParent<MELDEVO_StatusEffectManager>();
  _targets[collider] = target;
  return target;
 }

 private PendingBurn AddBurn(PPRHD_Health_Base health, Collider collider, Vector3 point, Vector3 direction)
 {
  if (!_burns.TryGetValue(health, out PendingBurn burn))
  {
   burn = _freeBurns.Count > 0 ? _freeBurns.Pop() : new PendingBurn();
   burn.Amount = 0f;
   // Negative infinity lets the first tick for a new target fire at once.
   burn.LastApplyTime = float.NegativeInfinity;
   burn.NextSmokeTime = float.NegativeInfinity;
   _burns.Add(health, burn);
  }
  // Damage adds up per blob, and the point, direction and collider are overwritten, so the tick
  // uses the latest hit: 20 blobs per second at 3 each gives about 15 damage per 0.25 s tick per
  // gun.
  burn.Amount += flameDamagePerBlob;
  burn.Point = point;
  burn.Direction = direction;
  burn.Collider = collider;
  return burn;
 }

 private void ApplyBurns()
 {
  if (_burns.Count == 0) return;
  float time = Time.time;
  _finishedBurns.Clear();
  foreach (KeyValuePair<PPRHD_Health_Base, PendingBurn> pair in _burns)
  {
   PPRHD_Health_Base health = pair.Key;
   PendingBurn burn = pair.Value;
   if (!health || health.IsDead)
   {
    // Entries are gathered and removed after the loop, since the dictionary cannot change while it
    // is being enumerated.
    _finishedBurns.Add(health);
    continue;
   }
   if (time - burn.LastApplyTime < flameDamageTick) continue;
   // A tick that finds nothing new means the stream has left the target, so its entry goes back to
   // the pool and a later hit starts fresh.
   if (burn.Amount <= 0f)
   {
    _finishedBurns.Add(health);
    continue;
   }
   burn.LastApplyTime = time;
   float amount = burn.Amount;
   burn.Amount = 0f;
   DealFlameDamage(health, burn, amount);
  }
  foreach (PPRHD_Health_Base health in _finishedBurns)
  {
   _freeBurns.Push(_burns[health]);
   _burns.Remove(health);
  }
 }

 private void DealFlameDamage(PPRHD_Health_Base health, PendingBurn burn, float amount)
 {
  // Multipliers apply in order: ×4 when the profile's current character is Hp1, then the overworld
  // multiplier when active, then the player buff multiplier.
  if (_flameProfile != null && _flameProfile.CurrentCharacter == CharacterType.Hp1) amount *= 4f;
  if (PPRHD_Game.OverworlderHealDamageActive) amount *= PPRHD_Game.OverworlderDamageMp;
  amount *= PlayerBuffs.DamageMultiplier;
  if (!health.Immortal)
  {
   // The kill shake uses the damage after all multipliers and only predicts the kill; the health
   // component's own Damage decides what happens.
   if (health.HealthAmount - amount <= 0f)
    Singleton<PPRHD_player_feedback>.Instance.ShakeSmall(health.transform.position);
   Singleton<PPRHD_player_feedback>.Instance.show_hitmarker();
  }
  PPRHD_Damage damage = new PPRHD_Damage
  {
   DamageAmount = amount,
   HitPosition = burn.Point,
   HitDirection = burn.Direction,
   HitForce = 0f,
   Attacker = Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject,
   DamageType = PPRHD_damage_type.Fire,
   HitCollider = burn.Collider,
   UsedWeapon = this
  };
  health.Damage(damage);
  if (!string.IsNullOrEmpty(flameHitSound)) GameSounds.Instance.PlayOneShot(flameHitSound, burn.Point, false);
  if (health is PPRHD_AI_Health) OnPlayerHitAI?.Dispatch();
 }
}
