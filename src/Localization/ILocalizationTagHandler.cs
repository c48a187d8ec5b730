namespace Localization
{
    /// <summary>
    /// Provides special localization features
    /// </summary>
    public interface ILocalizationTagHandler
    {
        /// <summary>
        /// A Try method, so result is meaningful only when the call returns true.
        /// </summary>
        bool TryHandleLocalizationTag(string raw, out string result);
    }
}
