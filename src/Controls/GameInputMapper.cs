/*
 * Binds game actions to Rewired controller maps and lets the player rebind them interactively.
 * Remap records the key, source and completion callback, then StartListeningToKeys starts one
 * Rewired InputMapper per matching controller type. OnInputMapped removes duplicate and clashing
 * assignments. A finished mapping, a mapper stop, an error or a disconnect of the remapped source
 * all end in StopRemap, which clears the mappers, saves, resets the remap state and fires the
 * callback. Reset and ResetKey restore bindings from fresh map instances, and every key whose
 * bindings change is published on OnMapChanged. Localization tags naming a key or combo are turned
 * into action glyph tags.
 */
using Cysharp.Threading.Tasks;
using Features;
using Localization;
using Rewired;
using UnityEngine;
using UniRx;
using Zenject;
using System.Collections.Generic;
using System.Linq;
using System;
using Extensions;

namespace Controls
{
	public class GameInputMapper : IGameInputMapper, ILocalizationTagHandler, IDisposable
	{
		/// <summary>
		/// Set by the constructor and cleared by Dispose; constructing a second mapper overwrites
		/// it.
		/// </summary>
		public static IGameInputMapper Instance { get; private set; }
		
		/// <summary>
		/// Holds GameKey.None whenever no remap is in progress; StopRemap puts it back to None.
		/// </summary>
		public IReadOnlyReactiveProperty<GameKey> CurrentMappingKey => _currentMappingKey;
		public GameInputSource CurrentMappingSource { get; private set; }

		[Inject] private IInput _input;
		[Inject] private IUINotification _uiNotification;
		[Inject] private IFeaturesAvailabilityService _features;

		private readonly ReactiveProperty<GameKey> _currentMappingKey = new();
		/// <summary>
		/// Invoked once by StopRemap when the current remap ends, then cleared.
		/// </summary>
		private Action _currentMappingCallback;
		
		/// <summary>
		/// Mappers started by the current remap; ClearInputMappers clears each one and empties the
		/// list.
		/// </summary>
		private readonly List<InputMapper> _inputMappers = new();

		private static readonly ControllerType[] _controllers = new[]
		{
			ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick
		};

		/// <summary>
		/// Pairs each wheel weapon key with its former keyboard default, which
		/// MigrateLegacyScrollWheel strips from keyboard maps.
		/// </summary>
		private static readonly (GameKey key, KeyCode oldDefault)[] _wheelWeaponKeys = new[]
		{
			(GameKey.PrevWeapon, KeyCode.LeftBracket),
			(GameKey.NextWeapon, KeyCode.RightBracket),
		};

		/// <summary>
		/// Element ids of the mouse X and Y axes, which ApplyMouseWheelExclusive leaves alone so
		/// only the other mouse axes are toggled.
		/// </summary>
		private const int MouseXElementId = 0;
		private const int MouseYElementId = 1;

		private readonly Subject<GameKey> _onMapChanged = new();
		/// <summary>
		/// Element identifier names refused by IsElementAllowedCallback; an element whose
		/// identifier name is empty cannot be bound.
		/// </summary>
		private readonly List<string> _notAllowedKeys = new() { "" };
		/// <summary>
		/// An empty array means no restriction, so every mouse wheel axis stays enabled.
		/// </summary>
		private GameKey[] _mouseWheelExclusiveKeys = System.Array.Empty<GameKey>();

		/// <summary>
		/// Descriptive names allowed to share an element with other actions; conflict removal in
		/// OnInputMapped and ResetKey never deletes them.
		/// </summary>
		private static readonly HashSet<string> _sharedKeys = new HashSet<string> { "ZoomIn", "ZoomOut" };

		private IEnumerable<ControllerMap> ControllerMaps => GameInput.RewiredPlayer.controllers.maps.GetAllMaps();
		/// <summary>
		/// Element maps from every controller map whose source is either the one being remapped or
		/// the currently active input source.
		/// </summary>
		private IEnumerable<ActionElementMap> ElementMaps => ControllerMaps
			.Where(
				m => m.controllerType.ToInputSource() == CurrentMappingSource
				     || m.controllerType.ToInputSource() == _input.InputSource.Value
			)
			.SelectMany(m => m.GetElementMaps());

		public IObservable<GameKey> OnMapChanged => _onMapChanged;

