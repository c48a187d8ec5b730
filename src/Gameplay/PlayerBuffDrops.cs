using Survival;
using UnityEngine;

namespace Gameplay
{
	/// <summary>
	/// Survival drops for the player buffs: kills fill an accumulator weighted by the enemy's category and scaled by
	/// the run's drop rate; when it passes a jittered threshold a random buff drops, followed by a cooldown. Dropped
	/// pickups can get a lifetime and a marker.
	/// </summary>
	public static class PlayerBuffDrops
	{
		/// <summary>
		/// These statics outlive runs. A run is told apart by its instance reference, which resets
		/// them below.
		/// </summary>
		static float _cooldownEnd = float.NegativeInfinity;
		static ISurvivalMode _trackedRun;
		static float _accumulator;
		static float _threshold = -1f; // current fill target; <= 0 means not rolled yet this run

		public static void OnEnemyKilled(PPRHD_LootDropper_base dropper, PPRHD_EnemyType enemyType, Vector3 position)
		{
			ISurvivalMode run = SurvivalMode.Instance;
			if (run == null || !run.IsEnabled) return;

			PlayerBuffsConfig cfg = PlayerBuffsConfig.Instance;
			PlayerBuffsConfig.SurvivalDrop drop = cfg != null ? cfg.Drop : null;
			if (drop == null || !drop.Enabled || !cfg.CanRollRandom()) return;

			// The rate scales both the fill and the cooldowns, so a rate of 2 doubles each kill's
			// weight and halves every wait.
			float rate = run.GoldDropRate;

			if (!ReferenceEquals(_trackedRun, run))
			{
				_trackedRun = run;
				_accumulator = 0f;
				_threshold = -1f;
				// Example: a FirstCooldown of (10, 20) at rate 2 gives a first wait of 5–10 s.
				_cooldownEnd = Time.time + Random.Range(drop.FirstCooldown.x, drop.FirstCooldown.y) / rate;
			}
			if (Time.time < _cooldownEnd) return;

			float weight = drop.WeightOf(SurvivalEnemyPriority.GetCategory(enemyType));
			if (weight <= 0f) return;

			_accumulator += weight * rate;
			// The threshold is rolled lazily on the first weighted kill of the run.
			if (_threshold <= 0f) _threshold = RollThreshold(drop);
			if (_accumulator < _threshold) return;

			// Any overflow past the threshold is discarded rather than carried into the next fill.
			_accumulator = 0f;
			_threshold = RollThreshold(drop);
			_cooldownEnd = Time.time + drop.Cooldown / rate;

			System.Collections.Generic.List<PPRHD_ItemPickup> spawned = dropper.SpawnLoot(PPRHD_ItemPickupType.buff_random, 100, 1f, 1f, position);
			if (spawned == null) return;
			foreach (PPRHD_ItemPickup pickup in spawned)
			{
				if (drop.Lifetime > 0f) pickup.timeToDestroy = drop.Lifetime;
				if (drop.Marker) run.MarkPickup(pickup.gameObject, float.PositiveInfinity, LevelStateTarget.Type.Other);
			}
		}

		// base ± jitter so the spacing between drops isn't perfectly even
		static float RollThreshold(PlayerBuffsConfig.SurvivalDrop drop)
		{
			float baseVal = Mathf.Max(0.0001f, drop.Threshold);
			float jitter = Mathf.Max(0f, drop.ThresholdJitter);
			// The floor keeps the threshold positive, since 0 or less marks it as not rolled.
			// Example: base 10 with jitter 3 gives 7–13.
			return Mathf.Max(0.0001f, baseVal + Random.Range(-jitter, jitter));
		}
	}
}
