/*
 * Extends NasUtilEsX80u, keeping its IPInfo-based GetNetworkInfo, and adds the same storage
 * overrides as NasUtilEsV113: iSCSI LUN creation, NFS share creation and the default option set.
 * Each create method builds a form body from the caller's flags and posts it through NasUtil to a
 * CGI path on _nas. It reads the XML reply with a forward-only reader and closes reader and
 * response in finally. LUN creation returns the device's result text only after WaitLunCreating
 * returns true. Share creation returns true once authPassed is 1, logging in and retrying through
 * Retry when it is not. Failures come back as null or false instead of exceptions.
 */
using System.Net;

using System.Xml;

namespace ZENRATEC.VSClient.Util.NAS
{
    class NasUtilEsX85uV113: NasUtilEsX80u
    {
        public NasUtilEsX85uV113(Nas nas)
            :base(nas)
        {
        }
        //inherit: GetNetworkInfo()

        public override string CreateIscsiLun(string lunName, 
            IscsiPool pool, 
            string capacity, 
            bool thin, 
            string targetIndex,
            int ssdCache,
            int compress,
            int dedup,
            int timeout = DEFAULT_TIMEOUT)
        {
            // Returns the result text on success. It returns null when there is no response, when
            // the result is negative or not an integer, when WaitLunCreating returns false, or on
            // any exception. The POST uses timeout, while the wait uses DEFAULT_TIMEOUT.
            HttpWebResponse resp = null;
            XmlReader xmlReader = null;
            string str_dedupe = "";
            // dedup 1 selects "sha256"; 0 and every other value send "off".
            switch (dedup)
            {
                case 0:
                    str_dedupe = "off";
                    break;
                case 1:
                    str_dedupe = "sha256";
                    break;
                default:
                    str_dedupe = "off";
                    break;
            }
            try
            {
                
               string thinStr = "0";
               if(thin)
               {
                   thinStr = "1";
               }
               
                // lunName fills both LUNName and LUNPath. With thin false, ssdCache 0, compress 1
                // and dedup 0, the body carries LUNThinAllocate=0, lv_ifssd=no, compression=1 and
                // dedup=off. Only an ssdCache equal to 1 turns the SSD flag to yes.
                string request
                    = string.Format("func=add_lun&FileIO=no&LUNName={0}&LUNPath={0}&poolID={1}&LUNCapacity={2}&LUNThinAllocate={3}&targetIndex={4}&lv_threshold=80&lv_ifssd={5}&compression={6}&dedup={7}", lunName, pool.ID, capacity, thinStr, targetIndex, ssdCache == 1? "yes":"no" , compress, str_dedupe); //lv_threshold=80 means threshold = 80%

               

                resp = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/iscsi_lun_setting.cgi", request, timeout);
                if (resp == null)
                {
                    return null;
                }
                xmlReader = XmlReader.Create(resp.GetResponseStream());
                // Only the first result element matters; its text is the value tested and, on
                // success, the value returned.
                xmlReader.ReadToFollowing("result");
                string result = xmlReader.ReadString();
                if (int.Parse(result) < 0)
                {
                    return null;
                }
                // The LUN counts as created only if this wait returns true; otherwise the method
                // returns null even though the POST was accepted.
                bool creating = WaitLunCreating(result, DEFAULT_TIMEOUT);
                if (creating == false)
                {
                    return null;
                }
                return result;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                if (resp != null)
                {
                    resp.Close();
                }
                
            }

        }

        /// <summary>
        /// Same defaults as NasUtilEsV113: thin allocation, compression and SSD cache start checked
        /// for iSCSI and NFS, and deduplication does not.
        /// </summary>
        public override StructDefaultSet GetDefaultSet()
        {
            return new StructDefaultSet
            {
                iscsi_allocation_check = true,
                iscsi_compression_check = true,
                iscsi_deduplication_check = false,
                iscsi_ssdCache_check = true,
                nfs_allocation_check = true,
                nfs_compression_check = true,
                nfs_deduplication_check = false,
                nfs_ssdCache_check = true,
            };
        }

        public override bool CreateNfsShareOnPool(string shareName, string poolName, string capacity, bool thin,
                                                  int ssdCache, int compress,int dedup, int timeout = 60000)
        {
            HttpWebResponse resp = null;
            XmlReader xmlReader = null;
            string str_dedupe = "";
            // For shares, dedup 1 selects "sha512" instead of the LUN path's "sha256"; other
            // values send "off".
            switch (dedup)
            {
                case 0:
                    str_dedupe = "off";
                    break;
                case 1:
                    str_dedupe = "sha512";
                    break;
                default:
                    str_dedupe = "off";
                    break;
            }
            try
            {
                string thinStr = thin ? "1" : "0";
                // capacity must parse as an int and is scaled by UnitUtil.GB, so "20" goes out as
                // 20 × UnitUtil.GB. A fractional or empty string throws, and the method returns
                // false.
                decimal capacityByte = int.Parse(capacity) * ZENRATEC.VSClient.Util.Unit.UnitUtil.GB;
                // ssdCache and compress go out unchanged as numbers. NFS is the only sharing
                // protocol enabled, and the remaining fields are fixed values.
                string request
                    = string.Format("vol_name={0}&vol_size={1}&pool_name={2}&thin_pro={3}&hidden=1&threshold=80&dedup={4}&compression={5}&cache={6}&nfs_enable=1&cifs_enable=0&afp_enable=0&ftp_enable=0&encryption=0&password=&password_save=0&comment=&oplocks=1&sync=always&wizard_filter=&user_wizard_filter=&userd_len=0&userw_len=0&useno_len=0&access_r=setup_users&img_file_path=&path_type=auto&recycle_bin=1&recycle_bin_administrators_only=0",
                    shareName, capacityByte.ToString(), poolName, thinStr, str_dedupe, compress, ssdCache); //threshold=80 means threshold = 80%
                
                string act = "wiz_func=share_create&action=add_share";
                resp = NasUtil.GetResponseByPost(_nas, "/cgi-bin/wizReq.cgi", act, request, timeout);
                if (resp == null)
                {
                    return false;
                }
                xmlReader = XmlReader.Create(resp.GetResponseStream());
                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                // On lost authentication, log in and retry once. The retry keeps the caller's
                // timeout.
                if (authPassed != "1")
                {
                    resp.Close();
                    resp = null;
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => CreateNfsShareOnPool(shareName, poolName, capacity, thin, ssdCache, compress, dedup, timeout));
                    }
                    return false;
                }
                // authPassed equal to 1 is the only success test; no other field of the reply is
                // read.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                if (resp != null)
                {
                    resp.Close();
                }
            }
        }
    }
}
