/*
 * Maps ToBeSaved prefabs to integer ids in a ScriptableObject. TryGetId looks up an id by object
 * name, ignoring any "(Clone)" suffix, through a name-to-id dictionary. The dictionary is built
 * lazily and rebuilt when a new play session begins, detected through a static counter bumped at
 * subsystem registration. TryGetPrefab goes the other way by searching the id list directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Saves
{
    [CreateAssetMenu(fileName = "ToBeSavedContainer", menuName = "DALDELOR/ToBeSavedContainer")]
    public class ToBeSavedContainer : ScriptableObject, IToBeSavedContainer
    {
        [Serializable]
        public class Info
        {
            public int Id;
            public ToBeSaved Obj;
        }

        [SerializeField] List<Info> objectsInfo;
        [SerializeField] private List<ToBeSaved> objects;
        [SerializeField] private List<ToBeSaved> exclude;

        /// <summary>
        /// Unity runs SubsystemRegistration methods at the start of each play session, so each
        /// session gets a new number. A cache stamped with an older number is rebuilt.
        /// </summary>
        private static int _sessionId;

        [NonSerialized] private Dictionary<string, int> _idsByName;
        [NonSerialized] private int _idsByNameSession = -1;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetIdsCache() => _sessionId++;

        public bool TryGetId(string name, out int id)
        {
            // Example: "Barrel(Clone)" looks up "Barrel"; every occurrence of the suffix is
            // removed.
            name = name.Replace("(Clone)", string.Empty);
            id = GetIdsByName().TryGetValue(name, out var value) ? value : 0;
            // Zero is the not-found value, so only positive ids count as success.
            return id > 0;
        }

        private Dictionary<string, int> GetIdsByName()
        {
            if (_idsByName != null && _idsByNameSession == _sessionId)
                return _idsByName;

            _idsByName = new Dictionary<string, int>(objectsInfo.Count);
            _idsByNameSession = _sessionId;

            foreach (var info in objectsInfo)
            {
                if (info.Obj == null)
                {
                    Debug.LogError(
                        $"{nameof(ToBeSavedContainer)}: there is null prefab with id {info.Id}", this);
                    continue;
                }

                // Entries with a null prefab are logged and skipped. For duplicate prefab names,
                // the first id in list order wins.
                _idsByName.TryAdd(info.Obj.name, info.Id);
            }

            return _idsByName;
        }

        public bool TryGetPrefab(int id, out ToBeSaved prefab)
        {
            // Returns the first entry with that id; a missing id or a null prefab gives false.
            prefab = objectsInfo.Find(i => i.Id == id)?.Obj;
            return prefab != null;
        }
    }
}
