/*
 * Datacenter wrapper for the V41v family; it inherits all behaviour unchanged from the V51v
 * datacenter.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41v
{
    class VsDatacenter : V51v.VsDatacenter
    {
        #region Constructor & Destructor
        
        public VsDatacenter(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion
    }
}
