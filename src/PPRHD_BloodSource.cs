/*
 * Refills the player's blood resource while the player stands inside this trigger. Entering or
 * leaving on the PPRHD_Player layer toggles isPlayerIn. While the player is inside, Update adds 10
 * blood every 0.25 seconds with a message, a screen flash and a sound, as long as the Heal ability
 * is unlocked and blood is below its maximum.
 */
using Inventory;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;

public class PPRHD_BloodSource : MonoBehaviour
{
	[Inject] private IAbilities _abilities;
	[Inject] private IPlayerInventory _playerInventory;

	private float timer;
	private float logInterval = 0.25f;
	private bool isPlayerIn;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Player"))
		{
			isPlayerIn = true;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("PPRHD_Player"))
		{
			isPlayerIn = false;
			// Resetting on exit makes each new visit wait a full interval before the first gain.
			timer = 0f;
		}
	}

	void Update()
	{
		if (!isPlayerIn) return;

		if (!_abilities.Get(AbilityType.Heal).IsUnlocked) return;

		var blood = _playerInventory.Get(PPRHD_ResourceType.blood, true);
		if (blood.AmountInt >=  blood.MaxAmount) return;

		timer += Time.deltaTime;

		if (timer >= logInterval)
		{
			float bloodAmount = 10f;
			Singleton<PPRHD_player_inventory>.Instance.AddResourceAmount(PPRHD_ResourceType.blood, bloodAmount);
			Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("Blood +" + bloodAmount.ToString(), false, false, false);
			Singleton<PPRHD_player_feedback>.Instance.flash_screen(Color.limeGreen, 0.2f, 0.25f);
			GameSounds.Instance.PlayOneShot("event:/SFX/Player/PickupHealth", transform.position, false);
			timer = 0f;
		}
	}
}
