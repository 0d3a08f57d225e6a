using System;
using Intel.Healthcare.Device;

namespace Intel.Healthcare
{
	/// <summary>
	/// The Barcode class represents a fully decoded piece of data from a barcode scanner. The three basic components 
	/// that represent the data returned from scan are 
	/// <list type="bullet">
	/// <item>the 4-byte barcode AIM (Association of Information Manufacturers) type identifier (i.e. AIMSI)</item>
	/// <item>the scanned data</item>
	/// <item>zero or more 2-byte AIM modifiers that further identify the data</item>
	/// </list>
	/// </summary>
	public class Barcode
	{
		internal BarcodeReader mReader;
		internal BarcodeType mCodeType;
		internal IntPtr mBcHandle = IntPtr.Zero;
		/// <summary>
		/// These start as empty strings, so Equals can call Equals on them without a null check as
		/// long as nothing assigns null.
		/// </summary>
		internal String mBarcodeSI = "";
		internal String mCode = "";
		internal String mCodeModifier = "";

		internal Barcode()
		{
		}

        /// <summary>
        /// Returns a hash code of the barcode object
        /// </summary>
        /// <returns>the generated hash code</returns>
        public override int GetHashCode()
        {
            // The hash uses only the native handle. Objects equal under Equals share that handle,
            // so they hash alike.
            return (mBcHandle.GetHashCode());
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the Barcode
        /// object
        /// </summary>
        /// <param name="obj">the object to compare</param>
        /// <returns>true if objects are equal, false otherwise</returns>
        public override bool Equals(Object obj)
        {
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // Barcode.
            if ((null == obj) || (this.GetType() != obj.GetType()))
            {
                return false;
            }

            Barcode objAsBarcode = (Barcode)obj;

            // Type is not part of the comparison; reader, handle and the three strings must all
            // match.
            return ((this.mReader == objAsBarcode.mReader) 
			&& (this.mBcHandle == objAsBarcode.mBcHandle)
			&& (this.mBarcodeSI.Equals(objAsBarcode.mBarcodeSI))
			&& (this.mCode.Equals(objAsBarcode.mCode))
			&& (this.mCodeModifier.Equals(objAsBarcode.mCodeModifier)));
        }
		
		/// <summary>
		/// The data from the scanned barcode
		/// </summary>
		public String Value
		{
			get
			{
				return (this.mCode);
			}
		}

		/// <summary>
		/// AIMSI (Association for Automatic Identification and Mobility Symbology Identifiers) are 4-byte barcode 
		/// type identifies as defined by AIM.
		/// See: http://www.aimglobal.org/
		/// </summary>
		public String AIMSI
		{
			get
			{
				return (this.mBarcodeSI);
			}
		}

		/// <summary>
		/// This enumeration describes the type of the barcode decoded by the scanner.
		/// </summary>
		public BarcodeType Type
		{
			get
			{
				return (this.mCodeType);
			}
		}

		/// <summary>
		/// Last Advanced Identification Modifier returned by the barcode scanner while reading barcode
		/// AIM (Association of Information Manufacturers) Modifier, which can be used to further identify the 
		/// decoded data. See the <see cref="BarcodeReader.GetSupportedModifiers">GetSupportedModifiers</see> 
		/// method for how to get the supported modifiers for each barcode type.
		/// </summary>
		public String Modifier
		{
			get
			{
				return (this.mCodeModifier);
			}
		}
    }
}
