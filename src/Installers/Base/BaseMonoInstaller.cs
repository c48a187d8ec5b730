/*
 * Protected helpers for mono installers that forward to the project's container extension methods.
 * A few of them also create the bound object: a renamed copy of a component, an instantiated
 * prefab, or a prefab singleton that is built eagerly.
 */
using Extensions;
using UnityEngine;
using Zenject;

namespace Installers.Base
{
	public class BaseMonoInstaller : MonoInstaller
	{
		protected void BindInjectables(GameObject parent)
		{
			Container.BindInjectables(parent);
		}

		protected void BindParameter<T>(string id, T parameter)
		{
			Container.Bind<T>(id, parameter);
		}

		protected void Bind<T>(T instance, bool asSingle = true) where T : class
		{
			Container.Bind(instance, asSingle);
		}

		protected T BindCopy<T>(T instance, bool dontDestroyOnLoad = false, bool asSingle = true) where T : Component
		{
			// The copy is named "~" plus the type name, and it is the copy that gets bound, not
			// the passed instance.
			T copy = instance.Copy(null, true);
			copy.name = "~" + typeof(T).Name;
			if (dontDestroyOnLoad)
			{
				Object.DontDestroyOnLoad(copy);
			}

			Container.Bind(copy, asSingle);
			return copy;
		}

		protected void Bind<T>(params object[] args)
		{
			Container.Bind<T>(args);
		}

		protected void Bind<T>(Transform parent = null) where T : MonoBehaviour
		{
			Container.Bind<T>(parent);
		}

		protected void InstantiateAndBind<T>(T prefab) where T : Object
		{
			// Zenject instantiates the prefab with injection, then binds its injectables, and the
			// instance survives scene loads.
			GameObject instance = Container.InstantiatePrefab(prefab);

			BindInjectables(instance);

			Object.DontDestroyOnLoad(instance);
		}

		protected void BindPrefab<T>(T prefab) where T : Object
		{
			// NonLazy makes Zenject build the single prefab instance at install time. Each
			// instantiated object is kept across scene loads and has its injectables bound.
			Container.BindInterfacesAndSelfTo<T>()
				.FromComponentInNewPrefab(prefab)
				.WithGameObjectName("~" + prefab.name)
				.AsSingle()
				.OnInstantiated((context, o) =>
				                {
					                if (o is Object unityObject)
					                {
						                Object.DontDestroyOnLoad(unityObject);
					                }

					                if (o is Component component)
					                {
						                BindInjectables(component.gameObject);
					                }
				                })
				.NonLazy();
		}
	}
}
