/*
 * Join row in AspNetUserRoles that links one user to one role. UserId and RoleId together form the
 * composite key, so a user holds each role at most once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Users.AspNetMembership
{
	[Table("AspNetUserRoles")]
	public class UserRole
	{
		[Key]
		[StringLength(128)]
		[Required]
		[ForeignKey("User")]
		[Column(Order = 1)]
		public string UserId { get; set; }

		[Key]
		[StringLength(128)]
		[Required]
		[ForeignKey("Role")]
		[Column(Order = 2)]
		public string RoleId { get; set; }

		public User User { get; set; }
		public Role Role { get; set; }
	}
}
