/*
 * Picks random elements from sequences, either uniformly or in proportion to each element's
 * RandomWeight from IRandomizedByWeight. The weighted path goes through GetRandomItemIndex. It
 * draws a point along the summed weights and walks the elements until the running total reaches
 * that point, with -1 meaning no pick. The Peek methods remove the chosen element from the list;
 * the Get and RandomItem methods leave their source untouched. RandomizedByWeight pairs any value
 * with a weight, and RandomizedItem holds a sampling routine that logs how often each index is
 * drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace Extensions
{
    public struct RandomizedByWeight<T> : IRandomizedByWeight
    {
        public RandomizedByWeight(T data, float randomWeight)
        {
            Data = data;
            RandomWeight = randomWeight;
        }   
        public T Data { get; }
        public float RandomWeight { get; }
    }
    
    internal class RandomizedItem : IRandomizedByWeight
    {
        private int Index { get; }
        public float RandomWeight { get; }

        private RandomizedItem(int index, float randomWeight)
        {
            this.Index = index;
            this.RandomWeight = randomWeight;
        }
        
        public override string ToString() => $"{Index}({RandomWeight})";
        
        /// <summary>
        /// Draws 100 times from each sample set and logs counts per index; for weights 1 and 0, all
        /// 100 draws go to index 1.
        /// </summary>
        private static void RandomTest()
        {
            foreach (var items in new[]
                     {
                         new[] {new RandomizedItem(1, 1), new RandomizedItem(2, 1)},
                         new[] {new RandomizedItem(1, 1), new RandomizedItem(2, 0)},
                         new[] {new RandomizedItem(1, 0.2f), new RandomizedItem(2, 0.1f)},
                         new[] {new RandomizedItem(1, 1), new RandomizedItem(2, 0), new RandomizedItem(3, 1)},
                         new[]
                         {
                             new RandomizedItem(1, 1), new RandomizedItem(2, 0), new RandomizedItem(3, 1),
                             new RandomizedItem(4, 0.1f)
                         }
                     })
            {
                var sb = new System.Text.StringBuilder();
                var dict = new Dictionary<int, int>();
                foreach (var i in items)
                    sb.Append($"{i} ");
                foreach (var _ in Enumerable.Repeat(0, 100))
                {
                    var item = items.RandomItem();
                    if (dict.TryGetValue((item.Index), out var value))
                    {
                        dict[item.Index] = value + 1;
                            continue;
                    }
                    dict[item.Index] = 1;
                }

                sb.Append(". Counts: ");
                foreach (var pair in dict.OrderBy(pair => pair.Key))
                {
                    sb.Append($"({pair.Key}: {pair.Value}) ");
                }

                UnityEngine.Debug.Log(sb);
            }
        }
    }
    
    public static class RandomExtensions
    {
        public static T PeekRandomItem<T>(this List<T> items) where T : IRandomizedByWeight
        {
            var index = GetRandomItemIndex(items);
            if (index < 0) 
                return default;
            var item = items[index];
            items.RemoveAt(index);
            return item;
        }

        public static T RandomItem<T>(this IEnumerable<T> items) where T : IRandomizedByWeight
        {
            var enumerable = items as T[] ?? items.ToArray();
            
            // Zero or one element needs no draw; an empty sequence gives default.
            if (enumerable.Length <= 1)
                return enumerable.FirstOrDefault();

            var index = GetRandomItemIndex(enumerable);
            // When no index is found, for example when every weight is zero, the first element is
            // returned rather than default.
            return index >= 0 ? enumerable[index] : enumerable.FirstOrDefault();
        }

        private static int GetRandomItemIndex<T>(this IEnumerable<T> items) where T : IRandomizedByWeight
        {
            var enumerable = items as T[] ?? items.ToArray();
            
            if (enumerable.Length == 0)
                return -1;

            if (enumerable.Length == 1)
                return 0;

            var weightSum = enumerable.Sum(i => i.RandomWeight);
            // The float overload of Random.Range can return either end, so target lies in [0,
            // weightSum].
            var target = Random.Range(0, weightSum);

            var current = 0f;
            var counter = 0;
            foreach (var item in enumerable)
            {
                var weight = item.RandomWeight;
                if (weight < 0) 
                    weight = 0;
                
                // Picks the first element whose cumulative weight reaches target: with weights 1,
                // 0, 1 and target 1.5, element 0 fails (1.5 > 1), element 1 is skipped for weight
                // 0, and element 2 matches since 1.5 - 1 <= 1, giving index 2.
                if (weight > 0 && target - current <= weight)
                    return counter;
                
                current += weight;
                counter++;
            }

            // Reached when no positive weight covers target, as when all weights are zero.
            return -1;
        }

        public static T GetRandomItem<T>(this IList<T> items)
        {
            if (items == null)
                return default;
            var count = items.Count;
            if (count == 0) 
                return default;
            // The int overload of Random.Range excludes its upper bound, so each index from 0 to
            // count - 1 can be drawn.
            return count == 1 
                ? items[0] 
                : items[Random.Range(0, count)];
        }
        
        public static T PeekRandomItem<T>(this IList<T> items)
        {
            if (items == null)
                return default;
            
            var count = items.Count;
            if (count == 0)
                return default;
            
            if (count == 1)
            {
                var firstItem = items[0];
                items.RemoveAt(0);
                return firstItem;
            }
            
            int index;
            // Interface covariance applies only to reference element types, so a list of a struct
            // such as RandomizedByWeight<T> takes the uniform branch.
            if (items is IEnumerable<IRandomizedByWeight> enumerable)
                index = GetRandomItemIndex(enumerable);
            else
                index = Random.Range(0, count);
            
            if (index < 0)
                return default;
            
            var item = items[index];
            items.RemoveAt(index);
            return item;
        }
        
        public static T GetRandomItem<T>(this T[] items)
        {
            if (items == null || items.Length == 0)
                return default;
            var count = items.Length;
            if (count == 0) 
                return default;
            return count == 1 
                ? items[0] 
                : items[Random.Range(0, count)];
        }
    }
}
