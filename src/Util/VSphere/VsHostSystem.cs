/*
 * Wraps a vSphere host for storage work. Version, IP list, iSCSI HBAs and runtime are filled on
 * first read by abstract Get* loaders that subclasses implement, while multipath data is fetched
 * fresh through GetDynamicProperty on every call. Datastore-facing methods take a VsDatastore and
 * walk its SCSI disk names. They map each name to this host's remote iSCSI records with
 * GetRemoteIscsiByNaa, pick the HBA whose iSCSI name prefixes the record's initiator IQN, then
 * call the storage or datastore system through VimSvc. Path helpers search the multipath info for
 * iSCSI paths by target address and IQN to read states, path names and LUN ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZENRATEC.VSClient.Util.VSphere
{
    /// <summary>
    /// Subclasses supply the Get* loaders that set the protected fields below. A field left null
    /// makes its property call the loader again on the next read.
    /// </summary>
    public abstract class VsHostSystem : VsObject
    {
        protected string _version;
        protected List< string> _ipList;
        /// <summary>
        /// Filled by GetRemoteIscsiList. Each entry links a disk name (Naa) to a target IQN, remote
        /// host and port, and an initiator IQN.
        /// </summary>
        protected List< VsRemoteIscsi> _remoteIscsiList;
        protected List<Vim25Api.HostInternetScsiHba> _iscsiHbaList;
        protected Vim25Api.ManagedObjectReference _dsSystemMor;
        protected Vim25Api.ManagedObjectReference _storageSystemMor;
        /// <summary>
        /// Cached by GetHostStorageDeviceInfo. IsScsiLunAttached does not use it and reads a fresh
        /// copy instead.
        /// </summary>
        protected Vim25Api.HostStorageDeviceInfo _hStorageDeviceInfo;
        /// <summary>
        /// Filled by GetRuntime, then reused by isConnected and IsPowerOn without reloading.
        /// </summary>
        protected Vim25Api.HostRuntimeInfo _runtime;

        public abstract Vim25Api.ManagedObjectReference CreateIscsiDatastore(string dsName, string targetIqn);
        public abstract bool GetVersion();
        public abstract bool GetIpList();
        public abstract bool GetDatastoreSystem();
        public abstract bool GetStorageSystem();
        public abstract bool GetRemoteIscsiList();
        public abstract bool GetHostInternetScsiHbaList();
        public abstract bool GetRuntime();

        public string Version
        {
            get
            {
                if (_version == null)
                {
                    GetVersion();
                }
                return _version;
            }
        }

        public List< string> IpList
        {
            get
            {
                if (_ipList == null)
                {
                    GetIpList();
                }
                return _ipList;
            }
        }

        /// <summary>
        /// Managed object references for the datastore system and the storage system, loaded once.
        /// Every VimSvc create, remove, rescan, attach and multipath call below targets one of
        /// them.
        /// </summary>
        protected Vim25Api.ManagedObjectReference DsSystemMor
        {
            get
            {
                if (_dsSystemMor == null)
                {
                    GetDatastoreSystem();
                }
                return _dsSystemMor;
            }
        }

        protected Vim25Api.ManagedObjectReference StorageSystemMor
        {
            get
            {
                if (_storageSystemMor == null)
                {
                    GetStorageSystem();
                }
                return _storageSystemMor;
            }
        }

        public VsRemoteIscsi getPreferredTarget(string lunId)
        {
            VsRemoteIscsi vsTarget = null;

            // Multipath info is read from the server on each call rather than cached.
            Vim25Api.HostMultipathInfo  mpInfo = (Vim25Api.HostMultipathInfo) _vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.multipathInfo");
            foreach(Vim25Api.HostMultipathInfoLogicalUnit lun in mpInfo.lun)
            {
                if(lun.id.Equals(lunId))
                {
                    Vim25Api.HostMultipathInfoLogicalUnitPolicy policy = lun.policy;
                    // Only a fixed policy carries a preferred path name. A matching LUN with any
                    // other policy leaves the result null.
                    if (policy is Vim25Api.HostMultipathInfoFixedLogicalUnitPolicy)
                    {
                        Vim25Api.HostMultipathInfoFixedLogicalUnitPolicy fLunPolicy = (Vim25Api.HostMultipathInfoFixedLogicalUnitPolicy)policy;
                        string prefer = fLunPolicy.prefer;
                        // find suitable path
                        foreach (Vim25Api.HostMultipathInfoPath path in lun.path)
                        {
                            string state = path.pathState;
                            // A path qualifies only when its pathState is neither dead nor unknown
                            // and its name equals the preferred name.
                            if (!state.Equals("dead") && !state.Equals("unknown"))
                            {
                                if (path.name.Equals(prefer))
                                {
                                    Vim25Api.HostTargetTransport transport = path.transport;
                                    Vim25Api.HostInternetScsiTargetTransport iScsiTransport = transport as Vim25Api.HostInternetScsiTargetTransport;
                                    if (iScsiTransport != null)
                                    {
                                        vsTarget = new VsRemoteIscsi();
                                        vsTarget.TargetIQN = iScsiTransport.iScsiName;

                                        string[] targetInfo = iScsiTransport.address[0].Split(new Char[] {':'});
                                        vsTarget.RemoteHost = targetInfo[0];
                                        vsTarget.RemotePort = int.Parse(targetInfo[1]);
                                        // The break ends only the path loop. The LUN loop keeps
                                        // going, so a later LUN with the same id can replace
                                        // vsTarget.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return vsTarget;
        }

        public List<VsRemoteIscsi> GetRemoteIscsiByNaa(string naa)
        {
            List<VsRemoteIscsi> vsRemoteIscsis = new List<VsRemoteIscsi>();
            // The remote iSCSI list is loaded on first use and reused afterwards. Naa is compared
            // by exact, case-sensitive string equality.
            if (_remoteIscsiList == null)
            {
                GetRemoteIscsiList();
            }
            foreach (VsRemoteIscsi dsi in _remoteIscsiList)
            {
                if (dsi.Naa == naa)
                {
                    vsRemoteIscsis.Add(dsi);
                }
            }

            if (vsRemoteIscsis.Count == 0)
            {
                // An empty match becomes null, so callers test for null, or loop over an empty list
                // in its place, when the host has no target for that disk.
                return null;
            }

            return vsRemoteIscsis;
        }

        public Vim25Api.HostInternetScsiHba FirstIscsiHba
        {
            get
            {
                // Prefers an online software adapter and falls back to the first online hardware
                // adapter. Returns null when neither exists.
                Vim25Api.HostInternetScsiHba iHba = FirstSwIscsiHba;
                if (iHba != null)
                {
                    return iHba;
                }

                return FirstHwIscsiHba;
            }
        }

        public Vim25Api.HostInternetScsiHba FirstSwIscsiHba
        {
            get
            {
                Vim25Api.HostStorageDeviceInfo hsdInfo = this.GetHostStorageDeviceInfo();
                // The software adapter is considered only when the host's storage device info
                // reports software iSCSI as enabled.
                if (hsdInfo.softwareInternetScsiEnabled == false)
                {
                    return null;
                }

                foreach (Vim25Api.HostInternetScsiHba iHba in this.IscsiHbaList)
                {
                    // Software and hardware adapters are told apart by the exact model text, and
                    // only adapters with status online are returned.
                    if (iHba.model != "iSCSI Software Adapter")
                        continue;
                    if (iHba.status != "online")
                        continue;
                    return iHba;
                }
                return null;
            }
        }

        public Vim25Api.HostInternetScsiHba FirstHwIscsiHba
        {
            get
            {
                foreach (Vim25Api.HostInternetScsiHba iHba in this.IscsiHbaList)
                {
                    if (iHba.model == "iSCSI Software Adapter")
                        continue;
                    if (iHba.status != "online")
                        continue;
                    return iHba;
                }
                return null;
            }
        }

        public List<Vim25Api.HostInternetScsiHba> IscsiHbaList
        {
            get
            {
                if (_iscsiHbaList == null)
                {
                    GetHostInternetScsiHbaList();
                }
                return _iscsiHbaList;
            }
        }

        public Vim25Api.HostInternetScsiHba GetIscsiHba(string initiatorIQN)
        {
            // Matches the first HBA whose iSCSI name is a prefix of the given initiator IQN, so an
            // IQN with extra trailing text still finds its adapter. List.Find gives null when no
            // HBA matches.
            return IscsiHbaList.Find(delegate(Vim25Api.HostInternetScsiHba iHba) { return initiatorIQN.StartsWith(iHba.iScsiName); });
        }

        public Vim25Api.HostStorageDeviceInfo GetHostStorageDeviceInfo()
        {
            if (_hStorageDeviceInfo == null)
            {
                // Cached after the first fetch, so later changes on the host are not seen through
                // this method.
                _hStorageDeviceInfo = (Vim25Api.HostStorageDeviceInfo)_vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice");
            }
            return _hStorageDeviceInfo;
        }
        
        public bool hasUnboundHBA
        {
            get
            {
                foreach (Vim25Api.HostInternetScsiHba iHba in this.IscsiHbaList)
                {
                    // True as soon as any adapter reports status unbound; an empty adapter list
                    // gives false.
                    if (iHba.status == "unbound")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool isConnected
        {
            get
            {
                if (_runtime == null)
                {
                    GetRuntime();
                }

                // Only the connected state gives true; every other connection state reads as
                // false.
                return _runtime.connectionState == Vim25Api.HostSystemConnectionState.connected;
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

                return (_runtime.powerState == Vim25Api.HostSystemPowerState.poweredOn);
            }
        }

        public Vim25Api.ManagedObjectReference CreateNfsDatastore(string dsName, string remoteHost, string remotePath)
        {
            // Any failure, such as a rejected spec or a server error, is swallowed and reported as
            // a null reference.
            try
            {
                // Create datastore spec
                Vim25Api.HostNasVolumeSpec hnvs = new Vim25Api.HostNasVolumeSpec();

                // NFS server
                hnvs.remoteHost = remoteHost;
                // NFS directory
                hnvs.remotePath = remotePath;
                // rename
                hnvs.localPath = dsName;
                // readWrite or readOnly
                hnvs.accessMode = "readWrite";

                // The datastore name is passed as localPath, and the NFS export is mounted
                // read-write.
                return _vsUtil.VimSvc.CreateNasDatastore(DsSystemMor, hnvs);
            }
            catch
            {
                return null;
            }
        }

        public string GetDevicePathForCreateVmfs(string targetIqn)
        {
            // Called unconditionally, which refreshes the remote iSCSI list before the target's
            // disk name is looked up.
            GetRemoteIscsiList();
            string naa = _remoteIscsiList.Find(delegate(VsRemoteIscsi x) { return x.TargetIQN == targetIqn; }).Naa;

            // Only disks the datastore system reports as available for VMFS are searched. If the
            // target's disk is not among them, the method returns null.
            Vim25Api.HostScsiDisk[] devices = _vsUtil.VimSvc.QueryAvailableDisksForVmfs(DsSystemMor, null);

            foreach (Vim25Api.HostScsiDisk device in devices)
            {
                if (device.canonicalName == naa)
                {
                    return device.devicePath;
                }
            }
            return null;
        }

        public void RemoveDatastore(VsDatastore ds)
        {
            _vsUtil.VimSvc.RemoveDatastore(DsSystemMor, ds.VimMor);
        }

        public void RescanVmfs()
        {
            _vsUtil.VimSvc.RescanVmfs(StorageSystemMor);
        }

        /// <summary>
        /// Acts on every SCSI disk name of the datastore, with one server call per name;
        /// DetachScsiLun follows the same pattern.
        /// </summary>
        public void AttachScsiLun(VsDatastore ds)
        {
            foreach (string s in ds.ScsiDiskNames)
            {
                _vsUtil.VimSvc.AttachScsiLun(StorageSystemMor, s);
            }
        }

        public void DetachScsiLun(VsDatastore ds)
        {
            foreach (string s in ds.ScsiDiskNames)
            {
                _vsUtil.VimSvc.DetachScsiLun(StorageSystemMor, s);
            }
        }

        public bool IsScsiLunAttached(VsDatastore ds)
        {
            Vim25Api.HostStorageDeviceInfo hStorageDeviceInfo = (Vim25Api.HostStorageDeviceInfo)_vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice");
            foreach (Vim25Api.ScsiLun scsiLun in hStorageDeviceInfo.scsiLun)
            {
                if (scsiLun is Vim25Api.HostScsiDisk)
                {
                    Vim25Api.HostScsiDisk scsiDisk = (Vim25Api.HostScsiDisk)scsiLun;
                    foreach (string naa in ds.ScsiDiskNames)
                    {
                        // A disk counts as attached when its canonical name matches any of the
                        // datastore's names and its devicePath contains /vmfs/devices/. The device
                        // info is fetched fresh here rather than from the cache.
                        if (scsiDisk.canonicalName.Equals(naa) && scsiDisk.devicePath.Contains("/vmfs/devices/"))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void MountVmfsVolume(VsDatastore ds)
        {
            // Mounting and unmounting identify the VMFS volume by the datastore UID, and reading
            // UID may load the datastore summary.
            _vsUtil.VimSvc.MountVmfsVolume(StorageSystemMor, ds.UID);
        }
        public void UnmountVmfsVolume(VsDatastore ds)
        {
            _vsUtil.VimSvc.UnmountVmfsVolume(StorageSystemMor, ds.UID);
        }

        public void RescanIscsiHba(VsDatastore ds)
        {
            // Keyed by HBA device, so an adapter reached through several targets or disks is
            // rescanned only once. For example, two targets reached through the same device give
            // one RescanHba call.
            Dictionary<string, Vim25Api.HostInternetScsiHba> devIscHba = new Dictionary<string, Vim25Api.HostInternetScsiHba>();
            foreach (string naa in ds.ScsiDiskNames)
            {
                // Only rescan those who are used by the ds
                List<VsRemoteIscsi> vris = this.GetRemoteIscsiByNaa(naa);

                foreach (VsRemoteIscsi vri in vris ?? new List<VsRemoteIscsi>())
                {
                    Vim25Api.HostInternetScsiHba hiHba = this.GetIscsiHba(vri.InitiatorIQN);
                    if (!devIscHba.ContainsKey(hiHba.device))
                    {
                        devIscHba.Add(hiHba.device, hiHba);
                    }
                }
            }

            foreach (KeyValuePair<string, Vim25Api.HostInternetScsiHba> kvp in devIscHba)
            {
                // Rescans run only after collection is complete, one per distinct device.
                RescanHba(kvp.Key);
            }
        }

        public void RescanFirstIscsiHba()
        {
            // Rescans whichever adapter FirstIscsiHba picks.
            Vim25Api.HostInternetScsiHba iHba = FirstIscsiHba;
            RescanHba(iHba.device);
        }

        public void RescanHba(string hbaDevice)
        {
            _vsUtil.VimSvc.RescanHba(StorageSystemMor, hbaDevice);
        }

        public void AddInternetScsiStaticTargets(VsDatastore ds)
        {
            foreach (string naa in ds.ScsiDiskNames)
            {
                List<VsRemoteIscsi> rses = GetRemoteIscsiByNaa(naa);
                foreach (VsRemoteIscsi rs in rses ?? new List<VsRemoteIscsi>())
                {
                    // Adds one static target per remote iSCSI record of each disk name. Each
                    // target goes on the HBA matched by that record's initiator IQN.
                    AddInternetScsiStaticTargets(rs.RemoteHost, rs.RemotePort, rs.TargetIQN, rs.InitiatorIQN);
                }
            }
        }

        public void AddInternetScsiStaticTargets(string remoteHost, int port, string targetIqn, string initiatorIqn)
        {
            Vim25Api.HostInternetScsiHba iHba = this.GetIscsiHba(initiatorIqn);
            // The target carries address, port and IQN and is sent to the HBA device as a
            // one-element array.
            Vim25Api.HostInternetScsiHbaStaticTarget siTarget = new Vim25Api.HostInternetScsiHbaStaticTarget();
            siTarget.address = remoteHost;
            siTarget.port = port;
            siTarget.iScsiName = targetIqn;

            Vim25Api.HostInternetScsiHbaStaticTarget[] siTargets = new Vim25Api.HostInternetScsiHbaStaticTarget[1] { siTarget };
            _vsUtil.VimSvc.AddInternetScsiStaticTargets(StorageSystemMor, iHba.device, siTargets);
        }

        public void RemoveInternetScsiStaticTargets(Vim25Api.HostInternetScsiHba hba, string targetIp, string targetIqn)
        {
            // Returns without a server call when any argument is null. The port is left unset, so
            // the target is identified by address and IQN.
            if (hba == null || targetIp == null || targetIqn == null)
                return;

            Vim25Api.HostInternetScsiHbaStaticTarget siTarget = new Vim25Api.HostInternetScsiHbaStaticTarget();
            siTarget.address = targetIp;
            siTarget.iScsiName = targetIqn;

            Vim25Api.HostInternetScsiHbaStaticTarget[] siTargets = new Vim25Api.HostInternetScsiHbaStaticTarget[1] { siTarget };
            _vsUtil.VimSvc.RemoveInternetScsiStaticTargets(StorageSystemMor, hba.device, siTargets);
        }
        public void RemoveInternetScsiStaticTargets(VsDatastore ds)
        {
            // Only remove staticTargets of this ds, the target of an active path is removed last.
            foreach (string naa in ds.ScsiDiskNames)
            {
                // Reset for each disk name. Holds the last target seen with an active path,
                // together with its HBA device.
                Vim25Api.HostInternetScsiHbaStaticTarget[] activeTargets = null;
                string activeDevice = null;
                List<VsRemoteIscsi> rrList = this.GetRemoteIscsiByNaa(naa);

                foreach (VsRemoteIscsi rr in rrList ?? new List<VsRemoteIscsi>())
                {
                    Vim25Api.HostInternetScsiHba iHba = GetIscsiHba(rr.InitiatorIQN);
                    Vim25Api.HostInternetScsiHbaStaticTarget siTarget = new Vim25Api.HostInternetScsiHbaStaticTarget();
                    siTarget.address = rr.RemoteHost;
                    siTarget.iScsiName = rr.TargetIQN;
                    Vim25Api.HostInternetScsiHbaStaticTarget[] siTargets = new Vim25Api.HostInternetScsiHbaStaticTarget[1] { siTarget };
                    // The path state is looked up live. An empty string, meaning no matching path,
                    // counts as not active, so that target is removed at once.
                    if (getPathStateByTargetIqn(rr.RemoteHost, rr.TargetIQN, rr.InitiatorIQN).Equals("active"))
                    {
                        activeTargets = siTargets;
                        activeDevice = iHba.device;
                    }
                    else
                    {
                        _vsUtil.VimSvc.RemoveInternetScsiStaticTargets(StorageSystemMor, iHba.device, siTargets);
                    }
                }

                if (activeTargets != null)
                {
                    _vsUtil.VimSvc.RemoveInternetScsiStaticTargets(StorageSystemMor, activeDevice, activeTargets);
                }
            }
        }

        public string getPathStateByTargetIqn (string targetIp, string targetIqn, string initiatorIqn)
        {
            // Searches every LUN's paths for an iSCSI path whose first address host, target IQN
            // and adapter key all match. The adapter is the HBA picked by initiator IQN prefix.
            Vim25Api.HostMultipathInfo mpInfo = (Vim25Api.HostMultipathInfo) _vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.multipathInfo");
            Vim25Api.HostInternetScsiHba iHba = GetIscsiHba(initiatorIqn);
            foreach (Vim25Api.HostMultipathInfoLogicalUnit lun in mpInfo.lun)
            {
                foreach (Vim25Api.HostMultipathInfoPath path in lun.path)
                {
                    if (path.transport is Vim25Api.HostInternetScsiTargetTransport)
                    {
                        Vim25Api.HostInternetScsiTargetTransport transport = (Vim25Api.HostInternetScsiTargetTransport)path.transport;

                        if (transport.address != null)
                        {
                            string address = transport.address[0];
                            string host = address.Split(new Char[] { ':' })[0];

                            if (transport.iScsiName.Equals(targetIqn) && host.Equals(targetIp) && iHba.key.Equals(path.adapter))
                            {
                                return path.pathState;
                            }
                        }
                    }
                }
            }
            // An empty string, not null, marks no match, so callers can call Equals on the result
            // directly.
            return "";
        }

        public List<string> GetIscsiInitiatorIQN(VsDatastore ds)
        {
            List<string> initiatorIqns = new List<string>();
            // Collects the initiator IQN of each matching record across all disk names, without
            // removing duplicates.
            foreach (string naa in ds.ScsiDiskNames)
            {
                List<VsRemoteIscsi> lis = GetRemoteIscsiByNaa(naa);

                foreach (VsRemoteIscsi li in lis ?? new List<VsRemoteIscsi>())
                {
                    initiatorIqns.Add(li.InitiatorIQN);
                }
            }
            return initiatorIqns;
        }

        public string GetIscsiInitiatorIQN(string iscsiDiskname)
        {
            List<VsRemoteIscsi> lis = GetRemoteIscsiByNaa(iscsiDiskname);
            // Uses the first matching target only; null when the host has none for that disk.
            return lis == null ? null : (lis[0]).InitiatorIQN;
        }

        public bool rescanHbaUntilPathActive(string targetIp, string targetIqn, string initiatorIqn)
        {
            bool isUp = false;
            // Rescans, waits 3 seconds and checks the path, from a budget of 120. Time goes 120,
            // 117, and so on down to 0, so there are at most 40 rounds, about two minutes of
            // sleeping, before the method gives up and returns false.
            int time = 120;
            int step = 3;
            do
            {
                RescanHba(GetIscsiHba(initiatorIqn).device);
                Thread.Sleep(step * 1000);
                string state = getPathStateByTargetIqn(targetIp, targetIqn, initiatorIqn);
                // Active and standby both count as up.
                isUp = state.Equals("active") || state.Equals("standby");
                time -= step;
            } while (!isUp && time > 0);

            return isUp;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public void SetMultipathInfoLogicalUnitPolicyToFix(string lunId, string preferPathName)
        {
            Vim25Api.HostMultipathInfoFixedLogicalUnitPolicy policy = new Vim25Api.HostMultipathInfoFixedLogicalUnitPolicy();
            policy.policy = "fixed"; // FIXED type multipath policy
            policy.prefer = preferPathName; //choose an active path as preferred path,must be a path name
            _vsUtil.VimSvc.SetMultipathLunPolicy(this.StorageSystemMor, lunId, policy);
        }

        // Get the name of a live path to the target
        public string GetIscsiPathName(string targetIp, string targetIqn)
        {
            Vim25Api.HostMultipathInfo mpInfo = (Vim25Api.HostMultipathInfo) _vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.multipathInfo");
            foreach (Vim25Api.HostMultipathInfoLogicalUnit lun in mpInfo.lun)
            {
                foreach (Vim25Api.HostMultipathInfoPath path in lun.path)
                {
                    // This checks path.state, while getPreferredTarget checks path.pathState.
                    if (path.state == "dead" || path.state == "unknown")
                    {
                        continue;
                    }

                    Vim25Api.HostTargetTransport transport = path.transport;
                    if (transport is Vim25Api.HostInternetScsiTargetTransport)
                    {
                        Vim25Api.HostInternetScsiTargetTransport iScsiTransport = (Vim25Api.HostInternetScsiTargetTransport)transport;

                        // The address test is a substring check, so the address text only has to
                        // contain targetIp, port included or not. The name of the first live path
                        // that matches is returned, and null if none does.
                        foreach (string a in iScsiTransport.address)
                        {
                            if (a.Contains(targetIp) && iScsiTransport.iScsiName.Equals(targetIqn))
                            {
                                return path.name;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetIscsiPathName but returns the LUN id instead.
        /// VsDatastore.getPreferredTarget uses this id to find the LUN whose preferred path it
        /// reads.
        /// </summary>
        public string GetLunId(string targetIp, string targetIqn)
        {
            Vim25Api.HostMultipathInfo mpInfo = (Vim25Api.HostMultipathInfo) _vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.multipathInfo");
            foreach (Vim25Api.HostMultipathInfoLogicalUnit lun in mpInfo.lun)
            {
                foreach (Vim25Api.HostMultipathInfoPath path in lun.path)
                {
                    if (path.state == "dead" || path.state == "unknown")
                    {
                        continue;
                    }

                    Vim25Api.HostTargetTransport transport = path.transport;
                    if (transport is Vim25Api.HostInternetScsiTargetTransport)
                    {
                        Vim25Api.HostInternetScsiTargetTransport iScsiTransport = (Vim25Api.HostInternetScsiTargetTransport)transport;

                        foreach (string a in iScsiTransport.address)
                        {
                            if (a.Contains(targetIp) && iScsiTransport.iScsiName.Equals(targetIqn))
                            {
                                return lun.id;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts paths in state active or standby across LUNs with the given id. An unknown id
        /// gives 0.
        /// </summary>
        public int GetLunActivePathCount(string lunId)
        {
            int count = 0;
            Vim25Api.HostMultipathInfo mpInfo = (Vim25Api.HostMultipathInfo)_vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.multipathInfo");
            foreach (Vim25Api.HostMultipathInfoLogicalUnit lun in mpInfo.lun)
            {
                if (lun.id.Equals(lunId))
                {
                    foreach (Vim25Api.HostMultipathInfoPath path in lun.path)
                    {
                        bool isActive = (path.state.Equals("active") || path.state.Equals("standby"));
                        if (isActive)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        protected VsHostSystem(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        {
        }
    }

    /// <summary>
    /// Declares no members of its own. IsMountedOnVsObject uses it and VsDatacenter for its type
    /// tests and their VimMor.
    /// </summary>
    public abstract class VsCluster : VsObject
    {
        protected VsCluster(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        {
        }
    }

    public abstract class VsDatacenter : VsObject
    {
        protected VsDatacenter(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        {
        }
    }
}
