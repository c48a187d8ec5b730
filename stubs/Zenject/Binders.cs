// Stand-in for Zenject's fluent binders (Bind...().From...().As...().NonLazy()): each step edits the one binding it was made for.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class NonLazyBinder
    {
        internal readonly Binding Binding;

        internal NonLazyBinder(Binding binding)
        {
            Binding = binding;
        }

        // Made when the container starts instead of on first resolve.
        public void NonLazy()
        {
            Binding.NonLazy = true;
        }
    }

    public class InstantiateCallbackConditionCopyNonLazyBinder : NonLazyBinder
    {
        internal InstantiateCallbackConditionCopyNonLazyBinder(Binding binding) : base(binding)
        {
        }

        // Called after a new instance is made and injected (not for FromInstance).
        public InstantiateCallbackConditionCopyNonLazyBinder OnInstantiated(Action<InjectContext, object> callback)
        {
            Binding.OnInstantiated += callback;
            return this;
        }
    }

    public class ArgConditionCopyNonLazyBinder : InstantiateCallbackConditionCopyNonLazyBinder
    {
        internal ArgConditionCopyNonLazyBinder(Binding binding) : base(binding)
        {
        }

        // Values handed to the new instance's constructor/[Inject] members, matched by type.
        public InstantiateCallbackConditionCopyNonLazyBinder WithArguments(params object[] args)
        {
            Binding.Arguments = args;
            return this;
        }
    }

    public class ScopeConcreteIdArgConditionCopyNonLazyBinder : ArgConditionCopyNonLazyBinder
    {
        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(Binding binding) : base(binding)
        {
        }

        // One instance, shared by every contract of this binding.
        public ArgConditionCopyNonLazyBinder AsSingle()
        {
            Binding.Scope = BindingScope.Single;
            return this;
        }

        // One instance for this binding, made on first use.
        public ArgConditionCopyNonLazyBinder AsCached()
        {
            Binding.Scope = BindingScope.Cached;
            return this;
        }
    }

    public class TransformScopeConcreteIdArgConditionCopyNonLazyBinder : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal TransformScopeConcreteIdArgConditionCopyNonLazyBinder(Binding binding) : base(binding)
        {
        }

        // Null keeps the container's default parent.
        public ScopeConcreteIdArgConditionCopyNonLazyBinder UnderTransform(Transform parent)
        {
            Binding.Parent = parent;
            return this;
        }
    }

    public class NameTransformScopeConcreteIdArgConditionCopyNonLazyBinder : TransformScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal NameTransformScopeConcreteIdArgConditionCopyNonLazyBinder(Binding binding) : base(binding)
        {
        }

        public TransformScopeConcreteIdArgConditionCopyNonLazyBinder WithGameObjectName(string gameObjectName)
        {
            Binding.GameObjectName = gameObjectName;
            return this;
        }
    }

    public class FromBinderNonGeneric : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal FromBinderNonGeneric(Binding binding) : base(binding)
        {
        }

        // The given object as it is: as in Zenject, binding does not inject it (scene objects get injected by the SceneContext).
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            foreach (Type contract in Binding.Contracts)
            {
                if (instance != null && !contract.IsInstanceOfType(instance))
                    throw new ZenjectException($"Instance of '{instance.GetType()}' cannot be bound as '{contract}'");
            }
            Binding.Source = BindingSource.Instance;
            Binding.Instance = instance;
            return this;
        }

        // A new GameObject with the component added (after injection it is switched on, so Awake sees the injected members).
        public NameTransformScopeConcreteIdArgConditionCopyNonLazyBinder FromNewComponentOnNewGameObject()
        {
            Binding.Source = BindingSource.NewComponentOnNewGameObject;
            return new NameTransformScopeConcreteIdArgConditionCopyNonLazyBinder(Binding);
        }

        // A copy of the prefab, injected, giving its component of the bound type.
        public NameTransformScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            if (prefab == null)
                throw new ZenjectException($"Null prefab bound for '{Binding.Concrete}'");
            Binding.Source = BindingSource.ComponentInNewPrefab;
            Binding.Prefab = prefab;
            return new NameTransformScopeConcreteIdArgConditionCopyNonLazyBinder(Binding);
        }
    }

    public class ConcreteIdBinderNonGeneric : FromBinderNonGeneric
    {
        internal ConcreteIdBinderNonGeneric(Binding binding) : base(binding)
        {
        }
    }

    public class FromBinderGeneric<TContract> : FromBinderNonGeneric
    {
        internal FromBinderGeneric(Binding binding) : base(binding)
        {
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(TContract instance) => base.FromInstance(instance);
    }

    public class ConcreteIdBinderGeneric<TContract> : FromBinderGeneric<TContract>
    {
        internal ConcreteIdBinderGeneric(Binding binding) : base(binding)
        {
        }

        public FromBinderGeneric<TContract> WithId(object identifier)
        {
            Binding.Id = identifier;
            return this;
        }
    }
}
