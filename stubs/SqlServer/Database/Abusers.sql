-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the abusers area - abusers, abuser intakes, abuser alerts
-- (callers: GetAbuser, GetAbuserData, SaveAbuser, GetAbusers, GetAbuserIntake, SaveAbuserIntake, GetAbuserAlert,
-- SaveAbuserAlert, GetAbuserAlerts). Format: see the comment at the top of schema.sql.

CREATE PROCEDURE proc_GetAbuser              -- @AbuserID
SELECT EthnicityID, FirstName, LastName, MI, Sex, DOB, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate,
       TribeID, DeletedDate, DeletedBy
  FROM Abusers WHERE AbuserID = @AbuserID;
GO

-- 5 result sets: Abuser, AbuserIntakes, ServiceSessions, Referrals, Notes (client rows: ClientTypeID 3)
CREATE PROCEDURE proc_GetAbuserData          -- @AbuserID
SELECT FirstName, MI, LastName, Sex, DOB, EthnicityID, TribeID, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate
  FROM Abusers WHERE AbuserID = @AbuserID;
SELECT ai.AbuserIntakeID, ai.ProgramID, ISNULL(p.ProgramName, '') AS ProgramName, ai.EntryDate, ai.ExitDate
  FROM AbuserIntakes ai LEFT JOIN Programs p ON p.ProgramID = ai.ProgramID
 WHERE ai.AbuserID = @AbuserID AND ai.Deleted = 0 ORDER BY ai.EntryDate DESC;
SELECT s.SessionID, s.SessionDate, ISNULL(p.ProgramName, '') AS ProgramName, ISNULL(v.ServiceName, '') AS ServiceName,
       s.SessionHours, s.NumberStaff, ISNULL(st.LastName || ', ' || st.FirstName, '') AS "StaffName:nvarchar"
  FROM ClientSessions cs JOIN Sessions s ON s.SessionID = cs.SessionID
  LEFT JOIN Programs p ON p.ProgramID = s.ProgramID LEFT JOIN Services v ON v.ServiceID = s.ServiceID
  LEFT JOIN StaffSessions ss ON ss.SessionID = s.SessionID LEFT JOIN Staff st ON st.StaffID = ss.StaffID
 WHERE cs.ClientID = @AbuserID AND cs.ClientTypeID = 3 AND cs.Deleted = 0 AND s.Deleted = 0
 ORDER BY s.SessionDate DESC, s.SessionID, st.LastName, st.FirstName;
SELECT r.ReferralID, r.ReferralDate, ISNULL(x.Name, '') AS ReferralType, r.Agency, r.NumberReferrals,
       st.LastName || ', ' || st.FirstName AS "StaffName:nvarchar"
  FROM Referrals r LEFT JOIN xReferralType x ON x.ID = r.ReferralTypeID
  LEFT JOIN StaffReferrals sr ON sr.ReferralID = r.ReferralID LEFT JOIN Staff st ON st.StaffID = sr.StaffID
 WHERE r.ClientID = @AbuserID AND r.ClientTypeID = 3 AND r.Deleted = 0
 ORDER BY r.ReferralDate DESC, r.ReferralID, st.LastName, st.FirstName;
SELECT NoteID, NoteDate, Subject, NoteText FROM Notes
 WHERE ClientID = @AbuserID AND ClientTypeID = 3 AND Deleted = 0 ORDER BY NoteDate DESC;
GO

