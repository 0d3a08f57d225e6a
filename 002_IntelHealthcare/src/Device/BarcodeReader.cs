using System;
using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using Intel.Healthcare.Device;
using Intel.Healthcare.Properties;

namespace Intel.Healthcare.Device
{
    /// <summary>
    /// Wraps one barcode reader reached through the native SDK; most members reserve the device on
    /// demand before calling into it.
    /// </summary>
    public class BarcodeReader : Device
    {
        private const int BARCODE_INITIAL_DATA_SIZE           = 1024;
        private const int BARCODE_INITIAL_SUPPORTEDTYPES_SIZE = 424;
        private const int BARCODE_INITIAL_MODIFIER_SIZE       = 10;
        
        private const int MAX_FAULT_STRING_LENGTH = 8000;

        /// <summary>
        /// Length limits set while unreserved are kept here with a pending flag and pushed to the
        /// device on the next reservation.
        /// </summary>
        private int mMinLength;
        private bool mMinLengthSet;
        private int mMaxLength;
        private bool mMaxLengthSet;
        /// <summary>
        /// True between a successful StartScan and the next wait, stop or failed call, so a failure
        /// or release can stop the scan.
        /// </summary>
        private bool mScanning;

        public BarcodeReader()
            : base("Barcode Reader", "")
        { }

        public BarcodeReader(String friendlyName)
            : base("Barcode Reader", friendlyName)
        {
            mFriendlyName = friendlyName;
        }

        internal BarcodeReader(IntPtr barcodeDevice)
            : base("Barcode Reader", barcodeDevice)
        {
            mFriendlyName = "Default Barcode Device";
        }


        /*******************************************************************
        * Properties
        *******************************************************************/

        /// <summary>
        /// Gets the scanned barcodes, cannot be called if scans are in progress
        /// </summary>
        public Barcodes Barcodes
        {
            get {
                // Returns null rather than reserving the device when it is not already reserved.
                if (mIsReserved == false)
                    return null;

              return ReadBarcodes();
            }
        }

        /// <summary>
        /// Gets the supported barcode types.
        /// </summary>
        public BarcodeTypes SupportedTypes
        {
            get
            {
                HCStatus status;
                uint numberOfTypes          = 0;
                BarcodeTypes types          = new BarcodeTypes();

                ReserveDevice();

                BarcodeType[] typeList     = new BarcodeType[BARCODE_INITIAL_SUPPORTEDTYPES_SIZE];
                numberOfTypes = BARCODE_INITIAL_SUPPORTEDTYPES_SIZE;                
                // Called first with a 424-entry buffer; on HC_TargetTooSmall the native side has
                // updated the count and the call is repeated with a buffer one entry larger than
                // that count.
                status = NativeMethods.BC_GetSupportedTypes(mDeviceHandle, typeList, ref numberOfTypes);
                if (HCStatus.HC_TargetTooSmall == status)
                {
                    typeList = new BarcodeType[numberOfTypes + 1];
                    status = NativeMethods.BC_GetSupportedTypes(mDeviceHandle, typeList, ref numberOfTypes);
                }
                if (HCStatus.HC_Success != status)
                    HandleReturnStatus(status);

                // Only the first numberOfTypes entries are filled by the native call; the rest of
                // the array is ignored.
                for (uint i = 0; i < numberOfTypes; i++) 
                {
                    types.Add(typeList[i]);
                }

                return types;
            }
        }

        /// <summary>
        /// Gets and Sets the barcode types that will be searched for by the
        /// scanning hardware
        /// </summary>
        public BarcodeTypes ScanTypes
        {
            get
            {
                BarcodeTypes types = new BarcodeTypes();

                ReserveDevice();

                BarcodeType[] typeList = new BarcodeType[BARCODE_INITIAL_SUPPORTEDTYPES_SIZE];
                uint numberOfTypes = BARCODE_INITIAL_SUPPORTEDTYPES_SIZE;
                HCStatus status = NativeMethods.BC_GetScanTypes(mDeviceHandle, typeList, ref numberOfTypes);
                if (HCStatus.HC_TargetTooSmall == status)
                {
                    typeList = new BarcodeType[numberOfTypes + 1];
                    status = NativeMethods.BC_GetScanTypes(mDeviceHandle, typeList, ref numberOfTypes);
                }
                if (HCStatus.HC_Success != status)
                    HandleReturnStatus(status);

                for (uint i = 0; i < numberOfTypes; i++) 
                {
                    types.Add(typeList[i]);
                }

                return types;
            }
            set
            {
                // A null list is rejected; an empty list is passed through with a count of zero.
                if (null == value)
                    throw new ArgumentException(Resources.cannotBeNull, "value");

                HCStatus status;
                BarcodeType[] types = new BarcodeType[value.Count];

                ReserveDevice();

                for (int i = 0; i < value.Count; i++)
                    types[i] = value[i];
                status = NativeMethods.BC_SetScanTypes(mDeviceHandle, types, (uint)value.Count);
                HandleReturnStatus(status);
            }
        }

