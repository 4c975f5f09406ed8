/*
 * A Windows Forms window for browsing the tags of one map file and for viewing a vertex text file.
 * OpenMap puts a newly loaded Halo2Map in map and rebuilds the tree. Picking the root or a class
 * node fills the list box with tag paths, and picking a path scans that tag. The combo box then
 * chooses which of the scan's three results the list view shows.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LoadHalo2MapC;
using WindowsApplication1;

namespace Bsp_Scenery_Placer
{
    /// <summary>
    /// Browses one map's tags through the Halo2Map kept in the map field, and opens vertex files in
    /// the Verts viewer.
    /// </summary>
    public class MainForm : Form
    {
        private H2Map.Halo2Map map;
        private Button openMapButton;
        private Button viewMeshButton;
        private TextBox stringIdTextBox;
        private Button stringIdButton;
        private Label stringIdLabel;
        private TreeView treeView1;
        private ListBox listBox1;
        private ComboBox kindComboBox;
        private ListView listView1;
        private ProgressBar progressBar1;

        public MainForm()
        {
            InitializeComponent();
            // Index 0 is "Dependencies", so kind 1 is what the list view shows until another is
            // picked.
            kindComboBox.SelectedIndex = 0;
        }

        internal void OpenMap(string path)
        {
            // A fresh Halo2Map for each open, so nothing read from the previous map carries over.
            map = new H2Map.Halo2Map();
            map.MapLocation = path;
            map.LoadH2Map();
            // The views still hold the previous map's entries and are emptied here;
            // LoadIntoListBox, for one, appends rather than replaces.
            treeView1.Nodes.Clear();
            listBox1.Items.Clear();
            listView1.Clear();
            map.LoadIntoTreeView(treeView1, progressBar1);
        }

        /// <summary>
        /// Reads one vertex a line, "x y z u v nx ny nz", and shows them in Verts until it closes.
        /// </summary>
        internal static Verts ViewMesh(string path)
        {
            string[][] rows = File.ReadAllLines(path).Where(line => line.Trim() != "")
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            // Transposes the rows into eight columns: for lines "0 0 0 ..." and "1 0 0 ...",
            // column 0 is {0, 1}. The invariant culture makes "0.5" parse on any locale, and a
            // line with fewer than eight fields throws.
            decimal[][] columns = Enumerable.Range(0, 8)
                .Select(c => rows.Select(row => decimal.Parse(row[c], NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            return new Verts(columns[0], columns[1], columns[2], columns[3], columns[4], columns[5], columns[6], columns[7]);
        }

        private void openMapButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Map files (*.map)|*.map|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    OpenMap(dialog.FileName);
            }
        }

        private void viewMeshButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    ViewMesh(dialog.FileName);
            }
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Level 0 is the root and level 1 a class node; tag path nodes below them do nothing
            // here.
            if (!map.MapLoaded || e.Node.Level > 1)
                return;
            listBox1.Items.Clear();
            // The root passes "" for every path; a class node's text "[bitm]" loses its brackets
            // to give "bitm".
            map.LoadIntoListBox(listBox1, progressBar1, e.Node.Level == 0 ? "" : e.Node.Text.Substring(1, e.Node.Text.Length - 2));
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!map.MapLoaded || listBox1.SelectedItem == null)
                return;
            map.ScanDependancysLoneIDsAndReflexives(map.FindTagIndexByPath((string)listBox1.SelectedItem));
            // Refreshes the list view for the newly scanned tag, using the kind already chosen.
            kindComboBox_SelectedIndexChanged(sender, e);
        }

        private void kindComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (map.MapLoaded)
                map.LoadDepLoneIDAndReflexIntoListView(listView1, progressBar1, kindComboBox.SelectedIndex + 1);
        }

        private void stringIdButton_Click(object sender, EventArgs e)
        {
            int id;
            // Text that is not an int leaves the label as it was.
            if (map.MapLoaded && int.TryParse(stringIdTextBox.Text, out id))
                stringIdLabel.Text = map.FindStringIdName(id);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.openMapButton = new System.Windows.Forms.Button();
            this.viewMeshButton = new System.Windows.Forms.Button();
            this.stringIdTextBox = new System.Windows.Forms.TextBox();
            this.stringIdButton = new System.Windows.Forms.Button();
            this.stringIdLabel = new System.Windows.Forms.Label();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.kindComboBox = new System.Windows.Forms.ComboBox();
            this.listView1 = new System.Windows.Forms.ListView();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // openMapButton
            // 
            this.openMapButton.Location = new System.Drawing.Point(12, 12);
            this.openMapButton.Size = new System.Drawing.Size(100, 23);
            this.openMapButton.Text = "Open map...";
            this.openMapButton.Click += new System.EventHandler(this.openMapButton_Click);
            // 
            // viewMeshButton
            // 
            this.viewMeshButton.Location = new System.Drawing.Point(118, 12);
            this.viewMeshButton.Size = new System.Drawing.Size(100, 23);
            this.viewMeshButton.Text = "View mesh...";
            this.viewMeshButton.Click += new System.EventHandler(this.viewMeshButton_Click);
            // 
            // stringIdTextBox
            // 
            this.stringIdTextBox.Location = new System.Drawing.Point(258, 14);
            this.stringIdTextBox.Size = new System.Drawing.Size(80, 20);
            // 
            // stringIdButton
            // 
            this.stringIdButton.Location = new System.Drawing.Point(344, 12);
            this.stringIdButton.Size = new System.Drawing.Size(100, 23);
            this.stringIdButton.Text = "String ID";
            this.stringIdButton.Click += new System.EventHandler(this.stringIdButton_Click);
            // 
            // stringIdLabel
            // 
            this.stringIdLabel.AutoSize = true;
            this.stringIdLabel.Location = new System.Drawing.Point(450, 17);
            // 
            // treeView1
            // 
            this.treeView1.Location = new System.Drawing.Point(12, 41);
            this.treeView1.Size = new System.Drawing.Size(240, 380);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(258, 41);
            this.listBox1.Size = new System.Drawing.Size(240, 380);
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            // 
            // kindComboBox
            // 
            this.kindComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.kindComboBox.Items.AddRange(new object[] { "Dependencies", "Lone IDs", "Reflexives" });
            this.kindComboBox.Location = new System.Drawing.Point(504, 41);
            this.kindComboBox.Size = new System.Drawing.Size(240, 21);
            this.kindComboBox.SelectedIndexChanged += new System.EventHandler(this.kindComboBox_SelectedIndexChanged);
            // 
            // listView1
            // 
            this.listView1.Location = new System.Drawing.Point(504, 68);
            this.listView1.Size = new System.Drawing.Size(240, 353);
            this.listView1.View = System.Windows.Forms.View.List;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 427);
            this.progressBar1.Size = new System.Drawing.Size(732, 23);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(756, 462);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.openMapButton, this.viewMeshButton, this.stringIdTextBox, this.stringIdButton, this.stringIdLabel, this.treeView1, this.listBox1, this.kindComboBox, this.listView1, this.progressBar1 });
            this.Name = "MainForm";
            this.Text = "Bsp Scenery Placer";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
