/*
 * Grabs the sibling Animation component at construction and plays its default clip when
 * PlayAnimation is called.
 */
using Cysharp.Threading.Tasks;
using Gameplay;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

public class PPRHD_AnimationComponentHack : BaseBehaviour
{
	public Animation Animation;
	protected override void Construct()
	{
		base.Construct();
		Animation = GetComponent<Animation>();
		
	}

	public void PlayAnimation()
	{
		Animation.Play();
	}
	
}
