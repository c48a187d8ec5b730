/*
 * Switches an object between a drawn look and an erased look by turning graphics objects on and
 * off. Drawing turns on the next entry of graphicsToChangeList, wrapping around, or
 * graphicsCurrent if the list is empty. Erasing hides all of those and shows graphicsErazed. With
 * changeOnce only the first draw or erase has effect and the tag is cleared, and with
 * destroySelfOnErazed the erased object fades its renderers' _AppearFactor and deactivates itself.
 * Subclasses change the choice of graphics by overriding GetNextObjectToSpawn and using
 * LastUsedIndex.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

public class PPRHD_DrawableChangableObject : PPRHD_DrawableObjectBase
{
    [Header("CHANGABLE")] public bool startDrawn = true;

    /// <summary>
    /// Set by the first draw or erase; with changeOnce it blocks later changes and hides the use
    /// button.
    /// </summary>
    protected bool ChangedOnce;


    [FMODUnity.EventRef] public string OnDrawnSound;
    [FMODUnity.EventRef] public string OnErasedSound;
    public bool VFXOnStart = true;


    public GameObject graphicsCurrent;
    public GameObject graphicsErazed;
    public List<GameObject> graphicsToChangeList;

    /// <summary>
    /// Index of the list entry shown last; GetNextObjectToSpawn advances it before use.
    /// </summary>
    protected int LastUsedIndex;

    public bool changeOnce;
    public bool destroySelfOnErazed;
    float DissapearingTime = 1f;

    /// <summary>
    /// The use button is hidden while fading out, and after the single allowed change when
    /// changeOnce is set.
    /// </summary>
    public override bool ShowUseButton => base.ShowUseButton && !_isDisappearing && (!changeOnce || !ChangedOnce);
    Renderer _rendererMain;
    List<Renderer> _childRenderers;
    bool _isDisappearing = false;

    protected override void Start()
    {
        base.Start();
        if (startDrawn)
            alreadyDrawn = true;
        _rendererMain = GetComponent<Renderer>();
        _childRenderers = GetComponentsInChildren<Renderer>().ToList();
        // Marking the object as already touched and hiding the pencil hint means no attention
        // effect plays at start.
        if (!VFXOnStart)
        {
            DrawnOrErasedOnce = true;
            PencilAttentionVFX.gameObject.SetActive(false);
        }
    }

    public override void Load(object data)
    {
        base.Load(data);
        // A save holding this object as erased clears startDrawn, which keeps Start, if it runs
        // afterwards, from marking it drawn again.
        if (DrawnOrErasedOnce && !alreadyDrawn && startDrawn)
            startDrawn = false;
    }

    public override void OnDrawn()
    {
        if (changeOnce && ChangedOnce)
            return;
        // Clearing the tag after the only allowed change stops anything that looks for the object
        // by tag.
        if (changeOnce)
            gameObject.tag = "Untagged";
        ChangedOnce = true;
        ChangeGraphicsDrawn();
        if (OnDrawnSound != "")
            GameSounds.Instance.PlayOneShot(OnDrawnSound, transform.position);
    }

    void ChangeGraphicsDrawn()
    {
        if (graphicsToChangeList.Count > 0)
        {
            // Only the next entry is turned on; erasing is what turns all entries off.
            GetNextObjectToSpawn(graphicsToChangeList).SetActive(true);
        }
        else if (graphicsCurrent)
        {
            graphicsCurrent.SetActive(true);
        }

        if (graphicsErazed)
        {
            graphicsErazed.SetActive(false);
        }
    }

    public override void OnErazed()
    {
        if (changeOnce && ChangedOnce)
            return;
        if (changeOnce)
            gameObject.tag = "Untagged";
        ChangedOnce = true;
        ChangeGraphicsErased();

        if (destroySelfOnErazed)
        {
            _isDisappearing = true;
            StartCoroutine(Dissapear(DissapearingTime));
            // The collider goes off at once, while the fade takes its full time, so the object
            // can't be hit again while fading.
            if (GetComponent<Collider>())
                GetComponent<Collider>().enabled = false;
        }

        // Sounds are skipped while restoring a save; an empty OnErasedSound falls back to the
        // default scribble.
        if (!IsLoadingSave)
        {
            if (OnErasedSound != "")
                GameSounds.Instance.PlayOneShot(OnErasedSound, transform.position);
            else
                GameSounds.Instance.PlayOneShot("event:/SFX/Pencil/EraseScribble", transform.position);
        }
    }

    void ChangeGraphicsErased()
    {
        if (graphicsCurrent)
        {
            graphicsCurrent.SetActive(false);
        }

        if (graphicsToChangeList.Count > 0)
        {
            foreach (var go in graphicsToChangeList)
            {
                go.SetActive(false);
            }
        }

        if (graphicsErazed)
        {
            graphicsErazed.SetActive(true);
        }
    }

    public virtual GameObject GetNextObjectToSpawn(List<GameObject> objects)
    {
        // The index is advanced before use, so from 0 a list of three gives 1, 2, 0, 1 and so on.
        LastUsedIndex++;
        if (LastUsedIndex >= objects.Count)
        {
            LastUsedIndex = 0;
        }

        return objects[LastUsedIndex];
    }

    IEnumerator Dissapear(float time)
    {
        if (IsLoadingSave)
            time = 0;
        // Each 0.2 s step lowers the factor by 0.4: from 1 it goes 0.6, 0.2, 0, so the fade takes
        // about 0.6 s. When loading a save, time 0 skips the loop.
        var dissapearingTime = time;
        while (dissapearingTime > 0)
        {
            dissapearingTime -= 0.4f;
            dissapearingTime = Mathf.Clamp(dissapearingTime, 0f, 1f);
            if (_rendererMain)
                _rendererMain.material.SetFloat("_AppearFactor", dissapearingTime);
            foreach (var childRenderer in _childRenderers)
            {
                childRenderer.material.SetFloat("_AppearFactor", dissapearingTime);
            }

            yield return new WaitForSeconds(0.2f);
        }

        if (destroySelfOnErazed) gameObject.Deactivate();
    }

    IEnumerator Appear(float time)
    {
        var appearingTime = time;
        while (appearingTime > 0)
        {
            appearingTime += 0.4f;
            appearingTime = Mathf.Clamp(appearingTime, 0f, 1f);
            if (_rendererMain)
                _rendererMain.material.SetFloat("_AppearFactor", appearingTime);
            foreach (var childRenderer in _childRenderers)
            {
                childRenderer.material.SetFloat("_AppearFactor", appearingTime);
            }

            yield return new WaitForSeconds(0.2f);
        }
    }
}
