/*
 * Adds no behavior: datastore summary handling comes from V51h.VsDatastore.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V60h
{
    class VsDatastore : V51h.VsDatastore
    {
        public VsDatastore(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
