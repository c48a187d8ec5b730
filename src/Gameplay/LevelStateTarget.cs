/*
 * Tracks one level objective: it resolves the relevant component and a category from a GameObject,
 * then keeps reactive availability, visibility and distance values for UI and state logic.
 * Availability is only ever switched off by completion checks, except for groups, whose value
 * follows their sub-targets; Enable and Load switch it back on. Groups create a child target for
 * each member object and follow additions and removals through subscriptions. Disable tears those
 * subscriptions down. Only the state id, availability and the object's Guid are saved.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using Characters;
using Extensions;
using UniRx;
using UnityEngine;

namespace Gameplay
{
	[System.Serializable]
	public class LevelStateTarget
	{
		/// <summary>
		/// Load reads only IsAvailable from this snapshot; StateId and Guid are written by Save but
		/// not used by Load.
		/// </summary>
		[System.Serializable]
		public class Saved
		{
			public int StateId;
			public bool IsAvailable;
			public string Guid;
		}
		
		public enum Type
		{
			None,
			Other,
			Button,
			Door,
			PickupSpawner,
			Grabbable,
			Trigger,
			Empty,
			Key,
			Group,
			Enemy,
			EnemySpawner,
			Pickup,
			Coin,
		}
		
		[SerializeField] private int _stateId;
		[SerializeField] private GameObject _object;
		[SerializeField] private Component _target;
		[SerializeField] private Type _type;
		
		/// <summary>
		/// When true, the type is recomputed from the resolved component; when false, the
		/// serialized type is kept.
		/// </summary>
		[SerializeField] private bool _setTypeAutomatically = true;
		[SerializeField] private Type _typeToApply;
		
		[SerializeField] private string _hint;
		[SerializeField] private bool _allowAutoSwitchToNextState;
		
		[SerializeField] private ReactiveProperty<bool> _isAvailable = new ReactiveProperty<bool>(true);
		[SerializeField] private ReactiveProperty<bool> _isVisible = new ReactiveProperty<bool>(true);
		[SerializeField] private ReactiveProperty<int> _distanceToPlayer = new ReactiveProperty<int>();
		
		private Collider _collider;
		private ITargetsGroup _targetsGroup;
		/// <summary>
		/// Holds the sub-target subscriptions; Disable disposes it and replaces it so that new
		/// subscriptions can be added.
		/// </summary>
		private CompositeDisposable _disposables = new CompositeDisposable();
		private ReactiveCollection<LevelStateTarget> _subTargets = new ReactiveCollection<LevelStateTarget>();
		private string _guid;

		/// <summary>
		/// Set once a target has been seen, so a target that was never found is not switched off,
		/// while one that later disappears is.
		/// </summary>
		private bool _onceInitialized;
		
		public int StateId
		{
			get => _stateId;
			set => _stateId = value;
		}
		
		public GameObject Object => _object;
		
		/// <summary>
		/// Computed on first read and cached via ??=; string.Empty is also cached when the object
		/// has no IdentifiedObject.
		/// </summary>
		public string Guid => _guid ??= Object && Object.TryGetComponent(out Saves.IdentifiedObject saveable) ? saveable.Guid : string.Empty;
		
		public Component Target => _target;
		
		public Type TargetType => _type;
		
		public Transform Transform => _target != null ? _target.transform : _object != null ? _object.transform : null;
		
		public bool IsAvailable => _isAvailable.Value;
		
		/// <summary>
		/// True when there is no target, when a grabbable is currently held, when a pickup spawner
		/// has no spawned pickups, or when an AI spawner has no living enemy.
		/// </summary>
		public bool IsHidden => Target == null
		                        || Target is PPRHD_Grabbable {meGrabbed: true}
		                        || Target is PPRHD_pickup_spawner {spawnedPickups: {Count: 0}}
		                        || Target is PPRHD_AI_Spawner {AliveEnemy: null};
		
		public IReadOnlyReactiveProperty<bool> IsAvailableRx => _isAvailable;

		public IReadOnlyReactiveProperty<bool> IsVisible => _isVisible;
		
		public bool IsSubTarget { get; private set; }

		public bool IsDynamicallyCreated { get; private set; }

		public IReadOnlyReactiveProperty<int> Distance => _distanceToPlayer;

		public bool AllowAutoSwitchToNextState => _allowAutoSwitchToNextState;

		public string Hint => _hint;

		/// <summary>
		/// Uses the object's center when an object is set; otherwise it uses the resolved
		/// Transform's position.
		/// </summary>
		public Vector3 Position => _object != null ? _object.GetObjectCenter() : Transform.position;

		public bool HasSubTargets => _targetsGroup != null || _target != null && _target.TryGetComponent(out ITargetsGroup _);

		/// <summary>
		/// On the first read for a group, this resolves the group component and subscribes to its
		/// members; later reads return the cached collection. Disable clears the group reference,
		/// so the next read subscribes again.
		/// </summary>
		public IReadOnlyReactiveCollection<LevelStateTarget> SubTargets
		{
			get
			{
				if (_targetsGroup != null || !HasSubTargets)
					return _subTargets;
				_target.TryGetComponent(out _targetsGroup);
				SubscribeOnSubTargets(_targetsGroup.SubTargets);
				return _subTargets;
			}
		}

		private void SubscribeOnSubTargets(IReadOnlyReactiveCollection<GameObject> targets)
		{
			void AddTarget(GameObject gameObject)
			{
				// Duplicates are skipped by comparing objects, so seeding from the current members
				// and then receiving add events never yields two children for one object.
				if (_subTargets.Any(s => s.Object == gameObject))
					return;
				// Children are flagged as sub-targets and as dynamically created, and they inherit
				// this target's state id.
				var subTarget = new LevelStateTarget(_stateId, gameObject, true, true);
				subTarget.UpdateAvailability();
				_subTargets.Add(subTarget);
			}
			
			foreach (var target in targets)
				AddTarget(target);
			targets.SubscribeOnAdd(AddTarget).AddTo(_disposables);
			targets.SubscribeOnRemove(gameObject =>
			{
				var subTarget = _subTargets.FirstOrDefault(s => s.Object == gameObject);
				if (subTarget != null)
				{
					// The removed child is disabled with its own children and subscriptions before
					// it leaves the collection.
					subTarget.Disable(true);
					_subTargets.Remove(subTarget);
				}
			}).AddTo(_disposables);
		}

		public LevelStateTarget(int stateId = 0)
		{
			_stateId = stateId;
		}
		
		/// <summary>
		/// Resolves the target and type immediately, unlike the parameterless constructor, which
		/// leaves the object unset.
		/// </summary>
		public LevelStateTarget(int stateId, GameObject gameObject, bool isSubTarget = false, bool isDynamicallyCreated = true)
		{
			_stateId = stateId;
			_object = gameObject;
			IsSubTarget = isSubTarget;
			IsDynamicallyCreated = isDynamicallyCreated;
			
			InitTarget();
		}
		
		private void InitTypeToApply()
		{
			// In automatic mode this re-resolves the target; otherwise it copies the current type
			// into _typeToApply, which ApplyType writes back.
			if (_setTypeAutomatically)
				InitTarget();
			else
				_typeToApply = _type;
		}
		
		private void ApplyType()
		{
			_type = _typeToApply;
		}
		
		private void InitTarget()
		{
			_target = GetTarget();
			var type = GetTargetType();
			if (_setTypeAutomatically)
				_type = type;
		}
		
		/// <summary>
		/// Returns true only when the resolved component changed and the target was re-initialized;
		/// otherwise it refreshes the type in automatic mode and returns false.
		/// </summary>
		public bool OnValidate()
		{
			if (_target == null || _target.gameObject != _object)
			{
				if (GetTarget() != _target)
				{
					InitTarget();
					return true;
				}
			}
			if (_setTypeAutomatically)
				_type = GetTargetType();
			
			return false;
		}
		
		/// <summary>
		/// Checks run in priority order, so an object with both an agent and a door resolves to the
		/// agent's health. With no matching component, the object's transform is returned, so a set
		/// object always yields a target.
		/// </summary>
		private Component GetTarget()
		{
			if (_object == null)
				return null;
			if (_object.TryGetComponent(out IAgent agent))
				return agent.Health;
			if (_object.TryGetComponent(out ITargetsGroup group))
				return (Component)group;
			if (_object.TryGetComponent(out MELDEVO_button button))
				return button;
			if (_object.TryGetComponent(out PPRHD_Door door))
				return door;
			if (_object.TryGetComponent(out PPRHD_ItemPickup itemPickup))
				return itemPickup;
			if (_object.TryGetComponent(out PPRHD_pickup_spawner pickupSpawner))
				return pickupSpawner;
			if (_object.TryGetComponent(out PPRHD_AI_Spawner aiSpawner))
				return aiSpawner;
			if (_object.TryGetComponent(out MELDEVO_Trigger trigger))
				return trigger;
			if (_object.TryGetComponent(out PPRHD_Grabbable grabbable))
				return grabbable;
			if (_object.TryGetComponent(out ILevelTarget levelTarget))
				return (Component)levelTarget;
			return _object.transform;
		}
		
		/// <summary>
		/// The group case comes first so that a group component that also matches another case is
		/// still reported as Group. Empty results only when there is no target at all; the
		/// transform fallback maps to Other. Key, Coin and None are never produced here.
		/// </summary>
		private Type GetTargetType()
		{
			switch (_target)
			{
				case ITargetsGroup _:
					return Type.Group;
				case MELDEVO_button _: 
					return Type.Button;
				case PPRHD_AI_Health _: 
					return Type.Enemy;
				case PPRHD_Door _: 
					return Type.Door;
				case PPRHD_ItemPickup _: 
					return Type.Pickup;
				case PPRHD_pickup_spawner _: 
					return Type.PickupSpawner;
				case PPRHD_AI_Spawner _: 
					return Type.EnemySpawner;
				case MELDEVO_Trigger _: 
					return Type.Trigger;
				case PPRHD_Grabbable _: 
					return Type.Grabbable;
				case ILevelTarget _:
					return Type.Other;
				default:
					return _target == null ? Type.Empty : Type.Other;
			}
		}

		public void Update(IPlayer player)
		{
			// Unavailable targets are skipped, and the availability check may switch this target
			// off before any distance or visibility work.
			if (!IsAvailable || !UpdateAvailability())
				return;

			if (_type == Type.Empty)
			{
				_distanceToPlayer.Value = 0;
				_isVisible.Value = false;
				return;
			}
			
			// Distance is reported in steps of three world units, rounded: for example, 10 units
			// gives 3.33, which rounds to 3.
			_distanceToPlayer.Value = Mathf.RoundToInt(Vector3.Distance(player.Position, Position) / 3f);
			
			// The ray aims inside the target's own collider, so that collider is not an obstacle.
			if (_collider == null && Transform != null)
				Transform.TryGetComponentInChildren(out _collider);
			// An empty array means no collider is excluded when the target has no collider in its
			// children.
			var ignoredColliders = _collider == null
				? new Collider[]{}
				: new[] {_collider};
			_isVisible.Value = !PPRHD_player_camera.HasObstaclesBetween(player.Position, Position, null, ignoredColliders);

			ShowPath(player);
		}

		private void ShowPath(IPlayer player)
		{
		}
		
		public bool UpdateAvailability()
		{
			// Re-creates the collections if they are null, so the group and Disable logic below
			// can rely on them.
			if (_subTargets == null)
				_subTargets = new ReactiveCollection<LevelStateTarget>();
			if (_disposables == null)
				_disposables = new CompositeDisposable();
			if (Target == null)
			{
				if (_onceInitialized && IsAvailable)
				{
					_isAvailable.Value = false;
					return false;
				}
			}
			else if (!_onceInitialized)
				_onceInitialized = true;

			// An ILevelTarget that reports an interaction ends availability, whatever its
			// category.
			if (Target is ILevelTarget levelTarget)
				if (levelTarget.WasInteracted && IsAvailable)
				{
					_isAvailable.Value = false;
					return false;
				}
			

			// Each guarded case matches a finished objective, such as a one-use button that was
			// used or a spawner whose enemies are all dead; an Empty sub-target is always switched
			// off.
			switch (TargetType)
			{
				case Type.Button when Target is MELDEVO_button {Used: true, UseOnce: true}:
				case Type.Door when Target is PPRHD_Door {IsOpened: true}:
				case Type.PickupSpawner when Target is PPRHD_pickup_spawner {SpawnedOnce: true, spawnedPickups: {Count: 0}}:
				case Type.EnemySpawner when Target is PPRHD_AI_Spawner {AllDead: true}:
				case Type.Enemy when Target is PPRHD_AI_Health {IsDead: true}:
				case Type.Trigger when Target is MELDEVO_Trigger {TriggerOnce: true, IsTriggeredOnce: true}:
				case Type.Empty when IsSubTarget:
					_isAvailable.Value = false;
					break;
				case Type.Group:
					// Groups are evaluated only after SubTargets has been read at least once,
					// because that read is what resolves _targetsGroup.
					if (_targetsGroup != null)
					{
						foreach (var target in SubTargets)
							target.UpdateAvailability();
						// A group with no members stays available, and one with any available
						// child is available; three children that are all switched off make it
						// unavailable.
						_isAvailable.Value = SubTargets.Count == 0 || SubTargets.Any(t => t.IsAvailable);
					}
					break;
			}
			
			return IsAvailable;
		}
		
		public void Enable()
		{
			_isAvailable.Value = true;
		}
		
		/// <summary>
		/// Passing false tears down the children and subscriptions but keeps availability values,
		/// and the same flag is passed down to each child.
		/// </summary>
		public void Disable(bool changeAvailability = true)
		{
			if (changeAvailability)
				_isAvailable.Value = false;
			if (_subTargets.Count > 0)
			{
				foreach (var target in _subTargets)
					target.Disable(changeAvailability);
				_subTargets.Clear();
			}
			_targetsGroup = null;
			_disposables?.Dispose();
			_disposables = new CompositeDisposable();
		}
		
		public Saved Save()
		{
			return new Saved
			{
				StateId = _stateId,
				IsAvailable = _isAvailable.Value,
				Guid = Guid
			};
		}
		
		public void Load(Saved saved)
		{
			// A missing snapshot counts as available.
			_isAvailable.Value = saved != null ? saved.IsAvailable : true;
		}
	}
}
