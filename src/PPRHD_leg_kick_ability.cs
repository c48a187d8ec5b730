/*
 * Drives the first-person leg kick. Starting the ability always dashes the player; when kicking is
 * enabled it also shows the leg, animates it in and out with a DOTween sequence, runs a shine and
 * a particle puff, and plays a sound. UpdateLegSprite picks the leg sprite, material, sound and
 * puff material, and it reruns whenever the skin options or the leg-skin feature flag change.
 * Rapid kicks build a penalty that lowers the restore multiplier, and UnityUpdate decays that
 * penalty after a quiet period and refills AirPower on the ground. InitAbility must run before any
 * kick, because it caches stamina, the default material and the leg transform.
 */
using System;
using Abilities;
using Characters;
using Controls;
using Features;
using Options;
using Scenes;
using UnityEngine;
using UnityTimer;
using Zenject;
using Progress;
using UniRx;
using DG.Tweening;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_leg_kick_ability : PPRHD_ability_base
{
    [Inject] private CharactersConfigs _charactersConfigs;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private ISceneManager _sceneManager;
    [Inject] private IInput _input;
    [Inject] private PPRHD_player_locomotion_rb _player;
    [Inject] private IGameOptions _options;
    [InjectOptional] private ILegSkinsConfig _legSkinsConfig;
    [Inject] private IFeaturesAvailabilityService _featuresAvailabilityService;
    public override AbilityType Type => AbilityType.LegKick;
    /// <summary>
    /// Fraction of recoveryTimeThreshold that has passed since the last kick, clamped to 0..1. With
    /// the defaults, 0.25 s after a kick gives 0.25 / 0.5 = 0.5. Because lastAttackTime starts at
    /// -10, it reads 1 before any kick.
    /// </summary>
    public float RecoveryWindowProgress => Mathf.Clamp01((Time.time - lastAttackTime) / recoveryTimeThreshold);
    public IReadOnlyReactiveProperty<float> LegFakeCooldownProgress => _legFakeCooldownProgress;
    /// <summary>
    /// Handed to the base class as the restore multiplier, so the penalty from spamming kicks pulls
    /// it down toward minRecoveryMultiplier.
    /// </summary>
    protected override float RestoreMultiplier => 1f * GetRecoveryMultiplier();
    public PPRHD_wpn_melee_collider MeleeCollider;
    public Animator LegAnimator;
    [SerializeField] private SpriteRenderer _legSprite;
    public float DamageAmount = 10f;
    public float ForceAmount = 5f;
    #region Шторка ногой: позиции и длительности секций
    [Header("Kick tween")]
    [Tooltip("Трансформ ноги. Если не задан, ищется ребёнок \"legHolder\" под LegAnimator")]
    [SerializeField] private Transform _legHolder;
    /// <summary>
    /// Hidden and kick poses of the leg holder, as local position and Z angle; the tween moves
    /// between these two poses.
    /// </summary>
    [SerializeField] private Vector3 _legHiddenPosition = new(-0.739f, -0.954f, 0f);
    [SerializeField] private Vector3 _legKickPosition = new(0.002f, 0.002f, 0f);
    [SerializeField] private float _legHiddenAngle = 10.235f;
    [SerializeField] private float _legKickAngle = -4.676f;
    /// <summary>
    /// The three phases of the kick tween. Their sum, KickTotalDuration, also sets how long the leg
    /// stays visible.
    /// </summary>
    [SerializeField] private float _kickInDuration = 0.08f;
    [SerializeField] private float _kickHoldDuration = 0.05f;
    [SerializeField] private float _kickOutDuration = 0.2f;
    [Tooltip("За сколько блик пробегает по ноге на пинке. Работает только у материалов с бликом")]
    [SerializeField] private float _kickShineDuration = 0.3f;
    #endregion
    #region Пуф на конце пинка
    [Header("Kick puff")]
    [Tooltip("Пуф частиц когда нога вылетает. Материал берётся из конфига персонажа, без него пуфа нет")]
    [SerializeField] private int _kickPuffCount = 8;
    [SerializeField] private float _kickPuffLifetime = 0.35f;
    [SerializeField] private float _kickPuffSpeed = 1.2f;
    [SerializeField] private float _kickPuffSize = 0.15f;
    [SerializeField] private Color _kickPuffColor = new(1f, 0.85f, 0.4f, 1f);
    #endregion
    private PPRHD_PlayerStaminaController _playerStamina;
    private const string DEFAULT_KICK_SOUND = "event:/SFX/Player/Kick";
    private string _currentKickSound;
    /// <summary>
    /// With the defaults, 0.08 + 0.05 + 0.2 = 0.33 s.
    /// </summary>
    private float KickTotalDuration => _kickInDuration + _kickHoldDuration + _kickOutDuration;
    private Timer _legSeenTimer;
    private IDisposable _legSkinSubscription;
    private Sequence _kickSequence;
    private Tween _kickShineTween;
    /// <summary>
    /// Material the leg sprite had at first init. Custom skins, and configs without a leg material,
    /// fall back to it.
    /// </summary>
    private Material _defaultLegMaterial;
    /// <summary>
    /// Reused block, so the shine value is set per renderer without changing the shared material.
    /// </summary>
    private MaterialPropertyBlock _legPropertyBlock;
    private ParticleSystem _kickPuff;
    private Material _kickPuffMaterial;
    private static readonly int KickShineId = Shader.PropertyToID("_KickShine");
    #region Logic
    [Tooltip("Сколько времени без атак должно пройти, чтобы штраф начал спадать")]
    public float gracePeriod = 1f;
    [Tooltip("Скорость ослабления штрафа (в единицах в секунду)")]
    public float penaltyDecayRate = 1f;
    [Tooltip("Максимальное снижение скорости восстановления: чем больше, тем медленнее может стать восстановление (минимальный множитель)")]
    public float minRecoveryMultiplier = 0.4f;
    [Tooltip("Насколько добавляется штраф за частую атаку (в виде уменьшения множителя)")]
    public float penaltyPerAttack = 0.15f;
    [Tooltip("Сколько времени считается «частой» атакой — если новая атака произошла раньше, чем recoveryTimeThreshold, считается спамом")]
    public float recoveryTimeThreshold = 0.5f;
    /// <summary>
    /// Starts far in the past, so the first kick never counts as spam and the recovery window
    /// starts full.
    /// </summary>
    private float lastAttackTime = -10f;
    private float cooldownCharge = 1f;            // внутреннее накопление кулдауна (0..1)
    /// <summary>
    /// Dash strength for the next kick, kept in 0..1. Each kick in the air outside fly mode spends
    /// 0.5, and time on the ground or a ladder refills it.
    /// </summary>
    public float AirPower = 1;
    [SerializeField] private ReactiveProperty<float> _legFakeCooldownProgress = new(1f);
    [SerializeField] private float currentPenalty;
    [SerializeField] private float currentMultiplier;
    #endregion
    public override void InitAbility()
    {
        base.InitAbility();
        _playerStamina = Singleton<PPRHD_PlayerStaminaController>.Instance;
        // Captured only once, so a later call cannot mistake an already applied skin material for
        // the default.
        if (_defaultLegMaterial == null) _defaultLegMaterial = _legSprite.sharedMaterial;
        // The old subscriptions are released first, so repeated init does not stack handlers.
        _legSkinSubscription?.Dispose();
        // Any change to either skin option, or to the leg-skin feature flag, reapplies the leg
        // look.
        _legSkinSubscription = new CompositeDisposable(
            _options.KickLegSkin.Subscribe(_ => UpdateLegSprite()),
            _options.KickCustomLegSkin.Subscribe(_ => UpdateLegSprite()),
            _featuresAvailabilityService.IsAvailableRx(FeatureType.LegSkins).Subscribe(_ => UpdateLegSprite()));
        // Falls back to a child named legHolder; if there is none, PlayKickTween does nothing.
        if (_legHolder == null && LegAnimator != null) _legHolder = LegAnimator.transform.Find("legHolder");
        // The animator stays off; the leg pose comes from PlayKickTween instead.
        if (LegAnimator != null) LegAnimator.enabled = false;
        // Calls the base version directly, because this class overrides HideFirstPersonObject with
        // an empty body.
        base.HideFirstPersonObject();
    }

    private void PlayKickTween()
    {
        if (_legHolder == null)
        {
            return;
        }
        // Killing the previous sequence lets a new kick restart from the hidden pose instead of
        // fighting a running one.
        _kickSequence?.Kill();
        _legHolder.localPosition = _legHiddenPosition;
        _legHolder.localRotation = Quaternion.Euler(0f, 0f, _legHiddenAngle);
        // Move and rotate run together on the way in and on the way out. The puff fires at the end
        // of the kick-in, then the leg holds before it retracts. SetLink ties the sequence's
        // lifetime to this GameObject.
        _kickSequence = DOTween.Sequence()
            .Append(_legHolder.DOLocalMove(_legKickPosition, _kickInDuration).SetEase(Ease.OutBack))
            .Join(_legHolder.DOLocalRotate(new Vector3(0f, 0f, _legKickAngle), _kickInDuration).SetEase(Ease.OutQuad))
            .AppendCallback(PlayKickPuff)
            .AppendInterval(_kickHoldDuration)
            .Append(_legHolder.DOLocalMove(_legHiddenPosition, _kickOutDuration).SetEase(Ease.InQuad))
            .Join(_legHolder.DOLocalRotate(new Vector3(0f, 0f, _legHiddenAngle), _kickOutDuration).SetEase(Ease.InQuad))
            .SetLink(gameObject);
    }

    private void PlayKickPuff()
    {
        // Only configs with a LegKickPuffMaterial get a puff. The custom-skin path leaves this
        // material null, so custom skins have no puff.
        if (_kickPuffMaterial == null) return;
        // The particle system is built on the first puff and then reused.
        if (_kickPuff == null) _kickPuff = CreateKickPuff();
        // Reassigned on every puff because the material can change whenever the skin changes.
        _kickPuff.GetComponent<ParticleSystemRenderer>().sharedMaterial = _kickPuffMaterial;
        _kickPuff.transform.position = _legSprite.bounds.center;
        // The scale follows an MELDEVO_FPDepthScale above the leg when one exists; otherwise it is
        // 1.
        var depthScale = _legSprite.GetComponentInParent<MELDEVO_FPDepthScale>();
        _kickPuff.transform.localScale = Vector3.one * (depthScale != null ? depthScale.DepthScale : 1f);
        // Particles come only from this manual burst, because CreateKickPuff disables emission.
        _kickPuff.Emit(_kickPuffCount);
    }

    private ParticleSystem CreateKickPuff()
    {
        // Parents the puff next to the first-person object, or next to the leg holder when that
        // object or its parent is missing.
        Transform parent = firstPersonObject != null && firstPersonObject.transform.parent != null ? firstPersonObject.transform.parent : _legHolder.parent;
        var go = new GameObject("KickPuff");
        go.layer = _legSprite.gameObject.layer;
        go.transform.SetParent(parent, false);
        var ps = go.AddComponent<ParticleSystem>();
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = ps.main;
        main.playOnAwake = false;
        // The system is left looping and playing with emission off, so Emit bursts are the only
        // source of particles.
        main.loop = true;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        // Each start value is randomised between a fraction of the configured value and the value
        // itself. With the defaults, lifetime falls in 0.21..0.35 s, speed in 0.6..1.2 and size in
        // 0.075..0.15.
        main.startLifetime = new ParticleSystem.MinMaxCurve(_kickPuffLifetime * 0.6f, _kickPuffLifetime);
        main.startSpeed = new ParticleSystem.MinMaxCurve(_kickPuffSpeed * 0.5f, _kickPuffSpeed);
        main.startSize = new ParticleSystem.MinMaxCurve(_kickPuffSize * 0.5f, _kickPuffSize);
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
        main.startColor = _kickPuffColor;
        var emission = ps.emission;
        emission.enabled = false;
        var shape = ps.shape; // взрыв сферкой вместо плоского cone
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = _kickPuffSize;
        var colorOverLifetime = ps.colorOverLifetime;
        colorOverLifetime.enabled = true;
        // Alpha fades from 1 to 0 over each particle's life while the colour stays white, so
        // startColor shows through.
        var fade = new Gradient();
        fade.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        colorOverLifetime.color = fade;
        var sizeOverLifetime = ps.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        // Size shrinks linearly to zero by the end of each particle's life.
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0f));
        ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
        pr.renderMode = ParticleSystemRenderMode.Billboard;
        pr.sortingLayerID = _legSprite.sortingLayerID;
        // One sorting order above the leg, so the puff draws over it.
        pr.sortingOrder = _legSprite.sortingOrder + 1;
        ps.Play();
        return ps;
    }

    private void PlayKickShine()
    {
        _kickShineTween?.Kill();
        // Materials without _KickShine get no shine. The check reads the shared material, not the
        // property block.
        if (!_legSprite.sharedMaterial.HasProperty(KickShineId)) return;
        // Drives _KickShine from 0 to 1, then writes -1 on completion as the resting value.
        _kickShineTween = DOVirtual.Float(0f, 1f, _kickShineDuration, SetKickShine)
            .OnComplete(() => SetKickShine(-1f))
            .SetLink(gameObject);
    }

    private void SetKickShine(float progress)
    {
        _legPropertyBlock ??= new MaterialPropertyBlock();
        // Reads the current block first, so other per-renderer overrides on the sprite are kept.
        _legSprite.GetPropertyBlock(_legPropertyBlock);
        _legPropertyBlock.SetFloat(KickShineId, progress);
        _legSprite.SetPropertyBlock(_legPropertyBlock);
    }

    #region Внешний вид ноги
    private void UpdateLegSprite()
    {
        // The look is chosen in this order: custom skin, then chosen body skin, then current
        // character. Skin options count only while the leg-skin feature is available.
        var isFeatureAvailable = _featuresAvailabilityService.IsAvailable(FeatureType.LegSkins);
        // Cleared up front, so the custom-skin path, which returns early, leaves no puff material.
        _kickPuffMaterial = null;
        var customSkinId = isFeatureAvailable ? _options.KickCustomLegSkin.Value : null;
        if (!string.IsNullOrEmpty(customSkinId))
        {
            var legSkinConfig = _legSkinsConfig?.GetSkin(customSkinId);
            // A custom skin counts only if its config has a sprite; it then uses the default
            // material and its own kick sound. Otherwise the character path below runs.
            if (legSkinConfig?.Sprite != null)
            {
                _legSprite.sprite = legSkinConfig.Sprite;
                _legSprite.sharedMaterial = _defaultLegMaterial;
                _currentKickSound = legSkinConfig.KickSound;
                return;
            }
        }
        // In survival mode, the current character is the survival skin.
        var currentCharacter = _sceneManager.ActiveSceneIsSurvivalMode ? _gameProfile.SurvivalSkin : _gameProfile.CurrentCharacter;
        var bodySkin = isFeatureAvailable && _options.KickLegSkin.Value != CharacterType.Default
            ? _options.KickLegSkin.Value
            : currentCharacter;
        var config = _charactersConfigs.GetConfig(bodySkin);
        // Example: the body skin option names a character whose config has no leg sprite, so the
        // current character's config is used instead.
        if (config?.LegSprite == null && bodySkin != currentCharacter) config = _charactersConfigs.GetConfig(currentCharacter);
        // If no config has a leg sprite, the sprite and material stay as they were, while the
        // sound and puff still come from the config, possibly as null.
        if (config?.LegSprite != null)
        {
            _legSprite.sprite = config.LegSprite;
            _legSprite.sharedMaterial = config.LegMaterial != null ? config.LegMaterial : _defaultLegMaterial;
        }
        _currentKickSound = config?.LegKickSound;
        _kickPuffMaterial = config?.LegKickPuffMaterial;
    }
    #endregion
    protected override void OnDestroy()
    {
        _kickSequence?.Kill();
        _kickShineTween?.Kill();
        _legSkinSubscription?.Dispose();
        // The puff's parent is taken from the first-person object or the leg holder, so it is
        // destroyed explicitly here.
        if (_kickPuff != null) Destroy(_kickPuff.gameObject);
        base.OnDestroy();
    }
    /// <summary>
    /// Left empty so the virtual show and hide calls do nothing. The kick shows and hides the leg
    /// itself through the base versions, tied to useKick and the leg-seen timer.
    /// </summary>
    protected override void ShowFirstPersonObjectOnAbilityStart()
    {
    }
    protected override void HideFirstPersonObject()
    {
    }
    public override void StartAbility()
    {
        base.StartAbility();
        Singleton<PPRHD_GrabIt>.Instance.Reset();
        // Every start dashes, and in ghost flight the ghost kick power replaces AirPower. Example:
        // starting from AirPower 1, kicks in the air dash at 1, then 0.5, then 0, until landing
        // refills it.
        Player.Dash(Player.IsGhostFlight ? Player.GhostFlightKickPower : AirPower);
        if (!Player.IsFlyMode && !Player.IsCustomGrounded) AirPower -= 0.5f;
        // Without useKick, the start is a plain dash with its own sound and no leg, collider or
        // tween.
        if (Player.useKick)
        {
            base.ShowFirstPersonObjectOnAbilityStart();
            // Enables the melee hit collider. BeginKick runs only when the collider is the
            // leg-kick type.
            MeleeCollider.myCollider.enabled = true;
            (MeleeCollider as PPRHD_wpn_melee_collider_leg_kick)?.BeginKick();
            Player.IsLegSeen = true;
            // Cancelling the earlier timer stops a previous kick from hiding the leg in the middle
            // of this one.
            _legSeenTimer?.Cancel();
            _legSeenTimer = Timer.Register(KickTotalDuration, () =>
            {
                Player.IsLegSeen = false;
                base.HideFirstPersonObject();
            });
            PlayKickTween();
            PlayKickShine();
            // An empty or null skin sound falls back to the default kick event.
            string kickSound = string.IsNullOrEmpty(_currentKickSound) ? DEFAULT_KICK_SOUND : _currentKickSound;
            GameSounds.Instance.PlayOneShot(kickSound, transform.position);
        }
        else
        {
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/Dash", transform.position);
        }
        // Both branches spend one stamina point and grant 0.1 of invincibility frames.
        _playerStamina.ReduceStamina(1f);
        Player.Health.PPRHD_invincibility_frames = 0.1f;
        // A kick within recoveryTimeThreshold of the previous one adds penaltyPerAttack, capped at
        // 1 - minRecoveryMultiplier. With the defaults the cap is 0.6, so four quick kicks give
        // 0.15, 0.3, 0.45, 0.6, and further kicks stay at 0.6, which means a multiplier of 0.4.
        if (Time.time - lastAttackTime <= recoveryTimeThreshold) currentPenalty += penaltyPerAttack;
        currentPenalty = Mathf.Max(currentPenalty, 0f);
        float maxPenalty = 1f - minRecoveryMultiplier;
        currentPenalty = Mathf.Min(currentPenalty, maxPenalty);
        cooldownCharge = 0f;
        // Recorded after the penalty check, so that check compares against the previous kick.
        lastAttackTime = Time.time;
    }
    protected override void UnityUpdate()
    {
        var deltaTime = Time.deltaTime;
        // The penalty decays only after gracePeriod passes without a kick. With the defaults, a
        // 0.6 penalty starts falling 1 s after the last kick and reaches 0 another 0.6 s later.
        if (Time.time - lastAttackTime > gracePeriod)
        {
            if (currentPenalty > 0f)
            {
                currentPenalty -= penaltyDecayRate * deltaTime;
                currentPenalty = Mathf.Max(currentPenalty, 0f);
            }
        }
        currentMultiplier = GetRecoveryMultiplier();
        // Feeds the reactive progress from the recovery window: 0 right after a kick, 1 once
        // recoveryTimeThreshold has passed.
        _legFakeCooldownProgress.Value = RecoveryWindowProgress;
        // AirPower refills at 2 per second on real ground or ladders, so it goes from 0 to full in
        // 0.5 s. It is then clamped to 0..1 every frame.
        if (Player.IsRealGrounded || Player.IsOnLadder) AirPower += 2f * deltaTime;
        AirPower = Mathf.Clamp(AirPower, 0f, 1f);
        base.UnityUpdate();
    }
    /// <summary>
    /// Example: a penalty of 0.3 gives 0.7; the clamp keeps the result within
    /// minRecoveryMultiplier..1.
    /// </summary>
    public float GetRecoveryMultiplier() => Mathf.Clamp(1f - currentPenalty, minRecoveryMultiplier, 1f);
}
