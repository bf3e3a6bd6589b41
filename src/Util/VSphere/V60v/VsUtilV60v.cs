/*
 * Utility whose factory methods return the V60v wrappers, so code inherited from V51v.VsUtilV51v
 * that builds objects through CreateX gets them, including the V60v host wrapper with its own
 * iSCSI lookup. It derives from the V51v utility, not from VsUtilV60h, so the GetDatastoreList
 * override in VsUtilV51h is not in its chain.
 */
using ZENRATEC.VSClient.Util.VSphere;
using System.Windows.Forms;
using Vim25Api;

namespace ZENRATEC.VSClient.Util.VSphere.V60v
{
    class VsUtilV60v : ZENRATEC.VSClient.Util.VSphere.V51v.VsUtilV51v
    {
        public VsUtilV60v(AppUtil.ExtendedAppUtil cb, string uid) : base(cb, uid) { }
        public override ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine CreateVirtualMachine(ManagedObjectReference vimMor) { return new VsVirtualMachine(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsDatastore CreateDatastore(ManagedObjectReference vimMor) { return new VsDatastore(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsHostSystem CreateHostSystem(ManagedObjectReference vimMor) { return new VsHostSystem(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsCluster CreateCluster(ManagedObjectReference vimMor) { return new VsCluster(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsDatacenter CreateDatacenter(ManagedObjectReference vimMor) { return new VsDatacenter(this, vimMor); }
    }
}
