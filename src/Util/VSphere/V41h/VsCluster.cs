/*
 * Adds no behavior: passes the utility and reference to V41v.VsCluster.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41h
{
    class VsCluster : V41v.VsCluster
    {
        public VsCluster(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }        
    }
}
