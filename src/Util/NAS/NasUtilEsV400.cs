/*
 * Talks to one storage appliance over its HTTP CGI interface: each operation sends a GET or POST
 * through the NasUtil helpers, reads the XML reply with a forward-only XmlReader (or an XDocument
 * for service binding), and either writes what it parsed onto the shared Nas object _nas or
 * returns it. Most requests first read authPassed; when the session is refused and _retrying is
 * not set, they call Login and, if that succeeds, repeat themselves through Retry. Request methods
 * catch exceptions and report false or null, closing reader and response in finally. Some calls
 * depend on earlier ones: GetIscsiInfo caches the IQN prefix, postfix and target ACLs that
 * GetTargetIqn and AddIscsiAcl read, GetNetworkInfo ends by refreshing service binding, and
 * SetNfsAcl combines GetHostList, GetNfsAllowIps and CreateHost before posting a share's host
 * list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections;
using System.Web;
using System.Linq;
using System.Xml.Linq;
using ZENRATEC.VSClient.Util.Unit;
using System.Xml.XPath;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// Replaces the base class's versions of these operations with requests to the endpoints used
    /// below, and adds the host-list and access-right calls that SetNfsAcl relies on.
    /// </summary>
    class NasUtilEsV400: NasUtilV400
    {
        /// <summary>
        /// Display names matched by position to the tagService elements in GetServiceBindingInfo:
        /// the n-th element gets the n-th name, so this order must follow the appliance's service
        /// order, and a reply with more than eleven services throws there and makes that method
        /// return null.
        /// </summary>
        string[] serviceArray = {"Mircosoft Networking", "NFS Service",  "FTP Service", "iSCSI Service", "TFTP Service", "NAS Web Management Interface", "SSH Service",  "SNMP",  "Rsync Server",  "Snapsync Server",  "System Server" };

        public NasUtilEsV400(Nas nas) : base (nas) { }

        /// <summary>
        /// Reads targets, LUNs and target ACLs from one get_all reply, walking the XML forward
        /// only, so the ReadToFollowing calls must stay in the reply's document order. The IQN
        /// prefix and postfix, later used by GetTargetIqn, are stored as soon as they are read,
        /// while the three lists are stored together only at the end.
        /// </summary>
        public override bool GetIscsiInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_portal_setting.cgi", "func=get_all", timeout);
                // A null response from the NasUtil request helper ends the call with false before
                // any parsing.
                if (response == null)
                {
                    return false;
                }
                xmlReader = XmlReader.Create(response.GetResponseStream());

                // Each reply is expected to open with authPassed; any value other than "1",
                // including the empty string read when the element is missing, is treated as a
                // refused session.
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    // The response is closed and nulled before the retry so the finally block does
                    // not close it a second time; the retried call opens and closes its own
                    // response.
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        // The request is made once more after a successful login; a repeat
                        // refused again ends with false.
                        return Retry(() => this.GetIscsiInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }
                // Prefix and postfix go straight onto _nas before the lists are parsed, so they
                // change even if a later section fails and the method returns false.
                xmlReader.ReadToFollowing("targetIQNPrefix");
                _nas.TargetIQNPrefix = xmlReader.ReadString();
                xmlReader.ReadToFollowing("targetIQNPostfix");
                _nas.TargetIQNPostfix = xmlReader.ReadString();

                //TargetList
                xmlReader.ReadToFollowing("iSCSITargetList");
                // Targets are collected in a local list and assigned to _nas only at the end, so a
                // failure part-way leaves the previously cached lists in place.
                List<IscsiShare> shareList = new List<IscsiShare>();
                XmlReader xmlReader_TargetList = xmlReader.ReadSubtree();
                IscsiShare share;
                // Each targetInfo is read child by child with ReadToNextSibling, which expects
                // targetIndex, targetName, targetIQN, targetIQN_scb, targetAlias and targetStatus
                // in this order inside it.
                while (xmlReader_TargetList.ReadToFollowing("targetInfo"))
                {
                    share = new IscsiShare(_nas);
                    xmlReader_TargetList.ReadToDescendant("targetIndex");
                    share.TargetIndex = xmlReader_TargetList.ReadString();
                    xmlReader_TargetList.ReadToNextSibling("targetName");
                    share.TargetName = xmlReader_TargetList.ReadString();
                    xmlReader_TargetList.ReadToNextSibling("targetIQN");
                    // The active attribute must be taken before ReadString, because ReadString
                    // moves the reader off the start tag and its attributes are no longer
                    // reachable.
                    share.TargetIqn_active = xmlReader_TargetList.GetAttribute("active");
                    share.TargetIqn = xmlReader_TargetList.ReadString();
                    xmlReader_TargetList.ReadToNextSibling("targetIQN_scb");
                    share.TargetIqn_scb_active = xmlReader_TargetList.GetAttribute("active");
                    share.TargetIqn_scb = xmlReader_TargetList.ReadString();
                    xmlReader_TargetList.ReadToNextSibling("targetAlias");
                    share.TargetAlias = xmlReader_TargetList.ReadString();
                    xmlReader_TargetList.ReadToNextSibling("targetStatus");
                    share.TargetStatus = xmlReader_TargetList.ReadString();
                    // target_owner, where the appliance sends it, comes next. The reader then stands
                    // on its end, on targetLUNList or on the end of targetInfo.
                    xmlReader_TargetList.Read();
                    xmlReader_TargetList.MoveToContent();
                    // When target_owner is present, ReadString leaves the reader on its end tag,
                    // whose Name is still "target_owner"; the test below depends on that. Without
                    // target_owner the owner becomes an empty string.
                    share.TargetOwner = xmlReader_TargetList.Name == "target_owner" ? xmlReader_TargetList.ReadString() : "";

                    //get LunList
                    List<string> targetLunList = new List<string>();
                    // Two layouts are accepted: targetLUNList right after targetStatus, or after
                    // target_owner. Since && binds tighter than ||, ReadToNextSibling runs only
                    // when the reader is not already on targetLUNList and still stands on
                    // target_owner.
                    if (xmlReader_TargetList.IsStartElement("targetLUNList") || xmlReader_TargetList.Name == "target_owner" && xmlReader_TargetList.ReadToNextSibling("targetLUNList"))
                    {
                        XmlReader xmlReader_Lun = xmlReader.ReadSubtree();

                        while (xmlReader_Lun.ReadToFollowing("LUNIndex"))
                        {
                            string lunIndex = xmlReader_Lun.ReadString();
                            targetLunList.Add(lunIndex);
                        }
                    }
                    // A target with no targetLUNList still gets an empty list here, never null.
                    share.LunList = targetLunList;
                    shareList.Add(share);
                }

                //get lunList
                xmlReader.ReadToFollowing("iSCSILUNList");
                // LUNs are parsed into a local list as well, for the single assignment to _nas at
                // the end.
                List<IscsiLun> lunList = new List<IscsiLun>();

                XmlReader xmlReader_LunList = xmlReader.ReadSubtree();
                IscsiLun lun;
                // Each LUNInfo yields LUNIndex, LUNName and LUNPath in that sibling order;
                // LUNIndex holds the same kind of value collected into each target's LunList
                // above.
                while (xmlReader_LunList.ReadToFollowing("LUNInfo"))
                {
                    lun = new IscsiLun();
                    xmlReader_LunList.ReadToDescendant("LUNIndex");
                    lun.LunIndex = xmlReader_LunList.ReadString();
                    xmlReader_LunList.ReadToNextSibling("LUNName");
                    lun.LunName = xmlReader_LunList.ReadString();
                    xmlReader_LunList.ReadToNextSibling("LUNPath");
                    lun.LunPath = xmlReader_LunList.ReadString();
                    lunList.Add(lun);
                }

                //get targetACL
                xmlReader.ReadToFollowing("targetACL");
                List<IscsiTargetAcl> iscsiTargetAclList = new List<IscsiTargetAcl>();

                XmlReader xmlReader_TargetAclList = xmlReader.ReadSubtree();
                IscsiTargetAcl iscsiTargetAcl;
                // Each row pairs one target IQN with its initiators; targetInitListCnt decides how
                // many initiatorIQN elements are read, so a count of 0 gives an empty list and a
                // non-numeric count throws, ending the method with false.
                while (xmlReader_TargetAclList.ReadToFollowing("row"))
                {
                    iscsiTargetAcl = new IscsiTargetAcl();
                    xmlReader_TargetAclList.ReadToDescendant("targetIQN");
                    iscsiTargetAcl.TargetIQN = xmlReader_TargetAclList.ReadString();
                    xmlReader_TargetAclList.ReadToNextSibling("targetInitListCnt");
                    int initCnt = int.Parse(xmlReader_TargetAclList.ReadString());
                    List<string> initIqnList = new List<string>();
                    xmlReader_TargetAclList.ReadToFollowing("targetInitInfo");
                    for (int i = 0; i < initCnt; ++i)
                    {
                        xmlReader_TargetAclList.ReadToFollowing("initiatorIQN");
                        initIqnList.Add(xmlReader_TargetAclList.ReadString());
                    }
                    iscsiTargetAcl.InitIQNList = initIqnList;
                    iscsiTargetAclList.Add(iscsiTargetAcl);
                }

                // All three lists replace the cached ones together, only once every section has
                // parsed; AddIscsiAcl later looks up and extends the ACL list stored here.
                _nas.IscsiShareList = shareList;
                _nas.IscsiLunList = lunList;
                _nas.IscsiTargetAclList = iscsiTargetAclList;

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The reader is closed before the response; either may still be null when an early
                // return or an exception came first.
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

            }
        }

        /// <summary>
        /// Builds the interface list from the net_setting reply, one NetworkInterface per IPInfo
        /// element, then refreshes service binding with a second request. The list is stored only
        /// after every IPInfo has parsed; a missing or non-numeric interfaceId or interfaceSlotid
        /// throws and returns false.
        /// </summary>
        public override bool GetNetworkInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                response = NasUtil.GetResponseByGet(_nas, "/cgi-bin/sys/sysRequest.cgi", "subfunc=net_setting", timeout);
                if (response == null)
                {
                    return false;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.GetNetworkInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                //Get AllInterfaceList Name
                xmlReader.ReadToFollowing("func");
                // The do-while below assumes the reader stands on the first IPInfo; ReadSubtree
                // throws when it is not on an element, and the catch turns that into false. The
                // loop runs again only while the outer reader's Name after
                // xmlReaderMoveToNextElement is IPInfo.
                xmlReader.ReadToFollowing("ownContent");
                xmlReader.ReadToFollowing("IPInfo");

                List<NetworkInterface> lstIface = new List<NetworkInterface>();

                do
                {
                    // A subtree reader per IPInfo keeps every ReadToFollowing inside one
                    // interface, so a field missing here reads as empty instead of taking the next
                    // interface's value.
                    XmlReader iPInfo = xmlReader.ReadSubtree();
                    NetworkInterface networkinterface = new NetworkInterface();

                    iPInfo.ReadToFollowing("interfaceId");
                    networkinterface.InterfaceId = int.Parse(iPInfo.ReadString());
                    iPInfo.ReadToFollowing("interfaceName");
                    networkinterface.InterfaceName = iPInfo.ReadString();
                    iPInfo.ReadToFollowing("interfaceSlotid");
                    networkinterface.InterfaceSlotID = int.Parse(iPInfo.ReadString());
                    iPInfo.ReadToFollowing("isManagePort");
                    // Only "1" sets IsDataPort to false; any other value, an empty string
                    // included, sets it true.
                    networkinterface.IsDataPort = iPInfo.ReadString().Equals("1") ? false : true;
                    iPInfo.ReadToFollowing("interfaceMember");
                    networkinterface.interfaceMember = iPInfo.ReadString();
                    iPInfo.ReadToFollowing("bondingType");
                    networkinterface.bondingType = this._bondingTypeStrToInt(iPInfo.ReadString());

                    iPInfo.ReadToFollowing("IPType");
                    string IPType = iPInfo.ReadString();
                    // Only the exact text "static" sets IsFixed; any other value, empty included,
                    // leaves it false.
                    networkinterface.IsFixed = (IPType == "static") ? true : false;

                    string ip1, ip2, ip3, ip4;
                    iPInfo.ReadToFollowing("IP1");
                    ip1 = iPInfo.ReadString();
                    iPInfo.ReadToFollowing("IP2");
                    ip2 = iPInfo.ReadString();
                    iPInfo.ReadToFollowing("IP3");
                    ip3 = iPInfo.ReadString();
                    iPInfo.ReadToFollowing("IP4");
                    ip4 = iPInfo.ReadString();
                    // The four octet strings are joined with dots in order, so IP1 to IP4 of a, b,
                    // c, d give "a.b.c.d"; a missing octet leaves an empty part between the dots.
                    networkinterface.IpV4 = ip1 + "." + ip2 + "." + ip3 + "." + ip4;

                    iPInfo.ReadToFollowing("status");
                    networkinterface.Status = ("1".Equals(iPInfo.ReadString())) ? true : false;
                    // trunkPortStatus is set to 1 for every interface; the reply is not consulted
                    // for it.
                    networkinterface.trunkPortStatus = 1;

                    iPInfo.ReadToFollowing("macAddress");
                    string MAC = xmlReader.ReadString();

                    // Every interface starts on DEFAULT_CONTROLLER and only slot 1 moves it to
                    // SCB; slot numbers are also what GetTargetIqn appends to IQNs.
                    networkinterface.ControllerName = DEFAULT_CONTROLLER;
                    if( networkinterface.InterfaceSlotID == 1)
                    {
                        networkinterface.ControllerName = ControllerName.SCB;
                    }

                    lstIface.Add(networkinterface);

                    // The subtree reader is closed before the outer reader moves, because the
                    // outer reader must not be used while a subtree reader over it is active;
                    // closing leaves the outer reader on the end tag of this IPInfo.
                    iPInfo.Close();
                    xmlReaderMoveToNextElement(xmlReader);

                } while (xmlReader.Name.Equals("IPInfo"));

                _nas.NetworkInterfaceList = lstIface;

                // Service binding is refreshed only after the interface list is stored; its
                // failure is ignored and the method still returns true.
                _updateServiceBindingInfo();

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Fetches the binding table and passes it to _fillInServiceBindingInfo; when
        /// GetServiceBindingInfo returns null nothing is filled and the caller is not told.
        /// </summary>
        protected void _updateServiceBindingInfo()
        {
            StructServiceBindingInfo structServiceBindingInfo = this.GetServiceBindingInfo(DEFAULT_TIMEOUT);
            if (structServiceBindingInfo != null)
            {
                this._fillInServiceBindingInfo(structServiceBindingInfo);
            }
        }

        /// <summary>
        /// Creates a block LUN on the given pool and waits for it to finish. The returned string is
        /// the non-negative result value from the reply, also handed to WaitLunCreating; null means
        /// the request, the parse or the wait failed. This method reads no authPassed and does not
        /// log in again.
        /// </summary>
        public override string CreateIscsiLun(string lunName, IscsiPool pool, string capacity, bool thin, string targetIndex, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                string strThin = "0";
                if (thin)
                {
                    strThin = "1";
                }
                // LUNName and LUNPath both receive lunName; thin becomes "1" or "0", ssdCache 1
                // becomes lv_ifssd=yes and any other value no, while compress and dedup go out as
                // the given integers. For example thin true, ssdCache 0, compress 1 gives
                // LUNThinAllocate=1, lv_ifssd=no, compression=1.
                string POST_CreateIscsiLun = string.Format(
                    "func=add_lun&FileIO=no&LUNName={0}&LUNPath={0}&poolID={1}&LUNCapacity={2}&LUNThinAllocate={3}&targetIndex={4}&lv_threshold=80&lv_ifssd={5}&compression={6}&dedup={7}", lunName, pool.ID, capacity, strThin, targetIndex, ssdCache == 1 ? "yes" : "no", compress, dedup);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi", POST_CreateIscsiLun, timeout);
                if (response == null)
                {
                    return null;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                // A missing result reads as an empty string, which int.Parse rejects, so the catch
                // returns null; a negative number also yields null.
                if (int.Parse(result) < 0)
                {
                    return null;
                }

                // WaitLunCreating gets the same result string and DEFAULT_TIMEOUT rather than the
                // caller's timeout; when it returns false the result is discarded and null
                // returned.
                if (!WaitLunCreating(result, DEFAULT_TIMEOUT))
                {
                    return null;
                }

                return result;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Adds a target whose alias equals its name, with both digests off and cluster enable on,
        /// bound to controllerName such as ControllerName.SCA or SCB. func=add_target is passed as
        /// a separate argument from the form fields. Returns the non-negative result as a string,
        /// or null.
        /// </summary>
        public override string CreateIscsiTarget(string targetName, string controllerName, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                string POST_CreateIscsiTarget = string.Format(
                    "targetName={0}&targetAlias={0}&bTargetDataDigest=0&bTargetHeaderDigest=0&enableInterface=1&bTargetClusterEnable=1&controller_name={1}",
                    targetName, controllerName);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", "func=add_target", POST_CreateIscsiTarget, timeout);
                if (response == null)
                {
                    return null;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        // Unlike most retries in this class, this one passes the caller's timeout
                        // on instead of DEFAULT_TIMEOUT.
                        return Retry(() => CreateIscsiTarget(targetName, controllerName, timeout));
                    }
                    return null;
                }

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (int.Parse(result) < 0)
                {
                    return null;
                }

                return result;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Switches the NFS server on; success only means the appliance accepted the session, since
        /// no result element is read from the reply.
        /// </summary>
        public override bool EnableNfs(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/net/networkRequest.cgi", "subfunc=nfs_srv&apply=1", "chk_nfsserver=1", timeout);
                if (response == null)
                {
                    return false;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => EnableNfs(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Returns the host_name text of a share's NFS control page, which SetNfsAcl reads as
        /// space-separated hosts or "none". Gives null when ES_RET_CODE is not "0", when the
        /// session is refused (there is no login retry here) or on any error.
        /// </summary>
        private string GetNfsAllowIps(string shareName, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;
            string hostNames = null;

            try
            { 
                string Get_GetNfsAllowIp = string.Format("wiz_func=share_nfs_control&sharename={0}", shareName);

                response = NasUtil.GetResponseByGet(_nas, "/cgi-bin/priv/privWizard.cgi", Get_GetNfsAllowIp, timeout);
                if (response == null)
                {
                    return null;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed == "1")
                {
                    // ES_RET_CODE is read before host_name; the reader only moves forward, so
                    // host_name must come after it in the reply.
                    xmlReader.ReadToFollowing("ES_RET_CODE");
                    string RetCode = xmlReader.ReadString();
                    if (RetCode != "0")
                    {
                        return null;
                    }
                    xmlReader.ReadToFollowing("host_name");
                    hostNames = xmlReader.ReadString();

                    return hostNames;
                }
                // login failed
                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Creates a shared folder on a pool through the share wizard with only NFS turned on. The
        /// default timeout is 60000 rather than DEFAULT_TIMEOUT, and a retry after login keeps the
        /// caller's value.
        /// </summary>
        public override bool CreateNfsShareOnPool(string shareName, string poolName, string capacity, bool thin, int ssdCache, int compress, int dedup, int timeout = 60000)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                string strThin = thin ? "1" : "0";
                // capacity must be a whole-number string of GB: it is multiplied by UnitUtil.GB
                // and sent as vol_size, so "10" is sent as ten times UnitUtil.GB, while "1.5"
                // makes int.Parse throw and the method return false.
                decimal capacityNum = int.Parse(capacity) * UnitUtil.GB;
                string size = capacityNum.ToString();

                // Argument order differs from placeholder order: {4} is dedup, {5} compress and
                // {6} ssdCache, so cache receives the ssdCache integer as given.
                string POST_CreateNfsShareOnPool = string.Format(
                    "vol_name={0}&vol_size={1}&pool_name={2}&thin_pro={3}&hidden=1&threshold=80&" 
                    + "dedup={4}&compression={5}&cache={6}&nfs_enable=1&cifs_enable=0&afp_enable=0&ftp_enable=0&encryption=0"
                    + "&password=&password_save=0&comment=&oplocks=1&sync=always&wizard_filter=&user_wizard_filter=&"
                    + "userd_len=0&userw_len=0&useno_len=0&access_r=setup_users&img_file_path=&path_type=auto&recycle_bin=1&recycle_bin_administrators_only=0", shareName, size, poolName, strThin, dedup, compress, ssdCache);

                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/wizReq.cgi", "wiz_func=share_create&action=add_share", POST_CreateNfsShareOnPool, timeout);
                if (response == null)
                {
                    return false;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => CreateNfsShareOnPool(shareName, poolName, capacity, thin, ssdCache, compress, dedup, timeout));
                    }
                    return false;
                }

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                // Only the exact string "0" is success here, unlike the target and LUN calls that
                // accept any non-negative result.
                if (result != "0")
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Grants the listed hosts NFS access to a share. With NFS security off the share is opened
        /// to "all" and hostIps is ignored; otherwise the current allow list is merged with
        /// hostIps, and a new IP missing from the appliance's host list is registered first. One
        /// POST then sends the whole host list.
        /// </summary>
        public override bool SetNfsAcl(string shareName, string[] hostIps, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;
            string allHostNames = "";

            try
            {
                // NFS Security Enabled ?
                if (!_nas.NfsSecurityEnabled)
                {
                    allHostNames = "all";
                }
                else
                {
                    // Get existing Host List
                    List<StructHostInfo> existing = this.GetHostList(true, DEFAULT_TIMEOUT);
                    if (existing == null)
                    {
                        return false;
                    }
                    // Host names are compared with IPs because CreateHost registers each host with
                    // its IP as the name.
                    List<string> existingIpList = new List<string>();
                    foreach (StructHostInfo info in existing)
                    {
                        existingIpList.Add(info.name);
                    }

                    // Get the allow hostname(IP)
                    string allowHostNames = GetNfsAllowIps(shareName, DEFAULT_TIMEOUT);
                    // null means the lookup failed and aborts; "none" leaves allHostNames empty so
                    // only hostIps are sent. A list such as "h1 h2" becomes "h1&host_name=h2",
                    // ready to follow host_name= in the POST body.
                    if (allowHostNames == null)
                    {
                        return false;
                    }
                    else if (!allowHostNames.Equals("none"))
                    {
                        // Replace the white space to & for the rest part of Post message
                        allHostNames = allowHostNames.Replace(" ", "&host_name=");
                    }

                    if (allHostNames == "")
                    {
                        // With no allowed hosts yet the new list is hostIps alone; an empty
                        // hostIps array gives an empty host_name value, and duplicates in hostIps
                        // are sent as they are.
                        allHostNames = String.Join("&host_name=", hostIps);
                        // Need to Check the IP is in Host list
                        foreach (string hostIp in hostIps)
                        {
                            if (!existingIpList.Contains(hostIp))
                            {
                                // CreateHost's result is not checked; the ACL is posted even when
                                // registering a host fails.
                                this.CreateHost(hostIp, timeout);
                            }
                        }
                    }
                    else
                    {
                        foreach (string hostIp in hostIps)
                        {
                            // The current string is split again on each pass, so an IP appended
                            // earlier in this loop is not appended twice. Example: existing
                            // "h1&host_name=h2" with hostIps {h2, h3} ends as
                            // "h1&host_name=h2&host_name=h3".
                            if (!allHostNames.Split(new string[] { "&host_name=" }, StringSplitOptions.None).Contains(hostIp))
                            {
                                allHostNames += "&host_name=" + hostIp;
                                if (!existingIpList.Contains(hostIp))
                                {
                                    this.CreateHost(hostIp, timeout);
                                }
                            }
                        }
                    }
                }

                // Apply the new host list
                string POST_SetNfsAcl = string.Format("sharename={0}&access=0&host_name={1}", shareName, allHostNames);
                // access=0 is applied to the whole list built above, which follows the first
                // host_name= in the body.
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/priv/privWizard.cgi", "wiz_func=share_nfs_control&action=share_nfs_control", POST_SetNfsAcl, timeout);
                if (response == null)
                {
                    return false;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                // Success needs authPassed "1" and ES_RET_CODE "0"; a refused session here returns
                // false without logging in again.
                if (authPassed == "1")
                {
                    xmlReader.ReadToFollowing("ES_RET_CODE");
                    string RetCode = xmlReader.ReadString();
                    if (RetCode != "0")
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Adds one initiator to a target's ACL and mirrors it in the ACL cache on _nas filled by
        /// GetIscsiInfo. With iSCSI security off, or when the cache already lists initIqn for the
        /// target, it returns true without any request. No authPassed check or login retry is done;
        /// only result "0" is success.
        /// </summary>
        public override bool AddIscsiAcl(string targetIqn, string initIqn, int timeout = DEFAULT_TIMEOUT)
        {
            if (!_nas.IscsiSecurityEnabled)
            {
                return true;
            }

            HttpWebResponse response = null;
            XmlReader xmlReader = null;
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.ProhibitDtd = false;
            xmlReaderSettings.XmlResolver = null;
            IscsiTargetAcl targetAcl = null;

            try
            {
                targetAcl = this._nas.GetIscsiTargetAcl(targetIqn);
                // A target not yet in the cache gets an empty entry that is added to
                // _nas.IscsiTargetAclList before the request, so the entry stays there even when
                // the request fails.
                if (targetAcl == null)
                {
                    targetAcl = new IscsiTargetAcl();
                    targetAcl.TargetIQN = targetIqn;
                    targetAcl.InitIQNList = new List<string>();
                    this._nas.IscsiTargetAclList.Add(targetAcl);
                }

                if (targetAcl.InitIQNList.Count != 0 && targetAcl.InitIQNList.Contains(initIqn))
                {
                    return true;
                }

                // CHAP and mutual CHAP go out disabled with empty names and secrets, and the
                // initiator alias is set to its IQN.
                string POST_AddIscsiAcl = string.Format("func=add_init&targetIQN={0}&" +
                    "initiatorIQN={1}&initiatorAlias={1}&bCHAPEnable=0&CHAPUserName=&CHAPPasswd=&" +
                    "bMutualCHAPEnable=0&mutualCHAPUserName=&mutualCHAPPasswd=", targetIqn, initIqn);

                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", "", POST_AddIscsiAcl, timeout);

                xmlReader = XmlReader.Create(response.GetResponseStream(), xmlReaderSettings);

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (result != "0")
                {
                    response.Close();
                    response = null;
                    return false;
                }

                // The cache is extended only after the appliance answers "0", so a failed add is
                // not skipped by the cache check on the next call.
                targetAcl.InitIQNList.Add(initIqn);

                return true;
            }
            catch (System.Exception ex)
            {
                ex.ToString();
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

            }
        }

        /// <summary>
        /// Reads the pools of enclosure 0 into _nas.StoragePoolList as IscsiPool objects. The list
        /// is replaced before parsing and each pool is added as soon as it is created, so after a
        /// parse error _nas holds the pools read so far. The trailing result must be "0", or false
        /// is returned with the pools already stored.
        /// </summary>
        public override bool GetPoolInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=get_enclosure&enclosureID=0", timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.GetPoolInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                xmlReader.ReadToFollowing("Pool_Info");

                XmlReader xmlReaderPoolInfo = xmlReader.ReadSubtree();

                _nas.StoragePoolList = new List<StoragePool>();
                IscsiPool pool;

                while (xmlReaderPoolInfo.ReadToFollowing("row"))
                {
                    pool = new IscsiPool();
                    _nas.StoragePoolList.Add(pool);

                    //PoolID
                    xmlReaderPoolInfo.ReadToDescendant("poolID");
                    pool.ID = xmlReaderPoolInfo.ReadString();

                    //Raid Info
                    xmlReaderPoolInfo.ReadToNextSibling("Pool_Raid_Info");
                    // raid_level and member_status are each stored as a one-element list for the
                    // pool.
                    xmlReaderPoolInfo.ReadToFollowing("raid_level");
                    pool.RaidLevel = new List<string> { xmlReaderPoolInfo.ReadString() };
                    xmlReaderPoolInfo.ReadToNextSibling("member_status");
                    pool.RaidStatusString = new List<string> { xmlReaderPoolInfo.ReadString() };

                    //Pool Info
                    xmlReaderPoolInfo.ReadToFollowing("pool_status");
                    pool.StatusString = xmlReaderPoolInfo.ReadString();

                    xmlReaderPoolInfo.ReadToNextSibling("capacity_bytes");
                    // Capacities are byte counts parsed as decimal; a missing or non-numeric value
                    // throws and the method returns false.
                    pool.TotalCapacity = decimal.Parse(xmlReaderPoolInfo.ReadString());

                    xmlReaderPoolInfo.ReadToFollowing("freesize_bytes");
                    pool.FreeCapacity = decimal.Parse(xmlReaderPoolInfo.ReadString());

                    xmlReaderPoolInfo.ReadToFollowing("pool_owner");
                    pool.PoolOwner = xmlReaderPoolInfo.ReadString();

                    // This reply supplies no disk list or encryption data: HddList is null and
                    // both encryption flags are false for every pool.
                    pool.HddList = null;

                    pool.IsEncryptedFS = false;
                    pool.EncryptFsEnabled = false;
                }

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (result != "0")
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        public override string GetTargetIqn(string targetName, int interfaceSlotID)
        {
            // Builds an IQN from the prefix and postfix cached by GetIscsiInfo, so that call must
            // have run first. Example: prefix "P:", name "t1", postfix ".X" and slot 1 give
            // "P:t1.X.1".
            return string.Format("{0}{1}{2}.{3}", _nas.TargetIQNPrefix, targetName, _nas.TargetIQNPostfix, interfaceSlotID);
        }

        public override string GetTargetIqnByOtherTargetIqn(string targetIqn, int interfaceSlotID)
        {
            // Expects an IQN ending in a dot and one digit, as GetTargetIqn builds it: the last
            // two characters are dropped and ".0" or ".1" appended. Slot 0 gives ".0" and any
            // other slot ".1", so "P:t1.X.1" with slot 0 becomes "P:t1.X.0". A string shorter than
            // two characters throws, and nothing here catches it.
            targetIqn = targetIqn.Substring(0, targetIqn.Length - 2);
            if (interfaceSlotID == 0)
            {
                targetIqn += ".0";
            }
            else
            {
                targetIqn += ".1";
            }

            return targetIqn;
        }

        /// <summary>
        /// Reports only whether SSD caching is on: any ssdcache_enable value other than "0" sets
        /// the flag. Returns null when the request fails, the session stays refused or parsing
        /// throws, so callers never receive the default-false structure on failure.
        /// </summary>
        public override StructCacheVolInfo GetCacheVolInfo( int timeout = DEFAULT_TIMEOUT )
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;
            StructCacheVolInfo structCacheVolInfo = new StructCacheVolInfo();
            structCacheVolInfo.ssdcache_enable = false;

            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "store=cacheVolInfo&func=cache_vol_mgmt&cache_vol_info=1", timeout);
                if (response == null )
                {
                    return null;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if( authPassed != "1" )
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.GetCacheVolInfo(DEFAULT_TIMEOUT));
                    }
                    return null;
                }

                xmlReader.ReadToFollowing("Volume_Info");
                xmlReader.ReadToFollowing("ssdcache_enable");
                string strSsdcacheEnable = xmlReader.ReadString();
                structCacheVolInfo.ssdcache_enable = strSsdcacheEnable != "0" ? true : false;

                return structCacheVolInfo;
            }
            catch (System.Exception ex)
            {
                ex.ToString();
                return null;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Fixed capabilities returned without contacting the appliance: file-based LUNs are
        /// flagged 0 and the other listed features 1, with limits of 256 pools and 1023 LUNs and
        /// volumes.
        /// </summary>
        public override StructFeatureSet GetFeatureSet()
        {
            return new StructFeatureSet()
            {
                //Supported Features
                hal = 0x00000001,
                lvm = 0x00000001,
                fileBasedIscsiLun = 0x00000000,
                blockBasedIscsiLun = 0x00000001,
                storagePool = 0x00000001,
                maxStoragePool = 256,
                maxIscsiLun = 1023,
                maxVolume = 1023,
                alua = 0x00000001,
                dedup = 0x00000001,
                compress = 0x00000001
            };
        }

        /// <summary>
        /// Removes a target by its index, which is appended as given to the request body; a result
        /// of zero or more is success and a negative one failure.
        /// </summary>
        public override bool DeleteIscsiTarget(string targetIndex, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", "func=remove_target&targetIndex=" + targetIndex, timeout);
                if (response == null)
                {
                    return false;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.DeleteIscsiTarget(targetIndex, DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                xmlReader.ReadToFollowing("result");
                // A missing result makes int.Parse throw, and the catch returns false.
                int result = int.Parse(xmlReader.ReadString());
                if (result < 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Loads the service_binding configuration and turns it into one list of flags per service,
        /// one flag per network interface. The reply goes into an XmlDocument and then an XDocument
        /// so that absolute XPath paths from QDocRoot can be used.
        /// </summary>
        public override StructServiceBindingInfo GetServiceBindingInfo(int timeout = DEFAULT_TIMEOUT)
        {
            StructServiceBindingInfo structServiceBindingInfo = new StructServiceBindingInfo();
            HttpWebResponse response = null;
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            XDocument xDoc = null;

            try
            {
                string Post_loadCfg = string.Format("act=load_cfg");
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/sys/servicebindingrequest.cgi", "subfunc=service_binding", Post_loadCfg, timeout);
                if (response == null )
                {
                    return null;
                }

                // With XmlResolver set to null on xdoc, external references in the reply are not
                // fetched while loading.
                xdoc.Load(response.GetResponseStream());
                xDoc = XDocument.Load(xdoc.CreateNavigator().ReadSubtree());

                XElement tag = null;

                tag = xDoc.Root.XPathSelectElement("/QDocRoot/authPassed");
                // Without authPassed the reply is answered with null and no login attempt; a value
                // other than "1" takes the usual login-and-retry path.
                if (tag == null)
                {
                    return null;
                }
                if (tag.Value != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.GetServiceBindingInfo(DEFAULT_TIMEOUT));
                    }
                    return null;
                }

                tag = xDoc.Root.XPathSelectElement("/QDocRoot");
                // Each tagEthnet element names one interface; their count fixes how many bits are
                // read from each service's numbers and the length of every interfaceEnableList.
                IEnumerable<XElement> ethNetList = from el in tag.Elements("tagEthnet") select el;

                //Get interface count
                int enableListCount = 0;
                List<string> interfaceNameList = new List<string>();
                foreach (var el in ethNetList)
                {
                    interfaceNameList.Add(el.Value);
                    enableListCount++;
                }
                structServiceBindingInfo.interfaceNameList = interfaceNameList;

                //Get serviceBindingListArrar and serviceBindingEnableArrar
                List<StructServiceBinding> serverBindingList = new List<StructServiceBinding>();

                IEnumerable<XElement> serviceList = from el in tag.Elements("tagService") select el;
                IEnumerable<XElement> serviceAvailabilityList = from el in tag.Elements("tagServiceAvailability") select el;

                // The n-th tagService is paired with the n-th tagServiceAvailability and the n-th
                // serviceArray name; fewer availability elements than services, or more than
                // eleven services, throws and returns null.
                for (int serviceId = 0; serviceId < serviceList.Count(); serviceId++)
                {
                    StructServiceBinding structServiceBinding = new StructServiceBinding();
                    structServiceBinding.serviceName = serviceArray[serviceId];

                    var service = serviceList.ElementAt(serviceId);
                    var serviceAvailability = serviceAvailabilityList.ElementAt(serviceId);

                    int portListDec = int.Parse(service.Value);
                    int availabilityListDec = int.Parse(serviceAvailability.Value);
                    // Both numbers become bit strings, padded to the interface count and reversed
                    // so index 0 is the lowest bit. Example with three interfaces: tagService 509
                    // gives 511 - 509 = 2, "10", padded "010"; availability 7 gives "111". An
                    // interface is on when its bit of the difference is 0 and its availability bit
                    // is 1, giving true, false, true.
                    int enableListDec = 511 - portListDec;

                    // PadLeft never shortens, so a number with more bits than interfaces keeps
                    // them all, and after the reversal only the lowest enableListCount bits are
                    // read.
                    char[] availabilityListBinArray = Convert.ToString(availabilityListDec, 2).PadLeft(enableListCount, '0').ToCharArray();
                    char[] enableListBinArray = Convert.ToString(enableListDec, 2).PadLeft( enableListCount, '0').ToCharArray();
                    Array.Reverse(availabilityListBinArray);
                    Array.Reverse(enableListBinArray);

                    List<bool> enableList = new List<bool>();
                    for (int enableId = 0; enableId < enableListCount; enableId++)
                    {
                        bool isport   = enableListBinArray[enableId] == '0'  ? true : false;
                        bool isEnable = availabilityListBinArray[enableId] == '1' ? true : false;
                        bool isTrueEnable = isport && isEnable ? true : false;

                        enableList.Add(isTrueEnable);
                    }

                    structServiceBinding.interfaceEnableList = enableList;
                    serverBindingList.Add(structServiceBinding);
                }
                structServiceBindingInfo.serviceBindingList = serverBindingList;

                tag = xDoc.Root.XPathSelectElement("/QDocRoot/tagEnableServBind");
                // A missing tagEnableServBind leaves tag null, the Value access throws and the
                // method returns null; only "1" turns binding on.
                structServiceBindingInfo.serviceBindingEnable = (tag.Value == "1") ? true : false;

                return structServiceBindingInfo;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Enables or disables a target through edit_target: targetEnable true sends targetStatus=0
        /// and false sends -1, with header and data digests set to 1. Only a result of exactly 0 is
        /// success, and the retry passes on the caller's timeout.
        /// </summary>
        public override bool EditIscsiTargetStatus(string targetAlias, string targetName, int targetIndex, bool targetEnable, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;
            try
            {
                int enabled = targetEnable ? 0 : -1;
                string POST_EnableTarget = string.Format("" +
                    "bTargetDataDigest=1&bTargetHeaderDigest=1&targetAlias={0}&" +
                    "targetIndex={1}&targetName={2}&" + "targetStatus={3}", targetAlias, targetIndex, targetName, enabled);
                string Get_EnableTarget = "func=edit_target";
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", Get_EnableTarget, POST_EnableTarget, timeout);
                if (response == null)
                {
                    return false;
                }

                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => EditIscsiTargetStatus(targetAlias, targetName, targetIndex, targetEnable, timeout));
                    }
                    return false;
                }

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (int.Parse(result) != 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

            }
        }

        /// <summary>
        /// Registers an access-rights host whose name, description and IPv4 address are all
        /// ipaddr_v4; SetNfsAcl relies on the name being the IP. Both result "0" and result "-2"
        /// count as success, and no authPassed check or login retry is made.
        /// </summary>
        public bool CreateHost(string ipaddr_v4, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                string POST_CreateHost = string.Format("name={0}&descript={0}&ipaddr_v4={0}", ipaddr_v4);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/accessrights/accessrightsRequest.cgi", "&module=hosts&func=apply_addhost", POST_CreateHost, timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (result == "0" || result == "-2")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Deletes a host by name; success is judged only by an authorized element equal to "1",
        /// not by a result code.
        /// </summary>
        public bool DelAccessRight(string ipaddr_v4, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;

            try
            {
                string POST_DelAccessRight = string.Format("host_name={0}", ipaddr_v4);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/accessrights/accessrightsRequest.cgi", "&module=hosts&func=apply_delhost", POST_DelAccessRight, timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authorized");
                string authorized = xmlReader.ReadString();
                if (authorized == "1")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Lists access-rights hosts with their IQNs and network addresses. cacheUsed is only
        /// passed on to the retry and does not change the request. A missing or non-numeric index
        /// or hostid throws and makes the whole call return null rather than a partial list.
        /// </summary>
        public List<StructHostInfo> GetHostList(bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader xmlReader = null;
            List<StructHostInfo> hostList = new List<StructHostInfo>();

            try
            {
                string POST_GetHostList = string.Format(
                    "module=hosts&func=get_hostlist");
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/accessrights/accessrightsRequest.cgi", POST_GetHostList, timeout);
                if (response == null)
                {
                    return null;
                }
                xmlReader = XmlReader.Create(response.GetResponseStream());

                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    // login failed
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.GetHostList(cacheUsed, timeout));
                    }
                    else
                    {
                        return null;
                    }
                }

                XmlReader hostReader;
                StructHostInfo host;

                xmlReader.ReadToFollowing("content");
                hostReader = xmlReader.ReadSubtree();

                // A host's fields are read in the order index, hostid, name, descript with
                // ReadToNextSibling, then os, iqns and netaddrs with ReadToFollowing.
                while (hostReader.ReadToFollowing("host"))
                {
                    host = new StructHostInfo();
                    hostReader.ReadToFollowing("index");
                    host.index = int.Parse(hostReader.ReadString());
                    hostReader.ReadToNextSibling("hostid");
                    host.hostId = int.Parse(hostReader.ReadString());
                    hostReader.ReadToNextSibling("name");
                    host.name = hostReader.ReadString();
                    hostReader.ReadToNextSibling("descript");
                    host.descript = hostReader.ReadString();
                    hostReader.ReadToFollowing("os");
                    host.os = hostReader.ReadString();
                    hostReader.ReadToFollowing("iqns");
                    // A nested subtree keeps the iqn search inside this host's iqns element, so
                    // IQNs of the next host are not picked up.
                    XmlReader iqnReader = hostReader.ReadSubtree();
                    host.iqns = new List<string>();
                    while (iqnReader.ReadToFollowing("iqn"))
                    {
                        host.iqns.Add(iqnReader.ReadString());
                    }
                    hostReader.ReadToFollowing("netaddrs");
                    host.ipv4 = new List<string>();
                    host.ipv6 = new List<string>();
                    host.netname = new List<string>();
                    XmlReader netaddrsReader = hostReader.ReadSubtree();
                    // Every element under netaddrs is sorted by name into ipv4, ipv6 or netname
                    // and other names are ignored; a host with no addresses gets three empty
                    // lists, not null.
                    while (netaddrsReader.Read())
                    {
                        if (netaddrsReader.NodeType.Equals(XmlNodeType.Element))
                        {
                            switch (netaddrsReader.Name)
                            {
                                case "ipv4":
                                    string ipv4 = netaddrsReader.ReadString();
                                    host.ipv4.Add(ipv4);
                                    break;
                                case "ipv6":
                                    string ipv6 = netaddrsReader.ReadString();
                                    host.ipv6.Add(ipv6);
                                    break;
                                case "netname":
                                    string netname = netaddrsReader.ReadString();
                                    host.netname.Add(netname);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                    hostList.Add(host);
                }
                // Closing the host subtree reader leaves the outer reader on the end of content
                // before finally closes it.
                hostReader.Close();
                return hostList;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Integer service codes; ISCSINFS equals ISCSI | NFS.
        /// </summary>
        public class ServiceCode
        {
            public const int ISCSI = 1;
            public const int NFS = 2;
            public const int ISCSINFS = 3;
        }

        /// <summary>
        /// Controller name strings; GetNetworkInfo assigns SCB to slot-1 interfaces, and callers of
        /// CreateIscsiTarget can pass these as controllerName.
        /// </summary>
        public class ControllerName
        {
            public static string SCA = "SCA";
            public static string SCB = "SCB";
        }
    }
}
