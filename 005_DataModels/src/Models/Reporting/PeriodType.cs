/*
 * Defines ten period granularity names, from seconds up to years, as string constants on a
 * [DataContract] model derived from UniqueNameBasedModel. Because they are const, their values are
 * copied into calling code at compile time, so changing one requires callers to be rebuilt.
 */
using DataModels.Models;
using System.Runtime.Serialization;

namespace DataModels.Models.Reporting
{
    [DataContract]
    public class PeriodType : UniqueNameBasedModel
    {
        public const string SECONDLY = "SECONDLY";
        public const string MINUTELY = "MINUTELY";
        public const string HOURLY = "HOURLY";
        public const string DAILY = "DAILY";
        public const string WEEKLY = "WEEKLY";
        public const string MONTHLY = "MONTHLY";
        public const string QUARTERLY = "QUARTERLY";
        public const string SIXMONTHLY = "SIXMONTHLY";
        public const string NINEMONTHLY = "NINEMONTHLY";
        public const string YEARLY = "YEARLY";
    }
}