        /// <summary>
        /// Gets or sets the minimum barcode length that device with scan for
        /// </summary>
        public int MinimumLength
        {
            get
            {
                int minLength = 0;

                ReserveDevice();

                HCStatus status = NativeMethods.BC_GetMinimumLen(mDeviceHandle, out minLength);
                if (HCStatus.HC_Success != status)
                    HandleReturnStatus(status);                

                return minLength;
            }
            set
            {
                if (0 > value)
                    throw new ArgumentException(Resources.mustBePostivie, "value");

                // The value is stored even when reserved, so a failed native call still leaves it
                // here.
                mMinLength = value;
                // When unreserved nothing is sent now; SetAllParameters applies the value after
                // the next reservation.
                if (true == mIsReserved)
                {
                    HCStatus status = NativeMethods.BC_SetMinimumLen(mDeviceHandle, mMinLength);
                    // The pending flag is cleared only on success, before HandleReturnStatus can
                    // throw.
                    if (HCStatus.HC_Success == status)
                        mMinLengthSet = false;
                    HandleReturnStatus(status);
                }
                else
                    mMinLengthSet = true;
            }
        }

        /// <summary>
        /// Gets or sets the maximum barcode length that device with scan for
        /// </summary>
        public int MaximumLength
        {
            get
            {
                int maxLength = 0;

                ReserveDevice();

                HCStatus status = NativeMethods.BC_GetMaximumLen(mDeviceHandle, out maxLength);
                if (HCStatus.HC_Success != status)
                    HandleReturnStatus(status);

                return maxLength;
            }
            set
            {
                if (0 > value)
                    throw new ArgumentException(Resources.mustBePostivie, "value");

                mMaxLength = value;
                if (true == mIsReserved)
                {
                    HCStatus status = NativeMethods.BC_SetMaximumLen(mDeviceHandle, mMaxLength);
                    if (HCStatus.HC_Success == status)
                        mMaxLengthSet = false;
                    HandleReturnStatus(status);
                }
                else
                    mMaxLengthSet = true;
            }
        }
        

        /*******************************************************************
        * Methods
        *******************************************************************/

        /// <summary>
        /// Initiates scans and returns when they are started without waiting for a scan
        /// </summary>
        public void StartScan()
        {
            ReserveDevice();

            HCStatus status = NativeMethods.BC_StartScan(mDeviceHandle);
            if (HCStatus.HC_Success == status)
                mScanning = true;
            HandleReturnStatus(status);
        }

        /// <summary>
        /// Wait until a scan is complete, or timeout
        /// </summary>
        /// <param name="timeoutMS">the number of milliseconds to wait for the scan to complete</param>
        public void WaitForBarcode(int timeoutMS)
        {
            if (0 > timeoutMS)
                throw new ArgumentException(Resources.mustBePostivie, "timeoutMS");

            ReserveDevice();

            HCStatus status = NativeMethods.BC_WaitForBarcode(mDeviceHandle, timeoutMS);
            // Cleared whatever the outcome, including a timeout, so the failure path does not also
            // call BC_StopScan.
            mScanning = false;
            HandleReturnStatus(status);
        }

        /// <summary>
        /// Stops all scans in progress
        /// </summary>
        public void StopScan()
        {
            ReserveDevice();

            HCStatus status = NativeMethods.BC_StopScan(mDeviceHandle);
            mScanning = false;
            HandleReturnStatus(status);
        }

