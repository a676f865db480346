-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the client services area - service sessions, programs, focuses,
-- services, service maps, tangible goods, referrals, notes, information releases, assessments, interventions,
-- goals, questions, surveys and questionnaires. Format: see the comment at the top of schema.sql.

-- ===== Service sessions =====
CREATE PROCEDURE proc_GetServiceSession       -- @SessionID; the session (+ trip, note), its staff, its clients, its goods
SELECT s.ServiceID, s.ProgramID, ISNULL(s.FocusID, -1) AS FocusID, s.SessionDate, s.SessionHours, s.NumberStaff,
       ISNULL(s.LocationID, -1) AS LocationID, s.ByPhone, s.CreatedBy, s.CreatedDate, s.ModifiedBy, s.ModifiedDate,
       t.PurposeID, t.Destination, t.OneWay, t.MilesOneWay, t.DestinationCountyID, t.VehicleID, n.Note, n.StartTime, n.EndTime
  FROM Sessions s LEFT JOIN Trips t ON t.SessionID = s.SessionID LEFT JOIN SessionNotes n ON n.SessionID = s.SessionID
 WHERE s.SessionID = @SessionID;
SELECT StaffID FROM StaffSessions WHERE SessionID = @SessionID;
SELECT cs.ClientID, cs.IntakeID, cs.ClientTypeID,
       CASE cs.ClientTypeID WHEN 1 THEN 'Participant' WHEN 2 THEN 'Child' WHEN 3 THEN 'Abuser' ELSE 'Community member' END AS Type,
       ISNULL(CASE cs.ClientTypeID
           WHEN 1 THEN (SELECT LastName || ', ' || FirstName FROM Participants WHERE ParticipantID = cs.ClientID)
           WHEN 2 THEN (SELECT LastName || ', ' || FirstName FROM Children WHERE ChildID = cs.ClientID)
           WHEN 3 THEN (SELECT LastName || ', ' || FirstName FROM Abusers WHERE AbuserID = cs.ClientID)
           ELSE (SELECT LastName || ', ' || FirstName FROM CommunityMembers WHERE MemberID = cs.ClientID) END, '') AS FullName
  FROM ClientSessions cs WHERE cs.SessionID = @SessionID AND cs.Deleted = 0 ORDER BY cs.ClientSessionID;
SELECT g.GoodType, tg.GoodTypeID, tg.Quantity FROM TangibleGoods tg JOIN TangibleGoodTypes g ON g.GoodTypeID = tg.GoodTypeID
 WHERE tg.SessionID = @SessionID ORDER BY g.GoodType;
GO

