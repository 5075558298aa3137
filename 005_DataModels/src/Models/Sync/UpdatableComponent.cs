/*
 * Entity for a component that receives updates, with a unique Name and a seed list of the two
 * components the product knows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace DataModels.Models.Sync
{
    /// <summary>
    /// A part of the product that receives updates: the DAC application or the analytics file.
    /// </summary>
    [DataContract]
    public class UpdatableComponent : IdentityModelBase
    {
        /// <summary>
        /// These are the Name values of the seed rows. The unique index on Name lets each be stored
        /// only once.
        /// </summary>
        public const string COMPONENT_DAC = "COMPONENT_DAC";
        public const string COMPONENT_ANALYTICS = "COMPONENT_ANALYTICS";

        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_PARAGRAPH), Index(IsUnique = true)]
        public string Name { get; set; }

        [DataMember, Required, StringLength(ModelBase.STRING_LENGTH_MODERATE)]
        public string Description { get; set; }

        /// <summary>
        /// Builds new unsaved instances on every call, so no two callers share objects. Only Name
        /// and Description are set.
        /// </summary>
        public static UpdatableComponent[] GetKnownUpdatableComponents()
        {
            return new UpdatableComponent[]
            {
                new UpdatableComponent { Name = COMPONENT_DAC, Description = "DAC application" },
                new UpdatableComponent { Name = COMPONENT_ANALYTICS, Description = "Analytics file" }
            };
        }
    }
}
