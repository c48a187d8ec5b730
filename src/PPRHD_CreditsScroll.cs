/*
 * Scrolls a credits RectTransform upward at ScrollSpeed canvas units per second and moves it back
 * below the screen once it has risen past its own height.
 */
using Controls;
using Options;
using UnityEngine;
using Zenject;

public class PPRHD_CreditsScroll : BaseBehaviour
{
    public float ScrollSpeed = 100f;
    
    [Inject] private IGameSounds _gameSounds;
    [Inject] private IInput _input;
    [Inject] private IGameOptions _gameOptions;
    
    [SerializeField]
    private RectTransform _rect;
    
    protected override void Construct()
    {
        base.Construct();
    }
    
    public void SetupCredits()
    {
        RestartCredits();
    }

    public void RestartCredits()
    {
        Canvas canvas = _rect.GetComponentInParent<Canvas>();
        // Screen pixels divided by the root canvas scale give canvas units, so 1080 px at scale 2
        // starts the rect 540 units down.
        float scaleFactor = canvas != null ? canvas.rootCanvas.scaleFactor : 1;
        float screenHeight = Screen.height / scaleFactor;
        _rect.anchoredPosition = new Vector2(_rect.anchoredPosition.x, -screenHeight);
    }

    public void Update()
    {
        // Unscaled time keeps the scroll moving even when Time.timeScale is 0.
        _rect.anchoredPosition += Vector2.up * (ScrollSpeed * Time.unscaledDeltaTime);

        // Wrapping once y passes the content height makes the credits loop endlessly.
        if (_rect.anchoredPosition.y > _rect.rect.height)
        {
            RestartCredits();
        }
    }
}
