/*
 * Tracks lore nodes by id, each with a reactive state, and moves them from hidden through locked
 * to unlocked as the game reports progress. Nodes are created on first mention by GetNodeState,
 * RevealNodes, auto-unlock lists or Load. Only ids passed to GetNodeState count as map nodes for
 * the completion counts and the all-lore reward. UnlockNode and CatchUpNode fire OnNodeUnlocked;
 * UnlockNode also requests a HUD notification, checks for completion and saves the profile. Save
 * and Load exchange a State holding every non-hidden node, and Reset empties all tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters;
using Progress;
using Scenes;
using Sigtrap.Relays;
using UniRx;
using Zenject;

namespace Lore
{
    /// <summary>
    /// Serializable because it is stored inside the saved State; State is a reactive property, so
    /// whoever got it from GetNodeState sees changes the service makes in place.
    /// </summary>
    [System.Serializable]
    public class LoreNodeInfo
    {
        public string Id;
        public ReactiveProperty<LoreNodeState> State = new ReactiveProperty<LoreNodeState>();
        /// <summary>
        /// Name of the level that was current when UnlockNode unlocked the node, or null if no
        /// level was loaded; CatchUpNode and auto-unlocks leave it unset.
        /// </summary>
        public string UnlockedOnLevel;

        /// <summary>
        /// NewlyUnlocked differs from Unlocked only in that HasNewlyUnlockedNodes reports it and
        /// DiscoverNode turns it into Unlocked.
        /// </summary>
        public bool IsUnlocked => State.Value == LoreNodeState.Unlocked || State.Value == LoreNodeState.NewlyUnlocked;

        public override string ToString() => $"({Id}, {State.Value})";
    }

    public class LoreService : ILoreService
    {
        public const LoreNodeState DEFAULT_STATE = LoreNodeState.Hidden;

        [Inject]
        private ISceneManager _sceneManager;
        [Inject]
        private IGameProfile _gameProfile;
        [Inject]
        private ISteam _steam;

        private readonly List<LoreNodeInfo> _nodes = new List<LoreNodeInfo>();
        /// <summary>
        /// Ids registered through GetNodeState; a node that exists only in _nodes is still tracked
        /// and saved but is ignored by the completion counts.
        /// </summary>
        private readonly HashSet<string> _mapNodeIds = new HashSet<string>();
        private readonly Subject<LoreNodeInfo> _onNodeUnlocked = new Subject<LoreNodeInfo>();
        private readonly Subject<LoreNodeInfo> _onNodeDiscovered = new Subject<LoreNodeInfo>();
        private readonly Subject<bool> _onNotificationRequested = new Subject<bool>();
        private Relay _onLoreMapOpened = new Relay();

        private LoreNodeInfo _lastUnlockedNode;

        public IObservable<LoreNodeInfo> OnNodeUnlocked => _onNodeUnlocked;
        public IObservable<LoreNodeInfo> OnNodeDiscovered => _onNodeDiscovered;
        public IObservable<bool> OnNotificationRequested => _onNotificationRequested;
        public Relay OnLoreMapOpened => _onLoreMapOpened;
        public bool HasNewlyUnlockedNodes => _nodes.Any(n => n.State.Value == LoreNodeState.NewlyUnlocked);
        /// <summary>
        /// False while no map node is registered, so an empty map never counts as complete and
        /// never grants the reward.
        /// </summary>
        public bool IsAllUnlocked => _mapNodeIds.Count > 0 && _nodes.Where(n => _mapNodeIds.Contains(n.Id)).All(n => n.IsUnlocked);
        public int MapNodesCount => _mapNodeIds.Count;
        public int UnlockedMapNodesCount => _nodes.Count(n => _mapNodeIds.Contains(n.Id) && n.IsUnlocked);

        /// <summary>
        /// Registers id as a map node and returns the live property, creating the node at
        /// defaultState. An existing node whose state compares below defaultState by enum order is
        /// raised to it; one at or above it keeps its state, so a repeat call never lowers
        /// progress.
        /// </summary>
        public IReadOnlyReactiveProperty<LoreNodeState> GetNodeState(string id, LoreNodeState defaultState = DEFAULT_STATE)
        {
            _mapNodeIds.Add(id);
            var info = GetOrCreateNode(id, defaultState);

            if (info.State.Value < defaultState)
                info.State.Value = defaultState;
            return info.State;
        }

        public void UnlockNode(string id, IEnumerable<string> unlocks, IEnumerable<string> autoUnlocks, bool delayNotification = false)
        {
            // Only nodes already created by GetNodeState, a reveal, an auto-unlock or Load can be
            // unlocked; an unknown id is ignored.
            var info = GetNode(id);
            if (info == null)
                return;

            // A repeat call for an unlocked node returns here, so it fires no events and does not
            // save again.
            if (info.State.Value == LoreNodeState.Unlocked || info.State.Value == LoreNodeState.NewlyUnlocked)
                return;

            info.State.Value = LoreNodeState.NewlyUnlocked;
            info.UnlockedOnLevel = _sceneManager.CurrentLevel?.LevelName;

            // Revealing only lifts Hidden nodes to Locked; it never unlocks them.
            RevealNodes(unlocks);

            // Auto-unlocked ids are set straight to NewlyUnlocked, created if missing, without
            // their own unlock event, level name or reveals.
            foreach (var unlockId in autoUnlocks ?? Enumerable.Empty<string>())
                GetOrCreateNode(unlockId).State.Value = LoreNodeState.NewlyUnlocked;

            _onNodeUnlocked.OnNext(info);
            _onNotificationRequested.OnNext(delayNotification);
            // The reward check runs before the save, so a granted character goes into the same
            // save.
            TryGrantAllLoreReward();
            _gameProfile.Save();
            _lastUnlockedNode = info;
        }

        /// <summary>
        /// Brings a node to NewlyUnlocked without a level name, notification request, reward check
        /// or save; its unlocks are revealed even if it was already unlocked.
        /// </summary>
        public void CatchUpNode(string id, IEnumerable<string> unlocks)
        {
            var info = GetNode(id);
            if (info == null)
                return;

            if (!info.IsUnlocked)
            {
                info.State.Value = LoreNodeState.NewlyUnlocked;
                _onNodeUnlocked.OnNext(info);
            }

            RevealNodes(unlocks);
        }

        private void RevealNodes(IEnumerable<string> ids)
        {
            foreach (var id in ids ?? Enumerable.Empty<string>())
            {
                var node = GetOrCreateNode(id);
                if (node.State.Value == LoreNodeState.Hidden)
                    node.State.Value = LoreNodeState.Locked;
            }
        }

        public void TryGrantAllLoreReward()
        {
            if (!IsAllUnlocked)
                return;

            _gameProfile.UnlockCharacter(CharacterType.Ghost);
            
            _steam.UnlockAchievement("all_lore");
            _steam.UnlockAchievement("char_ghost");
        }

        /// <summary>
        /// Unlocks every tracked node, map or not, firing the unlock event and an immediate
        /// notification request for each node that changes, then grants the reward without checking
        /// IsAllUnlocked.
        /// </summary>
        public void UnlockAll()
        {
            foreach (var node in _nodes)
            {
                if (node.State.Value != LoreNodeState.Unlocked && node.State.Value != LoreNodeState.NewlyUnlocked)
                {
                    node.State.Value = LoreNodeState.NewlyUnlocked;
                    _onNodeUnlocked.OnNext(node);
                    _onNotificationRequested.OnNext(false);
                }
            }
            
            _gameProfile.UnlockCharacter(CharacterType.Ghost);
            
            _steam.UnlockAchievement("all_lore");
            _steam.UnlockAchievement("char_ghost");
            
            _gameProfile.Save();
        }

        /// <summary>
        /// Sets Unlocked rather than NewlyUnlocked, so the node stops counting toward
        /// HasNewlyUnlockedNodes; the id must already exist.
        /// </summary>
        public void DiscoverNode(string id)
        {
            var info = GetNode(id);
            info.State.Value = LoreNodeState.Unlocked;
            _onNodeDiscovered.OnNext(info);
            _gameProfile.Save();
        }

        public bool IsUnlocked(string id) => _nodes.Any(n => n.Id == id && n.IsUnlocked);

        /// <summary>
        /// With no map nodes registered, every id counts as on the map.
        /// </summary>
        public bool IsOnMap(string id) => _mapNodeIds.Count == 0 || _mapNodeIds.Contains(id);

        /// <summary>
        /// Hidden nodes are left out; a node missing from the save is recreated at its default
        /// state when next asked for. The list holds the live node objects, not copies.
        /// </summary>
        public State Save()
        {
            return new State
            {
                Nodes = _nodes.Where(n => n.State.Value != LoreNodeState.Hidden).ToList(),
            };
        }

        /// <summary>
        /// Writes each saved state into the existing property when the node exists, so subscribers
        /// see the loaded value. Nodes absent from the save keep their current state, and loaded
        /// ids are not added to the map set.
        /// </summary>
        public void Load(State source)
        {
            if (source == null)
                return;

            foreach (var saved in source.Nodes)
            {
                var node = GetOrCreateNode(saved.Id);
                node.State.Value = saved.State.Value;
                node.UnlockedOnLevel = saved.UnlockedOnLevel;
            }
        }

        /// <summary>
        /// Clears nodes, map ids and the last unlocked node; the subjects and their subscribers
        /// stay.
        /// </summary>
        public void Reset()
        {
            _nodes.Clear();
            _mapNodeIds.Clear();
            _lastUnlockedNode = null;
        }

        public LoreNodeInfo LastUnlockedNode() => _lastUnlockedNode;

        private LoreNodeInfo GetNode(string id) => _nodes.Find(n => n.Id == id);

        /// <summary>
        /// Found by linear search on id, so each id has at most one node; state is used only when
        /// the node is first created.
        /// </summary>
        private LoreNodeInfo GetOrCreateNode(string id, LoreNodeState state = LoreNodeState.Hidden)
        {
            var node = _nodes.Find(n => n.Id == id);
            if (node == null)
            {
                node = new LoreNodeInfo
                {
                    Id = id,
                    State = new ReactiveProperty<LoreNodeState>(state)
                };
                _nodes.Add(node);
            }
            return node;
        }

        [System.Serializable]
        public class State
        {
            public List<LoreNodeInfo> Nodes = new List<LoreNodeInfo>();
        }
    }
}
