// Stand-in for Rewired.InputManager (Rewired input system): the component that brings ReInput up
// (Awake) and down (OnDestroy), holding the input data Rewired's editor would make: map categories,
// actions and the default maps, in this stand-in's own plain form (the start ships it as the
// "RewiredInputManager" resource). A keyboard element's id is its KeyCode number when not given.
// The UserDataStore on the same GameObject is ReInput.userDataStore (a UserDataStore_PlayerPrefs is
// added when there is none).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    [Serializable]
    public class InputMapCategory
    {
        public int id;
        public string name = "";
    }

    [Serializable]
    public class InputAction
    {
        public int id;
        public string name = "";
        public string descriptiveName = "";
        public string positiveDescriptiveName = "";
        public string negativeDescriptiveName = "";
        public InputActionType type = InputActionType.Button;
        public int categoryId;
    }

    public class InputManager : MonoBehaviour
    {
        [Serializable]
        public class ElementMapData
        {
            public ControllerType controllerType;
            public int categoryId;
            public int layoutId;
            public string actionName = "";
            public ControllerElementType elementType = ControllerElementType.Button;
            public int elementIdentifierId;
            public string elementIdentifierName = "";
            public KeyCode keyCode;
            public AxisRange axisRange;
            public Pole axisContribution;
            public bool invert;
        }

        public List<InputMapCategory> mapCategories = new List<InputMapCategory>();
        public List<InputAction> actions = new List<InputAction>();
        public List<ElementMapData> defaultMaps = new List<ElementMapData>();

        private void Awake()
        {
            ReInput.Initialize(this);
        }

        private void OnDestroy()
        {
            ReInput.Deinitialize(this);
        }
    }
}
