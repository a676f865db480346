-- Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
-- SQL Server can't be had. This file: procedures of the intakes & hotline area - intakes, child intakes, phases,
-- tasks, pets, calls, walk-ins, intake/call links. Format: see the comment at the top of schema.sql.

-- 12 result sets, in the order GetIntake names them. Phases/tasks: the current ones of the intake type and any
-- attached to the intake; Room/Bed: the current bed (IntakeBeds) and the room it stands in.
CREATE PROCEDURE proc_GetIntake             -- @IntakeID
SELECT p.ParticipantID, p.LastName, p.FirstName, p.MI, p.Sex
  FROM Intakes i JOIN Participants p ON p.ParticipantID = i.ParticipantID WHERE i.IntakeID = @IntakeID;
SELECT ISNULL(i.ShelterID, -1) AS ShelterID, ISNULL(i.IntakeTypeID, -1) AS IntakeTypeID, i.AbuserRelationshipID,
       i.MaritalStatusID, ISNULL(i.LanguageID, -1) AS LanguageID, ISNULL(i.CitizenshipID, -1) AS CitizenshipID,
       ISNULL(i.ReligionID, -1) AS ReligionID, ISNULL(i.CountyID, -1) AS CountyID, ISNULL(i.ReservationID, -1) AS ReservationID,
       i.SubstanceAbuseID, i.SubstanceTreatmentID, ISNULL(i.LocationID, -1) AS LocationID, i.CourtOutcomeID,
       i.ExitDestinationID, i.ExitReasonID, i.ExitHousingID, ISNULL(i.EmploymentID, -1) AS EmploymentID,
       ISNULL(i.EmploymentExitID, -1) AS EmploymentExitID, ISNULL(i.PriorResidenceID, -1) AS PriorResidenceID,
       ISNULL(i.ReferralSourceID, -1) AS ReferralSourceID, i.EntryDate, i.ExitDate, i.EntryDataComplete, i.ExitDataComplete,
       i.IsContinuation, i.IsHighRisk, i.PoliceReport, i.PreviousReport, i.DVArrestClient, i.DVArrestBatterer,
       i.PreviousArrestClient, i.PreviousArrestBatterer, i.CurrentProtectionOrder, i.PreviousProtectionOrder,
       i.EmergencyMedClient, i.EmergencyMedBatterer, i.CourtCase, i.ProtectionOrder, i.StillInRelationship,
       i.IsAbuserVeteran, i.LastAbuseDate, i.ExtensionWavier, i.PermanentSafeHousing, i.IncomeEntry, i.TANF_Eligible,
       i.SSI, i.SSDI, i.SS, i.GenPubAssistance, i.TANF, i.ChildSupport, i.VetBenefits, i.EmploymentIncome,
       i.UnemploymentBenefits, i.Medicare, i.Medicaid, i.FoodStamps, i.NoFinancialResources, i.WIC, i.LowIncomeHousing,
       i.KidsCare, i.AHCCCS, i.CashAssistance, i.IncomeOther, i.IncomeExit, i.SSIexit, i.SSDIexit, i.SSexit,
       i.GenPubAssistanceExit, i.TANFexit, i.ChildSupportExit, i.VetBenefitsExit, i.EmploymentIncomeExit,
       i.UnemploymentBenefitsExit, i.MedicareExit, i.MedicaidExit, i.FoodStampsExit, i.NoFinancialResourcesExit,
       i.WICexit, i.LowIncomeHousingExit, i.KidsCareExit, i.AHCCCSexit, i.CashAssistanceExit, i.IncomeOtherExit,
       i.HealthStatus, i.HealthComments, i.Medication, i.MentalIllness, i.PhysDisability, i.DevDisability, i.HIVAIDS,
       i.Pregnant, i.PreviousMedDiscussion, i.PregnantDuringDV, i.MiscarriageDuringDV, i.Allergies,
       i.ChronicHealthCondition, i.Deaf, i.IncomeIncreased, i.EducationGoals, i.EducationImproved, i.HealthPlanGoals,
       i.HealthImproved, i.HasSafetyPlan, i.AccessResources, i.ServicesHelped, i.EmployedAfterExit, i.SafeHousing,
       i.ThreeMonthContact, i.ThreeMonthSafelyHoused, i.AbusePhysical, i.AbuseSexual, i.AbuseVerbalPsychological,
       i.AbuseEconomic, i.AbusedAsChild, i.AbuseWitness, i.Address, i.City, i.State, i.Zip, i.Phone, i.YearsSchooling,
       i.NumberChildren,
       ISNULL((SELECT r.RoomNumber FROM IntakeBeds ib JOIN RoomBedAssignments rb ON rb.BedID = ib.BedID AND rb.DateMoved IS NULL
                 JOIN Rooms r ON r.RoomID = rb.RoomID
                WHERE ib.IntakeID = i.IntakeID AND ib.ClientTypeID = 1 AND ib.DateOut IS NULL LIMIT 1), '') AS "Room:nvarchar",
       ISNULL((SELECT b.Description FROM IntakeBeds ib JOIN Beds b ON b.BedID = ib.BedID
                WHERE ib.IntakeID = i.IntakeID AND ib.ClientTypeID = 1 AND ib.DateOut IS NULL LIMIT 1), '') AS "Bed:nvarchar",
       ic.CallID, c.CallDate, c.ShelterID AS HotlineShelterID, (c.ContactType = 1) AS "WalkIn:bit",
       (SELECT MIN(v.InterventionID) FROM Interventions v
         WHERE v.IntakeID = i.IntakeID AND v.ClientTypeID = 1 AND v.Deleted = 0) AS InterventionID,
       i.CreatedBy, i.CreatedDate, i.ModifiedBy, i.ModifiedDate
  FROM Intakes i LEFT JOIN IntakeCalls ic ON ic.IntakeID = i.IntakeID LEFT JOIN Calls c ON c.CallID = ic.CallID
 WHERE i.IntakeID = @IntakeID;
