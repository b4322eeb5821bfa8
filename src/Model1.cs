/*
 * Entity Framework context over the four mapped tables, using the connection string named Model1
 * in the config file. Its constructor registers an initializer that creates the database when it
 * does not exist.
 */
namespace MQXMLReaderEF
{
    using System.Data.Entity;

    public partial class Model1 : DbContext
    {
        public Model1()
            : base("name=Model1")
        {
            Database.SetInitializer<Model1>(new CreateDatabaseIfNotExists<Model1>());
        }

        public virtual DbSet<C__MigrationHistory> C__MigrationHistory { get; set; }
        public virtual DbSet<CFO> CFO { get; set; }
        public virtual DbSet<CLUSTER> CLUSTER { get; set; }
        public virtual DbSet<DIVISION> DIVISION { get; set; }
    }
}
