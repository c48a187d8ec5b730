// Stand-in for Rewired.InputMapper (Rewired input system): after Start it listens (each frame) for a
// newly pressed element of the context map's controller - keyboard keys given through
// ReInput.Simulate.SetKey; the mouse and joysticks give none - and binds it to the context's action,
// reporting conflicts with elements already bound in the player's maps of that controller first.
// It stops after a binding, a Cancel answer, Stop/Clear, or the timeout (unscaled seconds).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public struct ElementAssignmentConflictInfo
    {
        /// <summary>
        /// The conflict carries only the element map already bound. Rewired's conflict info also
        /// gives the player, the action and whether that binding is user assignable.
        /// </summary>
        internal ElementAssignmentConflictInfo(ActionElementMap elementMap)
        {
            this.elementMap = elementMap;
        }

        public ActionElementMap elementMap { get; }
    }

    public class InputMapper
    {
        public enum ConflictResponse
        {
            Cancel,
            Replace,
            Add,
            Ignore,
        }

        public class Context
        {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;

            public string actionName
            {
                get => ReInput.FindAction(actionId)?.name;
                set => actionId = ReInput.FindAction(value)?.id ?? -1;
            }
        }

        public class Options
        {
            public float timeout = 5f;
            public bool ignoreMouseXAxis;
            public bool ignoreMouseYAxis;
            public bool allowKeyboardKeysWithModifiers = true;
            public bool allowKeyboardModifierKeyAsPrimary;
            public bool checkForConflicts = true;
            public Func<ControllerPollingInfo, bool> isElementAllowedCallback;
        }

        public class InputMappedEventData
        {
            internal InputMappedEventData(InputMapper inputMapper, ActionElementMap actionElementMap)
            {
                this.inputMapper = inputMapper;
                this.actionElementMap = actionElementMap;
            }

            public InputMapper inputMapper { get; }

            public ActionElementMap actionElementMap { get; }
        }

        public class ConflictFoundEventData
        {
            internal ConflictFoundEventData(InputMapper inputMapper, IList<ElementAssignmentConflictInfo> conflicts, Action<ConflictResponse> responseCallback)
            {
                this.inputMapper = inputMapper;
                this.conflicts = conflicts;
                this.responseCallback = responseCallback;
            }

            public InputMapper inputMapper { get; }

            public IList<ElementAssignmentConflictInfo> conflicts { get; }

            public Action<ConflictResponse> responseCallback { get; }
        }

        public class StoppedEventData
        {
            internal StoppedEventData(InputMapper inputMapper)
            {
                this.inputMapper = inputMapper;
            }

            public InputMapper inputMapper { get; }
        }

        public class ErrorEventData
        {
            internal ErrorEventData(InputMapper inputMapper, string message)
            {
                this.inputMapper = inputMapper;
                this.message = message;
            }

            public InputMapper inputMapper { get; }

            public string message { get; }
        }

        // Unity's shift, control, alt and command key codes (303-310).
        private static bool IsModifierKey(KeyCode key) => (int)key >= 303 && (int)key <= 310;

        private Context _context;
        private float _startTime;
        private bool _awaitingResponse;

        public Options options { get; } = new Options();

        public event Action<InputMappedEventData> InputMappedEvent;

        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        public event Action<StoppedEventData> StoppedEvent;

        public event Action<ErrorEventData> ErrorEvent;

        public bool Start(Context mappingContext)
        {
            Stop();
            if (mappingContext == null || mappingContext.controllerMap == null || ReInput.FindAction(mappingContext.actionId) == null)
            {
                Debug.LogError("Rewired: InputMapper.Start needs a context with a controller map and an existing action.");
                return false;
            }
            _context = mappingContext;
            _startTime = Time.unscaledTime;
            _awaitingResponse = false;
            Engine.OnUpdate -= Poll;
            Engine.OnUpdate += Poll;
            return true;
        }

        public void Stop()
        {
            if (_context == null)
            {
                return;
            }
            _context = null;
            _awaitingResponse = false;
            Engine.OnUpdate -= Poll;
            StoppedEvent?.Invoke(new StoppedEventData(this));
        }

        public void Clear()
        {
            InputMappedEvent = null;
            ConflictFoundEvent = null;
            StoppedEvent = null;
            ErrorEvent = null;
            Stop();
        }

        private void Poll()
        {
            if (_context == null || _awaitingResponse)
            {
                return;
            }
            if (options.timeout > 0f && Time.unscaledTime - _startTime >= options.timeout)
            {
                Stop();
                return;
            }
            var controller = _context.controllerMap.controller;
            if (controller == null || !controller.enabled || controller.type != ControllerType.Keyboard)
            {
                return;
            }
            foreach (var key in new List<KeyCode>(ReInput.Simulate.KeysDown))
            {
                if (ReInput.Simulate.PreviousKeysDown.Contains(key))
                {
                    continue;
                }
                if (IsModifierKey(key) && !options.allowKeyboardModifierKeyAsPrimary)
                {
                    continue;
                }
                var info = new ControllerPollingInfo(controller, ControllerElementType.Button, (int)key, controller.GetElementName((int)key, key), key);
                if (options.isElementAllowedCallback != null && !options.isElementAllowedCallback(info))
                {
                    continue;
                }
                Assign(info);
                return;
            }
        }

        private void Assign(ControllerPollingInfo info)
        {
            var context = _context;
            // Modifier keys are never recorded: each binding gets ModifierKeyFlags.None and
            // allowKeyboardKeysWithModifiers is never read. Rewired binds a key together with the
            // modifier keys held with it when that option is set.
            var assignment = new ElementAssignment(ControllerType.Keyboard, ControllerElementType.Button, info.elementIdentifierId, AxisRange.Full, info.keyboardKey, ModifierKeyFlags.None, context.actionId, context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive, false);
            var conflicts = new List<ElementAssignmentConflictInfo>();
            var conflicting = new List<ActionElementMap>();
            if (options.checkForConflicts)
            {
                var player = ReInput.players.GetPlayer(0);
                // Conflicts are looked for in every one of the player's maps for the same
                // controller, whatever their category. Rewired limits this check by the
                // conflict-checking settings of each map category.
                foreach (var map in player != null ? player.controllers.maps.GetAllMaps() : new ControllerMap[0])
                {
                    if (map.controller != context.controllerMap.controller)
                    {
                        continue;
                    }
                    foreach (var element in map.GetElementMaps())
                    {
                        if (element != context.actionElementMapToReplace && element.elementIdentifierId == assignment.elementIdentifierId)
                        {
                            conflicts.Add(new ElementAssignmentConflictInfo(element));
                            conflicting.Add(element);
                        }
                    }
                }
            }
            if (conflicts.Count == 0)
            {
                Complete(assignment, null);
                return;
            }
            _awaitingResponse = true;
            var answered = false;
            ConflictFoundEvent?.Invoke(new ConflictFoundEventData(this, conflicts.AsReadOnly(), response =>
            {
                if (answered || _context != context)
                {
                    return;
                }
                answered = true;
                _awaitingResponse = false;
                switch (response)
                {
                    case ConflictResponse.Cancel:
                        Stop();
                        break;
                    case ConflictResponse.Replace:
                        Complete(assignment, conflicting);
                        break;
                    case ConflictResponse.Add:
                        Complete(assignment, null);
                        break;
                }
            }));
        }

        private void Complete(ElementAssignment assignment, List<ActionElementMap> toDelete)
        {
            var context = _context;
            if (toDelete != null)
            {
                foreach (var element in toDelete)
                {
                    element.controllerMap.DeleteElementMap(element.id);
                }
            }
            if (context.actionElementMapToReplace != null)
            {
                context.actionElementMapToReplace.controllerMap.DeleteElementMap(context.actionElementMapToReplace.id);
            }
            var created = context.controllerMap.CreateElementMapInternal(assignment);
            if (created == null)
            {
                ErrorEvent?.Invoke(new ErrorEventData(this, "Rewired: the element could not be mapped."));
                Stop();
                return;
            }
            InputMappedEvent?.Invoke(new InputMappedEventData(this, created));
            Stop();
        }
    }
}
