using UnityEngine;

public class PPRHD_AnimatorRandomFrame : MonoBehaviour
{
	public Animator animator;
	public string animationName;

	void Start()
	{
		// The normalized start time in 0 to 1 puts copies of the same animation out of step.
		animator.Play(animationName, 0, Random.value); // начать с случайного кадра анимации
	}
}
