/*
 * Base class for a virtual machine object, adding power, unregister and snapshot operations on top
 * of VsObject. The runtime info in _runtime is loaded lazily by the subclass's GetRuntime the
 * first time a property needs it. It is reused until set back to null, which WaitPowerOff does to
 * force fresh reads while polling. Power and snapshot operations start server tasks through the
 * shared VsUtil service and block on its wait helpers. Snapshot lookups walk the whole snapshot
 * tree with _LoopSnapshots and a delegate that collects or selects nodes.
 */
using ZENRATEC.VSClient.Strings;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace ZENRATEC.VSClient.Util.VSphere
{
    public abstract class VsVirtualMachine : VsObject
    {
        #region Variables

        /// <summary>
        /// Cached runtime info, where null means not yet loaded; every property below calls
        /// GetRuntime to fill it before reading.
        /// </summary>
        protected Vim25Api.VirtualMachineRuntimeInfo _runtime;
        /// <summary>
        /// Returned by HostSystem after the same lazy GetRuntime call, so GetRuntime is where it
        /// gets its value.
        /// </summary>
        protected VsHostSystem _hostSystem;

        #endregion

        #region Abstract Functions

        /// <summary>
        /// The properties read _runtime right after calling this, so an implementation must leave
        /// _runtime set.
        /// </summary>
        public abstract bool GetRuntime();

        #endregion

        #region Constructor

        protected VsVirtualMachine(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        {
        }

        #endregion

        #region Properties

        public bool IsConnected
        {
            get
            {
                if (_runtime == null)
                {
                    GetRuntime();
                }

                // Uses the cached runtime, so the answer can be stale until _runtime is reset to
                // null.
                if (_runtime.connectionState == Vim25Api.VirtualMachineConnectionState.connected)
                {
                    return true;
                }

                return false;
            }
        }

        public Vim25Api.VirtualMachinePowerState PowerState
        {
            get
            {
                if (_runtime == null)
                {
                    GetRuntime();
                }

                return _runtime.powerState;
            }
        }

        public bool IsPowerOn
        {
            get
            {
                if (_runtime == null)
                {
                    GetRuntime();
                }

                if (_runtime.powerState == Vim25Api.VirtualMachinePowerState.poweredOn)
                {
                    return true;
                }
                return false;
            }
        }


        public VsHostSystem HostSystem
        {
            get
            {
                if (_runtime == null)
                {
                    GetRuntime();
                }

                return _hostSystem;
            }
        }

        #endregion



        public bool WaitPowerOff(long timeoutInSecond = 30)
        {
            try
            {
                // Converts the timeout to ticks: the default 30 seconds is 30 × 10,000,000 =
                // 300,000,000 ticks, which at 500 ms per pass allows about 60 polls.
                long maxWaitTicks = timeoutInSecond * TimeSpan.TicksPerSecond;
                long beginTicks = DateTime.Now.Ticks;
                while ((this.IsPowerOn == true) && ((DateTime.Now.Ticks - beginTicks) < maxWaitTicks))
                {
                    // Keeps a Windows Forms UI responsive while this loop blocks the calling
                    // thread.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);

                    // Clearing the cache makes the next IsPowerOn call fetch fresh runtime info
                    // through GetRuntime.
                    _runtime = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }


            // Rechecks after the loop, so a timeout or a caught exception reports false while the
            // VM is still on.
            return IsPowerOn == false;
        }

        public bool PowerOff()
        {
            // True only if the power-off task succeeds and the VM is then observed powered off
            // within the default timeout.
            Vim25Api.ManagedObjectReference taskMor = _vsUtil.VimSvc.PowerOffVM_Task(VimMor);
            return (_vsUtil.WaitTask(taskMor) && this.WaitPowerOff());
        }

        public bool Shutdown()
        {
            // The guest shutdown request is not waited on as a task, so completion is judged by
            // the power state within WaitPowerOff's default 30 seconds.
            _vsUtil.VimSvc.ShutdownGuest(VimMor);
            return this.WaitPowerOff();
        }

        public void Unregister()
        {
            // Unregisters at once without looking at power state; the overload below brings the VM
            // down first.
            _vsUtil.VimSvc.UnregisterVM(VimMor);
        }

        /// <summary>
        /// Tries a guest shutdown first. If that fails or throws, a hard power-off follows only
        /// when isForcePowerOff is true. Returns true once UnregisterVM has been called, and false
        /// if the VM could not be powered off or any step threw.
        /// </summary>
        public bool Unregister(bool isForcePowerOff)
        {
            try
            {
                if (this.IsPowerOn == true)
                {
                    bool shutdownResult;
                    try
                    {
                        shutdownResult = this.Shutdown();
                    }
                    catch
                    {
                        shutdownResult = false;
                    }
                    if (shutdownResult == false)
                    {
                        if (isForcePowerOff == false)
                        {
                            return false;
                        }
                        if (this.PowerOff() == false)
                        {
                            return false;
                        }
                    }
                }

                this.Unregister();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("error:" + e.ToString());
            }

            return false;
        }

        public delegate void VmSnapLooper(Vim25Api.VirtualMachineSnapshotTree vmSnapTree);
        /// <summary>
        /// Pre-order, depth-first walk: each node is passed to the delegate before its children, so
        /// every snapshot in every tree is visited once; a null child list ends that branch.
        /// </summary>
        protected void _LoopSnapshots(Vim25Api.VirtualMachineSnapshotTree[] snapshotTrees, VmSnapLooper vmSnapLooper)
        {
            if (snapshotTrees == null)
            {
                return;
            }

            foreach (Vim25Api.VirtualMachineSnapshotTree snapshotTree in snapshotTrees)
            {
                vmSnapLooper(snapshotTree);
                _LoopSnapshots(snapshotTree.childSnapshotList, vmSnapLooper);
            }
        }

        public List<Vim25Api.ManagedObjectReference> GetAllSnapshots()
        {
            List<Vim25Api.ManagedObjectReference> snapshots = new List<Vim25Api.ManagedObjectReference>();
            Vim25Api.VirtualMachineSnapshotInfo snapshotInfos =
                (Vim25Api.VirtualMachineSnapshotInfo)_vsUtil.GetDynamicProperty(this.VimMor, "snapshot");

            if (snapshotInfos == null)
            {
                // A VM with no snapshot info yields an empty list here.
                return snapshots;
            }

            _LoopSnapshots(snapshotInfos.rootSnapshotList,
            delegate(Vim25Api.VirtualMachineSnapshotTree vmSnapTree)
            {
                snapshots.Add(vmSnapTree.snapshot);
            });

            return snapshots;
        }

        /// <summary>
        /// Unlike GetAllSnapshots, this returns null when there is no snapshot info and an empty
        /// list when nothing matches; several snapshots can share a name, so all matches are
        /// collected.
        /// </summary>
        public List<Vim25Api.ManagedObjectReference> GetSnapshots(string snapshotName)
        {
            List<Vim25Api.ManagedObjectReference> snapshots = new List<Vim25Api.ManagedObjectReference>();
            Vim25Api.VirtualMachineSnapshotInfo snapshotInfos = 
                (Vim25Api.VirtualMachineSnapshotInfo)_vsUtil.GetDynamicProperty(this.VimMor, "snapshot");

            if (snapshotInfos == null)
            {
                return null;
            }

            _LoopSnapshots(snapshotInfos.rootSnapshotList, 
            delegate(Vim25Api.VirtualMachineSnapshotTree vmSnapTree)
            {
                // Exact, case-sensitive name comparison.
                if (vmSnapTree.name.Equals(snapshotName))
                {
                    snapshots.Add(vmSnapTree.snapshot);
                }
            });

            return snapshots;
        }

        /// <summary>
        /// Among snapshots with this name, keeps the one with the greatest createTime. The
        /// comparison is strict, so for equal times the first one visited wins.
        /// </summary>
        public Vim25Api.ManagedObjectReference GetLatestSnapshot(string snapshotName)
        {
            Vim25Api.VirtualMachineSnapshotInfo snapshotInfos = 
                (Vim25Api.VirtualMachineSnapshotInfo)_vsUtil.GetDynamicProperty(this.VimMor, "snapshot");

            if (snapshotInfos == null)
            {
                return null;
            }

            DateTime theLatestTime = DateTime.MinValue;
            Vim25Api.ManagedObjectReference snapshotMor = null;
            _LoopSnapshots(snapshotInfos.rootSnapshotList, 
            delegate(Vim25Api.VirtualMachineSnapshotTree vmSnapTree)
            {
                if (vmSnapTree.name.Equals(snapshotName) && 
                   (theLatestTime.CompareTo(vmSnapTree.createTime) < 0))
                {
                    theLatestTime = vmSnapTree.createTime;
                    snapshotMor = vmSnapTree.snapshot;
                }
            });

            return snapshotMor;
        }

        public Vim25Api.ManagedObjectReference CreateSnapshot(string snapshotName, string description, bool memory, bool quiesce)
        {
            Vim25Api.ManagedObjectReference taskMor = 
                _vsUtil.VimSvc.CreateSnapshot_Task(this.VimMor, snapshotName, description, memory, quiesce);
            // Waits for the task and casts its result to the new snapshot reference; the result is
            // null if the task did not succeed.
            return (Vim25Api.ManagedObjectReference)_vsUtil.WaitForTaskDoneWithReturnObject(taskMor);
        }

        /// <summary>
        /// Removes every snapshot with this name, stopping at the first failed removal and leaving
        /// later matches in place. No snapshot info at all counts as success.
        /// </summary>
        public bool RemoveSnapshots(string snapshotName)
        {
            List<Vim25Api.ManagedObjectReference> snapshotMors = GetSnapshots(snapshotName);
            if (snapshotMors == null)
            {
                return true;
            }
            foreach (Vim25Api.ManagedObjectReference snapshotMor in snapshotMors)
            {
                bool removeResult = RemoveSnapshot(snapshotMor);
                if (removeResult == false)
                {
                    return false;
                }
            }
            return true;
        }

        public bool RemoveSnapshot(Vim25Api.ManagedObjectReference snapshotMor)
        {            
            // Removes one snapshot and blocks until its task finishes, returning whether it
            // succeeded.
            Vim25Api.ManagedObjectReference taskMor =
                _vsUtil.VimSvc.RemoveSnapshot_Task(snapshotMor, false, false, false);
            return _vsUtil.WaitForTaskDone(taskMor);
        }

        public bool RevertToSnapshot(string snapshotName, bool suppressPowerOn)
        {
            // Reverts to the newest snapshot with this name, returning false when none exists.
            Vim25Api.ManagedObjectReference snapshotMor = GetLatestSnapshot(snapshotName);
            if (snapshotMor == null)
            {
                return false;
            }
            return RevertToSnapshot(snapshotMor, suppressPowerOn);
        }

        public bool RevertToSnapshot(Vim25Api.ManagedObjectReference snapshotMor, bool suppressPowerOn)
        {
            // No target host is given, and suppressPowerOn is passed through from the caller.
            Vim25Api.ManagedObjectReference taskMor =
                _vsUtil.VimSvc.RevertToSnapshot_Task(snapshotMor, null, suppressPowerOn, false);
            return _vsUtil.WaitForTaskDone(taskMor);
        }
    }
}
