/*
 * Tests the report endpoints of the data service against the shared service fixture. Each test
 * saves records dated inside and outside the window from Start to End, asks the client for report
 * data over that window, and checks which saved IDs appear in the returned tables. The helpers
 * create participants with intakes, staff members, service sessions and questionnaires through the
 * same client, and they return the IDs the assertions look for. Every class in the "Service"
 * collection shares one database. For that reason most checks test whether an ID is present or
 * compare a total before and after a save, and they do not count rows. Exact lists are compared
 * only where a filter narrows the result to records made in the same test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RaltaZo.Reporting;
using RaltaZo.Shared;
using RaltaZo.Shared.Enums;
using Xunit;
using static RaltaZo.Tests.TestData;

namespace RaltaZo.Tests
{
    /// <summary>
    /// Joining the "Service" collection makes xUnit pass the one shared ServiceFixture into the
    /// constructor, so this class uses the same server and database as the other test classes.
    /// </summary>
    [Collection("Service")]
    public class ReportsTests
    {
        /// <summary>
        /// Start and End bound every report period here. Inside falls between them. Outside falls
        /// after End, so a record dated with it must be left out of any report for the period.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2003, 3, 1);
        private static readonly DateTime End = new DateTime(2003, 3, 31);
        private static readonly DateTime Inside = new DateTime(2003, 3, 15, 10, 0, 0);
        private static readonly DateTime Outside = new DateTime(2003, 5, 15, 10, 0, 0);

        private readonly ServiceFixture service;

        public ReportsTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Runs a report over the Start to End period for the named tables and sends the fixture's
        /// connect string, so the server logs in with the test credentials.
        /// </summary>
        private DataSet Report(ReportsCommon.Reports report, params string[] tables)
        {
            return service.Client.GetReportData(Start, End, tables, "Report", report, service.ConnectString);
        }

        // a new participant with an intake at the shelter on the date; returns (ParticipantID, IntakeID)
        private Tuple<int, int> NewIntake(DateTime entryDate, int shelterID = 1)
        {
            // The participant gets a fresh last name built from "Report". The DVSR test later
            // checks for that prefix in the named client column.
            Participant participant = new Participant { FirstName = "Rita", MI = "", LastName = Unique("Report"), Sex = "F", DOB = new DateTime(1985, 4, 5), EthnicityID = 2, TribeID = 1, OptionalIdentifier = "", SSN = "", ReturnIssue = "", IsNew = true };
            int participantID = Saved(service.Client.SaveParticipant(participant, service.Arg));
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = shelterID, IntakeTypeID = 1, EntryDate = entryDate };
            // An empty bed list saves the intake with no bed assignments. The pair returned holds
            // the participant ID as Item1 and the intake ID as Item2, and the reports match rows
            // on both.
            return Tuple.Create(participantID, Saved(service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg)));
        }

        /// <summary>
        /// Adds the Calls column over every Totals row. The hotline test compares this sum before
        /// and after one save, so calls that other tests left in the shared database cancel out.
        /// The cast throws if a Calls cell holds DBNull.
        /// </summary>
        private static int CallTotal(DataSet summary)
        {
            return summary.Tables["Totals"].Rows.Cast<DataRow>().Sum(r => (int)r["Calls"]);
        }

        /// <summary>
        /// A null dateLeft leaves the staff member current. The staff roster test passes dates
        /// before and after its report day to place staff on either side of it.
        /// </summary>
        private int NewStaffMember(DateTime? dateLeft = null)
        {
            StaffMember staff = new StaffMember { FirstName = "Sue", MI = "", LastName = Unique("Staff"), Title = "Advocate", ServiceProvider = true, DateLeft = dateLeft, IsNew = true };
            // SaveStaffMember answers a tuple, and only its first item, the save result, is needed
            // for the new ID.
            return Saved(service.Client.SaveStaffMember(staff, service.Arg).Item1);
        }

        /// <summary>
        /// Builds a session with one participant client. The program and service default to 1,
        /// which the services summary test expects in Totals. A staffID of zero or less attaches no
        /// staff member.
        /// </summary>
        private int NewSession(DateTime date, Tuple<int, int> client, int programID = 1, int serviceID = 1, int staffID = 0)
        {
            ServiceSession session = new ServiceSession { ProgramID = programID, ServiceID = serviceID, SessionDate = date, SessionHours = 1.5, NumberStaff = 1, LocationID = 1, IsNew = true };
            session.ClientSessions.Add(new ClientSession(client.Item1, client.Item2, ClientType.Participant));
            if (staffID > 0)
                session.StaffID.Add(staffID);
            return Saved(service.Client.SaveServiceSession(session, service.Arg));
        }

        /// <summary>
        /// Saves a questionnaire for the given survey and intake with a single response, keyed by
        /// the question ID.
        /// </summary>
        private int NewQuestionnaire(int surveyID, int questionID, int intakeID, DateTime completed, int response)
        {
            Questionnaire q = new Questionnaire { SurveyID = surveyID, IntakeID = intakeID, ClientType = ClientType.Participant, CompletedDate = completed, ControlNumber = "", IsNew = true };
            q.QuestionResponses.Add(questionID, response);
            return Saved(service.Client.SaveQuestionnaire(q, service.Arg));
        }

        [Fact]
        public void ParticipantRosterHoldsTheIntakesOfThePeriod()
        {
            Tuple<int, int> inside = NewIntake(Inside);
            Tuple<int, int> after = NewIntake(Outside);

            DataTable roster = Report(ReportsCommon.Reports.ParticipantRoster, "Roster").Tables["Roster"];
            Assert.Contains(inside.Item2, IDs(roster, "IntakeID"));
            Assert.DoesNotContain(after.Item2, IDs(roster, "IntakeID"));
            // The intake was saved with the default shelter 1, so its roster row must carry
            // ShelterID 1. Both values are compared as boxed ints.
            Assert.Equal(1, roster.Rows.Cast<DataRow>().First(r => (int)r["IntakeID"] == inside.Item2)["ShelterID"]);
        }

        [Fact]
        public void StaffRosterHoldsTheStaffPresentOnTheDate()
        {
            int present = NewStaffMember();
            int leftBefore = NewStaffMember(new DateTime(2003, 2, 1));
            int leftAfter = NewStaffMember(new DateTime(2003, 4, 1));

            // The period here is a single day, Inside.Date to Inside.Date. A staff member who left
            // after that day still counts as present, and one who left before it does not.
            DataTable roster = service.Client.GetReportData(Inside.Date, Inside.Date, new[] { "Staff" }, "Report", ReportsCommon.Reports.StaffRoster, service.ConnectString).Tables["Staff"];
            Assert.Contains(present, IDs(roster, "StaffID"));
            Assert.Contains(leftAfter, IDs(roster, "StaffID"));
            Assert.DoesNotContain(leftBefore, IDs(roster, "StaffID"));
        }

        [Fact]
        public void HotlineSummaryHoldsTheCallsOfThePeriodAndTheirTotals()
        {
            // The total is read before any call is saved. One call inside the period and one
            // outside must then raise it by exactly 1, which shows the outside call is not
            // counted.
            int before = CallTotal(Report(ReportsCommon.Reports.HotlineSummary, "Calls", "Totals"));
            int inside = Saved(service.Client.SaveCall(new Call(Inside, 1, false) { CallTypeID = 1, CallSubjectID = 3, ReferralSourceID = -1, LocationID = -1, Sex = "F", FirstName = "", MI = "", LastName = Unique("Caller"), Note = "", Initials = "", RequestOutcomeID = -1, ReasonDeniedID = -1, IsNew = true }, service.Arg));
            int outside = Saved(service.Client.SaveCall(new Call(Outside, 1, false) { CallTypeID = 1, CallSubjectID = 3, ReferralSourceID = -1, LocationID = -1, Sex = "F", FirstName = "", MI = "", LastName = Unique("Caller"), Note = "", Initials = "", RequestOutcomeID = -1, ReasonDeniedID = -1, IsNew = true }, service.Arg));

            DataSet summary = Report(ReportsCommon.Reports.HotlineSummary, "Calls", "Totals");
            Assert.Contains(inside, IDs(summary.Tables["Calls"], "CallID"));
            Assert.DoesNotContain(outside, IDs(summary.Tables["Calls"], "CallID"));
            Assert.Equal(before + 1, CallTotal(summary));
        }

        [Fact]
        public void ServicesSummaryHoldsTheSessionsOfThePeriod()
        {
            // The client's intake starts inside the period, before both sessions are held.
            Tuple<int, int> client = NewIntake(new DateTime(2003, 3, 2));
            int inside = NewSession(Inside, client);
            int outside = NewSession(Outside, client);

            DataSet services = Report(ReportsCommon.Reports.ServicesSummary, "Services", "Totals");
            Assert.Contains(inside, IDs(services.Tables["Services"], "SessionID"));
            Assert.DoesNotContain(outside, IDs(services.Tables["Services"], "SessionID"));
            // Totals must hold a row for program 1 and service 1, the pair that NewSession uses by
            // default.
            Assert.Contains(services.Tables["Totals"].Rows.Cast<DataRow>(), r => (int)r["ProgramID"] == 1 && (int)r["ServiceID"] == 1);
        }

        [Fact]
        public void TrainingSessionsHoldsTheSessionsOfThePeriod()
        {
            int staffID = NewStaffMember();
            // Only the session inside the period is given a staff member. The assertion below
            // expects its Attendees to be 1, which matches that one staff ID.
            int inside = Saved(service.Client.SaveTrainingSession(new TrainingSession { SubjectID = 1, SessionDate = Inside, SessionHours = 2, SessionNote = "", Facilitators = "", StaffID = new List<int> { staffID }, IsNew = true }, new List<int>(), service.Arg));
            int outside = Saved(service.Client.SaveTrainingSession(new TrainingSession { SubjectID = 1, SessionDate = Outside, SessionHours = 2, SessionNote = "", Facilitators = "", IsNew = true }, new List<int>(), service.Arg));

            DataTable sessions = Report(ReportsCommon.Reports.TrainingSessions, "Sessions").Tables["Sessions"];
            Assert.Contains(inside, IDs(sessions, "SessionID"));
            Assert.DoesNotContain(outside, IDs(sessions, "SessionID"));
            Assert.Equal(1, sessions.Rows.Cast<DataRow>().First(r => (int)r["SessionID"] == inside)["Attendees"]);
        }

        [Fact]
        public void DvsrDetailsNameTheClientUnlessAnonymous()
        {
            Tuple<int, int> client = NewIntake(new DateTime(2003, 3, 2));
            int session = NewSession(Inside, client);

            // The same session is read from the named and the anonymous detail reports so that
            // only the ClientName column differs between the two rows.
            DataRow named = Report(ReportsCommon.Reports.DVSRdetails, "Bednights", "Services").Tables["Services"].Rows.Cast<DataRow>().First(r => (int)r["SessionID"] == session);
            DataRow anonymous = Report(ReportsCommon.Reports.DVSRdetailsAnon, "Bednights", "Services").Tables["Services"].Rows.Cast<DataRow>().First(r => (int)r["SessionID"] == session);
            Assert.StartsWith("Report", (string)named["ClientName"]);
            // In the anonymous report the name becomes "1-" followed by the participant ID. For
            // participant 57, for example, it reads "1-57".
            Assert.Equal("1-" + client.Item1, anonymous["ClientName"]);
        }

        [Fact]
        public void AReportTheSwitchDoesNotNameAnswersNull()
        {
            // The test expects a null DataSet for this report, not an empty one.
            Assert.Null(Report(ReportsCommon.Reports.DesMonthlyOutcomes, "Outcomes"));
        }

        [Fact]
        public void SurveyReportsFilterBySurveyAndPeriod()
        {
            int questionID = Saved(service.Client.SaveQuestion(new Question { QuestionText = Unique("Safe? "), Outcome = "", GoalID = -1, MaxRating = 5, IsCurrent = true, IsNew = true }, service.Arg));
            // This reference carries only the question ID and its position. Both surveys share it,
            // so the two differ only by survey ID.
            Question asked = new Question { QuestionID = questionID, QuestionNumber = 1 };
            int first = Saved(service.Client.SaveSurvey(new Survey { SurveyName = Unique("Entry"), IsCurrent = true, SurveyQuestions = new List<Question> { asked }, IsNew = true }, service.Arg));
            int second = Saved(service.Client.SaveSurvey(new Survey { SurveyName = Unique("Exit"), IsCurrent = true, SurveyQuestions = new List<Question> { asked }, IsNew = true }, service.Arg));
            int intakeID = NewIntake(new DateTime(2003, 3, 2)).Item2;
            // Three questionnaires separate the filters: first survey inside the period (response
            // 2), first survey outside it (3), and second survey inside it (4).
            int firstInside = NewQuestionnaire(first, questionID, intakeID, Inside.Date, 2);
            int firstOutside = NewQuestionnaire(first, questionID, intakeID, Outside.Date, 3);
            int secondInside = NewQuestionnaire(second, questionID, intakeID, Inside.Date, 4);

            // The survey list holds only the first survey, so the result must be exactly the
            // questionnaire from inside the period. The one outside the period and the second
            // survey's questionnaire are left out.
            DataTable answers = service.Client.GetSurveyReportData(Start, End, new[] { "Responses", "Narratives" }, "Surveys", 1, new List<int> { first }, service.ConnectString).Tables["Responses"];
            Assert.Equal(new List<int> { firstInside }, IDs(answers, "QuestionnaireID"));
            Assert.Equal(2, answers.Rows[0]["Response"]);

            // CompareSurveys takes one survey ID and the same period, and must answer only the
            // second survey's questionnaire from inside the period.
            DataTable compared = service.Client.CompareSurveys(Start, End, second, service.ConnectString);
            Assert.Equal(new List<int> { secondInside }, IDs(compared, "QuestionnaireID"));
            Assert.DoesNotContain(firstOutside, IDs(compared, "QuestionnaireID"));
        }

        [Fact]
        public void GenericReportFiltersByItsLists()
        {
            int firstStaff = NewStaffMember();
            int secondStaff = NewStaffMember();
            // The sessions differ on every filter. The first uses shelter 1, program 1, service 1
            // and the first staff member. The second uses shelter 2, program 2, service 2 and the
            // second staff member. The third copies the first but falls outside the period.
            int first = NewSession(Inside, NewIntake(new DateTime(2003, 3, 2), 1), 1, 1, firstStaff);
            int second = NewSession(Inside, NewIntake(new DateTime(2003, 3, 2), 2), 2, 2, secondStaff);
            int outside = NewSession(Outside, NewIntake(new DateTime(2003, 3, 2), 1), 1, 1, firstStaff);
            List<int> none = new List<int>();
            // Wraps the generic report call with its four ID lists and returns the SessionIDs of
            // its "Generic" table.
            Func<List<int>, List<int>, List<int>, List<int>, List<int>> sessions = (shelters, programs, services, staff) =>
                IDs(service.Client.GetGenericReportData(Start, End, new[] { "Generic" }, "Generic", shelters, programs, services, staff, service.ConnectString).Tables["Generic"], "SessionID");

            // Empty lists apply no filter, so both in-period sessions come back and only the
            // period excludes the third.
            List<int> all = sessions(none, none, none, none);
            Assert.Contains(first, all);
            Assert.Contains(second, all);
            Assert.DoesNotContain(outside, all);

            List<int> byStaff = sessions(none, none, none, new List<int> { firstStaff });
            Assert.Contains(first, byStaff);
            Assert.DoesNotContain(second, byStaff);

            // The shelter filter matches through the client's intake, since the session itself has
            // no shelter field.
            List<int> byShelter = sessions(new List<int> { 2 }, none, none, none);
            Assert.Contains(second, byShelter);
            Assert.DoesNotContain(first, byShelter);

            // No session pairs program 2 with service 1, so neither comes back. The filters are
            // therefore combined and must all match.
            List<int> byProgramAndService = sessions(none, new List<int> { 2 }, new List<int> { 1 }, none);
            Assert.DoesNotContain(first, byProgramAndService);
            Assert.DoesNotContain(second, byProgramAndService);
        }

        [Fact]
        public void ReportListsHoldTheSurveysAndStaff()
        {
            // A survey with no questions is saved, and it must still appear in the Surveys list.
            int surveyID = Saved(service.Client.SaveSurvey(new Survey { SurveyName = Unique("Listed"), IsCurrent = true, IsNew = true }, service.Arg));
            int staffID = NewStaffMember();

            DataSet lists = service.Client.GetReportLists(service.ConnectString);
            Assert.Contains("Organization", lists.Tables["Organization"].Rows.Cast<DataRow>().Select(r => (string)r["Item"]));
            Assert.Contains(surveyID, IDs(lists.Tables["Surveys"], "SurveyID"));
            Assert.Contains(staffID, IDs(lists.Tables["Staff"], "StaffID"));
            // The Grants table must exist even if it holds no rows.
            Assert.NotNull(lists.Tables["Grants"]);
        }
    }
}
