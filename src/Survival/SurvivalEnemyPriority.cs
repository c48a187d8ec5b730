/*
 * Sorts enemy types into four survival categories and turns each category into a numeric weight.
 * BuildMap fills the lookup table once, when the static field is initialized, so GetCategory only
 * reads a dictionary. Types missing from the table come back as None. The per-type GetWeight calls
 * GetCategory and then the per-category GetWeight, so an unmapped type weighs the same as a Light
 * one.
 */
using System.Collections.Generic;

namespace Survival
{
    public static class SurvivalEnemyPriority
    {
        public const float WeightLight = 1f;
        public const float WeightSpecial = 1.5f;
        public const float WeightBosses = 1.5f;
        /// <summary>
        /// By weight, one Heavy enemy counts as three Light ones, and a Special or Boss enemy
        /// counts as one and a half.
        /// </summary>
        public const float WeightHeavy = 3f;

        private static readonly Dictionary<PPRHD_EnemyType, SurvivalEnemyCategory> Map = BuildMap();

        public static SurvivalEnemyCategory GetCategory(PPRHD_EnemyType type) =>
            Map.TryGetValue(type, out var cat) ? cat : SurvivalEnemyCategory.None;

        /// <summary>
        /// Light, None and any other unlisted category fall through to the default branch and weigh
        /// 1.
        /// </summary>
        public static float GetWeight(SurvivalEnemyCategory category)
        {
            switch (category)
            {
                case SurvivalEnemyCategory.Heavy: return WeightHeavy;
                case SurvivalEnemyCategory.Special: return WeightSpecial;
                case SurvivalEnemyCategory.Bosses: return WeightBosses;
                case SurvivalEnemyCategory.Light:
                default: return WeightLight;
            }
        }

        public static float GetWeight(PPRHD_EnemyType type) => GetWeight(GetCategory(type));

        private static Dictionary<PPRHD_EnemyType, SurvivalEnemyCategory> BuildMap()
        {
            var map = new Dictionary<PPRHD_EnemyType, SurvivalEnemyCategory>();

            // The indexer assigns instead of adding. A type listed under two categories therefore
            // keeps the later one and raises no duplicate-key error.
            void Add(SurvivalEnemyCategory cat, params PPRHD_EnemyType[] types)
            {
                foreach (var t in types)
                    map[t] = cat;
            }

            Add(SurvivalEnemyCategory.Light,
                PPRHD_EnemyType.SlowZombie, PPRHD_EnemyType.Zombie,
                PPRHD_EnemyType.ZombieShooter, PPRHD_EnemyType.RedZombie,
                PPRHD_EnemyType.Shooter, PPRHD_EnemyType.Shotgunner,
                PPRHD_EnemyType.GuardPistol, PPRHD_EnemyType.GuardShotgun,
                PPRHD_EnemyType.GuardRocket, PPRHD_EnemyType.CannibalRocket);

            Add(SurvivalEnemyCategory.Heavy,
                PPRHD_EnemyType.MagAgent, PPRHD_EnemyType.Brute,
                PPRHD_EnemyType.Berserker, PPRHD_EnemyType.CryingMan,
                PPRHD_EnemyType.Chaingunner, PPRHD_EnemyType.BombGuy,
                PPRHD_EnemyType.RocketGuy, PPRHD_EnemyType.Mancubus);

            Add(SurvivalEnemyCategory.Special,
                PPRHD_EnemyType.DoodleBob, PPRHD_EnemyType.Bomber,
                PPRHD_EnemyType.Wizard, PPRHD_EnemyType.Janitor,
                PPRHD_EnemyType.Facehugger, PPRHD_EnemyType.SpawnPool);

            Add(SurvivalEnemyCategory.Bosses,
                PPRHD_EnemyType.Boss_Abomination, PPRHD_EnemyType.Boss_Butcher,
                PPRHD_EnemyType.Boss_HandyHelper);

            return map;
        }
    }
}
