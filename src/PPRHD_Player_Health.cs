/*
 * Runs the player's health. It blocks hits during buff invulnerability or invincibility time and
 * plays hit feedback for hits that land. On death it runs the sequence that locks input and
 * weapons and ends on the death screen. Start computes max health from the character type times
 * the health-upgrade stat, starts the invincibility countdown and, for Jeb, a steady health drain.
 * StartReflectWindow opens a projectile-reflect window, which FixedUpdate times and closes.
 * LoadFromProgress restores saved health, raising it to a per-difficulty minimum.
 */
using Gameplay;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

public class PPRHD_Player_Health : PPRHD_Health_Base
{
  /// <summary>
  /// Filled by Zenject and read from Start onward.
  /// </summary>
  [Inject] private Saves.ILevelProgress _levelProgress;
  [Inject] private Survival.ISurvivalMode _survivalMode;
  [Inject] private Controls.IInput _input;
  [Inject] private Progress.IGameProfile _gameProfile;
  [Inject] private IGameGlobal _gameGlobal;

  /// <summary>
  /// Static relay dispatched only for hits that play feedback.
  /// </summary>
  public static Sigtrap.Relays.Relay OnPlayerGetsHit = new();

  private PPRHD_player_locomotion_rb _player;
  /// <summary>
  /// Counted down by 0.1 every 0.1 s, so it works roughly as seconds. For example, 0.5 blocks
  /// damage for about five ticks, unless the damage sets IgnoreInvFrames.
  /// </summary>
  public float PPRHD_invincibility_frames; // holds the value that tells how much time we are not taking damage

  /// <summary>
  /// Default reflect window length. It is also the timer's starting duration.
  /// </summary>
  public float reflectProjectilesFrame = .5f;
  private bool PPRHD_players_last_chance_cooldowned = false;
  public bool reflectProjectiles = false;

  [Tooltip("slowest m/s a parried projectile flies into the crosshair with")]
  public float parrySpeed = 45f;
  [Tooltip("a parried projectile flies at least this many times its own speed so fast rockets speed up too, zombie shooter 30 gives 45")]
  public float parrySpeedMultiplier = 1.5f;
  [Tooltip("meters around the crosshair a parried projectile picks a mob from, also its aim help radius on the way, it catches only mobs")]
  public float parryAimHelpRadius = 1.5f;
  [Tooltip("blast radius around the hit of a parried projectile, rockets keep their own explosion instead")]
  public float parryBlastRadius = 4.5f;
  [Tooltip("blast damage to mobs at the center, half at the edge, the mob hit directly takes only the projectile damage")]
  public float parryBlastDamage = 40f;
  [Tooltip("blast push, hit force for mobs and an impulse for corpses and loose bodies, corpses weigh 1 so it is about their m/s")]
  public float parryBlastForce = 35f;
  [Tooltip("placeholder sphere that shows the blast radius")]
  public GameObject parryBlastSphere;

  public MELDEVO_StatusEffectManager StatusEffectManager;

  private ManualTimer reflectProjectilesTimer;

  /// <summary>
  /// On a 0 to 100 scale. For example, 45 of 150 HP gives 30.
  /// </summary>
  public override float HealthPercent => HealthAmount / HealthAmountMax * 100;

  /// <summary>
  /// The result is multiplied by the health-upgrade stat, so a value of 1.2 turns 100 into 120.
  /// </summary>
  public static float GetBaseHealth(Characters.CharacterType type) => type switch
  {
    Characters.CharacterType.Hp1 => 1,
    Characters.CharacterType.Otherworlder => 30,
    _ => 100
  };

