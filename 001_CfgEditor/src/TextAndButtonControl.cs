/*
 * Provides a grid cell editor made of a text box and a button: text typed into the box goes into
 * the grid's current cell when focus leaves, and the button opens a folder browser, a file picker
 * or a range-pair dialog depending on the dialog type. File picks for application keys first ask
 * the user to confirm a rename, then loop until the chosen name is not used by another application
 * entry. The control reads and sets shared static state on ConfigEditor: the clicked tree node,
 * the wrapper grid's current row, the indexed data and the rename flag. The grid reference must be
 * assigned before the box loses focus or a dialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CfgEditor
{
	internal class TextAndButtonControl : UserControl
	{
		internal TextBox textbox1;
		Button button1;
		internal DataGridView dataGridView;
		DialogType dlgType = DialogType.OpenFileDialog;
		string FullPath = "";

		public TextAndButtonControl()
		{
			//init textbox, added to the control
			textbox1 = new TextBox();
			this.Controls.Add(textbox1);
			textbox1.LostFocus += 
				new System.EventHandler(this.textbox1_LostFocus);

			//init the button, added to the control
			button1 = new Button();
			this.Controls.Add(button1);

			// resize to fit on one line
			this.renderControl();

			button1.Click += new EventHandler(this.button1_Click);
		}

		// Transfer the textbox content to the associated cell
		private void textbox1_LostFocus(object sender, EventArgs e)
		{
			// Relies on dataGridView having been assigned; whatever the box holds, even empty
			// text, becomes the cell value.
			dataGridView.CurrentCell.Value = this.textbox1.Text;
		}

		// called when the button was clicked; catch it and show a FileBrowser
		private void button1_Click(object sender, EventArgs e)
		{
			bool isApplicationKey = false;
			TreeNodeTag tags = new TreeNodeTag();
			tags.Type = NodeType.UNKNOWN;

			if (ConfigEditor.ClickedTreeNode != null &&
				ConfigEditor.ClickedTreeNode.Tag != null)
				tags = (TreeNodeTag)ConfigEditor.ClickedTreeNode.Tag;

			// The first cell's Tag of the current row holds the property key, which decides the
			// application check below and the full-path rule for executables.
			string key =
				ConfigEditor.dgvWrapperControl.CurrentRow.Cells[0].Tag.ToString();

			// Check whether it is a key for an application or not.
			if (DefaultHandlerConfig.regApp.IsMatch(key))
			{
				string appName = ConfigEditor.ClickedTreeNode.Text;
				// Long names are shortened for the prompt, e.g. "MyLongApplication" becomes
				// "MyLongAppl...".
				if (appName.Length > 10)
					appName = appName.Substring(0, 10) + "...";

				string message = string.Format(Resources.IDS_APPEDIT,
					appName, appName);

				if (MessageBox.Show(message, Resources.IDS_MSGBOXTITLE,
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				{
					ConfigEditor.IsApplicationNameModified = true;
				}
				else
				{
					// Declining leaves the name alone and, if the cell was blanked, restores the
					// stored value for this key in both cell and box before returning without any
					// dialog.
					if (string.IsNullOrEmpty((string)ConfigEditor.dgvWrapperControl.CurrentCell.Value))
					{
						ConfigEditor.dgvWrapperControl.CurrentCell.Value = ConfigEditor.mIndexedData[key];
						textbox1.Text = (string)ConfigEditor.mIndexedData[key];
					}
					return;
				}
				
				isApplicationKey = true;
			}

			// Folder
			if (dlgType == DialogType.FolderBrowserDialog)
			{
				FolderBrowserDialog dialog = new FolderBrowserDialog();
				dialog.RootFolder = Environment.SpecialFolder.MyComputer;
				dialog.SelectedPath = this.textbox1.Text;
				dialog.Description = Resources.IDS_FOLDERBROWSERDESC;
				dialog.ShowNewFolderButton = true;

				if (dialog.ShowDialog() == DialogResult.OK)
					this.textbox1.Text = dialog.SelectedPath;
			}
			else // File
				if (dlgType == DialogType.OpenFileDialog)
				{
					OpenFileDialog dialog = new OpenFileDialog();
					// Text is the overridden property, so the dialog starts in whatever path the
					// box currently shows.
					dialog.InitialDirectory = this.Text;
					if (isApplicationKey)
						dialog.Filter = Resources.IDS_FILE_EXE;
					else
						dialog.Filter = Resources.IDS_DLLSEXES;
					dialog.FilterIndex = 2;
					dialog.RestoreDirectory = true;

					if (ConfigEditor.IsApplicationNameModified)
					{
						string fileName = string.Empty;
						DialogResult result;

						// Reopens the dialog until the user cancels, keeps the node's current
						// name, or picks a name no other application entry uses; on cancel the
						// cell keeps its name.
						while ((result = dialog.ShowDialog()) == DialogResult.OK)
						{
							bool isNameUnique = true;
							fileName = dialog.FileName;
							// Only the exact text "false", ignoring case, in FileFullPath keeps
							// the full path; the default empty string or any other value reduces
							// it to the file name, e.g. "C:\Tools\run.exe" becomes "run.exe".
							if (string.Compare(FullPath, false.ToString(), true) != 0)
								fileName = System.IO.Path.GetFileName(fileName);

							// Picking the node's own current name, compared case-sensitively, is
							// accepted without the uniqueness scan.
							if (string.Compare(fileName, ConfigEditor.ClickedTreeNode.Text, false) == 0)
								break;

							foreach (System.Collections.DictionaryEntry entry in ConfigEditor.mIndexedData)
							{
								// Only entries whose key matches the application pattern count as
								// clashes, and values are compared ignoring case.
								if (DefaultHandlerConfig.regApp.IsMatch((string)entry.Key) && string.Compare((string)entry.Value, fileName, true) == 0)
								{
									isNameUnique = false;
									string message = string.Format(Resources.IDS_APP_UNIQUE, fileName);
									MessageBox.Show(message,
										Resources.IDS_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);

									break;
								}
							}

							if (isNameUnique)
								break;
						}

						if (result == DialogResult.OK)
						{
							textbox1.Text = fileName;
							dataGridView.CurrentCell.Value = fileName;
						}
						// The editor hides after this branch whether the user confirmed a name or
						// cancelled.
						this.Visible = false;
					}
					else
					{
						if (dialog.ShowDialog() == DialogResult.OK)
						{
							string filename = dialog.FileName;
							string propertyName = key;

							// Executables chosen for keys matching either DH pattern always keep
							// their full path; every other pick follows the FileFullPath rule.
							if ((!DefaultHandlerConfig.regAppDH.IsMatch(propertyName) &&
								!DefaultHandlerConfig.regDH.IsMatch(propertyName)) ||
								!filename.EndsWith(".exe", true,
								System.Globalization.CultureInfo.CurrentUICulture))
							{
								if (string.Compare(FullPath, false.ToString(), true) != 0)
									filename = System.IO.Path.GetFileName(filename);
							}
							textbox1.Text = filename;
							// An empty result leaves the cell untouched and the editor visible.
							if (!string.IsNullOrEmpty(filename))
							{
								dataGridView.CurrentCell.Value = filename;
								this.Visible = false;
							}
						}
					}
				}
				else if (dlgType == DialogType.RangePair)
				{
					RangePairDialog dialog = new RangePairDialog();
					dialog.Location = this.GetDlgLocation();
					dialog.Range = this.textbox1.Text;

					DialogResult res = dialog.ShowDialog();
					if (res == DialogResult.OK)
					{
						string range = dialog.Range;
						textbox1.Text = range;
						if (!string.IsNullOrEmpty(range))
						{
							dataGridView.CurrentCell.Value = range;
							this.Visible = false;
						}
					}
					else
						this.Visible = false;
					// Disposed explicitly because ShowDialog does not release a modal form when it
					// closes.
					dialog.Dispose();
				}
		}

		/// <summary>
		/// Returns screen coordinates just under the current cell: the cell's left edge, and its
		/// top plus the row height from column 0 plus 3 pixels; without a grid it returns (0,0).
		/// </summary>
		private Point GetDlgLocation()
		{
			Point locationOnForm = new Point(0, 0);

			if (this.dataGridView != null)
			{
				int r = dataGridView.CurrentCell.RowIndex;
				int c = dataGridView.CurrentCell.ColumnIndex;

				Rectangle rect = dataGridView.GetCellDisplayRectangle(c, r, true);
				Point point = rect.Location;

				Size size = dataGridView.GetCellDisplayRectangle(0, r, true).Size;

				Point locationOnScreen = dataGridView.PointToScreen(point);

				locationOnForm = new Point(locationOnScreen.X,
					locationOnScreen.Y + size.Height + 3);
			}

			return locationOnForm;
		}

		public override string Text
		{
			set { textbox1.Text = value; }
			get { return textbox1.Text; }
		}

		public string ButtonText
		{
			set { if (button1 != null) button1.Text = value; }
			get { return button1.Text; }
		}

		public DialogType Dialog
		{
			set { this.dlgType = value; }
			get { return this.dlgType; }
		}

		public string FileFullPath
		{
			set { this.FullPath = value; }
		}

		public bool ReadOnly
		{
			set
			{
				this.textbox1.ReadOnly = value;
				// Forces a white background so a read-only box does not take the grayed look
				// TextBox gives it by default.
				this.textbox1.BackColor = Color.White;
			}
		}

		/// <summary>
		/// Splits the width ten to one with integer division: at width 200 the box spans 0–180 and
		/// the button sits at x 180 with width 20; call again after resizing.
		/// </summary>
		public void renderControl()
		{
			int unit = 10;

			textbox1.Location = new Point(0, 0);
			textbox1.Width = (unit - 1) * this.Width / unit;
			textbox1.Height = this.Height;

			button1.Location = new Point((unit - 1) * this.Width / unit, 0);
			button1.Width = this.Width / unit;
			button1.Height = this.Height;
		}
	}
}
