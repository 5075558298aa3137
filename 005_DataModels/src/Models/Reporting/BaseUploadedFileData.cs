/*
 * Abstract audited base for records built from an uploaded file, holding the file's absolute and
 * relative storage paths and its original filename.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Models.Administration;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    public abstract class BaseUploadedFileData : AuditableRecord
    {

        /// <summary>
        /// Both storage paths are excluded from XML and data-contract output, while the original
        /// filename is not.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        [StringLength(2000)]
        [ScaffoldColumn(false)]

        public string SourceFileLocation { get; set; }

        [XmlIgnore]
        [IgnoreDataMember]
        [StringLength(2000)]
        [ScaffoldColumn(false)]
        public string SourceFileRelativeLocation { get; set; }

        [DataMember]
        [StringLength(2000)]
        [ScaffoldColumn(false)]
        public string SourceOriginalFilename { get; set; }

    }
}
