using System;
using System.Drawing;
using System.Windows.Forms;

namespace CfgEditor
{
    /// <summary>
    /// Grid cell holding a multi-select list. Value holds the comma list of display names and
    /// OrignalValue the comma list of stored values; a click opens CheckedListPopup below the cell.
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

        /// <summary>
        /// Opens the checked list below the cell with the current choices checked. The popup
        /// writes the new choice back to the cell. A row locked by its item group stays as it is.
        /// </summary>
        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
            if (OwningRow.ReadOnly)
                return;

            CheckedListPopup popup = new CheckedListPopup(this);
            popup.DefaultSelected(Value == null ? "" : Value.ToString());
            Rectangle rect = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);
            popup.Location = DataGridView.PointToScreen(new Point(rect.Left, rect.Bottom));
            popup.Show(DataGridView.FindForm());

            // A click on the grid closes the list too, as no deactivation comes where no window
            // manager runs (Mono under a bare X server).
            DataGridView grid = DataGridView;
            MouseEventHandler close = null;
            close = delegate
            {
                grid.MouseDown -= close;
                popup.Close();
            };
            grid.MouseDown += close;
        }
    }
}
