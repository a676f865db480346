/*
 * Tests the staff, training, outreach, grant, report and settings calls of the service client by
 * round trip: each test saves records, reads them back by ID and through the list calls, edits
 * some of them, and checks the answers. NewStaff, SaveStaff and SaveCredential build and save the
 * common records, and the two save helpers fail at once if the server refuses a save, so later
 * asserts can rely on their IDs. All tests share the one ServiceFixture and its database, so names
 * go through Unique, and asserts look for the test's own IDs inside lists rather than expecting
 * exact list contents. Several getters return null for -5, which the tests use as an ID with no
 * record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RaltaZo.Shared;
using Xunit;
using static RaltaZo.Tests.TestData;

namespace RaltaZo.Tests
{
    [Collection("Service")]
    public class StaffTests
    {
        private readonly ServiceFixture service;

        public StaffTests(ServiceFixture service)
        {
            this.service = service;
        }


        /// <summary>
        /// Builds an unsaved service-provider member; the save results are keyed by the display
        /// name "&lt;lastName&gt;, Pat", which the tests look up.
        /// </summary>
        private static StaffMember NewStaff(string lastName, params StaffRequirement[] requirements)
        {
            return new StaffMember { FirstName = "Pat", MI = "Q", LastName = lastName, Title = "Advocate", ServiceProvider = true, Status = 1,
                StaffRequirements = requirements.ToList(), IsNew = true };
        }

        /// <summary>
        /// Asserts success before returning the ID, so a refused save reports the server message
        /// instead of a later lookup failing.
        /// </summary>
        private int SaveStaff(StaffMember staff)
        {
            SaveResult saved = service.Client.SaveStaffMember(staff, service.Arg).Item1;
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        /// <summary>
        /// Saves a current credential linked as a requirement to the given staff IDs, which
        /// SavedCredentialComesBackWithItsStaff reads back from both sides.
        /// </summary>
        private int SaveCredential(string name, int frequency, bool isSubject, params int[] staffIDs)
        {
            // IsRequirement is derived from frequency: any value above -2 makes a requirement. For
            // example, 12 or 24 give true and -2 gives false.
            Credential credential = new Credential { CredentialName = name, Frequency = frequency, IsRequirement = frequency > -2, IsSubject = isSubject,
                IsCurrent = true, StaffIDs = staffIDs.ToList(), IsNew = true };
            SaveResult saved = service.Client.SaveCredential(credential, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        [Fact]
        public void SavedStaffMembersComeBackFromTheirGetsAndLists()
        {
            string requirement = Unique("CPR");
            int credentialID = SaveCredential(requirement, 12, true);
            StaffMember first = NewStaff(Unique("Alvarez"), new StaffRequirement { RequirementID = credentialID, DueDate = new DateTime(2025, 3, 1) });
            var saved = service.Client.SaveStaffMember(first, service.Arg);
            Assert.True(saved.Item1.OK, saved.Item1.Message);
            int firstID = saved.Item1.ID;
            // Item2 and Item3 of the save result map display names to staff IDs, and a new
            // provider with no DateLeft appears in both.
            Assert.Equal(firstID, saved.Item2[first.LastName + ", Pat"]);
            Assert.Equal(firstID, saved.Item3[first.LastName + ", Pat"]);
            int secondID = SaveStaff(NewStaff(Unique("Brooks")));

            StaffMember got = service.Client.GetStaffMember(firstID, service.ConnectString);
            Assert.Equal(first.LastName, got.LastName);
            Assert.Equal("Advocate", got.Title);
            Assert.True(got.ServiceProvider);
            Assert.Null(got.DateLeft);
            // The ModifiedDate handed back by the save must equal the stored one.
            Assert.Equal(saved.Item1.ModifiedDate, got.ModifiedDate);
            StaffRequirement gotRequirement = Assert.Single(got.StaffRequirements);
            Assert.Equal(requirement, gotRequirement.RequirementName);
            Assert.Equal(new DateTime(2025, 3, 1), gotRequirement.DueDate);
            Assert.Null(gotRequirement.CompletedDate);
            // Frequency was never set on the requirement but reads back as 12, the frequency of
            // the linked credential.
            Assert.Equal(12, gotRequirement.Frequency);

            var ext = service.Client.GetStaffMemberExt(firstID, service.ConnectString);
            Assert.Equal(first.LastName, ext.Item1.LastName);
            Assert.Single(ext.Item1.StaffRequirements);
            // A member saved without personnel data still gets a second item from
            // GetStaffMemberExt, with its fields empty.
            Assert.Null(ext.Item2.Address);
            Assert.Empty(service.Client.GetStaffMemberExt(secondID, service.ConnectString).Item1.StaffRequirements);

            Assert.Contains(firstID, IDs(service.Client.GetStaffMembers(service.ConnectString), "StaffID"));
            DataSet lists = service.Client.GetStaffMembersExt(service.ConnectString);
            Assert.Contains(secondID, IDs(lists.Tables["Staff"], "StaffID"));
            // The Requirements table links members to credentials by StaffID and RequirementID.
            Assert.Contains(lists.Tables["Requirements"].Rows.Cast<DataRow>(), r => (int)r["StaffID"] == firstID && (int)r["RequirementID"] == credentialID);
        }

        [Fact]
        public void StaffEditsReplaceRequirementsAndALeaverLeavesTheCurrentProviders()
        {
            int credentialID = SaveCredential(Unique("First aid"), 24, false);
            StaffMember staff = NewStaff(Unique("Chen"), new StaffRequirement { RequirementID = credentialID });
            staff.StaffID = SaveStaff(staff);
            string name = staff.LastName + ", Pat";

            // Clearing IsNew turns the next save into an update of StaffID, and clearing the
            // requirement list must delete the stored requirement rather than keep it.
            staff.IsNew = false;
            staff.Title = "Director";
            staff.DateLeft = new DateTime(2024, 6, 30);
            staff.StaffRequirements.Clear();
            var edited = service.Client.SaveStaffMember(staff, service.Arg);
            Assert.True(edited.Item1.OK, edited.Item1.Message);
            // With DateLeft set, the member drops out of Item2 but stays in Item3, and also leaves
            // the Staff table of the training lists.
            Assert.False(edited.Item2.ContainsKey(name));
            Assert.Equal(staff.StaffID, edited.Item3[name]);

            StaffMember got = service.Client.GetStaffMember(staff.StaffID, service.ConnectString);
            Assert.Equal("Director", got.Title);
            Assert.Equal(new DateTime(2024, 6, 30), got.DateLeft);
            Assert.Empty(got.StaffRequirements);
            Assert.DoesNotContain(staff.StaffID, IDs(service.Client.GetTrainingLists(service.ConnectString).Tables["Staff"], "StaffID"));

            // -5 matches no record, and both getters answer with null rather than an empty object.
            Assert.Null(service.Client.GetStaffMember(-5, service.ConnectString));
            Assert.Null(service.Client.GetStaffMemberExt(-5, service.ConnectString));
        }

        [Fact]
        public void PersonnelDataComesBackWithTheStaffMember()
        {
            StaffMember staff = NewStaff(Unique("Dorsey"));
            StaffMemberExt ext = new StaffMemberExt { Address = "12 Elm St", City = "Flagstaff", State = "AZ", Zip = "86001", WorkPhone = "555-0100",
                Ext = "12", MobilePhone = "", HomePhone = "", Email = "dorsey@example.org", DOB = new DateTime(1980, 2, 3), Rehire = false,
                RehireComment = "Left early", IsNew = true };
            // The member and the personnel record are saved in one call, which returns one result
            // for each.
            var saved = service.Client.SaveStaffMemberExt(staff, ext, service.Arg);
            Assert.True(saved.Item1.OK, saved.Item1.Message);
            Assert.True(saved.Item2.OK, saved.Item2.Message);

            var got = service.Client.GetStaffMemberExt(saved.Item1.ID, service.ConnectString);
            Assert.Equal(staff.LastName, got.Item1.LastName);
            Assert.Equal("Flagstaff", got.Item2.City);
            Assert.Equal(new DateTime(1980, 2, 3), got.Item2.DOB);
            // HireDate was never set, so it reads back as null.
            Assert.Null(got.Item2.HireDate);
            Assert.Equal("Left early", got.Item2.RehireComment);
        }

        [Fact]
        public void SavedCredentialComesBackWithItsStaff()
        {
            int staffID = SaveStaff(NewStaff(Unique("Evans")));
            string name = Unique("Advocacy 101");
            int credentialID = SaveCredential(name, 12, true, staffID);

            Credential got = service.Client.GetCredential(credentialID, service.ConnectString);
            Assert.Equal(name, got.CredentialName);
            Assert.True(got.IsRequirement);
            Assert.True(got.IsSubject);
            // The staff IDs given at save come back on the credential and also show up as a
            // requirement on the member.
            Assert.Equal(new[] { staffID }, got.StaffIDs);
            Assert.Equal(name, Assert.Single(service.Client.GetStaffMember(staffID, service.ConnectString).StaffRequirements).RequirementName);

            got.IsNew = false;
            got.IsCurrent = false;
            // The reread credential still carries IsRequirement true. After saving with frequency
            // -2 the stored flag reads false, so it follows the frequency, not the flag that was
            // sent.
            got.Frequency = -2;
            Assert.True(service.Client.SaveCredential(got, service.Arg).OK);
            Assert.False(service.Client.GetCredential(credentialID, service.ConnectString).IsRequirement);
            // With false, the list includes credentials that are no longer current; with true, it
            // leaves them out.
            Assert.Contains(credentialID, IDs(service.Client.GetCredentials(false, service.ConnectString).Tables["Credentials"], "CredentialID"));
            Assert.DoesNotContain(credentialID, IDs(service.Client.GetCredentials(true, service.ConnectString).Tables["Credentials"], "CredentialID"));
            Assert.Null(service.Client.GetCredential(-5, service.ConnectString));
        }

        [Fact]
        public void TrainingSessionForTwoStaffWithAFacilitatorComesBack()
        {
            string facilitatorName = Unique("Dr. Rivera");
            SaveResult facilitator = service.Client.SaveFacilitator(new Facilitator { FacilitatorName = facilitatorName, IsCurrent = true, IsNew = true }, service.Arg);
            Assert.True(facilitator.OK, facilitator.Message);
            // Frequency -2 makes a subject that is not a requirement.
            int subjectID = SaveCredential(Unique("Trauma care"), -2, true);
            int first = SaveStaff(NewStaff(Unique("Foster")));
            int second = SaveStaff(NewStaff(Unique("Garcia")));
            DateTime day = new DateTime(2023, 2, 14);
            // PrepHours -1 is stored as given and reads back as -1, unlike a presentation, whose
            // unset PrepHours reads back as null.
            TrainingSession session = new TrainingSession { SubjectID = subjectID, SessionDate = day.AddHours(9), SessionHours = 2.5, PrepHours = -1,
                OnSite = true, SessionNote = "Module 1", Facilitators = facilitatorName, StaffID = { first, second }, IsNew = true };
            // The empty list names no members whose requirements the session completes;
            // StaffTrainingRequirementsFollowTheSessionsThatCompleteThem passes one.
            SaveResult saved = service.Client.SaveTrainingSession(session, new List<int>(), service.Arg);
            Assert.True(saved.OK, saved.Message);

            TrainingSession got = service.Client.GetTrainingSession(saved.ID, service.ConnectString);
            Assert.Equal(subjectID, got.SubjectID);
            Assert.Equal(day.AddHours(9), got.SessionDate);
            Assert.Equal(-1, got.PrepHours);
            Assert.Equal(facilitatorName, got.Facilitators);
            // Attendees may come back in any order, so they are sorted before comparing.
            Assert.Equal(new[] { first, second }, got.StaffID.OrderBy(id => id));
            // A session that was never deleted has an empty DeletedBy, not null.
            Assert.Equal("", got.DeletedBy);

            // A range whose start and end are the same day still includes the 09:00 session, so
            // the end of the range covers that whole day.
            Assert.Contains(saved.ID, IDs(service.Client.GetTrainingSessions(day, day, true, service.ConnectString), "SessionID"));
            Assert.DoesNotContain(saved.ID, IDs(service.Client.GetTrainingSessions(day.AddDays(1), day.AddDays(2), true, service.ConnectString), "SessionID"));
            // With false, a query for today's range still returns the 2023 session, so in that
            // mode the range does not bound the result.
            Assert.Contains(saved.ID, IDs(service.Client.GetTrainingSessions(DateTime.Today, DateTime.Today, false, service.ConnectString), "SessionID"));
            DataSet lists = service.Client.GetTrainingLists(service.ConnectString);
            Assert.Contains(first, IDs(lists.Tables["Staff"], "StaffID"));
            Assert.Contains(subjectID, IDs(lists.Tables["Subjects"], "SubjectID"));

            got.IsNew = false;
            got.PrepHours = 1;
            // Replacing the attendee list removes the first member from the session when it is
            // saved.
            got.StaffID = new List<int> { second };
            Assert.True(service.Client.SaveTrainingSession(got, new List<int>(), service.Arg).OK);
            TrainingSession edited = service.Client.GetTrainingSession(saved.ID, service.ConnectString);
            Assert.Equal(1, edited.PrepHours);
            Assert.Equal(new[] { second }, edited.StaffID);
            Assert.Null(service.Client.GetTrainingSession(-5, service.ConnectString));
        }

        [Fact]
        public void DuplicateFacilitatorsAndTopicsAreRefused()
        {
            string facilitatorName = Unique("Ms. Ortiz");
            SaveResult facilitator = service.Client.SaveFacilitator(new Facilitator { FacilitatorName = facilitatorName, IsCurrent = true, IsNew = true }, service.Arg);
            Assert.True(facilitator.OK, facilitator.Message);
            // The same name in upper case is refused with ID -1, so the duplicate check ignores
            // case.
            SaveResult twice = service.Client.SaveFacilitator(new Facilitator { FacilitatorName = facilitatorName.ToUpper(), IsCurrent = true, IsNew = true }, service.Arg);
            Assert.False(twice.OK);
            Assert.Equal(-1, twice.ID);
            Assert.Contains("is already in list", twice.Message);
            // A save carrying the existing FacilitatorID updates that record; the new name differs
            // from the stored one, so it does not collide.
            Assert.True(service.Client.SaveFacilitator(new Facilitator { FacilitatorID = facilitator.ID, FacilitatorName = facilitatorName + " Jr.", IsCurrent = false }, service.Arg).OK);

            string topicName = Unique("Teen dating");
            SaveResult topic = service.Client.SaveTopic(new Topic { TopicName = topicName, IsCurrent = true, IsNew = true }, service.Arg);
            Assert.True(topic.OK, topic.Message);
            // Topics refuse an exact repeat the same way, also answering with ID -1.
            SaveResult again = service.Client.SaveTopic(new Topic { TopicName = topicName, IsCurrent = true, IsNew = true }, service.Arg);
            Assert.False(again.OK);
            Assert.Equal(-1, again.ID);
            Assert.Contains("is already in list", again.Message);
        }

        [Fact]
        public void StaffTrainingRequirementsFollowTheSessionsThatCompleteThem()
        {
            int subjectID = SaveCredential(Unique("Ethics"), 12, true);
            // Hughes has the subject due on 1 May 2023 and not completed, while Ibarra completed
            // it on 20 April 2023.
            int due = SaveStaff(NewStaff(Unique("Hughes"), new StaffRequirement { RequirementID = subjectID, DueDate = new DateTime(2023, 5, 1) }));
            int done = SaveStaff(NewStaff(Unique("Ibarra"), new StaffRequirement { RequirementID = subjectID, CompletedDate = new DateTime(2023, 4, 20) }));
            DateTime sessionDate = new DateTime(2023, 4, 10);

            // On 10 April only the uncompleted requirement is listed; the one completed on 20
            // April is left out.
            DataTable before = service.Client.GetStaffTrainingRequirements(sessionDate, subjectID, service.ConnectString);
            Assert.Equal(new[] { due }, IDs(before, "StaffID"));

            TrainingSession session = new TrainingSession { SubjectID = subjectID, SessionDate = sessionDate, SessionHours = 1, PrepHours = -1,
                SessionNote = "", Facilitators = "", StaffID = { due }, IsNew = true };
            // Passing due in the second list marks that member's requirement as completed on the
            // session date.
            Assert.True(service.Client.SaveTrainingSession(session, new List<int> { due }, service.Arg).OK);
            Assert.Equal(sessionDate, Assert.Single(service.Client.GetStaffMember(due, service.ConnectString).StaffRequirements).CompletedDate);
            Assert.Empty(service.Client.GetStaffTrainingRequirements(sessionDate, subjectID, service.ConnectString).Rows);
            // Asked about 1 May instead, both members are listed in the order due then done, even
            // though both now have completion dates (10 and 20 April).
            Assert.Equal(new[] { due, done }, IDs(service.Client.GetStaffTrainingRequirements(new DateTime(2023, 5, 1), subjectID, service.ConnectString), "StaffID"));
        }

        [Fact]
        public void PresentationWithTopicsComesBack()
        {
            SaveResult topic = service.Client.SaveTopic(new Topic { TopicName = Unique("Stalking"), IsCurrent = true, IsNew = true }, service.Arg);
            Assert.True(topic.OK, topic.Message);
            int staffID = SaveStaff(NewStaff(Unique("Jensen")));
            DateTime day = new DateTime(2023, 3, 8);
            // TopicID mixes topic 1, which this test does not create, with the new topic.
            Presentation presentation = new Presentation { PresentationDate = day.AddHours(10), PresentationHours = 1.5, NumberAttended = 40, Location = "High school",
                YouthTargeted = true, Note = "Assembly", IsPresentation = true, StaffID = { staffID }, TopicID = { 1, topic.ID }, IsNew = true };
            SaveResult saved = service.Client.SavePresentation(presentation, service.Arg);
            Assert.True(saved.OK, saved.Message);

            Presentation got = service.Client.GetPresentation(saved.ID, service.ConnectString);
            Assert.Equal(day.AddHours(10), got.PresentationDate);
            Assert.Equal(1.5, got.PresentationHours);
            // PrepHours was never set and reads back as null.
            Assert.Null(got.PrepHours);
            Assert.Equal(40, got.NumberAttended);
            Assert.True(got.YouthTargeted);
            Assert.Equal(new[] { staffID }, got.StaffID);
            // Topic IDs may come back in any order, so they are sorted before comparing.
            Assert.Equal(new[] { 1, topic.ID }, got.TopicID.OrderBy(id => id));

            Assert.Contains(saved.ID, IDs(service.Client.GetPresentations(day, day, true, service.ConnectString), "PresentationID"));
            Assert.DoesNotContain(saved.ID, IDs(service.Client.GetPresentations(day.AddDays(-3), day.AddDays(-1), true, service.ConnectString), "PresentationID"));
            DataSet lists = service.Client.GetPresentationLists(service.ConnectString);
            Assert.Contains(staffID, IDs(lists.Tables["Staff"], "StaffID"));
            Assert.Contains(topic.ID, IDs(lists.Tables["Topics"], "TopicID"));

            // The replaced topic list and the cleared staff list are stored as given, so the old
            // topic link and the only staff link are removed.
            got.IsNew = false;
            got.TopicID = new List<int> { topic.ID };
            got.StaffID.Clear();
            Assert.True(service.Client.SavePresentation(got, service.Arg).OK);
            Presentation edited = service.Client.GetPresentation(saved.ID, service.ConnectString);
            Assert.Equal(new[] { topic.ID }, edited.TopicID);
            Assert.Empty(edited.StaffID);
            Assert.Null(service.Client.GetPresentation(-5, service.ConnectString));
        }

        [Fact]
        public void VolunteerActivityComesBack()
        {
            int first = SaveStaff(NewStaff(Unique("Kim")));
            int second = SaveStaff(NewStaff(Unique("Lopez")));
            DateTime day = new DateTime(2023, 4, 22);
            // StaffHours pairs each staff ID with that member's hours.
            VolunteerActivity activity = new VolunteerActivity { Activity = Unique("Donation sorting"), ActivityDate = day, OneTimeVolunteers = 3, OneTimeHours = 7.5,
                StaffHours = { Tuple.Create(first, 2.0), Tuple.Create(second, 3.5) }, IsNew = true };
            SaveResult saved = service.Client.SaveVolunteerActivity(activity, service.Arg);
            Assert.True(saved.OK, saved.Message);

            VolunteerActivity got = service.Client.GetVolunteeryActivity(saved.ID, service.ConnectString);
            Assert.Equal(activity.Activity, got.Activity);
            Assert.Equal(7.5, got.OneTimeHours);
            // The pairs may come back in any order, so they are sorted by staff ID.
            Assert.Equal(new[] { Tuple.Create(first, 2.0), Tuple.Create(second, 3.5) }, got.StaffHours.OrderBy(h => h.Item1));

            DataTable listed = service.Client.GetVolunteerActivities(day, day, true, service.ConnectString);
            DataRow row = listed.Rows.Cast<DataRow>().Single(r => (int)r["ActivityID"] == saved.ID);
            // The listed StaffHours column sums the members' hours (2.0 + 3.5 = 5.5), and the 7.5
            // one-time hours are not part of it.
            Assert.Equal(5.5, (double)row["StaffHours"]);
            Assert.DoesNotContain(saved.ID, IDs(service.Client.GetVolunteerActivities(day.AddDays(1), day.AddDays(1), true, service.ConnectString), "ActivityID"));
            Assert.Contains(first, IDs(service.Client.GetVolunteers(service.ConnectString), "StaffID"));

            got.IsNew = false;
            // The new list replaces the stored one: the first member's hours are gone and the
            // second's become 4.0.
            got.StaffHours = new List<Tuple<int, double>> { Tuple.Create(second, 4.0) };
            Assert.True(service.Client.SaveVolunteerActivity(got, service.Arg).OK);
            Assert.Equal(new[] { Tuple.Create(second, 4.0) }, service.Client.GetVolunteeryActivity(saved.ID, service.ConnectString).StaffHours);
        }

        [Fact]
        public void GrantAndGrantorComeBack()
        {
            // The new services carry IDs -1 and -2, and the save returns the grantor with each
            // service given a positive ID.
            Grantor grantor = new Grantor { GrantorName = Unique("DES"), IsNew = true, GrantorServices = {
                new GrantorService { GrantorServiceID = -1, GrantorServiceName = "Shelter nights", IsCurrent = true, IsNew = true },
                new GrantorService { GrantorServiceID = -2, GrantorServiceName = "Counseling hours", IsCurrent = true, IsNew = true } } };
            var savedGrantor = service.Client.SaveGrantor(grantor, service.Arg);
            Assert.True(savedGrantor.Item1.OK, savedGrantor.Item1.Message);
            // The returned copy replaces the local grantor, so the later edit sends the IDs the
            // database assigned instead of the negative ones.
            grantor = savedGrantor.Item2;
            Assert.All(grantor.GrantorServices, gs => Assert.True(gs.GrantorServiceID > 0));
            int staffID = SaveStaff(NewStaff(Unique("Moreno")));

            // Shelter 1, program 2 and the staff member are linked by ID and come back as
            // single-item lists.
            Grant grant = new Grant { GrantorID = grantor.GrantorID, ContractNumber = Unique("C"), GrantStart = new DateTime(2023, 7, 1), GrantEnd = new DateTime(2024, 6, 30),
                Prorate = 0.75, Shelters = { 1 }, Programs = { 2 }, Staff = { staffID }, IsNew = true };
            SaveResult saved = service.Client.SaveGrant(grant, service.Arg);
            Assert.True(saved.OK, saved.Message);

            Grant got = service.Client.GetGrant(saved.ID, service.ConnectString);
            Assert.Equal(grantor.GrantorID, got.GrantorID);
            Assert.Equal(grant.ContractNumber, got.ContractNumber);
            Assert.Equal(0.75, got.Prorate);
            Assert.Equal(new[] { 1 }, got.Shelters);
            Assert.Equal(new[] { 2 }, got.Programs);
            Assert.Equal(new[] { staffID }, got.Staff);

            DataSet lists = service.Client.GetGrantorLists(service.ConnectString);
            Assert.Contains(grantor.GrantorID, IDs(lists.Tables["Grantors"], "GrantorID"));
            Assert.Contains(saved.ID, IDs(lists.Tables["Grants"], "GrantID"));
            // Both services saved above are listed under this grantor in GrantorServices.
            Assert.Equal(2, lists.Tables["GrantorServices"].Rows.Cast<DataRow>().Count(r => (int)r["GrantorID"] == grantor.GrantorID));

            got.IsNew = false;
            got.Shelters.Clear();
            Assert.True(service.Client.SaveGrant(got, service.Arg).OK);
            Assert.Empty(service.Client.GetGrant(saved.ID, service.ConnectString).Shelters);
            Assert.Null(service.Client.GetGrant(-5, service.ConnectString));

            // Setting DeletedDate on one service removes it from the grantor the save returns and
            // from the list, while the other service's rename is stored.
            grantor.GrantorServices[0].DeletedDate = DateTime.Now;
            grantor.GrantorServices[1].GrantorServiceName = "Counseling sessions";
            var edited = service.Client.SaveGrantor(grantor, service.Arg);
            Assert.True(edited.Item1.OK, edited.Item1.Message);
            Assert.Single(edited.Item2.GrantorServices);
            DataRow service1 = service.Client.GetGrantorLists(service.ConnectString).Tables["GrantorServices"].Rows.Cast<DataRow>()
                .Single(r => (int)r["GrantorID"] == grantor.GrantorID);
            Assert.Equal("Counseling sessions", service1["GrantorService"]);
        }

        [Fact]
        public void ReportNarrativeComesBack()
        {
            DateTime reportDate = new DateTime(2023, 9, 30);
            NarrativeItem narrative = new NarrativeItem { ReportNumber = 12, Item = Unique("Outcomes"), ReportDate = reportDate, Narrative = "Served more families.", IsNew = true };
            SaveResult saved = service.Client.SaveReportNarrative(narrative, service.Arg);
            Assert.True(saved.OK, saved.Message);

            NarrativeItem got = service.Client.GetReportNarrative(saved.ID, service.ConnectString);
            Assert.Equal(12, got.ReportNumber);
            Assert.Equal(narrative.Item, got.Item);
            Assert.Equal(reportDate, got.ReportDate);
            Assert.Equal("Served more families.", got.Narrative);

            // A range from the day before to the day after includes the report date; a range
            // starting the day after leaves it out.
            Assert.Contains(saved.ID, IDs(service.Client.GetReportNarratives(reportDate.AddDays(-1), reportDate.AddDays(1), true, service.ConnectString), "NarrativeID"));
            Assert.DoesNotContain(saved.ID, IDs(service.Client.GetReportNarratives(reportDate.AddDays(1), reportDate.AddDays(30), true, service.ConnectString), "NarrativeID"));

            // The update is keyed by NarrativeID, which the test sets to the saved ID before
            // resaving.
            got.NarrativeID = saved.ID;
            got.Narrative = "Served even more families.";
            Assert.True(service.Client.SaveReportNarrative(got, service.Arg).OK);
            Assert.Equal("Served even more families.", service.Client.GetReportNarrative(saved.ID, service.ConnectString).Narrative);
            Assert.Null(service.Client.GetReportNarrative(-5, service.ConnectString));
        }

        [Fact]
        public void OrganizationDataTanfValuesAndDelinquentSettingsComeBack()
        {
            // Address2 is sent as null and reads back as an empty string.
            Organization org = new Organization { OrgName = Unique("Safe Haven"), Address1 = "1 Main St", Address2 = null, City = "Tucson", State = "AZ", Zip = "85701",
                Phone = "555-0101", Fax = "555-0102", County = "Pima", Director = "J. Doe", Email = "info@example.org" };
            Assert.True(service.Client.SaveOrganizationData(org, service.Arg).OK);
            Organization got = service.Client.GetOrganizationData(service.ConnectString);
            Assert.Equal(org.OrgName, got.OrgName);
            Assert.Equal("", got.Address2);
            Assert.Equal("Pima", got.County);

            // The three arguments land, in order, in BaseLevel, Increment and PercentFPL of a
            // single row.
            Assert.True(service.Client.SaveTanfValues(1200, 400, 185, service.Arg).OK);
            DataRow tanf = Assert.Single(service.Client.GetTanfValues(service.ConnectString).Rows.Cast<DataRow>());
            Assert.Equal(new object[] { 1200, 400, 185 }, new[] { tanf["BaseLevel"], tanf["Increment"], tanf["PercentFPL"] });
            // GetTANFvalues reads the same row as GetTanfValues.
            Assert.Equal(400, service.Client.GetTANFvalues(service.ConnectString).Rows[0]["Increment"]);

            var settings = new Dictionary<string, int> { { "MaxDaysToComplete", 14 }, { "MaxDaysInactive", 60 }, { "MaxDaysSinceCall", 5 } };
            Assert.True(service.Client.SaveDelinquentSettings(settings, service.Arg).OK);
            // The settings come back as a dictionary equal to the one saved, under the same keys.
            Assert.Equal(settings, service.Client.GetDelinquentSettings(service.ConnectString));
        }

        /// <summary>
        /// Saves an intake with no bed assignments for the participant and returns its ID through
        /// Saved.
        /// </summary>
        private int NewIntake(int participantID, DateTime entryDate)
        {
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = 1, IntakeTypeID = 2, EntryDate = entryDate, IsNew = true };
            return Saved(service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg));
        }

        /// <summary>
        /// Saves a call dated callDate with a unique caller last name and returns its ID.
        /// </summary>
        private int NewCall(DateTime callDate)
        {
            Call call = new Call(callDate, 1, false) { IsNew = true, Sex = "F", FirstName = "Cora", MI = "", LastName = Unique("Caller"), CallTypeID = 1,
                CallSubjectID = 3, ReferralSourceID = 2, LocationID = 1, Note = "", Initials = "SA", ShelterRequested = true, RequestOutcomeID = 1, ReasonDeniedID = -1 };
            return Saved(service.Client.SaveCall(call, service.Arg));
        }

        [Fact]
        public void SavesWithAFailedLoginAnswerTheirErrors()
        {
            // WrongPasswordArg makes each save fail; each still returns a result whose message
            // starts with a text naming the kind of record, and all three report OK false.
            SaveResult credential = service.Client.SaveCredential(new Credential { CredentialName = Unique("CPR"), IsNew = true }, service.WrongPasswordArg);
            Assert.StartsWith("Unable to save credential.", credential.Message);
            SaveResult training = service.Client.SaveTrainingSession(new TrainingSession { SubjectID = 1, SessionDate = new DateTime(2031, 1, 1), IsNew = true }, new List<int>(), service.WrongPasswordArg);
            Assert.StartsWith("Unable to save training session data.", training.Message);
            SaveResult presentation = service.Client.SavePresentation(new Presentation { PresentationDate = new DateTime(2031, 1, 1), IsNew = true }, service.WrongPasswordArg);
            Assert.StartsWith("Unable to save presentation data.", presentation.Message);
            Assert.False(credential.OK || training.OK || presentation.OK);
        }

        [Fact]
        public void DelinquentDataFollowsTheSettingsAndWhatWasSaved()
        {
            // Limits used below: 14 days to complete, 60 days inactive and 5 days since a call.
            var settings = new Dictionary<string, int> { { "MaxDaysToComplete", 14 }, { "MaxDaysInactive", 60 }, { "MaxDaysSinceCall", 5 } };
            Assert.True(service.Client.SaveDelinquentSettings(settings, service.Arg).OK);
            DateTime today = DateTime.Today;
            Participant participant = new Participant { FirstName = "Ida", MI = "", LastName = Unique("Late"), Sex = "F", DOB = new DateTime(1985, 1, 2), EthnicityID = 2,
                TribeID = 1, OptionalIdentifier = "", SSN = "", ReturnStatusID = 3, ReturnIssue = "", IsNew = true };
            int participantID = Saved(service.Client.SaveParticipant(participant, service.Arg));
            // The stale intake began 100 days ago, and its phase was projected to end 70 days ago;
            // the recent one began 3 days ago and runs 27 more days.
            int stale = NewIntake(participantID, today.AddDays(-100));
            int recent = NewIntake(participantID, today.AddDays(-3));
            Phase phase = new Phase { PhaseName = Unique("Crisis"), Sequence = 1, IntakeTypeID = 2, ProjectedLength = 30, IsCurrent = true, IsNew = true };
            int phaseID = Saved(service.Client.SavePhase(phase, service.Arg));
            Assert.True(service.Client.SaveIntakePhase(new IntakePhase { IntakeID = stale, PhaseID = phaseID, BeginDate = today.AddDays(-100),
                ProjectedEnd = today.AddDays(-70), IsNew = true }, service.ConnectString).OK);
            Assert.True(service.Client.SaveIntakePhase(new IntakePhase { IntakeID = recent, PhaseID = phaseID, BeginDate = today.AddDays(-3),
                ProjectedEnd = today.AddDays(27), IsNew = true }, service.ConnectString).OK);
            // Two calls are 10 days old, past the 5-day limit, and one of them is then linked to
            // the recent intake; the fresh call is 1 day old.
            int unlinked = NewCall(today.AddDays(-10));
            int linked = NewCall(today.AddDays(-10));
            int fresh = NewCall(today.AddDays(-1));
            Assert.True(service.Client.LinkIntakeToCall(linked, recent, service.Arg).OK);

            // The stale intake must appear in all three intake tables and the recent one in none.
            DataSet data = service.Client.GetDelinquentData(service.ConnectString);
            foreach (string table in new[] { "IntakeData", "ExtendedCrisis", "InactiveNonResidents" })
            {
                Assert.Contains(stale, IDs(data.Tables[table], "IntakeID"));
                Assert.DoesNotContain(recent, IDs(data.Tables[table], "IntakeID"));
            }
            // Only the unlinked 10-day-old call is listed: linking removes the other one, and the
            // 1-day-old call is still within the limit.
            Assert.Contains(unlinked, IDs(data.Tables["UnlinkedCalls"], "CallID"));
            Assert.DoesNotContain(linked, IDs(data.Tables["UnlinkedCalls"], "CallID"));
            Assert.DoesNotContain(fresh, IDs(data.Tables["UnlinkedCalls"], "CallID"));

            // Raising the inactive limit to 120 days puts the 100-day-old intake inside it, so it
            // leaves InactiveNonResidents; the new value stays saved in the shared database.
            settings["MaxDaysInactive"] = 120;
            Assert.True(service.Client.SaveDelinquentSettings(settings, service.Arg).OK);
            Assert.DoesNotContain(stale, IDs(service.Client.GetDelinquentData(service.ConnectString).Tables["InactiveNonResidents"], "IntakeID"));
        }
    }
}
