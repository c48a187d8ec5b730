/*
 * Waits three seconds after Start, fades the attached Image to transparent over three seconds,
 * then destroys its GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PPRHD_UI_BloodOnScreenElement : MonoBehaviour
{
    private void Start()
    {
        UnityTimer.Timer.Register(3f, () =>
        {
            GetComponent<Image>().DOFade(0, 3).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        });
    }
}