		/// <summary>
		/// Each combo tag renders as the glyphs of its two keys joined by " + ".
		/// </summary>
		private static readonly (string tag, GameKey key1, GameKey key2)[] _combos =
		{
			("slide",        GameKey.MovementForward, GameKey.Crouch),
			("dash",         GameKey.MovementForward, GameKey.Kick),
			("crouch_jump",  GameKey.Crouch,          GameKey.Jump),
		};

		public GameInputMapper()
		{
			Instance = this;
			Init();
		}

		/// <summary>
		/// Runs in the background, so the constructor returns before Rewired is ready and before
		/// the disconnect handler is subscribed. User data must be loaded before the migration so
		/// that it edits the player's saved maps.
		/// </summary>
		private async void Init()
		{
			await UniTask.WaitUntil(() => ReInput.isReady);
			ReInput.userDataStore.Load();
			MigrateLegacyScrollWheel();
			ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
		}

		/// <summary>
		/// Runs once per startup and is idempotent: after the legacy wheel bindings are gone,
		/// changed stays false and nothing else is touched or saved.
		/// </summary>
		private void MigrateLegacyScrollWheel()
		{
			var legacyAction = GameAxis.ScrollWheel.ToString();
			bool changed = false;

			foreach (var map in ControllerMaps.Where(m =>
				m.controllerType == ControllerType.Mouse && m.categoryId > 0))
			{
				var legacyEms = map.GetElementMapsWithAction(legacyAction);
				if (legacyEms.Length == 0)
					continue;

				foreach (var em in legacyEms)
					map.DeleteElementMap(em.id);
				changed = true;

				// A new instance of the configured map for this controller, category and layout
				// serves as the source of default bindings to copy.
				var gameplayMap = ReInput.mapping.GetControllerMapInstance(
					map.controller, map.categoryId, map.layoutId);
				if (gameplayMap == null)
					continue;

				foreach (var (weaponKey, _) in _wheelWeaponKeys)
				{
					foreach (var source in gameplayMap.ElementMapsWithAction(weaponKey.ToString()))
					{
						// Copies the default weapon wheel bindings into the player's mouse map so
						// the removed legacy wheel action is replaced.
						map.CreateElementMap(new ElementAssignment(
							map.controllerType,
							source.elementType,
							source.elementIdentifierId,
							source.axisRange,
							source.keyCode,
							source.modifierKeyFlags,
							source.actionId,
							source.axisContribution,
							source.invert));
					}
				}
			}

			if (!changed)
				return;

			// Only after a migration happened are the old bracket defaults removed, so a player's
			// later bracket binding with modifiers, or a non-migrated profile, is left intact.
			foreach (var map in ControllerMaps.Where(m =>
				m.controllerType == ControllerType.Keyboard && m.categoryId > 0))
			{
				foreach (var (weaponKey, oldDefault) in _wheelWeaponKeys)
				{
					var stale = map.ElementMapsWithAction(weaponKey.ToString())
						.Where(em => em.keyCode == oldDefault && !em.hasModifiers)
						.ToList();
					foreach (var em in stale)
						map.DeleteElementMap(em.id);
				}
			}

			Save();
		}

		/// <summary>
		/// Two element maps clash when they use the same element id; for two axes they clash unless
		/// they use opposite halves. Example: wheel Positive against wheel Negative gives false,
		/// Full against Positive gives true. An axis against a button with the same id counts as a
		/// clash.
		/// </summary>
		private static bool SharesElement(ActionElementMap a, ActionElementMap b)
		{
			if (a.elementIdentifierId != b.elementIdentifierId)
				return false;
			if (a.elementType != ControllerElementType.Axis || b.elementType != ControllerElementType.Axis)
				return true;
			return a.axisRange == AxisRange.Full || b.axisRange == AxisRange.Full || a.axisRange == b.axisRange;
		}

		/// <summary>
		/// A disconnect only cancels the remap when the lost controller belongs to the source being
		/// remapped.
		/// </summary>
		private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
		{
			if (_currentMappingKey.Value == GameKey.None) return;
			if (args.controllerType.ToInputSource() != CurrentMappingSource) return;
			StopRemap();
		}

