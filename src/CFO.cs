/*
 * Maps one row of the CFO table for Entity Framework, keyed by MDM_ID. MqRepo inserts rows through
 * it and reads them with raw SQL. The StringLength limits are checked when SaveChanges validates
 * an insert, so a longer value makes that save throw.
 */
namespace MQXMLReaderEF
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;


[Table("CFO")]
    public partial class CFO
    {
        [Key]
        [StringLength(36)]
        public string MDM_ID { get; set; }

        [StringLength(255)]
        public string TYPE { get; set; }

        [StringLength(255)]
        public string NAME { get; set; }

        [StringLength(255)]
        public string DESCRIPTION { get; set; }

        [StringLength(255)]
        public string STATUS { get; set; }

        [StringLength(255)]
        public string STATUS_ACT { get; set; }

        [StringLength(255)]
        public string CURR_CLUSTER { get; set; }

        [StringLength(255)]
        public string CURR_DIVISION { get; set; }

        [StringLength(255)]
        public string CURR_MR { get; set; }

        [StringLength(255)]
        public string FSTER_D { get; set; }

        [StringLength(10)]
        public string FSTER { get; set; }
    }
}
