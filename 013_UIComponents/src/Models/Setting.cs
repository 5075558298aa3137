namespace UIComponents.Models
{
    /// <summary>
    /// A named value of the query library (Settings tab).
    /// </summary>
    public class Setting
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
