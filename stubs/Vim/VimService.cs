// Stand-in for the management server's SDK: the server's calls, acting on the in-memory inventory (Inventory.cs).
// Failures are thrown as InvalidOperationException("<FaultName>: <detail>").
using System.Linq;

namespace Vim25Api
{
	public class VimService
	{
		readonly AppUtil.SvcConnectionV25 _connection;

		internal VimService(AppUtil.SvcConnectionV25 connection) { _connection = connection; }

		// Runs a call under the inventory's lock, after checking the session.
		T Call<T>(System.Func<Inventory, T> body)
		{
			Inventory inv = _connection.Server();
			lock (inv.Gate)
				return body(inv);
		}

		void Call(System.Action<Inventory> body) { Call<object>(inv => { body(inv); return null; }); }

		// ---- extensions ----

		public void RegisterExtension(ManagedObjectReference _this, Extension extension)
		{
			Call(inv =>
			{
				inv.Find(_this, "ExtensionManager");
				if (extension == null || string.IsNullOrEmpty(extension.key))
					throw Inventory.Fault("InvalidArgument", "extension key");
				if (inv.Extensions.ContainsKey(extension.key))
					throw Inventory.Fault("InvalidArgument", "extension " + extension.key + " is already registered");
				inv.Extensions[extension.key] = extension;
			});
		}

		public void UnregisterExtension(ManagedObjectReference _this, string extensionKey)
		{
			Call(inv =>
			{
				inv.Find(_this, "ExtensionManager");
				if (extensionKey == null || !inv.Extensions.Remove(extensionKey))
					throw Inventory.Fault("NotFound", "extension " + extensionKey);
			});
		}

		public Extension FindExtension(ManagedObjectReference _this, string extensionKey)
		{
			return Call(inv =>
			{
				inv.Find(_this, "ExtensionManager");
				Extension ext;
				return extensionKey != null && inv.Extensions.TryGetValue(extensionKey, out ext) ? ext : null;
			});
		}

		// ---- datastore system of a host ----

