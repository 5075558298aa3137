using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using DataModels.Databases;
using DataModels.Models.Administration;
using DataModels.Models.Reporting;
using MessageBox = System.Windows.Forms.MessageBox;
using Rectangle = iTextSharp.text.Rectangle;

namespace UIComponents.HelperClasses.CQI
{
    public class SitePerformanceReportGenerator
    {
        private const float DEFAULT_TOP_PADDING = 6;
        private const float DEFAULT_BOTTOM_PADDING = 8;
        private const float DEFAULT_LEFT_PADDING = 6;
        private const string VERSION = "2.0 Beta";
        private const float TABLE_CONTENTS_FONT_SIZE = 10;

        #region Contructor properties

        private int spacing;
        private int targetPeriodReportedFacilities;
        private readonly List<QuickCQIData> data0, data1, data2;
        private readonly List<QuartelyData> data;
        private QuickCQIData datum0, datum1, datum2;
        private Period period0, period1, period2;
        private Font valueFont;
        private ReportType reportType;

        #endregion

        #region constructors

        public SitePerformanceReportGenerator(ReportType reportType, QuickCQIData datum0,
            QuickCQIData datum1, QuickCQIData datum2,
            int spacing = 2, float valueFontSize = 10)
            : this(reportType, (List<QuickCQIData>)null, null, null, spacing, valueFontSize)
        {
            dataQualityCalculator = new DataQualityCalculator();
            data0 = new List<QuickCQIData> { datum0 };
            data1 = new List<QuickCQIData> { datum1 };
            data2 = new List<QuickCQIData> { datum2 };
            this.datum0 = datum0;
            this.datum1 = datum1;
            this.datum2 = datum2;
            period0 = datum0?.Period;
            period1 = datum1?.Period;
            period2 = datum2?.Period;
        }

        private DataQualityCalculator dataQualityCalculator = null;

