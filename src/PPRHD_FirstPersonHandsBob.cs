/*
 * Sways the first-person hands and bobs a separate locator. Each frame, Update eases the local
 * rotation toward the rest rotation offset by mouse movement and strafe input. It also eases the
 * local position toward the rest height, offset by the vertical direction of the player's velocity
 * and by a landing locator. FixedUpdate advances a sine wave each physics step and writes it onto
 * bobLocator, except while the player is sliding.
 */
using UnityEngine;

public class PPRHD_FirstPersonHandsBob : MonoBehaviour
{
    public Transform bobLocator;
    public float drag = 2.5f;
    public float dragThreshold = 5f;
    public float smooth = 5f;
    public float positionDrag = 2.5f;
    public float positionDragThreshold = 5f;
    public float positionDragSmooth = 5f;
    public float Speed = 0.025f;
    /// <summary>
    /// A full wave resets the phase after 2π; a half wave resets after π and so only goes positive.
    /// </summary>
    public bool IsFullWave = true;
    public Vector3 Amount = new Vector3(1, 0, 0);
    public Transform landedPosLocator;
    public float swayAmount = 2f;

    private Quaternion localRotation;
    private float timer;
    private PPRHD_player_locomotion_rb player;

    private float yPos;
    private Vector3 velocity = Vector3.zero;
    private Vector3 localPosition;
    
    private void Start()
    {
        // The rest pose is captured once, and all sway is measured from it.
        localRotation = transform.localRotation;
        localPosition = transform.localPosition;
        player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
    }

    private void Update()
    {
        RotationSway();
        PositionSway();
    }

    private void FixedUpdate()
    {
        if (player.IsSliding) return;

        if (bobLocator)
        {
            Vector3 localPos = bobLocator.transform.localPosition;

            // В воздухе или медленно: доигрываем волну до нуля или середины и стоим
            if (!player.IsRealGrounded || player.rb.linearVelocity.magnitude <= 3f)
            {
                // Airborne or at a speed of 3 or less, the wave runs on until its phase is 0 or
                // within 0.01 of π, where sine is zero, and then holds. With Speed 0.025 the phase
                // passes 3.15, which is within 0.01 of π.
                if (timer == 0f || Mathf.Abs(timer - Mathf.PI) < 0.01) //A bit of a workaround to get the hand to land properly
                    return;
            }
            
            float loc = Mathf.Sin(timer);
            timer = timer + Speed;
            if (timer > Mathf.PI * (IsFullWave ? 2 : 1))
            {
                timer = 0f;
            }

            // A zero component leaves that axis of the locator untouched instead of writing zero
            // to it.
            if (Amount.x != 0)
            {
                localPos.x = Amount.x * loc;
            }

            if (Amount.y != 0)
            {
                localPos.y = Amount.y * loc;
            }

            if (Amount.z != 0)
            {
                localPos.z = Amount.z * loc;
            }

            bobLocator.transform.localPosition = localPos;
        }
    }

    private void RotationSway()
    {
        float m_HorizontalMove = -player.horizontalInput * drag * swayAmount;
        float m_XMove = -Input.GetAxis("Mouse X") * drag;
        float m_YMove = Input.GetAxis("Mouse Y") * drag;

        // Each offset is clamped to ±dragThreshold only when drag is not negative; with drag 2.5,
        // a Mouse X of 3 gives -7.5, which is clamped to -5.
        if (drag >= 0f)
        {
            m_XMove = m_XMove > dragThreshold ? dragThreshold : m_XMove;
            m_XMove = m_XMove < -dragThreshold ? -dragThreshold : m_XMove;
            m_HorizontalMove = m_HorizontalMove > dragThreshold ? dragThreshold : m_HorizontalMove;
            m_HorizontalMove = m_HorizontalMove < -dragThreshold ? -dragThreshold : m_HorizontalMove;
            m_YMove = m_YMove > dragThreshold ? dragThreshold : m_YMove;
            m_YMove = m_YMove < -dragThreshold ? -dragThreshold : m_YMove;
        }

        // Offsets are added to the rest Euler angles, so the pose drifts back to rest when input
        // stops.
        Quaternion targetRotation = Quaternion.Euler(localRotation.eulerAngles.x + m_YMove, localRotation.eulerAngles.y + m_XMove, localRotation.eulerAngles.z + m_HorizontalMove);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime * smooth);
    }

    private void PositionSway()
    {
        Vector3 curPosLocation = new Vector3
        {
            x = Mathf.Round(player.rb.linearVelocity.x),
            y = Mathf.Round(player.rb.linearVelocity.y),
            z = Mathf.Round(player.rb.linearVelocity.z)
        };

        // Velocity is rounded per axis and then normalized, so only its vertical direction
        // matters. Falling at (4, -3, 0) gives -0.6 and a lift of 0.6 × positionDrag, while a
        // speed below 0.5 on every axis rounds to zero and adds nothing. Half the landing
        // locator's height is added on top.
        float m_YMove = (-curPosLocation.normalized.y * positionDrag) + landedPosLocator.localPosition.y* 0.5f;

        if (positionDrag >= 0f)
        {
            m_YMove = m_YMove > positionDragThreshold ? positionDragThreshold : m_YMove;
            m_YMove = m_YMove < -positionDragThreshold ? -positionDragThreshold : m_YMove;
        }

        var swayPos = new Vector3(localPosition.x, localPosition.y + m_YMove, localPosition.z);

        // Lerping by deltaTime × positionDragSmooth eases toward the target each frame instead of
        // snapping to it.
        transform.localPosition = Vector3.Lerp(transform.localPosition, swayPos, Time.deltaTime * positionDragSmooth);
    }
}
