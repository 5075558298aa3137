/*
 * Plain data holder with no logic, pairing an integer ARVcode with its name, description, V2Code
 * and RegimenType.
 */
namespace UIComponents.Models
{
    public class ARVFixedDoseCombination
    {
        public int ARVcode { get; set; }

        public string ARVName { get; set; }

        public string ARVDescription { get; set; }
        public string V2Code { get; set; }
        public string RegimenType { get; set; }
    }
}
