/*
 * Defines one enemy wave as an editor asset. TotalEnemies sums the entries' amounts to give the
 * wave size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Survival
{
    [CreateAssetMenu(fileName = "SurvivalWave", menuName = "DALDELOR/Survival/SurvivalWave")]
    public class SurvivalWave : ScriptableObject
    {
        // Сумма Amount записей — размер волны.
        public int TotalEnemies
        {
            get
            {
                int total = 0;
                foreach (var entry in Enemies)
                {
                    // Null entries are skipped and negative amounts count as zero, so entries 3,
                    // -2 and null total 3.
                    if (entry != null) total += Mathf.Max(0, entry.Amount);
                }
                return total;
            }
        }

        // Состав волны.
        public List<SurvivalSquadEntry> Enemies = new List<SurvivalSquadEntry>();
    }
}
