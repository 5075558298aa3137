/*
 * Builds facility performance reports from per-period TaskResultsCQIData rows in two forms. One is
 * a PDF with a header, a three-period score summary, six indicator sections and, for council,
 * region and partner reports, a table of contributing units. The other is an Excel workbook with a
 * partner summary and two indicator sheets. The static Generate…Data methods query one period's
 * latest submission per prioritized facility, with periodOffset choosing a period next to the
 * given one, and fill agency, partner, tier and DATIM values. The batch constructor takes three
 * such lists, latest first, joins them by facility and sums each into one combined datum; the
 * Create methods then render only from those fields. The private static helpers each build one
 * iTextSharp table or fill one EPPlus worksheet and share the padding, width and colour constants
 * declared at the top.
 */
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using CoreComponents.Models;
using iTextSharp.text;
using iTextSharp.text.pdf;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using DataModels.Models.Sync;
using DataModels.Models.Interoperability;
using Color = System.Drawing.Color;

namespace UIComponents.HelperClasses.CQI
{
    /// <summary>
    /// Each instance holds the rows of one report. The constructors set every field and the two
    /// Create methods only read them, so one instance can produce both the PDF and the workbook, in
    /// either order.
    /// </summary>
    [Obsolete("This method will be completely removed in the future versions")]
    public class SitePerformanceReport
    {
        /// <summary>
        /// Cell padding in points for every cell built here. The header tables also copy these
        /// values onto their default cell, so plain AddCell(Phrase) calls get the same spacing as
        /// explicit PdfPCell objects.
        /// </summary>
        private const float
            DEFAULT_TOP_PADDING = 6.0f,
            DEFAULT_BOTTOM_PADDING = 8.0f,
            DEFAULT_LEFT_PADDING = 6.0f;

        /// <summary>
        /// Report kinds passed as reportType. CreateSitePerformanceContents picks a header table
        /// for the first four and a contributing table for kinds 2 to 4. TYPE_SITES_REPORT has no
        /// case in that switch, so a PDF request for it ends in NotImplementedException.
        /// </summary>
        public const int
            TYPE_SITE_REPORT = 1,
            TYPE_COUNCIL_REPORT = 2,
            TYPE_REGION_REPORT = 3,
            TYPE_PARTNER_REPORT = 4,
            TYPE_SITES_REPORT = 5;

        /// <summary>
        /// Printed in red as "VERSION " followed by this text on the first row of every PDF header
        /// table.
        /// </summary>
        private const string
            VERSION = "2.0 Beta";

        /// <summary>
        /// Relative column widths for five-column tables: one label column and four value columns.
        /// With WidthPercentage 100 they act as proportions, so the label gets 28 of the 100 parts.
        /// Any table built from them must receive exactly five cells per row, or the last row stays
        /// incomplete.
        /// </summary>
        private static readonly float[]
            DEFAULT_TABLE_WIDTHS = { 28f, 18f, 18f, 18f, 18f };

        /// <summary>
        /// Cell fills. latestMonthColor marks the most recent period's cell in every score row.
        /// dataQualityScoreColor shades the last column of the contributing tables.
        /// tierGroupingColor shades the tier band rows and the title cell of the council, region
        /// and partner headers.
        /// </summary>
        private static readonly BaseColor
            latestMonthColor = new BaseColor(251, 228, 213),
            dataQualityScoreColor = new BaseColor(255, 242, 204),
            tierGroupingColor = new BaseColor(208, 206, 206),
            headerContentsColor = new BaseColor(255, 242, 204);

        /// <summary>
        /// Font size for table values and header fonts. The table builders also pass it as the
        /// 10-point top and bottom padding of header rows, the same as those parameters' defaults.
        /// </summary>
        private const float
            TABLE_CONTENTS_FONT_SIZE = 10f;

        /// <summary>
        /// Number of blank paragraphs written between PDF blocks; the constructors default it to 2.
        /// </summary>
        private readonly int spacing;

        /// <summary>
        /// Input rows for the latest (data0), previous (data1) and earliest (data2) periods. The
        /// single-facility constructors wrap their datum in a one-item list. The Excel scorecard
        /// reads only data0.
        /// </summary>
        private readonly List<TaskResultsCQIData>
            data0, data1, data2;

        /// <summary>
        /// Per-facility rows that join the three periods by FacilityId. The batch constructor
        /// builds this list; it holds rows only when data0 has at least one entry.
        /// </summary>
        private readonly List<QuartelyData>
            data;

        /// <summary>
        /// Combined datum per period. The batch constructor builds it by adding every row of the
        /// matching list with TaskResultsCQIData's + operator; the single-facility constructor uses
        /// the facility's own row. The PDF header and all score rows read these fields.
        /// </summary>
        private TaskResultsCQIData
            datum0, datum1, datum2;

        /// <summary>
        /// Period of each list, taken from its first row. A null period0 makes
        /// CreateSitePerformanceContents return null, and CreateSiteScorecardContents needs period0
        /// to be set.
        /// </summary>
        private Period
            period0, period1, period2;

        /// <summary>
        /// Font for indicator values in the performing-area tables: Helvetica at the constructor's
        /// valueFontSize.
        /// </summary>
        private readonly Font
            valueFont;
        /// <summary>
        /// One of the TYPE_ constants. It selects both the header table and the contributing table.
        /// </summary>
        private readonly int 
            reportType;

        /// <summary>
        /// Set by the fixed site report's constructor: the PDF keeps only its first maxPages pages.
        /// 0, as the other constructors leave it, keeps every page.
        /// </summary>
        private readonly int maxPages;

        #region Constructor for Initial Version
        /// <summary>
        /// Single-facility entry point. The chained call passes null lists, so it skips the
        /// aggregation and leaves the per-facility data list empty. Only the site report's code
        /// path works without its rows.
        /// </summary>
        public SitePerformanceReport(
            int reportType,
            TaskResultsCQIData datum0,
            TaskResultsCQIData datum1,
            TaskResultsCQIData datum2,
            int spacing = 2,
            float valueFontSize = TABLE_CONTENTS_FONT_SIZE) : this(reportType, (List<TaskResultsCQIData>)null, null, null, spacing, valueFontSize)
        {
            // The chained constructor has already set reportType, spacing and valueFont and left
            // these fields null. The lists are replaced here so that code reading data0 sees this
            // facility. A null datum still becomes a one-item list that holds null.
            data0 = new List<TaskResultsCQIData> { datum0 };
            data1 = new List<TaskResultsCQIData> { datum1 };
            data2 = new List<TaskResultsCQIData> { datum2 };

            // Assigned directly instead of summed, so the combined datum is the facility's own row
            // object.
            this.datum0 = datum0;
            this.datum1 = datum1;
            this.datum2 = datum2;

            // The null-conditionals let a missing earlier period leave its period null. A null
            // datum0 leaves period0 null, and the PDF method then returns null.
            period0 = datum0?.Period;
            period1 = datum1?.Period;
            period2 = datum2?.Period;
        }
        #endregion

        #region Constructor for Fixed Site Report
        /// <summary>
        /// FixedSiteReportGenerator's entry point: the site report of one facility (one item), on at
        /// most maxPages pages.
        /// </summary>
        public SitePerformanceReport(
            int itemsPerPage,
            TaskResultsCQIData currentPeriodData,
            TaskResultsCQIData previousPeriodData,
            TaskResultsCQIData previousPeriodData2,
            int maxPages) : this(TYPE_SITE_REPORT, currentPeriodData, previousPeriodData, previousPeriodData2)
        {
            this.maxPages = maxPages;
        }
        #endregion

        #region Constructor for Batch Version
        /// <summary>
        /// Joins three period lists for multi-facility reports. Each list is optional: null or
        /// empty leaves its period and combined datum null. The per-facility rows are keyed on
        /// data0, so a facility found only in data1 or data2 adds to datum1 or datum2 but gets no
        /// row in data.
        /// </summary>
        public SitePerformanceReport(
            int reportType,
            List<TaskResultsCQIData> data0, 
            List<TaskResultsCQIData> data1,
            List<TaskResultsCQIData> data2,
            int spacing = 2,
            float valueFontSize = TABLE_CONTENTS_FONT_SIZE)
        {
            this.reportType = reportType;
            this.data0 = data0;
            this.data1 = data1;
            this.data2 = data2;
            this.spacing = spacing;

            valueFont = FontFactory.GetFont(FontFactory.HELVETICA);
            valueFont.Size = valueFontSize;

            // Created even when data0 is empty, so the header methods get a Count of 0 rather than
            // a null reference.
            data = new List<QuartelyData>();
            if (data0 != null && data0.Count > 0)
            {
                // The period is read from the first row only. A row with another period is still
                // summed in but does not change the label.
                period0 = data0.First().Period;
                foreach (var datum in data0)
                {
                    // datum0 starts null, so the first step combines null with the first row
                    // through the type's operator, and the result accumulates across the loop.
                    // Example: three facilities a, b and c give ((null + a) + b) + c.
                    this.datum0 += datum;
                    // One QuartelyData is created per data0 row. Two data0 rows with the same
                    // FacilityId therefore give two entries, and the SingleOrDefault lookups below
                    // then throw InvalidOperationException for that facility.
                    QuartelyData q = new QuartelyData
                    {
                        Data0 = datum
                    };
                    data.Add(q);
                }
            }
            if (data1 != null && data1.Count > 0)
            {
                period1 = data1.First().Period;
                foreach (var datum in data1)
                {
                    this.datum1 += datum;
                    // Attaches the previous-period row to the facility's entry. Example: data0 has
                    // facilities 7 and 9, and data1 has 9 and 12. The entry for 9 gets Data1,
                    // entry 7 keeps Data1 null, and 12 only feeds datum1.
                    QuartelyData qdatum = data.SingleOrDefault(i => i.Data0 != null && i.Data0.FacilityId == datum.FacilityId);
                    if (qdatum != null)
                        qdatum.Data1 = datum;
                }
            }
            if (data2 != null && data2.Count > 0)
            {
                period2 = data2.First().Period;
                foreach (var datum in data2)
                {
                    // The same join for the earliest period. Entries without a match keep Data2
                    // null, and the contributing tables pass that null on to PerformanceData
                    // unchanged.
                    this.datum2 += datum;
                    QuartelyData qdatum = data.SingleOrDefault(i => i.Data0 != null && i.Data0.FacilityId == datum.FacilityId);
                    if (qdatum != null)
                        qdatum.Data2 = datum;
                }
            }
        }
        #endregion

        #region Tables In Site Report
        /// <summary>
        /// Builds the site header. It is a two-column table whose cells fill left to right, so
        /// after the two full-width rows each AddCell(phrase) fills the next half-row. Facility and
        /// its Region and Council are read without null checks and must be loaded. Tier, period and
        /// metadata fall back to empty text.
        /// </summary>
        private static PdfPTable CreateSiteReportHeaderTable(TaskResultsCQIData data, string version)
        {
            PdfPTable headerTable = new PdfPTable(2);
            // Keeps the default cell's fixed leading and sets the multiplier to 1, so line height
            // follows the font. Every explicit cell below copies this leading.
            headerTable.DefaultCell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            headerTable.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            headerTable.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            // Two equal relative widths. WidthPercentage 100 then spreads the table across the
            // page width.
            headerTable.SetTotalWidth(new float[] { 50, 50 });
            headerTable.WidthPercentage = 100;

            // For Report Details
            Font headerLabelFont = FontFactory.GetFont(FontFactory.HELVETICA);
            Font headerValueFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);

            Font versionTextFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            versionTextFont.Color = BaseColor.Red;