CREATE PROCEDURE proc_InsertAbuser           -- @AbuserID out, @FirstName, @LastName, @MI, @Sex, @DOB, @EthnicityID, @TribeID, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO Abusers (FirstName, LastName, MI, Sex, DOB, EthnicityID, TribeID, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
VALUES (ISNULL(@FirstName, ''), ISNULL(@LastName, ''), ISNULL(@MI, ''), ISNULL(@Sex, ''), @DOB, @EthnicityID, @TribeID,
        @UserName, @GetDate, @UserName, @GetDate);
SELECT last_insert_rowid() AS "@AbuserID";
GO

CREATE PROCEDURE proc_UpdateAbuser           -- @AbuserID, @FirstName, @LastName, @MI, @Sex, @DOB, @EthnicityID, @TribeID, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
UPDATE Abusers SET FirstName = ISNULL(@FirstName, ''), LastName = ISNULL(@LastName, ''), MI = ISNULL(@MI, ''),
       Sex = ISNULL(@Sex, ''), DOB = @DOB, EthnicityID = @EthnicityID, TribeID = @TribeID,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE AbuserID = @AbuserID;
GO

CREATE PROCEDURE proc_AllAbusers
SELECT AbuserID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Abusers
 WHERE Deleted = 0 ORDER BY LastName, FirstName;
GO

-- current: with a live abuser intake that has no exit date
CREATE PROCEDURE proc_CurrentAbusers
SELECT AbuserID, LastName, FirstName, MI, Sex, DOB, EthnicityID FROM Abusers a
 WHERE Deleted = 0 AND EXISTS (SELECT 1 FROM AbuserIntakes ai
                                WHERE ai.AbuserID = a.AbuserID AND ai.Deleted = 0 AND ai.ExitDate IS NULL)
 ORDER BY LastName, FirstName;
GO

CREATE PROCEDURE proc_GetAbuserIntake        -- @AbuserIntakeID
SELECT AbuserID, ProgramID, VictimRelationshipID, SubstanceAbuseID, SubstanceTreatmentID, CounselingStatusID,
       CounselingResultID, EntryDate, ExitDate, TANF, WIC, SSI, SSDI, FoodStamps, LowIncomeHousing, AHCCCS,
       CashAssistance, Income, AbusePhysical, AbuseSexual, AbuseVerbalPsychological, AbuseEconomic, AbusedAsChild,
       AbuseWitness, CreatedDate, CreatedBy, ModifiedBy, ModifiedDate
  FROM AbuserIntakes WHERE AbuserIntakeID = @AbuserIntakeID;
GO

-- @AbuserIntakeID 0 = new (the new ID goes back in it)
CREATE PROCEDURE proc_SaveAbuserIntake       -- @AbuserIntakeID in/out, @AbuserID, @ProgramID, ... (AbuserIntakes columns), @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO AbuserIntakes (AbuserID, ProgramID, VictimRelationshipID, SubstanceAbuseID, SubstanceTreatmentID,
       CounselingStatusID, CounselingResultID, EntryDate, ExitDate, TANF, WIC, SSI, SSDI, FoodStamps, LowIncomeHousing,
       AHCCCS, CashAssistance, Income, AbusePhysical, AbuseSexual, AbuseVerbalPsychological, AbuseEconomic,
       AbusedAsChild, AbuseWitness, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @AbuserID, @ProgramID, @VictimRelationshipID, @SubstanceAbuseID, @SubstanceTreatmentID,
       @CounselingStatusID, @CounselingResultID, @EntryDate, @ExitDate, @TANF, @WIC, @SSI, @SSDI, @FoodStamps,
       @LowIncomeHousing, @AHCCCS, @CashAssistance, @Income, @AbusePhysical, @AbuseSexual, @AbuseVerbalPsychological,
       @AbuseEconomic, @AbusedAsChild, @AbuseWitness, @UserName, @GetDate, @UserName, @GetDate
 WHERE @AbuserIntakeID = 0;
UPDATE AbuserIntakes SET AbuserID = @AbuserID, ProgramID = @ProgramID, VictimRelationshipID = @VictimRelationshipID,
       SubstanceAbuseID = @SubstanceAbuseID, SubstanceTreatmentID = @SubstanceTreatmentID,
       CounselingStatusID = @CounselingStatusID, CounselingResultID = @CounselingResultID, EntryDate = @EntryDate,
       ExitDate = @ExitDate, TANF = @TANF, WIC = @WIC, SSI = @SSI, SSDI = @SSDI, FoodStamps = @FoodStamps,
       LowIncomeHousing = @LowIncomeHousing, AHCCCS = @AHCCCS, CashAssistance = @CashAssistance, Income = @Income,
       AbusePhysical = @AbusePhysical, AbuseSexual = @AbuseSexual, AbuseVerbalPsychological = @AbuseVerbalPsychological,
       AbuseEconomic = @AbuseEconomic, AbusedAsChild = @AbusedAsChild, AbuseWitness = @AbuseWitness,
       ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @AbuserIntakeID <> 0 AND AbuserIntakeID = @AbuserIntakeID;
SELECT last_insert_rowid() AS "@AbuserIntakeID" WHERE @AbuserIntakeID = 0;
GO

CREATE PROCEDURE proc_GetAbuserAlert         -- @AlertID
SELECT ParticipantID, FirstName, LastName, MI, AbuserRelationshipID, Address, City, State, Zip, Sex, Height, Weight,
       EyeColor, FacialHair, HairColor, HairLength, SkinTone, Marks, EthnicityID, Vehicle, VehicleLicense,
       VehicleColor, IsArmed, Image, CreatedDate, CreatedBy, ModifiedDate, ModifiedBy
  FROM AbuserAlerts WHERE AlertID = @AlertID;
GO

CREATE PROCEDURE proc_SaveAbuserAlert        -- @AlertID out (new) / in, @IsNew, @ParticipantID, ... (AbuserAlerts columns), @Image, @UserName; @GetDate out
SELECT GETDATE() AS "@GetDate";
INSERT INTO AbuserAlerts (ParticipantID, FirstName, LastName, MI, AbuserRelationshipID, Address, City, State, Zip,
       Sex, Height, Weight, EyeColor, FacialHair, HairColor, HairLength, SkinTone, Marks, EthnicityID, Vehicle,
       VehicleLicense, VehicleColor, IsArmed, Image, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ParticipantID, ISNULL(@FirstName, ''), ISNULL(@LastName, ''), ISNULL(@MI, ''), @AbuserRelationshipID,
       ISNULL(@Address, ''), ISNULL(@City, ''), ISNULL(@State, ''), ISNULL(@Zip, ''), ISNULL(@Sex, ''),
       ISNULL(@Height, ''), ISNULL(@Weight, ''), ISNULL(@EyeColor, ''), ISNULL(@FacialHair, ''), ISNULL(@HairColor, ''),
       ISNULL(@HairLength, ''), ISNULL(@SkinTone, ''), ISNULL(@Marks, ''), @EthnicityID, ISNULL(@Vehicle, ''),
       ISNULL(@VehicleLicense, ''), ISNULL(@VehicleColor, ''), @IsArmed, @Image, @UserName, @GetDate, @UserName, @GetDate
 WHERE @IsNew = 1;
UPDATE AbuserAlerts SET ParticipantID = @ParticipantID, FirstName = ISNULL(@FirstName, ''), LastName = ISNULL(@LastName, ''),
       MI = ISNULL(@MI, ''), AbuserRelationshipID = @AbuserRelationshipID, Address = ISNULL(@Address, ''),
       City = ISNULL(@City, ''), State = ISNULL(@State, ''), Zip = ISNULL(@Zip, ''), Sex = ISNULL(@Sex, ''),
       Height = ISNULL(@Height, ''), Weight = ISNULL(@Weight, ''), EyeColor = ISNULL(@EyeColor, ''),
       FacialHair = ISNULL(@FacialHair, ''), HairColor = ISNULL(@HairColor, ''), HairLength = ISNULL(@HairLength, ''),
       SkinTone = ISNULL(@SkinTone, ''), Marks = ISNULL(@Marks, ''), EthnicityID = @EthnicityID,
       Vehicle = ISNULL(@Vehicle, ''), VehicleLicense = ISNULL(@VehicleLicense, ''), VehicleColor = ISNULL(@VehicleColor, ''),
       IsArmed = @IsArmed, Image = @Image, ModifiedBy = @UserName, ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND AlertID = @AlertID;
SELECT last_insert_rowid() AS "@AlertID" WHERE @IsNew = 1;
GO

-- @CurrentOnly 1: alerts of participants with an open intake (live, no exit date); Image left out
CREATE PROCEDURE proc_GetAbuserAlerts        -- @CurrentOnly int
SELECT a.AlertID, a.ParticipantID, p.LastName || ', ' || p.FirstName AS ParticipantName,
       a.LastName, a.FirstName, a.MI, a.AbuserRelationshipID, ISNULL(x.Name, '') AS AbuserRelationship, a.Sex,
       a.IsArmed, a.Vehicle, a.VehicleLicense, a.VehicleColor, a.ModifiedDate
  FROM AbuserAlerts a LEFT JOIN Participants p ON p.ParticipantID = a.ParticipantID
  LEFT JOIN xAbuserRelationship x ON x.ID = a.AbuserRelationshipID
 WHERE a.Deleted = 0 AND (@CurrentOnly = 0 OR EXISTS (SELECT 1 FROM Intakes i
        WHERE i.ParticipantID = a.ParticipantID AND i.Deleted = 0 AND i.ExitDate IS NULL))
 ORDER BY a.LastName, a.FirstName;
GO
