/*
 * Common shape of a displayable config: type key, sprite, localized name and description, enabled
 * flag.
 */
using UnityEngine;

namespace Configs
{
    public interface IConfig
    {
        object Type { get; }
        Sprite Sprite { get; }
        string Localized { get; }
        string LocalizedDescription { get; }
        bool IsEnabled { get; }
    }
}
