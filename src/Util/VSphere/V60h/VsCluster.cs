/*
 * Adds no behavior: passes the utility and reference to V51h.VsCluster.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V60h
{
    class VsCluster : V51h.VsCluster
    {
        public VsCluster(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
