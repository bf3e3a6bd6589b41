/*
 * Defines data types for a NAS's shares, storage pools, volumes, LUNs, iSCSI ACLs and network
 * interfaces. It also holds the rules that turn raw pool status codes into NasUtil.NAS_STATUS
 * values. DataShare ties each share to a parent Nas and compares shares by a UID that each
 * subclass supplies; IscsiShare uses its target IQN. StoragePool derives Status and RaidStatus
 * from its status strings, and NfsPool adds volume fields to it. The Struct* classes and the
 * interface, LUN and ACL types only carry fields.
 */
using System;
using System.Collections.Generic;

namespace ZENRATEC.VSClient.Util.NAS
{
    public abstract class DataShare
    {
        protected Nas _parent = null;

        /// <summary>
        /// Both Equals overloads compare only UID with string ==, ignoring the parent NAS.
        /// Equals(DataShare) needs a non-null argument.
        /// </summary>
        public bool Equals(string uid)
        {
            return this.UID == uid;
        }

        public bool Equals(DataShare dataShare)
        {
            return this.UID == dataShare.UID;
        }

        public abstract string UID { get; }

        public DataShare(Nas parent)
        {
            _parent = parent;
        }
    }

    public class StructShareSummary {
        public String shareName;
        public int hidden;
        public int encrypted;
        public int selectVolume;
    }

    public class StructSharesInfo {
        public int supportAcl;
        public List<StructShareSummary> shareList;
        public List<StructShareVolumeInfo> volumeList;
    }

    public class StructShareVolumeInfo {
        public int volumeNo;
        public String volName;
        public int folderCounter;
    }
    public class StructLunInfo {
        public String volSize = "";
        /// <summary>
        /// -1 until a target index is assigned. volSize starts as an empty string rather than null.
        /// </summary>
        public int mappedTargetIndex = -1;
        public int lunIndex;
        public String lunName;
        public int lunStatus;
        public String lunVolFree;
        public String lunCapacity;
        public String lunNaa;
        public bool isThinProvision;
        public String locatedPool;
        public int volIndex;
        public int lunType;
        public String lunPath;
        public String poolID;
    }
    public class StructVolSummary {
        public int volID ,
        		volStatus;
        public String volLabel,
                volCapacity,
                volFreeSize,
                volRealSizeKB,
                volPath,
                unclean,
                volUsed,
                volThreshold,
                poolID,
                cifsEnable,
                nfsEnable,
                afpEnable,
                ftpEnable;
        public int volType;
        public Boolean bEncryptfs,
                bEncryptfsActive,
        	    isThinVol,
                bLegacy;
        /// <summary>
        /// Fills a summary with neutral values: volID -1, status and type 0, encryption flags
        /// false, unclean "no", and empty strings elsewhere. volUsed and volThreshold are never
        /// assigned and stay null, while isThinVol and bLegacy keep the bool default, false.
        /// </summary>
        public static StructVolSummary CreateInstance() {
            StructVolSummary sum = new StructVolSummary();
            sum.volID = -1;
            sum.volLabel = "";
            sum.volCapacity = "";
            sum.volFreeSize = "";
            sum.volRealSizeKB = "";
            sum.volStatus = 0;
            sum.bEncryptfs = false;
            sum.bEncryptfsActive = false;
            sum.volPath = "";
            sum.volType = 0;
            sum.unclean = "no";
            sum.poolID = "";
            sum.cifsEnable = "";
            sum.nfsEnable = "";
            sum.afpEnable = "";
            sum.ftpEnable = "";
            return sum;
        }
    }
    /// <summary>
    /// ContainsNasIP and GetNasByIP in PluginCtrl match only entries whose Status is true and whose
    /// IpV4 equals the address sought.
    /// </summary>
    public class NetworkInterface {
        public bool IsDataPort {
            get;
            set;
        }
        public String IpV4 {
            get;
            set;
        }
        public int InterfaceId {
            get;
            set;
        }
        public int InterfaceSlotID {
            get;
            set;
        }
        public string InterfaceName {
            get;
            set;
        }
        public string interfaceMember {
            get;
            set;
        }
        public int bondingType {
            get;
            set;
        }
        public string MacAddress {
            get;
            set;
        }
        public bool IsFixed {
            get;
            set;
        }
        public bool Status {
            get;
            set;
        }
        public int trunkPortStatus {
            get;
            set;
        }
        public bool IsiSCSIPort {
            get;
            set;
        }
        public bool IsNfsPort {
            get;
            set;
        }
        public string ControllerName {
            get;
            set;
        }
        public int vlanId {
            get;
            set;
        }
    }

    public class IscsiShare : DataShare {
        /// <summary>
        /// Because UID returns TargetIqn, DataShare.Equals treats two iSCSI shares as equal when
        /// their target IQNs match.
        /// </summary>
        public override string UID
        {
            get
            {
                return this.TargetIqn;
            }
        }