SELECT l.OriginIntakeID, ISNULL(s.ShelterName, '') AS "OriginShelter:nvarchar", o.EntryDate AS OriginEntryDate
  FROM LinkedIntakes l JOIN Intakes o ON o.IntakeID = l.OriginIntakeID LEFT JOIN Shelters s ON s.ShelterID = o.ShelterID
 WHERE l.GainingIntakeID = @IntakeID;
SELECT StaffID, StaffRole FROM IntakeStaff WHERE IntakeID = @IntakeID;
SELECT p.PhaseID, p.PhaseName, ip.BeginDate, ip.ProjectedEnd, ip.CompletedDate, p.ProjectedLength
  FROM Intakes i JOIN Phases p ON (p.IntakeTypeID = i.IntakeTypeID AND p.IsCurrent = 1 AND p.Deleted = 0)
    OR EXISTS (SELECT 1 FROM IntakePhase x WHERE x.IntakeID = i.IntakeID AND x.PhaseID = p.PhaseID)
  LEFT JOIN IntakePhase ip ON ip.IntakeID = i.IntakeID AND ip.PhaseID = p.PhaseID
 WHERE i.IntakeID = @IntakeID ORDER BY p.Sequence, p.PhaseName;
SELECT t.TaskID, t.TaskName AS Task, t.DaysToComplete, it.CompletedDate
  FROM Intakes i JOIN Tasks t ON (t.IntakeTypeID = i.IntakeTypeID AND t.IsCurrent = 1 AND t.Deleted = 0)
    OR EXISTS (SELECT 1 FROM IntakeTasks x WHERE x.IntakeID = i.IntakeID AND x.TaskID = t.TaskID)
  LEFT JOIN IntakeTasks it ON it.IntakeID = i.IntakeID AND it.TaskID = t.TaskID
 WHERE i.IntakeID = @IntakeID ORDER BY t.DaysToComplete, t.TaskName;
SELECT q.QuestionnaireID, s.SurveyName, q.CompletedDate
  FROM Questionnaires q JOIN Surveys s ON s.SurveyID = q.SurveyID
 WHERE q.IntakeID = @IntakeID AND q.ClientTypeID = 1 AND q.Deleted = 0 ORDER BY q.CompletedDate;
SELECT c.ChildID, c.LastName, c.FirstName, c.MI
  FROM Intakes i JOIN Children c ON c.ParticipantID = i.ParticipantID
 WHERE i.IntakeID = @IntakeID AND c.Deleted = 0 ORDER BY c.DOB;
SELECT ci.ChildID, ci.ChildIntakeID, ci.EntryDate, ci.ExitDate, ci.TanfEligible, ci.SSI, ci.SSDI, ci.TANF, ci.WIC,
       ci.AHCCCS, ci.LowIncomeHousing, ci.KidsCare, ci.FoodStamps, ci.CashAssistance, ci.AbusePhysical, ci.AbuseSexual,
       ci.AbuseVerbalPsychological, ci.AbuseEconomic, ci.AbuseWitness, ci.MentalIllness, ci.PhysDisability,
       ci.DevDisability, ci.ChronicHealthCondition, ci.HIVAIDS, ci.SubstanceAbuseID, ci.HealthPlanGoal, ci.HealthImproved,
       ISNULL((SELECT r.RoomNumber FROM IntakeBeds ib JOIN RoomBedAssignments rb ON rb.BedID = ib.BedID AND rb.DateMoved IS NULL
                 JOIN Rooms r ON r.RoomID = rb.RoomID
                WHERE ib.IntakeID = ci.ChildIntakeID AND ib.ClientTypeID = 2 AND ib.DateOut IS NULL LIMIT 1), '') AS "Room:nvarchar",
       ISNULL((SELECT b.Description FROM IntakeBeds ib JOIN Beds b ON b.BedID = ib.BedID
                WHERE ib.IntakeID = ci.ChildIntakeID AND ib.ClientTypeID = 2 AND ib.DateOut IS NULL LIMIT 1), '') AS "Bed:nvarchar",
       ci.CreatedBy, ci.CreatedDate, ci.ModifiedBy, ci.ModifiedDate
  FROM ChildIntakes ci WHERE ci.IntakeID = @IntakeID AND ci.Deleted = 0 ORDER BY ci.ChildIntakeID;
SELECT a.ChildIntakeID, a.DateOut, a.DateReturn
  FROM ChildAbsences a JOIN ChildIntakes ci ON ci.ChildIntakeID = a.ChildIntakeID
 WHERE ci.IntakeID = @IntakeID AND ci.Deleted = 0 ORDER BY a.ChildIntakeID, a.DateOut;
SELECT p.PetID, p.PetTypeID, ISNULL(x.Name, '') AS "PetType:nvarchar", p.Name, p.Breed, p.IsAbused, p.IsVaccinated, p.RetainedOnExit
  FROM Pets p LEFT JOIN xPetType x ON x.ID = p.PetTypeID WHERE p.IntakeID = @IntakeID ORDER BY p.PetID;
SELECT VictimTypeID FROM IntakeVictimTypes WHERE IntakeID = @IntakeID;
GO

