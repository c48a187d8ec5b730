// The procedural survival map (MapGen/MapGenerator).
using System.Collections.Generic;
using System.Linq;
using Survival.MapGen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MapGenTests : GameTest
    {
        // A square room of size x size cells with one door in the middle of each side.
        private static MapPieceDef Room(string name, int size, MapRoomRoles roles)
        {
            // For size 3, mid is 1, so the doors sit at (1,0,2) facing 0, (2,0,1) facing 1,
            // (1,0,0) facing 2 and (0,0,1) facing 3; for size 1 all four doors share cell (0,0,0).
            int mid = size / 2;
            return new MapPieceDef
            {
                Name = name,
                Kind = MapPieceKind.Room,
                Roles = roles,
                Cells = (from x in Enumerable.Range(0, size) from z in Enumerable.Range(0, size) select new Vector3Int(x, 0, z)).ToArray(),
                Doors = new[]
                {
                    new MapDoorDef { Cell = new Vector3Int(mid, 0, size - 1), Dir = 0 },
                    new MapDoorDef { Cell = new Vector3Int(size - 1, 0, mid), Dir = 1 },
                    new MapDoorDef { Cell = new Vector3Int(mid, 0, 0), Dir = 2 },
                    new MapDoorDef { Cell = new Vector3Int(0, 0, mid), Dir = 3 },
                }
            };
        }

        /// <summary>
        /// A one-cell corridor that is always entered from direction 2 and left through exitDir;
        /// with 0 it is the straight piece and with 1 the turning one in the library below.
        /// </summary>
        private static MapPieceDef Corridor(string name, int exitDir)
        {
            return new MapPieceDef
            {
                Name = name,
                Kind = MapPieceKind.Corridor,
                Cells = new[] { Vector3Int.zero },
                Doors = new[]
                {
                    new MapDoorDef { Cell = Vector3Int.zero, Dir = 2 },
                    new MapDoorDef { Cell = Vector3Int.zero, Dir = exitDir },
                }
            };
        }

        /// <summary>
        /// Every door uses standard width 1, with one default scheme and a single floor, so every
        /// layout here lies on one level.
        /// </summary>
        private static MapGenInput Input(params MapPieceDef[] pieces)
        {
            return new MapGenInput
            {
                Pieces = pieces.ToList(),
                StandardWidths = new[] { 1 },
                Schemes = new List<MapSchemeSettings> { new MapSchemeSettings() },
                Settings = new MapGenSettings { MaxFloors = 1 }
            };
        }

        /// <summary>
        /// "big" is the only piece with the Start role, so each successful layout must begin from a
        /// big room, as AssertConsistent checks.
        /// </summary>
        private static MapGenInput Library() => Input(
            Room("big", 3, MapRoomRoles.Room | MapRoomRoles.Start | MapRoomRoles.Arena),
            Room("small", 1, MapRoomRoles.Room),
            Corridor("straight", 0),
            Corridor("turn", 1));

        /// <summary>
        /// Turns placements and connections into one string, so two layouts compare as equal only
        /// when every piece, rotation, offset, node and link matches.
        /// </summary>
        private static string Describe(MapLayout layout)
        {
            return string.Join(";", layout.Placements.Select(p => $"{p.Piece},{p.Rotation},{p.Offset},{p.Node}"))
                + "|" + string.Join(";", layout.Connections.Select(c => $"{c.A.Placement}.{c.A.Door}-{c.B.Placement}.{c.B.Door}:{c.Kind}"));
        }

        [Fact]
        public void Generate_SameSeedGivesSameLayout_OtherSeedAnother()
        {
            var generator = new MapGenerator(Library());
            MapLayout first = generator.Generate(7);
            MapLayout again = generator.Generate(7);
            // A separate generator with the same seed must give the same layout, so the result
            // depends only on the seed and the input, not on state left over from an earlier
            // Generate.
            MapLayout fresh = new MapGenerator(Library()).Generate(7);
            MapLayout other = new MapGenerator(Library()).Generate(8);

            Assert.True(first.Success, first.Error);
            Assert.Equal(7, first.Seed);
            Assert.Equal(Describe(first), Describe(again));
            Assert.Equal(Describe(first), Describe(fresh));
            Assert.NotEqual(Describe(first), Describe(other));
        }

        // Whatever the seed, a built map is whole: pieces don't overlap, every link joins two doors that face each other
        // in the same opening, every door is either linked or capped once, and every piece is reachable from the start room.
        [Fact]
        public void Generate_LayoutIsConsistent()
        {
            for (int seed = 1; seed <= 5; seed++)
                AssertConsistent(seed);
        }

        private static void AssertConsistent(int seed)
        {
            var generator = new MapGenerator(Library());
            MapLayout layout = generator.Generate(seed);
            Assert.True(layout.Success, layout.Error);
            IReadOnlyList<MapPieceDef> pieces = generator.Pieces;

            // Each rotated cell, moved by its placement's offset, must be new to the set;
            // HashSet.Add returns false on a repeat, so any overlap fails here.
            var cells = new HashSet<Vector3Int>();
            foreach (MapPlacement p in layout.Placements)
                foreach (Vector3Int cell in pieces[p.Piece].Rotations[p.Rotation].Cells)
                    Assert.True(cells.Add(cell + p.Offset), $"cell {cell + p.Offset} is taken twice");

            var doorUses = new Dictionary<(int, int), int>();
            var links = layout.Placements.Select(_ => new List<int>()).ToList();
            foreach (MapConnection c in layout.Connections)
            {
                // GetDoor gives each end's door cell and direction after the placement is applied;
                // the two directions must be opposite and the opening keys equal, so both doors
                // lie in the same gap between cells.
                MapGenerator.GetDoor(pieces[layout.Placements[c.A.Placement].Piece], layout.Placements[c.A.Placement], c.A.Door, out Vector3Int cellA, out int dirA);
                MapGenerator.GetDoor(pieces[layout.Placements[c.B.Placement].Piece], layout.Placements[c.B.Placement], c.B.Door, out Vector3Int cellB, out int dirB);
                Assert.Equal(MapGrid.Opposite(dirA), dirB);
                Assert.Equal(MapGrid.KeyOf(cellA, dirA, 1), MapGrid.KeyOf(cellB, dirB, 1));
                // Both ends of each link count as one use of their door; caps are added to the
                // same counts just below.
                foreach (MapDoorRef end in new[] { c.A, c.B })
                    doorUses[(end.Placement, end.Door)] = doorUses.GetValueOrDefault((end.Placement, end.Door)) + 1;
                links[c.A.Placement].Add(c.B.Placement);
                links[c.B.Placement].Add(c.A.Placement);
            }
            foreach (MapDoorRef cap in layout.Caps)
                doorUses[(cap.Placement, cap.Door)] = doorUses.GetValueOrDefault((cap.Placement, cap.Door)) + 1;
            // The number of distinct doors used must equal the total number of doors of all placed
            // pieces, and each must be used once, so no door is left open, linked twice, or both
            // linked and capped.
            int doors = layout.Placements.Sum(p => pieces[p.Piece].Doors.Length);
            Assert.Equal(doors, doorUses.Count);
            Assert.All(doorUses.Values, uses => Assert.Equal(1, uses));

            Assert.True(layout.StartPlacement >= 0);
            Assert.True((pieces[layout.Placements[layout.StartPlacement].Piece].Roles & MapRoomRoles.Start) != 0);
            // A breadth-first walk over the links from the start placement must reach every
            // placement, or the counts differ.
            var seen = new HashSet<int> { layout.StartPlacement };
            var queue = new Queue<int>(seen);
            while (queue.Count > 0)
                foreach (int next in links[queue.Dequeue()])
                    if (seen.Add(next))
                        queue.Enqueue(next);
            Assert.Equal(layout.Placements.Count, seen.Count);
        }

        // Pieces that don't fit are reported, and a library that can't make a map fails with an error instead of a map.
        [Fact]
        public void Generate_BadPiecesWarnAndFail()
        {
            // A third door makes the corridor invalid, so the generator skips it with a warning.
            MapPieceDef threeDoors = Corridor("fork", 0);
            threeDoors.Doors = threeDoors.Doors.Append(new MapDoorDef { Cell = Vector3Int.zero, Dir = 1 }).ToArray();
            MapPieceDef oddStandard = Corridor("odd", 0);
            // StandardWidths holds only 1, so standard 5 on door 1 is reported as unknown.
            oddStandard.Doors[1].Standard = 5;
            var input = Input(threeDoors, oddStandard);
            // With no room piece in the library, every attempt fails to place a start room;
            // MaxAttempts of 2 caps the retries, and the layout reports both attempts.
            input.Settings.MaxAttempts = 2;

            var generator = new MapGenerator(input);
            MapLayout layout = generator.Generate(3);

            Assert.Contains("fork: corridor needs exactly two doors of one standard, skipped", generator.Warnings);
            Assert.Contains("odd: door 1 has unknown standard 5", generator.Warnings);
            Assert.Contains("no room pieces", generator.Warnings);
            Assert.False(layout.Success);
            Assert.Equal(2, layout.Attempts);
            Assert.Equal("no start room fits", layout.Error);
            Assert.Empty(layout.Placements);
        }
    
        // The library as the game holds it: piece prefabs whose door objects sit where the piece's cells and directions put
        // them, in a SurvivalMapGenConfig asset.
        private static SurvivalMapGenConfig ConfigAsset(params MapPieceDef[] defs)
        {
            var config = ScriptableObject.CreateInstance<SurvivalMapGenConfig>();
            config.Generator = new MapGenSettings { MaxFloors = 1 };
            config.Schemes = new List<MapSchemeSettings> { new MapSchemeSettings() };
            foreach (MapPieceDef def in defs)
            {
                // Each def becomes a prefab whose footprint is one unit box for each cell of the
                // def.
                GameObject prefab = Engine.CreatePrefab(def.Name, typeof(SurvivalPiece));
                var piece = prefab.GetComponent<SurvivalPiece>();
                piece.Kind = def.Kind;
                piece.Roles = def.Roles;
                piece.Footprint = def.Cells.Select(c => new CellBox(c, Vector3Int.one)).ToList();
                foreach (MapDoorDef door in def.Doors)
                {
                    GameObject doorObject = Engine.CreatePrefab("Door", typeof(SurvivalPieceDoor));
                    doorObject.transform.SetParent(prefab.transform, false);
                    // Door objects go where the piece itself computes a door position for that
                    // cell, direction and width, so the layout the builder generates from the
                    // prefabs matches the one the defs give directly, as asserted below.
                    doorObject.transform.localPosition = piece.DoorPosition(door.Cell, door.Dir, 1, config);
                    doorObject.transform.localRotation = MapGrid.RotationOf(door.Dir);
                }
                config.Pieces.Add(piece);
            }
            return config;
        }

        private static SurvivalMapBuilder Builder(SurvivalMapGenConfig config)
        {
            var builder = new GameObject("SurvivalMap").AddComponent<SurvivalMapBuilder>();
            SetField(builder, "_config", config);
            return builder;
        }

        private static string Spawned(SurvivalMapBuilder builder)
        {
            // Lists each spawned piece with its name, world position and rotation, so two builds
            // can be compared spawn by spawn.
            return string.Join(";", builder.MapRoot.GetComponentsInChildren<SurvivalPiece>().Select(p => $"{p.name}@{p.transform.position}/{p.transform.rotation.eulerAngles}"));
        }

        // The map as the survival level runs it: the builder reads its piece prefabs, generates the layout for the seed and
        // spawns it; the same seed gives the same map.
        [Fact]
        public void Builder_SpawnsTheSameMapForTheSameSeed()
        {
            SurvivalMapGenConfig config = ConfigAsset(Library().Pieces.ToArray());
            SurvivalMapBuilder first = Builder(config);
            SurvivalMapBuilder second = Builder(config);

            Assert.True(first.Build(11));
            Assert.True(second.Build(11));

            Assert.True(first.IsBuilt);
            Assert.Equal(11, first.Seed);
            Assert.Equal(Describe(first.Layout), Describe(second.Layout));
            // The builder's layout must equal the plain generator's layout for the same seed and
            // library, so reading pieces from prefabs loses nothing the generator uses.
            Assert.Equal(Describe(first.Layout), Describe(new MapGenerator(Library()).Generate(11)));
            Assert.Equal(first.Layout.Placements.Count, first.MapRoot.childCount);
            Assert.Equal(Spawned(first), Spawned(second));
            Assert.NotNull(first.PlayerStart);
            // The player start must lie under the spawned object of the start placement, found as
            // the map root's child at the StartPlacement index.
            Assert.True(first.PlayerStart.IsChildOf(first.MapRoot.GetChild(first.Layout.StartPlacement)));

            // Building an already built map returns true, yet the seed stays 11, so the map from
            // the first build is kept.
            Assert.True(first.Build(12));
            Assert.Equal(11, first.Seed);
        }

        // No config, or pieces that make no map, fail the build with an error (the generator's warnings logged before it)
        // and spawn nothing.
        [Fact]
        public void Builder_FailsWithoutAUsableLibrary()
        {
            // The builder's config field is left null here, which fails the build with an error
            // before any generation.
            Assert.False(Builder(null).Build(1));
            Assert.Contains("Error: SurvivalMapBuilder: no config", Logged);

            // A lone corridor gives no room, so the generator's warning is logged before the build
            // error, IsBuilt stays false and MapRoot remains null.
            SurvivalMapBuilder builder = Builder(ConfigAsset(Corridor("straight", 0)));
            Assert.False(builder.Build(1));
            Assert.False(builder.IsBuilt);
            Assert.Null(builder.MapRoot);
            Assert.Contains("Warning: SurvivalMapBuilder: no room pieces", Logged);
            Assert.Contains("Error: SurvivalMapBuilder: no map for seed 1: no start room fits", Logged);
        }
    }
}