		/// <summary>
		/// Gamepad groups omit the four directional movement keys; the third person keys appear
		/// only when that feature is available, and the weapons group is always yielded last for
		/// both sources.
		/// </summary>
		public IEnumerable<GameKeysMapGroup> GetMapGroups(GameInputSource source)
		{
			if (source == GameInputSource.Gamepad)
			{
				yield return new GameKeysMapGroup
				{
					Name = "ui_movement",
					Keys = new GameKey[] { GameKey.Crouch, GameKey.Jump }
				};

				var gameplayKeys = new List<GameKey>
				{
					GameKey.LoreMap, GameKey.Map, GameKey.Use, GameKey.Flashlight,
					GameKey.Kick, GameKey.StunGrenade, GameKey.Erase, GameKey.Heal,
					GameKey.Targets, GameKey.HideUI, GameKey.Emote,
				};
				if (_features.IsAvailable(FeatureType.ThirdPerson))
				{
					gameplayKeys.Add(GameKey.ThirdPerson);
					gameplayKeys.Add(GameKey.SwapShoulder);
				}
				yield return new GameKeysMapGroup { Name = "Gameplay", Keys = gameplayKeys.ToArray() };
			}
			else
			{
				yield return new GameKeysMapGroup
				{
					Name = "ui_movement",
					Keys = new GameKey[]
					{
						GameKey.MovementForward, GameKey.MovementLeft, GameKey.MovementBackward,
						GameKey.MovementRight, GameKey.Crouch, GameKey.Jump,
					}
				};

				var gameplayKeys = new List<GameKey>
				{
					GameKey.LoreMap, GameKey.Map, GameKey.Use, GameKey.Flashlight,
					GameKey.Kick, GameKey.StunGrenade, GameKey.Erase, GameKey.Heal,
					GameKey.Targets, GameKey.HideUI, GameKey.Emote,
				};
				if (_features.IsAvailable(FeatureType.ThirdPerson))
				{
					gameplayKeys.Add(GameKey.ThirdPerson);
					gameplayKeys.Add(GameKey.SwapShoulder);
				}
				yield return new GameKeysMapGroup
				{
					Name = "Gameplay",
					Keys = gameplayKeys.ToArray()
				};
			}

			yield return new GameKeysMapGroup
			{
				Name = "ui_weapons",
				Keys = new GameKey[]
				{
					GameKey.FirePrimary, GameKey.FireSecondary, GameKey.PrevUsedWeapon,
					GameKey.Pistol, GameKey.Shotgun, GameKey.MachineGun, GameKey.RailGun,
					GameKey.RocketLauncher, GameKey.Nuke, GameKey.Pencil,
					GameKey.PrevWeapon, GameKey.NextWeapon, GameKey.WeaponWheel
				}
			};
		}

		/// <summary>
		/// Several keys can share one Rewired action name, so maps are found by action name and
		/// then filtered by the key's own name. A None source is resolved from the last active
		/// controller, and with no controller nothing is yielded. For gamepads only the last active
		/// pad's maps count. Results are produced lazily.
		/// </summary>
		private IEnumerable<Map> GetMapsFor(GameKey key, GameInputSource source)
		{
			var originalKeyName = key.ToString();
			var action = key.GetKeyName();
			var controller = _input.GetLastActiveControllerBySource(source) ?? _input.LastActiveController;

			if (source == GameInputSource.None)
			{
				if (controller == null)
					yield break;
				source = controller.type.ToInputSource();
			}
			
			foreach (var controllerMap in ControllerMaps)
			{
				var controllerSource = controllerMap.controllerType.ToInputSource();
				
				if (controllerSource != source)
					continue;

				if (controllerSource == GameInputSource.Gamepad && controllerMap.controller != controller)
					continue;

				foreach (var map in controllerMap.ElementMapsWithAction(action))
				{
					//if some keys have the same Action name we should filter them
					if (map.actionDescriptiveName != originalKeyName)
						continue;
					
					yield return new Map
					{
						Key = key,
						ControllerType = controllerMap.controllerType,
						ActionElementMap = map,
					};
				}
			}
		}
		
		/// <summary>
		/// Returns the first binding, or FirstOrDefault's default when the key has no binding for
		/// that source.
		/// </summary>
		public Map GetMapFor(GameKey key, GameInputSource source = GameInputSource.None)
		{
			return GetMapsFor(key, source).FirstOrDefault();
		}

		/// <summary>
		/// Requests for a source other than the active one are dropped silently: no remap starts
		/// and onComplete is never called.
		/// </summary>
		public void Remap(GameKey key, GameInputSource inputSource, Action onComplete)
		{
			if (_input.InputSource.Value != inputSource)
				return;

			CurrentMappingSource = inputSource;
			
			_currentMappingKey.Value = key;
			_currentMappingCallback = onComplete;

			StartListeningToKeys();
		}

