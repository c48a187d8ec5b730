// Stand-in for UnityEngine.Animator and the animation types (Unity engine): the animator keeps its parameters and the state last played per layer; there is no controller graph here, so no clip runs, no transition happens and time does not move through a state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        Fixed = 1,
        UnscaledTime = 2
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = string.Empty;
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int FullPath;
        internal int ShortName;
        internal float Normalized;

        public int fullPathHash => FullPath;
        public int shortNameHash => ShortName;

        // Tags come from the controller asset, which is not read here: no state has one.
        public int tagHash => 0;
        public float normalizedTime => Normalized;
        /// <summary>
        /// Length, speed, speedMultiplier and loop are fixed values here. Unity reports them from
        /// the playing state.
        /// </summary>
        public float length => 0f;
        public float speed => 1f;
        public float speedMultiplier => 1f;
        public bool loop => false;
    }

    public struct AnimatorClipInfo
    {
        /// <summary>
        /// Both values are fixed here: clip is null and weight is 0. Unity gives the playing clip
        /// and its blend weight.
        /// </summary>
        public AnimationClip clip => null;
        public float weight => 0f;
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = string.Empty;
        public float time { get; set; }
    }

    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = Array.Empty<AnimationEvent>();
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>();
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public bool applyRootMotion { get; set; }
        public bool fireEvents { get; set; } = true;

        // Parameters and layers are defined by a controller asset, which cannot be read here.
        public AnimatorControllerParameter[] parameters => Array.Empty<AnimatorControllerParameter>();
        public int parameterCount => 0;
        /// <summary>
        /// This reports one layer whenever a controller is set, however many the controller has.
        /// Unity reports the controller's own layer count.
        /// </summary>
        public int layerCount => runtimeAnimatorController != null ? 1 : 0;

        // Unity's name hash: CRC-32 of the name.
        public static int StringToHash(string name) => (int)Crc32.Compute(name ?? string.Empty);

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _bools[id] = true;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _bools[id] = value;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(int id) => _floats.TryGetValue(id, out var value) ? value : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Record(stateName, layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Record(stateNameHash, stateNameHash, layer, normalizedTime);

        /// <summary>
        /// This switches straight to the target state at time 0 and ignores the duration and
        /// offset. Unity blends over the duration and reports a transition meanwhile.
        /// </summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1,
            float fixedTimeOffset = 0f) => Record(stateHashName, stateHashName, layer, 0f);

        private void Record(string stateName, int layer, float normalizedTime)
        {
            stateName ??= string.Empty;
            var dot = stateName.LastIndexOf('.');
            var shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            var fullPath = dot >= 0 ? stateName : "Base Layer." + stateName;
            Record(StringToHash(fullPath), StringToHash(shortName), layer, normalizedTime);
        }

        /// <summary>
        /// The recorded state shows up in GetCurrentAnimatorStateInfo at once. In Unity it appears
        /// only after the animator's next update.
        /// </summary>
        private void Record(int fullPathHash, int shortNameHash, int layer, float normalizedTime)
        {
            var index = layer < 0 ? 0 : layer;
            _states[index] = new AnimatorStateInfo
            {
                FullPath = fullPathHash,
                ShortName = shortNameHash,
                Normalized = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime
            };
        }

        // The state last played on the layer (a blank one if none was).
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            _states.TryGetValue(layerIndex, out var info) ? info : default;

        // There are no transitions here, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

        public bool IsInTransition(int layerIndex) => false;

        // No controller states can be listed here.
        public bool HasState(int layerIndex, int stateID) => false;

        /// <summary>
        /// This gives -1 for every name, even the base layer, which Unity finds at index 0.
        /// </summary>
        public int GetLayerIndex(string layerName) => -1;

        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

        // No clips play, so there are none to report.
        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) => clips.Clear();

        public int GetCurrentAnimatorClipInfoCount(int layerIndex) => 0;

        public void GetNextAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) => clips.Clear();

        public int GetNextAnimatorClipInfoCount(int layerIndex) => 0;

        // Back to the default state: the parameters and the played states are cleared.
        public void Rebind()
        {
            _floats.Clear();
            _ints.Clear();
            _bools.Clear();
            _states.Clear();
        }

        /// <summary>
        /// This does nothing here. In Unity it advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime)
        {
        }
    }

    // Legacy Animation component: keeps its clip; plays nothing.
    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }

        /// <summary>
        /// This returns false even with a clip set. Unity would play the clip and return true.
        /// </summary>
        public bool Play() => false;

        public bool Play(string animation) => false;

        public void Stop()
        {
        }
    }

    internal static class Crc32
    {
        private static readonly uint[] Table = Build();

        public static uint Compute(string text)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(text))
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        public static uint Update(uint crc, byte[] data, int offset, int count)
        {
            for (var i = offset; i < offset + count; i++)
                crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        private static uint[] Build()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
