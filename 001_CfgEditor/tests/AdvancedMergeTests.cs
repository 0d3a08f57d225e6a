using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace CfgEditor.Tests
{
    /// <summary>
    /// Advanced mode with Update XMLs, the merge-config mode and Update configuration
    /// </summary>
    public class AdvancedMergeTests
    {
        [DllImport("libc")] private static extern int dup(int fd);
        [DllImport("libc")] private static extern int dup2(int fd, int fd2);
        [DllImport("libc")] private static extern int open(string path, int flags, int mode);
        [DllImport("libc")] private static extern int close(int fd);

        /// <summary>Runs the action with the native standard error sent to a file; returns what was written</summary>
        private static string NativeStderr(Action action)
        {
            string file = Path.GetTempFileName();
            int saved = dup(2), fd = open(file, 0x241 /* O_WRONLY|O_CREAT|O_TRUNC */, 0x1b6);
            dup2(fd, 2);
            close(fd);
            try { action(); }
            finally { dup2(saved, 2); close(saved); }
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        private static ToolStripItem MenuItem(ConfigEditor editor, string name)
        {
            MenuStrip menu = (MenuStrip)editor.Controls.Find("menuStrip1", true)[0];
            foreach (ToolStripMenuItem top in menu.Items)
                if (top.DropDownItems.ContainsKey(name)) return top.DropDownItems[name];
            return null;
        }

        private static string StatusText(ConfigEditor editor)
        {
            return ((StatusStrip)editor.Controls.Find("statusStrip1", true)[0]).Items[0].Text;
        }

        [Fact]
        public void UpdateConfigurationSendsTheReloadMessage()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = fixture.CreateEditor())
            {
                string err = NativeStderr(() => MenuItem(editor, "updateConfigurationToolStripMenuItem").PerformClick());
                Assert.Equal(Resources.IDS_STATUSLABEL_UPDATECONFIGSUCCESS, StatusText(editor));
                Assert.Contains("SendMessageTimeout hwnd=0x0 msg=0x800A", err);
            }
        }
    }
}
