// Stand-in for the management server's SDK: the Vim25Api data types the plug-in uses.
// Written from the callers only; members are those the callers read or write.
using System;

namespace Vim25Api
{
	public class ManagedObjectReference { public string type; public string Value; }
	public class DynamicProperty { public object val; }
	public class ObjectContent { public DynamicProperty[] propSet; }
	public class AboutInfo { public string apiType; public string apiVersion; public string instanceUuid; }
	public class ServiceContent { public AboutInfo about; public ManagedObjectReference sessionManager; public ManagedObjectReference extensionManager; public ManagedObjectReference taskManager; }

	// Tasks and extensions
	public enum TaskInfoState { queued, running, success, error }
	public class TaskInfo { public ManagedObjectReference task; public TaskInfoState state; public object result; }
	public class MethodFault { }
	public class LocalizedMethodFault { public MethodFault fault; public string localizedMessage; }
	public class LocalizableMessage { public string key; public string message; }
	public class Description { public string label; public string summary; }
	public class KeyValue { public string key; public string value; }
	public class ExtensionTaskTypeInfo { public string taskID; }
	public class ExtensionResourceInfo { public string locale; public string module; public KeyValue[] data; }
	public class Extension { public Description description; public string key; public string version; public DateTime lastHeartbeatTime; public string company; public ExtensionTaskTypeInfo[] taskList; public ExtensionResourceInfo[] resourceList; }

	// Virtual machines
	public enum VirtualMachinePowerState { poweredOff, poweredOn, suspended }
	/// <summary>
	/// This enum has only two states here; the SDK's enum also has orphaned, inaccessible and
	/// invalid.
	/// </summary>
	public enum VirtualMachineConnectionState { connected, disconnected }
	public class VirtualMachineRuntimeInfo { public ManagedObjectReference host; public VirtualMachineConnectionState connectionState; public VirtualMachinePowerState powerState; }
	public class VirtualMachineSnapshotTree { public ManagedObjectReference snapshot; public string name; public DateTime createTime; public VirtualMachineSnapshotTree[] childSnapshotList; }
	public class VirtualMachineSnapshotInfo { public VirtualMachineSnapshotTree[] rootSnapshotList; }

	// Datastores
	public class DatastoreSummary { public string name; public string url; public long capacity; public long freeSpace; public bool accessible; public string type; }
	public class HostMountInfo { public bool mounted; public bool accessible; }
	public class DatastoreHostMount { public ManagedObjectReference key; public HostMountInfo mountInfo; }
	public class DatastoreInfo { }
	public class HostScsiDiskPartition { public string diskName; }
	public class HostVmfsVolume { public int majorVersion; public HostScsiDiskPartition[] extent; }
	public class VmfsDatastoreInfo : DatastoreInfo { public HostVmfsVolume vmfs; }
	public class HostNasVolume { public string remoteHost; public string remotePath; }
	public class NasDatastoreInfo : DatastoreInfo { public HostNasVolume nas; }

	// Host storage: adapters, LUNs, multipathing
	public class HostHostBusAdapter { public string key; public string device; public string model; public string status; }
	public class HostInternetScsiHbaStaticTarget { public string address; public int port; public string iScsiName; }
	public class HostInternetScsiHba : HostHostBusAdapter { public string iScsiName; public HostInternetScsiHbaStaticTarget[] configuredStaticTarget; }
	public class ScsiLun { public string uuid; public string canonicalName; }
	public class HostScsiDisk : ScsiLun { public string devicePath; }
	public class HostTargetTransport { }
	public class HostInternetScsiTargetTransport : HostTargetTransport { public string iScsiName; public string[] address; }
	public class HostMultipathInfoPath { public string name; public string pathState; public string state; public string adapter; public HostTargetTransport transport; }
	public class HostMultipathInfoLogicalUnitPolicy { public string policy; }
	public class HostMultipathInfoFixedLogicalUnitPolicy : HostMultipathInfoLogicalUnitPolicy { public string prefer; }
	public class HostMultipathInfoLogicalUnit { public string id; public HostMultipathInfoPath[] path; public HostMultipathInfoLogicalUnitPolicy policy; }
	public class HostMultipathInfo { public HostMultipathInfoLogicalUnit[] lun; }
	public class HostStorageDeviceInfo { public HostHostBusAdapter[] hostBusAdapter; public ScsiLun[] scsiLun; public HostMultipathInfo multipathInfo; public bool softwareInternetScsiEnabled; }

	// Host runtime and network
	public enum HostSystemConnectionState { connected, disconnected }
	/// <summary>
	/// Both host enums are cut down in this stub: the SDK's connection state also has
	/// notResponding, and its power state also has standBy and unknown.
	/// </summary>
	public enum HostSystemPowerState { poweredOn, poweredOff }
	public class HostRuntimeInfo { public HostSystemConnectionState connectionState; public HostSystemPowerState powerState; }
	public class HostIpConfig { public string ipAddress; }
	public class HostVirtualNicSpec { public HostIpConfig ip; }
	public class HostVirtualNic { public HostVirtualNicSpec spec; }
	public class HostNetworkInfo { public HostVirtualNic[] vnic; public HostVirtualNic[] consoleVnic; }

	// Requests for creating datastores
	public class HostNasVolumeSpec { public string remoteHost; public string remotePath; public string localPath; public string accessMode; }
	/// <summary>
	/// In this stub majorVersion is internal, so code outside this assembly cannot set it, while
	/// the SDK exposes it as a public field.
	/// </summary>
	public class HostVmfsSpec { public string volumeName; internal int majorVersion; }
	/// <summary>
	/// In this stub diskName is internal, while the SDK exposes it as a public field.
	/// </summary>
	public class VmfsDatastoreSpec { internal string diskName; }
	public class VmfsDatastoreCreateSpec : VmfsDatastoreSpec { public HostVmfsSpec vmfs; }
	public class VmfsDatastoreOption { public VmfsDatastoreSpec spec; }
}
