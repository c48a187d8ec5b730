/*
 * A typed inventory resource with config, current and max amounts, and a reactive amount; Set,
 * Add, Remove and Reset change it.
 */
using UniRx;

namespace Inventory
{
    public interface IGameResource
    {
        PPRHD_ResourceType Type { get; }
        IResourceConfig Config { get; }
        float Amount { get; }
        int AmountInt { get; }
        float MaxAmount { get; }
        bool Exists { get; }
        IReactiveProperty<float> AmountRx { get; }

        void Set(float value);
        void SetMax(float value);
        void Add(float value);
        void Remove(float value);
        void Reset();
    }
}
