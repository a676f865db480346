-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the setup area - revision, backup settings, lookup lists,
-- shelters (callers: DataManager.cs, Lookups.cs). Format: see the comment at the top of schema.sql.

CREATE PROCEDURE proc_GetRevisionNumber
SELECT Revision FROM zsSettings;
GO

CREATE PROCEDURE proc_GetBackupData
SELECT BackupAutomatic, BackupFrequency, BackupDate, BackupPath, TempPath, BackupOnServer FROM zsSettings;
GO

CREATE PROCEDURE proc_SaveBackupSettings     -- @BackupAutomatic bit, @BackupFrequency int, @BackupPath, @TempPath, @BackupOnServer bit
UPDATE zsSettings SET BackupAutomatic = @BackupAutomatic, BackupFrequency = @BackupFrequency,
       BackupPath = ifnull(@BackupPath, ''), TempPath = ifnull(@TempPath, ''), BackupOnServer = @BackupOnServer;
GO

-- 29 result sets of (ID, Name), in the order Lookups.NormalTables reads them
CREATE PROCEDURE proc_GetLookupsNormal
SELECT ID, Name FROM xCallType ORDER BY Name;                            -- CallType
SELECT ID, Name FROM xCitizenship ORDER BY Name;                         -- Citizenship
SELECT ID, Name FROM xClientType ORDER BY Name;                          -- ClientType
SELECT ID, Name FROM xCounty ORDER BY Name;                              -- County
SELECT ID, Name FROM xCourtOutcome ORDER BY Name;                        -- CourtOutcome
SELECT ID, Name FROM xEmployment ORDER BY Name;                          -- Employment
SELECT ID, Name FROM xHousingType ORDER BY Name;                         -- HousingType
SELECT ID, Name FROM xIntakeType ORDER BY Name;                          -- IntakeType
SELECT ID, Name FROM xMaritalStatus ORDER BY Name;                       -- MaritalStatus
SELECT ID, Name FROM xRequestOutcome ORDER BY Name;                      -- RequestOutcome
SELECT ID, Name FROM xReservation ORDER BY Name;                         -- Reservation
SELECT ID, Name FROM xSubstanceProblem ORDER BY Name;                    -- SubstanceProblem
SELECT ID, Name FROM xReturnStatus ORDER BY Name;                        -- ReturnStatus
SELECT ID, Name FROM xLanguage ORDER BY Name;                            -- Language
SELECT ID, Name FROM xLocation ORDER BY Name;                            -- Location
SELECT ShelterID AS ID, ShelterName AS Name FROM Shelters WHERE Active = 1 ORDER BY ShelterName;   -- Shelter
SELECT ServiceID AS ID, ServiceName AS Name FROM Services ORDER BY ServiceName;                    -- Service
SELECT ProgramID AS ID, ProgramName AS Name FROM Programs ORDER BY ProgramName;                    -- Program
SELECT StaffID AS ID, LastName || ', ' || FirstName AS Name FROM Staff WHERE ServiceProvider = 1 AND Active = 1 AND Deleted = 0
 ORDER BY LastName, FirstName;                                                                     -- ServiceProvidersCurrent
SELECT StaffID AS ID, LastName || ', ' || FirstName AS Name FROM Staff WHERE ServiceProvider = 1 AND Deleted = 0
 ORDER BY LastName, FirstName;                                                                     -- ServiceProvidersAll
SELECT ID, Name FROM xTribe ORDER BY Name;                               -- Tribe
SELECT ID, Name FROM xReligion ORDER BY Name;                            -- Religion
SELECT ID, Name FROM Vehicles ORDER BY Name;                             -- Vehicle
SELECT ID, Name FROM xTripPurpose ORDER BY Name;                         -- TripPurpose
SELECT TopicID AS ID, Topic AS Name FROM xTopic ORDER BY Topic;                                   -- Topic
SELECT ShelterID AS ID, ShelterName AS Name FROM Shelters WHERE Active = 1 AND Hotline = 1
 ORDER BY ShelterName;                                                                             -- HotlineShelters
SELECT ID, Name FROM xPetType ORDER BY Name;                             -- PetType
SELECT ID, Name FROM xCounselingResult ORDER BY Name;                    -- CounselingResult
SELECT ID, Name FROM xServiceLocation ORDER BY Name;                     -- ServiceLocation
GO

-- 11 lists, two result sets each, in the order Lookups.OtherTables reads them: headings, then details
CREATE PROCEDURE proc_GetLookupsOther
SELECT ID, Name FROM xAbuserRelationship WHERE ParentID IS NULL ORDER BY ID;  -- AbuserRelationship
SELECT ID, Name FROM xAbuserRelationship WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xCallSubject WHERE ParentID IS NULL ORDER BY ID;    -- CallSubject
SELECT ID, Name FROM xCallSubject WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xEthnicity WHERE ParentID IS NULL ORDER BY ID;      -- Ethnicity
SELECT ID, Name FROM xEthnicity WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xExitDestination WHERE ParentID IS NULL ORDER BY ID;  -- ExitDestination
SELECT ID, Name FROM xExitDestination WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xExitHousing WHERE ParentID IS NULL ORDER BY ID;    -- ExitHousing
SELECT ID, Name FROM xExitHousing WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xExitReason WHERE ParentID IS NULL ORDER BY ID;     -- ExitReason
SELECT ID, Name FROM xExitReason WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xHotlineReferral WHERE ParentID IS NULL ORDER BY ID;  -- HotlineReferral
SELECT ID, Name FROM xHotlineReferral WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xReasonDenied WHERE ParentID IS NULL ORDER BY ID;   -- ReasonDenied
SELECT ID, Name FROM xReasonDenied WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xReferralSource WHERE ParentID IS NULL ORDER BY ID; -- ReferralSource
SELECT ID, Name FROM xReferralSource WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xReferralType WHERE ParentID IS NULL ORDER BY ID;   -- ReferralType
SELECT ID, Name FROM xReferralType WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
SELECT ID, Name FROM xPriorResidence WHERE ParentID IS NULL ORDER BY ID; -- PriorResidence
SELECT ID, Name FROM xPriorResidence WHERE ParentID IS NOT NULL ORDER BY ParentID, Name;
GO

CREATE PROCEDURE proc_GetShelters
SELECT ShelterID, ShelterName, CampusID, Hotline, Active FROM Shelters ORDER BY ShelterName;
GO
