/*
 * Exposes level state switching, target markers, the character popup and WASD toggling as one-line
 * public methods, forwarding to injected services or the popup singleton.
 */
using Controls;
using Gameplay;
using Proto;
using UnityEngine;
using Zenject;

public class PPRHD_Game_Proxy : MonoBehaviour
{
    [Inject] private ILevelStates _levelStates;
    [Inject] private IInput _input;

    public void SwitchToNextLevelState() => _levelStates.RunNextState();
    public void SwitchLevelState(int stateIndex) => _levelStates.RunState(stateIndex);
    public void ShowTargetMarker(GameObject gameObject) => _levelStates.ShowOrCreateMarker(gameObject);
    public void HideTargetMarker(GameObject gameObject) => _levelStates.HideMarker(gameObject);
    public void OpenCharacterPopup() => ProtoPopup.Instance.Open();

    /// <summary>
    /// Writes the input service's WASD flag directly.
    /// </summary>
    public void EnableDisableWASD(bool enable) => _input.WASDEnabled = enable;
}
