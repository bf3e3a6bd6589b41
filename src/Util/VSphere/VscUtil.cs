/*
 * Holds one plugin application object for the whole process and wraps the calls the plugin makes
 * on it: registering extensions at named extension points, removing activation handlers, looking
 * up inventory names and classifying managed references by type name. GetInstance(viApp) must run
 * first, because the parameterless GetInstance only returns what was stored. Destroy drops the
 * stored instance, so the next GetInstance(viApp) builds a fresh one. The selected object
 * reference is kept in WorkingObjectMor, where other code can share it through that instance.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using VMware.VIClient.Plugins2;

namespace ZENRATEC.VSClient.Util.VSphere
{
    public class VscUtil
    {
        /// <summary>
        /// Extension point names, passed as extensionPoint to AddExtension.
        /// </summary>
        public const string HV_APPLICATION = "HomeView.Applications";
        public const string IV_HOSTSYSTEM = "InventoryView.HostSystem";
        public const string IV_CLUSTER = "InventoryView.Cluster";
        public const string IV_DATACENTER = "InventoryView.Datacenter";
        public const string IM_HOSTSYSTEM = "InventoryMenus.HostSystem";
        public const string IM_DATASTORE = "InventoryMenus.Datastore";
        public const string IM_CLUSTER = "InventoryMenus.Cluster";
        public const string IM_DATACENTER = "InventoryMenus.Datacenter";
        public const string IM_VIRTUALMACHINE = "InventoryMenus.VirtualMachine";

        /// <summary>
        /// Type names matched against WsdlTypeName in GetObjectType; the switch compares them
        /// exactly, so case matters.
        /// </summary>
        public const string WSDL_TYPE_HOSTSYSTEM = "HostSystem";
        public const string WSDL_TYPE_CLUSTER = "ClusterComputeResource";
        public const string WSDL_TYPE_DATACENTER = "Datacenter";
        public const string WSDL_TYPE_DATASTORE = "Datastore";
        public const string WSDL_TYPE_VIRTUALMACHINE = "VirtualMachine";

        private static VscUtil _this = null;

        private VIApp _viApp = null;
        private ManagedObjectReference _workingPluginMor = null;


        /// <summary>
        /// The first caller's viApp wins. Later calls ignore their argument until Destroy clears
        /// the instance.
        /// </summary>
        public static VscUtil GetInstance(VIApp viApp)
        {
            if (_this == null)
            {
                _this = new VscUtil(viApp);
            }
            return _this;
        }

        /// <summary>
        /// Returns null before the first GetInstance(viApp) call and after Destroy.
        /// </summary>
        public static VscUtil GetInstance()
        {
            return _this;
        }

        /// <summary>
        /// Only the static reference is cleared; extensions added through the old instance are not
        /// unregistered.
        /// </summary>
        public static void Destroy()
        {
            _this = null;
        }

        /// <summary>
        /// Unknow is the fallback GetObjectType returns for a null reference or an unlisted type
        /// name.
        /// </summary>
        public enum ObjectType
        {
           Datastore = 0,
           HostSystem = 1,
           Cluster = 2,
           DataCenter = 3,
           VirtualMachine = 4,
           Unknow = 5
        }

        /// <summary>
        /// Private, so instances come only from GetInstance(viApp).
        /// </summary>
        VscUtil(VIApp viApp)
        {
            _viApp = viApp;
        }

        #region Public Properties
        /// <summary>
        /// Nothing in this class sets it; it is storage shared through the single instance and
        /// starts as null again after Destroy and a new GetInstance(viApp).
        /// </summary>
        public ManagedObjectReference WorkingObjectMor
        {
            get { return _workingPluginMor; }
            set { _workingPluginMor = value;}
        }
        #endregion

        #region for Extension
        /// <summary>
        /// Activated is always subscribed, while the images and ContextChanged are applied only
        /// when non-null, so otherwise the extension keeps what NewExtension gave it. The extension
        /// is registered last, after its fields and handlers are set.
        /// </summary>
        public void AddExtension(string extensionPoint, string extensionName, 
            Bitmap image, Bitmap smallImage, 
            ExtensionEvent evtActivated, ExtensionEvent evtContextChanged)
        {
            Extension ext = _viApp.NewExtension();
            
            ext.Name = extensionName;
            if(image!=null)
            {
                ext.Image = image;
            }
            if(smallImage!=null)
            {
                ext.SmallImage = smallImage;
            }

            ext.Activated += evtActivated;
            if (evtContextChanged!=null)
            {
                ext.ContextChanged += evtContextChanged;
            }

            _viApp.AddExtension(extensionPoint, ext);            
        }

        /// <summary>
        /// Removal needs the same delegate that was given to AddExtension; removing one that is not
        /// subscribed does nothing.
        /// </summary>
        public static void RemoveActivatedEvent(Extension extension, ExtensionEvent evtActivated)
        {
            extension.Activated -= evtActivated;
        }

        public string GetEntryName(ManagedObjectReference mor)
        {
            return _viApp.Inventory.GetName(mor);
        }

        public static ObjectType GetObjectType(ManagedObjectReference mor)
        {
            if(mor == null)
            {
                return ObjectType.Unknow;
            }
            else
            {
                switch (mor.WsdlTypeName)
                {
                    case WSDL_TYPE_HOSTSYSTEM: return ObjectType.HostSystem;
                    case WSDL_TYPE_CLUSTER: return ObjectType.Cluster;
                    case WSDL_TYPE_DATACENTER: return ObjectType.DataCenter;
                    case WSDL_TYPE_DATASTORE: return ObjectType.Datastore;
                    case WSDL_TYPE_VIRTUALMACHINE: return ObjectType.VirtualMachine;
                    default: return ObjectType.Unknow;
                }
            }
        }

        public static ManagedObjectReference GetFirstMor(Extension sender)
        {
            // With a multi-selection only the first item is returned; an empty list throws, and an
            // item that isn't a reference gives null.
            if(sender.Context.Object is System.Collections.IList)
            {
                System.Collections.IList list = sender.Context.Object as System.Collections.IList;
                return ( list[0] as ManagedObjectReference);
            }
            // A single object that isn't a ManagedObjectReference gives null.
            return (sender.Context.Object as ManagedObjectReference);
        }
        #endregion
    }
}
