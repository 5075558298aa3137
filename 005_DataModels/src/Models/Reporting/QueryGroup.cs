/*
 * Named group that queries belong to, with fixed names including INSTANT, which Query.CreateQuery
 * assigns to ad hoc queries, plus a Guid and Checksum that serve IHashable.
 */
using DataModels.Security;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class QueryGroup : UniqueNameDescriptionBasedModel, IHashable
    {
        public const string STANDARD = "STANDARD";
        /// <summary>
        /// Name given to the new group of every query built by Query.CreateQuery.
        /// </summary>
        public const string INSTANT = "INSTANT";
        public const string USER_DEFINED = "USER_DEFINED";
        public const string CERTIFIED = "CERTIFIED";

        #region Properties

        [DataMember]
        [StringLength(250)]
        public string Guid { get; set; }

        [DataMember]
        [StringLength(256)]
        public string Checksum { get; set; }

        #endregion

        #region Methods

        public string GetHash()
        {
            // Three fields, trimmed, with '*' for a blank: Guid 'g', Name 'INSTANT' and no
            // description gives 'g,INSTANT,*'. Query.GetHash includes only this group's Name.
            return DataModels.Security.DataTransformation.Hash(String.Format("{0},{1},{2}",
                (String.IsNullOrWhiteSpace(this.Guid) ? "*" : this.Guid.Trim()),
                (String.IsNullOrWhiteSpace(this.Name) ? "*" : this.Name.Trim()),
                (String.IsNullOrWhiteSpace(this.Description) ? "*" : this.Description.Trim())));
        }

        public string GetGuid()
        {
            return this.Guid;
        }

        #endregion
    }
}
