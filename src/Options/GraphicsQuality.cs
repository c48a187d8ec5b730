/*
 * Quality presets; Epic is 0, so lower values mean higher quality.
 */
namespace Options
{
    public enum GraphicsQuality
    {
        Epic,
        Mid,
        Low
    }
}
