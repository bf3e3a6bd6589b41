/*
 * Datastore wrapper that overrides only GetSummary: it reads the "summary" property through the
 * shared utility and copies it into inherited fields when the type is NFS or VMFS.
 */
using System.Security.Cryptography.X509Certificates;

namespace ZENRATEC.VSClient.Util.VSphere.V51h
{
    class VsDatastore : V51v.VsDatastore
    {
        public VsDatastore(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor) : base(vsUtil, vimMor) { }


        public override bool GetSummary()
        {
            Vim25Api.DatastoreSummary summary = (Vim25Api.DatastoreSummary)_vsUtil.GetDynamicProperty(_vimMor, "summary");

            // A null summary returns false before any inherited field is changed.
            if (summary == null)
            {
                return false;
            }

            switch (summary.type)
            {
                case "NFS":
                    _type = VsUtil.DsType.NFS;
                    break;
                case "VMFS":
                    _type = VsUtil.DsType.VMFS;
                    break;
                // Any other type string, matched case-sensitively, returns false with no field
                // set.
                default:
                    return false;
            }

            // The uid comes from the managed reference's Value, not from the summary name.
            _uid = _vimMor.Value;
            _name = summary.name;
            _totalCapacity = summary.capacity;
            _freeCapacity = summary.freeSpace;
            _accessible = summary.accessible;
            return true;
        }

    }
}
