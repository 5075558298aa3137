using System;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using UIComponents.HelperClasses;
using UIComponents.Models;
using Xunit;

namespace DAC.Tests.UIComponents
{
    /// <summary>
    /// Puts a facility master list in the analytics folder, where the programs keep their working
    /// copy, for the time of the tests; a copy already there is put back afterwards.
    /// </summary>
    public class FacilityMasterListFixture : IDisposable
    {
        private readonly string path = Path.Combine(GenericTools.GetAppAnalyticsFolder(), "FacilityMasterList.xlsx");
        private readonly byte[] existing;

        public FacilityMasterListFixture()
        {
            if (File.Exists(path)) existing = File.ReadAllBytes(path);
            using (var package = new ExcelPackage())
            {
                var facilities = package.Workbook.Worksheets.Add("Facility_List");
                facilities.Cells[4, 1].LoadFromArrays(new[]
                {
                    new object[] { "105651-1", "Mwembeni", null, "Eastern", "Dar es Salaam", "Ilala", "Ilala MC", "Upanga", "Mtaa A", "Dispensary", "Operating", "Public", "R-1", "T-1", "-6.8", "39.28", "5/3/2019", "2", "0", null, null, "yes" },
                    new object[] { " 105652-7 ", "Kigamboni", "Kiga", "Eastern", "Dar es Salaam", "Temeke", "Kigamboni MC", "Vijibweni", "Mtaa B", "Health Center", "Operating", "Public" }
                });
                var datim = package.Workbook.Worksheets.Add("DATIM_Ids");
                datim.Cells[2, 1].LoadFromArrays(new[]
                {
                    new object[] { "Dar es Salaam", "Ilala", "Ilala MC", "Upanga", "Mwembeni Dispensary", "105651-1", null, null, null, "Partner A", "uid-1", "Mwembeni" },
                    new object[] { "Dar es Salaam", "Temeke", "Kigamboni MC", "Vijibweni", "Kigamboni Health Center", "105652-7", null, null, null, "Partner B", "uid-2", null }
                });
                package.SaveAs(new FileInfo(path));
            }
        }

        public void Dispose()
        {
            if (existing != null) File.WriteAllBytes(path, existing);
            else File.Delete(path);
        }
    }

    public class HFRFacilityInfoTests : IClassFixture<FacilityMasterListFixture>
    {
        // 012 names a database's facility from the list in use; 013 identifies datasets by number.
        [Fact]
        public void FacilityIsFoundByItsNumberInTheListInUse()
        {
            var facilities = new HFRFacilityInfo().UpdatedFacilityList;

            Assert.Equal(new[] { "105651-1", "105652-7" }, facilities.Select(f => f.FacilityNumber));
            var facility = HFRFacilityInfo.GetFacilityInfo("105651-1");
            Assert.Equal("Mwembeni Dispensary", facility.FacilityFullName);
            Assert.Equal("Ilala MC", facility.Council);
            Assert.Equal(new DateTime(2019, 3, 5), facility.DateOpened);
            Assert.True(facility.NationalGrid);
            Assert.False(facility.Generator);
            Assert.Null(facility.Other);
            Assert.Null(HFRFacilityInfo.GetFacilityInfo("999999-9"));
        }

        // The monthly reports find a site's DATIM id by its region, council and name, where the
        // name may be the unit name of the DATIM row.
        [Fact]
        public void DatimMappingMatchesTheFacilityOrUnitNameWithinItsCouncil()
        {
            Assert.Equal("uid-1", HFRFacilityInfo.GetDATIMMappingFacilityInfo("Dar es Salaam", "Ilala MC", "Mwembeni").Uid);
            Assert.Equal("uid-2", HFRFacilityInfo.GetDATIMMappingFacilityInfo("Dar es Salaam", "Kigamboni MC", "Kigamboni Health Center").Uid);
            Assert.Null(HFRFacilityInfo.GetDATIMMappingFacilityInfo("Dar es Salaam", "Ilala MC", "Kigamboni Health Center"));
            Assert.Equal("Partner B", HFRFacilityInfo.GetDATIMMappingFacilityInfoByNumber("105652-7").ImplementingPartner);
        }
    }
}
