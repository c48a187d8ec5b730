/*
 * Gives scene objects that sit under an IdentifiedObject a stable id of the form "g:" plus the
 * owner's Guid, the sibling-index path from the owner down to the object, and a suffix for
 * components. Resolving reverses this: it splits off the component part, finds the owner by Guid
 * through a cached scan of the scene, then walks the child indices. Install registers this class
 * as the id factory for level scripts.
 */
using System.Collections.Generic;
using System.Text;
using Saves;
using GarleRix.Scripting;
using UnityEngine;

namespace TalriRia {
    public sealed class MELDEVO_SObjectIds : SObjectIds {
        public MELDEVO_SObjectIds(SLevelScript script) : base(script.Graph, script.gameObject.scene) { }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Install() {
            // Runs at SubsystemRegistration, so every SLevelScript created afterwards builds this
            // class.
            SLevelScript.IdsFactory = script => new MELDEVO_SObjectIds(script);
        }

        protected override bool TryGetCustomId(Object obj, out string id) {
            id = null;
            GameObject go = SObjects.GameObjectOf(obj);
            if (go == null) return false;
            // Searches the object itself and its ancestors, including inactive ones.
            IdentifiedObject owner = go.GetComponentInParent<IdentifiedObject>(true);
            if (owner == null || string.IsNullOrEmpty(owner.Guid)) return false;

            StringBuilder sb = new StringBuilder("g:").Append(owner.Guid);
            List<int> path = new List<int>();
            // Collects sibling indices from the object up to the owner. They are appended in
            // reverse, so an owner whose child 2 has child 0 gives "g:<guid>/2/0". The owner
            // itself gets just "g:<guid>".
            for (Transform t = go.transform; t != owner.transform && t != null; t = t.parent) path.Add(t.GetSiblingIndex());
            for (int i = path.Count - 1; i >= 0; i--) sb.Append('/').Append(path[i]);
            if (obj is Component c) sb.Append(ComponentSuffix(c));
            id = sb.ToString();
            return true;
        }

        protected override bool TryResolveCustom(string id, out Object obj) {
            obj = null;
            // Ids without the prefix return false and are left to the base class.
            if (!id.StartsWith("g:")) return false;
            SplitComponent(id, out string path, out string type, out int index);
            string[] parts = path.Substring(2).Split('/');
            IdentifiedObject owner = Find(parts[0]);
            // The format is recognised but the owner is gone, so the method returns true with obj
            // left null.
            if (owner == null) return true;
            Transform t = owner.transform;
            for (int i = 1; i < parts.Length; i++) {
                // A non-numeric or out-of-range index also ends with a null obj.
                if (!int.TryParse(parts[i], out int child) || child < 0 || child >= t.childCount) return true;
                t = t.GetChild(child);
            }
            obj = type != null ? FindComponent(t.gameObject, type, index) : t.gameObject;
            return true;
        }

        /// <summary>
        /// Built lazily on the first lookup that the cache cannot answer.
        /// </summary>
        Dictionary<string, IdentifiedObject> _byGuid;
        readonly HashSet<string> _missing = new HashSet<string>();

        IdentifiedObject Find(string guid) {
            // Also skips cached entries whose object has since been destroyed.
            if (_byGuid != null && _byGuid.TryGetValue(guid, out IdentifiedObject io) && io != null) return io;
            // cached miss, checking the scene every time the bound object is used is not needed
            if (_missing.Contains(guid)) return null;
            // A miss rebuilds the whole map and clears the missing set, because the scene may have
            // changed. Guids still not found after that are remembered until the next rebuild.
            _byGuid = new Dictionary<string, IdentifiedObject>();
            _missing.Clear();
            foreach (IdentifiedObject found in Object.FindObjectsByType<IdentifiedObject>(FindObjectsInactive.Include, FindObjectsSortMode.None)) {
                if (found != null && !string.IsNullOrEmpty(found.Guid)) _byGuid[found.Guid] = found;
            }
            if (_byGuid.TryGetValue(guid, out io)) return io;
            _missing.Add(guid);
            return null;
        }
    }
}
