/*
 * Tests the client records of the data service: participants, children, aliases, emergency
 * contacts, community members and stored files, plus the client lists, duplicate birth-date checks
 * and merges. The helpers build each record with a last name from TestData.Unique, save it through
 * service.Arg, assert success and return the new ID; OpenIntake gives a participant and one child
 * an open intake, which is what makes them current. Reads use service.ConnectString. Lists are
 * compared only against the test's own IDs (Contains, Intersect), so other rows in the database do
 * not affect the result.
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
    public class ClientsTests
    {
        private readonly ServiceFixture service;

        public ClientsTests(ServiceFixture service)
        {
            this.service = service;
        }

        // a birth day between 1900 and 1998 that other tests are unlikely to use
        private static DateTime RareDob()
        {
            // The Random is seeded from a new GUID's hash, so calls in quick succession still get
            // different values. The offset is 0 to 35999 days; for example, 365 gives 1901-01-01,
            // and the largest offset gives 1998-07-25.
            return new DateTime(1900, 1, 1).AddDays(new Random(Guid.NewGuid().GetHashCode()).Next(0, 36000));
        }

        /// <summary>
        /// Veteran and LGBT are set while ChronicallyHomeless keeps its default false, and the
        /// read-back test expects exactly that. OptionalIdentifier is built from the last name, so
        /// it is as distinct as the name.
        /// </summary>
        private static Participant NewParticipant(string lastName, DateTime dob)
        {
            return new Participant
            {
                IsNew = true, FirstName = "Pat", MI = "Q", LastName = lastName, Sex = "F", DOB = dob, EthnicityID = 2, TribeID = 3,
                OptionalIdentifier = "OPT-" + lastName, SSN = "123-45-6789", Veteran = true, LGBT = true, ReturnStatusID = 2, ReturnIssue = "none"
            };
        }

        private int SaveParticipant(Participant participant)
        {
            SaveResult saved = service.Client.SaveParticipant(participant, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int SaveChild(int participantID, string firstName)
        {
            // The child is tied to its participant through the constructor; DOB, ethnicity and
            // tribe are fixed for comparison.
            Child child = new Child(participantID) { IsNew = true, FirstName = firstName, MI = "", LastName = "Kid", Sex = "M", DOB = new DateTime(2015, 3, 4), EthnicityID = 3, TribeID = 2 };
            SaveResult saved = service.Client.SaveChild(child, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int SaveAlias(int clientID, bool isChild, string lastName)
        {
            // isChild tells the service whether clientID is a child ID or a participant ID; the
            // same flag is needed again to read the alias back.
            SaveResult saved = service.Client.SaveAlias(new Alias(clientID) { IsNew = true, FirstName = "Al", MI = "X", LastName = lastName }, isChild, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int SaveEmerContact(int participantID, string name)
        {
            EmerContact contact = new EmerContact(participantID) { IsNew = true, ContactName = name, Relationship = "Sister", Address = "1 Main St", City = "Town", State = "AZ", Zip = "85001", Phone = "555-0100" };
            SaveResult saved = service.Client.SaveEmerContact(contact, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int SaveFile(int participantID, int fileID, byte[] data, string name)
        {
            // fileID 0 saves a new file, while an existing fileID replaces that file's content.
            // The size text "1 KB" is stored as given and returned unchanged; it is not computed
            // from the data.
            SaveResult saved = service.Client.SaveParticipantFile(participantID, fileID, data, "1 KB", name, ".bin", service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        private int SaveMember(string lastName, bool isCurrent, DateTime? dob)
        {
            // isCurrent alone decides whether the member is in the current lists; dob may be null.
            CommunityMember member = new CommunityMember { IsNew = true, IsCurrent = isCurrent, FirstName = "Cam", MI = "", LastName = lastName, DOB = dob, Sex = "F", EthnicityID = 2, TribeID = 1, OptionalIdentifier = "CM-" + lastName, VictimTypeID = 4, IsYouth = true };
            SaveResult saved = service.Client.SaveCommunityMember(member, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        // an open intake of the participant (and of one child), as the intake screens would leave it
        private void OpenIntake(int participantID, int childID)
        {
            // The entry date 2020-01-02 falls inside the January 2020 period that the activity
            // test queries; the child intake uses the same date.
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = 1, IntakeTypeID = 1, EntryDate = new DateTime(2020, 1, 2) };
            intake.ChildIntakes.Add(new ChildIntake(childID) { EntryDate = new DateTime(2020, 1, 2), IsNew = true });
            SaveResult saved = service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg);
            Assert.True(saved.OK, saved.Message);
        }

        [Fact]
        public void ActivityListsHoldTheClientsWithAStayInThePeriod()
        {
            // The active participant has an open intake from 2020-01-02, while the idle one has no
            // intake at all.
            int active = SaveParticipant(NewParticipant(Unique(""), new DateTime(1981, 1, 1)));
            int child = SaveChild(active, "Kim");
            OpenIntake(active, child);
            int idle = SaveParticipant(NewParticipant(Unique(""), new DateTime(1982, 1, 1)));

            DataSet sessions = service.Client.GetServiceSessionsLists(new DateTime(2020, 1, 1), new DateTime(2020, 1, 31), false, false, false, service.ConnectString);
            Assert.Contains(active, IDs(sessions.Tables["Participants"], "ParticipantID"));
            Assert.DoesNotContain(idle, IDs(sessions.Tables["Participants"], "ParticipantID"));
            Assert.Contains(child, IDs(sessions.Tables["Children"], "ChildID"));
            // A 2019 period must not list the active participant, because the stay only begins in
            // 2020.
            DataSet earlier = service.Client.GetServiceSessionsLists(new DateTime(2019, 1, 1), new DateTime(2019, 12, 31), false, false, false, service.ConnectString);
            Assert.DoesNotContain(active, IDs(earlier.Tables["Participants"], "ParticipantID"));

            DataSet releases = service.Client.GetInfoReleaseLists(new DateTime(2020, 1, 1), new DateTime(2020, 1, 31), false, false, false, service.ConnectString);
            Assert.Contains(active, IDs(releases.Tables["Participants"], "ParticipantID"));
            // With the last flag true, the list for today through tomorrow holds idle, a
            // participant with no intake that was only saved today.
            DataSet edited = service.Client.GetInfoReleaseLists(DateTime.Today, DateTime.Today.AddDays(1), false, false, true, service.ConnectString);
            Assert.Contains(idle, IDs(edited.Tables["Participants"], "ParticipantID"));
        }

        [Fact]
        public void ParticipantsComeBackAsSavedAndAnEditChangesOne()
        {
            string name = Unique("");
            Participant sent = NewParticipant(name, new DateTime(1980, 5, 6));
            sent.UseRHBA = true;
            sent.RhbaEligible = true;
            sent.EnrollmentStatus = "Enrolled";
            sent.Title19Eligible = true;
            sent.DiagnosticCode = "F43";
            sent.Diagnosis = "Stress";
            sent.Comments = "ok";
            sent.T19ApplicationStatus = "Pending";
            sent.AhcccsID = "A1";
            sent.CisID = "C1";
            // The first participant also carries the RHBA and Title 19 fields, and the second does
            // not, to show that the two rows stay separate.
            int first = SaveParticipant(sent);
            int second = SaveParticipant(NewParticipant(name + "b", new DateTime(1990, 1, 2)));
            Assert.NotEqual(first, second);

            Participant got = service.Client.GetParticipant(first, service.ConnectString);
            // Fifteen fields read back in one array, including ChronicallyHomeless false and the
            // creator "sa".
            Assert.Equal(new object[] { "Pat", "Q", name, "F", new DateTime(1980, 5, 6), 2, 3, "OPT-" + name, "123-45-6789", true, false, true, 2, "none", "sa" },
                new object[] { got.FirstName, got.MI, got.LastName, got.Sex, got.DOB, got.EthnicityID, got.TribeID, got.OptionalIdentifier, got.SSN, got.Veteran, got.ChronicallyHomeless, got.LGBT, got.ReturnStatusID, got.ReturnIssue, got.CreatedBy });
            Assert.True(got.UseRHBA);
            // T19ApplicationDate was never set, so it must read back as null.
            Assert.Equal(new object[] { true, "Enrolled", true, "F43", "Stress", "ok", "Pending", null, "A1", "C1" },
                new object[] { got.RhbaEligible, got.EnrollmentStatus, got.Title19Eligible, got.DiagnosticCode, got.Diagnosis, got.Comments, got.T19ApplicationStatus, got.T19ApplicationDate, got.AhcccsID, got.CisID });
            // UseRHBA defaults to false when it is not set.
            Assert.False(service.Client.GetParticipant(second, service.ConnectString).UseRHBA);

            got.IsNew = false;
            got.LastName = name + "c";
            // The edit also fills in the date that was null, so a null-to-value update goes
            // through.
            got.T19ApplicationDate = new DateTime(2021, 7, 8);
            SaveResult edited = service.Client.SaveParticipant(got, service.Arg);
            Assert.True(edited.OK, edited.Message);
            Participant again = service.Client.GetParticipant(first, service.ConnectString);
            Assert.Equal(name + "c", again.LastName);
            Assert.Equal(new DateTime(2021, 7, 8), again.T19ApplicationDate);
            Assert.Equal(edited.ModifiedDate, again.ModifiedDate);
            Assert.Equal(name + "b", service.Client.GetParticipant(second, service.ConnectString).LastName);
        }

        [Fact]
        public void AChildComesBackWithItsParticipantAndAnEditChangesIt()
        {
            int participantID = SaveParticipant(NewParticipant(Unique(""), new DateTime(1985, 2, 3)));
            int childID = SaveChild(participantID, "Kim");

            Child child = service.Client.GetChild(childID, service.ConnectString);
            // A live child reads back with DeletedDate null and "sa" as its creator.
            Assert.Equal(new object[] { childID, participantID, "Kim", "", "Kid", "M", new DateTime(2015, 3, 4), 3, 2, "sa", null },
                new object[] { child.ChildID, child.ParticipantID, child.FirstName, child.MI, child.LastName, child.Sex, child.DOB, child.EthnicityID, child.TribeID, child.CreatedBy, child.DeletedDate });

            child.FirstName = "Kimberly";
            SaveResult edited = service.Client.SaveChild(child, service.Arg);
            Assert.True(edited.OK, edited.Message);
            Child again = service.Client.GetChild(childID, service.ConnectString);
            Assert.Equal("Kimberly", again.FirstName);
            Assert.Equal(edited.ModifiedDate, again.ModifiedDate);

            // The participant's Children list and GetParticipantsChildren both show the edited
            // child.
            Assert.Equal("Kimberly", service.Client.GetParticipant(participantID, service.ConnectString).Children.Single().FirstName);
            Assert.Equal(childID, service.Client.GetParticipantsChildren(participantID, service.ConnectString).Single().ChildID);
        }

        [Fact]
        public void AliasesOfAParticipantAndOfAChildComeBackAndAnEditChangesThem()
        {
            int participantID = SaveParticipant(NewParticipant(Unique(""), new DateTime(1981, 4, 5)));
            int childID = SaveChild(participantID, "Lee");
            int participantAlias = SaveAlias(participantID, false, "Smith");
            int childAlias = SaveAlias(childID, true, "Jones");

            Alias alias = service.Client.GetAlias(participantAlias, false, service.ConnectString);
            // A live alias reads back with DeletedBy as an empty string but DeletedDate as null.
            Assert.Equal(new object[] { participantID, "Al", "X", "Smith", "sa", "", null },
                new object[] { alias.ClientID, alias.FirstName, alias.MI, alias.LastName, alias.CreatedBy, alias.DeletedBy, alias.DeletedDate });
            Alias ofChild = service.Client.GetAlias(childAlias, true, service.ConnectString);
            Assert.Equal(new object[] { childID, "Jones" }, new object[] { ofChild.ClientID, ofChild.LastName });

            alias.IsNew = false;
            alias.LastName = "Smythe";
            SaveResult edited = service.Client.SaveAlias(alias, false, service.Arg);
            Assert.True(edited.OK, edited.Message);
            ofChild.IsNew = false;
            ofChild.LastName = "Johns";
            Assert.True(service.Client.SaveAlias(ofChild, true, service.Arg).OK);

            Alias again = service.Client.GetAlias(participantAlias, false, service.ConnectString);
            Assert.Equal("Smythe", again.LastName);
            Assert.Equal(edited.ModifiedDate, again.ModifiedDate);
            Assert.Equal("Smythe", service.Client.GetParticipant(participantID, service.ConnectString).Aliases.Single().LastName);
            // The child's alias edit is seen through GetChildData, whose Item1 carries the child's
            // aliases.
            Assert.Equal("Johns", service.Client.GetChildData(childID, service.ConnectString).Item1.Aliases.Single().LastName);
        }

        [Fact]
        public void AnEmergencyContactComesBackAndAnEditChangesIt()
        {
            int participantID = SaveParticipant(NewParticipant(Unique(""), new DateTime(1982, 6, 7)));
            int contactID = SaveEmerContact(participantID, "Mary Roe");

            // GetEmerContact takes both the contact ID and the participant ID.
            EmerContact contact = service.Client.GetEmerContact(contactID, participantID, service.ConnectString);
            Assert.Equal(new object[] { participantID, "Mary Roe", "Sister", "1 Main St", "Town", "AZ", "85001", "555-0100", "sa" },
                new object[] { contact.ParticipantID, contact.ContactName, contact.Relationship, contact.Address, contact.City, contact.State, contact.Zip, contact.Phone, contact.CreatedBy });

            contact.IsNew = false;
            contact.Phone = "555-0199";
            SaveResult edited = service.Client.SaveEmerContact(contact, service.Arg);
            Assert.True(edited.OK, edited.Message);
            EmerContact again = service.Client.GetEmerContact(contactID, participantID, service.ConnectString);
            Assert.Equal("555-0199", again.Phone);
            Assert.Equal(edited.ModifiedDate, again.ModifiedDate);
            Assert.Equal(contactID, service.Client.GetParticipant(participantID, service.ConnectString).EmerContacts.Single().EmerContactID);
        }

        [Fact]
        public void ACommunityMemberComesBackAndAnEditChangesIt()
        {
            string name = Unique("");
            int memberID = SaveMember(name, true, null);

            CommunityMember member = service.Client.GetCommunityMember(memberID, service.ConnectString);
            // The null DOB reads back as null; the other fields are compared in one array.
            Assert.Equal(new object[] { true, "Cam", "", name, null, "F", 2, 1, "CM-" + name, 4, true, "sa" },
                new object[] { member.IsCurrent, member.FirstName, member.MI, member.LastName, member.DOB, member.Sex, member.EthnicityID, member.TribeID, member.OptionalIdentifier, member.VictimTypeID, member.IsYouth, member.CreatedBy });
            // Services and Notes are collections that come back non-null even for a member with
            // none.
            Assert.NotNull(member.Services);
            Assert.NotNull(member.Notes);

            member.IsNew = false;
            member.DOB = new DateTime(2001, 9, 10);
            SaveResult edited = service.Client.SaveCommunityMember(member, service.Arg);
            Assert.True(edited.OK, edited.Message);
            CommunityMember again = service.Client.GetCommunityMember(memberID, service.ConnectString);
            Assert.Equal(new DateTime(2001, 9, 10), again.DOB);
            Assert.Equal(edited.ModifiedDate, again.ModifiedDate);
        }

        [Fact]
        public void AFileComesBackByteForByteIsListedAndCanBeReplaced()
        {
            int participantID = SaveParticipant(NewParticipant(Unique(""), new DateTime(1983, 8, 9)));
            // 150000 bytes from a Random seeded with 7 give the same content on every run, and the
            // read must match them byte for byte.
            byte[] data = new byte[150000];
            new Random(7).NextBytes(data);
            int fileID = SaveFile(participantID, 0, data, "scan");

            Assert.Equal(data, service.Client.GetParticipantFile(fileID, service.ConnectString));
            DataRow info = service.Client.GetParticipantFileInfo(participantID, service.ConnectString).Rows.Cast<DataRow>().Single();
            // The info row holds the ID, the short name, the size text and the extension exactly
            // as they were passed in.
            Assert.Equal(new object[] { fileID, "scan", "1 KB", ".bin" }, new object[] { info["FileID"], info["ShortFileName"], info["FileSize"], info["Extension"] });
            Assert.Contains(fileID, IDs(service.Client.GetParticipantLists(participantID, service.ConnectString).Tables["Files"], "FileID"));

            // Saving again with the existing fileID replaces both the content and the short name
            // rather than adding a second file.
            SaveFile(participantID, fileID, new byte[] { 1, 2, 3 }, "scan2");
            Assert.Equal(new byte[] { 1, 2, 3 }, service.Client.GetParticipantFile(fileID, service.ConnectString));
            Assert.Equal("scan2", service.Client.GetParticipantFileInfo(participantID, service.ConnectString).Rows[0]["ShortFileName"]);
        }

        [Fact]
        public void TheListsHoldTheClientsAndCurrentOnesOnlyWhenAsked()
        {
            string name = Unique("");
            int current = SaveParticipant(NewParticipant(name, new DateTime(1984, 1, 1)));
            int former = SaveParticipant(NewParticipant(name + "f", new DateTime(1984, 1, 1)));
            int currentChild = SaveChild(current, "Cur");
            int formerChild = SaveChild(former, "For");
            int member = SaveMember(name, true, new DateTime(1999, 1, 1));
            int pastMember = SaveMember(name + "p", false, null);
            // Only current and currentChild get an open intake; member is current through its
            // IsCurrent flag.
            OpenIntake(current, currentChild);

            Assert.Contains(former, IDs(service.Client.GetParticipants(true, service.ConnectString), "ParticipantID"));
            // Intersect with the test's own pair keeps other rows out: the list without former
            // clients (false) must contain current and not former.
            Assert.Equal(new[] { current }, IDs(service.Client.GetParticipants(false, service.ConnectString), "ParticipantID").Intersect(new[] { current, former }));
            Assert.Contains(formerChild, IDs(service.Client.GetChildren(true, service.ConnectString), "ChildID"));
            Assert.Equal(new[] { currentChild }, IDs(service.Client.GetChildren(false, service.ConnectString), "ChildID").Intersect(new[] { currentChild, formerChild }));
            Assert.Contains(pastMember, IDs(service.Client.GetCommunityMembers(true, service.ConnectString), "MemberID"));
            Assert.Equal(new[] { member }, IDs(service.Client.GetCommunityMembers(false, service.ConnectString), "MemberID").Intersect(new[] { member, pastMember }));

            // GetClients(true) fills Participants, Children, CommunityMembers and OptionalIDs, and
            // includes an Abusers table.
            DataSet all = service.Client.GetClients(true, service.ConnectString);
            Assert.Contains(former, IDs(all.Tables["Participants"], "ParticipantID"));
            Assert.Contains(formerChild, IDs(all.Tables["Children"], "ChildID"));
            Assert.Contains(pastMember, IDs(all.Tables["CommunityMembers"], "MemberID"));
            Assert.Contains(former, IDs(all.Tables["OptionalIDs"], "ParticipantID"));
            Assert.NotNull(all.Tables["Abusers"]);
            DataSet currentOnes = service.Client.GetClients(false, service.ConnectString);
            Assert.Equal(new[] { current }, IDs(currentOnes.Tables["Participants"], "ParticipantID").Intersect(new[] { current, former }));
            Assert.Equal(new[] { currentChild }, IDs(currentOnes.Tables["Children"], "ChildID").Intersect(new[] { currentChild, formerChild }));
            Assert.Equal(new[] { member }, IDs(currentOnes.Tables["CommunityMembers"], "MemberID").Intersect(new[] { member, pastMember }));

            DataSet participants = service.Client.GetAllParticipantsAndIntakeData(service.ConnectString);
            Assert.Contains(former, IDs(participants.Tables["Participants"], "ParticipantID"));
            Assert.Contains(current, IDs(participants.Tables["OptionalIDs"], "ParticipantID"));
            Assert.Contains(current, IDs(participants.Tables["IntakeData"], "ParticipantID"));
            DataSet clients = service.Client.GetAllClientsAndIntakeData(service.ConnectString);
            Assert.Contains(former, IDs(clients.Tables["Participants"], "ParticipantID"));
            Assert.Contains(formerChild, IDs(clients.Tables["Children"], "ChildID"));
            Assert.Contains(pastMember, IDs(clients.Tables["Community"], "MemberID"));
            Assert.NotNull(clients.Tables["Abusers"]);
            // IntakeData holds participants and children in one table, told apart by ClientTypeID:
            // 1 for participants and 2 for children.
            Assert.Contains(current, clients.Tables["IntakeData"].Rows.Cast<DataRow>().Where(r => (int)r["ClientTypeID"] == 1).Select(r => (int)r["ClientID"]));
            Assert.Contains(currentChild, clients.Tables["IntakeData"].Rows.Cast<DataRow>().Where(r => (int)r["ClientTypeID"] == 2).Select(r => (int)r["ClientID"]));

            DataSet lists = service.Client.GetParticipantLists(current, service.ConnectString);
            // The five table names and their order are fixed; the single open intake gives one
            // Intakes row.
            Assert.Equal(new[] { "Intakes", "Notes", "ServiceSessions", "Referrals", "Files" }, lists.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Single(lists.Tables["Intakes"].Rows);
            Tuple<Child, DataSet> childData = service.Client.GetChildData(currentChild, service.ConnectString);
            // ParentName is built as "LastName, FirstName" of the participant.
            Assert.Equal(new object[] { "Cur", current, name + ", Pat" }, new object[] { childData.Item1.FirstName, childData.Item1.ParticipantID, childData.Item1.ParentName });
            Assert.Equal(new[] { "ChildIntakes", "ServiceSessions", "Referrals", "Notes" }, childData.Item2.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Single(childData.Item2.Tables["ChildIntakes"].Rows);
        }

        [Fact]
        public void ParticipantListsShowASessionOnceWithItsStaffAndShortenLongNotes()
        {
            string staff = Unique("");
            int participantID = SaveParticipant(NewParticipant(Unique(""), new DateTime(1987, 4, 4)));
            // The rows are written with plain SQL: two staff members sharing a unique last name,
            // one session with NumberStaff 2 linked to the participant and to both staff, a
            // referral with no staff, and a 100-character note.
            MethodResult ran = service.Client.RunSqlScript("INSERT INTO Staff (FirstName, LastName) VALUES ('Ann', '" + staff + "'), ('Bob', '" + staff + "');\n"
                + "INSERT INTO Sessions (SessionDate, NumberStaff) VALUES ('2020-02-02 10:00:00.000', 2);\n"
                + "INSERT INTO ClientSessions (SessionID, ClientID, ClientTypeID) SELECT MAX(SessionID), " + participantID + ", 1 FROM Sessions;\n"
                + "INSERT INTO StaffSessions (SessionID, StaffID) SELECT (SELECT MAX(SessionID) FROM Sessions), StaffID FROM Staff WHERE LastName = '" + staff + "';\n"
                + "INSERT INTO Referrals (ClientID, ClientTypeID, Agency) VALUES (" + participantID + ", 1, 'Legal aid');\n"
                + "INSERT INTO Notes (ClientID, ClientTypeID, NoteText) VALUES (" + participantID + ", 1, '" + new string('n', 100) + "');", service.ConnectString);
            Assert.True(ran.OK, ran.Message);

            DataSet lists = service.Client.GetParticipantLists(participantID, service.ConnectString);
            // StaffName starts with 2 (here both NumberStaff and the number of linked staff), then
            // a colon, then the staff names as "Last, First" joined by "; ". The session appears
            // once even though two staff are linked to it.
            Assert.Equal("2: " + staff + ", Ann; " + staff + ", Bob", lists.Tables["ServiceSessions"].Rows.Cast<DataRow>().Single()["StaffName"]);
            // A referral with no staff gets an empty StaffName, not null.
            Assert.Equal("", lists.Tables["Referrals"].Rows.Cast<DataRow>().Single()["StaffName"]);
            // A 100-character note is cut to its first 70 characters with "..." added.
            Assert.Equal(new string('n', 70) + "...", lists.Tables["Notes"].Rows.Cast<DataRow>().Single()["NoteText"]);
        }

        [Fact]
        public void DuplicateDOBsAreFoundAndALoneDOBIsNot()
        {
            string name = Unique("");
            DateTime dob = RareDob();
            int first = SaveParticipant(NewParticipant(name + "a", dob));
            int second = SaveParticipant(NewParticipant(name + "b", dob));
            int lone = SaveParticipant(NewParticipant(name + "c", dob.AddDays(1)));

            // When more than one participant has the DOB, OK is true and the message names them as
            // "LastName, FirstName".
            MethodResult found = service.Client.DuplicateDOBs(dob, service.ConnectString);
            Assert.True(found.OK, found.Message);
            Assert.Contains(name + "a, Pat", found.Message);
            Assert.Contains(name + "b, Pat", found.Message);
            // For a date no participant has, the answer is OK false with an empty message, not an
            // error text.
            MethodResult none = service.Client.DuplicateDOBs(dob.AddDays(2), service.ConnectString);
            Assert.False(none.OK, none.Message);
            Assert.Equal("", none.Message);

            // GetDuplicateDOBs lists only participants whose DOB is shared; the lone one, a day
            // later, is left out.
            IEnumerable<int> duplicates = IDs(service.Client.GetDuplicateDOBs(service.ConnectString), "ParticipantID");
            Assert.Contains(first, duplicates);
            Assert.Contains(second, duplicates);
            Assert.DoesNotContain(lone, duplicates);
        }

        [Fact]
        public void MergingLeavesOneRecordWithTheOthersDependants()
        {
            int target = SaveParticipant(NewParticipant(Unique(""), new DateTime(1986, 3, 3)));
            int source = SaveParticipant(NewParticipant(Unique(""), new DateTime(1986, 3, 3)));
            int keptChild = SaveChild(target, "Ann");
            int movedChild = SaveChild(source, "Ann");
            SaveAlias(source, false, "Moved");
            SaveEmerContact(source, "Moved Contact");
            int fileID = SaveFile(source, 0, new byte[] { 9 }, "moved");
            int childAlias = SaveAlias(movedChild, true, "MovedKid");

            // The first argument is merged into the second: the source participant is gone
            // afterwards, and its children, alias, contact and file belong to the target.
            MethodResult merged = service.Client.MergeParticipants(source, target, service.Arg);
            Assert.True(merged.OK, merged.Message);
            Assert.Null(service.Client.GetParticipant(source, service.ConnectString));
            Participant kept = service.Client.GetParticipant(target, service.ConnectString);
            Assert.Equal(new[] { keptChild, movedChild }, kept.Children.Select(c => c.ChildID).OrderBy(i => i));
            Assert.Equal("Moved", kept.Aliases.Single().LastName);
            Assert.Equal("Moved Contact", kept.EmerContacts.Single().ContactName);
            Assert.Equal(fileID, (int)service.Client.GetParticipantFileInfo(target, service.ConnectString).Rows[0]["FileID"]);

            // Merging children works the same way; the merged child reads back as an empty Child
            // with ChildID 0 rather than null, and its alias moves to the kept child.
            MethodResult mergedChildren = service.Client.MergeChildren(movedChild, keptChild, service.Arg);
            Assert.True(mergedChildren.OK, mergedChildren.Message);
            Assert.Equal(0, service.Client.GetChild(movedChild, service.ConnectString).ChildID);
            Assert.Equal(keptChild, service.Client.GetAlias(childAlias, true, service.ConnectString).ClientID);
            Assert.Equal(keptChild, service.Client.GetParticipant(target, service.ConnectString).Children.Single().ChildID);
        }

        [Fact]
        public void UnknownIDsAnswerAsTheCodeSays()
        {
            // Unknown IDs are answered in different ways: most reads return null, GetChild returns
            // an empty Child with ChildID 0, GetChildData has a null DataSet, and the children
            // list and the file info table are empty.
            Assert.Null(service.Client.GetParticipant(-7, service.ConnectString));
            Assert.Null(service.Client.GetAlias(-7, false, service.ConnectString));
            Assert.Null(service.Client.GetAlias(-7, true, service.ConnectString));
            Assert.Null(service.Client.GetEmerContact(-7, 1, service.ConnectString));
            Assert.Null(service.Client.GetCommunityMember(-7, service.ConnectString));
            Assert.Null(service.Client.GetParticipantFile(-7, service.ConnectString));
            Assert.Equal(0, service.Client.GetChild(-7, service.ConnectString).ChildID);
            Assert.Null(service.Client.GetChildData(-7, service.ConnectString).Item2);
            Assert.Empty(service.Client.GetParticipantsChildren(-7, service.ConnectString));
            Assert.Empty(service.Client.GetParticipantFileInfo(-7, service.ConnectString).Rows);
        }
    }
}
