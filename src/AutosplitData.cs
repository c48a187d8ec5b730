/// <summary>
/// Static run status that the updater writes every frame and the viewer copies; state, stateName
/// and stateId are always set together from one enum value.
/// </summary>
public static class AutosplitData
{
	public enum State
	{
		Other,
		Menu,
		Play,
		Loading,
		Victory,
		Death,
		Cinematic,
		Pause,
		Reading,
	}
	public const int IS_RUNNING = 1;
	public const int IS_FINISHED = 2;
	public const int IS_ENDED = 0;

	public static State state;
	public static string stateName;
	public static int stateId;

	public static double inGameTime;
	public static int levelID;
	public static string levelName;
	public static int isRunning;

	/// <summary>
	/// Starts a run: state Other, zero time and level, running flag on.
	/// </summary>
	public static void Reset()
	{
		state		=	AutosplitData.State.Other;
		stateName	=	state.ToString();
		stateId		=	(int)state;

		inGameTime	=	0;
		levelID		=	0;
		levelName	=	string.Empty;
		isRunning	=	IS_RUNNING;
	}
}
