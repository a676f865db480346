/*
 * Holds the fixed catalogue of reports, the enums that identify reports, timeframes and filters,
 * and the helpers that turn a user's filter choices into row selections on a report's data.
 * AvailableReports builds a DataTable of every listable report, and its Group values are the keys
 * of ReportGroups, which supplies the display caption for each group. ReportFilters tells a caller
 * which filters to offer for a report. The caller then collects the chosen ids per filter into a
 * dictionary and passes it to FilterDatatable. FilterDatatable uses FilterColumn to find the
 * column each filter tests and narrows the table one filter at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;




namespace RaltaZo.Reporting
    {
    /// <summary>
    /// Stateless apart from the shared ReportGroups dictionary; every method builds its result from
    /// its arguments or from literals, so calls may be made in any order.
    /// </summary>
    public static class ReportsCommon
        {
        #region Public Datatables

        /// <summary>
        /// Builds a new table on every call, so callers may add, remove or sort rows without
        /// affecting later calls. Only Reports members that have a row here are offered; members
        /// such as DES, Crisis or Survey have no row and never appear in the list.
        /// </summary>
        public static DataTable AvailableReports()
            {
            // The table is named "Reports", and its five columns are declared in the same order as
            // the values in each object array below; Rows.Add matches values to columns by
            // position.
            DataTable dtReports = new DataTable("Reports");
            dtReports.Columns.Add("ReportNumber", typeof(int));
            dtReports.Columns.Add("ReportName", typeof(string));
            // Timeframe is stored as the int value of the Timeframe enum, so readers must cast it
            // back, e.g. 3 means Quarter.
            dtReports.Columns.Add("Timeframe", typeof(int));
            dtReports.Columns.Add("Description", typeof(string));
            // Group holds a short key such as "Funders"; the text shown to users comes from
            // looking that key up in ReportGroups.
            dtReports.Columns.Add("Group", typeof(string));
            // Making ReportNumber the primary key lets callers use Rows.Find with a report number.
            // Adding a second row with the same number throws a ConstraintException, so each
            // Reports member can be listed at most once.
            dtReports.PrimaryKey = new DataColumn[] { dtReports.Columns["ReportNumber"] };
            // The report number is the enum's underlying int, which comes from the member's
            // position in Reports; AbuserServices is the 29th member, so this row stores 28.
            dtReports.Rows.Add(new object[] { (int) Reports.AbuserServices, "Abuser Services", (int) Timeframe.Period, "Services provided to abusers during the specified period.", "Abusers" });
            dtReports.Rows.Add(new object[] { (int) Reports.AbuserStatus, "Abuser Status", (int) Timeframe.Period, "Counseling status and results of abusers present during specified period.", "Abusers" });
            // Rows are kept in insertion order and grouped by the Group column: Abusers first,
            // then Funders, Management, Participants, Services and Staff.
            dtReports.Rows.Add(new object[] { (int) Reports.ACJC, "ACJC Annual", (int) Timeframe.Annual, "Arizona Criminal Justice Commission annual performance report." , "Funders"});
            dtReports.Rows.Add(new object[] { (int) Reports.BatteredImmigrantWomen, "Battered Immigrants", (int) Timeframe.Period, "Data for the Governor's Office Battered Immigrant Women's Project.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DVSRfy18, "DES DVSR", (int) Timeframe.Quarter, "Domestic Violence Services Report, revised for FY18", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DVSR2, "DES DVSR 2", (int) Timeframe.Quarter, "Modified DVSR, counts Transitional clients as non-residents", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.InterventionPerformanceMeasures, "DES Intervention Performance Measures", (int) Timeframe.Quarter, "Domestic Violence Housing Intervention Performance Measures", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DVSRdetailsAnon, "DVSR Details (Anonymous)", (int) Timeframe.Quarter, "DVSR supporting details for bednights and services; replaces client names with unique IDs", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DVSRdetails, "DVSR Details", (int) Timeframe.Quarter, "DVSR supporting details for bednights and services; includes client names.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DesMonthlyOutcomes, "DES Monthly Outcomes", (int) Timeframe.Month, "Summarizes bednights and service hours for TANF eligible clients", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DVLAP, "DVLAP", (int) Timeframe.Quarter, "Domestic Violence Legal Assistance Project", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.DVLAPinvoice, "DVLAP Invoice", (int) Timeframe.Month, "Units of service of lay legal advocacy provided to TANF eligible clients.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.FVPSA, "FVPSA Performance Progress", (int) Timeframe.Annual, "Performance Progress Report for FVPSA-funded States and Tribes", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.HUD, "HUD data for e-snaps", (int) Timeframe.Annual, "HUD Annual Performance report data for e-snaps online entry.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.RhbaParticipants, "RHBA Participants", (int) Timeframe.Period, "List of participants' RHBA data with an intake during the selected period.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.RhbaServices, "RBHA Services", (int) Timeframe.Period, "Services provided to participants listed with their RBHA data.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.SafeHomeQuarterly, "Safe Home Quarterly", (int) Timeframe.Quarter, "ADHS Safe Home Network Quarterly Statistical Report, reports FVPSA data for ADHS grants (submit FVPSA report for final FY quarter).", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.STOP, "STOP", (int) Timeframe.Period, "STOP Grant Data for sexual assault, domestic violence, and stalking victimes.", "Funders" });
            dtReports.Rows.Add(new object[] { (int) Reports.STOPsa, "STOP (Sexual Assault)", (int) Timeframe.Period, "STOP Grant Data for sexual assault victims" , "Funders"});
            dtReports.Rows.Add(new object[] { (int) Reports.VOCA_new, "VOCA", (int) Timeframe.Quarter, "Victim Assistance formula grant program performance measures, subgrantee report (FY16)", "Funders" });
            // First row of the Management group; the Funders rows end on the line above.
            dtReports.Rows.Add(new object[] { (int) Reports.IntakeData, "Abuse History and Health", (int) Timeframe.Period, "Abuse history and health information of participants at intake.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.BedAssignments, "Bed Assignments", (int) Timeframe.Date, "Participant/Child bed assignments on specified date.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.BedAssignments2, "Bed Assignments by Room", (int) Timeframe.Date, "Bed assignments on specified date, reported with one row per room.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.Director, "Director's Report", (int) Timeframe.Month, "Participant/child summaries of various data.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.ExitData, "Exit Data", (int) Timeframe.Month, "Exit information for participants leaving shelter during specified period.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.HotlineSummary, "Hotline Summary", (int) Timeframe.Month, "Summary of hotline call results.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.InfoReleases, "Information Release Permissions", (int) Timeframe.Date, "Information releases permissions valid on the specified date.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.ReferralSource, "Intake Referral Source Summary", (int) Timeframe.Period, "Referral sources for intakes current during the specified period.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.LocationsServed, "Locations Served", (int) Timeframe.Period, "Participants served during specified period, sorted by their service area location.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.ParticipantRoster, "Participant Roster", (int) Timeframe.Period, "Participant roster during specified period", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.PermanentSafeHousing, "Safe Housing on Exit", (int) Timeframe.Period, "Safe housing status of crisis clients exiting during specified period.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.RepeatParticipants, "Returning Participants", (int) Timeframe.Period, "Participants present on or after the selected date who have a previous intake." , "Management"});
            dtReports.Rows.Add(new object[] { (int) Reports.PetRoster, "Pet Roster", (int) Timeframe.Period, "Pets accompanying participants in shelter during the specified period.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServiceLocations, "Service Locations Summary", (int) Timeframe.Period, "Summary of services provided at all locations during specified period.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.TangibleGoods, "Tangible Goods", (int) Timeframe.Period, "Tangible goods distributed during specified period.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.TripLog, "Trip Log", (int) Timeframe.Period, "Trips provided to clients during specified period, grouped by purpose.", "Management" });
            dtReports.Rows.Add(new object[] { (int) Reports.ZipCodesServed, "Zip Codes Served", (int) Timeframe.Period, "Count of Particpants served according to zip code.", "Management" });
            // First row of the Participants group.
            dtReports.Rows.Add(new object[] { (int) Reports.ClientSummary, "Client Summary", (int) Timeframe.Period, "Client summary of participants and children during specified period", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.Demographics, "Demographics", (int) Timeframe.Period, "Demographic data for participants and children during specified period", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.PhaseStatus, "Intake Phase Roster", (int) Timeframe.Date, "Phase status of resident participants and children.", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.NewClients, "New Clients and Hotline Calls", (int) Timeframe.Period, "New Participants and Children with entry date during specified period, grouped by shelter and intake type.", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.ResidentCountByDay, "Resident Count By Day", (int) Timeframe.Month, "Count of resident Participants and Children on each day of selected month", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.Assessments, "Self-Sufficiency Assessments", (int) Timeframe.Period, "Self-sufficiency assessments for participants who exited during the specified period.", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.TaskStatus, "Task Status", (int) Timeframe.Date, "Uncompleted tasks assigned to participants as of the specified date.", "Participants" });
            dtReports.Rows.Add(new object[] { (int) Reports.VictimsServed, "Victims Served", (int) Timeframe.Period, "Victims served by hotline or in person, including their children, during the specified period.", "Participants" });
            // First row of the Services group.
            dtReports.Rows.Add(new object[] { (int) Reports.ReferralAgencies, "Referral Agencies", (int) Timeframe.Period, "Summary of agencies to which clients were referred during the report period.", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ReferralsByType, "Referrals by Type", (int) Timeframe.Period, "Summary of referrals made during the specified period, grouped by type on separate pages.", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServiceFocus, "Services and Focus", (int) Timeframe.Period, "Details of services w/focus provided during the period, grouped by service type and focus.", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServicesByProgram, "Services by Programs", (int) Timeframe.Quarter, "Services provided during report period, grouped by their associated programs", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServicesByClient, "Services to Clients", (int) Timeframe.Period, "Summary of services provided to all clients (participants/children/abusers", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServicesByType, "Services by Type", (int) Timeframe.Period, "Details of services provided during the period, grouped by service type and program, with a page break for each service.", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServicesSummary, "Services Summary", (int) Timeframe.Period, "Services provided to participants and children during specified period, sorted by program.", "Services" });
            dtReports.Rows.Add(new object[] { (int) Reports.ServiceFocusSummary, "Service/Focus Summary", (int) Timeframe.Period, "Summary of Service + Focus provided during the period, grouped by service type and focus.", "Services" });
            // First row of the Staff group, which runs to the end of the table.
            dtReports.Rows.Add(new object[] { (int) Reports.StaffReferrals, "Referrals by Staff", (int) Timeframe.Period, "Summary of services provided by staff members to all clients", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffAdvocates, "Staff Advocates", (int) Timeframe.Date, "List of participants assigned to staff during their intake period", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffServicesToClients, "Staff Services to Clients", (int) Timeframe.Period, "Summary of services provided by staff members to each client.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffServices, "Services by Staff", (int) Timeframe.Period, "Summary of services provided by staff members to all clients" , "Staff"});
            dtReports.Rows.Add(new object[] { (int) Reports.StaffMemberTraining, "Staff Member Training", (int) Timeframe.Period, "Training received by each staff member during specified period, sorted by staff member.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffTrainingPaginated, "Staff Member Training 2", (int) Timeframe.Period, "Training received by each staff member, with each member on a separate page.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffPresentations, "Staff Presentations", (int) Timeframe.Period, "Presentations made by staff during the specified period.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffRequirements, "Staff Requirements", (int) Timeframe.Date, "Staff requirements status on specified date.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.StaffRoster, "Staff Roster", (int) Timeframe.Date, "Roster of staff at organization on the specified date.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.TrainingSessions, "Staff Training Sessions", (int) Timeframe.Period, "Staff training sessions during specified period.", "Staff" });
            dtReports.Rows.Add(new object[] { (int) Reports.VolunteerActivities, "Volunteer Activities", (int)Timeframe.Period, "Volunteer activities during specified period.", "Staff" });

            // The table has 64 rows, one for each Rows.Add call above.
            return dtReports;
            }

        #endregion
        #region Public Enums

        /// <summary>
        /// Members have no explicit values, so each gets its zero-based position: DES is 0, Crisis
        /// is 1, BedAssignments is 2, through DesMonthlyOutcomes at 85. These ints are the
        /// ReportNumber values in AvailableReports, so inserting or reordering members renumbers
        /// every later report; new members belong at the end.
        /// </summary>
        public enum Reports
            {
            DES,
            Crisis,
            BedAssignments,
            NonResidents,
            ServicesSummary,
            StaffRequirements,
            Demographics,
            ResidentCountByDay,
            ResidentsByTimeframe,
            ServicesByClient,
            TrainingSessions,
            StaffMemberTraining,
            Director,
            VOCA,
            RSHNold,
            ShelterDataReport,
            Survey,
            SurveyWide,
            PhaseStatus,
            RepeatParticipants,
            HotlineSummary,
            BedAssignments2,
            ServicesByProgram,
            SurveyControlNumber,
            SurveyWideControlNumber,
            StaffPresentations,
            StaffRoster,
            StaffServices,
            AbuserServices,
            RhbaServices,
            LocationsServed,
            HUDold,
            StaffReferrals,
            StaffAdvocates,
            VolunteerActivities,
            TripLog,
            GrantResults,
            TaskStatus,
            AbuserStatus,
            VictimsServed,
            ACJC,
            StaffTrainingPaginated,
            BatteredImmigrantWomen,
            ExitData,
            HUD,
            NewClients,
            NonResidentByTimeframe,
            ParticipantRoster,
            DVSR,
            RSHN,
            RSHNspreadsheet,
            DESoutcomes,
            DVLAP,
            InfoReleases,
            PetRoster,
            Assessments,
            ReferralsByType,
            ServicesByType,
            NavajoNation,
            PermanentSafeHousing,
            GenericResults,
            DVSRdetailsAnon,
            TangibleGoods,
            STOPsa,
            STOP,
            IntakeData,
            ServiceLocations,
            VOCA_new,
            ReferralSource,
            DVSRdetails,
            ClientSummary,
            StaffServicesToClients,
            DVLAPinvoice,
            ServiceFocus,
            DVSRfy18,
            InterventionPerformanceMeasures,
            DVSR2,
            RhbaParticipants,
            CompareSurveys,
            CompareSurveysWide,
            ReferralAgencies,
            SafeHomeQuarterly,
            FVPSA,
            ServiceFocusSummary,
            ZipCodesServed,
            DesMonthlyOutcomes
            }

        /// <summary>
        /// Underlying values run from Date = 0 to Annual = 4, and those ints are what the Timeframe
        /// column of AvailableReports stores.
        /// </summary>
        public enum Timeframe
            {
            Date,
            Period,
            Month,
            Quarter,
            Annual
            }

        /// <summary>
        /// Each key equals a Group value used in AvailableReports, and every Group value used there
        /// has a key, so a lookup by a row's Group finds a caption. A single static instance is
        /// shared by all callers, so any change made to it is visible everywhere.
        /// </summary>
        public static Dictionary<string, string> ReportGroups = new Dictionary<string, string>
            {
            { "Abusers" , "Abusers" },
            { "Participants","Participants/Children" },
            { "Funders", "Funders/Grantors" },
            { "Management", "Shelter Management/Analysis" },
            { "Services", "Client Services"},
            { "Staff", "Staff Information" }
            };

        /// <summary>
        /// The names describe what the user chooses. The column that a filter tests is defined
        /// separately in FilterColumn, and the filters a report offers are defined in
        /// ReportFilters.
        /// </summary>
        public enum Filters
            {
            AbuserRelationship,
            CallSubject,
            Citizenship,
            ClientType,
            County,
            Employment,
            Ethnicity,
            ExitDestination,
            ExitHousing,
            ExitReason,
            IntakeType,
            PrimaryLanguage,
            Location,
            MaritalStatus,
            Reservation,
            ServiceLocation,
            Tribe,
            Victimization,
            Disability,
            Sex,
            CallType,
            SubstanceProblem,
            ReturnStatus,
            Shelter,
            Service,
            Program,
            ServiceProvidersCurrent,
            Religion
            }

        /// <summary>
        /// Returns the name of the column that FilterDatatable places before " IN (" in its select
        /// expression, so the table being filtered must contain that column. Several names differ
        /// from the filter name; for example, PrimaryLanguage tests LanguageID, Victimization tests
        /// VictimTypeID and ServiceProvidersCurrent tests StaffID.
        /// </summary>
        public static string FilterColumn(Filters filter)
            {
            switch ( filter )
                {
                case Filters.AbuserRelationship:
                    return "AbuserRelationshipID";
                case Filters.CallSubject:
                    return "CallSubjectID";
                case Filters.CallType:
                    return "CallTypeID";
                case Filters.Citizenship:
                    return "CitizenshipID";
                case Filters.ClientType:
                    return "ClientTypeID";
                case Filters.County:
                    return "CountyID";
                case Filters.Employment:
                    return "EmploymentID";
                case Filters.Ethnicity:
                    return "EthnicityID";
                case Filters.ExitDestination:
                    return "ExitDestinationID";
                case Filters.ExitHousing:
                    return "ExitHousingID";
                case Filters.ExitReason:
                    return "ExitReasonID";
                case Filters.IntakeType:
                    return "IntakeTypeID";
                case Filters.PrimaryLanguage:
                    return "LanguageID";
                case Filters.Location:
                    return "LocationID";
                case Filters.MaritalStatus:
                    return "MaritalStatusID";
                case Filters.Reservation:
                    return "ReservationID";
                case Filters.Service:
                    return "ServiceID";
                // Location and ServiceLocation both test LocationID; they differ only in which
                // reports offer them.
                case Filters.ServiceLocation:
                    return "LocationID";
                case Filters.Shelter:
                    return "ShelterID";
                case Filters.SubstanceProblem:
                    return "SubstanceProblemID";
                case Filters.Tribe:
                    return "TribeID";
                case Filters.Victimization:
                    return "VictimTypeID";
                case Filters.Program:
                    return "ProgramID";
                case Filters.ServiceProvidersCurrent:
                    return "StaffID";
                case Filters.ReturnStatus:
                    return "ReturnStatusID";
                case Filters.Religion:
                    return "ReligionID";
                // Any Filters member without a case above gets an empty string.
                default:
                    return "";
                }
            }


        /// <summary>
        /// Returns a new list each call, so callers may change it freely. The order of the filters
        /// follows the Add calls and differs by report; ServicesSummary lists Program before
        /// Service, while ServicesByType lists Service first.
        /// </summary>
        public static List<Filters> ReportFilters(Reports report)
            {
            List<Filters> rf = new List<Filters>();

            // Case labels that are stacked with no statements between them share one block; for
            // example, BedAssignments, ReferralSource, TaskStatus, InterventionPerformanceMeasures
            // and ZipCodesServed all offer Shelter and then IntakeType.
            switch ( report )
                {
                case Reports.BedAssignments:
                case Reports.ReferralSource:
                case Reports.TaskStatus:
                case Reports.InterventionPerformanceMeasures:
                case Reports.ZipCodesServed:
                    rf.Add(Filters.Shelter);
                    rf.Add(Filters.IntakeType);
                    break;
                case Reports.PhaseStatus:
                case Reports.BedAssignments2:
                    rf.Add(Filters.Shelter);
                    break;
                case Reports.LocationsServed:
                    rf.Add(Filters.Shelter);
                    rf.Add(Filters.Location);
                    rf.Add(Filters.IntakeType);
                    rf.Add(Filters.Ethnicity);
                    rf.Add(Filters.Employment);
                    break;
                // ParticipantRoster and ClientSummary share the longest list, which has six
                // filters.
                case Reports.ParticipantRoster:
                case Reports.ClientSummary:
                    rf.Add(Filters.County);
                    rf.Add(Filters.Location);
                    rf.Add(Filters.IntakeType);
                    rf.Add(Filters.ReturnStatus);
                    rf.Add(Filters.Ethnicity);
                    rf.Add(Filters.Shelter);
                    break;
                case Reports.StaffServicesToClients:
                    rf.Add(Filters.ClientType);
                    rf.Add(Filters.Location);
                    break;
                // The Staff reports offer only the staff-member filter, which tests StaffID.
                case Reports.StaffServices:
                case Reports.StaffReferrals:
                    rf.Add(Filters.ServiceProvidersCurrent);
                    break;
                case Reports.ServicesByType:
                case Reports.ServiceFocus:
                    rf.Add(Filters.Service);
                    rf.Add(Filters.Program);
                    rf.Add(Filters.ClientType);
                    break;
                case Reports.ServicesSummary:
                    rf.Add(Filters.Program);
                    rf.Add(Filters.Service);
                    rf.Add(Filters.ClientType);
                    rf.Add(Filters.IntakeType);
                    rf.Add(Filters.ServiceLocation);
                    break;
                case Reports.ServiceFocusSummary:
                    rf.Add(Filters.Program);
                    rf.Add(Filters.Service);
                    rf.Add(Filters.ClientType);
                    rf.Add(Filters.ServiceLocation);
                    break;
                case Reports.ServiceLocations:
                    rf.Add(Filters.ServiceLocation);
                    rf.Add(Filters.Service);
                    break;
                case Reports.Demographics:
                    rf.Add(Filters.Shelter);
                    rf.Add(Filters.Location);
                    break;
                // ServicesByClient, ServicesByProgram and ReferralsByType all offer only
                // ClientType, but they take two separate case blocks to get the same result.
                case Reports.ServicesByClient:
                case Reports.ServicesByProgram:
                    rf.Add(Filters.ClientType);
                    break;
                case Reports.ReferralsByType:
                    rf.Add(Filters.ClientType);
                    break;
                // Every report without a case, such as Director or HUD, yields null rather than an
                // empty list, so callers must test for null before enumerating the result.
                default:
                    rf = null;
                    break;
                }
            return rf;
            }



        #endregion
        #region Public Methods


        /// <summary>
        /// Narrows dt to rows that satisfy every filter that has at least one selection. For
        /// example, {Shelter: [3, 5], IntakeType: [1]} first keeps rows where ShelterID is 3 or 5,
        /// then keeps those of them where IntakeTypeID is 1. Because each pass works on the
        /// previous result, the dictionary's enumeration order does not change which rows survive.
        /// </summary>
        public static DataTable FilterDatatable(Dictionary<Filters, List<int>> reportFilters, DataTable dt)
            {
            foreach ( KeyValuePair<Filters, List<int>> filter in reportFilters )
                {
                // Count is read on each value list, so each dictionary entry needs a list; a list
                // with no ids means that filter imposes nothing and is skipped.
                List<int> selections = filter.Value;
                if ( selections.Count > 0 )
                    {
                    // The expression takes the form "ShelterID IN (3, 5)". The ids are ints, so
                    // each appended piece contains only digits and possibly a minus sign.
                    StringBuilder sb = new StringBuilder(FilterColumn(filter.Key) + " IN (");
                    foreach ( int id in selections )
                        sb.Append(id.ToString() + ", ");
                    // Each id was followed by ", ", so dropping the last two characters leaves
                    // "ShelterID IN (3, 5" before the closing parenthesis is added. The Count
                    // check above guarantees at least one id was appended, so there are always two
                    // characters to remove.
                    sb.Remove(sb.Length - 2, 2); // remove trailing comma
                    sb.Append(")");
                    // DataTable.Select evaluates the expression against the current table, which
                    // will be a narrowed copy after the first applied filter; the column named by
                    // FilterColumn must exist in it.
                    DataRow[] drs = dt.Select(sb.ToString());
                    // CopyToDataTable throws an InvalidOperationException when given no rows, so
                    // the empty case has to take the separate branch below.
                    if ( drs.Length > 0 )
                        dt = drs.CopyToDataTable();
                    else
                        {
                        // Clone gives a table with the same columns and no rows, so the caller
                        // still receives the expected schema. The loop breaks because later
                        // filters could not bring back any rows.
                        dt = dt.Clone();
                        break; // return an empty datatable
                        }
                    }
                }
            // When no filter had any selections, this returns the same table instance the caller
            // passed in; otherwise it returns a new table.
            return dt;
            }
        #endregion

        }
    }
