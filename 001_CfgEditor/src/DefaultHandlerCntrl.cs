using System;
using System.Windows.Forms;

namespace CfgEditor
{
    /// <summary>
    /// Default handler page: the handler grid above and the handler's parameter grid below. Both
    /// grids have the key in column 0 and the value in column 1, as the main grid has; the editor
    /// fills them and wires their events.
    /// </summary>
    public class DefaultHandlerCntrl : UserControl
    {
        private SplitContainer splitContainer;
        internal DataGridView dgvDefaultHanlderConfig;
        internal DataGridView dgvDefaultHandlerParameters;

        /// <summary>
        /// Creates the control with its two grids
        /// </summary>
        public DefaultHandlerCntrl()
        {
            splitContainer = new SplitContainer();
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Orientation = Orientation.Horizontal;

            dgvDefaultHanlderConfig = CreateGrid("dgvDefaultHanlderConfig");
            dgvDefaultHandlerParameters = CreateGrid("dgvDefaultHandlerParameters");
            splitContainer.Panel1.Controls.Add(dgvDefaultHanlderConfig);
            splitContainer.Panel2.Controls.Add(dgvDefaultHandlerParameters);
            Controls.Add(splitContainer);
        }

        /// <summary>
        /// Creates a grid with the key and value columns
        /// </summary>
        private static DataGridView CreateGrid(string name)
        {
            DataGridView grid = new DataGridView();
            grid.Name = name;
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            DataGridViewTextBoxColumn key = new DataGridViewTextBoxColumn();
            key.Name = "Key";
            key.HeaderText = Resources.IDS_KEYCOLUMNHEADER;
            key.ReadOnly = true;
            DataGridViewTextBoxColumn value = new DataGridViewTextBoxColumn();
            value.Name = "Value";
            value.HeaderText = Resources.IDS_VALUECOLUMNHEADER;
            grid.Columns.Add(key);
            grid.Columns.Add(value);
            return grid;
        }
    }
}
