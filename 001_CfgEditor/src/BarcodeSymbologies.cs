using System;
using System.Collections;

namespace CfgEditor
{
    /// <summary>
    /// Keeps the symbology states of the Intermec barcode plugin and the scan types of the
    /// default handlers, so a handler never scans for a symbology the plugin has disabled.
    /// </summary>
    internal class BarcodeSymbologies
    {
        internal const string IntermecPluginDll = "PIBarcodeIntrmc.dll";
        internal const string SymbologyKey = "/Symbology/";
        internal const string ScanTypesKey = "BC-ScanTypes";
        internal const string SynchronizeKey = "/SynchronizeSymbologies";
        internal const string AutomaticSyncKey = "/AutomaticSymbologySync";
        private static BarcodeSymbologies _symbologiesInstance;

        /// <summary>
        /// Whether the handlers' scan types follow the plugin's symbologies (plugin key
        /// SynchronizeSymbologies, "1" when absent).
        /// </summary>
        internal static bool IsSynchronized = true;
        /// <summary>
        /// Whether a disabled symbology is removed from the handlers without asking (plugin key
        /// AutomaticSymbologySync, "0" when absent).
        /// </summary>
        internal static bool IsAutomaticSync = false;

        private bool _isIntermecPlugin;
        private string _pluginKeyBase;
        private Hashtable _symbologies;
        private ArrayList _defaultHandlerSymbologies;

        private BarcodeSymbologies()
        {
            this._symbologies = new Hashtable();
            this._defaultHandlerSymbologies = new ArrayList();
        }

        /// <summary>
        /// Single shared instance, so the symbology states persist across calls.
        /// </summary>
        internal static BarcodeSymbologies InitializeBarcodeSymbologies()
        {
            if (_symbologiesInstance == null)
            {
                _symbologiesInstance = new BarcodeSymbologies();
            }
            return _symbologiesInstance;
        }

        /// <summary>
        /// True when the CFG names the Intermec barcode plugin's DLL.
        /// </summary>
        internal bool IsIntermecPlugin
        {
            get
            {
                return this._isIntermecPlugin;
            }
        }

        /// <summary>
        /// Handler scan-type keys and their comma separated symbology values.
        /// </summary>
        internal ArrayList DefaultHandlerSymbologies
        {
            get
            {
                return this._defaultHandlerSymbologies;
            }
        }

        /// <summary>
        /// Reads the saved CFG: the plugin whose value names the Intermec DLL gives the key base
        /// under which its symbologies and sync flags sit.
        /// </summary>
        internal void GetListOfBCPluginSymbologies()
        {
            Hashtable cfgData = new Hashtable();
            CfgMgr.ReadConfig(ref cfgData, CfgMgr.ConfigFile);
            this._pluginKeyBase = null;
            foreach (DictionaryEntry de in cfgData)
            {
                string key = de.Key.ToString().Trim();
                if (de.Value.ToString().Trim().EndsWith(IntermecPluginDll, StringComparison.OrdinalIgnoreCase))
                {
                    this._pluginKeyBase = key.Substring(0, key.LastIndexOf('/') + 1);
                }
            }
            this._isIntermecPlugin = (this._pluginKeyBase != null);
            RestoreToDefaultValues(cfgData);
        }

        /// <summary>
        /// Takes the symbology states, sync flags and handler scan types from a key to value table.
        /// </summary>
        internal void RestoreToDefaultValues(Hashtable keyToValue)
        {
            this._symbologies.Clear();
            this._defaultHandlerSymbologies.Clear();
            IsSynchronized = true;
            IsAutomaticSync = false;
            foreach (DictionaryEntry de in keyToValue)
            {
                string key = de.Key.ToString().Trim();
                string value = de.Value.ToString().Trim();
                if (key.Contains(ScanTypesKey))
                {
                    BCDHSymbologyList dhValue = new BCDHSymbologyList();
                    dhValue.DefaultHandlerName = key;
                    dhValue.DefaultHandlerValue = value;
                    this._defaultHandlerSymbologies.Add(dhValue);
                }
                else if (this._pluginKeyBase != null && key.StartsWith(this._pluginKeyBase))
                {
                    if (key.Contains(SymbologyKey))
                    {
                        this._symbologies[key] = (value == "1") ? 1 : 0;
                    }
                    else if (key.EndsWith(SynchronizeKey))
                    {
                        IsSynchronized = (value == "1");
                    }
                    else if (key.EndsWith(AutomaticSyncKey))
                    {
                        IsAutomaticSync = (value == "1");
                    }
                }
            }
        }

        /// <summary>
        /// Marks a symbology key enabled (1) or disabled (0).
        /// </summary>
        internal void EnableBarcodeType(string strKeyBase, int iState)
        {
            this._symbologies[strKeyBase.Trim()] = iState;
        }

