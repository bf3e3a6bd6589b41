/*
 * Factory and query layer for the V51v family. The Create methods map a managed object reference
 * to its wrapper class. Every list method builds its wrappers through these virtual methods, so a
 * derived utility such as VsUtilV41v gets its own wrapper types from the inherited queries.
 * Inventory is read through GetMorList, GetDynamicProperty and GetDynamicPropertyArray.
 * GetDCHostSystemList walks the datacenter's host folder tree recursively.
 */
using System.Collections;
using System.Collections.Generic;
using ZENRATEC.VSClient.Util.VSphere;
using AppUtil;

namespace ZENRATEC.VSClient.Util.VSphere.V51v
{
    class VsUtilV51v : VsUtil
    {
        #region Constructor & Destructor

        public VsUtilV51v(ExtendedAppUtil cb, string uid)
            : base(cb, uid)
        { }

        #endregion

        #region Public Function

        /// <summary>
        /// Each Create method wraps the reference without checking its type; CreateVsObject is the
        /// method that dispatches on type.
        /// </summary>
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

        /// <summary>
        /// Any other type, VirtualMachine included, gives null, so callers must check the result.
        /// </summary>
        public override VsObject CreateVsObject(Vim25Api.ManagedObjectReference vimMor)
        {
            switch (vimMor.type)
            {
                case "Datastore":
                    return this.CreateDatastore(vimMor);
                case "HostSystem":
                    return this.CreateHostSystem(vimMor);
                case "ClusterComputeResource":
                    return this.CreateCluster(vimMor);
                case "Datacenter":
                    return this.CreateDatacenter(vimMor);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each GetMorList entry is an object array, and only its first element, the host
        /// reference, is used.
        /// </summary>
        public override List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> GetHostSystemList()
        {
            List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> retHostSystem = new List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();
            ArrayList hostList = this.GetMorList(null, "HostSystem");
            foreach (object[] hostProps in hostList)
            {
                Vim25Api.ManagedObjectReference hostSystemMor = hostProps[0] as Vim25Api.ManagedObjectReference;
                VsHostSystem hostSystem = (VsHostSystem)this.CreateHostSystem(hostSystemMor);
                retHostSystem.Add(hostSystem);
            }

            return retHostSystem;
        }

        /// <summary>
        /// Merges datastores reached through every datacenter with those reached through every
        /// host, datacenter ones first. A datastore that Equals one already collected is skipped,
        /// so one shared by three hosts is added once. Each check scans the whole list, so the cost
        /// grows with the square of the count.
        /// </summary>
        public override List<global::ZENRATEC.VSClient.Util.VSphere.VsDatastore> GetDatastoreList()
        {
            List<global::ZENRATEC.VSClient.Util.VSphere.VsDatastore> retDatastore = new List<global::ZENRATEC.VSClient.Util.VSphere.VsDatastore>();
            ArrayList datacenterList = this.GetMorList(null, "Datacenter");
            foreach (object[] datacenterProps in datacenterList)
            {
                Vim25Api.ManagedObjectReference datacenterMor = datacenterProps[0] as Vim25Api.ManagedObjectReference;
                VsDatacenter datacenter = (VsDatacenter)this.CreateDatacenter(datacenterMor);
                foreach (global::ZENRATEC.VSClient.Util.VSphere.VsDatastore ds in datacenter.DatastoreList)
                {
                    if (retDatastore.FindIndex(item => item.Equals(ds)) < 0)
                    {
                        retDatastore.Add(ds);
                    }
                }
            }

            // The host pass adds only datastores the datacenter pass did not already collect.
            ArrayList hostList = this.GetMorList(null, "HostSystem");
            foreach (object[] hostProps in hostList)
            {
                Vim25Api.ManagedObjectReference hostSystemMor = hostProps[0] as Vim25Api.ManagedObjectReference;
                VsHostSystem hostSystem = (VsHostSystem)this.CreateHostSystem(hostSystemMor);

                foreach (global::ZENRATEC.VSClient.Util.VSphere.VsDatastore ds in hostSystem.DatastoreList)
                {
                    if (retDatastore.FindIndex(item => item.Equals(ds)) < 0)
                    {
                        retDatastore.Add(ds);
                    }
                }
            }

            return retDatastore;
        }

        /// <summary>
        /// Wraps each reference in the given object's datastore property, in the reported order.
        /// </summary>
        public override List<global::ZENRATEC.VSClient.Util.VSphere.VsDatastore> GetDatastoreList(Vim25Api.ManagedObjectReference vimMor)
        {
            List<global::ZENRATEC.VSClient.Util.VSphere.VsDatastore> retDatastore = new List<global::ZENRATEC.VSClient.Util.VSphere.VsDatastore>();

            Vim25Api.ManagedObjectReference[] dsList = (Vim25Api.ManagedObjectReference[])this.GetDynamicProperty(vimMor, "datastore");

            foreach (Vim25Api.ManagedObjectReference dsMor in dsList)
            {
                VsDatastore ds = (VsDatastore)this.CreateDatastore(dsMor);
                retDatastore.Add(ds);
            }

            return retDatastore;
        }

        /// <summary>
        /// Wraps each reference in the host property of the given object, which for a cluster lists
        /// its member hosts.
        /// </summary>
        public override List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> GetClHostSystemList(Vim25Api.ManagedObjectReference vimMor)
        {
            List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> retList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();

            Vim25Api.ManagedObjectReference[] hostList = (Vim25Api.ManagedObjectReference[])this.GetDynamicProperty(vimMor, "host");

            foreach (Vim25Api.ManagedObjectReference hostMor in hostList)
            {
                VsHostSystem hostSystem = (VsHostSystem)this.CreateHostSystem(hostMor);
                retList.Add(hostSystem);
            }

            return retList;
        }

        /// <summary>
        /// Collects hosts from the whole folder tree below the datacenter's hostFolder.
        /// </summary>
        public override List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> GetDCHostSystemList(Vim25Api.ManagedObjectReference vimMor)
        {
            List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> retList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();
            Vim25Api.ManagedObjectReference hostFolderMor = this.GetMorProperty(vimMor, "hostFolder");
            retList = getHostFromFolderMor(hostFolderMor);
            return retList;
        }

        /// <summary>
        /// Nested folders are walked depth first, with their hosts appended in place. Cluster and
        /// standalone compute resources add each host in their host property, and other child types
        /// are ignored. For a folder holding Folder A (containing cluster C with hosts h1 and h2),
        /// then compute resource R with host h3, the result is h1, h2, h3.
        /// </summary>
        private List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> getHostFromFolderMor(Vim25Api.ManagedObjectReference folderMor)
        {
            List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem> retList = new List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();
            Vim25Api.DynamicProperty[] dp = this.GetDynamicPropertyArray(folderMor, "childEntity");
            Vim25Api.ManagedObjectReference[] childMor = dp[0].val as Vim25Api.ManagedObjectReference[];
            foreach (Vim25Api.ManagedObjectReference mor in childMor)
            {
                Vim25Api.DynamicProperty[] hostProperty;
                Vim25Api.ManagedObjectReference[] hostMors;
                VsHostSystem hostSystem;
                switch (mor.type)
                {
                    case "Folder":
                        retList.AddRange(this.getHostFromFolderMor(mor));
                        break;
                    case "ClusterComputeResource":
                    case "ComputeResource":
                        hostProperty = this.GetDynamicPropertyArray(mor, "host");
                        // The first returned property holds the resource's host reference array.
                        hostMors = (Vim25Api.ManagedObjectReference[])hostProperty[0].val;
                        foreach (Vim25Api.ManagedObjectReference hostMor in hostMors)
                        {
                            hostSystem = (VsHostSystem)this.CreateHostSystem(hostMor);
                            retList.Add(hostSystem);
                        }
                        break;
                }
            }

            return retList;
        }

        public override string GetName(Vim25Api.ManagedObjectReference vimMor)
        {
            return (string)GetDynamicProperty(vimMor, "name");
        }
        #endregion
    }
}
