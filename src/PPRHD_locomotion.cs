/*
 * Moves a CharacterController first-person player from the legacy Input axes. Update reads input
 * and syncs the camera position, then moves the player and camera. Only after that does it refresh
 * the grounded and coyote state, so MovePlayer always sees the previous frame's customGrounded.
 * Velocity has two parts: a direct ground velocity set each frame from input, and an air velocity
 * that builds with input and decays each frame.
 */
using UnityEngine;

public class PPRHD_locomotion : MonoBehaviour
{
    public Transform playerCamera;
    public CharacterController _controller;
    public float speed;
    public float jumpForce;
    public float sensetivity;
    public bool customGrounded;
    public float _coyoteTime;
    private float gravity = -9.81f;
    public float coyoteTime = 1f;
    private int jumpAmount;
    public int jumpAmountMax = 2;
    private Vector3 CustomVelocity;
    private Vector3 PlayerMovementInput;
    private Vector2 PlayerMouseInput;
    private float xRot;
    public float speedReduction = 2;
    public float maxAcceleration = 20f;
    public float dragFactor = 0.5f;
    private Vector3 upwardVelocity;
    private Vector3 airCustomVelocity;
    
    private void Update()
    {
        PlayerMovementInput = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
        PlayerMouseInput = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

        // A step offset of 0 while airborne keeps the controller from stepping up ledges mid-air;
        // 0.5 is restored once grounded.
        if (!_controller.isGrounded)
        {
            _controller.stepOffset = 0;
        }
        else
        {
            _controller.stepOffset = .5f;
        }
        
        playerCamera.transform.position = transform.position;
        
        MovePlayer();
        MovePlayerCamera();

        if (_controller.isGrounded)
        {
            customGrounded = true;
            _coyoteTime = coyoteTime;
            jumpAmount = 0;
        }
        else
        {
            // After leaving the ground, jumping still counts as grounded until the timer drops
            // below 0. With coyoteTime 1 and 60 frames per second, that is about 60 frames.
            _coyoteTime -= Time.deltaTime;
            if (_coyoteTime >= 0)
            {
                customGrounded = true;
            }
            else
            {
                customGrounded = false;
            }
            
        }


    }

    private void MovePlayer()
    {
        Vector3 transformedMovement = transform.TransformDirection(PlayerMovementInput);
        
        Vector3 finalMovementVector = transformedMovement * speed;
        CustomVelocity.x = finalMovementVector.x;
        CustomVelocity.z = finalMovementVector.z;
        
        if (_controller.isGrounded)
        {
            // A small constant downward speed keeps the controller pressed against the ground.
            CustomVelocity.y = -1f;
        }
        else
        {
            // gravity * (-2) is +19.62, so the downward speed grows by 19.62 units per second each
            // second in the air.
            CustomVelocity.y -= gravity * (-2) * Time.deltaTime;
        }

        if (Input.GetButtonDown("Jump"))
        {
            if (customGrounded)
            {
                CustomVelocity.y = jumpForce;
                jumpAmount++;
                // Zeroing the timer means the next airborne frame drops it below 0, so the coyote
                // window cannot give a second ground jump.
                _coyoteTime = 0f;
            }
            else
            {
                if (jumpAmount < jumpAmountMax)
                {
                    CustomVelocity.y = jumpForce;
                    // Setting the count straight to 2 means that, with the default jumpAmountMax
                    // of 2, only one air jump is allowed before landing resets the count.
                    jumpAmount = 2;
                }
            }
        }
        
        // Each frame adds input times maxAcceleration times deltaTime, then scales by dragFactor.
        // With a drag factor of 0.5 and steady input, this settles at the per-frame addition; for
        // example, 20 times 0.016 gives 0.32. It is cleared while customGrounded, including the
        // coyote window.
        airCustomVelocity += transformedMovement * maxAcceleration * Time.deltaTime;
        airCustomVelocity *= dragFactor;
        if (customGrounded)
        {
            airCustomVelocity = Vector3.zero;
        }
        
        _controller.Move((CustomVelocity+airCustomVelocity) * Time.deltaTime);
    }
    
    

    /// <summary>
    /// Pitch is kept on the camera and clamped to plus or minus 90 degrees so the view cannot flip.
    /// Yaw turns the whole body, which changes the direction TransformDirection uses in MovePlayer.
    /// </summary>
    private void MovePlayerCamera()
    {
        xRot -= PlayerMouseInput.y * sensetivity;
        xRot = Mathf.Clamp(xRot, -90f, 90f);
        transform.Rotate(0f, PlayerMouseInput.x * sensetivity, 0f);
        playerCamera.transform.localRotation = Quaternion.Euler(xRot, 0f, 0f);
    }
}
