/*
 * Empty state that RunState treats as pausing, stopping time.
 */
namespace StateMachine.States
{
	public class DeadState : GameState
	{
	}
}
