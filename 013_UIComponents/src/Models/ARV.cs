namespace UIComponents.Models
{
    /// <summary>
    /// One ARV code of the query library (ARVCodes tab).
    /// </summary>
    public class ARV
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Combination { get; set; }
        public string Category { get; set; }
    }
}
