/*
 * Overrides the network query for a model whose net_setting reply lists interfaces as repeated
 * IPInfo elements. GetNetworkInfo issues one GET and checks authPassed, with a login-and-retry
 * path. It then walks the IPInfo siblings, parsing each through its own subtree reader into a
 * NetworkInterface. The finished list replaces _nas.NetworkInterfaceList only after every entry
 * parses, and _updateServiceBindingInfo runs after that assignment.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace ZENRATEC.VSClient.Util.NAS
{
    class NasUtilEsX80u : NasUtilEsV111
    {
        public NasUtilEsX80u(Nas nas)
            :base(nas)
        {
        }
        public override bool GetNetworkInfo(int timeout = DEFAULT_TIMEOUT)
        {
            HttpWebResponse resp = null;
            XmlReader xmlReader = null;
             

            try
            {
                resp = NasUtil.GetResponseByGet(_nas, "/cgi-bin/sys/sysRequest.cgi", "subfunc=net_setting", timeout);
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
                        return Retry(() => GetNetworkInfo(DEFAULT_TIMEOUT));
                    }
                    return false;
                }


                // These forward-only reads leave the reader on the first IPInfo. The do-while
                // below reads that element before testing anything, so the reply must contain at
                // least one.
                xmlReader.ReadToFollowing("func");
                xmlReader.ReadToFollowing("ownContent");
                xmlReader.ReadToFollowing("IPInfo");
                

                List<NetworkInterface> nInterfaces = new List<NetworkInterface>();
                do
                {
                    XmlReader sub = xmlReader.ReadSubtree();
                    NetworkInterface ni = new NetworkInterface();
                    // Fields are read in this order because ReadToFollowing only moves forward. A
                    // missing numeric tag leaves ReadString empty, int.Parse throws, and the whole
                    // call returns false.
                    sub.ReadToFollowing("interfaceId");
                    ni.InterfaceId = int.Parse( sub.ReadString() );
                    sub.ReadToFollowing("interfaceName");
                    ni.InterfaceName = sub.ReadString();
                    sub.ReadToFollowing("interfaceSlotid");
                    ni.InterfaceSlotID = int.Parse( sub.ReadString() );
                    sub.ReadToFollowing("interfaceMember");
                    ni.interfaceMember = sub.ReadString(); 
                    ni.IsDataPort = true;

                    sub.ReadToFollowing("bondingType");
                    ni.bondingType = _bondingTypeStrToInt(sub.ReadString());

                    sub.ReadToFollowing("VlanId");
                    ni.vlanId = int.Parse(sub.ReadString());

                    sub.ReadToFollowing("IPType");
                    string ipType = sub.ReadString();
                    ni.IsFixed = ipType == "static";

                    sub.ReadToFollowing("IP1");
                    string ipSeg1 = sub.ReadString();
                    sub.ReadToFollowing("IP2");
                    string ipSeg2 = sub.ReadString();
                    sub.ReadToFollowing("IP3");
                    string ipSeg3 = sub.ReadString();
                    sub.ReadToFollowing("IP4");
                    string ipSeg4 = sub.ReadString();
                    ni.IpV4 = ipSeg1 + "." + ipSeg2 + "." + ipSeg3 + "." + ipSeg4;

                    sub.ReadToFollowing("status");
                    ni.Status = ("1" == sub.ReadString());
                    ni.trunkPortStatus = 1;

                    // The MAC address is read past and not stored.
                    sub.ReadToFollowing("macAddress");
                    sub.ReadString();

                    //If SlotID equals 1, it is SCB.
                    ni.ControllerName = DEFAULT_CONTROLLER;
                    if (ni.InterfaceSlotID == 1)
                        ni.ControllerName = ControllerName.SCB;
                   
                    nInterfaces.Add(ni);
                    // Closing the subtree reader leaves the outer reader on the IPInfo end tag,
                    // from which xmlReaderMoveToNextElement steps on. The loop ends when the
                    // element reached is not IPInfo.
                    sub.Close();
                    xmlReaderMoveToNextElement(xmlReader);
                }
                while (xmlReader.Name.Equals("IPInfo"));
                
                // Any exception above skips this line, so a failed parse keeps the previous list.
                _nas.NetworkInterfaceList = nInterfaces;
                _updateServiceBindingInfo();
                return true;
            }
            catch (Exception)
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
