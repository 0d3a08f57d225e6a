/*
 * Checks the rules under the editor's jobs by calling CfgMgr, XMLMgr and Misc.Validate directly
 * rather than through the form. Each test builds an EditorFixture and calls Core.Fresh, because
 * both managers keep their data in statics such as CfgMgr.CfgData and the cached system document.
 * The CFG store tests write small files at CfgMgr.ConfigFile and read the results back with
 * Core.ReadCfg; the definition tests query the merged XML that getXMLNode returns. The last test
 * loads the shipped XML straight from the output folder and needs no fixture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// The rules of CfgMgr, XMLMgr and Misc.Validate that the editor's jobs rest on.
    /// </summary>
    public class CoreRulesTests
    {
        /// <summary>
        /// Key prefix of the General section, joined with item names in the default and merge
        /// checks.
        /// </summary>
        private const string General = "/Intel/HealthcareSDK/General/";

        private static XmlNode Item(string key)
        {
            // Finds a definition item by its key attribute anywhere in the merged document; the
            // key goes inside single quotes, so it must not contain one.
            return XMLMgr.getXMLMgr().getXMLNode().SelectSingleNode("//item[@key='" + key + "']");
        }

        [Fact]
        public void CfgStoreReadsUpdatesRemovesAndKeepsTheLastKnownGood()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                CfgMgr cfg = new CfgMgr();
                Assert.False(cfg.CFGFileExists);
                // The lines cover a value that holds '=' signs itself, a line with no separator
                // and a padded key; only three entries come out of them.
                File.WriteAllLines(CfgMgr.ConfigFile, new[] { "A/B= x = y", "no separator", " A/C =1", "A/D=2" });
                Assert.True(cfg.CFGFileExists);
                Assert.False(cfg.IsLastKnownSettingExists());

                cfg.OpenConfigFile();
                // Only the first '=' splits a line and the value keeps its spaces, while the line
                // without '=' is dropped.
                Assert.Equal(" x = y", CfgMgr.CfgData["A/B"]);
                Assert.Equal(3, CfgMgr.CfgData.Count);
                // The update key's trailing space is trimmed, so it replaces A/C; A/E is added and
                // A/D removed.
                cfg.UpdateConfig(new Hashtable { { "A/C ", "3" }, { "A/E", "4" } }, new ArrayList { "A/D" });
                // Closing writes the CFG, removes the temp file and keeps the file as it was
                // before as the last known good, which still holds A/D=2.
                cfg.CloseConfigFile(false);
                Assert.False(File.Exists(CfgMgr.TempConfigFile));
                Hashtable saved = Core.ReadCfg(CfgMgr.ConfigFile);
                Assert.Equal(new Hashtable { { "A/B", " x = y" }, { "A/C", "3" }, { "A/E", "4" } }, saved);
                Assert.Equal("2", Core.ReadCfg(CfgMgr.LastKnownGoodFile)["A/D"]);
                Assert.StartsWith("IntelHealthcare_", Path.GetFileName(CfgMgr.LastKnownGoodFile));
                Assert.True(cfg.IsLastKnownSettingExists());

                // GetCfgData reloads, from the last known good file while that restore runs.
                ConfigEditor.blnLastSettingClicked = true;
                cfg.GetCfgData();
                // The flag is a shared static, so it is cleared before any assert can fail and
                // leave it set for later tests.
                ConfigEditor.blnLastSettingClicked = false;
                Assert.Equal("2", CfgMgr.CfgData["A/D"]);
                Assert.False(CfgMgr.CfgData.ContainsKey("A/E"));
                Hashtable copy = new Hashtable();
                // ReadConfig here still returns the last known good contents, with A/C at 1, while
                // GetCfgData with the flag cleared reads the CFG again, where A/C is 3.
                cfg.ReadConfig(ref copy);
                Assert.Equal("1", copy["A/C"]);
                cfg.GetCfgData();
                Assert.Equal("3", CfgMgr.CfgData["A/C"]);
            }
        }

        [Fact]
        public void ReadPartialkeyTakesTheIndexedFamilyAndTheUnindexedFirstEntry()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                // Lines around the prefix A/B: indexed entries, an unindexed family and a
                // look-alike A/BX.
                File.WriteAllLines(CfgMgr.ConfigFile, new[] { "A/B[0]/C=0", "A/B[1]=1", "A/B/C=u", "A/BX/C=no", "A/B[1]/D=cfg" });
                Hashtable data = new Hashtable { { "A/B[1]/D", "pending" } };
                // With an empty third argument only A/B and its [n] entries are taken, and a key
                // already in the table keeps its pending value over the CFG's.
                new CfgMgr().ReadPartialkey(ref data, "A/B", "");
                Assert.Equal(new Hashtable { { "A/B[0]/C", "0" }, { "A/B[1]", "1" }, { "A/B[1]/D", "pending" } }, data);
                // Passing A/B/ as the third argument also takes the unindexed family, while A/BX/C
                // matches neither prefix.
                new CfgMgr().ReadPartialkey(ref data, "A/B", "A/B/");
                Assert.Equal("u", data["A/B/C"]);
                Assert.False(data.ContainsKey("A/BX/C"));
            }
        }

        [Fact]
        public void DefinitionsMergePluginFilesAndFallBackToEnglish()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                // The definitions are loaded once under German culture and the culture is set back
                // at once; the asserts show the load still succeeds through the English files.
                Resources.Culture = new CultureInfo("de");
                XmlNode root = XMLMgr.getXMLMgr().getXMLNode();
                Resources.Culture = new CultureInfo("en");
                Assert.Equal("config", root.Name);
                Assert.Equal(4, root.SelectNodes("section[plugin]").Count);
                // getXMLNode returns the cached root, the same object on every call.
                Assert.Same(root, XMLMgr.getXMLMgr().getXMLNode());

                // With the Xml folder deleted and the cache cleared, loading finds no definitions
                // and returns null.
                Directory.Delete(Path.Combine(fixture.Folder, "Xml"), true);
                Core.Fresh();
                Assert.Null(XMLMgr.getXMLMgr().getXMLNode());
            }
        }

        [Fact]
        public void TemplatesAreCopiesInTheirContainerAndSectionsFollowTheTreePath()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                XMLMgr xml = XMLMgr.getXMLMgr();
                XmlNode template = xml.GetTemplateNode("DefaultHandler", false);
                Assert.Equal("section", template.Name);
                Assert.Equal("DefaultHandler", template.ParentNode.Attributes["name"].Value);
                // GetTemplateNode hands out a copy, so changing it leaves the keybase of the next
                // copy as it was.
                template["configgroup"]["keybase"].InnerText = "changed";
                Assert.Equal("/Intel/HealthcareSDK/ToolTray/DefaultHandler[...]/HandlerList/",
                    xml.GetTemplateNode("DefaultHandler", false)["configgroup"]["keybase"].InnerText);
                // With true the call returns just the template's key base.
                Assert.Equal("/Intel/HealthcareSDK/ToolTray/DefaultHandler[...]/", xml.GetTemplateNode("DefaultHandler", true).InnerText);
                Assert.Equal("/Intel/HealthcareSDK/ToolTray/DefaultHandler/Application[...]/", xml.GetTemplateNode("DefaultHandleApplication", true).InnerText);
                Assert.Null(xml.GetTemplateNode("NoSuchTemplate", false));

                // Section paths are tree paths joined by backslashes, starting with the root
                // node's text.
                string rootText = Resources.IDS_TREEROOT;
                Assert.Equal("Display", xml.GetSectionNode(rootText + "\\ToolTray\\Display")["name"].InnerText);
                XmlNode loopback = xml.GetSectionNode(rootText + "\\Loopback");
                // Loopback comes from a container named LoopbackData and is an indexed section
                // whose name ends in [...].
                Assert.Equal("LoopbackData", loopback.ParentNode.Attributes["name"].Value);
                Assert.Equal("Port[...]", loopback["name"].InnerText);
                Assert.NotNull(loopback["configgroup"]);
                Assert.Null(xml.GetSectionNode(rootText + "\\Nothing"));

                // Static maps built from the definitions link template names, indexes and device
                // prefixes in both directions.
                Assert.Equal("1", XMLMgr.mTemplateNameIndexData["BarcodeDefaultHandler"]);
                Assert.Equal("MedAppADefaultActionExe", XMLMgr.mIndexTemplateNameData["4"]);
                Assert.Equal("BC-", XMLMgr.mindexDeviceData["1"]);
            }
        }

        [Fact]
        public void ItemTypesDefaultsDescriptionsAndRanges()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                XMLMgr xml = XMLMgr.getXMLMgr();
                Assert.Equal(ITEM_TYPE.INTEGER, xml.GetITEMType(Item("LogLevel")));
                Assert.Equal(ITEM_TYPE.COMPORT, xml.GetITEMType(Item("SerialPortNumber")));
                Assert.Equal(ITEM_TYPE.RANGEPAIR, xml.GetITEMType(Item("WorkHours")));
                // A null item is UNKNOWN, and an item with no type attribute counts as STRING.
                Assert.Equal(ITEM_TYPE.UNKNOWN, xml.GetITEMType(null));
                XmlNode untyped = Item("LogLevel").CloneNode(true);
                untyped.Attributes.RemoveNamedItem("type");
                Assert.Equal(ITEM_TYPE.STRING, xml.GetITEMType(untyped));
                // Every type but UNKNOWN is used by at least one shipped item, so each check in
                // Validate can be reached from real definitions.
                foreach (string type in Enum.GetNames(typeof(ITEM_TYPE)))
                    if (type != "UNKNOWN")
                        Assert.NotNull(xml.getXMLNode().SelectSingleNode("//item[@type='" + type + "']"));

                Assert.Equal("2", xml.GetItemDefaultValue(Item("LogLevel")));
                Assert.Equal(Resources.IDS_DEFAULTUNAVAIL, xml.GetItemDefaultValue(null));
                Assert.StartsWith("Amount of detail", xml.GetItemDescription(Item("LogLevel")));
                // A node with no description, here the copied item's range child, yields the
                // unavailable text.
                Assert.Equal(Resources.IDS_DESCUNAVAIL, xml.GetItemDescription(untyped.SelectSingleNode("range")));
                long min, max;
                // Ranges come back as longs: ProxyPort's is 1 to 65535, and an item without a
                // range gets the whole long span.
                xml.GetMinMaxValue(Item("ProxyPort"), out min, out max);
                Assert.Equal(1, min);
                Assert.Equal(65535, max);
                xml.GetMinMaxValue(Item("ServiceName"), out min, out max);
                Assert.Equal(long.MinValue, min);
                Assert.Equal(long.MaxValue, max);

                string error;
                // Validate checks the value against the item's type and range: 5 is the top of
                // LogLevel's range and passes with an empty error, 6 fails with the range text and
                // "two" fails as not a number.
                Assert.True(Misc.Validate(Item("LogLevel"), "5", "k", out error));
                Assert.Equal("", error);
                Assert.False(Misc.Validate(Item("LogLevel"), "6", "k", out error));
                Assert.Equal(Resources.IDS_ERROR_RANGE, error);
                Assert.False(Misc.Validate(Item("LogLevel"), "two", "k", out error));
                // PollInterval takes a decimal but not a word, and an empty string item passes.
                Assert.True(Misc.Validate(Item("PollInterval"), "0.25", "k", out error));
                Assert.False(Misc.Validate(Item("PollInterval"), "fast", "k", out error));
                Assert.True(Misc.Validate(Item("ServiceName"), "", "k", out error));

                // Friendly names come back as AddValue entries, one for each plugin matching the
                // given name.
                ArrayList names = xml.GetPluginsFriendlyNames("RFID");
                Assert.Single(names);
                Assert.Equal("RFID Reader", ((AddValue)names[0]).Value);
            }
        }

        [Fact]
        public void DefaultsCoverSectionsIndexedEntriesAndPluginsButNotTheVersion()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                XMLMgr xml = XMLMgr.getXMLMgr();
                // GetDefaultValue maps full keys to ItemValue entries and keeps the same table in
                // mDefaultValues.
                Hashtable defaults = xml.GetDefaultValue();
                Assert.Equal("8080", ((ItemValue)defaults[General + "ProxyPort"]).DefaultValue);
                // Indexed sections get defaults for index 0 only, while fixed entries such as
                // ButtonType[1] and plugin keys under their index are included; the version key is
                // left out.
                Assert.Equal("100", ((ItemValue)defaults["/Intel/HealthcareSDK/Loopback/Port[0]/Delay"]).DefaultValue);
                Assert.False(defaults.ContainsKey("/Intel/HealthcareSDK/Loopback/Port[1]/Delay"));
                Assert.True(defaults.ContainsKey("/Intel/HealthcareSDK/ToolTray/DefaultHandler/HandlerList/ButtonType[1]"));
                Assert.True(defaults.ContainsKey("/Intel/HealthcareSDK/Plugins/Plugin[3]/Power"));
                Assert.False(defaults.ContainsKey(XMLMgr.VERSIONKEY));
                Assert.Equal(defaults.Count, XMLMgr.mDefaultValues.Count);

                // Plugins keep their index in the CFG; one that is not there is new and comes after.
                File.WriteAllLines(CfgMgr.ConfigFile, new[] { "/Intel/HealthcareSDK/Plugins/Plugin[5]/Location=PIRfidTI7960.dll" });
                XmlNode rfid = xml.getXMLNode().SelectSingleNode("section[name='RFID Reader']");
                XmlNode camera = xml.getXMLNode().SelectSingleNode("section[name='Camera']");
                bool isNew;
                // Worked case: RFID is found at 5, keeps that index and is not new; the camera
                // gets 6, one past the highest, and is new.
                Assert.Equal(5, xml.GetPlugInIndex(rfid, out isNew));
                Assert.False(isNew);
                Assert.Equal(6, xml.GetPlugInIndex(camera, out isNew));
                Assert.True(isNew);
                Hashtable section = new Hashtable();
                // ReadSection writes the section's defaults under Plugin[6] into the table passed
                // in.
                xml.ReadSection(camera, 6, ref section);
                Assert.Equal("PICameraDS9.dll", section["/Intel/HealthcareSDK/Plugins/Plugin[6]/Location"]);
                Assert.Equal("0", section["/Intel/HealthcareSDK/Plugins/Plugin[6]/CA-EnablePortraitMode"]);
                // The barcode section has exactly one device configuration node.
                Assert.Equal(1, xml.GetDevicePlugConfigNode(xml.getXMLNode().SelectSingleNode("section[name='Barcode Scanner']")).Count);
            }
        }

        [Fact]
        public void MergeAddsNewDefinitionsAndKeepsValues()
        {
            using (EditorFixture fixture = new EditorFixture())
            {
                Core.Fresh();
                XMLMgr xml = XMLMgr.getXMLMgr();
                // CreateConfig writes the defaults, including version 1.0.
                xml.CreateConfig();
                Assert.Equal("1.0", Core.ReadCfg(CfgMgr.ConfigFile)[XMLMgr.VERSIONKEY]);
                // A user value and a key that no definition knows are appended, then the RFID
                // definition gains an Added item.
                File.AppendAllText(CfgMgr.ConfigFile, General + "LogLevel=4\nOwn/Key=kept\n");
                string plugin = Path.Combine(fixture.Folder, "Xml", "IMCARFIDPlugin-en.xml");
                File.WriteAllText(plugin, File.ReadAllText(plugin).Replace("</plugin>",
                    "<item key=\"Added\"><default>new</default></item></plugin>"));

                // Clearing the cached document makes Merge load the changed plugin file.
                xml.mSystemXmlDoc = null;
                xml.Merge();
                Hashtable cfg = Core.ReadCfg(CfgMgr.ConfigFile);
                // Merge adds the new item with its default under the RFID plugin's index 3, and
                // keeps the user value, the foreign key and the version.
                Assert.Equal("new", cfg["/Intel/HealthcareSDK/Plugins/Plugin[3]/Added"]);
                Assert.Equal("4", cfg[General + "LogLevel"]);
                Assert.Equal("kept", cfg["Own/Key"]);
                Assert.Equal("1.0", cfg[XMLMgr.VERSIONKEY]);
            }
        }

        [Fact]
        public void ShippedDefinitionsPassTheSchemaAndTheVersionCheck()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml");
#pragma warning disable 618
            // XmlSchemaCollection is obsolete, so warning 618 is silenced around its use.
            XmlSchemaCollection schemas = new XmlSchemaCollection();
            schemas.Add(null, Path.Combine(folder, "Schema", "ConfigSchema.xsd"));
            // Five English definition files ship, and each must validate against ConfigSchema.xsd.
            string[] files = Directory.GetFiles(folder, "IMCA*-en.xml");
            Assert.Equal(5, files.Length);
            foreach (string file in files)
                Assert.True(ConfigEditor.VerifySchemaDefinition(file, schemas), file);
            string broken = Path.GetTempFileName();
            // Renaming the default elements breaks the schema, so the check must fail on this
            // copy.
            File.WriteAllText(broken, File.ReadAllText(files[0]).Replace("<default>", "<dflt>").Replace("</default>", "</dflt>"));
            Assert.False(ConfigEditor.VerifySchemaDefinition(broken, schemas));
            File.Delete(broken);
#pragma warning restore 618

            XmlDocument system = new XmlDocument();
            system.Load(Path.Combine(folder, "IMCASystem-en.xml"));
            Version version = typeof(ConfigEditor).Assembly.GetName().Version;
            // The system definition's version attribute must equal the assembly's major.minor, the
            // same form as the CFG's version key.
            Assert.Equal(version.Major + "." + version.Minor, system.DocumentElement.Attributes["version"].Value);
        }
    }
}
