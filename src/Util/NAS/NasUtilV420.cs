/*
 * Drives a storage appliance through its HTTP CGI endpoints and parses the XML they return: iSCSI
 * LUN removal and target creation, enabling NFS, per-share NFS host lists, network interfaces and
 * an overall health status. Every request method sends its request and reads authPassed. If that
 * is not "1", the method closes the response, logs in again and replays itself once through Retry,
 * unless _retrying is set. SetNfsAcl and DeleteNfsAcl first read the share's list through
 * getNfsAcl, rewrite it and post the whole list back. GetNetworkInfo stores parsed interfaces on
 * _nas, and GetNasStatus reads pool figures and trunk status from the Nas it is given.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using System.Xml;
using System.Collections.Generic;
using ZENRATEC.VSClient.Util.Unit;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Linq;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// Specializes NasUtilV412 by overriding its request methods, all of which share one session
    /// handling through Login, Retry and the _retrying flag.
    /// </summary>
    class NasUtilV420 : NasUtilV412
    {
        /// <summary>
        /// Holds one share's NFS host list as the appliance returns it. Apart from sharename and
        /// access, each field is a comma-separated list with one entry per allowed host. The entry
        /// at position i of permission, squash_option and the anonymous fields therefore belongs to
        /// the host at position i of allowIp, and SetNfsAcl and DeleteNfsAcl rely on that
        /// alignment.
        /// </summary>
        private class NfsAclSetting
        {
            public string sharename;
            public string access;
            public string allowIp;
            public string permission;
            public string squash_option;
            public string anonymous_uid;
            public string anonymous_user;
            public string anonymous_gid;
            public string anonymous_group;
        }

        public NasUtilV420(Nas nas) : base(nas)
        {
        }
        /// <summary>
        /// Asks the appliance to remove a LUN in the background. Returns true only when the result
        /// element is "0" and ConfirmToDelete then runs without throwing. A null response, a failed
        /// re-login, any other result code or any exception gives false. The body is built by
        /// concatenation, so lunIndex must already be fit to place in a form field.
        /// </summary>
        public override bool DeleteIscsiLun(string lunIndex, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi",
                                 "func=remove_lun&LUNIndex=" + lunIndex + "&run_background=1&ha_sync=1", timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                // A session that has expired shows up as authPassed other than "1". The response
                // is closed before re-login so the finally block does not close it twice. The
                // request is made once more after a successful login.
                if (!authPassed.Equals("1"))
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => DeleteIscsiLun(lunIndex, DEFAULT_TIMEOUT));
                    }
                    return false;
                }
                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (!result.Equals("0"))
                {
                    return false;
                }
                else
                {
                    // Runs only after the removal was accepted; if it throws, the catch turns the
                    // call into false even though the appliance took the request.
                    ConfirmToDelete(lunIndex);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The reader is closed before the response it reads from; both are null-checked
                // because an early return or the re-login path may leave either unset.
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
        /// A null response counts as failure, as in DeleteIscsiLun. Only the auth flag is
        /// checked, and no result code is read.
        /// </summary>
        public override bool EnableNfs(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                response = GetResponseByPost(_nas, "/cgi-bin/net/networkRequest.cgi", "subfunc=nfs_srv&apply=1","chk_nfsserver=1", timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (!authPassed.Equals("1"))
                {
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
        /// Adds an iSCSI target that uses targetName as both name and alias, with header and data
        /// digests off and the cluster flag set. Returns the result element's text when it parses
        /// to a non-negative integer. Returns null on a negative code, on non-numeric text
        /// (int.Parse throws and the catch answers), on a null response or on a failed re-login.
        /// </summary>
        public override string CreateIscsiTarget(string targetName, string controllerName, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                String parameters =
                    string.Format("func=add_target&targetName={0}&targetAlias={0}&bTargetDataDigest=0&bTargetHeaderDigest=0&bTargetClusterEnable=1", targetName);
                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", "", parameters, timeout);
                if (response == null)
                {
                    return null;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (!authPassed.Equals("1"))
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => CreateIscsiTarget(targetName, controllerName, timeout));
                    }
                    return null;
                }
                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                int iResult = int.Parse(result);
                if (iResult < 0)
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
        /// Reads a share's current NFS host list into a NfsAclSetting. Returns null on a null
        /// response, a failed re-login or any exception. SetNfsAcl then fails in its catch when it
        /// dereferences the null, and DeleteNfsAcl returns false.
        /// </summary>
        private NfsAclSetting getNfsAcl(String shareName, int timeout = DEFAULT_TIMEOUT)
        {
            NfsAclSetting setting = new NfsAclSetting();
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                response = GetResponseByPost(_nas, "/cgi-bin/priv/privWizard.cgi",
                 "wiz_func=share_nfs_control&action=get_share_nfs_control&sharename="+shareName, "", timeout);
                if (response == null)
                {
                    return null;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (!authPassed.Equals("1"))
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => getNfsAcl(shareName, timeout));
                    }
                    return null;
                }
                // The reader only moves forward, so these reads must follow the order in which the
                // elements appear in the response; an element placed before the one read just
                // ahead of it would be skipped.
                xmlReader.ReadToFollowing("shareName");
                setting.sharename = xmlReader.ReadString();
                xmlReader.ReadToFollowing("access");
                setting.access = xmlReader.ReadString();
                xmlReader.ReadToFollowing("allowIp");
                setting.allowIp = xmlReader.ReadString();
                xmlReader.ReadToFollowing("permission");
                setting.permission = xmlReader.ReadString();
                xmlReader.ReadToFollowing("squash_option");
                setting.squash_option = xmlReader.ReadString();
                xmlReader.ReadToFollowing("anonymous_uid");
                setting.anonymous_uid = xmlReader.ReadString();
                xmlReader.ReadToFollowing("anonymous_user");
                setting.anonymous_user = xmlReader.ReadString();
                xmlReader.ReadToFollowing("anonymous_gid");
                setting.anonymous_gid = xmlReader.ReadString(); 
                xmlReader.ReadToFollowing("anonymous_group");
                setting.anonymous_group = xmlReader.ReadString(); 
                return setting;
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
        /// Fetches interface settings with a GET and builds one NetworkInterface per IPInfo
        /// element. It then derives each interface's trunk port status from the per-NIC link states
        /// in AllNetStatus. _nas.NetworkInterfaceList is replaced only after all of that succeeded.
        /// Any parse error, such as a non-numeric interfaceId, lands in the catch and returns
        /// false, leaving the previous list in place.
        /// </summary>
        public override bool GetNetworkInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                response = GetResponseByGet(_nas, "/cgi-bin/sys/sysRequest.cgi", "subfunc=net_setting", timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (!authPassed.Equals("1"))
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetNetworkInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }
                // These calls descend to the first IPInfo element; the do-while parses before it
                // checks any element name.
                xmlReader.ReadToFollowing("func");
                xmlReader.ReadToFollowing("ownContent");
                xmlReader.ReadToFollowing("IPInfo");
                List<NetworkInterface> networkInterfaces = new List<NetworkInterface>();
                do
                {
                    // ReadSubtree confines the field reads to the current IPInfo, so a field
                    // missing from one interface cannot be taken from the next. Closing the
                    // subreader leaves the outer reader on that IPInfo's end tag.
                    // xmlReaderMoveToNextElement then steps to the next element, whose name
                    // decides whether the loop goes on.
                    System.Xml.XmlReader subReader = xmlReader.ReadSubtree();
                    NetworkInterface networkInterface = new NetworkInterface();
                    subReader.ReadToFollowing("interfaceId");
                    networkInterface.InterfaceId = int.Parse(subReader.ReadString());
                    subReader.ReadToFollowing("interfaceName");
                    networkInterface.InterfaceName = subReader.ReadString();
                    subReader.ReadToFollowing("interfaceMember");
                    networkInterface.interfaceMember = subReader.ReadString();
                    subReader.ReadToFollowing("bondingType");
                    networkInterface.bondingType = _bondingTypeStrToInt(subReader.ReadString());
                    // These values are fixed for every interface parsed here rather than read from
                    // the response.
                    networkInterface.InterfaceSlotID = 0;
                    networkInterface.IsDataPort =  true;
                    subReader.ReadToFollowing("IPType");
                    string iPType = subReader.ReadString();
                    networkInterface.IsFixed = iPType.Equals("static");
                    subReader.ReadToFollowing("IP1");
                    string iP1 = subReader.ReadString();
                    subReader.ReadToFollowing("IP2");
                    string iP2 = subReader.ReadString();
                    subReader.ReadToFollowing("IP3");
                    string iP3 = subReader.ReadString();
                    subReader.ReadToFollowing("IP4");
                    string iP4 = subReader.ReadString();
                    // The address is joined from four separate octet elements, so octets "a", "b",
                    // "c", "d" give "a.b.c.d".
                    networkInterface.IpV4 = iP1+"."+iP2+"."+iP3+"."+iP4;
                    subReader.ReadToFollowing("status");
                    // Only the text "1" marks the interface as up; any other value, an empty one
                    // included, leaves Status false.
                    networkInterface.Status = "1" == subReader.ReadString();
                    subReader.ReadToFollowing("macAddress");
                    networkInterface.MacAddress = subReader.ReadString();
                    networkInterface.ControllerName = "";
                    networkInterfaces.Add(networkInterface);
                    subReader.Close();
                    xmlReaderMoveToNextElement(xmlReader);
                } while (xmlReader.Name.Equals("IPInfo"));
                List<string> NicStatusEnumerable = new List<string>();
                xmlReader.ReadToFollowing("AllNetStatus");
                // The two Read calls move the subtree reader onto AllNetStatus itself and then
                // onto its first child. Each following child whose name starts with "eth" adds its
                // text to the list in document order, so list position n holds the n-th such
                // child. The loop stops at the first node with another name.
                System.Xml.XmlReader netStatusIter = xmlReader.ReadSubtree();
                netStatusIter.Read();
                netStatusIter.Read();
                while (netStatusIter.Name.StartsWith("eth"))
                {
                    NicStatusEnumerable.Add(netStatusIter.ReadString());
                    netStatusIter.Read();
                }
                // Trunk status is worked out only after every NIC state is collected, since
                // interfaceMember indexes into that list.
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    networkInterface.trunkPortStatus = _getTrunkPortStatus(networkInterface.bondingType, networkInterface.interfaceMember, NicStatusEnumerable, networkInterface.Status);
                }
                // _updateServiceBindingInfo is called after the new list is stored, so it sees the
                // freshly parsed interfaces.
                _nas.NetworkInterfaceList = networkInterfaces;
                _updateServiceBindingInfo();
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
        /// Refreshes basic information through GetBasicInfo and returns Unknow if that fails.
        /// Otherwise the result is raised to the largest, by enum order, of the pool statuses, the
        /// pool RAID statuses and a network warning. Pool figures are parsed with double.Parse
        /// outside any try, so a non-numeric PoolUsed or PoolThreshold throws to the caller.
        /// </summary>
        public override NasUtil.NAS_STATUS GetNasStatus(Nas nas, int timeout = DEFAULT_TIMEOUT)
        {
            NasUtil.NAS_STATUS status = NasUtil.NAS_STATUS.Unknow;
            bool result = GetBasicInfo(DEFAULT_TIMEOUT);
            if (!result)
            {
                return NasUtil.NAS_STATUS.Unknow;
            }
            foreach (StoragePool pool in nas.StoragePoolList)
            {
                // Non-legacy NFS pools are left out of the health calculation entirely.
                if (pool is NfsPool && !((NfsPool)pool).bLegacy)
                {
                    continue;
                }
                NasUtil.NAS_STATUS poolStatus = pool.Status;
                double used = double.Parse(pool.PoolUsed);
                double threshold = double.Parse(pool.PoolThreshold);
                // A threshold of zero turns the usage check off. Such a pool adds only its own
                // status, and the continue also skips its RaidStatus.
                if (threshold == 0)
                {
                    if (poolStatus > status)
                    {
                        status = poolStatus;
                    }
                    continue;
                }
                // Usage at or above the threshold replaces the pool's own status with Warning,
                // even a larger one. For example, used 85 with threshold 80 gives Warning, while
                // used 79 keeps the reported status.
                if (used >= threshold)
                {
                    poolStatus = NasUtil.NAS_STATUS.Warning;
                }
                if (poolStatus > status)
                {
                    status = poolStatus;
                }
                if (pool.RaidStatus > status)
                {
                    status = pool.RaidStatus;
                }
            }
            // Pool not found
            if (nas.StoragePoolList.Count == 0)
            {
                status = NasUtil.NAS_STATUS.Warning;
            }
            // networkStatus stays Unknow unless some interface with bondingType 1 has
            // trunkPortStatus 0; it is then merged by the same larger-wins rule as the pools.
            NasUtil.NAS_STATUS networkStatus = NasUtil.NAS_STATUS.Unknow;
            foreach (NetworkInterface netInterface in nas.NetworkInterfaceList)
            {
                // Network trunk port: link fail
                if (netInterface.bondingType == 1 && netInterface.trunkPortStatus == 0)
                {
                    networkStatus = NasUtil.NAS_STATUS.Warning;
                }
            }
            if (networkStatus > status)
            {
                status = networkStatus;
            }
            return status;
        }
        /// <summary>
        /// Returns 1 for a working link and 0 otherwise. With bondingType 0 the interface's own up
        /// state decides. For any other type, interfaceMemberStr lists zero-based positions into
        /// nicStatusStrList, and one member whose state is not "1" gives 0: members "0,2" with
        /// states "1","1","0" give 0. A non-numeric member or one beyond the list throws, which
        /// GetNetworkInfo catches as a failure.
        /// </summary>
        private int _getTrunkPortStatus(int bondingType, string interfaceMemberStr, List<string> nicStatusStrList, bool ipStatus)
        {
            int STATUS_OK = 1;
            int STATUS_NOTOK = 0;
            if (bondingType == 0)
            {
                if (ipStatus == false)
                {
                    return STATUS_NOTOK;
                }
                return STATUS_OK;
            }
            // Each state string becomes true only when it is exactly "1".
            List<bool> nicStatusList = new List<bool>();
            foreach (string nicStatusStr in nicStatusStrList)
            {
                bool tmp = nicStatusStr.Equals("1");
                nicStatusList.Add(tmp);
            }
            foreach (string memberIndex in interfaceMemberStr.Split(','))
            {
                if (nicStatusList[int.Parse(memberIndex)] == false)
                {
                    return STATUS_NOTOK;
                }
            }
            return STATUS_OK;
        }
        /// <summary>
        /// Adds hostIps to the share's NFS list. When NFS security is off, the share is opened to
        /// "*" instead. A null response is treated as failure.
        /// </summary>
        public override bool SetNfsAcl(string shareName, string[] hostIps, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                // A null from getNfsAcl makes the Split below throw, and the catch returns false
                // without posting anything.
                NfsAclSetting oriSetting = getNfsAcl(shareName, DEFAULT_TIMEOUT);
                NfsAclSetting setting = new NfsAclSetting();
                setting.sharename = shareName;
                setting.access = "True";
                String[] allowIPArray = oriSetting.allowIp.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (_nas.NfsSecurityEnabled == true)
                {
                    // A share that is switched off or open to every host ("*") gets its list
                    // replaced by hostIps alone. Each host gets rw, no_root_squash and 65534 as
                    // anonymous group and user, so two hosts give permission "rw,rw".
                    if (oriSetting.access == "False" || oriSetting.allowIp == "*")
                    {
                        setting.allowIp = String.Join(",", hostIps);
                        setting.permission = String.Join(",", Enumerable.Repeat<String>("rw", hostIps.Length).ToArray());
                        setting.squash_option = String.Join(",", Enumerable.Repeat<String>("no_root_squash", hostIps.Length).ToArray());
                        setting.anonymous_group = String.Join(",", Enumerable.Repeat<String>("65534", hostIps.Length).ToArray());
                        setting.anonymous_user = String.Join(",", Enumerable.Repeat<String>("65534", hostIps.Length).ToArray());
                    }
                    else
                    {
                        // Otherwise the fetched object itself is extended: each host not yet
                        // listed is appended with the same defaults, keeping every list the same
                        // length. Hosts already listed keep their existing entries. allowIPArray
                        // is not refreshed inside the loop, so a host given twice in hostIps is
                        // appended twice.
                        setting = oriSetting;
                        foreach (String hostIp in hostIps)
                        {
                            if (!Array.Exists(allowIPArray, element => element.Equals(hostIp)))
                            {
                                setting.allowIp = setting.allowIp + "," + hostIp;
                                setting.permission += ",rw";
                                setting.squash_option += ",no_root_squash";
                                setting.anonymous_group += ",65534";
                                setting.anonymous_user += ",65534";
                            }
                        }

                    }
                }
                else
                {
                    // With NFS security off the share is opened to every host and the fetched list
                    // is discarded.
                    setting.allowIp = "*";
                        setting.permission = "rw";
                        setting.squash_option = "no_root_squash";
                        setting.anonymous_group = "65534";
                        setting.anonymous_user = "65534";
                }
                // access is always sent as TRUE, whatever the setting holds, and the values go
                // into the body without encoding.
                String parameters = string.Format("sharename={0}&access=TRUE&allowIp={1}&permission={2}&squash_option={3}&anonymous_group={4}&anonymous_user={5}", shareName, setting.allowIp, setting.permission, setting.squash_option, setting.anonymous_group, setting.anonymous_user);
                response = GetResponseByPost(_nas, "/cgi-bin/priv/privWizard.cgi", "wiz_func=share_nfs_control&action=set_share_nfs_control", parameters, timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (!authPassed.Equals("1"))
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => SetNfsAcl(shareName, hostIps, timeout));
                    }
                    return false;
                }
                // Success here means only that the session was accepted; no result element is
                // read.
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
        /// Removes the hosts in allowIP from the NFS list of the share named by sharePath. With NFS
        /// security off it returns true without any request. If no host remains, the list is reset
        /// to "*" rather than left empty, which opens the share to every host.
        /// </summary>
        public override bool DeleteNfsAcl(string sharePath, string[] allowIP, int timeout = DEFAULT_TIMEOUT)
        {
            if(_nas.NfsSecurityEnabled == false)
            {
                return true;
            }
            // Accepts "/share/name" or "/name" and keeps the part after the prefix, so
            // "/share/vol1" and "/vol1" both give "vol1". A path without a leading slash does not
            // match and returns false.
            Match match = Regex.Match(sharePath, @"^(?<fullName>(?<share>/share)?/(?<folderName>.+))$");
            if (!match.Success)
            {
                return false;
            }
            String folderName = match.Groups["folderName"].Value;
            HttpWebResponse response = null;
            System.Xml.XmlReader xmlReader = null;
            try
            {
                NfsAclSetting nfsAcl = getNfsAcl(folderName, DEFAULT_TIMEOUT);
                if(nfsAcl == null)
                    return false;
                String allowIPstr = "";
                String permissionStr = "";
                String anonymous_uidStr = "";
                String anonymous_groupStr = "";
                String anonymous_userStr = "";
                // A share already open to every host has no list to trim, so it is left unchanged
                // and reported as success.
                if (nfsAcl.allowIp.Trim() == "*")  
                    return true;
                String[] allowIPArray = nfsAcl.allowIp.Split(new Char[] {',',' '}, StringSplitOptions.RemoveEmptyEntries);
                String[] permissionArray = nfsAcl.permission.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                String[] squashOptionArray = nfsAcl.squash_option.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                String[] anonymous_groupArray = nfsAcl.anonymous_group.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                String[] anonymous_userArray = nfsAcl.anonymous_user.Split(new Char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Hosts not named in allowIP are kept together with the entries at the same index
                // in the other lists, and anonymous_uidStr collects the squash_option entries. If
                // any of those lists is shorter than allowIPArray, indexing throws and the catch
                // returns false.
                for (int i = 0; i < allowIPArray.Length; i++)
                {
                    if (!Array.Exists(allowIP, element => element.Equals(allowIPArray[i])))
                    {
                        if (allowIPstr.Equals(""))
                        {
                            allowIPstr += allowIPArray[i];
                            permissionStr += permissionArray[i];
                            anonymous_uidStr += squashOptionArray[i];
                            anonymous_groupStr += anonymous_groupArray[i];
                            anonymous_userStr += anonymous_userArray[i];
                        }
                        else
                        {
                            allowIPstr += ("," + allowIPArray[i]);
                            permissionStr += ("," + permissionArray[i]);
                            anonymous_uidStr += ("," + squashOptionArray[i]);
                            anonymous_groupStr += ("," + anonymous_groupArray[i]);
                            anonymous_userStr += ("," + anonymous_userArray[i]);
                        }
                    }
                }
                // Removing every host resets the share to all hosts with rw, no_root_squash and
                // guest as anonymous group and user; removing both hosts from "h1,h2" posts
                // allowIp "*".
                if (allowIPstr.Equals(""))
                {
                    allowIPstr += "*";
                    permissionStr += "rw";
                    anonymous_uidStr += "no_root_squash";
                    anonymous_groupStr += "guest";
                    anonymous_userStr += "guest";
                }
                String access = "TRUE";
                String parameters = string.Format("sharename={0}&access={1}&allowIp={2}&permission={3}&squash_option={4}&anonymous_group={5}&anonymous_user={6}", folderName, access, allowIPstr, permissionStr, anonymous_uidStr, anonymous_groupStr, anonymous_userStr);
                response = GetResponseByPost(_nas, "/cgi-bin/priv/privWizard.cgi", "wiz_func=share_nfs_control&action=set_share_nfs_control", parameters, timeout);
                if (response == null)
                {
                    return false;
                }
                xmlReader = System.Xml.XmlReader.Create(response.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (!authPassed.Equals("1"))
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => DeleteNfsAcl(sharePath, allowIP, timeout));
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The exception is written to the console before false is returned; the other
                // methods here return false without output.
                Console.Write(ex);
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
    }
}
