namespace UIComponents.Models
{
    /// <summary>
    /// An Access data file shown by name.
    /// </summary>
    public class MSAccessFileInfo
    {
        public string FileName { get; set; }
    }
}
