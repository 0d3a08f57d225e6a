using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace CfgEditor
{
#pragma warning disable 612, 618
    /// <summary>
    /// The rest of the main form: members the other parts use
    /// </summary>
    public partial class ConfigEditor : Form
    {
        /// <summary>
        /// Set when the camera portrait mode keys disagreed while the configuration was read
        /// </summary>
        internal static bool _bIsPortraitModeMismatchFound = false;

        /// <summary>
        /// Portrait mode keys that disagreed while the CFG was read are brought to one value
        /// </summary>
        private static void SettlePortraitModeMismatch()
        {
            if (_bIsPortraitModeMismatchFound)
            {
                _bIsPortraitModeMismatchFound = false;
                CameraPortraitMode.GetPortraitInstance().UpdatePortraitModeKeyValueToTheCFGFile();
            }
        }

        /// <summary>
        /// Mono's combo cell keeps the chosen entry's shown name: the value of the entry shown as
        /// cellValue, or cellValue itself for any other cell
        /// </summary>
        private static string ComboEntryValue(DataGridViewCell cell, string cellValue)
        {
            DataGridViewComboBoxCell comboCell = cell as DataGridViewComboBoxCell;
            if (comboCell != null && comboCell.DataSource != null)
            {
                foreach (AddValue entry in (ArrayList) comboCell.DataSource)
                {
                    if (entry.Display == cellValue)
                    {
                        return entry.Value;
                    }
                }
            }
            return cellValue;
        }

        /// <summary>
        /// Adds a new local application under the clicked parent node: the next "Application[i]"
        /// key with the file name, its "Prefix" naming a default handler of its own (the next
        /// free "DefaultHandler[n]") that gets the DefaultHandler template's defaults, and its
        /// tree node with a node per button handler; its scan types join the barcode
        /// symbologies. The new node is selected.
        /// </summary>
        /// <param name="appFileName">File name of the application's exe</param>
        private void AddingNewApplication(string appFileName)
        {
            TreeNode parentNode = ClickedTreeNode;
            int index = parentNode.Nodes.Count;
            XmlNode appTemplate = xmlManager.GetTemplateNode("DefaultHandleApplication", false);
            string strAppKey = GetKeyBaseNode(appTemplate).InnerText.Replace("...", index.ToString()).TrimEnd('/');

            TreeNode appNode = new TreeNode(appFileName);
            appNode.Name = appFileName;
            appNode.Tag = NewNodeTag(NodeType.APPLICATION, index);
            // Template defaults for the application's keys, then its name and own handler.
            UpdateIndexedHashtable(appTemplate["configgroup"], appNode, index, true);

            int intDHIndex = 1;
            Regex regDHIndex = new Regex(@"DefaultHandler\[(\d+)\]");
            foreach (DictionaryEntry de in mIndexedData)
            {
                foreach (Match match in new Match[] { regDHIndex.Match(de.Key.ToString()), regDHIndex.Match(Convert.ToString(de.Value)) })
                {
                    if (match.Success)
                        intDHIndex = Math.Max(intDHIndex, int.Parse(match.Groups[1].Value) + 1);
                }
            }
            string strPrefix = mIndexedData[strAppKey + "/Prefix"] + "[" + intDHIndex + "]";
            mIndexedData[strAppKey] = mUserCfgData[strAppKey] = appFileName;
            mIndexedData[strAppKey + "/Prefix"] = mUserCfgData[strAppKey + "/Prefix"] = strPrefix;

            TreeNode dhNode = new TreeNode();
            dhNode.Tag = NewNodeTag(NodeType.DEFAULTDATA, intDHIndex);
            UpdateIndexedHashtable(xmlManager.GetTemplateNode("DefaultHandler", false)["configgroup"], dhNode, intDHIndex, true);

            parentNode.Nodes.Add(appNode);
            DisplayDefaultHandlerData(appTemplate["DefaultHandlerData"], appNode, index, true, true);
            // Its scan types reach the symbologies, as the keys read from the CFG do.
            foreach (DictionaryEntry de in mIndexedData)
            {
                if (de.Key.ToString().Contains("/" + appFileName + "*" + BarcodeSymbologies.ScanTypesKey))
                    UpdateBarcodeDefaultHandlerSymbology(de.Key.ToString(), de.Value.ToString());
            }
            treeView1.SelectedNode = appNode;
        }

        /// <summary>
        /// Tag of a node added in this session
        /// </summary>
        private static TreeNodeTag NewNodeTag(NodeType type, int index)
        {
            TreeNodeTag tag = new TreeNodeTag();
            tag.Type = type;
            tag.DataIndex = index;
            tag.Newnode = true;
            return tag;
        }
    }
}
