/*
 * Overrides the model limitation query: one POST of model_get_limitation to disk_manage.cgi, an
 * authPassed check with login and retry, then three values copied onto _nas.
 */
using System.Net;
using System.Xml;

namespace ZENRATEC.VSClient.Util.NAS
{
    class NasUtilV412 : NasUtilV400
    {
        public NasUtilV412(Nas nas)
            : base(nas)
        { }

        public override bool GetNasLimitation(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse resp = null;
            XmlReader xmlReader = null;
            try
            {
                resp = NasUtil.GetResponseByPost(_nas, "/cgi-bin/disk/disk_manage.cgi", "func=model_get_limitation", timeout);
                if (resp == null)
                {
                    return false;
                }
                xmlReader = XmlReader.Create(resp.GetResponseStream());


                xmlReader.ReadToFollowing("authPassed");
                string authPassed = xmlReader.ReadString();
                if (authPassed != "1")
                {
                    resp.Close();
                    resp = null;
                    // The retry passes DEFAULT_TIMEOUT rather than the caller's timeout.
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => GetNasLimitation(DEFAULT_TIMEOUT));
                    }
                    return false;
                }

                // The three tags are read in this order with a forward-only reader, so the reply
                // must list them in this order. The capacity is converted by ConvertCapacityString
                // and divided by UnitUtil.GB before it is stored.
                xmlReader.ReadToFollowing("MAX_VOLUME_SIZE");
                string sMaxVolumeSize = xmlReader.ReadString();
                _nas.MaxVolumeSize = NasUtil.ConvertCapacityString(sMaxVolumeSize) / Unit.UnitUtil.GB;

                xmlReader.ReadToFollowing("FILE_BASED_SUPPORT");
                _nas.FileBasedSupport = NasUtil.ConvertBoolString(xmlReader.ReadString());

                xmlReader.ReadToFollowing("IS_FLEXIBLE_VOLUME_SUPPORT");
                _nas.isFlexibleVolumeSupport = NasUtil.ConvertBoolString(xmlReader.ReadString());
                
                // The _nas fields are written one at a time, so an exception partway returns false
                // but keeps the values already set.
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
