/*
 * Builds a grid map from a seed in two stages. First it draws an abstract room graph (one or two
 * rings plus arenas, chords and spurs) and takes a breadth-first spanning tree of it. Then it
 * places room pieces in that tree order, joining each to its placed parent door to door or through
 * corridor pieces found by an A* search. Leftover graph edges become loop corridors, facing doors
 * are joined, and optional links are tried under a smaller search budget. Generate resets all
 * per-attempt fields and retries with a fresh random stream until an attempt succeeds, and Fill
 * copies the result, shifted so the start room sits at the origin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Survival.MapGen
{
    /// <summary>
    /// Every Generate call reuses the fields below as working state, so one instance runs one
    /// generation at a time. The piece definitions passed in are changed by Prepare and by the
    /// constructor's standard checks.
    /// </summary>
    public sealed class MapGenerator
    {
        /// <summary>
        /// Budget cap for dead-end and extra links: TryLayout lowers _searchBudget to the smaller
        /// of this and MaxSearchNodes once the required tree and loop links are laid.
        /// </summary>
        const int OptionalSearchNodes = 1500; // optional links may only explore this little
        /// <summary>
        /// How many of the best scored door pairs FindLink searches when called for split halves,
        /// dead-end links and extra links.
        /// </summary>
        const int OptionalPairs = 3; // door pairs tried by optional links
        const int DeadEndTries = 3;
        /// <summary>
        /// AddExtraLinks stops after count times this many pairs have passed the walking distance
        /// check, whether their corridors were found or not.
        /// </summary>
        const int ExtraLinkTries = 3;
        /// <summary>
        /// Added by DoorPairScore once for each door of a pair whose direction points away from the
        /// other door.
        /// </summary>
        const int AwayDoorPenalty = 6; // door pairs facing away from each other
        /// <summary>
        /// TrySplit tries at most this many of its best scored room samples.
        /// </summary>
        const int SplitTries = 8; // samples tried when splitting

        const int SplitJitter = 2;

        readonly MapGenSettings _settings;
        readonly List<MapPieceDef> _pieces;
        readonly List<MapSchemeSettings> _schemes;
        /// <summary>
        /// Cell width of each door standard, indexed by the standard number; defaults to a single
        /// standard of width 1.
        /// </summary>
        readonly int[] _widths;
        /// <summary>
        /// For each standard, the indices of corridor pieces whose two doors both use it;
        /// FindCorridor only expands with these.
        /// </summary>
        readonly List<int>[] _corridors;
        /// <summary>
        /// Per standard, the fewest corridor cells any sloped corridor uses per floor it climbs.
        /// int.MaxValue means there is no such piece, and Heuristic then treats any floor change as
        /// unreachable.
        /// </summary>
        readonly int[] _stairCellsPerFloor;
        /// <summary>
        /// Length along the door axis of corridor pieces whose doors face opposite ways, zero for
        /// the rest; FindCorridor adds it to the straight run.
        /// </summary>
        readonly int[] _straightLength;
        /// <summary>
        /// Per corridor piece, its distinct ground columns divided by the standard width; PathWalk
        /// sums these to measure a corridor for splitting.
        /// </summary>
        readonly int[] _walkLength;
        /// <summary>
        /// Rounded mean of the larger horizontal extent of each room piece, used to space rooms on
        /// the scheme rings.
        /// </summary>
        readonly int _averageRoomSpan;
        readonly int _maxFloors;

        /// <summary>
        /// Replaced at the start of each attempt, so an attempt's random choices depend only on the
        /// seed and the attempt number.
        /// </summary>
        MapRng _rng;
        MapScheme _scheme;

        // reset per attempt
        readonly HashSet<Vector3Int> _occupied = new HashSet<Vector3Int>();
        /// <summary>
        /// Cells of the room TryCorridor is linking. That room is committed without occupying, so
        /// these cells keep the corridor search and split rooms off it.
        /// </summary>
        readonly HashSet<Vector3Int> _blocked = new HashSet<Vector3Int>();
        /// <summary>
        /// Placement indices index _doorUsed in parallel, and Uncommit removes from both, so only
        /// the last placement may be removed.
        /// </summary>
        readonly List<MapPlacement> _placements = new List<MapPlacement>();
        /// <summary>
        /// One flag array per placement, one flag per door, set when Connect joins that door.
        /// </summary>
        readonly List<bool[]> _doorUsed = new List<bool[]>();
        readonly List<MapConnection> _connections = new List<MapConnection>();
        /// <summary>
        /// Placements per piece in this attempt, checked against MaxCount by CollectRooms.
        /// </summary>
        int[] _pieceCounts;
        /// <summary>
        /// Maps each scheme node to its placement index, -1 while unplaced; AddSplitNode grows it
        /// when split rooms add nodes.
        /// </summary>
        int[] _nodePlacement;
        /// <summary>
        /// Bounds of all occupied cells. They start inverted so the first Occupy sets them;
        /// FindCorridor builds its search box from them and Fill reports them.
        /// </summary>
        Vector3Int _min;
        Vector3Int _max;
        int _loops;
        int _extraLinks;
        int _touching;
        int _corridorCells;
        int _splits;
        /// <summary>
        /// Set while dead-end and extra links run, so ConnectPlacements gives up on a long corridor
        /// whose split fails instead of laying it.
        /// </summary>
        bool _optional;
        /// <summary>
        /// Limit on the search nodes one FindCorridor call may create.
        /// </summary>
        int _searchBudget;

        // scratch lists
        readonly List<RoomPair> _roomPairs = new List<RoomPair>();
        readonly List<int> _partners = new List<int>();
        readonly List<int> _pool = new List<int>();
        readonly List<Sample> _samples = new List<Sample>();
        readonly List<DoorPair> _pairs = new List<DoorPair>();
        readonly List<SearchNode> _nodes = new List<SearchNode>();
        readonly List<int> _heap = new List<int>();
        /// <summary>
        /// Cheapest known cost per search state, keyed by door key and by direction packed with the
        /// straight run as dir | run &lt;&lt; 2.
        /// </summary>
        readonly Dictionary<(DoorKey, int), int> _bestCost = new Dictionary<(DoorKey, int), int>();
        readonly List<Step> _path = new List<Step>();
        readonly List<Step> _bestPath = new List<Step>();
        /// <summary>
        /// Cells of the path BuildPath is checking, used to find a path that overlaps itself.
        /// </summary>
        readonly HashSet<Vector3Int> _pathCells = new HashSet<Vector3Int>();

        /// <summary>
        /// A candidate pair of free doors for FindLink; Index keeps the sort order fixed when
        /// scores tie.
        /// </summary>
        struct DoorPair
        {
            public MapDoorRef From;
            public MapDoorRef To;
            public int Score;
            public int Index;
        }

        /// <summary>
        /// Two placements that a dead-end or extra link may join, scored from their gap.
        /// </summary>
        struct RoomPair
        {
            public int A;
            public int B;
            public int Score;
            public int Index;
        }

        /// <summary>
        /// A candidate room position; a lower Score is closer to the wanted cell, and Index breaks
        /// ties.
        /// </summary>
        struct Sample
        {
            public int Piece;
            public int Rotation;
            public Vector3Int Offset;
            public int Score;
            public int Index;
        }

        /// <summary>
        /// An A* node. Key and Dir are the exit door of the last corridor piece, G its cost and F
        /// cost plus heuristic. Cells counts the cells used so far, Run the current straight
        /// length, Parent the previous node's index in _nodes, and Step the piece that led here.
        /// </summary>
        struct SearchNode
        {
            public DoorKey Key;
            public int Dir;
            public int G;
            public int F;
            public int Cells;
            public int Run;
            public int Parent;
            public Step Step;
        }

        /// <summary>
        /// One corridor piece on a path; Entry is the door it is entered by, and its other door, 1
        /// - Entry, leads on.
        /// </summary>
        struct Step
        {
            public int Piece;
            public int Rotation;
            public Vector3Int Offset;
            public int Entry;
        }

        /// <summary>
        /// Filled by the constructor with problems found in the pieces and standards.
        /// </summary>
        public readonly List<string> Warnings = new List<string>();

        public MapGenerator(MapGenInput input)
        {
            // Validates input, prepares the four rotations of every piece and derives the
            // per-standard corridor tables and the room spacing. Missing settings, pieces and
            // schemes fall back to defaults; a null input throws.
            if (input == null) throw new ArgumentNullException(nameof(input));
            _settings = input.Settings ?? new MapGenSettings();
            _pieces = input.Pieces ?? new List<MapPieceDef>();
            _schemes = input.Schemes ?? new List<MapSchemeSettings>();
            _widths = input.StandardWidths != null && input.StandardWidths.Length > 0 ? input.StandardWidths : new[] { 1 };
            // At least one floor, so the floor range 0 to _maxFloors - 1 is never empty.
            _maxFloors = Math.Max(1, _settings.MaxFloors);

            _corridors = new List<int>[_widths.Length];
            _stairCellsPerFloor = new int[_widths.Length];
            for (var s = 0; s < _widths.Length; s++)
            {
                _corridors[s] = new List<int>();
                // No stair corridor known yet for this standard.
                _stairCellsPerFloor[s] = int.MaxValue;
            }

            var spanSum = 0;
            var roomCount = 0;
            _straightLength = new int[_pieces.Count];
            _walkLength = new int[_pieces.Count];
            for (var p = 0; p < _pieces.Count; p++)
            {
                var piece = _pieces[p];
                Prepare(piece);
                for (var d = 0; d < piece.Doors.Length; d++)
                {
                    var std = piece.Doors[d].Standard;
                    // An unknown standard is rewritten to 0 in the piece itself, so later width
                    // lookups stay in range.
                    if (std < 0 || std >= _widths.Length)
                    {
                        Warnings.Add($"{piece.Name}: door {d} has unknown standard {std}");
                        piece.Doors[d].Standard = 0;
                    }
                }
                if (piece.Kind == MapPieceKind.Corridor)
                {
                    // A rejected corridor stays in _pieces but joins no corridor list, and
                    // CollectRooms takes only room pieces, so it is never placed.
                    if (piece.Doors.Length != 2 || piece.Doors[0].Standard != piece.Doors[1].Standard)
                    {
                        Warnings.Add($"{piece.Name}: corridor needs exactly two doors of one standard, skipped");
                        continue;
                    }
                    var s = piece.Doors[0].Standard;
                    _corridors[s].Add(p);
                    _walkLength[p] = WalkLength(piece, _widths[s]);
                    var dh = Math.Abs(piece.Doors[0].Cell.y - piece.Doors[1].Cell.y);
                    // Cells per floor climbed, at least 1: a 6-cell stair rising 2 floors gives 3,
                    // and the smallest such value over the standard's pieces is kept.
                    if (dh > 0) _stairCellsPerFloor[s] = Math.Min(_stairCellsPerFloor[s], Math.Max(1, piece.Cells.Length / dh));
                    if (piece.Doors[1].Dir == MapGrid.Opposite(piece.Doors[0].Dir))
                    {
                        var fwd = MapGrid.Dirs[piece.Doors[0].Dir];
                        var delta = piece.Doors[1].Cell - piece.Doors[0].Cell;
                        // The door offset projected on the first door's facing, plus one: doors 3
                        // cells apart along that axis give a length of 4.
                        _straightLength[p] = Math.Abs(delta.x * fwd.x + delta.z * fwd.z) + 1;
                    }
                }
                else
                {
                    var r0 = piece.Rotations[0];
                    // The larger of the x and z extents in rotation 0.
                    spanSum += Math.Max(r0.Max.x - r0.Min.x + 1, r0.Max.z - r0.Min.z + 1);
                    roomCount++;
                }
            }
            // Rounded to nearest: spans 3, 4 and 6 give (13 + 1) / 3 = 4. With no rooms the
            // spacing falls back to 3.
            _averageRoomSpan = roomCount > 0 ? Math.Max(1, (spanSum + roomCount / 2) / roomCount) : 3;
            if (roomCount == 0) Warnings.Add("no room pieces");
            for (var s = 0; s < _widths.Length; s++)
                if (_corridors[s].Count == 0)
                    Warnings.Add($"standard {s} has no corridor modules, its doors connect only door to door");
        }

        public IReadOnlyList<MapPieceDef> Pieces => _pieces;

        /// <summary>
        /// Out-of-range standards are clamped to the nearest known one.
        /// </summary>
        public int StandardWidth(int standard) => _widths[Mathf.Clamp(standard, 0, _widths.Length - 1)];

        // ---------------------------------------------------------------
        // top level
        // ---------------------------------------------------------------

        public MapLayout Generate(int seed)
        {
            // Runs MaxAttempts layout attempts (at least one), each with its own random stream
            // drawn from one master stream seeded from the seed, so a seed always replays the same
            // attempts. The first success is filled and returned; if all attempts fail, the last
            // one's partial layout and error are returned.
            var layout = new MapLayout { Seed = seed };
            var rng = new MapRng(((ulong)(uint)seed << 1) ^ 0x5DEECE66Dul);
            var attempts = Math.Max(1, _settings.MaxAttempts);
            for (var a = 1; a <= attempts; a++)
            {
                layout.Attempts = a;
                _rng = new MapRng(rng.NextU64());
                ResetAttempt();
                // A new scheme is built each attempt, so a failed attempt also redraws the room
                // graph.
                _scheme = BuildScheme();
                string error;
                if (TryLayout(out error))
                {
                    layout.Success = true;
                    layout.Error = null;
                    Fill(layout);
                    return layout;
                }
                layout.Error = error;
                // Only the last failing attempt is copied out, so the caller sees its partial
                // placements along with the error.
                if (a == attempts) Fill(layout);
            }
            return layout;
        }

        // ---------------------------------------------------------------
        // helpers
        // ---------------------------------------------------------------

        public static void GetDoor(MapPieceDef piece, MapPlacement placement, int door, out Vector3Int cell, out int dir)
        {
            // The rotation is masked to 0-3; the door's world cell is its rotated cell plus the
            // placement offset.
            var rot = piece.Rotations[placement.Rotation & 3];
            cell = rot.DoorCells[door] + placement.Offset;
            dir = rot.DoorDirs[door];
        }

        public static void Prepare(MapPieceDef piece)
        {
            // Precomputes, for each of the four rotations, the rotated cells, door cells, door
            // directions and bounds, and replaces null cell or door arrays with empty ones. It
            // must run before a piece is placed, since every placement test reads Rotations.
            if (piece.Cells == null) piece.Cells = Array.Empty<Vector3Int>();
            if (piece.Doors == null) piece.Doors = Array.Empty<MapDoorDef>();
            piece.Rotations = new MapPieceRotation[4];
            for (var rot = 0; rot < 4; rot++)
            {
                var r = new MapPieceRotation
                {
                    Cells = new Vector3Int[piece.Cells.Length],
                    DoorCells = new Vector3Int[piece.Doors.Length],
                    DoorDirs = new int[piece.Doors.Length]
                };
                var min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
                var max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
                for (var c = 0; c < piece.Cells.Length; c++)
                {
                    var cell = MapGrid.RotateCell(piece.Cells[c], rot);
                    r.Cells[c] = cell;
                    min = Vector3Int.Min(min, cell);
                    max = Vector3Int.Max(max, cell);
                }
                // A piece without cells gets zero bounds instead of the inverted start values.
                if (piece.Cells.Length == 0) { min = Vector3Int.zero; max = Vector3Int.zero; }
                r.Min = min;
                r.Max = max;
                for (var d = 0; d < piece.Doors.Length; d++)
                {
                    r.DoorCells[d] = MapGrid.RotateCell(piece.Doors[d].Cell, rot);
                    r.DoorDirs[d] = MapGrid.Rotate(piece.Doors[d].Dir, rot);
                }
                piece.Rotations[rot] = r;
            }
        }

        void ResetAttempt()
        {
            // Clears all per-attempt state, including the split reservations and room links, and
            // restores the full search budget; TryLayout rebuilds _nodePlacement.
            _occupied.Clear();
            _blocked.Clear();
            _placements.Clear();
            _doorUsed.Clear();
            _connections.Clear();
            _pieceCounts = new int[_pieces.Count];
            _min = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
            _max = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
            _loops = 0;
            _extraLinks = 0;
            _touching = 0;
            _corridorCells = 0;
            _splits = 0;
            _optional = false;
            _reserved.Clear();
            _roomLinks.Clear();
            _searchBudget = _settings.MaxSearchNodes;
        }

        MapSchemeSettings PickScheme()
        {
            // Weighted draw over the non-null schemes, with negative weights counting as zero.
            // With weights 1 and 3, a pick of 2 passes the first scheme (2 - 1 = 1) and lands on
            // the second (1 - 3 < 0). With no positive weight a default scheme is used.
            var total = 0;
            for (var i = 0; i < _schemes.Count; i++)
                if (_schemes[i] != null) total += Math.Max(0, _schemes[i].Weight);
            if (total <= 0) return new MapSchemeSettings();
            var pick = _rng.Range(0, total);
            for (var i = 0; i < _schemes.Count; i++)
                if (_schemes[i] != null)
                {
                    pick -= Math.Max(0, _schemes[i].Weight);
                    if (pick < 0) return _schemes[i];
                }
            return _schemes[_schemes.Count - 1];
        }

        // the map as a graph: a ring of rooms, a figure eight adds a second
        // ring through a hub room, then arenas, shortcuts and spurs
        MapScheme BuildScheme()
        {
            // Positions are laid out in cell units around the origin, one per node, and centers
            // hold the ring center each node was placed around. Node ids equal list indices, so
            // the main ring's nodes are 0 to n - 1 and node 0 becomes the start. Targets are then
            // rounded to cells and floors are stepped along the rings. BuildTree last fixes the
            // placement order and marks the loop edges.
            var cfg = PickScheme();
            var scheme = new MapScheme { Name = cfg.Name, Shape = cfg.Shape };
            // Ring spacing per room: the average room span plus 3, scaled by RingSpacing with a
            // floor of 0.5.
            var span = (_averageRoomSpan + 3) * Mathf.Max(0.5f, _settings.RingSpacing);
            var positions = new List<Vector2>();
            var centers = new List<Vector2>();
            var arms = new List<List<int>>();

            // At least three rooms per ring.
            var n = Math.Max(3, _rng.Inclusive(cfg.RingRooms));
            var radius = RingRadius(n, span);
            var main = new List<int>();
            for (var i = 0; i < n; i++)
            {
                var id = AddNode(scheme, positions, centers, RingPoint(Vector2.zero, radius, i, n, 0f), Vector2.zero);
                main.Add(id);
                // Ids equal loop indices here, since the main ring is built first into an empty
                // scheme.
                if (i > 0) AddEdge(scheme, i - 1, i);
            }
            AddEdge(scheme, n - 1, 0);
            arms.Add(main);

            // second ring through the hub room
            var hub = -1;
            if (cfg.Shape == MapSchemeShape.FigureEight)
            {
                // The hub is the main-ring room halfway round from the start.
                hub = n / 2;
                var m = Math.Max(3, _rng.Inclusive(cfg.SecondRingRooms));
                var radius2 = RingRadius(m, span);
                var hubPos = positions[hub];
                var outward = hubPos.sqrMagnitude > 0.001f ? hubPos.normalized : Vector2.left;
                // The second ring's center lies outward from the hub by that ring's radius, so the
                // hub sits on its circle. hubAngle makes index 0 of that ring land on the hub, and
                // the loop starts at 1 so the hub is not added twice.
                var center2 = hubPos + outward * radius2;
                var hubAngle = Mathf.Atan2((hubPos - center2).y, (hubPos - center2).x);
                var second = new List<int> { hub };
                var prev = hub;
                for (var i = 1; i < m; i++)
                {
                    var id = AddNode(scheme, positions, centers, RingPoint(center2, radius2, i, m, hubAngle), center2);
                    AddEdge(scheme, prev, id);
                    second.Add(id);
                    prev = id;
                }
                AddEdge(scheme, prev, hub);
                arms.Add(second);
            }

            scheme.Nodes[0].Role = MapRoomRoles.Start;

            // arenas in the open spots
            AssignArenas(scheme, arms, hub, _rng.Inclusive(cfg.Arenas));

            // shortcuts between rooms that are not neighbours on the ring
            AddShortcuts(scheme, arms, _rng.Inclusive(cfg.Shortcuts));

            // dead ends off ring rooms
            AddSpurs(scheme, arms, positions, centers, span, _rng.Inclusive(cfg.Spurs));

            // targets become grid cells, then floors are assigned
            for (var i = 0; i < scheme.Nodes.Count; i++)
            {
                var p = positions[i];
                // Scheme positions map straight to grid cells, all on floor 0 until AssignFloors
                // runs.
                scheme.Nodes[i].Target = new Vector3Int(Mathf.RoundToInt(p.x), 0, Mathf.RoundToInt(p.y));
            }
            AssignFloors(scheme, arms);

            BuildTree(scheme);
            return scheme;
        }

        /// <summary>
        /// Radius that gives each room about one span of circumference, count * span / 2π, but
        /// never below 0.75 span: 6 rooms at span 7 give 6.68, while 3 rooms at span 7 give 5.25.
        /// </summary>
        static float RingRadius(int count, float span) => Mathf.Max(span * 0.75f, count * span / 6.28318530718f);

        static Vector2 RingPoint(Vector2 center, float radius, int index, int count, float startAngle)
        {
            // Places point index of count evenly around the circle, starting at startAngle
            // radians.
            var a = startAngle + 6.28318530718f * index / count;
            return center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
        }

        static int AddNode(MapScheme scheme, List<Vector2> positions, List<Vector2> centers, Vector2 position, Vector2 center)
        {
            // Keeps positions and centers parallel to scheme.Nodes and returns the new node's
            // index.
            scheme.Nodes.Add(new MapSchemeNode { Role = MapRoomRoles.Room });
            positions.Add(position);
            centers.Add(center);
            return scheme.Nodes.Count - 1;
        }

        static void AddEdge(MapScheme scheme, int a, int b)
        {
            scheme.Edges.Add(new MapSchemeEdge { A = a, B = b });
        }

        static bool HasEdge(MapScheme scheme, int a, int b)
        {
            // Undirected test by a linear scan of all edges.
            for (var i = 0; i < scheme.Edges.Count; i++)
            {
                var e = scheme.Edges[i];
                if ((e.A == a && e.B == b) || (e.A == b && e.B == a)) return true;
            }
            return false;
        }

        void AssignArenas(MapScheme scheme, List<List<int>> rings, int hub, int count)
        {
            // Marks count rooms as arenas. On a figure eight the hub is always the first arena.
            // The rest are drawn at random from ring rooms other than the start and the hub, each
            // counted once even if it lies on both rings.
            if (count <= 0) return;
            if (hub >= 0) { scheme.Nodes[hub].Role = MapRoomRoles.Arena; count--; }
            _pool.Clear();
            for (var r = 0; r < rings.Count; r++)
                foreach (var id in rings[r])
                    if (id != 0 && id != hub && !_pool.Contains(id)) _pool.Add(id);
            Shuffle(_pool);
            for (var i = 0; i < _pool.Count && count > 0; i++, count--) scheme.Nodes[_pool[i]].Role = MapRoomRoles.Arena;
        }

        // links between rooms on the same ring that are not neighbours, so
        // short loops open up. At most 30 picks are tried.
        void AddShortcuts(MapScheme scheme, List<List<int>> rings, int count)
        {
            // Draws a ring and two of its positions. The ring distance min(|a - b|, size - |a -
            // b|) must be at least 2, which refuses neighbours and a room paired with itself, and
            // rings under four rooms are skipped since they have no such pair. Existing edges are
            // not repeated, and drawing stops after 30 tries even if count remains.
            for (var t = 0; count > 0 && t < 30; t++)
            {
                var ring = rings[_rng.Range(0, rings.Count)];
                if (ring.Count < 4) continue;
                var a = _rng.Range(0, ring.Count);
                var b = _rng.Range(0, ring.Count);
                var d = Math.Abs(a - b);
                d = Math.Min(d, ring.Count - d);
                if (d < 2) continue;
                if (HasEdge(scheme, ring[a], ring[b])) continue;
                AddEdge(scheme, ring[a], ring[b]);
                count--;
            }
        }

        void AddSpurs(MapScheme scheme, List<List<int>> rings, List<Vector2> positions, List<Vector2> centers, float span, int count)
        {
            // Each spur is a new node placed one span outward from a random ring room, away from
            // that ring's center, and joined to it by one edge. The start room is swapped for
            // another room on the ring when the ring has one.
            for (var i = 0; i < count; i++)
            {
                var ring = rings[_rng.Range(0, rings.Count)];
                var from = ring[_rng.Range(0, ring.Count)];
                if (from == 0 && ring.Count > 1) from = ring[1 + _rng.Range(0, ring.Count - 1)];
                var dir = positions[from] - centers[from];
                dir = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector2.right;
                var id = AddNode(scheme, positions, centers, positions[from] + dir * span, positions[from]);
                AddEdge(scheme, from, id);
            }
        }

        // each ring may step a floor from room to room, the remaining rooms
        // step from the room their edge comes from
        void AssignFloors(MapScheme scheme, List<List<int>> rings)
        {
            // With one floor every target stays at 0. Otherwise each ring's walk starts from the
            // floor of its first room (the start, or the hub for the second ring), and each new
            // room steps from the floor before it. A room already set keeps its floor and passes
            // it on. A single pass over the edges then sets each remaining node from the edge end
            // already set, which covers spurs, since their edge runs from the ring room.
            if (_maxFloors <= 1) return;
            var done = new bool[scheme.Nodes.Count];
            done[0] = true;
            foreach (var ring in rings)
            {
                var floor = scheme.Nodes[ring[0]].Target.y;
                for (var i = 1; i < ring.Count; i++)
                {
                    var id = ring[i];
                    if (done[id]) { floor = scheme.Nodes[id].Target.y; continue; }
                    floor = StepFloor(floor);
                    SetFloor(scheme, id, floor);
                    done[id] = true;
                }
            }
            for (var t = 0; t < scheme.Edges.Count; t++)
            {
                var e = scheme.Edges[t];
                if (done[e.B] || !done[e.A]) continue;
                SetFloor(scheme, e.B, StepFloor(scheme.Nodes[e.A].Target.y));
                done[e.B] = true;
            }
        }

        int StepFloor(int floor)
        {
            // With FloorChangeChance the floor moves one step: always up from floor 0, always down
            // from the top floor, otherwise by a coin flip. With 3 floors, floor 1 goes to 0 or 2,
            // and the clamp keeps results in range.
            if (!_rng.Chance(_settings.FloorChangeChance)) return floor;
            var up = floor <= 0 || (floor < _maxFloors - 1 && _rng.Chance(0.5f));
            return Mathf.Clamp(floor + (up ? 1 : -1), 0, _maxFloors - 1);
        }

        static void SetFloor(MapScheme scheme, int node, int floor)
        {
            // The target is copied, changed and written back, since Vector3Int is a value type.
            var target = scheme.Nodes[node].Target;
            target.y = floor;
            scheme.Nodes[node].Target = target;
        }

        // spanning tree of the scheme, edges left over are loops
        static void BuildTree(MapScheme scheme)
        {
            // Counts each node's degree over all edges. A breadth-first walk from node 0, in edge
            // list order, then fills Order and Parent, and edges not used to reach a new node are
            // marked Loop. Order is the placement sequence TryLayout follows, so every node's
            // parent is placed before it.
            var seen = new bool[scheme.Nodes.Count];
            var tree = new bool[scheme.Edges.Count];
            for (var i = 0; i < scheme.Edges.Count; i++)
            {
                scheme.Nodes[scheme.Edges[i].A].Degree++;
                scheme.Nodes[scheme.Edges[i].B].Degree++;
            }
            scheme.Order.Clear();
            scheme.Order.Add(0);
            seen[0] = true;
            for (var cur = 0; cur < scheme.Order.Count; cur++)
            {
                var id = scheme.Order[cur];
                for (var i = 0; i < scheme.Edges.Count; i++)
                {
                    var e = scheme.Edges[i];
                    int next;
                    if (e.A == id) next = e.B;
                    else if (e.B == id) next = e.A;
                    else continue;
                    if (seen[next]) continue;
                    seen[next] = true;
                    tree[i] = true;
                    scheme.Nodes[next].Parent = id;
                    scheme.Order.Add(next);
                }
            }
            for (var i = 0; i < scheme.Edges.Count; i++) scheme.Edges[i].Loop = !tree[i];
        }

        void Shuffle(List<int> list)
        {
            // Fisher–Yates shuffle using the attempt's generator.
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = _rng.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        // ---------------------------------------------------------------
        // layout
        // ---------------------------------------------------------------

        bool TryLayout(out string error)
        {
            // Places the start room, then every other node in tree order. Each node is tried
            // direct first or corridor first according to DirectChance, with the other as
            // fallback, and a node that fits neither fails the attempt with a message. Every loop
            // edge must close as well. Touching doors, dead-end links and extra links follow and
            // cannot fail the attempt.
            var nodes = _scheme.Nodes;
            _nodePlacement = new int[nodes.Count];
            for (var i = 0; i < _nodePlacement.Length; i++) _nodePlacement[i] = -1;

            if (!PlaceStart())
            {
                error = "no start room fits";
                return false;
            }
            for (var i = 1; i < _scheme.Order.Count; i++)
            {
                var node = _scheme.Order[i];
                var straightOk = _rng.Chance(_settings.DirectChance) ? TryDirect(node) || TryCorridor(node) : TryCorridor(node) || TryDirect(node);
                if (!straightOk)
                {
                    error = $"room for node {node} ({nodes[node].Role}) did not fit";
                    return false;
                }
            }
            // Edges added by splits are not loops, so re-reading Count as the list grows only
            // passes over them.
            for (var i = 0; i < _scheme.Edges.Count; i++)
            {
                var edge = _scheme.Edges[i];
                if (!edge.Loop) continue;
                if (!CloseLoop(edge))
                {
                    error = $"loop {edge.A}-{edge.B} did not close";
                    return false;
                }
            }
            if (_settings.ConnectTouchingDoors) ConnectTouching();
            // links afterwards are optional: if a pair has no cheap path the
            // dead end stays a dead end instead of failing the whole attempt
            _searchBudget = Math.Min(_settings.MaxSearchNodes, OptionalSearchNodes);
            _optional = true;
            if (_settings.LinkDeadEnds) LinkDeadEnds();
            AddExtraLinks(_rng.Inclusive(_settings.ExtraLinks));
            _optional = false;
            // Full budget restored for the next attempt's required links.
            _searchBudget = _settings.MaxSearchNodes;
            error = null;
            return true;
        }

        bool PlaceStart()
        {
            // Takes up to four weighted start pieces and tries each in all four rotations,
            // beginning from a random one. The first that fits, centered on node 0's target, is
            // committed.
            var start = _scheme.Nodes[0];
            var candidates = PickPieces(0, 4);
            foreach (var piece in candidates)
            {
                var startRotation = _rng.Range(0, 4);
                for (var t = 0; t < 4; t++)
                {
                    var rot = (startRotation + t) & 3;
                    var r = _pieces[piece].Rotations[rot];
                    var offset = OffsetFor(r, start.Target);
                    if (!Fits(r, offset)) continue;
                    Commit(piece, rot, offset, node: 0);
                    return true;
                }
            }
            return false;
        }

        // place node directly at its target if some door of the parent lines up
        bool TryDirect(int node)
        {
            // Checks every free door of the parent against every same-standard door of up to four
            // candidate pieces. The candidate is turned so that door faces the parent door, then
            // moved so its door cell is the cell across the parent door's key. Among fits, the
            // lowest score wins; it adds distance to the target, up to 5 random points, and how
            // well the other doors face loop partners. Ties keep the first found.
            var parentPlacement = _nodePlacement[_scheme.Nodes[node].Parent];
            var target = _scheme.Nodes[node].Target;
            var candidates = PickPieces(node, 4);
            CollectLoopPartners(node);
            var best = int.MaxValue;
            var bestPiece = -1;
            var bestRot = 0;
            var bestOffset = Vector3Int.zero;
            var fromDoor = -1;
            var toDoor = -1;

            var parentDoorCount = _doorUsed[parentPlacement].Length;
            for (var pd = 0; pd < parentDoorCount; pd++)
            {
                if (_doorUsed[parentPlacement][pd]) continue;
                GetDoor(parentPlacement, pd, out var cell, out var dir, out var standard);
                var width = _widths[standard];
                var key = MapGrid.KeyOf(cell, dir, width);
                var need = MapGrid.Opposite(dir);
                var want = MapGrid.CellOf(key, need, width);

                foreach (var piece in candidates)
                {
                    var def = _pieces[piece];
                    for (var door = 0; door < def.Doors.Length; door++)
                    {
                        if (def.Doors[door].Standard != standard) continue;
                        // & binds looser than -, so this is (need - dir) & 3: need 1 and door
                        // direction 3 give (-2) & 3 = 2.
                        var rotationTo = need - def.Doors[door].Dir & 3;
                        var rot = def.Rotations[rotationTo];
                        var offset = want - rot.DoorCells[door];
                        if (!Fits(rot, offset)) continue;
                        var score = Score(rot, offset, target) + _rng.Range(0, 6) + LoopScore(piece, rot, offset, door);
                        if (score >= best) continue;
                        best = score;
                        bestPiece = piece;
                        bestRot = rotationTo;
                        bestOffset = offset;
                        fromDoor = pd;
                        toDoor = door;
                    }
                }
            }
            if (bestPiece < 0) return false;
            var placement = Commit(bestPiece, bestRot, bestOffset, node: node);
            // A tree link with no corridor; the pair is also recorded as a room link for the
            // distance searches.
            Connect(new MapDoorRef(parentPlacement, fromDoor), new MapDoorRef(placement, toDoor), MapConnectionKind.Tree);
            _roomLinks.Add(new Vector2Int(parentPlacement, placement));
            return true;
        }

        // sample rooms near the target and link to the parent with a corridor
        bool TryCorridor(int node)
        {
            // Samples RoomSamples positions near the target. Each is a random candidate piece and
            // rotation centered on the target and jittered by -2 to 2 cells in x and z. Only
            // samples that fit and have at least one door with open front cells are kept. The four
            // best scored are tried in order, each linked to the parent by a tree corridor.
            var parentPlacement = _nodePlacement[_scheme.Nodes[node].Parent];
            var target = _scheme.Nodes[node].Target;
            var candidates = PickPieces(node, 4);
            if (candidates.Count == 0) return false;
            CollectLoopPartners(node);

            _samples.Clear();
            for (var i = 0; i < _settings.RoomSamples; i++)
            {
                var piece = candidates[_rng.Range(0, candidates.Count)];
                var rot = _rng.Range(0, 4);
                var def = _pieces[piece];
                var r = def.Rotations[rot];
                var offset = OffsetFor(r, target) + new Vector3Int(_rng.Range(-2, 3), 0, _rng.Range(-2, 3));
                if (!Fits(r, offset) || !HasOpenFront(piece, r, offset)) continue;
                _samples.Add(new Sample { Piece = piece, Rotation = rot, Offset = offset, Score = Score(r, offset, target) + _rng.Range(0, 6) + LoopScore(piece, r, offset, -1), Index = i });
            }
            _samples.Sort(BySampleScore);

            var tries = Math.Min(4, _samples.Count);
            for (var t = 0; t < tries; t++)
            {
                var sample = _samples[t];
                var r = _pieces[sample.Piece].Rotations[sample.Rotation];
                // The sampled room is committed without occupying its cells so its doors can be
                // searched, and its cells go into _blocked so the corridor cannot run through it.
                _blocked.Clear();
                foreach (var cell in r.Cells) _blocked.Add(cell + sample.Offset);

                var placement = Commit(sample.Piece, sample.Rotation, sample.Offset, node: node, occupy: false);
                var found = ConnectPlacements(parentPlacement, placement, _settings.TreeCorridorMaxCells, MapConnectionKind.Tree, 4);

                _blocked.Clear();
                if (!found)
                {
                    // A failed link commits nothing after it, so it is still the last placement
                    // and was never occupied, which is the case Uncommit handles.
                    Uncommit(placement);
                    continue;
                }
                // Occupied only after the link has succeeded.
                Occupy(placement);
                return true;
            }
            return false;
        }

        // the nodes this one has to reach back to in a loop
        void CollectLoopPartners(int node)
        {
            // Placements of already placed nodes that share a loop edge with node; LoopScore reads
            // them for the room being placed.
            _partners.Clear();
            foreach (var edge in _scheme.Edges)
            {
                if (!edge.Loop) continue;
                var other = edge.A == node ? edge.B : edge.B == node ? edge.A : -1;
                if (other >= 0 && _nodePlacement[other] >= 0) _partners.Add(_nodePlacement[other]);
            }
        }

        // measured distance to rooms on either side of a loop: a low score is
        // a door that points at a partner, so the loop closes on its own
        int LoopScore(int pieceIndex, MapPieceRotation rot, Vector3Int offset, int skipDoor)
        {
            // Sums, over each loop partner, the best DoorPairScore between any door of the
            // candidate except skipDoor and any free partner door of the same standard. A partner
            // with no such pair adds nothing, and a skipDoor of -1 skips no door.
            if (_partners.Count == 0) return 0;
            var piece = _pieces[pieceIndex];
            var total = 0;
            foreach (var partner in _partners)
            {
                var best = int.MaxValue;
                for (var d = 0; d < piece.Doors.Length; d++)
                {
                    if (d == skipDoor) continue;
                    var standard = piece.Doors[d].Standard;
                    var width = _widths[standard];
                    var dir = rot.DoorDirs[d];
                    var key = MapGrid.KeyOf(rot.DoorCells[d] + offset, dir, width);
                    for (var pd = 0; pd < _doorUsed[partner].Length; pd++)
                    {
                        if (_doorUsed[partner][pd]) continue;
                        GetDoor(partner, pd, out var cell, out var pdir, out var pstandard);
                        if (pstandard != standard) continue;
                        var score = DoorPairScore(key, dir, MapGrid.KeyOf(cell, pdir, width), pdir);
                        if (score < best) best = score;
                    }
                }
                if (best != int.MaxValue) total += best;
            }
            return total;
        }

        static int DoorPairScore(DoorKey a, int dirA, DoorKey b, int dirB)
        {
            // Key distance plus 8 per floor, with a penalty for each door facing away. A at x 0
            // facing +x and B at x 10 facing -x score 10; if B faces +x instead, the score is 16.
            var dx = b.X - a.X;
            var dz = b.Z - a.Z;
            var score = Math.Abs(dx) + Math.Abs(dz) + Math.Abs(b.Y - a.Y) * 8;
            if (MapGrid.Dirs[dirA].x * dx + MapGrid.Dirs[dirA].z * dz < 0) score += AwayDoorPenalty;
            if (MapGrid.Dirs[dirB].x * dx + MapGrid.Dirs[dirB].z * dz > 0) score += AwayDoorPenalty;
            return score;
        }

        bool CloseLoop(MapSchemeEdge edge)
        {
            // Both ends must already be placed; the corridor may use up to LoopCorridorMaxCells
            // cells and six door pairs.
            var from = _nodePlacement[edge.A];
            var to = _nodePlacement[edge.B];
            if (from < 0 || to < 0) return false;
            if (!ConnectPlacements(from, to, _settings.LoopCorridorMaxCells, MapConnectionKind.Loop, 6)) return false;
            _loops++;
            return true;
        }

        // connect two placed pieces with a corridor, by a piece or by a split
        bool ConnectPlacements(int from, int to, int maxCells, MapConnectionKind kind, int maxPairs)
        {
            // Finds a corridor between free doors into _path. If its walk length reaches
            // SplitCorridorCells, it tries to replace it with a split room. A required link whose
            // split fails lays the long corridor anyway, while an optional one gives up. On
            // success the two placements are recorded as a room link.
            if (!FindLink(from, to, maxCells, maxPairs, out var doorFrom, out var doorTo)) return false;
            // split long corridors so big dungeons get more rooms: a room
            // piece between them, connected by two short corridors
            if (_settings.SplitCorridorCells > 0 && PathWalk(_path) >= _settings.SplitCorridorCells)
            {
                if (TrySplit(from, to, kind)) return true;
                if (_optional) return false;
            }
            CommitCorridor(doorFrom, doorTo, kind);
            _roomLinks.Add(new Vector2Int(from, to));
            return true;
        }

        // finds the cheapest corridor between two unused doors through
        // corridor pieces, leaves it in _path
        bool FindLink(int from, int to, int maxCells, int maxPairs, out MapDoorRef doorFrom, out MapDoorRef doorTo)
        {
            // Pairs every free door of from with every free door of to of the same standard,
            // scores the pairs by key distance plus 8 per floor, 2 less when the doors point in
            // opposite directions, and sorts them. The best maxPairs pairs are searched in order.
            // After the first success each search is limited to one cell fewer than the best so
            // far, and searching stops once a path is within 2 cells of the heuristic. The winner
            // is copied back into _path, since each search overwrites it.
            doorFrom = default;
            doorTo = default;
            _pairs.Clear();
            var index = 0;
            for (var a = 0; a < _doorUsed[from].Length; a++)
            {
                if (_doorUsed[from][a]) continue;
                GetDoor(from, a, out var cellA, out var dirA, out var stdA);
                var keyA = MapGrid.KeyOf(cellA, dirA, _widths[stdA]);
                for (var b = 0; b < _doorUsed[to].Length; b++)
                {
                    if (_doorUsed[to][b]) continue;
                    GetDoor(to, b, out var cellB, out var dirB, out var stdB);
                    if (stdB != stdA) continue;
                    var keyB = MapGrid.KeyOf(cellB, dirB, _widths[stdB]);
                    var score = Math.Abs(keyA.X - keyB.X) + Math.Abs(keyA.Z - keyB.Z) + Math.Abs(keyA.Y - keyB.Y) * 8;
                    var facing = MapGrid.Dirs[dirA].x * MapGrid.Dirs[dirB].x + MapGrid.Dirs[dirA].z * MapGrid.Dirs[dirB].z;
                    if (facing < 0) score -= 2;
                    _pairs.Add(new DoorPair { From = new MapDoorRef(from, a), To = new MapDoorRef(to, b), Score = score, Index = index++ });
                }
            }
            _pairs.Sort(ByPairScore);

            var bestCells = int.MaxValue;
            var bestPair = -1;
            var tries = Math.Min(maxPairs, _pairs.Count);
            for (var t = 0; t < tries; t++)
            {
                var pair = _pairs[t];
                GetDoor(pair.From.Placement, pair.From.Door, out var cellA, out var dirA, out var stdA);
                GetDoor(pair.To.Placement, pair.To.Door, out var cellB, out var dirB, out var stdB);
                var width = _widths[stdA];
                var keyA = MapGrid.KeyOf(cellA, dirA, width);
                var keyB = MapGrid.KeyOf(cellB, dirB, width);
                // With a first path of 20 cells, later pairs are searched with a limit of 19, so
                // only strictly shorter paths replace it.
                var limit = bestPair < 0 ? maxCells : Math.Min(maxCells, bestCells - 1);
                if (!FindCorridor(keyA, dirA, stdA, keyB, dirB, limit)) continue;
                var cells = PathCells();
                bestCells = cells;
                bestPair = t;
                _bestPath.Clear();
                _bestPath.AddRange(_path);
                if (cells <= Heuristic(keyA, keyB, stdA) + 2) break;
            }
            if (bestPair < 0) return false;
            _path.Clear();
            _path.AddRange(_bestPath);
            doorFrom = _pairs[bestPair].From;
            doorTo = _pairs[bestPair].To;
            return true;
        }

        // turns the corridor in _path into two links through a new room.
        // The room is placed halfway along the corridor, two links connect
        // it, and the original corridor is thrown away
        readonly HashSet<Vector3Int> _reserved = new HashSet<Vector3Int>();
        /// <summary>
        /// The corridor that was in _path when TrySplit was called, restored if no split works.
        /// </summary>
        readonly List<Step> _splitOriginal = new List<Step>();
        readonly List<Step> _splitFirst = new List<Step>();
        readonly List<Step> _splitSecond = new List<Step>();
        readonly List<Sample> _splitSamples = new List<Sample>();
        /// <summary>
        /// Pairs of placements joined by a link, direct or by corridor; RoomDistances walks these.
        /// </summary>
        readonly List<Vector2Int> _roomLinks = new List<Vector2Int>();

        bool TrySplit(int from, int to, MapConnectionKind kind)
        {
            // Places a room near the middle of the corridor in _path and links it to both ends
            // with corridors of at most SplitCorridorCells - 1 cells each. Up to eight of the best
            // samples of room-role pieces with two or more doors are tried. Each is committed
            // unoccupied, with its cells reserved so neither half runs through it. On success the
            // room becomes a scheme node and both halves are committed; otherwise _path is
            // restored for the caller.
            _splitOriginal.Clear();
            _splitOriginal.AddRange(_path);
            var middle = PathMiddle(_splitOriginal);
            var half = Math.Max(1, _settings.SplitCorridorCells - 1);

            _pool.Clear();
            CollectRooms(MapRoomRoles.Room, 2, _pool);

            _splitSamples.Clear();
            for (var i = 0; i < _settings.RoomSamples && _pool.Count > 0; i++)
            {
                var piece = PickWeighted(_pool);
                var rot = _rng.Range(0, 4);
                var def = _pieces[piece];
                var r = def.Rotations[rot];
                var offset = OffsetFor(r, middle) + new Vector3Int(_rng.Range(-2, 3), 0, _rng.Range(-2, 3));
                if (!FitsFree(r, offset)) continue;
                _splitSamples.Add(new Sample { Piece = piece, Rotation = rot, Offset = offset, Score = Score(r, offset, middle) + _rng.Range(0, 4), Index = i });
            }
            _splitSamples.Sort(BySampleScore);

            var tries = Math.Min(SplitTries, _splitSamples.Count);
            for (var t = 0; t < tries; t++)
            {
                var sample = _splitSamples[t];
                var r = _pieces[sample.Piece].Rotations[sample.Rotation];
                var placement = Commit(sample.Piece, sample.Rotation, sample.Offset, node: -1, occupy: false);
                foreach (var cell in r.Cells) _reserved.Add(cell + sample.Offset);

                var ok = FindLink(from, placement, half, OptionalPairs, out var firstFrom, out var firstTo);
                var secondFrom = default(MapDoorRef);
                var secondTo = default(MapDoorRef);
                if (ok)
                {
                    _splitFirst.Clear();
                    _splitFirst.AddRange(_path);
                    ReservePath(_splitFirst);
                    // The door the first half ends at is marked used only for the second search,
                    // so the second half leaves the room by another door; Connect sets it for good
                    // below.
                    _doorUsed[placement][firstTo.Door] = true;
                    ok = FindLink(placement, to, half, OptionalPairs, out secondFrom, out secondTo);
                    _doorUsed[placement][firstTo.Door] = false;
                }
                // Reservations only steer these searches and are dropped before anything is
                // committed.
                _reserved.Clear();

                if (!ok)
                {
                    Uncommit(placement);
                    continue;
                }

                _splitSecond.Clear();
                _splitSecond.AddRange(_path);
                var p = _placements[placement];
                p.Node = AddSplitNode(from, to, middle);
                _placements[placement] = p;
                _nodePlacement[p.Node] = placement;
                Occupy(placement);

                // CommitCorridor empties _path, so each half is loaded into it just before its own
                // commit.
                _path.Clear();
                _path.AddRange(_splitFirst);
                CommitCorridor(firstFrom, firstTo, kind);
                _path.AddRange(_splitSecond);
                CommitCorridor(secondFrom, secondTo, kind);
                _roomLinks.Add(new Vector2Int(from, placement));
                _roomLinks.Add(new Vector2Int(placement, to));
                _splits++;
                return true;
            }

            _path.Clear();
            _path.AddRange(_splitOriginal);
            return false;
        }

        // split pieces become nodes between their neighbours, so extra links
        // keep using them
        int AddSplitNode(int from, int to, Vector3Int target)
        {
            // Adds a room-role node targeted at the corridor middle, with from's node as parent
            // and degree 2. Its two edges are not marked as loops, so TryLayout's loop pass skips
            // them. _nodePlacement grows with four spare slots set to -1.
            var fromNode = _placements[from].Node;
            var toNode = _placements[to].Node;
            var id = _scheme.Nodes.Count;
            _scheme.Nodes.Add(new MapSchemeNode { Role = MapRoomRoles.Room, Target = target, Parent = fromNode, Degree = 2 });
            _scheme.Edges.Add(new MapSchemeEdge { A = fromNode, B = id });
            _scheme.Edges.Add(new MapSchemeEdge { A = id, B = toNode });
            if (_nodePlacement.Length < _scheme.Nodes.Count)
            {
                var old = _nodePlacement.Length;
                Array.Resize(ref _nodePlacement, _scheme.Nodes.Count + 4);
                for (var i = old; i < _nodePlacement.Length; i++) _nodePlacement[i] = -1;
            }
            return id;
        }

        // the cells of the first half of a split are kept out of the search
        // for the second half
        void ReservePath(List<Step> path)
        {
            // Every cell of every step goes into _reserved, which FitsSearch checks.
            foreach (var step in path)
            {
                var r = _pieces[step.Piece].Rotations[step.Rotation];
                foreach (var cell in r.Cells) _reserved.Add(cell + step.Offset);
            }
        }

        int PathWalk(List<Step> path)
        {
            // Sum of walk lengths, the length that SplitCorridorCells is compared against.
            var total = 0;
            foreach (var step in path) total += _walkLength[step.Piece];
            return total;
        }

        // the cell of the piece that sits in the middle of a corridor
        Vector3Int PathMiddle(List<Step> path)
        {
            // Returns the first cell of the first step at which the walked length reaches half the
            // total. Walk lengths 2, 3 and 4 total 9, and after the second step 5 × 2 = 10 ≥ 9, so
            // the second step's cell is the middle.
            var total = PathWalk(path);
            var walked = 0;
            foreach (var step in path)
            {
                walked += _walkLength[step.Piece];
                if (walked * 2 < total) continue;
                return _pieces[step.Piece].Rotations[step.Rotation].Cells[0] + step.Offset;
            }
            var last = path[path.Count - 1];
            return _pieces[last.Piece].Rotations[last.Rotation].Cells[0] + last.Offset;
        }

        static int WalkLength(MapPieceDef piece, int width)
        {
            // Cells stacked on several floors share one ground column. A flat piece two wide and
            // four long has 8 columns, which gives 4 at width 2; the result is never below 1.
            var cells = new HashSet<Vector2Int>();
            foreach (var c in piece.Cells) cells.Add(new Vector2Int(c.x, c.z));
            return Math.Max(1, cells.Count / Math.Max(1, width));
        }

        int PickWeighted(List<int> pool)
        {
            // Weighted draw in which weights below 1 count as 1.
            var total = 0;
            foreach (var i in pool) total += Math.Max(1, _pieces[i].Weight);
            var pick = _rng.Range(0, total);
            foreach (var i in pool)
            {
                pick -= Math.Max(1, _pieces[i].Weight);
                if (pick < 0) return i;
            }
            return pool[pool.Count - 1];
        }

        int PathCells()
        {
            // Cell count of the path in _path, stair cells included; this is the measure FindLink
            // compares.
            var total = 0;
            foreach (var step in _path) total += _pieces[step.Piece].Rotations[step.Rotation].Cells.Length;
            return total;
        }

        // ---------------------------------------------------------------
        // doors that face each other with nothing between
        // ---------------------------------------------------------------

        void ConnectTouching()
        {
            // Walks all placements' free doors in order, keeping the first free door seen at each
            // key. A later free door at the same key, pointing the opposite way with the same
            // standard, is connected to it and the key is freed. A later door that does not match
            // is left unrecorded.
            var open = new Dictionary<DoorKey, MapDoorRef>();
            for (var p = 0; p < _placements.Count; p++)
            {
                for (var d = 0; d < _doorUsed[p].Length; d++)
                {
                    if (_doorUsed[p][d]) continue;
                    GetDoor(p, d, out var cell, out var dir, out var standard);
                    var key = MapGrid.KeyOf(cell, dir, _widths[standard]);
                    if (open.TryGetValue(key, out var other))
                    {
                        GetDoor(other.Placement, other.Door, out _, out var otherDir, out var otherStd);
                        if (otherDir == MapGrid.Opposite(dir) && otherStd == standard)
                        {
                            Connect(other, new MapDoorRef(p, d), MapConnectionKind.Touching);
                            _roomLinks.Add(new Vector2Int(other.Placement, p));
                            open.Remove(key);
                            _touching++;
                        }
                    }
                    else
                    {
                        open[key] = new MapDoorRef(p, d);
                    }
                }
            }
        }

        // link dead end rooms to nearby rooms
        void LinkDeadEnds()
        {
            // A dead end is a room placement with exactly one used door and some free door. For
            // each, candidate rooms must be at least two links away or unreachable, have a free
            // door, and lie within ExtraLinkMaxCells by bounding-box gap. They are ranked by gap ×
            // 4 plus 0-3 random points, and the first of the best three that links is kept. Rooms
            // added by splits during the pass lie beyond count and are not visited.
            var count = _placements.Count;
            var dist = new int[count];
            for (var d = 0; d < count; d++)
            {
                if (_placements[d].Node < 0 || UsedDoors(d) != 1 || FreeDoors(d) == 0) continue;
                RoomDistances(d, dist);
                _roomPairs.Clear();
                for (var o = 0; o < count; o++)
                {
                    if (o == d || _placements[o].Node < 0 || FreeDoors(o) == 0 || dist[o] < 2) continue;
                    var gap = Gap(d, o);
                    if (gap > _settings.ExtraLinkMaxCells) continue;
                    _roomPairs.Add(new RoomPair { A = d, B = o, Score = gap * 4 + _rng.Range(0, 4), Index = o });
                }
                _roomPairs.Sort(ByRoomPairScore);
                var tries = Math.Min(3, _roomPairs.Count);
                for (var t = 0; t < tries; t++)
                {
                    if (!ConnectPlacements(d, _roomPairs[t].B, _settings.ExtraLinkMaxCells, MapConnectionKind.Loop, OptionalPairs)) continue;
                    _extraLinks++;
                    break;
                }
            }
        }

        // extra links between nearby rooms that are far apart by walking
        void AddExtraLinks(int count)
        {
            // Ranks all pairs of room placements with free doors whose gap is within
            // ExtraLinkMaxCells, by gap × 4 plus up to 7 random points. Pairs are then linked in
            // that order until count links are made or count × ExtraLinkTries pairs have been
            // tried.
            if (count <= 0) return;
            var n = _placements.Count;
            var dist = new int[n];
            _roomPairs.Clear();
            var index = 0;
            for (var a = 0; a < n; a++)
            {
                if (_placements[a].Node < 0 || FreeDoors(a) == 0) continue;
                for (var b = a + 1; b < n; b++)
                {
                    if (_placements[b].Node < 0 || FreeDoors(b) == 0) continue;
                    var gap = Gap(a, b);
                    if (gap > _settings.ExtraLinkMaxCells) continue;
                    _roomPairs.Add(new RoomPair { A = a, B = b, Score = gap * 4 + _rng.Range(0, 8), Index = index++ });
                }
            }
            _roomPairs.Sort(ByRoomPairScore);

            // Pairs must already be this many links apart, so a new link closes a loop of at least
            // ExtraLinkMinLoop rooms: a minimum of 5 needs 4 links. Never below 2, which keeps
            // direct neighbours out.
            var need = Math.Max(2, _settings.ExtraLinkMinLoop - 1);
            var seen = 0;
            var tries = count * ExtraLinkTries;
            for (var t = 0; t < _roomPairs.Count && count > 0 && seen < tries; t++)
            {
                var pair = _roomPairs[t];
                // Earlier links in this loop may have used the last free door and have changed the
                // link graph, so both checks are redone for each pair.
                if (FreeDoors(pair.A) == 0 || FreeDoors(pair.B) == 0) continue;
                RoomDistances(pair.A, dist);
                if (dist[pair.B] < need) continue;
                seen++;
                if (!ConnectPlacements(pair.A, pair.B, _settings.ExtraLinkMaxCells, MapConnectionKind.Loop, OptionalPairs)) continue;
                _extraLinks++;
                count--;
            }
        }

        // number of room links between rooms
        readonly List<int> _queue = new List<int>();

        void RoomDistances(int from, int[] into)
        {
            // Breadth-first search over _roomLinks from from. It writes link counts into into, and
            // int.MaxValue for rooms not reached, scanning all links for each queue entry.
            for (var i = 0; i < into.Length; i++) into[i] = int.MaxValue;
            into[from] = 0;
            _queue.Clear();
            _queue.Add(from);
            for (var q = 0; q < _queue.Count; q++)
            {
                var room = _queue[q];
                foreach (var link in _roomLinks)
                {
                    int other;
                    if (link.x == room) other = link.y;
                    else if (link.y == room) other = link.x;
                    else continue;
                    // Rooms with an index beyond into, such as split rooms added after it was
                    // sized, are skipped.
                    if (other >= into.Length || into[other] != int.MaxValue) continue;
                    into[other] = into[room] + 1;
                    _queue.Add(other);
                }
            }
        }

        // open cells between two placements, 0 when they already touch
        int Gap(int a, int b)
        {
            // Works on the bounding boxes. In x and z it counts the empty cells between them, so
            // boxes on adjacent cells give 0; in y it takes the floor distance, weighted by 3.
            // Boxes over x 0-3 and x 6-8 give 2, and rooms one floor apart add 3.
            var pa = _placements[a];
            var pb = _placements[b];
            var ra = _pieces[pa.Piece].Rotations[pa.Rotation];
            var rb = _pieces[pb.Piece].Rotations[pb.Rotation];
            var minA = ra.Min + pa.Offset;
            var maxA = ra.Max + pa.Offset;
            var minB = rb.Min + pb.Offset;
            var maxB = rb.Max + pb.Offset;
            var gapX = Math.Max(0, Math.Max(minA.x - maxB.x, minB.x - maxA.x) - 1);
            var gapZ = Math.Max(0, Math.Max(minA.z - maxB.z, minB.z - maxA.z) - 1);
            var gapY = Math.Max(0, Math.Max(minA.y - maxB.y, minB.y - maxA.y));
            return gapX + gapZ + gapY * 3;
        }

        int UsedDoors(int placement)
        {
            // Number of the placement's doors already connected.
            var n = 0;
            foreach (var u in _doorUsed[placement]) if (u) n++;
            return n;
        }

        int FreeDoors(int placement) => _doorUsed[placement].Length - UsedDoors(placement);

        List<int> PickPieces(int node, int count)
        {
            // Builds the pool of room pieces for the node's role and degree, falling back first to
            // plain rooms and then to any role. It draws up to count of them by weight without
            // replacement, so the result can be shorter than count, or empty.
            var n = _scheme.Nodes[node];
            _pool.Clear();
            CollectRooms(n.Role, n.Degree, _pool);
            if (_pool.Count == 0 && n.Role != MapRoomRoles.Room) CollectRooms(MapRoomRoles.Room, n.Degree, _pool);
            if (_pool.Count == 0) CollectRooms(MapRoomRoles.None, n.Degree, _pool);

            var result = new List<int>(count);
            while (result.Count < count && _pool.Count > 0)
            {
                var total = 0;
                foreach (var i in _pool) total += Math.Max(1, _pieces[i].Weight);
                var pick = _rng.Range(0, total);
                for (var i = 0; i < _pool.Count; i++)
                {
                    pick -= Math.Max(1, _pieces[_pool[i]].Weight);
                    if (pick < 0)
                    {
                        result.Add(_pool[i]);
                        _pool.RemoveAt(i);
                        break;
                    }
                }
            }
            return result;
        }

        void CollectRooms(MapRoomRoles role, int degree, List<int> into)
        {
            // Keeps room pieces with positive weight, any of the role flags (None matches all) and
            // at least degree doors. A piece is dropped once it reaches a set MaxCount in this
            // attempt, or if it is taller than the floors available.
            for (var i = 0; i < _pieces.Count; i++)
            {
                var piece = _pieces[i];
                if (piece.Kind != MapPieceKind.Room || piece.Weight <= 0) continue;
                if (role != MapRoomRoles.None && (piece.Roles & role) == 0) continue;
                if (piece.Doors.Length < degree) continue;
                if (piece.MaxCount > 0 && _pieceCounts[i] >= piece.MaxCount) continue;
                var bounds = piece.Rotations[0];
                if (bounds.Max.y - bounds.Min.y + 1 > _maxFloors) continue;
                into.Add(i);
            }
        }

        // ---------------------------------------------------------------
        // corridor search
        // ---------------------------------------------------------------

        bool FindCorridor(DoorKey fromKey, int fromDir, int standard, DoorKey toKey, int toDir, int maxCells)
        {
            // A* over door keys. A state is a key plus the direction of the door that would leave
            // it. Each expansion places a corridor piece through the cell across that key, entered
            // by either of its doors, and moves to its other door. Cost counts cells, TurnCost per
            // change of direction and StairCost per change of floor. The goal is toKey reached by
            // a door facing toDir's door.
            _path.Clear();
            var need = MapGrid.Opposite(toDir);
            // The two doors already meet, so an empty path links them.
            if (fromKey.Equals(toKey) && fromDir == need) return true;

            var corridors = _corridors[standard];
            if (corridors.Count == 0) return false;

            var width = _widths[standard];
            // The search box is the occupied bounds stretched to both ends (keys halved into
            // cells), plus maxCells / 2 + 4 cells on each side: a limit of 40 cells gives a margin
            // of 24.
            var slack = maxCells / 2 + 4;
            var centerA = new Vector3Int(FloorDiv(fromKey.X, 2), 0, FloorDiv(fromKey.Z, 2));
            var centerB = new Vector3Int(FloorDiv(toKey.X, 2), 0, FloorDiv(toKey.Z, 2));
            var lo = Vector3Int.Min(Vector3Int.Min(_min, centerA), centerB) - new Vector3Int(slack, 0, slack);
            var hi = Vector3Int.Max(Vector3Int.Max(_max, centerA), centerB) + new Vector3Int(slack, 0, slack);

            _nodes.Clear();
            _heap.Clear();
            _bestCost.Clear();
            var start = new SearchNode { Key = fromKey, Dir = fromDir, G = 0, F = Heuristic(fromKey, toKey, standard), Cells = 0, Run = 0, Parent = -1, Step = new Step { Piece = -1 } };
            // An unreachable heuristic, such as a floor change with no stair piece, or one already
            // over the cell limit, fails at once.
            if (start.F == int.MaxValue || start.F > maxCells) return false;
            var maxStraight = _settings.MaxStraightCells;
            _nodes.Add(start);
            _bestCost[(fromKey, fromDir)] = 0;
            Push(0);

            while (_heap.Count > 0)
            {
                var index = Pop();
                var node = _nodes[index];
                if (node.Key.Equals(toKey) && node.Dir == need) return BuildPath(index);
                // A popped node whose state has since been reached more cheaply is dropped.
                if (_bestCost.TryGetValue((node.Key, node.Dir | (node.Run << 2)), out var known) && known < node.G) continue;
                // Checked before each expansion against all nodes created so far; the search stops
                // once the list reaches _searchBudget.
                if (_nodes.Count >= _searchBudget) break;

                var runDir = MapGrid.Opposite(node.Dir);
                var cellA = MapGrid.CellOf(node.Key, runDir, width);
                for (var c = 0; c < corridors.Count; c++)
                {
                    var piece = corridors[c];
                    var def = _pieces[piece];
                    for (var d = 0; d < 2; d++)
                    {
                        // The rotation that turns door d to face back along runDir, taken mod 4 as
                        // in TryDirect.
                        var rotation = runDir - def.Doors[d].Dir & 3;
                        var rot = def.Rotations[rotation];
                        var cellsUsed = node.Cells + rot.Cells.Length;
                        if (cellsUsed > maxCells) continue;
                        var offset = cellA - rot.DoorCells[d];
                        if (!FitsSearch(rot, offset, lo, hi)) continue;
                        var other = 1 - d;
                        var cellB = rot.DoorCells[other] + offset;
                        var dirB = rot.DoorDirs[other];
                        var keyB = MapGrid.KeyOf(cellB, dirB, width);
                        var heur = Heuristic(keyB, toKey, standard);
                        if (heur == int.MaxValue || cellsUsed + heur > maxCells) continue;

                        var run = 0;
                        // Continuing in the same direction adds the piece's straight length to the
                        // run, and a turn restarts it at 0. A run already under way may not pass
                        // MaxStraightCells, though a first piece longer than that is allowed. With
                        // MaxStraightCells 0, runs are not tracked.
                        if (maxStraight > 0 && dirB == node.Dir)
                        {
                            run = node.Run + _straightLength[piece];
                            if (node.Run > 0 && run > maxStraight) continue;
                        }
                        var cost = node.G + rot.Cells.Length;
                        if (dirB != node.Dir) cost += _settings.TurnCost;
                        // Compares the floors of the entry and exit door cells.
                        if (cellB.y != cellA.y) cost += _settings.StairCost;

                        // The run is packed above the two direction bits, so dir 3 with run 5 is 3
                        // | 20 = 23, and states that differ in run are kept apart.
                        if (_bestCost.TryGetValue((keyB, dirB | (run << 2)), out var best) && best <= cost) continue;
                        _bestCost[(keyB, dirB | (run << 2))] = cost;
                        _nodes.Add(new SearchNode { Key = keyB, Dir = dirB, G = cost, F = cost + heur, Cells = cellsUsed, Run = run, Parent = index, Step = new Step { Piece = piece, Rotation = rotation, Offset = offset, Entry = d } });
                        Push(_nodes.Count - 1);
                    }
                }
            }
            return false;
        }

        int Heuristic(DoorKey from, DoorKey to, int standard)
        {
            // A lower bound in cells: half the key distance in x and z or, with a floor change, at
            // least floors × the standard's cells per floor. For dx 10 and dz 6 it gives 8, and
            // two floors at 3 cells per floor give max(8, 6) = 8. It is int.MaxValue when floors
            // differ and the standard has no stairs.
            var span = (Math.Abs(from.X - to.X) + Math.Abs(from.Z - to.Z)) / 2;
            var floors = Math.Abs(from.Y - to.Y);
            if (floors == 0) return span;
            var perFloor = _stairCellsPerFloor[standard];
            if (perFloor == int.MaxValue) return int.MaxValue;
            return Math.Max(span, floors * perFloor);
        }

        bool BuildPath(int index)
        {
            // Follows Parent links from the goal back to the start node, whose Step is not a
            // piece, then reverses the list to run from the first door to the second. The search
            // never checks a path against its own pieces, so a path that overlaps itself is
            // rejected here and the search reports failure.
            _path.Clear();
            while (index >= 0 && _nodes[index].Parent >= 0)
            {
                _path.Add(_nodes[index].Step);
                index = _nodes[index].Parent;
            }
            _path.Reverse();
            // A path may not cross itself.
            _pathCells.Clear();
            foreach (var step in _path)
            {
                var cells = _pieces[step.Piece].Rotations[step.Rotation].Cells;
                foreach (var c in cells)
                {
                    if (_pathCells.Add(c + step.Offset)) continue;
                    _path.Clear();
                    return false;
                }
            }
            return true;
        }

        // ---------------------------------------------------------------
        // min-heap on F, ties go to the older node, so results are stable
        // ---------------------------------------------------------------

        void Push(int node)
        {
            // Appends the node, then sifts it up while it sorts before its parent.
            _heap.Add(node);
            var i = _heap.Count - 1;
            while (i > 0)
            {
                var parent = (i - 1) >> 1;
                if (!Less(_heap[i], _heap[parent])) break;
                (_heap[i], _heap[parent]) = (_heap[parent], _heap[i]);
                i = parent;
            }
        }

        int Pop()
        {
            // Removes and returns the root. The last entry moves to the root and sifts down toward
            // the smaller child. Needs a non-empty heap.
            var top = _heap[0];
            var last = _heap.Count - 1;
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            var i = 0;
            while (true)
            {
                var left = i * 2 + 1;
                if (left >= _heap.Count) break;
                var right = left + 1;
                var best = right < _heap.Count && Less(_heap[right], _heap[left]) ? right : left;
                if (!Less(_heap[best], _heap[i])) break;
                (_heap[i], _heap[best]) = (_heap[best], _heap[i]);
                i = best;
            }
            return top;
        }

        bool Less(int a, int b)
        {
            var fa = _nodes[a].F;
            var fb = _nodes[b].F;
            // Equal F goes to the lower index, which is the node created first.
            return fa == fb ? a < b : fa < fb;
        }

        bool FitsSearch(MapPieceRotation rot, Vector3Int offset, Vector3Int min, Vector3Int max)
        {
            // The full test for search pieces: inside the floor range and the search box, and
            // clear of occupied, blocked and reserved cells.
            foreach (var cell in rot.Cells)
            {
                var c = cell + offset;
                if (c.y < 0 || c.y >= _maxFloors) return false;
                if (c.x < min.x || c.x > max.x || c.z < min.z || c.z > max.z) return false;
                if (_occupied.Contains(c) || _blocked.Contains(c) || _reserved.Contains(c)) return false;
            }
            return true;
        }

        bool Fits(MapPieceRotation rot, Vector3Int offset)
        {
            // Checks only the floor range and occupied cells; used to place rooms when no link is
            // in progress.
            foreach (var cell in rot.Cells)
            {
                var c = cell + offset;
                if (c.y < 0 || c.y >= _maxFloors) return false;
                if (_occupied.Contains(c)) return false;
            }
            return true;
        }

        bool FitsFree(MapPieceRotation rot, Vector3Int offset)
        {
            // Also avoids _blocked, so a split room cannot take the cells of the room TryCorridor
            // is linking.
            foreach (var cell in rot.Cells)
            {
                var c = cell + offset;
                if (c.y < 0 || c.y >= _maxFloors) return false;
                if (_occupied.Contains(c) || _blocked.Contains(c)) return false;
            }
            return true;
        }

        bool HasOpenFront(int pieceIndex, MapPieceRotation rot, Vector3Int offset)
        {
            // True when at least one door has all its width cells in front clear of occupied
            // cells, so a corridor can leave through it.
            var def = _pieces[pieceIndex];
            for (var d = 0; d < def.Doors.Length; d++)
            {
                var cell = rot.DoorCells[d] + offset;
                var dir = rot.DoorDirs[d];
                var width = _widths[def.Doors[d].Standard];
                var free = true;
                for (var w = 0; w < width && free; w++)
                {
                    var front = MapGrid.FrontCell(cell, dir, w);
                    if (_occupied.Contains(front)) free = false;
                }
                if (free) return true;
            }
            return false;
        }

        Vector3Int OffsetFor(MapPieceRotation rot, Vector3Int target)
        {
            // Centers the piece's x and z bounds on the target: bounds 0 to 3 give center
            // FloorDiv(4, 2) = 2, so the piece spans target - 2 to target + 1.
            var x = target.x - FloorDiv(rot.Min.x + rot.Max.x + 1, 2);
            var z = target.z - FloorDiv(rot.Min.z + rot.Max.z + 1, 2);
            // all floors of the piece stay inside the world
            var low = -rot.Min.y;
            var high = _maxFloors - 1 - rot.Max.y;
            // The piece's bottom floor goes to the target floor, clamped so every floor stays
            // within 0 to _maxFloors - 1; a two-floor piece with target floor 2 and 3 floors is
            // lowered to 1. A piece taller than the world gets the lowest offset and then fails
            // the fit test.
            var y = high < low ? low : Mathf.Clamp(target.y - rot.Min.y, low, high);
            return new Vector3Int(x, y, z);
        }

        static int Score(MapPieceRotation rot, Vector3Int offset, Vector3Int target)
        {
            // Distance from the piece's center to the target in doubled units, so even widths
            // compare exactly, plus 8 per floor. Bounds 0 to 3 at offset 5 give 14 against 2 × 6 +
            // 1 = 13 for target 6, a score of 1.
            var x = rot.Min.x + rot.Max.x + 1 + 2 * offset.x;
            var z = rot.Min.z + rot.Max.z + 1 + 2 * offset.z;
            var y = rot.Min.y + offset.y;
            return Math.Abs(x - (2 * target.x + 1)) + Math.Abs(z - (2 * target.z + 1)) + Math.Abs(y - target.y) * 8;
        }

        /// <summary>
        /// Rounds toward negative infinity for positive b: -3 / 2 gives -2, where integer division
        /// gives -1.
        /// </summary>
        static int FloorDiv(int a, int b) => a >= 0 ? a / b : -((-a + b - 1) / b);

        /// <summary>
        /// Ties are broken by Index, so the order does not depend on List.Sort, which is not
        /// stable.
        /// </summary>
        static readonly Comparison<Sample> BySampleScore = (a, b) => a.Score != b.Score ? a.Score.CompareTo(b.Score) : a.Index.CompareTo(b.Index);
        static readonly Comparison<DoorPair> ByPairScore = (a, b) => a.Score != b.Score ? a.Score.CompareTo(b.Score) : a.Index.CompareTo(b.Index);
        static readonly Comparison<RoomPair> ByRoomPairScore = (a, b) => a.Score != b.Score ? a.Score.CompareTo(b.Score) : a.Index.CompareTo(b.Index);

        // ---------------------------------------------------------------
        // commit
        // ---------------------------------------------------------------

        int Commit(int pieceIndex, int rotation, Vector3Int offset, int node, bool occupy = true)
        {
            // Appends the placement with fresh door flags, counts it for MaxCount and maps node to
            // it when node ≥ 0. With occupy false its cells stay free until Occupy is called,
            // which TryCorridor and TrySplit rely on while linking a room.
            _placements.Add(new MapPlacement { Piece = pieceIndex, Rotation = rotation, Offset = offset, Node = node });
            _doorUsed.Add(new bool[_pieces[pieceIndex].Doors.Length]);
            _pieceCounts[pieceIndex]++;
            if (node >= 0) _nodePlacement[node] = _placements.Count - 1;
            var placement = _placements.Count - 1;
            if (occupy) Occupy(placement);
            return placement;
        }

        void Occupy(int placementIndex)
        {
            // Marks the cells as taken, grows the bounds and adds corridor cells to the total that
            // Fill reports.
            var placement = _placements[placementIndex];
            var def = _pieces[placement.Piece];
            var rot = def.Rotations[placement.Rotation];
            foreach (var cell in rot.Cells)
            {
                var c = cell + placement.Offset;
                _occupied.Add(c);
                _min = Vector3Int.Min(_min, c);
                _max = Vector3Int.Max(_max, c);
            }
            if (def.Kind == MapPieceKind.Corridor) _corridorCells += rot.Cells.Length;
        }

        void Uncommit(int placementIndex)
        {
            // Undoes Commit for a placement that was never occupied: its count, node mapping,
            // placement and flags are removed, but cells and bounds are left as they are. Removing
            // by index shifts later placements, so callers remove only the last one.
            var placement = _placements[placementIndex];
            _pieceCounts[placement.Piece]--;
            if (placement.Node >= 0) _nodePlacement[placement.Node] = -1;
            _placements.RemoveAt(placementIndex);
            _doorUsed.RemoveAt(placementIndex);
        }

        void CommitCorridor(MapDoorRef from, MapDoorRef to, MapConnectionKind kind)
        {
            // Commits each step as a corridor placement and chains the connections: from joins the
            // first step's entry door, each step's other door joins the next step, and the last
            // joins to. An empty path joins from to to directly. _path is emptied afterwards.
            var prev = from;
            foreach (var step in _path)
            {
                var index = Commit(step.Piece, step.Rotation, step.Offset, node: -1);
                Connect(prev, new MapDoorRef(index, step.Entry), kind);
                prev = new MapDoorRef(index, 1 - step.Entry);
            }
            Connect(prev, to, kind);
            _path.Clear();
        }

        void Connect(MapDoorRef a, MapDoorRef b, MapConnectionKind kind)
        {
            // Marking both doors used removes them from every later door search and from the caps.
            _doorUsed[a.Placement][a.Door] = true;
            _doorUsed[b.Placement][b.Door] = true;
            _connections.Add(new MapConnection { A = a, B = b, Kind = kind });
        }

        void GetDoor(int placementIndex, int door, out Vector3Int cell, out int dir, out int standard)
        {
            var placement = _placements[placementIndex];
            var def = _pieces[placement.Piece];
            GetDoor(def, placement, door, out cell, out dir);
            standard = def.Doors[door].Standard;
        }

        void Fill(MapLayout layout)
        {
            // Copies the attempt's result, on failure as well. The shift moves the start room's x
            // and z center onto the origin, computed as in OffsetFor, and leaves floors alone; it
            // is applied to placements, scheme targets and bounds. Every door still unused is
            // listed as a cap.
            layout.Scheme = _scheme;
            layout.Placements.Clear();
            layout.Connections.Clear();
            layout.Caps.Clear();
            layout.LoopCount = _loops;
            layout.ExtraLinkCount = _extraLinks;
            layout.TouchingCount = _touching;
            layout.CorridorCells = _corridorCells;
            layout.SplitCount = _splits;
            // -1 when the start room was never placed; the shift then stays zero.
            layout.StartPlacement = _nodePlacement != null && _nodePlacement.Length > 0 ? _nodePlacement[0] : -1;
            // move the start room onto the origin
            var shift = Vector3Int.zero;
            if (layout.StartPlacement >= 0)
            {
                var startPlacement = _placements[layout.StartPlacement];
                var startRot = _pieces[startPlacement.Piece].Rotations[startPlacement.Rotation];
                shift = new Vector3Int(-(FloorDiv(startRot.Min.x + startRot.Max.x + 1, 2) + startPlacement.Offset.x), 0, -(FloorDiv(startRot.Min.z + startRot.Max.z + 1, 2) + startPlacement.Offset.z));
            }
            layout.Placements.AddRange(_placements);
            for (var i = 0; i < layout.Placements.Count; i++)
            {
                var p = layout.Placements[i];
                p.Offset += shift;
                layout.Placements[i] = p;
            }
            // Nodes are shifted in the scheme itself, which the layout shares.
            if (_scheme != null) foreach (var node in _scheme.Nodes) node.Target += shift;
            layout.Connections.AddRange(_connections);
            for (var i = 0; i < _placements.Count; i++)
                for (var d = 0; d < _doorUsed[i].Length; d++)
                    if (!_doorUsed[i][d]) layout.Caps.Add(new MapDoorRef(i, d));
            // With no placements the bounds are still inverted, so zero is reported instead.
            layout.Min = _placements.Count > 0 ? _min + shift : Vector3Int.zero;
            layout.Max = _placements.Count > 0 ? _max + shift : Vector3Int.zero;
        }
    }
}
