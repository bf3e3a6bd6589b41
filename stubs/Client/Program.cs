// Stand-in for the desktop client program (the host that loads the plug-in). It does the host's
// part only: one server connection, the plug-in's Load/Unload, the inventory tree, the plug-in's
// view for the selected object and its inventory menu on right-click. Not the client's code.
//
//   Client.exe [--server <service URL of the server stand-in>]
//   e.g. Client.exe --server "https://localhost/sdk?inventory=inventory.xml"
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using AppUtil;
using VMware.VIClient.Plugins2;
using VimMor = Vim25Api.ManagedObjectReference;

namespace Client
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            int i = Array.IndexOf(args, "--server");
            string url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "https://localhost/sdk";

            VIApp app = new VIApp();
            app.ServerList.Add(new ServerInfo(url, new Cookie("session", Guid.NewGuid().ToString("N"))));

            MainWindow window = new MainWindow(app);
            window.LoadInventory(url);

            Plugin plugin = new ZENRATEC.VSClient.QPlugin();
            plugin.Load(app);
            window.FormClosed += delegate
            {
                try { plugin.Unload(); }
                catch (Exception e) { Console.Error.WriteLine("Unload: " + e); }
            };
            // As a host does: an error in a plug-in's handler is shown, not fatal.
            Application.ThreadException += delegate (object s, System.Threading.ThreadExceptionEventArgs e) { MessageBox.Show(window, e.Exception.Message); };
            Application.Run(window);
            return 0;
        }
    }

    /// <summary>The panel that holds the plug-in's view; it tells the view which object is shown.</summary>
    public class ViewHost : Panel
    {
        public VirtualInfrastructure.ManagedObject ManagedObject { get; set; }
    }

    /// <summary>The inventory tree on the left, the plug-in's view on the right.</summary>
    public class MainWindow : Form
    {
        private static readonly Dictionary<string, string> PointNames = new Dictionary<string, string>
        {
            { "HostSystem", "HostSystem" }, { "ClusterComputeResource", "Cluster" },
            { "Datacenter", "Datacenter" }, { "Datastore", "Datastore" },
        };

        private readonly VIApp _app;
        private readonly TreeView _tree = new TreeView();
        private readonly ViewHost _view = new ViewHost();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();
        private readonly HashSet<Extension> _activated = new HashSet<Extension>();

        public MainWindow(VIApp app)
        {
            _app = app;
            Text = "Client";
            ClientSize = new Size(1100, 650);
            _view.Dock = DockStyle.Fill;
            _tree.Dock = DockStyle.Left;
            _tree.Width = 260;
            _tree.HideSelection = false;
            Controls.Add(_view);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(_tree);
            _tree.AfterSelect += delegate (object s, TreeViewEventArgs e) { ShowView(e.Node); };
            _tree.NodeMouseClick += delegate (object s, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button != MouseButtons.Right) return;
                _tree.SelectedNode = e.Node;
                ShowMenu(e.Node, e.Location);
            };
        }

        /// <summary>Reads datacenters, clusters, hosts and datastores from the server stand-in.</summary>
        public void LoadInventory(string url)
        {
            ExtendedAppUtil cb = ExtendedAppUtil.initialize("Client", new[] { "--url", url });
            cb.connect();
            ServiceUtilV25 util = cb.getServiceUtilV25();
            TreeNode home = new TreeNode("Home");
            foreach (object[] dc in util.GetDecendentMoRefs(null, "Datacenter"))
            {
                TreeNode dcNode = AddNode(home.Nodes, dc);
                HashSet<string> clustered = new HashSet<string>();
                foreach (object[] cl in util.GetDecendentMoRefs((VimMor)dc[0], "ClusterComputeResource"))
                {
                    TreeNode clNode = AddNode(dcNode.Nodes, cl);
                    foreach (object[] h in util.GetDecendentMoRefs((VimMor)cl[0], "HostSystem"))
                    {
                        AddNode(clNode.Nodes, h);
                        clustered.Add(((VimMor)h[0]).Value);
                    }
                }
                foreach (object[] h in util.GetDecendentMoRefs((VimMor)dc[0], "HostSystem"))
                {
                    if (!clustered.Contains(((VimMor)h[0]).Value)) AddNode(dcNode.Nodes, h);
                }
                foreach (object[] ds in util.GetDecendentMoRefs((VimMor)dc[0], "Datastore"))
                {
                    AddNode(dcNode.Nodes, ds);
                }
            }
            cb.disConnect();
            _tree.Nodes.Add(home);
            home.ExpandAll();
        }

        private TreeNode AddNode(TreeNodeCollection parent, object[] row)
        {
            VimMor vim = (VimMor)row[0];
            string name = row.Length > 1 && row[1] != null ? row[1].ToString() : vim.Value;
            ManagedObjectReference mor = new ManagedObjectReference(vim.type, vim.Value);
            _app.Inventory.SetName(mor, name);
            TreeNode node = new TreeNode(name) { Tag = mor };
            parent.Add(node);
            return node;
        }

        private Extension Prepare(string point, ManagedObjectReference mor)
        {
            IList<Extension> list = _app.GetExtensions(point);
            if (list.Count == 0) return null;
            Extension ext = list[0];
            if (_activated.Add(ext)) ext.RaiseActivated();
            ext.RaiseContextChanged(mor);
            return ext;
        }

        /// <summary>Home shows the application view; hosts, clusters and datacenters their inventory view.</summary>
        private void ShowView(TreeNode node)
        {
            ManagedObjectReference mor = node.Tag as ManagedObjectReference;
            string point = mor == null ? "HomeView.Applications"
                : mor.WsdlTypeName == "Datastore" ? null : "InventoryView." + PointNames[mor.WsdlTypeName];
            _view.ManagedObject = mor == null ? null : new VirtualInfrastructure.ManagedObject { WsdlTypeName = mor.WsdlTypeName, Id = mor.Value };
            Extension ext = point == null ? null : Prepare(point, mor);
            Control content = ext == null ? null : ext.Content as Control;
            if (content == null || content.Parent != _view)
            {
                _view.Controls.Clear();
                if (content != null)
                {
                    content.Dock = DockStyle.Fill;
                    _view.Controls.Add(content);
                }
            }
        }

        /// <summary>Shows the inventory menu of the node's type as a context menu.</summary>
        private void ShowMenu(TreeNode node, Point location)
        {
            ManagedObjectReference mor = node.Tag as ManagedObjectReference;
            if (mor == null) return;
            Extension ext = Prepare("InventoryMenus." + PointNames[mor.WsdlTypeName], mor);
            ToolStripItem item = ext == null ? null : ext.Content as ToolStripItem;
            _menu.Items.Clear();
            if (item == null || !item.Available) return;
            _menu.Items.Add(item);
            _menu.Show(_tree, location);
        }
    }
}
