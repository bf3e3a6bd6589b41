/*
 * Fills the cached state of one datastore wrapper from Vim25 properties read through _vsUtil. That
 * state covers the host mount split, the VM lists, the VMFS info and extent disk names, the remote
 * NFS or iSCSI backing, and the summary fields. Each Get method replaces its cached list or field
 * and reports success as a bool. GetIscsiNas combines earlier results: it reads IsIscsi,
 * MountedHostList, UnmountedHostList and ScsiDiskNames, then asks each host to resolve the disks
 * to iSCSI targets.
 */
using System.Collections.Generic;

namespace ZENRATEC.VSClient.Util.VSphere.V51v
{
    class VsDatastore : global::ZENRATEC.VSClient.Util.VSphere.VsDatastore
    {
        private object _dsLock = new object();
        
        #region Constructor & Destructor

        public VsDatastore(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion

        #region Public Method

        /// <summary>
        /// Rebuilds both host lists under the inherited _vsLock. Each mount's key is wrapped
        /// through _vsUtil's factory, so a VsUtilV41v yields V41v hosts, which the cast to the V51v
        /// VsHostSystem still accepts.
        /// </summary>
        public override bool GetHostMountList()
        {
            lock (_vsLock)
            {
                _mountedHostList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();
                _unmountedHostList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();

                Vim25Api.DatastoreHostMount[] hostMounts = (Vim25Api.DatastoreHostMount[])_vsUtil.GetDynamicProperty(_vimMor, "host");

                foreach (Vim25Api.DatastoreHostMount hostMount in hostMounts)
                {
                    Vim25Api.ManagedObjectReference hostSystemMor = hostMount.key;
                    VsHostSystem hostSystem = (VsHostSystem)_vsUtil.CreateHostSystem(hostSystemMor);

                    // Uses mountInfo.mounted to pick the list; the V41v override uses accessible
                    // instead.
                    if (hostMount.mountInfo.mounted == true)
                    {
                        _mountedHostList.Add(hostSystem);
                    }
                    else
                    {
                        _unmountedHostList.Add(hostSystem);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Builds fresh lists under _vsLock on every call; a null vm property leaves both lists
        /// empty, and the method still returns true.
        /// </summary>
        public override bool GetVirtualMachineList()
        {
            lock (_vsLock)
            {
                _connectedVmList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine>();
                _disconnectedVmList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine>();

                Vim25Api.ManagedObjectReference[] vmMors = (Vim25Api.ManagedObjectReference[])_vsUtil.GetDynamicProperty(_vimMor, "vm");

                foreach (Vim25Api.ManagedObjectReference vmMor in vmMors ?? new Vim25Api.ManagedObjectReference[0])
                {
                    VsVirtualMachine vmMo = (VsVirtualMachine)_vsUtil.CreateVirtualMachine(vmMor);

                    // Each wrapper's IsConnected picks the list, and nothing else filters, so
                    // every VM lands in exactly one of the two lists.
                    if (vmMo.IsConnected == true)
                    {
                        _connectedVmList.Add(vmMo);
                    }
                    else
                    {
                        _disconnectedVmList.Add(vmMo);
                    }

                }

                return true;
            }
        }

        /// <summary>
        /// Keeps only VMs whose IsPowerOn is true and keeps no list of the rest; a null vm property
        /// gives an empty list.
        /// </summary>
        public override bool GetPoweredOnVirtualMachineList()
        {
            lock (_vsLock)
            {
                _poweredOnVmList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine>();
                
                Vim25Api.ManagedObjectReference[] vmMors = (Vim25Api.ManagedObjectReference[])_vsUtil.GetDynamicProperty(_vimMor, "vm");

                foreach (Vim25Api.ManagedObjectReference vmMor in vmMors ?? new Vim25Api.ManagedObjectReference[0])
                {
                    VsVirtualMachine vmMo = (VsVirtualMachine)_vsUtil.CreateVirtualMachine(vmMor);

                    if (vmMo.IsPowerOn == true)
                    {
                        _poweredOnVmList.Add(vmMo);
                    }

                }
                
                return true;
            }
        }

        /// <summary>
        /// Caches the info only when it is VMFS-specific. NAS info, or a null property (the is test
        /// is false on null), returns false and leaves any earlier cached value in place.
        /// </summary>
        public override bool GetVmfsDatastoreInfo()
        {
            Vim25Api.DatastoreInfo datastoreInfo = (Vim25Api.DatastoreInfo)_vsUtil.GetDynamicProperty(_vimMor, "info");

            if(datastoreInfo is Vim25Api.VmfsDatastoreInfo == false)
            {
                return false;
            }

            _VmfsDatastoreInfo = datastoreInfo as Vim25Api.VmfsDatastoreInfo;
            return true;
        }

        /// <summary>
        /// The disk name list is reset before the type check, so a non-VMFS datastore ends with an
        /// empty list as well as a false result.
        /// </summary>
        public override bool GetExtents()
        {
            _scsiDiskNames = new List<string>();

            Vim25Api.DatastoreInfo datastoreInfo = (Vim25Api.DatastoreInfo)_vsUtil.GetDynamicProperty(_vimMor, "info");

            if (datastoreInfo is Vim25Api.VmfsDatastoreInfo == false)
            {
                return false;
            }

            Vim25Api.VmfsDatastoreInfo VmfsDatastoreInfo = datastoreInfo as Vim25Api.VmfsDatastoreInfo;
            Vim25Api.HostScsiDiskPartition[] extents = VmfsDatastoreInfo.vmfs.extent;
            // Each extent is one SCSI disk partition of the volume, so a datastore spanning two
            // disks yields two names, in the order the property lists them.
            foreach (Vim25Api.HostScsiDiskPartition extent in extents)
            {
                _scsiDiskNames.Add(extent.diskName);
            }

            return true;
        }

        /// <summary>
        /// Yields at most one entry: the NAS remote host and path wrapped as a VsRemoteNfs. The
        /// list is cleared first, so a VMFS datastore leaves it empty and returns false.
        /// </summary>
        public override bool GetNfsNas()
        {
            _remoteNasList = new List<VsRemoteNas>();

            Vim25Api.DatastoreInfo datastoreInfo = (Vim25Api.DatastoreInfo)_vsUtil.GetDynamicProperty(_vimMor, "info");

            if (datastoreInfo is Vim25Api.NasDatastoreInfo == false)
            {
                return false;
            }

            Vim25Api.NasDatastoreInfo NasDatastoreInfo = datastoreInfo as Vim25Api.NasDatastoreInfo;

            VsRemoteNfs nfs = new VsRemoteNfs();
            nfs.RemoteHost = NasDatastoreInfo.nas.remoteHost;
            nfs.RemotePath = NasDatastoreInfo.nas.remotePath;
            _remoteNasList.Add(nfs);

            return true;
        }

        /// <summary>
        /// Returns false when the datastore is not iSCSI, has no hosts, or no host resolves any of
        /// its disk names to a target.
        /// </summary>
        public override bool GetIscsiNas()
        {
            _remoteNasList = new List<VsRemoteNas>();

            if (this.IsIscsi == false)
            {
                return false;
            }

            // With no hosts there is nothing to query, so this case is reported as failure before
            // any lookup.
            if (this.MountedHostList.Count == 0 && this.UnmountedHostList.Count == 0)
            {
                return false;
            }

            // Mounted hosts are queried first, then unmounted ones. Results are appended without
            // de-duplication, so a target seen by two hosts appears twice; null lists and null
            // entries are skipped.
            foreach (global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem _host in this.MountedHostList)
            {
                foreach (string _scsiDiskName in this.ScsiDiskNames)
                {
                    List<VsRemoteIscsi> remoteIscsiList = _host.GetRemoteIscsiByNaa(_scsiDiskName);
                    if (remoteIscsiList != null)
                    {
                        foreach (VsRemoteIscsi remoteIscsi in remoteIscsiList)
                        {
                            if (remoteIscsi != null)
                            {
                                _remoteNasList.Add(remoteIscsi);
                            }
                        }
                    }
                }
            }

            foreach (global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem _host in this.UnmountedHostList)
            {
                foreach (string _scsiDiskName in this.ScsiDiskNames)
                {
                    List<VsRemoteIscsi> remoteIscsiList = _host.GetRemoteIscsiByNaa(_scsiDiskName);
                    if (remoteIscsiList != null)
                    {
                        foreach (VsRemoteIscsi remoteIscsi in remoteIscsiList)
                        {
                            if (remoteIscsi != null)
                            {
                                _remoteNasList.Add(remoteIscsi);
                            }
                        }
                    }
                }
            }

            if (_remoteNasList.Count == 0)
            {
                return false;
            }

            return true;
        }

        public override bool GetSummary()
        {
            Vim25Api.DatastoreSummary datastoreSummary = (Vim25Api.DatastoreSummary)_vsUtil.GetDynamicProperty(_vimMor, "summary");

            if (datastoreSummary == null)
            {
                return false;
            }

            switch (datastoreSummary.type)
            {
                case "NFS":
                    this._type = VsUtil.DsType.NFS;
                    break;
                case "VMFS":
                    this._type = VsUtil.DsType.VMFS;
                    break;
                default:
                    return false;
            }
            
            this._uid = this.GetUidFromUrl(datastoreSummary.url);
            this._name = datastoreSummary.name;
            this._totalCapacity = datastoreSummary.capacity;
            this._freeCapacity = datastoreSummary.freeSpace;
            this._accessible = datastoreSummary.accessible;
            
            return true;
        }

        protected virtual string GetUidFromUrl(string url)
        {
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(url, @"^ds:///vmfs/volumes/(?<uid>.+)/$");
            if (matches.Count == 0) return null;
            return matches[0].Groups["uid"].Value;
        }
        #endregion
    }
}
