/*
 * Static level-script actions: each method carries an SLevelScript attribute with a display name
 * and category, and calls into game singletons such as player locomotion, input, music and
 * feedback. Every action except Localized looks up its singleton first and does nothing when it is
 * missing; in that case it returns null or an empty string if it has a result. Methods marked Pure
 * only return a value; Setter ones take a single on/off flag.
 */
using Controls;
using FMODUnity;
using Gameplay;
using Localization;
using DALDELOR.Scripts;
using GarleRix.Scripting;
using UnityEngine;
using Core;
using ToolsEngine = DALDELOR.Scripts.ToolsEngine;

/// <summary>
/// Exposes gameplay actions and data to Level Script so levels can script their events.
/// </summary>
public static class PPRHD_SLevelScriptActions
{
    #region Player

    /// <summary>
    /// Stops the player's body before writing the rigidbody position, then turns the camera to the
    /// point's forward; a missing player or point makes it a no-op.
    /// </summary>
    [SLevelScript("Teleport Player", Category = "Player",
        Tooltip = "Puts the player at a point looking along its forward axis")]
    public static void TeleportPlayer(Transform point)
    {
        PPRHD_player_locomotion_rb player =
            ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (player == null || point == null) return;
        player.Stop();
        player.rb.position = point.position;
        player.PlayerCamera.transform.forward = point.forward;
    }

    /// <summary>
    /// One flag drives both camera look and gameplay input; walking is switched separately by
    /// WalkInput.
    /// </summary>
    [SLevelScript("Player Input", Category = "Player", Setter = true,
        Tooltip = "Turns looking around and gameplay input on or off")]
    public static void PlayerInput(bool enabled)
    {
        Controls.IInput input = GameInput.Instance;
        if (input == null) return;
        input.CameraEnabled = enabled;
        input.GameplayEnabled = enabled;
    }

    [SLevelScript("Walk Input", Category = "Player", Setter = true,
        Tooltip = "Turns walking on or off")]
    public static void WalkInput(bool enabled)
    {
        if (GameInput.Instance != null) GameInput.Instance.WASDEnabled = enabled;
    }

    /// <summary>
    /// True asks the ability manager to try starting the flashlight, so the request may be refused;
    /// false stops it.
    /// </summary>
    [SLevelScript("Flashlight", Category = "Player", Setter = true)]
    public static void Flashlight(bool on)
    {
        PPRHD_player_ability_manager player =
            ToolsEngine.Singleton<PPRHD_player_ability_manager>.Instance;
        if (player == null) return;
        if (on) player.TryStart(AbilityType.Flashlight);
        else player.Stop(AbilityType.Flashlight);
    }

    /// <summary>
    /// Goes through the health Damage path with a KillZone-flagged 99999 hit rather than a direct
    /// death call.
    /// </summary>
    [SLevelScript("Kill Player", Category = "Player")]
    public static void KillPlayer()
    {
        PPRHD_player_locomotion_rb player =
            ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (player != null) player.Health.Damage(new PPRHD_Damage(99999) {KillZone = true});
    }

    [SLevelScript("Player", Category = "Player", Pure = true, Tooltip = "The player object")]
    public static GameObject Player()
    {
        PPRHD_player_locomotion_rb player =
            ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        return player == null ? null : player.gameObject;
    }

    #endregion

    #region Level

    [SLevelScript("Next Level State", Category = "Level")]
    public static void NextLevelState()
    {
        LevelStates.Instance?.RunNextState();
    }

    [SLevelScript("Run Level State", Category = "Level")]
    public static void RunLevelState(int state)
    {
        LevelStates.Instance?.RunState(state);
    }

    [SLevelScript("Last Save Tag", Category = "Level", Pure = true,
        Tooltip = "Tag of the save the level was loaded from")]
    public static string LastSaveTag()
    {
        // Returns an empty string both when the global object is missing and when it has no tag.
        return GameGlobal.Instance?.LastLoadedSaveTag ?? "";
    }

    /// <summary>
    /// Ignores null targets; otherwise the level states object shows the target's marker or creates
    /// one.
    /// </summary>
    [SLevelScript("Show Target Marker", Category = "Level")]
    public static void ShowTargetMarker(GameObject target)
    {
        if (target != null) LevelStates.Instance?.ShowOrCreateMarker(target);
    }

    [SLevelScript("Hide Target Marker", Category = "Level")]
    public static void HideTargetMarker(GameObject target)
    {
        if (target != null) LevelStates.Instance?.HideMarker(target);
    }

    #endregion

    #region Music

    /// <summary>
    /// Sets the region to INTRO before playing, so each track starts there; MusicState can change
    /// it later.
    /// </summary>
    [SLevelScript("Play Music", Category = "Music")]
    public static void PlayMusic(Music music)
    {
        IGameMusic game = GameMusic.Instance;
        if (game == null) return;
        game.UpdateRegionParam(GameMusic.Region.INTRO);
        game.Play(music);
    }

