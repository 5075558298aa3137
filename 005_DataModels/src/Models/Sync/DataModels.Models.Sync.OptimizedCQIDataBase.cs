/*
 * Abstract base entity holding one row of scored indicator data for a data scope, a reporting
 * period and, optionally, an organization unit. OptimizedCQIData and OptimizedCQIData_ inherit it
 * unchanged under table names OptimizedCQIDatas and OptimizedCQIDatas_, so a property added here
 * appears in both. Most indicators come as a numerator, denominator and score triple, many with a
 * _Peds twin. All of these are nullable, so a missing value stays distinct from zero. Scores are
 * stored as given: no code here computes a Score from its Num and Denom.
 */
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.Models.Sync
{
	public abstract class OptimizedCQIDataBase : IdentityModelBase
	{

		/// <summary>
		/// The attribute names the navigation property below. Because the key is a non-nullable
		/// int, the scope link is required.
		/// </summary>
		[ForeignKey("OptimizedDataScope")]
		public int OptimizedDataScopeId { get; set; }
		public virtual OptimizedDataScope OptimizedDataScope { get; set; }

		/// <summary>
		/// The non-nullable key makes the period link required for every row.
		/// </summary>
		[ForeignKey("Period")]
		public int PeriodId { get; set; }
		public virtual Period Period { get; set; }

		/// <summary>
		/// The nullable key makes the organization unit optional, so a row can be stored with no
		/// unit attached.
		/// </summary>
		[ForeignKey("OrganizationUnit")]
		public int? OrganizationUnitId { get; set; }
		public virtual OrganizationUnit OrganizationUnit { get; set; }

		[Required]
		[StringLength(250)]
		public string DisplayName { get; set; }

		[StringLength(250)]
		public string Agency { get; set; }

		[StringLength(250)]
		public string Partner { get; set; }

		/// <summary>
		/// Required text id of up to 128 characters. This base class puts no index or uniqueness on
		/// it.
		/// </summary>
		[Required]
		[StringLength(128)]
		public string Uid { get; set; }

		public int? ContributingUnits { get; set; }

		/// <summary>
		/// Generic numerator, denominator and score, held as doubles unlike the integer counts of
		/// the named indicators below.
		/// </summary>
		public double? Num { get; set; }
		public double? Denom { get; set; }
		public double? Score { get; set; }

		/// <summary>
		/// The data-quality and service-delivery sub-scores each keep their own numerator and
		/// denominator beside the score.
		/// </summary>
		public double? DataQualityScoreNum { get; set; }
		public double? DataQualityScoreDenom { get; set; }
		public double? DataQualityScore { get; set; }

		public double? ServiceDeliveryScoreNum { get; set; }
		public double? ServiceDeliveryScoreDenom { get; set; }
		public double? ServiceDeliveryScore { get; set; }

		public int? Tier { get; set; }

		/// <summary>
		/// Non-nullable, unlike the metrics, so every saved row carries an update time.
		/// </summary>
		public DateTime DateUpdated { get; set; }

		/// <summary>
		/// Each named indicator follows the pattern Name_Num and Name_Denom as nullable ints and
		/// Name_Score as a nullable double. The _Peds variants repeat the pattern for a separate
		/// set of counts.
		/// </summary>
		public int? SDI_Num { get; set; }
		public int? SDI_Denom { get; set; }
		public double? SDI_Score { get; set; }
		public int? SDI_Num_Peds { get; set; }
		public int? SDI_Denom_Peds { get; set; }
		public double? SDI_Score_Peds { get; set; }
		public int? EarlyRetention_Num { get; set; }
		public int? EarlyRetention_Denom { get; set; }
		public double? EarlyRetention_Score { get; set; }
		public int? EarlyRetention_Num_Peds { get; set; }
		public int? EarlyRetention_Denom_Peds { get; set; }
		public double? EarlyRetention_Score_Peds { get; set; }
		/// <summary>
		/// Names that would start with a digit take a leading underscore, since a C# identifier
		/// cannot begin with one. Under EF's naming convention, renaming these changes the mapped
		/// column names unless a mapping overrides it.
		/// </summary>
		public int? _3MMD_Num { get; set; }
		public int? _3MMD_Denom { get; set; }
		public double? _3MMD_Score { get; set; }
		public int? _3MMD_Num_Peds { get; set; }
		public int? _3MMD_Denom_Peds { get; set; }
		public double? _3MMD_Score_Peds { get; set; }
		public int? _6MMD_Num { get; set; }
		public int? _6MMD_Denom { get; set; }
		public double? _6MMD_Score { get; set; }
		public int? _6MMD_Num_Peds { get; set; }
		public int? _6MMD_Denom_Peds { get; set; }
		public double? _6MMD_Score_Peds { get; set; }
		public int? RecentRetention_Num { get; set; }
		public int? RecentRetention_Denom { get; set; }
		public double? RecentRetention_Score { get; set; }
		public int? RecentRetention_Num_Peds { get; set; }
		public int? RecentRetention_Denom_Peds { get; set; }
		public double? RecentRetention_Score_Peds { get; set; }
		public int? DTGUptake_Num { get; set; }
		public int? DTGUptake_Denom { get; set; }
		public double? DTGUptake_Score { get; set; }
		public int? DTGUptake_Num_Peds { get; set; }
		public int? DTGUptake_Denom_Peds { get; set; }
		public double? DTGUptake_Score_Peds { get; set; }
		/// <summary>
		/// PediatricART, like the EID and data-quality indicators below it, has no _Peds variant.
		/// </summary>
		public int? PediatricART_Num { get; set; }
		public int? PediatricART_Denom { get; set; }
		public double? PediatricART_Score { get; set; }
		public int? IPT_Num { get; set; }
		public int? IPT_Denom { get; set; }
		public double? IPT_Score { get; set; }
		public int? IPT_Num_Peds { get; set; }
		public int? IPT_Denom_Peds { get; set; }
		public double? IPT_Score_Peds { get; set; }
		public int? VLCoverage_Num { get; set; }
		public int? VLCoverage_Denom { get; set; }
		public double? VLCoverage_Score { get; set; }
		public int? VLCoverage_Num_Peds { get; set; }
		public int? VLCoverage_Denom_Peds { get; set; }
		public double? VLCoverage_Score_Peds { get; set; }
		public int? VLSuppression_Num { get; set; }
		public int? VLSuppression_Denom { get; set; }
		public double? VLSuppression_Score { get; set; }
		public int? VLSuppression_Num_Peds { get; set; }
		public int? VLSuppression_Denom_Peds { get; set; }
		public double? VLSuppression_Score_Peds { get; set; }
		public int? TransferRate_Num { get; set; }
		public int? TransferRate_Denom { get; set; }
		public double? TransferRate_Score { get; set; }
		public int? TransferRate_Num_Peds { get; set; }
		public int? TransferRate_Denom_Peds { get; set; }
		public double? TransferRate_Score_Peds { get; set; }
		public int? DeathRate_Num { get; set; }
		public int? DeathRate_Denom { get; set; }
		public double? DeathRate_Score { get; set; }
		public int? DeathRate_Num_Peds { get; set; }
		public int? DeathRate_Denom_Peds { get; set; }
		public double? DeathRate_Score_Peds { get; set; }
		public int? _12moRet_Num { get; set; }
		public int? _12moRet_Denom { get; set; }
		public double? _12moRet_Score { get; set; }
		public int? _12moRet_Num_Peds { get; set; }
		public int? _12moRet_Denom_Peds { get; set; }
		public double? _12moRet_Score_Peds { get; set; }
		public int? EID2Months_Num { get; set; }
		public int? EID2Months_Denom { get; set; }
		public double? EID2Months_Score { get; set; }
		public int? EID12Months_Num { get; set; }
		public int? EID12Months_Denom { get; set; }
		public double? EID12Months_Score { get; set; }
		public int? TX_CURR_DataQuality_Num { get; set; }
		public int? TX_CURR_DataQuality_Denom { get; set; }
		public double? TX_CURR_DataQuality_Score { get; set; }
		public int? VisitDataQuality_Num { get; set; }
		public double? VisitDataQuality_Denom { get; set; }
		public double? VisitDataQuality_Score { get; set; }
		public int? AppointmentAdherence_Num { get; set; }
		public int? AppointmentAdherence_Denom { get; set; }
		public double? AppointmentAdherence_Score { get; set; }
		public int? AppointmentAdherence_Num_Peds { get; set; }
		public int? AppointmentAdherence_Denom_Peds { get; set; }
		public double? AppointmentAdherence_Score_Peds { get; set; }
	}
}
