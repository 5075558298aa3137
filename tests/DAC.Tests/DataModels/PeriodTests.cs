/*
 * Checks Period.Create: the end date and the description texts it derives from a start date and a
 * period type name, and its refusal of a type name it does not know.
 */
using System;
using System.Globalization;
using System.Threading;
using DataModels.Models.Reporting;
using Xunit;

namespace DAC.Tests.DataModels
{
    public class PeriodTests
    {
        [Fact]
        public void CreateGivesTheBoundsAndDescriptionOfAMonthAndAQuarter()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture fixes the month names in the descriptions to English ("March",
            // "Mar"). The caller's culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var march = Period.Create(new DateTime(2017, 3, 1), new PeriodType { Name = PeriodType.MONTHLY });
                Assert.Equal(new DateTime(2017, 3, 31), march.EndDate);
                Assert.Equal("March 2017", march.Description);
                Assert.Equal("Mar 2017", march.ShortDescription);
                Assert.Equal("201703", march.Dhis2Format);

                // A quarter that starts on 1 October ends on 31 December and is the fourth
                // quarter, hence "2017Q4".
                var quarter = Period.Create(new DateTime(2017, 10, 1), new PeriodType { Name = PeriodType.QUARTERLY });
                Assert.Equal(new DateTime(2017, 12, 31), quarter.EndDate);
                Assert.Equal("Oct 2017 - Dec 2017", quarter.Description);
                Assert.Equal("2017Q4", quarter.Dhis2Format);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CreateRefusesAnUnknownPeriodType()
        {
            Assert.Throws<NotImplementedException>(() => Period.Create(new DateTime(2017, 1, 1), new PeriodType { Name = "FORTNIGHTLY" }));
        }
    }
}
