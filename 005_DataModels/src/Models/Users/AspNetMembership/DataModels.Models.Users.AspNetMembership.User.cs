using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Users.AspNetMembership
{
	/// <summary>
	/// Maps onto the ASP.NET Identity users table; the key is the membership user's string id.
	/// </summary>
	[Table("AspNetUsers")]
	[DataContract]
	public class User
	{
		[Required]
		[StringLength(128)]
		[Key]
		[DataMember]
		public string Id { get; set; }

		[Required]
		[StringLength(256)]
		[Index("UserNameIndex", IsUnique = true)]
		[DataMember]
		public string UserName { get; set; }

		/// <summary>
		/// The identifier the server hands out for the user's requests.
		/// </summary>
		[StringLength(256)]
		[DataMember]
		public string Identifier { get; set; }

		[DataMember]
		public virtual List<Role> Roles { get; set; }
	}
}
