/*
 * Reuses components of type T kept under a parent. The first T found becomes the template for new
 * copies, and the rest fill a stack that Pop takes from and Push refills. Copies are injected
 * through the Zenject container when there is one.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;
using Zenject;

/// <summary>
/// Pool of objects saved as children in parent
/// </summary>
/// <typeparam name="T">Type of Component to hold</typeparam>
public class ChildrenPool<T> where T : MonoBehaviour
{
    private readonly Stack<T> _pool;
    private readonly DiContainer _diContainer;
    private readonly T _prefab;

    public ChildrenPool(Component parent, DiContainer diContainer = null, int startSize = 0)
    {
        _pool = new Stack<T>();
        // An explicit container is used first, then the parent's own container if the parent is a
        // BaseBehaviour; otherwise copies are not injected.
        _diContainer = diContainer ?? (parent as BaseBehaviour)?.DiContainer;

        foreach (var item in parent.GetComponentsInChildren<T>(true))
        {
            item.Deactivate();
            if (_prefab == null)
            {
                _prefab = item;
                _prefab.name += "(pool prefab)";
            }
            else
            {
                _pool.Push(item);
            }
        }

        // Copies are added on top of the existing children: 3 children and startSize 2 give 4
        // pooled items, since one child is the template.
        while (startSize-- > 0)
        {
            SpawnOneCopy();
        }
    }

    public T Pop()
    {
        // When the stack is empty it grows by one copy, which needs a T under the parent at
        // construction to serve as the template.
        if (_pool.Count == 0)
        {
            SpawnOneCopy();
        }

        return _pool.Pop().Activate();
    }

    public void Push(T item) => _pool.Push(item.Deactivate());

    public void Push(List<T> items)
    {
        foreach (var item in items)
            Push(item);

        items.Clear();
    }

    void SpawnOneCopy()
    {
        var item = _prefab.Copy();
        _diContainer?.InjectGameObject(item.gameObject);
        _pool.Push(item.Deactivate());
    }
}
