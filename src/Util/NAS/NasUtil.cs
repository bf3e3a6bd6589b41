using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using ZENRATEC.VSClient.Util.Unit;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// Base of every appliance adapter. It holds the HTTP helpers, the converters and the factory
    /// that picks the adapter from the appliance's model and firmware.
    /// </summary>
    public abstract class NasUtil
    {
        public const int DEFAULT_TIMEOUT = 30 * 1000;
        /// <summary>
        /// Web-administration port used when the user types none.
        /// </summary>
        public const int DEFAULT_PORT = 8080;

        public enum PROTOCOL_TYPE
        {
            Unknow,
            HTTP,
            HTTPS
        }

        /// <summary>
        /// Ordered by severity: callers keep the larger value, and Unknow (lowest) means offline.
        /// </summary>
        public enum NAS_STATUS
        {
            Unknow = 0,
            OK,
            Warning,
            Error,
            UnknownError = Unknow
        }

        public enum NAS_FW_STATE
        {
            NoInfo,
            UpToDate,
            NewAvailable
        }

        public enum NAS_MODEL_TYPE
        {
            Unknown,
            TS,
            SS,
            IS,
            TVS,
            TDS,
            TBS
        }

        /// <summary>
        /// Ordered by firmware; Unknown is the lowest.
        /// </summary>
        public enum NAS_FW_VERSION
        {
            Unknown,
            V3_8_1,
            V4_0_0
        }

        protected Nas _nas;

        protected NasUtil(Nas nas)
        {
            _nas = nas;
        }

        #region Factory

        /// <summary>
        /// Picks the adapter from the model and firmware of the appliance, sets nas.StorageV2 and
        /// nas.internalModelName, and returns null when the appliance does not answer or is not
        /// supported.
        /// 1. GET authLogin.cgi (no session) and read displayModelName, internalModelName and
        ///    firmware/version from the reply. When it also carries authPassed 1 and authSid, the
        ///    session id is kept in nas.SessionID.
        /// 2. If the model or firmware is missing and the login succeeded, read them from sysinfo.
        /// 3. ES models (either name starts with "ES"): fw 4.x EsV400; a "...80U" model EsX80u; a
        ///    "...85U" model EsX85uV113 from 1.1.3 and EsX80u below; others EsV113 from 1.1.3 and
        ///    EsV111 from 1.1.1. Below 1.1.1 is not supported.
        ///    Other models: below 4.0 V381; 4.0.x V400 or V400NoHAL; 4.1.x V412; 4.2 and later V420.
        /// HAL rule for 4.0.x: the appliance has HAL when disk_manage.cgi func=get_enclosure answers
        /// with a Pool_Info element. That probe needs a session; without one (rejected
        /// credentials), HAL is assumed.
        /// nas.SessionID, GetResponseByGet and GetResponseByPost are only used once this method's
        /// own login has given a session id, because the SessionID getter logs in through
        /// nas.Util, which calls this method again while no adapter exists.
        /// </summary>
        public static NasUtil CreateInstance(Nas nas)
        {
            string sid = null;
            string modelName = null;
            string internalModelName = null;
            string fwVersion = null;

            XmlDocument doc = _getXmlDocument(GetResponseByGetWithoutSessionID(nas,
                "/cgi-bin/authLogin.cgi",
                "user=" + Uri.EscapeDataString(nas.Username) + "&pwd=" + Uri.EscapeDataString(nas.Password) + "&serviceKey=1",
                DEFAULT_TIMEOUT));
            if (doc == null)
            {
                return null;
            }

            if (_getXmlText(doc, "//authPassed") == "1")
            {
                sid = _getXmlText(doc, "//authSid");
            }
            modelName = _getXmlText(doc, "//displayModelName");
            internalModelName = _getXmlText(doc, "//internalModelName");
            fwVersion = _getXmlText(doc, "//firmware/version");

            if (!String.IsNullOrEmpty(sid))
            {
                nas.SessionID = sid;

                if (String.IsNullOrEmpty(modelName) || String.IsNullOrEmpty(fwVersion))
                {
                    doc = _getXmlDocument(GetResponseByGet(nas, "/cgi-bin/management/manaRequest.cgi", "subfunc=sysinfo", DEFAULT_TIMEOUT));
                    if (doc != null && _getXmlText(doc, "//authPassed") == "1")
                    {
                        modelName = _getXmlText(doc, "//displayModelName");
                        if (String.IsNullOrEmpty(internalModelName))
                        {
                            internalModelName = _getXmlText(doc, "//internalModelName");
                        }
                        fwVersion = _getXmlText(doc, "//firmware/version");
                    }
                }
            }

            int fw = _getFwNumber(fwVersion);
            if (fw < 0)
            {
                return null;
            }
            if (modelName == null)
            {
                modelName = "";
            }
            if (internalModelName == null)
            {
                internalModelName = "";
            }

            NasUtil util;
            bool storageV2 = true;
            if (modelName.StartsWith("ES") || internalModelName.StartsWith("ES"))
            {
                if (fw >= 40000)
                {
                    util = new NasUtilEsV400(nas);
                }
                else if (fw < 10101)
                {
                    return null;
                }
                else if (_isModelOf(modelName, internalModelName, "80U"))
                {
                    util = new NasUtilEsX80u(nas);
                }
                else if (_isModelOf(modelName, internalModelName, "85U"))
                {
                    util = (fw >= 10103) ? (NasUtil)new NasUtilEsX85uV113(nas) : new NasUtilEsX80u(nas);
                }
                else
                {
                    util = (fw >= 10103) ? (NasUtil)new NasUtilEsV113(nas) : new NasUtilEsV111(nas);
                }
            }
            else if (fw < 40000)
            {
                util = new NasUtilV381(nas);
                storageV2 = false;
            }
            else if (fw < 40100)
            {
                if (String.IsNullOrEmpty(sid) || _hasHal(nas))
                {
                    util = new NasUtilV400(nas);
                }
                else
                {
                    util = new NasUtilV400NoHAL(nas);
                    storageV2 = false;
                }
            }
            else if (fw < 40200)
            {
                util = new NasUtilV412(nas);
            }
            else
            {
                util = new NasUtilV420(nas);
            }

            nas.StorageV2 = storageV2;
            nas.internalModelName = internalModelName;
            return util;
        }

        /// <summary>
        /// HAL probe for 4.0.x firmware; needs nas.SessionID to be set already.
        /// </summary>
        private static bool _hasHal(Nas nas)
        {
            XmlDocument doc = _getXmlDocument(GetResponseByPost(nas, "/cgi-bin/disk/disk_manage.cgi", "func=get_enclosure&enclosureID=0", DEFAULT_TIMEOUT));
            return doc != null && doc.SelectSingleNode("//Pool_Info") != null;
        }

        private static bool _isModelOf(string modelName, string internalModelName, string suffix)
        {
            return modelName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                || internalModelName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads and closes the response. Returns null for a null response or unreadable XML.
        /// </summary>
        private static XmlDocument _getXmlDocument(HttpWebResponse response)
        {
            if (response == null)
            {
                return null;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(response.GetResponseStream());
                return doc;
            }
            catch
            {
                return null;
            }
            finally
            {
                response.Close();
            }
        }

        private static string _getXmlText(XmlDocument doc, string xpath)
        {
            XmlNode node = doc.SelectSingleNode(xpath);
            return (node == null) ? null : node.InnerText.Trim();
        }

        /// <summary>
        /// "4.2.0" gives 40200 (major * 10000 + minor * 100 + patch); missing parts count as 0,
        /// trailing text in a part is ignored. Returns -1 when no major number can be read.
        /// </summary>
        private static int _getFwNumber(string fw)
        {
            if (String.IsNullOrEmpty(fw))
            {
                return -1;
            }
            string[] parts = fw.Trim().Split('.');
            int number = 0;
            for (int i = 0; i < 3; i++)
            {
                int part = 0;
                if (i < parts.Length)
                {
                    Match m = Regex.Match(parts[i], @"^\d+");
                    if (!m.Success)
                    {
                        if (i == 0)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        part = int.Parse(m.Value);
                    }
                }
                number = number * 100 + part;
            }
            return number;
        }

        #endregion

        #region HTTP

        /// <summary>
        /// GET {scheme}://{Server}:{Port}{path}?{query} without a session id; null on any failure.
        /// </summary>
        public static HttpWebResponse GetResponseByGetWithoutSessionID(Nas nas, string path, string query, int timeout)
        {
            return _getResponse(nas, "GET", path, query, null, timeout);
        }

        /// <summary>
        /// GET with the session id appended to the query as sid=; null on any failure.
        /// </summary>
        public static HttpWebResponse GetResponseByGet(Nas nas, string path, string query, int timeout)
        {
            return _getResponse(nas, "GET", path, _appendSessionID(nas, query), null, timeout);
        }

        /// <summary>
        /// POST with postData as the form body and the session id in the query; null on any failure.
        /// </summary>
        public static HttpWebResponse GetResponseByPost(Nas nas, string path, string postData, int timeout)
        {
            return _getResponse(nas, "POST", path, _appendSessionID(nas, null), postData, timeout);
        }

        /// <summary>
        /// POST {path}?{query} with postData as the form body and the session id in the query; null
        /// on any failure.
        /// </summary>
        public static HttpWebResponse GetResponseByPost(Nas nas, string path, string query, string postData, int timeout)
        {
            return _getResponse(nas, "POST", path, _appendSessionID(nas, query), postData, timeout);
        }

        private static string _appendSessionID(Nas nas, string query)
        {
            string sid = "sid=" + nas.SessionID;
            return String.IsNullOrEmpty(query) ? sid : query + "&" + sid;
        }

        /// <summary>
        /// Query and body are sent as given, without further encoding. For https the appliance's
        /// certificate is accepted for this request only.
        /// </summary>
        private static HttpWebResponse _getResponse(Nas nas, string method, string path, string query, string postData, int timeout)
        {
            try
            {
                string scheme = (nas.ProtocolType == PROTOCOL_TYPE.HTTPS) ? "https" : "http";
                string url = scheme + "://" + nas.Server + ":" + nas.Port + path;
                if (!String.IsNullOrEmpty(query))
                {
                    url += "?" + query;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                if (nas.ProtocolType == PROTOCOL_TYPE.HTTPS)
                {
                    request.ServerCertificateValidationCallback = delegate { return true; };
                }

                if (method == "POST")
                {
                    byte[] body = Encoding.UTF8.GetBytes(postData ?? "");
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Turns on useUnsafeHeaderParsing so HttpWebRequest accepts the appliance web server's
        /// non-conforming headers. The plug-in cannot edit the host's configuration file, so the
        /// internal settings object is changed by reflection. Does nothing where that object does
        /// not exist (e.g. under Mono).
        /// </summary>
        public static void EnableUnsafeHeaderParsing()
        {
            try
            {
                Assembly assembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
                Type settingsType = (assembly == null) ? null : assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsType == null)
                {
                    return;
                }
                object section = settingsType.InvokeMember("Section",
                    BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
                FieldInfo field = settingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                if (section != null && field != null)
                {
                    field.SetValue(section, true);
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Converters

        /// <summary>
        /// "1" gives true; anything else, including null, gives false.
        /// </summary>
        public static bool ConvertBoolString(string s)
        {
            return s == "1";
        }

        public static bool ConvertYesNoString(string s)
        {
            return String.Equals(s, "yes", StringComparison.OrdinalIgnoreCase);
        }

        public static string ConvertToYesNoString(bool b)
        {
            return b ? "yes" : "no";
        }

        public static PROTOCOL_TYPE ConvertProtocolTypeString(string s)
        {
            if (String.Equals(s, "HTTP", StringComparison.OrdinalIgnoreCase))
            {
                return PROTOCOL_TYPE.HTTP;
            }
            if (String.Equals(s, "HTTPS", StringComparison.OrdinalIgnoreCase))
            {
                return PROTOCOL_TYPE.HTTPS;
            }
            return PROTOCOL_TYPE.Unknow;
        }

        public static string ConvertToProtocolTypeString(PROTOCOL_TYPE t)
        {
            return t.ToString();
        }

        /// <summary>
        /// Capacity text such as "16 TB" to bytes; see UnitUtil.ConvertCapacityString.
        /// </summary>
        public static decimal ConvertCapacityString(string s)
        {
            return UnitUtil.ConvertCapacityString(s);
        }

        /// <summary>
        /// Disk list such as "1 2 3" or "1,2,3" to its tokens.
        /// </summary>
        public static string[] ConvertHddListString(string s)
        {
            if (s == null)
            {
                return new string[0];
            }
            return s.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Model prefix to type, e.g. "TS-0000U" gives TS; an unmatched name gives Unknown.
        /// </summary>
        public static NAS_MODEL_TYPE GetNasModelType(string modelName)
        {
            if (modelName == null)
            {
                return NAS_MODEL_TYPE.Unknown;
            }
            Match m = Regex.Match(modelName, @"^([A-Z]+)-?[A-Z]{0,2}(\d+)\d{2}(U|[a-z]*)");
            NAS_MODEL_TYPE type;
            if (m.Success && Enum.TryParse(m.Groups[1].Value, out type))
            {
                return type;
            }
            return NAS_MODEL_TYPE.Unknown;
        }

        /// <summary>
        /// Firmware text to the highest NAS_FW_VERSION not above it, e.g. "4.1.1" gives V4_0_0;
        /// anything below 4.0.0 gives V3_8_1 and unreadable text gives Unknown.
        /// </summary>
        public static NAS_FW_VERSION GetNasFwVersion(string fw)
        {
            int number = _getFwNumber(fw);
            if (number < 0)
            {
                return NAS_FW_VERSION.Unknown;
            }
            if (number >= 40000)
            {
                return NAS_FW_VERSION.V4_0_0;
            }
            return NAS_FW_VERSION.V3_8_1;
        }

        #endregion

        #region Appliance API

        public abstract bool Login(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetSystemInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetNetInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetFreeCapacityAlertInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetNasLimitation(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetFwStatus(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetNetworkInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract NAS_STATUS GetNasStatus(Nas nas, int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetPoolInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract bool GetIscsiInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract bool EnableNfs(int timeout = DEFAULT_TIMEOUT);
        public abstract bool EnableIscsi(int timeout = DEFAULT_TIMEOUT);
        public abstract bool SetNfsAcl(string shareName, string[] hostIps, int timeout = DEFAULT_TIMEOUT);
        public abstract bool DeleteNfsAcl(string sharePath, string[] allowIP, int timeout = DEFAULT_TIMEOUT);
        public abstract bool AddIscsiAcl(string targetIqn, string initIqn, int timeout = DEFAULT_TIMEOUT);
        public abstract bool DeleteIscsiAcl(string targetIqn, string initIqn, int timeout = DEFAULT_TIMEOUT);
        /// <summary>
        /// Returns the new target index, or null.
        /// </summary>
        public abstract string CreateIscsiTarget(string targetName, string controllerName, int timeout = DEFAULT_TIMEOUT);
        /// <summary>
        /// Block-based LUN on a pool; capacity in GB. Returns the new LUN index, or null.
        /// </summary>
        public abstract string CreateIscsiLun(string lunName, IscsiPool pool, string capacity, bool thin, string targetIndex, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT);
        /// <summary>
        /// File-based LUN on a volume; capacity in GB. Returns the new LUN index, or null.
        /// </summary>
        public abstract string CreateIscsiLun(string lunName, NfsPool pool, string capacity, bool thin, string targetIndex, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT);
        public abstract bool DeleteIscsiTarget(string targetIndex, int timeout = DEFAULT_TIMEOUT);
        public abstract bool DeleteIscsiLun(string lunIndex, int timeout = DEFAULT_TIMEOUT);
        public abstract bool CreateNfsShareOnVolume(string shareName, string volumeID, int timeout = DEFAULT_TIMEOUT);

        /// <summary>
        /// Creates a volume on a pool and shares it; firmware without storage pools does not
        /// support it and returns false.
        /// </summary>
        public virtual bool CreateNfsShareOnPool(string shareName, string poolID, string capacity, bool thin, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT)
        {
            return false;
        }

        public abstract bool IsTargetAclEnabled { get; }
        public abstract bool IsCreateVolumeOnPoolAvailable { get; }
        public abstract string GetShareFolderRemotePath(string shareName);
        public abstract string GetTargetIqn(string targetName, int interfaceSlotID);
        public abstract string GetTargetIqnByOtherTargetIqn(string targetIqn, int interfaceSlotID);
        public abstract bool EditIscsiTargetStatus(string targetAlias, string targetName, int targetIndex, bool targetEnable, int timeout = DEFAULT_TIMEOUT);
        public abstract bool RemoveVolume(string remotePath, int timeout = DEFAULT_TIMEOUT);
        public abstract bool IsDatastoreDestroyable(string remotePath, bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT);
        public abstract StructCacheVolInfo GetCacheVolInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract StructDefaultSet GetDefaultSet();
        public abstract StructFeatureSet GetFeatureSet();

        #endregion
    }
}
