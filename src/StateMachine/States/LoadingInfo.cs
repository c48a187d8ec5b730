/*
 * Immutable load request: a mode, an untyped payload read according to that mode, and a new-game
 * difficulty.
 */
using Scenes;

namespace StateMachine.States
{
	public class LoadingInfo
	{
		public readonly LoadMode Mode;
		public readonly object Info;
		public readonly int NewGameDifficulty;
		/// <summary>
		/// StringInfo is null and IntInfo is -1 when the payload is not of that type.
		/// </summary>
		public string StringInfo => Info as string;
		public int IntInfo => Info is int intInfo ? intInfo : -1;

		public LoadingInfo(LoadMode mode, object info = null, int newGameDifficulty = 0)
		{
			Mode = mode;
			Info = info;
			NewGameDifficulty = newGameDifficulty;
		}

		public override string ToString()
		{
			return $"{nameof(LoadingInfo)}({Mode}, {Info})";
		}
	}
}
