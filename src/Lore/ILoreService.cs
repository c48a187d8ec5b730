/*
 * Tracks lore map nodes through states exposed as reactive properties, unlocking, discovering or
 * catching up nodes. Observables fire when nodes unlock or are discovered and when a notification
 * is requested. It reports unlock counts, grants an all-unlocked reward, and saves or loads its
 * State.
 */
using System;
using System.Collections.Generic;
using Sigtrap.Relays;
using UniRx;

namespace Lore
{
    public interface ILoreService
    {
        IObservable<LoreNodeInfo> OnNodeUnlocked { get; }
        IObservable<LoreNodeInfo> OnNodeDiscovered { get; }
        IObservable<bool> OnNotificationRequested { get; }
        Relay OnLoreMapOpened { get; }

        bool HasNewlyUnlockedNodes { get; }
        bool IsAllUnlocked { get; }
        int MapNodesCount { get; }
        int UnlockedMapNodesCount { get; }

        IReadOnlyReactiveProperty<LoreNodeState> GetNodeState(string id, LoreNodeState defaultState = LoreNodeState.Hidden);
        /// <summary>
        /// unlocks and autoUnlocks default to null and delayNotification to false, so a call with
        /// only an id is valid.
        /// </summary>
        void UnlockNode(string id, IEnumerable<string> unlocks = null, IEnumerable<string> autoUnlocks = null, bool delayNotification = false);
        void CatchUpNode(string id, IEnumerable<string> unlocks);
        void DiscoverNode(string id);
        bool IsUnlocked(string id);
        bool IsOnMap(string id);
        void TryGrantAllLoreReward();
        void UnlockAll();
        LoreService.State Save();
        void Load(LoreService.State source);
        void Reset();
        LoreNodeInfo LastUnlockedNode();
    }
}
