using System;
using System.Globalization;

using Intel.Healthcare.Exception;
using Intel.Healthcare.Properties;


namespace Intel.Healthcare.Device
{
    /// <summary>
    /// An abstract class, this class is the base class from which other device classes
    /// are derived.  Each device has a set of attributes that are represented by fields and properties that
    /// describe its characteristics, a set of configurations that can be applied the device and a set of
    /// methods that operate on the device.
    /// 
    /// Each derived class (IrisScanner, BarcodeReader, etc.) implements the methods and the functionalty
    /// required to perform operations on the respective devices.
    /// </summary>
    public abstract class Device : IDisposable
    {

        //! Protected constructor. Not intended for use within the user code, only with the Intel®
        //! Healthcare SDK.
        //! Initializes a Device instance
        //! This instance can be used to reserve a device
        /*!
            \param[in] deviceType              name of device type being created
            \param[in] friendlyName            name of the device instance
        */
        protected Device(string deviceType, string friendlyName)
        {
            // The fields are assigned before the version check, and the check throws
            // VersionIncompatiblityException when the native library does not match the SDK.
            mDeviceType = deviceType;
            mFriendlyName = friendlyName;
            VersionInfo dllVersion = new VersionInfo();
            if (!dllVersion.IsVersionCompatibleWithSDK())
            {
                throw new Intel.Healthcare.Exception.VersionIncompatiblityException(string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.versionIncompatiblityExceptionMessage));
            }
        }

        //! Protected constructor. Not intended for use within the user code, only with the Intel®
        //! Healthcare SDK.
        //! Initializes a Device instance
        //! This instance can be used to filter drivers and use driver functions without reserving
        //! the device.
        /*!
            \param[in] deviceType              name of device type being created
            \param[in] deviceHandle            driver handle
        */
        protected Device(string deviceType, IntPtr deviceHandle)
        {
            mDeviceType = deviceType;
            // An instance built from an existing driver handle counts as reserved from the start,
            // without a reservation call.
            mDeviceHandle = deviceHandle;
            mIsReserved = true;
            VersionInfo dllVersion = new VersionInfo();
            if (!dllVersion.IsVersionCompatibleWithSDK())
            {
                throw new Intel.Healthcare.Exception.VersionIncompatiblityException(string.Format(
                    CultureInfo.InvariantCulture,
                    Resources.versionIncompatiblityExceptionMessage));
            }
        }

        //! Converts mDeviceHandle to an HCHandle object and returns it, so that it can be accepted as a parameter by 
        //! native calls into the PAL itself.
        internal HCHandle deviceHandle { get { return new HCHandle(mDeviceHandle); } }

        //! Takes a status from a native call that's within a try{} block and maps the error code 
        // to an exception and throws it, with the local error also appended to the string.
        internal virtual void HandleReturnStatus(HCStatus status)
        {
            // Only HC_Success returns normally. Every other status throws, including codes not
            // listed, which become a generic Exception. Most messages take the device type and
            // LastError as format arguments.
            switch (status)
            {
                case HCStatus.HC_DeviceUnresponsive:
                    throw new TimeoutException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.deviceUnresponsiveExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_InvalidDeviceState:
                    throw new System.InvalidOperationException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.invalidDeviceStateExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_OperationInterrupted:
                    throw new System.OperationCanceledException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.operationInterruptedExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_OperationTimedOut:
                    throw new TimeoutException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.operationTimedOutExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_ReservationTimedOut:
                    throw new TimeoutException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.reservationTimedOutExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_OperationUnsupported:
                    throw new NotSupportedException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.operationUnsupportedExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_RemoteCommunicationError:
                    throw new RemoteCommunicationException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.remoteCommunicationExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_DeviceNotFound:
                    // This message also receives the friendly name, so its resource string takes
                    // one more placeholder than the others.
                    throw new DeviceNotFoundException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.deviceNotFoundExceptionMessage,
                        this.mDeviceType, mFriendlyName, LastError));

                case HCStatus.HC_InvalidHandle:
                    throw new System.InvalidOperationException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.healthcareExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_InvalidParameter:
                    throw new ArgumentException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.invalidParameterExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_TargetTooSmall:
                    throw new IndexOutOfRangeException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.targetTooSmallExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_NoMoreItems:
                    // This message is formatted with no arguments, so no device type or LastError
                    // appears in it.
                    throw new System.InvalidOperationException(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.noMoreItemsOnWriteTag));

                case HCStatus.HC_Error:
                    throw new System.Exception(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.healthcareExceptionMessage,
                        this.mDeviceType, LastError));

                case HCStatus.HC_Success:
                    // No work to do.
                    break;

                default:
                    throw new System.Exception(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.healthcareExceptionMessage,
                        this.mDeviceType, LastError));
            }
        }

        //! Ensures that ReleaseDevice() is called if the object is disposed.
        ~Device() { Dispose(false); }

        /// <summary>
        /// Releases the handle and destroys the Device instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Guards against repeated disposal, so a second Dispose or a later finalizer does
                // nothing.
                if (!mIsDisposed)
                {
                    try
                    {
                        // Any exception from ReleaseDevice is swallowed, so neither Dispose nor
                        // the finalizer ever throws from here.
                        ReleaseDevice();
                    }
                    catch 
                    {
                        // we want MicroPKI to call this function in a dispose on every instance
                        // turns out not all instances own these devices and it causes exceptions to be thrown.
                    }
                    // Set even when the release failed, so a release is never retried through
                    // Dispose.
                    mIsDisposed = true;
                }
            }
            finally { }
        }


        /// <summary>
        /// Releases the device and cleans up any used resources.
        /// </summary>
        public abstract void ReleaseDevice();


        /// <summary>
        /// The last error encountered by the healthcare SDK.
        /// </summary>
        protected abstract string LastError { get; }


        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer would only repeat the guarded release, so it
            // is skipped.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Stays IntPtr.Zero until a constructor or a derived class supplies a handle.
        /// </summary>
        internal IntPtr mDeviceHandle = IntPtr.Zero; //!< Native device handle of the class

        internal string mFriendlyName = ""; //!< Name of the device instance

        private bool mIsDisposed = false;

        private string mDeviceType = ""; //!< Name of the device type

        /// <summary>
        /// RfidTag.Offset reads this flag to choose between the reader's live start value and the
        /// tag's recorded offset.
        /// </summary>
        internal bool mIsReserved;
    }
}
