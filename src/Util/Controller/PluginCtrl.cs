/*
 * Holds the plugin's shared state in one process-wide instance: settings, the list of registered
 * NAS units, the vSphere connection, and the mappings from datastores to NAS units. Settings
 * properties and database calls are passed on to the assigned DatabaseCtrl. Datastore discovery
 * goes through VsUtil and caches its result in _allDSs. For each datastore, discovery then asks
 * ContainsNasIP whether a remote host belongs to a registered NAS, and each match becomes an
 * NfsDsMap or IscsiDsMap in the list that DsMapDic keeps under the current VsUtil.UID. DbCtrl and
 * InitVSphere must be set before the members that use them, and NAS units must be added before
 * discovery for any mapping to appear.
 */
using ZENRATEC.VSClient.Util.NAS;
using System;
using System.Collections.Generic;
using VIC = VMware.VIClient.Plugins2;
using Vim = Vim25Api;
using System.Net;
using System.ComponentModel;
using ZENRATEC.VSClient.DesignPattern.Observer;
using System.Threading;

namespace ZENRATEC.VSClient.Util.Controller
{
    public class PluginCtrl
    {
        #region Singleton Pattern
        private static PluginCtrl _this = null;
        private static object _thisLock = new object();

        private PluginCtrl()
        {
        }

        /// <summary>
        /// Creates the instance on the first call. The lock makes concurrent first calls agree on
        /// one object, and every later call returns that same object.
        /// </summary>
        public static PluginCtrl GetInstance()
        {
            lock (_thisLock)
            {
                if (_this == null)
                {
                    _this = new PluginCtrl();
                }
                return _this;
            }
        }
        #endregion

        #region 觀察者模式
        /// <summary>
        /// Guards the NasList read and the binding of DsMapList. It is exposed through InitLock so
        /// that outside code can lock on the same object.
        /// </summary>
        private object _initLock = new object();
        /// <summary>
        /// Two independent subjects: observers attached through AttachQDs are reached only by
        /// NotifyQDs, and those attached through AttachQNas only by NotifyQNas.
        /// </summary>
        Subject _subjectQDs = new Subject();
        Subject _subjectQNas = new Subject();

        public object InitLock { get { return _initLock; } }

        //註冊欲觀察此類別的 Observer
        public void AttachQDs(Observer qDs)
        {
            _subjectQDs.Attach(qDs);
        }
        //通知 Observers
        public void NotifyQDs(object arg)
        {
            _subjectQDs.Notify(arg);
        }
        //註冊欲觀察此類別的 Observer
        public void AttachQNas(Observer qNas)
        {
            _subjectQNas.Attach(qNas);
        }

        //通知 Observers
        public void NotifyQNas(object arg)//此方法應在改變這個組件的狀態後，讓觀察者能夠自動更新之前被呼叫
        {
            _subjectQNas.Notify(arg);
        }
        #endregion

        #region vCenter操作
        /// <summary>
        /// Every vCenter property and database method below forwards to this object, so it must be
        /// assigned before any of them is used, or they throw NullReferenceException.
        /// </summary>
        private DatabaseCtrl _dbCtrl;
        public DatabaseCtrl DbCtrl
        {
            get { return _dbCtrl; }
            set { _dbCtrl = value; }
        }

        public string Language
        {
            get { return _dbCtrl.Language; }
            set { _dbCtrl.Language = value; }
        }

        public string VcServer
        {
            get { return _dbCtrl.VcServer; }
            set { _dbCtrl.VcServer = value; }
        }
        public string VcUsername
        {
            get { return _dbCtrl.VcUsername; }
            set { _dbCtrl.VcUsername = value; }
        }
        public string VcPassword
        {
            get { return _dbCtrl.VcPassword; }
            set { _dbCtrl.VcPassword = value; }
        }

        public void WriteToDatabase()
        {
            _dbCtrl.WriteToDatabase();
        }
        public void ReadFromDatabase()
        {
            _dbCtrl.ReadFromDatabase();
        }
        public bool ImportDatabase()
        {
            return _dbCtrl.ImportDatabase();
        }
        public void ExportDatabase()
        {
            _dbCtrl.ExportDatabase();
        }
        ~PluginCtrl()
        {
            DbCtrl.WriteToDatabase();
        }
        #endregion

