/*
 * Discovers devices on the local IPv4 network by broadcasting a fixed 16-byte UDP query on port
 * 8097 and parsing the tag-length-value replies. Scan binds to one local address and sends the
 * query three times. It then clears the shared result list and polls until the static Enable flag
 * is false, passing each readable datagram to RecvTSMessage. RecvTSMessage walks the reply tags
 * with the GetFinderTag* readers, which all advance one shared index. It keeps only replies whose
 * display model name passes CheckSupportNAS, adds each IP once and invokes NasInfoEventHandler.
 * CheckNetworkInterface finds the local addresses where the ports can be bound, and CheckFirmware
 * tests a firmware string against per-family bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace ZENRATEC.VSClient.Util.NAS
{
    public class NasDiscover
    {
        public const byte FINDER_CMD_ACQUIRE_SERVER = 1;

        /// <summary>
        /// Top-level tag ids; each is one byte in a reply and is matched against the byte returned
        /// by GetFinderTagId.
        /// </summary>
        public const Int32 FINDER_TAG_SERVER_NAME = 1;
        public const Int32 FINDER_TAG_VERSION = 2;

        public const Int32 FINDER_TAG_WORKGROUP = 9;

        public const Int32 FINDER_TAG_ADMIN_NAME = 11;
        public const Int32 FINDER_TAG_HOST_ID = 14;
        public const Int32 FINDER_TAG_IS_CONFIGURED = 32;
        public const Int32 FINDER_TAG_MODEL_NAME = 40;
        public const Int32 FINDER_TAG_NAS_INTERNAL_MODEL_NAME = 41;
        public const Int32 FINDER_TAG_BUILD_NUMBER = 45;
        public const Int32 FINDER_TAG_PORT_NUMBER = 53;
        public const Int32 FINDER_TAG_NAS_DISPLAY_MODEL_NAME = 73;
        public const Int32 FINDER_TAG_PROTOCOL_VERSION = 0xc9;

        /// <summary>
        /// A tag with this id carries a nested tag whose id is a four-byte little-endian integer
        /// read by GetFinderExtTagId; the extension ids below are compared with that value, so
        /// 0x234 is 564.
        /// </summary>
        public const Int32 FINDER_TAG_EXTENSION = 0xca;

        public const Int32 FINDER_TAG_EXT_HOME_FEATURE_TYPE = 561;
        public const Int32 FINDER_TAG_EXT_ALLOW_NON_ENCRYPTED_AUTHENTICATION = 0x233;
        public const Int32 FINDER_TAG_EXT_STORAGE_VERSION = 0x234;

        /// <summary>
        /// Called once for each newly accepted device, from inside RecvTSMessage while the result
        /// list is locked, so it runs on the scanning thread and must be assigned before Scan
        /// starts.
        /// </summary>
        public delegate void FunctionPointer(SearchConfig sconfig);
        public FunctionPointer NasInfoEventHandler { get; set; }
        /// <summary>
        /// Inclusive bounds read by CheckFirmware; they are public and static, so changing them
        /// affects every later check.
        /// </summary>
        public static String firmwareTsSmbStart = "3.7.9999";
        public static String firmwareTsSmbEnd = "4.4.9999";
        public static String firmwareEsStart = "1.0.9999";
        public static String firmwareEsEnd = "2.1.9999";

        public static String fwTsSaStart = "4.19999";
        public static String fwTsSaEnd = "4.2.9999";
        public static String fwTsVssStart = "4.1.9999";
        public static String fwTsVssEnd = "4.2.9999";
        public static String fwEsSaStart = "1.0.9999";
        public static String fwEsSaEnd = "1.1.9999";
        public static String fwEsVssStart = "1.0.9999";
        public static String fwEsVssEnd = "1.1.9999";

        public class DataTag
        {
            public byte Tag { get; set; }
            public byte Len { get; set; }
            public byte[] Buff { get; set; }

            public DataTag()
            {
                Tag = 0;
                Len = 0;
                Buff = new byte[128];
            }
        }

        public class SearchConfig
        {
            public string IP { get; set; }
            public string ModelName { get; set; }

            public byte[] fw { get; set; }
            public String Firmware { get; set; }
            public String Name { get; set; }
            public String MAC { get; set; }

            /// <summary>
            /// Set to 1 in RecvTSMessage and replaced only if the reply carries the storage-version
            /// extension tag.
            /// </summary>
            public byte StorageVersion { get; set; }

            /// <summary>
            /// The high nibble of byte 0 is the release and the low nibble the revision; when byte
            /// 1 is 254 the build is byte 2 as a character, otherwise it is byte 1 in decimal
            /// followed by the low nibble of byte 2, so {0x43, 12, 0x35} gives "4.3.125". The value
            /// needs at least three bytes.
            /// </summary>
            public void SetFirmware(byte[] value)
            {
                int release = value[0] >> 4;
                int revise = value[0] & 0x0F;
                string Build = (value[1] == 254) ? Convert.ToString((char)value[2]) : Convert.ToString(value[1]) + Convert.ToString(value[2] & 0x0F);
                Firmware = release + "." + revise + "." + Build;
            }

            public SearchConfig()
            {
                fw = new byte[8];
                Firmware = "";
            }
        }
        /// <summary>
        /// Devices accepted during the current scan, cleared at the start of each Scan and locked
        /// by both Scan and RecvTSMessage; their IP values are how duplicate replies are
        /// recognised.
        /// </summary>
        protected List<SearchConfig> _sConfigList = new List<SearchConfig>();

        /// <summary>
        /// Read on every pass of Scan's receive loop; setting it to false ends running scans, and
        /// while it is false a new Scan sends its query but receives nothing.
        /// </summary>
        public static bool Enable = true; 
        protected static NasDiscover _this = null;
        protected static Object _locker = new Object();
        protected NasDiscover()
        {

        }

        ~NasDiscover()
        {

        }

        /// <summary>
        /// Creates the single instance lazily under _locker, so concurrent first calls still get
        /// the same object.
        /// </summary>
        public static NasDiscover GetInstance()
        {
            lock (_locker) {
                if (_this == null)
                    _this = new NasDiscover();

                return _this;
            }
        }

        public String ERROR_auth = "";
        public String ERROR_ex = "";
        public String ERROR_firmware = "";

        /// <summary>
        /// Fills the first 16 bytes of buff with the fixed query that Scan broadcasts; buff must
        /// hold at least 16 bytes, and the return value is always 0.
        /// </summary>
        private int SetPackage(byte[] buff)
        {
            buff[0] = 0; buff[1] = 0; buff[2] = 0; buff[3] = 0; buff[4] = 0; buff[5] = 0;
            buff[6] = 0x43; buff[7] = 0x6C;
            buff[8] = 0; buff[9] = 0x0;
            buff[10] = 0x01; buff[11] = 0x0;
            buff[12] = 0; buff[13] = 0;
            buff[14] = 0x25; buff[15] = 0x04;

            return 0;
        }

        private bool RecvTSMessage(Socket sock, IPEndPoint localEndPoint, Socket responseSock, IPEndPoint responseEndPoint)
        {
            byte[] result = new byte[2048];
            byte[] Header = new byte[6] { 0, 0, 0, 0, 0, 0 };

            EndPoint remote = localEndPoint;

            SearchConfig sConfig = new SearchConfig();
            sConfig.StorageVersion = 1;
            // Scan calls this only after Poll reports data, so the receive does not wait; remote
            // is overwritten with the sender's endpoint.
            int recv = sock.ReceiveFrom(result, ref remote);

            byte[] mac = new byte[6];
            Buffer.BlockCopy(result, 0, mac, 0, 6);
            // A reply whose first six bytes are all zero is ignored; otherwise those bytes become
            // colon-separated hex text, e.g. 0A 1B 2C 3D 4E 5F gives 0A:1B:2C:3D:4E:5F.
            if (mac.SequenceEqual(Header))
            {
                return false;
            }
            sConfig.MAC = BitConverter.ToString(mac).Replace("-", ":");

            // Replies of 100 bytes or fewer are dropped before any tag is parsed.
            if (recv <= 100)
            {
                return false;
            }

            // For IPv4 the sender's endpoint text is address:port, so the first token is the
            // address.
            String[] tokens = remote.ToString().Split(':');
            sConfig.IP = tokens[0];

            lock (_sConfigList)
            {
                // A device already listed in this scan, such as one answering each of the three
                // broadcasts, is skipped.
                int index = _sConfigList.FindIndex(sConf => sConf.IP == sConfig.IP);
                if (index >= 0)
                {
                    return false;
                }

                // Tags start after the 16-byte header; each pass reads an id, then a reader
                // consumes the length byte and data, and the loop stops once the index reaches the
                // received length. A string or byte field whose length runs past the buffer makes
                // its reader throw, and Scan's catch drops the packet.
                int i = 16;
                byte ID = 0;
                do
                {
                    ID = GetFinderTagId(result, ref i);
                    switch (ID)
                    {
                        case FINDER_TAG_SERVER_NAME:
                            sConfig.Name = GetFinderTagString(result, ref i);
                            break;
                        case FINDER_TAG_VERSION:
                            sConfig.SetFirmware(GetFinderTagBytes(result, ref i));
                            break;
                        case FINDER_TAG_PORT_NUMBER:
                            SkipFinderTagData(result, ref i);
                            break;
                        case FINDER_TAG_NAS_DISPLAY_MODEL_NAME:
                            sConfig.ModelName = GetFinderTagString(result, ref i);
                            Console.WriteLine("sConfig.ModelName:"+sConfig.ModelName );
                            // An unsupported model family rejects the whole reply immediately,
                            // even if other tags follow.
                            if (!CheckSupportNAS(sConfig.ModelName))
                            {
                                return false;
                            }
                            break;
                        case FINDER_TAG_EXTENSION:
                            // The extension's own id is read first; its data is then read by the
                            // matching reader or skipped by its length.
                            Int32 extTagId = GetFinderExtTagId(result, ref i);
                            switch (extTagId)
                            {
                                case FINDER_TAG_EXT_STORAGE_VERSION:
                                    sConfig.StorageVersion = GetFinderTagByte(result, ref i);
                                    break;
                                default:
                                    SkipFinderTagData(result, ref i);
                                    break;
                            }
                            break;
                        default:
                            SkipFinderTagData(result, ref i);
                            break;
                    }
                    Console.WriteLine("StorageVersion:" + sConfig.StorageVersion);
                } while (i < recv);

                // Replies without a display model name tag are never added, whatever else they
                // carried.
                if (sConfig.ModelName == null)
                {
                    Console.WriteLine("Name:" + sConfig.Name);
                    return false;
                }

                _sConfigList.Add(sConfig);
                NasInfoEventHandler(sConfig);
            }
            // Every path returns false, and Scan does not use the result.
            return false;
        }

        public static byte GetFinderTagId(byte[] packageData, ref Int32 currentIdx)
        {
            return packageData[currentIdx++];
        }
        public static byte GetFinderTagLen(byte[] packageData, ref Int32 currentIdx)
        {
            return packageData[currentIdx++];
        }
        /// <summary>
        /// Consumes the length byte without using it, then reads exactly four bytes as the id, so
        /// the index always advances by five.
        /// </summary>
        public static Int32 GetFinderExtTagId(byte[] packageData, ref Int32 currentIdx)
        {
            GetFinderTagLen(packageData, ref currentIdx);

            Int32 extTagId = ToInt32(packageData, currentIdx);
            currentIdx += 4;
            return extTagId;
        }
        /// <summary>
        /// Reads a length byte and then that many bytes as ASCII; a length of 0 gives an empty
        /// string.
        /// </summary>
        public static String GetFinderTagString(byte[] packageData, ref Int32 currentIdx)
        {
            byte len = GetFinderTagLen(packageData, ref currentIdx);
            String value = Encoding.ASCII.GetString(packageData, currentIdx, len);
            currentIdx += len;
            return value;
        }

        /// <summary>
        /// Returns only the first data byte but skips all len bytes, so a longer field is reduced
        /// to its first byte.
        /// </summary>
        public static byte GetFinderTagByte(byte[] packageData, ref Int32 currentIdx)
        {
            byte len = GetFinderTagLen(packageData, ref currentIdx);

            byte value = packageData[currentIdx];

            currentIdx += len;
            return value;
        }

        /// <summary>
        /// Always reads four bytes for the value but advances by the stated length.
        /// </summary>
        public static Int32 GetFinderTagInteger(byte[] packageData, ref Int32 currentIdx)
        {
            byte len = GetFinderTagLen(packageData, ref currentIdx);

            Int32 value = ToInt32(packageData, currentIdx);
            currentIdx += len;
            return value;
        }
        public static byte[] GetFinderTagBytes(byte[] packageData, ref Int32 currentIdx)
        {
            byte len = GetFinderTagLen(packageData, ref currentIdx);
            byte[] value = new byte[len];
            Buffer.BlockCopy(packageData, currentIdx, value, 0, len);

            currentIdx += len;
            return value;
        }

        /// <summary>
        /// Used for every tag the caller does not need; it relies on each tag having a length byte
        /// directly after its id.
        /// </summary>
        public static void SkipFinderTagData(byte[] packageData, ref Int32 currentIdx)
        {
            byte len = GetFinderTagLen(packageData, ref currentIdx);
            currentIdx += len;
        }

        /// <summary>
        /// Little-endian: the bytes 31 02 00 00 give 0x231, which is 561.
        /// </summary>
        public static Int32 ToInt32(byte[] packageData, Int32 currentIdx)
        {
            return (packageData[currentIdx + 3] << 24) | 
                    (packageData[currentIdx + 2] << 16) | 
                    (packageData[currentIdx + 1] << 8) | 
                    packageData[currentIdx];
        }

        private bool SendResponse(byte[] Data, IPEndPoint endPoint, Socket sock)
        {
            bool isReceive = true;
            return isReceive;
            
        }

        /// <summary>
        /// Tests each local IPv4 address by binding UDP sockets to ports 8097 and 9500. A
        /// successful bind puts the address in acceptIPList and any bind failure puts it in
        /// denyIPList. Both lists are appended to and not cleared.
        /// </summary>
        public void CheckNetworkInterface(List<string> acceptIPList, List<string> denyIPList)
        {
            bool isReceive = true;
            foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses are considered; the family is compared by its enum name.
                    if (ip.Address.AddressFamily.ToString() != "InterNetwork")
                    {
                        continue;
                    }
                    else
                    {
                        isReceive = true;
                        isReceive = IsValidIP(ip.Address.ToString());

                        if (isReceive)
                        {
                            if (ip.Address.ToString() == "127.0.0.1")
                            {
                                continue;
                            }
                            // Any address whose text contains 169.254 is skipped, along with the
                            // loopback address above.
                            if (ip.Address.ToString().IndexOf("169.254") != -1)
                            {
                                continue;
                            }

                            Socket testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            IPEndPoint testIpEndPoint = new IPEndPoint(IPAddress.Parse(ip.Address.ToString()), 8097);
                            Socket testSocketResponse = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            IPEndPoint testIpEndPointResponse = new IPEndPoint(IPAddress.Parse(ip.Address.ToString()), 9500);

                            try
                            {
                                testSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                                testSocketResponse.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                                testSocket.Bind(testIpEndPoint);
                                testSocketResponse.Bind(testIpEndPointResponse);

                                acceptIPList.Add(ip.Address.ToString());
                            }
                            catch
                            {
                                denyIPList.Add(ip.Address.ToString());
                            }
                            // The sockets are closed whether or not binding succeeded, so the
                            // ports are released before Scan binds 8097 again.
                            testSocket.Close();
                            testSocketResponse.Close();
                        }
                    }
                }
            }
        }

        public static bool IsValidIP(String strIP)
        {
            return Regex.IsMatch(strIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
        }

        /// <summary>
        /// Accepts 0 to 65535, including up to four digits with leading zeros such as 0080; 65536
        /// fails.
        /// </summary>
        public static bool IsValidPortNumber(String portNumber)
        {
            return Regex.IsMatch(portNumber, @"^([0-9]{1,4}|[1-5][0-9]{4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])$");
        }

        public void Scan(object o)
        {
            // o must be a string holding a local IPv4 address; anything else leaves localAddress
            // null, and IPAddress.Parse throws.
            String localAddress = o as String;

            byte[] buffSend = new byte[16];
            SetPackage(buffSend);
            using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(localAddress), 8097);
                IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, 8097);

                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                sock.Bind(localEndPoint);

                // The same query is broadcast three times; duplicate replies are filtered by IP in
                // RecvTSMessage.
                sock.SendTo(buffSend, broadcastEndPoint);
                sock.SendTo(buffSend, broadcastEndPoint);
                sock.SendTo(buffSend, broadcastEndPoint);

                // Clearing after sending does not lose replies, because they wait in the socket
                // buffer until the loop below reads them.
                lock (_sConfigList)
                {
                    _sConfigList.Clear();
                }
                while (Enable)
                {
                    // Poll waits at most 2 microseconds, so the loop spins until Enable becomes
                    // false; any exception from parsing a reply is discarded and the loop
                    // continues.
                    if (sock.Poll(2, SelectMode.SelectRead))
                    {
                        try
                        {
                            RecvTSMessage(sock, localEndPoint, sock, localEndPoint);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Maps the model family from GetModelType to the bounds checked with CompareTo: the
        /// TS-like families use the TsSmb range, ES uses the Es range, and TES or TDS accept
        /// either. Any other family, including an unparseable name, returns false.
        /// </summary>
        public bool CheckFirmware(String modelName, String firmware)
        {
            String type = GetModelType(modelName);

            switch (type)
            {
                case "TS":
                case "SS":
                case "IS":
                case "TVS":
                case "TBS":
                    if ((firmware.CompareTo(firmwareTsSmbStart) >= 0) && (firmware.CompareTo(firmwareTsSmbEnd) <= 0))
                    {
                        return true;
                    }
              
                    break;
                case "ES":
                    if ((firmware.CompareTo(firmwareEsStart) >= 0) && (firmware.CompareTo(firmwareEsEnd) <= 0))
                    {
                        return true;
                    }
                    break;
                case "TES":
                case "TDS":
                    if (
                        ((firmware.CompareTo(firmwareTsSmbStart) >= 0) && (firmware.CompareTo(firmwareTsSmbEnd) <= 0)) ||
                        ((firmware.CompareTo(firmwareEsStart) >= 0) && (firmware.CompareTo(firmwareEsEnd) <= 0))
                        )
                    {
                        return true;
                    }
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true for the eight listed families only. A null name makes Regex.Matches throw,
        /// which is caught here and gives false.
        /// </summary>
        public bool CheckSupportNAS(String modelName)
        {
            try
            {
                String type = GetModelType(modelName);
                switch (type)
                {
                    case "TS":
                    case "IS":
                    case "SS":
                    case "TVS":
                    case "TDS":
                    case "TBS":
                    case "ES":
                    case "TES":
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        protected String GetModelType(String modelName)
        {
            // The leading capitals before an optional dash form group 1, and at least three digits
            // must follow. For example, "TS-123" returns "TS", while "TS-12" does not match and
            // gives an empty string.
            Regex rx = new Regex(@"^([A-Z]+)-?[A-Z]{0,2}(\d+)\d{2}(U|[a-z]*)");
            MatchCollection mc = rx.Matches(modelName);

            if (mc.Count > 0)
            {
                return mc[0].Groups[1].Value;
            }
            return "";
        }
    }
}
