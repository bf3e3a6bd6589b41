/*
 * Builds the plug-in's single WinForms control: a tab control filling the view, with the storages
 * list and the datastores list each docked to fill its own page, and both lists handed to
 * PluginCtrl once at construction. It also keeps the inventory object being worked on, whose type
 * is read back on demand. reload refreshes only the datastores list.
 */
using System.Windows.Forms;
using VMware.VIClient.Plugins2;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.GUI
{
    /// <summary>
    /// The plug-in's view, shared by every view extension: the storages list and the datastores
    /// list on two tabs. Both lists observe PluginCtrl, so they refresh when a wizard notifies.
    /// </summary>
    public class MainView : UserControl
    {
        private static MainView _instance;

        private ZENRATECStorages _storages;
        private ZENRATECDatastores _datastores;

        /// <summary>
        /// Built on the first call and reused after that, so every caller shares one set of tabs,
        /// one working object and one registration with PluginCtrl.
        /// </summary>
        public static MainView getInstance()
        {
            if (_instance == null)
            {
                _instance = new MainView();
            }
            return _instance;
        }

        private MainView()
        {
            _storages = new ZENRATECStorages();
            _datastores = new ZENRATECDatastores(this);

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            AddTab(tabs, StringTable.GetString("TAB_Plugin_title"), _storages);
            AddTab(tabs, StringTable.GetString("DATASTORE_LIST"), _datastores);
            Controls.Add(tabs);
            Dock = DockStyle.Fill;

            PluginCtrl.GetInstance().AttachQNas(_storages);
            PluginCtrl.GetInstance().AttachQDs(_datastores);
        }

        private static void AddTab(TabControl tabs, string title, Control view)
        {
            TabPage page = new TabPage(title);
            // Docking the list to fill its page makes it resize with the tab.
            view.Dock = DockStyle.Fill;
            page.Controls.Add(view);
            tabs.TabPages.Add(page);
        }

        public ManagedObjectReference WorkingObjectMor { get; private set; }

        public VscUtil.ObjectType WorkingObjectType
        {
            // Derived on every read rather than stored, so it always matches the last
            // SetWorkingObject call; before any such call, it is computed from a null reference.
            get { return VscUtil.GetObjectType(WorkingObjectMor); }
        }

        public void SetWorkingObject(ManagedObjectReference mor)
        {
            WorkingObjectMor = mor;
        }

        public void reload()
        {
            _datastores.Reload();
        }
    }
}
