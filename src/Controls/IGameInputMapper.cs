/*
 * Manages key bindings per input source: lists map groups, looks up a key's map, remaps a key
 * interactively with a completion callback, and resets bindings. Subscribers learn of changes
 * through OnMapChanged, and CurrentMappingKey exposes the key being remapped.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Controls
{
    public interface IGameInputMapper
    {
        IReadOnlyReactiveProperty<GameKey> CurrentMappingKey { get; }
        GameInputSource CurrentMappingSource { get; }
        IEnumerable<GameKeysMapGroup> GetMapGroups(GameInputSource source);
        Map GetMapFor(GameKey key, GameInputSource source = GameInputSource.None);
        IObservable<GameKey> OnMapChanged { get; }
        bool IsMappingOrJustStopped { get; }

        void Remap(GameKey key, GameInputSource inputSource, Action onComplete);
        void Reset(bool keyboard = false);
        void ResetKey(GameKey key, GameInputSource source);
        bool IsKeyDefault(GameKey key, GameInputSource source);
        string GetEmptyMapText(GameKey key);
        void SetMouseWheelExclusive(params GameKey[] keys);
    }
}
