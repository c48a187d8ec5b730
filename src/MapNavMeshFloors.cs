using UnityEngine;
using UnityEngine.AI;
using Unity.Collections;

/// <summary>
/// One bit per storey, packed into a single byte grid: bit 0 is the lowest storey
/// present in the baked bounds, bit 1 the next, and so on (capped at 8). Each
/// rasterised pixel OR's in the bit of the triangle covering it, so a pixel records
/// every storey that ever stood there. The pixel colour is then dealt out at show time
/// from a 256-entry table — see <see cref="Compose"/>.
/// </summary>
public sealed class MapNavMeshFloors : System.IDisposable
{
    /// <summary>At most 8 storeys fit in the byte; anything above is clamped.</summary>
    private const int MaxFloors = 8;

    // The pixel-to-colour table. Index 0 is every pixel in the bounds' rectangle that
    // no triangle touched, so it doubles as the cleared state and is always clear.
    private readonly Color32[] _lut = new Color32[256];

    private readonly float _baseY, _floorHeight;

    public Bounds ContentBounds { get; }

    public Texture2D Texture { get; private set; }

    /// <summary>The floor the texture is currently coloured for, or
    /// <see cref="int.MinValue"/> while the pixel data is stale.</summary>
    public int ShownFloor { get; private set; } = int.MinValue;

    public bool IsEmpty => _triangleFloors.Length == 0;

    private readonly Vector3[] _vertices;
    private readonly int[] _indices;
    private readonly int[] _triangleFloors;
    private readonly int _minFloor;

    // Per-pixel storey bits, and the texture-space rectangle they actually fell in.
    private byte[] _floorBits;
    private int _resolution;
    private RectInt _filled;
    private bool _isCleared;

    public MapNavMeshFloors(Bounds area, float baseY, float floorHeight)
    {
        _baseY = baseY;
        // The 0.01 floor keeps FloorOf from dividing by zero or by a negative height.
        _floorHeight = Mathf.Max(0.01f, floorHeight);

        var nav = NavMesh.CalculateTriangulation();
        _vertices = nav.vertices;
        var indices = nav.indices;

        var kept = new System.Collections.Generic.List<int>(indices.Length);
        var floors = new System.Collections.Generic.List<int>(indices.Length / 3);
        var min = Vector3.positiveInfinity;
        var max = Vector3.negativeInfinity;
        int minFloor = int.MaxValue;

        for (int i = 0; i + 2 < indices.Length; i += 3)
        {
            var a = _vertices[indices[i]];
            var b = _vertices[indices[i + 1]];
            var c = _vertices[indices[i + 2]];
            var centre = (a + b + c) / 3f;

            // A triangle is kept or dropped by its centre alone, so a kept one may reach past
            // area, and ContentBounds may be larger than area.
            if (!area.Contains(centre))
                continue;

            kept.Add(indices[i]); kept.Add(indices[i + 1]); kept.Add(indices[i + 2]);

            int floor = FloorOf(centre.y);
            floors.Add(floor);
            minFloor = Mathf.Min(minFloor, floor);

            min = Vector3.Min(min, Vector3.Min(a, Vector3.Min(b, c)));
            max = Vector3.Max(max, Vector3.Max(a, Vector3.Max(b, c)));
        }

        _indices = kept.ToArray();
        _triangleFloors = floors.ToArray();
        // With nothing kept, the floor base is 0 and ContentBounds stays the default zero-size box
        // at the origin.
        _minFloor = floors.Count > 0 ? minFloor : 0;

        if (floors.Count > 0)
            ContentBounds = new Bounds((min + max) * 0.5f, max - min);
    }

    /// <summary>
    /// Rounds to the nearest storey: with baseY 0 and height 3, y 4.4 gives floor 1 and y 4.6 gives
    /// floor 2.
    /// </summary>
    public int FloorOf(float y) => Mathf.FloorToInt((y - _baseY) / _floorHeight + 0.5f);

    public void Rasterize(Camera mapCamera, int resolution)
    {
        _resolution = resolution;

        _floorBits = new byte[resolution * resolution];
        var pixels = new Vector2[_vertices.Length];

        for (int v = 0; v < _vertices.Length; v++)
        {
            Vector3 p = mapCamera.WorldToViewportPoint(_vertices[v]);
            // Viewport 0..1 is scaled to pixels. Vertices outside the camera view land outside
            // 0..resolution and are clamped per triangle.
            pixels[v] = new Vector2(p.x * resolution, p.y * resolution);
        }

        int minX = resolution, minY = resolution, maxX = -1, maxY = -1;

        for (int t = 0; t < _triangleFloors.Length; t++)
        {
            // The bit counts from the lowest kept storey: with _minFloor -1, floor 1 sets bit 2
            // (value 4). Storeys eight or more above the lowest share bit 7.
            byte bit = (byte)(1 << Mathf.Clamp(_triangleFloors[t] - _minFloor, 0, MaxFloors - 1));
            int i = t * 3;

            FillTriangle(pixels[_indices[i]], pixels[_indices[i + 1]], pixels[_indices[i + 2]],
                         bit, ref minX, ref minY, ref maxX, ref maxY);
        }

        // If maxX is still -1, no pixel was touched, and the empty rectangle makes Compose
        // recolour nothing.
        _filled = maxX < 0
            ? new RectInt(0, 0, 0, 0)
            : new RectInt(minX, minY, maxX - minX + 1, maxY - minY + 1);

        if (Texture != null && Texture.width != resolution)
            Dispose();

        if (Texture == null)
        {
            Texture = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false, true)
            {
                name = "MapNavMeshFloors"
            };
            Texture.filterMode = FilterMode.Point;
            Texture.wrapMode = TextureWrapMode.Clamp;

            // A new texture has not been wiped yet, so the next Compose clears all of it first.
            _isCleared = false;
        }

