/*
 * Turns file-update records from the sync data model into flat UI descriptions, either one at a
 * time or as a list. Each property copies one field of the record.
 */
using System.Collections.Generic;
using DataModels.Models.Sync;

namespace UIComponents.Models.Synchronization
{
    public class ComponentUpdateDescription
    {
        public string Version { get; set; }
        public string Filename { get; set; }
        public string ResourceId { get; set; }
        public long FileSize { get; set; }
        public string Destination { get; set; }
        public string QualifiedName { get; set; }

        /// <summary>
        /// Copies the six fields one-to-one; a null fileUpdate throws because its members are read
        /// directly.
        /// </summary>
        public static ComponentUpdateDescription Create(FileUpdate fileUpdate)
        {
            return new ComponentUpdateDescription()
            {
                Destination = fileUpdate.Destination,
                Filename = fileUpdate.Name,
                FileSize = fileUpdate.Size,
                QualifiedName = fileUpdate.QualifiedName,
                ResourceId = fileUpdate.ResourceId,
                Version = fileUpdate.Version,
            };
        }
        /// <summary>
        /// Keeps the input order, and returns an empty list when the sequence is empty. Each item
        /// goes through Create.
        /// </summary>
        public static List<ComponentUpdateDescription> CreateDescriptions(IEnumerable<FileUpdate> fileUpdates)
        {
            List<ComponentUpdateDescription> descriptions = new List<ComponentUpdateDescription>();
            foreach (var fileUpdate in fileUpdates)
            {
                var description = Create(fileUpdate);
                descriptions.Add(description);
            }
            return descriptions;
        }
    }
}
