/*
 * Tests create, read and edit operations for programs, services, foci, sessions, referrals, notes,
 * releases, assessments, interventions, surveys and questionnaires against the shared service
 * fixture. Each test makes its own participants, staff, services and programs with names from
 * Unique, saves them through the client, loads them back by ID and compares fields. It then checks
 * that the date-filtered list endpoints include the record for its day and leave it out from the
 * next day on. Edits are saved and read back to show that child collections such as staff,
 * clients, items and responses are replaced, not added to. A lookup of int.MaxValue is expected to
 * answer null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RaltaZo.Shared;
using RaltaZo.Shared.Enums;
using Xunit;
using static RaltaZo.Tests.TestData;

namespace RaltaZo.Tests
{
    [Collection("Service")]
    public class ServicesTests
    {
        private readonly ServiceFixture service;

        public ServicesTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Compares with value.Equals, so the boxed types must match exactly. A boxed int never
        /// equals a long cell, and a null value throws.
        /// </summary>
        private static DataRow[] Rows(DataTable table, string column, object value)
        {
            return table.Rows.Cast<DataRow>().Where(r => value.Equals(r[column])).ToArray();
        }

        private int NewParticipant(string lastName)
        {
            Participant p = new Participant
            {
                IsNew = true, FirstName = "Ann", MI = "", LastName = lastName, Sex = "F", DOB = new DateTime(1980, 1, 2),
                OptionalIdentifier = "", SSN = "", ReturnIssue = "", EthnicityID = 2, TribeID = 1, ReturnStatusID = 1
            };
            // Each helper asserts OK with the server's Message as the failure text, so a failed
            // setup shows why before any later assertion runs.
            SaveResult saved = service.Client.SaveParticipant(p, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int NewStaff(string lastName)
        {
            StaffMember s = new StaffMember { IsNew = true, FirstName = "Sam", MI = "", LastName = lastName, Title = "Advocate", ServiceProvider = true };
            // SaveStaffMember answers a tuple, and its first item is the save result.
            SaveResult saved = service.Client.SaveStaffMember(s, service.Arg).Item1;
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int NewIntake(int participantID, DateTime entryDate)
        {
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = 1, IntakeTypeID = 1, EntryDate = entryDate };
            // Shelter 1 and no bed assignments, the same intake shape the report tests use.
            SaveResult saved = service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int NewService(string name)
        {
            // Item2 maps saved names to IDs, and only the new ID is needed here.
            Tuple<SaveResult, Dictionary<string, int>> saved = service.Client.SaveService(new Service { IsNew = true, ServiceName = name, InPerson = true }, service.Arg);
            Assert.True(saved.Item1.OK, saved.Item1.Message);
            return saved.Item1.ID;
        }

        private int NewProgram(string name, params int[] serviceIDs)
        {
            // The given service IDs become the program's service list. A call with no IDs gives a
            // program without services.
            Program program = new Program { IsNew = true, ProgramName = name, IsCurrent = true, ProgramServices = serviceIDs.ToList() };
            Tuple<SaveResult, Dictionary<string, int>> saved = service.Client.SaveProgram(program, service.Arg);
            Assert.True(saved.Item1.OK, saved.Item1.Message);
            return saved.Item1.ID;
        }

        /// <summary>
        /// NumberStaff is set to the count of staff IDs. The saved ID is copied back and IsNew is
        /// cleared, so the caller can change the returned session and save it again as an edit.
        /// </summary>
        private ServiceSession NewSession(DateTime date, int serviceID, int programID, int[] staffIDs, params ClientSession[] clients)
        {
            ServiceSession session = new ServiceSession
            {
                IsNew = true, ServiceID = serviceID, ProgramID = programID, FocusID = -1, SessionDate = date, SessionHours = 1.5,
                NumberStaff = staffIDs.Length, LocationID = 1, StaffID = staffIDs.ToList(), ClientSessions = clients.ToList()
            };
            SaveResult saved = service.Client.SaveServiceSession(session, service.Arg);
            Assert.True(saved.OK, saved.Message);
            session.SessionID = saved.ID;
            session.IsNew = false;
            return session;
        }

        [Fact]
        public void ProgramFocusAndServiceAreSavedThenMappedAndUnmapped()
        {
            string serviceName = Unique("Counseling");
            Tuple<SaveResult, Dictionary<string, int>> savedService = service.Client.SaveService(new Service { IsNew = true, ServiceName = serviceName, IsGroup = true }, service.Arg);
            Assert.True(savedService.Item1.OK, savedService.Item1.Message);
            int serviceID = savedService.Item1.ID;
            // The name-to-ID map in the answer must include the new service under the name it was
            // saved with.
            Assert.Equal(serviceID, savedService.Item2[serviceName]);

            string programName = Unique("Outreach");
            // The collection initializer adds to the ProgramServices list the Program already
            // holds, so the program starts with this one service.
            Tuple<SaveResult, Dictionary<string, int>> savedProgram = service.Client.SaveProgram(new Program { IsNew = true, ProgramName = programName, IsCurrent = true, ProgramServices = { serviceID } }, service.Arg);
            Assert.True(savedProgram.Item1.OK, savedProgram.Item1.Message);
            Assert.Equal(savedProgram.Item1.ID, savedProgram.Item2[programName]);

            Focus focus = new Focus { IsNew = true, FocusName = Unique("Youth"), IsCurrent = true, ServiceFocus = { serviceID } };
            SaveResult savedFocus = service.Client.SaveFocus(focus, service.Arg);
            Assert.True(savedFocus.OK, savedFocus.Message);

            // A GrantorServiceID of -1 marks the grantor service as new. The Grantor in the answer
            // carries the ID assigned to it, which is read back just below.
            Grantor grantor = new Grantor { IsNew = true, GrantorName = Unique("State"), GrantorServices = { new GrantorService { GrantorServiceID = -1, GrantorServiceName = "Counseling", IsCurrent = true, IsNew = true } } };
            Tuple<SaveResult, Grantor> savedGrantor = service.Client.SaveGrantor(grantor, service.Arg);
            Assert.True(savedGrantor.Item1.OK, savedGrantor.Item1.Message);
            int grantorID = savedGrantor.Item1.ID;
            int grantorServiceID = savedGrantor.Item2.GrantorServices[0].GrantorServiceID;

            DataSet lists = service.Client.GetServicesLists(service.ConnectString);
            Assert.Single(Rows(lists.Tables["ProgramServices"], "ProgramID", savedProgram.Item1.ID).Where(r => (int)r["ServiceID"] == serviceID));
            // The focus's ShelterServices row carries the ServiceFocusID, which the map and unmap
            // calls take as their key.
            DataRow shelterService = Assert.Single(Rows(lists.Tables["ShelterServices"], "FocusID", savedFocus.ID));
            Assert.Equal(serviceName, shelterService["ServiceName"]);
            int serviceFocusID = (int)shelterService["ServiceFocusID"];

            Assert.True(service.Client.SaveServiceMap(serviceFocusID, grantorServiceID, grantorID, service.Arg).OK);
            // Mapping the same shelter service a second time must fail with this exact message,
            // and only one MappedServices row may remain.
            SaveResult again = service.Client.SaveServiceMap(serviceFocusID, grantorServiceID, grantorID, service.Arg);
            Assert.False(again.OK);
            Assert.Equal("This shelter service is already mapped to a grantor service.", again.Message);
            DataRow map = Assert.Single(Rows(service.Client.GetServicesLists(service.ConnectString).Tables["MappedServices"], "ServiceFocusID", serviceFocusID));
            Assert.Equal(grantorServiceID, map["GrantorServiceID"]);

            // a focus edit keeps the mapped pair (its ServiceFocusID) even when the service is no longer sent
            focus.FocusID = savedFocus.ID;
            focus.IsNew = false;
            focus.ServiceFocus.Clear();
            Assert.True(service.Client.SaveFocus(focus, service.Arg).OK);
            // After the edit the ServiceFocus row must still exist under its original
            // ServiceFocusID.
            Assert.Single(Rows(service.Client.GetServicesLists(service.ConnectString).Tables["ServiceFocus"], "ServiceFocusID", serviceFocusID));

            // Unmapping takes the connect string, not a SaveArg. Once the row is gone, the same
            // pair can be mapped again.
            Assert.True(service.Client.SaveServiceUnmap(serviceFocusID, grantorID, service.ConnectString).OK);
            Assert.Empty(Rows(service.Client.GetServicesLists(service.ConnectString).Tables["MappedServices"], "ServiceFocusID", serviceFocusID));
            Assert.True(service.Client.SaveServiceMap(serviceFocusID, grantorServiceID, grantorID, service.Arg).OK);
        }

        [Fact]
        public void ServiceAndProgramEditsChangeTheRecordAndTheLookups()
        {
            int serviceID = NewService(Unique("Legal"));
            string renamed = Unique("Legal advocacy");
            // This Service has no IsNew, so it is saved as an edit of serviceID. With a
            // DiscontinuedDate set, the Services list is expected to report Active false.
            Tuple<SaveResult, Dictionary<string, int>> edited = service.Client.SaveService(new Service { ServiceID = serviceID, ServiceName = renamed, DiscontinuedDate = new DateTime(2030, 1, 1) }, service.Arg);
            Assert.True(edited.Item1.OK, edited.Item1.Message);
            Assert.Equal(serviceID, edited.Item2[renamed]);
            DataRow row = Assert.Single(Rows(service.Client.GetServicesLists(service.ConnectString).Tables["Services"], "ServiceID", serviceID));
            Assert.False((bool)row["Active"]);

            int otherServiceID = NewService(Unique("Housing"));
            int programID = NewProgram(Unique("Transitional"), serviceID);
            // The program is renamed to "Renamed " followed by its ID, which stays unique, and is
            // given only the other service. The list must then show just that service, so the old
            // link was removed.
            Tuple<SaveResult, Dictionary<string, int>> program = service.Client.SaveProgram(new Program { ProgramID = programID, ProgramName = "Renamed " + programID, IsCurrent = false, ProgramServices = { otherServiceID } }, service.Arg);
            Assert.True(program.Item1.OK, program.Item1.Message);
            Assert.Equal(programID, program.Item2["Renamed " + programID]);
            DataSet lists = service.Client.GetServicesLists(service.ConnectString);
            Assert.Equal(new[] { otherServiceID }, Rows(lists.Tables["ProgramServices"], "ProgramID", programID).Select(r => (int)r["ServiceID"]));
            Assert.False((bool)Assert.Single(Rows(lists.Tables["Programs"], "ProgramID", programID))["IsCurrent"]);
        }

        [Fact]
        public void ServiceSessionForTwoClientsWithStaffAndGoodsComesBackAndIsListed()
        {
            string tag = Unique("Session");
            int first = NewParticipant("Able " + tag), second = NewParticipant("Baker " + tag);
            int staffA = NewStaff("Adams " + tag), staffB = NewStaff("Brown " + tag);
            // The answer's ID is used below as the GoodTypeID for the goods line and for the Goods
            // list check.
            SaveResult good = service.Client.SaveTangibleGoodType(true, 0, Unique("Blanket"), true, service.Arg);
            Assert.True(good.OK, good.Message);
            int serviceID = NewService(Unique("Support group")), programID = NewProgram(Unique("Shelter"), serviceID);
            DateTime date = new DateTime(2031, 5, 17, 15, 30, 0);

            ServiceSession session = new ServiceSession
            {
                IsNew = true, ServiceID = serviceID, ProgramID = programID, FocusID = -1, SessionDate = date, SessionHours = 2.5,
                NumberStaff = 2, LocationID = 2, ByPhone = false, StaffID = { staffA, staffB },
                ClientSessions = { new ClientSession(first, 0, ClientType.Participant), new ClientSession(second, 0, ClientType.Participant) },
                HasGoods = true, TangibleGoods = { new TangibleGood("", good.ID, 3) },
                HasNote = true, SessionNote = new SessionNote(0) { Note = "Went well", StartTime = "10:00", EndTime = "12:30" }
            };
            SaveResult saved = service.Client.SaveServiceSession(session, service.Arg);
            Assert.True(saved.OK, saved.Message);

            ServiceSession loaded = service.Client.GetServiceSession(saved.ID, service.ConnectString);
            Assert.NotNull(loaded);
            // FocusID -1 and the other IDs must come back as sent.
            Assert.Equal(new[] { serviceID, programID, -1, 2 }, new[] { loaded.ServiceID, loaded.ProgramID, loaded.FocusID, loaded.LocationID });
            Assert.Equal(date, loaded.SessionDate);
            Assert.Equal(2.5, loaded.SessionHours);
            Assert.Equal(new[] { staffA, staffB }, loaded.StaffID.OrderBy(id => id));
            // Client names come back as "Last, First", so they are sorted before comparing because
            // the order is not fixed.
            Assert.Equal(new[] { "Able " + tag + ", Ann", "Baker " + tag + ", Ann" }, loaded.ClientSessions.Select(c => c.FullName).OrderBy(n => n));
            Assert.All(loaded.ClientSessions, c => Assert.Equal(ClientType.Participant, c.ClientTypeID));
            Assert.True(loaded.HasGoods);
            Assert.Equal(3, Assert.Single(loaded.TangibleGoods).Quantity);
            Assert.True(loaded.HasNote);
            Assert.Equal("Went well", loaded.SessionNote.Note);
            Assert.False(loaded.IsTrip);

            // Session staff text is the staff count, a colon, then each "Last, First" name joined
            // by "; ". Both the client view and the date list use this format.
            string staffNames = "2: Adams " + tag + ", Sam; Brown " + tag + ", Sam";
            DataRow clientRow = Assert.Single(Rows(service.Client.GetClientServiceSessions(second, ClientType.Participant, service.ConnectString), "SessionID", saved.ID));
            Assert.Equal(staffNames, clientRow["StaffName"]);

            DataSet lists = service.Client.GetServiceSessionsLists(date.Date, date.Date, true, true, false, service.ConnectString);
            DataRow listed = Assert.Single(Rows(lists.Tables["Sessions"], "SessionID", saved.ID));
            Assert.Equal(staffNames, listed["Staff"]);
            Assert.NotEmpty(Rows(lists.Tables["Goods"], "GoodTypeID", good.ID));
            Assert.NotEmpty(Rows(lists.Tables["Services"], "ServiceID", serviceID));
            // Starting one day after the session, with DateTime.MinValue as the end, must leave
            // the session out.
            Assert.Empty(Rows(service.Client.GetServiceSessionsLists(date.Date.AddDays(1), DateTime.MinValue, false, true, false, service.ConnectString).Tables["Sessions"], "SessionID", saved.ID));
        }

        [Fact]
        public void ServiceSessionEditReplacesItsStaffClientsAndGoods()
        {
            string tag = Unique("Edit");
            int first = NewParticipant("Cole " + tag), second = NewParticipant("Dunn " + tag);
            int staffA = NewStaff("Evans " + tag), staffB = NewStaff("Ford " + tag);
            int serviceID = NewService(Unique("Case management"));
            // Program -1 saves the session without a program. Both staff members and both clients
            // are attached so the edit below can drop one of each.
            ServiceSession session = NewSession(new DateTime(2031, 6, 1, 9, 0, 0), serviceID, -1, new[] { staffA, staffB },
                new ClientSession(first, 0, ClientType.Participant), new ClientSession(second, 0, ClientType.Participant));

            // The edit replaces staff and clients with one each, sets NumberStaff to match, and
            // adds a trip that has no vehicle.
            session.StaffID = new List<int> { staffB };
            session.NumberStaff = 1;
            session.ClientSessions = new List<ClientSession> { new ClientSession(second, 0, ClientType.Participant) };
            session.IsTrip = true;
            session.Trip = new Trip(session.SessionID) { PurposeID = 1, Destination = "Court house", OneWay = true, MilesOneWay = 12.5, DestinationCountyID = 2 };
            Assert.True(service.Client.SaveServiceSession(session, service.Arg).OK);

            ServiceSession loaded = service.Client.GetServiceSession(session.SessionID, service.ConnectString);
            Assert.Equal(new[] { staffB }, loaded.StaffID);
            Assert.Equal(second, Assert.Single(loaded.ClientSessions).ClientID);
            // The session was saved without goods, so HasGoods must still be false after the edit.
            Assert.False(loaded.HasGoods);
            Assert.True(loaded.IsTrip);
            Assert.Equal("Court house", loaded.Trip.Destination);
            Assert.Null(loaded.Trip.VehicleID);
            // The dropped client no longer lists the session, and the kept client shows the new
            // staff text with the count 1.
            Assert.Empty(Rows(service.Client.GetClientServiceSessions(first, ClientType.Participant, service.ConnectString), "SessionID", session.SessionID));
            Assert.Equal("1: Ford " + tag + ", Sam", Assert.Single(Rows(service.Client.GetClientServiceSessions(second, ClientType.Participant, service.ConnectString), "SessionID", session.SessionID))["StaffName"]);

            // int.MaxValue is taken as an ID no record has, and the get call must answer null for
            // it, not throw.
            Assert.Null(service.Client.GetServiceSession(int.MaxValue, service.ConnectString));
        }

        [Fact]
        public void ReferralComesBackAndIsListedByItsDate()
        {
            string tag = Unique("Referral");
            int client = NewParticipant("Grey " + tag);
            int staffA = NewStaff("Hill " + tag), staffB = NewStaff("Irwin " + tag);
            DateTime date = new DateTime(2031, 7, 4, 16, 0, 0);
            // IntakeID 0 saves the referral without tying it to an intake.
            Referral referral = new Referral
            {
                IsNew = true, ClientID = client, ClientTypeID = ClientType.Participant, IntakeID = 0, ReferralTypeID = 2,
                ReferralDate = date, NumberReferrals = 2, Agency = "Legal aid " + tag, StaffID = { staffA, staffB }
            };
            SaveResult saved = service.Client.SaveReferral(referral, service.Arg);
            Assert.True(saved.OK, saved.Message);

            Referral loaded = service.Client.GetReferral(saved.ID, service.ConnectString);
            Assert.NotNull(loaded);
            Assert.Equal(ClientType.Participant, loaded.ClientTypeID);
            Assert.Equal(date, loaded.ReferralDate);
            Assert.Equal("Legal aid " + tag, loaded.Agency);
            Assert.Equal(new[] { staffA, staffB }, loaded.StaffID.OrderBy(id => id));
            Assert.Null(loaded.DeletedDate);

            DataRow clientRow = Assert.Single(Rows(service.Client.GetClientReferrals(client, ClientType.Participant, service.ConnectString), "ReferralID", saved.ID));
            // Unlike session staff text, referral staff text has no count prefix, only names
            // joined by "; ".
            Assert.Equal("Hill " + tag + ", Sam; Irwin " + tag + ", Sam", clientRow["StaffName"]);
            Assert.Single(Rows(service.Client.GetReferralLists(date.Date, date.Date, true, true, service.ConnectString).Tables["Referrals"], "ReferralID", saved.ID));
            Assert.Empty(Rows(service.Client.GetReferralLists(date.Date.AddDays(1), DateTime.MinValue, true, true, service.ConnectString).Tables["Referrals"], "ReferralID", saved.ID));

            loaded.Agency = "Food bank";
            // Clearing the staff list must remove every staff link. The client view then shows an
            // empty string, not DBNull.
            loaded.StaffID = new List<int>();
            Assert.True(service.Client.SaveReferral(loaded, service.Arg).OK);
            Referral edited = service.Client.GetReferral(saved.ID, service.ConnectString);
            Assert.Equal("Food bank", edited.Agency);
            Assert.Empty(edited.StaffID);
            Assert.Equal("", Assert.Single(Rows(service.Client.GetClientReferrals(client, ClientType.Participant, service.ConnectString), "ReferralID", saved.ID))["StaffName"]);
            Assert.Null(service.Client.GetReferral(int.MaxValue, service.ConnectString));
        }

        [Fact]
        public void TwoNotesComeBackAndAreListedByNoteDate()
        {
            int client = NewParticipant(Unique("Jones"));
            DateTime firstDate = new DateTime(2031, 8, 10, 11, 0, 0), secondDate = new DateTime(2031, 8, 12, 9, 0, 0);
            // An 80-character text lets the list view's truncation be seen. GetNote must still
            // return the full text.
            string longText = new string('x', 80);
            SaveResult first = service.Client.SaveNote(new Note(client, ClientType.Participant) { IsNew = true, NoteDate = firstDate, Subject = "Intake call", NoteText = longText }, service.Arg);
            SaveResult second = service.Client.SaveNote(new Note(client, ClientType.Participant) { IsNew = true, NoteDate = secondDate, Subject = "Follow-up", NoteText = "Short" }, service.Arg);
            Assert.True(first.OK && second.OK, first.Message + second.Message);

            Note loaded = service.Client.GetNote(first.ID, service.ConnectString);
            Assert.NotNull(loaded);
            Assert.Equal(client, loaded.ClientID);
            Assert.Equal(firstDate, loaded.NoteDate);
            Assert.Equal("Intake call", loaded.Subject);
            Assert.Equal(longText, loaded.NoteText);

            DataTable notes = service.Client.GetNotes(client, ClientType.Participant, true, service.ConnectString);
            Assert.Equal(2, notes.Rows.Count);
            // The notes list cuts the text to 70 characters and adds "...". Here 80 x's become 70
            // x's followed by "...".
            Assert.Equal(new string('x', 70) + "...", Rows(notes, "NoteID", first.ID)[0]["NoteText"]);

            // The list is filtered by note date, so a single-day range on the first note's day
            // leaves out the second note.
            DataTable listed = service.Client.GetNoteLists(firstDate.Date, firstDate.Date, true, false, service.ConnectString).Tables["Notes"];
            Assert.Single(Rows(listed, "NoteID", first.ID));
            Assert.Empty(Rows(listed, "NoteID", second.ID));
            DataTable individual = service.Client.GetNotesIndividual(client, ClientType.Participant, true, false, firstDate.Date, secondDate.Date, service.ConnectString);
            // The individual view over both days must return the subjects in date order, earliest
            // first.
            Assert.Equal(new object[] { "Intake call", "Follow-up" }, individual.Rows.Cast<DataRow>().Select(r => r["Subject"]));

            loaded.Subject = "Edited";
            Assert.True(service.Client.SaveNote(loaded, service.Arg).OK);
            Assert.Equal("Edited", service.Client.GetNote(first.ID, service.ConnectString).Subject);
            Assert.Null(service.Client.GetNote(int.MaxValue, service.ConnectString));
        }

        [Fact]
        public void InfoReleaseComesBackAndIsListedWhileInForce()
        {
            int participant = NewParticipant(Unique("King"));
            InfoRelease release = new InfoRelease
            {
                IsNew = true, ParticipantID = participant, ReleaseTypeID = 1, FromDate = new DateTime(2031, 9, 1),
                ToDate = new DateTime(2031, 12, 31), ReleaseEntities = { 1, 2 }
            };
            SaveResult saved = service.Client.SaveInfoRelease(release, service.Arg);
            Assert.True(saved.OK, saved.Message);

            InfoRelease loaded = service.Client.GetInfoRelease(saved.ID, service.ConnectString);
            Assert.NotNull(loaded);
            Assert.Equal(participant, loaded.ParticipantID);
            Assert.Equal(new DateTime(2031, 12, 31), loaded.ToDate);
            Assert.Equal(new[] { 1, 2 }, loaded.ReleaseEntities.OrderBy(e => e));

            // A day inside the release's From to To range must list it. The day after ToDate, used
            // below, must not.
            DataSet lists = service.Client.GetInfoReleaseLists(new DateTime(2031, 10, 1), new DateTime(2031, 10, 1), true, true, false, service.ConnectString);
            Assert.Single(Rows(lists.Tables["InfoReleases"], "ReleaseID", saved.ID));
            Assert.NotNull(lists.Tables["ReleaseTypes"]);
            Assert.NotNull(lists.Tables["InfoEntities"]);
            Assert.Empty(Rows(service.Client.GetInfoReleaseLists(new DateTime(2032, 1, 1), DateTime.MinValue, false, true, false, service.ConnectString).Tables["InfoReleases"], "ReleaseID", saved.ID));

            // The entity list is replaced, not added to: after saving, only entity 3 remains.
            loaded.ReleaseEntities = new List<int> { 3 };
            Assert.True(service.Client.SaveInfoRelease(loaded, service.Arg).OK);
            Assert.Equal(new[] { 3 }, service.Client.GetInfoRelease(saved.ID, service.ConnectString).ReleaseEntities);
        }

        [Fact]
        public void InfoReleaseWithoutDatesIsSavedWithNone()
        {
            InfoRelease release = new InfoRelease { IsNew = true, ParticipantID = NewParticipant(Unique("Nash")), ReleaseTypeID = 1, ReleaseEntities = { 1 } };
            SaveResult saved = service.Client.SaveInfoRelease(release, service.Arg);
            Assert.True(saved.OK, saved.Message);
            // A release saved with no dates must come back with a null ToDate, not a default date.
            Assert.Null(service.Client.GetInfoRelease(saved.ID, service.ConnectString).ToDate);
        }

        [Fact]
        public void ReferralWithAFailedLoginAnswersItsError()
        {
            // The wrong password makes the server's login fail. The answer must be not OK, and its
            // message must start with the referral error text.
            SaveResult referral = service.Client.SaveReferral(new Referral { IsNew = true, ClientID = 1, ClientTypeID = ClientType.Participant, Agency = "Clinic" }, service.WrongPasswordArg);
            Assert.False(referral.OK);
            Assert.StartsWith("Unable to save referral data.", referral.Message);
        }

        [Fact]
        public void AssessmentComesBackAndIsListedByItsDate()
        {
            int intake = NewIntake(NewParticipant(Unique("Lane")), new DateTime(2031, 1, 5));
            DateTime date = new DateTime(2031, 10, 20);
            // AssessmentItems maps an item ID to its rating: here item 1 is rated 3 and item 2 is
            // rated 4.
            Assessment assessment = new Assessment { IsNew = true, IntakeID = intake, AssessmentDate = date, AssessmentItems = { { 1, 3 }, { 2, 4 } } };
            SaveResult saved = service.Client.SaveAssessment(assessment, service.Arg);
            Assert.True(saved.OK, saved.Message);

            Assessment loaded = service.Client.GetAssessment(saved.ID, service.ConnectString);
            Assert.NotNull(loaded);
            Assert.Equal(intake, loaded.IntakeID);
            Assert.Equal(date, loaded.AssessmentDate);
            Assert.Equal(4, loaded.AssessmentItems[2]);

            DataSet lists = service.Client.GetAssessmentLists(date, date, true, true, false, service.ConnectString);
            // The Assessments list yields one row for each saved item, so the two items give two
            // rows for this assessment.
            Assert.Equal(2, Rows(lists.Tables["Assessments"], "AssessmentID", saved.ID).Length);
            Assert.NotNull(lists.Tables["Items"]);
            Assert.Empty(Rows(service.Client.GetAssessmentLists(date.AddDays(1), DateTime.MinValue, false, true, false, service.ConnectString).Tables["Assessments"], "AssessmentID", saved.ID));

            // Saving a smaller item map replaces the stored items, so only item 2 with rating 5
            // remains.
            loaded.AssessmentItems = new Dictionary<int, int> { { 2, 5 } };
            Assert.True(service.Client.SaveAssessment(loaded, service.Arg).OK);
            Assert.Equal(new Dictionary<int, int> { { 2, 5 } }, service.Client.GetAssessment(saved.ID, service.ConnectString).AssessmentItems);
            Assert.Null(service.Client.GetAssessment(int.MaxValue, service.ConnectString));
        }

        [Fact]
        public void InterventionWithItsSessionComesBackAndIsListed()
        {
            string tag = Unique("Intervention");
            int participant = NewParticipant("Moore " + tag);
            DateTime entry = new DateTime(2031, 2, 1);
            int intake = NewIntake(participant, entry);
            int staffA = NewStaff("Nash " + tag), staffB = NewStaff("Owen " + tag);
            int serviceID = NewService(Unique("Crisis")), programID = NewProgram(Unique("Hotline"), serviceID);
            DateTime date = new DateTime(2031, 11, 3, 22, 15, 0);
            // The nested Session has no IsNew and is saved together with the intervention.
            // SaveIntervention answers the session's ID as Item2.
            Intervention intervention = new Intervention
            {
                IsNew = true, ClientID = participant, ClientType = ClientType.Participant, IntakeID = intake, PoliceReport = true,
                LawAgencyID = 1, Abuser = "J. Doe", AbuserRelationshipID = 2, Address = "1 Main St", City = "Town", State = "AZ",
                Zip = "85001", Phone = "555-0100", CountyID = 1, LocationID = 2, ReservationID = 1, Advocacy = "Safety plan",
                Session = new ServiceSession { ServiceID = serviceID, ProgramID = programID, SessionDate = date, SessionHours = 1.25, NumberStaff = 2, StaffID = { staffA, staffB } }
            };
            Tuple<SaveResult, int> saved = service.Client.SaveIntervention(intervention, service.Arg);
            Assert.True(saved.Item1.OK, saved.Item1.Message);

            Intervention loaded = service.Client.GetIntervention(saved.Item1.ID, service.ConnectString);
            Assert.NotNull(loaded);
            // ClientName and EntryDate come from the participant and the intake, not from fields
            // that were sent.
            Assert.Equal("Moore " + tag + ", Ann", loaded.ClientName);
            Assert.Equal(entry, loaded.EntryDate);
            Assert.True(loaded.PoliceReport);
            Assert.False(loaded.DVArrestClient);
            Assert.Equal("Safety plan", loaded.Advocacy);
            Assert.Equal(saved.Item2, loaded.Session.SessionID);
            Assert.Equal(date, loaded.Session.SessionDate);
            // Staff IDs are compared in the order they were sent, without sorting.
            Assert.Equal(new[] { staffA, staffB }, loaded.Session.StaffID);

            Assert.Single(Rows(service.Client.GetInterventions(date.Date, date.Date, true, service.ConnectString), "InterventionID", saved.Item1.ID));
            Assert.Empty(Rows(service.Client.GetInterventions(date.Date.AddDays(1), DateTime.MinValue, true, service.ConnectString), "InterventionID", saved.Item1.ID));
            DataSet lists = service.Client.GetInterventionLists(date.Date, date.Date, service.ConnectString);
            Assert.Single(Rows(lists.Tables["Interventions"], "InterventionID", saved.Item1.ID));
            Assert.Single(Rows(lists.Tables["Participants"], "ParticipantID", participant));
            // The intervention's session must also show up among the client's service sessions.
            Assert.Single(Rows(service.Client.GetClientServiceSessions(participant, ClientType.Participant, service.ConnectString), "SessionID", saved.Item2));

            loaded.Advocacy = "Court escort";
            // Staff are edited through the nested session, and saving the intervention must
            // replace the session's staff.
            loaded.Session.StaffID = new List<int> { staffB };
            Assert.True(service.Client.SaveIntervention(loaded, service.Arg).Item1.OK);
            Intervention edited = service.Client.GetIntervention(saved.Item1.ID, service.ConnectString);
            Assert.Equal("Court escort", edited.Advocacy);
            Assert.Equal(new[] { staffB }, edited.Session.StaffID);
            Assert.Null(service.Client.GetIntervention(int.MaxValue, service.ConnectString));
        }

        /// <summary>
        /// Saves one goal and two questions tied to it, then a survey with those questions numbered
        /// 1 and 2 and a "Comments" narrative. It returns the survey as GetSurvey loads it, so the
        /// caller sees the narrative and question data the server assigned.
        /// </summary>
        private Survey NewSurvey(string name, out int[] questionIDs)
        {
            SaveResult goal = service.Client.SaveGoal(Unique("Safety"), service.Arg);
            Assert.True(goal.OK, goal.Message);
            questionIDs = new int[2];
            for (int i = 0; i < 2; i++)
            {
                SaveResult question = service.Client.SaveQuestion(new Question { IsNew = true, QuestionText = "Question " + i + " " + name, Outcome = "Safer", GoalID = goal.ID, MaxRating = 5, IsCurrent = true, IsSafety = true }, service.Arg);
                Assert.True(question.OK, question.Message);
                questionIDs[i] = question.ID;
            }
            Survey survey = new Survey
            {
                IsNew = true, SurveyName = name, IsCurrent = true,
                SurveyQuestions = { new Question { QuestionID = questionIDs[0], QuestionNumber = 1 }, new Question { QuestionID = questionIDs[1], QuestionNumber = 2 } },
                SurveyNarratives = { { "Comments", 0 } }
            };
            SaveResult saved = service.Client.SaveSurvey(survey, service.Arg);
            Assert.True(saved.OK, saved.Message);
            survey.SurveyID = saved.ID;
            return service.Client.GetSurvey(saved.ID, service.ConnectString);
        }

        [Fact]
        public void SurveyWithQuestionsAndGoalsComesBackAndNamesStayUnique()
        {
            string name = Unique("Exit survey");
            int[] questionIDs;
            Survey survey = NewSurvey(name, out questionIDs);
            Assert.NotNull(survey);
            Assert.Equal(name, survey.SurveyName);
            Assert.Equal(questionIDs, survey.SurveyQuestions.Select(q => q.QuestionID));
            Assert.Equal(5, survey.SurveyQuestions[0].MaxRating);
            Assert.Equal("Question 0 " + name, survey.SurveyQuestions[0].QuestionText);
            Assert.True(survey.SurveyNarratives.ContainsKey("Comments"));

            DataSet lists = service.Client.GetSurveyLists(service.ConnectString);
            Assert.Single(Rows(lists.Tables["Surveys"], "SurveyID", survey.SurveyID));
            Assert.Equal(2, Rows(lists.Tables["SurveyQuestions"], "SurveyID", survey.SurveyID).Length);
            int goalID = (int)Assert.Single(Rows(lists.Tables["Questions"], "QuestionID", questionIDs[0]))["GoalID"];
            Assert.Single(Rows(lists.Tables["Goals"], "GoalID", goalID));

            // A second survey with the same name is rejected with this exact message.
            SaveResult duplicate = service.Client.SaveSurvey(new Survey { IsNew = true, SurveyName = name, IsCurrent = true }, service.Arg);
            Assert.False(duplicate.OK);
            Assert.Equal("Another survey is already named '" + name + "'.", duplicate.Message);

            int[] otherIDs;
            Survey other = NewSurvey(Unique("Intake survey"), out otherIDs);
            // Renaming an existing survey to a name already in use is rejected too, so the check
            // applies to edits as well as inserts.
            other.SurveyName = name;
            Assert.False(service.Client.SaveSurvey(other, service.Arg).OK);

            // Dropping the second question and clearing IsCurrent must leave only the first
            // question on the reloaded survey.
            survey.SurveyQuestions.RemoveAt(1);
            survey.IsCurrent = false;
            Assert.True(service.Client.SaveSurvey(survey, service.Arg).OK);
            Survey edited = service.Client.GetSurvey(survey.SurveyID, service.ConnectString);
            Assert.False(edited.IsCurrent);
            Assert.Equal(new[] { questionIDs[0] }, edited.SurveyQuestions.Select(q => q.QuestionID));
            Assert.Null(service.Client.GetSurvey(int.MaxValue, service.ConnectString));
        }

        [Fact]
        public void QuestionnaireComesBackWithItsAnswersAndBelongsToItsIntake()
        {
            int participant = NewParticipant(Unique("Price"));
            int intake = NewIntake(participant, new DateTime(2031, 3, 1));
            int[] questionIDs;
            Survey survey = NewSurvey(Unique("Client survey"), out questionIDs);
            // The narrative ID is read from the loaded survey because the 0 given in NewSurvey is
            // not the stored ID.
            int narrativeID = survey.SurveyNarratives["Comments"];
            DateTime completed = new DateTime(2031, 12, 5);
            Questionnaire questionnaire = new Questionnaire
            {
                IsNew = true, SurveyID = survey.SurveyID, IntakeID = intake, ClientType = ClientType.Participant, CompletedDate = completed,
                ControlNumber = "C-17", QuestionResponses = { { questionIDs[0], 4 }, { questionIDs[1], 2 } },
                NarrativeResponses = { { narrativeID, "Helpful staff" } }
            };
            SaveResult saved = service.Client.SaveQuestionnaire(questionnaire, service.Arg);
            Assert.True(saved.OK, saved.Message);

            Questionnaire loaded = service.Client.GetQuestionnaire(saved.ID, service.ConnectString);
            Assert.NotNull(loaded);
            // ClientID is not sent. It must come back as the participant who owns the intake.
            Assert.Equal(participant, loaded.ClientID);
            Assert.Equal(completed, loaded.CompletedDate);
            Assert.Equal("C-17", loaded.ControlNumber);
            Assert.Equal(4, loaded.QuestionResponses[questionIDs[0]]);
            Assert.Equal("Helpful staff", loaded.NarrativeResponses[narrativeID]);

            DataSet lists = service.Client.GetQuestionnaireLists(completed, completed, true, true, false, service.ConnectString);
            Assert.Single(Rows(lists.Tables["Questionnaires"], "QuestionnaireID", saved.ID));
            Assert.Single(Rows(lists.Tables["Surveys"], "SurveyID", survey.SurveyID));
            Assert.Empty(Rows(service.Client.GetQuestionnaireLists(completed.AddDays(1), DateTime.MinValue, false, true, false, service.ConnectString).Tables["Questionnaires"], "QuestionnaireID", saved.ID));

            Assert.Single(Rows(service.Client.GetIntakeQuestionnaires(intake, service.ConnectString), "QuestionnaireID", saved.ID));
            DataTable results = service.Client.GetSurveyResults(intake, service.ConnectString);
            // Results hold both question rows and narrative rows. Narrative rows have a null
            // QuestionID, so they are filtered out, and the rest, ordered by QuestionNumber, give
            // the responses 4 and 2.
            Assert.Equal(new object[] { 4, 2 }, Rows(results, "QuestionnaireID", saved.ID).Where(r => r["QuestionID"] != DBNull.Value).OrderBy(r => r["QuestionNumber"]).Select(r => r["Response"]));
            Assert.Single(Rows(results, "Narrative", "Helpful staff"));

            // Both response maps are replaced: one answer is kept, and an empty narrative map
            // clears every narrative.
            loaded.QuestionResponses = new Dictionary<int, int> { { questionIDs[0], 1 } };
            loaded.NarrativeResponses = new Dictionary<int, string>();
            Assert.True(service.Client.SaveQuestionnaire(loaded, service.Arg).OK);
            Questionnaire edited = service.Client.GetQuestionnaire(saved.ID, service.ConnectString);
            Assert.Equal(new Dictionary<int, int> { { questionIDs[0], 1 } }, edited.QuestionResponses);
            Assert.Empty(edited.NarrativeResponses);
            Assert.Null(service.Client.GetQuestionnaire(int.MaxValue, service.ConnectString));
        }

        [Fact]
        public void IntakeServicesAndReferralsShowWhatBelongsToTheIntake()
        {
            string tag = Unique("Intake");
            int participant = NewParticipant("Quinn " + tag);
            int intake = NewIntake(participant, new DateTime(2031, 4, 1));
            int otherIntake = NewIntake(participant, new DateTime(2030, 4, 1));
            int staffA = NewStaff("Reed " + tag), staffB = NewStaff("Shaw " + tag);
            int serviceID = NewService(Unique("Parenting"));
            // One session and the referral belong to the checked intake, and the other session
            // belongs to an earlier intake of the same participant. Only the first two may appear
            // in the result.
            ServiceSession session = NewSession(new DateTime(2031, 4, 2, 10, 0, 0), serviceID, -1, new[] { staffA, staffB }, new ClientSession(participant, intake, ClientType.Participant));
            ServiceSession elsewhere = NewSession(new DateTime(2030, 4, 2, 10, 0, 0), serviceID, -1, new[] { staffA }, new ClientSession(participant, otherIntake, ClientType.Participant));
            SaveResult referral = service.Client.SaveReferral(new Referral { IsNew = true, ClientID = participant, ClientTypeID = ClientType.Participant, IntakeID = intake, ReferralTypeID = 3, ReferralDate = new DateTime(2031, 4, 3), NumberReferrals = 1, Agency = "Clinic", StaffID = { staffA, staffB } }, service.Arg);
            Assert.True(referral.OK, referral.Message);

            DataSet data = service.Client.GetIntakeServicesAndReferrals(ClientType.Participant, intake, service.ConnectString);
            // Exactly one Services row is expected, which shows that sessions are chosen by intake
            // and not by participant.
            DataRow sessionRow = Assert.Single(data.Tables["Services"].Rows.Cast<DataRow>());
            Assert.Equal(session.SessionID, sessionRow["SessionID"]);
            Assert.Equal("Reed " + tag + ", Sam; Shaw " + tag + ", Sam", sessionRow["StaffName"]);
            Assert.Empty(Rows(data.Tables["Services"], "SessionID", elsewhere.SessionID));
            DataRow referralRow = Assert.Single(data.Tables["Referrals"].Rows.Cast<DataRow>());
            Assert.Equal(referral.ID, referralRow["ReferralID"]);
            Assert.Equal("Reed " + tag + ", Sam; Shaw " + tag + ", Sam", referralRow["StaffName"]);
        }
    }
}
