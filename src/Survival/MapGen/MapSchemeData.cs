/*
 * Holds the plain data the map generator reads: piece definitions with their cells, doors and
 * precomputed rotations, per-scheme size ranges, global generation tuning, and an input bundle
 * that gathers pieces, standard widths, schemes and settings. Of these classes, only the two
 * settings classes are marked serializable, so only they can show in the Unity inspector. Several
 * Vector2Int fields are from-to ranges, as their tooltips say, with x as the lower bound and y as
 * the upper.
 */
using UnityEngine;

namespace Survival.MapGen
{
    public sealed class MapPieceDef
    {
        public string Name;
        public MapPieceKind Kind;
        /// <summary>
        /// Roles default to Room and Weight to 10, so pieces left at their defaults all carry the
        /// same weight.
        /// </summary>
        public MapRoomRoles Roles = MapRoomRoles.Room;
        public int Weight = 10;
        public int MaxCount;
        /// <summary>
        /// Cells and Doors start as empty arrays rather than null, so they can be iterated before
        /// anything is assigned.
        /// </summary>
        public Vector3Int[] Cells = System.Array.Empty<Vector3Int>();
        public MapDoorDef[] Doors = System.Array.Empty<MapDoorDef>();
        /// <summary>
        /// Rotations has no initializer and stays null until something fills it.
        /// </summary>
        public MapPieceRotation[] Rotations;
    }

    /// <summary>
    /// A door of a piece: the cell it sits in, a direction as a plain int and a Standard int.
    /// Neither int range is enforced here.
    /// </summary>
    public sealed class MapDoorDef
    {
        public Vector3Int Cell;
        public int Dir;
        public int Standard;
    }

    /// <summary>
    /// One orientation of a piece: cell, door cell and door direction arrays, plus Min and Max
    /// vectors. All fields start unset, with null arrays and zero vectors.
    /// </summary>
    public sealed class MapPieceRotation
    {
        public Vector3Int[] Cells;
        public Vector3Int[] DoorCells;
        public int[] DoorDirs;
        public Vector3Int Min;
        public Vector3Int Max;
    }

    [System.Serializable]
    public class MapSchemeSettings
    {
        public MapSchemeShape Shape;
        public string Name = "Ring";
        /// <summary>
        /// Min and Range attributes clamp values only in the inspector. Code that sets these fields
        /// directly is not checked.
        /// </summary>
        [Min(0)] public int Weight = 10;
        [Tooltip("Комнат в кольце вместе со стартовой, от и до.")]
        public Vector2Int RingRooms = new(5, 7);
        [Tooltip("Комнат во втором кольце восьмёрки вместе с общей.")]
        public Vector2Int SecondRingRooms = new(4, 5);
        [Tooltip("Сколько комнат кольца станут аренами.")]
        public Vector2Int Arenas = new(1, 1);
        [Tooltip("Перемычки между несоседними комнатами кольца, каждая это ещё одна петля.")]
        public Vector2Int Shortcuts = new(0, 1);
        [Tooltip("Тупиковые комнаты сбоку от кольца.")]
        public Vector2Int Spurs = new(0, 2);
    }

    [System.Serializable]
    public class MapGenSettings
    {
        [Tooltip("Сколько этажей может занимать карта.")]
        [Min(1)] public int MaxFloors = 2;
        [Tooltip("Вероятность сначала пробовать комнату проём в проём, иначе через коридор.")]
        [Range(0f, 1f)] public float DirectChance = 0.7f;
        [Tooltip("Вероятность сменить этаж у следующей комнаты схемы.")]
        [Range(0f, 1f)] public float FloorChangeChance = 0.25f;
        [Tooltip("Множитель размера кольца, больше = комнаты дальше друг от друга и коридоры длиннее.")]
        [Min(0.5f)] public float RingSpacing = 0.75f;
        [Tooltip("Максимум клеток коридора между соседями по дереву схемы.")]
        [Min(1)] public int TreeCorridorMaxCells = 8;
        [Tooltip("Максимум клеток коридора, замыкающего петлю. Не влез = попытка собрать карту заново.")]
        [Min(1)] public int LoopCorridorMaxCells = 20;
        [Tooltip("Соединять свободные проёмы, которые случайно встали друг напротив друга.")]
        public bool ConnectTouchingDoors = true;
        [Tooltip("Проводить коридор от тупиковой комнаты к другой комнате, тупик становится петлёй. Не влез коридор = тупик остаётся.")]
        public bool LinkDeadEnds = true;
        [Tooltip("Сколько ещё петель добавить коридорами между комнатами, которые рядом на карте, но далеко по пути, от и до. Не влезли = карта всё равно собирается.")]
        public Vector2Int ExtraLinks = new(2, 4);
        [Tooltip("Минимум комнат в добавочной петле, меньше = мелкие треугольники.")]
        [Min(3)] public int ExtraLinkMinLoop = 4;
        [Tooltip("Максимум клеток коридора у связей тупиков и добавочных петель.")]
        [Min(1)] public int ExtraLinkMaxCells = 16;
        /// <summary>
        /// With the default 6, a link whose corridor reaches 6 cells can get a middle room. Setting
        /// 0 turns splitting off.
        /// </summary>
        [Tooltip("Связь между комнатами с коридором от стольких клеток длины разбивается обычной комнатой посередине, коридоры по бокам короче. Не влезла комната = остаётся длинный коридор. 0 выключено.")]
        [Min(0)] public int SplitCorridorCells = 6;
        [Tooltip("Попыток собрать карту, каждая со своим под-сидом.")]
        [Min(1)] public int MaxAttempts = 30;
        [Tooltip("Сколько мест для комнаты пробовать перед коридором.")]
        [Min(1)] public int RoomSamples = 24;
        /// <summary>
        /// Turn and stair costs are added to a corridor's length as extra cells, so they compete
        /// directly with plain distance.
        /// </summary>
        [Tooltip("Цена поворота коридора в клетках.")]
        [Min(0)] public int TurnCost = 1;
        [Tooltip("Сколько клеток коридор идёт прямо, потом обязан повернуть. 0 без лимита. Лестница длиннее лимита можно сразу после поворота.")]
        [Min(0)] public int MaxStraightCells = 3;
        [Tooltip("Цена лестницы в клетках сверх её длины.")]
        [Min(0)] public int StairCost = 2;
        [Tooltip("Лимит узлов поиска одного коридора.")]
        [Min(100)] public int MaxSearchNodes = 4000;
    }

    /// <summary>
    /// Pieces and Schemes start empty, Settings starts with the defaults above, and StandardWidths
    /// defaults to 1 and 2.
    /// </summary>
    public sealed class MapGenInput
    {
        public System.Collections.Generic.List<MapPieceDef> Pieces = new();
        public int[] StandardWidths = {1, 2};
        public System.Collections.Generic.List<MapSchemeSettings> Schemes = new();
        public MapGenSettings Settings = new();
    }
}
