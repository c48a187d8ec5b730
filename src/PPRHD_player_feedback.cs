/*
 * Player feedback singleton covering camera shakes, time-scale effects, screen flashes and tints,
 * blood overlay images and on-screen messages. Shakes go through CameraShaker, using bounce and
 * Perlin parameter sets from the Inspector. Time effects run as coroutines through the injected
 * game state machine. Each starter stops both stored coroutines first, so only one effect owns the
 * time scale, and none of them does anything while the player singleton reports slow motion. UI
 * work goes through the PPRHD_UI singleton cached in OnAwake, so that singleton must exist by
 * then.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;


using UnityEngine.Audio;

using Assets.Scripts.Utils;
using CameraShake;
using DALDELOR.Scripts.ToolsEngine;
using Configs;
using Controls;
using StateMachine;
using UnityTimer;
using Zenject;
using Random = UnityEngine.Random;

public class PPRHD_player_feedback : Singleton<PPRHD_player_feedback>
{
    

    
    [Inject]
    private IInput _input;
    [Inject]
    private IGameStateMachine _gameStateMachine;
    private PPRHD_UI PprhdUI;

    private bool is_feedback_shaking =false;
    GameObject last_damaged_by_player_object;
    public ParticleSystem flash_white_particles;
    public float player_velocity = 0;
    Coroutine _timeSlowmCoroutine;
    Coroutine _timeSLowmoThanScaleCoroutine;

    /// <summary>
    /// Held only for an endless Perlin shake, so that ContShakeStop can remove it.
    /// </summary>
    private ICameraShake _contShakeInstance;
    private PPRHD_screen_shake _pprhdScreenShake;

    [SerializeField] private BounceShake.Params hitScreenShakeParamsBounce;
    [SerializeField] private BounceShake.Params killScreenShakeParamsBounce;
    [SerializeField] private BounceShake.Params bigScreenShakeParamsBounce;
    [SerializeField] private PerlinShake.Params contPerlinScreenShakeParams;

    protected override void OnAwake()
    {
        base.OnAwake();
        PprhdUI = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_UI>.Instance; 
    }
    

    void Start()
    {

    }

    void Update()
    {
        
    }

    public void ShakeSmall()
    {
        CameraShaker.Shake(new BounceShake(hitScreenShakeParamsBounce));
    }
    
    public void ShakeSmall(Vector3 pos)
    {
        CameraShaker.Shake(new BounceShake(hitScreenShakeParamsBounce, pos));
    }

    public void ShakeMid(float multiplier = 1)
    {
        // Rotation strength is scaled by multiplier; for example, a base of 2 with a multiplier of
        // 1.5 gives 3. Every other value comes from the serialized set.
        var rotationStrength = killScreenShakeParamsBounce.rotationStrength * multiplier;
        var shakeParams = new BounceShake.Params(killScreenShakeParamsBounce);
        shakeParams.rotationStrength = rotationStrength;
        CameraShaker.Shake(new BounceShake(shakeParams));
    }
    public void ShakeMid(Vector3 pos)
    {
        CameraShaker.Shake(new BounceShake(killScreenShakeParamsBounce, pos));
    }

    public void ShakeBig(float multiplier = 1)
    {
        var rotationStrength = bigScreenShakeParamsBounce.rotationStrength * multiplier;
        var shakeParams = new BounceShake.Params(bigScreenShakeParamsBounce);
        shakeParams.rotationStrength = rotationStrength;
        CameraShaker.Shake(new BounceShake(shakeParams));
    }

    /// <summary>
    /// Per-call overrides of the serialized Perlin params. eulerAngles defaults to a pure roll of
    /// (0,0,1) and is scaled by strengthMp, so strengthMp 2 gives (0,0,2); a zero vector counts as
    /// the default too. attack and decay apply only when non-negative, and freq only when above
    /// zero.
    /// </summary>
    public void ContShakeStart(float strengthMp = 1f, float time = 1f, Vector3 eulerAngles = default,
        float freq = -1, float attack = -1, float decay = -1) {
        var shakeParams = new PerlinShake.Params(contPerlinScreenShakeParams);

        if (eulerAngles == default) {
            eulerAngles = new Vector3(0f, 0f, 1f);
        }

        eulerAngles *= strengthMp;

        shakeParams.strength.eulerAngles = eulerAngles;

        if (freq > 0) {
            for (int i = 0; i < shakeParams.noiseModes.Length; i++) {
                shakeParams.noiseModes[i].freq = freq;
            }
        }

        if(attack >= 0)
            shakeParams.envelope.attack = attack; 
        if(decay >= 0)
            shakeParams.envelope.decay = decay; 

        // A time of -1 makes an endless shake (sustain 99999) whose instance is kept for
        // ContShakeStop. Any other value sustains for that many seconds, and that shake is not
        // tracked.
        if (time != -1) {
            shakeParams.envelope.sustain = time;
            CameraShaker.Shake(new PerlinShake(shakeParams));
        } else {
            shakeParams.envelope.sustain = 99999;
            _contShakeInstance = new PerlinShake(shakeParams); 
            CameraShaker.Shake(_contShakeInstance);
        }
    }

    public void ContShakeStop() {
        // Removes only the most recently started endless shake.
        if(_contShakeInstance != null)
            CameraShaker.Instance.PPRHD_RemoveShake(_contShakeInstance); 
    }

    public void ShakeExplostion(float strength, float duration)
    {
        CameraShaker.Presets.Explosion2D(0f, strength, duration);
    }

    public void show_hitmarker_death()
    {
         
        PPRHD_UI_manager.Instance.show_hitmarker_death();
        
    }

    public void show_hitmarker()
    {
        
        PPRHD_UI.Instance.FlashCrosshair();
        
    }

    
    public void use_shake()
    {
        
    }

    public void jump_onto_shake()
    {
        
    }

    public void weapon_shake_light()
    {
        ShakeSmall();      
    }

    public void weapon_shake_medium()
    {
        CameraShaker.Presets.Explosion2D(1f, 3f, 0.5f); ;   
    }

    public void weapon_shake_hard_punch()
    {
        
    }

    public void explosion_shake_medium()
    {
        
    }

    /// <summary>
    /// Stops any running effect first, so an earlier coroutine cannot restore the time scale in the
    /// middle of the freeze.
    /// </summary>
    public void freeze_frame(float time = 1)
    {
        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.IsInSlowMo)
        {
            return;
        }
        if (_timeSLowmoThanScaleCoroutine != null)
        {
            StopCoroutine(_timeSLowmoThanScaleCoroutine);
        }
        if(_timeSlowmCoroutine != null)
        {
            StopCoroutine(_timeSlowmCoroutine);
        }
        _timeSlowmCoroutine = StartCoroutine(do_freeze_frame(time));
    }

    public void slowdown_time(float time = 1, float timescale = 0.5f)
    {
        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.IsInSlowMo)
        {
            return;
        }
        if (_timeSLowmoThanScaleCoroutine != null)
        {
            StopCoroutine(_timeSLowmoThanScaleCoroutine);
        }
        if (_timeSlowmCoroutine != null)
        {
            StopCoroutine(_timeSlowmCoroutine);
        }
        _timeSlowmCoroutine = StartCoroutine(do_freeze_frame(time, timescale));
    }

    /// <summary>
    /// The default timescale of 0 gives a full freeze, while slowdown_time passes its own scale.
    /// The scale goes through Difficulty.ApplyPlayerSlowMo first. WaitForSecondsRealtime keeps the
    /// wait counting while scaled time is stopped.
    /// </summary>
    IEnumerator do_freeze_frame(float freeze_duration = 1, float timescale = 0)
    {
        _gameStateMachine.ChangeTimeScale(Difficulty.ApplyPlayerSlowMo(timescale), false);

        yield return new WaitForSecondsRealtime(freeze_duration);
        _gameStateMachine.ChangeTimeScale(1f, false);
    }

    public void freeze_frame_than_slowmo(float timeToFreeze = 0.2f, float timeToSlowMo = 1, float slowMoScale = 0.5f, bool resetTimeScale = true)
    {
        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.IsInSlowMo)
        {
            return;
        }
        if (_timeSlowmCoroutine != null)
        {
            StopCoroutine(_timeSlowmCoroutine);
        }
        if(_timeSLowmoThanScaleCoroutine != null)
        {
            StopCoroutine(_timeSLowmoThanScaleCoroutine);
        }
        _timeSLowmoThanScaleCoroutine = StartCoroutine(do_freeze_frame_than_slowmp(timeToFreeze, timeToSlowMo, slowMoScale, resetTimeScale));
    }

    /// <summary>
    /// Runs in three phases. Time scale 0 holds for timeToFreeze real seconds, then the adjusted
    /// slow scale for timeToSlowMo. Finally the scale returns to 1, unless resetTimeScale is false,
    /// in which case the slow scale stays.
    /// </summary>
    IEnumerator do_freeze_frame_than_slowmp(float timeToFreeze = 0.5f, float timeToSlowMo = 1, float slowMoScale = 0.5f, bool resetTimeScale = true)
    {
        // The freeze itself is not passed through ApplyPlayerSlowMo.
        _gameStateMachine.ChangeTimeScale(0f, false);
        yield return new WaitForSecondsRealtime(timeToFreeze);
        _gameStateMachine.ChangeTimeScale(Difficulty.ApplyPlayerSlowMo(slowMoScale), false);
        yield return new WaitForSecondsRealtime(timeToSlowMo);

        if(resetTimeScale)
            _gameStateMachine.ChangeTimeScale(1f, false);
    }

    public void slowmo_ramp_to_normal(float startScale = 0.05f, float restoreDuration = 1.5f)
    {
        if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.IsInSlowMo)
        {
            return;
        }
        if (_timeSlowmCoroutine != null)
        {
            StopCoroutine(_timeSlowmCoroutine);
        }
        if (_timeSLowmoThanScaleCoroutine != null)
        {
            StopCoroutine(_timeSLowmoThanScaleCoroutine);
        }
        _timeSLowmoThanScaleCoroutine = StartCoroutine(do_slowmo_ramp_to_normal(startScale, restoreDuration));
    }

    IEnumerator do_slowmo_ramp_to_normal(float startScale, float restoreDuration)
    {
        
        // instantly drop to low slowmo
        startScale = Difficulty.ApplyPlayerSlowMo(startScale);
        _gameStateMachine.ChangeTimeScale(startScale, false);

        // ramp slowmo to normal
        float elapsed = 0;
        // Uses unscaled time so the ramp advances at real speed. Example: with an adjusted start
        // of 0.05 and restoreDuration 1.5, after 0.75 s the scale is Lerp(0.05, 1, 0.5) = 0.525.
        while (elapsed < restoreDuration)
        {
            elapsed += Time.unscaledDeltaTime;


            float progress = Mathf.Clamp01(elapsed / restoreDuration);
            _gameStateMachine.ChangeTimeScale(Mathf.Lerp(startScale, 1f, progress), false);
            yield return null;
        }
        // Needed when restoreDuration is 0 or less and the loop never runs.
        _gameStateMachine.ChangeTimeScale(1f, false);
    }

    public void flash_screen()
    {
        if (flash_white_particles)
        {
            flash_white_particles.Emit(1);            
        }
    }
    /// <summary>
    /// An alpha above 0 overrides the colour's alpha, while the default -1 keeps it.
    /// </summary>
    public void flash_screen(Color color, float speed = 1, float alpha = -1)
    {
        if (alpha > 0)
        {
            color.a = alpha;
        }
        PprhdUI.Flash.Flash( color, speed);
    }

    public void tint_screen(Color color)
    {
        PprhdUI.Flash.Tint( color);
    }

    /// <summary>
    /// Draw blood on screen, avoid more than 8 particles to save perfomance
    /// </summary>
    public void DrawBloodOnScreen(int amount = 1)
    {
        // Stops as soon as the container holds 8 images, so a call may add fewer than amount.
        for (int i = 0; i < amount; i++)
        {
            // cap out at 8 particles
            if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_UI>.Instance.BloodContainer.transform.childCount >= 8)
            {
                return;
            }
            SpawnBloodOnScreen();
        }
    }

    /// <summary>
    /// Spawns amount images and tints each one; no child-count limit applies here.
    /// </summary>
    public void DrawBloodOnScreen(int amount, Color color)
    {
        for (int i = 0; i < amount; i++)
        {
            SpawnBloodOnScreen().color = color;
        }
    }

    private Image SpawnBloodOnScreen()
    {
        // Picks a random prefab from the blood list and places it up to 700 units off the
        // container's position on x and y. It is scaled to 0.2–0.35 of its size and rolled 0–360
        // degrees. The Image is returned so callers can tint it.
        GameObject mySpark = Instantiate(RandomUtil.NextItem(PPRHD_VFX_tools.Data.UI_BloodOnScreen), PprhdUI.BloodContainer);
        Vector3 pos = mySpark.transform.position;
        pos.x = pos.x + Random.Range(-700f, 700f);
        pos.y = pos.y + Random.Range(-700f, 700f);
        mySpark.transform.localScale *= Random.Range(0.2f, 0.35f);
        mySpark.transform.position = pos;
        mySpark.transform.RotateAround(mySpark.transform.position, mySpark.transform.forward, Random.Range(0f, 360.0f));
        return mySpark.GetComponent<Image>();
    }

    public void spawn_melee_particles(Vector3 position)
    {
    }

    
    public void DrawMessageGameplay(string text, bool secret = false, bool sound = true, bool fast = false, bool bold = false)
    {
        // Rejects null, empty, and the literal strings "Null" and "null".
        if (string.IsNullOrEmpty(text) || text == "Null" || text == "null" || text == "")
        {
            return;
        }
        // Bold wraps the localized text, so a key still finds its translation.
        if (bold) text = "<b>" + Localization.LocalizationService.Localized(text) + "</b>";
        PprhdUI.Messenger.DrawMessage(text, secret, sound: sound, fast: fast);
    }

    public void DrawPickupLog(string text)
    {
        if (string.IsNullOrEmpty(text) || text == "Null" || text == "null")
        {
            return;
        }
        // The pickup log is optional on the UI; without it the call does nothing.
        if (PprhdUI.PickupLog != null)
        {
            PprhdUI.PickupLog.AddMessage(text);
        }
    }

    public void DrawPickupLogTotal(string id, string display)
    {
        if (PprhdUI.PickupLog != null)
        {
            PprhdUI.PickupLog.SetMessage(id, display);
        }
    }
    public void DrawMessageStory(string text, bool shake = false, float time = 1)
    {
        PprhdUI.MessengerStory.DrawMessageStory(text, shake, time: time);
    }

    /// <summary>
    /// Flashes, then after 0.2 s of real time freezes for 1 s, or 3 s for the final stage. Real
    /// time keeps the delay running even if time is already scaled down.
    /// </summary>
    public void ObjectiveStageCleared(bool final)
    {
        float time_to_freeze_frame = 1;

        if (final)
        {
            time_to_freeze_frame = 3;
        }
        flash_screen();
        Timer.Register(0.2f, () => {
            freeze_frame(time_to_freeze_frame);
        }, useRealTime: true);
        
    }

    #region TOOLS




    public void TOOLS_FlashScreenPickup()
    {
        flash_screen(PprhdUI.Flash.PickUpColor, 1, -1);
    }

    public void TOOLS_FlashScreenDamage(float amount = 1.0f)
    {
        Color color_get = PprhdUI.Flash.DamageColor;
        // Alpha runs from 0.1 to the damage colour's alpha by amount, which Mathf.Lerp clamps to
        // 0..1. Example: a damage alpha of 0.5 and amount 0.5 give 0.3. The -1 passed below keeps
        // that alpha.
        float lerp_value = Mathf.Lerp(0.1f, color_get.a, amount);
        color_get.a = lerp_value;
        flash_screen(color_get, 0.2f, -1f);
    }

    public void TOOLS_FlashScreenHeal()
    {
        flash_screen(PprhdUI.Flash.HealColor, 1, -1);
    }

    
    public void TOOLS_FlashScreenArmor()
    {
        // White at a fixed alpha of 0.2.
        Color color_get = Color.white;
        color_get.a = 0.2f;
        flash_screen(color_get, 0.2f, -1f);
    }

    #endregion
}
