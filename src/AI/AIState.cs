/*
 * Defines the base for an AI agent's behaviour states. Serialized settings decide when a state may
 * run (armor, weak points, health, boss stage) and which states may interrupt it. The agent wires
 * each instance in through Construct and then drives it with OnAgentStart, OnEnter, OnUpdate,
 * OnExit, OnAgentDied and OnAgentDestroy. Most members forward to the owning agent, so Construct
 * must run before any property that reads Agent. The static half finds every concrete state type
 * in the assembly by reflection and resolves a state from a loose type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AI.Agents;
using AI.PathFinding;
using Extensions;
using Storage;
using UniRx;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace AI
{
    [Serializable]
    public abstract partial class AIState : IRandomizedByWeight
    {
        [SerializeField] private float _randomWeight = 1;
        /// <summary>
        /// An empty allow-list puts no limit on which states may interrupt; both lists are applied
        /// together in CanBeInterrupted.
        /// </summary>
        [SerializeField] private List<PPRHD_AI_State> _canBeInterruptedBy = new List<PPRHD_AI_State>();
        [SerializeField] private List<PPRHD_AI_State> _cannotBeInterruptedBy = new List<PPRHD_AI_State>();
        [SerializeField] private string _tag;
        [SerializeField] public bool RequireArmor;
        [SerializeField] public bool RequireArmorDestroyed;
        [SerializeField] public List<string>   RequiredWeakPoints;
        [SerializeField] public List<string>   RequiredToDestroyWeakPoints;
        /// <summary>
        /// The lower bound is exclusive and the upper bound inclusive, as checked in
        /// IsHealthStateCorrect.
        /// </summary>
        [SerializeField] private float _healthRequiredPercentMin = 0;
        [SerializeField] private float _healthRequiredPercentMax = 100;
        /// <summary>
        /// If the maximum is left at -1, the boss-stage check is skipped entirely.
        /// </summary>
        [SerializeField] private int _RequireStageMin = -1;
        [SerializeField] private int _RequireStageMax = -1;

        /// <summary>
        /// When set, OnExit hands a token of TokenType back to the token bank for this agent.
        /// </summary>
        public bool needToken;
        public PPRHD_TokenBank.TokenType TokenType;

        protected CompositeDisposable CompositeDisposable { get; } = new CompositeDisposable();

        [Inject] public PPRHD_player_locomotion_rb Player { get; private set; }
        [Inject] protected IJsonSerializer JsonSerializer { get; private set; }
        
        [Inject] protected DiContainer DiContainer { get; private set; }

        [NonSerialized] private string _name;

        public abstract PPRHD_AI_State Type { get; }
        public virtual PPRHD_AI_State TypeToSave => Type;
        public virtual bool CanBeRestarted => false;
        public float RandomWeight => _randomWeight;
        public string Tag => _tag;

        protected AIAgent Agent { get; private set; }
        protected bool IsDebugging => Agent.IsDebugging;
        public float StateTime { get; private set; }

        public bool IsArmorStateCorrect
        {
            get
            {
                // An agent with no Armor component passes both checks, because each failing
                // condition needs Armor to be present.
                if (RequireArmor &&
                    Agent.Armor && !Agent.Armor.IsArmorOn.Value)
                    return false;
                if (RequireArmorDestroyed &&
                    Agent.Armor && Agent.Armor.IsArmorOn.Value)
                    return false;
                return true;
            }
        }
        
        public bool IsWeakPointsStateCorrect
        {
            get
            {
                // Every required tag must exist on the agent, and at least one weak point with
                // that tag must still be alive; a tag with no weak point at all logs an error and
                // fails the check.
                foreach (var weakPoint in RequiredWeakPoints)
                {
                    if (Agent.WeakPoints.All(w => w.Tag != weakPoint))
                    {
                        Debug.LogError("PIZDEC!!! Weak point " + weakPoint + " not found");
                        return false;
                    }
                    
                    if (!Agent.WeakPoints.Any(w => w.Tag == weakPoint && !w.IsDead))
                        return false;
                }
                
                // This is the opposite rule: a weak point with the tag must exist, and at least
                // one of them must be dead. Empty lists pass.
                foreach (var weakPoint in RequiredToDestroyWeakPoints)
                {
                    if (Agent.WeakPoints.All(w => w.Tag != weakPoint))
                    {
                        Debug.LogError("PIZDEC!!! Weak point " + weakPoint + " not found");
                        return false;
                    }

                    if (!Agent.WeakPoints.Any(w => w.Tag == weakPoint && w.IsDead))
                        return false;
                }
   
                return true;
            }
        }
        
        /// <summary>
        /// With the default bounds 0 and 100, a percent of exactly 0 fails and 100 passes.
        /// </summary>
        public bool IsHealthStateCorrect => Agent.Health.HealthPercent > _healthRequiredPercentMin && 
                                            Agent.Health.HealthPercent <= _healthRequiredPercentMax;

        /// <summary>
        /// Example: min 0 and max 2 accept only stages 1 and 2. Once a maximum is set, a missing or
        /// disabled BossStages component fails the check.
        /// </summary>
        public bool IsBossStateCorrect => 
            _RequireStageMax == -1 ||
            Agent.BossStages != null &&
            Agent.BossStages.enabled &&
            Agent.BossStages.CurrentBossStage > _RequireStageMin && 
            Agent.BossStages.CurrentBossStage <= _RequireStageMax;

        protected Vector3 Position => Agent.Position;

        protected Quaternion Rotation
        {
            get => Agent.Rotation;
            set => Agent.Rotation = value;
        }
        protected Transform Transform => Agent.Transform;
        protected GameObject GameObject => Agent.GameObject;
        protected Rigidbody Rigidbody => Agent.Rigidbody;
        protected PPRHD_AI_Health Health => Agent.Health;
        protected MELDEVO_AI_Sensor Sensor => Agent.Sensor;
        protected Animator Animator => Agent.Animator;
        protected IPathController PathController => Agent.PathController;
        
        protected void SetFlag(AgentFlag flag) => Agent.Flags.Set(flag);
        protected void ClearFlag(AgentFlag flag) => Agent.Flags.Clear(flag);
        protected void TryClearFlag(AgentFlag flag) => Agent.Flags.TryClear(flag);
        protected bool HasFlag(AgentFlag flag) => Agent.Flags.Has(flag);
        public IDisposable OnFlagSet(AgentFlag flag, Action callback) => Agent.Flags.OnSet(flag, callback);
        public IDisposable OnFlagClear(AgentFlag flag, Action callback) => Agent.Flags.OnClear(flag, callback);
        public IDisposable OnFlagChanged(AgentFlag flag, FlagsContainer<AgentFlag>.OnChangedDelegate callback) => Agent.Flags.OnChanged(flag, callback);
        
        public virtual void Construct(AIAgent agent)
        {
            Agent = agent;
        }
        
        public virtual void OnAgentStart() { }

        public virtual void OnEnter(params object[] args) { }

        public virtual void OnExit()
        {
            if (needToken)
                PPRHD_TokenBank.Instance.ReturnToken(Agent.TokenBankUser, TokenType);
        }

        public virtual void OnUpdate(float deltaTime) { }
        public virtual void OnAgentDied() { }
        public virtual void OnAgentDestroy() => CompositeDisposable.Dispose();
        /// <summary>
        /// Both rules must hold. An empty allow-list admits any state and an empty deny-list blocks
        /// none, so with allow-list {Chase} and an empty deny-list only a Chase state may
        /// interrupt.
        /// </summary>
        public virtual bool CanBeInterrupted(AIState other)
        {
            return (_canBeInterruptedBy.Count == 0 || _canBeInterruptedBy.Contains(other.Type)) && 
                    (_cannotBeInterruptedBy.Count == 0 || !_cannotBeInterruptedBy.Contains(other.Type));
        }

        /// <summary>
        /// The type name is computed on first use and cached in the non-serialized field.
        /// </summary>
        public string Name => !_name.IsNullOrEmpty() ? _name : _name = GetType().Name;
        protected AIState RunState(PPRHD_AI_State state, string tag = "", params object[] args)
        {
            // The calling state is prepended to args, so the new state receives its caller as
            // args[0], followed by the given arguments.
            return Agent.RunState(state, tag, new object[] { this }.Concat(args).ToArray());
        }

        public override string ToString() => GetType().Name;
        
        /// <summary>
        /// JsonUtility copies only serialized fields, so the copy has no Agent, no injected
        /// services and no StateTime, and needs Construct before use.
        /// </summary>
        public AIState GetCopy() => JsonUtility.FromJson(JsonUtility.ToJson(this), GetType()) as AIState;
        
        
        protected T Instantiate<T>(T original, Vector3? position,  Quaternion? rotation = null , Transform parent = null)
            where T : Object
        {
            // Prefabs go through the Zenject container so their components get injected. A null
            // position, rotation or parent falls back to the original's own transform, and any
            // type other than GameObject or MonoBehaviour yields null.
            return original switch
            {
                GameObject go => (T) (Object) DiContainer.InstantiatePrefab(original,
                    position ?? go.transform.position, rotation ?? go.transform.rotation,
                    parent ?? go.transform.parent),
                MonoBehaviour mb => (T) DiContainer.InstantiatePrefabForComponent<T>(original,
                    position ?? mb.transform.position, rotation ?? mb.transform.rotation,
                    parent ?? mb.transform.parent),
                _ => null
            };
        }
        
        public virtual void DrawGui(GameObject editorGameObject) { }

        public void ResetStateTime() => StateTime = 0;
        public void IncreaseStateTime(float deltaTime) => StateTime += deltaTime;
    }

    public partial class AIState
    {
        /// <summary>
        /// A single shared NullState instance serves as the "no state" marker and is compared by
        /// reference.
        /// </summary>
        public static AIState Null { get; } = new States.NullState();
        
        private static Dictionary<string, Type> _availableTypes = 
            new Dictionary<string, Type>();

        public static IEnumerable<Type> AvailableTypes => GetAvailableTypes().Values;
        /// <summary>
        /// The table is built lazily and rebuilt whenever it is empty. Keys are lower-cased names
        /// with every "state" removed, so ChaseState becomes "chase"; ToDictionary throws if two
        /// types reduce to the same key.
        /// </summary>
        private static Dictionary<string, Type> GetAvailableTypes()
        {
            if (_availableTypes == null || _availableTypes.Count == 0)
            {
                var baseType = typeof(AIState);
                _availableTypes = baseType.Assembly.GetTypes()
                    .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                    .ToDictionary(t => t.Name.ToLower().Replace("state", string.Empty));
            }

            return _availableTypes;
        }

        private static Dictionary<string, Type> _cachedTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Lookups accept any casing and an optional "State" suffix. Hits are cached under the
        /// exact input string, so "Chase" and "ChaseState" each get their own cache entry. A null
        /// name returns false.
        /// </summary>
        public static bool TryGetType(string typeName, out Type type)
        {
            type = null;
            if (typeName == null)
                return false;

            var inputTypeName = typeName;

            if (_cachedTypes.TryGetValue(typeName, out type))
            {
                return true;
            }
            
            typeName = typeName.ToLower().Replace("state", string.Empty);
            GetAvailableTypes().TryGetValue(typeName, out type);

            if (type != null)
            {
                _cachedTypes[inputTypeName] = type;
            }
            
            return type != null;
        }

        /// <summary>
        /// By default nothing is persisted; a subclass returns a value here and parses it back in
        /// Load.
        /// </summary>
        public virtual object Save() => null;
        public virtual void Load(string raw) { }
    }
}
