/*
 * Drives MainForm through its controls, as a user would, on maps written by TestMap, and relies on
 * the event handlers running when properties are set in code. Controls are found by type because
 * the form has one of each kind except buttons, which are found by their text. The mesh test runs
 * a Forms timer inside the viewer's message loop to close it, since ViewMesh returns only then.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace Bsp_Scenery_Placer.Tests
{
    public class MainFormTests
    {
        static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            form.OpenMap(TestMap.Write());
            return form;
        }

        static T Control<T>(MainForm form)
        {
            // Single throws on none or on several; there are two buttons, so one is picked by its
            // text below.
            return form.Controls.OfType<T>().Single();
        }

        [Fact]
        public void OpeningAMapFillsTheTreeAndASecondReplacesIt()
        {
            using (MainForm form = Open())
            {
                // A second open on the same form still leaves a single root, so the tree is
                // replaced and not appended to.
                form.OpenMap(TestMap.Write());
                TreeNode root = Control<TreeView>(form).Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Map(test)", root.Text);
                Assert.Equal(new[] { "[bitm]", "[shad]" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "a\\one", "a\\two" }, root.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void SelectingAClassThenAPathShowsItsDependenciesThenReflexives()
        {
            using (MainForm form = Open())
            {
                TreeView tree = Control<TreeView>(form);
                // Picking [shad] before [bitm] shows that the list box is cleared between class
                // selections, since "b\three" is absent below.
                tree.SelectedNode = tree.Nodes[0].Nodes[1];
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                ListBox list = Control<ListBox>(form);
                Assert.Equal(new[] { "a\\one", "a\\two" }, list.Items.Cast<string>());

                // This runs the scan with combo index 0, which is kind 1. The null dependency's
                // class "dahs" shows reversed, as "shad".
                list.SelectedIndex = 0;
                ListView view = Control<ListView>(form);
                Assert.Equal(new[] { "bitm  -  a\\two", "shad  -  Null" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Index 2 is kind 3, the reflexives.
                Control<ComboBox>(form).SelectedIndex = 2;
                Assert.Equal("Location: 0x410 Count: 2 Translation: 0x420", view.Items.Cast<ListViewItem>().Single().Text);
            }
        }

        [Fact]
        public void StringIdButtonShowsTheName()
        {
            using (MainForm form = Open())
            {
                Control<TextBox>(form).Text = "4";
                form.Controls.OfType<Button>().Single(b => b.Text == "String ID").PerformClick();
                Assert.Equal("shotgun".PadRight(24, '\0'), Control<Label>(form).Text);
            }
        }

        [Fact]
        public void ViewMeshOpensVertsWithTheFileColumnsAndReadsTheTextureOnce()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "texture.bmp"), @"C:\texture.bmp", true);
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "0 0 0 0 0 0 0 1", "1 0 0 1 0 0 0 1", "0 1 0.5 0 1 0 0 -1" });
            // A Forms timer ticks on the UI thread, so it runs while ViewMesh blocks in the
            // viewer's message loop.
            Timer timer = new Timer { Interval = 500 };
            int ticks = 0;
            timer.Tick += (sender, e) =>
            {
                // The texture is read once, so the viewer goes on drawing after the file is gone.
                if (++ticks == 1)
                {
                    File.Delete(@"C:\texture.bmp");
                    return;
                }
                timer.Stop();
                Application.OpenForms.OfType<Verts>().Single().Close();
            };
            timer.Start();

            Verts verts = MainForm.ViewMesh(path);
            timer.Stop();

            // The first tick deletes the texture and the second closes the viewer; exactly two
            // ticks means ViewMesh returned only at the close.
            Assert.Equal(2, ticks);

            // The decimal columns come back as float arrays in file order: x is the first field
            // and nz the eighth.
            Assert.Equal(new[] { 0f, 1f, 0f }, verts.x);
            Assert.Equal(new[] { 0f, 0f, 0.5f }, verts.z);
            Assert.Equal(new[] { 0f, 1f, 0f }, verts.u);
            Assert.Equal(new[] { 1f, 1f, -1f }, verts.nz);
            // The averages are column means, (0 + 1 + 0) / 3 for x and (0 + 0 + 0.5) / 3 for z,
            // compared to 5 decimal places.
            Assert.Equal(1f / 3, verts.avx, 5);
            Assert.Equal(1f / 3, verts.avy, 5);
            Assert.Equal(0.5f / 3, verts.avz, 5);
        }
    }
}