		/// <summary>
		/// The flag only chooses the notification text; defaults are reloaded for keyboard, mouse
		/// and joystick alike and every key is announced as changed.
		/// </summary>
		public void Reset(bool keyboard)
		{
			foreach (var controllerType in _controllers)
			{
				GameInput.RewiredPlayer.controllers.maps.LoadDefaultMaps(controllerType);
			}
			
			Save();

			foreach (var key in GameInput.AllKeys)
			{
				_onMapChanged.OnNext(key);
			}

			if (keyboard)
				_uiNotification.Show("all_maps_reseted_keyboard".Localized());
			else
				_uiNotification.Show("all_maps_reseted_gamepad".Localized());
		}

		/// <summary>
		/// Restores one key's default bindings in each category map of the source. The Pause check
		/// runs before anything is deleted, so a refused reset changes nothing. Current bindings
		/// are removed from every visited category map, including maps with no default for this
		/// key. Other actions on the default's element are then deleted, the default is recreated,
		/// the maps are saved and each affected key is announced.
		/// </summary>
		public void ResetKey(GameKey key, GameInputSource source)
		{
			// Ignores requests during a remap and during the frame it stopped and the following
			// frame.
			if (IsMappingOrJustStopped)
				return;

			if (_input.InputSource.Value != source)
				return;

			var controller = _input.GetLastActiveControllerBySource(source) ?? _input.LastActiveController;
			if (controller == null)
				return;

			var actionName = key.GetKeyName();
			var actionDescName = key.ToString();
			var pauseDescName = GameKey.Pause.ToString();

			var resets = new List<(ControllerMap globalMap, List<ActionElementMap> defaults)>();
			var seenCategories = new List<ControllerMap>();

			foreach (var controllerMap in ControllerMaps)
			{
				var controllerSource = controllerMap.controllerType.ToInputSource();

				if (controllerSource != source)
					continue;

				if (controllerSource == GameInputSource.Gamepad && controllerMap.controller != controller)
					continue;

				// Maps in category 0 or without a controller are neither reset nor cleared.
				if (controllerMap.categoryId <= 0 || controllerMap.controller == null)
					continue;

				seenCategories.Add(controllerMap);

				var gameplayMap = ReInput.mapping.GetControllerMapInstance(
					controllerMap.controller, controllerMap.categoryId, controllerMap.layoutId);
				if (gameplayMap == null)
					continue;

				var defaults = gameplayMap.ElementMapsWithAction(actionName)
					.Where(em => em.actionDescriptiveName == actionDescName)
					.ToList();
				if (defaults.Count == 0)
					continue;

				resets.Add((controllerMap, defaults));
			}

			if (resets.Count == 0)
				return;

			// Refuse the reset if restoring the default would conflict with Pause.
			foreach (var (globalMap, defaults) in resets)
			{
				foreach (var defEm in defaults)
				{
					var pauseConflict = globalMap.AllMaps.Any(
						em => em.actionDescriptiveName == pauseDescName && SharesElement(em, defEm));
					if (pauseConflict)
					{
						_uiNotification.Show("cant_reset_pause_conflict".Localized());
						return;
					}
				}
			}

			var changedKeys = new HashSet<GameKey> { key };

			foreach (var controllerMap in seenCategories)
			{
				var existing = controllerMap.ElementMapsWithAction(actionName)
					.Where(em => em.actionDescriptiveName == actionDescName)
					.ToList();
				foreach (var em in existing)
					controllerMap.DeleteElementMap(em.id);
			}

			foreach (var (globalMap, defaults) in resets)
			{
				foreach (var defEm in defaults)
				{
					var conflicts = globalMap.AllMaps
						.Where(em => SharesElement(em, defEm)
						             && em.actionDescriptiveName != actionDescName
						             && !_sharedKeys.Contains(em.actionDescriptiveName))
						.ToList();
					foreach (var em in conflicts)
					{
						// Conflicting bindings whose names are not GameKeys are still deleted but
						// not announced.
						if (Enum.TryParse<GameKey>(em.actionDescriptiveName, out var conflictKey))
							changedKeys.Add(conflictKey);
						globalMap.DeleteElementMap(em.id);
					}

					var assignment = new ElementAssignment(
						globalMap.controllerType,
						defEm.elementType,
						defEm.elementIdentifierId,
						defEm.axisRange,
						defEm.keyCode,
						defEm.modifierKeyFlags,
						defEm.actionId,
						defEm.axisContribution,
						defEm.invert);

					globalMap.CreateElementMap(assignment);
				}
			}

			Save();

			foreach (var changedKey in changedKeys)
			{
				_onMapChanged.OnNext(changedKey);
			}
		}

