namespace Intel.Healthcare
{
    #region Using directives
    #endregion

    /// <summary>
    /// Defines valid types for stored images, some of which may not be supported on all platforms
    /// </summary>
    internal enum HCImageType
    {
        /// <summary>
        /// Unknown and the IT_ values share a space with IT_Invalid at -1; values must match the
        /// native codes.
        /// </summary>
        Unknown = 0,

        // to maintain the enum's representation as an int
        IT_Invalid                      = -1,
        IT_WindowsBitmap                = 1,
        IT_Proprietary                  = 2,
        IT_JPEG                         = 3,
        IT_PNG                          = 4,
        IT_GIF                          = 5,
        IT_TIFF                         = 6
    }
}
