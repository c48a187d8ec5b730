/*
 * Shows a colored feedback overlay with optional duration and intensity, or hides it.
 */
namespace UI
{
    public interface IFeedbackPanel
    {
        void Show(FeedbackColor color, float? duration = null, float intensity = 1);
        void Hide();
    }
}
