-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the searches, deleted records and audit area - DeleteRecord,
-- DeleteClientSession, DeleteIntakeCall, RestoreRecords, EradicateRecords, EradicateBedAssignment, GetDeletedRecords,
-- the searches and AuditRecords. Format: see the comment at the top of schema.sql.

-- ===== Soft deletes (DeleteRecord): the record and its live dependents get the same DeletedDate =====
CREATE PROCEDURE proc_DeleteParticipant       -- @ParticipantID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Participants SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE Children SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE ChildAliases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ParticipantID AND DeletedDate = @GetDate);
UPDATE Intakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE ChildIntakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND (IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ParticipantID AND DeletedDate = @GetDate)
                        OR ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ParticipantID AND DeletedDate = @GetDate));
UPDATE Aliases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE EmerContacts SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE ParticipantFiles SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE InfoReleases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE AbuserAlerts SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ParticipantID = @ParticipantID AND Deleted = 0;
UPDATE Notes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND ((ClientTypeID = 1 AND ClientID = @ParticipantID)
    OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ParticipantID AND DeletedDate = @GetDate)));
UPDATE Referrals SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND ((ClientTypeID = 1 AND ClientID = @ParticipantID)
    OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ParticipantID AND DeletedDate = @GetDate)));
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND ((ClientTypeID = 1 AND ClientID = @ParticipantID)
    OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ParticipantID AND DeletedDate = @GetDate)));
GO

CREATE PROCEDURE proc_DeleteChild             -- @ChildID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Children SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ChildID = @ChildID AND Deleted = 0;
UPDATE ChildAliases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ChildID = @ChildID AND Deleted = 0;
UPDATE ChildIntakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ChildID = @ChildID AND Deleted = 0;
UPDATE Notes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 2 AND ClientID = @ChildID AND Deleted = 0;
UPDATE Referrals SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 2 AND ClientID = @ChildID AND Deleted = 0;
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 2 AND ClientID = @ChildID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteAbuser            -- @AbuserID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Abusers SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE AbuserID = @AbuserID AND Deleted = 0;
UPDATE AbuserIntakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE AbuserID = @AbuserID AND Deleted = 0;
UPDATE Notes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 3 AND ClientID = @AbuserID AND Deleted = 0;
UPDATE Referrals SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 3 AND ClientID = @AbuserID AND Deleted = 0;
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 3 AND ClientID = @AbuserID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteCommunityMember   -- @MemberID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE CommunityMembers SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE MemberID = @MemberID AND Deleted = 0;
UPDATE Notes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 4 AND ClientID = @MemberID AND Deleted = 0;
UPDATE Referrals SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 4 AND ClientID = @MemberID AND Deleted = 0;
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE ClientTypeID = 4 AND ClientID = @MemberID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteParticipantIntake -- @IntakeID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Intakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE IntakeID = @IntakeID AND Deleted = 0;
UPDATE ChildIntakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE IntakeID = @IntakeID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteServiceSession    -- @SessionID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Sessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE SessionID = @SessionID AND Deleted = 0;
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE SessionID = @SessionID AND Deleted = 0;
GO

-- an intervention and the service session it was given in
CREATE PROCEDURE proc_DeleteIntervention      -- @InterventionID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Interventions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE InterventionID = @InterventionID AND Deleted = 0;
UPDATE Sessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND SessionID IN (SELECT SessionID FROM Interventions WHERE InterventionID = @InterventionID);
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate
 WHERE Deleted = 0 AND SessionID IN (SELECT SessionID FROM Interventions WHERE InterventionID = @InterventionID);
GO

CREATE PROCEDURE proc_DeleteGrantor           -- @GrantorID, @UserName
SELECT GETDATE() AS "@GetDate";
UPDATE Grantors SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE GrantorID = @GrantorID AND Deleted = 0;
UPDATE Grants SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE GrantorID = @GrantorID AND Deleted = 0;
UPDATE GrantorServices SET Deleted = 1, DeletedBy = @UserName, DeletedDate = @GetDate WHERE GrantorID = @GrantorID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteAbuserIntake      -- @AbuserIntakeID, @UserName
UPDATE AbuserIntakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE AbuserIntakeID = @AbuserIntakeID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteAbuserAlert       -- @AlertID, @UserName
UPDATE AbuserAlerts SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE AlertID = @AlertID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteAlias             -- @AliasID, @UserName
UPDATE Aliases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE AliasID = @AliasID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteChildAlias        -- @AliasID, @UserName
UPDATE ChildAliases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE AliasID = @AliasID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteChildIntake       -- @ChildIntakeID, @UserName
UPDATE ChildIntakes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE ChildIntakeID = @ChildIntakeID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteEmerContact       -- @EmerContactID, @UserName
UPDATE EmerContacts SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE EmerContactID = @EmerContactID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteParticipantFile   -- @FileID, @UserName
UPDATE ParticipantFiles SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE FileID = @FileID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteCall              -- @CallID, @UserName
UPDATE Calls SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE CallID = @CallID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteNote              -- @NoteID, @UserName
UPDATE Notes SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE NoteID = @NoteID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteReferral          -- @ReferralID, @UserName
UPDATE Referrals SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE ReferralID = @ReferralID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteInfoRelease       -- @ReleaseID, @UserName
UPDATE InfoReleases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE ReleaseID = @ReleaseID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteAssessment        -- @AssessmentID, @UserName
UPDATE Assessments SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE AssessmentID = @AssessmentID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteQuestionnaire     -- @QuestionnaireID, @UserName
UPDATE Questionnaires SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE QuestionnaireID = @QuestionnaireID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteQuestion          -- @QuestionID, @UserName
UPDATE Questions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE QuestionID = @QuestionID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteSurvey            -- @SurveyID, @UserName
UPDATE Surveys SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE SurveyID = @SurveyID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteFocus             -- @FocusID, @UserName
UPDATE Focus SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE FocusID = @FocusID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteShelter           -- @ShelterID, @UserName
UPDATE Shelters SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE ShelterID = @ShelterID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeletePhase             -- @PhaseID, @UserName
UPDATE Phases SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE PhaseID = @PhaseID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteTask              -- @TaskID, @UserName
UPDATE Tasks SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE TaskID = @TaskID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteStaffMember       -- @StaffID, @UserName
UPDATE Staff SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE StaffID = @StaffID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteCredential        -- @CredentialID, @UserName
UPDATE Credentials SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE CredentialID = @CredentialID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteTrainingSession   -- @SessionID, @UserName
UPDATE TrainingSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE SessionID = @SessionID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeletePresentation      -- @PresentationID, @UserName
UPDATE Presentations SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE PresentationID = @PresentationID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteVolunteerActivity -- @ActivityID, @UserName
UPDATE VolunteerActivities SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE ActivityID = @ActivityID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteReportNarrative   -- @NarrativeID, @UserName
UPDATE ReportNarratives SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE NarrativeID = @NarrativeID AND Deleted = 0;
GO

CREATE PROCEDURE proc_DeleteGrant             -- @GrantID, @UserName
UPDATE Grants SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE() WHERE GrantID = @GrantID AND Deleted = 0;
GO

-- a client's part in a service session
CREATE PROCEDURE proc_DeleteClientSession     -- @SessionID, @ClientID, @ClientTypeID, @UserName
UPDATE ClientSessions SET Deleted = 1, DeletedBy = @UserName, DeletedDate = GETDATE()
 WHERE SessionID = @SessionID AND ClientID = @ClientID AND ClientTypeID = @ClientTypeID AND Deleted = 0;
GO

-- the link of an intake to the call it came from (the call stays)
CREATE PROCEDURE proc_DeleteIntakeCall        -- @IntakeID, @CallID
DELETE FROM IntakeCalls WHERE IntakeID = @IntakeID AND CallID = @CallID;
GO

-- ===== Restores (RestoreRecords, "proc_Restore" + RecordType): @RestoreAll 1 also brings back the dependents
-- deleted with the record (same DeletedDate) =====
CREATE PROCEDURE proc_RestoreParticipant      -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM Participants WHERE ParticipantID = @ID;
UPDATE Notes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND DeletedDate = @DeletedDate
   AND ((ClientTypeID = 1 AND ClientID = @ID) OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID)));
UPDATE Referrals SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND DeletedDate = @DeletedDate
   AND ((ClientTypeID = 1 AND ClientID = @ID) OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID)));
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND DeletedDate = @DeletedDate
   AND ((ClientTypeID = 1 AND ClientID = @ID) OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID)));
UPDATE ChildIntakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND DeletedDate = @DeletedDate
   AND (IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID) OR ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID));
UPDATE ChildAliases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND DeletedDate = @DeletedDate AND ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID);
UPDATE Children SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE Intakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE Aliases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE EmerContacts SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE ParticipantFiles SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE InfoReleases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE AbuserAlerts SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ParticipantID = @ID AND DeletedDate = @DeletedDate;
UPDATE Participants SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ParticipantID = @ID;
GO

