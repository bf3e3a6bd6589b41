/*
 * Lists the virtual machines on the chosen datastore that run on hosts within the working object's
 * scope, and decides whether the wizard may go on. OnActivate resets the list and starts a
 * BackgroundWorker. The worker builds the host scope from the working object's type and walks the
 * datastore's connected and disconnected machines. It reports each in-scope machine to the UI
 * thread and collects those using more than one datastore. The completion handler enables Next
 * only when the scan raised no error and found no such multi-datastore machine. SelectedDs must be
 * set before activation; AddSummaryItems later reads the filled list and the force power-off
 * checkbox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using VpxClientCommon.WizardFramework;
using Vim25Api;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
    public partial class UnDsVMsListPage : TocWzPage
    {
        /// <summary>
        /// List box item; ToString returns Description so the list shows "host - vm (power state)".
        /// </summary>
        protected class VmObject
        {
            public VsVirtualMachine Vm { get; set; }
            public string Description { get; set; }
            public override string ToString()
            {
                return Description;
            }
        }

        BackgroundWorker _bgWorker = null;
        ManagedObjectReference _workingVimMor = null;
        bool _isHostSystem = false;
        UnmountDsWizard _wizard = null;
        VsDatastore _selectedDs = null;
        /// <summary>
        /// Machines whose DatastoreList has more than one entry; cleared on each activation, filled
        /// by the worker and read by the completion handler.
        /// </summary>
        List<VsVirtualMachine> _vmWithMoreDssList = new List<VsVirtualMachine>();

        #region Public properties
        /// <summary>
        /// Set by the owning wizard before the page is activated; OnActivate reads this datastore's
        /// VM lists, so it must be set first.
        /// </summary>
        public VsDatastore SelectedDs
        {
            get { return _selectedDs; }
            set { _selectedDs = value; }
        }

        /// <summary>
        /// Read by the wizard's finish step and by AddSummaryItems.
        /// </summary>
        public bool IsForcePowerOff
        {
            get { return cbForcePowerOff.Checked; }
        }
        #endregion

        public UnDsVMsListPage(TocWizard myBoss, string tocEntry, string title, string subtitle)
            : base(myBoss)
        {
            InitializeComponent();

            this.mTocEntry = tocEntry;
            this.mTitle = title;
            this.mSubtitle = subtitle;
            _wizard = mWizard as UnmountDsWizard;

            // A null result leaves _isHostSystem false, and OnActivate then treats every host as
            // in scope.
            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);
            if (_workingVimMor == null)
                return;

            _isHostSystem = (_workingVimMor.type == "HostSystem");
        }

        public override void OnActivate()
        {
            _wizard.StartThrobber();
            _wizard.NextEnabled = false;
            lbVmList.Items.Clear();
            _vmWithMoreDssList.Clear();

            _bgWorker = new BackgroundWorker();
            _bgWorker.WorkerReportsProgress = true;
            _bgWorker.DoWork += new DoWorkEventHandler((source, args) =>
            {
                // The list box is cleared on the UI thread that owns it.
                lbVmList.Invoke(new MethodInvoker(lbVmList.Items.Clear));

                List<VsHostSystem> hostSystemList = null;
                // Scope by type: null or Datastore gives all hosts, Datacenter its hosts,
                // ClusterComputeResource the cluster's hosts, and any other type is treated as a
                // single host.
                if (_workingVimMor == null || _workingVimMor.type == "Datastore")
                    hostSystemList = PluginCtrl.GetInstance().VsUtil.GetHostSystemList();
                else if (_workingVimMor.type == "Datacenter")
                    hostSystemList = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                else if (_workingVimMor.type == "ClusterComputeResource")
                    hostSystemList = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);
                else
                {
                    hostSystemList = new List<VsHostSystem>();
                    hostSystemList.Add(PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor));
                }

                // A new list is built, so appending the disconnected machines leaves
                // ConnectedVirtualMachineList itself unchanged.
                List<VsVirtualMachine> vmList = new List<VsVirtualMachine>(_selectedDs.ConnectedVirtualMachineList);
                vmList.AddRange(_selectedDs.DisconnectedVirtualMachineList);

                foreach (VsVirtualMachine vm in vmList)
                {
                    // Matches on the Value of the machine's host reference. A machine whose host
                    // is outside the scope is neither listed nor counted as multi-datastore.
                    VsHostSystem vhs = hostSystemList.Find(vsHost => vsHost.VimMor.Value == vm.HostSystem.VimMor.Value);

                    if (vhs != null)
                    {
                        if (vm.DatastoreList.Count > 1)
                            _vmWithMoreDssList.Add(vm);

                        VmObject obj = new VmObject();
                        obj.Vm = vm;
                        // For example, host "h1" and machine "vm1" give "h1 - vm1 (" plus the
                        // power state text and ")".
                        obj.Description = string.Format("{0} - {1} ({2})", vm.HostSystem.Name, vm.Name, VsUtil.ConvertToVmPowerStateString(vm.PowerState));

                        // List box updates are left to ProgressChanged, which runs on the UI
                        // thread.
                        _bgWorker.ReportProgress(0, obj);
                    }
                }
            });

            _bgWorker.ProgressChanged += new ProgressChangedEventHandler((source, args) =>
            {
                lbVmList.Items.Add(args.UserState as VmObject);
            });

            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((source, args) =>
            {
                if (lbVmList.Items.Count == 0)
                {
                    lbVmList.Text = StringTable.GetString("datastore.disconnect.msg2");
                }

                // A failed listing leaves the list incomplete, so Next stays disabled and the error
                // is shown. Unregistering a machine that still has disks on other datastores would
                // affect those datastores too, so Next stays disabled and the machines are listed
                // in a warning.
                if (args.Error != null)
                {
                    // Next stays disabled, as set at the start of OnActivate.
                    MessageBox.Show(args.Error.Message);
                }
                else if (_vmWithMoreDssList.Count > 0)
                {
                    _wizard.NextEnabled = false;

                    // The warning text, a blank line, then one " - name" line per machine.
                    string message = StringTable.GetString("VM_CONTAINS_MULTI_DATASTORES_WARN_MSG") + Environment.NewLine + Environment.NewLine;
                    foreach (VsVirtualMachine vsVm in _vmWithMoreDssList)
                        message += " - " + vsVm.Name + Environment.NewLine;

                    MessageBox.Show(message, StringTable.GetString("MAIN_APP_STATUS_warning"));
                }
                else
                {
                    _wizard.NextEnabled = true;
                }

                _wizard.StopThrobber();
            });

            _bgWorker.RunWorkerAsync();         
        }

        /// <summary>
        /// Adds rows for the datastore name and type, a force power-off row only when checked, then
        /// one row per listed machine. Only the first machine row carries the section label, so the
        /// machines read as one group.
        /// </summary>
        public override void AddSummaryItems(ListView list)
        {
            ListViewItem item = new ListViewItem(StringTable.GetString("UNMOUNT_WIZARD_SUM_ds_name"));
            item.SubItems.Add(this.SelectedDs.Name);
            list.Items.Add(item);
            item = new ListViewItem(StringTable.GetString("UNMOUNT_WIZARD_SUM_type"));
            item.SubItems.Add(VsUtil.ConvertToDatastoreTypeString(this.SelectedDs.Type));
            list.Items.Add(item);

            if (this.IsForcePowerOff)
            {
                item = new ListViewItem(StringTable.GetString("datastore.disconnect.option1"));
                item.SubItems.Add(StringTable.GetString("datastore.disconnect.option.enable"));
                list.Items.Add(item);
            }

            bool isFirstVmItem = true;
            foreach (Object obj in lbVmList.Items)
            {
                VmObject vmObj = obj as VmObject;
                item = new ListViewItem();

                if (isFirstVmItem)
                {
                    item.Text = StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2");
                    isFirstVmItem = false;
                }

                item.SubItems.Add(vmObj.Description);
                list.Items.Add(item);
            }
        }
    }
}
