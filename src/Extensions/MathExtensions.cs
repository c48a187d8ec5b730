/*
 * Numeric and vector helpers: absolute value, tolerance comparison, single-component replacement
 * on vectors and colors, decimal rounding, and conversion between float vectors and scaled integer
 * vectors. ToIntVector multiplies by 10^decimalPlaces and rounds, and ToFloatVector divides by the
 * same factor, so the pair stores positions as fixed-point integers. ToRoundedPosition and
 * FromRoundedPosition fix that precision at two decimal places.
 */
using System;
using UnityEngine;

namespace Extensions
{
    public static class MathExtensions
    {
        /// <summary>
        /// Calculates the absolute value of a float.
        /// </summary>
        /// <param name="value">The float value to calculate the absolute value for.</param>
        /// <returns>The absolute value of the input float.</returns>
        public static float Abs(this float value) => value < 0 ? -value : value;
        
        /// <summary>
        /// Calculates the absolute value of a double.
        /// </summary>
        /// <param name="value">The double value to calculate the absolute value for.</param>
        /// <returns>The absolute value of the input double.</returns>
        public static double Abs(this double value) => value < 0 ? -value : value;
        
        /// <summary>
        /// The comparison is strict, so a difference exactly equal to precision counts as unequal;
        /// for floats of magnitude 1 or more, the 1e-7 default is below float spacing and amounts
        /// to exact equality.
        /// </summary>
        public static bool EqualsTo(this float valueA, float valueB, float precision = 0.0000001f) => Abs(valueA - valueB) < precision;
        public static bool EqualsTo(this double valueA, double valueB, double precision = 0.0000001f) => Abs(valueA - valueB) < precision;

        public static int RoundToInt(this float value) => Mathf.RoundToInt(value);
        
        /// <summary>
        /// Vectors are structs passed by value, so the caller's vector is unchanged and the
        /// modified copy is returned.
        /// </summary>
        public static Vector2 WithX(this Vector2 source, float value)
        {
            source.x = value;
            return source;
        }
        
        public static Vector2 WithY(this Vector2 source, float value)
        {
            source.y = value;
            return source;
        }
        
        public static Vector3 WithX(this Vector3 source, float value)
        {
            source.x = value;
            return source;
        }
        
        public static Vector3 WithY(this Vector3 source, float value)
        {
            source.y = value;
            return source;
        }

        public static Vector3 WithZ(this Vector3 source, float value)
        {
            source.z = value;
            return source;
        }

        public static Color WithAlpha(this Color source, float value)
        {
            return new Color(source.r, source.g, source.b, value);
        }
        
        public static Vector3 Round(this Vector3 vector, int decimalPlaces) 
        {
            // Going through decimal rounds in base ten with halves away from zero: 2.5 at 0 places
            // gives 3 and -1.25 at 1 place gives -1.3; NaN, infinity or values outside decimal's
            // range throw OverflowException.
            var x = (float)Math.Round((decimal)vector.x, decimalPlaces, MidpointRounding.AwayFromZero);
            var y = (float)Math.Round((decimal)vector.y, decimalPlaces, MidpointRounding.AwayFromZero);
            var z = (float)Math.Round((decimal)vector.z, decimalPlaces, MidpointRounding.AwayFromZero);
            return new Vector3(x, y, z);
        }
        
        public static Vector3Int ToIntVector(this Vector3 source, int decimalPlaces = 0)
        {
            // Mathf.RoundToInt rounds halves to the nearest even integer: with 1 place, (1.234,
            // 0.25, -2.5) becomes (12, 2, -25).
            var mul = Mathf.Pow(10, decimalPlaces);
            return new Vector3Int(Mathf.RoundToInt(source.x*mul), Mathf.RoundToInt(source.y*mul), Mathf.RoundToInt(source.z*mul));
        }

        public static Vector2 ToFloatVector(this Vector2Int source, int decimalPlaces = 0)
        {
            var mul = Mathf.Pow(10, decimalPlaces);
            // Builds a Vector3 with z 0, divides it, and the implicit conversion to Vector2 drops
            // z.
            return new Vector3(source.x, source.y) / mul;
        }
        
        public static Vector2Int ToIntVector(this Vector2 source, int decimalPlaces = 0)
        {
            var mul = Mathf.Pow(10, decimalPlaces);
            return new Vector2Int(Mathf.RoundToInt(source.x*mul), Mathf.RoundToInt(source.y*mul));
        }
        
        public static Vector3 ToFloatVector(this Vector3Int source, int decimalPlaces = 0)
        {
            var mul = Mathf.Pow(10, decimalPlaces);
            return new Vector3(source.x, source.y, source.z) / mul;
        }
        
        /// <summary>
        /// With two places, (1.2345, 0, 0) is stored as (123, 0, 0) and read back as (1.23, 0, 0).
        /// </summary>
        public static Vector3Int ToRoundedPosition(this Vector3 source) => source.ToIntVector(2);
        
        public static Vector3 FromRoundedPosition(this Vector3Int source) => source.ToFloatVector(2);
    }
}