CREATE PROCEDURE proc_RestoreChild            -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM Children WHERE ChildID = @ID;
UPDATE ChildAliases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ChildID = @ID AND DeletedDate = @DeletedDate;
UPDATE ChildIntakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND ChildID = @ID AND DeletedDate = @DeletedDate;
UPDATE Notes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 2 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE Referrals SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 2 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 2 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE Children SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ChildID = @ID;
GO

CREATE PROCEDURE proc_RestoreAbuser           -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM Abusers WHERE AbuserID = @ID;
UPDATE AbuserIntakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND AbuserID = @ID AND DeletedDate = @DeletedDate;
UPDATE Notes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 3 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE Referrals SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 3 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 3 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE Abusers SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE AbuserID = @ID;
GO

CREATE PROCEDURE proc_RestoreCommunityMember  -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM CommunityMembers WHERE MemberID = @ID;
UPDATE Notes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 4 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE Referrals SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 4 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND ClientTypeID = 4 AND ClientID = @ID AND DeletedDate = @DeletedDate;
UPDATE CommunityMembers SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE MemberID = @ID;
GO

CREATE PROCEDURE proc_RestoreIntake           -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM Intakes WHERE IntakeID = @ID;
UPDATE ChildIntakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND IntakeID = @ID AND DeletedDate = @DeletedDate;
UPDATE Intakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE IntakeID = @ID;
GO

CREATE PROCEDURE proc_RestoreServiceSession   -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM Sessions WHERE SessionID = @ID;
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND SessionID = @ID AND DeletedDate = @DeletedDate;
UPDATE Sessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE SessionID = @ID;
GO

-- the intervention's own session comes back with it
CREATE PROCEDURE proc_RestoreIntervention     -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate", SessionID AS "@SessionID" FROM Interventions WHERE InterventionID = @ID;
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL
 WHERE @RestoreAll = 1 AND SessionID = @SessionID AND DeletedDate = @DeletedDate;
UPDATE Sessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE SessionID = @SessionID AND DeletedDate = @DeletedDate;
UPDATE Interventions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE InterventionID = @ID;
GO

CREATE PROCEDURE proc_RestoreGrantor          -- @ID, @RestoreAll, @UserName
SELECT DeletedDate AS "@DeletedDate" FROM Grantors WHERE GrantorID = @ID;
UPDATE Grants SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND GrantorID = @ID AND DeletedDate = @DeletedDate;
UPDATE GrantorServices SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE @RestoreAll = 1 AND GrantorID = @ID AND DeletedDate = @DeletedDate;
UPDATE Grantors SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE GrantorID = @ID;
GO

CREATE PROCEDURE proc_RestoreAbuserAlert      -- @ID, @RestoreAll, @UserName
UPDATE AbuserAlerts SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE AlertID = @ID;
GO

CREATE PROCEDURE proc_RestoreAbuserIntake     -- @ID, @RestoreAll, @UserName
UPDATE AbuserIntakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE AbuserIntakeID = @ID;
GO

CREATE PROCEDURE proc_RestoreAlias            -- @ID, @RestoreAll, @UserName
UPDATE Aliases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE AliasID = @ID;
GO

CREATE PROCEDURE proc_RestoreChildAlias       -- @ID, @RestoreAll, @UserName
UPDATE ChildAliases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE AliasID = @ID;
GO

CREATE PROCEDURE proc_RestoreChildIntake      -- @ID, @RestoreAll, @UserName
UPDATE ChildIntakes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ChildIntakeID = @ID;
GO

CREATE PROCEDURE proc_RestoreClientSession    -- @ID (ClientSessions.ClientSessionID), @RestoreAll, @UserName
UPDATE ClientSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ClientSessionID = @ID;
GO

CREATE PROCEDURE proc_RestoreEmergencyContact -- @ID, @RestoreAll, @UserName
UPDATE EmerContacts SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE EmerContactID = @ID;
GO

CREATE PROCEDURE proc_RestoreParticipantFile  -- @ID, @RestoreAll, @UserName
UPDATE ParticipantFiles SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE FileID = @ID;
GO

CREATE PROCEDURE proc_RestoreInformationRelease -- @ID, @RestoreAll, @UserName
UPDATE InfoReleases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ReleaseID = @ID;
GO

CREATE PROCEDURE proc_RestoreCall             -- @ID, @RestoreAll, @UserName
UPDATE Calls SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE CallID = @ID;
GO

CREATE PROCEDURE proc_RestoreNote             -- @ID, @RestoreAll, @UserName
UPDATE Notes SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE NoteID = @ID;
GO

CREATE PROCEDURE proc_RestoreReferral         -- @ID, @RestoreAll, @UserName
UPDATE Referrals SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ReferralID = @ID;
GO

CREATE PROCEDURE proc_RestoreAssessment       -- @ID, @RestoreAll, @UserName
UPDATE Assessments SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE AssessmentID = @ID;
GO

CREATE PROCEDURE proc_RestoreQuestionnaire    -- @ID, @RestoreAll, @UserName
UPDATE Questionnaires SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE QuestionnaireID = @ID;
GO

CREATE PROCEDURE proc_RestoreQuestion         -- @ID, @RestoreAll, @UserName
UPDATE Questions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE QuestionID = @ID;
GO

CREATE PROCEDURE proc_RestoreSurvey           -- @ID, @RestoreAll, @UserName
UPDATE Surveys SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE SurveyID = @ID;
GO

CREATE PROCEDURE proc_RestoreFocus            -- @ID, @RestoreAll, @UserName
UPDATE Focus SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE FocusID = @ID;
GO

CREATE PROCEDURE proc_RestoreShelter          -- @ID, @RestoreAll, @UserName
UPDATE Shelters SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ShelterID = @ID;
GO

CREATE PROCEDURE proc_RestorePhase            -- @ID, @RestoreAll, @UserName
UPDATE Phases SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE PhaseID = @ID;
GO

CREATE PROCEDURE proc_RestoreTask             -- @ID, @RestoreAll, @UserName
UPDATE Tasks SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE TaskID = @ID;
GO

CREATE PROCEDURE proc_RestoreStaffMember      -- @ID, @RestoreAll, @UserName
UPDATE Staff SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE StaffID = @ID;
GO

CREATE PROCEDURE proc_RestoreCredential       -- @ID, @RestoreAll, @UserName
UPDATE Credentials SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE CredentialID = @ID;
GO

CREATE PROCEDURE proc_RestoreTrainingSession  -- @ID, @RestoreAll, @UserName
UPDATE TrainingSessions SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE SessionID = @ID;
GO

CREATE PROCEDURE proc_RestorePresentation     -- @ID, @RestoreAll, @UserName
UPDATE Presentations SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE PresentationID = @ID;
GO

CREATE PROCEDURE proc_RestoreVolunteerActivity -- @ID, @RestoreAll, @UserName
UPDATE VolunteerActivities SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE ActivityID = @ID;
GO

CREATE PROCEDURE proc_RestoreReportNarrative  -- @ID, @RestoreAll, @UserName
UPDATE ReportNarratives SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE NarrativeID = @ID;
GO

CREATE PROCEDURE proc_RestoreGrant            -- @ID, @RestoreAll, @UserName
UPDATE Grants SET Deleted = 0, DeletedBy = '', DeletedDate = NULL WHERE GrantID = @ID;
GO

-- ===== Eradicates (EradicateRecords): the row, its dependents and its junction rows, for good =====
CREATE PROCEDURE proc_EradicateParticipant    -- @ID
DELETE FROM ChildAbsences WHERE ChildIntakeID IN (SELECT ChildIntakeID FROM ChildIntakes
 WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID) OR ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID));
DELETE FROM IntakeBeds WHERE (ClientTypeID = 1 AND IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID))
   OR (ClientTypeID = 2 AND IntakeID IN (SELECT ChildIntakeID FROM ChildIntakes
                                          WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID)
                                             OR ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID)));
DELETE FROM ChildIntakes WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID)
   OR ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID);
DELETE FROM ChildAliases WHERE ChildID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID);
DELETE FROM StaffReferrals WHERE ReferralID IN (SELECT ReferralID FROM Referrals WHERE (ClientTypeID = 1 AND ClientID = @ID)
   OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID)));
DELETE FROM Referrals
 WHERE (ClientTypeID = 1 AND ClientID = @ID) OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID));
DELETE FROM Notes
 WHERE (ClientTypeID = 1 AND ClientID = @ID) OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID));
DELETE FROM StaffSessions WHERE SessionID IN (SELECT SessionID FROM Interventions WHERE ClientTypeID = 1 AND ClientID = @ID);
DELETE FROM Sessions WHERE SessionID IN (SELECT SessionID FROM Interventions WHERE ClientTypeID = 1 AND ClientID = @ID);
DELETE FROM Interventions WHERE ClientTypeID = 1 AND ClientID = @ID;
DELETE FROM ClientSessions
 WHERE (ClientTypeID = 1 AND ClientID = @ID) OR (ClientTypeID = 2 AND ClientID IN (SELECT ChildID FROM Children WHERE ParticipantID = @ID));
