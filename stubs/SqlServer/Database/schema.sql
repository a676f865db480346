-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: the RaltaZo schema and seed rows, run once when DIR/RaltaZo.db is created.
--
-- ===== How the database folder works (read before adding an area) =====
-- schema.sql   Plain SQLite DDL + seed INSERTs, run as one script when RaltaZo.db does not exist yet.
--              Add each area's tables in a section of its own. Declare column types the SQL Server way
--              (INT, BIGINT, BIT, DATETIME, SMALLDATETIME, FLOAT, MONEY, NVARCHAR(n), VARBINARY): the declared
--              type decides the type a result column gets on the wire (see "Result column types" below).
--              Dates are stored as text 'yyyy-MM-dd HH:mm:ss.fff'; bits as 0/1. GETDATE() works in DEFAULTs.
-- <Area>.sql   Every other *.sql file here holds stored procedures, read at start-up (build copies this
--              folder next to SqlServer.dll). One procedure per block; blocks end with a line holding only GO:
--
--                  CREATE PROCEDURE proc_Name          -- rest of this line is ignored (note the parameters here)
--                  SELECT ... FROM ... WHERE ID = @ID;
--                  UPDATE ...;
--                  GO
--
--   1. Every @Name in the body binds to the RPC parameter of that name (case-insensitive); not sent = NULL.
--   2. A statement whose result columns ALL start with @ (SELECT last_insert_rowid() AS "@ID", GETDATE() AS
--      "@ModifiedDate") sets those variables from its first row (no row: unchanged) and sends nothing. Later
--      statements see them; at the end each OUTPUT parameter is sent back from its variable, and @RETURN_VALUE
--      (if set) is the return status (else 0).
--   3. Every other statement that yields columns sends a result set (even with no rows), in body order.
--      INSERT/UPDATE/DELETE send only their row counts.
--   4. SELECT RAISERROR(50001, 'message') WHERE ... fails the call with that error number and message when a
--      row qualifies (class 16); a statement whose columns are all RAISERROR(...) calls sends no result set.
--   5. The call runs in one transaction (a savepoint inside the client's): any error rolls it all back.
--      A body without INSERT/UPDATE/DELETE/REPLACE/CREATE/DROP/ALTER/EXEC reads a snapshot and never waits.
--   6. A table-valued parameter @X is readable as TEMP table tvp_X, its columns named as the client sent them
--      (System.Data.SqlClient sends no names: then the first column is ID, the others Col2, Col3, ...).
--   7. EXEC proc_Other @A = @A, @B = 'text', @C = 5 runs another procedure (its result sets are sent; its
--      output parameters and return status are not). Same statement works in plain SQL batches.
--   Functions besides SQLite's own: GETDATE(), GETUTCDATE(), NEWID(), LEN(s), SUSER_SNAME(), SERVERPROPERTY(p),
--   RAISERROR(n, msg); ISNULL(a, b), N'text' and dbo. are rewritten to SQLite. No T-SQL control flow: use
--   WHERE / CASE / INSERT ... SELECT instead of IF.
--
-- Result column types: a column alias "Name:type" (e.g. AS "Active:bit", "Total:int", "Day:datetime") sets the
-- type and is sent as Name. Else the column's declared type (through views and aliases too): INT/INTEGER ->
-- int, BIGINT -> bigint, BIT/BOOLEAN -> bit, DATETIME/DATE -> datetime, SMALLDATETIME -> smalldatetime,
-- FLOAT/REAL/MONEY/DECIMAL/NUMERIC -> float, BLOB/VARBINARY -> varbinary(max), other -> nvarchar(max).
-- Expressions have no declared type: a result column named like any table column here takes that column's
-- type; else the first non-null value decides (integer -> int, real -> float, text -> nvarchar, blob -> varbinary).
-- =====================================================================================================

-- ===== Setup: settings, backups, lookups (Setup.sql) =====
CREATE TABLE zsSettings (
    Revision        INT NOT NULL,
    BackupAutomatic BIT NOT NULL DEFAULT 0,
    BackupFrequency INT NOT NULL DEFAULT 7,
    BackupDate      DATETIME NULL,
    BackupPath      NVARCHAR(255) NOT NULL DEFAULT '',
    TempPath        NVARCHAR(255) NOT NULL DEFAULT '',
    BackupOnServer  BIT NOT NULL DEFAULT 0
);
INSERT INTO zsSettings (Revision, BackupAutomatic, BackupFrequency, BackupDate, BackupPath, TempPath, BackupOnServer)
VALUES (288, 0, 7, NULL, '', '', 0);

-- Plain lookup lists (proc_GetLookupsNormal): one table x<List> each.
CREATE TABLE xCallType         (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xCitizenship      (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xClientType       (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xCounty           (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xCourtOutcome     (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xEmployment       (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xHousingType      (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xIntakeType       (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xMaritalStatus    (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xRequestOutcome   (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xReservation      (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xSubstanceProblem (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xReturnStatus     (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xLanguage         (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xLocation         (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xTribe            (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xReligion         (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE Vehicles          (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xTripPurpose      (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xPetType          (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xCounselingResult (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xServiceLocation  (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);

INSERT INTO xCallType (ID, Name) VALUES (1, 'Crisis'), (2, 'Information'), (3, 'Referral'), (4, 'Follow-up');
INSERT INTO xCitizenship (ID, Name) VALUES (1, 'US citizen'), (2, 'Permanent resident'), (3, 'Non-resident');
INSERT INTO xClientType (ID, Name) VALUES (1, 'Resident'), (2, 'Non-resident'), (3, 'Hotline');
INSERT INTO xCounty (ID, Name) VALUES (1, 'North County'), (2, 'South County'), (3, 'Out of state');
INSERT INTO xCourtOutcome (ID, Name) VALUES (1, 'Order granted'), (2, 'Order denied'), (3, 'Dismissed');
INSERT INTO xEmployment (ID, Name) VALUES (1, 'Full time'), (2, 'Part time'), (3, 'Unemployed');
INSERT INTO xHousingType (ID, Name) VALUES (1, 'Rent'), (2, 'Own'), (3, 'Homeless');
INSERT INTO xIntakeType (ID, Name) VALUES (1, 'Shelter'), (2, 'Outreach'), (3, 'Walk-in');
INSERT INTO xMaritalStatus (ID, Name) VALUES (1, 'Single'), (2, 'Married'), (3, 'Divorced'), (4, 'Widowed');
INSERT INTO xRequestOutcome (ID, Name) VALUES (1, 'Sheltered'), (2, 'Referred'), (3, 'Denied');
INSERT INTO xReservation (ID, Name) VALUES (1, 'None'), (2, 'On reservation'), (3, 'Near reservation');
INSERT INTO xSubstanceProblem (ID, Name) VALUES (1, 'None'), (2, 'Alcohol'), (3, 'Drugs');
INSERT INTO xReturnStatus (ID, Name) VALUES (1, 'Returned to abuser'), (2, 'Did not return'), (3, 'Unknown');
INSERT INTO xLanguage (ID, Name) VALUES (1, 'English'), (2, 'Spanish'), (3, 'French');
INSERT INTO xLocation (ID, Name) VALUES (1, 'Office'), (2, 'Shelter'), (3, 'Court');
INSERT INTO xTribe (ID, Name) VALUES (1, 'Not applicable'), (2, 'Tribe A'), (3, 'Tribe B');
INSERT INTO xReligion (ID, Name) VALUES (1, 'None'), (2, 'Christian'), (3, 'Muslim'), (4, 'Jewish');
INSERT INTO Vehicles (ID, Name) VALUES (1, 'Van'), (2, 'Car');
INSERT INTO xTripPurpose (ID, Name) VALUES (1, 'Medical'), (2, 'Court'), (3, 'Shopping');
INSERT INTO xPetType (ID, Name) VALUES (1, 'Dog'), (2, 'Cat'), (3, 'Other pet');
INSERT INTO xCounselingResult (ID, Name) VALUES (1, 'Completed'), (2, 'Ongoing'), (3, 'Dropped out');
INSERT INTO xServiceLocation (ID, Name) VALUES (1, 'On site'), (2, 'Off site'), (3, 'Phone');

-- Grouped lookup lists (proc_GetLookupsOther): heading rows have ParentID NULL (ID 100 is shown as
-- "---Name---"), detail rows name their heading. Names are unique within a list.
CREATE TABLE xAbuserRelationship (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xCallSubject        (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xEthnicity          (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xExitDestination    (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xExitHousing        (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xExitReason         (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xHotlineReferral    (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xReasonDenied       (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xReferralSource     (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xReferralType       (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE xPriorResidence     (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, ParentID INT NULL, Active BIT NOT NULL DEFAULT 1);

INSERT INTO xAbuserRelationship (ID, Name, ParentID) VALUES
    (1, 'Family', NULL), (100, 'Other', NULL), (2, 'Spouse', 1), (3, 'Parent', 1), (101, 'Acquaintance', 100), (102, 'Stranger', 100);
INSERT INTO xCallSubject (ID, Name, ParentID) VALUES          -- IDs 3..99 are victim types
    (1, 'Caller', NULL), (2, 'Inquiry', NULL), (100, 'Other', NULL),
    (3, 'Domestic violence victim', 1), (4, 'Sexual assault victim', 1), (5, 'Stalking victim', 1),
    (101, 'Information request', 2), (102, 'Agency contact', 100);
INSERT INTO xEthnicity (ID, Name, ParentID) VALUES
    (1, 'Hispanic', NULL), (100, 'Other', NULL), (2, 'Mexican', 1), (3, 'Puerto Rican', 1), (101, 'Not Hispanic', 100);
INSERT INTO xExitDestination (ID, Name, ParentID) VALUES
    (1, 'Permanent', NULL), (100, 'Other', NULL), (2, 'Own home', 1), (3, 'With family', 1), (101, 'Unknown destination', 100);
INSERT INTO xExitHousing (ID, Name, ParentID) VALUES
    (1, 'Housed', NULL), (100, 'Other', NULL), (2, 'Rental', 1), (3, 'Subsidized', 1), (101, 'No housing', 100);
INSERT INTO xExitReason (ID, Name, ParentID) VALUES
    (1, 'Planned', NULL), (100, 'Other', NULL), (2, 'Goals met', 1), (3, 'Moved', 1), (101, 'Rule violation', 100);
INSERT INTO xHotlineReferral (ID, Name, ParentID) VALUES
    (1, 'Legal', NULL), (100, 'Other', NULL), (2, 'Legal aid', 1), (3, 'Police', 1), (101, 'Food bank', 100);
INSERT INTO xReasonDenied (ID, Name, ParentID) VALUES
    (1, 'Capacity', NULL), (100, 'Other', NULL), (2, 'Shelter full', 1), (101, 'Not eligible', 100);
INSERT INTO xReferralSource (ID, Name, ParentID) VALUES
    (1, 'Agency', NULL), (100, 'Other', NULL), (2, 'Hospital', 1), (3, 'Law enforcement', 1), (101, 'Self', 100);
INSERT INTO xReferralType (ID, Name, ParentID) VALUES
    (1, 'Services', NULL), (100, 'Other', NULL), (2, 'Counseling', 1), (3, 'Medical', 1), (101, 'Housing', 100);
INSERT INTO xPriorResidence (ID, Name, ParentID) VALUES
    (1, 'Housed', NULL), (100, 'Other', NULL), (2, 'Own apartment', 1), (3, 'Family home', 1), (101, 'Street', 100);

-- ===== The RaltaZo tables, worked out from the DataManager callers =====
-- Conventions (every table below):
--   Keys      identity keys INTEGER PRIMARY KEY named as the code names them (ParticipantID, IntakeID...);
--             foreign keys are plain INT columns (no REFERENCES); lookups are the x<List>.ID of schema.sql.
--   Audit     CreatedBy/ModifiedBy NVARCHAR(128) NOT NULL DEFAULT '' (the @UserName sent), CreatedDate/ModifiedDate
--             DATETIME NOT NULL DEFAULT (GETDATE()); save procedures return the date they stamp in @GetDate.
--   Deletes   soft: Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME
--             NULL. Live rows: Deleted = 0. proc_Delete* sets all three, proc_Restore* clears them (DeletedBy = ''),
--             proc_Eradicate* removes the row and its child rows. Tables only ever eradicated carry no trio.
--   Not null  text the readers cast with (string) is NOT NULL DEFAULT '' (procs write ISNULL(@X, '')); bits the
--             readers cast with (bool) are NOT NULL DEFAULT 0; dates the readers cast with (DateTime) are NOT NULL.
--   Ints      lookup/foreign-key ints the readers cast with (int) and every saver sends are NOT NULL DEFAULT -1;
--             ints some saver sends as NULL stay nullable (the Get procedures then return ISNULL(x, -1)).
--   Types     one declared type per column name across the whole schema (the stand-in types expression columns
--             by name); INTEGER PRIMARY KEY / INT -> int, BIT -> bit, DATETIME / SMALLDATETIME -> DateTime,
--             FLOAT -> double, NVARCHAR(n) -> string, VARBINARY -> byte[]. SQLite rejects "(MAX)": plain NVARCHAR
--             and VARBINARY are the (max) types. Never BIGINT (the code casts (int)).
--   ClientTypeID 1 participant, 2 child, 3 abuser, 4 community member (xClientType / Enums.ClientType).
--             (ClientID, ClientTypeID, IntakeID): IntakeID is Intakes.IntakeID for 1, ChildIntakes.ChildIntakeID
--             for 2, AbuserIntakes.AbuserIntakeID for 3, 0 for 4.

-- ===== Users & lookups =====
-- Logins, users and roles are the stand-in's own (system procedures); zsSettings and the x* lists are in schema.sql.
-- Lookup lists the code needs that schema.sql lacks (same shape as the plain lists there):
CREATE TABLE IF NOT EXISTS xCounselingStatus (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS xShelterType      (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS xLawEnforcementAgency        (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS ReleaseTypes      (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS InfoEntities    (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS MatrixDomains     (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS MatrixStatus     (ID INTEGER PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
-- The lists LookupAddNewEntry / LookupAddOtherEntry add to, by the key the client's dictionaries carry (Lookups.cs)
CREATE VIEW IF NOT EXISTS vLookupNormal AS
          SELECT 'CallType' AS ListKey, ID, Name FROM xCallType   UNION ALL SELECT 'Citizenship', ID, Name FROM xCitizenship
UNION ALL SELECT 'ClientType', ID, Name FROM xClientType          UNION ALL SELECT 'County', ID, Name FROM xCounty
UNION ALL SELECT 'CourtOutcome', ID, Name FROM xCourtOutcome      UNION ALL SELECT 'Employment', ID, Name FROM xEmployment
UNION ALL SELECT 'HousingType', ID, Name FROM xHousingType        UNION ALL SELECT 'IntakeType', ID, Name FROM xIntakeType
UNION ALL SELECT 'MaritalStatus', ID, Name FROM xMaritalStatus    UNION ALL SELECT 'RequestOutcome', ID, Name FROM xRequestOutcome
UNION ALL SELECT 'Reservation', ID, Name FROM xReservation        UNION ALL SELECT 'SubstanceProblem', ID, Name FROM xSubstanceProblem
UNION ALL SELECT 'ReturnStatus', ID, Name FROM xReturnStatus      UNION ALL SELECT 'Language', ID, Name FROM xLanguage
UNION ALL SELECT 'Location', ID, Name FROM xLocation              UNION ALL SELECT 'Tribe', ID, Name FROM xTribe
UNION ALL SELECT 'Religion', ID, Name FROM xReligion              UNION ALL SELECT 'Vehicle', ID, Name FROM Vehicles
UNION ALL SELECT 'TripPurpose', ID, Name FROM xTripPurpose        UNION ALL SELECT 'Topic', TopicID, Topic FROM xTopic
UNION ALL SELECT 'PetType', ID, Name FROM xPetType                UNION ALL SELECT 'CounselingResult', ID, Name FROM xCounselingResult
UNION ALL SELECT 'ServiceLocation', ID, Name FROM xServiceLocation;
CREATE VIEW IF NOT EXISTS vLookupOther AS
          SELECT 'AbuserRelationship' AS ListKey, ID, Name, ParentID FROM xAbuserRelationship
UNION ALL SELECT 'CallSubject', ID, Name, ParentID FROM xCallSubject         UNION ALL SELECT 'Ethnicity', ID, Name, ParentID FROM xEthnicity
UNION ALL SELECT 'ExitDestination', ID, Name, ParentID FROM xExitDestination UNION ALL SELECT 'ExitHousing', ID, Name, ParentID FROM xExitHousing
UNION ALL SELECT 'ExitReason', ID, Name, ParentID FROM xExitReason           UNION ALL SELECT 'HotlineReferral', ID, Name, ParentID FROM xHotlineReferral
UNION ALL SELECT 'ReasonDenied', ID, Name, ParentID FROM xReasonDenied       UNION ALL SELECT 'ReferralSource', ID, Name, ParentID FROM xReferralSource
UNION ALL SELECT 'ReferralType', ID, Name, ParentID FROM xReferralType       UNION ALL SELECT 'PriorResidence', ID, Name, ParentID FROM xPriorResidence;

-- ===== Client records =====
CREATE TABLE IF NOT EXISTS Participants (
    ParticipantID       INTEGER PRIMARY KEY,
    FirstName           NVARCHAR(50) NOT NULL DEFAULT '',
    MI                  NVARCHAR(5) NOT NULL DEFAULT '',
    LastName            NVARCHAR(50) NOT NULL DEFAULT '',
    Sex                 NVARCHAR(10) NOT NULL DEFAULT '',
    DOB                 SMALLDATETIME NOT NULL,
    EthnicityID         INT NOT NULL DEFAULT -1,
    TribeID             INT NULL,
    OptionalIdentifier  NVARCHAR(50) NOT NULL DEFAULT '',
    SSN                 NVARCHAR(11) NOT NULL DEFAULT '',
    Veteran             BIT NOT NULL DEFAULT 0,
    ChronicallyHomeless BIT NOT NULL DEFAULT 0,
    LGBT                BIT NOT NULL DEFAULT 0,
    ReturnStatusID      INT NOT NULL DEFAULT -1,
    ReturnIssue         NVARCHAR NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS Children (
    ChildID       INTEGER PRIMARY KEY,
    ParticipantID INT NOT NULL,
    FirstName     NVARCHAR(50) NOT NULL DEFAULT '',
    MI            NVARCHAR(5) NOT NULL DEFAULT '',
    LastName      NVARCHAR(50) NOT NULL DEFAULT '',
    Sex           NVARCHAR(10) NOT NULL DEFAULT '',
    DOB           SMALLDATETIME NOT NULL,
    EthnicityID   INT NOT NULL DEFAULT -1,
    TribeID       INT NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS Aliases (
    AliasID       INTEGER PRIMARY KEY,
    ParticipantID INT NOT NULL,
    FirstName     NVARCHAR(50) NOT NULL DEFAULT '',
    MI            NVARCHAR(5) NOT NULL DEFAULT '',
    LastName      NVARCHAR(50) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS ChildAliases (
    AliasID   INTEGER PRIMARY KEY,
    ChildID   INT NOT NULL,
    FirstName NVARCHAR(50) NOT NULL DEFAULT '',
    MI        NVARCHAR(5) NOT NULL DEFAULT '',
    LastName  NVARCHAR(50) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS EmerContacts (
    EmerContactID INTEGER PRIMARY KEY,
    ParticipantID INT NOT NULL,
    ContactName   NVARCHAR(100) NOT NULL DEFAULT '',
    Relationship  NVARCHAR(50) NOT NULL DEFAULT '',
    Address       NVARCHAR(100) NOT NULL DEFAULT '',
    City          NVARCHAR(50) NOT NULL DEFAULT '',
    State         NVARCHAR(20) NOT NULL DEFAULT '',
    Zip           NVARCHAR(10) NOT NULL DEFAULT '',
    Phone         NVARCHAR(30) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- FileSize is the display text the client sends ("12 KB"), not a number.
CREATE TABLE IF NOT EXISTS ParticipantFiles (
    FileID        INTEGER PRIMARY KEY,
    ParticipantID INT NOT NULL,
    FileData      VARBINARY NULL,
    ShortFileName NVARCHAR(255) NOT NULL DEFAULT '',
    FileSize      NVARCHAR(30) NOT NULL DEFAULT '',
    Extension     NVARCHAR(20) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS CommunityMembers (
    MemberID           INTEGER PRIMARY KEY,
    IsCurrent          BIT NOT NULL DEFAULT 1,
    FirstName          NVARCHAR(50) NOT NULL DEFAULT '',
    MI                 NVARCHAR(5) NOT NULL DEFAULT '',
    LastName           NVARCHAR(50) NOT NULL DEFAULT '',
    DOB                SMALLDATETIME NULL,
    Sex                NVARCHAR(10) NOT NULL DEFAULT '',
    EthnicityID        INT NOT NULL DEFAULT -1,
    TribeID            INT NOT NULL DEFAULT -1,
    OptionalIdentifier NVARCHAR(50) NOT NULL DEFAULT '',
    VictimTypeID       INT NOT NULL DEFAULT -1,
    IsYouth            BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- ===== Abusers =====
CREATE TABLE IF NOT EXISTS Abusers (
    AbuserID    INTEGER PRIMARY KEY,
    FirstName   NVARCHAR(50) NOT NULL DEFAULT '',
    MI          NVARCHAR(5) NOT NULL DEFAULT '',
    LastName    NVARCHAR(50) NOT NULL DEFAULT '',
    Sex         NVARCHAR(10) NOT NULL DEFAULT '',
    DOB         SMALLDATETIME NOT NULL,
    EthnicityID INT NOT NULL DEFAULT -1,
    TribeID     INT NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- VictimRelationshipID: xAbuserRelationship; CounselingStatusID: xCounselingStatus; CounselingResultID: xCounselingResult.
CREATE TABLE IF NOT EXISTS AbuserIntakes (
    AbuserIntakeID           INTEGER PRIMARY KEY,
    AbuserID                 INT NOT NULL,
    ProgramID                INT NOT NULL DEFAULT -1,
    VictimRelationshipID     INT NOT NULL DEFAULT -1,
    SubstanceAbuseID         INT NOT NULL DEFAULT 0,
    SubstanceTreatmentID     INT NOT NULL DEFAULT 0,
    CounselingStatusID       INT NOT NULL DEFAULT -1,
    CounselingResultID       INT NOT NULL DEFAULT -1,
    EntryDate                SMALLDATETIME NOT NULL,
    ExitDate                 SMALLDATETIME NULL,
    TANF                     BIT NOT NULL DEFAULT 0,
    WIC                      BIT NOT NULL DEFAULT 0,
    SSI                      BIT NOT NULL DEFAULT 0,
    SSDI                     BIT NOT NULL DEFAULT 0,
    FoodStamps               BIT NOT NULL DEFAULT 0,
    LowIncomeHousing         BIT NOT NULL DEFAULT 0,
    AHCCCS                   BIT NOT NULL DEFAULT 0,
    CashAssistance           BIT NOT NULL DEFAULT 0,
    Income                   INT NULL,
    AbusePhysical            BIT NOT NULL DEFAULT 0,
    AbuseSexual              BIT NOT NULL DEFAULT 0,
    AbuseVerbalPsychological BIT NOT NULL DEFAULT 0,
    AbuseEconomic            BIT NOT NULL DEFAULT 0,
    AbusedAsChild            BIT NOT NULL DEFAULT 0,
    AbuseWitness             BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- Alerts about a participant's abuser (free text description, optional photo).
CREATE TABLE IF NOT EXISTS AbuserAlerts (
    AlertID              INTEGER PRIMARY KEY,
    ParticipantID        INT NOT NULL,
    FirstName            NVARCHAR(50) NOT NULL DEFAULT '',
    MI                   NVARCHAR(5) NOT NULL DEFAULT '',
    LastName             NVARCHAR(50) NOT NULL DEFAULT '',
    AbuserRelationshipID INT NOT NULL DEFAULT -1,
    Address              NVARCHAR(100) NOT NULL DEFAULT '',
    City                 NVARCHAR(50) NOT NULL DEFAULT '',
    State                NVARCHAR(20) NOT NULL DEFAULT '',
    Zip                  NVARCHAR(10) NOT NULL DEFAULT '',
    Sex                  NVARCHAR(10) NOT NULL DEFAULT '',
    Height               NVARCHAR(20) NOT NULL DEFAULT '',
    Weight               NVARCHAR(20) NOT NULL DEFAULT '',
    EyeColor             NVARCHAR(30) NOT NULL DEFAULT '',
    FacialHair           NVARCHAR(30) NOT NULL DEFAULT '',
    HairColor            NVARCHAR(30) NOT NULL DEFAULT '',
    HairLength           NVARCHAR(30) NOT NULL DEFAULT '',
    SkinTone             NVARCHAR(30) NOT NULL DEFAULT '',
    Marks                NVARCHAR NOT NULL DEFAULT '',
    EthnicityID          INT NOT NULL DEFAULT -1,
    Vehicle              NVARCHAR(100) NOT NULL DEFAULT '',
    VehicleLicense       NVARCHAR(20) NOT NULL DEFAULT '',
    VehicleColor         NVARCHAR(30) NOT NULL DEFAULT '',
    IsArmed              BIT NOT NULL DEFAULT 0,
    Image                VARBINARY NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- ===== Intakes & hotline =====
-- A participant's stay/enrolment. Lookup IDs are nullable: proc_UpdateIntake sends NULL for several (see notes);
-- the readers cast most of them with (int), so Get procedures return ISNULL(x, -1).
CREATE TABLE IF NOT EXISTS Intakes (
    IntakeID                 INTEGER PRIMARY KEY,
    ParticipantID            INT NOT NULL,
    ShelterID                INT NULL,
    IntakeTypeID             INT NULL,
    EntryDate                SMALLDATETIME NOT NULL,
    ExitDate                 SMALLDATETIME NULL,
    EntryDataComplete        BIT NOT NULL DEFAULT 0,
    ExitDataComplete         BIT NOT NULL DEFAULT 0,
    IsContinuation           BIT NOT NULL DEFAULT 0,
    IsHighRisk               BIT NOT NULL DEFAULT 0,
    AbuserRelationshipID     INT NULL,
    MaritalStatusID          INT NULL,
    LanguageID               INT NULL,
    CitizenshipID            INT NULL,
    ReligionID               INT NULL,
    CountyID                 INT NULL,
    ReservationID            INT NULL,
    LocationID               INT NULL,
    SubstanceAbuseID         INT NULL,
    SubstanceTreatmentID     INT NULL,
    CourtOutcomeID           INT NULL,
    ExitDestinationID        INT NULL,
    ExitReasonID             INT NULL,
    ExitHousingID            INT NULL,
    EmploymentID             INT NULL,
    EmploymentExitID         INT NULL,
    PriorResidenceID         INT NULL,
    ReferralSourceID         INT NULL,
    PoliceReport             BIT NOT NULL DEFAULT 0,
    PreviousReport           BIT NOT NULL DEFAULT 0,
    DVArrestClient           BIT NOT NULL DEFAULT 0,
    DVArrestBatterer         BIT NOT NULL DEFAULT 0,
    PreviousArrestClient     BIT NOT NULL DEFAULT 0,
    PreviousArrestBatterer   BIT NOT NULL DEFAULT 0,
    CurrentProtectionOrder   BIT NOT NULL DEFAULT 0,
    PreviousProtectionOrder  BIT NOT NULL DEFAULT 0,
    EmergencyMedClient       BIT NOT NULL DEFAULT 0,
    EmergencyMedBatterer     BIT NOT NULL DEFAULT 0,
    CourtCase                BIT NOT NULL DEFAULT 0,
    ProtectionOrder          BIT NOT NULL DEFAULT 0,
    StillInRelationship      BIT NOT NULL DEFAULT 0,
    IsAbuserVeteran          BIT NOT NULL DEFAULT 0,
    LastAbuseDate            SMALLDATETIME NULL,
    ExtensionWavier          BIT NOT NULL DEFAULT 0,
    PermanentSafeHousing     BIT NULL,
    IncomeEntry              INT NULL,
    TANF_Eligible            BIT NOT NULL DEFAULT 0,
    SSI                      BIT NOT NULL DEFAULT 0,
    SSDI                     BIT NOT NULL DEFAULT 0,
    SS                       BIT NOT NULL DEFAULT 0,
    GenPubAssistance         BIT NOT NULL DEFAULT 0,
    TANF                     BIT NOT NULL DEFAULT 0,
    ChildSupport             BIT NOT NULL DEFAULT 0,
    VetBenefits              BIT NOT NULL DEFAULT 0,
    EmploymentIncome         BIT NOT NULL DEFAULT 0,
    UnemploymentBenefits     BIT NOT NULL DEFAULT 0,
    Medicare                 BIT NOT NULL DEFAULT 0,
    Medicaid                 BIT NOT NULL DEFAULT 0,
    FoodStamps               BIT NOT NULL DEFAULT 0,
    NoFinancialResources     BIT NOT NULL DEFAULT 0,
    WIC                      BIT NOT NULL DEFAULT 0,
    LowIncomeHousing         BIT NOT NULL DEFAULT 0,
    KidsCare                 BIT NOT NULL DEFAULT 0,
    AHCCCS                   BIT NOT NULL DEFAULT 0,
    CashAssistance           BIT NOT NULL DEFAULT 0,
    IncomeOther              NVARCHAR(255) NOT NULL DEFAULT '',
    IncomeExit               INT NULL,
    SSIexit                  BIT NOT NULL DEFAULT 0,
    SSDIexit                 BIT NOT NULL DEFAULT 0,
    SSexit                   BIT NOT NULL DEFAULT 0,
    GenPubAssistanceExit     BIT NOT NULL DEFAULT 0,
    TANFexit                 BIT NOT NULL DEFAULT 0,
    ChildSupportExit         BIT NOT NULL DEFAULT 0,
    VetBenefitsExit          BIT NOT NULL DEFAULT 0,
    EmploymentIncomeExit     BIT NOT NULL DEFAULT 0,
    UnemploymentBenefitsExit BIT NOT NULL DEFAULT 0,
    MedicareExit             BIT NOT NULL DEFAULT 0,
    MedicaidExit             BIT NOT NULL DEFAULT 0,
    FoodStampsExit           BIT NOT NULL DEFAULT 0,
    NoFinancialResourcesExit BIT NOT NULL DEFAULT 0,
    WICexit                  BIT NOT NULL DEFAULT 0,
    LowIncomeHousingExit     BIT NOT NULL DEFAULT 0,
    KidsCareExit             BIT NOT NULL DEFAULT 0,
    AHCCCSexit               BIT NOT NULL DEFAULT 0,
    CashAssistanceExit       BIT NOT NULL DEFAULT 0,
    IncomeOtherExit          NVARCHAR(255) NOT NULL DEFAULT '',
    HealthStatus             NVARCHAR(50) NOT NULL DEFAULT '',
    HealthComments           NVARCHAR NOT NULL DEFAULT '',
    Medication               BIT NOT NULL DEFAULT 0,
    MentalIllness            BIT NOT NULL DEFAULT 0,
    PhysDisability           BIT NOT NULL DEFAULT 0,
    DevDisability            BIT NOT NULL DEFAULT 0,
    HIVAIDS                  BIT NOT NULL DEFAULT 0,
    Pregnant                 BIT NOT NULL DEFAULT 0,
    PreviousMedDiscussion    BIT NOT NULL DEFAULT 0,
    PregnantDuringDV         BIT NOT NULL DEFAULT 0,
    MiscarriageDuringDV      BIT NOT NULL DEFAULT 0,
    Allergies                BIT NOT NULL DEFAULT 0,
    ChronicHealthCondition   BIT NOT NULL DEFAULT 0,
    Deaf                     BIT NOT NULL DEFAULT 0,
    IncomeIncreased          BIT NOT NULL DEFAULT 0,
    EducationGoals           BIT NOT NULL DEFAULT 0,
    EducationImproved        BIT NOT NULL DEFAULT 0,
    HealthPlanGoals          BIT NOT NULL DEFAULT 0,
    HealthImproved           BIT NOT NULL DEFAULT 0,
    HasSafetyPlan            BIT NOT NULL DEFAULT 0,
    AccessResources          BIT NOT NULL DEFAULT 0,
    ServicesHelped           BIT NOT NULL DEFAULT 0,
    EmployedAfterExit        BIT NOT NULL DEFAULT 0,
    SafeHousing              BIT NOT NULL DEFAULT 0,
    ThreeMonthContact        BIT NOT NULL DEFAULT 0,
    ThreeMonthSafelyHoused   BIT NOT NULL DEFAULT 0,
    AbusePhysical            BIT NOT NULL DEFAULT 0,
    AbuseSexual              BIT NOT NULL DEFAULT 0,
    AbuseVerbalPsychological BIT NOT NULL DEFAULT 0,
    AbuseEconomic            BIT NOT NULL DEFAULT 0,
    AbusedAsChild            BIT NOT NULL DEFAULT 0,
    AbuseWitness             BIT NOT NULL DEFAULT 0,
    Address                  NVARCHAR(100) NOT NULL DEFAULT '',
    City                     NVARCHAR(50) NOT NULL DEFAULT '',
    State                    NVARCHAR(20) NOT NULL DEFAULT '',
    Zip                      NVARCHAR(10) NOT NULL DEFAULT '',
    Phone                    NVARCHAR(30) NOT NULL DEFAULT '',
    YearsSchooling           INT NULL,
    NumberChildren           INT NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- A continuation: the gaining intake continues the origin intake (another shelter).
CREATE TABLE IF NOT EXISTS LinkedIntakes (
    GainingIntakeID INTEGER PRIMARY KEY,
    OriginIntakeID  INT NOT NULL,
    ParticipantID   INT NOT NULL
);

CREATE TABLE IF NOT EXISTS IntakeStaff (
    IntakeID  INT NOT NULL,
    StaffID   INT NOT NULL,
    StaffRole NVARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (IntakeID, StaffID)
);

-- VictimTypeID: xCallSubject IDs 3..99.
CREATE TABLE IF NOT EXISTS IntakeVictimTypes (
    IntakeID     INT NOT NULL,
    VictimTypeID INT NOT NULL,
    PRIMARY KEY (IntakeID, VictimTypeID)
);

CREATE TABLE IF NOT EXISTS Phases (
    PhaseID         INTEGER PRIMARY KEY,
    PhaseName       NVARCHAR(100) NOT NULL DEFAULT '',
    Sequence        INT NOT NULL DEFAULT 0,
    IntakeTypeID    INT NOT NULL DEFAULT -1,
    ProjectedLength INT NOT NULL DEFAULT 0,
    IsCurrent       BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS IntakePhase (
    IntakeID      INT NOT NULL,
    PhaseID       INT NOT NULL,
    BeginDate     SMALLDATETIME NULL,
    ProjectedEnd  SMALLDATETIME NULL,
    CompletedDate SMALLDATETIME NULL,
    PRIMARY KEY (IntakeID, PhaseID)
);

CREATE TABLE IF NOT EXISTS Tasks (
    TaskID         INTEGER PRIMARY KEY,
    TaskName       NVARCHAR(100) NOT NULL DEFAULT '',
    IntakeTypeID   INT NOT NULL DEFAULT -1,
    DaysToComplete INT NOT NULL DEFAULT 0,
    IsCurrent      BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS IntakeTasks (
    IntakeID      INT NOT NULL,
    TaskID        INT NOT NULL,
    CompletedDate SMALLDATETIME NULL,
    PRIMARY KEY (IntakeID, TaskID)
);

CREATE TABLE IF NOT EXISTS Pets (
    PetID          INTEGER PRIMARY KEY,
    IntakeID       INT NOT NULL,
    PetTypeID      INT NOT NULL DEFAULT -1,
    Name           NVARCHAR(50) NOT NULL DEFAULT '',
    Breed          NVARCHAR(50) NOT NULL DEFAULT '',
    IsVaccinated   BIT NOT NULL DEFAULT 0,
    IsAbused       BIT NOT NULL DEFAULT 0,
    RetainedOnExit BIT NULL
);

-- Rehabilitation/behavioural-health data of a participant (0 or 1 row; GetParticipant shows it when present).
CREATE TABLE IF NOT EXISTS RHBA (
    ParticipantID        INTEGER PRIMARY KEY,
    RhbaEligible         BIT NOT NULL DEFAULT 0,
    EnrollmentStatus     NVARCHAR(50) NOT NULL DEFAULT '',
    Title19Eligible      BIT NOT NULL DEFAULT 0,
    DiagnosticCode       NVARCHAR(20) NOT NULL DEFAULT '',
    Diagnosis            NVARCHAR(255) NOT NULL DEFAULT '',
    Comments             NVARCHAR NOT NULL DEFAULT '',
    T19ApplicationStatus NVARCHAR(50) NOT NULL DEFAULT '',
    T19ApplicationDate   SMALLDATETIME NULL,
    AhcccsID             NVARCHAR(20) NOT NULL DEFAULT '',
    CisID                NVARCHAR(20) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ChildIntakes (
    ChildIntakeID            INTEGER PRIMARY KEY,
    ChildID                  INT NOT NULL,
    IntakeID                 INT NOT NULL,
    EntryDate                SMALLDATETIME NOT NULL,
    ExitDate                 SMALLDATETIME NULL,
    TanfEligible             BIT NOT NULL DEFAULT 0,
    SSI                      BIT NOT NULL DEFAULT 0,
    SSDI                     BIT NOT NULL DEFAULT 0,
    TANF                     BIT NOT NULL DEFAULT 0,
    WIC                      BIT NOT NULL DEFAULT 0,
    AHCCCS                   BIT NOT NULL DEFAULT 0,
    LowIncomeHousing         BIT NOT NULL DEFAULT 0,
    KidsCare                 BIT NOT NULL DEFAULT 0,
    FoodStamps               BIT NOT NULL DEFAULT 0,
    CashAssistance           BIT NOT NULL DEFAULT 0,
    AbusePhysical            BIT NOT NULL DEFAULT 0,
    AbuseSexual              BIT NOT NULL DEFAULT 0,
    AbuseVerbalPsychological BIT NOT NULL DEFAULT 0,
    AbuseEconomic            BIT NOT NULL DEFAULT 0,
    AbuseWitness             BIT NOT NULL DEFAULT 0,
    MentalIllness            BIT NOT NULL DEFAULT 0,
    PhysDisability           BIT NOT NULL DEFAULT 0,
    DevDisability            BIT NOT NULL DEFAULT 0,
    ChronicHealthCondition   BIT NOT NULL DEFAULT 0,
    HIVAIDS                  BIT NOT NULL DEFAULT 0,
    SubstanceAbuseID         INT NOT NULL DEFAULT 0,
    HealthPlanGoal           BIT NOT NULL DEFAULT 0,
    HealthImproved           BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS ChildAbsences (
    ChildIntakeID INT NOT NULL,
    DateOut       SMALLDATETIME NOT NULL,
    DateReturn    SMALLDATETIME NULL,
    PRIMARY KEY (ChildIntakeID, DateOut)
);

-- Hotline calls and walk-ins. ContactType: how the contact came (phone/walk-in, see notes); the shelter request
-- (RequestOutcomeID, ReasonDeniedID) is NULL when no shelter was requested; NoShow is set by proc_ChangeCallToNoShow.
CREATE TABLE IF NOT EXISTS Calls (
    CallID           INTEGER PRIMARY KEY,
    CallDate         DATETIME NOT NULL,
    ShelterID        INT NOT NULL DEFAULT -1,
    ContactType      INT NOT NULL DEFAULT 0,
    CallTypeID       INT NOT NULL DEFAULT -1,
    CallSubjectID    INT NOT NULL DEFAULT -1,
    ReferralSourceID INT NOT NULL DEFAULT -1,
    LocationID       INT NOT NULL DEFAULT -1,
    FirstName        NVARCHAR(50) NOT NULL DEFAULT '',
    MI               NVARCHAR(5) NOT NULL DEFAULT '',
    LastName         NVARCHAR(50) NOT NULL DEFAULT '',
    Sex              NVARCHAR(10) NOT NULL DEFAULT '',
    Anonymous        BIT NOT NULL DEFAULT 0,
    NumberChildren   INT NOT NULL DEFAULT 0,
    Note             NVARCHAR NOT NULL DEFAULT '',
    Initials         NVARCHAR(10) NOT NULL DEFAULT '',
    TurnAway         BIT NOT NULL DEFAULT 0,
    RequestOutcomeID INT NULL,
    ReasonDeniedID   INT NULL,
    NoShow           BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- HotlineReferralID: xHotlineReferral.
CREATE TABLE IF NOT EXISTS HotlineReferrals (
    CallID            INT NOT NULL,
    HotlineReferralID INT NOT NULL,
    PRIMARY KEY (CallID, HotlineReferralID)
);

-- Services given during a call (their own session numbers; the date is the call's).
CREATE TABLE IF NOT EXISTS CallServices (
    SessionID    INTEGER PRIMARY KEY,
    CallID       INT NOT NULL,
    ProgramID    INT NOT NULL DEFAULT -1,
    ServiceID    INT NOT NULL DEFAULT -1,
    FocusID      INT NULL,
    SessionHours FLOAT NOT NULL DEFAULT 0,
    NumberStaff  INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS StaffCallService (
    SessionID INT NOT NULL,
    StaffID   INT NOT NULL,
    PRIMARY KEY (SessionID, StaffID)
);

-- The call an intake came from (LinkIntakeToCall; DeleteIntakeCall removes the link).
CREATE TABLE IF NOT EXISTS IntakeCalls (
    IntakeID    INT NOT NULL,
    CallID      INT NOT NULL,
    CreatedBy   NVARCHAR(128) NOT NULL DEFAULT '',
    CreatedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    PRIMARY KEY (IntakeID, CallID)
);

-- A service session that was a trip (PurposeID: xTripPurpose, DestinationCountyID: xCounty, VehicleID: Vehicles).
CREATE TABLE IF NOT EXISTS Trips (
    SessionID           INTEGER PRIMARY KEY,
    PurposeID           INT NOT NULL DEFAULT -1,
    Destination         NVARCHAR(100) NOT NULL DEFAULT '',
    OneWay              BIT NOT NULL DEFAULT 0,
    MilesOneWay         FLOAT NOT NULL DEFAULT 0,
    DestinationCountyID INT NOT NULL DEFAULT -1,
    VehicleID           INT NULL
);

-- ===== Shelters & beds =====
CREATE TABLE IF NOT EXISTS Campuses (
    CampusID   INTEGER PRIMARY KEY,
    CampusName NVARCHAR(100) NOT NULL DEFAULT '',
    IsCurrent  BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Full definition of schema.sql's Shelters (same first five columns). Active is the code's IsCurrent.
CREATE TABLE IF NOT EXISTS Shelters (
    ShelterID      INTEGER PRIMARY KEY,
    ShelterName    NVARCHAR(100) NOT NULL,
    CampusID       INT NULL,
    Hotline        BIT NOT NULL DEFAULT 0,
    Active         BIT NOT NULL DEFAULT 1,
    HousingTypeID  INT NOT NULL DEFAULT -1,
    ShelterTypeID  INT NOT NULL DEFAULT -1,
    Residential    BIT NOT NULL DEFAULT 0,
    NonResidential BIT NOT NULL DEFAULT 0,
    IsLicensed     BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS Rooms (
    RoomID       INTEGER PRIMARY KEY,
    ShelterID    INT NOT NULL,
    RoomNumber   NVARCHAR(20) NOT NULL DEFAULT '',
    ServiceStart SMALLDATETIME NOT NULL,
    ServiceEnd   SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE IF NOT EXISTS Beds (
    BedID        INTEGER PRIMARY KEY,
    ShelterID    INT NOT NULL,
    Description  NVARCHAR(100) NOT NULL DEFAULT '',
    IsCrib       BIT NOT NULL DEFAULT 0,
    ServiceStart SMALLDATETIME NOT NULL,
    ServiceEnd   SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Which room a bed stands in, from DateAssigned until DateMoved (NULL = still there).
CREATE TABLE IF NOT EXISTS RoomBedAssignments (
    RoomBedAssignmentID INTEGER PRIMARY KEY,
    RoomID              INT NOT NULL,
    BedID               INT NOT NULL,
    DateAssigned        SMALLDATETIME NOT NULL,
    DateMoved           SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Bed assignments of clients: IntakeID is Intakes.IntakeID (ClientTypeID 1) or ChildIntakes.ChildIntakeID (2).
CREATE TABLE IF NOT EXISTS IntakeBeds (
    IntakeID     INT NOT NULL,
    ClientTypeID INT NOT NULL,
    BedID        INT NOT NULL,
    DateIn       SMALLDATETIME NOT NULL,
    DateOut      SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    PRIMARY KEY (IntakeID, ClientTypeID, DateIn)
);

-- ===== Client services =====
-- Full definition of schema.sql's Programs; Active is the code's IsCurrent.
CREATE TABLE IF NOT EXISTS Programs (
    ProgramID   INTEGER PRIMARY KEY,
    ProgramName NVARCHAR(100) NOT NULL,
    Active      BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Full definition of schema.sql's Services; Active = (DiscontinuedDate IS NULL), kept by proc_SaveService.
CREATE TABLE IF NOT EXISTS Services (
    ServiceID        INTEGER PRIMARY KEY,
    ServiceName      NVARCHAR(100) NOT NULL,
    Active           BIT NOT NULL DEFAULT 1,
    IsGroup          BIT NOT NULL DEFAULT 0,
    IsFamily         BIT NOT NULL DEFAULT 0,
    ByPhone          BIT NOT NULL DEFAULT 0,
    InPerson         BIT NOT NULL DEFAULT 0,
    DiscontinuedDate SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE IF NOT EXISTS ProgramServices (
    ProgramID INT NOT NULL,
    ServiceID INT NOT NULL,
    PRIMARY KEY (ProgramID, ServiceID)
);

CREATE TABLE IF NOT EXISTS Focus (
    FocusID   INTEGER PRIMARY KEY,
    Focus     NVARCHAR(100) NOT NULL DEFAULT '',
    IsCurrent BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- A shelter service: a service offered with a focus; its ID is what grantor services are mapped to (ServiceMap).
CREATE TABLE IF NOT EXISTS ServiceFocus (
    ServiceFocusID INTEGER PRIMARY KEY,
    ServiceID      INT NOT NULL,
    FocusID        INT NOT NULL
);

CREATE TABLE IF NOT EXISTS ServiceMap (
    ServiceFocusID   INT NOT NULL,
    GrantorID        INT NOT NULL,
    GrantorServiceID INT NOT NULL,
    CreatedBy   NVARCHAR(128) NOT NULL DEFAULT '',
    CreatedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    PRIMARY KEY (ServiceFocusID, GrantorID)
);

-- Service sessions (also the session of an intervention). FocusID, LocationID: NULL when the saver sends none.
CREATE TABLE IF NOT EXISTS Sessions (
    SessionID    INTEGER PRIMARY KEY,
    ProgramID    INT NOT NULL DEFAULT -1,
    ServiceID    INT NOT NULL DEFAULT -1,
    FocusID      INT NULL,
    SessionDate  DATETIME NOT NULL,
    SessionHours FLOAT NOT NULL DEFAULT 0,
    NumberStaff  INT NOT NULL DEFAULT 0,
    LocationID   INT NULL,
    ByPhone      BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- The clients of a session; own key because EradicateRecords/RestoreRecords(ClientSession) pass one @ID.
CREATE TABLE IF NOT EXISTS ClientSessions (
    ClientSessionID INTEGER PRIMARY KEY,
    SessionID       INT NOT NULL,
    ClientID        INT NOT NULL,
    ClientTypeID    INT NOT NULL,
    IntakeID        INT NOT NULL DEFAULT 0,
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS StaffSessions (
    SessionID INT NOT NULL,
    StaffID   INT NOT NULL,
    PRIMARY KEY (SessionID, StaffID)
);

-- StartTime/EndTime are the text the client sends.
CREATE TABLE IF NOT EXISTS SessionNotes (
    SessionID INTEGER PRIMARY KEY,
    Note      NVARCHAR NOT NULL DEFAULT '',
    StartTime NVARCHAR(20) NOT NULL DEFAULT '',
    EndTime   NVARCHAR(20) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS TangibleGoodTypes (
    GoodTypeID INTEGER PRIMARY KEY,
    GoodType   NVARCHAR(100) NOT NULL DEFAULT '',
    IsCurrent  BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE IF NOT EXISTS TangibleGoods (
    SessionID  INT NOT NULL,
    GoodTypeID INT NOT NULL,
    Quantity   INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SessionID, GoodTypeID)
);

-- ReferralTypeID: xReferralType.
CREATE TABLE IF NOT EXISTS Referrals (
    ReferralID      INTEGER PRIMARY KEY,
    ClientID        INT NOT NULL,
    ClientTypeID    INT NOT NULL,
    IntakeID        INT NOT NULL DEFAULT 0,
    ReferralTypeID  INT NOT NULL DEFAULT -1,
    ReferralDate    SMALLDATETIME NULL,
    NumberReferrals INT NOT NULL DEFAULT 1,
    Agency          NVARCHAR(100) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS StaffReferrals (
    ReferralID INT NOT NULL,
    StaffID    INT NOT NULL,
    PRIMARY KEY (ReferralID, StaffID)
);

CREATE TABLE IF NOT EXISTS Notes (
    NoteID       INTEGER PRIMARY KEY,
    ClientID     INT NOT NULL,
    ClientTypeID INT NOT NULL,
    NoteDate     DATETIME NULL,
    Subject      NVARCHAR(100) NOT NULL DEFAULT '',
    NoteText     NVARCHAR NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- Releases of information a participant signed (ReleaseTypeID: ReleaseTypes) and to whom (EntityID: InfoEntities).
CREATE TABLE IF NOT EXISTS InfoReleases (
    ReleaseID     INTEGER PRIMARY KEY,
    ParticipantID INT NOT NULL,
    ReleaseTypeID INT NOT NULL DEFAULT -1,
    FromDate      SMALLDATETIME NULL,
    ToDate        SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS ReleaseEntities (
    ReleaseID INT NOT NULL,
    EntityID  INT NOT NULL,
    PRIMARY KEY (ReleaseID, EntityID)
);

-- Self-sufficiency matrix: an assessment rates each domain (MatrixDomains) with a status (MatrixStatus).
CREATE TABLE IF NOT EXISTS Assessments (
    AssessmentID   INTEGER PRIMARY KEY,
    IntakeID       INT NOT NULL,
    AssessmentDate SMALLDATETIME NOT NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS AssessmentItems (
    AssessmentID INT NOT NULL,
    DomainID     INT NOT NULL,
    StatusID     INT NOT NULL,
    PRIMARY KEY (AssessmentID, DomainID)
);

-- What each status means within each domain (the "Items" list of GetAssessmentLists).
CREATE TABLE IF NOT EXISTS DomainStatus (
    DomainID    INT NOT NULL,
    StatusID    INT NOT NULL,
    Description NVARCHAR NOT NULL DEFAULT '',
    PRIMARY KEY (DomainID, StatusID)
);

-- Hotline/crisis intervention of a participant or community member, with its own service session (SessionID).
-- LawAgencyID: xLawEnforcementAgency.
CREATE TABLE IF NOT EXISTS Interventions (
    InterventionID          INTEGER PRIMARY KEY,
    SessionID               INT NOT NULL,
    ClientID                INT NOT NULL,
    ClientTypeID            INT NOT NULL,
    IntakeID                INT NOT NULL DEFAULT 0,
    PoliceReport            BIT NOT NULL DEFAULT 0,
    PreviousReport          BIT NOT NULL DEFAULT 0,
    DVArrestClient          BIT NOT NULL DEFAULT 0,
    DVArrestBatterer        BIT NOT NULL DEFAULT 0,
    PreviousArrestClient    BIT NOT NULL DEFAULT 0,
    PreviousArrestBatterer  BIT NOT NULL DEFAULT 0,
    CurrentProtectionOrder  BIT NOT NULL DEFAULT 0,
    PreviousProtectionOrder BIT NOT NULL DEFAULT 0,
    EmergencyMedClient      BIT NOT NULL DEFAULT 0,
    EmergencyMedBatterer    BIT NOT NULL DEFAULT 0,
    LawAgencyID             INT NOT NULL DEFAULT -1,
    Abuser                  NVARCHAR(100) NOT NULL DEFAULT '',
    AbuserRelationshipID    INT NOT NULL DEFAULT -1,
    Address                 NVARCHAR(100) NOT NULL DEFAULT '',
    City                    NVARCHAR(50) NOT NULL DEFAULT '',
    State                   NVARCHAR(20) NOT NULL DEFAULT '',
    Zip                     NVARCHAR(10) NOT NULL DEFAULT '',
    Phone                   NVARCHAR(30) NOT NULL DEFAULT '',
    CountyID                INT NOT NULL DEFAULT -1,
    LocationID              INT NOT NULL DEFAULT -1,
    ReservationID           INT NOT NULL DEFAULT -1,
    Advocacy                NVARCHAR NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- Survey questions and the goals (outcomes) they measure.
CREATE TABLE IF NOT EXISTS Goals (
    GoalID INTEGER PRIMARY KEY,
    Goal   NVARCHAR(255) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE IF NOT EXISTS Questions (
    QuestionID   INTEGER PRIMARY KEY,
    Question     NVARCHAR NOT NULL DEFAULT '',
    Outcome      NVARCHAR(255) NOT NULL DEFAULT '',
    GoalID       INT NOT NULL DEFAULT -1,
    MaxRating    INT NOT NULL DEFAULT 0,
    IsCurrent    BIT NOT NULL DEFAULT 1,
    IsSafety     BIT NOT NULL DEFAULT 0,
    IsResource   BIT NOT NULL DEFAULT 0,
    IsShelter    BIT NOT NULL DEFAULT 0,
    IsServices   BIT NOT NULL DEFAULT 0,
    IsCounseling BIT NOT NULL DEFAULT 0,
    IsGroup      BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS Surveys (
    SurveyID    INTEGER PRIMARY KEY,
    SurveyName  NVARCHAR(100) NOT NULL DEFAULT '',
    IsCurrent   BIT NOT NULL DEFAULT 1,
    IsAnonymous BIT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS SurveyQuestions (
    SurveyID       INT NOT NULL,
    QuestionID     INT NOT NULL,
    QuestionNumber INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SurveyID, QuestionID)
);

-- Free-text items of a survey; NarrativeID is what NarrativeResponses answer, so keep it stable across saves.
CREATE TABLE IF NOT EXISTS SurveyNarratives (
    NarrativeID INTEGER PRIMARY KEY,
    SurveyID    INT NOT NULL,
    Description NVARCHAR(255) NOT NULL DEFAULT ''
);

-- A completed survey. ClientID is not sent by the savers: the procedures derive it from the intake (see notes).
CREATE TABLE IF NOT EXISTS Questionnaires (
    QuestionnaireID INTEGER PRIMARY KEY,
    SurveyID        INT NOT NULL,
    IntakeID        INT NOT NULL DEFAULT 0,
    ClientID        INT NOT NULL DEFAULT 0,
    ClientTypeID    INT NOT NULL DEFAULT 1,
    CompletedDate   SMALLDATETIME NOT NULL,
    ControlNumber   NVARCHAR(50) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS QuestionResponses (
    QuestionnaireID INT NOT NULL,
    QuestionID      INT NOT NULL,
    Response        INT NOT NULL DEFAULT 0,
    PRIMARY KEY (QuestionnaireID, QuestionID)
);

CREATE TABLE IF NOT EXISTS NarrativeResponses (
    QuestionnaireID INT NOT NULL,
    NarrativeID     INT NOT NULL,
    Narrative       NVARCHAR NOT NULL DEFAULT '',
    PRIMARY KEY (QuestionnaireID, NarrativeID)
);

-- ===== Staff & organization =====
-- Full definition of schema.sql's Staff (same first four columns). Active = still with the organization
-- (DateLeft IS NULL), kept by the save procedures; Status is the client's own code (see notes).
CREATE TABLE IF NOT EXISTS Staff (
    StaffID         INTEGER PRIMARY KEY,
    FirstName       NVARCHAR(50) NOT NULL DEFAULT '',
    LastName        NVARCHAR(50) NOT NULL DEFAULT '',
    Active          BIT NOT NULL DEFAULT 1,
    MI              NVARCHAR(5) NOT NULL DEFAULT '',
    Title           NVARCHAR(100) NOT NULL DEFAULT '',
    ServiceProvider BIT NOT NULL DEFAULT 0,
    Status          INT NOT NULL DEFAULT 0,
    DateLeft        SMALLDATETIME NULL,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- Personnel data of a staff member (0 or 1 row).
CREATE TABLE IF NOT EXISTS StaffExt (
    StaffID       INTEGER PRIMARY KEY,
    Address       NVARCHAR(100) NOT NULL DEFAULT '',
    City          NVARCHAR(50) NOT NULL DEFAULT '',
    State         NVARCHAR(20) NOT NULL DEFAULT '',
    Zip           NVARCHAR(10) NOT NULL DEFAULT '',
    WorkPhone     NVARCHAR(30) NOT NULL DEFAULT '',
    Ext           NVARCHAR(10) NOT NULL DEFAULT '',
    MobilePhone   NVARCHAR(30) NOT NULL DEFAULT '',
    HomePhone     NVARCHAR(30) NOT NULL DEFAULT '',
    Email         NVARCHAR(100) NOT NULL DEFAULT '',
    DOB           SMALLDATETIME NULL,
    HireDate      SMALLDATETIME NULL,
    LastEvalDate  SMALLDATETIME NULL,
    Rehire        BIT NOT NULL DEFAULT 0,
    RehireComment NVARCHAR NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Credentials are both training subjects (IsSubject) and requirements (Frequency > -2; see notes).
CREATE TABLE IF NOT EXISTS Credentials (
    CredentialID INTEGER PRIMARY KEY,
    Credential   NVARCHAR(100) NOT NULL DEFAULT '',
    Frequency    INT NOT NULL DEFAULT -2,
    IsSubject    BIT NOT NULL DEFAULT 0,
    IsCurrent    BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- RequirementID: Credentials.CredentialID.
CREATE TABLE IF NOT EXISTS StaffRequirements (
    StaffID       INT NOT NULL,
    RequirementID INT NOT NULL,
    DueDate       SMALLDATETIME NULL,
    CompletedDate SMALLDATETIME NULL,
    PRIMARY KEY (StaffID, RequirementID)
);

-- SubjectID: Credentials.CredentialID; Facilitators is free text (the facilitator names).
CREATE TABLE IF NOT EXISTS TrainingSessions (
    SessionID    INTEGER PRIMARY KEY,
    SubjectID    INT NOT NULL,
    SessionDate  DATETIME NOT NULL,
    SessionHours FLOAT NOT NULL DEFAULT 0,
    PrepHours    FLOAT NULL,
    OnSite       BIT NOT NULL DEFAULT 0,
    SessionNote  NVARCHAR NOT NULL DEFAULT '',
    Facilitators NVARCHAR NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS StaffTraining (
    SessionID INT NOT NULL,
    StaffID   INT NOT NULL,
    PRIMARY KEY (SessionID, StaffID)
);

-- UNIQUE: a duplicate name must fail with error 2627 (the stand-in's number for a UNIQUE violation).
CREATE TABLE IF NOT EXISTS Facilitators (
    FacilitatorID INTEGER PRIMARY KEY,
    Facilitator   NVARCHAR(100) NOT NULL UNIQUE COLLATE NOCASE,
    IsCurrent     BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Outreach presentations (IsPresentation) and other community events.
CREATE TABLE IF NOT EXISTS Presentations (
    PresentationID    INTEGER PRIMARY KEY,
    PresentationDate  DATETIME NOT NULL,
    PresentationHours FLOAT NULL,
    PrepHours         FLOAT NULL,
    NumberAttended    INT NOT NULL DEFAULT 0,
    Location          NVARCHAR(100) NOT NULL DEFAULT '',
    YouthTargeted     BIT NOT NULL DEFAULT 0,
    Note              NVARCHAR NOT NULL DEFAULT '',
    IsPresentation    BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS StaffPresentations (
    PresentationID INT NOT NULL,
    StaffID        INT NOT NULL,
    PRIMARY KEY (PresentationID, StaffID)
);

-- Full definition of schema.sql's xTopic; Active is the code's IsCurrent; UNIQUE for error 2627 as above.
CREATE TABLE IF NOT EXISTS xTopic (
    TopicID INTEGER PRIMARY KEY,
    Topic   NVARCHAR(100) NOT NULL UNIQUE COLLATE NOCASE,
    Active  BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

CREATE TABLE IF NOT EXISTS PresentationTopics (
    PresentationID INT NOT NULL,
    TopicID        INT NOT NULL,
    PRIMARY KEY (PresentationID, TopicID)
);

CREATE TABLE IF NOT EXISTS VolunteerActivities (
    ActivityID        INTEGER PRIMARY KEY,
    Activity          NVARCHAR(255) NOT NULL DEFAULT '',
    ActivityDate      DATETIME NOT NULL,
    OneTimeVolunteers INT NOT NULL DEFAULT 0,
    OneTimeHours      FLOAT NOT NULL DEFAULT 0,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- Hours each (volunteer) staff member gave to an activity.
CREATE TABLE IF NOT EXISTS VolunteerHours (
    ActivityID INT NOT NULL,
    StaffID    INT NOT NULL,
    Hours      FLOAT NOT NULL DEFAULT 0,
    PRIMARY KEY (ActivityID, StaffID)
);

CREATE TABLE IF NOT EXISTS Grantors (
    GrantorID INTEGER PRIMARY KEY,
    Grantor   NVARCHAR(100) NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- The services a grantor reports on (shelter services are mapped to them in ServiceMap).
CREATE TABLE IF NOT EXISTS GrantorServices (
    GrantorServiceID INTEGER PRIMARY KEY,
    GrantorID        INT NOT NULL,
    GrantorService   NVARCHAR(100) NOT NULL DEFAULT '',
    IsCurrent        BIT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

CREATE TABLE IF NOT EXISTS Grants (
    GrantID        INTEGER PRIMARY KEY,
    GrantorID      INT NOT NULL,
    ContractNumber NVARCHAR(50) NOT NULL DEFAULT '',
    GrantStart     SMALLDATETIME NOT NULL,
    GrantEnd       SMALLDATETIME NOT NULL,
    Prorate        FLOAT NOT NULL DEFAULT 1,
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- What a grant funds. TargetTypeID: 1 shelter, 2 program, 3 service, 4 staff member; TargetID that record's ID.
CREATE TABLE IF NOT EXISTS GrantTargets (
    GrantID      INT NOT NULL,
    TargetTypeID INT NOT NULL,
    TargetID     INT NOT NULL,
    PRIMARY KEY (GrantID, TargetTypeID, TargetID)
);

CREATE TABLE IF NOT EXISTS GrantSurveys (
    GrantID  INT NOT NULL,
    SurveyID INT NOT NULL,
    PRIMARY KEY (GrantID, SurveyID)
);

-- ReportNumber: the Reports enum ordinal of the report the narrative belongs to.
CREATE TABLE IF NOT EXISTS ReportNarratives (
    NarrativeID  INTEGER PRIMARY KEY,
    ReportNumber INT NOT NULL,
    Item         NVARCHAR(255) NOT NULL DEFAULT '',
    ReportDate   SMALLDATETIME NOT NULL,
    Narrative    NVARCHAR NOT NULL DEFAULT '',
    CreatedBy    NVARCHAR(128) NOT NULL DEFAULT '', CreatedDate  DATETIME NOT NULL DEFAULT (GETDATE()),
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE()),
    Deleted BIT NOT NULL DEFAULT 0, DeletedBy NVARCHAR(128) NOT NULL DEFAULT '', DeletedDate DATETIME NULL
);

-- Organization data as item/value rows (Item: Organization, Address1, Address2, City, State, Zip, Phone, Fax,
-- County, Director, Email), which is how proc_GetOrganizationData returns it.
CREATE TABLE IF NOT EXISTS zsOrganization (
    Item      NVARCHAR(50) PRIMARY KEY,
    ItemValue NVARCHAR(255) NOT NULL DEFAULT ''
);

-- TANF eligibility values (one row): base income level, increment per household member, percent of poverty level.
CREATE TABLE IF NOT EXISTS TANF (
    BaseLevel  INT NOT NULL DEFAULT 0,
    Increment  INT NOT NULL DEFAULT 0,
    PercentFPL INT NOT NULL DEFAULT 0,
    ModifiedBy   NVARCHAR(128) NOT NULL DEFAULT '', ModifiedDate DATETIME NOT NULL DEFAULT (GETDATE())
);

-- Delinquent-data settings (one row); proc_GetPrompts returns exactly these three columns in this order.
CREATE TABLE IF NOT EXISTS zsPrompts (
    MaxDaysToComplete INT NOT NULL DEFAULT 30,
    MaxDaysInactive   INT NOT NULL DEFAULT 90,
    MaxDaysSinceCall  INT NOT NULL DEFAULT 30
);

-- The single settings rows the save procedures update (idempotent).
INSERT INTO TANF (BaseLevel, ModifiedDate) SELECT 0, '2000-01-01 00:00:00.000' WHERE NOT EXISTS (SELECT 1 FROM TANF);
INSERT INTO zsPrompts (MaxDaysToComplete) SELECT 30 WHERE NOT EXISTS (SELECT 1 FROM zsPrompts);
INSERT OR IGNORE INTO zsOrganization (Item) VALUES ('Organization'), ('Address1'), ('Address2'), ('City'), ('State'),
    ('Zip'), ('Phone'), ('Fax'), ('County'), ('Director'), ('Email');

-- Seed rows of the shelters, services, programs and topics lists
INSERT INTO Shelters (ShelterID, ShelterName, CampusID, Hotline, Active) VALUES
    (1, 'Main Shelter', NULL, 1, 1), (2, 'Transitional House', NULL, 0, 1);
INSERT INTO Services (ServiceID, ServiceName) VALUES (1, 'Counseling'), (2, 'Advocacy');
INSERT INTO Programs (ProgramID, ProgramName) VALUES (1, 'Emergency Shelter'), (2, 'Transitional Housing');
INSERT INTO xTopic (TopicID, Topic) VALUES (1, 'Healthy relationships'), (2, 'Safety planning');

-- ===== Reports =====
-- Every client with its name (ClientTypeID 1 participant, 2 child, 3 abuser, 4 community member).
CREATE VIEW IF NOT EXISTS ReportClients AS
SELECT ParticipantID AS ClientID, 1 AS ClientTypeID, FirstName, LastName, Sex, DOB, EthnicityID, TribeID FROM Participants WHERE Deleted = 0
UNION ALL SELECT ChildID, 2, FirstName, LastName, Sex, DOB, EthnicityID, TribeID FROM Children WHERE Deleted = 0
UNION ALL SELECT AbuserID, 3, FirstName, LastName, Sex, DOB, EthnicityID, TribeID FROM Abusers WHERE Deleted = 0
UNION ALL SELECT MemberID, 4, FirstName, LastName, Sex, DOB, EthnicityID, TribeID FROM CommunityMembers WHERE Deleted = 0;

-- Participant and child intakes, keyed (IntakeID, ClientTypeID) as ClientSessions, IntakeBeds and Questionnaires key
-- them, with the participant intake's shelter, type, county and location.
CREATE VIEW IF NOT EXISTS ReportIntakes AS
SELECT ParticipantID AS ClientID, 1 AS ClientTypeID, IntakeID, ParticipantID, EntryDate, ExitDate, ShelterID, IntakeTypeID, CountyID,
       LocationID FROM Intakes WHERE Deleted = 0
UNION ALL SELECT c.ChildID, 2, c.ChildIntakeID, i.ParticipantID, c.EntryDate, c.ExitDate, i.ShelterID, i.IntakeTypeID, i.CountyID,
       i.LocationID FROM ChildIntakes c JOIN Intakes i ON i.IntakeID = c.IntakeID WHERE c.Deleted = 0 AND i.Deleted = 0;

-- ===== Searches & audit (Records.sql) =====
-- Live clients by every name they go by: their own (IsAlias 0) and their live aliases (participants', children's).
CREATE VIEW IF NOT EXISTS ClientNames AS
SELECT ParticipantID AS ClientID, 1 AS ClientTypeID, FirstName, MI, LastName, LastName || ', ' || FirstName AS ClientName, DOB,
       0 AS IsAlias FROM Participants WHERE Deleted = 0
UNION ALL SELECT ChildID, 2, FirstName, MI, LastName, LastName || ', ' || FirstName, DOB, 0 FROM Children WHERE Deleted = 0
UNION ALL SELECT AbuserID, 3, FirstName, MI, LastName, LastName || ', ' || FirstName, DOB, 0 FROM Abusers WHERE Deleted = 0
UNION ALL SELECT MemberID, 4, FirstName, MI, LastName, LastName || ', ' || FirstName, DOB, 0 FROM CommunityMembers WHERE Deleted = 0
UNION ALL SELECT p.ParticipantID, 1, a.FirstName, a.MI, a.LastName, p.LastName || ', ' || p.FirstName, p.DOB, 1
  FROM Aliases a JOIN Participants p ON p.ParticipantID = a.ParticipantID WHERE a.Deleted = 0 AND p.Deleted = 0
UNION ALL SELECT c.ChildID, 2, a.FirstName, a.MI, a.LastName, c.LastName || ', ' || c.FirstName, c.DOB, 1
  FROM ChildAliases a JOIN Children c ON c.ChildID = a.ChildID WHERE a.Deleted = 0 AND c.Deleted = 0;

-- Live stays of live clients: participant intakes (1), child intakes (2; the participant intake's shelter), abuser intakes (3).
CREATE VIEW IF NOT EXISTS ClientIntakes AS
SELECT i.ParticipantID AS ClientID, 1 AS ClientTypeID, i.IntakeID, i.ShelterID, i.EntryDate, i.ExitDate, p.LastName, p.FirstName
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID WHERE i.Deleted = 0 AND p.Deleted = 0
UNION ALL SELECT ci.ChildID, 2, ci.ChildIntakeID, i.ShelterID, ci.EntryDate, ci.ExitDate, c.LastName, c.FirstName
  FROM ChildIntakes ci JOIN Intakes i ON i.IntakeID = ci.IntakeID JOIN Children c ON c.ChildID = ci.ChildID
 WHERE ci.Deleted = 0 AND i.Deleted = 0 AND c.Deleted = 0
UNION ALL SELECT ai.AbuserID, 3, ai.AbuserIntakeID, NULL, ai.EntryDate, ai.ExitDate, a.LastName, a.FirstName
  FROM AbuserIntakes ai JOIN Abusers a ON a.AbuserID = ai.AbuserID WHERE ai.Deleted = 0 AND a.Deleted = 0;
