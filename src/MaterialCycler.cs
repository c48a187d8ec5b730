/*
 * Steps a renderer through a repository's materials, one per frame, and stops after the last one,
 * exposing completion and a 0 to 1 progress value.
 */
using UnityEngine;

public class MaterialCycler : MonoBehaviour
{
    public MaterialRepository materialRepository;
    public Renderer quad;
    private int currentMaterialIndex;
    private bool _cycleCompleted;
    private float _progress;

    public bool CycleComplete => _cycleCompleted;
    public float Progress => _progress;

    void Update()
    {
        // Once the cycle is complete, the index stays at 0 and nothing is reassigned, so the
        // renderer keeps the last material it was given.
        if (_cycleCompleted)
        {
            Debug.Log("Material cycle is complete.");
            return;
        }

        CycleMaterials();
        UpdateProgress();
    }

    void CycleMaterials()
    {
        if (quad != null)
        {
            quad.material = materialRepository.materials[currentMaterialIndex];
        }

        currentMaterialIndex++;
        if (currentMaterialIndex >= materialRepository.materials.Count)
        {
            _cycleCompleted = true;
            currentMaterialIndex = 0;
        }
    }

    void UpdateProgress()
    {
        if (materialRepository.materials.Count > 0)
        {
            // With 4 materials, the first frame leaves the index at 1, giving 0.25. The fourth
            // frame sets completion, so progress reads 1 even though the index has wrapped to 0.
            _progress = _cycleCompleted ? 1f : (float)currentMaterialIndex / materialRepository.materials.Count;
        }
        else
        {
            _progress = 0f;
        }
    }
}
