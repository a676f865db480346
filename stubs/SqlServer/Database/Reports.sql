-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the reports area - the rpt_ procedures of GetReportData (each
-- called with @StartDate, @EndDate, @ReportNumber), GetSurveyReportData, GetGenericReportData, CompareSurveys, and
-- proc_GetReportLists (callers: DataManager.cs, ReportsCommon/DataManager.cs). Format: see the top of schema.sql.
-- Periods are whole days; a record is "present" when it began by the end and did not end before the start (a Date
-- report is sent that date as both). ID columns carry the names ReportsCommon.FilterColumn filters on.

-- ===== Abusers =====
CREATE PROCEDURE rpt_AbuserServices
SELECT a.AbuserID, a.FirstName, a.LastName, se.SessionID, se.SessionDate, se.ProgramID, se.ServiceID, sv.ServiceName, se.SessionHours
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID = 3 AND cs.Deleted = 0
JOIN Abusers a ON a.AbuserID = cs.ClientID AND a.Deleted = 0 LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY a.LastName, a.FirstName, se.SessionDate;
GO

CREATE PROCEDURE rpt_AbuserStatus
SELECT a.AbuserID, a.FirstName, a.LastName, ai.AbuserIntakeID, ai.ProgramID, ai.EntryDate, ai.ExitDate,
       ai.CounselingStatusID, cst.Name AS CounselingStatus, ai.CounselingResultID, cr.Name AS CounselingResult
FROM AbuserIntakes ai JOIN Abusers a ON a.AbuserID = ai.AbuserID AND a.Deleted = 0
LEFT JOIN xCounselingStatus cst ON cst.ID = ai.CounselingStatusID LEFT JOIN xCounselingResult cr ON cr.ID = ai.CounselingResultID
WHERE ai.Deleted = 0 AND date(ai.EntryDate) <= date(@EndDate) AND (ai.ExitDate IS NULL OR date(ai.ExitDate) >= date(@StartDate))
ORDER BY a.LastName, a.FirstName;
GO

-- ===== Funders =====
-- Clients served (participants and children present), then the services they were given in the period.
CREATE PROCEDURE rpt_ACJC
SELECT r.ClientID, r.ClientTypeID, c.FirstName, c.LastName, c.Sex, c.DOB, c.EthnicityID, r.ShelterID, r.IntakeTypeID, r.EntryDate, r.ExitDate,
       date(r.EntryDate) >= date(@StartDate) AS "IsNew:bit"
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
ORDER BY r.ClientTypeID, c.LastName, c.FirstName;
SELECT se.ServiceID, sv.ServiceName, cs.ClientTypeID, COUNT(*) AS "Contacts:int", COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ServiceID, cs.ClientTypeID ORDER BY sv.ServiceName, cs.ClientTypeID;
GO

-- Immigrant participants present (xCitizenship 1 is US citizen).
CREATE PROCEDURE rpt_BatteredImmigrantWomen
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.EthnicityID, i.CitizenshipID, x.Name AS Citizenship, i.LanguageID,
       i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0 LEFT JOIN xCitizenship x ON x.ID = i.CitizenshipID
WHERE i.Deleted = 0 AND i.CitizenshipID > 1
  AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

-- Bednights (nights in the period) by shelter and client type, then service totals by service and client type.
CREATE PROCEDURE rpt_DVSR
SELECT b.ShelterID, ib.ClientTypeID, COUNT(DISTINCT ib.IntakeID) AS "Clients:int",
       SUM(julianday(min(date(ifnull(ib.DateOut, date(@EndDate, '+1 day'))), date(@EndDate, '+1 day'))) - julianday(max(date(ib.DateIn), date(@StartDate)))) AS "Bednights:int"
FROM IntakeBeds ib JOIN Beds b ON b.BedID = ib.BedID
WHERE date(ib.DateIn) <= date(@EndDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@StartDate))
GROUP BY b.ShelterID, ib.ClientTypeID ORDER BY b.ShelterID, ib.ClientTypeID;
SELECT se.ServiceID, sv.ServiceName, cs.ClientTypeID, COUNT(*) AS "Contacts:int", COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ServiceID, cs.ClientTypeID ORDER BY sv.ServiceName, cs.ClientTypeID;
GO

-- The bed stays and the services behind rpt_DVSR; DVSRdetailsAnon (61) shows a client ID instead of the name.
CREATE PROCEDURE rpt_DVSRdetails
SELECT r.ClientID, r.ClientTypeID, CASE WHEN @ReportNumber = 61 THEN r.ClientTypeID || '-' || r.ClientID ELSE c.LastName || ', ' || c.FirstName END AS ClientName,
       b.ShelterID, ib.BedID, ib.DateIn, ib.DateOut,
       CAST(julianday(min(date(ifnull(ib.DateOut, date(@EndDate, '+1 day'))), date(@EndDate, '+1 day'))) - julianday(max(date(ib.DateIn), date(@StartDate))) AS INTEGER) AS "Bednights:int"
FROM IntakeBeds ib JOIN Beds b ON b.BedID = ib.BedID JOIN ReportIntakes r ON r.IntakeID = ib.IntakeID AND r.ClientTypeID = ib.ClientTypeID
JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(ib.DateIn) <= date(@EndDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@StartDate))
ORDER BY ClientName, ib.DateIn;
SELECT cs.ClientID, cs.ClientTypeID, CASE WHEN @ReportNumber = 61 THEN cs.ClientTypeID || '-' || cs.ClientID ELSE c.LastName || ', ' || c.FirstName END AS ClientName,
       se.SessionID, se.SessionDate, se.ProgramID, se.ServiceID, sv.ServiceName, se.SessionHours
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
JOIN ReportClients c ON c.ClientID = cs.ClientID AND c.ClientTypeID = cs.ClientTypeID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY ClientName, se.SessionDate;
GO

-- Outcomes of participants who exited in the period.
CREATE PROCEDURE rpt_DESoutcomes
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate, i.TANF_Eligible,
       i.IncomeIncreased, i.EducationGoals, i.EducationImproved, i.HealthPlanGoals, i.HealthImproved, i.HasSafetyPlan, i.AccessResources,
       i.ServicesHelped, i.EmployedAfterExit, i.SafeHousing
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.ExitDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY p.LastName, p.FirstName;
GO

