/*
 * Maps one CLUSTER table row. The key is PORTAL_ID, not MDM_ID, so Download_CLUSTER checks
 * duplicates by PORTAL_ID. DIVISION_ID and MR_ID are plain strings with no declared relation.
 */
namespace MQXMLReaderEF
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;


[Table("CLUSTER")]
    public partial class CLUSTER
    {
        [StringLength(36)]
        public string MDM_ID { get; set; }

        [Key]
        [StringLength(32)]
        public string PORTAL_ID { get; set; }

        [StringLength(10)]
        public string CLASTER_SAP { get; set; }

        [StringLength(255)]
        public string NAME { get; set; }

        [StringLength(36)]
        public string DIVISION_ID { get; set; }

        [StringLength(255)]
        public string MR_ID { get; set; }

        [StringLength(300)]
        public string NAMING { get; set; }
    }
}
