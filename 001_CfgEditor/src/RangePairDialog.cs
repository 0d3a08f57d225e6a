/*
 * A small fixed dialog edits a "from,to" pair with two number boxes, converting between the boxes
 * and the comma-separated string through the Range property.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CfgEditor
{
    /// <summary>
    /// Dialog for a range pair value: two numbers written as "from,to", the form the definition
    /// defaults use. OK returns the edited pair in Range.
    /// </summary>
    public class RangePairDialog : Form
    {
        private const char SEPARATOR = ',';
        private NumericUpDown nudFrom;
        private NumericUpDown nudTo;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// Creates the dialog
        /// </summary>
        public RangePairDialog()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.nudFrom = new NumericUpDown();
            this.nudTo = new NumericUpDown();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            //
            // nudFrom, nudTo
            //
            this.nudFrom.Location = new Point(8, 8);
            this.nudFrom.Size = new Size(90, 20);
            this.nudFrom.Minimum = int.MinValue;
            this.nudFrom.Maximum = int.MaxValue;
            this.nudFrom.Name = "nudFrom";
            this.nudTo.Location = new Point(106, 8);
            this.nudTo.Size = new Size(90, 20);
            this.nudTo.Minimum = int.MinValue;
            this.nudTo.Maximum = int.MaxValue;
            this.nudTo.Name = "nudTo";
            //
            // btnOK, btnCancel
            //
            this.btnOK.Location = new Point(40, 38);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = Resources.IDS_OK;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnCancel.Location = new Point(121, 38);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = Resources.IDS_CANCEL;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            //
            // RangePairDialog
            //
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(204, 69);
            this.Controls.Add(this.nudFrom);
            this.Controls.Add(this.nudTo);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RangePairDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The range pair, "from,to". A part that is not a number reads as 0.
        /// </summary>
        public string Range
        {
            get { return nudFrom.Value + SEPARATOR.ToString() + nudTo.Value; }
            set
            {
                // A null value is treated as empty, so both boxes fall back to 0. A value without
                // a comma gives one part, which is why part two is length-checked: "5" sets 5 and
                // 0, and "3, 8" sets 3 and 8 after trimming.
                string[] parts = (value == null ? "" : value).Split(SEPARATOR);
                decimal number;
                nudFrom.Value = decimal.TryParse(parts[0].Trim(), out number) ? number : 0;
                nudTo.Value = parts.Length > 1 && decimal.TryParse(parts[1].Trim(), out number) ? number : 0;
            }
        }
    }
}
