using System;
using System.Collections.Generic;
using System.Xml;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// State and helpers shared by the appliance adapters, plus the requests only the adapters
    /// call on each other.
    /// </summary>
    public abstract class NasUtilBasic : NasUtil
    {
        /// <summary>
        /// Controller of slot 0; slot 1 is "SCB".
        /// </summary>
        public const string DEFAULT_CONTROLLER = "SCA";

        /// <summary>
        /// Login sets 0, or -1 when the appliance rejects the credentials.
        /// </summary>
        protected int _errorCode = 0;

        protected NasUtilBasic(Nas nas) : base(nas)
        {
        }

        /// <summary>
        /// Refreshes StoragePoolList, NetworkInterfaceList and FreeCapacityAlert, which
        /// GetNasStatus reads afterwards. False when the pools or the network cannot be read.
        /// </summary>
        protected bool GetBasicInfo(int timeout = DEFAULT_TIMEOUT)
        {
            if (!GetPoolInfo(timeout))
            {
                return false;
            }
            if (!GetNetworkInfo(timeout))
            {
                return false;
            }
            GetFreeCapacityAlertInfo(timeout);
            return true;
        }

        /// <summary>
        /// 0 means not bonded: empty text, "none" or "0". A number gives its value, and any other
        /// text gives 1.
        /// </summary>
        protected int _bondingTypeStrToInt(string s)
        {
            if (s == null)
            {
                return 0;
            }
            s = s.Trim();
            if (s.Length == 0 || s.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            int value;
            if (int.TryParse(s, out value))
            {
                return value;
            }
            return 1;
        }

        /// <summary>
        /// Moves the reader to the next start or end tag and stops there. After an IPInfo subtree
        /// reader is closed the reader sits on &lt;/IPInfo&gt;, so this lands on the next
        /// &lt;IPInfo&gt; or on the parent's end tag.
        /// </summary>
        protected void xmlReaderMoveToNextElement(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        public abstract StructServiceBindingInfo GetServiceBindingInfo(int timeout = DEFAULT_TIMEOUT);
        public abstract bool RemoveFolder(string shareName, int timeout = DEFAULT_TIMEOUT);
        public abstract Dictionary<int, StructVolSummary> GetVolsInfo(object[] volNo, bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT);
        public abstract StructSharesInfo GetSharesInfo(bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT);
        public abstract List<StructLunInfo> GetLunList(bool cacheUsed = true, int timeout = DEFAULT_TIMEOUT);
    }
}
