using System;
using System.Globalization;
using System.IO;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Shared test setup: a temporary exe folder holding a copy of the definition files (the
    /// Xml folder beside the test assembly), with ConfigEditor.strCurrentExePath and the
    /// current directory pointed at it, and Resources.Culture set as Main sets it.
    /// Dispose restores the current directory and deletes the folder.
    /// </summary>
    public sealed class EditorFixture : IDisposable
    {
        private readonly string mOldCurrentDir;

        /// <summary>The temporary exe folder</summary>
        public string Folder { get; private set; }

        public EditorFixture()
        {
            Resources.Culture = new CultureInfo("en");
            Folder = Path.Combine(Path.GetTempPath(), "CfgEditorTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml");
            if (Directory.Exists(xml))
                CopyFolder(xml, Path.Combine(Folder, "Xml"));
            ConfigEditor.strCurrentExePath = Folder;
            mOldCurrentDir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Folder);
        }

        /// <summary>
        /// Builds the form the way Main builds it
        /// </summary>
        public ConfigEditor CreateEditor(bool advanced = false, bool mergeConfig = false)
        {
            return new ConfigEditor(advanced, mergeConfig);
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(mOldCurrentDir);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
