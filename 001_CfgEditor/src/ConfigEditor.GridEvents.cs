/*
 * Handles the editor form's grid, button and overlay events. Each grid cell's Tag holds an XML
 * item node, and most methods work out the item's type, default, range and description from it
 * through xmlManager. Edits are checked by ValidateCellValue, which marks bad rows through
 * ErrorText. ValidateGridCellValue then stores accepted values in mUserCfgData (pending writes)
 * and mIndexedData. SaveChanges writes the pending data through ConfigManager only when no grid
 * row carries an error. Every grid event first sets the shared dgvWrapperControl to its sender,
 * and the row helpers read rows from that grid, so it must be set before they are called.
 */
namespace CfgEditor
{
    using CfgEditor.Interop;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Xml;

    public partial class ConfigEditor : Form
    {
        /// <summary>
        /// Adds a pending entry only when the key is not already pending, so an existing pending
        /// value is never overwritten; Apply is enabled only when something was actually added.
        /// </summary>
        private void AddNewEntries(string newKey, string defaultValue)
        {
            if (!mUserCfgData.ContainsKey(newKey))
            {
                mUserCfgData.Add(newKey, defaultValue);
                BtnApply.Enabled = true;
            }
        }

        /// <summary>
        /// Each plugin value is passed through ToString, so every value in the table must be
        /// non-null; keys already pending keep their current values.
        /// </summary>
        private void AddNewPluginEntries(System.Collections.Hashtable newPluginData)
        {
            foreach (string key in newPluginData.Keys)
            {
                AddNewEntries(key, newPluginData[key].ToString());
            }
        }

        /// <summary>
        /// Only a successful save disables Apply and reloads the cached CfgMgr.CfgData. After a
        /// failed save, Apply stays enabled and the pending tables are kept.
        /// </summary>
        private void BtnApply_Click(object sender, EventArgs e)
        {
            if (SaveChanges())
            {
                BtnApply.Enabled = false;
                // The cached table is emptied before ConfigManager.GetCfgData is called to reload
                // it from the saved config.
                CfgMgr.CfgData.Clear();
                ConfigManager.GetCfgData();
                // Clearing this flag stops EnableApplyButton(false) from forcing OK and Apply back
                // on after the save.
                blnRestoreDefaultLastKnown = false;
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The flag is cleared before Close, so any check of it while the form closes sees
            // false.
            promptConfirmExit = false;
            base.Close();
        }

        /// <summary>
        /// Unlike Apply, OK also empties the indexed data, the indexed defaults and mAppData before
        /// closing. If the save fails, the form stays open with every table intact.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (SaveChanges())
            {
                promptConfirmExit = false;
                mUserCfgData.Clear();
                DefaultHandlerConfig.tempCfgData.Clear();
                arrRemovedData.Clear();
                mIndexedData.Clear();
                XMLMgr.mIndexedDefaults.Clear();
                mAppData.Clear();
                base.Close();
            }
        }

        private void comboControl_DropDownClosed(object sender, EventArgs e)
        {
            bIsComboBoxCellClosed = true;
            // The handler removes itself after it fires once; dataGridView1_EditingControlShowing
            // adds it again each time a combo editor is shown.
            comboControl.DropDownClosed -= comboControl_DropDownClosed;
        }

        private void ConfigEditor_SizeChanged(object sender, EventArgs e)
        {
            // The overlay is placed in pixel coordinates of the current cell, so it has to be
            // moved again whenever the form is resized.
            RenderTextButtonControl();
        }

        /// <summary>
        /// FILE, DIRECTORY and RANGEPAIR cells are edited through the txbtnControl overlay, a text
        /// box with a "..." button placed over the cell. Every other type uses the grid's own
        /// editor. PREFIX cells only load the default handler list first.
        /// </summary>
        private void dataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            dgvWrapperControl = (DataGridView) sender;
            // The overlay is added to a grid's Controls only once, so repeated edits in the same
            // grid do not add it again.
            if (!dgvWrapperControl.Controls.Contains(txbtnControl))
            {
                dgvWrapperControl.Controls.Add(txbtnControl);
            }
            txbtnControl.dataGridView = dgvWrapperControl;
            ITEM_TYPE cellControlType = GetCellControlType(e.RowIndex);
            if (ITEM_TYPE.PREFIX == cellControlType)
            {
                GetDefaultHandlerList();
            }
            if ((ITEM_TYPE.FILE == cellControlType) || ((ITEM_TYPE.DIRECTORY == cellControlType) || (ITEM_TYPE.RANGEPAIR == cellControlType)))
            {
                // The overlay starts with the cell's current text; dataGridView1_CellEndEdit
                // copies the overlay text back into the cell.
                txbtnControl.Text = (string) dgvWrapperControl.CurrentCell.Value;
                txbtnControl.ButtonText = "...";
                txbtnControl.Visible = true;
                RenderTextButtonControl();
                if (ITEM_TYPE.DIRECTORY == cellControlType)
                {
                    txbtnControl.Dialog = DialogType.FolderBrowser;
                }
                else if (ITEM_TYPE.FILE == cellControlType)
                {
                    string innerText;
                    // The cell's Tag is the item's XML node. Its "file" child may have a nameonly
                    // attribute, and when that attribute is absent the text "True"
                    // (true.ToString()) is used.
                    XmlNode tag = (XmlNode) dgvWrapperControl.CurrentCell.Tag;
                    if (tag["file"].Attributes["nameonly"] != null)
                    {
                        innerText = tag["file"].Attributes["nameonly"].Value.ToString();
                    }
                    else
                    {
                        innerText = true.ToString();
                    }
                    NodeType type;
                    // The default handler grid is recognised by its control name and is always
                    // treated as DEFAULTDATA. Any other grid takes its node type from the tree
                    // node that is currently selected.
                    if (dgvWrapperControl.Name == "dgvDefaultHanlderConfig")
                    {
                        type = NodeType.DEFAULTDATA;
                    }
                    else
                    {
                        type = ((TreeNodeTag) treeView1.SelectedNode.Tag).Type;
                    }
                    // For APPLICATION nodes, dgvWrapperControl is pointed back at dataGridView1
                    // and the overlay is placed again over that grid's current cell.
                    if (type == NodeType.APPLICATION)
                    {
                        dgvWrapperControl = dataGridView1;
                        RenderTextButtonControl();
                    }
                    txbtnControl.Dialog = DialogType.OpenFileDialog;
                    // FileFullPath receives the nameonly text worked out above, not the cell's
                    // value.
                    txbtnControl.FileFullPath = innerText;
                }
                else if (ITEM_TYPE.RANGEPAIR == cellControlType)
                {
                    txbtnControl.Dialog = DialogType.RangePair;
                }
            }
        }

