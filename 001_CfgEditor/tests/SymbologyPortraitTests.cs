using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Barcode symbologies kept in step with the default handlers, the camera portrait mode keys
    /// and the camera MRU values (issue 7).
    /// </summary>
    public class SymbologyPortraitTests
    {
        private const string Plugin = "/Intel/HealthcareSDK/Plugins/Plugin[1]/";
        private const string Handler = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/BarcodeDefaultHandler.dll/";

        /// <summary>
        /// Answers every MessageBox that opens while a message loop runs and keeps its text.
        /// </summary>
        private sealed class MessageBoxDriver : IDisposable
        {
            private readonly Timer mTimer = new Timer();
            private readonly Queue<DialogResult> mAnswers;
            private readonly ArrayList mSeen = new ArrayList();
            public readonly List<string> Texts = new List<string>();

            public MessageBoxDriver(params DialogResult[] answers)
            {
                mAnswers = new Queue<DialogResult>(answers);
                mTimer.Interval = 20;
                mTimer.Tick += delegate { Answer(); };
                mTimer.Start();
            }

            private void Answer()
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    if (form.GetType().Name != "MessageBoxForm" || mSeen.Contains(form))
                        continue;
                    mSeen.Add(form);
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Texts.Add(text != null ? (string)text.GetValue(form) : form.Text);
                    form.DialogResult = mAnswers.Count > 0 ? mAnswers.Dequeue() : DialogResult.OK;
                }
            }

            public void Dispose()
            {
                mTimer.Dispose();
            }
        }

        private static void WriteCfg(EditorFixture fixture, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(fixture.Folder, "IntelHealthcare.cfg"), lines);
        }

        private static Hashtable ReadCfg(EditorFixture fixture)
        {
            Hashtable data = new Hashtable();
            CfgMgr.ReadConfig(ref data, Path.Combine(fixture.Folder, "IntelHealthcare.cfg"));
            return data;
        }

        /// <summary>
        /// Forgets the state one editor leaves in statics, as a fresh process would.
        /// </summary>
        private static void FreshProcess()
        {
            typeof(CameraPortraitMode).GetField("_portraitInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ConfigEditor).GetField("cfgExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            ConfigEditor._bIsPortraitModeMismatchFound = false;
            ConfigEditor.mUserCfgData.Clear();
            ConfigEditor.mIndexedData.Clear();
            ConfigEditor.arrRemovedData.Clear();
        }

        /// <summary>
        /// A CFG as the editor creates it (merge mode builds no window), with the values of the
        /// keys ending in each given end set, or the key added when the end is a whole key.
        /// </summary>
        private static void PrepareCfg(EditorFixture fixture, params string[] keyEndsAndValues)
        {
            FreshProcess();
            using (fixture.CreateEditor(false, true)) { }
            Hashtable cfg = ReadCfg(fixture);
            for (int i = 0; i < keyEndsAndValues.Length; i += 2)
            {
                bool found = false;
                foreach (string key in new ArrayList(cfg.Keys))
                    if (key.EndsWith(keyEndsAndValues[i]))
                    {
                        cfg[key] = keyEndsAndValues[i + 1];
                        found = true;
                    }
                if (!found)
                    cfg[keyEndsAndValues[i]] = keyEndsAndValues[i + 1];
            }
            List<string> lines = new List<string>();
            foreach (DictionaryEntry entry in cfg)
                lines.Add(entry.Key + "=" + entry.Value);
            WriteCfg(fixture, lines.ToArray());
            FreshProcess();
        }

        private static string CfgValue(EditorFixture fixture, string keyEnd)
        {
            foreach (DictionaryEntry entry in ReadCfg(fixture))
                if (entry.Key.ToString().EndsWith(keyEnd))
                    return entry.Value.ToString();
            return null;
        }

        /// <summary>
        /// Shows the editor, selects the tree node and returns the value cell of the key.
        /// </summary>
        private static DataGridViewCell ShowCell(ConfigEditor editor, string nodeName, string keyEnd)
        {
            editor.Show();
            TreeView tree = (TreeView)editor.Controls.Find("treeView1", true)[0];
            tree.SelectedNode = tree.Nodes.Find(nodeName, true)[0];
            foreach (DataGridViewRow row in ConfigEditor.dgvWrapperControl.Rows)
                if (row.Cells[0].Tag != null && row.Cells[0].Tag.ToString().EndsWith(keyEnd))
                    return row.Cells[1];
            return null;
        }

        /// <summary>
        /// The user's edit of a cell: it becomes the current cell and takes the value.
        /// </summary>
        private static void Edit(DataGridViewCell cell, string value)
        {
            cell.DataGridView.CurrentCell = cell;
            cell.Value = value;
        }

        private static void Apply(ConfigEditor editor)
        {
            ((Button)editor.Controls.Find("BtnApply", true)[0]).PerformClick();
        }

        [Fact]
        public void DisablingAScannedSymbologyAsksAndOnYesDropsItFromTheHandlers()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/Code39", "1", Handler + "BC-ScanTypes", "Code39,Code128");
                using (MessageBoxDriver boxes = new MessageBoxDriver(DialogResult.Yes))
                using (ConfigEditor editor = fixture.CreateEditor())
                {
                    Edit(ShowCell(editor, "Barcode Scanner", "Symbology/Code39"), "0");
                    Apply(editor);
                    Assert.Equal(new[] { Resources.IDS_DISABLESYMBOLOGY }, boxes.Texts.ToArray());
                }
                Assert.Equal("0", CfgValue(fixture, "Symbology/Code39"));
                Assert.Equal("Code128", CfgValue(fixture, Handler + "BC-ScanTypes"));
            }
        }

        [Fact]
        public void DisablingAScannedSymbologyOnNoKeepsItEnabled()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/Code39", "1", Handler + "BC-ScanTypes", "Code39,Code128");
                using (MessageBoxDriver boxes = new MessageBoxDriver(DialogResult.No))
                using (ConfigEditor editor = fixture.CreateEditor())
                {
                    DataGridViewCell cell = ShowCell(editor, "Barcode Scanner", "Symbology/Code39");
                    Edit(cell, "0");
                    Assert.Equal("1", cell.Value);
                    Assert.Single(boxes.Texts);
                    foreach (object key in ConfigEditor.mUserCfgData.Keys)
                        Assert.DoesNotContain("Symbology/Code39", key.ToString());
                    Assert.False(ConfigEditor.mUserCfgData.ContainsKey(Handler + "BC-ScanTypes"));
                    Assert.True(BarcodeSymbologies.InitializeBarcodeSymbologies().IsParentExistsAndEnabled("Code39"));
                }
            }
        }

        [Fact]
        public void DisablingWithAutomaticSyncAsksNothing()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/Code39", "1", "AutomaticSymbologySync", "1", Handler + "BC-ScanTypes", "Code39");
                using (MessageBoxDriver boxes = new MessageBoxDriver())
                using (ConfigEditor editor = fixture.CreateEditor())
                {
                    Edit(ShowCell(editor, "Barcode Scanner", "Symbology/Code39"), "0");
                    Apply(editor);
                    Assert.Empty(boxes.Texts);
                }
                Assert.Equal("0", CfgValue(fixture, "Symbology/Code39"));
                Assert.Equal("0", CfgValue(fixture, Handler + "BC-ScanTypes"));
            }
        }

        [Fact]
        public void EnablingASymbologyShowsItsMessage()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/EAN13", "0");
                using (MessageBoxDriver boxes = new MessageBoxDriver())
                using (ConfigEditor editor = fixture.CreateEditor())
                {
                    Edit(ShowCell(editor, "Barcode Scanner", "Symbology/EAN13"), "1");
                    Apply(editor);
                    Assert.Equal(new[] { Resources.IDS_PLUGINSYMBOLOGYENABLEDMSG }, boxes.Texts.ToArray());
                }
                Assert.Equal("1", CfgValue(fixture, "Symbology/EAN13"));
            }
        }

        [Fact]
        public void ScanTypesListOffersOnlyEnabledSymbologies()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/Code39", "1", "Symbology/Code128", "0", "Symbology/EAN13", "1");
                using (ConfigEditor editor = fixture.CreateEditor())
                {
                    // The grid builds a scan-types cell from the handler template's values.
                    XmlNode values = XMLMgr.getXMLMgr().GetTemplateNode("BarcodeDefaultHandler", false).SelectSingleNode(".//item[@key='BC-ScanTypes']/values");
                    MethodInfo create = typeof(ConfigEditor).GetMethod("CreateValuesControl", BindingFlags.NonPublic | BindingFlags.Instance);
                    DataGridViewCheckedListbox cell = (DataGridViewCheckedListbox)create.Invoke(editor, new object[] { values, "0", Handler + "BC-ScanTypes" });
                    List<string> offered = new List<string>();
                    foreach (AddValue value in (ArrayList)cell.DataSource)
                        offered.Add(value.Value);
                    Assert.Equal(new[] { "0", "Code39", "EAN13" }, offered.ToArray());
                }
            }
        }

        [Fact]
        public void StartAndMergeCorrectScanTypesOfDisabledSymbologies()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/Code128", "0", "Symbology/EAN13", "0", Handler + "BC-ScanTypes", "Code39,Code128,EAN13");
                using (MessageBoxDriver boxes = new MessageBoxDriver())
                using (fixture.CreateEditor())
                    Assert.Equal(new[] { Resources.IDS_SYMBOLOGIESMSG + " Code128,EAN13" }, boxes.Texts.ToArray());
                Assert.Equal("Code39", CfgValue(fixture, Handler + "BC-ScanTypes"));

                PrepareCfg(fixture, "Symbology/Code39", "0", "Symbology/Code128", "1", Handler + "BC-ScanTypes", "Code39,Code128");
                using (MessageBoxDriver boxes = new MessageBoxDriver())
                using (fixture.CreateEditor(false, true))
                    Assert.Empty(boxes.Texts);
                Assert.Equal("Code128", CfgValue(fixture, Handler + "BC-ScanTypes"));
            }
        }

        [Fact]
        public void DisagreeingPortraitKeysAreSettledAtStart()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "/EnablePortraitMode", "1", "/CA-EnablePortraitMode", "0");
                using (MessageBoxDriver boxes = new MessageBoxDriver())
                using (fixture.CreateEditor())
                    Assert.Equal(new[] { Resources.IDS_CAPORTRAITMISMATCH + " " + Resources.IDS_TRUE }, boxes.Texts.ToArray());
                Assert.Equal("1", CfgValue(fixture, "/EnablePortraitMode"));
                Assert.Equal("1", CfgValue(fixture, "/CA-EnablePortraitMode"));
            }
        }

        [Fact]
        public void EditingOnePortraitKeyChangesAllOnApply()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "EnablePortraitMode", "0");
                using (MessageBoxDriver boxes = new MessageBoxDriver())
                using (ConfigEditor editor = fixture.CreateEditor())
                {
                    Edit(ShowCell(editor, "Camera", "/CA-EnablePortraitMode"), "1");
                    Apply(editor);
                    Assert.Empty(boxes.Texts);
                }
                Assert.Equal("1", CfgValue(fixture, "/EnablePortraitMode"));
                Assert.Equal("1", CfgValue(fixture, "/CA-EnablePortraitMode"));
            }
        }

        [Fact]
        public void CameraMruValuesReachTheCfgOnApply()
        {
            const string mru = @"SOFTWARE\Intel\HealthcareSDK\CameraMRU";
            const string camera = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/CameraDefaultHandler.dll/";
            using (EditorFixture fixture = new EditorFixture())
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(mru))
            {
                key.SetValue("SymTest.exe_Path", "/tmp/mru-pictures");
                key.SetValue("DefaultHandler_Type", "png");
                try
                {
                    PrepareCfg(fixture, camera + "SymTest.exe*CA-DefaultPath", "/old", camera + "CA-DefaultImageType", "bmp");
                    using (ConfigEditor editor = fixture.CreateEditor())
                    {
                        ShowCell(editor, "Camera", "");
                        Apply(editor);
                    }
                    Assert.Equal("/tmp/mru-pictures", CfgValue(fixture, camera + "SymTest.exe*CA-DefaultPath"));
                    Assert.Equal("png", CfgValue(fixture, camera + "CA-DefaultImageType"));
                }
                finally
                {
                    key.DeleteValue("SymTest.exe_Path", false);
                    key.DeleteValue("DefaultHandler_Type", false);
                }
            }
        }

        [Fact]
        public void SymbologyListsFollowEachOther()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                WriteCfg(fixture,
                    Plugin + "Location=PIBarcodeIntrmc.dll",
                    Plugin + "Symbology/Code39=1",
                    Plugin + "Symbology/Code128=0",
                    Plugin + "Symbology/EAN13=1",
                    Handler + "BC-ScanTypes=Code39,Code128",
                    Handler + "App.exe*BC-ScanTypes=Code128",
                    Handler + "Other.exe*BC-ScanTypes=0");
                BarcodeSymbologies symb = BarcodeSymbologies.InitializeBarcodeSymbologies();
                symb.GetListOfBCPluginSymbologies();
                Assert.True(symb.IsIntermecPlugin);
                Assert.True(BarcodeSymbologies.IsSynchronized);
                Assert.False(BarcodeSymbologies.IsAutomaticSync);

                // Handler to plugin: a scan type is offered only while its symbology is enabled.
                Assert.True(symb.IsParentExistsAndEnabled("Code39"));
                Assert.False(symb.IsParentExistsAndEnabled("Code128"));
                Assert.False(symb.IsParentExistsAndEnabled("Unknown"));
                Assert.False(symb.IsParentExistsAndEnabled("0"));

                // Scan types naming a disabled symbology are dropped; "0" (all) is what is left
                // of an emptied list and is never dropped.
                string msg = "";
                Assert.True(symb.DoesDefaultHandlerSymbologiesNeedsModification(ref msg));
                Assert.Equal("Code128,", msg);
                Hashtable values = new Hashtable();
                foreach (BCDHSymbologyList dh in symb.DefaultHandlerSymbologies)
                    values[dh.DefaultHandlerName] = dh.DefaultHandlerValue;
                Assert.Equal("Code39", values[Handler + "BC-ScanTypes"]);
                Assert.Equal("0", values[Handler + "App.exe*BC-ScanTypes"]);
                Assert.Equal("0", values[Handler + "Other.exe*BC-ScanTypes"]);
                msg = "";
                Assert.False(symb.DoesDefaultHandlerSymbologiesNeedsModification(ref msg));

                // Plugin to handler: disabling a symbology finds the handlers scanning for it.
                symb.EnableBarcodeType(Plugin + "Symbology/Code39", 0);
                Assert.False(symb.IsParentExistsAndEnabled("Code39"));
                Hashtable handlers = new Hashtable();
                bool askFirst = false;
                string name;
                Assert.True(symb.IsSymbologyExistsInDefaultHandler(Plugin + "Symbology/Code39", ref handlers, ref askFirst, out name));
                Assert.Equal("Code39", name);
                Assert.True(askFirst);
                Assert.Equal(new[] { Handler + "BC-ScanTypes" }, new ArrayList(handlers.Keys).ToArray());
                Assert.Equal("Code128", symb.GetNewKeyValue(new[] { "Code39", " Code128" }, "code39"));
                Assert.Equal("0", symb.GetNewKeyValue(new[] { "Code39" }, "Code39"));
                handlers.Clear();
                Assert.False(symb.IsSymbologyExistsInDefaultHandler(Plugin + "Symbology/EAN13", ref handlers, ref askFirst, out name));
                symb.EnableBarcodeType(Plugin + "Symbology/Code128", 1);
                Assert.True(symb.IsParentExistsAndEnabled("Code128"));

                // A removed application takes its scan types along.
                symb.RemoveApplicationSymbologies(Handler + "App.exe*BC-ScanTypes", "App.exe");
                Assert.Equal(2, symb.DefaultHandlerSymbologies.Count);

                // The flags come from the plugin's keys; another barcode plugin is not synchronized.
                WriteCfg(fixture,
                    Plugin + "Location=PIBarcodeIntrmc.dll",
                    Plugin + "SynchronizeSymbologies=0",
                    Plugin + "AutomaticSymbologySync=1");
                symb.GetListOfBCPluginSymbologies();
                Assert.False(BarcodeSymbologies.IsSynchronized);
                Assert.True(BarcodeSymbologies.IsAutomaticSync);
                symb.IsSymbologyExistsInDefaultHandler(Plugin + "Symbology/Code39", ref handlers, ref askFirst, out name);
                Assert.False(askFirst);
                WriteCfg(fixture, Plugin + "Location=PIBarcodeLoopback.dll", Plugin + "Symbology/Code39=1");
                symb.GetListOfBCPluginSymbologies();
                Assert.False(symb.IsIntermecPlugin);
                Assert.False(symb.IsParentExistsAndEnabled("Code39"));
            }
        }

        [Fact]
        public void PortraitKeysShareOneValueAndThePluginKeyWins()
        {
            FreshProcess();
            CameraPortraitMode portrait = CameraPortraitMode.GetPortraitInstance();
            const string ca = "/Intel/HealthcareSDK/Plugins/Plugin[3]/CA-EnablePortraitMode";
            const string plain = "/Intel/HealthcareSDK/Plugins/Plugin[3]/EnablePortraitMode";

            // Agreeing values (compared trimmed) raise nothing.
            ConfigEditor._bIsCFGEditorLaunched = true;
            portrait.AddNewKeyBase(ca, " 1");
            portrait.AddNewKeyBase(plain, "1");
            Assert.False(ConfigEditor._bIsPortraitModeMismatchFound);
            Assert.Equal("1", portrait.KeyValue);

            // The key without the CA- prefix wins, whichever comes first.
            FreshProcess();
            portrait = CameraPortraitMode.GetPortraitInstance();
            ConfigEditor._bIsCFGEditorLaunched = true;
            portrait.AddNewKeyBase(ca, "1");
            portrait.AddNewKeyBase(plain, "0");
            Assert.True(ConfigEditor._bIsPortraitModeMismatchFound);
            Assert.False(ConfigEditor._bIsCFGEditorLaunched);
            Assert.Equal("0", portrait.KeyValue);
            FreshProcess();
            portrait = CameraPortraitMode.GetPortraitInstance();
            ConfigEditor._bIsCFGEditorLaunched = true;
            portrait.AddNewKeyBase(plain, "0");
            portrait.AddNewKeyBase(ca, "1");
            Assert.True(ConfigEditor._bIsPortraitModeMismatchFound);
            Assert.Equal("0", portrait.KeyValue);

            // Outside reading the CFG a difference is not a mismatch.
            FreshProcess();
            portrait = CameraPortraitMode.GetPortraitInstance();
            ConfigEditor._bIsCFGEditorLaunched = false;
            portrait.AddNewKeyBase(plain, "0");
            portrait.AddNewKeyBase(ca, "1");
            Assert.False(ConfigEditor._bIsPortraitModeMismatchFound);

            // An edit of a listed key gives its value to every key; other keys change nothing.
            portrait.UpdateCameraPortraitModeKeyValue("/Other/Key", "1");
            Assert.Empty(ConfigEditor.mUserCfgData);
            portrait.UpdateCameraPortraitModeKeyValue(ca, "1");
            Assert.Equal("1", ConfigEditor.mUserCfgData[plain]);
            Assert.Equal("1", ConfigEditor.mIndexedData[plain]);
            Assert.Equal("1", ConfigEditor.mUserCfgData[ca]);
            FreshProcess();
        }
    }
}
