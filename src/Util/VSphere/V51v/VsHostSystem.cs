/*
 * Fills the cached state of one host wrapper from Vim25 properties: manager references, iSCSI
 * targets parsed from multipath info, iSCSI adapters, runtime info, IP addresses and product
 * version. It can also create a VMFS datastore on an iSCSI target. Each Get method replaces its
 * field or list and returns true unless an exception escapes. For dead or unknown paths,
 * GetRemoteIscsiList reads host and port from the adapter's configured static targets found
 * through GetIscsiHba, not from the path transport.
 */
using System.Collections.Generic;

namespace ZENRATEC.VSClient.Util.VSphere.V51v
{
    class VsHostSystem : global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem
    {
        #region Constructor & Destructor

        public VsHostSystem(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion

        #region Public Method

        public override bool GetDatastoreSystem()
        {
            _dsSystemMor = _vsUtil.GetMorProperty(_vimMor, "configManager.datastoreSystem");
            return true;
        }

        public override bool GetStorageSystem()
        {
            _storageSystemMor = _vsUtil.GetMorProperty(_vimMor, "configManager.storageSystem");
            return true;
        }

        /// <summary>
        /// Walks every path of every LUN and turns each iSCSI path whose name parses into a
        /// VsRemoteIscsi; paths over other transports are ignored.
        /// </summary>
        public override bool GetRemoteIscsiList()
        {
            _remoteIscsiList = new System.Collections.Generic.List<VsRemoteIscsi>();

            Vim25Api.HostMultipathInfo multipathInfo = (Vim25Api.HostMultipathInfo)_vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.multipathInfo");


            foreach (Vim25Api.HostMultipathInfoLogicalUnit logicalUnit in multipathInfo.lun)
            {
                foreach (Vim25Api.HostMultipathInfoPath path in logicalUnit.path)
                {
                    Vim25Api.HostTargetTransport transport = path.transport;

                    if (transport is Vim25Api.HostInternetScsiTargetTransport)
                    {
                        // A name such as iqn.a:host1-0001,iqn.b:tgt1,t,1-naa.6001 gives initiator
                        // iqn.a:host1-0001, target iqn.b:tgt1 and naa naa.6001; the naa is
                        // whatever follows the last hyphen.
                        System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(path.name, @"^(?<initiatorIQN>.+),(?<targetIQN>.+),.+,.+-(?<naa>.+)$");
                        if (matches.Count != 0)
                        {
                            VsRemoteIscsi _remoteIscsi = new VsRemoteIscsi();
                            string initiatorIQN = matches[0].Groups["initiatorIQN"].Value;
                            // Drops the text after the last hyphen, so iqn.a:host1-0001 becomes
                            // iqn.a:host1, and GetIscsiHba is later searched by this shorter name.
                            _remoteIscsi.InitiatorIQN = initiatorIQN.Substring(0, initiatorIQN.LastIndexOf("-"));
                            _remoteIscsi.TargetIQN = matches[0].Groups["targetIQN"].Value;
                            _remoteIscsi.Naa = matches[0].Groups["naa"].Value;

                            // Host and port come from the static target whose name equals the
                            // target IQN. If several match, the last one wins; if none match, both
                            // stay unset. Adapter is never set on this branch.
                            if (path.state == "dead" || path.state == "unknown")
                            {
                                // 讀取 targetIQN 相關的設定
                                Vim25Api.HostInternetScsiHba hba = this.GetIscsiHba(_remoteIscsi.InitiatorIQN);
                                Vim25Api.HostInternetScsiHbaStaticTarget[] configuredStaticTargets = hba.configuredStaticTarget;

                                foreach (Vim25Api.HostInternetScsiHbaStaticTarget configuredStaticTarget in configuredStaticTargets)
                                {
                                    if (configuredStaticTarget.iScsiName == _remoteIscsi.TargetIQN)
                                    {
                                        _remoteIscsi.RemoteHost = configuredStaticTarget.address;
                                        _remoteIscsi.RemotePort = configuredStaticTarget.port;
                                    }
                                }
                            }
                            else
                            {
                                Vim25Api.HostInternetScsiTargetTransport iScsiTransport = (Vim25Api.HostInternetScsiTargetTransport)transport;
                                _remoteIscsi.Adapter = path.adapter;
                                // Only the first transport address is parsed, and the host part
                                // runs to the last colon: san1:3260 gives host san1 and port 3260.
                                // An address without a colon skips the path entirely.
                                matches = System.Text.RegularExpressions.Regex.Matches(iScsiTransport.address[0], @"^(?<remoteHost>.+):(?<remotePort>.+)$");
                                if (matches.Count == 0) continue;
                                _remoteIscsi.RemoteHost = matches[0].Groups["remoteHost"].Value;
                                _remoteIscsi.RemotePort = int.Parse(matches[0].Groups["remotePort"].Value);
                            }

                            _remoteIscsiList.Add(_remoteIscsi);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps only the iSCSI adapters among all host bus adapters, in their reported order.
        /// </summary>
        public override bool GetHostInternetScsiHbaList()
        {
            _iscsiHbaList = new List<Vim25Api.HostInternetScsiHba>();
            Vim25Api.HostHostBusAdapter[] hostBusAdapters = (Vim25Api.HostHostBusAdapter[])_vsUtil.GetDynamicProperty(_vimMor, "config.storageDevice.hostBusAdapter");
            foreach (Vim25Api.HostHostBusAdapter hostBusAdapter in hostBusAdapters)
            {
                if (hostBusAdapter is Vim25Api.HostInternetScsiHba)
                {
                    _iscsiHbaList.Add(hostBusAdapter as Vim25Api.HostInternetScsiHba);
                }
            }

            return true;
        }

        public override bool GetRuntime()
        {
            _runtime = (Vim25Api.HostRuntimeInfo)_vsUtil.GetDynamicProperty(_vimMor, "runtime");
            return true;
        }

        /// <summary>
        /// Collects the IP of each console vnic, then each regular vnic, read from the network
        /// system's networkInfo; either array may be null and is then skipped.
        /// </summary>
        public override bool GetIpList()
        {
            _ipList = new List<string>();

            Vim25Api.ManagedObjectReference networkSystem = _vsUtil.GetMorProperty(_vimMor, "configManager.networkSystem");
            Vim25Api.HostNetworkInfo networkInfo = (Vim25Api.HostNetworkInfo)_vsUtil.GetDynamicProperty(networkSystem, "networkInfo");

            System.Collections.Generic.List<Vim25Api.HostVirtualNic> nicList = new System.Collections.Generic.List<Vim25Api.HostVirtualNic>();

            if (networkInfo.consoleVnic != null)
            {
                nicList.AddRange(networkInfo.consoleVnic);
            }

            if (networkInfo.vnic != null)
            {
                nicList.AddRange(networkInfo.vnic);
            }

            foreach(Vim25Api.HostVirtualNic vnic in nicList)
            {
                _ipList.Add(vnic.spec.ip.ipAddress);
            }

            return true;
        }

        public override bool GetVersion()
        {
            _version = (string)_vsUtil.GetDynamicProperty(_vimMor, "summary.config.product.version");
            return true;
        }

        /// <summary>
        /// Requests VMFS major version 5 options for the device path of the target IQN, renames the
        /// first option's spec to dsName and creates the datastore. Any exception, including one
        /// from an empty option array, makes it return null.
        /// </summary>
        public override Vim25Api.ManagedObjectReference CreateIscsiDatastore(string dsName, string targetIqn)
        {
            try
            {
                int vmfsMajorVersion = 5;
                
                Vim25Api.VmfsDatastoreOption[] dsOption = _vsUtil.VimSvc.QueryVmfsDatastoreCreateOptions(this.DsSystemMor, this.GetDevicePathForCreateVmfs(targetIqn), vmfsMajorVersion, true);
                Vim25Api.VmfsDatastoreCreateSpec dsCreateSpec = (Vim25Api.VmfsDatastoreCreateSpec)dsOption[0].spec;
                dsCreateSpec.vmfs.volumeName = dsName;
                return _vsUtil.VimSvc.CreateVmfsDatastore(this.DsSystemMor, dsCreateSpec);
            }
            catch (System.Exception e)
            {
                e.ToString();
                return null;
            }
        }
        #endregion
    }
}
