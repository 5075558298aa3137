/*
 * Records, with one bool each, which of eleven monthly-report sections are chosen. It also counts
 * the chosen sections and offers two ready-made selections: a default starting set and one with
 * every section turned on.
 */
using System.Linq;

namespace UIComponents.Models
{
    /// <summary>
    /// The sections of the monthly report to fill in.
    /// </summary>
    public class MonthlyReportingAutomationSection
    {
        /// <summary>
        /// Each flag defaults to false, so a plain new instance has no section chosen and a
        /// SelectedSectionCount of 0.
        /// </summary>
        public bool FacilityIdentification { get; set; }
        public bool TreatmentInitiation { get; set; }
        public bool ActiveARTClients { get; set; }
        public bool ClientMovementAndExit { get; set; }
        public bool PrescriptionStrategy { get; set; }
        public bool RetentionInformation { get; set; }
        public bool ViralLoadInformation { get; set; }
        public bool TurnaroundTimeInformation { get; set; }
        public bool PMTCT_EIDInformation { get; set; }
        public bool TBIPTInformation { get; set; }
        public bool LinkageCaseManagementInformation { get; set; }

        /// <summary>
        /// Number of sections selected.
        /// </summary>
        public int SelectedSectionCount
        {
            get
            {
                // Puts the eleven flags in an array and counts the true ones. A new section
                // property must be added here as well, or it is never counted; for example, the
                // default selection gives 8.
                return new[] { FacilityIdentification, TreatmentInitiation, ActiveARTClients, ClientMovementAndExit, PrescriptionStrategy, RetentionInformation,
                    ViralLoadInformation, TurnaroundTimeInformation, PMTCT_EIDInformation, TBIPTInformation, LinkageCaseManagementInformation }.Count(s => s);
            }
        }

        /// <summary>
        /// The sections the monthly reporting window starts with.
        /// </summary>
        public static MonthlyReportingAutomationSection GetDefaultSections()
        {
            // Three sections start off (RetentionInformation, TurnaroundTimeInformation and
            // PMTCT_EIDInformation), and the other eight start on.
            return new MonthlyReportingAutomationSection
            {
                FacilityIdentification = true,
                TreatmentInitiation = true,
                ActiveARTClients = true,
                ClientMovementAndExit = true,
                PrescriptionStrategy = true,
                RetentionInformation = false,
                ViralLoadInformation = true,
                TurnaroundTimeInformation = false,
                PMTCT_EIDInformation = false,
                TBIPTInformation = true,
                LinkageCaseManagementInformation = true
            };
        }

        /// <summary>
        /// Turns on all eleven sections, so SelectedSectionCount gives 11. Like the count, this
        /// list must name any section added later.
        /// </summary>
        public static MonthlyReportingAutomationSection GetEverySection()
        {
            return new MonthlyReportingAutomationSection
            {
                FacilityIdentification = true,
                TreatmentInitiation = true,
                ActiveARTClients = true,
                ClientMovementAndExit = true,
                PrescriptionStrategy = true,
                RetentionInformation = true,
                ViralLoadInformation = true,
                TurnaroundTimeInformation = true,
                PMTCT_EIDInformation = true,
                TBIPTInformation = true,
                LinkageCaseManagementInformation = true
            };
        }
    }
}