DELETE FROM QuestionResponses WHERE QuestionnaireID IN (SELECT QuestionnaireID FROM Questionnaires WHERE ClientTypeID = 1
   AND (ClientID = @ID OR IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID)));
DELETE FROM NarrativeResponses WHERE QuestionnaireID IN (SELECT QuestionnaireID FROM Questionnaires WHERE ClientTypeID = 1
   AND (ClientID = @ID OR IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID)));
DELETE FROM Questionnaires WHERE ClientTypeID = 1 AND (ClientID = @ID OR IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID));
DELETE FROM AssessmentItems
 WHERE AssessmentID IN (SELECT AssessmentID FROM Assessments WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID));
DELETE FROM Assessments WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM IntakeStaff WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM IntakeVictimTypes WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM IntakePhase WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM IntakeTasks WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM Pets WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM IntakeCalls WHERE IntakeID IN (SELECT IntakeID FROM Intakes WHERE ParticipantID = @ID);
DELETE FROM LinkedIntakes WHERE ParticipantID = @ID;
DELETE FROM Intakes WHERE ParticipantID = @ID;
DELETE FROM Children WHERE ParticipantID = @ID;
DELETE FROM ReleaseEntities WHERE ReleaseID IN (SELECT ReleaseID FROM InfoReleases WHERE ParticipantID = @ID);
DELETE FROM InfoReleases WHERE ParticipantID = @ID;
DELETE FROM AbuserAlerts WHERE ParticipantID = @ID;
DELETE FROM Aliases WHERE ParticipantID = @ID;
DELETE FROM EmerContacts WHERE ParticipantID = @ID;
DELETE FROM ParticipantFiles WHERE ParticipantID = @ID;
DELETE FROM RHBA WHERE ParticipantID = @ID;
DELETE FROM Participants WHERE ParticipantID = @ID;
GO

CREATE PROCEDURE proc_EradicateChild          -- @ID
DELETE FROM ChildAbsences WHERE ChildIntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE ChildID = @ID);
DELETE FROM IntakeBeds WHERE ClientTypeID = 2 AND IntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE ChildID = @ID);
DELETE FROM ChildIntakes WHERE ChildID = @ID;
DELETE FROM ChildAliases WHERE ChildID = @ID;
DELETE FROM StaffReferrals WHERE ReferralID IN (SELECT ReferralID FROM Referrals WHERE ClientTypeID = 2 AND ClientID = @ID);
DELETE FROM Referrals WHERE ClientTypeID = 2 AND ClientID = @ID;
DELETE FROM Notes WHERE ClientTypeID = 2 AND ClientID = @ID;
DELETE FROM ClientSessions WHERE ClientTypeID = 2 AND ClientID = @ID;
DELETE FROM Children WHERE ChildID = @ID;
GO

CREATE PROCEDURE proc_EradicateAbuser         -- @ID
DELETE FROM StaffReferrals WHERE ReferralID IN (SELECT ReferralID FROM Referrals WHERE ClientTypeID = 3 AND ClientID = @ID);
DELETE FROM Referrals WHERE ClientTypeID = 3 AND ClientID = @ID;
DELETE FROM Notes WHERE ClientTypeID = 3 AND ClientID = @ID;
DELETE FROM ClientSessions WHERE ClientTypeID = 3 AND ClientID = @ID;
DELETE FROM AbuserIntakes WHERE AbuserID = @ID;
DELETE FROM Abusers WHERE AbuserID = @ID;
GO

CREATE PROCEDURE proc_EradicateCommunityMember -- @ID
DELETE FROM StaffReferrals WHERE ReferralID IN (SELECT ReferralID FROM Referrals WHERE ClientTypeID = 4 AND ClientID = @ID);
DELETE FROM Referrals WHERE ClientTypeID = 4 AND ClientID = @ID;
DELETE FROM Notes WHERE ClientTypeID = 4 AND ClientID = @ID;
DELETE FROM StaffSessions WHERE SessionID IN (SELECT SessionID FROM Interventions WHERE ClientTypeID = 4 AND ClientID = @ID);
DELETE FROM Sessions WHERE SessionID IN (SELECT SessionID FROM Interventions WHERE ClientTypeID = 4 AND ClientID = @ID);
DELETE FROM Interventions WHERE ClientTypeID = 4 AND ClientID = @ID;
DELETE FROM ClientSessions WHERE ClientTypeID = 4 AND ClientID = @ID;
DELETE FROM CommunityMembers WHERE MemberID = @ID;
GO

CREATE PROCEDURE proc_EradicateIntake         -- @ID
DELETE FROM ChildAbsences WHERE ChildIntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE IntakeID = @ID);
DELETE FROM IntakeBeds WHERE (ClientTypeID = 1 AND IntakeID = @ID)
   OR (ClientTypeID = 2 AND IntakeID IN (SELECT ChildIntakeID FROM ChildIntakes WHERE IntakeID = @ID));
DELETE FROM ChildIntakes WHERE IntakeID = @ID;
DELETE FROM AssessmentItems WHERE AssessmentID IN (SELECT AssessmentID FROM Assessments WHERE IntakeID = @ID);
DELETE FROM Assessments WHERE IntakeID = @ID;
DELETE FROM IntakeStaff WHERE IntakeID = @ID;
DELETE FROM IntakeVictimTypes WHERE IntakeID = @ID;
DELETE FROM IntakePhase WHERE IntakeID = @ID;
DELETE FROM IntakeTasks WHERE IntakeID = @ID;
DELETE FROM Pets WHERE IntakeID = @ID;
DELETE FROM IntakeCalls WHERE IntakeID = @ID;
DELETE FROM LinkedIntakes WHERE GainingIntakeID = @ID OR OriginIntakeID = @ID;
DELETE FROM Intakes WHERE IntakeID = @ID;
GO

CREATE PROCEDURE proc_EradicateChildIntake    -- @ID
DELETE FROM ChildAbsences WHERE ChildIntakeID = @ID;
DELETE FROM IntakeBeds WHERE ClientTypeID = 2 AND IntakeID = @ID;
DELETE FROM ChildIntakes WHERE ChildIntakeID = @ID;
GO

CREATE PROCEDURE proc_EradicateAbuserIntake   -- @ID
DELETE FROM AbuserIntakes WHERE AbuserIntakeID = @ID;
GO

CREATE PROCEDURE proc_EradicateAbuserAlert    -- @ID
DELETE FROM AbuserAlerts WHERE AlertID = @ID;
GO

CREATE PROCEDURE proc_EradicateAlias          -- @ID
DELETE FROM Aliases WHERE AliasID = @ID;
GO

CREATE PROCEDURE proc_EradicateChildAlias     -- @ID
DELETE FROM ChildAliases WHERE AliasID = @ID;
GO

CREATE PROCEDURE proc_EradicateEmergencyContact -- @ID
DELETE FROM EmerContacts WHERE EmerContactID = @ID;
GO

CREATE PROCEDURE proc_EradicateInfoRelease    -- @ID
DELETE FROM ReleaseEntities WHERE ReleaseID = @ID;
DELETE FROM InfoReleases WHERE ReleaseID = @ID;
GO

CREATE PROCEDURE proc_EradicateNote           -- @ID
DELETE FROM Notes WHERE NoteID = @ID;
GO

CREATE PROCEDURE proc_EradicateReferral       -- @ID
DELETE FROM StaffReferrals WHERE ReferralID = @ID;
DELETE FROM Referrals WHERE ReferralID = @ID;
GO

CREATE PROCEDURE proc_EradicateAssessment     -- @ID
DELETE FROM AssessmentItems WHERE AssessmentID = @ID;
DELETE FROM Assessments WHERE AssessmentID = @ID;
GO

CREATE PROCEDURE proc_EradicateQuestionnaire  -- @ID
DELETE FROM QuestionResponses WHERE QuestionnaireID = @ID;
DELETE FROM NarrativeResponses WHERE QuestionnaireID = @ID;
DELETE FROM Questionnaires WHERE QuestionnaireID = @ID;
GO

CREATE PROCEDURE proc_EradicateSurvey         -- @ID
DELETE FROM QuestionResponses WHERE QuestionnaireID IN (SELECT QuestionnaireID FROM Questionnaires WHERE SurveyID = @ID);
DELETE FROM NarrativeResponses WHERE QuestionnaireID IN (SELECT QuestionnaireID FROM Questionnaires WHERE SurveyID = @ID);
DELETE FROM Questionnaires WHERE SurveyID = @ID;
DELETE FROM SurveyQuestions WHERE SurveyID = @ID;
DELETE FROM SurveyNarratives WHERE SurveyID = @ID;
DELETE FROM GrantSurveys WHERE SurveyID = @ID;
DELETE FROM Surveys WHERE SurveyID = @ID;
GO

