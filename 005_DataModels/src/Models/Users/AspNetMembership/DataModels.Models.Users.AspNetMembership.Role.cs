/*
 * Entity mapped to the AspNetRoles table, holding a role's string key and its name, which a
 * database index named RoleNameIndex keeps unique. The constants give role names as strings. Only
 * Id and Name are marked as data members, so contract serialization leaves out the Users list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Users.AspNetMembership
{	
	[Table("AspNetRoles")]
	[DataContract]
	public class Role 
    {
		public const string ADMINISTRATOR = "ADMINISTRATOR";
		public const string DATIM_UPLOADER = "DATIM_UPLOADER";
		public const string INDICATOR_TRANSLATOR = "INDICATOR_TRANSLATOR";
		public const string ORGANISATION_UNITS_MANAGER = "ORGANISATION_UNITS_MANAGER";

		public const string DATA_ANALYST = "DATA_ANALYST";
		public const string DATA_COLLECTOR = "DATA_COLLECTOR";
		public const string DATASET_UPLOADER = "DATASET_UPLOADER";
		public const string EXPORT_DATASET_DOWNLOADER = "EXPORT_DATASET_DOWNLOADER";
		public const string FACILITY_DATASET_DOWNLOADER = "FACILITY_DATASET_DOWNLOADER";
		public const string USER_MANAGER = "USER_MANAGER";
		public const string ANALYTICS_MANAGER = "ANALYTICS_MANAGER";

		[Required]
		[StringLength(128)]
		[Key]
		[DataMember]
		public string Id { get; set; }

		[Required]
		[StringLength(128)]
		[Index("RoleNameIndex", IsUnique = true)]
		[DataMember]
		public string Name { get; set; }

		public virtual List<User> Users { get; set; }
	}
}
