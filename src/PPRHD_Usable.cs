/*
 * Contract for usable objects: display text, a usage kind, use-button visibility, and a Relay for
 * use presses.
 */
using Sigtrap.Relays;

public interface PPRHD_Usable
{
	string UsableText { get; }

	PPRHD_UsableType UsableType { get; }

	Relay OnUsePressed { get; }

	bool ShowUseButton { get; }
}
