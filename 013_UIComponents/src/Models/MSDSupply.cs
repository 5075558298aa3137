/*
 * Describes one catalogue supply: its order and code, each with an old or new variant, its form
 * and dispensing units, and flags marking retired, ARV, cotrimoxazole and long-form items.
 */
namespace UIComponents.Models
{
    /// <summary>
    /// One supply of the MSD catalogue (MSDSupplies tab).
    /// </summary>
    public class MSDSupply
    {
        public int? TheOrder { get; set; }
        public int? TheOrderOld { get; set; }
        public int MSDcode { get; set; }
        public int? MSDCodeNew { get; set; }
        public string SupplyDescription { get; set; }
        public string TheForm { get; set; }
        public string UnitOfDispensing { get; set; }
        public string UnitOfIssue { get; set; }
        /// <summary>
        /// Kept as text, so the count of dispense units per issue unit is not parsed or checked
        /// here.
        /// </summary>
        public string DispenseUnitsPerUnitOfIssue { get; set; }
        public bool NoLongerInUse { get; set; }
        public bool ARV { get; set; }
        public bool Cotrimoxazole { get; set; }
        public bool LongForm { get; set; }
    }
}
