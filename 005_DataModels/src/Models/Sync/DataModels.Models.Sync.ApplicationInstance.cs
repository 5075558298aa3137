/*
 * Entity for one installed application instance. It holds a Guid string that a database index
 * keeps unique, creation and last-connection times, required initial and current version strings,
 * and optional component-version and HFR code strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Sync
{
	public class ApplicationInstance : IdentityModelBase
	{

		[Required]
		[Index(IsUnique = true)]
		[StringLength(128)]
		public string Guid { get; set; }
		public DateTime DateCreated { get; set; }

		[Required]
		[StringLength(50)]
		public string InitialVersion { get; set; }

		[Required]
		[StringLength(50)]
		public string Version { get; set; }

		[StringLength(50)]
		public string AnalyticsVersion { get; set; }

		[StringLength(50)]
		public string TELBEZO2Version { get; set; }

		[StringLength(50)]
		public string HFRCode { get; set; }

		public DateTime LastConnectionDate { get; set; }
	}
}
