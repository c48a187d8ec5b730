/*
 * Detects a socket object entering its trigger and switches to the powered state. It stops the
 * looping power-off sound, plays the power-on sounds, pins the object through its OnReceived, and
 * raises both a relay and a UnityEvent. ReceiveSocket holds the state and visual part, and
 * construction and loading also use it. Those paths restore the state silently, with no sounds or
 * events and no call to the socket object.
 */
using UnityEngine;
using Sigtrap.Relays;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using UnityEngine.Events;

public class PPRHD_SocketReciever : BaseBehaviour, Saves.ISavable
{
    public bool SocketReceived;
    public Transform SocketPluggedTransform;
    public Light AttentionLight;

    public bool showAttentionLightWhenOn = true;
    public readonly Relay OnSocketReceived = new Relay();

    [SLevelScript("On Socket Received", Category = "Power")]
    public UnityEvent OnSocketReceived_;

    public GameObject ButtonTip;

    FMOD.Studio.EventInstance powerOnInstSound;
    FMOD.Studio.EventInstance powerOffInstSound;

    private void Start()
    {
        // Both instances are attached to this transform. The power-off sound starts at once and is
        // stopped with a fade when a socket arrives.
        powerOnInstSound = GameSounds.Instance.CreateInstanceAndAttachToObject("event:/SFX/Level/BatteryMachine/PowerOn", transform);
        powerOffInstSound = GameSounds.Instance.CreateInstanceAndAttachToObject("event:/SFX/Level/BatteryMachine/PowerOff", transform);
        powerOffInstSound.start();
    }

    protected override void Construct()
    {
        // Applies a SocketReceived flag that was already set on the component before play.
        if (SocketReceived)
            ReceiveSocket();
    }

    private void OnTriggerEnter(Collider other)
    {
        var pprhd_socket = other.GetComponentInParent<PPRHD_SocketObject>();

        // The socket component may sit on a parent of the touching collider. Once a socket is
        // received, every later entry is ignored.
        if (!pprhd_socket || SocketReceived) return;

        ReceiveSocket();

        powerOffInstSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        powerOnInstSound.start();
        GameSounds.Instance.PlayOneShot("event:/SFX/PROTOTYPE/Level/PowerOn", Singleton<PPRHD_player_camera>.Instance.transform.position);
        GameSounds.Instance.PlayOneShot("event:/SFX/Level/Battery/InsertBattery", transform.position);
        // Passes SocketPluggedTransform so the object snaps to it and follows it; that call also
        // turns off the object's colliders.
        pprhd_socket.OnReceived(SocketPluggedTransform);

        OnSocketReceived?.Dispatch();
        OnSocketReceived_?.Invoke();
    }

    void ReceiveSocket()
    {
        SocketReceived = true;

        // Only a light that has a PPRHD_LightFlicker changes: its flicker is turned off, its color
        // becomes green, and it is shown or hidden according to showAttentionLightWhenOn.
        if (AttentionLight && AttentionLight.GetComponent<PPRHD_LightFlicker>())
        {
            AttentionLight.GetComponent<PPRHD_LightFlicker>().enabled = false;
            AttentionLight.color = Color.green;
            AttentionLight.gameObject.SetActive(showAttentionLightWhenOn);
        }

        if (ButtonTip && ButtonTip.TryGetComponent(out MELDEVO_button buttonTip))
        {
            buttonTip.LockUnlock(true);
        }

        Singleton<PPRHD_Game>.Instance.HideTargetMarker(this.gameObject);
    }

    #region SAVE/LOAD

    public System.Type SavedDataType => typeof(Saved);
    public bool DontSave => !SocketReceived;

    public object Save()
    {
        return new Saved
        {
            SocketReceived = SocketReceived
        };
    }

    public void Load(object data)
    {
        var savedData = (Saved)data;
        if (savedData.SocketReceived)
        {
            ReceiveSocket();
        }
    }

    [System.Serializable]
    class Saved
    {
        public bool SocketReceived;
    }

    #endregion
}
