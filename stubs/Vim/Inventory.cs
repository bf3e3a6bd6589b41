// Stand-in for the management server's SDK: the server's in-memory inventory and the reads on it.
//
// Which inventory a connection sees: the stand-in keeps one inventory per service URL, process-wide, so all
// connections to the same URL share its state. The first connection to a URL loads it from an XML file:
//   - the file is inventory.xml next to Vim.dll, or the one named by the URL query "inventory=<path>"
//     (a relative path is taken from the directory of Vim.dll);
//   - the about data come from the file's <about> element; the URL query may override them:
//     "apiType=VirtualCenter|HostAgent", "apiVersion=4.1|5.0|5.1|5.5|6.0", "instanceUuid=<text>".
//   e.g. https://vc.local/sdk?inventory=inventory.xml&apiType=HostAgent&apiVersion=6.0
// Every read is computed from the current inventory; the calls in VimService change it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Vim25Api
{
	internal class Node
	{
		public string Type, Id, Name;
		public Node Parent;
		public readonly List<Node> Children = new List<Node>();
		public ManagedObjectReference Mor { get { return new ManagedObjectReference { type = Type, Value = Id }; } }
	}

	internal class HostNode : Node
	{
		public string Version, Iqn;
		public string[] Ips;
		public bool Connected = true, Iscsi = true;	// connected to the server; has the iSCSI software adapter
		public Node Datacenter, DsSystem, StorageSystem, NetworkSystem;
		public readonly List<HostInternetScsiHbaStaticTarget> Targets = new List<HostInternetScsiHbaStaticTarget>();
		public readonly List<string> LocalDisks = new List<string>();
		public List<Lun> Luns = new List<Lun>();	// iSCSI LUNs the last rescan found
		public readonly HashSet<string> Detached = new HashSet<string>();
		public readonly Dictionary<string, HostMultipathInfoLogicalUnitPolicy> Policies = new Dictionary<string, HostMultipathInfoLogicalUnitPolicy>();
	}

	internal class Lun { public string Naa; public readonly List<HostInternetScsiHbaStaticTarget> Targets = new List<HostInternetScsiHbaStaticTarget>(); }

	internal class Mount { public HostNode Host; public bool Mounted, UserUnmounted; }

	internal class DsNode : Node
	{
		public bool Nfs, Down;	// Down: the NFS server does not answer
		public string RemoteHost, RemotePath, Disk, Uuid;
		public HostNode LocalTo;	// VMFS on a host's local disk
		public int Major;
		public long Capacity, Free;
		public readonly List<Mount> Mounts = new List<Mount>();
		public Mount MountOn(HostNode h) { return Mounts.Find(m => m.Host == h); }
	}

	internal class VmNode : Node
	{
		public HostNode Host;
		public List<DsNode> Datastores = new List<DsNode>();
		public VirtualMachinePowerState Power;
		public bool Connected = true;
		public bool Tools = true;	// guest tools running: a guest shutdown needs them
		public readonly List<VirtualMachineSnapshotTree> Snapshots = new List<VirtualMachineSnapshotTree>();
	}

	internal class TaskNode : Node
	{
		public TaskInfo Info;
		public ManagedObjectReference Entity;
		public string TypeId, InitiatedBy;
		public int Progress;
		public LocalizableMessage Description;
		public LocalizedMethodFault Error;
	}

	internal class Inventory
	{
		public const string SwHba = "vmhba33", LocalHba = "vmhba1";
		const long GB = 1L << 30;
		static readonly Dictionary<string, Inventory> byUrl = new Dictionary<string, Inventory>();

		public readonly object Gate = new object();
		public AboutInfo About;
		public Node Root, SessionManager, ExtensionManager, TaskManager;
		public readonly Dictionary<string, Extension> Extensions = new Dictionary<string, Extension>();
		readonly List<string> appliances = new List<string>();
		readonly List<Node> all = new List<Node>();
		readonly Dictionary<string, Node> byId = new Dictionary<string, Node>();
		int next = 1;

		public static Inventory Open(string url)
		{
			if (string.IsNullOrEmpty(url))
				throw new ArgumentException("no service URL");
			lock (byUrl)
			{
				Inventory inv;
				if (!byUrl.TryGetValue(url, out inv))
					byUrl[url] = inv = Load(url);
				return inv;
			}
		}

		static Inventory Load(string url)
		{
			var query = new Dictionary<string, string>();
			int q = url.IndexOf('?');
			if (q >= 0)
				foreach (string pair in url.Substring(q + 1).Split('&'))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0)
						query[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			string file;
			if (!query.TryGetValue("inventory", out file))
				file = "inventory.xml";
			// CodeBase: the original place of Vim.dll, also when the test runner runs a shadow copy.
			XElement doc = XElement.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Inventory).Assembly.CodeBase).LocalPath), file));
			XElement about = doc.Element("about");
			Func<string, string> pick = k => query.ContainsKey(k) ? query[k] : (string)about.Attribute(k);
			var inv = new Inventory { About = new AboutInfo { apiType = pick("apiType"), apiVersion = pick("apiVersion"), instanceUuid = pick("instanceUuid") } };
			inv.Build(doc);
			return inv;
		}

		/// <summary>
		/// In this stub, faults surface as InvalidOperationException with the fault name at the
		/// start of the message, whereas the SDK's calls raise a SOAP exception that carries the
		/// fault object.
		/// </summary>
		public static Exception Fault(string name, string detail) { return new InvalidOperationException(name + ": " + detail); }

		static string Hash(string s)
		{
			using (MD5 md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
		}

		// The stand-in cannot ask the appliance, so a target's LUN gets a naa id derived from the target iqn.
		public static string NaaFor(string targetIqn) { return "naa.6" + Hash(targetIqn).Substring(0, 31); }
		public static string LunUuid(string disk) { return "0200000000" + Hash(disk); }

		// ---- building ----

		Node Add(Node n, Node parent, string prefix, bool child = true)
		{
			if (n.Id == null)
				n.Id = prefix + next++;
			n.Parent = parent;
			if (parent != null && child)
				parent.Children.Add(n);
			all.Add(n);
			byId[n.Id] = n;
			return n;
		}

		public void Remove(Node n)
		{
			all.Remove(n);
			byId.Remove(n.Id);
			if (n.Parent != null)
				n.Parent.Children.Remove(n);
		}

		int DefaultMajor { get { return About.apiVersion == "4.1" ? 3 : 5; } }

		void Build(XElement doc)
		{
			Root = Add(new Node { Type = "Folder", Name = "Datacenters" }, null, "group-d");
			SessionManager = Add(new Node { Type = "SessionManager", Id = "SessionManager" }, null, null);
			TaskManager = Add(new Node { Type = "TaskManager", Id = "TaskManager" }, null, null);
			if (About.apiType == "VirtualCenter")	// a host agent has no extension manager
				ExtensionManager = Add(new Node { Type = "ExtensionManager", Id = "ExtensionManager" }, null, null);
			foreach (XElement a in doc.Elements("appliance"))
				appliances.Add((string)a.Attribute("address"));
			foreach (XElement dcEl in doc.Elements("datacenter"))
			{
				Node dc = Add(new Node { Type = "Datacenter", Name = (string)dcEl.Attribute("name") }, Root, "datacenter-");
				Node hostFolder = Add(new Node { Type = "Folder", Name = "host" }, dc, "group-h");
				foreach (XElement el in dcEl.Elements("cluster"))
				{
					Node cl = Add(new Node { Type = "ClusterComputeResource", Name = (string)el.Attribute("name") }, hostFolder, "domain-c");
					foreach (XElement h in el.Elements("host"))
						AddHost(h, cl, dc);
				}
				foreach (XElement el in dcEl.Elements("host"))
					AddHost(el, Add(new Node { Type = "ComputeResource", Name = (string)el.Attribute("name") }, hostFolder, "domain-s"), dc);
				foreach (XElement el in dcEl.Elements())
				{
					string name = (string)el.Attribute("name");
					List<HostNode> hosts = ((string)el.Attribute("hosts") ?? (string)el.Attribute("host") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(HostNamed).ToList();
					DsNode ds = null;
					switch (el.Name.LocalName)
					{
						case "nfs":
							foreach (HostNode h in hosts)
								ds = MountNfs(h, name, (string)el.Attribute("remoteHost"), (string)el.Attribute("remotePath"));
							ds.Down = !((bool?)el.Attribute("accessible") ?? true);
							break;
						case "iscsi":
							string iqn = (string)el.Attribute("target");
							foreach (HostNode h in hosts)
							{
								h.Targets.Add(new HostInternetScsiHbaStaticTarget { address = (string)el.Attribute("address"), port = (int?)el.Attribute("port") ?? 3260, iScsiName = iqn });
								Rescan(h);
							}
							ds = NewVmfs(hosts[0], name, NaaFor(iqn), DefaultMajor);
							foreach (HostNode h in hosts)
								Rescan(h);
							break;
						case "vmfs":
							hosts[0].LocalDisks.Add((string)el.Attribute("disk"));
							ds = NewVmfs(hosts[0], name, (string)el.Attribute("disk"), DefaultMajor);
							break;
						case "vm":
							var vm = (VmNode)Add(new VmNode { Type = "VirtualMachine", Name = name, Host = hosts.FirstOrDefault(), Power = (VirtualMachinePowerState)Enum.Parse(typeof(VirtualMachinePowerState), (string)el.Attribute("power") ?? "poweredOff"), Tools = (bool?)el.Attribute("tools") ?? true }, dc, "vm-", false);
							vm.Datastores = ((string)el.Attribute("datastore")).Split(' ').Select(d => Stores().First(s => s.Name == d)).ToList();
							break;
					}
					if (ds != null && el.Attribute("capacityGB") != null)
					{
						ds.Capacity = (long)el.Attribute("capacityGB") * GB;
						ds.Free = (long)el.Attribute("freeGB") * GB;
					}
				}
			}
		}

		void AddHost(XElement el, Node parent, Node dc)
		{
			string name = (string)el.Attribute("name");
			var h = (HostNode)Add(new HostNode
			{
				Type = "HostSystem", Name = name, Datacenter = dc,
				Version = (string)el.Attribute("version") ?? (About.apiVersion == "4.1" ? "4.1.0" : About.apiVersion + ".0"),
				Iqn = (string)el.Attribute("iqn") ?? "iqn.1998-01.local.hypervisor:" + name.Split('.')[0] + "-" + Hash(name).Substring(0, 8),
				Ips = ((string)el.Attribute("ip") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
				Connected = (bool?)el.Attribute("connected") ?? true, Iscsi = (bool?)el.Attribute("iscsi") ?? true,
			}, parent, "host-");
			h.DsSystem = Add(new Node { Type = "HostDatastoreSystem", Id = "datastoreSystem-" + h.Id }, h, null, false);
			h.StorageSystem = Add(new Node { Type = "HostStorageSystem", Id = "storageSystem-" + h.Id }, h, null, false);
			h.NetworkSystem = Add(new Node { Type = "HostNetworkSystem", Id = "networkSystem-" + h.Id }, h, null, false);
		}

		// ---- lookups ----

		public Node Find(ManagedObjectReference mor, string type = null)
		{
			Node n;
			if (mor == null || mor.Value == null || !byId.TryGetValue(mor.Value, out n) || (mor.type != null && mor.type != n.Type) || (type != null && n.Type != type))
				throw Fault("ManagedObjectNotFound", mor == null ? "null" : mor.type + " " + mor.Value);
			return n;
		}

		public HostNode HostOf(ManagedObjectReference system, string type) { return (HostNode)Find(system, type).Parent; }
		HostNode HostNamed(string name) { return all.OfType<HostNode>().First(h => h.Name == name); }
		public IEnumerable<DsNode> Stores() { return all.OfType<DsNode>().ToList(); }
		public IEnumerable<VmNode> Vms() { return all.OfType<VmNode>().ToList(); }

		public IEnumerable<Node> Descendants(ManagedObjectReference root, string type)
		{
			Node r = root == null ? Root : Find(root);
			return all.Where(n => n.Type == type && Under(n, r)).ToList();
		}

		static bool Under(Node n, Node root)
		{
			for (Node p = n.Parent; p != null; p = p.Parent)
				if (p == root)
					return true;
			return false;
		}

		static ManagedObjectReference[] Mors(IEnumerable<Node> nodes) { return nodes.Select(n => n.Mor).ToArray(); }

		// ---- storage model ----

		public IEnumerable<string> Disks(HostNode h) { return h.LocalDisks.Concat(h.Luns.Select(l => l.Naa)).ToList(); }
		/// <summary>
		/// For NFS the result is the same for every host in this stub, because only the store's
		/// Down flag decides it.
		/// </summary>
		public bool Sees(HostNode h, DsNode ds) { return ds.Nfs ? !ds.Down : ((ds.LocalTo == null || ds.LocalTo == h) && Disks(h).Contains(ds.Disk) && !h.Detached.Contains(ds.Disk)); }
		bool Accessible(DsNode ds, Mount m) { return m.Mounted && Sees(m.Host, ds); }

		static HostScsiDisk Disk(HostNode h, string name)
		{
			return new HostScsiDisk { canonicalName = name, uuid = LunUuid(name), devicePath = h.Detached.Contains(name) ? "" : "/vmfs/devices/disks/" + name };
		}

		public HostScsiDisk[] AvailableDisks(HostNode h)
		{
			return Disks(h).Where(d => !h.Detached.Contains(d) && !Stores().Any(s => !s.Nfs && s.Disk == d && (s.LocalTo == null || s.LocalTo == h))).Select(d => Disk(h, d)).ToArray();
		}

		// Paths and disks follow the static targets: a target at an appliance address shows its LUN.
		public void Rescan(HostNode h)
		{
			var luns = new List<Lun>();
			foreach (HostInternetScsiHbaStaticTarget t in h.Targets)
			{
				if (!appliances.Contains(t.address) || !h.Iscsi)	// no adapter, no paths
					continue;
				string naa = NaaFor(t.iScsiName);
				Lun lun = luns.Find(l => l.Naa == naa);
				if (lun == null)
					luns.Add(lun = new Lun { Naa = naa });
				lun.Targets.Add(t);
			}
			h.Luns = luns;
			RescanVmfs(h);
		}

		// VMFS volumes on disks the host sees get mounted (unless unmounted on purpose); lost ones unmounted.
		public void RescanVmfs(HostNode h)
		{
			foreach (DsNode ds in Stores().Where(s => !s.Nfs))
			{
				Mount m = ds.MountOn(h);
				if (Sees(h, ds))
				{
					if (m == null)
						ds.Mounts.Add(new Mount { Host = h, Mounted = true });
					else if (!m.Mounted && !m.UserUnmounted)
						m.Mounted = true;
				}
				else if (m != null)
					m.Mounted = false;
			}
		}

		public DsNode MountNfs(HostNode h, string name, string remoteHost, string remotePath)
		{
			DsNode ds = Stores().FirstOrDefault(d => d.Nfs && d.RemoteHost == remoteHost && d.RemotePath == remotePath);
			if (ds == null)
			{
				if (Stores().Any(d => d.Name == name))
					throw Fault("DuplicateName", name);
				// In this stub a new NFS store always reports 1024 GB with 900 GB free unless the
				// XML gives capacityGB; a real server reports the export's actual size.
				ds = (DsNode)Add(new DsNode { Type = "Datastore", Name = name, Nfs = true, RemoteHost = remoteHost, RemotePath = remotePath, Uuid = Hash(remoteHost + ":" + remotePath).Substring(0, 8) + "-" + Hash(remoteHost + ":" + remotePath).Substring(8, 8), Capacity = 1024 * GB, Free = 900 * GB }, h.Datacenter, "datastore-", false);
			}
			else if (ds.MountOn(h) != null)
				throw Fault("AlreadyExists", ds.Name + " on " + h.Name);
			ds.Mounts.Add(new Mount { Host = h, Mounted = true });
			return ds;
		}

		public DsNode NewVmfs(HostNode h, string name, string disk, int major)
		{
			if (Stores().Any(d => d.Name == name))
				throw Fault("DuplicateName", name);
			string x = Hash(disk + ":" + name);
			// In this stub a new VMFS store always reports 100 GB with 99 GB free unless the XML
			// gives capacityGB, whatever the disk's real size.
			var ds = (DsNode)Add(new DsNode { Type = "Datastore", Name = name, Disk = disk, Major = major, Uuid = x.Substring(0, 8) + "-" + x.Substring(8, 8) + "-" + x.Substring(16, 4) + "-" + x.Substring(20, 12), LocalTo = h.LocalDisks.Contains(disk) ? h : null, Capacity = 100 * GB, Free = 99 * GB }, h.Datacenter, "datastore-", false);
			ds.Mounts.Add(new Mount { Host = h, Mounted = true });
			return ds;
		}

		// <initiator iqn>-<session id>,<target iqn>,t,<portal group>-<naa>, the form the 4.1/5.x classes parse
		public static string PathName(HostNode h, HostInternetScsiHbaStaticTarget t, int i, string naa)
		{
			return h.Iqn + "-00023d000001," + t.iScsiName + ",t," + (i + 1) + "-" + naa;
		}

		public Node NewObject(string type, string prefix, Node parent) { return Add(new Node { Type = type }, parent, prefix, false); }

		public TaskNode NewTask(ManagedObjectReference entity, string typeId, string initiatedBy)
		{
			var t = (TaskNode)Add(new TaskNode { Type = "Task", Entity = entity, TypeId = typeId, InitiatedBy = initiatedBy }, null, "task-", false);
			t.Info = new TaskInfo { task = t.Mor, state = TaskInfoState.queued };
			return t;
		}

		public void EndTask(TaskNode t, object result, string fault)
		{
			t.Info.state = fault == null ? TaskInfoState.success : TaskInfoState.error;
			t.Info.result = result;
			t.Progress = 100;
			if (fault != null)
				t.Error = new LocalizedMethodFault { fault = new MethodFault(), localizedMessage = fault };
		}

		string Url(DsNode ds)
		{
			if (About.apiVersion == "4.1")
				return ds.Nfs ? "netfs://" + ds.RemoteHost + "/" + ds.RemotePath + "/" : "sanfs://vmfs_uuid:" + ds.Uuid + "/";
			return "ds:///vmfs/volumes/" + ds.Uuid + "/";
		}

		HostStorageDeviceInfo StorageInfo(HostNode h)
		{
			var local = new HostHostBusAdapter { key = "key-vim.host.BlockHba-" + LocalHba, device = LocalHba, model = "Local Storage Controller", status = "online" };
			var hba = new HostInternetScsiHba
			{
				key = "key-vim.host.InternetScsiHba-" + SwHba, device = SwHba, model = "iSCSI Software Adapter", status = "online", iScsiName = h.Iqn,
				configuredStaticTarget = h.Targets.Select(t => new HostInternetScsiHbaStaticTarget { address = t.address, port = t.port, iScsiName = t.iScsiName }).ToArray(),
			};
			var units = new List<HostMultipathInfoLogicalUnit>();
			// In this stub every local disk gets the same single path name, LocalHba:C0:T0:L0, and
			// a fixed policy, whereas on a real host each disk's path carries its own channel,
			// target and LUN numbers.
			foreach (string d in h.LocalDisks)
				units.Add(new HostMultipathInfoLogicalUnit
				{
					id = LunUuid(d), policy = new HostMultipathInfoLogicalUnitPolicy { policy = "VMW_PSP_FIXED" },
					path = new[] { new HostMultipathInfoPath { name = LocalHba + ":C0:T0:L0", state = "active", pathState = "active", adapter = local.key, transport = new HostTargetTransport() } },
				});
			foreach (Lun lun in h.Luns)
			{
				HostMultipathInfoLogicalUnitPolicy policy;
				h.Policies.TryGetValue(lun.Naa, out policy);
				var fixedPolicy = policy as HostMultipathInfoFixedLogicalUnitPolicy;
				HostMultipathInfoPath[] paths = lun.Targets.Select((t, i) => new HostMultipathInfoPath
				{
					name = PathName(h, t, i, lun.Naa),
					adapter = hba.key,
					transport = new HostInternetScsiTargetTransport { iScsiName = t.iScsiName, address = new[] { t.address + ":" + t.port } },
				}).ToArray();
				int active = Math.Max(0, Array.FindIndex(paths, p => fixedPolicy != null && p.name == fixedPolicy.prefer));
				for (int i = 0; i < paths.Length; i++)
					paths[i].state = paths[i].pathState = i == active ? "active" : "standby";
				units.Add(new HostMultipathInfoLogicalUnit { id = LunUuid(lun.Naa), path = paths, policy = policy ?? new HostMultipathInfoLogicalUnitPolicy { policy = "VMW_PSP_MRU" } });
			}
			return new HostStorageDeviceInfo
			{
				hostBusAdapter = h.Iscsi ? new[] { local, hba } : new[] { local },
				scsiLun = Disks(h).Select(d => (ScsiLun)Disk(h, d)).ToArray(),
				multipathInfo = new HostMultipathInfo { lun = units.ToArray() },
				softwareInternetScsiEnabled = h.Iscsi,
			};
		}

		// ---- property reads ----

		public object Read(ManagedObjectReference mor, string path)
		{
			Node n = Find(mor);
			var h = n as HostNode;
			var ds = n as DsNode;
			var vm = n as VmNode;
			var task = n as TaskNode;
			if (path == "name")
				return n.Name;
			switch (n.Type + " " + path)
			{
				case "Folder childEntity": return Mors(n.Children);
				// In this stub a datacenter's only child is the host folder, and VMs and
				// datastores hang directly off the datacenter; a real server also gives each
				// datacenter vm, datastore and network folders.
				case "Datacenter hostFolder": return n.Children[0].Mor;
				case "Datacenter datastore": return Mors(Stores().Where(d => d.Parent == n));
				case "Datacenter vm": return Mors(Vms().Where(v => v.Parent == n));
				case "ClusterComputeResource host":
				case "ComputeResource host": return Mors(n.Children);
				case "ClusterComputeResource datastore":
				case "ComputeResource datastore": return Mors(Stores().Where(d => n.Children.Any(c => d.MountOn((HostNode)c) != null)));
				case "HostSystem datastore": return Mors(Stores().Where(d => d.MountOn(h) != null));
				case "HostSystem vm": return Mors(Vms().Where(v => v.Host == h));
				// In this stub the host power state is always poweredOn, whatever the host's
				// state.
				case "HostSystem runtime": return new HostRuntimeInfo { connectionState = h.Connected ? HostSystemConnectionState.connected : HostSystemConnectionState.disconnected, powerState = HostSystemPowerState.poweredOn };
				case "HostSystem summary.config.product.version": return h.Version;
				case "HostSystem config.storageDevice": return StorageInfo(h);
				case "HostSystem config.storageDevice.multipathInfo": return StorageInfo(h).multipathInfo;
				case "HostSystem config.storageDevice.hostBusAdapter": return StorageInfo(h).hostBusAdapter;
				case "HostSystem config.storageDevice.scsiLun": return StorageInfo(h).scsiLun;
				case "HostSystem configManager.datastoreSystem": return h.DsSystem.Mor;
				case "HostSystem configManager.storageSystem": return h.StorageSystem.Mor;
				case "HostSystem configManager.networkSystem": return h.NetworkSystem.Mor;
				// In this stub only vnic is filled and consoleVnic is always null, so
				// service-console addresses that a real host can report never appear.
				case "HostNetworkSystem networkInfo":
					return new HostNetworkInfo { vnic = ((HostNode)n.Parent).Ips.Select(ip => new HostVirtualNic { spec = new HostVirtualNicSpec { ip = new HostIpConfig { ipAddress = ip } } }).ToArray() };
				case "Datastore summary":
					return new DatastoreSummary { name = ds.Name, url = Url(ds), capacity = ds.Capacity, freeSpace = ds.Free, accessible = ds.Mounts.Any(m => Accessible(ds, m)), type = ds.Nfs ? "NFS" : "VMFS" };
				case "Datastore host":
					return ds.Mounts.Select(m => new DatastoreHostMount { key = m.Host.Mor, mountInfo = new HostMountInfo { mounted = m.Mounted, accessible = Accessible(ds, m) } }).ToArray();
				case "Datastore vm":	// as the server, an empty array property comes back unset
					return Vms().Any(v => v.Datastores.Contains(ds)) ? Mors(Vms().Where(v => v.Datastores.Contains(ds))) : null;
				case "Datastore info":
					if (ds.Nfs)
						return new NasDatastoreInfo { nas = new HostNasVolume { remoteHost = ds.RemoteHost, remotePath = ds.RemotePath } };
					return new VmfsDatastoreInfo { vmfs = new HostVmfsVolume { majorVersion = ds.Major, extent = new[] { new HostScsiDiskPartition { diskName = ds.Disk } } } };
				case "VirtualMachine runtime":
					return new VirtualMachineRuntimeInfo { host = vm.Host == null ? null : vm.Host.Mor, powerState = vm.Power, connectionState = vm.Connected ? VirtualMachineConnectionState.connected : VirtualMachineConnectionState.disconnected };
				case "VirtualMachine datastore": return Mors(vm.Datastores);
				case "VirtualMachine snapshot": return vm.Snapshots.Count == 0 ? null : new VirtualMachineSnapshotInfo { rootSnapshotList = vm.Snapshots.ToArray() };
				// In this stub every task node still in the inventory is listed, with none of the
				// age limit that a real server's recent-task list applies.
				case "TaskManager recentTask": return Mors(all.OfType<TaskNode>());
				case "Task info": return new TaskInfo { task = task.Mor, state = task.Info.state, result = task.Info.result };
				case "Task info.state": return task.Info.state;
				case "Task info.error": return task.Error;
				case "Task info.result": return task.Info.result;
				case "Task info.progress": return task.Progress;
				case "Task info.description": return task.Description;
			}
			throw Fault("InvalidProperty", path + " of " + n.Type);
		}
	}
}
