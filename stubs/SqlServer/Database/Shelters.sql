-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the shelters area - campuses, shelters, rooms, beds,
-- room-bed assignments, bed assignments of clients. Format: see the comment at the top of schema.sql.

CREATE PROCEDURE proc_GetShelter             -- @ShelterID
SELECT ISNULL(CampusID, -1) AS CampusID, ShelterName, IsLicensed, Active AS IsCurrent, ShelterTypeID, Residential,
       NonResidential, Hotline, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM Shelters WHERE ShelterID = @ShelterID;
GO

CREATE PROCEDURE proc_InsertShelter          -- @ShelterID out, @CampusID (-1 = none), @ShelterName, ..., @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Shelters (CampusID, ShelterName, HousingTypeID, IsLicensed, Active, ShelterTypeID, Residential, NonResidential,
       Hotline, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (NULLIF(@CampusID, -1), ISNULL(@ShelterName, ''), @HousingTypeID, @IsLicensed, @IsCurrent, @ShelterTypeID, @Residential,
       @NonResidential, @Hotline, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@ShelterID";
GO

CREATE PROCEDURE proc_UpdateShelter          -- @ShelterID, @CampusID (-1 = none), @ShelterName, ..., @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE Shelters SET CampusID = NULLIF(@CampusID, -1), ShelterName = ISNULL(@ShelterName, ''), HousingTypeID = @HousingTypeID,
       IsLicensed = @IsLicensed, Active = @IsCurrent, ShelterTypeID = @ShelterTypeID, Residential = @Residential,
       NonResidential = @NonResidential, Hotline = @Hotline, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE ShelterID = @ShelterID;
GO

CREATE PROCEDURE proc_InsertCampus           -- @CampusID out, @CampusName, @IsCurrent, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Campuses (CampusName, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (ISNULL(@CampusName, ''), @IsCurrent, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@CampusID";
GO

CREATE PROCEDURE proc_UpdateCampus           -- @CampusID, @CampusName, @IsCurrent, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE Campuses SET CampusName = ISNULL(@CampusName, ''), IsCurrent = @IsCurrent, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE CampusID = @CampusID;
GO

-- Campuses, Shelters (live), Rooms, Beds, Assignments (room-bed)
CREATE PROCEDURE proc_GetShelterCollections
SELECT CampusID, CampusName, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM Campuses ORDER BY CampusName;
SELECT s.ShelterID, s.CampusID, s.ShelterName, s.HousingTypeID, s.ShelterTypeID, s.Residential, s.NonResidential, s.Hotline,
       s.IsLicensed, s.Active AS IsCurrent,
       (EXISTS (SELECT 1 FROM Intakes WHERE ShelterID = s.ShelterID) OR EXISTS (SELECT 1 FROM Calls WHERE ShelterID = s.ShelterID)
        OR EXISTS (SELECT 1 FROM Rooms WHERE ShelterID = s.ShelterID) OR EXISTS (SELECT 1 FROM Beds WHERE ShelterID = s.ShelterID))
        AS "RelatedRecords:bit",
       s.CreatedBy, s.CreatedDate, s.ModifiedBy, s.ModifiedDate
  FROM Shelters s WHERE s.Deleted = 0 ORDER BY s.ShelterName;
SELECT r.RoomID, r.ShelterID, s.ShelterName, r.RoomNumber, r.ServiceStart, r.ServiceEnd, r.CreatedBy, r.CreatedDate,
       r.ModifiedBy, r.ModifiedDate
  FROM Rooms r JOIN Shelters s ON s.ShelterID = r.ShelterID ORDER BY s.ShelterName, r.RoomNumber;
SELECT b.BedID, b.ShelterID, s.ShelterName, b.Description, b.IsCrib, b.ServiceStart, b.ServiceEnd, b.CreatedBy, b.CreatedDate,
       b.ModifiedBy, b.ModifiedDate
  FROM Beds b JOIN Shelters s ON s.ShelterID = b.ShelterID ORDER BY s.ShelterName, b.Description;
SELECT a.BedID, a.RoomID, r.ShelterID, a.CreatedBy, a.CreatedDate, a.DateAssigned, a.DateMoved, a.ModifiedBy, a.ModifiedDate,
       a.RoomBedAssignmentID, r.RoomNumber
  FROM RoomBedAssignments a JOIN Rooms r ON r.RoomID = a.RoomID ORDER BY a.BedID, a.DateAssigned;
GO

CREATE PROCEDURE proc_GetRoom                -- @RoomID
SELECT r.ShelterID, s.ShelterName, r.RoomNumber, r.ServiceStart, r.ServiceEnd, r.ModifiedBy, r.ModifiedDate, r.CreatedBy, r.CreatedDate
  FROM Rooms r JOIN Shelters s ON s.ShelterID = r.ShelterID WHERE r.RoomID = @RoomID;
GO

CREATE PROCEDURE proc_InsertRoom             -- @RoomID out, @ShelterID, @RoomNumber, @ServiceStart, @ServiceEnd, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Rooms (ShelterID, RoomNumber, ServiceStart, ServiceEnd, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ShelterID, ISNULL(@RoomNumber, ''), @ServiceStart, @ServiceEnd, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@RoomID";
GO

-- A room whose beds held clients while in it keeps its shelter: nothing changes and @RoomID comes back -1.
CREATE PROCEDURE proc_UpdateRoom             -- @RoomID in/out, @ShelterID, @RoomNumber, @ServiceStart, @ServiceEnd, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
SELECT -1 AS "@RoomID" FROM Rooms r
 WHERE r.RoomID = @RoomID AND r.ShelterID <> @ShelterID
   AND EXISTS (SELECT 1 FROM RoomBedAssignments a JOIN IntakeBeds ib ON ib.BedID = a.BedID
                WHERE a.RoomID = r.RoomID AND ib.DateIn >= a.DateAssigned AND (a.DateMoved IS NULL OR ib.DateIn < a.DateMoved));
UPDATE Rooms SET ShelterID = @ShelterID, RoomNumber = ISNULL(@RoomNumber, ''), ServiceStart = @ServiceStart, ServiceEnd = @ServiceEnd,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE RoomID = @RoomID;
GO

CREATE PROCEDURE proc_GetBed                 -- @BedID
SELECT b.CreatedBy, b.CreatedDate, b.ModifiedBy, b.ModifiedDate, b.ServiceEnd, b.ServiceStart, b.ShelterID, s.ShelterName, b.Description
  FROM Beds b JOIN Shelters s ON s.ShelterID = b.ShelterID WHERE b.BedID = @BedID;
GO

CREATE PROCEDURE proc_InsertBed              -- @BedID out, @ShelterID, @Description, @IsCrib, @ServiceStart, @ServiceEnd, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Beds (ShelterID, Description, IsCrib, ServiceStart, ServiceEnd, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ShelterID, ISNULL(@Description, ''), @IsCrib, @ServiceStart, @ServiceEnd, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@BedID";
GO

-- A bed that held clients keeps its shelter: nothing changes and @BedID comes back -1.
CREATE PROCEDURE proc_UpdateBed              -- @BedID in/out, @ShelterID, @Description, @IsCrib, @ServiceStart, @ServiceEnd, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
SELECT -1 AS "@BedID" FROM Beds b
 WHERE b.BedID = @BedID AND b.ShelterID <> @ShelterID AND EXISTS (SELECT 1 FROM IntakeBeds WHERE BedID = b.BedID);
UPDATE Beds SET ShelterID = @ShelterID, Description = ISNULL(@Description, ''), IsCrib = @IsCrib, ServiceStart = @ServiceStart,
       ServiceEnd = @ServiceEnd, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE BedID = @BedID;
GO

CREATE PROCEDURE proc_GetRoomBedAssignment   -- @RoomBedAssignmentID
SELECT BedID, RoomID, DateAssigned, DateMoved, ModifiedBy, ModifiedDate, CreatedBy, CreatedDate
  FROM RoomBedAssignments WHERE RoomBedAssignmentID = @RoomBedAssignmentID;
GO

-- The current assignment as edited (usually its DateMoved set); @BedID is the new assignment's bed and is not stored.
CREATE PROCEDURE proc_UpdateRoomBedAssignment  -- @RoomBedAssignmentID, @RoomID, @DateAssigned, @DateMoved, @BedID, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE RoomBedAssignments SET RoomID = @RoomID, DateAssigned = @DateAssigned, DateMoved = @DateMoved, ModifiedBy = @UserName,
       ModifiedDate = @GetDate
 WHERE RoomBedAssignmentID = @RoomBedAssignmentID;
GO

CREATE PROCEDURE proc_InsertRoomBedAssignment  -- @RoomBedAssignmentID out, @RoomID, @DateAssigned, @DateMoved, @BedID, @UserName, @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO RoomBedAssignments (RoomID, BedID, DateAssigned, DateMoved, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@RoomID, @BedID, @DateAssigned, @DateMoved, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@RoomBedAssignmentID";
GO

-- The shelter's beds in service on @AsOfDate: InRooms = taken by a client that day, Unassigned = free that day.
-- RoomID: the room the bed stands in that day, -1 if none.
CREATE PROCEDURE proc_GetShelterBeds         -- @AsOfDate, @ShelterID
SELECT b.BedID, b.Description, b.IsCrib, b.ServiceStart, b.ServiceEnd, b.CreatedBy, b.CreatedDate, b.ModifiedBy, b.ModifiedDate,
       ISNULL((SELECT a.RoomID FROM RoomBedAssignments a WHERE a.BedID = b.BedID AND date(a.DateAssigned) <= date(@AsOfDate)
                  AND (a.DateMoved IS NULL OR date(a.DateMoved) > date(@AsOfDate)) ORDER BY a.DateAssigned DESC LIMIT 1), -1) AS RoomID
  FROM Beds b
 WHERE b.ShelterID = @ShelterID AND date(b.ServiceStart) <= date(@AsOfDate) AND (b.ServiceEnd IS NULL OR date(b.ServiceEnd) > date(@AsOfDate))
   AND EXISTS (SELECT 1 FROM IntakeBeds ib WHERE ib.BedID = b.BedID AND date(ib.DateIn) <= date(@AsOfDate)
                  AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@AsOfDate)))
 ORDER BY b.Description;
SELECT b.BedID, b.Description, b.IsCrib, b.ServiceStart, b.ServiceEnd, b.CreatedBy, b.CreatedDate, b.ModifiedBy, b.ModifiedDate,
       ISNULL((SELECT a.RoomID FROM RoomBedAssignments a WHERE a.BedID = b.BedID AND date(a.DateAssigned) <= date(@AsOfDate)
                  AND (a.DateMoved IS NULL OR date(a.DateMoved) > date(@AsOfDate)) ORDER BY a.DateAssigned DESC LIMIT 1), -1) AS RoomID
  FROM Beds b
 WHERE b.ShelterID = @ShelterID AND date(b.ServiceStart) <= date(@AsOfDate) AND (b.ServiceEnd IS NULL OR date(b.ServiceEnd) > date(@AsOfDate))
   AND NOT EXISTS (SELECT 1 FROM IntakeBeds ib WHERE ib.BedID = b.BedID AND date(ib.DateIn) <= date(@AsOfDate)
                  AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@AsOfDate)))
 ORDER BY b.Description;
GO

-- @IntakeID is Intakes.IntakeID (ClientTypeID 1) or ChildIntakes.ChildIntakeID (2)
CREATE PROCEDURE proc_InsertIntakeBed        -- @IntakeID, @ClientTypeID, @BedID, @DateIn, @DateOut, @UserName
INSERT INTO IntakeBeds (IntakeID, ClientTypeID, BedID, DateIn, DateOut, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@IntakeID, @ClientTypeID, @BedID, @DateIn, @DateOut, @UserName, GETDATE(), @UserName, GETDATE());
GO

CREATE PROCEDURE proc_UpdateIntakeBed        -- @IntakeID, @ClientTypeID, @BedID, @DateIn, @DateOut, @UserName
UPDATE IntakeBeds SET BedID = @BedID, DateOut = @DateOut, ModifiedBy = @UserName, ModifiedDate = GETDATE()
 WHERE IntakeID = @IntakeID AND ClientTypeID = @ClientTypeID AND DateIn = @DateIn;
GO

CREATE PROCEDURE proc_GetAllBeds
SELECT b.BedID, b.ShelterID, s.ShelterName, b.Description, b.IsCrib, b.ServiceStart, b.ServiceEnd
  FROM Beds b JOIN Shelters s ON s.ShelterID = b.ShelterID ORDER BY s.ShelterName, b.Description;
GO

-- Who is in which bed on @AsOfDate (clients of live intakes)
CREATE PROCEDURE proc_GetBedAssignments      -- @AsOfDate
SELECT ib.IntakeID, ib.ClientTypeID, CASE ib.ClientTypeID WHEN 1 THEN i.ParticipantID ELSE ci.ChildID END AS ClientID,
       CASE ib.ClientTypeID WHEN 1 THEN p.FirstName ELSE c.FirstName END AS FirstName,
       CASE ib.ClientTypeID WHEN 1 THEN p.LastName ELSE c.LastName END AS LastName,
       ib.BedID, b.Description, b.ShelterID, ib.DateIn, ib.DateOut
  FROM IntakeBeds ib JOIN Beds b ON b.BedID = ib.BedID
  LEFT JOIN Intakes i ON ib.ClientTypeID = 1 AND i.IntakeID = ib.IntakeID LEFT JOIN Participants p ON p.ParticipantID = i.ParticipantID
  LEFT JOIN ChildIntakes ci ON ib.ClientTypeID = 2 AND ci.ChildIntakeID = ib.IntakeID LEFT JOIN Children c ON c.ChildID = ci.ChildID
 WHERE date(ib.DateIn) <= date(@AsOfDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@AsOfDate))
   AND ISNULL(i.Deleted, ci.Deleted) = 0
 ORDER BY b.Description;
GO

-- Beds in service on @EntryDate (with the room they stand in), and their occupants that day
CREATE PROCEDURE proc_GetCurrentBedsAndAssignments  -- @EntryDate
SELECT b.BedID, b.ShelterID, s.ShelterName, b.Description, b.IsCrib, b.ServiceStart, b.ServiceEnd,
       ISNULL(a.RoomID, -1) AS RoomID, r.RoomNumber
  FROM Beds b JOIN Shelters s ON s.ShelterID = b.ShelterID
  LEFT JOIN RoomBedAssignments a ON a.BedID = b.BedID AND date(a.DateAssigned) <= date(@EntryDate)
        AND (a.DateMoved IS NULL OR date(a.DateMoved) > date(@EntryDate))
  LEFT JOIN Rooms r ON r.RoomID = a.RoomID
 WHERE date(b.ServiceStart) <= date(@EntryDate) AND (b.ServiceEnd IS NULL OR date(b.ServiceEnd) > date(@EntryDate))
 ORDER BY s.ShelterName, b.Description;
EXEC proc_GetBedAssignments @AsOfDate = @EntryDate;
GO