        #region NAS操作
        private List<Nas> _nasList = new List<Nas>();
        /// <summary>
        /// Returns the same list instance that AddNas, RemoveNas and ClearNasList change, not a
        /// copy. The lock covers only the read of the reference.
        /// </summary>
        public List<Nas> NasList
        {
            get
            {
                lock (_initLock)
                {
                    return _nasList;
                }
            }
        }

        public void ClearNasList()
        {
            _nasList.Clear();
        }

        public void ClearNasCache()
        {
            foreach (Nas nas in _nasList)
            {
                nas.ClearCache();
            }
        }
        public void InitNas()
        {
        }

        /// <summary>
        /// A NAS already found by ContainsNas is rejected: false is returned and the list is left
        /// unchanged.
        /// </summary>
        public bool AddNas(Nas nas)
        {
            if (ContainsNas(nas))
                return false;

            _nasList.Add(nas);
            return true;
        }

        /// <summary>
        /// Returning right after Remove means the foreach enumerator is never advanced over the
        /// changed list. Only the first equal entry is removed.
        /// </summary>
        public bool RemoveNas(Nas nas)
        {
            foreach (Nas item in _nasList)
            {
                if (item.Equals(nas))
                    return _nasList.Remove(item);
            }

            return false;
        }

        public bool RemoveNas(string nasSN)
        {
            foreach (Nas item in _nasList)
            {
                if (item.SerialNumber == nasSN)
                    return _nasList.Remove(item);
            }
            return false;
        }

