/*
 * Builds a randomized enemy list for one survival wave from a config's enemy rules and a
 * difficulty budget. Open narrows the pools from BuildPools to the rules allowed on the wave. Roll
 * then adds an optional boss outside the budget and an optional lead enemy, fills new types up to
 * a limit, and grows amounts until the budget runs out. Generate finishes by adding forced
 * enemies. Capacity estimates the most difficulty the same rules could reach, and NextShieldStreak
 * turns a built wave into the streak count the next Generate call expects. All randomness comes
 * from the System.Random the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Survival
{
    public static class SurvivalWaveGenerator
    {
        /// <summary>
        /// Fixed category list: BuildPools makes one pool per entry here, and rules in any other
        /// category are never placed in a pool.
        /// </summary>
        private static readonly SurvivalEnemyCategory[] Order =
        {
            SurvivalEnemyCategory.Light,
            SurvivalEnemyCategory.Heavy,
            SurvivalEnemyCategory.Special,
            SurvivalEnemyCategory.Bosses,
        };
        
        /// <summary>
        /// Mutable record for one enemy type while Roll builds the wave; the growth loop raises
        /// Amount by one at a time, never past Cap.
        /// </summary>
        private class Slot
        {
            public SurvivalRandomEnemy Rule;
            public SurvivalEnemyCategory Category;
            public int Amount;
            public int Cap;
        }

        public static float Progress(int waveNumber, int rampWaves)
        {
            // Raising rampWaves to at least 2 keeps the divisor non-zero. Wave 1 maps to 0 and
            // wave rampWaves maps to 1, clamped outside that range; with rampWaves 10, wave 4
            // gives 3/9, about 0.333.
            rampWaves = Mathf.Max(rampWaves, 2);
            return Mathf.Clamp01((waveNumber - 1) / (float)(rampWaves - 1));
        }

        public static int RampLength(SurvivalWaveRandomConfig random, SurvivalWavesConfig waves, int waveCount)
        {
            // A positive RampWaves in the random config wins outright.
            if (random != null && random.RampWaves > 0)
            {
                return random.RampWaves;
            }
            float medalMax = 0f;
            // Null waves or null MedalTiers leave medalMax at 0, so the result falls back to
            // waveCount or 2.
            var thresholds = waves != null ? waves.MedalTiers?.Thresholds : null;
            if (thresholds != null)
            {
                foreach (var t in thresholds)
                {
                    medalMax = Mathf.Max(medalMax, t);
                }
            }
            // For example, thresholds 5 and 12.4 with waveCount 10 give max(10, 12, 2) = 12.
            return Mathf.Max(waveCount, Mathf.RoundToInt(medalMax), 2);
        }

        public static int ExpectedDifficulty(SurvivalWaveRandomConfig config, int waveNumber, int rampWaves)
        {
            float curve = config.EvaluateCurve(Progress(waveNumber, rampWaves));
            // LerpUnclamped lets a curve value above 1 or below 0 go past the last or first wave
            // difficulty. For example, first 10, last 100, curve 0.5 and rhythm scale 1.2 give 55
            // * 1.2 = 66. The result is never below 1.
            float raw = Mathf.LerpUnclamped(config.FirstWaveDifficulty, config.LastWaveDifficulty, curve);
            return Mathf.Max(1, Mathf.RoundToInt(raw * config.GetRhythmScale(waveNumber)));
        }

        public static int MaxTypes(SurvivalWaveRandomConfig config, int waveNumber, int rampWaves)
        {
            return config.GetMaxTypes(waveNumber, Progress(waveNumber, rampWaves));
        }

        /// <summary>Highest difficulty this config can roll on the wave, so callers can take what it builds.</summary>
        public static int Capacity(SurvivalWaveRandomConfig config, int waveNumber, int rampWaves, PPRHD_GameData gameData)
        {
            // Bosses are left out because Roll adds them on top of the budget and never grows
            // them.
            var regular = new List<SurvivalRandomEnemy>();
            foreach (var (rule, cat) in Open(config, waveNumber, gameData))
            {
                if (cat != SurvivalEnemyCategory.Bosses)
                {
                    regular.Add(rule);
                }
            }
            int limit = MaxTypes(config, waveNumber, rampWaves);

            // On a breather wave that has heavies, the best case is one heavy at its Max plus the
            // limit - 1 costliest other types, taking the best heavy.
            List<SurvivalRandomEnemy> heavies =
                config.BreatherHeavyLead && config.IsBreatherWave(waveNumber)
                    ? regular.Where(r => SurvivalEnemyPriority.GetCategory(r.Type) == SurvivalEnemyCategory.Heavy).ToList()
                    : null;
            if (heavies != null && heavies.Count > 0)
            {
                return heavies.Max(h => h.Max * h.Difficulty + TopCost(regular, h, limit - 1));
            }

            // Without a lead, the best case is the sum of the limit largest Max * Difficulty
            // costs; costs 30, 20 and 12 with limit 2 give 50. Each rule that can lead is also
            // tried at its lead cap, added to the limit - 1 costliest others.
            int best = TopCost(regular, null, limit);
            if (config.LeadShareMax > 0)
            {
                foreach (var rule in regular)
                {
                    if (rule.CanLead)
                    {
                        best = Mathf.Max(best, rule.GetCap(true) * rule.Difficulty + TopCost(regular, rule, limit - 1));
                    }
                }
            }
            return best;
        }

        private static int TopCost(List<SurvivalRandomEnemy> rules, SurvivalRandomEnemy skip, int count)
        {
            // skip keeps a lead from being counted twice. A count of zero or less takes nothing,
            // so the sum is 0.
            return rules
                .Where(r => r != skip)
                .Select(r => r.Max * r.Difficulty)
                .OrderByDescending(x => x)
                .Take(count)
                .Sum();
        }

        public static int FirstBossWave(SurvivalWaveRandomConfig config, int fromWave)
        {
            int interval = config.BossEveryWaves;
            // A zero or negative BossEveryWaves means no boss schedule, reported as -1.
            if (interval <= 0)
            {
                return -1;
            }
            // Rounds fromWave up to a multiple of the interval, with fromWave below 1 treated as
            // 1. Interval 5 and fromWave 7 give ceil(1.4) * 5 = 10; fromWave 10 stays 10.
            return Mathf.CeilToInt(Mathf.Max(1, fromWave) / (float)interval) * interval;
        }

        public static List<SurvivalSquadEntry> Generate(SurvivalWaveRandomConfig config, int waveNumber, int rampWaves, PPRHD_GameData gameData, System.Random rnd, bool log = true, int shieldWavesInRow = 0)
        {
            // A null config gives an empty wave; log only controls the warning.
            if (config == null)
            {
                if (log)
                {
                    Debug.LogWarning("SurvivalWaveGenerator: no SurvivalWaveRandomConfig");
                }
                return new List<SurvivalSquadEntry>();
            }

            // Forced enemies go in after the roll, so they never take part of the difficulty
            // budget.
            var result = Roll(config, waveNumber, rampWaves, gameData, rnd, log, shieldWavesInRow);
            AddForced(config, waveNumber, gameData, result);
            return result;
        }

        /// <summary>Shield waves in a row after this wave.</summary>
        public static int NextShieldStreak(SurvivalWaveRandomConfig config, IReadOnlyList<SurvivalSquadEntry> wave, int shieldWavesInRow)
        {
            // A null config or a wave without shields resets the streak to 0. Otherwise the count
            // goes up by one, and Roll compares it with MaxShieldWavesInRow.
            if (config == null || !config.IsShieldWave(wave))
            {
                return 0;
            }
            return shieldWavesInRow + 1;
        }

        public static int ForcedAmount(SurvivalWaveRandomConfig config, PPRHD_EnemyType type, int waveNumber)
        {
            int total = 0;
            if (config == null || config.Forced == null)
            {
                return total;
            }
            // Adds the amounts of every matching entry that is on for the wave, so duplicate
            // entries for one type add up. Game data plays no part here.
            foreach (var forced in config.Forced)
            {
                if (forced != null && forced.Type == type && forced.IsOn(waveNumber))
                {
                    total += forced.Amount;
                }
            }
            return total;
        }

        /// <summary>Forced enemies are extra on the waves they apply and skip difficulty.</summary>
        private static void AddForced(SurvivalWaveRandomConfig config, int waveNumber, PPRHD_GameData gameData, List<SurvivalSquadEntry> result)
        {
            if (config.Forced == null || config.Forced.Count == 0)
            {
                return;
            }
            bool changed = false;
            foreach (var forced in config.Forced)
            {
                // With null gameData every entry is skipped, so nothing is added.
                if (forced == null || !forced.IsOn(waveNumber) || gameData == null)
                {
                    continue;
                }
                if (!gameData.TryGetEnemyPrefab(forced.Type, out var prefab) || prefab == null)
                {
                    continue;
                }

                // Adds to an existing entry of the same type rather than listing the type twice.
                var existing = result.Find(x => x.Type == forced.Type);
                if (existing != null)
                {
                    existing.Amount += forced.Amount;
                }
                else
                {
                    result.Add(new SurvivalSquadEntry
                    {
                        Type = forced.Type,
                        Amount = forced.Amount,
                    });
                }
                changed = true;
            }
            // The list is sorted again only when something was added, so Roll's order is kept
            // otherwise.
            if (!changed)
            {
                return;
            }
            // Orders by category first, then by the config's difficulty for the type. List.Sort is
            // not stable, so entries tied on both keys may swap places.
            result.Sort((a, b) =>
            {
                int c = SurvivalEnemyPriority.GetCategory(a.Type).CompareTo(SurvivalEnemyPriority.GetCategory(b.Type));
                return c != 0 ? c : config.GetDifficulty(a.Type).CompareTo(config.GetDifficulty(b.Type));
            });
        }

        private static List<SurvivalSquadEntry> Roll(SurvivalWaveRandomConfig config, int waveNumber, int rampWaves, PPRHD_GameData gameData, System.Random rnd, bool log, int shieldWavesInRow)
        {
            var result = new List<SurvivalSquadEntry>();

            // With no open types the wave is empty. The warning points at From Wave because Open
            // filters on it.
            var open = Open(config, waveNumber, gameData);
            if (open.Count == 0)
            {
                if (log)
                {
                    Debug.LogWarning($"SurvivalWaveGenerator: no enemy types are open for wave {waveNumber}, check From Wave in SurvivalWaveRandomConfig");
                }
                return result;
            }

            // Jitter scales the budget by up to plus or minus DifficultyJitterPercent. For
            // example, 20 percent and a roll of -0.5 give a scale of 0.9, so an expected 50
            // becomes a target of 45.
            float scale = 1f + Range(rnd, -1f, 1f) * config.DifficultyJitterPercent / 100f;
            float target = ExpectedDifficulty(config, waveNumber, rampWaves) * scale;
            int maxTypes = MaxTypes(config, waveNumber, rampWaves);

            var slots = new List<Slot>();
            float spent = 0f;
            // Put charges amount * Difficulty to spent and stores the lead or normal cap. The boss
            // slot is added directly, so it costs nothing.
            void Put(SurvivalRandomEnemy rule, SurvivalEnemyCategory cat, int amount, bool lead = false)
            {
                slots.Add(new Slot
                {
                    Rule = rule,
                    Category = cat,
                    Amount = amount,
                    Cap = rule.GetCap(lead),
                });
                spent += amount * rule.Difficulty;
            }
            // Counting only non-boss slots keeps a boss from using one of the maxTypes.
            int TypesUsed() => slots.Count(s => s.Category != SurvivalEnemyCategory.Bosses);

            // Bosses come on top of the difficulty budget
            var bosses = open.Where(x => x.Category == SurvivalEnemyCategory.Bosses).ToList();
            if (bosses.Count > 0)
            {
                // One boss is chosen uniformly, with an amount from Min to Max inclusive. Its Cap
                // is Max, but the growth loop skips bosses anyway.
                var picked = bosses[rnd.Next(bosses.Count)];
                var rule = picked.Rule;
                var category = picked.Category;
                slots.Add(new Slot
                {
                    Rule = rule,
                    Category = category,
                    Amount = rnd.Next(rule.Min, rule.Max + 1),
                    Cap = rule.Max,
                });
            }

            var rost = open.Where(x => x.Category != SurvivalEnemyCategory.Bosses).ToList();

            // A full shield streak drops shielded types when others can fill the wave.
            int shieldCap = config.MaxShieldWavesInRow;
            // Shielded types are removed only if an unshielded one remains, so a roster of only
            // shielded types still fills the wave.
            if (shieldCap > 0 && shieldWavesInRow >= shieldCap && rost.Any(x => !x.Rule.Shielded))
            {
                rost.RemoveAll(x => x.Rule.Shielded);
            }

            // One heavy leads so the rest of the squad supports it
            bool breather = config.BreatherHeavyLead && config.IsBreatherWave(waveNumber);
            // If the breather wave has no heavy, breather is reset to false and any rule that can
            // lead becomes a candidate, but only while LeadShareMax is above 0.
            var heavies = breather ? rost.Where(x => x.Category == SurvivalEnemyCategory.Heavy).ToList() : null;
            if (heavies == null || heavies.Count == 0)
            {
                breather = false;
                heavies = config.LeadShareMax > 0 ? rost.Where(x => x.Rule.CanLead).ToList() : null;
            }
            if (heavies != null && heavies.Count > 0)
            {
                var picked = Pick(heavies, config, rnd);
                var rule = picked.Rule;
                var category = picked.Category;
                // The share is a whole percent from LeadShareMin to LeadShareMax inclusive;
                // rnd.Next throws if LeadShareMin is above LeadShareMax + 1.
                float share = rnd.Next(config.LeadShareMin, config.LeadShareMax + 1) / 100f;
                // A breather heavy uses the normal cap, and other leads use the lead cap. For
                // example, a target of 100, a share of 0.4 and Difficulty 8 give round(5) = 5,
                // which is then clamped between Min and that cap.
                int leadAmount = Mathf.Clamp(Mathf.RoundToInt(target * share / rule.Difficulty), rule.Min, rule.GetCap(!breather));
                Put(rule, category, leadAmount, !breather);
            }

            // The loop stops when maxTypes is reached, the budget is spent, or no candidate is
            // left.
            while (TypesUsed() < maxTypes)
            {
                float left = target - spent;
                if (left <= 0f)
                {
                    break;
                }
                // The first type is always allowed. Later types must not already have a slot, and
                // their Min group must cost less than twice the remaining budget: with 10 left,
                // Min 3 at Difficulty 5 costs 15, which is under 20.
                var types = rost.Where(x =>
                    slots.All(s => s.Rule != x.Rule) &&
                    (TypesUsed() == 0 || x.Rule.Min * x.Rule.Difficulty < left * 2f)).ToList();
                if (types.Count == 0)
                {
                    break;
                }
                var picked = Pick(types, config, rnd);
                var rule = picked.Rule;
                var category = picked.Category;
                // The amount is capped near the remaining budget but kept at least Min. With 20
                // left, Difficulty 4, Min 2 and Max 8, most is 5, so the roll picks 2 to 5.
                int most = Mathf.Clamp(Mathf.RoundToInt(left / rule.Difficulty), rule.Min, rule.Max);
                Put(rule, category, rnd.Next(rule.Min, most + 1));
            }

            while (true)
            {
                float left = target - spent;
                // Each pass adds one enemy to a random non-boss slot that is under its cap and
                // costs less than twice what is left. Difficulty is always positive, so this can
                // go past the target by less than the amount left before the step. Once left
                // reaches 0 no slot qualifies, which ends the loop.
                var grow = slots.Where(s => s.Category != SurvivalEnemyCategory.Bosses && s.Amount < s.Cap && s.Rule.Difficulty < left * 2f).ToList();
                if (grow.Count == 0)
                {
                    break;
                }
                var slot = grow[rnd.Next(grow.Count)];
                slot.Amount++;
                spent += slot.Rule.Difficulty;
            }
            
            // OrderBy is stable: slots are sorted by category enum value, then by rule difficulty.
            foreach (var slot in slots.OrderBy(s => s.Category).ThenBy(s => s.Rule.Difficulty))
            {
                result.Add(new SurvivalSquadEntry
                {
                    Type = slot.Rule.Type,
                    Amount = slot.Amount,
                });
            }
            return result;
        }

        private static float Range(System.Random rnd, float min, float max)
        {
            // Uniform in [min, max), since NextDouble never returns 1.
            return min + (float)rnd.NextDouble() * (max - min);
        }

        /// <summary>Pick a thing to put in the wave, shielded ones weighted by their percent.</summary>
        private static (SurvivalRandomEnemy Rule, SurvivalEnemyCategory Category) Pick(List<(SurvivalRandomEnemy Rule, SurvivalEnemyCategory Category)> list, SurvivalWaveRandomConfig config, System.Random rnd)
        {
            // Unshielded types weigh 1. For example, two plain types and one shielded type at 50
            // percent give a total of 2.5 and a 0.2 chance for the shielded one.
            float shieldWeight = config.ShieldedWeightPercent / 100f;
            float Weight(SurvivalRandomEnemy rule) => rule.Shielded ? shieldWeight : 1f;

            // Everything dropped to zero weight, fall back to a plain pick
            float total = 0f;
            foreach (var item in list)
            {
                total += Weight(item.Rule);
            }
            // The total is 0 or less only when no entry has a positive weight, and then the pick
            // is uniform.
            if (total <= 0f)
            {
                return list[rnd.Next(list.Count)];
            }

            float roll = (float)rnd.NextDouble() * total;
            int last = 0;
            for (int i = 0; i < list.Count; i++)
            {
                float weight = Weight(list[i].Rule);
                // Entries with zero or negative weight are never chosen by the roulette.
                if (weight <= 0f)
                {
                    continue;
                }
                last = i;
                roll -= weight;
                if (roll < 0f)
                {
                    return list[i];
                }
            }
            // If float rounding leaves roll at 0 or above, the last entry with positive weight is
            // returned.
            return list[last];
        }

        // Everything the wave could use, by category, with whatever is missing from the prefab archetypes dropped
        public static Dictionary<SurvivalEnemyCategory, List<SurvivalRandomEnemy>> BuildPools(SurvivalWaveRandomConfig config, PPRHD_GameData gameData)
        {
            // Every category in Order gets a list, even when it is empty or the config or game
            // data is null.
            var pools = Order.ToDictionary(c => c, _ => new List<SurvivalRandomEnemy>());
            if (config == null || gameData == null)
            {
                return pools;
            }

            // Only types whose archetype has a prefab can appear.
            var available = new HashSet<PPRHD_EnemyType>(gameData.EnemyArchetypesList.Where(e => e != null && e.EnemyPrefab != null).Select(e => e.EnemyType));
            var used = new HashSet<PPRHD_EnemyType>();
            // Rules need Enabled, Min of at least 1, Max of at least Min, and a positive
            // Difficulty. Sorting by difficulty and then type value means the cheapest rule for a
            // type is kept and later duplicates are dropped.
            foreach (var rule in config.Enemies.Where(r => r != null && r.Enabled && r.Min >= 1 && r.Max >= r.Min && r.Difficulty > 0 && available.Contains(r.Type)).OrderBy(r => r.Difficulty).ThenBy(r => (int)r.Type))
            {
                if (!used.Add(rule.Type))
                {
                    continue;
                }
                if (pools.TryGetValue(SurvivalEnemyPriority.GetCategory(rule.Type), out var list))
                {
                    list.Add(rule);
                }
            }
            return pools;
        }

        private static List<(SurvivalRandomEnemy Rule, SurvivalEnemyCategory Category)> Open(SurvivalWaveRandomConfig config, int waveNumber, PPRHD_GameData gameData)
        {
            var open = new List<(SurvivalRandomEnemy Rule, SurvivalEnemyCategory Category)>();
            // The boss pool is skipped unless this is a boss wave, and rules whose FromWave is
            // above the wave number are left out. Pools are rebuilt on every call.
            bool isBossWave = config.IsBossWave(waveNumber);
            foreach (var pool in BuildPools(config, gameData))
            {
                if (pool.Key == SurvivalEnemyCategory.Bosses && !isBossWave)
                {
                    continue;
                }
                foreach (var rule in pool.Value)
                {
                    if (waveNumber >= rule.FromWave)
                    {
                        open.Add((rule, pool.Key));
                    }
                }
            }
            return open;
        }
    }
}
