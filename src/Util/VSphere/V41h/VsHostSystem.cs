/*
 * Adds no behavior: passes the utility and reference to V41v.VsHostSystem.
 */
using ZENRATEC.VSClient.Util.VSphere;

namespace ZENRATEC.VSClient.Util.VSphere.V41h
{
    class VsHostSystem : V41v.VsHostSystem
    {
        public VsHostSystem(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }
    }
}
