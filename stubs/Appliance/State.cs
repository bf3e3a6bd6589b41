// Stand-in for the storage appliance, not the real device: the options and the in-memory state
// (pools, volumes, shares, NFS ACLs, iSCSI targets, LUNs, initiators, hosts) the CGI handlers read
// and change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ApplianceStandIn
{
    public class ApplianceOptions
    {
        public int Port = 8080;
        public string Address = "127.0.0.1";
        public string Model = "TS-0000U";
        public string InternalModel = null;
        public string Firmware = "4.2.0";
        public string User = "admin";
        public string Password = "admin";
        public string Hostname = "standin";
        public bool Nfs = true;
        public bool Iscsi = true;
        public bool Discovery = false;
        public bool NoHal = false;

        public bool IsEs { get { return Model.StartsWith("ES", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>Firmware as a comparable number: "4.2.0" gives 40200.</summary>
        public int FwNumber
        {
            get
            {
                var parts = Firmware.Split('.');
                int n = 0;
                for (int i = 0; i < 3; i++)
                {
                    int v = 0;
                    if (i < parts.Length) int.TryParse(new string(parts[i].TakeWhile(char.IsDigit).ToArray()), out v);
                    n = n * 100 + v;
                }
                return n;
            }
        }

        /// <summary>TS below 4.0.0 (or 4.0.x with --no-hal) has legacy volumes and no storage pools.</summary>
        public bool Legacy { get { return !IsEs && (FwNumber < 40000 || (NoHal && FwNumber < 40100)); } }

        public static ApplianceOptions Parse(string[] args)
        {
            var o = new ApplianceOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                Func<string> next = () =>
                {
                    if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + a);
                    return args[++i];
                };
                switch (a)
                {
                    case "--port": o.Port = int.Parse(next(), CultureInfo.InvariantCulture); break;
                    case "--address": o.Address = next(); break;
                    case "--model": o.Model = next(); break;
                    case "--internal-model": o.InternalModel = next(); break;
                    case "--fw": o.Firmware = next(); break;
                    case "--user": o.User = next(); break;
                    case "--password": o.Password = next(); break;
                    case "--hostname": o.Hostname = next(); break;
                    case "--nfs": o.Nfs = OnOff(next()); break;
                    case "--iscsi": o.Iscsi = OnOff(next()); break;
                    case "--discovery": o.Discovery = true; break;
                    case "--no-hal": o.NoHal = true; break;
                    default: throw new ArgumentException("unknown argument " + a);
                }
            }
            return o;
        }

        static bool OnOff(string v)
        {
            if (v == "on" || v == "1" || v == "true") return true;
            if (v == "off" || v == "0" || v == "false") return false;
            throw new ArgumentException("expected on or off, got " + v);
        }

        /// <summary>A TCP port that is free on the loopback interface now.</summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    class PoolState
    {
        public int Id;
        public string Raid = "5";
        public long Capacity;
        public string Owner = "SCA";
    }

    class VolumeState
    {
        public int No;
        public string Label;
        public int PoolId;            // 0 for legacy (pre-4.0) volumes
        public long Capacity;
        public bool Thin;
        public string LvType = "thick";
        public string MountPath;
        public string Raid = "RAID 5";
        public string Disks = "1 2 3";
    }

    class NfsEntry
    {
        public string Host;
        public string Permission = "rw";
        public string Squash = "no_root_squash";
        public string AnonUser = "65534";
        public string AnonGroup = "65534";
    }

    class ShareState
    {
        public string Name;
        public int VolNo;
        public bool NfsAccess;                       // false until an ACL is set
        public List<NfsEntry> Nfs = new List<NfsEntry>();   // empty = every host ("*")
    }

    class TargetState
    {
        public int Index;
        public string Name;
        public string Alias;
        public int Status;            // 0 = enabled, -1 = disabled
        public string Owner = "SCA";
        public List<int> Luns = new List<int>();
        public List<string> Acl = new List<string>();
    }

    class LunState
    {
        public int Index;
        public string Name;
        public string Path;
        public long CapacityGB;
        public bool Thin;
        public bool FileIO;
        public int PoolId;
        public int VolNo = -1;
        public List<int> Targets = new List<int>();
    }

    class InitiatorState
    {
        public int Index;
        public string Iqn;
        public string Alias;
        public List<int> Luns = new List<int>();
    }

    class HostState
    {
        public int Index;
        public string Name;
        public string Ip;
    }

    /// <summary>Everything the stand-in appliance remembers. Callers lock it.</summary>
    class ApplianceState
    {
        public const long GB = 1L << 30;
        public const string DefaultInitiator = "iqn.2004-04.com.zenratec:all:iscsi.default.ffffff";

        public bool NfsEnabled;
        public bool IscsiEnabled;
        public int IscsiPort = 3260;
        public bool IsnsEnabled;
        public string IsnsIp = "";
        public string IqnPrefix;
        public string IqnPostfix;

        public List<PoolState> Pools = new List<PoolState>();
        public List<VolumeState> Volumes = new List<VolumeState>();
        public List<ShareState> Shares = new List<ShareState>();
        public List<TargetState> Targets = new List<TargetState>();
        public List<LunState> Luns = new List<LunState>();
        public List<InitiatorState> Initiators = new List<InitiatorState>();
        public List<HostState> Hosts = new List<HostState>();
        public Dictionary<string, List<string>> TargetAcl = new Dictionary<string, List<string>>();

        public ApplianceState(ApplianceOptions o)
        {
            NfsEnabled = o.Nfs;
            IscsiEnabled = o.Iscsi;
            string im = (o.InternalModel ?? o.Model).ToLowerInvariant();
            IqnPrefix = "iqn.2004-04.com.zenratec:" + im + ":iscsi.";
            uint h = 2166136261;
            foreach (char c in o.Hostname + o.Model) h = (h ^ c) * 16777619;
            IqnPostfix = o.IsEs ? "" : "." + (h & 0xFFFFFF).ToString("x6");

            if (o.IsEs)
            {
                Pools.Add(new PoolState { Id = 1, Capacity = 4096 * GB, Owner = "SCA" });
                Pools.Add(new PoolState { Id = 2, Capacity = 4096 * GB, Owner = "SCB" });
            }
            else if (o.Legacy)
            {
                Volumes.Add(new VolumeState { No = 1, Label = "DataVol1", Capacity = 2048 * GB, LvType = "legacy_thick", MountPath = "/share/MD0_DATA" });
                Shares.Add(new ShareState { Name = "Public", VolNo = 1 });
            }
            else
            {
                Pools.Add(new PoolState { Id = 1, Capacity = 4096 * GB });
                Volumes.Add(new VolumeState { No = 1, Label = "DataVol1", PoolId = 1, Capacity = 1024 * GB, MountPath = "/share/CACHEDEV1_DATA" });
                Shares.Add(new ShareState { Name = "Public", VolNo = 1 });
            }
        }

        public string TargetIqn(TargetState t, int slot, bool es)
        {
            return IqnPrefix + t.Name + IqnPostfix + (es ? "." + slot : "");
        }

        public long PoolUsed(PoolState p)
        {
            long used = Volumes.Where(v => v.PoolId == p.Id).Sum(v => v.Thin ? 0 : v.Capacity);
            used += Luns.Where(l => !l.FileIO && l.PoolId == p.Id && !l.Thin).Sum(l => l.CapacityGB * GB);
            return Math.Min(used, p.Capacity);
        }

        public long VolumeUsed(VolumeState v)
        {
            long used = 2 * GB;
            used += Luns.Where(l => l.FileIO && l.VolNo == v.No && !l.Thin).Sum(l => l.CapacityGB * GB);
            return Math.Min(used, v.Capacity);
        }

        public static int NextIndex(IEnumerable<int> used, int first)
        {
            int n = first;
            var set = new HashSet<int>(used);
            while (set.Contains(n)) n++;
            return n;
        }
    }
}
