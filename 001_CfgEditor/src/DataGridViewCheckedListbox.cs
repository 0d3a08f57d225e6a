using System;
using System.Windows.Forms;

namespace CfgEditor
{
    /// <summary>
    /// Grid cell holding a multi-select list. Compile-level skeleton; the real logic replaces it.
    /// </summary>
    public class DataGridViewCheckedListbox : DataGridViewTextBoxCell
    {
        /// <summary>List of AddValue entries</summary>
        public object DataSource { get; set; }
        /// <summary>Name of the display property</summary>
        public string DisplayMember { get; set; }
        /// <summary>Name of the value property</summary>
        public string ValueMember { get; set; }
        /// <summary>Comma list of stored values</summary>
        public string OrignalValue { get; set; }

        /// <summary>
        /// Creates the cell (used when the grid clones cells)
        /// </summary>
        public DataGridViewCheckedListbox()
        {
        }

        /// <summary>
        /// Creates the cell for a grid
        /// </summary>
        public DataGridViewCheckedListbox(DataGridView grid)
        {
        }
    }
}
