namespace FIMSpace.FTex
{
    /// <summary>
    /// Extensions packed inside FIMSpace FTex format
    /// </summary>
    public enum FETextureExtension
    {
        /// <summary>
        /// Values are explicit; UNSUPPORTED at 0 is the default of an unset field.
        /// </summary>
        UNSUPPORTED = 0,
        JPG = 1,
        PNG = 2,
        TGA = 3,
        TIFF = 4,
        EXR = 5
    }
}
