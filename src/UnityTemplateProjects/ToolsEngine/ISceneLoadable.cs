/*
 * Contract for objects that handle a scene-loaded notification.
 */
namespace UnityTemplateProjects.ToolsEngine
{
    public interface ISceneLoadable
    {
        void HandleSceneLoaded();
    }
}
