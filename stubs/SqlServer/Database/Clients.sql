-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the client records area - participants, children, aliases,
-- emergency contacts, participant files, community members, client lists, merges, duplicate DOBs
-- (callers: the Participant/Child/Alias/EmerContact/CommunityMember methods of DataManager, GetClients,
-- GetAll...AndIntakeData, MergeParticipants, MergeChildren, DuplicateDOBs, GetDuplicateDOBs).
-- Format: see the comment at the top of schema.sql.

-- ===== Participants =====
-- 4 result sets: the participant (with its RHBA row, NULLs when none), live children, aliases, emergency contacts
CREATE PROCEDURE proc_GetParticipantComplete -- @ParticipantID
SELECT p.EthnicityID, p.FirstName, p.LastName, p.MI, p.OptionalIdentifier, p.Sex, p.SSN, p.Veteran, p.ChronicallyHomeless,
       p.LGBT, p.ReturnStatusID, p.ReturnIssue, p.DOB, p.CreatedBy, p.CreatedDate, p.ModifiedBy, p.ModifiedDate, p.TribeID,
       r.RhbaEligible, r.EnrollmentStatus, r.Title19Eligible, r.DiagnosticCode, r.Diagnosis, r.Comments,
       r.T19ApplicationStatus, r.T19ApplicationDate, r.AhcccsID, r.CisID
  FROM Participants p LEFT JOIN RHBA r ON r.ParticipantID = p.ParticipantID
 WHERE p.ParticipantID = @ParticipantID;
SELECT ChildID, EthnicityID, FirstName, MI, LastName, Sex, DOB, CreatedDate, CreatedBy, ModifiedDate, ModifiedBy, TribeID
  FROM Children WHERE ParticipantID = @ParticipantID AND Deleted = 0 ORDER BY DOB, FirstName;
SELECT AliasID, FirstName, MI, LastName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM Aliases WHERE ParticipantID = @ParticipantID AND Deleted = 0 ORDER BY LastName, FirstName;
SELECT EmerContactID, Relationship, ContactName, Address, City, State, Zip, Phone, CreatedDate, CreatedBy, ModifiedDate, ModifiedBy
  FROM EmerContacts WHERE ParticipantID = @ParticipantID AND Deleted = 0 ORDER BY ContactName;
GO

CREATE PROCEDURE proc_SaveParticipant        -- @IsNew, @ParticipantID in/out, ... (Participants columns), @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Participants (FirstName, LastName, MI, OptionalIdentifier, Sex, DOB, Veteran, ChronicallyHomeless, LGBT,
       ReturnStatusID, ReturnIssue, SSN, EthnicityID, TribeID, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@FirstName, ''), ISNULL(@LastName, ''), ISNULL(@MI, ''), ISNULL(@OptionalIdentifier, ''), ISNULL(@Sex, ''),
       @DOB, @Veteran, @ChronicallyHomeless, @LGBT, @ReturnStatusID, ISNULL(@ReturnIssue, ''), ISNULL(@SSN, ''),
       @EthnicityID, @TribeID, @UserName, @GetDate, @UserName, @GetDate
 WHERE @IsNew = 1;
UPDATE Participants SET FirstName = ISNULL(@FirstName, ''), LastName = ISNULL(@LastName, ''), MI = ISNULL(@MI, ''),
       OptionalIdentifier = ISNULL(@OptionalIdentifier, ''), Sex = ISNULL(@Sex, ''), DOB = @DOB, Veteran = @Veteran,
       ChronicallyHomeless = @ChronicallyHomeless, LGBT = @LGBT, ReturnStatusID = @ReturnStatusID,
       ReturnIssue = ISNULL(@ReturnIssue, ''), SSN = ISNULL(@SSN, ''), EthnicityID = @EthnicityID, TribeID = @TribeID,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND ParticipantID = @ParticipantID;
SELECT last_insert_rowid() AS "@ParticipantID" WHERE @IsNew = 1;
GO

