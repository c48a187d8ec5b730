using UnityEngine;

/// <summary>
/// The heal effect on the player camera: its particles burst in proportion to the intensity.
/// </summary>
public class PPRHD_VFX_HealVfx : MonoBehaviour
{
    [SerializeField] private ParticleSystem _particles;
    [SerializeField] private int _particlesPerIntensity = 20;

    public void PlayHealVFX(float intensity = 1f)
    {
        if (_particles == null)
        {
            return;
        }

        _particles.Emit(Mathf.Max(1, Mathf.RoundToInt(_particlesPerIntensity * intensity)));
    }
}
