/*
 * Destroys a datastore that the user picks, together with its backing storage on a NAS, through a
 * three-step wizard. The constructor turns the plugin's working object into a reference and
 * records whether it is a single host; any other type is handled as a datacenter or, failing that,
 * a cluster. The chosen datastore is passed from the selection page to the VM list page in
 * DoOldPage, and DoFinish reads it there and branches to an iSCSI (VMFS) path or an NFS path. Each
 * path creates a task and runs the host and NAS steps on a BackgroundWorker, signalling failure
 * through args.Cancel. Its RunWorkerCompleted handler then drops the datastore mapping if the work
 * succeeded, completes the task, refreshes the datastore view and unlocks the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VpxClientCommon.WizardFramework;
using System.Windows.Forms;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.NAS;
using System.ComponentModel;
using System.Threading;



namespace ZENRATEC.VSClient.GUI.UnmountDatastore {
    /// <summary>
    /// Reuses the unmount wizard's page fields (_pageSelectDS, _pageVMsList, _pageSummary) but
    /// fills them with destroy-mode pages and a finish step that removes storage on the NAS.
    /// </summary>
    class DestroyDsWizardForHs : UnmountDsWizard {
        /// <summary>
        /// Reference for the object the wizard was opened on. It stays null when conversion fails,
        /// and then _isHostSystem also stays false.
        /// </summary>
        private Vim25Api.ManagedObjectReference _workingVimMor = null;
        /// <summary>
        /// True only for "HostSystem". Every scope check later tests "Datacenter" next and treats
        /// any other type as a cluster.
        /// </summary>
        private bool _isHostSystem = false;
        /// <summary>
        /// Worker of the destroy that DoFinish started. DoFinish uses null here to tell that no
        /// background work is pending.
        /// </summary>
        private BackgroundWorker _bgWorker;

        public DestroyDsWizardForHs()
            : base() {
            // The title is the working object's entry name, then " - ", then the localized destroy
            // title. It is set before the null check below, so it is set even when conversion
            // fails.
            this.Text = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor) + " - " +
                StringTable.GetString("UNMOUNT_WIZARD_MSG_title_destroy");
            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);
            // An early return leaves _isHostSystem false, so a null reference falls into the
            // cluster branch when a destroy runs.
            if (_workingVimMor == null) {
                return;
            }
            _isHostSystem = (_workingVimMor.type == "HostSystem");
        }

        /// <summary>
        /// Pages are shown in the order they are added: select datastore, review VMs, summary.
        /// </summary>
        public override void AddPages() {
            // Built in Destroy mode, with the host-specific hint for step one.
            _pageSelectDS = new UnDsSelectDsPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_1"),
                StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_1"), StringTable.GetString("ESX_DESTROY_WIZARD_HINT_step1"),
                UnmountDsWizard.FUNCTION_MODE.Destroy);
            _pageVMsList = new UnDsVMsListPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"),
                StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"), StringTable.GetString("DESTROY_WIZARD_HINT_step2"));
            _pageSummary = new TocSummaryPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_3"),
                StringTable.GetString("DESTROY_WIZARD_HINT_step3"));

            // Preallocate(3) matches the three AddPage calls. Initialize runs only after all pages
            // are added.
            mPages.Preallocate(3);
            mPages.AddPage(_pageSelectDS);
            mPages.AddPage(_pageVMsList);
            mPages.AddPage(_pageSummary);
            mPages.Initialize();
        }

        /// <summary>
        /// Called on page moves with the page being entered. When the VM list page is entered, the
        /// datastore picked on step one is copied to it, so that page and DoFinish work on the same
        /// datastore. Entering the first page or the summary changes nothing.
        /// </summary>
        protected override void DoOldPage(TocWizard.MoveType mt) {
            if (PageEntering == _pageSelectDS) {
                return;
            }
            if (PageEntering == _pageVMsList) {
                _pageVMsList.SelectedDs = _pageSelectDS.SelectedDs;
            }
        }

        /// <summary>
        /// Cancel only releases the wizard lock. e is left unchanged, so the cancel goes ahead.
        /// </summary>
        public override void DoCancel(CancelEventArgs e) {
            UnlockWizard();
        }

        /// <summary>
        /// Chooses the destroy path by datastore type. A type that is neither VMFS nor NFS starts
        /// no worker, so the null check below unlocks the wizard at once.
        /// </summary>
        public override void DoFinish() {
            // Read from the VM list page because DoOldPage copied the selection there.
            VsDatastore selectedDs = _pageVMsList.SelectedDs;
            if (selectedDs.Type.Equals(VsUtil.DsType.VMFS)) {
                _destroyIscsiDs(selectedDs);
            } else if (selectedDs.Type.Equals(VsUtil.DsType.NFS)) {
                _destroyNfsDs(selectedDs);
            }
            // This notify runs right after the background work is started, not after it finishes.
            // RunWorkerCompleted repeats it and unlocks once the work ends, so the wizard is
            // unlocked here only when no work was started.
            PluginCtrl.GetInstance().NotifyQDs(null);
            if (_bgWorker == null)
                UnlockWizard();
        }

        /// <summary>
        /// Destroys a VMFS datastore on an iSCSI LUN in stages. It checks that the target holds a
        /// single LUN, unregisters VMs on hosts in scope, unmounts and detaches the LUN on those
        /// hosts, and then removes static targets. Finally it either deletes the target and LUNs on
        /// the NAS or, when some host of the datastore lies outside the scope, only removes ACL
        /// entries.
        /// </summary>
        private void _destroyIscsiDs(VsDatastore selectedDs) {
            // Read on the UI thread before the worker starts; the DoWork delegate uses this
            // captured value.
            bool isForcePowerOff = _pageVMsList.IsForcePowerOff;
            // Created before the worker starts, so DoWork can set its state and progress and
            // RunWorkerCompleted can complete it.
            VsTask taskRemoveFromNas =
                PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DestroyDatastore, VsTask.TaskRole.ZenratecPlugin);

            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += delegate(object source, DoWorkEventArgs args) {
                // Any exception that escapes these steps sets Cancel in the outer catch, so the
                // task is reported as failed and the mapping is kept.
                try {
                    taskRemoveFromNas.SetState(Vim25Api.TaskInfoState.running);
                    //check the NAS, currently only support iSCSI ds
                    if (selectedDs.Type != VsUtil.DsType.VMFS) {
                        args.Cancel = true;
                        return;
                    }
                    //cannot destory this iSCSI ds, due to multiple Lun targets
                    bool multiple_lun = false;
                    // Uses the first remote host and the first remote NAS entry. Any exception,
                    // such as an empty list, a NAS lookup that returns null or an entry that is
                    // not iSCSI, is treated like multiple LUNs and aborts the destroy. For
                    // example, 2 LUNs on the target abort it and 1 LUN lets it go on.
                    try {
                        string nasIp = selectedDs.RemoteNasHost[0];
                        VsRemoteNas _remoteNas = selectedDs.RemoteNasList[0];
                        VsRemoteIscsi _remoteIscsi = _remoteNas as VsRemoteIscsi;
                        Nas nas = PluginCtrl.GetInstance().GetNasByIP(nasIp);
                        List<IscsiLun> lunList = nas.GetIscsiLunList(_remoteIscsi.TargetIQN);
                        multiple_lun = (lunList.Count >= 2) ? true : false;
                    } catch {
                        multiple_lun = true;
                    }
                    if (multiple_lun) {
                        args.Cancel = true;
                        string ErrorMsg = string.Format("{0}", StringTable.GetString("DESTROY_WIZARD_MSG_WARN_MULTIPLE_LUN_TARGET"));
                        MessageBox.Show(ErrorMsg);
                        return;
                    }

                    // Stays true only while every host that knows the datastore is in the working
                    // scope and connected. Once it is false, the NAS target and LUNs are kept and
                    // only host-side settings and ACL entries are removed.
                    bool isNasTargetFound = true;
                    //get current Host
                    List<VsHostSystem> connectedHosts = new List<VsHostSystem>();
                    // The scope is this one host, all hosts of the datacenter, or all hosts of the
                    // cluster.
                    if (_isHostSystem) {
                        connectedHosts.Add(PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor));
                    } else {
                        if (_workingVimMor.type == "Datacenter") {
                            connectedHosts = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                        } else {
                            connectedHosts = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);
                        }
                    }
                    //start to unregister VMs
                    taskRemoveFromNas.SetProgressAndDescription(0, "init");
                    // A new list, so adding the disconnected VMs does not change the datastore's
                    // own connected list.
                    List<VsVirtualMachine> vmlist = new List<VsVirtualMachine>(selectedDs.ConnectedVirtualMachineList);
                    vmlist.AddRange(selectedDs.DisconnectedVirtualMachineList);
                    taskRemoveFromNas.SetProgressAndDescription(10, "Unregister virtual machine");
                    foreach (VsVirtualMachine vm in vmlist) {
                        foreach (VsHostSystem hs in connectedHosts) {
                            // Only VMs that are connected and run on a host in the working scope
                            // are unregistered. If an unregister fails, Cancel is set and the
                            // destruction stops before anything is unmounted.
                            if (hs.VimMor.Value == vm.HostSystem.VimMor.Value && vm.IsConnected) {
                                if (!vm.Unregister(isForcePowerOff)) {
                                    string ErrorMsg = string.Format("{0}{1}{2}",
                                        StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error1"), vm.Name,
                                        StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error2"));
                                    MessageBox.Show(ErrorMsg);
                                    args.Cancel = true;
                                    return;
                                }
                            }
                        }
                    }

                    taskRemoveFromNas.SetProgressAndDescription(30, "Destroy datastore");
                    // Every host that knows the datastore, mounted or not, is checked against the
                    // scope.
                    List<VsHostSystem> hslist = new List<VsHostSystem>();
                    hslist.AddRange(selectedDs.MountedHostList);
                    hslist.AddRange(selectedDs.UnmountedHostList);
                    // The datastore is reloaded after the VMs are unregistered, and again for each
                    // host below, so each mount check sees the state left by the previous unmount.
                    // The lambda captures the parameter, so RunWorkerCompleted also sees this
                    // reloaded object.
                    selectedDs = PluginCtrl.GetInstance().VsUtil.CreateDatastore(selectedDs.VimMor);
                    VsHostSystem taskHost;
                    foreach (VsHostSystem hs in hslist) {
                        // Hosts are matched by reference value, not by object, because the scope
                        // list and the datastore's host lists hold separate objects.
                        taskHost = connectedHosts.Find(vhs => vhs.VimMor.Value == hs.VimMor.Value);
                        if (taskHost == null) {
                            isNasTargetFound = false;
                            continue;
                        }
                        if (!taskHost.isConnected) {
                            isNasTargetFound = false;
                            continue;
                        }
                        selectedDs = PluginCtrl.GetInstance().VsUtil.CreateDatastore(selectedDs.VimMor);
                        // Only volumes with a VMFS major version above 3 are unmounted explicitly.
                        // The LUN is detached on any version when the host reports it attached.
                        if (selectedDs.VmfsMajorVersion > 3)
                            if (selectedDs.IsMountedOnHost(hs))
                                hs.UnmountVmfsVolume(selectedDs);
                        if (hs.IsScsiLunAttached(selectedDs))
                            hs.DetachScsiLun(selectedDs);
                    }


                    // Single-host scope: the host is rebuilt from the working reference and its
                    // iSCSI settings are removed directly.
                    if (_isHostSystem) {
                        VsHostSystem hs = PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor);
                        VsRemoteIscsi _rIscsi = null;
                        Nas _rNas = null;
                        // When the target must stay, the host's iSCSI connection is found by the
                        // datastore's first SCSI disk name, giving the NAS and initiator to drop
                        // from the target ACL. Only the first match is used.
                        if (!isNasTargetFound) {
                            List<VsRemoteIscsi> remoteIscsiList = hs.GetRemoteIscsiByNaa(selectedDs.ScsiDiskNames[0]);
                            if (remoteIscsiList != null) {
                                _rIscsi = remoteIscsiList[0];
                                _rNas = PluginCtrl.GetInstance().GetNasByIP(_rIscsi.RemoteHost);
                            }
                        }
                        // The target is disabled on the NAS before this host's static targets are
                        // removed and the HBA is rescanned.
                        if (isNasTargetFound) {
                            _deactiveNasTarget(selectedDs);
                        }
                        //ok, we can remove the remote iSCSI target setting on this host.
                        if (hs.isConnected) {
                            // Skipped for a disconnected host; the ACL step below still runs if a
                            // NAS was found.
                            taskRemoveFromNas.SetProgressAndDescription(50, "Remove iScsi Static Targets");
                            hs.RemoveInternetScsiStaticTargets(selectedDs);
                            taskRemoveFromNas.SetProgressAndDescription(60, "Rescan iScsi HBA");
                            hs.RescanIscsiHba(selectedDs);
                        }
                        // The ACL entry is deleted only when the NAS still lists this host's
                        // initiator for the target.
                        if (!isNasTargetFound && _rNas != null) {
                            if (_rNas.IsInitiatorIqnInTargetAcl(_rIscsi.TargetIQN, _rIscsi.InitiatorIQN)) {
                                taskRemoveFromNas.SetProgressAndDescription(70, "Remove iScsi Acl Setting");
                                _rNas.Util.DeleteIscsiAcl(_rIscsi.TargetIQN, _rIscsi.InitiatorIQN, NasUtil.DEFAULT_TIMEOUT);//remove acl
                            }
                        }
                    } else {
                        // The scope's host list is fetched again rather than reusing
                        // connectedHosts.
                        List<VsHostSystem> conHsList = null;
                        if (_workingVimMor.type == "Datacenter") {
                            conHsList = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                        } else {
                            conHsList = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);
                        }
                        List<Nas> naslist = new List<Nas>();
                        List<VsRemoteIscsi> remoteList = new List<VsRemoteIscsi>();
                        // naslist and remoteList are filled together, so equal indexes describe
                        // the same host's connection. A NAS lookup may add null, which the loop
                        // below skips.
                        if (!isNasTargetFound) {
                            foreach (VsHostSystem hs in conHsList) {
                                if (!hs.isConnected) {
                                    continue;
                                }
                                List<VsRemoteIscsi> remoteIscsiList = hs.GetRemoteIscsiByNaa(selectedDs.ScsiDiskNames[0]);
                                VsRemoteIscsi _rIscsi = null;
                                Nas _rNas = null;
                                if (remoteIscsiList != null) {
                                    _rIscsi = remoteIscsiList[0];
                                    _rNas = PluginCtrl.GetInstance().GetNasByIP(_rIscsi.RemoteHost);
                                    naslist.Add(_rNas);
                                    remoteList.Add(_rIscsi);
                                }
                            }
                        }
                        if (isNasTargetFound) {
                            _deactiveNasTarget(selectedDs);
                        }
                        //ok, we can remove the remote iSCSI target setting on this host.
                        taskRemoveFromNas.SetProgressAndDescription(50, "Remove iScsi Static Targets and Luns");
                        // Runs removal on all scope hosts in parallel and waits for all of them.
                        // Its bool result is not checked, so failures here do not cancel the
                        // destroy.
                        _removeIscsiDatastoreFromHosts(selectedDs, conHsList);
                        for (int i = 0; i < naslist.Count; i++) {
                            // Read by index, as two hosts may resolve to the same Nas object.
                            Nas _rNas = naslist[i];
                            VsRemoteIscsi _rIscsi = remoteList[i];
                            if (_rNas != null && _rNas.IsInitiatorIqnInTargetAcl(_rIscsi.TargetIQN, _rIscsi.InitiatorIQN)) {
                                taskRemoveFromNas.SetProgressAndDescription(80, "Remove iScsi Acl Setting");
                                _rNas.Util.DeleteIscsiAcl(_rIscsi.TargetIQN, _rIscsi.InitiatorIQN, NasUtil.DEFAULT_TIMEOUT);//remove acl
                            }
                        }
                    }


                    // With the target kept, the worker ends as a success, so RunWorkerCompleted
                    // still removes the mapping and writes the database.
                    if (!isNasTargetFound) {
                        taskRemoveFromNas.SetProgressAndDescription(100, "No need to delete target and lun on NAS.");
                        args.Cancel = false;
                        return;
                    }
                    //try to delete target & Lun on NAS.
                    bool operationSuccess = true;
                    // Looks through the remote entries for an online NAS that has a share for the
                    // target IQN. Deletion runs only if operationSuccess is still true after this
                    // loop.
                    try {
                        VsRemoteIscsi _remoteIscsi = null;
                        Nas _nas = null;
                        IscsiShare _share = null;
                        taskRemoveFromNas.SetProgressAndDescription(80, "Checking ZENRATEC NAS status");
                        //find first available iscsi target
                        foreach (VsRemoteNas _remoteNas in selectedDs.RemoteNasList) {
                            if (!(_remoteNas is VsRemoteIscsi)) {
                                operationSuccess = false;
                                continue;
                            }
                            _remoteIscsi = _remoteNas as VsRemoteIscsi;
                            _nas = PluginCtrl.GetInstance().GetNasByIP(_remoteIscsi.RemoteHost);
                            if (_nas == null || !_nas.IsOnline) {
                                operationSuccess = false;
                                continue;
                            }
                            _share = _nas.GetIscsiShare(_remoteIscsi.TargetIQN);
                            if (_share != null) {
                                break;
                            }
                            operationSuccess = false;
                        }
                        if (operationSuccess) {
                            //store current lun list for disable CAAW and delete lun
                            List<IscsiLun> currIsLunList = _nas.GetIscsiLunList(_remoteIscsi.TargetIQN);
                            taskRemoveFromNas.SetProgressAndDescription(80, "Delete iSCSI target on ZENRATEC NAS");
                            //delete iSCSI target
                            if (!_nas.Util.DeleteIscsiTarget(_share.TargetIndex, NasUtil.DEFAULT_TIMEOUT)) {
                                operationSuccess = false;
                            }
                            taskRemoveFromNas.SetProgressAndDescription(90, "Delete iSCSI LUN on ZENRATEC NAS");
                            //delete iSCSI LUN
                            foreach (IscsiLun lun in currIsLunList) {
                                if (!_nas.Util.DeleteIscsiLun(lun.LunIndex, NasUtil.DEFAULT_TIMEOUT)) {
                                    operationSuccess = false;
                                }
                            }
                            try {
                                // The ACL is looked up by the SCB IQN when the share's owner is
                                // "SCB", and by the plain IQN otherwise. Only the local ACL list
                                // is changed, and a failure here is ignored.
                                IscsiTargetAcl iTargetAcl = _nas.GetIscsiTargetAcl(_share.TargetOwner.Equals("SCB") ? _share.TargetIqn_scb : _share.TargetIqn); //store current target acl
                                _nas.IscsiTargetAclList.Remove(iTargetAcl);
                            } catch { } //local record is lost on ZENRATEC NAS
                        }
                    } catch {
                        // An exception counts as a failed deletion. The result is passed on
                        // below, and the task is completed in RunWorkerCompleted.
                        operationSuccess = false;
                    }
                    // A failure in any NAS step makes the task fail and keeps the datastore
                    // mapping.
                    args.Cancel = !operationSuccess;
                }
                catch (Exception) {
                    args.Cancel = true;
                }

            };
            // Runs after DoWork ends. Cancelled reflects args.Cancel set there, since DoWork
            // catches its own exceptions. The finally block completes the task, refreshes and
            // unlocks on both success and failure.
            _bgWorker.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args) {
                try {
                    if (args.Cancelled) {
                        return;
                    }
                    // The mapping is removed for the datastore object that DoWork last assigned to
                    // the captured selectedDs, and the database is written after that.
                    PluginCtrl.GetInstance().RemoveDsMap(selectedDs);
                    PluginCtrl.GetInstance().WriteToDatabase(); //!!!Must at here
                } finally {
                    // Passes the success flag along with one message for success and one for
                    // failure.
                    taskRemoveFromNas.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    PluginCtrl.GetInstance().NotifyQDs(null);
                    UnlockWizard();
                }
            };
            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Destroys an NFS datastore. It unregisters VMs on hosts in scope and removes the
        /// datastore from mounted hosts in scope. It then deletes the whole volume on the NAS, or,
        /// if some host lies outside the scope or is disconnected, keeps the volume and only
        /// removes the hosts' IPs from the NFS ACL.
        /// </summary>
        private void _destroyNfsDs(VsDatastore selectedDs) {
            bool isForcePowerOff = _pageVMsList.IsForcePowerOff;
            // Shared by both delegates. DoWork clears it when the volume must stay, and the
            // completed handler then keeps the datastore mapping.
            bool bNeedRemoveVolume = true;
            VsTask taskRemoveFromNas =
                PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DestroyDatastore, VsTask.TaskRole.ZenratecPlugin);

            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += delegate(object source, DoWorkEventArgs args) {
                try {
                    //try to get oriPath
                    VsRemoteNas _remoteNas = selectedDs.RemoteNasList[0];
                    string nasIp = _remoteNas.RemoteHost;
                    string nfsVolPath = ((VsRemoteNfs)_remoteNas).RemotePath;
                    Nas nas = PluginCtrl.GetInstance().GetNasByIP(nasIp);
                    // An unknown or offline NAS cancels before the task is set to running.
                    if (nas == null || !nas.IsOnline) {
                        args.Cancel = true;
                        return;
                    }
                    taskRemoveFromNas.SetState(Vim25Api.TaskInfoState.running);
                    if (selectedDs.Type != VsUtil.DsType.NFS) {
                        args.Cancel = true;
                        return;
                    }
                    //get current Host
                    List<VsHostSystem> connectedHosts = new List<VsHostSystem>();
                    if (_isHostSystem) {
                        connectedHosts.Add(PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor));
                    } else {
                        if (_workingVimMor.type == "Datacenter") {
                            connectedHosts = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                        } else {
                            connectedHosts = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);
                        }
                    }
                    //start to unregister VMs
                    taskRemoveFromNas.SetProgressAndDescription(0, "init");
                    List<VsVirtualMachine> vmlist = selectedDs.ConnectedVirtualMachineList;
                    vmlist.AddRange(selectedDs.DisconnectedVirtualMachineList);
                    taskRemoveFromNas.SetProgressAndDescription(20, "Unregister virtual machine");
                    foreach (VsVirtualMachine vm in vmlist) {
                        foreach (VsHostSystem hs in connectedHosts) {
                            if (hs.VimMor.Value == vm.HostSystem.VimMor.Value && vm.IsConnected) {
                                if (!vm.Unregister(isForcePowerOff)) {
                                    string ErrorMsg = string.Format("{0}{1}{2}",
                                        StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error1"), vm.Name,
                                        StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error2"));
                                    MessageBox.Show(ErrorMsg);
                                    args.Cancel = true;
                                    return;
                                }
                            }
                        }
                    }

                    //start to unmount datastore.
                    List<string> removingNasIpList = new List<string>();
                    taskRemoveFromNas.SetProgressAndDescription(60, "Unmount datastore");
                    // Removes the datastore from each mounted host that is in scope and connected,
                    // and collects all of that host's IPs. For example, one such host with two IPs
                    // adds two entries for the ACL step.
                    if (selectedDs.Type == VsUtil.DsType.NFS) {
                        foreach (VsHostSystem hs in selectedDs.MountedHostList) {
                            foreach (VsHostSystem taskHost in connectedHosts) {
                                if (taskHost.isConnected && taskHost.VimMor.Value == hs.VimMor.Value) {
                                    hs.RemoveDatastore(selectedDs);
                                    removingNasIpList.AddRange(hs.IpList);
                                }
                            }
                        }
                    }

                    taskRemoveFromNas.SetProgressAndDescription(80, "Destroy datastore");
                    List<VsHostSystem> hslist = new List<VsHostSystem>();
                    hslist.AddRange(selectedDs.MountedHostList);
                    hslist.AddRange(selectedDs.UnmountedHostList);
                    // This loop only decides whether the volume can be deleted; no host is changed
                    // here.
                    foreach (VsHostSystem hs in hslist) {
                        VsHostSystem taskHost = connectedHosts.Find(vhs => vhs.VimMor.Value == hs.VimMor.Value);
                        if (taskHost == null) {
                            bNeedRemoveVolume = false;
                            continue;
                        }
                        if (!taskHost.isConnected) {
                            bNeedRemoveVolume = false;
                            continue;
                        }
                    }
                    // Deletes the whole NFS volume on the NAS. If the call returns false, the
                    // worker cancels and the mapping is kept.
                    if (bNeedRemoveVolume) {
                        bool bResult = nas.Util.RemoveVolume(nfsVolPath, NasUtil.DEFAULT_TIMEOUT);
                        if (!bResult) {
                            args.Cancel = true;
                            return;
                        }
                    }
                    else {
                        // The volume stays, and only the IPs of hosts that unmounted it are
                        // removed from its NFS ACL. The result of DeleteNfsAcl is not checked, and
                        // the worker ends as a success.
                        taskRemoveFromNas.SetProgressAndDescription(100, "No need to delete volume on NAS.");
                        nas.Util.DeleteNfsAcl(
                            nfsVolPath, removingNasIpList.ToArray(), NasUtil.DEFAULT_TIMEOUT);
                        args.Cancel = false;
                        return;
                    }
                }
                catch (Exception) {
                    args.Cancel = true;
                }
            };
            _bgWorker.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args) {
                try {
                    if (args.Cancelled) {
                        return;
                    }
                    // On a successful run that kept the volume, the mapping stays while the task
                    // still reports success.
                    if (bNeedRemoveVolume) {//only remove ds when really destroy the volume
                        PluginCtrl.GetInstance().RemoveDsMap(selectedDs);
                        PluginCtrl.GetInstance().WriteToDatabase(); //!!!Must at here
                    }
                } finally {
                    taskRemoveFromNas.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    PluginCtrl.GetInstance().NotifyQDs(null);
                    UnlockWizard();
                }
            };
            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Remove IScsi target datastore from hosts.
        /// (safe when run in non-ui thread)
        /// </summary>
        /// <param name="selectedDs"></param>
        private bool _removeIscsiDatastoreFromHosts(VsDatastore selectedDs, List<VsHostSystem> vhslist) {
            try {
                int count = vhslist.Count;
                Thread[] ts = new Thread[count];
                int i = 0;
                foreach (VsHostSystem hs in vhslist) {
                    // The lookup runs on the calling thread. taskHost is declared inside the loop,
                    // so each thread closes over its own host.
                    VsHostSystem taskHost = selectedDs.MountedHostList.Find(vhs => vhs.VimMor.Value == hs.VimMor.Value);
                    if (taskHost == null) {
                        taskHost = selectedDs.UnmountedHostList.Find(vhs => vhs.VimMor.Value == hs.VimMor.Value);
                    }
                    // The mounted host list is searched first and the unmounted list second, so a
                    // host found in neither is skipped by its thread.
                    ts[i] = new Thread(delegate() {
                        try {
                            if (taskHost != null && taskHost.isConnected) {
                                taskHost.RemoveInternetScsiStaticTargets(selectedDs);//does not handle iscsi acl in target server.
                                taskHost.RescanIscsiHba(selectedDs);
                            }
                        } catch (Exception) { }
                    });
                    ts[i++].Start();
                }
                // Joining waits for every host, so the ACL cleanup in the caller starts only after
                // all rescans end.
                for (i = 0; i < count; i++) {
                    ts[i].Join();
                }
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disables the NAS target behind the first remote entry. The NAS share list is refreshed
        /// first, then the first share whose IQN or SCB IQN matches is disabled. Returns false on
        /// any exception, for example when the first entry is not iSCSI and the lookup below fails
        /// on null.
        /// </summary>
        private bool _deactiveNasTarget(VsDatastore selectedDs) {
            try {
                VsRemoteIscsi _remoteIscsi = null;
                Nas nas = null; ;
                //use first found remoteIscsi
                _remoteIscsi = selectedDs.RemoteNasList.First() as VsRemoteIscsi;
                nas = PluginCtrl.GetInstance().GetNasByIP(_remoteIscsi.RemoteHost);
                nas.Util.GetIscsiInfo(NasUtil.DEFAULT_TIMEOUT);//refresh iscsiShareList
                foreach (IscsiShare share in nas.IscsiShareList) {
                    if (_remoteIscsi.TargetIQN.Equals(share.TargetIqn)
                        || _remoteIscsi.TargetIQN.Equals(share.TargetIqn_scb)) {
                        string targetAlias = share.TargetAlias;//set local
                        string targetName = share.TargetName;//set local
                        // TargetIndex is held as a string. A value that is not a number throws,
                        // and the method returns false.
                        int targetIndex = int.Parse(share.TargetIndex);
                        // Keeps the share's alias and name and passes false as the status, for the
                        // matched target only; the loop stops after this one.
                        nas.Util.EditIscsiTargetStatus(targetAlias, targetName, targetIndex, false, NasUtil.DEFAULT_TIMEOUT);
                        break;
                    }
                }
            }
            catch (Exception) {
                return false;
            }
            return true;
        }


    }
}
