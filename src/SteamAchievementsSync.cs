/*
 * Unlocks Steam achievements for progress already stored in the game profile: Sync does nothing
 * until Steam is connected, and after its first connected run it does not repeat for this
 * instance. Each check maps one profile condition to one or two achievement ids; the Speedrunner
 * and Ghost characters each grant two.
 */
using AI.Agents;
using Characters;
using Progress;
using Zenject;

public class SteamAchievementsSync : ISteamAchievementsSync
{
	[Inject] private ISteam _steam;
	[Inject] private IGameProfile _gameProfile;

	private bool _wasSynced;

	public void Sync()
	{
		if (_wasSynced)
		{
			return;
		}
		if (!_steam.IsConnected.Value)
		{
			return;
		}
		// The flag is set before any unlock, so a later Sync is skipped even if an unlock call
		// throws.
		_wasSynced = true;

		SyncCharacter(CharacterType.Golden, "char_golden");
		SyncCharacter(CharacterType.Jeb, "char_jeb");
		SyncCharacter(CharacterType.Hp1, "char_hp1");
		SyncCharacter(CharacterType.Otherworlder, "char_survival");

		if (_gameProfile.IsCharacterUnlocked(CharacterType.Speedrunner))
		{
			_steam.UnlockAchievement("char_speedrunner");
			_steam.UnlockAchievement("the_end");
		}
		if (_gameProfile.IsCharacterUnlocked(CharacterType.Ghost))
		{
			_steam.UnlockAchievement("char_ghost");
			_steam.UnlockAchievement("all_lore");
		}
		if (_gameProfile.AllLevelsFinishedOnCharacter(CharacterType.Hp1))
		{
			_steam.UnlockAchievement("all_char_hp1");
		}
		if (_gameProfile.AllLevelsFinishedOnCharacter(CharacterType.Jeb))
		{
			_steam.UnlockAchievement("all_char_jeb");
		}
		if (_gameProfile.OneRankUltimate())
		{
			_steam.UnlockAchievement("perfect_one");
		}
		if (_gameProfile.AllLevelsRankUltimate())
		{
			_steam.UnlockAchievement("perfect_all");
		}
		if (_gameProfile.AllLevelsFinishedOnHardcore())
		{
			_steam.UnlockAchievement("hardcore_all");
		}
		if (_gameProfile.Flags.Has("credits_watched"))
		{
			_steam.UnlockAchievement("all_credits");
		}
	}

	private void SyncCharacter(CharacterType characterType, string achievementId)
	{
		if (!_gameProfile.IsCharacterUnlocked(characterType))
		{
			return;
		}

		_steam.UnlockAchievement(achievementId);
	}
}