        protected override string LastError
        {
            get
            {			
                string lastError = "";

        	    try
        	    {
            		HCStatus status;
            		int nSize = 0;

                    // The first call passes no buffer to learn the required size; only
                    // HC_TargetTooSmall is treated as success here.
                    status = NativeMethods.BC_GetLastError(mDeviceHandle, IntPtr.Zero, ref nSize);                   
                    if (HCStatus.HC_TargetTooSmall != status)
                        return "Unable to get last error";

                    // One extra character of capacity is allowed beyond the reported size.
                    StringBuilder outErrorString = new StringBuilder("", nSize + 1);

                    status = NativeMethods.BC_GetLastError(mDeviceHandle, outErrorString, ref nSize);
                    if (HCStatus.HC_Success != status)
                        return "Unable to get last error";

                    lastError = outErrorString.ToString();
                }
        	    catch
            	{
            		return "Unable to get last error";
            	}

                return lastError;
          }
        }

        /// <summary>
        /// Acquires control of the device so it can be used by the application 
        /// </summary>
        public void ReserveDevice() 
        {
            // Waits at most 30000 ms, that is 30 seconds, for the device.
            ReserveDevice(30000);
        }

        /// <summary>
        /// Acquires control of the device so it can be used by the application
        /// </summary>
        /// <param name="acquisitionTimeoutMS">maximum number of milliseconds to block while waiting acquire the device</param> 
        public void ReserveDevice(int acquisitionTimeoutMS)
        {
            if (0 > acquisitionTimeoutMS)
                throw new ArgumentException(Resources.mustBePostivie, "acquisitionTimeoutMS");

            // Reserving is skipped if already reserved, but stored parameters are still applied
            // below on every call.
            if (false == mIsReserved)
            {
                HCStatus status;
                StringBuilder deviceName = new StringBuilder(mFriendlyName, 2);

                // The handle is written even on failure; mIsReserved is set only on success.
                status = NativeMethods.BC_Reserve(deviceName, out mDeviceHandle, acquisitionTimeoutMS);
                if (HCStatus.HC_Success == status)
                    mIsReserved = true;
                HandleReturnStatus(status);
            } 
            // Set all the parameters with our stored state
            SetAllParameters();
        }

        /// <summary>
        /// Pushes pending minimum and maximum lengths to the device; each flag is cleared only
        /// after its call succeeds.
        /// </summary>
        private void SetAllParameters()
        {
            HCStatus status;

            if (true == mMinLengthSet)
            {
                status = NativeMethods.BC_SetMinimumLen(mDeviceHandle, mMinLength);
                if (HCStatus.HC_Success == status)
                    mMinLengthSet = false;
                HandleReturnStatus(status);
            }

            if (true == mMaxLengthSet)
            {
                status = NativeMethods.BC_SetMaximumLen(mDeviceHandle, mMaxLength);
                if (HCStatus.HC_Success == status)
                    mMaxLengthSet = false;
                HandleReturnStatus(status);
            }
        }

        /// <summary>
        /// Reads all of the scanned barcodes
        /// </summary>
        /// <returns>A list of Barcodes</returns>
        private Barcodes ReadBarcodes()
        {
            Barcodes codes = new Barcodes();
            IntPtr codeHandle = IntPtr.Zero;
            HCStatus status;

            codes.Clear();

            // read the first barcode from the buffer
            status = NativeMethods.BC_FirstBarcode(mDeviceHandle, out codeHandle);
            // An empty buffer yields null rather than an empty collection.
            if (HCStatus.HC_NoMoreItems == status)
                return null;
            HandleReturnStatus(status);


            // process all of the barcodes in the buffer
            while (HCStatus.HC_Success == status)
            {
                Barcode c = new Barcode();
                c.mBcHandle         = codeHandle;
                c.mCode             = GetBarcode(codeHandle);
                // The modifier from the type call is kept only when the symbology-identifier
                // string is two characters or shorter.
                c.mCodeType         = GetBarcodeType(codeHandle, out c.mCodeModifier);
                c.mBarcodeSI        = GetBarcodeSI(codeHandle);
                // Characters after the first two of the identifier prefix replace the modifier;
                // for "]C1" the modifier becomes "1".
                if (2 < c.mBarcodeSI.Length)
                    c.mCodeModifier = c.mBarcodeSI.Substring(2);
                codes.Add(c);

                // iterate to the next barcode
                status = NativeMethods.BC_NextBarcode(mDeviceHandle, out codeHandle);
            }

            // if we got an unexpected status code, handle it here.
            if (HCStatus.HC_NoMoreItems != status)
                HandleReturnStatus(status);

            return codes;
        }

        /*******************************************************************
        * Support methods
        *******************************************************************/

