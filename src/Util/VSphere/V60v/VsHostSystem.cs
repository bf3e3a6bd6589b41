/*
 * Host wrapper that replaces GetRemoteIscsiList and inherits everything else from
 * V51v.VsHostSystem. It reads the host's "config.storageDevice" property and turns each active
 * iSCSI path of each multipath LUN into one VsRemoteIscsi entry. Each entry joins three parts of
 * that device info: the path's transport gives the target name and address, the iSCSI adapter
 * whose key matches the path gives the initiator name, and the SCSI disk whose uuid equals the LUN
 * id gives the canonical name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Util.VSphere.V60v
{
    class VsHostSystem : V51v.VsHostSystem
    {
        public VsHostSystem(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }

        public override bool GetRemoteIscsiList()
        {
            // The list is replaced at the start, so results from an earlier call never mix with
            // this one.
            _remoteIscsiList = new List<VsRemoteIscsi>();
            try
            {
                Vim25Api.HostStorageDeviceInfo devInfo = (Vim25Api.HostStorageDeviceInfo)_vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice");

                Vim25Api.HostMultipathInfo multipathInfo = devInfo.multipathInfo;
                foreach (Vim25Api.HostMultipathInfoLogicalUnit lun in multipathInfo.lun)
                {
                    foreach (Vim25Api.HostMultipathInfoPath path in lun.path)
                    {
                        // Paths in any other state, compared case-sensitively, are skipped, and so
                        // are non-iSCSI transports; a LUN with two active iSCSI paths yields two
                        // entries.
                        if (path.state.Equals("active"))
                        {
                            string uuid = lun.id;
                            Vim25Api.HostTargetTransport transport = path.transport;
                            if (transport is Vim25Api.HostInternetScsiTargetTransport)
                            {
                                Vim25Api.HostInternetScsiTargetTransport iscsiTrans = (Vim25Api.HostInternetScsiTargetTransport)transport;
                                VsRemoteIscsi iscsiTrgt = new VsRemoteIscsi();
                                iscsiTrgt.Adapter = path.adapter;
                                iscsiTrgt.TargetIQN = iscsiTrans.iScsiName;

                                // Only the first address is used; the greedy host group splits at
                                // the last colon, so "nas:3260" gives host "nas" and port 3260,
                                // and an address with no colon doesn't match, which drops the
                                // path.
                                MatchCollection matches = Regex.Matches(iscsiTrans.address[0], "^(?<remoteHost>.+):(?<remotePort>.+)$");
                                if (matches.Count != 0)
                                {
                                    iscsiTrgt.RemoteHost = matches[0].Groups["remoteHost"].Value;
                                    // A port that isn't an integer throws, and the catch below
                                    // turns that into an empty list and false.
                                    iscsiTrgt.RemotePort = int.Parse(matches[0].Groups["remotePort"].Value);

                                    foreach (Vim25Api.HostHostBusAdapter hba in devInfo.hostBusAdapter)
                                    {
                                        if (hba is Vim25Api.HostInternetScsiHba)
                                        {
                                            Vim25Api.HostInternetScsiHba iscsiHba = (Vim25Api.HostInternetScsiHba)hba;
                                            // If several adapters share the key, the last one
                                            // wins; with none, InitiatorIQN stays unset, and the
                                            // same holds for Naa below.
                                            if (iscsiHba.key == iscsiTrgt.Adapter)
                                            {
                                                iscsiTrgt.InitiatorIQN = iscsiHba.iScsiName;
                                            }
                                        }
                                    }

                                    foreach (Vim25Api.ScsiLun sl in devInfo.scsiLun)
                                    {
                                        if (sl is Vim25Api.HostScsiDisk)
                                        {
                                            Vim25Api.HostScsiDisk hsd = (Vim25Api.HostScsiDisk)sl;
                                            if (hsd.uuid == uuid)
                                            {
                                                iscsiTrgt.Naa = hsd.canonicalName;
                                            }
                                        }
                                    }
                                    _remoteIscsiList.Add(iscsiTrgt);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a null device info or an empty address array, discards
                // entries already collected and reports false.
                _remoteIscsiList = new List<VsRemoteIscsi>();
                return false;
            }
        }
    }
}
