-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the users & lookups area - new lookup entries, merging lookup
-- entries, SaveEntry, index rebuild (callers: LookupAddNewEntry, GetOtherMergeCategories, MergeCategory, SaveEntry,
-- RebuildIndexes). Users and logins are system procedures of the stand-in (SystemProcs.cs, also
-- proc_AlterLoginSysAdmin). Format: see the comment at the top of schema.sql.

-- Lists of Lookups.NormalTables; the entity lists (Shelter, Service, Program, ServiceProviders..., HotlineShelters)
-- get their entries from their own save methods. Return value: the new ID; result: the list after the insert.
CREATE PROCEDURE proc_LookupAddNewEntry      -- @DictionaryKey, @NewEntry, @UserName
SELECT RAISERROR(50001, '''' || @NewEntry || ''' is already in the list.') FROM vLookupNormal
 WHERE ListKey = @DictionaryKey AND Name = @NewEntry;
INSERT INTO xCallType (Name) SELECT @NewEntry WHERE @DictionaryKey = 'CallType';
INSERT INTO xCitizenship (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Citizenship';
INSERT INTO xClientType (Name) SELECT @NewEntry WHERE @DictionaryKey = 'ClientType';
INSERT INTO xCounty (Name) SELECT @NewEntry WHERE @DictionaryKey = 'County';
INSERT INTO xCourtOutcome (Name) SELECT @NewEntry WHERE @DictionaryKey = 'CourtOutcome';
INSERT INTO xEmployment (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Employment';
INSERT INTO xHousingType (Name) SELECT @NewEntry WHERE @DictionaryKey = 'HousingType';
INSERT INTO xIntakeType (Name) SELECT @NewEntry WHERE @DictionaryKey = 'IntakeType';
INSERT INTO xMaritalStatus (Name) SELECT @NewEntry WHERE @DictionaryKey = 'MaritalStatus';
INSERT INTO xRequestOutcome (Name) SELECT @NewEntry WHERE @DictionaryKey = 'RequestOutcome';
INSERT INTO xReservation (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Reservation';
INSERT INTO xSubstanceProblem (Name) SELECT @NewEntry WHERE @DictionaryKey = 'SubstanceProblem';
INSERT INTO xReturnStatus (Name) SELECT @NewEntry WHERE @DictionaryKey = 'ReturnStatus';
INSERT INTO xLanguage (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Language';
INSERT INTO xLocation (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Location';
INSERT INTO xTribe (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Tribe';
INSERT INTO xReligion (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Religion';
INSERT INTO Vehicles (Name) SELECT @NewEntry WHERE @DictionaryKey = 'Vehicle';
INSERT INTO xTripPurpose (Name) SELECT @NewEntry WHERE @DictionaryKey = 'TripPurpose';
INSERT INTO xTopic (Topic, CreatedBy, ModifiedBy) SELECT @NewEntry, @UserName, @UserName WHERE @DictionaryKey = 'Topic';
INSERT INTO xPetType (Name) SELECT @NewEntry WHERE @DictionaryKey = 'PetType';
INSERT INTO xCounselingResult (Name) SELECT @NewEntry WHERE @DictionaryKey = 'CounselingResult';
INSERT INTO xServiceLocation (Name) SELECT @NewEntry WHERE @DictionaryKey = 'ServiceLocation';
SELECT max(ID) AS "@RETURN_VALUE" FROM vLookupNormal WHERE ListKey = @DictionaryKey AND Name = @NewEntry;
SELECT RAISERROR(50001, 'New entries of ' || @DictionaryKey || ' are not added here.') WHERE @RETURN_VALUE IS NULL;
SELECT ID, Name FROM vLookupNormal WHERE ListKey = @DictionaryKey ORDER BY Name;
GO

-- Lists of Lookups.OtherTables: the entry goes under heading 100 ("Other"). The result is the list as
-- RetrieveLookups gives it: headings (ID 100 shown as ---Name---), then the entries under each heading.
CREATE PROCEDURE proc_LookupAddOtherEntry    -- @DictionaryKey, @NewEntry, @UserName
SELECT RAISERROR(50001, '''' || @NewEntry || ''' is already in the list.') FROM vLookupOther
 WHERE ListKey = @DictionaryKey AND Name = @NewEntry;
INSERT INTO xAbuserRelationship (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'AbuserRelationship';
INSERT INTO xCallSubject (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'CallSubject';
INSERT INTO xEthnicity (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'Ethnicity';
INSERT INTO xExitDestination (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'ExitDestination';
INSERT INTO xExitHousing (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'ExitHousing';
INSERT INTO xExitReason (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'ExitReason';
INSERT INTO xHotlineReferral (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'HotlineReferral';
INSERT INTO xReasonDenied (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'ReasonDenied';
INSERT INTO xReferralSource (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'ReferralSource';
INSERT INTO xReferralType (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'ReferralType';
INSERT INTO xPriorResidence (Name, ParentID) SELECT @NewEntry, 100 WHERE @DictionaryKey = 'PriorResidence';
SELECT max(ID) AS "@RETURN_VALUE" FROM vLookupOther WHERE ListKey = @DictionaryKey AND Name = @NewEntry;
SELECT RAISERROR(50001, 'New entries of ' || @DictionaryKey || ' are not added here.') WHERE @RETURN_VALUE IS NULL;
SELECT ID, CASE WHEN ID = 100 THEN '---' || Name || '---' ELSE Name END AS Name FROM vLookupOther
 WHERE ListKey = @DictionaryKey ORDER BY ParentID IS NOT NULL, ifnull(ParentID, ID), Name;
GO

-- 7 result sets of (ID, Name): Campuses, Credentials, ReleaseTypes, ReleaseEntities, Focuses, GoodTypes, LawAgencies
CREATE PROCEDURE proc_GetOtherMergeCategories
SELECT CampusID, CampusName FROM Campuses ORDER BY CampusName;
SELECT CredentialID, Credential FROM Credentials WHERE Deleted = 0 ORDER BY Credential;
SELECT ID, Name FROM ReleaseTypes ORDER BY Name;
SELECT ID, Name FROM InfoEntities ORDER BY Name;
SELECT FocusID, Focus FROM Focus WHERE Deleted = 0 ORDER BY Focus;
SELECT GoodTypeID, GoodType FROM TangibleGoodTypes ORDER BY GoodType;
SELECT ID, Name FROM xLawEnforcementAgency ORDER BY Name;
GO

-- ---- MergeCategory: every reference to @SourceID goes to @TargetID, then the source entry is removed.
-- Composite keys: UPDATE OR IGNORE, then what stayed on the source already had the target.
CREATE PROCEDURE proc_MergeAbuserRelationship    -- @SourceID, @TargetID
UPDATE Intakes SET AbuserRelationshipID = @TargetID WHERE AbuserRelationshipID = @SourceID;
UPDATE AbuserAlerts SET AbuserRelationshipID = @TargetID WHERE AbuserRelationshipID = @SourceID;
UPDATE Interventions SET AbuserRelationshipID = @TargetID WHERE AbuserRelationshipID = @SourceID;
UPDATE AbuserIntakes SET VictimRelationshipID = @TargetID WHERE VictimRelationshipID = @SourceID;
DELETE FROM xAbuserRelationship WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeCallSubject           -- @SourceID, @TargetID
UPDATE Calls SET CallSubjectID = @TargetID WHERE CallSubjectID = @SourceID;
UPDATE CommunityMembers SET VictimTypeID = @TargetID WHERE VictimTypeID = @SourceID;
UPDATE OR IGNORE IntakeVictimTypes SET VictimTypeID = @TargetID WHERE VictimTypeID = @SourceID;
DELETE FROM IntakeVictimTypes WHERE VictimTypeID = @SourceID;
DELETE FROM xCallSubject WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeEthnicity             -- @SourceID, @TargetID
UPDATE Participants SET EthnicityID = @TargetID WHERE EthnicityID = @SourceID;
UPDATE Children SET EthnicityID = @TargetID WHERE EthnicityID = @SourceID;
UPDATE Abusers SET EthnicityID = @TargetID WHERE EthnicityID = @SourceID;
UPDATE CommunityMembers SET EthnicityID = @TargetID WHERE EthnicityID = @SourceID;
UPDATE AbuserAlerts SET EthnicityID = @TargetID WHERE EthnicityID = @SourceID;
DELETE FROM xEthnicity WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeExitDestination       -- @SourceID, @TargetID
UPDATE Intakes SET ExitDestinationID = @TargetID WHERE ExitDestinationID = @SourceID;
DELETE FROM xExitDestination WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeExitHousing           -- @SourceID, @TargetID
UPDATE Intakes SET ExitHousingID = @TargetID WHERE ExitHousingID = @SourceID;
DELETE FROM xExitHousing WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeExitReason            -- @SourceID, @TargetID
UPDATE Intakes SET ExitReasonID = @TargetID WHERE ExitReasonID = @SourceID;
DELETE FROM xExitReason WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeHotlineReferral       -- @SourceID, @TargetID
UPDATE OR IGNORE HotlineReferrals SET HotlineReferralID = @TargetID WHERE HotlineReferralID = @SourceID;
DELETE FROM HotlineReferrals WHERE HotlineReferralID = @SourceID;
DELETE FROM xHotlineReferral WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeLanguage              -- @SourceID, @TargetID
UPDATE Intakes SET LanguageID = @TargetID WHERE LanguageID = @SourceID;
DELETE FROM xLanguage WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeLocation              -- @SourceID, @TargetID
UPDATE Intakes SET LocationID = @TargetID WHERE LocationID = @SourceID;
UPDATE Calls SET LocationID = @TargetID WHERE LocationID = @SourceID;
UPDATE Interventions SET LocationID = @TargetID WHERE LocationID = @SourceID;
DELETE FROM xLocation WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergePriorResidence        -- @SourceID, @TargetID
UPDATE Intakes SET PriorResidenceID = @TargetID WHERE PriorResidenceID = @SourceID;
DELETE FROM xPriorResidence WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeProgram               -- @SourceID, @TargetID
UPDATE Sessions SET ProgramID = @TargetID WHERE ProgramID = @SourceID;
UPDATE CallServices SET ProgramID = @TargetID WHERE ProgramID = @SourceID;
UPDATE AbuserIntakes SET ProgramID = @TargetID WHERE ProgramID = @SourceID;
UPDATE OR IGNORE ProgramServices SET ProgramID = @TargetID WHERE ProgramID = @SourceID;
DELETE FROM ProgramServices WHERE ProgramID = @SourceID;
UPDATE OR IGNORE GrantTargets SET TargetID = @TargetID WHERE TargetTypeID = 2 AND TargetID = @SourceID;
DELETE FROM GrantTargets WHERE TargetTypeID = 2 AND TargetID = @SourceID;
DELETE FROM Programs WHERE ProgramID = @SourceID;
GO

CREATE PROCEDURE proc_MergeTripPurpose           -- @SourceID, @TargetID
UPDATE Trips SET PurposeID = @TargetID WHERE PurposeID = @SourceID;
DELETE FROM xTripPurpose WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeReasonDenied          -- @SourceID, @TargetID
UPDATE Calls SET ReasonDeniedID = @TargetID WHERE ReasonDeniedID = @SourceID;
DELETE FROM xReasonDenied WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeReferralSource        -- @SourceID, @TargetID
UPDATE Intakes SET ReferralSourceID = @TargetID WHERE ReferralSourceID = @SourceID;
UPDATE Calls SET ReferralSourceID = @TargetID WHERE ReferralSourceID = @SourceID;
DELETE FROM xReferralSource WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeReferralType          -- @SourceID, @TargetID
UPDATE Referrals SET ReferralTypeID = @TargetID WHERE ReferralTypeID = @SourceID;
DELETE FROM xReferralType WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeReligion              -- @SourceID, @TargetID
UPDATE Intakes SET ReligionID = @TargetID WHERE ReligionID = @SourceID;
DELETE FROM xReligion WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeService               -- @SourceID, @TargetID
UPDATE Sessions SET ServiceID = @TargetID WHERE ServiceID = @SourceID;
UPDATE CallServices SET ServiceID = @TargetID WHERE ServiceID = @SourceID;
UPDATE ServiceFocus SET ServiceID = @TargetID WHERE ServiceID = @SourceID;
UPDATE OR IGNORE ProgramServices SET ServiceID = @TargetID WHERE ServiceID = @SourceID;
DELETE FROM ProgramServices WHERE ServiceID = @SourceID;
UPDATE OR IGNORE GrantTargets SET TargetID = @TargetID WHERE TargetTypeID = 3 AND TargetID = @SourceID;
DELETE FROM GrantTargets WHERE TargetTypeID = 3 AND TargetID = @SourceID;
DELETE FROM Services WHERE ServiceID = @SourceID;
GO

CREATE PROCEDURE proc_MergeShelter               -- @SourceID, @TargetID
UPDATE Intakes SET ShelterID = @TargetID WHERE ShelterID = @SourceID;
UPDATE Calls SET ShelterID = @TargetID WHERE ShelterID = @SourceID;
UPDATE Rooms SET ShelterID = @TargetID WHERE ShelterID = @SourceID;
UPDATE Beds SET ShelterID = @TargetID WHERE ShelterID = @SourceID;
UPDATE OR IGNORE GrantTargets SET TargetID = @TargetID WHERE TargetTypeID = 1 AND TargetID = @SourceID;
DELETE FROM GrantTargets WHERE TargetTypeID = 1 AND TargetID = @SourceID;
DELETE FROM Shelters WHERE ShelterID = @SourceID;
GO

CREATE PROCEDURE proc_MergeTopic                 -- @SourceID, @TargetID
UPDATE OR IGNORE PresentationTopics SET TopicID = @TargetID WHERE TopicID = @SourceID;
DELETE FROM PresentationTopics WHERE TopicID = @SourceID;
DELETE FROM xTopic WHERE TopicID = @SourceID;
GO

CREATE PROCEDURE proc_MergeTribe                 -- @SourceID, @TargetID
UPDATE Participants SET TribeID = @TargetID WHERE TribeID = @SourceID;
UPDATE Children SET TribeID = @TargetID WHERE TribeID = @SourceID;
UPDATE Abusers SET TribeID = @TargetID WHERE TribeID = @SourceID;
UPDATE CommunityMembers SET TribeID = @TargetID WHERE TribeID = @SourceID;
DELETE FROM xTribe WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeVehicle               -- @SourceID, @TargetID
UPDATE Trips SET VehicleID = @TargetID WHERE VehicleID = @SourceID;
DELETE FROM Vehicles WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeCampus                -- @SourceID, @TargetID
UPDATE Shelters SET CampusID = @TargetID WHERE CampusID = @SourceID;
DELETE FROM Campuses WHERE CampusID = @SourceID;
GO

CREATE PROCEDURE proc_MergeCredential            -- @SourceID, @TargetID
UPDATE TrainingSessions SET SubjectID = @TargetID WHERE SubjectID = @SourceID;
UPDATE OR IGNORE StaffRequirements SET RequirementID = @TargetID WHERE RequirementID = @SourceID;
DELETE FROM StaffRequirements WHERE RequirementID = @SourceID;
DELETE FROM Credentials WHERE CredentialID = @SourceID;
GO

-- TrainingSessions keep facilitators as text: the source's name there becomes the target's.
CREATE PROCEDURE proc_MergeFacilitator           -- @SourceID, @TargetID
UPDATE TrainingSessions SET Facilitators = replace(Facilitators, (SELECT Facilitator FROM Facilitators WHERE FacilitatorID = @SourceID),
                                                   (SELECT Facilitator FROM Facilitators WHERE FacilitatorID = @TargetID))
 WHERE Facilitators LIKE '%' || (SELECT Facilitator FROM Facilitators WHERE FacilitatorID = @SourceID) || '%'
   AND EXISTS (SELECT 1 FROM Facilitators WHERE FacilitatorID = @TargetID);
DELETE FROM Facilitators WHERE FacilitatorID = @SourceID;
GO

CREATE PROCEDURE proc_MergeReleaseType           -- @SourceID, @TargetID
UPDATE InfoReleases SET ReleaseTypeID = @TargetID WHERE ReleaseTypeID = @SourceID;
DELETE FROM ReleaseTypes WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeReleaseEntity         -- @SourceID, @TargetID
UPDATE OR IGNORE ReleaseEntities SET EntityID = @TargetID WHERE EntityID = @SourceID;
DELETE FROM ReleaseEntities WHERE EntityID = @SourceID;
DELETE FROM InfoEntities WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeFocus                 -- @SourceID, @TargetID
UPDATE Sessions SET FocusID = @TargetID WHERE FocusID = @SourceID;
UPDATE CallServices SET FocusID = @TargetID WHERE FocusID = @SourceID;
UPDATE ServiceFocus SET FocusID = @TargetID WHERE FocusID = @SourceID;
DELETE FROM Focus WHERE FocusID = @SourceID;
GO

-- A session that had goods of both types keeps one row with both quantities.
CREATE PROCEDURE proc_MergeGoodType              -- @SourceID, @TargetID
UPDATE TangibleGoods SET Quantity = Quantity + (SELECT s.Quantity FROM TangibleGoods s WHERE s.SessionID = TangibleGoods.SessionID AND s.GoodTypeID = @SourceID)
 WHERE GoodTypeID = @TargetID AND SessionID IN (SELECT SessionID FROM TangibleGoods WHERE GoodTypeID = @SourceID);
UPDATE OR IGNORE TangibleGoods SET GoodTypeID = @TargetID WHERE GoodTypeID = @SourceID;
DELETE FROM TangibleGoods WHERE GoodTypeID = @SourceID;
DELETE FROM TangibleGoodTypes WHERE GoodTypeID = @SourceID;
GO

CREATE PROCEDURE proc_MergeServiceLocation       -- @SourceID, @TargetID
UPDATE Sessions SET LocationID = @TargetID WHERE LocationID = @SourceID;
DELETE FROM xServiceLocation WHERE ID = @SourceID;
GO

CREATE PROCEDURE proc_MergeLawAgency             -- @SourceID, @TargetID
UPDATE Interventions SET LawAgencyID = @TargetID WHERE LawAgencyID = @SourceID;
DELETE FROM xLawEnforcementAgency WHERE ID = @SourceID;
GO

-- Name-only entries by RecordType: Campus (Campuses), Credential (Credentials), Focus. @RecordID 0 = new.
CREATE PROCEDURE proc_SaveEntry              -- @Entry, @RecordID in/out, @RecordType, @UserName; @GetDate out
SELECT RAISERROR(50001, 'Entries of type ' || @RecordType || ' are not saved here.')
 WHERE @RecordType NOT IN ('Campus', 'Credential', 'Focus');
SELECT GETDATE() AS "@GetDate";
UPDATE Campuses SET CampusName = ISNULL(@Entry, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @RecordType = 'Campus' AND CampusID = @RecordID;
UPDATE Credentials SET Credential = ISNULL(@Entry, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @RecordType = 'Credential' AND CredentialID = @RecordID;
UPDATE Focus SET Focus = ISNULL(@Entry, ''), ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @RecordType = 'Focus' AND FocusID = @RecordID;
INSERT INTO Campuses (CampusName, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@Entry, ''), @UserName, @GetDate, @UserName, @GetDate WHERE @RecordType = 'Campus' AND @RecordID = 0;
INSERT INTO Credentials (Credential, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@Entry, ''), @UserName, @GetDate, @UserName, @GetDate WHERE @RecordType = 'Credential' AND @RecordID = 0;
INSERT INTO Focus (Focus, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@Entry, ''), @UserName, @GetDate, @UserName, @GetDate WHERE @RecordType = 'Focus' AND @RecordID = 0;
SELECT last_insert_rowid() AS "@RecordID" WHERE @RecordID = 0;
GO

-- SQLite rebuilds every index at once; the caller sends each table name in turn.
CREATE PROCEDURE proc_RebuildIndexes         -- @TableName
REINDEX;
GO
