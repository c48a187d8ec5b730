namespace StateMachine.States
{
    /// <summary>
    /// Marker read by GameStateMachine and the game's checks on the current state.
    /// </summary>
    public interface IPlayState
    {
    }
}