        /// <summary>
        /// Gets the string representation of a barcode
        /// </summary>
        /// <param name="barcodeHandle">the handle of the barcode to read</param>
        /// <returns>the ascii representation of the barcode</returns>
        private string GetBarcode(IntPtr barcodeHandle)
        {
            HCStatus status;
            uint barcodeStringSize = 0;
            
            StringBuilder barcodeString = new StringBuilder("", BARCODE_INITIAL_DATA_SIZE);
            barcodeStringSize = BARCODE_INITIAL_DATA_SIZE;            
            status = NativeMethods.BC_GetBarcode(mDeviceHandle, barcodeHandle, barcodeString, ref barcodeStringSize);

            // On HC_TargetTooSmall the native call has updated the size; the retry uses that size
            // plus one.
            if (HCStatus.HC_TargetTooSmall == status)
            {
                barcodeString = new StringBuilder("", (int)barcodeStringSize + 1);
                status = NativeMethods.BC_GetBarcode(mDeviceHandle, barcodeHandle, barcodeString, ref barcodeStringSize);
            }
            
            if (HCStatus.HC_Success != status)
                HandleReturnStatus(status);

            return barcodeString.ToString();
        }

        /// <summary>
        /// Returns only the prefix that BC_GetBarcodeWithSI puts before the data, or an empty
        /// string where the device does not support it.
        /// </summary>
        private string GetBarcodeSI(IntPtr barcodeHandle)
        {
            HCStatus status;
            uint barcodeStringSize = 0;

            StringBuilder barcodeString = new StringBuilder("", BARCODE_INITIAL_DATA_SIZE);
            barcodeStringSize = BARCODE_INITIAL_DATA_SIZE;            
            status = NativeMethods.BC_GetBarcodeWithSI(mDeviceHandle, barcodeHandle, barcodeString, ref barcodeStringSize);
            if (HCStatus.HC_OperationUnsupported == status)
            {
                barcodeString = new StringBuilder();
            }
            else
            {
                if (HCStatus.HC_TargetTooSmall == status)
                {
                    barcodeString = new StringBuilder("", (int)barcodeStringSize + 1);
                    status = NativeMethods.BC_GetBarcodeWithSI(mDeviceHandle, barcodeHandle, barcodeString, ref barcodeStringSize);
                }
                
                if (HCStatus.HC_Success != status)
                    HandleReturnStatus(status);

                string barcode = GetBarcode(barcodeHandle);

                // Removes the trailing barcode data, leaving the prefix; for "]C1ABC" with data
                // "ABC" this leaves "]C1".
                barcodeString.Remove(barcodeString.Length - barcode.Length, barcode.Length);
            }

            return barcodeString.ToString();
        }

        /// <summary>
        /// Gets the type of the barcode 
        /// </summary>
        /// <param name="barcodeHandle">the handle of the barcode to read<</param>
        /// <returns>the enumerated barcode type</returns>
        private BarcodeType GetBarcodeType(IntPtr barcodeHandle, out string modifier)
        {
            HCStatus status;
            int typeCode = 0;
            // The modifier buffer holds 10 characters.
            StringBuilder modifierString = new StringBuilder("", BARCODE_INITIAL_MODIFIER_SIZE);

            status = NativeMethods.BC_GetBarcodeType(mDeviceHandle, barcodeHandle, out typeCode, modifierString);
            modifier = modifierString.ToString();
            HandleReturnStatus(status);
            // The native type is an int cast straight to BarcodeType, so values outside the enum
            // pass through unchanged.
            return (BarcodeType)typeCode;
        }

        /// <summary>
        /// Releases control of the device so other applications may use it
        /// </summary>
        public override void ReleaseDevice() 
        {
            if (true == mScanning)
            {
                NativeMethods.BC_StopScan(mDeviceHandle);
                mScanning = false;
            }

            if (true == mIsReserved)
            {
                NativeMethods.BC_Release(mDeviceHandle);
                mIsReserved = false;
            }

            // Pending lengths are discarded, so values set before release are not reapplied on a
            // later reservation.
            mMinLength = 0;
            mMinLengthSet = false;
            mMaxLength = 0;
            mMaxLengthSet = false;
        }

        internal override void HandleReturnStatus(HCStatus status)
        {
            // Any failure stops an active scan before the base class turns the status into an
            // exception.
            if (mScanning && status != HCStatus.HC_Success) 
            {
                NativeMethods.BC_StopScan(mDeviceHandle);
                mScanning = false;
            }

            base.HandleReturnStatus(status);
        }

