/*
 * Adds no behavior: passes the utility and reference to V51v.VsCluster.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V60v
{
    class VsCluster : V51v.VsCluster
    {
        public VsCluster(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
