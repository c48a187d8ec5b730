/*
 * Turns a generated layout into a map. Build asks MapGenerator for a layout, trying up to five
 * neighbouring seeds. Spawn then instantiates each placement under a new root, picks composition
 * variants, puts passages or joints in connected doorways and caps with frames in free ones, and
 * opens or closes every door. The builder then finds or creates the player start, gathers upgrade
 * groups and starts an asynchronous nav mesh bake. Placement index ties these together: instances,
 * connections and the start placement refer to pieces by it. Random choices come from MapRng
 * streams derived from the layout seed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

namespace Survival.MapGen
{
    /// Строит карту при старте уровня и запекает навмеш в фоне.
    public class SurvivalMapBuilder : MonoBehaviour
    {
        [SerializeField] private SurvivalMapGenConfig _config;

        [Tooltip("Минимальная площадь островка навмеша как у нексуса.")]
        [SerializeField] private float _navMinRegionArea = 2f;

        [Tooltip("Сид для проверки в редакторе, 0 = случайный каждый забег.")]
        [SerializeField] private int _editorSeed;

        /// Контейнер сцены для инжекции в фигурки; без контейнера спавн обычный.
        [Inject(Optional = true)] private DiContainer _container;

        public SurvivalMapGenConfig Config => _config;
        public MapLayout Layout { get; private set; }
        public int Seed { get; private set; }
        public bool IsBuilt { get; private set; }

        /// Карта построена и фоновая запечка навмеша завершена.
        public bool IsNavReady => IsBuilt && (_navOperation == null || _navOperation.isDone);

        public Transform MapRoot { get; private set; }
        public Transform PlayerStart { get; private set; }
        public Bounds NavBounds { get; private set; }

        public IReadOnlyList<SurvivalPieceUpgradeGroup> UpgradeGroups => _upgradeGroups;

        private readonly List<SurvivalPiece> _pieces = new List<SurvivalPiece>();
        private readonly List<SurvivalPiece> _instances = new List<SurvivalPiece>();
        private readonly List<SurvivalPieceUpgradeGroup> _upgradeGroups = new List<SurvivalPieceUpgradeGroup>();
        private readonly List<SurvivalPieceCap> _caps = new List<SurvivalPieceCap>();
        private readonly List<SurvivalCompositionVariant> _variants = new List<SurvivalCompositionVariant>();

        /// <summary>
        /// Area 1 is Unity's built-in Not Walkable area. The margin pads cap block boxes above and
        /// below.
        /// </summary>
        private const int NotWalkableArea = 1;
        private const float NavBlockMargin = 0.5f;

        private NavMeshDataInstance _navInstance;
        /// <summary>
        /// Null until a build starts baking; IsNavReady reads it.
        /// </summary>
        private AsyncOperation _navOperation;

        /// Строит карту один раз: до пяти попыток с соседними сидами.
        public bool Build(int seed)
        {
            // A finished map is never rebuilt. A failed build leaves IsBuilt false, so Build can
            // be called again.
            if (IsBuilt)
                return true;

            if (!_config)
            {
                Debug.LogError($"{nameof(SurvivalMapBuilder)}: no config", this);
                return false;
            }

            // 0 requests a random seed, which NewSeed never returns.
            if (seed == 0)
                seed = NewSeed();
            // BuildInput is handed _pieces, and Spawn later indexes the same list by each
            // placement's Piece, so the two must stay in step.
            var generator = new MapGenerator(_config.BuildInput(_pieces));
            foreach (var warning in generator.Warnings)
                Debug.LogWarning($"{nameof(SurvivalMapBuilder)}: {warning}", this);
            MapLayout layout = null;
            // Seeds seed through seed+4 are tried in turn, and the first successful layout is
            // kept.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                layout = generator.Generate(seed + attempt);
                if (layout.Success)
                    break;
            }

            if (layout == null || !layout.Success)
            {
                Debug.LogError($"{nameof(SurvivalMapBuilder)}: no map for seed {seed}: {layout?.Error}", this);
                return false;
            }

            // Seed comes from the layout that succeeded, not from the argument.
            Seed = layout.Seed;
            Layout = layout;
            Debug.Log($"{nameof(SurvivalMapBuilder)}: seed {Seed} scheme {layout.Scheme?.Name} pieces {layout.Placements.Count} loops {layout.LoopCount} + {layout.ExtraLinkCount} split rooms {layout.SplitCount} attempts {layout.Attempts}", this);

            var root = new GameObject("_SurvivalMap").transform;
            root.SetParent(transform, false);
            root.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            MapRoot = root;

            // Pieces must exist first, because the start point, upgrade groups and nav sources all
            // read the spawned hierarchy. IsBuilt is set last, so IsNavReady stays false until the
            // bake has begun.
            Spawn(_config, layout, _pieces, root, SpawnPrefab, _instances);

            FindPlayerStart();
            _upgradeGroups.Clear();
            // Inactive objects are included.
            root.GetComponentsInChildren(true, _upgradeGroups);
            StartNavMesh();
            IsBuilt = true;

            return true;
        }

        /// Через контейнер, когда есть: инжектит зависимости фигурки.
        private GameObject SpawnPrefab(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            // Without a container, nothing is injected into the piece.
            if (_container == null)
                return UnityEngine.Object.Instantiate(prefab, position, rotation, parent);
            return _container.InstantiatePrefab(prefab, position, rotation, parent);
        }

        /// Спавн фигурок раскладки внутри root, выбор их вариантов, проходы в связанных
        /// проёмах и заглушки в свободных.
        public static void Spawn(SurvivalMapGenConfig config, MapLayout layout, List<SurvivalPiece> pieces,
            Transform root, Func<GameObject, Vector3, Quaternion, Transform, GameObject> instantiate,
            List<SurvivalPiece> instances)
        {
            // instances[p] holds the piece for placement p. Connections, door knots and the start
            // point all look pieces up by that index.
            instances.Clear();
            for (var p = 0; p < layout.Placements.Count; p++)
            {
                var placement = layout.Placements[p];
                var prefab = pieces[placement.Piece];
                // The offset is converted by config and then placed in root's space, so the map
                // follows root's pose.
                var position = root.TransformPoint(config.ToWorld(placement.Offset));
                var rotation = root.rotation * MapGrid.RotationOf(placement.Rotation);
                var instance = instantiate(prefab.gameObject, position, rotation, root);
                instance.name = $"{p:00}_{prefab.name}";
                instances.Add(instance.GetComponent<SurvivalPiece>());
            }

            PickCompositions(layout, instances);

            var knots = new HashSet<(int, int)>();
            // Passages and caps share one stream derived from the layout seed, separate from the
            // composition stream. A missing door is skipped before any draw.
            var rng = new MapRng((ulong)layout.Seed * 0x9E3779B97F4A7C15ul + 0x2545F4914F6CDD1Dul);
            for (var i = 0; i < layout.Connections.Count; i++)
            {
                var connection = layout.Connections[i];
                // Both ends are marked open, but a single passage is spawned, at A's door and
                // under A's piece.
                knots.Add((connection.A.Placement, connection.A.Door));
                knots.Add((connection.B.Placement, connection.B.Door));
                var first = Instance(instances, connection.A.Placement);
                var second = Instance(instances, connection.B.Placement);
                var door = DoorOf(first, connection.A.Door);
                if (!door)
                    continue;
                var standard = config.GetStandard(door.Standard);
                // A joint is used only when both ends are corridors; any other pair, including a
                // missing B piece, gets a passage.
                var corridors = first.Kind == MapPieceKind.Corridor && second && second.Kind == MapPieceKind.Corridor;
                var prefab = SurvivalMapGenConfig.Pick(corridors ? standard?.Joints : standard?.Passages, rng);
                if (!prefab)
                    continue;
                var at = door.transform;
                var passage = instantiate(prefab, at.position, at.rotation, first.transform);
                passage.name = $"{(corridors ? "Joint" : "Passage")}_{i}";
            }

            var free = new List<(SurvivalPiece Piece, SurvivalPieceDoor Door, int Placement)>();
            for (var p = 0; p < instances.Count; p++)
            {
                var instance = instances[p];
                if (!instance)
                    continue;
                var doors = instance.GetDoors();
                for (var index = 0; index < doors.Length; index++)
                {
                    var door = doors[index];
                    // Every door of every piece is set: open if a connection uses it, closed
                    // otherwise. A closed door that has its own closed objects gets no cap.
                    var open = knots.Contains((p, index));
                    door.SetOpen(open);
                    if (!open && !door.HasClosedObjects)
                        free.Add((instance, door, index));
                }
            }

            // Рамки свободных проёмов, перекрывающиеся с соседними, сжимаются по Z вдвое.
            var squeeze = SharedGaps(config, root, free);
            for (var i = 0; i < free.Count; i++)
            {
                var (parent, door, placement) = free[i];
                var standard = config.GetStandard(door.Standard);
                // A door without a cap prefab gets neither a cap nor a frame.
                var prefab = SurvivalMapGenConfig.Pick(standard?.Caps, rng);
                if (!prefab)
                    continue;
                var at = door.transform;
                // The frame is a passage prefab. Flagging it CapFrame keeps its NavSource out of
                // the bake. The two Pick calls per door fix the order of draws from the stream.
                var passageCap = SurvivalMapGenConfig.Pick(standard.Passages, rng);

                if (passageCap)
                {
                    var capPassage = instantiate(passageCap, at.position, at.rotation, parent.transform);
                    capPassage.name = $"CapFrame_{placement}";
                    if (squeeze[i])
                        capPassage.transform.localScale = new Vector3(1f, 1f, 0.5f);
                    if (capPassage.TryGetComponent(out SurvivalPieceCap capPiece))
                        capPiece.CapFrame = true;
                }

                var cap = instantiate(prefab, at.position, at.rotation, parent.transform);

                cap.name = $"Cap_{placement}";
            }
        }

        /// Случайные выборы вариантов раскладок у каждой фигурки; одинаковые фигурки
        /// по возможности получают разные выборы. В игре невыбранные варианты удаляются.
        private static void PickCompositions(MapLayout layout, List<SurvivalPiece> instances)
        {
            // A separate stream from the layout seed, so composition picks do not shift passage
            // and cap picks.
            var rng = new MapRng((ulong)layout.Seed * 0xD1B54A32D192ED03ul + 0x8CB92BA72F3D8DD7ul);
            var cache = new Dictionary<int, HashSet<string>>();
            var picks = new List<int>();
            for (var p = 0; p < instances.Count; p++)
            {
                var instance = instances[p];
                if (!instance || !SurvivalCompositions.Any(instance.transform))
                    continue;
                var piece = layout.Placements[p].Piece;
                // Used picks are kept per prefab index, so copies of one prefab try for different
                // combinations across the whole map.
                if (!cache.TryGetValue(piece, out var used))
                    cache[piece] = used = new HashSet<string>();
                SurvivalCompositions.RollDistinct(instance.transform, rng, picks, used);
                // Outside play mode, unchosen variants are disabled rather than destroyed.
                SurvivalCompositions.Apply(instance.transform, picks, destroy: Application.isPlaying);
            }
        }

        /// Свободные проёмы на одной высоте, чьи прямоугольники (ширина проёма на зазор
        /// перед ним) перекрываются в координатах root.
        private static bool[] SharedGaps(SurvivalMapGenConfig config, Transform root,
            List<(SurvivalPiece Piece, SurvivalPieceDoor Door, int Placement)> free)
        {
            var rects = new Rect[free.Count];
            var heights = new float[free.Count];
            for (var i = 0; i < free.Count; i++)
            {
                var at = free[i].Door.transform;
                // Each rectangle spans the opening width along the door's right and reaches
                // config.Gap in front of it, projected onto root X and Z; the Rect's y holds Z.
                var center = root.InverseTransformPoint(at.position);
                var forward = root.InverseTransformDirection(at.forward);
                var right = root.InverseTransformDirection(at.right);
                var half = config.OpeningWidth(free[i].Door.Standard) * 0.5f;
                var a = center - right * half;
                var b = center + right * half + forward * config.Gap;
                rects[i] = Rect.MinMaxRect(
                    Mathf.Min(a.x, b.x), Mathf.Min(a.z, b.z),
                    Mathf.Max(a.x, b.x), Mathf.Max(a.z, b.z));
                heights[i] = center.y;
            }

            var squeeze = new bool[free.Count];
            for (var i = 0; i < free.Count; i++)
                for (var j = i + 1; j < free.Count; j++)
                {
                    // Doors more than half a unit apart in height are skipped. Overlap must exceed
                    // 0.01 on both axes, so rectangles that only touch do not count. Example:
                    // width 2 and Gap 1, with doors at z 0 facing +Z and at z 1 facing -Z. Both
                    // cover x -1..1 and z 0..1, so both frames are squeezed.
                    if (Mathf.Abs(heights[i] - heights[j]) > 0.5f)
                        continue;
                    var x = Mathf.Min(rects[i].xMax, rects[j].xMax) - Mathf.Max(rects[i].xMin, rects[j].xMin);
                    var z = Mathf.Min(rects[i].yMax, rects[j].yMax) - Mathf.Max(rects[i].yMin, rects[j].yMin);
                    if (!(x <= 0.01f) && !(z <= 0.01f))
                    {
                        squeeze[i] = true;
                        squeeze[j] = true;
                    }
                }

            return squeeze;
        }

        private static SurvivalPiece Instance(List<SurvivalPiece> instances, int placement)
        {
            // Out-of-range indices give null instead of throwing.
            return placement >= 0 && placement < instances.Count ? instances[placement] : null;
        }

        private static SurvivalPieceDoor DoorOf(SurvivalPiece piece, int index)
        {
            if (!piece)
                return null;
            var doors = piece.GetDoors();
            return index >= 0 && index < doors.Length ? doors[index] : null;
        }

        /// Точка спавна: своя у стартовой фигурки или новая в центре её первой клетки.
        private void FindPlayerStart()
        {
            PlayerStart = null;
            // With no valid start placement, PlayerStart stays null.
            if (Layout.StartPlacement < 0 || Layout.StartPlacement >= _instances.Count)
                return;
            var startPiece = _instances[Layout.StartPlacement];
            // A marker on the start piece takes priority and is found even if inactive.
            var given = startPiece ? startPiece.GetComponentInChildren<SurvivalPiecePlayerStart>(true) : null;
            if (given)
            {
                PlayerStart = given.transform;
                return;
            }

            var start = new GameObject("PlayerStart").transform;
            start.SetParent(startPiece ? startPiece.transform : MapRoot, false);
            // Local to the start piece: the centre of the cell at its origin, one unit above its
            // floor.
            start.localPosition = new Vector3(_config.Pitch * 0.5f, 1f, _config.Pitch * 0.5f);
            PlayerStart = start;
        }

        /// Навмеш собирается из геометрии фигурок, вариантов и заглушек и запекается в фоне.
        /// Глобального NavMeshSurface нет.
        private void StartNavMesh()
        {
            var sources = new List<NavMeshBuildSource>();
            var collected = new List<NavMeshBuildSource>();
            var markups = new List<NavMeshBuildMarkup>();
            foreach (var instance in _instances)
            {
                if (!instance)
                    continue;

                // Pieces with a NavSource contribute prepared meshes. Others fall back to
                // collecting their render meshes on all layers, as walkable area 0.
                if (instance.NavSource)
                {
                    // Предзапеченная геометрия: mesh уже в координатах объекта, его трансформ дан.
                    sources.Add(new NavMeshBuildSource
                    {
                        shape = NavMeshBuildSourceShape.Mesh,
                        sourceObject = instance.NavSource,
                        transform = instance.transform.localToWorldMatrix,
                        area = 0
                    });
                    // Only active variants count. This matters outside play mode, where unchosen
                    // variants remain in the hierarchy, disabled.
                    instance.GetComponentsInChildren(false, _variants);
                    foreach (var variant in _variants)
                    {
                        if (variant.NavSource)
                            sources.Add(new NavMeshBuildSource
                            {
                                shape = NavMeshBuildSourceShape.Mesh,
                                sourceObject = variant.NavSource,
                                transform = variant.transform.localToWorldMatrix,
                                area = 0
                            });
                    }

                    // The shared list is reused for every piece, so it is emptied after each one.
                    _variants.Clear();

                    // Inactive caps are included, and so is anything under the piece that carries
                    // SurvivalPieceCap, such as passages spawned there. Frames add only their
                    // block box.
                    instance.GetComponentsInChildren(true, _caps);
                    foreach (var cap in _caps)
                    {
                        if (cap.NavSource && !cap.CapFrame)
                            sources.Add(new NavMeshBuildSource
                            {
                                shape = NavMeshBuildSourceShape.Mesh,
                                sourceObject = cap.NavSource,
                                transform = cap.transform.localToWorldMatrix,
                                area = 0
                            });

                        // NavBlock is a box in the cap's space. Its centre and rotation follow the
                        // cap, but its size ignores the cap's scale and is padded by
                        // NavBlockMargin above and below. A box with no width or depth is skipped.
                        var range = cap.NavBlock;
                        if (range.size.x <= 0f || range.size.z <= 0f)
                            continue;
                        var capTransform = cap.transform;
                        sources.Add(new NavMeshBuildSource
                        {
                            shape = NavMeshBuildSourceShape.Box,
                            transform = Matrix4x4.TRS(capTransform.TransformPoint(range.center), capTransform.rotation, Vector3.one),
                            size = range.size + Vector3.up * NavBlockMargin * 2f,
                            area = NotWalkableArea
                        });
                    }

                    _caps.Clear();
                }
                else
                {
                    NavMeshBuilder.CollectSources(instance.transform, -1,
                        NavMeshCollectGeometry.RenderMeshes, 0, markups, collected);
                    sources.AddRange(collected);
                    collected.Clear();
                }
            }

            // Layout.Max is the last occupied cell, so one is added to reach its far corner. The
            // box is then padded by one cell sideways and one floor up and down, which keeps edge
            // geometry inside.
            var margin = new Vector3(_config.Pitch, _config.FloorHeight, _config.Pitch);
            var min = _config.ToWorld(Layout.Min) - margin;
            var max = _config.ToWorld(Layout.Max + Vector3Int.one) + margin;
            var bounds = new Bounds((min + max) * 0.5f, max - min);
            NavBounds = bounds;

            // Uses the settings of agent type 0, with the serialized minimum island area in place
            // of the default.
            var settings = NavMesh.GetSettingsByID(0);
            settings.minRegionArea = _navMinRegionArea;
            var data = new NavMeshData(settings.agentTypeID);
            // Данные добавляются сразу, фоновая сборка заполняет их.
            _navInstance = NavMesh.AddNavMeshData(data);
            // The operation is kept so IsNavReady can report when the bake completes.
            _navOperation = NavMeshBuilder.UpdateNavMeshDataAsync(data, settings, sources, bounds);
        }

        private void OnDestroy()
        {
            // Removing the added data takes this map's nav mesh away together with the builder.
            if (_navInstance.valid)
                _navInstance.Remove();
        }

        private static int NewSeed()
        {
            var seed = Environment.TickCount ^ Guid.NewGuid().GetHashCode();
            // 0 means a random seed to Build, so it is never returned.
            return seed != 0 ? seed : 1;
        }
    }
}
