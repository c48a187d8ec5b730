// Stand-in for Zenject's attributes, exception and small interfaces (Inject, InjectOptional, ZenjectException, IInitializable, InjectContext).
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter
                    | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectOptionalAttribute : Attribute
    {
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message)
        {
        }
    }

    // Called once per bound instance after the container's NonLazy instances are made.
    public interface IInitializable
    {
        void Initialize();
    }

    // Passed to OnInstantiated callbacks; carries nothing the game reads.
    public class InjectContext
    {
        internal InjectContext()
        {
        }
    }
}
