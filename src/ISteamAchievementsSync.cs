/// <summary>
/// Single-method contract that synchronizes achievements with Steam when Sync is called.
/// </summary>
public interface ISteamAchievementsSync
{
	void Sync();
}
