using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;

/// <summary>
/// pencil ability whose end plays out instead of a plain hide, the pencil spins back in through its
/// Equip clip or is put away through the unequip clip while another weapon comes in
/// </summary>
public abstract class PPRHD_ability_pencil_base : PPRHD_ability_base
{
	[Inject] private IWeapons _pencilWeapons;
	[Inject] private Controls.IInput _pencilInput;

	protected abstract string UnequipClip { get; }


	[Header("End")]
	[Tooltip("seconds of the Equip clip the pencil spins from when the pencil comes back in hand")]
	[SerializeField] private float _spinFrom = 0.13333334f;
	[SerializeField] private float _spinBlend = 0.08f;

	[Tooltip("seconds of the blend into the unequip clip while another weapon comes in")]
	[SerializeField] private float _dropBlend = 0.06f;

	[SerializeField] protected Animator _animator;

	private static readonly int EquipState = Animator.StringToHash("Equip");
	private static readonly int EmissiveColor = Shader.PropertyToID("_EmissiveColor");


	public int DrawCount { get; private set; }
	public int HitCount { get; private set; }

	// the ability calls these right at the moment of the shot/hit, works for any draw/hit timing,
	// per use so spam melee is covered
	protected void CountDraw() => DrawCount++;
	protected void CountHit() => HitCount++;


	// length < 0 means not read yet, 0 means the clips are missing
	private float _equipLength = -1f;


	// end animation session, gone by the time the weapon is unlocked again or the ability starts,
	// drop is somewhere between these
	private enum EndState { None, Spin, Drop }

	private EndState _end;
	private float _endAt;
	private int _lockVersion;
	private PPRHD_WPN_Pencil _pencil;
	private int _unequipState;
	private float _unequipLength;

	private bool _lookPartsFound;
	private SkinnedMeshRenderer _griffith;
	private SkinnedMeshRenderer _wood;
	private float _griffithDefault;
	private Color _woodEmissionDefault;


	public bool IsEnding => _end != EndState.None;

	// some abilities will need their own flow and look
	protected virtual bool PlaysEnd => true;

	// a fast end gets hit by the next draw, the flow is rebuilt on top of the current pose, read it for the equip timing
	protected bool RestartedDuringEnd { get; private set; }

	public override void StartAbility()
	{
		// read before _end is cleared, otherwise a restart during an end would never be seen
		RestartedDuringEnd = _end != EndState.None;
		_end = EndState.None;
		base.StartAbility();
		// a new draw bumps the lock version, any later mismatch means this end flow no longer owns
		// the weapon and is dropped
		_lockVersion = WeaponManager.LockVersion;
		_pencil = _pencilWeapons.Get(PPRHD_weapon_type.Pencil) as PPRHD_WPN_Pencil;

		// the pencil already shows the griffith look when its own draw showed it,
		// keep that one
		CopyPencilLook(_pencil && WeaponManager.WeaponShownOnUnlock == _pencil);
	}

	protected override void EndFirstPersonObject()
	{
		// other effects hide it too (death psycho), show it and take it away here
		if (IsStoppingOnDeath || !hideWeapon || !PlaysEnd || !CanPlayEnd() || !WeaponManager.IsWeaponLocked || WeaponManager.LockVersion != _lockVersion)
		{
			base.EndFirstPersonObject();
			return;
		}

		if (_pencil && WeaponManager.WeaponShownOnUnlock == _pencil)
		{
			// bring it in by the Equip clip from its unequip phase state
			StartSpin();
			return;
		}

		// another weapon is coming in, take the griffith look away with the unequip clip
		StartDrop();
		// the other weapon is shown and unlocked right away so it comes up while the unequip clip
		// plays, the pencil object is hidden only when the drop finishes
		WeaponManager.ShowWeaponAndUnlockWeaponUse(false);
	}

	protected override void UnityUpdate()
	{
		if (_end == EndState.None)
		{
			return;
		}
		// another draw started while this one was ending, the flow is gone
		if (WeaponManager.LockVersion != _lockVersion || (_end == EndState.Spin && !WeaponManager.IsWeaponLocked))
		{
			FinishEnd();
			return;
		}

		if (_end == EndState.Drop)
		{
			if (UnityEngine.Time.time >= _endAt || DropEndsThisFrame())
			{
				FinishEnd();
			}
			return;
		}

		// pencil lost during the spin, keep the equip pose and let the other weapon bring itself up
		if (WeaponManager.WeaponShownOnUnlock != _pencil)
		{
			StartDrop();
			WeaponManager.ShowWeaponAndUnlockWeaponUse(false);
			return;
		}

		// spin done or cut short by fire, hand the pose back to base.cs
		if (UnityEngine.Time.time < _endAt && !_pencilInput.GetKeyDown(Controls.GameKey.FirePrimary) && !_pencilInput.GetKeyDown(Controls.GameKey.FireSecondary))
		{
			return;
		}

		FinishEnd();
		WeaponManager.ShowWeaponAndUnlockWeaponUse(false);

		// suppression ends this frame, the forced light state above starts next frame
		_pencil.ManualForceFpsPosition();
	}

