using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// Loads the XML definitions (singleton): Xml/IMCASystem-&lt;lang&gt;.xml and every
    /// Xml/IMCA*Plugin-&lt;lang&gt;.xml beside the exe, English when the language of
    /// Resources.Culture has no system file. The top-level elements of the plugin files are
    /// appended to the system file's config element, giving one document.
    /// </summary>
    /// <remarks>
    /// Item form: &lt;item key="K" type="INTEGER|STRING|…"&gt; with children name, default,
    /// description and range (attributes min, max); an item without type is a STRING.
    /// Templates: &lt;template name="N" buttonindex="i" deviceprefix="BC-"&gt;&lt;section&gt;…
    /// as children of config. IndexedData@count is the number of entries the defaults hold.
    /// Plugins are numbered in the CFG (the [...] of the plugin key base) and recognised by
    /// their Location value.
    /// </remarks>
    public class XMLMgr
    {
        #region constants
        private const string XMLFOLDER = "Xml";
        private const string DEFAULTLANGUAGE = "en";
        private const string INDEX = "[...]";
        private const string PLUGINLOCATION = "Location";
        internal const string VERSIONKEY = "/Intel/HealthcareSDK/Config/Version";
        #endregion

        private static XMLMgr mInstance = null;

        /// <summary>
        /// Cached merged definition document; null makes the next use load the files again
        /// </summary>
        internal XmlDocument mSystemXmlDoc = null;

        /// <summary>Defaults of indexed keys (key to default string)</summary>
        internal static Hashtable mIndexedDefaults = new Hashtable();
        /// <summary>Template name to button index string</summary>
        internal static Hashtable mTemplateNameIndexData = new Hashtable();
        /// <summary>Button index string to template name</summary>
        internal static Hashtable mIndexTemplateNameData = new Hashtable();
        /// <summary>Button index string to device key prefix</summary>
        internal static Hashtable mindexDeviceData = new Hashtable();
        /// <summary>Every XML default (key to ItemValue)</summary>
        internal static Hashtable mDefaultValues = new Hashtable();

        private XMLMgr()
        {
        }

        /// <summary>
        /// Returns the single instance
        /// </summary>
        public static XMLMgr getXMLMgr()
        {
            if (mInstance == null)
            {
                mInstance = new XMLMgr();
            }
            return mInstance;
        }

        /// <summary>
        /// Returns the config element of the merged definitions, whose children are the top-level
        /// sections; loads the files first if needed. Null if there is no system file.
        /// </summary>
        public XmlNode getXMLNode()
        {
            if (mSystemXmlDoc == null)
            {
                LoadDefinitions();
            }
            return (mSystemXmlDoc == null) ? null : mSystemXmlDoc.DocumentElement;
        }

        /// <summary>
        /// Creates the configuration from the XML defaults (first start)
        /// </summary>
        public void CreateConfig()
        {
            XmlNode root = getXMLNode();
            CfgMgr cfgManager = new CfgMgr();
            CfgMgr.CfgData.Clear();
            Hashtable data = DefaultsAsText(CollectDefaults(new Hashtable()));
            AddVersion(root, data);
            cfgManager.UpdateConfig(data, new ArrayList());
            cfgManager.CloseConfigFile(false);
        }

        /// <summary>
        /// Merges the system and plugin definitions (loaded again when mSystemXmlDoc is null) and
        /// brings the configuration in line: keys it lacks get their defaults, values already set
        /// stay, and the version key takes the system file's version
        /// </summary>
        public void Merge()
        {
            XmlNode root = getXMLNode();
            if (root == null)
            {
                return;
            }
            CfgMgr cfgManager = new CfgMgr();
            cfgManager.GetCfgData();
            Hashtable newData = new Hashtable();
            foreach (DictionaryEntry entry in DefaultsAsText(CollectDefaults(CfgMgr.CfgData)))
            {
                if (!CfgMgr.CfgData.ContainsKey(entry.Key))
                {
                    newData.Add(entry.Key, entry.Value);
                }
            }
            AddVersion(root, newData);
            cfgManager.UpdateConfig(newData, new ArrayList());
            cfgManager.CloseConfigFile(false);
        }

        /// <summary>
        /// Returns a template. keyBaseOnly false: a copy of the template's root section, whose
        /// ParentNode is a copy of the template element (attribute name); callers may change it.
        /// keyBaseOnly true: the key base of its indexed family, the section's own keybase if it
        /// has one, otherwise the keybase of its configgroup. Null if there is no such template.
        /// </summary>
        public XmlNode GetTemplateNode(string templateName, bool keyBaseOnly)
        {
            XmlNode root = getXMLNode();
            if (root == null)
            {
                return null;
            }
            foreach (XmlNode template in root.ChildNodes)
            {
                if (template.Name == "template" && template.Attributes["name"] != null &&
                    template.Attributes["name"].Value == templateName)
                {
                    XmlNode section = template.CloneNode(true)["section"];
                    if (!keyBaseOnly || section == null)
                    {
                        return section;
                    }
                    if (section["keybase"] != null)
                    {
                        return section["keybase"];
                    }
                    return (section["configgroup"] == null) ? null : section["configgroup"]["keybase"];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the node for a tree path (TreeNode.FullPath, "\" separated, starting with the
        /// root text): a section by its name, and for an IndexedData its template as
        /// GetTemplateNode(UseTemplate, false) gives it. Null if the path names nothing.
        /// </summary>
        public XmlNode GetSectionNode(string treeFullPath)
        {
            string[] names = treeFullPath.Split('\\');
            XmlNode current = getXMLNode();
            for (int index = 1; index < names.Length && current != null; index++)
            {
                XmlNode next = null;
                foreach (XmlNode child in current.ChildNodes)
                {
                    if ((child.Name == "section" || child.Name == "IndexedData") && child["name"] != null &&
                        child["name"].InnerText.Trim() == names[index])
                    {
                        next = child;
                        break;
                    }
                }
                if (next != null && next.Name == "IndexedData")
                {
                    next = GetTemplateNode(next.Attributes["UseTemplate"].Value, false);
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// Index of the section's plugin in the configuration, found by its Location value. A
        /// plugin not in the configuration is new and gets the index after the highest in use.
        /// </summary>
        public int GetPlugInIndex(XmlNode section, out bool isNewPlugin)
        {
            Hashtable cfgData = new Hashtable();
            new CfgMgr().ReadConfig(ref cfgData);
            int newIndex;
            int index = FindPlugInIndex(section, cfgData, out newIndex);
            isNewPlugin = (index < 0);
            return isNewPlugin ? newIndex : index;
        }

        /// <summary>
        /// Fills key to default value of every item of a plugin section at the given index
        /// </summary>
        public void ReadSection(XmlNode section, int pluginIndex, ref Hashtable data)
        {
            foreach (DictionaryEntry entry in DefaultsAsText(AddPluginDefaults(section, pluginIndex, new Hashtable())))
            {
                data[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// The plugindevice groups of a plugin section (the list index is the device index); the
        /// plugin element's own items are shown with the section's other groups
        /// </summary>
        public List<XmlNode> GetDevicePlugConfigNode(XmlNode section)
        {
            List<XmlNode> groups = new List<XmlNode>();
            XmlNode plugin = section["plugin"];
            if (plugin != null)
            {
                foreach (XmlNode child in plugin.ChildNodes)
                {
                    if (child.Name == "plugindevice")
                    {
                        groups.Add(child);
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// The item's type attribute; STRING when it has none, UNKNOWN for no item or an unknown
        /// type
        /// </summary>
        public ITEM_TYPE GetITEMType(XmlNode item)
        {
            if (item == null || item.Attributes == null)
            {
                return ITEM_TYPE.UNKNOWN;
            }
            if (item.Attributes["type"] == null)
            {
                return ITEM_TYPE.STRING;
            }
            try
            {
                return (ITEM_TYPE)Enum.Parse(typeof(ITEM_TYPE), item.Attributes["type"].Value.Trim(), true);
            }
            catch (ArgumentException)
            {
                return ITEM_TYPE.UNKNOWN;
            }
        }

        /// <summary>
        /// Display name and value of every plugin section of the given PluginType: its name
        /// </summary>
        public ArrayList GetPluginsFriendlyNames(string pluginType)
        {
            ArrayList names = new ArrayList();
            XmlNode root = getXMLNode();
            if (root != null)
            {
                foreach (XmlNode plugin in root.SelectNodes("//section/plugin[@PluginType]"))
                {
                    if (string.Compare(plugin.Attributes["PluginType"].Value, pluginType, true) == 0 &&
                        plugin.ParentNode["name"] != null)
                    {
                        string name = plugin.ParentNode["name"].InnerText.Trim();
                        names.Add(new AddValue(name, name));
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// The item's default, or the "not available" text
        /// </summary>
        public string GetItemDefaultValue(XmlNode item)
        {
            if (item == null || item["default"] == null)
            {
                return Resources.IDS_DEFAULTUNAVAIL;
            }
            return item["default"].InnerText.Trim();
        }

        /// <summary>
        /// The item's description, or the "no description" text
        /// </summary>
        public string GetItemDescription(XmlNode item)
        {
            if (item == null || item["description"] == null)
            {
                return Resources.IDS_DESCUNAVAIL;
            }
            return item["description"].InnerText;
        }

        /// <summary>
        /// The item's range (range@min, range@max); a missing bound is the smallest or largest
        /// long
        /// </summary>
        public void GetMinMaxValue(XmlNode item, out long min, out long max)
        {
            min = long.MinValue;
            max = long.MaxValue;
            XmlNode range = (item == null) ? null : item["range"];
            if (range != null)
            {
                if (range.Attributes["min"] != null)
                {
                    min = long.Parse(range.Attributes["min"].Value, CultureInfo.InvariantCulture);
                }
                if (range.Attributes["max"] != null)
                {
                    max = long.Parse(range.Attributes["max"].Value, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Every key that has an XML default (key to ItemValue), the plugins at their indexes in
        /// the configuration in memory; the version key is not one of them
        /// </summary>
        public Hashtable GetDefaultValue()
        {
            Hashtable cfgData = new Hashtable();
            new CfgMgr().ReadConfig(ref cfgData);
            return (Hashtable)CollectDefaults(cfgData).Clone();
        }

        #region private helpers

        /// <summary>
        /// Loads the system file of the language (or English) and appends the plugin files' top
        /// level elements to it
        /// </summary>
        private void LoadDefinitions()
        {
            string xmlFolder = Path.Combine(ConfigEditor.strCurrentExePath, XMLFOLDER);
            string language = (Resources.Culture == null) ? DEFAULTLANGUAGE : Resources.Culture.Name;
            if (!File.Exists(Path.Combine(xmlFolder, "IMCASystem-" + language + ".xml")))
            {
                language = DEFAULTLANGUAGE;
            }
            string systemFile = Path.Combine(xmlFolder, "IMCASystem-" + language + ".xml");
            if (!File.Exists(systemFile))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.Load(systemFile);
            string[] pluginFiles = Directory.GetFiles(xmlFolder, "IMCA*Plugin-" + language + ".xml");
            Array.Sort(pluginFiles, StringComparer.Ordinal);
            foreach (string pluginFile in pluginFiles)
            {
                XmlDocument plugin = new XmlDocument();
                plugin.Load(pluginFile);
                foreach (XmlNode child in plugin.DocumentElement.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        document.DocumentElement.AppendChild(document.ImportNode(child, true));
                    }
                }
            }
            mSystemXmlDoc = document;

            mTemplateNameIndexData.Clear();
            mIndexTemplateNameData.Clear();
            mindexDeviceData.Clear();
            foreach (XmlNode template in document.DocumentElement.SelectNodes("template[@buttonindex]"))
            {
                string buttonIndex = template.Attributes["buttonindex"].Value;
                mTemplateNameIndexData[template.Attributes["name"].Value] = buttonIndex;
                if (!mIndexTemplateNameData.ContainsKey(buttonIndex))
                {
                    mIndexTemplateNameData.Add(buttonIndex, template.Attributes["name"].Value);
                }
                if (template.Attributes["deviceprefix"] != null)
                {
                    mindexDeviceData[buttonIndex] = template.Attributes["deviceprefix"].Value;
                }
            }
            CollectDefaults(new Hashtable());
        }

        /// <summary>
        /// Fills mDefaultValues with every default: section items (a button handler page in the form
        /// the configuration in memory names), the IndexedData entries below their count and the
        /// plugins (at their index in cfgData, new ones after the highest)
        /// </summary>
        private Hashtable CollectDefaults(Hashtable cfgData)
        {
            mDefaultValues.Clear();
            XmlNode root = getXMLNode();
            if (root == null)
            {
                return mDefaultValues;
            }
            int newIndex = -1;
            foreach (XmlNode section in root.SelectNodes("//section[plugin]"))
            {
                int nextIndex;
                int index = FindPlugInIndex(section, cfgData, out nextIndex);
                if (index < 0)
                {
                    // New plugins are numbered one after the other, as the tree numbers them.
                    index = newIndex = Math.Max(newIndex + 1, nextIndex);
                }
                AddPluginDefaults(section, index, mDefaultValues);
            }
            // A button handler page stands for its default handler form, whose keys the page uses.
            XmlNodeList handlerPages = root.SelectNodes("//section[@UseTemplate][not(ancestor::template)]");
            for (int page = 0; page < handlerPages.Count; page++)
            {
                DefaultHandlerConfig.GetDefaultHandlerXmlNode(handlerPages[page]);
            }
            foreach (XmlNode group in root.SelectNodes("//section[not(ancestor::template)]/configgroup"))
            {
                AddGroupDefaults(group, -1, -1, false, mDefaultValues);
            }
            foreach (XmlNode indexedData in root.SelectNodes("//IndexedData[@count]"))
            {
                string templateName = indexedData.Attributes["UseTemplate"].Value;
                XmlNode template = GetTemplateNode(templateName, false);
                for (int index = 0; index < int.Parse(indexedData.Attributes["count"].Value); index++)
                {
                    AddGroupDefaults(template["configgroup"], index, -1, templateName == "DefaultHandler", mDefaultValues);
                }
            }
            return mDefaultValues;
        }

        /// <summary>
        /// Adds key to ItemValue for the items of a group (configgroup, plugin or plugindevice).
        /// Each keybase applies to the items after it; the first [...] becomes [index] (dropped
        /// for the unindexed first DefaultHandler entry), the second [device]. An item with an
        /// empty key names the keybase without its trailing "/".
        /// </summary>
        private static void AddGroupDefaults(XmlNode group, int index, int device, bool unindexedFirst, Hashtable data)
        {
            string keyBase = string.Empty;
            foreach (XmlNode child in group.ChildNodes)
            {
                if (child.Name == "keybase")
                {
                    keyBase = child.InnerText.Trim();
                    if (index >= 0)
                    {
                        keyBase = ReplaceFirst(keyBase, (unindexedFirst && index == 0) ? "" : "[" + index + "]");
                    }
                    if (device >= 0)
                    {
                        keyBase = ReplaceFirst(keyBase, "[" + device + "]");
                    }
                }
                else if (child.Name == "item" || child.Name == "ItemGroup")
                {
                    foreach (XmlNode item in (child.Name == "item") ? new XmlNode[] { child } : (IEnumerable)child.ChildNodes)
                    {
                        if (item.Name == "item" && item.Attributes["key"] != null && item["default"] != null)
                        {
                            string key = item.Attributes["key"].Value.Trim();
                            ItemValue value = new ItemValue();
                            value.DefaultValue = item["default"].InnerText.Trim();
                            data[(key.Length == 0) ? keyBase.TrimEnd('/') : keyBase + key] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the defaults of a plugin section at the given index: its plugindevice groups, then
        /// the plugin element's own items
        /// </summary>
        private Hashtable AddPluginDefaults(XmlNode section, int index, Hashtable data)
        {
            List<XmlNode> groups = GetDevicePlugConfigNode(section);
            groups.Add(section["plugin"]);
            for (int device = 0; device < groups.Count; device++)
            {
                AddGroupDefaults(groups[device], index, device, false, data);
            }
            return data;
        }

        private static string ReplaceFirst(string keyBase, string replacement)
        {
            int position = keyBase.IndexOf(INDEX);
            return (position < 0) ? keyBase : keyBase.Substring(0, position) + replacement + keyBase.Substring(position + INDEX.Length);
        }

        /// <summary>
        /// The index n for which cfgData holds the plugin's Location value under
        /// &lt;plugin keybase with [n]&gt;Location, or -1; nextIndex is the index after the
        /// highest one any plugin uses
        /// </summary>
        private int FindPlugInIndex(XmlNode section, Hashtable cfgData, out int nextIndex)
        {
            int found = -1;
            nextIndex = 0;
            XmlNode plugin = section["plugin"];
            if (plugin == null || plugin["keybase"] == null)
            {
                return found;
            }
            XmlNode location = plugin.SelectSingleNode("item[@key='" + PLUGINLOCATION + "']/default");
            string keyBase = plugin["keybase"].InnerText.Trim();
            int position = keyBase.IndexOf(INDEX);
            if (position < 0)
            {
                return found;
            }
            string prefix = keyBase.Substring(0, position + 1);
            string suffix = "]" + keyBase.Substring(position + INDEX.Length) + PLUGINLOCATION;
            foreach (DictionaryEntry entry in cfgData)
            {
                string key = entry.Key.ToString();
                int index;
                if (key.StartsWith(prefix) && key.EndsWith(suffix) &&
                    int.TryParse(key.Substring(prefix.Length, key.Length - prefix.Length - suffix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                {
                    nextIndex = Math.Max(nextIndex, index + 1);
                    if (location != null && entry.Value.ToString().Trim() == location.InnerText.Trim() && (found < 0 || index < found))
                    {
                        found = index;
                    }
                }
            }
            return found;
        }

        private static Hashtable DefaultsAsText(Hashtable defaults)
        {
            Hashtable data = new Hashtable();
            foreach (DictionaryEntry entry in defaults)
            {
                data.Add(entry.Key, ((ItemValue)entry.Value).DefaultValue);
            }
            return data;
        }

        private static void AddVersion(XmlNode root, Hashtable data)
        {
            if (root != null && root.Attributes["version"] != null)
            {
                data[VERSIONKEY] = root.Attributes["version"].Value;
            }
        }

        #endregion
    }
}
