/*
 * Adds no behavior: passes the utility and reference to V41v.VsVirtualMachine.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41h
{
    class VsVirtualMachine : V41v.VsVirtualMachine
    {
        public VsVirtualMachine(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
