/*
 * Integer grid math for placing map pieces: four directions indexed 0..3 clockwise from +Z,
 * quarter-turn rotations of cells, and conversions between cells, doorway keys and local
 * positions. DoorKey names a doorway in a doubled lattice, so both pieces that share a wall
 * produce the same key. CellOf and DoorCellFromPosition invert KeyOf and DoorPosition for a given
 * direction and width. MapRng is a seeded splitmix64 stream. Range, Value and Chance all draw from
 * NextU64, so the same seed and the same call order give the same results.
 */
using UnityEngine;

namespace Survival.MapGen
{
    /// Прямоугольная сетка: ячейка, клетка = pitch x pitch, стена между клетками.
    public static class MapGrid
    {
        /// 0 = +Z (север)
        public static readonly Vector3Int[] Dirs =
        {
            new(0, 0, 1),
            new(1, 0, 0),
            new(0, 0, -1),
            new(-1, 0, 0)
        };

        /// <summary>
        /// Directions are indices into Dirs, so adding and masking with 3 wraps around. Right turns
        /// clockwise seen from above; for example, Right(3) = (3+1)&amp;3 = 0, which is west to
        /// north.
        /// </summary>
        public static int Opposite(int dir) => (dir + 2) & 3;
        public static int Right(int dir) => (dir + 1) & 3;
        public static int Rotate(int dir, int rotation) => (dir + rotation) & 3;

        /// Клетка при повороте «вправо».
        public static Vector3Int RotateCell(Vector3Int cell, int rotation)
        {
            // A cell is the unit square at its corner (x, z). A quarter-turn about the origin,
            // matching RotationOf, moves that minimum corner, hence the -1 terms. Example: cell
            // (0,0) under rotation 1 covers x 0..1 and z -1..0, so it becomes (0,-1).
            switch (rotation & 3)
            {
                case 1: return new Vector3Int(cell.z, cell.y, -cell.x - 1);
                case 2: return new Vector3Int(-cell.x - 1, cell.y, -cell.z - 1);
                case 3: return new Vector3Int(-cell.z - 1, cell.y, cell.x);
                default: return cell;
            }
        }

        /// Независима от ячейки — один дверной проём у двух фигур.
        public static DoorKey KeyOf(Vector3Int cell, int dir, int width)
        {
            // In doubled coordinates 2c+1 is the cell centre, forward adds one to reach the wall,
            // and right*(width-1) moves to the middle of an opening width cells wide. Example:
            // cell (0,0,0) facing north with width 1 gives (1,0,2). Cell (0,0,1) facing south
            // gives the same key, and dir&1 is 0 for both.
            var forward = Dirs[dir];
            var right = Dirs[Right(dir)];
            return new DoorKey(
                2 * cell.x + 1 + forward.x + right.x * (width - 1),
                cell.y,
                2 * cell.z + 1 + forward.z + right.z * (width - 1),
                dir & 1);
        }

        /// <summary>
        /// Inverse of KeyOf for the same dir and width; for keys built that way the numerator is
        /// even, so the division is exact.
        /// </summary>
        public static Vector3Int CellOf(DoorKey key, int dir, int width)
        {
            var forward = Dirs[dir];
            var right = Dirs[Right(dir)];
            return new Vector3Int(
                (key.X - 1 - forward.x - right.x * (width - 1)) / 2,
                key.Y,
                (key.Z - 1 - forward.z - right.z * (width - 1)) / 2);
        }

        /// Клетка перед проёмом, сдвинутая на step клеток вправо.
        public static Vector3Int FrontCell(Vector3Int cell, int dir, int step)
        {
            // One step along dir crosses the wall, and step walks along the opening to the right.
            return cell + Dirs[dir] + Dirs[Right(dir)] * step;
        }

