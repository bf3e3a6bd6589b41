/*
 * Adds no behavior: datastore handling comes entirely from V51v.VsDatastore, which receives the
 * utility and reference.
 */
using System.Security.Cryptography.X509Certificates;

namespace ZENRATEC.VSClient.Util.VSphere.V60v
{
    class VsDatastore : ZENRATEC.VSClient.Util.VSphere.V51v.VsDatastore
    {

        public VsDatastore(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
