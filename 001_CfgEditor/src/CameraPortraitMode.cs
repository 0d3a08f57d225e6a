/*
 * Keeps one shared value for every configuration key whose name contains a portrait mode marker
 * and copies that value into both of ConfigEditor's key tables, mIndexedData and mUserCfgData. A
 * single lazily created instance collects matching key names and the value through AddNewKeyBase,
 * which also sets ConfigEditor's mismatch flag when a later key disagrees while the launched flag
 * is set. UpdateCameraPortraitModeKeyBase gathers matching keys from the user data and then
 * overwrites them in both tables. UpdateCameraPortraitModeKeyValue spreads an edited value to all
 * collected keys, and UpdatePortraitModeKeyValueToTheCFGFile tells the user the value, syncs the
 * tables and writes the user data through CfgMgr.
 */
using System;
using System.Windows.Forms; 
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace CfgEditor
{
	/// <summary>
	/// Keeps the camera portrait mode keys of the configuration in one common value.
	/// </summary>
    internal class CameraPortraitMode
    {
        internal const string CAEnablePortraitMode = "CA-EnablePortraitMode";
        internal const string EnablePortraitMode = "EnablePortraitMode";
        /// <summary>
        /// Created on the first call to GetPortraitInstance and reused afterwards, so collected
        /// keys and the value persist across calls.
        /// </summary>
        private static CameraPortraitMode _portraitInstance;
        private List<String> _keyBase;
        /// <summary>
        /// Null until the first key is added; later checks treat null as "no value seen yet".
        /// </summary>
        private string _keyValue;

        private CameraPortraitMode()
        {
            this._keyBase = new List<string>();
        }
        internal static CameraPortraitMode GetPortraitInstance()
        {
            if (_portraitInstance == null)
            {
                _portraitInstance = new CameraPortraitMode();
            }
            return _portraitInstance;
        }

        public List<string> KeyBase
        {
            get
            {
                return this._keyBase;
            }
            set
            {
                this._keyBase = value;
            }
        }
        public string KeyValue
        {
            get
            {
                return this._keyValue;
            }
            set
            {
                this._keyValue = value;
            }
        }
        
        /// <summary>
        /// check for portrait mode key
        /// </summary>
        internal bool CheckForPortraitModeKey(string strKeyName)
        {
            bool blnFound = false;
            // Case-sensitive substring test, so a prefixed name such as
            // "Cam.CA-EnablePortraitMode" also matches; the second test alone already matches both
            // markers.
            if (strKeyName.Contains(CAEnablePortraitMode) || strKeyName.Contains(EnablePortraitMode))
            {
                blnFound = true;    
            }
            return blnFound;
        }

        /// <summary>
        /// add key base to the Key base List
        /// </summary>
        internal void AddNewKeyBase(string strKeyBase,string strValue)
        {
            // Values are compared after trimming, so "1" and " 1" agree; the first mismatch clears
            // the launched flag, so later mismatches do not set the mismatch flag again.
            if (this._keyValue != null)
            {
                if (this._keyValue.Trim() != strValue.Trim() && ConfigEditor._bIsCFGEditorLaunched)
                {
                    ConfigEditor._bIsCFGEditorLaunched = false;
                    ConfigEditor._bIsPortraitModeMismatchFound = true;
                }
            }
            // The first value is stored untrimmed; later values may replace it below.
            if (this._keyValue == null)
            {
                this._keyValue = strValue;
            }
            if (!this._keyBase.Contains(strKeyBase))
            {
                
                this._keyBase.Add(strKeyBase);
            }
            // CA- keys never replace a stored value, while any other matching key does: adding
            // "CA-EnablePortraitMode"="0" and then "EnablePortraitMode"="1" leaves "1".
            if (!strKeyBase.Contains(CAEnablePortraitMode))
            {
                this._keyValue = strValue.Trim();
            }
        }

        /// <summary>
        /// Remove key within the KeyBase List
        /// </summary>
        internal void RemoveKeyBase(string strKeyBase)
        {
            // Only names that pass the portrait key test are removed from the list.
            if (CheckForPortraitModeKey(strKeyBase.Trim()))
            {
                this._keyBase.Remove(strKeyBase.ToString());
            }
        }

        /// <summary>
        /// Updates the key base which contains the portrait mode key name in the array list
        /// </summary>
        internal void UpdateCameraPortraitModeKeyBase() 
        {
            // First pass: collect matching keys and their value from the user data.
            foreach (DictionaryEntry pair in ConfigEditor.mUserCfgData)
            {
                if (CheckForPortraitModeKey(pair.Key.ToString()))
                {
                    this.AddNewKeyBase(pair.Key.ToString(), pair.Value.ToString());
                }
            }
            // Second pass overwrites only entries already present in each table; missing keys are
            // not added here.
            foreach (string keyBase in this._keyBase)
            {
                if (ConfigEditor.mIndexedData.ContainsKey(keyBase))
                {
                    ConfigEditor.mIndexedData[keyBase] = this._keyValue;

                }
                if (ConfigEditor.mUserCfgData.ContainsKey(keyBase)) 
                {
                    ConfigEditor.mUserCfgData[keyBase] = this._keyValue;
                }
            }
        }

        /// <summary>
        /// Update the key base and it's key value to the portrait mode keys
        /// </summary>
        internal void UpdateCameraPortraitModeKeyValue(string strKeyBase, string strCellValue)
        {
            // Keys that were never collected are ignored; the stored value is untrimmed, and
            // missing entries are added to both tables.
            if (this._keyBase.Contains(strKeyBase))
            {
                this._keyValue = strCellValue;
                foreach (string keyBase in this._keyBase)
                {
                    if (ConfigEditor.mIndexedData.ContainsKey(keyBase))
                    {
                        ConfigEditor.mIndexedData[keyBase] = strCellValue;
                    }
                    else
                    {
                        ConfigEditor.mIndexedData.Add(keyBase, strCellValue);
                    }
                    if (ConfigEditor.mUserCfgData.ContainsKey(keyBase))
                    {
                        ConfigEditor.mUserCfgData[keyBase] = strCellValue;
                    }
                    else 
                    {
                        ConfigEditor.mUserCfgData.Add(keyBase, strCellValue);
                    }
                }
            }
        }

        /// <summary>
        /// update the camera portrait key value to the cfg file
        /// </summary>
        internal void UpdatePortraitModeKeyValueToTheCFGFile()
        {
            // The message shows the true text only when the trimmed value is "1"; any other value
            // shows false.
            MessageBox.Show(Resources.IDS_CAPORTRAITMISMATCH + " " + 
                (this._keyValue.Trim() == "1" ? Resources.IDS_TRUE : Resources.IDS_FALSE),
                Resources.IDS_MSGBOXTITLE, 
                MessageBoxButtons.OK, 
                MessageBoxIcon.Asterisk);
            foreach (string keyBase in this._keyBase)
            {
                if (ConfigEditor.mUserCfgData.ContainsKey(keyBase))
                {
                    // While restore-default or last-setting is active, existing user entries keep
                    // their values, but the indexed table is still overwritten below.
                    if (!ConfigEditor.blnRestoreDefaultClicked && !ConfigEditor.blnLastSettingClicked)
                    {
                        ConfigEditor.mUserCfgData[keyBase] = this._keyValue;
                    }
                }
                else
                {
                    ConfigEditor.mUserCfgData.Add(keyBase, this._keyValue);
                }
                if (ConfigEditor.mIndexedData.ContainsKey(keyBase))
                {
                    ConfigEditor.mIndexedData[keyBase] = this._keyValue;
                }
                else
                {
                    ConfigEditor.mIndexedData.Add(keyBase, this._keyValue);
                }
            }

            // The file is opened before the try, then the user data and removed entries are
            // written and the file is closed.
            CfgMgr oConfigManager = new CfgMgr();
            oConfigManager.OpenConfigFile();
            try
            {
                oConfigManager.UpdateConfig(ConfigEditor.mUserCfgData, ConfigEditor.arrRemovedData);
                oConfigManager.CloseConfigFile(false);
            }
            catch (IOException)
            {
                // On an IOException during the write or close, the user is told and any temporary
                // config file is deleted.
                MessageBox.Show(Resources.IDS_COPYCONFIG);

                if (System.IO.File.Exists(CfgMgr.TempConfigFile))
                {
                    System.IO.File.Delete(CfgMgr.TempConfigFile);
                }

            }
        }
    }
}
