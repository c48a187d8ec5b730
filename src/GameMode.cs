/// <summary>
/// Game modes with implicit values starting at zero, so None is the default and reordering members
/// changes their numbers.
/// </summary>
public enum GameMode
{
    None,
    Campaign,
    Survival
}
