// Stand-in for the storage appliance, not the real device: the CGI handlers. Each reply is built
// from the in-memory state; element order follows the order the plug-in reads them in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApplianceStandIn
{
    public partial class ApplianceServer
    {
        const long GB = ApplianceState.GB;

        class Nic { public int Id; public string Name; public int Slot; public string Mac; }

        List<Nic> Nics
        {
            get
            {
                // The MAC addresses are fixed strings, and the second interface depends only on
                // the IsEs option, whereas a real appliance reports the ports and addresses its
                // hardware has. The list is rebuilt on every read, so each access yields new Nic
                // objects.
                var l = new List<Nic> { new Nic { Id = 0, Name = "Ethernet 1", Slot = 0, Mac = "02:00:00:00:00:01" } };
                if (_o.IsEs) l.Add(new Nic { Id = 1, Name = "Ethernet 2", Slot = 1, Mac = "02:00:00:00:00:02" });
                return l;
            }
        }

        string Handle(Req r)
        {
            switch (r.Path)
            {
                case "/cgi-bin/management/manaRequest.cgi": return Mana(r);
                case "/cgi-bin/sys/sysRequest.cgi": return Sys(r);
                case "/cgi-bin/sys/servicebindingrequest.cgi": return ServiceBinding();
                case "/cgi-bin/disk/disk_manage.cgi": return Disk(r);
                case "/cgi-bin/disk/device_info.cgi": return DeviceInfo();
                case "/cgi-bin/wizReq.cgi": return AddShare(r);
                case "/cgi-bin/priv/privRequest.cgi": return Shares(r);
                case "/cgi-bin/priv/privWizard.cgi": return NfsControl(r);
                case "/cgi-bin/net/networkRequest.cgi":
                    if (r.Is("subfunc", "nfs_srv")) _s.NfsEnabled = r["chk_nfsserver"] == "1" || r["chk_nfsserver"] == "checkbox";
                    return new Xml().Auth().ToString();
                case "/cgi-bin/accessrights/accessrightsRequest.cgi": return Hosts(r);
                case "/cgi-bin/disk/iscsi_portal_setting.cgi": return Portal(r);
                case "/cgi-bin/disk/iscsi_target_setting.cgi": return Target(r);
                case "/cgi-bin/disk/iscsi_lun_setting.cgi": return Lun(r);
                case "/cgi-bin/disk/iscsi_initiator_setting.cgi": return Initiator(r);
            }
            return null;
        }

        // ---- system -------------------------------------------------------------------------

        string Mana(Req r)
        {
            var x = new Xml().Auth();
            if (r.Is("subfunc", "netinfo"))
            {
                x.E("displayModelName", _o.Model).O("firmware").E("version", _o.Firmware).C("firmware").E("hostname", _o.Hostname)
                 .E("nfsEnabled", _s.NfsEnabled ? 1 : 0).E("bServiceEnable", _s.IscsiEnabled ? 1 : 0);
                return x.ToString();
            }
            x.O("func").E("name", "sysinfo").O("ownContent").E("displayModelName", _o.Model).E("internalModelName", _o.InternalModel ?? _o.Model)
             .O("firmware").E("version", _o.Firmware).E("build", "20200101").C("firmware").E("hostname", _o.Hostname).E("nic_cnt", Nics.Count);
            foreach (var n in Nics) x.E("eth_mac" + (n.Id + 1), n.Mac).E("eth_status" + (n.Id + 1), 1);
            // The serial number is a fixed prefix joined to the listen port, so two instances on
            // different ports report different serials. A real appliance reports the serial of the
            // unit itself.
            return x.E("serial_number", "Q0STANDIN" + _o.Port).C("ownContent").C("func").ToString();
        }

        string Sys(Req r)
        {
            var x = new Xml().Auth();
            switch (r["subfunc"])
            {
                case "firm_update": return x.E("newVersion", "none").ToString();
                case "hardware": return x.O("freesizeAlert").E("enable", 1).E("size", 10240).C("freesizeAlert").ToString();
                case "net_setting":
                    var ip = DataAddress.Split('.');
                    x.O("func").E("name", "net_setting").O("ownContent");
                    foreach (var n in Nics)
                        x.O("IPInfo").E("interfaceId", n.Id).E("interfaceName", n.Name).E("interfaceSlotid", n.Slot).E("isManagePort", 0)
                         .E("interfaceMember", n.Id).E("bondingType", 0).E("VlanId", 0).E("IPType", "static")
                         .E("IP1", ip[0]).E("IP2", ip[1]).E("IP3", ip[2]).E("IP4", ip[3]).E("status", 1).E("macAddress", n.Mac).C("IPInfo");
                    x.C("ownContent").C("func").O("AllNetStatus");
                    foreach (var n in Nics) x.E("eth" + n.Id, 1);
                    return x.C("AllNetStatus").ToString();
            }
            return null;
        }

        string ServiceBinding()
        {
            // Binding switched off: every interface serves every service.
            var x = new Xml().Auth();
            foreach (var n in Nics) x.E("tagEthnet", n.Name);
            int all = (1 << Nics.Count) - 1;
            for (int i = 0; i < 6; i++) x.E("tagService", 0);
            for (int i = 0; i < 6; i++) x.E("tagServiceAvailability", all);
            return x.E("tagEnableServBind", 0).ToString();
        }

        // ---- pools and volumes --------------------------------------------------------------

        string Disk(Req r)
        {
            var x = new Xml();
            string func = r["func"];
            if (func == "model_get_limitation")
                return x.Auth().E("MAX_VOLUME_SIZE", "16 TB").E("FILE_BASED_SUPPORT", 1).E("IS_FLEXIBLE_VOLUME_SUPPORT", 1).ToString();
            if (func == "get_enclosure" && _o.Legacy)
                return x.Auth().E("result", -1).ToString();   // no storage pools on this firmware
            if (func == "get_enclosure")
            {
                x.Auth().O("Pool_Info");
                foreach (var p in _s.Pools)
                {
                    long used = _s.PoolUsed(p);
                    x.O("row").E("poolID", p.Id).O("Pool_Raid_Info").O("row").E("raid_level", p.Raid).E("member_status", 0).C("row").C("Pool_Raid_Info")
                     .E("pool_status", 0).E("capacity_bytes", p.Capacity).E("freesize_bytes", p.Capacity - used)
                     .E("pool_threshold", "80 %").E("pool_used", (used * 100 / p.Capacity) + " %").E("pool_owner", p.Owner).C("row");
                }
                return x.C("Pool_Info").E("result", 0).ToString();
            }
            if (func == "get_volume") return Volumes(_s.Volumes);
            if (func == "extra_get" && r.Has("extra_vol_index"))
                return x.Auth().E("vol_creating_process", 0).ToString();
            if (func == "extra_get")
            {
                var ids = r.Get("volumeID", "0").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)).ToList();
                return Volumes(ids.Contains(0) ? _s.Volumes : _s.Volumes.Where(v => ids.Contains(v.No)).ToList());
            }
            if (func == "cache_vol_mgmt")
                return x.Auth().O("Volume_Info").E("ssdcache_enable", 0).C("Volume_Info").ToString();
            if (func == "volume_mgmt" && r.Has("vol_create"))
            {
                var pool = _s.Pools.FirstOrDefault(p => p.Id == r.Int("poolID", -1));
                long size = r.Long("lv_capacity", 0);
                bool thin = r["lv_type"] == "1";
                if (pool == null || size <= 0 || (!thin && size > pool.Capacity - _s.PoolUsed(pool)))
                    return x.Auth().E("result", -1).ToString();
                var v = NewVolume(r.Get("volumeLabel", "vol"), pool.Id, size, thin);
                return x.Auth().E("result", v.No).ToString();
            }
            if (func == "volume_mgmt" && r.Has("vol_remove"))
            {
                var v = _s.Volumes.FirstOrDefault(y => y.No == r.Int("volumeID", -1));
                if (v == null) return x.Auth().E("result", -1).ToString();
                _s.Volumes.Remove(v);
                _s.Shares.RemoveAll(s => s.VolNo == v.No);
                return x.Auth().E("result", 0).ToString();
            }
            return null;
        }

        VolumeState NewVolume(string label, int poolId, long size, bool thin)
        {
            int no = ApplianceState.NextIndex(_s.Volumes.Select(y => y.No), 1);
            var v = new VolumeState
            {
                No = no, Label = label, PoolId = poolId, Capacity = size, Thin = thin, LvType = thin ? "thin" : "thick",
                MountPath = _o.IsEs ? "/share/" + label : "/share/CACHEDEV" + no + "_DATA"
            };
            _s.Volumes.Add(v);
            return v;
        }

        string Volumes(IEnumerable<VolumeState> vols)
        {
            var x = new Xml().Auth().O("Volume_Info");
            foreach (var v in vols)
            {
                long used = _s.VolumeUsed(v);
                var share = _s.Shares.FirstOrDefault(s => s.VolNo == v.No);
                x.O("row").E("vol_no", v.No).E("vol_label", v.Label).E("capacity_bytes", v.Capacity).E("freesize_bytes", v.Capacity - used)
                 .E("used_percent", (used * 100 / v.Capacity) + " %").E("vol_status", 0).E("encryptfs_bool", 0).E("encryptfs_active_bool", 0)
                 .E("vol_mount_path", v.MountPath).E("volume_type", 1).E("unclean", 0).E("lv_type", v.LvType).E("poolID", v.PoolId)
                 .E("thin_volume", v.Thin ? "yes" : "no").E("realsize_kb", used / 1024).E("lv_threshold", "80 %");
                if (_o.IsEs)
                    x.E("cifs_enable", 0).E("nfs_enable", share != null ? 1 : 0).E("afp_enable", 0).E("ftp_enable", 0);
                x.C("row");
            }
            return x.C("Volume_Info").E("result", 0).ToString();
        }

        string DeviceInfo()
        {
            // Legacy (pre-4.0) volume list: the session check here is <Result>success</Result>.
            var x = new Xml().E("Result", "success");
            foreach (var v in _s.Volumes)
            {
                long used = _s.VolumeUsed(v);
                x.O("row").E("volno", v.No).E("raidlevel", v.Raid).E("bEncryptFS", 0).E("hdlist", v.Disks)
                 .E("cell", (v.Capacity / GB) + " GB").E("cell", ((v.Capacity - used) / GB) + " GB").E("cell", "Ready")
                 .E("status", 0).E("support_encfs", "no").C("row");
            }
            return x.ToString();
        }

        // ---- shares and NFS -----------------------------------------------------------------

        string AddShare(Req r)
        {
            var x = new Xml().Auth();
            if (r.Has("vol_name"))
            {
                // One call creates a volume on the pool and a share on it.
                string name = r["vol_name"];
                var pool = _s.Pools.FirstOrDefault(p => p.Id.ToString() == r["pool_name"]);
                long size = r.Long("vol_size", 0);
                if (pool == null || size <= 0 || _s.Shares.Any(s => s.Name == name)) return x.E("result", -1).ToString();
                var v = NewVolume(name, pool.Id, size, r["thin_pro"] == "1");
                _s.Shares.Add(new ShareState { Name = name, VolNo = v.No });
                return x.E("result", 0).ToString();
            }
            string share = r["share_name"];
            int volNo = r.Int("vol_no", -1);
            if (string.IsNullOrEmpty(share) || !_s.Volumes.Any(v => v.No == volNo) || _s.Shares.Any(s => s.Name == share))
                return new Xml().E("authPassed", 0).E("result", -1).ToString();
            _s.Shares.Add(new ShareState { Name = share, VolNo = volNo });
            return x.E("result", 0).ToString();
        }

        string Shares(Req r)
        {
            var x = new Xml().Auth();
            if (r.Is("apply", "1"))
            {
                int n = 0;
                foreach (var name in r.All("share_list"))
                    n += _s.Shares.RemoveAll(s => s.Name == name);
                return x.E("return", n > 0 ? 0 : -1).ToString();
            }
            x.O("shareInfo").E("supportACL", 1).O("data");
            foreach (var s in _s.Shares)
                x.O("share").E("shareName", s.Name).E("hidden", 1).E("encrypted", 0).E("selectVolume", s.VolNo).C("share");
            x.C("data");
            foreach (var v in _s.Volumes)
                x.O("volume").E("volumeValue", v.No).E("volumeLabel", v.Label).E("FolderCounter", _s.Shares.Count(s => s.VolNo == v.No)).C("volume");
            return x.C("shareInfo").ToString();
        }

        static List<string> Split(string s)
        {
            return (s ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        string NfsControl(Req r)
        {
            var x = new Xml().Auth();
            string action = r["action"];
            var share = _s.Shares.FirstOrDefault(s => s.Name == r["sharename"]);
            if (share == null) return x.E("ES_RET_CODE", -1).E("result", -1).ToString();
            var hosts = share.Nfs;
            if (action == null)
            {
                // Read, in the form both the 4.0/4.1 and the ES callers take.
                return x.E("ES_RET_CODE", 0).E("shareName", share.Name).E("allowIp", hosts.Count == 0 ? "*" : string.Join(", ", hosts.Select(h => h.Host)))
                        .E("access", share.NfsAccess ? 0 : 1)
                        .E("host_name", hosts.Count == 0 ? "none" : string.Join(" ", hosts.Select(h => h.Host))).ToString();
            }
            if (action == "get_share_nfs_control")
            {
                bool open = hosts.Count == 0;
                return x.E("shareName", share.Name).E("access", share.NfsAccess ? "True" : "False")
                        .E("allowIp", open ? "*" : string.Join(",", hosts.Select(h => h.Host)))
                        .E("permission", open ? "rw" : string.Join(",", hosts.Select(h => h.Permission)))
                        .E("squash_option", open ? "no_root_squash" : string.Join(",", hosts.Select(h => h.Squash)))
                        .E("anonymous_uid", open ? "65534" : string.Join(",", hosts.Select(h => "65534")))
                        .E("anonymous_user", open ? "guest" : string.Join(",", hosts.Select(h => h.AnonUser)))
                        .E("anonymous_gid", open ? "65534" : string.Join(",", hosts.Select(h => "65534")))
                        .E("anonymous_group", open ? "guest" : string.Join(",", hosts.Select(h => h.AnonGroup))).ToString();
            }
            if (action == "set_share_nfs_control")
            {
                var ips = Split(r["allowIp"]);
                var perm = Split(r["permission"]);
                var squash = Split(r["squash_option"]);
                var user = Split(r["anonymous_user"]);
                var group = Split(r["anonymous_group"]);
                hosts.Clear();
                for (int i = 0; i < ips.Count; i++)
                {
                    if (ips[i] == "*") { hosts.Clear(); break; }
                    hosts.Add(new NfsEntry
                    {
                        Host = ips[i], Permission = i < perm.Count ? perm[i] : "rw", Squash = i < squash.Count ? squash[i] : "no_root_squash",
                        AnonUser = i < user.Count ? user[i] : "65534", AnonGroup = i < group.Count ? group[i] : "65534"
                    });
                }
                share.NfsAccess = r.Get("access", "TRUE").ToUpperInvariant() == "TRUE";
                return x.ToString();
            }
            if (action == "share_nfs_control")
            {
                List<string> list;
                if (r.Has("host_name"))
                {
                    // ES form: repeated host_name keys; "all" opens the share.
                    list = r.All("host_name").SelectMany(Split).ToList();
                    if (list.Contains("all")) list.Clear();
                }
                else
                {
                    list = Split(r["allow_ip"]);
                    if (list.Contains("*")) list.Clear();
                }
                hosts.Clear();
                hosts.AddRange(list.Distinct().Select(h => new NfsEntry { Host = h }));
                share.NfsAccess = r["access"] == "0";
                return x.E("ES_RET_CODE", 0).ToString();
            }
            return null;
        }

        string Hosts(Req r)
        {
            switch (r["func"])
            {
                case "get_hostlist":
                    var x = new Xml().Auth().O("content");
                    foreach (var h in _s.Hosts)
                        x.O("host").E("index", h.Index).E("hostid", h.Index).E("name", h.Name).E("descript", h.Name).E("os", "")
                         .O("iqns").C("iqns").O("netaddrs").E("ipv4", h.Ip).C("netaddrs").C("host");
                    return x.C("content").ToString();
                case "apply_addhost":
                    string name = r.Get("name", "");
                    if (name == "") return new Xml().E("result", -1).ToString();
                    if (_s.Hosts.Any(h => h.Name == name)) return new Xml().E("result", -2).ToString();
                    _s.Hosts.Add(new HostState { Index = ApplianceState.NextIndex(_s.Hosts.Select(h => h.Index), 1), Name = name, Ip = r.Get("ipaddr_v4", name) });
                    return new Xml().E("result", 0).ToString();
                case "apply_delhost":
                    _s.Hosts.RemoveAll(h => h.Name == r["host_name"]);
                    return new Xml().E("authorized", 1).ToString();
            }
            return null;
        }

        // ---- iSCSI --------------------------------------------------------------------------

        string Portal(Req r)
        {
            var x = new Xml().Auth();
            string func = r["func"];
            if (func == "set")
            {
                _s.IscsiEnabled = r["bServiceEnable"] == "1";
                _s.IscsiPort = r.Int("servicePort", _s.IscsiPort);
                _s.IsnsEnabled = r["biSNSEnable"] == "1" || r["bISNSEnable"] == "1";
                _s.IsnsIp = r.Get("ISNSIP", "");
                return x.ToString();
            }
            if (func == "extra_get" && r.Has("lunList"))
            {
                x.O("iSCSILUNList");
                foreach (var l in _s.Luns)
                {
                    x.O("LUNInfo").E("LUNIndex", l.Index).E("LUNName", l.Name).E("LUNPath", l.Path).E("LUNCapacity", l.CapacityGB + " GB")
                     .E("LUNStatus", 2).E("LUNThinAllocate", l.Thin ? 1 : 0).E("LUNNAA", "6000000" + l.Index.ToString("x25"))
                     .E("poolID", l.PoolId).E("volno", l.VolNo).E("VolumeBase", l.FileIO ? "no" : "yes").O("LUNTargetList");
                    foreach (var t in l.Targets) x.O("row").E("targetIndex", t).C("row");
                    x.C("LUNTargetList").C("LUNInfo");
                }
                return x.C("iSCSILUNList").ToString();
            }
            if (func == "extra_get" && r.Has("lun_info"))
                return x.E("LUNStatus", _s.Luns.Any(l => l.Index == r.Int("lunID", -1)) ? 2 : -3).ToString();
            if (func == "extra_get" && r.Has("extra_lun_index"))
            {
                x.O("LUNInfo");
                foreach (var l in _s.Luns) x.O("row").E("LUNIndex", l.Index).C("row");
                return x.C("LUNInfo").ToString();
            }
            if (func == "get_all") return GetAll();
            return null;
        }

        string GetAll()
        {
            bool es = _o.IsEs;
            var x = new Xml().Auth();
            x.O("iSCSIPortal").E("bServiceEnable", _s.IscsiEnabled ? 1 : 0).E("servicePort", _s.IscsiPort).E("bISNSEnable", _s.IsnsEnabled ? 1 : 0)
             .E("ISNSIP", _s.IsnsIp).O("VolumeList");
            foreach (var v in _s.Volumes.Where(v => v.PoolId == 0))
                x.O("volumeInfo").E("volumeName", v.Raid + ": " + v.Disks).E("volumePath", v.MountPath).C("volumeInfo");
            x.C("VolumeList").E("targetIQNPrefix", _s.IqnPrefix).E("targetIQNPostfix", _s.IqnPostfix).C("iSCSIPortal");

            x.O("iSCSITargetList");
            foreach (var t in _s.Targets)
            {
                x.O("targetInfo").E("targetIndex", t.Index).E("targetName", t.Name)
                 .EA("targetIQN", "active=\"1\"", _s.TargetIqn(t, 0, es)).E("targetIQN_scb", es ? _s.TargetIqn(t, 1, es) : "")
                 .E("targetAlias", t.Alias).E("targetStatus", t.Status).E("target_owner", es ? t.Owner : "").O("targetLUNList");
                foreach (var l in t.Luns) x.E("LUNIndex", l);
                x.C("targetLUNList").C("targetInfo");
            }
            x.C("iSCSITargetList").O("iSCSILUNList");
            foreach (var l in _s.Luns)
            {
                x.O("LUNInfo").E("LUNIndex", l.Index).E("LUNName", l.Name).E("LUNPath", l.Path).E("LUNStatus", 2).O("LUNTargetList");
                foreach (var t in l.Targets) x.O("row").E("targetIndex", t).E("LUNEnable", 1).C("row");
                x.C("LUNTargetList").C("LUNInfo");
            }
            x.C("iSCSILUNList").O("iSCSIInitiatorList");
            foreach (var i in _s.Initiators)
            {
                x.O("initiatorInfo").E("initiatorIndex", i.Index).E("initiatorIQN", i.Iqn).E("initiatorAlias", i.Alias)
                 .O("LUNIndexList").E("LUNIndexListCnt", i.Luns.Count);
                for (int k = 0; k < i.Luns.Count; k++) x.E("LUNIndexList" + k, i.Luns[k]);
                x.C("LUNIndexList").C("initiatorInfo");
            }
            x.C("iSCSIInitiatorList").O("targetACL");
            foreach (var kv in _s.TargetAcl)
            {
                x.O("row").E("targetIQN", kv.Key).E("targetInitListCnt", kv.Value.Count).O("targetInitInfo");
                foreach (var i in kv.Value) x.E("initiatorIQN", i);
                x.C("targetInitInfo").C("row");
            }
            return x.C("targetACL").ToString();
        }

        string Target(Req r)
        {
            var x = new Xml().Auth();
            bool es = _o.IsEs;
            switch (r["func"])
            {
                case "add_target":
                    {
                        string name = r.Get("targetName", "");
                        if (name == "" || _s.Targets.Any(y => y.Name == name)) return x.E("result", -1).ToString();
                        string owner = r.Get("controller_name", "SCA");
                        var t = new TargetState
                        {
                            Index = ApplianceState.NextIndex(_s.Targets.Select(y => y.Index), 0), Name = name,
                            Alias = r.Get("targetAlias", name), Owner = owner == "SCB" ? "SCB" : "SCA"
                        };
                        _s.Targets.Add(t);
                        if (es)
                        {
                            _s.TargetAcl[_s.TargetIqn(t, 0, true)] = new List<string>();
                            _s.TargetAcl[_s.TargetIqn(t, 1, true)] = new List<string>();
                        }
                        else if (!_o.Legacy)
                            _s.TargetAcl[_s.TargetIqn(t, 0, false)] = new List<string> { ApplianceState.DefaultInitiator };
                        return x.E("result", t.Index).ToString();
                    }
                case "remove_target":
                    {
                        var t = _s.Targets.FirstOrDefault(y => y.Index == r.Int("targetIndex", -1));
                        if (t == null) return x.E("result", -1).ToString();
                        _s.Targets.Remove(t);
                        foreach (var l in _s.Luns) l.Targets.Remove(t.Index);
                        _s.TargetAcl.Remove(_s.TargetIqn(t, 0, es));
                        _s.TargetAcl.Remove(_s.TargetIqn(t, 1, es));
                        return x.E("result", t.Index).ToString();
                    }
                case "edit_target":
                    {
                        var t = _s.Targets.FirstOrDefault(y => y.Index == r.Int("targetIndex", -1));
                        if (t == null) return x.E("result", -1).ToString();
                        t.Status = r.Int("targetStatus", t.Status) == 0 ? 0 : -1;
                        if (r.Has("targetAlias") && r["targetAlias"] != "") t.Alias = r["targetAlias"];
                        return x.E("result", es ? 0 : t.Index).ToString();
                    }
                case "add_init":
                    {
                        List<string> acl;
                        if (!_s.TargetAcl.TryGetValue(r.Get("targetIQN", ""), out acl)) return x.E("result", -1).ToString();
                        string iqn = r.Get("initiatorIQN", "");
                        if (iqn == "") return x.E("result", -1).ToString();
                        if (!acl.Contains(iqn)) acl.Add(iqn);
                        return x.E("result", 0).ToString();
                    }
                case "remove_init":
                    {
                        List<string> acl;
                        if (_s.TargetAcl.TryGetValue(r.Get("targetIQN", ""), out acl)) acl.Remove(r.Get("initiatorIQN", ""));
                        return x.E("result", 0).ToString();
                    }
            }
            return null;
        }

        string Lun(Req r)
        {
            var x = new Xml().Auth();
            switch (r["func"])
            {
                case "add_lun":
                    {
                        string name = r.Get("LUNName", "");
                        string path = r.Get("LUNPath", name);
                        long cap = r.Long("LUNCapacity", 0);
                        // Pre-4.0 LUNs are always files on a volume; later ones are files only with FileIO=yes.
                        bool file = _o.Legacy || r["FileIO"] == "yes";
                        var vol = file ? _s.Volumes.FirstOrDefault(v => v.MountPath == path) : null;
                        int poolId = file ? (vol != null ? vol.PoolId : 0) : r.Int("poolID", -1);
                        if (name == "" || cap <= 0 || _s.Luns.Any(l => l.Name == name) || (file && vol == null)
                            || (!file && !_s.Pools.Any(p => p.Id == poolId)))
                            return x.E("result", -1).ToString();
                        var lun = new LunState
                        {
                            Index = ApplianceState.NextIndex(_s.Luns.Select(l => l.Index), 0), Name = name, Path = path, CapacityGB = cap,
                            Thin = r["LUNThinAllocate"] == "1", FileIO = file, PoolId = poolId, VolNo = vol != null ? vol.No : -1
                        };
                        _s.Luns.Add(lun);
                        var t = _s.Targets.FirstOrDefault(y => y.Index == r.Int("targetIndex", -1));
                        if (t != null)
                        {
                            t.Luns.Add(lun.Index);
                            lun.Targets.Add(t.Index);
                        }
                        return x.E("result", lun.Index).ToString();
                    }
                case "remove_lun":
                    {
                        int idx = r.Int("LUNIndex", -1);
                        if (_s.Luns.RemoveAll(l => l.Index == idx) == 0) return x.E("result", -1).ToString();
                        foreach (var t in _s.Targets) t.Luns.Remove(idx);
                        foreach (var i in _s.Initiators) i.Luns.Remove(idx);
                        return x.E("result", 0).ToString();
                    }
                case "edit_init":
                    {
                        var i = _s.Initiators.FirstOrDefault(y => y.Index == r.Int("initiatorIndex", -1));
                        int idx = r.Int("LUNIndex", -1);
                        if (i == null || !_s.Luns.Any(l => l.Index == idx)) return x.E("result", -1).ToString();
                        i.Luns.Remove(idx);
                        if (r["accessMode"] != "-1") i.Luns.Add(idx);
                        return x.E("result", 0).ToString();
                    }
            }
            return null;
        }

        string Initiator(Req r)
        {
            var x = new Xml().Auth();
            if (r.Is("func", "add_initiator"))
            {
                string iqn = r.Get("initiatorIQN", "");
                if (iqn == "" || _s.Initiators.Any(i => i.Iqn == iqn)) return x.E("result", -1).ToString();
                var init = new InitiatorState
                {
                    Index = ApplianceState.NextIndex(_s.Initiators.Select(i => i.Index), 0), Iqn = iqn, Alias = r.Get("initiatorAlias", iqn)
                };
                _s.Initiators.Add(init);
                return x.E("result", init.Index).ToString();
            }
            if (r.Is("func", "edit_initiator"))
            {
                var init = _s.Initiators.FirstOrDefault(i => i.Index == r.Int("initiatorIndex", -1));
                if (init == null) return x.E("result", -1).ToString();
                if (r.Has("initiatorIQN")) init.Iqn = r["initiatorIQN"];
                if (r.Has("initiatorAlias")) init.Alias = r["initiatorAlias"];
                return x.E("result", 0).ToString();
            }
            return null;
        }
    }
}
