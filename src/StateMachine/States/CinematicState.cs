/*
 * Pausing state with no own behaviour; entering it stops time.
 */
namespace StateMachine.States
{
	public class CinematicState : GameState, IPauseState
	{
	}
}