CREATE PROCEDURE proc_EradicateCall           -- @ID
DELETE FROM StaffCallService WHERE SessionID IN (SELECT SessionID FROM CallServices WHERE CallID = @ID);
DELETE FROM CallServices WHERE CallID = @ID;
DELETE FROM HotlineReferrals WHERE CallID = @ID;
DELETE FROM IntakeCalls WHERE CallID = @ID;
DELETE FROM Calls WHERE CallID = @ID;
GO

CREATE PROCEDURE proc_EradicateServiceSession -- @ID
DELETE FROM StaffSessions WHERE SessionID = @ID;
DELETE FROM ClientSessions WHERE SessionID = @ID;
DELETE FROM Trips WHERE SessionID = @ID;
DELETE FROM SessionNotes WHERE SessionID = @ID;
DELETE FROM TangibleGoods WHERE SessionID = @ID;
DELETE FROM Interventions WHERE SessionID = @ID;
DELETE FROM Sessions WHERE SessionID = @ID;
GO

CREATE PROCEDURE proc_EradicateIntervention   -- @ID
SELECT SessionID AS "@SessionID" FROM Interventions WHERE InterventionID = @ID;
DELETE FROM StaffSessions WHERE SessionID = @SessionID;
DELETE FROM ClientSessions WHERE SessionID = @SessionID;
DELETE FROM Sessions WHERE SessionID = @SessionID;
DELETE FROM Interventions WHERE InterventionID = @ID;
GO

CREATE PROCEDURE proc_EradicateClientSession  -- @ID (ClientSessions.ClientSessionID)
DELETE FROM ClientSessions WHERE ClientSessionID = @ID;
GO

CREATE PROCEDURE proc_EradicateCampus         -- @ID
UPDATE Shelters SET CampusID = NULL WHERE CampusID = @ID;
DELETE FROM Campuses WHERE CampusID = @ID;
GO

CREATE PROCEDURE proc_EradicateShelter        -- @ID (with its rooms and beds)
DELETE FROM RoomBedAssignments WHERE RoomID IN (SELECT RoomID FROM Rooms WHERE ShelterID = @ID)
   OR BedID IN (SELECT BedID FROM Beds WHERE ShelterID = @ID);
DELETE FROM IntakeBeds WHERE BedID IN (SELECT BedID FROM Beds WHERE ShelterID = @ID);
DELETE FROM Beds WHERE ShelterID = @ID;
DELETE FROM Rooms WHERE ShelterID = @ID;
DELETE FROM Shelters WHERE ShelterID = @ID;
GO

CREATE PROCEDURE proc_EradicateRoom           -- @ID
DELETE FROM RoomBedAssignments WHERE RoomID = @ID;
DELETE FROM Rooms WHERE RoomID = @ID;
GO

CREATE PROCEDURE proc_EradicateBed            -- @ID
DELETE FROM RoomBedAssignments WHERE BedID = @ID;
DELETE FROM IntakeBeds WHERE BedID = @ID;
DELETE FROM Beds WHERE BedID = @ID;
GO

CREATE PROCEDURE proc_EradicateRoomBedAssignment -- @ID
DELETE FROM RoomBedAssignments WHERE RoomBedAssignmentID = @ID;
GO

-- a client's bed assignment (IntakeID: Intakes.IntakeID for ClientTypeID 1, ChildIntakes.ChildIntakeID for 2)
CREATE PROCEDURE proc_EradicateBedAssignment  -- @IntakeID, @ClientTypeID, @DateIn
DELETE FROM IntakeBeds WHERE IntakeID = @IntakeID AND ClientTypeID = @ClientTypeID AND datetime(DateIn) = datetime(@DateIn);
GO

CREATE PROCEDURE proc_EradicatePhase          -- @ID
DELETE FROM IntakePhase WHERE PhaseID = @ID;
DELETE FROM Phases WHERE PhaseID = @ID;
GO

CREATE PROCEDURE proc_EradicateStaffMember    -- @ID
DELETE FROM StaffExt WHERE StaffID = @ID;
DELETE FROM StaffRequirements WHERE StaffID = @ID;
DELETE FROM StaffTraining WHERE StaffID = @ID;
DELETE FROM StaffPresentations WHERE StaffID = @ID;
DELETE FROM VolunteerHours WHERE StaffID = @ID;
DELETE FROM StaffSessions WHERE StaffID = @ID;
DELETE FROM StaffReferrals WHERE StaffID = @ID;
DELETE FROM StaffCallService WHERE StaffID = @ID;
DELETE FROM IntakeStaff WHERE StaffID = @ID;
DELETE FROM GrantTargets WHERE TargetTypeID = 4 AND TargetID = @ID;
DELETE FROM Staff WHERE StaffID = @ID;
GO

CREATE PROCEDURE proc_EradicateCredential     -- @ID
DELETE FROM StaffRequirements WHERE RequirementID = @ID;
DELETE FROM Credentials WHERE CredentialID = @ID;
GO

CREATE PROCEDURE proc_EradicateTrainingSession -- @ID
DELETE FROM StaffTraining WHERE SessionID = @ID;
DELETE FROM TrainingSessions WHERE SessionID = @ID;
GO

CREATE PROCEDURE proc_EradicatePresentation   -- @ID
DELETE FROM StaffPresentations WHERE PresentationID = @ID;
DELETE FROM PresentationTopics WHERE PresentationID = @ID;
DELETE FROM Presentations WHERE PresentationID = @ID;
GO

CREATE PROCEDURE proc_EradicateVolunteerActivity -- @ID
DELETE FROM VolunteerHours WHERE ActivityID = @ID;
DELETE FROM VolunteerActivities WHERE ActivityID = @ID;
GO

CREATE PROCEDURE proc_EradicateReportNarrative -- @ID
DELETE FROM ReportNarratives WHERE NarrativeID = @ID;
GO

CREATE PROCEDURE proc_EradicateGrant          -- @ID
DELETE FROM GrantTargets WHERE GrantID = @ID;
DELETE FROM GrantSurveys WHERE GrantID = @ID;
DELETE FROM Grants WHERE GrantID = @ID;
GO

CREATE PROCEDURE proc_EradicateGrantor        -- @ID
DELETE FROM GrantTargets WHERE GrantID IN (SELECT GrantID FROM Grants WHERE GrantorID = @ID);
DELETE FROM GrantSurveys WHERE GrantID IN (SELECT GrantID FROM Grants WHERE GrantorID = @ID);
DELETE FROM Grants WHERE GrantorID = @ID;
DELETE FROM ServiceMap WHERE GrantorID = @ID;
DELETE FROM GrantorServices WHERE GrantorID = @ID;
DELETE FROM Grantors WHERE GrantorID = @ID;
GO

-- ===== Deleted records (GetDeletedRecords): the key, what the record is, who deleted it and when =====
CREATE PROCEDURE proc_GetDeletedParticipants
SELECT ParticipantID, LastName, FirstName, MI, DOB, OptionalIdentifier, DeletedBy, DeletedDate FROM Participants
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, LastName, FirstName;
GO

CREATE PROCEDURE proc_GetDeletedChildren
SELECT c.ChildID, c.LastName, c.FirstName, c.MI, c.DOB, c.ParticipantID,
       ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ParentName:nvarchar", c.DeletedBy, c.DeletedDate
  FROM Children c LEFT JOIN Participants p ON p.ParticipantID = c.ParticipantID
 WHERE c.Deleted = 1 ORDER BY c.DeletedDate DESC, c.LastName, c.FirstName;
GO

CREATE PROCEDURE proc_GetDeletedAbusers
SELECT AbuserID, LastName, FirstName, MI, DOB, DeletedBy, DeletedDate FROM Abusers
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, LastName, FirstName;
GO

CREATE PROCEDURE proc_GetDeletedCommunityMembers
SELECT MemberID, LastName, FirstName, MI, DOB, OptionalIdentifier, DeletedBy, DeletedDate FROM CommunityMembers
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, LastName, FirstName;
GO

CREATE PROCEDURE proc_GetDeletedAliases
SELECT a.AliasID, a.LastName, a.FirstName, a.MI, a.ParticipantID, ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar",
       a.DeletedBy, a.DeletedDate
  FROM Aliases a LEFT JOIN Participants p ON p.ParticipantID = a.ParticipantID
 WHERE a.Deleted = 1 ORDER BY a.DeletedDate DESC, a.LastName, a.FirstName;
GO

CREATE PROCEDURE proc_GetDeletedChildAliases
SELECT a.AliasID, a.LastName, a.FirstName, a.MI, a.ChildID, ISNULL(c.LastName || ', ' || c.FirstName, '') AS "ClientName:nvarchar",
       a.DeletedBy, a.DeletedDate
  FROM ChildAliases a LEFT JOIN Children c ON c.ChildID = a.ChildID
 WHERE a.Deleted = 1 ORDER BY a.DeletedDate DESC, a.LastName, a.FirstName;
