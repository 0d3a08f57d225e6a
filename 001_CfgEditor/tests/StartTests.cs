/*
 * Starts the editor from an EditorFixture and checks its first state: the tree control holds the
 * root node, the static grid wrapper is dataGridView1, and the form shows and closes.
 */
using System.Windows.Forms;
using Xunit;

namespace CfgEditor.Tests
{
    public class StartTests
    {
        [Fact]
        public void EditorStartsWithItsTree()
        {
            using (EditorFixture fixture = new EditorFixture())
            using (ConfigEditor editor = fixture.CreateEditor())
            {
                TreeView tree = null;
                // Find with true also searches nested controls, so the tree is found wherever the
                // designer placed it; if several match, the last one is kept.
                foreach (Control c in editor.Controls.Find("treeView1", true))
                    tree = c as TreeView;
                Assert.NotNull(tree);
                Assert.Equal(Resources.IDS_TREEROOT, tree.Nodes[0].Text);
                Assert.Same(editor.dataGridView1, ConfigEditor.dgvWrapperControl);
                editor.Show();
                Assert.True(editor.Visible);
                editor.Close();
            }
        }
    }
}
