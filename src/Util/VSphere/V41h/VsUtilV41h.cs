/*
 * Utility whose factory overrides return the V41h wrappers, so inherited code that builds objects
 * through CreateX gets these subclasses. GetDatastoreList walks the hosts returned by GetMorList,
 * builds a V41h host wrapper for each and merges their datastore lists into one list without
 * repeats.
 */
using ZENRATEC.VSClient.Util.VSphere;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Vim25Api;

namespace ZENRATEC.VSClient.Util.VSphere.V41h
{
    class VsUtilV41h : V41v.VsUtilV41v
    {
        public VsUtilV41h(AppUtil.ExtendedAppUtil cb, string uid) : base(cb, uid) { }
        public override ZENRATEC.VSClient.Util.VSphere.VsVirtualMachine CreateVirtualMachine(ManagedObjectReference vimMor) { return new VsVirtualMachine(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsDatastore CreateDatastore(ManagedObjectReference vimMor) { return new VsDatastore(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsHostSystem CreateHostSystem(ManagedObjectReference vimMor) { return new VsHostSystem(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsCluster CreateCluster(ManagedObjectReference vimMor) { return new VsCluster(this, vimMor); }
        public override ZENRATEC.VSClient.Util.VSphere.VsDatacenter CreateDatacenter(ManagedObjectReference vimMor) { return new VsDatacenter(this, vimMor); }

        public override List<ZENRATEC.VSClient.Util.VSphere.VsDatastore> GetDatastoreList()
        {
            List<ZENRATEC.VSClient.Util.VSphere.VsDatastore> list = new List<ZENRATEC.VSClient.Util.VSphere.VsDatastore>();
            ArrayList hostSystemList = GetMorList(null, "HostSystem");

            //save all datastore
            foreach (object[] morItem in hostSystemList)
            {
                ManagedObjectReference hostSystemMor = morItem[0] as  ManagedObjectReference;
                // The cast holds only while CreateHostSystem returns a V41h.VsHostSystem or a type
                // derived from it; any other type throws InvalidCastException here.
                VsHostSystem hostSystem = (VsHostSystem)CreateHostSystem(hostSystemMor);
                foreach (ZENRATEC.VSClient.Util.VSphere.VsDatastore ds in hostSystem.DatastoreList)
                {
                    // Duplicates are found by Equals in a linear scan, so the first host to report
                    // a datastore decides which instance is kept; with no hosts the result is an
                    // empty list.
                    if (list.FindIndex(item=>item.Equals(ds)) < 0)
                    {
                        list.Add(ds);
                    }
                }
            }
            return list;
        }
    }
}
