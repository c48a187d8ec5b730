using UnityEngine;
using System.Collections.Generic;
using Characters;

public class PPRHD_ThirdPersonModel : MonoBehaviour{
public const string ArmatureName="TP_Armature";
const float SmallRigMinScale=10f;
// A hand prop below this scale is treated as hidden.
const float NativeShownScale=0.5f;
const string MuzzleName="Muzzle";
const string ShellName="ShellPoint";
public const string ChargeName="ChargeIndicator";

public const string VelocityParameter="velocity";
public const string GroundedParameter="grounded";
public const string TimeScaleParameter="TimeScale";
public const string KickParameter="Kick";
public const string PainParameter="Pain";
public const string SlidingParameter="sliding";
public const string AirborneParameter="airborne";
public const string FallingParameter="falling";
public const string JumpParameter="Jump";
public const string LandParameter="Land";
public const string WalkState="Walk";
public const string SlideState="Slide";
public const string JumpState="Jump";
public const string FallState="Fall";
public const string LandState="Land";

static readonly int VelocityId=Animator.StringToHash(VelocityParameter);
static readonly int GroundedId=Animator.StringToHash(GroundedParameter);
static readonly int TimeScaleId=Animator.StringToHash(TimeScaleParameter);
static readonly int KickId=Animator.StringToHash(KickParameter);
static readonly int PainId=Animator.StringToHash(PainParameter);
static readonly int WalkStateId=Animator.StringToHash(WalkState);
static readonly int SlidingId=Animator.StringToHash(SlidingParameter);
static readonly int SlideStateId=Animator.StringToHash(SlideState);
static readonly int AirborneId=Animator.StringToHash(AirborneParameter);
static readonly int FallingId=Animator.StringToHash(FallingParameter);
static readonly int JumpId=Animator.StringToHash(JumpParameter);
static readonly int LandId=Animator.StringToHash(LandParameter);
static readonly int JumpStateId=Animator.StringToHash(JumpState);
static readonly int FallStateId=Animator.StringToHash(FallState);
static readonly int LandStateId=Animator.StringToHash(LandState);

static readonly Dictionary<Mesh,Vector3[]> OutlinePoints=new();
static readonly List<Vector3> VertexBuffer=new();

/// One slot per shot action.
static readonly int ShotTakes=System.Enum.GetValues(typeof(PPRHD_ThirdPersonAction)).Length;

public CharacterType Type{get;private set;}
public bool HasModel=>_animator!=null;

PPRHD_ThirdPersonConfig _config;

Transform _lean;
Transform _squash;
Animator _animator;
Transform _armature;
bool _smallRig;

Renderer[] _renderers;
global::UnityEngine.Rendering.ShadowCastingMode[] _shadowModes;
bool _shadowOnly;

bool _hasPose;
PPRHD_ThirdPersonPose _pose;
bool _twoHanded;
bool _hasSlide;
bool _hasJump;
bool _hasFall;
bool _hasLand;

readonly List<HandSlot> _hands=new();
readonly List<Transform> _variantBones=new();

PPRHD_ThirdPersonConfig.PoseSet _aimSet;
readonly List<Transform> _idleParts=new();
readonly List<Transform> _calmParts=new();
float _holdScale=1f;
Transform _aimHand;
Transform _head;
bool _hasCalm;
readonly List<Vector3> _gunCorners=new();
readonly List<Vector3> _gunPoints=new();
readonly List<Transform> _gunPointBones=new();
static Vector3[] _outlineDirections;
const int OutlineDirectionCount=256;
int _floorMask;
const float FloorProbeUp=0.1f;
const float FloorProbeFeet=0.5f;
const float FloorProbeDepth=1f;
const float FloorMinNormalY=0.5f;
bool _mirrorFloorFound;
Vector3 _mirrorFloorPoint;
Vector3 _mirrorFloorNormal;
readonly List<Vector3> _floorCorners=new();
float _holdTime;
float _calmTime;
float _calmWeight;
bool _calm;
Vector3 _aimTarget;
Vector3 _aimRay=Vector3.forward;
bool _aiming;
float _aimWeight;
Spring _recoilPitch;
Spring _recoilBack;
PPRHD_ThirdPersonConfig.PoseRecoil _recoil;
Transform _supportHand;
bool _hasSupportCalm;
readonly List<Transform> _supportIdleParts=new();
readonly List<Transform> _supportCalmParts=new();
bool _supportHeld;
Vector3 _supportPosition;
Quaternion _supportRotation;

// Positive turns twirl the gun in the hand.
float _spinTurns;
float _mirrorSpinTurns;
Vector3 _spinAxis;
bool _hasSpinAxis;

bool _headTurned;
Quaternion _headBase;
Quaternion _headAimed;

// Shot clips of the drawn weapon, decoded into bone motions.
PPRHD_weapon_type _weapon;
bool _hasWeapon;
readonly PPRHD_ThirdPersonConfig.ShotClip[] _shotClips=new PPRHD_ThirdPersonConfig.ShotClip[ShotTakes];
readonly bool[] _shotSupportReady=new bool[ShotTakes];
readonly Vector3[] _shotSupportPosition=new Vector3[ShotTakes];
readonly Quaternion[] _shotSupportRotation=new Quaternion[ShotTakes];
readonly List<ShotBoneSlot> _shotBones=new();
ShotBoneSlot _shotGunHand;
ShotBoneSlot _shotSupport;
ShotRun _handShot;
ShotRun _mirrorShot;
ShotRun _bodyShot;
float _shotDeltaTime;

// A full-body clip plays as an animator state; a call counts as playing
// for two ticks, until the animator has entered the state.
readonly int[] _fullBodyStates=new int[ShotTakes];
int _fullBodyCallTake=-1;
int _fullBodyCallTicks;
const int FullBodyCallTicks=2;
// Below this amount of the take's weight, its parts are left alone.
const float ShotPartWeight=0.5f;

// EmptyHands stands when no weapon is drawn.
bool _emptyHanded;
readonly List<EmptyHandSlot> _emptyHands=new();
float _emptyTime;

// Akimbo dual wield: a mirrored copy of the aimed hand's props, posed
// from the aimed hand every frame. The other hand is hidden meanwhile.
bool _akimbo;
Transform _mirror;
Transform _mirrorHand;
readonly List<Transform> _mirrorSources=new();
readonly List<Transform> _mirrorCopies=new();
Transform _otherHand;
Renderer[] _mirrorRenderers;
global::UnityEngine.Rendering.ShadowCastingMode[] _mirrorShadowModes;
Spring _mirrorRecoilPitch;
Spring _mirrorRecoilBack;

Vector3 _viewer;
bool _hasViewer;
const float ViewerSideBlend=0.5f;

float _yaw;
Vector3 _leanAngles;
Vector3 _leanVelocity;
float _squashY=1f;
float _squashVelocity;

// A slide only turns the body once it is this fast.
const float SlideFaceMinSpeed=1f;
// The strafe turn grows between these speeds.
const float StrafeStartSpeed=0.5f;
const float StrafeFullSpeed=2f;

// The body bone, and its axes nearest the model's up and forward.
Transform _body;
Transform _bodyMiddle;
int _layer;
Vector3 _bodyUp=Vector3.up;
int _bodyUpIndex=1;
Vector3 _bodyForward=Vector3.forward;

// Heal syringe.
SyringeStage _syringeStage;
float _syringeTime;
float _syringeDistance;
float _syringeSize;
float _syringeOutDistance;
float _syringeOutSize;
Spring _syringeStab;
Transform _syringe;
MeshRenderer _syringeRenderer;

// Strafe walking turns the body toward the travel, while both hands
// keep where they were.
readonly Transform[] _keptHands=new Transform[2];
readonly Vector3[] _keptPositions=new Vector3[2];
readonly Quaternion[] _keptRotations=new Quaternion[2];
readonly Vector3[] _handBasePositions=new Vector3[2];
readonly Quaternion[] _handBaseRotations=new Quaternion[2];
readonly Vector3[] _handTurnedPositions=new Vector3[2];
readonly Quaternion[] _handTurnedRotations=new Quaternion[2];
Quaternion _bodyBase;
Quaternion _bodyTurned;
bool _strafeTurned;
float _strafeTurn;
float _strafeTurnVelocity;

// Flip spins the model head over heels about the body's midpoint.
bool _flipping;
float _flipProgress;
Vector3 _flipBodyUp=Vector3.up;
int _flipUpIndex=1;
Vector3 _flipBodyAxis=Vector3.right;
const float FlipDiagonalBand=15f;
bool _flipLeftGround;

// A lying body's aim weight falls from 65 degrees to zero at 90 degrees.
const float LyingAimStart=65f;
const float LyingAimEnd=90f;

// JumpRiseTime is the stretch from the jump for the rise; Land plays when
// it reaches the ground, or after long enough off it.
const float JumpRiseTime=0.1f;
const float JumpGroundTimeout=0.5f;
// Below this speed a landing plays the Land clip.
const float LandWalkSpeed=1f;
const float MinLandScale=0.2f;
bool _airborne;
bool _airLeftGround;
float _jumpTime=float.PositiveInfinity;
float _offGroundTime;
float _airPeak;

// Squash and stretch springs for landing and kicks.
Spring _landSquash;
Spring _kickStretch;

Spring _bodyRecoilPitch;
Spring _bodyRecoilTwist;

/// A model empty but for its pivots.
public static PPRHD_ThirdPersonModel Create(string name,PPRHD_ThirdPersonConfig config){
var model=new GameObject(name).AddComponent<PPRHD_ThirdPersonModel>();
model._config=config;
model._lean=new GameObject("Lean").transform;
model._lean.SetParent(model.transform,false);
model._squash=new GameObject("Squash").transform;
model._squash.SetParent(model._lean,false);
model._bodyMiddle=new GameObject("BodyMiddle").transform;
model._bodyMiddle.SetParent(model.transform,false);
model._bodyMiddle.localScale=Vector3.one*config.ModelScale;
return model;
}

/// A rig from the character's Preview prefab: its Animator drives the model.
public bool Build(CharacterType type,CharacterConfig characterConfig,int layer){
Clear();
Type=type;
var preview=characterConfig?.Preview;
if(preview==null)return false;

// The rig is moved under the squash pivot before the instance is destroyed, so it survives.
var instance=Object.Instantiate(preview);
var animator=FindCharacterAnimator(instance);
if(animator==null){
Object.Destroy(instance);
return false;
}

var rig=animator.transform;
rig.SetParent(_squash,false);
rig.localPosition=Vector3.zero;
rig.localRotation=Quaternion.identity;
rig.localScale=Vector3.one;
Object.Destroy(instance);

var armature=FindArmature(rig);
// An armature scaled above 10 marks a small rig, where hold offsets are multiplied by 0.01.
_smallRig=armature!=null&&armature.localScale.x>SmallRigMinScale;
_armature=armature;
if(armature!=null){
AddHandVariants(rig,armature,preview);
armature.name=ArmatureName;
FindEmptyHands(armature);
_body=FindChild(armature,"body");
if(_body!=null){
// The body bone's axes nearest the squash pivot's up and forward. Forward skips the up axis, so
// the two never coincide.
var toSquash=Quaternion.Inverse(_body.rotation)*_squash.rotation;
_bodyUp=NearestAxis(toSquash*Vector3.up,-1,out _bodyUpIndex);
int sideUpIndex;
_bodyForward=NearestAxis(toSquash*Vector3.forward,_bodyUpIndex,out sideUpIndex);
}
_keptHands[0]=FindChild(armature,"hand.R");
_keptHands[1]=FindChild(armature,"hand.L");
}
_animator=animator;
// Position comes from Tick's feet point, not root motion. AlwaysAnimate keeps the bones posed even
// when the renderers aren't seen.
_animator.applyRootMotion=false;
_animator.cullingMode=AnimatorCullingMode.AlwaysAnimate;
_animator.updateMode=AnimatorUpdateMode.Normal;
_animator.fireEvents=false;

SetLayer(rig,layer);
_layer=layer;
if(_syringe!=null)_syringe.gameObject.layer=layer;

// The original shadow modes are kept so SetShadowOnly can restore them.
_renderers=rig.GetComponentsInChildren<Renderer>(true);
_shadowModes=new global::UnityEngine.Rendering.ShadowCastingMode[_renderers.Length];
for(var i=0;i<_renderers.Length;i++)_shadowModes[i]=_renderers[i].shadowCastingMode;

_shadowOnly=false;
_hasPose=false;
return true;
}

/// The last active animator in the preview.
public static Animator FindCharacterAnimator(GameObject preview){
Animator result=null;
foreach(var animator in preview.GetComponentsInChildren<Animator>(true)){
// Only the object's own active flag is checked, and the last such animator wins.
if(animator.gameObject.activeSelf)result=animator;
}
return result;
}

/// Drop the rig.
public void Clear(){
if(_animator!=null)Object.Destroy(_animator.gameObject);
_animator=null;
_armature=null;
_renderers=null;
// A destroyed hand's variants died with it.
_hands.Clear();
_variantBones.Clear();
_emptyHands.Clear();
_body=null;
_keptHands[0]=_keptHands[1]=null;
// The strafe turn sits on bones, so it ends with the rig it turned.
_strafeTurned=false;
// The aim and both hands hang on the rig: the pose goes with it.
SetAimPose(null);
_recoil=null;
_bodyRecoilPitch=default;
_bodyRecoilTwist=default;
_hasPose=false;
_hasSlide=_hasJump=_hasFall=_hasLand=false;
_twoHanded=false;
Type=CharacterType.None;
}

// Pose ===============================================

/// Hold one of the model poses, swapping in its controller.
public void SetPose(PPRHD_ThirdPersonPose pose){
// A repeated pose does nothing, so the controller isn't rebound each call.
if(_animator==null||(_hasPose&&_pose==pose))return;
_hasPose=true;
_pose=pose;
_twoHanded=_config.GetPoseSet(pose)?.SupportHand??false;
_recoil=_config.GetRecoil(pose);
var controller=_config.GetController(pose,_smallRig);
if(controller==null){
_hasSlide=_hasJump=_hasFall=_hasLand=false;
SetAimPose(null);
return;
}
_animator.runtimeAnimatorController=controller;
ResetHandVariants();
// Rebind after the controller swap so the animator binds to the rig under the new controller.
_animator.Rebind();
_hasSlide=_animator.HasState(0,SlideStateId);
_hasJump=_animator.HasState(0,JumpStateId);
_hasFall=_animator.HasState(0,FallStateId);
_hasLand=_animator.HasState(0,LandStateId);
SetAimPose(_config.GetPoseSet(pose));
}

// Aim ================================================

/// Steer the aimed hand. target is the crosshair's point; ray is the shot bearing.
public void SetAim(Vector3 target,Vector3 ray,bool aiming,bool calm){
_aimTarget=target;
// A near-zero ray, under 0.01 long, falls back to the model's forward.
_aimRay=ray.sqrMagnitude>0.0001f?ray.normalized:transform.forward;
_aiming=aiming;
// Calm is only held while not aiming.
_calm=calm&&!aiming;
}

/// Aim a mirrored copy of the hand as well: dual wield.
public void SetAkimbo(bool akimbo){_akimbo=akimbo;}

/// Rebuild the shot clips when the drawn weapon changes.
public void SetWeapon(PPRHD_weapon_type weapon){
if(_hasWeapon&&_weapon==weapon)return;
_hasWeapon=true;
_weapon=weapon;
BuildShot();
}

/// Play a shot action: a full-body animator state or a clip over the bones.
public void PlayAction(PPRHD_ThirdPersonAction action,bool otherHand=false,bool volley=false,float speed=1f){
// The action's integer value indexes every per-take array, so action values must run from 0 to one
// less than their count.
var take=(int)action;
// A full-body clip owns the layers entirely, so it plays as a state.
if(_fullBodyStates[take]!=0){
SetTrigger(_fullBodyStates[take]);
// The count restarts so IsActionPlaying reports true through the next two ticks, before the
// animator has entered the state.
_fullBodyCallTicks=0;
_fullBodyCallTake=take;
return;
}
if(_shotClips[take]==null)return;
speed=Mathf.Max(0.01f,speed);
// An other-hand shot that isn't a volley plays on the mirror and mirrors the body run. A volley
// plays on both hands. The body run always plays.
var mirrored=!volley&&otherHand&&_mirror!=null;
if(!mirrored)StartShot(ref _handShot,take,speed,false,false);
if(mirrored||(volley&&_mirror!=null))StartShot(ref _mirrorShot,take,speed,false,false);
StartShot(ref _bodyShot,take,speed,mirrored,false);
}

/// Loop an action's clip while held; letting go lets it run to its end.
public void HoldAction(PPRHD_ThirdPersonAction action,bool held,float speed=1f){
var take=(int)action;
var holding=_bodyShot.Active&&_bodyShot.Take==take&&_bodyShot.Hold;
// Only a change in the held state acts, so calling this every frame with the same value doesn't
// restart the loop.
if(held==holding||_shotClips[take]==null)return;
if(held){
speed=Mathf.Max(0.01f,speed);
StartShot(ref _handShot,take,speed,false,true);
StartShot(ref _bodyShot,take,speed,false,true);
}else{
// Clearing Hold lets the looped time run past the clip's length and fade out.
if(_handShot.Take==take)_handShot.Hold=false;
_bodyShot.Hold=false;
}
}

/// Check whether a shot clip is still playing.
public bool IsActionPlaying(PPRHD_ThirdPersonAction action){
var take=(int)action;
// A full-body take counts as playing while the call is fresh or while layer 0 is in, or heading
// into, its state.
if(_fullBodyStates[take]!=0)return (_fullBodyCallTake==take&&_fullBodyCallTicks<=FullBodyCallTicks)||(CanAnimate&&StateId()==_fullBodyStates[take]);
return (_handShot.Active&&_handShot.Take==take)||(_bodyShot.Active&&_bodyShot.Take==take);
}

/// Check if the model has a clip for an action.
public bool HasAction(PPRHD_ThirdPersonAction action){
var take=(int)action;
return _shotClips[take]!=null||_fullBodyStates[take]!=0;
}

/// Check whether a full body clip is still in its layer's state.
bool FullBodyPlaying(){
if(!CanAnimate)return false;
var state=StateId();
for(var i=0;i<_fullBodyStates.Length;i++){
if(_fullBodyStates[i]!=0&&_fullBodyStates[i]==state)return true;
}
return false;
}

/// The time shot clips and recoil step by this frame.
public void SetShotDeltaTime(float dt){_shotDeltaTime=Mathf.Max(0f,dt);}

/// Start a shot, blending in from wherever a run already is.
static void StartShot(ref ShotRun run,int take,float speed,bool mirrored,bool hold){
run.FadeTake=run.Take;
run.FadeTime=run.Time;
run.FadeSpeed=run.Speed;
run.FadeMirrored=run.Mirrored;
// Fade starts at 1 only if a run was already active. A fresh start has nothing to cross-fade from.
run.Fade=run.Active?1f:0f;
run.Active=true;
run.Take=take;
run.Hold=hold;
run.Time=0f;
run.Speed=speed;
run.Mirrored=mirrored;
}

/// Twirl turns of the gun in each hand.
public void SetSpin(float turns,float mirrorTurns){
_spinTurns=turns;
_mirrorSpinTurns=mirrorTurns;
if(turns==0f&&mirrorTurns==0f)_hasSpinAxis=false;
}

public Transform BodyMiddle=>_bodyMiddle;

/// Where the camera is, for the akimbo hand offset and the syringe facing.
public void SetViewer(Vector3 cameraPosition){_viewer=cameraPosition;_hasViewer=true;}

/// Layers the drawn gun is kept above.
public void SetFloorMask(int mask){_floorMask=mask;}

/// Hold the empty-hand poses while no weapon is drawn.
public void SetEmptyHanded(bool emptyHanded){
if(_emptyHanded==emptyHanded)return;
_emptyHanded=emptyHanded;
_emptyTime=0f;
// Leaving empty hands hides every prop until the aimed holds scale them in.
if(!emptyHanded)ResetHandVariants();
}

/// Recoil of one shot from the drawn weapon.
public void PlayShotRecoil(bool otherHand){
var mirrored=otherHand&&_mirror!=null;
var side=_aimSet==null?0f:(mirrored?-GunSide:GunSide);
KickBody(side);
KickHand(mirrored);
}

/// Recoil from a volley: both guns at once.
public void PlayVolleyRecoil(){
KickBody(0f);
KickHand(false);
if(_mirror!=null)KickHand(true);
}

void KickHand(bool mirrored){
if(_aimSet==null)return;
var omega=RecoilOmega;
var damping=RecoilDamping;
var pitch=RecoilPitchRange.RandomValue;
var back=RecoilBackRange.RandomValue;
if(mirrored){
_mirrorRecoilPitch.Kick(pitch,omega,damping);
_mirrorRecoilBack.Kick(back,omega,damping);
}else{
_recoilPitch.Kick(pitch,omega,damping);
_recoilBack.Kick(back,omega,damping);
}
}

void KickBody(float side){
var omega=BodyRecoilOmega;
var damping=_config.BodyRecoilDamping;
_bodyRecoilPitch.Kick(BodyRecoilPitch,omega,damping);
if(side!=0f)_bodyRecoilTwist.Kick(side*BodyRecoilTwist,omega,damping);
}

Vector3 BodyRecoilAngles(){
// Stacked kicks are bounded by the same stack limit as the hand's.
var limit=Mathf.Max(1f,_config.RecoilMaxStack);
var pitch=Mathf.Abs(BodyRecoilPitch)*limit;
var twist=Mathf.Abs(BodyRecoilTwist)*limit;
var up=Mathf.Clamp(_bodyRecoilPitch.Value,-pitch,pitch);
var side=Mathf.Clamp(_bodyRecoilTwist.Value,-twist,twist);
return new Vector3(-up,side,0f);
}

/// Play the close-quarters strike.
public void PlayKick(){
SetTrigger(KickId);
if(_config.KickStretch>0f)_kickStretch.Kick(_config.KickStretch,KickStretchOmega,_config.KickStretchDamping);
}

public void PlayPain(){SetTrigger(PainId);}

/// Play the jump.
public void PlayJump(){
if(!_airborne)_airLeftGround=false;
_airPeak=transform.position.y;
_airborne=true;
_jumpTime=0f;
if(_hasJump)SetTrigger(JumpId);
}

/// Turn straight around to a yaw, without letting the lean wind up across it.
public void SnapYaw(float yaw){
_yaw=yaw;
transform.rotation=Quaternion.Euler(0f,_yaw,0f);
_leanAngles=Vector3.zero;
_leanVelocity=Vector3.zero;
_strafeTurn=0f;
_strafeTurnVelocity=0f;
_flipping=false;
_bodyRecoilPitch=default;
_bodyRecoilTwist=default;
}

/// Flip head over heels along the travel, or forward when nearly still.
public void PlayFlip(Vector3 velocity){
if(_flipping)return;
var local=Quaternion.Inverse(transform.rotation)*new Vector3(velocity.x,0,velocity.z);
var side=local.magnitude>_config.FlipMinSpeed?FlipSide(local):Vector3.forward;
// Forward travel gives the model's right axis, so the body rolls forward over it.
var axis=Vector3.Cross(Vector3.up,side).normalized;
_flipBodyAxis=axis;
if(_body!=null){
var toModel=Quaternion.Inverse(_body.rotation)*_squash.rotation;
_flipBodyUp=NearestAxis(toModel*Vector3.up,-1,out _flipUpIndex);
Vector3 modelRight;
int modelRightIndex;
modelRight=NearestAxis(toModel*Vector3.right,_flipUpIndex,out modelRightIndex);
var modelForward=Vector3.Cross(modelRight,_flipBodyUp);
// The flip axis is re-expressed in the body bone's local axes, which FlipFrame turns back into
// squash space.
_flipBodyAxis=modelRight*axis.x+modelForward*axis.z;
}
_flipProgress=0f;
_flipLeftGround=false;
_flipping=true;
}

/// The flat axis the travel runs along; near a diagonal it is picked at random.
static Vector3 FlipSide(Vector3 local){
var x=Mathf.Abs(local.x);
var z=Mathf.Abs(local.z);
var midpoint=Mathf.Atan2(Mathf.Min(x,z),Mathf.Max(x,z))*Mathf.Rad2Deg;
// The angle from the nearer axis runs from 0 to 45 degrees. Above 30 degrees the axis is random:
// travel (1,0.7) is 35 degrees and random, while (1,0.5) is 26.6 degrees and sideways.
var sideways=midpoint>45f-FlipDiagonalBand?Random.value<0.5f:x>z;
return sideways?new Vector3(Mathf.Sign(local.x),0f,0f):new Vector3(0f,0f,Mathf.Sign(local.z));
}

/// Snap a direction to the axis it sits closest to, skipping one axis.
static Vector3 NearestAxis(Vector3 direction,int skip,out int index){
index=-1;
// Ties go to the lower index. A skip of -1 considers all three axes.
for(var i=0;i<3;i++)if(i!=skip&&(index<0||Mathf.Abs(direction[i])>Mathf.Abs(direction[index])))index=i;
var axis=Vector3.zero;
axis[index]=direction[index]<0f?-1f:1f;
return axis;
}

/// Advance the flip and return its angle this frame, 0 when not flipping.
float UpdateFlip(bool grounded,float dt){
if(!_flipping)return 0f;
if(!grounded)_flipLeftGround=true;
// Once the flip has left the ground and touched it again, the remaining progress runs at
// FlipLandTime.
var duration=grounded&&_flipLeftGround?_config.FlipLandTime:_config.FlipTime;
_flipProgress=Mathf.MoveTowards(_flipProgress,1f,dt/Mathf.Max(0.01f,duration));
// A finished flip returns 0 rather than 360. It is the same orientation, and Tick treats 0 as not
// flipping.
if(_flipProgress>=1f){
_flipping=false;
return 0f;
}
return 360f*Smooth(_flipProgress);
}

/// Pivot and axis for the flip this frame.
void FlipFrame(Vector3 squashScale,out Vector3 pivot,out Vector3 axis){
if(_body==null){
pivot=Vector3.up*(_config.FlipPivotHeight*_config.ModelScale);
axis=_flipBodyAxis;
return;
}
var toSquash=Quaternion.Inverse(_squash.rotation)*_body.rotation;
// The pivot height is scaled by the body bone's own scale along its up axis.
var height=_config.FlipPivotHeight*Mathf.Abs(_body.localScale[_flipUpIndex]);
var midpoint=_squash.InverseTransformPoint(_body.position)+toSquash*(_flipBodyUp*height);
// The pivot is scaled by the squash scale because the lean pivot is the squash pivot's parent.
pivot=Vector3.Scale(squashScale,midpoint);
axis=Vector3.Scale(squashScale,toSquash*_flipBodyAxis).normalized;
}

/// How much of the aim the flip shows: none upside-down, all of it upright.
float FlipAimFactor(){
if(!_flipping)return 1f;
var angle=360f*Smooth(_flipProgress);
var upsideDown=Mathf.Min(angle,360f-angle);
// With a FlipAimAngle of 90, the flip at 45 degrees shows half the aim, and at 90 to 270 degrees
// it shows none.
return Smooth(1f-Mathf.Clamp01(upsideDown/Mathf.Max(1f,_config.FlipAimAngle)));
}

/// Fade the aim out as the body lies down.
float LyingAimFactor(){
if(_body==null)return 1f;
var bodyUp=_squash.InverseTransformDirection(_body.up);
var lying=Vector3.Angle(bodyUp,Vector3.up);
// Fully upright up to 65 degrees, half at 77.5, none at 90.
return Smooth(1f-Mathf.InverseLerp(LyingAimStart,LyingAimEnd,lying));
}

// Tick ============================================

/// Drive the rig for a frame. feet is the world point the model stands on.
public void Tick(Vector3 feet,float targetYaw,bool faceTarget,Vector3 velocity,
bool grounded,bool sliding,bool crouching,float dt){
TickBody(feet,targetYaw,faceTarget,velocity,grounded,sliding,crouching,dt);
_bodyMiddle.position=BodyPoint(_config.FlipPivotHeight);
UpdateSyringe(_shotDeltaTime);
}

/// A point along the body's up axis.
Vector3 BodyPoint(float height){
if(_body==null)return _squash.TransformPoint(Vector3.up*height);
var toSquash=Quaternion.Inverse(_squash.rotation)*(_body.rotation*_bodyUp);
return _body.position+_squash.TransformVector(toSquash*(height*Mathf.Abs(_body.localScale[_bodyUpIndex])));
}

/// The body's frame, for the syringe.
Quaternion BodyFrame()=>_body==null?_squash.rotation:_body.rotation*Quaternion.LookRotation(_bodyForward,_bodyUp);

/// Start or retract the heal syringe. Instant is for still previews.
public void SetSyringe(bool on,bool instant){
on&=!_config.HideHealSyringe;
if(on){
// A repeated call while flying in or stuck does nothing, and so does a call when there is no
// syringe mesh.
if(_syringeStage==SyringeStage.In||_syringeStage==SyringeStage.Stuck||_config.SyringeMesh==null)return;
_syringeStage=instant?SyringeStage.Stuck:SyringeStage.In;
_syringeTime=0f;
_syringeStab=default;
}else{
if(_syringeStage==SyringeStage.None)return;
if(instant)HideSyringe();
else if(_syringeStage!=SyringeStage.Out){
// Leave from the current point.
_syringeOutDistance=_syringeDistance;
_syringeOutSize=_syringeSize;
_syringeStage=SyringeStage.Out;
_syringeTime=0f;
}
}
}

// Fly in, hold at the chest with pulsing scale, then fly straight back out.
void UpdateSyringe(float dt){
if(_syringeStage==SyringeStage.None)return;
_syringeTime+=dt;
var distance=0f;
var size=1f;
switch(_syringeStage){
case SyringeStage.In:{
var u=Mathf.Clamp01(_syringeTime/Mathf.Max(0.01f,_config.SyringeFlyTime));
// The distance eases in from SyringeFlyDistance to 0, arriving fastest at the end: at u 0.5, three
// quarters of the distance is left.
distance=_config.SyringeFlyDistance*(1f-u*u);
// The syringe reaches full size at 60% of the flight.
size=Smooth(Mathf.Clamp01(u/SyringeGrowPart));
if(u>=1f){
_syringeStage=SyringeStage.Stuck;
_syringeTime=0f;
_syringeStab.Kick(_config.SyringeStabDepth,SyringeStabOmega,SyringeStabDamping);
if(_config.SyringeFlinch>0f)_landSquash.Kick(_config.SyringeFlinch,LandSquashOmega,_config.LandSquashDamping);
}
break;
}
case SyringeStage.Stuck:{
var p=Mathf.Sin(Mathf.PI*_syringeTime/Mathf.Max(0.01f,_config.SyringePulsePeriod));
// Sine squared over the period gives one swell per SyringePulsePeriod, from size 1 to
// 1+SyringePulse.
size=1f+_config.SyringePulse*p*p;
break;
}
case SyringeStage.Out:{
var u=Mathf.Clamp01(_syringeTime/Mathf.Max(0.01f,_config.SyringeOutTime));
if(u>=1f){
HideSyringe();
return;
}
// Eases out from where it was stopped back to the fly distance.
distance=Mathf.Lerp(_syringeOutDistance,_config.SyringeFlyDistance,1f-(1f-u)*(1f-u));
// The size holds for the first 30% of the exit, then shrinks to zero.
size=_syringeOutSize*(1f-Smooth(Mathf.Clamp01((u-SyringeShrinkStart)/(1f-SyringeShrinkStart))));
break;
}
}
_syringeStab.Step(SyringeStabOmega,SyringeStabDamping,dt);
_syringeDistance=distance;
_syringeSize=size;
// The stab spring's value is taken off the distance, which pushes the syringe in after it lands.
PlaceSyringe(distance-_syringeStab.Value,size);
}

const float SyringeStabFrequency=6f;
const float SyringeStabDamping=0.4f;
const float SyringeGrowPart=0.6f;
const float SyringeShrinkStart=0.3f;
float SyringeStabOmega=>
    2f*Mathf.PI*SyringeStabFrequency;

void PlaceSyringe(float distance,float size){
if(_syringe==null)CreateSyringe();
if(!_syringe.gameObject.activeSelf)_syringe.gameObject.SetActive(true);
var frame=BodyFrame();
var forward=frame*_config.SyringeDirection.normalized;
var center=BodyPoint(_config.SyringeChestHeight)+forward*(distance*_config.ModelScale);
var toward=-forward;
var facing=Vector3.ProjectOnPlane(_hasViewer?_viewer-center:frame*Vector3.back,toward);
// If the viewer lies along the syringe's axis, the body's right is used to set its roll.
if(facing.sqrMagnitude<1e-6f)facing=frame*Vector3.right;
// The up vector is at right angles to both the axis and the viewer direction, so one side of the
// syringe faces the viewer.
_syringe.SetPositionAndRotation(center,Quaternion.LookRotation(toward,Vector3.Cross(toward,facing.normalized)));
_syringe.localScale=Vector3.one*(size*_config.SyringeScale*_config.ModelScale);
}

void CreateSyringe(){
_syringe=new GameObject("HealSyringe").transform;
_syringe.SetParent(transform,false);
_syringe.gameObject.layer=_layer;
_syringe.gameObject.AddComponent<MeshFilter>().sharedMesh=_config.SyringeMesh;
_syringeRenderer=_syringe.gameObject.AddComponent<MeshRenderer>();
_syringeRenderer.sharedMaterials=_config.SyringeMaterials;
ApplySyringeShadows();
}

void HideSyringe(){
_syringeStage=SyringeStage.None;
_syringeStab=default;
if(_syringe!=null)_syringe.gameObject.SetActive(false);
}

void ApplySyringeShadows(){
if(_syringeRenderer!=null)_syringeRenderer.shadowCastingMode=
_shadowOnly?global::UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly:global::UnityEngine.Rendering.ShadowCastingMode.On;
}

void TickBody(Vector3 feet,float targetYaw,bool faceTarget,Vector3 velocity,
bool grounded,bool sliding,bool crouching,float dt){
var flatVelocity=new Vector3(velocity.x,0f,velocity.z);
var speed=flatVelocity.magnitude;

transform.position=feet;

// A slide faces along its travel.
if(sliding){
// A slide only turns toward its travel above 1 m/s, so a nearly stopped slide keeps its heading.
if(speed>SlideFaceMinSpeed)_yaw=Mathf.MoveTowardsAngle(_yaw,Mathf.Atan2(flatVelocity.x,flatVelocity.z)*Mathf.Rad2Deg,_config.TurnSpeed*dt);
}else if(faceTarget){
_yaw=Mathf.MoveTowardsAngle(_yaw,targetYaw,_config.TurnSpeed*dt);
}
transform.rotation=Quaternion.Euler(0f,_yaw,0f);
UpdateAir(feet,grounded,speed,sliding,dt);

// A controller with a Slide state poses the slide itself, so neither the slide lean nor the crouch
// squash is added.
var slideStateLean=sliding&&_hasSlide;
Vector3 targetLean;
if(slideStateLean)targetLean=Vector3.zero;
else if(sliding)targetLean=new Vector3(-_config.SlideLean,0f,0f);
else{
// Lean with the ground speed.
var localVelocity=Quaternion.Inverse(transform.rotation)*flatVelocity;
var leanPerSpeed=_config.MoveLean/Mathf.Max(0.01f,_config.MoveLeanSpeed);
var forward=Mathf.Clamp(localVelocity.z*leanPerSpeed,-_config.MoveLean,_config.MoveLean);
var side=-Mathf.Clamp(localVelocity.x*leanPerSpeed,-_config.MoveLean,_config.MoveLean);
// Without jump or fall clips, the fall speed leans the body too.
if(!grounded&&!_hasJump&&!_hasFall)forward+=Mathf.Clamp(-velocity.y*_config.AirLeanPerSpeed,-_config.MaxAirLean,_config.MaxAirLean);
targetLean=new Vector3(forward,0f,side);
}

// With zero dt the lean, squash and springs hold still, so a paused frame keeps its pose.
if(dt>0f){
_leanAngles=Vector3.SmoothDamp(_leanAngles,targetLean,ref _leanVelocity,_config.LeanSmoothTime,Mathf.Infinity,dt);
var low=(crouching||sliding)&&!slideStateLean;
var targetSquash=low?_config.CrouchScaleY:1f;
_squashY=Mathf.SmoothDamp(_squashY,targetSquash,ref _squashVelocity,_config.LeanSmoothTime,Mathf.Infinity,dt);
_landSquash.Step(LandSquashOmega,_config.LandSquashDamping,dt);
_kickStretch.Step(KickStretchOmega,_config.KickStretchDamping,dt);
}
if(_shotDeltaTime>0f){
// Body recoil steps on the shot clock.
var spring=BodyRecoilOmega;
_bodyRecoilPitch.Step(spring,_config.BodyRecoilDamping,_shotDeltaTime);
_bodyRecoilTwist.Step(spring,_config.BodyRecoilDamping,_shotDeltaTime);
}
// With a land squash of 0.3 and no kick, the factor is 0.7. It is clamped to between 0.2 and 5.
var horizontal=Mathf.Clamp((1f-Mathf.Min(_landSquash.Value,_config.LandSquashMax))*(1f+_kickStretch.Value),MinLandScale,5f);
// The factor scales y and its inverse scales x, with z unchanged: a factor of 0.7 gives y 0.7 and
// x about 1.43. Crouch squash scales y only.
var squashScale=new Vector3(1f/horizontal,_squashY*horizontal,1f)*_config.ModelScale;
_squash.localScale=squashScale;
var leanRotation=Quaternion.Euler(_leanAngles+BodyRecoilAngles());
var flipAngle=UpdateFlip(grounded,dt);
if(flipAngle==0f){
_lean.SetLocalPositionAndRotation(Vector3.zero,leanRotation);
}else{
// Spin about the body's midpoint rather than the feet.
FlipFrame(squashScale,out var about,out var axis);
about=leanRotation*about;
var flipRotation=Quaternion.AngleAxis(flipAngle,leanRotation*axis);
// The position term keeps the pivot point fixed, so the model turns about its midpoint rather than
// the feet.
_lean.SetLocalPositionAndRotation(about-flipRotation*about,flipRotation*leanRotation);
}
if(!CanAnimate)return;
// Airborne or sliding frames feed speed 0 to the animator.
var clipSpeed=!_airborne&&!sliding?speed:0f;
_animator.SetFloat(VelocityId,clipSpeed);
_animator.SetBool(GroundedId,grounded);
if(_hasSlide)_animator.SetBool(SlidingId,sliding);
if(_hasJump||_hasFall||_hasLand){
_animator.SetBool(AirborneId,_airborne);
// Falling needs 0.1 s since the jump, so the start of a jump never reads as a fall.
_animator.SetBool(FallingId,_airborne&&velocity.y<0f&&_jumpTime>JumpRiseTime);
}
// With a walk clip speed of 2, moving at 3 m/s plays the clip at 1.5, within the configured clamp.
_animator.SetFloat(TimeScaleId,Mathf.Clamp(clipSpeed/Mathf.Max(0.01f,_config.WalkClipSpeed),_config.MinWalkTimeScale,_config.MaxWalkTimeScale));
// The count stops at 3, one past the limit IsActionPlaying checks.
if(_fullBodyCallTake>=0&&_fullBodyCallTicks<=FullBodyCallTicks)_fullBodyCallTicks++;
// While a full-body clip plays, the aim and the strafe turn stay off.
if(FullBodyPlaying()){
UndoShotBones();
_headTurned=false;
_strafeTurned=false;
UpdateHandVisibility();
return;
}
// The aim and the empty-hand holds are exclusive. A pose set with an aimed hand wins.
if(_aimSet!=null)UpdateAim(dt);
else if(_emptyHanded)HoldEmptyHands(dt);
// The strafe turn runs after the hands are aimed and keeps them where the aim put them in world
// space.
UpdateStrafeTurn(Quaternion.Inverse(transform.rotation)*flatVelocity,grounded&&!sliding,dt);
RememberShotBones();
UpdateHandVisibility();
}

/// Track takeoff and landing, leaving room for a jump before the land pose.
void UpdateAir(Vector3 feet,bool grounded,float speed,bool sliding,float dt){
if(!_airborne){
_offGroundTime=grounded?0f:_offGroundTime+dt;
// Walking off a ledge counts as airborne only after FallDelay, so small drops don't trigger the
// air states.
if(_offGroundTime<=_config.FallDelay)return;
// Off the ground without a jump: fall anyway.
_airborne=true;
_airLeftGround=true;
_airPeak=feet.y;
// An infinite jump time makes a plain fall count as falling at once.
_jumpTime=Mathf.Infinity;
}
_jumpTime+=dt;
_airPeak=Mathf.Max(_airPeak,feet.y);
if(!grounded)_airLeftGround=true;
// After a jump, the landing needs the feet to have left the ground, or 0.5 s to have passed if
// they never did.
if(grounded&&(_airLeftGround||_jumpTime>JumpGroundTimeout))
Land(_airPeak-feet.y,speed>LandWalkSpeed||sliding);
}

/// Play the land clip, or squash by the drop when moving or without one.
void Land(float drop,bool moving){
_airborne=false;
_offGroundTime=0f;
if(_hasLand&&!moving){
SetTrigger(LandId);
return;
}
// For example, with a minimum height of 1 m and 0.1 per meter, a 3 m drop squashes 0.2, up to
// LandSquashMax.
var squash=Mathf.Clamp((drop-_config.LandSquashMinHeight)*_config.LandSquashPerMeter,0f,_config.LandSquashMax);
if(squash>0f)_landSquash.Kick(squash,LandSquashOmega,_config.LandSquashDamping);
}

float LandSquashOmega=>2f*Mathf.PI*Mathf.Max(0.1f,_config.LandSquashFrequency);
float KickStretchOmega=>2f*Mathf.PI*Mathf.Max(0.1f,_config.KickStretchFrequency);

/// Turn the body bone toward a sideways walk, the hands staying where they were.
void UpdateStrafeTurn(Vector3 localVelocity,bool walking,float dt){
if(_body==null)return;
// The last turn is only undone while the body still holds the turned rotation. A bone the animator
// rewrote is left alone.
if(_strafeTurned&&_body.localRotation==_bodyTurned){
// Undo last frame's turn where nothing else has moved the bones since.
_body.localRotation=_bodyBase;
for(var i=0;i<_keptHands.Length;i++){
var hand=_keptHands[i];
if(hand==null||hand.localPosition!=_handTurnedPositions[i]||hand.localRotation!=_handTurnedRotations[i])continue;
hand.SetLocalPositionAndRotation(_handBasePositions[i],_handBaseRotations[i]);
}
}
_strafeTurned=false;

var speed=localVelocity.magnitude;
var target=0f;
// The turn grows from 0.5 to 2 m/s. Walking purely sideways at 1.25 m/s targets half of
// StrafeTurn, with the sign of the sideways travel.
if(walking&&speed>1e-4f)target=_config.StrafeTurn*(localVelocity.x/speed)*Mathf.InverseLerp(StrafeStartSpeed,StrafeFullSpeed,speed);
if(dt>0f)_strafeTurn=Mathf.SmoothDamp(_strafeTurn,target,ref _strafeTurnVelocity,_config.StrafeTurnSmoothTime,Mathf.Infinity,dt);
// Below 0.01 degrees nothing is turned, and the hands are not recorded.
if(Mathf.Abs(_strafeTurn)<0.01f)return;

for(var i=0;i<_keptHands.Length;i++){
var hand=_keptHands[i];
if(hand==null)continue;
_keptPositions[i]=hand.position;
_keptRotations[i]=hand.rotation;
_handBasePositions[i]=hand.localPosition;
_handBaseRotations[i]=hand.localRotation;
}
_bodyBase=_body.localRotation;
// The turn is about the squash pivot's world up, whatever the body bone's own axes are.
_body.rotation=Quaternion.AngleAxis(_strafeTurn,_squash.up)*_body.rotation;
_bodyTurned=_body.localRotation;
for(var i=0;i<_keptHands.Length;i++){
var hand=_keptHands[i];
if(hand==null)continue;
// The hands are put back at their world pose, and the local pose that results is what the next
// undo checks.
hand.SetPositionAndRotation(_keptPositions[i],_keptRotations[i]);
_handTurnedPositions[i]=hand.localPosition;
_handTurnedRotations[i]=hand.localRotation;
}
_strafeTurned=true;
}

public void SetShadowOnly(bool shadowOnly){
// Without a rig, or with no change, nothing is done.
if(_renderers==null||_shadowOnly==shadowOnly)return;
_shadowOnly=shadowOnly;
for(var i=0;i<_renderers.Length;i++){
if(_renderers[i]!=null)_renderers[i].shadowCastingMode=shadowOnly
?global::UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly:_shadowModes[i];
}
ApplyMirrorShadows();
ApplySyringeShadows();
}

void ApplyMirrorShadows(){
if(_mirrorRenderers==null)return;
for(var i=0;i<_mirrorRenderers.Length;i++)_mirrorRenderers[i].shadowCastingMode=
_shadowOnly?global::UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly:_mirrorShadowModes[i];
}

#region Aim

void SetAimPose(PPRHD_ThirdPersonConfig.PoseSet set){
FindAimPose(set);
BuildShot();
}

void FindAimPose(PPRHD_ThirdPersonConfig.PoseSet set){
// The mirror belongs to the old pose.
DestroyMirror();
_aimWeight=0f;
_calmWeight=0f;
_holdTime=0f;
_calmTime=0f;
_recoilPitch=default;
_recoilBack=default;
_headTurned=false;
_hasSpinAxis=false;
_idleParts.Clear();
_calmParts.Clear();
_supportIdleParts.Clear();
_supportCalmParts.Clear();
_supportHand=null;
_supportHeld=false;

var aimHandBone=set!=null&&set.HasAimPose?PPRHD_ThirdPersonConfig.AimHandBone(set.AimHand):null;
_aimHand=aimHandBone!=null&&_armature!=null?FindChild(_armature,aimHandBone):null;
_head=_aimHand!=null?FindChild(_armature,"head"):null;
_aimSet=_aimHand!=null?set:null;
if(_aimSet==null)return;

_holdScale=_smallRig?0.01f:1f;
_hasCalm=set.CalmHold!=null&&set.CalmHold.IsValid;
FindParts(_aimHand,set.IdleHold,_idleParts);
if(_hasCalm)FindParts(_aimHand,set.CalmHold,_calmParts);

// Points of the drawn weapon's meshes, for keeping it in front and above the floor.
CollectGunCorners(set);

// The support hand holds the gun with the other hand.
if(!set.SupportHand||set.SupportIdleHold==null||!set.SupportIdleHold.IsValid)return;
var supportBone=PPRHD_ThirdPersonConfig.AimHandBone(PPRHD_ThirdPersonConfig.OtherHand(set.AimHand));
_supportHand=supportBone!=null?FindChild(_armature,supportBone):null;
if(_supportHand==null)return;
_hasSupportCalm=set.SupportCalmHold!=null&&set.SupportCalmHold.IsValid;
FindParts(_supportHand,set.SupportIdleHold,_supportIdleParts);
if(_hasSupportCalm)FindParts(_supportHand,set.SupportCalmHold,_supportCalmParts);
}

/// Bounds corners and outline points of the drawn weapon's meshes, in the hand's space.
void CollectGunCorners(PPRHD_ThirdPersonConfig.PoseSet set){
_gunCorners.Clear();
_gunPoints.Clear();
_gunPointBones.Clear();
foreach(var bone in _variantBones){
if(bone.parent!=_aimHand)continue;
// Only props the pose's holds show.
if(!Shows(set.IdleHold,bone.name)&&!(_hasCalm&&Shows(set.CalmHold,bone.name)))continue;
// The prop bone's scale is left out, because props are switched between scale 0 and 1 and a zero
// would collapse every point.
var orientation=Matrix4x4.TRS(bone.localPosition,bone.localRotation,Vector3.one);
foreach(var filter in bone.GetComponentsInChildren<MeshFilter>(true)){
var mesh=filter.transform;
// Only meshes directly under the prop bone count.
if(filter.sharedMesh==null||mesh.parent!=bone)continue;
var local=orientation*Matrix4x4.TRS(mesh.localPosition,mesh.localRotation,mesh.localScale);
var b=filter.sharedMesh.bounds;
for(var i=0;i<8;i++){
var signs=new Vector3((i&1)==0?-1f:1f,(i&2)==0?-1f:1f,(i&4)==0?-1f:1f);
_gunCorners.Add(local.MultiplyPoint3x4(b.center+Vector3.Scale(b.extents,signs)));
}
foreach(var point in GetOutlinePoints(filter.sharedMesh)){
_gunPoints.Add(local.MultiplyPoint3x4(point));
_gunPointBones.Add(bone);
}
}
}
}

/// The extreme vertices along an even spread of directions. An unreadable mesh
/// uses its eight bounds corners instead.
static Vector3[] GetOutlinePoints(Mesh mesh){
// The cache is static and keyed by mesh, shared by every model, and entries are never removed.
if(OutlinePoints.TryGetValue(mesh,out var points))return points;
// An unreadable mesh leaves the buffer empty, which selects the bounds corners. So does a mesh
// with no vertices.
if(mesh.isReadable)mesh.GetVertices(VertexBuffer);
if(VertexBuffer.Count==0){
var b=mesh.bounds;
points=new Vector3[8];
for(var i=0;i<8;i++){
var signs=new Vector3((i&1)==0?-1f:1f,(i&2)==0?-1f:1f,(i&4)==0?-1f:1f);
points[i]=b.center+Vector3.Scale(b.extents,signs);
}
}else{
var directions=OutlineDirections();
// Many directions pick the same vertex: keep each vertex once.
var picked=new List<int>(directions.Length);
foreach(var d in directions){
var best=0;
var bestDot=float.NegativeInfinity;
// This costs 256 times the vertex count, once per mesh.
for(var i=0;i<VertexBuffer.Count;i++){
var dot=Vector3.Dot(VertexBuffer[i],d);
if(dot>bestDot){best=i;bestDot=dot;}
}
if(!picked.Contains(best))picked.Add(best);
}
points=new Vector3[picked.Count];
for(var i=0;i<picked.Count;i++)points[i]=VertexBuffer[picked[i]];
}
// The static buffer must be empty on entry, because the Count check above reads it.
VertexBuffer.Clear();
OutlinePoints[mesh]=points;
return points;
}

/// An even, deterministic spread of unit directions over the whole sphere.
static Vector3[] OutlineDirections(){
if(_outlineDirections!=null)return _outlineDirections;
_outlineDirections=new Vector3[OutlineDirectionCount];
// The golden angle.
var goldenTurn=Mathf.PI*(3f-Mathf.Sqrt(5f));
for(var i=0;i<OutlineDirectionCount;i++){
// The y values are evenly spaced from 1-1/256 to -(1-1/256), giving bands of equal area, and each
// direction turns by the golden angle from the last.
var y=1f-2f*(i+0.5f)/OutlineDirectionCount;
var radius=Mathf.Sqrt(1f-y*y);
var angle=goldenTurn*i;
_outlineDirections[i]=new Vector3(Mathf.Cos(angle)*radius,y,Mathf.Sin(angle)*radius);
}
return _outlineDirections;
}

/// Whether a hold shows the named bone at its start.
static bool Shows(PPRHD_ThirdPersonConfig.HandHold hold,string bone){
if(hold?.Parts==null)return false;
foreach(var part in hold.Parts){
// A part shows a bone when its x scale at time 0 is over 0.5.
if(part!=null&&part.Bone==bone&&part.Evaluate(0f).x>0.5f)return true;
}
return false;
}

/// How far forward of the model the gun's rearmost corner sits.
float GunFront(){
var front=float.PositiveInfinity;
for(var i=0;i<_gunCorners.Count;i++)front=Mathf.Min(front,_squash.InverseTransformPoint(_aimHand.TransformPoint(_gunCorners[i])).z);
return front;
}

/// Push the hand forward until the whole gun is in front of limit.
void KeepGunInFront(float limit){
var front=GunFront();
if(front<limit)_aimHand.position+=_squash.TransformVector(new Vector3(0f,0f,limit-front));
}

void FindParts(Transform hand,PPRHD_ThirdPersonConfig.HandHold hold,List<Transform> bones){
if(hold?.Parts==null)return;
// Unfound bones stay in the list as null, so it stays index-aligned with hold.Parts for
// ApplyParts.
foreach(var part in hold.Parts)bones.Add(part!=null?hand.Find(part.Bone):null);
}

void UpdateAim(float dt){
if(dt>0f){
var duration=_aiming?_config.AimRaiseTime:_config.AimLowerTime;
_aimWeight=Mathf.MoveTowards(_aimWeight,_aiming?1f:0f,dt/Mathf.Max(0.01f,duration));
var calm=_calm&&_hasCalm;
// The calm clip restarts only when calm rises from nothing, not when it comes back mid-fade.
if(calm&&_calmWeight<=0f)_calmTime=0f;
var settle=calm?_config.CalmInTime:_config.CalmOutTime;
_calmWeight=Mathf.MoveTowards(_calmWeight,calm?1f:0f,dt/Mathf.Max(0.01f,settle));
_holdTime+=dt;
_calmTime+=dt;
}

// Recoil and shot clips step on the shot clock.
if(_shotDeltaTime>0f){
var omega=RecoilOmega;
var damping=RecoilDamping;
_recoilPitch.Step(omega,damping,_shotDeltaTime);
_recoilBack.Step(omega,damping,_shotDeltaTime);
_mirrorRecoilPitch.Step(omega,damping,_shotDeltaTime);
_mirrorRecoilBack.Step(omega,damping,_shotDeltaTime);
StepShot(ref _handShot,_shotDeltaTime);
StepShot(ref _mirrorShot,_shotDeltaTime);
StepShot(ref _bodyShot,_shotDeltaTime);
}

// The order matters: last frame's clip offsets come off, this frame's go on, and then HoldHand
// overwrites the aimed hand with its hold.
UndoShotBones();
ApplyShotBones();
HoldHand();
// The front limit never asks for more than the lesser of GunClearance and where the hold and
// running clips already put the gun.
var clipFront=ShotGunFront(Mathf.Min(_config.GunClearance,GunFront()));

// The head turn is rebuilt every frame from the animated pose.
if(_head!=null&&_headTurned&&_head.localRotation==_headAimed)_head.localRotation=_headBase;
_headTurned=false;

// The aim shows in full only when raised, upright and not lying.
var angles=Smooth(_aimWeight)*FlipAimFactor()*LyingAimFactor();
var amount=angles*Mathf.Clamp01(_config.AimAmount);
var side=ViewerSide();
// The mirror must run before the aimed hand is aimed or kicked. It poses the aimed hand for the
// mirror, copies it and restores the pose it found.
UpdateMirror(amount,clipFront);
// The gun hand steps outward only when the camera is on the other side. With a right-hand gun and
// the camera 0.25 to the left, it steps out by half the offset.
if(_mirror!=null)StepOut(GunSide*_config.AkimboFarHandOffset*Smooth(Mathf.Clamp01(-GunSide*side)));
if(angles>0f){
var toward=AimHand(amount);
// The head follows by however much of the aim the yaw limit left.
AimHead(angles*toward);
}
ApplyRecoil(_recoilPitch.Value,_recoilBack.Value);
ApplyShotHand(in _handShot,true);
KeepGunInFront(clipFront);
SpinHand(_spinTurns,clipFront);
KeepGunAboveFloor(false,_spinTurns!=0f);
// Last, so the support hand follows the gun after every other move.
PlaceSupportHand();
}

/// Keep the drawn weapon above the floor: turn it up about the grip, then lift
/// the hand by whatever shortfall is left.
void KeepGunAboveFloor(bool mirrored,bool spinning){
if(mirrored)_mirrorFloorFound=false;
if(_floorMask==0||_gunPoints.Count==0||!_config.KeepGunsAboveFloor||_aimHand.parent==null)return;
var parentMatrix=_aimHand.parent.localToWorldMatrix;
// This is the hand's local transform, so the points and the floor math are in the hand's parent
// space.
var worldMatrix=Matrix4x4.TRS(_aimHand.localPosition,_aimHand.localRotation,_aimHand.localScale);
_floorCorners.Clear();
var deepest=Vector3.zero;
var lowest=float.PositiveInfinity;
for(var i=0;i<_gunPoints.Count;i++){
// Hidden props don't count.
if(_gunPointBones[i].localScale.x<NativeShownScale)continue;
var point=worldMatrix.MultiplyPoint3x4(_gunPoints[i]);
_floorCorners.Add(point);
var shown=Shown(parentMatrix.MultiplyPoint3x4(point),mirrored);
if(shown.y<lowest){lowest=shown.y;deepest=shown;}
}
if(_floorCorners.Count==0)return;
var grip=Shown(_aimHand.position,mirrored);
// The ray starts 0.1 scaled units above the higher of the grip and the lowest point, and at least
// 0.5 above the feet.
var target=Mathf.Max(Mathf.Max(grip.y,lowest)+FloorProbeUp*_config.ModelScale,transform.position.y+FloorProbeFeet*_config.ModelScale);
var start=new Vector3(deepest.x,target,deepest.z);
// The ray reaches 1 scaled unit below the lowest point.
var probeDistance=target-lowest+FloorProbeDepth*_config.ModelScale;
// Ground steeper than 60 degrees (normal y under 0.5) is not treated as floor.
if(!Physics.Raycast(start,Vector3.down,out var floor,probeDistance,_floorMask,QueryTriggerInteraction.Ignore)||floor.normal.y<FloorMinNormalY)return;
var slope=floor.normal;
var at=floor.point;
var restDirection=Vector3.up;
if(mirrored){
// The mirrored pass keeps the unreflected hit for KeepMirrorAboveFloor, then reflects the plane
// into the aimed hand's frame.
_mirrorFloorFound=true;
_mirrorFloorPoint=at;
_mirrorFloorNormal=slope;
slope=MirrorDirection(slope);
at=MirrorPoint(at);
restDirection=MirrorDirection(restDirection);
}
// For a parent-space point p, offset plus Dot(toGun,p) is its signed height above the floor plane.
// The columns carry the parent's scale.
var offset=Vector3.Dot(slope,(Vector3)parentMatrix.GetColumn(3)-at);
var toGun=new Vector3(Vector3.Dot(slope,parentMatrix.GetColumn(0)),Vector3.Dot(slope,parentMatrix.GetColumn(1)),Vector3.Dot(slope,parentMatrix.GetColumn(2)));
var required=_config.GunFloorClearance*_config.ModelScale;
if(FloorGap(offset,toGun)>=required)return;
// A spinning gun keeps its spin rather than turning up.
if(!spinning)TurnGunUp(offset,toGun,required);
var gap=FloorGap(offset,toGun);
// Lifting straight up by d raises the gap by d*normal.y: with a normal y of 0.8, a 0.04 shortfall
// lifts 0.05.
if(gap<required)_aimHand.position+=restDirection*((required-gap)/floor.normal.y);
}

/// Lift the mirrored hand above the floor the mirrored pass found.
void KeepMirrorAboveFloor(){
if(!_mirrorFloorFound)return;
var mirrorToWorld=_mirrorHand.localToWorldMatrix;
var gap=float.PositiveInfinity;
for(var i=0;i<_gunPoints.Count;i++){
if(_gunPointBones[i].localScale.x<NativeShownScale)continue;
// The gap is measured from the mirrored hand's final world pose against the floor the mirrored
// pass found.
gap=Mathf.Min(gap,Vector3.Dot(_mirrorFloorNormal,mirrorToWorld.MultiplyPoint3x4(_gunPoints[i])-_mirrorFloorPoint));
}
var required=_config.GunFloorClearance*_config.ModelScale;
if(gap<required)_mirrorHand.position+=Vector3.up*((required-gap)/_mirrorFloorNormal.y);
}

// The smallest clearance of the gun's points above the floor plane.
float FloorGap(float offset,Vector3 slope){
var gap=float.PositiveInfinity;
for(var i=0;i<_floorCorners.Count;i++)gap=Mathf.Min(gap,offset+Vector3.Dot(slope,_floorCorners[i]));
return gap;
}

/// Turn the drawn gun up about its grip until every point clears the floor,
/// no further than pointing level along it.
void TurnGunUp(float offset,Vector3 slope,float clearance){
var original=_aimHand.localRotation;
var pointing=(original*_aimSet.AimAxis).normalized;
var cosine=-Vector3.Dot(slope.normalized,pointing);
// Turning up only applies while the gun points into the floor.
if(cosine<=0f)return;
var turnAxis=Vector3.Cross(pointing,slope.normalized);
if(turnAxis.sqrMagnitude<1e-8f)return;
turnAxis.Normalize();
// The turn is capped at level: a gun pointing 30 degrees into the floor can turn at most 30
// degrees.
var available=Mathf.Asin(Mathf.Min(1f,cosine));
var pivot=_aimHand.localPosition;
var repose=offset+Vector3.Dot(slope,pivot);
var quarterTurn=Quaternion.AngleAxis(LyingAimEnd,turnAxis);
var angle=0f;
for(var i=0;i<_floorCorners.Count;i++){
var radius=_floorCorners[i]-pivot;
var along=turnAxis*Vector3.Dot(turnAxis,radius);
var across=radius-along;
var height=repose+Vector3.Dot(slope,along);
var drop=Vector3.Dot(slope,across);
if(height+drop>=clearance)continue;
var io=Vector3.Dot(slope,quarterTurn*across);
// Points the turn would lower are skipped.
if(io<=0f)continue;
var amplitude=Mathf.Sqrt(drop*drop+io*io);
var phase=Mathf.Atan2(io,drop);
var ratio=(clearance-height)/amplitude;
// After a turn t, a point's height is height+A*cos(t-phase). It clears at t=phase-acos(ratio), and
// if it can never clear, the turn goes to its highest point.
angle=Mathf.Max(angle,ratio>=1f?phase:phase-Mathf.Acos(ratio));
}
angle=Mathf.Min(angle,available);
if(angle<=0f)return;
var precession=Quaternion.AngleAxis(angle*Mathf.Rad2Deg,turnAxis);
_aimHand.localRotation=precession*original;
for(var i=0;i<_floorCorners.Count;i++){
// The corners turn with the hand, so the following FloorGap sees the turned gun.
_floorCorners[i]=pivot+precession*(_floorCorners[i]-pivot);
}
}

/// Reflect a world point across the model's vertical plane.
Vector3 MirrorPoint(Vector3 point){
var axis=_squash.right;
return point-axis*(2f*Vector3.Dot(axis,point-_squash.position));
}

Vector3 MirrorDirection(Vector3 direction){
var axis=_squash.right;
return direction-axis*(2f*Vector3.Dot(axis,direction));
}

/// A position where it is shown: mirrored for the mirrored hand.
Vector3 Shown(Vector3 point,bool mirrored)=>mirrored?MirrorPoint(point):point;

// Aimed-shot clips ================================================

/// Decode the weapon's shot clips into per-bone motions, or full-body states
/// where the animator has one named after the weapon and action.
void BuildShot(){
_shotGunHand=null;
_shotSupport=null;
_shotBones.Clear();
_handShot=default;
_mirrorShot=default;
_bodyShot=default;
for(var i=0;i<ShotTakes;i++){
_shotClips[i]=null;
_shotSupportReady[i]=false;
_fullBodyStates[i]=0;
}
_fullBodyCallTake=-1;
if(_aimSet==null||!_hasWeapon)return;
var otherHand=PPRHD_ThirdPersonConfig.AimHandBone(PPRHD_ThirdPersonConfig.OtherHand(_aimSet.AimHand));

for(var take=0;take<ShotTakes;take++){
var action=(PPRHD_ThirdPersonAction)take;
var clip=_config.GetShotClip(_weapon,action);
// Clips without bones or with no length are skipped, so the take stays empty and HasAction is
// false for it.
if(clip?.Bones==null||clip.Length<=0f)continue;
// A full-body clip with no state to play falls through to the bone parts.
if(action!=PPRHD_ThirdPersonAction.Eraze&&clip.FullBody&&CanAnimate){
// The state is looked up by the short name "{weapon}_{action}" on layer 0.
var state=Animator.StringToHash(string.Format("{0}_{1}",_weapon,action));
if(_animator.HasState(0,state)){
_fullBodyStates[take]=state;
continue;
}
}
_shotClips[take]=clip;
foreach(var entry in clip.Bones){
// Entries with a missing or invalid pose, or whose bone isn't in the armature, are dropped.
var transform=entry?.Pose!=null&&entry.Pose.IsValid?FindChild(_armature,entry.Bone):null;
if(transform==null)continue;
// The other hand's bone goes to the support slot only while the pose set has a support hand.
// Otherwise it is an ordinary clip bone.
var support=entry.Bone==otherHand&&_supportHand!=null;
var slot=ShotSlot(transform,support);
slot.Data[take]=entry;
// The clip's offsets are measured from this first pose.
if(entry.HasReference){
slot.FirstPosition[take]=entry.ReferencePosition;
slot.FirstRotation[take]=Quaternion.Normalize(entry.ReferenceRotation);
slot.FirstScale[take]=entry.ReferenceScale;
}else{
entry.Pose.Evaluate(0f,out slot.FirstPosition[take],out slot.FirstRotation[take]);
slot.FirstScale[take]=entry.EvaluateScale(0f);
}
FindParts(transform,entry.Pose,slot.Parts[take]);
}
// The support hand's first pose relative to the gun hand's.
if(_shotGunHand?.Data[take]==null)continue;
if(_shotSupport?.Data[take]==null)continue;
var toGun=Quaternion.Inverse(_shotGunHand.FirstRotation[take]);
_shotSupportPosition[take]=toGun*(_shotSupport.FirstPosition[take]-_shotGunHand.FirstPosition[take]);
_shotSupportRotation[take]=toGun*_shotSupport.FirstRotation[take];
_shotSupportReady[take]=true;
}
}

ShotBoneSlot ShotSlot(Transform bone,bool support){
// The aimed hand and the support hand get their own slots outside _shotBones, so ApplyShotBones
// never writes them. ApplyShotHand and PlaceSupportHand move them instead.
if(bone==_aimHand){
return _shotGunHand??=new ShotBoneSlot{Bone=bone};
}
if(support)return _shotSupport??=new ShotBoneSlot{Bone=bone};
foreach(var existing in _shotBones){
if(existing.Bone==bone)return existing;
}
var slot=new ShotBoneSlot{Bone=bone};
_shotBones.Add(slot);
return slot;
}

/// Advance a run's timeline; a held run loops, others end a blend past the clip.
void StepShot(ref ShotRun run,float dt){
var clip=run.Active?_shotClips[run.Take]:null;
// A run whose take has no clip, for example after BuildShot cleared the takes, is reset to
// inactive.
if(clip==null){run=default;return;}
var blend=ShotBlendTime;
run.Time+=dt*run.Speed;
// A held run wraps back into the clip, so with a 1 s clip a time of 1.03 becomes 0.03.
if(run.Hold&&run.Time>=clip.Length)run.Time=Mathf.Repeat(run.Time,clip.Length);
if(run.Fade>0f){
run.FadeTime+=dt*run.FadeSpeed;
// The replaced run fades over the same blend time whatever its own speed.
run.Fade=Mathf.MoveTowards(run.Fade,0f,dt/blend);
}
// A run ends once its fade past the clip is done. A held run never gets there, because its time
// wraps at the clip's length first.
if(run.Time>=clip.Length+blend)run=default;
}

float ShotBlendTime=>Mathf.Max(0.01f,_config.ShotBlendTime);

/// A run's weight: full through the clip, fading over the blend time past its end.
float ShotWeight(int take,float time){
var clip=_shotClips[take];
if(clip==null)return 0f;
// Weight is full up to the clip's length, then falls linearly over the blend. With a 1 s clip and
// a 0.2 s blend, time 1.1 gives 0.5 and time 1.2 gives 0.
return 1f-Mathf.Clamp01((time-clip.Length)/ShotBlendTime);
}

/// Where a run reads its data: its length once it has passed it.
float ShotClipTime(int take,float time){
var clip=_shotClips[take];
if(clip==null)return 0f;
return Mathf.Clamp(time,0f,clip.Length);
}

void ApplyShotParts(ShotBoneSlot slot,in ShotRun run){
var entry=slot.Data[run.Take];
if(entry==null||ShotWeight(run.Take,run.Time)<ShotPartWeight)return;
ApplyParts(entry.Pose,slot.Parts[run.Take],ShotClipTime(run.Take,run.Time));
}

/// Put every clip-moved bone back where it was, unless something else moved it since.
void UndoShotBones(){
for(var i=0;i<_shotBones.Count;i++){
var slot=_shotBones[i];
if(!slot.Moved)continue;
slot.Moved=false;
var bone=slot.Bone;
bone.GetLocalPositionAndRotation(out var position,out var rotation);
// The comparisons are exact. If the animator or any other step has written the bone since last
// frame, the new value stays and the stored base is dropped.
if(Same(position,slot.EndPosition)&&Same(rotation,slot.EndRotation)&&Same(bone.localScale,slot.EndScale)){
bone.SetLocalPositionAndRotation(slot.BasePosition,slot.BaseRotation);
bone.localScale=slot.BaseScale;
}
}
}

/// Write the body run's motion over the bones.
void ApplyShotBones(){
if(!_bodyShot.Active||_shotBones.Count==0)return;
// Every delta is computed before any bone moves. A mirrored delta reads the bone's world rotation,
// which would already carry a parent's clip motion if the two were interleaved.
for(var i=0;i<_shotBones.Count;i++){
var slot=_shotBones[i];
RunDelta(slot,false,in _bodyShot,out slot.DeltaPosition,out slot.DeltaRotation,out slot.DeltaScale);
}
for(var i=0;i<_shotBones.Count;i++){
var slot=_shotBones[i];
var bone=slot.Bone;
bone.GetLocalPositionAndRotation(out var position,out var rotation);
var scale=bone.localScale;
slot.BasePosition=position;
slot.BaseRotation=rotation;
slot.BaseScale=scale;
// The position delta sits in the bone's local frame and is scaled by _holdScale, the same as the
// holds (0.01 on a small rig).
bone.SetLocalPositionAndRotation(position+rotation*(slot.DeltaPosition*_holdScale),rotation*slot.DeltaRotation);
bone.localScale=Vector3.Scale(scale,slot.DeltaScale);
slot.Moved=true;
ApplyShotParts(slot,in _bodyShot);
}
}

/// <summary>
/// This runs last in the tick. The end pose it records is what UndoShotBones compares against on
/// the next frame.
/// </summary>
void RememberShotBones(){
for(var i=0;i<_shotBones.Count;i++){
var slot=_shotBones[i];
if(!slot.Moved)continue;
slot.Bone.GetLocalPositionAndRotation(out slot.EndPosition,out slot.EndRotation);
slot.EndScale=slot.Bone.localScale;
}
}

/// The clip's motion over the aimed hand.
void ApplyShotHand(in ShotRun run,bool parts){
if(!run.Active||_shotGunHand==null)return;
RunDelta(_shotGunHand,false,in run,out var position,out var rotation,out var scale);
_aimHand.GetLocalPositionAndRotation(out var origin,out var hand);
_aimHand.SetLocalPositionAndRotation(origin+hand*(position*_holdScale),hand*rotation);
if(parts)ApplyShotParts(_shotGunHand,in run);
}

/// The mirror run's part scales on the mirrored copies.
void ApplyMirrorShotParts(){
var take=_mirrorShot.Take;
var entry=_mirrorShot.Active&&_shotGunHand!=null?_shotGunHand.Data[take]:null;
if(entry==null||ShotWeight(take,_mirrorShot.Time)<ShotPartWeight)return;
var time=ShotClipTime(take,_mirrorShot.Time);
var parts=_shotGunHand.Parts[take];
for(var i=0;i<parts.Count;i++){
var part=parts[i];
var index=part!=null?_mirrorSources.IndexOf(part):-1;
if(index>=0)_mirrorCopies[index].localScale=entry.Pose.Parts[i].Evaluate(time);
}
}

/// The gun's front with the running clips applied, so the front rule keeps
/// room for the clip's own motion.
float ShotGunFront(float front){
if(_shotGunHand==null||(!_handShot.Active&&!_mirrorShot.Active))return front;
_aimHand.GetLocalPositionAndRotation(out var position,out var rotation);
if(_handShot.Active){
ApplyShotHand(in _handShot,false);
front=Mathf.Min(front,GunFront());
_aimHand.SetLocalPositionAndRotation(position,rotation);
}
if(_mirrorShot.Active&&_mirror!=null){
ApplyShotHand(in _mirrorShot,false);
front=Mathf.Min(front,GunFront());
_aimHand.SetLocalPositionAndRotation(position,rotation);
}
return front;
}

/// The support hand's clip pose relative to the gun hand's.
void SupportInClip(int take,float time,out Vector3 position,out Quaternion rotation){
_shotGunHand.Data[take].Pose.Evaluate(time,out var handPosition,out var handRotation);
_shotSupport.Data[take].Pose.Evaluate(time,out var supportPosition,out var supportRotation);
var toHand=Quaternion.Inverse(handRotation);
position=toHand*(supportPosition-handPosition);
rotation=toHand*supportRotation;
}

/// One run's delta over a bone's rest, cross-faded from the run it replaced.
void RunDelta(ShotBoneSlot slot,bool support,in ShotRun run,out Vector3 position,out Quaternion rotation,out Vector3 scale){
WeightedDelta(slot,support,run.Take,run.Time,run.Mirrored,out position,out rotation,out scale);
if(run.Fade<=0f)return;
WeightedDelta(slot,support,run.FadeTake,run.FadeTime,run.FadeMirrored,out var fadePosition,out var fadeRotation,out var fadeScale);
// At Fade 1 the old run shows alone, at 0.5 the two are even, and at 0 only the new run shows.
var settle=Smooth(1f-run.Fade);
position=Vector3.LerpUnclamped(fadePosition,position,settle);
rotation=Quaternion.Slerp(fadeRotation,rotation,settle);
scale=Vector3.LerpUnclamped(fadeScale,scale,settle);
}

/// A clip's delta from its first pose, scaled by the run's weight.
void WeightedDelta(ShotBoneSlot slot,bool support,int take,float time,bool mirrored,out Vector3 position,out Quaternion rotation,out Vector3 scale){
position=Vector3.zero;
rotation=Quaternion.identity;
scale=Vector3.one;
var entry=slot.Data[take];
// A support delta needs both hands' first poses for this take. Without them it stays the identity.
if(entry==null||(support&&!_shotSupportReady[take]))return;
var weight=ShotWeight(take,time);
time=ShotClipTime(take,time);
Vector3 firstPosition;
Quaternion firstRotation;
if(support){
SupportInClip(take,time,out position,out rotation);
firstPosition=_shotSupportPosition[take];
firstRotation=_shotSupportRotation[take];
}else{
entry.Pose.Evaluate(time,out position,out rotation);
firstPosition=slot.FirstPosition[take];
firstRotation=slot.FirstRotation[take];
// The scale is taken as a ratio to the first scale, and an axis whose first scale is zero keeps
// ratio 1.
scale=Ratio(entry.EvaluateScale(time),slot.FirstScale[take]);
}
var firstInverse=Quaternion.Inverse(firstRotation);
// The delta is expressed in the first pose's frame, so it rides on whatever pose the bone has this
// frame.
position=firstInverse*(position-firstPosition);
rotation=Quaternion.Normalize(firstInverse*rotation);
if(mirrored)MirrorDelta(slot.Bone,ref position,ref rotation);
if(weight<1f){
position*=weight;
rotation=Quaternion.Slerp(Quaternion.identity,rotation,weight);
scale=Vector3.LerpUnclamped(Vector3.one,scale,weight);
}
}

/// A bone delta mirrored across the model's vertical plane.
void MirrorDelta(Transform bone,ref Vector3 position,ref Quaternion rotation){
var fromModel=Quaternion.Inverse(_squash.rotation)*bone.rotation;
var toModel=Quaternion.Inverse(fromModel);
var turned=fromModel*rotation*toModel;
// A reflection across the model's x plane keeps a rotation's x component and negates y and z.
// Position negates x. Both are done in the model's frame and then carried back to the bone's.
rotation=toModel*new Quaternion(turned.x,-turned.y,-turned.z,turned.w)*fromModel;
position=toModel*MirrorX(fromModel*position);
}

/// Per-axis ratio, 1 where the first value is zero.
static Vector3 Ratio(Vector3 value,Vector3 first)=>
new Vector3(Divide(value.x,first.x),Divide(value.y,first.y),Divide(value.z,first.z));
static float Divide(float value,float first)=>Mathf.Abs(first)>1e-5f?value/first:1f;

/// Exact comparison, to tell whether anything else moved a bone.
static bool Same(Vector3 a,Vector3 b)=>a.x==b.x&&a.y==b.y&&a.z==b.z;
static bool Same(Quaternion a,Quaternion b)=>a.x==b.x&&a.y==b.y&&a.z==b.z&&a.w==b.w;

/// Twirl the gun in the hand any number of turns.
void SpinHand(float turns,float limit){
if(turns==0f)return;
// The axis is kept until SetSpin gets two zeros, so it doesn't drift mid-spin.
if(!_hasSpinAxis){
_spinAxis=HandSideAxis();
_hasSpinAxis=true;
}
// Each turn is 360 degrees, so 0.25 turns is 90 degrees.
_aimHand.rotation*=Quaternion.AngleAxis(turns*360f,_spinAxis);
// The spin can swing the gun's back behind the hand.
KeepGunInFront(limit);
}

/// The hand's local axis nearest the model's sideways axis across the gun.
Vector3 HandSideAxis(){
var rotation=_aimHand.rotation;
var up=Vector3.Cross(transform.up,rotation*_aimSet.AimAxis);
if(up.sqrMagnitude<1e-4f)up=transform.right;
var local=Quaternion.Inverse(rotation)*up;
var x=Mathf.Abs(local.x);
var y=Mathf.Abs(local.y);
var z=Mathf.Abs(local.z);
// Ties prefer x, then y.
if(x>=y&&x>=z)return new Vector3(Mathf.Sign(local.x),0f,0f);
if(y>=z)return new Vector3(0f,Mathf.Sign(local.y),0f);
return new Vector3(0f,0f,Mathf.Sign(local.z));
}

/// Pose the aimed hand from its idle hold, blended toward the calm hold.
void HoldHand(){
var hold=_aimSet.IdleHold;
var time=hold.Wrap(_holdTime);
hold.Evaluate(time,out var position,out var rotation);
var weight=_hasCalm?Smooth(_calmWeight):0f;
var calm=_aimSet.CalmHold;
var calmTime=_hasCalm?calm.Wrap(_calmTime):0f;
if(weight>0f){
calm.Evaluate(calmTime,out var calmPosition,out var calmRotation);
position=Vector3.LerpUnclamped(position,calmPosition,weight);
rotation=Quaternion.Slerp(rotation,calmRotation,weight);
}
_aimHand.localPosition=position*_holdScale;
_aimHand.localRotation=rotation;
// The props switch over at the midpoint.
if(weight>=ShotPartWeight)ApplyParts(calm,_calmParts,calmTime);
else ApplyParts(hold,_idleParts,time);
// In akimbo the other hand is hidden, so it doesn't hold the gun.
_supportHeld=_supportHand!=null&&!_akimbo;
if(_supportHeld)HoldSupportHand(_hasSupportCalm?weight:0f);
}

/// Pose the support hand from its holds and remember it relative to the aimed hand.
void HoldSupportHand(float calmWeight){
var hold=_aimSet.SupportIdleHold;
var time=hold.Wrap(_holdTime);
hold.Evaluate(time,out var position,out var rotation);
var calm=_aimSet.SupportCalmHold;
var calmTime=calmWeight>0f?calm.Wrap(_calmTime):0f;
if(calmWeight>0f){
calm.Evaluate(calmTime,out var calmPosition,out var calmRotation);
position=Vector3.LerpUnclamped(position,calmPosition,calmWeight);
rotation=Quaternion.Slerp(rotation,calmRotation,calmWeight);
}
_supportHand.localPosition=position*_holdScale;
_supportHand.localRotation=rotation;
if(calmWeight>=ShotPartWeight)ApplyParts(calm,_supportCalmParts,calmTime);
else ApplyParts(hold,_supportIdleParts,time);
// The support pose is stored relative to the aimed hand before aim and recoil, and
// PlaceSupportHand puts it back on the moved hand.
_supportPosition=_aimHand.InverseTransformPoint(_supportHand.position);
_supportRotation=Quaternion.Inverse(_aimHand.rotation)*_supportHand.rotation;
}

/// Keep the support hand where it holds the aimed gun, plus the shot clip's motion.
void PlaceSupportHand(){
if(!_supportHeld)return;
var position=_supportPosition;
var rotation=_supportRotation;
if(_handShot.Active&&_shotSupport!=null){
RunDelta(_shotSupport,true,in _handShot,out var delta,out var turn,out _);
position+=rotation*(delta*_holdScale);
rotation*=turn;
ApplyShotParts(_shotSupport,in _handShot);
}
_supportHand.SetPositionAndRotation(_aimHand.TransformPoint(position),_aimHand.rotation*rotation);
}

#endregion

#region Empty hands

void FindEmptyHands(Transform armature){
_emptyHands.Clear();
if(_config==null||_config.EmptyHands==null)return;
foreach(var emptyHand in _config.EmptyHands){
var hand=emptyHand?.Hold!=null&&emptyHand.Hold.IsValid?FindChild(armature,emptyHand.Bone):null;
if(hand==null)continue;
var slot=new EmptyHandSlot{Hand=hand,Hold=emptyHand.Hold};
if(emptyHand.Hold.Parts!=null){
foreach(var part in emptyHand.Hold.Parts)slot.Parts.Add(part!=null?hand.Find(part.Bone):null);
}
_emptyHands.Add(slot);
}
}

/// Hold the empty-hand poses, except in the movement states.
void HoldEmptyHands(float dt){
_emptyTime+=Mathf.Max(0f,dt);
var state=StateId();
// In movement states the animator's own hands show.
if(state==WalkStateId||state==SlideStateId||state==JumpStateId||state==FallStateId||state==LandStateId)return;
// Empty-hand offsets are scaled by 0.01 on a small rig, the same as the aimed holds.
var scale=_smallRig?0.01f:1f;
foreach(var slot in _emptyHands){
var time=slot.Hold.Wrap(_emptyTime);
slot.Hold.Evaluate(time,out var position,out var rotation);
slot.Hand.localPosition=position*scale;
slot.Hand.localRotation=rotation;
ApplyParts(slot.Hold,slot.Parts,time);
}
}

/// Scale each part bone as its hold part says at a time.
static void ApplyParts(PPRHD_ThirdPersonConfig.HandHold hold,List<Transform> bones,float time){
for(var i=0;i<bones.Count;i++){
if(bones[i]!=null)bones[i].localScale=hold.Parts[i].Evaluate(time);
}
}

#endregion

#region Mirror

/// Pose the aimed hand for the mirrored target, copy that onto the mirror,
/// then put the aimed hand back.
void UpdateMirror(float weight,float limit){
var wanted=_akimbo&&_aimSet!=null;
if(wanted&&_mirror==null)BuildMirror();
else if(!wanted&&_mirror!=null)DestroyMirror();
if(_mirror==null)return;
var position=_aimHand.localPosition;
var rotation=_aimHand.localRotation;
var target=_aimTarget;
var ray=_aimRay;
// The target and ray are reflected across the squash pivot's x plane for the mirrored gun.
_aimTarget=_squash.TransformPoint(MirrorX(_squash.InverseTransformPoint(target)));
_aimRay=_squash.TransformDirection(MirrorX(_squash.InverseTransformDirection(ray)));
if(weight>0f)AimHand(weight);
ApplyRecoil(_mirrorRecoilPitch.Value,_mirrorRecoilBack.Value);
ApplyShotHand(in _mirrorShot,false);
KeepGunInFront(limit);
SpinHand(_mirrorSpinTurns,limit);
KeepGunAboveFloor(true,_mirrorSpinTurns!=0f);
_aimTarget=target;
_aimRay=ray;
// The hand's pose relative to the squash pivot is copied under the mirror, whose x scale of -1
// shows it reflected.
var local=_squash.worldToLocalMatrix*_aimHand.localToWorldMatrix;
_mirrorHand.localPosition=(Vector3)local.GetColumn(3);
_mirrorHand.localRotation=local.rotation;
_mirrorHand.localScale=local.lossyScale;
// The copies take their sources' prop scales, so the mirror shows the same prop.
for(var i=0;i<_mirrorSources.Count;i++)_mirrorCopies[i].localScale=_mirrorSources[i].localScale;
ApplyMirrorShotParts();
KeepMirrorAboveFloor();
_aimHand.localPosition=position;
_aimHand.localRotation=rotation;
// The other hand is zeroed every frame while the mirror exists, and DestroyMirror sets it back to
// one.
if(_otherHand!=null)_otherHand.localScale=Vector3.zero;
}

static Vector3 MirrorX(Vector3 v)=>new Vector3(-v.x,v.y,v.z);

/// Which side of the model the camera is on, from -1 to 1.
float ViewerSide(){
if(!_hasViewer)return 0f;
// The camera 0.5 units to the model's right gives 1, and 0.5 to its left gives -1.
return Mathf.Clamp(transform.InverseTransformPoint(_viewer).x/ViewerSideBlend,-1f,1f);
}

float GunSide=>_aimSet.AimHand==PPRHD_ThirdPersonAimHand.Left?-1f:1f;

void StepOut(float amount){
if(amount!=0f)_aimHand.position+=_squash.TransformVector(new Vector3(amount,0f,0f));
}

void BuildMirror(){
_mirror=new GameObject("AkimboMirror").transform;
_mirror.SetParent(_squash,false);
_mirror.localScale=new Vector3(-1f,1f,1f);
_mirrorHand=new GameObject("Hand").transform;
_mirrorHand.SetParent(_mirror,false);
var renderers=new List<Renderer>();
var shadowModes=new List<global::UnityEngine.Rendering.ShadowCastingMode>();
foreach(var bone in _variantBones){
if(bone.parent!=_aimHand)continue;
var copy=Object.Instantiate(bone.gameObject,_mirrorHand,false).transform;
copy.name=bone.name;
_mirrorSources.Add(bone);
_mirrorCopies.Add(copy);
var sources=bone.GetComponentsInChildren<Renderer>(true);
var copies=copy.GetComponentsInChildren<Renderer>(true);
// Copies pair with their sources by index in the instantiated hierarchy.
for(var i=0;i<copies.Length&&i<sources.Length;i++){
var index=_renderers!=null?System.Array.IndexOf(_renderers,sources[i]):-1;
renderers.Add(copies[i]);
// The shadow mode comes from the saved modes, because the source may be shadow-only at this
// moment.
shadowModes.Add(index>=0?_shadowModes[index]:sources[i].shadowCastingMode);
}
}
_mirrorRenderers=renderers.ToArray();
_mirrorShadowModes=shadowModes.ToArray();
SetLayer(_mirror,_aimHand.gameObject.layer);
ApplyMirrorShadows();
var other=_aimSet.AimHand==PPRHD_ThirdPersonAimHand.Right?PPRHD_ThirdPersonAimHand.Left:PPRHD_ThirdPersonAimHand.Right;
_otherHand=FindChild(_armature,PPRHD_ThirdPersonConfig.AimHandBone(other));
_mirrorRecoilPitch=default;
_mirrorRecoilBack=default;
}

void DestroyMirror(){
if(_mirror!=null)Object.Destroy(_mirror.gameObject);
if(_otherHand!=null)_otherHand.localScale=Vector3.one;
_mirror=null;
_mirrorHand=null;
_otherHand=null;
_mirrorSources.Clear();
_mirrorCopies.Clear();
_mirrorRenderers=null;
_mirrorShadowModes=null;
}

#endregion

#region Aiming

/// Turn the hand about a pivot behind it toward the target; returns how much
/// of the aim the yaw limit leaves.
float AimHand(float weight){
var position=_aimHand.position;
var rotation=_aimHand.rotation;
var axis=rotation*_aimSet.AimAxis;
// The hand swings about a point AimPivotBack behind it along the aim axis.
var pivot=position-axis*(_config.AimPivotBack*_config.ModelScale);
var turn=Quaternion.identity;
var fade=0f;
var aimed=position;
// Twice, so the direction is measured from where the turned hand ends up.
for(var i=0;i<2;i++){
Angles(AimDirection(aimed),out var yaw,out var pitch);
// With AimMaxYaw 60 and AimFadeYaw 30, a target at 75 degrees gives 0.5 and one at 90 degrees
// gives 0.
fade=1f-Mathf.Clamp01((Mathf.Abs(yaw)-_config.AimMaxYaw)/Mathf.Max(0.01f,_config.AimFadeYaw));
yaw=Mathf.Clamp(yaw,-_config.AimMaxYaw,_config.AimMaxYaw);
pitch=Mathf.Clamp(pitch,-_config.AimMaxPitchUp,_config.AimMaxPitchDown);
turn=Turn(axis,yaw,pitch,weight*fade);
aimed=pivot+turn*(position-pivot);
}
// The hand reaches forward along the turned axis by AimReach times the weight.
aimed+=turn*axis*(_config.AimReach*_config.ModelScale*weight*fade);
_aimHand.SetPositionAndRotation(aimed,turn*rotation);
return fade;
}

void AimHead(float weight){
if(_head==null||weight<=0f)return;
Angles(AimDirection(_head.position),out var yaw,out var pitch);
// HeadAimWeight scales the target angles before the limits clamp them.
yaw=Mathf.Clamp(yaw*_config.HeadAimWeight,-_config.HeadMaxYaw,_config.HeadMaxYaw);
pitch=Mathf.Clamp(pitch*_config.HeadAimWeight,-_config.HeadMaxPitch,_config.HeadMaxPitch);
_headBase=_head.localRotation;
_head.rotation=Turn(transform.forward,yaw,pitch,weight)*_head.rotation;
_headAimed=_head.localRotation;
_headTurned=true;
}

/// Tip the gun up and push it back along its axis.
void ApplyRecoil(float pitch,float back){
if(pitch==0f&&back==0f)return;
var limit=Mathf.Max(1f,_config.RecoilMaxStack);
// With a range max of 5 and a stack limit of 3, stacked recoil tops out at 15.
pitch=Mathf.Min(pitch,RecoilPitchRange.Max*limit);
back=Mathf.Min(back,RecoilBackRange.Max*limit);
var rotation=_aimHand.rotation;
var axis=rotation*_aimSet.AimAxis;
var side=Vector3.Cross(transform.up,axis);
if(side.sqrMagnitude>1e-6f)rotation=Quaternion.AngleAxis(-pitch,side.normalized)*rotation;
_aimHand.SetPositionAndRotation(_aimHand.position-axis*(back*_config.ModelScale),rotation);
}

/// Toward the target, falling back to the ray when the target is close.
Vector3 AimDirection(Vector3 from){
var toTarget=_aimTarget-from;
var near=_config.AimMinDistance*_config.ModelScale;
var distance=toTarget.magnitude;
if(distance<0.0001f)return _aimRay;
return Vector3.Slerp(_aimRay,toTarget/distance,Mathf.InverseLerp(near,near*2f,distance));
}

/// Yaw and pitch of a direction in the model's frame, pitch positive downward.
void Angles(Vector3 direction,out float yaw,out float pitch){
var local=Quaternion.Inverse(transform.rotation)*direction;
yaw=Mathf.Atan2(local.x,local.z)*Mathf.Rad2Deg;
// Yaw runs from +z toward +x. Pitch is positive below the horizon.
pitch=-Mathf.Atan2(local.y,new Vector2(local.x,local.z).magnitude)*Mathf.Rad2Deg;
}

/// The rotation that takes a direction to a yaw and pitch, by weight.
Quaternion Turn(Vector3 from,float yaw,float pitch,float weight){
Angles(from,out var fromYaw,out var fromPitch);
var up=transform.up;
var yawTurn=Quaternion.AngleAxis(Mathf.DeltaAngle(fromYaw,yaw)*weight,up);
var side=Vector3.Cross(up,yawTurn*from);
// A vertical direction has no side axis, so only the yaw applies.
if(side.sqrMagnitude<1e-6f)return yawTurn;
return Quaternion.AngleAxis((pitch-fromPitch)*weight,side.normalized)*yawTurn;
}

FloatRange RecoilPitchRange=>_recoil==null?_config.RecoilPitch:_recoil.Pitch;
FloatRange RecoilBackRange=>_recoil==null?_config.RecoilBack:_recoil.Back;
float RecoilDamping=>_recoil==null?_config.RecoilDamping:_recoil.Damping;
float RecoilOmega=>2f*Mathf.PI*Mathf.Max(0.1f,_recoil!=null?_recoil.Frequency:_config.RecoilFrequency);
float BodyRecoilPitch=>_recoil==null?_config.BodyRecoilPitch:_recoil.BodyPitch;
float BodyRecoilTwist=>_recoil==null?_config.BodyRecoilTwist:_recoil.BodyTwist;
float BodyRecoilOmega=>2f*Mathf.PI*Mathf.Max(0.1f,_config.BodyRecoilFrequency);

static float Smooth(float t)=>t*t*(3f-2f*t);

#endregion

#region Hands

/// Hide the character's own hand meshes where their native bone is hidden,
/// and the two-handed-only hands outside two-handed poses.
void UpdateHandVisibility(){
for(var i=0;i<_hands.Count;i++){
var slot=_hands[i];
var twoHandedOnly=slot.OnlyTwoHanded&&!_twoHanded;
var hidden=twoHandedOnly||slot.AlwaysHidden||slot.Native.localScale.x<NativeShownScale;
// Renderers are only touched when the hidden state flips.
if(hidden!=slot.Hidden){
slot.Hidden=hidden;
for(var j=0;j<slot.Renderers.Length;j++)slot.Renderers[j].forceRenderingOff=hidden;
}
if(twoHandedOnly!=slot.WornHidden){
slot.WornHidden=twoHandedOnly;
for(var j=0;j<slot.Worn.Length;j++)slot.Worn[j].forceRenderingOff=twoHandedOnly;
}
}
}

/// Dress the hands with their weapon variants and gun points.
void AddHandVariants(Transform model,Transform armature,GameObject preview){
if(_config==null)return;
var paths=_config.GetPreviewHands(preview);
if(paths==null)return;
var character=_config.GetCharacterHands(preview);
var from=character?.HandsFrom!=null?_config.GetPreviewHands(character.HandsFrom):null;
if(from!=null){
WearHand(model,armature,"hand.R",from,paths);
WearHand(model,armature,"hand.L",from,paths);
}
if(character!=null&&character.LeftHandOnlyTwoHanded){
var leftName=PPRHD_ThirdPersonConfig.AimHandBone(PPRHD_ThirdPersonAimHand.Left);
var left=FindChild(armature,leftName);
if(left!=null)GetHandSlot(model,left,leftName,paths).OnlyTwoHanded=true;
}
var variants=_config.HandVariants;
if(variants==null||variants.Count==0)return;
foreach(var variant in variants){
if(variant.Mesh==null||string.IsNullOrEmpty(variant.Bone)||string.IsNullOrEmpty(variant.Hand))continue;
var hand=FindChild(armature,variant.Hand);
if(hand==null)continue;
var slot=GetHandSlot(model,hand,variant.Hand,paths);
if(slot.Unit<0.0001f)continue;
var bone=GetVariantBone(hand,variant.Bone);
// A hand copy tries the other character's hands first, then this one's. If neither has meshes for
// the hand, the variant mesh is used.
if(!variant.HandCopy||(!AddCharacterHand(bone,variant,slot,from)&&!AddCharacterHand(bone,variant,slot,paths)))
AddPart(bone,variant.Mesh,variant.Materials,Vector3.zero,Quaternion.identity,variant.HandUnit/slot.Unit);
}
AddGunPoints(model,armature,paths,_config.Muzzles,MuzzleName);
AddGunPoints(model,armature,paths,_config.Shells,ShellName);
AddGunPoints(model,armature,paths,_config.ChargeIndicators,ChargeName);
}

/// Replace a hand's own meshes with another character's.
void WearHand(Transform model,Transform armature,string name,PPRHD_ThirdPersonConfig.PreviewHands from,PPRHD_ThirdPersonConfig.PreviewHands paths){
var hand=FindChild(armature,name);
if(hand==null)return;
var slot=GetHandSlot(model,hand,name,paths);
if(slot.Unit<0.0001f||!AddHandMeshes(slot.Native,name,from,Vector3.zero,Quaternion.identity,slot.Unit))return;
slot.AlwaysHidden=slot.Hidden=true;
for(var i=0;i<slot.Renderers.Length;i++)slot.Renderers[i].forceRenderingOff=true;
slot.Worn=slot.Native.GetComponentsInChildren<Renderer>(true);
}

static bool AddCharacterHand(Transform bone,PPRHD_ThirdPersonConfig.HandVariant variant,HandSlot slot,PPRHD_ThirdPersonConfig.PreviewHands from){
return AddHandMeshes(bone,variant.Hand,from,variant.HandCopyPosition*(variant.HandUnit/slot.Unit),variant.HandCopyRotation,slot.Unit);
}

static bool AddHandMeshes(Transform parent,string hand,PPRHD_ThirdPersonConfig.PreviewHands from,Vector3 position,Quaternion rotation,float slotUnit){
if(from?.HandMeshes==null)return false;
var added=false;
foreach(var handMesh in from.HandMeshes){
if(handMesh.Mesh==null||handMesh.Hand!=hand)continue;
AddPart(parent,handMesh.Mesh,handMesh.Materials,position,rotation,handMesh.HandUnit/slotUnit);
added=true;
}
return added;
}

static void AddPart(Transform bone,Mesh mesh,Material[] materials,Vector3 position,Quaternion rotation,float scale){
var part=new GameObject(mesh.name).transform;
part.SetParent(bone,false);
part.SetLocalPositionAndRotation(position,rotation);
part.localScale=Vector3.one*scale;
part.gameObject.AddComponent<MeshFilter>().sharedMesh=mesh;
var renderer=part.gameObject.AddComponent<MeshRenderer>();
if(materials!=null)renderer.sharedMaterials=materials;
}

void AddGunPoints(Transform model,Transform armature,PPRHD_ThirdPersonConfig.PreviewHands paths,List<PPRHD_ThirdPersonConfig.Muzzle> points,string pointName){
if(points==null)return;
foreach(var point in points){
if(string.IsNullOrEmpty(point.Bone)||string.IsNullOrEmpty(point.Hand))continue;
var hand=FindChild(armature,point.Hand);
if(hand==null)continue;
var slot=GetHandSlot(model,hand,point.Hand,paths);
if(slot.Unit<0.0001f)continue;
var scale=point.HandUnit/slot.Unit;
var marker=new GameObject(pointName).transform;
marker.SetParent(GetVariantBone(hand,point.Bone),false);
marker.localPosition=point.Position*scale;
marker.localRotation=point.Rotation;
marker.localScale=Vector3.one*(point.Scale*scale);
}
}

public Transform GetMuzzle(bool otherHand)=>GetGunPoint(MuzzleName,otherHand);

public Transform GetShellPoint(bool otherHand)=>GetGunPoint(ShellName,otherHand);

public Transform GetChargeGun(bool otherHand){
var point=GetGunPoint(ChargeName,otherHand);
return point!=null?point.parent:null;
}

/// The named point on the shown prop of the aimed hand, or of the mirror.
Transform GetGunPoint(string pointName,bool otherHand){
if(otherHand){
for(var i=0;i<_mirrorCopies.Count;i++){
var point=ShownPoint(_mirrorCopies[i],pointName);
if(point!=null)return point;
}
return null;
}
if(_aimHand==null)return null;
foreach(var bone in _variantBones){
if(bone.parent!=_aimHand)continue;
var point=ShownPoint(bone,pointName);
if(point!=null)return point;
}
return null;
}

static Transform ShownPoint(Transform bone,string pointName){
if(bone==null||bone.localScale.x<NativeShownScale)return null;
return bone.Find(pointName);
}

HandSlot GetHandSlot(Transform model,Transform hand,string handName,PPRHD_ThirdPersonConfig.PreviewHands paths){
foreach(var existing in _hands){
if(existing.Hand==hand)return existing;
}
var native=new GameObject(_config.GetNativeBone(handName)).transform;
native.SetParent(hand,false);
var rendererPaths=handName=="hand.R"?paths.RightHand:handName=="hand.L"?paths.LeftHand:handName=="body"?paths.Body:null;
// Unit is the model-space length of the hand's local x unit. A variant scales by HandUnit/Unit, so
// a HandUnit of 1 on a hand with Unit 0.01 scales by 100.
var slot=new HandSlot{
Hand=hand,
Unit=model.InverseTransformVector(hand.TransformVector(Vector3.right)).magnitude,
Native=native,
Renderers=FindRenderers(model,rendererPaths)
};
_hands.Add(slot);
return slot;
}

/// A hidden bone under the hand for a prop variant, shared by name.
Transform GetVariantBone(Transform hand,string name){
foreach(var bone in _variantBones){
if(bone.parent==hand&&bone.name==name)return bone;
}
var created=new GameObject(name).transform;
created.SetParent(hand,false);
// A variant bone starts at zero scale and shows only when a hold scales it past 0.5.
created.localScale=Vector3.zero;
_variantBones.Add(created);
return created;
}

void ResetHandVariants(){
// Native hand meshes show again and every prop is hidden until a hold scales it.
for(var i=0;i<_hands.Count;i++)_hands[i].Native.localScale=Vector3.one;
for(var i=0;i<_variantBones.Count;i++)_variantBones[i].localScale=Vector3.zero;
}

static Renderer[] FindRenderers(Transform model,string[] paths){
var result=new List<Renderer>();
if(paths!=null){
foreach(var path in paths){
var found=model.Find(path);
var renderer=found!=null?found.GetComponent<Renderer>():null;
if(renderer!=null)result.Add(renderer);
}
}
return result.ToArray();
}

#endregion

#region Animator

bool CanAnimate=>_animator!=null&&_animator.isActiveAndEnabled&&_animator.runtimeAnimatorController!=null;

/// <summary>
/// During a transition the destination state counts, so a full-body state shows as entered as soon
/// as the transition into it starts.
/// </summary>
int StateId()=>(_animator.IsInTransition(0)?_animator.GetNextAnimatorStateInfo(0):_animator.GetCurrentAnimatorStateInfo(0)).shortNameHash;

void SetTrigger(int id){
if(CanAnimate)_animator.SetTrigger(id);
}

/// The child that holds a "root" bone.
public static Transform FindArmature(Transform model){
// Only direct children are checked.
foreach(Transform child in model){
if(child.Find("root")!=null)return child;
}
return null;
}

/// <summary>
/// Depth-first: the first match in child order wins.
/// </summary>
public static Transform FindChild(Transform parent,string name){
foreach(Transform child in parent){
if(child.name==name)return child;
var found=FindChild(child,name);
if(found!=null)return found;
}
return null;
}

static void SetLayer(Transform root,int layer){
root.gameObject.layer=layer;
foreach(Transform child in root)SetLayer(child,layer);
}

#endregion

#region Types

class HandSlot{
public Transform Hand;
public float Unit;
public Transform Native;
public Renderer[] Renderers;
public bool Hidden,AlwaysHidden,OnlyTwoHanded;

// Another character's hand meshes worn in its place.
public Renderer[] Worn=System.Array.Empty<Renderer>();
public bool WornHidden;
}

/// Damped spring: how a shot throws the barrel up and back.
struct Spring{
const float MaxStep=1f/240f;
const int MaxSteps=32;

public float Value,Velocity;

/// Add a flick reaching the given peak.
public void Kick(float peak,float omega,float damping){
// Kicks add to the velocity, so quick repeats stack. Callers clamp the stacked value, using
// RecoilMaxStack times the range or the body pitch and twist.
Velocity+=peak*omega*PeakGain(damping);
}

/// The velocity gain that makes a kick from rest peak at one.
static float PeakGain(float damping){
// Damping is held strictly between 0 and 1. That keeps the spring underdamped and the square root
// below away from zero.
damping=Mathf.Clamp(damping,0.01f,0.99f);
var decay=Mathf.Sqrt(1-damping*damping);
// From rest, a kick of velocity v peaks at v/omega times exp(-d*atan2(sqrt(1-d²),d)/sqrt(1-d²)),
// and this gain cancels that factor. With damping 0.5 the gain is about 1.83, so Kick(1,omega,0.5)
// adds about 1.83*omega of velocity and the value tops out near 1.
return Mathf.Exp(damping*Mathf.Atan2(decay,damping)/decay);
}

public void Step(float omega,float damping,float dt){
if(Value==0f&&Velocity==0f)return;
// Long frames are cut into substeps of at most 1/240 s, with no more than 32. A 0.05 s frame runs
// 12 steps, and a 0.2 s frame runs 32 steps of 0.00625 s.
var steps=Mathf.Clamp(Mathf.CeilToInt(dt/MaxStep),1,MaxSteps);
var step=dt/steps;
for(var i=0;i<steps;i++){
// The velocity is updated first, and the value then moves with the new velocity.
Velocity+=(-omega*omega*Value-2f*damping*omega*Velocity)*step;
Value+=Velocity*step;
}
// Tiny leftovers snap to exactly zero so the early return above catches the spring on later
// frames.
if(Mathf.Abs(Value)<0.00001f&&Mathf.Abs(Velocity)<0.0001f)Value=Velocity=0f;
}
}

/// One bone a clip moves: its data per take, the first pose the offsets are
/// measured from, and what the last frame put on it.
class ShotBoneSlot{
public Transform Bone;
public readonly PPRHD_ThirdPersonConfig.ShotBone[] Data=new PPRHD_ThirdPersonConfig.ShotBone[PPRHD_ThirdPersonModel.ShotTakes];
public readonly Vector3[] FirstPosition=new Vector3[PPRHD_ThirdPersonModel.ShotTakes];
public readonly Quaternion[] FirstRotation=new Quaternion[PPRHD_ThirdPersonModel.ShotTakes];
public readonly Vector3[] FirstScale=new Vector3[PPRHD_ThirdPersonModel.ShotTakes];
public readonly System.Collections.Generic.List<Transform>[] Parts=NewParts();
public Vector3 DeltaPosition;
public Quaternion DeltaRotation;
public Vector3 DeltaScale;
public bool Moved;
public Vector3 BasePosition;
public Quaternion BaseRotation;
public Vector3 BaseScale;
public Vector3 EndPosition;
public Quaternion EndRotation;
public Vector3 EndScale;
static System.Collections.Generic.List<Transform>[] NewParts(){
var result=new System.Collections.Generic.List<Transform>[PPRHD_ThirdPersonModel.ShotTakes];
for(var i=0;i<result.Length;i++)result[i]=new System.Collections.Generic.List<Transform>();
return result;
}
}

/// A hand posed by an empty-hand hold.
class EmptyHandSlot{
public Transform Hand;
public PPRHD_ThirdPersonConfig.HandHold Hold;
public readonly System.Collections.Generic.List<Transform> Parts=new System.Collections.Generic.List<Transform>();
}

/// One clip playing over the bones.
struct ShotRun{
public bool Active;

public int Take;
public bool Hold;
public float Time;
public float Speed;
public bool Mirrored;

// The run this one replaced, faded out over the blend.
public float Fade;
public int FadeTake;
public float FadeTime;
public float FadeSpeed;
public bool FadeMirrored;
}

enum SyringeStage{None,In,Stuck,Out}

#endregion
}
