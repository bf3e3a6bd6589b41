/*
 * Describes the remote storage behind a datastore: the base holds host and status, NFS adds an
 * export path, and iSCSI adds adapter, port, IQNs and device name.
 */
namespace ZENRATEC.VSClient.Util.VSphere
{
    public class VsRemoteNas
    {
        public enum StatusType
        {
            OK,
            Disable,
            Dead,
            Unknow
        }

        public StatusType Status { get; set; }
        public string RemoteHost { get; set; }
    }

    public class VsRemoteNfs : VsRemoteNas
    {
        public string RemotePath { get; set; }
        /// <summary>
        /// Takes the text after the last slash, so "/share/vol1" gives "vol1"; with no slash
        /// LastIndexOf gives -1 and the whole path is returned.
        /// </summary>
        public string RemoteShareName { get { return RemotePath.Substring(RemotePath.LastIndexOf("/") + 1); } }
    }

    public class VsRemoteIscsi : VsRemoteNas
    {
        public string Adapter { get; set; }
        public int RemotePort { get; set; }
        public string InitiatorIQN { get; set; }
        public string TargetIQN { get; set; }
        public string Naa { get; set; }
    }
}
