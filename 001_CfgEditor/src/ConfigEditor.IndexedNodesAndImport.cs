/*
 * Builds and edits the indexed parts of the configuration tree, and imports replacement XML
 * definition files. Indexed entries such as loopback items and applications are read by key into
 * mIndexedData and shown as numbered tree nodes. When the user adds or removes a node,
 * mIndexedData is kept in step with mUserCfgData, mIndexedDefaults and arrRemovedData. The
 * right-click menu comes from treeView1_MouseUp, which stores the node in ClickedTreeNode for the
 * Add and Remove handlers. Import runs ProcessXMLs as a chain of checks, each of which stops the
 * chain on failure, then backs up and copies files, merges and rebuilds the tree. The filePattern
 * and strBackupDir fields carry state between those steps.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;
using System.Reflection.Emit;
using System.Security;
using System.Resources;

namespace CfgEditor
{
    public partial class ConfigEditor : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fills the grid from a two-level template. Under each child element, item elements are
        /// shown only if their key attribute contains strButtonType. ItemGroup elements have all
        /// their children shown, without that filter. Element names are compared ignoring case.
        /// </summary>
        private void ConstructKeyPairs(XmlNode xmlDHTemplatenode, string strButtonType)
        {
            // Cleared first so rows from an earlier template do not remain.
            dgvWrapperControl.Rows.Clear();
            for (int iParentNode = 0; iParentNode < xmlDHTemplatenode.ChildNodes.Count; iParentNode++)
            {
                XmlNode xmlChildNode = xmlDHTemplatenode.ChildNodes[iParentNode];
                if (xmlChildNode != null && xmlChildNode.HasChildNodes)
                {
                    for (int iChild = 0; iChild < xmlChildNode.ChildNodes.Count; iChild++)
                    {
                        XmlNode xmlGrandChildNode = xmlChildNode.ChildNodes[iChild];
                        if (string.Compare(xmlGrandChildNode.Name, "item", true) == 0)
                        {
                            // Contains is a substring test, so a button type "Scan" also matches a
                            // key such as "ScanLeft".
                            if (xmlGrandChildNode.Attributes["key"].Value.ToString().Contains(strButtonType))
                            {
                                DisplayItemData(xmlGrandChildNode);
                            }
                        }
                        else if (string.Compare(xmlGrandChildNode.Name, "ItemGroup", true) == 0)
                        {
                            // Children of an ItemGroup are passed on whatever their name or key,
                            // unlike the single items above.
                            foreach (XmlNode itemNode in xmlGrandChildNode.ChildNodes)
                            {
                                DisplayItemData(itemNode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///To fill the indexed data
        /// </summary>
        /// <param name="sectionNode"></param>
        /// <param name="treeNode"></param>
        private void DisplayIndexedData(XmlNode sectionNode, TreeNode treeNode)
        {
            // Adds one child tree node per stored index of an indexed section. FillIndexeddata
            // loads the matching keys into mIndexedData and returns the key base. The template's
            // first item key is appended to that base to form a pattern containing "...". The
            // number of consecutive indexes from 0 found in mIndexedData decides how many children
            // are created.
            string strTempKey = "";
            string parent = "";
            string strKeyBase = "";
            // index ends as the count of consecutive indexes found from 0. With entries for [0],
            // [1] and [3] it stops at 2, so [3] gets no node.
            int index = 0;
            string appName = string.Empty;
            //To Read the key-data of muultiple application and button handling....
            FillIndexeddata(sectionNode, out strKeyBase);
            TreeNode appNode;

            // Nothing below runs when mIndexedData holds no entries.
            int count = mIndexedData.Count;
            string strTemplateName = sectionNode.Attributes["UseTemplate"].Value.ToString();
            XmlNode tempNode = xmlManager.GetTemplateNode(strTemplateName, false);
            if (count > 0)
            {
                // The first attribute of the first item is taken as the item key. When that key is
                // empty, the base alone names the value, so its trailing slashes are trimmed:
                // "/A/App[...]/" becomes "/A/App[...]".
                strTempKey = tempNode["configgroup"]["item"].Attributes[0].Value.ToString();
                if (strTempKey == "") strKeyBase = strKeyBase.TrimEnd("/".ToCharArray());
                parent = strKeyBase + strTempKey;
                // DefaultHandler children are built by ConstructDefaulthandlerNode; index stays 0
                // for it, so the loop below adds nothing. Other templates probe keys by replacing
                // the dots of "[...]", so "/A/App[...]/Name" is tested as "/A/App[0]/Name", then
                // "/A/App[1]/Name", and so on.
                if (string.Compare(strTemplateName, "DefaultHandler", true) == 0)
                    ConstructDefaulthandlerNode(tempNode, treeNode, parent);
                else
                    while (mIndexedData.ContainsKey(parent.Replace("...", index.ToString())))
                        ++index;

                // This comparison is case-sensitive, unlike the DefaultHandler one above. The
                // parent tree node is named after the section's name element.
                if (string.Compare(strTemplateName, "DefaultHandleApplication", false) == 0)
                {
                    strApplicationParentName = sectionNode["name"].InnerText;
                    treeNode.Name = strApplicationParentName;
                }
                //index is no of child nodes
                for (int i = 0; i < index; ++i)
                {
                    TreeNodeTag tag = new TreeNodeTag(); //Tag for the treenode................
                    // The node type comes from the name attribute of the template's parent
                    // element, not from strTemplateName.
                    string strNodeType = tempNode.ParentNode.Attributes["name"].Value.ToString();//Identifying the NodeType
                    switch (strNodeType)
                    {
                        case "DefaultHandler":
                            tag.Type = NodeType.DEFAULTDATA;
                            break;
                        case "DefaultHandleApplication":
                            tag.Type = NodeType.APPLICATION;
                            // Each application pass renames the parent to its own text, replacing
                            // the name set from the section before the loop.
                            treeNode.Name = treeNode.Text;
                            break;
                        default:
                            tag.Type = NodeType.LOOPBACKDATA;
                            break;
                    }
                    // appName is set here only when the template has a name element. It forms the
                    // lookup key for the non-loopback nodes below.
                    if (tempNode["name"] != null)
                    {
                        appName = "Application[" + i + "]";
                    }
                    if (tag.Type == NodeType.LOOPBACKDATA)
                    {
                        // Loopback children are labelled from the template's name pattern, so
                        // "Item[...]" becomes "Item[2]" for i = 2. The label is also used as the
                        // node's Name.
                        appName = tempNode["name"].InnerText.Trim().Replace("[...]", "[" + i + "]");
                        appNode = treeNode.Nodes.Add(appName);
                        appNode.Name = appName;
                    }
                    else
                    {
                        // Other children are labelled with the value stored in mIndexedData under
                        // the fixed DefaultHandler key prefix plus "Application[i]". The stored
                        // value is shown, not the key.
                        string strApp = (string)mIndexedData["/Intel/HealthcareSDK/ToolTray/DefaultHandler/" + appName];
                        appNode = treeNode.Nodes.Add(strApp);
                        appNode.Name = strApp;
                    }

                    // DataIndex ties the tree node to its index in the stored keys. The Remove
                    // handler lowers it when an earlier sibling is deleted.
                    tag.DataIndex = i;
                    appNode.Tag = tag;
                    //Display the default-Data........
                    if (tag.Type == NodeType.APPLICATION)
                    {
                        if ((tempNode != null) && (tempNode["DefaultHandlerData"] != null))
                        {
                            // Only application nodes have their default-handler data shown while
                            // the tree is built.
                            DisplayDefaultHandlerData(tempNode["DefaultHandlerData"],
                                appNode, tag.DataIndex, true, false);
                        }//if

                    }//if
                }//for
            }//if
        }//func

        /// <summary>
        /// To fill partail key data
        /// </summary>
        /// <param name="sectionNode">section node</param>
        /// <param name="strkeyarr">key</param>
        private void FillIndexeddata(XmlNode sectionNode, out string strkeyarr)
        {
            // Loads into mIndexedData the entries for the section's template and hands back the
            // template text as the key base. Removing "[...]/" gives the prefix ReadPartialkey
            // searches: "/A/App[...]/" gives "/A/App". strRemoveIndex is set only for
            // DefaultHandler, to the pattern with just "[...]" removed ("/A/App/" here).
            string strTemplateName = sectionNode.Attributes["UseTemplate"].Value;
            strkeyarr = "";
            // The template is fetched with true here, unlike the false used by DisplayIndexedData.
            // Its inner text is the key pattern.
            XmlNode tempNode = xmlManager.GetTemplateNode(strTemplateName, true);
            strkeyarr = tempNode.InnerText;
            string strRemoveIndex = "";
            if (string.Compare(strTemplateName, "DefaultHandler", true) == 0)
                strRemoveIndex = strkeyarr.Replace("[...]", "");
            string partialkey = strkeyarr.Replace("[...]/", "");
            //Read the key-data pair of each index
            ConfigManager.ReadPartialkey(ref mIndexedData, partialkey, strRemoveIndex);
        }

        /// <summary>
        /// To handled right clicks on nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void treeView1_MouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs args)
        {
            // Builds and shows the right-click menu for the node under the pointer. That node is
            // stored in ClickedTreeNode, which the Add and Remove handlers read. Leaf entries of
            // indexed sections get Remove. A PARENT node whose parent is not an application is
            // treated as a container of such entries and gets Add, unless it already holds the
            // limit for its children's type.
            bool blnNodeIsParentOfApp = false;

            ClickedTreeNode = treeView1.GetNodeAt(args.X, args.Y);

            if (ClickedTreeNode != null)
            {
                // While validation errors remain, the selection is put back on the previous node
                // and no menu is shown.
                if (DoesErrorExits())
                {
                    if (m_prevSelTreeNode != null)
                        treeView1.SelectedNode = m_prevSelTreeNode;

                    return;
                }
                // The root node carries the PLUGIN type and gets no menu. The casts require every
                // node to carry a TreeNodeTag.
                if (args.Button == MouseButtons.Right && ((TreeNodeTag)ClickedTreeNode.Tag).Type != NodeType.PLUGIN)
                {
                    //Hack for detecting the parent node of Application node?..
                    if (((TreeNodeTag)ClickedTreeNode.Tag).Type == NodeType.PARENT
                        && ((TreeNodeTag)ClickedTreeNode.Parent.Tag).Type != NodeType.APPLICATION)
                        blnNodeIsParentOfApp = true;

                    // A container is not selected on right-click. An entry is selected, so the
                    // Remove handler's use of SelectedNode refers to it.
                    if (!blnNodeIsParentOfApp)
                        treeView1.SelectedNode = ClickedTreeNode;

                    //allow the context menu to be displayed only for executables
                    NodeType SelectedNodeType = ((TreeNodeTag)ClickedTreeNode.Tag).Type;
                    if ((SelectedNodeType == NodeType.LOOPBACKDATA ||
                        SelectedNodeType == NodeType.DEFAULTDATA ||
                        SelectedNodeType == NodeType.APPLICATION ||
                        blnNodeIsParentOfApp
                        ))
                    {
                        // A new ContextMenu is built on every click and replaces the one attached
                        // before. Its single item, at index 0, is wired to the handler.
                        MenuItem menuItem = new MenuItem();

                        if (!blnNodeIsParentOfApp)
                        {
                            menuItem.Text = Resources.IDS_REMOVEMENU;  //"Remove"
                            ClickedTreeNode.ContextMenu = new ContextMenu();
                            ClickedTreeNode.ContextMenu.MenuItems.Add(menuItem);
                            ClickedTreeNode.ContextMenu.MenuItems[0].Click += new System.EventHandler(ConfigEditorRemove_Click);
                        }
                        else
                        {
                            TreeNode node = null;
                            // The limit is chosen by the first child's type. With
                            // mApplicationNodeLimit 4 and four application children, the method
                            // returns and no Add menu appears. An empty container skips this check
                            // and is offered Add.
                            if (ClickedTreeNode.Nodes.Count > 0)
                            {
                                int count = ClickedTreeNode.Nodes.Count;
                                node = ClickedTreeNode.Nodes[0];
                                TreeNodeTag tag = (TreeNodeTag)node.Tag;
                                switch (tag.Type)
                                {
                                    case NodeType.APPLICATION:
                                        if (mApplicationNodeLimit == count)
                                            return;
                                        break;
                                    case NodeType.DEFAULTDATA:
                                        if (mDefaultHandlerLimit == count)
                                            return;
                                        break;
                                    case NodeType.LOOPBACKDATA:
                                        if (mLoopbackDataLimit == count)
                                            return;
                                        break;
                                }
                            }

                            menuItem.Text = Resources.IDS_ADDMENU; // "Add";
                            ClickedTreeNode.ContextMenu = new ContextMenu();
                            ClickedTreeNode.ContextMenu.MenuItems.Add(menuItem);
                            ClickedTreeNode.ContextMenu.MenuItems[0].Click += new System.EventHandler(ConfigEditorAdd_Click);
                        }
                        // The menu opens at the click point in tree view coordinates.
                        ClickedTreeNode.ContextMenu.Show(this.treeView1, new Point(args.X, args.Y));
                    }
                }
            }
        }

        /// <summary>
        /// To Remove Loopback symbologies and Local applications
        /// </summary>
        /// <param name="e"></param>
        /// <param name="args"></param>
        private void ConfigEditorRemove_Click(Object e, EventArgs args)
        {
            // Loopback entries are removed by shifting later indexes down. For each grid row whose
            // first cell tag holds a key, the values at index n+1 are copied to n, up to the last
            // sibling. Only the last index's keys are then deleted and queued in arrRemovedData.
            // Other entry types go through a confirmation and RemoveTheApplicationNode.
            if (((TreeNodeTag)ClickedTreeNode.Tag).Type == NodeType.LOOPBACKDATA)
            {
                TreeNode nodeChild = null;
                if (ClickedTreeNode != null)
                    nodeChild = ClickedTreeNode;
                int iTmp;
                string OldUniqueName = "";
                string strRemovedValKey = "";
                // The key index comes from the node's position among its siblings, and index from
                // the last sibling's position, so the shift runs from here to the end.
                int currentNodeIndex = nodeChild.Index;
                int index = nodeChild.Parent.LastNode.Index;
                TreeNode nextNode = nodeChild.NextNode;

                foreach (DataGridViewRow drv in ConfigEditor.dgvWrapperControl.Rows)
                {
                    iTmp = currentNodeIndex;
                    if (drv.Cells[0].Tag != null)
                    {
                        strRemovedValKey = drv.Cells[0].Tag.ToString();
                        while (iTmp < index)
                        {
                            // Example with siblings [0], [1], [2] and [0] removed: "K[0]" takes
                            // K[1]'s values, "K[1]" takes K[2]'s, and strRemovedValKey ends at
                            // "K[2]". The pre-increment advances iTmp once per pass. Replace
                            // changes every "[iTmp]" in the key.
                            OldUniqueName = strRemovedValKey.Replace(
                                "[" + iTmp + "]",
                                "[" + ++iTmp + "]"
                                );
                            if (XMLMgr.mIndexedDefaults.ContainsKey(strRemovedValKey))
                                XMLMgr.mIndexedDefaults[strRemovedValKey] = XMLMgr.mIndexedDefaults[OldUniqueName];
                            if (ConfigEditor.mIndexedData.ContainsKey(strRemovedValKey))
                                ConfigEditor.mIndexedData[strRemovedValKey] = ConfigEditor.mIndexedData[OldUniqueName];

                            // Every shifted index is written to mUserCfgData, added or
                            // overwritten, because its value changed though the user did not edit
                            // it.
                            if (!ConfigEditor.mUserCfgData.ContainsKey(strRemovedValKey))
                                ConfigEditor.mUserCfgData.Add(strRemovedValKey, ConfigEditor.mIndexedData[OldUniqueName]);
                            else
                                ConfigEditor.mUserCfgData[strRemovedValKey] = ConfigEditor.mIndexedData[OldUniqueName];

                            strRemovedValKey = OldUniqueName;
                        }
                        // With a single sibling, or when the last node is clicked, the loop does
                        // not run and the clicked node's own keys are deleted directly.
                        // arrRemovedData gets each key only once.
                        if (ConfigEditor.mUserCfgData.ContainsKey(strRemovedValKey))
                            ConfigEditor.mUserCfgData.Remove(strRemovedValKey);
                        if (ConfigEditor.mIndexedData.ContainsKey(strRemovedValKey))
                            ConfigEditor.mIndexedData.Remove(strRemovedValKey);
                        if (!ConfigEditor.arrRemovedData.Contains(strRemovedValKey))
                            ConfigEditor.arrRemovedData.Add(strRemovedValKey);

                        if (XMLMgr.mIndexedDefaults.ContainsKey(strRemovedValKey))
                            XMLMgr.mIndexedDefaults.Remove(strRemovedValKey);
                    }
                }

                {
                    // The previous sibling, or the parent when there is none, becomes the new
                    // selection.
                    TreeNode tempNode = nodeChild.PrevNode;
                    {
                        TreeNode selNode = null;
                        if (tempNode != null)
                            selNode = tempNode;
                        else
                            selNode = nodeChild.Parent;
                        // blnLastRemovedNode records whether the last sibling was removed.
                        // blnLoopbackNodeRemoved is true only for the duration of Remove.
                        if (nodeChild == nodeChild.Parent.LastNode)
                            blnLastRemovedNode = true;
                        blnLoopbackNodeRemoved = true;
                        nodeChild.Remove();

                        blnLoopbackNodeRemoved = false;
                        // Later siblings are renumbered to match the shifted keys: text "Item[3]"
                        // with DataIndex 3 becomes "Item[2]" with DataIndex 2.
                        while (nextNode != null)
                        {
                            iTmp = ((TreeNodeTag)(nextNode.Tag)).DataIndex;
                            nextNode.Text = nextNode.Text.Replace(
                                "[" + iTmp + "]",
                                "[" + --iTmp + "]"
                                );
                            ((TreeNodeTag)(nextNode.Tag)).DataIndex -= 1;
                            nextNode = nextNode.NextNode;
                        }
                        treeView1.SelectedNode = selNode;
                        BtnApply.Enabled = true;
                    }
                }
            }
            else
            {
                // For application and default-handler entries, the name in the prompt is cut to 10
                // characters plus "...": "ScannerApplication.exe" becomes "ScannerApp...". That
                // text fills both format placeholders.
                string displayNodeText = treeView1.SelectedNode.Text;

                if (displayNodeText.Length > 10)
                    displayNodeText = displayNodeText.Substring(0, 10) + "...";

                string strConfirmDelNode = string.Format(Resources.IDS_APPREMOVE, displayNodeText, displayNodeText);
                DialogResult dlgResult = MessageBox.Show(strConfirmDelNode,
                    Resources.IDS_MSGBOXTITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dlgResult == DialogResult.No)
                    return;

                // RemoveTheApplicationNode runs before the tree node is taken out, while
                // SelectedNode still refers to it.
                RemoveTheApplicationNode();

                TreeNode selNode = treeView1.SelectedNode.Parent;
                selNode.Nodes.Remove(treeView1.SelectedNode);
                BtnApply.Enabled = true;
            }
        }

        /// <summary>
        /// To Add Loopback symbologies and Local applications
        /// </summary>
        /// <param name="e"></param>
        /// <param name="args"></param>
        private void ConfigEditorAdd_Click(Object e, EventArgs args)
        {
            // Adds a child under the right-clicked container, recognised by a DataIndex of -1. The
            // section XML at the container's full path, and the name attribute of its parent
            // element, decide the kind. Loopback children are created here; application and
            // default-handler children go through AddNewApplication.
            TreeNode parentNode = null;
            XmlNode xmlDoc = null;
            TreeNode nodeChild = null;

            blnRestoredDefault = false;
            if (ClickedTreeNode != null)
                nodeChild = ClickedTreeNode;

            if (((TreeNodeTag)nodeChild.Tag).DataIndex == -1)
                parentNode = nodeChild;

            TreeNodeTag tag = new TreeNodeTag();
            // The menu built by treeView1_MouseUp is disposed; the next right-click builds a new
            // one.
            nodeChild.ContextMenu.Dispose();

            // count, the number of direct children, becomes the new index: children [0] to [2]
            // give 3.
            int count = parentNode.GetNodeCount(false);

            xmlDoc = XMLMgr.getXMLMgr().GetSectionNode(parentNode.FullPath);
            XmlAttributeCollection XMLNodeAttributes = xmlDoc.ParentNode.Attributes;

            string strNodeType = string.Empty;
            if (XMLNodeAttributes != null && XMLNodeAttributes["name"] != null)
                strNodeType = XMLNodeAttributes["name"].Value.ToString();

            switch (strNodeType)
            {
                case "DefaultHandleApplication":
                    tag.Type = NodeType.APPLICATION;
                    break;
                case "DefaultHandler":
                    // Default-handler indexes follow the last child's DataIndex instead. Children
                    // with DataIndex 0 and 2 give 3, where the child count would give 2.
                    count = ((TreeNodeTag)parentNode.LastNode.Tag).DataIndex + 1;
                    tag.Type = NodeType.DEFAULTDATA;
                    break;
                default:
                    tag.Type = NodeType.LOOPBACKDATA;
                    break;

            }

            if (tag.Type == NodeType.LOOPBACKDATA)
            {
                tag.DataIndex = count;
                // Newnode marks the entry as not yet stored. UpdateItemData then takes template
                // defaults for it and records its keys in mUserCfgData.
                tag.Newnode = true;
                TreeNode newnode = new TreeNode();
                newnode.Tag = tag;
                // "..." in the name pattern is replaced, so "Item[...]" becomes "Item[3]" when
                // count is 3.
                newnode.Text = xmlDoc["name"].InnerText.Replace("...", count.ToString());
                //Set name for new TreeNode
                newnode.Name = newnode.Text;
                parentNode.Nodes.Add(newnode);
                if (tag.Type != NodeType.APPLICATION)
                    BtnApply.Enabled = true;
                else
                    BtnOK.Enabled = false;
                // No keys are written here; only the tree node is added and selected.
                treeView1.SelectedNode = newnode;
            }
            else
                AddNewApplication();

        }
        /// <summary>
        /// Add new Local application
        /// </summary>
        private void AddNewApplication()
        {
            // Asks for an executable and adds it as an application entry, keeping only the file
            // name without its folder. When IsApplicationUnique rejects the name, it has already
            // shown its error. The dialog is then reopened by recursion until a unique name is
            // picked or the user cancels.
            OpenFileDialog tmpFDlg = new OpenFileDialog();
            tmpFDlg.Filter = Resources.IDS_FILE_EXE;
            string strAppName = string.Empty;
            if (DialogResult.Cancel == tmpFDlg.ShowDialog())
                return;
            strAppName = tmpFDlg.SafeFileName;

            if (!IsApplicationUnique(strAppName))
            {
                AddNewApplication();
                return;
            }

            AddingNewApplication(strAppName);
            BtnApply.Enabled = true;
        }
        /// <summary>
        /// To verify uniqueness of Local application
        /// </summary>
        /// <param name="strApplicationName"></param>
        /// <returns></returns>
        internal bool IsApplicationUnique(string strApplicationName)
        {
            // Looks for mIndexedData keys matching DefaultHandlerConfig.regApp whose values equal
            // the name, ignoring case, so "App.EXE" clashes with a stored "app.exe". The error is
            // shown at the first clash and the scan stops.
            bool blnUnique = true;
            foreach (DictionaryEntry de in ConfigEditor.mIndexedData)
            {
                if (DefaultHandlerConfig.regApp.IsMatch((string)de.Key) &&
                    string.Compare((string)de.Value, strApplicationName, true) == 0
                    )
                {
                    string strErr = string.Format(Resources.IDS_APP_UNIQUE, strApplicationName);
                    MessageBox.Show(strErr, Resources.IDS_ERROR, MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    blnUnique = false;
                    break;
                }
            }
            return blnUnique;
        }

        /// <summary>
        /// Create dummy node with default values to create new nodes
        /// </summary>
        /// <param name="ParentNode"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal XmlNode IndexedXmlNode(TreeNode ParentNode, int index)
        {
            // Produces the XML for the selected indexed entry with its item defaults filled in,
            // and adds any missing keys to mIndexedData via UpdateIndexedHashtable with blnRegNew
            // false. The type of treeView1.SelectedNode, not of ParentNode, picks the source.
            // PARENT nodes give null.
            XmlNode xmlDoc = null;
            TreeNode nodeChild = treeView1.SelectedNode;
            NodeType nodeType = ((TreeNodeTag)(nodeChild.Tag)).Type;
            if (nodeType == NodeType.PARENT)
                return null;

            //Creating indexed xml node for remove/add
            switch (nodeType)
            {
                case NodeType.APPLICATION:
                    xmlDoc = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
                    break;
                case NodeType.DEFAULTDATA:
                    xmlDoc = xmlManager.GetTemplateNode("DefaultHandler", false);
                    break;
                case NodeType.BUTTONHANDLER:
                    xmlDoc = GetButtonTemplateNode(index, ((TreeNodeTag)(ParentNode.Tag)).DataIndex);
                    break;
                default:
                    // The deep clone keeps the default rewrites made by UpdateItemData off the
                    // section node held by xmlManager.
                    xmlDoc = xmlManager.GetSectionNode(ParentNode.FullPath).CloneNode(true);
                    break;
            }
            // Only the configgroup child holds keybase and item elements. A source without one
            // gives null, which UpdateIndexedHashtable skips.
            XmlNode tempnode = xmlDoc["configgroup"];
            UpdateIndexedHashtable(tempnode, treeView1.SelectedNode, index, false);
            return (xmlDoc);
        }

        /// <summary>
        /// To Update CFG data
        /// </summary>
        /// <param name="tempnode"></param>
        /// <param name="objNode"></param>
        /// <param name="index"></param>
        /// <param name="blnRegNew"></param>
        internal void UpdateIndexedHashtable(XmlNode tempnode, TreeNode objNode, int index, bool blnRegNew)
        {
            // Walks the configgroup children in document order. A keybase element sets the base
            // for every later item until the next keybase, so order matters. Items before any
            // keybase get an empty base. Items inside an ItemGroup are handled the same way; other
            // elements are ignored.
            string keybase = "";
            XmlNode xmlChildNode = null;
            if (tempnode != null)
            {
                for (int iParentNode = 0; iParentNode < tempnode.ChildNodes.Count; iParentNode++)
                {
                    xmlChildNode = tempnode.ChildNodes[iParentNode];
                    if (string.Compare(xmlChildNode.Name, "keybase", true) == 0)
                    {
                        keybase = "";
                        keybase = xmlChildNode.InnerText;
                    }
                    else if (string.Compare(xmlChildNode.Name, "item", true) == 0)
                    {
                        UpdateItemData(xmlChildNode, objNode, index, keybase, blnRegNew);
                    }
                    else if (string.Compare(xmlChildNode.Name, "ItemGroup", true) == 0)
                    {
                        foreach (XmlNode itemNode in xmlChildNode.ChildNodes)
                        {
                            if (string.Compare(itemNode.Name, "item", true) == 0)
                                UpdateItemData(itemNode, objNode, index, keybase, blnRegNew);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// To Update CFG Item
        /// </summary>
        /// <param name="xmlChildNode"></param>
        /// <param name="objNode"></param>
        /// <param name="index"></param>
        /// <param name="keybase"></param>
        /// <param name="blnRegNew"></param>
        private void UpdateItemData(XmlNode xmlChildNode, TreeNode objNode, int index, string keybase, bool blnRegNew)
        {
            // Turns one template item into a concrete key for the given index and adds it to
            // mIndexedData if missing. It registers new or application entries in mUserCfgData and
            // records the XML default in mIndexedDefaults. Finally it writes the recorded default
            // back into the item.
            string key;
            string cfgvalue = "";
            string actRegKey = "";
            bool blnfound;

            //Read the key from template
            XmlAttributeCollection XMLNodeAttributes = xmlChildNode.Attributes;
            if (XMLNodeAttributes != null && XMLNodeAttributes["key"] != null)
            {
                // Keybase "/A/Sym[...]/" and key "Name" give "/A/Sym[...]/Name", then
                // "/A/Sym[2]/Name" for index 2. An empty key gives "/A/Sym[...]" instead.
                // Default-handler index 0 drops the brackets, giving "/A/Sym/Name". Without a key
                // attribute, actRegKey stays empty.
                key = XMLNodeAttributes["key"].Value.Trim();
                if (key.Equals(string.Empty))
                    actRegKey = keybase.TrimEnd("/".ToCharArray());
                else
                    actRegKey = keybase + key;

                //Replace the index wild characters with actual index
                if (((TreeNodeTag)objNode.Tag).Type == NodeType.DEFAULTDATA &&
                    index == 0)
                    actRegKey = actRegKey.Replace("[...]", "");
                else
                    actRegKey = actRegKey.Replace("[...]", "[" + index + "]");
            }


            actRegKey = actRegKey.Trim();
            // The item must have a default element; its text is the template default used below.
            string strXmlDefVal = xmlChildNode["default"].InnerText;

            //If key is to be removed: return it simply.
            if (ConfigEditor.mRemovableKeys.Contains(actRegKey))
                return;

            // Existing entries are left as they are. A missing key stores the template default
            // when blnRegNew or blnfound is set, when the node is new, or when restore-default was
            // clicked. Only otherwise does it store the value from getCfgValue.
            if (ConfigEditor.mIndexedData.ContainsKey(actRegKey) == false)
            {
                cfgvalue = getCfgValue(actRegKey, out blnfound);
                actRegKey = actRegKey.Trim();
                if (blnRegNew || blnfound)
                {
                    if (!mIndexedData.ContainsKey(actRegKey))
                        mIndexedData.Add(actRegKey, strXmlDefVal);
                }
                else if (((TreeNodeTag)objNode.Tag).Newnode)
                    mIndexedData.Add(actRegKey, strXmlDefVal);
                else if (blnRestoreDefaultClicked == false)
                    mIndexedData.Add(actRegKey, cfgvalue);
                else
                    mIndexedData.Add(actRegKey, strXmlDefVal);
            }
            // A new entry outside a removal pass is taken off arrRemovedData, so re-adding an
            // index removed earlier cancels that removal, and it is added to mUserCfgData.
            // Application entries are added too while blnIsApplicationLaunched is false.
            if (((TreeNodeTag)objNode.Tag).Newnode && !blnRemoved)
            {
                ConfigEditor.arrRemovedData.Remove(actRegKey);
                if (ConfigEditor.mUserCfgData.ContainsKey(actRegKey) == false)
                    ConfigEditor.mUserCfgData.Add(actRegKey, ConfigEditor.mIndexedData[actRegKey]);
            }
            else if (((TreeNodeTag)objNode.Tag).Type == NodeType.APPLICATION &&
                !ConfigEditor.blnIsApplicationLaunched && ConfigEditor.mUserCfgData.ContainsKey(actRegKey) == false)
            {
                ConfigEditor.mUserCfgData.Add(actRegKey, ConfigEditor.mIndexedData[actRegKey]);
            }
            // The first default recorded for a key is kept. A null entry is filled in, but a
            // non-null one is not replaced here.
            if (!XMLMgr.mIndexedDefaults.ContainsKey(actRegKey))
                XMLMgr.mIndexedDefaults.Add(actRegKey, strXmlDefVal);
            else if (XMLMgr.mIndexedDefaults[actRegKey] == null)
                XMLMgr.mIndexedDefaults[actRegKey] = strXmlDefVal;

            // The item's default element is overwritten with the recorded default, so the XML from
            // IndexedXmlNode carries mIndexedDefaults' values.
            xmlChildNode["default"].InnerText = XMLMgr.mIndexedDefaults[actRegKey].ToString();
        }
        /// <summary>
        /// To replace XMLs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReplaceSourceXML(Object sender, EventArgs e)
        {
            // Menu handler that starts the XML import.
            ProcessXMLs();
        }

        /// <summary>
        /// The steps run in order: pick and confirm files, validate against the schema, check
        /// versions, and check that each file replaces an existing one. Then back up and copy
        /// (skipped when the files already sit in the Xml folder), merge, and rebuild the tree. A
        /// failed step ends the import with the default cursor. Only a failed merge restores the
        /// backup first.
        /// </summary>
        private void ProcessXMLs()
        {
            if (!OpenFileDialogForXMLs())
                return;
            Cursor.Current = Cursors.WaitCursor;
            if (!ValidateXMLDefinition())
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            if (!MCAVersionCheck())
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            if (!FileExistsInDestFolder())
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            // When source and destination match, nothing is backed up or copied, and strBackupDir
            // keeps whatever value it had before.
            if (!IsSrcDestSame && !BackupAndCopy())
            {
                Cursor.Current = Cursors.Default;
                return;
            }


            if (!MergeConfiguration())
            {
                RestoreBackupFiles();
                Cursor.Current = Cursors.Default;
                return;
            }

            ConstructTreeNodesUI();
            Cursor.Current = Cursors.Default;
        }

        private bool OpenFileDialogForXMLs()
        {
            bool isContinue = false;
            // Several files can be picked, starting in the program folder. Full paths and bare
            // names go into selectedXMLs and selectedXMLFileNames, which later steps pair by
            // position.
            xmlFileDialog = new OpenFileDialog();
            xmlFileDialog.Filter = Resources.IDS_XMLFILE_FILTER;
            xmlFileDialog.Multiselect = true;
            xmlFileDialog.InitialDirectory = strCurrentExePath;
            if (xmlFileDialog.ShowDialog(this) == DialogResult.Cancel)
            {
                return false;
            }

            selectedXMLs = xmlFileDialog.FileNames;
            selectedXMLFileNames = xmlFileDialog.SafeFileNames;
            // Only the first file's folder is compared with the program's Xml folder, ignoring
            // case.
            string strSourceXMLFolder = System.IO.Path.GetDirectoryName(selectedXMLs[0]);
            string strDestinationFloder = strCurrentExePath + Path.DirectorySeparatorChar + "Xml";

            IsSrcDestSame = (string.Compare(strSourceXMLFolder, strDestinationFloder, true) == 0);

            if (!CheckForNamingConvention())
            {
                return false;
            }

            // The prompt includes the middle sentence only when files will be copied in from
            // another folder.
            string strMessage = Resources.IDS_MERGE_XML_1;
            if (!IsSrcDestSame)
                strMessage += " " + Resources.IDS_MERGE_XML_2;
            strMessage += " " + Resources.IDS_MERGE_XML_3;

            DialogResult dlgResult = MessageBox.Show(strMessage,
                Resources.IDS_MSGBOXTITLE, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);

            if (dlgResult == DialogResult.Yes)
            {
                isContinue = true;
            }

            return isContinue;
        }

        private bool CheckForNamingConvention()
        {
            // Each picked name must match regSystemXml or regPluginXML. The first name matching
            // neither shows one error and stops the check.
            bool isTrue = true;
            foreach (string strXmlFileName in selectedXMLFileNames)
            {
                if (!regSystemXml.IsMatch(strXmlFileName) && !regPluginXML.IsMatch(strXmlFileName))
                {
                    isTrue = false;
                    MessageBox.Show(Resources.IDS_NAMINGCONVMISMATCH,
                        Resources.IDS_MSGBOXTITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                }
            }
            return isTrue;
        }

        private bool MCAVersionCheck()
        {
            bool isTrue = true;
            for (int i = 0; i < selectedXMLs.Length; i++)
            {
                if (regSystemXml.IsMatch(selectedXMLFileNames[i]))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(selectedXMLs[i]);
                    XmlNode configNode = xmlDoc.SelectSingleNode("/config");
                    XmlAttributeCollection nodeAttributes = configNode.Attributes;
                    if (nodeAttributes != null && nodeAttributes["version"] != null)
                    {
                        Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                        string sVersion = string.Format("{0}.{1}", version.Major, version.Minor);
                        if (nodeAttributes["version"].Value.ToString() != sVersion)
                        {
                            MessageBox.Show(Resources.IDS_VERMISMATCH);
                            isTrue = false;
                            break;
                        }
                    }
                }
            }

            return isTrue;
        }

        private bool ValidateXMLDefinition()
        {
            // Loads ConfigSchema.xsd from the Schema folder under Xml and validates each picked
            // file with VerifySchemaDefinition. It stops at the first invalid file after one error
            // message.
            bool isTrue = true;
            XmlSchemaCollection xsc = new XmlSchemaCollection();
            string xsdPath = strCurrentExePath + "/Xml/" + "Schema" + "/ConfigSchema.xsd";
            xsc.Add(null, xsdPath);
            bool isValid = false;
            foreach (string xmlFilePath in selectedXMLs)
            {
                isValid = VerifySchemaDefinition(xmlFilePath, xsc);
                if (!isValid)
                {
                    MessageBox.Show(Resources.IDS_SCHEMAERROR, Resources.IDS_ERROR,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    isTrue = false;
                    break;
                }
            }
            return isTrue;
        }

        private bool FileExistsInDestFolder()
        {
            // The import only replaces files: a picked file whose name is not already in the Xml
            // folder fails this step, reusing the naming-convention message. Picked paths that no
            // longer exist are skipped.
            bool isFileExists = true;
            for (int i = 0; i < selectedXMLs.Length; i++)
            {
                if (System.IO.File.Exists(selectedXMLs[i]))
                {
                    string destFilePath = strCurrentExePath + "/Xml/" + selectedXMLFileNames[i];
                    if (!System.IO.File.Exists(destFilePath))
                    {
                        isFileExists = false;
                        MessageBox.Show(Resources.IDS_NAMINGCONVMISMATCH, Resources.IDS_MSGBOXTITLE, MessageBoxButtons.OK
                            , MessageBoxIcon.Error);
                        break;
                    }
                }
            }
            return isFileExists;
        }

        private bool BackupAndCopy()
        {
            // Current copies of the picked names and the cfg files matching filePattern go into a
            // new timestamped folder under Xml/backup, kept in strBackupDir for MergeConfiguration
            // and RestoreBackupFiles. Only then are the picked files copied in. A copy failure
            // restores the backup. Any earlier exception fails the step without a restore.
            bool isSuccess = true;
            try
            {
                string destBackupFolder = strCurrentExePath + "/Xml/backup";
                if (!System.IO.Directory.Exists(destBackupFolder))
                {
                    System.IO.Directory.CreateDirectory(destBackupFolder);
                }

                // The folder name joins day, month, year, hour, minute and second with
                // underscores, unpadded. Two imports in the same second reuse the folder, and the
                // copies below overwrite.
                string strBackupXmlFolders = DateTime.Now.Day.ToString() + "_" +
                                DateTime.Now.Month.ToString() + "_" +
                                DateTime.Now.Year.ToString() + "_" +
                                DateTime.Now.Hour.ToString() + "_" +
                                DateTime.Now.Minute.ToString() + "_" + DateTime.Now.Second.ToString();
                strBackupDir = destBackupFolder + "/" + strBackupXmlFolders;

                if (!System.IO.Directory.Exists(strBackupDir))
                {
                    System.IO.Directory.CreateDirectory(strBackupDir);
                }

                foreach (string tempEachFile in selectedXMLFileNames)
                {
                    string filePath = strCurrentExePath + "/" + "Xml" + "/" +
                                        tempEachFile;
                    // Names with no current file in the Xml folder have nothing to back up and are
                    // skipped.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Copy(filePath, (strBackupDir + "/" + tempEachFile), true);
                    }
                }
                //After successfully coying the required files take the backup of IntelHealthcare*.cfg files

                filePattern = "IntelHealthcare*.cfg";
                //take the back-up of IntelHealthcare*.cfg files and keep them
                if (!BackupOfIntelhealthcareCFG(false))
                {
                    // A failed cfg backup ends the step before any picked file is copied in.
                    return false;
                }
                // Copy failures are handled here by restoring the backup, and the import fails.
                try
                {
                    // Each picked file overwrites its namesake in the Xml folder, one at a time. A
                    // failure part way is undone from the copies made above.
                    for (int i = 0; i < selectedXMLs.Length; i++)
                    {
                        if (System.IO.File.Exists(selectedXMLs[i]))
                        {
                            string destFilePath = strCurrentExePath + "/Xml/" + selectedXMLFileNames[i];
                            System.IO.File.Copy(selectedXMLs[i], destFilePath, true);
                        }
                    }
                }
                catch
                {
                    RestoreBackupFiles();
                    isSuccess = false;
                }
            }
            catch
            {
                isSuccess = false;
            }

            return isSuccess;
        }

        private bool MergeConfiguration()
        {
            // Rebuilds the merged configuration from the files now in the Xml folder; clearing
            // mSystemXmlDoc makes Merge start afresh. Afterwards, cfg files matching the
            // underscore pattern are copied into strBackupDir and deleted. An exception or a
            // failed backup returns false, and ProcessXMLs then restores the backup.
            bool isSuccess = true;
            try
            {
                // Set to default so we can merge again.
                xmlManager.mSystemXmlDoc = null;
                xmlManager.Merge();
                // DoEvents lets the form repaint between long steps while the wait cursor shows.
                Application.DoEvents();

                // Check symbologies of all plugins to see if the default handler needs to be modified.
                BarcodeSymbologies symbol = BarcodeSymbologies.InitializeBarcodeSymbologies();
                symbol.GetListOfBCPluginSymbologies();
                // The symbology check runs only when both the plugin flag and
                // BarcodeSymbologies.IsSynchronized are set. symbVal receives the value written
                // into the cfg files.
                if (symbol.IsIntermecPlugin == true && BarcodeSymbologies.IsSynchronized)
                {
                    string symbVal = "";
                    if (symbol.DoesDefaultHandlerSymbologiesNeedsModification(ref symbVal))
                    {
                        // Modify the CFG file to update the default handler symbology.
                        UpdateCFGFileWithModifiedDefaultHanlderSymbologies(symbVal, false);
                        Application.DoEvents();
                    }
                }

                // This pattern needs an underscore after the prefix, so it matches fewer files
                // than the one BackupAndCopy set. It must be assigned before
                // BackupOfIntelhealthcareCFG, which reads the field.
                filePattern = "IntelHealthcare_*.cfg";

                //take the back-up of IntelHealthcare_*.cfg and delete and create the new CFG files
                //currently Back-UP will overwrite the existing back up
                if (!BackupOfIntelhealthcareCFG(true))
                {
                    return false;
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }


        /// <summary>
        /// Take the back-up of the cfg files matching the current file pattern
        /// </summary>
        /// <param name="isDelete">to delete the matching files if true,otherwise just copy to the back up folder and mainain as it is</param>
        /// <returns></returns>
        private bool BackupOfIntelhealthcareCFG(bool isDelete)
        {
            // Copies each top-level file in the program folder that matches filePattern into
            // strBackupDir, overwriting. When isDelete is true, each original is deleted only
            // after its copy. Nothing is copied or deleted if strBackupDir does not exist. An
            // exception stops at that file and returns false; files already handled stay handled.
            bool isSuccess = true;
            try
            {
                string[] files = System.IO.Directory.GetFiles(strCurrentExePath, filePattern);
                foreach (string eachFile in files)
                {
                    // GetFiles returns full paths, so the last part after splitting on the directory
                    // separator is the file name.
                    string[] splitedPath = eachFile.Split(Path.DirectorySeparatorChar);
                    // "folder\sub\X_1.cfg" splits into "folder", "sub" and "X_1.cfg", and the last
                    // part is the name.
                    string fileName = splitedPath[(splitedPath.Length - 1)];
                    if (System.IO.File.Exists(eachFile) &&
                        System.IO.Directory.Exists(strBackupDir))
                    {
                        System.IO.File.Copy(eachFile, strBackupDir + "/" + fileName, true);
                        if (isDelete)
                            System.IO.File.Delete(eachFile);
                    }
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        private bool RestoreBackupFiles()
        {
            // Copies the backed-up cfg files into the program folder and the backed-up XML files
            // into the Xml folder, overwriting. The broader cfg pattern also matches the
            // underscore files MergeConfiguration deleted, so those come back too. filePattern is
            // left as "*.xml".
            bool isSuccess = true;
            try
            {
                filePattern = "IntelHealthcare*.cfg";
                string[] files = System.IO.Directory.GetFiles(strBackupDir, filePattern);
                foreach (string eachFile in files)
                {
                    string[] splitedPath = eachFile.Split(Path.DirectorySeparatorChar);
                    string fileName = splitedPath[(splitedPath.Length - 1)];
                    if (System.IO.File.Exists(eachFile) &&
                        System.IO.Directory.Exists(strCurrentExePath))
                    {
                        System.IO.File.Copy(eachFile, strCurrentExePath + "/" + fileName, true);
                    }
                }
                filePattern = "*.xml";
                files = System.IO.Directory.GetFiles(strBackupDir, filePattern);
                foreach (string eachFile in files)
                {
                    string[] splitedPath = eachFile.Split(Path.DirectorySeparatorChar);
                    string fileName = splitedPath[(splitedPath.Length - 1)];
                    if (System.IO.File.Exists(eachFile) &&
                        System.IO.Directory.Exists(strCurrentExePath))
                    {
                        System.IO.File.Copy(eachFile, strCurrentExePath + "/Xml/" + fileName, true);
                    }
                }
            }
            catch
            {
                isSuccess = false;
            }
            return isSuccess;
        }
        /// <summary>
        /// Reconstructs treeview for selected XMLs
        /// </summary>
        private void ConstructTreeNodesUI()
        {
            // Rebuilds the whole tree from the merged XML under a new root tagged PLUGIN, which
            // gets no right-click menu. It then refreshes localized strings, the help file and the
            // status text, and selects the root.
            treeView1.Nodes.Clear();
            TreeNode tnroot = treeView1.Nodes.Add(Resources.IDS_TREEROOT); //"Available Options for Configuration");
            TreeNodeTag rootag = new TreeNodeTag();
            rootag.Type = NodeType.PLUGIN;
            tnroot.Tag = rootag;
            IterateSection(xmlManager.getXMLNode(), tnroot);
            Application.DoEvents();

            tnroot.Expand();
            SetStringFromResource();
            helpProvider1 = new HelpProvider();
            // The help path is built in the helpfile field itself. "<lang>" is replaced by the
            // culture name, for example "en-US", and the result is placed under a folder of that
            // name in the program folder.
            helpfile = Regex.Replace(helpfile, "<lang>", Resources.Culture.Name);
            helpfile = strCurrentExePath + Path.DirectorySeparatorChar + Resources.Culture.Name +
                       Path.DirectorySeparatorChar + helpfile;
            helpProvider1.HelpNamespace = helpfile;

            this.toolStripStatusLabel1.Text = Resources.IDS_STATUSLABEL_READYTEXT;
            treeView1.SelectedNode = treeView1.Nodes[0];
        }

        /// <summary>
        /// XMLValidateEvent handler  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void ValidationHandler(Object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            // Counts every validation event, warnings included, since the severity is not checked.
            // VerifySchemaDefinition resets the static count before each file.
            ErrorsCount++;
        }

        /// <summary>
        /// To verify whether the given XML complies with XSD schema or not
        /// used for XML validation
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="xsc"></param>
        /// <returns></returns>
        internal static bool VerifySchemaDefinition(string filename, System.Xml.Schema.XmlSchemaCollection xsc)
        {

            // Reads the whole file through a validating reader. The file passes only if reading
            // finishes without an exception, such as from malformed XML, and ValidationHandler
            // counted no events.
            ErrorsCount = 0;
            bool ret = false;
            XmlTextReader txr = null;
            XmlValidatingReader vr = null;
            txr = new XmlTextReader(filename);
            vr = new XmlValidatingReader(txr);
            vr.Schemas.Add(xsc);
            vr.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationHandler);

            try
            {
                while (vr.Read()) { ; }
                ret = true;
            }
            catch (System.Exception)
            {
                //Unable to generate error line number and position in this case?
                ret = false;
            }
            vr.Close();
            if (ErrorsCount > 0) ret = false;
            return ret;
        }

        #region Dispose

        /// <summary>
        /// The components container is disposed only on an explicit dispose; the base form then
        /// releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
