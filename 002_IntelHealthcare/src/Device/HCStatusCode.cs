namespace Intel.Healthcare.Device
{
    #region Error/Status Codes
    /// <summary>
    /// Error/Status codes that the functions return
    /// </summary>
    public enum HCStatusCode
    {
        /// <summary>
        /// Info : Desired operation successfully completed
        /// </summary>
        HC_Success = 0,
        /// <summary>
        /// Operation attempted requires a reserve or open on the device
        /// </summary>
        HC_ReserveRequired = 1,
        /// <summary>
        /// Timeout Condition on an attempt to Reserve
        /// </summary>
        HC_TimeOut = 2,
        /// <summary>
        /// Capability is Unknown / Undefined
        /// </summary>
        HC_UnknownCapability = 3,
        /// <summary>
        /// Driver or Bus Errors, Device detection or Enablement Failed
        /// </summary>
        HC_InitializationFailed = 4,
        /// <summary>
        /// Driver not Found or Device Not Responding
        /// </summary>
        HC_NonRecoverableError = 5,
        /// <summary>
        /// Application passed a Null Pointer
        /// </summary>
        HC_InvalidPointer = 6,
        /// <summary>
        /// Supplied buffer is too small to return the current value or target data in a dynamic buffer
        /// </summary>
        HC_TargetTooSmall = 7,
        /// <summary>
        /// Returned to Iterative functions which are used to enumerate through attributes on certain types of objects
        /// </summary>
        HC_NoMoreItems = 8,
        /// <summary>
        /// Thrown by SDK if this version of Intel.Healthcare DLLs cannot run on the host platform
        /// </summary>
        HC_IncompatibleVersion = 9,
        /// <summary>
        /// Thrown by SDK if an Invalid parameter is passed
        /// </summary>
        HC_InvalidParameter = 0xA,
        /// <summary>
        /// Thrown by SDK if a value, parameter or Handle is unexpected or out of bounds
        /// </summary>
        HC_UnexpectedValue = 0xB,
    }// HCStatusCode

    #endregion Error/Status Codes
}
