using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// Loads and serves the XML definitions (singleton). Compile-level skeleton; the real logic
    /// replaces it.
    /// </summary>
    public class XMLMgr
    {
        private static XMLMgr mInstance = null;

        /// <summary>
        /// Cached merged definition document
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
        /// Returns the node whose children are the top level sections
        /// </summary>
        public XmlNode getXMLNode()
        {
            if (mSystemXmlDoc == null)
            {
                mSystemXmlDoc = new XmlDocument();
                mSystemXmlDoc.LoadXml("<config/>");
            }
            return mSystemXmlDoc.DocumentElement;
        }

        /// <summary>
        /// Creates the configuration from the XML defaults
        /// </summary>
        public void CreateConfig()
        {
        }

        /// <summary>
        /// Merges the system and plugin definitions and brings the configuration in line
        /// </summary>
        public void Merge()
        {
        }

        /// <summary>
        /// Returns a template's root section, or its key base only
        /// </summary>
        public XmlNode GetTemplateNode(string templateName, bool keyBaseOnly)
        {
            return null;
        }

        /// <summary>
        /// Returns the section for a tree path
        /// </summary>
        public XmlNode GetSectionNode(string treeFullPath)
        {
            return null;
        }

        /// <summary>
        /// Index of the section's plugin in the configuration
        /// </summary>
        public int GetPlugInIndex(XmlNode section, out bool isNewPlugin)
        {
            isNewPlugin = false;
            return 0;
        }

        /// <summary>
        /// Fills key to default value for a new plugin's section
        /// </summary>
        public void ReadSection(XmlNode section, int pluginIndex, ref Hashtable data)
        {
        }

        /// <summary>
        /// The section's plugindevice nodes
        /// </summary>
        public List<XmlNode> GetDevicePlugConfigNode(XmlNode section)
        {
            return new List<XmlNode>();
        }

        /// <summary>
        /// Classifies an item
        /// </summary>
        public ITEM_TYPE GetITEMType(XmlNode item)
        {
            return ITEM_TYPE.UNKNOWN;
        }

        /// <summary>
        /// Friendly names of the installed plugins of a type, as AddValue entries
        /// </summary>
        public ArrayList GetPluginsFriendlyNames(string pluginType)
        {
            return new ArrayList();
        }

        /// <summary>
        /// The item's default value
        /// </summary>
        public string GetItemDefaultValue(XmlNode item)
        {
            return string.Empty;
        }

        /// <summary>
        /// The item's description
        /// </summary>
        public string GetItemDescription(XmlNode item)
        {
            return string.Empty;
        }

        /// <summary>
        /// The item's integer range
        /// </summary>
        public void GetMinMaxValue(XmlNode item, out long min, out long max)
        {
            min = 0;
            max = 0;
        }

        /// <summary>
        /// Every key that has an XML default (key to ItemValue)
        /// </summary>
        public Hashtable GetDefaultValue()
        {
            return new Hashtable();
        }
    }
}
