/*
 * Loops a jump on Movable with a DOTween sequence: an optional start delay, a rise, a pause at the
 * apex, a fall back, then a wait. A splash plays at launch and at landing. The difficulty config
 * scales the whole sequence's playback speed (FishSpeedMp), which is applied live through a
 * subscription. It also scales the start delay and landing wait (FishPauseMp); a change there
 * rebuilds the sequence at the end of the current loop. Splashes are skipped when the camera is
 * beyond splashMaxDistance or no fish renderer is visible.
 */
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;
using Sirenix.OdinInspector;
using UnityEngine;
using Gameplay;
using Difficulties;
using Characters;
using DG.Tweening;
using UniRx;

public class PPRHD_Fish : MonoBehaviour
{
    [Header("Movement Settings")]
    public Transform Movable;
    public Transform target;

    public float moveDuration = 1f;
    public float waitApexDuration = .5f;
    public float waitAfterFallDuration = 1f;
    public float intervalOffset = 0f;
    public float splashMaxDistance = 30f;

    private Vector3 targetPos;
    private Vector3 startPos;
    private MeshRenderer[] bodyRenderers;
    private Sequence sequence;
    private float builtPauseMp = 1f;

    private void Start()
    {
        startPos = transform.position;
        // Only the distance to target is used, not its direction, and the target object is then
        // hidden.
        targetPos = target.position;

        target.gameObject.SetActive(false);
        
        bodyRenderers = Movable.GetComponentsInChildren<MeshRenderer>();

        StartMovement();

        var difficultiesService = DifficultiesService.Instance;
        if (difficultiesService == null)
            return;

        difficultiesService.CurrentDifficultyRx
            .Subscribe(_ => ApplyDifficultySpeed())
            .AddTo(this);
    }

    private void StartMovement()
    {
        // Stored so RebuildIfPauseChanged can detect a change in the config's pause multiplier.
        builtPauseMp = GetPauseMp();

        sequence = DOTween
            .Sequence()
            .SetLink(gameObject, LinkBehaviour.PauseOnDisablePlayOnEnable)
            .AppendInterval(intervalOffset * builtPauseMp)
            .AppendCallback(SpawnSplash)
            .Append(
                Movable.transform.DOMoveY(startPos.y + Vector3.Distance(startPos, targetPos), moveDuration)
                       .SetEase(Ease.OutQuad))
            .AppendInterval(waitApexDuration)
            .Append(
                Movable.transform.DOMoveY(startPos.y, moveDuration)
                       .SetEase(Ease.InSine))
            .AppendCallback(SpawnSplash)
            .AppendInterval(waitAfterFallDuration * builtPauseMp)
            .SetLoops(-1)
            .OnStepComplete(RebuildIfPauseChanged);
        
        // A new sequence starts at timeScale 1, so the speed multiplier must be reapplied after
        // every build.
        ApplyDifficultySpeed();
    }

    private void RebuildIfPauseChanged()
    {
        if (Mathf.Approximately(builtPauseMp, GetPauseMp()))
            return;

        // Killed at the end of a loop, when Movable is already back at startPos.y, so the new
        // sequence starts cleanly.
        sequence.Kill(false);
        StartMovement();
    }

    private void ApplyDifficultySpeed()
    {
        // Guards against calls before Start builds the sequence or after it has been killed.
        if(sequence == null) 
            return;
        if(!sequence.IsActive())
            return;
        
        IDifficultiesService service = DifficultiesService.Instance;
        Configs.Difficulty config = service?.CurrentDifficultyConfig;

        // Example with default durations: a 3.5 s loop plays in 1.75 s at FishSpeedMp 2.
        sequence.timeScale = config != null ? config.FishSpeedMp : 1f;
    }

    private static float GetPauseMp()
    {
        IDifficultiesService service = DifficultiesService.Instance;
        Configs.Difficulty config = service?.CurrentDifficultyConfig;
        // A missing service or config falls back to 1.
        return config != null ? config.FishPauseMp : 1f;
    }

    private void SpawnSplash()
    {
        if (!IsSplashSeen())
            return;

        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitMedium, transform.position, Vector3.up, 3);
    }

    private bool IsSplashSeen()
    {
        PPRHD_player_camera playerCamera = Singleton<PPRHD_player_camera>.Instance;
        // Without a camera, the distance check is skipped.
        if (playerCamera)
        {
            if ((playerCamera.Position - transform.position).sqrMagnitude > splashMaxDistance * splashMaxDistance)
                return false;
        }

        // With no renderers, visibility cannot be judged, so the splash is shown.
        if (bodyRenderers.Length == 0)
            return true;

        foreach (MeshRenderer renderer in bodyRenderers)
        {
            // isVisible is true when any camera renders the object, including the Scene view
            // camera.
            if (renderer.isVisible)
                return true;
        }

        return false;
    }
}
