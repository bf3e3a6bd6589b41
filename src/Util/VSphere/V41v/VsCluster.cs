/*
 * Cluster wrapper for the V41v family; it inherits all behaviour unchanged from the V51v cluster.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41v
{
    class VsCluster : global::ZENRATEC.VSClient.Util.VSphere.V51v.VsCluster
    {
        #region Constructor & Destructor

        public VsCluster(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion
    }
}
