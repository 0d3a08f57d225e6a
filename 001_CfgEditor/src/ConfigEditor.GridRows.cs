/*
 * Builds the rows of the configuration grid from XML item definitions and the current settings.
 * DisplayItemData turns an item node into a full key path by splicing the selected tree node's
 * data index and the device index into the group's keybase. It skips advanced, removed and hidden
 * entries and passes the key to PopulateGridRow. PopulateGridRow picks the value to show and
 * builds a text, combo or checked-list cell through CreateValuesControl or one of the
 * CreateComboControl overloads. Checkvisibility then locks or unlocks grouped rows based on a
 * controlling row's value, and DisplayUserUpdatedValue lays pending edits from mUserCfgData over
 * the cells. NodeAfterSelect drives this when a tree node is chosen; mRemovableKeys, mIndexedData,
 * mUserCfgData and the current tree selection are shared across these steps.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace CfgEditor
{
    public partial class ConfigEditor : Form
    {
        /// <summary>
        /// Adds at most one grid row for an item node, plus any rows added by a ShowTemplate while
        /// its value cell is built. The keybase comes from the grandparent when the item sits
        /// inside an ItemGroup, and from the parent otherwise. A missing keybase element at that
        /// level makes the InnerText access throw NullReferenceException.
        /// </summary>
        private void DisplayItemData(XmlNode ItemNode)
        {
            bool blnAdvanced = false;
            XmlAttributeCollection attribCollection = ItemNode.Attributes;
            string strKeyBase = "";
            if (ItemNode.ParentNode.Name == "ItemGroup")
            {
                strKeyBase = ItemNode.ParentNode.ParentNode["keybase"].InnerText;
            }
            else
            {
                strKeyBase = ItemNode.ParentNode["keybase"].InnerText;
            }

            string strKey = "";
            // Remove state is kept as the TRUE/FALSE text constants, not a bool. It turns to TRUE
            // only when the remove attribute, trimmed, equals TRUE ignoring case.
            string strRemove = FALSE;
            if (attribCollection != null && attribCollection["key"] != null)
            {
                strKey = attribCollection["key"].Value;

                if (attribCollection["advanced"] != null)
                {
                    if (string.Compare(attribCollection["advanced"].Value.Trim(), TRUE, true) == 0)
                        blnAdvanced = true;
                }

                if (attribCollection["remove"] != null)
                {
                    if (string.Compare(attribCollection["remove"].Value.Trim(), TRUE, true) == 0)
                    {
                        strRemove = TRUE;

                        // The keybase is recorded as read from XML, before any index is spliced
                        // in. The Contains check keeps each keybase in the list once, however many
                        // items in the group carry remove.
                        if (!mRemovableKeys.Contains(strKeyBase))
                        {
                            mRemovableKeys.Add(strKeyBase);
                        }
                    }
                }
            }

            // Advanced items appear only in advanced mode. Items marked remove get no row at all,
            // although their keybase was already recorded above.
            if (blnAdvanced == false || advancedMode == true)
            {
                if (string.Compare(strRemove, TRUE, true) != 0)
                {
                    {
                        // Needs a selected tree node whose Tag is a TreeNodeTag; the cast throws
                        // if nothing is selected or the tag is of another type.
                        TreeNodeTag clickedTag = (TreeNodeTag)treeView1.SelectedNode.Tag;
                        string[] suppKeyBase = new string[] { "[...]" };
                        // RemoveEmptyEntries drops empty pieces. So "A[...]B[...]" gives just "A"
                        // and "B", and the trailing marker vanishes instead of being filled.
                        string[] keyBaseFullpath = strKeyBase.Split(suppKeyBase, StringSplitOptions.RemoveEmptyEntries);
                        string strKeyBaseTranscript = "";
                        // A new keyBase is declared on every pass, so each case starts from empty.
                        // With "A[...]B[...]C", DataIndex 3 and mDeviceIndex 2, the result is "A"
                        // + "[3]B" + "[2]C" = "A[3]B[2]C". Segments past the third add nothing.
                        for (int index = 0; index < keyBaseFullpath.Length; index++)
                        {
                            string keyBase = "";
                            switch (index)
                            {
                                case 0:
                                    keyBase = keyBaseFullpath[index];
                                    break;

                                case 1:
                                    // && binds tighter than ||, so the index is left out when the
                                    // node is DEFAULTDATA with DataIndex 0, or whenever
                                    // IsAbsoluteDefaultHandler is set. For example "A[...]B" with
                                    // DEFAULTDATA index 0 gives "AB", not "A[0]B".
                                    if (clickedTag.DataIndex == 0 && clickedTag.Type == NodeType.DEFAULTDATA || IsAbsoluteDefaultHandler == true)
                                    {
                                        keyBase = keyBaseFullpath[index];
                                    }
                                    else
                                    {
                                        keyBase = keyBase + '[' + clickedTag.DataIndex + ']' + keyBaseFullpath[index];
                                    }
                                    break;

                                case 2:
                                    // The third segment always gets mDeviceIndex, whatever the
                                    // node type; for example "[2]C" when mDeviceIndex is 2.
                                    keyBase = keyBase + '[' + mDeviceIndex + ']' + keyBaseFullpath[index];
                                    break;
                            }
                            strKeyBaseTranscript += keyBase;
                        }
                        strKeyBase = strKeyBaseTranscript;
                    }

                    // An item with no key attribute stands for the keybase itself, so a trailing
                    // slash is trimmed: "/X/Y/" becomes "/X/Y". Otherwise the key is appended
                    // directly, which expects the keybase to end with its own separator.
                    if (strKey.Equals(string.Empty))
                    {
                        strKeyBase = strKeyBase.TrimEnd("/".ToCharArray());
                    }
                    else
                    {
                        strKeyBase = strKeyBase + strKey;
                    }

                    strKeyBase = strKeyBase.Trim();
                    bool skipLaunchAppUnderAppSection = false;

                    // Plain LaunchApp keys are hidden. The second test keeps LaunchAppCmdLine
                    // keys, because "-LaunchAppCmdLine" also contains "-LaunchApp".
                    if (strKeyBase.Contains("-LaunchApp") && !strKeyBase.Contains("-LaunchAppCmdLine"))
                    {
                        skipLaunchAppUnderAppSection = true;
                    }

                    bool skipPrefixUnderAppSection = false;
                    // Prefix keys that match the application pattern are built but kept out of the
                    // grid, like LaunchApp above.
                    if (DefaultHandlerConfig.regAppPrefix.IsMatch(strKeyBase) && strKeyBase.Contains("Prefix"))
                    {
                        skipPrefixUnderAppSection = true;
                    }

                    if(!mRemovableKeys.Contains(strKeyBase))
                    {
                        // The row is built even when the checks below keep it out of the grid. So
                        // PopulateGridRow's side effects, such as AddNewEntries for a restored
                        // value, still take place.
                        DataGridViewRow dgvr = PopulateGridRow(ItemNode, strKeyBase);

                        // When the grid rejects the row with an ArgumentException, the row is left
                        // out and display goes on with the next item.
                        try
                        {
                            // In a 32-bit process (IntPtr.Size == 4), the x64 location and
                            // authorization key entries are not shown.
                            if (!skipLaunchAppUnderAppSection && !skipPrefixUnderAppSection && !((IntPtr.Size == 4) && (strKeyBase.Contains("Locationx64") || strKeyBase.Contains("AuthorizationKeyx64"))))
                            {                                
                                dgvWrapperControl.Rows.Add(dgvr);
                            }
                        }
                        catch (ArgumentException)
                        {
                        }

                        // Value here is the value column, used for its index. A checked-list cell
                        // is made read-only in the grid, so it is not edited as ordinary cell
                        // text. This also runs for rows that were not added.
                        if (dgvr.Cells[Value.Index].GetType() == typeof(DataGridViewCheckedListbox))
                        {
                            dgvr.Cells[Value.Index].ReadOnly = true;
                        }
                    }                                    
                }
            }
        }

        /// <summary>
        /// Returns a row with a name cell tagged with the full key and a value cell tagged with the
        /// item node. For default-handler keys whose template ends in DefaultActionExe, the value
        /// shown is the matching LaunchApp command-line setting instead of the indexed value.
        /// </summary>
        private DataGridViewRow PopulateGridRow(XmlNode itemNode, string KeyBase)
        {
            bool flagLaunchAppCmdLineUpdated = false;
            string launchAppCmdLineData = string.Empty;

            // Applies only to keys matching the default-handler or application default-handler
            // patterns. InterfaceVersion and DefaultHandlerTemplate sub-keys are left out, since
            // their own keys would loop back here.
            if ((DefaultHandlerConfig.regDH.IsMatch(KeyBase) || DefaultHandlerConfig.regAppDH.IsMatch(KeyBase)) &&
                 !(KeyBase.Contains("InterfaceVersion") || KeyBase.Contains("DefaultHandlerTemplate")))
            {
                // Takes the character just before the last one as the device number; a key ending
                // "[2]" gives "2". This expects the key to end with a one-digit index and a
                // bracket.
                string deviceNum = KeyBase.Substring(KeyBase.Length - 2, 1);
                string deviceName = DefaultHandlerConfig.GetDeviceName(deviceNum);
                string key = KeyBase + "/DefaultHandlerTemplate/" + deviceName;

                Hashtable htConfigData = new Hashtable();
                // Reads the whole config file into a new hashtable on every call that reaches this
                // branch. The lookups below use it alongside the pending user data.
                CfgMgr.ReadConfig(ref htConfigData, CfgMgr.ConfigFile);
                string dataIndex = (string)htConfigData[KeyBase];
                // A pending value in mUserCfgData for the same key wins over the file value.
                // Otherwise the file value stands, which may be null.
                if (string.IsNullOrEmpty(dataIndex) || mUserCfgData.ContainsKey(KeyBase))
                {
                    if (mUserCfgData.ContainsKey(KeyBase))
                    {
                        dataIndex = (string)mUserCfgData[KeyBase];
                    }
                }

                if (mIndexedData.ContainsKey(key))
                {
                    string handlerTemplate = (string)mIndexedData[key];
                    // The command-line substitution happens only when the device's template ends
                    // with DefaultActionExe. The flag set next makes the value selection below use
                    // launchAppCmdLineData.
                    if (handlerTemplate.EndsWith("DefaultActionExe"))
                    {
                        flagLaunchAppCmdLineUpdated = true;

                        if (DefaultHandlerConfig.regAppDH.IsMatch(KeyBase))
                        {
                            string prefixKey = string.Empty;
                            string deviceNameKey = string.Empty;
                            string deviceNameData = string.Empty;

                            // Keeps the key up to and including the first "]". For example
                            // "/P/App[3]/Dev[2]" gives "/P/App[3]".
                            string appIndexKey = KeyBase.Substring(0, (KeyBase.IndexOf("]") + 1));

                            //to retrieve data from the config file
                            foreach (DictionaryEntry de in htConfigData)
                            {
                                // Reverse lookup: finds a config entry whose value equals the
                                // application index key and takes that entry's key. Hashtable
                                // order is unspecified, so if several entries match, which one is
                                // picked is not fixed.
                                if ((string)de.Value == appIndexKey)
                                {
                                    prefixKey = (string)de.Key;
                                    break;
                                }
                            }


                            //to retrieve data from User CFG
                            if (string.IsNullOrEmpty(prefixKey))
                            {
                                // Pending user data is searched only when the config file has no
                                // matching entry.
                                foreach (DictionaryEntry de in mUserCfgData)
                                {
                                    if ((string)de.Value == appIndexKey)
                                    {
                                        prefixKey = (string)de.Key;
                                        break;
                                    }
                                }
                            }

                            // Strips a trailing "/Prefix" to reach the sibling key that holds the
                            // device name; for example "/A/B/Prefix" gives "/A/B".
                            deviceNameKey = prefixKey.EndsWith("/Prefix") ? prefixKey.Substring(0, prefixKey.Length - "/Prefix".Length) : prefixKey;

                            deviceNameData = (string)htConfigData[deviceNameKey];
                            if (string.IsNullOrEmpty(deviceNameData) || mUserCfgData.ContainsKey(deviceNameKey))
                            {
                                if (mUserCfgData.ContainsKey(deviceNameKey))
                                {
                                    deviceNameData = (string)mUserCfgData[deviceNameKey];
                                }
                            }

                            // Builds the command-line key from the data index, the device name, a
                            // "*" separator and the device data for this device number, ending in
                            // "LaunchApp". The non-application branch below leaves out the device
                            // name and "*".
                            launchAppCmdLineData = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + dataIndex + "/" + deviceNameData + "*" + (string)XMLMgr.mindexDeviceData[deviceNum] + "LaunchApp";
                        }
                        else
                        {
                            launchAppCmdLineData = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + dataIndex + "/" + (string)XMLMgr.mindexDeviceData[deviceNum] + "LaunchApp";
                        }


                        // The built path is saved as the lookup key before the same variable is
                        // reused for the value found under it.
                        string launchAppCmdLineKey = launchAppCmdLineData;
                        launchAppCmdLineData = (string)htConfigData[launchAppCmdLineData];
                        if (string.IsNullOrEmpty(launchAppCmdLineData) || mUserCfgData.ContainsKey(launchAppCmdLineKey))
                        {
                            if (mUserCfgData.ContainsKey(launchAppCmdLineKey))
                            {
                                launchAppCmdLineData = (string)mUserCfgData[launchAppCmdLineKey];
                            }
                        }
                    }
                }
            }

            DataGridViewRow row = new DataGridViewRow();

            string data = "";

            ITEM_TYPE itemType = xmlManager.GetITEMType(itemNode);

            // An item without child elements gives an empty row. One with a name but no default
            // element gives a row with only the name cell.
            if (!(itemNode.HasChildNodes)) 
                return row;

            if (itemNode["name"] != null)
            {
                DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();
                cell.Value = itemNode["name"].InnerText.Trim();
                cell.Tag = KeyBase;
                row.Cells.Add(cell);
            }

            if (itemNode["default"] == null) 
                return row;

            DataGridViewCell tempCell = null;
            bool isconfigRestored = false;
            // An indexed value is used when present; for DefaultActionExe handlers the
            // command-line value replaces it. Otherwise getCfgValue derives the value and reports
            // whether the config was restored.
            if (mIndexedData.ContainsKey(KeyBase) && mIndexedData[KeyBase] != null)
            {
                if (flagLaunchAppCmdLineUpdated == true)
                {
                    data = launchAppCmdLineData;
                }
                else
                {
                    data = mIndexedData[KeyBase].ToString();
                }
            }
            else //derived
            {
                data = getCfgValue(KeyBase, out isconfigRestored);
            }

            // After a restore, the item's XML default is shown and registered through
            // AddNewEntries for this key.
            if (isconfigRestored)
            {
                data = itemNode["default"].InnerText.Trim();
                AddNewEntries(KeyBase, data);
            }
                        
            // The item type chooses the editor cell. PLUGIN and FRIENDLYNAME items without a
            // PluginType attribute get no value cell, which leaves a row with only the name cell.
            switch (itemType)
            {
                case ITEM_TYPE.INTEGER:
                case ITEM_TYPE.STRING:
                case ITEM_TYPE.FLOAT:
                    tempCell = new DataGridViewTextBoxCell();
                    tempCell.Value = data;
                    break;

                case ITEM_TYPE.VALUES:
                    tempCell = CreateValuesControl(itemNode["values"], data, KeyBase);
                    break;

                case ITEM_TYPE.PLUGIN:
                    if (itemNode["plugin"].Attributes != null && itemNode["plugin"].Attributes["PluginType"] != null)
                    {
                        string piType = itemNode["plugin"].Attributes["PluginType"].Value;
                        tempCell = CreateComboControl(data, itemType, piType);
                    }
                    break;

                case ITEM_TYPE.FRIENDLYNAME:
                    if (itemNode["FriendlyName"].Attributes != null && itemNode["FriendlyName"].Attributes["PluginType"] != null)
                    {
                        string friendlyNamePiType = itemNode["FriendlyName"].Attributes["PluginType"].Value;
                        tempCell = CreateComboControl(data, itemType, friendlyNamePiType);
                    }
                    break;

                case ITEM_TYPE.CAMERA:
                case ITEM_TYPE.VIRTUALKEY:
                    tempCell = CreateComboControl(data, itemType, false);
                    break;

                case ITEM_TYPE.COMPORT:
                    bool flag = false;
                    // isNumeric is compared to TRUE ignoring case and passed on to the COM port
                    // listing through the bool overload.
                    if (itemNode["comport"].Attributes != null && itemNode["comport"].Attributes["isNumeric"] != null)
                    {
                        if (string.Compare(itemNode["comport"].Attributes["isNumeric"].Value, TRUE, true) == 0)
                            flag = true;
                    }
                    tempCell = CreateComboControl(data, itemType, flag);
                    break;

                case ITEM_TYPE.PREFIX:
                    tempCell = new DataGridViewTextBoxCell();
                    // Shows the last path segment of the indexed value. The bare segment
                    // "DefaultHandler" is shown as "DefaultHandler[0]": "/A/B/DefaultHandler"
                    // gives "DefaultHandler[0]", while "/A/Handler[2]" gives "Handler[2]".
                    if (mIndexedData[KeyBase] != null)
                    {
                        string dataPath = mIndexedData[KeyBase].ToString();
                        int lastindexOfSlash = dataPath.LastIndexOf("/");
                        string valueInuse = dataPath.ToString().Substring((lastindexOfSlash + 1));

                        if (valueInuse.Equals("DefaultHandler", StringComparison.InvariantCultureIgnoreCase))
                        {
                            valueInuse = valueInuse + "[0]";
                        }
                        tempCell.Value = valueInuse;
                    }
                    else
                    {
                        tempCell.Value = "";
                    }
                    break;

                default:
                    tempCell = new DataGridViewTextBoxCell();
                    tempCell.Value = data;
                    break;
            }

            if (tempCell != null)
            {
                tempCell.Tag = itemNode;//We need to save this info as Tag eventhough column "tag" exists for values type controls.

                row.Cells.Add(tempCell);

                // A range error set while the cell was built is moved to the row, so it shows on
                // the row header, and the cell's own error text is cleared.
                if (tempCell.ErrorText != string.Empty)
                {
                    row.ErrorText = tempCell.ErrorText;
                    tempCell.ErrorText = "";
                }
            }


            return row;
        }

        /// <summary>
        /// For an item that has an ItemGroup, finds the controlling row named by the group's
        /// ItemKey and works out its stored value. Each child row of the group is then unlocked,
        /// or, when that value equals NotShown, locked and reset to its default. Child rows whose
        /// key is in mRemovableKeys are hidden.
        /// </summary>
        private void Checkvisibility(XmlNode itemNode)
        {
            if (itemNode == null || itemNode["ItemGroup"] == null)
                return;

            XmlNode tempNode = null;
            string strEval = "";
            string strKeyBase = "";
            string strKeyPath = "";
            string StrData = "";
            string strDefaultValue = "";

            XmlAttributeCollection attribCollection = itemNode["ItemGroup"].Attributes;
            if (attribCollection != null && attribCollection["ItemKey"] != null)
            {
                string strItemKey =attribCollection["ItemKey"].Value.ToString();
                // Every row whose name-cell tag ends with ItemKey is read. If several match, the
                // value of the last one wins. A row with a null tag makes ToString throw.
                foreach (DataGridViewRow dgvr in dgvWrapperControl.Rows)
                {
                    if (!dgvr.Cells[0].Tag.ToString().EndsWith(strItemKey))
                        continue;

                    // The cell shows display text (under Mono a combo cell shows its stored value
                    // until an entry is picked), so the list entries are searched for the matching
                    // display or value to recover the stored value used in the NotShown comparison.
                    strEval = dgvr.Cells[1].FormattedValue.ToString();

                    XmlNode evalNode = dgvr.Cells[1].Tag as XmlNode;

                    // The type of the value cell's item node decides how display text is mapped
                    // back to a stored value.
                    ITEM_TYPE itemType = xmlManager.GetITEMType(evalNode);
                    bool flag = false;

                    switch (itemType)
                    { 
                        case ITEM_TYPE.COMPORT:
                            // multiselect is read from the group's item node, not from the value
                            // node. It decides whether the cell is cast to a checked-list or a
                            // combo cell, and a mismatch makes the cast throw.
                            if (itemNode.Attributes != null && itemNode.Attributes["multiselect"] != null)
                            {
                                if (string.Compare(itemNode.Attributes["multiselect"].Value, TRUE, true) == 0)
                                    flag = true;
                            }
                            if (flag)
                            {
                                DataGridViewCheckedListbox dglist = (DataGridViewCheckedListbox)dgvr.Cells[1];
                                ArrayList alist = (ArrayList)dglist.DataSource;
                                foreach (object o in alist)
                                {
                                    // The checked-list match uses the display text only, while the
                                    // combo branch also accepts the raw value. If nothing matches,
                                    // StrData keeps whatever an earlier row set, or stays empty.
                                    if (((AddValue)o).Display.ToString() == strEval)
                                    {
                                        StrData = ((AddValue)o).Value.ToString();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                DataGridViewComboBoxCell dgc = (DataGridViewComboBoxCell)dgvr.Cells[1];
                                ArrayList alist = (ArrayList)dgc.DataSource;
                                foreach (object o in alist)
                                {
                                    if (((AddValue)o).Display.ToString() == strEval || ((AddValue)o).Value == strEval)
                                    {
                                        StrData = ((AddValue)o).Value.ToString();
                                        break;
                                    }
                                }
                            }
                            break;

                        case ITEM_TYPE.CAMERA:
                        case ITEM_TYPE.VALUES:
                        case ITEM_TYPE.VIRTUALKEY:
                        case ITEM_TYPE.PREFIX:
                            if (itemNode.Attributes != null && itemNode.Attributes["multiselect"] != null)
                            {
                                if (string.Compare(itemNode.Attributes["multiselect"].Value, TRUE, true) == 0)
                                    flag = true;
                            }
                            if (flag)
                            {
                                DataGridViewCheckedListbox dglist = (DataGridViewCheckedListbox)dgvr.Cells[1];
                                ArrayList alist = (ArrayList)dglist.DataSource;
                                foreach (object o in alist)
                                {
                                    if (((AddValue)o).Display.ToString() == strEval)
                                    {
                                        StrData = ((AddValue)o).Value.ToString();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                DataGridViewComboBoxCell dgc = (DataGridViewComboBoxCell)dgvr.Cells[1];
                                ArrayList alist = (ArrayList)dgc.DataSource;
                                foreach (object o in alist)
                                {
                                    if (((AddValue)o).Display.ToString() == strEval || ((AddValue)o).Value == strEval)
                                    {
                                        StrData = ((AddValue)o).Value.ToString();
                                        break;
                                    }
                                }
                            }
                            break;

                        default:
                            // Other cell types use their raw Value; a null value throws here.
                            StrData = dgvr.Cells[1].Value.ToString();
                            break;
                    }
                } 
            }

            // NotShown is read without a null check, so every ItemGroup reaching this point needs
            // it. Without an ItemKey, StrData stays empty and is compared as such.
            string strNotShown = attribCollection["NotShown"].Value.ToString();
            strKeyBase = itemNode["keybase"].InnerText;

            XmlAttributeCollection subItemAttribs = null;
            for (int childNodeIndex = 0; childNodeIndex < itemNode["ItemGroup"].ChildNodes.Count; childNodeIndex++)
            {
                tempNode = itemNode["ItemGroup"].ChildNodes[childNodeIndex];//this should point to button or listbox item

                subItemAttribs = tempNode.Attributes;
                // Every child of the group needs a default element; the InnerText access throws
                // otherwise.
                strDefaultValue = itemNode["ItemGroup"].ChildNodes[childNodeIndex]["default"].InnerText.Trim();
                if (subItemAttribs != null && subItemAttribs["key"] != null)
                {
                    // The full path is keybase plus key, with "..." replaced by the selected
                    // node's data index; "A[...]B" with DataIndex 3 gives "A[3]B". A child with no
                    // key reuses the path of the child before it.
                    strKeyPath = subItemAttribs["key"].Value;
                    strKeyPath = strKeyBase + strKeyPath;					

					//  MANUAL MODIFICATION due to changes in Path of DefaultActionExe
					strKeyPath = strKeyPath.Replace("...",((TreeNodeTag)treeView1.SelectedNode.Tag).DataIndex.ToString());
                }

                for (int rowItr = 0; rowItr < dgvWrapperControl.Rows.Count; rowItr++)
                {
                    DataGridViewRow dgvr = dgvWrapperControl.Rows[rowItr];

                    // A removable key's row is hidden and skipped. Rows with other keys are passed
                    // over until the row for this child is found.
                    if (mRemovableKeys.Contains(strKeyPath) && dgvr.Cells[0].Tag.ToString() == strKeyPath)
                    {
                        dgvr.Visible = false;
                        continue;
                    }
                    else if (dgvr.Cells[0].Tag.ToString() != strKeyPath)
                    {
                        continue;
                    }

                    // Case-insensitive comparison. When the controlling value is NotShown,
                    // LaunchAppCmdLine rows are left as they are, and other rows become read-only
                    // with their default restored. The break means only the first matching row is
                    // handled.
                    if (string.Compare(StrData, strNotShown, true) != 0)
                    {
                        dgvr.ReadOnly = false;
                    }
                    else
                    {
                        if (strKeyPath.Contains("-LaunchAppCmdLine"))
                        {

                        }
                        else
                        {
                            dgvr.ReadOnly = true;
                            dgvr.Cells[1].Value = strDefaultValue;
                        }
                    }
                    break;
                }
            }
        }


        //for valuse type it is required to return entire cell but not combobox column or text box column
        private DataGridViewCell CreateValuesControl(XmlNode valuesNode, string ctrlValue, string strKeyBase)
        {
            // Builds the value cell for a VALUES item from its children's value attributes and
            // inner texts. It returns a checked-list cell when multiselect is TRUE and a combo
            // cell otherwise, or null when the node has no children.
            DataGridViewCell returnCell = null;
            bool multiSelect = false;
            XmlNode templateNode = null;
            XmlAttributeCollection attribCollection = valuesNode.Attributes;
            BarcodeSymbologies bcSymList = BarcodeSymbologies.InitializeBarcodeSymbologies();
            if (attribCollection != null)
            {
                if (attribCollection["multiselect"] != null)
                {
                    if (string.Compare(attribCollection["multiselect"].Value, TRUE, true) == 0)
                        multiSelect = true;
                }

                if (attribCollection["UseTemplate"] != null)
                {
                    templateNode = xmlManager.GetTemplateNode(attribCollection["UseTemplate"].Value.ToString(), false);
                    // UseTemplate copies the template's content into this node in the XML
                    // document. Later reads of the same node therefore see the template entries.
                    valuesNode.InnerXml = templateNode.InnerXml;
                }
            }

            if (valuesNode.HasChildNodes)
            {
                ArrayList values = new ArrayList();
                for (int childNodeIndex = 0; childNodeIndex < valuesNode.ChildNodes.Count; childNodeIndex++)
                {
                    XmlNode tempNode = valuesNode.ChildNodes[childNodeIndex];//this should point to button or listbox item
                    XmlAttributeCollection attribCollect = tempNode.Attributes;
                    if (attribCollect != null && attribCollect["value"] != null)
                    {
                        string tempValue = attribCollect["value"].Value.Trim();

                        // Barcode scan types are filtered only when the scanner plugin flag is set
                        // and the symbology list is synchronized. Entries whose parent is enabled
                        // are kept, and value "0" is also admitted.
                        if (strKeyBase.Contains("BC-ScanTypes") && bcSymList.IsIntermecPlugin == true
                            && BarcodeSymbologies.IsSynchronized == true)
                        {
                            if (bcSymList.IsParentExistsAndEnabled(tempValue))
                            {
                                values.Add(new AddValue(tempNode.InnerText.Trim(), attribCollect["value"].Value.Trim()));
                            }
                            else if (tempValue == "0" && !(values.Contains(tempNode.InnerText.Trim())))
                            {
                                values.Add(new AddValue(tempNode.InnerText.Trim(), attribCollect["value"].Value.Trim()));
                            }
                        }
                        else if (strKeyBase.Contains("DefaultHandlerTemplate"))
                        {
                            // The index key is the part before "/DefaultHandlerTemplate" (the -1
                            // drops the slash). For example "/X/H[1]/DefaultHandlerTemplate/Dev"
                            // gives "/X/H[1]".
                            string strIndex = strKeyBase.Substring(0, strKeyBase.IndexOf("DefaultHandlerTemplate") - 1);
                            string index = (string)mIndexedData[strIndex];
                            string defHandler = (string)mIndexedData[strKeyBase];
                            // A handler currently on DefaultActionExe is offered only
                            // DefaultActionExe entries, and any other handler only the rest. This
                            // list never mixes the two kinds.
                            if (defHandler.EndsWith("DefaultActionExe"))
                            {
                                if (tempNode.InnerText.Trim().Contains("DefaultActionExe"))
                                {
                                    values.Add(new AddValue(tempNode.InnerText.Trim(), attribCollect["value"].Value.Trim()));
                                }
                            }
                            else
                            {
                                if (!tempNode.InnerText.Trim().Contains("DefaultActionExe"))
                                {
                                    values.Add(new AddValue(tempNode.InnerText.Trim(), attribCollect["value"].Value.Trim()));
                                }
                            }
                        }
                        else
                        {
                            values.Add(new AddValue(tempNode.InnerText.Trim(), attribCollect["value"].Value.Trim()));
                        }
                    }
                }

                // Each ShowTemplate child is displayed through DisplayItemData. Those rows are
                // added to the grid before the row this cell belongs to.
                if (attribCollection["ShowTemplate"] != null)
                {
                    templateNode = xmlManager.GetTemplateNode(attribCollection["ShowTemplate"].Value.ToString(), false);
                    foreach (XmlNode itmNode in templateNode.ChildNodes)
                    {
                        DisplayItemData(itmNode);
                    }
                }

                if (multiSelect)
                {
                    DataGridViewCheckedListbox checkComboControl = new DataGridViewCheckedListbox(dgvWrapperControl);
                    checkComboControl.DataSource = values;
                    checkComboControl.DisplayMember = "Display";
                    checkComboControl.ValueMember = "Value";
                    // The stored value is a comma-separated list of values. It is shown as the
                    // matching display names in list order, not stored order: entries 1:A, 2:B,
                    // 3:C with "3,1" give "A,C".
                    string[] valuesArry = ctrlValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    string prefName = "";
                    string OriginalValue = "";
                    if (bcSymList.IsIntermecPlugin == true && strKeyBase.Contains("BC-ScanTypes")
                        && BarcodeSymbologies.IsSynchronized == true)
                    {
                        // In the synchronized barcode case, the selection comes from the symbology
                        // list entry whose handler name equals this key, not from ctrlValue. That
                        // value is also kept in OrignalValue.
                        for (int elenum = 0; elenum < bcSymList.DefaultHandlerSymbologies.Count; elenum++)
                        {
                            if (((BCDHSymbologyList)bcSymList.DefaultHandlerSymbologies[elenum]).DefaultHandlerName.Trim() == strKeyBase.Trim())
                            {
                                OriginalValue = ((BCDHSymbologyList)bcSymList.DefaultHandlerSymbologies[elenum]).DefaultHandlerValue;
                                break;
                            }
                        }

                        prefName = "";
                        string[] OriginalValuesArry = OriginalValue.Split(',');

                        for (int elenum = 0; elenum < values.Count; elenum++)
                        {
                            for (int index = 0; index < OriginalValuesArry.Length; index++)
                            {
                                if (string.Compare(((AddValue)values[elenum]).Value, OriginalValuesArry[index].Trim(), true) == 0)
                                {
                                    if (prefName.Length == 0)
                                    {
                                        prefName = ((AddValue)values[elenum]).Display;
                                    }
                                    else
                                    {
                                        prefName = prefName + "," + ((AddValue)values[elenum]).Display;
                                    }
                                    break;
                                }
                            }
                        }

                        prefName = prefName.TrimEnd(',');
                        checkComboControl.OrignalValue = OriginalValue;
                    }
                    else
                    {
                        for (int elenum = 0; elenum < values.Count; elenum++)
                        {
                            for (int index = 0; index < valuesArry.Length; index++)
                            {
                                if (string.Compare(((AddValue)values[elenum]).Value, valuesArry[index].Trim(), true) == 0)
                                {
                                    if (prefName.Length == 0)
                                    {
                                        prefName = ((AddValue)values[elenum]).Display;
                                    }
                                    else
                                    {
                                        prefName = prefName + "," + ((AddValue)values[elenum]).Display;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    checkComboControl.Value = prefName;
                    returnCell = checkComboControl;
                }
                else
                {
                    DataGridViewComboBoxCell createComboControl = new DataGridViewComboBoxCell();

                    createComboControl.DataSource = values;
                    createComboControl.DisplayMember = "Display";
                    createComboControl.ValueMember = "Value";
                    bool flag = false;
                    for (int i = 0; i < values.Count; i++)
                    {
                        AddValue cb = (AddValue)values[i];
                        // Matching ignores case, and the cell takes the list's own spelling of the
                        // value. With no match, the cell is set empty with a range error, which
                        // PopulateGridRow moves to the row.
                        if (cb != null && string.Compare(cb.Value, ctrlValue, true) == 0)
                        {
                            ctrlValue = cb.Value;
                            flag = true;
                            break;
                        }
                    }

                    if (flag)
                    {
                        createComboControl.Value = ctrlValue;
                    }
                    else
                    {
                        createComboControl.Value = "";
                        createComboControl.ErrorText = Resources.IDS_ERROR_RANGE;
                    }

                    returnCell = createComboControl;
                }
            }

            return returnCell;
        }

        /// <summary>
        /// Only FRIENDLYNAME and PLUGIN types fetch plugin friendly names for the plugin type. For
        /// other types, or an empty list, the combo cell has no data source and no value.
        /// </summary>
        private DataGridViewCell CreateComboControl(string ctrlValue, ITEM_TYPE ctrlType, string piType)
        {
            ArrayList pluginFriendlyNames = new ArrayList();
            if (ctrlType == ITEM_TYPE.FRIENDLYNAME || ctrlType == ITEM_TYPE.PLUGIN)
            {
                pluginFriendlyNames = xmlManager.GetPluginsFriendlyNames(piType);
            }

            DataGridViewComboBoxCell createValuesControl = new DataGridViewComboBoxCell();
            if (pluginFriendlyNames.Count > 0)
            {
                createValuesControl.DataSource = pluginFriendlyNames;
                createValuesControl.DisplayMember = "Display";
                createValuesControl.ValueMember = "Value";
                bool flag = false;
                for (int i = 0; i < pluginFriendlyNames.Count; i++)
                {
                    AddValue cb = (AddValue)pluginFriendlyNames[i];                    
                    // Same lookup as in CreateValuesControl: the value is matched ignoring case
                    // and takes the list's spelling, and a miss gives an empty value with a range
                    // error.
                    if (cb != null && string.Compare(cb.Value, ctrlValue, true) == 0)
                    {
                        ctrlValue = cb.Value;
                        flag = true;
                        break;
                    }
                }

                if (flag)
                {
                    createValuesControl.Value = ctrlValue;
                }
                else
                {
                    createValuesControl.Value = "";
                    createValuesControl.ErrorText = Resources.IDS_ERROR_RANGE;
                }
            }

            return createValuesControl;
        }

        /// <summary>
        /// Lists COM ports (flag chooses numeric form), virtual keys or image devices. Any other
        /// type leaves the list empty, which returns a bare combo cell.
        /// </summary>
        private DataGridViewCell CreateComboControl(string ctrlValue,ITEM_TYPE ctrltype,bool flag)
        {
            ArrayList values = new ArrayList();

            if (ctrltype == ITEM_TYPE.COMPORT)
            {
                values = Misc.GetComPorts(flag);
            }
            else if (ctrltype == ITEM_TYPE.VIRTUALKEY)
            {
                values = GetVirtualKeys();
            }
            else if (ctrltype == ITEM_TYPE.CAMERA)
            {
                values = Misc.GetImageDevices();
            }
            
            DataGridViewComboBoxCell createValuesControl = new DataGridViewComboBoxCell();
            if (values.Count > 0)
            {
                createValuesControl.DataSource = values;
                createValuesControl.DisplayMember = "Display";
                createValuesControl.ValueMember = "Value";
                bool valueFound = false;
                for (int i = 0; i < values.Count; i++)
                {
                    AddValue cb = (AddValue)values[i];
                    if (cb != null && string.Compare(cb.Value, ctrlValue, true) == 0)
                    {
                        ctrlValue = cb.Value;
                        valueFound = true;
                        break;
                    }
                }

                if (valueFound)
                {
                    createValuesControl.Value = ctrlValue;
                }
                else
                {
                    createValuesControl.Value = "";
                    createValuesControl.ErrorText = Resources.IDS_ERROR_RANGE;
                }
            }

            return createValuesControl;
        }

        /// <summary>
        /// Lays pending user values over the rows whose name cell carries a key tag, once the grid
        /// has been built. Nothing happens when there are no pending edits.
        /// </summary>
        private void DisplayUserUpdatedValue()
        {
            if (mUserCfgData.Count > 0)
            {
                foreach (DataGridViewRow row in dgvWrapperControl.Rows)
                {
                    if (row.Cells[Key.Index].Tag == null)
                        continue;

                    string keyBase = row.Cells[Key.Index].Tag.ToString();
                    if (mUserCfgData.ContainsKey(keyBase))
                    {
                        string itemData = "";
                        if (mUserCfgData[keyBase] != null)
                        {
                            itemData = mUserCfgData[keyBase].ToString();

                            // If the stored value equals a default-handler entry's value, it is
                            // swapped for that entry's display text before the cell checks below.
                            if (objDefaultHandlersList != null)
                            {
                                foreach (AddValue av in objDefaultHandlersList)
                                {
                                    if (av.Value == itemData)
                                    {
                                        itemData = av.Display;
                                        break;
                                    }
                                }
                            }
                        }
                        

                        //  To update ComboBox cell
                        if (row.Cells[Value.Index].GetType().Name == "DataGridViewComboBoxCell")
                        {
                            // The combo cell gets the value only if some entry's value matches it
                            // ignoring case; otherwise it is cleared to null, with no error text
                            // set.
                            DataGridViewComboBoxCell dgvComboBoxCell = (DataGridViewComboBoxCell)row.Cells[Value.Index];
                            bool flag = false;
                            if (dgvComboBoxCell != null && dgvComboBoxCell.DataSource != null)
                            {
                                ArrayList entries = (ArrayList)dgvComboBoxCell.DataSource;

                                for (int i = 0; i < entries.Count; i++)
                                {
                                    AddValue cb = (AddValue)entries[i];
                                    if (cb != null && string.Compare(cb.Value, itemData, true) == 0)
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                            }

                            if (flag)
                            {
                                row.Cells[Value.Index].Value = itemData;
                            }
                            else
                            {
                                row.Cells[Value.Index].Value = null;
                            }
                        }
                        //  To update Checklistbox
                        else if (row.Cells[Value.Index].GetType().Name == "DataGridViewCheckedListbox")
                        {
                            DataGridViewCheckedListbox dgvCheckedListbox = (DataGridViewCheckedListbox)row.Cells[Value.Index];
                            bool flag = false;
                            // Each stored value that matches an entry adds that entry's display
                            // text, comma-joined in entry order. If none match, the cell is
                            // cleared to null.
                            string[] valuesArry = itemData.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                            string prefName = "";
                            if (dgvCheckedListbox != null && dgvCheckedListbox.DataSource != null)
                            {
                                ArrayList entries = (ArrayList)dgvCheckedListbox.DataSource;

                                for (int i = 0; i < entries.Count; i++)
                                {                                    
                                    for (int index = 0; index < valuesArry.Length; index++)
                                    {
                                        if (string.Compare(((AddValue)entries[i]).Value, valuesArry[index].Trim(), true) == 0)
                                        {
                                            if (prefName.Length == 0)
                                            {
                                                prefName = ((AddValue)entries[i]).Display;
                                            }
                                            else
                                            {
                                                prefName = prefName + "," + ((AddValue)entries[i]).Display;
                                            }
                                            flag = true;                                            
                                        }
                                    }
                                }
                            }

                            if (flag)
                            {
                                row.Cells[Value.Index].Value = prefName;
                            }
                            else
                            {
                                row.Cells[Value.Index].Value = null;
                            }
                        }
                        else
                        {
                            // Text and other cells get the pending value as it is.
                            row.Cells[Value.Index].Value = itemData;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles tree selection: it applies the guards below, rebuilds the grid for the node
        /// through DisplayConfigUI, moves the selection on when that grid is empty, and refreshes
        /// the Apply and OK buttons.
        /// </summary>
        private void NodeAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Ignored while a loopback node is being removed.
            if (blnLoopbackNodeRemoved == true)
            {
                return;
            }

            ClickedTreeNode = e.Node;
            dgvWrapperControl = this.dataGridView1;
            try
            {
                // The previous node's context menu is disposed on every selection, before any
                // guard returns.
                if (m_prevSelTreeNode != null && m_prevSelTreeNode.ContextMenu != null)
                {
                    m_prevSelTreeNode.ContextMenu.Dispose();
                }
                    // While the grid holds errors, the selection snaps back to the previous node,
                    // which raises this handler again for that node.
                    if (DoesErrorExits())
                    {
                        if (m_prevSelTreeNode != null)
                        {
                            treeView1.SelectedNode = m_prevSelTreeNode;
                        }
                        return;
                    }

                    // A cancel click uses up exactly one selection event.
                    if (blnbtncancelClicked)
                    {
                        blnbtncancelClicked = false;
                        return;
                    }

                    if (txbtnControl.Visible)
                    {
                        txbtnControl.Visible = false;                        
                    }

                    
                    
                    
                    // After a removal, a parent node hides the grid, and if it has no children
                    // selection moves to its previous sibling. A child node goes on only when
                    // blnLastRemovedNode is set, and that flag is cleared.
                    if (blnRemoved)
                    {
                        blnRemoved = false;
                        TreeNodeTag nodeTag = (TreeNodeTag)e.Node.Tag;

                        if (nodeTag.Type == NodeType.PARENT)
                        {
                            dgvWrapperControl.Visible = false;
                            blnLastRemovedNode = false;

                            if (e.Node.Nodes.Count == 0)
                            {
                                treeView1.SelectedNode = e.Node.PrevNode;
                            }

                            return;
                        }
                        else 
                        {
                            if (blnLastRemovedNode)
                                blnLastRemovedNode = false;
                            else
                                return;
                        }
                        
                    }
                    
                    dgvWrapperControl.Visible = false;

                    xmlManager.getXMLNode();
                    DisplayConfigUI(e.Node);                    

                    // An empty grid passes the selection to the first child, or else the previous
                    // sibling, which re-enters this handler. Only a node that shows rows becomes
                    // m_prevSelTreeNode.
                    if (dgvWrapperControl.RowCount == 0)
                    {
                        TreeNode tempNode = e.Node.FirstNode;
                        if (tempNode != null)
                        {
                            treeView1.SelectedNode = tempNode;
                        }
                        else
                        {
                            treeView1.SelectedNode = e.Node.PrevNode;
                        }
                    }
                    else
                    {
                        m_prevSelTreeNode = e.Node;
                    }

                    // Apply is enabled when edits are pending or a restore flag is set. OK is only
                    // ever enabled here, never disabled.
                    if (mUserCfgData.Count > 0 || blnRestoreDefaultLastKnown )
                    {
                        BtnApply.Enabled = true;
                        BtnOK.Enabled = true;
                    }
                    else
                    {
                        BtnApply.Enabled = false;
                    }
            }
            catch (Exception exception)
            {
                // Any exception during the rebuild is shown in an error box, and the handler
                // returns.
                MessageBox.Show(exception.Message, Resources.IDS_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void RegisterTreeviewEvents()
        {
            // Tooltips are enabled and the mouse-up handler attached; calling this twice would
            // attach the handler twice.
            treeView1.ShowNodeToolTips = true;
            treeView1.MouseUp += new MouseEventHandler(treeView1_MouseUp);
        }

        private void RegisterDataGridViewEvents()
        {
            // dgvWrapperControl and objDefaultHandlerCntrl must be set before this runs, or the
            // Add calls throw NullReferenceException.
            txbtnControl = new TextAndButtonControl();
            txbtnControl.Visible = false;
            dgvWrapperControl.Controls.Add(txbtnControl);
            // A WinForms control has one parent, and each Controls.Add moves it, so after these
            // calls the shared control belongs to the default-handler config grid.
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.Controls.Add(txbtnControl);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.Controls.Add(txbtnControl);
            this.SizeChanged += new EventHandler(ConfigEditor_SizeChanged);
            txbtnControl.textbox1.TextChanged += new EventHandler(txbtnControl_TextChanged);
            RegisterDefaultHandlerUIControlEvents();
        }
    }
}
