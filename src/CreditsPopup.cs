/*
 * Credits window. When it opens right after the final level is finished, it stops the music and
 * plays an ending video with subtitles; otherwise it shows a static no-credits image. When the
 * video ends, it sets a profile flag, saves, unlocks a Steam achievement and fades the canvas
 * group out. While the video plays, the subtitles object is moved last among its siblings, and
 * Close or OnDisable put it back.
 */
using AI.Agents;
using DG.Tweening;
using Extensions;
using Video;
using DALDELOR.Scripts.ToolsEngine;
using Shapes2D;
using System.Collections;
using UI;
using UI.Base;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UnityEngine.Video;

public class CreditsPopup : BaseWindow<CreditsPopup>
{
    [Inject]
    private ISteam _steam;
    [Inject]
    private FadePanelWholeGame _fadePanelWholeGame;
    [Inject]
    private Progress.IGameProfile _gameProfile;
    [Inject]
    private IGameMusic _gameMusic;
    [Inject]
    private Options.IGameOptions _gameOptions;

    private const string FLAG = "lastLevel";
    public const string CREDITS_WATCHED_FLAG = "credits_watched";
    Transform _subsTransform;
    int _subsOriginalIndex = -1;

    [SerializeField]
    private PPRHD_CreditsScroll _CreditsScroll;

    [Header("Final Level Video")]
    [SerializeField]
    private VideoPlayer _videoPlayer;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private float _fadeDuration = 1f;
    [SerializeField]
    private SimpleShaker shaker;
    [SerializeField]
    private Image NoCreditsImage;

    public bool WasShown => _gameProfile.Flags.Has(FLAG);

    public override CreditsPopup Open(params object[] args)
    {
        NoCreditsImage.SetActive(false);
        _CreditsScroll.SetupCredits();
        _CreditsScroll.RestartCredits();
        if (_gameProfile.IsJustFinished() && PPRHD_info_player_start.Instance && PPRHD_info_player_start.Instance.thisLevelIsFinal)
        {
            _gameMusic.Stop();
            PlayFinalVideo();
        }
        else
        {
            NoCreditsImage.SetActive(true);
            if (_videoPlayer != null)
            {
                _videoPlayer.gameObject.SetActive(false);
            }
             _canvasGroup.alpha = 0f;
        }

        return base.Open(args);
    }

    private void PlayFinalVideo()
    {
        _canvasGroup.alpha = 0f;
        // Fades in over 30 s on unscaled time. The fade starts before the null check, so the
        // canvas fades in even without a video player.
        _canvasGroup.DOFade(1f, 30f).SetEase(Ease.OutSine).SetUpdate(true);
        if (_videoPlayer == null)
        {
            UnityEngine.Debug.LogWarning("CreditsPopup: VideoPlayer not assigned.");
            return;
        }

        _videoPlayer.gameObject.SetActive(true);
        SetVideoVolume();
        // Removing the handler before adding it keeps a single subscription when the popup is
        // opened again.
        _videoPlayer.loopPointReached -= OnVideoFinished;
        _videoPlayer.loopPointReached += OnVideoFinished;
        _videoPlayer.Play();
        RaiseSubtitles();
        Subtitles.Instance.Show(_videoPlayer, true, false);
        PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Release_Credits");
    }

    private void SetVideoVolume()
    {
        // Both settings are percentages multiplied together: cinematic 80 and master 50 give 0.8 *
        // 0.5 = 0.4.
        var volume = _gameOptions.CinematicVolume / 100f * (_gameOptions.MasterVolume / 100f);

        // With AudioSource output, the volume goes on the source for track 0; otherwise track 0's
        // direct volume is set.
        if (_videoPlayer.audioOutputMode == VideoAudioOutputMode.AudioSource)
        {
            var audioSource = _videoPlayer.GetTargetAudioSource(0);
            if (audioSource != null)
                audioSource.volume = volume;

            return;
        }

        _videoPlayer.SetDirectAudioVolume(0, volume);
    }

    private void OnVideoFinished(VideoPlayer source)
    {
        _videoPlayer.loopPointReached -= OnVideoFinished;
        NoCreditsImage.SetActive(true);
        // The flag is set before Save so that the same save stores it.
        _gameProfile.Flags.Set(CREDITS_WATCHED_FLAG);
        _gameProfile.Save();
        _steam.UnlockAchievement("all_credits");
        StartCoroutine(FadeOutAndClose());

    }

    private void FixedUpdate()
    {
    }

    private IEnumerator FadeOutAndClose()
    {
        if (_canvasGroup == null)
        {
            Close();
            gameObject.SetActive(false);
            yield break;
        }

        var elapsed = 0f;
        var startAlpha = _canvasGroup.alpha;

        // Uses unscaled time so the fade also runs while the game is paused. With _fadeDuration 1
        // and a start alpha of 1, alpha is 0.75 after 0.25 s.
        while (elapsed < _fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            var t = Mathf.Clamp01(elapsed / _fadeDuration);
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);
            yield return null;
        }

        // Covers a _fadeDuration of zero or less, where the loop never runs.
        _canvasGroup.alpha = 0f;
    }

    private void RaiseSubtitles()
    {
        var subs = Subtitles.Instance;
        // A non-negative _subsOriginalIndex means the subtitles are already raised; returning
        // keeps the first recorded index.
        if (subs == null || _subsOriginalIndex >= 0)
            return;
        _subsTransform = subs.transform;
        _subsOriginalIndex = _subsTransform.GetSiblingIndex();
        // In Unity UI the last sibling draws on top of the earlier ones.
        _subsTransform.SetAsLastSibling();
    }

    private void RestoreSubtitles()
    {
        if (_subsTransform == null || _subsOriginalIndex < 0)
            return;
        _subsTransform.SetSiblingIndex(_subsOriginalIndex);
        _subsTransform = null;
        // -1 marks that nothing is raised, so a second restore from Close or OnDisable does
        // nothing.
        _subsOriginalIndex = -1;
    }

    public override void Close()
    {
        RestoreSubtitles();
        base.Close();
    }
    protected override void OnDisable()
    {
        RestoreSubtitles();
        base.OnDisable();
    }

    public void CloseCredits()
    {
        // Close runs from the FadeInOut callback instead of right away.
        _fadePanelWholeGame.FadeInOut(() =>
        {
            Close();
        });
    }
}
