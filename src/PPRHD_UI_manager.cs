/*
 * HUD feedback that other code reaches through a static instance: a crosshair flash, two
 * DOTween-faded hitmarkers and a toggle for the kill-to-restore-HP overlay. Start hides the pencil
 * bar only when the tutorial flag is set, and it always hides that overlay.
 */
using DALDELOR.Scripts.ToolsEngine;
using DG.Tweening;
using UnityEngine;

public class PPRHD_UI_manager : MonoBehaviour
{
    private static PPRHD_UI_manager _instance;
    public GameObject hitmarker;
    public GameObject hitmarker_death;
    public CanvasGroup pencil_ui_bar;
    public bool pencil_tutorial_hide_ui = false;
    public Transform killToRestoreHPOverlay;
    public GameObject GameOverScreen;

    public static PPRHD_UI_manager Instance { get { return _instance; } }
    private void Awake()
    {
        // The last instance to run Awake becomes Instance, and Instance stays null until one has
        // run.
        _instance = this;
    }
    void Start()
    {
        if (pencil_tutorial_hide_ui)
            pencil_ui_bar.alpha = 0;
        
        showHideKillToRestoreHPOverlay(false);
    }
    public void FlashCrosshair()
    {
        Singleton<MELDEVO_UI_Crosshair>.Instance.ColorCrosshair(Color.black);
        // Random.Range with ints excludes the upper bound, so the tilt is a whole number from -3
        // to 2.
        Singleton<MELDEVO_UI_Crosshair>.Instance.RotateCrosshair(Random.Range(-3,3));
        // After 0.1 seconds the crosshair turns white again and RotateCrosshair(true) is called.
        UnityTimer.Timer.Register(.1f, () =>
        {
            Singleton<MELDEVO_UI_Crosshair>.Instance.ColorCrosshair(Color.white);
            Singleton<MELDEVO_UI_Crosshair>.Instance.RotateCrosshair(true);
        });

    }
    public void show_hitmarker()
    {
        if (hitmarker == null)
            return;

        Sequence GimIbludSeq = DOTween.Sequence();
        // Each call builds a new sequence that snaps the alpha to 1 almost at once and then fades
        // it out over 0.15 seconds.
        GimIbludSeq.Append(hitmarker.GetComponent<CanvasGroup>().DOFade(1, .0001f));
        GimIbludSeq.Append(hitmarker.GetComponent<CanvasGroup>().DOFade(0, .15f));
        GimIbludSeq.Play();
    }
    public void show_hitmarker_death()
    {
        if (hitmarker_death == null)
            return;

            Sequence sqnc = DOTween.Sequence();
        Sequence sqnc2 = DOTween.Sequence();
        sqnc.Append(hitmarker_death.GetComponent<CanvasGroup>().DOFade(.5f, .0001f));
        sqnc.Append(hitmarker_death.GetComponent<CanvasGroup>().DOFade(0, .2f));

        // This runs alongside the fade: it snaps to full scale and shrinks to half over 0.4
        // seconds, which outlasts the 0.2 second fade.
        sqnc2.Append(hitmarker_death.GetComponent<RectTransform>().DOScale(1, .0001f));
        sqnc2.Append(hitmarker_death.GetComponent<RectTransform>().DOScale(.5f, .4f));
        sqnc.Play();
        sqnc2.Play();   

    }

    public void showHideKillToRestoreHPOverlay(bool show)
    {
        killToRestoreHPOverlay.gameObject.SetActive(show);
    }
}
