/*
 * Idle wobble for an object. Every 0.75 seconds it toggles the local scale between its initial
 * value and 1.1 times that. Depending on the flags, it also toggles the rotation between its
 * initial value and a random tilt about the object's forward axis. The initial pose is captured in
 * Awake, before the looping coroutine starts.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering.HighDefinition;
using UniRx.Triggers;

namespace DALDELOR.Scripts
{
    public class PPRHD_DrawableObjectEffects : MonoBehaviour
    {
        public bool do_scale = true;
        public bool do_rotation = true;

        Vector3 initial_scale;
        Quaternion initial_rotation;

        void Start()
        {
        }

        void Awake()
        {
            initial_scale = transform.localScale;
            initial_rotation = transform.localRotation;
            StartCoroutine(animation());
        }

        IEnumerator animation ()
        {
            while (true)
            {
                if (do_scale)
                {
                    // Unity's == compares vectors and quaternions approximately, so the values set
                    // last frame reliably match the stored initial pose.
                    if (transform.localScale == initial_scale)
                    {
                        transform.localScale = initial_scale * 1.1f;
                    } else
                    {
                        transform.localScale = initial_scale;
                    }
                }
                if (do_rotation)
                {
                    if (transform.localRotation == initial_rotation)
                    {
                        // The integer Range excludes 11, so the tilt is a whole number from -10 to
                        // 10 degrees. A roll of 0 leaves the rotation equal to the initial one, so
                        // the next cycle tilts again.
                        transform.Rotate(transform.forward, Random.Range(-10, 11), Space.World);
                    } else
                    {
                        transform.localRotation = initial_rotation;
                    }
                }
                yield return new WaitForSeconds(0.75f);
            }
        }
    }
}
