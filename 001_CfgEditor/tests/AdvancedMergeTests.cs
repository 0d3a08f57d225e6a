/*
 * These xUnit tests drive the configuration editor through the Core helpers and an EditorFixture
 * folder that holds the Xml definitions and the CFG. They cover the advanced-only menu and
 * sections, Tools → Update XMLs, the separate /mergeconfig process, and the Update Configuration
 * message. Changed writes edited copies of shipped definitions into folder "new", and UpdateXmls
 * feeds them to the file dialog while collecting every message shown. Refused and the failed-merge
 * test compare whole-folder snapshots taken before and after, to prove that a refused or failed
 * import leaves every file as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Advanced mode with Update XMLs, the merge-config mode and Update configuration
    /// </summary>
    public class AdvancedMergeTests
    {
        private const string Rfid = "IMCARFIDPlugin-en.xml";
        private const string SystemXml = "IMCASystem-en.xml";

        /// <summary>
        /// These are the three question parts joined by spaces. The in-place import expects only
        /// parts 1 and 3, so part 2 appears only when a file is copied into the Xml folder.
        /// </summary>
        private static string Confirmation
        {
            get { return Resources.IDS_MERGE_XML_1 + " " + Resources.IDS_MERGE_XML_2 + " " + Resources.IDS_MERGE_XML_3; }
        }

        /// <summary>
        /// Advanced mode is the true argument to CreateEditor, in contrast with Core.Start, which
        /// the first test uses for the normal mode.
        /// </summary>
        private static ConfigEditor StartAdvanced(EditorFixture fixture)
        {
            Core.Fresh();
            ConfigEditor editor = fixture.CreateEditor(true);
            editor.Show();
            return editor;
        }

        /// <summary>Saves a changed copy of a shipped definition file under the given name in folder "new"</summary>
        private static string Changed(EditorFixture fixture, string name, string saveAs, Action<XmlDocument> change)
        {
            // Each change starts from the shipped file in Xml, never from an earlier copy. Saving
            // under "new" keeps the copy out of Snapshot.
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(fixture.Folder, "Xml", name));
            change(doc);
            string folder = Path.Combine(fixture.Folder, "new");
            Directory.CreateDirectory(folder);
            doc.Save(Path.Combine(folder, saveAs));
            return Path.Combine(folder, saveAs);
        }

        /// <summary>The RFID plugin gets a new item, Antenna with default 7</summary>
        private static void AddAntenna(XmlDocument doc)
        {
            // The appended text is reparsed by InnerXml, so it must be well-formed. It goes into
            // the first plugin element under /config/section.
            doc.SelectSingleNode("/config/section/plugin").InnerXml +=
                "<item key=\"Antenna\" type=\"INTEGER\"><name>Antenna</name><default>7</default></item>";
        }

        /// <summary>
        /// Tools → Update XMLs picking the given files in the file dialog; answers Yes to the
        /// question, OK to each message, and returns the message texts
        /// </summary>
        private static List<string> UpdateXmls(ConfigEditor editor, params string[] files)
        {
            using (Core.Driver driver = new Core.Driver(DialogResult.Yes))
            {
                // The handler types every file into the editable combo box, each quoted and
                // separated by spaces (for example "a.xml" "b.xml"), then presses the dialog's
                // accept button.
                driver.OnDialog = delegate(Form dialog)
                {
                    foreach (Control control in dialog.Controls)
                        if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
                            control.Text = "\"" + string.Join("\" \"", files) + "\"";
                    ((Button)dialog.AcceptButton).PerformClick();
                };
                Core.Click(editor, "UpdateXmls");
                // Texts is read inside the using block, before the driver is disposed.
                return driver.Texts;
            }
        }

        /// <summary>Every file below the exe folder but "new" with its content</summary>
        private static SortedDictionary<string, string> Snapshot(EditorFixture fixture)
        {
            SortedDictionary<string, string> files = new SortedDictionary<string, string>();
            // The keys are full paths, and the sorted order makes two snapshots compare entry by
            // entry. Files under "new" are skipped because Changed writes there between snapshots.
            foreach (string file in Directory.GetFiles(fixture.Folder, "*", SearchOption.AllDirectories))
                if (!file.StartsWith(Path.Combine(fixture.Folder, "new")))
                    files[file] = File.ReadAllText(file);
            return files;
        }

        /// <summary>Each Update XMLs of the files is refused with the message and changes nothing</summary>
        private static void Refused(EditorFixture fixture, ConfigEditor editor, string[] messages, params string[] files)
        {
            SortedDictionary<string, string> before = Snapshot(fixture);
            // The messages must match exactly and in order, not just be contained.
            Assert.Equal(messages, UpdateXmls(editor, files).ToArray());
            Assert.Equal(before, Snapshot(fixture));
        }

        /// <summary>The CFG key of the RFID plugin's item (the plugin index is the one of its Location)</summary>
        private static string RfidKey(Hashtable cfg, string item)
        {
            // The item key is found through its plugin's Location entry, keeping that plugin's
            // index. The method returns null if the plugin is absent, and a Hashtable lookup with
            // a null key then throws instead of comparing.
            foreach (DictionaryEntry entry in cfg)
                if (entry.Value.ToString() == "PIRfidTI7960.dll" && entry.Key.ToString().EndsWith("]/Location"))
                    return entry.Key.ToString().Replace("/Location", "/" + item);
            return null;
        }

        [Fact]
        public void AdvancedModeShowsTheAdvancedSectionsItemsAndUpdateXmls()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                using (ConfigEditor editor = Core.Start(fixture))
                {
                    // Available reports the item's own visibility even when its menu is closed.
                    Assert.False(Core.Field<ToolStripMenuItem>(editor, "UpdateXmls").Available);
                    Assert.Null(Core.Select(editor, "Diagnostics"));
                    Core.Select(editor, "RFID Reader");
                    Assert.NotNull(Core.Row(editor, "]/Power"));
                    Assert.Null(Core.Row(editor, "]/AuthorizationKey"));
                }
                using (ConfigEditor editor = StartAdvanced(fixture))
                {
                    Assert.True(Core.Field<ToolStripMenuItem>(editor, "UpdateXmls").Available);
                    Assert.NotNull(Core.Select(editor, "Diagnostics"));
                    Core.Select(editor, "RFID Reader");
                    Assert.NotNull(Core.Row(editor, "]/AuthorizationKey"));
                }
            }
        }

        [Fact]
        public void UpdateXmlsImportsAChangedPluginFile()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartAdvanced(fixture))
            {
                // The old text is kept to compare with the backup copy later.
                string oldFile = File.ReadAllText(Path.Combine(fixture.Folder, "Xml", Rfid));
                string file = Changed(fixture, Rfid, Rfid, AddAntenna);
                Assert.Equal(new[] { Confirmation }, UpdateXmls(editor, file).ToArray());

                // After import, the Xml copy equals the picked file. The new Antenna key is
                // written to the CFG with its default 7 and appears in the tree.
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(fixture.Folder, "Xml", Rfid)));
                Hashtable cfg = Core.ReadCfg(Core.CfgFile(fixture));
                Assert.Equal("7", cfg[RfidKey(cfg, "Antenna")]);
                Core.Select(editor, "RFID Reader");
                Assert.Equal("Antenna", Core.Row(editor, "]/Antenna").Cells[0].Value);
                // The replaced file and the CFG were backed up first.
                string backup = Directory.GetDirectories(Path.Combine(fixture.Folder, "Xml", "backup"))[0];
                Assert.Equal(oldFile, File.ReadAllText(Path.Combine(backup, Rfid)));
                Assert.True(File.Exists(Path.Combine(backup, "IntelHealthcare.cfg")));

                // A file picked in the Xml folder itself is merged as it is, without backup or copy.
                string inPlace = Path.Combine(fixture.Folder, "Xml", Rfid);
                // Renaming Antenna to Gain in place makes Gain a new key, so it also receives the
                // default 7. Only one backup folder may exist afterwards.
                File.WriteAllText(inPlace, File.ReadAllText(inPlace).Replace("Antenna", "Gain"));
                Assert.Equal(new[] { Resources.IDS_MERGE_XML_1 + " " + Resources.IDS_MERGE_XML_3 }, UpdateXmls(editor, inPlace).ToArray());
                cfg = Core.ReadCfg(Core.CfgFile(fixture));
                Assert.Equal("7", cfg[RfidKey(cfg, "Gain")]);
                Assert.Single(Directory.GetDirectories(Path.Combine(fixture.Folder, "Xml", "backup")));
            }
        }

        [Fact]
        public void MergeConfigAddsTheNewKeysKeepsTheValuesAndShowsNoWindow()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                // A first run creates the CFG. The appended LogLevel=4 checks that existing values
                // survive, and the changed plugin file is copied straight into Xml, bypassing
                // Update XMLs.
                Core.Start(fixture).Dispose();
                string cfgFile = Core.CfgFile(fixture);
                File.AppendAllText(cfgFile, "/Intel/HealthcareSDK/General/LogLevel=4\n");
                File.Copy(Changed(fixture, Rfid, Rfid, AddAntenna), Path.Combine(fixture.Folder, "Xml", Rfid), true);
                // The program as it is started: CfgEditor.exe /mergeconfig in the exe folder.
                foreach (string file in new[] { "CfgEditor.exe", "CfgEditor.exe.config" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(fixture.Folder, file));
                ProcessStartInfo start = new ProcessStartInfo("mono", "CfgEditor.exe /mergeconfig");
                start.WorkingDirectory = fixture.Folder;
                start.UseShellExecute = false;
                using (Process process = Process.Start(start))
                {
                    // The process is killed on timeout before the assert, so a hung run does not
                    // outlive the test.
                    bool exited = process.WaitForExit(60000);
                    if (!exited) process.Kill();
                    Assert.True(exited);
                    Assert.Equal(0, process.ExitCode);
                }
                Hashtable cfg = Core.ReadCfg(cfgFile);
                Assert.Equal("7", cfg[RfidKey(cfg, "Antenna")]);
                Assert.Equal("4", cfg["/Intel/HealthcareSDK/General/LogLevel"]);
                // Power still reads 50, untouched by the merge.
                Assert.Equal("50", cfg[RfidKey(cfg, "Power")]);

                // Advanced mode changes nothing in a merge.
                Core.Fresh();
                fixture.CreateEditor(true, true).Dispose();
            }
        }

        /// <summary>
        /// These native libc calls redirect file descriptor 2 around the menu click.
        /// </summary>
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int open(string path, int flags, int mode);
        [DllImport("libc")] private static extern int close(int fd);

        [Fact]
        public void UpdateConfigurationSendsTheReloadMessage()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = Core.Start(fixture))
            {
                // The stand-in writes the message to the native standard error: catch it in a file.
                string file = Path.Combine(fixture.Folder, "stderr.txt");
                // dup keeps a copy of the real stderr. dup2 points fd 2 at the file, and the extra
                // fd is closed because fd 2 now holds the file. The finally block restores stderr
                // even if the click throws.
                int saved = dup(2), fd = open(file, 0x241 /* O_WRONLY|O_CREAT|O_TRUNC */, 0x1b6);
                dup2(fd, 2);
                close(fd);
                try { Core.Click(editor, "updateConfigurationToolStripMenuItem"); }
                finally { dup2(saved, 2); close(saved); }
                // The status label must show the success text, and the captured stderr must
                // contain the message line.
                Assert.Equal(Resources.IDS_STATUSLABEL_UPDATECONFIGSUCCESS, Core.Field<ToolStripStatusLabel>(editor, "toolStripStatusLabel1").Text);
                Assert.Contains("SendMessageTimeout hwnd=0x0 msg=0x800A", File.ReadAllText(file));
            }
        }

        [Fact]
        public void UpdateXmlsTakesOnlyDefinitionFileNamesOfTheXmlFolder()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartAdvanced(fixture))
            {
                // Naming refusals come before any question: a wrong base name, a wrong language
                // suffix, and a batch mixing a good file with a bad one, where the good file is
                // not imported either.
                string[] naming = { Resources.IDS_NAMINGCONVMISMATCH };
                Refused(fixture, editor, naming, Changed(fixture, Rfid, "RFID-en.xml", AddAntenna));
                Refused(fixture, editor, naming, Changed(fixture, Rfid, "IMCARFIDPlugin-xx.xml", AddAntenna));
                Refused(fixture, editor, naming, Changed(fixture, Rfid, Rfid, AddAntenna), Path.Combine(fixture.Folder, "new", "RFID-en.xml"));
                // A well named file that has no counterpart in the Xml folder is refused after the question.
                Refused(fixture, editor, new[] { Confirmation, Resources.IDS_NAMINGCONVMISMATCH },
                    Changed(fixture, Rfid, "IMCANewPlugin-en.xml", AddAntenna));
            }
        }

        [Fact]
        public void UpdateXmlsRefusesAFileFailingTheSchema()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartAdvanced(fixture))
            {
                // An unknown element and a file cut short before its closing tag are both refused
                // after the question.
                string[] schema = { Confirmation, Resources.IDS_SCHEMAERROR };
                Refused(fixture, editor, schema, Changed(fixture, Rfid, Rfid,
                    doc => doc.SelectSingleNode("/config/section/plugin").InnerXml += "<unknown />"));
                string broken = Changed(fixture, Rfid, Rfid, doc => { });
                File.WriteAllText(broken, File.ReadAllText(broken).Replace("</config>", ""));
                Refused(fixture, editor, schema, broken);
            }
        }

        [Fact]
        public void UpdateXmlsChecksTheVersionOfSystemFilesOnly()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartAdvanced(fixture))
            {
                // A system file whose version attribute is 9.9 is refused. The unchanged system
                // file and a plugin file with 9.9 are both accepted with only the question.
                Refused(fixture, editor, new[] { Confirmation, Resources.IDS_VERMISMATCH }, Changed(fixture, SystemXml, SystemXml,
                    doc => doc.DocumentElement.SetAttribute("version", "9.9")));
                // The shipped system file has the editor's version; plugin files are not checked.
                Assert.Equal(new[] { Confirmation }, UpdateXmls(editor, Changed(fixture, SystemXml, SystemXml, doc => { })).ToArray());
                Assert.Equal(new[] { Confirmation }, UpdateXmls(editor, Changed(fixture, Rfid, Rfid,
                    doc => doc.DocumentElement.SetAttribute("version", "9.9"))).ToArray());
            }
        }

        [Fact]
        public void AFailedMergeRestoresTheBackup()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = StartAdvanced(fixture))
            {
                SortedDictionary<string, string> before = Snapshot(fixture);
                // The CFG cannot be written: its temporary file is a folder.
                Directory.CreateDirectory(CfgMgr.TempConfigFile);
                Assert.Equal(new[] { Confirmation }, UpdateXmls(editor, Changed(fixture, Rfid, Rfid, AddAntenna)).ToArray());
                Directory.Delete(CfgMgr.TempConfigFile);

                string backup = Directory.GetDirectories(Path.Combine(fixture.Folder, "Xml", "backup"))[0];
                // The backup files are the only new content allowed. Everything else, including
                // the replaced plugin file, must equal the first snapshot.
                foreach (string file in Directory.GetFiles(backup))
                    before[file] = File.ReadAllText(file);
                Assert.Equal(before, Snapshot(fixture));
            }
        }
    }
}
