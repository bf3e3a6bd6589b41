/*
 * Datastore wrapper for the V41v family that reuses the V51v datastore but replaces two reads.
 * Hosts are split by each mount's accessible flag instead of its mounted flag. The summary takes
 * the uid from a URL form that depends on the datastore type: NFS URLs yield a host:share string
 * and VMFS URLs yield the volume id, and either parser returns null when the URL does not match.
 */
namespace ZENRATEC.VSClient.Util.VSphere.V41v
{
    class VsDatastore : global::ZENRATEC.VSClient.Util.VSphere.V51v.VsDatastore
    {
        #region Constructor & Destructor

        public VsDatastore(VsUtil vsUtil, Vim25Api.ManagedObjectReference vimMor)
            : base(vsUtil, vimMor)
        { }

        #endregion

        #region Public Method

        /// <summary>
        /// Rebuilds both host lists under the inherited _vsLock, so concurrent callers never fill
        /// the same list at once. Each host reference is wrapped through _vsUtil's factory and cast
        /// to this namespace's VsHostSystem, which holds when _vsUtil is a VsUtilV41v.
        /// </summary>
        public override bool GetHostMountList()
        {
            lock (_vsLock)
            {
                _mountedHostList = new System.Collections.Generic.List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();
                _unmountedHostList = new System.Collections.Generic.List<global::ZENRATEC.VSClient.Util.VSphere.VsHostSystem>();

                Vim25Api.DatastoreHostMount[] hostMounts = (Vim25Api.DatastoreHostMount[])_vsUtil.GetDynamicProperty(_vimMor, "host");

                foreach (Vim25Api.DatastoreHostMount hostMount in hostMounts)
                {
                    Vim25Api.ManagedObjectReference hostSystemMor = hostMount.key;
                    VsHostSystem hostSystem = (VsHostSystem)_vsUtil.CreateHostSystem(hostSystemMor);

                    // Accessible, not mounted, picks the list here, so a host that mounts the
                    // datastore but cannot reach it goes into the unmounted list.
                    if (hostMount.mountInfo.accessible == true)
                    {
                        _mountedHostList.Add(hostSystem);
                    }
                    else
                    {
                        _unmountedHostList.Add(hostSystem);
                    }
                }
                return true;
            }
        }

        public override bool GetSummary()
        {
            Vim25Api.DatastoreSummary datastoreSummary = (Vim25Api.DatastoreSummary)_vsUtil.GetDynamicProperty(_vimMor, "summary");

            if (datastoreSummary == null)
            {
                return false;
            }

            // Any type other than NFS or VMFS returns false before name, capacity or accessibility
            // are set.
            switch (datastoreSummary.type)
            {
                case "NFS":
                    this._type = VsUtil.DsType.NFS;
                    this._uid = this.GetNfsUidFromUrl(datastoreSummary.url);
                    break;
                case "VMFS":
                    this._type = VsUtil.DsType.VMFS;
                    this._uid = this.GetIscsiUidFromUrl(datastoreSummary.url);
                    break;
                default:
                    return false;
            }

            this._name = datastoreSummary.name;
            this._totalCapacity = datastoreSummary.capacity;
            this._freeCapacity = datastoreSummary.freeSpace;
            this._accessible = datastoreSummary.accessible;

            return true;
        }

        protected string GetNfsUidFromUrl(string url)
        {
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(url, @"^netfs://(?<remoteHost>[^/]+)/(?<remoteShare>.+)/$");
            if (matches.Count == 0) return null;
            return matches[0].Groups["remoteHost"].Value + ":" + matches[0].Groups["remoteShare"].Value;
        }

        protected string GetIscsiUidFromUrl(string url)
        {
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(url, @"^sanfs://vmfs_uuid:(?<uid>.+)/$");
            if (matches.Count == 0) return null;
            return matches[0].Groups["uid"].Value;
        }
        #endregion
    }
}
