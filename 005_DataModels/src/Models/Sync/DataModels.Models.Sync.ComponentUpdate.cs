/*
 * Entity for one update of an updatable component. It holds a version, a description, flags that
 * control how the update is installed, a manifest string, creation and publish dates, and the file
 * updates it carries through the FileUpdates navigation list.
 */
using DataModels.Models.Administration;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Sync
{
	public class ComponentUpdate : IdentityModelBase
	{
		/// <summary>
		/// The key is a non-nullable int, so every update must belong to an updatable component.
		/// </summary>
		[ForeignKey("UpdatableComponent")]
		public int UpdatableComponentId { get; set; }
		public virtual UpdatableComponent UpdatableComponent { get; set; }

		[StringLength(50)]
		public string Version { get; set; }

		[StringLength(1000)]
		public string Description { get; set; }

		public bool IsMandatory { get; set; }

		public bool RequiresPriviledgedAccess { get; set; }

		public bool RequiresFreshInstallation { get; set; }

		public bool ClearEverythingFirst { get; set; }

		[StringLength(3000)]
		public string Manifest { get; set; }

		public DateTime DateCreated { get; set; }
		/// <summary>
		/// This is nullable, so an update can exist with no publish date. Nothing here ties it to
		/// Published.
		/// </summary>
		public DateTime? DatePublished { get; set; }
		public bool Published { get; set; }

		public bool Active { get; set; }

		public virtual List<FileUpdate> FileUpdates { get; set; }
	}
}
