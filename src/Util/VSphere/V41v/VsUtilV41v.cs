/*
 * Factory for the V41v family: it inherits every query from VsUtilV51v and overrides only the
 * Create methods, so each wrapper it builds is a V41v type. The inherited list methods call these
 * virtual factories, so host, datastore and cluster lists from a VsUtilV41v also hold V41v
 * objects. The V51v-typed casts in those methods still succeed because each V41v class derives
 * from its V51v counterpart.
 */
using ZENRATEC.VSClient.Util.VSphere;
using AppUtil;

namespace ZENRATEC.VSClient.Util.VSphere.V41v
{
    class VsUtilV41v : V51v.VsUtilV51v
    {
        #region Constructor & Destructor

        public VsUtilV41v(ExtendedAppUtil cb, string uid)
            : base(cb, uid)
        { }

        #endregion

        #region Public Function

        public override global::ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine CreateVirtualMachine(Vim25Api.ManagedObjectReference vimMor)
        {
            return new VsVirtualMachine(this, vimMor);
        }

        public override global::ZENRATEC.VSClient.Util.VSphere.VsDatastore CreateDatastore(Vim25Api.ManagedObjectReference vimMor)
        {
            return new VsDatastore(this, vimMor);
        }

        public override global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem CreateHostSystem(Vim25Api.ManagedObjectReference vimMor)
        {
            return new VsHostSystem(this, vimMor);
        }

        public override global::ZENRATEC.VSClient.Util.VSphere.VsCluster CreateCluster(Vim25Api.ManagedObjectReference vimMor)
        {
            return new VsCluster(this, vimMor);
        }

        public override global::ZENRATEC.VSClient.Util.VSphere.VsDatacenter CreateDatacenter(Vim25Api.ManagedObjectReference vimMor)
        {
            return new VsDatacenter(this, vimMor);
        }
        #endregion
    }
}
