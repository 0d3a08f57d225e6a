using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// Default handler configuration (singleton): the key patterns of local applications, default
    /// handlers and their templates; the handler DLL, device and template of each button type as
    /// the DefaultHandler template defines them; and the handler data pending while a template is
    /// chosen.
    /// </summary>
    public class DefaultHandlerConfig
    {
        private static DefaultHandlerConfig mInstance = null;

        private const string DEFAULTHANDLER = "/Intel/HealthcareSDK/ToolTray/DefaultHandler";
        private const string TEMPLATEKEY = "/DefaultHandlerTemplate/";
        private const string DEFAULTACTIONEXE = "DefaultActionExe";

        /// <summary>Application name keys, ".../DefaultHandler/Application[n]", and their "/Prefix" keys</summary>
        internal static Regex regApp = new Regex(@"^/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application\[\d+\](/Prefix)?$");
        /// <summary>Keys under an application, ".../DefaultHandler/Application[n]/..."</summary>
        internal static Regex regAppPrefix = new Regex(@"^/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application\[\d+\]/");
        /// <summary>Button handler keys of the absolute default handler, ".../DefaultHandler/HandlerList/ButtonType[k]..."</summary>
        internal static Regex regDH = new Regex(@"^/Intel/HealthcareSDK/ToolTray/DefaultHandler/HandlerList/ButtonType\[\d\]");
        /// <summary>Button handler keys of an application's default handler, ".../DefaultHandler[n]/HandlerList/ButtonType[k]..."</summary>
        internal static Regex regAppDH = new Regex(@"^/Intel/HealthcareSDK/ToolTray/DefaultHandler\[\d+\]/HandlerList/ButtonType\[\d\]");
        /// <summary>Template keys of the absolute default handler</summary>
        internal static Regex regDHTemplate = new Regex(@"^/Intel/HealthcareSDK/ToolTray/DefaultHandler/HandlerList/ButtonType\[\d\]/DefaultHandlerTemplate/[^/]+$");
        /// <summary>Template keys of an application's default handler</summary>
        internal static Regex regAppDHTemplate = new Regex(@"^/Intel/HealthcareSDK/ToolTray/DefaultHandler\[\d+\]/HandlerList/ButtonType\[\d\]/DefaultHandlerTemplate/[^/]+$");

        /// <summary>Default handler data changed since the last save (key to value)</summary>
        internal static Hashtable tempCfgData = new Hashtable();

        /// <summary>True while a template is set for a newly chosen handler DLL or exe</summary>
        internal static bool bIsTemplateSelection = false;

        /// <summary>
        /// Returns the single instance
        /// </summary>
        public static DefaultHandlerConfig InitializeDHConfig()
        {
            if (mInstance == null)
            {
                mInstance = new DefaultHandlerConfig();
            }
            return mInstance;
        }

        /// <summary>
        /// A section that uses a button handler template stands for that button of the absolute
        /// default handler. It is replaced, in the document, by its default handler form: the
        /// template the configuration names for the button, with the section's name and the key
        /// base under "DefaultHandler/&lt;dll&gt;/"; it keeps the section's attributes, so it is
        /// formed again from the configuration the next time. Any other node is returned as it is.
        /// </summary>
        public static XmlNode GetDefaultHandlerXmlNode(XmlNode node)
        {
            if (node == null || node.Name != "section" || node.Attributes["UseTemplate"] == null || node.ParentNode == null)
                return node;
            string strIndex = (string)XMLMgr.mTemplateNameIndexData[node.Attributes["UseTemplate"].Value];
            if (string.IsNullOrEmpty(strIndex) || strIndex.Trim() == "0")
                return node;

            string strHandlerKey = DEFAULTHANDLER + "/HandlerList/ButtonType[" + strIndex.Trim() + "]";
            string strTemplate = (string)CfgMgr.CfgData[strHandlerKey + TEMPLATEKEY + GetDeviceName(strIndex)];
            XmlNode template = XMLMgr.getXMLMgr().GetTemplateNode(string.IsNullOrEmpty(strTemplate) ? node.Attributes["UseTemplate"].Value : strTemplate, false);
            if (template == null || template["configgroup"] == null || template["configgroup"]["keybase"] == null)
                return node;

            string strDll = (string)CfgMgr.CfgData[strHandlerKey];
            if (string.IsNullOrEmpty(strDll) || !strDll.EndsWith(".dll", true, CultureInfo.InvariantCulture))
                strDll = GetTheDHDLL(strIndex);

            XmlNode form = node.OwnerDocument.ImportNode(template, true);
            if (form["name"] != null && node["name"] != null)
                form["name"].InnerText = node["name"].InnerText;
            foreach (XmlAttribute attribute in node.Attributes)
                ((XmlElement)form).SetAttribute(attribute.Name, attribute.Value);
            XmlNode keybase = form["configgroup"]["keybase"];
            keybase.InnerText = FormKeyBase(keybase.InnerText.Trim(), strDll);
            node.ParentNode.ReplaceChild(form, node);
            return form;
        }

        /// <summary>
        /// A template key base with the handler DLL in place of "[###]/[###]": a key base ending
        /// in "*" becomes a folder, and "DefaultHandler/" goes in only where the key base lacks it
        /// </summary>
        internal static string FormKeyBase(string strKeyBase, string strDll)
        {
            if (!strKeyBase.EndsWith("/"))
                strKeyBase = strKeyBase.TrimEnd('*') + "/";
            return strKeyBase.Replace("[###]/[###]", strKeyBase.Contains("DefaultHandler") ? strDll : "DefaultHandler/" + strDll);
        }

        /// <summary>
        /// Button index of a DefaultActionExe template: the button whose device prefix starts the
        /// template's item keys
        /// </summary>
        public static string GetDefaultActionExeIndex(string strTemplateName)
        {
            XmlNode template = XMLMgr.getXMLMgr().GetTemplateNode(strTemplateName, false);
            if (template == null || template["configgroup"] == null || template["configgroup"]["item"] == null)
                return string.Empty;
            string strKey = template["configgroup"]["item"].Attributes["key"].Value;
            foreach (DictionaryEntry de in XMLMgr.mindexDeviceData)
            {
                if (!string.IsNullOrEmpty((string)de.Value) && strKey.StartsWith((string)de.Value))
                    return (string)de.Key;
            }
            return string.Empty;
        }

        /// <summary>
        /// Default handler DLL of a button: the default of "ButtonType[k]" in the DefaultHandler
        /// template, or empty
        /// </summary>
        public static string GetTheDHDLL(string strButtonIndex)
        {
            XmlNode item = GetHandlerItem(strButtonIndex, false);
            return (item == null || item["default"] == null) ? string.Empty : item["default"].InnerText.Trim();
        }

        /// <summary>
        /// Device name of a button: the last segment of its "ButtonType[k]/DefaultHandlerTemplate/&lt;Device&gt;" key
        /// </summary>
        public static string GetDeviceName(string strButtonIndex)
        {
            return GetDeviceTypes(strButtonIndex, false);
        }

        /// <summary>
        /// Device name of a button, as GetDeviceName. The flag is not used (callers pass false).
        /// </summary>
        public static string GetDeviceTypes(string strButtonIndex, bool blnFlag)
        {
            XmlNode item = GetHandlerItem(strButtonIndex, true);
            if (item == null)
                return string.Empty;
            string strKey = item.Attributes["key"].Value;
            return strKey.Substring(strKey.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// Template for the handler DLL or exe just chosen in the current row of the handler grid
        /// (ConfigEditor.dgvWrapperControl): an exe runs the button's DefaultActionExe template, a
        /// DLL a template of the other kind; without such a template the current one stays. The
        /// template is recorded for the button and the template selection starts; the caller ends
        /// it. An exe is also recorded as the program the handler launches.
        /// </summary>
        public static string GetTemplateForSelectedDLLorExe()
        {
            DataGridViewRow row = ConfigEditor.dgvWrapperControl.CurrentRow;
            if (row == null || row.Cells[0].Tag == null)
                return string.Empty;
            string strKey = row.Cells[0].Tag.ToString();
            string strValue = Convert.ToString(row.Cells[1].Value).Trim();
            string strIndex = strKey.Substring(strKey.LastIndexOf('[') + 1, 1);
            string strTemplateKey = strKey + TEMPLATEKEY + GetDeviceName(strIndex);
            bool blnExe = strValue.EndsWith(".exe", true, CultureInfo.CurrentUICulture);

            string strTemplate = GetValue(strTemplateKey);
            if (string.IsNullOrEmpty(strTemplate) || strTemplate.EndsWith(DEFAULTACTIONEXE) != blnExe)
            {
                foreach (DictionaryEntry de in XMLMgr.mTemplateNameIndexData)
                {
                    if (((string)de.Value).Trim() == strIndex && ((string)de.Key).EndsWith(DEFAULTACTIONEXE) == blnExe)
                    {
                        strTemplate = (string)de.Key;
                        break;
                    }
                }
            }
            bIsTemplateSelection = true;
            if (!string.IsNullOrEmpty(strTemplate))
                SetValue(strTemplateKey, strTemplate);
            if (blnExe)
            {
                // The program goes to the handler's "<prefix>LaunchApp" key; an application's
                // handler adds "<application>*" before it.
                string strApp = string.Empty;
                if (regAppDH.IsMatch(strKey))
                {
                    string strPrefix = strKey.Substring(0, strKey.IndexOf("]") + 1);
                    foreach (DictionaryEntry de in ConfigEditor.mIndexedData)
                    {
                        if (regApp.IsMatch((string)de.Key) && ((string)de.Key).EndsWith("/Prefix") && strPrefix == (string)de.Value)
                            strApp = GetValue(((string)de.Key).Substring(0, ((string)de.Key).Length - "/Prefix".Length)) + "*";
                    }
                }
                SetValue(DEFAULTHANDLER + "/" + GetTheDHDLL(strIndex) + "/" + strApp + XMLMgr.mindexDeviceData[strIndex] + "LaunchApp", strValue);
            }
            return strTemplate;
        }

        /// <summary>
        /// Takes the default handler data back from a key to value table (the defaults or the last
        /// known good settings): pending handler data is dropped and the table's default handler
        /// keys become the handler data shown.
        /// </summary>
        public void RestoreToDefaultValues(Hashtable htKeyToValue)
        {
            tempCfgData.Clear();
            bIsTemplateSelection = false;
            foreach (DictionaryEntry de in htKeyToValue)
            {
                if (de.Key.ToString().StartsWith(DEFAULTHANDLER) && de.Value != null)
                    ConfigEditor.mIndexedData[de.Key.ToString()] = de.Value.ToString();
            }
        }

        /// <summary>
        /// A key was removed with an application: its pending value goes too
        /// </summary>
        public void UpdateApplicationData(string strRemovedKey)
        {
            tempCfgData.Remove(strRemovedKey);
        }

        /// <summary>
        /// A template key changed, or a handler key while a template is being set. The value is
        /// kept as pending handler data; during the template selection, which the editor neither
        /// validates nor records, it is also taken into the editor's data. strCfgValue, the
        /// handler in the grid's first row, is not needed for that.
        /// </summary>
        public void UpdateDefaultHandlers(string strKey, string strNewValue, string strCfgValue)
        {
            tempCfgData[strKey] = strNewValue;
            if (bIsTemplateSelection)
                SetValue(strKey, strNewValue);
        }

        /// <summary>
        /// Template of an application's button: the one its default handler names, else the
        /// button's template from the definitions
        /// </summary>
        public string GetTemplateForAnApplication(int intAppIndex, int intButtonIndex)
        {
            string strPrefix = GetValue(DEFAULTHANDLER + "/Application[" + intAppIndex + "]/Prefix");
            string strTemplate = GetValue(strPrefix + "/HandlerList/ButtonType[" + intButtonIndex + "]" + TEMPLATEKEY + GetDeviceName(intButtonIndex.ToString()));
            if (string.IsNullOrEmpty(strTemplate))
                strTemplate = (string)XMLMgr.mIndexTemplateNameData[intButtonIndex.ToString()];
            return strTemplate;
        }

        /// <summary>
        /// The DefaultHandler template's item "ButtonType[k]" or, with blnTemplate, its
        /// "ButtonType[k]/DefaultHandlerTemplate/..." item; null if there is none
        /// </summary>
        private static XmlNode GetHandlerItem(string strButtonIndex, bool blnTemplate)
        {
            XmlNode template = XMLMgr.getXMLMgr().GetTemplateNode("DefaultHandler", false);
            if (template == null || template["configgroup"] == null || strButtonIndex == null)
                return null;
            string strKey = "ButtonType[" + strButtonIndex.Trim() + "]";
            foreach (XmlNode item in template["configgroup"].ChildNodes)
            {
                if (item.Name != "item" || item.Attributes["key"] == null)
                    continue;
                string strItemKey = item.Attributes["key"].Value.Trim();
                if (blnTemplate ? strItemKey.StartsWith(strKey + TEMPLATEKEY) : strItemKey == strKey)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Current value of a key: pending handler data, the editor's user data, then its
        /// indexed data
        /// </summary>
        private static string GetValue(string strKey)
        {
            object value = tempCfgData[strKey] ?? ConfigEditor.mUserCfgData[strKey] ?? ConfigEditor.mIndexedData[strKey];
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Sets a key in the pending handler data and the editor's user and indexed data
        /// </summary>
        private static void SetValue(string strKey, string strValue)
        {
            tempCfgData[strKey] = strValue;
            ConfigEditor.mUserCfgData[strKey] = strValue;
            ConfigEditor.mIndexedData[strKey] = strValue;
        }
    }
}
