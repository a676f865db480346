/*
 * Integration tests that save campuses, shelters, rooms, beds, room-bed links, participants,
 * intakes and bed assignments through the shared service client, then read them back and check the
 * results. Each test builds its own rows with the private helpers, so tests do not depend on each
 * other's data. Each helper saves an object marked IsNew and writes the returned ID back onto it
 * so later steps can refer to the new row. Saves pass service.Arg and reads pass
 * service.ConnectString. The checks cover single gets, the collection tuple, free and taken beds
 * by date, and the DataSet tables.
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
    /// xUnit supplies the ServiceFixture through the constructor, and test classes in the same
    /// collection do not run in parallel with each other.
    /// </summary>
    [Collection("Service")]
    public class SheltersTests
    {
        private readonly ServiceFixture service;

        public SheltersTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Callers pass -1 for a shelter that is not under a campus they created, and the first
        /// test expects that -1 to be stored and read back unchanged.
        /// </summary>
        private Shelter NewShelter(int campusID)
        {
            Shelter shelter = new Shelter { CampusID = campusID, ShelterName = Unique("Shelter"), HousingTypeID = 1, ShelterTypeID = 2, Residential = true, IsCurrent = true, IsNew = true };
            // The ID is copied back so rooms, beds and asserts can point at this shelter.
            shelter.ShelterID = Saved(service.Client.SaveShelter(shelter, service.Arg));
            return shelter;
        }

        private Room NewRoom(int shelterID)
        {
            Room room = new Room { ShelterID = shelterID, RoomNumber = Unique("R"), ServiceStart = new DateTime(2020, 1, 1), IsNew = true };
            room.RoomID = Saved(service.Client.SaveRoom(room, service.Arg));
            return room;
        }

        private Bed NewBed(int shelterID)
        {
            Bed bed = new Bed { ShelterID = shelterID, Description = Unique("Bed"), ServiceStart = new DateTime(2020, 1, 1), IsNew = true };
            bed.BedID = Saved(service.Client.SaveBed(bed, service.Arg));
            return bed;
        }

        /// <summary>
        /// Returns only the new assignment ID, because the tests need just the ID for later gets.
        /// </summary>
        private int NewRoomBedAssignment(int roomID, int bedID, DateTime dateAssigned)
        {
            RoomBedAssignment assignment = new RoomBedAssignment { RoomID = roomID, BedID = bedID, DateAssigned = dateAssigned, IsNew = true };
            // The first argument is the existing assignment to close, and null means there is none
            // to close, so this call only inserts.
            return Saved(service.Client.SaveRoomBedAssignments(null, assignment, service.Arg));
        }

        /// <summary>
        /// An intake needs a saved participant, so the participant is written first and its ID
        /// feeds the intake. The empty bed list saves the intake without a bed, which lets tests
        /// add bed assignments as a separate step.
        /// </summary>
        private int NewIntake(int shelterID, DateTime entryDate, string lastName)
        {
            Participant participant = new Participant { FirstName = "Bea", MI = "", LastName = lastName, Sex = "F", DOB = new DateTime(1990, 2, 3), EthnicityID = 2, TribeID = 1, OptionalIdentifier = "", SSN = "", ReturnStatusID = 3, ReturnIssue = "", IsNew = true };
            int participantID = Saved(service.Client.SaveParticipant(participant, service.Arg));
            Intake intake = new Intake { ParticipantID = participantID, ShelterID = shelterID, IntakeTypeID = 1, EntryDate = entryDate };
            return Saved(service.Client.SaveNewIntake(intake, new List<BedAssignment>(), service.Arg));
        }

        /// <summary>
        /// Matches by BedID because fetched beds are new objects and would never be reference-equal
        /// to the test's own bed.
        /// </summary>
        private static bool HasBed(IEnumerable<Bed> beds, Bed bed)
        {
            return beds.Any(b => b.BedID == bed.BedID);
        }

        private static bool HasRow(DataTable table, string column, int value)
        {
            // Convert.ToInt32 accepts whatever integer type the column holds, but it throws on a
            // DBNull cell rather than skipping it.
            return table.Rows.Cast<DataRow>().Any(r => Convert.ToInt32(r[column]) == value);
        }

        /// <summary>
        /// The room goes on the campus shelter and the bed on the shelter without a campus. Joined
        /// ShelterName values are checked against two different shelters, so a lookup that picked
        /// the wrong shelter would fail.
        /// </summary>
        [Fact]
        public void CampusSheltersRoomsAndBedsComeBackFromTheirGetsAndTheCollections()
        {
            Campus campus = new Campus { CampusName = Unique("Campus"), IsCurrent = true, IsNew = true };
            campus.CampusID = Saved(service.Client.SaveCampus(campus, service.Arg));
            Shelter first = NewShelter(campus.CampusID);
            Shelter second = NewShelter(-1);
            Room room = NewRoom(first.ShelterID);
            Bed bed = NewBed(second.ShelterID);

            Shelter shelter = service.Client.GetShelter(first.ShelterID, service.ConnectString);
            Assert.Equal(first.ShelterName, shelter.ShelterName);
            Assert.Equal(campus.CampusID, shelter.CampusID);
            Assert.True(shelter.Residential && shelter.IsCurrent);
            Assert.Equal(-1, service.Client.GetShelter(second.ShelterID, service.ConnectString).CampusID);

            Room gotRoom = service.Client.GetRoom(room.RoomID, service.ConnectString);
            Assert.Equal(room.RoomNumber, gotRoom.RoomNumber);
            Assert.Equal(first.ShelterName, gotRoom.ShelterName);
            Assert.Null(gotRoom.ServiceEnd);
            Bed gotBed = service.Client.GetBed(bed.BedID, service.ConnectString);
            Assert.Equal(bed.Description, gotBed.Description);
            Assert.Equal(second.ShelterName, gotBed.ShelterName);
            Assert.Equal(new DateTime(2020, 1, 1), gotBed.ServiceStart);

            // Item1 to Item4 hold campuses, shelters, rooms and beds. The move test reads room-bed
            // assignments from Item5.
            var collections = service.Client.GetShelterCollections(service.ConnectString);
            Assert.Contains(collections.Item1, c => c.CampusID == campus.CampusID && c.CampusName == campus.CampusName);
            // RelatedRecords is expected true for the first shelter, which has a room attached.
            Assert.Contains(collections.Item2, s => s.ShelterID == first.ShelterID && s.CampusID == campus.CampusID && s.RelatedRecords);
            Assert.Contains(collections.Item2, s => s.ShelterID == second.ShelterID && s.CampusID == -1);
            Assert.Contains(collections.Item3, r => r.RoomID == room.RoomID && r.ShelterName == first.ShelterName);
            Assert.Contains(collections.Item4, b => b.BedID == bed.BedID && b.ShelterName == second.ShelterName);
        }

        /// <summary>
        /// Covers the full life of a room-bed link: create it, move the bed to another room, then
        /// end the link with no successor.
        /// </summary>
        [Fact]
        public void RoomBedAssignmentsComeBackAndAMoveEndsTheCurrentOne()
        {
            Shelter shelter = NewShelter(-1);
            Room first = NewRoom(shelter.ShelterID);
            Room second = NewRoom(shelter.ShelterID);
            Bed bed = NewBed(shelter.ShelterID);
            int firstID = NewRoomBedAssignment(first.RoomID, bed.BedID, new DateTime(2021, 3, 1));

            RoomBedAssignment current = service.Client.GetRoomBedAssignment(firstID, service.ConnectString);
            Assert.Equal(first.RoomID, current.RoomID);
            Assert.Equal(bed.BedID, current.BedID);
            Assert.Equal(new DateTime(2021, 3, 1), current.DateAssigned);
            Assert.Null(current.DateMoved);

            // The ID is set on the fetched object before it goes back to the service as the record
            // to close.
            current.RoomBedAssignmentID = firstID;
            current.DateMoved = new DateTime(2021, 6, 1);
            RoomBedAssignment moved = new RoomBedAssignment { RoomID = second.RoomID, BedID = bed.BedID, DateAssigned = new DateTime(2021, 6, 1), IsNew = true };
            // One call both stamps DateMoved on the current link and inserts the new link. The
            // returned ID belongs to the inserted row.
            int secondID = Saved(service.Client.SaveRoomBedAssignments(current, moved, service.Arg));

            Assert.Equal(new DateTime(2021, 6, 1), service.Client.GetRoomBedAssignment(firstID, service.ConnectString).DateMoved);
            Assert.Equal(second.RoomID, service.Client.GetRoomBedAssignment(secondID, service.ConnectString).RoomID);
            List<RoomBedAssignment> assignments = service.Client.GetShelterCollections(service.ConnectString).Item5;
            Assert.Contains(assignments, a => a.RoomBedAssignmentID == secondID && a.RoomNumber == second.RoomNumber && a.ShelterID == shelter.ShelterID);
            // An ID that matches no row returns null, not an empty object.
            Assert.Null(service.Client.GetRoomBedAssignment(-5, service.ConnectString));

            RoomBedAssignment ended = service.Client.GetRoomBedAssignment(secondID, service.ConnectString);
            ended.RoomBedAssignmentID = secondID;
            ended.DateMoved = new DateTime(2021, 9, 1);
            // Passing null as the new link ends the current one without creating a replacement.
            Saved(service.Client.SaveRoomBedAssignments(ended, null, service.Arg));
            Assert.Equal(new DateTime(2021, 9, 1), service.Client.GetRoomBedAssignment(secondID, service.ConnectString).DateMoved);
        }

        /// <summary>
        /// Setting IsNew to false makes each save update the existing row. Here the room can move
        /// to another shelter because no client has used it, unlike the last test.
        /// </summary>
        [Fact]
        public void EditsChangeTheRecordsAndUnknownIDsAnswerNull()
        {
            Shelter shelter = NewShelter(-1);
            Shelter other = NewShelter(-1);
            Room room = NewRoom(shelter.ShelterID);
            room.IsNew = false;
            room.RoomNumber = Unique("Edited");
            room.ShelterID = other.ShelterID;
            room.ServiceEnd = new DateTime(2022, 12, 31);
            Assert.True(service.Client.SaveRoom(room, service.Arg).OK);
            Room edited = service.Client.GetRoom(room.RoomID, service.ConnectString);
            Assert.Equal(room.RoomNumber, edited.RoomNumber);
            // ShelterName follows the new ShelterID, which shows the read joins on the stored
            // shelter rather than keeping the old name.
            Assert.Equal(other.ShelterName, edited.ShelterName);
            Assert.Equal(new DateTime(2022, 12, 31), edited.ServiceEnd);

            shelter.IsNew = false;
            shelter.ShelterName = Unique("Renamed");
            shelter.IsCurrent = false;
            Assert.True(service.Client.SaveShelter(shelter, service.Arg).OK);
            Shelter renamed = service.Client.GetShelter(shelter.ShelterID, service.ConnectString);
            Assert.Equal(shelter.ShelterName, renamed.ShelterName);
            Assert.False(renamed.IsCurrent);

            Assert.Null(service.Client.GetShelter(-5, service.ConnectString));
            Assert.Null(service.Client.GetRoom(-5, service.ConnectString));
            Assert.Null(service.Client.GetBed(-5, service.ConnectString));
        }

        /// <summary>
        /// The bed is linked to the room long before the intake. The bed assignment starts on the
        /// intake's entry day.
        /// </summary>
        [Fact]
        public void AnAssignedBedIsTakenFromItsDateOnAndListedWithItsOccupant()
        {
            Shelter shelter = NewShelter(-1);
            Room room = NewRoom(shelter.ShelterID);
            Bed bed = NewBed(shelter.ShelterID);
            NewRoomBedAssignment(room.RoomID, bed.BedID, new DateTime(2020, 1, 1));
            string lastName = Unique("Sleeper");
            int intakeID = NewIntake(shelter.ShelterID, new DateTime(2023, 5, 10), lastName);
            BedAssignment assignment = new BedAssignment { IntakeID = intakeID, ClientTypeID = 1, BedID = bed.BedID, DateIn = new DateTime(2023, 5, 10), IsNew = true };
            Assert.True(service.Client.SaveBedAssignments(new List<BedAssignment> { assignment }, service.Arg).OK);

            // Item1 holds taken beds with their RoomID and Item2 holds free beds. On the entry day
            // the bed is already taken, so the DateIn day counts as occupied.
            var onTheDay = service.Client.GetShelterBeds(new DateTime(2023, 5, 10), shelter.ShelterID, service.ConnectString);
            Assert.Contains(onTheDay.Item1, b => b.BedID == bed.BedID && b.RoomID == room.RoomID);
            Assert.False(HasBed(onTheDay.Item2, bed));
            // One day earlier the same bed is free and not taken.
            var dayBefore = service.Client.GetShelterBeds(new DateTime(2023, 5, 9), shelter.ShelterID, service.ConnectString);
            Assert.True(HasBed(dayBefore.Item2, bed));
            Assert.False(HasBed(dayBefore.Item1, bed));

            // Two days after entry, the bed appears in the Beds table and the occupant's last name
            // in the Assignments table.
            DataSet data = service.Client.GetBedAssignmentData(true, new DateTime(2023, 5, 12), service.ConnectString);
            Assert.True(HasRow(data.Tables["Beds"], "BedID", bed.BedID));
            Assert.Contains(data.Tables["Assignments"].Rows.Cast<DataRow>(), r => Convert.ToInt32(r["BedID"]) == bed.BedID && (string)r["LastName"] == lastName);
            // The second DataSet links the bed to its room in Beds and the intake to the bed in
            // Occupants.
            DataSet current = service.Client.GetCurrentBedsAndAssignments(new DateTime(2023, 5, 12), service.ConnectString);
            Assert.Contains(current.Tables["Beds"].Rows.Cast<DataRow>(), r => Convert.ToInt32(r["BedID"]) == bed.BedID && Convert.ToInt32(r["RoomID"]) == room.RoomID);
            Assert.Contains(current.Tables["Occupants"].Rows.Cast<DataRow>(), r => Convert.ToInt32(r["IntakeID"]) == intakeID && Convert.ToInt32(r["BedID"]) == bed.BedID);
        }

        /// <summary>
        /// Checks that a checkout frees the bed, then that a bed or room with client history cannot
        /// move to another shelter.
        /// </summary>
        [Fact]
        public void ACheckedOutBedIsFreeAgainAndBedsOrRoomsUsedByClientsKeepTheirShelter()
        {
            Shelter shelter = NewShelter(-1);
            Shelter other = NewShelter(-1);
            Room room = NewRoom(shelter.ShelterID);
            Bed bed = NewBed(shelter.ShelterID);
            NewRoomBedAssignment(room.RoomID, bed.BedID, new DateTime(2020, 1, 1));
            int intakeID = NewIntake(shelter.ShelterID, new DateTime(2023, 7, 1), Unique("Leaver"));
            BedAssignment assignment = new BedAssignment { IntakeID = intakeID, ClientTypeID = 1, BedID = bed.BedID, DateIn = new DateTime(2023, 7, 1), IsNew = true };
            Assert.True(service.Client.SaveBedAssignments(new List<BedAssignment> { assignment }, service.Arg).OK);
            // Saving the same assignment again with IsNew false and a DateOut records the
            // checkout.
            assignment.IsNew = false;
            assignment.DateOut = new DateTime(2023, 7, 5);
            Assert.True(service.Client.SaveBedAssignments(new List<BedAssignment> { assignment }, service.Arg).OK);

            // The day before DateOut the bed is still taken. On the DateOut day it is free, so
            // checkout frees the bed that same day.
            Assert.True(HasBed(service.Client.GetShelterBeds(new DateTime(2023, 7, 4), shelter.ShelterID, service.ConnectString).Item1, bed));
            Assert.True(HasBed(service.Client.GetShelterBeds(new DateTime(2023, 7, 5), shelter.ShelterID, service.ConnectString).Item2, bed));
            // A day after checkout, the intake no longer appears among the assignments returned
            // with the false flag.
            Assert.False(HasRow(service.Client.GetBedAssignmentData(false, new DateTime(2023, 7, 6), service.ConnectString).Tables["Assignments"], "IntakeID", intakeID));

            bed.IsNew = false;
            bed.ShelterID = other.ShelterID;
            // Moving a used bed is refused, and the result reports OK as false with ID -1.
            SaveResult movedBed = service.Client.SaveBed(bed, service.Arg);
            Assert.False(movedBed.OK);
            Assert.Equal(-1, movedBed.ID);
            room.IsNew = false;
            room.ShelterID = other.ShelterID;
            SaveResult movedRoom = service.Client.SaveRoom(room, service.Arg);
            Assert.False(movedRoom.OK);
            // The room refusal is checked by the start of its message only, so any text after that
            // prefix can change.
            Assert.StartsWith("This room has been previously used by clients", movedRoom.Message);
            // Both refused saves leave the bed and room on their original shelter.
            Assert.Equal(shelter.ShelterID, service.Client.GetBed(bed.BedID, service.ConnectString).ShelterID);
            Assert.Equal(shelter.ShelterID, service.Client.GetRoom(room.RoomID, service.ConnectString).ShelterID);
        }
    }
}
