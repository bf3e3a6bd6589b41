/*
 * Virtual machine wrapper for the V51v family that reads runtime info and wraps the host the VM
 * runs on.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V51v
{
    class VsVirtualMachine : global::ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine
    {
        #region Constructor & Destructor

        public VsVirtualMachine(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }
        #endregion

        #region Public Method

        /// <summary>
        /// Wraps runtime.host through _vsUtil's factory, so the host object matches the utility in
        /// use, V41v or V51v.
        /// </summary>
        public override bool GetRuntime()
        {
            _runtime = (Vim25Api.VirtualMachineRuntimeInfo)_vsUtil.GetDynamicProperty(_vimMor, "runtime");

            // set hosting VsHostSystem
            Vim25Api.ManagedObjectReference hostMor = _runtime.host;
            _hostSystem = _vsUtil.CreateHostSystem(hostMor);

            return true;
        }
        #endregion
    }
}
