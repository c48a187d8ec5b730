using UnityEngine;
using System.Collections;

//Used for various effects which needs to be activated on click
public class PlayFX : MonoBehaviour 
{
    public Transform effectToPlay;
    public Vector3 effectPos;
	
	void OnMouseDown () 
	{
        // Each click starts its own delayed spawn, so rapid clicks stack effects.
        StartCoroutine(PlayEffect());
	}

    IEnumerator PlayEffect()
    {
        yield return new WaitForSeconds(0.2f);
        Instantiate(effectToPlay, effectPos, Quaternion.identity);
    }
}
