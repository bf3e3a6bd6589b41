/*
 * Adds no behavior: passes the utility and reference to V51v.VsVirtualMachine.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V60v
{
    class VsVirtualMachine : V51v.VsVirtualMachine
    {
        public VsVirtualMachine(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }   

    }
}
