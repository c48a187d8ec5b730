/*
 * Spins a gib around its renderer's centre until its first collision. Once it moves slower than
 * 0.5 units per second, it strips its physics and children, shrinks to nothing over 60 seconds and
 * destroys itself.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class gib_logic : MonoBehaviour
{
    Rigidbody my_rb;
    
    [SerializeField] bool rotate_it = true; 
    Renderer gibRenderer;
    /// <summary>
    /// Degrees added on each Update call.
    /// </summary>
    float rotation_speed = 1;
    void Awake()
    {
        my_rb = GetComponent<Rigidbody>();
        
    }
    void Start()
    {
        gibRenderer = GetComponent<Renderer>();
        StartCoroutine(check_gibs_velocity());
        
        
    }


    void Update()
    {

        if (rotate_it)
        {
            // Rotating about the bounds centre spins the gib around its visible middle rather than
            // its pivot.
            transform.RotateAround(gibRenderer.bounds.center, transform.forward, rotation_speed);
                       
        }
        
    }

    IEnumerator check_gibs_velocity()
    {

        yield return new WaitForSeconds(0.1f);
        // The check starts after 0.1 s, then polls once per frame until speed falls below 0.5.
        while (my_rb.linearVelocity.magnitude >= 0.5f)
        {
            yield return null;
        }

        Destroy(my_rb);
        Destroy(GetComponent<MeshCollider>());

        if (transform.childCount > 0)
        {
            foreach (Transform item in transform)
            {
                Destroy(item.gameObject);
            }
        }

        GameObject gib = gameObject;
        // SetLink ties the tween to the gib so it dies with the object; OnComplete removes the gib
        // once the scale reaches zero after 60 s.
        transform.DOScale(Vector3.zero, 60f).SetLink(gib).OnComplete(() => Destroy(gib));
        // Only this component is removed; the scale tween, owned by DOTween, keeps running.
        Destroy(this);
    }

    /// <summary>
    /// Any collision stops the spin for good, since nothing sets rotate_it back to true.
    /// </summary>
    void OnCollisionEnter(Collision other)
    {
        rotate_it = false;

    }
}