-- Housing outcomes of participants present.
CREATE PROCEDURE rpt_DesInterventionPerformanceMeasures
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate, i.HasSafetyPlan,
       i.SafeHousing, i.PermanentSafeHousing, i.ThreeMonthContact, i.ThreeMonthSafelyHoused, i.ExitHousingID, i.ExitDestinationID
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

-- Legal data of participants present.
CREATE PROCEDURE rpt_DVLAP
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.EntryDate, i.ExitDate, i.TANF_Eligible, i.CourtCase, i.ProtectionOrder,
       i.CurrentProtectionOrder, i.PreviousProtectionOrder, i.CourtOutcomeID, i.PoliceReport
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

-- Services in the period to participants whose intake is TANF eligible.
CREATE PROCEDURE rpt_DVLAPinvoice
SELECT p.ParticipantID, p.FirstName, p.LastName, i.IntakeID, se.SessionID, se.SessionDate, se.ProgramID, se.ServiceID, sv.ServiceName, se.SessionHours
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID = 1 AND cs.Deleted = 0
JOIN Intakes i ON i.IntakeID = cs.IntakeID AND i.TANF_Eligible = 1 JOIN Participants p ON p.ParticipantID = cs.ClientID AND p.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY p.LastName, p.FirstName, se.SessionDate;
GO

-- Clients served, their services, and the community presentations of the period.
CREATE PROCEDURE rpt_FVPSA
SELECT r.ClientID, r.ClientTypeID, c.FirstName, c.LastName, c.Sex, c.DOB, c.EthnicityID, r.ShelterID, sh.Residential, r.EntryDate, r.ExitDate,
       date(r.EntryDate) >= date(@StartDate) AS "IsNew:bit"
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID LEFT JOIN Shelters sh ON sh.ShelterID = r.ShelterID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
ORDER BY r.ClientTypeID, c.LastName, c.FirstName;
SELECT se.ServiceID, sv.ServiceName, cs.ClientTypeID, COUNT(*) AS "Contacts:int", COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ServiceID, cs.ClientTypeID ORDER BY sv.ServiceName, cs.ClientTypeID;
SELECT PresentationID, PresentationDate, PresentationHours, NumberAttended, Location, YouthTargeted
FROM Presentations WHERE Deleted = 0 AND IsPresentation = 1 AND date(PresentationDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY PresentationDate;
GO

-- Safe Home Quarterly reports the FVPSA data.
CREATE PROCEDURE rpt_FVPSAquarterly
EXEC rpt_FVPSA @StartDate = @StartDate, @EndDate = @EndDate, @ReportNumber = @ReportNumber
GO

CREATE PROCEDURE rpt_HUD
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.EthnicityID, p.Veteran, p.ChronicallyHomeless, i.ShelterID,
       i.EntryDate, i.ExitDate, i.PriorResidenceID, i.ExitDestinationID, i.IncomeEntry, i.IncomeExit, i.MentalIllness, i.PhysDisability,
       i.DevDisability, i.HIVAIDS, i.ChronicHealthCondition, i.NumberChildren
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

-- Participants present with a tribe or a reservation recorded.
CREATE PROCEDURE rpt_NavajoNation
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.TribeID, t.Name AS Tribe, i.ReservationID, rv.Name AS Reservation,
       i.ShelterID, i.EntryDate, i.ExitDate
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
LEFT JOIN xTribe t ON t.ID = p.TribeID LEFT JOIN xReservation rv ON rv.ID = i.ReservationID
WHERE i.Deleted = 0 AND (p.TribeID > 0 OR i.ReservationID > 0)
  AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

CREATE PROCEDURE rpt_RhbaParticipants
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.DOB, i.ShelterID, i.EntryDate, i.ExitDate, h.RhbaEligible, h.EnrollmentStatus,
       h.Title19Eligible, h.DiagnosticCode, h.Diagnosis, h.T19ApplicationStatus, h.T19ApplicationDate, h.AhcccsID, h.CisID, h.Comments
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0 JOIN RHBA h ON h.ParticipantID = p.ParticipantID
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

CREATE PROCEDURE rpt_RhbaServices
SELECT p.ParticipantID, p.FirstName, p.LastName, h.AhcccsID, h.CisID, h.Title19Eligible, h.EnrollmentStatus, h.DiagnosticCode,
       se.SessionID, se.SessionDate, se.ProgramID, se.ServiceID, sv.ServiceName, se.SessionHours
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID = 1 AND cs.Deleted = 0
JOIN Participants p ON p.ParticipantID = cs.ClientID AND p.Deleted = 0 JOIN RHBA h ON h.ParticipantID = p.ParticipantID
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY p.LastName, p.FirstName, se.SessionDate;
GO

-- Totals by shelter and client type: clients present, new clients, bednights.
CREATE PROCEDURE rpt_RSHN
SELECT r.ShelterID, r.ClientTypeID, COUNT(*) AS "Clients:int", SUM(date(r.EntryDate) >= date(@StartDate)) AS "NewClients:int",
       ifnull(SUM((SELECT SUM(julianday(min(date(ifnull(ib.DateOut, date(@EndDate, '+1 day'))), date(@EndDate, '+1 day'))) - julianday(max(date(ib.DateIn), date(@StartDate))))
                   FROM IntakeBeds ib WHERE ib.IntakeID = r.IntakeID AND ib.ClientTypeID = r.ClientTypeID
                    AND date(ib.DateIn) <= date(@EndDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@StartDate)))), 0) AS "Bednights:int"
FROM ReportIntakes r
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
GROUP BY r.ShelterID, r.ClientTypeID ORDER BY r.ShelterID, r.ClientTypeID;
GO

