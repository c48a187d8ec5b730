// Stand-in for Rewired's controller maps (Rewired input system): a map binds elements of one
// controller to actions for one category and layout; maps keep what they are given and can be
// edited (create/delete element maps) as the remapping screen does.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public struct ElementAssignment
    {
        public ControllerType type;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;

        public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert)
        {
            this.type = type;
            this.elementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
            this.axisRange = axisRange;
            this.keyboardKey = keyboardKey;
            this.modifierKeyFlags = modifierKeyFlags;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            this.invert = invert;
        }
    }

    public class ActionElementMap
    {
        private static int _nextId = 1;

        internal ActionElementMap(ControllerMap controllerMap, ElementAssignment assignment)
        {
            id = _nextId++;
            this.controllerMap = controllerMap;
            actionId = assignment.actionId;
            elementType = assignment.elementType;
            elementIdentifierId = assignment.elementIdentifierId;
            axisRange = assignment.axisRange;
            keyCode = assignment.keyboardKey;
            modifierKeyFlags = assignment.modifierKeyFlags;
            axisContribution = assignment.axisContribution;
            invert = assignment.invert;
        }

        public int id { get; }

        public ControllerMap controllerMap { get; }

        public int actionId { get; }

        public ControllerElementType elementType { get; }

        public int elementIdentifierId { get; }

        public AxisRange axisRange { get; }

        public KeyCode keyCode { get; }

        public ModifierKeyFlags modifierKeyFlags { get; }

        public bool hasModifiers => modifierKeyFlags != ModifierKeyFlags.None;

        public Pole axisContribution { get; }

        public bool invert { get; }

        public bool enabled { get; set; } = true;

        public string elementIdentifierName => controllerMap.controller != null ? controllerMap.controller.GetElementName(elementIdentifierId, keyCode) : keyCode.ToString();

        // No glyph sprites exist in the stand-in.
        public object elementIdentifierGlyph => null;

        public string actionDescriptiveName
        {
            get
            {
                var action = ReInput.FindAction(actionId);
                if (action == null)
                {
                    return string.Empty;
                }
                if (action.type == InputActionType.Axis)
                {
                    var pole = axisContribution == Pole.Positive ? action.positiveDescriptiveName : action.negativeDescriptiveName;
                    if (!string.IsNullOrEmpty(pole))
                    {
                        return pole;
                    }
                }
                return string.IsNullOrEmpty(action.descriptiveName) ? action.name : action.descriptiveName;
            }
        }
    }

    public class ControllerMap
    {
        private static int _nextId = 1;
        private readonly List<ActionElementMap> _elementMaps = new List<ActionElementMap>();

        internal ControllerMap(Controller controller, ControllerType controllerType, int categoryId, int layoutId)
        {
            id = _nextId++;
            this.controller = controller;
            this.controllerType = controllerType;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
        }

        public int id { get; }

        public Controller controller { get; }

        public ControllerType controllerType { get; }

        public int categoryId { get; }

        public int layoutId { get; }

        public bool enabled { get; set; } = true;

        public IEnumerable<ActionElementMap> AllMaps => _elementMaps.ToArray();

        public IEnumerable<ActionElementMap> ElementMaps => _elementMaps.ToArray();

        public ActionElementMap[] GetElementMaps() => _elementMaps.ToArray();

        public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName) => GetElementMapsWithAction(actionName);

        public ActionElementMap[] GetElementMapsWithAction(string actionName)
        {
            var action = ReInput.FindAction(actionName);
            return action == null ? new ActionElementMap[0] : _elementMaps.Where(m => m.actionId == action.id).ToArray();
        }

        public bool CreateElementMap(ElementAssignment elementAssignment)
        {
            return CreateElementMapInternal(elementAssignment) != null;
        }

        internal ActionElementMap CreateElementMapInternal(ElementAssignment elementAssignment)
        {
            if (ReInput.FindAction(elementAssignment.actionId) == null)
            {
                return null;
            }
            // Each call adds a new element map, even for an element already bound here. Rewired's
            // ElementAssignment can also name an existing element map to replace; this stub's
            // assignment has no field for that.
            var map = new ActionElementMap(this, elementAssignment);
            _elementMaps.Add(map);
            return map;
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return _elementMaps.RemoveAll(m => m.id == elementMapId) > 0;
        }
    }
}