        /// <summary>
        /// Checks every registered NAS in parallel, one BackgroundWorker each, for an active
        /// interface (Status true) whose IpV4 equals ip. A NAS whose InitUtil returns false or
        /// throws counts as not matching. An empty list returns false without starting any worker.
        /// </summary>
        public bool ContainsNasIP(string ip)
        {
            if (_nasList.Count == 0)
                return false;

            int count = _nasList.Count;
            // Every worker's lambda captures this variable and only ever sets it to true, so a
            // single matching NAS is enough for a true result.
            bool bContain = false;
            ManualResetEvent[] resetEvents = new ManualResetEvent[count];
            int jobCount = 0;
            foreach (Nas item in _nasList)
            {
                resetEvents[jobCount] = new ManualResetEvent(false);
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = false;
                worker.DoWork += new DoWorkEventHandler(
                    (object source, DoWorkEventArgs args) =>
                    {
                        // The event is passed as the RunWorkerAsync argument, so each worker sets
                        // the event created for it in the same iteration.
                        ManualResetEvent resetEvent = (ManualResetEvent)args.Argument;
                        try
                        {
                            if (!item.InitUtil())
                            {
                                args.Cancel = true;
                                return;
                            }

                            foreach (var nicItem in item.NetworkInterfaceList)
                            {
                                if (nicItem.Status == true &&
                                    nicItem.IpV4 == ip)
                                {
                                    bContain = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            args.Cancel = true;
                            return;
                        }
                        finally
                        {
                            // Setting the event in finally releases the waiting thread on success,
                            // on an InitUtil failure and on an exception alike.
                            resetEvent.Set();
                        }
                    }
                );
                worker.RunWorkerAsync(resetEvents[jobCount++]);
            }

            // The events are waited on one after another, each for up to 300 s. With n NAS units
            // that never answer, the caller can therefore be blocked for up to n × 300 s.
            foreach (ManualResetEvent resetEvent in resetEvents)
            {
                // block current thread up to 5 min for waiting ZENRATEC NAS response
                resetEvent.WaitOne(300 * 1000);// 300 seconds
                resetEvent.Close();
            }

            return bContain;
        }

        public bool ContainsNas(Nas nas)
        {
            foreach (Nas item in _nasList)
            {
                if (item.Equals(nas))
                    return true;
            }
            return false;
        }

        public Nas GetNas(string nasSN)
        {
            foreach (Nas item in _nasList)
            {
                if (item.Equals(nasSN))
                    return item;
            }
            return null;
        }

        public Nas GetNasByIP(string ip)
        {
            return GetNasByIP(ip, true);
        }

        /// <summary>
        /// With bInit true, each NAS is initialised through InitUtil in list order and the first
        /// one with a matching active interface is returned; a NAS whose InitUtil fails is skipped.
        /// With bInit false, no NAS is contacted and only Server is compared to ip. Returns null
        /// when nothing matches.
        /// </summary>
        public Nas GetNasByIP(string ip, bool bInit)
        {
            foreach (Nas item in _nasList)
            {
                if (bInit)
                {
                    if (item.InitUtil())
                    {
                        foreach (var nicItem in item.NetworkInterfaceList)
                        {
                            if (nicItem.Status == true &&
                                nicItem.IpV4 == ip)
                            {
                                return item;
                            }
                        }
                    }
                }
                else
                {
                    if (item.Server == ip)
                        return item;
                }
            }
            return null;
        }
        #endregion

        #region vSphere (VC) 操作
        private object _vsLock = new object();
        private VSphere.VsUtil _vsUtil = null;
        public VSphere.VsUtil VsUtil
        {
            get { lock (_vsLock) { return _vsUtil; } }
        }

        /// <summary>
        /// Replaces the VsUtil instance under _vsLock. Datastore discovery, ToVimMor and DsMapList
        /// all go through VsUtil and need this call first.
        /// </summary>
        public void InitVSphere(string serviceUrl, Cookie sessionCookie)
        {
            lock (_vsLock)
            {
                _vsUtil = VSphere.VsUtil.CreateInstance(serviceUrl, sessionCookie);
            }
        }

        /// <summary>
        /// Converts in two steps: VscUtil resolves the entry's name, then VsUtil looks up a managed
        /// object of the same WSDL type that has that name.
        /// </summary>
        public Vim.ManagedObjectReference ToVimMor(VIC.ManagedObjectReference pluginMor)
        {
            string name = VSphere.VscUtil.GetInstance().GetEntryName(pluginMor);
            return VsUtil.GetMor(pluginMor.WsdlTypeName, name);
        }
        #endregion

        #region vSphere - Datastore 操作
        private object _dsLock = new object();
        /// <summary>
        /// _allDSs is null until the first discovery and again after ClearDsCache. _isDiscovering
        /// is true while a discovery holds _dsLock.
        /// </summary>
        List<VSphere.VsDatastore> _allDSs = null;
        bool _isDiscovering = false;

        /// <summary>
        /// Drops only the datastore list. Mappings in DsMapDic stay, and the next GetAllDatastores
        /// call discovers again.
        /// </summary>
        public void ClearDsCache()
        {
            _allDSs = null;
        }

        /// <summary>
        /// Stores the VsUtil datastore list in _allDSs and builds mappings for it through AddDsMap.
        /// Because AddDsMap calls ContainsNasIP for the remote hosts it checks, this can block on
        /// NAS responses.
        /// </summary>
        public List<VSphere.VsDatastore> DiscoverDatastores()
        {
            // While another discovery runs, GetAllDatastores waits on _dsLock and returns that
            // discovery's result instead of starting a second one.
            if (_isDiscovering == true)
                return GetAllDatastores();

            lock (_dsLock)
            {
                _isDiscovering = true;
                try
                {
                    _allDSs = VsUtil.GetDatastoreList();
                    AddDsMap(_allDSs);
                    return _allDSs;
                }
                finally
                {
                    // Reset in finally so that an exception from GetDatastoreList or AddDsMap
                    // leaves the flag false.
                    _isDiscovering = false;
                }
            }
        }

        /// <summary>
        /// Discovers lazily. Calling DiscoverDatastores while this thread already holds _dsLock
        /// does not block, because a Monitor lock is re-entrant on the same thread.
        /// </summary>
        public List<VSphere.VsDatastore> GetAllDatastores()
        {
            lock (_dsLock)
            {
                if (_allDSs == null)
                    DiscoverDatastores();

                return _allDSs;
            }
        }

        public bool ContainsDatastore(string dsUID)
        {
            return GetAllDatastores().FindIndex(ds => ds.Equals(dsUID)) >= 0;
        }

        public VSphere.VsDatastore GetDatastore(string dsName)
        {
            return GetAllDatastores().Find(ds => ds.Name == dsName);
        }

        /// <summary>
        /// Holds mapping lists keyed by UID. DsMapList is the entry for the current VsUtil.UID, and
        /// the AddDsMap, RemoveDsMap and lookup methods below act only on that entry.
        /// </summary>
        private Dictionary<string, List<DsMap>> _dsMapDic = new Dictionary<string, List<DsMap>>();
        public Dictionary<string, List<DsMap>> DsMapDic { get { return _dsMapDic; } }

        /// <summary>
        /// Returns the list registered for insUID, or registers a new empty one. For the current
        /// VsUtil.UID it goes through DsMapList, so the caller gets the very instance that the
        /// mapping methods edit.
        /// </summary>
        public List<DsMap> CreateDsMapList(string insUID)
        {
            if (DsMapDic.ContainsKey(insUID))
                return DsMapDic[insUID];

            if (VsUtil.UID == insUID)
                return DsMapList;

            List<DsMap> lst = new List<DsMap>();
            _dsMapDic.Add(insUID, lst);

            return lst;
        }

        private List<DsMap> _dsMapList = null;
        /// <summary>
        /// Bound lazily to the current VsUtil.UID on first access and kept while DsMapDic holds it
        /// (a settings read clears DsMapDic and binds it again), so a later InitVSphere with a
        /// different UID still returns the first instance's list.
        /// </summary>
        public List<DsMap> DsMapList
        {
            get
            {
                lock (_initLock)
                {
                    // Rebinds when nothing is bound yet or when the bound list is no longer a
                    // value in _dsMapDic. ContainsValue compares List references, so a list with
                    // the same contents does not count.
                    if (_dsMapList == null || !_dsMapDic.ContainsValue(_dsMapList))
                    {
                        if (DsMapDic.ContainsKey(VsUtil.UID))
                        {
                            _dsMapList = _dsMapDic[VsUtil.UID];
                        }
                        else
                        {
                            _dsMapList = new List<DsMap>();
                            _dsMapDic.Add(VsUtil.UID, _dsMapList);
                        }
                    }
                    return _dsMapList;
                }
            }
        }

        public bool AddDsMap(List<VSphere.VsDatastore> dsList)
        {
            foreach (VSphere.VsDatastore ds in dsList)
            {
                AddDsMap(ds);
            }
            return true;
        }

        /// <summary>
        /// Scans the remote NAS entries in order and maps the first one that is NFS or iSCSI and
        /// whose host is a registered NAS's active IP. A matching entry of another type is passed
        /// over and the scan continues. Returns true whether or not a map was added.
        /// </summary>
        public bool AddDsMap(VSphere.VsDatastore ds)
        {
            foreach (VSphere.VsRemoteNas remoteNas in ds.RemoteNasList)
            {
                if (ContainsNasIP(remoteNas.RemoteHost))
                {
                    if (remoteNas is VSphere.VsRemoteNfs)
                    {
                        VSphere.VsRemoteNfs remoteNfs = remoteNas as VSphere.VsRemoteNfs;
                        // NFS maps get the same port as NfsDsMap's default, while iSCSI maps take
                        // the port reported by the datastore.
                        DsMap datastoreMap = new NfsDsMap(ds.UID, ds.Name,
                                remoteNfs.RemotePath, remoteNfs.RemoteHost, 2049);
                        AddDsMap(datastoreMap);
                        break; // Only add the first match of remoteNas
                    }
                    else if (remoteNas is VSphere.VsRemoteIscsi)
                    {
                        VSphere.VsRemoteIscsi remoteIscsi = remoteNas as VSphere.VsRemoteIscsi;
                        DsMap datastoreMap = new IscsiDsMap(ds.UID, ds.Name,
                                remoteIscsi.TargetIQN, remoteIscsi.RemoteHost, remoteIscsi.RemotePort);
                        AddDsMap(datastoreMap);
                        break; // Only add the first match of remoteNas
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Equals(DsMap) is an overload, not an override of object.Equals. The list searches below
        /// reach it because their lambdas see the static type DsMap.
        /// </summary>
        public abstract class DsMap
        {
            public string DsUID { get; set; }
            public string DsName { get; set; }
            public string DsTypeString { get; set; }
            public string NasServer { get; set; }
            public int NasPort { get; set; }

            public abstract bool Equals(DsMap dsMap);
            public DsMap(string dsUID, string dsName, string dsTypeString, string nasServer, int port)
            {
                DsUID = dsUID;
                DsName = dsName;
                DsTypeString = dsTypeString;
                NasServer = nasServer;
                NasPort = port;
            }
            public override string ToString()
            {
                return string.Format("{0} ({1})", DsName, DsTypeString);
            }
            public abstract VSphere.VsUtil.DsType DsType { get; }
        }

        public class NfsDsMap : DsMap
        {
            public string RemotePath { get; set; }
            public string RemoteShareName
            {
                get
                {
                    // Takes the text after the last '/': "/share/vol1" gives "vol1", while
                    // "/share/vol1/" gives an empty string.
                    string[] sp = RemotePath.Split('/');
                    return sp[sp.Length - 1];
                }
            }
            public NfsDsMap(string dsUID, string dsName, string remotePath, string nasServer, int port = 2049) :
                base(dsUID, dsName, "NFS", nasServer, port)
            {
                RemotePath = remotePath;
            }

            /// <summary>
            /// Compares DsUID, NasServer, NasPort and RemotePath but not DsName, so a renamed
            /// datastore still matches its earlier map.
            /// </summary>
            public override bool Equals(DsMap datastoreMap)
            {
                if (datastoreMap is NfsDsMap)
                {
                    NfsDsMap map = datastoreMap as NfsDsMap;
                    return (DsUID == map.DsUID &&
                            NasServer == map.NasServer &&
                            NasPort == map.NasPort &&
                            RemotePath == map.RemotePath);
                }
                return false;
            }

            public override VSphere.VsUtil.DsType DsType
            {
                get { return VSphere.VsUtil.DsType.NFS; }
            }
        }

        public class IscsiDsMap : DsMap
        {
            public string TargetIQN { get; set; }
            public IscsiDsMap(string dsUID, string dsName, string targetIQN, string nasServer, int port = 3260) :
                base(dsUID, dsName, "iSCSI", nasServer, port)
            {
                TargetIQN = targetIQN;
            }
            public override bool Equals(DsMap datastoreMap)
            {
                if (datastoreMap is IscsiDsMap)
                {
                    IscsiDsMap map = datastoreMap as IscsiDsMap;
                    return (DsUID == map.DsUID &&
                            NasServer == map.NasServer &&
                            NasPort == map.NasPort &&
                            TargetIQN == map.TargetIQN);
                }
                return false;
            }
            public override VSphere.VsUtil.DsType DsType
            {
                get { return VSphere.VsUtil.DsType.VMFS; }
            }
        }

        /// <summary>
        /// Duplicates are found with the type-specific Equals. After adding, the list is re-sorted
        /// by DsUID using culture-aware string.CompareTo: adding "b" to ["a","c"] gives
        /// ["a","b","c"]. List.Sort is not stable, so maps that share a DsUID may swap places.
        /// </summary>
        public bool AddDsMap(DsMap dsMap)
        {
            if (ContainsDsMap(dsMap))
            {
                return false;
            }

            DsMapList.Add(dsMap);

            // Update the order
            DsMapList.Sort((dsMap1, dsMap2) => dsMap1.DsUID.CompareTo(dsMap2.DsUID));
            return true;
        }

        public void RemoveDsMap(VSphere.VsDatastore ds)
        {
            RemoveDsMap(ds.UID);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries still to be visited. Removes
        /// every map of the datastore, NFS and iSCSI alike.
        /// </summary>
        public void RemoveDsMap(string dsUID)
        {
            for (int index = DsMapList.Count - 1; index >= 0; index--)
            {
                DsMap item = DsMapList[index];
                if (item.DsUID == dsUID)
                {
                    DsMapList.RemoveAt(index);
                }
            }
        }

        public void RemoveDsMap(DsMap datastoreMap)
        {
            int index = DsMapList.FindIndex(dsMap => dsMap.Equals(datastoreMap));
            if (index < 0)
                return;

            DsMapList.RemoveAt(index);
        }

        public bool ContainsDsMap(DsMap datastoreMap)
        {
            int index = DsMapList.FindIndex(dsMap => dsMap.Equals(datastoreMap));
            return (index >= 0);
        }

        public List<DsMap> GetDsMapList(string dsUID)
        {
            return DsMapList.FindAll(item => item.DsUID == dsUID);
        }

        /// <summary>
        /// Calls ds.GetSummary, then copies ds.Name into each map of that datastore. Any exception
        /// is swallowed, so the maps not yet updated keep their old names.
        /// </summary>
        public void UpdateDsName(VSphere.VsDatastore ds)
        {
            try
            {
                ds.GetSummary();
                List<DsMap> maps = GetDsMapList(ds.UID);
                foreach (DsMap item in maps)
                {
                    item.DsName = ds.Name;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Discovers first if the cache is empty. A failure on one datastore does not stop the
        /// rest, because UpdateDsName catches it.
        /// </summary>
        public void UpdateAllDsName()
        {
            List<VSphere.VsDatastore> dsList = GetAllDatastores();
            foreach (VSphere.VsDatastore ds in dsList)
            {
                UpdateDsName(ds);
            }
        }
        #endregion
    }
}
