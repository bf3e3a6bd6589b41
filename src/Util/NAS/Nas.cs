/*
 * Represents one NAS device for the client. It holds the connection settings and caches device
 * facts, fetching each group on first read through a NasUtil helper that is itself created lazily.
 * Most getters lock this instance and check whether the backing field still holds its empty marker
 * (null, -1, NoInfo or a NoCache flag). If it does, they call a NasUtil fetch method and then
 * return whatever the field holds, which the public setters allow to be filled. ClearCache drops
 * the helper and most cached values so the next reads fetch again, and GetCommonInfo preloads
 * several groups in one locked pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

using ZENRATEC.VSClient.Util;


namespace ZENRATEC.VSClient.Util.NAS
{
    public class Nas
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public NasUtil.PROTOCOL_TYPE ProtocolType { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Holds the Base64 form of the password. The constructor encodes plain text, but this
        /// setter stores whatever it is given without encoding.
        /// </summary>
        public string Password { get; set; }

        public bool NfsSecurityEnabled { get; set; }
        public bool IscsiSecurityEnabled { get; set; }

        /// <summary>
        /// ClearCache does not reset this field, so a session ID survives a cache clear and the
        /// creation of a new helper.
        /// </summary>
        private string _sessionID = null;
        private string _hostname = null;
        private string _modelName = null;
        private string _fwVersion = null;
        /// <summary>
        /// A value of -1 marks "not yet computed" for the capacity and maximum volume size fields.
        /// TotalCapacity and FreeCapacity have no setters, so only ClearCache puts them back to -1
        /// and forces a new computation.
        /// </summary>
        private decimal _totalCapacity = -1;
        private decimal _freeCapacity = -1;

        private string _serialNumber = null;
        private NasUtil.NAS_STATUS _status = NasUtil.NAS_STATUS.Unknow;

        private decimal _maxVolumeSize = -1;

        /// <summary>
        /// Gates helper creation: InitUtil returns false without trying while this is false. It is
        /// set to false when NasUtil.CreateInstance returns null, and the constructor and
        /// ClearCache set it back to true so a later read can retry.
        /// </summary>
        public bool bOnline { get; set; }

        /// <summary>
        /// LUN list
        /// </summary>
        public List<StructLunInfo> LunList { get; set; }
        public StructSharesInfo ShareInfo { get; set; }
        public Dictionary<int, StructVolSummary> VolsInfo { get; set; }
        public string internalModelName { get; set; }
        public bool bDHCP { get; set; }

        /// <summary>
        /// LUNStatus codes. Normal = 2 is the "done" code of the LUN creation poll (which treats 1,
        /// 0, -1 and -2 as "creating"); the other values are not known and are set apart from those.
        /// </summary>
        public enum IscsiLunStatus
        {
            Normal = 2,
            MigrationDataProcessing = 3,
            PreparingForMigration = 4,
            Disable = 5,
            PartitionStructureError = 6
        }

        /// <summary>
        /// targetStatus codes; edit_target sends 0 to enable a target.
        /// </summary>
        public enum IscsiTargetStatus
        {
            Enable = 0
        }

        public Nas(string server, int port,
            NasUtil.PROTOCOL_TYPE protocolType,
            string username, String password, bool isBase64 = false)
        {

            this.Server = server;
            this.Port = port;
            this.ProtocolType = protocolType;
            this.Username = username;
            // Encoding.ASCII turns any non-ASCII character into '?' before encoding. For example,
            // "ab" becomes "YWI=". A null password makes GetBytes throw.
            this.Password = isBase64 == true ?
                password : System.Convert.ToBase64String(Encoding.ASCII.GetBytes(password));

            // Starting as online lets the first Util read attempt to create the helper.
            this.bOnline = true;
            this.bDHCP = false;
        }

        // Clear cache
        public void ClearCache()
        {
            // With _util null, the next Util read builds a new helper through InitUtil. The
            // session ID, serial number, firmware state and _iscsiAclList are not reset here and
            // keep their values.
            this._util = null;

            this._hostname = null;
            this._modelName = null;
            this._fwVersion = null;

            this._totalCapacity = -1;
            this._freeCapacity = -1;

            // The NoCache flags are set back to true, so the next read of FreeCapacityAlert,
            // Status, NfsProtocolEnabled or IscsiProtocolEnabled calls its fetch method again.
            this._freeCapacityAlertInfoNoCache = true;
            this._freeCapacityAlert = 0;

            this._maxVolumeSize = -1;

            this._statusNoCache = true;

            this._netInfoNoCache = true;

            this._poolList = null;
            this._iscsiShareList = null;
            this._iscsiLunList = null;
            this._iscsiTargetAclList = null;
            this._netInterfaceList = null;

            this._targetIQNPrefix = null;
            this._targetIQNPostfix = null;

            this._storageV2 = null;
            this._fileBasedSupport = null;
            this._isFlexibleVolumeSupport = null;

            this.bOnline = true;
            this.bDHCP = false;
        }

        #region "Cache"
        /// <summary>
        /// Shared by every lazy getter. It stays null until the Util property or InitUtil creates
        /// it.
        /// </summary>
        protected NasUtil _util = null;
        public string SessionID
        {
            get
            {
                // lock(this) is reentrant for one thread, so the nested Util read inside this lock
                // does not deadlock. Other threads that lock this instance wait until the fetch is
                // done.
                lock (this)
                {
                    if (this._sessionID == null)
                    {
                        // Returns whatever _sessionID holds after Login. If it is still null, the
                        // next read calls Login again.
                        this.Util.Login();
                    }
                    return _sessionID;
                }
            }
            set { _sessionID = value; }
        }
        public string Hostname
        {
            get
            {
                lock (this)
                {
                    if (this._hostname == null)
                    {
                        this.Util.GetSystemInfo();
                    }
                    return _hostname;
                }
            }
            set { _hostname = value; }
        }
        public string ModelName
        {
            get
            {
                lock (this)
                {
                    if (this._modelName == null)
                    {
                        this.Util.GetSystemInfo();
                    }
                    return _modelName;
                }
            }
            set { _modelName = value; }
        }
        public string FwVersion
        {
            get
            {
                lock (this)
                {
                    if (this._fwVersion == null)
                    {
                        this.Util.GetSystemInfo();
                    }
                    return _fwVersion;
                }
            }
            set { _fwVersion = value; }
        }
        private String _storageV2;
        public bool StorageV2
        {
            get
            {
                // Unlike the other flags, this one never fetches. It reports only what the setter
                // last stored, or ConvertBoolString's result for null before any set.
                return NasUtil.ConvertBoolString(_storageV2);
            }
            // Stored as "1" or "0", the same string form the fetch-backed flags use, so all of
            // them go through NasUtil.ConvertBoolString.
            set { _storageV2 = value ? "1" : "0"; }
        }
        private String _fileBasedSupport;
        public bool FileBasedSupport
        {
            get
            {
                lock (this)
                {
                    if (this._fileBasedSupport == null)
                    {
                        // FileBasedSupport, isFlexibleVolumeSupport and MaxVolumeSize are all
                        // filled from the one GetNasLimitation call.
                        this.Util.GetNasLimitation();
                    }
                    return NasUtil.ConvertBoolString(_fileBasedSupport);
                }
            }
            set { _fileBasedSupport = value ? "1" : "0"; }
        }
        private String _isFlexibleVolumeSupport;
        public bool isFlexibleVolumeSupport
        {
            get
            {
                lock (this)
                {
                    if (this._isFlexibleVolumeSupport == null)
                    {
                        this.Util.GetNasLimitation();
                    }
                    return NasUtil.ConvertBoolString(_isFlexibleVolumeSupport);
                }
            }
            set { _isFlexibleVolumeSupport = value ? "1" : "0"; }
        }

        public String SerialNumber
        {
            get
            {
                lock (this)
                {
                    if (this._serialNumber == null)
                    {
                        this.Util.GetSystemInfo();
                    }
                    return _serialNumber;
                }
            }
            set { _serialNumber = value; }
        }
        public decimal TotalCapacity
        {
            get
            {
                // Computed without the lock, from the pool lists that load StoragePoolList on
                // demand. The iSCSI and NFS totals are summed separately and the larger one is
                // kept, not their sum.
                if (_totalCapacity == -1)
                {
                    decimal iscsiSize = 0;
                    decimal nfsSize = 0;

                    foreach (IscsiPool pool in IscsiPoolList)
                    {
                        iscsiSize += pool.TotalCapacity;
                    }
                    foreach (NfsPool pool in NfsPoolList)
                    {
                        nfsSize += pool.TotalCapacity;
                    }
                    // For example, iSCSI pools of 100 and 200 give 300, and one NFS pool of 250
                    // gives 250, so the cached total is 300.
                    _totalCapacity = (iscsiSize > nfsSize) ? iscsiSize : nfsSize;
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
                    decimal iscsiSize = 0;
                    decimal nfsSize = 0;

                    foreach (IscsiPool pool in IscsiPoolList)
                    {
                        iscsiSize += pool.FreeCapacity;
                    }
                    foreach (NfsPool pool in NfsPoolList)
                    {
                        nfsSize += pool.FreeCapacity;
                    }
                    // Uses the same rule as TotalCapacity: free space is summed per protocol and
                    // the larger sum is cached until ClearCache.
                    _freeCapacity = (iscsiSize > nfsSize) ? iscsiSize : nfsSize;
                }
                return _freeCapacity;
            }
        }
        public decimal MaxVolumeSize
        {
            get
            {
                lock (this)
                {
                    if (this._maxVolumeSize == -1)
                    {
                        this.Util.GetNasLimitation();
                    }
                    return _maxVolumeSize;
                }
            }
            set { _maxVolumeSize = value; }
        }
        public NasUtil.NAS_STATUS Status
        {
            get
            {
                lock (this)
                {
                    // The flag is cleared only after GetNasStatus returns. If the call throws, the
                    // flag stays set and the next read tries again.
                    if (_statusNoCache)
                    {
                        _status = this.Util.GetNasStatus(this);
                        _statusNoCache = false;
                    }
                }
                // The cached value is returned after the lock is released.
                return _status;
            }
        }
        public bool IsOnline
        {
            get
            {
                // Reading this may trigger the status fetch. Every status except Unknow counts as
                // online.
                return Status != NasUtil.NAS_STATUS.Unknow;
            }
        }
        private bool _freeCapacityAlertInfoNoCache = true;
        private decimal _freeCapacityAlert = 0;
        public decimal FreeCapacityAlert
        {
            get
            {
                lock (this)
                {
                    if (_freeCapacityAlertInfoNoCache)
                    {
                        // The flag is cleared before the fetch, so if GetFreeCapacityAlertInfo
                        // throws, the value stays at its default of 0 and is not fetched again
                        // until ClearCache.
                        _freeCapacityAlertInfoNoCache = false;
                        this.Util.GetFreeCapacityAlertInfo();
                    }
                    return _freeCapacityAlert;
                }
            }
            set { _freeCapacityAlert = value; }
        }

        private NasUtil.NAS_FW_STATE _fwState = NasUtil.NAS_FW_STATE.NoInfo;

        public NasUtil.NAS_FW_STATE FwState
        {
            get
            {
                lock (this)
                {
                    // NoInfo doubles as the empty marker, so this refetches on every read for as
                    // long as the firmware state stays NoInfo.
                    if (_fwState == NasUtil.NAS_FW_STATE.NoInfo)
                    {
                        this.Util.GetFwStatus();
                    }

                    return _fwState;
                }
            }

            set { _fwState = value; }
        }

        #endregion

        public NasUtil Util
        {
            get
            {
                lock (this)
                {
                    // Can still return null when InitUtil declines because bOnline is false, or
                    // when helper creation fails.
                    if (_util == null)
                    {
                        InitUtil();
                    }
                    return _util;
                }
            }
        }

        public bool InitUtil()
        {
            // These two checks run before the lock. The lock then serialises the actual creation.
            if (!this.bOnline) return false;
            if (_util != null) return true;

            lock (this)
            {
                _util = NasUtil.CreateInstance(this);
                // A failed creation marks the device offline, so later Util reads stop calling
                // CreateInstance until bOnline is set to true again.
                if (_util == null) this.bOnline = false;
                return _util != null;
            }
        }

        private bool _statusNoCache = true;

        public bool GetCommonInfo()
        {
            lock (this)
            {
                // Holds the lock across all five fetches so other threads see either none or all
                // of this refresh.
                NasUtil util = this.Util;
                util.GetSystemInfo();
                util.GetNetInfo();
                // Marking net info as loaded here stops NfsProtocolEnabled and
                // IscsiProtocolEnabled from calling GetNetInfo a second time.
                _netInfoNoCache = false;
                util.GetPoolInfo();
                util.GetFreeCapacityAlertInfo();
                util.GetFwStatus();
                // Returns true on every path that does not throw.
                return true;
            }
        }

        public bool EqualsIP(string ip)
        {
            // An exact string comparison: no trimming and no parsing of the address.
            return (Server == ip);
        }

        public bool Equals(string serialNumber)
        {
            // An overload, not an override of object.Equals. Reading SerialNumber may call
            // GetSystemInfo on this device.
            return SerialNumber == serialNumber;
        }

        public bool Equals(Nas nas)
        {
            // May trigger a GetSystemInfo call on the other device as well.
            return Equals(nas.SerialNumber);
        }

        private List<StoragePool> _poolList = null;
        public List<StoragePool> StoragePoolList
        {
            get
            {
                lock (this)
                {
                    // A single GetPoolInfo call is expected to fill the pool list, which then
                    // serves both pool-type views below.
                    if (this._poolList == null)
                        this.Util.GetPoolInfo();
                    return _poolList;
                }
            }
            set { _poolList = value; }
        }

        public List<IscsiPool> IscsiPoolList
        {
            get
            {
                // Builds a new list on every read. Pools that are neither IscsiPool nor NfsPool
                // appear in neither view.
                List<IscsiPool> poolList = new List<IscsiPool>();
                foreach (StoragePool pool in StoragePoolList)
                {
                    if (pool is IscsiPool) poolList.Add(pool as IscsiPool);
                }
                return poolList;
            }
        }

        public List<NfsPool> NfsPoolList
        {
            get
            {
                List<NfsPool> poolList = new List<NfsPool>();
                foreach (StoragePool pool in StoragePoolList)
                {
                    if (pool is NfsPool) poolList.Add(pool as NfsPool);
                }
                return poolList;
            }
        }

        private List<IscsiShare> _iscsiShareList = null;
        public List<IscsiShare> IscsiShareList
        {
            get
            {
                lock (this)
                {
                    if (this._iscsiShareList == null)
                    {
                        this.Util.GetIscsiInfo();
                    }
                    return _iscsiShareList;
                }
            }
            set { _iscsiShareList = value; }
        }

        public IscsiShare GetIscsiShare(string targetIqn)
        {
            // Looks first at the standard target IQN and falls back to TargetIqn_scb, returning
            // the first match in list order.
            IscsiShare share = IscsiShareList.Find(
                                ishare => ishare.TargetIqn == targetIqn);
            if (share != null)
            {
                return share;
            }
            share = IscsiShareList.Find(
                                ishare => ishare.TargetIqn_scb == targetIqn);

            if (share != null)
            {
                return share;
            }
            return null;
        }

        public String GetPairedDataPortIp(String dataPortIp)
        {
            String pairedDataPortIp = null;

            String interfacename = null;
            // This first pass finds the interface name that carries the given address on an active
            // data port.
            foreach (NetworkInterface iface in NetworkInterfaceList)
            {
                // it means current interface is for iSCSI data only
                if (iface.IsDataPort == true && iface.Status == true)
                {
                    if (iface.IpV4.Equals(dataPortIp))
                    {
                        interfacename = iface.InterfaceName;
                        break;
                    }
                }
            }
            if (interfacename == null)
                return null;

            // This second pass returns another active data port with the same interface name but a
            // different address. For example, if entries A and B share one name and the caller
            // passes A's address, the result is B's address. It is null if no such entry exists.
            foreach (NetworkInterface iface in NetworkInterfaceList)
            {
                if (iface.IsDataPort == true && iface.Status == true
                    && iface.InterfaceName.Equals(interfacename)
                    && !iface.IpV4.Equals(dataPortIp))
                {
                    pairedDataPortIp = iface.IpV4;
                    break;
                }
            }

            return pairedDataPortIp;
        }

        private List<IscsiLun> _iscsiLunList = null;
        public List<IscsiLun> IscsiLunList
        {
            get
            {
                lock (this)
                {
                    if (this._iscsiLunList == null)
                        this.Util.GetIscsiInfo();
                    return _iscsiLunList;
                }
            }
            set { _iscsiLunList = value; }
        }
        
        public List<IscsiLun> GetIscsiLunList(string targetIqn)
        {
            IscsiShare share = GetIscsiShare(targetIqn);
            List<IscsiLun> lunList = new List<IscsiLun>();
            // share is null when GetIscsiShare finds neither IQN form, and the list is then empty.
            // LUN indexes that have no entry in IscsiLunList are skipped.
            if (share == null)
                return lunList;
            // Keeps the order of share.LunList, and a LUN index listed twice yields the same LUN
            // twice.
            foreach (string lunIndex in share.LunList)
            {
                IscsiLun lun = IscsiLunList.Find(
                                lun1 => lun1.LunIndex == lunIndex);
                if (lun != null)
                {
                    lunList.Add(lun);
                }
            }
            return lunList;
        }

        private List<IscsiAcl> _iscsiAclList = null;
        public List<IscsiAcl> IscsiAclList
        {
            get
            {
                lock (this)
                {
                    if (this._iscsiAclList == null)
                        this.Util.GetIscsiInfo();
                    return _iscsiAclList;
                }
            }
            set { _iscsiAclList = value; }
        }

        public IscsiAcl GetIscsiAcl(string initiatorIqn)
        {
            return IscsiAclList.Find(
                                        acl => acl.InitIQN == initiatorIqn);
        }

        private List<IscsiTargetAcl> _iscsiTargetAclList = null;
        public List<IscsiTargetAcl> IscsiTargetAclList
        {
            get
            {
                lock (this)
                {
                    if (this._iscsiTargetAclList == null)
                        this.Util.GetIscsiInfo();
                    return _iscsiTargetAclList;
                }
            }
            set { _iscsiTargetAclList = value; }
        }

        public IscsiTargetAcl GetIscsiTargetAcl(string targetIqn)
        {
            return IscsiTargetAclList.Find(
                                        acl => acl.TargetIQN == targetIqn);
        }

        public bool IsInitiatorIqnInTargetAcl(string targetIqn, string initiatorIqn)
        {
            // The field is read directly, with no lazy fetch. The target ACL is consulted only
            // while _iscsiAclList is still null; once it holds a list, the method returns false.
            // Looking up the target ACL may itself call GetIscsiInfo.
            if (_iscsiAclList == null)
            {
                IscsiTargetAcl acl = GetIscsiTargetAcl(targetIqn);

                if (acl == null)
                    return false;

                if (acl.InitIQNList.Contains(initiatorIqn))
                    return true;
            }
            else
            {
                return false;
            }
            return false;
        }

        private String _targetIQNPrefix;
        public String TargetIQNPrefix
        {
            get
            {
                lock (this)
                {
                    if (this._targetIQNPrefix == null)
                    {
                        this.Util.GetIscsiInfo();
                    }
                    return _targetIQNPrefix;
                }
            }
            set { _targetIQNPrefix = value; }
        }
        private String _targetIQNPostfix;
        public String TargetIQNPostfix
        {
            get
            {
                lock (this)
                {
                    if (this._targetIQNPostfix == null)
                    {
                        this.Util.GetIscsiInfo();
                    }
                    return _targetIQNPostfix;
                }
            }
            set { _targetIQNPostfix = value; }
        }

        public String GetTargetIqn(String targetName, int interfaceSlotID)
        {
            // Delegates to the helper, which is created here if needed.
            return this.Util.GetTargetIqn(targetName, interfaceSlotID);
        }

        private List<NetworkInterface> _netInterfaceList = null;
        public List<NetworkInterface> NetworkInterfaceList
        {
            get
            {
                lock (this)
                {
                    if (this._netInterfaceList == null)
                        this.Util.GetNetworkInfo();
                    return _netInterfaceList;
                }
            }
            set { _netInterfaceList = value; }
        }

        private bool _netInfoNoCache = true;
        private bool _nfsProtocolEnabled = false;
        public bool NfsProtocolEnabled
        {
            get {
                lock (this)
                {
                    if (this._netInfoNoCache)
                    {
                        // Both protocol flags share this one flag and the one GetNetInfo call,
                        // cleared before the fetch as in FreeCapacityAlert.
                        _netInfoNoCache = false;
                        this.Util.GetNetInfo();
                    }
                    return _nfsProtocolEnabled;
                }
            }
            set { _nfsProtocolEnabled = value; }
        }

        private bool _iscsiProtocolEnabled = false;
        public bool IscsiProtocolEnabled
        {
            get
            {
                lock (this)
                {
                    if (this._netInfoNoCache)
                    {
                        _netInfoNoCache = false;
                        this.Util.GetNetInfo();
                    }
                    return _iscsiProtocolEnabled;
                }
            }
            set { _iscsiProtocolEnabled = value; }
        }

        public static bool validNasIpAddr(string ip)
        {
            try
            {
                // Parse throws for null or malformed input, and the catch turns that into false.
                // IPv6 text also parses and passes.
                IPAddress.Parse(ip.Trim());

                // These checks use the untrimmed string. They reject the unspecified IPv4 address
                // and anything starting with 169.254, the IPv4 link-local range.
                if (ip.Equals("0.0.0.0") ||
                    ip.StartsWith("169.254"))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }


    }

    /// <summary>
    /// The Struct classes are plain data holders with public fields and no behaviour, so their
    /// values are exactly what callers assign.
    /// </summary>
    public class StructFeatureSet
    {
        public int hal;
        public int lvm;
        public int fileBasedIscsiLun;
        public int blockBasedIscsiLun;
        public int storagePool;
        public int maxStoragePool;
        public int maxIscsiLun;
        public int maxVolume;
        public int alua;
        public int dedup;
        public int compress;
    }
    public class StructDefaultSet
    {
        public bool iscsi_allocation_check;
        public bool iscsi_compression_check;
        public bool iscsi_deduplication_check;
        public bool iscsi_ssdCache_check;
        public bool nfs_allocation_check;
        public bool nfs_compression_check;
        public bool nfs_deduplication_check;
        public bool nfs_ssdCache_check;
    }

    public class StructCacheVolInfo
    {
        public bool ssdcache_enable;
    }

    public class StructServiceBindingInfo
    {
        public bool serviceBindingEnable;
        public List<String> interfaceNameList;
        public List<StructServiceBinding> serviceBindingList;
    }

    public class StructServiceBinding
    {
        public String serviceName;
        public List<bool> interfaceEnableList;
    }

    public class StructHostInfo
    {
        public int index;
        public int hostId;
        public String name;
        public String descript;
        public String os;
        /// <summary>
        /// These list members are auto-properties, unlike the other fields, and stay null until
        /// assigned.
        /// </summary>
        public List<String> iqns { get; set; }
        public List<String> ipv4 { get; set; }
        public List<String> ipv6 { get; set; }
        public List<String> netname { get; set; }
    }
}
