/*
 * Victory game state with no behaviour beyond the GameState base class.
 */
namespace StateMachine.States
{
    public class VictoryState : GameState
    {
    }
}
