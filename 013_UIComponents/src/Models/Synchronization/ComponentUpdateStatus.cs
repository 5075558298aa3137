/*
 * Holds the update status of one component, built from a component update record. The class is
 * marked obsolete with the error flag, so any reference to it from other code fails to compile.
 */
using DataModels.Models.Sync;

namespace UIComponents.Models.Synchronization
{
    [System.Obsolete("This method will be completely removed in the future versions",true)]
    public class ComponentUpdateStatus
    {
        /// <summary>
        /// Names the two components that TargetComponent can be compared against.
        /// </summary>
        public const string COMPONENT_DAC = "COMPONENT_DAC";
        public const string COMPONENT_ANALYTICS = "COMPONENT_ANALYTICS";
        public string TargetComponent { get; set; }
        public bool IsRecommended { get; set; }
        public bool IsMandatory { get; set; }
        public bool RequiresFreshInstallation { get; set; }
        public string Version { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// TargetComponent comes from the nested UpdatableComponent's Name, so that member must be
        /// non-null as well as componentUpdate. The other four values are copied directly.
        /// </summary>
        public static ComponentUpdateStatus Create(ComponentUpdate componentUpdate)
        {
            return new ComponentUpdateStatus()
            {
                TargetComponent = componentUpdate.UpdatableComponent.Name,
                Description = componentUpdate.Description,
                IsMandatory = componentUpdate.IsMandatory,
                RequiresFreshInstallation = componentUpdate.RequiresFreshInstallation,
                Version = componentUpdate.Version
            };
        }
    }
}
