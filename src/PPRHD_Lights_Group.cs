/*
 * Turns a list of lights on one after another with a delay, optionally in shuffled order, or
 * toggles them all at once, raising events for each light and at the end. If the list is empty at
 * Awake, it is filled from the child lights.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class PPRHD_Lights_Group : MonoBehaviour
{
    public List<Light> Lights;

    public float delayBetweenTurnings = .1f;

    public bool Random = true;

    [SLevelScript(Category = "Lights")]
    [FormerlySerializedAs("AllDone")]
    public UnityEvent OnAllSwitched;

    [FormerlySerializedAs("OneDone")]
    public UnityEvent OnOneSwitched;

    private Coroutine _coroutine;

    public void AddAllChildrenToTheList()
    {
        Lights = GetComponentsInChildren<Light>().ToList();
    }

    [SLevelScript("Toggle All", Category = "Lights")]
    public void SwitchAllChildren()
    {
        foreach (var light in Lights)
        {
            light.gameObject.SetActive(!light.gameObject.activeSelf);
        }
    }

    private void Awake()
    {
        if (Lights.Count <= 0) AddAllChildrenToTheList();
    }

    [SLevelScript(Category = "Lights")]
    public void SwitchAllOneByOne()
    {
        if (!Random)
        {
            _coroutine = StartCoroutine(OneByOneCoroutine());
        }
        else
        {
            // The shuffle reorders the list itself, so each random run starts from the previous
            // order.
            Lights.Shuffle();
            _coroutine = StartCoroutine(OneByOneCoroutine());
        }
    }

    IEnumerator OneByOneCoroutine()
    {
        foreach (var light in Lights)
        {
            // Lights with a DeactivatorOnStart are turned on through it instead of directly.
            if (light.TryGetComponent(out DeactivatorOnStart deactivatorOnStart))
            {
                deactivatorOnStart.Activate();
            }
            else
            {
                light.gameObject.SetActive(true);
            }

            GameSounds.Instance.PlayOneShot("event:/SFX/Player/FlashlightOn", light.transform.position);
            OnOneSwitched?.Invoke();
            // The wait also follows the last light, so OnAllSwitched comes about Lights.Count ×
            // delay later; for example, 5 lights at 0.1 s gives 0.5 s.
            yield return new WaitForSeconds(delayBetweenTurnings);
        }

        OnAllSwitched?.Invoke();
    }
}
