/*
 * Plays a footstep sound each time the object has moved a set distance plus a random extra of 0 to
 * 0.5 while the player is grounded.
 */
using FMODUnity;
using UnityEngine;

public class PPRHD_FMOD_player_handler : MonoBehaviour
{
    public float m_StepDistance = 2f;

    private float m_StepRand;

    private Vector3 m_PrevPos;
    private float m_DistanceTravelled;

    private PPRHD_player_locomotion_rb player;

    private void Awake()
    {
        player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
    }

    private void Update()
    {
        m_DistanceTravelled += (transform.position - m_PrevPos).magnitude;
        if (m_DistanceTravelled >= m_StepDistance + m_StepRand)
        {
            // While the player is airborne the distance keeps adding up, so the first grounded
            // frame past the threshold plays a step at once.
            if(player.IsRealGrounded == true)
            {
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/FootstepBasic", transform.position);
                m_StepRand = Random.Range(0f, 0.5f);
                m_DistanceTravelled = 0.0f;
            }
        }
        m_PrevPos = transform.position;
    }
}
