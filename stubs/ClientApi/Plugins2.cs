// Stand-in for the desktop client program's libraries: the plug-in host API (namespace
// VMware.VIClient.Plugins2), written only from what the plug-in calls. Not the client's code.
using System.Collections.Generic;
using System.Drawing;
using System.Net;

namespace VMware.VIClient.Plugins2
{
    /// <summary>What a plug-in implements; the host calls Load once after start and Unload on exit.</summary>
    public interface Plugin
    {
        void Load(VIApp app);
        void Unload();
    }

    public delegate void ExtensionEvent(Extension sender);

    /// <summary>The host's reference to an inventory object (type name and id).</summary>
    public class ManagedObjectReference
    {
        public ManagedObjectReference(string wsdlTypeName, string value)
        {
            WsdlTypeName = wsdlTypeName;
            Value = value;
        }

        public string WsdlTypeName { get; private set; }
        public string Value { get; private set; }

        public override bool Equals(object obj)
        {
            ManagedObjectReference o = obj as ManagedObjectReference;
            return o != null && o.WsdlTypeName == WsdlTypeName && o.Value == Value;
        }

        public override int GetHashCode()
        {
            return (WsdlTypeName + ":" + Value).GetHashCode();
        }

        public override string ToString()
        {
            return WsdlTypeName + ":" + Value;
        }
    }

    /// <summary>What an extension currently applies to: one reference or a list of them.</summary>
    public class ExtensionContext
    {
        public object Object { get; set; }
    }

    /// <summary>
    /// One entry at an extension point (a view or an inventory menu). The plug-in sets Content; the
    /// host raises Activated before showing it and ContextChanged when the selection changes.
    /// </summary>
    public class Extension
    {
        public Extension()
        {
            Context = new ExtensionContext();
        }

        public string Name { get; set; }
        public Image Image { get; set; }
        public Image SmallImage { get; set; }
        public object Content { get; set; }
        public ExtensionContext Context { get; private set; }

        public event ExtensionEvent Activated;
        public event ExtensionEvent ContextChanged;

        /// <summary>Host side: raise Activated.</summary>
        public void RaiseActivated()
        {
            ExtensionEvent h = Activated;
            if (h != null) h(this);
        }

        /// <summary>Host side: set the context object and raise ContextChanged.</summary>
        public void RaiseContextChanged(object contextObject)
        {
            Context.Object = contextObject;
            ExtensionEvent h = ContextChanged;
            if (h != null) h(this);
        }
    }

    public class UserSession
    {
        public Cookie SessionCookie { get; set; }
    }

    /// <summary>One server the host is connected to.</summary>
    public class ServerInfo
    {
        public ServerInfo(string serviceUrl, Cookie sessionCookie)
        {
            ServiceUrl = serviceUrl;
            UserSession = new UserSession { SessionCookie = sessionCookie };
        }

        public string ServiceUrl { get; private set; }
        public UserSession UserSession { get; private set; }
    }

    /// <summary>Inventory names as the host shows them; the host registers them with SetName.</summary>
    public class Inventory
    {
        private readonly Dictionary<ManagedObjectReference, string> _names = new Dictionary<ManagedObjectReference, string>();

        /// <summary>Host side.</summary>
        public void SetName(ManagedObjectReference mor, string name)
        {
            _names[mor] = name;
        }

        /// <summary>Null for null or an unknown reference.</summary>
        public string GetName(ManagedObjectReference mor)
        {
            string name;
            return mor != null && _names.TryGetValue(mor, out name) ? name : null;
        }
    }

    /// <summary>The host application as a plug-in sees it.</summary>
    public class VIApp
    {
        private readonly Dictionary<string, List<Extension>> _extensions = new Dictionary<string, List<Extension>>();

        public VIApp()
        {
            ServerList = new List<ServerInfo>();
            Inventory = new Inventory();
        }

        public List<ServerInfo> ServerList { get; private set; }
        public Inventory Inventory { get; private set; }

        public Extension NewExtension()
        {
            return new Extension();
        }

        public void AddExtension(string extensionPoint, Extension extension)
        {
            List<Extension> list;
            if (!_extensions.TryGetValue(extensionPoint, out list))
            {
                list = new List<Extension>();
                _extensions[extensionPoint] = list;
            }
            list.Add(extension);
        }

        /// <summary>Host side: the extensions added at a point, in order (empty if none).</summary>
        public IList<Extension> GetExtensions(string extensionPoint)
        {
            List<Extension> list;
            return _extensions.TryGetValue(extensionPoint, out list) ? list.AsReadOnly() : new List<Extension>().AsReadOnly();
        }
    }
}
