/*
 * Base for debug IMGUI windows that open and close on a key press. Update flips IMGUIButtonsShown
 * only when debug mode is on and the game state machine is in a play state. OnGUI draws subclass
 * content only while the flag is set.
 */
using StateMachine;
using StateMachine.States;
using UnityEngine;
using Zenject;

public class PprhdImguiBaseWindow : MonoBehaviour
{
    [SerializeField] private bool isCursorNeeded = true;
    public KeyCode keyCode = KeyCode.F1;
    [Inject] private IGameStateMachine _gameStateMachine;
    private bool isEnabled;

    protected bool IMGUIButtonsShown;

    protected virtual void UpdateLayout()
    {
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(keyCode))
            if (!(PPRHD_Game.Instance.DEBUG_MODE && _gameStateMachine.IsIn<IPlayState>()))
                return;
            else
            {
                // Opening the window also disables weapon use, and closing it re-enables weapon
                // use.
                IMGUIButtonsShown = !IMGUIButtonsShown;
                PPRHD_player_weapon_manager.Instance.SwitchWeaponState
                    (!IMGUIButtonsShown); //Player won't shoot when IMGUI is shown
                // isEnabled drives the cursor and is tracked apart from IMGUIButtonsShown, so
                // subclasses closing the window must reset both.
                SetWindowEnabled(!isEnabled);
            }
    }

    protected void OnGUI()
    {
        if (IMGUIButtonsShown) ShowIMGUIStuff();
    }

    protected virtual void ShowIMGUIStuff()
    {
    }

    protected void SetWindowEnabled(bool state)
    {
        isEnabled = state;
        if (isCursorNeeded) ImguiManager.Instance.SetCursor(state);
    }
}