        /// <summary>
        /// Copies the overlay's trimmed text back into the grid when the edit ends. This is skipped
        /// entirely while a restore-defaults or last-settings action is running, or when no tree
        /// node is selected.
        /// </summary>
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            dgvWrapperControl = (DataGridView) sender;
            txbtnControl.dataGridView = dgvWrapperControl;
            if (!blnLastSettingClicked && !blnRestoreDefaultClicked)
            {
                TreeNode selectedNode = treeView1.SelectedNode;
                if (selectedNode != null)
                {
                    ITEM_TYPE cellControlType = GetCellControlType(e.RowIndex);
                    if ((ITEM_TYPE.RANGEPAIR == cellControlType) || (ITEM_TYPE.DIRECTORY == cellControlType))
                    {
                        if (dgvWrapperControl.CurrentCell != null)
                        {
                            // For RANGEPAIR and DIRECTORY cells the text goes into the current
                            // cell, which may be null once the grid has lost its current cell.
                            dgvWrapperControl.CurrentCell.Value = txbtnControl.Text.Trim();
                        }
                        txbtnControl.Visible = false;
                    }
                    if ((ITEM_TYPE.FILE == cellControlType) && (dgvWrapperControl.CurrentRow != null))
                    {
                        // For FILE cells the text always goes into column 1 of the current row,
                        // whichever cell is current.
                        dgvWrapperControl.CurrentRow.Cells[1].Value = txbtnControl.Text.Trim();
                        txbtnControl.Visible = false;
                    }
                }
            }
        }

        private void dataGridView1_CellStateChanged(object sender, EventArgs e)
        {
            dgvWrapperControl = (DataGridView) sender;
            // CurrentCellAddress.Y is -1 when the grid has no current cell, and in that case the
            // visibility check is skipped.
            int rowIndex = ((DataGridView) sender).CurrentCellAddress.Y;
            if (rowIndex >= 0)
            {
                XmlNode tag = (XmlNode) dgvWrapperControl.Rows[rowIndex].Cells[Value.Index].Tag;
                // Checkvisibility receives the parent of the row's item node, that is the element
                // that contains the item.
                Checkvisibility(tag.ParentNode);
            }
        }

        /// <summary>
        /// Responds to a value change. Barcode plugin keys are handled first, then default handler
        /// template keys, and then, outside template selection, the value is validated and
        /// recorded. Any exception is shown in a message box rather than thrown.
        /// </summary>
        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // IsApplicationNameReverted swallows exactly one change event, the one raised by the
            // revert itself, and then clears itself.
            if (IsApplicationNameReverted)
            {
                IsApplicationNameReverted = false;
            }
            else
            {
                DataGridView view = (DataGridView) sender;
                dgvWrapperControl = (DataGridView) sender;
                string strKey = string.Empty;
                try
                {
                    BarcodeSymbologies symbologies = BarcodeSymbologies.InitializeBarcodeSymbologies();
                    if (symbologies.IsIntermecPlugin)
                    {
                        // _bIsCellValueReset swallows one change event in the same way. The early
                        // returns in this try block also skip the reset of
                        // IsApplicationNameModified at the end.
                        if (_bIsCellValueReset)
                        {
                            _bIsCellValueReset = false;
                            return;
                        }
                        if ((view.CurrentCell != null) && (view.CurrentCell.Tag != null))
                        {
                            DataGridViewRow row = view.Rows[e.RowIndex];
                            strKey = row.Cells[Key.Index].Tag.ToString();
                            string cellValue = "";
                            if (row.Cells[Value.Index].Value != null)
                            {
                                cellValue = row.Cells[Value.Index].Value.ToString().Trim();
                            }
                            if (strKey.Contains("/Symbology/"))
                            {
                                // Symbology cells show a display text; ComboEntryValue maps it
                                // back to the stored entry value. Only a numeric value is sent to
                                // UpdateBarcodePluginSymbology, and a false result ends the
                                // handler before validation.
                                cellValue = ComboEntryValue(row.Cells[Value.Index], cellValue);
                                int symbologyId;
                                if (int.TryParse(cellValue, out symbologyId) && !UpdateBarcodePluginSymbology(strKey, cellValue))
                                {
                                    return;
                                }
                            }
                            else if (strKey.Contains("BC-ScanTypes"))
                            {
                                // The checked list cell keeps its stored value in OrignalValue,
                                // which can differ from the text it displays.
                                cellValue = ((DataGridViewCheckedListbox) row.Cells[Value.Index]).OrignalValue;
                                if (cellValue != null)
                                {
                                    UpdateBarcodeDefaultHandlerSymbology(strKey, cellValue);
                                }
                            }
                        }
                    }
                    if ((view.CurrentCell != null) && (view.CurrentCell.Tag != null))
                    {
                        DataGridViewRow changedRow = view.Rows[e.RowIndex];
                        strKey = changedRow.Cells[Key.Index].Tag.ToString();
                        string newValue = "";
                        if (changedRow.Cells[Value.Index].Value != null)
                        {
                            newValue = changedRow.Cells[Value.Index].Value.ToString().Trim();
                        }
                        // Template keys, and default handler keys while a template is being
                        // selected, are passed to objDHConfig together with the value in row 0 of
                        // the edited column.
                        if (strKey.Contains("DefaultHandlerTemplate") || ((DefaultHandlerConfig.regDH.IsMatch(strKey) || DefaultHandlerConfig.regAppDH.IsMatch(strKey)) && DefaultHandlerConfig.bIsTemplateSelection))
                        {
                            string strCfgValue = dgvWrapperControl[e.ColumnIndex, 0].Value.ToString();
                            objDHConfig.UpdateDefaultHandlers(strKey, newValue, strCfgValue);
                        }
                    }
                    // While a template selection is in progress, validation and recording are
                    // skipped, so template-driven changes are not added to the pending data here.
                    if (!DefaultHandlerConfig.bIsTemplateSelection)
                    {
                        if (!blnLastSettingClicked && !blnRestoreDefaultClicked)
                        {
                            blnRestoredDefault = false;
                            // ValidateGridCellValue both validates the cell and records it in
                            // mUserCfgData and mIndexedData.
                            ValidateGridCellValue(e.ColumnIndex, e.RowIndex);
                            if (e.RowIndex >= 0)
                            {
                                XmlNode tag = (XmlNode) view.Rows[e.RowIndex].Cells[Value.Index].Tag;
                                Checkvisibility(tag.ParentNode);
                            }
                        }
                        CheckForDefaultHandlerTemplateChange(strKey);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Resources.IDS_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                IsApplicationNameModified = false;
            }
        }

        /// <summary>
        /// Sets bIsColHeaderClicked so that, for APPLICATION nodes, ValidateGridCellValue skips
        /// ModifyApplicationName once and records the value instead; ValidateGridCellValue clears
        /// the flag again.
        /// </summary>
        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            dgvWrapperControl = (DataGridView) sender;
            DataGridViewCell currentCell = ((DataGridView) sender).CurrentCell;
            bIsColHeaderClicked = true;
            ValidateGridCellValue(currentCell.ColumnIndex, currentCell.RowIndex);
        }

        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            dgvWrapperControl = (DataGridView) sender;
            // The exact runtime type is compared, so a subclass of either editing control is not
            // hooked.
            if (e.Control.GetType() == typeof(System.Windows.Forms.DataGridViewTextBoxEditingControl))
            {
                TextBox control = (TextBox) e.Control;
                // Text and combo editors both report to tb_TextChanged, which enables Apply as
                // soon as the editor's value differs from the stored cell value.
                control.TextChanged += tb_TextChanged;
            }
            else if (e.Control.GetType() == typeof(DataGridViewComboBoxEditingControl))
            {
                ComboBox box;
                box = (ComboBox)e.Control;
                // Mono's combo editor starts on its first entry; the cell's own value is chosen.
                if (dgvWrapperControl.CurrentCell.Value != null)
                {
                    // ComboEntryValue turns the cell's value into an entry value before it is used
                    // as the combo's SelectedValue.
                    box.SelectedValue = ComboEntryValue(dgvWrapperControl.CurrentCell, dgvWrapperControl.CurrentCell.Value.ToString());
                }
                box.SelectedValueChanged += tb_TextChanged;
                // comboControl is kept so that comboControl_DropDownClosed can set
                // bIsComboBoxCellClosed and then unhook itself.
                comboControl = e.Control as DataGridViewComboBoxEditingControl;
                if (comboControl != null)
                {
                    comboControl.DropDownClosed += comboControl_DropDownClosed;
                }
            }
        }

        /// <summary>
        /// Fills the description box for the entered row: a bold default line, a bold range line
        /// for INTEGER items only, then the description heading and the item's description text.
        /// </summary>
        private void dataGridView1_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            dgvWrapperControl = (DataGridView) sender;
            rtbxKeyDescription.Clear();
            rtbxKeyDescription.DeselectAll();
            rtbxKeyDescription.SelectionFont = new Font(rtbxKeyDescription.SelectionFont, FontStyle.Bold);
            // The default is shown through GetDefaultValue, so list items show display names
            // rather than stored values.
            rtbxKeyDescription.AppendText(string.Format(Resources.IDS_ITEMDESC_DEFAULT_FORMAT, GetDefaultValue(e.RowIndex)));
            rtbxKeyDescription.AppendText("\n");
            string strDescription = string.Empty;
            ITEM_TYPE cellControlType = GetCellControlType(e.RowIndex);
            if (cellControlType == ITEM_TYPE.INTEGER)
            {
                long min;
                long max;
                GetIntegerMinMaxValue(e.RowIndex, out min, out max);
                rtbxKeyDescription.SelectionFont = new Font(rtbxKeyDescription.SelectionFont, FontStyle.Bold);
                rtbxKeyDescription.AppendText(string.Format(Resources.IDS_ITEMDESC_RANGE_FORMAT, min, max));
                rtbxKeyDescription.AppendText("\n");
                rtbxKeyDescription.SelectionFont = new Font(rtbxKeyDescription.SelectionFont, FontStyle.Bold);
                rtbxKeyDescription.AppendText(Resources.IDS_ITEMDESC_DESCRIPTION);
                rtbxKeyDescription.AppendText("\n");
                // Spaces after each newline and all tabs are removed, so indented XML text lines
                // up. For example "One\n    two\t" becomes "One\ntwo".
                string replacement = Regex.Replace(GetItemDescription(e.RowIndex).Trim(), @"\n\x20+", "\n");
                strDescription = replacement.Replace("\t", "");
                rtbxKeyDescription.AppendText(strDescription);
            }
            else
            {
                rtbxKeyDescription.SelectionFont = new Font(rtbxKeyDescription.SelectionFont, FontStyle.Bold);
                rtbxKeyDescription.AppendText(Resources.IDS_ITEMDESC_DESCRIPTION);
                rtbxKeyDescription.AppendText("\n");
                string description = Regex.Replace(GetItemDescription(e.RowIndex).Trim(), @"\n\x20+", "\n");
                strDescription = description.Replace("\t", "");
                rtbxKeyDescription.AppendText(strDescription);
            }
        }

        private void dataGridView1_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling moves the current cell, so the overlay is placed over it again.
            dgvWrapperControl = (DataGridView) sender;
            RenderTextButtonControl();
        }

        /// <summary>
        /// Returns true on the first grid that reports an error. The two default handler grids are
        /// checked only when the previous tree node is null or is neither LOOPBACKDATA nor
        /// APPLICATION.
        /// </summary>
        private bool DoesErrorExits()
        {
            bool flag = false;
            flag = VerifyDataGridViewErrors(dataGridView1);
            if (flag)
            {
                return flag;
            }
            if ((m_prevSelTreeNode == null) || ((((TreeNodeTag) m_prevSelTreeNode.Tag).Type != NodeType.LOOPBACKDATA) && (((TreeNodeTag) m_prevSelTreeNode.Tag).Type != NodeType.APPLICATION)))
            {
                flag = VerifyDataGridViewErrors(objDefaultHandlerCntrl.dgvDefaultHanlderConfig);
                if (!flag)
                {
                    flag = VerifyDataGridViewErrors(objDefaultHandlerCntrl.dgvDefaultHandlerParameters);
                }
            }
            return flag;
        }

        /// <summary>
        /// With enable true, Apply is turned on, but an APPLICATION node turns both Apply and OK
        /// off. With false, Apply is turned off only when nothing is pending. A pending restore of
        /// last known defaults then forces OK and Apply on either way.
        /// </summary>
        private void EnableApplyButton(bool enable)
        {
            if (enable)
            {
                BtnApply.Enabled = true;
                TreeNode selectedNode = treeView1.SelectedNode;
                if (((TreeNodeTag) selectedNode.Tag).Type == NodeType.APPLICATION)
                {
                    BtnApply.Enabled = false;
                    BtnOK.Enabled = false;
                }
            }
            else
            {
                if (mUserCfgData.Count == 0)
                {
                    BtnApply.Enabled = false;
                }
                if (blnRestoreDefaultLastKnown)
                {
                    BtnOK.Enabled = BtnApply.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The whole config is read into a new table on every call. The trimmed key is looked up,
        /// and a missing key returns "" with isNew set to true. For example, " Port " is looked up
        /// as "Port". The stored value must be non-null because ToString is called on it.
        /// </summary>
        private string getCfgValue(string KeyBase, out bool isNew)
        {
            isNew = false;
            string cfgValue = "";
            System.Collections.Hashtable cfgData = new System.Collections.Hashtable();
            KeyBase = KeyBase.Trim();
            ConfigManager.ReadConfig(ref cfgData);
            if (cfgData.ContainsKey(KeyBase))
            {
                cfgValue = cfgData[KeyBase].ToString();
            }
            else
            {
                isNew = true;
            }
            return cfgValue.Trim();
        }

        /// <summary>
        /// Returns the default as the user sees it. For list types (VALUES, VIRTUALKEY, CAMERA,
        /// COMPORT) each comma-separated stored default is matched, ignoring case, against the
        /// list's stored values. The matched display texts are then joined with commas in list
        /// order.
        /// </summary>
        private string GetDefaultValue(int rowIndex)
        {
            string strNA = Resources.IDS_DEFAULTUNAVAIL;
            string defaultValue = string.Empty;
            DataGridViewCell cell = dgvWrapperControl.Rows[rowIndex].Cells[Value.Index];
            if (cell != null)
            {
                XmlNode item = (XmlNode) cell.Tag;
                strNA = xmlManager.GetItemDefaultValue(item);
                ITEM_TYPE itemType = xmlManager.GetITEMType(item);
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                switch (itemType)
                {
                    // Friendly name, plugin and any type without a list show the raw default text.
                    case ITEM_TYPE.FRIENDLYNAME:
                    case ITEM_TYPE.PLUGIN:
                        defaultValue = strNA;
                        break;

                    case ITEM_TYPE.VALUES:
                    {
                        // Each child of the "values" element that has a value attribute becomes
                        // one display/value pair; children without that attribute are skipped.
                        XmlNode valuesNode = item["values"];
                        for (int i = 0; i < valuesNode.ChildNodes.Count; i++)
                        {
                            XmlNode valueNode = valuesNode.ChildNodes[i];
                            XmlAttributeCollection attributes = valueNode.Attributes;
                            if ((attributes != null) && (attributes["value"] != null))
                            {
                                list.Add(new AddValue(valueNode.InnerText.Trim(), attributes["value"].Value.Trim()));
                            }
                        }
                        break;
                    }
                    case ITEM_TYPE.VIRTUALKEY:
                        list = GetVirtualKeys();
                        break;

                    case ITEM_TYPE.CAMERA:
                        list = Misc.GetImageDevices();
                        break;

                    case ITEM_TYPE.COMPORT:
                    {
                        bool returnNumber = false;
                        // The isNumeric attribute is compared with TRUE ignoring case, and
                        // Misc.GetComPorts receives the result.
                        if (((item["comport"].Attributes != null) && (item["comport"].Attributes["isNumeric"] != null)) && (string.Compare(item["comport"].Attributes["isNumeric"].Value, TRUE, true) == 0))
                        {
                            returnNumber = true;
                        }
                        list = Misc.GetComPorts(returnNumber);
                        // COMPORT starts from the raw default text, so it is kept when no port
                        // matches. VALUES, VIRTUALKEY and CAMERA start from an empty string, so an
                        // unmatched default shows as empty.
                        defaultValue = strNA;
                        break;
                    }
                    default:
                        defaultValue = strNA;
                        break;
                }
                if (list.Count > 0)
                {
                    // Empty parts are dropped and each part is trimmed before the comparison.
                    string[] defaultValues = strNA.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    bool bDisplayFound = false;
                    for (int listIndex = 0; listIndex < list.Count; listIndex++)
                    {
                        AddValue addValue = (AddValue) list[listIndex];
                        for (int valueIndex = 0; valueIndex < defaultValues.Length; valueIndex++)
                        {
                            if (string.Compare(addValue.Value, defaultValues[valueIndex].Trim(), true) == 0)
                            {
                                // With the default "65,66" and the virtual key list, entries "65"
                                // and "66" match and the result is "VK_A,VK_B".
                                defaultValue = (bDisplayFound ? defaultValue + "," : string.Empty) + addValue.Display;
                                bDisplayFound = true;
                                break;
                            }
                        }
                    }
                }
            }
            return defaultValue;
        }

        private string GetItemDescription(int rowIndex)
        {
            string strItemDesc = Resources.IDS_DESCUNAVAIL;
            DataGridViewCell cell = dgvWrapperControl.Rows[rowIndex].Cells[Value.Index];
            if (cell != null)
            {
                XmlNode item = (XmlNode) cell.Tag;
                strItemDesc = xmlManager.GetItemDescription(item);
            }
            return strItemDesc;
        }

        /// <summary>
        /// Always returns true. Both bounds stay 0 when the cell is null; otherwise xmlManager
        /// reads them from the item node.
        /// </summary>
        private bool GetIntegerMinMaxValue(int rowIndex, out long min, out long max)
        {
            min = max = 0L;
            DataGridViewCell cell = dgvWrapperControl.Rows[rowIndex].Cells[Value.Index];
            if (cell != null)
            {
                XmlNode item = (XmlNode) cell.Tag;
                xmlManager.GetMinMaxValue(item, out min, out max);
            }
            return true;
        }

        /// <summary>
        /// The item type comes from the XML node in the row's value cell and is UNKNOWN when the
        /// cell is null.
        /// </summary>
        private ITEM_TYPE GetCellControlType(int rowIndex)
        {
            ITEM_TYPE itemType = ITEM_TYPE.UNKNOWN;
            DataGridViewCell cell = dgvWrapperControl.Rows[rowIndex].Cells[Value.Index];
            if (cell != null)
            {
                XmlNode item = (XmlNode) cell.Tag;
                itemType = xmlManager.GetITEMType(item);
            }
            return itemType;
        }

        /// <summary>
        /// Builds the list of virtual keys offered for VIRTUALKEY items from the digit keys D0–D9,
        /// the letter keys A–Z and the function keys F1–F12. Every other Keys name is skipped.
        /// </summary>
        private System.Collections.ArrayList GetVirtualKeys()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (string name in Enum.GetNames(typeof(Keys)))
            {
                Keys key = (Keys) Enum.Parse(typeof(Keys), name, false);
                if ((((key < Keys.D0) || (key > Keys.D9)) && ((key < Keys.F1) || (key > Keys.F12))) && ((key < Keys.A) || (key > Keys.Z)))
                {
                    continue;
                }
                string display = string.Format("VK_{0}", key.ToString());
                // The stored value is the key code in decimal. For example Keys.F1 becomes the
                // pair ("VK_F1", "112").
                list.Add(new AddValue(display, ((int) key).ToString("D")));
            }
            return list;
        }

        /// <summary>
        /// Does nothing while the overlay is hidden. Otherwise it sizes the overlay to the current
        /// cell's visible rectangle, which is empty when the cell is scrolled out of view.
        /// </summary>
        private void RenderTextButtonControl()
        {
            if (txbtnControl.Visible)
            {
                DataGridViewCell currentCell = dgvWrapperControl.CurrentCell;
                Rectangle cellDisplayRectangle = dgvWrapperControl.GetCellDisplayRectangle(currentCell.ColumnIndex, currentCell.RowIndex, true);
                txbtnControl.Location = cellDisplayRectangle.Location;
                txbtnControl.Size = cellDisplayRectangle.Size;
                txbtnControl.renderControl();
            }
        }

        /// <summary>
        /// Returns true only after validation passes and the config write completes. An
        /// UnauthorizedAccessException at any step is shown with a permissions hint and returns
        /// false without clearing the pending data.
        /// </summary>
        private bool SaveChanges()
        {
            bool flag = false;
            try
            {
                // Rows with ErrorText block the save, so bad values never reach the config file.
                if (DoesErrorExits())
                {
                    MessageBox.Show(this, Resources.IDS_ERROR_MSG);
                    return flag;
                }
                // The file is opened before updating. An IOException while writing removes the
                // temporary config copy, closes the form and returns failure, keeping the pending
                // data.
                ConfigManager.OpenConfigFile();
                try
                {
                    ConfigManager.UpdateConfig(mUserCfgData, arrRemovedData);
                    ConfigManager.CloseConfigFile(false);
                }
                catch (IOException)
                {
                    MessageBox.Show(Resources.IDS_COPYCONFIG);
                    if (File.Exists(CfgMgr.TempConfigFile))
                    {
                        File.Delete(CfgMgr.TempConfigFile);
                    }
                    base.Close();
                    return flag;
                }
                // Pending edits and removals are dropped only after a write, so a failed
                // validation or write keeps them for the next try.
                mUserCfgData.Clear();
                DefaultHandlerConfig.tempCfgData.Clear();
                arrRemovedData.Clear();
                flag = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                string text = ex.Message + "  " + Resources.IDS_CHECKREQDPERM;
                MessageBox.Show(text, Resources.IDS_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return flag;
        }

        /// <summary>
        /// Finds a window by its class name and title and sends it message 0x800a with zero
        /// parameters. The call waits up to 0x2710 milliseconds for a reply, and the result is
        /// discarded.
        /// </summary>
        private void SendToolTrayUpdateConfig()
        {
            IntPtr hWnd = MCAMessage.FindWindow("Intel MCA Application", "IntelMCAApplication");
            IntPtr zero = IntPtr.Zero;
            MCAMessage.SendMessageTimeout(hWnd, 0x800a, IntPtr.Zero, zero, MCAMessage.SendMessageTimeoutFlags.SMTO_NORMAL, 0x2710, out zero);
        }

        /// <summary>
        /// Decides whether the open editor holds a change. The stored cell value is compared with
        /// the combo's SelectedValue or the text box's text, and null on either side counts as "".
        /// </summary>
        private void tb_TextChanged(object sender, EventArgs e)
        {
            IDataGridViewEditingControl control = (IDataGridViewEditingControl) sender;
            int editingControlRowIndex = control.EditingControlRowIndex;
            string oldValue = "";
            string newValue = "";
            if (dgvWrapperControl[Value.Index, editingControlRowIndex].Value != null)
            {
                oldValue = dgvWrapperControl[Value.Index, editingControlRowIndex].Value.ToString();
            }
            Control editingControl = (Control) sender;
            if (editingControl.GetType() == typeof(DataGridViewComboBoxEditingControl))
            {
                ComboBox box = (ComboBox) sender;
                if (box.SelectedValue != null)
                {
                    newValue = box.SelectedValue.ToString();
                }
            }
            else if (editingControl.Text != null)
            {
                newValue = editingControl.Text;
            }
            // string.Compare is case-sensitive here, so "abc" against "ABC" counts as a change and
            // enables Apply.
            EnableApplyButton(string.Compare(oldValue, newValue) != 0);
        }

        /// <summary>
        /// Does for the overlay what tb_TextChanged does for the grid's own editors, comparing
        /// against the current cell's stored value.
        /// </summary>
        private void txbtnControl_TextChanged(object sender, EventArgs e)
        {
            string oldValue = "";
            string newValue = "";
            if (dgvWrapperControl.CurrentCell.Value != null)
            {
                oldValue = dgvWrapperControl.CurrentCell.Value.ToString();
            }
            if (((Control) sender).Text != null)
            {
                newValue = ((Control) sender).Text;
            }
            EnableApplyButton(string.Compare(oldValue, newValue) != 0);
        }

        /// <summary>
        /// Handles a new handler file for DEFAULTDATA keys and ignores other node types. An ".exe"
        /// name is stored in the pending and indexed data as the handler DLL from
        /// DefaultHandlerConfig.GetTheDHDLL. The exe name itself is only shown in the cell.
        /// </summary>
        private void UpdateDefaultHandlerChangedData(TreeNode objnode, NodeType ObjNodeType, string strnewdllname)
        {
            if (ObjNodeType == NodeType.DEFAULTDATA)
            {
                string keyBase = "";
                string oldValue = "";
                if (dgvWrapperControl.CurrentRow.Cells[Key.Index] != null)
                {
                    keyBase = dgvWrapperControl.CurrentRow.Cells[Key.Index].Tag.ToString();
                }
                string keySwitchValue = string.Empty;
                if (DefaultHandlerConfig.regDH.IsMatch(keyBase))
                {
                    // Keys matching regDH are cut after the first "]". The key must keep at least
                    // two characters, because the character before the last one is read next.
                    keyBase = keyBase.Substring(0, keyBase.IndexOf("]") + 1);
                }
                // For a trimmed key ending in "[3]" this picks "3", which selects the handler DLL.
                keySwitchValue = keyBase.Substring(keyBase.Length - 2, 1);
                string theDHDLL = DefaultHandlerConfig.GetTheDHDLL(keySwitchValue);
                if (mIndexedData[keyBase] != null)
                {
                    oldValue = mIndexedData[keyBase].ToString();
                }
                // The ".exe" test ignores case, so "Tool.EXE" also matches.
                if (strnewdllname.EndsWith(".exe", true, CultureInfo.CurrentUICulture))
                {
                    mIndexedData[keyBase] = theDHDLL;
                    if (!mUserCfgData.ContainsKey(keyBase))
                    {
                        mUserCfgData.Add(keyBase, theDHDLL);
                    }
                    else
                    {
                        mUserCfgData[keyBase] = theDHDLL;
                    }
                }
                dgvWrapperControl.CurrentRow.Cells[Value.Index].Value = strnewdllname;
                txbtnControl.Visible = false;
                // Only a non-empty name that differs from the old indexed value, comparing
                // case-sensitively, updates the handler data and enables Apply.
                if ((strnewdllname.Trim() != string.Empty) && (string.Compare(strnewdllname, oldValue, false) != 0))
                {
                    if ((((TreeNodeTag) objnode.Tag).DataIndex == 0) || DefaultHandlerConfig.regDH.IsMatch(keyBase))
                    {
                        if (theDHDLL != string.Empty)
                        {
                            // When a handler DLL is known, it replaces the old value passed to
                            // updateDefaulthandlerData.
                            oldValue = theDHDLL;
                        }
                        updateDefaulthandlerData(strnewdllname, oldValue, keySwitchValue);
                    }
                    if (DefaultHandlerConfig.regAppDH.IsMatch(keyBase))
                    {
                        RemoveExistingApplicationDH(keyBase, oldValue);
                    }
                    BtnApply.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Header positions (-1) are ignored. A valid value is turned into its stored form, handed
        /// on for handler-file handling, and recorded in mIndexedData and, apart from exe handler
        /// values, in mUserCfgData. Apply is enabled whenever anything is pending, even after a
        /// failed validation.
        /// </summary>
        private void ValidateGridCellValue(int ColumnIndex, int RowIndex)
        {
            if ((ColumnIndex > -1) && (RowIndex > -1))
            {
                DataGridViewRow row = dgvWrapperControl.Rows[RowIndex];
                string strKey = row.Cells[Key.Index].Tag.ToString();
                string cellValue = "";
                if (row.Cells[Value.Index].Value != null)
                {
                    cellValue = row.Cells[Value.Index].Value.ToString().Trim();
                }
                if (ValidateCellValue(dgvWrapperControl[Value.Index, RowIndex], strKey))
                {
                    // The cell's runtime type name picks the conversion: checked list cells use
                    // OrignalValue and all others go through ComboEntryValue.
                    if (row.Cells[Value.Index].GetType().Name == "DataGridViewCheckedListbox")
                    {
                        cellValue = ((DataGridViewCheckedListbox) row.Cells[Value.Index]).OrignalValue;
                    }
                    else
                    {
                        cellValue = ComboEntryValue(row.Cells[Value.Index], cellValue);
                    }
                    XmlNode tag = (XmlNode) row.Cells[Value.Index].Tag;
                    xmlManager.GetITEMType(tag);
                    TreeNode selectedNode = treeView1.SelectedNode;
                    if (((TreeNodeTag) selectedNode.Tag).Type == NodeType.APPLICATION)
                    {
                        // For APPLICATION nodes an ordinary edit renames the application and
                        // returns before any recording. A header click instead clears the flag and
                        // falls through to the recording below.
                        if (!bIsColHeaderClicked)
                        {
                            ModifyApplicationName();
                            if (mUserCfgData.Count > 0)
                            {
                                BtnOK.Enabled = BtnApply.Enabled = true;
                            }
                            return;
                        }
                        bIsColHeaderClicked = false;
                    }
                    TreeNode objnode = treeView1.SelectedNode;
                    NodeType objNodeType = ((TreeNodeTag) objnode.Tag).Type;
                    if (row.Cells[Value.Index].Value != null)
                    {
                        string strnewdllname = row.Cells[Value.Index].Value.ToString().Trim();
                        // Default handler keys, except template and InterfaceVersion keys, are
                        // handled as DEFAULTDATA whatever the selected node's type is.
                        if (((DefaultHandlerConfig.regDH.IsMatch(strKey) || DefaultHandlerConfig.regAppDH.IsMatch(strKey)) && !strKey.Contains("DefaultHandlerTemplate")) && !strKey.Contains("InterfaceVersion"))
                        {
                            objNodeType = NodeType.DEFAULTDATA;
                        }
                        UpdateDefaultHandlerChangedData(objnode, objNodeType, strnewdllname);
                    }
                    if (mUserCfgData.ContainsKey(strKey))
                    {
                        // An already pending key is updated only outside restore actions. A
                        // default handler key keeps its pending DLL when the new value ends in
                        // ".exe".
                        if (!blnRestoreDefaultClicked && !blnLastSettingClicked)
                        {
                            if (!DefaultHandlerConfig.regDH.IsMatch(strKey) && !DefaultHandlerConfig.regAppDH.IsMatch(strKey))
                            {
                                mUserCfgData[strKey] = cellValue;
                            }
                            if ((DefaultHandlerConfig.regDH.IsMatch(strKey) || DefaultHandlerConfig.regAppDH.IsMatch(strKey)) && !cellValue.EndsWith(".exe", true, CultureInfo.CurrentUICulture))
                            {
                                mUserCfgData[strKey] = cellValue;
                            }
                        }
                    }
                    else if (DefaultHandlerConfig.regDH.IsMatch(strKey) || DefaultHandlerConfig.regAppDH.IsMatch(strKey))
                    {
                        // A new default handler key with an ".exe" value is not added here,
                        // because UpdateDefaultHandlerChangedData already stored its DLL.
                        if (!cellValue.EndsWith(".exe", true, CultureInfo.CurrentUICulture))
                        {
                            mUserCfgData.Add(strKey, cellValue);
                        }
                    }
                    else
                    {
                        mUserCfgData.Add(strKey, cellValue);
                    }
                    // mIndexedData always takes the displayed value, including an exe name.
                    if (mIndexedData.ContainsKey(strKey))
                    {
                        mIndexedData[strKey] = cellValue;
                    }
                    else
                    {
                        mIndexedData.Add(strKey, cellValue);
                    }
                    // An edited portrait mode key gives its value to all portrait mode keys.
                    CameraPortraitMode.GetPortraitInstance().UpdateCameraPortraitModeKeyValue(strKey, cellValue);
                }
                if (mUserCfgData.Count > 0)
                {
                    BtnApply.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Clears the row's error, then checks the value through Misc.Validate. With no tree node
        /// selected, every value counts as valid.
        /// </summary>
        private bool ValidateCellValue(DataGridViewCell datagridCell, string keybase)
        {
            bool flag = true;
            dgvWrapperControl.Rows[datagridCell.RowIndex].ErrorText = "";
            XmlNode tag = (XmlNode) datagridCell.Tag;
            GetCellControlType(datagridCell.RowIndex);
            string errMsg = "";
            string cellValue = "";
            if (datagridCell.Value != null)
            {
                cellValue = datagridCell.Value.ToString().Trim();
            }
            if ((treeView1.SelectedNode == null) || Misc.Validate(tag, cellValue, keybase, out errMsg))
            {
                dgvWrapperControl.Rows[datagridCell.RowIndex].ErrorText = "";
                return flag;
            }
            // A failed check on a default handler key whose value ends in ".exe" is still accepted
            // with no error text. Every other failure sets the row's ErrorText to the validator's
            // message and returns false.
            if ((!DefaultHandlerConfig.regDH.IsMatch(keybase) && !DefaultHandlerConfig.regAppDH.IsMatch(keybase)) || !cellValue.EndsWith(".exe", true, CultureInfo.CurrentCulture))
            {
                dgvWrapperControl.Rows[datagridCell.RowIndex].ErrorText = errMsg;
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Returns true when any row has non-blank ErrorText. When the previous node is
        /// LOOPBACKDATA or APPLICATION, an empty column 1 also counts as an error.
        /// </summary>
        private bool VerifyDataGridViewErrors(DataGridView dgvCntrl)
        {
            bool flag = false;
            for (int i = 0; i < dgvCntrl.RowCount; i++)
            {
                if (dgvCntrl.Rows[i].ErrorText.Trim().Length != 0)
                {
                    flag = true;
                    break;
                }
            }
            if (m_prevSelTreeNode != null)
            {
                if ((((TreeNodeTag) m_prevSelTreeNode.Tag).Type != NodeType.LOOPBACKDATA) && (((TreeNodeTag) m_prevSelTreeNode.Tag).Type != NodeType.APPLICATION))
                {
                    return flag;
                }
                // Only the first row with an empty or null column 1 is marked as required before
                // returning, so the other empty rows stay unmarked until a later check.
                foreach (DataGridViewRow row in dgvCntrl.Rows)
                {
                    if ((row.Cells[1].Value == null) || (row.Cells[1].Value.ToString() == string.Empty))
                    {
                        flag = true;
                        row.ErrorText = Resources.IDS_REQUIRED;
                        return flag;
                    }
                }
            }
            return flag;
        }
    }
}
