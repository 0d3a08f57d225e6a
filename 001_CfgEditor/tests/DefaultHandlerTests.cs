/*
 * Drives the configuration editor the way a user would, by reflection: it selects tree nodes, runs
 * context-menu and button handlers, edits grid cells and answers modal dialogs. It then checks
 * both the editor's in-memory tables and the file that Apply writes. Each test opens an
 * EditorFixture, starts an editor with cleared static data, acts and applies, then reads the file
 * back through CfgMgr.ReadConfig. Many tests then close and restart to show that the saved state
 * reloads. Static fields of ConfigEditor and DefaultHandlerConfig outlive an editor instance, so
 * Start and Close must both clear them, and every test ends with Close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Default handlers, local applications and indexed (loopback) entries, through the editor as
    /// Main builds it; then DefaultHandlerConfig's key rules
    /// </summary>
    public class DefaultHandlerTests
    {
        /// <summary>
        /// Root key of the default-handler settings. Plain pages use it directly, an application's
        /// own handler set uses it with an index such as DH + "[1]", and application names sit
        /// under DH + "/Application[n]".
        /// </summary>
        private const string DH = "/Intel/HealthcareSDK/ToolTray/DefaultHandler";
        /// <summary>
        /// Root key of the indexed loopback entries. Each entry's keys are LOOPBACK + "[n]/..."
        /// with n counting from 0, and the fixture's data starts with Port[0] only.
        /// </summary>
        private const string LOOPBACK = "/Intel/HealthcareSDK/Loopback/Port";

        #region helpers

        /// <summary>
        /// Runs a non-public instance method by name, so that event handlers and helpers can be
        /// driven without real input. A misspelt name makes GetMethod return null and fails with a
        /// NullReferenceException rather than a clear message.
        /// </summary>
        private static object Call(ConfigEditor editor, string name, params object[] args)
        {
            try
            {
                // Invoke wraps anything the method throws in a TargetInvocationException, which is
                // caught below.
                return typeof(ConfigEditor).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets assertions and xUnit see the real exception
                // type, although `throw e.InnerException` restarts its stack trace here.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Finds a node by its Name key at any depth of treeView1 and returns the first match in
        /// tree order, or null when there is none, so tests can assert that a node is gone. The
        /// tests pass the same strings the nodes show, such as "Port[2]" or an application's file
        /// name.
        /// </summary>
        private static TreeNode Node(ConfigEditor editor, string name)
        {
            // The cast and the [0] both assume the form has a tree named treeView1.
            TreeView tree = (TreeView)editor.Controls.Find("treeView1", true)[0];
            TreeNode[] nodes = tree.Nodes.Find(name, true);
            return nodes.Length == 0 ? null : nodes[0];
        }

        private static TreeNode Select(ConfigEditor editor, string name)
        {
            // There is no null check: a missing node fails on the next line with a
            // NullReferenceException.
            TreeNode node = Node(editor, name);
            // Setting SelectedNode raises the tree's selection events, which is what makes the
            // editor swap in that node's page of grids.
            node.TreeView.SelectedNode = node;
            return node;
        }

        /// <summary>
        /// The menu item a right click on the node offers (Add on a parent, Remove on an entry):
        /// the node becomes the clicked one with its menu, as treeView1_MouseUp leaves it
        /// before the menu is shown, then the item's handler runs
        /// </summary>
        private static void MenuItem(ConfigEditor editor, TreeNode node, string handler)
        {
            // The handler is given a null sender and empty args, so only this static and the
            // node's menu tell it what was clicked. It must be set before every call, because a
            // value left from an earlier call would point at another node.
            ConfigEditor.ClickedTreeNode = node;
            node.ContextMenu = new ContextMenu();
            // The handler name must be one of the editor's non-public methods, for example
            // ConfigEditorAdd_Click or ConfigEditorRemove_Click.
            Call(editor, handler, null, EventArgs.Empty);
        }

        /// <summary>
        /// Searches the whole control tree for a grid by name. It returns null when the grid is
        /// absent, which HandlerShown relies on to check that dataGridView1 has been replaced. The
        /// cast throws if a control of that name is not a DataGridView.
        /// </summary>
        private static DataGridView Grid(ConfigEditor editor, string name)
        {
            Control[] grids = editor.Controls.Find(name, true);
            return grids.Length == 0 ? null : (DataGridView)grids[0];
        }

        /// <summary>
        /// Column 0 keeps each row's full key in its Tag, so a suffix such as "Port[2]/Delay" picks
        /// one row without spelling out the root. The first row whose key ends with keyEnd wins, so
        /// a short suffix can match an earlier, longer key.
        /// </summary>
        private static DataGridViewRow Row(DataGridView grid, string keyEnd)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                // A row whose key cell has a null Tag would throw here, so every row the editor
                // builds must carry its key.
                if (row.Cells[0].Tag.ToString().EndsWith(keyEnd))
                    return row;
            }
            // No matching row gives null, which tests use to assert that a parameter row has left
            // the grid.
            return null;
        }

        /// <summary>
        /// Sets a value cell as the user does: it becomes the current cell, then gets the value
        /// </summary>
        private static void Edit(DataGridView grid, string keyEnd, string value)
        {
            // A wrong key ending gives a null row and fails on the next line.
            DataGridViewRow row = Row(grid, keyEnd);
            // The value cell is made current before the value changes, as a user's click would.
            // Handlers that react to the change therefore see this row as the current one.
            grid.CurrentCell = row.Cells[1];
            row.Cells[1].Value = value;
        }

        /// <summary>
        /// Picks an entry of a value cell's list as the user does: the click on the cell opens
        /// its list, the entry is chosen, then another cell is clicked
        /// </summary>
        private static void Choose(DataGridView grid, string keyEnd, string value)
        {
            // Any dialog that opens while choosing is answered with OK and recorded. The check at
            // the end demands that none opened.
            using (DialogDriver dialogs = new DialogDriver("OK"))
            {
                DataGridViewRow row = Row(grid, keyEnd);
                grid.CurrentCell = row.Cells[1];
                // BeginEdit must succeed for EditingControl to be the cell's ComboBox. It returns
                // false on a read-only cell, and the assertion stops the test there.
                Assert.True(grid.BeginEdit(true));
                ((ComboBox)grid.EditingControl).SelectedValue = value;
                // Moving to the first row's key cell ends the edit and commits the chosen value to
                // the cell, as clicking elsewhere would.
                grid.CurrentCell = grid.Rows[0].Cells[0];
                // Choosing from the list must not raise any warning or error dialog.
                Assert.Empty(dialogs.Texts);
            }
        }

        private static void Apply(ConfigEditor editor)
        {
            // The Apply handler writes the edited data to the config file that Cfg reads back.
            Call(editor, "BtnApply_Click", null, EventArgs.Empty);
        }

        /// <summary>
        /// Reads CfgMgr.ConfigFile afresh into a new table, so assertions see what Apply put on
        /// disk rather than the editor's in-memory data. A missing key reads as null from the
        /// Hashtable, so absence is checked with ContainsKey.
        /// </summary>
        private static Hashtable Cfg()
        {
            Hashtable data = new Hashtable();
            CfgMgr.ReadConfig(ref data, CfgMgr.ConfigFile);
            return data;
        }

        /// <summary>
        /// Starts the editor as a new process would: the editor's static data empty
        /// </summary>
        private static ConfigEditor Start(EditorFixture fixture)
        {
            // Clearing before construction stops data from an earlier test or editor from reaching
            // the new one.
            ClearStaticData();
            ConfigEditor editor = fixture.CreateEditor();
            // The first Show creates the handles and raises Load, so the tree and grids exist
            // before the tests search them.
            editor.Show();
            return editor;
        }

        /// <summary>
        /// Cancel, as the process ends: no static data left for the next editor
        /// </summary>
        private static void Close(ConfigEditor editor)
        {
            // Cancel drops any unapplied edits before the form is disposed. The next Start then
            // behaves as a fresh launch that sees only what Apply wrote.
            Call(editor, "BtnCancel_Click", null, EventArgs.Empty);
            editor.Dispose();
            ClearStaticData();
        }

        /// <summary>
        /// Resets the static state shared by every editor instance, which Dispose does not touch.
        /// Both Start and Close call it, so each editor begins from the file alone.
        /// </summary>
        private static void ClearStaticData()
        {
            Core.Fresh();
            // Each editor starts with blnIsApplicationLaunched set to true.
            ConfigEditor.blnIsApplicationLaunched = true;
            // DefaultHandlerConfig keeps its own static table, which has to be emptied separately.
            DefaultHandlerConfig.tempCfgData.Clear();
        }

        /// <summary>
        /// Answers each modal dialog that opens while it lives with the button whose text holds
        /// answer, keeping the dialogs' texts
        /// </summary>
        private sealed class DialogDriver : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks through the message loop, and a modal dialog runs a loop
            /// of its own. Ticks therefore keep firing while MessageBox.Show or ShowDialog blocks
            /// the test's call, and the dialog can be answered from inside it.
            /// </summary>
            private readonly Timer mTimer = new Timer();
            /// <summary>
            /// One entry per handled dialog. Each entry holds the dialog's title followed by each
            /// of its private string fields, joined with "|", so message texts can be checked with
            /// Contains.
            /// </summary>
            public readonly ArrayList Texts = new ArrayList();

            public DialogDriver(string answer)
            {
                // Polls every 50 ms, so each dialog stays open for at most about one interval.
                mTimer.Interval = 50;
                mTimer.Tick += delegate
                {
                    // Each tick handles only the first modal form it finds and then returns. A
                    // dialog that opens another is answered on later ticks.
                    foreach (Form form in Application.OpenForms)
                    {
                        if (!form.Modal)
                            continue;
                        // Mono's message box form keeps its message in a field of its own
                        string text = form.Text;
                        // DeclaredOnly keeps this to the dialog class's own fields and skips the
                        // many string fields inherited from Form.
                        foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (field.FieldType == typeof(string))
                                text += "|" + field.GetValue(form);
                        Texts.Add(text);
                        foreach (Control control in form.Controls)
                        {
                            // Button texts are compared without their "&" access-key markers, so
                            // "&Yes" matches "Yes". The match is exact and case-sensitive.
                            if (control is Button && control.Text.Replace("&", "") == answer)
                            {
                                ((Button)control).PerformClick();
                                return;
                            }
                        }
                        // A dialog with no matching button is closed instead, which cancels it.
                        // The file dialog in the rename test ends this way.
                        form.Close();
                        return;
                    }
                };
                mTimer.Start();
            }

            public void Dispose()
            {
                // Disposing stops the timer. A dialog opened after this point gets no answer and
                // would block the test.
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Adds an application as the Add menu does once its file is chosen
        /// </summary>
        private static TreeNode AddApplication(ConfigEditor editor, string fileName)
        {
            // The Applications node becomes the clicked node, so the new application is added
            // beneath it. fileName takes the place of the file the open dialog would return.
            ConfigEditor.ClickedTreeNode = Node(editor, "Applications");
            Call(editor, "AddingNewApplication", fileName);
            // Returns null if the add was refused.
            return Node(editor, fileName);
        }

        #endregion

        [Fact]
        public void LoopbackEntriesAreAddedRemovedWithShiftAndApplied()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                // Two adds after the existing Port[0] give Port[1] and Port[2]. Each new tag's
                // DataIndex equals the index in brackets, and the new entry's Name is filled in at
                // once.
                MenuItem(editor, Node(editor, "Loopback"), "ConfigEditorAdd_Click");
                MenuItem(editor, Node(editor, "Loopback"), "ConfigEditorAdd_Click");
                Assert.Equal(2, ((TreeNodeTag)Node(editor, "Port[2]").Tag).DataIndex);
                Assert.Equal("Loopback", ConfigEditor.mUserCfgData[LOOPBACK + "[2]/Name"]);
                Select(editor, "Port[2]");
                // Delay is set on the newest entry only, so Apply must write it at index 2.
                Edit(editor.dataGridView1, "Port[2]/Delay", "300");
                Apply(editor);
                Assert.Equal("300", Cfg()[LOOPBACK + "[2]/Delay"]);

                // Removing Port[1] moves Port[2] down to [1]; Apply drops the last index.
                Select(editor, "Port[1]");
                // Removing Port[1] leaves Port[0] first and renames the old Port[2] node to
                // Port[1], with its DataIndex following.
                MenuItem(editor, Node(editor, "Port[1]"), "ConfigEditorRemove_Click");
                TreeNodeCollection ports = Node(editor, "Loopback").Nodes;
                Assert.Equal(2, ports.Count);
                Assert.Equal("Port[1]", ports[1].Text);
                Assert.Equal(1, ((TreeNodeTag)ports[1].Tag).DataIndex);
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("300", cfg[LOOPBACK + "[1]/Delay"]);
                // Apply deletes every key of the vacated index [2], not just the keys whose values
                // moved.
                Assert.False(cfg.ContainsKey(LOOPBACK + "[2]/Delay"));
                Assert.False(cfg.ContainsKey(LOOPBACK + "[2]/Name"));
                Close(editor);

                // A restart that reloads two ports shows the removal reached the file.
                editor = Start(fixture);
                Assert.Equal(2, Node(editor, "Loopback").Nodes.Count);
                Close(editor);
            }
        }

        [Fact]
        public void ApplicationIsAddedOnceWithItsOwnHandler()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                TreeNode app = AddApplication(editor, "notepad.exe");
                // Adding also selects the new node and gives it two child nodes.
                Assert.Same(app, app.TreeView.SelectedNode);
                Assert.Equal(2, app.Nodes.Count);
                using (DialogDriver dialogs = new DialogDriver("OK"))
                {
                    // The uniqueness check ignores case. The upper-case form of an existing name
                    // is refused, and the IDS_APP_UNIQUE message shows the name as it was typed.
                    Assert.False(editor.IsApplicationUnique("NOTEPAD.EXE"));
                    Assert.Contains(string.Format(Resources.IDS_APP_UNIQUE, "NOTEPAD.EXE"), (string)dialogs.Texts[0]);
                }
                Apply(editor);
                Hashtable cfg = Cfg();
                // The first application is Application[0], while its handler set lives at DH[1];
                // Prefix links the name to that set. The two numberings are separate, and the
                // removal test shows an application at index 0 keeping DH[2].
                Assert.Equal("notepad.exe", cfg[DH + "/Application[0]"]);
                Assert.Equal(DH + "[1]", cfg[DH + "/Application[0]/Prefix"]);
                Assert.Equal("BarcodeDefaultHandler.dll", cfg[DH + "[1]/HandlerList/ButtonType[1]"]);
                Assert.Equal("BarcodeDefaultHandler", cfg[DH + "[1]/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode"]);
                // A handler DLL's per-application parameters are keyed as DLL name, then
                // application name, "*" and parameter name. Here the default 1 is copied in.
                Assert.Equal("1", cfg[DH + "/BarcodeDefaultHandler.dll/notepad.exe*BC-AppendEnter"]);
                Close(editor);

                editor = Start(fixture);
                app = Node(editor, "notepad.exe");
                // On reload the node is typed as an application, and its handler child is named
                // after the chosen template.
                Assert.Equal(NodeType.APPLICATION, ((TreeNodeTag)app.Tag).Type);
                Assert.NotEmpty(app.Nodes.Find("BarcodeDefaultHandler", false));
                Close(editor);
            }
        }

        [Fact]
        public void AnApplicationOnThePlainDefaultHandlerStartsBesideItsPageKeys()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // A first start and cancel already leaves the barcode page's plain key in the
                // file.
                Close(Start(fixture));
                Assert.True(Cfg().ContainsKey(DH + "/BarcodeDefaultHandler.dll/BC-ScanTypes"));
                // Appends an application whose Prefix is the plain DH root rather than an indexed
                // DH[n], with only its per-application DLL keys. The editor must still build its
                // handler nodes from these keys alone.
                System.IO.File.AppendAllText(CfgMgr.ConfigFile, DH + "/Application[0]=MyApp.exe\n" + DH + "/Application[0]/Prefix=" + DH + "\n"
                    + DH + "/BarcodeDefaultHandler.dll/MyApp.exe*BC-AppendEnter=0\n" + DH + "/BarcodeDefaultHandler.dll/MyApp.exe*BC-ScanTypes=0\n"
                    + DH + "/IntelDefaultExe.dll/MyApp.exe*MedAppA-LaunchApp=my.exe\n" + DH + "/IntelDefaultExe.dll/MyApp.exe*MedAppA-LaunchAppCmdLine=\n");
                ConfigEditor editor = Start(fixture);
                TreeNode app = Node(editor, "MyApp.exe");
                Assert.NotEmpty(app.Nodes.Find("MedAppADefaultActionExe", false));
                app.TreeView.SelectedNode = app.Nodes.Find("BarcodeDefaultHandler", false)[0];
                // The per-application value 0 from the file is shown as it is, not replaced by the
                // template default.
                Assert.Equal("0", Row(Grid(editor, "dgvDefaultHandlerParameters"), "MyApp.exe*BC-AppendEnter").Cells[1].Value);
                Close(editor);
            }
        }

        [Fact]
        public void ApplicationIsRemovedAfterConfirmationAndTheOthersMoveDown()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                AddApplication(editor, "viewer.exe");
                AddApplication(editor, "charts.exe");
                Apply(editor);
                Select(editor, "viewer.exe");
                using (DialogDriver dialogs = new DialogDriver("No"))
                {
                    MenuItem(editor, Node(editor, "viewer.exe"), "ConfigEditorRemove_Click");
                    Assert.Contains(string.Format(Resources.IDS_APPREMOVE, "viewer.exe", "viewer.exe"), (string)dialogs.Texts[0]);
                }
                Assert.NotNull(Node(editor, "viewer.exe"));
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                    MenuItem(editor, Node(editor, "viewer.exe"), "ConfigEditorRemove_Click");
                // Answering Yes removes the node straight away, before Apply.
                Assert.Null(Node(editor, "viewer.exe"));
                Apply(editor);
                Hashtable cfg = Cfg();
                // The remaining application moves down to Application[0] but keeps its own Prefix
                // DH[2].
                Assert.Equal("charts.exe", cfg[DH + "/Application[0]"]);
                Assert.Equal(DH + "[2]", cfg[DH + "/Application[0]/Prefix"]);
                Assert.False(cfg.ContainsKey(DH + "/Application[1]"));
                // The removed application's handler set DH[1] and its per-application DLL keys are
                // deleted along with its name.
                Assert.False(cfg.ContainsKey(DH + "[1]/HandlerList/ButtonType[1]"));
                Assert.False(cfg.ContainsKey(DH + "/BarcodeDefaultHandler.dll/viewer.exe*BC-AppendEnter"));
                Close(editor);

                editor = Start(fixture);
                Assert.Equal(1, Node(editor, "Applications").Nodes.Count);
                // After a restart the moved application's DataIndex is 0, matching its new key.
                Assert.Equal(0, ((TreeNodeTag)Node(editor, "charts.exe").Tag).DataIndex);
                Close(editor);
            }
        }

        [Fact]
        public void AnApplicationNamedAsAnotherSettingsValueIsRenamedAndRemoved()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // notepad.exe is also each application's default program for button A.
                ConfigEditor editor = Start(fixture);
                AddApplication(editor, "viewer.exe");
                AddApplication(editor, "notepad.exe");
                Apply(editor);
                Select(editor, "viewer.exe");
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                    Edit(editor.dataGridView1, "Application[0]", "scans.exe");
                Apply(editor);
                Assert.Equal("notepad.exe", Cfg()[DH + "/Application[0]"]);
                Assert.Equal("scans.exe", Cfg()[DH + "/Application[1]"]);
                Select(editor, "scans.exe");
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                    MenuItem(editor, Node(editor, "scans.exe"), "ConfigEditorRemove_Click");
                // Removing the renamed application leaves the other one as the only entry.
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("notepad.exe", cfg[DH + "/Application[0]"]);
                // The survivor keeps Prefix DH[2] after moving to index 0, and its node's
                // DataIndex follows it.
                Assert.Equal(DH + "[2]", cfg[DH + "/Application[0]/Prefix"]);
                Assert.False(cfg.ContainsKey(DH + "/Application[1]"));
                Assert.Equal(0, ((TreeNodeTag)Node(editor, "notepad.exe").Tag).DataIndex);
                Close(editor);
            }
        }

        [Fact]
        public void ApplicationIsRenamedInItsNameCellOnlyToAnUnusedName()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                AddApplication(editor, "viewer.exe");
                AddApplication(editor, "charts.exe");
                Apply(editor);
                Select(editor, "charts.exe");
                using (DialogDriver dialogs = new DialogDriver("OK"))
                {
                    // The new name differs from an existing one only in case, so the rename is
                    // refused with IDS_APP_UNIQUE.
                    Edit(editor.dataGridView1, "Application[1]", "Viewer.exe");
                    Assert.Contains(string.Format(Resources.IDS_APP_UNIQUE, "Viewer.exe"), (string)dialogs.Texts[0]);
                }
                // The refused edit puts the old name back in the cell.
                Assert.Equal("charts.exe", Row(editor.dataGridView1, "Application[1]").Cells[1].Value);
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                {
                    // An unused name asks for confirmation with IDS_APPEDIT, which shows the old
                    // name. Yes replaces the old node.
                    Edit(editor.dataGridView1, "Application[1]", "scans.exe");
                    Assert.Contains(string.Format(Resources.IDS_APPEDIT, "charts.exe", "charts.exe"), (string)dialogs.Texts[0]);
                }
                Assert.Null(Node(editor, "charts.exe"));
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("viewer.exe", cfg[DH + "/Application[0]"]);
                Assert.Equal("scans.exe", cfg[DH + "/Application[1]"]);
                // The per-application DLL keys are moved to the new name, and the old name's keys
                // are gone from the file.
                Assert.Equal("1", cfg[DH + "/BarcodeDefaultHandler.dll/scans.exe*BC-AppendEnter"]);
                Assert.False(cfg.ContainsKey(DH + "/BarcodeDefaultHandler.dll/charts.exe*BC-AppendEnter"));
                Close(editor);

                editor = Start(fixture);
                Assert.NotNull(Node(editor, "scans.exe"));
                Close(editor);
            }
        }

        [Fact]
        public void CancellingTheApplicationFileDialogKeepsTheName()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // Definitions whose application name is a file item, chosen with the "..." button
                string xml = System.IO.Path.Combine(fixture.Folder, "Xml/IMCASystem-en.xml");
                // Makes the Application item a FILE item with nameonly, so the grid edits it with
                // the text-and-button control. The Replace needs the exact whitespace between the
                // tags and leaves the file unchanged if it differs, so the visibility assertion
                // guards against that.
                System.IO.File.WriteAllText(xml, System.IO.File.ReadAllText(xml).Replace("type=\"STRING\">\n          <name>Application</name>",
                    "type=\"FILE\"><file nameonly=\"True\" />\n          <name>Application</name>"));
                ConfigEditor editor = Start(fixture);
                AddApplication(editor, "viewer.exe");
                DataGridViewRow row = Row(editor.dataGridView1, "Application[0]");
                editor.dataGridView1.CurrentCell = row.Cells[1];
                // Starting the edit must bring up the text-and-button control over the cell.
                editor.dataGridView1.BeginEdit(false);
                TextAndButtonControl t = Core.Field<TextAndButtonControl>(editor, "txbtnControl");
                Assert.True(t.Visible);
                // Yes to the rename warning; the file dialog has no Yes and is closed.
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                    ((Button)t.Controls[1]).PerformClick();
                editor.dataGridView1.EndEdit();
                // The cancelled file dialog leaves both the cell value and the node as they were.
                Assert.Equal("viewer.exe", row.Cells[1].Value);
                Assert.NotNull(Node(editor, "viewer.exe"));
                Close(editor);
            }
        }

        /// <summary>
        /// The handler control in place of the grid: the button's handler rows above and the
        /// parameters of its template below; returns the template row's value
        /// </summary>
        private static string HandlerShown(ConfigEditor editor, string handlerKey, string parameterKeyEnd)
        {
            // While a handler node is selected, dataGridView1 must be absent from the form.
            Assert.Null(Grid(editor, "dataGridView1"));
            DataGridView handlers = Grid(editor, "dgvDefaultHanlderConfig");
            // The first handler row's key is the button's full key, either DH or DH[n] followed by
            // /HandlerList/ButtonType[k]. This tells a plain page from an application's page.
            Assert.Equal(handlerKey, handlers.Rows[0].Cells[0].Tag);
            // The parameter grid must hold the template's key, with the DLL and, on an application
            // page, the "app*" part.
            Assert.NotNull(Row(Grid(editor, "dgvDefaultHandlerParameters"), parameterKeyEnd));
            // Reads the template row's value as a string, so callers can compare template names.
            return (string)Row(handlers, "DefaultHandlerTemplate/Barcode").Cells[1].Value;
        }

        [Fact]
        public void HandlerPagesKeepTheirDefaultsFromTheFirstStart()
        {
            const string SCANTYPES = DH + "/BarcodeDefaultHandler.dll/BC-ScanTypes";
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                // The first start writes 0 for the plain page's scan-types key.
                Assert.Equal("0", Cfg()[SCANTYPES]);
                Select(editor, "Application button A handler");
                // The button A page shows a program name in its ButtonType[4] cell from the first
                // start.
                Assert.Equal("notepad.exe", Row(Grid(editor, "dgvDefaultHanlderConfig"), "ButtonType[4]").Cells[1].Value);
                Select(editor, "Barcode handler");
                // Only selecting pages must not enable Apply, because showing defaults is not
                // counted as a change.
                Assert.False(Core.Field<Button>(editor, "BtnApply").Enabled);
                TreeNode app = AddApplication(editor, "viewer.exe");
                app.TreeView.SelectedNode = app.Nodes.Find("BarcodeDefaultHandler", false)[0];
                // The new application's page shows the display text All where the file stores the
                // value 0.
                Assert.Equal("All", Row(Grid(editor, "dgvDefaultHandlerParameters"), "BC-ScanTypes").Cells[1].Value);
                Apply(editor);
                Hashtable cfg = Cfg();
                // Apply keeps the plain page's 0 and writes 0 for the application's own copy.
                Assert.Equal("0", cfg[SCANTYPES]);
                Assert.Equal("0", cfg[DH + "/BarcodeDefaultHandler.dll/viewer.exe*BC-ScanTypes"]);
                Close(editor);
            }
        }

        [Fact]
        public void HandlerControlShowsHandlerAndTemplateParametersAndAppliesAnotherTemplate()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                Select(editor, "Barcode handler");
                Assert.Equal("BarcodeDefaultHandler", HandlerShown(editor, DH + "/HandlerList/ButtonType[1]", "/BarcodeDefaultHandler.dll/BC-AppendEnter"));
                // Choosing another template swaps the parameter rows: BC-AppendEnter leaves and
                // BC-KeyDelay appears, still under the same DLL's keys.
                Choose(Grid(editor, "dgvDefaultHanlderConfig"), "DefaultHandlerTemplate/Barcode", "BarcodeKeyboardHandler");
                Assert.Null(Row(Grid(editor, "dgvDefaultHandlerParameters"), "BC-AppendEnter"));
                Assert.NotNull(Row(Grid(editor, "dgvDefaultHandlerParameters"), "/BarcodeDefaultHandler.dll/BC-KeyDelay"));

                TreeNode app = AddApplication(editor, "viewer.exe");
                app.TreeView.SelectedNode = app.Nodes.Find("BarcodeDefaultHandler", false)[0];
                // The application's page uses DH[1] for the button and "viewer.exe*" in front of
                // each parameter name.
                Assert.Equal("BarcodeDefaultHandler", HandlerShown(editor, DH + "[1]/HandlerList/ButtonType[1]", "/BarcodeDefaultHandler.dll/viewer.exe*BC-AppendEnter"));
                Choose(Grid(editor, "dgvDefaultHanlderConfig"), "DefaultHandlerTemplate/Barcode", "BarcodeKeyboardHandler");
                Assert.NotNull(Row(Grid(editor, "dgvDefaultHandlerParameters"), "/BarcodeDefaultHandler.dll/viewer.exe*BC-KeyDelay"));
                Apply(editor);
                Hashtable cfg = Cfg();
                // Each level's template choice is written, along with the new parameter's default
                // 0.
                Assert.Equal("BarcodeKeyboardHandler", cfg[DH + "/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode"]);
                Assert.Equal("0", cfg[DH + "/BarcodeDefaultHandler.dll/BC-KeyDelay"]);
                Assert.Equal("BarcodeKeyboardHandler", cfg[DH + "[1]/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode"]);
                Assert.Equal("0", cfg[DH + "/BarcodeDefaultHandler.dll/viewer.exe*BC-KeyDelay"]);
                Close(editor);

                editor = Start(fixture);
                Select(editor, "Barcode handler");
                Assert.Equal("BarcodeKeyboardHandler", HandlerShown(editor, DH + "/HandlerList/ButtonType[1]", "/BarcodeDefaultHandler.dll/BC-KeyDelay"));
                app = Node(editor, "viewer.exe");
                // After a restart the application's handler child is named after its saved
                // template, so it is looked up by that new name.
                app.TreeView.SelectedNode = app.Nodes.Find("BarcodeKeyboardHandler", false)[0];
                Assert.Equal("BarcodeKeyboardHandler", HandlerShown(editor, DH + "[1]/HandlerList/ButtonType[1]", "/BarcodeDefaultHandler.dll/viewer.exe*BC-KeyDelay"));
                Close(editor);
            }
        }

        [Fact]
        public void AHandlerPageMarksARefusedValueInItsRowHeader()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                Select(editor, "Barcode handler");
                Choose(Grid(editor, "dgvDefaultHanlderConfig"), "DefaultHandlerTemplate/Barcode", "BarcodeKeyboardHandler");
                DataGridView parameters = Grid(editor, "dgvDefaultHandlerParameters");
                // The value 5000 is outside BC-KeyDelay's allowed range. The row carries
                // IDS_ERROR_RANGE and row headers are turned on so the mark can be seen.
                Edit(parameters, "BC-KeyDelay", "5000");
                Assert.Equal(Resources.IDS_ERROR_RANGE, Row(parameters, "BC-KeyDelay").ErrorText);
                Assert.True(parameters.RowHeadersVisible);
                Close(editor);
            }
        }

        [Fact]
        public void RestoreLastKnownGoodAndDefaultsBringTheHandlerDataBack()
        {
            const string TEMPLATE = DH + "/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode";
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                Select(editor, "Barcode handler");
                // Typing the template name straight into the cell is applied just like choosing it
                // from the list.
                Edit(Grid(editor, "dgvDefaultHanlderConfig"), "DefaultHandlerTemplate/Barcode", "BarcodeKeyboardHandler");
                Apply(editor);
                Assert.Equal("BarcodeKeyboardHandler", Cfg()[TEMPLATE]);

                // After the Apply, restoring last known good still brings back the template from
                // before this session's change.
                Call(editor, "restoreLastknownGoodSettingsToolStripMenuItem_Click", null, EventArgs.Empty);
                Select(editor, "Barcode handler");
                Assert.Equal("BarcodeDefaultHandler", HandlerShown(editor, DH + "/HandlerList/ButtonType[1]", "/BarcodeDefaultHandler.dll/BC-AppendEnter"));
                Apply(editor);
                Assert.Equal("BarcodeDefaultHandler", Cfg()[TEMPLATE]);

                Edit(Grid(editor, "dgvDefaultHanlderConfig"), "DefaultHandlerTemplate/Barcode", "BarcodeKeyboardHandler");
                Apply(editor);
                // Restore defaults also returns the template to BarcodeDefaultHandler, and the
                // following Apply writes it.
                Call(editor, "RestoreDefaults_click", null, EventArgs.Empty);
                Select(editor, "Barcode handler");
                Assert.Equal("BarcodeDefaultHandler", HandlerShown(editor, DH + "/HandlerList/ButtonType[1]", "/BarcodeDefaultHandler.dll/BC-AppendEnter"));
                Apply(editor);
                Assert.Equal("BarcodeDefaultHandler", Cfg()[TEMPLATE]);
                Close(editor);
            }
        }

        [Fact]
        public void AnotherBarcodeHandlerDllTakesTheDefaultHandlersKeysOnly()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                AddApplication(editor, "viewer.exe");
                Select(editor, "Barcode handler");
                // Putting another DLL name in ButtonType[1] moves the plain page's parameter keys
                // under that DLL and drops the old ones. An existing application's keys stay under
                // the old DLL.
                Edit(Grid(editor, "dgvDefaultHanlderConfig"), "ButtonType[1]", "Other.dll");
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("1", cfg[DH + "/Other.dll/BC-AppendEnter"]);
                Assert.False(cfg.ContainsKey(DH + "/BarcodeDefaultHandler.dll/BC-AppendEnter"));
                Assert.Equal("1", cfg[DH + "/BarcodeDefaultHandler.dll/viewer.exe*BC-AppendEnter"]);
                Close(editor);
            }
        }

        [Fact]
        public void AnApplicationMovedDownKeepsItsHandlerDllAndTheMainGridItsHandlers()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                // Reads the grid's private RowEnter handler list by reflection, to count how many
                // handlers are subscribed before any page is shown.
                object rowEnter = typeof(DataGridView).GetField("RowEnterEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                EventHandlerList events = (EventHandlerList)typeof(Component).GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor.dataGridView1);
                int handlers = events[rowEnter].GetInvocationList().Length;
                AddApplication(editor, "a.exe");
                TreeNode app = AddApplication(editor, "b.exe");
                app.TreeView.SelectedNode = app.Nodes.Find("BarcodeDefaultHandler", false)[0];
                Edit(Grid(editor, "dgvDefaultHanlderConfig"), "ButtonType[1]", "Other.dll");
                Apply(editor);
                Select(editor, "General");
                // After handler pages have been shown and General is selected again, the count
                // must be unchanged. Otherwise the same RowEnter handler would have been added
                // more than once.
                Assert.Equal(handlers, events[rowEnter].GetInvocationList().Length);

                Select(editor, "a.exe");
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                    MenuItem(editor, Node(editor, "a.exe"), "ConfigEditorRemove_Click");
                app = Node(editor, "b.exe");
                app.TreeView.SelectedNode = app.Nodes.Find("BarcodeDefaultHandler", false)[0];
                // After a.exe is removed, b.exe moves down and its parameter keys still use the
                // DLL it was given.
                Assert.NotNull(Row(Grid(editor, "dgvDefaultHandlerParameters"), "/Other.dll/b.exe*BC-AppendEnter"));
                Close(editor);
            }
        }

        [Fact]
        public void KeyPatternsTellApplicationHandlerAndTemplateKeys()
        {
            // regApp matches name and Prefix keys under DH/Application[n], but not parameter keys,
            // whether they hang under Application[n] or under a DLL.
            Assert.True(DefaultHandlerConfig.regApp.IsMatch(DH + "/Application[12]"));
            Assert.True(DefaultHandlerConfig.regApp.IsMatch(DH + "/Application[0]/Prefix"));
            Assert.False(DefaultHandlerConfig.regApp.IsMatch(DH + "/Application[0]/viewer.exe*BC-AppendEnter"));
            Assert.False(DefaultHandlerConfig.regApp.IsMatch(DH + "/BarcodeDefaultHandler.dll/viewer.exe*BC-AppendEnter"));
            Assert.True(DefaultHandlerConfig.regAppPrefix.IsMatch(DH + "/Application[3]/Prefix"));
            Assert.False(DefaultHandlerConfig.regAppPrefix.IsMatch(DH + "/Application[3]"));

            // Plain keys hang directly under DH and per-application keys under DH[n]. regDH and
            // regAppDH tell these apart, and the Template patterns also require the
            // DefaultHandlerTemplate tail, so only the second key of each pair matches them.
            string[] absolute = { DH + "/HandlerList/ButtonType[1]", DH + "/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode" };
            string[] application = { DH + "[2]/HandlerList/ButtonType[4]", DH + "[2]/HandlerList/ButtonType[4]/DefaultHandlerTemplate/MedAppA" };
            for (int i = 0; i < 2; i++)
            {
                Assert.True(DefaultHandlerConfig.regDH.IsMatch(absolute[i]));
                Assert.False(DefaultHandlerConfig.regDH.IsMatch(application[i]));
                Assert.True(DefaultHandlerConfig.regAppDH.IsMatch(application[i]));
                Assert.False(DefaultHandlerConfig.regAppDH.IsMatch(absolute[i]));
                Assert.Equal(i == 1, DefaultHandlerConfig.regDHTemplate.IsMatch(absolute[i]));
                Assert.False(DefaultHandlerConfig.regDHTemplate.IsMatch(application[i]));
                Assert.Equal(i == 1, DefaultHandlerConfig.regAppDHTemplate.IsMatch(application[i]));
                Assert.False(DefaultHandlerConfig.regAppDHTemplate.IsMatch(absolute[i]));
            }
            // A DLL parameter key is not a handler key, even though it starts with DH.
            Assert.False(DefaultHandlerConfig.regDH.IsMatch(DH + "/BarcodeDefaultHandler.dll/BC-AppendEnter"));
        }

        [Fact]
        public void ButtonHandlersComeFromTheDefaultHandlerTemplate()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                // The DLL for a button number comes from the loaded handler data. A number with no
                // handler gives an empty string, not null.
                Assert.Equal("BarcodeDefaultHandler.dll", DefaultHandlerConfig.GetTheDHDLL("1"));
                Assert.Equal("IntelDefaultExe.dll", DefaultHandlerConfig.GetTheDHDLL("4"));
                Assert.Equal(string.Empty, DefaultHandlerConfig.GetTheDHDLL("7"));
                Assert.Equal("Barcode", DefaultHandlerConfig.GetDeviceName("1"));
                Assert.Equal("MedAppA", DefaultHandlerConfig.GetDeviceTypes("4", false));
                // The button number is found from a template name as well as a DLL from a number.
                Assert.Equal("4", DefaultHandlerConfig.GetDefaultActionExeIndex("MedAppADefaultActionExe"));
                AddApplication(editor, "viewer.exe");
                // A template written straight into mUserCfgData for DH[1] is what application 0
                // reports.
                ConfigEditor.mUserCfgData[DH + "[1]/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode"] = "BarcodeKeyboardHandler";
                Assert.Equal("BarcodeKeyboardHandler", DefaultHandlerConfig.InitializeDHConfig().GetTemplateForAnApplication(0, 1));
                // An application index with no entry gives the default template.
                Assert.Equal("BarcodeDefaultHandler", DefaultHandlerConfig.InitializeDHConfig().GetTemplateForAnApplication(5, 1));
                Close(editor);
            }
        }

        [Fact]
        public void RemovingMovesLaterEntriesDownAndNamesStayUnique()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                MenuItem(editor, Node(editor, "Loopback"), "ConfigEditorAdd_Click");
                MenuItem(editor, Node(editor, "Loopback"), "ConfigEditorAdd_Click");
                for (int i = 0; i < 3; i++)
                {
                    Node(editor, "Loopback").TreeView.SelectedNode = Node(editor, "Loopback").Nodes[i];
                    // The three ports get delays 100, 200 and 300, so each one can be followed as
                    // the entries shift.
                    Edit(editor.dataGridView1, "Port[" + i + "]/Delay", (i + 1) * 100 + "");
                }
                Node(editor, "Loopback").TreeView.SelectedNode = Node(editor, "Loopback").Nodes[0];
                // Removing Port[0] shifts the rest: 200 moves to [0] and 300 to [1]. The keys of
                // [2] are queued in arrRemovedData for Apply to delete.
                MenuItem(editor, Node(editor, "Loopback").Nodes[0], "ConfigEditorRemove_Click");
                Assert.Equal("200", ConfigEditor.mUserCfgData[LOOPBACK + "[0]/Delay"]);
                Assert.Equal("300", ConfigEditor.mUserCfgData[LOOPBACK + "[1]/Delay"]);
                Assert.True(ConfigEditor.arrRemovedData.Contains(LOOPBACK + "[2]/Delay"));
                Assert.Equal(new[] { "Port[0]", "Port[1]" }, new[] { Node(editor, "Loopback").Nodes[0].Text, Node(editor, "Loopback").Nodes[1].Text });

                foreach (string name in new[] { "a.exe", "b.exe", "c.exe" })
                    AddApplication(editor, name);
                // b.exe's Prefix is read before the removal, so it can be checked after b.exe has
                // moved.
                string prefixB = (string)ConfigEditor.mIndexedData[DH + "/Application[1]/Prefix"];
                Select(editor, "a.exe");
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                    MenuItem(editor, Node(editor, "a.exe"), "ConfigEditorRemove_Click");
                // After a.exe goes, b.exe and c.exe fill indexes 0 and 1 in either order. The
                // names are sorted before comparing, and b.exe's index is looked up.
                string[] names = { (string)ConfigEditor.mIndexedData[DH + "/Application[0]"], (string)ConfigEditor.mIndexedData[DH + "/Application[1]"] };
                Array.Sort(names);
                Assert.Equal(new[] { "b.exe", "c.exe" }, names);
                int indexB = Array.IndexOf(new[] { ConfigEditor.mIndexedData[DH + "/Application[0]"], ConfigEditor.mIndexedData[DH + "/Application[1]"] }, "b.exe");
                // b.exe's Prefix and node DataIndex both follow it to its new index.
                Assert.Equal(prefixB, ConfigEditor.mIndexedData[DH + "/Application[" + indexB + "]/Prefix"]);
                Assert.Equal(indexB, ((TreeNodeTag)Node(editor, "b.exe").Tag).DataIndex);
                // Index 2 is cleared from the indexed table, not left behind.
                Assert.Null(ConfigEditor.mIndexedData[DH + "/Application[2]"]);

                using (DialogDriver dialogs = new DialogDriver("OK"))
                {
                    // The removed name is free again, and only the refused, case-differing name
                    // raises a dialog.
                    Assert.True(editor.IsApplicationUnique("a.exe"));
                    Assert.False(editor.IsApplicationUnique("C.EXE"));
                    Assert.Single(dialogs.Texts);
                }
                Close(editor);
            }
        }

        [Fact]
        public void ProgramChosenAsAButtonsHandlerIsLaunchedThroughItsDll()
        {
            const string BUTTON = DH + "/HandlerList/ButtonType[4]";
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                Select(editor, "Application button A handler");
                Assert.Equal("MedAppADefaultActionExe", (string)Row(Grid(editor, "dgvDefaultHanlderConfig"), "DefaultHandlerTemplate/MedAppA").Cells[1].Value);
                Assert.NotNull(Row(Grid(editor, "dgvDefaultHandlerParameters"), "/IntelDefaultExe.dll/MedAppA-LaunchAppCmdLine"));
                // A program path typed into the button's cell counts as a program, not as a
                // template choice.
                Edit(Grid(editor, "dgvDefaultHanlderConfig"), "ButtonType[4]", "/opt/scan.exe");
                Assert.False(DefaultHandlerConfig.bIsTemplateSelection);
                Apply(editor);
                Hashtable cfg = Cfg();
                // Apply stores the launching DLL in the button key and writes the path as that
                // DLL's LaunchApp parameter.
                Assert.Equal("IntelDefaultExe.dll", cfg[BUTTON]);
                Assert.Equal("/opt/scan.exe", cfg[DH + "/IntelDefaultExe.dll/MedAppA-LaunchApp"]);
                // No written key may contain the DefaultHandler segment twice.
                foreach (DictionaryEntry entry in cfg)
                    Assert.DoesNotContain("DefaultHandler/DefaultHandler", (string)entry.Key);
                Close(editor);

                editor = Start(fixture);
                Select(editor, "Application button A handler");
                // After a restart the button cell shows the program path rather than the DLL name.
                Assert.Equal("/opt/scan.exe", Row(Grid(editor, "dgvDefaultHanlderConfig"), "ButtonType[4]").Cells[1].Value);
                Close(editor);
            }
        }
    }
}
