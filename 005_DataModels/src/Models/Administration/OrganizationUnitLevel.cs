using System.Runtime.Serialization;

namespace DataModels.Models.Administration
{
    /// <summary>
    /// A level of the organisation unit tree: NATION, Zone, Region, District, Council, Ward, Village/Street, Facility.
    /// </summary>
    [DataContract]
    public class OrganizationUnitLevel : UniqueNameBasedModel
    {
    }
}