GO

CREATE PROCEDURE proc_GetDeletedEmergencyContacts
SELECT e.EmerContactID, e.ContactName, e.Relationship, e.Phone, e.ParticipantID,
       ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar", e.DeletedBy, e.DeletedDate
  FROM EmerContacts e LEFT JOIN Participants p ON p.ParticipantID = e.ParticipantID
 WHERE e.Deleted = 1 ORDER BY e.DeletedDate DESC, e.ContactName;
GO

CREATE PROCEDURE proc_GetDeletedParticipantFiles
SELECT f.FileID, f.ShortFileName, f.FileSize, f.Extension, f.ParticipantID,
       ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar", f.DeletedBy, f.DeletedDate
  FROM ParticipantFiles f LEFT JOIN Participants p ON p.ParticipantID = f.ParticipantID
 WHERE f.Deleted = 1 ORDER BY f.DeletedDate DESC, f.ShortFileName;
GO

CREATE PROCEDURE proc_GetDeletedIntakes
SELECT i.IntakeID, i.ParticipantID, ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar", i.ShelterID,
       ISNULL(s.ShelterName, '') AS ShelterName, i.EntryDate, i.ExitDate, i.DeletedBy, i.DeletedDate
  FROM Intakes i LEFT JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters s ON s.ShelterID = i.ShelterID
 WHERE i.Deleted = 1 ORDER BY i.DeletedDate DESC, i.EntryDate;
GO

CREATE PROCEDURE proc_GetDeletedChildIntakes
SELECT ci.ChildIntakeID, ci.ChildID, ISNULL(c.LastName || ', ' || c.FirstName, '') AS "ClientName:nvarchar", ci.IntakeID,
       ci.EntryDate, ci.ExitDate, ci.DeletedBy, ci.DeletedDate
  FROM ChildIntakes ci LEFT JOIN Children c ON c.ChildID = ci.ChildID
 WHERE ci.Deleted = 1 ORDER BY ci.DeletedDate DESC, ci.EntryDate;
GO

CREATE PROCEDURE proc_GetDeletedAbuserIntakes
SELECT ai.AbuserIntakeID, ai.AbuserID, ISNULL(a.LastName || ', ' || a.FirstName, '') AS "ClientName:nvarchar", ai.EntryDate,
       ai.ExitDate, ai.DeletedBy, ai.DeletedDate
  FROM AbuserIntakes ai LEFT JOIN Abusers a ON a.AbuserID = ai.AbuserID
 WHERE ai.Deleted = 1 ORDER BY ai.DeletedDate DESC, ai.EntryDate;
GO

CREATE PROCEDURE proc_GetDeletedAbuserAlerts
SELECT al.AlertID, al.LastName, al.FirstName, al.MI, al.ParticipantID,
       ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar", al.DeletedBy, al.DeletedDate
  FROM AbuserAlerts al LEFT JOIN Participants p ON p.ParticipantID = al.ParticipantID
 WHERE al.Deleted = 1 ORDER BY al.DeletedDate DESC, al.LastName, al.FirstName;
GO

CREATE PROCEDURE proc_GetDeletedCalls
SELECT c.CallID, c.CallDate, c.ShelterID, ISNULL(s.ShelterName, '') AS ShelterName, c.LastName, c.FirstName, c.MI, c.Initials,
       c.DeletedBy, c.DeletedDate
  FROM Calls c LEFT JOIN Shelters s ON s.ShelterID = c.ShelterID
 WHERE c.Deleted = 1 ORDER BY c.DeletedDate DESC, c.CallDate;
GO

CREATE PROCEDURE proc_GetDeletedNotes
SELECT n.NoteID, n.ClientID, n.ClientTypeID,
       ISNULL(CASE n.ClientTypeID WHEN 1 THEN (SELECT LastName || ', ' || FirstName FROM Participants WHERE ParticipantID = n.ClientID)
                                  WHEN 2 THEN (SELECT LastName || ', ' || FirstName FROM Children WHERE ChildID = n.ClientID)
                                  WHEN 3 THEN (SELECT LastName || ', ' || FirstName FROM Abusers WHERE AbuserID = n.ClientID)
                                  ELSE (SELECT LastName || ', ' || FirstName FROM CommunityMembers WHERE MemberID = n.ClientID) END, '')
         AS "ClientName:nvarchar",
       n.NoteDate, n.Subject, n.DeletedBy, n.DeletedDate
  FROM Notes n WHERE n.Deleted = 1 ORDER BY n.DeletedDate DESC, n.NoteDate;
GO

CREATE PROCEDURE proc_GetDeletedReferrals
SELECT r.ReferralID, r.ClientID, r.ClientTypeID,
       ISNULL(CASE r.ClientTypeID WHEN 1 THEN (SELECT LastName || ', ' || FirstName FROM Participants WHERE ParticipantID = r.ClientID)
                                  WHEN 2 THEN (SELECT LastName || ', ' || FirstName FROM Children WHERE ChildID = r.ClientID)
                                  WHEN 3 THEN (SELECT LastName || ', ' || FirstName FROM Abusers WHERE AbuserID = r.ClientID)
                                  ELSE (SELECT LastName || ', ' || FirstName FROM CommunityMembers WHERE MemberID = r.ClientID) END, '')
         AS "ClientName:nvarchar",
       r.ReferralDate, ISNULL(x.Name, '') AS ReferralType, r.Agency, r.DeletedBy, r.DeletedDate
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
 WHERE r.Deleted = 1 ORDER BY r.DeletedDate DESC, r.ReferralDate;
GO

CREATE PROCEDURE proc_GetDeletedInfoReleases
SELECT r.ReleaseID, r.ParticipantID, ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar",
       ISNULL(t.Name, '') AS ReleaseType, r.FromDate, r.ToDate, r.DeletedBy, r.DeletedDate
  FROM InfoReleases r LEFT JOIN Participants p ON p.ParticipantID = r.ParticipantID LEFT JOIN ReleaseTypes t ON t.ID = r.ReleaseTypeID
 WHERE r.Deleted = 1 ORDER BY r.DeletedDate DESC, r.FromDate;
GO

CREATE PROCEDURE proc_GetDeletedAssessments
SELECT a.AssessmentID, a.IntakeID, i.ParticipantID, ISNULL(p.LastName || ', ' || p.FirstName, '') AS "ClientName:nvarchar",
       a.AssessmentDate, a.DeletedBy, a.DeletedDate
  FROM Assessments a LEFT JOIN Intakes i ON i.IntakeID = a.IntakeID LEFT JOIN Participants p ON p.ParticipantID = i.ParticipantID
 WHERE a.Deleted = 1 ORDER BY a.DeletedDate DESC, a.AssessmentDate;
GO

CREATE PROCEDURE proc_GetDeletedQuestionnaires
SELECT q.QuestionnaireID, q.SurveyID, ISNULL(s.SurveyName, '') AS SurveyName, q.IntakeID, q.ClientID, q.ClientTypeID, q.CompletedDate,
       q.ControlNumber, q.DeletedBy, q.DeletedDate
  FROM Questionnaires q LEFT JOIN Surveys s ON s.SurveyID = q.SurveyID
 WHERE q.Deleted = 1 ORDER BY q.DeletedDate DESC, q.CompletedDate;
GO

-- the sessions of interventions go with their intervention, not here
CREATE PROCEDURE proc_GetDeletedServiceSessions
SELECT s.SessionID, s.SessionDate, ISNULL(sv.ServiceName, '') AS ServiceName, ISNULL(p.ProgramName, '') AS ProgramName, s.SessionHours,
       s.DeletedBy, s.DeletedDate
  FROM Sessions s LEFT JOIN Services sv ON sv.ServiceID = s.ServiceID LEFT JOIN Programs p ON p.ProgramID = s.ProgramID
 WHERE s.Deleted = 1 AND NOT EXISTS (SELECT 1 FROM Interventions v WHERE v.SessionID = s.SessionID)
 ORDER BY s.DeletedDate DESC, s.SessionDate;
GO

CREATE PROCEDURE proc_GetDeletedInterventions
SELECT v.InterventionID, v.SessionID, v.ClientID, v.ClientTypeID,
       ISNULL(CASE v.ClientTypeID WHEN 1 THEN (SELECT LastName || ', ' || FirstName FROM Participants WHERE ParticipantID = v.ClientID)
                                  ELSE (SELECT LastName || ', ' || FirstName FROM CommunityMembers WHERE MemberID = v.ClientID) END, '')
         AS "ClientName:nvarchar",
       s.SessionDate, v.DeletedBy, v.DeletedDate
  FROM Interventions v LEFT JOIN Sessions s ON s.SessionID = v.SessionID
 WHERE v.Deleted = 1 ORDER BY v.DeletedDate DESC, s.SessionDate;
GO

