/*
 * Contract for showing token-keyed UI notifications, optionally coloured or shaken, and for hiding
 * them.
 */
using UI;

public interface IUINotification
{
    void Show(string token, bool shake = false, bool CurrentParentWindow = true);

    void Show(string token, FeedbackColor feedbackColor, bool shake = false, bool currentParentWindow = true);

    void HideAndReset();
}
