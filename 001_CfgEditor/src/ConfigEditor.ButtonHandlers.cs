/*
 * Handles the editor form's tree tool tips, grid edits that switch barcode symbologies on or off,
 * and the building of default-handler and button-handler entries from XML templates. Edits are
 * staged in shared hashtables: mIndexedData holds the current value of each shown key,
 * mUserCfgData holds values to be written, and arrRemovedData lists keys to delete.
 * UpdateCFGFileWithModifiedDefaultHanlderSymbologies writes these through ConfigManager and then
 * reloads. Template nodes from xmlManager are cloned and their keybase text is rewritten with dll
 * names, application prefixes and indexes before they reach ConstructKeyValueControl or
 * UpdateIndexedHashtable. Several methods read treeView1.SelectedNode.Parent, so they expect a
 * child node to be selected.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace CfgEditor {
    /// <summary>
    /// This Class will have required operations for handling file manipulations for Config.cfg file
    /// </summary>
    public partial class ConfigEditor : Form {

        #region Event for Tree View Node tool tip Display
        /// <summary>
        /// Sets the tool tip of the node under the mouse from the type in its TreeNodeTag. A parent
        /// node gets the parent tip unless its child count has reached the limit for that kind of
        /// child, in which case the tip is blanked. Parents of button handlers never get a tip. For
        /// example, if mApplicationNodeLimit is 5 and the parent has five application children, the
        /// tip is empty.
        /// </summary>
        private void treeview_MouseMove(object sender, MouseEventArgs e) {
            TreeNode tempNode = treeView1.GetNodeAt(e.X, e.Y);

            if (tempNode != null) {
                // Every node is expected to carry a TreeNodeTag in Tag.
                TreeNodeTag objTag = (TreeNodeTag)tempNode.Tag;
                NodeType TagNodeType = objTag.Type;


                switch (TagNodeType) {
                    case NodeType.PARENT:
                        if (tempNode.Nodes.Count > 0) {

                            int iCount = tempNode.Nodes.Count;
                            // Only the first child is inspected, and its type decides which limit
                            // applies to the whole group.
                            TreeNode objChildNode = tempNode.Nodes[0];
                            TreeNodeTag objChildTag = (TreeNodeTag)objChildNode.Tag;

                            switch (objChildTag.Type) {
                                case NodeType.APPLICATION:
                                    if (mApplicationNodeLimit == iCount) {
                                        tempNode.ToolTipText = "";
                                        return;
                                    }
                                    break;
                                case NodeType.DEFAULTDATA:
                                    if (mDefaultHandlerLimit == iCount) {
                                        tempNode.ToolTipText = "";
                                        return;
                                    }
                                    break;
                                case NodeType.LOOPBACKDATA:
                                    if (mLoopbackDataLimit == iCount) {
                                        tempNode.ToolTipText = "";
                                        return;
                                    }
                                    break;
                                case NodeType.BUTTONHANDLER:
                                    tempNode.ToolTipText = "";
                                    return;
                            }

                        }
                        // Reached by empty parents and by parents still under their limit.
                        tempNode.ToolTipText = string.Format(Resources.IDS_PARENTTOOLTIP, tempNode.Text);
                        break;
                    case NodeType.LOOPBACKDATA:
                        tempNode.ToolTipText = string.Format(Resources.IDS_CHILDTOOLTIP, tempNode.Text);
                        break;
                    case NodeType.DEFAULTDATA:
                        tempNode.ToolTipText = string.Format(Resources.IDS_CHILDTOOLTIP, tempNode.Text);
                        break;
                    case NodeType.APPLICATION:
                        tempNode.ToolTipText = string.Format(Resources.IDS_CHILDTOOLTIP, tempNode.Text);
                        break;
                    // Button handler nodes keep whatever tip they already have.
                    case NodeType.BUTTONHANDLER:
                        break;

                }

            }
        }
        #endregion


        #region Event for showing 

        /// <summary>
        /// Commits the open edit at once, so the cell value changes while the editor is still
        /// active rather than when the cell loses focus.
        /// </summary>
        private void UpdateCellData(object sender, EventArgs e) {
            DataGridView dgv = (DataGridView)sender;
            dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Applies a value of 1 or 0 typed for a plugin symbology key. cellValue must be an integer
        /// string because int.Parse is used; any other integer does nothing and returns true. It
        /// returns false only when the user declines to disable a symbology that default handlers
        /// depend on. In that case the cell goes back to 1.
        /// </summary>
        private bool UpdateBarcodePluginSymbology(string keyBase, string cellValue) {
            BarcodeSymbologies symb = BarcodeSymbologies.InitializeBarcodeSymbologies();
            if (int.Parse(cellValue) == 1) {
                // The message depends only on IsAutomaticSync. Both paths then enable the type.
                if (!BarcodeSymbologies.IsAutomaticSync) {
                    MessageBox.Show(Resources.IDS_PLUGINSYMBOLOGYENABLEDMSG, Resources.IDS_MSGBOXTITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                } else {
                    MessageBox.Show(Resources.IDS_SYBMSGDEFAULTHANDLERSTATEENABLED, Resources.IDS_MSGBOXTITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }                
                symb.EnableBarcodeType(keyBase, int.Parse(cellValue));
            } else if (int.Parse(cellValue) == 0) {
                Hashtable tempDefaultHandlerSymbologies = new Hashtable();
                bool bCheckDHStateFirst = false;
                string strSymbologyName;
                // The Hashtable and the flag are passed by ref and read afterwards: the table as
                // handler key to comma-separated value, the flag as whether to ask first. The
                // match counts only while IsSynchronized is true; otherwise the symbology is
                // simply disabled.
                if (symb.IsSymbologyExistsInDefaultHandler(keyBase, ref tempDefaultHandlerSymbologies, ref bCheckDHStateFirst, out strSymbologyName) && BarcodeSymbologies.IsSynchronized) {
                    // When the flag is set, the user confirms before any handler value changes.
                    // Otherwise the handlers are updated without a prompt.
                    if (bCheckDHStateFirst) {
                        DialogResult res = MessageBox.Show(Resources.IDS_DISABLESYMBOLOGY, Resources.IDS_MSGBOXTITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (res == DialogResult.Yes) {
                            if (tempDefaultHandlerSymbologies.Count > 0) {
                                foreach (DictionaryEntry dh in tempDefaultHandlerSymbologies) {
                                    // Each handler's comma-separated value is split and passed
                                    // with the symbology name to GetNewKeyValue, which gives the
                                    // value to store.
                                    string newValue = symb.GetNewKeyValue(dh.Value.ToString().Split(','), strSymbologyName);
                                    if (mUserCfgData.ContainsKey(dh.Key)) {
                                        // After Restore Defaults or Last Setting was clicked, an
                                        // existing mUserCfgData entry keeps its value.
                                        // mIndexedData is updated in every case, so the display
                                        // changes even when the staged write does not.
                                        if (!blnRestoreDefaultClicked && !blnLastSettingClicked)
                                            mUserCfgData[dh.Key] = newValue;
                                    } else {
                                        mUserCfgData.Add(dh.Key, newValue);
                                    }
                                    if (mIndexedData.ContainsKey(dh.Key)) {
                                        mIndexedData[dh.Key] = newValue;
                                    } else {
                                        mIndexedData.Add(dh.Key, newValue);
                                    }
                                    // Mirrors the new value into the BarcodeSymbologies
                                    // default-handler list, which
                                    // UpdateCFGFileWithModifiedDefaultHanlderSymbologies copies
                                    // back into both tables.
                                    UpdateBarcodeDefaultHandlerSymbology(dh.Key.ToString(), newValue);

                                }
                            }
                            symb.EnableBarcodeType(keyBase, 0);
                        } else {
                            // Declining leaves the symbology enabled and every handler value
                            // untouched, and writes 1 back into the current cell.
                            _bIsCellValueReset = true;
                            // The current cell is a text box cell or a combo box cell. Its editing
                            // control type name, compared with DataGridViewTextBoxEditingControl,
                            // tells which cast applies.
                            if (dgvWrapperControl.CurrentCell.EditType.Name == DataGridViewTextBoxEditingControl) {
                                DataGridViewTextBoxCell txtboxCell = (DataGridViewTextBoxCell)dgvWrapperControl.CurrentCell;
                                txtboxCell.Value = "1";
                            } else {
                                DataGridViewComboBoxCell comboCell = (DataGridViewComboBoxCell)dgvWrapperControl.CurrentCell;
                                comboCell.Value = "1";
                            }
                            // Escape abandons the open editor so the restored value of 1 is shown
                            // instead of the text the user typed ("{ESC}" is the key name both
                            // Windows and Mono accept).
                            SendKeys.Send("{ESC}");
                            return false;
                        }
                    } else {
                        // Same staging as the confirmed branch, but here the symbology is disabled
                        // only when at least one handler entry was found.
                        if (tempDefaultHandlerSymbologies.Count > 0) {
                            foreach (DictionaryEntry dh in tempDefaultHandlerSymbologies) {
                                string newValue = symb.GetNewKeyValue(dh.Value.ToString().Split(','), strSymbologyName);
                                if (mUserCfgData.ContainsKey(dh.Key)) {
                                    if (!blnRestoreDefaultClicked && !blnLastSettingClicked)
                                        mUserCfgData[dh.Key] = newValue;
                                } else {
                                    mUserCfgData.Add(dh.Key, newValue);
                                }
                                if (mIndexedData.ContainsKey(dh.Key)) {
                                    mIndexedData[dh.Key] = newValue;
                                } else {
                                    mIndexedData.Add(dh.Key, newValue);
                                }
                                UpdateBarcodeDefaultHandlerSymbology(dh.Key.ToString(), newValue);
                            }
                            symb.EnableBarcodeType(keyBase, 0);
                        }
                    }
                } else {
                    // Reached when no default handler uses the symbology or the symbologies are
                    // not synchronized.
                    symb.EnableBarcodeType(keyBase, 0);
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the entry found for keyBase from the shared list and appends a new entry holding
        /// cellValue, so the updated handler moves to the end of the list.
        /// </summary>
        private void UpdateBarcodeDefaultHandlerSymbology(string keyBase, string cellValue) {
            BarcodeSymbologies symbologies = BarcodeSymbologies.InitializeBarcodeSymbologies();
            BCDHSymbologyList dhTmp = new BCDHSymbologyList();
            foreach (BCDHSymbologyList temp in symbologies.DefaultHandlerSymbologies) {
                if (temp.DefaultHandlerName == keyBase) {
                    dhTmp = temp;
                    break;
                }
            }
            BCDHSymbologyList dhValue =new BCDHSymbologyList();
            dhValue.DefaultHandlerName = keyBase;
            dhValue.DefaultHandlerValue = cellValue;            
            symbologies.DefaultHandlerSymbologies.Remove(dhTmp);
            symbologies.DefaultHandlerSymbologies.Add(dhValue);            
        }

        /// <summary>
        /// This method will update the config.cfg with modified barcode statechanges
        /// </summary>
        /// <param name="strMessage"></param>
        private void UpdateCFGFileWithModifiedDefaultHanlderSymbologies(string strMessage, bool blnDisplayMsgBox) {

            // Copies every default-handler value into mUserCfgData and mIndexedData, using the
            // same Restore Defaults and Last Setting guard as above. It then writes mUserCfgData
            // and arrRemovedData to the config file and reloads the table. If an IOException
            // occurs, the temporary config file is deleted and the form closes without reloading.
            BarcodeSymbologies symb = BarcodeSymbologies.InitializeBarcodeSymbologies();
            foreach (BCDHSymbologyList dhValue in symb.DefaultHandlerSymbologies) {
                if (mUserCfgData.ContainsKey(dhValue.DefaultHandlerName)) {
                    if (!blnRestoreDefaultClicked && !blnLastSettingClicked)
                        mUserCfgData[dhValue.DefaultHandlerName] = dhValue.DefaultHandlerValue;
                } else {
                    mUserCfgData.Add(dhValue.DefaultHandlerName, dhValue.DefaultHandlerValue);
                }
                if (mIndexedData.ContainsKey(dhValue.DefaultHandlerName)) {
                    mIndexedData[dhValue.DefaultHandlerName] = dhValue.DefaultHandlerValue;
                } else {
                    mIndexedData.Add(dhValue.DefaultHandlerName, dhValue.DefaultHandlerValue);
                }
            }

            // OpenConfigFile is outside the try, so only failures in UpdateConfig or
            // CloseConfigFile reach the IOException handler.
            ConfigManager.OpenConfigFile();
            try {
                ConfigManager.UpdateConfig(mUserCfgData, arrRemovedData);
                ConfigManager.CloseConfigFile(false);
            } catch (IOException) {
                MessageBox.Show(Resources.IDS_COPYCONFIG);
                if (File.Exists(CfgMgr.TempConfigFile))
                    File.Delete(CfgMgr.TempConfigFile);
                this.Close();
                return;
            }

            //Revert the changes made in memory
            mUserCfgData.Clear();
            // DefaultHandlerConfig.tempCfgData is cleared with the other staged data, so the next
            // write starts from an empty set.
            DefaultHandlerConfig.tempCfgData.Clear();
            arrRemovedData.Clear();

            //Read the Cfg data in config editor table & display                
            ConfigManager.GetCfgData();


            if (blnDisplayMsgBox) {
                // strMessage arrives as comma-joined symbology names. Trim(',') removes only the
                // outer commas, so "A,B," becomes "A,B".
                string strMessages = Resources.IDS_SYMBOLOGIESMSG + " " + strMessage.Trim(',');
                MessageBox.Show(strMessages, Resources.IDS_MSGBOXTITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// This method reads the most recently used path or image type of a camera
        /// from the registry.
        /// </summary>
        /// <param name="keyName">Key name of the MRU data</param>
        /// <param name="value">Value of the MRU data</param>               
        private void RetrieveCameraMRUData(string keyName, ref string value) {
            // Only keys containing CA-DefaultPath or CA-DefaultImageType are handled, and for any
            // other key value is left unchanged. The camera name is the text between the last '/'
            // and the last '*'. For "/x/y/Cam1*CA-DefaultPath" that is "Cam1", and the registry
            // value read is "Cam1_Path". A '*' at position 0 or no '*' at all leaves the name
            // empty.
            string cameraNamePath = "";
            if (keyName.Contains("CA-DefaultPath") || keyName.Contains("CA-DefaultImageType")) {
                int starIndex = keyName.LastIndexOf('*');
                if (starIndex > 0) {
                    int slashIndex = keyName.LastIndexOf('/');
                    // If no '/' comes before the '*', the length is clamped to 0 and the name is
                    // empty.
                    cameraNamePath = keyName.Substring(
                                    slashIndex + 1,
                                    starIndex - slashIndex - 1 > 0 ? starIndex - slashIndex - 1 : 0);
                }
            } else {
                return;
            }

            try {
                //reading from camera MRU registry path
                string registryPath = @"SOFTWARE\Intel\HealthcareSDK\CameraMRU";
                // The subkey is opened for writing. Any exception, including a refused open, ends
                // in the catch below and sets value to null. A missing subkey leaves value
                // unchanged.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryPath, true);
                if (null != rk) {
                    string mruKeyname = "";

                    // Names of zero or one character fall back to the shared DefaultHandler value
                    // names.
                    if (cameraNamePath.Length > 1) {
                        if (keyName.Contains("CA-DefaultPath")) {
                            mruKeyname = cameraNamePath + "_Path";
                        } else {
                            mruKeyname = cameraNamePath + "_Type";
                        }
                    } else {
                        if (keyName.Contains("CA-DefaultPath")) {
                            mruKeyname = "DefaultHandler_Path";
                        } else {
                            mruKeyname = "DefaultHandler_Type";
                        }
                    }

                    value = (string)rk.GetValue(mruKeyname);
                    rk.Close();
                }
            } catch {
                value = null;
            }
        }

        /// <summary>
        /// Disables the restore-defaults menu item when no top-level node has any child. Nothing
        /// here enables it again.
        /// </summary>
        private void CheckWhetherNodesExists() {
            if (null != treeView1) {
                bool bNodeExists = false;

                foreach (TreeNode level1Nodes in treeView1.Nodes) {
                    // The loop body runs only if a child exists, so it works as an "any child"
                    // test.
                    foreach (object childNodes in level1Nodes.Nodes) {
                        bNodeExists = true;
                        break;
                    }
                    if (bNodeExists) {
                        break;
                    }
                }
                if (!bNodeExists) {
                    restoreDefaultsToolStripMenuItem1.Enabled = false;
                }
            }

        }

        #endregion

        //copy the description from the description panel
        private void CopyDescriptionToClipBoard(object sender, MouseEventArgs e) {
            // Only a right click attaches the copy menu. Copy is enabled only when text is
            // selected.
            if (e.Button == MouseButtons.Right) {
                rtbxKeyDescription.ContextMenuStrip = ctxmnuCopy;
                mnuItemCopy.Enabled = rtbxKeyDescription.SelectedText.Length == 0 ? false : true;

                // Removed first, so the handler is added once however often the box is
                // right-clicked.
                mnuItemCopy.Click -= new System.EventHandler(Copy_Click);
                // The handler is removed and then added again, so Copy_Click is attached exactly
                // once.
                mnuItemCopy.Click += new System.EventHandler(Copy_Click);
            }
        }
        private void Copy_Click(object sender, EventArgs e) {
            // Clipboard.SetText rejects an empty string, which is why the menu item is disabled
            // when nothing is selected.
            Clipboard.SetText(rtbxKeyDescription.SelectedText, TextDataFormat.UnicodeText);
        }
        private void CheckForDefaultHandlerTemplateChange(string keyBase) {
            // Acts only on keys that match one of the four default-handler patterns and are not
            // InterfaceVersion keys. It rebuilds the parameters grid from a template whose keybase
            // is rewritten for the chosen dll. The template name is the edited value itself for a
            // template key; otherwise GetTemplateForSelectedDLLorExe supplies it. When an
            // application key has no template, the template defaults are staged instead and the
            // grid is left as it is.
            if (DefaultHandlerConfig.regDH.IsMatch(keyBase) ||
                DefaultHandlerConfig.regAppDH.IsMatch(keyBase) ||
                DefaultHandlerConfig.regDHTemplate.IsMatch(keyBase) ||
                DefaultHandlerConfig.regAppDHTemplate.IsMatch(keyBase)) {
                if (!keyBase.Contains("InterfaceVersion")) {
                    dgvWrapperControl = objDefaultHandlerCntrl.dgvDefaultHanlderConfig;
                    //get template to clone
                    string strTemplateToClone = string.Empty;
                    if (keyBase.Contains("DefaultHandlerTemplate")) {
                        strTemplateToClone = (string)mIndexedData[keyBase];
                    } else {
                        strTemplateToClone = DefaultHandlerConfig.GetTemplateForSelectedDLLorExe();
                    }

                    // From here on, dgvWrapperControl refers to the parameters grid, which is the
                    // one cleared and refilled below.
                    dgvWrapperControl = objDefaultHandlerCntrl.dgvDefaultHandlerParameters;
                    //get the device index
                    string strDeviceIndex = GetDeviceIndex(keyBase);
                    if (string.IsNullOrEmpty(strTemplateToClone) &&
                        DefaultHandlerConfig.regAppDH.IsMatch(keyBase)) {
                        AddNewApplicationDH(keyBase, strDeviceIndex);
                        // bIsTemplateSelection is reset on this early return as well as after the
                        // rebuild.
                        DefaultHandlerConfig.bIsTemplateSelection = false; ;
                        return;
                    }

                    string strdllname = string.Empty;
                    if (keyBase.Contains("DefaultHandlerTemplate")) {
                        // For "X/ButtonType[2]/DefaultHandlerTemplate/Cam", IndexOf points at
                        // "DefaultHandlerTemplate" and the -1 also drops the preceding '/', which
                        // leaves the dll key "X/ButtonType[2]".
                        keyBase = keyBase.Substring(0, keyBase.IndexOf("DefaultHandlerTemplate") - 1);
                    }

                    // strOld is the dll key's current value. It is used as the dll name only when
                    // it ends in ".dll"; otherwise the device index selects the dll.
                    string strOld = (string)mIndexedData[keyBase];

                    //try to find the dll
                    if (!string.IsNullOrEmpty(strOld) &&
                        strOld.EndsWith(".dll")) {
                        //get the dllname
                        strdllname = (string)mIndexedData[keyBase];
                    } else {
                        strdllname = DefaultHandlerConfig.GetTheDHDLL(strDeviceIndex);
                    }

                    //get the template node for the selected template name
                    System.Xml.XmlNode objTemp = xmlManager.GetTemplateNode(strTemplateToClone, false);
                    //get keybase
                    System.Xml.XmlNode objKeyBaseNode = GetKeyBaseNode(objTemp);
                    // The keybase is cloned, rewritten and swapped into the template's
                    // configgroup, so ConstructKeyValueControl sees the dll-specific key. The swap
                    // happens only when configgroup is a direct child.
                    System.Xml.XmlNode objTempClone = objKeyBaseNode.Clone();

                    //replace the value & assign the cloned dll key with the values
                    objTempClone.InnerText = DefaultHandlerConfig.FormKeyBase(objKeyBaseNode.InnerText.ToString(), strdllname);
                    if (DefaultHandlerConfig.regAppDH.IsMatch(keyBase)) {
                        // Application keys get the selected node's parent text followed by '*'.
                        // This is the same application segment that RemoveExistingApplicationDH
                        // and AddNewApplicationDH build.
                        objTempClone.InnerText += treeView1.SelectedNode.Parent.Text + "*";
                    }

                    if (objTemp["configgroup"] != null)
                        objTemp["configgroup"].ReplaceChild(objTempClone, objKeyBaseNode);

                    //clear the dataView display
                    dgvWrapperControl.Rows.Clear();

                    ConstructKeyValueControl(objTemp);
                    DefaultHandlerConfig.bIsTemplateSelection = false;
                }
            }
        }
        private void RemoveExistingApplicationDH(string strdllkey, string strolddllname) {
            // Queues for deletion every item key of the selected application under the old dll.
            // Each key is the fixed DefaultHandler path, the dll name, "/", the application name
            // and '*', followed by the template item's key attribute. For example, dll "cam.dll",
            // application "Viewer" and item "Mode" give ".../DefaultHandler/cam.dll/Viewer*Mode".
            string strKeybase = strdllkey;
            //get the device index
            string strDeviceIndex = GetDeviceIndex(strKeybase);
            // The template name is stored under the dll key plus "/DefaultHandlerTemplate/" plus
            // the device name for the index.
            string keybase = strKeybase + "/DefaultHandlerTemplate/" + DefaultHandlerConfig.GetDeviceName(strDeviceIndex);
            //get template name from indexed data
            string strTemplateName = (string)mIndexedData[keybase];

            //if the dll name is exe, try to get the dll
            if (strolddllname.EndsWith(".exe", true, System.Globalization.CultureInfo.CurrentUICulture)) {
                // An .exe name, matched regardless of case, is replaced by the dll that the device
                // index maps to, because the keys are built from the dll name.
                strolddllname = DefaultHandlerConfig.GetTheDHDLL(strDeviceIndex);
            }

            string strdllname = strolddllname;

            //get the template node for the device
            System.Xml.XmlNode objTemp = xmlManager.GetTemplateNode(strTemplateName, false);
            string strAppName = treeView1.SelectedNode.Parent.Text;

            //explicitly remove all of the nodes associated with the app name
            //1. Get the key names
            string strkeybase = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + strdllname + "/" + strAppName + "*";
            foreach (System.Xml.XmlNode objconfigNodes in objTemp.ChildNodes) {
                if (objconfigNodes.Name == "configgroup") {
                    foreach (System.Xml.XmlNode objkeyNodes in objconfigNodes.ChildNodes) {
                        if (objkeyNodes.Name == "item") {
                            string attributekey = objkeyNodes.Attributes["key"].Value;
                            if (mIndexedData.ContainsKey(strkeybase + attributekey)) {
                                mIndexedData.Remove(strkeybase + attributekey);
                            }

                            // A key already queued in arrRemovedData is skipped, and mUserCfgData
                            // is then left as it is.
                            if (!arrRemovedData.Contains(strkeybase + attributekey)) {
                                arrRemovedData.Add(strkeybase + attributekey);
                                if (mUserCfgData.ContainsKey(strkeybase + attributekey)) { //remove the data from user cfg                            
                                    mUserCfgData.Remove(strkeybase + attributekey);
                                }
                            }
                        }
                    }
                }
            }
        }
        private void AddNewApplicationDH(string keyBase, string strDeviceIndex) {
            // Stages the template defaults for the selected application under the dll named by
            // keyBase's current value. For each template item, the text of its first "default"
            // child is written into both mIndexedData and mUserCfgData, overwriting existing
            // entries. Items without a default child are skipped. The keys have the same form as
            // in RemoveExistingApplicationDH.
            string templatedllkey = keyBase + "/DefaultHandlerTemplate/" + DefaultHandlerConfig.GetDeviceName(strDeviceIndex);
            string templateName = (string)mIndexedData[templatedllkey];

            string strdllname = (string)mIndexedData[keyBase];

            //get the template node for the device
            System.Xml.XmlNode objTemp = xmlManager.GetTemplateNode(templateName, false);
            string strAppName = treeView1.SelectedNode.Parent.Text;

            string strkeybase = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + strdllname + "/" + strAppName + "*";
            foreach (System.Xml.XmlNode objconfigNodes in objTemp.ChildNodes) {
                if (objconfigNodes.Name == "configgroup") {
                    //explicitly add all of the nodes associated with the app name
                    foreach (System.Xml.XmlNode objkeyNodes in objconfigNodes.ChildNodes) {
                        if (objkeyNodes.Name == "item") {
                            string attributekey = objkeyNodes.Attributes["key"].Value;
                            foreach (System.Xml.XmlNode objNodes in objkeyNodes.ChildNodes) {
                                if (objNodes.Name == "default") {
                                    string strdefaultValue = objNodes.InnerText;
                                    if (mIndexedData.ContainsKey(strkeybase + attributekey)) {
                                        mIndexedData[strkeybase + attributekey] = strdefaultValue;
                                    } else {
                                        mIndexedData.Add(strkeybase + attributekey, strdefaultValue);
                                    }

                                    if (mUserCfgData.ContainsKey(strkeybase + attributekey)) {
                                        mUserCfgData[strkeybase + attributekey] = strdefaultValue;
                                    } else {
                                        mUserCfgData.Add(strkeybase + attributekey, strdefaultValue);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get device index from the key base
        /// </summary>
        /// <param name="keyBase"></param>
        /// <returns></returns>
        private string GetDeviceIndex(string keyBase) {
            // Returns the text between the first '[' and ']' after "ButtonType[", so
            // "A/ButtonType[3]/B" gives "3". keyBase must contain "ButtonType[" and a later ']';
            // otherwise Substring receives a negative index.
            string strButtonType = keyBase.Substring(keyBase.IndexOf("ButtonType["));
            int startIndex = strButtonType.IndexOf("[") + 1;
            int endIndex = strButtonType.IndexOf("]");
            return strButtonType.Substring(startIndex, (endIndex - (startIndex)));
        }

        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e) {
            // Header cells report index -1 and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            DataGridView dgvyGridView = (DataGridView)sender;
            // After a combo box cell closes, the next cell entered becomes current and the flag is
            // cleared, so this happens once per close.
            if (bIsComboBoxCellClosed == true) {
                dgvyGridView.CurrentCell = dgvyGridView[e.ColumnIndex, e.RowIndex];
                bIsComboBoxCellClosed = false;
            }
        }


        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e) {
            // When the text-and-button control is shown, the click moves focus into its text box.
            if (txbtnControl.Visible)
                txbtnControl.textbox1.Focus();
        }


        /// <summary>
        /// Create the parent and child nodes along with index value
        /// </summary>
        /// <param name="objnode"></param>
        /// <param name="objtreenode"></param>
        /// <param name="NodeText"></param>
        /// <param name="intNodeIndex"></param>        
        private void ConstructNode(System.Xml.XmlNode objnode, TreeNode objtreenode, string NodeText, int intNodeIndex, bool blnUpdatehashtable, bool blnRegNew) {
            // Adds a BUTTONHANDLER node named from objnode's "name" element and tagged with
            // intNodeIndex. If objtreenode has a child whose text equals NodeText, the new node is
            // appended under that child. Otherwise it goes directly under objtreenode at an
            // ordered position. When blnUpdatehashtable is set, a formatted copy of objnode is
            // passed to UpdateIndexedHashtable.
            bool blnstate = false;
            string strname = objnode["name"].InnerText;
            TreeNodeCollection treenode = objtreenode.Nodes;
            foreach (TreeNode chidtn in treenode) {
                if (chidtn.Text == NodeText) {
                    TreeNode tnChild = new TreeNode();
                    TreeNodeTag tagChild = new TreeNodeTag();
                    tagChild.Type = NodeType.BUTTONHANDLER;
                    tagChild.DataIndex = intNodeIndex;
                    tnChild.Text = strname;
                    tnChild.Tag = tagChild;
                    tnChild.Name = strname;

                    chidtn.Nodes.Add(tnChild);
                    blnstate = true;

                    break;
                }
            }
            if (!blnstate) {
                TreeNode tnChild = new TreeNode();
                TreeNodeTag tagChild = new TreeNodeTag();
                tagChild.Type = NodeType.BUTTONHANDLER;
                tagChild.DataIndex = intNodeIndex;
                tnChild.Text = strname;
                tnChild.Tag = tagChild;
                tnChild.Name = strname;

                // Index 2 goes first and index 1 second, so the button order is 2, 1, 3 to 9; a
                // position past the last child adds at the end, other indexes outside 1 to 9 are
                // not added.
                if (objtreenode.Nodes.Count == 0 || objtreenode.Nodes.Count < intNodeIndex - 1) {
                    // For example, with children for indexes 2 and 1 present and intNodeIndex 3,
                    // Count 2 is not below 2, so the node is inserted at position 2. Index 5 would
                    // give 2 < 4, so that node is appended.
                    objtreenode.Nodes.Add(tnChild);
                } else if (intNodeIndex == 2) {
                    objtreenode.Nodes.Insert(0, tnChild);
                } else if (intNodeIndex == 1) {
                    objtreenode.Nodes.Insert(1, tnChild);
                } else if (intNodeIndex == 3) {
                    objtreenode.Nodes.Insert(2, tnChild);
                } else if (intNodeIndex == 4) {
                    objtreenode.Nodes.Insert(3, tnChild);
                } else if (intNodeIndex == 5) {
                    objtreenode.Nodes.Insert(4, tnChild);
                } else if (intNodeIndex == 6) {
                    objtreenode.Nodes.Insert(5, tnChild);
                } else if (intNodeIndex == 7) {
                    objtreenode.Nodes.Insert(6, tnChild);
                } else if (intNodeIndex == 8) {
                    objtreenode.Nodes.Insert(7, tnChild);
                } else if (intNodeIndex == 9) {
                    objtreenode.Nodes.Insert(8, tnChild);
                }

            }
            //these actions are for start up initialization only
            if (blnUpdatehashtable && (objtreenode != null)) {
                // The index passed on is the parent's DataIndex, not the one placed in the new
                // child's tag.
                intNodeIndex = ((TreeNodeTag)objtreenode.Tag).DataIndex;
                // NodeText is used as the dll name and the index as the data count for formatting
                // the keybase.
                System.Xml.XmlNode objclonenode = GetFormattedButtonNode(objnode, NodeText, intNodeIndex.ToString());
                if (objclonenode["configgroup"] != null) {
                    UpdateIndexedHashtable(objclonenode["configgroup"], objtreenode, intNodeIndex, blnRegNew);
                }
            }
        }

        //build the button handler template node to clone.
        private System.Xml.XmlNode GetButtonTemplateNode(int intindex, int intAppIndex) {
            // Returns null when no template name is indexed for intindex or no template node is
            // found. Passing empty dll and count values makes GetFormattedButtonNode take both
            // from the selected node's parent.
            System.Xml.XmlNode objtempnode = null;
            if (XMLMgr.mIndexTemplateNameData[intindex.ToString()] != null) {
                //get the button template node to clone
                objtempnode =
                    xmlManager.GetTemplateNode(objDHConfig.GetTemplateForAnApplication(intAppIndex, intindex), false);
            }
            System.Xml.XmlNode objCloneNode = null;
            if (objtempnode != null) {
                objCloneNode = GetFormattedButtonNode(objtempnode, "", "");
            }
            return objCloneNode;
        }

        /// <summary>
        /// Rewrites, in place, the keybase of the given template node by replacing "[###]/[###]"
        /// with "&lt;dll or application key&gt;/&lt;prefix&gt;", and returns the same node. With
        /// prefix "Viewer", the keybase "…/[###]/[###]*…" becomes "…/cam.dll/Viewer*…". With an
        /// empty prefix, the pattern including '*' is replaced, which gives "…/cam.dll/…".
        /// </summary>
        internal System.Xml.XmlNode GetFormattedButtonNode(System.Xml.XPath.IXPathNavigable objtempnode, string strdllname, string strDataCount) {
            int intDataIndex;
            Debug.Assert(objtempnode != null);
            System.Xml.XmlNode objtempXmlNode = (System.Xml.XmlNode)objtempnode;

            //get the object node of the key base "configgroup/keybase"
            System.Xml.XmlNode objKeyBase = GetKeyBaseNode(objtempXmlNode);
            string strformattedValue = objKeyBase.InnerText;

            if (string.IsNullOrEmpty(strdllname)) {
                strdllname = treeView1.SelectedNode.Parent.Text;
            }

            // An .exe name is looked up by value in mIndexedData, ignoring case, to find the
            // application key that holds it.
            if (strdllname.EndsWith(".exe", true, System.Globalization.CultureInfo.CurrentUICulture)) {
                foreach (DictionaryEntry item in mIndexedData) {
                    if (string.Compare((string)item.Value, strdllname, true) == 0) {
                        if (((string)item.Key).Contains("Application[")) {
                            strdllname = (string)item.Key;
                            break;
                        } else if (DefaultHandlerConfig.regAppDH.IsMatch((string)item.Key)) {
                            strdllname = (string)item.Key;
                            strdllname = "[" + strDataCount.ToString() + "]";
                            break;
                        }
                    }
                }
            }

            // A name not ending in .dll must contain '['. Everything from the first '[' onward is
            // kept, and APPLICATION is put in front.
            if (!strdllname.EndsWith(".dll", true, System.Globalization.CultureInfo.CurrentUICulture)) {
                strdllname = strdllname.Substring(strdllname.IndexOf("["), strdllname.Length - strdllname.IndexOf("["));
                strdllname = APPLICATION + strdllname;
            }

            string strkeyname;
            if (string.IsNullOrEmpty(strDataCount)) {
                // With no data count, the index comes from the tag of the selected node's parent.
                intDataIndex = ((TreeNodeTag)treeView1.SelectedNode.Parent.Tag).DataIndex;
            } else {
                intDataIndex = int.Parse(strDataCount);
            }

            //Retrieve the "Prefix" Node to obtain appname            
            System.Xml.XmlNode objclonenode = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
            string strkeybase = GetKeyBaseNode(objclonenode).InnerText;
            // The application template's keybase, with "..." replaced by the index and trailing
            // '/' removed, is the key whose value is the prefix.
            strkeybase = strkeybase.Replace("...", intDataIndex.ToString()).TrimEnd("/".ToCharArray());

            string prefix = "";
            if (mIndexedData[strkeybase] != null) {
                prefix = mIndexedData[strkeybase].ToString();
            }

            strkeyname = strdllname + "/" + prefix;
            if (!string.IsNullOrEmpty(prefix)) {
                strformattedValue = strformattedValue.Replace("[###]/[###]", strkeyname);
            } else {
                strformattedValue = strformattedValue.Replace("[###]/[###]*", strkeyname);
            }

            System.Xml.XmlNode objclonekeybasenode = objKeyBase.Clone();
            objclonekeybasenode.InnerText = strformattedValue;

            if (objtempXmlNode["configgroup"] != null)
                objtempXmlNode["configgroup"].ReplaceChild(objclonekeybasenode, objKeyBase);

            return objtempXmlNode;
        }

        //retrieve the keybase node from the passed in node
        internal System.Xml.XmlNode GetKeyBaseNode(System.Xml.XPath.IXPathNavigable objtempnode) {
            // Returns the "keybase" element of the first child named configgroup, ignoring case.
            // It returns null for null input, a node without children, no configgroup, or a
            // configgroup without keybase. Later configgroup children are never examined.
            System.Xml.XmlNode objtempXmlNode = (System.Xml.XmlNode)objtempnode;
            System.Xml.XmlNode objkeybaseNode = null;
            if (objtempXmlNode != null && objtempXmlNode.HasChildNodes) {
                for (int intc = 0; intc < objtempXmlNode.ChildNodes.Count; intc++) {
                    System.Xml.XmlNode objnodeTemp = objtempXmlNode.ChildNodes[intc];
                    if (string.Compare(objnodeTemp.Name, "configgroup", true) == 0) {
                        if (objnodeTemp["keybase"] == null)
                            break;

                        objkeybaseNode = objnodeTemp["keybase"];
                        break;
                    }
                }
            }
            return objkeybaseNode;
        }
        /// <summary>
        /// Process the data in the machine and display both datagridcontrol and
        /// the treeviewControl 
        /// </summary>
        /// <param name="objButtonNode"></param>
        /// <param name="TagNode"></param>
        /// <param name="intDataIndex">this is to display the parent and child node with index number</param>
        /// <param name="blnUpdatehashtable"></param>
        /// <param name="blnRegNew"></param>
        private void DisplayDefaultHandlerData(System.Xml.XmlNode objButtonNode, TreeNode TagNode, int intDataIndex, bool blnUpdatehashtable, bool blnRegNew) {
            // Does nothing unless objButtonNode has a keybase. mIndexedData must hold the keybase
            // with "..." replaced by intDataIndex, because its value is read as the dll name.
            if (objButtonNode["keybase"] != null) {
                string keybase = objButtonNode["keybase"].InnerText;
                keybase = keybase.Replace("...", intDataIndex.ToString());
                string strdllname = mIndexedData[keybase].ToString();
                strdllname += "/";
                // The loop below removes entries from mIndexedData, and a Hashtable cannot be
                // changed while it is being enumerated, so it iterates a copy. The same copy,
                // taken before the removals, is also what DisplayHandlerApplicationNodes receives.
                System.Collections.Hashtable objtemphashtable = (System.Collections.Hashtable)mIndexedData.Clone();
                if (TagNode.Nodes.Count > 0) {
                    foreach (TreeNode chieldtreenode in TagNode.Nodes) {
                        string appName = chieldtreenode.Text;
                        // keyProp is the keybase without its last segment. Its application path
                        // comes from mAppData when that holds a non-empty value, and otherwise
                        // from mIndexedData.
                        string keyProp = keybase.Substring(0, keybase.LastIndexOf("/")).Replace("...", intDataIndex.ToString());
                        string appPath = "";
                        if (mAppData[keyProp] != null && !string.IsNullOrEmpty(mAppData[keyProp].ToString())) {
                            appPath = mAppData[keyProp].ToString();
                        } else {
                            appPath = mIndexedData[keyProp].ToString();
                        }
                        foreach (DictionaryEntry objDictentry in objtemphashtable) {
                            // Any key containing both the child's name and the application path is
                            // dropped from both tables and queued once for deletion.
                            if (objDictentry.Key.ToString().Contains(appName) &&
                                    objDictentry.Key.ToString().Contains(appPath)) {
                                mUserCfgData.Remove(objDictentry.Key);
                                mIndexedData.Remove(objDictentry.Key);
                                if (!arrRemovedData.Contains(objDictentry.Key))
                                    arrRemovedData.Add(objDictentry.Key);
                            }
                        }
                    }
                    // The old children are cleared so DisplayHandlerApplicationNodes can add them
                    // again.
                    TagNode.Nodes.Clear();
                }
                DisplayHandlerApplicationNodes(objtemphashtable, strdllname, keybase, TagNode, blnUpdatehashtable, blnRegNew);
            }
        }

        public void DisplayButtonDll(DataGridViewRow dgRow, TreeView treeView1, bool blnRegNew) {


            // The second cell's Tag holds the row's XmlNode. Only the row whose key attribute is
            // "Prefix" triggers a rebuild.
            System.Xml.XmlNode objch = (System.Xml.XmlNode)dgRow.Cells[1].Tag;
            if (objch.Attributes["key"] != null && (objch.Attributes["key"].Value.ToString() == "Prefix".ToString())) {
                int intDataIndex = ((TreeNodeTag)treeView1.SelectedNode.Tag).DataIndex;
                System.Xml.XmlNode objGroupNode = objch.ParentNode;
                // The item's parent is its group, and the group's parent must be a "section"
                // element, whose DefaultHandlerData child drives the rebuild.
                if (objGroupNode.ParentNode != null && objGroupNode.ParentNode.Name == "section") {
                    System.Xml.XmlNode objParentNode = objGroupNode.ParentNode;
                    DisplayDefaultHandlerData(objParentNode["DefaultHandlerData"], treeView1.SelectedNode, intDataIndex,
                                                 true, blnRegNew);
                }
            }
        }

        private void GetDefaultHandlerList() {
            // The result is kept in objDefaultHandlersList.
            objDefaultHandlersList = FillListControlDataSource();
        }

        /// <summary>
        /// Builds AddValue pairs, each holding a child's text and its config key, for the children
        /// of the first node named strDefaultHandlerParentName. The search includes all tree
        /// levels.
        /// </summary>
        private ArrayList FillListControlDataSource() {
            ArrayList arrTemp = new ArrayList();
            string strPrefix = "";
            string strDHName = "";
            TreeNode DHTreenode = null;
            TreeNode[] arrTreeNodes = treeView1.Nodes.Find(strDefaultHandlerParentName, true);
            if (arrTreeNodes.Length > 0)
                DHTreenode = arrTreeNodes[0];


            System.Xml.XmlNode objNode = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
            for (int intCount = 0; intCount < objNode.ChildNodes.Count; intCount++) {
                System.Xml.XmlNode objtemp = objNode.ChildNodes[intCount];
                if (string.Compare(objtemp.Name, "configgroup", true) == 0) {
                    for (int intIndex = 0; intIndex < objtemp.ChildNodes.Count; intIndex++) {
                        System.Xml.XmlNode objAttrNode = objtemp.ChildNodes[intIndex];
                        // If several Prefix elements exist, the last one found sets strPrefix.
                        if (objAttrNode["Prefix"] != null) {
                            strPrefix = objAttrNode["Prefix"]["value"].InnerText.Trim();
                        }
                    }
                }
            }
            //extract only the prefix
            strPrefix = strPrefix.Substring(0, strPrefix.LastIndexOf("/") + 1);

            foreach (TreeNode lv2nodes in DHTreenode.Nodes) {
                strDHName = lv2nodes.Text;
                Regex regExpNumeric = new Regex("[0-9]+");
                Match mMatch = regExpNumeric.Match(strDHName);

                // Each child's text must contain a digit. The first run of digits becomes the
                // handler index, so "Handler 3" gives "DefaultHandler[3]", and "0" gives plain
                // "DefaultHandler".
                string strCaptures = mMatch.Captures[0].Value;
                if (string.Compare(strCaptures, "0", true) == 0) {
                    strDHName = "DefaultHandler";
                } else {
                    strDHName = "DefaultHandler" + "[...]".Replace("...", strCaptures);
                }
                arrTemp.Add(new AddValue(lv2nodes.Text.Trim(), strPrefix + strDHName.Trim()));
            }
            return arrTemp;
        }


    }
}
