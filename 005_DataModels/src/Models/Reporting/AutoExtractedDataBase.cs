/*
 * Abstract base for extracted data rows, each keyed to one Facility, one Period and the moment the
 * data was generated. The three key columns share a single unique composite index, so the database
 * rejects a second row with the same facility, period and generation time.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Models.Administration;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public abstract class AutoExtractedDataBase : IdentityModelBase
    {
        /// <summary>
        /// A shared name makes the three Index attributes below build one composite index instead
        /// of three separate ones.
        /// </summary>
        private const String IX_DATE_GENERATED_FACILITY_ID_PERIOD_ID = "IX_DateGenerated_FacilityId_PeriodId";

        #region Properties


        /// <summary>
        /// Orders 0, 1 and 2 fix the column order of the composite index as FacilityId, PeriodId,
        /// then DateGenerated.
        /// </summary>
        [DataMember]
        [Index(IX_DATE_GENERATED_FACILITY_ID_PERIOD_ID, IsUnique = true, Order = 0)]
        [ForeignKey("Facility")]
        public int FacilityId { get; set; }

        public virtual Facility Facility { get; set; }        


        [DataMember]
        [Index(IX_DATE_GENERATED_FACILITY_ID_PERIOD_ID, IsUnique = true, Order = 1)]
        [ForeignKey("Period")]
        public int PeriodId { get; set; }

        [DataMember]
        public virtual Period Period { get; set; }


        [Index(IX_DATE_GENERATED_FACILITY_ID_PERIOD_ID, IsUnique = true, Order = 2)]
        [DataMember]
        [DataType(DataType.DateTime)]
        public DateTime DateGenerated { get; set; }

        #endregion
    }
}
