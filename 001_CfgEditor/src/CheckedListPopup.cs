/*
 * Shows a borderless drop-down form with a checked list bound to the grid cell's data source, as
 * wide as the cell's column. Each key press or mouse-up in the list writes the current checks back
 * to the cell. Deactivate, Leave and Escape also write the checks back, then close the form.
 * DefaultSelected checks items whose Display text appears in a comma-separated string, so call it
 * after the constructor has bound the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CfgEditor {
	/// <summary>
	/// Drop-down checked list shown for a checked list box grid cell.
	/// </summary>
	public class CheckedListPopup: Form {
		private System.ComponentModel.Container components;
		private CheckedListBox  lstvMyView;
		private DataGridViewCheckedListbox mDataGridViewCheckedListbox;
		public CheckedListPopup(DataGridViewCheckedListbox dataGridViewCheckedListbox) {
			mDataGridViewCheckedListbox = dataGridViewCheckedListbox;
			//Initialize the form
			InitializeComponent();

			InitializeGridProperties();
			
			// The direct cast throws if the cell's DataSource is not an ArrayList.
			lstvMyView.DataSource = (System.Collections.ArrayList)dataGridViewCheckedListbox.DataSource;
			lstvMyView.DisplayMember = dataGridViewCheckedListbox.DisplayMember;
			lstvMyView.ValueMember = dataGridViewCheckedListbox.ValueMember;

			this.AutoScaleMode = AutoScaleMode.None;
		}

		protected override void Dispose( bool disposing ) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			lstvMyView = new CheckedListBox();
			SuspendLayout();
			
			Rectangle rect = mDataGridViewCheckedListbox.DataGridView.GetColumnDisplayRectangle(mDataGridViewCheckedListbox.ColumnIndex, true);
			//
			// lstvMyView
			//
			this.lstvMyView.FormattingEnabled = true;
			this.lstvMyView.Location = new System.Drawing.Point(0, 0);
			this.lstvMyView.Name = "lstvMyView";
			this.lstvMyView.Size = new System.Drawing.Size(rect.Width, 90);
			this.lstvMyView.TabIndex = 0;
			this.lstvMyView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lstvMyView_KeyPress);
			this.lstvMyView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstvMyView_MouseUp);
			//
			// CheckedListPopup
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(rect.Width, 79);
			this.ControlBox = false;
			this.Controls.Add(this.lstvMyView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Name = "CheckedListPopup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Deactivate += new System.EventHandler(this.CheckedListPopup_Deactivate);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CheckedListPopup_KeyDown);
			this.Leave += new System.EventHandler(this.CheckedListPopup_Leave);
			ResumeLayout(false);
		}
		#endregion

		private void InitializeGridProperties() {
		}

		#region Form Events
		private void CheckedListPopup_Deactivate(object sender, System.EventArgs e) {
			SetValuetoCell();
			Close();
		}

		private void CheckedListPopup_Leave(object sender, System.EventArgs e) {
			SetValuetoCell();
			Close();
		}

		/// <summary>
		/// Escape keeps the current checks rather than discarding them.
		/// </summary>
		private void CheckedListPopup_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyData == Keys.Escape) {
				SetValuetoCell();
				Close();
			}
		}

		/// <summary>
		/// Joins the checked items in list order, for example Values "1","3" with Displays "A","C"
		/// give OrignalValue "1,3" and Value "A,C". With nothing checked, both become empty
		/// strings. Each item must be an AddValue or the cast throws.
		/// </summary>
		private void SetValuetoCell() {
			string Value;
			string orgivalue;
			int i = 0;
			Value ="";
			orgivalue ="";
            foreach (object o in lstvMyView.CheckedItems)
            {
                if (i != 0)
                {
                    orgivalue += ",";
                    Value += ",";
                }
                orgivalue += ((AddValue)o).Value;
                Value += ((AddValue)o).Display;
                i++;
            }
			mDataGridViewCheckedListbox.OrignalValue = orgivalue;
			mDataGridViewCheckedListbox.Value = Value;
		}
		
		/// <summary>
		/// Matches by Display against trimmed pieces, so "A, C" checks A and C. Unmatched pieces
		/// are ignored, and it never unchecks an item.
		/// </summary>
		public void DefaultSelected(string defaultValue)
		{
			string[] Values;
			Values = defaultValue.Split(',');
			int count = lstvMyView.Items.Count, j, cvalue;
			cvalue = Values.Length;
			for(int i=0;i<count;i++)
			{
				for(j=0;j<cvalue;j++)
				{
					if(((AddValue)lstvMyView.Items[i]).Display == Values[j].Trim())
					{
						lstvMyView.SetItemCheckState(i, CheckState.Checked);
						break;
					}
				}
			}
		}

		#endregion

		private void lstvMyView_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			SetValuetoCell();
		}

        private void lstvMyView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SetValuetoCell();
        }
	}
}
