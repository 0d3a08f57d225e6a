/*
 * Runs a Windows Forms editor for XML-backed configuration, with a tree built from the XML on the
 * left and a key/value grid on the right. The two restore handlers reset the same shared caches
 * (mUserCfgData, mIndexedData, arrRemovedData, CfgMgr.CfgData and XMLMgr.mIndexedDefaults). They
 * then rebuild the tree through IterateSection and pass values on to the barcode symbology and
 * default handler configurations. ConstructKeyValueControl turns a node's XML into grid rows, and
 * AddDefaultHandlerUI swaps the main grid for a two-grid handler control when the node's keybase
 * names a default handler path. The static dgvWrapperControl always points at the grid that is
 * currently being filled or edited, and the registration methods route every grid to the same set
 * of handlers.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// ConfigEditor is the main form of the Configuration Editor UI.
    /// </summary>
    [Obsolete("Use System.Xml.Schema.XmlSchemaSet for schema compilation and validation. http://go.microsoft.com/fwlink/?linkid=14202")]
	public partial class ConfigEditor : Form
	{
        #region constants

        /// <summary>
        /// Key prefixes that GetButtonType searches for inside an item key. Each one maps, in this
        /// order, to the ButtonType constant at the same position.
        /// </summary>
        internal const string BCPREFIX = "BC-";
        internal const string RFPREFIX= "RF-";
        internal const string CAPREFIX= "CA-";
        internal const string MEDAPREFIX = "MedAppA-";
        internal const string MEDBPREFIX = "MedAppB-";
        internal const string MEDCPREFIX = "MedAppC-";
        internal const string MEDDPREFIX = "MedAppD-";
        internal const string MEDEPREFIX = "MedAppE-";
        internal const string MEDFPREFIX = "MedAppF-";

        /// <summary>
        /// Button type segments returned by GetButtonType and passed to ConstructKeyPairs when a
        /// default handler group is built.
        /// </summary>
        internal const string BUTTONTYPE1 = "ButtonType[1]";
        internal const string BUTTONTYPE2 = "ButtonType[2]";
        internal const string BUTTONTYPE3 = "ButtonType[3]";
        internal const string BUTTONTYPE4 = "ButtonType[4]";
        internal const string BUTTONTYPE5 = "ButtonType[5]";
        internal const string BUTTONTYPE6 = "ButtonType[6]";
        internal const string BUTTONTYPE7 = "ButtonType[7]";
        internal const string BUTTONTYPE8 = "ButtonType[8]";
        internal const string BUTTONTYPE9 = "ButtonType[9]";

        private const int mApplicationNodeLimit = 20;
        private const int mDefaultHandlerLimit = 20;
        private const int mLoopbackDataLimit = 20;            
        private const string BKUPFLDER = @"xml\backup";

        private const string UScore = "_";
        internal const string APPLICATION = "Application";
        private const string VALUE_SEPERATOR = ",";
        private const string TRUE = "true";
        private const string FALSE = "false";
        private const string DataGridViewTextBoxEditingControl = "DataGridViewTextBoxEditingControl";

        /// <summary>
        /// Static holder for the handler control shown for the latest default handler node.
        /// AddDefaultHandlerUI replaces it with a new instance on every such visit, and the
        /// registration methods use its two grids.
        /// </summary>
        private static DefaultHandlerCntrl objDefaultHandlerCntrl = null;        

        #endregion 

        #region variables
        private bool blnLastRemovedNode;

        OpenFileDialog xmlFileDialog;
        String[] selectedXMLs;
        String[] selectedXMLFileNames;
        String strBackupDir;
        bool IsSrcDestSame;
        System.ComponentModel.IContainer components;
        MenuStrip menuStrip1;
        StatusStrip statusStrip1;
        SplitContainer splitContainer1;
        TreeView treeView1;
        SplitContainer splitContainer2;
        ToolStripMenuItem fileToolStripMenuItem;
        ToolStripMenuItem exitToolStripMenuItem;
        ToolStripMenuItem optionsToolStripMenuItem;
        ToolStripMenuItem updateConfigurationToolStripMenuItem;
        ToolStripMenuItem helpToolStripMenuItem;
        ToolStripMenuItem aboutToolStripMenuItem;
        DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        DataGridViewTextBoxColumn Key;
        DataGridViewTextBoxColumn Value;
        ToolStripMenuItem helpContentsToolStripMenuItem;
        HelpProvider helpProvider1;
        ToolStripMenuItem restoreDefaultsToolStripMenuItem1;
        ToolStripMenuItem restoreLastknownGoodSettingsToolStripMenuItem;
        Panel panel1;
        FlowLayoutPanel flowLayoutPanel1;
        Button BtnApply;
        Button BtnCancel;
        Button BtnOK;
        ToolStripStatusLabel toolStripStatusLabel1;
        ContextMenuStrip contextMenuStrip;
        ToolStripMenuItem ContextMenuItem1;
        DataGridViewTextBoxColumn KeyBase;
        RichTextBox rtbxKeyDescription;
        ContextMenuStrip ctxmnuCopy;
        ToolStripMenuItem mnuItemCopy;
        ToolStripMenuItem UpdateXmls;
        internal DataGridView dataGridView1;
        internal bool IsApplicationNameReverted = false;
        int appIndex;
        bool blnRemoved;
        bool advancedMode;
        bool createMergeConfig;
        TextAndButtonControl txbtnControl;
        int mDeviceIndex;
        TreeNode m_prevSelTreeNode;
        /// <summary>
        /// blnLastSettingClicked is true only while
        /// restoreLastknownGoodSettingsToolStripMenuItem_Click rebuilds the tree.
        /// blnRestoreDefaultClicked is true only while RestoreDefaults_click runs, so code called
        /// during a rebuild can tell which restore caused it.
        /// </summary>
        internal static bool blnLastSettingClicked;
        internal static bool blnRestoreDefaultClicked;
        internal static bool blnRestoredDefault;
        internal static bool blnbtncancelClicked;
        internal static string strCultureLocale;
        internal ArrayList objDefaultHandlersList;
        XMLMgr xmlManager;
        bool _bIsCellValueReset;
        /// <summary>
        /// The grid that rows are built into and edits go to: dataGridView1 for ordinary nodes, and
        /// the handler config grid while ConstructKeyPairs runs. It then becomes the handler
        /// parameters grid once a default handler node is shown.
        /// </summary>
        internal static DataGridView dgvWrapperControl;
        bool bIsComboBoxCellClosed;
        DataGridViewComboBoxEditingControl comboControl;
        bool bIsColHeaderClicked;
        #endregion
        
        /// <summary>
        /// About application shows copyright information
        /// </summary>
		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
            // Shown modally, so the handler returns only after the dialog is closed.
            Form formAbout = new AboutMCA();
            formAbout.ShowDialog();
		}

        /// <summary>
        /// Close the Configuration Editor application to exit
        /// </summary>
		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
            // The flag is set before Close, so it already holds when the closing events run.
            promptConfirmExit = true;
            Close();
		}

        /// <summary>
        /// Shows the Configuration Editor user documentation
        /// </summary>
		private void helpContentsToolStripMenuItem_Click(object sender, EventArgs e)
		{
            // The help file is opened only if it exists on disk. Otherwise a warning naming the
            // missing path is shown and nothing else happens.
            if (File.Exists(helpfile))
            {
                Help.ShowHelp(this, helpfile);
                return;
            }

            string message = string.Format(Resources.IDS_FILENOTFOUND, helpfile);
            MessageBox.Show(message,
                    Resources.IDS_FILENOTFOUNDCAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

        /// <summary>
        /// Restores the last known good configuration settings
        /// </summary>
        private void restoreLastknownGoodSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With no node selected, nothing is reset.
            if (treeView1.SelectedNode == null)
            {
                return;
            }
                        
            // Stays true during the reload and tree rebuild below, and is cleared again at the end
            // of this handler.
            blnLastSettingClicked = true;
            blnLastGoodSettingForMRU = true;

            // The text-and-button editor sits over grid cells, so it is hidden before the rows it
            // covers are cleared. The type check and the visibility check after it together leave
            // it hidden, whatever type the current row has.
            if (dgvWrapperControl.CurrentRow != null)
            {
                ITEM_TYPE iType;
                iType = GetCellControlType(dgvWrapperControl.CurrentRow.Index);
                if (ITEM_TYPE.RANGEPAIR == iType || ITEM_TYPE.FILE == iType ||
                    ITEM_TYPE.DIRECTORY == iType)
                {
                    txbtnControl.Visible = false;
                }
            }

            if (txbtnControl.Visible)
            {
                txbtnControl.Visible = false;
            }

            // Every cache is emptied before the reload so that nothing from the current session
            // survives: user edits, indexed values, removed entries, loaded config data and
            // indexed defaults.
            treeView1.Nodes.Clear();
            dgvWrapperControl.Rows.Clear();
            mUserCfgData.Clear();
            mIndexedData.Clear();
            arrRemovedData.Clear();
            CfgMgr.CfgData.Clear();
            XMLMgr.mIndexedDefaults.Clear();
            // The rebuilt root gets a PLUGIN tag, the same tag RestoreDefaults_click gives its
            // root.
            TreeNode rootNode = treeView1.Nodes.Add(Resources.IDS_TREEROOT);
            TreeNodeTag tag = new TreeNodeTag();
            tag.Type = NodeType.PLUGIN;
            rootNode.Tag = tag;

            // The config data is reloaded before the tree is rebuilt. The two restores below then
            // receive CfgMgr.CfgData as it stands after this reload.
            ConfigManager.GetCfgData();
            IterateSection(xmlManager.getXMLNode(), rootNode);
            rootNode.Expand();
            BarcodeSymbologies.InitializeBarcodeSymbologies().RestoreToDefaultValues(CfgMgr.CfgData);
            DefaultHandlerConfig.InitializeDHConfig().RestoreToDefaultValues(CfgMgr.CfgData);
            // The selection always ends on the root here. RestoreDefaults_click instead tries to
            // reselect the previously chosen node.
            treeView1.SelectedNode = rootNode;

            toolStripStatusLabel1.Text = Resources.IDS_STATUSLABEL_RESTORELASTKNOWNGOOD;
            // Apply is enabled so the restored values can be written, and the flags below record
            // that a restore happened but has not yet been applied.
            BtnApply.Enabled = true;
            blnLastSettingClicked = false;
            blnLastSettingsApplied = false;
            blnRestoreDefaultLastKnown = true;            
        }

        /// <summary>
        /// Restore the application settings with default values
        /// </summary>
        private void RestoreDefaults_click(object sender, EventArgs e)
        {
            // With no node selected, neither the data nor the tree is touched.
            if (treeView1.SelectedNode == null)
            {
                return;
            }
            // Unlike the last-known-good restore, CfgMgr.CfgData is not cleared yet, because it is
            // first compared with the defaults.
            mUserCfgData.Clear();
            mIndexedData.Clear();
            arrRemovedData.Clear();
            XMLMgr.mIndexedDefaults.Clear();
            blnRestoreDefaultClicked = true;
            blnRestoredDefault = false;

            //Get the Default Value
            Hashtable cfgDefaultValue = xmlManager.GetDefaultValue();

            // Subtracting one leaves out the version key, which the loop also skips. Example: 31
            // loaded entries including the version key against 30 defaults gives equal counts, so
            // each value is compared; 32 against 30 sets the flag without comparing anything. This
            // handler only ever sets the flag to true, never false.
            if (CfgMgr.CfgData.Count - 1 != cfgDefaultValue.Count)
            {
                blnModifiedDefaultValues = true;
            }
            else
            {
                foreach (DictionaryEntry de in CfgMgr.CfgData)
                {
                    if (de.Key.ToString().Trim() ==
                        "/Intel/HealthcareSDK/Config/Version")
                    {
                        continue;
                    }

                    // A loaded key with no default, or trimmed values that differ, marks the data
                    // as modified. Trimming makes " 5" and "5" equal, and the first difference
                    // found ends the loop.
                    if (cfgDefaultValue[de.Key] == null ||
                        de.Value.ToString().Trim() !=
                        ((ItemValue)cfgDefaultValue[de.Key]).DefaultValue.ToString().Trim())
                    {
                        blnModifiedDefaultValues = true;
                        break;
                    }
                }
            }

            // From here on the loaded data is discarded and rebuilt from the defaults.
            CfgMgr.CfgData.Clear();

            {
                // replace the valuse in the ConfigTool
                Hashtable ConfigtoolCopy = (Hashtable)CfgMgr.CfgData.Clone();

                // An empty default table skips the rebuild and leaves CfgData empty, but the flags
                // and status text after this block are still set.
                if (cfgDefaultValue != null && cfgDefaultValue.Count > 0)
                {
                    //Replace the values in the HashTable with Default Values
                    //and remove the items that have no default value.
                    foreach (Object aKey in ConfigtoolCopy.Keys)
                    {
                        if (cfgDefaultValue.ContainsKey(aKey))
                        {
                            if (CfgMgr.CfgData[aKey].ToString().Trim() != ((ItemValue)cfgDefaultValue[aKey]).DefaultValue.ToString().Trim())
                            {
                                CfgMgr.CfgData[aKey] = ((ItemValue)cfgDefaultValue[aKey]).DefaultValue;
                            }
                        }
                        else
                        {
                            CfgMgr.CfgData.Remove(aKey);
                        }
                    }

                    // CfgMgr.CfgData was cleared above, so every default key is missing here and
                    // gets added with its default value. CfgData therefore ends up holding exactly
                    // the default values.
                    foreach (Object aDKey in cfgDefaultValue.Keys)
                    {
                        if (CfgMgr.CfgData[aDKey] == null)
                        {
                            CfgMgr.CfgData.Add(aDKey, ((ItemValue)cfgDefaultValue[aDKey]).DefaultValue);
                        }
                    }

                    // try the same tree node on the ui at the end of the function.
                    string selectedNodeName = treeView1.SelectedNode.Name;
                    // The tree root has no parent (and no name), so no node is searched for it.
                    string selectedNodeParentName = treeView1.SelectedNode.Parent == null ? null : treeView1.SelectedNode.Parent.Name;

                    // Same hiding of the text-and-button editor as in the last-known-good restore,
                    // done before the grid rows go away.
                    if (dgvWrapperControl.CurrentRow != null)
                    {
                        ITEM_TYPE iType;
                        iType = GetCellControlType(dgvWrapperControl.CurrentRow.Index);
                        if (ITEM_TYPE.RANGEPAIR == iType || ITEM_TYPE.FILE == iType ||
                            ITEM_TYPE.DIRECTORY == iType)
                        {
                            txbtnControl.Visible = false;
                        }
                    }
                    if (txbtnControl.Visible)
                    {
                        txbtnControl.Visible = false;
                    }

                    treeView1.Nodes.Clear();
                    dgvWrapperControl.Rows.Clear();
                    TreeNode rootNode = treeView1.Nodes.Add(Resources.IDS_TREEROOT);
                    TreeNodeTag tag = new TreeNodeTag();
                    tag.Type = NodeType.PLUGIN;
                    rootNode.Tag = tag;
                    IterateSection(xmlManager.getXMLNode(), rootNode);
                    rootNode.Expand();
                    // The symbology and handler restores get plain default values, unwrapped from
                    // their ItemValue objects, rather than CfgMgr.CfgData.
                    Hashtable defaultValuesOnly = new Hashtable();
                    foreach (DictionaryEntry DValue in cfgDefaultValue)
                    {
                        defaultValuesOnly.Add(DValue.Key, ((ItemValue)DValue.Value).DefaultValue);
                    }

                    BarcodeSymbologies.InitializeBarcodeSymbologies().RestoreToDefaultValues(defaultValuesOnly);

                    blnRestoreDefaultLastKnown = true;
                    DefaultHandlerConfig.InitializeDHConfig().RestoreToDefaultValues(defaultValuesOnly);

                    // for the selected node try to locate the same and if it is present
                    // then use the same
                    TreeNode[] foundNodes = selectedNodeParentName == null ? new TreeNode[0] : treeView1.Nodes.Find(selectedNodeName, true);
                    if (foundNodes.Length > 0)
                    {
                        if (foundNodes.Length > 1)
                        {
                            foreach (TreeNode aNode in foundNodes)
                            {
                                if (string.Compare(aNode.Parent.Name, selectedNodeParentName, true) == 0)
                                {
                                    treeView1.SelectedNode = aNode;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // A single hit under a different parent is not selected, so the null
                            // check below falls back to the root.
                            if (string.Compare(selectedNodeParentName, foundNodes[0].Parent.Name, true) == 0)
                            {
                                treeView1.SelectedNode = foundNodes[0];
                            }
                        }
                    }
                    else
                    {
                        // default it to root element
                        treeView1.SelectedNode = rootNode;
                    }

                    // Nodes.Clear removed the earlier selection, so when no candidate matched,
                    // SelectedNode can be null here and the root is taken instead.
                    if (treeView1.SelectedNode == null)
                    {
                        // if for some thing the above way of 
                        // setting the treenode failed then 
                        // forcibily set the root node.
                        treeView1.SelectedNode = rootNode;
                    }
                }

                blnRestoreDefaultApplied = false;
                blnRestoreDefaultClicked = false;
                // OK is enabled together with Apply only when Apply was disabled. If Apply was
                // already enabled, OK is left as it was.
                if (!BtnApply.Enabled)
                {
                    BtnApply.Enabled = true;
                    BtnOK.Enabled = true;
                }
                toolStripStatusLabel1.Text = Resources.IDS_STATUSLABEL_RESTOREDEFAULTSUCCESS;

            }

        }

        /// <summary>
        /// Updates the configuration to the ToolTray    
        /// </summary>
		private void updateConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
		{
            // The status text is set as soon as the send call returns.
            SendToolTrayUpdateConfig();
            toolStripStatusLabel1.Text = Resources.IDS_STATUSLABEL_UPDATECONFIGSUCCESS;
		}

        /// <summary>
        /// Enable/Disable menu items based on past context
        /// </summary>
		private void optionsToolStripMenuItem_Opening(object sender, EventArgs e)
		{
            // Recomputed every time the Options menu opens, so the item follows whether a last
            // known setting exists at that moment.
            restoreLastknownGoodSettingsToolStripMenuItem.Enabled = 
                ConfigManager.IsLastKnownSettingExists();
		}

        /// <summary>
        /// Fills dgvWrapperControl with one row per item of the given node, after moving each
        /// ItemGroup next to the item it belongs to. It then applies visibility rules, the device
        /// plugin UI and user values, and hides the grid if no row was made.
        /// </summary>
        private void ConstructKeyValueControl(XmlNode xmlNode)
        {
            XmlNode xmlItemNode = null;

            if (xmlNode != null && xmlNode.HasChildNodes)
            {
                // A deep copy is made before any change, so the node passed in is left untouched
                // and the copy's child positions line up with the source's indexes.
                XmlNode xmlDupNode = xmlNode.CloneNode(true);
                for (int index = 0; index < xmlNode.ChildNodes.Count; index++)
                {
                    XmlNode xml = xmlNode.ChildNodes[index];
                    if (xml.HasChildNodes)
                    {
                        if (xml["ItemGroup"] != null)
                        {
                            // Each ItemGroup is expected to carry an ItemKey attribute; the item
                            // whose key matches it, trimmed and ignoring case, is the one the
                            // group is placed after.
                            xmlItemNode = xml["ItemGroup"].Clone();
                            string sKey = xml["ItemGroup"].Attributes["ItemKey"].Value.Trim();
                            XmlNode xnew = xmlDupNode.ChildNodes[index];
                            for (int child = 0; child < xml.ChildNodes.Count; child++)
                            {
                                XmlNode xd = xml.ChildNodes[child];
                                // Children without attributes, such as text or comment nodes, have
                                // null Attributes and are skipped.
                                if ((xd.Attributes != null) && (xd.Attributes["key"] != null)
                                    && (string.Compare(xd.Attributes["key"].Value.Trim(),
                                    sKey, true) == 0))
                                {
                                    XmlNode xValueNode = xnew.ChildNodes[child];
                                    // The group is removed from its place in the copy and
                                    // reinserted right after the matching item. Example: item a,
                                    // item b, ItemGroup(ItemKey "a") becomes item a, ItemGroup,
                                    // item b.
                                    xnew.RemoveChild(xnew["ItemGroup"]);
                                    xnew.InsertAfter(xmlItemNode, xValueNode);
                                }
                            }

                            // From here on xmlNode refers to the copy, so the display loop and the
                            // checks below see the reordered children.
                            xmlNode = xmlDupNode;                        
                        }
                    }
                }

                dgvWrapperControl.Visible = true;

                // Only two levels are read. Children named item (any case) become rows, each child
                // of an ItemGroup becomes one row in document order, and other element names are
                // ignored.
                for (int groupIndex = 0; groupIndex < xmlNode.ChildNodes.Count; groupIndex++)
                {
                    XmlNode groupNode = xmlNode.ChildNodes[groupIndex];
                    if (groupNode.HasChildNodes)
                    {
                        for (int itemIndex = 0; itemIndex < groupNode.ChildNodes.Count; itemIndex++)
                        {
                            XmlNode itemNode = groupNode.ChildNodes[itemIndex];

                            if (string.Compare(itemNode.Name, "item", true) == 0)
                            {
                                DisplayItemData(itemNode);
                            }
                            else if (string.Compare(itemNode.Name, "ItemGroup", true) == 0)
                            {
                                foreach (XmlNode lNode in itemNode.ChildNodes)
                                {
                                    DisplayItemData(lNode);
                                }
                            }
                        }
                    }
                }

                //Checking Visibility
                Checkvisibility(xmlNode["configgroup"]);

                //To Display the Device Plugin UI
                if (xmlNode["plugin"] != null)
                {
                    DisplayDevicePlugConfigUI(xmlNode);
                }

                // Runs after every row exists, so user-updated values can be placed into the rows
                // just built.
                DisplayUserUpdatedValue();
            }

            // The grid is hidden when no rows were made, which includes a null node or one without
            // children.
            if (dgvWrapperControl.RowCount <= 0)
            {
                dgvWrapperControl.Visible = false;
            }
            dgvWrapperControl.Refresh();
        }

        BarcodeSymbologies _bcSymbology;

        /// <summary>
        /// Decides which grid a node is shown in. A configgroup with a keybase whose text names a
        /// default handler path or an Application entry gets a new handler control, and its config
        /// rows are built from the template. The handler template value is returned through
        /// ptemplate, and every other node brings dataGridView1 back.
        /// </summary>
        private void AddDefaultHandlerUI(XmlNode xmlNode, out string ptemplate)
        {
            bool isDefaultHandlerNodeFound = false;
            string sButtonTypeKey = string.Empty;
            ptemplate = string.Empty;
            if ((xmlNode != null && xmlNode.HasChildNodes))
            {
                foreach (XmlNode groupNode in xmlNode.ChildNodes)
                {
                    if (groupNode.Name == "configgroup")
                    {
                        foreach (XmlNode itemNode in groupNode.ChildNodes)
                        {
                            // A group counts only if it has a keybase child. The test reads the
                            // whole group's InnerText, so item text containing either marker also
                            // matches.
                            if(itemNode.Name=="keybase")
                            {
                                if ((groupNode.InnerText.Contains
                                        ("/Intel/HealthcareSDK/ToolTray/DefaultHandler/"))||
                                    (groupNode.InnerText.Contains("Application[")))
                                {
                                    // True only while the handler grids are being built, and reset
                                    // before this method returns the template.
                                    IsAbsoluteDefaultHandler = true;
                                    foreach (XmlNode childNode in groupNode.ChildNodes)
                                    {
                                        // The button type comes from the first item child's key
                                        // only.
                                        if (childNode.Name == "item")
                                        {
                                            sButtonTypeKey = 
                                            GetButtonType(childNode.Attributes["key"].Value.ToString());
                                            break;
                                        }
                                    }

                                    // The template node is fetched anew for each visit; for
                                    // Application groups its keybase is replaced below.
                                    XmlNode dhNode = xmlManager.GetTemplateNode("DefaultHandler", false);

                                    if (groupNode.InnerText.Contains("Application["))
                                    {
                                        // Example: a parent tree node whose DataIndex is 3 gives
                                        // ".../DefaultHandler/Application[3]", then "/Prefix" is
                                        // appended.
                                        string strPrefixKey = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[" 
                                                      + ((TreeNodeTag)treeView1.SelectedNode.Parent.Tag).DataIndex.ToString() + "]";

                                        // The cut falls after the first ']'. When the path holds
                                        // no other ']', that is the one just appended, so the key
                                        // is unchanged.
                                        strPrefixKey = strPrefixKey.Substring(0, strPrefixKey.IndexOf("]") + 1);
                                        strPrefixKey += "/Prefix";

                                        // When there is no indexed entry, the null value
                                        // concatenates as empty, so the base text becomes just
                                        // "/HandlerList/".
                                        string sTmpKeyPrefix = (string)mIndexedData[strPrefixKey];

                                        sTmpKeyPrefix += "/HandlerList/";
                                        XmlNode kBaseNode = GetKeyBaseNode(dhNode);
                                        // The clone with the new text replaces the original
                                        // keybase in the template's configgroup, so the template
                                        // passed to ConstructKeyPairs carries this application's
                                        // base path.
                                        XmlNode cloneKBaseNode = kBaseNode.Clone();
                                        cloneKBaseNode.InnerText = sTmpKeyPrefix;
                                        if (dhNode["configgroup"] != null)
                                        {
                                            dhNode["configgroup"].ReplaceChild(cloneKBaseNode, kBaseNode);
                                        }
                                    }
                                    
                                    isDefaultHandlerNodeFound = true;                                    

                                    // Add Default Handler UI 
                                    splitContainer2.Panel1.Controls.Clear();
                                    objDefaultHandlerCntrl = null;
                                    objDefaultHandlerCntrl = new DefaultHandlerCntrl();
                                    splitContainer2.Panel1.Controls.Add(objDefaultHandlerCntrl);
                                    objDefaultHandlerCntrl.Dock = DockStyle.Fill;

                                    //// Register Events to DataGridView
                                    RegisterDefaultHandlerUIControlEvents();

                                    // Rows built by ConstructKeyPairs go into the handler config
                                    // grid, which is cleared first.
                                    dgvWrapperControl = objDefaultHandlerCntrl.dgvDefaultHanlderConfig;
                                    dgvWrapperControl.Rows.Clear();

                                    // Add each row
                                    // this will create a hidden parameter for the defualthandler rows
                                    ConstructKeyPairs(dhNode, sButtonTypeKey);
                                    
                                    // move the created parameters to default handler parameter dgv

                                    string sCfgTemplate = string.Empty;
                                    // get the DTemplate value to display
                                    foreach (DataGridViewRow row in dgvWrapperControl.Rows)
                                    {
                                        foreach (DataGridViewCell cell in row.Cells)
                                        {
                                            if (cell.Tag.ToString().Contains("DefaultHandlerTemplate"))
                                            {
                                                if (mUserCfgData[cell.Tag.ToString()] != null)
                                                {
                                                    sCfgTemplate = mUserCfgData[cell.Tag.ToString()].ToString();
                                                    break;
                                                }
                                                else if (mIndexedData[cell.Tag.ToString()] != null)
                                                {
                                                    sCfgTemplate = mIndexedData[cell.Tag.ToString()].ToString();
                                                    break;
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(sCfgTemplate))
                                        {
                                            break;
                                        }
                                    }

                                    // The wrapper ends on the parameters grid, so later rows and
                                    // edits go there while the caller receives the template
                                    // through ptemplate.
                                    dgvWrapperControl = objDefaultHandlerCntrl.dgvDefaultHandlerParameters;

                                    ptemplate = sCfgTemplate;
                                    IsAbsoluteDefaultHandler = false;

                                    // This break leaves only the loop over the current group's
                                    // children; later groups of the node are still examined.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Any other node puts dataGridView1 back into the panel as the active grid, and
            // ptemplate stays empty.
            if (!isDefaultHandlerNodeFound)
            {
                splitContainer2.Panel1.Controls.Clear();
                splitContainer2.Panel1.Controls.Add(dataGridView1);
                dgvWrapperControl = dataGridView1;
            }
        }

        /// <summary>
        /// Tests the prefixes in a fixed order with case-sensitive Contains, and the first prefix
        /// found wins. Example: a key containing "RF-" gives ButtonType[2], and a key with none of
        /// the prefixes gives an empty string.
        /// </summary>
        private string GetButtonType(string strMathString)
        {
            string retVal = strMathString.Contains(BCPREFIX) ? BUTTONTYPE1 : 
                            strMathString.Contains(RFPREFIX) ? BUTTONTYPE2 : 
                            strMathString.Contains(CAPREFIX) ? BUTTONTYPE3 :
                            strMathString.Contains(MEDAPREFIX) ? BUTTONTYPE4 :
                            strMathString.Contains(MEDBPREFIX) ? BUTTONTYPE5 :
                            strMathString.Contains(MEDCPREFIX) ? BUTTONTYPE6 :
                            strMathString.Contains(MEDDPREFIX) ? BUTTONTYPE7 :
                            strMathString.Contains(MEDEPREFIX) ? BUTTONTYPE8 :
                            strMathString.Contains(MEDFPREFIX) ? BUTTONTYPE9 : string.Empty;

            return retVal;
          }

        /// <summary>
        /// All three grids share the main grid's handlers. The wrapper grid (the main grid at the
        /// start, the grid shown before on a later visit) keeps one of each: each is removed before
        /// it is added.
        /// </summary>
        private void RegisterDefaultHandlerUIControlEvents()
        {
            // The new control's two grids get plain additions; each is a fresh instance from
            // AddDefaultHandlerUI, so it has no earlier subscriptions to double.
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellEndEdit += new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.Scroll += new ScrollEventHandler(dataGridView1_Scroll);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.RowEnter += new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellValueChanged += new DataGridViewCellEventHandler(dataGridView1_CellValueChanged);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CurrentCellDirtyStateChanged += new EventHandler(UpdateCellData);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellMouseEnter += new DataGridViewCellEventHandler(dataGridView1_CellMouseEnter);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);

            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellEndEdit += new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.Scroll += new ScrollEventHandler(dataGridView1_Scroll);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.RowEnter += new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellValueChanged += new DataGridViewCellEventHandler(dataGridView1_CellValueChanged);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CurrentCellDirtyStateChanged += new EventHandler(UpdateCellData);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellMouseEnter += new DataGridViewCellEventHandler(dataGridView1_CellMouseEnter);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellClick += new DataGridViewCellEventHandler(dataGridView1_CellClick);

            // Only six events are handled for the wrapper grid; CellValueChanged,
            // CurrentCellDirtyStateChanged, CellMouseEnter and CellClick are left as they were.
            // Removing a handler that is not attached has no effect, so removing before adding
            // leaves exactly one copy of each.
            dgvWrapperControl.CellBeginEdit -= new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            dgvWrapperControl.CellBeginEdit += new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            dgvWrapperControl.CellEndEdit -= new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            dgvWrapperControl.CellEndEdit += new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            dgvWrapperControl.Scroll -= new ScrollEventHandler(dataGridView1_Scroll);
            dgvWrapperControl.Scroll += new ScrollEventHandler(dataGridView1_Scroll);
            dgvWrapperControl.RowEnter -= new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            dgvWrapperControl.RowEnter += new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            dgvWrapperControl.ColumnHeaderMouseClick -= new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            dgvWrapperControl.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            dgvWrapperControl.EditingControlShowing -= new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            dgvWrapperControl.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            // A Windows Forms control has one parent, so adding the text-and-button editor here
            // moves it out of whatever control held it before.
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.Controls.Add(txbtnControl);
        }

        /// <summary>
        /// Detaches all ten handlers from both grids of the current handler control and eight from
        /// the wrapper grid, where CellMouseEnter and CellClick stay attached. It needs
        /// objDefaultHandlerCntrl to be non-null. Removing a handler that is not attached does
        /// nothing, so calling this more than once does not throw.
        /// </summary>
        private void UnRegisterDefaultHandlerParametersControl()
        {
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellBeginEdit -= new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellEndEdit -= new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.Scroll -= new ScrollEventHandler(dataGridView1_Scroll);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.RowEnter -= new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.ColumnHeaderMouseClick -= new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.EditingControlShowing -= new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellValueChanged -= new DataGridViewCellEventHandler(dataGridView1_CellValueChanged);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CurrentCellDirtyStateChanged -= new EventHandler(UpdateCellData);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellMouseEnter -= new DataGridViewCellEventHandler(dataGridView1_CellMouseEnter);
            objDefaultHandlerCntrl.dgvDefaultHanlderConfig.CellClick -= new DataGridViewCellEventHandler(dataGridView1_CellClick);

            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellBeginEdit -= new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellEndEdit -= new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.Scroll -= new ScrollEventHandler(dataGridView1_Scroll);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.RowEnter -= new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.ColumnHeaderMouseClick -= new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.EditingControlShowing -= new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellValueChanged -= new DataGridViewCellEventHandler(dataGridView1_CellValueChanged);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CurrentCellDirtyStateChanged -= new EventHandler(UpdateCellData);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellMouseEnter -= new DataGridViewCellEventHandler(dataGridView1_CellMouseEnter);
            objDefaultHandlerCntrl.dgvDefaultHandlerParameters.CellClick -= new DataGridViewCellEventHandler(dataGridView1_CellClick);

            // Uses whichever grid dgvWrapperControl points at when called, which may be one of the
            // handler control's grids already cleared above.
            dgvWrapperControl.CellBeginEdit -= new DataGridViewCellCancelEventHandler(dataGridView1_CellBeginEdit);
            dgvWrapperControl.CellEndEdit -= new DataGridViewCellEventHandler(dataGridView1_CellEndEdit);
            dgvWrapperControl.Scroll -= new ScrollEventHandler(dataGridView1_Scroll);
            dgvWrapperControl.RowEnter -= new DataGridViewCellEventHandler(dataGridView1_RowEnter);
            dgvWrapperControl.ColumnHeaderMouseClick -= new DataGridViewCellMouseEventHandler(dataGridView1_ColumnHeaderMouseClick);
            dgvWrapperControl.EditingControlShowing -= new DataGridViewEditingControlShowingEventHandler(dataGridView1_EditingControlShowing);
            dgvWrapperControl.CellValueChanged -= new DataGridViewCellEventHandler(dataGridView1_CellValueChanged);
            dgvWrapperControl.CurrentCellDirtyStateChanged -= new EventHandler(UpdateCellData);
        }

    }        
}
