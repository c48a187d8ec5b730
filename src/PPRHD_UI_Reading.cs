/*
 * A reading window that shows a letter's text, image and optional UI content. Opening it plays an
 * enter sound and suppresses subtitles. Continue or Use closes it, destroying the tracked content
 * object and lifting the subtitle suppression before the base close.
 */
using Controls;
using Localization;
using UI.Base;
using Zenject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Video;

public class PPRHD_UI_Reading : BaseWindow<PPRHD_UI_Reading>
{
    [Inject] private Subtitles _subtitles;
    [SerializeField] private TMP_Text _text;
    [SerializeField] private Image _image;
    [SerializeField] private Transform _container;

    private GameObject _readingUIContentObj;

    public override System.Type StateToRun => typeof(StateMachine.States.ReadingState);

    public override PPRHD_UI_Reading Open(params object[] args)
    {
        GameSoundsExtensions.PlayOneShot(Sfx.Player_ReadEnter, default(Vector3));
        _subtitles.SetSuppressed(true);
        TryGetArgument<PPRHD_Letter>(out PPRHD_Letter letter, args);
        // The letter's UI object is instantiated under _container and becomes the object that
        // Close destroys.
        if (letter.Content && letter.Content.UI_Object)
        {
            _readingUIContentObj = Instantiate(letter.Content.UI_Object, _container);
        }

        // If args also carry a GameObject, it replaces the instantiated content as the object that
        // Close destroys.
        TryGetArgument(out GameObject passedContentObj, args);
        if (passedContentObj != null)
        {
            _readingUIContentObj = passedContentObj;
        }
        if (letter.FastText != "")
        {
            if (letter.italic)
            {
                // The TextMeshPro italic tag has no closing tag, so the whole localized string is
                // italic.
                _text.SetText("<i>" + LocalizationService.Localized(letter.FastText));
            }
            else
            {
                _text.SetText(LocalizationService.Localized(letter.FastText));
            }                  
        }
        else
        {
            _text.text = "";
        }

        // Hiding the image and clearing its sprite keeps an earlier letter's picture from showing.
        if (letter.FastImage)
        {
            _image.gameObject.SetActive(true);
            _image.sprite = letter.FastImage;
        }
        else
        {
            _image.gameObject.SetActive(false);
            _image.sprite = null;
        }

        return base.Open(args);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (GameInput.GetKeyDown(GameKey.Continue) || GameInput.GetKeyDownIgnoringCategory(GameKey.Use))
        {
            GameInput.SuppressOneFrame();
            Close();
        }
    }

    public override void Close()
    {
        if (_readingUIContentObj != null)
        {
            Destroy(_readingUIContentObj);
        }
        // The null check lets Close run even if injection has not supplied subtitles.
        if (_subtitles != null)
        {
            _subtitles.SetSuppressed(false);
        }
        base.Close();
    }
}
