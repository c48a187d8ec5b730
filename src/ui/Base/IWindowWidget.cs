/*
 * Widget callbacks for the opening and closing of its window.
 */
namespace UI.Base
{
    public interface IWindowWidget
    {
        void OnWindowOpened();
        void OnWindowClosed();
    }
}
