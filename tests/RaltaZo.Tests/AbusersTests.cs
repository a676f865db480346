/*
 * Runs the abuser part of the data service end to end: each test builds records with fresh random
 * names, saves them through service.Client with service.Arg, reads them back with
 * service.ConnectString and compares field by field. The Save overloads assert that the SaveResult
 * is OK, showing its Message on failure, and return the new ID so calls can chain. Lists are
 * checked only for the test's own IDs, so other rows in the database do not affect them. Covered
 * are abusers, their intakes, abuser alerts tied to participants, the current/all filters and the
 * answers for an unknown ID.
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
    /// <summary>
    /// The "Service" collection gives this class the shared ServiceFixture, and xUnit runs the
    /// tests of one collection one at a time, so these tests do not run alongside the backup and
    /// client tests.
    /// </summary>
    [Collection("Service")]
    public class AbusersTests
    {
        private readonly ServiceFixture service;

        public AbusersTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// The first name gets eight hex characters of a new GUID, so each abuser is distinct. The
        /// tests pass -1 as the "no tribe" case. IsNew true makes SaveAbuser insert; the edit test
        /// clears it to update.
        /// </summary>
        private Abuser NewAbuser(int tribeID)
        {
            return new Abuser
            {
                FirstName = "Abe" + Guid.NewGuid().ToString("N").Substring(0, 8), MI = "Q", LastName = "Abuser",
                Sex = "M", DOB = new DateTime(1980, 4, 5), EthnicityID = 2, TribeID = tribeID, IsNew = true
            };
        }

        /// <summary>
        /// Assert.True carries saved.Message, so a failed save reports the service's own reason;
        /// the returned ID is the key later reads use.
        /// </summary>
        private int Save(Abuser abuser)
        {
            SaveResult saved = service.Client.SaveAbuser(abuser, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        /// <summary>
        /// A null exitDate leaves the intake open, which is what GetAbusers(false) selects on. Only
        /// WIC, AHCCCS, AbusePhysical and AbusedAsChild are set true; every other flag keeps its
        /// default false, and the read-back test checks that exact pattern.
        /// </summary>
        private AbuserIntake NewIntake(int abuserID, DateTime? exitDate)
        {
            return new AbuserIntake
            {
                AbuserID = abuserID, ProgramID = 3, VictimRelationshipID = 2, SubstanceAbuseID = 2, SubstanceTreatmentID = 1,
                CounselingStatusID = 1, CounselingResultID = 2, EntryDate = new DateTime(2023, 1, 10), ExitDate = exitDate,
                WIC = true, AHCCCS = true, Income = 1200, AbusePhysical = true, AbusedAsChild = true, IsNew = true
            };
        }

        private int Save(AbuserIntake intake)
        {
            SaveResult saved = service.Client.SaveAbuserIntake(intake, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        /// <summary>
        /// With withOpenIntake, an intake dated today with no bed assignments is saved. That is
        /// what makes the participant's alerts count as current in
        /// CurrentAbuserAlertsAreThoseOfParticipantsWithAnOpenIntake.
        /// </summary>
        private int NewParticipant(bool withOpenIntake)
        {
            Participant participant = new Participant
            {
                FirstName = "Vic" + Guid.NewGuid().ToString("N").Substring(0, 8), MI = "", LastName = "Victim", Sex = "F",
                DOB = new DateTime(1985, 2, 3), OptionalIdentifier = "", SSN = "", ReturnIssue = "", EthnicityID = 2,
                TribeID = -1, ReturnStatusID = 3, IsNew = true
            };
            SaveResult saved = service.Client.SaveParticipant(participant, service.Arg);
            Assert.True(saved.OK, saved.Message);
            if (withOpenIntake)
            {
                Intake intake = new Intake { ParticipantID = saved.ID, ShelterID = -1, IntakeTypeID = 1, EntryDate = DateTime.Today };
                SaveResult intakeSaved = service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg);
                Assert.True(intakeSaved.OK, intakeSaved.Message);
            }
            return saved.ID;
        }

        /// <summary>
        /// Every field is fixed except FirstName, so the read-back can compare one expected array
        /// for both alerts. image may be null to test an alert without a picture.
        /// </summary>
        private AbuserAlert NewAlert(int participantID, byte[] image)
        {
            return new AbuserAlert
            {
                ParticipantID = participantID, FirstName = "Al" + Guid.NewGuid().ToString("N").Substring(0, 8), MI = "B",
                LastName = "Alert", AbuserRelationshipID = 2, Address = "1 Main St", City = "Springfield", State = "AZ",
                Zip = "85001", Sex = "M", Height = "6'1\"", Weight = "200", EyeColor = "Brown", FacialHair = "Beard",
                HairColor = "Black", HairLength = "Short", SkinTone = "Fair", Marks = "Scar on left arm", EthnicityID = 101,
                Vehicle = "Pickup", VehicleLicense = "ABC123", VehicleColor = "Red", IsArmed = true, Image = image, IsNew = true
            };
        }

        private int Save(AbuserAlert alert)
        {
            SaveResult saved = service.Client.SaveAbuserAlert(alert, service.Arg);
            Assert.True(saved.OK, saved.Message);
            return saved.ID;
        }

        /// <summary>
        /// Both sides are packed into object arrays, so one Assert.Equal shows every differing
        /// field at once. IDs and audit fields are left out because the service sets them.
        /// </summary>
        private static void AssertSame(Abuser expected, Abuser actual)
        {
            Assert.Equal(new object[] { expected.FirstName, expected.MI, expected.LastName, expected.Sex, expected.DOB, expected.EthnicityID, expected.TribeID },
                         new object[] { actual.FirstName, actual.MI, actual.LastName, actual.Sex, actual.DOB, actual.EthnicityID, actual.TribeID });
        }

        [Fact]
        public void SavedAbusersComeBackFromGetAbuserAndGetAbuserData()
        {
            // One abuser has tribe 2 and one has -1, so both the set and the unset tribe paths are
            // read back.
            Abuser withTribe = NewAbuser(2);
            Abuser withoutTribe = NewAbuser(-1);
            int withTribeID = Save(withTribe);
            int withoutTribeID = Save(withoutTribe);
            Assert.NotEqual(withTribeID, withoutTribeID);

            foreach (var saved in new[] { Tuple.Create(withTribeID, withTribe), Tuple.Create(withoutTribeID, withoutTribe) })
            {
                Abuser abuser = service.Client.GetAbuser(saved.Item1, service.ConnectString);
                AssertSame(saved.Item2, abuser);
                Assert.Equal("sa", abuser.CreatedBy);
                Assert.Null(abuser.DeletedDate);

                // GetAbuserData returns the abuser plus a DataSet. The assert below pins both the
                // five table names and their order.
                Tuple<Abuser, DataSet> data = service.Client.GetAbuserData(saved.Item1, service.ConnectString);
                Assert.NotNull(data.Item2);
                AssertSame(saved.Item2, data.Item1);
                Assert.Equal(saved.Item1, data.Item1.AbuserID);
                Assert.Equal(new[] { "Abuser", "AbuserIntakes", "ServiceSessions", "Referrals", "Notes" },
                             data.Item2.Tables.Cast<DataTable>().Select(t => t.TableName));
            }
        }

        [Fact]
        public void AnEditChangesTheAbuser()
        {
            Abuser abuser = NewAbuser(2);
            abuser.AbuserID = Save(abuser);
            // A second abuser is saved so that, after the edit, the test can show that only the
            // edited row changed.
            Abuser other = NewAbuser(2);
            int otherID = Save(other);

            abuser.IsNew = false;
            abuser.LastName = "Edited";
            abuser.TribeID = 3;
            abuser.DOB = new DateTime(1975, 12, 31);
            SaveResult edited = service.Client.SaveAbuser(abuser, service.Arg);
            Assert.True(edited.OK, edited.Message);

            Abuser read = service.Client.GetAbuser(abuser.AbuserID, service.ConnectString);
            AssertSame(abuser, read);
            // The ModifiedDate returned by the save must equal the stored one, so the save result
            // reports the value it wrote.
            Assert.Equal(edited.ModifiedDate, read.ModifiedDate);
            AssertSame(other, service.Client.GetAbuser(otherID, service.ConnectString));
        }

        [Fact]
        public void GetAbusersListsAllAndCurrentOnesWithAnOpenIntake()
        {
            // There are three cases: an open intake (no exit date), an intake that was exited, and
            // no intake. Only the first should be current.
            int open = Save(NewAbuser(-1));
            int exited = Save(NewAbuser(-1));
            int none = Save(NewAbuser(-1));
            Save(NewIntake(open, null));
            Save(NewIntake(exited, new DateTime(2023, 3, 1)));

            List<int> all = IDs(service.Client.GetAbusers(true, service.ConnectString), "AbuserID");
            List<int> current = IDs(service.Client.GetAbusers(false, service.ConnectString), "AbuserID");
            // Assert.Subset checks that the three new IDs are all among the full list (true =
            // all), whatever else the list holds.
            Assert.Subset(new HashSet<int>(all), new HashSet<int> { open, exited, none });
            Assert.Contains(open, current);
            Assert.DoesNotContain(exited, current);
            Assert.DoesNotContain(none, current);
        }

        [Fact]
        public void SavedAbuserIntakeComesBackAndAnEditChangesIt()
        {
            int abuserID = Save(NewAbuser(-1));
            AbuserIntake intake = NewIntake(abuserID, null);
            intake.AbuserIntakeID = Save(intake);

            AbuserIntake read = service.Client.GetAbuserIntake(intake.AbuserIntakeID, service.ConnectString);
            // Ten scalar fields are read back in one array; ExitDate must stay null and Income
            // must stay 1200.
            Assert.Equal(new object[] { abuserID, 3, 2, 2, 1, 1, 2, new DateTime(2023, 1, 10), null, 1200 },
                         new object[] { read.AbuserID, read.ProgramID, read.VictimRelationshipID, read.SubstanceAbuseID, read.SubstanceTreatmentID,
                                        read.CounselingStatusID, read.CounselingResultID, read.EntryDate, read.ExitDate, read.Income });
            // The fourteen flags are listed in order; true appears only where NewIntake set them,
            // so a swapped column shows as a mismatch.
            Assert.Equal(new[] { false, true, false, false, false, false, true, false, true, false, false, false, true, false },
                         new[] { read.TANF, read.WIC, read.SSI, read.SSDI, read.FoodStamps, read.LowIncomeHousing, read.AHCCCS, read.CashAssistance,
                                 read.AbusePhysical, read.AbuseSexual, read.AbuseVerbalPsychological, read.AbuseEconomic, read.AbusedAsChild, read.AbuseWitness });
            Assert.Contains(intake.AbuserIntakeID, IDs(service.Client.GetAbuserData(abuserID, service.ConnectString).Item2.Tables["AbuserIntakes"], "AbuserIntakeID"));

            // The edit sets an exit date, clears the nullable Income to null and turns TANF on, so
            // both a null write and a flag change go through the update.
            intake.ExitDate = new DateTime(2023, 6, 30);
            intake.Income = null;
            intake.TANF = true;
            SaveResult edited = service.Client.SaveAbuserIntake(intake, service.Arg);
            Assert.True(edited.OK, edited.Message);
            read = service.Client.GetAbuserIntake(intake.AbuserIntakeID, service.ConnectString);
            Assert.Equal(new DateTime(2023, 6, 30), read.ExitDate);
            Assert.Null(read.Income);
            Assert.True(read.TANF);
            Assert.Equal(edited.ModifiedDate, read.ModifiedDate);
        }

        [Fact]
        public void SavedAbuserAlertsComeBackAndAnEditChangesOne()
        {
            int participantID = NewParticipant(false);
            // Two alerts for one participant: one with a four-byte image and one without, so both
            // the stored and the null picture are read back.
            AbuserAlert withImage = NewAlert(participantID, new byte[] { 1, 2, 3, 250 });
            AbuserAlert withoutImage = NewAlert(participantID, null);
            withImage.AlertID = Save(withImage);
            withoutImage.AlertID = Save(withoutImage);

            foreach (AbuserAlert saved in new[] { withImage, withoutImage })
            {
                AbuserAlert read = service.Client.GetAbuserAlert(saved.AlertID, service.ConnectString);
                Assert.Equal(new object[] { participantID, saved.FirstName, "B", "Alert", 2, "1 Main St", "Springfield", "AZ", "85001", "M", "6'1\"", "200",
                                            "Brown", "Beard", "Black", "Short", "Fair", "Scar on left arm", 101, "Pickup", "ABC123", "Red", true, "sa" },
                             new object[] { read.ParticipantID, read.FirstName, read.MI, read.LastName, read.AbuserRelationshipID, read.Address, read.City,
                                            read.State, read.Zip, read.Sex, read.Height, read.Weight, read.EyeColor, read.FacialHair, read.HairColor,
                                            read.HairLength, read.SkinTone, read.Marks, read.EthnicityID, read.Vehicle, read.VehicleLicense,
                                            read.VehicleColor, read.IsArmed, read.CreatedBy });
                // The image must come back byte for byte, and null must come back as null.
                Assert.Equal(saved.Image, read.Image);
            }

            withImage.IsNew = false;
            // Setting Image to null in an edit must remove the stored image, as the read below
            // checks.
            withImage.Image = null;
            withImage.IsArmed = false;
            withImage.Marks = "None";
            SaveResult edited = service.Client.SaveAbuserAlert(withImage, service.Arg);
            Assert.True(edited.OK, edited.Message);
            // An edit returns the existing AlertID as its ID, not a new one.
            Assert.Equal(withImage.AlertID, edited.ID);
            AbuserAlert changed = service.Client.GetAbuserAlert(withImage.AlertID, service.ConnectString);
            Assert.Null(changed.Image);
            Assert.False(changed.IsArmed);
            Assert.Equal("None", changed.Marks);
            // The other alert keeps its Marks, so the update touched only one row.
            Assert.Equal("Scar on left arm", service.Client.GetAbuserAlert(withoutImage.AlertID, service.ConnectString).Marks);
        }

        [Fact]
        public void CurrentAbuserAlertsAreThoseOfParticipantsWithAnOpenIntake()
        {
            int current = Save(NewAlert(NewParticipant(true), null));
            int notCurrent = Save(NewAlert(NewParticipant(false), null));

            // The flag here works the other way from GetAbusers: false lists all alerts and true
            // lists only current ones.
            List<int> all = IDs(service.Client.GetAbuserAlerts(false, service.ConnectString), "AlertID");
            List<int> currentOnly = IDs(service.Client.GetAbuserAlerts(true, service.ConnectString), "AlertID");
            Assert.Contains(current, all);
            Assert.Contains(notCurrent, all);
            Assert.Contains(current, currentOnly);
            Assert.DoesNotContain(notCurrent, currentOnly);
        }

        [Fact]
        public void UnknownIDsAnswerAsTheCodeSays()
        {
            // 987654 stands for an ID with no row. GetAbuser, GetAbuserIntake and GetAbuserAlert
            // answer null. GetAbuserData instead returns a tuple whose DataSet is null but whose
            // Abuser is an empty object with a null FirstName, so callers must test Item2 and not
            // Item1.
            Assert.Null(service.Client.GetAbuser(987654, service.ConnectString));
            Tuple<Abuser, DataSet> data = service.Client.GetAbuserData(987654, service.ConnectString);
            Assert.Null(data.Item2);
            Assert.Null(data.Item1.FirstName);
            Assert.Null(service.Client.GetAbuserIntake(987654, service.ConnectString));
            Assert.Null(service.Client.GetAbuserAlert(987654, service.ConnectString));
        }
    }
}
