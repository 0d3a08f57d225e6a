using System;
using System.Windows.Forms;

namespace CfgEditor
{
    /// <summary>
    /// Dialog for a range pair value. Compile-level skeleton; the real logic replaces it.
    /// </summary>
    public class RangePairDialog : Form
    {
        private string mRange = string.Empty;

        /// <summary>
        /// The range value
        /// </summary>
        public string Range
        {
            get { return mRange; }
            set { mRange = value; }
        }
    }
}
