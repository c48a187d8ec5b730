/*
 * Holds one typed resource amount with an optional ceiling and mirrors every change into a
 * reactive property. The ceiling comes from the linked config or from SetMax, and Set enforces it.
 * Unity serializes the type, amount and max fields, and after deserialization the reactive value
 * is made to match the restored amount.
 */
using System;
using UniRx;
using Configs;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace Inventory
{
    [Serializable]
    public class GameResource : IGameResource, ISerializationCallbackReceiver, IDisposable
    {
        public static IGameResource None { get; } = new GameResource(PPRHD_ResourceType.None);

        [SerializeField] private PPRHD_ResourceType type = default;
        [SerializeField] private float amount = default;
        [SerializeField] private float maxAmount = default;

        private ReactiveProperty<float> _amountReactive = new ReactiveProperty<float>();

        public IResourceConfig Config { get; private set; }
        public PPRHD_ResourceType Type => type;
        public float Amount => amount;
        public int AmountInt => Mathf.FloorToInt(Amount);
        public float MaxAmount => maxAmount;
        /// <summary>
        /// The amount is floored first, so 0.9 does not count as existing and 1.2 does.
        /// </summary>
        public bool Exists => AmountInt >= 1;
        public IReactiveProperty<float> AmountRx => _amountReactive ??= new ReactiveProperty<float>();

        public GameResource(PPRHD_ResourceType type)
        {
            this.type = type;
        }

        public void SetConfig(IResourceConfig config)
        {
            Config = config;
            
            if (config != null)
            {
                maxAmount = config.MaxAmount;
            }
        }

        public void Add(float value)
        {
            // Coin collection is reported with the raw value passed in, even when clamping to the
            // max stored a smaller change.
            Set(amount + value);

            if (type == PPRHD_ResourceType.coins)
            {
                Singleton<PPRHD_Game>.Instance.OnCoinsCollected(value);
            }
        }

        public void Remove(float value)
        {
            // Removing goes through Add, so removing coins reports a negative value to
            // OnCoinsCollected.
            Add(-value);
        }

        public void Set(float value)
        {
            amount = value;

            // Clamping applies only with a positive max: with max 10, Set(15) stores 10 and
            // Set(-3) stores 0; with max 0, any value, negative included, is kept.
            if (MaxAmount > 0)
            {
                amount = Mathf.Clamp(amount, 0, MaxAmount);
            }

            AmountRx.Value = amount;
        }

        public void SetMax(float value)
        {
            // The current amount is not clamped here; the new max takes effect on the next Set.
            maxAmount = value;
        }

        public void Reset()
        {
            Set(Config.AmountOnStart);
        }

        public void Dispose()
        {
            _amountReactive?.Dispose();
        }

        public override string ToString()
        {
            return $"{type}: {Amount}";
        }

        public void OnBeforeSerialize()
        {
            
        }

        public void OnAfterDeserialize()
        {
            // Recreates the reactive property if it is missing and copies the restored amount into
            // it, so AmountRx reads the same value as Amount.
            _amountReactive ??= new ReactiveProperty<float>();
            _amountReactive.Value = amount;
        }
    }
}
