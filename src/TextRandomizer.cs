/*
 * Deforms TextMeshPro text under this object by giving each visible character a random rotation
 * and uniform scale, and can morph the text toward a target string one character at a time.
 * RefreshTMPs collects every TextMeshPro among the children, including inactive ones, and the
 * other methods work on that list. Randomizing can run at Awake in play mode, on later enables, or
 * on demand through RandomizeNow. When a seed is set, both the System and Unity random generators
 * are reseeded first. ChangeTextGradually runs as a coroutine until the text matches, while
 * SwapString changes one character per call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

[ExecuteAlways]
public class TextRandomizer : MonoBehaviour
{
    [Header("Randomization")]
    [Tooltip("Minimum percentage (e.g., 0.7 = 70%)")]
    public float minPercentage = 0.7f; 
    
    [Tooltip("Maximum percentage (e.g., 1.2 = 120%)")]
    public float maxPercentage = 1.2f;

    public float minRotation = -20f;
    public float maxRotation = 20f;

    [Header("When to randomize")]
    public bool randomizeOnAwake = false;
    public bool randomizeOnEnable = false;

    [Tooltip("Optional seed for deterministic results in editor")]
    public int? seed = null;

    private readonly List<TextMeshPro> tmps = new List<TextMeshPro>();
    /// <summary>
    /// Used only by SwapString; the deformation draws from UnityEngine.Random.
    /// </summary>
    private System.Random systemRandom = new System.Random();
    private bool hasInitialized = false;

    /// <summary>
    /// In edit mode, which ExecuteAlways allows, Awake only reseeds; it randomizes only in play
    /// mode.
    /// </summary>
    void Awake()
    {
        RefreshTMPs();

        if (Application.isPlaying)
        {
            if (randomizeOnAwake)
            {
                RandomizeNow();
            }
        }
        else
        {
            ApplySeedIfAny();
        }
    }

    /// <summary>
    /// The first enable, which follows Awake, is skipped so startup does not randomize twice. Only
    /// later re-enables honour randomizeOnEnable.
    /// </summary>
    void OnEnable()
    {
        if (!hasInitialized)
        {
            hasInitialized = true;
            return;
        }

        if (randomizeOnEnable)
        {
            RandomizeNow();
        }
    }

    void OnValidate()
    {
        RefreshTMPs();
        ApplySeedIfAny();
    }

    private void RefreshTMPs()
    {
        tmps.Clear();
        GetComponentsInChildren(true, tmps);
    }

    private void ApplySeedIfAny()
    {
        if (seed.HasValue)
        {
            systemRandom = new System.Random(seed.Value);
            UnityEngine.Random.InitState(seed.Value);
        }
    }

    public void RandomizeNow()
    {
        ApplySeedIfAny();

        // Inactive or destroyed components are skipped.
        foreach (var tmp in tmps.Where(t => t != null && t.IsActive()))
        {
            RandomizeTextMeshPro(tmp);
        }
    }

    /// <summary>
    /// Rebuilding the mesh from the text throws away the vertex offsets written by
    /// RandomizeTextMeshPro.
    /// </summary>
    public void ResetDeforms()
    {
        foreach (var tmp in tmps.Where(t => t != null))
        {
            tmp.ForceMeshUpdate();
            tmp.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        }
    }

    private void RandomizeTextMeshPro(TextMeshPro tmp)
    {
        // Regenerating the mesh first gives fresh, undeformed vertices, so repeated randomizing
        // does not build up.
        tmp.ForceMeshUpdate(true, true);
        var textInfo = tmp.textInfo;

        for (int i = 0; i < textInfo.characterCount; i++)
        {
            TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

            if (!charInfo.isVisible)
                continue;

            int vertexIndex = charInfo.vertexIndex;
            int meshIndex = charInfo.materialReferenceIndex;

            Vector3[] vertices = textInfo.meshInfo[meshIndex].vertices;

            // Calculate character center
            Vector3 charMidBaselinePos = (vertices[vertexIndex + 0] + vertices[vertexIndex + 2]) / 2;

            // ✅ Random rotation
            float randomRotation = UnityEngine.Random.Range(minRotation, maxRotation);
            Quaternion rotationMatrix = Quaternion.Euler(0, 0, randomRotation);

            // ✅ Random scale percentage (same for X and Y)
            float scalePercentage = UnityEngine.Random.Range(minPercentage, maxPercentage);

            // Apply randomization to 4 vertices
            for (int j = 0; j < 4; j++)
            {
                // Each corner is shifted to the pivot, rotated about Z, scaled, and shifted back.
                // With scale 1.2, a corner 5 units from the pivot ends up 6 units away.
                Vector3 vertexPos = vertices[vertexIndex + j] - charMidBaselinePos;
                
                // Apply rotation first
                vertexPos = rotationMatrix * vertexPos;
                
                // Apply same scale to both X and Y (maintains aspect ratio)
                vertexPos *= scalePercentage;
                
                vertices[vertexIndex + j] = vertexPos + charMidBaselinePos;
            }
        }

        // Apply modifications
        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            var meshInfo = textInfo.meshInfo[i];
            meshInfo.mesh.vertices = meshInfo.vertices;
            tmp.UpdateGeometry(meshInfo.mesh, i);
        }

        tmp.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);
    }

    public void StartGradualTextChange(string targetText)
    {
        if (Application.isPlaying)
        {
            StartCoroutine(ChangeTextGradually(targetText));
        }
        else
        {
            UnityEngine.Debug.LogWarning("StartGradualTextChange only runs in Play Mode.");
        }
    }

    /// <summary>
    /// Pads both strings with '\0' to the longer length, then after each random wait of up to 0.1 s
    /// copies over the first differing character. Trailing '\0' is trimmed when written, so a
    /// longer current text shrinks from its end. For example, "cat" becomes "dog" in three steps:
    /// "dat", "dot", "dog". Components are processed one after another.
    /// </summary>
    private IEnumerator ChangeTextGradually(string targetText)
    {
        foreach (var tmp in tmps)
        {
            char[] currentTextArray = tmp.text.ToCharArray();
            char[] targetTextArray = targetText.ToCharArray();
            int maxLength = Mathf.Max(currentTextArray.Length, targetTextArray.Length);
            Array.Resize(ref currentTextArray, maxLength);
            Array.Resize(ref targetTextArray, maxLength);

            while (tmp.text != targetText)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.1f));
                for (int i = 0; i < maxLength; i++)
                {
                    if (currentTextArray[i] != targetTextArray[i])
                    {
                        currentTextArray[i] = targetTextArray[i];
                        break;
                    }
                }
                tmp.text = new string(currentTextArray).TrimEnd('\0');
                tmp.ForceMeshUpdate();
            }
        }
    }

    /// <summary>
    /// Changes one randomly chosen differing character per call, looking only within the shorter
    /// length, so characters beyond it are never touched. For example, "cat" toward "cot" can only
    /// change index 1.
    /// </summary>
    public void SwapString(string target)
    {
        foreach (var tmp in tmps)
        {
            char[] currentTextArray = tmp.text.ToCharArray();
            char[] targetTextArray = target.ToCharArray();
            int maxLength = Mathf.Min(currentTextArray.Length, targetTextArray.Length);

            List<int> indicesToChange = new List<int>();
            for (int i = 0; i < maxLength; i++)
            {
                if (currentTextArray[i] != targetTextArray[i])
                {
                    indicesToChange.Add(i);
                }
            }

            if (indicesToChange.Count == 0) continue;

            int randomIndex = indicesToChange[systemRandom.Next(indicesToChange.Count)];
            currentTextArray[randomIndex] = targetTextArray[randomIndex];
            tmp.text = new string(currentTextArray);
            tmp.ForceMeshUpdate();
        }
    }
}
