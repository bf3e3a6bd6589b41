/*
 * Runs the destroy wizard for one datastore. The constructor resolves the working object to a
 * VsDatastore and runs checkDsDestroyable; AddPages builds a VM list page and a summary page;
 * DoFinish dispatches on the datastore type. VMFS datastores go through _destroyIscsiDs, which
 * unregisters VMs, unmounts and detaches the LUN per connected host, deactivates the target,
 * removes static targets on all hosts in parallel, and deletes the target and LUNs on the NAS. NFS
 * datastores go through _destroyNfsDs, which unregisters VMs, removes the datastore from connected
 * hosts and deletes the NAS volume. Both run on a BackgroundWorker whose completion handler closes
 * the task, may drop the datastore mapping, refreshes and unlocks the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;
using VpxClientCommon.WizardFramework;

using Vim25Api;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
	/// <summary>
	/// Destroy variant of the unmount wizard. It reuses the base's page fields and locking but adds
	/// no datastore selection page, so it works on the datastore named by the current working
	/// object.
	/// </summary>
	class DestroyDsWizardForDs : UnmountDsWizard
	{
        /// <summary>
        /// vSphere reference of the selected datastore. Every task created in either destroy path
        /// is attached to it.
        /// </summary>
        private ManagedObjectReference _workingVimMor;
        private VsDatastore _selectedDs;
        /// <summary>
        /// Holds the worker of whichever destroy path DoFinish started. It stays null when the
        /// datastore type is neither VMFS nor NFS, and DoFinish checks for that before unlocking.
        /// </summary>
        private BackgroundWorker _bgWorker;
        /// <summary>
        /// Cleared by checkDsDestroyable when an NFS datastore cannot be destroyed on its
        /// appliance. Nothing in this class reads it.
        /// </summary>
        public bool bDsDestroyable = true;

		public DestroyDsWizardForDs()
		{
			String dsName = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor);
            this.Text = dsName + " - " + StringTable.GetString("UNMOUNT_WIZARD_MSG_title_destroy");
            // The datastore is looked up by display name, so the name returned for the working
            // object has to match the name PluginCtrl holds for the datastore.
            _selectedDs = PluginCtrl.GetInstance().GetDatastore(dsName);
            // Runs before _workingVimMor is set. For NFS it can show a message box from inside the
            // constructor.
            checkDsDestroyable();
			_workingVimMor = _selectedDs.VimMor;
		}

        public void checkDsDestroyable()
        {
            // VMFS datastores are not checked here and stay destroyable. Only NFS datastores are
            // checked against the appliance.
            if(_selectedDs.Type.Equals(VsUtil.DsType.VMFS))
            {
            }
            else if(_selectedDs.Type.Equals(VsUtil.DsType.NFS))
            {
                bool bDestroyable = false;
                // Only the first remote entry is used, and it is cast to VsRemoteNfs, so an NFS
                // datastore needs at least one remote entry here.
                VsRemoteNas remote = _selectedDs.RemoteNasList[0];
                String remotePath = ((VsRemoteNfs)remote).RemotePath;
                Nas nas = PluginCtrl.GetInstance().GetNasByIP(remote.RemoteHost);

                if( nas != null )
                {
                    bool isOnline = nas.IsOnline;

                }
                // The 30000 timeout is also passed to every other appliance call in this file. An
                // appliance that is not known or not reachable leaves the datastore not destroyable.
                bDestroyable = nas != null && nas.Util.IsDatastoreDestroyable(((VsRemoteNfs)remote).RemotePath, false, NasUtil.DEFAULT_TIMEOUT);

                if (!bDestroyable)
                {
                    String message = "Datastore is not destroyabled!";
                    MessageBox.Show(message);
                    bDsDestroyable = false;
                }

            }
        }
        public override void AddPages()
        {
            // The VM list page receives the datastore directly because this wizard has no
            // selection page. DoFinish later reads the datastore back from this page.
            _pageVMsList = new UnDsVMsListPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"), StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"), StringTable.GetString("DESTROY_WIZARD_HINT_step2"));
            _pageVMsList.SelectedDs = _selectedDs;
            _pageSummary = new TocSummaryPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_3"), StringTable.GetString("DESTROY_WIZARD_HINT_step3"));

            // Room is preallocated for the two pages added below, and Initialize is called only
            // after both are added.
            mPages.Preallocate(2);
            mPages.AddPage(_pageVMsList);
            mPages.AddPage(_pageSummary);
            mPages.Initialize();
        }

        public override void DoCancel(CancelEventArgs e)
        {
            // Cancel only releases the shared wizard lock, so another wizard of this family can be
            // started.
            this.UnlockWizard();
        }

        public override void DoFinish()
        {
            // The datastore to destroy is taken from the VM page rather than from _selectedDs, so
            // whatever that page holds at finish time is what gets destroyed.
            VsDatastore selectedDs = _pageVMsList.SelectedDs;
            if (selectedDs.Type.Equals(VsUtil.DsType.VMFS))
            {
                this._destroyIscsiDs(selectedDs);
            }
            else if (selectedDs.Type.Equals(VsUtil.DsType.NFS))
            {
                this._destroyNfsDs(selectedDs);
            }

            // The two destroy paths return as soon as their worker starts. This refresh happens
            // before the work completes; each worker's completion handler refreshes again and
            // unlocks, so the wizard is unlocked here only when no worker was started.
            PluginCtrl.GetInstance().NotifyQDs(null);
            if (_bgWorker == null)
                this.UnlockWizard();
        }

        /// <summary>
        /// Starts the VMFS/iSCSI teardown on a worker and returns at once. Inside the worker the
        /// steps run in this order: LUN count check, VM unregistration, per-host unmount and
        /// detach, target deactivation, static target removal, and NAS deletion.
        /// </summary>
        private void _destroyIscsiDs(VsDatastore selectedDs)
        {
            VsTask taskRemoveFromNas;

            bool isForcePowerOff = _pageVMsList.IsForcePowerOff;
            VsTask task = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DestroyDatastore, VsTask.TaskRole.ZenratecPlugin);
            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += delegate(object source, DoWorkEventArgs args)
            {
                try
                {
                    task.SetProgressAndDescription(0, "init");
                    // A cancelled worker still raises RunWorkerCompleted, and that handler marks
                    // the task failed and unlocks.
                    if (selectedDs.Type != VsUtil.DsType.VMFS)
                    {
                        args.Cancel = true;
                        return;
                    }

                    #region Check Multiple Lun Target
                    bool containMultipleLun = false;
                    try
                    {
                        string ip = selectedDs.RemoteNasHost[0];
                        VsRemoteNas remote = selectedDs.RemoteNasList[0];
                        VsRemoteIscsi remoteIscsi = remote as VsRemoteIscsi;
                        Nas nas = PluginCtrl.GetInstance().GetNasByIP(ip);
                        List<IscsiLun> lunList = nas.GetIscsiLunList(remoteIscsi.TargetIQN);

                        // A target holding two or more LUNs is refused because the NAS step below
                        // deletes every LUN of the target. For example, a count of 1 proceeds and
                        // a count of 2 cancels. Any failure to read the list, such as an unknown
                        // appliance, is treated as multiple LUNs.
                        containMultipleLun = (lunList.Count < 2) ? false : true;
                    }
                    catch
                    {
                        containMultipleLun = true;
                    }
                    if (containMultipleLun)
                    {
                        args.Cancel = true;
                        string message = String.Format("{0}", StringTable.GetString("DESTROY_WIZARD_MSG_WARN_MULTIPLE_LUN_TARGET"));
                        System.Windows.Forms.MessageBox.Show(message);
                        return;
                    }
                    #endregion

                    // The connected VMs are copied into a new list, so adding the disconnected
                    // ones does not change the datastore's own list.
                    List<VsVirtualMachine> allVms = new List<VsVirtualMachine>(selectedDs.ConnectedVirtualMachineList);
                    allVms.AddRange(selectedDs.DisconnectedVirtualMachineList);


                    task.SetProgressAndDescription(10, "Unregister virtual machine");
                    foreach (VsVirtualMachine vm in allVms)
                    {
                        // Only connected VMs are unregistered. The first failure stops the whole
                        // destroy before any host is touched.
                        if (vm.IsConnected && !vm.Unregister(isForcePowerOff))
                        {
                            string message = String.Format("{0}{1}{2}", StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error1"), vm.Name, StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error2"));
                            System.Windows.Forms.MessageBox.Show(message);
                            args.Cancel = true;
                            return;
                        }
                    }

                    task.SetProgressAndDescription(30, "Unmount datastore");
                    bool isDetachIscsiLunAllSuccess = true;
                    foreach (VsHostSystem host in selectedDs.MountedHostList)
                    {
                        // A disconnected host marks the detach as incomplete. That later skips
                        // target deactivation and NAS deletion, but not static target removal.
                        if (!host.isConnected)
                        {
                            isDetachIscsiLunAllSuccess = false;
                            continue;
                        }

                        // The datastore is re-read for each connected host so the mount and LUN
                        // checks below see the state left by the previous host's unmount. The
                        // captured variable is reassigned, so the completion handler sees the
                        // re-read object.
                        selectedDs = PluginCtrl.GetInstance().VsUtil.CreateDatastore(selectedDs.VimMor);

                        // The explicit unmount runs only for a VMFS major version above 3, for
                        // example 5. For version 3 only the LUN detach runs.
                        if ((selectedDs.VmfsMajorVersion > 3) && (selectedDs.IsMountedOnHost(host)))
                            host.UnmountVmfsVolume(selectedDs);

                        if (host.IsScsiLunAttached(selectedDs))
                            host.DetachScsiLun(selectedDs);
                    }

                    if (isDetachIscsiLunAllSuccess)
                        this._deactiveNasTarget(selectedDs);

                    // Static targets are removed from both mounted and unmounted hosts whether or
                    // not the detach succeeded. The boolean result is not checked.
                    List<VsHostSystem> hosts = new List<VsHostSystem>();
                    hosts.AddRange(selectedDs.MountedHostList);
                    hosts.AddRange(selectedDs.UnmountedHostList);
                    this._removeIscsiDatastoreFromHosts(selectedDs, hosts);

                    if (isDetachIscsiLunAllSuccess)
                    {
                        task.SetProgressAndDescription(60, "Delete iSCSI target and LUN on ZENRATEC NAS");
                        // A second task tracks the NAS-side deletion separately from the overall
                        // destroy task.
                        taskRemoveFromNas = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DestoryIscsiTargetOnNas, VsTask.TaskRole.ZenratecPlugin);

                        bool bAllSuccess = true;
                        try
                        {
                            VsRemoteIscsi remoteIscsi = null;
                            Nas nas = null;
                            IscsiShare iscShare = null;
                            taskRemoveFromNas.SetProgressAndDescription(0, "Delete iSCSI target and LUN on ZENRATEC NAS");
                            // Deletion proceeds only if the first remote resolves to a share on an
                            // online appliance. For example, if the first remote is not iSCSI and
                            // the second is usable, the loop breaks with bAllSuccess already
                            // false, and nothing is deleted.
                            foreach (VsRemoteNas remote in selectedDs.RemoteNasList)
                            {
                                if (!(remote is VsRemoteIscsi))
                                {
                                    bAllSuccess = false;
                                    continue;
                                }

                                remoteIscsi = remote as VsRemoteIscsi;
                                nas = PluginCtrl.GetInstance().GetNasByIP(remoteIscsi.RemoteHost);
                                if (nas == null || !nas.IsOnline)
                                {
                                    bAllSuccess = false;
                                    continue;
                                }
                                iscShare = nas.GetIscsiShare(remoteIscsi.TargetIQN);
                                if (iscShare != null)
                                    break;
                                else
                                    bAllSuccess = false;
                            }

                            if (bAllSuccess)
                            {
                                List<IscsiLun> iscsiLunList = nas.GetIscsiLunList(remoteIscsi.TargetIQN);

                                // The LUN list is fetched before the target is deleted. A failed
                                // step marks the NAS task failed but does not stop the remaining
                                // deletions.
                                if (!nas.Util.DeleteIscsiTarget(iscShare.TargetIndex, NasUtil.DEFAULT_TIMEOUT))
                                    bAllSuccess = false;

                                foreach (IscsiLun iscsiLun in iscsiLunList)
                                {
                                    if (!nas.Util.DeleteIscsiLun(iscsiLun.LunIndex, NasUtil.DEFAULT_TIMEOUT))
                                        bAllSuccess = false;
                                }

                                try
                                {
                                    // The ACL is chosen by the IQN that matches the share's owner.
                                    // Any error while removing it is ignored and does not affect
                                    // bAllSuccess.
                                    IscsiTargetAcl acl = nas.GetIscsiTargetAcl(iscShare.TargetOwner.Equals("SCB") ? iscShare.TargetIqn_scb : iscShare.TargetIqn);
                                    nas.IscsiTargetAclList.Remove(acl);
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                            bAllSuccess = false;
                        }

                        // The NAS task result does not feed into the worker's outcome. The destroy
                        // task still completes successfully when NAS deletion failed.
                        taskRemoveFromNas.SetCompleted(bAllSuccess, "Completed", "Some operatrions failed.");
                    }
                }
                catch
                {
                    // Any unexpected exception cancels, and the completion handler reports that as
                    // a failed task.
                    args.Cancel = true;
                    return;
                }
            };

            _bgWorker.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
            {
                try
                {
                    if (args.Cancelled)
                    {
                        return;
                    }

                    // The mapping is removed and persisted only after a worker run that was not
                    // cancelled.
                    PluginCtrl.GetInstance().RemoveDsMap(selectedDs);
                    PluginCtrl.GetInstance().WriteToDatabase();
                }
                finally
                {
                    // This runs whether the run succeeded, was cancelled or threw in the handler,
                    // so the task is always closed and the wizard always unlocked.
                    task.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    PluginCtrl.GetInstance().NotifyQDs(null);
                    this.UnlockWizard();
                }
            };
            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Starts the NFS teardown on a worker. The NAS volume is deleted, and the datastore
        /// mapping dropped, only when every mounted and unmounted host is connected.
        /// </summary>
        private void _destroyNfsDs(VsDatastore selectedDs)
        {
            bool bNeedRemoveVolume = true;
            bool isForcePowerOff = _pageVMsList.IsForcePowerOff;
            VsTask task = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DestroyDatastore, VsTask.TaskRole.ZenratecPlugin);
            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += delegate(object source, DoWorkEventArgs args)
            {
                try
                {
                    VsRemoteNas remote = selectedDs.RemoteNasList[0];
                    string host = remote.RemoteHost;
                    String remotePath = ((VsRemoteNfs)remote).RemotePath;

                    Nas nas = PluginCtrl.GetInstance().GetNasByIP(host);
                    // An unknown or offline appliance cancels before any VM or host is touched.
                    if (nas == null || !nas.IsOnline)
                    {
                        args.Cancel = true;
                        return;
                    }

                    task.SetProgressAndDescription(0, "init");
                    if (selectedDs.Type != VsUtil.DsType.NFS)
                    {
                        args.Cancel = true;
                        return;
                    }

                    task.SetProgressAndDescription(0, "init");
                    List<VsVirtualMachine> allVms = selectedDs.ConnectedVirtualMachineList;
                    allVms.AddRange(selectedDs.DisconnectedVirtualMachineList);

                    task.SetProgressAndDescription(20, "Unregister virtual machine");
                    foreach (VsVirtualMachine vm in allVms)
                    {
                        if (vm.IsConnected && !vm.Unregister(isForcePowerOff))
                        {
                            string message = String.Format("{0}{1}{2}", StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error1"), vm.Name, StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error2"));
                            System.Windows.Forms.MessageBox.Show(message);
                            args.Cancel = true;
                            return;
                        }
                    }

                    task.SetProgressAndDescription(60, "Unmount datastore");
                    if (selectedDs.Type == VsUtil.DsType.NFS)
                    {
                        foreach (VsHostSystem host_nfs in selectedDs.MountedHostList)
                        {
                            // Disconnected hosts keep the datastore, and that also blocks the
                            // volume removal below.
                            if (host_nfs.isConnected)
                                host_nfs.RemoveDatastore(selectedDs);
                        }
                    }

                    task.SetProgressAndDescription(80, "Unmount datastore");

                    //Remove Nas Volume
                    List<VsHostSystem> hosts = new List<VsHostSystem>();
                    hosts.AddRange(selectedDs.MountedHostList);
                    hosts.AddRange(selectedDs.UnmountedHostList);
                    // A single disconnected host, mounted or unmounted, is enough to keep the NAS
                    // volume.
                    foreach (VsHostSystem h in hosts)
                    {
                        if (!h.isConnected)
                        {
                            bNeedRemoveVolume = false;
                        }
                    }

                    if (bNeedRemoveVolume)
                    {
                        // A failed volume removal cancels, but by then the datastore is already
                        // gone from the connected hosts, so the task is marked failed after those
                        // hosts have changed.
                        bool isSuccess = nas.Util.RemoveVolume(remotePath, NasUtil.DEFAULT_TIMEOUT);
                        if (!isSuccess)
                        {
                            args.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        // Without volume removal the worker ends successfully, so the task
                        // completes. The completion handler still keeps the datastore mapping
                        // because bNeedRemoveVolume is false.
                        task.SetProgressAndDescription(100, "No need to delete volume on NAS.");
                        args.Cancel = false;
                        return;
                    }
                }
                catch
                {
                    args.Cancel = true;
                    return;
                }
            };

            _bgWorker.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
            {
                try
                {
                    if (args.Cancelled)
                    {
                        return;
                    }

                    if (bNeedRemoveVolume)
                    {
                        PluginCtrl.GetInstance().RemoveDsMap(selectedDs);
                        PluginCtrl.GetInstance().WriteToDatabase();
                    }
                }
                finally
                {
                    task.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    PluginCtrl.GetInstance().NotifyQDs(null);
                    this.UnlockWizard();
                }
            };


            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Removes static iSCSI targets and rescans the HBA on each connected host, one thread per
        /// host. It then joins every thread, so it returns only after all hosts finish. Per-host
        /// errors are swallowed: with three hosts and one failing, it still returns true.
        /// </summary>
        private bool _removeIscsiDatastoreFromHosts(VsDatastore selectedDs, List<VsHostSystem> hosts)
        {
            try
            {
                int hostCount = hosts.Count;
                Thread[] refreshVmfsThreads = new Thread[hostCount];
                int iThreadIndex = 0;
                foreach (VsHostSystem host in hosts)
                {
                    // Each lambda captures the host of its own loop iteration, so every thread
                    // works on a different host.
                    refreshVmfsThreads[iThreadIndex] = new Thread(
                        () =>
                        {
                            try
                            {
                                if (host.isConnected)
                                {
                                    host.RemoveInternetScsiStaticTargets(selectedDs);
                                    host.RescanIscsiHba(selectedDs);
                                }
                            }
                            catch (Exception ex)
                            { }
                            return;
                        });
                    refreshVmfsThreads[iThreadIndex++].Start();
                }
                for (int i = 0; i < hostCount; ++i)
                {
                    refreshVmfsThreads[i].Join();
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disables the NAS target whose plain or SCB IQN matches the first remote's IQN, editing
        /// only the first match. Any failure, such as an unknown appliance or a non-numeric
        /// TargetIndex, returns false, and the caller ignores that result.
        /// </summary>
        private bool _deactiveNasTarget(VsDatastore selectedDs)
        {
            try
            {
                VsRemoteIscsi remote_iscsi = null;
                Nas nas = null;
                remote_iscsi = selectedDs.RemoteNasList.First() as VsRemoteIscsi;
                nas = PluginCtrl.GetInstance().GetNasByIP(remote_iscsi.RemoteHost);
                nas.Util.GetIscsiInfo(NasUtil.DEFAULT_TIMEOUT);

                foreach (IscsiShare iscsiShare in nas.IscsiShareList)
                {
                    if (remote_iscsi.TargetIQN.Equals(iscsiShare.TargetIqn) || remote_iscsi.TargetIQN.Equals(iscsiShare.TargetIqn_scb))
                    {
                        string targetAlias = iscsiShare.TargetAlias;
                        string targetName = iscsiShare.TargetName;
                        int targetIndex = Int32.Parse(iscsiShare.TargetIndex);
                        nas.Util.EditIscsiTargetStatus(targetAlias, targetName, targetIndex, false, NasUtil.DEFAULT_TIMEOUT);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
	}
}
