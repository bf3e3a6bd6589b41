/*
 * Cluster wrapper for the V51v family; it adds nothing to the base VSphere cluster class.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V51v
{
    class VsCluster : global::ZENRATEC.VSClient.Util.VSphere.VsCluster
    {
        #region Constructor & Destructor

        public VsCluster(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion
    }
}
