/*
 * The flashlight key toggles the Light on this object and plays an on or off sound event at the
 * parent's position. turn_light sets the light directly without sound.
 */
using Controls;
using UnityEngine;

public class flash_light : MonoBehaviour
{
	[Zenject.Inject] private IInput _input = null;
	[Zenject.Inject] private IGameSounds _sounds = null;
	
	Light myLight;

	void Awake()
	{
		myLight = GetComponent<Light>();
		// The light always starts off.
		myLight.enabled = false;
	}

	void Update()
	{
		if( _input.GetKeyDown(GameKey.Flashlight) )
		{
			myLight.enabled = !myLight.enabled;
			string eventPath = myLight.enabled ? "event:/SFX/Player/FlashlightOn" : "event:/SFX/Player/FlashlightOff";
			_sounds.PlayOneShot(eventPath, transform.parent.position);
		}
	}

	public void turn_light(bool power)
	{
		myLight.enabled = power;
	}
}