            // The version line is centered, borderless and spans both columns.
            Phrase phrase = new Phrase("VERSION " + version, versionTextFont);
            PdfPCell cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            // Each field is a regular Helvetica label followed by its value in bold, combined into
            // one phrase per cell.
            phrase = new Phrase();
            phrase.Add(new Phrase("Site Name: ", headerLabelFont));
            phrase.Add(new Phrase(data.Facility.FullName, headerValueFont));
            // The site name spans both columns; the remaining fields go two per row through the
            // default cell.
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("MOH_ID: ", headerLabelFont));
            phrase.Add(new Phrase(data.Facility.FacilityNumber, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("DATIM_ID: ", headerLabelFont));
            phrase.Add(new Phrase(data.DatimUid, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", headerLabelFont));
            phrase.Add(new Phrase(data.Agency, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner: ", headerLabelFont));
            phrase.Add(new Phrase(data.Partner, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Region: ", headerLabelFont));
            phrase.Add(new Phrase(data.Facility.Region.Name, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Council: ", headerLabelFont));
            phrase.Add(new Phrase(data.Facility.Council.Name, headerValueFont));
            headerTable.AddCell(phrase);

            // Tier is nullable. A null tier prints an empty value rather than failing.
            string tier = string.Empty;
            if (data.Tier.HasValue)
                tier = data.Tier.ToString();
            phrase = new Phrase();
            phrase.Add(new Phrase("Tier: ", headerLabelFont));
            phrase.Add(new Phrase(tier, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", headerValueFont));
            headerTable.AddCell(phrase);

            // TaskResultsMetadata may be null; both version fields then show empty text.
            var telbezo2Version = string.Empty;
            if (data.TaskResultsMetadata != null)
                telbezo2Version = data.TaskResultsMetadata.TELBEZO2Version;
            phrase = new Phrase();
            phrase.Add(new Phrase("TELBEZO2 Version: ", headerLabelFont));
            phrase.Add(new Phrase(telbezo2Version, headerValueFont));
            headerTable.AddCell(phrase);

            var dacVersion = string.Empty;
            if (data.TaskResultsMetadata != null)
                dacVersion = data.TaskResultsMetadata.DACVersion;
            phrase = new Phrase();
            phrase.Add(new Phrase("TELBEZO Analytics Version: ", headerLabelFont));
            phrase.Add(new Phrase(dacVersion, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Date Generated: ", headerLabelFont));
            // Dates use yyyy-MM-dd composite formatting. If the value is null, the composite
            // format writes an empty string.
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateGenerated), headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Date Received: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateReceived), headerValueFont));
            headerTable.AddCell(phrase);

            return headerTable;
        }
        #endregion

        #region Tables In Council Report
        /// <summary>
        /// This overload is marked obsolete with error set to true, so any call to it fails to
        /// compile. CreateSitePerformanceContents calls the four-argument overload below. This one
        /// prints council, region and agency rows without tier counts.
        /// </summary>
        [Obsolete("NA", true)]
        private static PdfPTable CreateCouncilReportHeaderTable(TaskResultsCQIData data, string version, int reportingSites)
        {
            PdfPTable headerTable = new PdfPTable(2);
            headerTable.DefaultCell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            headerTable.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            headerTable.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            headerTable.SetTotalWidth(new float[] { 50, 50 });
            headerTable.WidthPercentage = 100;

            // For Report Details
            Font headerLabelFont = FontFactory.GetFont(FontFactory.HELVETICA);
            Font headerValueFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);

            Font versionTextFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            versionTextFont.Color = BaseColor.Red;

            Phrase phrase = new Phrase("VERSION " + version, versionTextFont);
            PdfPCell cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Council Name: ", headerLabelFont));
            // Prefers the datum's own Council text and falls back to the loaded facility's council
            // name when that text is blank.
            var value = data.Council;
            if (string.IsNullOrWhiteSpace(value))
                value = data.Facility?.Council?.Name;
            phrase.Add(new Phrase(value, headerValueFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("DATIM_ID: ", headerLabelFont));
            phrase.Add(new Phrase(data.DatimUid, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", headerLabelFont));
            phrase.Add(new Phrase(data.Agency, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner: ", headerLabelFont));
            phrase.Add(new Phrase(data.Partner, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Region: ", headerLabelFont));
            var regionValue = data.Region;
            if (string.IsNullOrWhiteSpace(regionValue))
                regionValue = data.Facility?.Region?.Name;
            phrase.Add(new Phrase(regionValue, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Council: ", headerLabelFont));
            phrase.Add(new Phrase(value, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", headerValueFont));
            headerTable.AddCell(phrase);

            return headerTable;
        }

        /// <summary>
        /// Council header for council reports. tierPrioritizations must not be null, since the
        /// foreach walks it; it supplies the per-tier denominators. The numerators come from the
        /// combined datum's Tier1 to Tier4 values, with 0 used when a value is null.
        /// </summary>
        private static PdfPTable CreateCouncilReportHeaderTable(TaskResultsCQIData data, string version, int reportingSites, List<OrganizationUnitTier> tierPrioritizations)
        {
            PdfPTable headerTable = new PdfPTable(2);
            headerTable.DefaultCell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            headerTable.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            headerTable.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            headerTable.SetTotalWidth(new float[] { 50, 50 });
            headerTable.WidthPercentage = 100;

            // For Report Details
            Font headerLabelFont = FontFactory.GetFont(FontFactory.HELVETICA);
            Font headerValueFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);

            Font versionTextFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            versionTextFont.Color = BaseColor.Red;

            // Sums prioritized facility counts per tier. total includes every entry, tier 5 and
            // any other tier value too, so Facilities Reporting can exceed the sum of the four
            // tier lines. Example: counts of 3 for tier 1, 5 for tier 2 and 2 for tier 5 give
            // total 10, with only 8 appearing on tier lines.
            int tier1 = 0, tier2 = 0, tier3 = 0, tier4 = 0, tier5 = 0, total = 0;

            foreach (var tp in tierPrioritizations)
            {
                if (tp.Tier == 1)
                    tier1 += tp.Count;
                else if (tp.Tier == 2)
                    tier2 += tp.Count;
                else if (tp.Tier == 3)
                    tier3 += tp.Count;
                else if (tp.Tier == 4)
                    tier4 += tp.Count;
                else if (tp.Tier == 5)
                    tier5 += tp.Count;
                total += tp.Count;
            }

            Phrase phrase = new Phrase("VERSION " + version, versionTextFont);
            PdfPCell cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Council Name: ", headerLabelFont));
            string value = data.Council;
            if (string.IsNullOrWhiteSpace(value))
                value = data.Facility?.Council?.Name;

            // The title cell reads "Council (Region)" when a region name is found, and the council
            // alone when the region is blank. A null council with a region gives " (Region)",
            // because string concatenation treats null as empty.
            string regionValue = data.Region;
            if (string.IsNullOrWhiteSpace(regionValue))
                regionValue = data.Facility?.Region?.Name;
            if (!string.IsNullOrWhiteSpace(regionValue))
                value = value + " (" + regionValue + ")";

            phrase.Add(new Phrase(value, headerValueFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                BackgroundColor = tierGroupingColor
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", headerLabelFont));
            phrase.Add(new Phrase(data.Agency, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner: ", headerLabelFont));
            phrase.Add(new Phrase(data.Partner, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Facilities Reporting: ", headerLabelFont));
            // reportingSites is data.Count from the caller: the number of facilities with a
            // latest-period row. total is every prioritized facility counted above. Example: 14
            // rows against a total of 20 print "14/20".
            phrase.Add(new Phrase($"{reportingSites}/{total}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 1 Facilities Reporting: ", headerLabelFont));
            // GetValueOrDefault turns a missing tier numerator into 0, so a tier without reporting
            // data prints "0/n".
            phrase.Add(new Phrase($"{data.Tier1.GetValueOrDefault()}/{tier1}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 2 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier2.GetValueOrDefault()}/{tier2}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 3 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier3.GetValueOrDefault()}/{tier3}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 4 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier4.GetValueOrDefault()}/{tier4}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Generated: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateGenerated), headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Received: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateReceived), headerValueFont));
            headerTable.AddCell(phrase);

            return headerTable;
        }
        #endregion

        #region Tables In Region Report
        /// <summary>
        /// Same layout as the council header, with the region as the title. tierPrioritizations
        /// must not be null.
        /// </summary>
        private static PdfPTable CreateRegionReportHeaderTable(TaskResultsCQIData data, string version, int reportingSites, List<OrganizationUnitTier> tierPrioritizations)
        {
            PdfPTable headerTable = new PdfPTable(2);
            headerTable.DefaultCell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            headerTable.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            headerTable.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            headerTable.SetTotalWidth(new float[] { 50, 50 });
            headerTable.WidthPercentage = 100;

            // For Report Details
            Font headerLabelFont = FontFactory.GetFont(FontFactory.HELVETICA);
            Font headerValueFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);

            Font versionTextFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            versionTextFont.Color = BaseColor.Red;

            // Same tier bucketing as in the council header; total counts every entry, including
            // tier 5.
            int tier1 = 0, tier2 = 0, tier3 = 0, tier4 = 0, tier5 = 0, total = 0;

            foreach (var tp in tierPrioritizations)
            {
                if (tp.Tier == 1)
                    tier1 += tp.Count;
                else if (tp.Tier == 2)
                    tier2 += tp.Count;
                else if (tp.Tier == 3)
                    tier3 += tp.Count;
                else if (tp.Tier == 4)
                    tier4 += tp.Count;
                else if (tp.Tier == 5)
                    tier5 += tp.Count;
                total += tp.Count;
            }

            Phrase phrase = new Phrase("VERSION " + version, versionTextFont);
            PdfPCell cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Region Name: ", headerLabelFont));
            // The region text falls back to the facility's region when blank; no parent name is
            // added to the title.
            string value = data.Region;
            if (string.IsNullOrWhiteSpace(value))
                value = data?.Facility?.Region?.Name;
            phrase.Add(new Phrase(value, headerValueFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                BackgroundColor = tierGroupingColor
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", headerLabelFont));
            phrase.Add(new Phrase(data.Agency, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner: ", headerLabelFont));
            phrase.Add(new Phrase(data?.Partner, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{reportingSites}/{total}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 1 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier1.GetValueOrDefault()}/{tier1}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 2 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier2.GetValueOrDefault()}/{tier2}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 3 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier3.GetValueOrDefault()}/{tier3}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 4 Facilities Reporting: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Tier4.GetValueOrDefault()}/{tier4}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Generated: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateGenerated), headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Received: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateReceived), headerValueFont));
            headerTable.AddCell(phrase);

            return headerTable;
        }
        #endregion

        #region Tables In Partner Report
        /// <summary>
        /// Partner header. Besides the tier denominators, it needs the per-facility rows to list
        /// regions, and it adds a percentage after each fraction.
        /// </summary>
        private static PdfPTable CreatePartnerReportHeaderTable(TaskResultsCQIData data, string version, int reportingSites, List<OrganizationUnitTier> tierPrioritizations, List<QuartelyData> quartelyDatas)
        {
            PdfPTable headerTable = new PdfPTable(2);
            headerTable.DefaultCell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            headerTable.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            headerTable.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            headerTable.SetTotalWidth(new float[] { 50, 50 });
            headerTable.WidthPercentage = 100;

            // For Report Details
            Font headerLabelFont = FontFactory.GetFont(FontFactory.HELVETICA);
            Font headerValueFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);

            Font versionTextFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            versionTextFont.Color = BaseColor.Red;

            int tier1 = 0, tier2 = 0, tier3 = 0, tier4 = 0, tier5 = 0, total = 0;

            foreach (var tp in tierPrioritizations)
            {
                if (tp.Tier == 1)
                    tier1 += tp.Count;
                else if (tp.Tier == 2)
                    tier2 += tp.Count;
                else if (tp.Tier == 3)
                    tier3 += tp.Count;
                else if (tp.Tier == 4)
                    tier4 += tp.Count;
                else if (tp.Tier == 5)
                    tier5 += tp.Count;
                total += tp.Count;
            }

            Phrase phrase = new Phrase("VERSION " + version, versionTextFont);
            PdfPCell cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = 0
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner Name: ", headerLabelFont));
            var value = data.Partner;
            phrase.Add(new Phrase(value, headerValueFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                BackgroundColor = tierGroupingColor
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", headerLabelFont));
            phrase.Add(new Phrase(data.Agency, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Regions: ", headerLabelFont));

            // Distinct region names of the latest-period facilities, sorted. GroupBy keeps the
            // order in which keys first appear, so applying it after OrderBy leaves the groups
            // alphabetical. Each Data0 must have Facility and Region loaded. Example: facilities
            // in regions B, A and B give "A, B".
            var regions = quartelyDatas.OrderBy(d => d.Data0.Facility.Region.Name).Select(d => d.Data0.Facility.Region.Name).GroupBy(st => st).ToList();
            var sb = new System.Text.StringBuilder();
            for (var i = 0; i < regions.Count; i++)
            {
                var r = regions[i];
                sb.Append(r.Key);
                if (i + 1 < regions.Count) sb.Append(", ");
            }
            var region = sb.ToString();
            phrase.Add(new Phrase(region, headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Facilities Reporting: ", headerLabelFont));
            // Double division, so a zero total gives NaN or infinity instead of throwing, and P0
            // prints that value. Example: 12 of 16 gives 0.75, shown as 12/16 with 75 percent.
            var percentage = ((reportingSites * 1.0) / total);
            phrase.Add(new Phrase($"{reportingSites}/{total} ({percentage:P0})", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", headerLabelFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 1 Facilities Reporting: ", headerLabelFont));
            // Per-tier share. When no facility of a tier is prioritized, the denominator is 0 and
            // the same NaN or infinity result applies.
            percentage = ((data.Tier1.GetValueOrDefault() * 1.0) / tier1);
            phrase.Add(new Phrase($"{data.Tier1.GetValueOrDefault()}/{tier1} ({percentage:P0})", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 2 Facilities Reporting: ", headerLabelFont));
            percentage = ((data.Tier2.GetValueOrDefault() * 1.0) / tier2);
            phrase.Add(new Phrase($"{data.Tier2.GetValueOrDefault()}/{tier2} ({percentage:P0})", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 3 Facilities Reporting: ", headerLabelFont));
            percentage = ((data.Tier3.GetValueOrDefault() * 1.0) / tier3);
            phrase.Add(new Phrase($"{data.Tier3.GetValueOrDefault()}/{tier3} ({percentage:P0})", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 4 Facilities Reporting: ", headerLabelFont));
            percentage = ((data.Tier4.GetValueOrDefault() * 1.0) / tier4);
            phrase.Add(new Phrase($"{data.Tier4.GetValueOrDefault()}/{tier4} ({percentage:P0})", headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Generated: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateGenerated), headerValueFont));
            headerTable.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Received: ", headerLabelFont));
            phrase.Add(new Phrase(string.Format("{0:yyyy-MM-dd}", data.DateReceived), headerValueFont));
            headerTable.AddCell(phrase);

            return headerTable;
        }
        #endregion

        #region Score Summary Table
        /// <summary>
        /// Two-column summary for one PerformanceData. The overall score appears in red across the
        /// top, then data quality and service delivery side by side, each as a percentage with its
        /// numerator and denominator.
        /// </summary>
        private static PdfPTable CreateScoreSummaryTable(PerformanceData data)
        {
            PdfPTable headerTable = new PdfPTable(2);
            headerTable.DefaultCell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            headerTable.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            headerTable.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            headerTable.SetTotalWidth(new float[] { 50, 50 });
            headerTable.WidthPercentage = 100;

            // For Report Details
            Font headerLabelFont = FontFactory.GetFont(FontFactory.HELVETICA);

            Font valueTextFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            valueTextFont.Color = BaseColor.Red;

            Phrase phrase = new Phrase(string.Format("Overall Score: {0:P0} ({1}/{2})",
                data.Score, data.ScoreNum, data.ScoreDenom),
                valueTextFont);
            PdfPCell cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase(string.Format("Data Quality Score {0:P0} ({1}/{2})",
                data.DataQualityScore, data.DataQualityScoreNum, data.DataQualityScoreDenom),
                headerLabelFont));
            cell = new PdfPCell(phrase)
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase(
                string.Format("Service Delivery Score {0:P0} ({1}/{2})",
                data.ServiceDeliveryScore, data.ServiceDeliveryScoreNum, data.ServiceDeliveryScoreDenom),
                headerLabelFont));
            cell = new PdfPCell(phrase)
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
            };
            cell.SetLeading(headerTable.DefaultCell.Leading, 1f);
            headerTable.AddCell(cell);

            return headerTable;
        }

        /// <summary>
        /// Three-period score table. data must hold at least three entries in latest-first order,
        /// since the headers read indexes 0 to 2; an earlier period without data has an empty
        /// header. In simple mode the last column shows the maximum possible count. Otherwise it
        /// repeats the best period's score.
        /// </summary>
        private static PdfPTable CreateScoreSummaryTable(List<PerformanceData> data, bool simple = true)
        {
            // The arrays are sized from data.Count. Each row writes one cell per entry plus a
            // label and a last cell, so only three entries fill the five-column table exactly.
            int size = data.Count;
            double[]
                scoreTotal = new double[size],
                scoreDataQualityTotal = new double[size],
                scoreServiceDeliveryTotal = new double[size];
            int[]
                scoreNum = new int[size],
                scoreDenom = new int[size],
                scoreDataQualityNum = new int[size],
                scoreDataQualityDenom = new int[size],
                scoreServiceDeliveryNum = new int[size],
                scoreServiceDeliveryDenom = new int[size];
            int
                maxScoreIndex = 0,
                maxScoreDataQualityIndex = 0,
                maxScoreServiceDeliveryIndex = 0;

            // A single pass keeps, for each score kind, the index of the highest value. The strict
            // comparison keeps the earliest index among equal values, so a tie favours the latest
            // period at index 0. Example: scores 0.8, 0.9 and 0.7 give index 1.
            for (int i = 0; i < data.Count; i++)
            {
                var d = data[i];
                scoreDataQualityNum[i] = d.DataQualityScoreNum;
                scoreDataQualityDenom[i] = d.DataQualityScoreDenom;
                scoreDataQualityTotal[i] = d.DataQualityScore;
                var max = data[maxScoreDataQualityIndex].DataQualityScore;
                if (scoreDataQualityTotal[i] > max)
                    maxScoreDataQualityIndex = i;
                scoreServiceDeliveryNum[i] = d.ServiceDeliveryScoreNum;
                scoreServiceDeliveryDenom[i] = d.ServiceDeliveryScoreDenom;
                scoreServiceDeliveryTotal[i] = d.ServiceDeliveryScore;
                max = data[maxScoreServiceDeliveryIndex].ServiceDeliveryScore;
                if (scoreServiceDeliveryTotal[i] > max)
                    maxScoreServiceDeliveryIndex = i;
                scoreTotal[i] = d.Score;
                scoreNum[i] = d.ScoreNum;
                scoreDenom[i] = d.ScoreDenom;
                var lastScore = data[maxScoreIndex].Score;
                if (scoreTotal[i] > lastScore)
                    maxScoreIndex = i;
            }

            PdfPTable table = CreateTable();
            // Column labels run from oldest to latest. data[2] and data[1] use null-conditionals,
            // but data[0] must have both CqiData and Period.
            string[] headers = { string.Empty, data[2].CqiData?.Period?.ShortDescription,
                data[1].CqiData?.Period?.ShortDescription, data[0].CqiData.Period.ShortDescription, "Max" };
            if (simple)
                headers[headers.Length - 1] = "Max Score Possible";
            AddTableTitle(headers, table, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            if (simple)
            {
                // Simple rows show raw numerators, with the latest period's denominator as the
                // maximum. Example: ScoreNum values of 30, 28 and 25 from latest to earliest, and
                // a latest ScoreDenom of 40, give cells 25, 28, 30 and (40).
                AddSummaryTableRow("Overall Score", scoreNum, scoreDenom.First(), table);
                AddSummaryTableRow("Data Quality Score*", scoreDataQualityNum, scoreDataQualityDenom.First(), table);
                AddSummaryTableRow("Service Delivery Score**", scoreServiceDeliveryNum, scoreServiceDeliveryDenom.First(), table);
            }
            else
            {
                // Detailed rows show each period as "P0 (num/denom)" and repeat the best period's
                // value in the last column.
                AddSummaryTableRow("Overall Score", scoreTotal, scoreNum, scoreDenom, maxScoreIndex, table);
                AddSummaryTableRow("Data Quality Score*", scoreDataQualityTotal, scoreDataQualityNum, scoreDataQualityDenom, maxScoreDataQualityIndex, table);
                AddSummaryTableRow("Service Delivery Score**", scoreServiceDeliveryTotal, scoreServiceDeliveryNum, scoreServiceDeliveryDenom, maxScoreServiceDeliveryIndex, table);
            }

            var subScoreExplanation = "*Derived from Section B below.";
            var subScoreExplanation1 = "**Derived from Sections C, D, E and F below";
            var para = new Paragraph(subScoreExplanation);
            var para1 = new Paragraph(subScoreExplanation1);
            // Footnote cell spanning all columns with no border. AddElement puts the cell in
            // composite mode, so the two explanation paragraphs stack one above the other.
            var cell = new PdfPCell()
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_LEFT,
                Colspan = table.NumberOfColumns,
                Border = 0
            };
            cell.AddElement(para);
            cell.AddElement(para1);
            cell.SetLeading(table.DefaultCell.Leading, 1f);
            table.AddCell(cell);

            return table;
        }

        /// <summary>
        /// Adds one detailed row: the label, then the periods from the last array index down to 0,
        /// so the latest lands rightmost and shaded, then the best period's value. The three arrays
        /// must have equal length.
        /// </summary>
        private static PdfPCell AddSummaryTableRow(string header, double[] scores, int[] scoreNums, int[] scoreDenoms,
            int maxScoreIndex, PdfPTable table)
        {
            PdfPCell headerCell = new PdfPCell(new Phrase(header))
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_LEFT,
            };
            headerCell.SetLeading(table.DefaultCell.Leading, 1f);
            table.AddCell(headerCell);

            for (int a = scores.Length - 1; a >= 0; a--)
            {
                // Example: a score of 0.75 with 30 and 40 prints 75% (30/40).
                string cellText = string.Format("{0:P0} ({1}/{2})", scores[a], scoreNums[a], scoreDenoms[a]);
                if (a == 0)
                    AddTableCell(cellText, table, backgroundColor: latestMonthColor);
                else
                    AddTableCell(cellText, table);
            }

            var lastText = string.Format("{0:P0} ({1}/{2})", scores[maxScoreIndex], scoreNums[maxScoreIndex], scoreDenoms[maxScoreIndex]);
            AddTableCell(lastText, table);

            return headerCell;
        }

        /// <summary>
        /// When simple is set, each score is multiplied by 100 and truncated to a whole number, and
        /// the last cell prints maxScoreIndex itself in parentheses. Otherwise the period scores
        /// and the best one print as P0.
        /// </summary>
        private static PdfPCell AddSummaryTableRow(string header, double[] scores, int maxScoreIndex, PdfPTable table, bool simple)
        {
            PdfPCell headerCell = new PdfPCell(new Phrase(header))
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_LEFT,
            };
            headerCell.SetLeading(table.DefaultCell.Leading, 1f);
            table.AddCell(headerCell);

            if (simple)
            {
                for (int t = scores.Length - 1; t >= 0; t--)
                {
                    // The cast to long truncates: 0.876 becomes 87.6 and then 87; it never rounds
                    // up.
                    var s = scores[t] * 100;
                    long value = (long)s;
                    if (t == 0)
                        AddTableCell(value.ToString(), table, backgroundColor: latestMonthColor);
                    else
                        AddTableCell(value.ToString(), table);
                }

                var lastText = string.Format("({0})", maxScoreIndex);
                AddTableCell(lastText, table);
            }
            else
            {
                for (int t = scores.Length - 1; t >= 0; t--)
                {
                    var cellText = string.Format("{0:P0}", scores[t]);
                    if (t == 0)
                        AddTableCell(cellText, table, backgroundColor: latestMonthColor);
                    else
                        AddTableCell(cellText, table);
                }

                var lastText = string.Format("{0:P0}", scores[maxScoreIndex]);
                AddTableCell(lastText, table);
            }

            return headerCell;
        }

        /// <summary>
        /// Simple row: integer scores from the last index down to 0 with the latest shaded, then
        /// maxScore in parentheses.
        /// </summary>
        private static PdfPCell AddSummaryTableRow(string header, int[] scores, int maxScore, PdfPTable table)
        {
            PdfPCell headerCell = new PdfPCell(new Phrase(header))
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_LEFT,
            };
            headerCell.SetLeading(table.DefaultCell.Leading, 1f);
            table.AddCell(headerCell);

            for (int t = scores.Length - 1; t >= 0; t--)
            {
                var cellText = scores[t].ToString();
                if (t == 0)
                    AddTableCell(cellText, table, backgroundColor: latestMonthColor);
                else
                    AddTableCell(cellText.ToString(), table);
            }

            var lastText = string.Format("({0})", maxScore);
            AddTableCell(lastText, table);

            return headerCell;
        }
        #endregion

        #region Controlled Tables
        /// <summary>
        /// Centered value cell with the standard padding. A null colour keeps the cell's default
        /// background.
        /// </summary>
        private static void AddTableCell(string text, PdfPTable table, BaseColor backgroundColor = null)
        {
            PdfPCell cell = new PdfPCell(new Phrase(text))
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
            };
            cell.SetLeading(table.DefaultCell.Leading, 1f);
            if (backgroundColor != null)
                cell.BackgroundColor = backgroundColor;
            table.AddCell(cell);
        }

        /// <summary>
        /// Creates a table with one column per width entry. Doubling the default cell's bottom and
        /// left padding only affects cells added as plain phrases; PdfPCell objects carry their own
        /// padding. Width values act as proportions because the table is not locked to a fixed
        /// width.
        /// </summary>
        private static PdfPTable CreateTable(float[] widths = null)
        {
            if (widths == null)
                widths = DEFAULT_TABLE_WIDTHS;

            PdfPTable table = new PdfPTable(widths.Length);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1f);
            table.DefaultCell.PaddingBottom *= 2f;
            table.DefaultCell.PaddingLeft *= 2f;
            table.SetTotalWidth(widths);
            table.WidthPercentage = 100;

            return table;
        }

        /// <summary>
        /// Writes the header row through the table's default cell and leaves it changed:
        /// background, top and bottom padding and centered alignment stay set for any later
        /// plain-phrase cell. The first header keeps the previous alignment and the rest are
        /// centered. headers.First() throws on an empty array.
        /// </summary>
        private static void AddTableTitle(string[] headers, PdfPTable table, Font tableHeaderFont,
            BaseColor tableHeaderBackgroundColor, float paddingTop = 10, float paddingBottom = 10)
        {
            table.DefaultCell.BackgroundColor = tableHeaderBackgroundColor;
            table.DefaultCell.PaddingTop = paddingTop;
            table.DefaultCell.PaddingBottom = paddingBottom;
            table.AddCell(new Phrase(headers.First(), tableHeaderFont));
            table.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
            for (int i = 1; i < headers.Length; i++)
            {
                string header = headers[i];
                table.AddCell(new Phrase(header, tableHeaderFont));
            }
        }

        /// <summary>
        /// Standard header style: bold Helvetica at the table font size on a light blue fill.
        /// </summary>
        private static void AddTableTitle(string[] headers, PdfPTable table, float paddingTop = 10,
            float paddingBottom = 10)
        {
            Font tableHeaderFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            tableHeaderFont.Size = TABLE_CONTENTS_FONT_SIZE;
            BaseColor tableHeaderBackgroundColor = new BaseColor(189, 215, 238);

            AddTableTitle(headers, table, tableHeaderFont, tableHeaderBackgroundColor, paddingTop, paddingBottom);
        }

        /// <summary>
        /// Same steps as AddTableTitle with the same font and fill, used by the six-column facility
        /// table.
        /// </summary>
        private static void AddContributingTableTitle(string[] headers, PdfPTable table, float paddingTop = 10,
            float paddingBottom = 10)
        {
            Font tableHeaderFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD);
            tableHeaderFont.Size = TABLE_CONTENTS_FONT_SIZE;
            BaseColor tableHeaderBackgroundColor = new BaseColor(189, 215, 238);

            table.DefaultCell.BackgroundColor = tableHeaderBackgroundColor;
            table.DefaultCell.PaddingTop = paddingTop;
            table.DefaultCell.PaddingBottom = paddingBottom;
            table.AddCell(new Phrase(headers.First(), tableHeaderFont));
            table.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;
            for (int i = 1; i < headers.Length; i++)
            {
                string header = headers[i];
                table.AddCell(new Phrase(header, tableHeaderFont));
            }
        }

        /// <summary>
        /// Wraps a table in a one-column, full-width table so the outer cell draws one frame around
        /// it. Padding 0 keeps the inner table flush with the frame.
        /// </summary>
        private static PdfPTable CreateBoxedTable(PdfPTable table, float padding = 0)
        {
            PdfPTable boxedTable = new PdfPTable(1)
            {
                WidthPercentage = 100
            };
            boxedTable.DefaultCell.Padding = padding;
            boxedTable.AddCell(table);
            return boxedTable;
        }
        #endregion

        #region Performance Category Tables
        /// <summary>
        /// Builds one indicator section. Each data row must produce the five columns of
        /// CreateTable: its label, one cell per PerformanceScorings entry (three periods here) and
        /// one score cell. Scorings are written from the last index down, so the latest entry, at
        /// index 0, is rightmost and shaded.
        /// </summary>
        private static PdfPTable CreatePerformingAreaTable(PerformanceCategoryData performanceCategoryData, Font valueFont)
        {
            PdfPTable detailsTable = CreateTable();
            AddTableTitle(performanceCategoryData.Headers, detailsTable, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            foreach (var data in performanceCategoryData.DataRows)
            {
                Phrase phrase = new Phrase();
                phrase.Add(new Phrase(data.RowHeader));

                PdfPCell cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                for (int i = data.PerformanceScorings.Length - 1; i >= 0; i--)
                {
                    PerformanceScore performanceScoring = data.PerformanceScorings[i];

                    phrase = new Phrase();

                    // With a ratio, the cell shows the percentage to one decimal, a small spacer
                    // line and num/denom with thousands separators. Example: Ratio 0.8547, Num
                    // 1234 and Denom 1444 give 85.5% over 1,234/1,444. Without a ratio, only Num
                    // is shown.
                    if (performanceScoring.Ratio.HasValue)
                    {
                        phrase.Add(new Chunk(string.Format("{0:P1}", performanceScoring.Ratio), valueFont));
                        phrase.Add(Chunk.Newline);
                        // A newline chunk sized to 4 points follows Chunk.Newline, which ends the
                        // percentage line, and adds a short gap before the counts.
                        Chunk spaceChunk = new Chunk(Environment.NewLine);
                        spaceChunk.Font.Size = 4.0f;
                        phrase.Add(spaceChunk);
                        phrase.Add(new Chunk(string.Format("{0:#,##0}/{1:#,##0}", performanceScoring.Num, performanceScoring.Denom), valueFont));
                    }
                    else
                    {
                        phrase.Add(new Chunk(string.Format("{0:#,##0}", performanceScoring.Num), valueFont));
                    }

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING,
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    if (i == 0)
                        cell.BackgroundColor = latestMonthColor;
                    detailsTable.AddCell(cell);
                }

                // The score cell uses only the first scoring, the latest period, which matches the
                // shaded column. A scoring that is not applicable prints "N/A (max)" on grey;
                // otherwise the cell shows "value (max)" on the scoring's own colour. Rows without
                // a summarized score get a plain grey N/A.
                if (data.HasSummarizedScore)
                {
                    PerformanceScore ps = data.PerformanceScorings.First();

                    phrase = new Phrase();
                    if (!ps.isApplicable)
                    {
                        phrase.Add(new Phrase(string.Format("N/A ({0})", ps.Max)));
                    }
                    else
                    {
                        phrase.Add(new Phrase(string.Format("{0} ({1})",
                        ps.Value, ps.Max)));
                    }

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING,
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    cell.VerticalAlignment = Element.ALIGN_MIDDLE;
                    if (!ps.isApplicable)
                    {
                        cell.BackgroundColor = BaseColor.LightGray;
                    }
                    else
                    {
                        cell.BackgroundColor = ps.BackgroundColor;
                    }
                    detailsTable.AddCell(cell);
                }
                else
                {
                    phrase = new Phrase();
                    phrase.Add(new Phrase("N/A"));

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING,
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    cell.VerticalAlignment = Element.ALIGN_MIDDLE;
                    cell.BackgroundColor = BaseColor.LightGray;
                    detailsTable.AddCell(cell);
                }
            }

            detailsTable = CreateBoxedTable(detailsTable);
            return detailsTable;
        }
        #endregion

        #region Contributing Table

        /// <summary>
        /// Six-column variant that lists one row per facility: region, council, site name, then
        /// data quality, service delivery and overall score as P0. Region and council fall back to
        /// the facility's names when the row's own text is blank.
        /// </summary>
        private static PdfPTable CreateContributingSiteTable(List<TaskResultsCQIData> facilityData,
            PerformanceCategoryData performanceCategoryData, Font valueFont)
        {
            // Relative widths summing to 120: the site column takes 54 parts, and the fourth
            // column reuses TABLE_CONTENTS_FONT_SIZE (10) as its width.
            float[] TABLE_WIDTHS = { 18f, 18f, 54f, TABLE_CONTENTS_FONT_SIZE, 12f, 8f };
            PdfPTable detailsTable = new PdfPTable(TABLE_WIDTHS.Length);
            detailsTable.DefaultCell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
            detailsTable.DefaultCell.PaddingBottom *= 2f;
            detailsTable.DefaultCell.PaddingLeft *= 2f;
            detailsTable.SetTotalWidth(TABLE_WIDTHS);
            detailsTable.WidthPercentage = 100;

            string[] headers = { "Region", "Council", "Site", "Data Quality", "Service Delivery", "Score" };
            AddContributingTableTitle(headers, detailsTable, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            // Rows follow the order of facilityData.
            foreach (TaskResultsCQIData data in facilityData)
            {
                Phrase phrase = new Phrase();
                var region = data.Region;
                if (string.IsNullOrWhiteSpace(region))
                    region = data.Facility?.Region?.Name;
                phrase.Add(new Phrase(region));

                PdfPCell cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                var council = data.Council;
                if (string.IsNullOrWhiteSpace(council))
                    council = data.Facility?.Council?.Name;
                phrase.Add(new Phrase(council));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(data.Facility?.FullName));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                // Each facility's three scores come from a PerformanceData built from its own row.
                PerformanceData performanceData = new PerformanceData(data);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:P0}", performanceData.DataQualityScore)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:P0}", performanceData.ServiceDeliveryScore)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:P0}", performanceData.Score)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);
            }

            detailsTable = CreateBoxedTable(detailsTable);
            return detailsTable;
        }

        /// <summary>
        /// Facility table for council reports. Facilities without a latest-period tier are left
        /// out, and the rest are grouped by tier in ascending order, each group behind a shaded
        /// full-width "Tier n" row. Numbering runs on across tiers, so tier 2 starts after the last
        /// tier 1 number.
        /// </summary>
        private static PdfPTable CreateContributingSiteTable(string[] headers, List<QuartelyData> quartelyDatas)
        {
            // Relative widths of 60 and four times 10, so the facility name takes 60 of the 100
            // parts.
            float[] TABLE_WIDTHS = { 60f, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE };

            PdfPTable detailsTable = CreateTable(TABLE_WIDTHS);
            AddTableTitle(headers, detailsTable, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            // Where runs before OrderBy and GroupBy, so Tier.Value is never read on a null tier.
            // Grouping after ordering keeps the tiers ascending.
            var tierQuartelyDatas = quartelyDatas.Where(d => d.Data0.Tier.HasValue).OrderBy(d => d.Data0.Tier).GroupBy(d => d.Data0.Tier.Value).ToList();

            var counter = 1;
            foreach (var kvp in tierQuartelyDatas)
            {
                Font font = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, TABLE_CONTENTS_FONT_SIZE);
                Phrase tierPhrase = new Phrase($"Tier {kvp.Key}", font);

                PdfPCell tierCell = new PdfPCell(tierPhrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                    Colspan = 5
                };
                tierCell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                tierCell.BackgroundColor = tierGroupingColor;
                detailsTable.AddCell(tierCell);

                // Within a tier, facilities keep their order in data, which follows data0.
                foreach (var kvp1 in kvp)
                {
                    // One PerformanceData per period. Data1 or Data2 is passed as null when the
                    // facility had no row for that period.
                    PerformanceData perfDataLatest = new PerformanceData(kvp1.Data0);
                    PerformanceData perfDataHalf = new PerformanceData(kvp1.Data1);
                    PerformanceData perfDataOldest = new PerformanceData(kvp1.Data2);

                    Phrase phrase = new Phrase(string.Format("{0}. {1}", counter++, perfDataLatest.CqiData.Facility.FullName));

                    PdfPCell cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    detailsTable.AddCell(cell);

                    phrase = new Phrase();
                    // G0 uses the default general precision and does not round to a whole number.
                    // A score of 0.75 prints 75, while two thirds prints with several decimals.
                    phrase.Add(new Phrase(string.Format("{0:G0}", perfDataOldest.Score * 100)));

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    detailsTable.AddCell(cell);

                    phrase = new Phrase();
                    phrase.Add(new Phrase(string.Format("{0:G0}", perfDataHalf.Score * 100)));

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    detailsTable.AddCell(cell);

                    phrase = new Phrase();
                    phrase.Add(new Phrase(string.Format("{0:G0}", perfDataLatest.Score * 100)));

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING,
                        BackgroundColor = latestMonthColor
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    detailsTable.AddCell(cell);

                    phrase = new Phrase();
                    // The last column shows the latest period's data quality numerator and
                    // denominator, for example 18/24.
                    var text = string.Format("{0}/{1}", perfDataLatest.DataQualityScoreNum, perfDataLatest.DataQualityScoreDenom);
                    phrase.Add(new Phrase(text));

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING,
                        BackgroundColor = dataQualityScoreColor
                    };
                    cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    detailsTable.AddCell(cell);
                }
            }

            detailsTable = CreateBoxedTable(detailsTable);
            return detailsTable;
        }


        /// <summary>
        /// Council table for region reports. Rows are grouped by the latest row's council name in
        /// alphabetical order, and each council's three period lists feed one PerformanceData per
        /// period. Data1 and Data2 entries are added even when null.
        /// </summary>
        private static PdfPTable CreateContributingCouncilTable(string[] headers, List<QuartelyData> quartelyDatas,
            List<OrganizationUnitTier> tierPrioritizations,
            List<OrganizationUnitTier> organizationUnitTierPrioritizations)
        {
            float[] TABLE_WIDTHS = { 50f, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE };

            PdfPTable detailsTable = CreateTable(TABLE_WIDTHS);
            AddTableTitle(headers, detailsTable, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            // Grouping is by name, so two councils sharing a name merge into one row. Each Data0
            // needs Facility and Council loaded.
            var tierQuartelyDatas = quartelyDatas.OrderBy(d => d.Data0.Facility.Council.Name).GroupBy(d => d.Data0.Facility.Council.Name).ToList();

            var counter = 1;
            foreach (var kvp in tierQuartelyDatas)
            {
                // Three parallel lists with one position per facility of the council.
                List<TaskResultsCQIData> dataLatest = new List<TaskResultsCQIData>();
                List<TaskResultsCQIData> dataHalf = new List<TaskResultsCQIData>();
                List<TaskResultsCQIData> dataOldest = new List<TaskResultsCQIData>();
                foreach (var kvp1 in kvp)
                {
                    dataLatest.Add(kvp1.Data0);
                    dataHalf.Add(kvp1.Data1);
                    dataOldest.Add(kvp1.Data2);
                }

                // Each list yields one aggregate score per council and period; the combining rule
                // belongs to PerformanceData.
                PerformanceData perfDataLatest = new PerformanceData(dataLatest);
                PerformanceData perfDataHalf = new PerformanceData(dataHalf);
                PerformanceData perfDataOldest = new PerformanceData(dataOldest);

                Phrase phrase = new Phrase(string.Format("{0}. {1}", counter++, kvp.Key));
                PdfPCell cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", perfDataOldest.Score * 100)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", perfDataHalf.Score * 100)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", perfDataLatest.Score * 100)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                    BackgroundColor = latestMonthColor
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                // The denominator is the summed Count of every entry in
                // organizationUnitTierPrioritizations whose unit name equals the council name, so
                // that list must not be null. The numerator is the number of rows in the latest
                // aggregate's CqiDatas. Example: 5 reporting facilities against entries summing to
                // 8 print 5/8.
                var prioritizedfacilities = organizationUnitTierPrioritizations.Where(u => u.OrganizationUnit.Name == kvp.Key).Sum(u => u.Count);
                var text = string.Format("{0}/{1}", perfDataLatest.CqiDatas.Count, prioritizedfacilities);
                phrase.Add(new Phrase(text));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                    BackgroundColor = dataQualityScoreColor
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);
            }

            detailsTable = CreateBoxedTable(detailsTable);
            return detailsTable;
        }
        /// <summary>
        /// Region table for partner reports. It follows the same steps as the council table,
        /// grouped by region name, and adds a percentage to the last column.
        /// </summary>
        private static PdfPTable CreateContributingRegionTable(string[] headers, List<QuartelyData> quartelyDatas,
                    List<OrganizationUnitTier> tierPrioritizations,
                    List<OrganizationUnitTier> organizationUnitTierPrioritizations)
        {
            // The last column is widened to 20 parts to hold the added percentage.
            float[] TABLE_WIDTHS = { 50f, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE, 20f };

            PdfPTable detailsTable = CreateTable(TABLE_WIDTHS);
            AddTableTitle(headers, detailsTable, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            var tierQuartelyDatas = quartelyDatas.OrderBy(d => d.Data0.Facility.Region.Name).GroupBy(d => d.Data0.Facility.Region.Name).ToList();

            var counter = 1;
            foreach (var kvp in tierQuartelyDatas)
            {
                List<TaskResultsCQIData> dataLatest = new List<TaskResultsCQIData>();
                List<TaskResultsCQIData> dataHalf = new List<TaskResultsCQIData>();
                List<TaskResultsCQIData> dataOldest = new List<TaskResultsCQIData>();
                foreach (var kvp1 in kvp)
                {
                    dataLatest.Add(kvp1.Data0);
                    dataHalf.Add(kvp1.Data1);
                    dataOldest.Add(kvp1.Data2);
                }

                PerformanceData perfDataLatest = new PerformanceData(dataLatest);
                PerformanceData perfDataHalf = new PerformanceData(dataHalf);
                PerformanceData perfDataOldest = new PerformanceData(dataOldest);

                Phrase phrase = new Phrase(string.Format("{0}. {1}", counter++, kvp.Key));

                PdfPCell cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", perfDataOldest.Score * 100)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", perfDataHalf.Score * 100)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", perfDataLatest.Score * 100)));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                    BackgroundColor = latestMonthColor
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);

                phrase = new Phrase();
                var prioritizedfacilities = organizationUnitTierPrioritizations.Where(u => u.OrganizationUnit.Name == kvp.Key).Sum(u => u.Count);
                // Double division, so a region with no matching prioritization entries gives
                // infinity instead of an exception. Example: 6 of 8 prints 6/8 with 75 percent.
                var percentage = perfDataLatest.CqiDatas.Count * 1.0 / prioritizedfacilities;
                var text = $"{perfDataLatest.CqiDatas.Count}/{prioritizedfacilities} ({percentage:P0})";
                phrase.Add(new Phrase(text));

                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING,
                    BackgroundColor = dataQualityScoreColor
                };
                cell.SetLeading(detailsTable.DefaultCell.Leading, 1f);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                detailsTable.AddCell(cell);
            }

            detailsTable = CreateBoxedTable(detailsTable);
            return detailsTable;
        }
        #endregion

        #region Page Content Creation
        /// <summary>
        /// Renders the PDF from the constructor's fields. Council, region and partner reports need
        /// the prioritization lists, because their headers iterate them and their contributing
        /// tables filter them. The site report does not read them. Returns null when there is no
        /// latest period.
        /// </summary>
        public byte[] CreateSitePerformanceContents(List<OrganizationUnitTier> tierPrioritizations = null, List<OrganizationUnitTier> organizationUnitTierPrioritizations = null)
        {
            if (period0 == null)
                return null;

            // The document writes into the memory stream. The bytes are taken only after
            // document.Close, which finishes the PDF.
            using (MemoryStream outputStream = new MemoryStream())
            using (Document document = new Document())
            using (PdfWriter writer = PdfWriter.GetInstance(document, outputStream))
            {
                // Sets the margins to their current values, so the page keeps the Document
                // defaults.
                document.SetMargins(document.LeftMargin, document.RightMargin, document.TopMargin, document.BottomMargin);
                document.Open();

                PdfPTable headerTable;
                // Picks the header for the report type. data.Count, the number of facilities with
                // a latest-period row, serves as the reporting-site count for the aggregate
                // headers.
                switch (reportType)
                {
                    case TYPE_SITE_REPORT:
                        headerTable = CreateSiteReportHeaderTable(datum0, VERSION);
                        break;
                    case TYPE_COUNCIL_REPORT:
                        headerTable = CreateCouncilReportHeaderTable(datum0, VERSION, data.Count, tierPrioritizations);
                        break;
                    case TYPE_REGION_REPORT:
                        headerTable = CreateRegionReportHeaderTable(datum0, VERSION, data.Count, tierPrioritizations);
                        break;
                    case TYPE_PARTNER_REPORT:
                        headerTable = CreatePartnerReportHeaderTable(datum0, VERSION, data.Count, tierPrioritizations, data);
                        break;
                    default:
                        throw new NotImplementedException();
                }
                document.Add(headerTable);

                // Ordered latest first. CreateScoreSummaryTable relies on this order and labels
                // index 0 with the latest period.
                var performingData = new List<PerformanceData>
                {
                    new PerformanceData(datum0),
                    new PerformanceData(datum1),
                    new PerformanceData(datum2)
                };
                PerformanceData performanceData = performingData.First();

                // spacing blank paragraphs separate each block; a value of 0 places the blocks
                // directly after one another.
                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #region Build Score Summary Table

                // Uses the default simple mode: numerator counts, with the latest denominator as
                // the maximum.
                headerTable = CreateScoreSummaryTable(performingData);
                document.Add(headerTable);

                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #endregion

                #region Reporting Section 1

                // Sections 1 to 6 share one pattern. PerformanceCategoryData selects a section by
                // number over the same three periods, CreatePerformingAreaTable renders it boxed,
                // and blank paragraphs follow every section except section 6.
                PerformanceCategoryData area1CategoryData = new PerformanceCategoryData(1,
                    performingData, period0, period1, period2);
                PdfPTable detailsTable = CreatePerformingAreaTable(area1CategoryData, valueFont);
                document.Add(detailsTable);


                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #endregion

                #region Reporting Section 2

                PerformanceCategoryData area2CategoryData = new PerformanceCategoryData(2,
                     performingData, period0, period1, period2);
                detailsTable = CreatePerformingAreaTable(area2CategoryData, valueFont);
                document.Add(detailsTable);

                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #endregion

                #region Reporting Section 3

                PerformanceCategoryData area3CategoryData = new PerformanceCategoryData(3,
                   performingData, period0, period1, period2);
                detailsTable = CreatePerformingAreaTable(area3CategoryData, valueFont);
                document.Add(detailsTable);

                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #endregion

                #region Reporting Section 4

                PerformanceCategoryData area4CategoryData = new PerformanceCategoryData(4,
                    performingData, period0, period1, period2);
                detailsTable = CreatePerformingAreaTable(area4CategoryData, valueFont);
                document.Add(detailsTable);

                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #endregion

                #region Reporting Section 5

                PerformanceCategoryData area5CategoryData = new PerformanceCategoryData(5,
                    performingData, period0, period1, period2);
                detailsTable = CreatePerformingAreaTable(area5CategoryData, valueFont);
                document.Add(detailsTable);

                for (int a = 0; a < spacing; a++)
                    document.Add(new Paragraph(Environment.NewLine));

                #endregion

                #region Reporting Section 6

                PerformanceCategoryData area6CategoryData = new PerformanceCategoryData(6,
                    performingData, period0, period1, period2);
                detailsTable = CreatePerformingAreaTable(area6CategoryData, valueFont);
                document.Add(detailsTable);

                #endregion

                // Aggregate reports add a new page holding the contributing table. Its headers
                // follow the same oldest-to-latest order as the score summary, and the label and
                // last-column titles are set per type.
                if (reportType != TYPE_SITE_REPORT)
                {
                    document.NewPage();

                    string[] headers = { string.Empty, period2?.ShortDescription, period1?.ShortDescription,
                    period0.ShortDescription, string.Empty };
                    // Only types 2 to 4 reach this switch, because the earlier switch throws for
                    // every value other than 1 to 4.
                    switch (reportType)
                    {
                        case TYPE_COUNCIL_REPORT:
                            headers[0] = "G. Facility Overall Score";
                            headers[4] = "Data Quality Score";
                            detailsTable = CreateContributingSiteTable(headers, data);
                            break;
                        case TYPE_REGION_REPORT:
                            headers[0] = "G. Council Overall Score";
                            headers[4] = "Facilities Reporting";
                            detailsTable = CreateContributingCouncilTable(headers, data, tierPrioritizations, organizationUnitTierPrioritizations);
                            break;
                        case TYPE_PARTNER_REPORT:
                            headers[0] = "G. Region Overall Score";
                            headers[4] = "Facilities Reporting";
                            detailsTable = CreateContributingRegionTable(headers, data, tierPrioritizations, organizationUnitTierPrioritizations);
                            break;
                    }

                    document.Add(detailsTable);
                }

                document.Close();

                // A maxPages of 0 returns the whole PDF. Otherwise the finished bytes are read
                // again, cut to the page range "1-n" and rewritten by a PdfStamper into a second
                // stream. Example: maxPages 2 keeps pages 1 and 2 of a three-page file.
                if (maxPages == 0)
                    return outputStream.ToArray();
                PdfReader reader = new PdfReader(outputStream.ToArray());
                reader.SelectPages("1-" + maxPages);
                using (MemoryStream firstPages = new MemoryStream())
                {
                    // Closing the stamper writes the reduced PDF into firstPages, so ToArray must
                    // come after it.
                    new PdfStamper(reader, firstPages).Close();
                    return firstPages.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds an Excel workbook from data0 and period0: a Summary sheet, then the indicator
        /// sheet twice, once with ratios and once with point scores. period0 must be set, since the
        /// summary title reads its Description.
        /// </summary>
        public byte[] CreateSiteScorecardContents(
            List<OrganizationUnitTier> tierPrioritizations = null,
            List<OrganizationUnitTier> organizationUnitTierPrioritizations = null
            )
        {
            using (var mStream = new MemoryStream())
            using (var eApp = new ExcelPackage(mStream))
            {
                #region Setup the content                
                var eWorkbook = eApp.Workbook;
                var eWorkSheet = eWorkbook.Worksheets.Add("Summary");
                CreateSummarySheetContents(period0, data0, eWorkSheet);
                eWorkSheet = eWorkbook.Worksheets.Add("Indicators Scorecard");
                CreateIndicatorScoreCardSheetContentsV2(data0, eWorkSheet, true);
                eWorkSheet = eWorkbook.Worksheets.Add("Indicators Scorecard by Scores");
                CreateIndicatorScoreCardSheetContentsV2(data0, eWorkSheet, false);
                // Locks the workbook structure, so sheets cannot be added, removed or renamed,
                // using a random GUID password that is neither stored nor returned.
                eWorkbook.Protection.LockStructure = true;
                eWorkbook.Protection.SetPassword(Guid.NewGuid().ToString());
                #endregion

                #region Do whatever one wants with the Excel Application
                // GetAsByteArray serializes the package; the using blocks then dispose the package
                // and the stream.
                var eByte = eApp.GetAsByteArray();
                return eByte;
                #endregion
            }
        }

        /// <summary>
        /// Summary sheet layout: a timestamp in row 1, a title in row 3, a header in row 4, one row
        /// per partner from row 5, a blank row, then totals. Columns 1 to 7 hold partner, Tier 1 to
        /// 4, Others and the group size.
        /// </summary>
        private static void CreateSummarySheetContents(Period period, List<TaskResultsCQIData> data, ExcelWorksheet worksheet)
        {
            int c = 1, r = 1, lastCol = 7;
            worksheet.Cells[r, 1, r, lastCol].Merge = true;
            var dateCell = worksheet.Cells[r, c++];
            // The "s" format writes the current local time in sortable year-month-day and time
            // form.
            dateCell.Value = string.Format("Date Generated: {0:s}", DateTime.Now);
            dateCell.Style.Font.Italic = true;

            r = 3; c = 1;
            var cell = worksheet.Cells[r, c++];
            cell.Value = $"SUMMARY OF INCLUDED DATA - {period.Description}";
            cell.Style.Font.Bold = true;
            cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            worksheet.Cells[r, 1, r, lastCol].Merge = true;

            r = 4; c = 1;
            worksheet.Row(r).Style.Font.Bold = true;
            worksheet.Cells[r, c++].Value = "Partner";
            worksheet.Cells[r, c++].Value = "Tier 1";
            worksheet.Cells[r, c++].Value = "Tier 2";
            worksheet.Cells[r, c++].Value = "Tier 3";
            worksheet.Cells[r, c++].Value = "Tier 4";
            worksheet.Cells[r, c++].Value = "Others";
            worksheet.Cells[r, c++].Value = "TOTAL";
            // Partners are sorted by name. A null partner forms its own group, which is later
            // labelled as missing.
            var partners = data.GroupBy(d => d.Partner).OrderBy(gp => gp.Key).ToList();
            int tier1Total = 0, tier2Total = 0, tier3Total = 0, tier4Total = 0, othersTotal = 0;
            foreach (var p in partners)
            {
                // Each tier column counts rows whose TierN has a value independently. A row with
                // several tier values counts in each, so the row TOTAL, the group size, can be
                // smaller than the sum. Others counts rows with none. Example: rows with Tier1
                // only, Tier3 only and no tier give 1, 0, 1, 0, 1 and a total of 3.
                int tier1 = p.Where(d => d.Tier1.HasValue).Count();
                int tier2 = p.Where(d => d.Tier2.HasValue).Count();
                int tier3 = p.Where(d => d.Tier3.HasValue).Count();
                int tier4 = p.Where(d => d.Tier4.HasValue).Count();
                int others = p.Where(d => !d.Tier1.HasValue && !d.Tier2.HasValue && !d.Tier3.HasValue && !d.Tier4.HasValue).Count();
                var partner = p.Key;
                if (string.IsNullOrWhiteSpace(partner))
                    partner = "<< MISSING >>";
                r++; c = 1;
                worksheet.Cells[r, c++].Value = partner;
                worksheet.Cells[r, c++].Value = tier1;
                worksheet.Cells[r, c++].Value = tier2;
                worksheet.Cells[r, c++].Value = tier3;
                worksheet.Cells[r, c++].Value = tier4;
                worksheet.Cells[r, c++].Value = others;
                worksheet.Cells[r, c++].Value = p.Count();

                tier1Total += tier1;
                tier2Total += tier2;
                tier3Total += tier3;
                tier4Total += tier4;
                othersTotal += others;
            }

            // Skips one row before the totals. The grand total is data.Count, so the same overlap
            // rule applies to it.
            r += 2; c = 1;
            worksheet.Cells[r, c++].Value = "TOTAL";
            worksheet.Cells[r, c++].Value = tier1Total;
            worksheet.Cells[r, c++].Value = tier2Total;
            worksheet.Cells[r, c++].Value = tier3Total;
            worksheet.Cells[r, c++].Value = tier4Total;
            worksheet.Cells[r, c++].Value = othersTotal;
            worksheet.Cells[r, c++].Value = data.Count;
            worksheet.Row(r).Style.Font.Bold = true;

            worksheet.View.ZoomScale = 80;
            // Dimension covers the used range, which exists here because rows 1 to 4 are always
            // filled.
            worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();

            //Protection
            worksheet.Protection.IsProtected = true;
            // Sheet protection with a random password that is not kept.
            worksheet.Protection.SetPassword(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Indicator sheet. Row 1 holds 26 headings: nine identity columns, 16 indicator columns
        /// and the overall score. Each model row becomes one line below. showRatio picks the
        /// heading wording and makes WriteScore show ratios as percentages instead of point values.
        /// </summary>
        private static void CreateIndicatorScoreCardSheetContentsV2(IList<TaskResultsCQIData> model, ExcelWorksheet worksheet, bool showRatio)
        {
            #region Setup for Table Heading
            var headingRow = worksheet.Row(1);
            headingRow.Style.Font.Bold = true;
            headingRow.Height = 60.0;
            headingRow.Style.WrapText = true;

            worksheet.View.ZoomScale = 65;

            var headerColumn = 1; var headingRowIndex = 1;
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Agency";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Partner";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Region";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Council";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Facility";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "DATIM_ID";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "MOH_ID";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Tier";
            worksheet.Cells[headingRowIndex, headerColumn++].Value = "Report Period";
            if (showRatio)
            {
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Visit Data Quality";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "TX CURR Data Quality";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Same Day Initiation";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "DTG uptake";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Pediatric ART";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "TPT Achievement";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "12-month Retention";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Early Retention";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "3-month Dispensing";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "6-month Dispensing";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Appointment adherence";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Recent retention";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Viral Load Coverage";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Viral Load Suppression";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "EID 2 months";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "EID 12 months";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Site Performance Score";
            }
            else
            {
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Visit Data Quality Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "TX CURR Data Quality Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Same Day Initiation Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "DTG uptake Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Pediatric ART Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "TPT Achievement Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "12-month Retention Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Early Retention Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "3-month Dispensing Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "6-month Dispensing Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Appointment adherence Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Recent retention Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Viral Load Coverage Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Viral Load Suppression Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "EID 2 months Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "EID 12 months Score";
                worksheet.Cells[headingRowIndex, headerColumn++].Value = "Site Performance Score";
            }
            #endregion

            #region Process all performances

            // One PerformanceData per input row, in input order.
            var performances = new List<PerformanceData>();

            foreach (var m in model)
            {
                var performance = new PerformanceData(m);
                performances.Add(performance);
            }


            // Each Facility must have Region and Council loaded, since the identity columns read
            // them without checks. CqiData.Period must be set for the date column.
            foreach (var performance in performances)
            {
                headerColumn = 1; headingRowIndex++;

                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Agency;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Partner;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Facility.Region.Name;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Facility.Council.Name;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Facility.FullName;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.DatimUid;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Facility.FacilityNumber;
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Tier;
                // Column 9 holds the period end date, which is formatted as a date after the loop.
                worksheet.Cells[headingRowIndex, headerColumn++].Value = performance.CqiData.Period.EndDate;
                // Sets column 10's width on every row.
                worksheet.Column(headerColumn).Width = 20.0;
                //visit data quality
                var visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                // Every indicator follows the same pattern: take the next cell, pick the score
                // from PerformanceData and let WriteScore set the value, format and fill. The
                // column order must match the headings above.
                var b = performance.VisitDataQualityScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //tx_curr data quality
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.TX_CURRDataQualityScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //sdi
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.SDIScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //DTG Uptake
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.DTGUptakeScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //Pediatric ART
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.PediatricARTScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //TPT
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.IPTScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //12 months retention
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance._12moRetScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //Early retention
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.EarlyRetentionScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //3MMD dispensed
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance._3MMDScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //6MMD dispensed
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance._6MMDScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //appointment adherence
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.AppointmentAdherenceScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //recent retention
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.RecentRetentionScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //vl coverage
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.VLCoverageScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //vl suppression
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.VLSuppressionScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //eid 2 months
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.EID2MonthsScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //eid 12 months
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                b = performance.EID12MonthsScore;
                WriteScore(visitDataQualityCell, b, showRatio);
                //overall
                visitDataQualityCell = worksheet.Cells[headingRowIndex, headerColumn++];
                // The overall score is always written as a whole-number percentage with no fill,
                // whatever showRatio is.
                WriteScoreCell(visitDataQualityCell, performance.Score, null, 0, true);
            }
            #endregion

            var dateFormat = "yyyy-MMM-dd";
            // Column 9 is Report Period; Excel shows its dates as year, abbreviated month and day.
            worksheet.Column(9).Style.Numberformat.Format = dateFormat;

            var addr = worksheet.Dimension.Address;
            // AutoFilter and column fitting span the whole used range, heading row included.
            worksheet.Cells[addr].AutoFilter = true;
            worksheet.Cells[addr].AutoFitColumns();

            // Freeze Row 1
            worksheet.View.FreezePanes(2, 1);
        }
        /// <summary>
        /// With showRatio, Ratio is written as a percentage with one decimal, so 0.873 shows as
        /// 87.3%. Otherwise Value is written with a plain whole-number format. In both cases
        /// BColor, when set, becomes a solid fill.
        /// </summary>
        private static void WriteScore(ExcelRange cell, PerformanceScore score, bool showRatio)
        {
            if (showRatio)
                WriteScoreCell(cell, score.Ratio, score.BColor, 1, true);
            else
                WriteScoreCell(cell, score.Value, score.BColor, 0, false);
        }
        /// <summary>
        /// Writes rate as the cell value, so null leaves the cell empty. The number format comes
        /// from decimalPoints: 1 gives "0.0", and values outside 1 to 5 give "0". With the percent
        /// sign, Excel shows the value multiplied by 100.
        /// </summary>
        private static void WriteScoreCell(ExcelRange cell, double? rate, Color? backgroundColor, int decimalPoints, bool percentageFormat)
        {
            cell.Value = rate;
            var format = "0";
            if (decimalPoints == 1)
                format = "0.0";
            else if (decimalPoints == 2)
                format = "0.01";
            else if (decimalPoints == 3)
                format = "0.001";
            else if (decimalPoints == 4)
                format = "0.0001";
            else if (decimalPoints == 5)
                format = "0.00001";
            if (percentageFormat)
                cell.Style.Numberformat.Format = format + "%";
            else
                cell.Style.Numberformat.Format = format;

            if (backgroundColor.HasValue)
            {
                cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                cell.Style.Fill.BackgroundColor.SetColor(backgroundColor.Value);
            }
        }
        /// <summary>
        /// Writes an integer score and always applies a solid fill of the given colour.
        /// </summary>
        private static void WriteScoreCell(ExcelRange cell, int score, Color backgroundColor)
        {
            cell.Value = score;
            cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
            cell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
        }
        #endregion

        #region Generating Council Performance Reports
        /// <summary>
        /// Collects one period's CQI rows for the prioritized facilities of a council. periodOffset
        /// moves from periodId to a neighbouring monthly period. A facility counts only when a
        /// prioritization whose period spans the target has a tier no higher than maximumTier.
        /// tierPrioritizations stays null unless evaluateTiers is set.
        /// </summary>
        public static List<TaskResultsCQIData> GenerateCouncilPerformanceReportData(DACDbContext db, int periodId, int councilId, out List<OrganizationUnitTier> tierPrioritizations,
            bool evaluateTiers,
            int maximumTier,
            int periodOffset = 0)
        {
            tierPrioritizations = null;
            // Turns off proxy creation on the passed context, which also affects later queries on
            // that context. Navigation properties of the loaded rows are then filled only from
            // entities loaded into the context below.
            db.Configuration.ProxyCreationEnabled = false;
            Period period = GetTargetPeriod(periodId, periodOffset, db);
            // Example: with maximumTier 3, a facility prioritized as tier 4 for a quarter
            // containing the target month is left out, as is one whose prioritization has no tier.
            var tempList = db.OrganizationUnitPrioritizations.Where(p => p.Facility.CouncilId == councilId && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate && p.Tier.HasValue && p.Tier.Value <= maximumTier).ToList();
            // Organization unit ids of the selected prioritizations; the data query matches
            // facilities against them.
            var targetIds = tempList.Select(u => u.OrganizationUnitId).ToList();

            // Rows of the target period whose facility is targeted, grouped per facility.
            var data = db.TaskResultsCQIDatas.Where(d => d.Facility.CouncilId == councilId && d.PeriodId == period.Id && targetIds.Contains(d.Facility.OrganizationUnitId)).GroupBy(d => d.FacilityId).Select(fd => fd).ToList();
            var tempData = new List<TaskResultsCQIData>();
            foreach (var d in data)
            {
                // Keeps the submission with the latest DateReceived for each facility. Example:
                // rows received on day 3 and day 10 keep the day 10 row.
                var getIt = d.OrderByDescending(f => f.DateReceived).First();
                tempData.Add(getIt);
            }
            // None of these lists is read by name afterwards. Loading periods, facilities with
            // region, council and type, routine tasks and pending syncs into the same context lets
            // Entity Framework fill the matching navigation properties of the tracked rows; the
            // next lines read d.Facility, which depends on this. TaskId and TaskResultsMetadataId
            // must have values, or .Value throws.
            var periodIds = tempData.Select(d => d.PeriodId).Distinct().ToList();
            var periods = db.Periods.Include(p => p.PeriodType).Where(p => periodIds.Contains(p.Id)).ToList();
            var facilityIds = tempData.Select(d => d.FacilityId).Distinct().ToList();
            var facilities = db.Facilities.Include(f => f.Region).Include(f => f.Council).Include(f => f.FacilityType).Where(f => facilityIds.Contains(f.Id)).ToList();
            var routineTaskIds = tempData.Select(d => d.TaskId.Value).Distinct().ToList();
            var routineTasks = db.RoutineTasks.Where(t => routineTaskIds.Contains(t.Id)).ToList();
            var taskResultsMetadataIds = tempData.Select(d => d.TaskResultsMetadataId.Value).Distinct().ToList();
            var taskResultsMetadataList = db.PendingSyncs.Where(m => taskResultsMetadataIds.Contains(m.Id)).ToList();
            // Computed after the facility load, since d.Facility is populated only once the
            // facility is in the context.
            var organizationUnitIds = tempData.Select(d => d.Facility.OrganizationUnitId).ToList();
            // DATIM ids come from the external system named DATIM. If one unit has several
            // mappings, the last one in the list wins.
            var datimEntities = db.ExternalSystemOrganizationUnits.Where(m => m.ExternalSystem.Name == "DATIM" && organizationUnitIds.Contains(m.OrganizationUnitId)).ToList();
            if (datimEntities.Count > 0)
            {
                foreach (var datimEntity in datimEntities)
                {
                    for (var i = 0; i < tempData.Count; i++)
                    {
                        var datumSing = tempData[i];
                        if (datumSing.Facility.OrganizationUnitId == datimEntity.OrganizationUnitId)
                        {
                            datumSing.DatimUid = datimEntity.UId;
                        }
                    }

                }
            }
            // Limited, as above, to prioritizations whose period contains the target period; they
            // set agency, partner and tier.
            var organizationUnitPrioritizations = db.OrganizationUnitPrioritizations.Include(p => p.ImplementingPartner).Include(p => p.ImplementingPartner.FundingAgency).Where(p => organizationUnitIds.Contains(p.OrganizationUnitId) && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate).ToList();

            // For a unit with several matching prioritizations, the last one processed wins.
            // OrganizeTierData runs only when that prioritization has a tier.
            if (organizationUnitPrioritizations.Count > 0)
            {
                foreach (var organizationUnitPrioritization in organizationUnitPrioritizations)
                {
                    for (var i = 0; i < tempData.Count; i++)
                    {
                        var datumSing = tempData[i];
                        if (datumSing.Facility.OrganizationUnitId == organizationUnitPrioritization.OrganizationUnitId)
                        {
                            datumSing.Agency = organizationUnitPrioritization.ImplementingPartner.FundingAgency.Name;
                            datumSing.Partner = organizationUnitPrioritization.ImplementingPartner.Name;
                            datumSing.Tier = organizationUnitPrioritization.Tier;
                            if (organizationUnitPrioritization.Tier.HasValue)
                                datumSing.OrganizeTierData(organizationUnitPrioritization.Tier.Value);
                        }
                    }
                }
            }

            // Denominators per tier come from tempList: every prioritized facility up to
            // maximumTier, whether or not it reported. Single throws if councilId has no
            // organization unit. Example: 4 tier-1 and 6 tier-2 facilities give two entries with
            // Count 4 and 6.
            if (evaluateTiers)
            {
                OrganizationUnit council = db.OrganizationUnits.Single(c => c.Id == councilId);
                tierPrioritizations = tempList.GroupBy(p => p.Tier.Value)
                                                              .Select(tier => new OrganizationUnitTier
                                                              {
                                                                  OrganizationUnit = council,
                                                                  Tier = tier.Key,
                                                                  Count = tier.Count()
                                                              })
                                                              .ToList();
            }

            return tempData;
        }

        /// <summary>
        /// Region version: the same selection steps, limited by RegionId. councilPriorizations
        /// counts prioritized facilities per council with no tier set, and the region table matches
        /// these by council name for its denominators.
        /// </summary>
        public static List<TaskResultsCQIData> GenerateRegionPerformanceReportData(DACDbContext db,
            int periodId, int regionId, out List<OrganizationUnitTier> tierPrioritizations,
            out List<OrganizationUnitTier> councilPriorizations,
            bool evaluateTiers,
            int maximumTier,
            int periodOffset = 0)
        {
            tierPrioritizations = null;
            councilPriorizations = null;
            db.Configuration.ProxyCreationEnabled = false;
            Period period = GetTargetPeriod(periodId, periodOffset, db);
            var tempList = db.OrganizationUnitPrioritizations.Include(p => p.Facility.Council).
                Where(p => p.Facility.RegionId == regionId && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate && p.Tier.HasValue && p.Tier.Value <= maximumTier).ToList();
            if (evaluateTiers)
            {
                // Groups by the included Council entity. The context tracks one instance per
                // entity, so facilities of the same council land in one group.
                councilPriorizations = tempList.GroupBy(s => s.Facility.Council).Select(cs =>
                                                                                            new OrganizationUnitTier
                                                                                            {
                                                                                                OrganizationUnit =
                                                                                                    cs.Key,
                                                                                                Count = cs.Count()
                                                                                            }).ToList();
            }
            var targetIds = tempList.Select(u => u.OrganizationUnitId).ToList();

            // Grouped first by council and then by facility, so tempData comes out council by
            // council, with one latest row per facility.
            var data = db.TaskResultsCQIDatas.Where(d => d.Facility.RegionId == regionId && d.PeriodId == period.Id && targetIds.Contains(d.Facility.OrganizationUnitId)).GroupBy(d => d.Facility.CouncilId.Value).Select(fd => fd).ToList();
            var tempData = new List<TaskResultsCQIData>();
            foreach (var s in data)
            {
                var ab = s.GroupBy(f => f.FacilityId).Select(fd => fd).ToList();
                foreach (var d in ab)
                {
                    var getIt = d.OrderByDescending(f => f.DateReceived).First();
                    tempData.Add(getIt);
                }
            }
            // Same context loads as in the council method; they attach Facility and the other
            // related entities to the tracked results.
            var periodIds = tempData.Select(d => d.PeriodId).Distinct().ToList();
            var periods = db.Periods.Include(p => p.PeriodType).Where(p => periodIds.Contains(p.Id)).ToList();
            var facilityIds = tempData.Select(d => d.FacilityId).Distinct().ToList();
            var facilities = db.Facilities.Include(f => f.Region).Include(f => f.Council).Include(f => f.FacilityType).Where(f => facilityIds.Contains(f.Id)).ToList();
            var routineTaskIds = tempData.Select(d => d.TaskId.Value).Distinct().ToList();
            var routineTasks = db.RoutineTasks.Where(t => routineTaskIds.Contains(t.Id)).ToList();
            var taskResultsMetadataIds = tempData.Select(d => d.TaskResultsMetadataId.Value).Distinct().ToList();
            var taskResultsMetadataList = db.PendingSyncs.Where(m => taskResultsMetadataIds.Contains(m.Id)).ToList();
            var organizationUnitIds = tempData.Select(d => d.Facility.OrganizationUnitId).ToList();
            // Agency, partner and tier come from prioritizations that span the target period,
            // without the tier filter. The last match for a unit wins.
            var organizationUnitPrioritizations = db.OrganizationUnitPrioritizations.Include(p => p.ImplementingPartner).Include(p => p.ImplementingPartner.FundingAgency).Where(p => organizationUnitIds.Contains(p.OrganizationUnitId) && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate).ToList();
            if (organizationUnitPrioritizations.Count > 0)
            {
                foreach (var organizationUnitPrioritization in organizationUnitPrioritizations)
                {
                    for (var i = 0; i < tempData.Count; i++)
                    {
                        var datumSing = tempData[i];
                        if (datumSing.Facility.OrganizationUnitId == organizationUnitPrioritization.OrganizationUnitId)
                        {
                            datumSing.Agency = organizationUnitPrioritization.ImplementingPartner.FundingAgency.Name;
                            datumSing.Partner = organizationUnitPrioritization.ImplementingPartner.Name;
                            datumSing.Tier = organizationUnitPrioritization.Tier;
                            if (organizationUnitPrioritization.Tier.HasValue)
                                datumSing.OrganizeTierData(organizationUnitPrioritization.Tier.Value);
                        }
                    }
                }
            }

            if (evaluateTiers)
            {
                // Single throws if regionId has no organization unit.
                OrganizationUnit region = db.OrganizationUnits.Single(c => c.Id == regionId);
                tierPrioritizations = tempList.GroupBy(p => p.Tier.Value)
                                                              .Select(tier => new OrganizationUnitTier
                                                              {
                                                                  OrganizationUnit = region,
                                                                  Tier = tier.Key,
                                                                  Count = tier.Count()
                                                              })
                                                              .ToList();
            }

            return tempData;
        }

        /// <summary>
        /// Partner version: facilities are selected by the prioritization's ImplementingPartnerId,
        /// across all regions. regionPriorizations counts prioritized facilities per region for the
        /// partner's region table.
        /// </summary>
        public static List<TaskResultsCQIData> GeneratePartnerPerformanceReportData(DACDbContext db,
            int periodId, int partnerId, out List<OrganizationUnitTier> tierPrioritizations,
            out List<OrganizationUnitTier> regionPriorizations,
            bool evaluateTiers,
            int maximumTier,
            int periodOffset = 0)
        {
            tierPrioritizations = null;
            regionPriorizations = null;
            db.Configuration.ProxyCreationEnabled = false;
            Period period = GetTargetPeriod(periodId, periodOffset, db);
            var tempList = db.OrganizationUnitPrioritizations.Include(p => p.Facility.Region).
                Where(p => p.ImplementingPartnerId == partnerId && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate && p.Tier.HasValue && p.Tier.Value <= maximumTier).ToList();
            if (evaluateTiers)
            {
                regionPriorizations = tempList.GroupBy(s => s.Facility.Region).Select(cs =>
                                                                                            new OrganizationUnitTier
                                                                                            {
                                                                                                OrganizationUnit =
                                                                                                    cs.Key,
                                                                                                Count = cs.Count()
                                                                                            }).ToList();
            }
            var targetIds = tempList.Select(u => u.OrganizationUnitId).ToList();

            // No region or council filter applies here; the period and the targeted units decide.
            // Results are grouped by region, then reduced to one latest row per facility.
            var data = db.TaskResultsCQIDatas.Where(d => d.PeriodId == period.Id && targetIds.Contains(d.Facility.OrganizationUnitId)).GroupBy(d => (int)d.Facility.RegionId).Select(fd => fd).ToList();
            var tempData = new List<TaskResultsCQIData>();
            foreach (var s in data)
            {
                var ab = s.GroupBy(f => f.FacilityId).Select(fd => fd).ToList();
                foreach (var d in ab)
                {
                    var getIt = d.OrderByDescending(f => f.DateReceived).First();
                    tempData.Add(getIt);
                }
            }
            var periodIds = tempData.Select(d => d.PeriodId).Distinct().ToList();
            var periods = db.Periods.Include(p => p.PeriodType).Where(p => periodIds.Contains(p.Id)).ToList();
            var facilityIds = tempData.Select(d => d.FacilityId).Distinct().ToList();
            var facilities = db.Facilities.Include(f => f.Region).Include(f => f.Council).Include(f => f.FacilityType).Where(f => facilityIds.Contains(f.Id)).ToList();
            var routineTaskIds = tempData.Select(d => d.TaskId.Value).Distinct().ToList();
            var routineTasks = db.RoutineTasks.Where(t => routineTaskIds.Contains(t.Id)).ToList();
            var taskResultsMetadataIds = tempData.Select(d => d.TaskResultsMetadataId.Value).Distinct().ToList();
            var taskResultsMetadataList = db.PendingSyncs.Where(m => taskResultsMetadataIds.Contains(m.Id)).ToList();
            var organizationUnitIds = tempData.Select(d => d.Facility.OrganizationUnitId).ToList();
            var organizationUnitPrioritizations = db.OrganizationUnitPrioritizations.Include(p => p.ImplementingPartner).Include(p => p.ImplementingPartner.FundingAgency).Where(p => organizationUnitIds.Contains(p.OrganizationUnitId) && p.Period.StartDate <= period.StartDate && period.EndDate <= p.Period.EndDate).ToList();
            if (organizationUnitPrioritizations.Count > 0)
            {
                foreach (var organizationUnitPrioritization in organizationUnitPrioritizations)
                {
                    for (var i = 0; i < tempData.Count; i++)
                    {
                        var datumSing = tempData[i];
                        if (datumSing.Facility.OrganizationUnitId == organizationUnitPrioritization.OrganizationUnitId)
                        {
                            datumSing.Agency = organizationUnitPrioritization.ImplementingPartner.FundingAgency.Name;
                            datumSing.Partner = organizationUnitPrioritization.ImplementingPartner.Name;
                            datumSing.Tier = organizationUnitPrioritization.Tier;
                            if (organizationUnitPrioritization.Tier.HasValue)
                                datumSing.OrganizeTierData(organizationUnitPrioritization.Tier.Value);
                        }
                    }
                }
            }

            if (evaluateTiers)
            {
                // The partner is not an organization unit, so each tier entry gets a new
                // OrganizationUnit carrying only the partner's name. Single throws if partnerId is
                // unknown.
                ImplementingPartner partner = db.ImplementingPartners.Single(c => c.Id == partnerId);
                tierPrioritizations = tempList.GroupBy(p => p.Tier.Value)
                                                              .Select(tier => new OrganizationUnitTier
                                                              {
                                                                  OrganizationUnit = new OrganizationUnit { Name = partner.Name },
                                                                  Tier = tier.Key,
                                                                  Count = tier.Count()
                                                              })
                                                              .ToList();
            }

            return tempData;
        }

        /// <summary>
        /// Resolves the report period. An offset of 0 returns periodId's own period. Each step
        /// moves to the MONTHLY period that starts the day after (positive offset) or ends the day
        /// before (negative offset) the current one. Single throws when none or more than one
        /// matches. Example: offset -2 from a March period steps to February, then January.
        /// </summary>
        private static Period GetTargetPeriod(int periodId, int periodOffset,
            DACDbContext db)
        {
            Period period = db.Periods.Where(p => p.Id == periodId).Single();
            int offset = Math.Abs(periodOffset);
            for (int a = 0; a < offset; a++)
            {
                if (periodOffset > 0)
                {
                    // The date is computed outside the query because LINQ to Entities cannot
                    // translate DateTime.AddDays.
                    var startDate = period.EndDate.AddDays(1);
                    period = db.Periods.Where(p => p.StartDate == startDate && p.PeriodType.Name == "MONTHLY").Single();
                }
                else
                {
                    var endDate = period.StartDate.AddDays(-1);
                    period = db.Periods.Where(p => p.EndDate == endDate && p.PeriodType.Name == "MONTHLY").Single();
                }
            }
            return period;
        }
        #endregion
    }
}
