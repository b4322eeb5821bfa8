using System.Xml.Serialization;

namespace MQXMLReaderEF.Models
{
    /// <summary>
    /// The MQ envelope: the root is in the ns0 namespace, the elements under it are unqualified.
    /// The payload stays text in MessageContainer.Container.
    /// </summary>
    [XmlRoot(Namespace = Mt_queryRequest.Ns), XmlType(Namespace = "")]
    public class Mt_queryRequest
    {
        public const string Ns = "http://mdm.example/mdm/common";

        public MessageHeader MessageHeader { get; set; }

        public MessageContainer MessageContainer { get; set; }
    }

    [XmlType(Namespace = "")]
    public class MessageHeader
    {
        public string ServiceInterface { get; set; }
        public string SenderSystem { get; set; }
        public string RequestID { get; set; }
    }

    [XmlType(Namespace = "")]
    public class MessageContainer
    {
        public string Container { get; set; }
    }

    /// <summary>
    /// One payload field; an absent element leaves the field null.
    /// </summary>
    public class Field
    {
        [XmlText]
        public string Text { get; set; }
    }
}