CREATE PROCEDURE proc_GetDeletedStaff
SELECT StaffID, LastName, FirstName, MI, Title, DeletedBy, DeletedDate FROM Staff
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, LastName, FirstName;
GO

CREATE PROCEDURE proc_GetDeletedCredentials
SELECT CredentialID, Credential, DeletedBy, DeletedDate FROM Credentials WHERE Deleted = 1 ORDER BY DeletedDate DESC, Credential;
GO

CREATE PROCEDURE proc_GetDeletedTrainingSessions
SELECT t.SessionID, t.SessionDate, t.SubjectID, ISNULL(c.Credential, '') AS "Subject:nvarchar", t.Facilitators, t.DeletedBy, t.DeletedDate
  FROM TrainingSessions t LEFT JOIN Credentials c ON c.CredentialID = t.SubjectID
 WHERE t.Deleted = 1 ORDER BY t.DeletedDate DESC, t.SessionDate;
GO

CREATE PROCEDURE proc_GetDeletedPresentations
SELECT PresentationID, PresentationDate, Location, NumberAttended, DeletedBy, DeletedDate FROM Presentations
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, PresentationDate;
GO

CREATE PROCEDURE proc_GetDeletedVolunteerActivities
SELECT ActivityID, Activity, ActivityDate, DeletedBy, DeletedDate FROM VolunteerActivities
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, ActivityDate;
GO

CREATE PROCEDURE proc_GetDeletedReportNarratives
SELECT NarrativeID, ReportNumber, Item, ReportDate, DeletedBy, DeletedDate FROM ReportNarratives
 WHERE Deleted = 1 ORDER BY DeletedDate DESC, ReportDate;
GO

CREATE PROCEDURE proc_GetDeletedGrants
SELECT g.GrantID, g.GrantorID, ISNULL(o.Grantor, '') AS Grantor, g.ContractNumber, g.GrantStart, g.GrantEnd, g.DeletedBy, g.DeletedDate
  FROM Grants g LEFT JOIN Grantors o ON o.GrantorID = g.GrantorID
 WHERE g.Deleted = 1 ORDER BY g.DeletedDate DESC, g.GrantStart;
GO

CREATE PROCEDURE proc_GetDeletedGrantors
SELECT GrantorID, Grantor, DeletedBy, DeletedDate FROM Grantors WHERE Deleted = 1 ORDER BY DeletedDate DESC, Grantor;
GO

CREATE PROCEDURE proc_GetDeletedSurveys
SELECT SurveyID, SurveyName, DeletedBy, DeletedDate FROM Surveys WHERE Deleted = 1 ORDER BY DeletedDate DESC, SurveyName;
GO

-- ===== Searches (live records only) =====
-- Live calls and walk-ins of the days chosen; a filter not sent (NULL) matches any call; names match from their start.
CREATE PROCEDURE proc_SearchCalls             -- @FromDate, @ToDate; optional: the call columns filtered, @HotlineReferralID
SELECT c.CallID, c.CallDate, c.ShelterID, ISNULL(s.ShelterName, '') AS ShelterName, c.LastName, c.FirstName, c.MI, c.Sex, c.Anonymous,
       c.NumberChildren, c.CallTypeID, ISNULL(ct.Name, '') AS "CallType:nvarchar", c.CallSubjectID,
       ISNULL(cs.Name, '') AS "CallSubject:nvarchar", c.ReferralSourceID, c.LocationID, c.RequestOutcomeID, c.ReasonDeniedID,
       c.TurnAway, c.NoShow, c.Initials, c.Note
  FROM Calls c LEFT JOIN Shelters s ON s.ShelterID = c.ShelterID LEFT JOIN xCallType ct ON ct.ID = c.CallTypeID
  LEFT JOIN xCallSubject cs ON cs.ID = c.CallSubjectID
 WHERE c.Deleted = 0 AND date(c.CallDate) BETWEEN date(@FromDate) AND date(@ToDate)
   AND (@ShelterID IS NULL OR c.ShelterID = @ShelterID) AND (@NumberChildren IS NULL OR c.NumberChildren = @NumberChildren)
   AND (@CallTypeID IS NULL OR c.CallTypeID = @CallTypeID) AND (@CallSubjectID IS NULL OR c.CallSubjectID = @CallSubjectID)
   AND (@ReferralSourceID IS NULL OR c.ReferralSourceID = @ReferralSourceID) AND (@LocationID IS NULL OR c.LocationID = @LocationID)
   AND (@RequestOutcomeID IS NULL OR c.RequestOutcomeID = @RequestOutcomeID) AND (@ReasonDeniedID IS NULL OR c.ReasonDeniedID = @ReasonDeniedID)
   AND (@HotlineReferralID IS NULL
        OR EXISTS (SELECT 1 FROM HotlineReferrals h WHERE h.CallID = c.CallID AND h.HotlineReferralID = @HotlineReferralID))
   AND (@LastName IS NULL OR c.LastName LIKE @LastName || '%') AND (@FirstName IS NULL OR c.FirstName LIKE @FirstName || '%')
   AND (@MI IS NULL OR c.MI LIKE @MI || '%')
 ORDER BY c.CallDate, c.CallID;
GO

-- Live clients of the kind asked (@ClientTypeID 0: every kind) named exactly so (any case); an empty name part matches
-- any. @IncludeAlias 1: aliases too (Alias then holds the alias that matched).
CREATE PROCEDURE proc_SearchNamesExact        -- @FirstName, @MI, @LastName, @IncludeAlias, @ClientTypeID
SELECT DISTINCT n.ClientID, n.ClientTypeID,
       CASE n.ClientTypeID WHEN 1 THEN 'Participant' WHEN 2 THEN 'Child' WHEN 3 THEN 'Abuser' ELSE 'Community member' END
         AS "ClientType:nvarchar", n.ClientName, n.DOB,
       CASE WHEN n.IsAlias = 1 THEN n.LastName || ', ' || n.FirstName || ' ' || n.MI ELSE '' END AS "Alias:nvarchar"
  FROM ClientNames n
 WHERE (@ClientTypeID = 0 OR n.ClientTypeID = @ClientTypeID) AND (n.IsAlias = 0 OR @IncludeAlias = 1)
   AND (ISNULL(@FirstName, '') = '' OR n.FirstName = @FirstName COLLATE NOCASE)
   AND (ISNULL(@MI, '') = '' OR n.MI = @MI COLLATE NOCASE)
   AND (ISNULL(@LastName, '') = '' OR n.LastName = @LastName COLLATE NOCASE)
 ORDER BY n.ClientName, n.ClientTypeID, n.ClientID;
GO

-- The same, each name part matching from its start.
CREATE PROCEDURE proc_SearchNamesLike         -- @FirstName, @MI, @LastName, @IncludeAlias, @ClientTypeID
SELECT DISTINCT n.ClientID, n.ClientTypeID,
       CASE n.ClientTypeID WHEN 1 THEN 'Participant' WHEN 2 THEN 'Child' WHEN 3 THEN 'Abuser' ELSE 'Community member' END
         AS "ClientType:nvarchar", n.ClientName, n.DOB,
       CASE WHEN n.IsAlias = 1 THEN n.LastName || ', ' || n.FirstName || ' ' || n.MI ELSE '' END AS "Alias:nvarchar"
  FROM ClientNames n
 WHERE (@ClientTypeID = 0 OR n.ClientTypeID = @ClientTypeID) AND (n.IsAlias = 0 OR @IncludeAlias = 1)
   AND n.FirstName LIKE ISNULL(@FirstName, '') || '%' AND n.MI LIKE ISNULL(@MI, '') || '%'
   AND n.LastName LIKE ISNULL(@LastName, '') || '%'
 ORDER BY n.ClientName, n.ClientTypeID, n.ClientID;
GO

-- Live clients (@ClientTypeID 0: every kind) born between the two days.
CREATE PROCEDURE proc_SearchDOB               -- @DOB1, @DOB2, @ClientTypeID
SELECT n.ClientID, n.ClientTypeID,
       CASE n.ClientTypeID WHEN 1 THEN 'Participant' WHEN 2 THEN 'Child' WHEN 3 THEN 'Abuser' ELSE 'Community member' END
         AS "ClientType:nvarchar", n.ClientName, n.DOB
  FROM ClientNames n
 WHERE n.IsAlias = 0 AND (@ClientTypeID = 0 OR n.ClientTypeID = @ClientTypeID)
   AND date(n.DOB) BETWEEN date(@DOB1) AND date(@DOB2)
 ORDER BY n.DOB, n.ClientName;
GO

