/*
 * A panel that shows the title, description and icon of the selected lore node, or a "????"
 * placeholder with a level hint for nodes that are not opened. A node with a cinematic gets a
 * button, and on gamepad the left trigger plays it as well. While the cinematic plays, the lore
 * map and pause window are hidden, and each is restored afterwards only if it was active before
 * and is still listed among the opened windows.
 */
using System.Linq;
using Controls;
using Extensions;
using Localization;
using TMPro;
using UI;
using UI.Base;
using UI.NodeWindows;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using Zenject;

namespace Lore.UI;

public class LoreNodeInfo : NodeInfo
{
    [Inject]
    private CinematicUI _cinematicUI;

    [Inject]
    private IInput _input;

    [Inject]
    private LoreMap _loreMap;

    [Inject]
    private IGameUI _gameUI;

    /// <summary>
    /// Optional, so it may be null; every use checks it through Unity's object test.
    /// </summary>
    [InjectOptional]
    private PPRHD_UI_PauseGameWindow _pauseGameWindow;

    [SerializeField]
    private TMP_Text _title;

    [FormerlySerializedAs("_text")]
    [SerializeField]
    private TextMeshProUGUI _description;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Button _cinematicButton;

    /// <summary>
    /// Kept after the panel hides, so Update also checks that this object is active.
    /// </summary>
    private LoreNode _currentNode;

    public void Show(LoreNode node)
    {
        _currentNode = node;
        _icon.sprite = node.DescriptionIcon;
        _icon.SetActive(_icon.sprite != null);
        // The button and its listeners are reset on every Show, so a previous node's cinematic
        // cannot stay attached.
        _cinematicButton.SetActive(false);
        _cinematicButton.onClick.RemoveAllListeners();
        if (!node.IsOpened)
        {
            ShowClosed(node);
            return;
        }
        string key = node.Id + "_desc";
        _description.Localize(key);
        _title.text = node.Id.Localized();
        // An empty localized description hides its text object.
        _description.SetActive(!_description.text.IsNullOrEmpty());
        // A cinematic node hides the icon and description and shows only the button.
        if (node._playCinematic)
        {
            _icon.gameObject.SetActive(false);
            _description.gameObject.SetActive(false);
            _cinematicButton.SetActive(true);
            _cinematicButton.onClick.AddListener(delegate
            {
                PlayNodeCinematic(node._playCinematic);
            });
        }
        base.Show(node);
    }

    private void ShowClosed(LoreNode node)
    {
        _icon.SetActive(false);
        _title.text = "????";
        // Shows the level hint when available, otherwise "????".
        _description.text = node.LevelHint ?? "????";
        _description.SetActive(true);
        base.Show(node);
    }

    private void Update()
    {
        // Plays the current node's cinematic on a left trigger press, only with a gamepad, while
        // the panel is active and the node has a cinematic.
        if (_input.IsGamepad && _input.GetKeyDown(GameKey.LeftTrigger) && _currentNode && base.gameObject.activeSelf && _currentNode._playCinematic)
        {
            PlayNodeCinematic(_currentNode._playCinematic);
        }
    }

    private void PlayNodeCinematic(VideoClip cinematic)
    {
        // Active flags are captured before hiding, so the close callback restores only what was
        // visible.
        bool loreMapWasActive = _loreMap && _loreMap.gameObject.activeSelf;
        bool pauseWindowWasActive = _pauseGameWindow && _pauseGameWindow.gameObject.activeSelf;
        if (loreMapWasActive)
        {
            _loreMap.gameObject.SetActive(false);
        }
        if (pauseWindowWasActive)
        {
            _pauseGameWindow.gameObject.SetActive(false);
        }
        _cinematicUI.SetOnClosed(delegate
        {
            if (loreMapWasActive && IsStillOpened(_loreMap))
            {
                _loreMap.gameObject.SetActive(true);
            }
            if (pauseWindowWasActive && IsStillOpened(_pauseGameWindow))
            {
                _pauseGameWindow.gameObject.SetActive(true);
            }
        }, true);
        _cinematicUI.PlayCinematic(null, cinematic);
    }

    /// <summary>
    /// Returns false for a destroyed or missing window; otherwise it checks the game UI's list of
    /// opened windows.
    /// </summary>
    private bool IsStillOpened(BaseWindow window)
    {
        if (window)
        {
            return _gameUI.OpenedWindows.Contains(window);
        }
        return false;
    }
}
