using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Xml;

namespace CfgEditor
{
    /// <summary>
    /// Static helpers: the machine's serial ports and cameras, and cell validation.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Serial ports as AddValue entries, shown by name. A numeric item stores the port's
        /// number (COM3 gives 3), any other item the name.
        /// </summary>
        public static ArrayList GetComPorts(bool numeric)
        {
            ArrayList ports = new ArrayList();
            foreach (string port in SerialPort.GetPortNames())
            {
                string value = numeric ? port.Substring(port.TrimEnd("0123456789".ToCharArray()).Length) : port;
                ports.Add(new AddValue(port, value));
            }
            return ports;
        }

        /// <summary>
        /// Video capture devices as AddValue entries, by name: the /dev/video* devices, or on
        /// Windows the camera and imaging devices. No device gives an empty list.
        /// </summary>
        public static ArrayList GetImageDevices()
        {
            ArrayList devices = new ArrayList();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT Name FROM Win32_PnPEntity WHERE PNPClass = 'Image' OR PNPClass = 'Camera'");
                foreach (ManagementBaseObject device in searcher.Get())
                    devices.Add(new AddValue((string)device["Name"], (string)device["Name"]));
            }
            else
            {
                string[] names = Directory.GetFiles("/dev", "video*");
                Array.Sort(names);
                foreach (string name in names)
                    devices.Add(new AddValue(name, name));
            }
            return devices;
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
