using System;
using System.Collections;

namespace CfgEditor
{
    /// <summary>
    /// Barcode symbologies of the barcode plugin and the default handlers (singleton).
    /// Compile-level skeleton; the real logic replaces it.
    /// </summary>
    public class BarcodeSymbologies
    {
        private static BarcodeSymbologies mInstance = null;

        /// <summary>True if symbologies are kept in sync with the default handlers</summary>
        internal static bool IsSynchronized = false;
        /// <summary>Chooses the message shown when a symbology is enabled</summary>
        internal static bool IsAutomaticSync = false;

        /// <summary>True if the Intermec barcode plugin is present</summary>
        internal bool IsIntermecPlugin = false;

        /// <summary>Default handler key to symbology value entries (BCDHSymbologyList)</summary>
        internal ArrayList DefaultHandlerSymbologies = new ArrayList();

        /// <summary>
        /// Returns the single instance
        /// </summary>
        public static BarcodeSymbologies InitializeBarcodeSymbologies()
        {
            if (mInstance == null)
            {
                mInstance = new BarcodeSymbologies();
            }
            return mInstance;
        }

        /// <summary>
        /// Reads the barcode plugin's symbologies
        /// </summary>
        public void GetListOfBCPluginSymbologies()
        {
        }

        /// <summary>
        /// True if default handler symbology values must change
        /// </summary>
        public bool DoesDefaultHandlerSymbologiesNeedsModification(ref string msg)
        {
            return false;
        }

        /// <summary>
        /// Resets the symbology state from a key to value table
        /// </summary>
        public void RestoreToDefaultValues(Hashtable keyToValue)
        {
        }

        /// <summary>
        /// Drops the symbology entries of a removed application key
        /// </summary>
        public void RemoveApplicationSymbologies(string key, string appName)
        {
        }

        /// <summary>
        /// True if a scan type's parent symbology exists and is enabled
        /// </summary>
        public bool IsParentExistsAndEnabled(string symbologyValue)
        {
            return true;
        }

        /// <summary>
        /// Marks a symbology key enabled (1) or disabled (0)
        /// </summary>
        public void EnableBarcodeType(string key, int state)
        {
        }

        /// <summary>
        /// True if some default handler uses the symbology
        /// </summary>
        public bool IsSymbologyExistsInDefaultHandler(string key, ref Hashtable dhKeyToValue, ref bool askFirst, out string dhName)
        {
            dhName = string.Empty;
            return false;
        }

        /// <summary>
        /// New comma list value with the disabled symbology removed
        /// </summary>
        public string GetNewKeyValue(string[] values, string dhName)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A default handler key and its comma list of symbology values
    /// </summary>
    public class BCDHSymbologyList
    {
        private string mDefaultHandlerName = string.Empty;
        private string mDefaultHandlerValue = string.Empty;

        /// <summary>Default handler key</summary>
        public string DefaultHandlerName
        {
            get { return mDefaultHandlerName; }
            set { mDefaultHandlerName = value; }
        }

        /// <summary>Comma list of symbology values</summary>
        public string DefaultHandlerValue
        {
            get { return mDefaultHandlerValue; }
            set { mDefaultHandlerValue = value; }
        }
    }
}
