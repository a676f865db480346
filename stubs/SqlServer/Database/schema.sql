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

-- Shelters, services, programs, staff, topics (minimal for now; later areas add columns here).
CREATE TABLE Shelters (
    ShelterID   INTEGER PRIMARY KEY,
    ShelterName NVARCHAR(100) NOT NULL,
    CampusID    INT NULL,
    Hotline     BIT NOT NULL DEFAULT 0,
    Active      BIT NOT NULL DEFAULT 1
);
INSERT INTO Shelters (ShelterID, ShelterName, CampusID, Hotline, Active) VALUES
    (1, 'Main Shelter', NULL, 1, 1), (2, 'Transitional House', NULL, 0, 1);

CREATE TABLE Services (ServiceID INTEGER PRIMARY KEY, ServiceName NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
INSERT INTO Services (ServiceID, ServiceName) VALUES (1, 'Counseling'), (2, 'Advocacy');

CREATE TABLE Programs (ProgramID INTEGER PRIMARY KEY, ProgramName NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
INSERT INTO Programs (ProgramID, ProgramName) VALUES (1, 'Emergency Shelter'), (2, 'Transitional Housing');

CREATE TABLE Staff (
    StaffID   INTEGER PRIMARY KEY,
    FirstName NVARCHAR(50) NOT NULL DEFAULT '',
    LastName  NVARCHAR(50) NOT NULL DEFAULT '',
    Active    BIT NOT NULL DEFAULT 1
);

CREATE TABLE xTopic (TopicID INTEGER PRIMARY KEY, Topic NVARCHAR(100) NOT NULL, Active BIT NOT NULL DEFAULT 1);
INSERT INTO xTopic (TopicID, Topic) VALUES (1, 'Healthy relationships'), (2, 'Safety planning');
