-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the staff and organization area - staff members, credentials,
-- training, presentations, topics, volunteers, grants, grantors, report narratives, organization data, TANF values,
-- delinquent settings and data. Format: see the comment at the top of schema.sql.

-- ===== Staff members =====
CREATE PROCEDURE proc_InsertStaffMember      -- @StaffID out, @FirstName, @MI, @LastName, @Title, @ServiceProvider, @Status, @DateLeft, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Staff (FirstName, MI, LastName, Title, ServiceProvider, Status, DateLeft, Active, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (ISNULL(@FirstName, ''), ISNULL(@MI, ''), ISNULL(@LastName, ''), ISNULL(@Title, ''), @ServiceProvider, @Status, @DateLeft,
        @DateLeft IS NULL, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate);
SELECT last_insert_rowid() AS "@StaffID";
GO

-- the requirements are re-sent in full after the update
CREATE PROCEDURE proc_UpdateStaffMember      -- same parameters, @StaffID in
SELECT GETDATE() AS "@GetDate";
UPDATE Staff SET FirstName = ISNULL(@FirstName, ''), MI = ISNULL(@MI, ''), LastName = ISNULL(@LastName, ''), Title = ISNULL(@Title, ''),
       ServiceProvider = @ServiceProvider, Status = @Status, DateLeft = @DateLeft, Active = @DateLeft IS NULL,
       ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE StaffID = @StaffID;
DELETE FROM StaffRequirements WHERE StaffID = @StaffID;
GO

CREATE PROCEDURE proc_InsertStaffRequirement -- @StaffID, @RequirementID, @CompletedDate, @DueDate
INSERT OR REPLACE INTO StaffRequirements (StaffID, RequirementID, DueDate, CompletedDate) VALUES (@StaffID, @RequirementID, @DueDate, @CompletedDate);
GO

-- two result sets of (ID, Name): current service providers, all service providers
CREATE PROCEDURE proc_FillStaffLookups
SELECT StaffID AS ID, LastName || ', ' || FirstName AS Name FROM Staff
 WHERE ServiceProvider = 1 AND Active = 1 AND Deleted = 0 ORDER BY LastName, FirstName;
SELECT StaffID AS ID, LastName || ', ' || FirstName AS Name FROM Staff
 WHERE ServiceProvider = 1 AND Deleted = 0 ORDER BY LastName, FirstName;
GO

CREATE PROCEDURE proc_GetStaffMember         -- @StaffID
SELECT FirstName, MI, LastName, Title, ServiceProvider, Status, DateLeft, CreatedDate, CreatedBy, ModifiedBy, ModifiedDate
  FROM Staff WHERE StaffID = @StaffID;
GO

CREATE PROCEDURE proc_GetStaffRequirements   -- @StaffID
SELECT sr.RequirementID, sr.CompletedDate, sr.DueDate, c.Credential AS RequirementName, c.Frequency
  FROM StaffRequirements sr JOIN Credentials c ON c.CredentialID = sr.RequirementID
 WHERE sr.StaffID = @StaffID AND c.Deleted = 0 ORDER BY c.Credential;
GO

-- one row per requirement (one row with NULL requirement columns when none); StaffIDse NULL when no personnel data
CREATE PROCEDURE proc_GetStaffMemberExt      -- @StaffID
SELECT s.FirstName, s.MI, s.LastName, s.Title, s.ServiceProvider, s.Status, s.DateLeft, s.CreatedDate, s.CreatedBy, s.ModifiedBy, s.ModifiedDate,
       se.StaffID AS StaffIDse, se.Address, se.City, se.State, se.Zip, se.WorkPhone, se.Ext, se.MobilePhone, se.HomePhone, se.Email,
       se.DOB, se.HireDate, se.LastEvalDate, se.Rehire, se.RehireComment,
       se.CreatedBy AS CreatedBySe, se.CreatedDate AS CreatedDateSe, se.ModifiedBy AS ModifiedBySe, se.ModifiedDate AS ModifiedDateSe,
       r.StaffID AS StaffIDsr, r.RequirementID, r.Credential AS RequirementName, r.DueDate, r.CompletedDate, r.Frequency
  FROM Staff s LEFT JOIN StaffExt se ON se.StaffID = s.StaffID
  LEFT JOIN (SELECT sr.StaffID, sr.RequirementID, sr.DueDate, sr.CompletedDate, c.Credential, c.Frequency
               FROM StaffRequirements sr JOIN Credentials c ON c.CredentialID = sr.RequirementID WHERE c.Deleted = 0) r ON r.StaffID = s.StaffID
 WHERE s.StaffID = @StaffID ORDER BY r.Credential;
GO

CREATE PROCEDURE proc_InsertStaffMemberExt   -- @StaffID, @Address, @City, @State, @Zip, @WorkPhone, @Ext, @MobilePhone, @HomePhone, @Email, @Rehire, @RehireComment, @DOB, @HireDate, @LastEvalDate, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT OR REPLACE INTO StaffExt (StaffID, Address, City, State, Zip, WorkPhone, Ext, MobilePhone, HomePhone, Email, Rehire, RehireComment,
       DOB, HireDate, LastEvalDate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@StaffID, ISNULL(@Address, ''), ISNULL(@City, ''), ISNULL(@State, ''), ISNULL(@Zip, ''), ISNULL(@WorkPhone, ''), ISNULL(@Ext, ''),
        ISNULL(@MobilePhone, ''), ISNULL(@HomePhone, ''), ISNULL(@Email, ''), @Rehire, ISNULL(@RehireComment, ''),
        @DOB, @HireDate, @LastEvalDate, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate);
GO

CREATE PROCEDURE proc_UpdateStaffMemberExt   -- same parameters
SELECT GETDATE() AS "@GetDate";
UPDATE StaffExt SET Address = ISNULL(@Address, ''), City = ISNULL(@City, ''), State = ISNULL(@State, ''), Zip = ISNULL(@Zip, ''),
       WorkPhone = ISNULL(@WorkPhone, ''), Ext = ISNULL(@Ext, ''), MobilePhone = ISNULL(@MobilePhone, ''), HomePhone = ISNULL(@HomePhone, ''),
       Email = ISNULL(@Email, ''), Rehire = @Rehire, RehireComment = ISNULL(@RehireComment, ''), DOB = @DOB, HireDate = @HireDate,
       LastEvalDate = @LastEvalDate, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE StaffID = @StaffID;
GO

CREATE PROCEDURE proc_GetStaffMembers        -- live staff
SELECT StaffID, LastName, FirstName, MI, LastName || ', ' || FirstName AS Name, Title, ServiceProvider, Status, DateLeft, Active
  FROM Staff WHERE Deleted = 0 ORDER BY LastName, FirstName;
GO

-- current staff with their personnel data, and their requirements
CREATE PROCEDURE proc_GetStaffMembersExt
SELECT s.StaffID, s.LastName, s.FirstName, s.MI, s.LastName || ', ' || s.FirstName AS Name, s.Title, s.ServiceProvider, s.Status,
       se.Address, se.City, se.State, se.Zip, se.WorkPhone, se.Ext, se.MobilePhone, se.HomePhone, se.Email, se.DOB, se.HireDate, se.LastEvalDate,
       se.Rehire, se.RehireComment
  FROM Staff s LEFT JOIN StaffExt se ON se.StaffID = s.StaffID
 WHERE s.Active = 1 AND s.Deleted = 0 ORDER BY s.LastName, s.FirstName;
SELECT sr.StaffID, sr.RequirementID, c.Credential AS RequirementName, c.Frequency, sr.DueDate, sr.CompletedDate
  FROM StaffRequirements sr JOIN Credentials c ON c.CredentialID = sr.RequirementID JOIN Staff s ON s.StaffID = sr.StaffID
 WHERE s.Active = 1 AND s.Deleted = 0 AND c.Deleted = 0 ORDER BY sr.StaffID, c.Credential;
GO

-- ===== Credentials (training subjects and staff requirements: Frequency > -2) =====
-- one row per staff member holding the credential as a requirement (one row with StaffID NULL when none)
CREATE PROCEDURE proc_GetCredential          -- @CredentialID
SELECT c.Credential, c.Frequency, c.IsSubject, c.IsCurrent, c.CreatedBy, c.CreatedDate, c.ModifiedBy, c.ModifiedDate, sr.StaffID
  FROM Credentials c LEFT JOIN StaffRequirements sr ON sr.RequirementID = c.CredentialID
 WHERE c.CredentialID = @CredentialID ORDER BY sr.StaffID;
GO

CREATE PROCEDURE proc_GetCredentials         -- @CurrentOnly bit; credentials, current staff
SELECT CredentialID, Credential, Frequency, Frequency > -2 AS "IsRequirement:bit", IsSubject, IsCurrent, ModifiedBy, ModifiedDate
  FROM Credentials WHERE Deleted = 0 AND (@CurrentOnly = 0 OR IsCurrent = 1) ORDER BY Credential;
SELECT StaffID, LastName || ', ' || FirstName AS Name, Title FROM Staff WHERE Active = 1 AND Deleted = 0 ORDER BY LastName, FirstName;
GO

CREATE PROCEDURE proc_InsertCredential       -- @CredentialID out, @Credential, @Frequency, @IsSubject, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Credentials (Credential, Frequency, IsSubject, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (ISNULL(@Credential, ''), @Frequency, @IsSubject, @IsCurrent, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate);
SELECT last_insert_rowid() AS "@CredentialID";
GO

CREATE PROCEDURE proc_UpdateCredential       -- same parameters, @CredentialID in
SELECT GETDATE() AS "@GetDate";
UPDATE Credentials SET Credential = ISNULL(@Credential, ''), Frequency = @Frequency, IsSubject = @IsSubject, IsCurrent = @IsCurrent,
       ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE CredentialID = @CredentialID;
GO

-- additive: a staff member who already holds the requirement keeps its dates
CREATE PROCEDURE proc_AddStaffRequirement    -- @RequirementID, @StaffID
INSERT OR IGNORE INTO StaffRequirements (StaffID, RequirementID) VALUES (@StaffID, @RequirementID);
GO

-- ===== Training =====
CREATE PROCEDURE proc_GetTrainingSession     -- @SessionID; the session, its staff
SELECT SubjectID, SessionDate, SessionHours, PrepHours, SessionNote, Facilitators, OnSite, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate,
       DeletedBy, DeletedDate
  FROM TrainingSessions WHERE SessionID = @SessionID;
SELECT StaffID FROM StaffTraining WHERE SessionID = @SessionID;
GO

-- @PrepHours -1 (none) is stored as NULL; the staff are re-sent in full after an update
CREATE PROCEDURE proc_SaveTrainingSession    -- @IsNew, @SessionID in/out, @SubjectID, @SessionDate, @SessionHours, @PrepHours, @OnSite, @SessionNote, @Facilitators, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE TrainingSessions SET SubjectID = @SubjectID, SessionDate = @SessionDate, SessionHours = @SessionHours,
       PrepHours = CASE WHEN @PrepHours < 0 THEN NULL ELSE @PrepHours END, OnSite = @OnSite, SessionNote = ISNULL(@SessionNote, ''),
       Facilitators = ISNULL(@Facilitators, ''), ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND SessionID = @SessionID;
DELETE FROM StaffTraining WHERE @IsNew = 0 AND SessionID = @SessionID;
INSERT INTO TrainingSessions (SubjectID, SessionDate, SessionHours, PrepHours, OnSite, SessionNote, Facilitators, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @SubjectID, @SessionDate, @SessionHours, CASE WHEN @PrepHours < 0 THEN NULL ELSE @PrepHours END, @OnSite, ISNULL(@SessionNote, ''),
       ISNULL(@Facilitators, ''), ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@SessionID" WHERE @IsNew = 1;
GO

CREATE PROCEDURE proc_InsertStaffTraining    -- @SessionID, @StaffID
INSERT OR REPLACE INTO StaffTraining (SessionID, StaffID) VALUES (@SessionID, @StaffID);
GO

-- the session completes the staff member's requirement of its subject
CREATE PROCEDURE proc_UpdateStaffRequirement -- @RequirementID, @CompletedDate, @StaffID
UPDATE StaffRequirements SET CompletedDate = @CompletedDate WHERE StaffID = @StaffID AND RequirementID = @RequirementID;
GO

-- live sessions by session date (@BySessionDate = 1) or by last change
CREATE PROCEDURE proc_GetTrainingSessions    -- @FromDate, @ToDate, @BySessionDate
SELECT t.SessionID, t.SubjectID, c.Credential AS Subject, t.SessionDate, t.SessionHours, t.PrepHours, t.OnSite, t.Facilitators, t.SessionNote,
       (SELECT COUNT(*) FROM StaffTraining st WHERE st.SessionID = t.SessionID) AS "Attendees:int", t.ModifiedBy, t.ModifiedDate
  FROM TrainingSessions t LEFT JOIN Credentials c ON c.CredentialID = t.SubjectID
 WHERE t.Deleted = 0 AND CASE WHEN @BySessionDate = 1 THEN t.SessionDate ELSE t.ModifiedDate END BETWEEN @FromDate AND @ToDate
 ORDER BY t.SessionDate;
GO

CREATE PROCEDURE proc_GetTrainingLists       -- current staff, current subjects
SELECT StaffID, LastName || ', ' || FirstName AS Name, Title FROM Staff WHERE Active = 1 AND Deleted = 0 ORDER BY LastName, FirstName;
SELECT CredentialID AS SubjectID, Credential AS Subject, Frequency FROM Credentials
 WHERE IsSubject = 1 AND IsCurrent = 1 AND Deleted = 0 ORDER BY Credential;
GO

-- current staff holding requirement @SubjectID that a session on @SessionDate would complete (never completed, or before)
CREATE PROCEDURE proc_GetStaffTrainingRequirements  -- @SessionDate, @SubjectID
SELECT s.StaffID, s.LastName || ', ' || s.FirstName AS Name, sr.RequirementID, c.Credential AS RequirementName, sr.DueDate, sr.CompletedDate
  FROM StaffRequirements sr JOIN Staff s ON s.StaffID = sr.StaffID JOIN Credentials c ON c.CredentialID = sr.RequirementID
 WHERE sr.RequirementID = @SubjectID AND s.Active = 1 AND s.Deleted = 0
   AND (sr.CompletedDate IS NULL OR sr.CompletedDate < @SessionDate)
 ORDER BY s.LastName, s.FirstName;
GO

CREATE PROCEDURE proc_InsertFacilitator      -- @FacilitatorID out, @Facilitator, @IsCurrent, @UserName (a duplicate name fails with 2627)
INSERT INTO Facilitators (Facilitator, IsCurrent, CreatedBy, ModifiedBy) VALUES (@Facilitator, @IsCurrent, ISNULL(@UserName, ''), ISNULL(@UserName, ''));
SELECT last_insert_rowid() AS "@FacilitatorID";
GO

CREATE PROCEDURE proc_UpdateFacilitator      -- @FacilitatorID, @Facilitator, @IsCurrent, @UserName
UPDATE Facilitators SET Facilitator = @Facilitator, IsCurrent = @IsCurrent, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = GETDATE()
 WHERE FacilitatorID = @FacilitatorID;
GO

-- ===== Presentations and topics =====
CREATE PROCEDURE proc_GetPresentation        -- @PresentationID; the presentation, its staff, its topics
SELECT PresentationDate, PresentationHours, PrepHours, NumberAttended, Location, Note, IsPresentation, YouthTargeted,
       CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM Presentations WHERE PresentationID = @PresentationID;
SELECT StaffID FROM StaffPresentations WHERE PresentationID = @PresentationID;
SELECT TopicID FROM PresentationTopics WHERE PresentationID = @PresentationID;
GO

-- the staff and topics are re-sent in full after an update
CREATE PROCEDURE proc_SavePresentation       -- @PresentationID in/out, @IsNew, @PresentationDate, @PresentationHours, @PrepHours, @NumberAttended, @Location, @YouthTargeted, @Note, @IsPresentation, @UserName; out @GetDAte
SELECT GETDATE() AS "@GetDate";
UPDATE Presentations SET PresentationDate = @PresentationDate, PresentationHours = @PresentationHours, PrepHours = @PrepHours,
       NumberAttended = @NumberAttended, Location = ISNULL(@Location, ''), YouthTargeted = @YouthTargeted, Note = ISNULL(@Note, ''),
       IsPresentation = @IsPresentation, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND PresentationID = @PresentationID;
DELETE FROM StaffPresentations WHERE @IsNew = 0 AND PresentationID = @PresentationID;
DELETE FROM PresentationTopics WHERE @IsNew = 0 AND PresentationID = @PresentationID;
INSERT INTO Presentations (PresentationDate, PresentationHours, PrepHours, NumberAttended, Location, YouthTargeted, Note, IsPresentation,
       CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @PresentationDate, @PresentationHours, @PrepHours, @NumberAttended, ISNULL(@Location, ''), @YouthTargeted, ISNULL(@Note, ''), @IsPresentation,
       ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@PresentationID" WHERE @IsNew = 1;
GO

CREATE PROCEDURE proc_InsertStaffPresentation  -- @PresentationID, @StaffID
INSERT OR REPLACE INTO StaffPresentations (PresentationID, StaffID) VALUES (@PresentationID, @StaffID);
GO

CREATE PROCEDURE proc_InsertPresentationTopic  -- @PresentationID, @TopicID
INSERT OR REPLACE INTO PresentationTopics (PresentationID, TopicID) VALUES (@PresentationID, @TopicID);
GO

-- live presentations by presentation date (@ByPresentationDate = 1) or by last change
CREATE PROCEDURE proc_GetPresentations       -- @FromDate, @ToDate, @ByPresentationDate
SELECT p.PresentationID, p.PresentationDate, p.PresentationHours, p.PrepHours, p.NumberAttended, p.Location, p.YouthTargeted, p.IsPresentation,
       p.Note, (SELECT group_concat(t.Topic, ', ') FROM PresentationTopics pt JOIN xTopic t ON t.TopicID = pt.TopicID
                 WHERE pt.PresentationID = p.PresentationID) AS "TopicList:nvarchar",
       (SELECT group_concat(s.LastName || ', ' || s.FirstName, '; ') FROM StaffPresentations sp JOIN Staff s ON s.StaffID = sp.StaffID
         WHERE sp.PresentationID = p.PresentationID) AS "StaffList:nvarchar", p.ModifiedBy, p.ModifiedDate
  FROM Presentations p
 WHERE p.Deleted = 0 AND CASE WHEN @ByPresentationDate = 1 THEN p.PresentationDate ELSE p.ModifiedDate END BETWEEN @FromDate AND @ToDate
 ORDER BY p.PresentationDate;
GO

CREATE PROCEDURE proc_GetPresentationLists   -- current staff, topics
SELECT StaffID, LastName || ', ' || FirstName AS Name, Title FROM Staff WHERE Active = 1 AND Deleted = 0 ORDER BY LastName, FirstName;
SELECT TopicID, Topic, Active AS IsCurrent FROM xTopic ORDER BY Topic;
GO

CREATE PROCEDURE proc_InsertTopic            -- @TopicID out, @Topic, @IsCurrent, @UserName (a duplicate name fails with 2627)
INSERT INTO xTopic (Topic, Active, CreatedBy, ModifiedBy) VALUES (@Topic, @IsCurrent, ISNULL(@UserName, ''), ISNULL(@UserName, ''));
SELECT last_insert_rowid() AS "@TopicID";
GO

CREATE PROCEDURE proc_UpdateTopic            -- @TopicID, @Topic, @IsCurrent, @UserName
UPDATE xTopic SET Topic = @Topic, Active = @IsCurrent, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = GETDATE() WHERE TopicID = @TopicID;
GO

-- ===== Volunteers =====
-- one row per staff volunteer
CREATE PROCEDURE proc_GetVolunteerActivity   -- @ActivityID
SELECT a.Activity, a.ActivityDate, a.OneTimeVolunteers, a.OneTimeHours, a.CreatedBy, a.CreatedDate, a.ModifiedBy, a.ModifiedDate, v.StaffID, v.Hours
  FROM VolunteerActivities a LEFT JOIN VolunteerHours v ON v.ActivityID = a.ActivityID
 WHERE a.ActivityID = @ActivityID ORDER BY v.StaffID;
GO

-- the staff hours are re-sent in full after an update
CREATE PROCEDURE proc_SaveVolunteerActivity  -- @ActivityID in/out, @IsNew, @Activity, @ActivityDate, @OneTimeVolunteers, @OneTimeHours, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE VolunteerActivities SET Activity = ISNULL(@Activity, ''), ActivityDate = @ActivityDate, OneTimeVolunteers = @OneTimeVolunteers,
       OneTimeHours = @OneTimeHours, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND ActivityID = @ActivityID;
DELETE FROM VolunteerHours WHERE @IsNew = 0 AND ActivityID = @ActivityID;
INSERT INTO VolunteerActivities (Activity, ActivityDate, OneTimeVolunteers, OneTimeHours, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@Activity, ''), @ActivityDate, @OneTimeVolunteers, @OneTimeHours, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@ActivityID" WHERE @IsNew = 1;
GO

CREATE PROCEDURE proc_InsertVolunteer        -- @ActivityID, @StaffID, @Hours
INSERT OR REPLACE INTO VolunteerHours (ActivityID, StaffID, Hours) VALUES (@ActivityID, @StaffID, @Hours);
GO

-- live activities by activity date (@ByActivityDate = 1) or by last change, with their volunteer totals
CREATE PROCEDURE proc_GetVolunteerActivities -- @FromDate, @ToDate, @ByActivityDate
SELECT a.ActivityID, a.Activity, a.ActivityDate, a.OneTimeVolunteers, a.OneTimeHours,
       (SELECT COUNT(*) FROM VolunteerHours v WHERE v.ActivityID = a.ActivityID) AS "StaffVolunteers:int",
       (SELECT ifnull(SUM(v.Hours), 0) FROM VolunteerHours v WHERE v.ActivityID = a.ActivityID) AS "StaffHours:float",
       a.ModifiedBy, a.ModifiedDate
  FROM VolunteerActivities a
 WHERE a.Deleted = 0 AND CASE WHEN @ByActivityDate = 1 THEN a.ActivityDate ELSE a.ModifiedDate END BETWEEN @FromDate AND @ToDate
 ORDER BY a.ActivityDate;
GO

-- staff members who can log volunteer hours: the current staff
CREATE PROCEDURE proc_GetVolunteers
SELECT StaffID, LastName || ', ' || FirstName AS Name, Title, Status FROM Staff WHERE Active = 1 AND Deleted = 0 ORDER BY LastName, FirstName;
GO

-- ===== Grants and grantors =====
-- one row per target (one row with NULL target columns when none); the grant's surveys
CREATE PROCEDURE proc_GetGrant               -- @GrantID
SELECT g.GrantorID, g.ContractNumber, g.GrantStart, g.GrantEnd, g.Prorate, g.CreatedBy, g.CreatedDate, g.ModifiedBy, g.ModifiedDate,
       t.TargetTypeID, t.TargetID
  FROM Grants g LEFT JOIN GrantTargets t ON t.GrantID = g.GrantID
 WHERE g.GrantID = @GrantID ORDER BY t.TargetTypeID, t.TargetID;
SELECT SurveyID FROM GrantSurveys WHERE GrantID = @GrantID;
GO

CREATE PROCEDURE proc_InsertGrant            -- @GrantID out, @GrantorID, @ContractNumber, @GrantStart, @GrantEnd, @Prorate, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Grants (GrantorID, ContractNumber, GrantStart, GrantEnd, Prorate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (@GrantorID, ISNULL(@ContractNumber, ''), @GrantStart, @GrantEnd, @Prorate, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate);
SELECT last_insert_rowid() AS "@GrantID";
GO

-- the targets and surveys are re-sent in full after the update
CREATE PROCEDURE proc_UpdateGrant            -- same parameters, @GrantID in
SELECT GETDATE() AS "@GetDate";
UPDATE Grants SET GrantorID = @GrantorID, ContractNumber = ISNULL(@ContractNumber, ''), GrantStart = @GrantStart, GrantEnd = @GrantEnd,
       Prorate = @Prorate, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE GrantID = @GrantID;
DELETE FROM GrantTargets WHERE GrantID = @GrantID;
DELETE FROM GrantSurveys WHERE GrantID = @GrantID;
GO

CREATE PROCEDURE proc_InsertGrantTarget      -- @GrantID, @TargetID, @TargetTypeID (1 shelter, 2 program, 3 service, 4 staff)
INSERT OR REPLACE INTO GrantTargets (GrantID, TargetTypeID, TargetID) VALUES (@GrantID, @TargetTypeID, @TargetID);
GO

CREATE PROCEDURE proc_InsertGrantSurveys     -- @GrantID, @SurveyID
INSERT OR REPLACE INTO GrantSurveys (GrantID, SurveyID) VALUES (@GrantID, @SurveyID);
GO

CREATE PROCEDURE proc_SaveGrantor            -- @GrantorID in/out, @Grantor, @UserName, @IsNew; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Grantors SET Grantor = ISNULL(@Grantor, ''), ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND GrantorID = @GrantorID;
INSERT INTO Grantors (Grantor, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@Grantor, ''), ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@GrantorID" WHERE @IsNew = 1;
GO

-- @GetDate is the grantor's save date (input here); a negative @GrantorServiceID is a new service; @IsDeleted soft-deletes it
CREATE PROCEDURE proc_SaveGrantorService     -- @GetDate, @GrantorID, @UserName, @GrantorServiceID in/out, @GrantorService, @IsCurrent, @IsDeleted
UPDATE GrantorServices SET GrantorService = ISNULL(@GrantorService, ''), IsCurrent = @IsCurrent, ModifiedBy = ISNULL(@UserName, ''),
       ModifiedDate = @GetDate
 WHERE GrantorServiceID = @GrantorServiceID;
INSERT INTO GrantorServices (GrantorID, GrantorService, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @GrantorID, ISNULL(@GrantorService, ''), @IsCurrent, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE @GrantorServiceID < 0;
SELECT last_insert_rowid() AS "@GrantorServiceID" WHERE @GrantorServiceID < 0;
UPDATE GrantorServices SET Deleted = 1, DeletedBy = ISNULL(@UserName, ''), DeletedDate = @GetDate
 WHERE GrantorServiceID = @GrantorServiceID AND @IsDeleted = 1;
GO

-- live surveys, grantors, grantor services and grants
CREATE PROCEDURE proc_GetGrantorLists
SELECT SurveyID, SurveyName, IsCurrent, IsAnonymous FROM Surveys WHERE Deleted = 0 ORDER BY SurveyName;
SELECT GrantorID, Grantor, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM Grantors WHERE Deleted = 0 ORDER BY Grantor;
SELECT gs.GrantorServiceID, gs.GrantorID, gs.GrantorService, gs.IsCurrent, gs.CreatedBy, gs.CreatedDate
  FROM GrantorServices gs JOIN Grantors g ON g.GrantorID = gs.GrantorID
 WHERE gs.Deleted = 0 AND g.Deleted = 0 ORDER BY gs.GrantorID, gs.GrantorService;
SELECT gr.GrantID, gr.GrantorID, g.Grantor, gr.ContractNumber, gr.GrantStart, gr.GrantEnd, gr.Prorate
  FROM Grants gr JOIN Grantors g ON g.GrantorID = gr.GrantorID
 WHERE gr.Deleted = 0 AND g.Deleted = 0 ORDER BY g.Grantor, gr.GrantStart;
GO

-- ===== Report narratives =====
CREATE PROCEDURE proc_GetReportNarrative     -- @NarrativeID
SELECT ReportNumber, Item, ReportDate, Narrative, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM ReportNarratives WHERE NarrativeID = @NarrativeID;
GO

-- @NarrativeID 0 is a new narrative
CREATE PROCEDURE proc_SaveReportNarrative    -- @NarrativeID in/out, @ReportNumber, @Item, @ReportDate, @Narrative, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE ReportNarratives SET ReportNumber = @ReportNumber, Item = ISNULL(@Item, ''), ReportDate = @ReportDate, Narrative = ISNULL(@Narrative, ''),
       ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE NarrativeID = @NarrativeID;
INSERT INTO ReportNarratives (ReportNumber, Item, ReportDate, Narrative, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ReportNumber, ISNULL(@Item, ''), @ReportDate, ISNULL(@Narrative, ''), ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE @NarrativeID = 0;
SELECT last_insert_rowid() AS "@NarrativeID" WHERE @NarrativeID = 0;
GO

-- live narratives by report date (@ByReportDate = 1) or by last change
CREATE PROCEDURE proc_GetReportNarratives    -- @StartDate, @EndDate, @ByReportDate
SELECT NarrativeID, ReportNumber, Item, ReportDate, Narrative, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate FROM ReportNarratives
 WHERE Deleted = 0 AND CASE WHEN @ByReportDate = 1 THEN ReportDate ELSE ModifiedDate END BETWEEN @StartDate AND @EndDate
 ORDER BY ReportDate, ReportNumber, Item;
GO

-- ===== Organization, TANF, delinquent settings =====
CREATE PROCEDURE proc_GetOrganizationData
SELECT Item, ItemValue FROM zsOrganization;
GO

CREATE PROCEDURE proc_SaveOrganizationData   -- @Organization, @Address1, @Address2, @City, @State, @Zip, @Phone, @Fax, @County, @Director, @Email
INSERT OR REPLACE INTO zsOrganization (Item, ItemValue) VALUES
    ('Organization', ISNULL(@Organization, '')), ('Address1', ISNULL(@Address1, '')), ('Address2', ISNULL(@Address2, '')),
    ('City', ISNULL(@City, '')), ('State', ISNULL(@State, '')), ('Zip', ISNULL(@Zip, '')), ('Phone', ISNULL(@Phone, '')),
    ('Fax', ISNULL(@Fax, '')), ('County', ISNULL(@County, '')), ('Director', ISNULL(@Director, '')), ('Email', ISNULL(@Email, ''));
GO

CREATE PROCEDURE proc_GetTANFvalues
SELECT BaseLevel, Increment, PercentFPL, ModifiedBy, ModifiedDate FROM TANF;
GO

CREATE PROCEDURE proc_SaveTanfValues         -- @BaseLevel, @Increment, @PercentFPL, @UserName
UPDATE TANF SET BaseLevel = @BaseLevel, Increment = @Increment, PercentFPL = @PercentFPL, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = GETDATE();
GO

-- exactly these three columns: their names are the settings' keys
CREATE PROCEDURE proc_GetPrompts
SELECT MaxDaysToComplete, MaxDaysInactive, MaxDaysSinceCall FROM zsPrompts;
GO

CREATE PROCEDURE proc_UpdatePrompts          -- @MaxDaysToComplete, @MaxDaysInactive, @MaxDaysSinceCall
UPDATE zsPrompts SET MaxDaysToComplete = @MaxDaysToComplete, MaxDaysInactive = @MaxDaysInactive, MaxDaysSinceCall = @MaxDaysSinceCall;
GO

-- Overdue work, with the thresholds of zsPrompts (days before today):
--   IntakeData           live intakes whose entry data is incomplete MaxDaysToComplete days after entry, or whose exit
--                        data is incomplete MaxDaysToComplete days after exit;
--   ExtendedCrisis       open intakes past the projected end of a begun, uncompleted phase, without an extension waiver;
--   InactiveNonResidents open intakes never given a bed whose last service (else entry) is MaxDaysInactive days old;
--   UnlinkedCalls        live calls with a shelter request accepted (as proc_GetUnlinkedIntakeCalls), not linked to an
--                        intake nor marked no-show, MaxDaysSinceCall days after the call.
CREATE PROCEDURE proc_GetDelinquentData
SELECT i.IntakeID, i.ParticipantID, p.LastName || ', ' || p.FirstName AS Name, ifnull(sh.ShelterName, '') AS ShelterName, i.EntryDate,
       i.ExitDate, i.EntryDataComplete, i.ExitDataComplete
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID, zsPrompts z
 WHERE i.Deleted = 0 AND p.Deleted = 0
   AND ((i.EntryDataComplete = 0 AND julianday(i.EntryDate) + z.MaxDaysToComplete < julianday(GETDATE()))
     OR (i.ExitDate IS NOT NULL AND i.ExitDataComplete = 0 AND julianday(i.ExitDate) + z.MaxDaysToComplete < julianday(GETDATE())))
 ORDER BY i.EntryDate;
SELECT i.IntakeID, i.ParticipantID, p.LastName || ', ' || p.FirstName AS Name, ifnull(sh.ShelterName, '') AS ShelterName, i.EntryDate,
       ph.PhaseName, ip.BeginDate, ip.ProjectedEnd
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID
  JOIN IntakePhase ip ON ip.IntakeID = i.IntakeID JOIN Phases ph ON ph.PhaseID = ip.PhaseID
 WHERE i.Deleted = 0 AND p.Deleted = 0 AND i.ExitDate IS NULL AND i.ExtensionWavier = 0
   AND ip.BeginDate IS NOT NULL AND ip.CompletedDate IS NULL AND julianday(ip.ProjectedEnd) < julianday(GETDATE())
 ORDER BY ip.ProjectedEnd;
SELECT i.IntakeID, i.ParticipantID, p.LastName || ', ' || p.FirstName AS Name, ifnull(sh.ShelterName, '') AS ShelterName, i.EntryDate,
       (SELECT MAX(s.SessionDate) FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
         WHERE cs.ClientTypeID = 1 AND cs.IntakeID = i.IntakeID AND cs.Deleted = 0 AND s.Deleted = 0) AS "LastServiceDate:datetime"
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID, zsPrompts z
 WHERE i.Deleted = 0 AND p.Deleted = 0 AND i.ExitDate IS NULL
   AND NOT EXISTS (SELECT 1 FROM IntakeBeds b WHERE b.ClientTypeID = 1 AND b.IntakeID = i.IntakeID)
   AND julianday(ifnull((SELECT MAX(s.SessionDate) FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
                          WHERE cs.ClientTypeID = 1 AND cs.IntakeID = i.IntakeID AND cs.Deleted = 0 AND s.Deleted = 0), i.EntryDate))
       + z.MaxDaysInactive < julianday(GETDATE())
 ORDER BY i.EntryDate;
SELECT c.CallID, c.CallDate, c.ShelterID, ifnull(sh.ShelterName, '') AS ShelterName, c.FirstName, c.LastName, c.Initials, c.NumberChildren
  FROM Calls c LEFT JOIN Shelters sh ON sh.ShelterID = c.ShelterID, zsPrompts z
 WHERE c.Deleted = 0 AND c.NoShow = 0 AND c.TurnAway = 0 AND c.RequestOutcomeID IS NOT NULL AND c.ReasonDeniedID IS NULL
   AND NOT EXISTS (SELECT 1 FROM IntakeCalls ic WHERE ic.CallID = c.CallID)
   AND julianday(c.CallDate) + z.MaxDaysSinceCall < julianday(GETDATE())
 ORDER BY c.CallDate;
GO
