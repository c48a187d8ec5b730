namespace Installers.Base
{
    /// <summary>
    /// Marker: ZenjectExtensions binds each such component found under a parent to its concrete type.
    /// </summary>
    public interface IBindable
    {
    }
}
