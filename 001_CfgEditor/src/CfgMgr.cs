using System;
using System.Collections;

namespace CfgEditor
{
    /// <summary>
    /// The configuration (CFG) store. Compile-level skeleton; the real logic replaces it.
    /// </summary>
    public class CfgMgr
    {
        /// <summary>
        /// In-memory copy of the current configuration (key to value)
        /// </summary>
        internal static Hashtable CfgData = new Hashtable();

        /// <summary>
        /// Path of the saved configuration file
        /// </summary>
        internal static string ConfigFile = "IntelHealthcare.cfg";

        /// <summary>
        /// Path of the temporary configuration file
        /// </summary>
        internal static string TempConfigFile = "TempIntelHealthcare.cfg";

        /// <summary>
        /// True if the configuration file exists
        /// </summary>
        public bool CFGFileExists
        {
            get { return false; }
        }

        /// <summary>
        /// (Re)loads the configuration into CfgData
        /// </summary>
        public void GetCfgData()
        {
        }

        /// <summary>
        /// True if a last known good settings file exists
        /// </summary>
        public bool IsLastKnownSettingExists()
        {
            return false;
        }

        /// <summary>
        /// Prepares the configuration for an update
        /// </summary>
        public void OpenConfigFile()
        {
        }

        /// <summary>
        /// Writes the user data and removes the removed keys
        /// </summary>
        public void UpdateConfig(Hashtable userData, ArrayList removedKeys)
        {
        }

        /// <summary>
        /// Finishes the update
        /// </summary>
        public void CloseConfigFile(bool flag)
        {
        }

        /// <summary>
        /// Fills the table with every key and value of the named configuration file
        /// </summary>
        public static void ReadConfig(ref Hashtable data, string file)
        {
        }

        /// <summary>
        /// Fills the table with the saved configuration
        /// </summary>
        public void ReadConfig(ref Hashtable data)
        {
        }

        /// <summary>
        /// Adds every configuration entry whose key starts with partialKey
        /// </summary>
        public void ReadPartialkey(ref Hashtable data, string partialKey, string removeIndexKey)
        {
        }
    }
}