        public string TargetIqn {
            get;
            set;
        }
        public string TargetIqn_active {
            get;
            set;
        }
        public string TargetIqn_scb {
            get;
            set;
        }
        public string TargetIqn_scb_active {
            get;
            set;
        }
        public string TargetIndex {
            get;
            set;
        }
        public string TargetName {
            get;
            set;
        }
        public string TargetAlias {
            get;
            set;
        }
        public string TargetStatus {
            get;
            set;
        }
        public string TargetOwner {
            get;
            set;
        }
        public List<string> LunList {
            get;
            set;
        }

        public IscsiShare(Nas nas) : base(nas)
        {
        }
    }
    public class IscsiLun {
        public string LunName {
            get;
            set;
        }
        public string LunIndex {
            get;
            set;
        }
        public string LunPath {
            get;
            set;
        }
        public int LunStatus {
            get;
            set;
        }
        public List<Boolean> LunEnable {
            get;
            set;
        }
    }
    public class IscsiAcl {
        public string AclName {
            get;
            set;
        }
        public string AclIndex {
            get;
            set;
        }
        public string InitIQN {
            get;
            set;
        }
        public List<string> LunList {
            get;
            set;
        }
    }
    public class IscsiTargetAcl {
        public string TargetIQN {
            get;
            set;
        }
        public List<string> InitIQNList {
            get;
            set;
        }
    }

    public class NfsShare : DataShare
    {
        private string _uid = null;
        public override string UID
        {
            get
            {
                return _uid;
            }
        }

        public NfsShare(Nas nas)
            : base(nas)
        {
            _uid = "aa";
        }
    }

    public class StoragePool
    {
        public string ID { get; set; }
        public decimal TotalCapacity { get; set; }
        public decimal FreeCapacity { get; set; }
        public bool EncryptFsEnabled { get; set; }
        public bool IsEncryptedFS { get; set; }
        public string[] HddList { get; set; }
        public string StatusString { get; set; }
        public List<string> RaidStatusString { get; set; }
        public string Path { get; set; }
        public List<string> RaidLevel { get; set; }
        public string PoolOwner { get; set; }
        public string PoolThreshold { get; set; }
        public string PoolUsed { get; set; }
        /// <summary>
        /// null gives Unknow, the listed codes give Warning or Error, "0" gives OK, and "-3"
        /// depends on IsEncryptedFS. Any other string is compared ordinally with "0": "7" or "10"
        /// sort at or after it and fall through to Unknow, while "-8" or an empty string sort
        /// before it ('-' is below '0') and give Error.
        /// </summary>
        public NasUtil.NAS_STATUS Status
        {
            get
            {
                if (StatusString == null)
                    return NasUtil.NAS_STATUS.Unknow;

                switch (StatusString)
                {
                    case "-1":
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                    case "5":
                    case "6":
                    case "15":
                        return NasUtil.NAS_STATUS.Warning;
                    case "-9":
                    case "-7":
                    case "-6":
                    case "-5":
                    case "-4":
                    case "-2":
                        return NasUtil.NAS_STATUS.Error;
                    case "-3":
                        // Just for case encrypt pool
                        if (IsEncryptedFS)
                            return NasUtil.NAS_STATUS.OK;
                        return NasUtil.NAS_STATUS.Error;
                    case "0":
                        // Just for case decrypt pool
                        return NasUtil.NAS_STATUS.OK;
                    default:
                        if (String.CompareOrdinal(StatusString, "0") >= 0)
                            break;
                        return NasUtil.NAS_STATUS.Error;
                }

                return NasUtil.NAS_STATUS.Unknow;
            }
        }
        /// <summary>
        /// Each entry maps to a status: "6" gives Warning, "-7" gives Error, and "0" or any other
        /// code gives OK. Starting from Unknow, the running result is replaced only by a value
        /// greater under the enum's numeric order. A null or empty list gives Unknow.
        /// </summary>
        public NasUtil.NAS_STATUS RaidStatus
        {
            get
            {
                if (RaidStatusString == null)
                    return NasUtil.NAS_STATUS.Unknow;

                NasUtil.NAS_STATUS status = NasUtil.NAS_STATUS.Unknow;
                foreach (String s in RaidStatusString)
                {
                    NasUtil.NAS_STATUS tmp;
                    switch (s)
                    {
                        case "6":
                            tmp = NasUtil.NAS_STATUS.Warning;
                            break;
                        case "-7":
                            tmp = NasUtil.NAS_STATUS.Error;
                            break;
                        case "0":
                            tmp = NasUtil.NAS_STATUS.OK;
                            break;
                        default:
                            tmp = NasUtil.NAS_STATUS.OK;
                            break;
                    }
                    if (tmp > status)
                        status = tmp;
                }
                return status;
            }

        }
    }


    public class NfsPool : StoragePool
    {
        public string Label { get; set; }
        public bool bLegacy { get; set; }
        /// <summary>
        /// DefaultValue is only metadata for designers and serializers. It does not initialise the
        /// property, which starts as null.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string ThinVolume { get; set; }
    }
    public class IscsiPool : StoragePool
    {
    }
}
