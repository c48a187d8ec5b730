/*
 * The base for a page shown under a tab: Type pairs it with its tab, and Show and Hide switch its
 * GameObject on and off.
 */
using UnityEngine;

namespace UI.Tabs
{
    public abstract class TabContent<TTabType> : MonoBehaviour
    {
        public abstract TTabType Type { get; }

        public bool IsActive => gameObject.activeSelf;

        public virtual void Init()
        {
        }

        public virtual void Show() => gameObject.SetActive(true);

        public virtual void Hide() => gameObject.SetActive(false);

        public bool Is(TTabType type) => Type.Equals(type);
    }
}
