/*
 * Exposes the current character's inventory as the player's inventory. Construct subscribes to the
 * current-character stream and stores that character's inventory, or null when there is no
 * character. Each inventory member then forwards to whatever inventory is current, so a change of
 * character redirects every later call. Dispose ends the subscription and the reactive holder.
 */
using System;
using System.Collections.Generic;
using Characters;
using DALDELOR.Scripts.ToolsEngine;
using UniRx;
using Zenject;

namespace Inventory
{
    public class PlayerInventory : IPlayerInventory
    {
        private readonly ReactiveProperty<IInventory> _current = new();
        private IDisposable _characterDisposable;

        public IReadOnlyReactiveProperty<IInventory> Current => _current;

        [Inject]
        private void Construct()
        {
            // Without this injected call no subscription exists, Current stays null and every
            // forwarding member fails.
            _characterDisposable = Character.CurrentRx.Subscribe(c => _current.Value = c?.Inventory);
        }

        public IGameResource Add(PPRHD_ResourceType type, float amount)
        {
            // Every forwarding member requires a current inventory; while there is no character,
            // _current.Value is null and the call throws a NullReferenceException.
            return _current.Value.Add(type, amount);
        }

        public IGameResource Get(PPRHD_ResourceType type, bool createIfNotExists = true)
        {
            return _current.Value.Get(type, createIfNotExists);
        }

        public bool IsResourceFull(PPRHD_ResourceType type)
        {
            return _current.Value.IsResourceFull(type);
        }

        public IEnumerable<IGameResource> Resources => _current.Value.Resources;
        
        public void ResetAmount(params PPRHD_ResourceType[] types)
        {
            _current.Value.ResetAmount(types);
        }

        public IResourceConfig GetConfig(PPRHD_ResourceType type)
        {
            return _current.Value.GetConfig(type);
        }

        public void Load(IInventory source)
        {
            _current.Value.Load(source);
        }

        public BaseInventory Save()
        {
            return _current.Value.Save();
        }

        public void Dispose()
        {
            // The subscription is disposed first so that no character change can write into the
            // property after it has been disposed.
            _characterDisposable?.Dispose();
            _current?.Dispose();
        }
    }
}
