/*
 * Adds no behavior: passes the utility and reference to V41v.VsDatacenter.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41h
{
    class VsDatacenter : V41v.VsDatacenter
    {
        public VsDatacenter(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }        
    }
}
