/*
 * SavedTargetData is the serialized record for one object: guid, name, lifecycle state and a JSON
 * payload. ToBeSaved collects the object's ISavable components in Construct and adds a
 * SimpleSavable when none of them is a main savable. Save returns null when nothing changed;
 * otherwise it writes plain JSON for a lone main savable, or a composite list of typed entries.
 * Load applies the saved state first (destroy, enable or disable) and then sends the JSON to the
 * matching components. Enable, disable and destroy callbacks keep the state current and report it
 * to ILevelProgress.
 */
using Controls;
using Storage;
using Zenject;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Saves
{
    [Serializable]
    public class SavedTargetData
    {
        [SerializeField] private string guid;
        [SerializeField] private string name;
        [SerializeField] private SaveTargetState state;
        [SerializeField, Multiline(4)] private string data;

        public string Guid => guid;
        public SaveTargetState State => state;
        public string Data => data;

        /// <summary>
        /// Leaves guid, name and data null; only the state is set.
        /// </summary>
        public SavedTargetData(SaveTargetState state)
        {
            this.state = state;
        }

        public SavedTargetData(string guid, string name, SaveTargetState state, string data)
        {
            this.guid = guid;
            this.name = name;
            this.state = state;
            this.data = data;
        }
    }

    [ExecuteInEditMode]
    public class ToBeSaved : IdentifiedObject
    {
        /// <summary>
        /// Kept current by the lifecycle callbacks and MarkDestroyed, and copied into every
        /// SavedTargetData this object produces.
        /// </summary>
        [SerializeField] private SaveTargetState state = SaveTargetState.Active;
        [SerializeField] private bool
            tested;

        /// <summary>
        /// When set, Save returns null, and Load with null data destroys the object.
        /// </summary>
        [SerializeField, Tooltip("If true, this object will NOT be saved even though ToBeSaved is present")]
        private bool skipSaving;

        /// <summary>
        /// Caches the last payload written by Save or received by Load; a failed save clears it to
        /// empty.
        /// </summary>
        [SerializeField, Multiline(4)] private string serializedSaveData;
        [Inject] private IJsonSerializer _jsonSerializer;
        [Inject] private StateMachine.IGameStateMachine _gameStateMachine;     
            
        /// <summary>
        /// Stays null while shaders are prewarming, which makes Save and Load return early.
        /// </summary>
        private ISavable[] _savables;
        /// <summary>
        /// Set once by MarkDestroyed; after that, enable, disable and destroy callbacks leave the
        /// state at Destroyed and report nothing.
        /// </summary>
        private bool _markedDestroyed;
        [Inject] private ILevelProgress _levelProgress;

        [Serializable]
        private class ComponentSaveData
        {
            public string type;
            public string json;
        }

        /// <summary>
        /// Each entry pairs the assembly-qualified name of a savable's SavedDataType with that
        /// savable's JSON.
        /// </summary>
        [Serializable]
        private class CompositeSaveData
        {
            public List<ComponentSaveData> components = new();
        }

        /// <summary>
        /// Uses the same field names as SimpleSavable.Saved, so orientation can be read from a
        /// payload without the component.
        /// </summary>
        [Serializable]
        private class OrientationData
        {
            public Vector3 Position;
            public Vector4 Rotation;
        }

        /// <summary>
        /// Reads orientation from saved JSON without a live object. For a composite with entries,
        /// it returns the first entry that decodes. If none decodes, it returns false without
        /// trying the whole string as plain data. Empty input or any thrown exception also gives
        /// false, with zero position and identity rotation.
        /// </summary>
        public static bool TryGetSavedOrientation(IJsonSerializer jsonSerializer, string json, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            try
            {
                var composite = jsonSerializer.FromJson<CompositeSaveData>(json);
                var components = composite?.components;
                if (components != null && components.Count > 0)
                {
                    foreach (var component in composite.components)
                    {
                        if (component != null && TryDecodeOrientation(jsonSerializer, component.json, out position, out rotation))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                return TryDecodeOrientation(jsonSerializer, json, out position, out rotation);
            }
            catch
            {
                return false;
            }
        }

        private static bool TryDecodeOrientation(IJsonSerializer jsonSerializer, string data, out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            if (!string.IsNullOrEmpty(data))
            {
                var o = jsonSerializer.FromJson<OrientationData>(data);
                // A zero position counts as no orientation, so an object saved exactly at the
                // world origin reports false.
                if (o != null && o.Position.sqrMagnitude > 0f)
                {
                    pos = o.Position;
                    var q = o.Rotation;
                    // Accepts a quaternion or Euler angles. (0,0,0,1) has squared length 1 and is
                    // read as a quaternion. (0,90,0,0) has squared length 8100 and becomes
                    // Euler(0,90,0).
                    rot = Mathf.Abs(q.sqrMagnitude - 1f) < 0.01f
                        ? new Quaternion(q.x, q.y, q.z, q.w)
                        : Quaternion.Euler(q.x, q.y, q.z);
                    return true;
                }
            }
            return false;
        }

        public SaveTargetState InitialState { get; private set; }

        protected override void Construct()
        {
            // Savables are gathered before the base construction runs. InitialState is taken after
            // it, and Save compares against this baseline.
            InitializeSavables();

            base.Construct();

            InitialState = state;
        }

        private void InitializeSavables()
        {
            if (_gameStateMachine.IsPrewarmingShaders)
                return;
            
            _savables = GetComponents<ISavable>();
            if (FindMainSavable() != null)
                return;

            // The added SimpleSavable captures the current pose at once and goes to index 0, so
            // FindMainSavable returns it. Example: [AddonA] becomes [SimpleSavable, AddonA].
            var simpleSavable = gameObject.AddComponent<SimpleSavable>();
            simpleSavable.Initialize();
            var savablesExpanded = new ISavable[_savables.Length + 1];
            savablesExpanded[0] = simpleSavable;
            _savables.CopyTo(savablesExpanded, 1);
            _savables = savablesExpanded;
        }

        /// <summary>
        /// Returns the first non-addon in GetComponents order, or null when the array is empty or
        /// holds only addons.
        /// </summary>
        private ISavable FindMainSavable()
        {
            foreach (var savable in _savables)
            {
                if (savable is not ISavableAddon)
                {
                    return savable;
                }
            }

            return null;
        }

        /// <summary>
        /// Only addons can be idle; a main savable is always serialized, even when its own DontSave
        /// is true.
        /// </summary>
        private static bool IsIdleAddon(ISavable savable)
        {
            return savable is ISavableAddon && savable.DontSave;
        }

        public SavedTargetData Save()
        {
            if (skipSaving)
            {
                return null;
            }

            if (_savables == null || _savables.Length == 0)
            {
                return null;
            }

            // Null entries count as having nothing to save. The object is skipped only when
            // nothing changed and its state equals InitialState, so a disabled object with
            // untouched components is still saved.
            var allDontSave = true;
            foreach (var savable in _savables)
            {
                if (savable != null && !savable.DontSave)
                {
                    allDontSave = false;
                    break;
                }
            }

            if (allDontSave && state == InitialState)
            {
                return null;
            }

            try
            {
                // On failure the cached payload is cleared and the exception is rethrown with the
                // object's name attached.
                serializedSaveData = SerializeSavables();
            }
            catch (Exception e)
            {
                serializedSaveData = string.Empty;
                throw new Exception("Failed to save ISavable components on " + name, e);
            }

            var savedTargetData = new SavedTargetData(Guid, name, state, serializedSaveData);
            return savedTargetData;
        }

        private string SerializeSavables()
        {
            // Null entries are counted here because null is not ISavableAddon, but the composite
            // loop below skips them.
            var nonIdleCount = 0;
            ISavable main = null;
            foreach (var savable in _savables)
            {
                if (IsIdleAddon(savable))
                    continue;

                nonIdleCount++;
                main = savable;
            }

            // Plain path: [SimpleSavable, idle addon] gives count 1 and stores SimpleSavable's
            // JSON bare. [SimpleSavable, active addon] gives count 2 and builds a composite with
            // two entries.
            if (nonIdleCount == 1 && !(main is ISavableAddon))
            {
                return SerializeSavable(main);
            }

            var composite = new CompositeSaveData();

            foreach (var savable in _savables)
            {
                if (savable == null)
                {
                    continue;
                }
                if (IsIdleAddon(savable))
                {
                    continue;
                }

                var savableType = savable.SavedDataType;
                var json = SerializeSavable(savable);

                composite.components.Add(new ComponentSaveData
                {
                    type = savableType.AssemblyQualifiedName,
                    json = json
                });
            }

            using var _ = SaveProfilerMarkers.TargetJson.Auto();
            return _jsonSerializer.ToJson(composite);
        }

        /// <summary>
        /// The per-type marker times Save. Because both using scopes run to the end of the method,
        /// it also encloses the nested TargetJson timing of the conversion to JSON.
        /// </summary>
        private string SerializeSavable(ISavable savable)
        {
            using var _1 = SaveProfilerMarkers.Target(savable.GetType()).Auto();
            var saveData = savable.Save();
            using var _2 = SaveProfilerMarkers.TargetJson.Auto();
            var result = _jsonSerializer.ToJson(saveData);
            return result;
        }

        public void Load(SavedTargetData data)
        {
            // A skipped object has no record, so a null record means it should not exist after
            // loading.
            if (skipSaving && data == null)
            {
                Destroy(gameObject);
                return;
            }

            if (data == null || _savables == null || _savables.Length == 0) return;

            // Destroyed and Disabled return before the payload step, which leaves the cached data
            // and the state field untouched. Only Active continues to restore components.
            switch (data.State)
            {
                case SaveTargetState.Destroyed:
                    Destroy(gameObject);
                    return;
                case SaveTargetState.Active:
                    gameObject.SetActive(true);
                    break;
                case SaveTargetState.Disabled:
                    gameObject.SetActive(false);
                    return;
            }

            serializedSaveData = data.Data;
            state = data.State;

            try
            {
                LoadSavables(data.Data);
            }
            catch(Exception e)
            {
                throw new Exception("Failed to load ISavable components on " + name, e);
            }
        }

        /// <summary>
        /// Tries the composite form first. If parsing throws or yields no entries, the string is
        /// treated as one plain payload, matching the single-savable path of SerializeSavables.
        /// </summary>
        private void LoadSavables(string json)
        {
            if (string.IsNullOrEmpty(json)) return;

            CompositeSaveData composite = null;
            var isComposite = false;
            try
            {
                composite = _jsonSerializer.FromJson(typeof(CompositeSaveData), json) as CompositeSaveData;
                isComposite = composite != null && composite.components != null && composite.components.Count > 0;
            }
            catch
            {
                isComposite = false;
            }

            if (!isComposite)
            {
                // Falls back to index 0 when every savable is an addon.
                var first = FindMainSavable() ?? _savables[0];
                var dataObj = _jsonSerializer.FromJson(first.SavedDataType, json);
                first.Load(dataObj);
                return;
            }

            foreach (var comp in composite.components)
            {
                if (comp == null || string.IsNullOrEmpty(comp.type) || string.IsNullOrEmpty(comp.json)) continue;
                // Entries with a blank type or JSON, a type that cannot be resolved, or no
                // matching component are skipped without error.
                var targetType = Type.GetType(comp.type);
                if (targetType == null) continue;

                // Matches by saved data type or by component type; the first match in array order
                // receives the data.
                ISavable target = Array.Find(_savables, s => s != null && (s.SavedDataType == targetType || s.GetType() == targetType));
                if (target == null) continue;
                var obj = _jsonSerializer.FromJson(targetType, comp.json);
                target.Load(obj);
            }
        }

        /// <summary>
        /// Reports destruction once; repeat calls, or calls while IgnoreUnityEvents is true, do
        /// nothing.
        /// </summary>
        public void MarkDestroyed()
        {
            if (_markedDestroyed || IgnoreUnityEvents())
            {
                return;
            }

            _markedDestroyed = true;
            state = SaveTargetState.Destroyed;
            _levelProgress.OnToBeSavedDestroy(this);
        }

        protected override void OnEnabled()
        {
            base.OnEnabled();

            if (_markedDestroyed)
            {
                return;
            }

            state = SaveTargetState.Active;
            // Reports only when _levelProgress has been injected; the disable and destroy
            // callbacks call it without that check.
            _levelProgress?.OnToBeSavedEnabled(this);
        }

        /// <summary>
        /// Skipped after MarkDestroyed so the destruction is not reported twice.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            if (_markedDestroyed)
            {
                return;
            }

            state = SaveTargetState.Destroyed;
            _levelProgress.OnToBeSavedDestroy(this);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();

            if (_markedDestroyed)
            {
                return;
            }

            // The Disabled state is saved and restored by Load, which deactivates the object
            // without loading its payload.
            state = SaveTargetState.Disabled;
            _levelProgress.OnToBeSavedDisabled(this);
        }
    }
}
