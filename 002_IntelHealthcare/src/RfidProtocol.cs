namespace Intel.Healthcare
{
    #region Using directives
    #endregion

    /// <summary>
    /// Defines valid the tag protocols, some of which may not be supported on all platforms
    /// </summary>
    public enum RfidProtocol
    {       
        // to maintain the enum's representation as an int
        UnknownProtocol                 = -1,
        /// <summary>
        /// None is a valid setting meaning no protocol; UnknownProtocol marks a value that could
        /// not be mapped.
        /// </summary>
        None                            = 0,    // to allow setting the propertys to no protocol to disable RFID scans on supported devices
        ISO15693                        = 1,
        ISO14443A                       = 2,
        ISO14443B                       = 3,
        Tagit                           = 4
    }
}
