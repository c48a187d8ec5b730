// Stand-in for Rewired's UserDataStore and UserDataStore_PlayerPrefs (Rewired input system): Save
// writes the player's maps (element bindings, per controller, category and layout) as JSON to
// RewiredUserData.json under Application.persistentDataPath; Load puts saved maps in place of the
// player's maps of the same controller, category and layout. A map's enabled state is not saved.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Rewired
{
    public abstract class UserDataStore : MonoBehaviour
    {
        public abstract void Save();

        public abstract void Load();
    }

    public class UserDataStore_PlayerPrefs : UserDataStore
    {
        private sealed class SavedElement
        {
            public int actionId;
            public ControllerElementType elementType;
            public int elementIdentifierId;
            public AxisRange axisRange;
            public KeyCode keyCode;
            public ModifierKeyFlags modifierKeyFlags;
            public Pole axisContribution;
            public bool invert;
            public bool enabled = true;
        }

        private sealed class SavedMap
        {
            public ControllerType controllerType;
            public string controllerName;
            public int categoryId;
            public int layoutId;
            public List<SavedElement> elements = new List<SavedElement>();
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, "RewiredUserData.json");

        public override void Save()
        {
            // Only player 0 is saved and loaded here. Rewired's UserDataStore_PlayerPrefs handles
            // every player and also keeps controller calibration and input behavior data, which
            // this stub drops.
            var player = ReInput.players.GetPlayer(0);
            if (player == null)
            {
                return;
            }
            var saved = new List<SavedMap>();
            foreach (var map in player.controllers.maps.GetAllMaps())
            {
                var entry = new SavedMap
                {
                    controllerType = map.controllerType,
                    controllerName = map.controller?.name,
                    categoryId = map.categoryId,
                    layoutId = map.layoutId,
                };
                foreach (var element in map.GetElementMaps())
                {
                    entry.elements.Add(new SavedElement
                    {
                        actionId = element.actionId,
                        elementType = element.elementType,
                        elementIdentifierId = element.elementIdentifierId,
                        axisRange = element.axisRange,
                        keyCode = element.keyCode,
                        modifierKeyFlags = element.modifierKeyFlags,
                        axisContribution = element.axisContribution,
                        invert = element.invert,
                        enabled = element.enabled,
                    });
                }
                saved.Add(entry);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath) ?? ".");
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(saved, Formatting.Indented));
        }

        public override void Load()
        {
            var player = ReInput.players.GetPlayer(0);
            if (player == null || !File.Exists(FilePath))
            {
                return;
            }
            List<SavedMap> saved;
            try
            {
                saved = JsonConvert.DeserializeObject<List<SavedMap>>(File.ReadAllText(FilePath));
            }
            catch (Exception e)
            {
                Debug.LogError("Rewired: cannot read saved maps: " + e.Message);
                return;
            }
            if (saved == null)
            {
                return;
            }
            foreach (var entry in saved)
            {
                Controller controller = null;
                foreach (var c in player.controllers.Controllers)
                {
                    if (c.type == entry.controllerType && c.name == entry.controllerName)
                    {
                        controller = c;
                        break;
                    }
                }
                // Saved maps for a controller that is not connected now are skipped and never
                // applied later. Rewired's store also loads a joystick's data when that joystick
                // connects.
                if (controller == null)
                {
                    continue;
                }
                var map = new ControllerMap(controller, controller.type, entry.categoryId, entry.layoutId);
                foreach (var current in player.controllers.maps.GetAllMaps())
                {
                    if (current.controller == controller && current.categoryId == entry.categoryId && current.layoutId == entry.layoutId)
                    {
                        map.enabled = current.enabled;
                    }
                }
                foreach (var element in entry.elements ?? new List<SavedElement>())
                {
                    var created = map.CreateElementMapInternal(new ElementAssignment(controller.type, element.elementType, element.elementIdentifierId, element.axisRange, element.keyCode, element.modifierKeyFlags, element.actionId, element.axisContribution, element.invert));
                    if (created != null)
                    {
                        created.enabled = element.enabled;
                    }
                }
                player.controllers.maps.Replace(map);
            }
        }
    }
}
