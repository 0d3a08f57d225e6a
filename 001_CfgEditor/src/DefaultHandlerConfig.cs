using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// Default handler configuration (singleton). Compile-level skeleton; the real logic replaces
    /// it.
    /// </summary>
    public class DefaultHandlerConfig
    {
        private static DefaultHandlerConfig mInstance = null;

        /// <summary>Application name keys</summary>
        internal static Regex regApp = new Regex("^$");
        /// <summary>Application prefix keys</summary>
        internal static Regex regAppPrefix = new Regex("^$");
        /// <summary>Button handler keys of the absolute default handler</summary>
        internal static Regex regDH = new Regex("^$");
        /// <summary>Button handler keys under an application's handler prefix</summary>
        internal static Regex regAppDH = new Regex("^$");
        /// <summary>DefaultHandlerTemplate keys of the absolute default handler</summary>
        internal static Regex regDHTemplate = new Regex("^$");
        /// <summary>DefaultHandlerTemplate keys of an application's handler</summary>
        internal static Regex regAppDHTemplate = new Regex("^$");

        /// <summary>Pending default handler data</summary>
        internal static Hashtable tempCfgData = new Hashtable();

        /// <summary>True while a handler template is being chosen</summary>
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
        /// Gives a section or IndexedData node in its DefaultHandler form
        /// </summary>
        public static XmlNode GetDefaultHandlerXmlNode(XmlNode node)
        {
            return node;
        }

        /// <summary>
        /// Button index of a DefaultActionExe template
        /// </summary>
        public static string GetDefaultActionExeIndex(string templateName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Default handler DLL for a button index
        /// </summary>
        public static string GetTheDHDLL(string buttonIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Device name for a button index
        /// </summary>
        public static string GetDeviceName(string buttonIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Device type for a button index
        /// </summary>
        public static string GetDeviceTypes(string buttonIndex, bool flag)
        {
            return string.Empty;
        }

        /// <summary>
        /// Template for the DLL or exe currently selected
        /// </summary>
        public static string GetTemplateForSelectedDLLorExe()
        {
            return string.Empty;
        }

        /// <summary>
        /// Resets the default handler state from a key to value table
        /// </summary>
        public void RestoreToDefaultValues(Hashtable keyToValue)
        {
        }

        /// <summary>
        /// A key was removed with an application
        /// </summary>
        public void UpdateApplicationData(string removedKey)
        {
        }

        /// <summary>
        /// A DefaultHandlerTemplate or default handler key changed
        /// </summary>
        public void UpdateDefaultHandlers(string key, string newValue, string cfgValue)
        {
        }

        /// <summary>
        /// Template name for an application's button
        /// </summary>
        public string GetTemplateForAnApplication(int appIndex, int buttonIndex)
        {
            return string.Empty;
        }
    }
}
