/*
 * Tests the grid's value editors on the General, Devices and ToolTray pages: the checked-list
 * popup, the range pair dialog, the file and folder buttons and the combo boxes, along with the
 * row rules and the description pane. Each test starts a fresh editor on the fixture's XML and CFG
 * through StartOnGeneral. It reaches private controls with Field and calls protected On...
 * handlers with Raise. Cell finds a value cell by its full key, Choose and RunButton drive an
 * edit, and Apply clicks Apply and reads the saved CFG back. The class is not disposable, so
 * Core.Fresh in StartOnGeneral is what keeps the editor's static data apart from one test to the
 * next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// The grid's value editors, each opened from its cell on the General page of the
    /// editor as Main builds it, and the rules they rest on.
    /// </summary>
    public class ValueEditorTests
    {
        /// <summary>
        /// Prefix of every key the editor stores; the tests pass only the part after it.
        /// </summary>
        private const string SDK = "/Intel/HealthcareSDK/";

        /// <summary>
        /// Reads a private instance field by name; a wrong name leaves GetField returning null, and
        /// GetValue then throws.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Looks up the protected handler that takes exactly the runtime type of e, so OnMouseUp is
        /// found from a MouseEventArgs; calling it raises the control's event without real input.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>Starts the editor with fresh statics and shows the General page</summary>
        private static ConfigEditor StartOnGeneral(EditorFixture fixture)
        {
            // Reset first, so this editor reads only the fixture's files.
            Core.Fresh();
            ConfigEditor editor = fixture.CreateEditor();
            // Shown before a node is selected, so the grid is built on a live form.
            editor.Show();
            Show(editor, "General");
            return editor;
        }

        /// <summary>
        /// Looks only at the direct children of the root node; with no match the selection stays as
        /// it was.
        /// </summary>
        private static void Show(ConfigEditor editor, string section)
        {
            TreeView tree = Field<TreeView>(editor, "treeView1");
            foreach (TreeNode node in tree.Nodes[0].Nodes)
                if (node.Text == section)
                    tree.SelectedNode = node;
        }

        /// <summary>
        /// The name cell's Tag holds the full key; returns that row's value cell, or null. A row
        /// whose Tag is null would throw.
        /// </summary>
        private static DataGridViewCell Cell(ConfigEditor editor, string key)
        {
            foreach (DataGridViewRow row in editor.dataGridView1.Rows)
                if (row.Cells[0].Tag.ToString() == SDK + key)
                    return row.Cells[1];
            return null;
        }

        /// <summary>
        /// Picks the first entry for each Devices row whose list lacks its value, as a user must,
        /// so that row's range error does not stop Apply
        /// </summary>
        private static void ChooseDevices(ConfigEditor editor)
        {
            // These rows can hold a value that this machine's device list lacks, which puts a
            // range error on the row.
            foreach (string key in new string[] { "Devices/SerialPort", "Devices/SerialPortNumber", "Devices/Camera" })
            {
                DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)Cell(editor, key);
                // Rows without an error are left as they are.
                if (cell.OwningRow.ErrorText == "")
                    continue;
                editor.dataGridView1.CurrentCell = cell;
                // Takes the value of the first device in the cell's list.
                cell.Value = ((AddValue)((ArrayList)cell.DataSource)[0]).Value;
            }
        }

        /// <summary>Opens the cell's combo editor, which must start on the cell's value, and picks a value</summary>
        private static string Choose(ConfigEditor editor, string key, string value)
        {
            DataGridViewCell cell = Cell(editor, key);
            editor.dataGridView1.CurrentCell = cell;
            // With false, the combo opens without its text selected.
            editor.dataGridView1.BeginEdit(false);
            ComboBox box = (ComboBox)editor.dataGridView1.EditingControl;
            // When no entry is selected SelectedValue is null, so an empty cell value compares
            // equal to "".
            Assert.Equal(cell.Value, box.SelectedValue ?? "");
            box.SelectedValue = value;
            // The text is read while the combo is still the editing control, before EndEdit.
            string text = box.Text;
            // EndEdit commits the chosen value to the cell.
            editor.dataGridView1.EndEdit();
            return text;
        }

        private static string Apply(EditorFixture fixture, ConfigEditor editor, string key)
        {
            // A row error would stop Apply behind a message box.
            foreach (DataGridViewRow row in editor.dataGridView1.Rows)
                Assert.Equal("", row.ErrorText);
            // The file is read back after Apply; the return is null when the key was not saved.
            Field<Button>(editor, "BtnApply").PerformClick();
            Hashtable cfg = new Hashtable();
            CfgMgr.ReadConfig(ref cfg, Path.Combine(fixture.Folder, "IntelHealthcare.cfg"));
            return (string)cfg[SDK + key];
        }

        /// <summary>
        /// Runs the cell's "..." button; while its dialog is up, hands that dialog to answer
        /// (which closes it) and returns the dialog's type name
        /// </summary>
        private static string RunButton(ConfigEditor editor, string key, Action<Form> answer)
        {
            // The "..." button belongs to the shared txbtnControl, which BeginEdit places over the
            // current cell.
            DataGridViewCell cell = Cell(editor, key);
            editor.dataGridView1.CurrentCell = cell;
            editor.dataGridView1.BeginEdit(false);
            TextAndButtonControl txbtn = Field<TextAndButtonControl>(editor, "txbtnControl");
            Assert.True(txbtn.Visible);
            string seen = null;
            // PerformClick blocks while the modal dialog runs its own message loop; this timer
            // still ticks inside that loop, which lets it reach the dialog.
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                        if (form != editor && form.Modal && seen == null)
                        {
                            // Mono shows a common dialog in a form that names its dialog as owner.
                            FieldInfo owner = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
                            // The type name returned is that of the dialog when there is one, and
                            // otherwise that of the form.
                            seen = (owner != null ? owner.GetValue(form) : form).GetType().Name;
                            answer(form);
                            break;
                        }
                };
                timer.Start();
                ((Button)txbtn.Controls[1]).PerformClick();
            }
            // Ends the edit once the dialog has closed.
            editor.dataGridView1.EndEdit();
            return seen;
        }

        [Fact]
        public void CheckedListOpensAtItsCellAndSavesTheCheckedValues()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                // Stored "1,2" is shown by display name.
                DataGridViewCheckedListbox cell = (DataGridViewCheckedListbox)Cell(editor, "General/Notifications");
                Assert.Equal("Sound,Balloon", cell.Value);

                editor.dataGridView1.CurrentCell = cell;
                // A click on the cell is what opens the popup.
                Raise(editor.dataGridView1, "OnCellClick", new DataGridViewCellEventArgs(cell.ColumnIndex, cell.RowIndex));
                CheckedListPopup popup = null;
                // The popup is found among the open forms; if there were several, the last one is
                // kept.
                foreach (Form form in Application.OpenForms)
                    popup = form as CheckedListPopup ?? popup;
                Assert.NotNull(popup);
                // The popup's left edge lines up with the value column cell on screen.
                Assert.Equal(editor.dataGridView1.PointToScreen(editor.dataGridView1.GetCellDisplayRectangle(1, cell.RowIndex, true).Location).X, popup.Location.X);

                // The current choices come checked; the new choice goes back as display names
                // and stored values.
                CheckedListBox list = (CheckedListBox)popup.Controls[0];
                List<string> names = new List<string>();
                foreach (AddValue entry in list.CheckedItems)
                    names.Add(entry.Display);
                Assert.Equal(new string[] { "Sound", "Balloon" }, names);
                // The entries map in order to the values 1, 2 and 3: unchecking Sound and checking
                // Log turns "1,2" into "2,3".
                list.SetItemChecked(0, false);
                list.SetItemChecked(2, true);
                // The mouse-up on the list is what passes the checks back to the cell.
                Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                // A click back on the grid closes the list.
                Raise(editor.dataGridView1, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.True(popup.IsDisposed);
                Assert.Equal("Balloon,Log", cell.Value);
                // OrignalValue holds the stored values, while Value holds the display names.
                Assert.Equal("2,3", cell.OrignalValue);

                Assert.Equal("2,3", Apply(fixture, editor, "General/Notifications"));

                // Nothing checked gives empty lists.
                popup = new CheckedListPopup(cell);
                list = (CheckedListBox)popup.Controls[0];
                popup.Show();
                for (int i = 0; i < list.Items.Count; i++)
                    list.SetItemChecked(i, false);
                Raise(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                popup.Close();
                Assert.Equal("", cell.Value);
                Assert.Equal("", cell.OrignalValue);
            }
        }

        [Fact]
        public void RangePairButtonEditsThePairInTheDefaultsForm()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                string shown = null;
                string seen = RunButton(editor, "General/WorkHours", delegate(Form form)
                {
                    RangePairDialog dialog = (RangePairDialog)form;
                    // The dialog opens with the stored pair.
                    shown = dialog.Range;
                    dialog.Range = "9, 18";
                    dialog.AcceptButton.PerformClick();
                });
                Assert.Equal("RangePairDialog", seen);
                Assert.Equal("8,17", shown);
                // The space typed after the comma is dropped when the pair is saved.
                Assert.Equal("9,18", Apply(fixture, editor, "General/WorkHours"));

                // A part that is not a number reads as 0.
                using (RangePairDialog dialog = new RangePairDialog())
                {
                    // The part that is not a number reads as 0, and so does the missing second
                    // part.
                    dialog.Range = "x";
                    Assert.Equal("0,0", dialog.Range);
                }
            }
        }

        [Fact]
        public void FileAndFolderButtonsOpenTheirDialogs()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                // The grid asks for DialogType.FolderBrowser; the control opens the folder
                // browser for it.
                Assert.Equal("FolderBrowserDialog", RunButton(editor, "General/LogFolder", delegate(Form form) { form.DialogResult = DialogResult.Cancel; }));
                Assert.Equal("OpenFileDialog", RunButton(editor, "General/LogFile", delegate(Form form) { form.DialogResult = DialogResult.Cancel; }));
            }
        }
        [Fact]
        public void ComboEditorsStartOnTheCellsValueAndSaveTheEntrysValue()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                // Virtual keys are shown by name and stored by code: VK_A is 65.
                Assert.Equal("VK_B", Choose(editor, "General/HotKey", "66"));
                // The chosen code is queued in mUserCfgData before Apply.
                Assert.Equal("66", ConfigEditor.mUserCfgData[SDK + "General/HotKey"]);
                Assert.Equal("66", Apply(fixture, editor, "General/HotKey"));

                // The camera list is this machine's; none gives a combo with nothing to choose.
                Show(editor, "Devices");
                DataGridViewComboBoxCell camera = (DataGridViewComboBoxCell)Cell(editor, "Devices/Camera");
                // The camera combo has a list only when this machine reports at least one image
                // device.
                Assert.Equal(Misc.GetImageDevices().Count > 0, camera.DataSource != null);

                // A numbered port is shown by name and stored by number.
                ArrayList ports = Misc.GetComPorts(true);
                // With no serial ports there is nothing to choose, and the test stops here.
                if (ports.Count == 0)
                    return;
                // The last port is used, so its number is not always the first entry.
                AddValue port = (AddValue)ports[ports.Count - 1];
                Assert.Equal(port.Display, Choose(editor, "Devices/SerialPortNumber", port.Value));
                // Other device rows may hold values this machine lacks; fixing them keeps Apply
                // from being stopped.
                ChooseDevices(editor);
                Assert.Equal(port.Value, Apply(fixture, editor, "Devices/SerialPortNumber"));
            }
        }

        [Fact]
        public void AComboCellEditedAgainStartsOnItsNewValue()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                // The combo shows the language name and stores its code.
                Assert.Equal("German", Choose(editor, "General/Language", "de"));
                Assert.Equal("de", Apply(fixture, editor, "General/Language"));
                editor.dataGridView1.CurrentCell = Cell(editor, "General/Language");
                editor.dataGridView1.BeginEdit(false);
                // When the cell is edited again, the combo opens on the saved value, not on the
                // original one.
                Assert.Equal("de", ((ComboBox)editor.dataGridView1.EditingControl).SelectedValue);
                // Leaving the cell with no new choice keeps "de".
                editor.dataGridView1.CurrentCell = Cell(editor, "General/LogLevel");
                Assert.Equal("de", Apply(fixture, editor, "General/Language"));
            }
        }

        [Fact]
        public void ProxyRowsAreLockedWhileTheProxyIsOff()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                using (ConfigEditor editor = StartOnGeneral(fixture))
                    Assert.True(Cell(editor, "General/ProxyHost").OwningRow.ReadOnly);
                string file = Path.Combine(fixture.Folder, "IntelHealthcare.cfg");
                // This relies on the exact text "General/UseProxy=0" being in the file; if it is
                // absent, Replace changes nothing and the next assert fails.
                File.WriteAllText(file, File.ReadAllText(file).Replace("General/UseProxy=0", "General/UseProxy=1"));
                using (ConfigEditor editor = StartOnGeneral(fixture))
                    Assert.False(Cell(editor, "General/ProxyHost").OwningRow.ReadOnly);

                // A removable key of the group hides its own row only.
                ConfigEditor.mRemovableKeys.Add(SDK + "General/ProxyPort");
                try
                {
                    using (ConfigEditor editor = StartOnGeneral(fixture))
                        Assert.True(Cell(editor, "General/ProxyHost").OwningRow.Visible);
                }
                finally
                {
                    ConfigEditor.mRemovableKeys.Remove(SDK + "General/ProxyPort");
                }
            }
        }

        [Fact]
        public void AListShowsTheItemsOfItsShowTemplateOnce()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // The ShowIcon list (two entries) shows the items of template Extra.
                string file = Path.Combine(fixture.Folder, "Xml", "IMCASystem-en.xml");
                string text = File.ReadAllText(file);
                // "<values>" is 8 characters long, so inserting at IndexOf + 7 puts the attribute
                // before the closing '>': "<values ShowTemplate="Extra">". The template itself is
                // added before "</config>".
                File.WriteAllText(file, text.Insert(text.IndexOf("<values>", text.IndexOf("ShowIcon")) + 7, " ShowTemplate=\"Extra\"").Replace("</config>",
                    "<template name=\"Extra\"><section><keybase>" + SDK + "ToolTray/</keybase><item key=\"Extra\" type=\"STRING\"><name>Extra</name>"
                    + "<default>x</default><description>d</description></item></section></template></config>"));
                using (ConfigEditor editor = StartOnGeneral(fixture))
                {
                    Show(editor, "ToolTray");
                    int rows = 0;
                    foreach (DataGridViewRow row in editor.dataGridView1.Rows)
                        if (Equals(row.Cells[0].Tag, SDK + "ToolTray/Extra"))
                            rows++;
                    // The list has two entries, but the template's item appears in one row only.
                    Assert.Equal(1, rows);
                }
            }
        }

        [Fact]
        public void TheDescriptionNamesEachEntryOfAListDefault()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                RichTextBox description = Field<RichTextBox>(editor, "rtbxKeyDescription");
                editor.dataGridView1.CurrentCell = Cell(editor, "General/Notifications");
                // A list default is named by its display names, not by its stored "1,2".
                Assert.Contains(string.Format(Resources.IDS_ITEMDESC_DEFAULT_FORMAT, "Sound,Balloon") + "\n", description.Text);
                editor.dataGridView1.CurrentCell = Cell(editor, "General/Language");
                // A single-choice default is named by its display name.
                Assert.Contains(string.Format(Resources.IDS_ITEMDESC_DEFAULT_FORMAT, "English") + "\n", description.Text);
            }
        }

        [Fact]
        public void ACellStateChangeWithNoCurrentCellIsIgnored()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                editor.dataGridView1.CurrentCell = null;
                // There is no assert: the test passes when the handler returns without throwing,
                // because Invoke would wrap any exception and fail the test.
                typeof(ConfigEditor).GetMethod("dataGridView1_CellStateChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { editor.dataGridView1, EventArgs.Empty });
            }
        }

        [Fact]
        public void PortsAreNamedOrNumberedAndCamerasAreTheVideoDevices()
        {
            string[] names = SerialPort.GetPortNames();
            ArrayList named = Misc.GetComPorts(false);
            ArrayList numbered = Misc.GetComPorts(true);
            // Both lists follow GetPortNames in count and in order.
            Assert.Equal(names.Length, named.Count);
            Assert.Equal(names.Length, numbered.Count);
            for (int i = 0; i < names.Length; i++)
            {
                AddValue byName = (AddValue)named[i];
                AddValue byNumber = (AddValue)numbered[i];
                Assert.Equal(names[i], byName.Display);
                Assert.Equal(names[i], byName.Value);
                Assert.Equal(names[i], byNumber.Display);
                // COM3 and /dev/ttyS3 are both port 3.
                Assert.Matches("^[0-9]+$", byNumber.Value);
                Assert.EndsWith(byNumber.Value, names[i]);
            }

            // Cameras are the /dev/video* files; where /dev does not exist, none are expected.
            string[] video = Directory.Exists("/dev") ? Directory.GetFiles("/dev", "video*") : new string[0];
            ArrayList cameras = Misc.GetImageDevices();
            Assert.Equal(video.Length, cameras.Count);
            foreach (AddValue camera in cameras)
                Assert.Contains(camera.Value, video);
        }

        [Fact]
        public void DescriptionCopyPutsTheSelectedDescriptionOnTheClipboard()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartOnGeneral(fixture))
            {
                RichTextBox description = Field<RichTextBox>(editor, "rtbxKeyDescription");
                Assert.Contains("Amount of detail written to the log.", description.Text);
                // Only the start of a description line is selected, so the copy must take the
                // selection and not the whole text.
                description.Select(description.Text.IndexOf("Amount"), "Amount of detail".Length);
                // A right-button press attaches the copy menu to the description box.
                Raise(description, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                Assert.Same(Field<ContextMenuStrip>(editor, "ctxmnuCopy"), description.ContextMenuStrip);
                ToolStripMenuItem copy = Field<ToolStripMenuItem>(editor, "mnuItemCopy");
                // The menu's Copy entry is enabled because there is a selection.
                Assert.True(copy.Enabled);
                copy.PerformClick();
                Assert.Equal("Amount of detail", Clipboard.GetText());
            }
        }
    }
}
