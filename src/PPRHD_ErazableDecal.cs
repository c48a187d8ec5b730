/*
 * An HDRP decal that starts out drawn and fades away when erased, then switches to another decal
 * material from a shared list. Construct adds a box collider half the projector's size, keeps the
 * original material, tags the object as drawable and marks it drawn. Drawing restores the original
 * material and fades the decal in. Erasing fades it out, except that once a change-once decal has
 * changed, erasing only destroys its collider.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Extensions;
using UnityEngine;
using Zenject;

public class PPRHD_ErazableDecal : PPRHD_DrawableChangableObject
{
    private BoxCollider boxCollider;
    private Material ogMaterial;
    private UnityEngine.Rendering.HighDefinition.DecalProjector decalProjector;


    private Coroutine appearCoroutine, disAppearCoroutine;

    private void Reset()
    {
        changeOnce = true;
    }

    [Inject]
    void Construct()
    {
        boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.size = GetComponent<UnityEngine.Rendering.HighDefinition.DecalProjector>().size/2;
        ogMaterial = GetComponent<UnityEngine.Rendering.HighDefinition.DecalProjector>().material;
        decalProjector = GetComponent<UnityEngine.Rendering.HighDefinition.DecalProjector>();
        gameObject.tag = "PPRHD_Drawable";
        // Because it starts drawn and marked as interacted, the base attention effect stays off.
        alreadyDrawn = true;
        DrawnOrErasedOnce = true;
    }

    protected override void Start()
    {
        base.Start();
        // The effect's object is also deactivated, not just stopped.
        PencilAttentionVFX.gameObject.SetActive(false);
    }

    public override void OnDrawn()
    {
        base.OnDrawn();
        decalProjector.material = ogMaterial;

        if(appearCoroutine != null)
            StopCoroutine(appearCoroutine);
        appearCoroutine = StartCoroutine(Appear(1f));
    }
    
    public override void OnErazed()
    {
        // After its first change, a change-once decal no longer fades. Only its collider is
        // destroyed.
        if (changeOnce && ChangedOnce)
        {
            Destroy(boxCollider);
            return;
        }
        base.OnErazed();
        
        if(disAppearCoroutine != null)
            StopCoroutine(disAppearCoroutine);
        disAppearCoroutine = StartCoroutine(Dissapear(1f));
    }

    IEnumerator Dissapear(float time)
    {
        var dissapearingTime = time;
        while (dissapearingTime > 0f)
        {
            // Each step removes 0.4 and then waits 0.2 s. Starting from 1, the fade goes to 0.6,
            // then 0.2, and the second step falls to half of time or below.
            dissapearingTime -= 0.4f;
            dissapearingTime = Mathf.Clamp(dissapearingTime, 0f, 1f);
            decalProjector.fadeFactor = dissapearingTime;

            // This swaps to the next material, restores full fade and stops this coroutine.
            if ((dissapearingTime / time) <= 0.5f)
            {
                decalProjector.material = PPRHD_VFX_tools.Data.erasableDecals.NextItem();
                if(disAppearCoroutine != null)
                    StopCoroutine(disAppearCoroutine);
                decalProjector.fadeFactor = 1f;
            }
            
            yield return new WaitForSeconds(0.2f);

            if (destroySelfOnErazed)
                gameObject.Deactivate();
        }
    }

    IEnumerator Appear(float time)
    {
        // With time 1 the fade rises through three steps, 0.4, 0.8 and then 1 after clamping, each
        // followed by a 0.2 s wait.
        decalProjector.fadeFactor = 0;
        float appearingTime = 0f;
        while (appearingTime < time)
        {
            appearingTime += 0.4f;
            appearingTime = Mathf.Clamp(appearingTime, 0f, 1f);
            decalProjector.fadeFactor = appearingTime;

            yield return new WaitForSeconds(0.2f);
        }
    }
}