  protected override void Start()
  {
    base.Start();

    _player = ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
    // Started by name, so the string must match the method name exactly.
    StartCoroutine("invicibility_frames_update");

    StatusEffectManager = GetComponent<MELDEVO_StatusEffectManager>();

    if (_gameProfile.CurrentCharacter == Characters.CharacterType.Jeb)
    {
      StartCoroutine("JebHealthDecrease");
    }

    HealthAmountMax = GetBaseHealth(_gameProfile.CurrentCharacter) * Characters.Stats.StatExtensions.Value(Characters.Stats.StatType.Player_Health_Max_Upgrade);
    Debug.Log($"[PlayerHealth.Start] statValue={Characters.Stats.StatExtensions.Value(Characters.Stats.StatType.Player_Health_Max_Upgrade)}, level={Characters.Stats.StatExtensions.GetStat(Characters.Stats.StatType.Player_Health_Max_Upgrade)?.Level.Value}, max={HealthAmountMax}");
    // Each upgrade recomputes max health and then heals a flat 500.
    Characters.Stats.StatExtensions.GetStat(Characters.Stats.StatType.Player_Health_Max_Upgrade).OnLevelUpgraded.AddListener((i) =>
    {
      HealthAmountMax = GetBaseHealth(_gameProfile.CurrentCharacter) * Characters.Stats.StatExtensions.Value(Characters.Stats.StatType.Player_Health_Max_Upgrade);
      Heal(500f);
    });

    reflectProjectilesTimer = new ManualTimer(reflectProjectilesFrame);

    // A new game or the "start" save tag fills health to the freshly computed max.
    if (_gameProfile.Flags.IsNewGameStarted() || _gameGlobal.LastLoadedSaveTag == "start")
    {
      HealthAmount = HealthAmountMax;
    }
  }

  public void StartReflectWindow()
  {
    StartReflectWindow(reflectProjectilesFrame);
  }

  public void StartReflectWindow(float duration)
  {
    // a shorter window never cuts a running one short, a longer one extends it
    if (reflectProjectiles && reflectProjectilesTimer.TotalDuration - reflectProjectilesTimer.CurrentTime.Value >= duration)
      return;

    reflectProjectiles = true;
    reflectProjectilesTimer.TotalDuration = duration;
    reflectProjectilesTimer.Restart();
  }

