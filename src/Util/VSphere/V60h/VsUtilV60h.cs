/*
 * Utility whose factory methods return the V60h wrappers while everything else, including
 * GetDatastoreList, is inherited from VsUtilV51h. The V60h host wrapper is what brings in the
 * rewritten iSCSI lookup. Because each V60h type derives from its V51h counterpart, casts in the
 * inherited V51h code still succeed.
 */
using ZENRATEC.VSClient.Util.VSphere;
using System.Windows.Forms;
using Vim25Api;

namespace ZENRATEC.VSClient.Util.VSphere.V60h
{
    class VsUtilV60h : V51h.VsUtilV51h
    {
       
        public VsUtilV60h(AppUtil.ExtendedAppUtil cb, string uid) : base(cb, uid) { }

        public override ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine CreateVirtualMachine(ManagedObjectReference vimMor) { return new VsVirtualMachine(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsDatastore CreateDatastore(ManagedObjectReference vimMor) { return new VsDatastore(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsHostSystem CreateHostSystem(ManagedObjectReference vimMor) { return new VsHostSystem(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsCluster CreateCluster(ManagedObjectReference vimMor) { return new VsCluster(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsDatacenter CreateDatacenter(ManagedObjectReference vimMor) { return new VsDatacenter(this, vimMor); }
    }
}
