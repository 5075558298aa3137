/*
 * Age-group lookup entity, with string constants for two age-group codes.
 */
namespace DataModels.Models.Sync
{
	public class OptimizedAgeGroup : UniqueNameDescriptionBasedModel
	{
		public const string AGE_GROUP_ALL = "AGE_GROUP_ALL";
		public const string AGE_GROUP_LT_15 = "AGE_GROUP_LT_15";
	}
}
