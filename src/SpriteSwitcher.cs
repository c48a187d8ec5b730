using UnityEngine;
using System.Collections;

/// <summary>
/// Changes the assigned Sprite in a SpriteRenderer every specified seconds.
/// </summary>
public class SpriteSwitcher : MonoBehaviour
{
    [Header("Sprite Settings")]
    [Tooltip("List of Sprites to cycle through.")]
    public Sprite[] sprites;

    [Tooltip("Switch mode: if true, pick a random sprite each time; if false, go in sequence.")]
    public bool randomOrder;

    [Tooltip("Time in seconds between each sprite switch.")]
    public float switchInterval = 1f;

    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Once Awake passes, this is always a valid index into sprites.
    /// </summary>
    private int currentIndex;
    private Coroutine switchRoutine;

    /// <summary>
    /// A disabled component gets no Start call, so the routine never starts after a failed check.
    /// </summary>
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            Debug.LogError("SpriteSwitcher requires a SpriteRenderer on the same GameObject.");
            enabled = false;
            return;
        }

        // Basic validation
        if (sprites == null || sprites.Length == 0)
        {
            Debug.LogError("No sprites assigned to SpriteSwitcher.");
            enabled = false;
            return;
        }

        // Initialize index (start at 0 if sequential, random if randomOrder is true)
        currentIndex = randomOrder ? Random.Range(0, sprites.Length) : 0;

        // Set the initial sprite
        spriteRenderer.sprite = sprites[currentIndex];
    }

    private void Start()
    {
        // Start the routine that switches sprites
        switchRoutine = StartCoroutine(SwitchRoutine());
    }

    private IEnumerator SwitchRoutine()
    {
        while (true)
        {
            // Wait for the specified interval
            yield return new WaitForSeconds(switchInterval);

            // Decide the next sprite index
            if (randomOrder)
            {
                // Make sure we don't continuously pick the same sprite if we have more than 1 sprite
                if (sprites.Length > 1)
                {
                    // Redraws until the index differs, so two sprites strictly alternate. With one
                    // sprite this block is skipped, since the loop could not end.
                    int newIndex;
                    do
                    {
                        newIndex = Random.Range(0, sprites.Length);
                    } while (newIndex == currentIndex);

                    currentIndex = newIndex;
                }
                // If there's only 1 sprite, random index will always be 0 anyway
            }
            else
            {
                // Go through the array in order
                currentIndex++;
                // Wraps around: three sprites go 0, 1, 2, 0.
                if (currentIndex >= sprites.Length)
                {
                    currentIndex = 0;
                }
            }

            // Apply new sprite
            spriteRenderer.sprite = sprites[currentIndex];
        }
    }

    /// <summary>
    /// Switch once without waiting for the routine.
    /// </summary>
    public void SwitchOnce()
    {
        // Advances like one routine step without resetting the routine's wait.
        if (randomOrder)
        {
            if (sprites.Length > 1)
            {
                int newIndex;
                do
                {
                    newIndex = Random.Range(0, sprites.Length);
                } while (newIndex == currentIndex);

                currentIndex = newIndex;
            }
            // If only 1 sprite, no point to re-assign random but let's keep logic consistent
        }
        else
        {
            currentIndex++;
            if (currentIndex >= sprites.Length)
            {
                currentIndex = 0;
            }
        }

        spriteRenderer.sprite = sprites[currentIndex];
    }

    /// <summary>
    /// Stop switching by stopping the coroutine (if needed).
    /// </summary>
    public void StopSwitching()
    {
        if (switchRoutine != null)
        {
            StopCoroutine(switchRoutine);
            switchRoutine = null;
        }
    }

    /// <summary>
    /// Resume switching by re-starting the coroutine (if previously stopped).
    /// </summary>
    public void ResumeSwitching()
    {
        // Starts a fresh routine with its wait beginning now. StopSwitching stops only the routine
        // started most recently.
        switchRoutine = StartCoroutine(SwitchRoutine());
    }
}
