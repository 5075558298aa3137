/*
 * Reporting category that groups queries and may belong to a QueryCategoryGroup and a target
 * platform; a fixed set of built-in names makes a category read-only. GetHash and GetGuid fulfil
 * IHashable the way Query does, over a shorter field list.
 */
using DataModels.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class QueryCategory : AuditableUniqueNameDescriptionBasedModel, IHashable
    {
        /// <summary>
        /// Built-in category names; IsReadOnly compares Name against these.
        /// </summary>
        public const string STUDENT_GRANTS = "Student Grants";
        public const string CONSTRUCTION = "Infrastructure Construction";
        public const string HUMAN_RESOURCES = "Human Resources";
        public const string TRAINING = "Training";

        #region Properties

        /// <summary>
        /// GetHash reads the QueryCategoryGroup and TargetPlatform objects, not these ids, so an id
        /// whose navigation is not loaded hashes as '*'.
        /// </summary>
        [DataMember]
        [ForeignKey("QueryCategoryGroup")]
        public int? QueryCategoryGroupId { get; set; }

        [DataMember]
        public QueryCategoryGroup QueryCategoryGroup { get; set; }

        [DataMember]
        [ForeignKey("TargetPlatform")]
        public int? TargetPlatformId { get; set; }

        /// <summary>
        /// Not a DataMember, so it is left out of data-contract serialization.
        /// </summary>
        public TargetPlatform TargetPlatform { get; set; }

        [DataMember]
        public virtual List<Query> Queries { get; set; }

        /// <summary>
        /// Computed from Name and never stored: NotMapped and XmlIgnore keep it out of persistence
        /// and XML serialization. The switch compares ordinally, so 'Training' is read-only while
        /// 'training' is not.
        /// </summary>
        [NotMapped]
        [XmlIgnore]
        public bool IsReadOnly
        {
            get
            {
                switch (this.Name)
                {
                    case STUDENT_GRANTS:
                    case CONSTRUCTION:
                    case HUMAN_RESOURCES:
                    case TRAINING:
                        return true;
                }
                return false;
            }
        }

        [DataMember]
        [StringLength(250)]
        public string Guid { get; set; }

        [DataMember]
        [StringLength(256)]
        public string Checksum { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Fixed field order with "*" for blanks; a null TargetPlatform or QueryCategoryGroup
        /// also hashes as "*".
        /// </summary>
        public string GetHash()
        {
            // Example: Guid 'g', Name 'Training' and nothing else set gives the input
            // 'g,Training,*,*,*'.
            return DataModels.Security.DataTransformation.Hash(
                String.Format("{0},{1},{2},{3},{4}",
                    String.IsNullOrWhiteSpace(this.Guid) ? "*" : this.Guid.Trim(),
                    String.IsNullOrWhiteSpace(this.Name) ? "*" : this.Name.Trim(),
                    String.IsNullOrWhiteSpace(this.Description) ? "*" : this.Description.Trim(),
                    this.TargetPlatform == null || String.IsNullOrWhiteSpace(this.TargetPlatform.Name) ? "*" : this.TargetPlatform.Name.Trim(),
                    this.QueryCategoryGroup == null || String.IsNullOrWhiteSpace(this.QueryCategoryGroup.Name) ? "*" : this.QueryCategoryGroup.Name.Trim()));
        }

        public string GetGuid()
        {
            return this.Guid;
        }

        #endregion
    }
}
