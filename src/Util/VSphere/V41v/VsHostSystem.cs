/*
 * Host wrapper for the V41v family that inherits the V51v host but creates iSCSI datastores from
 * VMFS major version 3 options.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41v
{
    class VsHostSystem : global::ZENRATEC.VSClient.Util.VSphere.V51v.VsHostSystem
    {
        #region Constructor & Destructor

        public VsHostSystem(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion

        #region Public Method

        /// <summary>
        /// Unlike the V51v version, it passes false as the last query argument and has no catch, so
        /// API faults reach the caller instead of becoming null.
        /// </summary>
        public override Vim25Api.ManagedObjectReference CreateIscsiDatastore(string dsName, string targetIqn)
        {
            int vmfsMajorVersion = 3;

            Vim25Api.VmfsDatastoreOption[] dsOption = _vsUtil.VimSvc.QueryVmfsDatastoreCreateOptions(this.DsSystemMor, this.GetDevicePathForCreateVmfs(targetIqn), vmfsMajorVersion, false);
            Vim25Api.VmfsDatastoreCreateSpec dsCreateSpec = (Vim25Api.VmfsDatastoreCreateSpec)dsOption[0].spec;
            dsCreateSpec.vmfs.volumeName = dsName;
            return _vsUtil.VimSvc.CreateVmfsDatastore(this.DsSystemMor, dsCreateSpec);
        }
        #endregion
    }
}
