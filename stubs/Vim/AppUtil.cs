// Stand-in for the management server's SDK: the client-side connection helper (namespace AppUtil).
// A connection opens the in-memory server for its service URL (see Inventory.cs for the URL's query);
// the session cookie or the credentials are taken as they are.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Vim25Api;

namespace AppUtil
{
	public class SvcConnectionV25
	{
		public ServiceContent _sic;
		internal readonly Inventory Inv;
		internal string SessionKey;
		readonly VimService _service;

		internal SvcConnectionV25(Inventory inv, string sessionKey)
		{
			Inv = inv;
			SessionKey = sessionKey;
			_service = new VimService(this);
			Func<Node, ManagedObjectReference> mor = n => n == null ? null : n.Mor;
			_sic = new ServiceContent
			{
				about = new AboutInfo { apiType = inv.About.apiType, apiVersion = inv.About.apiVersion, instanceUuid = inv.About.instanceUuid },
				sessionManager = mor(inv.SessionManager), extensionManager = mor(inv.ExtensionManager), taskManager = mor(inv.TaskManager),
			};
		}

		public VimService Service { get { return _service; } }

		internal Inventory Server()
		{
			if (SessionKey == null)
				throw Inventory.Fault("NotAuthenticated", "the session is closed");
			return Inv;
		}
	}

	public class ServiceUtilV25
	{
		readonly ExtendedAppUtil _cb;

		internal ServiceUtilV25(ExtendedAppUtil cb) { _cb = cb; }

		SvcConnectionV25 Connection
		{
			get
			{
				if (_cb._connection == null)
					throw Inventory.Fault("NotAuthenticated", "not connected");
				return _cb._connection;
			}
		}

		T Read<T>(Func<Inventory, T> body)
		{
			Inventory inv = Connection.Server();
			lock (inv.Gate)
				return body(inv);
		}

		public object GetDynamicProperty(ManagedObjectReference mor, string propertyPath)
		{
			SvcConnectionV25 c = Connection;
			return Read(inv => mor != null && mor.type == "SessionManager" && propertyPath == "currentSession.key" ? c.SessionKey : inv.Read(mor, propertyPath));
		}

		// Rows of { reference, name } for every object of that type below root (null: the root folder).
		public ArrayList GetDecendentMoRefs(ManagedObjectReference root, string type)
		{
			return Read(inv => new ArrayList(inv.Descendants(root, type).Select(n => (object)new object[] { n.Mor, n.Name }).ToList()));
		}

		public ManagedObjectReference GetDecendentMoRef(ManagedObjectReference root, string type, string name)
		{
			return Read(inv => inv.Descendants(root, type).Where(n => n.Name == name).Select(n => n.Mor).FirstOrDefault());
		}

		public ManagedObjectReference GetMoRefProp(ManagedObjectReference from, string propertyPath)
		{
			return (ManagedObjectReference)GetDynamicProperty(from, propertyPath);
		}

		/// <summary>
		/// In this stub the collector argument is ignored, and each DynamicProperty holds only val,
		/// one per requested path in order, with no property name and no object reference set,
		/// unlike a real property collector.
		/// </summary>
		public ObjectContent[] GetObjectProperties(ManagedObjectReference collector, ManagedObjectReference mobj, string[] properties)
		{
			return new[] { new ObjectContent { propSet = properties.Select(p => new DynamicProperty { val = GetDynamicProperty(mobj, p) }).ToArray() } };
		}

		// Polls filterProps until, for some i, the filter property ending in endWaitProps[i] holds one of
		// expectedVals[i]; returns the filterProps values. Gives up after two minutes.
		public object[] WaitForValues(ManagedObjectReference objmor, string[] filterProps, string[] endWaitProps, object[][] expectedVals)
		{
			for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(100))
			{
				object[] values = filterProps.Select(p => GetDynamicProperty(objmor, p)).ToArray();
				for (int i = 0; i < endWaitProps.Length; i++)
				{
					int k = Array.FindIndex(filterProps, p => p == endWaitProps[i] || p.EndsWith("." + endWaitProps[i]));
					if (k >= 0 && expectedVals[i].Any(v => Equals(v, values[k])))
						return values;
				}
				if (DateTime.Now > end)
					throw new TimeoutException("waiting for " + string.Join(",", endWaitProps));
			}
		}

		// "success", or the fault's message when the task failed.
		public string WaitForTask(ManagedObjectReference taskmor)
		{
			object[] v = WaitForValues(taskmor, new[] { "info.state", "info.error" }, new[] { "state" }, new[] { new object[] { TaskInfoState.success, TaskInfoState.error } });
			return TaskInfoState.success.Equals(v[0]) ? "success" : v[1] == null ? "error" : ((LocalizedMethodFault)v[1]).localizedMessage;
		}
	}

	public class ExtendedAppUtil
	{
		public SvcConnectionV25 _connection;
		string _url;
		ServiceUtilV25 _util;

		/// <summary>
		/// Only the --url option is read here and every other argument is ignored, whereas the
		/// SDK's own helper parses its full option set.
		/// </summary>
		public static ExtendedAppUtil initialize(string name, string[] args)
		{
			int i = Array.IndexOf(args, "--url");
			return initialize(name, null, new Hashtable { { "url", i >= 0 && i + 1 < args.Length ? args[i + 1] : null } });
		}

		public static ExtendedAppUtil initialize(string name, object optionSpecs, Hashtable optsEntered)
		{
			string url = optsEntered == null ? null : optsEntered["url"] as string;
			if (string.IsNullOrEmpty(url))
				throw new ArgumentException("--url is required");
			return new ExtendedAppUtil { _url = url };
		}

		public void connect() { _connection = new SvcConnectionV25(Inventory.Open(_url), Guid.NewGuid().ToString()); }

		public void connect(System.Net.Cookie sessionCookie)
		{
			_connection = new SvcConnectionV25(Inventory.Open(_url), sessionCookie != null && sessionCookie.Value != "" ? sessionCookie.Value : Guid.NewGuid().ToString());
		}

		/// <summary>
		/// In this stub, disconnecting only clears the session key, so later reads on this
		/// connection fail with NotAuthenticated; nothing goes to a server, unlike the SDK, which
		/// logs the session out.
		/// </summary>
		public void disConnect()
		{
			if (_connection != null)
				_connection.SessionKey = null;
		}

		public ServiceUtilV25 getServiceUtilV25() { return _util ?? (_util = new ServiceUtilV25(this)); }

		public SvcConnectionV25 getServiceConnectionV25() { return _connection; }
	}

	// Appends lines to a log file; Init(path, append, timestamps) (the flags' meaning is inferred).
	public class Log
	{
		StreamWriter _writer;
		bool _timestamps;

		public void Init(string logFileName, bool append, bool timestamps)
		{
			_writer = new StreamWriter(logFileName, append);
			_timestamps = timestamps;
		}

		public void LogLine(string msg)
		{
			if (_writer != null)
				_writer.WriteLine(_timestamps ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg : msg);
		}

		public void Close()
		{
			if (_writer != null)
				_writer.Dispose();
			_writer = null;
		}
	}
}