-- One row per client present, with its bednights in the period.
CREATE PROCEDURE rpt_RSHNspreadsheet
SELECT r.ClientID, r.ClientTypeID, c.FirstName, c.LastName, c.Sex, c.DOB, c.EthnicityID, r.ShelterID, r.IntakeTypeID, r.CountyID, r.EntryDate, r.ExitDate,
       ifnull((SELECT SUM(julianday(min(date(ifnull(ib.DateOut, date(@EndDate, '+1 day'))), date(@EndDate, '+1 day'))) - julianday(max(date(ib.DateIn), date(@StartDate))))
               FROM IntakeBeds ib WHERE ib.IntakeID = r.IntakeID AND ib.ClientTypeID = r.ClientTypeID
                AND date(ib.DateIn) <= date(@EndDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) > date(@StartDate))), 0) AS "Bednights:int"
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
ORDER BY r.ShelterID, c.LastName, c.FirstName;
GO

-- Participants present, one row per victim type (xCallSubject).
CREATE PROCEDURE rpt_STOP
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.EthnicityID, v.VictimTypeID, x.Name AS VictimType, i.ShelterID,
       i.EntryDate, i.ExitDate, date(i.EntryDate) >= date(@StartDate) AS "IsNew:bit"
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
JOIN IntakeVictimTypes v ON v.IntakeID = i.IntakeID LEFT JOIN xCallSubject x ON x.ID = v.VictimTypeID
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, VictimType;
GO

-- Sexual assault victims present.
CREATE PROCEDURE rpt_STOPsa
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.EthnicityID, v.VictimTypeID, x.Name AS VictimType, i.ShelterID,
       i.EntryDate, i.ExitDate, date(i.EntryDate) >= date(@StartDate) AS "IsNew:bit"
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
JOIN IntakeVictimTypes v ON v.IntakeID = i.IntakeID JOIN xCallSubject x ON x.ID = v.VictimTypeID AND x.Name LIKE '%sexual assault%'
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName;
GO

-- Victims present (one row per victim type), then service totals.
CREATE PROCEDURE rpt_VOCA
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.EthnicityID, v.VictimTypeID, x.Name AS VictimType, i.ShelterID,
       i.EntryDate, i.ExitDate, date(i.EntryDate) >= date(@StartDate) AS "IsNew:bit"
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
LEFT JOIN IntakeVictimTypes v ON v.IntakeID = i.IntakeID LEFT JOIN xCallSubject x ON x.ID = v.VictimTypeID
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, VictimType;
SELECT se.ServiceID, sv.ServiceName, cs.ClientTypeID, COUNT(*) AS "Contacts:int", COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ServiceID, cs.ClientTypeID ORDER BY sv.ServiceName, cs.ClientTypeID;
GO

-- ===== Management =====
CREATE PROCEDURE rpt_BedAssignments
SELECT b.ShelterID, sh.ShelterName, b.BedID, b.Description, ib.ClientTypeID, r.ClientID, c.FirstName, c.LastName, r.IntakeTypeID, ib.DateIn, ib.DateOut
FROM IntakeBeds ib JOIN Beds b ON b.BedID = ib.BedID LEFT JOIN Shelters sh ON sh.ShelterID = b.ShelterID
JOIN ReportIntakes r ON r.IntakeID = ib.IntakeID AND r.ClientTypeID = ib.ClientTypeID
JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(ib.DateIn) <= date(@EndDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) >= date(@StartDate))
ORDER BY sh.ShelterName, b.Description;
GO

-- One row per room in service: its beds and their occupants on the date.
CREATE PROCEDURE rpt_BedAssignments2
SELECT rm.ShelterID, sh.ShelterName, rm.RoomID, rm.RoomNumber, COUNT(DISTINCT rb.BedID) AS "Beds:int", COUNT(c.ClientID) AS "Occupied:int",
       ifnull(group_concat(c.FirstName || ' ' || c.LastName, ', '), '') AS Occupants
FROM Rooms rm LEFT JOIN Shelters sh ON sh.ShelterID = rm.ShelterID
LEFT JOIN RoomBedAssignments rb ON rb.RoomID = rm.RoomID AND date(rb.DateAssigned) <= date(@EndDate) AND (rb.DateMoved IS NULL OR date(rb.DateMoved) >= date(@StartDate))
LEFT JOIN IntakeBeds ib ON ib.BedID = rb.BedID AND date(ib.DateIn) <= date(@EndDate) AND (ib.DateOut IS NULL OR date(ib.DateOut) >= date(@StartDate))
LEFT JOIN ReportIntakes r ON r.IntakeID = ib.IntakeID AND r.ClientTypeID = ib.ClientTypeID
LEFT JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(rm.ServiceStart) <= date(@EndDate) AND (rm.ServiceEnd IS NULL OR date(rm.ServiceEnd) >= date(@StartDate))
GROUP BY rm.RoomID ORDER BY sh.ShelterName, rm.RoomNumber;
GO

-- Clients (by type and shelter) served, entered and exited, then services, in the period.
CREATE PROCEDURE rpt_DirectorsReport
SELECT r.ClientTypeID, r.ShelterID, sh.ShelterName, COUNT(*) AS "Served:int", SUM(date(r.EntryDate) >= date(@StartDate)) AS "Entered:int",
       SUM(r.ExitDate IS NOT NULL AND date(r.ExitDate) <= date(@EndDate)) AS "Exited:int"
FROM ReportIntakes r LEFT JOIN Shelters sh ON sh.ShelterID = r.ShelterID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
GROUP BY r.ClientTypeID, r.ShelterID ORDER BY r.ClientTypeID, sh.ShelterName;
SELECT se.ServiceID, sv.ServiceName, cs.ClientTypeID, COUNT(*) AS "Contacts:int", COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ServiceID, cs.ClientTypeID ORDER BY sv.ServiceName, cs.ClientTypeID;
GO

CREATE PROCEDURE rpt_ExitData
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate, i.ExitDestinationID,
       i.ExitReasonID, i.ExitHousingID, i.EmploymentExitID, i.IncomeExit, i.PermanentSafeHousing, i.ExitDataComplete
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.ExitDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY i.ExitDate, p.LastName, p.FirstName;
GO

-- The calls of the period, then their totals by call type and shelter request outcome.
CREATE PROCEDURE rpt_HotlineCallSummary
SELECT CallID, CallDate, ShelterID, ContactType, CallTypeID, CallSubjectID, ReferralSourceID, LocationID, NumberChildren, TurnAway,
       RequestOutcomeID, ReasonDeniedID, NoShow
