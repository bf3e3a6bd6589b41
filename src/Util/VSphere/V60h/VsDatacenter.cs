/*
 * Adds no behavior: passes the utility and reference to V51h.VsDatacenter.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V60h
{
    class VsDatacenter : V51h.VsDatacenter
    {
        public VsDatacenter(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }        
    }
}
