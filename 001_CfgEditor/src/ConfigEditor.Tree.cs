/*
 * Loads a configuration described by XML into the editor form and keeps the in-memory key tables
 * in step when default-handler applications are renamed or removed. The constructor calls
 * CreateConfig when CfgMgr reports no CFG file. It then either reads the data and calls LoadUI to
 * build the interface or, in merge mode, merges without building any UI. LoadUI walks the XML with
 * IterateSection, which in basic mode filters sections through AreAllSubSectionsAndSubKeysAdvanced
 * and IsChildSectionAdvanced. DisplayConfigUI later fills the grid for the chosen tree node and
 * may rewrite a handler key base first. A rename is a removal followed by an add:
 * RemoveTheApplicationNode records the removed keys and drops them from mIndexedData and
 * mUserCfgData, then ReOrderAllApplicationIndexes renumbers the remaining application keys from
 * zero and syncs the tree tags.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Resources;
using System.Xml;

namespace CfgEditor
{
#pragma warning disable 612, 618
    #region ConfigEditor UI
    #region FileHistory
    #endregion
    /// <summary>
    /// This is the main form
    /// </summary>
    public partial class ConfigEditor : Form
    {
        // declaration block
        #region private variables
        private String strDefaultHandlerParentName = "";
        private String strApplicationParentName = "";
        /// <summary>
        /// Anchored by ^ and $, so only a whole file name matches, and it must end in one of nine
        /// culture codes such as "-zh-CHS.xml" or "-de.xml".
        /// </summary>
        private Regex regSystemXml = new Regex("^IMCASystem-(zh-CHT|zh-CHS|ko|ja|it|fr|es|en|de).xml$");
        /// <summary>
        /// Same shape as regSystemXml, but the group captures the text between the fixed prefix and
        /// "Plugin": a name made of the prefix, "Foo" and "Plugin-de.xml" yields "Foo".
        /// </summary>
        private Regex regPluginXML = new Regex("^IMCA(.*)Plugin-(zh-CHT|zh-CHS|ko|ja|it|fr|es|en|de).xml$");
        private String filePattern = "IntelHealthcare_*.cfg";
        /// <summary>
        /// Collects every key base recorded by RemoveTheApplicationNode and
        /// RemoveApplicationKeyBases. The shown code appends to it and never clears it, so
        /// UpdateOtherApplicationData also sees keys from earlier removals.
        /// </summary>
        private ArrayList arrRemoveItems = new ArrayList();
        /// <summary>
        /// Template in which LoadUI replaces "&lt;lang&gt;" with the culture name and then adds the
        /// executable path and culture folder in front, overwriting this field.
        /// </summary>
        private String helpfile = "CFGEditor_<lang>.chm";
        private String languageCulture = string.Empty;
        /// <summary>
        /// -1 means IterateSection has met no new plugin yet; after that it holds the last index
        /// handed to a new plugin.
        /// </summary>
        private int mNewPluginIndex = -1;
        /// <summary>
        /// When false, the closing handler skips the unsaved-changes prompt even while Apply is
        /// enabled.
        /// </summary>
        private bool promptConfirmExit = true;
        private CfgMgr ConfigManager = new CfgMgr();
        private DefaultHandlerConfig objDHConfig = DefaultHandlerConfig.InitializeDHConfig();
        #endregion
        /// <summary>
        /// Custom construtor between advance and simple modes
        /// </summary>
        /// <param name="advanced">Determines mode</param>
        /// <param name="config">Determines config/mergeconfig</param>
        public ConfigEditor(bool advanced, bool config)
        {
            // advancedMode decides in IterateSection whether sections marked advanced are shown;
            // createMergeConfig selects the merge branch below, which never calls LoadUI.
            advancedMode = advanced;
            createMergeConfig = config;

            strCultureLocale = Resources.Culture.ToString();
            // One BarcodeSymbologies object serves all three branches below. Each branch lists the
            // plugin symbologies before asking whether the default-handler symbologies need a
            // change.
            BarcodeSymbologies bc_object = BarcodeSymbologies.InitializeBarcodeSymbologies();
            objDefaultHandlerCntrl = new DefaultHandlerCntrl();

            xmlManager = XMLMgr.getXMLMgr();
            // When no CFG file exists, it is created from the XML first. An IO failure removes the
            // temporary file, closes the form and ends the construction.
            if (!ConfigManager.CFGFileExists)
            {
                // When false, the non-merge path skips the symbology check and the camera MRU
                // read, and merge mode skips merging, because the file was only just created here.
                cfgExist = false;
                XmlNode node = xmlManager.getXMLNode();
                if (!(ReferenceEquals(node, null)))
                {
                    try
                    {
                        // _bIsCFGEditorLaunched is raised just before the CreateConfig call and
                        // lowered right after it; GetCfgData and Merge below are bracketed the
                        // same way.
                        _bIsCFGEditorLaunched = true;
                        xmlManager.CreateConfig();
                        _bIsCFGEditorLaunched = false;
                        // The symbology update runs only when the barcode plugin check and
                        // BarcodeSymbologies.IsSynchronized both hold; the template name comes
                        // back through strTemplate.
                        bc_object.GetListOfBCPluginSymbologies();
                        if (bc_object.IsIntermecPlugin)
                        {
                            if (BarcodeSymbologies.IsSynchronized)
                            {
                                string strTemplate = "";
                                // The second argument is false here and in merge mode; only the
                                // path that reads an existing CFG file passes true.
                                if (bc_object.DoesDefaultHandlerSymbologiesNeedsModification(ref strTemplate))
                                { UpdateCFGFileWithModifiedDefaultHanlderSymbologies(strTemplate, false); }
                            }
                        }
                    }
                    catch (IOException)
                    {
                        MessageBox.Show(Resources.IDS_COPYCONFIG);
                        if (File.Exists(CfgMgr.TempConfigFile))
                        {
                            File.Delete(CfgMgr.TempConfigFile);
                        }
                        Close();
                        return;
                    }
                }
            }
            if (!createMergeConfig)
            {
                _bIsCFGEditorLaunched = true;
                // Loads the CFG data with the launch flag set; SettlePortraitModeMismatch then
                // runs, just as it does after Merge in merge mode.
                ConfigManager.GetCfgData();
                _bIsCFGEditorLaunched = false;
                SettlePortraitModeMismatch();

                if (cfgExist)
                {
                    bc_object.GetListOfBCPluginSymbologies();
                    if (bc_object.IsIntermecPlugin)
                    {
                        if (BarcodeSymbologies.IsSynchronized)
                        {
                            string strTemplate = "";
                            if (bc_object.DoesDefaultHandlerSymbologiesNeedsModification(ref strTemplate))
                            { UpdateCFGFileWithModifiedDefaultHanlderSymbologies(strTemplate, true); }
                        }
                    }
                    // Rereads the saved CFG file as a key/value table. Only keys for which
                    // RetrieveCameraMRUData returns a non-null value are copied into mUserCfgData.
                    Hashtable mData = new Hashtable();
                    CfgMgr.ReadConfig(ref mData, CfgMgr.ConfigFile);
                    foreach (DictionaryEntry de in mData)
                    {
                        string cameraMRUValue = null;
                        RetrieveCameraMRUData(de.Key.ToString(), ref cameraMRUValue);
                        if (cameraMRUValue != null)
                            mUserCfgData.Add(de.Key.ToString(), cameraMRUValue);
                    }
                }
                // Only the non-merge branch builds the form; the merge branch below never calls
                // LoadUI.
                LoadUI();
            }
            else
            {
                // In merge mode, a CFG file that the block above has just created is not merged.
                if (cfgExist)
                {
                    try
                    {
                        _bIsCFGEditorLaunched = true;
                        xmlManager.Merge();
                        _bIsCFGEditorLaunched = false;
                        SettlePortraitModeMismatch();
                        bc_object.GetListOfBCPluginSymbologies();
                        if (bc_object.IsIntermecPlugin)
                        {
                            if (BarcodeSymbologies.IsSynchronized)
                            {
                                string strTemplate = "";
                                if (bc_object.DoesDefaultHandlerSymbologiesNeedsModification(ref strTemplate))
                                { UpdateCFGFileWithModifiedDefaultHanlderSymbologies(strTemplate, false); }
                            }
                        }
                    }
                    catch (IOException)
                    {
                        MessageBox.Show(Resources.IDS_COPYCONFIG);
                        if (File.Exists(CfgMgr.TempConfigFile))
                        { File.Delete(CfgMgr.TempConfigFile); }
                        Close();
                        return;
                    }
                }
            }
            // These two steps run after either branch completes; an IOException in either try
            // block returns earlier, so they are skipped then.
            blnIsApplicationLaunched = false;
            CheckWhetherNodesExists();
            // Merge mode builds no UI, so it has no menu to show.
            if (advanced && !createMergeConfig)
            { UpdateXmls.Visible = true; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ConfigEditor()
        {
        }

        /// <summary>
        /// Creates the controls, fills the settings tree and sets up the help file
        /// </summary>
        public void LoadUI()
        {
            // Must run first, because the event hookups, the tree and the resource texts below all
            // use the designer-created controls.
            InitializeComponent();
            // Made here, not on the first combo edit, where Mono's lazily made one rebinds the
            // grid and ends that edit.
            BindingContext = new BindingContext();
            FormClosing += new FormClosingEventHandler(ConfigEditor_FormClosing);
            RegisterDataGridViewEvents();
            RegisterTreeviewEvents();

            // The root is tagged PLUGIN with no data index, and its text is the root resource
            // title; DisplayConfigUI recognises the root by that text and shows nothing for it.
            TreeNode rootNode = treeView1.Nodes.Add(Resources.IDS_TREEROOT);
            TreeNodeTag rootTag = new TreeNodeTag();
            rootTag.Type = NodeType.PLUGIN;
            rootNode.Tag = rootTag;
            // Fills the tree recursively from the XML root; in basic mode this is the step where
            // advanced sections are left out.
            IterateSection(xmlManager.getXMLNode(), rootNode);
            rootNode.Expand();

            SetStringFromResource();

            helpProvider1 = new HelpProvider();
            // Example: with culture name "fr" the field becomes "CFGEditor_fr.chm" and then "<exe
            // path>/fr/CFGEditor_fr.chm", using the platform's directory separator.
            helpfile = Regex.Replace(helpfile, "<lang>", Resources.Culture.Name);
            helpfile = strCurrentExePath + Path.DirectorySeparatorChar + Resources.Culture.Name + Path.DirectorySeparatorChar + helpfile;
            helpProvider1.HelpNamespace = helpfile;
            toolStripStatusLabel1.Text = Resources.IDS_STATUSLABEL_READYTEXT;
        }

        /// <summary>
        /// Asks for confirmation before closing when there are unapplied changes
        /// </summary>
        private void ConfigEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = false;
            bool blnCancelClose = false;
            // The prompt appears only when it is enabled and Apply is enabled. Yes lets the form
            // close; No sets e.Cancel so the form stays open. In every other case e.Cancel stays
            // false and the close goes ahead.
            if (promptConfirmExit && BtnApply.Enabled)
            {
                DialogResult result = MessageBox.Show(Resources.IDS_QUITSAVEMSGBOXTEXT, Resources.IDS_QUITSAVEMSGBOXCAPTION, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (result == DialogResult.Yes)
                    blnCancelClose = false;
                else
                    blnCancelClose = true;
            }
            if (blnCancelClose)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Sets the texts of the form and its controls from the resources
        /// </summary>
        private void SetStringFromResource()
        {
            // Called from LoadUI after InitializeComponent, because every control set here must
            // already exist. ContextMenuItem1 receives its Name, not its Text, from the resource.
            this.Text = Resources.IDS_APPTITLE;
            fileToolStripMenuItem.Text = Resources.IDS_FILE;
            exitToolStripMenuItem.Text = Resources.IDS_EXIT;
            helpToolStripMenuItem.Text = Resources.IDS_HELP;
            aboutToolStripMenuItem.Text = Resources.IDS_ABOUT;
            restoreDefaultsToolStripMenuItem1.Text = Resources.IDS_RESTOREDEFAULTS;
            restoreLastknownGoodSettingsToolStripMenuItem.Text = Resources.IDS_LASTKNOWNGOOD;
            optionsToolStripMenuItem.Text = Resources.IDS_TOOLS;
            updateConfigurationToolStripMenuItem.Text = Resources.IDS_UPDATECONFIG;
            helpContentsToolStripMenuItem.Text = Resources.IDS_HELPCONTENTS;
            BtnApply.Text = Resources.IDS_APPLY;
            BtnCancel.Text = Resources.IDS_CANCEL;
            BtnOK.Text = Resources.IDS_OK;
            Key.HeaderText = Resources.IDS_KEYCOLUMNHEADER;
            Value.HeaderText = Resources.IDS_VALUECOLUMNHEADER;
            ContextMenuItem1.Name = Resources.IDS_CXTMENUITEM1;
            ctxmnuCopy.Text = Resources.IDS_COPY;
            mnuItemCopy.Text = Resources.IDS_COPY;
            UpdateXmls.Text = Resources.IDS_UPDATEXMLS;
        }

        #region TreeViewControl

        /// <summary>
        /// This member function iterates the xml's to the given depth. Adds nodes to tree accordingly
        /// </summary>
        /// <param name="xmlNode">The current xml node in iteration</param>
        /// <param name="treeNode">The current node in the control to which new nodes are to be added</param>
        private void IterateSection(XmlNode xmlNode, TreeNode treeNode)
        {
            // Recursive walk in which only children named section or IndexedData (in any case) are
            // considered; other child nodes, such as items, are ignored at this level.
            if (xmlNode.HasChildNodes == true)
            {
                for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                {
                    XmlNode current = xmlNode.ChildNodes[i];
                    if ((String.Compare(current.Name, "section", true) == 0) || (String.Compare(current.Name, "IndexedData", true) == 0))
                    {
                        // Each candidate first goes through GetDefaultHandlerXmlNode, and the
                        // returned node, not the raw child, is what gets tested and recursed into.
                        current = DefaultHandlerConfig.GetDefaultHandlerXmlNode(current);
                        // Default as True, as we need to show all the items
                        bool blnIsAdvanced = true;

                        // If CFG Editor is launched as Basic
                        bool blnIsSubSectionAdvanced = true;


                        // blnIsAdvanced ends up true when the node is to be shown. In basic mode,
                        // a node whose advanced attribute is "true" (trimmed, any case, compared
                        // with ConfigEditor.TRUE) is hidden; in advanced mode every node is kept.
                        XmlNode node = current;
                        if (node.Attributes != null)
                            if (node.Attributes["advanced"] != null)
                                if (String.Compare(node.Attributes["advanced"].Value.Trim(), ConfigEditor.TRUE, true) == 0)
                                    if (!advancedMode)
                                        blnIsAdvanced = false;

                        // To avoid loading empty nodes when running CFG Editor in Basic Mode
                        if (!advancedMode)
                        {
                            // In basic mode, a node not itself marked advanced is still hidden
                            // when AreAllSubSectionsAndSubKeysAdvanced leaves the flag true.
                            // Example: a section whose only items carry advanced="true" is
                            // dropped; one item with no advanced attribute keeps it.
                            if (blnIsAdvanced == true)
                            {
                                AreAllSubSectionsAndSubKeysAdvanced(current, ref blnIsSubSectionAdvanced);
                                if (blnIsSubSectionAdvanced)
                                {
                                    blnIsAdvanced = false;
                                }
                            }
                        }

                        if (blnIsAdvanced == true)
                        {
                            #region LoadIndexedData
                            // IndexedData nodes become PARENT nodes whose children come from
                            // DisplayIndexedData rather than from recursion.
                            if (node.Name == "IndexedData")
                            {
                                node = DefaultHandlerConfig.GetDefaultHandlerXmlNode(node);
                                // A name child element is required; its trimmed text serves as
                                // both the node's text and its Name for lookup.
                                String strName = node["name"].InnerText.Trim();
                                TreeNode tn = treeNode.Nodes.Add(strName);
                                tn.Name = strName;
                                TreeNodeTag tag;
                                tag = new TreeNodeTag();
                                tag.Type = NodeType.PARENT;
                                tn.Tag = tag;

                                DisplayIndexedData(node, tn);
                                
                                // A node whose UseTemplate is "DefaultHandler" is removed from the
                                // tree again, but only after DisplayIndexedData has already been
                                // called with it.
                                if (current.Attributes["UseTemplate"] != null)
                                {
                                    if (!(blnIsAdvanced == false))
                                    {
                                        if (current.Attributes["UseTemplate"].Value == "DefaultHandler")
                                        {
                                            treeNode.Nodes.Remove(tn);
                                        }
                                    }

                                }

                                
                            }
                            #endregion
                            #region TreeNodesCreation
                            else
                            {
                                // To load the data based on advanced/basic mode
                                String strName = node["name"].InnerText.Trim();
                                // Section nodes are tagged PLUGIN. DataIndex is set only when a
                                // plugin child exists; otherwise it keeps the TreeNodeTag default.
                                TreeNode tn = treeNode.Nodes.Add(strName);
                                tn.Name = strName;

                                TreeNodeTag tag;
                                tag = new TreeNodeTag();
                                tag.Type = NodeType.PLUGIN;
                                if (node["plugin"] != null)
                                {
                                    bool isNewPlugin;
                                    // New plugins get consecutive indexes. The first keeps the
                                    // index GetPlugInIndex returned and stores it in
                                    // mNewPluginIndex, and each later one takes the next number.
                                    // Example: the first new plugin reported at 7 gets 7, and the
                                    // next gets 8 whatever was reported for it.
                                    int intPTagIndex = xmlManager.GetPlugInIndex(node, out isNewPlugin);
                                    if (isNewPlugin)
                                    {
                                        if (mNewPluginIndex == -1)
                                        {
                                            mNewPluginIndex = intPTagIndex;
                                        }
                                        else
                                        {
                                            intPTagIndex = ++mNewPluginIndex;
                                        }
                                        // For a new plugin, the section is read at that index into
                                        // a fresh table, and AddNewPluginEntries receives those
                                        // entries.
                                        Hashtable mPIndexData = new Hashtable();
                                        xmlManager.ReadSection(node, intPTagIndex, ref mPIndexData);
                                        AddNewPluginEntries(mPIndexData);
                                    }
                                    tag.DataIndex = intPTagIndex;
                                }

                                tn.Tag = tag;
                                // Recurses with the same node the checks used, so nested sections
                                // pass through the same basic/advanced filter.
                                IterateSection(current, tn);
                            }
                            #endregion
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method would identify whether all the subsubsections are advanced or not
        /// </summary>
        /// <param name="xmlNode">The current node being operated on</param>
        /// <param name="returnValue">Return Value - whether all the subsubsections are advanced or not</param>
        private void AreAllSubSectionsAndSubKeysAdvanced(XmlNode xmlNode, ref bool returnValue)
        {
            // Acts only while returnValue is still true, so the first visible item found anywhere
            // stops every later check down the recursion.
            if (returnValue)
            {
                // For a plugin, the items directly under plugin, under its ItemGroup, under
                // plugindevice and under plugindevice's ItemGroup are all checked.
                if (xmlNode.Name == "plugin")
                {
                    // The paths below start at the section, so they are taken from the plugin's parent.
                    xmlNode = xmlNode.ParentNode;
                    XmlNodeList plugindevice = xmlNode.SelectNodes("plugin/item");
                    IsChildSectionAdvanced(plugindevice, ref returnValue);

                    XmlNodeList pluginitemGroup = xmlNode.SelectNodes("plugin/ItemGroup/item");
                    IsChildSectionAdvanced(pluginitemGroup, ref returnValue);

                    XmlNodeList plugindeviceitem = xmlNode.SelectNodes("plugin/plugindevice/item");
                    IsChildSectionAdvanced(plugindeviceitem, ref returnValue);

                    XmlNodeList plugindeviceitemGroup = xmlNode.SelectNodes("plugin/plugindevice/ItemGroup/item");
                    IsChildSectionAdvanced(plugindeviceitemGroup, ref returnValue);
                }
                else if (xmlNode.Name == "section")
                {
                    // A section marked advanced adds nothing and leaves returnValue as it was;
                    // only non-advanced sections are inspected further.
                    if ((xmlNode.Attributes["advanced"] == null) || (String.Compare(xmlNode.Attributes["advanced"].Value.Trim(), ConfigEditor.TRUE, true) != 0))
                    {
                        bool blnIsDefaultHandlerSection = false;
                        // A section with UseTemplate is judged by the template's configgroup items
                        // instead of its own, and its children are not recursed into.
                        if (xmlNode.Attributes["UseTemplate"] != null)
                        {
                            blnIsDefaultHandlerSection = true;

                            XmlNode templateNode = xmlManager.GetTemplateNode(xmlNode.Attributes["UseTemplate"].Value, false);

                            XmlNodeList configgroup = templateNode.SelectNodes("configgroup/item");
                            IsChildSectionAdvanced(configgroup, ref returnValue);

                            XmlNodeList itemGroupconfiggroup = templateNode.SelectNodes("configgroup/ItemGroup/item");
                            IsChildSectionAdvanced(itemGroupconfiggroup, ref returnValue);
                        }
                        else
                        {
                            XmlNodeList configgroup = xmlNode.SelectNodes("configgroup/item");
                            IsChildSectionAdvanced(configgroup, ref returnValue);

                            XmlNodeList itemGroupconfiggroup = xmlNode.SelectNodes("configgroup/ItemGroup/item");
                            IsChildSectionAdvanced(itemGroupconfiggroup, ref returnValue);
                        }

                        // A plain section recurses over every child node. Only plugin, section and
                        // IndexedData children can change the result; any other child falls
                        // through with no effect.
                        if (returnValue && !blnIsDefaultHandlerSection)
                        {

                            for (int index = 0; index < xmlNode.ChildNodes.Count; index++)
                            {
                                AreAllSubSectionsAndSubKeysAdvanced(xmlNode.ChildNodes[index], ref returnValue);
                            }
                        }
                    }
                }
                else
                {
                    // Any IndexedData below counts as visible content, so the enclosing section is
                    // kept in basic mode.
                    if (xmlNode.Name == "IndexedData")
                    {
                        xmlNode = DefaultHandlerConfig.GetDefaultHandlerXmlNode(xmlNode);
                        returnValue = false;
                    }
                }
            }
        }

        /// <summary>
        /// Tests to see if subsections and subkeys are advanced or not
        /// </summary>
        /// <param name="items">The sections or applications or buttontypes or button(s)</param>
        /// <param name="returnValue">Return value - returns the value to the calling method</param>
        private void IsChildSectionAdvanced(XmlNodeList items, ref bool returnValue)
        {
            // An item counts as advanced only when it has an advanced attribute whose value is not
            // "False" (false.ToString(), compared in any case, untrimmed). One item without the
            // attribute, or with "false", sets returnValue to false and ends the scan; an empty
            // list leaves returnValue unchanged.
            if (returnValue)
            {
                // Need to iterate through the sibling nodes
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Attributes["advanced"] != null)
                    {
                        if (String.Compare(items[i].Attributes["advanced"].Value, false.ToString(), true) != 0)
                        {
                            continue;
                        }

                    }
                    returnValue = false;
                    return;
                }
            }
        }

        /// <summary>
        /// This method creates the UI based on the given tree node.
        /// </summary>
        /// <param name="Treenode">the control tree node to display the settings</param>
        /// <remarks> 
        /// 1. Clear the UI 
        /// 2. Requests XMLMgr to get the XML node for the section
        /// 3. Displays the key and value pairs of the XML node
        /// </remarks>
        private void DisplayConfigUI(TreeNode Treenode)
        {
            // Rows are cleared first, so the root, and any node while IsAbsoluteDefaultHandler is
            // true, leaves the grid empty.
            dgvWrapperControl.Rows.Clear();

            String strText = Treenode.Text;

            if (String.Compare(strText, Resources.IDS_TREEROOT, true) == 0)
            { return; }

            // The node type picks the XML source: PLUGIN sections come from the tree path,
            // APPLICATION nodes from the DefaultHandleApplication template, and every other type
            // from IndexedXmlNode with the parent and the node's data index.
            XmlNode node = null;

            // For section
            if (((TreeNodeTag)(Treenode.Tag)).Type == NodeType.PLUGIN)
            {
                node = xmlManager.GetSectionNode(Treenode.FullPath);
            }
            // For Application
            else if (((TreeNodeTag)(Treenode.Tag)).Type == NodeType.APPLICATION)
            {
                // For an application, the panel is reset to hold dataGridView1, and
                // dgvWrapperControl is pointed at it so the display below writes there.
                splitContainer2.Panel1.Controls.Clear();
                splitContainer2.Panel1.Controls.Add(dataGridView1);
                dgvWrapperControl = dataGridView1;
                node = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
            }
            // For Indexed items
            else
            {
                node = IndexedXmlNode(Treenode.Parent, ((TreeNodeTag)(Treenode.Tag)).DataIndex);
            }

            if (!IsAbsoluteDefaultHandler)
            {
                string strDefaultHandler = string.Empty;
                // Application nodes skip AddDefaultHandlerUI, so strDefaultHandler stays empty for
                // them and neither rewrite below applies.
                if (((TreeNodeTag)(Treenode.Tag)).Type != NodeType.APPLICATION)
                {
                    AddDefaultHandlerUI(node, out strDefaultHandler);
                }

                // A handler name containing "DefaultActionExe" makes the display use its template,
                // with the key base rewritten by GetXMLNodeForDefaultExe.
                if (strDefaultHandler.Contains("DefaultActionExe"))
                {
                    node = GetXMLNodeForDefaultExe(strDefaultHandler);
                }

                // For Button Handler (for base template item)
                if (((TreeNodeTag)(Treenode.Tag)).Type == NodeType.BUTTONHANDLER)
                {
                    // The button index comes from the template-name table and falls back to
                    // GetDefaultActionExeIndex when the entry is missing or empty. That index
                    // selects the default DLL name, which the lookups below may override.
                    String strIndex;
                    strIndex = (string )XMLMgr.mTemplateNameIndexData[strDefaultHandler];
                    if (string.IsNullOrEmpty(strIndex))
                        strIndex = DefaultHandlerConfig.GetDefaultActionExeIndex(strDefaultHandler);
                    string strDLLName = DefaultHandlerConfig.GetTheDHDLL(strIndex);

                    node = xmlManager.GetTemplateNode(strDefaultHandler, false);
                    // The key base node is cloned so the rewritten value can replace the original
                    // under configgroup.
                    XmlNode selectedXmlNode = GetKeyBaseNode(node);
                    XmlNode clonedXmlNode = selectedXmlNode.Clone();
                    string actualValue = selectedXmlNode.InnerText.ToString();

                    // This block updates the DLL name and application name
                    if (((TreeNodeTag)(Treenode.Parent.Tag)).Type == NodeType.APPLICATION)
                    {
                        // Default Handler application index "0,1,2..."
                        string strDHAppIndex = ((TreeNodeTag)(Treenode.Parent.Tag)).DataIndex.ToString();

                        // Example: application index 2 and button index 3 give a prefix key ending
                        // in "Application[2]/Prefix". The button key is then the prefix value plus
                        // "/HandlerList/ButtonType[3]".
                        string prefix = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[" + strDHAppIndex + "]/Prefix";
                        // A prefix in mUserCfgData takes precedence over mIndexedData. The button
                        // key is then looked up in user data first and indexed data second; if
                        // neither holds it, the default DLL name stays.
                        if(mUserCfgData.ContainsKey(prefix))
                        {
                            string strPrefix = (string)mUserCfgData[prefix];
                            string strPrefixBase = strPrefix + "/HandlerList/ButtonType[" + strIndex + "]";
                            if (mUserCfgData.ContainsKey(strPrefixBase))
                                strDLLName = (string)mUserCfgData[strPrefixBase];
                            else if (mIndexedData.ContainsKey(strPrefixBase))
                                strDLLName = (string)mIndexedData[strPrefixBase];
                        }
                        else if (mIndexedData.ContainsKey(prefix))
                        {
                            string strPrefix = (string)mIndexedData[prefix];
                            string strPrefixBase = strPrefix + "/HandlerList/ButtonType[" + strIndex + "]";
                                    
                            // Copy user value from indexed element
                            if (mIndexedData.ContainsKey(strPrefixBase))
                            {
                                strDLLName = (string)mIndexedData[strPrefixBase];
                                // An indexed value ending in ".exe" (any case) is replaced by the
                                // user-edited value or, failing that, by the value in the CFG file
                                // read fresh from disk. If neither source has the key, the indexed
                                // value stays.
                                if (strDLLName.EndsWith(".exe", true, CultureInfo.CurrentUICulture))
                                {
                                    // 1st attempt - From modified elements
                                    if (mUserCfgData.ContainsKey(strPrefixBase))
                                    {
                                        strDLLName = (string)mUserCfgData[strPrefixBase];
                                    }
                                    else
                                    {
                                        // 2nd attempt - From the saved CFG file
                                        Hashtable hTable = new Hashtable();
                                        CfgMgr.ReadConfig(ref hTable, CfgMgr.ConfigFile);
                                        if (hTable.ContainsKey(strPrefixBase))
                                            strDLLName = (string)hTable[strPrefixBase];
                                    }
                                }
                            }
                        }                        

                        // Under an application, the key base becomes the DefaultHandler path
                        // followed by the DLL name, the application node's text and a trailing
                        // "*".
                        clonedXmlNode.InnerText = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + strDLLName + "/" + Treenode.Parent.Text + "*";
                    }
                    // For default handler template & other applications
                    else
                    {
                        // Every "[###]/[###]" placeholder in the template value is replaced with
                        // the DLL name, "/" and the parent node's text; a value without the
                        // placeholder is unchanged.
                        clonedXmlNode.InnerText = actualValue.Replace("[###]/[###]", (strDLLName + "/" + Treenode.Parent.Text));
                    }
                    // Without a configgroup child the clone is never inserted, and the grid shows
                    // the template's original key base.
                    if (node["configgroup"] != null)
                    {
                        node["configgroup"].ReplaceChild(clonedXmlNode, selectedXmlNode);
                    }  
                }

                // Display Node item
                ConstructKeyValueControl(node);

            }
        }

        /// <summary>
        /// Gets the XML node for the DefaultHandlerExe.
        /// </summary>
        /// <param name="strTemplateName">Template name.</param>
        /// <returns>XML node of the button.</returns>
        private XmlNode GetXMLNodeForDefaultExe(string strTemplateName)
        {
            XmlNode node;
            // Same clone-and-replace as the BUTTONHANDLER case, but the index always comes from
            // GetDefaultActionExeIndex and the new key base from FormKeyBase. The template node is
            // returned whether or not configgroup exists.
            string strIndex = DefaultHandlerConfig.GetDefaultActionExeIndex(strTemplateName);
            string strDLLName = DefaultHandlerConfig.GetTheDHDLL(strIndex);

            node = xmlManager.GetTemplateNode(strTemplateName, false);
            XmlNode selectedXmlNode = GetKeyBaseNode(node);
            XmlNode clonedXmlNode = selectedXmlNode.Clone();
            string actualValue = selectedXmlNode.InnerText.ToString();

            clonedXmlNode.InnerText = DefaultHandlerConfig.FormKeyBase(actualValue, strDLLName);
            if (node["configgroup"] != null)
            {
                node["configgroup"].ReplaceChild(clonedXmlNode, selectedXmlNode);
            }

            return node;
        }

        /// <summary>
        /// Displays the key and value pair for each item, based on the XmlNode given.
        /// </summary>
        /// <param name="sectionNode">Section node to be scanned for deviceplugs</param>
        private void DisplayDevicePlugConfigUI(XmlNode sectionNode)
        {
            // The nodes from GetDevicePlugConfigNode are copied into a list and walked in order.
            // mDeviceIndex holds the zero-based position of the deviceplug whose items are being
            // displayed: 1 while the second one's items go through DisplayItemData.
            List<XmlNode> deviceplugsNodeItems = new List<XmlNode>(xmlManager.GetDevicePlugConfigNode(sectionNode));
            for (int iplugCount = 0; iplugCount < deviceplugsNodeItems.Count; iplugCount++)
            {
                XmlNode deviceplugNodeItems = deviceplugsNodeItems[iplugCount];
                mDeviceIndex = iplugCount;

                if (deviceplugNodeItems.HasChildNodes == true)
                {
                    for (int iItemCount = 0; iItemCount < deviceplugNodeItems.ChildNodes.Count; iItemCount++)
                    {
                        XmlNode item = deviceplugNodeItems.ChildNodes[iItemCount];

                        // To load the data based on advanced/basic mode
                        if (String.Compare(item.Name, "item", true) == 0)
                        { DisplayItemData(item); }
                    }
                }
            }


        }

        #endregion

        #region ApplicationNodes

        /// <summary>
        /// Removes the selected application and all of its key bases from the indexed data
        /// </summary>
        internal void RemoveTheApplicationNode()
        {
            // Works from the selected node's data index, so ModifyApplicationName calls it before
            // taking that node out of the tree. Example: index 2 removes the
            // "DefaultHandler/Application[2]" name key and its "/Prefix" key.
            TreeNodeTag selectedTag = (TreeNodeTag)treeView1.SelectedNode.Tag;
            string strAppKey = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[" + selectedTag.DataIndex.ToString() + "]";
            arrRemoveItems.Add(strAppKey);
            // The name and prefix are read before their keys are removed, because the per-device
            // keys below are built from them.
            string strAppName = (string)mIndexedData[strAppKey];
            mIndexedData.Remove(strAppKey);

            string strPrefixKey = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[" + selectedTag.DataIndex.ToString() + "]/Prefix";
            arrRemoveItems.Add(strPrefixKey);
            string strPrefix = (string)mIndexedData[strPrefixKey];
            mIndexedData.Remove(strPrefixKey);

            // For each device id, the ButtonType key, its DefaultHandlerTemplate key with the
            // device name, and its InterfaceVersion key are recorded and dropped.
            ArrayList deviceIDs = ListDeviceIDs();
            for (int index = 0; index < deviceIDs.Count; index++)
            {
                int deviceID = int.Parse(deviceIDs[index].ToString());
                string strButtonType = strPrefix + "/HandlerList/ButtonType[" + deviceID.ToString() + "]";
                RemoveApplicationKeyBases(strButtonType);
                string strTemplate = strButtonType + "/DefaultHandlerTemplate/" + DefaultHandlerConfig.GetDeviceName(deviceID.ToString());
                RemoveApplicationKeyBases(strTemplate);
                string strInterfaceVersion = strButtonType + "/InterfaceVersion";
                RemoveApplicationKeyBases(strInterfaceVersion);

                // Keys are matched with Contains against literal text that ends in the application
                // name and "*", so any indexed key containing that text is removed.
                string strAppKeyBase = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + DefaultHandlerConfig.GetTheDHDLL(deviceID.ToString()) + "/" + strAppName + "*";
                // Iterates a copy because RemoveApplicationKeyBases removes from mIndexedData, and
                // a Hashtable enumerator throws once its table changes.
                Hashtable indexedCopy = (Hashtable)mIndexedData.Clone();
                foreach (DictionaryEntry entry in indexedCopy)
                {
                    if (((string)entry.Key).Contains(strAppKeyBase))
                    {
                        RemoveApplicationKeyBases(entry.Key.ToString());
                    }
                }
            }
            // Symbology and default-handler data are updated for every recorded key. Each recorded
            // key is then dropped from mUserCfgData, before the remaining indexes are renumbered.
            UpdateOtherApplicationData(strAppName);
            arrRemovedData = arrRemoveItems;
            foreach (object item in arrRemovedData)
            {
                if (mUserCfgData.ContainsKey(item))
                {
                    mUserCfgData.Remove(item);
                }
            }
            ReOrderAllApplicationIndexes();
        }

        /// <summary>
        /// Marks the key base as removed and drops it from the indexed data
        /// </summary>
        /// <param name="strKeyBase">Key base to remove</param>
        private void RemoveApplicationKeyBases(string strKeyBase)
        {
            // Records the key whether or not mIndexedData holds it.
            arrRemoveItems.Add(strKeyBase);
            mIndexedData.Remove(strKeyBase);
        }

        /// <summary>
        /// Updates the symbologies and default handler data of the removed items
        /// </summary>
        /// <param name="strAppName">Name of the removed application</param>
        private void UpdateOtherApplicationData(string strAppName)
        {
            // _bcSymbology keeps the object InitializeBarcodeSymbologies returns. Each recorded
            // key, together with the removed name, goes to RemoveApplicationSymbologies and then
            // to UpdateApplicationData.
            _bcSymbology = BarcodeSymbologies.InitializeBarcodeSymbologies();
            DefaultHandlerConfig dhConfig = DefaultHandlerConfig.InitializeDHConfig();
            foreach (object item in arrRemoveItems)
            {
                _bcSymbology.RemoveApplicationSymbologies(item.ToString(), strAppName);
                dhConfig.UpdateApplicationData(item.ToString());
            }
        }

        /// <summary>
        /// Renames the selected application after confirmation
        /// </summary>
        /// <returns>True if the application was renamed</returns>
        private bool ModifyApplicationName()
        {
            bool blnIsModified = false;
            // An empty cell marks the row with the required-field error and returns false without
            // renaming.
            if (string.IsNullOrEmpty((string)dgvWrapperControl.CurrentCell.Value))
            {
                dgvWrapperControl.CurrentRow.ErrorText = Resources.IDS_REQUIRED;
                return blnIsModified;
            }
            // A name equal to the node text, ignoring case and the node text's surrounding spaces,
            // counts as no change.
            if (String.Compare((string)dgvWrapperControl.CurrentCell.Value, treeView1.SelectedNode.Text.Trim(), true) == 0)
            {
                return blnIsModified;
            }

            string strNewName = dgvWrapperControl.CurrentCell.Value.ToString().Trim();
            string strShortName = treeView1.SelectedNode.Text;
            // Long names are shortened for the message only: "Radiology Viewer" (16 characters)
            // becomes "Radiology ...", its first ten characters plus three dots.
            if (strShortName.Length > 10)
            {
                strShortName = strShortName.Substring(0, 10) + "...";
            }
            string strMessage = String.Format(Resources.IDS_APPEDIT, strShortName, strShortName);

            // A duplicate name is refused. The cell and the text box are set back to the node text
            // when the cell differs from it.
            if (!IsApplicationUnique(strNewName))
            {
                if (String.Compare(dgvWrapperControl.CurrentRow.Cells[1].Value.ToString().Trim(), treeView1.SelectedNode.Text.Trim(), true) != 0)
                {
                    txbtnControl.Text = treeView1.SelectedNode.Text.Trim();
                    dgvWrapperControl.CurrentRow.Cells[1].Value = treeView1.SelectedNode.Text.Trim();
                }
                return blnIsModified;
            }

            DialogResult result;
            // Once IsApplicationNameModified is set, the rename goes ahead without a prompt.
            if (!IsApplicationNameModified)
            {
                result = MessageBox.Show(strMessage, Resources.IDS_MSGBOXTITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            }
            else
            {
                result = DialogResult.Yes;
            }

            // The rename is a removal plus an add. The old keys are removed while the node is
            // still selected, the node is taken out, and AddingNewApplication adds the name from
            // column 1 under the parent, which is held in ClickedTreeNode.
            if (result == DialogResult.Yes)
            {
                blnIsModified = true;
                RemoveTheApplicationNode();
                TreeNode parentNode = treeView1.SelectedNode.Parent;
                string strAppName = dgvWrapperControl.CurrentRow.Cells[1].Value.ToString();
                parentNode.Nodes.Remove(treeView1.SelectedNode);
                ClickedTreeNode = parentNode;
                AddingNewApplication(strAppName);
                BtnApply.Enabled = true;
            }
            else
            {
                // On refusal, IsApplicationNameReverted is set and the old name is restored in the
                // text box and the cell.
                IsApplicationNameReverted = true;
                txbtnControl.textbox1.Text = treeView1.SelectedNode.Text;
                dgvWrapperControl.CurrentRow.Cells[1].Value = treeView1.SelectedNode.Text;
            }
            return blnIsModified;
        }

        /// <summary>
        /// Renumbers the application entries and their prefixes from zero
        /// </summary>
        private void ReOrderAllApplicationIndexes()
        {
            // Works on a copy because mIndexedData changes inside the loop. Name keys that regApp
            // matches and that do not contain "Prefix" get new indexes 0, 1, 2 in the Hashtable's
            // enumeration order, which need not follow the old indexes.
            Hashtable indexedCopy = (Hashtable)mIndexedData.Clone();
            Hashtable reorderedData = new Hashtable();
            int appIndex = 0;
            foreach (DictionaryEntry entry in indexedCopy)
            {
                Match appMatch = DefaultHandlerConfig.regApp.Match(entry.Key.ToString());
                if (appMatch.Success && !((string)entry.Key).Contains("Prefix"))
                {
                    string strValue = (string)entry.Value;
                    // Each old name key and its Prefix key move into reorderedData under the new
                    // index, leave mIndexedData and mUserCfgData, and are added to arrRemovedData
                    // once. Example: with Application[0] and Application[3] left, the two become 0
                    // and 1 in whichever order they are enumerated.
                    string strOldPrefixKey = entry.Key + "/Prefix";
                    string strNewAppKey = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[" + appIndex.ToString() + "]";
                    if (!reorderedData.ContainsKey(strNewAppKey))
                    {
                        reorderedData.Add(strNewAppKey, strValue);
                    }
                    mIndexedData.Remove(entry.Key);
                    if (mUserCfgData.ContainsKey(entry.Key))
                    {
                        mUserCfgData.Remove(entry.Key);
                    }
                    if (!arrRemovedData.Contains(entry.Key))
                    {
                        arrRemovedData.Add(entry.Key);
                    }

                    string strNewPrefixKey = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[" + appIndex.ToString() + "]/Prefix";
                    // The prefix value can still be read here because, so far, only this entry's
                    // name key has been removed.
                    strValue = (string)mIndexedData[strOldPrefixKey];
                    if (!reorderedData.ContainsKey(strNewPrefixKey))
                    {
                        reorderedData.Add(strNewPrefixKey, strValue);
                    }
                    mIndexedData.Remove(strOldPrefixKey);
                    if (mUserCfgData.ContainsKey(strOldPrefixKey))
                    {
                        mUserCfgData.Remove(strOldPrefixKey);
                    }
                    if (!arrRemovedData.Contains(strOldPrefixKey))
                    {
                        arrRemovedData.Add(strOldPrefixKey);
                    }
                    appIndex++;
                }
            }

            // All old keys are gone before the new ones are added, so a new key equal to an old
            // one goes back into mIndexedData, and into mUserCfgData where absent.
            foreach (DictionaryEntry entry in reorderedData)
            {
                if (!mIndexedData.ContainsKey(entry.Key.ToString()))
                {
                    mIndexedData.Add(entry.Key, entry.Value);
                    if (!mUserCfgData.ContainsKey(entry.Key))
                    {
                        mUserCfgData.Add(entry.Key, entry.Value);
                    }
                }
            }
            ReorderApplicationNodeIndexes();
        }

        /// <summary>
        /// Updates the data index of each application tree node from the indexed data
        /// </summary>
        private void ReorderApplicationNodeIndexes()
        {
            // Takes the first APPLICATION node found depth-first and renumbers it and its
            // siblings, which requires such a node to exist. Siblings whose text matches no name
            // key, compared case-sensitively, keep their old index.
            TreeNode applicationNode = LocateApplicationNode(treeView1.Nodes[0]);
            TreeNode parentNode = applicationNode.Parent;
            foreach (TreeNode childNode in parentNode.Nodes)
            {
                foreach (DictionaryEntry entry in mIndexedData)
                {
                    // Matches by displayed text against the application name keys, so it depends
                    // on application names being unique. ModifyApplicationName checks this through
                    // IsApplicationUnique.
                    if (DefaultHandlerConfig.regApp.IsMatch(entry.Key.ToString()) && String.Compare((string)entry.Value, childNode.Text, false) == 0)
                    {
                        // The index is the text between the key's first "[" and first "]":
                        // ".../Application[4]" gives 4.
                        string strKey = entry.Key.ToString();
                        int startIndex = strKey.IndexOf("[");
                        int endIndex = strKey.IndexOf("]");
                        string strIndex = strKey.Substring(startIndex + 1, endIndex - startIndex - 1);
                        ((TreeNodeTag)childNode.Tag).DataIndex = int.Parse(strIndex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first application node below the given node
        /// </summary>
        /// <param name="tnnode">Node to start the search from</param>
        /// <returns>The application node, or null if none found</returns>
        private TreeNode LocateApplicationNode(TreeNode tnnode)
        {
            // Searches depth-first, parent before children, and returns the first APPLICATION node
            // met, or null when the subtree has none. Every visited node must carry a TreeNodeTag.
            if (((TreeNodeTag)tnnode.Tag).Type == NodeType.APPLICATION)
            {
                return tnnode;
            }
            TreeNode foundNode = null;
            foreach (TreeNode childNode in tnnode.Nodes)
            {
                foundNode = LocateApplicationNode(childNode);
                if (foundNode != null && ((TreeNodeTag)foundNode.Tag).Type == NodeType.APPLICATION)
                {
                    break;
                }
            }
            return foundNode;
        }

        /// <summary>
        /// Lists the distinct, non-zero device ids of the templates
        /// </summary>
        /// <returns>Sorted list of device ids</returns>
        private ArrayList ListDeviceIDs()
        {
            // Collects each distinct index value from the template table once and skips values
            // that parse to 0; int.Parse throws on a non-numeric value.
            ArrayList deviceIDs = new ArrayList();
            foreach (DictionaryEntry entry in XMLMgr.mTemplateNameIndexData)
            {
                if (!deviceIDs.Contains((string)entry.Value) && int.Parse(entry.Value.ToString()) != 0)
                {
                    deviceIDs.Add((string)entry.Value);
                }
            }
            // The values stay strings, so the sort is by text and "10" comes before "2"; callers
            // parse each back to an int.
            deviceIDs.Sort();
            return deviceIDs;
        }

        #endregion
    }
    #endregion
#pragma warning restore 612, 618
}
