using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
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
