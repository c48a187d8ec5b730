/*
 * Finds the material under a raycast hit by mapping the hit triangle to its submesh, whose index
 * selects from the renderer's shared materials.
 */
using UnityEngine;

public static class MaterialUtils
{
    public static Material GetHitMaterial(RaycastHit hit)
    {
        // Early exit: no renderer → no material
        Renderer rend = null;
        if (!hit.collider.TryGetComponent<Renderer>(out rend))
        {
            return null;
        }


        // Early exit: not a MeshCollider or mesh null
        MeshCollider meshCol = hit.collider as MeshCollider;
        if (meshCol == null || meshCol.sharedMesh == null)
        {
            return null;
        }


        Mesh mesh = meshCol.sharedMesh;
        int triIdx = hit.triangleIndex;
        int matIndex = GetMaterialIndex(mesh, triIdx);
        Material[] mats = rend.sharedMaterials;


        return (matIndex >= 0 && matIndex < mats.Length) ? mats[matIndex] : null;
    }


    private static int GetMaterialIndex(Mesh mesh, int triangleIndex)
    {
        // Unreadable meshes fall back to submesh 0.
        if (!mesh.isReadable) return 0;
        int offset = 0;
        // Submeshes cover consecutive triangle ranges of GetIndexCount/3 each, so index counts 6
        // and 9 put triangles 0–1 in submesh 0 and triangles 2–4 in submesh 1.
        for (int sub = 0; sub < mesh.subMeshCount; sub++)
        {
            int count = (int)mesh.GetIndexCount(sub) / 3;
            if (triangleIndex < offset + count) return sub;
            offset += count;
        }
        return 0;
    }
}
