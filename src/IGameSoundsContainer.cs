/// <summary>
/// Looks up an FMOD event string from a given event name.
/// </summary>
public interface IGameSoundsContainer
{
    string GetFmodEventByName(string eventName);
}
