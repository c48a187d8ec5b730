/*
 * On entering its animator state, finds clips named state_name in the controller's clip list. At
 * each matching index it sets a randomly chosen entry of attack_animation.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class animation_state_random_animation : StateMachineBehaviour
{
	public string state_name;
	public List<Motion> attack_animation = new List<Motion>();

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		for( int i = 0; i < animator.runtimeAnimatorController.animationClips.Length; i++)
		{
			if(animator.runtimeAnimatorController.animationClips[i].name == state_name)
			{
				// The integer Range excludes its upper bound, so any list index can be chosen. The
				// list must hold at least one entry.
				animator.runtimeAnimatorController.animationClips.SetValue(attack_animation[ Random.Range(0 , attack_animation.Count)], i);
			}
		}
	}
}
