using DataModels.Models.Reporting;

namespace UIComponents.Models
{
    /// <summary>
    /// A dataset uploaded to the remote server, known there by its identifier until it is
    /// downloaded.
    /// </summary>
    public class RemoteDataset : Dataset
    {
        public string RemoteIdentifier { get; set; }

        public static RemoteDataset Create(UploadedDataset uploadedDataset)
        {
            var facility = uploadedDataset.Facility;
            return new RemoteDataset
            {
                RemoteIdentifier = uploadedDataset.Id.ToString(),
                Name = uploadedDataset.OriginalFilename,
                FacilityName = facility.FacilityName,
                QualifiedName = facility.FacilityName + " - " + facility.FacilityNumber
            };
        }
    }
}
