/*
 * Base class for talking to one vSphere endpoint, either a vCenter server or a single host agent.
 * The static CreateInstance overloads open a connection through the AppUtil helper. GetInstance
 * then reads the endpoint's api type and version from its service content and picks the matching
 * version-specific subclass, which implements the abstract inventory queries. All calls share the
 * connection object _cb, and the properties fetch the service, service content and property helper
 * from it on each access. Further helpers wrap property reads, waiting on server tasks, extension
 * registration, VsTask creation and a daily log file.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using ZENRATEC.VSClient.Strings;



namespace ZENRATEC.VSClient.Util.VSphere
{
    public abstract class VsUtil
    {
        #region Variables

        /// <summary>
        /// Connection helper for this instance; every property and helper below reaches the server
        /// through it.
        /// </summary>
        protected AppUtil.ExtendedAppUtil _cb;
        /// <summary>
        /// Identifies the endpoint. GetInstance sets it to the vCenter instance UUID for a vCenter,
        /// or to the service URL for a host agent.
        /// </summary>
        protected string _uid;

        #endregion

        #region  Abstract Methods

        public abstract List<VsDatastore> GetDatastoreList();

        public abstract VsVirtualMachine CreateVirtualMachine(Vim25Api.ManagedObjectReference vimMor);
        public abstract VsDatastore CreateDatastore(Vim25Api.ManagedObjectReference vimMor);
        public abstract VsHostSystem CreateHostSystem(Vim25Api.ManagedObjectReference vimMor);
        public abstract VsCluster CreateCluster(Vim25Api.ManagedObjectReference vimMor);
        public abstract VsDatacenter CreateDatacenter(Vim25Api.ManagedObjectReference vimMor);
        public abstract VsObject CreateVsObject(Vim25Api.ManagedObjectReference vimMor);



        public abstract List<VsDatastore> GetDatastoreList(Vim25Api.ManagedObjectReference vimMor);

        //current host system
        public abstract List<VsHostSystem> GetHostSystemList();

        //host system under cluster
        public abstract List<VsHostSystem> GetClHostSystemList(Vim25Api.ManagedObjectReference vimMor);

        //host system under datacenter
        public abstract List<VsHostSystem> GetDCHostSystemList(Vim25Api.ManagedObjectReference vimMor);

        public abstract string GetName(Vim25Api.ManagedObjectReference vimMor);


        #endregion

        #region Properties

        /// <summary>
        /// Set by GetInstance from the server's about info; VsTask compares it with "HostAgent" to
        /// skip task creation.
        /// </summary>
        public string ApiType { get; set; }

        public string ApiVersion { get; set; }

        public string UID { get { return _uid; } }

        /// <summary>
        /// This and the next three properties go back to _cb on every call rather than caching a
        /// copy, so they always reflect its current connection.
        /// </summary>
        public AppUtil.ServiceUtilV25 SvcUtil { get { return _cb.getServiceUtilV25(); } }

        public AppUtil.SvcConnectionV25 SvcConnection { get { return _cb.getServiceConnectionV25(); } }

        public Vim25Api.VimService VimSvc { get { return _cb.getServiceConnectionV25().Service; } }

        public Vim25Api.ServiceContent SvcContent { get { return _cb.getServiceConnectionV25()._sic; } }

        #endregion

        #region Constructors

        protected VsUtil(AppUtil.ExtendedAppUtil cb, string uid)
        {
            this._cb = cb;
            this._uid = uid;
        }

        /// <summary>
        /// Creates for vCenter instance
        /// </summary>
        public static VsUtil CreateInstance(string serviceUrl, System.Net.Cookie sessionCookie)
        {
            // A null result means the connection failed, and it is tried once more with the same
            // arguments. If that also fails, GetInstance returns null, because reading from a null
            // helper throws inside its try block.
            AppUtil.ExtendedAppUtil cb = Connect(serviceUrl, sessionCookie);
            if (cb == null)
            {
                cb = Connect(serviceUrl, sessionCookie);
            }
            
            return GetInstance(cb, serviceUrl);
        }

        /// <summary>
        /// Create for esxi instance
        /// </summary>
        public static VsUtil CreateInstance(string serviceUrl, string username, string password)
        {
            // No retry here; a failed connection again leads GetInstance to return null.
            AppUtil.ExtendedAppUtil cb = Connect(serviceUrl, username, password);

            return GetInstance(cb, serviceUrl);
        }

        /// <summary>
        /// Chooses the subclass from apiType and apiVersion: for example, a vCenter reporting "5.5"
        /// gets VsUtilV51v, built with its instance UUID as uid. Any unlisted type or version, or
        /// any exception, yields null, so callers must check the result.
        /// </summary>
        static private VsUtil GetInstance(AppUtil.ExtendedAppUtil cb, string serviceUrl)
        {
            try
            {
                VsUtil instance = null;
                string apiType = cb._connection._sic.about.apiType;
                string apiVersion = cb._connection._sic.about.apiVersion;
                switch (apiType)
                {
                    case "VirtualCenter":
                        // For a vCenter the uid is the server's instanceUuid; the host-agent
                        // branch uses serviceUrl instead.
                        string instanceUuid = cb._connection._sic.about.instanceUuid;
                        switch (apiVersion)
                        {
                            case "4.1":
                                instance = new V41v.VsUtilV41v(cb, instanceUuid);
                                break;
                            case "5.0":
                            case "5.1":
                            case "5.5":
                                instance = new V51v.VsUtilV51v(cb, instanceUuid);
                                break;
                            case "6.0":
                                instance = new V60v.VsUtilV60v(cb, instanceUuid);
                                break;
                            default:
                                return null;
                        }
                        break;

                    case "HostAgent":
                        switch (apiVersion)
                        {
                            case "4.1":
                                instance = new V41h.VsUtilV41h(cb, serviceUrl);
                                break;
                            case "5.0":
                            case "5.1":
                            case "5.5":
                                instance = new V51h.VsUtilV51h(cb, serviceUrl);
                                break;
                            case "6.0":
                                instance = new V60h.VsUtilV60h(cb, serviceUrl);
                                break;
                            default:
                                return null;
                        }
                        break;
                    default:
                        return null;
                }

                // Reached only when a case has assigned instance, since every default branch
                // returns first.
                instance.ApiType = apiType;
                instance.ApiVersion = apiVersion;
                return instance;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Requires a session to connect to vCenter
        /// </summary>
        public static AppUtil.ExtendedAppUtil Connect(string serviceUrl, System.Net.Cookie sessionCookie)
        {
            // The credentials are left empty here; the session cookie is handed to connect
            // instead.
            Hashtable param = new Hashtable();
            param.Add("url", serviceUrl);
            param.Add("username", "");
            param.Add("password", "");
            try
            {
                AppUtil.ExtendedAppUtil cb = AppUtil.ExtendedAppUtil.initialize("QSVCPlugin", null, param);
                cb.connect(sessionCookie);
                return cb;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Requires a username and password to connect to host
        /// </summary>
        public static AppUtil.ExtendedAppUtil Connect(string url, string username, string password)
        {
            try
            {
                // Credentials are passed as command-line style option pairs for the helper to
                // parse.
                string[] param = { "--url", url,
                                 "--username", username,
                                 "--password", password };

                AppUtil.ExtendedAppUtil cb = AppUtil.ExtendedAppUtil.initialize("QSVCPlugin", param);
                cb.connect();

                return cb;
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected void Connect()
        {
            _cb.connect();
        }

        protected void Disconnect()
        {
            _cb.disConnect();
        }

        #endregion

        #region Properties functions

        /// <summary>
        /// A non-empty current session key counts as a live session. A failed lookup, including a
        /// null key whose Length throws, reports false.
        /// </summary>
        public bool IsLivingSession
        {
            get
            {
                try
                {
                    string sessionKey = (string)SvcUtil.GetDynamicProperty(SvcContent.sessionManager, "currentSession.key");
                    return (sessionKey.Length > 0);
                }
                catch (Exception) { }

                return false;
            }
        }

        //Maybe not exist
        public ArrayList GetMorList(Vim25Api.ManagedObjectReference root, string type)
        {
            return SvcUtil.GetDecendentMoRefs(root, type);
        }

        public Vim25Api.ManagedObjectReference GetMor(string type, string pluginMorName)
        {
            // Passes null as the starting object and matches a descendant by both type and name.
            return SvcUtil.GetDecendentMoRef(null, type, pluginMorName);
        }

        public Vim25Api.ManagedObjectReference GetMorProperty(Vim25Api.ManagedObjectReference vimMor, string propName)
        {
            return SvcUtil.GetMoRefProp(vimMor, propName);
        }

        //Return the value of a single property
        public Object GetDynamicProperty(Vim25Api.ManagedObjectReference vimMor, string propName)
        {
            return SvcUtil.GetDynamicProperty(vimMor, propName);
        }

        //Return the value of a array-type and multiform property, like config, summary.
        public Vim25Api.DynamicProperty[] GetDynamicPropertyArray(Vim25Api.ManagedObjectReference vimMor, string propName)
        {
            // Requests one property of one object and returns the property set of the first
            // result; an empty result makes oContent[0] throw to the caller.
            Vim25Api.ObjectContent[] oContent = _cb.getServiceUtilV25().GetObjectProperties(null, vimMor, new string[] { propName });
            Vim25Api.ObjectContent objectContent = oContent[0];
            return objectContent.propSet;
        }

        #endregion

        #region Help functions

        //if not wait this task, maybe cause there is much task or task not finish, following task will operator error but web dialogue still return success.
        public bool WaitTask(Vim25Api.ManagedObjectReference taskMor, int retries = 3)
        {
            try
            {
                // Blocks until info.state becomes success or error, then returns true only for
                // success.
                object[] result = SvcUtil.WaitForValues(taskMor,
                                                        new string[] { "info.state", "info.error" },
                                                        new string[] { "state" },
                                                        new object[][] { new object[] { Vim25Api.TaskInfoState.success, Vim25Api.TaskInfoState.error } });
                // result[0] is the value of info.state, the first name in the property list.
                return result[0].Equals(Vim25Api.TaskInfoState.success);
            }
            catch (NullReferenceException nfe)
            {
                Console.WriteLine(nfe.Message);
                // A NullReferenceException is retried a few times; one that keeps recurring ends
                // the wait as failed.
                if (retries > 0)
                {
                    // With the default of 3, this allows four attempts in total before false is
                    // returned.
                    return WaitTask(taskMor, retries - 1);
                }
            }
            catch (Exception e)
            {
                // Any other exception ends the wait as failed, with no retry.
                Console.WriteLine(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Waits through WaitForTask, then reads the task's info and returns its result object,
        /// such as the new snapshot reference from CreateSnapshot_Task. Any outcome other than
        /// success returns null.
        /// </summary>
        public Object WaitForTaskDoneWithReturnObject(Vim25Api.ManagedObjectReference taskMor)
        {
            string taskResult = SvcUtil.WaitForTask(taskMor);
            if (taskResult.Equals("success") == false)
            {
                return null;
            }

            Vim25Api.TaskInfo taskInfo;
            // Re-reads the task info every second for as long as the server still reports it
            // queued or running.
            while (true)
            {
                taskInfo = (Vim25Api.TaskInfo)SvcUtil.GetDynamicProperty(taskMor, "info");

                switch (taskInfo.state)
                {
                    case Vim25Api.TaskInfoState.queued:
                    case Vim25Api.TaskInfoState.running:
                        // This break leaves only the switch, so queued and running reach the sleep
                        // and another read.
                        break;

                    case Vim25Api.TaskInfoState.success:
                        return taskInfo.result;

                    case Vim25Api.TaskInfoState.error:
                    default:
                        return null;
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Same wait and polling as WaitForTaskDoneWithReturnObject, reduced to a success flag.
        /// </summary>
        public bool WaitForTaskDone(Vim25Api.ManagedObjectReference taskMor)
        {
            string taskResult = SvcUtil.WaitForTask(taskMor);
            if (taskResult.Equals("success") == false)
            {
                return false;
            }

            Vim25Api.TaskInfo taskInfo;
            while (true)
            {
                taskInfo = (Vim25Api.TaskInfo)SvcUtil.GetDynamicProperty(taskMor, "info");

                switch (taskInfo.state)
                {
                    case Vim25Api.TaskInfoState.queued:
                    case Vim25Api.TaskInfoState.running:
                        break;

                    case Vim25Api.TaskInfoState.success:
                        return true;

                    case Vim25Api.TaskInfoState.error:
                    default:
                        return false;
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Failures are written to the console and swallowed, so the caller cannot tell from this
        /// call whether registration happened; FindExtension can check.
        /// </summary>
        public void RegisterExtension(Vim25Api.Extension extension)
        {

            try
            {
                Vim25Api.ManagedObjectReference ExtManagerRef = _cb.getServiceConnectionV25()._sic.extensionManager;
                _cb.getServiceConnectionV25().Service.RegisterExtension(ExtManagerRef, extension);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Unlike RegisterExtension, exceptions from the server propagate to the caller here.
        /// </summary>
        public void UnregisterExtension(string extensionKey)
        {
            Vim25Api.ManagedObjectReference ExtManagerRef = _cb.getServiceConnectionV25()._sic.extensionManager;
            _cb.getServiceConnectionV25().Service.UnregisterExtension(ExtManagerRef, extensionKey);
        }

        /// <summary>
        /// Returns the server's result as is, or null when the lookup throws.
        /// </summary>
        public Vim25Api.Extension FindExtension(string extensionKey)
        {
            try
            {
                Vim25Api.ManagedObjectReference ExtManagerRef = _cb.getServiceConnectionV25()._sic.extensionManager;
                return _cb.getServiceConnectionV25().Service.FindExtension(ExtManagerRef, extensionKey);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The returned task may be inert; VsTask's constructor decides whether a server task is
        /// created at all.
        /// </summary>
        public VsTask CreateTask(Vim25Api.ManagedObjectReference objMor, VsTask.TaskId taskId, VsTask.TaskRole taskRole)
        {
            return new VsTask(this, objMor, taskId, taskRole);
        }

        public enum DsType { NFS, VMFS, Unknow };
        /// <summary>
        /// VMFS is displayed as iSCSI; Unknow and any other value get the localized "Unknow"
        /// string.
        /// </summary>
        public static string ConvertToDatastoreTypeString(DsType dsType)
        {
            switch (dsType)
            {
                case DsType.NFS: 
                    return "NFS";
                case DsType.VMFS: 
                    return "iSCSI";
                default:
                    return StringTable.GetString("Unknow");
            }
        }

        /// <summary>
        /// Returns fixed English labels for the three known states; any other value gets the
        /// localized "Unknow" string.
        /// </summary>
        public static string ConvertToVmPowerStateString(Vim25Api.VirtualMachinePowerState powerState)
        {
            switch (powerState)
            {
                case Vim25Api.VirtualMachinePowerState.poweredOn:
                    return "Power On";

                case Vim25Api.VirtualMachinePowerState.poweredOff:
                    return "Power Off";

                case Vim25Api.VirtualMachinePowerState.suspended:
                    return "Suspended";

                default:
                    return StringTable.GetString("Unknow");
            }
        }

        /// <summary>
        /// Opens, writes and closes a log file for every message. The file sits under a per-day
        /// temp folder named in yyyyMMdd form, which is created on the first message of that day.
        /// </summary>
        public void LogMessage(string msg)
        {
            AppUtil.Log cbLog = new AppUtil.Log();

            string folder = Path.GetTempPath() + "zenratec_vscp_log\\" + DateTime.Now.ToString("yyyyMMdd");
            bool exists = System.IO.Directory.Exists(folder);
            if (false == exists)
            {
                Directory.CreateDirectory(folder);
            }
            cbLog.Init(folder + "\\zenratec_vscp.log", true, true);
            cbLog.LogLine(msg);
            cbLog.Close();
        }

        #endregion
    }
}