		/// <summary>
		/// A key counts as default when, in every category map of the source, it has the same
		/// number of bindings as the fresh instance and each default binding has a current one with
		/// equal element, contribution, range, key code and modifiers. With no controller it
		/// reports true.
		/// </summary>
		public bool IsKeyDefault(GameKey key, GameInputSource source)
		{
			var controller = _input.GetLastActiveControllerBySource(source) ?? _input.LastActiveController;
			if (controller == null)
				return true;

			var action = key.GetKeyName();
			var actionDescName = key.ToString();

			foreach (var controllerMap in ControllerMaps)
			{
				var controllerSource = controllerMap.controllerType.ToInputSource();

				if (controllerSource != source)
					continue;

				if (controllerSource == GameInputSource.Gamepad && controllerMap.controller != controller)
					continue;

				if (controllerMap.categoryId <= 0 || controllerMap.controller == null)
					continue;

				var gameplayMap = ReInput.mapping.GetControllerMapInstance(
					controllerMap.controller, controllerMap.categoryId, controllerMap.layoutId);
				if (gameplayMap == null)
					continue;

				var defaults = gameplayMap.ElementMapsWithAction(action)
					.Where(em => em.actionDescriptiveName == actionDescName)
					.ToList();
				var current = controllerMap.ElementMapsWithAction(action)
					.Where(em => em.actionDescriptiveName == actionDescName)
					.ToList();

				if (current.Count != defaults.Count)
					return false;

				foreach (var defEm in defaults)
				{
					bool hasMatch = current.Any(em =>
						em.elementIdentifierId == defEm.elementIdentifierId &&
						em.axisContribution == defEm.axisContribution &&
						em.axisRange == defEm.axisRange &&
						em.keyCode == defEm.keyCode &&
						em.modifierKeyFlags == defEm.modifierKeyFlags);

					if (!hasMatch)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Shown in place of a glyph when GetMapsFor finds no binding for the key.
		/// </summary>
		public string GetEmptyMapText(GameKey key) => "???";

		/// <summary>
		/// Starts one mapper for each controller type belonging to the mapping source, each
		/// targeting the first map of that type with category above 0. A key whose contribution is
		/// Positive binds to the positive half of an axis; any other contribution binds to the
		/// negative half.
		/// </summary>
		private void StartListeningToKeys()
		{
			var key = _currentMappingKey.Value;
			var keyActionName = key.GetKeyName();
			var keyAxisContribution = key.GetKeyAxisContribution();

			foreach (var controllerType in _controllers)
			{
				if (controllerType.ToInputSource() != CurrentMappingSource)
					continue;

				var map = ControllerMaps.FirstOrDefault(m => m.categoryId > 0 && m.controllerType == controllerType);
				var axisRange = keyAxisContribution == Pole.Positive ? AxisRange.Positive : AxisRange.Negative;
				var context = new InputMapper.Context
				{
					actionName = keyActionName,
					controllerMap = map,
					actionRange = axisRange
				};

				CreateInputMapper(controllerType).Start(context);

				Debug.Log($"{nameof(GameInputMapper)}.{nameof(StartListeningToKeys)}: controller {controllerType}");
			}
		}

		/// <summary>
		/// Registers the mapper in _inputMappers so ClearInputMappers can stop it. Modifier
		/// combinations are refused, but a lone modifier key may be the binding, and mouse movement
		/// is ignored so moving the mouse cannot bind.
		/// </summary>
		private InputMapper CreateInputMapper(ControllerType controllerType)
		{
			var inputMapper = new InputMapper();
			_inputMappers.Add(inputMapper);
			
			inputMapper.InputMappedEvent += OnInputMapped;
			inputMapper.StoppedEvent     += OnStopped;
			inputMapper.ErrorEvent       += OnError;
			inputMapper.ConflictFoundEvent += OnConflictFound;

			inputMapper.options.isElementAllowedCallback += IsElementAllowedCallback;
			inputMapper.options.allowKeyboardKeysWithModifiers = false;
			inputMapper.options.allowKeyboardModifierKeyAsPrimary = true;
			inputMapper.options.ignoreMouseXAxis = true;
			inputMapper.options.ignoreMouseYAxis = true;

			return inputMapper;
		}

		private bool IsElementAllowedCallback(ControllerPollingInfo info)
		{
			if (_notAllowedKeys.Contains(info.elementIdentifierName))
				return false;

			return true;
		}

		private void ClearInputMappers()
		{
			foreach (var inputMapper in _inputMappers)
			{
				inputMapper.Clear();
			}
			_inputMappers.Clear();
		}

		/// <summary>
		/// The first pass keeps only the new binding for this action: it deletes the same action on
		/// other controller types and on other elements of the same type. The second pass deletes
		/// other actions, except shared ones, that sit on the same element in the same category and
		/// controller type. Both passes look only at maps ElementMaps covers.
		/// </summary>
		void OnInputMapped(InputMapper.InputMappedEventData eventData)
		{
			var newMap = eventData.actionElementMap;
			var key = _currentMappingKey.Value;

			// Start with the mapped slot; conflicting slots get added as we delete them.
			var changedKeys = new HashSet<GameKey> { key };

			_uiNotification.Show($"\"{key.Localized()}\" {"key_is_mapped".Localized()}");
			
			//remove maps from other controllers
			RemoveConflictingMaps(em =>
				em.controllerMap.categoryId > 0 &&
				em.actionDescriptiveName == newMap.actionDescriptiveName &&
				(
					em.controllerMap.controllerType != newMap.controllerMap.controllerType ||
					!SharesElement(em, newMap)
				));

			//remove conflicting maps
			RemoveConflictingMaps(em =>
				em.controllerMap.categoryId == newMap.controllerMap.categoryId &&
				em.actionDescriptiveName != newMap.actionDescriptiveName &&
				!_sharedKeys.Contains(em.actionDescriptiveName) &&
				em.controllerMap.controllerType == newMap.controllerMap.controllerType &&
				SharesElement(em, newMap)
			);

			StopRemap();

			foreach (var changedKey in changedKeys)
			{
				_onMapChanged.OnNext(changedKey);
			}

			void RemoveConflictingMaps(Func<ActionElementMap, bool> filter)
			{
				// Re-queries after every deletion rather than enumerating a collection that the
				// deletion changes.
				while (ElementMaps.FirstOrDefault(filter) is { } element)
				{
					element.controllerMap.DeleteElementMap(element.id);
					if (Enum.TryParse<GameKey>(element.actionDescriptiveName, out var conflictKey))
						changedKeys.Add(conflictKey);
				}
			}
		}

		/// <summary>
		/// Cancels when any conflicting binding is Pause, the key being mapped, or not a GameKey;
		/// otherwise it answers Add, and OnInputMapped then removes the clashing bindings. With an
		/// empty conflict list no response is sent.
		/// </summary>
		private void OnConflictFound(InputMapper.ConflictFoundEventData eventData)
		{
			InputMapper.ConflictResponse? response = null;
			foreach (var conflict in eventData.conflicts)
			{
				if (!Enum.TryParse<GameKey>(conflict.elementMap.actionDescriptiveName, out var key)
				    || key == GameKey.Pause || key == _currentMappingKey.Value)
				{
					response = InputMapper.ConflictResponse.Cancel;
					break;
				}

				response ??= InputMapper.ConflictResponse.Add;
			}

			if (response.HasValue)
			{
				eventData.responseCallback(response.Value);
			}
		}

		private void OnStopped(InputMapper.StoppedEventData eventData) => StopRemap();

		void OnError(InputMapper.ErrorEventData eventData)
		{
			Debug.LogError(eventData.message ?? "");
			StopRemap();
		}
		
		/// <summary>
		/// True during a remap and for the stop frame plus one more: a stop at frame 100 gives true
		/// on frames 100 and 101 and false from frame 102.
		/// </summary>
		public bool IsMappingOrJustStopped => CurrentMappingKey.Value != GameKey.None || _stopFrame + 1 >= Time.frameCount;

		private bool _isStoping;
		private int _stopFrame;
		
		/// <summary>
		/// _isStoping turns nested calls into no-ops while a stop is running, for example calls
		/// arriving through mapper event handlers. The state is reset before the callback runs, so
		/// the callback sees no remap in progress.
		/// </summary>
		private void StopRemap()
		{
			if (_isStoping)
				return;

			_isStoping = true;
			
			ClearInputMappers();
			Save();
			
			_stopFrame = Time.frameCount;
			
			CurrentMappingSource = GameInputSource.None;
			_currentMappingKey.Value = GameKey.None;
			_currentMappingCallback?.Invoke();
			_currentMappingCallback = null;

			_isStoping = false;
		}

		/// <summary>
		/// Re-enables every wheel axis just for the write, so the stored maps keep their wheel
		/// bindings enabled, then reapplies the current exclusive set.
		/// </summary>
		private void Save()
		{
			var keys = _mouseWheelExclusiveKeys;
			_mouseWheelExclusiveKeys = System.Array.Empty<GameKey>();
			ApplyMouseWheelExclusive();

			ReInput.userDataStore.Save();

			_mouseWheelExclusiveKeys = keys;
			ApplyMouseWheelExclusive();
		}

		/// <summary>
		/// A null argument is treated as no restriction.
		/// </summary>
		public void SetMouseWheelExclusive(params GameKey[] keys)
		{
			_mouseWheelExclusiveKeys = keys ?? System.Array.Empty<GameKey>();
			ApplyMouseWheelExclusive();
		}

		/// <summary>
		/// Every mouse axis other than X and Y is treated as a wheel axis and stays enabled only if
		/// no keys are listed or its action name matches one of them. It does nothing before the
		/// Rewired player exists.
		/// </summary>
		private void ApplyMouseWheelExclusive()
		{
			var player = GameInput.RewiredPlayer;
			if (player == null)
				return;

			foreach (var map in player.controllers.maps.GetAllMaps(ControllerType.Mouse))
			{
				foreach (var em in map.ElementMaps)
				{
					if (em.elementType != ControllerElementType.Axis ||
					    em.elementIdentifierId == MouseXElementId || em.elementIdentifierId == MouseYElementId)
						continue;

					em.enabled = _mouseWheelExclusiveKeys.Length == 0 ||
					             System.Array.Exists(_mouseWheelExclusiveKeys,
					                 k => k.ToString() == em.actionDescriptiveName);
				}
			}
		}

		/// <summary>
		/// With glyph mode on, a raw tag that parses case-insensitively as a GameKey becomes an
		/// actionGlyph tag, or "???" if the key is unbound; a combo tag becomes two such tags. It
		/// reports success only when the result differs from the raw text.
		/// </summary>
		public bool TryHandleLocalizationTag(string raw, out string result)
		{
			result = raw;

			bool isGlyphMode = true;

			string GetTagForKey(GameKey key)
			{
				string ModifyKey(GameKey key)
				{
					// On a gamepad, forward movement is shown with the horizontal movement axis
					// glyph.
					if (key == GameKey.MovementForward && _input.IsGamepad)
						return GameAxis.MovementHorizontal.ToString();

					return key.ToString();
				}

				if (GetMapsFor(key, GameInputSource.None).Any())
					return "<actionGlyph " + ModifyKey(key) + ">";

				return GetEmptyMapText(key);
			}

			if (Enum.TryParse<GameKey>(raw, true, out var gameKey))
			{
				if (isGlyphMode)
				{
					result = GetTagForKey(gameKey);
				}
				else
				{
					result = GameInput.RewiredPlayer != null 
						? GetMapFor(gameKey, GameInputSource.None).ElementStr 
						: gameKey.Localized();
					
					result = result.AddRedColorTag();
				}
			}
			else
			{
				foreach (var combo in _combos)
				{
					if (raw.SafeEquals(combo.tag))
					{
						if (isGlyphMode)
						{
							var key1Tag = GetTagForKey(combo.key1);
							var key2Tag = GetTagForKey(combo.key2);
							result = key1Tag + " + " + key2Tag;
						}
						else
						{
							var key1 = GetMapFor(combo.key1, GameInputSource.None).ElementStr;
							var key2 = GetMapFor(combo.key2, GameInputSource.None).ElementStr;
							result = key1.AddRedColorTag() + " + " + key2.AddRedColorTag();
						}

						break;
					}
				}
			}

			return result != raw;
		}

		public static string EmptyMap => "-";

		/// <summary>
		/// Unsubscribes from disconnect events so a disposed mapper no longer cancels remaps.
		/// </summary>
		public void Dispose()
		{
			Instance = null;
			ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
		}

		private enum StopReason
		{
			Mapped = 0,
			Conflict = 1,
		}
	}
}
