/*
 * Strength levels of a shake effect for survival announcements.
 */
namespace Survival.UI
{
	public enum SurvivalAnnounceShake
	{
		None,
		Small,
		Mid,
		Big,
	}
}
