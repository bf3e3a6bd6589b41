/*
 * Lets the user pick the datastore that the unmount or destroy wizard works on. The constructor
 * resolves the working object once, and records whether it is a host. On each activation, a
 * working host's connection is checked first. A BackgroundWorker then lists the object's
 * datastores and filters them by mode, NAS state and mount state. It reports each kept datastore
 * to the UI thread, which adds it to the combo box. Completion selects the first entry and enables
 * Next, or shows a message when nothing qualified. SelectedDs and ValidateData read the selection
 * that this fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using Vim25Api;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
    public partial class UnDsSelectDsPage : TocWzPage
    {
        #region "Inner Class"
        /// <summary>
        /// Combo box item pairing a datastore with its display text; ToString returns Description
        /// so the ComboBox shows that text.
        /// </summary>
        protected class DsObject
        {
            public VsDatastore Ds { get; set; }
            public string Description { get; set; }
            public override string ToString()
            {
                return Description;
            }
        }
        #endregion

        /// <summary>
        /// The owning wizard, cast from mWizard; it is null if the wizard passed in is not an
        /// UnmountDsWizard.
        /// </summary>
        protected UnmountDsWizard _wizard;
        /// <summary>
        /// Chooses the filter rules in OnActivate: Destroy mode checks NFS datastores against their
        /// NAS, while Unmount mode hides VMFS 3 and disconnected datastores.
        /// </summary>
        private UnmountDsWizard.FUNCTION_MODE _funcMode;
        /// <summary>
        /// Reference to the object the wizard was opened on; when conversion yields null, the
        /// constructor stops early and _isHostSystem stays false.
        /// </summary>
        private ManagedObjectReference _workingVimMor = null;
        private bool _isHostSystem = false;
        /// <summary>
        /// Recreated on every OnActivate, so each activation starts a fresh scan.
        /// </summary>
        private BackgroundWorker _bgWorker = null;

        /// <summary>
        /// Null until the background scan has added an item and one is selected.
        /// </summary>
        public VsDatastore SelectedDs
        {
            get
            {
                DsObject obj = cbDatastore.SelectedItem as DsObject;
                if (obj == null)
                    return null;

                return obj.Ds;
            }
        }

        public UnDsSelectDsPage(UnmountDsWizard myBoss, string tocEntry, string title, string subtitle, UnmountDsWizard.FUNCTION_MODE funcMode)
            : base(myBoss)
        {
            InitializeComponent();

            this.mTocEntry = tocEntry;
            this.mTitle = title;
            this.mSubtitle = subtitle;
            _wizard = mWizard as UnmountDsWizard;
            _funcMode = funcMode;

            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);
            if (_workingVimMor == null)
                return;

            _isHostSystem = (_workingVimMor.type == "HostSystem");
        }

        /// <summary>
        /// The connection check runs before the UI reset; the reset turns the throbber on, disables
        /// Next and clears the list, so only the completion handler can enable Next again.
        /// </summary>
        public override void OnActivate()
        {
            // 1. Check the host's connection state
            if (_isHostSystem)
            {
                VsHostSystem vs = PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor);
                // A disconnected host returns before any worker starts, leaving Next disabled and
                // the throbber off.
                if (!vs.isConnected)
                {
                    MessageBox.Show("Host is not connected");
                    _wizard.NextEnabled = false;
                    return;
                }
            }

            _wizard.StartThrobber();
            _wizard.NextEnabled = false;
            cbDatastore.Items.Clear();

            _bgWorker = new BackgroundWorker();
            _bgWorker.WorkerReportsProgress = true;
            // Runs on a worker thread and touches no controls; each accepted DsObject goes to the
            // UI through ReportProgress.
            _bgWorker.DoWork += new DoWorkEventHandler((source, args) =>
            {
                VsObject vsObj = PluginCtrl.GetInstance().VsUtil.CreateVsObject(_workingVimMor);
                List<VsDatastore> dsList = vsObj.DatastoreList;
                bool isNasOnline;

                foreach (VsDatastore ds in dsList)
                {
                    // In Destroy mode an NFS datastore is kept only if isNasOnline ends true. It
                    // takes the IsDatastoreDestroyable result of each remote NAS that is known and
                    // online, a later one replacing an earlier one. Unknown or offline NAS leave
                    // it unchanged.
                    if (_funcMode == UnmountDsWizard.FUNCTION_MODE.Destroy && ds.Type == VsUtil.DsType.NFS)
                    {
                        isNasOnline = false;
                        foreach (VsRemoteNas remoteNas in ds.RemoteNasList)
                        {
                            Nas nas = PluginCtrl.GetInstance().GetNasByIP(remoteNas.RemoteHost);
                            if (nas != null)
                            {
                                if (nas.IsOnline)
                                    isNasOnline = nas.Util.IsDatastoreDestroyable(((VsRemoteNfs)remoteNas).RemotePath, false, NasUtil.DEFAULT_TIMEOUT);
                            }
                        }

                        if (!isNasOnline)
                            continue;
                    }

                    // Unmount mode skips VMFS 3 volumes; the finish step unmounts only VMFS
                    // volumes above major version 3.
                    if (_funcMode == UnmountDsWizard.FUNCTION_MODE.Unmount && ds.Type == VsUtil.DsType.VMFS && ds.VmfsMajorVersion == 3)
                        continue;

                    // For a host, the mount state is checked on that host only; otherwise the
                    // datastore's overall IsMounted decides.
                    bool isDisconnected = false;
                    if (_isHostSystem)
                        isDisconnected = !ds.IsMountedOnHostByVimMor(_workingVimMor);
                    else
                        isDisconnected = !ds.IsMounted;

                    // A datastore that is already disconnected has nothing to disconnect, so it is
                    // hidden in Unmount mode.
                    if (_funcMode == UnmountDsWizard.FUNCTION_MODE.Unmount && isDisconnected)
                        continue;

                    DsObject obj = new DsObject();
                    obj.Ds = ds;
                    // Gives "Name (Type)", or, when disconnected, "Name (Type, " followed by the
                    // localized disconnected status and ")".
                    obj.Description = string.Format("{0} ({1}{2})", ds.Name, VsUtil.ConvertToDatastoreTypeString(ds.Type), (isDisconnected ? ", " + StringTable.GetString("datastore.status.disconnected") : ""));

                    // A datastore is reported only when one of its RemoteNasHost addresses maps to
                    // a known, online NAS. The break after the first such address reports it once.
                    List<VsDatastore> dsFiltered = new List<VsDatastore>();
                    foreach (string remoteNasIp in ds.RemoteNasHost)
                    {
                        Nas nas = PluginCtrl.GetInstance().GetNasByIP(remoteNasIp);
                        if (nas != null && nas.IsOnline)
                        {
                            if (!dsFiltered.Exists(x => x.UID.Equals(obj.Ds.UID)))
                            {
                                dsFiltered.Add(obj.Ds);
                                _bgWorker.ReportProgress(0, obj);
                                break;
                            }
                        }
                    }
                }
            });

            // Raised on the thread that called RunWorkerAsync, so the combo box is updated from
            // the UI thread.
            _bgWorker.ProgressChanged += new ProgressChangedEventHandler((source, args) =>
            {
                cbDatastore.Items.Add(args.UserState as DsObject);
            });

            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((source, args) =>
            {
                // Selecting index 0 makes SelectedDs non-null and lets ValidateData pass.
                if (cbDatastore.Items.Count > 0)
                {
                    cbDatastore.SelectedIndex = 0;
                    cbDatastore.Enabled = true;
                    _wizard.NextEnabled = true;
                }
                else
                {
                    lblMessage.Text = StringTable.GetString("datastore.disconnect.msg3");
                    cbDatastore.Enabled = false;
                }
                _wizard.StopThrobber();
            });

            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Blocks leaving the page while nothing is selected.
        /// </summary>
        public override PageValidationResult ValidateData()
        {
            if (cbDatastore.SelectedItem == null)
            {
                MessageBox.Show(StringTable.GetString("UNMOUNT_WIZARD_MSG_no_ds_selected"));
                return PageValidationResult.Failed;
            }
            return PageValidationResult.Successful;
        }
    }
}
