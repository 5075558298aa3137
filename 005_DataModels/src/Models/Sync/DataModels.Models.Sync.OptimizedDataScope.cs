/*
 * Data-scope lookup entity whose string constants name six scope codes, such as nation, region and
 * facility.
 */
namespace DataModels.Models.Sync
{
	public class OptimizedDataScope : UniqueNameDescriptionBasedModel
	{
		public const string SCOPE_NATION = "SCOPE_NATION";
		public const string SCOPE_PARTNER = "SCOPE_PARTNER";
		public const string SCOPE_REGION = "SCOPE_REGION";
		public const string SCOPE_COUNCIL = "SCOPE_COUNCIL";
		public const string SCOPE_FACILITY = "SCOPE_FACILITY";
		public const string SCOPE_NATION_PARTNERS = "SCOPE_NATION_PARTNERS";
	}
}
