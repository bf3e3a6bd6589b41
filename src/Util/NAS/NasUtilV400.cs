/*
 * Talks to a storage device's CGI endpoints over HTTP and keeps the shared _nas object in step
 * with what the device reports. Most requests are posted and answered in XML, which is read
 * forward-only with XmlReader. Each method checks the authPassed element first. When it is not
 * "1", the method logs in once and runs itself again through Retry, unless _retrying is already
 * set. Lookups (iSCSI targets, LUNs, ACLs, pools, limits, service bindings) write into _nas.
 * Creation and deletion calls are followed by polling helpers that wait for the device to finish.
 * Three of those helpers share the maxRetryCount limit.
 */
using ZENRATEC.VSClient.Util.Unit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// NasUtil for ZENRATEC NAS whose FW is 4.0.0+ but lower than 4.1.0.
    /// </summary>
    class NasUtilV400 : NasUtilV381
    {
        /// <summary>
        /// Upper bound on polling rounds for WaitVolumeCreating, WaitVolumeReady and
        /// ConfirmToDelete. Each round ends in a 10-second pause, and the counter is local to each
        /// call. WaitLunCreating does not use this field; it uses a fixed time limit instead.
        /// </summary>
        private int maxRetryCount = 300;

        /// <summary>
        /// Adds no state of its own; all shared state, including _nas and _retrying, is used as
        /// inherited.
        /// </summary>
        public NasUtilV400(Nas nas) 
            : base(nas)
        {
        }

        /// <summary>
        /// Fixed answers rather than values read from the device, so callers always take the
        /// target-ACL and create-volume-on-pool paths with this class.
        /// </summary>
        public override bool IsTargetAclEnabled { get { return true; } }
        public override bool IsCreateVolumeOnPoolAvailable { get { return true; } }

        /// <summary>
        /// Fills the iSCSI model from a single get_all response in one forward pass: auth flag, IQN
        /// prefix and postfix, target list, LUN list, then target ACLs. Because the reader never
        /// moves backwards, the response must list these sections in that order. Any exception,
        /// such as a non-numeric LUNStatus or ACL count, makes the method return false.
        /// </summary>
        public override bool GetIscsiInfo(int timeout = DEFAULT_TIMEOUT)
        {
            // Both are declared outside the try so the finally block can close whatever was
            // opened, whichever way the method exits.
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // Returns false at once when no response comes back; nothing in _nas is touched in
                // that case.
                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_portal_setting.cgi", "func=get_all", timeout);
                if (response == null)
                    return false;

                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                var authPassed = reader.ReadString();
                // Any value other than "1", including an empty string when the element is absent,
                // counts as not logged in.
                if (authPassed != "1")
                {
                    // Closing and nulling here frees the connection before the re-run opens its
                    // own, and keeps the finally block from closing it a second time.
                    response.Close();
                    response = null;
                    // With _retrying set, no second login is attempted and the call simply fails.
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                        return Retry(() => GetIscsiInfo(DEFAULT_TIMEOUT));

                    return false;
                }

                reader.ReadToFollowing("targetIQNPrefix");
                // The prefix and postfix are stored immediately, so they change even if parsing of
                // the lists below fails later.
                _nas.TargetIQNPrefix = reader.ReadString();
                reader.ReadToFollowing("targetIQNPostfix");
                _nas.TargetIQNPostfix = reader.ReadString();

                // gen iscsi_share_list
                reader.ReadToFollowing("iSCSITargetList");
                // Targets collect into a local list that replaces _nas.IscsiShareList only after
                // every section has parsed.
                var tempShareList = new List<IscsiShare>();
                // The subtree reader is bounded by iSCSITargetList, so the search for targetInfo
                // stops at that element's end instead of running into the LUN list.
                var reader2 = reader.ReadSubtree();
                while (reader2.ReadToFollowing("targetInfo"))
                {
                    IscsiShare share = new IscsiShare(_nas);
                    // The child fields are read with ReadToNextSibling, which only moves forward,
                    // so they must appear in exactly this order inside each targetInfo.
                    reader2.ReadToDescendant("targetIndex");
                    share.TargetIndex = reader2.ReadString();
                    reader2.ReadToNextSibling("targetName");
                    share.TargetName = reader2.ReadString();
                    reader2.ReadToNextSibling("targetIQN");
                    share.TargetIqn = reader2.ReadString();
                    // The response carries no data for TargetIqn_scb or TargetOwner, so both are
                    // set to empty strings rather than left unset.
                    share.TargetIqn_scb = "";
                    reader2.ReadToNextSibling("targetAlias");
                    share.TargetAlias = reader2.ReadString();
                    reader2.ReadToNextSibling("targetStatus");
                    share.TargetStatus = reader2.ReadString();
                    share.TargetOwner = "";

                    // LUN indexes bound to the target are gathered here. If targetLUNList is
                    // absent, the share gets an empty list.
                    var tmplunList = new List<string>();
                    if (reader2.ReadToNextSibling("targetLUNList"))
                    {
                        var reader3 = reader.ReadSubtree();
                        while (reader3.ReadToFollowing("LUNIndex"))
                        {
                            var lunIndex = reader3.ReadString();
                            tmplunList.Add(lunIndex);
                        }
                    }
                    // Every share ends up with a non-null LunList, even when no LUN index was
                    // found.
                    share.LunList = tmplunList;

                    tempShareList.Add(share);
                }

                // gen iscsi_lun_list
                reader.ReadToFollowing("iSCSILUNList");
                // LUNs are gathered the same way as targets, with a subtree reader bounded by
                // iSCSILUNList.
                var tempLunList = new List<IscsiLun>();
                var reader4 = reader.ReadSubtree();
                while (reader4.ReadToFollowing("LUNInfo"))
                {
                    IscsiLun lun = new IscsiLun();
                    reader4.ReadToDescendant("LUNIndex");
                    lun.LunIndex = reader4.ReadString();
                    reader4.ReadToNextSibling("LUNName");
                    lun.LunName = reader4.ReadString();
                    reader4.ReadToNextSibling("LUNPath");
                    lun.LunPath = reader4.ReadString();
                    reader4.ReadToNextSibling("LUNStatus");
                    // int.Parse throws on an empty or non-numeric status, and the outer catch then
                    // turns the whole call into false.
                    lun.LunStatus = int.Parse(reader4.ReadString());
                    reader4.ReadToNextSibling("LUNTargetList");
                    // Each row under LUNTargetList yields one flag, true only for the exact text
                    // "1". For example, rows holding "1" and "0" give [true, false].
                    var reader5 = reader4.ReadSubtree();
                    var lunEnableList = new List<bool>();
                    while (reader5.ReadToFollowing("row"))
                    {
                        reader5.ReadToDescendant("LUNEnable");
                        lunEnableList.Add(reader5.ReadString().Equals("1"));
                    }
                    lun.LunEnable = lunEnableList;
                    tempLunList.Add(lun);
                }

                // get targetAcl
                reader.ReadToFollowing("targetACL");
                // ACL rows are read from the targetACL subtree. Each row gives a target IQN and
                // the number of initiator IQNs to read after targetInitInfo.
                var tempAclList = new List<IscsiTargetAcl>();
                var reader6 = reader.ReadSubtree();
                while (reader6.ReadToFollowing("row"))
                {
                    IscsiTargetAcl acl = new IscsiTargetAcl();
                    reader6.ReadToDescendant("targetIQN");
                    acl.TargetIQN = reader6.ReadString();
                    reader6.ReadToNextSibling("targetInitListCnt");
                    // The count decides how many initiatorIQN elements are read. For example, a
                    // count of 2 reads the next two initiatorIQN values. A count of 0 leaves the
                    // list empty.
                    var initCnt = int.Parse(reader6.ReadString());
                    var tmpInitList = new List<string>();
                    reader6.ReadToFollowing("targetInitInfo");
                    for (int i = 0; i < initCnt; i++)
                    {
                        reader6.ReadToFollowing("initiatorIQN");
                        tmpInitList.Add(reader6.ReadString());
                    }
                    acl.InitIQNList = tmpInitList;
                    tempAclList.Add(acl);
                }

                // The three lists are replaced together only after all sections have parsed, so a
                // failure partway leaves the previous lists in place.
                _nas.IscsiShareList = tempShareList;
                _nas.IscsiLunList = tempLunList;
                _nas.IscsiTargetAclList = tempAclList;

                return true;
            }
            catch
            {
                // Errors are swallowed without logging; callers see only false.
                return false;
            }
            finally
            {
                // The reader is closed before the response whose stream it reads.
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Builds the storage pool list from two requests. get_enclosure yields block pools as
        /// IscsiPool, and get_volume yields volumes as NfsPool. Both go into _nas.StoragePoolList.
        /// An exception while reading the first part is logged and the second part still runs, so
        /// the result reflects only the second part. A null response or a failed login in the first
        /// part ends the call early.
        /// </summary>
        public override bool GetPoolInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            // init
            _nas.StoragePoolList = new List<StoragePool>();

            // The list has already been replaced with an empty one, so any failure below leaves it
            // empty or only partly filled.
            try
            {
                try // get iSCSI pools
                {
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=get_enclosure&enclosureID=0", timeout);
                    if (response == null)
                    {
                        return false;
                    }

                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(DEFAULT_TIMEOUT))
                            return Retry(() => GetPoolInfo(DEFAULT_TIMEOUT));
                        return false;
                    }
                    // Each row under Pool_Info describes one pool. The subtree reader keeps the
                    // search for row from running past Pool_Info.
                    reader.ReadToFollowing("Pool_Info");
                    var reader2 = reader.ReadSubtree();
                    while (reader2.ReadToFollowing("row"))
                    {
                        IscsiPool pool = new IscsiPool();
                        reader2.ReadToDescendant("poolID");
                        pool.ID = reader2.ReadString();
                        // Each nested RAID row adds one entry to RaidLevel and one to
                        // RaidStatusString. The two lists run in parallel, so index i in both
                        // refers to the same RAID group.
                        reader2.ReadToNextSibling("Pool_Raid_Info");
                        var raidReader = reader2.ReadSubtree();
                        pool.RaidLevel = new List<string>();
                        pool.RaidStatusString = new List<string>();
                        while (raidReader.ReadToFollowing("row"))
                        {
                            raidReader.ReadToFollowing("raid_level");
                            pool.RaidLevel.Add(raidReader.ReadString());

                            raidReader.ReadToNextSibling("member_status");
                            pool.RaidStatusString.Add(raidReader.ReadString());
                        }
                        // ReadToFollowing is used here instead of a sibling move, because the RAID
                        // subtree reader has moved the position inside Pool_Raid_Info.
                        reader2.ReadToFollowing("pool_status");
                        pool.StatusString = reader2.ReadString();
                        reader2.ReadToNextSibling("capacity_bytes");
                        // Capacities are parsed as decimal byte counts; a non-numeric value throws
                        // into the inner catch and stops adding further pools.
                        pool.TotalCapacity = decimal.Parse(reader2.ReadString());
                        reader2.ReadToFollowing("freesize_bytes");
                        pool.FreeCapacity = decimal.Parse(reader2.ReadString());
                        reader2.ReadToFollowing("pool_threshold");
                        // A trailing space and percent sign are trimmed, so a value like "80 %" is
                        // stored as "80".
                        pool.PoolThreshold = reader2.ReadString().TrimEnd(new char[] { ' ', '%' });
                        reader2.ReadToFollowing("pool_used");
                        pool.PoolUsed = reader2.ReadString().TrimEnd(new char[] { ' ', '%' });
                        // The enclosure response carries no owner, disk list or encryption data,
                        // so fixed defaults are stored.
                        pool.PoolOwner = "none";
                        pool.HddList = null;
                        pool.IsEncryptedFS = false;
                        pool.EncryptFsEnabled = false;
                        _nas.StoragePoolList.Add(pool);
                    }
                }
                catch (Exception e)
                {
                    // Only the stack trace is written. Pools added before the failure stay in the
                    // list, and the volume request still runs.
                    Console.WriteLine(e.StackTrace);
                }

                try // get nfs pools
                {
                    // The first response is closed before the variable is reused for the volume
                    // request.
                    if (response != null)
                        response.Close();
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=get_volume", timeout);
                    if (response == null)
                        return false;

                    // The volume response gets no authPassed check; it relies on the login state
                    // of the first request.
                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("Volume_Info");
                    var reader2 = reader.ReadSubtree();
                    while (reader2.ReadToFollowing("row"))
                    {
                        // Each volume row is read with its own subtree reader, and a pool is built
                        // from that row's fields in the order listed.
                        var reader3 = reader2.ReadSubtree();
                        NfsPool pool = new NfsPool();
                        reader3.ReadToDescendant("vol_no");
                        pool.ID = reader2.ReadString();
                        reader3.ReadToNextSibling("vol_label");
                        pool.Label = reader2.ReadString();
                        reader3.ReadToNextSibling("capacity_bytes");
                        pool.TotalCapacity = decimal.Parse(reader2.ReadString());
                        reader3.ReadToNextSibling("freesize_bytes");
                        pool.FreeCapacity = decimal.Parse(reader2.ReadString());
                        reader3.ReadToNextSibling("used_percent");
                        pool.PoolUsed = reader2.ReadString().TrimEnd(new char[] { ' ', '%' });
                        reader3.ReadToNextSibling("vol_status");
                        pool.StatusString = reader2.ReadString();
                        reader3.ReadToNextSibling("encryptfs_bool");
                        // Any value other than "0" marks the volume as encrypted.
                        pool.IsEncryptedFS = reader2.ReadString() == "0" ? false : true;
                        reader3.ReadToNextSibling("encryptfs_active_bool");
                        // True only when the volume is encrypted and encryptfs_active_bool reads
                        // "0". For example, "1" then "0" gives true, and such a volume is skipped
                        // below.
                        pool.EncryptFsEnabled = pool.IsEncryptedFS && reader2.ReadString() == "0";
                        reader3.ReadToNextSibling("vol_mount_path");
                        pool.Path = reader2.ReadString();
                        reader3.ReadToNextSibling("volume_type");
                        var volumeType = reader2.ReadString();
                        reader3.ReadToNextSibling("lv_type");
                        // True only for the exact lv_type text "legacy_thick".
                        pool.bLegacy = reader2.ReadString().Equals("legacy_thick");
                        reader3.ReadToNextSibling("thin_volume");
                        pool.ThinVolume = reader2.ReadString();
                        reader3.ReadToNextSibling("lv_threshold");
                        pool.PoolThreshold = reader2.ReadString().TrimEnd(new char[] { ' ', '%' });
                        // A volume is listed only when it has free space, its volume_type is "1",
                        // "0" or "-1", and EncryptFsEnabled is false. For example, a volume
                        // reporting 0 free bytes is dropped.
                        if (pool.FreeCapacity != 0 && (volumeType == "1" || volumeType == "0" || volumeType == "-1") && !pool.EncryptFsEnabled)
                            _nas.StoragePoolList.Add(pool);
                    }
                    // Reached even when the block-pool part failed with an exception, because that
                    // failure was caught and logged above.
                    return true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                // Only the early returns and the second part's own catch stand between here and a
                // caller; this outer catch covers anything else.
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Reads three device limits in document order: maximum volume size, file-based LUN support
        /// and flexible volume support. It stores them in _nas as it goes. Any parse failure
        /// returns false, and values stored before the failure stay.
        /// </summary>
        public override bool GetNasLimitation(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                response = GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=model_get_limitation", timeout);
                if (response == null)
                    return false;

                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                var authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                        return Retry(() => GetNasLimitation(DEFAULT_TIMEOUT));

                    return false;
                }

                reader.ReadToFollowing("MAX_VOLUME_SIZE");
                var maxVolSize = reader.ReadString();
                // The capacity text is converted by NasUtil.ConvertCapacityString and divided by
                // UnitUtil.GB, so MaxVolumeSize is kept in units of that constant.
                _nas.MaxVolumeSize = NasUtil.ConvertCapacityString(maxVolSize) / Unit.UnitUtil.GB;

                reader.ReadToFollowing("FILE_BASED_SUPPORT");
                var fileBasedSup = reader.ReadString();
                // Any value other than "1", including an empty one, is turned into "0", so
                // ConvertBoolString only ever sees "1" or "0" here.
                if (fileBasedSup != "1")
                    fileBasedSup = "0";
                _nas.FileBasedSupport = NasUtil.ConvertBoolString(fileBasedSup);

                reader.ReadToFollowing("IS_FLEXIBLE_VOLUME_SUPPORT");
                // Unlike the line above, this value is passed through without normalizing.
                _nas.isFlexibleVolumeSupport = NasUtil.ConvertBoolString(reader.ReadString());

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Makes sure initIqn is on the ACL of targetIqn and mirrors each device change in the
        /// local ACL list. With no local ACL, the default initiator is removed on the device and an
        /// empty entry is recorded. If initIqn is already listed, nothing is sent. If the default
        /// initiator is listed, it is removed first. Finally initIqn is added with CHAP off. When
        /// IscsiSecurityEnabled is false, the method returns true and sends nothing.
        /// </summary>
        public override bool AddIscsiAcl(string targetIqn, string initIqn, int timeout = DEFAULT_TIMEOUT)
        {
            if (!_nas.IscsiSecurityEnabled)
                return true;

            // A placeholder initiator that keeps a target's ACL from being empty. DeleteIscsiAcl
            // adds it back when the last real initiator goes, and this method removes it before
            // adding a real one.
            var defInitIqn = "iqn.2004-04.com.zenratec:all:iscsi.default.ffffff";
            HttpWebResponse response = null;
            XmlReader reader = null;
            IscsiTargetAcl acl = null;

            try
            {
                // The cached list is discarded right before the lookup of this target's ACL.
                _nas.IscsiTargetAclList = null;     // acl list need to update
                acl = _nas.GetIscsiTargetAcl(targetIqn);
                // no iscsi acl
                if (acl == null)
                {
                    // The target has no recorded ACL, so the default initiator is removed on the
                    // device before any real initiator is added.
                    var removeInitInfo = string.Format("func=remove_init&targetIQN={0}&initiatorIQN={1}", targetIqn, defInitIqn);
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", removeInitInfo, timeout);
                    if (response == null)
                        return false;
                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        // After a login, the whole method runs again from the start, including the
                        // ACL lookup.
                        return !_retrying && Login(DEFAULT_TIMEOUT) ? Retry(() => AddIscsiAcl(targetIqn, initIqn, timeout)) : false;
                    }
                    reader.ReadToFollowing("result");
                    var resultN = reader.ReadString();
                    // Result "0" means success. Any other value fails the call, and nothing is
                    // recorded locally.
                    if (resultN != "0")
                    {
                        response.Close();
                        response = null;
                        return false;
                    }
                    response.Close();
                    // The new local entry starts empty, so the default-initiator step below is
                    // skipped and the add request follows directly.
                    acl = new IscsiTargetAcl();
                    acl.TargetIQN = targetIqn;
                    acl.InitIQNList = new List<string>();
                    _nas.IscsiTargetAclList.Add(acl);
                }
                else if (acl.InitIQNList.Count != 0 && acl.InitIQNList.Contains(initIqn))
                    return true;

                // delete default init
                if (acl.InitIQNList.Contains(defInitIqn))
                {
                    // Only the local list is consulted to decide whether the device still holds
                    // the default initiator.
                    var removeInitInfo2 = string.Format("func=remove_init&targetIQN={0}&initiatorIQN={1}", targetIqn, defInitIqn);
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", removeInitInfo2, timeout);
                    if (response == null)
                        return false;
                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        return !_retrying && Login(DEFAULT_TIMEOUT) ? Retry(() => AddIscsiAcl(targetIqn, initIqn, timeout)) : false;
                    }
                    reader.ReadToFollowing("result");
                    var resultN = reader.ReadString();
                    // remove default init fail
                    if (resultN != "0")
                    {
                        response.Close();
                        response = null;
                        return false;
                    }
                    response.Close();
                    // The default initiator is dropped locally only after the device confirmed the
                    // removal.
                    acl.InitIQNList.Remove(defInitIqn);
                }

                // The initiator IQN fills both initiatorIQN and initiatorAlias, since placeholder
                // {1} appears twice. CHAP and mutual CHAP are disabled with empty names and
                // passwords.
                var addInitInfo = string.Format("func=add_init&targetIQN={0}&initiatorIQN={1}&initiatorAlias={1}&bCHAPEnable=0&CHAPUserName=&CHAPPasswd=&bMutualCHAPEnable=0&mutualCHAPUserName=&mutualCHAPPasswd=", targetIqn, initIqn);
                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", addInitInfo, timeout);
                reader = XmlReader.Create(response.GetResponseStream());
                // Only the result element of the add request is checked; there is no authPassed
                // check or login retry for this step.
                reader.ReadToFollowing("result");
                var result = reader.ReadString();
                // add init error
                if (result != "0")
                {
                    response.Close();
                    response = null;
                    return false;
                }
                // add init successfully
                acl.InitIQNList.Add(initIqn);

                // The local list now matches the device, so a repeated call for the same initiator
                // returns early without a request.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Removes initIqn from the target's ACL on the device and locally. If that leaves the ACL
        /// empty, the default initiator is added back. When IscsiSecurityEnabled is false, it
        /// returns true and sends nothing. It returns false when no local ACL exists for the
        /// target.
        /// </summary>
        public override bool DeleteIscsiAcl(string targetIqn, string initIqn, int timeout = DEFAULT_TIMEOUT)
        {
            if (!_nas.IscsiSecurityEnabled)
                return true;

            IscsiTargetAcl acl = _nas.GetIscsiTargetAcl(targetIqn);
            var defInitIqn = "iqn.2004-04.com.zenratec:all:iscsi.default.ffffff";
            if (acl == null)
                return false;
            // A list holding the default initiator has no real initiator left to remove, so the
            // call succeeds without a request.
            if (acl.InitIQNList.Contains(defInitIqn))
                return true;

            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // Nothing is removed from the local list until the device reports result "0".
                var removeInitInfo = string.Format("func=remove_init&targetIQN={0}&initiatorIQN={1}", targetIqn, initIqn);
                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", removeInitInfo, timeout);
                if (response == null)
                    return false;
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                var authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    // After a successful login, the whole deletion runs again from the start.
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                        return Retry(() => DeleteIscsiAcl(targetIqn, initIqn, timeout));
                }
                reader.ReadToFollowing("result");
                var resultN = reader.ReadString();
                // remove iscsi acl fail
                if (resultN != "0")
                    return false;
                // Removing an IQN that is not in the list leaves the list unchanged.
                acl.InitIQNList.Remove(initIqn);
                // need to add default init to avoid iscsi anonymous
                if (acl.InitIQNList.Count == 0)
                {
                    // The same variable is reused, but this request is add_init for the default
                    // initiator, with CHAP disabled as in AddIscsiAcl.
                    removeInitInfo = string.Format("func=add_init&targetIQN={0}&initiatorIQN={1}&initiatorAlias={1}&bCHAPEnable=0&CHAPUserName=&CHAPPasswd=&bMutualCHAPEnable=0&mutualCHAPUserName=&mutualCHAPPasswd=", targetIqn, defInitIqn);
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_target_setting.cgi", removeInitInfo, timeout);
                    if (response == null)
                        return false;
                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        // A failed auth check on this second request returns false without
                        // attempting a login.
                        return false;
                    }
                    reader.ReadToFollowing("result");
                    resultN = reader.ReadString();
                    // add default init fail
                    if (resultN != "0")
                        return false;
                    // Recorded locally only after the device accepted it, so a later AddIscsiAcl
                    // will remove it first.
                    acl.InitIQNList.Add(defInitIqn);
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
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Asks the device to remove a LUN in the background and then waits for it to disappear
        /// from the LUN list. Returns true once the remove request reports result "0"; the outcome
        /// of the wait is not used.
        /// </summary>
        public override bool DeleteIscsiLun(string lunIndex, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            try
            {
                // "&run_background=" + 1 becomes the text "&run_background=1".
                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi", "func=remove_lun&LUNIndex=" + lunIndex + "&run_background=" + 1, timeout);

                if (response == null)
                    return false;

                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                var authPassed = reader.ReadString();
                if (authPassed != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                        return Retry(() => DeleteIscsiLun(lunIndex, DEFAULT_TIMEOUT));

                    return false;
                }
                reader.ReadToFollowing("result");
                var result = reader.ReadString();
                if (result != "0")
                    return false;
                // Blocks until the LUN no longer appears in the device's list, or until
                // ConfirmToDelete gives up.
                ConfirmToDelete(lunIndex);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Creates a block-based LUN (FileIO=no) in the given pool and waits until it is ready. It
        /// returns the new LUN index, or null on a missing response, a negative or non-numeric
        /// result, a failed wait or any exception. The LUN name also serves as LUNPath. Threshold
        /// and sector size are fixed at 80 and 512.
        /// </summary>
        public override string CreateIscsiLun(string lunName, IscsiPool pool, string capacity, bool thin, string targetIndex, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // LUNThinAllocate is "1" for thin and "0" for thick.
                var thinAllocate = "0";
                if (thin)
                    thinAllocate = "1";
                // lv_ifssd is "yes" only when ssdCache is exactly 1; any other value gives "no".
                var arg = string.Format(
                    "func=add_lun&FileIO=no&LUNName={0}&LUNPath={0}&poolID={1}&LUNCapacity={2}&LUNThinAllocate={3}&targetIndex={4}&lv_threshold=80&LUNSectorSize=512&lv_ifssd={5}",
                    lunName, pool.ID, capacity, thinAllocate, targetIndex, ssdCache == 1 ? "yes" : "no");

                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi", arg, timeout);
                if (response == null)
                    return null;
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("result");
                // The result element carries the new LUN index. A negative number means the device
                // refused, for example "-1" returns null.
                var lunIndex = reader.ReadString();
                if (int.Parse(lunIndex) < 0)
                    return null;

                // The wait uses DEFAULT_TIMEOUT for each poll request rather than the timeout
                // passed in.
                if (!WaitLunCreating(lunIndex, DEFAULT_TIMEOUT))
                    return null;

                return lunIndex;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// File-based variant (FileIO=yes). LUNPath is the pool's Path, the mount path read from
        /// vol_mount_path in GetPoolInfo, and no poolID is sent. Results and failures are handled
        /// exactly as in the IscsiPool overload.
        /// </summary>
        public override string CreateIscsiLun(string lunName, NfsPool pool, string capacity, bool thin, string targetIndex, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                var thinAllocate = "0";
                if (thin)
                    thinAllocate = "1";

                var arg = string.Format(
                    "func=add_lun&FileIO=yes&LUNName={0}&LUNPath={1}&LUNCapacity={2}&LUNThinAllocate={3}&lv_threshold=80&targetIndex={4}&LUNSectorSize=512&lv_ifssd={5}",
                    lunName, pool.Path, capacity, thinAllocate, targetIndex, ssdCache == 1 ? "yes" : "no");

                response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi", arg, timeout);
                if (response == null)
                    return null;
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("result");
                var lunIndex = reader.ReadString();
                if (int.Parse(lunIndex) < 0)
                    return null;

                if (!WaitLunCreating(lunIndex, DEFAULT_TIMEOUT))
                    return null;

                return lunIndex;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Creates a volume in the pool and then a share on it. The steps run in a fixed order:
        /// create the volume, wait for any creation to finish, pause 5 seconds, wait for the new
        /// volume's status to settle, then create the share. Returns false on any failed step or
        /// exception.
        /// </summary>
        public override bool CreateNfsShareOnPool(string shareName, string poolID, string capacity, bool thin, int ssdCache, int compress, int dedup, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                // lv_type uses "1" for thin and "2" otherwise, a different encoding from
                // LUNThinAllocate in CreateIscsiLun.
                var thinAllocate = "2";
                if (thin)
                    thinAllocate = "1";
                // The capacity text is parsed as decimal and multiplied by UnitUtil.GB. For
                // example, "10" becomes 10 times that constant. Non-numeric text throws, and the
                // call returns false.
                var volSize = decimal.Parse(capacity) * Unit.UnitUtil.GB;
                var volumeSize = volSize.ToString();

                var argument = string.Format(
                   "func=volume_mgmt&vol_create=1&poolID={0}&writeCache=yes&lv_type={1}&lv_capacity={2}&lv_threshold=80&lv_ifssd=no&volumeLabel={3}&encrypt=no",
                   poolID, thinAllocate, volumeSize, shareName);

                response = GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", argument, timeout);
                if (response == null)
                    return false;

                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("result");
                // The result element holds the new volume ID, and a negative value means creation
                // failed.
                var volumeId = reader.ReadString();
                if (int.Parse(volumeId) < 0)
                {
                    return false;
                }

                // The return value is not checked, so even a timed-out wait continues to the
                // readiness check.
                WaitVolumeCreating();
                Thread.Sleep(5 * 1000);
                // Waits until this volume's vol_status is no longer 1, 2 or 3.
                if (!WaitVolumeReady(volumeId))
                    return false;

                // Uses the default timeout rather than the one passed in.
                if (CreateNfsShareOnVolume(shareName, volumeId, NasUtil.DEFAULT_TIMEOUT))
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Creates a share on an existing volume by posting a share form to wizReq.cgi. The form
        /// denies guest access, sets hidden=1 and leaves quota, comment and recycle bin off.
        /// Success is judged only by authPassed being "1". No result element is read, and there is
        /// no login retry.
        /// </summary>
        public override bool CreateNfsShareOnVolume(string shareName, string volumeID, int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            try
            {
                string argument = string.Format(
                    "share_name={0}&comment=&guest=deny&hidden=1&oplocks=1&wizard_filter=&user_wizard_filter=&userd_len=0&userw_len=0&useno_len=0&access_r=setup_users&img_file_path=&path_type=auto&recycle_bin=0&recycle_bin_administrators_only=0&quotaRadio=0&quotaSettings=&quota_size=&vol_no={1}",
                   shareName, volumeID);
                response = GetResponseByPost(_nas, "/cgi-bin/wizReq.cgi", "wiz_func=share_create&action=add_share", argument,timeout);
                if (response == null)
                    return false;
                reader = XmlReader.Create(response.GetResponseStream());
                reader.ReadToFollowing("authPassed");
                var authPassed = reader.ReadString();
                if (authPassed == "1")
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Polls the device every 10 seconds until vol_creating_process reads 0, which means no
        /// volume creation is running. Returns false on a null response, on a failed login, or
        /// after maxRetryCount rounds.
        /// </summary>
        private bool WaitVolumeCreating()
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            // Each poll uses the default request timeout; no caller-supplied timeout is taken.
            var timeout = NasUtil.DEFAULT_TIMEOUT;
            var i = 0;

            while (true)
            {
                try
                {
                    var args = "func=extra_get&extra_vol_index=1";
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "store=volumeList", args, timeout);
                    if (response == null)
                        return false;

                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        // A successful login re-runs the wait from scratch, so the round counter
                        // starts over at zero.
                        if (!_retrying && Login(timeout))
                            return Retry(() => WaitVolumeCreating());

                        return false;
                    }
                    reader.ReadToFollowing("vol_creating_process");
                    var volCreatingProcess = reader.ReadString();
                    // Status 1, like any status other than 0, means a creation is still running.
                    // The loop polls every 10 seconds, at most maxRetryCount times, which is about
                    // 50 minutes at 300 retries.
                    if (int.Parse(volCreatingProcess) != 0)
                    {
                        Thread.Sleep(10 * 1000);
                        i++;
                        if (i >= this.maxRetryCount)
                            return false;
                        continue;
                    }
                    else if (int.Parse(volCreatingProcess) == 0)
                        return true;
                }
                catch (Exception ex)
                {
                    // Exceptions count toward the retry total, with the same pause and limit.
                    Console.WriteLine(ex);
                    Thread.Sleep(10 * 1000);
                    i++;
                    if (i >= this.maxRetryCount)
                        return false;
                    continue;
                }
                finally
                {
                    // The finally block runs on every pass, including those ended by continue, so
                    // each response is closed before the next request is made.
                    if (reader != null)
                        reader.Close();
                    if (response != null)
                        response.Close();
                }
            }
        }

        /// <summary>
        /// Polls a volume's vol_status every 10 seconds. A negative status fails at once, and 1, 2
        /// or 3 mean keep waiting. Any other value, such as 0, counts as ready. For example,
        /// statuses 2, 2, 0 give two 10-second pauses and then true. Failed rounds and exceptions
        /// both count toward maxRetryCount.
        /// </summary>
        private bool WaitVolumeReady(string volumeId)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;
            var timeout = NasUtil.DEFAULT_TIMEOUT;
            var i = 0;

            while (true)
            {
                try
                {
                    // Queries only the given volume ID, unlike WaitVolumeCreating, which reads the
                    // general volume list.
                    var argument = string.Format("volumeID={0}&func=extra_get&Volume_Info=1", volumeId);
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "store=volumeInfo", argument, timeout);
                    if (response == null)
                        return false;

                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(timeout))
                            return Retry(() => WaitVolumeReady(volumeId));
                        return false;
                    }

                    reader.ReadToFollowing("vol_status");
                    var volStatus = int.Parse(reader.ReadString());
                    // A negative status ends the wait at once instead of being polled again.
                    if (volStatus < 0)
                        return false;
                    if (volStatus == 1 || volStatus == 2 || volStatus == 3)
                    {
                        Thread.Sleep(10 * 1000);
                        i++;
                        if (i >= this.maxRetryCount)
                            return false;
                        continue;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Exceptions, for example a non-numeric vol_status, use the same pause and
                    // counter as a busy status.
                    Console.WriteLine(ex);
                    Thread.Sleep(10 * 1000);
                    i++;
                    if (i >= this.maxRetryCount)
                        return false;
                    continue;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    if (response != null)
                        response.Close();
                }
            }
        }

        /// <summary>
        /// Polls a LUN's LUNStatus with GET requests every 3 seconds until it reads "2", then
        /// returns true. Any other status keeps the loop going, because the switch has no default
        /// case. The wait gives up after 600 seconds, counted from entry and checked after each
        /// response. Any exception or failed login returns false immediately.
        /// </summary>
        protected bool WaitLunCreating(string lunIndex, int timeout = DEFAULT_TIMEOUT)
        {
            // The start time is taken before the 3-second initial pause, so that pause counts
            // toward the 600-second limit.
            DateTime stime = DateTime.Now;
            HttpWebResponse response = null;
            XmlReader reader = null;

            // A non-numeric index becomes -1 and, like any negative index, fails without sending a
            // request.
            int lunIndexN = 0;
            try
            {
                lunIndexN = int.Parse(lunIndex);
            }
            catch
            {
                lunIndexN = -1;
            }
            if (lunIndexN < 0)
                return false;

            // A short pause before the first poll gives the device time to register the new LUN.
            Thread.Sleep(3 * 1000);
            while (true)
            {
                DateTime time;

                try
                {
                    string query = "func=extra_get&lun_info=1&lunID=" + lunIndex;
                    response = GetResponseByGet(_nas, "/cgi-bin/disk/iscsi_portal_setting.cgi", query, timeout);

                    // The time is taken after the request returns, so slow requests also use up
                    // the 600-second limit.
                    time = DateTime.Now;

                    if (response == null)
                        return false;

                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(DEFAULT_TIMEOUT))
                            return Retry(() => WaitLunCreating(lunIndex, timeout));
                        return false;
                    }

                    reader.ReadToFollowing("LUNStatus");
                    string result = reader.ReadString();
                    // 1, 0, -1, -2 creating
                    switch (result)
                    {
                        // These statuses mean creation is still running; control falls through to
                        // the time check and another poll.
                        case "1":
                        case "0":
                        case "-1":
                        case "-2":
                            break;
                        // 2 done
                        case "2":
                            // Status "2" is the only value that ends the wait with success.
                            return true;
                    }
                    // For example, a LUN still reporting "0" when 601 seconds have passed returns
                    // false.
                    if (time.Subtract(stime).TotalSeconds > 600) return false;
                    Thread.Sleep(3 * 1000);
                    continue;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    if (response != null)
                        response.Close();
                }
            }
        }

        /// <summary>
        /// Polls the device's LUN list every 10 seconds until lunIndex no longer appears. It
        /// returns true once the LUN is gone. It returns false on a null response, a failed login,
        /// any exception, or after maxRetryCount rounds.
        /// </summary>
        protected bool ConfirmToDelete(string lunIndex)
        {
            HttpWebResponse response = null;
            XmlReader reader = null;

            var i = 0;
            while (true)
            {
                try
                {
                    var existLun = false;
                    // Uses the default timeout for every poll; the method takes no timeout
                    // parameter.
                    response = GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_portal_setting.cgi", "func=extra_get&extra_lun_index=1&lunID=" + lunIndex + "&run_background=" + 1, NasUtil.DEFAULT_TIMEOUT);
                    if (response == null)
                        return false;

                    reader = XmlReader.Create(response.GetResponseStream());
                    reader.ReadToFollowing("authPassed");
                    var authPassed = reader.ReadString();
                    if (authPassed != "1")
                    {
                        response.Close();
                        response = null;
                        if (!_retrying && Login(DEFAULT_TIMEOUT))
                            return Retry(() => ConfirmToDelete(lunIndex));

                        return false;
                    }

                    reader.ReadToFollowing("LUNInfo");
                    var reader2 = reader.ReadSubtree();
                    while (reader2.ReadToFollowing("row"))
                    {
                        reader2.ReadToDescendant("LUNIndex");
                        var tmpLunIndex = reader2.ReadString();
                        // Indexes are compared as exact strings, so "05" does not match "5".
                        if (tmpLunIndex == lunIndex)
                        {
                            existLun = true;
                            break;
                        }
                    }

                    // While the LUN is still listed, the loop pauses and counts a round; otherwise
                    // the deletion is confirmed.
                    if (existLun)
                    {
                        Thread.Sleep(10 * 1000);
                        i++;
                        if (i >= this.maxRetryCount)
                            return false;
                        continue;
                    }
                    else
                        return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    if (response != null)
                        response.Close();
                }
            }
        }

        /// <summary>
        /// Sends no request and always reports SSD cache as disabled.
        /// </summary>
        public override StructCacheVolInfo GetCacheVolInfo(int timeout = DEFAULT_TIMEOUT)
        {
            var info = new StructCacheVolInfo();
            info.ssdcache_enable = false;
            return info;
        }

        /// <summary>
        /// Sends no request and returns fixed capabilities. Storage pools and both LUN kinds are
        /// on, ALUA, dedup and compression are off, and the pool, LUN and volume limits are
        /// constants.
        /// </summary>
        public override StructFeatureSet GetFeatureSet()
        {
            var featureSet = new StructFeatureSet();
            featureSet.hal = 1;
            featureSet.lvm = 1;
            featureSet.fileBasedIscsiLun = 1;
            featureSet.blockBasedIscsiLun = 1;
            featureSet.storagePool = 1;
            featureSet.maxStoragePool = 256;
            featureSet.maxIscsiLun = 1023;
            featureSet.maxVolume = 1023;
            featureSet.alua = 0;
            featureSet.dedup = 0;
            featureSet.compress = 0;
            return featureSet;
        }

        /// <summary>
        /// Reads which services are bound to which network interfaces. The response is loaded into
        /// an XmlDocument and then into an XDocument, so it can be queried with XPath and LINQ.
        /// Each tagService value is a bit mask over the tagEthnet interfaces, in document order.
        /// Returns null on a missing response, a missing or failed auth flag without retry, or any
        /// exception, such as a missing tagEnableServBind element.
        /// </summary>
        public override StructServiceBindingInfo GetServiceBindingInfo(int timeout = DEFAULT_TIMEOUT)
        {
            var ret = new StructServiceBindingInfo();

            HttpWebResponse response = null;

            // Load xml doc.
            XmlDocument doc = new XmlDocument();
            XDocument xDoc = null;

            try
            {
                var argument = string.Format("act=load_cfg");
                // Uses the base class's static GetResponseByPost with a separate query string,
                // subfunc=service_binding, and the act=load_cfg body.
                response = NasUtil.GetResponseByPost(_nas, "/cgi-bin/sys/servicebindingrequest.cgi", "subfunc=service_binding", argument, timeout);
                if (response == null)
                    return null;

                // Get raw string.
                doc.Load(response.GetResponseStream());

                // Restructure.
                var reader = doc.CreateNavigator().ReadSubtree();
                // The navigator's subtree reader turns the loaded XmlDocument into an XDocument
                // for the XPath and LINQ queries below.
                xDoc = XDocument.Load(reader);

                // Get authPassed.
                XElement qDocNode = null;
                // A document without an authPassed element returns null, with no login attempt.
                qDocNode = xDoc.Root.XPathSelectElement("/QDocRoot/authPassed");
                if (qDocNode == null)
                    return null;

                if (qDocNode.Value != "1")
                {
                    response.Close();
                    response = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                        return Retry(() => GetServiceBindingInfo(DEFAULT_TIMEOUT));

                    return null;
                }

                // Get Root element.
                qDocNode = xDoc.Root.XPathSelectElement("/QDocRoot");

                // Get interface name list.
                var ethnetEnumerator = from el in qDocNode.Elements("tagEthnet")
                                       select el;

                // Get interface number.
                int interfaceNum = 0;
                // serviceCnt counts tagService elements in order and is used to pick each
                // service's name by position.
                int serviceCnt = 0;
                List<string> interfaceNameList = new List<string>();
                // interfaceNum ends up equal to the number of tagEthnet elements, and their texts
                // become interfaceNameList in document order.
                foreach (var ele in ethnetEnumerator)
                {
                    interfaceNameList.Add(ele.Value);
                    interfaceNum++;
                }
                ret.interfaceNameList = interfaceNameList;

                // Get all of service by interface enable.
                List<StructServiceBinding> serviceList = new List<StructServiceBinding>();

                // Set binding table.
                var serviceEnumerator = from el in qDocNode.Elements("tagService")
                                        select el;
                foreach (var ele in serviceEnumerator)
                {
                    StructServiceBinding temp = new StructServiceBinding();

                    // Service names come from arrayServiceName by position, so the nth tagService
                    // element takes the nth name; more tagService elements than table entries
                    // throw, and the catch then returns null.
                    temp.serviceName = arrayServiceName[serviceCnt];
                    // Service names are taken by position, so the order of the tagService elements
                    // decides which name each mask gets.
                    serviceCnt++;

                    // The mask is parsed as a long; a non-numeric value throws, and the call
                    // returns null.
                    long data = long.Parse(ele.Value);
                    // curPos starts at bit 0 and moves one bit left per interface, so bit i
                    // belongs to interface i. For example, mask 5 with three interfaces gives
                    // [true, false, true].
                    long curPos = 1;
                    List<bool> tempList = new List<bool>();
                    for (int i = 0; i < interfaceNum; i++)
                    {
                        var value = ((data & curPos) == 0) ? false : true;
                        tempList.Add(value);
                        curPos = curPos << 1;
                    }
                    temp.interfaceEnableList = tempList;
                    serviceList.Add(temp);
                }
                ret.serviceBindingList = serviceList;

                // Get service binding state.
                qDocNode = xDoc.Root.XPathSelectElement("/QDocRoot/tagEnableServBind");
                // Binding counts as enabled only for the exact text "1". If the element is absent,
                // reading Value throws and the call returns null.
                ret.serviceBindingEnable = (qDocNode.Value == "1") ? true : false;

                return ret;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
        }
    }
}
