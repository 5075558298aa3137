/*
 * Declares six named indicator values as an enum, with no other logic.
 */
using Analytics.Service.Models;
using UIComponents;
using UIComponents.Models;

namespace Analytics.Service.Models
{
    public enum IndicatorEnum
    {
        TX_CURR_30, TX_CURR_0, TX_CURR_90, CURR_Peds_0, CURR_Peds_30, CURR_Peds_90
    }
}
