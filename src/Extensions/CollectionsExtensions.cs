/*
 * Chainable helpers for lists, collections and object[] argument arrays. Several helpers return
 * the item they act on so calls can be chained. The Peek methods remove the element they return,
 * and the Try variants use them to consume a list from either end. The argument helpers pick
 * values out of an object[] by position or by type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Extensions
{
    public static class CollectionsExtensions
    {
        /// <summary>
        /// Only the upper bound is checked, so index must be non-negative; a null element or one of
        /// another type gives false and default.
        /// </summary>
        public static bool Is<T>(this object[] args, int index, out T value)
        {
            if (index < args.Length && args[index] is T result)
            {
                value = result;
                return true;
            }
            
            value = default;
            return false;
        }
        
        /// <summary>
        /// Relies on the list's own Contains, so duplicates are judged by the element type's
        /// equality in a linear scan.
        /// </summary>
        public static void AddIfNotContains<T>(this IList<T> list, T item)
        {
            if (!list.Contains(item))
                list.Add(item);
        }
        
        /// <summary>
        /// Removes only the first matching element; later duplicates stay.
        /// </summary>
        public static void RemoveIfContains<T>(this IList<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        public static void AddTo<T>(this IEnumerable<T> items, ICollection<T> destination)
        {
            foreach (var item in items)
            {
                destination.Add(item);
            }
        }
        
        public static T AddTo<T>(this T item, ICollection<T> destination)
        {
            destination.Add(item);
            return item;
        }

        public static T RemoveFrom<T>(this T item, ICollection<T> destination)
        {
            destination.Remove(item);
            return item;
        }


        /// <summary>
        /// Removes and returns the last element; an empty list gives default and is left unchanged.
        /// </summary>
        public static T PeekLast<T>(this IList<T> destination)
        {
            if (destination.Count == 0)
                return default;
    
            var lastIndex = destination.Count - 1;
            var result = destination[lastIndex];
    
            destination.RemoveAt(lastIndex);
    
            return result;
        }
        
        public static T PeekFirst<T>(this IList<T> destination)
        {
            if (destination.Count == 0)
                return default;
    
            var result = destination[0];
            // In a List, removing index 0 shifts every remaining element down one place.
            destination.RemoveAt(0);
    
            return result;
        }
        
        public static bool TryPeekLast<T>(this IList<T> destination, out T last)
        {
            last = destination.PeekLast();
            // False when the removed element is null, which for reference types also covers an
            // empty list.
            return last != null;
        }
        
        public static bool TryPeekFirst<T>(this IList<T> destination, out T first)
        {
            first = destination.PeekFirst();
            return first != null;
        }
        
        public static T AddAndGet<T>(this IList<T> list, T item)
        {
            list.Add(item);
            return item;
        }

        public static T GetArgument<T>(this object[] args)
        {
            // Returns the first element whose runtime type is T, so with two strings in args only
            // the first is found.
            return (T)args.FirstOrDefault(arg => arg is T);
        }
        
        public static bool TryGetArgument<T>(this object[] args, out T argument)
        {
            argument = args.GetArgument<T>();
            return argument != null;
        }
    }
}
