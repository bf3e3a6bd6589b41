/*
 * Adds no behavior: passes the utility and reference to V51v.VsDatacenter.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V51h
{
    class VsDatacenter : V51v.VsDatacenter
    {
        public VsDatacenter(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor)
        {
        }
    }
}