-- Every Intakes column; staff, victim types, phases, tasks and pets are re-sent in full after it.
CREATE PROCEDURE proc_UpdateIntake          -- @IntakeID, @UserName, one @param per column; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Intakes SET ParticipantID = @ParticipantID, ShelterID = @ShelterID, IntakeTypeID = @IntakeTypeID,
       EntryDate = @EntryDate, ExitDate = @ExitDate, EntryDataComplete = @EntryDataComplete,
       ExitDataComplete = @ExitDataComplete, IsContinuation = @IsContinuation, IsHighRisk = @IsHighRisk,
       AbuserRelationshipID = @AbuserRelationshipID, MaritalStatusID = @MaritalStatusID, LanguageID = @LanguageID,
       CitizenshipID = @CitizenshipID, ReligionID = @ReligionID, CountyID = @CountyID, ReservationID = @ReservationID,
       LocationID = @LocationID, SubstanceAbuseID = @SubstanceAbuseID, SubstanceTreatmentID = @SubstanceTreatmentID,
       CourtOutcomeID = @CourtOutcomeID, ExitDestinationID = @ExitDestinationID, ExitReasonID = @ExitReasonID,
       ExitHousingID = @ExitHousingID, EmploymentID = @EmploymentID, EmploymentExitID = @EmploymentExitID,
       PriorResidenceID = @PriorResidenceID, ReferralSourceID = @ReferralSourceID, PoliceReport = @PoliceReport,
       PreviousReport = @PreviousReport, DVArrestClient = @DVArrestClient, DVArrestBatterer = @DVArrestBatterer,
       PreviousArrestClient = @PreviousArrestClient, PreviousArrestBatterer = @PreviousArrestBatterer,
       CurrentProtectionOrder = @CurrentProtectionOrder, PreviousProtectionOrder = @PreviousProtectionOrder,
       EmergencyMedClient = @EmergencyMedClient, EmergencyMedBatterer = @EmergencyMedBatterer, CourtCase = @CourtCase,
       ProtectionOrder = @ProtectionOrder, StillInRelationship = @StillInRelationship, IsAbuserVeteran = @IsAbuserVeteran,
       LastAbuseDate = @LastAbuseDate, ExtensionWavier = @ExtensionWavier, PermanentSafeHousing = @PermanentSafeHousing,
       IncomeEntry = @IncomeEntry, TANF_Eligible = @TANF_Eligible, SSI = @SSI, SSDI = @SSDI, SS = @SS,
       GenPubAssistance = @GenPubAssistance, TANF = @TANF, ChildSupport = @ChildSupport, VetBenefits = @VetBenefits,
       EmploymentIncome = @EmploymentIncome, UnemploymentBenefits = @UnemploymentBenefits, Medicare = @Medicare,
       Medicaid = @Medicaid, FoodStamps = @FoodStamps, NoFinancialResources = @NoFinancialResources, WIC = @WIC,
       LowIncomeHousing = @LowIncomeHousing, KidsCare = @KidsCare, AHCCCS = @AHCCCS, CashAssistance = @CashAssistance,
       IncomeOther = ISNULL(@IncomeOther, ''), IncomeExit = @IncomeExit, SSIexit = @SSIexit, SSDIexit = @SSDIexit,
       SSexit = @SSexit, GenPubAssistanceExit = @GenPubAssistanceExit, TANFexit = @TANFexit,
       ChildSupportExit = @ChildSupportExit, VetBenefitsExit = @VetBenefitsExit, EmploymentIncomeExit = @EmploymentIncomeExit,
       UnemploymentBenefitsExit = @UnemploymentBenefitsExit, MedicareExit = @MedicareExit, MedicaidExit = @MedicaidExit,
       FoodStampsExit = @FoodStampsExit, NoFinancialResourcesExit = @NoFinancialResourcesExit, WICexit = @WICexit,
       LowIncomeHousingExit = @LowIncomeHousingExit, KidsCareExit = @KidsCareExit, AHCCCSexit = @AHCCCSexit,
       CashAssistanceExit = @CashAssistanceExit, IncomeOtherExit = ISNULL(@IncomeOtherExit, ''),
       HealthStatus = ISNULL(@HealthStatus, ''), HealthComments = ISNULL(@HealthComments, ''), Medication = @Medication,
       MentalIllness = @MentalIllness, PhysDisability = @PhysDisability, DevDisability = @DevDisability, HIVAIDS = @HIVAIDS,
       Pregnant = @Pregnant, PreviousMedDiscussion = @PreviousMedDiscussion, PregnantDuringDV = @PregnantDuringDV,
       MiscarriageDuringDV = @MiscarriageDuringDV, Allergies = @Allergies, ChronicHealthCondition = @ChronicHealthCondition,
       Deaf = @Deaf, IncomeIncreased = @IncomeIncreased, EducationGoals = @EducationGoals,
       EducationImproved = @EducationImproved, HealthPlanGoals = @HealthPlanGoals, HealthImproved = @HealthImproved,
       HasSafetyPlan = @HasSafetyPlan, AccessResources = @AccessResources, ServicesHelped = @ServicesHelped,
       EmployedAfterExit = @EmployedAfterExit, SafeHousing = @SafeHousing, ThreeMonthContact = @ThreeMonthContact,
       ThreeMonthSafelyHoused = @ThreeMonthSafelyHoused, AbusePhysical = @AbusePhysical, AbuseSexual = @AbuseSexual,
       AbuseVerbalPsychological = @AbuseVerbalPsychological, AbuseEconomic = @AbuseEconomic,
       AbusedAsChild = @AbusedAsChild, AbuseWitness = @AbuseWitness, Address = ISNULL(@Address, ''),
       City = ISNULL(@City, ''), State = ISNULL(@State, ''), Zip = ISNULL(@Zip, ''), Phone = ISNULL(@Phone, ''),
       YearsSchooling = @YearsSchooling, NumberChildren = @NumberChildren,
       ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE IntakeID = @IntakeID;