        protected DataModels.Databases.DACDbContext db = new DACDbContext();
        public SitePerformanceReportGenerator(ReportType reportType,
            List<QuickCQIData> data0, List<QuickCQIData> data1, List<QuickCQIData> data2,
            int spacing = 2, float valueFontSize = 10, string partner = "", bool ExportToExcel = false)
        {
            dataQualityCalculator = new DataQualityCalculator();
            this.reportType = reportType;
            this.data0 = data0;
            this.data1 = data1;
            this.data2 = data2;
            this.spacing = spacing;
            this.targetPeriodReportedFacilities = data0 != null ? data0.Count() : 0;
            valueFont = FontFactory.GetFont("Helvetica");
            valueFont.Size = valueFontSize;

            data = new List<QuartelyData>();
            if (data0 != null && data0.Count > 0)
            {
                period0 = data0.First().Period;

                if (!ExportToExcel)
                {
                    foreach (var d in data0)
                    {
                        datum0 += d;
                        var quart = new QuartelyData { QuickData0 = d };
                        data.Add(quart);
                    }
                }
                else
                {
                    foreach (var d in data0) datum0 += d;
                }

                if (reportType == ReportType.COUNCIL_REPORT)
                {
                    var dbCouncilTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForCouncils("1,2,3,4", datum0.Period.Id.ToString(), datum0.Region, "");
                    var val = dbCouncilTxCurrPriorities.Where(d => d.Council.Equals(datum0.Council) && d.PeriodId == datum0.Period.Id).Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum0.TX_CURR_DataQuality_Denom) datum0.TX_CURR_DataQuality_Denom = val;
                }
                else if (reportType == ReportType.REGION_REPORT)
                {
                    var dbRegionTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForRegions("1,2,3,4", datum0.Period.Id.ToString(), "");
                    var val = dbRegionTxCurrPriorities
                                                  .Where(d => d.Region.Equals(datum0.Region) && d.PeriodId == datum0.Period.Id)
                                                  .Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum0.TX_CURR_DataQuality_Denom) datum0.TX_CURR_DataQuality_Denom = val;
                }
                else if (reportType == ReportType.PARTNER_REPORT)
                {
                    var dbPartnerTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForPartners("1,2,3,4", datum0.Period.Id.ToString(), partner);
                    var val = dbPartnerTxCurrPriorities.Where(d => d.Partner.Equals(datum0.Partner) && d.PeriodId == datum0.Period.Id).Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum0.TX_CURR_DataQuality_Denom) datum0.TX_CURR_DataQuality_Denom = val;
                }
            }
            if (data1 != null && data1.Count > 0)
            {
                period1 = data1.First().Period;

                foreach (var d in data1)
                {
                    datum1 += d;
                    var quart = data.SingleOrDefault(i => i.QuickData0?.FacilityId == d.FacilityId);

                    if (quart != null) quart.QuickData1 = d;
                }

                if (reportType == ReportType.COUNCIL_REPORT)
                {
                    var dbCouncilTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForCouncils("1,2,3,4", datum1.Period.Id.ToString(), datum1.Region, "");

                    var val = dbCouncilTxCurrPriorities
                                        .Where(d => d.Council.Equals(datum1.Council) && d.PeriodId == datum1.Period.Id)
                                        .Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum1.TX_CURR_DataQuality_Denom) datum1.TX_CURR_DataQuality_Denom = val;
                }
                else if (reportType == ReportType.REGION_REPORT)
                {
                    var dbRegionTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForRegions("1,2,3,4", datum1.Period.Id.ToString(), "");

                    var val = dbRegionTxCurrPriorities
                                        .Where(d => d.Region.Equals(datum1.Region) && d.PeriodId == datum1.Period.Id)
                                        .Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum1.TX_CURR_DataQuality_Denom) datum1.TX_CURR_DataQuality_Denom = val;
                }
                else if (reportType == ReportType.PARTNER_REPORT)
                {
                    var dbPartnerTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForPartners("1,2,3,4", datum1.Period.Id.ToString(), partner);

                    var val = dbPartnerTxCurrPriorities.Where(d => d.Partner.Equals(datum1.Partner) && d.PeriodId == datum1.Period.Id).Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum1.TX_CURR_DataQuality_Denom) datum1.TX_CURR_DataQuality_Denom = val;
                }
            }
            if (data2 != null && data2.Count > 0)
            {
                period2 = data2.First().Period;

                foreach (var d in data2)
                {
                    datum2 += d;
                    var quart = data.SingleOrDefault(i => i.QuickData0?.FacilityId == d.FacilityId);

                    if (quart != null) quart.QuickData2 = d;
                }

                if (reportType == ReportType.COUNCIL_REPORT)
                {
                    var dbCouncilTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForCouncils("1,2,3,4", datum2.Period.Id.ToString(), datum2.Region, "");

                    var val = dbCouncilTxCurrPriorities
                                        .Where(d => d.Council.Equals(datum2.Council) && d.PeriodId == datum2.Period.Id)
                                        .Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum2.TX_CURR_DataQuality_Denom) datum2.TX_CURR_DataQuality_Denom = val;
                }
                else if (reportType == ReportType.REGION_REPORT)
                {
                    var dbRegionTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForRegions("1,2,3,4", datum2.Period.Id.ToString(), "");

                    var val = dbRegionTxCurrPriorities
                                        .Where(d => d.Region.Equals(datum2.Region) && d.PeriodId == datum2.Period.Id)
                                        .Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum2.TX_CURR_DataQuality_Denom) datum2.TX_CURR_DataQuality_Denom = val;
                }
                else if (reportType == ReportType.PARTNER_REPORT)
                {
                    var dbPartnerTxCurrPriorities = dataQualityCalculator.GetTxCurrDataQualityDenomForPartners("1,2,3,4", datum2.Period.Id.ToString(), partner);

                    var val = dbPartnerTxCurrPriorities.Where(d => d.Partner.Equals(datum2.Partner) && d.PeriodId == datum2.Period.Id).Select(d => d.TX_CURR_DataQuality_Denom).Single();

                    if (val != datum2.TX_CURR_DataQuality_Denom) datum2.TX_CURR_DataQuality_Denom = val;
                }
            }
        }

        #endregion

        #region PDF Code

        /// <summary>
        ///     Site report heading
        /// </summary>
        /// <param name="data"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static PdfPTable CreateSiteReportHeaderTable(QuickCQIData data, string version)
        {
            var table = new PdfPTable(2);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            table.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            table.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            table.SetTotalWidth(new[] { 50f, 50f });
            table.WidthPercentage = 100;

            var regularFont = FontFactory.GetFont("Helvetica");
            var largeFont = FontFactory.GetFont("Helvetica-Bold");
            var redBoldLabelFont = FontFactory.GetFont("Helvetica-Bold");
            redBoldLabelFont.Color = BaseColor.Red;

            Phrase phrase;
            PdfPCell cell;
            phrase = new Phrase($"VERSION {version}", redBoldLabelFont);
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = Rectangle.NO_BORDER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Site Name: ", regularFont));
            phrase.Add(new Phrase(data.Facility, largeFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);
            phrase = new Phrase();
            phrase.Add(new Phrase("MOH_ID: ", regularFont));
            phrase.Add(new Phrase(data.MOH_Uid, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("DATIM_ID: ", regularFont));
            phrase.Add(new Phrase(data.DATIM_Uid, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", regularFont));
            phrase.Add(new Phrase(data.Agency, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner: ", regularFont));
            phrase.Add(new Phrase(data.Partner, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Region: ", regularFont));
            phrase.Add(new Phrase(data.Region, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Council: ", regularFont));
            phrase.Add(new Phrase(data.Council, largeFont));
            table.AddCell(phrase);

            var tier = string.Empty;

            if (data.Tier.HasValue) tier = data.Tier.ToString();

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier: ", regularFont));
            phrase.Add(new Phrase(tier, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", regularFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("TELBEZO2 Version: ", regularFont));
            phrase.Add(new Phrase(data.TELBEZO2Version, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("TELBEZO Analytics Version: ", regularFont));
            phrase.Add(new Phrase(data.DACVersion, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Date Generated: ", regularFont));
            phrase.Add(new Phrase($"{data.DateGenerated:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Date Received: ", regularFont));
            phrase.Add(new Phrase($"{data.DateReceived:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            return table;
        }

        /// <summary>
        ///     Council report heading
        /// </summary>
        /// <param name="data"></param>
        /// <param name="version"></param>
        /// <param name="reportingSites"></param>
        /// <param name="tierPrioritizations"></param>
        /// <returns></returns>
        private static PdfPTable CreateCouncilReportHeaderTable(QuickCQIData data, string version, int reportingSites,
            List<OrganizationUnitTier> tierPrioritizations, List<QuartelyData> quartelyDatas)
        {
            var table = new PdfPTable(2);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            table.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            table.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            table.SetTotalWidth(new[] { 50f, 50f });
            table.WidthPercentage = 100;

            var regularFont = FontFactory.GetFont("Helvetica");
            var largeFont = FontFactory.GetFont("Helvetica-Bold");
            var redBoldLabelFont = FontFactory.GetFont("Helvetica-Bold");
            redBoldLabelFont.Color = BaseColor.Red;

            var uidTier1 = 0;
            var uidTier2 = 0;
            var uidTier3 = 0;
            var uidTier4 = 0;
            var uidTier5 = 0;

            foreach (var tierPri in tierPrioritizations)
                if (tierPri.Tier == 1) uidTier1 += tierPri.Count;
                else if (tierPri.Tier == 2) uidTier2 += tierPri.Count;
                else if (tierPri.Tier == 3) uidTier3 += tierPri.Count;
                else if (tierPri.Tier == 4) uidTier4 += tierPri.Count;
                else if (tierPri.Tier == 5) uidTier5 += tierPri.Count;

            var countUids = uidTier1 + uidTier2 + uidTier3 + uidTier4;

            Phrase phrase;
            PdfPCell cell;
            phrase = new Phrase($"VERSION {version}", redBoldLabelFont);
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = Rectangle.NO_BORDER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Council Name: ", regularFont));

            var councilName = data.Council;
            var regionName = data.Region;

            if (!string.IsNullOrWhiteSpace(regionName)) councilName += $" ({regionName})";

            phrase.Add(new Phrase(councilName, largeFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            cell.BackgroundColor = tierGroupingColor;
            table.AddCell(cell);

            phrase = new Phrase();
            var submittedAgency = GetSubmittedAgency(quartelyDatas);
            var labelAgency = submittedAgency.Contains(",") ? "Agencies: " : "Agency: ";
            phrase.Add(new Phrase(labelAgency, regularFont));
            phrase.Add(new Phrase(submittedAgency, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            var submittedPartner = GetSubmittedPartner(quartelyDatas);
            var labelPartner = submittedPartner.Contains(",") ? "Partners: " : "Partner: ";
            phrase.Add(new Phrase(labelPartner, regularFont));
            phrase.Add(new Phrase(submittedPartner, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{reportingSites}/{countUids}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", regularFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 1 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier1.GetValueOrDefault()}/{uidTier1}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 2 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier2.GetValueOrDefault()}/{uidTier2}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 3 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier3.GetValueOrDefault()}/{uidTier3}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 4 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier4.GetValueOrDefault()}/{uidTier4}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Generated: ", regularFont));
            phrase.Add(new Phrase($"{data.DateGenerated:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Received: ", regularFont));
            phrase.Add(new Phrase($"{data.DateReceived:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            return table;
        }

        /// <summary>
        ///     Region report header
        /// </summary>
        /// <param name="data"></param>
        /// <param name="version"></param>
        /// <param name="reportingSites"></param>
        /// <param name="tierPrioritizations"></param>
        /// <returns></returns>
        private static PdfPTable CreateRegionReportHeaderTable(QuickCQIData data, string version, int reportingSites,
            List<OrganizationUnitTier> tierPrioritizations, List<QuartelyData> quartelyDatas)
        {
            var table = new PdfPTable(2);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            table.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            table.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            table.SetTotalWidth(new[] { 50f, 50f });
            table.WidthPercentage = 100;

            var regularFont = FontFactory.GetFont("Helvetica");
            var largeFont = FontFactory.GetFont("Helvetica-Bold");
            var redBoldLabelFont = FontFactory.GetFont("Helvetica-Bold");
            redBoldLabelFont.Color = BaseColor.Red;

            var uidTier1 = 0;
            var uidTier2 = 0;
            var uidTier3 = 0;
            var uidTier4 = 0;
            var uidTier5 = 0;

            foreach (var tierPri in tierPrioritizations)
                if (tierPri.Tier == 1) uidTier1 += tierPri.Count;
                else if (tierPri.Tier == 2) uidTier2 += tierPri.Count;
                else if (tierPri.Tier == 3) uidTier3 += tierPri.Count;
                else if (tierPri.Tier == 4) uidTier4 += tierPri.Count;
                else if (tierPri.Tier == 5) uidTier5 += tierPri.Count;

            var countUids = uidTier1 + uidTier2 + uidTier3 + uidTier4;

            Phrase phrase;
            PdfPCell cell;
            phrase = new Phrase($"VERSION {version}", redBoldLabelFont);
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = Rectangle.NO_BORDER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Region Name: ", regularFont));

            var regionName = data.Region;
            if (string.IsNullOrWhiteSpace(regionName)) regionName = data?.FacilityInfo?.Region?.Name;

            phrase.Add(new Phrase(regionName, largeFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            cell.BackgroundColor = tierGroupingColor;
            table.AddCell(cell);

            phrase = new Phrase();
            var submittedAgency = GetSubmittedAgency(quartelyDatas);
            var labelAgency = submittedAgency.Contains(",") ? "Agencies: " : "Agency: ";
            phrase.Add(new Phrase(labelAgency, regularFont));
            phrase.Add(new Phrase(submittedAgency, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            var submittedPartner = GetSubmittedPartner(quartelyDatas);
            var labelPartner = submittedPartner.Contains(",") ? "Partners: " : "Partner: ";
            phrase.Add(new Phrase(labelPartner, regularFont));
            phrase.Add(new Phrase(submittedPartner, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{reportingSites}/{countUids}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", regularFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 1 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier1.GetValueOrDefault()}/{uidTier1}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 2 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier2.GetValueOrDefault()}/{uidTier2}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 3 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier3.GetValueOrDefault()}/{uidTier3}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 4 Facilities Reporting: ", regularFont));
            phrase.Add(new Phrase($"{data.Tier4.GetValueOrDefault()}/{uidTier4}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Generated: ", regularFont));
            phrase.Add(new Phrase($"{data.DateGenerated:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Received: ", regularFont));
            phrase.Add(new Phrase($"{data.DateReceived:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            return table;
        }

        /// <summary>
        ///     Partner report heading
        /// </summary>
        /// <param name="data"></param>
        /// <param name="version"></param>
        /// <param name="reportingSites"></param>
        /// <param name="tierPrioritizations"></param>
        /// <returns></returns>
        private static PdfPTable CreatePartnerReportHeaderTable(QuickCQIData data, string version, int reportingSites,
            List<OrganizationUnitTier> tierPrioritizations, List<QuartelyData> quartelyDatas)
        {
            var table = new PdfPTable(2);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            table.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            table.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            table.SetTotalWidth(new[] { 50f, 50f });
            table.WidthPercentage = 100;

            var regularFont = FontFactory.GetFont("Helvetica");
            var largeFont = FontFactory.GetFont("Helvetica-Bold");
            var redBoldLabelFont = FontFactory.GetFont("Helvetica-Bold");
            redBoldLabelFont.Color = BaseColor.Red;

            var uidTier1 = 0;
            var uidTier2 = 0;
            var uidTier3 = 0;
            var uidTier4 = 0;
            var uidTier5 = 0;

            foreach (var tierPri in tierPrioritizations)
                if (tierPri.Tier == 1) uidTier1 += tierPri.Count;
                else if (tierPri.Tier == 2) uidTier2 += tierPri.Count;
                else if (tierPri.Tier == 3) uidTier3 += tierPri.Count;
                else if (tierPri.Tier == 4) uidTier4 += tierPri.Count;
                else if (tierPri.Tier == 5) uidTier5 += tierPri.Count;

            var countUids = uidTier1 + uidTier2 + uidTier3 + uidTier4;

            Phrase phrase;
            PdfPCell cell;
            phrase = new Phrase($"VERSION {version}", redBoldLabelFont);
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = Rectangle.NO_BORDER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Partner Name: ", regularFont));

            var partnerName = data.Partner;

            phrase.Add(new Phrase(partnerName, largeFont));
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            cell.BackgroundColor = tierGroupingColor;
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase("Agency: ", regularFont));
            phrase.Add(new Phrase(data.Agency, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            var submittedAgency = GetSubmittedRegion(quartelyDatas);
            var labelRegion = submittedAgency.Contains(",") ? "Regions: " : "Region: ";
            phrase.Add(new Phrase(labelRegion, regularFont));
            phrase.Add(new Phrase(submittedAgency, largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Facilities Reporting: ", regularFont));

            var percentage = (1d * (double)reportingSites) / countUids;
            var percentageText = (percentage * 100d).ToString("#.#");
            phrase.Add(new Phrase($"{reportingSites}/{countUids} ({percentageText}%)", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Reporting Period: ", regularFont));
            phrase.Add(new Phrase($"{data.Period?.Description}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 1 Facilities Reporting: ", regularFont));
            percentage = (1d * data.Tier1.GetValueOrDefault()) / uidTier1;
            phrase.Add(new Phrase($"{data.Tier1.GetValueOrDefault()}/{uidTier1} ({percentage:P0})", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 2 Facilities Reporting: ", regularFont));
            percentage = (1d * data.Tier2.GetValueOrDefault()) / uidTier2;
            phrase.Add(new Phrase($"{data.Tier2.GetValueOrDefault()}/{uidTier2} ({percentage:P0})", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 3 Facilities Reporting: ", regularFont));
            percentage = (1d * data.Tier3.GetValueOrDefault()) / uidTier3;
            phrase.Add(new Phrase($"{data.Tier3.GetValueOrDefault()}/{uidTier3} ({percentage:P0})", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Tier 4 Facilities Reporting: ", regularFont));
            percentage = (1d * data.Tier4.GetValueOrDefault()) / uidTier4;
            phrase.Add(new Phrase($"{data.Tier4.GetValueOrDefault()}/{uidTier4} ({percentage:P0})", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Generated: ", regularFont));
            phrase.Add(new Phrase($"{data.DateGenerated:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            phrase = new Phrase();
            phrase.Add(new Phrase("Last Date Received: ", regularFont));
            phrase.Add(new Phrase($"{data.DateReceived:yyyy-MM-dd}", largeFont));
            table.AddCell(phrase);

            return table;
        }

        private static PdfPTable CreateScoreSummaryTable(PerformanceData data)
        {
            var table = new PdfPTable(2);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingTop = DEFAULT_TOP_PADDING;
            table.DefaultCell.PaddingBottom = DEFAULT_BOTTOM_PADDING;
            table.DefaultCell.PaddingLeft = DEFAULT_LEFT_PADDING;
            table.SetTotalWidth(new[] { 50f, 50f });
            table.WidthPercentage = 100;

            var regularFont = FontFactory.GetFont("Helvetica");
            var redLargeFont = FontFactory.GetFont("Helvetica-Bold");
            redLargeFont.Color = BaseColor.Red;

            Phrase phrase;
            PdfPCell cell;
            phrase = new Phrase(string.Format("Overall Score: {0:P0} ({1}/{2})", data.Score, data.ScoreNum,
                                data.ScoreDenom), redLargeFont);
            cell = new PdfPCell(phrase)
            {
                Colspan = 2,
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_CENTER
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase($"Data Quality Score {data.DataQualityScore:P0} ({data.DataQualityScoreNum}/{data.DataQualityScoreDenom})", regularFont));
            cell = new PdfPCell(phrase)
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            phrase = new Phrase();
            phrase.Add(new Phrase($"Service Delivery Score {data.ServiceDeliveryScore:P0} ({data.ServiceDeliveryScoreNum}/{data.ServiceDeliveryScoreDenom})", regularFont));
            cell = new PdfPCell(phrase)
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            return table;
        }

        private static PdfPTable CreateScoreSummaryTable(List<PerformanceData> data, bool simple = true)
        {
            var len = data.Count;
            var scores = new int?[len];
            var scoreNums = new int?[len];
            var scoreDenoms = new int?[len];

            var dqScores = new int?[len];
            var dqsNum = new int?[len];
            var dqsDenom = new int?[len];

            var sdScores = new int?[len];
            var sdNum = new int?[len];
            var sdDenom = new int?[len];
            var maxScore = 100;
            var maxScoreIndex = 0;
            var maxDataQualityScoreIndex = 0;
            var maxServiceDeliveryScoreIndex = 0;

            for (var i = 0; i < len; i++)
            {
                var datum = data[i];

                if (datum.QuickCqiData != null)
                {
                    dqsNum[i] = datum.DataQualityScoreNum;
                    dqsDenom[i] = datum.DataQualityScoreDenom;
                    dqScores[i] = Convert.ToInt32(datum.DataQualityScore * 100d);
                }

                var maxDqScore = data[maxDataQualityScoreIndex].DataQualityScore;

                if (dqScores[i] > maxDqScore) maxDataQualityScoreIndex = i;

                if (datum.QuickCqiData != null)
                {
                    sdNum[i] = datum.ServiceDeliveryScoreNum;
                    sdDenom[i] = datum.ServiceDeliveryScoreDenom;
                    sdScores[i] = datum.HasDerivedDenom
                                       ? Convert.ToInt32(datum.__ServiceDeliveryScore)
                                       : Convert.ToInt32(datum.ServiceDeliveryScore * 100d);
                }

                var maxSdScore = data[maxServiceDeliveryScoreIndex].ServiceDeliveryScore;

                if (sdScores[i] > maxSdScore) maxServiceDeliveryScoreIndex = i;

                if (datum.QuickCqiData != null)
                {
                    scores[i] = datum.HasDerivedDenom
                                    ? Convert.ToInt32(datum.__Score)
                                    : Convert.ToInt32(datum.Score * 100d);

                    scoreNums[i] = datum.HasDerivedDenom ? datum.__ScoreNum : datum.ScoreNum;

                    scoreDenoms[i] = datum.HasDerivedDenom ? datum.__ScoreDenom : datum.ScoreDenom;
                }

                var maxscore = data[maxScoreIndex].Score;

                if (scores[i] > maxscore) maxScoreIndex = i;
            }

            var table = CreateTable();

            var headers = new[]
                          {
                              string.Empty,
                              data[2].QuickCqiData?.Period?.ShortDescription,
                              data[1].QuickCqiData?.Period?.ShortDescription,
                              data[0].QuickCqiData?.Period?.ShortDescription, "Max"
                          };

            if (simple) headers[headers.Length - 1] = "Max Score Possible";

            AddTableTitle(headers, table, TABLE_CONTENTS_FONT_SIZE, TABLE_CONTENTS_FONT_SIZE);

            if (simple)
            {
                AddSummaryTableRow("Overall Score", scores, maxScore, table);

                AddSummaryTableRow("Data Quality Score*", dqScores, dqsDenom.First(), table);
                AddSummaryTableRow("Service Delivery Score**", sdScores, sdDenom.First(), table);
            }
            else
            {
                AddSummaryTableRow("Overall Score", scores, scoreNums, scoreDenoms, maxScoreIndex, table);

                AddSummaryTableRow("Data Quality Score*", dqScores, dqsNum, dqsDenom, maxDataQualityScoreIndex, table);
                AddSummaryTableRow("Service Delivery Score**", sdScores, sdNum, sdDenom, maxServiceDeliveryScoreIndex, table);
            }

            var lbContributingValuesVisitDataQuality = "*Derived from Section B below.";
            var lbContributingValuesServiceDelivery = "**Derived from Sections C, D, E and F below";

            var lbContributingValuesVisitDataQualityRev = new Paragraph(lbContributingValuesVisitDataQuality);
            var lbContributingValuesServiceDelivery2 = new Paragraph(lbContributingValuesServiceDelivery);

            var cell = new PdfPCell
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING,
                           HorizontalAlignment = iTextSharp.text.Element.ALIGN_LEFT,
                           Border = Rectangle.NO_BORDER,
                           Colspan = table.NumberOfColumns
                       };
            cell.AddElement(lbContributingValuesVisitDataQualityRev);
            cell.AddElement(lbContributingValuesServiceDelivery2);

            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            return table;
        }

        private static PdfPCell AddSummaryTableRow(string header, int?[] scores, int?[] scoreNums, int?[] scoreDenoms, int maxScoreIndex, PdfPTable table)
        {
            var cell = new PdfPCell(new Phrase(header))
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING,
                           HorizontalAlignment = Element.ALIGN_LEFT
                       };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            for (var i = scores.Length - 1; i >= 0; i--)
            {
                var contents = string.Format("{0:P0} ({1}/{2})", scores[i], scoreNums[i], scoreDenoms[i]);

                if (i == 0) AddTableCell(contents, table, latestMonthColor);
                else AddTableCell(contents, table);
            }

            var maxScoreString = string.Format("{0:P0} ({1}/{2})", scores[maxScoreIndex], scoreNums[maxScoreIndex],
                                               scoreDenoms[maxScoreIndex]);
            AddTableCell(maxScoreString, table);

            return cell;
        }

        private static PdfPCell AddSummaryTableRow(string header, double?[] scores, int maxScoreIndex, PdfPTable table, bool simple)
        {
            var cell = new PdfPCell(new Phrase(header))
            {
                PaddingTop = DEFAULT_TOP_PADDING,
                PaddingBottom = DEFAULT_BOTTOM_PADDING,
                PaddingLeft = DEFAULT_LEFT_PADDING,
                HorizontalAlignment = Element.ALIGN_LEFT
            };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            if (simple)
            {
                for (var i = scores.Length - 1; i >= 0; i--)
                {
                    var score = (int)(scores[i] * 100).Value;
                    if (i == 0) AddTableCell(score.ToString(), table, latestMonthColor);
                    else AddTableCell(score.ToString(), table);
                }

                var maxScoreString = string.Format("({0})", maxScoreIndex);
                AddTableCell(maxScoreString, table);
            }
            else
            {
                for (var i = scores.Length - 1; i >= 0; i--)
                {
                    var contents = string.Format("{0:P0}", scores[i]);

                    if (i == 0) AddTableCell(contents, table, latestMonthColor);
                    else AddTableCell(contents, table);
                }

                var maxScoreString = string.Format("{0:P0}", scores[maxScoreIndex]);
                AddTableCell(maxScoreString, table);
            }

            return cell;
        }

        private static PdfPCell AddSummaryTableRow(string header, int?[] scores, int? maxScore, PdfPTable table)
        {
            var cell = new PdfPCell(new Phrase(header))
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING,
                           HorizontalAlignment = Element.ALIGN_LEFT
                       };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            table.AddCell(cell);

            for (var i = scores.Length - 1; i >= 0; i--)
            {
                var contents = scores[i].ToString();

                if (i == 0) AddTableCell(contents, table, latestMonthColor);
                else AddTableCell(contents.ToString(), table);
            }

            var maxScoreString = $"({maxScore})";
            AddTableCell(maxScoreString, table);

            return cell;
        }

        private static void AddTableCell(string text, PdfPTable table, BaseColor backgroundColor = null)
        {
            var cell = new PdfPCell(new Phrase(text))
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING,
                           HorizontalAlignment = Element.ALIGN_CENTER
                       };
            cell.SetLeading(table.DefaultCell.Leading, 1);
            if (backgroundColor != null) cell.BackgroundColor = backgroundColor;

            table.AddCell(cell);
        }

        private static PdfPTable CreateTable(float[] widths = null)
        {
            if (widths == null)
                widths = DEFAULT_TABLE_WIDTHS;

            var table = new PdfPTable(widths.Length);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingBottom = table.DefaultCell.PaddingBottom * 2;
            table.DefaultCell.PaddingLeft = table.DefaultCell.PaddingLeft * 2;
            table.SetTotalWidth(widths);
            table.WidthPercentage = 100;

            return table;
        }

        private static void AddTableTitle(string[] headers, PdfPTable table, Font tableHeaderFont,
            BaseColor tableHeaderBackgroundColor, float paddingTop = 10, float paddingBottom = 10)
        {
            table.DefaultCell.BackgroundColor = tableHeaderBackgroundColor;
            table.DefaultCell.PaddingTop = paddingTop;
            table.DefaultCell.PaddingBottom = paddingBottom;
            table.AddCell(new Phrase(headers.First(), tableHeaderFont));
            table.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;

            for (var i = 1; i < headers.Length; i++)
            {
                var title = headers[i];
                table.AddCell(new Phrase(title, tableHeaderFont));
            }
        }
        private static void AddTableTitle(string[] headers, PdfPTable table, float paddingTop = 10, float paddingBottom = 10)
        {
            var tableHeaderFont = FontFactory.GetFont("Helvetica-Bold");
            tableHeaderFont.Size = TABLE_CONTENTS_FONT_SIZE;

            var tableHeaderBackgroundColor = new BaseColor(189, 215, 238);

            AddTableTitle(headers, table, tableHeaderFont, tableHeaderBackgroundColor, paddingTop, paddingBottom);
        }
        private static void AddContributingTableTitle(string[] headers, PdfPTable table, float paddingTop = 10, float paddingBottom = 10)
        {
            var tableHeaderFont = FontFactory.GetFont("Helvetica-Bold");
            tableHeaderFont.Size = TABLE_CONTENTS_FONT_SIZE;

            var tableHeaderBackgroundColor = new BaseColor(189, 215, 238);

            table.DefaultCell.BackgroundColor = tableHeaderBackgroundColor;
            table.DefaultCell.PaddingTop = paddingTop;
            table.DefaultCell.PaddingBottom = paddingBottom;
            table.AddCell(new Phrase(headers.First(), tableHeaderFont));
            table.DefaultCell.HorizontalAlignment = Element.ALIGN_CENTER;

            for (var i = 1; i < headers.Length; i++)
            {
                var title = headers[i];
                table.AddCell(new Phrase(title, tableHeaderFont));
            }
        }

        private static PdfPTable CreateBoxedTable(PdfPTable table, float padding = 0)
        {
            var containerTable = new PdfPTable(1);
            containerTable.WidthPercentage = 100;
            containerTable.DefaultCell.Padding = padding;
            containerTable.AddCell(table);

            return containerTable;
        }

        private static PdfPTable CreatePerformingAreaTable(PerformanceCategoryData performanceCategoryData,
            Font valueFont)
        {
            var table = CreateTable();
            AddTableTitle(performanceCategoryData.Headers, table, 10);

            foreach (var performance in performanceCategoryData.DataRows)
            {
                var phrase = new Phrase();
                phrase.Add(new Phrase(performance.RowHeader));
                var cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                for (var i = performance.PerformanceScorings.Length - 1; i >= 0; i--)
                {
                    var score = performance.PerformanceScorings[i];
                    phrase = new Phrase();

                    if (score.Ratio.HasValue)
                    {
                        phrase.Add(new Chunk(string.Format("{0:P1}", score.Ratio), valueFont));
                        phrase.Add(Chunk.Newline);

                        var pad = new Chunk(Environment.NewLine);
                        pad.Font.Size = 4;
                        phrase.Add(pad);

                        phrase.Add(new Chunk(string.Format("{0:#,##0}/{1:#,##0}", score.Num, score.Denom), valueFont));
                    }
                    else
                    {
                        phrase.Add(new Chunk(string.Format("{0:#,##0}", score.Num), valueFont));
                    }

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING
                    };
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;

                    if (i == 0) cell.BackgroundColor = latestMonthColor;

                    table.AddCell(cell);
                }

                if (performance.HasSummarizedScore)
                {
                    var score = performance.PerformanceScorings.First();

                    phrase = new Phrase();
                    
                    if(!score.isApplicable) phrase.Add(new Phrase($@"N/A ({score.Max})"));
                    else phrase.Add(new Phrase($@"{score.Value} ({score.Max})"));

                    cell = new PdfPCell(phrase)
                    {
                        PaddingTop = DEFAULT_TOP_PADDING,
                        PaddingBottom = DEFAULT_BOTTOM_PADDING,
                        PaddingLeft = DEFAULT_LEFT_PADDING,
                        HorizontalAlignment = Element.ALIGN_CENTER,
                        VerticalAlignment = Element.ALIGN_MIDDLE
                    };
                    cell.SetLeading(table.DefaultCell.Leading, 1);

                    if (!score.isApplicable)
                    {
                        cell.BackgroundColor = BaseColor.LightGray;
                    }
                    else
                    {
                        cell.BackgroundColor = score.BackgroundColor;
                    }

                    table.AddCell(cell);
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
                        HorizontalAlignment = Element.ALIGN_CENTER,
                        VerticalAlignment = Element.ALIGN_MIDDLE
                    };
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    cell.BackgroundColor = BaseColor.LightGray;

                    table.AddCell(cell);
                }
            }

            table = CreateBoxedTable(table, 0);

            return table;
        }

        private static PdfPTable CreateContributingSiteTable(List<QuickCQIData> facilityData,
            PerformanceCategoryData performanceCategoryData, Font valueFont)
        {
            var widths = new[] { 18f, 18f, 54f, 10, 12, 8 };

            var table = new PdfPTable(widths.Length);
            table.DefaultCell.SetLeading(table.DefaultCell.Leading, 1);
            table.DefaultCell.PaddingBottom = table.DefaultCell.PaddingBottom * 2;
            table.DefaultCell.PaddingLeft = table.DefaultCell.PaddingLeft * 2;
            table.SetTotalWidth(widths);
            table.WidthPercentage = 100;

            var headers = new[] { "Region", "Council", "Site", "Data Quality", "Service Delivery", "Score" };
            AddContributingTableTitle(headers, table, 10);

            foreach (var data in facilityData)
            {
                var phrase = new Phrase();
                var content = data.Region;
                if (string.IsNullOrWhiteSpace(content)) content = data?.FacilityInfo?.Region?.Name;

                phrase.Add(new Phrase(content));
                var cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                phrase = new Phrase();
                content = data.Council;
                if (string.IsNullOrWhiteSpace(content)) content = data?.FacilityInfo?.Council?.Name;
                phrase.Add(new Phrase(content));
                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                phrase = new Phrase();
                content = data.FacilityInfo?.FullName;
                phrase.Add(new Phrase(content));
                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                var performanceData = new PerformanceData(data);


                phrase = new Phrase();
                phrase.Add(new Phrase($@"{performanceData.DataQualityScore:P0}"));
                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase($@"{performanceData.ServiceDeliveryScore:P0}"));
                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase($@"{performanceData.Score:P0}"));
                cell = new PdfPCell(phrase)
                {
                    PaddingTop = DEFAULT_TOP_PADDING,
                    PaddingBottom = DEFAULT_BOTTOM_PADDING,
                    PaddingLeft = DEFAULT_LEFT_PADDING
                };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);
            }

            table = CreateBoxedTable(table, 0);

            return table;
        }

        private static PdfPTable CreateContributingSiteTable(string[] headers, List<QuartelyData> quartelyDatas)
        {
            var widths = new[] { 60f, 10f, 10f, 10f, 10f };

            var table = CreateTable(widths);
            AddTableTitle(headers, table, 10);

            var sortedFacilityData = quartelyDatas.Where(d => d.QuickData0.Tier != null).OrderBy(d => d.QuickData0.Tier).GroupBy(d => d.QuickData0.Tier.Value).Select(st => st).ToList();

            var number = 1;

            foreach (var tierData in sortedFacilityData)
            {
                var groupedFont = FontFactory.GetFont("Helvetica-Bold", 10);
                var cateogryPhrase = new Phrase(string.Format("Tier {0}", tierData.Key), groupedFont);
                var cell = new PdfPCell(cateogryPhrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING,
                               Colspan = 5
                           };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.BackgroundColor = tierGroupingColor;
                table.AddCell(cell);

                foreach (var data in tierData)
                {
                    PerformanceData pastData;
                    PerformanceData beforePastData;
                    PerformanceData currentData;

                    currentData = new PerformanceData(data.QuickData0);
                    pastData = new PerformanceData(data.QuickData1);
                    beforePastData = new PerformanceData(data.QuickData2);

                    var phrase = new Phrase(string.Format("{0}. {1}", number++, currentData.QuickCqiData.Facility));
                    cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    table.AddCell(cell);

                    phrase = new Phrase();
                    phrase.Add(new Phrase(string.Format("{0:G0}", beforePastData.Score * 100)));
                    cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    table.AddCell(cell);

                    phrase = new Phrase();
                    phrase.Add(new Phrase(string.Format("{0:G0}", pastData.Score * 100)));
                    cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    table.AddCell(cell);

                    phrase = new Phrase();
                    phrase.Add(new Phrase(string.Format("{0:G0}", currentData.Score * 100)));
                    cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                    cell.BackgroundColor = latestMonthColor;
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    table.AddCell(cell);

                    phrase = new Phrase();
                    var scoreRatio = string.Format("{0}/{1}", currentData.DataQualityScoreNum, currentData.DataQualityScoreDenom);
                    phrase.Add(new Phrase(scoreRatio));
                    cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                    cell.BackgroundColor = dataQualityScoreColor;
                    cell.SetLeading(table.DefaultCell.Leading, 1);
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    table.AddCell(cell);
                }
            }

            table = CreateBoxedTable(table, 0);

            return table;
        }

        private static PdfPTable CreateContributingCouncilTable(string[] headers, List<QuartelyData> quartelyDatas, List<OrganizationUnitTier> tierPrioritizations, List<OrganizationUnitTier> organizationUnitTierPrioritizations, string region, string periodIds, DataQualityCalculator calc)
        {
            var widths = new[] { 50f, 10f, 10f, 10f, 10f };

            var table = CreateTable(widths);
            AddTableTitle(headers, table, 10);

            var sortedFacilityData = quartelyDatas.OrderBy(d => d.QuickData0.Council).GroupBy(d => d.QuickData0.Council).Select(st => st).ToList();

            var settings = "1,2,3,4";
            var dbTxCurrPriorities = calc.GetTxCurrDataQualityDenomForCouncils(settings, periodIds, region, "");

            var number = 1;
            foreach (var kvp in sortedFacilityData)
            {
                var pastData = new List<QuickCQIData>();
                var currentData = new List<QuickCQIData>();
                var beforePastData = new List<QuickCQIData>();

                foreach (var data in kvp)
                {
                    pastData.Add(data.QuickData0);
                    currentData.Add(data.QuickData1);
                    beforePastData.Add(data.QuickData2);
                }

                var numberOfSites = pastData.Count;
                var currentAggregateData = GetAggregateData(pastData);
                var pastAggregateData = GetAggregateData(currentData);
                var beforePastAggregateData = GetAggregateData(beforePastData);

                if(dbTxCurrPriorities.Count > 0)
                {
                    var txCurrFilter = dbTxCurrPriorities.SingleOrDefault(d => d.PeriodId == currentAggregateData.PeriodId && d.Council.Equals(currentAggregateData.Council));
                    if (txCurrFilter != null)
                    {
                        var val = txCurrFilter.TX_CURR_DataQuality_Denom;
                        if (currentAggregateData.TX_CURR_DataQuality_Denom != val) currentAggregateData.TX_CURR_DataQuality_Denom = val;
                    }

                    txCurrFilter = dbTxCurrPriorities.SingleOrDefault(d => d.PeriodId == pastAggregateData.PeriodId && d.Council.Equals(pastAggregateData.Council));
                    if (txCurrFilter != null)
                    {
                        var val = txCurrFilter.TX_CURR_DataQuality_Denom;
                        if (pastAggregateData.TX_CURR_DataQuality_Denom != val) pastAggregateData.TX_CURR_DataQuality_Denom = val;
                    }

                    txCurrFilter = dbTxCurrPriorities.SingleOrDefault(d => d.PeriodId == beforePastAggregateData.PeriodId && d.Council.Equals(beforePastAggregateData.Council));
                    if (txCurrFilter != null)
                    {
                        var val = txCurrFilter.TX_CURR_DataQuality_Denom;
                        if (beforePastAggregateData.TX_CURR_DataQuality_Denom != val) beforePastAggregateData.TX_CURR_DataQuality_Denom = val;
                    }
                }

                var currentData2 = new PerformanceData(currentAggregateData);
                var pastData2 = new PerformanceData(pastAggregateData);
                var beforePastData2 = new PerformanceData(beforePastAggregateData);

                var phrase = new Phrase(string.Format("{0}. {1}", number++, kvp.Key));
                var cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", beforePastData2.Score * 100)));
                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", pastData2.Score * 100)));
                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", currentData2.Score * 100)));

                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.BackgroundColor = latestMonthColor;
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);

                phrase = new Phrase();
                var sites = organizationUnitTierPrioritizations.Where(u => u.OrganizationUnit.Name == kvp.Key).Sum(u => u.Count);
                var scoreRatio = $@"{numberOfSites}/{sites}";
                phrase.Add(new Phrase(scoreRatio));

                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.BackgroundColor = dataQualityScoreColor;
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);
            }

            table = CreateBoxedTable(table, 0);

            return table;
        }

        private static PdfPTable CreateContributingRegionTable(string[] headers, List<QuartelyData> quartelyDatas, List<OrganizationUnitTier> tierPrioritizations, List<OrganizationUnitTier> organizationUnitTierPrioritizations, string partner, string periodIds, DataQualityCalculator calc)
        {
            var widths = new[] { 50f, 10f, 10f, 10f, 20f };

            var table = CreateTable(widths);
            AddTableTitle(headers, table, 10);

            var sortedFacilityData = quartelyDatas.OrderBy(d => d.QuickData0.Region).GroupBy(d => d.QuickData0.Region).Select(st => st).ToList();

            var number = 1;

            var settings = "1,2,3,4";
            var dbTxCurrPriorities = calc.GetTxCurrDataQualityDenomForRegions(settings, periodIds, partner);

            foreach (var kvp in sortedFacilityData)
            {
                var pastData = new List<QuickCQIData>();
                var currentData = new List<QuickCQIData>();
                var beforePastData = new List<QuickCQIData>();

                foreach (var data in kvp)
                {
                    pastData.Add(data.QuickData0);
                    currentData.Add(data.QuickData1);
                    beforePastData.Add(data.QuickData2);
                }

                var numberOfSites = pastData.Count;
                var currentAggregateData = GetAggregateData(pastData);
                var pastAggregateData = GetAggregateData(currentData);
                var beforePastAggregateData = GetAggregateData(beforePastData);

                if(dbTxCurrPriorities.Count > 0)
                {
                    var txCurrFilter = dbTxCurrPriorities.SingleOrDefault(d => d.PeriodId == currentAggregateData.PeriodId && d.Region.Equals(currentAggregateData.Region));
                    if (txCurrFilter != null)
                    {
                        var val = txCurrFilter.TX_CURR_DataQuality_Denom;
                        if (currentAggregateData.TX_CURR_DataQuality_Denom != val) currentAggregateData.TX_CURR_DataQuality_Denom = val;
                    }

                    txCurrFilter = dbTxCurrPriorities.SingleOrDefault(d => d.PeriodId == pastAggregateData.PeriodId && d.Region.Equals(pastAggregateData.Region));
                    if (txCurrFilter != null)
                    {
                        var val = txCurrFilter.TX_CURR_DataQuality_Denom;
                        if (pastAggregateData.TX_CURR_DataQuality_Denom != val) pastAggregateData.TX_CURR_DataQuality_Denom = val;
                    }

                    txCurrFilter = dbTxCurrPriorities.SingleOrDefault(d => d.PeriodId == beforePastAggregateData.PeriodId && d.Region.Equals(beforePastAggregateData.Region));
                    if (txCurrFilter != null)
                    {
                        var val = txCurrFilter.TX_CURR_DataQuality_Denom;
                        if (beforePastAggregateData.TX_CURR_DataQuality_Denom != val) beforePastAggregateData.TX_CURR_DataQuality_Denom = val;
                    }
                }

                var currentData2 = new PerformanceData(currentAggregateData);
                var pastData2 = new PerformanceData(pastAggregateData);
                var beforePastData2 = new PerformanceData(beforePastAggregateData);

                var phrase = new Phrase(string.Format("{0}. {1}", number++, kvp.Key));
                var cell = new PdfPCell(phrase)
                           {
                               PaddingTop = DEFAULT_TOP_PADDING,
                               PaddingBottom = DEFAULT_BOTTOM_PADDING,
                               PaddingLeft = DEFAULT_LEFT_PADDING
                           };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", beforePastData2.Score * 100)));
                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", pastData2.Score * 100)));
                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);

                phrase = new Phrase();
                phrase.Add(new Phrase(string.Format("{0:G0}", currentData2.Score * 100)));

                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.BackgroundColor = latestMonthColor;
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);

                phrase = new Phrase();
                var sites = organizationUnitTierPrioritizations.Where(u => u.OrganizationUnit.Name == kvp.Key).Sum(u => u.Count);
                var value = numberOfSites * 1d / sites;
                var percentage = $@"{numberOfSites}/{sites} ({value:P0})";
                phrase.Add(new Phrase(percentage));

                cell = new PdfPCell(phrase)
                       {
                           PaddingTop = DEFAULT_TOP_PADDING,
                           PaddingBottom = DEFAULT_BOTTOM_PADDING,
                           PaddingLeft = DEFAULT_LEFT_PADDING
                       };
                cell.BackgroundColor = dataQualityScoreColor;
                cell.SetLeading(table.DefaultCell.Leading, 1);
                cell.HorizontalAlignment = Element.ALIGN_CENTER;
                table.AddCell(cell);
            }

            table = CreateBoxedTable(table, 0);

            return table;
        }

        public byte[] CreateSitePerformanceContents(List<OrganizationUnitTier> tierPrioritizations = null,
            List<OrganizationUnitTier> organizationUnitTierPrioritizations = null)
        {
            if (period0 == null) return null;

            var memoryStream = new MemoryStream();
            var pdfDocument = new Document();
            PdfWriter.GetInstance(pdfDocument, memoryStream);
            pdfDocument.SetMargins(pdfDocument.LeftMargin, pdfDocument.RightMargin, pdfDocument.TopMargin, pdfDocument.BottomMargin);

            pdfDocument.Open();

            PdfPTable pdfTable;

            switch (reportType)
            {
                case ReportType.SITES_REPORT:
                    pdfTable = CreateSiteReportHeaderTable(datum0, VERSION);
                    break;

                case ReportType.COUNCIL_REPORT:
                    pdfTable = CreateCouncilReportHeaderTable(datum0, VERSION, targetPeriodReportedFacilities,
                        tierPrioritizations,
                        data);
                    break;

                case ReportType.REGION_REPORT:
                    pdfTable = CreateRegionReportHeaderTable(datum0, VERSION, targetPeriodReportedFacilities,
                        tierPrioritizations,
                        data);
                    break;

                case ReportType.PARTNER_REPORT:
                    pdfTable = CreatePartnerReportHeaderTable(datum0, VERSION, targetPeriodReportedFacilities,
                        tierPrioritizations,
                        data);
                    break;

                default:
                    throw new NotSupportedException();
            }

            pdfDocument.Add(pdfTable);

            var performanceDatas = new List<PerformanceData>
                                   {
                                       new PerformanceData(datum0),
                                       new PerformanceData(datum1),
                                       new PerformanceData(datum2)
                                   };

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            pdfTable = CreateScoreSummaryTable(performanceDatas);

            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData1 = new PerformanceCategoryData(1, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData1, valueFont);
            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData2 = new PerformanceCategoryData(2, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData2, valueFont);
            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData3 = new PerformanceCategoryData(3, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData3, valueFont);
            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData4 = new PerformanceCategoryData(4, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData4, valueFont);
            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData7 = new PerformanceCategoryData(7, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData7, valueFont);
            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData5 = new PerformanceCategoryData(5, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData5, valueFont);
            pdfDocument.Add(pdfTable);

            for (var i = 0; i < spacing; i++) pdfDocument.Add(new Paragraph(Environment.NewLine));

            var categoryData6 = new PerformanceCategoryData(6, performanceDatas, period0, period1, period2);
            pdfTable = CreatePerformingAreaTable(categoryData6, valueFont);
            pdfDocument.Add(pdfTable);

            if (reportType != ReportType.SITES_REPORT)
            {
                pdfDocument.NewPage();

                var titles = new[]
                             {
                                 "",
                                 period2?.ShortDescription,
                                 period1?.ShortDescription,
                                 period0.ShortDescription, ""
                             };

                var pds = string.Join(",", new[] { datum0, datum1, datum2 }.Where(d => d != null).Select(d => d.PeriodId.Value));

                switch (reportType)
                {
                    case ReportType.COUNCIL_REPORT:
                        titles[0] = "G. Facility Overall Score";
                        titles[4] = "Data Quality Score";
                        pdfTable = CreateContributingSiteTable(titles, data);
                        break;

                    case ReportType.REGION_REPORT:
                        titles[0] = "G. Council Overall Score";
                        titles[4] = "Facilities Reporting";
                        pdfTable = CreateContributingCouncilTable(titles, data, tierPrioritizations,
                            organizationUnitTierPrioritizations, datum0.Region, pds, dataQualityCalculator);
                        break;

                    case ReportType.PARTNER_REPORT:
                        titles[0] = "G. Region Overall Score";
                        titles[4] = "Facilities Reporting";
                        pdfTable = CreateContributingRegionTable(titles, data, tierPrioritizations,
                            organizationUnitTierPrioritizations, datum0.Partner, pds, dataQualityCalculator);
                        break;
                }

                pdfDocument.Add(pdfTable);
            }

            pdfDocument.Close();
            return memoryStream.ToArray();
        }

        private static string GetSubmittedAgency(List<QuartelyData> datas)
        {
            var result = string.Empty;
            var agencies = datas.Select(d => d.QuickData0.Agency).Distinct().ToList();
            agencies = agencies.OrderBy(a => a).ToList();
            var agencyBuilder = new StringBuilder();

            for (var i = 0; i < agencies.Count; i++)
            {
                agencyBuilder.Append(agencies[i]);

                if (i + 1 < agencies.Count) agencyBuilder.Append(", ");
            }

            result = agencyBuilder.ToString();

            return result;
        }

        private static string GetSubmittedPartner(List<QuartelyData> datas)
        {
            var result = string.Empty;
            var partners = datas.Select(d => d.QuickData0.Partner).Distinct().ToList();
            partners = partners.OrderBy(a => a).ToList();
            var partnerBuilder = new StringBuilder();

            for (var i = 0; i < partners.Count; i++)
            {
                partnerBuilder.Append(partners[i]);

                if (i + 1 < partners.Count) partnerBuilder.Append(", ");
            }

            result = partnerBuilder.ToString();

            return result;
        }

        private static string GetSubmittedRegion(List<QuartelyData> datas)
        {
            var result = string.Empty;
            var regions = datas.Select(d => d.QuickData0.Region).Distinct().ToList();
            regions = regions.OrderBy(a => a).ToList();
            var partnerBuilder = new StringBuilder();

            for (var i = 0; i < regions.Count; i++)
            {
                partnerBuilder.Append(regions[i]);

                if (i + 1 < regions.Count) partnerBuilder.Append(", ");
            }

            result = partnerBuilder.ToString();

            return result;
        }

        #endregion

        #region Utilities

        private void ReEvaluateAndUpdateSDIAndEarlyRetention(List<PerformanceData> performanceDatas)
        {
            performanceDatas.ForEach(peformanceData =>
            {

            });
        }

        private void WriteToLog(string message)
        {
            var output = message.ToString();

            var logDir = @"C:\DAC\Logs";
            if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);

            var decommissionDir = Path.Combine(logDir, "RunQuery");
            if (!Directory.Exists(decommissionDir)) Directory.CreateDirectory(decommissionDir);

            var filePath = Path.Combine(decommissionDir, Guid.NewGuid() + ".log");

            using (var sw = File.CreateText(filePath))
            {
                sw.Write(output);
                sw.Flush();
                sw.Close();
            }
        }

        #endregion

        #region EPPlus Code

        public byte[] CreateSiteScorecardContents(List<OrganizationUnitTier> tierPrioritizations = null,
            List<OrganizationUnitTier> organizationUnitTierPrioritizations = null)
        {
            using (var output = new MemoryStream())
            {
                using (var package = new ExcelPackage(output))
                {
                    var workbook = package.Workbook;

                    var summarySheet = workbook.Worksheets.Add("Summary");
                    CreateSummarySheetContents(period0, data0, summarySheet);

                    var indicatorSheet = workbook.Worksheets.Add("Indicators Scorecard");
                    CreateIndicatorScoreCardSheetContentsV2(data0, indicatorSheet, true);

                    indicatorSheet = workbook.Worksheets.Add("Indicators Scorecard by Scores");
                    CreateIndicatorScoreCardSheetContentsV2(data0, indicatorSheet, false);

                    #if !DEBUG
                    {
                        workbook.Protection.LockStructure = true;
                        workbook.Protection.SetPassword(Guid.NewGuid().ToString());
                    }
                    #endif

                    var output2 = package.GetAsByteArray();
                    return output2;
                }
            }
        }

        private static void CreateSummarySheetContents(Period period, List<QuickCQIData> data,
            ExcelWorksheet worksheet)
        {
            var col = 1;
            var row = 1;
            var lastColumn = 7;

            // Date generated
            worksheet.Cells[row, 1, row, lastColumn].Merge = true;
            var cell = worksheet.Cells[row, col++];
            cell.Value = string.Format("Date Generated: {0:s}", DateTime.Now);
            cell.Style.Font.Italic = true;

            row = 3;
            col = 1;
            var titleCell = worksheet.Cells[row, col++];
            titleCell.Value = string.Format("SUMMARY OF INCLUDED DATA - {0}", period.Description);
            titleCell.Style.Font.Bold = true;
            titleCell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            worksheet.Cells[row, 1, row, lastColumn].Merge = true;

            row = 4;
            col = 1;
            worksheet.Row(row).Style.Font.Bold = true;
            worksheet.Cells[row, col++].Value = "Partner";
            worksheet.Cells[row, col++].Value = "Tier 1";
            worksheet.Cells[row, col++].Value = "Tier 2";
            worksheet.Cells[row, col++].Value = "Tier 3";
            worksheet.Cells[row, col++].Value = "Tier 4";
            worksheet.Cells[row, col++].Value = "Others";
            worksheet.Cells[row, col++].Value = "TOTAL";

            var sortedFacilityData = data
                                     .GroupBy(d => d.Partner)
                                     .OrderBy(gp => gp.Key)
                                     .ToList();

            var totalTier1 = 0;
            var totalTier2 = 0;
            var totalTier3 = 0;
            var totalTier4 = 0;
            var totalOther = 0;

            foreach (var groupData in sortedFacilityData)
            {
                var tier1 = groupData.Count(d => d.Tier1 != null);
                var tier2 = groupData.Count(d => d.Tier2 != null);
                var tier3 = groupData.Count(d => d.Tier3 != null);
                var tier4 = groupData.Count(d => d.Tier4 != null);
                var tierOther = groupData.Count(d => d.Tier1 == null && d.Tier2 == null && d.Tier3 == null && d.Tier4 == null);
                var partner = groupData.Key;
                if (string.IsNullOrWhiteSpace(partner)) partner = "<< MISSING >>";

                row++;
                col = 1;
                worksheet.Cells[row, col++].Value = partner;
                worksheet.Cells[row, col++].Value = tier1;
                worksheet.Cells[row, col++].Value = tier2;
                worksheet.Cells[row, col++].Value = tier3;
                worksheet.Cells[row, col++].Value = tier4;
                worksheet.Cells[row, col++].Value = tierOther;
                worksheet.Cells[row, col++].Value = groupData.Count();

                totalTier1 += tier1;
                totalTier2 += tier2;
                totalTier3 += tier3;
                totalTier4 += tier4;
                totalOther += tierOther;
            }

            row += 2;
            col = 1;
            worksheet.Cells[row, col++].Value = "TOTAL";
            worksheet.Cells[row, col++].Value = totalTier1;
            worksheet.Cells[row, col++].Value = totalTier2;
            worksheet.Cells[row, col++].Value = totalTier3;
            worksheet.Cells[row, col++].Value = totalTier4;
            worksheet.Cells[row, col++].Value = totalOther;
            worksheet.Cells[row, col++].Value = data.Count;
            worksheet.Row(row).Style.Font.Bold = true;

            worksheet.View.ZoomScale = 80;
            worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
            #if !DEBUG
            {
                worksheet.Protection.IsProtected = true;
                worksheet.Protection.SetPassword(Guid.NewGuid().ToString());
            }
            #endif
        }

        private static void CreateIndicatorScoreCardSheetContentsV2(IList<QuickCQIData> model,
            ExcelWorksheet worksheet, bool showRatio)
        {
            var headerRow = worksheet.Row(1);

            headerRow.Style.Font.Bold = true;
            headerRow.Height = 60;
            headerRow.Style.WrapText = true;

            worksheet.View.ZoomScale = 65;

            var col = 1;
            var row = 1;

            worksheet.Cells[row, col++].Value = "Agency";
            worksheet.Cells[row, col++].Value = "Partner";
            worksheet.Cells[row, col++].Value = "Region";
            worksheet.Cells[row, col++].Value = "Council";
            worksheet.Cells[row, col++].Value = "Facility";
            worksheet.Cells[row, col++].Value = "DATIM_ID";
            worksheet.Cells[row, col++].Value = "MOH_ID";
            worksheet.Cells[row, col++].Value = "Tier";
            worksheet.Cells[row, col++].Value = "Report Period";

            if (showRatio)
            {
                worksheet.Cells[row, col++].Value = "Visit Data Quality";
                worksheet.Cells[row, col++].Value = "TX CURR Data Quality";
                worksheet.Cells[row, col++].Value = "Same Day Initiation";
                worksheet.Cells[row, col++].Value = "DTG uptake";
                worksheet.Cells[row, col++].Value = "Pediatric ART";
                worksheet.Cells[row, col++].Value = "TPT Achievement";
                worksheet.Cells[row, col++].Value = "12-month Retention";
                worksheet.Cells[row, col++].Value = "Early Retention";
                worksheet.Cells[row, col++].Value = "3-month Dispensing";
                worksheet.Cells[row, col++].Value = "6-month Dispensing";
                worksheet.Cells[row, col++].Value = "Appointment adherence";
                worksheet.Cells[row, col++].Value = "Recent retention";
                worksheet.Cells[row, col++].Value = "Viral Load Coverage";
                worksheet.Cells[row, col++].Value = "Viral Load Suppression";
                worksheet.Cells[row, col++].Value = "EID 2 months";
                worksheet.Cells[row, col++].Value = "EID 12 months";
                worksheet.Cells[row, col++].Value = "Site Performance Score";
            }
            else
            {
                worksheet.Cells[row, col++].Value = "Visit Data Quality Score";
                worksheet.Cells[row, col++].Value = "TX CURR Data Quality Score";
                worksheet.Cells[row, col++].Value = "Same Day Initiation Score";
                worksheet.Cells[row, col++].Value = "DTG uptake Score";
                worksheet.Cells[row, col++].Value = "Pediatric ART Score";
                worksheet.Cells[row, col++].Value = "TPT Achievement Score";
                worksheet.Cells[row, col++].Value = "12-month Retention Score";
                worksheet.Cells[row, col++].Value = "Early Retention Score";
                worksheet.Cells[row, col++].Value = "3-month Dispensing Score";
                worksheet.Cells[row, col++].Value = "6-month Dispensing Score";
                worksheet.Cells[row, col++].Value = "Appointment adherence Score";
                worksheet.Cells[row, col++].Value = "Recent retention Score";
                worksheet.Cells[row, col++].Value = "Viral Load Coverage Score";
                worksheet.Cells[row, col++].Value = "Viral Load Suppression Score";
                worksheet.Cells[row, col++].Value = "EID 2 months Score";
                worksheet.Cells[row, col++].Value = "EID 12 months Score";
                worksheet.Cells[row, col++].Value = "Site Performance Score";
            }

            var datas = new List<PerformanceData>();

            foreach (var quick in model)
            {
                var data = new PerformanceData(quick);
                datas.Add(data);
            }

            foreach (var data in datas)
            {
                col = 1;
                row++;

                worksheet.Cells[row, col++].Value = data.QuickCqiData.Agency;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.Partner;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.Region;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.Council;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.Facility;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.DATIM_Uid;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.MOH_Uid;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.Tier;
                worksheet.Cells[row, col++].Value = data.QuickCqiData.Period.EndDate;
                worksheet.Column(col).Width = 20;

                var cell = worksheet.Cells[row, col++];
                var ps = data.VisitDataQualityScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.TX_CURRDataQualityScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.SDIScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.DTGUptakeScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.PediatricARTScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.IPTScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data._12moRetScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.EarlyRetentionScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data._3MMDScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data._6MMDScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.AppointmentAdherenceScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.RecentRetentionScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.VLCoverageScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.VLSuppressionScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.EID2MonthsScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                ps = data.EID12MonthsScore;
                WriteScore(cell, ps, showRatio);

                cell = worksheet.Cells[row, col++];
                var score = 0d;
                if (data.HasDerivedDenom)
                {
                    score = Convert.ToInt32(data.__Score);
                    score /= 100d;
                }
                else score = data.Score;

                WriteScoreCell(cell, score, null, 0, true);
            }

            var format = "yyyy-MMM-dd";

            worksheet.Column(9).Style.Numberformat.Format = format;

            worksheet.Cells[worksheet.Dimension.Address].AutoFilter = true;
            worksheet.Cells[worksheet.Dimension.Address].AutoFitColumns();
            worksheet.View.FreezePanes(2, 1);
        }

        private static void WriteScore(ExcelRange cell, PerformanceScore score, bool showRatio)
        {
            if (showRatio) WriteScoreCell(cell, score.Ratio, score.BColor, 1, true);
            else WriteScoreCell(cell, score.Value, score.BColor, 0, false);
        }

        private static void WriteScoreCell(ExcelRange cell, double? rate, System.Drawing.Color? backgroundColor,
            int decimalPoints, bool percentageFormat)
        {
            cell.Value = rate;
            var decimalFormat = "0";

            if (decimalPoints == 1) decimalFormat = "0.0";
            else if (decimalPoints == 2) decimalFormat = "0.01";
            else if (decimalPoints == 3) decimalFormat = "0.001";
            else if (decimalPoints == 4) decimalFormat = "0.0001";
            else if (decimalPoints == 5) decimalFormat = "0.00001";

            if (percentageFormat) cell.Style.Numberformat.Format = decimalFormat + "%";
            else cell.Style.Numberformat.Format = decimalFormat;

            if (backgroundColor != null)
            {
                if(backgroundColor.Value.ToArgb() == BaseColor.LightGray.ToArgb())
                {
                    cell.Value = "N/A";
                    cell.Style.Numberformat.Format = "";
                }

                cell.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                cell.Style.Fill.BackgroundColor.SetColor(backgroundColor.Value);
            }
        }

        private static void WriteScoreCell(ExcelRange cell, int score, System.Drawing.Color backgroundColor)
        {
            cell.Value = score;

            cell.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            cell.Style.Fill.BackgroundColor.SetColor(backgroundColor);
        }

        #endregion

        public static List<QuickCQIData> GenerateCouncilPerformanceReportData(DACDbContext db, int periodId,
            int councilId,
            out List<OrganizationUnitTier> tierPrioritizations,
            bool evaluateTiers, int maximumTier, int periodOffset = 0)
        {
            tierPrioritizations = null;
            db.Configuration.ProxyCreationEnabled = false;
            var period = GetTargetPeriod(periodId, periodOffset, db);

            var orgUnitPriorizations = db.OrganizationUnitPrioritizations
                                         .Where(p =>
                                                    p.Facility.CouncilId == councilId &&
                                                    p.Period.StartDate <= period.StartDate &&
                                                    period.EndDate <= p.Period.EndDate &&
                                                    p.Tier != null &&
                                                    p.Tier <= maximumTier)
                                         .ToList();

            var targetIds = orgUnitPriorizations.Select(u => u.OrganizationUnitId).ToList();
            var cqiPartners = db.ImplementingPartners
                                .Where(ip => ip.ReportsCqiIndicators != null && ip.ReportsCqiIndicators == true)
                                .Select(ip => ip.Name).ToList();

            var qData = db.QuickCQIDatas.Include(d => d.Period).Include(d => d.Period.PeriodType)
                          .Where(d =>
                                     d.LatestData == true &&
                                     d.PeriodId == period.Id &&
                                     targetIds.Contains(d.FacilityInfo.OrganizationUnitId) &&
                                     d.FacilityInfo.CouncilId == councilId &&
                                     d.Tier != null && d.Tier.Value <= maximumTier &&
                                     cqiPartners.Contains(d.Partner)).ToList();
            if (evaluateTiers)
            {
                var council = db.OrganizationUnits.Single(c => c.Id == councilId);

                tierPrioritizations = orgUnitPriorizations.GroupBy(p => p.Tier.Value)
                    .Select(tier => new OrganizationUnitTier
                    {
                        OrganizationUnit = council,
                        Tier = tier.Key,
                        Count = tier.Count()
                    })
                    .ToList();
            }

            return qData;
        }

        public static List<QuickCQIData> GenerateRegionPerformanceReportData(DACDbContext db, int periodId,
            int regionId,
            out List<OrganizationUnitTier> tierPrioritizations,
            out List<OrganizationUnitTier> councilPriorizations,
            bool evaluateTiers, int maximumTier, int periodOffset = 0)
        {
            tierPrioritizations = null;
            councilPriorizations = null;
            db.Configuration.ProxyCreationEnabled = false;
            var period = GetTargetPeriod(periodId, periodOffset, db);

            var orgUnitPriorizations = db.OrganizationUnitPrioritizations.Include(p => p.Facility.Council)
                                         .Where(p =>
                                                    p.Facility.RegionId == regionId &&
                                                    p.Period.StartDate <= period.StartDate &&
                                                    period.EndDate <= p.Period.EndDate &&
                                                    p.Tier != null &&
                                                    p.Tier <= maximumTier)
                                         .ToList();

            var targetIds = orgUnitPriorizations.Select(u => u.OrganizationUnitId).ToList();
            var cqiPartners = db.ImplementingPartners
                                .Where(ip => ip.ReportsCqiIndicators != null && ip.ReportsCqiIndicators == true)
                                .Select(ip => ip.Name).ToList();

            var qData = db.QuickCQIDatas.Include(d => d.Period).Include(d => d.Period.PeriodType)
                          .Where(d =>
                                     d.LatestData == true &&
                                     d.PeriodId == period.Id &&
                                     targetIds.Contains(d.FacilityInfo.OrganizationUnitId) &&
                                     d.FacilityInfo.RegionId == regionId &&
                                     d.Tier != null && d.Tier.Value <= maximumTier &&
                                     cqiPartners.Contains(d.Partner)).ToList();
            if (evaluateTiers)
            {
                var region = db.OrganizationUnits.Single(c => c.Id == regionId);

                tierPrioritizations = orgUnitPriorizations.GroupBy(p => p.Tier.Value)
                                                          .Select(tier => new OrganizationUnitTier
                                                                          {
                                                                              OrganizationUnit = region,
                                                                              Tier = tier.Key,
                                                                              Count = tier.Count()
                                                                          })
                                                          .ToList();
                councilPriorizations = orgUnitPriorizations.GroupBy(s => s.Facility.Council)
                                                           .Select(cs => new OrganizationUnitTier
                                                                         {
                                                                             OrganizationUnit = cs.Key,
                                                                             Count = cs.Count()
                                                                         })
                                                           .ToList();
            }

            return qData;
        }

        public static List<QuickCQIData> GeneratePartnerPerformanceReportData(DACDbContext db, int periodId, int partnerId,
            out List<OrganizationUnitTier> tierPrioritizations,
            out List<OrganizationUnitTier> regionPriorizations,
            bool evaluateTiers, int maximumTier, int periodOffset = 0)
        {
            tierPrioritizations = null;
            regionPriorizations = null;
            db.Configuration.ProxyCreationEnabled = false;
            var period = GetTargetPeriod(periodId, periodOffset, db);

            var orgUnitPriorizations = db.OrganizationUnitPrioritizations.Include(p => p.Facility.Region)
                                         .Where(p =>
                                                    p.ImplementingPartnerId == partnerId &&
                                                    p.Period.StartDate <= period.StartDate &&
                                                    period.EndDate <= p.Period.EndDate &&
                                                    p.Tier != null &&
                                                    p.Tier <= maximumTier)
                                         .ToList();

            if (evaluateTiers)
            {
                regionPriorizations = orgUnitPriorizations.GroupBy(s => s.Facility.Region)
                                                          .Select(cs => new OrganizationUnitTier
                                                                        {
                                                                            OrganizationUnit = cs.Key,
                                                                            Count = cs.Count()
                                                                        })
                                                          .ToList();
            }

            var targetIds = orgUnitPriorizations.Select(u => u.OrganizationUnitId).ToList();
            var cqiPartners = db.ImplementingPartners
                                .Where(ip => ip.ReportsCqiIndicators != null && ip.ReportsCqiIndicators == true)
                                .Select(ip => ip.Name).ToList();

            var qData = db.QuickCQIDatas.Include(d => d.Period).Include(d => d.Period.PeriodType)
                          .Where(d =>
                                     d.LatestData == true &&
                                     d.PeriodId == period.Id &&
                                     targetIds.Contains(d.FacilityInfo.OrganizationUnitId) &&
                                     d.Tier != null && d.Tier.Value <= maximumTier &&
                                     cqiPartners.Contains(d.Partner)).ToList();

            if (evaluateTiers)
            {
                var partner = db.ImplementingPartners.Single(c => c.Id == partnerId);

                tierPrioritizations = orgUnitPriorizations.GroupBy(p => p.Tier.Value)
                                                          .Select(tier => new OrganizationUnitTier
                                                                          {
                                                                              OrganizationUnit = new OrganizationUnit
                                                                                                 {
                                                                                                     Name = partner.Name
                                                                                                 },
                                                                              Tier = tier.Key,
                                                                              Count = tier.Count()
                                                                          })
                                                          .ToList();
            }

            return qData;
        }

        private static Period GetTargetPeriod(int periodId, int periodOffset, DACDbContext db)
        {
            var period = db.Periods.Where(p => p.Id == periodId).Single();
            var timesOver = Math.Abs(periodOffset);

            for (var i = 0; i < timesOver; i++)
                if (periodOffset > 0) //Forwards in time
                {
                    var startDate = period.EndDate.AddDays(1);
                    period = db.Periods.Where(p => p.StartDate == startDate && p.PeriodType.Name == "MONTHLY").Single();
                }
                else //Backwards in time
                {
                    var endDate = period.StartDate.AddDays(-1);
                    period = db.Periods.Where(p => p.EndDate == endDate && p.PeriodType.Name == "MONTHLY").Single();
                }

            return period;
        }

        private static QuickCQIData GetAggregateData(List<QuickCQIData> datas)
        {
            QuickCQIData data = null;

            foreach (var d in datas) data += d;

            return data;
        }

        private static readonly float[] DEFAULT_TABLE_WIDTHS = new[] { 28f, 18f, 18f, 18f, 18f };

        private static readonly BaseColor latestMonthColor = new BaseColor(251, 228, 213);
        private static readonly BaseColor dataQualityScoreColor = new BaseColor(255, 242, 204);
        private static readonly BaseColor tierGroupingColor = new BaseColor(208, 206, 206);

        private static readonly BaseColor headerContentsColor = new BaseColor(255, 242, 204);
    }
}
