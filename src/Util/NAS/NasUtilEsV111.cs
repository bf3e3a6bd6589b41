/*
 * Talks to the NAS over HTTP form posts and gets, reads each XML reply with a forward-only reader,
 * and copies what it finds into the shared Nas object held in _nas: iSCSI targets, LUNs and ACLs,
 * network interfaces, pools, volumes, shares and hosts. Many request methods follow one shape.
 * They send the request and check authPassed; on a rejected session they log in once and re-run
 * themselves through Retry. They then parse the reply or check a result code, and close the reader
 * and response in finally. Getters that take cacheUsed can return the copy already on _nas.
 * GetNetworkInfo must fill the interface list before _updateServiceBindingInfo marks each port's
 * iSCSI and NFS roles from GetServiceBindingInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Xml.Linq;
using ZENRATEC.VSClient;
using ZENRATEC.VSClient.Util.Unit;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// Overrides of the base NAS client for this firmware line. Each override builds its own
    /// request string and parses its own reply. They share only _nas, _retrying, Login, Retry,
    /// DEFAULT_TIMEOUT and the static NasUtil request helpers.
    /// </summary>
    class NasUtilEsV111 : NasUtilV400
    {
        /// <summary>
        /// Only include multiple folders to create NFS share. 
        /// [ Ex. ./Multimedia ./Download ./Public ... ]
        /// </summary>
        private string[] serviceArray = {"Mircosoft Networking", "NFS Service", "FTP Service", "iSCSI Service", "TFTP Service", "NAS Web Management Interface",
                                         "SSH Service", "SNMP", "Rsync Server", "Snapsync Server", "System Server"};

        public NasUtilEsV111(Nas nas)
            : base(nas)
        {
        }

        /*
         * This method get the iSCSI information from Nas.
         * By using get_all command, the return message includes three parts: iSCSI Share list, Lun list, Target ACL.
         */
        public override bool GetIscsiInfo(int timeout = DEFAULT_TIMEOUT)
        {
            // Both are declared before the try so that finally can close whichever was opened,
            // including on the early returns inside the try.
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // One func=get_all post returns the IQN prefix and postfix, then the target list,
                // the LUN list and the target ACL, in that order. Because XmlReader only moves
                // forward, the sections below must be read in the same order they appear in the
                // reply.
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_portal_setting.cgi", "func=get_all", timeout);
                if (response == null)
                {
                    return false;
                }
                // The reader streams straight from the response, so each element can be read only
                // once and in document order.
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                // Any value other than "1" means the session was not accepted. The response is
                // closed and set to null first so finally does not close it twice, then one login
                // is tried. The call is re-run through Retry only when _retrying is false, so a
                // re-run that still fails authentication returns false instead of logging in
                // again.
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        // The re-run uses DEFAULT_TIMEOUT rather than the timeout the caller
                        // passed in.
                        return Retry(() => GetIscsiInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("targetIQNPrefix");
                // The prefix and postfix stored here are what GetTargetIqn places around a target
                // name.
                _nas.TargetIQNPrefix = reader.ReadString();

                reader.ReadToFollowing("targetIQNPostfix");
                _nas.TargetIQNPostfix = reader.ReadString();

                //get target list
                reader.ReadToFollowing("iSCSITargetList");
                List<IscsiShare> targetList = new List<IscsiShare>();
                // ReadSubtree confines this loop to the iSCSITargetList element, so
                // ReadToFollowing("targetInfo") stops at its end instead of running on into the
                // LUN section.
                XmlReader subReader1 = reader.ReadSubtree();
                while (subReader1.ReadToFollowing("targetInfo"))
                {
                    IscsiShare tmpIscsiShare = new IscsiShare(_nas);
                    // The fields are read with ReadToNextSibling, so they must appear in exactly
                    // this order inside targetInfo. A missing or reordered element means the later
                    // reads no longer line up with their elements.
                    subReader1.ReadToDescendant("targetIndex");
                    tmpIscsiShare.TargetIndex = subReader1.ReadString();
                    subReader1.ReadToNextSibling("targetName");
                    tmpIscsiShare.TargetName = subReader1.ReadString();
                    subReader1.ReadToNextSibling("targetIQN");
                    tmpIscsiShare.TargetIqn = subReader1.ReadString();
                    subReader1.ReadToNextSibling("targetIQN_scb");
                    tmpIscsiShare.TargetIqn_scb = subReader1.ReadString();
                    subReader1.ReadToNextSibling("targetAlias");
                    tmpIscsiShare.TargetAlias = subReader1.ReadString();
                    subReader1.ReadToNextSibling("targetStatus");
                    tmpIscsiShare.TargetStatus = subReader1.ReadString();
                    subReader1.ReadToNextSibling("target_owner");
                    tmpIscsiShare.TargetOwner = subReader1.ReadString();
                    // A target with no targetLUNList element keeps an empty list rather than null.
                    List<string> tmpLunList = new List<string>();
                    if (subReader1.ReadToNextSibling("targetLUNList"))
                    {
                        XmlReader subReader2 = reader.ReadSubtree();
                        while (subReader2.ReadToFollowing("LUNIndex"))
                        {
                            string tmpStr = subReader2.ReadString();
                            tmpLunList.Add(tmpStr);
                        }
                    }
                    tmpIscsiShare.LunList = tmpLunList;
                    targetList.Add(tmpIscsiShare);
                }

                //get lun list
                reader.ReadToFollowing("iSCSILUNList");
                List<IscsiLun> lunList = new List<IscsiLun>();
                XmlReader subReader3 = reader.ReadSubtree();
                // Each LUNInfo gives an index, a name, a numeric status and a LUNTargetList. The
                // status goes through int.Parse, so non-numeric text throws and the whole call
                // returns false.
                while (subReader3.ReadToFollowing("LUNInfo"))
                {
                    IscsiLun tmpIscsiLun = new IscsiLun();
                    subReader3.ReadToDescendant("LUNIndex");
                    tmpIscsiLun.LunIndex = subReader3.ReadString();
                    subReader3.ReadToNextSibling("LUNName");
                    tmpIscsiLun.LunName = subReader3.ReadString();
                    subReader3.ReadToNextSibling("LUNStatus");
                    tmpIscsiLun.LunStatus = int.Parse(subReader3.ReadString());
                    subReader3.ReadToNextSibling("LUNTargetList");
                    XmlReader subReader4 = subReader3.ReadSubtree();
                    List<bool> tmpList = new List<bool>();
                    // LunEnable holds one bool per row, in the order the rows arrive, true only
                    // for the exact text "1". A LUN whose three rows read 1, 0, 1 gets true,
                    // false, true.
                    while (subReader4.ReadToFollowing("row"))
                    {
                        subReader4.ReadToDescendant("LUNEnable");
                        tmpList.Add(subReader4.ReadString().Equals("1"));
                    }
                    tmpIscsiLun.LunEnable = tmpList;
                    lunList.Add(tmpIscsiLun);
                }

                //get target_ACL list
                reader.ReadToFollowing("targetACL");
                List<IscsiTargetAcl> aclList = new List<IscsiTargetAcl>();
                XmlReader subReader5 = reader.ReadSubtree();
                // Each ACL row names a target IQN and a count, and the count decides how many
                // initiatorIQN values are read. With targetInitListCnt 2, the loop reads the next
                // two initiatorIQN elements; a count of 0 gives an empty list.
                while (subReader5.ReadToFollowing("row"))
                {
                    IscsiTargetAcl tmpAcl = new IscsiTargetAcl();
                    subReader5.ReadToDescendant("targetIQN");
                    tmpAcl.TargetIQN = subReader5.ReadString();
                    subReader5.ReadToNextSibling("targetInitListCnt");
                    int tmpCount = int.Parse(subReader5.ReadString());

                    List<string> tmpList = new List<string>();
                    subReader5.ReadToFollowing("targetInitInfo");
                    for (int i = 0; i < tmpCount; i++)
                    {
                        subReader5.ReadToFollowing("initiatorIQN");
                        tmpList.Add(subReader5.ReadString());
                    }
                    tmpAcl.InitIQNList = tmpList;
                    aclList.Add(tmpAcl);
                }

                //assignee iSCSI information to Nas instance. 
                _nas.IscsiShareList = targetList;
                _nas.IscsiLunList = lunList;               
                _nas.IscsiTargetAclList = aclList;            

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // finally runs after every return in the try, including the one that hands back a
                // Retry result. A response already closed and nulled on the authentication path is
                // skipped here.
                if (reader != null)
                {
                    reader.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /* 取得 Nas 的網路資訊，status欄位有：
         * null  , 無。
         * true  , 為可使用的網路IP位址。
         * false , 無法使用的網路IP位址。
         */
        public override bool GetNetworkInfo(int timeout = DEFAULT_TIMEOUT)
        {
            // Uses a GET on sysRequest.cgi; under ownContent, the reply holds one IPInfo element
            // per interface.
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                response = NasUtil.GetResponseByGet(_nas, "/cgi-bin/sys/sysRequest.cgi", "subfunc=net_setting", timeout);
                if (response == null) { return false; }

                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetNetworkInfo(DEFAULT_TIMEOUT));
                    }

                    return false;
                }

                reader.ReadToFollowing("func");

                reader.ReadToFollowing("ownContent");
                reader.ReadToFollowing("IPInfo");
                List<NetworkInterface> nifList = new List<NetworkInterface>();
                // A do-while is used because ReadToFollowing has already placed the reader on the
                // first IPInfo. After each interface the loop goes on while the outer reader,
                // moved by xmlReaderMoveToNextElement, sits on another element named IPInfo.
                do
                {
                    // Each interface is read through its own subtree reader, so the
                    // ReadToFollowing calls cannot run past the current IPInfo. The subtree reader
                    // is closed at the end of the iteration.
                    var newReader = reader.ReadSubtree();
                    NetworkInterface nif = new NetworkInterface();
                    newReader.ReadToFollowing("interfaceId");
                    // interfaceId, interfaceSlotid and VlanId go through int.Parse. An empty or
                    // non-numeric value throws, and the whole call returns false with the
                    // interface list on _nas untouched.
                    nif.InterfaceId = int.Parse(newReader.ReadString());

                    newReader.ReadToFollowing("interfaceName");
                    nif.InterfaceName = newReader.ReadString();

                    newReader.ReadToFollowing("interfaceSlotid");
                    nif.InterfaceSlotID = int.Parse(newReader.ReadString());

                    newReader.ReadToFollowing("isManagePort");
                    // A management port is stored as not being a data port: isManagePort "1" gives
                    // IsDataPort false, and any other text gives true.
                    nif.IsDataPort = (newReader.ReadString().Equals("1")) ? false : true;

                    newReader.ReadToFollowing("interfaceMember");
                    nif.interfaceMember = newReader.ReadString();

                    newReader.ReadToFollowing("bondingType");
                    // GetNasStatus treats the converted bondingType 1 as a bonded port whose trunk
                    // state it checks.
                    nif.bondingType = this._bondingTypeStrToInt(newReader.ReadString());

                    newReader.ReadToFollowing("VlanId");
                    nif.vlanId = int.Parse(newReader.ReadString());

                    newReader.ReadToFollowing("IPType");
                    string ipType = newReader.ReadString();
                    // Only the exact text "static" marks the address as fixed; any other value
                    // counts as not fixed.
                    nif.IsFixed = ipType == "static";

                    newReader.ReadToFollowing("IP1");
                    string ip1 = newReader.ReadString();

                    newReader.ReadToFollowing("IP2");
                    string ip2 = newReader.ReadString();

                    newReader.ReadToFollowing("IP3");
                    string ip3 = newReader.ReadString();

                    newReader.ReadToFollowing("IP4");
                    string ip4 = newReader.ReadString();
                    // The four parts are joined with dots exactly as received, with no range
                    // check: parts a, b, c and d give "a.b.c.d".
                    nif.IpV4 = ip1 + "." + ip2 + "." + ip3 + "." + ip4;

                    newReader.ReadToFollowing("status");
                    nif.Status = ("1" == newReader.ReadString());
                    // trunkPortStatus is set to 1 for every interface built here. GetNasStatus
                    // raises a trunk warning only for bondingType 1 combined with trunkPortStatus
                    // 0.
                    nif.trunkPortStatus = 1;

                    newReader.ReadToFollowing("macAddress");
                    reader.ReadString();

                    // Every interface starts on the default controller, and only slot 1 is moved
                    // to ControllerName.SCB.
                    nif.ControllerName = DEFAULT_CONTROLLER;
                    
                    if (nif.InterfaceSlotID == 1)
                    {
                        nif.ControllerName= NasUtilEsV111.ControllerName.SCB;      
                    }

                    nifList.Add(nif);

                    newReader.Close();
                    xmlReaderMoveToNextElement(reader); 
                } while (reader.Name.Equals("IPInfo"));
               
                // The list must be on _nas before _updateServiceBindingInfo runs, because that
                // method walks _nas.NetworkInterfaceList to set the iSCSI and NFS flags. If the
                // binding lookup fails, those flags are left untouched and this method still
                // returns true.
                _nas.NetworkInterfaceList = nifList;
                this._updateServiceBindingInfo();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// 取得 Nas 的狀態 
        /// Check :
        /// 1. Pool status
        /// 2. Pool.RaidStatus
        /// 3. Pool used/threshold
        /// 4. Trunking port status
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override NasUtil.NAS_STATUS GetNasStatus(Nas nas, int timeout = DEFAULT_TIMEOUT)
        {
            // The result starts at Unknow and can only rise. Each pool status, RAID status and
            // trunk status replaces it when it compares greater, so the enum's numeric order
            // decides which status wins. If the refresh through GetBasicInfo fails, Unknow is
            // returned without looking at any pool.
            NasUtil.NAS_STATUS nasStatus = NasUtil.NAS_STATUS.Unknow;
            bool ret = this.GetBasicInfo(NasUtil.DEFAULT_TIMEOUT);
            if (!ret)
            {
                return nasStatus;
            }

            NasUtil.NAS_STATUS poolStatus;

            double poolUsed;
            double poolThreshold;

            // The loop reads the pool list of the nas argument, not of _nas.
            foreach (StoragePool poolInfo in nas.StoragePoolList)
            {
                poolStatus = poolInfo.Status;

                //check pool used
                poolUsed = double.Parse(poolInfo.PoolUsed);
                // PoolUsed and PoolThreshold are number strings from which GetPoolInfo has trimmed
                // the %. With used 85 and threshold 80 the pool becomes Warning, and a threshold
                // of 0 or less turns the check off. Non-numeric text makes double.Parse throw, and
                // the exception leaves this method.
                poolThreshold = double.Parse(poolInfo.PoolThreshold);
                if (poolThreshold > 0 && poolUsed >= poolThreshold)
                {
                    poolStatus = NAS_STATUS.Warning;
                }

                if (poolStatus > nasStatus)
                {
                    nasStatus = poolStatus;
                }

                //check raid status
                if (poolInfo.RaidStatus > nasStatus)
                {
                    nasStatus = poolInfo.RaidStatus;
                }
            }

            // An empty pool list forces Warning. Because the loop never ran, nasStatus was still
            // Unknow at this point; the trunk check below can still raise it further.
            if (nas.StoragePoolList.Count == 0)
            {
                nasStatus = NAS_STATUS.Warning;
            }

            //check trunking port setting
            NasUtil.NAS_STATUS nifTrunkStatus = NasUtil.NAS_STATUS.Unknow;
            // Any bonded interface (bondingType 1) whose trunkPortStatus is 0 sets the trunk
            // status to Warning. Several such interfaces still give a single Warning.
            foreach (NetworkInterface nif in nas.NetworkInterfaceList)
            {
                if (nif.bondingType == 1 && nif.trunkPortStatus == 0)
                {
                    nifTrunkStatus = NAS_STATUS.Warning;
                }
            }

            if (nifTrunkStatus > nasStatus)
            {
                nasStatus = nifTrunkStatus;
            }

            return nasStatus;

        }

        //update the service binding info to nic
        protected void _updateServiceBindingInfo()
        {
            // A null from GetServiceBindingInfo, from a failed request, login or parse, skips the
            // update, so the ports keep whatever iSCSI and NFS flags they already had.
            StructServiceBindingInfo serviceBindingInfo = this.GetServiceBindingInfo(DEFAULT_TIMEOUT);
            // serviceBindingInfo null
            if (serviceBindingInfo != null)
                this._fillInServiceBindingInfo(serviceBindingInfo);
        }

        //convert ServiceBinding's information to managementport structure
        protected void _fillInServiceBindingInfo(StructServiceBindingInfo serviceBindingInfo)
        {
            string interfaceName;
            int nifIdx;
            int serBindCode;

            //get port binding information and fill in managementport structure.
            foreach (NetworkInterface nif in _nas.NetworkInterfaceList)
            {
                // A VLAN interface name is cut back to its base so it can match the names in the
                // binding list. "Eth3.2" with vlanId 2 loses 1 + 1 characters to become "Eth3",
                // and "Eth3.12" with vlanId 12 loses 1 + 2 to become "Eth3". The cut assumes the
                // name ends with a dot followed by the VLAN number.
                interfaceName = nif.InterfaceName;
                if (nif.vlanId != 0)
                {
                    interfaceName = nif.InterfaceName.Substring(0, nif.InterfaceName.Length - ".".Length - nif.vlanId.ToString().Length); //ex: Eth3.2 => Eth3
                }

                //get interface Idx of service binding list
                nifIdx = this._getServiceBindingInterfaceIdx(interfaceName, serviceBindingInfo);

                //get service binding code
                serBindCode = this._getServiceBindingCode(nifIdx, serviceBindingInfo);
                // The summed code from _getServiceBindingCode picks the flags. An interface
                // missing from the binding list yields 0, which, like any code matching no case,
                // clears both flags.
                switch (serBindCode)
                {
                    case NasUtilEsV400.ServiceCode.ISCSI:
                        nif.IsiSCSIPort = true;
                        nif.IsNfsPort = false;
                        break;
                    case NasUtilEsV400.ServiceCode.NFS:
                        nif.IsiSCSIPort = false;
                        nif.IsNfsPort = true;
                        break;
                    case NasUtilEsV400.ServiceCode.ISCSINFS:
                        nif.IsiSCSIPort = true;
                        nif.IsNfsPort = true;
                        break;
                    default:
                        nif.IsiSCSIPort = false;
                        nif.IsNfsPort = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the position of the first exact, case-sensitive match in interfaceNameList, or
        /// -1 when the name is absent. That position then indexes each service's
        /// interfaceEnableList, which GetServiceBindingInfo builds in the same interface order.
        /// </summary>
        private int _getServiceBindingInterfaceIdx(string interfaceName, StructServiceBindingInfo serviceBindingInfo)
        {
            foreach (string name in serviceBindingInfo.interfaceNameList)
            {
                if (interfaceName.Equals(name))
                {
                    return serviceBindingInfo.interfaceNameList.IndexOf(name);
                }

            }

            return -1;
        }

        /// <summary>
        /// 取得serviceBindingList當中，n-th interface的綁定作業代碼
        /// </summary>
        /// <param name="nifIdx"></param>
        /// <param name="serviceBindingList"></param>
        /// <returns></returns>
        private int _getServiceBindingCode(int nifIdx, StructServiceBindingInfo serviceBindingInfo)
        {
            try
            {
                // A negative index means the interface was not in the binding list. It gets code
                // 0, which the caller maps to neither iSCSI nor NFS.
                if (nifIdx < 0) { return 0; }

                //其主旨是，若serviceBindingEnable == false，代表該NIC port所有服務作業可用 (xml manual)。
                if (!serviceBindingInfo.serviceBindingEnable)
                {
                    return NasUtilEsV400.ServiceCode.ISCSINFS;
                }

                //若nif被設定為iSCSI service但未設定nfs service, nifServiceCode = iSCSI
                //若nif未被設定為iSCSI service且被設定為nfs service, nifServiceCode = NFS
                //若nif同時被設定為iSCSI & NFS service，nifServiceCode = ISCSINFS
                int nifServiceCode = 0;
                // Codes are added rather than combined bitwise, so each matching service entry
                // adds again. The caller's switch matches only the exact values ISCSI, NFS and
                // ISCSINFS. An index past the end of an interfaceEnableList throws and is turned
                // into 0 by the catch.
                foreach (StructServiceBinding serBind in serviceBindingInfo.serviceBindingList)
                {
                    if (serBind.serviceName.Equals("iSCSI Service") && serBind.interfaceEnableList[nifIdx])
                    {
                        nifServiceCode += NasUtilEsV400.ServiceCode.ISCSI;
                    }
                    if (serBind.serviceName.Equals("NFS Service") && serBind.interfaceEnableList[nifIdx])
                    {
                        nifServiceCode += NasUtilEsV400.ServiceCode.NFS;
                    }
                }

                return nifServiceCode;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        //V1.1.1 version additional function
        public override string CreateIscsiLun(string lunName, IscsiPool pool, string capacity, bool thin, string targetIndex, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT)
        {
            // Creates a LUN and then waits for it. The name is sent as both LUNName and LUNPath,
            // and thin becomes 1 or 0. ssdCache 1 becomes yes and any other value becomes no,
            // while compress and dedup are sent as their numbers. The threshold is fixed at 80.
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                string thinStr = "0";
                if (thin)
                {
                    thinStr = "1";
                }
                string cmd_args = String.Format("func=add_lun&FileIO=no&LUNName={0}&LUNPath={0}&poolID={1}&LUNCapacity={2}&LUNThinAllocate={3}&targetIndex={4}&lv_threshold=80&lv_ifssd={5}&compression={6}&dedup={7}", 
                    lunName, pool.ID, capacity, thinStr, targetIndex, (ssdCache == 1 ? "yes" : "no"), compress, dedup);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi", cmd_args, timeout);
                if (response == null) { return null; }
                reader = XmlReader.Create(response.GetResponseStream());

                // This reply is not checked for authPassed. result holds the new LUN's index; a
                // negative value ends with null, and non-numeric text throws into the catch, which
                // also returns null.
                reader.ReadToFollowing("result");
                string result = reader.ReadString();
                if (int.Parse(result) < 0)
                {
                    return null;
                }

                // The index is handed to WaitLunCreating and returned only when that reports true.
                // A null return can therefore also follow a request the NAS accepted, if the wait
                // does not succeed.
                if (!this.WaitLunCreating(result, DEFAULT_TIMEOUT))
                {
                    return null;
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }

        }

        //V1.1.1 version additional function
        public override string CreateIscsiTarget(string targetName, string controllerName, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
           
                // The target name is also sent as its alias, both digests are off, and the
                // controller name is passed through as given.
                string postData = String.Format("targetName={0}&targetAlias={0}&bTargetDataDigest=0&bTargetHeaderDigest=0&enableInterface=1&bTargetClusterEnable=1&controller_name={1}", 
                    targetName, controllerName);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", "func=add_target", postData, timeout);
                if (response == null) { return null; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => CreateIscsiTarget(targetName, controllerName, timeout));
                    }
                    return null;
                }

                // A non-negative result is returned as the text the NAS sent; a negative one gives
                // null, and non-numeric text gives null through the catch.
                reader.ReadToFollowing("result");
                string result = reader.ReadString();
                if (int.Parse(result) < 0)
                {
                    return null;
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }

        }

        //V1.1.1 version additional function
        public override bool EnableNfs(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // Success rests only on authPassed being "1". No result element is read, so the
                // reply's own outcome code does not affect the return value.
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/net/networkRequest.cgi", "subfunc=nfs_srv&apply=1", "chk_nfsserver=1", timeout);
                if (response == null) { return false; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => EnableNfs(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// 取得shareName屬性為'shareName'的NFS開啟連線權限
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private string GetNfsAllowIps(string shareName, int timeout = DEFAULT_TIMEOUT)
        {
            // Returns the raw host_name text for the share, which callers split on commas and
            // spaces and compare with the literal "none". Unlike most methods here, a rejected
            // session returns null with no re-login, and so does any ES_RET_CODE other than "0".
            HttpWebResponse response = null;
            XmlReader reader = null;
            string hostIps = null;
            try
            {
                //取得NFS設定，分享到NAS的所有權限設定(取得所有能連線到NAS的IP)。
                string postData = String.Format("wiz_func=share_nfs_control&sharename={0}", shareName);
                response = NasUtil.GetResponseByGet(_nas, "/cgi-bin/priv/privWizard.cgi", postData, timeout);
                if (response == null) { return null; }

                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed == "1")
                {
                    reader.ReadToFollowing("ES_RET_CODE");
                    string ret_code = reader.ReadString();
                    if (ret_code != "0")
                    {
                        return null;
                    }

                    reader.ReadToFollowing("host_name");
                    hostIps = reader.ReadString();

                    return hostIps;
                }

                return null;

            }
            catch
            {
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }
        
        public override bool CreateNfsShareOnPool(string shareName, string poolName, string capacity, bool thin, int ssdCache, int compress, int dedup, int timeout = 60000)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // capacity arrives in whole gigabytes and is turned into bytes: "10" becomes 10 *
                // UnitUtil.GB. int.Parse rejects fractional text such as "1.5", which lands in the
                // catch and returns false.
                string thin_pro = (thin) ? "1" : "0";
                //VSClient use GB.
                decimal capacityBytes = int.Parse(capacity) * UnitUtil.GB;
                string realCap = capacityBytes.ToString();
                // The share is created hidden with NFS on and CIFS, AFP and FTP off, and with
                // threshold 80. The format arguments put dedup into dedup, compress into
                // compression and ssdCache into cache, in that order.
                string postData = string.Format("vol_name={0}&vol_size={1}&pool_name={2}&thin_pro={3}&hidden=1&threshold=80&dedup={4}&compression={5}&cache={6}&nfs_enable=1&cifs_enable=0&afp_enable=0&ftp_enable=0&encryption=0&password=&password_save=0&comment=&oplocks=1&sync=always&wizard_filter=&user_wizard_filter=&userd_len=0&userw_len=0&useno_len=0&access_r=setup_users&img_file_path=&path_type=auto&recycle_bin=1&recycle_bin_administrators_only=0", 
                                                shareName, realCap, poolName, thin_pro, dedup, compress, ssdCache);

                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/wizReq.cgi", "wiz_func=share_create&action=add_share", postData, timeout);
                if (response == null) 
                {
                    return false;
                }

                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => CreateNfsShareOnPool(shareName, poolName, capacity, thin, ssdCache, compress, dedup, timeout));
                    }
                    
                    return false;
                }

                // No result element is read, so true means only that the request was made under an
                // accepted session.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// Builds the host_name list the share should allow and posts it with access=0. With NFS
        /// security off the list is simply "all". Otherwise the share's current hosts are kept and
        /// each hostIps entry not already present is appended. Any such IP missing from the NAS
        /// host list is first added with CreateHost, whose return value does not change the
        /// outcome.
        /// </summary>
        public override bool SetNfsAcl(string shareName, string[] hostIps, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            string ipsCmd = "";
            try
            {
                if (!_nas.NfsSecurityEnabled)
                {
                    ipsCmd = "all";
                }
                else
                {                    
                    // 取得NAS上儲存的資料
                    List<StructHostInfo> hostList = this.GetHostList(true, DEFAULT_TIMEOUT);
                    if (hostList == null)
                    {
                        return false;
                    }

                    // 取出NAS上的IP字串
                    List<string> nasIpList = new List<string>();
                    foreach (StructHostInfo shi in hostList)
                    {
                        nasIpList.Add(shi.name);
                    }

                    //取得NFS設定，分享到NAS的所有權限設定(取得所有能連線到NAS的IP)。
                    string hNames = this.GetNfsAllowIps(shareName, DEFAULT_TIMEOUT);
                    
                    if (hNames == null)
                    {
                        return false;
                    }

                    // 目前以分享的 IP 為主找不到的就要去新增
                    if (!hNames.Equals("none"))
                    {
                        // The current list arrives as one string separated by commas and/or
                        // spaces. Joining it with "&host_name=" turns it into repeated form
                        // fields, since postData supplies the first "host_name=". Example: current
                        // "a, b" and hostIps {"b", "c"} end up as "a&host_name=b&host_name=c".
                        string[] tmpShareList = hNames.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        ipsCmd += string.Join("&host_name=", tmpShareList);        
                    }

                    // An empty ipsCmd here means the share had no allowed hosts, because the reply
                    // said "none" or held only separators, so hostIps become the whole list.
                    if (ipsCmd == "")
                    {
                        // 本來甚麼都沒有的話
                        ipsCmd = string.Join("&host_name=", hostIps);
                        // 順便設定 新增習慣的 Host
                        foreach (string hostIp in hostIps)
                        {
                            if (!nasIpList.Contains(hostIp)) { this.CreateHost(hostIp, timeout); }
                        }
                    }
                    else
                    {
                        string[] prevShareList = hNames.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string hostIp in hostIps)
                        {
                            // prevShareList is not updated inside the loop, so a value that
                            // appears twice in hostIps and is not already allowed gets appended
                            // twice.
                            if (!Array.Exists(prevShareList, element => element.Equals(hostIp)))
                            {
                                ipsCmd += "&host_name=" + hostIp;
                                if (!nasIpList.Contains(hostIp)) { this.CreateHost(hostIp, timeout); }
                            }
                        }
                    }
                }
                
                string postData = string.Format("sharename={0}&access=0&host_name={1}", shareName, ipsCmd);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/priv/privWizard.cgi", "wiz_func=share_nfs_control&action=share_nfs_control", postData, timeout);
                if (response == null)
                {
                    return false;
                }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                // Success needs authPassed "1" and ES_RET_CODE "0". A rejected session at this
                // step just returns false, with no re-login.
                if (authPassed == "1")
                {
                    reader.ReadToFollowing("ES_RET_CODE");
                    string ret_code = reader.ReadString();
                    if (ret_code != "0")
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// Removes the given IPs from a share's NFS allow list by posting back the hosts that
        /// remain. With NFS security off nothing is sent and true is returned.
        /// </summary>
        public override bool DeleteNfsAcl(string sharePath, string[] allowIP, int timeout = DEFAULT_TIMEOUT)
        {
            // 如果 NFS 安全機制並沒有打開的話，就用Nothing做事
            if (!_nas.NfsSecurityEnabled)
            {
                return true;
            }

            // The optional /share prefix is dropped to get the folder name, so "/share/ds01" and
            // "/ds01" both give "ds01". "/shared/x" gives "shared/x" because the prefix group must
            // be followed by a slash. A path without a leading slash does not match and returns
            // false.
            Match sharePathMatch = Regex.Match(sharePath, "^(?<fullName>(?<share>/share)?/(?<folderName>.+))$");
            if (!sharePathMatch.Success)
            {
                return false;
            }
            string folderName = sharePathMatch.Groups["folderName"].Value;


            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                string hostIps = this.GetNfsAllowIps(folderName, DEFAULT_TIMEOUT);
                if (hostIps == null)
                {
                    return false;
                }

                //查詢Nas的IP列表
                List<StructHostInfo> hostList = this.GetHostList(true, DEFAULT_TIMEOUT);
                if (hostList == null)
                {
                    return false;
                }

                //浏览Nas的IP列表
                List<string> nasIpList = new List<string>();
                foreach (StructHostInfo shi in hostList)
                {
                    nasIpList.Add(shi.name);
                }

                //Collect all host ips allow to connect this NAS
                string hName = "";

                // hName is built here only to learn whether any host is listed. A "none" reply or
                // an empty list returns true without a request; otherwise hName is cleared and
                // rebuilt below.
                if (!hostIps.Equals("none"))
                {
                    string[] hNames = hostIps.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    hName = string.Join("&host_name=", hNames);
                }

                if (hName == "")
                {
                    return true;
                }

                hName = "";

                //除allowIP，其他的IP全刪除        
                string[] hNameList = hostIps.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Each current host not named in allowIP is kept. Example: current "a, b, c" with
                // allowIP {"b"} posts "a&host_name=c". When every host is removed, the list
                // becomes "all".
                foreach (string hostIp in hNameList)
                {
                    //刪所有的allowIP 
                    if (!Array.Exists(allowIP, element => element.Equals(hostIp)))
                    {
                        if (hName.Equals(""))
                        {
                            hName += hostIp;
                        }
                        else
                        {
                            hName += "&host_name=" + hostIp;
                        }
                    }
                }

                string access = "0";
                if (hName.Equals("")) { hName += "all"; }

                string postData = String.Format("sharename={0}&access={1}&host_name={2}", folderName, access, hName);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/priv/privWizard.cgi", "wiz_func=share_nfs_control&action=share_nfs_control", postData, timeout);

                if (response == null)
                {
                    return false;
                }

                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();

                // A rejected session leads to one login and a re-run of the whole method, which
                // reads the share's host list again before posting.
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => DeleteNfsAcl(sharePath, allowIP, timeout));
                    }
                    return false;
                }

                return true;

            }
            catch (Exception e)
            {
                Console.Write(e);
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// Adds one initiator to a target's ACL and mirrors the change in _nas.IscsiTargetAclList.
        /// With iSCSI security off nothing is sent and true is returned.
        /// </summary>
        public override bool AddIscsiAcl(string targetIqn, string initIqn, int timeout = DEFAULT_TIMEOUT)
        {
            // 如果 ISCSI 安全機制並沒有打開的話，就用Nothing做事
            if (!_nas.IscsiSecurityEnabled)
            {
                return true;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;

            // DTDs are allowed in the reply, but with XmlResolver set to null no external DTD or
            // entity is fetched while parsing.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = false;
            settings.XmlResolver = null;

            IscsiTargetAcl acl = null;

            try
            {
                // A target with no ACL entry on _nas gets an empty one added before the request,
                // so that entry stays in the list even if the request then fails.
                acl = _nas.GetIscsiTargetAcl(targetIqn);
                if (acl == null)
                {
                    acl = new IscsiTargetAcl();
                    acl.TargetIQN = targetIqn;
                    acl.InitIQNList = new List<string>();
                    _nas.IscsiTargetAclList.Add(acl);
                }

                // An initiator already in the cached list skips the request and counts as success.
                // This check uses only the copy on _nas, which GetIscsiInfo fills.
                if (acl.InitIQNList.Count != 0 && acl.InitIQNList.Contains(initIqn))
                {
                    return true;
                }

                string postData = string.Format("func=add_init&targetIQN={0}&initiatorIQN={1}&initiatorAlias={1}&bCHAPEnable=0&CHAPUserName=&CHAPPasswd=&bMutualCHAPEnable=0&mutualCHAPUserName=&mutualCHAPPasswd=", targetIqn, initIqn);
                // The function name travels in postData and the query part is empty. No authPassed
                // check is made. Only a result of exactly "0" counts as success, after which the
                // cached list gains the initiator.
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", "", postData, timeout);

                reader = XmlReader.Create(response.GetResponseStream(), settings);

                reader.ReadToFollowing("result");
                string result = reader.ReadString();
                if (result != "0")
                {
                    response.Close();
                    response = null;
                    return false;
                }
                acl.InitIQNList.Add(initIqn);

                return true;
            }
            catch (Exception e)
            {
                e.ToString();
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// Reads the pool section for enclosure 0 and rebuilds _nas.StoragePoolList as IscsiPool
        /// objects.
        /// </summary>
        public override bool GetPoolInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=get_enclosure&enclosureID=0", timeout);

                if (response == null) { return false; }

                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetPoolInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }


                //About pool
                reader.ReadToFollowing("Pool_Info");
                XmlReader subReader = reader.ReadSubtree();
                // The old list is replaced before parsing, and each pool is added before its
                // fields are read. An exception part way through therefore leaves a partial list
                // on _nas while the method returns false.
                _nas.StoragePoolList = new List<StoragePool>();
                while (subReader.ReadToFollowing("row"))
                {
                    IscsiPool pool = new IscsiPool();
                    _nas.StoragePoolList.Add(pool);
                    subReader.ReadToDescendant("poolID");
                    pool.ID = subReader.ReadString();

                    //read raid level / raid status
                    subReader.ReadToNextSibling("Pool_Raid_Info");
                    // Each row of Pool_Raid_Info adds one RAID level and one member status. As
                    // long as every row has both, RaidLevel and RaidStatusString stay the same
                    // length and line up by index.
                    XmlReader rReader = subReader.ReadSubtree();
                    pool.RaidLevel = new List<string>();
                    pool.RaidStatusString = new List<string>();
                    while (rReader.ReadToFollowing("row"))
                    {
                        rReader.ReadToFollowing("raid_level");
                        pool.RaidLevel.Add(rReader.ReadString());
                        rReader.ReadToNextSibling("member_status");
                        pool.RaidStatusString.Add(rReader.ReadString());
                    }

                    subReader.ReadToFollowing("pool_status");
                    pool.StatusString = subReader.ReadString();
                    subReader.ReadToNextSibling("capacity_bytes");
                    // Total and free capacity are parsed as decimal byte counts. Non-numeric text
                    // throws and ends the whole read with false.
                    pool.TotalCapacity = decimal.Parse(subReader.ReadString());
                    subReader.ReadToFollowing("freesize_bytes");
                    pool.FreeCapacity = decimal.Parse(subReader.ReadString());
                    subReader.ReadToFollowing("pool_threshold");
                    // Threshold and usage keep only the number text, so "80 %" becomes "80", which
                    // GetNasStatus then parses as a double.
                    pool.PoolThreshold = subReader.ReadString().TrimEnd(' ', '%');
                    subReader.ReadToFollowing("pool_used");
                    pool.PoolUsed = subReader.ReadString().TrimEnd(' ', '%');
                    subReader.ReadToFollowing("pool_owner");
                    pool.PoolOwner = subReader.ReadString();

                    // No disk list is filled, and both encryption flags are false for every pool
                    // read here.
                    pool.HddList = null;

                    pool.IsEncryptedFS = false;
                    pool.EncryptFsEnabled = false;
                }

                // The result element comes after the pool section. Anything but "0" returns false,
                // but the pools already stored on _nas stay there.
                reader.ReadToFollowing("result");
                String result = reader.ReadString();
                if (result != "0")
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// 根據 targetName 產出 TargetIqn (String)
        /// </summary>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public override string GetTargetIqn(string targetName, int interfaceSlotID)
        {
            // Example: prefix "iqn.x:", name "tst2", empty postfix, slot 1 gives "iqn.x:tst2.1".
            // The slot number is always the last segment, after a dot.
            return string.Format("{0}{1}{2}.{3}", this._nas.TargetIQNPrefix, targetName, this._nas.TargetIQNPostfix, interfaceSlotID);
        }

        /// <summary>
        /// 根據已知的iqn產生用來刪除的第一個iqn。
        /// Ex : input "iqn.2004-04.com.zenratec:TS1257U:iSCSI-tst2.0" => return "iqn.2004-04.com.zenratec:TS1257U:iSCSI-tst2.0"
        ///                                                                "iqn.2004-04.com.zenratec:TS1257U:iSCSI-tst2.1"
        /// </summary>
        /// <param name="targetIqn"></param>
        /// <returns></returns>
        public override string GetTargetIqnByOtherTargetIqn(string targetIqn, int interfaceSlotID)
        { 
            // The last two characters are taken to be a dot and one slot digit, and they are
            // replaced. "x:tst2.1" with slot 0 gives "x:tst2.0", and any slot other than 0 gives
            // the ".1" form. A string shorter than two characters makes Substring throw, and
            // nothing here catches it.
            targetIqn = targetIqn.Substring(0, targetIqn.Length - 2);
            if (interfaceSlotID == 0)
                targetIqn += ".0";
            else
                targetIqn += ".1";

            return targetIqn;
        }

        /// <summary>
        /// 於 1.1.1 與 4.0 版中的 Command 格式不完全正確   (20140110 ISMS)
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool RemoveVolume(string remotePath, int timeout = DEFAULT_TIMEOUT)
        {
            // get vols info
            Dictionary<int, StructVolSummary> volSummaryDic = this.GetVolsInfo(new object[] { "0" }, false, DEFAULT_TIMEOUT);
            // The volume list is read fresh (cacheUsed false) so the index matches the NAS as it
            // is now. The first volume whose mount path equals remotePath exactly supplies the
            // volumeID; with no match, false is returned without a request.
            if (volSummaryDic == null)
            {
                return false;
            }

            int volIndex = -1;
            bool find = false;

            foreach (KeyValuePair<int, StructVolSummary> entry in volSummaryDic)
            {
                int tmpKey = entry.Key;
                StructVolSummary tmpVolSummary = entry.Value;
                if (tmpVolSummary.volPath.Equals(remotePath))
                {
                    volIndex = tmpKey;
                    find = true;
                    break;
                }
            }

            if (!find)
            {
                return false;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                string cmdArgs = "func=volume_mgmt";
                // The volume is removed with stop_service=no. The entry for this volume in
                // _nas.VolsInfo is not removed here.
                string prm = string.Format("vol_remove=1&volumeID={0}&stop_service=no", volIndex);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", cmdArgs, prm, timeout);
                if (response == null) { return false; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => RemoveVolume(remotePath, DEFAULT_TIMEOUT));
                    }

                    return false;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();
                // Only the exact result "0" counts as success.
                if (!result.Equals("0"))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Console.Write(e);
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// 取得Nas內的多個Volume的資訊。
        /// </summary>
        /// <param name="volNo">要取得資訊的Volume編號，若volNo為"0"則傳回nas上所有的Volume的資訊，否則依volNo順序傳回Volume資訊。</param>
        /// <param name="cacheUsed">cacheUsed設定為ture，則取nas快取內的資料，設定為false則會從nas取得最新資料。</param>
        /// <param name="timeout">連線逾時時間。</param>
        /// <returns>若成功，則傳回內有所需的Volume資訊的<see cref="StructVolSummary"/>，若失敗則傳回null。</returns>
        public override Dictionary<int, StructVolSummary> GetVolsInfo(object[] volNo, bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            // With cacheUsed and a cache present, answers come from _nas.VolsInfo. Asking for "0"
            // or 0 matches either the string or the boxed int through object.Equals. Such a
            // request returns every cached volume except key 0, the key the uncached branch
            // reserves for the all-volumes request.
            if (cacheUsed && _nas.VolsInfo != null)
            {
                try
                {
                    Dictionary<int, StructVolSummary> dic = new Dictionary<int, StructVolSummary>();
                    List<object> reQueryKeys = new List<object>();
                    if (volNo.Contains("0") || volNo.Contains(0))
                    {
                        foreach (KeyValuePair<int, StructVolSummary> v in _nas.VolsInfo)
                        {
                            if (v.Key != 0)
                            {
                                dic.Add(v.Key, v.Value);
                            }
                        }
                        return dic;
                    }

                    // For specific numbers, cached entries are copied and the rest are fetched in
                    // one uncached call. A null from that call fails the whole request.
                    // Convert.ToInt32 accepts both "3" and 3, so arrays can mix the two forms.
                    foreach (object obj in volNo)
                    {
                        int key = Convert.ToInt32(obj);
                        if (!_nas.VolsInfo.ContainsKey(key))
                        {
                            reQueryKeys.Add(obj);
                        }
                        else
                        {
                            dic.Add(key, _nas.VolsInfo[key]);
                        }
                    }

                    Dictionary<int, StructVolSummary> reQueryDic = this.GetVolsInfo(reQueryKeys.ToArray(), false, timeout);
                    if (reQueryDic == null) { return null; }
                    foreach (KeyValuePair<int, StructVolSummary> v in reQueryDic)
                    {
                        if (!dic.ContainsKey(v.Key))
                        {
                            dic.Add(v.Key, v.Value);
                        }
                    }
                    return dic;
                }
                catch (KeyNotFoundException)
                {
                    //continue
                }
            }
            else
            {
                // On the uncached path the dictionary is created on first use. For an all-volumes
                // request, key 0 also gets a placeholder from StructVolSummary.CreateInstance,
                // which the cached branch above leaves out of its results.
                if (_nas.VolsInfo == null)
                {
                    _nas.VolsInfo = new Dictionary<int, StructVolSummary>();
                }
                if (volNo.Contains("0") || volNo.Contains(0))
                {
                    if (!_nas.VolsInfo.ContainsKey(0))
                    {
                        _nas.VolsInfo.Add(0, StructVolSummary.CreateInstance());
                    }
                }
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            Dictionary<int, StructVolSummary> volSummaryDic = new Dictionary<int, StructVolSummary>();
            try
            {
                // The numbers are joined with commas. Only the exact text "0" uses
                // func=get_volume; any other list, such as "1,3", is sent as volumeID to
                // func=extra_get.
                string[] volNoStr = volNo.Select(o => o.ToString()).ToArray();
                string volIndex = String.Join(",", volNoStr);
                if (volIndex == "0")
                {
                    string cmdArgs = String.Format("func=get_volume");
                    response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", cmdArgs, timeout);
                }
                else
                {
                    /*
                     * Bug Description: Fail to show the encryption option if the volume is encryptd
                     * Affect: human operation
                     * Date: 2014/01/10
                     * Cause: fail to enum correct xml element while perform GetVolsInfo()
                    */
                    string prm = String.Format("volumeID={0}&Volume_Info=1", volIndex);
                    response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=extra_get&store=volumeInfo", prm, timeout);
                }

                if (response == null) { return null; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        // The re-run keeps the caller's volNo, cacheUsed and timeout, so a request
                        // that came through the cached branch repeats its cache lookup first.
                        return Retry(() => GetVolsInfo(volNo, cacheUsed, timeout));
                    }

                    return null;
                }

                reader.ReadToFollowing("Volume_Info");
                XmlReader subReader = reader.ReadSubtree();

                // Each row is read element by element through a switch, so field order inside a
                // row does not matter and unknown elements are ignored. The share protocol fields
                // start empty and unclean starts as "no".
                while (subReader.ReadToFollowing("row"))
                {
                    XmlReader subReader2 = subReader.ReadSubtree();
                    StructVolSummary tmpVolSummary = new StructVolSummary();
                    tmpVolSummary.cifsEnable = "";
                    tmpVolSummary.nfsEnable = "";
                    tmpVolSummary.afpEnable = "";
                    tmpVolSummary.ftpEnable = "";
                    tmpVolSummary.unclean = "no";
                    int index = -1;
                    while (subReader2.Read())
                    {
                        if (subReader2.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        switch (subReader2.Name)
                        {
                            case "vol_no":
                                // ConvertStringToInt takes a fallback: vol_no falls back to -1,
                                // vol_status to 1 and volume_type to -1.
                                index = UnitUtil.ConvertStringToInt(subReader2.ReadString(), -1);
                                break;
                            case "vol_label":
                                tmpVolSummary.volLabel = subReader2.ReadString();
                                break;
                            case "capacity_bytes":
                                tmpVolSummary.volCapacity = subReader2.ReadString();
                                break;
                            case "vol_status":
                                tmpVolSummary.volStatus = UnitUtil.ConvertStringToInt(subReader2.ReadString(), 1);
                                break;
                            case "encryptfs_bool":
                                tmpVolSummary.bEncryptfs = NasUtil.ConvertBoolString(subReader2.ReadString());
                                break;
                            case "encryptfs_active_bool":
                                // bEncryptfsActive gets "1" only when encryptfs_bool came earlier
                                // in the same row as true and this element's text is "0". In every
                                // other case "0" is passed to ConvertBoolString, so the result
                                // depends on encryptfs_bool preceding this element.
                                string encryptfs_active_bool = "0";
                                //when encrypted is actived, the value is "1", otherwise "0"
                                if (tmpVolSummary.bEncryptfs && subReader2.ReadString() == "0")
                                {
                                    encryptfs_active_bool = "1";
                                }
                                tmpVolSummary.bEncryptfsActive = NasUtil.ConvertBoolString(encryptfs_active_bool);
                                break;
                            case "volume_type":
                                tmpVolSummary.volType = UnitUtil.ConvertStringToInt(subReader2.ReadString(), -1);
                                break;
                            case "poolID":
                                tmpVolSummary.poolID = subReader2.ReadString();
                                break;
                            case "thin_volume":
                                tmpVolSummary.isThinVol = false;
                                string isThinVol = subReader2.ReadString();
                                // thin_volume is compared case-insensitively with "yes"; any other
                                // text leaves isThinVol false.
                                if (isThinVol.ToLower() == "yes")
                                {
                                    tmpVolSummary.isThinVol = true;
                                }
                                break;
                            case "freesize_bytes":
                                tmpVolSummary.volFreeSize = subReader2.ReadString();
                                break;
                            case "vol_mount_path":
                                tmpVolSummary.volPath = subReader2.ReadString();
                                break;
                            case "realsize_kb":
                                tmpVolSummary.volRealSizeKB = subReader2.ReadString();
                                break;
                            case "cifs_enable":
                                tmpVolSummary.cifsEnable = subReader2.ReadString();
                                break;
                            case "nfs_enable":
                                tmpVolSummary.nfsEnable = subReader2.ReadString();
                                break;
                            case "afp_enable":
                                tmpVolSummary.afpEnable = subReader2.ReadString();
                                break;
                            case "ftp_enable":
                                tmpVolSummary.ftpEnable = subReader2.ReadString();
                                break;
                            case "used_percent":
                                // Percent fields are stored without trailing spaces or %, the same
                                // way pool values are.
                                tmpVolSummary.volUsed = subReader2.ReadString().TrimEnd(' ', '%');
                                break;
                            case "lv_threshold":
                                tmpVolSummary.volThreshold = subReader2.ReadString().TrimEnd(' ', '%');
                                break;
                        }
                    }

                    // The cache entry for this index is replaced, so _nas.VolsInfo holds the
                    // latest row for each volume, and a row without vol_no lands under -1. Two
                    // rows with the same index in one reply make volSummaryDic.Add throw, and the
                    // whole call returns null.
                    if (_nas.VolsInfo.ContainsKey(index))
                    {
                        _nas.VolsInfo.Remove(index);
                    }
                    _nas.VolsInfo.Add(index, tmpVolSummary);

                    volSummaryDic.Add(index, tmpVolSummary);
                }

                return volSummaryDic;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// A volume counts as destroyable only when its mount path equals remotePath and its label
        /// starts with "ds". A failed volume read, or no matching path, gives false.
        /// </summary>
        public override bool IsDatastoreDestroyable(string remotePath, bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            //get vols info
            Dictionary<int, StructVolSummary> volsSummaryDic = this.GetVolsInfo(new object[] { "0" }, cacheUsed, DEFAULT_TIMEOUT);
            if (volsSummaryDic == null)
            {
                return false;
            }

            foreach (KeyValuePair<int, StructVolSummary> entry in volsSummaryDic)
            {
                int tmpKey = entry.Key;
                StructVolSummary tmpVolSummary = entry.Value;
                string volLabel = tmpVolSummary.volLabel;
                string volID = tmpVolSummary.volID.ToString();
                if (tmpVolSummary.volPath.Equals(remotePath))
                {
                    if (!volLabel.StartsWith("ds"))
                    {
                        return false;
                    }

                    return true;
                }
            }

            //Find no matching volume, perhaps the Nas was modified by Web UI after the program was launched
            return false;
        }

        /// <summary>
        /// 取得Nas當中的共享資訊。
        /// </summary>
        /// <param name="cacheUsed">若為true則取cache中的共享資訊，否則取得最新的共享資訊。</param>
        /// <param name="timeout">連線逾時時間。</param>
        /// <returns>若成功取得則傳回<see cref="StructSharesInfo"/>，若失敗則傳回null。</returns>
        public override StructSharesInfo GetSharesInfo(bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            // When allowed, the cached ShareInfo is returned with no request.
            if (cacheUsed && _nas.ShareInfo != null)
            {
                return _nas.ShareInfo;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            StructSharesInfo sharesInfo = new StructSharesInfo();
            sharesInfo.shareList = new List<StructShareSummary>();
            try
            {
                string postData = string.Format("");
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/priv/privRequest.cgi", "subfunc=share", postData, timeout);

                if (response == null) { return null; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetSharesInfo(cacheUsed, timeout));
                    }

                    return null;
                }

                reader.ReadToFollowing("shareInfo");
                reader.ReadToFollowing("supportACL");
                // supportACL, hidden and encrypted go through int.Parse. Non-numeric text ends in
                // the catch with null, and the cache stays as it was.
                sharesInfo.supportAcl = int.Parse(reader.ReadString());

                reader.ReadToFollowing("data");
                XmlReader subReader = reader.ReadSubtree();

                while (subReader.ReadToFollowing("share"))
                {
                    StructShareSummary shareSummary = new StructShareSummary();
                    // shareName, hidden and encrypted must appear as siblings in that order inside
                    // each share.
                    subReader.ReadToDescendant("shareName");
                    shareSummary.shareName = subReader.ReadString();
                    subReader.ReadToNextSibling("hidden");
                    shareSummary.hidden = int.Parse(subReader.ReadString());
                    subReader.ReadToNextSibling("encrypted");
                    shareSummary.encrypted = int.Parse(subReader.ReadString());
                    sharesInfo.shareList.Add(shareSummary);
                }
                subReader.Close();

                // Only a fully parsed result is stored in _nas.ShareInfo.
                _nas.ShareInfo = sharesInfo;

                return _nas.ShareInfo;
            }
            catch (Exception e)
            {
                Console.Write(e);
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// 取得Nas底下的Lun資訊。
        /// </summary>
        /// <param name="cacheUsed"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override List<StructLunInfo> GetLunList(bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            // Returns the cached list when allowed. Otherwise it asks only for the LUN list
            // (lunList=1) and replaces _nas.LunList on success.
            if (cacheUsed && _nas.LunList != null)
            {
                return _nas.LunList;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            List<StructLunInfo> lunList = new List<StructLunInfo>();
            try
            {
                string postData = string.Format("lunList=1");
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_portal_setting.cgi", "func=extra_get", postData, timeout);
                if (response == null) { return null; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetLunList(cacheUsed, timeout));
                    }

                    return null;
                }

                //get target list
                reader.ReadToFollowing("iSCSILUNList");
                // using disposes each subtree reader, and closing one leaves its parent reader on
                // the end of that subtree, ready for the next sibling.
                using (XmlReader subReader1 = reader.ReadSubtree())
                {
                    while (subReader1.ReadToFollowing("LUNInfo"))
                    {
                        StructLunInfo tmpLunInfo = new StructLunInfo();
                        tmpLunInfo.lunType = 1; // block-based LUN, as V381 sets for VolumeBase other than "yes"
                        using (XmlReader subReader2 = subReader1.ReadSubtree())
                        {
                            // Each LUNInfo is read through a switch over its elements, so their
                            // order does not matter. Numbers go through int.Parse, and capacity
                            // goes through UnitUtil.FormatToByte.
                            while (subReader2.Read())
                            {
                                if (subReader2.NodeType != XmlNodeType.Element)
                                {
                                    continue;
                                }

                                switch (subReader2.Name)
                                {
                                    case "LUNIndex":
                                        tmpLunInfo.lunIndex = int.Parse(subReader2.ReadString());
                                        break;
                                    case "LUNName":
                                        tmpLunInfo.lunName = subReader2.ReadString();
                                        break;
                                    case "LUNCapacity":
                                        tmpLunInfo.lunCapacity =UnitUtil.FormatToByte(subReader2.ReadString());
                                        break;
                                    case "LUNStatus":
                                        tmpLunInfo.lunStatus = int.Parse(subReader2.ReadString());
                                        break;
                                    case "LUNThinAllocate":
                                        tmpLunInfo.isThinProvision = (subReader2.ReadString() == "1");
                                        break;
                                    case "LUNNAA":
                                        tmpLunInfo.lunNaa = subReader2.ReadString();
                                        break;
                                    case "poolID":
                                        tmpLunInfo.locatedPool = subReader2.ReadString();
                                        break;
                                    case "volno":
                                        tmpLunInfo.volIndex = int.Parse(subReader2.ReadString());
                                        break;
                                    case "LUNTargetList":
                                        using (XmlReader subReader3 = subReader2.ReadSubtree())
                                        {
                                            // When a LUN lists several target indexes, each one
                                            // overwrites mappedTargetIndex, so the last one in the
                                            // list is kept.
                                            while (subReader3.ReadToFollowing("targetIndex"))
                                            {
                                                tmpLunInfo.mappedTargetIndex = int.Parse(subReader3.ReadString());
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        lunList.Add(tmpLunInfo);
                    }
                }
                // _nas.LunList is replaced only after the whole reply has parsed.
                _nas.LunList = lunList;

                return _nas.LunList;
            }
            catch (Exception e)
            {
                Console.Write(e);
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// 取得Nas內的快取資訊。
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override StructCacheVolInfo GetCacheVolInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            // ssdcache_enable starts false and is then set from the reply, where any text other
            // than "0" counts as enabled. The result is not stored on _nas.
            StructCacheVolInfo cacheVolInfo = new StructCacheVolInfo();
            cacheVolInfo.ssdcache_enable = false;

            try
            {
                string postData = "store=cacheVolInfo&func=cache_vol_mgmt&cache_vol_info=1";
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", postData, timeout);
                if (response == null) { return null; }
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetCacheVolInfo(DEFAULT_TIMEOUT));
                    }

                    return null;
                }

                reader.ReadToFollowing("Volume_Info");
                reader.ReadToFollowing("ssdcache_enable");
                string ssdcache_enable = reader.ReadString();
                cacheVolInfo.ssdcache_enable = (ssdcache_enable == "0") ? false : true;

                return cacheVolInfo;
            }
            catch (Exception e)
            {
                e.ToString();
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }

        }

        /// <summary>
        /// Returns fixed UI defaults and makes no request. For iSCSI, thin allocation and
        /// compression start checked while dedup and SSD cache start unchecked. For NFS, only thin
        /// allocation starts checked.
        /// </summary>
        public override StructDefaultSet GetDefaultSet()
        {
            /// !!!! ISMS - V4.0_Product_Line issue                                        !!!!
            /// Let UI to disable dedup checkbox when "ssd_cache" is checked due to a bug  !!!!
            /// Reference : page 26 Test_Service_Base201409  [Change Request]  2014/1/22
            return new StructDefaultSet()
            {
                iscsi_allocation_check = true,
                iscsi_compression_check = true,
                iscsi_deduplication_check = false,
                iscsi_ssdCache_check = false,
                nfs_allocation_check = true,
                nfs_compression_check = false,
                nfs_deduplication_check = false,
                nfs_ssdCache_check = false
            };
        }

        /// <summary>
        /// 預設了10.1.9.502之後都可以使用LUN BACKUP
        /// </summary>
        /// <returns></returns>
        public override StructFeatureSet GetFeatureSet()
        {
            // Fixed capability flags and limits, with nothing read from the device, so limits such
            // as maxIscsiLun 1023 and maxStoragePool 256 are reported whatever the model.
            return new StructFeatureSet()
            {
                hal = 1,
                lvm = 1,
                fileBasedIscsiLun = 0,
                blockBasedIscsiLun = 1,
                storagePool = 1,
                maxStoragePool = 256,
                maxIscsiLun = 1023,
                maxVolume = 1023,
                alua = 1,
                dedup = 1,
                compress = 1
            };
        }

        /// <summary>
        /// Removes a target by index. A negative result means failure, while zero or a positive
        /// result means success.
        /// </summary>
        public override bool DeleteIscsiTarget(string targetIndex, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                string cmd_arg = "func=remove_target&targetIndex=" + targetIndex;
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", cmd_arg, timeout);
                if (response == null) { return false; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    //re-login
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => DeleteIscsiTarget(targetIndex, DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("result");
                int result = Int32.Parse(reader.ReadString());
                if (result < 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// This method return service binding infomation.
        /// The initial version of own content will contains tagRact, tagService, tagServiceAvailability.
        /// tagService return a bit array of service binding information. (ex:011111 => "Mircosoft Networking", "NFS Service", "FTP Service", "iSCSI Service", "TFTP Service", "NAS Web Management Interface")  
        /// tagServiceAvailability return a bit array of interface list. (ex: 11100 => Eth0, Eth1, Eth2 are assigned a iSCSI role.)
        /// Now, QVSC use tagService, tagServiceAvailability to know the status of iSCSI service.
        /// Then update interface information I.E. NetworkInterface class.
        /// </summary>
        /// <returns></returns>
        public override StructServiceBindingInfo GetServiceBindingInfo(int timeout = DEFAULT_TIMEOUT)
        {
            // The reply is loaded into an XmlDocument and copied into an XDocument so the XPath
            // extension methods on XElement can be used.
            StructServiceBindingInfo serviceBindingInfo = new StructServiceBindingInfo();

            HttpWebResponse response = null;
            XmlDocument dom = new XmlDocument();
            XDocument ownContentTmp = null;
            
            try
            {
                string postData = String.Format("act=load_cfg");
                response = NasUtil.GetResponseByPost(this._nas, "/cgi-bin/sys/servicebindingrequest.cgi", "subfunc=service_binding", postData, timeout);
                if (response == null) 
                { 
                    return null; 
                }
                dom.Load(response.GetResponseStream());
                ownContentTmp = XDocument.Load(dom.CreateNavigator().ReadSubtree());

                XElement xElementTmp = null;
                // A reply with no authPassed element at all returns null without a re-login; a
                // value other than "1" leads to one login and a re-run.
                xElementTmp = ownContentTmp.Root.XPathSelectElement("/QDocRoot/authPassed");
                if (xElementTmp == null)
                { 
                    return null;
                }

                // re-login
                if (xElementTmp.Value != "1")
                {
                    response.Close();
                    response = null;

                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                       return Retry(() => this.GetServiceBindingInfo(DEFAULT_TIMEOUT));
                    }

                    return null;
                }

                xElementTmp = ownContentTmp.Root.XPathSelectElement("/QDocRoot");

                // interface counts
                var tagEthnetCollection = from el in xElementTmp.Elements("tagEthnet")
                                          select el;
                // Each tagEthnet element is one interface name. Their count sets the width of
                // every bit string below, and their order defines the interface index that
                // _getServiceBindingInterfaceIdx returns.
                int interfaceCount = 0;

                var interfaceNameTmp = new List<string>();

                foreach (XElement tmpTagEthnet in tagEthnetCollection)
                {
                    interfaceNameTmp.Add(tmpTagEthnet.Value);
                    ++interfaceCount;
                }
                serviceBindingInfo.interfaceNameList = interfaceNameTmp;

                var allElements = from el in xElementTmp.Elements("tagService")
                                            select el;
                var availabilityElements = from el in xElementTmp.Elements("tagServiceAvailability")
                                      select el;

                var serviceBindingList = new List<StructServiceBinding>();

                // The n-th tagService is paired with the n-th tagServiceAvailability and named by
                // the n-th entry of serviceArray, which holds 11 names. A reply with more
                // tagService elements than that, or with fewer availability elements, throws and
                // the method returns null.
                for (int maxLoop = 0; maxLoop < allElements.Count(); maxLoop++)
                {
                    var structServiceBinding = new StructServiceBinding();
                    structServiceBinding.serviceName = this.serviceArray[maxLoop];

                    XElement tmpXE = allElements.ElementAt(maxLoop);
                    
                    int tmpXEValue = int.Parse(tmpXE.Value);
                    int availabilityValue = int.Parse(availabilityElements.ElementAt(maxLoop).Value);
                    
                    // Both numbers become binary strings, padded to the interface count and
                    // reversed so that index 0 is the lowest bit. An interface is valid when its
                    // availability bit is 1 and its bit in 511 minus the tag value is 0. With four
                    // interfaces, availability 7 gives "0111", reversed "1110". Tag value 503
                    // gives 511 - 503 = 8, "1000", reversed "0001". So interfaces 0 to 2 are valid
                    // and 3 is not.
                    int serviceAvailability = 511 - tmpXEValue;
                    char[] interfaceExistArray = Convert.ToString(availabilityValue, 2).PadLeft(interfaceCount, '0').ToCharArray();
                    char[] interfaceBindingArray = Convert.ToString(serviceAvailability, 2).PadLeft(interfaceCount, '0').ToCharArray();

                    Array.Reverse(interfaceBindingArray);
                    Array.Reverse(interfaceExistArray);
                    var validInterfaceList = new List<Boolean>();

                    // PadLeft never shortens a string, so when a number has more bits than there
                    // are interfaces, the loop reads only the lowest interfaceCount bits after the
                    // reverse.
                    for (int i = 0; i < interfaceCount; i++)
                    {
                        bool isBound = (interfaceBindingArray[i] == '0');
                        bool isExist = (interfaceExistArray[i] == '1');
                        bool isValid = isBound && isExist;
                        validInterfaceList.Add(isValid);
                    }

                    structServiceBinding.interfaceEnableList = validInterfaceList;
                    serviceBindingList.Add(structServiceBinding);
                }
                serviceBindingInfo.serviceBindingList = serviceBindingList;

                // service binding enable
                xElementTmp = ownContentTmp.Root.XPathSelectElement("/QDocRoot/tagEnableServBind");
                // A missing tagEnableServBind element throws inside the try and yields null. Only
                // "1" turns binding on; when it is off, _getServiceBindingCode treats every listed
                // port as serving both iSCSI and NFS.
                serviceBindingInfo.serviceBindingEnable = (xElementTmp.Value == "1") ? true : false;

                return serviceBindingInfo;
            }
            catch (Exception)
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
        /// 編輯iSCSI Target狀態 => 啟用、禁用。
        /// </summary>
        /// <param name="targetAlias"></param>
        /// <param name="targetName"></param>
        /// <param name="targetIndex"></param>
        /// <param name="targetEnable"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool EditIscsiTargetStatus(string targetAlias, string targetName, int targetIndex, bool targetEnable, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // Enabling sends targetStatus 0 and disabling sends -1, and both digests are sent
                // as 1. Only a result of exactly 0 counts as success, whereas the create and
                // delete calls accept any non-negative result.
                int targetStatus = ((targetEnable) ? 0 : -1);
                string postData = string.Format("bTargetDataDigest=1&bTargetHeaderDigest=1&targetAlias={0}&targetIndex={1}&targetName={2}&targetStatus={3}", targetAlias, targetIndex, targetName, targetStatus);
                string cmdArgs = "func=edit_target";
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", cmdArgs, postData, timeout);
                if (response == null) { return false; }
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => EditIscsiTargetStatus(targetAlias, targetName, targetIndex, targetEnable, timeout));
                    }

                    return false;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();
                if (int.Parse(result) != 0)
                {
                    return false;
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        public override bool GetNasLimitation(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=model_get_limitation", timeout);
                if (response == null) { return false; }

                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetNasLimitation(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("MAX_VOLUME_SIZE");
                string sTmp = reader.ReadString();
                // The byte count from ConvertCapacityString is divided by UnitUtil.GB, so
                // MaxVolumeSize is kept in gigabytes, the same unit CreateNfsShareOnPool takes.
                _nas.MaxVolumeSize = NasUtil.ConvertCapacityString(sTmp) / UnitUtil.GB;

                reader.ReadToFollowing("FILE_BASED_SUPPORT");
                string fileBasedSupport = reader.ReadString();
                // Any value other than "1", including empty text, is stored as "0" before
                // conversion. isFlexibleVolumeSupport is then set to true whatever the reply says.
                if (fileBasedSupport != "1")
                {
                    fileBasedSupport = "0";
                }
                _nas.FileBasedSupport = NasUtil.ConvertBoolString(fileBasedSupport);

                //為4.0 NAS對應的部分，另立method。
                _nas.isFlexibleVolumeSupport = true;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        #region Access Right of Host List
        /// <summary>
        /// Registers an IPv4 address as a host whose name, description and address are all that
        /// same string. Both "0" and "-2" count as success, and no authPassed check is made.
        /// SetNfsAcl calls this for each allowed IP that GetHostList does not already list.
        /// </summary>
        public bool CreateHost(string ipaddr_v4, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                string postData = string.Format("name={0}&descript={0}&ipaddr_v4={0}", ipaddr_v4);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/accessrights/accessrightsRequest.cgi", "&module=hosts&func=apply_addhost", postData, timeout);
                if (response == null) { return false; }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("result");
                string result = reader.ReadString();
                if ((result == "0") || (result == "-2"))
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
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// Deletes the host entry whose host_name is the given address. Success is read from an
        /// authorized element equal to "1", not from a result code.
        /// </summary>
        public bool DelAccessRight(string ipaddr_v4, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                string postData = string.Format("host_name={0}", ipaddr_v4);
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/accessrights/accessrightsRequest.cgi", "&module=hosts&func=apply_delhost", postData, timeout);
                if (response == null) { return false; }
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authorized");
                string authorized = reader.ReadString();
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
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }

        /// <summary>
        /// Builds a new host list from the NAS on each call and does not store it on _nas.
        /// SetNfsAcl and DeleteNfsAcl compare its name fields with IP strings.
        /// </summary>
        public List<StructHostInfo> GetHostList (bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            List<StructHostInfo> hostList = new List<StructHostInfo>();
            try
            {
                string postData = String.Format("module=hosts&func=get_hostlist");
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/accessrights/accessrightsRequest.cgi", postData, timeout);
                if (response == null) 
                { 
                    return null; 
                }
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("authPassed");
                string authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;

                    //re-login
                    if (!_retrying && this.Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetHostList(cacheUsed, timeout));
                    }

                    return null;
                }

                reader.ReadToFollowing("content");
                XmlReader subReader = reader.ReadSubtree();

                string ipv4, ipv6, netname;
                while (subReader.ReadToFollowing("host")) 
                {
                    StructHostInfo tmpHostInfo = new StructHostInfo();

                    // index and hostid go through int.Parse, and name and descript must follow as
                    // siblings in that order. os, iqns and netaddrs are found anywhere later in
                    // the document by ReadToFollowing.
                    subReader.ReadToFollowing("index");
                    tmpHostInfo.index = int.Parse(subReader.ReadString());

                    subReader.ReadToNextSibling("hostid");
                    tmpHostInfo.hostId = int.Parse(subReader.ReadString());

                    subReader.ReadToNextSibling("name");
                    tmpHostInfo.name = subReader.ReadString();

                    subReader.ReadToNextSibling("descript");
                    tmpHostInfo.descript = subReader.ReadString();

                    subReader.ReadToFollowing("os");
                    tmpHostInfo.os = subReader.ReadString();

                    subReader.ReadToFollowing("iqns");
                    XmlReader subReader2 = subReader.ReadSubtree();
                    tmpHostInfo.iqns = new List<string>();
                    while (subReader2.ReadToFollowing("iqn"))
                    {
                        tmpHostInfo.iqns.Add(subReader2.ReadString());
                    }

                    subReader.ReadToFollowing("netaddrs");
                    tmpHostInfo.ipv4 = new List<string>();
                    tmpHostInfo.ipv6 = new List<string>();
                    tmpHostInfo.netname = new List<string>();
                    XmlReader subReader3 = subReader.ReadSubtree();
                    // netaddrs may hold any mix of ipv4, ipv6 and netname elements. Each goes to
                    // its own list in arrival order, so the three lists need not have the same
                    // length.
                    while (subReader3.Read())
                    {
                        if (subReader3.NodeType.Equals(XmlNodeType.Element))
                        {
                            switch (subReader3.Name)
                            {
                                case "ipv4":
                                    ipv4 = subReader3.ReadString();
                                    tmpHostInfo.ipv4.Add(ipv4);
                                    break;
                                case "ipv6":
                                    ipv6 = subReader3.ReadString();
                                    tmpHostInfo.ipv6.Add(ipv6);
                                    break;
                                case "netname":
                                    netname = subReader3.ReadString();
                                    tmpHostInfo.netname.Add(netname);
                                    break;
                            }
                        }
                    }
                    hostList.Add(tmpHostInfo);
                }
                subReader.Close();

                return hostList;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (reader != null) { reader.Close(); }
                if (response != null) { response.Close(); }
            }
        }
        #endregion

        /// <summary>
        /// Controller names kept as plain strings. GetNetworkInfo assigns SCB to interfaces in slot
        /// 1.
        /// </summary>
        public class ControllerName
        {
            public static string SCA = "SCA";
            public static string SCB = "SCB";
        }
    }
}
