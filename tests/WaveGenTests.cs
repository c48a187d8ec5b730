// Survival wave generation (Survival/SurvivalWaveGenerator).
using System.Collections.Generic;
using System.Linq;
using Survival;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets its own instance under xUnit, so the config and game data below are rebuilt
    /// per test and edits such as Forced.Add or BossEveryWaves do not leak into other tests.
    /// </summary>
    public class WaveGenTests : GameTest
    {
        /// <summary>
        /// Difficulty ramps from 600 to 3000 over 10 waves, with bosses every 5 waves and breathers
        /// every 4.
        /// </summary>
        private readonly SurvivalWaveRandomConfig _config;
        /// <summary>
        /// Holds one archetype per enemy rule, each with an engine-made prefab named after its
        /// type.
        /// </summary>
        private readonly PPRHD_GameData _gameData;

        public WaveGenTests()
        {
            _config = ScriptableObject.CreateInstance<SurvivalWaveRandomConfig>();
            _config.FirstWaveDifficulty = 600;
            _config.LastWaveDifficulty = 3000;
            _config.RampWaves = 10;
            _config.BossEveryWaves = 5;
            _config.BreatherEveryWaves = 4;
            // Brute is the only Shielded type, which the shield-streak test relies on. Bomber
            // opens at wave 3, so a wave 2 roll never holds one. Boss_Butcher's 2000 is the only
            // boss cost.
            _config.Enemies = new List<SurvivalRandomEnemy>
            {
                new SurvivalRandomEnemy { Type = PPRHD_EnemyType.Zombie, Min = 2, Max = 8, Difficulty = 100 },
                new SurvivalRandomEnemy { Type = PPRHD_EnemyType.Shooter, Min = 1, Max = 6, Difficulty = 120, LeadMax = 10 },
                new SurvivalRandomEnemy { Type = PPRHD_EnemyType.Brute, Min = 1, Max = 2, Difficulty = 400, FromWave = 2, Shielded = true },
                new SurvivalRandomEnemy { Type = PPRHD_EnemyType.Bomber, Min = 1, Max = 3, Difficulty = 150, FromWave = 3 },
                new SurvivalRandomEnemy { Type = PPRHD_EnemyType.Boss_Butcher, Min = 1, Max = 1, Difficulty = 2000 },
            };
            // Starts empty, so forced enemies appear only where a test adds them.
            _config.Forced = new List<SurvivalForcedEnemy>();
            _gameData = ScriptableObject.CreateInstance<PPRHD_GameData>();
            foreach (SurvivalRandomEnemy rule in _config.Enemies)
                _gameData.EnemyArchetypesList.Add(new EnemyTypeReference { EnemyType = rule.Type, EnemyPrefab = Engine.CreatePrefab(rule.Type.ToString()) });
        }

        /// <summary>
        /// A new Random per call, so the same number and seed always give the same roll. The ramp
        /// length is the config's own 10 waves, and the shield streak defaults to none.
        /// </summary>
        private List<SurvivalSquadEntry> Wave(int number, int seed, int shieldStreak = 0) =>
            SurvivalWaveGenerator.Generate(_config, number, _config.RampWaves, _gameData, new System.Random(seed), true, shieldStreak);

        /// <summary>
        /// Keeps the entries' order, e.g. "Zombiex3,Shooterx2", so equal descriptions also mean
        /// equal order.
        /// </summary>
        private static string Describe(IEnumerable<SurvivalSquadEntry> wave) => string.Join(",", wave.Select(e => $"{e.Type}x{e.Amount}"));

        /// <summary>
        /// Bosses are left out, so this is the budgeted part only: Zombie x3 and Shooter x2 cost
        /// 3*100 + 2*120 = 540.
        /// </summary>
        private int Cost(IEnumerable<SurvivalSquadEntry> wave) =>
            wave.Where(e => SurvivalEnemyPriority.GetCategory(e.Type) != SurvivalEnemyCategory.Bosses).Sum(e => e.Amount * _config.GetDifficulty(e.Type));

        [Fact]
        public void Generate_SameSeedSameWave_WithinTheRules()
        {
            List<SurvivalSquadEntry> wave = Wave(3, 42);

            Assert.Equal(Describe(wave), Describe(Wave(3, 42)));
            Assert.NotEmpty(wave);
            // No type appears in two entries.
            Assert.Equal(wave.Count, wave.Select(e => e.Type).Distinct().Count());
            Assert.True(wave.Count <= SurvivalWaveGenerator.MaxTypes(_config, 3, _config.RampWaves));
            // Wave 3 is not a multiple of BossEveryWaves (5).
            Assert.DoesNotContain(wave, e => e.Type == PPRHD_EnemyType.Boss_Butcher);
            foreach (SurvivalSquadEntry e in wave)
            {
                SurvivalRandomEnemy rule = _config.Find(e.Type);
                Assert.InRange(e.Amount, rule.Min, rule.GetCap(true));
            }
            // The roll aims at the wave's difficulty, give or take the jitter and one enemy.
            int expected = SurvivalWaveGenerator.ExpectedDifficulty(_config, 3, _config.RampWaves);
            // The 400 is the costliest non-boss enemy (Brute), one enemy of slack. If expected
            // were 1000, the allowed cost would run from 500 to 1500.
            Assert.InRange(Cost(wave), expected * 0.9f - 400, expected * 1.1f + 400);
        }

        // Capacity is the most any roll of the wave can cost, so callers can size for it; bosses come on top on boss waves only.
        [Fact]
        public void Generate_NeverExceedsCapacity_BossesOnlyOnBossWaves()
        {
            // Waves 1 to 12 cover both boss waves, 5 and 10, and run past the 10-wave ramp.
            for (int number = 1; number <= 12; number++)
            {
                int capacity = SurvivalWaveGenerator.Capacity(_config, number, _config.RampWaves, _gameData);
                for (int seed = 0; seed < 30; seed++)
                {
                    List<SurvivalSquadEntry> wave = Wave(number, seed);
                    Assert.True(Cost(wave) <= capacity, $"wave {number} seed {seed}: {Describe(wave)} costs {Cost(wave)} > capacity {capacity}");
                    // A boss is present exactly on waves divisible by 5, here 5 and 10.
                    Assert.Equal(number % 5 == 0, wave.Any(e => e.Type == PPRHD_EnemyType.Boss_Butcher));
                }
            }
        }

        // Forced enemies join on their waves without budget: merged into the rolled entry of their type, or added.
        [Fact]
        public void Generate_AddsForcedEnemiesOnTheirWaves()
        {
            // The seed is picked so wave 2 already rolls a Zombie, which tests merging into an
            // existing entry rather than adding one.
            int seed = Enumerable.Range(0, 50).First(n => Wave(2, n).Any(e => e.Type == PPRHD_EnemyType.Zombie));
            List<SurvivalSquadEntry> plain2 = Wave(2, seed), plain3 = Wave(3, seed);
            Assert.DoesNotContain(plain2, e => e.Type == PPRHD_EnemyType.Bomber);
            // Zombie x4 on waves 2, 5, 8 and so on, every 3 from wave 2.
            _config.Forced.Add(new SurvivalForcedEnemy { Type = PPRHD_EnemyType.Zombie, Amount = 4, FirstWave = 2, EveryWaves = 3 });
            // EveryWaves 0 means wave 2 only.
            _config.Forced.Add(new SurvivalForcedEnemy { Type = PPRHD_EnemyType.Bomber, Amount = 1, FirstWave = 2, EveryWaves = 0 });
            _config.Forced.Add(new SurvivalForcedEnemy { Type = PPRHD_EnemyType.Zombie, Amount = 1, FirstWave = 5, EveryWaves = 0 });

            Assert.Equal(4, SurvivalWaveGenerator.ForcedAmount(_config, PPRHD_EnemyType.Zombie, 2));
            Assert.Equal(0, SurvivalWaveGenerator.ForcedAmount(_config, PPRHD_EnemyType.Zombie, 3));
            // Wave 5 gets the repeating 4 plus the one-off 1.
            Assert.Equal(5, SurvivalWaveGenerator.ForcedAmount(_config, PPRHD_EnemyType.Zombie, 5));

            List<SurvivalSquadEntry> forced2 = Wave(2, seed);
            var expected = plain2.ToDictionary(e => e.Type, e => e.Amount);
            expected[PPRHD_EnemyType.Zombie] += 4;
            expected[PPRHD_EnemyType.Bomber] = 1;
            // Both sides are sorted by type, so only the amounts are compared, not the entry
            // order.
            Assert.Equal(expected.OrderBy(p => p.Key).Select(p => $"{p.Key}x{p.Value}"), forced2.OrderBy(e => e.Type).Select(e => $"{e.Type}x{e.Amount}"));
            // Wave 3 has no forced enemies, and its roll is unchanged by the forced list, so
            // forced entries take no budget.
            Assert.Equal(Describe(plain3), Describe(Wave(3, seed)));
        }

        /// <summary>
        /// Interval 5 from wave 0 gives wave 5; interval 0 gives -1.
        /// </summary>
        [Theory]
        [InlineData(5, 0, 5)]
        [InlineData(0, 7, -1)]
        public void FirstBossWave_RoundsUpToTheInterval(int interval, int from, int expected)
        {
            _config.BossEveryWaves = interval;
            Assert.Equal(expected, SurvivalWaveGenerator.FirstBossWave(_config, from));
        }

        // After MaxShieldWavesInRow shield waves, the next wave has no shielded type.
        [Fact]
        public void Generate_BreaksAShieldStreak()
        {
            _config.MaxShieldWavesInRow = 2;
            _config.ShieldedWeightPercent = 100;
            // A wave with the shielded Brute lengthens the streak (2 to 3); a wave without one
            // resets it to 0.
            Assert.Equal(3, SurvivalWaveGenerator.NextShieldStreak(_config, new[] { new SurvivalSquadEntry { Type = PPRHD_EnemyType.Brute, Amount = 2 } }, 2));
            Assert.Equal(0, SurvivalWaveGenerator.NextShieldStreak(_config, new[] { new SurvivalSquadEntry { Type = PPRHD_EnemyType.Zombie, Amount = 2 } }, 2));

            bool shieldedSeen = false;
            // Wave 7 is past Brute's FromWave. With a streak of 1, Brute still rolls for some
            // seed; with a streak of 2, equal to the max, it never does.
            for (int seed = 0; seed < 20; seed++)
            {
                shieldedSeen |= Wave(7, seed, 1).Any(e => e.Type == PPRHD_EnemyType.Brute);
                Assert.DoesNotContain(Wave(7, seed, 2), e => e.Type == PPRHD_EnemyType.Brute);
            }
            Assert.True(shieldedSeen);
        }

        // No config or no open type gives an empty wave, not an error.
        [Fact]
        public void Generate_WithNothingOpen_GivesEmptyWave()
        {
            // A null config yields an empty list.
            Assert.Empty(SurvivalWaveGenerator.Generate(null, 1, 10, _gameData, new System.Random(1)));
            // With every type opening at wave 50, wave 1 has nothing to roll.
            foreach (SurvivalRandomEnemy rule in _config.Enemies)
                rule.FromWave = 50;
            Assert.Empty(Wave(1, 1));
        }
    }
}
