#region Using Directives
#endregion

namespace Intel.Healthcare.Device
{
    /// <summary>
    /// These enumerated constants are returned by the IDK methods to indicate success or errors.
    /// </summary>
    internal enum HCStatus
    {
        // General 
        HC_Success          =  0,     // Generic success code.

        HC_Ok               =  0,     // Success code of the button calls (same as HC_Success).

        HC_Error            = -20,    // Generic error code. All undefined errors will map to this code.
    
        HC_OutOfMemoryError = -100,   // There is not enough memory to create modules.
    
        // Device 
        HC_DeviceUnresponsive       = -110,   // The device is unresponsive – retry operation/reconnect device.
    
        HC_OperationInterrupted     = -120,   // The operation was interrupted.
    
        HC_OperationTimedOut        = -130,   // The operation timed out.
    
        HC_InvalidDeviceState       = -140,   // The device was put into an invalid state by another process.
    
        // Call specific (Camera, Barcode, and Tag) 
        HC_TargetTooSmall           = -150,   // Cannot complete data operation because the target is too small
                                              // to hold the data.  Try sending a larger target.
    
        HC_NoMoreItems              = -160,   // Cannot get the next item since the buffer is empty.
    
        HC_InvalidHandle            = -170,   // Error on frame/tag/barcode handle 
    
        HC_CFGFileNotFound          = -180,   // Cannot get/set parameters since the required configuration file 
                                              // does not exist or cannot be newly created.

        HC_ParamNotFound            = -190,   // Cannot get/set requested parameter since it does not exist.

        /// <summary>
        /// Reading symbology identifiers treats this code as "no prefix" rather than an error.
        /// </summary>
        HC_OperationUnsupported     = -210,   // Cannot complete the operation because it is not supported 
                                              // by the device.
    
        HC_InvalidParameter         = -220,   // The provided parameter[s] are not valid
    
        HC_DeviceNotFound           = -230,   // The device reserved was not found

        HC_InterprocessCommunicationFailed      = -240, // The IDK process was unable to establish 
                                                        // communication with the hardware service.

        HC_InvalidOperation         = -250,   // The device is in the wrong mode and cannot perform this task right now
    
        HC_ReservationTimedOut      = -260,   // Unable to reserve the device

        HC_RemoteCommunicationError = -270    // There was an error on the interface between the app and hardware service.

    }
}
