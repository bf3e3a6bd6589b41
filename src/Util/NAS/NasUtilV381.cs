/*
 * Drives a storage device through its CGI endpoints over HTTP. Each method sends one or more
 * requests through NasUtil's GET and POST helpers and walks the XML reply. It either fills fields
 * and lists on the shared Nas object (_nas) or reports whether a change was accepted. Every reply
 * is checked for authentication. On rejection the response is closed, Login gets a new SessionID,
 * and the same method runs once more inside Retry, whose thread-static flag blocks a second
 * re-login. ACL and LUN work uses lists that GetIscsiInfo loads, and GetSharesInfo, GetLunList and
 * GetVolsInfo keep caches on _nas.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;

using ZENRATEC.VSClient.Util.Unit;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// Subclass of NasUtilBasic whose overrides speak this device's CGI requests. Apart from the
    /// service-name table and the per-thread retry flag it keeps no state of its own, so everything
    /// it learns is written to the Nas handed to the constructor.
    /// </summary>
    class NasUtilV381 : NasUtilBasic
    {
        /// <summary>
        /// Names given by position to the tagService elements that GetServiceBindingInfo reads: the
        /// first element gets entry 0, the second entry 1, and so on. _getServiceBindingCode finds
        /// services by the exact strings "iSCSI Service" and "NFS Service", so the order here and
        /// those two spellings decide which port flags an interface gets. A reply with more than 15
        /// tagService elements makes the indexing throw, and GetServiceBindingInfo then returns
        /// null.
        /// </summary>
        protected String[] arrayServiceName = new string[]
            {
                "Mircosoft Networking",         // 0
                "Apple Networking",             // 1
                "NFS Service",                  // 2
                "FTP Service",                  // 3
                "iSCSI Service",                // 4
                "TFTP Service",                 // 5
                "NAS Web Management Interface", // 6
                "SSH Service",                  // 7
                "Telnet Service",               // 8
                "SNMP",                         // 9
                "Web Server",                   // 10
                "Phone Home",                   // 11
                "MySQL Server",                 // 12
                "RTRR Server",                  // 13
                "Rsync Server",                 // 14
            };

        /// <summary>
        /// Passes the device object to NasUtilBasic; every method below reads and writes that
        /// object through _nas.
        /// </summary>
        public NasUtilV381(Nas nas):base(nas){ }

        /// <summary>
        /// True on this thread while a request is made again after a re-login (see Retry).
        /// </summary>
        [ThreadStatic]
        protected static bool _retrying;

        /// <summary>
        /// Makes a request once more after a re-login. A request refused again inside it does not
        /// log in and retry again, so a device that keeps refusing ends with the request's failure.
        /// </summary>
        protected T Retry<T>(Func<T> request)
        {
            // Raised before the call so that any authorization check reached inside request sees
            // the flag and returns its failure value instead of calling Login again. Because the
            // field is [ThreadStatic], a retry on one thread does not block re-login on another
            // thread sharing this object.
            _retrying = true;
            try
            {
                return request();
            }
            finally
            {
                // Cleared in finally so an exception thrown by request does not leave this thread
                // unable to re-login on later calls. Every caller here enters Retry only after
                // checking that the flag is false, so resetting to false rather than to an earlier
                // value is enough.
                _retrying = false;
            }
        }

        /// <summary>
        /// Returns true only when the reply comes back over the same scheme as _nas.ProtocolType
        /// and authPassed is "1"; the authSid text is then stored in _nas.SessionID. _errorCode is
        /// -1 after a credential rejection and 0 after every other outcome, including network and
        /// parsing failures, which the catch turns into false.
        /// </summary>
        public override bool Login(int timeout = DEFAULT_TIMEOUT)
        {
            // Reset first so a -1 left by an earlier failed login does not survive a later attempt
            // that fails for another reason.
            _errorCode = 0;
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // Credentials go in the query string of a GET made without a session id.
                // EscapeDataString keeps reserved characters from splitting the query; for
                // example, a password "a&b=c" is sent as "a%26b%3Dc".
                response = NasUtil.GetResponseByGetWithoutSessionID(_nas,
                    "/cgi-bin/authLogin.cgi",
                    "user=" + Uri.EscapeDataString(_nas.Username) + "&pwd=" + Uri.EscapeDataString(_nas.Password) + "&serviceKey=1",
                    timeout);

                // A null response from the helper is reported as false, with _errorCode left at 0.
                if (response == null)
                {
                    return false;
                }

                //check protocol
                PROTOCOL_TYPE protocolType = (PROTOCOL_TYPE)Enum.Parse(typeof(PROTOCOL_TYPE), response.ResponseUri.Scheme.ToUpper());
                // ResponseUri is the address that finally answered. A reply that ends on a
                // different scheme than the one configured on _nas, for example after a redirect,
                // fails the login. A scheme that is not a PROTOCOL_TYPE name makes Enum.Parse
                // throw, which also ends in false.
                if (protocolType != _nas.ProtocolType)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                // ReadToFollowing only moves forward, so authPassed must come before authSid in
                // the reply. The status is compared as text, and any value other than "1" counts
                // as a credential rejection.
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    // -1 is the only nonzero code set here, and it marks a rejected user name or
                    // password specifically.
                    _errorCode = -1;
                    return false;
                }

                // Get Session ID
                reader.ReadToFollowing("authSid");
                // The new session id replaces the previous one on the shared Nas. true is returned
                // without checking that an authSid element was present.
                _nas.SessionID = reader.ReadString();
                return true;
            }
            catch
            {
                // Network errors, XML errors and Enum.Parse failures all end here as false, with
                // _errorCode still 0.
                return false;
            }
            finally
            {
                // Each resource is closed only if it was created; the reader is closed before the
                // response whose stream it reads.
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

        /// <summary>
        /// Get the system information
        /// </summary>
        /// <returns>need to used Nas, to check the network constructure</returns>
        public override bool GetSystemInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // The reader cannot go back, so the code expects authPassed to come before the
                // device fields in the sysinfo reply.
                response = NasUtil.GetResponseByGet(_nas,
                    "/cgi-bin/management/manaRequest.cgi",
                    "subfunc=sysinfo",
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    // The response is closed and nulled before Login. This releases its connection
                    // before new requests are made and keeps finally from closing it a second
                    // time; the reader stays open until finally.
                    response.Close();
                    response = null;
                    // Re-login happens only outside a retry. If the repeated call is refused
                    // again, _retrying is true, this branch returns false, and the recursion stops
                    // after one extra attempt.
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        // The repeated call uses DEFAULT_TIMEOUT, not the caller's timeout, and
                        // its result becomes this call's result.
                        return Retry(() => GetSystemInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // Get System Information
                reader.ReadToFollowing("displayModelName");
                _nas.ModelName = reader.ReadString();
                reader.ReadToFollowing("firmware");
                // Searching for firmware first makes version the element that follows firmware,
                // not an earlier element with the same name.
                reader.ReadToFollowing("version");
                _nas.FwVersion = reader.ReadString();
                reader.ReadToFollowing("hostname");
                _nas.Hostname = reader.ReadString();

                reader.ReadToFollowing("eth_mac1");
                // The MAC address is read before serial_number because the reader cannot return to
                // it. It is kept only as a fallback identifier.
                string address = reader.ReadString();
                reader.ReadToFollowing("serial_number");
                _nas.SerialNumber = reader.ReadString();
                // An empty serial number or the text "--" is replaced by the eth_mac1 value.
                // SerialNumber therefore keeps one of those two values only if eth_mac1 itself
                // holds it.
                if ((_nas.SerialNumber.Length == 0) || (_nas.SerialNumber == "--"))
                {
                    _nas.SerialNumber = address;
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception, including a failed stream read, leaves the fields already
                // assigned on _nas in place and returns false.
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Getting NAS network status
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool GetNetInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // netinfo repeats the model, firmware version and host name that sysinfo also
                // gives, then adds the NFS and iSCSI service switches. Calling either method
                // refreshes those three fields.
                response = NasUtil.GetResponseByGet(_nas,
                   "/cgi-bin/management/manaRequest.cgi",
                   "subfunc=netinfo",
                   timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetNetInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("displayModelName");
                _nas.ModelName = reader.ReadString();
                reader.ReadToFollowing("firmware");
                reader.ReadToFollowing("version");
                _nas.FwVersion = reader.ReadString();
                reader.ReadToFollowing("hostname");
                _nas.Hostname = reader.ReadString();

                // Get NFS access right
                reader.ReadToFollowing("nfsEnabled");
                // nfsEnabled must come after hostname in the reply. Its text is turned into a bool
                // by NasUtil.ConvertBoolString.
                _nas.NfsProtocolEnabled = NasUtil.ConvertBoolString(reader.ReadString());

                // Get iSCSI service enable or not
                reader.ReadToFollowing("bServiceEnable");
                // The first bServiceEnable found after nfsEnabled decides IscsiProtocolEnabled. An
                // element of that name earlier in the reply has already been passed by the reader.
                _nas.IscsiProtocolEnabled = NasUtil.ConvertBoolString(reader.ReadString());

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Get the free capacity alert
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool GetFreeCapacityAlertInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // The hardware settings come from sysRequest.cgi, and only the free-space alert
                // part of the reply is read.
                response = NasUtil.GetResponseByGet(_nas, "/cgi-bin/sys/sysRequest.cgi", "subfunc=hardware", timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetFreeCapacityAlertInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                #region Free Capacity Alert
                // The enable element used is the first one after freesizeAlert, so an enable
                // belonging to an earlier section is not picked up.
                reader.ReadToFollowing("freesizeAlert");
                reader.ReadToFollowing("enable");
                // Any text other than "1" means the alert is off, stored as 0. GetNasStatus
                // compares pool free space only when this value is above 0.
                if (reader.ReadString() != "1")
                {
                    _nas.FreeCapacityAlert = 0;
                }
                else
                {
                    try
                    {
                        reader.ReadToFollowing("size");
                        // size is scaled by UnitUtil.MB, so "500" becomes 500 * UnitUtil.MB. An
                        // empty, negative or non-numeric size makes UInt64.Parse throw; the inner
                        // catch turns that into 0 and the method still returns true.
                        _nas.FreeCapacityAlert = UInt64.Parse(reader.ReadString()) * UnitUtil.MB;
                    }
                    catch
                    {
                        _nas.FreeCapacityAlert = 0;
                    }
                }
                #endregion
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        ///  Get the NAS max volume Size, File-Based, Flexible Volume support
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Boolean GetNasLimitation(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // The values are fixed rather than read from the device: no request is sent, timeout
            // is unused, and the result is always true.
            _nas.MaxVolumeSize = 32768;
            _nas.FileBasedSupport = true;
            _nas.isFlexibleVolumeSupport = false;
            return true;
        }

        /// <summary>
        /// Get the Firmware status from URL
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Boolean GetFwStatus(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // UpToDate is set before any request. A failure that ends this call, such as a null
            // response, an unrecovered session rejection or an exception, therefore leaves FwState
            // as UpToDate rather than an older value.
            _nas.FwState = NasUtil.NAS_FW_STATE.UpToDate;

            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                response = NasUtil.GetResponseByGet(_nas,
                    "/cgi-bin/sys/sysRequest.cgi",
                    "subfunc=firm_update",
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetFwStatus(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // Get firmware version information
                reader.ReadToFollowing("newVersion");
                // "error" maps to NoInfo and "none" to UpToDate. Any other text, including an
                // empty string or a version string, is taken as a newer firmware being available.
                switch (reader.ReadString())
                {
                    case "error":
                        _nas.FwState = NasUtil.NAS_FW_STATE.NoInfo;
                        break;
                    case "none":
                        _nas.FwState = NasUtil.NAS_FW_STATE.UpToDate;
                        break;
                    default:
                        _nas.FwState = NasUtil.NAS_FW_STATE.NewAvailable;
                        break;
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Get the network setting information
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Boolean GetNetworkInfo(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // The net_setting reply has one IPInfo element per interface after its func and
                // ownContent elements. The reader passes both on its way to the first IPInfo.
                response = NasUtil.GetResponseByGet(_nas,
                    "/cgi-bin/sys/sysRequest.cgi",
                    "subfunc=net_setting",
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetNetworkInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }


                // Skip tagFuncParametr 
                reader.ReadToFollowing("func");
                reader.ReadToFollowing("ownContent");
                reader.ReadToFollowing("IPInfo");

                // The list is built locally and placed on _nas only after every interface has been
                // parsed and trunk status filled in, so a failure part-way keeps the previous
                // NetworkInterfaceList.
                List<NetworkInterface> ips = new List<NetworkInterface>();
                // The do-while reads the first IPInfo without checking that one was found. If
                // interfaceId is missing, int.Parse throws and the method returns false.
                do
                {
                    // Each interface is read through a subtree reader bounded by its IPInfo
                    // element. A missing tag inside one interface therefore cannot make the search
                    // run into the next interface's values.
                    XmlReader subSubReader = reader.ReadSubtree();
                    NetworkInterface interfaceIp = new NetworkInterface();
                    //interfaceId
                    subSubReader.ReadToFollowing("interfaceId");
                    // interfaceId must be an integer; anything else aborts the whole call through
                    // the outer catch.
                    interfaceIp.InterfaceId = int.Parse(subSubReader.ReadString());
                    //interfaceName
                    subSubReader.ReadToFollowing("interfaceName");
                    interfaceIp.InterfaceName = subSubReader.ReadString();
                    //interfaceMember
                    subSubReader.ReadToFollowing("interfaceMember");
                    interfaceIp.interfaceMember = subSubReader.ReadString();
                    //bondingType
                    subSubReader.ReadToFollowing("bondingType");
                    // bondingType is converted by the base-class helper. fillInTrunkPortStatus
                    // treats any nonzero value as a bonded interface, while GetNasStatus looks
                    // only at the value 1.
                    interfaceIp.bondingType = _bondingTypeStrToInt(subSubReader.ReadString());
                    //controllerName
                    interfaceIp.InterfaceSlotID = 0;
                    //InterfaceArea
                    interfaceIp.IsDataPort = true;
                    // VlanID
                    interfaceIp.vlanId = 0;
                    //ipType
                    subSubReader.ReadToFollowing("IPType");
                    // InterfaceSlotID, IsDataPort and vlanId above are set to fixed values; the
                    // reply is not read for them. Only the exact IPType text "static" marks the
                    // address as fixed, and every other value gives false.
                    String isFixed = subSubReader.ReadString();
                    interfaceIp.IsFixed = (isFixed == "static") ? true : false;
                    //ip1
                    subSubReader.ReadToFollowing("IP1");
                    string ip1 = subSubReader.ReadString();
                    //ip2
                    subSubReader.ReadToFollowing("IP2");
                    string ip2 = subSubReader.ReadString();
                    //ip3
                    subSubReader.ReadToFollowing("IP3");
                    string ip3 = subSubReader.ReadString();
                    //ip4
                    subSubReader.ReadToFollowing("IP4");
                    string ip4 = subSubReader.ReadString();
                    interfaceIp.IpV4 = ip1 + "." + ip2 + "." + ip3 + "." + ip4;

                    // Previously we have to find network type (Link aggregation, Failover) to decide
                    // this interface is up or not, but the result is related to many other factors.
                    // So instead, we can read value from TAG <status> directly.
                    subSubReader.ReadToFollowing("status");
                    // Only "1" counts as up. This Status also feeds trunkPortStatus for interfaces
                    // without bonding.
                    interfaceIp.Status = ("1" == subSubReader.ReadString()) ? true : false;

                    // the value of this tag is always empty [from NAS]
                    subSubReader.ReadToFollowing("macAddress");
                    // The macAddress text is read and dropped, so no MAC is stored on the
                    // interface.
                    subSubReader.ReadString();

                    interfaceIp.ControllerName = "";
                    ips.Add(interfaceIp);
                    // Closing the subtree reader leaves the outer reader on this IPInfo's end tag.
                    // The helper call that follows moves it on, and the loop continues while the
                    // element reached is another IPInfo.
                    subSubReader.Close();

                    /*
                     * This block is responsible for
                     * 1. moving reader to next sibling <IPInfo></IPInfo> tag element.
                     * 2. Checking the closing tag when there is no sibling <IPInfo></IPInfo>.
                     * This helps while-loop have chance to break when it finishes.
                     */
                    xmlReaderMoveToNextElement(reader);

                }
                while (reader.Name.Equals("IPInfo"));

                // Runs after the whole list is known, because whether any interface is bonded
                // decides between the simple path and the per-NIC path. For bonded replies it
                // issues one more sysinfo request.
                fillInTrunkPortStatus(ips);

                // Published before the service binding step because _fillInServiceBindingInfo
                // walks _nas.NetworkInterfaceList, not the local list. If binding data cannot be
                // read, the port flags stay as the new objects were created and the method still
                // returns true.
                _nas.NetworkInterfaceList = ips;

                //get Service bandwidth binding information
                _updateServiceBindingInfo();

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Get NAS Status
        /// First, get all information about NAS
        /// Second, get Volume Status, and Card Status (If IP is not eth0, eth1, ...etc, then this IP is not added before)
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns>Unknow, if get wrong; other: Ok, Warning, Error</returns>
        public override NasUtil.NAS_STATUS GetNasStatus(Nas nas, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // Status Unknown, Unknow state will cause the nas grid to hide NAS instance.
            NasUtil.NAS_STATUS nasStatus = NasUtil.NAS_STATUS.Unknow;

            // GetBasicInfo is the refresh step; if it fails, Unknow is returned before any pool or
            // interface is examined. The loops below read the lists of the nas argument, not those
            // of _nas.
            bool gotBasicInfo = this.GetBasicInfo(NasUtil.DEFAULT_TIMEOUT);
            if (!gotBasicInfo)
            {
                return nasStatus;
            }

            NasUtil.NAS_STATUS tempStatus;

            ///getNasStatus return Status Warning and Error
            foreach (StoragePool pool in nas.StoragePoolList)
            {// the return of cgi's volume status can be (Unmounted, Degrade/Unmounted, Ready/Ready, Degraded) 
                // Each pool starts from its own Status, which only the capacity check below can
                // raise.
                tempStatus = pool.Status;

                if (nas.FreeCapacityAlert > 0)
                {
                    // The low-space override applies only when the pool's status compares below
                    // Unknow or equals Warning, and its FreeCapacity is under the configured
                    // alert. Other statuses pass through unchanged.
                    if ((pool.Status < NasUtil.NAS_STATUS.Unknow
                     || pool.Status == NasUtil.NAS_STATUS.Warning)
                        && pool.FreeCapacity < nas.FreeCapacityAlert)
                    {
                        tempStatus = NasUtil.NAS_STATUS.Warning;
                    }
                }

                // NasUtil.NAS_STATUS order: Unknow < OK < Warning < Error
                if (tempStatus > nasStatus)
                {
                    nasStatus = tempStatus;
                }

                // getNasStatus return Status Warning and Error
                if (pool.RaidStatus > nasStatus)
                {
                    // RAID status is folded in the same way, so the result is the highest of every
                    // pool's status, capacity warning and RAID status. For example, a pool at
                    // Warning with RaidStatus Error yields Error.
                    nasStatus = pool.RaidStatus;
                }
            }

            // Invalid Configuration   
            if ( nas.StoragePoolList.Count == 0)
            {
                // With no pools the loop leaves Unknow in place. Warning replaces it, so a device
                // without pools does not end with Unknow.
                nasStatus = NasUtil.NAS_STATUS.Warning;
            }
            
            NasUtil.NAS_STATUS newStatus = NasUtil.NAS_STATUS.Unknow;
            // Interfaces are checked after pools. Any interface with bondingType 1 and
            // trunkPortStatus 0 raises the result to at least Warning; this step never lowers a
            // worse pool result such as Error.
            foreach (NetworkInterface ip in nas.NetworkInterfaceList)
            {
                if (ip.bondingType == 1 && ip.trunkPortStatus == 0)
                {
                    newStatus = NasUtil.NAS_STATUS.Warning;
                }
            }
            if (newStatus > nasStatus)
            {
                nasStatus = newStatus;
            }         
            
            return nasStatus;
        }

	    #region REST API Basic Functions

        /// <summary>
        /// A null result from GetServiceBindingInfo (failed request, rejected session or parse
        /// error) skips the fill step. Each interface's port flags are then left as they were.
        /// </summary>
        protected void _updateServiceBindingInfo()
        {
            StructServiceBindingInfo sbi = GetServiceBindingInfo(NasUtil.DEFAULT_TIMEOUT);
            if (sbi != null)
            {
                _fillInServiceBindingInfo(sbi);
            }
        }

        // use NIC index array, iSCSI port bandwidth array, NFS port bandwidth array, interface binding array
        protected void _fillInServiceBindingInfo(StructServiceBindingInfo serviceBindingInfo)
        {
            // For each interface, the name gives a position in the device's tagEthnet list, the
            // position gives a code from 0 to 3, and the code sets the two port flags. Example: an
            // interface at position 1, with binding on, iSCSI enabled there and NFS not, gets code
            // 1 and becomes an iSCSI port only.
            int nifIdx;
            int serviceBindingCode;
            foreach (NetworkInterface nif in _nas.NetworkInterfaceList)
            {
                nifIdx = _getServiceBindingInterfaceIdx(nif.InterfaceName, serviceBindingInfo);
                serviceBindingCode = _getServiceBindingCode(nifIdx, serviceBindingInfo);

                // Code 0 (interface not in the binding list, or any lookup error) leaves both
                // flags false. Code 3, which _getServiceBindingCode returns when binding is
                // switched off, makes the interface both an iSCSI and an NFS port.
                switch (serviceBindingCode)
                {
                    case 1: // iSCSI only
                        nif.IsiSCSIPort = true;
                        nif.IsNfsPort = false;
                        break;
                    case 2: // NFS only
                        nif.IsiSCSIPort = false;
                        nif.IsNfsPort = true;
                        break;
                    case 3: // both
                        nif.IsiSCSIPort = true;
                        nif.IsNfsPort = true;
                        break;
                    default: // neither, including service binding factor-off case
                        nif.IsiSCSIPort = false;
                        nif.IsNfsPort = false;
                        break;
                }
            }
        }

        private int _getServiceBindingInterfaceIdx(string interfaceName, StructServiceBindingInfo serviceBindingInfo)
        {
            int serviceBindingInterfaceIdx;

            // Name matching is exact and case-sensitive. IndexOf returns the first occurrence, so
            // duplicate names in the reply resolve to the first position; an unknown name gives
            // -1.
            foreach (string nameOfNif in serviceBindingInfo.interfaceNameList)
            {
                if (interfaceName.Equals(nameOfNif))
                {
                    serviceBindingInterfaceIdx = serviceBindingInfo.interfaceNameList.IndexOf(nameOfNif);
                    return serviceBindingInterfaceIdx;
                }
            }

            return -1;
        }


        /*
         * @serviceBindingCode:
         *      0 : iSCSI port & NFS port are unspecified, <all ports are good for choosing>
         *      1 : iSCSI port specified, <only NFS port is good for choosing>
         *      2 : NFS port specified, <only iSCSI port is good for choosing>
         *      3 : iSCSI port & NFS port specified, <no port is good for choosing>
         */
        private int _getServiceBindingCode(int nifIdx, StructServiceBindingInfo serviceBindingInfo)
        {
            // Worked case with binding on: an iSCSI entry enabled at nifIdx adds 1 and an NFS
            // entry adds 2. Both enabled give 3, and only NFS gives 2. Other services in the list
            // are ignored because only those two names are tested.
            try
            {
                // nifIdx < 0 means not found interface
                if (nifIdx < 0)
                {
                    return 0;
                }
                // Service Binding checkbox is off
                if (!serviceBindingInfo.serviceBindingEnable)
                {
                    return 3;
                }
                // Service Binding checkbox is on
                int serviceBindingCode = 0;
                foreach (StructServiceBinding sb in serviceBindingInfo.serviceBindingList)
                {
                    if (sb.serviceName.Equals("iSCSI Service"))
                    {
                        if (sb.interfaceEnableList[nifIdx])
                        {
                            serviceBindingCode += 1;
                        }
                    }
                    if (sb.serviceName.Equals("NFS Service"))
                    {
                        if (sb.interfaceEnableList[nifIdx])
                        {
                            serviceBindingCode += 2;
                        }
                    }
                }
                return serviceBindingCode;
            }
            catch (Exception)
            {
                // An index beyond a service's interfaceEnableList, or a null list, lands here and
                // is treated as code 0.
                return 0;
            }
        }

        /// <summary>
        /// Get Service Binding Information
        /// 1. NIC array.
        /// 2. iSCSI port bandwidth array
        /// 3. NFS port bandwidth array
        /// 4. is service binding enabled
        /// </summary>
        public override StructServiceBindingInfo GetServiceBindingInfo(int timeout = DEFAULT_TIMEOUT)
        {
            // Unlike the other readers, this one loads the whole reply and queries it with XPath.
            // Order inside QDocRoot matters only for the tagEthnet and tagService lists, whose
            // positions carry meaning.
            StructServiceBindingInfo ssbl = new StructServiceBindingInfo();

            HttpWebResponse response = null;
            XmlDocument xd = new XmlDocument();
            XDocument doc = null;

            try
            {
                // The action goes in the POST body, while subfunc goes in the query string.
                String postData = String.Format("act=load_cfg");

                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/sys/servicebindingrequest.cgi",
                    "subfunc=service_binding",
                    postData,
                    timeout);

                if (response == null)
                {
                    return null;
                }

                // The reply is parsed into an XmlDocument and converted through its navigator into
                // an XDocument, so XPathSelectElement can be used on it.
                xd.Load(response.GetResponseStream());
                doc = XDocument.Load(xd.CreateNavigator().ReadSubtree());

                XElement xElement = null;

                // Check the login result
                xElement = doc.Root.XPathSelectElement("/QDocRoot/authPassed");
                // A reply without authPassed under QDocRoot gives null at once, with no re-login.
                // Only a present value other than "1" leads to the re-login path.
                if (xElement == null)
                {
                    return null;
                }

                if (xElement.Value != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetServiceBindingInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return null;
                }

                // parse Service Binding Information
                xElement = doc.Root.XPathSelectElement("/QDocRoot");

                // The tagEthnet children of QDocRoot are the interfaces. Their order fixes each
                // interface's position, which is both the bit position used below and the index
                // _getServiceBindingInterfaceIdx returns.
                IEnumerable<XElement> ethElements =
                    from el in xElement.Elements("tagEthnet")
                    select el;

                // The counter equals the number of tagEthnet elements and sets the length of every
                // service's interfaceEnableList.
                int interfaceEnableListSize = 0;
                int serviceCounter = 0;
                List<String> interfaceNameList = new List<string>();

                foreach (XElement ethElement in ethElements)
                {
                    interfaceNameList.Add(ethElement.Value);
                    interfaceEnableListSize++;
                }

                ssbl.interfaceNameList = interfaceNameList;

                IEnumerable<XElement> serviceElements =
                    from el in xElement.Elements("tagService")
                    select el;

                // Get the Service Binding List
                List<StructServiceBinding> serviceBindingList = new List<StructServiceBinding>();

                foreach (XElement service in serviceElements)
                {
                    StructServiceBinding sb = new StructServiceBinding();
                    // Service names come from arrayServiceName by position, not from the reply.
                    sb.serviceName = arrayServiceName[serviceCounter];
                    serviceCounter++;  // prepare for the count of next service

                    // The element text must be an integer; a non-numeric value makes int.Parse
                    // throw and the whole method return null.
                    int serviceCode = int.Parse(service.Value);
                    // For codes 0 to 511, subtracting from 511 flips the lowest nine bits, so a
                    // bit set in serviceCode is clear in enableCode. Example with three
                    // interfaces: serviceCode 5 (binary 101) gives enableCode 506 (binary
                    // 111111010).
                    int enableCode = 511 - serviceCode; // Magic number 511 is full enable. In new design, NAS return the code of UNABLE services, 0 indicates full ENABLE.
                    // Convert.ToString with base 2 writes the digits most significant first with
                    // no leading zeros, which is why the loop below reads them from the end.
                    char[] bytes = Convert.ToString(enableCode, 2).ToCharArray();
                    char[] posOrder = new char[interfaceEnableListSize];

                    //Parse the number (serviceCode) to the order list(posOrder)
                    for (int i = 0; i < interfaceEnableListSize; i++)
                    {
                        // Positions past the written digits, that is leading zeros, are filled
                        // with '0'. For example, serviceCode 256 gives enableCode 255 =
                        // "11111111", so position 8 gets '0'.
                        if (i >= bytes.Length)
                        {
                            posOrder[i] = '0';
                        }
                        else
                        {
                            // Digit i, counted from the least significant end, belongs to
                            // interface i. With "111111010", positions 0, 1 and 2 get '0', '1' and
                            // '0'.
                            posOrder[i] = bytes[bytes.Length - 1 - i];
                        }
                    }

                    List<bool> interfaceEnableList = new List<bool>();
                    foreach (char i in posOrder)
                    {
                        // A '0' becomes true, so the example gives [true, false, true]. For codes
                        // 0 to 511, interface i is enabled exactly when bit i of serviceCode is
                        // set, and positions 9 and above are always true.
                        bool state = (i == '1' ? false : true);
                        interfaceEnableList.Add(state);
                    }
                    sb.interfaceEnableList = interfaceEnableList;
                    serviceBindingList.Add(sb);
                }

                ssbl.serviceBindingList = serviceBindingList;

                // Check whether the service binding on or off
                xElement = doc.Root.XPathSelectElement("/QDocRoot/tagEnableServBind");
                // Only "1" switches binding on. A missing tagEnableServBind element makes .Value
                // throw, and the method returns null.
                ssbl.serviceBindingEnable = xElement.Value == "1" ? true : false;

                return ssbl;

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


        /*
         * Fill in trunkPortStatus for NAS (FW < 3.7.2)
         * If NAS does not know how to decide trunk port status, use Status instead
         */
        private void fillInTrunkPortStatus(List<NetworkInterface> ips)
        {
            // 1 and 0 are the trunkPortStatus values GetNasStatus reads; 0 on a bondingType 1
            // interface raises a Warning there.
            int isGood = 1;
            int isBad = 0;

            // One bonded interface anywhere is enough to switch the whole list to the per-NIC
            // path.
            bool hasTrunk = false;
            foreach (NetworkInterface ipsElement in ips)
            {
                if (ipsElement.bondingType != 0)
                {
                    hasTrunk = true;
                }
            }

            // Without bonding, trunk status simply mirrors each interface's Status.
            if (!hasTrunk)
            {
                foreach (NetworkInterface ipsElement in ips)
                {
                    ipsElement.trunkPortStatus = ipsElement.Status ? isGood : isBad;
                }
            }
            else
            {
                // With bonding, the link state of each NIC comes from a separate sysinfo request.
                // The resulting list is indexed by the numbers in interfaceMember.
                List<Boolean> nicStatus = getNicStatus();
                if (nicStatus != null)
                {
                    foreach (NetworkInterface ip in ips)
                    {
                        // A bonded interface starts as good and turns bad on the first member NIC
                        // that is down.
                        ip.trunkPortStatus = isGood;
                        string slotNumbers = ip.interfaceMember;
                        if (ip.bondingType == 0)
                        {
                            ip.trunkPortStatus = ip.Status ? isGood : isBad;
                        }
                        else
                        {
                            // interfaceMember is a comma-separated list of NIC numbers used as
                            // indexes into nicStatus. Members "0,2" with nicStatus [true, true,
                            // false] give bad because entry 2 is false. A non-numeric member, or
                            // one past the end of the list, throws, and GetNetworkInfo returns
                            // false.
                            foreach (string slotNumber in slotNumbers.Split(','))
                            {
                                if (!nicStatus[Int32.Parse(slotNumber)])
                                {
                                    ip.trunkPortStatus = isBad;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If per-NIC status cannot be read, every interface, bonded or not, is marked
                    // bad.
                    foreach (NetworkInterface ip in ips)
                    {
                        ip.trunkPortStatus = isBad;
                    }
                }
            }            
        }


        /// <summary>
        /// Get each NIC status by getting each NIC index's status<one chip with one NIC only>, if abnormal, return null
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public List<bool> getNicStatus(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // Returns one bool per NIC in the order the eth_status elements appear. It returns
            // null on failure, or on a rejected session that a re-login could not cure.
            List<bool> nicStatus = new List<bool>();

            try
            {
                // A null response from the helper makes GetResponseStream throw inside the using,
                // and the catch turns that into null. The using blocks dispose the reader and the
                // response on every path.
                using (HttpWebResponse response = NasUtil.GetResponseByGet(_nas, "/cgi-bin/management/manaRequest.cgi", "subfunc=sysinfo", NasUtil.DEFAULT_TIMEOUT))
                using (XmlReader reader = XmlReader.Create(response.GetResponseStream()))
                {
                    reader.ReadToFollowing("authPassed");
                    String loginStatus = reader.ReadString();
                    if (loginStatus != "1")
                    {
                        // The response is closed before Login opens new connections; the using
                        // block disposes it again on exit.
                        response.Close();
                        if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                        {
                            return Retry(() => getNicStatus(NasUtil.DEFAULT_TIMEOUT));
                        }
                        return null;
                    }

                    // The reader walks past func and ownContent to nic_cnt, whose integer value
                    // says how many eth_status elements to collect.
                    reader.ReadToFollowing("func");
                    reader.ReadToFollowing("ownContent");
                    reader.ReadToFollowing("nic_cnt");
                    int nicCnt = Int32.Parse(reader.ReadString());

                    // The loop moves node by node and ends only after nic_cnt elements whose names
                    // begin with eth_status have been read. A nic_cnt of 0 or less returns an
                    // empty list.
                    while (nicCnt > 0)
                    {
                        reader.Read();
                        if (reader.Name.StartsWith("eth_status"))
                        {
                            // Only "1" counts as up. The list position follows document order and
                            // is what the numbers in interfaceMember index into.
                            nicStatus.Add(reader.ReadString().Equals("1") ? true : false);
                            nicCnt--;
                        }
                    }

                    return nicStatus;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Get StoragePool information and update Volume's path value
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool GetPoolInfo(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // get_vol lists the volumes as row elements. A second request to
                // iscsi_portal_setting.cgi then supplies paths for the pools in IscsiPoolList and
                // NfsPoolList.
                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/disk/device_info.cgi",
                    "todo=get_vol",
                    "",
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("Result");
                // This endpoint reports Result instead of authPassed. Any value other than
                // "success" is treated as an expired session and leads to the one-shot re-login.
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "success")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetPoolInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // Initial Storage Pool List
                _nas.StoragePoolList = new List<StoragePool>();

                // Get Volume information
                NfsPool pool;
                // StoragePoolList has just been replaced by an empty list, so pools parsed before
                // a failure stay on it even though the method returns false. Each row becomes one
                // NfsPool.
                while (reader.ReadToFollowing("row"))
                {
                    pool = new NfsPool();

                    // Fields are read in a fixed order inside each row: volno, raidlevel,
                    // bEncryptFS, hdlist, three cell elements, status and support_encfs.
                    reader.ReadToFollowing("volno");
                    pool.ID = reader.ReadString();

                    reader.ReadToFollowing("raidlevel");
                    pool.RaidLevel = new List<string>();
                    pool.RaidLevel.Add(reader.ReadString());

                    reader.ReadToFollowing("bEncryptFS");
                    pool.IsEncryptedFS = NasUtil.ConvertBoolString(reader.ReadString());

                    reader.ReadToFollowing("hdlist");
                    pool.HddList = NasUtil.ConvertHddListString(reader.ReadString());

                    // The cells after hdlist are taken by position: the first is total capacity,
                    // the second free capacity, and the third is skipped.
                    reader.ReadToFollowing("cell");
                    pool.TotalCapacity = NasUtil.ConvertCapacityString(reader.ReadString());

                    reader.ReadToFollowing("cell");
                    pool.FreeCapacity = NasUtil.ConvertCapacityString(reader.ReadString());

                    reader.ReadToFollowing("cell");

                    // StatusString keeps the raw text; nothing here maps it to a NAS_STATUS value.
                    reader.ReadToFollowing("status");
                    pool.StatusString = reader.ReadString();

                    reader.ReadToFollowing("support_encfs");
                    pool.EncryptFsEnabled = NasUtil.ConvertYesNoString(reader.ReadString());

                    // PoolOwner is always "none" for pools read here.
                    pool.PoolOwner = "none";
                    _nas.StoragePoolList.Add(pool);
                }

                // Read the path information from iscsi_portal_setting.cgi
                response.Close();
                // The paths come from a different endpoint whose reply is not checked for
                // authentication. The earlier response is closed just before this request.
                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/disk/iscsi_portal_setting.cgi",
                    "func=get_all",
                    "",
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                reader.ReadToFollowing("iSCSIPortal");
                reader.ReadToFollowing("VolumeList");
                // Reading through a subtree of VolumeList keeps the volumeInfo search from running
                // past that list.
                XmlReader subTreeReader = reader.ReadSubtree();

                String volumeName;
                String volumePath;
                while (subTreeReader.ReadToFollowing("volumeInfo"))
                {
                    // Within each volumeInfo, volumeName is found first and volumePath is a later
                    // sibling.
                    subTreeReader.ReadToDescendant("volumeName");
                    volumeName = subTreeReader.ReadString();
                    subTreeReader.ReadToNextSibling("volumePath");
                    volumePath = subTreeReader.ReadString();
                    // A volume name matching several pools sets the path on all of them, and a
                    // later matching volumeInfo overwrites an earlier path. Pools with no match
                    // keep their previous Path.
                    foreach (IscsiPool pIscsi in _nas.IscsiPoolList)
                    {
                        // Matching uses the RAID level and disk list encoded in the volume name,
                        // not a volume number.
                        if (isTheSameVolume(volumeName, pIscsi.RaidLevel, pIscsi.HddList))
                        {
                            pIscsi.Path = volumePath;
                        }
                    }
                    foreach (NfsPool pNfs in _nas.NfsPoolList)
                    {
                        if (isTheSameVolume(volumeName, pNfs.RaidLevel, pNfs.HddList))
                        {
                            pNfs.Path = volumePath;
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Get Iscsi Information
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool GetIscsiInfo(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // get_all returns the portal settings, targets, LUNs and initiators in one reply.
                // They are read here in that order with a single forward-only reader.
                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/disk/iscsi_portal_setting.cgi",
                    "func=get_all",
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetIscsiInfo(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // Get Target IQN Postfix and Prefix
                reader.ReadToFollowing("targetIQNPrefix");
                // Prefix and postfix are kept on _nas for GetTargetIqn, which places the target
                // name between them.
                _nas.TargetIQNPrefix = reader.ReadString();

                reader.ReadToFollowing("targetIQNPostfix");
                _nas.TargetIQNPostfix = reader.ReadString();

                // Skip ISNSIP and service port
                reader.ReadToFollowing("iSCSITargetList");
                // Targets, LUNs and initiators are collected into local lists and assigned to _nas
                // together at the end. A parse failure therefore leaves all three previous lists
                // in place.
                List<IscsiShare> tmp_isl = new List<IscsiShare>();

                XmlReader targetsReader = reader.ReadSubtree();
                while (targetsReader.ReadToFollowing("targetInfo"))
                {
                    IscsiShare iscsi = new IscsiShare(_nas);
                    // Inside each targetInfo the children are expected in this order: targetIndex,
                    // targetName, targetIQN, targetAlias, targetStatus. ReadToNextSibling only
                    // looks forward.
                    targetsReader.ReadToDescendant("targetIndex");
                    iscsi.TargetIndex = targetsReader.ReadString();
                    targetsReader.ReadToNextSibling("targetName");
                    iscsi.TargetName = targetsReader.ReadString();
                    targetsReader.ReadToNextSibling("targetIQN");
                    iscsi.TargetIqn = targetsReader.ReadString();
                    // TargetIqn_scb and TargetOwner are not read from this reply; both are set to
                    // empty strings.
                    iscsi.TargetIqn_scb = "";
                    targetsReader.ReadToNextSibling("targetAlias");
                    iscsi.TargetAlias = targetsReader.ReadString();
                    targetsReader.ReadToNextSibling("targetStatus");
                    iscsi.TargetStatus = targetsReader.ReadString();
                    iscsi.TargetOwner = "";

                    // Get Lun List
                    List<String> lList = new List<String>();
                    // A target without a targetLUNList ends up with an empty LunList. Otherwise
                    // every LUNIndex inside it is added in reply order.
                    if (targetsReader.ReadToNextSibling("targetLUNList"))
                    {
                        XmlReader subTreeReader = reader.ReadSubtree();
                        while (subTreeReader.ReadToFollowing("LUNIndex"))
                        {
                            String tmp = subTreeReader.ReadString();
                            lList.Add(tmp);
                        }
                    }
                    iscsi.LunList = lList;
                    tmp_isl.Add(iscsi);
                }

                // The LUN list is searched for after the target list, so it must come later in the
                // reply.
                reader.ReadToFollowing("iSCSILUNList");
                List<IscsiLun> tmp_ill = new List<IscsiLun>();

                XmlReader lunsReader = reader.ReadSubtree();
                while (lunsReader.ReadToFollowing("LUNInfo"))
                {
                    IscsiLun lun = new IscsiLun();
                    // Each LUNInfo supplies index, name and path, in that order.
                    lunsReader.ReadToDescendant("LUNIndex");
                    lun.LunIndex = lunsReader.ReadString();
                    lunsReader.ReadToNextSibling("LUNName");
                    lun.LunName = lunsReader.ReadString();
                    lunsReader.ReadToNextSibling("LUNPath");
                    lun.LunPath = lunsReader.ReadString();

                    tmp_ill.Add(lun);
                }

                // Get iSCSI Initial List
                reader.ReadToFollowing("iSCSIInitiatorList");
                List<IscsiAcl> tmp_ial = new List<IscsiAcl>();

                // Initiators come last. Each gives its index, IQN and alias, and the alias is
                // stored as AclName.
                XmlReader initiatorsReader = reader.ReadSubtree();
                while (initiatorsReader.ReadToFollowing("initiatorInfo"))
                {
                    IscsiAcl iAcl = new IscsiAcl();
                    initiatorsReader.ReadToDescendant("initiatorIndex");
                    iAcl.AclIndex = initiatorsReader.ReadString();
                    initiatorsReader.ReadToNextSibling("initiatorIQN");
                    iAcl.InitIQN = initiatorsReader.ReadString();
                    initiatorsReader.ReadToNextSibling("initiatorAlias");
                    iAcl.AclName = initiatorsReader.ReadString();

                    // Get Lun List
                    List<String> lList = new List<String>();
                    // An initiator's LUN mapping is a count element followed by numbered siblings:
                    // a LUNIndexListCnt of 2 reads LUNIndexList0 and LUNIndexList1.
                    if (initiatorsReader.ReadToNextSibling("LUNIndexList"))
                    {
                        XmlReader subTreeReader = reader.ReadSubtree();
                        subTreeReader.ReadToFollowing("LUNIndexListCnt");
                        // A non-integer count aborts the whole method through the outer catch.
                        Int32 count = Int32.Parse(subTreeReader.ReadString());
                        for (int i = 0; i < count; i++)
                        {
                            subTreeReader.ReadToNextSibling("LUNIndexList" + i);
                            String tmp = subTreeReader.ReadString();
                            lList.Add(tmp);
                        }
                    }
                    iAcl.LunList = lList;

                    tmp_ial.Add(iAcl);
                }

                // AddIscsiAcl, DeleteIscsiAcl and GetTargetIqn work from what is assigned here, so
                // they depend on this method having run.
                _nas.IscsiShareList = tmp_isl;
                _nas.IscsiLunList = tmp_ill;
                _nas.IscsiAclList = tmp_ial;

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Enable NFS, Protocols
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool EnableNfs(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // Success here means only that authPassed was "1"; no other part of the reply is
                // checked.
                response = NasUtil.GetResponseByPost(_nas,
                   "/cgi-bin/net/networkRequest.cgi",
                   "subfunc=nfs_srv&apply=1",
                   "chk_nfsserver=checkbox",
                   timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => EnableNfs(NasUtil.DEFAULT_TIMEOUT));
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

        /// <summary>
        /// Get isns information to help enable ISCSI
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private String GetIsnsAndIscsiString(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // Reads the current portal settings for EnableIscsi to send back. Every failure
                // gives "" rather than null.
                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/disk/iscsi_portal_setting.cgi",
                    "func=get_all",
                    timeout);

                if (response == null)
                {
                    return "";
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetIsnsAndIscsiString(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return "";
                }

                // Service port
                reader.ReadToFollowing("bServiceEnable");
                // servicePort is taken from after bServiceEnable. The enable flag itself is not
                // carried over, because EnableIscsi supplies its own.
                reader.ReadToFollowing("servicePort");
                String servicePort = reader.ReadString();

                // iSNS setting
                reader.ReadToFollowing("bISNSEnable");
                String bISNSEnable = reader.ReadString();
                // ISNSIP may be absent; ReadToFollowing then returns false and the address part
                // stays empty.
                String iSNSIp = reader.ReadToFollowing("ISNSIP") ? reader.ReadString() : "";

                // Example: port 3260, iSNS off and no address give
                // "servicePort=3260&biSNSEnable=0&ISNSIP=". The values are inserted without URL
                // encoding.
                return String.Format("servicePort={0}&biSNSEnable={1}&ISNSIP={2}",
                    servicePort, bISNSEnable, iSNSIp);
            }
            catch
            {
                return "";
            }
            finally
            {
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

        /// <summary>
        /// Protocol, enable ISCSI
        /// </summary>
        /// <param name="nas"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool EnableIscsi(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // When the settings cannot be read the fragment is "". The request then still goes
                // out as "func=set&bServiceEnable=1&", with no port or iSNS values.
                String isnsAndIscsiSettings = GetIsnsAndIscsiString(NasUtil.DEFAULT_TIMEOUT);
                // All parameters travel in the query string; this overload is given no POST body
                // argument.
                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/disk/iscsi_portal_setting.cgi",
                    "func=set&bServiceEnable=1&" + isnsAndIscsiSettings,
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => EnableIscsi(NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // Success means the session was accepted; the reply is not checked for a result
                // code.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// ACL - about NFS, using IP, nas, name of share
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private String GetNfsAllowIp(String shareName, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // The share name is appended to the query without escaping.
                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/priv/privWizard.cgi",
                    "wiz_func=share_nfs_control&sharename=" + shareName,
                    "",
                    timeout);

                if (response == null)
                {
                    return null;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        // Unlike most retries here, this one keeps the caller's timeout.
                        return Retry(() => GetNfsAllowIp(shareName, timeout));
                    }
                    return null;
                }

                // Service port
                reader.ReadToFollowing("allowIp");
                // The result is the share's current NFS allow list, comma-separated, or null when
                // it cannot be read. Both callers treat "" and "*" as having no specific hosts.
                String allowIps = reader.ReadString();

                // access follows allowIp in the reply and is read and discarded.
                reader.ReadToFollowing("access");
                reader.ReadString();

                return allowIps;
            }
            catch
            {
                return null;
            }
            finally
            {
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

        /// <summary>
        /// ACL - set Nfs ACL
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="hostIps">The IPs which will be allowed to access.</param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool SetNfsAcl(String shareName, String[] hostIps, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // If the current list cannot be read, it comes back as null and nothing is
                // changed.
                String allow_ip = GetNfsAllowIp(shareName, NasUtil.DEFAULT_TIMEOUT);
                if (allow_ip == null)
                {
                    return false;
                }
                String[] curhostips = allow_ip.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // With NFS security off nothing is merged: allow_ip becomes "*" and hostIps is
                // ignored.
                if (_nas.NfsSecurityEnabled)
                {
                    // An empty list or "*" is replaced by hostIps alone, joined with ", "; for
                    // example, ["a", "b"] gives "a, b".
                    if (allow_ip == "" || allow_ip == "*")
                    {
                        allow_ip = String.Join(", ", hostIps);
                    }
                    else
                    {
                        // Otherwise each requested host missing from the current list is appended,
                        // so current "a, b" with hostIps ["b", "c"] gives "a, b, c". A host
                        // repeated inside hostIps is appended once per repeat.
                        foreach (String hostIp in hostIps)
                        {
                            if (!Array.Exists<String>(curhostips, delegate(String element) { return element.Equals(hostIp); }))
                            {
                                allow_ip = allow_ip + ", " + hostIp;
                            }
                        }
                    }
                }
                else
                {
                    allow_ip = "*";
                }

                // access=0 is sent with the merged list. Neither the share name nor the list is
                // URL-encoded, so the spaces after commas go out as they are.
                String postData = String.Format("sharename={0}&access=0&allow_ip={1}",
                        shareName, allow_ip);

                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/priv/privWizard.cgi",
                    "wiz_func=share_nfs_control&action=share_nfs_control",
                    postData,
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        // The retried call reads the allow list again before writing, so it works
                        // from the device's list at that moment.
                        return Retry(() => SetNfsAcl(shareName, hostIps, timeout));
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

        /// <summary>
        /// Delete the NAS NFS ACLs to prevent the illegal NAS accessing (when removing the ESX)
        /// </summary>
        /// <param name="sharePath"></param>
        /// <param name="allowIP"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool DeleteNfsAcl(String sharePath, String[] allowIP, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // With NFS security off, true is returned without reading or changing the list.
            if (!_nas.NfsSecurityEnabled)
            {
                return true;
            }
            // The path may carry a leading /share: "/share/ds1" and "/ds1" both give folderName
            // "ds1", and "/share/a/b" gives "a/b". A path without a leading slash does not match
            // and returns false.
            Regex sharePathReg = new Regex("^(?<fullName>(?<share>/share)?/(?<folderName>.+))$");
            Match pathMatch = sharePathReg.Match(sharePath);

            if (!pathMatch.Success)
            {
                return false;
            }

            String shareName = pathMatch.Groups["folderName"].Value;
            //these operation do not have confirm about addEnv, deleteEnv, remove volume's ACL; 
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                String hostIps = GetNfsAllowIp(shareName, NasUtil.DEFAULT_TIMEOUT);

                if (hostIps == null)
                {
                    return false;
                }


                // For "" or "*" there is nothing to filter, so true is returned without a write.
                if (hostIps == "" || hostIps == "*")
                {
                    return true;
                }

                String[] result = hostIps.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                hostIps = "";

                // Entries listed in allowIP are dropped and the rest are rejoined with ", ".
                // Current "a, b, c" with allowIP ["b"] gives "a, c"; removing every entry sends an
                // empty list.
                foreach (String hostIp in result)
                {
                    if (!Array.Exists<String>(allowIP, delegate(String element) { return element.Equals(hostIp); }))
                    {
                        if (hostIps.Equals(""))
                        {
                            hostIps += hostIp;
                        }
                        else
                        {
                            hostIps = hostIps + ", " + hostIp;
                        }
                    }
                }

                // access is "1" here, whereas SetNfsAcl sends 0.
                String access = "1";
                String postData = String.Format("sharename={0}&access={1}&allow_ip={2}",
                        shareName, access, hostIps);



                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/priv/privWizard.cgi",
                    "wiz_func=share_nfs_control&action=share_nfs_control",
                    postData,
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        // The retry runs the whole method again, including path parsing and a
                        // fresh read of the list.
                        return Retry(() => DeleteNfsAcl(sharePath, allowIP, timeout));
                    }
                    return false;

                }

                return true;
            }
            catch (Exception e)
            {
                // Failures are written to the console before false is returned.
                Console.Write(e);
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Add ISCSI ACL (which esx or computer can use this storage)
        /// </summary>
        /// <param name="targetIqn"></param>
        /// <param name="initIqn"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool AddIscsiAcl(String targetIqn, String initIqn, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // Without iSCSI security nothing is changed and true is returned.
            if (!_nas.IscsiSecurityEnabled)
            {
                return true;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            IscsiAcl iAcl = null;
            IscsiShare iscsi = null;

            try
            {
                // An initiator already known in _nas.IscsiAclList is edited, and an unknown one is
                // created. Both paths end by granting access to every LUN of the target.
                iAcl = _nas.GetIscsiAcl(initIqn);
                if (iAcl != null)
                {
                    // The edit request does not depend on tmp. The same edit_initiator request,
                    // with the initiator's IQN, its alias and the found entry's index, is
                    // therefore sent once for each entry in IscsiAclList, and each earlier
                    // response is closed before the next.
                    foreach (IscsiAcl tmp in _nas.IscsiAclList)
                    {
                        String postParams = String.Format("func=edit_initiator" +
                            "&initiatorIQN={0}&initiatorAlias={1}&initiatorIndex={2}",
                             initIqn, ToIqnAlias(initIqn), iAcl.AclIndex);
                        if (response != null)
                        {
                            response.Close();
                        }
                        response = NasUtil.GetResponseByPost(_nas,
                            "/cgi-bin/disk/iscsi_initiator_setting.cgi",
                            "",
                            postParams,
                            timeout);

                        if (response == null)
                        {
                            return false;
                        }

                        // Get the stream containing Login information
                        reader = XmlReader.Create(response.GetResponseStream());

                        // Check the Login result
                        reader.ReadToFollowing("authPassed");
                        String loginStatus = reader.ReadString();

                        // Username or Password error
                        if (loginStatus != "1")
                        {
                            response.Close();
                            response = null;
                            if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                            {
                                return Retry(() => AddIscsiAcl(targetIqn, initIqn, timeout));
                            }
                            return false;
                        }
                    }
                    // The iSCSI lists are reloaded through _nas.Util, and the target and initiator
                    // are looked up again in the fresh lists. A target IQN that is not found
                    // leaves iscsi null; the grant loop below then throws and the method returns
                    // false.
                    _nas.Util.GetIscsiInfo(NasUtil.DEFAULT_TIMEOUT);
                    iscsi = _nas.IscsiShareList.Find(iscsis => iscsis.TargetIqn == targetIqn);
                    iAcl = _nas.GetIscsiAcl(initIqn);
                }
                else
                {
                    String postParams;
                    // add_initiator is sent with an empty initiatorIndex. The alias is the part of
                    // the IQN after its last '-'.
                    postParams = String.Format("func=add_initiator" +
                            "&initiatorIQN={0}&initiatorAlias={1}&initiatorIndex=", initIqn, ToIqnAlias(initIqn));
                  
                    response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/iscsi_initiator_setting.cgi",
                        "",
                        postParams,
                        timeout);

                    if (response == null)
                    {
                        return false;
                    }

                    // Get the stream containing Login information
                    reader = XmlReader.Create(response.GetResponseStream());

                    // Check the Login result
                    reader.ReadToFollowing("authPassed");
                    String loginStatus = reader.ReadString();

                    // Username or Password error
                    if (loginStatus != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                        {
                            return Retry(() => AddIscsiAcl(targetIqn, initIqn, timeout));
                        }
                        return false;
                    }

                    // The result element of the add reply is taken as the new initiator's index
                    // for the requests below; it is not checked for a negative value.
                    reader.ReadToFollowing("result");
                    String iAclIndex = reader.ReadString();

                    // After reloading, iAcl is the newly added entry. If it is not found, reading
                    // its LunList throws and the method returns false.
                    _nas.Util.GetIscsiInfo(NasUtil.DEFAULT_TIMEOUT);
                    iscsi = _nas.IscsiShareList.Find(iscsis => iscsis.TargetIqn == targetIqn);
                    iAcl = _nas.GetIscsiAcl(initIqn);

                    // Every LUN already mapped to the initiator but not part of the target is sent
                    // accessMode=-1, the same value DeleteIscsiAcl uses.
                    foreach (String lun in iAcl.LunList)
                    {
                        if (!(iscsi.LunList.Contains(lun)))
                        {
                            postParams = String.Format("func=edit_init" +
                                    "&LUNIndex={0}&initiatorIndex={1}&accessMode=-1",
                                     lun, iAclIndex);

                            response.Close();
                            response = NasUtil.GetResponseByPost(_nas,
                                "/cgi-bin/disk/iscsi_lun_setting.cgi",
                                "",
                                postParams,
                                timeout);

                            if (response == null)
                            {
                                return false;
                            }

                            // Get the stream containing Login information
                            reader = XmlReader.Create(response.GetResponseStream());

                            // Check the Login result
                            reader.ReadToFollowing("authPassed");
                            loginStatus = reader.ReadString();

                            // Username or Password error
                            if (loginStatus != "1")
                            {
                                response.Close();
                                response = null;
                                if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                                {
                                    return Retry(() => AddIscsiAcl(targetIqn, initIqn, timeout));
                                }
                                return false;
                            }
                        }
                    }
                }

                // Both branches meet here: each LUN of the target is sent accessMode=1 for the
                // initiator's AclIndex from the reloaded list. A rejected session part-way repeats
                // the whole method after re-login, so earlier steps are sent again.
                foreach (String lun in iscsi.LunList)
                {
                    String postParams2 = String.Format("func=edit_init" +
                            "&LUNIndex={0}&initiatorIndex={1}&accessMode=1",
                             lun, iAcl.AclIndex);
                    response.Close();
                    response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/iscsi_lun_setting.cgi",
                        "",
                        postParams2,
                        timeout);

                    if (response == null)
                    {
                        return false;
                    }

                    // Get the stream containing Login information
                    reader = XmlReader.Create(response.GetResponseStream());

                    // Check the Login result
                    reader.ReadToFollowing("authPassed");
                    String loginStatus = reader.ReadString();

                    // Username or Password error
                    if (loginStatus != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                        {
                            return Retry(() => AddIscsiAcl(targetIqn, initIqn, timeout));
                        }
                        return false;
                    }
                }

                // true is returned only after every request in the chosen path was accepted; the
                // result codes of the grant requests are not read.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Sends accessMode=-1 for every LUN of the target for this initiator and stops at the
        /// first negative result. Target and initiator come from the lists GetIscsiInfo loaded; if
        /// either is missing, the next access throws and false is returned.
        /// </summary>
        public override bool DeleteIscsiAcl(String targetIqn, String initIqn, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // Without iSCSI security true is returned with no request.
            if (!_nas.IscsiSecurityEnabled)
            {
                return true;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                IscsiShare iscsi = _nas.IscsiShareList.Find(iscsis => iscsis.TargetIqn == targetIqn); //mapped LUN list
                IscsiAcl iAcl = _nas.GetIscsiAcl(initIqn); // ACL list of LUN
                String iAclIndex = iAcl.AclIndex;

                foreach (String lun in iscsi.LunList)
                {
                    String postParams = String.Format("func=edit_init" +
                            "&LUNIndex={0}&initiatorIndex={1}&accessMode=-1",
                             lun, iAclIndex);

                    // The previous LUN's response is closed before the next request.
                    if (response != null)
                    {
                        response.Close();
                    }
                    response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/iscsi_lun_setting.cgi",
                        "",
                        postParams,
                        timeout);

                    if (response == null)
                    {
                        return false;
                    }

                    // Get the stream containing Login information
                    reader = XmlReader.Create(response.GetResponseStream());

                    // Check the Login result
                    reader.ReadToFollowing("authPassed");
                    String loginStatus = reader.ReadString();

                    // Username or Password error
                    if (loginStatus != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                        {
                            return Retry(() => DeleteIscsiAcl(targetIqn, initIqn, timeout));
                        }
                        return false;
                    }

                    reader.ReadToFollowing("result");
                    string result = reader.ReadString();

                    // A negative result stops the loop and returns false, leaving the LUNs already
                    // handled changed. A non-integer result throws and also gives false.
                    if (int.Parse(result) < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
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

        /// <summary>
        /// Create ISCSI target
        /// </summary>
        /// <returns>null: false; other: the target index number</returns>
        public override String CreateIscsiTarget(String targetName, String controllerName, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // The target name is used for both targetName and targetAlias, with data and
                // header digests off; controllerName is not sent.
                String postData = String.Format("func=add_target" +
                        "&targetName={0}&targetAlias={0}&bTargetDataDigest=0&bTargetHeaderDigest=0",
                         targetName);
                response = NasUtil.GetResponseByPost(_nas,
                            "/cgi-bin/disk/iscsi_target_setting.cgi",
                            "",
                            postData,
                            timeout);

                if (response == null)
                {
                    return null;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => CreateIscsiTarget(targetName, controllerName, timeout));
                    }
                    return null;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();

                // A negative result means failure and gives null; any other integer text, for
                // example "3", is returned as it is. Non-numeric text throws and gives null.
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

        /// <summary>
        /// Iscsi Version don't support this function
        /// </summary>
        /// <param name="lunName"></param>
        /// <param name="poolName"></param>
        /// <param name="capacity"></param>
        /// <param name="thin"></param>
        /// <param name="targetIndex"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override String CreateIscsiLun(String lunName, IscsiPool pool, String capacity, Boolean thin, String targetIndex, Int32 ssdCache, Int32 compress, Int32 dedup, int timeout = DEFAULT_TIMEOUT)
        {
            // Only the NfsPool overload creates a LUN. This one always throws, and the exception
            // is not caught here.
            throw new Exception("Don't support this function.");
        }


        /// <summary>
        /// Create ISCSI LUN (file-based)
        /// Create ISCSI LUN maps and mapping it to appropriate target
        /// </summary>
        /// <param name="lunName"></param>
        /// <param name="poolName"></param>
        /// <param name="capacity"></param>
        /// <param name="thin"></param>
        /// <param name="targetName"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override String CreateIscsiLun(String lunName, NfsPool pool, String capacity, Boolean thin, String targetIndex, Int32 ssdCache, Int32 compress, Int32 dedup, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // Thin allocation is sent as "1" and thick as "0". ssdCache, compress and dedup
                // are accepted but not sent.
                String bThin = "0";
                if (thin)
                {
                    bThin = "1";
                }
                // The LUN name gets a "_lun" suffix, so "vm1" is created as "vm1_lun".
                String tmp = String.Format("{0}_lun", lunName);
                // LUNPath is the pool's Path, which GetPoolInfo sets from the portal settings. The
                // LUN is created and mapped to targetIndex in one request, and the fields are not
                // URL-encoded.
                String postData = String.Format("func=add_lun" +
                        "&LUNName={0}&LUNPath={1}&LUNCapacity={2}&LUNThinAllocate={3}&targetIndex={4}",
                         tmp, pool.Path, capacity, bThin, targetIndex);

                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/disk/iscsi_lun_setting.cgi",
                    "",
                    postData,
                    timeout);

                if (response == null)
                {
                    return null;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => CreateIscsiLun(lunName, pool, capacity, thin, targetIndex, ssdCache, compress, dedup, timeout));
                    }
                    return null;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();

                // A negative result gives null; otherwise the result text is returned.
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

        /// <summary>
        /// Delete ISCSI target
        /// </summary>
        /// <returns>TRUE: targetIndex being deleted; others: FALSE</returns>
        public override bool DeleteIscsiTarget(String targetIndex, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // The target index goes in the query string, and no body argument is given.
                response = NasUtil.GetResponseByPost(_nas,
                            "/cgi-bin/disk/iscsi_target_setting.cgi",
                            "func=remove_target&targetIndex=" + targetIndex,
                            timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => DeleteIscsiTarget(targetIndex, NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();

                // Success requires the reply to echo the index as exactly the same text; "3"
                // against "03" counts as failure.
                if (result != targetIndex)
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

        /// <summary>
        /// Delete ISCSI LUN
        /// </summary>
        /// <returns>TRUE: lunIndex being deleted; others: FALSE</returns>
        public override bool DeleteIscsiLun(String lunIndex, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                response = NasUtil.GetResponseByPost(_nas,
                            "/cgi-bin/disk/iscsi_lun_setting.cgi",
                            "func=remove_lun&LUNIndex=" + lunIndex,
                            timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => DeleteIscsiLun(lunIndex, NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();

                // Only a result of exactly "0" counts as success.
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

        /// <summary>
        /// Create NFS Share on Raid (default is not supported)
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="volumeID"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Boolean CreateNfsShareOnVolume(String shareName, String volumeID, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // Every form field except share_name and vol_no is a fixed value. The two variable
                // values are not URL-encoded.
                String postData = String.Format("share_name={0}&vol_no={1}&hidden=1&oplocks=1&quotaRadio=0&quotaSettings=" +
                    "&path_type=auto&comment=&img_file_path=&quota_size=&access_r=setup_users&guest=deny" +
                    "&user_wizard_filter=&wizard_filter=&userd_len=0&userw_len=0&useno_len=0",
                     shareName, volumeID);

                response = NasUtil.GetResponseByPost(_nas,
                    "/cgi-bin/wizReq.cgi",
                    "wiz_func=share_create&action=add_share",
                    postData,
                    timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus == "1")
                {
                    // Success is decided by authPassed alone. A rejected session returns false
                    // without the re-login that other methods attempt.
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

        /// <summary>
        /// Get the alias part of an IQN (the text after the last '-')
        /// </summary>
        /// <param name="iqn"></param>
        /// <returns></returns>
        public static String ToIqnAlias(string iqn)
        {
            String alias = "";
            // Splitting on '-' and taking the last part gives "c" for "a-b-c", the whole string
            // when there is no '-', and "" when the IQN ends with '-'. A null iqn throws.
            String[] parts = iqn.Split(new Char[] { '-' });
            alias = parts[parts.Length - 1];
            return alias;
        }

        /// <summary>
        /// some type name are returned as "single", "raid 1", "JBOD"...
        /// some type name are returned as "RAID 5 + Spare"
        /// some type name are returned as "SINGLE DISK"...( line "/" is changed to "(")
        /// </summary>
        /// <param name="volTypeName"></param>
        /// <param name="raidlevel"></param>
        /// <param name="hdlist"></param>
        /// <returns></returns>
        private bool isTheSameVolume(String volTypeName, List<String> raidlevel, string[] hdlist)
        {
            // volTypeName is expected as a RAID level, a ':' and disk numbers separated by spaces;
            // a name without ':' never matches.
            String[] tempList = volTypeName.Split(new Char[] { ':' });
            if (tempList.Length == 1)
                return false;

            // The text before the first ':' must equal the pool's first RaidLevel entry exactly,
            // including case and spacing.
            if (tempList[0] != raidlevel[0]) return false;

            // Only the text between the first and a second ':' is used as the disk list. It is
            // trimmed and split on single spaces, so a double space yields an empty entry and a
            // count mismatch.
            tempList = tempList[1].Trim().Split(new Char[] { ' ' });

            // The number of disks must equal hdlist's length.
            if (tempList.Length != hdlist.Length)
                return false;

            // Each listed disk counts once if it appears anywhere in hdlist. "RAID 1:1 2" against
            // RaidLevel ["RAID 1"] and hdlist ["2", "1"] matches. "1 1" against ["1", "2"] also
            // matches, because repeats are not checked.
            int equalCounter = 0;
            foreach (String tempHd in tempList)
            {
                foreach (String hd in hdlist)
                {
                    if (tempHd == hd)
                    {
                        equalCounter++;
                        break;
                    }
                }
            }
            return (equalCounter == tempList.Length);
        }

        #endregion //REST API Basic Functions



	    #region Service Method

        /// <summary>
        /// Fixed answers: this class reports neither target ACL support nor volume creation on
        /// pools.
        /// </summary>
        public override Boolean IsTargetAclEnabled
        {  
            get { return false; }
        }

        public override Boolean IsCreateVolumeOnPoolAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Builds the "/share/&lt;name&gt;" form that the path pattern in DeleteNfsAcl,
        /// RemoveVolume and IsDatastoreDestroyable accepts; "ds1" gives "/share/ds1".
        /// </summary>
        public override String GetShareFolderRemotePath(String shareName)
        {
            return string.Format("/share/{0}", shareName);
        }

        /// <summary>
        /// The slot id is ignored. The IQN is prefix + name + postfix, and GetIscsiInfo must have
        /// loaded both parts first.
        /// </summary>
        public override string GetTargetIqn(string targetName, int interfaceSlotID)
        {
            return (String.Format("{0}{1}{2}",
                        _nas.TargetIQNPrefix,
                        targetName,
                        _nas.TargetIQNPostfix
                        ));
        }

        /// <summary>
        /// IMPORTANT: FW cannot know the target iqn. So Messgae Trigger can't know either. Don't use this for ESX 4 - 380, iSCSIcmd*
        /// </summary>
        /// <param name="targetIqn"></param>
        /// <param name="interfaceSlotID"></param>
        /// <returns></returns>
        public override string GetTargetIqnByOtherTargetIqn(String targetIqn, int interfaceSlotID)
        {
            // Returns the given IQN unchanged, whatever the slot.
            return targetIqn;
        }

        /// <summary>
        /// Changing the Iscsi Target status
        /// </summary>
        /// <param name="targetAlias"></param>
        /// <param name="targetName"></param>
        /// <param name="targetIndex"></param>
        /// <param name="targetEnable"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Boolean EditIscsiTargetStatus(String targetAlias, String targetName, int targetIndex, Boolean targetEnable, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // Enabling sends targetStatus 0 and disabling sends -1.
                int enValue = targetEnable ? 0 : -1;
                // All fields, including bTargetClusterEnable=1 and digests off, go in the query
                // string; the POST body is empty.
                String postParams = String.Format("func=edit_target&bTargetDataDigest=0&bTargetHeaderDigest=0&targetAlias={0}&targetIndex={1}&targetName={2}&bTargetClusterEnable=1&targetStatus={3}"
                    , targetAlias, targetIndex, targetName, enValue);

                String postData = "";
                response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/iscsi_target_setting.cgi",
                        postParams,
                        postData,
                        timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => EditIscsiTargetStatus(targetAlias, targetName, targetIndex, targetEnable, timeout));
                    }
                    return false;
                }

                reader.ReadToFollowing("result");
                string result = reader.ReadString();

                // Success requires the result to parse to targetIndex and be non-negative, so
                // index 2 needs the result "2". Non-numeric text throws and gives false.
                if (int.Parse(result) != targetIndex || int.Parse(result) < 0)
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

        /// <summary>
        /// Remove Volume - need to remove share first
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool RemoveVolume(String remotePath, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // Share data is fetched fresh, with the cache bypassed, so the volume is chosen from
            // the device's current shares.
            StructSharesInfo shareInfo = GetSharesInfo(false, NasUtil.DEFAULT_TIMEOUT);
            if (shareInfo == null)
            {
                return false;
            }

            Regex sharePathReg = new Regex("^(?<fullName>(?<share>/share)?/(?<folderName>.+))$");
            Match pathMatch = sharePathReg.Match(remotePath);

            if (!pathMatch.Success)
            {
                return false;
            }

            // The datastore name is the path after an optional /share; "/share/ds1" gives "ds1".
            String datastoreName = pathMatch.Groups["folderName"].Value;

            List<StructShareSummary> shareDdList = shareInfo.shareList;

            String shareName = "";
            // volumeIndex ends as the selectVolume of the share whose name matches. If no share
            // matches, false is returned before anything is removed.
            int volumeIndex = 0;

            bool findShare = false;

            foreach (StructShareSummary temp in shareDdList)
            {
                shareName = temp.shareName;

                volumeIndex = temp.selectVolume;

                // The share whose name is the datastore name is used, so "ds1" does not match
                // "ds10".
                if (shareName.Equals(datastoreName))
                {
                    findShare = true;
                    break;
                }
            }

            if (!findShare)
            {
                return false;
            }

            // Every share whose selectVolume equals that volume is removed, the datastore's own
            // share included. RemoveFolder's results are not checked, so the volume removal is
            // sent even if a share removal failed.
            foreach (StructShareSummary temp in shareDdList)
            {
                shareName = temp.shareName;

                int tmpVolumeIndex = temp.selectVolume;

                if (volumeIndex == tmpVolumeIndex)
                {
                    RemoveFolder(shareName, NasUtil.DEFAULT_TIMEOUT);
                }
            }
            
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                String postParams = String.Format("func=volume_mgmt");
                // vol_remove is posted for the volume number with stop_service=yes; success
                // requires a result of "0".
                String postData = String.Format("vol_remove=1&volumeID={0}&stop_service=yes", volumeIndex);

                response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/disk_manage.cgi",
                        postParams,
                        postData,
                        timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        // A retry runs the whole method again: it reloads shares and resends the
                        // share removals before the volume request.
                        return Retry(() => RemoveVolume(remotePath, NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                reader.ReadToFollowing("result");
                String result = reader.ReadString();

                if (! result.Equals("0"))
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

        /// <summary>
        /// Remove Share folder
        /// </summary>
        /// <param name="shareName">share name</param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override bool RemoveFolder(String shareName, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {

            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // del_cnt=1 with one name in share_list removes one share per call;
                // delsymboliconly=1 is always sent.
                String postParams = String.Format("subfunc=share&apply=1&del_cnt=1");
                String postData = String.Format("delsymboliconly=1&share_list={0}", shareName);

                response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/priv/privRequest.cgi",
                        postParams,
                        postData,
                        timeout);

                if (response == null)
                {
                    return false;
                }

                // Get the stream containing Login information
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the Login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Username or Password error
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => RemoveFolder(shareName, NasUtil.DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // This endpoint reports its outcome in a return element, and only "0" counts as
                // success.
                reader.ReadToFollowing("return");
                String result = reader.ReadString();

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

        /// <summary>
        /// GetVolsInfo
        /// </summary>
        /// <param name="volNo"></param>
        /// <param name="cacheUsed"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Dictionary<int, StructVolSummary> GetVolsInfo(object[] volNo, bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            // All volumes come from the cache only once the placeholder entry 0 shows that they
            // were all read.
            if (cacheUsed && _nas.VolsInfo != null && (_nas.VolsInfo.ContainsKey(0) || !(volNo.Contains("0") || volNo.Contains(0))))
            {
                // Cache path: the request is answered from _nas.VolsInfo, and only ids missing
                // from it are fetched.
                try
                {
                    Dictionary<int, StructVolSummary> rtnDic = new Dictionary<int, StructVolSummary>();
                    List<object> tmp = new List<object>();
                    // Volume 0 may be given as an int or a string. A request containing it returns
                    // every cached volume except the placeholder entry stored under key 0.
                    if (volNo.Contains("0") || volNo.Contains(0))
                    {
                        foreach (var temp in _nas.VolsInfo)
                        {
                            if (temp.Key != 0)
                            {
                                rtnDic.Add(temp.Key, temp.Value);
                            }
                        }
                        return rtnDic;
                    }
                    // Other ids are converted with Convert.ToInt32. Cached ones are copied, and
                    // the rest are collected for one request.
                    foreach (var temp in volNo)
                    {
                        int tempNo = Convert.ToInt32(temp);
                        if (!_nas.VolsInfo.ContainsKey(tempNo))
                        {
                            tmp.Add(temp);
                            continue;
                        }
                        rtnDic.Add(tempNo, _nas.VolsInfo[tempNo]);
                    }
                    // The missing ids are fetched with the cache bypassed. Their results are
                    // merged in without replacing entries already copied, and the call is made
                    // even when no id is missing.
                    Dictionary<int, StructVolSummary> nextDic = GetVolsInfo(tmp.ToArray(), false, timeout);
                    foreach (var temp in nextDic)
                    {
                        if (!rtnDic.ContainsKey(temp.Key))
                        {
                            rtnDic.Add(temp.Key, temp.Value);
                        }
                    }
                    return rtnDic;
                }
                catch (KeyNotFoundException)
                {
                    //DON'T GET voinfo THROUGH CACHE
                }
            }
            else
            {
                // Network path: the cache dictionary is created on first use. A request for volume
                // 0 adds the placeholder before the request, so the placeholder stays even if the
                // request then fails.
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

            Dictionary<int, StructVolSummary> volsInfo = new Dictionary<int, StructVolSummary>();

            try
            {
                // Ids are joined as text, so [1, 2] gives "1,2"; 0 is sent as it is.
                String[] volumeIds = (
                   from o in volNo
                   select o.ToString()).ToArray();
                String volumeID = String.Join(",", volumeIds);

                // The id list goes in the POST body, together with Volume_Info=1.
                String postBody = String.Format("volumeID={0}&Volume_Info=1", volumeID);

                response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/disk_manage.cgi",
                        "func=extra_get&store=volumeInfo",
                        postBody,
                        timeout);

                if (response == null)
                {
                    return null;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetVolsInfo(volNo, cacheUsed, timeout));
                    }
                    return null;
                }

                reader.ReadToFollowing("Volume_Info");
                XmlReader volumeListReader = reader.ReadSubtree();
                // Each row element is one volume, and its fields are expected in the order read
                // below, from vol_no to lv_threshold.
                while (volumeListReader.ReadToFollowing("row"))
                {
                    StructVolSummary tmpVolSummary = new StructVolSummary();

                    reader.ReadToFollowing("vol_no");
                    // vol_no is converted with -1 as the fallback. A row giving -1 returns null
                    // for the whole call, although rows stored before it stay in _nas.VolsInfo.
                    int tmpVolId = UnitUtil.ConvertStringToInt(reader.ReadString(), -1);
                    tmpVolSummary.volID = tmpVolId;

                    if (tmpVolId == -1)
                    {
                        return null;
                    }

                    reader.ReadToFollowing("vol_label");
                    tmpVolSummary.volLabel = reader.ReadString();

                    reader.ReadToFollowing("capacity_bytes");
                    tmpVolSummary.volCapacity = reader.ReadString();
                    reader.ReadToFollowing("freesize_bytes");
                    tmpVolSummary.volFreeSize = reader.ReadString();

                    reader.ReadToFollowing("used_percent");
                    // The percent sign and spaces are trimmed, so "45 %" becomes "45".
                    tmpVolSummary.volUsed = reader.ReadString().TrimEnd(' ', '%');

                    reader.ReadToFollowing("vol_status");
                    // vol_status is converted with 1 as its fallback.
                    tmpVolSummary.volStatus = UnitUtil.ConvertStringToInt(reader.ReadString(), 1);

                    // EncFS
                    reader.ReadToFollowing("encryptfs_bool");
                    tmpVolSummary.bEncryptfs = NasUtil.ConvertBoolString(reader.ReadString());

                    // encryptfs_active_bool is read only for encrypted volumes, and only the text
                    // "0" makes the stored flag active. Any other text, or an unencrypted volume,
                    // gives inactive.
                    reader.ReadToFollowing("encryptfs_active_bool");
                    string isEncryptfsActive = "0";
                    if (tmpVolSummary.bEncryptfs)
                    {
                        if (reader.ReadString() == "0")
                        {
                            isEncryptfsActive = "1";
                        }
                    }
                    tmpVolSummary.bEncryptfsActive = NasUtil.ConvertBoolString(isEncryptfsActive);

                    reader.ReadToFollowing("vol_mount_path");
                    tmpVolSummary.volPath = reader.ReadString();

                    reader.ReadToFollowing("volume_type");
                    tmpVolSummary.volType = UnitUtil.ConvertStringToInt(reader.ReadString(), -1);

                    reader.ReadToFollowing("unclean");
                    tmpVolSummary.unclean = reader.ReadString();

                    reader.ReadToFollowing("lv_type");
                    // bLegacy is true only for the exact lv_type "legacy_thick".
                    tmpVolSummary.bLegacy = reader.ReadString().Equals("legacy_thick");

                    reader.ReadToFollowing("poolID");
                    tmpVolSummary.poolID = reader.ReadString();

                    reader.ReadToFollowing("thin_volume");
                    tmpVolSummary.isThinVol = false;
                    string tmpBool = reader.ReadString();
                    // thin_volume is compared without regard to case, so "YES" and "Yes" also mark
                    // a thin volume.
                    if (tmpBool.ToLower() == "yes")
                    {
                        tmpVolSummary.isThinVol = true;
                    }

                    reader.ReadToFollowing("realsize_kb");
                    tmpVolSummary.volRealSizeKB = reader.ReadString();

                    reader.ReadToFollowing("lv_threshold");
                    tmpVolSummary.volThreshold = reader.ReadString().TrimEnd(' ', '%');

                    // The protocol fields are not part of this reply and are stored as empty
                    // strings.
                    tmpVolSummary.cifsEnable = "";
                    tmpVolSummary.nfsEnable = "";
                    tmpVolSummary.afpEnable = "";
                    tmpVolSummary.ftpEnable = "";

                    // An existing cache entry for the id is replaced. The returned dictionary
                    // holds only rows from this reply, while _nas.VolsInfo keeps everything read
                    // so far.
                    if (_nas.VolsInfo.ContainsKey(tmpVolId))
                    {
                        _nas.VolsInfo.Remove(tmpVolId);
                    }
                    _nas.VolsInfo.Add(tmpVolId, tmpVolSummary);
                    volsInfo.Add(tmpVolId, tmpVolSummary);    
                }

                return volsInfo;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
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

        /// <summary>
        /// "getSharesInfo" + NAS's checking
        /// FW-241: fix plug-in's bug of detecting NAS storeType for different cases
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="cacheUsed"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override Boolean IsDatastoreDestroyable(String remotePath, Boolean cacheUsed = true, int timeout = DEFAULT_TIMEOUT) // for FAILOVER Message-trigger
        {
            // Returns true only when four checks pass: the datastore's share exists, its volume's
            // label starts with "ds", that volume reports exactly one folder, and no LUN of a type
            // other than 0 sits at the volume's mount path. Any failed lookup gives false.
            StructSharesInfo shareInfo = GetSharesInfo(cacheUsed, NasUtil.DEFAULT_TIMEOUT);
            if (shareInfo == null)
            {
                return false;
            }

            Regex sharePathReg = new Regex("^(?<fullName>(?<share>/share)?/(?<folderName>.+))$");
            Match pathMatch = sharePathReg.Match(remotePath);

            if (!pathMatch.Success)
            {
                return false;
            }

            String datastoreName = pathMatch.Groups["folderName"].Value;

            List<StructShareSummary> shareDdList = shareInfo.shareList;

            String shareName = "";
            int volumeNo = 0;

            bool findShare = false;

            // The share name must equal the datastore name exactly, so "ds1" does not match
            // "ds10". volumeNo is that share's selectVolume.
            foreach (StructShareSummary temp in shareDdList)
            {
                shareName = temp.shareName;

                volumeNo = temp.selectVolume;

                if (shareName.Equals(datastoreName))
                {
                    findShare = true;
                    break;
                }
            }

            if (!findShare)
            {
                return false;
            }

            // check volumeInfo to get the FolderCounter
            List<StructShareVolumeInfo> volumeInfoList = shareInfo.volumeList;
            int folderCounter = 0 ;
            Boolean checkVolumeInfo = false;

            foreach (StructShareVolumeInfo tempVInfo in volumeInfoList)
            {  // it should be avaliable to get the infomation of selected volume by finding indexValue, it won't be larger than boundary value
                // The volume entry is matched by number. A label that does not start with "ds"
                // (case-sensitive) gives false at once.
                if (tempVInfo.volumeNo == volumeNo)
                {
                    if (!tempVInfo.volName.StartsWith("ds"))
                    {
                        return false;
                    }
                    checkVolumeInfo = true;
                    folderCounter = tempVInfo.folderCounter;
                    break;
                }
            }

            if (!checkVolumeInfo)
            {
                return false;
            }

            // check folder is selected for the target share. It should not contain folder
            if (folderCounter != 1)
            {
                // Any FolderCounter other than 1 gives false.
                return false;
            }

            // get back the volume info
            List<StructLunInfo> lunInfoList = GetLunList(true, NasUtil.DEFAULT_TIMEOUT);

            // The LUN list is always taken with cacheUsed true, whatever this method was passed.
            if (lunInfoList == null)
            {
                return false;
            }

            List<String> pathUsed = new List<String>();

            foreach (StructLunInfo tempLunInfo in lunInfoList)
            {
                // Only LUNs whose lunType is not 0 are collected; GetLunList sets 0 when
                // VolumeBase is "yes".
                if (tempLunInfo.lunType != 0)
                {
                    pathUsed.Add(tempLunInfo.lunPath);
                }
            }

            // get all volume info
            Dictionary<int, StructVolSummary> volsInfo = GetVolsInfo(new object[] { 0 }, cacheUsed, NasUtil.DEFAULT_TIMEOUT);

            // Volume 0 requests every volume, from the cache when cacheUsed allows.
            if (volsInfo == null)
            {
                return false;
            }

            foreach (KeyValuePair<int, StructVolSummary> entry in volsInfo)
            {
                int volumeIndex = entry.Key;
                StructVolSummary volSummary = entry.Value;
                String volumePath = volSummary.volLabel;
                int indexValue = volSummary.volID;

                // The matching volume is destroyable only if none of the collected LUN paths
                // equals its mount path; no volume with that number gives false. Example: share
                // "ds1" on volume 3, label "ds1", FolderCounter 1, and no collected path equal to
                // volume 3's path returns true.
                if (indexValue == volumeNo)
                {
                    foreach(String tempPath in pathUsed)
                    {
                        if (volSummary.volPath.Equals(tempPath))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
                
        }


        /// <summary>
        /// Get all shared share information
        /// use volumn index to get available information
        /// 1. this will cause the method call "refreshHostStorageInformationSortOfImmediately" will be fail
        /// 2. we think this will not affected the normal behavior
        /// for this reason, we can delay 1~2 seconds or recover the getVolumeInfo2's content in future
        /// and another checking will back to the version before 3.7.4
        /// FW-241: get the number of shared folder of each volume shareInfos[].selectVolume <= <volumeInfo><volumeValue>
        /// </summary>
        /// <param name="cacheUsed"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override StructSharesInfo GetSharesInfo(bool cacheUsed = true, int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // A cached result is returned as it is whenever allowed. Callers pass false to force a
            // new request, as RemoveVolume does.
            if (cacheUsed && _nas.ShareInfo != null)
            {
                return _nas.ShareInfo;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            StructSharesInfo s = new StructSharesInfo();
            s.shareList = new List<StructShareSummary>();
            s.volumeList = new List<StructShareVolumeInfo>();

            try
            {
                String postBody = string.Format("type=10");

                // The share list is posted to privRequest.cgi with body type=10. The reply holds
                // share and volume elements under shareInfo.
                response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/priv/privRequest.cgi",
                        "subfunc=share",
                        postBody,
                        timeout);

                if (response == null)
                {
                    return null;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetSharesInfo(cacheUsed, timeout));
                    }
                    return null;
                }

                reader.ReadToFollowing("shareInfo");
                // Every element under shareInfo is visited. Only supportACL, share and volume are
                // used, and anything else is skipped.
                using (XmlReader shareInfoReader = reader.ReadSubtree())
                {
                    while (shareInfoReader.Read())
                    {
                        if (shareInfoReader.NodeType == XmlNodeType.Element)
                        {
                            switch (shareInfoReader.Name)
                            {
                                case "supportACL":
                                    // supportACL is read through the outer reader. A non-integer
                                    // value throws, and the method returns null without updating
                                    // the cache.
                                    s.supportAcl = int.Parse(reader.ReadString());
                                    continue;

                                case "share":
                                    StructShareSummary ss = new StructShareSummary();
                                    // Each share's children are expected as shareName, hidden,
                                    // encrypted and selectVolume, in that order. All but the name
                                    // must be integers.
                                    shareInfoReader.ReadToDescendant("shareName");
                                    ss.shareName = shareInfoReader.ReadString();
                                    shareInfoReader.ReadToNextSibling("hidden");
                                    ss.hidden = int.Parse(shareInfoReader.ReadString());
                                    shareInfoReader.ReadToNextSibling("encrypted");
                                    ss.encrypted = int.Parse(shareInfoReader.ReadString());
                                    shareInfoReader.ReadToNextSibling("selectVolume");
                                    ss.selectVolume = int.Parse(shareInfoReader.ReadString());
                                    s.shareList.Add(ss);
                                    continue;

                                case "volume":
                                    StructShareVolumeInfo sv = new StructShareVolumeInfo();
                                    // Each volume's children are volumeValue, volumeLabel and
                                    // FolderCounter, in that order. IsDatastoreDestroyable uses
                                    // the label and the counter.
                                    shareInfoReader.ReadToDescendant("volumeValue");
                                    sv.volumeNo = int.Parse(shareInfoReader.ReadString());
                                    shareInfoReader.ReadToNextSibling("volumeLabel");
                                    sv.volName = shareInfoReader.ReadString();
                                    shareInfoReader.ReadToNextSibling("FolderCounter");
                                    sv.folderCounter = int.Parse(shareInfoReader.ReadString());
                                    s.volumeList.Add(sv);
                                    continue;
                            }
                        }

                    }               
                }

                // The cache is replaced only after the whole reply has been parsed; the retried
                // call also honours cacheUsed.
                _nas.ShareInfo = s;

                return _nas.ShareInfo;
            }
            catch (Exception e)
            {
                Console.Write(e);
                return null;
            }
            finally
            {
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

        /// <summary>
        /// Get Lun List
        /// </summary>
        /// <param name="cacheUsed"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override List<StructLunInfo> GetLunList(bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT)
        {
            // Same cache rule as GetSharesInfo: a cached list is returned whenever cacheUsed is
            // true.
            if (cacheUsed && _nas.LunList != null)
            {
                return _nas.LunList;
            }

            HttpWebResponse response = null;
            XmlReader reader = null;
            List<StructLunInfo> lunInfoList = new List<StructLunInfo>();

            try
            {
                // lunList=1 goes in the body of the extra_get request, and the LUNs are then read
                // from iSCSILUNList.
                String postBody = string.Format("lunList=1");

                response = NasUtil.GetResponseByPost(_nas,
                        "/cgi-bin/disk/iscsi_portal_setting.cgi",
                        "func=extra_get",
                        postBody,
                        timeout);

                if (response == null)
                {
                    return null;
                }

                // Get the stream containing file list
                reader = XmlReader.Create(response.GetResponseStream());

                // Check the login result
                reader.ReadToFollowing("authPassed");
                String loginStatus = reader.ReadString();

                // Session timeout, then relogin
                if (loginStatus != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(NasUtil.DEFAULT_TIMEOUT) == true)
                    {
                        return Retry(() => GetLunList(cacheUsed, timeout));
                    }
                    return null;
                }

                reader.ReadToFollowing("iSCSILUNList");

                using (XmlReader lunInfoReader = reader.ReadSubtree())
                {
                    while (lunInfoReader.ReadToFollowing("LUNInfo"))
                    {
                        StructLunInfo lunInfo = new StructLunInfo();
                        // Each LUNInfo is read through its own subtree and its children are
                        // matched by name. Their order therefore does not matter, unknown elements
                        // are skipped, and fields whose elements are absent keep their defaults.
                        using (XmlReader eleInfoReader = lunInfoReader.ReadSubtree())
                        {
                            while (eleInfoReader.Read())
                            {
                                if (eleInfoReader.NodeType == XmlNodeType.Element)
                                {
                                    switch (eleInfoReader.Name)
                                    {
                                        case "LUNIndex":
                                            lunInfo.lunIndex = int.Parse(eleInfoReader.ReadString());
                                            continue;

                                        case "LUNPath":
                                            lunInfo.lunPath = eleInfoReader.ReadString();
                                            continue;

                                        case "LUNName":
                                            lunInfo.lunName = eleInfoReader.ReadString();
                                            continue;

                                        case "LUNStatus":
                                            lunInfo.lunStatus = int.Parse(eleInfoReader.ReadString());
                                            continue;

                                        case "LUNThinAllocate":
                                            lunInfo.isThinProvision = (eleInfoReader.ReadString() == "1") ? true : false;
                                            continue;

                                        case "LUNNAA":
                                            lunInfo.lunNaa = eleInfoReader.ReadString();
                                            continue;

                                        // The pool id is stored with a prefix, so "1" becomes
                                        // "Storage Pool 1".
                                        case "poolID":
                                            lunInfo.locatedPool = "Storage Pool " + eleInfoReader.ReadString();
                                            continue;

                                        case "volno":
                                            lunInfo.volIndex = int.Parse(eleInfoReader.ReadString());
                                            continue;

                                        case "LUNTargetList":
                                            using (XmlReader targetInfoReader = eleInfoReader.ReadSubtree())
                                            {
                                                // If a LUN lists several targets, each targetIndex
                                                // overwrites the previous one and the last one
                                                // listed is kept; 2 then 5 leaves 5.
                                                while (targetInfoReader.ReadToFollowing("targetIndex"))
                                                {
                                                    lunInfo.mappedTargetIndex = int.Parse(targetInfoReader.ReadString());
                                                }
                                            }
                                            continue;
                                        case "VolumeBase":
                                            // VolumeBase "yes" gives lunType 0 and any other text
                                            // gives 1. IsDatastoreDestroyable collects the paths
                                            // of LUNs whose type is not 0.
                                            lunInfo.lunType = (eleInfoReader.ReadString() == "yes") ? 0 : 1;
                                            continue;
                                    }
                                }
                            }
                        }
                        lunInfoList.Add(lunInfo);
                    }
                }
                // The cache is replaced only after every LUN has been parsed; a parse error
                // returns null and keeps the old list.
                _nas.LunList = lunInfoList;
                return _nas.LunList;
            }
            catch (Exception e)
            {
                Console.Write(e);
                return null;
            }
            finally
            {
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

        /// <summary>
        /// IscsiSlot don't support
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override StructCacheVolInfo GetCacheVolInfo(int timeout = NasUtil.DEFAULT_TIMEOUT)
        {
            // No request is made, and SSD cache is always reported as off.
            StructCacheVolInfo info = new StructCacheVolInfo();
            info.ssdcache_enable = false;

            return info;
        }

        public override StructDefaultSet GetDefaultSet()
        {
            // Constant defaults: allocation checks on, and compression, deduplication and SSD
            // cache off, for iSCSI and NFS alike.
            StructDefaultSet set = new StructDefaultSet();

            set.iscsi_allocation_check = true;
            set.iscsi_compression_check = false;
            set.iscsi_deduplication_check = false;
            set.iscsi_ssdCache_check = false;

            set.nfs_allocation_check = true;
            set.nfs_compression_check = false;
            set.nfs_deduplication_check = false;
            set.nfs_ssdCache_check = false;

            return set;
        }

        public override StructFeatureSet GetFeatureSet()
        {
            // Constant feature set: file-based iSCSI LUNs only, no block-based LUNs or storage
            // pools, and limits of 1023 for both LUNs and volumes.
            StructFeatureSet set = new StructFeatureSet();
            set.hal = 0;
            set.lvm = 0;
            set.fileBasedIscsiLun = 1;
            set.blockBasedIscsiLun = 0;
            set.storagePool = 0;
            set.maxStoragePool = 0;
            set.maxIscsiLun = 1023;
            set.maxVolume = 1023;
            set.alua = 0;
            set.dedup = 0;
            set.compress = 0;
            return set;
        }

        #endregion //Service Method Override
    }
}