		public ManagedObjectReference CreateNasDatastore(ManagedObjectReference _this, HostNasVolumeSpec spec)
		{
			return Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostDatastoreSystem");
				if (spec == null || string.IsNullOrEmpty(spec.remoteHost) || string.IsNullOrEmpty(spec.remotePath) || string.IsNullOrEmpty(spec.localPath))
					throw Inventory.Fault("InvalidArgument", "spec");
				return inv.MountNfs(h, spec.localPath, spec.remoteHost, spec.remotePath).Mor;
			});
		}

		public HostScsiDisk[] QueryAvailableDisksForVmfs(ManagedObjectReference _this, ManagedObjectReference datastore)
		{
			// The datastore argument is ignored in this stub, so it always lists disks for a new
			// datastore. In vSphere, when a datastore is given, the call lists the disks that can
			// extend that datastore instead.
			return Call(inv => inv.AvailableDisks(inv.HostOf(_this, "HostDatastoreSystem")));
		}

		public VmfsDatastoreOption[] QueryVmfsDatastoreCreateOptions(ManagedObjectReference _this, string devicePath, int vmfsMajorVersion, bool vmfsMajorVersionSpecified)
		{
			return Call(inv =>
			{
				HostScsiDisk disk = inv.AvailableDisks(inv.HostOf(_this, "HostDatastoreSystem")).FirstOrDefault(d => d.devicePath == devicePath);
				if (disk == null)
					throw Inventory.Fault("NotFound", "device " + devicePath);
				var spec = new VmfsDatastoreCreateSpec { diskName = disk.canonicalName, vmfs = new HostVmfsSpec { majorVersion = vmfsMajorVersionSpecified ? vmfsMajorVersion : 3 } };
				return new[] { new VmfsDatastoreOption { spec = spec } };
			});
		}

		public ManagedObjectReference CreateVmfsDatastore(ManagedObjectReference _this, VmfsDatastoreCreateSpec spec)
		{
			return Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostDatastoreSystem");
				if (spec == null || spec.vmfs == null || string.IsNullOrEmpty(spec.vmfs.volumeName))
					throw Inventory.Fault("InvalidArgument", "spec");
				if (!inv.AvailableDisks(h).Any(d => d.canonicalName == spec.diskName))
					throw Inventory.Fault("ResourceInUse", "disk " + spec.diskName + " is not available");
				return inv.NewVmfs(h, spec.vmfs.volumeName, spec.diskName, spec.vmfs.majorVersion).Mor;
			});
		}

		// Unmounts the datastore from this host; the datastore goes away with its last host.
		public void RemoveDatastore(ManagedObjectReference _this, ManagedObjectReference datastore)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostDatastoreSystem");
				var ds = (DsNode)inv.Find(datastore, "Datastore");
				Mount m = ds.MountOn(h);
				if (m == null)
					throw Inventory.Fault("NotFound", ds.Name + " on " + h.Name);
				if (inv.Vms().Any(v => v.Host == h && v.Datastores.Contains(ds)))
					throw Inventory.Fault("ResourceInUse", ds.Name + " has virtual machines on " + h.Name);
				ds.Mounts.Remove(m);
				if (ds.Mounts.Count == 0)
					inv.Remove(ds);
			});
		}

		// ---- storage system of a host ----

		public void RescanVmfs(ManagedObjectReference _this)
		{
			Call(inv => inv.RescanVmfs(inv.HostOf(_this, "HostStorageSystem")));
		}

		public void AttachScsiLun(ManagedObjectReference _this, string lunUuid)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				if (!inv.Disks(h).Contains(lunUuid))
					throw Inventory.Fault("NotFound", "LUN " + lunUuid);
				h.Detached.Remove(lunUuid);
			});
		}

		public void DetachScsiLun(ManagedObjectReference _this, string lunUuid)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				if (!inv.Disks(h).Contains(lunUuid))
					throw Inventory.Fault("NotFound", "LUN " + lunUuid);
				if (inv.Stores().Any(s => s.Disk == lunUuid && s.MountOn(h) != null && s.MountOn(h).Mounted))
					throw Inventory.Fault("ResourceInUse", "LUN " + lunUuid + " holds a mounted volume");
				h.Detached.Add(lunUuid);
			});
		}

		DsNode Vmfs(Inventory inv, string vmfsUuid)
		{
			DsNode ds = inv.Stores().FirstOrDefault(s => !s.Nfs && (s.Uuid == vmfsUuid || s.Id == vmfsUuid));
			if (ds == null)
				throw Inventory.Fault("NotFound", "volume " + vmfsUuid);
			return ds;
		}

		public void MountVmfsVolume(ManagedObjectReference _this, string vmfsUuid)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				DsNode ds = Vmfs(inv, vmfsUuid);
				if (!inv.Sees(h, ds))
					throw Inventory.Fault("NotFound", "device of " + ds.Name + " on " + h.Name);
				Mount m = ds.MountOn(h);
				if (m == null)
					ds.Mounts.Add(m = new Mount { Host = h });
				m.Mounted = true;
				m.UserUnmounted = false;
			});
		}

		public void UnmountVmfsVolume(ManagedObjectReference _this, string vmfsUuid)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				DsNode ds = Vmfs(inv, vmfsUuid);
				Mount m = ds.MountOn(h);
				if (m == null || !m.Mounted)
					throw Inventory.Fault("InvalidState", ds.Name + " is not mounted on " + h.Name);
				if (inv.Vms().Any(v => v.Host == h && v.Datastores.Contains(ds)))
					throw Inventory.Fault("ResourceInUse", ds.Name + " has virtual machines on " + h.Name);
				m.Mounted = false;
				m.UserUnmounted = true;
			});
		}

		static void CheckHba(HostNode h, string device, bool iscsiOnly)
		{
			if (!(device == Inventory.SwHba && h.Iscsi) && (iscsiOnly || device != Inventory.LocalHba))
				throw Inventory.Fault("NotFound", "adapter " + device);
		}

		public void RescanHba(ManagedObjectReference _this, string hbaDevice)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				CheckHba(h, hbaDevice, false);
				inv.Rescan(h);
			});
		}

		public void AddInternetScsiStaticTargets(ManagedObjectReference _this, string iScsiHbaDevice, HostInternetScsiHbaStaticTarget[] targets)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				CheckHba(h, iScsiHbaDevice, true);
				foreach (HostInternetScsiHbaStaticTarget t in targets)
				{
					int port = t.port == 0 ? 3260 : t.port;
					if (!h.Targets.Any(x => x.address == t.address && x.port == port && x.iScsiName == t.iScsiName))
						h.Targets.Add(new HostInternetScsiHbaStaticTarget { address = t.address, port = port, iScsiName = t.iScsiName });
				}
			});
		}

		public void RemoveInternetScsiStaticTargets(ManagedObjectReference _this, string iScsiHbaDevice, HostInternetScsiHbaStaticTarget[] targets)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				CheckHba(h, iScsiHbaDevice, true);
				foreach (HostInternetScsiHbaStaticTarget t in targets)
					h.Targets.RemoveAll(x => x.address == t.address && x.iScsiName == t.iScsiName && (t.port == 0 || x.port == t.port));
			});
		}

		public void SetMultipathLunPolicy(ManagedObjectReference _this, string lunId, HostMultipathInfoLogicalUnitPolicy policy)
		{
			Call(inv =>
			{
				HostNode h = inv.HostOf(_this, "HostStorageSystem");
				Lun lun = h.Luns.Find(l => Inventory.LunUuid(l.Naa) == lunId);
				if (lun == null || policy == null)
					throw Inventory.Fault("NotFound", "LUN " + lunId);
				var fixedPolicy = policy as HostMultipathInfoFixedLogicalUnitPolicy;
				if (fixedPolicy != null)
				{
					if (!lun.Targets.Select((t, i) => Inventory.PathName(h, t, i, lun.Naa)).Contains(fixedPolicy.prefer))
						throw Inventory.Fault("InvalidArgument", "no path " + fixedPolicy.prefer);
					policy = new HostMultipathInfoFixedLogicalUnitPolicy { policy = fixedPolicy.policy, prefer = fixedPolicy.prefer };
				}
				h.Policies[lun.Naa] = policy;
			});
		}

		// ---- virtual machines ----

		public ManagedObjectReference PowerOffVM_Task(ManagedObjectReference _this)
		{
			// The task is made and ended inside this call, so it has already finished when it is
			// returned, while vSphere hands back a task that is still running. Powering off a VM
			// that is not on ends the task in error here.
			return Call(inv =>
			{
				var vm = (VmNode)inv.Find(_this, "VirtualMachine");
				TaskNode t = inv.NewTask(_this, "VirtualMachine.powerOff", "System");
				bool on = vm.Power == VirtualMachinePowerState.poweredOn;
				vm.Power = VirtualMachinePowerState.poweredOff;
				inv.EndTask(t, null, on ? null : "The operation is not allowed in the current state.");
				return t.Mor;
			});
		}

		/// <summary>
		/// In this stub the VM is off as soon as the call returns. In vSphere the call only asks
		/// the guest to shut down, and the power state changes later.
		/// </summary>
		public void ShutdownGuest(ManagedObjectReference _this)
		{
			Call(inv =>
			{
				var vm = (VmNode)inv.Find(_this, "VirtualMachine");
				if (vm.Power != VirtualMachinePowerState.poweredOn)
					throw Inventory.Fault("InvalidPowerState", vm.Name);
				if (!vm.Tools)
					throw Inventory.Fault("ToolsUnavailable", vm.Name);
				vm.Power = VirtualMachinePowerState.poweredOff;
			});
		}

		public void UnregisterVM(ManagedObjectReference _this)
		{
			Call(inv =>
			{
				var vm = (VmNode)inv.Find(_this, "VirtualMachine");
				if (vm.Power == VirtualMachinePowerState.poweredOn)
					throw Inventory.Fault("InvalidPowerState", vm.Name);
				inv.Remove(vm);
			});
		}

		/// <summary>
		/// description, memory and quiesce are ignored. The snapshot goes straight into the VM's
		/// own list with no children, while vSphere makes it a child of the current snapshot.
		/// </summary>
		public ManagedObjectReference CreateSnapshot_Task(ManagedObjectReference _this, string name, string description, bool memory, bool quiesce)
		{
			return Call(inv =>
			{
				var vm = (VmNode)inv.Find(_this, "VirtualMachine");
				TaskNode t = inv.NewTask(_this, "VirtualMachine.createSnapshot", "System");
				Node snap = inv.NewObject("VirtualMachineSnapshot", "snapshot-", vm);
				vm.Snapshots.Add(new VirtualMachineSnapshotTree { snapshot = snap.Mor, name = name, createTime = System.DateTime.Now, childSnapshotList = new VirtualMachineSnapshotTree[0] });
				inv.EndTask(t, snap.Mor, null);
				return t.Mor;
			});
		}

		/// <summary>
		/// removeChildren and consolidate are ignored, so only this snapshot's entry is dropped.
		/// vSphere also removes the children when removeChildren is true.
		/// </summary>
		public ManagedObjectReference RemoveSnapshot_Task(ManagedObjectReference _this, bool removeChildren, bool consolidate, bool consolidateSpecified)
		{
			return Call(inv =>
			{
				Node snap = inv.Find(_this, "VirtualMachineSnapshot");
				((VmNode)snap.Parent).Snapshots.RemoveAll(s => s.snapshot.Value == snap.Id);
				inv.Remove(snap);
				TaskNode t = inv.NewTask(snap.Parent.Mor, "VirtualMachine.removeSnapshot", "System");
				inv.EndTask(t, null, null);
				return t.Mor;
			});
		}

		/// <summary>
		/// Only a finished, successful task is made. The VM is not changed, and host and
		/// suppressPowerOn are ignored, while vSphere returns the VM to the state the snapshot
		/// holds.
		/// </summary>
		public ManagedObjectReference RevertToSnapshot_Task(ManagedObjectReference _this, ManagedObjectReference host, bool suppressPowerOn, bool suppressPowerOnSpecified)
		{
			return Call(inv =>
			{
				Node snap = inv.Find(_this, "VirtualMachineSnapshot");
				TaskNode t = inv.NewTask(snap.Parent.Mor, "VirtualMachine.revertToSnapshot", "System");
				inv.EndTask(t, null, null);
				return t.Mor;
			});
		}

		// ---- tasks ----

		public TaskInfo CreateTask(ManagedObjectReference _this, ManagedObjectReference obj, string taskTypeId, string initiatedBy, bool cancelable, string parentTaskKey)
		{
			return Call(inv =>
			{
				inv.Find(_this, "TaskManager");
				inv.Find(obj);
				if (!inv.Extensions.Values.Any(e => e.taskList != null && e.taskList.Any(t => t.taskID == taskTypeId)))
					throw Inventory.Fault("InvalidArgument", "task type " + taskTypeId + " is not registered");
				TaskNode task = inv.NewTask(obj, taskTypeId, initiatedBy);
				return new TaskInfo { task = task.Mor, state = task.Info.state };
			});
		}

		public void SetTaskState(ManagedObjectReference _this, TaskInfoState state, object result, LocalizedMethodFault fault)
		{
			Call(inv =>
			{
				var t = (TaskNode)inv.Find(_this, "Task");
				t.Info.state = state;
				t.Info.result = result;
				t.Error = state == TaskInfoState.error ? fault : null;
			});
		}

		public void SetTaskDescription(ManagedObjectReference _this, LocalizableMessage description)
		{
			Call(inv => { ((TaskNode)inv.Find(_this, "Task")).Description = description; });
		}

		public void UpdateProgress(ManagedObjectReference _this, int percentDone)
		{
			Call(inv =>
			{
				var t = (TaskNode)inv.Find(_this, "Task");
				if (percentDone < 0 || percentDone > 100)
					throw Inventory.Fault("OutOfBounds", "percentDone " + percentDone);
				t.Progress = percentDone;
			});
		}
	}
}
