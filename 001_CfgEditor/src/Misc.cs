using System;
using System.Collections;
using System.Globalization;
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
        /// Validates a cell value against its item definition: an INTEGER item takes a whole
        /// number within its range, a FLOAT item a number; other types take any value
        /// </summary>
        /// <param name="item">The item definition</param>
        /// <param name="value">The cell value</param>
        /// <param name="key">The configuration key of the cell</param>
        /// <param name="errorMessage">The row's error text when the value is refused</param>
        /// <returns>True if the value is valid</returns>
        public static bool Validate(XmlNode item, string value, string key, out string errorMessage)
        {
            errorMessage = string.Empty;
            XMLMgr xmlManager = XMLMgr.getXMLMgr();
            switch (xmlManager.GetITEMType(item))
            {
                case ITEM_TYPE.INTEGER:
                    long number;
                    long min;
                    long max;
                    xmlManager.GetMinMaxValue(item, out min, out max);
                    if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ||
                        number < min || number > max)
                    {
                        errorMessage = Resources.IDS_ERROR_RANGE;
                    }
                    break;

                case ITEM_TYPE.FLOAT:
                    double real;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                    {
                        errorMessage = Resources.IDS_ERROR_RANGE;
                    }
                    break;
            }
            return errorMessage.Length == 0;
        }
    }
}
