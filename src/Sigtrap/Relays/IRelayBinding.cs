/*
 * A handle for one relay binding: enabled state, a toggle, duplicate policy and listener count.
 */
namespace Sigtrap.Relays {
    public interface IRelayBinding {
        bool enabled { get; }
        bool Enable(bool enable);
        bool allowDuplicates { get; set; }
        uint listenerCount { get; }
    }
}
