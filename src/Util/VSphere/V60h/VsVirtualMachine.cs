/*
 * Adds no behavior: passes the utility and reference to V51h.VsVirtualMachine.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V60h
{
    class VsVirtualMachine : V51h.VsVirtualMachine
    {
        public VsVirtualMachine(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }

    }
}
