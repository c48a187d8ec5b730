/*
 * Keeps the map generator's settings in a ScriptableObject asset: the grid, the door standards
 * with their weighted gap prefabs, the piece prefabs and the layout schemes. Geometry is derived
 * from Pitch, cell plus gap, so a room n cells wide spans n × Pitch − Gap, and door positions are
 * pulled back by half a gap. Every index lookup into Standards clamps the index and tolerates a
 * null or empty list. BuildInput turns the asset into a MapGenInput for the generator, and Pick
 * chooses weighted random prefabs for caps, passages and joints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Survival.MapGen
{
    /// <summary>
    /// Вариант куска для проёма и его вес при случайном выборе.
    /// </summary>
    [Serializable]
    public class SurvivalVariant
    {
        /// <summary>
        /// Pick skips variants whose prefab is unassigned or destroyed.
        /// </summary>
        public GameObject Prefab;
        [Tooltip("Чем больше, тем чаще выпадает."), Min(0)]
        public int Weight = 10;
    }

    /// <summary>
    /// Стандарт проёма из <see cref="SurvivalMapGenConfig.Standards"/>: ширина в клетках, размер дырки
    /// и куски, которые ставятся в щель у проёма.
    /// </summary>
    [Serializable]
    public class SurvivalDoorStandard
    {
        public string Name = "Normal";
        [Tooltip("Ширина проёма в клетках."), Min(1)]
        public int Width = 1;

        /// <summary>
        /// The OpeningWidth method clamps this value into the range 0.5 to WallWidth, so a value
        /// larger than the wall is cut down rather than rejected.
        /// </summary>
        [Tooltip("Ширина дырки в стене комнаты в метрах, по центру клеток проёма. "
            + "Не шире стены его клеток: клеток × шаг − щель.")]
        [Min(0.5f)]
        public float OpeningWidth = 8f;

        [Tooltip("Высота дырки в стене комнаты в метрах."), Min(0.5f)]
        public float Height = 8f;

        [Tooltip("В неиспользованный проём внутрь перехода из Passages, одна случайная по весу, "
            + "закрывает всю дырку. Пивот по центру проёма на полу на стене комнаты, смотрит наружу, "
            + "толщина наружу на половину щели.")]
        public List<SurvivalVariant> Caps = new List<SurvivalVariant>();

        [Tooltip("Через щель в соединённый проём, где с одной стороны комната, один случайный по весу. "
            + "Он же стоит вокруг заглушки неиспользованного проёма. "
            + "Пивот по центру проёма на полу на стене комнаты.")]
        public List<SurvivalVariant> Passages = new List<SurvivalVariant>();

        [Tooltip("Через щель между двумя модулями коридора, один случайный по весу. "
            + "Пивот по центру щели на полу.")]
        public List<SurvivalVariant> Joints = new List<SurvivalVariant>();
    }

    /// <summary>
    /// Настройки генератора карты: сетка, стандарты проёмов, куски и схемы.
    /// </summary>
    [CreateAssetMenu(fileName = "SurvivalMapGenConfig", menuName = "DALDELOR/SurvivalMapGenConfig")]
    public class SurvivalMapGenConfig : ScriptableObject
    {
        [Tooltip("Комната в одну клетку в метрах по горизонтали."), Min(0.5f)]
        public float CellSize = 12f;

        [Tooltip("Щель между кусками на карте в метрах, в ней стоят переходы стыки и заглушки. "
            + "Клетки идут шагом клетка + щель, внутри комнаты на несколько клеток щели нет: "
            + "комната в n клеток шириной n × шаг − щель. Кусок в библиотеке сразу такого размера "
            + "и на карту уходит как есть."),
         Min(0)]
        public float Gap = 4f;

        [Tooltip("Высота этажа в метрах."), Min(0.5f)]
        public float FloorHeight = 12f;

        /// <summary>
        /// The distance between neighbouring cell origins, 12 + 4 = 16 m with the defaults.
        /// </summary>
        public float Pitch => CellSize + Gap;

        [Space]
        public List<SurvivalDoorStandard> Standards = new List<SurvivalDoorStandard>
        {
            new SurvivalDoorStandard { Name = "Normal", Width = 1, OpeningWidth = 12f, Height = 8f },
            new SurvivalDoorStandard { Name = "Wide", Width = 2, OpeningWidth = 24f, Height = 8f }
        };

        /// <summary>
        /// Half the gap, 2 m with the defaults; DoorPosition and DoorCell shift by it in opposite
        /// directions.
        /// </summary>
        public float Margin => Gap * 0.5f;

        /// <summary>
        /// Ширина стандарта в клетках, не меньше одной.
        /// </summary>
        public int StandardWidth(int standard)
        {
            // With no standards, every door counts as one cell wide.
            if (Standards == null || Standards.Count == 0)
            {
                return 1;
            }

            // A width of 0 or less in the asset is raised to 1, keeping the wall at least one cell
            // wide.
            return Mathf.Max(1, Standards[ClampStandard(standard)].Width);
        }

        public int ClampStandard(int standard)
        {
            if (Standards == null || Standards.Count == 0)
            {
                return 0;
            }

            // An out-of-range index falls to the nearest standard: with two standards, 5 becomes 1
            // and −1 becomes 0.
            return Mathf.Clamp(standard, 0, Standards.Count - 1);
        }

        public SurvivalDoorStandard GetStandard(int standard)
        {
            // Callers fall back on a null result: OpeningWidth uses the whole wall and
            // OpeningHeight uses 8 m.
            if (Standards == null || Standards.Count <= 0)
            {
                return null;
            }

            return Standards[ClampStandard(standard)];
        }

        /// <summary>Ширина стены куска стандарта в метрах.</summary>
        public float WallWidth(int standard)
        {
            // Inner seams between the cells count as wall; only the two outer half gaps are lost.
            // For Width 2 with the defaults this gives 2 × 16 − 4 = 28 m.
            return StandardWidth(standard) * Pitch - Gap;
        }

        /// <summary>Ширина дырки стандарта в метрах, не шире стены его клеток.</summary>
        public float OpeningWidth(int standard)
        {
            var wall = WallWidth(standard);
            var std = GetStandard(standard);
            // With no standard the opening spans the whole wall; otherwise the configured width is
            // limited to 0.5 up to the wall width.
            return Mathf.Clamp(std?.OpeningWidth ?? wall, 0.5f, wall);
        }

        /// <summary>
        /// Ширина дырки стандарта за вычетом щелей между его клетками, что попадают внутрь дырки.
        /// </summary>
        public float LegacyOpeningWidth(int standard)
        {
            var opening = OpeningWidth(standard);
            var width = StandardWidth(standard);
            var cutouts = 0;
            // Visits the width − 1 inner seams between adjacent cells; for one-cell standards the
            // loop does not run.
            for (var which = 1; width > 1 && which < width; which++)
            {
                // Полоса стены c клетками по обе стороны. Вырез щели лежит у неё посередине.
                var center = which * Pitch - width * Pitch * 0.5f;
                // A seam counts only if it lies strictly inside half the opening; Wide's 24 m
                // opening has half 12 > 0, so it gets one cutout.
                if (Mathf.Abs(center) < opening * 0.5f)
                {
                    cutouts++;
                }
            }

            // Wide example: 24 − 4 × 1 = 20 m. The result never drops below 0.5.
            return Mathf.Max(0.5f, opening - Gap * cutouts);
        }

        /// <summary>Высота дырки стандарта в метрах.</summary>
        public float OpeningHeight(int standard)
        {
            // Falls back to 8 m when there are no standards.
            return GetStandard(standard)?.Height ?? 8f;
        }

        /// <summary>
        /// Позиция проёма, сдвинутая на половину щели против направления проёма.
        /// </summary>
        public Vector3 DoorPosition(Vector3Int cell, int dir, int width)
        {
            // Moves the grid door point by Margin against Dirs[dir], 2 m with the defaults.
            return MapGrid.DoorPosition(cell, dir, width, Pitch, FloorHeight) - (Vector3)MapGrid.Dirs[dir] * Margin;
        }

        /// <summary>Клетка проёма по его положению, обратно к <see cref="DoorPosition"/>.</summary>
        public Vector3Int DoorCell(Vector3 local, int dir, int width)
        {
            // Adds back the Margin that DoorPosition subtracted, then hands the point to MapGrid's
            // reverse lookup.
            return MapGrid.DoorCellFromPosition(local + (Vector3)MapGrid.Dirs[dir] * Margin, dir, width, Pitch, FloorHeight);
        }

        /// <summary>
        /// Случайный префаб по весам; если все веса нулевые, выбор равномерный.
        /// Null, если вариантов с префабом нет.
        /// </summary>
        public static GameObject Pick(List<SurvivalVariant> variants, MapRng rng)
        {
            // A null list yields null, the same as a list with no usable prefab.
            if (variants == null)
            {
                return null;
            }

            var total = 0;
            var count = 0;
            foreach (var variant in variants)
            {
                // Unity's object null check also skips prefabs that are destroyed or unassigned.
                if (variant == null || !variant.Prefab)
                {
                    continue;
                }

                // Negative weights count as zero.
                total += Mathf.Max(0, variant.Weight);
                count++;
            }

            if (count == 0)
            {
                return null;
            }

            // When all usable weights are zero, each usable variant is given weight 1 instead.
            var uniform = total <= 0;
            var roll = rng.Range(0, uniform ? count : total);
            // Walks the same filtered order as the counting pass. Example: weights 10, 0, 30 give
            // total 40, and a roll of 10 becomes 0 after the first and −30 after the third, which
            // is returned; in weighted mode a zero-weight variant can never take the roll below
            // zero.
            foreach (var variant in variants)
            {
                if (variant == null || !variant.Prefab)
                {
                    continue;
                }

                roll -= uniform ? 1 : Mathf.Max(0, variant.Weight);
                if (roll < 0)
                {
                    return variant.Prefab;
                }
            }

            return null;
        }

        [Space]
        [Tooltip("Префабы кусков, комнаты и модули коридоров.")]
        public List<SurvivalPiece> Pieces = new List<SurvivalPiece>();

        [Space]
        public List<MapSchemeSettings> Schemes = new List<MapSchemeSettings>
        {
            new MapSchemeSettings { Name = "Ring", Shape = MapSchemeShape.Ring, Weight = 10 },
            new MapSchemeSettings
            {
                Name = "Eight",
                Shape = MapSchemeShape.FigureEight,
                Weight = 5,
                RingRooms = new Vector2Int(4, 5),
                SecondRingRooms = new Vector2Int(4, 5)
            }
        };

        [Space]
        public MapGenSettings Generator = new MapGenSettings();

        /// <summary>
        /// Входные данные генератора; pieces заполняется кусками в том же порядке, что и их описания во входе.
        /// </summary>
        public MapGenInput BuildInput(List<SurvivalPiece> pieces)
        {
            // Clearing first keeps the indices of pieces aligned one to one with input.Pieces.
            pieces.Clear();

            var input = new MapGenInput
            {
                Settings = Generator ?? new MapGenSettings(),
                Schemes = Schemes ?? new List<MapSchemeSettings>()
            };
            // Even with no standards the array has one entry of width 1, so index 0, where
            // ClampStandard sends every door, exists.
            var count = Standards != null && Standards.Count > 0 ? Standards.Count : 1;
            input.StandardWidths = new int[count];
            for (var standard = 0; standard < count; standard++)
            {
                input.StandardWidths[standard] = StandardWidth(standard);
            }

            foreach (var piece in Pieces)
            {
                // Skips destroyed or unassigned entries, and pieces whose Kind is neither Room nor
                // Corridor, so they reach neither list.
                if (!piece || !piece.IsMapPiece)
                {
                    continue;
                }

                pieces.Add(piece);
                // ToDef uses this config to turn door transforms into cells and to clamp door
                // standards.
                input.Pieces.Add(piece.ToDef(this));
            }

            return input;
        }

        public Vector3 ToWorld(Vector3Int cell)
        {
            return MapGrid.ToWorld(cell, Pitch, FloorHeight);
        }
    }
}
