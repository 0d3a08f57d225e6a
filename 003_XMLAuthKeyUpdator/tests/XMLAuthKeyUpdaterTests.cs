/*
 * Runs XMLAuthKeyUpdater.Main against plugin XML files written into a fresh temporary folder, then
 * reads the files back to check which items changed. Each test instance makes that folder the
 * current directory, so the files written there are the ones Main is run against. Write builds a
 * config of one section per dll name, and Value reads an item's default by plugin position and
 * key.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;
using XMLAuthKeyUpdator;

namespace XMLAuthKeyUpdator.Tests
{
	/// <summary>
	/// Runs XMLAuthKeyUpdater.Main in a temporary working folder of plugin definition files.
	/// </summary>
	public class XMLAuthKeyUpdaterTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
		/// folder.
		/// </summary>
		private readonly string mFolder = Path.Combine(Path.GetTempPath(), "akupd-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Captured before the constructor changes it, so Dispose can restore it.
		/// </summary>
		private readonly string mOldDir = Directory.GetCurrentDirectory();

		public XMLAuthKeyUpdaterTests()
		{
			Directory.CreateDirectory(mFolder);
			Directory.SetCurrentDirectory(mFolder);
		}

		public void Dispose()
		{
			// Restored before the delete so the folder is no longer the current directory when it
			// is removed.
			Directory.SetCurrentDirectory(mOldDir);
			// Recursive delete also removes the XML files the test wrote.
			Directory.Delete(mFolder, true);
		}

		private static string Item(string key, string value)
		{
			// Key and value are joined without escaping, so callers pass plain text only.
			return "<item key=\"" + key + "\"><name>" + key + "</name><default>" + value + "</default></item>";
		}

		private static string Plugin(string dll)
		{
			// For "A.dll" this gives both locations "A.dll", both keys "0" and a key type of "1".
			return "<section><name>" + dll + "</name><plugin>" +
				Item("Location", dll) + Item("Locationx64", dll) +
				Item("AuthorizationKey", "0") + Item("AuthorizationKeyx64", "0") +
				Item("AuthorizationKeyType", "1") + "</plugin></section>";
		}

		private void Write(string file, params string[] dlls)
		{
			// Write("a.xml", "A.dll", "B.dll") puts A.dll at plugin index 0 and B.dll at index 1.
			File.WriteAllText(Path.Combine(mFolder, file), "<config>" + string.Concat(Array.ConvertAll(dlls, Plugin)) + "</config>");
		}

		private string Value(string file, int plugin, string key)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(mFolder, file));
			// The index counts plugin elements in document order.
			return doc.SelectNodes("config/section/plugin")[plugin].SelectSingleNode("item[@key='" + key + "']/default").InnerText;
		}

		private static int Run(params string[] args)
		{
			return XMLAuthKeyUpdater.Main(args);
		}

		[Fact]
		public void KeyAndDllRewriteThe32BitKeyOfTheMatchingPlugin()
		{
			Write("IMCABarcodePlugin-en.xml", "Barcode.dll");
			Write("IMCARfidPlugin-en.xml", "Rfid.dll");

			// Success returns 0, and the key is stored in lower case: "1A2B" becomes "1a2b".
			Assert.Equal(0, Run("/Key:1A2B", "/dll:Barcode.dll", "/Type:1"));

			Assert.Equal("1a2b", Value("IMCABarcodePlugin-en.xml", 0, "AuthorizationKey"));
			Assert.Equal("0", Value("IMCABarcodePlugin-en.xml", 0, "AuthorizationKeyx64"));
			Assert.Equal("1", Value("IMCABarcodePlugin-en.xml", 0, "AuthorizationKeyType"));
			Assert.Equal("0", Value("IMCARfidPlugin-en.xml", 0, "AuthorizationKey"));
		}

		[Fact]
		public void BitnessSelectsLocationAndKeyItems()
		{
			Write("a.xml", "A.dll");
			Run("/Key:FF", "/dll:A.dll", "/Bitness:64", "/Type:2");
			Assert.Equal("0", Value("a.xml", 0, "AuthorizationKey"));
			Assert.Equal("ff", Value("a.xml", 0, "AuthorizationKeyx64"));
			Assert.Equal("2", Value("a.xml", 0, "AuthorizationKeyType"));

			// Another bitness matches the x64 location but names no key item.
			Write("a.xml", "A.dll");
			Run("/Key:FF", "/dll:A.dll", "/Bitness:16", "/Type:2");
			Assert.Equal("0", Value("a.xml", 0, "AuthorizationKey"));
			Assert.Equal("0", Value("a.xml", 0, "AuthorizationKeyx64"));
			Assert.Equal("2", Value("a.xml", 0, "AuthorizationKeyType"));
		}

		[Fact]
		public void ZeroKeyAndOtherTypesLeaveWhatTheyDoNotName()
		{
			Write("a.xml", "A.dll");
			// With no /Key or /Type, the key stays "0" yet the type changes from "1" to "2".
			Run("/dll:A.dll");
			Assert.Equal("0", Value("a.xml", 0, "AuthorizationKey"));
			Assert.Equal("2", Value("a.xml", 0, "AuthorizationKeyType"));

			// Type 7 is not written, so the type keeps the "2" from the previous run.
			Run("/Key:10", "/dll:A.dll", "/Type:7");
			Assert.Equal("10", Value("a.xml", 0, "AuthorizationKey"));
			Assert.Equal("2", Value("a.xml", 0, "AuthorizationKeyType"));
		}

		[Fact]
		public void AllDllsUpdatesEveryPluginAndANonMatchingPluginStays()
		{
			Write("a.xml", "A.dll", "B.dll");
			Run("/Key:AB", "/dll:A.dll");
			Assert.Equal("ab", Value("a.xml", 0, "AuthorizationKey"));
			Assert.Equal("0", Value("a.xml", 1, "AuthorizationKey"));

			// A bare "*.dll" argument selects every plugin in the file.
			Run("/Key:CD", "*.dll");
			Assert.Equal("cd", Value("a.xml", 0, "AuthorizationKey"));
			Assert.Equal("cd", Value("a.xml", 1, "AuthorizationKey"));
		}

		[Fact]
		public void MalformedFileEndsTheRunWithItsMessage()
		{
			// The root and section are never closed, so the file cannot be parsed.
			File.WriteAllText(Path.Combine(mFolder, "a.xml"), "<config><section>");
			StringWriter output = new StringWriter();
			TextWriter oldOut = Console.Out;
			Console.SetOut(output);
			try
			{
				Assert.Equal(1, Run("/Key:1", "*.dll"));
			}
			finally
			{
				// Restored in finally so a failed assertion does not leave later tests writing to
				// the captured output.
				Console.SetOut(oldOut);
			}
			Assert.NotEqual(string.Empty, output.ToString().Trim());
		}
	}
}
