/*
 * On spawn it can activate a list of objects. When starModified is set, it sets flash_amount to 1
 * on every material of the chosen renderers. After a 0.2 second timer, it decays that value toward
 * 0 in a coroutine that never ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityTimer;

public class prop_corpse_graphics_controller : MonoBehaviour
{
    [FormerlySerializedAs("starScaled")] public bool starModified = true;

    public Color colorInit = Color.white;
    public Color colorTo = Color.black;

    public List<Renderer> renderersToChangeEmission = new List<Renderer>();

    public bool activateObjectsOnSpawn = true;
    public List<GameObject> objectsToSpawnOnDeath = new List<GameObject>();

    private Coroutine graphicsUpdateCoroutine;
    private Timer TimerRenderer;

    // Start is called before the first frame update
    void Start()
    {
        if (activateObjectsOnSpawn)
        {
            foreach (var activeObj in objectsToSpawnOnDeath)
            {
                activeObj.SetActive(true);
            }
        }


        if (starModified)
        {
            foreach (var renderer in renderersToChangeEmission)
            {
                foreach (var material in renderer.materials)
                {
                    material.SetFloat("flash_amount", 1);
                }
            }


            // The timer is kept so OnDestroy can cancel it if the object is destroyed before the
            // decay starts.
            TimerRenderer = global::UnityTimer.Timer.Register(0.2f, () =>
            {
                graphicsUpdateCoroutine = StartCoroutine(GraphicsUpdate());
            });
        }
    }

    IEnumerator GraphicsUpdate()
    {
        while (true)
        {
            foreach (var renderer in renderersToChangeEmission)
            {
                foreach (var material in renderer.materials)
                {
                    // Each step closes a fraction deltaTime times 25 of the gap to 0. At deltaTime
                    // 0.016 that fraction is 0.4, so 1 becomes 0.6, then 0.36.
                    material.SetFloat("flash_amount",
                        Mathf.Lerp(material.GetFloat("flash_amount"), 0.0f, Time.deltaTime * 25f));
                }
            }

            yield return new WaitForSeconds(0.01f);
        }
    }

    private void OnDestroy()
    {
        TimerRenderer?.Cancel();
    }
}
