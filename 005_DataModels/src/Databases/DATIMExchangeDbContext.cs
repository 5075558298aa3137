using System.Data.Entity;

namespace DataModels.Databases
{
    /// <summary>
    /// The DATIM exchange database that the submission processor fills. The parameterless form
    /// opens the connection string named DATIMExchangeConnection.
    /// </summary>
    public class DATIMExchangeDbContext : DbContext
    {
        public DATIMExchangeDbContext()
            : base("DATIMExchangeConnection")
        {
        }

        public DbSet<DatimePeriod> Periods { get; set; }
        public DbSet<DatimePeriodType> PeriodTypes { get; set; }
        public DbSet<DatimeFacility> Facilities { get; set; }
        public DbSet<Datime_Dim_Annual_Facility_Ip_Assignment> Datime_Dim_Annual_Facility_Ip_Assignments { get; set; }
    }
}