-- called on every save of a participant that uses RHBA: one row per participant
CREATE PROCEDURE proc_InsertRHBA             -- @ParticipantID, ... (RHBA columns)
INSERT OR REPLACE INTO RHBA (ParticipantID, RhbaEligible, EnrollmentStatus, Title19Eligible, DiagnosticCode, Diagnosis,
       Comments, T19ApplicationStatus, T19ApplicationDate, AhcccsID, CisID)
VALUES (@ParticipantID, @RhbaEligible, ISNULL(@EnrollmentStatus, ''), @Title19Eligible, ISNULL(@DiagnosticCode, ''),
        ISNULL(@Diagnosis, ''), ISNULL(@Comments, ''), ISNULL(@T19ApplicationStatus, ''), @T19ApplicationDate,
        ISNULL(@AhcccsID, ''), ISNULL(@CisID, ''));
GO

-- 5 result sets: Intakes, Notes, ServiceSessions (a row per session and staff member), Referrals (a row per
-- referral and staff member; staff Z-A: the caller joins a session's rows from the last one, so they read A-Z),
-- Files (client rows: ClientTypeID 1)
CREATE PROCEDURE proc_GetParticipantLists    -- @ParticipantID
SELECT i.IntakeID, i.EntryDate, i.ExitDate, i.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName,
       ISNULL(t.Name, '') AS "IntakeType:nvarchar"
  FROM Intakes i LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID LEFT JOIN xIntakeType t ON t.ID = i.IntakeTypeID
 WHERE i.ParticipantID = @ParticipantID AND i.Deleted = 0 ORDER BY i.EntryDate DESC;
SELECT NoteID, NoteDate, Subject, NoteText FROM Notes
 WHERE ClientID = @ParticipantID AND ClientTypeID = 1 AND Deleted = 0 ORDER BY NoteDate DESC;
SELECT s.SessionID, s.SessionDate, ISNULL(p.ProgramName, '') AS ProgramName, ISNULL(v.ServiceName, '') AS ServiceName,
       s.SessionHours, s.NumberStaff, ISNULL(st.LastName || ', ' || st.FirstName, '') AS "StaffName:nvarchar"
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
  LEFT JOIN Programs p ON p.ProgramID = s.ProgramID LEFT JOIN Services v ON v.ServiceID = s.ServiceID
  LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID LEFT JOIN Staff st ON st.StaffID = ss.StaffID
 WHERE cs.ClientID = @ParticipantID AND cs.ClientTypeID = 1 AND cs.Deleted = 0 AND s.Deleted = 0
 ORDER BY s.SessionDate DESC, s.SessionID, st.LastName DESC, st.FirstName DESC;
SELECT r.ReferralID, r.ReferralDate, ISNULL(x.Name, '') AS ReferralType, r.Agency, r.NumberReferrals,
       st.LastName || ', ' || st.FirstName AS "StaffName:nvarchar"
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
  LEFT JOIN StaffReferrals sr ON sr.ReferralID = r.ReferralID LEFT JOIN Staff st ON st.StaffID = sr.StaffID
 WHERE r.ClientID = @ParticipantID AND r.ClientTypeID = 1 AND r.Deleted = 0
 ORDER BY r.ReferralDate DESC, r.ReferralID, st.LastName DESC, st.FirstName DESC;
SELECT FileID, ShortFileName, FileSize, Extension, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM ParticipantFiles
 WHERE ParticipantID = @ParticipantID AND Deleted = 0 ORDER BY CreatedDate DESC;
GO

CREATE PROCEDURE proc_AllParticipants
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
GO

-- current: with a live intake that has no exit date
CREATE PROCEDURE proc_CurrentParticipants
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants p
 WHERE Deleted = 0 AND EXISTS (SELECT 1 FROM Intakes i WHERE i.ParticipantID = p.ParticipantID AND i.Deleted = 0 AND i.ExitDate IS NULL)
 ORDER BY LastName, FirstName;
GO

-- the participant whose DOB is @DOB, one "Last, First" line each
CREATE PROCEDURE proc_DuplicateDOBs          -- @DOB
SELECT LastName || ', ' || FirstName AS "Name:nvarchar" FROM Participants
 WHERE Deleted = 0 AND date(DOB) = date(@DOB) ORDER BY LastName, FirstName;
GO

-- live participants sharing their DOB with another live participant
CREATE PROCEDURE proc_DuplicatedParticipants
SELECT ParticipantID, LastName, FirstName, MI, DOB, OptionalIdentifier FROM Participants p
 WHERE Deleted = 0 AND EXISTS (SELECT 1 FROM Participants o
                                WHERE o.Deleted = 0 AND o.ParticipantID <> p.ParticipantID AND date(o.DOB) = date(p.DOB))
 ORDER BY DOB, LastName, FirstName;
GO

-- the source participant's records go to the target, then the source is removed
CREATE PROCEDURE proc_MergeParticipants      -- @FromParticipantID, @ToParticipantID, @UserName
UPDATE Children SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE Aliases SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE EmerContacts SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE ParticipantFiles SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE Intakes SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE LinkedIntakes SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE AbuserAlerts SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE InfoReleases SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
UPDATE OR IGNORE RHBA SET ParticipantID = @ToParticipantID WHERE ParticipantID = @FromParticipantID;
DELETE FROM RHBA WHERE ParticipantID = @FromParticipantID AND @FromParticipantID <> @ToParticipantID;
UPDATE ClientSessions SET ClientID = @ToParticipantID WHERE ClientID = @FromParticipantID AND ClientTypeID = 1;
UPDATE Referrals SET ClientID = @ToParticipantID WHERE ClientID = @FromParticipantID AND ClientTypeID = 1;
UPDATE Notes SET ClientID = @ToParticipantID WHERE ClientID = @FromParticipantID AND ClientTypeID = 1;
UPDATE Interventions SET ClientID = @ToParticipantID WHERE ClientID = @FromParticipantID AND ClientTypeID = 1;
UPDATE Questionnaires SET ClientID = @ToParticipantID WHERE ClientID = @FromParticipantID AND ClientTypeID = 1;
UPDATE Participants SET ModifiedBy = @UserName, ModifiedDate = GETDATE() WHERE ParticipantID = @ToParticipantID;
DELETE FROM Participants WHERE ParticipantID = @FromParticipantID AND @FromParticipantID <> @ToParticipantID;
GO

-- ===== Participant files =====
-- @FileID 0 = new (the new ID goes back in it), else the file is replaced
CREATE PROCEDURE proc_InsertParticipantFile  -- @FileID in/out, @ParticipantID, @FileData, @ShortFileName, @FileSize, @Extension, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO ParticipantFiles (ParticipantID, FileData, ShortFileName, FileSize, Extension, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ParticipantID, @FileData, ISNULL(@ShortFileName, ''), ISNULL(@FileSize, ''), ISNULL(@Extension, ''),
       @UserName, @GetDate, @UserName, @GetDate
 WHERE @FileID = 0;
UPDATE ParticipantFiles SET ParticipantID = @ParticipantID, FileData = @FileData, ShortFileName = ISNULL(@ShortFileName, ''),
       FileSize = ISNULL(@FileSize, ''), Extension = ISNULL(@Extension, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @FileID <> 0 AND FileID = @FileID;
SELECT last_insert_rowid() AS "@FileID" WHERE @FileID = 0;
GO

CREATE PROCEDURE proc_GetParticipantFile     -- @FileID
SELECT FileData FROM ParticipantFiles WHERE FileID = @FileID;
GO

CREATE PROCEDURE proc_GetParticipantFileInfo -- @ParticipantID
SELECT FileID, ParticipantID, ShortFileName, FileSize, Extension, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM ParticipantFiles WHERE ParticipantID = @ParticipantID AND Deleted = 0 ORDER BY CreatedDate DESC;
GO

-- ===== Children =====
CREATE PROCEDURE proc_GetChild               -- @ChildID
SELECT ParticipantID, FirstName, MI, LastName, Sex, EthnicityID, DOB, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate,
       TribeID, DeletedDate, DeletedBy
  FROM Children WHERE ChildID = @ChildID;
GO

CREATE PROCEDURE proc_InsertChild            -- @ChildID out, @ParticipantID, @FirstName, @LastName, @MI, @Sex, @DOB, @EthnicityID, @TribeID, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Children (ParticipantID, FirstName, LastName, MI, Sex, DOB, EthnicityID, TribeID, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ParticipantID, ISNULL(@FirstName, ''), ISNULL(@LastName, ''), ISNULL(@MI, ''), ISNULL(@Sex, ''), @DOB,
        @EthnicityID, @TribeID, @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@ChildID";
GO

CREATE PROCEDURE proc_UpdateChild            -- @ChildID, @ParticipantID, @FirstName, @LastName, @MI, @Sex, @DOB, @EthnicityID, @TribeID, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE Children SET ParticipantID = @ParticipantID, FirstName = ISNULL(@FirstName, ''), LastName = ISNULL(@LastName, ''),
       MI = ISNULL(@MI, ''), Sex = ISNULL(@Sex, ''), DOB = @DOB, EthnicityID = @EthnicityID, TribeID = @TribeID,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE ChildID = @ChildID;
GO

-- a participant's live children
CREATE PROCEDURE proc_GetChildren            -- @ParticipantID
SELECT ChildID, EthnicityID, FirstName, MI, LastName, Sex, DOB, CreatedDate, CreatedBy, ModifiedDate, ModifiedBy, TribeID
  FROM Children WHERE ParticipantID = @ParticipantID AND Deleted = 0 ORDER BY DOB, FirstName;
GO

-- 6 result sets: Child (with its parent's name), Aliases, ChildIntakes, ServiceSessions, Referrals, Notes (ClientTypeID 2)
CREATE PROCEDURE proc_GetChildData           -- @ChildID
SELECT c.FirstName, c.MI, c.LastName, c.ParticipantID, c.DOB, c.EthnicityID, c.Sex, c.TribeID, c.CreatedBy, c.CreatedDate,
       c.ModifiedBy, c.ModifiedDate, ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ParentName:nvarchar"
  FROM Children c LEFT JOIN Participants p ON p.ParticipantID = c.ParticipantID
 WHERE c.ChildID = @ChildID;
SELECT AliasID, FirstName, MI, LastName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM ChildAliases WHERE ChildID = @ChildID AND Deleted = 0 ORDER BY LastName, FirstName;
SELECT ci.ChildIntakeID, ci.IntakeID, ci.EntryDate, ci.ExitDate, ISNULL(sh.ShelterName, '') AS ShelterName
  FROM ChildIntakes ci LEFT JOIN Intakes i ON i.IntakeID = ci.IntakeID LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID
 WHERE ci.ChildID = @ChildID AND ci.Deleted = 0 ORDER BY ci.EntryDate DESC;
SELECT s.SessionID, s.SessionDate, ISNULL(p.ProgramName, '') AS ProgramName, ISNULL(v.ServiceName, '') AS ServiceName,
       s.SessionHours, s.NumberStaff, ISNULL(st.LastName || ', ' || st.FirstName, '') AS "StaffName:nvarchar"
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
  LEFT JOIN Programs p ON p.ProgramID = s.ProgramID LEFT JOIN Services v ON v.ServiceID = s.ServiceID
  LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID LEFT JOIN Staff st ON st.StaffID = ss.StaffID
 WHERE cs.ClientID = @ChildID AND cs.ClientTypeID = 2 AND cs.Deleted = 0 AND s.Deleted = 0
 ORDER BY s.SessionDate DESC, s.SessionID, st.LastName DESC, st.FirstName DESC;
SELECT r.ReferralID, r.ReferralDate, ISNULL(x.Name, '') AS ReferralType, r.Agency, r.NumberReferrals,
       st.LastName || ', ' || st.FirstName AS "StaffName:nvarchar"
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
  LEFT JOIN StaffReferrals sr ON sr.ReferralID = r.ReferralID LEFT JOIN Staff st ON st.StaffID = sr.StaffID
 WHERE r.ClientID = @ChildID AND r.ClientTypeID = 2 AND r.Deleted = 0
 ORDER BY r.ReferralDate DESC, r.ReferralID, st.LastName DESC, st.FirstName DESC;
SELECT NoteID, NoteDate, Subject, NoteText FROM Notes
 WHERE ClientID = @ChildID AND ClientTypeID = 2 AND Deleted = 0 ORDER BY NoteDate DESC;
GO

CREATE PROCEDURE proc_AllChildren
SELECT c.ChildID, c.ParticipantID, c.LastName, c.FirstName, c.MI, c.Sex, c.DOB, c.EthnicityID,
       ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ParentName:nvarchar"
  FROM Children c LEFT JOIN Participants p ON p.ParticipantID = c.ParticipantID
 WHERE c.Deleted = 0 ORDER BY c.LastName, c.FirstName;
GO

-- current: with a live child intake that has no exit date
CREATE PROCEDURE proc_CurrentChildren
SELECT c.ChildID, c.ParticipantID, c.LastName, c.FirstName, c.MI, c.Sex, c.DOB, c.EthnicityID,
       ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ParentName:nvarchar"
  FROM Children c LEFT JOIN Participants p ON p.ParticipantID = c.ParticipantID
 WHERE c.Deleted = 0 AND EXISTS (SELECT 1 FROM ChildIntakes ci WHERE ci.ChildID = c.ChildID AND ci.Deleted = 0 AND ci.ExitDate IS NULL)
 ORDER BY c.LastName, c.FirstName;
GO

-- the source child's records go to the target, then the source is removed
CREATE PROCEDURE proc_MergeChildren          -- @FromChildID, @ToChildID, @UserName
UPDATE ChildAliases SET ChildID = @ToChildID WHERE ChildID = @FromChildID;
UPDATE ChildIntakes SET ChildID = @ToChildID WHERE ChildID = @FromChildID;
UPDATE ClientSessions SET ClientID = @ToChildID WHERE ClientID = @FromChildID AND ClientTypeID = 2;
UPDATE Referrals SET ClientID = @ToChildID WHERE ClientID = @FromChildID AND ClientTypeID = 2;
UPDATE Notes SET ClientID = @ToChildID WHERE ClientID = @FromChildID AND ClientTypeID = 2;
UPDATE Interventions SET ClientID = @ToChildID WHERE ClientID = @FromChildID AND ClientTypeID = 2;
UPDATE Questionnaires SET ClientID = @ToChildID WHERE ClientID = @FromChildID AND ClientTypeID = 2;
UPDATE Children SET ModifiedBy = @UserName, ModifiedDate = GETDATE() WHERE ChildID = @ToChildID;
DELETE FROM Children WHERE ChildID = @FromChildID AND @FromChildID <> @ToChildID;
GO

-- ===== Aliases =====
CREATE PROCEDURE proc_GetAlias               -- @AliasID
SELECT ParticipantID, FirstName, MI, LastName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate, DeletedBy, DeletedDate
  FROM Aliases WHERE AliasID = @AliasID;
GO

CREATE PROCEDURE proc_InsertAlias            -- @AliasID out, @ParticipantID, @FirstName, @MI, @LastName, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Aliases (ParticipantID, FirstName, MI, LastName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ParticipantID, ISNULL(@FirstName, ''), ISNULL(@MI, ''), ISNULL(@LastName, ''), @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@AliasID";
GO

CREATE PROCEDURE proc_UpdateAlias            -- @AliasID, @ParticipantID, @FirstName, @MI, @LastName, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE Aliases SET ParticipantID = @ParticipantID, FirstName = ISNULL(@FirstName, ''), MI = ISNULL(@MI, ''),
       LastName = ISNULL(@LastName, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE AliasID = @AliasID;
GO

CREATE PROCEDURE proc_GetChildAlias          -- @AliasID
SELECT ChildID, FirstName, MI, LastName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate, DeletedBy, DeletedDate
  FROM ChildAliases WHERE AliasID = @AliasID;
GO

CREATE PROCEDURE proc_InsertChildAlias       -- @AliasID out, @ChildID, @FirstName, @MI, @LastName, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO ChildAliases (ChildID, FirstName, MI, LastName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ChildID, ISNULL(@FirstName, ''), ISNULL(@MI, ''), ISNULL(@LastName, ''), @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@AliasID";
GO

CREATE PROCEDURE proc_UpdateChildAlias       -- @AliasID, @ChildID, @FirstName, @MI, @LastName, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE ChildAliases SET ChildID = @ChildID, FirstName = ISNULL(@FirstName, ''), MI = ISNULL(@MI, ''),
       LastName = ISNULL(@LastName, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE AliasID = @AliasID;
GO

-- ===== Emergency contacts =====
CREATE PROCEDURE proc_GetEmerContact         -- @EmerContactID
SELECT ContactName, Relationship, Phone, Address, City, State, Zip, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM EmerContacts WHERE EmerContactID = @EmerContactID;
GO

CREATE PROCEDURE proc_InsertEmerContact      -- @EmerContactID out, @ParticipantID, ... (EmerContacts columns), @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO EmerContacts (ParticipantID, ContactName, Relationship, Address, City, State, Zip, Phone,
       CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@ParticipantID, ISNULL(@ContactName, ''), ISNULL(@Relationship, ''), ISNULL(@Address, ''), ISNULL(@City, ''),
        ISNULL(@State, ''), ISNULL(@Zip, ''), ISNULL(@Phone, ''), @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@EmerContactID";
GO

CREATE PROCEDURE proc_UpdateEmerContact      -- @EmerContactID, @ParticipantID, ... (EmerContacts columns), @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE EmerContacts SET ParticipantID = @ParticipantID, ContactName = ISNULL(@ContactName, ''),
       Relationship = ISNULL(@Relationship, ''), Address = ISNULL(@Address, ''), City = ISNULL(@City, ''),
       State = ISNULL(@State, ''), Zip = ISNULL(@Zip, ''), Phone = ISNULL(@Phone, ''),
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE EmerContactID = @EmerContactID;
GO

-- ===== Community members =====
-- 4 result sets: Member, Services, Referrals, Notes (client rows: ClientTypeID 4)
CREATE PROCEDURE proc_GetCommunityMember     -- @MemberID
SELECT IsCurrent, FirstName, MI, LastName, DOB, Sex, EthnicityID, TribeID, OptionalIdentifier, VictimTypeID, IsYouth,
       CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM CommunityMembers WHERE MemberID = @MemberID;
SELECT s.SessionID, s.SessionDate, ISNULL(p.ProgramName, '') AS ProgramName, ISNULL(v.ServiceName, '') AS ServiceName,
       s.SessionHours, s.NumberStaff
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
  LEFT JOIN Programs p ON p.ProgramID = s.ProgramID LEFT JOIN Services v ON v.ServiceID = s.ServiceID
 WHERE cs.ClientID = @MemberID AND cs.ClientTypeID = 4 AND cs.Deleted = 0 AND s.Deleted = 0
 ORDER BY s.SessionDate DESC, s.SessionID;
SELECT r.ReferralID, r.ReferralDate, ISNULL(x.Name, '') AS ReferralType, r.Agency, r.NumberReferrals
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
 WHERE r.ClientID = @MemberID AND r.ClientTypeID = 4 AND r.Deleted = 0 ORDER BY r.ReferralDate DESC, r.ReferralID;
SELECT NoteID, NoteDate, Subject, NoteText FROM Notes
 WHERE ClientID = @MemberID AND ClientTypeID = 4 AND Deleted = 0 ORDER BY NoteDate DESC;
GO

CREATE PROCEDURE proc_SaveCommunityMember    -- @MemberID in/out, @IsNew, ... (CommunityMembers columns), @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO CommunityMembers (IsCurrent, FirstName, MI, LastName, Sex, DOB, EthnicityID, TribeID, OptionalIdentifier,
       VictimTypeID, IsYouth, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @IsCurrent, ISNULL(@FirstName, ''), ISNULL(@MI, ''), ISNULL(@LastName, ''), ISNULL(@Sex, ''), @DOB, @EthnicityID,
       @TribeID, ISNULL(@OptionalIdentifier, ''), @VictimTypeID, @IsYouth, @UserName, @GetDate, @UserName, @GetDate
 WHERE @IsNew = 1;
UPDATE CommunityMembers SET IsCurrent = @IsCurrent, FirstName = ISNULL(@FirstName, ''), MI = ISNULL(@MI, ''),
       LastName = ISNULL(@LastName, ''), Sex = ISNULL(@Sex, ''), DOB = @DOB, EthnicityID = @EthnicityID, TribeID = @TribeID,
       OptionalIdentifier = ISNULL(@OptionalIdentifier, ''), VictimTypeID = @VictimTypeID, IsYouth = @IsYouth,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND MemberID = @MemberID;
SELECT last_insert_rowid() AS "@MemberID" WHERE @IsNew = 1;
GO

-- @AllMembers 0: current members only
CREATE PROCEDURE proc_GetCommunityMembers    -- @AllMembers
SELECT MemberID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier, VictimTypeID, IsYouth, IsCurrent
  FROM CommunityMembers WHERE Deleted = 0 AND (@AllMembers = 1 OR IsCurrent = 1) ORDER BY LastName, FirstName;
GO

-- ===== Client lists =====
-- 5 result sets: Participants, Children, Abusers, OptionalIDs, CommunityMembers; @All 0: current clients only
-- (with an open live intake / child intake / abuser intake; current community members)
CREATE PROCEDURE proc_GetClients             -- @All
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants p
 WHERE Deleted = 0 AND (@All = 1 OR EXISTS (SELECT 1 FROM Intakes i
                                             WHERE i.ParticipantID = p.ParticipantID AND i.Deleted = 0 AND i.ExitDate IS NULL))
 ORDER BY LastName, FirstName;
SELECT ChildID, ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Children c
 WHERE Deleted = 0 AND (@All = 1 OR EXISTS (SELECT 1 FROM ChildIntakes ci
                                             WHERE ci.ChildID = c.ChildID AND ci.Deleted = 0 AND ci.ExitDate IS NULL))
 ORDER BY LastName, FirstName;
SELECT AbuserID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Abusers a
 WHERE Deleted = 0 AND (@All = 1 OR EXISTS (SELECT 1 FROM AbuserIntakes ai
                                             WHERE ai.AbuserID = a.AbuserID AND ai.Deleted = 0 AND ai.ExitDate IS NULL))
 ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants p
 WHERE Deleted = 0 AND OptionalIdentifier <> ''
   AND (@All = 1 OR EXISTS (SELECT 1 FROM Intakes i WHERE i.ParticipantID = p.ParticipantID AND i.Deleted = 0 AND i.ExitDate IS NULL))
 ORDER BY OptionalIdentifier;
SELECT MemberID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM CommunityMembers
 WHERE Deleted = 0 AND (@All = 1 OR IsCurrent = 1) ORDER BY LastName, FirstName;
GO

-- 6 result sets: Participants, OptionalIDs, Children, Abusers, Community, IntakeData (the intakes of every kind of
-- client: ClientID, ClientTypeID, IntakeID as the client rows of sessions, referrals... name them)
CREATE PROCEDURE proc_GetAllClientsAndIntakeData
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 AND OptionalIdentifier <> '' ORDER BY OptionalIdentifier;
SELECT ChildID, ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Children
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT AbuserID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Abusers
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT MemberID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier, IsCurrent FROM CommunityMembers
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT i.ParticipantID AS ClientID, 1 AS ClientTypeID, i.IntakeID, i.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName,
       i.EntryDate, i.ExitDate
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
  LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID WHERE i.Deleted = 0
UNION ALL
SELECT ci.ChildID, 2, ci.ChildIntakeID, i.ShelterID, ISNULL(sh.ShelterName, ''), ci.EntryDate, ci.ExitDate
  FROM ChildIntakes ci JOIN Children c ON c.ChildID = ci.ChildID AND c.Deleted = 0
  LEFT JOIN Intakes i ON i.IntakeID = ci.IntakeID LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID WHERE ci.Deleted = 0
UNION ALL
SELECT ai.AbuserID, 3, ai.AbuserIntakeID, NULL, '', ai.EntryDate, ai.ExitDate
  FROM AbuserIntakes ai JOIN Abusers a ON a.AbuserID = ai.AbuserID AND a.Deleted = 0 WHERE ai.Deleted = 0
 ORDER BY 2, 1, 6 DESC;
GO

-- 3 result sets: Participants, OptionalIDs, IntakeData (the participants' intakes)
CREATE PROCEDURE proc_GetAllParticipantsAndIntakeData
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 AND OptionalIdentifier <> '' ORDER BY OptionalIdentifier;
SELECT i.ParticipantID, i.IntakeID, i.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName, i.EntryDate, i.ExitDate
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
  LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID WHERE i.Deleted = 0
 ORDER BY i.ParticipantID, i.EntryDate DESC;
GO

-- The clients with activity in the period (@FromDate, @ToDate): a live stay overlapping it, or (ByEditDate) a record
-- changed in it; result sets as proc_GetAllClientsAndIntakeData / proc_GetAllParticipantsAndIntakeData.
CREATE PROCEDURE proc_GetActivityClients
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants p WHERE Deleted = 0
   AND EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = 1 AND ci.ClientID = p.ParticipantID AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate))
 ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants p WHERE Deleted = 0 AND OptionalIdentifier <> ''
   AND EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = 1 AND ci.ClientID = p.ParticipantID AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate))
 ORDER BY OptionalIdentifier;
SELECT ChildID, ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Children c WHERE Deleted = 0
   AND EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = 2 AND ci.ClientID = c.ChildID AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate))
 ORDER BY LastName, FirstName;
SELECT AbuserID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Abusers a WHERE Deleted = 0
   AND EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = 3 AND ci.ClientID = a.AbuserID AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate))
 ORDER BY LastName, FirstName;
SELECT MemberID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier, IsCurrent FROM CommunityMembers
 WHERE Deleted = 0 AND IsCurrent = 1 ORDER BY LastName, FirstName;
SELECT ci.ClientID, ci.ClientTypeID, ci.IntakeID, ci.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName, ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci LEFT JOIN Shelters sh ON sh.ShelterID = ci.ShelterID
 WHERE ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate) ORDER BY 2, 1, 6 DESC;
GO

CREATE PROCEDURE proc_GetActivityClientsByEditDate
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 AND OptionalIdentifier <> '' AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY OptionalIdentifier;
SELECT ChildID, ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Children
 WHERE Deleted = 0 AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY LastName, FirstName;
SELECT AbuserID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Abusers
 WHERE Deleted = 0 AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY LastName, FirstName;
SELECT MemberID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier, IsCurrent FROM CommunityMembers
 WHERE Deleted = 0 AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY LastName, FirstName;
SELECT ci.ClientID, ci.ClientTypeID, ci.IntakeID, ci.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName, ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci LEFT JOIN Shelters sh ON sh.ShelterID = ci.ShelterID ORDER BY 2, 1, 6 DESC;
GO

CREATE PROCEDURE proc_GetActivityParticipants
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants p WHERE Deleted = 0
   AND EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = 1 AND ci.ClientID = p.ParticipantID AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate))
 ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants p WHERE Deleted = 0 AND OptionalIdentifier <> ''
   AND EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = 1 AND ci.ClientID = p.ParticipantID AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate))
 ORDER BY OptionalIdentifier;
SELECT ci.ClientID AS ParticipantID, ci.IntakeID, ci.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName, ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci LEFT JOIN Shelters sh ON sh.ShelterID = ci.ShelterID
 WHERE ci.ClientTypeID = 1 AND ci.EntryDate <= @ToDate AND (ci.ExitDate IS NULL OR ci.ExitDate >= @FromDate) ORDER BY 1, 5 DESC;
GO

CREATE PROCEDURE proc_GetActivityParticipantsByEditDate
SELECT ParticipantID, LastName, FirstName, MI, Sex, DOB, EthnicityID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY LastName, FirstName;
SELECT ParticipantID, OptionalIdentifier FROM Participants
 WHERE Deleted = 0 AND OptionalIdentifier <> '' AND ModifiedDate BETWEEN @FromDate AND @ToDate ORDER BY OptionalIdentifier;
SELECT ci.ClientID AS ParticipantID, ci.IntakeID, ci.ShelterID, ISNULL(sh.ShelterName, '') AS ShelterName, ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci LEFT JOIN Shelters sh ON sh.ShelterID = ci.ShelterID WHERE ci.ClientTypeID = 1 ORDER BY 1, 5 DESC;
GO
