/*
 * Writes one intake record and its dependent rows to SQL Server and reports the outcome as a
 * SaveResult instead of throwing. SaveIntake first builds the proc_UpdateIntake parameter list
 * from the Intake, turning -1 sentinels and empty nullables into NULL or fixed defaults. It then
 * opens one serializable transaction and reuses a single SqlCommand for a fixed sequence of
 * procedures: link or unlink, staff, victim types, phases, tasks, pets, child intakes and child
 * absences. The child absence step must come after the child intake step, because new child
 * intakes get their database IDs written back onto the objects there. Any exception once the try
 * block is entered rolls back every call made so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using RaltaZo.Shared;

namespace RaltaZo.Server
{
    partial class DataManager : RaltaZo.Shared.IDataManager
    {
        #region SaveIntake
        /// <summary>
        /// Saves the intake identified by intake.IntakeID and returns a SaveResult whose OK,
        /// Message, ModifiedDate and ID describe the outcome. Only work inside the try block is
        /// caught. The proc_UpdateIntake parameters are built before it, so a null intake or
        /// saveArg, or any exception while reading their properties, propagates to the caller
        /// instead of producing OK = false.
        /// </summary>
        public SaveResult SaveIntake(Intake intake, SaveArg saveArg)
        {
            // returnItem is filled in along the way. ModifiedDate and ID are set right after
            // proc_UpdateIntake, and OK and Message are set at the end of the try or in a catch,
            // so both outcomes set OK explicitly whatever the constructor argument does.
            SaveResult returnItem = new SaveResult(true);
            // The connection string is serverInfo followed directly by whatever Credentials
            // returns for saveArg.ConnectString, with nothing in between. The using block disposes
            // the connection even if an exception escapes before the try below.
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // The one command object serves every procedure in this method. Each later
                    // step replaces CommandText and clears Parameters before adding its own.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_UpdateIntake";
                    cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                    cmd.Parameters.AddWithValue("@ParticipantID", intake.ParticipantID);
                    // A ShelterID of -1 is sent as NULL. LanguageID, CitizenshipID, CountyID and
                    // LocationID use the same -1 to NULL mapping below, while for ReligionID,
                    // ReservationID, EmploymentID and EmploymentExitID a -1 is replaced by the
                    // literal 1 instead.
                    if (intake.ShelterID == -1)
                    {
                        cmd.Parameters.AddWithValue("@ShelterID", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ShelterID", intake.ShelterID);
                    }
                    cmd.Parameters.AddWithValue("@IntakeTypeID", intake.IntakeTypeID);
                    // Nullable IDs are handled field by field. A missing AbuserRelationshipID
                    // becomes 1, a missing SubstanceAbuseID or SubstanceTreatmentID becomes 0, and
                    // MaritalStatusID, CourtOutcomeID and the exit IDs become NULL. When a value
                    // is present, boxing the nullable yields the plain underlying value, so
                    // AddWithValue infers the parameter type from it.
                    if (intake.AbuserRelationshipID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@AbuserRelationshipID", intake.AbuserRelationshipID);
                    }
                    else
                    {
                        // Unlike MaritalStatusID just below, a missing abuser relationship does
                        // not become NULL; the procedure receives the literal 1.
                        cmd.Parameters.AddWithValue("@AbuserRelationshipID", 1);
                    }
                    if (intake.MaritalStatusID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@MaritalStatusID", intake.MaritalStatusID);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@MaritalStatusID", DBNull.Value);
                    }
                    if (intake.LanguageID == -1)
                    {
                        cmd.Parameters.AddWithValue("@LanguageID", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@LanguageID", intake.LanguageID);
                    }
                    if (intake.CitizenshipID == -1)
                    {
                        cmd.Parameters.AddWithValue("@CitizenshipID", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@CitizenshipID", intake.CitizenshipID);
                    }
                    if (intake.ReligionID == -1)
                    {
                        cmd.Parameters.AddWithValue("@ReligionID", 1);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ReligionID", intake.ReligionID);
                    }
                    if (intake.CountyID == -1)
                    {
                        cmd.Parameters.AddWithValue("@CountyID", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@CountyID", intake.CountyID);
                    }
                    if (intake.ReservationID == -1)
                    {
                        cmd.Parameters.AddWithValue("@ReservationID", 1);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ReservationID", intake.ReservationID);
                    }
                    if (intake.SubstanceAbuseID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@SubstanceAbuseID", intake.SubstanceAbuseID);
                    }
                    else
                    {
                        // A missing value here is sent as 0, which differs both from NULL and from
                        // the 1 used as the fallback for other fields.
                        cmd.Parameters.AddWithValue("@SubstanceAbuseID", 0);
                    }
                    if (intake.SubstanceTreatmentID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@SubstanceTreatmentID", intake.SubstanceTreatmentID);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@SubstanceTreatmentID", 0);
                    }
                    if (intake.LocationID == -1)
                    {
                        cmd.Parameters.AddWithValue("@LocationID", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@LocationID", intake.LocationID);
                    }
                    if (intake.CourtOutcomeID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@CourtOutcomeID", intake.CourtOutcomeID);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@CourtOutcomeID", DBNull.Value);
                    }
                    // The three exit IDs are independent of ExitDate. Each one is NULL only when
                    // its own nullable is empty, so an intake can carry an exit reason without an
                    // exit date or the other way round.
                    if (intake.ExitDestinationID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@ExitDestinationID", intake.ExitDestinationID);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ExitDestinationID", DBNull.Value);
                    }
                    if (intake.ExitReasonID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@ExitReasonID", intake.ExitReasonID);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ExitReasonID", DBNull.Value);
                    }
                    if (intake.ExitHousingID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@ExitHousingID", intake.ExitHousingID);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ExitHousingID", DBNull.Value);
                    }
                    if (intake.EmploymentID == -1)
                    {
                        cmd.Parameters.AddWithValue("@EmploymentID", 1);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@EmploymentID", intake.EmploymentID);
                    }
                    if (intake.EmploymentExitID == -1)
                    {
                        cmd.Parameters.AddWithValue("@EmploymentExitID", 1);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@EmploymentExitID", intake.EmploymentExitID);
                    }
                    // PriorResidenceID, ReferralSourceID, the two flags and EntryDate are passed
                    // exactly as the Intake holds them, with no -1 or null mapping. A -1 here
                    // reaches the procedure as -1.
                    cmd.Parameters.AddWithValue("@PriorResidenceID", intake.PriorResidenceID);
                    cmd.Parameters.AddWithValue("@ReferralSourceID", intake.ReferralSourceID);
                    cmd.Parameters.AddWithValue("@IsContinuation", intake.IsContinuation);
                    cmd.Parameters.AddWithValue("@IsHighRisk", intake.IsHighRisk);
                    cmd.Parameters.AddWithValue("@EntryDate", intake.EntryDate);
                    // ExitDate is sent as NULL until the intake has one. The same HasValue test
                    // guards LastAbuseDate, PermanentSafeHousing and the income, schooling and
                    // child count fields further down.
                    if (!intake.ExitDate.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@ExitDate", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ExitDate", intake.ExitDate);
                    }
                    cmd.Parameters.AddWithValue("@PoliceReport", intake.PoliceReport);
                    cmd.Parameters.AddWithValue("@PreviousReport", intake.PreviousReport);
                    cmd.Parameters.AddWithValue("@DVArrestClient", intake.DVArrestClient);
                    cmd.Parameters.AddWithValue("@DVArrestBatterer", intake.DVArrestBatterer);
                    cmd.Parameters.AddWithValue("@PreviousArrestClient", intake.PreviousArrestClient);
                    cmd.Parameters.AddWithValue("@PreviousArrestBatterer", intake.PreviousArrestBatterer);
                    cmd.Parameters.AddWithValue("@CurrentProtectionOrder", intake.CurrentProtectionOrder);
                    cmd.Parameters.AddWithValue("@PreviousProtectionOrder", intake.PreviousProtectionOrder);
                    cmd.Parameters.AddWithValue("@EmergencyMedClient", intake.EmergencyMedClient);
                    cmd.Parameters.AddWithValue("@EmergencyMedBatterer", intake.EmergencyMedBatterer);
                    cmd.Parameters.AddWithValue("@CourtCase", intake.CourtCase);
                    cmd.Parameters.AddWithValue("@ProtectionOrder", intake.ProtectionOrder);
                    cmd.Parameters.AddWithValue("@StillInRelationship", intake.StillInRelationship);
                    cmd.Parameters.AddWithValue("@IsAbuserVeteran", intake.IsAbuserVeteran);
                    if (intake.LastAbuseDate.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@LastAbuseDate", intake.LastAbuseDate);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@LastAbuseDate", DBNull.Value);
                    }
                    cmd.Parameters.AddWithValue("@ExtensionWavier", intake.ExtensionWavier);
                    cmd.Parameters.AddWithValue("@TANF_Eligible", intake.TANF_Eligible);
                    cmd.Parameters.AddWithValue("@SSI", intake.SSI);
                    cmd.Parameters.AddWithValue("@SSDI", intake.SSDI);
                    cmd.Parameters.AddWithValue("@SS", intake.SS);
                    cmd.Parameters.AddWithValue("@GenPubAssistance", intake.GenPubAssistance);
                    cmd.Parameters.AddWithValue("@TANF", intake.TANF);
                    cmd.Parameters.AddWithValue("@ChildSupport", intake.ChildSupport);
                    cmd.Parameters.AddWithValue("@VetBenefits", intake.VetBenefits);
                    cmd.Parameters.AddWithValue("@EmploymentIncome", intake.EmploymentIncome);
                    cmd.Parameters.AddWithValue("@UnemploymentBenefits", intake.UnemploymentBenefits);
                    cmd.Parameters.AddWithValue("@Medicare", intake.Medicare);
                    cmd.Parameters.AddWithValue("@Medicaid", intake.Medicaid);
                    cmd.Parameters.AddWithValue("@FoodStamps", intake.FoodStamps);
                    cmd.Parameters.AddWithValue("@NoFinancialResources", intake.NoFinancialResources);
                    cmd.Parameters.AddWithValue("@WIC", intake.WIC);
                    cmd.Parameters.AddWithValue("@LowIncomeHousing", intake.LowIncomeHousing);
                    cmd.Parameters.AddWithValue("@KidsCare", intake.KidsCare);
                    cmd.Parameters.AddWithValue("@AHCCCS", intake.AHCCCS);
                    cmd.Parameters.AddWithValue("@CashAssistance", intake.CashAssistance);
                    cmd.Parameters.AddWithValue("@IncomeOther", intake.IncomeOther);
                    // The procedure binds by parameter name, and those names need not match the
                    // Intake property casing. For example, @SSIExit is fed from SSIexit, @TANFExit
                    // from TANFexit, and later @AbusedAsChild from AbuseAsChild. A name the
                    // procedure does not declare makes ExecuteNonQuery throw a SqlException, which
                    // rolls the save back.
                    cmd.Parameters.AddWithValue("@SSIExit", intake.SSIexit);
                    cmd.Parameters.AddWithValue("@SSDIExit", intake.SSDIexit);
                    cmd.Parameters.AddWithValue("@SSExit", intake.SSexit);
                    cmd.Parameters.AddWithValue("@GenPubAssistanceExit", intake.GenPubAssistanceExit);
                    cmd.Parameters.AddWithValue("@TANFExit", intake.TANFexit);
                    cmd.Parameters.AddWithValue("@ChildSupportExit", intake.ChildSupportExit);
                    cmd.Parameters.AddWithValue("@VetBenefitsExit", intake.VetBenefitsExit);
                    cmd.Parameters.AddWithValue("@EmploymentIncomeExit", intake.EmploymentIncomeExit);
                    cmd.Parameters.AddWithValue("@UnemploymentBenefitsExit", intake.UnemploymentBenefitsExit);
                    cmd.Parameters.AddWithValue("@MedicareExit", intake.MedicareExit);
                    cmd.Parameters.AddWithValue("@MedicaidExit", intake.MedicaidExit);
                    cmd.Parameters.AddWithValue("@FoodStampsExit", intake.FoodStampsExit);
                    cmd.Parameters.AddWithValue("@NoFinancialResourcesExit", intake.NoFinancialResourcesExit);
                    cmd.Parameters.AddWithValue("@WICExit", intake.WICexit);
                    cmd.Parameters.AddWithValue("@LowIncomeHousingExit", intake.LowIncomeHousingExit);
                    cmd.Parameters.AddWithValue("@KidsCareExit", intake.KidsCareExit);
                    cmd.Parameters.AddWithValue("@AHCCCSExit", intake.AHCCCSexit);
                    cmd.Parameters.AddWithValue("@CashAssistanceExit", intake.CashAssistanceExit);
                    cmd.Parameters.AddWithValue("@IncomeOtherExit", intake.IncomeOtherExit);
                    // The health, goal and outcome values from here to @ThreeMonthSafelyHoused go
                    // through unchanged; nothing in this method checks them against each other or
                    // against ExitDate.
                    cmd.Parameters.AddWithValue("@HealthStatus", intake.HealthStatus);
                    cmd.Parameters.AddWithValue("@HealthComments", intake.HealthComments);
                    cmd.Parameters.AddWithValue("@Medication", intake.Medication);
                    cmd.Parameters.AddWithValue("@MentalIllness", intake.MentalIllness);
                    cmd.Parameters.AddWithValue("@PhysDisability", intake.PhysDisability);
                    cmd.Parameters.AddWithValue("@DevDisability", intake.DevDisability);
                    cmd.Parameters.AddWithValue("@HIVAIDS", intake.HIVAIDS);
                    cmd.Parameters.AddWithValue("@Pregnant", intake.Pregnant);
                    cmd.Parameters.AddWithValue("@ChronicHealthCondition", intake.ChronicHealthCondition);
                    cmd.Parameters.AddWithValue("@Deaf", intake.Deaf);
                    cmd.Parameters.AddWithValue("@IncomeIncreased", intake.IncomeIncreased);
                    cmd.Parameters.AddWithValue("@EducationGoals", intake.EducationGoals);
                    cmd.Parameters.AddWithValue("@EducationImproved", intake.EducationImproved);
                    cmd.Parameters.AddWithValue("@HealthPlanGoals", intake.HealthPlanGoals);
                    cmd.Parameters.AddWithValue("@HealthImproved", intake.HealthImproved);
                    cmd.Parameters.AddWithValue("@HasSafetyPlan", intake.HasSafetyPlan);
                    cmd.Parameters.AddWithValue("@AccessResources", intake.AccessResources);
                    cmd.Parameters.AddWithValue("@ServicesHelped", intake.ServicesHelped);
                    cmd.Parameters.AddWithValue("@EmployedAfterExit", intake.EmployedAfterExit);
                    cmd.Parameters.AddWithValue("@SafeHousing", intake.SafeHousing);
                    cmd.Parameters.AddWithValue("@ThreeMonthContact", intake.ThreeMonthContact);
                    cmd.Parameters.AddWithValue("@ThreeMonthSafelyHoused", intake.ThreeMonthSafelyHoused);
                    if (!intake.PermanentSafeHousing.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@PermanentSafeHousing", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@PermanentSafeHousing", intake.PermanentSafeHousing);
                    }
                    cmd.Parameters.AddWithValue("@Allergies", intake.Allergies);
                    cmd.Parameters.AddWithValue("@PreviousMedDiscussion", intake.PreviousMedDiscussion);
                    cmd.Parameters.AddWithValue("@PregnantDuringDV", intake.PregnantDuringDV);
                    cmd.Parameters.AddWithValue("@MiscarriageDuringDV", intake.MiscarriageDuringDV);
                    cmd.Parameters.AddWithValue("@AbusePhysical", intake.AbusePhysical);
                    cmd.Parameters.AddWithValue("@AbuseSexual", intake.AbuseSexual);
                    cmd.Parameters.AddWithValue("@AbuseVerbalPsychological", intake.AbuseVerbalPsychological);
                    cmd.Parameters.AddWithValue("@AbuseEconomic", intake.AbuseEconomic);
                    cmd.Parameters.AddWithValue("@AbusedAsChild", intake.AbuseAsChild);
                    cmd.Parameters.AddWithValue("@AbuseWitness", intake.AbuseWitness);
                    cmd.Parameters.AddWithValue("@Address", intake.Address);
                    cmd.Parameters.AddWithValue("@City", intake.City);
                    cmd.Parameters.AddWithValue("@State", intake.State);
                    cmd.Parameters.AddWithValue("@Zip", intake.Zip);
                    cmd.Parameters.AddWithValue("@Phone", intake.Phone);
                    // These four nullables become NULL when empty, so zero and unknown stay
                    // distinct. For example, a NumberChildren of 0 is sent as 0, while no value
                    // sends NULL.
                    if (intake.IncomeEntry.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@IncomeEntry", intake.IncomeEntry);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@IncomeEntry", DBNull.Value);
                    }
                    if (intake.IncomeExit.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@IncomeExit", intake.IncomeExit);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@IncomeExit", DBNull.Value);
                    }
                    if (intake.YearsSchooling.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@YearsSchooling", intake.YearsSchooling);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@YearsSchooling", DBNull.Value);
                    }
                    if (intake.NumberChildren.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@NumberChildren", intake.NumberChildren);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@NumberChildren", DBNull.Value);
                    }
                    // The entry and exit completion flags are sent as the Intake holds them; this
                    // method never computes them.
                    cmd.Parameters.AddWithValue("@EntryDataComplete", intake.EntryDataComplete);
                    cmd.Parameters.AddWithValue("@ExitDataComplete", intake.ExitDataComplete);
                    // The saving user's name comes from saveArg, not from the intake. It is added
                    // again for every child intake save below.
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    // @GetDate is the only output of proc_UpdateIntake read here; its value
                    // becomes returnItem.ModifiedDate after the call.
                    SqlParameter getDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    getDate.Direction = ParameterDirection.Output;
                    // trans stays null if Open or BeginTransaction throws, which is why both catch
                    // blocks test it before rolling back.
                    SqlTransaction trans = null;
                    try
                    {
                        conn.Open();
                        // Serializable isolation keeps the locks taken by the procedures until
                        // Commit or Rollback, and every call below runs in this one transaction,
                        // so the update and all inserts succeed or are undone together.
                        trans = conn.BeginTransaction(IsolationLevel.Serializable);
                        // ADO.NET throws on execute if a command on a connection with a pending
                        // local transaction has no Transaction set. Because cmd is reused, this
                        // one assignment covers every later procedure call.
                        cmd.Transaction = trans;
                        cmd.ExecuteNonQuery();
                        // The cast unboxes the output directly, so a NULL @GetDate would throw
                        // InvalidCastException, land in the general catch and roll the whole save
                        // back. ID is taken from the incoming intake, not returned by the
                        // database.
                        returnItem.ModifiedDate = (DateTime)getDate.Value;
                        returnItem.ID = intake.IntakeID;
                        // An intake is linked only when it is a continuation and also names an
                        // origin; every other case goes through proc_UnlinkIntakes. For example,
                        // IsContinuation true with OriginIntakeID null takes the else branch and
                        // unlinks.
                        if (intake.IsContinuation && intake.OriginIntakeID.HasValue)
                        {
                            // Clearing first is required, because otherwise the dozens of
                            // proc_UpdateIntake parameters would be sent to the next procedure as
                            // well.
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_LinkIntakes";
                            cmd.Parameters.AddWithValue("@ParticipantID", intake.ParticipantID);
                            cmd.Parameters.AddWithValue("@GainingIntakeID", intake.IntakeID);
                            // HasValue was already tested in the condition, so GetValueOrDefault
                            // returns the actual origin ID here.
                            cmd.Parameters.AddWithValue("@OriginIntakeID", intake.OriginIntakeID.GetValueOrDefault());
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_UnlinkIntakes";
                            cmd.Parameters.AddWithValue("@ParticipantID", intake.ParticipantID);
                            cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                            cmd.ExecuteNonQuery();
                        }
                        // The Count > 0 guards skip setting up a procedure that would run zero
                        // times. Each collection is dereferenced directly, so a null collection
                        // throws NullReferenceException and rolls the save back.
                        if (intake.IntakeStaff.Count > 0)
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_InsertIntakeStaff";
                            cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                            // The parameters are created once and only their values change per
                            // entry, so the command runs once per row. Each IntakeStaff pair gives
                            // one proc_InsertIntakeStaff call, with the key as @StaffID and the
                            // value as @StaffRole.
                            SqlParameter staffID = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                            SqlParameter staffRole = cmd.Parameters.Add("@StaffRole", SqlDbType.VarChar);
                            foreach (KeyValuePair<int, string> is1 in intake.IntakeStaff)
                            {
                                staffID.Value = is1.Key;
                                staffRole.Value = is1.Value;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        if (intake.VictimTypeID.Count > 0)
                        {
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_InsertIntakeVictimType";
                            cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                            SqlParameter vt = cmd.Parameters.Add("@VictimTypeID", SqlDbType.Int);
                            // There is one proc_InsertIntakeVictimType call per element, in
                            // enumeration order, so a duplicated ID is sent as many times as it
                            // appears.
                            foreach (int id in intake.VictimTypeID)
                            {
                                vt.Value = id;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        if (intake.IntakePhases.Count > 0)
                        {
                            // Setting CommandText before Clear here, and after it elsewhere, makes
                            // no difference, since the two do not depend on each other.
                            cmd.CommandText = "proc_InsertIntakePhase";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                            SqlParameter PhaseID = cmd.Parameters.Add("@PhaseID", SqlDbType.Int);
                            // The phase dates go out as SmallDateTime, which stores minute
                            // precision and a narrower range than DateTime. Seconds are rounded
                            // away, and a date outside that range fails the execute and rolls the
                            // save back.
                            SqlParameter BeginDate = cmd.Parameters.Add("@BeginDate", SqlDbType.SmallDateTime);
                            SqlParameter ProjectedEnd = cmd.Parameters.Add("@ProjectedEnd", SqlDbType.SmallDateTime);
                            SqlParameter CompletedDate = cmd.Parameters.Add("@CompletedDate", SqlDbType.SmallDateTime);

                            foreach (IntakePhase ip in intake.IntakePhases)
                            {
                                // Only phases with a BeginDate are written. A phase whose
                                // BeginDate is null is skipped entirely, even if it has projected
                                // or completed dates. ProjectedEnd and CompletedDate each fall
                                // back to NULL when absent.
                                if (ip.BeginDate.HasValue)
                                {
                                    PhaseID.Value = ip.PhaseID;
                                    BeginDate.Value = ip.BeginDate;
                                    if (!ip.ProjectedEnd.HasValue)
                                    {
                                        ProjectedEnd.Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        ProjectedEnd.Value = ip.ProjectedEnd.GetValueOrDefault();
                                    }
                                    if (!ip.CompletedDate.HasValue)
                                    {
                                        CompletedDate.Value = DBNull.Value;
                                    }
                                    else
                                    {
                                        CompletedDate.Value = ip.CompletedDate.GetValueOrDefault();
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        if (intake.IntakeTasks.Count > 0)
                        {
                            cmd.CommandText = "proc_InsertIntakeTask";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                            SqlParameter TaskID = cmd.Parameters.Add("@TaskID", SqlDbType.Int);
                            SqlParameter TaskCompletedDate = cmd.Parameters.Add("@CompletedDate", SqlDbType.SmallDateTime);
                            foreach (IntakeTask it in intake.IntakeTasks)
                            {
                                // Only tasks with a CompletedDate are written. For example, three
                                // tasks of which one has a CompletedDate give exactly one
                                // proc_InsertIntakeTask call.
                                if (it.CompletedDate.HasValue)
                                {
                                    TaskCompletedDate.Value = it.CompletedDate.GetValueOrDefault();
                                    TaskID.Value = it.TaskID;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        if (intake.Pets.Count > 0)
                        {
                            cmd.CommandText = "proc_InsertPet";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                            SqlParameter PetTypeID = cmd.Parameters.Add("@PetTypeID", SqlDbType.Int);
                            SqlParameter PetName = cmd.Parameters.Add("@Name", SqlDbType.VarChar);
                            SqlParameter PetBreed = cmd.Parameters.Add("@Breed", SqlDbType.VarChar);
                            SqlParameter PetIsVaccinated = cmd.Parameters.Add("@IsVaccinated", SqlDbType.Bit);
                            SqlParameter PetIsAbused = cmd.Parameters.Add("@IsAbused", SqlDbType.Bit);
                            SqlParameter PetRetainedOnExit = cmd.Parameters.Add("@RetainedOnExit", SqlDbType.Bit);
                            // Unlike phases and tasks, every pet is written. Only RetainedOnExit
                            // is optional, and it becomes NULL when unknown.
                            foreach (Pet p in intake.Pets)
                            {
                                PetTypeID.Value = p.PetTypeID;
                                PetName.Value = p.Name;
                                PetBreed.Value = p.Breed;
                                PetIsVaccinated.Value = p.IsVaccinated;
                                PetIsAbused.Value = p.IsAbused;
                                if (p.RetainedOnExit.HasValue)
                                {
                                    PetRetainedOnExit.Value = p.RetainedOnExit;
                                }
                                else
                                {
                                    PetRetainedOnExit.Value = DBNull.Value;
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // The child intake parameters are set up even when ChildIntakes is empty;
                        // the loop then runs zero times and nothing executes. CommandText switches
                        // to proc_SaveChildIntake only inside the loop, right before each execute.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                        SqlParameter childIntakeID = cmd.Parameters.Add("@ChildIntakeID", SqlDbType.Int);
                        // @ChildIntakeID is InputOutput: the current ChildIntakeID goes in, and
                        // the procedure's value comes back through the same parameter, which is
                        // read below for new child intakes.
                        childIntakeID.Direction = ParameterDirection.InputOutput;
                        // These parameters get no value yet. Every one of them is assigned inside
                        // the loop before each execute, so no value carries over from the previous
                        // child.
                        cmd.Parameters.Add("@IsNew", SqlDbType.Bit);
                        cmd.Parameters.Add("@ChildID", SqlDbType.Int);
                        cmd.Parameters.Add("@EntryDate", SqlDbType.SmallDateTime);
                        cmd.Parameters.Add("@ExitDate", SqlDbType.SmallDateTime);
                        cmd.Parameters.Add("@TanfEligible", SqlDbType.Bit);
                        cmd.Parameters.Add("@SSI", SqlDbType.Bit);
                        cmd.Parameters.Add("@SSDI", SqlDbType.Bit);
                        cmd.Parameters.Add("@TANF", SqlDbType.Bit);
                        cmd.Parameters.Add("@WIC", SqlDbType.Bit);
                        cmd.Parameters.Add("@AHCCCS", SqlDbType.Bit);
                        cmd.Parameters.Add("@LowIncomeHousing", SqlDbType.Bit);
                        cmd.Parameters.Add("@KidsCare", SqlDbType.Bit);
                        cmd.Parameters.Add("@FoodStamps", SqlDbType.Bit);
                        cmd.Parameters.Add("@AbusePhysical", SqlDbType.Bit);
                        cmd.Parameters.Add("@AbuseSexual", SqlDbType.Bit);
                        cmd.Parameters.Add("@AbuseVerbalPsychological", SqlDbType.Bit);
                        cmd.Parameters.Add("@AbuseEconomic", SqlDbType.Bit);
                        cmd.Parameters.Add("@AbuseWitness", SqlDbType.Bit);
                        cmd.Parameters.Add("@MentalIllness", SqlDbType.Bit);
                        cmd.Parameters.Add("@PhysDisability", SqlDbType.Bit);
                        cmd.Parameters.Add("@DevDisability", SqlDbType.Bit);
                        cmd.Parameters.Add("@ChronicHealthCondition", SqlDbType.Bit);
                        cmd.Parameters.Add("@HIVAIDS", SqlDbType.Bit);
                        cmd.Parameters.Add("@SubstanceAbuseID", SqlDbType.Int);
                        cmd.Parameters.Add("@HealthPlanGoal", SqlDbType.Bit);
                        cmd.Parameters.Add("@HealthImproved", SqlDbType.Bit);
                        cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                        // getDate now refers to the child save's @GetDate output. The earlier
                        // parameter was removed by Clear, and its value is already stored in
                        // ModifiedDate.
                        getDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                        getDate.Direction = ParameterDirection.Output;
                        foreach (ChildIntake ci in intake.ChildIntakes)
                        {
                            // Child intakes that are neither new nor changed are skipped, so their
                            // rows are not sent.
                            if (ci.IsNew || ci.IsChanged)
                            {
                                cmd.CommandText = "proc_SaveChildIntake";
                                childIntakeID.Value = ci.ChildIntakeID;
                                cmd.Parameters["@IsNew"].Value = ci.IsNew;
                                cmd.Parameters["@ChildID"].Value = ci.ChildID;
                                cmd.Parameters["@EntryDate"].Value = ci.EntryDate;
                                if (ci.ExitDate.HasValue)
                                {
                                    cmd.Parameters["@ExitDate"].Value = ci.ExitDate;
                                }
                                else
                                {
                                    cmd.Parameters["@ExitDate"].Value = DBNull.Value;
                                }
                                cmd.Parameters["@SSI"].Value = ci.SSI;
                                cmd.Parameters["@SSDI"].Value = ci.SSDI;
                                cmd.Parameters["@TanfEligible"].Value = ci.TanfEligible;
                                cmd.Parameters["@TANF"].Value = ci.TANF;
                                cmd.Parameters["@WIC"].Value = ci.WIC;
                                cmd.Parameters["@AHCCCS"].Value = ci.AHCCCS;
                                cmd.Parameters["@LowIncomeHousing"].Value = ci.LowIncomeHousing;
                                cmd.Parameters["@KidsCare"].Value = ci.KidsCare;
                                cmd.Parameters["@FoodStamps"].Value = ci.FoodStamps;
                                cmd.Parameters["@AbusePhysical"].Value = ci.AbusePhysical;
                                cmd.Parameters["@AbuseSexual"].Value = ci.AbuseSexual;
                                cmd.Parameters["@AbuseVerbalPsychological"].Value = ci.AbuseVerbalPsychological;
                                cmd.Parameters["@AbuseEconomic"].Value = ci.AbuseEconomic;
                                cmd.Parameters["@AbuseWitness"].Value = ci.AbuseWitness;
                                cmd.Parameters["@MentalIllness"].Value = ci.MentalIllness;
                                cmd.Parameters["@PhysDisability"].Value = ci.PhysDisability;
                                cmd.Parameters["@DevDisability"].Value = ci.DevDisability;
                                cmd.Parameters["@ChronicHealthCondition"].Value = ci.ChronicHealthCondition;
                                cmd.Parameters["@HIVAIDS"].Value = ci.HIVAIDS;
                                cmd.Parameters["@SubstanceAbuseID"].Value = ci.SubstanceAbuseID;
                                cmd.Parameters["@HealthPlanGoal"].Value = ci.HealthPlanGoal;
                                cmd.Parameters["@HealthImproved"].Value = ci.HealthImproved;
                                cmd.ExecuteNonQuery();
                                // The ID written back onto a new ChildIntake is what the absence
                                // loop below uses. A NULL coming back would make the cast throw
                                // and roll back the save.
                                if (ci.IsNew)
                                {
                                    ci.ChildIntakeID = (int)childIntakeID.Value;
                                }
                            }
                        }
                        // This step must follow the child intake loop, because for new children
                        // ci.ChildIntakeID holds the database value only after that loop assigned
                        // it.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_InsertChildAbsence";
                        // childIntakeID is reassigned to a fresh parameter, because the old
                        // reference points to one that Clear removed from the collection.
                        childIntakeID = cmd.Parameters.Add("@ChildIntakeID", SqlDbType.Int);
                        SqlParameter dateOut = cmd.Parameters.Add("@DateOut", SqlDbType.SmallDateTime);
                        SqlParameter dateReturn = cmd.Parameters.Add("@DateReturn", SqlDbType.SmallDateTime);
                        foreach (ChildIntake ci in intake.ChildIntakes)
                        {
                            // Absences are written only for children that were new or changed, so
                            // an unchanged child's absences are not inserted even if its list has
                            // entries. Each absence of a qualifying child gives one call, with
                            // DateReturn falling back to NULL.
                            if (ci.IsNew || ci.IsChanged)
                            {
                                foreach (ChildAbsence ca in ci.ChildAbsences)
                                {
                                    childIntakeID.Value = ci.ChildIntakeID;
                                    dateOut.Value = ca.DateOut;
                                    if (ca.DateReturn.HasValue)
                                    {
                                        dateReturn.Value = ca.DateReturn.GetValueOrDefault();
                                    }
                                    else
                                    {
                                        dateReturn.Value = DBNull.Value;
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        // Commit is reached only after every step succeeded, and OK becomes true
                        // only after it.
                        trans.Commit();
                        returnItem.OK = true;
                    }
                    catch (SqlException x1)
                    {
                        // Rollback undoes every procedure call made so far in this save, including
                        // staff, pet, child intake and absence rows. The caller then gets OK =
                        // false and a message that starts with a fixed line followed by the
                        // exception text.
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                        returnItem.OK = false;
                        returnItem.Message = "Error saving intake record." + Environment.NewLine + x1.Message;
                    }
                    catch (Exception x2)
                    {
                        // Non-SQL failures inside the try take this path and produce the same kind
                        // of message. Examples are the InvalidCastException from a NULL output and
                        // the NullReferenceException from a null collection.
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                        returnItem.OK = false;
                        returnItem.Message = "Error saving intake record." + Environment.NewLine + x2.Message;
                    }
                    finally
                    {
                        // Closing here releases the connection whether or not the save succeeded;
                        // the surrounding using also disposes it.
                        conn.Close();
                    }
                }
            }
            // Failures inside the try are reported through OK and Message rather than thrown, so
            // callers must check OK. ModifiedDate and ID may already be set even when OK is false,
            // since they are assigned before the later steps run.
            return returnItem;
        }
        #endregion
    }
}
