/*
 * Metadata row for one QuickCQIData record, linking it to an ApplicationInstance, a DataSource and
 * optionally a RoutineTask. It holds the report generation time and count, a required user agent
 * string, and dates for the data source's last visit and for the export file's creation and
 * modification.
 */
using DataModels.Models.Reporting;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace DataModels.Models.Sync
{
    public class QuickCQIDataMetadata : IdentityModelBase
    {

        [ForeignKey("QuickCQIData")]
        public int QuickCQIDataId { get; set; }
        public virtual QuickCQIData QuickCQIData { get; set; }

        [ForeignKey("ApplicationInstance")]
        public int ApplicationInstanceId { get; set; }
        public virtual ApplicationInstance ApplicationInstance { get; set; }

        [ForeignKey("DataSource")]
        public int DataSourceId { get; set; }
        public virtual DataSource DataSource { get; set; }

        /// <summary>
        /// This is the only nullable foreign key. A row can therefore exist without a task, while
        /// the three other links are required because their ints are non-nullable.
        /// </summary>
        [ForeignKey("Task")]
        public int? TaskId { get; set; }
        public virtual RoutineTask Task { get; set; }


        public Double? ReportsGenerationTime { get; set; }

        public int? GeneratedReports { get; set; }

        /// <summary>
        /// Field to save the User Agent
        /// </summary>
        [Required]
        [StringLength(250)]
        public String UserAgent { get; set; }

        /// <summary>
        /// Field to save the Date of the latest client used to generate this report
        /// </summary>
        public DateTime? DataSourceLastVisitDate { get; set; } 

        /// <summary>
        /// Both export file dates are nullable, so a row can be saved without file timestamps.
        /// </summary>
        public DateTime? ExportFileCreationDate { get; set; }

        public DateTime? ExportFileModificationDate { get; set; }

    }

}
