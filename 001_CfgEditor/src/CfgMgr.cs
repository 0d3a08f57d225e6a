using System;
using System.Collections;
using System.IO;
using System.Text;

namespace CfgEditor
{
    /// <summary>
    /// The configuration (CFG) store: a plain text file of "key=value" lines in the exe folder.
    /// CfgData holds the configuration in memory; a save writes CfgData with the changes to the
    /// temporary file, keeps the saved file as the last known good one and then replaces it.
    /// </summary>
    public class CfgMgr
    {
        #region constants
        private const string CFGFILENAME = "IntelHealthcare.cfg";
        private const string TEMPCFGFILENAME = "TempIntelHealthcare.cfg";
        // Inside the "IntelHealthcare_*.cfg" pattern, so a merge of new definitions deletes it.
        private const string LASTKNOWNGOODFILENAME = "IntelHealthcare_LastKnownGood.cfg";
        private const char SEPARATOR = '=';
        #endregion

        /// <summary>
        /// In-memory copy of the current configuration (key to value)
        /// </summary>
        internal static Hashtable CfgData = new Hashtable();

        /// <summary>
        /// Path of the saved configuration file
        /// </summary>
        internal static string ConfigFile
        {
            get { return Path.Combine(ConfigEditor.strCurrentExePath, CFGFILENAME); }
        }

        /// <summary>
        /// Path of the temporary configuration file a save is written to first
        /// </summary>
        internal static string TempConfigFile
        {
            get { return Path.Combine(ConfigEditor.strCurrentExePath, TEMPCFGFILENAME); }
        }

        /// <summary>
        /// Path of the last known good configuration file
        /// </summary>
        internal static string LastKnownGoodFile
        {
            get { return Path.Combine(ConfigEditor.strCurrentExePath, LASTKNOWNGOODFILENAME); }
        }

        /// <summary>
        /// True if the configuration file exists
        /// </summary>
        public bool CFGFileExists
        {
            get { return File.Exists(ConfigFile); }
        }

        /// <summary>
        /// (Re)loads the configuration into CfgData; while the last known good settings are being
        /// restored, those are loaded instead
        /// </summary>
        public void GetCfgData()
        {
            CfgData.Clear();
            ReadConfig(ref CfgData, ConfigEditor.blnLastSettingClicked ? LastKnownGoodFile : ConfigFile);
            // The camera portrait mode keys are collected as they are read; while the editor
            // starts, keys that disagree are flagged.
            CameraPortraitMode portraitMode = CameraPortraitMode.GetPortraitInstance();
            foreach (DictionaryEntry entry in CfgData)
            {
                if (portraitMode.CheckForPortraitModeKey(entry.Key.ToString()))
                {
                    portraitMode.AddNewKeyBase(entry.Key.ToString(), entry.Value.ToString());
                }
            }
        }

        /// <summary>
        /// True if a last known good settings file exists
        /// </summary>
        public bool IsLastKnownSettingExists()
        {
            return File.Exists(LastKnownGoodFile);
        }

        /// <summary>
        /// Prepares an update: the configuration is loaded if it is not in memory yet
        /// </summary>
        public void OpenConfigFile()
        {
            if (CfgData.Count == 0)
            {
                GetCfgData();
            }
        }

        /// <summary>
        /// Removes every key of removedKeys, then sets every key of userData to its value (a key
        /// renumbered into a removed one's place is written)
        /// </summary>
        /// <param name="userData">Key to new value</param>
        /// <param name="removedKeys">Keys to delete</param>
        public void UpdateConfig(Hashtable userData, ArrayList removedKeys)
        {
            foreach (object key in removedKeys)
            {
                CfgData.Remove(key.ToString().Trim());
            }
            foreach (DictionaryEntry entry in userData)
            {
                CfgData[entry.Key.ToString().Trim()] = (entry.Value == null) ? string.Empty : entry.Value.ToString();
            }
        }

        /// <summary>
        /// Writes the configuration: first to the temporary file, then the saved file becomes the
        /// last known good one and the temporary file replaces it
        /// </summary>
        /// <param name="flag">Not used; every caller passes false</param>
        public void CloseConfigFile(bool flag)
        {
            ArrayList keys = new ArrayList(CfgData.Keys);
            keys.Sort(StringComparer.Ordinal);
            using (StreamWriter writer = new StreamWriter(TempConfigFile, false, new UTF8Encoding(false)))
            {
                foreach (string key in keys)
                {
                    writer.WriteLine(key + SEPARATOR + CfgData[key]);
                }
            }
            if (File.Exists(ConfigFile))
            {
                File.Copy(ConfigFile, LastKnownGoodFile, true);
            }
            File.Copy(TempConfigFile, ConfigFile, true);
            File.Delete(TempConfigFile);
        }

        /// <summary>
        /// Fills the table with every key and value of the named configuration file. Lines
        /// without "=" are skipped; a missing file adds nothing.
        /// </summary>
        /// <param name="data">Table to fill</param>
        /// <param name="file">Configuration file</param>
        public static void ReadConfig(ref Hashtable data, string file)
        {
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                int index = line.IndexOf(SEPARATOR);
                if (index > 0)
                {
                    data[line.Substring(0, index).Trim()] = line.Substring(index + 1);
                }
            }
        }

        /// <summary>
        /// Fills the table with the configuration in memory (loaded first if needed), so values
        /// restored from the defaults or the last known good file are read as well
        /// </summary>
        /// <param name="data">Table to fill</param>
        public void ReadConfig(ref Hashtable data)
        {
            OpenConfigFile();
            foreach (DictionaryEntry entry in CfgData)
            {
                data[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Adds every configuration entry of an indexed family that the table does not hold yet:
        /// keys starting with partialKey followed by "[" (e.g. "A/B[2]/C" for "A/B") and, when
        /// removeIndexKey is not empty, keys starting with it (the unindexed first entry "A/B/C")
        /// </summary>
        /// <param name="data">Table to fill</param>
        /// <param name="partialKey">Key base without its index, e.g. "A/B"</param>
        /// <param name="removeIndexKey">Key base of the unindexed entry, e.g. "A/B/", or ""</param>
        public void ReadPartialkey(ref Hashtable data, string partialKey, string removeIndexKey)
        {
            Hashtable cfgData = new Hashtable();
            ReadConfig(ref cfgData);
            foreach (DictionaryEntry entry in cfgData)
            {
                string key = entry.Key.ToString();
                if (key.StartsWith(partialKey + "[") ||
                    (removeIndexKey.Length > 0 && key.StartsWith(removeIndexKey)))
                {
                    if (!data.ContainsKey(key))
                    {
                        data.Add(key, entry.Value);
                    }
                }
            }
        }
    }
}
