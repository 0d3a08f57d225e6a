/*
 * Wraps a native RFID reader behind a managed device object, plus small event-argument classes
 * that carry a reader or a barcode reader to handlers. Configuration setters cache their values
 * and send them straight to the device only while it is reserved; otherwise they mark the value
 * pending, and ReserveDevice flushes every pending value through SetAllParameters. Most getters
 * and actions first call ReserveDevice, which reserves the device on demand with a 30 second
 * timeout. Tag enumeration walks the native first/next iterator and builds RfidTag objects that
 * keep the reader, the native tag handle and the current configuration index. Every native status
 * goes through HandleReturnStatus, which stops an active scan on any failure before passing the
 * status to the base class.
 */
namespace Intel.Healthcare.Device
{
    using System;
    using System.Text;

	#region RfidTag Related Delegates

	/// <summary>
	/// Event data that carries the RfidReader which raised the event
	/// </summary>
	public class RfidEventArgs : System.EventArgs
	{
        /// <summary>
        /// Reader handed to event handlers; it is set only by the internal constructor, so only
        /// code in this assembly can create these arguments.
        /// </summary>
        RfidReader rfidReader;
		internal RfidEventArgs(RfidReader rfidReader)
		{
			this.rfidReader = rfidReader;
		}

        /// <summary>
        /// Returns the RfidReader which triggered the event
        /// </summary>
        public RfidReader RfidReader
        {
            get
            {
                return rfidReader;
            }
        }
	}

	/// <summary>
	/// Event data that carries the BarcodeReader which raised the event
	/// </summary>
	public class BarcodeEventArgs : System.EventArgs
	{
        /// <summary>
        /// Barcode reader handed to event handlers; like RfidEventArgs, it is fixed at
        /// construction.
        /// </summary>
        private BarcodeReader barcodeReader;
		internal BarcodeEventArgs(BarcodeReader barcodeReader)
		{
			this.barcodeReader = barcodeReader;
		}

        /// <summary>
        /// Returns the barcode reader that triggered the event
        /// </summary>
        public BarcodeReader BarcodeReader
        {
            get
            {
                return barcodeReader;
            }
        }
	}

    #endregion

    /// <summary>
    /// Rfid reader object
    /// </summary>
    public class RfidReader : Device
    {
        /// <summary>
        /// Starting buffer sizes for native queries; when a call returns HC_TargetTooSmall, callers
        /// allocate again using the size the call reported.
        /// </summary>
        private const int RFID_INITIAL_DATA_SIZE = 256;
        private const int RFID_INITIAL_TAGID_SIZE = 20;
        private const int RFID_INITIAL_PROTOCOL_SIZE = 5;

        /// <summary>
        /// Each "Set" flag marks a cached value that was assigned while unreserved and still has to
        /// be sent to the device; SetAllParameters clears a flag only when the native call
        /// succeeds, so a failed send is tried again on the next ReserveDevice.
        /// </summary>
        private bool mPreReadTagDataSet = false;
        private bool mPreReadTagData = true;
        private bool mEndOfDataMarkerSet = false;
        private Byte[] mEndOfDataMarker = new Byte[0];
        private int mReadRangeStart = 0;
        private int mReadRangeLength = 0;
        private bool mReadRangeSet = false;
        private bool mScanning = false;
        /// <summary>
        /// Incremented by the EndOfDataMarker, DataReadStart and DataReadLength setters and copied
        /// into each tag by ReadTags, so a tag records which configuration was in effect when it
        /// was enumerated.
        /// </summary>
        internal int mConfigurationIndex = 0;
        internal int mDataReadStartValue = 0;
		/// <summary>
		/// Constructor. Generates the RfidReader
		/// </summary>
        public RfidReader()
            : base("Rfid Reader", "")
        {

        }

        /// <summary>
        /// Constructor. Add friendly name
        /// </summary>
        /// <param name="friendlyName">Character pointer to the friendly name</param>
        public RfidReader(string friendlyName)
            : base("Rfid Reader", friendlyName)
        {
			mFriendlyName = friendlyName;
        }

