using System;
using System.Windows.Forms;

namespace CfgEditor
{
#pragma warning disable 612, 618
    /// <summary>
    /// The rest of the main form: members the other parts use
    /// </summary>
    public partial class ConfigEditor : Form
    {
        /// <summary>
        /// Set when the camera portrait mode keys disagreed while the configuration was read
        /// </summary>
        internal static bool _bIsPortraitModeMismatchFound = false;

        /// <summary>
        /// Adds a new local application under the clicked parent node
        /// </summary>
        /// <param name="appFileName">File name of the application's exe</param>
        private void AddingNewApplication(string appFileName)
        {
        }
    }
}
