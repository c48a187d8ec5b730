/*
 * A click blocker with just open and close operations.
 */
namespace UI
{
    public interface IClickBlocker
    {
        void Open();
        void Close();
    }
}
