/*
 * Describes a map piece prefab, a room or a corridor module, for the generator. It holds the
 * piece's occupied cells as a union of boxes, its doors as child SurvivalPieceDoor components, its
 * weight and a per-map limit. ToDef flattens this into a MapPieceDef, turning each door's local
 * position and facing into a cell and a direction. Geometry depends on MapSized: converted pieces
 * use the config's Pitch with the half-gap door shift, and unconverted ones use plain CellSize.
 * Kinds other than Room and Corridor are gap pieces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Survival.MapGen
{
    /// <summary>Коробка занятых клеток, размер в клетках.</summary>
    [Serializable]
    public struct CellBox
    {
        public Vector3Int Min;

        [Tooltip("Размер в клетках, x и z шаг сетки, y этажи.")]
        public Vector3Int Size;

        public CellBox(Vector3Int min, Vector3Int size)
        {
            Min = min;
            Size = size;
        }
    }

    /// <summary>
    /// Кусок карты: комната или модуль коридора, занимающий клетки Footprint, с проёмами
    /// <see cref="SurvivalPieceDoor"/>.
    /// </summary>
    [DisallowMultipleComponent]
    public class SurvivalPiece : MonoBehaviour
    {
        public MapPieceKind Kind;

        [Tooltip("Какие узлы схемы может занимать комната.")]
        public MapRoomRoles Roles = MapRoomRoles.Room;

        [Tooltip("Чем больше, тем чаще выпадает."), Min(0)]
        public int Weight = 10;

        /// <summary>
        /// ToDef passes this unchanged as MaxCount.
        /// </summary>
        [Tooltip("Не больше стольких на карту, 0 без лимита."), Min(0)]
        public int MaxPerMap;

        [Tooltip("Геометрия для навмеша в координатах куска, пишется при экспорте.")]
        public Mesh NavSource;

        [Tooltip("Footprint сам ложится на стены пол и потолок куска при каждой правке. "
            + "Выключи, чтобы задать клетки руками.")]
        public bool AutoFootprint = true;

        [Tooltip("Занятые клетки как сумма коробок.")]
        public List<CellBox> Footprint = new List<CellBox>
        {
            new CellBox(Vector3Int.zero, new Vector3Int(3, 1, 3))
        };

        /// <summary>
        /// Decides whether CellStep, DoorPosition and GetDoorCell use Pitch with Margin or plain
        /// CellSize. FormerlySerializedAs loads values serialized under the name Stretched.
        /// </summary>
        [FormerlySerializedAs("Stretched")]
        [HideInInspector]
        public bool MapSized;

        public bool IsMapPiece
        {
            get
            {
                switch (Kind)
                {
                    case MapPieceKind.Room:
                    case MapPieceKind.Corridor:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public bool IsGapPiece => !IsMapPiece;

        /// <summary>
        /// Кусок карты, ещё не подогнанный под шаг сетки с щелью.
        /// </summary>
        public bool NeedsConvert => IsMapPiece && !MapSized;

        /// <summary>Шаг клеток куска: с щелью у подогнанного, без неё у неподогнанного.</summary>
        public float CellStep(SurvivalMapGenConfig config)
        {
            // With the defaults this is 16 m for a converted piece and 12 m for an unconverted
            // one.
            return MapSized ? config.Pitch : config.CellSize;
        }

        /// <summary>
        /// Позиция проёма: у подогнанного куска по шагу с щелью, у неподогнанного по размеру клетки.
        /// </summary>
        public Vector3 DoorPosition(Vector3Int cell, int dir, int width, SurvivalMapGenConfig config)
        {
            return MapSized
                ? config.DoorPosition(cell, dir, width)
                : MapGrid.DoorPosition(cell, dir, width, config.CellSize, config.FloorHeight);
        }

        public SurvivalPieceDoor[] GetDoors()
        {
            // Passing true includes inactive children, so doors on disabled objects still count;
            // the returned order fixes the door order in ToDef.
            return GetComponentsInChildren<SurvivalPieceDoor>(true);
        }

        /// <summary>Занятые клетки объединение коробок без дублей.</summary>
        public List<Vector3Int> GetCells()
        {
            var list = new List<Vector3Int>();
            // seen drops cells shared by overlapping boxes, while list keeps the order in which
            // cells first appear. Boxes of size 2×1×1 at x 0 and at x 1 give three cells, not
            // four.
            var seen = new HashSet<Vector3Int>();
            foreach (var box in Footprint)
            {
                // A box with a zero or negative size on any axis adds no cells.
                for (var y = 0; y < box.Size.y; y++)
                {
                    for (var x = 0; x < box.Size.x; x++)
                    {
                        for (var z = 0; z < box.Size.z; z++)
                        {
                            var cell = box.Min + new Vector3Int(x, y, z);
                            if (seen.Add(cell))
                            {
                                list.Add(cell);
                            }
                        }
                    }
                }
            }

            return list;
        }

        public MapPieceDef ToDef(SurvivalMapGenConfig config)
        {
            var doors = GetDoors();
            var doorDefs = new MapDoorDef[doors.Length];

            for (var door = 0; door < doors.Length; door++)
            {
                // doorDefs follows the order that GetDoors returns.
                GetDoorCell(doors[door], config, out var cell, out var dir);
                doorDefs[door] = new MapDoorDef
                {
                    Cell = cell,
                    Dir = dir,
                    Standard = config.ClampStandard(doors[door].Standard)
                };
            }

            return new MapPieceDef
            {
                Name = name,
                Kind = Kind,
                Roles = Kind == MapPieceKind.Room ? Roles : MapRoomRoles.None,
                Weight = Weight,
                MaxCount = MaxPerMap,
                Cells = GetCells().ToArray(),
                Doors = doorDefs
            };
        }

        /// <summary>Проём в клетку и внешнее направление по его положению и повороту.</summary>
        public void GetDoorCell(SurvivalPieceDoor door, SurvivalMapGenConfig config,
            out Vector3Int cell, out int dir)
        {
            // Both position and facing are read in the piece's own space, so the result does not
            // depend on where the instance sits or how it is turned.
            var local = transform.InverseTransformPoint(door.transform.position);
            dir = MapGrid.DirFromForward(transform.InverseTransformDirection(door.transform.forward));
            // The cell lookup needs the door's width in cells from its standard.
            var width = config.StandardWidth(door.Standard);
            cell = MapSized
                ? config.DoorCell(local, dir, width)
                : MapGrid.DoorCellFromPosition(local, dir, width, config.CellSize, config.FloorHeight);
        }
    }
}
