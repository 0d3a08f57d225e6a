using System;
using System.Runtime.InteropServices;

using Intel.Healthcare.Device;


namespace Intel.Healthcare
{
    /// <summary>
    /// Represents a single, detected RFID tag. An array of RfidTag objects is returned by the RfidReader.FindTags() method.
    /// </summary>
    public class RfidTag
    {

        internal RfidTag() { }


        /// <summary>
        /// Returns the hashcode for the tag.
        /// </summary>
        /// <returns>hashcode for the tag</returns>
        public override int GetHashCode()
        {
            return mTagHandle.GetHashCode();
        }


        /// <summary>
        /// Returns true if the objects are the same, false otherwise.
        /// </summary>
        /// <param name="obj">the object to compare this object to</param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            // An exact type match is required, so an instance of a derived type never equals a
            // base RfidTag.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            RfidTag p = (RfidTag)obj;

            return (this.mReader == p.mReader) && (this.mTagHandle == p.mTagHandle) &&
                    this.mId.Equals(p.mId) && this.mProtocol == p.mProtocol;
        }


        /// <summary>
        /// The RFID tag unique identifier.
        /// Available without reserving the tag.
        /// </summary>
        public string Id { get { return mId; } }


        /// <summary>
        /// The RFID tag's data. 
        /// The Offset used will be data read start value.
        /// Requires prior reservation of RfidReader resource.
        /// </summary>
        public Byte[] Data
        {
            get
            {
                // The tag data is read from the driver only if it has never been read or the
                // reader's configuration index has changed since the last read; otherwise the
                // cached bytes are returned.
                if (!(mDataRead && (mConfigurationIndex == mReader.mConfigurationIndex)))
                {
                    if (null != mReader && mTagHandle != IntPtr.Zero)
                    {
                        HCStatus retval;
                        UInt32 tagDataSize = 0;

                        // The first call passes no buffer and only asks for the size.
                        // HC_TargetTooSmall is the expected reply here, and any other status
                        // except success throws through HandleReturnStatus.
                        retval = NativeMethods.RF_GetTagData(mReader.deviceHandle.rawHandle, mTagHandle, IntPtr.Zero, ref tagDataSize);
                        if (HCStatus.HC_TargetTooSmall != retval)
                            mReader.HandleReturnStatus(retval);

                        mTagData = new byte[tagDataSize];
                        // Records the start value in force for this read, so Offset can still
                        // report it after the reader is no longer reserved.
                        this.mOffset = mReader.mDataReadStartValue;

                        retval = NativeMethods.RF_GetTagData(mReader.deviceHandle.rawHandle, mTagHandle, mTagData, ref tagDataSize);
                        if (HCStatus.HC_Success != retval)
                            mReader.HandleReturnStatus(retval);
                        // These two fields are set only after both native calls succeed, so a
                        // failed read is retried on the next access.
                        mDataRead = true;
                        mConfigurationIndex = mReader.mConfigurationIndex;
                    }
                }

                // A copy is returned so callers cannot alter the cache. With no reader or a zero
                // handle this is the last cached array, which starts empty.
                return (Byte[])mTagData.Clone();
            }
        }


        /// <summary>
        /// The RFID tag protocol.
        /// Available without reserving the tag.
        /// </summary>
        public RfidProtocol Protocol { get { return mProtocol; } }


        /// <summary>
        /// The RFID tag Offset.
        /// After reading the tag the value is reset to 
        /// Data Read Start Value.
        /// </summary>
        public int Offset
        {
            get
            {
                // While the reader is reserved this reports the reader's current start value;
                // otherwise it reports the value recorded at the last read.
                if (null != mReader && mReader.mIsReserved)
                    return mReader.mDataReadStartValue;

                return mOffset;
            }
        }


        /// <summary>
        /// Both overloads bind the same native entry point. The IntPtr form passes a null buffer
        /// for the size query, and the byte[] form receives the data.
        /// </summary>
        private class NativeMethods
        {
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "RF_GetTagData")]
            public static extern HCStatus RF_GetTagData(IntPtr readerHandle, IntPtr tagHandle, Byte[] tagData, ref UInt32 size);

            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "RF_GetTagData")]
            public static extern HCStatus RF_GetTagData(IntPtr readerHandle, IntPtr tagHandle, IntPtr tagData, ref UInt32 size);
        }


        internal Device.RfidReader mReader; //!< The reader associated with the tag
        internal IntPtr mTagHandle = IntPtr.Zero; //!< The tag handle
        internal string mId = "";
        internal RfidProtocol mProtocol;
        internal Byte[] mTagData = new Byte[0];
        internal bool mDataRead = false;
        internal int mConfigurationIndex;
        internal int mOffset;
    }
}
