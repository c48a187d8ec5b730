/*
 * Debug input for tweens. Holding keypad 4 or 5 moves the object 10 units along x over 10 seconds,
 * and keypad 6 kills its tweens.
 */
using UnityEngine;
using DG.Tweening;

public class test_dotween_killer : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // GetKey is true on every frame the key is held, so a new tween starts each frame.
        if (Input.GetKey(KeyCode.Keypad4))
        {
            StartTween(1f);
        }

        if (Input.GetKey(KeyCode.Keypad5))
        {
            StartTween(-1f);
        }

        if (Input.GetKey(KeyCode.Keypad6))
        {
            KillTween();
        }
    }

    void StartTween(float mp)
    {
        transform.DOMoveX(transform.position.x + 10 * mp, 10).SetEase(Ease.Linear);
    }

    void KillTween()
    {
        transform.DOKill();
    }
}
