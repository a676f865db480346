/*
 * Integration tests that drive the shared service client against a live data store. Each test
 * builds its own records through the helper methods, then calls delete, restore, eradicate, search
 * or audit operations and checks which IDs come back in the returned tables. Names and identifiers
 * come from Unique. Assertions mostly test membership with Contains or DoesNotContain rather than
 * whole tables, so other matching rows in the store do not break them. Saves, deletes and restores
 * pass service.Arg, while reads and some removals pass service.ConnectString, and records must be
 * created in dependency order: participant, then child, then an intake that lists the child.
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
    /// <summary>
    /// Putting the class in the "Service" collection makes xUnit run it serially with the other
    /// classes of that collection. xUnit also hands it the one shared ServiceFixture through the
    /// constructor instead of building a fixture per class.
    /// </summary>
    [Collection("Service")]
    public class RecordsTests
    {
        /// <summary>
        /// Shared by every test in the collection; all service calls go through its Client.
        /// </summary>
        private readonly ServiceFixture service;

        public RecordsTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Saves a brand-new participant (IsNew true) where only the last name, birth date,
        /// optional identifier and SSN vary, and returns the ID that comes back through Saved. The
        /// optional ID and SSN default to empty so the search tests can set just the one they look
        /// for.
        /// </summary>
        private int NewParticipant(string lastName, DateTime dob, string optionalID = "", string ssn = "")
        {
            Participant participant = new Participant { IsNew = true, FirstName = "Ada", MI = "R", LastName = lastName, Sex = "F", DOB = dob, EthnicityID = 2, TribeID = 1, OptionalIdentifier = optionalID, SSN = ssn, ReturnStatusID = 1, ReturnIssue = "" };
            return Saved(service.Client.SaveParticipant(participant, service.Arg));
        }

        /// <summary>
        /// Every child made here has the same fixed birth date and first name "Kit". The DOB test
        /// searches that single day for children, and the name test's partial first name "ki"
        /// depends on this first name.
        /// </summary>
        private int NewChild(int participantID, string lastName)
        {
            return Saved(service.Client.SaveChild(new Child(participantID) { IsNew = true, FirstName = "Kit", MI = "", LastName = lastName, Sex = "M", DOB = new DateTime(2016, 2, 3), EthnicityID = 2, TribeID = 1 }, service.Arg));
        }

        /// <summary>
        /// Creates an intake of type 1 at the given shelter with no exit date and no bed
        /// assignments (an empty list is sent). It adds one ChildIntake per child ID, each entering
        /// on the intake's own entry date.
        /// </summary>
        private int NewIntake(int participantID, int shelterID, DateTime entryDate, params int[] childIDs)
        {
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = shelterID, IntakeTypeID = 1, EntryDate = entryDate, IsNew = true };
            foreach (int childID in childIDs)
                intake.ChildIntakes.Add(new ChildIntake(childID) { EntryDate = entryDate, IsNew = true });
            return Saved(service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg));
        }

        // the intake as saved, with its exit date and entry data changed
        private void EditIntake(int intakeID, DateTime? exitDate, bool entryDataComplete, int? abuserRelationshipID = null, int? substanceAbuseID = null, params int[] victimTypes)
        {
            // Reads the stored intake first, so the save resends every other field as it was;
            // Item1 of the returned tuple is the intake itself.
            Intake intake = service.Client.GetIntake(intakeID, service.ConnectString).Item1;
            intake.ExitDate = exitDate;
            intake.EntryDataComplete = entryDataComplete;
            intake.AbuserRelationshipID = abuserRelationshipID;
            intake.SubstanceAbuseID = substanceAbuseID;
            // AddRange appends to the victim types the intake already had; with no victimTypes
            // passed, the list stays as loaded, which the audit test uses to leave an intake
            // without any.
            intake.VictimTypeID.AddRange(victimTypes);
            // The value Saved returns is ignored here.
            Saved(service.Client.SaveIntake(intake, service.Arg));
        }

        /// <summary>
        /// Every call made here has first name "Cora", so the partial first-name search "co" in the
        /// call test matches all of them. The hotline referral IDs passed in are what the referral
        /// filter of SearchCalls is tested against.
        /// </summary>
        private int NewCall(DateTime callDate, int shelterID, string lastName, params int[] hotlineReferrals)
        {
            Call call = new Call(callDate, shelterID, false)
            {
                IsNew = true, Sex = "F", FirstName = "Cora", MI = "", LastName = lastName, ContactType = 0, CallTypeID = 1, CallSubjectID = 3,
                ReferralSourceID = 2, LocationID = 1, NumberChildren = 1, Note = "", Initials = "SA", RequestOutcomeID = -1, ReasonDeniedID = -1,
                HotlineReferrals = hotlineReferrals.ToList()
            };
            return Saved(service.Client.SaveCall(call, service.Arg));
        }

        /// <summary>
        /// Returns the IDs in the key column of the deleted-records table for one record type; a
        /// record in this list is deleted but not yet eradicated.
        /// </summary>
        private List<int> Deleted(RecordType recordType, string key)
        {
            return IDs(service.Client.GetDeletedRecords(recordType, service.ConnectString), key);
        }

        /// <summary>
        /// Deletes an intake, a note, a call, a staff member and finally the participant, one at a
        /// time, and checks each leaves its normal list for the deleted list. It then restores the
        /// participant (with all dependents), the call and the staff member, and eradicates the
        /// intake and the note.
        /// </summary>
        [Fact]
        public void DeletedRecordsLeaveTheirListsForTheDeletedListUntilRestoredAndEradicateRemovesThem()
        {
            string tag = Unique("Gone");
            int participantID = NewParticipant(tag, new DateTime(1981, 4, 5));
            int childID = NewChild(participantID, tag);
            // The alias is never deleted on its own; after the restore, the participant is
            // expected back with exactly this one alias.
            Saved(service.Client.SaveAlias(new Alias(participantID) { IsNew = true, FirstName = "Al", MI = "", LastName = Unique("Alias") }, false, service.Arg));
            int intakeID = NewIntake(participantID, 1, new DateTime(2065, 1, 5));
            int noteID = Saved(service.Client.SaveNote(new Note(participantID, ClientType.Participant) { IsNew = true, NoteDate = new DateTime(2065, 1, 6), Subject = "Visit", NoteText = "text" }, service.Arg));
            // The call has a time of day, so the call-list checks query from callDate.Date to the
            // next midnight to cover it.
            DateTime callDate = new DateTime(2065, 1, 4, 9, 30, 0);
            int callID = NewCall(callDate, 1, tag);
            int staffID = Saved(service.Client.SaveStaffMember(new StaffMember { IsNew = true, FirstName = "Sam", MI = "", LastName = tag, Title = "Advocate", ServiceProvider = true }, service.Arg).Item1);

            foreach (var deletion in new[] { Tuple.Create(RecordType.Intake, intakeID), Tuple.Create(RecordType.Note, noteID), Tuple.Create(RecordType.Call, callID),
                                              Tuple.Create(RecordType.StaffMember, staffID), Tuple.Create(RecordType.Participant, participantID) })
            {
                MethodResult deleted = service.Client.DeleteRecord(deletion.Item1, deletion.Item2, service.Arg);
                Assert.True(deleted.OK, deleted.Message);
            }
            // GetParticipants is called with true both here and after the restore, so the same
            // list is compared before and after.
            Assert.DoesNotContain(participantID, IDs(service.Client.GetParticipants(true, service.ConnectString), "ParticipantID"));
            Assert.DoesNotContain(intakeID, IDs(service.Client.GetClientIntakes(participantID, ClientType.Participant, service.ConnectString), "IntakeID"));
            Assert.DoesNotContain(noteID, IDs(service.Client.GetNotes(participantID, ClientType.Participant, false, service.ConnectString), "NoteID"));
            Assert.DoesNotContain(callID, IDs(service.Client.GetCallsAndWalkIns(callDate.Date, callDate.Date.AddDays(1), true, service.ConnectString), "CallID"));
            Assert.DoesNotContain(staffID, IDs(service.Client.GetStaffMembers(service.ConnectString), "StaffID"));
            // The child was never deleted directly, so its absence here, and its presence in the
            // deleted list below, come from deleting the participant.
            Assert.Empty(service.Client.GetParticipantsChildren(participantID, service.ConnectString));
            // Single both finds the participant's row among the deleted participants and asserts
            // there is exactly one; DeletedBy is expected to read "sa" for deletions made through
            // service.Arg.
            DataRow deletedParticipant = service.Client.GetDeletedRecords(RecordType.Participant, service.ConnectString).Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ParticipantID"]) == participantID);
            Assert.Equal("sa", deletedParticipant["DeletedBy"]);
            Assert.Contains(childID, Deleted(RecordType.Child, "ChildID"));
            Assert.Contains(intakeID, Deleted(RecordType.Intake, "IntakeID"));
            Assert.Contains(noteID, Deleted(RecordType.Note, "NoteID"));
            Assert.Contains(callID, Deleted(RecordType.Call, "CallID"));
            Assert.Contains(staffID, Deleted(RecordType.StaffMember, "StaffID"));

            // Restores pass true as the second argument; the next test passes false, which brings
            // back only the record itself.
            foreach (RecordType recordType in new[] { RecordType.Participant, RecordType.Call, RecordType.StaffMember })
            {
                // Nested conditional: Participant maps to participantID, Call to callID, and
                // anything else, here only StaffMember, to staffID.
                int id = recordType == RecordType.Participant ? participantID : recordType == RecordType.Call ? callID : staffID;
                MethodResult restored = service.Client.RestoreRecords(recordType, true, new List<int> { id }, service.Arg);
                Assert.True(restored.OK, restored.Message);
            }
            Assert.Contains(participantID, IDs(service.Client.GetParticipants(true, service.ConnectString), "ParticipantID"));
            // After a restore with true, the participant is read back with its single child and
            // single alias.
            Participant back = service.Client.GetParticipant(participantID, service.ConnectString);
            Assert.Equal(childID, Assert.Single(back.Children).ChildID);
            Assert.Single(back.Aliases);
            Assert.Contains(callID, IDs(service.Client.GetCallsAndWalkIns(callDate.Date, callDate.Date.AddDays(1), true, service.ConnectString), "CallID"));
            Assert.Contains(staffID, IDs(service.Client.GetStaffMembers(service.ConnectString), "StaffID"));
            Assert.DoesNotContain(participantID, Deleted(RecordType.Participant, "ParticipantID"));
            // The child leaves the deleted list together with its participant.
            Assert.DoesNotContain(childID, Deleted(RecordType.Child, "ChildID"));
            // the intake and the note were deleted before the participant, on their own: they stay deleted
            Assert.Contains(intakeID, Deleted(RecordType.Intake, "IntakeID"));
            Assert.Contains(noteID, Deleted(RecordType.Note, "NoteID"));

            // Eradication takes ConnectString rather than Arg and removes the records from the
            // deleted list as well.
            Assert.True(service.Client.EradicateRecords(RecordType.Intake, new List<int> { intakeID }, service.ConnectString).OK);
            Assert.True(service.Client.EradicateRecords(RecordType.Note, new List<int> { noteID }, service.ConnectString).OK);
            Assert.DoesNotContain(intakeID, Deleted(RecordType.Intake, "IntakeID"));
            Assert.DoesNotContain(noteID, Deleted(RecordType.Note, "NoteID"));
            // For an eradicated intake GetIntake still returns an Intake object, but with IntakeID
            // 0; the tests use that 0 to tell a record is gone for good.
            Assert.Equal(0, service.Client.GetIntake(intakeID, service.ConnectString).Item1.IntakeID);
        }

        /// <summary>
        /// Restores a deleted participant without its dependents (all = false), checks that the
        /// child, the intake and the child's ChildIntake stay deleted, then deletes and eradicates
        /// the participant and checks that every one of those dependents is eradicated with it.
        /// </summary>
        [Fact]
        public void RestoreWithoutAllLeavesDependentsDeletedAndEradicateTakesThemAlong()
        {
            string tag = Unique("Half");
            int participantID = NewParticipant(tag, new DateTime(1982, 5, 6));
            int childID = NewChild(participantID, tag);
            // Passing childID also creates a ChildIntake, which is why a ChildIntake entry for
            // this child shows up in the deleted lists.
            int intakeID = NewIntake(participantID, 1, new DateTime(2066, 2, 2), childID);
            Assert.True(service.Client.DeleteRecord(RecordType.Participant, participantID, service.Arg).OK);
            Assert.True(service.Client.RestoreRecords(RecordType.Participant, false, new List<int> { participantID }, service.Arg).OK);

            Assert.Contains(participantID, IDs(service.Client.GetParticipants(true, service.ConnectString), "ParticipantID"));
            Assert.Contains(childID, Deleted(RecordType.Child, "ChildID"));
            Assert.Contains(intakeID, Deleted(RecordType.Intake, "IntakeID"));
            // The ChildIntake deleted list is keyed by ChildID, not by the intake's ID.
            Assert.Contains(childID, Deleted(RecordType.ChildIntake, "ChildID"));

            // The participant is deleted a second time so it is back in the deleted list beside
            // its still-deleted dependents before being eradicated.
            Assert.True(service.Client.DeleteRecord(RecordType.Participant, participantID, service.Arg).OK);
            Assert.True(service.Client.EradicateRecords(RecordType.Participant, new List<int> { participantID }, service.ConnectString).OK);
            Assert.DoesNotContain(participantID, Deleted(RecordType.Participant, "ParticipantID"));
            Assert.DoesNotContain(childID, Deleted(RecordType.Child, "ChildID"));
            Assert.DoesNotContain(intakeID, Deleted(RecordType.Intake, "IntakeID"));
            Assert.DoesNotContain(childID, Deleted(RecordType.ChildIntake, "ChildID"));
            Assert.Equal(0, service.Client.GetIntake(intakeID, service.ConnectString).Item1.IntakeID);
        }

        /// <summary>
        /// Checks three removals that take away only one link or row: one client from a shared
        /// service session, the link between an intake and a call, and one bed assignment. In each
        /// case the records on the other side remain.
        /// </summary>
        [Fact]
        public void ClientSessionIntakeCallAndBedAssignmentAreRemovedAlone()
        {
            string tag = Unique("Part");
            int first = NewParticipant("First" + tag, new DateTime(1983, 1, 1)), second = NewParticipant("Second" + tag, new DateTime(1983, 1, 2));
            // The session lists both participants, so removing the first still leaves a session
            // with one client.
            ServiceSession session = new ServiceSession
            {
                IsNew = true, ServiceID = 1, ProgramID = 1, FocusID = -1, SessionDate = new DateTime(2067, 3, 3, 10, 0, 0), SessionHours = 1, NumberStaff = 0, LocationID = 1,
                ClientSessions = { new ClientSession(first, 0, ClientType.Participant), new ClientSession(second, 0, ClientType.Participant) }
            };
            int sessionID = Saved(service.Client.SaveServiceSession(session, service.Arg));
            // The session, client ID and client type together pick out the single ClientSession to
            // remove.
            MethodResult removed = service.Client.DeleteClientSession(sessionID, first, ClientType.Participant, service.Arg);
            Assert.True(removed.OK, removed.Message);
            Assert.DoesNotContain(sessionID, IDs(service.Client.GetClientServiceSessions(first, ClientType.Participant, service.ConnectString), "SessionID"));
            Assert.Contains(sessionID, IDs(service.Client.GetClientServiceSessions(second, ClientType.Participant, service.ConnectString), "SessionID"));
            Assert.Equal(second, Assert.Single(service.Client.GetServiceSession(sessionID, service.ConnectString).ClientSessions).ClientID);

            DateTime entry = new DateTime(2067, 3, 5);
            int intakeID = NewIntake(first, 1, entry);
            // The call is dated the day before the intake's entry and then linked to it.
            int callID = NewCall(entry.AddDays(-1), 1, tag);
            Assert.True(service.Client.LinkIntakeToCall(callID, intakeID, service.Arg).OK);
            Assert.Equal(intakeID, service.Client.GetCall(callID, service.ConnectString).IntakeID);
            // Only the link goes: the call is still found by its ID, and its IntakeID reads 0
            // afterwards.
            Assert.True(service.Client.DeleteIntakeCall(intakeID, callID, service.ConnectString).OK);
            Call call = service.Client.GetCall(callID, service.ConnectString);
            Assert.Equal(callID, call.CallID);
            Assert.Equal(0, call.IntakeID);

            int bedID = Saved(service.Client.SaveBed(new Bed { ShelterID = 1, Description = Unique("Bed"), ServiceStart = new DateTime(2060, 1, 1), IsNew = true }, service.Arg));
            // The bed assignment starts on the intake's entry date; ClientTypeID 1 here is the
            // same client type later passed to EradicateBedAssignment.
            BedAssignment assignment = new BedAssignment { IntakeID = intakeID, ClientTypeID = 1, BedID = bedID, DateIn = entry, IsNew = true };
            Assert.True(service.Client.SaveBedAssignments(new List<BedAssignment> { assignment }, service.Arg).OK);
            // Assignments are read as of the day after entry from the table named "Assignments" in
            // the returned DataSet, with false as the first argument both before and after
            // eradication.
            Assert.Contains(intakeID, IDs(service.Client.GetBedAssignmentData(false, entry.AddDays(1), service.ConnectString).Tables["Assignments"], "IntakeID"));
            // The assignment is identified by intake ID, client type 1 and its DateIn, not by an
            // ID of its own.
            MethodResult eradicated = service.Client.EradicateBedAssignment(intakeID, 1, entry, service.ConnectString);
            Assert.True(eradicated.OK, eradicated.Message);
            Assert.DoesNotContain(intakeID, IDs(service.Client.GetBedAssignmentData(false, entry.AddDays(1), service.ConnectString).Tables["Assignments"], "IntakeID"));
        }

        /// <summary>
        /// SearchNames is called with a first name, a second string left empty here, a last name, a
        /// search-aliases flag, a client-type filter and an exact-match flag. The test shows exact
        /// mode ignores case but rejects a shortened name, a wrong first name excludes a client,
        /// partial mode matches pieces of names, and aliases are searched only when the flag is
        /// true.
        /// </summary>
        [Fact]
        public void SearchNamesFindsClientsByTheirNamesAndAliases()
        {
            string tag = Unique("Name");
            string aliasName = Unique("Alias");
            int participantID = NewParticipant(tag, new DateTime(1984, 1, 1));
            int childID = NewChild(participantID, tag);
            int otherID = NewParticipant(Unique("Other"), new DateTime(1984, 1, 1));
            Saved(service.Client.SaveAlias(new Alias(otherID) { IsNew = true, FirstName = "Ali", MI = "", LastName = aliasName }, false, service.Arg));

            // The tag is upper-cased, so exact matching must ignore case; ClientType.None returns
            // both the participant and the child, who share the last name.
            DataTable exact = service.Client.SearchNames("", "", tag.ToUpper(), false, ClientType.None, true, service.ConnectString);
            Assert.Contains(participantID, IDs(exact, "ClientID"));
            Assert.Contains(childID, IDs(exact, "ClientID"));
            Assert.DoesNotContain(otherID, IDs(exact, "ClientID"));
            // In exact mode, dropping the last character of the surname finds neither client.
            Assert.Empty(IDs(service.Client.SearchNames("", "", tag.Substring(0, tag.Length - 1), false, ClientType.None, true, service.ConnectString), "ClientID").Intersect(new[] { participantID, childID }));
            // The surname matches, but first name "Zed" excludes both clients.
            Assert.Empty(IDs(service.Client.SearchNames("Zed", "", tag, false, ClientType.None, true, service.ConnectString), "ClientID").Intersect(new[] { participantID, childID }));

            // Partial mode: "ki" is part of the child's first name "Kit" and the surname is cut by
            // two characters. The Child filter keeps the participant out, and Equal requires the
            // child to be the only hit.
            DataTable like = service.Client.SearchNames("ki", "", tag.Substring(0, tag.Length - 2), false, ClientType.Child, false, service.ConnectString);
            Assert.Equal(new[] { childID }, IDs(like, "ClientID"));

            // Without the alias flag, searching the alias's surname does not find the other
            // participant.
            Assert.DoesNotContain(otherID, IDs(service.Client.SearchNames("", "", aliasName, false, ClientType.None, true, service.ConnectString), "ClientID"));
            DataTable byAlias = service.Client.SearchNames("Ali", "", aliasName, true, ClientType.Participant, true, service.ConnectString);
            DataRow row = byAlias.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["ClientID"]) == otherID);
            // The matched row's Alias column begins with the alias's surname; StartsWith allows
            // more text after it.
            Assert.StartsWith(aliasName, (string)row["Alias"]);
        }

        [Fact]
        public void SearchDobFindsClientsBornInTheRange()
        {
            // Next(0, 30000) adds 0 to 29999 days to the base date, which varies the birth date
            // between runs; seeding Random from a new Guid's hash keeps instances created at the
            // same moment from sharing a seed.
            DateTime dob = new DateTime(1900, 1, 1).AddDays(new Random(Guid.NewGuid().GetHashCode()).Next(0, 30000));
            int inRange = NewParticipant(Unique("Dob"), dob);
            int later = NewParticipant(Unique("Dob"), dob.AddDays(3));
            int child = NewChild(inRange, Unique("Dob"));

            // A window of one day either side of dob contains dob but not dob+3.
            List<int> found = IDs(service.Client.SearchDOB(dob.AddDays(-1), dob.AddDays(1), ClientType.Participant, service.ConnectString), "ClientID");
            Assert.Contains(inRange, found);
            Assert.DoesNotContain(later, found);
            // later is born exactly on the end date dob+3 and is still found, so the upper bound
            // is inclusive.
            Assert.Contains(later, IDs(service.Client.SearchDOB(dob, dob.AddDays(3), ClientType.None, service.ConnectString), "ClientID"));
            // Start and end on the children's fixed birth day still return the child, so both
            // bounds are inclusive; every row of the Child search must have ClientTypeID 2.
            DataTable children = service.Client.SearchDOB(new DateTime(2016, 2, 3), new DateTime(2016, 2, 3), ClientType.Child, service.ConnectString);
            Assert.Contains(child, IDs(children, "ClientID"));
            Assert.All(children.Rows.Cast<DataRow>(), r => Assert.Equal(2, Convert.ToInt32(r["ClientTypeID"])));
        }

        [Fact]
        public void SearchOptionalIdFindsTheWholeIdentifierOrAPartOfIt()
        {
            string optionalID = Unique("OID-");
            int participantID = NewParticipant(Unique("Opt"), new DateTime(1985, 1, 1), optionalID);
            int otherID = NewParticipant(Unique("Opt"), new DateTime(1985, 1, 1), Unique("OID-"));

            // The identifier is lower-cased, so the exact search must ignore case.
            List<int> exact = IDs(service.Client.SearchOptionalID(optionalID.ToLower(), true, ClientType.None, service.ConnectString), "ClientID");
            Assert.Contains(participantID, exact);
            Assert.DoesNotContain(otherID, exact);
            // In exact mode the identifier with its first two characters dropped finds nothing.
            Assert.DoesNotContain(participantID, IDs(service.Client.SearchOptionalID(optionalID.Substring(2), true, ClientType.None, service.ConnectString), "ClientID"));
            // Partial mode with the six characters starting at index 2 matches inside this
            // participant's identifier but not inside the other participant's.
            List<int> part = IDs(service.Client.SearchOptionalID(optionalID.Substring(2, 6), false, ClientType.Participant, service.ConnectString), "ClientID");
            Assert.Contains(participantID, part);
            Assert.DoesNotContain(otherID, part);
            // Filtering to CommunityMember excludes the participant even on an exact match.
            Assert.DoesNotContain(participantID, IDs(service.Client.SearchOptionalID(optionalID, true, ClientType.CommunityMember, service.ConnectString), "ClientID"));
        }

        [Fact]
        public void SearchSsnFindsTheWholeNumberOrItsParts()
        {
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // Next's upper bound is exclusive, so area is 100 to 998, group 10 to 98 and serial
            // 1000 to 9998.
            string area = random.Next(100, 999).ToString(), group = random.Next(10, 99).ToString(), serial = random.Next(1000, 9999).ToString();
            // Stored with dashes, while the exact search below sends the digits alone, so matching
            // must ignore the dashes.
            int participantID = NewParticipant(Unique("Ssn"), new DateTime(1986, 1, 1), "", area + "-" + group + "-" + serial);
            // The other SSN shares area and group, but its serial is one higher (for example 4521
            // becomes 4522), and it is stored without dashes.
            int otherID = NewParticipant(Unique("Ssn"), new DateTime(1986, 1, 1), "", area + group + (serial == "9999" ? "1000" : (int.Parse(serial) + 1).ToString()));

            // The arguments are the whole number, area, group, serial and an exact flag; results
            // are keyed by ParticipantID.
            List<int> exact = IDs(service.Client.SearchSSN(area + group + serial, "", "", "", true, service.ConnectString), "ParticipantID");
            Assert.Contains(participantID, exact);
            Assert.DoesNotContain(otherID, exact);
            List<int> parts = IDs(service.Client.SearchSSN("", area, group, serial, false, service.ConnectString), "ParticipantID");
            Assert.Contains(participantID, parts);
            Assert.DoesNotContain(otherID, parts);
            // The serial alone finds the first participant but not the other, whose serial differs
            // by one.
            List<int> lastFour = IDs(service.Client.SearchSSN("", "", "", serial, false, service.ConnectString), "ParticipantID");
            Assert.Contains(participantID, lastFour);
            Assert.DoesNotContain(otherID, lastFour);
            // Area and group alone also find the other participant, since it shares them.
            Assert.Contains(otherID, IDs(service.Client.SearchSSN("", area, group, "", false, service.ConnectString), "ParticipantID"));
        }

        [Fact]
        public void SearchEntryExitDatesFindsTheStaysEnteredOrLeftInTheRange()
        {
            int participantID = NewParticipant(Unique("Stay"), new DateTime(1987, 1, 1));
            int childID = NewChild(participantID, Unique("Stay"));
            int first = NewIntake(participantID, 1, new DateTime(2063, 2, 10), childID);
            int second = NewIntake(participantID, 2, new DateTime(2063, 2, 20));
            // Only the first intake gets an exit date, early the next month; the second stays
            // open.
            EditIntake(first, new DateTime(2063, 3, 1), false);

            // The arguments are shelter (-1 for any), start, end, a flag choosing entry dates
            // (true) or exit dates (false), and a client type. First entered on the 10th at
            // shelter 1, inside the 1st-to-15th window; second entered at shelter 2.
            List<int> entered = IDs(service.Client.SearchEntryExitDates(1, new DateTime(2063, 2, 1), new DateTime(2063, 2, 15), true, ClientType.Participant, service.ConnectString), "IntakeID");
            Assert.Contains(first, entered);
            Assert.DoesNotContain(second, entered);
            // Widening the window to the 28th still misses second because the search is limited to
            // shelter 1; passing -1 drops the shelter filter and finds it.
            Assert.DoesNotContain(second, IDs(service.Client.SearchEntryExitDates(1, new DateTime(2063, 2, 1), new DateTime(2063, 2, 28), true, ClientType.Participant, service.ConnectString), "IntakeID"));
            Assert.Contains(second, IDs(service.Client.SearchEntryExitDates(-1, new DateTime(2063, 2, 1), new DateTime(2063, 2, 28), true, ClientType.Participant, service.ConnectString), "IntakeID"));
            // A one-day window on the first intake's entry day with the Child filter returns that
            // intake's child, and every row has ClientTypeID 2.
            DataTable children = service.Client.SearchEntryExitDates(-1, new DateTime(2063, 2, 10), new DateTime(2063, 2, 10), true, ClientType.Child, service.ConnectString);
            Assert.Contains(childID, IDs(children, "ClientID"));
            Assert.All(children.Rows.Cast<DataRow>(), r => Assert.Equal(2, Convert.ToInt32(r["ClientTypeID"])));

            // With false, the window is matched against exit dates: only the first intake left on
            // that day, and the second has no exit.
            List<int> left = IDs(service.Client.SearchEntryExitDates(-1, new DateTime(2063, 3, 1), new DateTime(2063, 3, 1), false, ClientType.Participant, service.ConnectString), "IntakeID");
            Assert.Contains(first, left);
            Assert.DoesNotContain(second, left);
        }

        [Fact]
        public void SearchCallsFindsCallsByDateShelterNameAndReferral()
        {
            string tag = Unique("Caller");
            DateTime day = new DateTime(2062, 4, 5);
            // Only this call carries hotline referral 2.
            int first = NewCall(day.AddHours(10), 1, tag, 2);
            int otherShelter = NewCall(day.AddHours(11), 2, tag);
            int laterDay = NewCall(day.AddDays(2).AddHours(9), 1, tag);
            int otherName = NewCall(day.AddHours(12), 1, Unique("Other"));

            // The arguments are start day, end day, shelter, first name, last name, a third
            // string, then eight filters set to -1, the last of which is the hotline referral.
            // With start and end both on the same day, the 10:00 call on that day is found, so the
            // end day covers the whole day.
            List<int> found = IDs(service.Client.SearchCalls(day, day, 1, "", tag, "", -1, -1, -1, -1, -1, -1, -1, -1, service.ConnectString), "CallID");
            Assert.Contains(first, found);
            Assert.DoesNotContain(otherShelter, found);
            Assert.DoesNotContain(laterDay, found);
            Assert.DoesNotContain(otherName, found);

            // "co" and the surname cut by two characters match all three tagged calls across
            // shelters (-1) and the two days, but not the differently named call. Intersect limits
            // the comparison to this test's calls, and both sides are sorted so order does not
            // matter.
            List<int> byName = IDs(service.Client.SearchCalls(day, day.AddDays(2), -1, "co", tag.Substring(0, tag.Length - 2), "", -1, -1, -1, -1, -1, -1, -1, -1, service.ConnectString), "CallID");
            Assert.Equal(new[] { first, laterDay, otherShelter }.OrderBy(i => i), byName.Intersect(new[] { first, otherShelter, laterDay, otherName }).OrderBy(i => i));
            // Setting the last filter to 2 keeps only the call carrying hotline referral 2.
            List<int> byReferral = IDs(service.Client.SearchCalls(day, day, -1, "", tag, "", -1, -1, -1, -1, -1, -1, -1, 2, service.ConnectString), "CallID");
            Assert.Contains(first, byReferral);
            Assert.DoesNotContain(otherShelter, byReferral);
        }

        /// <summary>
        /// One participant has two intakes at shelter 1 that overlap: first runs from the 1st to
        /// the 20th, and second is open from the 10th with a child. Another participant's third
        /// intake exits on the 25th with all data set, but its child's ChildIntake has no exit. The
        /// audit over that month must flag each intake only under the rules it breaks.
        /// </summary>
        [Fact]
        public void AuditFlagsTheStaysOfThePeriodThatBreakEachRule()
        {
            string tag = Unique("Audit");
            int overlapping = NewParticipant(tag, new DateTime(1988, 1, 1));
            int stayingChild = NewChild(overlapping, tag);
            int first = NewIntake(overlapping, 1, new DateTime(2061, 3, 1));
            int second = NewIntake(overlapping, 1, new DateTime(2061, 3, 10), stayingChild);
            // first and second both lack victim type, substance abuse and abuser relationship, yet
            // only first is expected in those three tables; the one difference set here is
            // EntryDataComplete true on first.
            EditIntake(first, new DateTime(2061, 3, 20), true);

            int tidy = NewParticipant(tag, new DateTime(1988, 2, 2));
            int leftChild = NewChild(tidy, tag);
            int third = NewIntake(tidy, 1, new DateTime(2061, 3, 5), leftChild);
            // Sets abuser relationship 2, substance abuse 2 and victim type 3, so third passes
            // those three rules. Its ChildIntake keeps no exit while the intake itself exits,
            // which is what MissingChildExit picks up.
            EditIntake(third, new DateTime(2061, 3, 25), true, 2, 2, 3);

            DataSet audit = service.Client.AuditRecords(new DateTime(2061, 3, 1), new DateTime(2061, 3, 31), service.ConnectString);
            Assert.NotNull(audit);
            // The DataSet must hold exactly 18 tables; the ones checked here are fetched by name.
            Assert.Equal(18, audit.Tables.Count);
            List<int> overlaps = IDs(audit.Tables["OverlappingIntakes"], "IntakeID");
            Assert.Contains(first, overlaps);
            Assert.Contains(second, overlaps);
            Assert.DoesNotContain(third, overlaps);
            List<int> missingExits = IDs(audit.Tables["MissingChildExit"], "ChildID");
            Assert.Contains(leftChild, missingExits);
            // stayingChild's intake is still open, so its missing exit is not flagged.
            Assert.DoesNotContain(stayingChild, missingExits);
            foreach (string rule in new[] { "VictimType", "SubstanceAbuse", "AbuserRelationship" })
            {
                List<int> flagged = IDs(audit.Tables[rule], "IntakeID");
                Assert.Contains(first, flagged);
                Assert.DoesNotContain(third, flagged);
                Assert.DoesNotContain(second, flagged);
            }

            // A window ending before any of these entries flags none of them, so the audit only
            // reports stays in the given period.
            DataSet before = service.Client.AuditRecords(new DateTime(2061, 1, 1), new DateTime(2061, 2, 28), service.ConnectString);
            Assert.DoesNotContain(first, IDs(before.Tables["OverlappingIntakes"], "IntakeID"));
            Assert.DoesNotContain(leftChild, IDs(before.Tables["MissingChildExit"], "ChildID"));
            Assert.DoesNotContain(first, IDs(before.Tables["VictimType"], "IntakeID"));
        }
    }
}