FROM Calls WHERE Deleted = 0 AND date(CallDate) BETWEEN date(@StartDate) AND date(@EndDate) ORDER BY CallDate;
SELECT c.CallTypeID, t.Name AS CallType, c.RequestOutcomeID, o.Name AS RequestOutcome, COUNT(*) AS "Calls:int", SUM(c.TurnAway) AS "TurnAways:int"
FROM Calls c LEFT JOIN xCallType t ON t.ID = c.CallTypeID LEFT JOIN xRequestOutcome o ON o.ID = c.RequestOutcomeID
WHERE c.Deleted = 0 AND date(c.CallDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY c.CallTypeID, c.RequestOutcomeID ORDER BY CallType, RequestOutcome;
GO

-- Releases valid on the date, one row per entity released to.
CREATE PROCEDURE rpt_InformationRelease
SELECT ir.ReleaseID, p.ParticipantID, p.FirstName, p.LastName, ir.ReleaseTypeID, rt.Name AS ReleaseType, ir.FromDate, ir.ToDate, re.EntityID, e.Name AS Entity
FROM InfoReleases ir JOIN Participants p ON p.ParticipantID = ir.ParticipantID AND p.Deleted = 0 LEFT JOIN ReleaseTypes rt ON rt.ID = ir.ReleaseTypeID
LEFT JOIN ReleaseEntities re ON re.ReleaseID = ir.ReleaseID LEFT JOIN InfoEntities e ON e.ID = re.EntityID
WHERE ir.Deleted = 0 AND (ir.FromDate IS NULL OR date(ir.FromDate) <= date(@EndDate)) AND (ir.ToDate IS NULL OR date(ir.ToDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, ir.ReleaseID;
GO

-- Intakes present, by referral source.
CREATE PROCEDURE rpt_ReferralSources
SELECT i.ReferralSourceID, rs.Name AS ReferralSource, p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0 LEFT JOIN xReferralSource rs ON rs.ID = i.ReferralSourceID
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY ReferralSource, p.LastName, p.FirstName;
GO

CREATE PROCEDURE rpt_LocationsServed
SELECT i.LocationID, l.Name AS Location, p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.EthnicityID, i.ShelterID, i.IntakeTypeID,
       i.EmploymentID, i.EntryDate, i.ExitDate
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0 LEFT JOIN xLocation l ON l.ID = i.LocationID
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY Location, p.LastName, p.FirstName;
GO

CREATE PROCEDURE rpt_ParticipantRoster
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.Sex, p.DOB, p.EthnicityID, p.ReturnStatusID, i.ShelterID, sh.ShelterName,
       i.IntakeTypeID, i.CountyID, i.LocationID, i.EntryDate, i.ExitDate
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0 LEFT JOIN Shelters sh ON sh.ShelterID = i.ShelterID
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, i.EntryDate;
GO

-- Safe housing of participants who exited in the period.
CREATE PROCEDURE rpt_PermanentSafeHousing
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate, i.PermanentSafeHousing,
       i.SafeHousing, i.ExitHousingID, i.ExitDestinationID
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.ExitDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY p.LastName, p.FirstName;
GO

CREATE PROCEDURE rpt_PetRoster
SELECT pt.PetID, pt.Name AS PetName, pt.PetTypeID, x.Name AS PetType, pt.Breed, pt.IsVaccinated, pt.IsAbused, pt.RetainedOnExit,
       p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.EntryDate, i.ExitDate
FROM Pets pt JOIN Intakes i ON i.IntakeID = pt.IntakeID AND i.Deleted = 0 JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
LEFT JOIN xPetType x ON x.ID = pt.PetTypeID
WHERE date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, PetName;
GO

-- Participants present who have an earlier intake.
CREATE PROCEDURE rpt_RepeatParticipants
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, p.ReturnStatusID, i.ShelterID, i.IntakeTypeID, i.EntryDate, i.ExitDate,
       (SELECT COUNT(*) FROM Intakes e WHERE e.ParticipantID = i.ParticipantID AND e.Deleted = 0 AND e.EntryDate < i.EntryDate) AS "PreviousIntakes:int"
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
  AND EXISTS (SELECT 1 FROM Intakes e WHERE e.ParticipantID = i.ParticipantID AND e.Deleted = 0 AND e.EntryDate < i.EntryDate)
ORDER BY p.LastName, p.FirstName;
GO

-- Services by location and service.
CREATE PROCEDURE rpt_ServiceLocations
SELECT se.LocationID, l.Name AS Location, se.ServiceID, sv.ServiceName, COUNT(DISTINCT se.SessionID) AS "Sessions:int", COUNT(cs.ClientSessionID) AS "Contacts:int",
       SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se LEFT JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
LEFT JOIN xServiceLocation l ON l.ID = se.LocationID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.LocationID, se.ServiceID ORDER BY Location, sv.ServiceName;
GO

CREATE PROCEDURE rpt_TangibleGoods
SELECT g.GoodTypeID, gt.GoodType, g.Quantity, se.SessionID, se.SessionDate, se.ProgramID, se.ServiceID
FROM TangibleGoods g JOIN Sessions se ON se.SessionID = g.SessionID AND se.Deleted = 0 LEFT JOIN TangibleGoodTypes gt ON gt.GoodTypeID = g.GoodTypeID
WHERE date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY gt.GoodType, se.SessionDate;
GO

CREATE PROCEDURE rpt_TripLog
SELECT t.PurposeID, tp.Name AS Purpose, t.SessionID, se.SessionDate, t.Destination, t.OneWay, t.MilesOneWay, t.DestinationCountyID, t.VehicleID,
       se.SessionHours, (SELECT COUNT(*) FROM ClientSessions cs WHERE cs.SessionID = se.SessionID AND cs.Deleted = 0) AS "Clients:int"
FROM Trips t JOIN Sessions se ON se.SessionID = t.SessionID AND se.Deleted = 0 LEFT JOIN xTripPurpose tp ON tp.ID = t.PurposeID
WHERE date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY Purpose, se.SessionDate;
GO

-- Participants present, counted by zip code.
CREATE PROCEDURE rpt_ZipCodesServed
SELECT i.Zip, i.ShelterID, i.IntakeTypeID, COUNT(DISTINCT i.ParticipantID) AS "Participants:int"
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
GROUP BY i.Zip, i.ShelterID, i.IntakeTypeID ORDER BY i.Zip;
GO

-- ===== Participants =====
CREATE PROCEDURE rpt_ClientSummary
SELECT r.ClientID, r.ClientTypeID, r.IntakeID, c.FirstName, c.LastName, c.Sex, c.DOB, c.EthnicityID, p.ReturnStatusID, r.ShelterID, r.IntakeTypeID,
       r.CountyID, r.LocationID, r.EntryDate, r.ExitDate
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID JOIN Participants p ON p.ParticipantID = r.ParticipantID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
ORDER BY r.ClientTypeID, c.LastName, c.FirstName;
GO

CREATE PROCEDURE rpt_Demographics
SELECT r.ClientID, r.ClientTypeID, r.IntakeID, c.Sex, c.DOB, c.EthnicityID, c.TribeID, r.ShelterID, r.LocationID, r.EntryDate, r.ExitDate
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
ORDER BY r.ClientTypeID, r.ClientID;
GO

-- Phases of the participants present on the date.
CREATE PROCEDURE rpt_PhaseStatus
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.EntryDate, ip.PhaseID, ph.PhaseName, ph.Sequence, ip.BeginDate,
       ip.ProjectedEnd, ip.CompletedDate
FROM IntakePhase ip JOIN Phases ph ON ph.PhaseID = ip.PhaseID JOIN Intakes i ON i.IntakeID = ip.IntakeID AND i.Deleted = 0
JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, ph.Sequence;
GO

-- New clients (entry in the period), then the hotline calls of the period.
CREATE PROCEDURE rpt_NewClients
SELECT r.ClientID, r.ClientTypeID, r.IntakeID, c.FirstName, c.LastName, r.ShelterID, sh.ShelterName, r.IntakeTypeID, r.EntryDate
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID LEFT JOIN Shelters sh ON sh.ShelterID = r.ShelterID
WHERE date(r.EntryDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY sh.ShelterName, r.IntakeTypeID, r.ClientTypeID, c.LastName;
SELECT CallID, CallDate, ShelterID, CallTypeID, CallSubjectID, FirstName, LastName, NumberChildren
FROM Calls WHERE Deleted = 0 AND date(CallDate) BETWEEN date(@StartDate) AND date(@EndDate) ORDER BY CallDate;
GO

-- Participants and children in a bed on each day of the period.
CREATE PROCEDURE rpt_ResidentCountByDay
WITH RECURSIVE Days(Day) AS (SELECT date(@StartDate) UNION ALL SELECT date(Day, '+1 day') FROM Days WHERE Day < date(@EndDate))
SELECT Day AS "Day:datetime",
       (SELECT COUNT(*) FROM IntakeBeds ib WHERE ib.ClientTypeID = 1 AND date(ib.DateIn) <= Day AND (ib.DateOut IS NULL OR date(ib.DateOut) > Day)) AS "Participants:int",
       (SELECT COUNT(*) FROM IntakeBeds ib WHERE ib.ClientTypeID = 2 AND date(ib.DateIn) <= Day AND (ib.DateOut IS NULL OR date(ib.DateOut) > Day)) AS "Children:int"
FROM Days ORDER BY Day;
GO

-- Self-sufficiency ratings of participants who exited in the period.
CREATE PROCEDURE rpt_Assessments
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.EntryDate, i.ExitDate, a.AssessmentID, a.AssessmentDate, ai.DomainID,
       d.Name AS Domain, ai.StatusID, ms.Name AS MatrixStatus
FROM Assessments a JOIN AssessmentItems ai ON ai.AssessmentID = a.AssessmentID JOIN Intakes i ON i.IntakeID = a.IntakeID AND i.Deleted = 0
JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
LEFT JOIN MatrixDomains d ON d.ID = ai.DomainID LEFT JOIN MatrixStatus ms ON ms.ID = ai.StatusID
WHERE a.Deleted = 0 AND date(i.ExitDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY p.LastName, p.FirstName, a.AssessmentDate, Domain;
GO

-- Uncompleted tasks of the participants present on the date; a task is due DaysToComplete after entry.
CREATE PROCEDURE rpt_TaskStatus
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.IntakeTypeID, i.EntryDate, it.TaskID, t.TaskName,
       date(i.EntryDate, '+' || t.DaysToComplete || ' days') AS DueDate
FROM IntakeTasks it JOIN Tasks t ON t.TaskID = it.TaskID JOIN Intakes i ON i.IntakeID = it.IntakeID AND i.Deleted = 0
JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE (it.CompletedDate IS NULL OR date(it.CompletedDate) > date(@EndDate))
  AND date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY p.LastName, p.FirstName, DueDate;
GO

-- Served in person (clients present), then by hotline (calls about a victim, xCallSubject 3..99).
CREATE PROCEDURE rpt_VictimsServed
SELECT r.ClientID, r.ClientTypeID, r.IntakeID, c.FirstName, c.LastName, c.Sex, c.DOB, r.ShelterID, r.EntryDate, r.ExitDate
FROM ReportIntakes r JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE date(r.EntryDate) <= date(@EndDate) AND (r.ExitDate IS NULL OR date(r.ExitDate) >= date(@StartDate))
ORDER BY r.ClientTypeID, c.LastName, c.FirstName;
SELECT CallID, CallDate, ShelterID, CallSubjectID, FirstName, LastName, Sex, NumberChildren
FROM Calls WHERE Deleted = 0 AND CallSubjectID BETWEEN 3 AND 99 AND date(CallDate) BETWEEN date(@StartDate) AND date(@EndDate) ORDER BY CallDate;
GO

-- Abuse history and health recorded at the intakes of the period.
CREATE PROCEDURE rpt_IntakeData
SELECT p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID, i.EntryDate, i.AbuserRelationshipID, i.AbusePhysical, i.AbuseSexual,
       i.AbuseVerbalPsychological, i.AbuseEconomic, i.AbusedAsChild, i.AbuseWitness, i.LastAbuseDate, i.HealthStatus, i.Medication, i.MentalIllness,
       i.PhysDisability, i.DevDisability, i.HIVAIDS, i.Pregnant, i.ChronicHealthCondition, i.Deaf, i.SubstanceAbuseID
FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE i.Deleted = 0 AND date(i.EntryDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY p.LastName, p.FirstName;
GO

-- ===== Services =====
CREATE PROCEDURE rpt_ReferralAgencies
SELECT Agency, COUNT(*) AS "Referrals:int", SUM(NumberReferrals) AS NumberReferrals, COUNT(DISTINCT ClientTypeID || '-' || ClientID) AS "Clients:int"
FROM Referrals WHERE Deleted = 0 AND date(ReferralDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY Agency ORDER BY Agency;
GO

CREATE PROCEDURE rpt_ReferralsByType
SELECT r.ReferralTypeID, t.Name AS ReferralType, r.ReferralID, r.ReferralDate, r.Agency, r.NumberReferrals, r.ClientID, r.ClientTypeID, c.FirstName, c.LastName
FROM Referrals r LEFT JOIN xReferralType t ON t.ID = r.ReferralTypeID LEFT JOIN ReportClients c ON c.ClientID = r.ClientID AND c.ClientTypeID = r.ClientTypeID
WHERE r.Deleted = 0 AND date(r.ReferralDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY ReferralType, r.ReferralDate;
GO

CREATE PROCEDURE rpt_ServiceAndFocus
SELECT se.ServiceID, sv.ServiceName, se.FocusID, f.Focus, se.ProgramID, pg.ProgramName, se.SessionID, se.SessionDate, se.SessionHours,
       cs.ClientID, cs.ClientTypeID, c.FirstName, c.LastName
FROM Sessions se JOIN Focus f ON f.FocusID = se.FocusID JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
LEFT JOIN ReportClients c ON c.ClientID = cs.ClientID AND c.ClientTypeID = cs.ClientTypeID
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID LEFT JOIN Programs pg ON pg.ProgramID = se.ProgramID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY sv.ServiceName, f.Focus, se.SessionDate;
GO

CREATE PROCEDURE rpt_ServiceFocusSummary
SELECT se.ServiceID, sv.ServiceName, se.FocusID, f.Focus, se.ProgramID, se.LocationID, cs.ClientTypeID, COUNT(DISTINCT se.SessionID) AS "Sessions:int",
       COUNT(*) AS "Contacts:int", COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN Focus f ON f.FocusID = se.FocusID JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ServiceID, se.FocusID, se.ProgramID, se.LocationID, cs.ClientTypeID ORDER BY sv.ServiceName, f.Focus;
GO

-- Per client and service, all client types.
CREATE PROCEDURE rpt_ServicesByClient
SELECT cs.ClientID, cs.ClientTypeID, c.FirstName, c.LastName, se.ServiceID, sv.ServiceName, COUNT(*) AS "Sessions:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
JOIN ReportClients c ON c.ClientID = cs.ClientID AND c.ClientTypeID = cs.ClientTypeID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY cs.ClientTypeID, cs.ClientID, se.ServiceID ORDER BY c.LastName, c.FirstName, sv.ServiceName;
GO

CREATE PROCEDURE rpt_ServicesByProgram
SELECT se.ProgramID, pg.ProgramName, se.ServiceID, sv.ServiceName, cs.ClientTypeID, COUNT(DISTINCT se.SessionID) AS "Sessions:int", COUNT(*) AS "Contacts:int",
       COUNT(DISTINCT cs.ClientID) AS "Clients:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
LEFT JOIN Programs pg ON pg.ProgramID = se.ProgramID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ProgramID, se.ServiceID, cs.ClientTypeID ORDER BY pg.ProgramName, sv.ServiceName, cs.ClientTypeID;
GO

CREATE PROCEDURE rpt_ServicesByType
SELECT se.ServiceID, sv.ServiceName, se.ProgramID, pg.ProgramName, se.SessionID, se.SessionDate, se.SessionHours, se.LocationID,
       cs.ClientID, cs.ClientTypeID, c.FirstName, c.LastName
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
LEFT JOIN ReportClients c ON c.ClientID = cs.ClientID AND c.ClientTypeID = cs.ClientTypeID
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID LEFT JOIN Programs pg ON pg.ProgramID = se.ProgramID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY sv.ServiceName, pg.ProgramName, se.SessionDate;
GO

-- Services to participants and children (one row per client and session), then totals by program and service.
CREATE PROCEDURE rpt_ServicesSummary
SELECT se.ProgramID, pg.ProgramName, se.ServiceID, sv.ServiceName, se.SessionID, se.SessionDate, se.SessionHours, se.LocationID,
       cs.ClientID, cs.ClientTypeID, c.FirstName, c.LastName, r.IntakeTypeID
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
JOIN ReportClients c ON c.ClientID = cs.ClientID AND c.ClientTypeID = cs.ClientTypeID
LEFT JOIN ReportIntakes r ON r.IntakeID = cs.IntakeID AND r.ClientTypeID = cs.ClientTypeID
LEFT JOIN Programs pg ON pg.ProgramID = se.ProgramID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY pg.ProgramName, sv.ServiceName, se.SessionDate;
SELECT se.ProgramID, pg.ProgramName, se.ServiceID, sv.ServiceName, COUNT(DISTINCT se.SessionID) AS "Sessions:int", COUNT(*) AS "Contacts:int",
       SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.ClientTypeID IN (1, 2) AND cs.Deleted = 0
LEFT JOIN Programs pg ON pg.ProgramID = se.ProgramID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY se.ProgramID, se.ServiceID ORDER BY pg.ProgramName, sv.ServiceName;
GO

-- ===== Staff =====
CREATE PROCEDURE rpt_StaffAdvocates
SELECT ist.StaffID, s.LastName || ', ' || s.FirstName AS StaffName, ist.StaffRole, p.ParticipantID, i.IntakeID, p.FirstName, p.LastName, i.ShelterID,
       i.EntryDate, i.ExitDate
FROM IntakeStaff ist JOIN Staff s ON s.StaffID = ist.StaffID JOIN Intakes i ON i.IntakeID = ist.IntakeID AND i.Deleted = 0
JOIN Participants p ON p.ParticipantID = i.ParticipantID AND p.Deleted = 0
WHERE date(i.EntryDate) <= date(@EndDate) AND (i.ExitDate IS NULL OR date(i.ExitDate) >= date(@StartDate))
ORDER BY StaffName, p.LastName, p.FirstName;
GO

-- Referrals per staff member and referral type.
CREATE PROCEDURE rpt_ReferralsByStaff
SELECT sr.StaffID, s.LastName || ', ' || s.FirstName AS StaffName, r.ReferralTypeID, t.Name AS ReferralType, COUNT(*) AS "Referrals:int",
       SUM(r.NumberReferrals) AS NumberReferrals
FROM Referrals r JOIN StaffReferrals sr ON sr.ReferralID = r.ReferralID JOIN Staff s ON s.StaffID = sr.StaffID
LEFT JOIN xReferralType t ON t.ID = r.ReferralTypeID
WHERE r.Deleted = 0 AND date(r.ReferralDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY sr.StaffID, r.ReferralTypeID ORDER BY StaffName, ReferralType;
GO

-- Services per staff member and service; Contacts counts the clients of the sessions.
CREATE PROCEDURE rpt_ServicesByStaff
SELECT st.StaffID, s.LastName || ', ' || s.FirstName AS StaffName, se.ServiceID, sv.ServiceName, COUNT(*) AS "Sessions:int",
       SUM((SELECT COUNT(*) FROM ClientSessions cs WHERE cs.SessionID = se.SessionID AND cs.Deleted = 0)) AS "Contacts:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN StaffSessions st ON st.SessionID = se.SessionID JOIN Staff s ON s.StaffID = st.StaffID
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY st.StaffID, se.ServiceID ORDER BY StaffName, sv.ServiceName;
GO

CREATE PROCEDURE rpt_StaffServicesToClients
SELECT st.StaffID, s.LastName || ', ' || s.FirstName AS StaffName, cs.ClientID, cs.ClientTypeID, c.FirstName, c.LastName, se.ServiceID, sv.ServiceName,
       se.LocationID, COUNT(*) AS "Sessions:int", SUM(se.SessionHours) AS "Hours:float"
FROM Sessions se JOIN StaffSessions st ON st.SessionID = se.SessionID JOIN Staff s ON s.StaffID = st.StaffID
JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0 JOIN ReportClients c ON c.ClientID = cs.ClientID AND c.ClientTypeID = cs.ClientTypeID
LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
GROUP BY st.StaffID, cs.ClientTypeID, cs.ClientID, se.ServiceID, se.LocationID ORDER BY StaffName, c.LastName, c.FirstName, sv.ServiceName;
GO

CREATE PROCEDURE rpt_StaffMemberTraining
SELECT s.StaffID, s.FirstName, s.LastName, t.SessionID, t.SessionDate, t.SubjectID, cr.Credential AS Subject, t.SessionHours, t.OnSite, t.Facilitators
FROM StaffTraining st JOIN TrainingSessions t ON t.SessionID = st.SessionID AND t.Deleted = 0 JOIN Staff s ON s.StaffID = st.StaffID AND s.Deleted = 0
LEFT JOIN Credentials cr ON cr.CredentialID = t.SubjectID
WHERE date(t.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY s.LastName, s.FirstName, t.SessionDate;
GO

CREATE PROCEDURE rpt_StaffPresentations
SELECT pr.PresentationID, pr.PresentationDate, pr.PresentationHours, pr.PrepHours, pr.NumberAttended, pr.Location, pr.YouthTargeted,
       s.StaffID, s.FirstName, s.LastName
FROM Presentations pr JOIN StaffPresentations sp ON sp.PresentationID = pr.PresentationID JOIN Staff s ON s.StaffID = sp.StaffID
WHERE pr.Deleted = 0 AND pr.IsPresentation = 1 AND date(pr.PresentationDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY pr.PresentationDate, s.LastName, s.FirstName;
GO

-- Requirements of the staff present on the date, with their state on that date.
CREATE PROCEDURE rpt_StaffRequirements
SELECT s.StaffID, s.FirstName, s.LastName, r.RequirementID, cr.Credential, r.DueDate, r.CompletedDate,
       CASE WHEN r.CompletedDate IS NOT NULL AND date(r.CompletedDate) <= date(@EndDate) THEN 'Completed'
            WHEN date(r.DueDate) < date(@EndDate) THEN 'Overdue' ELSE 'Due' END AS RequirementStatus
FROM StaffRequirements r JOIN Staff s ON s.StaffID = r.StaffID AND s.Deleted = 0 LEFT JOIN StaffExt x ON x.StaffID = s.StaffID
LEFT JOIN Credentials cr ON cr.CredentialID = r.RequirementID
WHERE (x.HireDate IS NULL OR date(x.HireDate) <= date(@EndDate)) AND (s.DateLeft IS NULL OR date(s.DateLeft) >= date(@StartDate))
ORDER BY s.LastName, s.FirstName, cr.Credential;
GO

-- Staff hired by the date (or with no hire date) who had not left before it.
CREATE PROCEDURE rpt_StaffRoster
SELECT s.StaffID, s.FirstName, s.MI, s.LastName, s.Title, s.ServiceProvider, s.Status, x.HireDate, s.DateLeft, x.WorkPhone, x.Ext, x.Email
FROM Staff s LEFT JOIN StaffExt x ON x.StaffID = s.StaffID
WHERE s.Deleted = 0 AND (x.HireDate IS NULL OR date(x.HireDate) <= date(@EndDate)) AND (s.DateLeft IS NULL OR date(s.DateLeft) >= date(@StartDate))
ORDER BY s.LastName, s.FirstName;
GO

CREATE PROCEDURE rpt_TrainingSessions
SELECT t.SessionID, t.SessionDate, t.SubjectID, cr.Credential AS Subject, t.SessionHours, t.PrepHours, t.OnSite, t.Facilitators, t.SessionNote,
       (SELECT COUNT(*) FROM StaffTraining st WHERE st.SessionID = t.SessionID) AS "Attendees:int"
FROM TrainingSessions t LEFT JOIN Credentials cr ON cr.CredentialID = t.SubjectID
WHERE t.Deleted = 0 AND date(t.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY t.SessionDate;
GO

CREATE PROCEDURE rpt_VolunteerActivities
SELECT v.ActivityID, v.Activity, v.ActivityDate, v.OneTimeVolunteers, v.OneTimeHours, h.StaffID, s.FirstName, s.LastName, h.Hours
FROM VolunteerActivities v LEFT JOIN VolunteerHours h ON h.ActivityID = v.ActivityID LEFT JOIN Staff s ON s.StaffID = h.StaffID
WHERE v.Deleted = 0 AND date(v.ActivityDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY v.ActivityDate, v.Activity, s.LastName;
GO

-- ===== Surveys, generic report, report lists =====
-- Answers to the questionnaires of the listed surveys completed in the period, then their narrative answers.
CREATE PROCEDURE rpt_SurveyReportData
SELECT q.SurveyID, sv.SurveyName, q.QuestionnaireID, q.CompletedDate, q.ControlNumber, q.ClientID, q.ClientTypeID, q.IntakeID, r.ShelterID,
       r.IntakeTypeID, sq.QuestionNumber, qr.QuestionID, qu.Question, qu.GoalID, qu.MaxRating, qr.Response
FROM Questionnaires q JOIN Surveys sv ON sv.SurveyID = q.SurveyID JOIN QuestionResponses qr ON qr.QuestionnaireID = q.QuestionnaireID
JOIN Questions qu ON qu.QuestionID = qr.QuestionID LEFT JOIN SurveyQuestions sq ON sq.SurveyID = q.SurveyID AND sq.QuestionID = qr.QuestionID
LEFT JOIN ReportIntakes r ON r.IntakeID = q.IntakeID AND r.ClientTypeID = q.ClientTypeID
WHERE q.Deleted = 0 AND q.SurveyID IN (SELECT ID FROM tvp_SurveyIDs) AND date(q.CompletedDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY sv.SurveyName, q.CompletedDate, q.QuestionnaireID, sq.QuestionNumber;
SELECT q.SurveyID, q.QuestionnaireID, q.CompletedDate, n.NarrativeID, sn.Description, n.Narrative
FROM Questionnaires q JOIN NarrativeResponses n ON n.QuestionnaireID = q.QuestionnaireID LEFT JOIN SurveyNarratives sn ON sn.NarrativeID = n.NarrativeID
WHERE q.Deleted = 0 AND q.SurveyID IN (SELECT ID FROM tvp_SurveyIDs) AND date(q.CompletedDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY q.CompletedDate, q.QuestionnaireID, n.NarrativeID;
GO

-- Each client's answers to the survey in the period, for the client to set side by side.
CREATE PROCEDURE rpt_CompareSurveys
SELECT q.ClientID, q.ClientTypeID, q.IntakeID, q.QuestionnaireID, q.CompletedDate, sq.QuestionNumber, qr.QuestionID, qu.Question, qr.Response
FROM Questionnaires q JOIN QuestionResponses qr ON qr.QuestionnaireID = q.QuestionnaireID JOIN Questions qu ON qu.QuestionID = qr.QuestionID
LEFT JOIN SurveyQuestions sq ON sq.SurveyID = q.SurveyID AND sq.QuestionID = qr.QuestionID
WHERE q.Deleted = 0 AND q.SurveyID = @SurveyID AND date(q.CompletedDate) BETWEEN date(@StartDate) AND date(@EndDate)
ORDER BY q.ClientTypeID, q.ClientID, sq.QuestionNumber, q.CompletedDate;
GO

-- Services of the period to clients, one row per client and staff member of a session; an empty list selects all.
CREATE PROCEDURE rpt_GenericReport
SELECT se.SessionID, se.SessionDate, r.ShelterID, se.ProgramID, pg.ProgramName, se.ServiceID, sv.ServiceName, st.StaffID, cs.ClientID, cs.ClientTypeID,
       se.LocationID, se.SessionHours
FROM Sessions se JOIN ClientSessions cs ON cs.SessionID = se.SessionID AND cs.Deleted = 0
LEFT JOIN ReportIntakes r ON r.IntakeID = cs.IntakeID AND r.ClientTypeID = cs.ClientTypeID LEFT JOIN StaffSessions st ON st.SessionID = se.SessionID
LEFT JOIN Programs pg ON pg.ProgramID = se.ProgramID LEFT JOIN Services sv ON sv.ServiceID = se.ServiceID
WHERE se.Deleted = 0 AND date(se.SessionDate) BETWEEN date(@StartDate) AND date(@EndDate)
  AND (NOT EXISTS (SELECT 1 FROM tvp_ShelterIDs) OR r.ShelterID IN (SELECT ID FROM tvp_ShelterIDs))
  AND (NOT EXISTS (SELECT 1 FROM tvp_ProgramIDs) OR se.ProgramID IN (SELECT ID FROM tvp_ProgramIDs))
  AND (NOT EXISTS (SELECT 1 FROM tvp_ServiceIDs) OR se.ServiceID IN (SELECT ID FROM tvp_ServiceIDs))
  AND (NOT EXISTS (SELECT 1 FROM tvp_StaffIDs) OR st.StaffID IN (SELECT ID FROM tvp_StaffIDs))
ORDER BY se.SessionDate, se.SessionID;
GO

-- Organization (item/value rows as proc_GetOrganizationData), Surveys, Grants, Staff.
CREATE PROCEDURE proc_GetReportLists
SELECT Item, ItemValue FROM zsOrganization;
SELECT SurveyID, SurveyName, IsCurrent, IsAnonymous FROM Surveys WHERE Deleted = 0 ORDER BY SurveyName;
SELECT g.GrantID, g.GrantorID, gr.Grantor, g.ContractNumber, g.GrantStart, g.GrantEnd FROM Grants g LEFT JOIN Grantors gr ON gr.GrantorID = g.GrantorID
WHERE g.Deleted = 0 ORDER BY gr.Grantor, g.GrantStart;
SELECT StaffID, FirstName, LastName, Active FROM Staff WHERE Deleted = 0 ORDER BY LastName, FirstName;
GO