-- Live participants (1) and community members (4) by optional identifier: the whole of it (any case), or a part.
CREATE PROCEDURE proc_SearchOptionalID        -- @OptionalID, @ExactMatch, @ClientTypeID (0: both kinds)
SELECT ParticipantID AS ClientID, 1 AS ClientTypeID, LastName || ', ' || FirstName AS "ClientName:nvarchar", DOB, OptionalIdentifier
  FROM Participants
 WHERE Deleted = 0 AND @ClientTypeID IN (0, 1) AND OptionalIdentifier <> ''
   AND CASE WHEN @ExactMatch = 1 THEN OptionalIdentifier = @OptionalID COLLATE NOCASE
            ELSE OptionalIdentifier LIKE '%' || @OptionalID || '%' END
UNION ALL
SELECT MemberID, 4, LastName || ', ' || FirstName, DOB, OptionalIdentifier FROM CommunityMembers
 WHERE Deleted = 0 AND @ClientTypeID IN (0, 4) AND OptionalIdentifier <> ''
   AND CASE WHEN @ExactMatch = 1 THEN OptionalIdentifier = @OptionalID COLLATE NOCASE
            ELSE OptionalIdentifier LIKE '%' || @OptionalID || '%' END
 ORDER BY 5, 3;
GO

-- Live participants by SSN, dashes or not.
CREATE PROCEDURE proc_SearchSSNExact          -- @SSN
SELECT ParticipantID, LastName, FirstName, MI, DOB, SSN FROM Participants
 WHERE Deleted = 0 AND SSN <> '' AND replace(SSN, '-', '') = replace(@SSN, '-', '') ORDER BY LastName, FirstName;
GO

-- Each part sent (area, group, serial number) matches the same part of the SSN from its start; an empty part any.
CREATE PROCEDURE proc_SearchSSNLike           -- @SSN1, @SSN2, @SSN3
SELECT ParticipantID, LastName, FirstName, MI, DOB, SSN FROM Participants
 WHERE Deleted = 0 AND SSN <> ''
   AND substr(replace(SSN, '-', ''), 1, 3) LIKE ISNULL(@SSN1, '') || '%'
   AND substr(replace(SSN, '-', ''), 4, 2) LIKE ISNULL(@SSN2, '') || '%'
   AND substr(replace(SSN, '-', ''), 6, 4) LIKE ISNULL(@SSN3, '') || '%'
 ORDER BY LastName, FirstName;
GO

-- Live stays entered on one of the days chosen: participant intakes (1), child intakes (2), both (0); @ShelterID <= 0: any.
CREATE PROCEDURE proc_SearchEntryDates        -- @ShelterID, @ClientTypeID, @FromDate, @ToDate
SELECT ci.ClientID, ci.ClientTypeID, ci.IntakeID, ci.LastName, ci.FirstName, ci.ShelterID, ISNULL(s.ShelterName, '') AS ShelterName,
       ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci LEFT JOIN Shelters s ON s.ShelterID = ci.ShelterID
 WHERE ci.ClientTypeID IN (1, 2) AND (@ClientTypeID = 0 OR ci.ClientTypeID = @ClientTypeID)
   AND (@ShelterID <= 0 OR ci.ShelterID = @ShelterID) AND date(ci.EntryDate) BETWEEN date(@FromDate) AND date(@ToDate)
 ORDER BY ci.EntryDate, ci.LastName, ci.FirstName;
GO

-- The same by exit date.
CREATE PROCEDURE proc_SearchExitDates         -- @ShelterID, @ClientTypeID, @FromDate, @ToDate
SELECT ci.ClientID, ci.ClientTypeID, ci.IntakeID, ci.LastName, ci.FirstName, ci.ShelterID, ISNULL(s.ShelterName, '') AS ShelterName,
       ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci LEFT JOIN Shelters s ON s.ShelterID = ci.ShelterID
 WHERE ci.ClientTypeID IN (1, 2) AND (@ClientTypeID = 0 OR ci.ClientTypeID = @ClientTypeID)
   AND (@ShelterID <= 0 OR ci.ShelterID = @ShelterID) AND date(ci.ExitDate) BETWEEN date(@FromDate) AND date(@ToDate)
 ORDER BY ci.ExitDate, ci.LastName, ci.FirstName;
GO

