/*
 * Serializable resource inventory that keeps one GameResource entry per resource type, each linked
 * to the injected config with a matching type. Entries are created lazily by Get and Add, so any
 * type can be added at any time. Load makes this inventory mirror another one, Save returns a
 * serializer copy, and ResetAmount restores start amounts taken from each entry's config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configs;
using DALDELOR.Scripts.ToolsEngine;
using Storage;
using UnityEngine;
using Zenject;

namespace Inventory
{
    [Serializable]
    public class BaseInventory : IInventory
    {
        [Inject] private IResourceConfig[] _resourceConfigs;
        [Inject] private IJsonSerializer _jsonSerializer;

        [SerializeField] private List<GameResource> _resources = new();

        /// <summary>
        /// A type with no entry yet counts as not full. A type counts as full once its amount has
        /// reached the config's MaxAmount.
        /// </summary>
        public bool IsResourceFull(PPRHD_ResourceType type)
        {
            var resource = FindResource(type);

            if (resource != null && resource.Amount >= resource.Config.MaxAmount)
            {
                return true;
            }

            return false;
        }
        
        public IEnumerable<IGameResource> Resources => _resources;
        
        // Deserialization does not respect DI
        [Inject]
        private void Construct()
        {
            // Entries restored by deserialization carry only their type and amounts, so each one
            // needs its config linked again here.
            foreach (var resource in _resources)
            {
                InitResource(resource);
            }
        }
        
        private void InitResource(GameResource resource)
        {
            resource.SetConfig(GetConfig(resource.Type));
        }

        public IGameResource Add(PPRHD_ResourceType type, float amount)
        {
            var resource = Get(type);
            resource.Add(amount);
            return resource;
        }
        
        private GameResource FindResource(PPRHD_ResourceType type)
        {
            foreach (var resource in _resources)
            {
                if (resource.Type == type)
                    return resource;
            }

            return null;
        }

        /// <summary>
        /// An entry created here is linked to its config before it is stored, so its max amount is
        /// already set when callers add to it.
        /// </summary>
        public IGameResource Get(PPRHD_ResourceType type, bool createIfNotExists = true)
        {
            IGameResource resource = FindResource(type);

            if (resource == null)
            {
                if (createIfNotExists)
                {
                    var newResource = new GameResource(type);
                    InitResource(newResource);
                    resource = newResource;
                    _resources.Add(newResource);
                }
                else
                {
                    // Asking for a type without creating it yields the single shared None
                    // resource, so changing that result changes every such lookup.
                    resource = GameResource.None;
                }
            }

            return resource;
        }

        public void ResetAmount(params PPRHD_ResourceType[] types)
        {
            // With no types given, only entries whose config sets ResetOnStart are reset;
            // otherwise the listed types are reset, and types that have no entry are skipped.
            if (types == null || types.Length == 0)
            {
                foreach (var resource in _resources.Where(resource => resource.Config.ResetOnStart))
                {
                    resource.Reset();
                }
            }
            else
            {
                foreach (var resource in _resources.Where(resource => types.Any(t => t == resource.Type)))
                {
                    resource.Reset();
                }
            }
        }

        public IResourceConfig GetConfig(PPRHD_ResourceType type)
        {
            // Returns null when no configs were injected or when none has a matching type.
            return _resourceConfigs?.FirstOrDefault(c => c.Type == type);
        }

        public void Load(IInventory source)
        {
            // Entries whose type is missing from the source are set to -1 before they are removed,
            // so subscribers to their AmountRx see a final value. With a positive max, that value
            // is clamped to 0.
            var toRemove = _resources
                .Where(r => source.Resources.All(sr => sr.Type != r.Type))
                .ToList();

            foreach (var gameResource in toRemove)
            {
                gameResource.Set(-1);
                _resources.Remove(gameResource);
            }

            // Get creates any type that exists only in the source, so afterwards both inventories
            // hold the same types. For example, a local list of coins and ink loaded from a source
            // holding ink 5 and ink_max 3 ends with ink 5 and ink_max 3, and coins is gone.
            foreach (var sourceResource in source.Resources)
            {
                var gameResource = Get(sourceResource.Type);
                gameResource.Set(sourceResource.Amount);
            }
        }

        public BaseInventory Save()
        {
            return _jsonSerializer.Copy(this);
        }
    }
}
