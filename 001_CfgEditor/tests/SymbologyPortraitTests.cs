/*
 * Checks the editor against a CFG written for each test, so that barcode symbology flags, the
 * default handler's scan-type lists, the camera portrait keys and the camera values kept in the
 * registry stay consistent. PrepareCfg has the editor write a full CFG in merge mode, overrides
 * keys by their endings and rewrites the file. Each test then starts the editor with a Core.Driver
 * answering its message boxes, drives the grid through Choose and the Core helpers, and reads the
 * saved file back with CfgValue. The editor keeps its data in static fields such as mUserCfgData,
 * mIndexedData and several flags, so Core.Fresh resets them between runs. The last two tests call
 * BarcodeSymbologies and CameraPortraitMode directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Barcode symbologies kept in step with the default handlers, the camera portrait mode keys
    /// and the camera MRU values.
    /// </summary>
    public class SymbologyPortraitTests : IDisposable
    {
        /// <summary>
        /// Key prefix of the first plugin entry; the plugin's Location and Symbology/... keys hang
        /// under it.
        /// </summary>
        private const string Plugin = "/Intel/HealthcareSDK/Plugins/Plugin[1]/";
        /// <summary>
        /// Key prefix of the barcode default handler; BC-ScanTypes keys under it hold comma lists
        /// of symbology names, or "0".
        /// </summary>
        private const string Handler = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/BarcodeDefaultHandler.dll/";

        /// <summary>
        /// Replaces the whole CFG with the given key=value lines.
        /// </summary>
        private static void WriteCfg(EditorFixture fixture, params string[] lines)
        {
            File.WriteAllLines(Core.CfgFile(fixture), lines);
        }

        /// <summary>
        /// Each test leaves the statics as a new process has them.
        /// </summary>
        public void Dispose()
        {
            // xUnit builds a new instance for every test and disposes it afterwards, so this reset
            // runs after each test in the class.
            Core.Fresh();
        }

        /// <summary>
        /// A CFG as the editor creates it (merge mode builds no window), with the values of the
        /// keys ending in each given end set, or the key added when the end is a whole key.
        /// </summary>
        private static void PrepareCfg(EditorFixture fixture, params string[] keyEndsAndValues)
        {
            // Clears state from any earlier editor, so the baseline CFG comes from defaults only.
            Core.Fresh();
            // The editor is disposed at once; its one wanted effect is the CFG file it writes.
            using (fixture.CreateEditor(false, true)) { }
            Hashtable cfg = Core.ReadCfg(Core.CfgFile(fixture));
            // Arguments come in pairs (key end, value); an odd count fails with an index error on
            // the missing value.
            for (int i = 0; i < keyEndsAndValues.Length; i += 2)
            {
                bool found = false;
                // The keys are copied first, because writing to the Hashtable while its own Keys
                // are walked breaks the enumeration.
                foreach (string key in new ArrayList(cfg.Keys))
                    if (key.EndsWith(keyEndsAndValues[i]))
                    {
                        cfg[key] = keyEndsAndValues[i + 1];
                        found = true;
                    }
                // An end that matches nothing is added as a full key with that name.
                if (!found)
                    cfg[keyEndsAndValues[i]] = keyEndsAndValues[i + 1];
            }
            // Lines follow the Hashtable's order, so their order in the file is unspecified.
            List<string> lines = new List<string>();
            foreach (DictionaryEntry entry in cfg)
                lines.Add(entry.Key + "=" + entry.Value);
            WriteCfg(fixture, lines.ToArray());
            // Cleared again so the next start reads the rewritten file rather than statics left by
            // the merge run.
            Core.Fresh();
        }

        /// <summary>
        /// Returns the first key in table order that ends in keyEnd, or null; when several keys
        /// match, which one wins depends on Hashtable order.
        /// </summary>
        private static string CfgValue(EditorFixture fixture, string keyEnd)
        {
            foreach (DictionaryEntry entry in Core.ReadCfg(Core.CfgFile(fixture)))
                if (entry.Key.ToString().EndsWith(keyEnd))
                    return entry.Value.ToString();
            return null;
        }

        /// <summary>
        /// Picks an entry of the key's value list as the user does: the cell's list editor opens,
        /// the entry is chosen, then another cell is clicked.
        /// </summary>
        private static void Choose(ConfigEditor editor, string keyEnd, string value)
        {
            // Column 1 holds the value; Core.Row finds the row by the end of its key.
            editor.dataGridView1.CurrentCell = Core.Row(editor, keyEnd).Cells[1];
            // BeginEdit succeeds only on a cell that is not read-only, so the assert also shows
            // the row is editable.
            Assert.True(editor.dataGridView1.BeginEdit(true));
            ((ComboBox)editor.dataGridView1.EditingControl).SelectedValue = value;
            // Moving the current cell ends the edit; this is when the editor takes the chosen
            // value and reacts to it, for example with its question.
            editor.dataGridView1.CurrentCell = editor.dataGridView1.Rows[0].Cells[0];
        }

        [Fact]
        public void DisablingAScannedSymbologyAsksAndOnYesDropsItFromTheHandlers()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // Code39 is enabled in the plugin and is also listed in the handler's scan types,
                // so disabling it needs the handler list changed.
                PrepareCfg(fixture, "Symbology/Code39", "1", Handler + "BC-ScanTypes", "Code39,Code128");
                // The driver gives Yes to every message box and collects the box texts in Texts.
                using (Core.Driver boxes = new Core.Driver(DialogResult.Yes))
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Core.Select(editor, "Barcode Scanner");
                    Choose(editor, "Symbology/Code39", "0");
                    Core.Click(editor, "BtnApply");
                    // Exactly one box appears, and it asks before disabling.
                    Assert.Equal(new[] { Resources.IDS_DISABLESYMBOLOGY }, boxes.Texts.ToArray());
                }
                // Read after the editor is disposed, so this is what Apply saved.
                Assert.Equal("0", CfgValue(fixture, "Symbology/Code39"));
                // On Yes, Code39 is cut from "Code39,Code128", which leaves "Code128".
                Assert.Equal("Code128", CfgValue(fixture, Handler + "BC-ScanTypes"));
            }
        }

        [Fact]
        public void DisablingAScannedSymbologyOnNoKeepsItEnabled()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                PrepareCfg(fixture, "Symbology/Code39", "1", Handler + "BC-ScanTypes", "Code39,Code128");
                using (Core.Driver boxes = new Core.Driver(DialogResult.No))
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Core.Select(editor, "Barcode Scanner");
                    Choose(editor, "Symbology/Code39", "0");
                    // On No the cell returns to "1" at once, before any Apply.
                    Assert.Equal("1", Core.Row(editor, "Symbology/Code39").Cells[1].Value);
                    Assert.Single(boxes.Texts);
                    // Nothing about Code39 or the handler list is queued for saving.
                    foreach (object key in ConfigEditor.mUserCfgData.Keys)
                        Assert.DoesNotContain("Symbology/Code39", key.ToString());
                    Assert.False(ConfigEditor.mUserCfgData.ContainsKey(Handler + "BC-ScanTypes"));
                    // The symbology model still counts Code39 as enabled.
                    Assert.True(BarcodeSymbologies.InitializeBarcodeSymbologies().IsParentExistsAndEnabled("Code39"));
                }
            }
        }

        [Fact]
        public void DisablingWithAutomaticSyncAsksNothing()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // With automatic sync on, the change to the handler list is made without asking.
                PrepareCfg(fixture, "Symbology/Code39", "1", "AutomaticSymbologySync", "1", Handler + "BC-ScanTypes", "Code39");
                using (Core.Driver boxes = new Core.Driver())
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Core.Select(editor, "Barcode Scanner");
                    Choose(editor, "Symbology/Code39", "0");
                    Core.Click(editor, "BtnApply");
                    // No box appears at all.
                    Assert.Empty(boxes.Texts);
                }
                Assert.Equal("0", CfgValue(fixture, "Symbology/Code39"));
                // Code39 was the only scan type, so the emptied list becomes "0".
                Assert.Equal("0", CfgValue(fixture, Handler + "BC-ScanTypes"));
            }
        }

        [Fact]
        public void EnablingASymbologyShowsItsMessage()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // EAN13 starts disabled, so choosing "1" is an enable.
                PrepareCfg(fixture, "Symbology/EAN13", "0");
                using (Core.Driver boxes = new Core.Driver())
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Core.Select(editor, "Barcode Scanner");
                    Choose(editor, "Symbology/EAN13", "1");
                    Core.Click(editor, "BtnApply");
                    // Enabling shows only an information message; no handler list changes.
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
                // Code128 is disabled, so the BC-ScanTypes list must leave it out.
                PrepareCfg(fixture, "Symbology/Code39", "1", "Symbology/Code128", "0", "Symbology/EAN13", "1");
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    TreeView tree = (TreeView)editor.Controls.Find("treeView1", true)[0];
                    // The handler's keys live in their own grid, dgvDefaultHandlerParameters, not
                    // in dataGridView1.
                    tree.SelectedNode = tree.Nodes.Find("Barcode handler", true)[0];
                    List<string> offered = new List<string>();
                    // Rows are matched by the full key in the Tag of the name cell; the value
                    // cell's DataSource is an ArrayList of AddValue.
                    foreach (DataGridViewRow row in ((DataGridView)editor.Controls.Find("dgvDefaultHandlerParameters", true)[0]).Rows)
                        if (row.Cells[0].Tag.ToString() == Handler + "BC-ScanTypes")
                            foreach (AddValue value in (ArrayList)((DataGridViewCheckedListbox)row.Cells[1]).DataSource)
                                offered.Add(value.Value);
                    // "0" comes first, then only the enabled symbologies in CFG order: Code128 is
                    // missing.
                    Assert.Equal(new[] { "0", "Code39", "EAN13" }, offered.ToArray());
                }
            }
        }

        [Fact]
        public void StartAndMergeCorrectScanTypesOfDisabledSymbologies()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // Two listed scan types name disabled symbologies.
                PrepareCfg(fixture, "Symbology/Code128", "0", "Symbology/EAN13", "0", Handler + "BC-ScanTypes", "Code39,Code128,EAN13");
                using (Core.Driver boxes = new Core.Driver())
                using (Core.Start(fixture))
                    Assert.Equal(new[] { Resources.IDS_SYMBOLOGIESMSG + " Code128,EAN13" }, boxes.Texts.ToArray());
                // Only the enabled Code39 is kept, and the change is saved without an Apply.
                Assert.Equal("Code39", CfgValue(fixture, Handler + "BC-ScanTypes"));

                // This time Code39 is disabled, so the start must drop it instead.
                PrepareCfg(fixture, "Symbology/Code39", "0", "Symbology/Code128", "1", Handler + "BC-ScanTypes", "Code39,Code128");
                using (Core.Driver boxes = new Core.Driver())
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
                // The plain key and the CA- key disagree.
                PrepareCfg(fixture, "/EnablePortraitMode", "1", "/CA-EnablePortraitMode", "0");
                using (Core.Driver boxes = new Core.Driver())
                using (Core.Start(fixture))
                    Assert.Equal(new[] { Resources.IDS_CAPORTRAITMISMATCH + " " + Resources.IDS_TRUE }, boxes.Texts.ToArray());
                Assert.Equal("1", CfgValue(fixture, "/EnablePortraitMode"));
                // The plain key's "1" wins and is written to the CA- key too.
                Assert.Equal("1", CfgValue(fixture, "/CA-EnablePortraitMode"));
            }
        }

        [Fact]
        public void EditingOnePortraitKeyChangesAllOnApply()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // This end matches both portrait keys, so they start out agreeing on "0" and no
                // mismatch is raised.
                PrepareCfg(fixture, "EnablePortraitMode", "0");
                using (Core.Driver boxes = new Core.Driver())
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    Core.Select(editor, "Camera");
                    // Only the CA- key is edited; Apply must carry its value to the plain key as
                    // well.
                    Choose(editor, "/CA-EnablePortraitMode", "1");
                    Core.Click(editor, "BtnApply");
                    Assert.Empty(boxes.Texts);
                }
                Assert.Equal("1", CfgValue(fixture, "/EnablePortraitMode"));
                Assert.Equal("1", CfgValue(fixture, "/CA-EnablePortraitMode"));
            }
        }

        [Fact]
        public void CameraMruValuesReachTheCfgOnApply()
        {
            // Registry key whose values the editor copies into the camera handler's keys.
            const string mru = @"SOFTWARE\Intel\HealthcareSDK\CameraMRU";
            const string camera = "/Intel/HealthcareSDK/ToolTray/DefaultHandler/CameraDefaultHandler.dll/";
            using (EditorFixture fixture = new EditorFixture())
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(mru))
            {
                // An application's picture path is stored in the value "<app>_Path" and is
                // expected in the CFG key "<app>*CA-DefaultPath".
                key.SetValue("SymTest.exe_Path", "/tmp/mru-pictures");
                // The handler's image type is stored in DefaultHandler_Type and is expected in
                // CA-DefaultImageType.
                key.SetValue("DefaultHandler_Type", "png");
                try
                {
                    // The CFG starts with other values, so a pass can only come from the registry.
                    PrepareCfg(fixture, camera + "SymTest.exe*CA-DefaultPath", "/old", camera + "CA-DefaultImageType", "bmp");
                    using (ConfigEditor editor = Core.Start(fixture))
                    {
                        Core.Select(editor, "Camera");
                        // Apply alone, with no cell edited, must still bring the registry values
                        // into the CFG.
                        Core.Click(editor, "BtnApply");
                    }
                    Assert.Equal("/tmp/mru-pictures", CfgValue(fixture, camera + "SymTest.exe*CA-DefaultPath"));
                    Assert.Equal("png", CfgValue(fixture, camera + "CA-DefaultImageType"));
                }
                finally
                {
                    // Only the two values are removed; with false, a value that is already gone
                    // raises no error. The key itself stays.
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
                // Hand-written CFG: three symbologies, one disabled, and three scan-type lists
                // (global, App.exe and Other.exe).
                WriteCfg(fixture,
                    Plugin + "Location=PIBarcodeIntrmc.dll",
                    Plugin + "Symbology/Code39=1",
                    Plugin + "Symbology/Code128=0",
                    Plugin + "Symbology/EAN13=1",
                    Handler + "BC-ScanTypes=Code39,Code128",
                    Handler + "App.exe*BC-ScanTypes=Code128",
                    Handler + "Other.exe*BC-ScanTypes=0");
                BarcodeSymbologies symb = BarcodeSymbologies.InitializeBarcodeSymbologies();
                // Reads the plugin's symbologies and the handler lists from the CFG.
                symb.GetListOfBCPluginSymbologies();
                // The Location value is a DLL the class recognizes; the loopback DLL written later
                // is not.
                Assert.True(symb.IsIntermecPlugin);
                // With no SynchronizeSymbologies or AutomaticSymbologySync keys, synchronization
                // is on and automatic sync is off.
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
                // The dropped names are collected with a trailing comma each; only Code128 was
                // listed while disabled.
                Assert.Equal("Code128,", msg);
                Hashtable values = new Hashtable();
                foreach (BCDHSymbologyList dh in symb.DefaultHandlerSymbologies)
                    values[dh.DefaultHandlerName] = dh.DefaultHandlerValue;
                Assert.Equal("Code39", values[Handler + "BC-ScanTypes"]);
                // App.exe listed only Code128, so its emptied list becomes "0".
                Assert.Equal("0", values[Handler + "App.exe*BC-ScanTypes"]);
                Assert.Equal("0", values[Handler + "Other.exe*BC-ScanTypes"]);
                msg = "";
                // A second check finds nothing left to change.
                Assert.False(symb.DoesDefaultHandlerSymbologiesNeedsModification(ref msg));

                // Plugin to handler: disabling a symbology finds the handlers scanning for it.
                symb.EnableBarcodeType(Plugin + "Symbology/Code39", 0);
                Assert.False(symb.IsParentExistsAndEnabled("Code39"));
                Hashtable handlers = new Hashtable();
                bool askFirst = false;
                string name;
                // The global list is the only one still naming Code39; the App.exe and Other.exe
                // lists are "0" by now.
                Assert.True(symb.IsSymbologyExistsInDefaultHandler(Plugin + "Symbology/Code39", ref handlers, ref askFirst, out name));
                // name is the symbology part of the key.
                Assert.Equal("Code39", name);
                // askFirst is true because automatic sync is off.
                Assert.True(askFirst);
                Assert.Equal(new[] { Handler + "BC-ScanTypes" }, new ArrayList(handlers.Keys).ToArray());
                // The entry is removed regardless of case, and what is left is trimmed: removing
                // "code39" from "Code39", " Code128" gives "Code128".
                Assert.Equal("Code128", symb.GetNewKeyValue(new[] { "Code39", " Code128" }, "code39"));
                // Removing the only entry gives "0".
                Assert.Equal("0", symb.GetNewKeyValue(new[] { "Code39" }, "Code39"));
                handlers.Clear();
                // No list names EAN13.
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
                // Reread from the new file, so both flags now follow its keys.
                symb.GetListOfBCPluginSymbologies();
                Assert.False(BarcodeSymbologies.IsSynchronized);
                Assert.True(BarcodeSymbologies.IsAutomaticSync);
                symb.IsSymbologyExistsInDefaultHandler(Plugin + "Symbology/Code39", ref handlers, ref askFirst, out name);
                // With automatic sync on, there is nothing to ask first.
                Assert.False(askFirst);
                WriteCfg(fixture, Plugin + "Location=PIBarcodeLoopback.dll", Plugin + "Symbology/Code39=1");
                symb.GetListOfBCPluginSymbologies();
                Assert.False(symb.IsIntermecPlugin);
                // With another plugin DLL, even an enabled symbology is not reported as enabled.
                Assert.False(symb.IsParentExistsAndEnabled("Code39"));
            }
        }

        [Fact]
        public void PortraitKeysShareOneValueAndThePluginKeyWins()
        {
            // No fixture is used here, so the statics are reset by hand before starting.
            Core.Fresh();
            CameraPortraitMode portrait = CameraPortraitMode.GetPortraitInstance();
            const string ca = "/Intel/HealthcareSDK/Plugins/Plugin[3]/CA-EnablePortraitMode";
            const string plain = "/Intel/HealthcareSDK/Plugins/Plugin[3]/EnablePortraitMode";

            // Agreeing values (compared trimmed) raise nothing.
            ConfigEditor._bIsCFGEditorLaunched = true;
            // " 1" and "1" agree once trimmed, and KeyValue keeps the trimmed "1".
            portrait.AddNewKeyBase(ca, " 1");
            portrait.AddNewKeyBase(plain, "1");
            Assert.False(ConfigEditor._bIsPortraitModeMismatchFound);
            Assert.Equal("1", portrait.KeyValue);

            // The key without the CA- prefix wins, whichever comes first.
            Core.Fresh();
            portrait = CameraPortraitMode.GetPortraitInstance();
            ConfigEditor._bIsCFGEditorLaunched = true;
            portrait.AddNewKeyBase(ca, "1");
            portrait.AddNewKeyBase(plain, "0");
            Assert.True(ConfigEditor._bIsPortraitModeMismatchFound);
            // A mismatch also clears the launch flag.
            Assert.False(ConfigEditor._bIsCFGEditorLaunched);
            // The plain key's "0" wins over the CA- key's "1".
            Assert.Equal("0", portrait.KeyValue);
            Core.Fresh();
            portrait = CameraPortraitMode.GetPortraitInstance();
            ConfigEditor._bIsCFGEditorLaunched = true;
            portrait.AddNewKeyBase(plain, "0");
            portrait.AddNewKeyBase(ca, "1");
            Assert.True(ConfigEditor._bIsPortraitModeMismatchFound);
            // The plain key wins even when it is read first.
            Assert.Equal("0", portrait.KeyValue);

            // Outside reading the CFG a difference is not a mismatch.
            Core.Fresh();
            portrait = CameraPortraitMode.GetPortraitInstance();
            ConfigEditor._bIsCFGEditorLaunched = false;
            portrait.AddNewKeyBase(plain, "0");
            portrait.AddNewKeyBase(ca, "1");
            Assert.False(ConfigEditor._bIsPortraitModeMismatchFound);

            // An edit of a listed key gives its value to every key; other keys change nothing.
            portrait.UpdateCameraPortraitModeKeyValue("/Other/Key", "1");
            Assert.Empty(ConfigEditor.mUserCfgData);
            portrait.UpdateCameraPortraitModeKeyValue(ca, "1");
            // Editing the CA- key gives its value to the plain key, both in mUserCfgData and in
            // mIndexedData.
            Assert.Equal("1", ConfigEditor.mUserCfgData[plain]);
            Assert.Equal("1", ConfigEditor.mIndexedData[plain]);
            Assert.Equal("1", ConfigEditor.mUserCfgData[ca]);
            // Leaves the statics clean for the next test.
            Core.Fresh();
        }
    }
}