        /// <summary>
        /// Builds a reader around a native device pointer that already exists; the friendly name is
        /// always set to a fixed default.
        /// </summary>
        internal RfidReader(IntPtr rfidDevice)
            : base("Rfid Reader", rfidDevice)
        {
            mFriendlyName = "Default Rfid Reader Device";
        }

        /// <summary>
        /// Returns a list of all the tags that are detected via scan
        /// </summary>
        public RfidTags RfidTags
        {
            get
            {
                // Unlike the other getters, this one does not reserve the device: it returns null
                // when unreserved, and it also returns null when a scan found no tags (see
                // ReadTags).
                if (!mIsReserved)
                {
                    return null;
                }
                return ReadTags();
            }
        }


        /// <summary>
        /// Gets a RfidProtocols collection of the RFID tag types that the device supports.
        /// </summary>
        public RfidProtocols SupportedProtocols
        {
            get
            {
                // The reserve call also flushes any pending cached settings before protocols are
                // queried.
                ReserveDevice();
                HCStatus status;
                uint protocolCount = 0;
                RfidProtocols protocols = new RfidProtocols();

                // The first query uses a buffer of RFID_INITIAL_PROTOCOL_SIZE entries; on
                // HC_TargetTooSmall the code relies on protocolCount having been updated to the
                // needed count. For example, if 7 protocols are reported, the retry uses an array
                // of 8 entries.
                RfidProtocol[] supportedProtocols = new RfidProtocol[RFID_INITIAL_PROTOCOL_SIZE];
                protocolCount = RFID_INITIAL_PROTOCOL_SIZE;
                status = NativeMethods.RF_GetSupportedProtocols(mDeviceHandle, supportedProtocols, ref protocolCount);
                if (HCStatus.HC_TargetTooSmall == status)
                {
                    supportedProtocols = new RfidProtocol[protocolCount + 1];
                    status = NativeMethods.RF_GetSupportedProtocols(mDeviceHandle, supportedProtocols, ref protocolCount);
                }
                if (HCStatus.HC_Success != status)
                {
                    HandleReturnStatus(status);
                }

                // Only the first protocolCount entries are copied, so spare slots in the array are
                // never added to the collection.
                for (uint i = 0; i < protocolCount; i++)
                {
                    protocols.Add(supportedProtocols[i]);
                }

                return protocols;
            }

        }

        /// <summary>
        /// Provides a reference to a RfidProtocols collection, from which device protocols to be scanned for can be viewed and set.
        /// </summary>
        public RfidProtocols ScanProtocols
        {
            get
            {
                ReserveDevice();
                int protocolCount = RFID_INITIAL_PROTOCOL_SIZE;
                RfidProtocols protocols = new RfidProtocols();

                RfidProtocol[] scanProtocols = new RfidProtocol[protocolCount];

                // Same two-pass sizing as SupportedProtocols, but through RF_GetScanProtocols,
                // which takes a signed count.
                HCStatus status = NativeMethods.RF_GetScanProtocols(mDeviceHandle, scanProtocols, ref protocolCount);
                if (HCStatus.HC_TargetTooSmall == status)
                {
                    scanProtocols = new RfidProtocol[protocolCount + 1];
                    status = NativeMethods.RF_GetScanProtocols(mDeviceHandle, scanProtocols, ref protocolCount);

                }
                if (HCStatus.HC_Success != status)
                {
                    HandleReturnStatus(status);
                }
                for (int i = 0; i < protocolCount; i++)
                {
                    protocols.Add(scanProtocols[i]);
                }

                return protocols;
            }
            set
            {
                // A null collection is rejected before the device is reserved; an empty collection
                // is allowed and sends a count of zero.
                if (null == value)
                {
                    throw new ArgumentException(Intel.Healthcare.Properties.Resources.cannotBeNull, "value");
                }
                ReserveDevice();
                // Copies the collection into a plain array because the native call takes an array
                // plus an element count.
                RfidProtocol[] protocols = new RfidProtocol[value.Count];
                for (int i = 0; i < value.Count; i++)
                {
                    protocols[i] = value[i];
                }
                HCStatus status = NativeMethods.RF_SetScanProtocols(mDeviceHandle, protocols, (uint)value.Count);
                HandleReturnStatus(status);
            }
        }

