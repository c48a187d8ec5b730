/*
 * Keeps per-key "seen" flags for new marks in the game profile under a shared prefix and publishes
 * each newly seen key on one static stream.
 */
using System;
using Progress;
using UniRx;

namespace UI
{
	public static class NewMarks
	{
		public const string SurvivalMode = "survival_mode";
		public const string SurvivalWaves = "survival_waves";

		private const string FlagPrefix = "new_mark_seen_";

		private static readonly Subject<string> _onSeen = new Subject<string>();

		public static IObservable<string> OnSeen => _onSeen;

		public static bool IsNewMarkSeen(this IGameProfile profile, string key) =>
			profile.Flags.Has(FlagPrefix + key);

		public static void MarkNewSeen(this IGameProfile profile, string key)
		{
			// Already seen keys cause no save and no event.
			if (profile.IsNewMarkSeen(key))
				return;
			
			profile.Flags.Set(FlagPrefix + key);
			profile.Save();

			_onSeen.OnNext(key);
		}
	}
}
