// Stand-in for the storage appliance, not the real device: the HTTP listener, request parsing,
// sessions and the compact XML writer. The CGI handlers are in Cgi.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace ApplianceStandIn
{
    /// <summary>Query and body parameters, merged, in order, repeated keys kept.</summary>
    class Req
    {
        public string Path;
        public string Method;
        public readonly List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();

        public void Add(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return;
            foreach (var pair in raw.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq);
                string v = eq < 0 ? "" : pair.Substring(eq + 1);
                // Percent-decode only: '+' stays '+', because base64 passwords are sent raw.
                Params.Add(new KeyValuePair<string, string>(Unescape(k), Unescape(v)));
            }
        }

        static string Unescape(string s)
        {
            try { return Uri.UnescapeDataString(s); } catch { return s; }
        }

        public string this[string key]
        {
            get
            {
                foreach (var p in Params) if (p.Key == key) return p.Value;
                return null;
            }
        }

        public string Get(string key, string def) { return this[key] ?? def; }
        public bool Has(string key) { return this[key] != null; }
        public bool Is(string key, string value) { return this[key] == value; }
        public List<string> All(string key) { return Params.Where(p => p.Key == key).Select(p => p.Value).ToList(); }
        public int Int(string key, int def)
        {
            int v;
            return int.TryParse(this[key], out v) ? v : def;
        }
        public long Long(string key, long def)
        {
            long v;
            return long.TryParse(this[key], out v) ? v : def;
        }
    }

    /// <summary>Writes compact XML under QDocRoot, without whitespace between tags.</summary>
    class Xml
    {
        readonly StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><QDocRoot version=\"1.0\">");

        public Xml E(string name, object value)
        {
            sb.Append('<').Append(name).Append('>').Append(SecurityElement.Escape(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? ""))
              .Append("</").Append(name).Append('>');
            return this;
        }
        public Xml EA(string name, string attrs, object value)
        {
            sb.Append('<').Append(name).Append(' ').Append(attrs).Append('>').Append(SecurityElement.Escape(Convert.ToString(value) ?? ""))
              .Append("</").Append(name).Append('>');
            return this;
        }
        public Xml O(string name) { sb.Append('<').Append(name).Append('>'); return this; }
        public Xml C(string name) { sb.Append("</").Append(name).Append('>'); return this; }
        public Xml Auth() { return E("authPassed", 1); }
        public override string ToString() { return sb.ToString() + "</QDocRoot>"; }
    }

    public partial class ApplianceServer
    {
        readonly ApplianceOptions _o;
        readonly ApplianceState _s;
        readonly HashSet<string> _sids = new HashSet<string>();
        readonly Random _rnd = new Random();
        HttpListener _listener;
        Thread _thread;
        Discovery _discovery;
        volatile bool _running;

        public ApplianceServer(ApplianceOptions options)
        {
            _o = options;
            if (_o.Port == 0) _o.Port = ApplianceOptions.FreePort();
            _s = new ApplianceState(options);
        }

        public int Port { get { return _o.Port; } }

        /// <summary>The hosts in a share's NFS list (empty = every host), or null for no such share.</summary>
        public IList<string> NfsHosts(string shareName)
        {
            lock (_s)
            {
                var share = _s.Shares.FirstOrDefault(x => x.Name == shareName);
                return share == null ? null : share.Nfs.Select(h => h.Host).ToList();
            }
        }
        /// <summary>The initiators in the ACL of a target's first IQN, or null for no such target.</summary>
        public IList<string> TargetInitiators(string targetName)
        {
            lock (_s)
            {
                var t = _s.Targets.FirstOrDefault(x => x.Name == targetName);
                List<string> acl;
                return t != null && _s.TargetAcl.TryGetValue(_s.TargetIqn(t, 0, _o.IsEs), out acl) ? acl.ToList() : null;
            }
        }
        public ApplianceOptions Options { get { return _o; } }

        /// <summary>The address reported for the data interface.</summary>
        string DataAddress
        {
            get
            {
                IPAddress a;
                if (IPAddress.TryParse(_o.Address, out a) && !a.Equals(IPAddress.Any)) return a.ToString();
                return "127.0.0.1";
            }
        }

        public void Start()
        {
            string host = _o.Address == "0.0.0.0" || _o.Address == "*" || _o.Address == "+" ? "*" : _o.Address;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://" + host + ":" + _o.Port + "/");
            _listener.Start();
            _running = true;
            _thread = new Thread(Loop) { IsBackground = true, Name = "appliance-http" };
            _thread.Start();
            if (_o.Discovery)
            {
                _discovery = new Discovery(_o, DataAddress);
                _discovery.Start();
            }
        }

        public void Stop()
        {
            _running = false;
            if (_discovery != null) _discovery.Stop();
            try { _listener.Stop(); _listener.Close(); } catch { }
            if (_thread != null) _thread.Join(2000);
        }

        void Loop()
        {
            while (_running)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch { if (!_running) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                var r = new Req { Path = ctx.Request.Url.AbsolutePath, Method = ctx.Request.HttpMethod };
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                if (q >= 0) r.Add(raw.Substring(q + 1));
                if (ctx.Request.HasEntityBody)
                    using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        r.Add(sr.ReadToEnd());

                string body;
                int status = 200;
                lock (_s) body = Dispatch(r, ctx.Request.Cookies["NAS_SID"], ref status);
                byte[] bytes = new UTF8Encoding(false).GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("appliance stand-in: " + e);
                try { ctx.Response.StatusCode = 500; } catch { }
            }
            finally
            {
                try { ctx.Response.Close(); } catch { }
            }
        }

        string Dispatch(Req r, Cookie cookie, ref int status)
        {
            if (r.Path == "/cgi-bin/authLogin.cgi") return Login(r);
            string sid = r["sid"] ?? (cookie != null ? cookie.Value : null);
            if (sid == null || !_sids.Contains(sid))
            {
                if (r.Path == "/cgi-bin/disk/device_info.cgi") return new Xml().E("Result", "fail").ToString();
                return new Xml().E("authPassed", 0).ToString();
            }
            string reply = Handle(r);
            if (reply == null)
            {
                status = 404;
                return new Xml().Auth().E("result", -1).ToString();
            }
            return reply;
        }

        string Login(Req r)
        {
            var x = new Xml();
            x.O("model").E("modelName", _o.Model).E("internalModelName", _o.InternalModel ?? _o.Model)
             .E("displayModelName", _o.Model).C("model");
            x.O("firmware").E("version", _o.Firmware).E("build", "20200101").C("firmware");
            if (r.Has("logout"))
            {
                _sids.Remove(r["sid"] ?? "");
                return x.E("authPassed", 0).ToString();
            }
            string pwd = null;
            try { pwd = Encoding.ASCII.GetString(Convert.FromBase64String(r.Get("pwd", ""))); } catch { }
            if (r["user"] != _o.User || pwd != _o.Password)
                return x.E("authPassed", 0).E("errorValue", -1).ToString();
            string sid = _rnd.Next(10000000, 99999999).ToString();
            _sids.Add(sid);
            return x.E("authPassed", 1).E("authSid", sid).E("username", _o.User).E("isAdmin", 1).ToString();
        }
    }
}
