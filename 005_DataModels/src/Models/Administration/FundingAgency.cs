using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// A funding agency (USAID, HHS/CDC...) behind implementing partners.
    /// </summary>
    [DataContract]
    public class FundingAgency : UniqueNameBasedModel
    {
    }
}