-- ===== Audit (AuditRecords): 18 result sets, one per rule, of the live records of the period that break it.
-- "Of the period": stays (intakes) that overlap it, sessions, referrals and absences dated in it. =====
CREATE PROCEDURE proc_AuditRecords            -- @StartDate, @EndDate
-- Services1: a client's service session dated outside the stay (intake) it is recorded under
SELECT s.SessionID, s.SessionDate, cs.ClientID, cs.ClientTypeID, ci.LastName, ci.FirstName, cs.IntakeID, ci.EntryDate, ci.ExitDate
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
  JOIN ClientIntakes ci ON ci.ClientTypeID = cs.ClientTypeID AND ci.IntakeID = cs.IntakeID AND ci.ClientID = cs.ClientID
 WHERE cs.Deleted = 0 AND s.Deleted = 0 AND date(s.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
   AND (date(s.SessionDate) < date(ci.EntryDate) OR date(s.SessionDate) > date(ci.ExitDate))
 ORDER BY s.SessionDate, s.SessionID;
-- Services2: a participant's, child's or abuser's service session recorded under none of the client's stays
SELECT s.SessionID, s.SessionDate, cs.ClientID, cs.ClientTypeID, n.ClientName, cs.IntakeID
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
  JOIN ClientNames n ON n.ClientID = cs.ClientID AND n.ClientTypeID = cs.ClientTypeID AND n.IsAlias = 0
 WHERE cs.Deleted = 0 AND s.Deleted = 0 AND cs.ClientTypeID IN (1, 2, 3) AND date(s.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
   AND NOT EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = cs.ClientTypeID AND ci.IntakeID = cs.IntakeID AND ci.ClientID = cs.ClientID)
 ORDER BY s.SessionDate, s.SessionID;
-- Referrals1: a referral dated outside the stay it is recorded under
SELECT r.ReferralID, r.ReferralDate, r.ClientID, r.ClientTypeID, ci.LastName, ci.FirstName, r.IntakeID, ci.EntryDate, ci.ExitDate
  FROM Referrals r JOIN ClientIntakes ci ON ci.ClientTypeID = r.ClientTypeID AND ci.IntakeID = r.IntakeID AND ci.ClientID = r.ClientID
 WHERE r.Deleted = 0 AND date(r.ReferralDate) BETWEEN date(@StartDate) AND date(@EndDate)
   AND (date(r.ReferralDate) < date(ci.EntryDate) OR date(r.ReferralDate) > date(ci.ExitDate))
 ORDER BY r.ReferralDate, r.ReferralID;
-- Referrals2: a participant's, child's or abuser's referral recorded under none of the client's stays
SELECT r.ReferralID, r.ReferralDate, r.ClientID, r.ClientTypeID, n.ClientName, r.IntakeID
  FROM Referrals r JOIN ClientNames n ON n.ClientID = r.ClientID AND n.ClientTypeID = r.ClientTypeID AND n.IsAlias = 0
 WHERE r.Deleted = 0 AND r.ClientTypeID IN (1, 2, 3) AND date(r.ReferralDate) BETWEEN date(@StartDate) AND date(@EndDate)
   AND NOT EXISTS (SELECT 1 FROM ClientIntakes ci WHERE ci.ClientTypeID = r.ClientTypeID AND ci.IntakeID = r.IntakeID AND ci.ClientID = r.ClientID)
 ORDER BY r.ReferralDate, r.ReferralID;
-- Continuation: an intake marked a continuation without the intake it continues, or linked to one but not marked
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate, i.IsContinuation,
       l.OriginIntakeID
  FROM ClientIntakes ci JOIN Intakes i ON i.IntakeID = ci.IntakeID LEFT JOIN LinkedIntakes l ON l.GainingIntakeID = i.IntakeID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND ((i.IsContinuation = 1 AND l.OriginIntakeID IS NULL) OR (i.IsContinuation = 0 AND l.OriginIntakeID IS NOT NULL))
 ORDER BY ci.EntryDate, ci.IntakeID;
-- Absences: a child's absence outside the child's stay, or back before it began
SELECT a.ChildIntakeID, ci.ClientID AS ChildID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate, a.DateOut, a.DateReturn
  FROM ChildAbsences a JOIN ClientIntakes ci ON ci.ClientTypeID = 2 AND ci.IntakeID = a.ChildIntakeID
 WHERE date(a.DateOut) BETWEEN date(@StartDate) AND date(@EndDate)
   AND (date(a.DateOut) < date(ci.EntryDate) OR date(a.DateOut) > date(ci.ExitDate) OR date(a.DateReturn) < date(a.DateOut)
        OR date(a.DateReturn) > date(ci.ExitDate))
 ORDER BY a.DateOut, a.ChildIntakeID;
-- ShelterType: a stay that does not fit its shelter - a bed at a non-residential shelter, none at a residential one
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate, ci.ShelterID, s.ShelterName,
       s.Residential, s.NonResidential
  FROM ClientIntakes ci JOIN Shelters s ON s.ShelterID = ci.ShelterID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND ((s.Residential = 0 AND s.NonResidential = 1
         AND EXISTS (SELECT 1 FROM IntakeBeds b WHERE b.ClientTypeID = 1 AND b.IntakeID = ci.IntakeID))
     OR (s.Residential = 1 AND s.NonResidential = 0
         AND NOT EXISTS (SELECT 1 FROM IntakeBeds b WHERE b.ClientTypeID = 1 AND b.IntakeID = ci.IntakeID)))
 ORDER BY ci.EntryDate, ci.IntakeID;
-- BedAssignment: a bed held outside the stay (in before entry, out after exit, still in after exit) or at another shelter
SELECT ib.IntakeID, ib.ClientTypeID, ci.ClientID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate, ib.BedID, b.Description,
       ib.DateIn, ib.DateOut
  FROM IntakeBeds ib JOIN ClientIntakes ci ON ci.ClientTypeID = ib.ClientTypeID AND ci.IntakeID = ib.IntakeID
  JOIN Beds b ON b.BedID = ib.BedID
 WHERE date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND (date(ib.DateIn) < date(ci.EntryDate) OR date(ib.DateIn) > date(ci.ExitDate) OR date(ib.DateOut) > date(ci.ExitDate)
        OR (ib.DateOut IS NULL AND ci.ExitDate IS NOT NULL) OR b.ShelterID <> ci.ShelterID)
 ORDER BY ib.DateIn, ib.IntakeID;
-- ChildEntryExit: a child's stay outside the parent's stay it belongs to, or ending before it begins
SELECT ci.ChildIntakeID, ci.ChildID, c.LastName, c.FirstName, ci.EntryDate, ci.ExitDate, i.IntakeID,
       i.EntryDate AS "ParentEntryDate:datetime", i.ExitDate AS "ParentExitDate:datetime"
  FROM ChildIntakes ci JOIN Children c ON c.ChildID = ci.ChildID JOIN ClientIntakes i ON i.ClientTypeID = 1 AND i.IntakeID = ci.IntakeID
 WHERE ci.Deleted = 0 AND c.Deleted = 0
   AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND (date(ci.EntryDate) < date(i.EntryDate) OR date(ci.EntryDate) > date(i.ExitDate) OR date(ci.ExitDate) > date(i.ExitDate)
        OR date(ci.ExitDate) < date(ci.EntryDate))
 ORDER BY ci.EntryDate, ci.ChildIntakeID;
-- MissingChildExit: a child still in (no exit) while the parent's stay has ended
SELECT ci.ChildIntakeID, ci.ChildID, c.LastName, c.FirstName, ci.EntryDate, i.IntakeID,
       i.EntryDate AS "ParentEntryDate:datetime", i.ExitDate AS "ParentExitDate:datetime"
  FROM ChildIntakes ci JOIN Children c ON c.ChildID = ci.ChildID JOIN ClientIntakes i ON i.ClientTypeID = 1 AND i.IntakeID = ci.IntakeID
 WHERE ci.Deleted = 0 AND c.Deleted = 0 AND ci.ExitDate IS NULL AND i.ExitDate IS NOT NULL
   AND date(i.EntryDate) <= date(@EndDate) AND date(i.ExitDate) >= date(@StartDate)
 ORDER BY i.ExitDate, ci.ChildIntakeID;
-- BadLinkedCall: an intake linked to a call made after it began, turned away or denied shelter
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, c.CallID, c.CallDate, c.TurnAway, c.ReasonDeniedID
  FROM ClientIntakes ci JOIN IntakeCalls l ON l.IntakeID = ci.IntakeID JOIN Calls c ON c.CallID = l.CallID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND (date(c.CallDate) > date(ci.EntryDate) OR c.TurnAway = 1 OR c.ReasonDeniedID IS NOT NULL)
 ORDER BY ci.EntryDate, ci.IntakeID;
-- LateLinkedCall: an intake begun more days after its call than the delinquent settings allow (MaxDaysSinceCall)
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, c.CallID, c.CallDate,
       CAST(julianday(date(ci.EntryDate)) - julianday(date(c.CallDate)) AS INTEGER) AS "DaysSinceCall:int"
  FROM ClientIntakes ci JOIN IntakeCalls l ON l.IntakeID = ci.IntakeID JOIN Calls c ON c.CallID = l.CallID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND julianday(date(ci.EntryDate)) - julianday(date(c.CallDate)) > (SELECT MaxDaysSinceCall FROM zsPrompts LIMIT 1)
 ORDER BY ci.EntryDate, ci.IntakeID;
-- OverlappingIntakes: two stays of one participant that overlap (a row for each of the pair)
SELECT i.IntakeID, i.ClientID AS ParticipantID, i.LastName, i.FirstName, i.EntryDate, i.ExitDate, o.IntakeID AS "OtherIntakeID:int",
       o.EntryDate AS "OtherEntryDate:datetime", o.ExitDate AS "OtherExitDate:datetime"
  FROM ClientIntakes i JOIN ClientIntakes o ON o.ClientTypeID = 1 AND o.ClientID = i.ClientID AND o.IntakeID <> i.IntakeID
 WHERE i.ClientTypeID = 1 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
   AND date(o.EntryDate) < date(ISNULL(i.ExitDate, '9999-12-31')) AND date(i.EntryDate) < date(ISNULL(o.ExitDate, '9999-12-31'))
 ORDER BY i.ClientID, i.EntryDate, i.IntakeID;
-- VictimType: an intake whose entry data is marked complete with no victim type
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate
  FROM ClientIntakes ci JOIN Intakes i ON i.IntakeID = ci.IntakeID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND i.EntryDataComplete = 1 AND NOT EXISTS (SELECT 1 FROM IntakeVictimTypes v WHERE v.IntakeID = i.IntakeID)
 ORDER BY ci.EntryDate, ci.IntakeID;
-- SubstanceAbuse: an intake whose entry data is marked complete with no substance abuse answer
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate, i.SubstanceAbuseID
  FROM ClientIntakes ci JOIN Intakes i ON i.IntakeID = ci.IntakeID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND i.EntryDataComplete = 1 AND ISNULL(i.SubstanceAbuseID, -1) <= 0
 ORDER BY ci.EntryDate, ci.IntakeID;
-- Ethnicity: a participant or child with a stay in the period whose ethnicity is not one of the list's entries
SELECT DISTINCT n.ClientID, n.ClientTypeID, n.ClientName, p.EthnicityID
  FROM ClientIntakes ci JOIN ClientNames n ON n.ClientID = ci.ClientID AND n.ClientTypeID = ci.ClientTypeID AND n.IsAlias = 0
  JOIN (SELECT ParticipantID AS ClientID, 1 AS ClientTypeID, EthnicityID FROM Participants
        UNION ALL SELECT ChildID, 2, EthnicityID FROM Children) p ON p.ClientID = ci.ClientID AND p.ClientTypeID = ci.ClientTypeID
 WHERE ci.ClientTypeID IN (1, 2) AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND NOT EXISTS (SELECT 1 FROM xEthnicity x WHERE x.ID = p.EthnicityID AND x.ParentID IS NOT NULL)
 ORDER BY n.ClientName;
-- Demographics: a participant or child with a stay in the period with no sex recorded or born after the stay began
SELECT ci.ClientID, ci.ClientTypeID, ci.IntakeID, ci.LastName, ci.FirstName, n.DOB, d.Sex, ci.EntryDate
  FROM ClientIntakes ci JOIN ClientNames n ON n.ClientID = ci.ClientID AND n.ClientTypeID = ci.ClientTypeID AND n.IsAlias = 0
  JOIN (SELECT ParticipantID AS ClientID, 1 AS ClientTypeID, Sex FROM Participants
        UNION ALL SELECT ChildID, 2, Sex FROM Children) d ON d.ClientID = ci.ClientID AND d.ClientTypeID = ci.ClientTypeID
 WHERE ci.ClientTypeID IN (1, 2) AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND (d.Sex = '' OR date(n.DOB) > date(ci.EntryDate))
 ORDER BY ci.EntryDate, ci.ClientTypeID, ci.IntakeID;
-- AbuserRelationship: an intake whose entry data is marked complete with no relationship to the abuser (or only a heading)
SELECT ci.IntakeID, ci.ClientID AS ParticipantID, ci.LastName, ci.FirstName, ci.EntryDate, ci.ExitDate, i.AbuserRelationshipID
  FROM ClientIntakes ci JOIN Intakes i ON i.IntakeID = ci.IntakeID
 WHERE ci.ClientTypeID = 1 AND date(ci.EntryDate) <= date(@EndDate) AND (ci.ExitDate IS NULL OR date(ci.ExitDate) >= date(@StartDate))
   AND i.EntryDataComplete = 1
   AND NOT EXISTS (SELECT 1 FROM xAbuserRelationship x WHERE x.ID = i.AbuserRelationshipID AND x.ParentID IS NOT NULL)
 ORDER BY ci.EntryDate, ci.IntakeID;
GO
