/*
 * The same forwarding helpers for ScriptableObject installers, with list and array overloads that
 * bind each element in turn.
 */
using Extensions;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Installers.Base
{
	public class BaseScriptableInstaller : ScriptableObjectInstaller
	{
		protected void BindParameter<T>(string id, T parameter)
		{
			Container.Bind<T>(id, parameter);
		}

		/// <summary>
		/// Collections default to asSingle false, unlike the single-instance overload, and a null
		/// collection throws in foreach.
		/// </summary>
		protected void Bind<T>(List<T> items, bool asSingle = false) where T : class
		{
			foreach (T item in items)
			{
				Container.Bind(item, asSingle);
			}
		}

		protected void Bind<T>(T[] items, bool asSingle = false) where T : class
		{
			foreach (T item in items)
			{
				Container.Bind(item, asSingle);
			}
		}

		protected void Bind<T>(T instance, bool asSingle = true) where T : class
		{
			Container.Bind(instance, asSingle);
		}

		protected void Bind<T>(params object[] args)
		{
			Container.Bind<T>(args);
		}

		protected void Bind<T>(Transform parent = null) where T : MonoBehaviour
		{
			Container.Bind<T>(parent);
		}
	}
}
