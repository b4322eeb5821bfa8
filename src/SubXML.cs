/*
 * Three payload shapes that XmlSerializer reads from and writes to the Container text. The CFO
 * payload holds an array of Items, while DIVISION and CLUSTER each hold one Item. Every field is a
 * Field, so its text comes through XmlText. Each root class is named Mt_queryRequest in its own
 * namespace, so it serializes to the same root element name as the envelope. XMlOutputFeed always
 * builds its outgoing payload from the CFO types, whatever object type it is given.
 */
using System.Xml.Serialization;
using MQXMLReaderEF.Models;

// The payloads that MessageContainer.Container carries: the same ns0 root as the envelope, with
// unqualified Item elements whose fields are read as .Text.
namespace MQXMLReaderEF.SubXML_CFO
{
    [XmlRoot(Namespace = Models.Mt_queryRequest.Ns), XmlType(Namespace = "")]
    public class Mt_queryRequest
    {
        /// <summary>
        /// [XmlElement] on the array writes each Item straight under the root with no wrapping
        /// element. That lets a CFO payload list several items, and the outgoing feed puts one Item
        /// per requested id here.
        /// </summary>
        [XmlElement]
        public Item[] Item { get; set; }
    }

    [XmlType(Namespace = "")]
    public class Item
    {
        public Field MDM_ID { get; set; }
        public Field TYPE { get; set; }
        public Field NAME { get; set; }
        public Field DESCRIPTION { get; set; }
        public Field STATUS { get; set; }
        public Field STATUS_ACT { get; set; }
        public Field CURR_CLUSTER { get; set; }
        public Field CURR_DIVISION { get; set; }
        public Field CURR_MR { get; set; }
        public Field FSTER_D { get; set; }
        public Field FSTER { get; set; }
    }
}

namespace MQXMLReaderEF.SubXML_DIVISION
{
    [XmlRoot(Namespace = Models.Mt_queryRequest.Ns), XmlType(Namespace = "")]
    public class Mt_queryRequest
    {
        /// <summary>
        /// Unlike the CFO array, this maps a single Item element per DIVISION payload. The CLUSTER
        /// payload below is mapped the same way.
        /// </summary>
        public Item Item { get; set; }
    }

    [XmlType(Namespace = "")]
    public class Item
    {
        public Field MDM_ID { get; set; }
        public Field PORTAL_ID { get; set; }
        public Field DIVISION_SAP { get; set; }
        public Field NAME { get; set; }
        public Field MR_ID { get; set; }
        public Field NAMING { get; set; }
    }
}

namespace MQXMLReaderEF.SubXML_CLUSTER
{
    [XmlRoot(Namespace = Models.Mt_queryRequest.Ns), XmlType(Namespace = "")]
    public class Mt_queryRequest
    {
        public Item Item { get; set; }
    }

    [XmlType(Namespace = "")]
    public class Item
    {
        public Field MDM_ID { get; set; }
        public Field PORTAL_ID { get; set; }
        public Field CLASTER_SAP { get; set; }
        public Field NAME { get; set; }
        public Field DIVISION_ID { get; set; }
        public Field MR_ID { get; set; }
        public Field NAMING { get; set; }
    }
}
