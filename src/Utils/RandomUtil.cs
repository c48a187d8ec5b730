using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Random picks over UnityEngine.Random, so a seeded Random.InitState repeats them.
    /// </summary>
    public static class RandomUtil
    {
        /// <summary>
        /// Chance in percent: 0 never passes, 100 always does.
        /// </summary>
        public static bool GetChance(float percent)
        {
            return Random.value * 100f < percent;
        }

        public static bool NextBool()
        {
            return Random.value < 0.5f;
        }

        public static T NextItem<T>(params T[] items)
        {
            return items[Random.Range(0, items.Length)];
        }

        public static T NextItem<T>(this List<T> items)
        {
            return items[Random.Range(0, items.Count)];
        }

        public static T Next<T>(params T[] items)
        {
            return NextItem(items);
        }

        /// <summary>
        /// A random unit direction in any direction.
        /// </summary>
        public static Vector3 NextDirectionV3()
        {
            return Random.onUnitSphere;
        }

        /// <summary>
        /// A value between x and y of the range, both included.
        /// </summary>
        public static float Range(Vector2 minMax)
        {
            return Random.Range(minMax.x, minMax.y);
        }

        /// <summary>
        /// One of the eight colors whose channels are each 0 or 1.
        /// </summary>
        public static Color GetRandomColor8()
        {
            int bits = Random.Range(0, 8);
            return new Color(bits & 1, (bits >> 1) & 1, (bits >> 2) & 1, 1f);
        }

        /// <summary>
        /// A horizontal unit direction turned from forward by a random angle between the two, in degrees.
        /// </summary>
        public static Vector3 GetRandomDirectionRelativeTo(float minAngle, float maxAngle)
        {
            return Quaternion.Euler(0f, Random.Range(minAngle, maxAngle), 0f) * Vector3.forward;
        }
    }
}
