/*
 * Claim row in AspNetUserClaims with a database-generated int key, a required owning user id, and
 * claim type and value strings that have no length limit.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Users.AspNetMembership
{
	[Table("AspNetUserClaims")]
	public class UserClaim
	{
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Required]
		[StringLength(128)]
		[ForeignKey("User")]
		public string UserId { get; set; }

		public string ClaimType { get; set; }

		public string ClaimValue { get; set; }

		public User User { get; set; }
	}
}