        /// <summary>
        /// State of the symbology whose name (the key part after "/Symbology/") is the given
        /// scan-type value: 1 or 0, or -1 when the plugin has no such symbology.
        /// </summary>
        private int GetSymbologyState(string strSymbologyName)
        {
            foreach (DictionaryEntry de in this._symbologies)
            {
                if (string.Compare(GetSymbologyName(de.Key.ToString()), strSymbologyName.Trim(), true) == 0)
                {
                    return (int)de.Value;
                }
            }
            return -1;
        }

        private static string GetSymbologyName(string strKeyBase)
        {
            return strKeyBase.Substring(strKeyBase.LastIndexOf(SymbologyKey) + SymbologyKey.Length).Trim();
        }

        /// <summary>
        /// True when the scan-type value's symbology exists and is enabled.
        /// </summary>
        internal bool IsParentExistsAndEnabled(string strSymbologyValue)
        {
            return GetSymbologyState(strSymbologyValue) == 1;
        }

        /// <summary>
        /// Collects the handler keys whose scan types name the symbology of the given key. The
        /// user is asked first unless the sync is automatic; the name gives the scan-type value
        /// to drop.
        /// </summary>
        internal bool IsSymbologyExistsInDefaultHandler(string strKeyBase, ref Hashtable htDefaultHandlers, ref bool bCheckDHStateFirst, out string strSymbologyName)
        {
            strSymbologyName = GetSymbologyName(strKeyBase.Trim());
            bCheckDHStateFirst = !IsAutomaticSync;
            foreach (BCDHSymbologyList dhValue in this._defaultHandlerSymbologies)
            {
                foreach (string value in dhValue.DefaultHandlerValue.Split(','))
                {
                    if (string.Compare(value.Trim(), strSymbologyName, true) == 0)
                    {
                        htDefaultHandlers[dhValue.DefaultHandlerName] = dhValue.DefaultHandlerValue;
                    }
                }
            }
            return htDefaultHandlers.Count > 0;
        }

        /// <summary>
        /// The scan-type list without the named symbology; "0" (all enabled ones) when nothing is left.
        /// </summary>
        internal string GetNewKeyValue(string[] values, string strSymbologyName)
        {
            string strNewValue = "";
            foreach (string value in values)
            {
                if (value.Trim().Length > 0 && string.Compare(value.Trim(), strSymbologyName, true) != 0)
                {
                    strNewValue += (strNewValue.Length > 0 ? "," : "") + value.Trim();
                }
            }
            return (strNewValue.Length > 0) ? strNewValue : "0";
        }

        /// <summary>
        /// Drops every scan type that names a disabled symbology from the handler values; the
        /// dropped names are appended to the message, each followed by a comma.
        /// </summary>
        internal bool DoesDefaultHandlerSymbologiesNeedsModification(ref string strMessage)
        {
            bool bModified = false;
            foreach (BCDHSymbologyList dhValue in this._defaultHandlerSymbologies)
            {
                foreach (string value in dhValue.DefaultHandlerValue.Split(','))
                {
                    if (GetSymbologyState(value) == 0)
                    {
                        dhValue.DefaultHandlerValue = GetNewKeyValue(dhValue.DefaultHandlerValue.Split(','), value.Trim());
                        if (!("," + strMessage).Contains("," + value.Trim() + ","))
                        {
                            strMessage += value.Trim() + ",";
                        }
                        bModified = true;
                    }
                }
            }
            return bModified;
        }

        /// <summary>
        /// Drops the scan-type entry of a key removed with an application.
        /// </summary>
        internal void RemoveApplicationSymbologies(string strKeyBase, string strAppName)
        {
            for (int index = this._defaultHandlerSymbologies.Count - 1; index >= 0; index--)
            {
                BCDHSymbologyList dhValue = (BCDHSymbologyList)this._defaultHandlerSymbologies[index];
                if (dhValue.DefaultHandlerName == strKeyBase.Trim() && strKeyBase.Contains(strAppName))
                {
                    this._defaultHandlerSymbologies.RemoveAt(index);
                }
            }
        }
    }

    /// <summary>
    /// One handler scan-type key and its comma separated symbology values.
    /// </summary>
    internal class BCDHSymbologyList
    {
        private string _defaultHandlerName = "";
        private string _defaultHandlerValue = "";

        public string DefaultHandlerName
        {
            get
            {
                return this._defaultHandlerName;
            }
            set
            {
                this._defaultHandlerName = value;
            }
        }
        public string DefaultHandlerValue
        {
            get
            {
                return this._defaultHandlerValue;
            }
            set
            {
                this._defaultHandlerValue = value;
            }
        }
    }
}
