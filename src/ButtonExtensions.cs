/*
 * Extension methods that fire pointer-enter or pointer-exit handlers on a GameObject, so hover
 * states can be driven from code.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class ButtonExtensions
{
    /// <summary>
    /// Handlers get a new PointerEventData tied to EventSystem.current, not data from a real
    /// pointer.
    /// </summary>
    public static void SimulateHover(this GameObject obj)
    {
        //Trigger hover view
        ExecuteEvents.Execute(
        obj,
    new PointerEventData(EventSystem.current),
    ExecuteEvents.pointerEnterHandler);
    }

    public static void SimulateHoverExit(this GameObject obj)
    {
        //Trigger hover exit view
        ExecuteEvents.Execute(
        obj,
    new PointerEventData(EventSystem.current),
    ExecuteEvents.pointerExitHandler);
    }
}
