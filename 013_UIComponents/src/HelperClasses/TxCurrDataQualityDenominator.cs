/*
 * A plain data holder pairing nation, partner, region and council text and a period id with an
 * integer TX_CURR_DataQuality_Denom value.
 */
namespace UIComponents.HelperClasses
{
    public class TxCurrDataQualityDenominator
    {
        public string Nation { get; set; }
        public string Partner { get; set; }
        public string Region { get; set; }
        public string Council { get; set; }
        public int PeriodId { get; set; }
        public int TX_CURR_DataQuality_Denom { get; set; }
    }
}
