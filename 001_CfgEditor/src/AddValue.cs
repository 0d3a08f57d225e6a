using System;

namespace CfgEditor
{
    /// <summary>
    /// A display text and its stored value, the item type of the combo box and checked list data
    /// sources (bound by the names "Display" and "Value")
    /// </summary>
    public class AddValue
    {
        private string mDisplay;
        private string mValue;

        /// <summary>
        /// Creates an entry
        /// </summary>
        /// <param name="display">Text shown to the user</param>
        /// <param name="value">Value stored in the configuration</param>
        public AddValue(string display, string value)
        {
            mDisplay = display;
            mValue = value;
        }

        /// <summary>
        /// Text shown to the user
        /// </summary>
        public string Display
        {
            get { return mDisplay; }
        }

        /// <summary>
        /// Value stored in the configuration
        /// </summary>
        public string Value
        {
            get { return mValue; }
        }
    }
}
