using System;
using System.Collections;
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
        private const string DH = "/Intel/HealthcareSDK/ToolTray/DefaultHandler";
        private const string LOOPBACK = "/Intel/HealthcareSDK/Loopback/Port";

        #region helpers

        private static object Call(ConfigEditor editor, string name, params object[] args)
        {
            try
            {
                return typeof(ConfigEditor).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static TreeNode Node(ConfigEditor editor, string name)
        {
            TreeView tree = (TreeView)editor.Controls.Find("treeView1", true)[0];
            TreeNode[] nodes = tree.Nodes.Find(name, true);
            return nodes.Length == 0 ? null : nodes[0];
        }

        private static TreeNode Select(ConfigEditor editor, string name)
        {
            TreeNode node = Node(editor, name);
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
            ConfigEditor.ClickedTreeNode = node;
            node.ContextMenu = new ContextMenu();
            Call(editor, handler, null, EventArgs.Empty);
        }

        private static DataGridView Grid(ConfigEditor editor, string name)
        {
            Control[] grids = editor.Controls.Find(name, true);
            return grids.Length == 0 ? null : (DataGridView)grids[0];
        }

        private static DataGridViewRow Row(DataGridView grid, string keyEnd)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.Cells[0].Tag.ToString().EndsWith(keyEnd))
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Sets a value cell as the user does: it becomes the current cell, then gets the value
        /// </summary>
        private static void Edit(DataGridView grid, string keyEnd, string value)
        {
            DataGridViewRow row = Row(grid, keyEnd);
            grid.CurrentCell = row.Cells[1];
            row.Cells[1].Value = value;
        }

        private static void Apply(ConfigEditor editor)
        {
            Call(editor, "BtnApply_Click", null, EventArgs.Empty);
        }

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
            ConfigEditor.mUserCfgData.Clear();
            ConfigEditor.mIndexedData.Clear();
            ConfigEditor.arrRemovedData.Clear();
            ConfigEditor.blnIsApplicationLaunched = true;
            CfgMgr.CfgData.Clear();
            XMLMgr.mIndexedDefaults.Clear();
            XMLMgr.getXMLMgr().mSystemXmlDoc = null;
            DefaultHandlerConfig.tempCfgData.Clear();
            ConfigEditor editor = fixture.CreateEditor();
            editor.Show();
            return editor;
        }

        private static void Close(ConfigEditor editor)
        {
            Call(editor, "BtnCancel_Click", null, EventArgs.Empty);
            editor.Dispose();
        }

        /// <summary>
        /// Answers each modal dialog that opens while it lives with the button whose text holds
        /// answer, keeping the dialogs' texts
        /// </summary>
        private sealed class DialogDriver : IDisposable
        {
            private readonly Timer mTimer = new Timer();
            public readonly ArrayList Texts = new ArrayList();

            public DialogDriver(string answer)
            {
                mTimer.Interval = 50;
                mTimer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (!form.Modal)
                            continue;
                        // Mono's message box form keeps its message in a field of its own
                        string text = form.Text;
                        foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (field.FieldType == typeof(string))
                                text += "|" + field.GetValue(form);
                        Texts.Add(text);
                        foreach (Control control in form.Controls)
                        {
                            if (control is Button && control.Text.Replace("&", "") == answer)
                            {
                                ((Button)control).PerformClick();
                                return;
                            }
                        }
                        form.Close();
                        return;
                    }
                };
                mTimer.Start();
            }

            public void Dispose()
            {
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Adds an application as the Add menu does once its file is chosen
        /// </summary>
        private static TreeNode AddApplication(ConfigEditor editor, string fileName)
        {
            ConfigEditor.ClickedTreeNode = Node(editor, "Applications");
            Call(editor, "AddingNewApplication", fileName);
            return Node(editor, fileName);
        }

        #endregion

        [Fact]
        public void LoopbackEntriesAreAddedRemovedWithShiftAndApplied()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                ConfigEditor editor = Start(fixture);
                MenuItem(editor, Node(editor, "Loopback"), "ConfigEditorAdd_Click");
                MenuItem(editor, Node(editor, "Loopback"), "ConfigEditorAdd_Click");
                Assert.Equal(2, ((TreeNodeTag)Node(editor, "Port[2]").Tag).DataIndex);
                Assert.Equal("Loopback", ConfigEditor.mUserCfgData[LOOPBACK + "[2]/Name"]);
                Select(editor, "Port[2]");
                Edit(editor.dataGridView1, "Port[2]/Delay", "300");
                Apply(editor);
                Assert.Equal("300", Cfg()[LOOPBACK + "[2]/Delay"]);

                // Removing Port[1] moves Port[2] down to [1]; Apply drops the last index.
                Select(editor, "Port[1]");
                MenuItem(editor, Node(editor, "Port[1]"), "ConfigEditorRemove_Click");
                TreeNodeCollection ports = Node(editor, "Loopback").Nodes;
                Assert.Equal(2, ports.Count);
                Assert.Equal("Port[1]", ports[1].Text);
                Assert.Equal(1, ((TreeNodeTag)ports[1].Tag).DataIndex);
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("300", cfg[LOOPBACK + "[1]/Delay"]);
                Assert.False(cfg.ContainsKey(LOOPBACK + "[2]/Delay"));
                Assert.False(cfg.ContainsKey(LOOPBACK + "[2]/Name"));
                Close(editor);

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
                Assert.Same(app, app.TreeView.SelectedNode);
                Assert.Equal(2, app.Nodes.Count);
                using (DialogDriver dialogs = new DialogDriver("OK"))
                {
                    Assert.False(editor.IsApplicationUnique("NOTEPAD.EXE"));
                    Assert.Contains(string.Format(Resources.IDS_APP_UNIQUE, "NOTEPAD.EXE"), (string)dialogs.Texts[0]);
                }
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("notepad.exe", cfg[DH + "/Application[0]"]);
                Assert.Equal(DH + "[1]", cfg[DH + "/Application[0]/Prefix"]);
                Assert.Equal("BarcodeDefaultHandler.dll", cfg[DH + "[1]/HandlerList/ButtonType[1]"]);
                Assert.Equal("BarcodeDefaultHandler", cfg[DH + "[1]/HandlerList/ButtonType[1]/DefaultHandlerTemplate/Barcode"]);
                Assert.Equal("1", cfg[DH + "/BarcodeDefaultHandler.dll/notepad.exe*BC-AppendEnter"]);
                Close(editor);

                editor = Start(fixture);
                app = Node(editor, "notepad.exe");
                Assert.Equal(NodeType.APPLICATION, ((TreeNodeTag)app.Tag).Type);
                Assert.NotEmpty(app.Nodes.Find("BarcodeDefaultHandler", false));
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
                Assert.Null(Node(editor, "viewer.exe"));
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("charts.exe", cfg[DH + "/Application[0]"]);
                Assert.Equal(DH + "[2]", cfg[DH + "/Application[0]/Prefix"]);
                Assert.False(cfg.ContainsKey(DH + "/Application[1]"));
                Assert.False(cfg.ContainsKey(DH + "[1]/HandlerList/ButtonType[1]"));
                Assert.False(cfg.ContainsKey(DH + "/BarcodeDefaultHandler.dll/viewer.exe*BC-AppendEnter"));
                Close(editor);

                editor = Start(fixture);
                Assert.Equal(1, Node(editor, "Applications").Nodes.Count);
                Assert.Equal(0, ((TreeNodeTag)Node(editor, "charts.exe").Tag).DataIndex);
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
                    Edit(editor.dataGridView1, "Application[1]", "Viewer.exe");
                    Assert.Contains(string.Format(Resources.IDS_APP_UNIQUE, "Viewer.exe"), (string)dialogs.Texts[0]);
                }
                Assert.Equal("charts.exe", Row(editor.dataGridView1, "Application[1]").Cells[1].Value);
                using (DialogDriver dialogs = new DialogDriver("Yes"))
                {
                    Edit(editor.dataGridView1, "Application[1]", "scans.exe");
                    Assert.Contains(string.Format(Resources.IDS_APPEDIT, "charts.exe", "charts.exe"), (string)dialogs.Texts[0]);
                }
                Assert.Null(Node(editor, "charts.exe"));
                Apply(editor);
                Hashtable cfg = Cfg();
                Assert.Equal("viewer.exe", cfg[DH + "/Application[0]"]);
                Assert.Equal("scans.exe", cfg[DH + "/Application[1]"]);
                Assert.Equal("1", cfg[DH + "/BarcodeDefaultHandler.dll/scans.exe*BC-AppendEnter"]);
                Assert.False(cfg.ContainsKey(DH + "/BarcodeDefaultHandler.dll/charts.exe*BC-AppendEnter"));
                Close(editor);

                editor = Start(fixture);
                Assert.NotNull(Node(editor, "scans.exe"));
                Close(editor);
            }
        }
    }
}
