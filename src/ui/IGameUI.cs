/*
 * Exposes opened windows as a reactive collection and the current window as a reactive property,
 * with open and close notifications from windows.
 */
using UI.Base;
using UnityEngine;
using UniRx;

namespace UI
{
    public interface IGameUI
    {
        IReadOnlyReactiveCollection<BaseWindow> OpenedWindows { get; }
        IReadOnlyReactiveProperty<BaseWindow> CurrentWindow { get; }

        void OnWindowOpened(BaseWindow window);
        void OnWindowClosed(BaseWindow window);
    }
}
