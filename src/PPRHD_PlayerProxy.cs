/*
 * Gives other objects simple player commands: killing the player, toggling the flashlight,
 * teleporting, turning input on or off, unlocking achievements and shaking the camera. Each
 * command is passed on to a scene singleton or to the injected input and Steam services.
 */
using Controls;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;

public class PPRHD_PlayerProxy : MonoBehaviour
{

	[Inject] private ISteam _steam;
	[Inject] private IInput _input;

	public void Die()
	{
		// The kill goes through the normal damage path as a 99999 hit with KillZone set.
		Singleton<PPRHD_player_locomotion_rb>.Instance.Health.Damage(new PPRHD_Damage(99999f){KillZone = true});
	}

	public void FlashlightOnOff(bool on)
	{
		if(on)
			Singleton<PPRHD_player_ability_manager>.Instance.TryStart(AbilityType.Flashlight);
		else
			Singleton<PPRHD_player_ability_manager>.Instance.Stop(AbilityType.Flashlight);
	}


	public void TeleportPlayer(Transform transform)
	{
		Singleton<PPRHD_player_locomotion_rb>.Instance.Stop(); //reset velocities
		// Sets the rigidbody's position, not the transform's. Only the camera's facing is copied
		// from the target; the body's rotation is left as it is.
		Singleton<PPRHD_player_locomotion_rb>.Instance.rb.position = transform.position;
		Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.transform.forward = transform.forward;
	}

	public void EnableDisablePlayerInput(bool enable)
	{
		_input.CameraEnabled = enable;
		_input.GameplayEnabled = enable;
	}

	public void UnlockAchievement(string ach)
	{
		// An empty name is skipped and never reaches Steam.
		if(ach != "")
			_steam.UnlockAchievement(ach);
	}

	public void Shake(float seconds, float strengthMultiplier = 1f)
	{
		Singleton<PPRHD_player_feedback>.Instance.ContShakeStart(strengthMultiplier, seconds, new Vector3(1, 1, 1),-1, -1, -1);

	}

	public void SimpleShakeSeconds(float seconds = 1f)
	{
		Singleton<PPRHD_player_feedback>.Instance.ContShakeStart(3, seconds, new Vector3(1, 1, 1),50, 0, -1);
	}

}
