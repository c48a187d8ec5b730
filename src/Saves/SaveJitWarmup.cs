/*
 * Forces the JIT to compile save-related methods early by asking reflection for each method's
 * function pointer. Run works once through a fixed sequence: listed types, filtered top-level
 * types from the assembly declaring ISavable, closed generic types, named UniTask internals,
 * specific generic instantiations and named methods, and finally a few real calls. CompileType
 * recurses into nested types and, for async state machines, into their builder, awaiter and runner
 * instantiations. _visitedTypes ensures each type is processed once. Failures are swallowed per
 * method or per filtered type, and any exception that escapes is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using Zenject;

namespace Saves
{
    /// <summary>
    /// Compiles the methods used while saving in advance, so the first save
    /// does not pay for JIT compilation.
    /// </summary>
    public static class SaveJitWarmup
    {
        /// <summary>
        /// DeclaredOnly limits each type to its own methods, so inherited methods are reached only
        /// through the type that declares them.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Public
                                             | BindingFlags.NonPublic
                                             | BindingFlags.Static
                                             | BindingFlags.Instance
                                             | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Used for constructors and for the fields of async state machines.
        /// </summary>
        private const BindingFlags InstanceMembers = BindingFlags.Public
                                                     | BindingFlags.NonPublic
                                                     | BindingFlags.Instance;

        /// <summary>
        /// Every declared method and instance constructor of these types is compiled, with no name
        /// filter.
        /// </summary>
        private static readonly Type[] WholeTypes =
        {
            typeof(Progress.GameProgress),
            typeof(Progress.GameProfile),
            typeof(Progress.GameProfileWrapper),
            typeof(Progress.GlobalProgressFlags),
            typeof(Progress.SavedGame),
            typeof(LevelProgress),
            typeof(ToBeSaved),
            typeof(SavedTargetData),
            typeof(Storage.StorageService),
            typeof(Storage.JsonSerializer),
            typeof(SteamCloud),
            typeof(ScreenshotMaker),
            typeof(UI.SavingIndicator),
            typeof(SaveProfilerMarkers),
        };

        /// <summary>
        /// CompileType skips open generic types, so these instantiations are listed already closed.
        /// </summary>
        private static readonly Type[] ClosedGenericTypes =
        {
            typeof(UniTaskCompletionSource<UnityEngine.Rendering.AsyncGPUReadbackRequest>),
            typeof(UniTask<UnityEngine.Rendering.AsyncGPUReadbackRequest>),
            typeof(UniTask<UnityEngine.Rendering.AsyncGPUReadbackRequest>.Awaiter),
            typeof(Unity.Collections.NativeArray<byte>),
            typeof(Dictionary<string, Action>),
        };

        /// <summary>
        /// Non-public UniTask nested types are resolved by name; a name that does not resolve gives
        /// null, which CompileType ignores.
        /// </summary>
        private static readonly string[] UniTaskInternalTypes =
        {
            "Cysharp.Threading.Tasks.UniTask+NextFramePromise",
            "Cysharp.Threading.Tasks.UniTask+WhenAllPromise",
            "Cysharp.Threading.Tasks.UniTask+YieldPromise",
        };

        /// <summary>
        /// Open runner definitions found by metadata name, where `1 and `2 give the number of type
        /// parameters; CompileAsyncPlumbing closes them over a state machine.
        /// </summary>
        private static readonly Type AsyncUniTaskRunner =
            typeof(UniTask).Assembly.GetType("Cysharp.Threading.Tasks.CompilerServices.AsyncUniTask`1");

        private static readonly Type AsyncUniTaskVoidRunner =
            typeof(UniTask).Assembly.GetType("Cysharp.Threading.Tasks.CompilerServices.AsyncUniTaskVoid`1");

        private static readonly Type AsyncUniTaskResultRunner =
            typeof(UniTask).Assembly.GetType("Cysharp.Threading.Tasks.CompilerServices.AsyncUniTask`2");

        private const string Tag = "SaveJitWarmup";

        /// <summary>
        /// _compiledMethods counts only methods whose function pointer lookup succeeded.
        /// </summary>
        private static bool _isDone;
        private static readonly HashSet<Type> _visitedTypes = new HashSet<Type>();
        private static int _compiledMethods;

        public static void Run()
        {
            // _isDone is set before any work, so a run that fails is not retried.
            if (_isDone)
                return;
            _isDone = true;

            using (SaveProfilerMarkers.JitWarmup.Auto())
            {
                Stopwatch watch = Stopwatch.StartNew();
                // One try block covers every step, so an exception escaping any step skips all the
                // steps after it.
                try
                {
                    foreach (Type type in WholeTypes)
                        CompileType(type, null);

                    // These types are filtered by member name, and CompileTypeSafe swallows any
                    // error raised for a single type.
                    foreach (Type topLevel in GetTopLevelTypes(typeof(ISavable).Assembly))
                        CompileTypeSafe(topLevel, IsSaveMember);

                    foreach (Type generic in ClosedGenericTypes)
                        CompileType(generic, null);

                    foreach (string nestedName in UniTaskInternalTypes)
                        CompileType(typeof(UniTask).Assembly.GetType(nestedName), null);

                    CompileKnownGenerics();
                    CompileKnownMethods();
                    RunHarmlessCalls();
                }
                catch (Exception exception)
                {
                    UnityEngine.Debug.LogException(exception);
                }

                // The method count and elapsed time are logged only in debug builds.
                if (UnityEngine.Debug.isDebugBuild)
                    UnityEngine.Debug.Log($"[{Tag}] {_compiledMethods} methods in {watch.ElapsedMilliseconds}ms");
            }
        }

        /// <summary>
        /// An ordinal, case-sensitive substring test. "LoadSaved" matches, "save" does not, and
        /// "Serializ" covers both Serialize and Serialized.
        /// </summary>
        private static bool IsSaveMember(string name)
        {
            return name.Contains("Save") || name.Contains("Serializ") || name.Contains("SetData");
        }

        /// <summary>
        /// When some types fail to load, the exception's Types array holds null in their place, and
        /// those nulls are filtered out. Nested types are excluded because CompileType reaches them
        /// itself.
        /// </summary>
        private static IEnumerable<Type> GetTopLevelTypes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types;
            }

            return types.Where(t => t != null && !t.IsNested);
        }

        /// <summary>
        /// CompileGeneric compiles every overload that has the given name and the number of type
        /// arguments supplied.
        /// </summary>
        private static void CompileKnownGenerics()
        {
            CompileGeneric(typeof(Storage.StorageService), "Save", typeof(Progress.GameProfile));
            CompileGeneric(typeof(Storage.StorageService), "SaveDeferred", typeof(Progress.GameProfile));
            CompileGeneric(typeof(Storage.JsonSerializer), "Copy", typeof(Characters.CharactersService));
            CompileGeneric(typeof(Storage.JsonSerializer), "FromJson", typeof(LevelProgress));
            CompileGeneric(typeof(Storage.JsonSerializer), "CopyOverwrite", typeof(Progress.GameProgress));

            CompileGeneric(typeof(Progress.GameProgress), "SetData", typeof(IWeapons.Serialized));
            CompileGeneric(typeof(Progress.GameProgress), "SetData", typeof(IAbilities.Serialized));
            CompileGeneric(typeof(Characters.Character), "SetData", typeof(IWeapons.Serialized));
            CompileGeneric(typeof(Characters.Character), "SetData", typeof(IAbilities.Serialized));

            Compile(MakeGeneric(
                typeof(UnityEngine.Rendering.AsyncGPUReadbackRequest).GetMethod("GetData"),
                typeof(byte)));
            CompileGeneric(typeof(UnityEngine.Rendering.AsyncGPUReadback), "RequestIntoNativeArray", typeof(byte));
            CompileGeneric(typeof(UnityEngine.ImageConversion), "EncodeNativeArrayToPNG", typeof(byte));
            CompileGeneric(typeof(UnityEngine.Texture2D), "LoadRawTextureData", typeof(byte));

            // Each non-public generic nested type of StorageService with exactly one type
            // parameter is closed over GameProfile and compiled whole.
            foreach (Type nested in typeof(Storage.StorageService).GetNestedTypes(BindingFlags.NonPublic))
            {
                if (!nested.IsGenericTypeDefinition || nested.GetGenericArguments().Length != 1)
                    continue;

                CompileType(MakeGeneric(nested, typeof(Progress.GameProfile)), null);
            }
        }

        /// <summary>
        /// Every overload with the name is passed to Compile, which skips the ones that are still
        /// generic definitions.
        /// </summary>
        private static void CompileKnownMethods()
        {
            CompileNamed(typeof(Utils), "GenerateSimpleId");
            CompileNamed(typeof(Localization.LocalizationService), "Localized");
            CompileNamed(typeof(UniTask), "WhenAll");
            CompileNamed(typeof(UniTask), "NextFrame");
            CompileNamed(typeof(UnityEngine.Rendering.CameraCaptureBridge), "AddCaptureAction");
            CompileNamed(typeof(UnityEngine.Rendering.CameraCaptureBridge), "RemoveCaptureAction");
        }


        /// <summary>
        /// These execute real code paths instead of only compiling them: round-trip date formatting
        /// and Zenject's type analysis of SavedGame.
        /// </summary>
        private static void RunHarmlessCalls()
        {
            _ = DateTime.Now.ToString("o");
            TypeAnalyzer.GetInfo(typeof(Progress.SavedGame));
        }

        private static void CompileTypeSafe(Type type, Func<string, bool> filter)
        {
            try
            {
                CompileType(type, filter);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With a filter, only methods whose names match are compiled. Constructors are compiled
        /// when there is no filter, or when a method matched in a type whose name starts with
        /// "&lt;". A nested type whose name passes the filter is compiled unfiltered; for example,
        /// under IsSaveMember, "&lt;SaveAsync&gt;d__5" contains "Save", so all its methods are
        /// compiled.
        /// </summary>
        private static void CompileType(Type type, Func<string, bool> filter)
        {
            // HashSet.Add returns false for a type already visited, which ends the recursion on
            // repeats.
            if (type == null || type.ContainsGenericParameters || !_visitedTypes.Add(type))
                return;

            bool memberMatched = false;
            foreach (MethodInfo method in type.GetMethods(Members))
            {
                if (filter != null && !filter(method.Name))
                    continue;

                Compile(method);
                memberMatched = true;
            }

            if (filter == null || (memberMatched && type.Name.StartsWith("<")))
            {
                foreach (ConstructorInfo constructor in type.GetConstructors(InstanceMembers))
                    Compile(constructor);
            }

            // Async plumbing is compiled only for unfiltered state machine types.
            if (filter == null && typeof(IAsyncStateMachine).IsAssignableFrom(type))
                CompileAsyncPlumbing(type);

            foreach (Type nested in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                CompileType(nested, filter == null || filter(nested.Name) ? null : filter);
        }

        /// <summary>
        /// Compiles the builder and awaiter instantiations used by an async state machine.
        /// </summary>
        private static void CompileAsyncPlumbing(Type stateMachine)
        {
            // Finds the builder type through the field name that async state machines use for it;
            // without that field there is nothing to compile.
            Type builder = stateMachine.GetField("<>t__builder", InstanceMembers)?.FieldType;
            if (builder == null)
                return;

            try
            {
                // Start is closed over the state machine, and AwaitOnCompleted and
                // AwaitUnsafeOnCompleted are closed over each awaiter field ("<>u__") with the
                // state machine. An AmbiguousMatchException from GetMethod ends only this block,
                // and the runner step still runs.
                Compile(MakeGeneric(builder.GetMethod("Start"), stateMachine));

                foreach (FieldInfo field in stateMachine.GetFields(InstanceMembers))
                {
                    if (!field.Name.StartsWith("<>u__"))
                        continue;

                    Compile(MakeGeneric(builder.GetMethod("AwaitOnCompleted"), field.FieldType, stateMachine));
                    Compile(MakeGeneric(builder.GetMethod("AwaitUnsafeOnCompleted"), field.FieldType, stateMachine));
                }
            }
            catch (AmbiguousMatchException)
            {
            }

            // The runner type is picked to match the builder: void-returning UniTask builders and
            // plain UniTask builders each have their own runner.
            Type runner = builder == typeof(AsyncUniTaskMethodBuilder)
                ? AsyncUniTaskRunner
                : builder == typeof(AsyncUniTaskVoidMethodBuilder)
                    ? AsyncUniTaskVoidRunner
                    : null;

            if (runner != null)
                CompileType(MakeGeneric(runner, stateMachine), null);

            // For UniTask<T> builders, the result runner is closed over the state machine and the
            // builder's T.
            if (builder.IsGenericType
                && builder.GetGenericTypeDefinition() == typeof(AsyncUniTaskMethodBuilder<>))
                CompileType(MakeGeneric(AsyncUniTaskResultRunner, stateMachine, builder.GetGenericArguments()[0]), null);
        }

        private static void CompileGeneric(Type type, string name, params Type[] arguments)
        {
            foreach (MethodInfo method in type.GetMethods(Members))
            {
                // A method matches only when it is a generic definition with the same name and the
                // same number of type arguments.
                if (method.Name != name || !method.IsGenericMethodDefinition
                                        || method.GetGenericArguments().Length != arguments.Length)
                    continue;

                Compile(MakeGeneric(method, arguments));
            }
        }

        private static void CompileNamed(Type type, string name)
        {
            foreach (MethodInfo method in type.GetMethods(Members))
            {
                if (method.Name == name)
                    Compile(method);
            }
        }

        private static void Compile(MethodBase method)
        {
            // Abstract, open generic, P/Invoke, internal-call and runtime-implemented methods have
            // no IL body to JIT, so they are skipped.
            if (method == null || method.IsAbstract || method.ContainsGenericParameters
                               || (method.Attributes & MethodAttributes.PinvokeImpl) != 0
                               || (method.MethodImplementationFlags &
                                   (MethodImplAttributes.InternalCall | MethodImplAttributes.Runtime)) != 0)
            {
                return;
            }

            try
            {
                // Getting the function pointer forces the JIT to compile the method; failures are
                // ignored and not counted.
                method.MethodHandle.GetFunctionPointer();
                _compiledMethods++;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null for a null definition or when the arguments do not fit, and Compile and
        /// CompileType both accept null.
        /// </summary>
        private static MethodInfo MakeGeneric(MethodInfo definition, params Type[] arguments)
        {
            try
            {
                return definition?.MakeGenericMethod(arguments);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Type MakeGeneric(Type definition, params Type[] arguments)
        {
            try
            {
                return definition?.MakeGenericType(arguments);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
