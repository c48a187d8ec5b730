/*
 * Runs one jumpscare. OnStart shows the graphics, plays the start sound and starts a loop sound
 * attached to the player camera. OnEnd undoes that and can spawn a corpse. While the camera
 * reports IsJumpScared, Update deals 2 damage and draws blood on screen each time the half-second
 * timer finishes.
 */
using DALDELOR.Scripts;
using UnityEngine;
using UnityTimer;
using Zenject;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

public class Jumpscare : MonoBehaviour
{
    [Inject] private IPlayer _player;

    public bool DisableWeapons;
    public bool DisableInput;
    [FMODUnity.EventRef]
    public string OnStartSound;
    [FMODUnity.EventRef]
    public string OnEndSound;
    [FMODUnity.EventRef]
    public string OnLoopSound;
    public GameObject graphics;

    private Timer damageTimer;
    public float jumpscareTime = 1;
    private ManualTimer _timer = new(.5f);
    private FMOD.Studio.EventInstance loopSoundInstance;
    public GameObject spawnCorpse;

    private void Awake()
    {
        graphics.SetActive(false);

        // Creates the loop instance only when a loop event is set, attached to the camera so it
        // follows the player.
        if (OnLoopSound != "")
        {
            loopSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(
                OnLoopSound,
                ToolsEngine.Singleton<PPRHD_player_camera>.Instance.transform
            );
        }
    }

    public virtual void OnStart()
    {
        graphics.SetActive(true);
        PPRHD_Music.Instance.PlaySound(OnStartSound, Vector3.zero, true);
        loopSoundInstance.start();
    }

    private void Update()
    {
        if (!ToolsEngine.Singleton<PPRHD_player_camera>.Instance.IsJumpScared) return;
        _timer.Update();
        if (_timer.IsFinished.Value)
        {
            _player.Health.Damage(new PPRHD_Damage(2));
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen(2);
            // Restarting keeps a steady rate: two seconds of being scared give about four hits of
            // 2 damage.
            _timer.Restart();
        }
    }

    public virtual void OnEnd()
    {
        PPRHD_Music.Instance.PlaySound(OnEndSound, Vector3.zero, true);
        loopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        graphics.SetActive(false);
        if (spawnCorpse != null)
        {
            GameObject p = Instantiate(spawnCorpse, graphics.transform.position, graphics.transform.rotation);
            Rigidbody rb;
            if (p.TryGetComponent<Rigidbody>(out rb))
            {
                // The impulse has magnitude 5 along the negated camera forward; AddRelativeForce
                // reads it in the corpse rigidbody's own local axes.
                rb.AddRelativeForce(ToolsEngine.Singleton<PPRHD_player_camera>.Instance.transform.forward * -5,
                    ForceMode.Impulse);
            }
        }
    }
}
