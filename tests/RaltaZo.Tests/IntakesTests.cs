/*
 * Integration tests that drive the service client through intake, phase, task, call, child and bed
 * workflows, then read the stored records back to check what was persisted. Each test builds its
 * own rows through the NewParticipant, NewIntake and NewCall helpers, saving with service.Arg and
 * reading with service.ConnectString. Returned DataTables are searched with Row by a specific ID,
 * never by row count, because the fixture and the data behind it are shared across the "Service"
 * collection. Most checks follow one pattern: save, read back, change, save again, then read back
 * again.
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
    /// xUnit runs the classes in a named collection one after another and gives them the same
    /// collection fixture instance, which arrives through the constructor.
    /// </summary>
    [Collection("Service")]
    public class IntakesTests
    {
        /// <summary>
        /// Gives every test its client, save argument, wrong-password argument and connect string.
        /// </summary>
        private readonly ServiceFixture service;

        public IntakesTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Converts each cell with Convert.ToInt32, so the match works whatever numeric type the
        /// column holds. SingleOrDefault returns null when no row matches, which the tests use to
        /// assert absence, and it throws if two rows share the value. For example, Row(intakes,
        /// "IntakeID", 42) returns the single row whose IntakeID is 42.
        /// </summary>
        private static DataRow Row(DataTable table, string column, int value)
        {
            return table.Rows.Cast<DataRow>().SingleOrDefault(r => Convert.ToInt32(r[column]) == value);
        }

        /// <summary>
        /// Saves a participant whose fields are all fixed except the last name and returns the ID
        /// that Saved yields. Callers pass a name built with Unique so they can find the
        /// participant's rows again.
        /// </summary>
        private int NewParticipant(string lastName)
        {
            Participant participant = new Participant { FirstName = "Ida", MI = "K", LastName = lastName, Sex = "F", DOB = new DateTime(1988, 6, 7), EthnicityID = 2, TribeID = 1, OptionalIdentifier = "", SSN = "", ReturnStatusID = 3, ReturnIssue = "", IsNew = true };
            return Saved(service.Client.SaveParticipant(participant, service.Arg));
        }

        /// <summary>
        /// Saves an intake with no beds. Each child ID becomes a ChildIntake that shares the
        /// intake's entry date. The method then returns a fresh copy read through GetIntake, not
        /// the local object.
        /// </summary>
        private Intake NewIntake(int participantID, int shelterID, int intakeTypeID, DateTime entryDate, params int[] childIDs)
        {
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = shelterID, IntakeTypeID = intakeTypeID, EntryDate = entryDate, IsNew = true };
            foreach (int childID in childIDs)
                intake.ChildIntakes.Add(new ChildIntake(childID) { EntryDate = entryDate, IsNew = true });
            int intakeID = Saved(service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg));
            // The copy read back carries what the service filled in, such as the attached
            // IntakePhases, the IntakeTasks and each ChildIntakeID. Later tests depend on those
            // values.
            return service.Client.GetIntake(intakeID, service.ConnectString).Item1;
        }

        /// <summary>
        /// Builds an unsaved call with fixed contact details and two children. Only the date, last
        /// name and shelter request vary, so the list and unlink queries can be steered by date and
        /// by ShelterRequested.
        /// </summary>
        private Call NewCall(DateTime callDate, string lastName, bool shelterRequested)
        {
            return new Call(callDate, 1, false)
            {
                IsNew = true, Sex = "F", FirstName = "Cora", MI = "", LastName = lastName, ContactType = 0, CallTypeID = 1,
                CallSubjectID = 3, ReferralSourceID = 2, LocationID = 1, NumberChildren = 2, Note = "needs a bed", Initials = "SA",
                ShelterRequested = shelterRequested, RequestOutcomeID = 1, ReasonDeniedID = -1
            };
        }

        [Fact]
        public void NewIntakeAndItsEditComeBackWithTheParticipantAndInItsLists()
        {
            string lastName = Unique("Intake");
            int participantID = NewParticipant(lastName);
            Intake intake = NewIntake(participantID, 1, 1, new DateTime(2031, 3, 4));
            // A nonzero IntakeID shows the save returned an ID and that GetIntake found the row
            // under it.
            Assert.NotEqual(0, intake.IntakeID);

            Tuple<Intake, Participant> got = service.Client.GetIntake(intake.IntakeID, service.ConnectString);
            Assert.Equal(participantID, got.Item2.ParticipantID);
            Assert.Equal(lastName, got.Item2.LastName);
            Assert.Equal(participantID, got.Item1.ParticipantID);
            Assert.Equal(new DateTime(2031, 3, 4), got.Item1.EntryDate);
            Assert.Equal(1, got.Item1.ShelterID);
            // A lookup that was never set comes back as -1 and an unset room comes back as an
            // empty string. Neither comes back as null.
            Assert.Equal(-1, got.Item1.LanguageID);
            Assert.Null(got.Item1.ExitDate);
            Assert.Equal("", got.Item1.Room);

            intake.LanguageID = 2;
            intake.MaritalStatusID = 2;
            intake.AbuserRelationshipID = 2;
            intake.IsHighRisk = true;
            intake.City = "Springfield";
            intake.IncomeEntry = 1200;
            intake.ExitDate = new DateTime(2031, 4, 1);
            intake.IntakeStaff.Add(7, "Advocate");
            intake.VictimTypeID.Add(3);
            intake.VictimTypeID.Add(5);
            // RetainedOnExit is left null on purpose, to check that null survives the round trip
            // instead of turning into false.
            intake.Pets.Add(new Pet { PetTypeID = 1, Name = "Rex", Breed = "Collie", IsVaccinated = true, RetainedOnExit = null });
            SaveResult edit = service.Client.SaveIntake(intake, service.Arg);
            Assert.True(edit.OK, edit.Message);
            // An edit answers with the intake's existing ID rather than a new one.
            Assert.Equal(intake.IntakeID, edit.ID);

            Intake edited = service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1;
            Assert.Equal(2, edited.LanguageID);
            Assert.Equal(2, edited.MaritalStatusID);
            Assert.True(edited.IsHighRisk);
            Assert.Equal("Springfield", edited.City);
            Assert.Equal(1200, edited.IncomeEntry);
            Assert.Equal(new DateTime(2031, 4, 1), edited.ExitDate);
            Assert.Equal("sa", edited.ModifiedBy);
            Assert.Equal("Advocate", edited.IntakeStaff[7]);
            // Both sides are sorted before comparison, so the order in which the service returns
            // victim types does not matter.
            Assert.Equal(new[] { 3, 5 }, edited.VictimTypeID.OrderBy(v => v));
            Pet pet = Assert.Single(edited.Pets);
            Assert.Equal("Rex", pet.Name);
            // The service fills PetType with a display name looked up from PetTypeID 1.
            Assert.Equal("Dog", pet.PetType);
            Assert.Null(pet.RetainedOnExit);

            DataTable intakes = service.Client.GetClientIntakes(participantID, ClientType.Participant, service.ConnectString);
            Assert.NotNull(Row(intakes, "IntakeID", intake.IntakeID));

            // The origin data reflects the edited values. CountyID was never set, so it keeps the
            // -1 default.
            Intake origin = service.Client.GetOriginIntakeData(intake.IntakeID, service.ConnectString);
            Assert.Equal(2, origin.LanguageID);
            Assert.Equal(2, origin.AbuserRelationshipID);
            Assert.Equal(-1, origin.CountyID);
            Assert.Equal("Springfield", origin.City);
            Assert.Equal(new[] { 3, 5 }, origin.VictimTypeID.OrderBy(v => v));
        }

        [Fact]
        public void PhasesAndTasksSavedAreListedAndAttachedToTheIntake()
        {
            // The phase and task are tied to intake type 3, so they must exist before the type-3
            // intake below is created in order to be attached to it.
            Phase phase = new Phase { PhaseName = Unique("Phase"), Sequence = 1, IntakeTypeID = 3, ProjectedLength = 30, IsCurrent = true, IsNew = true };
            phase.PhaseID = Saved(service.Client.SavePhase(phase, service.Arg));
            Task task = new Task { TaskName = Unique("Task"), IntakeTypeID = 3, DaysToComplete = 10, IsCurrent = true, IsNew = true };
            task.TaskID = Saved(service.Client.SaveTask(task, service.Arg));
            Assert.Equal(phase.PhaseName, Row(service.Client.GetPhases(service.ConnectString), "PhaseID", phase.PhaseID)["PhaseName"]);
            Assert.Equal(task.TaskName, Row(service.Client.GetTasks(service.ConnectString), "TaskID", task.TaskID)["TaskName"]);

            DateTime entry = new DateTime(2032, 5, 6);
            Intake intake = NewIntake(NewParticipant(Unique("Phases")), 1, 3, entry);
            IntakeTask due = intake.IntakeTasks.Single(t => t.TaskID == task.TaskID);
            // The due date is the entry date plus the task's DaysToComplete: entry plus 10 days.
            Assert.Equal(entry.AddDays(10), due.DueDate);
            Assert.Null(due.CompletedDate);
            // An attached phase has no begin date until an IntakePhase row starts it.
            Assert.Null(intake.IntakePhases.Single(p => p.PhaseID == phase.PhaseID).BeginDate);

            IntakePhase started = new IntakePhase { IntakeID = intake.IntakeID, PhaseID = phase.PhaseID, BeginDate = entry, ProjectedEnd = entry.AddDays(30), IsNew = true };
            // SaveIntakePhase and SaveIntakeTask take the connect string, not service.Arg as
            // SavePhase and SaveTask do.
            Assert.True(service.Client.SaveIntakePhase(started, service.ConnectString).OK);
            IntakeTask done = new IntakeTask { IntakeID = intake.IntakeID, TaskID = task.TaskID, CompletedDate = entry.AddDays(3), IsNew = true };
            Assert.True(service.Client.SaveIntakeTask(done, service.ConnectString).OK);

            DataSet status = service.Client.GetIntakeTasksAndPhases(service.ConnectString);
            // These direct (int) casts expect the IntakeID, PhaseID and TaskID columns to hold
            // int. Any other numeric type would throw InvalidCastException, which Row avoids by
            // using Convert.
            DataRow phaseRow = status.Tables["ParticipantPhases"].Rows.Cast<DataRow>().Single(r => (int)r["IntakeID"] == intake.IntakeID && (int)r["PhaseID"] == phase.PhaseID);
            Assert.Equal(entry, phaseRow["BeginDate"]);
            DataRow taskRow = status.Tables["ParticipantTasks"].Rows.Cast<DataRow>().Single(r => (int)r["IntakeID"] == intake.IntakeID && (int)r["TaskID"] == task.TaskID);
            Assert.Equal(entry.AddDays(3), taskRow["CompletedDate"]);
            Assert.NotNull(Row(status.Tables["Phases"], "PhaseID", phase.PhaseID));
            Assert.NotNull(Row(status.Tables["Tasks"], "TaskID", task.TaskID));

            Intake got = service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1;
            // ProjectedEnd was set explicitly to entry plus 30 days. It matches the phase's
            // ProjectedLength of 30 but is not computed from it here.
            Assert.Equal(entry.AddDays(30), got.IntakePhases.Single(p => p.PhaseID == phase.PhaseID).ProjectedEnd);
            Assert.Equal(entry.AddDays(3), got.IntakeTasks.Single(t => t.TaskID == task.TaskID).CompletedDate);
        }

        [Fact]
        public void AnEditedPhaseChangesAndANonCurrentOneIsNotOfferedToNewIntakes()
        {
            Phase phase = new Phase { PhaseName = Unique("Phase"), Sequence = 2, IntakeTypeID = 2, ProjectedLength = 14, IsCurrent = true, IsNew = true };
            phase.PhaseID = Saved(service.Client.SavePhase(phase, service.Arg));
            int participantID = NewParticipant(Unique("Phased"));
            // While the phase is current, a new type-2 intake gets it attached.
            Assert.Contains(NewIntake(participantID, 1, 2, new DateTime(2039, 2, 1)).IntakePhases, p => p.PhaseID == phase.PhaseID);

            // Clearing IsNew makes SavePhase update the existing PhaseID instead of inserting
            // another phase.
            phase.IsNew = false;
            phase.IsCurrent = false;
            phase.PhaseName = Unique("Retired");
            SaveResult edit = service.Client.SavePhase(phase, service.Arg);
            Assert.True(edit.OK, edit.Message);
            DataRow row = Row(service.Client.GetPhases(service.ConnectString), "PhaseID", phase.PhaseID);
            Assert.Equal(phase.PhaseName, row["PhaseName"]);
            Assert.False((bool)row["IsCurrent"]);
            // Both intakes belong to the same participant, so the only difference between them is
            // the phase's IsCurrent flag.
            Assert.DoesNotContain(NewIntake(participantID, 1, 2, new DateTime(2039, 3, 1)).IntakePhases, p => p.PhaseID == phase.PhaseID);
        }

        [Fact]
        public void AnIntakeTaskCanBeMarkedNotCompletedAgain()
        {
            Task task = new Task { TaskName = Unique("Task"), IntakeTypeID = 2, DaysToComplete = 5, IsCurrent = true, IsNew = true };
            task.TaskID = Saved(service.Client.SaveTask(task, service.Arg));
            Intake intake = NewIntake(NewParticipant(Unique("Undone")), 1, 2, new DateTime(2039, 1, 1));
            IntakeTask it = intake.IntakeTasks.Single(t => t.TaskID == task.TaskID);
            // IntakeID is set explicitly on the task taken from the intake before it is saved.
            it.IntakeID = intake.IntakeID;
            it.CompletedDate = new DateTime(2039, 1, 2);
            Assert.True(service.Client.SaveIntakeTask(it, service.ConnectString).OK);

            // Saving a null CompletedDate must clear the stored date, not keep the earlier one.
            it.CompletedDate = null;
            SaveResult undone = service.Client.SaveIntakeTask(it, service.ConnectString);
            Assert.True(undone.OK, undone.Message);
            Assert.Null(service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1.IntakeTasks.Single(t => t.TaskID == task.TaskID).CompletedDate);
        }

        [Fact]
        public void CallsComeBackAreListedByDateAndOneIsMarkedNoShow()
        {
            string lastName = Unique("Caller");
            Call first = NewCall(new DateTime(2033, 7, 9, 14, 30, 0), lastName, true);
            // Two referral IDs and one service with a single staff member give known lists to
            // compare after the read.
            first.HotlineReferrals.AddRange(new[] { 2, 101 });
            first.CallServices.Add(new CallService { ProgramID = 1, ServiceID = 1, SessionHours = 0.5, NumberStaff = 1, StaffID = { 7 } });
            first.CallID = Saved(service.Client.SaveCall(first, service.Arg));
            // The second call is dated a day before the first, so ordering by date puts it first.
            // Its ContactType of 1 is the one the list reports as WalkIn.
            Call second = NewCall(new DateTime(2033, 7, 8, 9, 0, 0), lastName, false);
            second.ContactType = 1;
            second.CallID = Saved(service.Client.SaveCall(second, service.Arg));

            Call got = service.Client.GetCall(first.CallID, service.ConnectString);
            Assert.Equal(first.CallID, got.CallID);
            Assert.Equal(new DateTime(2033, 7, 9, 14, 30, 0), got.CallDate);
            Assert.Equal(lastName, got.LastName);
            Assert.Equal("needs a bed", got.Note);
            Assert.True(got.ShelterRequested);
            Assert.Equal(1, got.RequestOutcomeID);
            Assert.Equal(-1, got.ReasonDeniedID);
            // A call that was never linked reports IntakeID 0.
            Assert.Equal(0, got.IntakeID);
            Assert.Equal(new[] { 2, 101 }, got.HotlineReferrals.OrderBy(r => r));
            CallService given = Assert.Single(got.CallServices);
            Assert.Equal(0.5, given.SessionHours);
            Assert.Null(given.FocusID);
            Assert.Equal(new[] { 7 }, given.StaffID);
            // ServiceProvided is expected true for this call, which was saved with one
            // CallService.
            Assert.True(got.ServiceProvided);
            Call walkIn = service.Client.GetCall(second.CallID, service.ConnectString);
            Assert.Equal(1, walkIn.ContactType);
            Assert.False(walkIn.ShelterRequested);

            DataTable calls = service.Client.GetCallsAndWalkIns(new DateTime(2033, 7, 8), new DateTime(2033, 7, 9), true, service.ConnectString);
            List<int> ids = calls.Rows.Cast<DataRow>().Select(r => (int)r["CallID"]).ToList();
            // The >= 0 check matters: if the second call were missing, IndexOf would return -1,
            // and -1 is less than any index, so the order check alone would pass.
            Assert.True(ids.IndexOf(second.CallID) >= 0 && ids.IndexOf(second.CallID) < ids.IndexOf(first.CallID));
            Assert.True((bool)Row(calls, "CallID", second.CallID)["WalkIn"]);
            // The wider range includes the first call at 14:30 on its end day, so the end date
            // covers that whole day. A one-day range on the earlier date finds the walk-in but not
            // the later call.
            DataTable dayOne = service.Client.GetCallsAndWalkIns(new DateTime(2033, 7, 8), new DateTime(2033, 7, 8), true, service.ConnectString);
            Assert.NotNull(Row(dayOne, "CallID", second.CallID));
            Assert.Null(Row(dayOne, "CallID", first.CallID));

            // ChangeCallToNoShow changes only the call it names. The other call's NoShow stays
            // false.
            Assert.True(service.Client.ChangeCallToNoShow(first.CallID, service.Arg).OK);
            calls = service.Client.GetCallsAndWalkIns(new DateTime(2033, 7, 8), new DateTime(2033, 7, 9), true, service.ConnectString);
            Assert.True((bool)Row(calls, "CallID", first.CallID)["NoShow"]);
            Assert.False((bool)Row(calls, "CallID", second.CallID)["NoShow"]);
        }

        [Fact]
        public void UnlinkedCallAndIntakeAreListedUntilLinked()
        {
            DateTime day = new DateTime(2034, 2, 3);
            // The shelter is requested, so the call is a candidate for the unlinked list on that
            // day.
            Call call = NewCall(day.AddHours(10), Unique("Unlinked"), true);
            call.CallID = Saved(service.Client.SaveCall(call, service.Arg));
            Intake intake = NewIntake(NewParticipant(Unique("Unlinked")), 1, 1, day);

            Assert.NotNull(Row(service.Client.GetUnlinkedCalls(day, day, service.ConnectString), "CallID", call.CallID));
            Assert.NotNull(Row(service.Client.GetUnlinkedIntakes(day, day, service.ConnectString), "IntakeID", intake.IntakeID));
            // GetUnlinkedIntakesAndCalls takes two date ranges and returns "Calls" and "Intakes"
            // tables. All four dates here are the same day.
            DataSet both = service.Client.GetUnlinkedIntakesAndCalls(day, day, day, day, service.ConnectString);
            Assert.NotNull(Row(both.Tables["Calls"], "CallID", call.CallID));
            Assert.NotNull(Row(both.Tables["Intakes"], "IntakeID", intake.IntakeID));

            // Linking removes the call and the intake from all three unlinked queries and records
            // the link on both records.
            Assert.True(service.Client.LinkIntakeToCall(call.CallID, intake.IntakeID, service.Arg).OK);
            Assert.Null(Row(service.Client.GetUnlinkedCalls(day, day, service.ConnectString), "CallID", call.CallID));
            Assert.Null(Row(service.Client.GetUnlinkedIntakes(day, day, service.ConnectString), "IntakeID", intake.IntakeID));
            both = service.Client.GetUnlinkedIntakesAndCalls(day, day, day, day, service.ConnectString);
            Assert.Null(Row(both.Tables["Calls"], "CallID", call.CallID));
            Assert.Null(Row(both.Tables["Intakes"], "IntakeID", intake.IntakeID));
            Assert.Equal(intake.IntakeID, service.Client.GetCall(call.CallID, service.ConnectString).IntakeID);
            Intake linked = service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1;
            Assert.Equal(call.CallID, linked.IntakeCall.CallID);
            Assert.Equal(day.AddHours(10), linked.IntakeCall.CallDate);
            // WalkIn is false because NewCall uses ContactType 0.
            Assert.False(linked.IntakeCall.WalkIn);
        }

        [Fact]
        public void HotlineListsHoldServicesProgramsAndFocuses()
        {
            Focus focus = new Focus { FocusName = Unique("Focus"), IsCurrent = true, IsNew = true };
            focus.FocusID = Saved(service.Client.SaveFocus(focus, service.Arg));

            DataSet lists = service.Client.GetHotlineLists(service.ConnectString);
            // The tables are compared in order, so the dataset must hold exactly Services,
            // Programs and Focuses in that sequence.
            Assert.Equal(new[] { "Services", "Programs", "Focuses" }, lists.Tables.Cast<DataTable>().Select(t => t.TableName));
            // The focus name is read from a column named "Focus", not "FocusName".
            Assert.Equal(focus.FocusName, Row(lists.Tables["Focuses"], "FocusID", focus.FocusID)["Focus"]);
            Assert.Contains("ServiceName", lists.Tables["Services"].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Contains("ProgramName", lists.Tables["Programs"].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.NotEmpty(lists.Tables["Services"].Rows);
            Assert.NotEmpty(lists.Tables["Programs"].Rows);
        }

        [Fact]
        public void SavingAnIntakeReplacesItsListsAndLinksOrUnlinksItsOrigin()
        {
            int participantID = NewParticipant(Unique("Continued"));
            Intake origin = NewIntake(participantID, 1, 1, new DateTime(2035, 1, 2));
            // The second intake, at shelter 2, is marked as a continuation of the first, at
            // shelter 1.
            Intake intake = NewIntake(participantID, 2, 1, new DateTime(2035, 2, 3));
            intake.IntakeStaff.Add(7, "Advocate");
            intake.Pets.Add(new Pet { PetTypeID = 2, Name = "Tom", Breed = "" });
            intake.IsContinuation = true;
            intake.OriginIntakeID = origin.IntakeID;
            Assert.True(service.Client.SaveIntake(intake, service.Arg).OK);

            Intake got = service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1;
            Assert.Equal(origin.IntakeID, got.OriginIntakeID);
            // The origin's shelter name and entry date are filled in on read from the origin
            // intake ID.
            Assert.Equal("Main Shelter", got.OriginShelter);
            Assert.Equal(new DateTime(2035, 1, 2), got.OriginEntryDate);

            got.IntakeStaff.Clear();
            got.IntakeStaff.Add(8, "Case manager");
            got.Pets.Clear();
            got.IsContinuation = false;
            // SaveIntake replaces the staff and pet lists with what the object holds, so cleared
            // entries are deleted. got still carries OriginIntakeID, so turning IsContinuation off
            // is what clears the stored origin.
            Assert.True(service.Client.SaveIntake(got, service.Arg).OK);
            Intake again = service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1;
            Assert.Equal(new[] { 8 }, again.IntakeStaff.Keys);
            Assert.Empty(again.Pets);
            Assert.Null(again.OriginIntakeID);
            Assert.False(again.IsContinuation);
        }

        [Fact]
        public void ChildIntakesAreMadeWithTheIntakeAndSavedWithTheirAbsences()
        {
            int participantID = NewParticipant(Unique("Mother"));
            // The child is created under the participant's ID, which puts it in the participant's
            // Children list.
            Child child = new Child(participantID) { FirstName = "Kid", MI = "", LastName = Unique("Child"), Sex = "M", DOB = new DateTime(2015, 1, 1), EthnicityID = 2, TribeID = 1, IsNew = true };
            child.ChildID = Saved(service.Client.SaveChild(child, service.Arg));
            DateTime entry = new DateTime(2036, 3, 4);
            // Passing the child's ID makes NewIntake add one ChildIntake at the same entry date.
            Intake intake = NewIntake(participantID, 1, 1, entry, child.ChildID);

            ChildIntake childIntake = Assert.Single(intake.ChildIntakes);
            Assert.Equal(child.ChildID, childIntake.ChildID);
            Assert.Equal(entry, childIntake.EntryDate);
            Assert.Contains(service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item2.Children, c => c.ChildID == child.ChildID);
            // For a child, the row's "IntakeID" column holds the ChildIntakeID, not the parent
            // intake's ID.
            DataRow listed = Row(service.Client.GetClientIntakes(child.ChildID, ClientType.Child, service.ConnectString), "IntakeID", childIntake.ChildIntakeID);
            Assert.Equal("Main Shelter", listed["ShelterName"]);

            // IsChanged is set so that saving the parent intake also updates this child intake and
            // its absences.
            childIntake.IsChanged = true;
            childIntake.ExitDate = entry.AddDays(20);
            childIntake.WIC = true;
            childIntake.ChildAbsences.Add(new ChildAbsence { DateOut = entry.AddDays(5), DateReturn = entry.AddDays(7) });
            Assert.True(service.Client.SaveIntake(intake, service.Arg).OK);

            // The same ChildIntakeID comes back, so the save updated the child intake instead of
            // adding a second one.
            ChildIntake saved = Assert.Single(service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1.ChildIntakes);
            Assert.Equal(childIntake.ChildIntakeID, saved.ChildIntakeID);
            Assert.Equal(entry.AddDays(20), saved.ExitDate);
            Assert.True(saved.WIC);
            ChildAbsence absence = Assert.Single(saved.ChildAbsences);
            Assert.Equal(entry.AddDays(5), absence.DateOut);
            Assert.Equal(entry.AddDays(7), absence.DateReturn);
        }

        [Fact]
        public void BedsGivenWithANewIntakeShowAsTheRoomAndBedOfMotherAndChild()
        {
            int participantID = NewParticipant(Unique("Bedded"));
            Child child = new Child(participantID) { FirstName = "Kid", MI = "", LastName = Unique("Child"), Sex = "F", DOB = new DateTime(2016, 1, 1), EthnicityID = 2, TribeID = 1, IsNew = true };
            child.ChildID = Saved(service.Client.SaveChild(child, service.Arg));
            // The room and beds start service before the intake date so they are in service when
            // the intake is saved.
            Room room = new Room { ShelterID = 1, RoomNumber = Unique("R"), ServiceStart = new DateTime(2020, 1, 1), IsNew = true };
            room.RoomID = Saved(service.Client.SaveRoom(room, service.Arg));
            Bed bed = new Bed { ShelterID = 1, Description = Unique("Bed"), ServiceStart = new DateTime(2020, 1, 1), IsNew = true };
            bed.BedID = Saved(service.Client.SaveBed(bed, service.Arg));
            Bed crib = new Bed { ShelterID = 1, Description = Unique("Crib"), IsCrib = true, ServiceStart = new DateTime(2020, 1, 1), IsNew = true };
            crib.BedID = Saved(service.Client.SaveBed(crib, service.Arg));
            // Only the adult bed is assigned to the room. The crib has no room, which the last
            // check relies on.
            Saved(service.Client.SaveRoomBedAssignments(null, new RoomBedAssignment { RoomID = room.RoomID, BedID = bed.BedID, DateAssigned = new DateTime(2020, 1, 1), IsNew = true }, service.Arg));

            Intake intake = new Intake { ParticipantID = participantID, ShelterID = 1, IntakeTypeID = 1, EntryDate = new DateTime(2040, 1, 2), IsNew = true };
            // This child intake has no EntryDate, unlike those NewIntake builds.
            intake.ChildIntakes.Add(new ChildIntake(child.ChildID) { IsNew = true });
            // ClientTypeID 1 marks the participant and 2 marks the child. Each assignment ties
            // that client to a bed ID.
            List<BedAssignment> beds = new List<BedAssignment>
            {
                new BedAssignment { ClientID = participantID, ClientTypeID = 1, BedID = bed.BedID },
                new BedAssignment { ClientID = child.ChildID, ClientTypeID = 2, BedID = crib.BedID }
            };
            int intakeID = Saved(service.Client.SaveNewIntake(intake, beds, service.Arg));

            Intake got = service.Client.GetIntake(intakeID, service.ConnectString).Item1;
            Assert.Equal(bed.Description, got.Bed);
            Assert.Equal(room.RoomNumber, got.Room);
            ChildIntake childIntake = Assert.Single(got.ChildIntakes);
            Assert.Equal(crib.Description, childIntake.Bed);
            // The crib has no room assignment, so the child intake's Room reads as an empty
            // string.
            Assert.Equal("", childIntake.Room);
        }

        [Fact]
        public void EditingACallReplacesItsReferralsServicesAndShelterRequest()
        {
            Call call = NewCall(new DateTime(2037, 1, 1, 8, 0, 0), Unique("Edited"), true);
            call.HotlineReferrals.Add(2);
            call.CallServices.Add(new CallService { ProgramID = 1, ServiceID = 1, FocusID = 4, SessionHours = 1, NumberStaff = 1, StaffID = { 7 } });
            call.CallID = Saved(service.Client.SaveCall(call, service.Arg));

            // Clearing IsNew makes SaveCall update this call. The referrals and services are
            // replaced with new lists instead of being added to.
            call.IsNew = false;
            call.ShelterRequested = false;
            call.HotlineReferrals = new List<int> { 3 };
            call.CallServices = new List<CallService> { new CallService { ProgramID = 2, ServiceID = 2, SessionHours = 2, NumberStaff = 2, StaffID = { 8, 9 } } };
            // A NumberChildren of -1 is stored and read back as 0.
            call.NumberChildren = -1;
            Assert.Equal(call.CallID, Saved(service.Client.SaveCall(call, service.Arg)));

            Call got = service.Client.GetCall(call.CallID, service.ConnectString);
            Assert.False(got.ShelterRequested);
            Assert.Equal(0, got.NumberChildren);
            Assert.Equal(new[] { 3 }, got.HotlineReferrals);
            CallService only = Assert.Single(got.CallServices);
            Assert.Equal(2, only.ServiceID);
            Assert.Equal(new[] { 8, 9 }, only.StaffID.OrderBy(s => s));
            // With the shelter request now false, the call is left off the unlinked list for its
            // own day.
            Assert.Null(Row(service.Client.GetUnlinkedCalls(call.CallDate.Value, call.CallDate.Value, service.ConnectString), "CallID", call.CallID));
        }

        [Fact]
        public void CallWithAFailedLoginAnswersItsError()
        {
            // WrongPasswordArg makes the save fail. The result carries OK false and a message with
            // a fixed prefix, and no exception escapes to the caller.
            SaveResult call = service.Client.SaveCall(NewCall(new DateTime(2037, 2, 2, 8, 0, 0), Unique("Failed"), false), service.WrongPasswordArg);
            Assert.False(call.OK);
            Assert.StartsWith("Error saving call record.", call.Message);
        }

        [Fact]
        public void UnknownIDsAnswerEmptyRecordsOrNull()
        {
            // An unknown call ID yields an empty Call with CallID 0, not null.
            Call call = service.Client.GetCall(987654, service.ConnectString);
            Assert.Equal(0, call.CallID);
            // GetOriginIntakeData answers null for an unknown ID, while GetIntake answers a pair
            // of empty objects.
            Assert.Null(service.Client.GetOriginIntakeData(987654, service.ConnectString));
            Tuple<Intake, Participant> intake = service.Client.GetIntake(987654, service.ConnectString);
            Assert.Equal(0, intake.Item1.IntakeID);
            Assert.Equal(0, intake.Item2.ParticipantID);
        }

        [Fact]
        public void TurnedAwayAndNoShowCallsAreNotUnlinkedAndALinkReplacesTheIntakesEarlierOne()
        {
            DateTime day = new DateTime(2038, 5, 6);
            Call turnedAway = NewCall(day.AddHours(9), Unique("Away"), true);
            // A turned-away call and a call later marked no-show are both kept off the unlinked
            // list, even though they requested shelter.
            turnedAway.TurnAway = true;
            turnedAway.CallID = Saved(service.Client.SaveCall(turnedAway, service.Arg));
            Call noShow = NewCall(day.AddHours(10), Unique("NoShow"), true);
            noShow.CallID = Saved(service.Client.SaveCall(noShow, service.Arg));
            Call earlier = NewCall(day.AddHours(11), Unique("Earlier"), true);
            earlier.CallID = Saved(service.Client.SaveCall(earlier, service.Arg));
            Assert.True(service.Client.ChangeCallToNoShow(noShow.CallID, service.Arg).OK);

            DataTable unlinked = service.Client.GetUnlinkedCalls(day, day, service.ConnectString);
            Assert.Null(Row(unlinked, "CallID", turnedAway.CallID));
            Assert.Null(Row(unlinked, "CallID", noShow.CallID));
            Assert.NotNull(Row(unlinked, "CallID", earlier.CallID));

            Intake intake = NewIntake(NewParticipant(Unique("Relinked")), 1, 1, day);
            Assert.True(service.Client.LinkIntakeToCall(earlier.CallID, intake.IntakeID, service.Arg).OK);
            // Linking a second call to the same intake replaces its earlier link. The first call
            // goes back on the unlinked list, and the intake's IntakeCall now points to the
            // no-show call.
            Assert.True(service.Client.LinkIntakeToCall(noShow.CallID, intake.IntakeID, service.Arg).OK);
            Assert.NotNull(Row(service.Client.GetUnlinkedCalls(day, day, service.ConnectString), "CallID", earlier.CallID));
            Assert.Equal(noShow.CallID, service.Client.GetIntake(intake.IntakeID, service.ConnectString).Item1.IntakeCall.CallID);
        }
    }
}