        /// Центр проёма в локальных координатах пазла (без поворота).
        public static Vector3 DoorPosition(Vector3Int cell, int dir, int width, float cellSize, float floorHeight)
        {
            var forward = Dirs[dir];
            var right = Dirs[Right(dir)];
            // In cell units: the cell centre, half a cell forward to the wall, then half of
            // width-1 cells to the right. Example: cell (0,0,0) facing north with width 2 gives x
            // 1, z 1, the shared corner of the two cells on that wall, then scaled by cellSize.
            // The height is cell.y floors and is not raised to mid-door.
            var x = cell.x + 0.5f + 0.5f * forward.x + right.x * (width - 1) * 0.5f;
            var z = cell.z + 0.5f + 0.5f * forward.z + right.z * (width - 1) * 0.5f;
            return new Vector3(x * cellSize, cell.y * floorHeight, z * cellSize);
        }

        /// Клетка ряда проёмов, чей центр ближе всего к точке.
        public static Vector3Int DoorCellFromPosition(Vector3 local, int dir, int width, float cellSize, float floorHeight)
        {
            var forward = Dirs[dir];
            var right = Dirs[Right(dir)];
            var x = local.x / cellSize - 0.5f - 0.5f * forward.x - right.x * (width - 1) * 0.5f;
            var z = local.z / cellSize - 0.5f - 0.5f * forward.z - right.z * (width - 1) * 0.5f;
            return new Vector3Int(Mathf.RoundToInt(x), Mathf.RoundToInt(local.y / floorHeight), Mathf.RoundToInt(z));
        }

        /// Ближайшее из четырёх направлений по горизонтальной проекции (Forward может быть наклонённым).
        public static int DirFromForward(Vector3 forward)
        {
            // Equal horizontal components fall through to the Z axis, and a vertical or zero
            // vector yields 0.
            if (Mathf.Abs(forward.x) > Mathf.Abs(forward.z))
                return forward.x > 0f ? 1 : 3;
            return forward.z >= 0f ? 0 : 2;
        }

        public static Quaternion RotationOf(int rotation)
        {
            return Quaternion.Euler(0f, 90f * (rotation & 3), 0f);
        }

        public static Vector3 ToWorld(Vector3Int cell, float cellSize, float floorHeight)
        {
            return new Vector3(cell.x * cellSize, cell.y * floorHeight, cell.z * cellSize);
        }
    }

    /// Ключ проёма в глобальной решётке: удвоенная координата ячейки + сторона.
    public readonly struct DoorKey : System.IEquatable<DoorKey>
    {
        public readonly int X, Y, Z, Axis;

        public DoorKey(int x, int y, int z, int axis)
        {
            X = x;
            Y = y;
            Z = z;
            Axis = axis;
        }

        public bool Equals(DoorKey other) =>
            X == other.X && Y == other.Y && Z == other.Z && Axis == other.Axis;

        public override bool Equals(object obj) => obj is DoorKey other && Equals(other);
        /// <summary>
        /// Doubling leaves the low bit to Axis, so keys at one lattice point on different axes
        /// differ there.
        /// </summary>
        public override int GetHashCode() => ((X * 73856093) ^ (Y * 19349663) ^ (Z * 83492791)) * 2 + Axis;
        public override string ToString() => $"({X} {Y} {Z} a{Axis})";
    }

    /// Детерминированный генератор (splitmix64); на все потоки — свои экземпляры.
    public sealed class MapRng
    {
        private ulong _state;

        public MapRng(ulong seed)
        {
            _state = seed;
        }

        public ulong NextU64()
        {
            _state += 0x9E3779B97F4A7C15ul;
            var z = _state;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ul;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBul;
            return z ^ (z >> 31);
        }

        /// [min, max), всегда не меньше min.
        public int Range(int min, int max)
        {
            if (max <= min) return min;
            // An empty or reversed range returns min without drawing, so it does not advance the
            // stream.
            return min + (int)(NextU64() % (ulong)(max - min));
        }

        public int Inclusive(Vector2Int range)
        {
            // The order of the two ends does not matter, and the upper end is made inclusive, so
            // (3,1) draws 1..3.
            return Range(Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y) + 1);
        }

        public float Value()
        {
            // The top 24 bits over 2^24 give [0,1) in steps a float holds exactly, so Chance(0) is
            // always false and Chance(1) always true.
            return (float)(NextU64() >> 40) * (1f / (1 << 24));
        }

        public bool Chance(float probability)
        {
            return Value() < probability;
        }
    }
}