    /// <summary>
    /// Force picks ForceStop over the normal Stop.
    /// </summary>
    [SLevelScript("Stop Music", Category = "Music")]
    public static void StopMusic(bool force = false)
    {
        IGameMusic game = GameMusic.Instance;
        if (game == null) return;
        if (force) game.ForceStop();
        else game.Stop();
    }

    /// <summary>
    /// Intensity and ambient mix default to 0, so leaving them out resets both instead of keeping
    /// the current values.
    /// </summary>
    [SLevelScript("Music State", Category = "Music",
        Tooltip = "Region intensity and ambient mix of the playing music")]
    public static void MusicState(GameMusic.Region region, float intense = 0f, float ambientify = 0f)
    {
        IGameMusic game = GameMusic.Instance;
        if (game == null) return;
        game.UpdateRegionParam(region);
        game.UpdateIntenceParam(intense);
        game.UpdateAmbientifyParam(ambientify);
    }

    #endregion

    #region UI

    [SLevelScript("Gameplay Message", Category = "Messages",
        Tooltip = "Short message in the middle of the screen")]
    public static void GameplayMessage([SLevelScriptPin("loc")] string text, bool secret = false)
    {
        if (ToolsEngine.Singleton<PPRHD_player_feedback>.Instance != null)
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay(text, secret);
    }

    [SLevelScript("Secret Revealed", Category = "Messages",
        Tooltip = "The sound of a secret showing up somewhere")]
    public static void SecretRevealed()
    {
        // The secret sound plays at the world origin.
        if (PPRHD_Music.Instance != null)
            PPRHD_Music.Instance.PlaySound("event:/SFX/UI/SecretAppearSomewhere",
                Vector3.zero, false);
    }

    #endregion

    #region Camera

    /// <summary>
    /// Each shake goes to the player feedback singleton; only Mid and Big take a power, which
    /// defaults to 1.
    /// </summary>
    [SLevelScript("Shake Small", Category = "Camera")]
    public static void ShakeSmall()
    {
        if (ToolsEngine.Singleton<PPRHD_player_feedback>.Instance != null)
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeSmall();
    }

    [SLevelScript("Shake Mid", Category = "Camera")]
    public static void ShakeMid(float power = 1)
    {
        if (ToolsEngine.Singleton<PPRHD_player_feedback>.Instance != null)
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeMid(power);
    }

    [SLevelScript("Shake Big", Category = "Camera")]
    public static void ShakeBig(float power = 1)
    {
        if (ToolsEngine.Singleton<PPRHD_player_feedback>.Instance != null)
            ToolsEngine.Singleton<PPRHD_player_feedback>.Instance.ShakeBig(power);
    }

    #endregion

    #region Sound

    /// <summary>
    /// Plays at the player's camera when atPlayer is set and a player exists; otherwise it uses the
    /// given position, and a zero position takes the last branch. An empty event name or a missing
    /// sound service does nothing.
    /// </summary>
    [SLevelScript("Play Sound", Category = "Sound",
        Tooltip = "One FMOD event at a point, at the player or as 2D sound when the point is zero")]
    public static void PlaySound([SLevelScriptPin("fmod")] string fmodEvent, Vector3 position, bool atPlayer = false)
    {
        IGameSounds sounds = GameSounds.Instance;
        if (sounds == null || string.IsNullOrEmpty(fmodEvent)) return;
        PPRHD_player_locomotion_rb player =
            ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;
        if (atPlayer && player != null)
            sounds.PlayOneShot(fmodEvent, player.PlayerCamera.transform.position, false);
        else if (position != Vector3.zero)
            sounds.PlayOneShot(fmodEvent, position, false);
        else sounds.PlayOneShot(fmodEvent, Vector3.zero, false);
    }

    #endregion

    #region Explosions

    /// <summary>
    /// Only position, scale, the two damage values and enemiesFall come from the script; every
    /// other explosion argument is fixed here.
    /// </summary>
    [SLevelScript("Spawn Explosion", Category = "Explosions")]
    public static void SpawnExplosion(Vector3 position,
        PPRHD_Explosion.PPRHD_ExplosionScale scale = PPRHD_Explosion.PPRHD_ExplosionScale.medium,
        float damageToPlayer = 50f, float damageToEnemies = 50f, bool enemiesFall = false)
    {
        if (ToolsEngine.Singleton<PPRHD_Game>.Instance == null) return;
        ToolsEngine.Singleton<PPRHD_Game>.Instance.SpawnExplosion(true, position, null, scale,
            damageToPlayer, damageToEnemies, 50f, enemiesFall, 1, false, 1, false, null);
    }

    #endregion

    #region Text

    /// <summary>
    /// A null or empty key gives an empty string without calling the localization service.
    /// </summary>
    [SLevelScript("Localized", Category = "Text", Pure = true,
        Tooltip = "The text of a localization key in the current language")]
    public static string Localized([SLevelScriptPin("loc")] string key)
    {
        return string.IsNullOrEmpty(key) ? "" : LocalizationService.Localized(key);
    }

    #endregion
}
