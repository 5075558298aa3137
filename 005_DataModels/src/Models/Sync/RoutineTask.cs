using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// A set of report queries the service runs for a facility, either for each of the last
    /// ReportCount periods of MonthFactor months or once without a period.
    /// </summary>
    [DataContract]
    public class RoutineTask : IdentityModelBase
    {
        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string Name { get; set; }

        /// <summary>
        /// Months per period: 1, 3, 6 or 9.
        /// </summary>
        [DataMember]
        public int? MonthFactor { get; set; }

        /// <summary>
        /// How many periods back are reported.
        /// </summary>
        [DataMember, Column("NumberOfPreviousPeriods")]
        public int ReportCount { get; set; }

        /// <summary>
        /// Null counts as periodic.
        /// </summary>
        [DataMember]
        public bool? IsPeriodic { get; set; }

        [DataMember]
        public virtual List<RoutineTaskQuery> RoutineTaskQueries { get; set; }
    }
}
