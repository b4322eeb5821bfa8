using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MQXMLReaderEF.Models;

namespace MQXMLReaderEF
{
    /// <summary>
    /// Builds the outgoing query request: the envelope that ReadXML reads, with the object type as
    /// ServiceInterface and a payload of one Item per requested MDM_ID.
    /// </summary>
    public static class XMlOutputFeed
    {
        public static string CreateXMLfeed(List<string> ids, string system, string objectType, string requestId)
        {
            var payload = new SubXML_CFO.Mt_queryRequest
            {
                Item = ids.Select(id => new SubXML_CFO.Item { MDM_ID = new Field { Text = id } }).ToArray()
            };
            var request = new Models.Mt_queryRequest
            {
                MessageHeader = new MessageHeader { ServiceInterface = objectType, SenderSystem = system, RequestID = requestId },
                MessageContainer = new MessageContainer { Container = Serialize(payload) }
            };
            return Serialize(request);
        }

        static string Serialize<T>(T value)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("ns0", Models.Mt_queryRequest.Ns);
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value, ns);
                return writer.ToString();
            }
        }
    }
}