        /// <summary>
        /// Each pair of overloads with the same entry point differs only in how the output buffer
        /// is marshalled.
        /// </summary>
        private class NativeMethods
        {
            // Implement BC_Reserve to reserve a barcode reader and return it to the bar code object class.
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_Reserve")]
            internal extern static HCStatus BC_Reserve(
                                                        [MarshalAs(UnmanagedType.LPWStr)]StringBuilder deviceFriendlyName,
                                                        out IntPtr readerHandle, 
                                                        int timeoutMS);

            // Implement BC_GetSupportedTypes by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetSupportedTypes")]
            internal extern static HCStatus BC_GetSupportedTypes(IntPtr readerHandle, IntPtr typeList, ref uint numberOfTypes);
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetSupportedTypes")]
            internal extern static HCStatus BC_GetSupportedTypes(IntPtr readerHandle, BarcodeType[] typeList, ref uint numberOfTypes);

            // Implement BC_SetScanTypes by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_SetScanTypes")]
            internal extern static HCStatus BC_SetScanTypes(IntPtr readerHandle, BarcodeType[] typeList, uint numberOfTypes);

            // Implement BC_SetMinimumLen by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_SetMinimumLen")]
            internal extern static HCStatus BC_SetMinimumLen(IntPtr readerHandle, int minLength);

            // Implement BC_SetMaximumLen by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_SetMaximumLen")]
            internal extern static HCStatus BC_SetMaximumLen(IntPtr readerHandle, int maxLength);

            // Implement BC_StartScan by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_StartScan")]
            internal extern static HCStatus BC_StartScan(IntPtr readerHandle);

            // Implement BC_WaitForBarcode by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_WaitForBarcode")]
            internal extern static HCStatus BC_WaitForBarcode(IntPtr readerHandle, int timeoutMS);

            // Implement BC_StopScan by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_StopScan")]
            internal extern static HCStatus BC_StopScan(IntPtr readerHandle);

            // Implement BC_FirstBarcode by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_FirstBarcode")]
            internal extern static HCStatus BC_FirstBarcode(IntPtr readerHandle, out IntPtr barcodeHandle);

            // Implement BC_NextBarcode by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_NextBarcode")]
            internal extern static HCStatus BC_NextBarcode(IntPtr readerHandle, out IntPtr barcodeHandle);

            // Implement BC_GetBarcode by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetBarcode")]
            internal extern static HCStatus BC_GetBarcode(IntPtr readerHandle, IntPtr barcodeHandle, IntPtr barcode, ref uint size);
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetBarcode")]
            internal extern static HCStatus BC_GetBarcode(IntPtr readerHandle, IntPtr barcodeHandle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder barcode, ref uint size);

            // Implement BC_GetBarcodeWithSI by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetBarcodeWithSI")]
            internal extern static HCStatus BC_GetBarcodeWithSI(IntPtr readerHandle, IntPtr barcodeHandle, IntPtr barcode, ref uint size);
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetBarcodeWithSI")]
            internal extern static HCStatus BC_GetBarcodeWithSI(IntPtr readerHandle, IntPtr barcodeHandle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder barcode, ref uint size);

            // Implement BC_GetBarcodeType by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetBarcodeType")]
            internal extern static HCStatus BC_GetBarcodeType(IntPtr readerHandle, IntPtr barcodeHandle, out int type, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder modifier);
                    
            // Implement BC_GetLastError
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetLastError")]
            internal extern static HCStatus BC_GetLastError(IntPtr readerHandle, IntPtr deviceLastError, ref int size);
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetLastError")]
            internal extern static HCStatus BC_GetLastError(IntPtr readerHandle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder deviceLastError, ref int size);

            // Implement BC_Release by declaring with the correct signature as defined in the SDK PRD
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_Release")]
            internal extern static HCStatus BC_Release(IntPtr readerHandle);

            // Implement BC_GetMaximumLen to retrieve the maximum length barcode device scans for
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetMaximumLen")]
            internal extern static HCStatus BC_GetMaximumLen(IntPtr readerHandle, out int MaximumLen);

            // Implement BC_GetMinimumLen to retrieve the minimum length barcode device scans for
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetMinimumLen")]
            internal extern static HCStatus BC_GetMinimumLen(IntPtr readerHandle, out int MinimumLen);
            
            // Implement BC_GetScanTypes to retrieve the scan types barcode device scans for
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "BC_GetScanTypes")]
            internal extern static HCStatus BC_GetScanTypes(IntPtr readerHandle, BarcodeType[] typeList, ref uint numberOfTypes);
        }
    }
}
