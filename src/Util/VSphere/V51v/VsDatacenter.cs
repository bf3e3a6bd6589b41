/*
 * Datacenter wrapper for the V51v family; it adds nothing to the base VSphere datacenter class.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V51v
{
    class VsDatacenter : global::ZENRATEC.VSClient.Util.VSphere.VsDatacenter
    {
        #region Constructor & Destructor
        
        public VsDatacenter(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion
    }
}
