/*
 * Drives procedural recoil for a first-person object: Recoil pushes the target position back along
 * local z and adds rotation to the target, a fixed pitch of recoilX plus random yaw and roll
 * within ±recoilY and ±recoilZ, and each Update eases the targets back to rest and the shown pose
 * toward the targets. Position rests at initialGunPosition and rotation at zero, so quick repeated
 * shots stack offsets that then decay.
 */
using UnityEngine;

public class PPRHD_first_person_object : MonoBehaviour
{
	protected Transform cameraTransform;
	public Vector3 initialGunPosition;
	protected Vector3 currentRotation;
	protected Vector3 targetRotaion;
	protected Vector3 targetPosition;
	protected Vector3 currentPosition;

    [SerializeField] private float recoilX = -2f;
    [SerializeField] private float recoilY = 2f;
    [SerializeField] private float recoilZ = 7f;
    [SerializeField] private float kickBackZ = 0.05f;       
        
    public float snappiness = 50f;
    public float returnAmount = 8f;
    
    void Start() 
    {
        transform.localPosition = initialGunPosition;
        targetPosition = initialGunPosition;
        currentPosition = initialGunPosition;
    }

    void Update()
    {
        AnimatedProceduralSway();
    }

    protected void AnimatedProceduralSway()
    {
        targetRotaion = Vector3.Lerp(targetRotaion, Vector3.zero, Time.deltaTime * returnAmount);
        // The target decays with deltaTime while the pose follows with fixedDeltaTime, so the
        // follow step does not change with frame rate; once snappiness times fixedDeltaTime
        // reaches 1, the pose jumps straight to the target.
        currentRotation = Vector3.Slerp(currentRotation, targetRotaion, Time.fixedDeltaTime * snappiness);
        transform.localRotation = Quaternion.Euler(currentRotation);
        
        back();
    }

    protected void recoil(float recoilX, float recoilY, float recoilZ, float kickBackZ)
    {
        targetPosition -= new Vector3(0, 0, kickBackZ);
        targetRotaion += new Vector3(recoilX, Random.Range(-recoilY, recoilY), Random.Range(-recoilZ, recoilZ));
	}

    public void Recoil()
    {
        recoil(recoilX, recoilY, recoilZ, kickBackZ);
    }

    protected void back()
    {
        targetPosition = Vector3.Lerp(targetPosition, initialGunPosition, Time.deltaTime * returnAmount);
        currentPosition = Vector3.Lerp(currentPosition, targetPosition, Time.fixedDeltaTime * snappiness);
        transform.localPosition = currentPosition;
    }
}
