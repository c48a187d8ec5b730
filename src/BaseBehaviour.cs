/*
 * Base MonoBehaviour for Zenject-injected objects. It gives subclasses a container-aware
 * Instantiate, two disposal groups tied to disable and destroy, and a component lookup that
 * ignores disabled behaviours. Subclasses override Construct for setup after injection, and add
 * each subscription to whichever group matches how long it should live.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Extensions;
using ShaderPrewarm;
using UniRx;
using UnityEngine;
using IDisposable = System.IDisposable;

public class BaseBehaviour : MonoBehaviour
{
    [field: Zenject.Inject] public Zenject.DiContainer DiContainer { get; private set; }

    protected bool IsPrewarming => IShadersPrewarmService.IsRunning;
    protected bool IsDevBuild => true;

    [Zenject.Inject]
    protected virtual void Construct()
    { }

    /// <summary>
    /// Waits until the end of the current frame before deactivating, so the object stays active for
    /// the rest of the frame it was set up in.
    /// </summary>
    protected async void HideInConstruct()
    {
        await UniTask.WaitForEndOfFrame();
        gameObject.Deactivate();
    }

    protected readonly CompositeDisposable ActiveDisposables = new();
    protected readonly CompositeDisposable LifetimeDisposables = new();

    /// <summary>
    /// Clear disposes everything added while enabled but leaves the group usable, so subscriptions
    /// can be added again on the next enable.
    /// </summary>
    protected virtual void OnDisable()
    {
        ActiveDisposables.Clear();
    }

    protected virtual void OnDestroy()
    {
        LifetimeDisposables.Dispose();
    }

    /// <summary>
    /// Searches this object first, then its children, then its parents, including inactive objects.
    /// A match that is a disabled Behaviour is dropped before the next step. The bool comes from
    /// Unity's object-to-bool conversion, so it is false when nothing enabled was found or when
    /// this component is already destroyed.
    /// </summary>
    protected bool Cache<T>(out T component, bool findInChildren = true, bool findInParents = true)
        where T : Component
    {
        if (this == null || gameObject == null)
        {
            component = null;
            return false;
        }
        var existing = GetComponent<T>();

        void CheckIfComponentEnabled()
        {
            if (existing is Behaviour behaviour && !behaviour.enabled)
                existing = null;
        }

        CheckIfComponentEnabled();

        if (!existing && findInChildren)
            existing = gameObject.GetComponentInChildren<T>(true);

        CheckIfComponentEnabled();
        if (!existing && findInParents)
            existing = gameObject.GetComponentInParent<T>(true);

        CheckIfComponentEnabled();
        component = existing;
        return component;
    }

    protected T Instantiate<T>(
        T original,
        Vector3? position = null,
        Quaternion? rotation = null,
        Transform parent = null)
        where T : Object
    {
        return Instantiate(DiContainer, original, position, rotation, parent);
    }

    /// <summary>
    /// With a container, prefabs go through Zenject so their dependencies are injected, and a null
    /// position, rotation or parent falls back to the original's own transform; any other Object
    /// type yields null. Without a container it uses Object.Instantiate, with an unset position or
    /// rotation taking its default value.
    /// </summary>
    public static T Instantiate<T>(
        Zenject.DiContainer diContainer,
        T original,
        Vector3? position = null,
        Quaternion? rotation = null,
        Transform parent = null)
        where T : Object
    {
        return diContainer != null
            ? original switch
            {
                GameObject instance => diContainer.InstantiatePrefab(original,
                        position ?? instance.transform.position,
                        rotation ?? instance.transform.rotation,
                        parent ?? instance.transform.parent)
                    as T,
                MonoBehaviour behaviour => diContainer.InstantiatePrefabForComponent<T>(original,
                    position ?? behaviour.transform.position,
                    rotation ?? behaviour.transform.rotation,
                    parent ?? behaviour.transform.parent),
                _ => null
            }
            : Object.Instantiate(original, position.GetValueOrDefault(), rotation.GetValueOrDefault());
    }

    protected void LogForce(object message, Object context = null)
    {
        context ??= this;
        LogService.LogForce(message, context);
    }
}
