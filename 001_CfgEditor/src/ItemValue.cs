using System;

namespace CfgEditor
{
    /// <summary>
    /// Default value of a configuration key, as given by the XML definitions
    /// </summary>
    public class ItemValue
    {
        private string mDefaultValue = string.Empty;

        /// <summary>
        /// The default value
        /// </summary>
        public string DefaultValue
        {
            get { return mDefaultValue; }
            set { mDefaultValue = value; }
        }
    }
}
