/*
 * Zenject helpers. Inject chooses how to inject by the kind of object. BindInjectables finds
 * IBindable components under a GameObject and binds each instance under its interfaces, its own
 * type and its base types up to a framework base. The other Bind overloads register
 * container-built singletons.
 */
using System;
using System.Linq;
using Installers.Base;
using UI;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Extensions
{
    public static class ZenjectExtensions
    {
        /// <summary>
        /// The base-type walk in Bind stops at the first of these, so a class deriving from
        /// BaseBehaviour is bound under its intermediate bases but not under BaseBehaviour,
        /// MonoBehaviour or object.
        /// </summary>
        private static readonly Type[] _nonBindableTypes = {
            typeof(object),
            typeof(MonoBehaviour),
            typeof(ScriptableObject),
            typeof(BaseBehaviour),
        };

        #region Inject

        /// <summary>
        /// Null is returned as it is. A GameObject is injected with its whole hierarchy; a
        /// component alone is injected by itself unless injectGameObject is set.
        /// </summary>
        public static T Inject<T>(this T obj, DiContainer diContainer, bool injectGameObject = false)
        {
            if (obj != null)
            {
                switch (obj)
                {
                    case GameObject gameObject:
                        diContainer.InjectGameObject(gameObject);
                        break;
                    case Component component when injectGameObject:
                        diContainer.InjectGameObject(component.gameObject);
                        break;
                    default:
                        diContainer.Inject(obj);
                        break;
                }
            }

            return obj;
        }

        public static void BindInjectables(this DiContainer diContainer, GameObject parent)
        {
            // Inactive children are included, and each instance is bound as a single.
            foreach (MonoBehaviour monoBehaviour in parent.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b is IBindable).ToHashSet())
            {
                Bind(diContainer, monoBehaviour, true);
            }
        }

        #endregion

        #region Bind

        public static void BindParameter<T>(this DiContainer container, string id, T parameter) =>
            container.Bind<T>().WithId(id).FromInstance(parameter);

        /// <summary>
        /// For a class C deriving from B, which derives from BaseBehaviour, C and its interfaces
        /// are bound with the chosen scope, then B is bound AsCached, and the walk stops at
        /// BaseBehaviour. Base-type bindings are always AsCached whatever asSingle is.
        /// </summary>
        public static void Bind<T>(this DiContainer container, T instance, bool asSingle = true)
            where T : class
        {
            Type type = instance.GetType();

            ScopeConcreteIdArgConditionCopyNonLazyBinder binder = container.BindInterfacesAndSelfTo(type).FromInstance(instance);

            if (asSingle) binder.AsSingle();
            else          binder.AsCached();

            type = type.BaseType;

            while (type != null && _nonBindableTypes.All(t => t != type))
            {
                container.Bind(type).FromInstance(instance).AsCached();
                type = type.BaseType;
            }
        }

        /// <summary>
        /// The args go to T's constructor, and NonLazy builds the instance when the container
        /// starts instead of on first request.
        /// </summary>
        public static void Bind<T>(this DiContainer container, params object[] args) => container.BindInterfacesAndSelfTo<T>().AsSingle().WithArguments(args).NonLazy();

        /// <summary>
        /// Creates a new GameObject named "~" plus the type name under parent, or at the scene root
        /// when parent is null.
        /// </summary>
        public static void Bind<T>(this DiContainer container, Transform parent = null)
            where T : UnityEngine.MonoBehaviour
            => container.BindInterfacesAndSelfTo<T>().FromNewComponentOnNewGameObject().WithGameObjectName("~" + typeof(T).Name).UnderTransform(parent).AsSingle().NonLazy();

        #endregion
    }
}
