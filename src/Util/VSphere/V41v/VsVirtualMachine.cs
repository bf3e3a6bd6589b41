/*
 * Virtual machine wrapper for the V41v family; it inherits all behaviour unchanged from the V51v
 * one.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41v
{
    class VsVirtualMachine : V51v.VsVirtualMachine
    {
        #region Constructor & Destructor

        public VsVirtualMachine(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }
        #endregion
    }
}
