/*
 * Entity for one file carried by a component update and linked through ComponentUpdateId. It
 * records the file's required version and resource id, and optionally its destination, qualified
 * name and size as a long.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Sync
{
	public class FileUpdate : NameBasedModel
	{
		[ForeignKey("ComponentUpdate")]
		public int ComponentUpdateId { get; set; }
		public virtual ComponentUpdate ComponentUpdate { get; set; }

		[Required]
		[StringLength(50)]
		public string Version { get; set; }

		[StringLength(250)]
		public string Destination { get; set; }

		[Required]
		[StringLength(250)]
		public string ResourceId { get; set; }

		[StringLength(250)]
		public string QualifiedName { get; set; }

		public long Size { get; set; }

	}
}
