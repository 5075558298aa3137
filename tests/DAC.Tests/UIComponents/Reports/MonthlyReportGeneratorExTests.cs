using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DataModels.Models.Reporting;
using OfficeOpenXml;
using UIComponents.HelperClasses;
using UIComponents.Models;
using Xunit;

namespace DAC.Tests.UIComponents.Reports
{
    /// <summary>
    /// The monthly reporting workbook from the embedded template (Generate button of the monthly
    /// reporting window). The figure columns come from queries on the facility's database, which
    /// this machine lacks; the identification columns come from the facility list.
    /// </summary>
    public class MonthlyReportGeneratorExTests
    {
        private static void Set(object target, string member, object value)
        {
            var property = target.GetType().GetProperty(member);
            if (property != null) property.SetValue(target, value);
            else target.GetType().GetField(member, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>
        /// A dataset whose facility is known, as its config table would say.
        /// </summary>
        private static Dataset FacilityDataset(string hfrCode, string region, string district, string council, string ward, string name)
        {
            var facility = new HFRFacilityInfo();
            Set(facility, "FacilityNumber", hfrCode);
            Set(facility, "Region", region);
            Set(facility, "District", district);
            Set(facility, "Council", council);
            Set(facility, "Ward", ward);
            Set(facility, "FacilityName", name);
            Set(facility, "FacilityType", "Dispensary");
            var dataset = new Dataset { Name = name };
            Set(dataset, "_FacilityLocationInfo", new FacilityLocationInfo { HFRCode = hfrCode, HFRFacilityInfo = facility });
            Set(dataset, "_FacilityLocationInfoRead", true);
            return dataset;
        }

        [Fact]
        public void TemplateIsFilledWithOneRowPerDatasetFromRowFive()
        {
            var period = new Period { Id = 3, StartDate = new System.DateTime(2024, 3, 1), EndDate = new System.DateTime(2024, 3, 31) };
            var datasets = new List<Dataset>
            {
                FacilityDataset("100123", "Pwani", "Kibaha", "Kibaha TC", "Mailimoja", "Kilima"),
                FacilityDataset("100456", "Mara", "Musoma", "Musoma MC", "Mwigobero", "Bweri")
            };
            var sections = new MonthlyReportingAutomationSection { FacilityIdentification = true };
            var generator = new MonthlyReportGeneratorEx("monthly.xlsx", period, 30, 7, true, sections, new Dictionary<string, Query>(), datasets);

            byte[] workbook = generator.GenerateMonthlyReport();

            using (var package = new ExcelPackage(new MemoryStream(workbook)))
            {
                var sheet = package.Workbook.Worksheets["Facility Data"];
                Assert.Equal(new object[] { "Pwani", "Kibaha", "Kibaha TC", "Mailimoja", "Kilima Dispensary" },
                    new[] { sheet.Cells[5, 3].Value, sheet.Cells[5, 4].Value, sheet.Cells[5, 5].Value, sheet.Cells[5, 6].Value, sheet.Cells[5, 7].Value });
                Assert.Equal("Bweri Dispensary", sheet.Cells[6, 7].Value);
                Assert.Equal("Mara", sheet.Cells[6, 3].Value);
                Assert.Null(sheet.Cells[7, 7].Value);
                Assert.Equal("Date Generated", package.Workbook.Worksheets["Metadata"].Cells[1, 1].Value);
            }
        }
    }
}
