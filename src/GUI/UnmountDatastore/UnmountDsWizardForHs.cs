/*
 * Unmounts a datastore from the hosts under the object the plugin is working on, through a
 * three-page wizard: datastore choice, virtual machine list, summary. Finishing starts a
 * background worker. It first unregisters the affected virtual machines, then removes an NFS
 * datastore or unmounts a VMFS volume on the matching connected hosts. A vSphere task records the
 * progress, and the wizard is unlocked when the work completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;

using Vim25Api;

using VpxClientCommon.WizardFramework;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
    class UnmountDsWizardForHs : UnmountDsWizard
    {
        #region Var
        /// <summary>
        /// Vim reference converted from the working object; it is null when the conversion fails.
        /// </summary>
        private ManagedObjectReference _workingVimMor;
        private Boolean _isHostSystem;
        private BackgroundWorker _bgWorker;
        #endregion


        #region Construct and desconstruct function

        public UnmountDsWizardForHs()
            : base()
        {
            // The window title is the working entry's name followed by a localized unmount
            // caption.
            this.Text = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor) + " - " + StringTable.GetString("UNMOUNT_WIZARD_MSG_title_unmount");
            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);
            // On a failed conversion the constructor stops here, so _isHostSystem keeps its
            // default of false.
            if (_workingVimMor == null)
                return;

            // The host case is chosen by an exact match on the reference's type string.
            _isHostSystem = (_workingVimMor.type == "HostSystem");
        }

        #endregion

        #region Override function

        public override void AddPages()
        {
            _pageSelectDS = new UnDsSelectDsPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_1"),
                StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_1"), StringTable.GetString("ESX_UNMOUNT_WIZARD_HINT_step1"), FUNCTION_MODE.Unmount);
            
            _pageVMsList = new UnDsVMsListPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"),
                StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"), StringTable.GetString("UNMOUNT_WIZARD_HINT_step2"));

            _pageSummary = new TocSummaryPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_3"), StringTable.GetString("UNMOUNT_WIZARD_HINT_step3"));

            // Reserves room for the three pages added next; Initialize runs only after all of them
            // are added.
            mPages.Preallocate(3);

            mPages.AddPage(_pageSelectDS);
            mPages.AddPage(_pageVMsList);
            mPages.AddPage(_pageSummary);


            mPages.Initialize();
        }

        protected override void DoOldPage(TocWizard.MoveType mt)
        {
            // Nothing needs carrying over when the datastore page is entered.
            if (this.PageEntering == _pageSelectDS)
            {
                return;
            }

            if (this.PageEntering == _pageVMsList)
            {
                // Passes the datastore chosen on the first page to the VM list page, so that page
                // works on the current choice.
                _pageVMsList.SelectedDs = _pageSelectDS.SelectedDs;
                return;
            }
        }

        public override void DoCancel(CancelEventArgs e)
        {
            // Cancelling only releases the wizard lock taken for this wizard.
            UnlockWizard();
        }

        public override void DoFinish()
        {
            // These values are read on the UI thread before the worker starts, and the worker's
            // closures capture them.
            VsDatastore selectedDs = _pageVMsList.SelectedDs;
            Boolean isForcePowerOff = _pageVMsList.IsForcePowerOff;

            // The task is created against the working object, and both worker handlers update it.
            VsTask task = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DisconnectDatastore, VsTask.TaskRole.ZenratecPlugin);

            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += delegate(object source, DoWorkEventArgs args)
            {
                Boolean isSuccessful = true;
                try
                {
                    task.SetState(TaskInfoState.running);
                    List<VsHostSystem> tagHss = new List<VsHostSystem>();

                    // The target hosts are the single host, all hosts of a datacenter, or, for any
                    // other type, the cluster's host list.
                    if (_isHostSystem)
                    {
                        tagHss.Add(PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor));
                    }
                    else if (_workingVimMor.type == "Datacenter")
                    {
                        tagHss = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                    }
                    else
                    {
                        tagHss = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);
                    }

                    task.SetProgressAndDescription(0, "init");

                    // Virtual machines that are connected and disconnected are both gathered into
                    // one list.
                    List<VsVirtualMachine> vmList = selectedDs.ConnectedVirtualMachineList;
                    vmList.AddRange(selectedDs.DisconnectedVirtualMachineList);

                    task.SetProgressAndDescription(20, "Unregister virtual machine");

                    foreach (VsVirtualMachine vmo in vmList)
                    {
                        foreach (VsHostSystem ho in tagHss)
                        {
                            // Short-circuit order matters: Unregister runs only for a connected VM
                            // whose host is one of the targets. A VM on H1 with targets H1 and H2
                            // is unregistered once, at the H1 match, and disconnected VMs are
                            // never unregistered.
                            if (ho.VimMor.Value == vmo.HostSystem.VimMor.Value && vmo.IsConnected && vmo.Unregister(isForcePowerOff) == false)
                            {
                                String message = String.Format("{0}{1}{2}",
                                StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error1"),
                                    vmo.Name,
                                StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error2"));
                                System.Windows.Forms.MessageBox.Show(message);
                                isSuccessful = false;

                                // The first failure stops the whole operation before any datastore
                                // is unmounted or removed.
                                args.Cancel = true;
                                // Returning here skips both the unmount and the later check of
                                // isSuccessful, so Cancel must already be set at this point.
                                return;
                            }
                        }
                    }

                    task.SetProgressAndDescription(60, "Unmount datastore");

                    if (selectedDs.Type == VsUtil.DsType.NFS)
                    {
                        // An NFS datastore is removed only from hosts that both have it mounted
                        // and are connected targets.
                        foreach (VsHostSystem hso in selectedDs.MountedHostList)
                        {
                            foreach (VsHostSystem viHo in tagHss)
                            {
                                if (viHo.isConnected && viHo.VimMor.Value == hso.VimMor.Value)
                                {
                                    hso.RemoveDatastore(selectedDs);
                                }
                            }
                        }
                    }
                    else if (selectedDs.Type == VsUtil.DsType.VMFS)
                    {
                        foreach (VsHostSystem hso in selectedDs.MountedHostList)
                        {
                            // For each mounted host, a datastore object is built from the selected
                            // datastore's reference, and its version and mount state are checked
                            // against that host.
                            VsDatastore datastore = PluginCtrl.GetInstance().VsUtil.CreateDatastore(selectedDs.VimMor);
                            foreach (VsHostSystem viHo in tagHss)
                            {
                                // Only VMFS major versions above 3 are unmounted, and only on
                                // hosts where the volume is still mounted. A version 3 volume is
                                // left as it is.
                                if (viHo.isConnected && viHo.VimMor.Value == hso.VimMor.Value && datastore.VmfsMajorVersion > 3 && datastore.IsMountedOnHost(hso))
                                {
                                    hso.UnmountVmfsVolume(datastore);
                                }
                            }

                            // A remote NAS address that has no known NAS, or whose NAS is offline,
                            // marks the run as failed without undoing the unmount.
                            foreach (String remoteIP in datastore.RemoteNasHost)
                            {
                                Nas remoteNas = PluginCtrl.GetInstance().GetNasByIP(remoteIP);
                                if (remoteNas == null || remoteNas.IsOnline == false)
                                    isSuccessful = false;
                            }
                        }
                    }

                    // Cancel is the only channel that carries failure to the completion handler.
                    if (!isSuccessful)
                        args.Cancel = true;
                }
                catch
                {
                    // Any exception is swallowed and reported only as a cancelled run.
                    args.Cancel = true;
                }
            };

            _bgWorker.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
            {
                try
                {
                    // Whether or not the run was cancelled, the finally block below still runs.
                    if (args.Cancelled)
                    {
                        return;
                    }
                }
                finally
                {
                    // Success is the inverse of Cancelled, so a failed unregister, a NAS problem
                    // or an exception all end the task with the failure message.
                    task.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    // NotifyQDs is called with null after each run.
                    PluginCtrl.GetInstance().NotifyQDs(null);

                    UnlockWizard();
                }
            };

            // The work runs asynchronously; DoFinish returns before the unmount finishes.
            _bgWorker.RunWorkerAsync();
        }

        #endregion


    }
}
