namespace UIComponents.Models
{
    /// <summary>
    /// A facility's authentication key, as kept in FacilityAuthTokens.json.
    /// </summary>
    public class FacilityTELBEZO2Token
    {
        public string FacilityName { get; set; }
        public string FacilityHFR { get; set; }
        public string AuthKey { get; set; }
    }
}
