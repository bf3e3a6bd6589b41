/*
 * Adds no behavior: passes the utility and reference to V51v.VsHostSystem.
 */
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Util.VSphere.V51h
{
    class VsHostSystem : V51v.VsHostSystem
    {
        public VsHostSystem(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