-- New (@IsNew = 1) or existing; an existing session's staff, clients, trip, note and goods are re-sent, so cleared here.
CREATE PROCEDURE proc_SaveServiceSession      -- @SessionID in/out, @IsNew, @ProgramID, @ServiceID, @FocusID, @SessionDate, @SessionHours, @NumberStaff, @LocationID, @ByPhone, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Sessions (ProgramID, ServiceID, FocusID, SessionDate, SessionHours, NumberStaff, LocationID, ByPhone,
                      CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ProgramID, @ServiceID, @FocusID, @SessionDate, @SessionHours, @NumberStaff, @LocationID, @ByPhone,
       @UserName, @GetDate, @UserName, @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@SessionID" WHERE @IsNew = 1;
UPDATE Sessions SET ProgramID = @ProgramID, ServiceID = @ServiceID, FocusID = @FocusID, SessionDate = @SessionDate,
       SessionHours = @SessionHours, NumberStaff = @NumberStaff, LocationID = @LocationID, ByPhone = @ByPhone,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM StaffSessions WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM ClientSessions WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM Trips WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM SessionNotes WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM TangibleGoods WHERE @IsNew = 0 AND SessionID = @SessionID;
GO

CREATE PROCEDURE proc_InsertStaffSession      -- @SessionID, @StaffID
INSERT OR REPLACE INTO StaffSessions (SessionID, StaffID) VALUES (@SessionID, @StaffID);
GO

CREATE PROCEDURE proc_InsertClientSession     -- @SessionID, @ClientID, @IntakeID, @ClientTypeID
INSERT INTO ClientSessions (SessionID, ClientID, ClientTypeID, IntakeID) VALUES (@SessionID, @ClientID, @ClientTypeID, ISNULL(@IntakeID, 0));
GO

CREATE PROCEDURE proc_InsertTrip              -- @SessionID, @PurposeID, @Destination, @OneWay, @MilesOneWay, @DestinationCountyID, @VehicleID
INSERT OR REPLACE INTO Trips (SessionID, PurposeID, Destination, OneWay, MilesOneWay, DestinationCountyID, VehicleID)
VALUES (@SessionID, @PurposeID, ISNULL(@Destination, ''), @OneWay, @MilesOneWay, @DestinationCountyID, @VehicleID);
GO

CREATE PROCEDURE proc_InsertSessionNote       -- @SessionID, @StartTime, @EndTime, @Note
INSERT OR REPLACE INTO SessionNotes (SessionID, Note, StartTime, EndTime)
VALUES (@SessionID, ISNULL(@Note, ''), ISNULL(@StartTime, ''), ISNULL(@EndTime, ''));
GO

CREATE PROCEDURE proc_InsertTangibleGoods     -- @SessionID, @GoodTypeID, @Quantity
INSERT OR REPLACE INTO TangibleGoods (SessionID, GoodTypeID, Quantity) VALUES (@SessionID, @GoodTypeID, @Quantity);
GO

-- One row per session and staff member (sessions' rows adjacent); the date is the session's or the last edit.
CREATE PROCEDURE proc_GetServiceSessions      -- @FromDate, @ToDate, @ByEditDate
SELECT s.SessionID, s.SessionDate, s.ServiceID, ISNULL(sv.ServiceName, '') AS ServiceName, s.ProgramID,
       ISNULL(p.ProgramName, '') AS ProgramName, ISNULL(s.FocusID, -1) AS FocusID, ISNULL(f.Focus, '') AS Focus,
       s.SessionHours, s.NumberStaff, s.ByPhone, ISNULL(s.LocationID, -1) AS LocationID,
       (SELECT COUNT(*) FROM ClientSessions cs WHERE cs.SessionID = s.SessionID AND cs.Deleted = 0) AS Clients,
       ISNULL(st.LastName || ', ' || st.FirstName, '') AS StaffName, s.ModifiedBy, s.ModifiedDate
  FROM Sessions s LEFT JOIN Services sv ON sv.ServiceID = s.ServiceID LEFT JOIN Programs p ON p.ProgramID = s.ProgramID
       LEFT JOIN Focus f ON f.FocusID = s.FocusID
       LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID LEFT JOIN Staff st ON st.StaffID = ss.StaffID
 WHERE s.Deleted = 0
   AND (CASE WHEN @ByEditDate = 1 THEN s.ModifiedDate ELSE s.SessionDate END) BETWEEN @FromDate AND @ToDate
 ORDER BY s.SessionDate, s.SessionID, StaffName;
GO

CREATE PROCEDURE proc_GetServicesProgramsFocusesGoods
SELECT ServiceID, ServiceName, Active, IsGroup, IsFamily, ByPhone, InPerson, DiscontinuedDate FROM Services ORDER BY ServiceName;
SELECT ProgramID, ProgramName, Active AS IsCurrent FROM Programs ORDER BY ProgramName;
SELECT FocusID, Focus, IsCurrent FROM Focus WHERE Deleted = 0 ORDER BY Focus;
SELECT GoodTypeID, GoodType, IsCurrent FROM TangibleGoodTypes ORDER BY GoodType;
GO

-- One row per session and staff member, sessions' rows adjacent; the caller folds the staff names from the last row
-- up, so they come in reverse order.
CREATE PROCEDURE proc_GetClientServiceSessions  -- @ClientID, @ClientTypeID
SELECT s.SessionID, cs.IntakeID, s.SessionDate, ISNULL(sv.ServiceName, '') AS ServiceName, ISNULL(p.ProgramName, '') AS ProgramName,
       ISNULL(f.Focus, '') AS Focus, s.SessionHours, s.NumberStaff, ISNULL(st.LastName || ', ' || st.FirstName, '') AS StaffName,
       s.ModifiedBy, s.ModifiedDate
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
       LEFT JOIN Services sv ON sv.ServiceID = s.ServiceID LEFT JOIN Programs p ON p.ProgramID = s.ProgramID
       LEFT JOIN Focus f ON f.FocusID = s.FocusID
       LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID LEFT JOIN Staff st ON st.StaffID = ss.StaffID
 WHERE cs.ClientID = @ClientID AND cs.ClientTypeID = @ClientTypeID AND cs.Deleted = 0 AND s.Deleted = 0
 ORDER BY s.SessionID, StaffName DESC;
GO

-- The sessions and referrals of one intake of a client of type @ClientType, one row per staff member (adjacent).
CREATE PROCEDURE proc_GetIntakeServicesAndReferrals  -- @IntakeID, @ClientType
SELECT s.SessionID, cs.ClientID, s.SessionDate, ISNULL(sv.ServiceName, '') AS ServiceName, ISNULL(p.ProgramName, '') AS ProgramName,
       s.SessionHours, s.NumberStaff, ISNULL(st.LastName || ', ' || st.FirstName, '') AS StaffName
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
       LEFT JOIN Services sv ON sv.ServiceID = s.ServiceID LEFT JOIN Programs p ON p.ProgramID = s.ProgramID
       LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID LEFT JOIN Staff st ON st.StaffID = ss.StaffID
 WHERE cs.IntakeID = @IntakeID AND cs.ClientTypeID = @ClientType AND cs.Deleted = 0 AND s.Deleted = 0
 ORDER BY s.SessionDate, s.SessionID, StaffName;
SELECT r.ReferralID, r.ClientID, r.ReferralDate, r.ReferralTypeID, ISNULL(x.Name, '') AS ReferralType, r.NumberReferrals, r.Agency,
       ISNULL(st.LastName || ', ' || st.FirstName, '') AS StaffName
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
       LEFT JOIN StaffReferrals sr ON sr.ReferralID = r.ReferralID LEFT JOIN Staff st ON st.StaffID = sr.StaffID
 WHERE r.IntakeID = @IntakeID AND r.ClientTypeID = @ClientType AND r.Deleted = 0
 ORDER BY r.ReferralDate, r.ReferralID, StaffName;
GO

-- ===== Programs, focuses, services, service maps, tangible goods =====
CREATE PROCEDURE proc_InsertProgram           -- @ProgramID out, @Program, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Programs (ProgramName, Active, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (ISNULL(@Program, ''), @IsCurrent, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@ProgramID";
GO

CREATE PROCEDURE proc_UpdateProgram           -- @ProgramID, @Program, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Programs SET ProgramName = ISNULL(@Program, ''), Active = @IsCurrent, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE ProgramID = @ProgramID;
DELETE FROM ProgramServices WHERE ProgramID = @ProgramID;
GO

CREATE PROCEDURE proc_InsertProgramService    -- @ProgramID, @ServiceID
INSERT OR REPLACE INTO ProgramServices (ProgramID, ServiceID) VALUES (@ProgramID, @ServiceID);
GO

-- The Program and Service lookups (as proc_GetLookupsNormal gives them) after SaveProgram / SaveService.
CREATE PROCEDURE proc_FillProgramLookup
SELECT ProgramID AS ID, ProgramName AS Name FROM Programs ORDER BY ProgramName;
GO

CREATE PROCEDURE proc_FillServiceLookup
SELECT ServiceID AS ID, ServiceName AS Name FROM Services ORDER BY ServiceName;
GO

CREATE PROCEDURE proc_InsertFocus             -- @FocusID out, @Focus, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Focus (Focus, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (ISNULL(@Focus, ''), @IsCurrent, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@FocusID";
GO

-- A focus's services are re-sent; the pairs a grantor service is mapped to stay (their ServiceFocusID is the map's key).
CREATE PROCEDURE proc_UpdateFocus             -- @FocusID, @Focus, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Focus SET Focus = ISNULL(@Focus, ''), IsCurrent = @IsCurrent, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE FocusID = @FocusID;
DELETE FROM ServiceFocus WHERE FocusID = @FocusID AND ServiceFocusID NOT IN (SELECT ServiceFocusID FROM ServiceMap);
GO

CREATE PROCEDURE proc_InsertFocusService      -- @FocusID, @ServiceID
INSERT INTO ServiceFocus (ServiceID, FocusID) SELECT @ServiceID, @FocusID
 WHERE NOT EXISTS (SELECT 1 FROM ServiceFocus WHERE ServiceID = @ServiceID AND FocusID = @FocusID);
GO

CREATE PROCEDURE proc_SaveService             -- @ServiceID in/out, @IsNew, @ServiceName, @IsGroup, @IsFamily, @ByPhone, @InPerson, @DiscontinuedDate, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Services (ServiceName, Active, IsGroup, IsFamily, ByPhone, InPerson, DiscontinuedDate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@ServiceName, ''), @DiscontinuedDate IS NULL, @IsGroup, @IsFamily, @ByPhone, @InPerson, @DiscontinuedDate,
       @UserName, @GetDate, @UserName, @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@ServiceID" WHERE @IsNew = 1;
UPDATE Services SET ServiceName = ISNULL(@ServiceName, ''), Active = @DiscontinuedDate IS NULL, IsGroup = @IsGroup,
       IsFamily = @IsFamily, ByPhone = @ByPhone, InPerson = @InPerson, DiscontinuedDate = @DiscontinuedDate,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND ServiceID = @ServiceID;
GO

-- A shelter service (ServiceFocusID) maps to one grantor service per grantor: @NewMap 0 when already mapped.
CREATE PROCEDURE proc_MapService              -- @ServiceFocusID, @GrantorServiceID, @GrantorID, @UserName; out @NewMap
SELECT NOT EXISTS (SELECT 1 FROM ServiceMap WHERE ServiceFocusID = @ServiceFocusID AND GrantorID = @GrantorID) AS "@NewMap";
INSERT INTO ServiceMap (ServiceFocusID, GrantorID, GrantorServiceID, CreatedBy, CreatedDate)
SELECT @ServiceFocusID, @GrantorID, @GrantorServiceID, @UserName, GETDATE() WHERE @NewMap = 1;
GO

CREATE PROCEDURE proc_UnmapService            -- @ServiceFocusID, @GrantorID
DELETE FROM ServiceMap WHERE ServiceFocusID = @ServiceFocusID AND GrantorID = @GrantorID;
GO

CREATE PROCEDURE proc_GetServicesLists        -- Services, Grantors, Programs, Focuses, GrantorServices, MappedServices, ProgramServices, ServiceFocus, ShelterServices
SELECT ServiceID, ServiceName, Active, IsGroup, IsFamily, ByPhone, InPerson, DiscontinuedDate FROM Services ORDER BY ServiceName;
SELECT GrantorID, Grantor FROM Grantors WHERE Deleted = 0 ORDER BY Grantor;
SELECT ProgramID, ProgramName, Active AS IsCurrent FROM Programs ORDER BY ProgramName;
SELECT FocusID, Focus, IsCurrent FROM Focus WHERE Deleted = 0 ORDER BY Focus;
SELECT GrantorServiceID, GrantorID, GrantorService, IsCurrent FROM GrantorServices WHERE Deleted = 0 ORDER BY GrantorID, GrantorService;
SELECT m.ServiceFocusID, m.GrantorID, m.GrantorServiceID, ISNULL(gs.GrantorService, '') AS GrantorService
  FROM ServiceMap m LEFT JOIN GrantorServices gs ON gs.GrantorServiceID = m.GrantorServiceID;
SELECT ProgramID, ServiceID FROM ProgramServices;
SELECT ServiceFocusID, ServiceID, FocusID FROM ServiceFocus;
SELECT sf.ServiceFocusID, sf.ServiceID, sv.ServiceName, sf.FocusID, f.Focus
  FROM ServiceFocus sf JOIN Services sv ON sv.ServiceID = sf.ServiceID JOIN Focus f ON f.FocusID = sf.FocusID
 WHERE f.Deleted = 0 ORDER BY sv.ServiceName, f.Focus;
GO

CREATE PROCEDURE proc_SaveTangibleGoodType    -- @GoodTypeID in/out, @IsNew, @GoodType, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO TangibleGoodTypes (GoodType, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@GoodType, ''), @IsCurrent, @UserName, @GetDate, @UserName, @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@GoodTypeID" WHERE @IsNew = 1;
UPDATE TangibleGoodTypes SET GoodType = ISNULL(@GoodType, ''), IsCurrent = @IsCurrent, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND GoodTypeID = @GoodTypeID;
GO

-- ===== Referrals =====
CREATE PROCEDURE proc_GetReferral             -- @ReferralID
SELECT ClientID, ClientTypeID, IntakeID, ReferralTypeID, ReferralDate, NumberReferrals, Agency, CreatedDate, CreatedBy,
       ModifiedBy, ModifiedDate, DeletedDate, DeletedBy
  FROM Referrals WHERE ReferralID = @ReferralID;
GO

CREATE PROCEDURE proc_GetStaffReferrals       -- @ReferralID
SELECT StaffID FROM StaffReferrals WHERE ReferralID = @ReferralID;
GO

CREATE PROCEDURE proc_InsertReferral          -- @ReferralID out, @ClientID, @ClientTypeID, @IntakeID, @ReferralTypeID, @ReferralDate, @NumberReferrals, @Agency, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Referrals (ClientID, ClientTypeID, IntakeID, ReferralTypeID, ReferralDate, NumberReferrals, Agency,
                       CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ClientID, @ClientTypeID, ISNULL(@IntakeID, 0), @ReferralTypeID, @ReferralDate, @NumberReferrals, ISNULL(@Agency, ''),
        @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@ReferralID";
GO

CREATE PROCEDURE proc_UpdateReferral          -- @ReferralID, same parameters; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Referrals SET ClientID = @ClientID, ClientTypeID = @ClientTypeID, IntakeID = ISNULL(@IntakeID, 0), ReferralTypeID = @ReferralTypeID,
       ReferralDate = @ReferralDate, NumberReferrals = @NumberReferrals, Agency = ISNULL(@Agency, ''),
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE ReferralID = @ReferralID;
DELETE FROM StaffReferrals WHERE ReferralID = @ReferralID;
GO

CREATE PROCEDURE proc_InsertStaffReferral     -- @ReferralID, @StaffID
INSERT OR REPLACE INTO StaffReferrals (ReferralID, StaffID) VALUES (@ReferralID, @StaffID);
GO

CREATE PROCEDURE proc_GetReferrals            -- @FromDate, @ToDate, @ByReferralDate (0: by last edit)
SELECT r.ReferralID, r.ClientID, r.ClientTypeID, r.IntakeID, r.ReferralDate, r.ReferralTypeID, ISNULL(x.Name, '') AS ReferralType,
       r.NumberReferrals, r.Agency,
       (SELECT group_concat(st.LastName || ', ' || st.FirstName, '; ') FROM StaffReferrals sr JOIN Staff st ON st.StaffID = sr.StaffID
         WHERE sr.ReferralID = r.ReferralID) AS StaffName,
       r.ModifiedBy, r.ModifiedDate
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
 WHERE r.Deleted = 0
   AND (CASE WHEN @ByReferralDate = 1 THEN r.ReferralDate ELSE r.ModifiedDate END) BETWEEN @FromDate AND @ToDate
 ORDER BY r.ReferralDate, r.ReferralID;
GO

-- One row per referral and staff member (StaffName NULL when none), a referral's rows adjacent, in reverse order
-- (the caller folds them from the last row up).
CREATE PROCEDURE proc_GetClientReferrals      -- @ClientID, @ClientTypeID
SELECT r.ReferralID, r.IntakeID, r.ReferralDate, r.ReferralTypeID, ISNULL(x.Name, '') AS ReferralType, r.NumberReferrals, r.Agency,
       st.LastName || ', ' || st.FirstName AS StaffName, r.ModifiedBy, r.ModifiedDate
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
       LEFT JOIN StaffReferrals sr ON sr.ReferralID = r.ReferralID LEFT JOIN Staff st ON st.StaffID = sr.StaffID
 WHERE r.ClientID = @ClientID AND r.ClientTypeID = @ClientTypeID AND r.Deleted = 0
 ORDER BY r.ReferralID, StaffName DESC;
GO

-- ===== Notes =====
CREATE PROCEDURE proc_GetNote                 -- @NoteID
SELECT ClientID, ClientTypeID, NoteText, NoteDate, Subject, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM Notes WHERE NoteID = @NoteID;
GO

CREATE PROCEDURE proc_InsertNote              -- @NoteID out, @ClientID, @ClientTypeID, @NoteDate, @Subject, @NoteText, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Notes (ClientID, ClientTypeID, NoteDate, Subject, NoteText, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ClientID, @ClientTypeID, @NoteDate, ISNULL(@Subject, ''), ISNULL(@NoteText, ''), @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@NoteID";
GO

CREATE PROCEDURE proc_UpdateNote              -- @NoteID, same parameters; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Notes SET ClientID = @ClientID, ClientTypeID = @ClientTypeID, NoteDate = @NoteDate, Subject = ISNULL(@Subject, ''),
       NoteText = ISNULL(@NoteText, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE NoteID = @NoteID;
GO

CREATE PROCEDURE proc_GetNotes                -- @ClientID, @ClientTypeID
SELECT NoteID, NoteDate, Subject, NoteText, ModifiedBy, ModifiedDate FROM Notes
 WHERE ClientID = @ClientID AND ClientTypeID = @ClientTypeID AND Deleted = 0 ORDER BY NoteDate DESC, NoteID DESC;
GO

-- A client's own notes and/or the notes of the service sessions the client took part in, dated in the period.
CREATE PROCEDURE proc_GetNotesIndividual      -- @ClientID, @ClientTypeID, @ClientNotes, @SessionNotes, @FromDate, @ToDate
SELECT 'Client note' AS NoteType, n.NoteID AS "RecordID:int", n.NoteDate AS "NoteDate:datetime", n.Subject, n.NoteText
  FROM Notes n
 WHERE @ClientNotes = 1 AND n.ClientID = @ClientID AND n.ClientTypeID = @ClientTypeID AND n.Deleted = 0
   AND n.NoteDate BETWEEN @FromDate AND @ToDate
UNION ALL
SELECT 'Session note', s.SessionID, s.SessionDate, ISNULL(sv.ServiceName, ''), sn.Note
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID JOIN SessionNotes sn ON sn.SessionID = s.SessionID
       LEFT JOIN Services sv ON sv.ServiceID = s.ServiceID
 WHERE @SessionNotes = 1 AND cs.ClientID = @ClientID AND cs.ClientTypeID = @ClientTypeID AND cs.Deleted = 0 AND s.Deleted = 0
   AND s.SessionDate BETWEEN @FromDate AND @ToDate
 ORDER BY 3;
GO

CREATE PROCEDURE proc_GetClientNotes          -- @FromDate, @ToDate, @ByNoteDate (0: by last edit)
SELECT NoteID, ClientID, ClientTypeID, NoteDate, Subject, NoteText, ModifiedBy, ModifiedDate FROM Notes
 WHERE Deleted = 0 AND (CASE WHEN @ByNoteDate = 1 THEN NoteDate ELSE ModifiedDate END) BETWEEN @FromDate AND @ToDate
 ORDER BY NoteDate, NoteID;
GO

-- ===== Information releases =====
-- One row per entity released to (a release without entities is not found).
CREATE PROCEDURE proc_GetInfoRelease          -- @ReleaseID
SELECT r.ReleaseTypeID, r.ParticipantID, r.FromDate, r.ToDate, r.CreatedBy, r.CreatedDate, r.ModifiedBy, r.ModifiedDate, e.EntityID
  FROM InfoReleases r JOIN ReleaseEntities e ON e.ReleaseID = r.ReleaseID
 WHERE r.ReleaseID = @ReleaseID ORDER BY e.EntityID;
GO

-- @ReleaseID 0: new (the new ID comes back); else the release's entities are re-sent, so cleared here.
CREATE PROCEDURE proc_SaveInfoRelease         -- @ReleaseID in/out, @UserName, @ParticipantID, @ReleaseTypeID, @FromDate, @ToDate; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE InfoReleases SET ParticipantID = @ParticipantID, ReleaseTypeID = @ReleaseTypeID, FromDate = @FromDate, ToDate = @ToDate,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE ReleaseID = @ReleaseID;
DELETE FROM ReleaseEntities WHERE ReleaseID = @ReleaseID;
INSERT INTO InfoReleases (ParticipantID, ReleaseTypeID, FromDate, ToDate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ParticipantID, @ReleaseTypeID, @FromDate, @ToDate, @UserName, @GetDate, @UserName, @GetDate WHERE @ReleaseID = 0;
SELECT last_insert_rowid() AS "@ReleaseID" WHERE @ReleaseID = 0;
GO

CREATE PROCEDURE proc_InsertReleaseEntity     -- @ReleaseID, @EntityID
INSERT OR REPLACE INTO ReleaseEntities (ReleaseID, EntityID) VALUES (@ReleaseID, @EntityID);
GO

-- By event date: releases in force some time in the period; else by last edit.
CREATE PROCEDURE proc_GetInfoReleases         -- @FromDate, @ToDate, @ByEventDate
SELECT r.ReleaseID, r.ParticipantID, r.ReleaseTypeID, ISNULL(t.Name, '') AS ReleaseType, r.FromDate, r.ToDate,
       ISNULL((SELECT group_concat(ie.Name, '; ') FROM ReleaseEntities e JOIN InfoEntities ie ON ie.ID = e.EntityID
                WHERE e.ReleaseID = r.ReleaseID), '') AS Entities,
       r.ModifiedBy, r.ModifiedDate
  FROM InfoReleases r LEFT JOIN ReleaseTypes t ON t.ID = r.ReleaseTypeID
 WHERE r.Deleted = 0
   AND ((@ByEventDate = 1 AND ISNULL(r.FromDate, '') <= @ToDate AND ISNULL(r.ToDate, '9999') >= @FromDate)
     OR (@ByEventDate = 0 AND r.ModifiedDate BETWEEN @FromDate AND @ToDate))
 ORDER BY r.FromDate, r.ReleaseID;
GO

CREATE PROCEDURE proc_GetInfoReleaseLookups   -- ReleaseTypes, InfoEntities
SELECT ID, Name, Active FROM ReleaseTypes ORDER BY Name;
SELECT ID, Name, Active FROM InfoEntities ORDER BY Name;
GO

-- ===== Self-sufficiency assessments =====
CREATE PROCEDURE proc_GetAssessment           -- @AssessmentID; the assessment, its items
SELECT IntakeID, AssessmentDate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM Assessments WHERE AssessmentID = @AssessmentID;
SELECT DomainID, StatusID FROM AssessmentItems WHERE AssessmentID = @AssessmentID ORDER BY DomainID;
GO

-- @AssessmentID 0: new (the new ID comes back); else its items are re-sent, so cleared here.
CREATE PROCEDURE proc_SaveAssessment          -- @AssessmentID in/out, @UserName, @IntakeID, @AssessmentDate; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Assessments SET IntakeID = @IntakeID, AssessmentDate = @AssessmentDate, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE AssessmentID = @AssessmentID;
DELETE FROM AssessmentItems WHERE AssessmentID = @AssessmentID;
INSERT INTO Assessments (IntakeID, AssessmentDate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @IntakeID, @AssessmentDate, @UserName, @GetDate, @UserName, @GetDate WHERE @AssessmentID = 0;
SELECT last_insert_rowid() AS "@AssessmentID" WHERE @AssessmentID = 0;
GO

CREATE PROCEDURE proc_SaveAssessmentItem      -- @AssessmentID, @DomainID, @StatusID
INSERT OR REPLACE INTO AssessmentItems (AssessmentID, DomainID, StatusID) VALUES (@AssessmentID, @DomainID, @StatusID);
GO

-- One row per assessment and item.
CREATE PROCEDURE proc_GetAssessments          -- @FromDate, @ToDate, @ByEditDate
SELECT a.AssessmentID, a.IntakeID, i.ParticipantID, a.AssessmentDate, ai.DomainID, ISNULL(d.Name, '') AS DomainName,
       ai.StatusID, ISNULL(ms.Name, '') AS StatusName, a.ModifiedBy, a.ModifiedDate
  FROM Assessments a LEFT JOIN Intakes i ON i.IntakeID = a.IntakeID
       LEFT JOIN AssessmentItems ai ON ai.AssessmentID = a.AssessmentID
       LEFT JOIN MatrixDomains d ON d.ID = ai.DomainID LEFT JOIN MatrixStatus ms ON ms.ID = ai.StatusID
 WHERE a.Deleted = 0
   AND (CASE WHEN @ByEditDate = 1 THEN a.ModifiedDate ELSE a.AssessmentDate END) BETWEEN @FromDate AND @ToDate
 ORDER BY a.AssessmentDate, a.AssessmentID, ai.DomainID;
GO

CREATE PROCEDURE proc_GetAssessmentItems      -- what each status means in each domain
SELECT ds.DomainID, d.Name AS DomainName, ds.StatusID, ms.Name AS StatusName, ds.Description
  FROM DomainStatus ds JOIN MatrixDomains d ON d.ID = ds.DomainID JOIN MatrixStatus ms ON ms.ID = ds.StatusID
 ORDER BY ds.DomainID, ds.StatusID;
GO

-- ===== Interventions =====
-- One row per staff member of the intervention's session (StaffID NULL when none).
CREATE PROCEDURE proc_GetIntervention         -- @InterventionID
SELECT i.ClientID, i.ClientTypeID, i.IntakeID,
       ISNULL((SELECT LastName || ', ' || FirstName FROM Participants WHERE ParticipantID = i.ClientID AND i.ClientTypeID = 1), '') AS ParticipantName,
       ISNULL((SELECT LastName || ', ' || FirstName FROM CommunityMembers WHERE MemberID = i.ClientID AND i.ClientTypeID = 4), '') AS MemberName,
       (SELECT EntryDate FROM Intakes WHERE IntakeID = i.IntakeID AND i.ClientTypeID = 1) AS EntryDate,
       i.PoliceReport, i.PreviousReport, i.DVArrestClient, i.DVArrestBatterer, i.PreviousArrestClient, i.PreviousArrestBatterer,
       i.CurrentProtectionOrder, i.PreviousProtectionOrder, i.EmergencyMedClient, i.EmergencyMedBatterer,
       i.LawAgencyID, i.Abuser, i.AbuserRelationshipID, i.Address, i.City, i.State, i.Zip, i.Phone, i.CountyID, i.LocationID,
       i.ReservationID, i.Advocacy, i.ModifiedBy, i.ModifiedDate, i.CreatedBy, i.CreatedDate,
       s.SessionID, s.SessionDate, s.SessionHours, s.ServiceID, s.ProgramID, s.NumberStaff, ss.StaffID
  FROM Interventions i JOIN Sessions s ON s.SessionID = i.SessionID LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID
 WHERE i.InterventionID = @InterventionID ORDER BY ss.StaffID;
GO

-- New (@IsNew = 1: a new session too, both IDs come back) or existing; the session's staff are re-sent, so cleared here.
-- The client's ClientSessions row shows the intervention among the client's services.
CREATE PROCEDURE proc_SaveIntervention        -- @InterventionID in/out, @SessionID in/out, @IsNew, @UserName, @ClientID, @ClientTypeID, @IntakeID, the Interventions columns, @ProgramID, @ServiceID, @SessionDate, @SessionHours, @NumberStaff; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Sessions (ProgramID, ServiceID, SessionDate, SessionHours, NumberStaff, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ProgramID, @ServiceID, @SessionDate, @SessionHours, @NumberStaff, @UserName, @GetDate, @UserName, @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@SessionID" WHERE @IsNew = 1;
INSERT INTO Interventions (SessionID, ClientID, ClientTypeID, IntakeID, PoliceReport, PreviousReport, DVArrestClient, DVArrestBatterer,
       PreviousArrestClient, PreviousArrestBatterer, CurrentProtectionOrder, PreviousProtectionOrder, EmergencyMedClient,
       EmergencyMedBatterer, LawAgencyID, Abuser, AbuserRelationshipID, Address, City, State, Zip, Phone, CountyID, LocationID,
       ReservationID, Advocacy, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @SessionID, @ClientID, @ClientTypeID, ISNULL(@IntakeID, 0), @PoliceReport, @PreviousReport, @DVArrestClient, @DVArrestBatterer,
       @PreviousArrestClient, @PreviousArrestBatterer, @CurrentProtectionOrder, @PreviousProtectionOrder, @EmergencyMedClient,
       @EmergencyMedBatterer, @LawAgencyID, ISNULL(@Abuser, ''), @AbuserRelationshipID, ISNULL(@Address, ''), ISNULL(@City, ''),
       ISNULL(@State, ''), ISNULL(@Zip, ''), ISNULL(@Phone, ''), @CountyID, @LocationID, @ReservationID, ISNULL(@Advocacy, ''),
       @UserName, @GetDate, @UserName, @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@InterventionID" WHERE @IsNew = 1;
INSERT INTO ClientSessions (SessionID, ClientID, ClientTypeID, IntakeID)
SELECT @SessionID, @ClientID, @ClientTypeID, ISNULL(@IntakeID, 0) WHERE @IsNew = 1;
UPDATE Sessions SET ProgramID = @ProgramID, ServiceID = @ServiceID, SessionDate = @SessionDate, SessionHours = @SessionHours,
       NumberStaff = @NumberStaff, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND SessionID = @SessionID;
UPDATE Interventions SET ClientID = @ClientID, ClientTypeID = @ClientTypeID, IntakeID = ISNULL(@IntakeID, 0), PoliceReport = @PoliceReport,
       PreviousReport = @PreviousReport, DVArrestClient = @DVArrestClient, DVArrestBatterer = @DVArrestBatterer,
       PreviousArrestClient = @PreviousArrestClient, PreviousArrestBatterer = @PreviousArrestBatterer,
       CurrentProtectionOrder = @CurrentProtectionOrder, PreviousProtectionOrder = @PreviousProtectionOrder,
       EmergencyMedClient = @EmergencyMedClient, EmergencyMedBatterer = @EmergencyMedBatterer, LawAgencyID = @LawAgencyID,
       Abuser = ISNULL(@Abuser, ''), AbuserRelationshipID = @AbuserRelationshipID, Address = ISNULL(@Address, ''),
       City = ISNULL(@City, ''), State = ISNULL(@State, ''), Zip = ISNULL(@Zip, ''), Phone = ISNULL(@Phone, ''),
       CountyID = @CountyID, LocationID = @LocationID, ReservationID = @ReservationID, Advocacy = ISNULL(@Advocacy, ''),
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND InterventionID = @InterventionID;
UPDATE ClientSessions SET ClientID = @ClientID, ClientTypeID = @ClientTypeID, IntakeID = ISNULL(@IntakeID, 0)
 WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM StaffSessions WHERE @IsNew = 0 AND SessionID = @SessionID;
GO

-- By activity (session) date or by last edit.
CREATE PROCEDURE proc_GetInterventions        -- @FromDate, @ToDate, @ByActivityDate
SELECT i.InterventionID, i.SessionID, i.ClientID, i.ClientTypeID, i.IntakeID,
       ISNULL(CASE i.ClientTypeID
           WHEN 1 THEN (SELECT LastName || ', ' || FirstName FROM Participants WHERE ParticipantID = i.ClientID)
           ELSE (SELECT LastName || ', ' || FirstName FROM CommunityMembers WHERE MemberID = i.ClientID) END, '') AS ClientName,
       s.SessionDate, s.SessionHours, s.ServiceID, ISNULL(sv.ServiceName, '') AS ServiceName, s.ProgramID,
       ISNULL(p.ProgramName, '') AS ProgramName, s.NumberStaff, i.LawAgencyID, ISNULL(la.Name, '') AS LawAgency, i.Abuser,
       i.PoliceReport, i.CurrentProtectionOrder, i.ModifiedBy, i.ModifiedDate
  FROM Interventions i JOIN Sessions s ON s.SessionID = i.SessionID
       LEFT JOIN Services sv ON sv.ServiceID = s.ServiceID LEFT JOIN Programs p ON p.ProgramID = s.ProgramID
       LEFT JOIN xLawEnforcementAgency la ON la.ID = i.LawAgencyID
 WHERE i.Deleted = 0
   AND (CASE WHEN @ByActivityDate = 1 THEN s.SessionDate ELSE i.ModifiedDate END) BETWEEN @FromDate AND @ToDate
 ORDER BY s.SessionDate, i.InterventionID;
GO

CREATE PROCEDURE proc_GetInterventionLists    -- @FromDate, @ToDate; Participants, CommunityMembers, LawAgencies, Services, Programs, Interventions, IntakeData
SELECT ParticipantID, LastName, FirstName, MI, DOB, OptionalIdentifier FROM Participants WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT MemberID, LastName, FirstName, MI, DOB, OptionalIdentifier, IsCurrent FROM CommunityMembers WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT ID, Name, Active FROM xLawEnforcementAgency ORDER BY Name;
SELECT ServiceID, ServiceName, Active FROM Services ORDER BY ServiceName;
SELECT ProgramID, ProgramName, Active AS IsCurrent FROM Programs ORDER BY ProgramName;
EXEC proc_GetInterventions @FromDate = @FromDate, @ToDate = @ToDate, @ByActivityDate = 1;
SELECT IntakeID, ParticipantID, EntryDate, ExitDate FROM Intakes WHERE Deleted = 0 ORDER BY ParticipantID, EntryDate;
GO

-- ===== Goals, questions, surveys =====
CREATE PROCEDURE proc_InsertGoal              -- @Goal, @UserName; out @GoalID, @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Goals (Goal, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate) VALUES (ISNULL(@Goal, ''), @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@GoalID";
GO

CREATE PROCEDURE proc_SaveQuestion            -- @QuestionID in/out, @IsNew, @Question, @Outcome, @GoalID, @MaxRating, @IsCurrent, @UserName, @IsSafety, @IsResource, @IsShelter, @IsServices, @IsCounseling, @IsGroup; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Questions (Question, Outcome, GoalID, MaxRating, IsCurrent, IsSafety, IsResource, IsShelter, IsServices, IsCounseling,
                       IsGroup, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@Question, ''), ISNULL(@Outcome, ''), @GoalID, @MaxRating, @IsCurrent, @IsSafety, @IsResource, @IsShelter, @IsServices,
       @IsCounseling, @IsGroup, @UserName, @GetDate, @UserName, @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@QuestionID" WHERE @IsNew = 1;
UPDATE Questions SET Question = ISNULL(@Question, ''), Outcome = ISNULL(@Outcome, ''), GoalID = @GoalID, MaxRating = @MaxRating,
       IsCurrent = @IsCurrent, IsSafety = @IsSafety, IsResource = @IsResource, IsShelter = @IsShelter, IsServices = @IsServices,
       IsCounseling = @IsCounseling, IsGroup = @IsGroup, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND QuestionID = @QuestionID;
GO

CREATE PROCEDURE proc_GetSurvey               -- @SurveyID; the survey, its questions, its narratives, its grants
SELECT SurveyName, IsAnonymous, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM Surveys WHERE SurveyID = @SurveyID;
SELECT sq.QuestionID, sq.QuestionNumber, q.Question, q.MaxRating
  FROM SurveyQuestions sq JOIN Questions q ON q.QuestionID = sq.QuestionID WHERE sq.SurveyID = @SurveyID ORDER BY sq.QuestionNumber;
SELECT Description, NarrativeID FROM SurveyNarratives WHERE SurveyID = @SurveyID ORDER BY NarrativeID;
SELECT GrantID FROM GrantSurveys WHERE SurveyID = @SurveyID ORDER BY GrantID;
GO

-- @SurveyID -1 (nothing saved) when another live survey has the name.
CREATE PROCEDURE proc_InsertSurvey            -- @SurveyName, @IsCurrent, @IsAnonymous, @UserName; out @SurveyID, @GetDate
SELECT GETDATE() AS "@GetDate";
SELECT -1 AS "@SurveyID" WHERE EXISTS (SELECT 1 FROM Surveys WHERE SurveyName = @SurveyName AND Deleted = 0);
INSERT INTO Surveys (SurveyName, IsCurrent, IsAnonymous, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@SurveyName, ''), @IsCurrent, @IsAnonymous, @UserName, @GetDate, @UserName, @GetDate WHERE @SurveyID IS NULL;
SELECT last_insert_rowid() AS "@SurveyID" WHERE @SurveyID IS NULL;
GO

-- @Success 0 (nothing saved) when another live survey has the name. Grants and questions are re-sent, so cleared;
-- narratives are kept where answered (their NarrativeID is what the answers name), the others cleared.
CREATE PROCEDURE proc_UpdateSurvey            -- @SurveyID, @SurveyName, @IsCurrent, @IsAnonymous, @UserName; out @GetDate, @Success
SELECT GETDATE() AS "@GetDate";
SELECT NOT EXISTS (SELECT 1 FROM Surveys WHERE SurveyName = @SurveyName AND Deleted = 0 AND SurveyID <> @SurveyID) AS "@Success";
UPDATE Surveys SET SurveyName = ISNULL(@SurveyName, ''), IsCurrent = @IsCurrent, IsAnonymous = @IsAnonymous,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @Success = 1 AND SurveyID = @SurveyID;
DELETE FROM GrantSurveys WHERE @Success = 1 AND SurveyID = @SurveyID;
DELETE FROM SurveyQuestions WHERE @Success = 1 AND SurveyID = @SurveyID;
DELETE FROM SurveyNarratives WHERE @Success = 1 AND SurveyID = @SurveyID
   AND NarrativeID NOT IN (SELECT NarrativeID FROM NarrativeResponses);
GO

CREATE PROCEDURE proc_InsertSurveyQuestions   -- @SurveyID, @QuestionID, @QuestionNumber
INSERT OR REPLACE INTO SurveyQuestions (SurveyID, QuestionID, QuestionNumber) VALUES (@SurveyID, @QuestionID, @QuestionNumber);
GO

CREATE PROCEDURE proc_InsertSurveyNarrative   -- @SurveyID, @Description
INSERT INTO SurveyNarratives (SurveyID, Description) SELECT @SurveyID, ISNULL(@Description, '')
 WHERE NOT EXISTS (SELECT 1 FROM SurveyNarratives WHERE SurveyID = @SurveyID AND Description = ISNULL(@Description, ''));
GO

CREATE PROCEDURE proc_GetSurveyLists          -- Surveys, Grants, Questions, Goals, SurveyQuestions, SurveyNarratives, GrantSurveys
SELECT SurveyID, SurveyName, IsCurrent, IsAnonymous FROM Surveys WHERE Deleted = 0 ORDER BY SurveyName;
SELECT g.GrantID, g.GrantorID, ISNULL(gr.Grantor, '') AS Grantor, g.ContractNumber, g.GrantStart, g.GrantEnd
  FROM Grants g LEFT JOIN Grantors gr ON gr.GrantorID = g.GrantorID WHERE g.Deleted = 0 ORDER BY g.GrantStart;
SELECT QuestionID, Question, Outcome, GoalID, MaxRating, IsCurrent, IsSafety, IsResource, IsShelter, IsServices, IsCounseling, IsGroup
  FROM Questions WHERE Deleted = 0 ORDER BY QuestionID;
SELECT GoalID, Goal FROM Goals ORDER BY Goal;
SELECT SurveyID, QuestionID, QuestionNumber FROM SurveyQuestions ORDER BY SurveyID, QuestionNumber;
SELECT NarrativeID, SurveyID, Description FROM SurveyNarratives ORDER BY SurveyID, NarrativeID;
SELECT GrantID, SurveyID FROM GrantSurveys ORDER BY SurveyID, GrantID;
GO

-- ===== Questionnaires (completed surveys) =====
CREATE PROCEDURE proc_GetQuestionnaire        -- @QuestionnaireID; the questionnaire, its responses, its narrative answers
SELECT SurveyID, IntakeID, CompletedDate, ControlNumber, ClientTypeID, ClientID, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM Questionnaires WHERE QuestionnaireID = @QuestionnaireID;
SELECT QuestionID, Response FROM QuestionResponses WHERE QuestionnaireID = @QuestionnaireID ORDER BY QuestionID;
SELECT NarrativeID, Narrative FROM NarrativeResponses WHERE QuestionnaireID = @QuestionnaireID ORDER BY NarrativeID;
GO

-- ClientID is not sent: it is the client of the intake (participant, child or abuser intake by @ClientTypeID).
CREATE PROCEDURE proc_InsertQuestionnaire     -- @QuestionnaireID out, @SurveyID, @IntakeID, @CompletedDate, @ControlNumber, @ClientTypeID, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Questionnaires (SurveyID, IntakeID, ClientID, ClientTypeID, CompletedDate, ControlNumber, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @SurveyID, ISNULL(@IntakeID, 0),
       ISNULL(CASE @ClientTypeID WHEN 1 THEN (SELECT ParticipantID FROM Intakes WHERE IntakeID = @IntakeID)
                                 WHEN 2 THEN (SELECT ChildID FROM ChildIntakes WHERE ChildIntakeID = @IntakeID)
                                 WHEN 3 THEN (SELECT AbuserID FROM AbuserIntakes WHERE AbuserIntakeID = @IntakeID) END, 0),
       @ClientTypeID, @CompletedDate, ISNULL(@ControlNumber, ''), @UserName, @GetDate, @UserName, @GetDate;
SELECT last_insert_rowid() AS "@QuestionnaireID";
GO

CREATE PROCEDURE proc_UpdateQuestionnaire     -- @QuestionnaireID, same parameters; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Questionnaires SET SurveyID = @SurveyID, IntakeID = ISNULL(@IntakeID, 0),
       ClientID = ISNULL(CASE @ClientTypeID WHEN 1 THEN (SELECT ParticipantID FROM Intakes WHERE IntakeID = @IntakeID)
                                            WHEN 2 THEN (SELECT ChildID FROM ChildIntakes WHERE ChildIntakeID = @IntakeID)
                                            WHEN 3 THEN (SELECT AbuserID FROM AbuserIntakes WHERE AbuserIntakeID = @IntakeID) END, 0),
       ClientTypeID = @ClientTypeID, CompletedDate = @CompletedDate, ControlNumber = ISNULL(@ControlNumber, ''),
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE QuestionnaireID = @QuestionnaireID;
DELETE FROM QuestionResponses WHERE QuestionnaireID = @QuestionnaireID;
DELETE FROM NarrativeResponses WHERE QuestionnaireID = @QuestionnaireID;
GO

CREATE PROCEDURE proc_InsertQuestionResponses -- @QuestionnaireID, @QuestionID, @Response
INSERT OR REPLACE INTO QuestionResponses (QuestionnaireID, QuestionID, Response) VALUES (@QuestionnaireID, @QuestionID, @Response);
GO

CREATE PROCEDURE proc_InsertNarrativeResponse -- @QuestionnaireID, @NarrativeID, @Narrative
INSERT OR REPLACE INTO NarrativeResponses (QuestionnaireID, NarrativeID, Narrative) VALUES (@QuestionnaireID, @NarrativeID, ISNULL(@Narrative, ''));
GO

-- By completed date or by last edit.
CREATE PROCEDURE proc_GetQuestionnaires       -- @FromDate, @ToDate, @ByEditDate
SELECT q.QuestionnaireID, q.SurveyID, ISNULL(s.SurveyName, '') AS SurveyName, q.IntakeID, q.ClientID, q.ClientTypeID, q.CompletedDate,
       q.ControlNumber, q.ModifiedBy, q.ModifiedDate
  FROM Questionnaires q LEFT JOIN Surveys s ON s.SurveyID = q.SurveyID
 WHERE q.Deleted = 0
   AND (CASE WHEN @ByEditDate = 1 THEN q.ModifiedDate ELSE q.CompletedDate END) BETWEEN @FromDate AND @ToDate
 ORDER BY q.CompletedDate, q.QuestionnaireID;
GO

CREATE PROCEDURE proc_GetSurveys
SELECT SurveyID, SurveyName, IsCurrent, IsAnonymous FROM Surveys WHERE Deleted = 0 ORDER BY SurveyName;
GO

-- The questionnaires of an intake: the participant's and those of the children's intakes within it.
CREATE PROCEDURE proc_GetIntakeQuestionnaires -- @IntakeID
SELECT q.QuestionnaireID, q.SurveyID, ISNULL(s.SurveyName, '') AS SurveyName, q.IntakeID, q.ClientID, q.ClientTypeID,
       q.CompletedDate, q.ControlNumber, q.ModifiedBy, q.ModifiedDate
  FROM Questionnaires q LEFT JOIN Surveys s ON s.SurveyID = q.SurveyID
 WHERE q.Deleted = 0
   AND ((q.ClientTypeID = 1 AND q.IntakeID = @IntakeID)
     OR (q.ClientTypeID = 2 AND q.IntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE IntakeID = @IntakeID)))
 ORDER BY q.CompletedDate, q.QuestionnaireID;
GO

-- The answers of the intake's questionnaires: one row per rated question, then one per narrative answer.
CREATE PROCEDURE proc_GetSurveyResults        -- @IntakeID
SELECT q.QuestionnaireID, q.SurveyID, s.SurveyName, q.ClientID, q.ClientTypeID, q.CompletedDate, sq.QuestionNumber,
       qr.QuestionID, qs.Question, qr.Response, qs.MaxRating, '' AS Narrative
  FROM Questionnaires q JOIN Surveys s ON s.SurveyID = q.SurveyID JOIN QuestionResponses qr ON qr.QuestionnaireID = q.QuestionnaireID
       JOIN Questions qs ON qs.QuestionID = qr.QuestionID
       LEFT JOIN SurveyQuestions sq ON sq.SurveyID = q.SurveyID AND sq.QuestionID = qr.QuestionID
 WHERE q.Deleted = 0
   AND ((q.ClientTypeID = 1 AND q.IntakeID = @IntakeID)
     OR (q.ClientTypeID = 2 AND q.IntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE IntakeID = @IntakeID)))
UNION ALL
SELECT q.QuestionnaireID, q.SurveyID, s.SurveyName, q.ClientID, q.ClientTypeID, q.CompletedDate, NULL,
       NULL, sn.Description, NULL, NULL, nr.Narrative
  FROM Questionnaires q JOIN Surveys s ON s.SurveyID = q.SurveyID JOIN NarrativeResponses nr ON nr.QuestionnaireID = q.QuestionnaireID
       JOIN SurveyNarratives sn ON sn.NarrativeID = nr.NarrativeID
 WHERE q.Deleted = 0
   AND ((q.ClientTypeID = 1 AND q.IntakeID = @IntakeID)
     OR (q.ClientTypeID = 2 AND q.IntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE IntakeID = @IntakeID)))
 ORDER BY 6, 1, 7;
GO