DELETE FROM IntakeStaff WHERE IntakeID = @IntakeID;
DELETE FROM IntakeVictimTypes WHERE IntakeID = @IntakeID;
DELETE FROM IntakePhase WHERE IntakeID = @IntakeID;
DELETE FROM IntakeTasks WHERE IntakeID = @IntakeID;
DELETE FROM Pets WHERE IntakeID = @IntakeID;
GO

CREATE PROCEDURE proc_LinkIntakes           -- @ParticipantID, @GainingIntakeID, @OriginIntakeID
INSERT OR REPLACE INTO LinkedIntakes (GainingIntakeID, OriginIntakeID, ParticipantID)
VALUES (@GainingIntakeID, @OriginIntakeID, @ParticipantID);
GO

CREATE PROCEDURE proc_UnlinkIntakes         -- @ParticipantID, @IntakeID
DELETE FROM LinkedIntakes WHERE GainingIntakeID = @IntakeID;
GO

CREATE PROCEDURE proc_InsertIntakeStaff     -- @IntakeID, @StaffID, @StaffRole
INSERT OR REPLACE INTO IntakeStaff (IntakeID, StaffID, StaffRole) VALUES (@IntakeID, @StaffID, ISNULL(@StaffRole, ''));
GO

CREATE PROCEDURE proc_InsertIntakeVictimType    -- @IntakeID, @VictimTypeID
INSERT OR REPLACE INTO IntakeVictimTypes (IntakeID, VictimTypeID) VALUES (@IntakeID, @VictimTypeID);
GO

CREATE PROCEDURE proc_InsertIntakePhase     -- @IntakeID, @PhaseID, @BeginDate, @ProjectedEnd, @CompletedDate
INSERT OR REPLACE INTO IntakePhase (IntakeID, PhaseID, BeginDate, ProjectedEnd, CompletedDate)
VALUES (@IntakeID, @PhaseID, @BeginDate, @ProjectedEnd, @CompletedDate);
GO

CREATE PROCEDURE proc_InsertIntakeTask      -- @IntakeID, @TaskID, @CompletedDate
INSERT OR REPLACE INTO IntakeTasks (IntakeID, TaskID, CompletedDate) VALUES (@IntakeID, @TaskID, @CompletedDate);
GO

CREATE PROCEDURE proc_InsertPet             -- @IntakeID, @PetTypeID, @Name, @Breed, @IsVaccinated, @IsAbused, @RetainedOnExit
INSERT INTO Pets (IntakeID, PetTypeID, Name, Breed, IsVaccinated, IsAbused, RetainedOnExit)
VALUES (@IntakeID, @PetTypeID, ISNULL(@Name, ''), ISNULL(@Breed, ''), @IsVaccinated, @IsAbused, @RetainedOnExit);
GO

