namespace Intel.Healthcare
{
    #region Using Directives


    #endregion

    #region HCHandleType

    /// <summary>
    /// Special handles which represent all outstanding handles or an error condition
    /// </summary>
    public enum HCHandleType
    {
        /// <summary>
        /// Passed to native calls in place of a handle.
        /// </summary>
        HC_HANDLE_ALL = -3,
        HC_HANDLE_INVALID = -1
    }

    #endregion
}
