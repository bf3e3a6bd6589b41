/*
 * Reads the per-service interface binding table. GetServiceBindingInfo posts load_cfg and loads
 * the reply into an XmlDocument and then an XDocument for XPath and LINQ queries. It returns a
 * StructServiceBindingInfo holding the interface names, one enable list per service and the global
 * binding switch. Each tagService value is a bit mask over the tagEthnet interfaces in document
 * order. A missing authPassed, a failed login or refused retry, or any parse error yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZENRATEC.VSClient.Util.NAS
{
    /// <summary>
    /// NAS without HAL station
    /// </summary>
    class NasUtilV400NoHAL : NasUtilV381
    {
        public NasUtilV400NoHAL(Nas nas) : base(nas)
        { }

        public override StructServiceBindingInfo GetServiceBindingInfo(int timeout = DEFAULT_TIMEOUT)
        {
            var info = new StructServiceBindingInfo();
            HttpWebResponse resp = null;
            XmlDocument xmlDoc = new XmlDocument();
            XDocument xDoc = null;
            try
            {
                var request = string.Format("act=load_cfg");
                resp = NasUtil.GetResponseByPost(_nas, "/cgi-bin/sys/servicebindingrequest.cgi", "subfunc=service_binding", request, timeout);
                if (resp == null)
                {
                    return null;
                }
                xmlDoc.Load(resp.GetResponseStream());
                xDoc = XDocument.Load(xmlDoc.CreateNavigator().ReadSubtree());

                XElement operationNode = null;
                //Check authPassed
                operationNode = xDoc.Root.XPathSelectElement("/QDocRoot/authPassed");
                // A reply without authPassed returns null without attempting a login.
                if (operationNode == null)
                {
                    return null;
                }
                if (operationNode.Value != "1")
                {
                    resp.Close();
                    resp = null;
                    // The retry uses DEFAULT_TIMEOUT, not the caller's timeout, and its result is
                    // returned as is.
                    if (!_retrying && Login(DEFAULT_TIMEOUT))
                    {
                        return Retry(() => this.GetServiceBindingInfo(DEFAULT_TIMEOUT));
                    }
                    return null;
                }

                operationNode = xDoc.Root.XPathSelectElement("/QDocRoot");

                var tagEthnets = from el in operationNode.Elements((XName)"tagEthnet") select el;
                //Get InterfaceName
                int i = 0, j = 0;
                var interfaceNameList = new List<string>();
                foreach (var item in tagEthnets)
                {
                    interfaceNameList.Add(item.Value);
                    i++;
                }
                info.interfaceNameList = interfaceNameList;

                //Get ServiceBindingStatus
                var tagServices = from el in operationNode.Elements((XName)"tagService") select el;
                var serviceBindingList = new List<StructServiceBinding>();
                foreach (var item in tagServices)
                {
                    var sb = new StructServiceBinding();
                    // Services are matched to names by position, so more tagService elements than
                    // arrayServiceName entries throws and returns null.
                    sb.serviceName = arrayServiceName[j];
                    j++;
                    // Bit k of the status belongs to interface k. With three interfaces and a
                    // status of 5 (binary 101), the list is true, false, true. A non-numeric value
                    // throws, and the method returns null.
                    var status = long.Parse(item.Value);
                    long value = 1;
                    var interfaceEnableList = new List<bool>();
                    for (int k = 0; k < i; k++)
                    {
                        var result = (status & value) != 0;
                        interfaceEnableList.Add(result);
                        value <<= 1;
                    }
                    sb.interfaceEnableList = interfaceEnableList;
                    serviceBindingList.Add(sb);
                }
                info.serviceBindingList = serviceBindingList;

                // If tagEnableServBind is missing, operationNode is null and the Value access
                // throws, so the method returns null. Any value other than "1" means disabled.
                operationNode = xDoc.Root.XPathSelectElement("/QDocRoot/tagEnableServBind");
                info.serviceBindingEnable = operationNode.Value == "1" ? true : false;

                return info;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                }
            }
        }
    }
}
