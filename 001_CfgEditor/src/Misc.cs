using System;
using System.Collections;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// Static helpers. Compile-level skeleton; the real logic replaces it.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Serial ports as AddValue entries
        /// </summary>
        public static ArrayList GetComPorts(bool numeric)
        {
            return new ArrayList();
        }

        /// <summary>
        /// Camera devices as AddValue entries
        /// </summary>
        public static ArrayList GetImageDevices()
        {
            return new ArrayList();
        }

        /// <summary>
        /// Validates a cell value against its item definition
        /// </summary>
        public static bool Validate(XmlNode item, string value, string key, out string errorMessage)
        {
            errorMessage = string.Empty;
            return true;
        }
    }
}
