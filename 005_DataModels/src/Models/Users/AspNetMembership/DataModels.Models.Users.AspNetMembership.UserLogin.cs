/*
 * External login row in AspNetUserLogins, keyed by provider, provider key and user id together.
 * The Column orders fix that composite key's order, which EF needs for multi-part keys set by
 * attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Users.AspNetMembership
{
	[Table("AspNetUserLogins")]
	public class UserLogin
	{
		[StringLength(128)]
		[Required]
		[Key]
		[Column(Order = 1)]
		public string LoginProvider { get; set; }

		[StringLength(128)]
		[Required]
		[Key]
		[Column(Order = 2)]
		public string ProviderKey { get; set; }

		[StringLength(128)]
		[Required]
		[Key]
		[Column(Order = 3)]
		[ForeignKey("User")]
		public string UserId { get; set; }
		public User User { get; set; }
	}
}