-- New (@IsNew = 1): @ChildIntakeID comes back; else the row is updated and its absences cleared (re-sent in full).
CREATE PROCEDURE proc_SaveChildIntake       -- @IntakeID, @ChildIntakeID in/out, @IsNew, @ChildID, ... ; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO ChildIntakes (ChildID, IntakeID, EntryDate, ExitDate, TanfEligible, SSI, SSDI, TANF, WIC, AHCCCS,
       LowIncomeHousing, KidsCare, FoodStamps, AbusePhysical, AbuseSexual, AbuseVerbalPsychological, AbuseEconomic,
       AbuseWitness, MentalIllness, PhysDisability, DevDisability, ChronicHealthCondition, HIVAIDS, SubstanceAbuseID,
       HealthPlanGoal, HealthImproved, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ChildID, @IntakeID, @EntryDate, @ExitDate, @TanfEligible, @SSI, @SSDI, @TANF, @WIC, @AHCCCS,
       @LowIncomeHousing, @KidsCare, @FoodStamps, @AbusePhysical, @AbuseSexual, @AbuseVerbalPsychological, @AbuseEconomic,
       @AbuseWitness, @MentalIllness, @PhysDisability, @DevDisability, @ChronicHealthCondition, @HIVAIDS,
       ISNULL(@SubstanceAbuseID, 0), @HealthPlanGoal, @HealthImproved, ISNULL(@UserName, ''), @GetDate,
       ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@ChildIntakeID" WHERE @IsNew = 1;
UPDATE ChildIntakes SET ChildID = @ChildID, IntakeID = @IntakeID, EntryDate = @EntryDate, ExitDate = @ExitDate,
       TanfEligible = @TanfEligible, SSI = @SSI, SSDI = @SSDI, TANF = @TANF, WIC = @WIC, AHCCCS = @AHCCCS,
       LowIncomeHousing = @LowIncomeHousing, KidsCare = @KidsCare, FoodStamps = @FoodStamps,
       AbusePhysical = @AbusePhysical, AbuseSexual = @AbuseSexual, AbuseVerbalPsychological = @AbuseVerbalPsychological,
       AbuseEconomic = @AbuseEconomic, AbuseWitness = @AbuseWitness, MentalIllness = @MentalIllness,
       PhysDisability = @PhysDisability, DevDisability = @DevDisability, ChronicHealthCondition = @ChronicHealthCondition,
       HIVAIDS = @HIVAIDS, SubstanceAbuseID = ISNULL(@SubstanceAbuseID, 0), HealthPlanGoal = @HealthPlanGoal,
       HealthImproved = @HealthImproved, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND ChildIntakeID = @ChildIntakeID;
DELETE FROM ChildAbsences WHERE @IsNew = 0 AND ChildIntakeID = @ChildIntakeID;
GO

CREATE PROCEDURE proc_InsertChildAbsence    -- @ChildIntakeID, @DateOut, @DateReturn
INSERT OR REPLACE INTO ChildAbsences (ChildIntakeID, DateOut, DateReturn) VALUES (@ChildIntakeID, @DateOut, @DateReturn);
GO

-- @IntakeID 0: a new intake (its ID comes back); else the intake's shelter, type and entry date change.
CREATE PROCEDURE proc_SaveNewIntake         -- @ShelterID, @IntakeTypeID, @EntryDate, @ParticipantID, @UserName, @IntakeID in/out; out @GetDate
SELECT GETDATE() AS "@GetDate";
UPDATE Intakes SET ShelterID = @ShelterID, IntakeTypeID = @IntakeTypeID, EntryDate = @EntryDate,
       ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE IntakeID = @IntakeID AND ISNULL(@IntakeID, 0) <> 0;
INSERT INTO Intakes (ParticipantID, ShelterID, IntakeTypeID, EntryDate, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @ParticipantID, @ShelterID, @IntakeTypeID, @EntryDate, ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE ISNULL(@IntakeID, 0) = 0;
SELECT last_insert_rowid() AS "@IntakeID" WHERE ISNULL(@IntakeID, 0) = 0;
GO

CREATE PROCEDURE proc_SaveNewChildIntake    -- @ChildID, @IntakeID, @EntryDate, @UserName; out @ChildIntakeID
INSERT INTO ChildIntakes (ChildID, IntakeID, EntryDate, CreatedBy, ModifiedBy)
VALUES (@ChildID, @IntakeID, @EntryDate, ISNULL(@UserName, ''), ISNULL(@UserName, ''));
SELECT last_insert_rowid() AS "@ChildIntakeID";
GO

-- The origin intake's entry data a continuation starts from; then its victim types.
CREATE PROCEDURE proc_GetOriginIntakeData   -- @IntakeID
SELECT DVArrestClient, DVArrestBatterer, PreviousArrestClient, PreviousArrestBatterer, EmergencyMedClient,
       EmergencyMedBatterer, PreviousReport, PoliceReport, ProtectionOrder, PreviousProtectionOrder, LastAbuseDate,
       ISNULL(AbuserRelationshipID, -1) AS AbuserRelationshipID, AbuseEconomic, AbusePhysical, AbuseSexual,
       AbuseVerbalPsychological, AbuseWitness, AbusedAsChild, PregnantDuringDV, MiscarriageDuringDV,
       ISNULL(LanguageID, -1) AS LanguageID, ISNULL(CitizenshipID, -1) AS CitizenshipID,
       ISNULL(MaritalStatusID, -1) AS MaritalStatusID, ISNULL(ReligionID, -1) AS ReligionID, YearsSchooling,
       NumberChildren, Address, City, State, Zip, Phone, ISNULL(CountyID, -1) AS CountyID,
       ISNULL(LocationID, -1) AS LocationID, ISNULL(ReservationID, -1) AS ReservationID, HealthStatus,
       PreviousMedDiscussion, MentalIllness, HIVAIDS, DevDisability, PhysDisability, Allergies, Pregnant,
       ChronicHealthCondition, Medication, ISNULL(SubstanceAbuseID, -1) AS SubstanceAbuseID,
       ISNULL(SubstanceTreatmentID, -1) AS SubstanceTreatmentID, HealthComments, ISNULL(EmploymentID, -1) AS EmploymentID,
       IncomeEntry, SS, SSI, SSDI, TANF, GenPubAssistance, WIC, AHCCCS, Medicare, Medicaid, UnemploymentBenefits,
       EmploymentIncome, VetBenefits, ChildSupport, KidsCare, LowIncomeHousing, FoodStamps, CashAssistance,
       NoFinancialResources, TANF_Eligible, IncomeOther
  FROM Intakes WHERE IntakeID = @IntakeID;
SELECT VictimTypeID FROM IntakeVictimTypes WHERE IntakeID = @IntakeID;
GO

-- The client's live intakes of its kind: participant intakes (1), child intakes (2), abuser intakes (3).
CREATE PROCEDURE proc_GetClientIntakes      -- @ClientID, @ClientTypeID
SELECT i.IntakeID, i.EntryDate, i.ExitDate, ISNULL(i.ShelterID, -1) AS ShelterID, ISNULL(s.ShelterName, '') AS ShelterName,
       ISNULL(i.IntakeTypeID, -1) AS IntakeTypeID, ISNULL(t.Name, '') AS "IntakeType:nvarchar", -1 AS ProgramID,
       '' AS ProgramName
  FROM Intakes i LEFT JOIN Shelters s ON s.ShelterID = i.ShelterID LEFT JOIN xIntakeType t ON t.ID = i.IntakeTypeID
 WHERE @ClientTypeID = 1 AND i.ParticipantID = @ClientID AND i.Deleted = 0
UNION ALL
SELECT ci.ChildIntakeID, ci.EntryDate, ci.ExitDate, ISNULL(i.ShelterID, -1), ISNULL(s.ShelterName, ''),
       ISNULL(i.IntakeTypeID, -1), ISNULL(t.Name, ''), -1, ''
  FROM ChildIntakes ci JOIN Intakes i ON i.IntakeID = ci.IntakeID LEFT JOIN Shelters s ON s.ShelterID = i.ShelterID
  LEFT JOIN xIntakeType t ON t.ID = i.IntakeTypeID
 WHERE @ClientTypeID = 2 AND ci.ChildID = @ClientID AND ci.Deleted = 0
UNION ALL
SELECT a.AbuserIntakeID, a.EntryDate, a.ExitDate, -1, '', -1, '', a.ProgramID, ISNULL(p.ProgramName, '')
  FROM AbuserIntakes a LEFT JOIN Programs p ON p.ProgramID = a.ProgramID
 WHERE @ClientTypeID = 3 AND a.AbuserID = @ClientID AND a.Deleted = 0
 ORDER BY 2 DESC;
GO

-- Saves the intake's phase whether or not a row exists yet: GetIntake lists unstarted phases as not new.
CREATE PROCEDURE proc_SaveIntakePhase       -- @IsNew, @PhaseID, @IntakeID, @BeginDate, @ProjectedEnd, @CompletedDate
INSERT OR REPLACE INTO IntakePhase (IntakeID, PhaseID, BeginDate, ProjectedEnd, CompletedDate)
VALUES (@IntakeID, @PhaseID, @BeginDate, @ProjectedEnd, @CompletedDate);
GO

-- Same for tasks (GetIntake lists uncompleted tasks as not new).
CREATE PROCEDURE proc_SaveIntakeTask        -- @IsNew, @TaskID, @IntakeID, @CompletedDate
INSERT OR REPLACE INTO IntakeTasks (IntakeID, TaskID, CompletedDate) VALUES (@IntakeID, @TaskID, @CompletedDate);
GO

CREATE PROCEDURE proc_GetPhases
SELECT p.PhaseID, p.PhaseName, p.Sequence, p.IntakeTypeID, ISNULL(t.Name, '') AS "IntakeType:nvarchar",
       p.ProjectedLength, p.IsCurrent, p.CreatedBy, p.CreatedDate, p.ModifiedBy, p.ModifiedDate
  FROM Phases p LEFT JOIN xIntakeType t ON t.ID = p.IntakeTypeID
 WHERE p.Deleted = 0 ORDER BY p.IntakeTypeID, p.Sequence, p.PhaseName;
GO

CREATE PROCEDURE proc_SavePhase             -- @PhaseID in/out, @IsNew, @PhaseName, @Sequence, @IntakeTypeID, @ProjectedLength, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Phases (PhaseName, Sequence, IntakeTypeID, ProjectedLength, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@PhaseName, ''), @Sequence, @IntakeTypeID, @ProjectedLength, @IsCurrent, ISNULL(@UserName, ''), @GetDate,
       ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@PhaseID" WHERE @IsNew = 1;
UPDATE Phases SET PhaseName = ISNULL(@PhaseName, ''), Sequence = @Sequence, IntakeTypeID = @IntakeTypeID,
       ProjectedLength = @ProjectedLength, IsCurrent = @IsCurrent, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND PhaseID = @PhaseID;
GO

CREATE PROCEDURE proc_GetTasks
SELECT k.TaskID, k.TaskName, k.IntakeTypeID, ISNULL(t.Name, '') AS "IntakeType:nvarchar", k.DaysToComplete, k.IsCurrent,
       k.CreatedBy, k.CreatedDate, k.ModifiedBy, k.ModifiedDate
  FROM Tasks k LEFT JOIN xIntakeType t ON t.ID = k.IntakeTypeID
 WHERE k.Deleted = 0 ORDER BY k.IntakeTypeID, k.DaysToComplete, k.TaskName;
GO

CREATE PROCEDURE proc_SaveTask              -- @TaskID in/out, @IsNew, @TaskName, @IntakeTypeID, @DaysToComplete, @IsCurrent, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Tasks (TaskName, IntakeTypeID, DaysToComplete, IsCurrent, CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT ISNULL(@TaskName, ''), @IntakeTypeID, @DaysToComplete, @IsCurrent, ISNULL(@UserName, ''), @GetDate,
       ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@TaskID" WHERE @IsNew = 1;
UPDATE Tasks SET TaskName = ISNULL(@TaskName, ''), IntakeTypeID = @IntakeTypeID, DaysToComplete = @DaysToComplete,
       IsCurrent = @IsCurrent, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND TaskID = @TaskID;
GO

-- Tasks and phases of the open intakes (the current ones of the intake type and any attached), then the lists.
CREATE PROCEDURE proc_GetTaskAndPhaseStatus
SELECT i.IntakeID, i.ParticipantID, ISNULL(p.LastName, '') AS LastName, ISNULL(p.FirstName, '') AS FirstName,
       ISNULL(i.ShelterID, -1) AS ShelterID, ISNULL(s.ShelterName, '') AS ShelterName, i.EntryDate, t.TaskID, t.TaskName,
       datetime(i.EntryDate, '+' || t.DaysToComplete || ' days') AS "DueDate:datetime", it.CompletedDate
  FROM Intakes i JOIN Tasks t ON (t.IntakeTypeID = i.IntakeTypeID AND t.IsCurrent = 1 AND t.Deleted = 0)
    OR EXISTS (SELECT 1 FROM IntakeTasks x WHERE x.IntakeID = i.IntakeID AND x.TaskID = t.TaskID)
  LEFT JOIN IntakeTasks it ON it.IntakeID = i.IntakeID AND it.TaskID = t.TaskID
  LEFT JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters s ON s.ShelterID = i.ShelterID
 WHERE i.Deleted = 0 AND i.ExitDate IS NULL ORDER BY i.IntakeID, t.DaysToComplete, t.TaskName;
SELECT i.IntakeID, i.ParticipantID, ISNULL(p.LastName, '') AS LastName, ISNULL(p.FirstName, '') AS FirstName,
       ISNULL(i.ShelterID, -1) AS ShelterID, ISNULL(s.ShelterName, '') AS ShelterName, i.EntryDate, ph.PhaseID,
       ph.PhaseName, ph.Sequence, ph.ProjectedLength, ip.BeginDate, ip.ProjectedEnd, ip.CompletedDate
  FROM Intakes i JOIN Phases ph ON (ph.IntakeTypeID = i.IntakeTypeID AND ph.IsCurrent = 1 AND ph.Deleted = 0)
    OR EXISTS (SELECT 1 FROM IntakePhase x WHERE x.IntakeID = i.IntakeID AND x.PhaseID = ph.PhaseID)
  LEFT JOIN IntakePhase ip ON ip.IntakeID = i.IntakeID AND ip.PhaseID = ph.PhaseID
  LEFT JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters s ON s.ShelterID = i.ShelterID
 WHERE i.Deleted = 0 AND i.ExitDate IS NULL ORDER BY i.IntakeID, ph.Sequence, ph.PhaseName;
SELECT TaskID, TaskName, IntakeTypeID, DaysToComplete, IsCurrent FROM Tasks WHERE Deleted = 0
 ORDER BY IntakeTypeID, DaysToComplete, TaskName;
SELECT PhaseID, PhaseName, Sequence, IntakeTypeID, ProjectedLength, IsCurrent FROM Phases WHERE Deleted = 0
 ORDER BY IntakeTypeID, Sequence, PhaseName;
GO

-- The call (no row: GetCall answers an empty call), its hotline referrals, its services and their staff.
CREATE PROCEDURE proc_GetCall               -- @CallID
SELECT c.ShelterID, c.CallTypeID, c.CallSubjectID, c.ReferralSourceID, c.LocationID, c.CallDate, c.FirstName, c.MI,
       c.LastName, c.Sex, c.Anonymous, c.NumberChildren, c.Note, c.Initials,
       ISNULL((SELECT MIN(ic.IntakeID) FROM IntakeCalls ic WHERE ic.CallID = c.CallID), 0) AS IntakeID, c.TurnAway,
       c.ContactType, c.RequestOutcomeID, c.ReasonDeniedID, c.CreatedBy, c.CreatedDate, c.ModifiedBy, c.ModifiedDate
  FROM Calls c WHERE c.CallID = @CallID;
SELECT HotlineReferralID FROM HotlineReferrals WHERE CallID = @CallID;
SELECT FocusID, NumberStaff, ProgramID, ServiceID, SessionHours, SessionID FROM CallServices
 WHERE CallID = @CallID ORDER BY SessionID;
SELECT s.SessionID, s.StaffID FROM StaffCallService s JOIN CallServices cs ON cs.SessionID = s.SessionID
 WHERE cs.CallID = @CallID;
GO

-- New (@IsNew = 1): @CallID comes back. The shelter request is kept only when one was made (ReasonDeniedID -1 = none);
-- an existing call's referrals and services are cleared (re-sent in full).
CREATE PROCEDURE proc_SaveCall              -- @CallID in/out, @IsNew, call fields, @ShelterRequested, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
INSERT INTO Calls (CallDate, ShelterID, ContactType, CallTypeID, CallSubjectID, ReferralSourceID, LocationID, FirstName,
       MI, LastName, Sex, Anonymous, NumberChildren, Note, Initials, TurnAway, RequestOutcomeID, ReasonDeniedID,
       CreatedBy, CreatedDate, ModifiedBy, ModifiedDate)
SELECT @CallDate, @ShelterID, @ContactType, @CallTypeID, @CallSubjectID, @ReferralSourceID, @LocationID,
       ISNULL(@FirstName, ''), ISNULL(@MI, ''), ISNULL(@LastName, ''), ISNULL(@Sex, ''), @Anonymous, @NumberChildren,
       ISNULL(@Note, ''), ISNULL(@Initials, ''), @TurnAway,
       CASE WHEN @ShelterRequested = 1 THEN @RequestOutcomeID END,
       CASE WHEN @ShelterRequested = 1 AND @ReasonDeniedID <> -1 THEN @ReasonDeniedID END,
       ISNULL(@UserName, ''), @GetDate, ISNULL(@UserName, ''), @GetDate
 WHERE @IsNew = 1;
SELECT last_insert_rowid() AS "@CallID" WHERE @IsNew = 1;
UPDATE Calls SET CallDate = @CallDate, ShelterID = @ShelterID, ContactType = @ContactType, CallTypeID = @CallTypeID,
       CallSubjectID = @CallSubjectID, ReferralSourceID = @ReferralSourceID, LocationID = @LocationID,
       FirstName = ISNULL(@FirstName, ''), MI = ISNULL(@MI, ''), LastName = ISNULL(@LastName, ''), Sex = ISNULL(@Sex, ''),
       Anonymous = @Anonymous, NumberChildren = @NumberChildren, Note = ISNULL(@Note, ''),
       Initials = ISNULL(@Initials, ''), TurnAway = @TurnAway,
       RequestOutcomeID = CASE WHEN @ShelterRequested = 1 THEN @RequestOutcomeID END,
       ReasonDeniedID = CASE WHEN @ShelterRequested = 1 AND @ReasonDeniedID <> -1 THEN @ReasonDeniedID END,
       ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = @GetDate
 WHERE @IsNew = 0 AND CallID = @CallID;
DELETE FROM HotlineReferrals WHERE @IsNew = 0 AND CallID = @CallID;
DELETE FROM StaffCallService WHERE @IsNew = 0 AND SessionID IN (SELECT SessionID FROM CallServices WHERE CallID = @CallID);
DELETE FROM CallServices WHERE @IsNew = 0 AND CallID = @CallID;
GO

CREATE PROCEDURE proc_InsertHotlineReferral -- @CallID, @HotlineReferralID
INSERT OR REPLACE INTO HotlineReferrals (CallID, HotlineReferralID) VALUES (@CallID, @HotlineReferralID);
GO

CREATE PROCEDURE proc_InsertCallService     -- @CallID, @ProgramID, @ServiceID, @FocusID, @SessionHours, @NumberStaff; out @SessionID
INSERT INTO CallServices (CallID, ProgramID, ServiceID, FocusID, SessionHours, NumberStaff)
VALUES (@CallID, @ProgramID, @ServiceID, @FocusID, ISNULL(@SessionHours, 0), ISNULL(@NumberStaff, 0));
SELECT last_insert_rowid() AS "@SessionID";
GO

CREATE PROCEDURE proc_InsertStaffCallService    -- @StaffID, @SessionID
INSERT OR REPLACE INTO StaffCallService (SessionID, StaffID) VALUES (@SessionID, @StaffID);
GO

-- Live calls and walk-ins of the period, by call date (@ByCallDate = 1) or by last change.
CREATE PROCEDURE proc_GetCallsAndWalkIns    -- @FromDate, @ToDate, @ByCallDate
SELECT c.CallID, c.CallDate, c.ContactType, (c.ContactType = 1) AS "WalkIn:bit", c.ShelterID,
       ISNULL(s.ShelterName, '') AS ShelterName, c.CallTypeID, ISNULL(ct.Name, '') AS "CallType:nvarchar", c.CallSubjectID,
       ISNULL(cs.Name, '') AS "CallSubject:nvarchar", c.FirstName, c.MI, c.LastName, c.Sex, c.Anonymous, c.NumberChildren,
       c.Initials, c.TurnAway, c.NoShow, c.RequestOutcomeID, c.ReasonDeniedID,
       ISNULL((SELECT MIN(ic.IntakeID) FROM IntakeCalls ic WHERE ic.CallID = c.CallID), 0) AS IntakeID,
       c.CreatedBy, c.CreatedDate, c.ModifiedBy, c.ModifiedDate
  FROM Calls c LEFT JOIN Shelters s ON s.ShelterID = c.ShelterID LEFT JOIN xCallType ct ON ct.ID = c.CallTypeID
  LEFT JOIN xCallSubject cs ON cs.ID = c.CallSubjectID
 WHERE c.Deleted = 0 AND CASE WHEN @ByCallDate = 1 THEN c.CallDate ELSE c.ModifiedDate END BETWEEN @FromDate AND @ToDate
 ORDER BY c.CallDate, c.CallID;
GO

CREATE PROCEDURE proc_ChangeCallToNoShow    -- @CallID, @UserName
UPDATE Calls SET NoShow = 1, ModifiedBy = ISNULL(@UserName, ''), ModifiedDate = GETDATE() WHERE CallID = @CallID;
GO

-- One call per intake: the link replaces the intake's earlier one.
CREATE PROCEDURE proc_LinkIntakeToCall      -- @IntakeID, @CallID, @UserName; out @GetDate
SELECT GETDATE() AS "@GetDate";
DELETE FROM IntakeCalls WHERE IntakeID = @IntakeID;
INSERT INTO IntakeCalls (IntakeID, CallID, CreatedBy, CreatedDate) VALUES (@IntakeID, @CallID, ISNULL(@UserName, ''), @GetDate);
GO

-- Live calls of the period with a shelter request not denied, not turned away or no-show, that no intake links to.
CREATE PROCEDURE proc_GetUnlinkedIntakeCalls    -- @FromDate, @ToDate
SELECT c.CallID, c.CallDate, c.ContactType, (c.ContactType = 1) AS "WalkIn:bit", c.ShelterID,
       ISNULL(s.ShelterName, '') AS ShelterName, c.FirstName, c.MI, c.LastName, c.Sex, c.Anonymous, c.NumberChildren,
       c.Initials, c.RequestOutcomeID, c.CreatedBy, c.CreatedDate, c.ModifiedBy, c.ModifiedDate
  FROM Calls c LEFT JOIN Shelters s ON s.ShelterID = c.ShelterID
 WHERE c.Deleted = 0 AND c.NoShow = 0 AND c.TurnAway = 0 AND c.RequestOutcomeID IS NOT NULL AND c.ReasonDeniedID IS NULL
   AND c.CallDate BETWEEN @FromDate AND @ToDate
   AND NOT EXISTS (SELECT 1 FROM IntakeCalls ic WHERE ic.CallID = c.CallID)
 ORDER BY c.CallDate, c.CallID;
GO

-- Live intakes entered in the period that no call links to.
CREATE PROCEDURE proc_GetUnlinkedIntakes    -- @FromDate, @ToDate
SELECT i.IntakeID, i.ParticipantID, ISNULL(p.LastName, '') AS LastName, ISNULL(p.FirstName, '') AS FirstName,
       ISNULL(p.MI, '') AS MI, i.EntryDate, ISNULL(i.ShelterID, -1) AS ShelterID, ISNULL(s.ShelterName, '') AS ShelterName,
       ISNULL(i.IntakeTypeID, -1) AS IntakeTypeID, i.CreatedBy, i.CreatedDate, i.ModifiedBy, i.ModifiedDate
  FROM Intakes i LEFT JOIN Participants p ON p.ParticipantID = i.ParticipantID LEFT JOIN Shelters s ON s.ShelterID = i.ShelterID
 WHERE i.Deleted = 0 AND i.EntryDate BETWEEN @FromDate AND @ToDate
   AND NOT EXISTS (SELECT 1 FROM IntakeCalls ic WHERE ic.IntakeID = i.IntakeID)
 ORDER BY i.EntryDate, i.IntakeID;
GO

-- The lists the hotline's call services are chosen from.
CREATE PROCEDURE proc_GetServicesProgramsFocuses
SELECT ServiceID, ServiceName, IsGroup, IsFamily, ByPhone, InPerson FROM Services WHERE Active = 1 ORDER BY ServiceName;
SELECT ProgramID, ProgramName FROM Programs WHERE Active = 1 ORDER BY ProgramName;
SELECT FocusID, Focus FROM Focus WHERE IsCurrent = 1 AND Deleted = 0 ORDER BY Focus;
GO
