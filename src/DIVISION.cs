/*
 * Maps one DIVISION table row, keyed by a PORTAL_ID of up to 32 characters. MDM_ID is a plain
 * column, and MqRepo fills each row field by field from a parsed DIVISION payload.
 */
namespace MQXMLReaderEF
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;


[Table("DIVISION")]
    public partial class DIVISION
    {
        [StringLength(36)]
        public string MDM_ID { get; set; }

        [Key]
        [StringLength(32)]
        public string PORTAL_ID { get; set; }

        [StringLength(10)]
        public string DIVISION_SAP { get; set; }

        [StringLength(255)]
        public string NAME { get; set; }

        [StringLength(255)]
        public string MR_ID { get; set; }

        [StringLength(300)]
        public string NAMING { get; set; }
    }
}
