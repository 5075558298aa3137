using System;
using DataModels.Models.Reporting;
using JalvaLin.Services;
using Xunit;

namespace DAC.Tests.JalvaLin
{
    public class ReportDestinationProcessorTests
    {
        // Every processor asks the base class for the period type of a record's month factor
        // before it looks the period up, so this needs no database.
        private class PeriodTypeProbe : ReportDestinationProcessor
        {
            public PeriodTypeProbe() : base(new ReportSubmission(), null) { }

            public string PeriodTypeOf(int monthFactor)
            {
                return GetPeriodType(monthFactor);
            }
        }

        [Theory]
        [InlineData(0, "MONTHLY")]
        [InlineData(1, "MONTHLY")]
        [InlineData(3, "QUARTERLY")]
        [InlineData(6, "SIXMONTHLY")]
        [InlineData(9, "NINEMONTHLY")]
        public void MonthFactorGivesPeriodTypeName(int monthFactor, string periodTypeName)
        {
            Assert.Equal(periodTypeName, new PeriodTypeProbe().PeriodTypeOf(monthFactor));
        }

        [Fact]
        public void UnknownMonthFactorIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new PeriodTypeProbe().PeriodTypeOf(12));
        }
    }
}
