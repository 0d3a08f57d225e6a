/*
 * Drives the configuration editor end to end: each test builds an EditorFixture, clears the shared
 * static state through Core.Start, shows a real ConfigEditor and works it through private controls
 * reached by reflection. Core.Driver runs beside it on a Windows Forms timer, so any modal message
 * box or dialog opened by a click or by Close is answered from inside the modal loop, and its text
 * is kept for the asserts. Results are checked in the grid and the tree and, after Apply or OK, by
 * reading the CFG file back through CfgMgr.ReadConfig. The editor's data lives in statics, so
 * Fresh must run before every new editor or an earlier test's values show up in the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Helpers of the core tests: fresh static state, private members, the CFG file, and a
    /// driver that answers message boxes and dialogs while a modal loop runs.
    /// </summary>
    internal static class Core
    {
        /// <summary>Forgets what an earlier editor left in statics, as a new process would</summary>
        public static void Fresh()
        {
            // Dropping the cached system document makes the next XMLMgr use load the definitions
            // again, from the current fixture folder.
            XMLMgr.getXMLMgr().mSystemXmlDoc = null;
            CfgMgr.CfgData.Clear();
            XMLMgr.mIndexedDefaults.Clear();
            ConfigEditor.mUserCfgData.Clear();
            ConfigEditor.mIndexedData.Clear();
            ConfigEditor.arrRemovedData.Clear();
            ConfigEditor.blnLastSettingClicked = false;
            // Private statics are reset by reflection: cfgExist goes back to true and the portrait
            // instance to null, so nothing from an earlier editor survives.
            typeof(ConfigEditor).GetField("cfgExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            typeof(CameraPortraitMode).GetField("_portraitInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ConfigEditor._bIsPortraitModeMismatchFound = false;
        }

        public static ConfigEditor Start(EditorFixture fixture)
        {
            // Fresh comes first because the editor reads these statics while it is built; Show
            // gives the controls their handles so events fire as they do for a user.
            Fresh();
            ConfigEditor editor = fixture.CreateEditor();
            editor.Show();
            return editor;
        }

        public static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null and
            // the call throw NullReferenceException, and a wrong T throws InvalidCastException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Click(ConfigEditor editor, string name)
        {
            object item = Field<object>(editor, name);
            // Buttons and menu items share no PerformClick base, so the field is tested and cast
            // to whichever it is; any other type throws InvalidCastException.
            if (item is Button) ((Button)item).PerformClick(); else ((ToolStripItem)item).PerformClick();
        }

        /// <summary>Selects the tree node with the given texts below the root</summary>
        public static TreeNode Select(ConfigEditor editor, params string[] path)
        {
            TreeView tree = Field<TreeView>(editor, "treeView1");
            // The walk starts at the single root node, so path holds only texts below it, e.g.
            // Select(editor, "Loopback", "Port[0]").
            TreeNode node = tree.Nodes[0];
            foreach (string text in path)
            {
                TreeNode next = null;
                // When two children share a text the last one wins; when none matches, node
                // becomes null, so the next step throws, and a miss on the final step selects
                // nothing and returns null.
                foreach (TreeNode child in node.Nodes)
                    if (child.Text == text) next = child;
                node = next;
            }
            // The tests read the grid right after this, so setting the selection is what loads the
            // section's rows.
            tree.SelectedNode = node;
            return node;
        }

        /// <summary>Row of the grid whose key cell holds the given key end</summary>
        public static DataGridViewRow Row(ConfigEditor editor, string keyEnd)
        {
            // Matches on the key cell's Tag, which holds the full key, with EndsWith so callers
            // pass only the tail such as "/General/LogLevel"; the first match wins and null means
            // the section shows no such key.
            foreach (DataGridViewRow row in editor.dataGridView1.Rows)
                if (row.Cells[0].Tag != null && row.Cells[0].Tag.ToString().EndsWith(keyEnd))
                    return row;
            return null;
        }

        /// <summary>Sets a value cell as the user's edit does (current cell, then value)</summary>
        public static void Edit(ConfigEditor editor, string keyEnd, string value)
        {
            DataGridViewRow row = Row(editor, keyEnd);
            // Making the cell current first mirrors the user and lets the editor's cell-change
            // handling run before the value changes.
            editor.dataGridView1.CurrentCell = row.Cells[1];
            if (!(row.Cells[1] is DataGridViewTextBoxCell))
            {
                // Non-text cells such as combo boxes have no text editing control to type into, so
                // their value is set directly.
                row.Cells[1].Value = value;
                return;
            }
            // Text cells are typed into, as the user does.
            editor.dataGridView1.BeginEdit(true);
            // With BeginEdit open the text goes into the editing control, and EndEdit commits it
            // the way leaving the cell does, so the editor's own checks run as for a real edit.
            editor.dataGridView1.EditingControl.Text = value;
            editor.dataGridView1.EndEdit();
        }

        public static string CfgFile(EditorFixture fixture)
        {
            // The CFG sits directly in the fixture folder; the tests read it back from here after
            // Apply and OK.
            return Path.Combine(fixture.Folder, "IntelHealthcare.cfg");
        }

        public static Hashtable ReadCfg(string file)
        {
            Hashtable data = new Hashtable();
            // A new table on every call, so each read shows the file as it now is on disk, not
            // CfgMgr.CfgData.
            CfgMgr.ReadConfig(ref data, file);
            return data;
        }

        public static string Cfg(EditorFixture fixture, string key)
        {
            // Null when the file has no such key.
            return (string)ReadCfg(CfgFile(fixture))[key];
        }

        /// <summary>
        /// Answers each message box (by the given answers, then OK) and closes each other modal
        /// form after reading it; keeps the message texts and the closed forms.
        /// </summary>
        public sealed class Driver : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks on the UI thread inside any running message loop, a
            /// modal one included, which is how it can close a dialog that blocks the test's call.
            /// </summary>
            private readonly Timer mTimer = new Timer();
            /// <summary>
            /// Answers are used in the order message boxes appear; once the queue is empty, every
            /// further box gets OK.
            /// </summary>
            private readonly Queue<DialogResult> mAnswers;
            /// <summary>
            /// Forms already handled, so a form still closing at the next tick is not answered
            /// twice.
            /// </summary>
            private readonly ArrayList mSeen = new ArrayList();
            public readonly List<string> Texts = new List<string>();
            public readonly List<Form> Dialogs = new List<Form>();
            /// <summary>
            /// Called with each non-message form before it is closed, while its controls can still
            /// be read.
            /// </summary>
            public Action<Form> OnDialog;

            public Driver(params DialogResult[] answers)
            {
                mAnswers = new Queue<DialogResult>(answers);
                mTimer.Interval = 50;
                mTimer.Tick += delegate { Answer(); };
                mTimer.Start();
            }

            private void Answer()
            {
                // OpenForms is copied first because closing a form during enumeration would change
                // the collection.
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    // Only modal forms are touched, so the editor window itself is never closed by
                    // the driver.
                    if (!form.Modal || mSeen.Contains(form))
                        continue;
                    mSeen.Add(form);
                    // Message boxes show up as forms of this type; their text comes from the
                    // private msgbox_text field when it exists, and from the caption otherwise.
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Texts.Add(text != null ? (string)text.GetValue(form) : form.Text);
                        // Setting DialogResult on a modal form ends its modal loop and hands this
                        // answer back to the code that showed it.
                        form.DialogResult = mAnswers.Count > 0 ? mAnswers.Dequeue() : DialogResult.OK;
                    }
                    else
                    {
                        Dialogs.Add(form);
                        if (OnDialog != null) OnDialog(form);
                        // Every other dialog is accepted with OK after OnDialog has read it.
                        form.DialogResult = DialogResult.OK;
                    }
                }
            }

            public void Dispose()
            {
                // Stops the ticking; forms opened after this are not answered, so the driver must
                // outlive every call that can show one.
                mTimer.Dispose();
            }
        }
    }

    /// <summary>
    /// One test per job, through the editor as Main builds it.
    /// </summary>
    public class CoreJobTests
    {
        [Fact]
        public void FirstStartCreatesTheCfgAndTheTreeShowsTheSections()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (Core.Driver driver = new Core.Driver())
            {
                // The fixture starts without a CFG, so the editor must write one from the
                // definition defaults on its first start.
                Assert.False(File.Exists(Core.CfgFile(fixture)));
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Hashtable cfg = Core.ReadCfg(Core.CfgFile(fixture));
                    // The written values are the definition defaults, including the version key
                    // and the first plugin and loopback port entries.
                    Assert.Equal("2", cfg["/Intel/HealthcareSDK/General/LogLevel"]);
                    Assert.Equal("1.0", cfg["/Intel/HealthcareSDK/Config/Version"]);
                    Assert.Equal("PIBarcodeIntrmc.dll", cfg["/Intel/HealthcareSDK/Plugins/Plugin[0]/Location"]);
                    Assert.Equal("Loopback", cfg["/Intel/HealthcareSDK/Loopback/Port[0]/Name"]);

                    List<string> texts = new List<string>();
                    foreach (TreeNode node in Core.Field<TreeView>(editor, "treeView1").Nodes[0].Nodes)
                        texts.Add(node.Text);
                    // The top-level order follows the definitions, with the plugin sections after
                    // the built-in ones.
                    Assert.Equal(new[] { "General", "Devices", "ToolTray", "Loopback", "Barcode Scanner", "Camera", "Device Control", "RFID Reader" }, texts);
                    Assert.Equal("Port[0]", Core.Select(editor, "Loopback", "Port[0]").Text);
                    Assert.Equal("Display", Core.Select(editor, "ToolTray", "Display").Text);
                    Assert.Equal("Applications", Core.Select(editor, "ToolTray", "Applications").Text);
                    // Selecting the ToolTray section itself lists its own keys, here ShowIcon at
                    // its default of 1.
                    Core.Select(editor, "ToolTray");
                    Assert.Equal("1", Core.Row(editor, "/ToolTray/ShowIcon").Cells[1].Value);
                }
            }
        }

        [Fact]
        public void SelectingASectionShowsItsValuesDescriptionAndTooltip()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (Core.Driver driver = new Core.Driver())
            {
                // The first editor creates the CFG and is disposed at once; the file is then
                // edited by hand, so the second start sees LogLevel 4 and no ServiceName line.
                Core.Start(fixture).Dispose();
                List<string> lines = new List<string>();
                foreach (string line in File.ReadAllLines(Core.CfgFile(fixture)))
                    if (!line.Contains("General/ServiceName="))
                        lines.Add(line.Replace("General/LogLevel=2", "General/LogLevel=4"));
                File.WriteAllLines(Core.CfgFile(fixture), lines.ToArray());
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Core.Select(editor, "General");
                    DataGridViewRow row = Core.Row(editor, "/General/LogLevel");
                    Assert.Equal("Log level", row.Cells[0].Value);
                    Assert.Equal("4", row.Cells[1].Value);
                    // A key the CFG lacks shows its default and becomes pending data.
                    Assert.Equal("IntelHealthcareService", Core.Row(editor, "/General/ServiceName").Cells[1].Value);
                    Assert.Equal("IntelHealthcareService", ConfigEditor.mUserCfgData["/Intel/HealthcareSDK/General/ServiceName"]);
                    // Row returns null for a key that the General grid does not list.
                    Assert.Null(Core.Row(editor, "/General/TraceEnabled"));

                    // Moving the current cell away and back raises the cell change that fills the
                    // description box for LogLevel.
                    editor.dataGridView1.CurrentCell = Core.Row(editor, "/General/ServiceName").Cells[1];
                    editor.dataGridView1.CurrentCell = row.Cells[1];
                    string description = Core.Field<RichTextBox>(editor, "rtbxKeyDescription").Text;
                    // The description joins the default value, the allowed range of 0 to 5 and the
                    // definition's own text.
                    Assert.Contains(string.Format(Resources.IDS_ITEMDESC_DEFAULT_FORMAT, "2"), description);
                    Assert.Contains(string.Format(Resources.IDS_ITEMDESC_RANGE_FORMAT, 0, 5), description);
                    Assert.Contains("Amount of detail written to the log.\n0 writes nothing", description);

                    // The plugin section shows its device and plugin items under its index.
                    Core.Select(editor, "Barcode Scanner");
                    Assert.Equal("5", Core.Row(editor, "/Plugins/Plugin[0]/Device[0]/Timeout").Cells[1].Value);
                    Assert.NotNull(Core.Row(editor, "/Plugins/Plugin[0]/Location"));

                    TreeView tree = Core.Field<TreeView>(editor, "treeView1");
                    TreeNode parent = Core.Select(editor, "Loopback");
                    // The hover handler is private, so it is invoked directly with a point two
                    // pixels inside the node's bounds, which lands on that node.
                    MethodInfo move = typeof(ConfigEditor).GetMethod("treeview_MouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
                    move.Invoke(editor, new object[] { tree, new MouseEventArgs(MouseButtons.None, 0, parent.Bounds.X + 2, parent.Bounds.Y + 2, 0) });
                    // A parent node's tooltip comes from the resource format filled with the
                    // node's text.
                    Assert.Equal(string.Format(Resources.IDS_PARENTTOOLTIP, "Loopback"), parent.ToolTipText);
                }
            }
        }

        [Fact]
        public void AnEditIsCheckedAndApplyWritesIt()
        {
            // The driver is made after Start, so it answers only the dialogs from the clicks
            // below, and it is disposed before the editor.
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = Core.Start(fixture))
            using (Core.Driver driver = new Core.Driver())
            {
                Core.Select(editor, "General");
                Core.Edit(editor, "/General/LogLevel", "9");
                // 9 is outside LogLevel's range of 0 to 5, so the row gets the range error text as
                // soon as the edit ends.
                Assert.Equal(Resources.IDS_ERROR_RANGE, Core.Row(editor, "/General/LogLevel").ErrorText);
                // A row's error mark shows in its header.
                Assert.True(editor.dataGridView1.RowHeadersVisible);
                Core.Click(editor, "BtnApply");
                // Apply with an error pending shows one error box and writes nothing, so the file
                // keeps 2.
                Assert.Equal(new[] { Resources.IDS_ERROR_MSG }, driver.Texts);
                Assert.Equal("2", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/LogLevel"));

                Core.Edit(editor, "/General/LogLevel", "3");
                // A valid value clears the row error; the three pending edits are then written
                // together by a single Apply.
                Assert.Equal("", Core.Row(editor, "/General/LogLevel").ErrorText);
                Core.Edit(editor, "/General/Language", "de");
                Core.Edit(editor, "/General/ServiceName", "Other");
                Core.Click(editor, "BtnApply");
                Assert.Equal("3", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/LogLevel"));
                Assert.Equal("de", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/Language"));
                Assert.Equal("Other", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/ServiceName"));
                // After a successful Apply nothing is pending, so the Apply button is disabled.
                Assert.False(Core.Field<Button>(editor, "BtnApply").Enabled);
            }
        }

        [Fact]
        public void OkSavesAndClosesCancelDiscardsAndClosingWithChangesAsks()
        {
            // The single queued No answers the quit question; any later box gets OK.
            using (EditorFixture fixture = new EditorFixture())
            using (Core.Driver driver = new Core.Driver(DialogResult.No))
            {
                ConfigEditor editor = Core.Start(fixture);
                Core.Select(editor, "General");
                Core.Edit(editor, "/General/ServiceName", "Asked");
                // Closing with an unsaved edit asks whether to save, and after the No answer the
                // editor stays open, as the Visible check shows.
                editor.Close();
                Assert.Equal(new[] { Resources.IDS_QUITSAVEMSGBOXTEXT }, driver.Texts);
                Assert.True(editor.Visible);
                // Cancel closes and disposes the editor without writing, so the file keeps the
                // default service name.
                Core.Click(editor, "BtnCancel");
                Assert.True(editor.IsDisposed);
                Assert.Equal("IntelHealthcareService", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/ServiceName"));

                editor = Core.Start(fixture);
                Core.Select(editor, "General");
                Core.Edit(editor, "/General/ServiceName", "Saved");
                // OK writes the pending edit and closes without asking, so the count of message
                // texts stays at one.
                Core.Click(editor, "BtnOK");
                Assert.True(editor.IsDisposed);
                Assert.Equal("Saved", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/ServiceName"));
                Assert.Single(driver.Texts);
            }
        }

        [Fact]
        public void RestoreDefaultsAndLastKnownGood()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = Core.Start(fixture))
            using (Core.Driver driver = new Core.Driver())
            {
                ToolStripMenuItem lastKnownGood = Core.Field<ToolStripMenuItem>(editor, "restoreLastknownGoodSettingsToolStripMenuItem");
                ToolStripMenuItem tools = Core.Field<ToolStripMenuItem>(editor, "optionsToolStripMenuItem");
                // The item is read with the Tools drop-down open; before any save there is no last
                // known good file, so it is off.
                tools.ShowDropDown();
                Assert.False(lastKnownGood.Enabled);
                tools.HideDropDown();

                Core.Select(editor, "General");
                Core.Edit(editor, "/General/LogLevel", "4");
                // Two saves are needed: the second keeps the file holding LogLevel 4 as the last
                // known good, so the restore below yields 4, not 5.
                Core.Click(editor, "BtnApply");
                Core.Edit(editor, "/General/LogLevel", "5");
                Core.Click(editor, "BtnApply");
                tools.ShowDropDown();
                Assert.True(lastKnownGood.Enabled);
                tools.HideDropDown();

                // The last known good file holds the settings before the last save.
                Core.Select(editor, "General");
                // The restore fills the editor from the last known good file, and selecting
                // General again shows the restored rows.
                Core.Click(editor, "restoreLastknownGoodSettingsToolStripMenuItem");
                Core.Select(editor, "General");
                Assert.Equal("4", Core.Row(editor, "/General/LogLevel").Cells[1].Value);
                Core.Click(editor, "BtnApply");
                Assert.Equal("4", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/LogLevel"));

                Core.Edit(editor, "/General/ServiceName", "Other");
                Core.Click(editor, "BtnApply");
                Core.Select(editor, "General");
                // Restore defaults puts LogLevel and the saved ServiceName back to their defaults,
                // Apply writes them, and the whole path shows no message box.
                Core.Click(editor, "restoreDefaultsToolStripMenuItem1");
                Assert.Equal("2", Core.Row(editor, "/General/LogLevel").Cells[1].Value);
                Core.Click(editor, "BtnApply");
                Assert.Equal("2", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/LogLevel"));
                Assert.Equal("IntelHealthcareService", Core.Cfg(fixture, "/Intel/HealthcareSDK/General/ServiceName"));
                Assert.Equal("Loopback", Core.Cfg(fixture, "/Intel/HealthcareSDK/Loopback/Port[0]/Name"));
                Assert.Empty(driver.Texts);
            }
        }

        [Fact]
        public void HelpContentsWithoutAHelpFileWarns()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = Core.Start(fixture))
            using (Core.Driver driver = new Core.Driver())
            {
                Core.Click(editor, "helpContentsToolStripMenuItem");
                // The help file is looked for in a culture folder under the fixture folder; there
                // is none here, so the warning names that path.
                string file = Path.Combine(Path.Combine(fixture.Folder, "en"), "CFGEditor_en.chm");
                Assert.Equal(new[] { string.Format(Resources.IDS_FILENOTFOUND, file) }, driver.Texts);
            }
        }

        [Fact]
        public void AboutShowsTheProductLineAndTheComponentVersions()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = Core.Start(fixture))
            using (Core.Driver driver = new Core.Driver())
            {
                // The product line reads its name, version and build from this key; writing under
                // LocalMachine needs the right to change that hive.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Intel\HealthcareSDK"))
                {
                    key.SetValue("product", "Healthcare SDK");
                    key.SetValue("version", "131333");
                    key.SetValue("build", "42");
                }
                // The editor's own assembly is copied under the component's file name, so the
                // About box finds it and lists its version.
                File.Copy(typeof(ConfigEditor).Assembly.Location, Path.Combine(fixture.Folder, "Intel.Healthcare.dll"));
                string product = null, components = null;
                // The About form is read in OnDialog, before the driver closes it.
                driver.OnDialog = delegate (Form about)
                {
                    product = Core.Field<TextBox>(about, "textBox1").Text;
                    components = Core.Field<TextBox>(about, "textBoxDescription").Text;
                };
                Core.Click(editor, "aboutToolStripMenuItem");
                Assert.Equal(string.Format(Resources.IDS_ABOUTBOX_PRODUCTLABEL, "Healthcare SDK", 2, 1, 5, 42), product);
                Assert.Contains("Intel.Healthcare.dll", components);
                Assert.Contains("1.0.0", components.Replace(", ", "."));
                // A component whose file is not in the folder is left out of the list.
                Assert.DoesNotContain("ButtonHandler.dll", components);
            }
        }
    }
}
