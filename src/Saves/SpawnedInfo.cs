/*
 * Serializable record that pairs an integer id with a guid string.
 */
using System;

namespace Saves
{
    [Serializable]
    public class SpawnedInfo
    {
        public int Id;
        public string Guid;
    }
}
