using System.Collections.Generic;
using System.Linq;

namespace Progress
{
    public partial class LevelStats
    {
        /// <summary>
        /// How many of the given lore ids belong to this level.
        /// </summary>
        public int CountLoreOnLevel(IEnumerable<string> lore)
        {
            return lore.Count(_loreOnLevel.Contains);
        }
    }
}
