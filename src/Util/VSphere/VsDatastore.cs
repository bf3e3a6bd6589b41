/*
 * Wraps a vSphere datastore as a lazily filled cache. Each public property checks a marker (null,
 * -1 or DsType.Unknow) and, while the marker is still set, calls one of the abstract Get* loaders
 * that a subclass implements to fill the protected fields. The host and virtual machine lists load
 * under a shared lock; the summary-based properties do not. Mount checks all go through
 * MountedHostList, so the first mount query triggers GetHostMountList. The iSCSI helpers take the
 * first SCSI disk name and look it up on each VsHostSystem to find targets, LUN ids and preferred
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZENRATEC.VSClient.Util.VSphere
{
    /// <summary>
    /// Base for concrete datastore types. The constructor is protected, so instances come only from
    /// subclasses that supply the Get* loaders.
    /// </summary>
    public abstract class VsDatastore : VsObject
    {
        protected string _uid;
        protected bool _accessible;
        /// <summary>
        /// Unknow, -1 and null mean "not loaded yet" for the properties below. A loader that leaves
        /// a marker unchanged makes the next read call it again.
        /// </summary>
        protected VsUtil.DsType _type = VsUtil.DsType.Unknow;
        protected decimal _totalCapacity = -1;
        protected decimal _freeCapacity = -1;
        protected Vim25Api.VmfsDatastoreInfo _VmfsDatastoreInfo;
        protected List< string> _scsiDiskNames;
        protected List< VsHostSystem> _mountedHostList;
        protected List< VsHostSystem> _unmountedHostList;
        protected List<VsRemoteNas> _remoteNasList;
        /// <summary>
        /// Guards the host and virtual machine lists. Each of those properties loads its list while
        /// holding this lock, so concurrent readers run the loader one at a time. The summary-based
        /// properties do not take it.
        /// </summary>
        protected object _vsLock = new object();
        protected List<VsVirtualMachine> _connectedVmList;
        protected List<VsVirtualMachine> _disconnectedVmList;
        protected List<VsVirtualMachine> _poweredOnVmList;

        /// <summary>
        /// Each loader returns a bool, which the properties ignore. They only test whether the
        /// backing field still holds its marker.
        /// </summary>
        public abstract bool GetHostMountList();
        public abstract bool GetVirtualMachineList();
        public abstract bool GetPoweredOnVirtualMachineList();
        public abstract bool GetSummary();
        public abstract bool GetVmfsDatastoreInfo();
        public abstract bool GetExtents();
        public abstract bool GetNfsNas();
        public abstract bool GetIscsiNas();
        public VsUtil.DsType Type
        {
            get
            {
                if (_type == VsUtil.DsType.Unknow)
                {
                    GetSummary();
                }
                return _type;
            }
        }

        public string UID
        {
            get
            {
                if (_uid == null)
                {
                    GetSummary();
                }
                return _uid;
            }
        }

        public decimal TotalCapacity
        {
            get
            {
                if (_totalCapacity == -1)
                {
                    GetSummary();
                }
                return _totalCapacity;
            }
        }

        public decimal FreeCapacity
        {
            get
            {
                if (_freeCapacity == -1)
                {
                    GetSummary();
                }
                return _freeCapacity;
            }
        }

        public int VmfsMajorVersion
        {
            get
            {
                if (_VmfsDatastoreInfo == null)
                {
                    GetVmfsDatastoreInfo();
                }
                // Once GetVmfsDatastoreInfo has filled the info, later reads use the cached object
                // without another load.
                return _VmfsDatastoreInfo.vmfs.majorVersion;
            }
        }

        public bool Accessible
        {
            get
            {
                // Unlike the other summary properties, this reloads the summary on every read. The
                // value reflects the current state, but each read costs a GetSummary call.
                GetSummary();
                return _accessible;
            }
        }

        public List< string> ScsiDiskNames
        {
            get
            {
                if (_scsiDiskNames == null)
                {
                    GetExtents();
                }
                return _scsiDiskNames;
            }
        }

        public bool IsIscsi
        {
            get
            {
                // Decided from the first disk name alone, because the loop returns on its first
                // pass. For example, ["naa.x", "other"] gives true, and an empty list gives false.
                foreach (string sdn in ScsiDiskNames)
                {
                    return sdn.StartsWith("naa.");
                }
                return false;
            }
        }

        public List< VsHostSystem> MountedHostList
        {
            get
            {
                // Both host lists share GetHostMountList as their loader. Holding _vsLock around
                // the check and the load means the first reader fills the field for the rest.
                lock (_vsLock)
                {
                    if (_mountedHostList == null)
                    {
                        GetHostMountList();
                    }
                    return _mountedHostList;
                }
            }
        }

        public List< VsHostSystem> UnmountedHostList
        {
            get
            {
                lock (_vsLock)
                {
                    if (_unmountedHostList == null)
                    {
                        GetHostMountList();
                    }
                    return _unmountedHostList;
                }
            }
        }

        public bool IsMounted
        {
            get
            {
                // Reading MountedHostList here may trigger GetHostMountList.
                return (MountedHostList.Count > 0);
            }
        }

        /// <summary>
        /// Determine whether the ds is mounted on this vsObj.
        /// If vsObj is VsHostSystem then just check if it is mounted or not.
        /// If vsObj is VsCluster then check whether any of its hosts has it mounted.
        /// If vsObj is VsDatacenter then check whether any of its hosts has it mounted.
        /// </summary>
        /// <param name="vsObj"></param>
        /// <returns></returns>
        public bool IsMountedOnVsObject(VsObject vsObj)
        {
            // Any exception from the lookups is logged and turned into false, so callers cannot
            // tell a failure from "not mounted".
            try
            {
                if (vsObj is VsHostSystem)
                {
                    return IsMountedOnHostByVimMor(vsObj.VimMor);
                }

                if (vsObj is VsCluster)
                {
                    VsCluster vsCL = vsObj as VsCluster;
                    // For a cluster, the host list is fetched on every call. The answer is true as
                    // soon as one host has the datastore mounted; a cluster with no hosts gives
                    // false.
                    List<VsHostSystem> hsList = _vsUtil.GetClHostSystemList(vsCL.VimMor);
                    foreach (VsHostSystem hs in hsList)
                    {
                        if (IsMountedOnHostByVimMor(hs.VimMor) == true)
                        {
                            return true;
                        }
                    }
                    return false;
                }

                if (vsObj is VsDatacenter)
                {
                    VsDatacenter vsDC = vsObj as VsDatacenter;
                    List<VsHostSystem> hsList = _vsUtil.GetDCHostSystemList(vsDC.VimMor);
                    foreach (VsHostSystem hs in hsList)
                    {
                        if (IsMountedOnHostByVimMor(hs.VimMor) == true)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                // Any other object kind gives false.
                return false;
            }
            catch (Exception ex)
            {
                this._vsUtil.LogMessage(ex.ToString());
                return false;
            }
        }

        public bool IsUnmountedOnHost(VsHostSystem hs)
        {
            // These lookups all compare through VsHostSystem's Equals or EqualsEntryName. A match
            // therefore follows whatever equality that class defines against a host, a managed
            // object reference or an entry name.
            return (UnmountedHostList.FindIndex(delegate(VsHostSystem h) { return h.Equals(hs); }) >= 0);
        }
        public bool IsMountedOnHost(VsHostSystem hs)
        {
            return (MountedHostList.FindIndex(delegate(VsHostSystem h) { return h.Equals(hs); }) >= 0);
        }

        public bool IsMountedOnHostByVimMor(Vim25Api.ManagedObjectReference vimMor)
        {
            return (MountedHostList.FindIndex(delegate(VsHostSystem hs) { return hs.Equals(vimMor); }) >= 0);
        }

        public bool IsMountedOnHostByPluginMorName(string entryName)
        {
            return (MountedHostList.FindIndex(delegate(VsHostSystem hs) { return hs.EqualsEntryName(entryName); }) >= 0);
        }

        public List<VsRemoteNas> RemoteNasList
        {
            get
            {
                if (_remoteNasList == null)
                {
                    // Only NFS and VMFS have loaders. For every other type, including Unknow, a
                    // fresh empty list is returned and nothing is cached, so the switch runs again
                    // on the next read. Reading Type may itself call GetSummary.
                    switch (Type)
                    {
                        case VsUtil.DsType.NFS: 
                            GetNfsNas();
                            break;
  
                        case VsUtil.DsType.VMFS:
                            GetIscsiNas();
                            break;

                        default:
                            return new List<VsRemoteNas>();
                    }

                }
                return _remoteNasList;
            }
        }

        public List<string> RemoteNasHost
        {
            get
            {
                // Collects distinct RemoteHost values in first-seen order. For example, NAS
                // entries with hosts A, B, A give [A, B].
                List<string> hostList = new List<string>();
                foreach (VsRemoteNas rn in this.RemoteNasList)
                {
                    if (!hostList.Contains(rn.RemoteHost))
                    {
                        hostList.Add(rn.RemoteHost);
                    }
                }
                return hostList;
            }
        }

        /// <summary>
        /// Get preferred target for broken datastore, we will use active path target first.
        /// If the broken ds is mounted on the host, we will return the preferred target on the host.
        /// If not, return any preferred target on the other unmount hosts,
        /// If still no preferred target can be found, return null.
        /// NOTICE: Only iSCSI datastore can use this function. This function will return null if call by other ds type.
        /// </summary>
        /// <returns></returns>
        public VsRemoteIscsi getPreferredTarget()
        {
            // Type is read first, which may load the summary. Non-VMFS types return null before
            // any host is queried.
            if (Type != VsUtil.DsType.VMFS)
            {
                return null;
            }

            VsRemoteIscsi vsiTarget = null;
            // Copies the mounted list before appending the unmounted hosts. The cached
            // MountedHostList stays unchanged, and mounted hosts are searched first.
            List<VsHostSystem> hostlist = new List<VsHostSystem>(this.MountedHostList);
            hostlist.AddRange(UnmountedHostList);
            foreach (VsHostSystem hs in hostlist)
            {
                // GetRemoteIscsiByNaa returns null rather than an empty list when nothing matches,
                // so a host without that disk is passed over.
                foreach (VsRemoteIscsi iScsi in hs.GetRemoteIscsiByNaa(ScsiDiskNames[0]) ?? new List<VsRemoteIscsi>())
                {
                    string lunId = hs.GetLunId(iScsi.RemoteHost, iScsi.TargetIQN);
                    // An unresolved LUN is passed over, and the search goes on with the next
                    // target and the remaining hosts.
                    if (lunId == null)
                        continue;
                    vsiTarget = hs.getPreferredTarget(lunId);
                    if (vsiTarget != null)
                        return vsiTarget;
                }
            }
            return null;
        }


        // Get the iscsi target IQNs of this ds which are also known on this host.
        public List<string> getRemoteIscsiTargetIqnByHost(VsHostSystem hs)
        {
            // Only NFS is excluded. VMFS and other types continue; for types with no loader,
            // RemoteNasList is empty and the result is an empty list.
            if (Type == VsUtil.DsType.NFS)
            {
                return null;
            }

            List<string> remoteIscsiIqnList = new List<string>();

            foreach (VsRemoteNas rn in this.RemoteNasList)
            {
                // Each NAS entry is treated as an iSCSI target. Its IQN is kept when the host also
                // lists a target with that IQN for the first disk name, and an IQN already
                // collected is skipped.
                VsRemoteIscsi ri = rn as VsRemoteIscsi;
                foreach (VsRemoteIscsi iScsi in hs.GetRemoteIscsiByNaa(ScsiDiskNames[0]) ?? new List<VsRemoteIscsi>())
                {
                    if (ri.TargetIQN.Equals(iScsi.TargetIQN))
                    {
                        if (remoteIscsiIqnList.Contains(ri.TargetIQN) == false)
                        {
                            remoteIscsiIqnList.Add(ri.TargetIQN);
                        }
                    }
                }
            }
            return remoteIscsiIqnList;
        }
    

        /// <summary>
        /// The three VM lists load under the same lock as the host lists. The connected and
        /// disconnected lists share GetVirtualMachineList.
        /// </summary>
        public List<VsVirtualMachine> PoweredOnVirtualMachineList
        {
            get
            {
                lock (_vsLock)
                {
                    if (_poweredOnVmList == null)
                    {
                        GetPoweredOnVirtualMachineList();
                    }
                    return _poweredOnVmList;
                }
            }
        }

        public List<VsVirtualMachine> ConnectedVirtualMachineList
        {
            get
            {
                lock (_vsLock)
                {
                    if (_connectedVmList == null)
                    {
                        GetVirtualMachineList();
                    }
                    return _connectedVmList;
                }
            }
        }

        public List<VsVirtualMachine> DisconnectedVirtualMachineList
        {
            get
            {
                lock (_vsLock)
                {
                    if (_disconnectedVmList == null)
                    {
                        GetVirtualMachineList();
                    }
                    return _disconnectedVmList;
                }
            }
        }

        /// <summary>
        /// An overload taking a string, not an override of object.Equals. It compares UID with
        /// ordinal string equality, and reading UID may trigger GetSummary.
        /// </summary>
        public bool Equals( string uid)
        {
            return (this.UID == uid);
        }

        public override string ToString()
        {
            // Name comes from VsObject. Reading Type here can load the summary.
            return string.Format("{0} ({1})", this.Name, VsUtil.ConvertToDatastoreTypeString(this.Type));
        }

        protected VsDatastore(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        {
        }
    }

}
