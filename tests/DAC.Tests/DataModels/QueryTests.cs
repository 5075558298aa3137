/*
 * Checks Query's rewriting of Access SQL into SQL Server SQL and its whole-word detection of
 * restricted commands.
 */
using DataModels.Models.Reporting;
using Xunit;

namespace DAC.Tests.DataModels
{
    public class QueryTests
    {
        [Fact]
        public void GetCompatibleSqlServerQueryTurnsAccessSqlIntoTSql()
        {
            // The expected text shows the rewrites. The PARAMETERS header is dropped, [@EndDate]
            // becomes @EndDate and double quotes become single quotes. Now, IsNull, Val, Weekday
            // and DATEVALUE take their T-SQL forms, and DateSerial on a parameter's year and month
            // with day 1 becomes the first day of that month.
            var access = "PARAMETERS [@EndDate] DateTime;SELECT Count(*) AS Total FROM tblVisits"
                + " WHERE VisitDate BETWEEN DateSerial(Year([@EndDate]), Month([@EndDate]), 1) AND [@EndDate]"
                + " AND VisitDate < DateSerial(2021, 1, 1) AND Status = \"Active\""
                + " AND DateDiff(\"d\", [StartDate], Now()) > 30 AND Weekday([VisitDate]) = 2"
                + " AND IsNull([DeathDate]) AND Val([Weight]) > 40 AND VisitDate >= DATEVALUE(\"2020-01-01\")";

            var sql = Query.GetCompatibleSqlServerQuery(access);

            Assert.Equal("SELECT Count(*) AS Total FROM tblVisits"
                + " WHERE VisitDate BETWEEN DATEADD(DAY,1,  EOMONTH(@EndDate, -1)) AND @EndDate"
                + " AND VisitDate < dbo.DateSerial(2021, 1, 1) AND Status = 'Active'"
                + " AND DateDiff(d, [StartDate], GETDATE()) > 30 AND DATEPART(dw,[VisitDate]) = 2"
                + " AND ([DeathDate] IS NULL) AND CAST([Weight] AS REAL) > 40 AND VisitDate >= CAST('2020-01-01' AS DATETIME)", sql);
        }

        [Fact]
        public void RestrictedCommandsAreRecognisedAsWholeWords()
        {
            Assert.True(Query.IsRestrictedQueryCommand("SELECT * INTO tblCopy FROM tblVisits"));
            Assert.True(Query.IsRestrictedQueryCommand("EXECUTE dbo.sp_CopyVisits"));
            // INTO_DATE contains INTO only as part of a longer name, so it must not count as a
            // restricted command.
            Assert.False(Query.IsRestrictedQueryCommand("SELECT INTO_DATE, UpdatedBy FROM tblVisits"));
        }
    }
}
