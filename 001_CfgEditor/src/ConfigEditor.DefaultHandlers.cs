/*
 * Part of a Windows Forms configuration editor that handles default-handler applications and their
 * DLL names. Configuration lives in shared static hashtables whose keys are slash-separated paths,
 * built from XML template key bases by replacing a "..." placeholder with an index. Renaming a DLL
 * or application re-keys matching entries: the value moves to the new key in mUserCfgData (and in
 * mIndexedData in one path), and the old key goes into arrRemovedData. The tree is then rebuilt
 * from mIndexedData. Other methods add indexed section nodes, remove an application's keys, and
 * check that application names are unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;

using System.Xml.Serialization;

namespace CfgEditor
{
    #region ConfigEditor
    public partial class ConfigEditor : Form
    {
        /// <summary>
        /// Every field here is static, so all editor instances share it; methods change these
        /// tables in place and never reset them.
        /// </summary>
        internal static bool IsAbsoluteDefaultHandler = false;
        internal static TreeNode ClickedTreeNode = null;
        private static int ErrorsCount = 0;
        internal static bool IsApplicationNameModified = false; 
        private static bool cfgExist = true;

        /// <summary>
        /// mIndexedData is the key-to-value view that tree nodes are rebuilt from; mUserCfgData
        /// receives values under renamed keys; arrRemovedData collects the old keys that were
        /// renamed or removed.
        /// </summary>
        internal static Hashtable mUserCfgData = new Hashtable();
        internal static Hashtable mIndexedData = new Hashtable();
        internal static Hashtable mAppData = new Hashtable();
        internal static ArrayList arrRemovedData = new ArrayList();
        internal static bool blnLastSettingsApplied = true;
        internal static bool blnRestoreDefaultApplied = true;
        internal static bool blnLoopbackNodeRemoved = false;
        internal static bool blnLastGoodSettingForMRU = false;

        /// <summary>
        /// Computed once, when the type is first used, from the folder of the running executable.
        /// </summary>
        internal static string strCurrentExePath = System.IO.Path.GetDirectoryName(Application.ExecutablePath.Trim());
        internal static bool _bIsCFGEditorLaunched = false;
        internal static bool blnIsApplicationLaunched = true;
        internal static List<String> mRemovableKeys = new List<string>();
        internal static bool blnRestoreDefaultLastKnown = false;
        internal static bool blnModifiedDefaultValues= false;

        /// <summary>
        /// Method to display or update defaulthandler dll name based n application name
        /// </summary>
        /// <param name="objnode">dllname treenode</param>
        /// <param name="strOlddllname">Old dll name</param>
        /// <param name="strNewdllname">New dll name</param>
        /// <param name="strDllIndex">Index of the dll name node</param>
        private void DisplayChangedDllName(TreeNode objnode, string strOlddllname, string strNewdllname, string strDllIndex)
        {
            string strPartialSetKeyName = string.Empty;
            string strNodeApplPrefixkey = string.Empty;
            string strAppDLLSettingKey = string.Empty;
            string strReplacedkey = string.Empty;
            string strOldAppNameIndex = string.Empty;
            string strDLLTypeForGivenApp = string.Empty;
            int inttempindex;
            object objValueFromHt = null;
            object objValueFromUserHt = null;
            TreeNodeCollection collectionNodes = null;

            // If strDllIndex has no entry, strDLLTypeForGivenApp stays empty; every string
            // contains "", so the type test in the match below then filters nothing.
            if (XMLMgr.mindexDeviceData[strDllIndex] != null)
            {
                strDLLTypeForGivenApp = XMLMgr.mindexDeviceData[strDllIndex].ToString();
            }

            // Plugin nodes are left untouched; only other node types get their keys renamed and
            // their children rebuilt.
            if(((TreeNodeTag)objnode.Tag).Type!=NodeType.PLUGIN)
            {
                // Both template key bases hold a "..." placeholder that an application's DataIndex
                // fills: the DefaultHandlerData one locates the application's value, and the
                // configgroup one (trailing slash trimmed) locates its old app-name index.
                XmlNode AppSettingsTmpl = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
                if (AppSettingsTmpl["DefaultHandlerData"] != null && AppSettingsTmpl["DefaultHandlerData"]["keybase"] != null)
                {
                    strPartialSetKeyName = AppSettingsTmpl["DefaultHandlerData"]["keybase"].InnerText;
                }

                if (AppSettingsTmpl["configgroup"] != null && AppSettingsTmpl["configgroup"]["keybase"] != null)
                {
                    strNodeApplPrefixkey = AppSettingsTmpl["configgroup"]["keybase"].InnerText.TrimEnd('/');
                }
                // Each child of the first node with this name stands for one application; its
                // tag's DataIndex is the number placed into the key bases, so a DataIndex of 2
                // turns "a/[...]/b" into "a/[2]/b".
                TreeNode[] appNameNodes = treeView1.Nodes.Find(strApplicationParentName, true);
                if (appNameNodes != null)
                {
                    foreach (TreeNode tempnode in appNameNodes[0].Nodes)
                    {
                        inttempindex = ((TreeNodeTag)tempnode.Tag).DataIndex;
                        strReplacedkey = strPartialSetKeyName.Replace("...", inttempindex.ToString());
                        // Matches are read from this snapshot because mIndexedData is changed
                        // inside the loop, and a Hashtable throws if it is modified while being
                        // enumerated directly.
                        Hashtable htTempClone = (Hashtable)mIndexedData.Clone();
                        // The stored value plus "/" becomes the key prefix that
                        // DisplayHandlerApplicationNodes searches for this application.
                        string strApplicationPrefix = mIndexedData[strReplacedkey].ToString() + "/";

                        collectionNodes = tempnode.Nodes;
                        if (collectionNodes.Count != 0)
                        {
                            for (int ictr = 0; ictr < collectionNodes.Count; ictr++)
                            {
                                strAppDLLSettingKey = strNodeApplPrefixkey.Replace("...", inttempindex.ToString());
                                if (mIndexedData[strAppDLLSettingKey] != null)
                                    strOldAppNameIndex = mIndexedData[strAppDLLSettingKey].ToString();
                                foreach (DictionaryEntry item in htTempClone)
                                {
                                    // A key is renamed only if it contains, as plain substrings,
                                    // the app-name index, the old DLL name and the DLL type.
                                    if (item.Key.ToString().Contains(strOldAppNameIndex) && item.Key.ToString().Contains(strOlddllname) && item.Key.ToString().Contains(strDLLTypeForGivenApp))
                                    {
                                        // String.Replace swaps every occurrence of the old DLL
                                        // name in the key, not just the path segment.
                                        string strNewkey = item.Key.ToString().Replace(strOlddllname, strNewdllname);

                                        // Hashtable.Add throws ArgumentException if strNewkey is
                                        // already present in mIndexedData.
                                        if (mIndexedData[item.Key] != null)
                                        {
                                            objValueFromHt = mIndexedData[item.Key];
                                            mIndexedData.Remove(item.Key);
                                            mIndexedData.Add(strNewkey, objValueFromHt);
                                        }
                                        // A user value under the old key moves to the new key;
                                        // otherwise the new key is seeded with the indexed value
                                        // unless it already exists.
                                        if (mUserCfgData[item.Key] != null)
                                        {
                                            objValueFromUserHt = mUserCfgData[item.Key];
                                            mUserCfgData.Remove(item.Key);
                                            mUserCfgData.Add(strNewkey, objValueFromUserHt);
                                        }
                                        else
                                        {
                                            if (!mUserCfgData.ContainsKey(strNewkey))
                                                mUserCfgData.Add(strNewkey, objValueFromHt);
                                        }
                                        // Each old key is recorded once so it can be treated as
                                        // removed.
                                        if (!arrRemovedData.Contains(item.Key))
                                        {
                                            arrRemovedData.Add(item.Key);
                                        }
                                    }
                                }
                            }
                        }
                        // Child nodes are rebuilt from the keys as they stand after the renames.
                        tempnode.Nodes.Clear();
                        // Both flags are false, and a fresh clone is passed so that ConstructNode
                        // may change mIndexedData while the keys are scanned.
                        DisplayHandlerApplicationNodes((Hashtable)mIndexedData.Clone(), strApplicationPrefix, strReplacedkey, tempnode, false, false);
                    }
                }
            }
        }
        /// <summary>
        /// Update Default Handler dllname based on application Name
        /// </summary>
        /// <param name="strNewDllName"></param>
        private void updateDefaulthandlerData(string strNewDllName, string strOldDllName , string strdllindex)
        {
            // The template's inner text is a key base containing a "/[###]/[###]*" segment that is
            // replaced below.
            XmlNode defaulthndTmpl = xmlManager.GetTemplateNode("BarcodeDefaultHandler", true);
            string strNewAppsItembase = defaulthndTmpl.InnerText;

            TreeNode selectedNode = treeView1.SelectedNode;
            // If the current grid row's key tag matches DefaultHandlerConfig.regDH, the index is
            // forced to 0, whatever node is selected.
            int intSelectedNodeIndex = ((TreeNodeTag)selectedNode.Tag).DataIndex;
            if (DefaultHandlerConfig.regDH.IsMatch(dgvWrapperControl.CurrentRow.Cells[Key.Index].Tag.ToString()))
                intSelectedNodeIndex = 0;

            string strSelectedAppIndex = "";
            bool blnupdateapplied = false;

            if (intSelectedNodeIndex.Equals(0))
            {
                strSelectedAppIndex = "/";
            }
            strNewAppsItembase = strNewAppsItembase.Replace("/[###]/[###]*", strSelectedAppIndex);

            object objvalue = null;
            string strNewKey = string.Empty;
            string strOldkey = string.Empty;
            string strtempDllName = string.Empty;
            // A new name ending in ".exe" (case-insensitive) is replaced by the old name, so
            // matching keys map to themselves: they are still copied into mUserCfgData and
            // recorded in arrRemovedData.
            if (strNewDllName.EndsWith(".exe", true, System.Globalization.CultureInfo.CurrentUICulture))
            {
                strtempDllName = strOldDllName;
                strNewDllName = strOldDllName; 
            }
            else
            {
                strtempDllName = strNewDllName;
            }

            if (!strNewAppsItembase.EndsWith("/"))
                strNewAppsItembase += "/"; 
           

            #region PartialSearch
            // Old keys are found by this prefix: the adjusted base, the old DLL name, then "/".
            string strPartialOldKey = strNewAppsItembase + strOldDllName + "/";
            string strPartialNewKey = strNewAppsItembase + strtempDllName + "/";
            #endregion
            Hashtable ht = new Hashtable(); 
            // Keys come from the configuration read by ConfigManager.ReadConfig when
            // blnRestoreDefaultApplied is set, otherwise from the DefaultValue of each
            // XMLMgr.mDefaultValues entry.
            if (blnRestoreDefaultApplied)
            {
                ConfigManager.ReadConfig(ref ht);
            }
            else
            {
                foreach (DictionaryEntry item in XMLMgr.mDefaultValues)
                {
                    ht.Add(item.Key, ((ItemValue)item.Value).DefaultValue);
                }
            }
            // If strdllindex has no entry this is null, and concatenating null adds nothing, so
            // the prefix test then matches on strPartialOldKey alone.
            string strApplicationNameIndex = (string)XMLMgr.mindexDeviceData[strdllindex];
            foreach (DictionaryEntry item in ht)
            {
                strOldkey = item.Key.ToString();
                // Keys containing "*" are wildcard template entries and are skipped.
                if (strOldkey.StartsWith(strPartialOldKey + strApplicationNameIndex) && !strOldkey.Contains("*"))
                {
                    // A value the user already set wins over the value read into ht; it moves to
                    // the new key and overwrites any value there.
                    if (mUserCfgData[strOldkey] != null)
                    {
                        objvalue = mUserCfgData[strOldkey];
                        mUserCfgData.Remove(strOldkey);
                        strNewKey = strOldkey.Replace(strOldDllName, strNewDllName);
                        if (!mUserCfgData.ContainsKey(strNewKey))
                        {
                            mUserCfgData.Add(strNewKey, objvalue);
                        }
                        else
                        {
                            mUserCfgData[strNewKey] = objvalue;
                        }
                    }
                    else
                    {
                        // String.Replace throws on an empty search string, so an empty old name is
                        // handled as the "//" gap it leaves: "x//y" becomes "x/newname/y", and
                        // every "//" in the key is replaced.
                        if (strOldDllName != string.Empty)
                        {
                            strNewKey = strOldkey.Replace(strOldDllName, strNewDllName);
                        }
                        else
                        {
                            strNewKey = strOldkey.Replace("//", "/" + strNewDllName + "/");
                        }
                        if (!mUserCfgData.ContainsKey(strNewKey))
                        {
                            mUserCfgData.Add(strNewKey, ht[strOldkey]);
                        }
                        else
                        {
                            mUserCfgData[strNewKey] = ht[strOldkey];
                        }
                    }
                    // The flag records that at least one key from ht matched, which stops the
                    // fallback below.
                    blnupdateapplied = true;
                    if (!arrRemovedData.Contains(strOldkey))
                    {
                        arrRemovedData.Add(strOldkey);
                    }
                }
            }
            // Fallback when ht had no match: keys already in mUserCfgData under the old prefix are
            // renamed for any application index; the loop reads a clone because the table is
            // changed inside it.
            if (!blnupdateapplied)
            {
                Hashtable htclone = (Hashtable)mUserCfgData.Clone();
                foreach (DictionaryEntry strIndexedKey in htclone)
                {
                    string strIndividualKeyname = strIndexedKey.Key.ToString();
                    if (strIndividualKeyname.StartsWith(strPartialOldKey) && !strIndividualKeyname.Contains("*"))
                    {
                        strPartialNewKey = strIndividualKeyname.Replace(strOldDllName, strNewDllName);
                        objvalue = mUserCfgData[strIndividualKeyname];
                        mUserCfgData.Remove(strIndividualKeyname);
                        if (!mUserCfgData.ContainsKey(strPartialNewKey))
                        {
                            mUserCfgData.Add(strPartialNewKey, objvalue);
                        }
                        else
                        {
                            mUserCfgData[strPartialNewKey] = objvalue;
                        }
                        // Unlike the other paths, this adds the old key without checking whether
                        // it is already listed.
                        arrRemovedData.Add(strIndividualKeyname);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to display Default Handler Application if value is pre-defined else undefined one
        /// </summary>
        /// <param name="htIndexedData"></param>
        /// <param name="strhashkeytosearch"></param>
        /// <param name="TagNode"></param>
        /// <param name="blnUpdatehashtable"></param>
        /// <param name="blnRegNew"></param>
        private void DisplayHandlerApplicationNodes(Hashtable htIndexedData, String strhashkeytosearch, String strApplPrefixkey, TreeNode TagNode, Boolean blnUpdatehashtable, Boolean blnRegNew)
        {
            string stringkeyvalue = string.Empty;
            XmlNode tempNode = null;
            string strCurrentKey = "";
            // Keys are read from the passed table, but template names and node values are looked
            // up in mIndexedData.
            foreach (DictionaryEntry Item in htIndexedData)
            {
                strCurrentKey = Item.Key.ToString();

                // Keys under the application prefix (the text before its first '[') are excluded,
                // and only the handler list keys ("ButtonType[") give nodes: the default
                // handler's own page keys lie under the same prefix.
                if (strCurrentKey.StartsWith(strhashkeytosearch) && !strCurrentKey.StartsWith(strApplPrefixkey.Substring(0, strApplPrefixkey.IndexOf('['))) && !strCurrentKey.Contains("*") && strCurrentKey.Contains("ButtonType["))
                {
                    string strPartialKey = null, strButtonIndex = null; ;
                    // The number between "ButtonType[" and the next "]" is the button index:
                    // ".../ButtonType[3]/x" gives nValueStart 11, nValueEnd 12 and "3".
                    string strNodeKey = strCurrentKey.Substring(strCurrentKey.IndexOf("ButtonType["));
                    int nValueStart = strNodeKey.IndexOf("[") + 1;
                    int nValueEnd = strNodeKey.IndexOf("]");
                    strButtonIndex = strNodeKey.Substring(nValueStart, nValueEnd - nValueStart);
                    // The template name is stored under the key plus "/DefaultHandlerTemplate/"
                    // and the device type that DefaultHandlerConfig.GetDeviceTypes returns for the
                    // button index.
                    strPartialKey = strCurrentKey + "/DefaultHandlerTemplate/";
                    string devicetype = DefaultHandlerConfig.GetDeviceTypes(strButtonIndex, false);
                    strPartialKey += devicetype;
                    if (mIndexedData[strPartialKey] != null)
                    {
                        string val = (string)mIndexedData[strPartialKey];
                        XmlNode AppSettingsTmpl = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
                        ArrayList arrAvailableTmpl = new ArrayList();
                        // The templates listed are the UseTemplate attributes of the section
                        // elements under DefaultHandlerData.
                        foreach (XmlNode childnodes in AppSettingsTmpl.ChildNodes)
                        {
                            if (childnodes.Name == "DefaultHandlerData")
                            {
                                foreach (XmlNode DHchildnodes in childnodes.ChildNodes)
                                {
                                    if (DHchildnodes.Name == "section")
                                    {
                                        arrAvailableTmpl.Add(DHchildnodes.Attributes["UseTemplate"].Value);
                                    }
                                }
                            }
                        }
                        // A template name that is not listed is still accepted if a listed
                        // template's index in XMLMgr.mTemplateNameIndexData equals the button
                        // index; int.Parse throws if either index is not numeric.
                        if (!arrAvailableTmpl.Contains(val))
                        {
                            foreach (object anObject in arrAvailableTmpl)
                            {
                                string strCheck = (string)XMLMgr.mTemplateNameIndexData[anObject];
                                if (int.Parse(strCheck.Trim()) == int.Parse(strButtonIndex.Trim()))
                                {
                                    // The break right after Add ends the loop at once, since an
                                    // ArrayList enumerator throws once the list has been modified.
                                    arrAvailableTmpl.Add(val);
                                    break;
                                }
                            }
                        }
                        if (arrAvailableTmpl.Contains(val))
                        {
                            // A node is built only if the template exists and the key's own value
                            // is non-empty; ConstructNode receives the button index and both
                            // caller flags.
                            tempNode = xmlManager.GetTemplateNode((mIndexedData[strPartialKey].ToString()), false);
                            if (tempNode != null)
                            {
                                stringkeyvalue = mIndexedData[strCurrentKey].ToString();
                                if (stringkeyvalue != string.Empty)
                                {
                                    ConstructNode(tempNode, TagNode, stringkeyvalue, int.Parse(strButtonIndex.Trim()), blnUpdatehashtable, blnRegNew);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This method Updates the application data sync with Bardcode Symbologies
        /// </summary>
        /// <param name="strAppname"></param>
        private void UpdateApplicationData(TreeNode tempnode, string strAppname)
        {
            // The symbology and default-handler configuration objects obtained here are told about
            // each key removed below.
            _bcSymbology = BarcodeSymbologies.InitializeBarcodeSymbologies();
            DefaultHandlerConfig dhConfig = DefaultHandlerConfig.InitializeDHConfig();
            Hashtable htTempIndexedData = (Hashtable)mIndexedData.Clone();
            // Every key containing both a child node's text and the application name as substrings
            // is removed, so a child named "A" also matches keys containing "AB"; the loop reads a
            // snapshot because both tables lose entries inside it.
            if (tempnode.Nodes.Count > 0)
            {
                string strRemovableInstance;
                foreach (TreeNode TempItem in tempnode.Nodes)
                {
                    strRemovableInstance = TempItem.Text;
                    foreach (DictionaryEntry item in htTempIndexedData)
                    {
                        if (item.Key.ToString().Contains(strRemovableInstance) && item.Key.ToString().Contains(strAppname))
                        {
                            mUserCfgData.Remove(item.Key);
                            mIndexedData.Remove(item.Key);

                            if (!arrRemovedData.Contains(item.Key))
                            {
                                arrRemovedData.Add(item.Key);
                            }

                            _bcSymbology.RemoveApplicationSymbologies(item.Key.ToString(), strAppname);
                            dhConfig.UpdateApplicationData(item.Key.ToString());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// used to create the Default Handler Node
        /// </summary>
        /// <param name="sectionNode"></param>
        /// <param name="treeNode"></param>
        /// <param name="key"></param>
        private void ConstructDefaulthandlerNode(XmlNode sectionNode, TreeNode treeNode, string key)
        {
            string strReplacedkey = "";
            string sectionNodeName;
            TreeNode objTreenode;

            // Index 0 is always present, so at least one child node is added even when no key
            // matches.
            ArrayList arrIndexes = new ArrayList();
            arrIndexes.Add(0);
            Regex regex = new Regex("[0-9]+");
            // Keys are matched with their first number removed: a data key "S/[4]/V" becomes
            // "S/[]/V", then "S/V", which matches a key argument "S/[...]/V", and 4 is collected.
            strReplacedkey = key.Replace("[...]/", "");
            foreach (DictionaryEntry Item in mIndexedData)
            {
                string replaceKey = regex.Replace(Item.Key.ToString(), "", 1);
                replaceKey = replaceKey.Replace("[]/", "");
                if (replaceKey.EndsWith(strReplacedkey))
                {
                    Match matches = regex.Match(Item.Key.ToString());
                    // The index collected is always the first run of digits in the key, even if
                    // later numbers differ.
                    string val = matches.Captures[0].Value;
                    int intVal = int.Parse(val);
                    if (!arrIndexes.Contains(intVal))
                    {
                        arrIndexes.Add(intVal);
                    }
                }
            }
            // The indexes are sorted ascending, so child nodes appear in numeric order whatever
            // the hashtable order.
            arrIndexes.Sort();
            for (int intIterator = 0; intIterator < arrIndexes.Count; intIterator++)
            {
                // The section's name element gives the node text, with "[...]" replaced by the
                // index, for example "[4]".
                sectionNodeName = sectionNode["name"].InnerText.Trim().Replace("[...]", "[" + arrIndexes[intIterator] + "]");
                objTreenode = treeNode.Nodes.Add(sectionNodeName);
                objTreenode.Name = sectionNodeName;
                TreeNodeTag tag = new TreeNodeTag();
                string strparentnodename = sectionNode.ParentNode.Attributes["name"].Value.ToString();
                // Only sections whose parent is named "DefaultHandler" (case-insensitive) get the
                // DEFAULTDATA type; they also name the parent node after its text and store that
                // name in strDefaultHandlerParentName.
                if (string.Compare(strparentnodename, "DefaultHandler", true) == 0)
                {
                    tag.Type = NodeType.DEFAULTDATA;
                    treeNode.Name = treeNode.Text;
                    strDefaultHandlerParentName = treeNode.Name;
                }
                // DataIndex keeps the number so that later code can put it in place of a key
                // base's "..." placeholder.
                tag.DataIndex = int.Parse(arrIndexes[intIterator].ToString());
                objTreenode.Tag = tag;
            }
        }
        /// <summary>
        /// avoids duplication of App names
        /// </summary>
        /// <param name="strAppNameToMatch"></param>
        /// <returns></returns>
        private bool CheckApplicationUniqueness(string strAppNameToMatch)
        {
            TreeNode[] appNameNodes = treeView1.Nodes.Find(strApplicationParentName, true);
            XmlNode AppSettingsTmpl = xmlManager.GetTemplateNode("DefaultHandleApplication", true);
            string strKeyBase = AppSettingsTmpl.InnerText;
            TreeNode selectedNode = treeView1.SelectedNode;
            int intSelectedNodeIndex = ((TreeNodeTag)selectedNode.Tag).DataIndex;

            string strConstructedAppSettingKey = "";
            string strAppNameForKey = "";
            TreeNode appNameNode = appNameNodes[0];
            // Indexes are the loop positions, count-1 down to 0, not the children's DataIndex
            // values; with three children the keys for 2, 1 and 0 are checked.
            for (int iterator = appNameNode.Nodes.Count - 1; iterator >= 0; iterator--)
            {
                strConstructedAppSettingKey = strKeyBase.Replace("...", iterator.ToString()).TrimEnd("/".ToCharArray());
                if (mIndexedData.ContainsKey(strConstructedAppSettingKey))
                {
                    strAppNameForKey = mIndexedData[strConstructedAppSettingKey].ToString();

                    // The selected node's own index is skipped, so keeping an application's
                    // current name passes; names are compared trimmed and case-insensitively, and
                    // the first clash returns false.
                    if (iterator != intSelectedNodeIndex && string.Compare(strAppNameForKey.Trim(), strAppNameToMatch.Trim(), true) == 0)                    
                        return false;                    
                }
            }
            // True also when none of the constructed keys exist in mIndexedData.
            return true;
        }
    }
    #endregion
}