  /// <summary>
  /// Plays only parry feedback: a combo credit, two sounds, a shake, a 0.2 s freeze and a white
  /// screen flash at 25% alpha.
  /// </summary>
  public void Parry()
  {
    DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.Parry, false, 1f, PPRHD_weapon_type.None);
    GameSounds.Instance.PlayOneShot("event:/SFX/Player/KickDeflect", default, true);
    ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1);
    ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.freeze_frame(0.2f);
    Color flashColor = Color.white;
    flashColor.a = 0.25f;
    ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.flash_screen(flashColor, 0.5f);

    GameSounds.Instance.PlayOneShot("event:/SFX/Player/CriticalHit", transform.position);
  }

  public override void Damage(PPRHD_Damage damage)
  {
    // Buff invulnerability does not stop kill zones, nor damage to a player who is already dead. A
    // blocked hit is reported to the buff at the body centre.
    if (PlayerBuffs.Invulnerable && !damage.KillZone && !IsDead)
    {
      PlayerBuffs.Current?.OnHitBlocked(damage, CenterTransform.position);
      return;
    }
    if (!damage.IgnoreInvFrames && PPRHD_invincibility_frames > 0) return;

    base.Damage(damage);

    // IsIgnored is read after base.Damage, so hits the base rejects produce no shake, flash or
    // sound.
    if (damage.IsIgnored) return; // we do this here to avoid doing shake or flash, etc

    // Lerp clamps its factor. 5 damage gives 0.505, and 10 or more gives 1.
    float dmgAmountMp = Mathf.Lerp(0.01f, 1f, damage.DamageAmount / 10f);

    // A lethal hit skips hit feedback, leaving the effects to Die.
    if (IsDead)
      return;

    if (!damage.NoSlowTimer)
      ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.freeze_frame_than_slowmo(0.05f, 0.1f, slowMoScale: 0.5f);
    if (!damage.NoFeedback)
    {
      ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.TOOLS_FlashScreenDamage(dmgAmountMp);
      ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeBig(dmgAmountMp);

      if (damage.DamageType != PPRHD_damage_type.Fire)
        GameSounds.Instance.PlayOneShot("event:/SFX/Player/GetHit", transform.position);

      OnPlayerGetsHit?.Dispatch();

      ToolsEngine.Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.GotHit, false, 1f, PPRHD_weapon_type.None);
      // The damage indicator is shown only when the attacker is some object other than the player.
      if (damage.Attacker && damage.Attacker != ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.gameObject)
        ToolsEngine.Singleton<PPRHD_UI>.Instance.DamageIndicatorManager.AddOrUpdateIndicator(damage);
    }
  }

  public override void CheckForDeath(PPRHD_Damage damage)
  {
    if (HealthAmount <= 0)
    {
      Die(damage);
    }
  }

  public override void Die(PPRHD_Damage damage)
  {
    base.Die(damage);
    // Velocity is read before locomotion is stopped further down, so the death camera starts from
    // the player's motion at the moment of death.
    var _velocity = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.rb.linearVelocity;

    if (_survivalMode.IsEnabled)
    {
      _survivalMode.OnPlayerDie();
    }

    GameSounds.Instance.PlayOneShot("event:/SFX/Player/Death", transform.position);
    ToolsEngine.Singleton<PPRHD_UI>.Instance.HideHealthPulse();
    PlayerBuffs.Current?.Clear();

    if (ToolsEngine.Singleton<PPRHD_UI_StatusEffectOverlay>.Instance != null)
      ToolsEngine.Singleton<PPRHD_UI_StatusEffectOverlay>.Instance.EnableGameObject(MELDEVO_StatusEffect.OverlayStyle.Death, true);
    ToolsEngine.Singleton<PPRHD_player_weapon_manager>.Instance.HideWeaponAndLockWeaponUse();

    if (DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_ability_manager>.Instance != null)
      DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_ability_manager>.Instance.StopAllOnDeath();

    _input.DisableInput();
    DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance.Stop();

    var cam = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_camera>.Instance;
    if (cam != null)
    {
      // The death screen appears when the death camera calls back. Without a camera, the screen is
      // flashed and tinted, and the death screen is shown on a real-time timer.
      cam.StartDeathCam(damage, _velocity, () =>
      {
        ToolsEngine.Singleton<PPRHD_UI>.Instance.ShowScreen_YouDead();
      });
    }
    else
    {
      ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.flash_screen(Color.red);
      ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.tint_screen(
            ToolsEngine.Singleton<PPRHD_UI>.Instance.Flash.DamageColor);

      UnityTimer.Timer.Register(0.01f, () =>
      {
        ToolsEngine.Singleton<PPRHD_UI>.Instance.ShowScreen_YouDead();
      }, useRealTime: true, autoDestroyOwner: this);
    }
  }


  private IEnumerator invicibility_frames_update()
  {
    while (true)
    {
      yield return new WaitForSeconds(0.1f);
      if (PPRHD_invincibility_frames > 0)
      { PPRHD_invincibility_frames -= 0.1f; }
    }
  }

  /// <summary>
  /// Drains 1 HP each second through Damage, with no feedback and ignoring armor. Invincibility
  /// time and buff invulnerability can still block it, because IgnoreInvFrames is not set.
  /// </summary>
  private IEnumerator JebHealthDecrease()
  {
    while (true)
    {
      yield return new WaitForSeconds(1);
      PPRHD_Damage damage = new PPRHD_Damage(1, transform.position, Vector3.up, 0, null);
      damage.NoFeedback = true;
      damage.IgnoreArmor = true;
      Damage(damage);
    }
  }

  public void SetHealth(float value)
  {
    // Writes health directly, with no clamp and no death check.
    HealthAmount = value;
  }

  public void LoadFromProgress(float value)
  {
    HealthAmountMax = GetBaseHealth(_gameProfile.CurrentCharacter) * Characters.Stats.StatExtensions.Value(Characters.Stats.StatType.Player_Health_Max_Upgrade);
    // The overheal flag compares the raw saved value with max, before the minimums below are
    // applied.
    IsOverhealed = value > HealthAmountMax;

    // Hp1 characters keep their saved value. Other characters are raised to at least 15 on Normal
    // or 50 on Story, so a saved 8 on Normal loads as 15.
    if (_gameProfile.CurrentCharacter != Characters.CharacterType.Hp1)
    {
      if (_gameProfile.CurrentDifficulty == Difficulties.DifficultyType.Normal && value <= 15)
      {
        value = 15;
      }
      if (_gameProfile.CurrentDifficulty == Difficulties.DifficultyType.Story && value <= 50)
      {
        value = 50;
      }
    }

    SetHealth(value);
  }
  void FixedUpdate()
  {
    // The timer advances only while a window is open. When it finishes, the flag clears and the
    // timer is reset for the next window.
    if (reflectProjectiles)
    {
      reflectProjectilesTimer.Update();
      if (reflectProjectilesTimer.IsFinished.Value)
      {
        reflectProjectiles = false;
        reflectProjectilesTimer.Restart();
      }
    }
  }
}
