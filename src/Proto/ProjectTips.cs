/*
 * Gathers type references, tier data, stat accessors and method names in one object array.
 * Building an instance evaluates each listed MovementSpeed stat call.
 */
using System.Linq;
using Characters.Stats;
using Extensions;
using Items;

namespace Proto
{
	public class ProjectTips
	{
		private object[] _stuff = new object[]
		{
			typeof(StatType),
			typeof(StatLock),
			typeof(ProtoConfig),
			typeof(ProtoPopup),
			typeof(Tier),
			Tier.All,
			"GetByDifficulty",
			"ApplyTier",
			
			typeof(Survival.SurvivalMode),
			StatType.MovementSpeed.IsAvailable(),
			StatType.MovementSpeed.Value(),
			StatType.MovementSpeed.GetStat(),
			StatType.MovementSpeed.GetStat().OnLevelUpgraded,
			ItemType.Weapon_Pistol,
			
			"ApplyReward"
		};
	}
}