        // The colours belong to the old bits, so the next Compose has to recolour.
        ShownFloor = int.MinValue;
        // Old pixels may lie outside the new filled rectangle, so the next Compose wipes first.
        _isCleared = false;
    }

    /// <summary>
    /// Turns the pixels' bits into colours for <paramref name="floor"/>: a pixel that
    /// carries the bit of that floor gets <paramref name="current"/>, every other
    /// touched pixel gets <paramref name="other"/>.
    /// </summary>
    public void Compose(int floor, Color current, Color other)
    {
        if (Texture == null || _floorBits == null)
            return;

        ShownFloor = floor;

        int level = floor - _minFloor;
        // A level below 0, or 8 and up, gives mask 0, and every touched pixel then takes the other
        // colour.
        byte mask = level >= 0 && level < MaxFloors ? (byte)(1 << level) : (byte)0;

        var c = (Color32)current;
        var o = (Color32)other;

        // Index 0 is every pixel no triangle touched.
        _lut[0] = default;
        // Each pixel then needs one lookup: with mask 4, index 5 (bits 0 and 2) maps to current
        // and index 3 to other.
        for (int i = 1; i < _lut.Length; i++)
            _lut[i] = (i & mask) != 0 ? c : o;

        var pixels = Texture.GetPixelData<Color32>(0);

        if (!_isCleared)
        {
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = default;

            _isCleared = true;
        }

        // Only the rectangle the triangles actually fell in is recoloured.
        for (int y = _filled.yMin; y < _filled.yMax; y++)
        {
            int row = y * _resolution;

            for (int x = _filled.xMin; x < _filled.xMax; x++)
                pixels[row + x] = _lut[_floorBits[row + x]];
        }

        Texture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
    }

    public void Dispose()
    {
        // Object.Destroy takes effect at the end of the frame. Nulling Texture makes the next
        // Rasterize build a new one.
        if (Texture != null)
            Object.Destroy(Texture);

        Texture = null;
    }

    /// <summary>
    /// Barycentric rasterisation: marks every pixel whose centre falls inside the
    /// triangle, and for a triangle too thin to cover any pixel centre, the pixel under
    /// its centroid. The covered pixel range is merged into <paramref name="minX"/> etc.
    /// </summary>
    private void FillTriangle(Vector2 a, Vector2 b, Vector2 c, byte bit, ref int minX, ref int minY, ref int maxX, ref int maxY)
    {
        float area = Edge(a, b, c);

        // Degenerate triangles have nothing to fill.
        if (Mathf.Abs(area) < 1e-6f)
            return;

        // Multiplying by the winding sign lets one inside test serve both clockwise and
        // counter-clockwise triangles.
        float sign = area > 0f ? 1f : -1f;

        // Inclusive bounds, clamped to the pixels that actually cover the texture.
        int x0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))));
        int y0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.y, Mathf.Min(b.y, c.y))));
        int x1 = Mathf.Min(_resolution - 1, Mathf.CeilToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))));
        int y1 = Mathf.Min(_resolution - 1, Mathf.CeilToInt(Mathf.Max(a.y, Mathf.Max(b.y, c.y))));

        if (x0 > x1 || y0 > y1)
            return;

        bool covered = false;

        for (int py = y0; py <= y1; py++)
        {
            var p = new Vector2(0f, py + 0.5f);
            int row = py * _resolution;

            for (int px = x0; px <= x1; px++)
            {
                p.x = px + 0.5f;

                // Zero counts as inside, so a centre on a shared edge goes to both triangles. The
                // bits are OR'd, so that changes nothing.
                if (!(Edge(b, c, p) * sign < 0f) && !(Edge(c, a, p) * sign < 0f) && !(Edge(a, b, p) * sign < 0f))
                {
                    _floorBits[row + px] |= bit;
                    covered = true;
                }
            }
        }

        // Thinner than a pixel: record the pixel under the centroid instead.
        if (!covered)
        {
            var centroid = (a + b + c) / 3f;
            int cx = Mathf.Clamp((int)centroid.x, 0, _resolution - 1);
            int cy = Mathf.Clamp((int)centroid.y, 0, _resolution - 1);

            _floorBits[cy * _resolution + cx] |= bit;

            x0 = x1 = cx;
            y0 = y1 = cy;
        }

        // The merged box is the clamped bounding box and can include untouched pixels. Those stay
        // at index 0.
        minX = Mathf.Min(minX, x0);
        minY = Mathf.Min(minY, y0);
        maxX = Mathf.Max(maxX, x1);
        maxY = Mathf.Max(maxY, y1);
    }

    /// <summary>
    /// Twice the signed area of a, b, p, positive when p is left of a→b: a(0,0), b(1,0), p(0,1)
    /// gives 1.
    /// </summary>
    private static float Edge(Vector2 a, Vector2 b, Vector2 p)
        => (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
}
