/*
 * Static access to a settable Zenject container; Resolve returns null while Container is unset.
 */
using UnityEngine;
using Zenject;

public class EditorDependenciesResolver
{
    public static DiContainer Container { get; set; }

    public static T Resolve<T>() where T : class => Container?.Resolve<T>();
}
