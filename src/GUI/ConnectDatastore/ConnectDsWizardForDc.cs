/*
 * Runs the reconnect wizard that reattaches selected NFS and VMFS datastores to a chosen host.
 * Leaving the datastore page decides whether the HBA page is shown. Finish hands the selected host
 * and datastore list to a BackgroundWorker that reports progress on a vSphere task. NFS datastores
 * are reconnected by opening the NAS share ACL to the host's IPs and recreating the NFS mount.
 * VMFS datastores go through ACL grants, static iSCSI targets, multipath policy, LUN attach and a
 * polled mount. The completion handler refreshes datastores and the database only when the run was
 * not cancelled, and notifies listeners in every case.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.GUI;
using ZENRATEC.VSClient.GUI.CreateDatastore;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.GuiUtil;
using ZENRATEC.VSClient.Util.VSphere;
using Vim25Api;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    /// <summary>
    /// Reconnect-Wizard called from DataCenter
    /// </summary>
    public class ConnectDsWizardForDc : ConnectDsWizard
    {
        /// <summary>
        /// Managed object the connect task is created against. Set here from the working object;
        /// the datastore-based subclasses replace it with the datastore's reference after this
        /// constructor runs.
        /// </summary>
        protected ManagedObjectReference _workingVimMor;

        /// <summary>
        /// Replaced on each Finish. Its DoWork and RunWorkerCompleted handlers share the task, host
        /// and datastore list captured in DoFinish.
        /// </summary>
        protected BackgroundWorker _bgWorker;

        public ConnectDsWizardForDc()
            : base()
        {
            Text = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor) + " - " + StringTable.GetString("QPlugin.menu.reconnect.new");
            // The working object is converted to a vSphere reference once, here, so DoFinish can
            // create the task without looking it up again.
            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);
        }

        /**
         * 1.SelectDsPage
         * 2.HbaPage
         * 3.SummayPage
         */
        public override void AddPages()
        {
            // Pages are added in the order datastore selection, HBA selection, summary. DoOldPage
            // and ConnectIscsiDs read the selections from _pageSelectDS and _pageSelectHba.
            _pageSelectDS = new ConnDsSelectDsPageForDc(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_1"), StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_1"), StringTable.GetString("RECONNECT_WIZARD_HINT_step1"));
            _pageSelectHba = new ConnDsSelectHbaPage(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_3"), StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_3"), StringTable.GetString("RECONNECT_WIZARD_HINT_step1"));
            _pageSummary = new TocSummaryPage(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_2"), StringTable.GetString("RECONNECT_WIZARD_HINT_step2"));

            mPages.Preallocate(2);
            mPages.AddPage(_pageSelectDS);
            mPages.AddPage(_pageSelectHba);
            mPages.AddPage(_pageSummary);

            mPages.Initialize();
        }

        protected override void DoOldPage(TocWizard.MoveType mt)
        {
            // The HBA page matters only for iSCSI-backed VMFS. The flag becomes true as soon as
            // any selected entry qualifies, and later entries cannot clear it.
            if (mPageLeaving == _pageSelectDS)
            {
                bool isYesUseIscsi = false;
                foreach (object ds in _pageSelectDS.SelectedDsList)
                {
                    if (ds is VsDatastore)
                    {
                        if (((VsDatastore)ds).Type == VsUtil.DsType.VMFS)
                        {
                            isYesUseIscsi = true;
                        }
                    }
                    else
                    {
                        // Entries that are not VsDatastore are cast to PluginCtrl.DsMap, so the
                        // selection may hold only these two types. For example, an NFS VsDatastore
                        // plus a DsMap with type string "iSCSI" shows the HBA page.
                        string dsTypeStr = ((PluginCtrl.DsMap)ds).DsTypeString;
                        if (dsTypeStr == "VMFS"
                            || dsTypeStr == "iSCSI")
                        {
                            isYesUseIscsi = true;
                        }
                    }
                }
                ShowSelectHbaPage(isYesUseIscsi);
            }
        }

        /// <summary>
        /// Overrides the base cancel handling with no action, so cancelling adds no step of its own
        /// here.
        /// </summary>
        public override void DoCancel(CancelEventArgs e)
        {
        }

        // OK button in summary page
        public override void DoFinish()
        {
            // Selections are read on the UI thread before the worker starts, so the background
            // code works on these captured references rather than on the pages.
            VsHostSystem hs = _pageSelectDS.SelectedHs;
            ArrayList dsObjList = _pageSelectDS.SelectedDsList;
            var task = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.ConnectDatastore, VsTask.TaskRole.ZenratecPlugin);
            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += delegate(object source, DoWorkEventArgs args)
            {
                bool useIscsi = false;
                foreach (Object dsObj in dsObjList)
                {
                    try
                    {
                        // The task is set to running again for each datastore. Every item runs in
                        // its own try, so one failing datastore does not stop the rest.
                        task.SetState(TaskInfoState.running);
                        if (dsObj is VsDatastore)
                        {
                            VsDatastore queryDs = dsObj as VsDatastore;
                            if (queryDs.Type == VsUtil.DsType.NFS)
                            {
                                if (ConnectNfsDs(hs, queryDs))
                                    continue;
                            }
                            else if (queryDs.Type == VsUtil.DsType.VMFS)
                            {
                                useIscsi = true;
                                if (ConnectIscsiDs(hs, queryDs))
                                    continue;
                            }
                        }
                        else if (dsObj is PluginCtrl.DsMap)
                        {
                            PluginCtrl.DsMap queryDsMap = dsObj as PluginCtrl.DsMap;
                            // Map entries typed VMFS are skipped here; only VsDatastore entries go
                            // through the iSCSI connect path.
                            if (queryDsMap.DsType == VsUtil.DsType.VMFS)
                                continue;
                            else if (queryDsMap.DsType == VsUtil.DsType.NFS)
                            {
                                PluginCtrl.NfsDsMap nfsDsMap = queryDsMap as PluginCtrl.NfsDsMap;
                                if (!ConnectNfsDs(hs, nfsDsMap.DsName, nfsDsMap.NasServer, nfsDsMap.RemotePath, nfsDsMap.RemoteShareName))
                                    continue;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception marks the whole run as cancelled, which makes the
                        // completion handler report failure and skip the refresh. The loop still
                        // moves on to the next datastore.
                        args.Cancel = true;
                        continue;
                    }
                }
                // Runs after every datastore has been tried. If a VMFS datastore was processed but
                // the host has no iSCSI HBA, the user is warned and the run counts as failed.
                if (useIscsi && hs.IscsiHbaList.Count == 0)
                {
                    string warnText = String.Format("{0}: {1}\n {2}", StringTable.GetString("CREATE_WIZARD_MSG_esx_no_iscsi"), hs.Name, StringTable.GetString("CREATE_WIZARD_MSG_esx_no_iscsi_suggestion"));
                    MessageBox.Show(warnText);
                    args.Cancel = true;
                }
            };

            _bgWorker.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
            {
                // Cancelled, set either by an exception or by the missing-HBA check, decides
                // whether the task ends as success or failure.
                task.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                try
                {
                    if (args.Cancelled) return;
                    PluginCtrl.GetInstance().DiscoverDatastores();
                    //check db
                    PluginCtrl.GetInstance().UpdateAllDsName();
                    PluginCtrl.GetInstance().DbCtrl.WriteToDatabase();
                }
                finally
                {
                    // In the finally block so listeners are notified on failure too, and even if
                    // discovery or the database write throws.
                    PluginCtrl.GetInstance().NotifyQDs(null);
                }
            };

            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Each remote share of the datastore is passed to the five-argument overload. Their
        /// individual results are not combined, and the method returns true once all shares have
        /// been tried.
        /// </summary>
        protected bool ConnectNfsDs(VsHostSystem hs, VsDatastore ds)
        {
            foreach (VsRemoteNas remoteNas in ds.RemoteNasList)
            {
                VsRemoteNfs remoteNfs = remoteNas as VsRemoteNfs;
                ConnectNfsDs(hs, ds.Name, remoteNfs.RemoteHost, remoteNfs.RemotePath, remoteNfs.RemoteShareName);
            }
            return true;
        }

        /// <summary>
        /// Returns false when the NAS for the host address is unknown or offline, when the export
        /// ACL cannot be set, or when creating the mount yields null.
        /// </summary>
        protected bool ConnectNfsDs(VsHostSystem hs, string dsName, string remoteHost, string remotePath, string remoteShareName)
        {
            Nas nas = PluginCtrl.GetInstance().GetNasByIP(remoteHost);
            if (nas == null || !nas.IsOnline)
            {
                return false;
            }
            // All of the host's IP addresses are added to the share ACL before the mount, so the
            // host can reach the export when the datastore is created.
            if (!nas.Util.SetNfsAcl(remoteShareName, hs.IpList.ToArray(), NasUtil.DEFAULT_TIMEOUT))
                return false;
            var mount = hs.CreateNfsDatastore(dsName, remoteHost, remotePath);
            // Fail returns null
            if (mount == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 1.The datastore is not mounted on hs
        /// 2.The datastore is mounted on hs
        /// </summary>
        protected bool ConnectIscsiDs(VsHostSystem hs, VsDatastore ds)
        {
            // Exits early unless every NAS behind the datastore is ready, and refuses NFS
            // datastores, so only VMFS/iSCSI reaches the cases below.
            bool isReadyToProcess = GuiCommonUtil._isAllNasReadyToProcess(ds);
            if (!isReadyToProcess)
                return false;
            if (ds.Type == VsUtil.DsType.NFS)
                return false;
            //case1
            if (ds.IsUnmountedOnHost(hs))
            {
                // The HBA-switch branch runs only when the HBA chosen on the HBA page differs from
                // the default initiator, and that default is not empty.
                string defaultIqn = _pageSelectHba.getDefaultInitIQN(ds, hs);
                if (!(_pageSelectHba.getSelectedHbaIqn(ds.Name).Equals(defaultIqn)) && !(defaultIqn.Equals("")))
                {
                    // The original NAS and remote target are taken from the first iSCSI entry for
                    // the datastore's first disk name. They are kept so the old initiator's ACL
                    // can be removed after the mount succeeds. If the list is null, both stay null
                    // and that cleanup is skipped.
                    List<VsRemoteIscsi> remoteIscsiList = hs.GetRemoteIscsiByNaa(ds.ScsiDiskNames[0]);
                    Nas nasOri = null;
                    VsRemoteIscsi remoteIscsi = null;
                    if (remoteIscsiList != null)
                    {
                        remoteIscsi = remoteIscsiList[0];
                        nasOri = PluginCtrl.GetInstance().GetNasByIP(remoteIscsi.RemoteHost);
                    }
                    // Order matters: grant the new IQN on the target, add static targets, pin the
                    // path, then drop the old initiator's targets. Only after that is a manual
                    // mount done on the selected HBA.
                    bool addIscsiAclSuccess = _addIscsiACL(hs, ds, this._pageSelectHba.getSelectedHbaIqn(ds.Name));
                    if (!addIscsiAclSuccess)
                        return false;
                    bool addStaticTargetSuccess = _addStaticTarget(hs, ds);
                    if (!addStaticTargetSuccess)
                        return false;
                    // With a preferred target, the LUN's multipath policy is fixed to that path.
                    // If either the LUN id or the path name cannot be found, the connect fails.
                    VsRemoteIscsi preferredTarget = ds.getPreferredTarget();
                    if (preferredTarget != null)
                    {
                        string naa = hs.GetLunId(preferredTarget.RemoteHost, preferredTarget.TargetIQN);
                        string pn = hs.GetIscsiPathName(preferredTarget.RemoteHost, preferredTarget.TargetIQN);
                        if (naa != null && pn != null)
                        {
                            hs.SetMultipathInfoLogicalUnitPolicyToFix(naa, pn);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    //restore status
                    _removeStaticTarget(hs, ds, defaultIqn);
                    //mount ds
                    bool retryMountOK = this._retryMountDsToHs(hs, ds, this._pageSelectHba.getSelectedHbaIqn(ds.Name), true);
                    // A failed mount returns here, before the cleanup below, so the default IQN
                    // remains in the target ACL.
                    if (!retryMountOK)
                        return false;
                    //rebuild acl status
                    if (nasOri != null && nasOri.IsInitiatorIqnInTargetAcl(remoteIscsi.TargetIQN, defaultIqn))
                    {
                        // Removes the default initiator from the original target's ACL, but only
                        // if it is still listed there.
                        bool delOK = nasOri.Util.DeleteIscsiAcl(remoteIscsi.TargetIQN, defaultIqn, NasUtil.DEFAULT_TIMEOUT);
                        if (!delOK)
                            return false;
                    }
                    return true;
                }
                //same with for_Ds
                string preferredTargetIQN = this._getPreferredTargetIqnByDs(ds);
                // Same-HBA path: the ACL is granted on the preferred target, picked by its owner,
                // and added only when missing.
                if (preferredTargetIQN == null)
                    return false;
                Nas nas = PluginCtrl.GetInstance().GetNasByIP(ds.RemoteNasList[0].RemoteHost);
                if (!nas.IsInitiatorIqnInTargetAcl(preferredTargetIQN, this._pageSelectHba.getSelectedHbaIqn(ds.Name)))
                {
                    bool addOk = nas.Util.AddIscsiAcl(preferredTargetIQN, this._pageSelectHba.getSelectedHbaIqn(ds.Name), NasUtil.DEFAULT_TIMEOUT);
                    if (!addOk)
                        return false;
                }
                // refresh ds for this("refresh for a newly created ds" multi type is different)
                try
                {
                    // The datastore object is rebuilt from its reference so the mount check sees
                    // the current state. It is rebuilt again after the mount attempt and a
                    // 3-second pause.
                    ds = PluginCtrl.GetInstance().VsUtil.CreateDatastore(ds.VimMor);

                    if (!ds.IsMountedOnHost(hs))
                    {
                        hs.MountVmfsVolume(ds);
                        Thread.Sleep(3000);
                        ds = PluginCtrl.GetInstance().VsUtil.CreateDatastore(ds.VimMor);
                        if (!ds.IsMountedOnHost(hs))
                            return false;
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            //case2
            else
            {
                // Not unmounted on the host: the ACL, static target and path steps match the
                // HBA-switch branch, but no old targets or ACL entries are removed.
                bool addIscsiAclSuccess = _addIscsiACL(hs, ds, this._pageSelectHba.getSelectedHbaIqn(ds.Name));
                if (!addIscsiAclSuccess)
                    return false;
                bool addStaticTargetSuccess = _addStaticTarget(hs, ds);
                if (!addStaticTargetSuccess)
                    return false;
                VsRemoteIscsi preferredTarget = ds.getPreferredTarget();
                if (preferredTarget != null)
                {
                    string naa = hs.GetLunId(preferredTarget.RemoteHost, preferredTarget.TargetIQN);
                    string pn = hs.GetIscsiPathName(preferredTarget.RemoteHost, preferredTarget.TargetIQN);
                    if (naa != null && pn != null)
                    {
                        hs.SetMultipathInfoLogicalUnitPolicyToFix(naa, pn);
                    }
                    else
                    {
                        return false;
                    }
                }
                // When the LUN was detached, it is attached and VMFS rescanned. Only in that case
                // does the retry below mount the volume manually; otherwise it just waits for it
                // to appear.
                bool scsiLunAttached = hs.IsScsiLunAttached(ds);
                try
                {
                    if (!scsiLunAttached)
                    {
                        hs.AttachScsiLun(ds);
                        hs.RescanVmfs();
                    }
                }
                catch
                {
                    return false;
                }
                bool retryMountOK = this._retryMountDsToHs(hs, ds, this._pageSelectHba.getSelectedHbaIqn(ds.Name), !scsiLunAttached);
                return retryMountOK;
            }
        }

        /// <summary>
        /// Removes only the static targets whose initiator IQN matches hbaIqn. It then rescans that
        /// HBA with pauses of 1 s and 3 s around the rescan, and returns false on any exception.
        /// </summary>
        private bool _removeStaticTarget(VsHostSystem hs, VsDatastore ds, string hbaIqn)
        {
            try
            {
                foreach (VsRemoteIscsi remoteIscsi in ds.RemoteNasList)
                {
                    if (remoteIscsi.InitiatorIQN.Equals(hbaIqn))
                    {
                        hs.RemoveInternetScsiStaticTargets(hs.GetIscsiHba(hbaIqn),
                                remoteIscsi.RemoteHost, remoteIscsi.TargetIQN);
                    }
                }
                Thread.Sleep(1000);
                hs.RescanHba(hs.GetIscsiHba(hbaIqn).device);
                Thread.Sleep(3000);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //---------------------------reconnect--------------------------------

        private bool _retryMountDsToHs(VsHostSystem hs, VsDatastore ds, string initiatorIqn, bool manuallyMount)
        {
            // A manual mount is followed by a 3-second pause and a fresh datastore object. If the
            // datastore is still not mounted, the slower HBA rescan-and-poll wait is used.
            if (manuallyMount)
            {
                hs.MountVmfsVolume(ds);
            }
            Thread.Sleep(3000);
            ds = PluginCtrl.GetInstance().VsUtil.CreateDatastore(ds.VimMor);
            if (ds.IsMountedOnHost(hs))
                return true;
            else
            {
                bool mountWaitOK = this._waitMountDsToHs(hs, ds, initiatorIqn);
                return mountWaitOK;
            }
        }

        //called by retryMountDsToHs
        private bool _waitMountDsToHs(VsHostSystem hs, VsDatastore ds, string initiatorIqn)
        {
            try
            {
                string hbadeviceName = hs.GetIscsiHba(initiatorIqn).device;
                // After a 3 s pause and one HBA rescan, the do-while polls 21 times, 3 s apart,
                // because the post-increment test lets counts 0 through 19 pass. That is about 66
                // s in all before returning false; any exception also returns false.
                int waitLoopCount = 20;
                int waitedLoopCount = 0;
                Thread.Sleep(3000);
                hs.RescanHba(hbadeviceName);
                do
                {
                    Thread.Sleep(3000);
                    ds = PluginCtrl.GetInstance().VsUtil.CreateDatastore(ds.VimMor);
                    if (ds.IsMountedOnHost(hs))
                        return true;
                }
                while ((waitedLoopCount++) < waitLoopCount);

                return false;
            }
            catch
            {
                return false;
            }
        }

        // called by ConnectIscsiDs
        private string _getPreferredTargetIqnByDs(VsDatastore ds)
        {
            // Uses only the first remote entry to find the NAS and iSCSI share. The share's owner
            // picks the IQN: empty or "SCA" gives TargetIqn, "SCB" gives TargetIqn_scb, and any
            // other owner gives null.
            if (ds.Type == VsUtil.DsType.NFS)
                return null;
            VsRemoteNas remoteNas = ds.RemoteNasList[0];
            VsRemoteIscsi remoteIscsi = remoteNas as VsRemoteIscsi;
            Nas nas = PluginCtrl.GetInstance().GetNasByIP(remoteIscsi.RemoteHost);
            IscsiShare iscsiShare = nas.GetIscsiShare(remoteIscsi.TargetIQN);
            if (iscsiShare.TargetOwner.Equals("") || iscsiShare.TargetOwner.Equals("SCA"))
                return iscsiShare.TargetIqn;
            else if (iscsiShare.TargetOwner.Equals("SCB"))
                return iscsiShare.TargetIqn_scb;
            else
                return null;
        }

        /// <summary>
        /// The HBA is looked up by hbaIqn, and its own iSCSI name is what gets added. The ACL is
        /// changed only if that name is missing, so repeated calls add nothing twice.
        /// </summary>
        private bool _addIscsiACL(VsHostSystem hs, VsDatastore ds, string hbaIqn)
        {
            if (ds.Type == VsUtil.DsType.NFS)
                return false;
            string preferredTargetIQN = this._getPreferredTargetIqnByDs(ds);
            if (preferredTargetIQN == null)
                return false;
            VsRemoteNas remoteNas = ds.RemoteNasList[0];
            Nas nas = PluginCtrl.GetInstance().GetNasByIP(remoteNas.RemoteHost);
            HostInternetScsiHba hba = hs.GetIscsiHba(hbaIqn);
            if (!nas.IsInitiatorIqnInTargetAcl(preferredTargetIQN, hba.iScsiName))
            {
                if (!nas.Util.AddIscsiAcl(preferredTargetIQN, hba.iScsiName, NasUtil.DEFAULT_TIMEOUT))
                    return false;
            }
            return true;
        }

        //return false if any error occurred.
        private bool _addStaticTarget(VsHostSystem hs, VsDatastore ds)
        {
            if (ds.Type == VsUtil.DsType.NFS)
                return false;
            HostInternetScsiHba hba = hs.GetIscsiHba(this._pageSelectHba.getSelectedHbaIqn(ds.Name));
            VsRemoteNas remoteNas = ds.RemoteNasList[0];
            VsRemoteIscsi remoteIscsi = remoteNas as VsRemoteIscsi;
            Nas nas = PluginCtrl.GetInstance().GetNasByIP(remoteIscsi.RemoteHost);
            //add static target
            IscsiShare iscsiShare = nas.GetIscsiShare(remoteIscsi.TargetIQN);
            List<IscsiLun> iscsiLunlist = nas.IscsiLunList;
            // Every LUN index of the share is checked against the NAS LUN list.
            // Migration-preparing, disabled, partition-error or unknown statuses fail, and Normal
            // or MigrationDataProcessing need every LunEnable entry true. Indexes not found in the
            // list are skipped.
            foreach (string lunIndex in iscsiShare.LunList)
            {
                foreach (IscsiLun lun in iscsiLunlist)
                {
                    if (lun.LunIndex.Equals(lunIndex))
                    {
                        switch (lun.LunStatus)
                        {
                            case (int)Nas.IscsiLunStatus.PreparingForMigration:
                            case (int)Nas.IscsiLunStatus.Disable:
                            case (int)Nas.IscsiLunStatus.PartitionStructureError:
                                return false;
                            case (int)Nas.IscsiLunStatus.MigrationDataProcessing:
                            case (int)Nas.IscsiLunStatus.Normal:
                                {
                                    foreach (bool enabled in lun.LunEnable)
                                    {
                                        if (!enabled)
                                            return false;
                                    }
                                }
                                break;
                            default:
                                return false;
                        }
                        break;
                    }
                }
            }
            try
            {
                // The target status string must parse as an integer equal to Enable; an unparsable
                // status counts as failure.
                if (int.Parse(iscsiShare.TargetStatus) != (int)Nas.IscsiTargetStatus.Enable)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            // An empty second IQN means a single target, so one static target is added and the
            // method waits until its path is active.
            if (iscsiShare.TargetIqn_scb.Length == 0)
            {
                //add ussual
                hs.AddInternetScsiStaticTargets(remoteIscsi.RemoteHost,
                            remoteIscsi.RemotePort,
                            remoteIscsi.TargetIQN,
                            hba.iScsiName);
                if (!hs.rescanHbaUntilPathActive(remoteIscsi.RemoteHost, remoteIscsi.TargetIQN, this._pageSelectHba.getSelectedHbaIqn(ds.Name)))
                {
                    return false;
                }
            }
            else
            {
                VsRemoteIscsi preferredRemoteIscsi = ds.getPreferredTarget();
                if (preferredRemoteIscsi == null)
                {
                    // With no preferred target, one static target is added per distinct remote
                    // host; the first target IQN seen for each host wins. A single rescan follows.
                    List<string> dupIpList = new List<string>();
                    foreach (VsRemoteNas remoteNasCurr in ds.RemoteNasList)
                    {
                        VsRemoteIscsi iscsiToAssignTarget = (VsRemoteIscsi)remoteNasCurr;
                        if (!dupIpList.Contains(iscsiToAssignTarget.RemoteHost))
                        {
                            dupIpList.Add(iscsiToAssignTarget.RemoteHost);
                            hs.AddInternetScsiStaticTargets(iscsiToAssignTarget.RemoteHost,
                                        iscsiToAssignTarget.RemotePort,
                                        iscsiToAssignTarget.TargetIQN,
                                        hba.iScsiName);
                        }
                    }
                    hs.RescanHba(hs.GetIscsiHba(hba.iScsiName).device);
                }
                else
                {
                    hs.AddInternetScsiStaticTargets(preferredRemoteIscsi.RemoteHost,
                                preferredRemoteIscsi.RemotePort,
                                preferredRemoteIscsi.TargetIQN,
                                hba.iScsiName);
                    if (!hs.rescanHbaUntilPathActive(preferredRemoteIscsi.RemoteHost,
                        preferredRemoteIscsi.TargetIQN, hba.iScsiName))
                    {
                        return false;
                    }
                    // Counts expected paths: the preferred one plus each other up data port with a
                    // valid address, added on the standard iSCSI port 3260 with a target IQN
                    // derived for that port's slot. For example, two extra ports give 3.
                    int activePathCount = 1;
                    foreach (NetworkInterface nic in nas.NetworkInterfaceList)
                    {
                        if (nic.IsDataPort && nic.Status && nic.IpV4 != preferredRemoteIscsi.RemoteHost
                            && Nas.validNasIpAddr(nic.IpV4))
                        {
                            string altTargetIQN = nas.Util.GetTargetIqnByOtherTargetIqn(preferredRemoteIscsi.TargetIQN, nic.InterfaceSlotID);
                            hs.AddInternetScsiStaticTargets(nic.IpV4,
                                        3260,
                                        altTargetIQN,
                                        hba.iScsiName);
                            activePathCount++;
                        }
                    }
                    hs.RescanHba(hs.GetIscsiHba(hba.iScsiName).device);
                    string naa = hs.GetLunId(preferredRemoteIscsi.RemoteHost, preferredRemoteIscsi.TargetIQN);
                    // Fewer active paths than expected only shows a warning. The method still
                    // returns true, so a partial multipath setup does not fail the connect.
                    if (hs.GetLunActivePathCount(naa) < activePathCount)
                    {
                        MessageBox.Show(StringTable.GetString("MSG_ISCSI_PATH_NOT_ALL_CONNECTED"), StringTable.GetString("MAIN_APP_STATUS_warning"));
                    }
                }
            }
            return true;
        }
    }//end of class
}