        /// <summary>
        /// Gets or sets the PreReadMode setting of the reader.
        /// </summary>
        public bool PreReadMode
        {
            get
            {
                // The starting value true is what gets returned if the native call fails and
                // HandleReturnStatus returns normally.
                bool preReadMode=true;
                ReserveDevice();
                HCStatus status = NativeMethods.RF_GetPreReadMode(mDeviceHandle, ref preReadMode);
                if (HCStatus.HC_Success != status)
                {
                    HandleReturnStatus(status);
                }
                return preReadMode;

            }
            set
            {
                // The value is cached first so it is not lost when the device is unreserved; it is
                // then either sent now or marked pending for the next ReserveDevice.
                mPreReadTagData = value;
                if (mIsReserved)
                {
                    HCStatus status = NativeMethods.RF_SetPreReadMode(mDeviceHandle, mPreReadTagData);
                    // The pending flag is cleared only on success, so a failed send is retried by
                    // SetAllParameters on the next reserve.
                    if (HCStatus.HC_Success == status)
                        mPreReadTagDataSet = false;

                    HandleReturnStatus(status);
                }
                else
                {
                    mPreReadTagDataSet = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the binary pattern that determines what constitutes the end of the part of a tag that we are interested in.
        /// </summary>
        public Byte[] EndOfDataMarker
        {
            get
            {
                ReserveDevice();
                uint dataSize = RFID_INITIAL_DATA_SIZE;
                Byte[] dataArray = new Byte[dataSize];
                // Two-pass read: first into a buffer of RFID_INITIAL_DATA_SIZE bytes, then, on
                // HC_TargetTooSmall, into one byte more than the size the device reported.
                HCStatus status = NativeMethods.RF_GetEndOfDataMarker(mDeviceHandle, dataArray, ref dataSize);
                if (HCStatus.HC_TargetTooSmall == status)
                {
                    dataArray = new Byte[dataSize + 1];
                    status = NativeMethods.RF_GetEndOfDataMarker(mDeviceHandle, dataArray, ref dataSize);
                }
                if (HCStatus.HC_Success != status)
                {
                    HandleReturnStatus(status);
                }
                // Only the dataSize bytes that the device reported are returned.
                Array.Resize(ref dataArray, (int)dataSize);
                return dataArray;

            }
            set
            {
                // Null is accepted: the null marker is sent with a length of zero, both here and
                // in SetAllParameters.
                mEndOfDataMarker = value;
                mConfigurationIndex++;
                if (mIsReserved)
                {
                    HCStatus status;
                    if (null == mEndOfDataMarker)
                    {
                        status = NativeMethods.RF_SetEndOfDataMarker(mDeviceHandle, mEndOfDataMarker, 0);
                    }
                    else
                    {
                        status = NativeMethods.RF_SetEndOfDataMarker(mDeviceHandle, mEndOfDataMarker, (uint)mEndOfDataMarker.Length);
                    }
                    if (HCStatus.HC_Success == status)
                        mEndOfDataMarkerSet = false;
                    HandleReturnStatus(status);
                }
                else
                {
                    mEndOfDataMarkerSet = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Read Range start within a tag, within which the data will be read.
        /// </summary>
        public int DataReadStart
        {
            get
            {
                int start = 0;
                int length = 0;
                ReserveDevice();
                // The native call returns start and length together; this getter keeps only the
                // start, and DataReadLength keeps only the length.
                HCStatus status = NativeMethods.RF_GetDataReadRange(mDeviceHandle, ref start, ref length);

                if (HCStatus.HC_Success != status)
                {
                    HandleReturnStatus(status);
                }
                return start;
            }
            set
            {
                // The configuration index is incremented before the range check, so a rejected
                // negative value still bumps it.
                mConfigurationIndex++;
                if (0 > value)
                {
                    throw new ArgumentException(Intel.Healthcare.Properties.Resources.mustBePostivie, "value");
                }
                // The start is also copied into mDataReadStartValue, which is internal so other
                // classes in the assembly can read it.
                mReadRangeStart = value;
                mDataReadStartValue = value;

                if (mIsReserved)
                {
                    // Start and length are always sent as a pair from the cached fields, so
                    // setting the start also resends the cached length. For example, after a
                    // release both are 0, and setting the start to 4 sends (4, 0).
                    HCStatus status = NativeMethods.RF_SetDataReadRange(mDeviceHandle, mReadRangeStart, mReadRangeLength);
                    if (HCStatus.HC_Success == status)
                        mReadRangeSet = false;
                    HandleReturnStatus(status);

                }
                else
                {
                    mReadRangeSet = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Read Range length within a tag, within which the data will be read.
        /// </summary>
        public int DataReadLength
        {
            get
            {
                int start = 0;
                int length = 0;
                ReserveDevice();
                HCStatus status = NativeMethods.RF_GetDataReadRange(mDeviceHandle, ref start, ref length);

                if (HCStatus.HC_Success != status)
                {
                    HandleReturnStatus(status);
                }
                return length;
            }
            set
            {
                // Same pattern as DataReadStart: the index is bumped, negative values are
                // rejected, and the cached length is sent together with the cached start.
                mConfigurationIndex++;
                if (0 > value)
                {
                    throw new ArgumentException(Intel.Healthcare.Properties.Resources.mustBePostivie, "value");
                }
                mReadRangeLength = value;

                if (mIsReserved)
                {
                    HCStatus status = NativeMethods.RF_SetDataReadRange(mDeviceHandle, mReadRangeStart, mReadRangeLength);
                    if (HCStatus.HC_Success == status)
                        mReadRangeSet = false;
                    HandleReturnStatus(status);
                }
                else
                {
                    mReadRangeSet = true;
                }
            }
        }

        /// <summary>
        /// Reserves the Rfid Reader
        /// </summary>
        public void ReserveDevice()
        {
            // Default acquisition timeout of 30000 ms, used by every implicit reserve in this
            // class.
            ReserveDevice(30000);
        }

        /// <summary>
        /// Reserves the Rfid Reader
        /// </summary>
        /// <param name="acquisitionTimeoutMS"> The Amount of time to block while trying to gain ownership</param>
        public void ReserveDevice(int acquisitionTimeoutMS)
        {
            // Negative timeouts throw; zero is passed through to the native call as it is.
            if (0 > acquisitionTimeoutMS)
            {
                throw new ArgumentException(Intel.Healthcare.Properties.Resources.mustBePostivie, "acquisitionTimeoutMS");
            }

            if (!mIsReserved)
            {
                HCStatus status;
                // The friendly name is passed as a wide string so the native layer can pick the
                // device by name; on success mDeviceHandle receives the native handle.
                StringBuilder sb = new StringBuilder(this.mFriendlyName, mFriendlyName.Length);
                status = NativeMethods.RF_Reserve(sb, ref mDeviceHandle, acquisitionTimeoutMS);
                if (HCStatus.HC_Success == status)
                {
                    mIsReserved = true;
                }
                HandleReturnStatus(status);
            }
            // Runs on every call, including when the device is already reserved, so any pending
            // setting is flushed before the caller goes on.
            SetAllParameters();

        }

        /// <summary>
        /// This function sets all the Parameters for the RFID Reader
        /// </summary>
        private void SetAllParameters()
        {
            // Sends each pending setting in a fixed order: pre-read mode, then end-of-data marker,
            // then read range. Each flag is cleared only on success, and each status goes through
            // HandleReturnStatus.
            if (mPreReadTagDataSet)
            {
                HCStatus status = NativeMethods.RF_SetPreReadMode(mDeviceHandle, mPreReadTagData);
                if (HCStatus.HC_Success == status)
                    mPreReadTagDataSet = false;
                HandleReturnStatus(status);
            }
            if (mEndOfDataMarkerSet)
            {
                HCStatus status;
                if (null == mEndOfDataMarker)
                {
                    status = NativeMethods.RF_SetEndOfDataMarker(mDeviceHandle, mEndOfDataMarker, 0);
                }
                else
                {
                    status = NativeMethods.RF_SetEndOfDataMarker(mDeviceHandle, mEndOfDataMarker, (uint)(mEndOfDataMarker.Length));
                }

                if (HCStatus.HC_Success == status)
                    mEndOfDataMarkerSet = false;
                HandleReturnStatus(status);
            }
            if (mReadRangeSet)
            {
                HCStatus status = NativeMethods.RF_SetDataReadRange(mDeviceHandle, mReadRangeStart, mReadRangeLength);
                if (HCStatus.HC_Success == status)
                    mReadRangeSet = false;
                HandleReturnStatus(status);
            }

        }

        /// <summary>
        /// Starts a scan. Use WaitForTag or StopScan to halt a scan.
        /// </summary>
        public void StartScan()
        {
            // Reserve first so pending settings are applied before scanning begins.
            ReserveDevice();
            HCStatus status = NativeMethods.RF_StartScan(mDeviceHandle);
            HandleReturnStatus(status);
            // mScanning is set only after the status was handled and only on success, so a failed
            // start never triggers the stop-on-error path in HandleReturnStatus.
            if (status==HCStatus.HC_Success)
                mScanning = true;
        }

        /// <summary>
        /// Waits for the first tag to be detected in the field. 
        /// If tag is not detected in period specified, function will timeout.
        /// </summary>
        /// <param name="timeoutMS">Timeout in milliseconds.</param>
        public void WaitForTag(int timeoutMS)
        {
            if (0 > timeoutMS)
            {
                // Negative timeouts are rejected before the device is reserved.
                throw new ArgumentException(Intel.Healthcare.Properties.Resources.mustBePostivie, "timeoutMS");
            }

            ReserveDevice();
            HCStatus status = NativeMethods.RF_WaitForTag(mDeviceHandle, timeoutMS);
            // Scanning is marked finished before the status is handled, so the HandleReturnStatus
            // override will not issue a second stop on a timeout or other failure.
            mScanning = false;
            HandleReturnStatus(status);
        }

        /// <summary>
        /// Stops Scanning
        /// </summary>
        public void StopScan()
        {
            ReserveDevice();
            HCStatus status = NativeMethods.RF_StopScan(mDeviceHandle);
            // Cleared before the status is handled for the same reason as in WaitForTag.
            mScanning = false;
            HandleReturnStatus(status);
        } // StopScan

        /// <summary>
        /// Gets the Last Error from the Native HCStatus for any function
        /// </summary>
        protected override string LastError
        {
            get
            {
                string errorString = "";
                try
                {
                    int size;
                    HCStatus status;
                    size = 0;
                    // First pass sends a null buffer with size 0 to learn the needed length; any
                    // status other than HC_TargetTooSmall, including success, yields the fixed
                    // "Unable to get last error" text.
                    status = NativeMethods.RF_GetLastError(mDeviceHandle, IntPtr.Zero, ref size);
                    if (HCStatus.HC_TargetTooSmall == status)
                    {
                        StringBuilder sb;
                        // The StringBuilder gets one slot more than the reported size.
                        sb = new StringBuilder("", size + 1);
                        status = NativeMethods.RF_GetLastError(mDeviceHandle, sb, ref size);
                        if (HCStatus.HC_Success != status)
                        {
                            return "Unable to get last error";
                        }

                        errorString = sb.ToString();
                    }
                    else
                    {
                        return "Unable to get last error";
                    }

                }
                catch
                {

                }
                // Returns an empty string if any exception was raised during the native calls,
                // because the catch block discards it.
                return errorString;
            } //get
        }

        /// <summary>
        /// Write tag data from start
        /// </summary>
        /// <param name="tag">The RfidTag to write to</param>
        /// <param name="data">The data to write starting at the first byte of usable memory for this tag</param>
        public void WriteTagData(RfidTag tag, byte[] data)
        {
            // Writes at offset 0, the first byte of usable tag memory.
            WriteTagData(tag, data, 0);
        }

        /// <summary>
        /// Writes tag data starting at the specified offset from the usable beginning of memory on the tag
        /// </summary>
        /// <param name="tag">The RfidTag to write to</param>
        /// <param name="data">The data to write</param>
        /// <param name="startPosition">Offset from the beginning of usable memory where writing should begin</param>
        public void WriteTagData(RfidTag tag, byte[] data, int startPosition)
        {
            if (0 > startPosition)
            {
                throw new ArgumentException(Intel.Healthcare.Properties.Resources.mustBePostivie, "startPosition");
            }
            // Both arguments are checked before the device is reserved, so a bad call does not
            // reserve the reader.
            if (null == data)
            {
                throw new ArgumentException(Intel.Healthcare.Properties.Resources.cannotBeNull, "data");
            }

            ReserveDevice();
            HCStatus status = NativeMethods.RF_WriteTagData(mDeviceHandle, tag.mTagHandle, data, data.Length, startPosition);
            // The tag's mDataRead flag is cleared after the native write whatever the write
            // returned, so the tag will not rely on any data it read earlier.
            tag.mDataRead = false;
            HandleReturnStatus(status);
        }

        /// <summary>
        /// Returns all of the tags that were found by the last scan.
        /// </summary>
        RfidTags ReadTags()
        {
            // Each call builds a new collection, so tags from an earlier scan are never mixed in.
            RfidTags tags = new RfidTags();
            HCStatus status;
            IntPtr tagHandle = IntPtr.Zero;
            tags.Clear();

            status = NativeMethods.RF_FirstTag(mDeviceHandle, ref tagHandle);
            // An empty result from the first call returns null, not an empty collection.
            if (HCStatus.HC_NoMoreItems == status)
            {
                return null;
            }
            HandleReturnStatus(status);

            // Iterates while the native iterator succeeds; each tag gets its id and protocol from
            // separate native calls, which may themselves resize buffers.
            while (status == HCStatus.HC_Success)
            {
                RfidTag tag = new RfidTag();
                tag.mReader = this;
                tag.mTagHandle = tagHandle;
                tag.mId = GetTagId(tagHandle);
                tag.mProtocol = GetTagProtocol(tagHandle);
                tag.mConfigurationIndex = mConfigurationIndex;
                tags.Add(tag);
                status = NativeMethods.RF_NextTag(mDeviceHandle, ref tagHandle);
            }
            // HC_NoMoreItems is the normal end of the loop; only other non-success statuses are
            // passed on for handling.
            if (HCStatus.HC_NoMoreItems != status)
            {
                HandleReturnStatus(status);
            }
            return tags;
        }

        private string GetTagId(IntPtr tagHandle)
        {
            HCStatus status;
            UInt32 size = 0;
            // Tag ids are read as wide strings into a starting capacity of
            // RFID_INITIAL_TAGID_SIZE; on HC_TargetTooSmall the buffer is rebuilt with one slot
            // more than the reported size.
            StringBuilder tagId = new StringBuilder("", RFID_INITIAL_TAGID_SIZE);
            size = RFID_INITIAL_TAGID_SIZE;
            status = NativeMethods.RF_GetTagId(mDeviceHandle, tagHandle, tagId, ref size);
            if (HCStatus.HC_TargetTooSmall == status)
            {
                tagId = new StringBuilder("", (int)size + 1);
                status = NativeMethods.RF_GetTagId(mDeviceHandle, tagHandle, tagId, ref size);
            }
            if (HCStatus.HC_Success != status)
            {
                HandleReturnStatus(status);
            }
            return (tagId.ToString());
        }

        private RfidProtocol GetTagProtocol(IntPtr tagHandle)
        {
            HCStatus status;
            // RfidProtocol.None is what gets returned if the native call fails and
            // HandleReturnStatus returns normally.
            RfidProtocol protocol = RfidProtocol.None;
            status = NativeMethods.RF_GetTagProtocol(mDeviceHandle, tagHandle, ref protocol);
            HandleReturnStatus(status);
            return protocol;
        }

        /// <summary>
        /// Releases the Rfid Reader
        /// </summary>
        public override void ReleaseDevice()
        {
            //stop scanning
            if (mScanning)
            {
                // Native statuses are ignored here, so releasing always resets the local state
                // even if the device reports an error.
                NativeMethods.RF_StopScan(mDeviceHandle);
                mScanning = false;
            }
            if (mIsReserved)
            {
                NativeMethods.RF_Release(mDeviceHandle);
                // Clearing mIsReserved makes the next ReserveDevice reserve the device again and
                // makes the RfidTags property return null until then.
                mIsReserved = false;
            }
            // clear the settings that are cached 
            mPreReadTagData = true;
            // Cached settings go back to their starting values with nothing pending, except that
            // the marker becomes null rather than the empty array set at construction.
            mPreReadTagDataSet = false;
            mEndOfDataMarker = null;
            mEndOfDataMarkerSet = false;
            mReadRangeStart = 0;
            mReadRangeLength = 0;
            mReadRangeSet = false;
        }

        /// <summary>
        /// Used to handle the return values for all the functions
        /// </summary>
        /// <param name="status">HCReturnStatus for any native call</param>
        internal override void HandleReturnStatus(HCStatus status)
        {
            // Any failed call while a scan is active stops the scan first, so the device is not
            // left scanning after an error; base handling then runs on every status.
            if (mScanning && HCStatus.HC_Success != status)
            {
                NativeMethods.RF_StopScan(mDeviceHandle);
                mScanning = false;
            }
            base.HandleReturnStatus(status);
        }

        #region NativeMethods
        /// <summary>
        /// P/Invoke entry points into the native SDK; each returns an HCStatus. Buffers are passed
        /// with a ref size argument that the native side updates, which drives the two-pass sizing
        /// used above.
        /// </summary>
        class NativeMethods
        {
            /// <summary>
            /// The reader handle is returned through the ref argument; the friendly name is
            /// marshalled as a wide string.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_Reserve([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder deviceFriendlyName, ref IntPtr readerHandle, int timeoutMS);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetSupportedProtocols(IntPtr readerHandle, IntPtr protocolList, ref UInt32 protocolCount);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetSupportedProtocols(IntPtr readerHandle, RfidProtocol[] protocolList, ref UInt32 protocolCount);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_SetScanProtocols(IntPtr readerHandle, RfidProtocol[] protocolList, UInt32 protocolCount);

            /// <summary>
            /// The bool is marshalled as a single byte.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_SetPreReadMode(IntPtr readerHandle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool preReadMode);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_SetEndOfDataMarker(IntPtr readerHandle, byte[] pattern, UInt32 sizeBytes);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_SetDataReadRange(IntPtr readerHandle, int firstByte, int length);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_WriteTagData(IntPtr readerHandle, IntPtr tagHandle, byte[] data, int sizeBytes, int firstByte);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_StartScan(IntPtr readerHandle);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_WaitForTag(IntPtr readerHandle, int timeoutMS);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_StopScan(IntPtr readerHandle);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_FirstTag(IntPtr readerHandle, ref IntPtr tagHandle);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_NextTag(IntPtr readerHandle, ref IntPtr tagHandle);

			[System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
			public static extern HCStatus RF_GetTagId(IntPtr readerHandle, IntPtr tagHandle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder tagID, ref UInt32 size);

			[System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
			public static extern HCStatus RF_GetTagId(IntPtr readerHandle, IntPtr tagHandle, IntPtr tagID, ref UInt32 size);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetTagData(IntPtr readerHandle, IntPtr tagHandle, byte[] tagData, ref UInt32 size);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetTagData(IntPtr readerHandle, IntPtr tagHandle, IntPtr tagData, ref UInt32 size);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetTagProtocol(IntPtr readerHandle, IntPtr tagHandle, ref RfidProtocol protocol);

            /// <summary>
            /// This overload takes a raw pointer so LastError can pass IntPtr.Zero to ask only for
            /// the needed size.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetLastError(IntPtr readerHandle, IntPtr deviceLastError, ref int size);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetLastError(IntPtr readerHandle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] StringBuilder deviceLastError, ref int size);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_Release(IntPtr readerHandle);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetDataReadRange(IntPtr readerHandle, ref int Datastart, ref int Datalength);

            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetEndOfDataMarker(IntPtr readerHandle, byte[] pattern, ref UInt32 sizeBytes);

            /// <summary>
            /// The ref bool is marshalled as a single byte to match RF_SetPreReadMode.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetPreReadMode(IntPtr readerHandle, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] ref bool PreReadMode);

            /// <summary>
            /// Unlike RF_GetSupportedProtocols, the count here is a signed int.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus RF_GetScanProtocols(IntPtr readerHandle, RfidProtocol[] Protocol, ref int Count);

        } // NativeMethods
        #endregion
    } //  class RfidReader
} // namespace Intel.Healthcare.Device
