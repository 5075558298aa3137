namespace UIComponents.HelperClasses.Analytics
{
    /// <summary>
    /// One queued conversion: a JSON file in a request folder naming the Access file and its
    /// facility. PhysicalFilePath is the request file itself, set when it is read.
    /// </summary>
    public class FacilityConverterRequest
    {
        public string FileLocation { get; set; }
        public string FacilityName { get; set; }
        public string PhysicalFilePath { get; set; }
    }
}
