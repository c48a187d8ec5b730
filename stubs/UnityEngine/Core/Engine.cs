// Stand-in entry point that plays the Unity engine's frame loop (not a Unity API): life cycle, coroutines, Invoke, Destroy, Time.
//
// One frame of Step():
//   1. Time advances: unscaled by FrameStep, scaled by min(FrameStep, maximumDeltaTime) * timeScale; frameCount + 1.
//   2. Actions given to Post (and the main-thread SynchronizationContext's continuations) run.
//   3. Start for scripts enabled since the last frame.
//   4. Fixed steps while fixedTime + fixedDeltaTime <= time: FixedUpdate, OnFixedUpdate, WaitForFixedUpdate coroutines.
//   5. Start again (scripts made in FixedUpdate), Update, due Invokes, coroutines (null, WaitForSeconds,
//      realtime/custom instructions, nested ones, objects with isDone such as AsyncOperation), OnUpdate.
//   6. Start again (scripts made in Update), LateUpdate, OnLateUpdate.
//   7. OnGUI, one pass (see GUI in ImmediateGui.cs).
//   8. WaitForEndOfFrame coroutines, OnEndOfFrame, then objects given to Destroy go (OnDisable, OnDestroy).
// Messages (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit) are
// found by reflection, any visibility, inherited, cached per type. Exceptions are logged with Debug.LogException.
//
// [RuntimeInitializeOnLoadMethod]: RunRuntimeInitializers(assemblies) runs the static methods of the load types
// SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad (in that order);
// RunAfterSceneLoadInitializers(assemblies) runs the AfterSceneLoad ones (the default load type): call it after the
// first scene is loaded.
//
// Scenes (stand-in members for the SceneManagement stand-in): every GameObject has a scene handle. New root objects
// take CurrentSceneHandle, children take their parent's, DontDestroyOnLoad moves a root to the SceneManager's
// DontDestroyOnLoad scene. AllRootObjects lists the live root objects of every scene; GetSceneHandle/SetSceneHandle
// read and move them. Reset also clears the SceneManager's loaded scenes (its registered builders stay).
// Prefabs (assets): CreatePrefab (or new GameObject while CreatingAssets is true, e.g. for a prefab's children) makes
// an object that is in no scene, never active in the hierarchy (so its scripts get no messages) and not found by
// Find*; Instantiate of it makes a normal live copy.
// Quit() sends OnApplicationQuit to the live scripts (the start calls it when the program ends).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FrameStep = 1f / 60f;

        public static event Action OnFixedUpdate;
        public static event Action OnUpdate;
        public static event Action OnLateUpdate;
        public static event Action OnEndOfFrame;

        // Stand-in scene member (see the top of this file).
        public static int CurrentSceneHandle;
        public const int DontDestroyOnLoadHandle = -1;

        // Stand-in member: while true, new GameObjects are made as prefabs (see the top of this file).
        public static bool CreatingAssets;

        private const int WaitFrame = 0;
        private const int WaitSeconds = 1;
        private const int WaitFixed = 2;
        private const int WaitEndOfFrame = 3;
        private const int WaitChild = 4;
        private const int WaitIsDone = 5;

        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static MonoBehaviour[] s_BehaviourSnapshot;
        private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_DelayedDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        private static readonly ConcurrentDictionary<Type, PropertyInfo> s_IsDone = new ConcurrentDictionary<Type, PropertyInfo>();
        private static readonly MainThreadContext s_Context = new MainThreadContext();
        private static long s_Seq;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public int Frame;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Engine.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        static Engine()
        {
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // Frame loop

        public static void Post(Action action)
        {
            if (action != null)
            {
                s_Posted.Enqueue(action);
            }
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                RunFrame();
            }
        }

        public static void RunFor(float seconds)
        {
            double end = Time.s_UnscaledTime + seconds - 1e-6;
            while (Time.s_UnscaledTime < end)
            {
                RunFrame();
            }
        }

        private static void RunFrame()
        {
            if (SynchronizationContext.Current != s_Context)
            {
                SynchronizationContext.SetSynchronizationContext(s_Context);
            }

            float step = FrameStep > 0f ? FrameStep : 1f / 60f;
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = step;
            Time.s_UnscaledTime += step;
            Time.s_Realtime += step;
            Time.s_DeltaTime = Math.Min(step, Time.s_MaximumDeltaTime) * Time.s_TimeScale;
            Time.s_Time += Time.s_DeltaTime;

            RunPosted();
            RunStarts();

            while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-7)
            {
                Time.s_FixedTime += Time.s_FixedDeltaTime;
                Time.s_InFixedTimeStep = true;
                try
                {
                    CallAll("FixedUpdate");
                    Raise(OnFixedUpdate);
                    ResumeCoroutines(WaitFixed);
                }
                finally
                {
                    Time.s_InFixedTimeStep = false;
                }
            }

            RunStarts();
            CallAll("Update");
            RunInvokes();
            ResumeCoroutines(WaitFrame);
            Raise(OnUpdate);
            RunStarts();
            CallAll("LateUpdate");
            Raise(OnLateUpdate);
            GUI.BeginPass();
            // Unity calls OnGUI several times a frame, once for each GUI event such as Layout and
            // Repaint; here each started, enabled script gets exactly one call per frame, inside
            // this one BeginPass/EndPass pass.
            CallAll("OnGUI");
            GUI.EndPass();
            ResumeCoroutines(WaitEndOfFrame);
            Raise(OnEndOfFrame);
            // Pending destroys run only here, after the WaitForEndOfFrame coroutines and
            // OnEndOfFrame have resumed; Unity destroys such objects before rendering, so there an
            // end-of-frame coroutine of that frame already finds them gone, while here they still
            // exist at that point.
            RunDestroys();
        }

        private static void RunPosted()
        {
            int count = s_Posted.Count;
            for (int i = 0; i < count && s_Posted.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }

            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    ((Action)d)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public static void Reset()
        {
            for (int pass = 0; pass < 3 && (s_GameObjects.Count > 0 || s_ScriptableObjects.Count > 0); pass++)
            {
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                    {
                        DestroyNow(go);
                    }
                }

                foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                {
                    DestroyNow(so);
                }
            }

            s_GameObjects.Clear();
            s_ScriptableObjects.Clear();
            s_Behaviours.Clear();
            s_BehaviourSnapshot = null;
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            s_DelayedDestroy.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }

            SceneManager.ResetState();
            GUI.BeginPass();
            GUI.EndPass();
            OnFixedUpdate = null;
            OnUpdate = null;
            OnLateUpdate = null;
            OnEndOfFrame = null;
            CurrentSceneHandle = 0;
            CreatingAssets = false;
            FrameStep = 1f / 60f;
            Time.ResetClock();
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        // Sends OnApplicationQuit to every live script (the start calls it when the program quits).
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (!mb.m_Destroyed && mb.m_Awoken)
                {
                    SendMessageTo(mb, "OnApplicationQuit");
                }
            }
        }

        // Runtime initializers

        public static void RunRuntimeInitializers(params Assembly[] assemblies)
        {
            RunInitializers(assemblies, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(assemblies, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializers(assemblies, RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializers(assemblies, RuntimeInitializeLoadType.BeforeSceneLoad);
        }

        public static void RunAfterSceneLoadInitializers(params Assembly[] assemblies)
        {
            RunInitializers(assemblies, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializers(Assembly[] assemblies, RuntimeInitializeLoadType loadType)
        {
            foreach (Assembly assembly in assemblies ?? Array.Empty<Assembly>())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types)
                {
                    if (type.ContainsGenericParameters)
                    {
                        continue;
                    }

                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr == null || attr.loadType != loadType || m.GetParameters().Length != 0)
                        {
                            continue;
                        }

                        try
                        {
                            m.Invoke(null, null);
                        }
                        catch (TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException ?? e);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        // Scenes and prefabs (stand-in members)

        public static IEnumerable<GameObject> AllRootObjects
        {
            get
            {
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (!go.m_Destroyed && !go.m_IsAsset && go.m_Transform.m_Parent == null)
                    {
                        yield return go;
                    }
                }
            }
        }

        public static int GetSceneHandle(GameObject go)
        {
            return go.m_SceneHandle;
        }

        public static void SetSceneHandle(GameObject go, int handle)
        {
            go.transform.root.gameObject.SetSceneHandleRecursive(handle);
        }

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            bool was = CreatingAssets;
            CreatingAssets = true;
            try
            {
                return new GameObject(name, components);
            }
            finally
            {
                CreatingAssets = was;
            }
        }

        // Registries

        internal static void RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && !go.m_IsAsset)
                {
                    yield return go;
                }
            }
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Transform == t)
                {
                    return index;
                }

                if (!go.m_Destroyed && !go.m_IsAsset && go.m_Transform.m_Parent == null && go.m_SceneHandle == t.m_GameObject.m_SceneHandle)
                {
                    index++;
                }
            }

            return 0;
        }

        internal static Object FindFirst(Type type, bool includeInactive)
        {
            List<Object> all = FindAll(type, includeInactive, true);
            return all.Count > 0 ? all[0] : null;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            return FindAll(type, includeInactive, false);
        }

        private static List<Object> FindAll(Type type, bool includeInactive, bool firstOnly)
        {
            var result = new List<Object>();
            if (type == null)
            {
                return result;
            }

            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || go.m_IsAsset || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }

                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }

                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                        if (firstOnly)
                        {
                            return result;
                        }
                    }
                }

                if (firstOnly && result.Count > 0)
                {
                    return result;
                }
            }

            foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
            {
                if (!so.m_Destroyed && type.IsInstanceOfType(so))
                {
                    result.Add(so);
                    if (firstOnly)
                    {
                        return result;
                    }
                }
            }

            return result;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (name.IndexOf('/') >= 0)
            {
                bool rootOnly = name[0] == '/';
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? "" : path.Substring(slash + 1);
                foreach (GameObject go in LiveGameObjects())
                {
                    if (go.m_Name != first || !go.activeInHierarchy || (rootOnly && go.m_Transform.m_Parent != null))
                    {
                        continue;
                    }

                    Transform t = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
                    if (t != null && t.m_GameObject.activeInHierarchy)
                    {
                        return t.m_GameObject;
                    }
                }

                return null;
            }

            foreach (GameObject go in LiveGameObjects())
            {
                if (go.m_Name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }

            return null;
        }

        // Components

        internal static Component CreateComponent(Type type)
        {
            Component c;
            try
            {
                // The engine makes components itself: a class that declares only constructors with
                // parameters gets the shortest one with default arguments, so its field initializers run.
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?? type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(k => k.GetParameters().Length).First();
                c = (Component)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }

            if (c is MonoBehaviour mb)
            {
                mb.m_Seq = Interlocked.Increment(ref s_Seq);
                mb.m_Order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            }

            return c;
        }

        internal static void AddRequiredComponents(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t == null || t == typeof(Transform) || t == type)
                    {
                        continue;
                    }

                    if (t == typeof(RectTransform))
                    {
                        EnsureRectTransform(go);
                    }
                    else if (go.FindComponent(t) == null && !t.IsAbstract && !t.IsInterface && typeof(Component).IsAssignableFrom(t))
                    {
                        go.AddComponent(t);
                    }
                }
            }
        }

        internal static RectTransform EnsureRectTransform(GameObject go)
        {
            if (go.m_Transform is RectTransform existing)
            {
                return existing;
            }

            Transform old = go.m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int index = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[index] = rt;
            }

            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }

            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            return rt;
        }

        // Life cycle

        internal static void AwakeAndEnable(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
            {
                return;
            }

            DoAwake(mb);
            if (!mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
            {
                DoEnable(mb);
            }
        }

        private static void DoAwake(MonoBehaviour mb)
        {
            if (mb.m_Awoken)
            {
                return;
            }

            mb.m_Awoken = true;
            InsertBehaviour(mb);
            SendMessageTo(mb, "Awake");
        }

        private static void DoEnable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                return;
            }

            mb.m_OnEnableCalled = true;
            if (!mb.m_Started && !mb.m_StartQueued)
            {
                mb.m_StartQueued = true;
                s_StartQueue.Add(mb);
            }

            SendMessageTo(mb, "OnEnable");
        }

        private static void DoDisable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled)
            {
                return;
            }

            mb.m_OnEnableCalled = false;
            SendMessageTo(mb, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || !mb.m_Awoken || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
            {
                return;
            }

            if (mb.m_Enabled)
            {
                DoEnable(mb);
            }
            else
            {
                DoDisable(mb);
            }
        }

        internal static void ActivateHierarchy(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }

            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }

                AwakeAndEnable(c);
            }

            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && child.m_Parent == go.m_Transform)
                {
                    ActivateHierarchy(child.m_GameObject);
                }
            }
        }

        /// <summary>
        /// Stand-in entry point: wakes a loaded scene's root objects the way Unity does, all active at once, then
        /// Awake and OnEnable for every behaviour in script execution order ([DefaultExecutionOrder]), so what runs
        /// first (a SceneContext, say) already sees the whole scene active.
        /// </summary>
        public static void ActivateScene(params GameObject[] roots)
        {
            var woken = new List<MonoBehaviour>();
            foreach (GameObject root in roots)
            {
                bool was = root.activeInHierarchy;
                root.m_ActiveSelf = true;
                if (!was && root.activeInHierarchy)
                {
                    woken.AddRange(root.GetComponentsInChildren<MonoBehaviour>(false));
                }
            }

            foreach (MonoBehaviour mb in woken.OrderBy(b => b.m_Order).ToList())
            {
                if (mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
                {
                    AwakeAndEnable(mb);
                }
            }
        }

        internal static void DeactivateHierarchy(GameObject go)
        {
            Deactivate(go, true);
        }

        private static void Deactivate(GameObject go, bool isRoot)
        {
            if (go.m_Destroyed || (!isRoot && !go.m_ActiveSelf))
            {
                return;
            }

            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    DoDisable(mb);
                    StopAllCoroutines(mb);
                }
            }

            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Deactivate(child.m_GameObject, false);
            }
        }

        private static void InsertBehaviour(MonoBehaviour mb)
        {
            int lo = 0;
            int hi = s_Behaviours.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                MonoBehaviour other = s_Behaviours[mid];
                if (other.m_Order < mb.m_Order || (other.m_Order == mb.m_Order && other.m_Seq < mb.m_Seq))
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }

            s_Behaviours.Insert(lo, mb);
            s_BehaviourSnapshot = null;
        }

        private static MonoBehaviour[] Snapshot()
        {
            return s_BehaviourSnapshot ??= s_Behaviours.ToArray();
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 100 && s_StartQueue.Count > 0; pass++)
            {
                MonoBehaviour[] queue = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in queue)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableCalled)
                    {
                        continue;
                    }

                    mb.m_Started = true;
                    SendMessageTo(mb, "Start");
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_OnEnableCalled)
                {
                    continue;
                }

                MethodInfo m = FindMethod(mb.GetType(), message);
                if (m != null)
                {
                    Call(mb, m, null);
                }
            }
        }

        // Calls a no-argument method by name (Unity's messages, Invoke); an IEnumerator result runs as a coroutine.
        internal static void SendMessageTo(Object target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m != null)
            {
                Call(target, m, null);
            }
        }

        private static object Call(Object target, MethodInfo m, object[] args)
        {
            object result = null;
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }

            if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                StartCoroutine(mb, routine, m.Name);
            }

            return result;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            return s_Methods.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == key.Item2 && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
                        {
                            return m;
                        }
                    }
                }

                return null;
            });
        }

        internal static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);
        }

        internal static void InitScriptableObject(ScriptableObject so)
        {
            SendMessageTo(so, "Awake");
            if (!so.m_Destroyed)
            {
                so.m_OnEnableCalled = true;
                SendMessageTo(so, "OnEnable");
            }
        }

        // Destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed)
            {
                return;
            }

            if (t > 0f)
            {
                s_DelayedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
            }
            else if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        private static void RunDestroys()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].Value <= Time.s_Time + 1e-7)
                {
                    Object obj = s_DelayedDestroy[i].Key;
                    s_DelayedDestroy.RemoveAt(i);
                    if (!s_PendingDestroy.Contains(obj))
                    {
                        s_PendingDestroy.Add(obj);
                    }
                }
            }

            for (int pass = 0; pass < 100 && s_PendingDestroy.Count > 0; pass++)
            {
                Object[] pending = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in pending)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed)
            {
                return;
            }

            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    if (so.m_OnEnableCalled)
                    {
                        so.m_OnEnableCalled = false;
                        SendMessageTo(so, "OnDisable");
                    }

                    SendMessageTo(so, "OnDestroy");
                    so.m_Destroyed = true;
                    s_ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                DeactivateHierarchy(go);
            }

            SendOnDestroy(go);
            if (go.m_Destroyed)
            {
                return;
            }

            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            MarkDestroyed(go);
        }

        private static void SendOnDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    StopAllCoroutines(mb);
                    CancelInvoke(mb, null);
                    if (mb.m_Awoken)
                    {
                        SendMessageTo(mb, "OnDestroy");
                    }
                }
            }

            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                SendOnDestroy(child.m_GameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            s_GameObjects.Remove(go);
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    RemoveBehaviour(mb);
                }
            }

            foreach (Transform child in go.m_Transform.m_Children)
            {
                MarkDestroyed(child.m_GameObject);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                DoDisable(mb);
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.m_Awoken)
                {
                    SendMessageTo(mb, "OnDestroy");
                }

                RemoveBehaviour(mb);
            }

            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }

        private static void RemoveBehaviour(MonoBehaviour mb)
        {
            if (s_Behaviours.Remove(mb))
            {
                s_BehaviourSnapshot = null;
            }
        }

        // Invoke

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            if (owner.m_Destroyed || string.IsNullOrEmpty(method))
            {
                return;
            }

            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.s_Time + Math.Max(0f, delay), Frame = Time.s_FrameCount });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.Owner == owner && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            if (s_Invokes.Count == 0)
            {
                return;
            }

            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Owner.m_Destroyed)
                {
                    s_Invokes.Remove(e);
                    continue;
                }

                if (e.Due > Time.s_Time + 1e-7 || e.Frame >= Time.s_FrameCount || !s_Invokes.Contains(e))
                {
                    continue;
                }

                s_Invokes.Remove(e);
                MethodInfo m = FindMethod(e.Owner.GetType(), e.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }

                Call(e.Owner, m, null);
            }
        }

        // Coroutines

        internal static IEnumerator CallNamedCoroutine(MonoBehaviour owner, string methodName, object value)
        {
            MethodInfo m = null;
            for (Type t = owner.GetType(); t != null && !IsEngineBase(t) && m == null; t = t.BaseType)
            {
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = candidate.GetParameters().Length;
                    if (candidate.Name == methodName && typeof(IEnumerator).IsAssignableFrom(candidate.ReturnType) && (n == 0 || (n == 1 && value != null)))
                    {
                        m = candidate;
                        break;
                    }
                }
            }

            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }

            try
            {
                return (IEnumerator)m.Invoke(owner, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner.m_GameObject != null ? owner.m_GameObject.m_Name : "") + "' is inactive!");
                return null;
            }

            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                bool moved;
                try
                {
                    moved = co.m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }

                if (co.m_Done)
                {
                    return;
                }

                if (!moved)
                {
                    Finish(co);
                    return;
                }

                object y = co.m_Routine.Current;
                co.m_ResumeFrame = Time.s_FrameCount + 1;
                co.m_Child = null;
                co.m_Awaited = null;
                switch (y)
                {
                    case null:
                        co.m_WaitKind = WaitFrame;
                        return;
                    case WaitForSeconds ws:
                        co.m_WaitKind = WaitSeconds;
                        co.m_WaitUntil = Time.time + ws.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_WaitKind = WaitFixed;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_WaitKind = WaitEndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.m_Done)
                        {
                            continue;
                        }

                        co.m_WaitKind = WaitChild;
                        co.m_Child = other;
                        return;
                    case IEnumerator nested:
                        var child = new Coroutine { m_Owner = co.m_Owner, m_Routine = nested, m_Nested = true };
                        s_Coroutines.Add(child);
                        Advance(child);
                        if (child.m_Done)
                        {
                            continue;
                        }

                        co.m_WaitKind = WaitChild;
                        co.m_Child = child;
                        return;
                    default:
                        if (IsDoneProperty(y.GetType()) != null)
                        {
                            co.m_WaitKind = WaitIsDone;
                            co.m_Awaited = y;
                        }
                        else
                        {
                            co.m_WaitKind = WaitFrame;
                        }

                        return;
                }
            }
        }

        private static PropertyInfo IsDoneProperty(Type type)
        {
            return s_IsDone.GetOrAdd(type, t =>
            {
                PropertyInfo p = t.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
                return p != null && p.PropertyType == typeof(bool) ? p : null;
            });
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
        }

        private static void ResumeCoroutines(int phase)
        {
            if (s_Coroutines.Count == 0)
            {
                return;
            }

            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }

                MonoBehaviour owner = co.m_Owner;
                if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }

                if (!IsReady(co, phase))
                {
                    continue;
                }

                Advance(co);
                ResumeWaiters(co);
            }
        }

        // Parents waiting on a coroutine that just ended go on in the same frame, as in Unity.
        private static void ResumeWaiters(Coroutine finished)
        {
            if (!finished.m_Done)
            {
                return;
            }

            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (!co.m_Done && co.m_WaitKind == WaitChild && co.m_Child == finished)
                {
                    Advance(co);
                    ResumeWaiters(co);
                }
            }
        }

        private static bool IsReady(Coroutine co, int phase)
        {
            switch (co.m_WaitKind)
            {
                case WaitFixed:
                    return phase == WaitFixed;
                case WaitEndOfFrame:
                    return phase == WaitEndOfFrame;
            }

            if (phase != WaitFrame)
            {
                // A parent waiting on a child that finished in a fixed or end-of-frame phase resumes there too.
                return co.m_WaitKind == WaitChild && co.m_Child.m_Done;
            }

            switch (co.m_WaitKind)
            {
                case WaitFrame:
                    return Time.s_FrameCount >= co.m_ResumeFrame;
                case WaitSeconds:
                    return Time.s_FrameCount >= co.m_ResumeFrame && Time.time >= co.m_WaitUntil;
                case WaitChild:
                    return co.m_Child.m_Done;
                case WaitIsDone:
                    try
                    {
                        return Time.s_FrameCount >= co.m_ResumeFrame && (bool)IsDoneProperty(co.m_Awaited.GetType()).GetValue(co.m_Awaited);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        return true;
                    }
            }

            return true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner)
            {
                Stop(routine);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            if (s_Coroutines.Count == 0)
            {
                return;
            }

            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == owner)
                {
                    Finish(co);
                }
            }
        }

        private static void Stop(Coroutine co)
        {
            Finish(co);
            if (co.m_Child != null && co.m_Child.m_Nested)
            {
                Stop(co.m_Child);
            }
        }
    }
}