	private void StartSpin()
	{
		_end = EndState.Spin;
		// the spin starts _spinFrom seconds into Equip, so only the rest of the clip is waited
		// for, e.g. 0.5 s clip from 0.1333 ends 0.3667 s from now
		_endAt = UnityEngine.Time.time + _equipLength - _spinFrom;
		_animator.CrossFadeInFixedTime(EquipState, _spinBlend, 0, _spinFrom);
	}

	private void StartDrop()
	{
		_end = EndState.Drop;
		// clip length plus 0.1 s is only the time limit, DropEndsThisFrame can end the drop sooner
		_endAt = UnityEngine.Time.time + _unequipLength + 0.1f;
		_animator.CrossFadeInFixedTime(_unequipState, _dropBlend, 0, 0);
	}

	// no end time set from the clip at all, wait for the unequip state to run its course,
	// the player can draw over all of this
	private bool DropEndsThisFrame()
	{
		// during the crossfade the target state is checked, so the drop counts from the moment the
		// blend starts
		AnimatorStateInfo info = _animator.IsInTransition(0)
			? _animator.GetNextAnimatorStateInfo(0)
			: _animator.GetCurrentAnimatorStateInfo(0);
		if (info.shortNameHash != _unequipState)
		{
			return false;
		}

		float playHead = info.normalizedTime * info.length;
		// a looping state never settles, wait for the next wrap
		if (info.loop)
		{
			return playHead + UnityEngine.Time.deltaTime >= info.length;
		}

		return playHead >= info.length;
	}

	private void FinishEnd()
	{
		_end = EndState.None;
		HideFirstPersonObject();
	}

	// death stops every ability and the game resolves the current pose on its own
	public override void StopOnDeath()
	{
		_end = EndState.None;
		base.StopOnDeath();
	}

	private bool CanPlayEnd()
	{
		if (!_animator || !_animator.isActiveAndEnabled)
		{
			// same thing as the clips missing, normal hide works
			return false;
		}

		ReadClipLengths();
		return _equipLength > 0 && _unequipLength > 0
			&& _animator.HasState(0, EquipState)
			&& _animator.HasState(0, _unequipState);
	}

	private void ReadClipLengths()
	{
		// clip lengths are read once, setting 0 first keeps a missing controller or Equip clip at
		// 0 so CanPlayEnd stays false without reading again
		if (_equipLength >= 0)
		{
			return;
		}

		_equipLength = 0;
		// the unequip state is looked up by the clip name, state and clip have to share
		// UnequipClip as their name
		_unequipState = Animator.StringToHash(UnequipClip);

		if (!_animator.runtimeAnimatorController)
		{
			return;
		}

		foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
		{
			if (clip.name == "Equip")
			{
				_equipLength = clip.length;
			}
			if (clip.name == UnequipClip)
			{
				_unequipLength = clip.length;
			}
		}
	}

	// keep the griffith look the pencil shows on unlock, paint it back to the default
	// whenever the weapon does not show it this draw
	private void CopyPencilLook(bool fromPencil)
	{
		// parts are matched by name to the pencil weapon renderers, if the pencil is not found yet
		// the lookup runs again on the next start
		if (!_lookPartsFound && _pencil && _animator)
		{
			_lookPartsFound = true;
			SkinnedMeshRenderer[] meshes = _animator.GetComponentsInChildren<SkinnedMeshRenderer>(true);
			foreach (SkinnedMeshRenderer mesh in meshes)
			{
				if (_pencil.skinnedMeshRenderer && mesh.name == _pencil.skinnedMeshRenderer.name)
				{
					_griffith = mesh;
				}
				if (_pencil.woodPartShiny && mesh.name == _pencil.woodPartShiny.name)
				{
					_wood = mesh;
				}
			}

			if (_griffith)
			{
				// defaults come from the ability prefab before anything is copied, painting back
				// restores them
				_griffithDefault = _griffith.GetBlendShapeWeight(0);
			}
			if (_wood)
			{
				_woodEmissionDefault = _wood.sharedMaterial.GetColor(EmissiveColor);
			}
		}

		if (_griffith)
		{
			_griffith.SetBlendShapeWeight(0, fromPencil ? _pencil.skinnedMeshRenderer.GetBlendShapeWeight(0) : _griffithDefault);
		}
		if (_wood)
		{
			// .material gives this renderer its own copy, the shared default color stays as read
			_wood.material.SetColor(EmissiveColor, fromPencil ? _pencil.woodPartShiny.sharedMaterial.GetColor(EmissiveColor) : _woodEmissionDefault);
		}
	}
}
