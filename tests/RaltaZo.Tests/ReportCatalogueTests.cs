/*
 * Unit tests of the ReportsCommon catalogue that run without the service. They check that the
 * available-reports table names only defined report numbers and known groups, that filters map to
 * column names (or null for a report with none), and that FilterDatatable keeps only rows matching
 * each non-empty filter list.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RaltaZo.Reporting;
using Xunit;

namespace RaltaZo.Tests
{
    public class ReportCatalogueTests
    {
        [Fact]
        public void EveryAvailableReportIsAReportOfAKnownGroup()
        {
            DataTable reports = ReportsCommon.AvailableReports();
            // Rows.Find needs the table to have a primary key; it is searched with the report
            // number cast from the enum.
            Assert.Equal("Participant Roster", reports.Rows.Find((int)ReportsCommon.Reports.ParticipantRoster)["ReportName"]);
            foreach (DataRow report in reports.Rows)
            {
                // Enum.IsDefined receives the boxed cell value, so the ReportNumber column must
                // hold the enum's underlying type.
                Assert.True(System.Enum.IsDefined(typeof(ReportsCommon.Reports), report["ReportNumber"]));
                Assert.True(ReportsCommon.ReportGroups.ContainsKey((string)report["Group"]));
            }
        }

        [Fact]
        public void ReportFiltersNameTheReportsFiltersAndNullForNone()
        {
            Assert.Equal(new[] { ReportsCommon.Filters.Shelter, ReportsCommon.Filters.IntakeType },
                ReportsCommon.ReportFilters(ReportsCommon.Reports.BedAssignments).ToArray());
            Assert.Equal("LanguageID", ReportsCommon.FilterColumn(ReportsCommon.Filters.PrimaryLanguage));
            // A report without filters gives null, not an empty sequence, so callers must check
            // for null.
            Assert.Null(ReportsCommon.ReportFilters(ReportsCommon.Reports.StaffRoster));
        }

        [Fact]
        public void FilterDatatableKeepsTheSelectedRowsOrNone()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ShelterID", typeof(int));
            dt.Columns.Add("CountyID", typeof(int));
            dt.Rows.Add(1, 10);
            dt.Rows.Add(2, 10);
            dt.Rows.Add(3, 20);

            // An empty list (County) applies no filter to that column: rows with ShelterID 1 and 3
            // pass, and row 2 is dropped whatever its county.
            DataTable kept = ReportsCommon.FilterDatatable(new Dictionary<ReportsCommon.Filters, List<int>>
            {
                { ReportsCommon.Filters.Shelter, new List<int> { 1, 3 } },
                { ReportsCommon.Filters.County, new List<int>() }
            }, dt);
            Assert.Equal(new[] { 1, 3 }, kept.Rows.Cast<DataRow>().Select(r => (int)r["ShelterID"]));

            // Both lists are non-empty here, and county 30 matches no row, so nothing is left; the
            // empty result still keeps both columns.
            DataTable none = ReportsCommon.FilterDatatable(new Dictionary<ReportsCommon.Filters, List<int>>
            {
                { ReportsCommon.Filters.County, new List<int> { 30 } },
                { ReportsCommon.Filters.Shelter, new List<int> { 1 } }
            }, dt);
            Assert.Empty(none.Rows);
            Assert.Equal(2, none.Columns.Count);
        }
    }
}
