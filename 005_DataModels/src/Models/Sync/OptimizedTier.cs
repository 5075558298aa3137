/*
 * Named model listing tier codes as constants, TIER_1 to TIER_5 plus TIER_ALL, each value equal to
 * its constant's name.
 */
namespace DataModels.Models.Sync
{
    public class OptimizedTier : UniqueNameDescriptionBasedModel
    {

        public const string TIER_ALL = "TIER_ALL";
        public const string TIER_1 = "TIER_1";
        public const string TIER_2 = "TIER_2";
        public const string TIER_3 = "TIER_3";
        public const string TIER_4 = "TIER_4";
        public const string TIER_5 = "TIER_5";
      
    
    }
}
