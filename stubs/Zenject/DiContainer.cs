// Stand-in for Zenject.DiContainer: a small reflection-based container (bindings, scopes, [Inject] members,
// prefab instantiation with injection before Awake, NonLazy, IInitializable/IDisposable, parent containers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum BindingSource
    {
        New,
        Instance,
        NewComponentOnNewGameObject,
        ComponentInNewPrefab,
    }

    internal enum BindingScope
    {
        Transient,
        Single,
        Cached,
    }

    internal sealed class Binding
    {
        public DiContainer Container;
        public Type[] Contracts;
        public Type Concrete;
        public object Id;
        public BindingSource Source;
        public BindingScope Scope;
        public object Instance;
        public Object Prefab;
        public string GameObjectName;
        public Transform Parent;
        public object[] Arguments;
        public Action<InjectContext, object> OnInstantiated;
        public bool NonLazy;
        public bool HasCached;
        public object Cached;
        public bool Creating;

        public override string ToString() => string.Join(", ", Contracts.Select(c => c.Name));
    }

    public class DiContainer
    {
        // Objects injected by any container: queued scene objects and LazyInject skip them.
        private static readonly ConditionalWeakTable<object, object> _injected = new ConditionalWeakTable<object, object>();

        private readonly DiContainer _parent;
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<Type, List<Binding>> _byContract = new Dictionary<Type, List<Binding>>();
        private readonly List<object> _injectQueue = new List<object>();
        private readonly HashSet<object> _queued = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly List<IInitializable> _initializables = new List<IInitializable>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _resolvedRoots;
        private bool _disposed;

        public DiContainer()
        {
        }

        internal DiContainer(DiContainer parent)
        {
            _parent = parent;
        }

        // Parent of new objects made without an explicit parent (the ProjectContext's transform for the project container).
        internal Transform DefaultParent { get; set; }

        #region Bind

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() =>
            new ConcreteIdBinderGeneric<TContract>(AddBinding(new[] { typeof(TContract) }, typeof(TContract)));

        public ConcreteIdBinderNonGeneric Bind(params Type[] contractTypes)
        {
            if (contractTypes == null || contractTypes.Length == 0)
                throw new ZenjectException("Bind needs at least one contract type");
            return new ConcreteIdBinderNonGeneric(AddBinding(contractTypes, contractTypes[0]));
        }

        public FromBinderNonGeneric BindInterfacesAndSelfTo<T>() => BindInterfacesAndSelfTo(typeof(T));

        public FromBinderNonGeneric BindInterfacesAndSelfTo(Type type) =>
            new FromBinderNonGeneric(AddBinding(type.GetInterfaces().Prepend(type).ToArray(), type));

        private Binding AddBinding(Type[] contracts, Type concrete)
        {
            var binding = new Binding { Container = this, Contracts = contracts.Distinct().ToArray(), Concrete = concrete };
            _bindings.Add(binding);
            foreach (Type contract in binding.Contracts)
            {
                if (!_byContract.TryGetValue(contract, out List<Binding> list))
                    _byContract[contract] = list = new List<Binding>();
                list.Add(binding);
            }
            return binding;
        }

        internal void QueueForInject(object instance)
        {
            if (instance != null && !_resolvedRoots && !IsInjected(instance) && _queued.Add(instance))
                _injectQueue.Add(instance);
        }

        #endregion

        #region Resolve

        public TContract Resolve<TContract>() => (TContract)ResolveType(typeof(TContract), false, null, null);

        internal object ResolveType(Type type, bool optional, object injectee, List<object> extraArgs)
        {
            if (extraArgs != null)
            {
                int index = extraArgs.FindIndex(a => a != null && type.IsInstanceOfType(a));
                if (index >= 0)
                {
                    object arg = extraArgs[index];
                    extraArgs.RemoveAt(index);
                    return arg;
                }
            }
            if (type == typeof(DiContainer))
                return this;

            for (DiContainer container = this; container != null; container = container._parent)
            {
                List<Binding> matches = container.Matches(type);
                if (matches.Count == 1)
                    return container.GetInstance(matches[0]);
                if (matches.Count > 1)
                    throw new ZenjectException($"Found multiple matches when only one was expected for type '{type}'"
                                               + $" while injecting into '{Describe(injectee)}'");
            }

            if (TryGetElementType(type, out Type elementType))
            {
                var items = new List<object>();
                for (DiContainer container = this; container != null; container = container._parent)
                    items.AddRange(container.Matches(elementType).Select(container.GetInstance));
                return MakeCollection(type, elementType, items);
            }

            if (optional)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            throw new ZenjectException($"Unable to resolve '{type}' while injecting into '{Describe(injectee)}'");
        }

        /// <summary>
        /// Only bindings without an id count here, so a binding given an id through WithId is never
        /// resolved by this stub; Zenject does resolve such a binding for any injection point that
        /// asks for the same id.
        /// </summary>
        private List<Binding> Matches(Type type) =>
            _byContract.TryGetValue(type, out List<Binding> list) ? list.Where(b => b.Id == null).ToList() : new List<Binding>();

        private static string Describe(object injectee) =>
            injectee == null ? "(root)" : injectee is Type t ? t.FullName : injectee.GetType().FullName;

        private static bool TryGetElementType(Type type, out Type elementType)
        {
            elementType = null;
            if (type.IsArray)
                elementType = type.GetElementType();
            else if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(IEnumerable<>)
                    || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>))
                    elementType = type.GetGenericArguments()[0];
            }
            return elementType != null;
        }

        private static object MakeCollection(Type type, Type elementType, List<object> items)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (object item in items) list.Add(item);
            return list;
        }

        private object GetInstance(Binding binding)
        {
            if (binding.Source == BindingSource.Instance)
            {
                // A queued (scene) object resolved before the queue is flushed gets injected first.
                if (binding.Instance != null && _queued.Contains(binding.Instance))
                    LazyInject(binding.Instance);
                return binding.Instance;
            }
            if (binding.HasCached)
                return binding.Cached;
            if (binding.Creating)
                throw new ZenjectException($"Circular dependency while creating '{binding.Concrete}'");

            binding.Creating = true;
            try
            {
                return Create(binding);
            }
            finally
            {
                binding.Creating = false;
            }
        }

        private object Create(Binding binding)
        {
            Type concrete = binding.Concrete;
            List<object> args = binding.Arguments?.ToList() ?? new List<object>();
            object result;
            switch (binding.Source)
            {
                case BindingSource.NewComponentOnNewGameObject:
                {
                    var gameObject = new GameObject(binding.GameObjectName ?? "GameObject");
                    gameObject.SetActive(false);
                    Transform parent = binding.Parent != null ? binding.Parent : DefaultParent;
                    if (parent != null) gameObject.transform.SetParent(parent, false);
                    result = gameObject.AddComponent(concrete);
                    Cache(binding, result);
                    InjectExplicit(result, args);
                    gameObject.SetActive(true);
                    break;
                }
                case BindingSource.ComponentInNewPrefab:
                {
                    GameObject gameObject = InstantiateInactive(binding.Prefab, binding.Parent, null, null, out bool activate);
                    if (binding.GameObjectName != null) gameObject.name = binding.GameObjectName;
                    result = FindComponent(gameObject, concrete)
                        ?? throw new ZenjectException($"Prefab '{binding.Prefab.name}' has no component '{concrete}'");
                    Cache(binding, result);
                    InjectGameObjectInternal(gameObject, result, args);
                    if (activate) gameObject.SetActive(true);
                    break;
                }
                default:
                    if (typeof(Component).IsAssignableFrom(concrete))
                        throw new ZenjectException($"'{concrete}' is a component: bind it from a GameObject or a prefab");
                    result = Construct(concrete, args);
                    Cache(binding, result);
                    InjectExplicit(result, args);
                    break;
            }
            if (args.Any(a => a != null))
                throw new ZenjectException($"Passed unnecessary arguments when creating '{concrete}'");
            binding.OnInstantiated?.Invoke(new InjectContext(), result);
            return result;
        }

        private static void Cache(Binding binding, object instance)
        {
            if (binding.Scope == BindingScope.Transient) return;
            binding.Cached = instance;
            binding.HasCached = true;
        }

        private object Construct(Type type, List<object> args)
        {
            ConstructorInfo ctor = TypeAnalyzer.GetInfo(type).Constructor;
            if (ctor == null)
            {
                if (type.IsValueType)
                    return Activator.CreateInstance(type);
                throw new ZenjectException($"'{type}' has no constructor the container can use");
            }
            object[] parameters = ResolveParameters(ctor, type, args);
            try
            {
                return ctor.Invoke(parameters);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private object[] ResolveParameters(MethodBase method, object injectee, List<object> args)
        {
            ParameterInfo[] infos = method.GetParameters();
            var values = new object[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                ParameterInfo p = infos[i];
                bool optional = p.HasDefaultValue || TypeAnalyzer.IsOptional(p);
                object value = ResolveType(p.ParameterType, optional, injectee, args);
                if (value == null && p.HasDefaultValue) value = p.DefaultValue;
                values[i] = value;
            }
            return values;
        }

        #endregion

        #region Inject

        public void Inject(object injectable) => InjectExplicit(injectable, null);

        // Injects the object now unless some container has injected it already; returns it for chaining.
        public T LazyInject<T>(T instance)
        {
            if (instance != null && !IsInjected(instance))
                InjectExplicit(instance, null);
            return instance;
        }

        public void InjectGameObject(GameObject gameObject) => InjectGameObjectInternal(gameObject, null, null);

        private static bool IsInjected(object instance) => _injected.TryGetValue(instance, out _);

        private void InjectExplicit(object injectable, List<object> args)
        {
            if (injectable == null)
                throw new ZenjectException("Cannot inject into null");
            _injected.AddOrUpdate(injectable, null);
            Type type = injectable.GetType();
            InjectTypeInfo info = TypeAnalyzer.GetInfo(type);
            foreach (InjectMemberInfo member in info.Members)
            {
                object value = ResolveType(member.MemberType, member.Optional, injectable, args);
                // A missing optional dependency keeps the member's own value.
                if (value != null || !member.Optional)
                    member.SetValue(injectable, value);
            }
            foreach (MethodInfo method in info.Methods)
            {
                object[] parameters = ResolveParameters(method, injectable, args);
                try
                {
                    method.Invoke(injectable, parameters);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        // Every MonoBehaviour under the object (inactive ones too), children before their parents;
        // installers are left out as in Zenject. Extra args go only to 'target'.
        private void InjectGameObjectInternal(GameObject gameObject, object target, List<object> args)
        {
            var behaviours = new List<MonoBehaviour>();
            CollectInjectables(gameObject, behaviours);
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour == null) continue;
                InjectExplicit(behaviour, ReferenceEquals(behaviour, target) ? args : null);
            }
        }

        internal static void CollectInjectables(GameObject gameObject, List<MonoBehaviour> result)
        {
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
                CollectInjectables(transform.GetChild(i).gameObject, result);
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                if (behaviour != null && !(behaviour is MonoInstaller))
                    result.Add(behaviour);
            }
        }

        #endregion

        #region Instantiate

        public T Instantiate<T>(IEnumerable<object> extraArgs = null)
        {
            List<object> args = extraArgs?.ToList() ?? new List<object>();
            object instance = Construct(typeof(T), args);
            InjectExplicit(instance, args);
            if (args.Any(a => a != null))
                throw new ZenjectException($"Passed unnecessary arguments when instantiating '{typeof(T)}'");
            return (T)instance;
        }

        public GameObject InstantiatePrefab(Object prefab) => InstantiatePrefab(prefab, null, null, null);

        public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform) =>
            InstantiatePrefab(prefab, parentTransform, position, rotation);

        public T InstantiatePrefabForComponent<T>(Object prefab) => ForComponent<T>(prefab, null, null, null);

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform) =>
            ForComponent<T>(prefab, parentTransform, null, null);

        public T InstantiatePrefabForComponent<T>(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform) =>
            ForComponent<T>(prefab, parentTransform, position, rotation);

        // A component prefab gives its own copy (as Object.Instantiate would); otherwise the first T in the copy.
        private T ForComponent<T>(Object prefab, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject gameObject = InstantiatePrefab(prefab, parent, position, rotation);
            object component = null;
            if (prefab is Component original && original is T)
            {
                int index = Array.IndexOf(original.gameObject.GetComponents<Component>(), original);
                Component[] copies = gameObject.GetComponents<Component>();
                if (index >= 0 && index < copies.Length && copies[index] is T) component = copies[index];
            }
            component ??= FindComponent(gameObject, typeof(T));
            if (component == null)
                throw new ZenjectException($"Could not find component '{typeof(T)}' on prefab instance '{gameObject.name}'");
            return (T)component;
        }

        private static Component FindComponent(GameObject gameObject, Type type) =>
            gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c != null && type.IsInstanceOfType(c));

        private GameObject InstantiatePrefab(Object prefab, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject gameObject = InstantiateInactive(prefab, parent, position, rotation, out bool activate);
            InjectGameObject(gameObject);
            if (activate) gameObject.SetActive(true);
            return gameObject;
        }

        // As Zenject does: the prefab is switched off while copied, so the copy's Awake/OnEnable wait until it is
        // injected and switched back on.
        private GameObject InstantiateInactive(Object prefab, Transform parent, Vector3? position, Quaternion? rotation,
                                               out bool activate)
        {
            GameObject prefabObject = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (prefabObject == null)
                throw new ZenjectException($"Expected a GameObject or a Component as prefab, got '{prefab}'");
            if (parent == null) parent = DefaultParent;
            activate = prefabObject.activeSelf;
            if (activate) prefabObject.SetActive(false);
            try
            {
                return position.HasValue
                    ? Object.Instantiate(prefabObject, position.Value, rotation.Value, parent)
                    : Object.Instantiate(prefabObject, parent);
            }
            finally
            {
                if (activate) prefabObject.SetActive(true);
            }
        }

        #endregion

        #region Start and end

        // What a context does once its installers ran: inject the queued objects, make the NonLazy instances,
        // then the instances bound as IInitializable and IDisposable.
        internal void ResolveRoots()
        {
            if (_resolvedRoots) return;
            _resolvedRoots = true;
            for (int i = 0; i < _injectQueue.Count; i++)
            {
                if (!(_injectQueue[i] is Object unityObject) || unityObject != null)
                    LazyInject(_injectQueue[i]);
            }
            _injectQueue.Clear();
            _queued.Clear();
            for (int i = 0; i < _bindings.Count; i++)
            {
                if (_bindings[i].NonLazy)
                    GetInstance(_bindings[i]);
            }
            foreach (Binding binding in Matches(typeof(IInitializable)))
            {
                var instance = (IInitializable)GetInstance(binding);
                if (!_initializables.Any(x => ReferenceEquals(x, instance))) _initializables.Add(instance);
            }
            foreach (Binding binding in Matches(typeof(IDisposable)))
            {
                var instance = (IDisposable)GetInstance(binding);
                if (!_disposables.Any(x => ReferenceEquals(x, instance))) _disposables.Add(instance);
            }
        }

        internal void InitializeAll()
        {
            foreach (IInitializable initializable in _initializables.ToList())
                initializable.Initialize();
        }

        internal void DisposeAll()
        {
            if (_disposed) return;
            _disposed = true;
            for (int i = _disposables.Count - 1; i >= 0; i--)
            {
                try
                {
                    _disposables[i].Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        #endregion
    }
}
