/*
 * Defines enemy tiers, each an enemy type and an amount, kept in a fixed static list where the
 * position is the tier number. Index 0 is the empty tier and is the fallback for lookups that
 * miss. GetByDifficulty maps difficulties onto indices 1 to 5, and GetNext steps up the list.
 */
using System;
using System.Collections.Generic;
using Characters.Stats;
using UnityEngine;

namespace Proto
{
	[Serializable]
	public class Tier
	{
		public const int MIN_DIFFICULTY = 1;
		public const int MAX_DIFFICULTY = 5;

		/// <summary>
		/// Every lookup depends on position, so inserting or reordering entries changes which tier
		/// each number means. The list has 25 entries, indices 0 to 24.
		/// </summary>
		public static List<Tier> All { get; } = new List<Tier>
		{
			new Tier(PPRHD_EnemyType.Empty),
			new Tier(PPRHD_EnemyType.Zombie),
			new Tier(PPRHD_EnemyType.Zombie, 2),
			new Tier(PPRHD_EnemyType.Zombie, 5),
			new Tier(PPRHD_EnemyType.Shooter),
			new Tier(PPRHD_EnemyType.Scientist),
			new Tier(PPRHD_EnemyType.Meatling),
			new Tier(PPRHD_EnemyType.Bomber),
			new Tier(PPRHD_EnemyType.Berserker),
			new Tier(PPRHD_EnemyType.Mancubus),
			new Tier(PPRHD_EnemyType.Ghost),
			new Tier(PPRHD_EnemyType.SlowZombie),
			new Tier(PPRHD_EnemyType.ZombieShooter),
			new Tier(PPRHD_EnemyType.MeatBall),
			new Tier(PPRHD_EnemyType.Brute),
			new Tier(PPRHD_EnemyType.CryingMan),
			new Tier(PPRHD_EnemyType.GuardPistol),
			new Tier(PPRHD_EnemyType.GuardShotgun),
			new Tier(PPRHD_EnemyType.GuardRocket),
			new Tier(PPRHD_EnemyType.Proto_Tank),
			new Tier(PPRHD_EnemyType.BossEye),
			new Tier(PPRHD_EnemyType.BossEye2),
			new Tier(PPRHD_EnemyType.BossEye3),
			new Tier(PPRHD_EnemyType.Janitor),
			new Tier(PPRHD_EnemyType.Boss_Abomination)
		};

		public static Tier GetByDifficulty(int difficulty)
		{
			// The difficulty is clamped to 1..5 and used directly as an index: 0 becomes 1 (one
			// Zombie), and 9 becomes 5 (Scientist).
			if (difficulty < MIN_DIFFICULTY) difficulty = MIN_DIFFICULTY;
			if (difficulty > MAX_DIFFICULTY) difficulty = MAX_DIFFICULTY;
			return All[difficulty];
		}

		public PPRHD_EnemyType Enemy;

		public int Amount;

		public Tier(PPRHD_EnemyType enemy, int amount = 1)
		{
			Enemy = enemy;
			Amount = amount;
		}

		public static Tier Get(int tier)
		{
			// Any index that is negative or past the end returns the empty tier at index 0.
			return (tier >= 0 && tier < All.Count)
				? All[tier]
				: All[0];
		}

		/// <summary>
		/// Finds the tier with the given enemy and amount in the tiers list.
		/// </summary>
		/// <returns>Tier index, or 0 when no tier matches.</returns>
		public static int Get(PPRHD_EnemyType enemyType, int amount = 1)
		{
			// The amount must match exactly: Zombie with amount 2 gives 2, while amount 3 has no
			// entry and gives 0.
			var index = All.FindIndex(t => t.Enemy == enemyType && t.Amount == amount);
			return (index >= 0) ? index : 0;
		}

		
		/// <summary>
		/// Retrieves the next higher tier for the current tier.
		/// </summary>
		/// <returns>Tier index.</returns>
		public static int GetNext(int current, int step = 1)
		{
			// Tier 0 or below stays 0. Higher results are clamped to the last index, so
			// GetNext(23, 3) gives 24.
			if (current <= 0) return 0;
			var next = current + step;
			if (next >= All.Count) next = All.Count - 1;
			return next;
		}
	}
}
