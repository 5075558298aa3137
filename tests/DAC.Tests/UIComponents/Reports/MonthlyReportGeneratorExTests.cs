using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using DataModels.Models.Reporting;
using OfficeOpenXml;
using UIComponents.HelperClasses;
using UIComponents.Models;
using Xunit;

namespace DAC.Tests.UIComponents.Reports
{
    /// <summary>
    /// The monthly reporting workbook from the embedded template, as the Generate button of the
    /// monthly reporting window makes it. The figure columns come from queries on the facility's
    /// database, which this machine lacks; the identification columns come from the facility list.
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

        /// <summary>
        /// Runs in the program's domain (see below) and hands the workbook back.
        /// </summary>
        private static void GenerateForTwoFacilities()
        {
            var period = new Period { Id = 3, StartDate = new DateTime(2024, 3, 1), EndDate = new DateTime(2024, 3, 31) };
            var datasets = new List<Dataset>
            {
                FacilityDataset("100123", "Pwani", "Kibaha", "Kibaha TC", "Mailimoja", "Kilima"),
                FacilityDataset("100456", "Mara", "Musoma", "Musoma MC", "Mwigobero", "Bweri")
            };
            var sections = new MonthlyReportingAutomationSection { FacilityIdentification = true };
            // The window's worker, which the generator reports its progress to.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var generator = new MonthlyReportGeneratorEx("monthly.xlsx", period, 30, 7, true, sections, new Dictionary<string, Query>(), datasets, worker);
            AppDomain.CurrentDomain.SetData("workbook", generator.GenerateMonthlyReport());
        }

        /// <summary>
        /// The metadata sheet names the program (the entry assembly), which the test host's domain
        /// lacks: the generator runs in a domain started from a small program, as in the window.
        /// </summary>
        private static byte[] RunInProgramDomain(CrossAppDomainDelegate body)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var name = new AssemblyName("MonthlyReportingProgram");
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            var type = assembly.DefineDynamicModule(name.Name, name.Name + ".exe").DefineType("Program", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name.Name + ".exe");

            var domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(Path.Combine(folder, name.Name + ".exe"));
                domain.DoCallBack(body);
                return (byte[])domain.GetData("workbook");
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TemplateIsFilledWithOneRowPerDatasetFromRowFive()
        {
            byte[] workbook = RunInProgramDomain(GenerateForTwoFacilities);

            using (var package = new ExcelPackage(new MemoryStream(workbook)))
            {
                var sheet = package.Workbook.Worksheets["Facility Data"];
                Assert.Equal(new object[] { "Pwani", "Kibaha", "Kibaha TC", "Mailimoja", "Kilima Dispensary" },
                    new[] { sheet.Cells[5, 3].Value, sheet.Cells[5, 4].Value, sheet.Cells[5, 5].Value, sheet.Cells[5, 6].Value, sheet.Cells[5, 7].Value });
                Assert.Equal(new object[] { "Mara", "Bweri Dispensary" }, new[] { sheet.Cells[6, 3].Value, sheet.Cells[6, 7].Value });
                Assert.Null(sheet.Cells[7, 7].Value);
                // The template's captions stay above the rows.
                Assert.Equal("Region", sheet.Cells[4, 3].Value);
                var metadata = package.Workbook.Worksheets["Metadata"];
                Assert.Equal("Date Generated", metadata.Cells[1, 1].Value);
                Assert.StartsWith("MonthlyReportingProgram", (string)metadata.Cells[2, 2].Value);
            }
        }
    }
}
