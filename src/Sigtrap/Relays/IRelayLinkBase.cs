/*
 * Declares listener management over a delegate type: persistent and one-time listeners, each with
 * an optional duplicate allowance, and a bind form that returns an IRelayBinding handle.
 */
namespace Sigtrap.Relays {
	public interface IRelayLinkBase<TDelegate> where TDelegate : class {
		uint listenerCount { get; }
		uint oneTimeListenersCount { get; }
		bool Contains(TDelegate listener);
		bool AddListener(TDelegate listener, bool allowDuplicates = false);
		IRelayBinding BindListener(TDelegate listener, bool allowDuplicates = false);
		bool AddOnce(TDelegate listener, bool allowDuplicates = false);
		bool RemoveListener(TDelegate listener);
		bool RemoveOnce(TDelegate listener);
		/// <summary>
		/// Both flags default to true, so a call with no arguments asks to remove persistent and
		/// one-time listeners alike.
		/// </summary>
		void RemoveAll(bool removePersistentListeners = true, bool removeOneTimeListeners = true);
	}
}
