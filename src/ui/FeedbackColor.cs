/*
 * Tint colors a feedback panel can show: white, green or red.
 */
namespace UI
{
    public enum FeedbackColor
    {
        White,
        Green,
        Red,
    }
}
