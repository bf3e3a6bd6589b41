/*
 * Runs the unmount wizard when it is opened on a datastore itself, so there is no datastore
 * selection step. The constructor resolves the datastore from the working object's name, and
 * AddPages shows only the VM list and summary pages. DoFinish creates a task, and a
 * BackgroundWorker unregisters the datastore's connected machines. It then removes an NFS
 * datastore from its connected hosts, or unmounts a VMFS volume above version 3 and checks its NAS
 * hosts. On success the completion handler rediscovers datastores and saves the database. In every
 * case it completes the task, notifies and unlocks the wizard.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VpxClientCommon.WizardFramework;
using Vim25Api;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using System.ComponentModel;
using ZENRATEC.VSClient.Strings;
using System.Windows.Forms;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
    class UnmountDsWizardForDs : UnmountDsWizard
    {
        BackgroundWorker _bgWorker = null;
        ManagedObjectReference _workingVimMor = null;
        VsDatastore _selectedDs = null;

        public UnmountDsWizardForDs() : base()
        {
            // The window title is the entry name followed by the localized unmount title, and the
            // datastore is looked up by that same name.
            string name = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor);
            Text = name + " - " + StringTable.GetString("UNMOUNT_WIZARD_MSG_title_unmount");

            _selectedDs = PluginCtrl.GetInstance().GetDatastore(name);
            // The task in DoFinish is created on this datastore's own reference.
            _workingVimMor = _selectedDs.VimMor;
        }

        override public void AddPages()
        {
            _pageVMsList = new UnDsVMsListPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"),
                StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_2"),
                StringTable.GetString("UNMOUNT_WIZARD_HINT_step2"));
            // With no selection page, the datastore is handed to the list page before it is
            // activated.
            _pageVMsList.SelectedDs = _selectedDs;

            _pageSummary = new TocSummaryPage(this, StringTable.GetString("UNMOUNT_WIZARD_LEFT_MENU_3"), StringTable.GetString("UNMOUNT_WIZARD_HINT_step3"));

            mPages.Preallocate(2);
            mPages.AddPage(_pageVMsList);
            mPages.AddPage(_pageSummary);

            // Called after both pages are added.
            mPages.Initialize();
        }

        /// <summary>
        /// Cancelling only unlocks the wizard; nothing has been changed yet.
        /// </summary>
        public override void DoCancel(CancelEventArgs e)
        {
            UnlockWizard();
        }

        public override void DoFinish()
        {
            VsDatastore vsDs = _pageVMsList.SelectedDs;
            PluginCtrl.GetInstance().UpdateDsName(vsDs);

            bool bForcePowerOff = _pageVMsList.IsForcePowerOff;

            // Created on the UI thread before the worker starts; both handlers use it.
            VsTask task = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.DisconnectDatastore, VsTask.TaskRole.ZenratecPlugin);

            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += new DoWorkEventHandler((source, args) =>
            {
                // Only the VMFS branch can set this false, when a NAS host is unknown or offline.
                bool isNasOnline = true;

                try
                {
                    task.SetState(TaskInfoState.running);
                    task.SetProgressAndDescription(0, "init");

                    List<VsVirtualMachine> vmList = vsDs.ConnectedVirtualMachineList;
                    vmList.AddRange(vsDs.DisconnectedVirtualMachineList);

                    // 1. Unregister all VMs
                    task.SetProgressAndDescription(20, "Unregister virtual machine");
                    // Disconnected machines are skipped. The first failed Unregister shows a
                    // message and cancels, stopping before any unmount.
                    foreach (VsVirtualMachine vsVm in vmList)
                    {
                        if (!vsVm.IsConnected)
                            continue;

                        if (!vsVm.Unregister(bForcePowerOff))
                        {
                            string msg = StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error1") + vsVm.Name + StringTable.GetString("UNMOUNT_WIZARD_MSG_unreg_vm_error2");
                            MessageBox.Show(msg);
                            args.Cancel = true;
                            return;
                        }
                    }

                    // 2. Destroy datastore for NAS or UnmountVmfsVolume for VMFS 5
                    task.SetProgressAndDescription(60, "Unmount datastore");
                    // Only hosts reporting isConnected are touched; datastore types other than NFS
                    // and VMFS are not unmounted at all.
                    if (vsDs.Type == VsUtil.DsType.NFS)
                    {
                        foreach (VsHostSystem vsHost in vsDs.MountedHostList)
                        {
                            if (vsHost.isConnected)
                                vsHost.RemoveDatastore(vsDs);
                        }
                    }
                    else if (vsDs.Type == VsUtil.DsType.VMFS)
                    {
                        foreach (VsHostSystem vsHost in vsDs.MountedHostList)
                        {
                            if (vsHost.isConnected)
                            {
                                // Workaround: vsDs could be an invalid VMFS 3 datastore here, so we need to re-create 'vsDs'
                                vsDs = PluginCtrl.GetInstance().VsUtil.CreateDatastore(vsDs.VimMor);
                                // Only volumes above major version 3 that are mounted on this host
                                // are unmounted, so VMFS 3 volumes stay mounted.
                                if (vsDs.VmfsMajorVersion > 3 && vsDs.IsMountedOnHost(vsHost))
                                    vsHost.UnmountVmfsVolume(vsDs);

                                // Confirm NAS is online
                                foreach (string nasIp in vsDs.RemoteNasHost)
                                {
                                    Nas nas = PluginCtrl.GetInstance().GetNasByIP(nasIp);
                                    if (nas == null || !nas.IsOnline)
                                        isNasOnline = false;
                                }
                            }
                        }
                    }

                    // An unknown or offline NAS marks the run as cancelled, even though the
                    // unmounts above have already run.
                    if (!isNasOnline)
                    {
                        args.Cancel = true;
                    }
                }
                catch
                {
                    // Any exception becomes a cancellation, so the task is completed as failed and
                    // the refresh steps are skipped.
                    args.Cancel = true;
                }
            });

            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((source, args) =>
            {
                try
                {
                    // This return still runs the finally block, so the task is completed and the
                    // wizard unlocked.
                    if (args.Cancelled)
                        return;

                    PluginCtrl.GetInstance().DiscoverDatastores();
                    PluginCtrl.GetInstance().UpdateAllDsName();
                    PluginCtrl.GetInstance().DbCtrl.WriteToDatabase();
                }
                finally
                {
                    // The success flag is the inverse of Cancelled, and one of the two texts
                    // describes the result.
                    task.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    PluginCtrl.GetInstance().NotifyQDs(null);

                    UnlockWizard();
                }
            });

            _bgWorker.RunWorkerAsync();
        }
    }
}
