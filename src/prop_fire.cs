/*
 * Configures a fire particle effect from its fields in Awake: shape radius, emission rate and a
 * duration of half the lifetime. Start schedules the object's destruction after time_to_stop
 * seconds and casts a ray 5 units down from the particles. A hit on geo-tagged geometry moves the
 * particles to the hit point, any other hit hides them, and no hit leaves them in place.
 */
using UnityEngine;
using UnityTimer;

public class prop_fire : MonoBehaviour
{

    public ParticleSystem particles;
    public float time_to_stop = 3;

    public float radius = 10f;
    public float rate_over_time = 300f;

    void Awake()
    {
        // Clears any rotation inherited from the parent, so the particles start world-aligned.
        particles.transform.rotation = Quaternion.identity;
        // Particle modules are views onto the system, so setting properties on these local copies
        // changes the particle system itself.
        var shapeModule = particles.shape;
        var emissionModule = particles.emission;

        var mainModule = particles.main;
        // Example: time_to_stop 3 gives an emission duration of 1.5 s.
        mainModule.duration = time_to_stop * 0.5f;

        shapeModule.radius = radius;
        emissionModule.rateOverTime = rate_over_time;

        particles.gameObject.SetActive(true);


    }
    void Start()
    {
        
        // The whole object, including the particles, is destroyed after time_to_stop seconds,
        // whatever the raycast finds.
        Timer.Register(time_to_stop, () => Destroy(gameObject));

        RaycastHit hit;
        Physics.Raycast(new Ray(particles.transform.position, Vector3.down), out hit, 5);

        if (hit.collider != null)
        {
            if (hit.transform.CompareTag("geo"))
            {
                particles.transform.position = hit.point;

            }
            else
            {
                particles.gameObject.SetActive(false);
            }

        }
    }

    
}
