/*
 * Loads shelter rooms, beds, room/bed assignments and full intake records from SQL Server through
 * stored procedures, one call per object. Each method opens its own connection from serverInfo
 * plus the credentials built from the caller's connect string, runs one procedure keyed by an ID,
 * and copies the returned columns into shared model objects. IsNew and IsChanged are then cleared
 * so the results look like existing, unmodified records. Errors raised while opening, executing or
 * reading are caught, written with AppendLog, and turned into a null result instead of being
 * thrown. GetIntake reads many result sets into one DataSet, builds an Intake with its children,
 * phases, tasks, questionnaires, pets and child intakes, and returns it paired with the
 * Participant.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using RaltaZo.Shared;
using System.ServiceModel;

namespace RaltaZo.Server
{
    partial class DataManager : IDataManager
    {
        /// <summary>
        /// Returns the room for roomID, filled from the first row of proc_GetRoom. Returns null
        /// when the procedure yields no rows, or when any exception occurs after the connection
        /// object is built.
        /// </summary>
        public Room GetRoom(int roomID, string connectString)
        {
            // RoomID comes from the argument, not from the row, so a filled Room always carries
            // the ID the caller asked for.
            Room rm = new Room { RoomID = roomID };

            // The connection string is the serverInfo field followed by whatever Credentials
            // builds from the caller's string. Each call opens and disposes its own connection, so
            // no connection is shared between calls.
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // The procedure name and parameter name must match the database exactly; a
                    // mismatch surfaces as a SqlException, which is logged, and the method returns
                    // null.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetRoom";
                    cmd.Parameters.AddWithValue("@RoomID", roomID);

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // No rows means the ID matched nothing. rm is nulled so the caller
                            // gets null rather than a Room holding only its ID.
                            if (reader == null || reader.HasRows == false)
                            {
                                rm = null;
                            }
                            else
                            {
                                reader.Read(); // room must have records
                                rm.ShelterID = (int)reader["ShelterID"];
                                rm.ShelterName = (string)reader["ShelterName"];
                                rm.RoomNumber = (string)reader["RoomNumber"];
                                // ServiceEnd on the next line is read with as, so a database NULL
                                // (DBNull) becomes a null DateTime? instead of raising an error.
                                rm.ServiceStart = (DateTime?)reader["ServiceStart"];
                                rm.ServiceEnd = reader["ServiceEnd"] as DateTime?;
                                rm.ModifiedBy = (string)reader["ModifiedBy"];
                                rm.ModifiedDate = (DateTime)reader["ModifiedDate"];
                                rm.CreatedBy = (string)reader["CreatedBy"];
                                rm.CreatedDate = (DateTime)reader["CreatedDate"];
                                // Both flags are cleared after every field is assigned, so the
                                // object leaves here marked as loaded, unmodified data.
                                rm.IsChanged = false;
                                rm.IsNew = false;
                            }

                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Any SQL failure throws away the partly filled object; the caller only
                        // sees null, and the reason is kept only in the log.
                        rm = null;
                        AppendLog("Error retrieving room: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Other errors end the same way, for example an InvalidCastException when
                        // a column's value does not match the cast used to read it.
                        rm = null;
                        AppendLog("Error retrieving room: " + ex.Message);
                    }
                    finally
                    {
                        // Close runs whether or not the read succeeded; the enclosing using block
                        // then disposes the connection.
                        conn.Close();
                    }
                }
            }

            return rm;
        }
        
        /// <summary>
        /// Returns the bed for bedID from proc_GetBed, or null when no row comes back or an
        /// exception is caught. It follows the same connect, read and flag-clearing steps as
        /// GetRoom.
        /// </summary>
        public Bed GetBed(int bedID, string connectString)
        {
            // BedID is taken from the argument and is the only field set when null is not returned
            // for an empty result.
            Bed bd = new Bed { BedID = bedID };

            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetBed";
                    cmd.Parameters.AddWithValue("@BedID", bedID);

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader == null || reader.HasRows == false)
                            {
                                // An unknown bed ID gives an empty result, and the method returns
                                // null instead of a partly filled Bed.
                                bd = null;
                            }
                            else
                            {
                                reader.Read(); // bed must have records
                                bd.CreatedBy = (string)reader["CreatedBy"];
                                bd.CreatedDate = (DateTime)reader["CreatedDate"];
                                bd.ModifiedBy = (string)reader["ModifiedBy"];
                                bd.ModifiedDate = (DateTime)reader["ModifiedDate"];
                                // as turns a DBNull ServiceEnd into null. ServiceStart uses a
                                // direct cast to DateTime?, which works for a stored date.
                                bd.ServiceEnd = reader["ServiceEnd"] as DateTime?;
                                bd.ServiceStart = (DateTime?)reader["ServiceStart"];
                                bd.ShelterID = (int)reader["ShelterID"];
                                bd.ShelterName = (string)reader["ShelterName"];
                                bd.Description = (string)reader["Description"];
                                // Flags are cleared last so the loaded bed starts as unmodified.
                                bd.IsNew = false;
                                bd.IsChanged = false;
                            }

                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors and all other exceptions both null the result and log a
                        // bed-specific message.
                        bd = null;
                        AppendLog("Error retrieving bed: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        bd = null;
                        AppendLog("Error retrieving bed: " + ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return bd;
        }

        /// <summary>
        /// Returns the room/bed link for roomBedAssignmentID from proc_GetRoomBedAssignment, or
        /// null on an empty result or a caught exception.
        /// </summary>
        public RoomBedAssignment GetRoomBedAssignment(int roomBedAssignmentID, string connectString)
        {
            // The assignment ID comes from the argument; BedID and RoomID are read from the row.
            RoomBedAssignment rba = new RoomBedAssignment { RoomBedAssignmentID = roomBedAssignmentID };

            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetRoomBedAssignment";
                    cmd.Parameters.AddWithValue("@RoomBedAssignmentID", roomBedAssignmentID);

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader == null || reader.HasRows == false)
                            {
                                rba = null;
                            }
                            else
                            {
                                reader.Read(); // room bed assignment must have records
                                rba.BedID = (int)reader["BedID"];
                                rba.RoomID = (int)reader["RoomID"];
                                rba.DateAssigned = (DateTime?)reader["DateAssigned"];
                                // DateMoved is checked for DBNull explicitly, so an assignment
                                // that has not been moved yet gets a null DateMoved.
                                if (reader["DateMoved"] == DBNull.Value)
                                    rba.DateMoved = null;
                                else
                                    rba.DateMoved = (DateTime?)reader["DateMoved"];
                                rba.ModifiedBy = (string)reader["ModifiedBy"];
                                rba.ModifiedDate = (DateTime)reader["ModifiedDate"];
                                rba.CreatedBy = (string)reader["CreatedBy"];
                                rba.CreatedDate = (DateTime)reader["CreatedDate"];
                                // Flags are reset only after all columns are read, so the
                                // assignment is reported as existing and unchanged.
                                rba.IsNew = false;
                                rba.IsChanged = false;
                            }

                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // On failure the partly built assignment is dropped; the log line names
                        // room/bed assignment so it can be told apart from the room and bed
                        // messages.
                        rba = null;
                        AppendLog("Error retrieving room/bed assignment: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        rba = null;
                        AppendLog("Error retrieving room/bed assignment: " + ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return rba;
        }

        /// <summary>
        /// Fetches one intake and its participant with a single proc_GetIntake call and returns
        /// them as a pair. It returns null only when the database step throws. If the Intake result
        /// set is empty, the returned Intake is the freshly constructed object with no database
        /// values in it.
        /// </summary>
        public Tuple<Intake, Participant> GetIntake(int intakeID, string connectString)
        {
            // Both objects are created up front. The catch blocks null them, and the check after
            // the using block relies on i being null to detect that failure.
            Intake i = new Intake();
            Participant p = new Participant();

            // DataSet.Load names result sets in the order they arrive, so this list must match the
            // order in which proc_GetIntake returns them: the first result set becomes
            // Participant, the second Intake, and so on. Changing the order on either side
            // attaches columns to the wrong table names.
            string[] tables = new string[]
            {
                "Participant", "Intake", "LinkedIntake", "IntakeStaff", "IntakePhases", "IntakeTasks",
                "Questionnaires", "Children", "ChildIntakes", "ChildAbsences", "Pets", "VictimTypes"
            };

            // The DataSet holds every result set in memory, so all the mapping below works after
            // the connection is closed.
            DataSet dsIntake = new DataSet("IntakeData");

            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetIntake";
                    cmd.Parameters.AddWithValue("@IntakeID", intakeID);

                    try
                    {
                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // OverwriteChanges loads each row as unchanged current data. Load
                            // moves the reader through all of its result sets, so nothing else
                            // reads from the reader afterwards.
                            dsIntake.Load(reader, LoadOption.OverwriteChanges, tables);
                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A failure here leaves the DataSet incomplete. Nulling both objects makes
                        // the method return null before any table is read.
                        i = null;
                        p = null;
                        AppendLog("Error retrieving intake data: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        i = null;
                        p = null;
                        AppendLog("Error retrieving intake data: " + ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            // Only i is tested because both catch blocks null i and p together.
            if(i==null)
                return null;
            
            #region Participant Client

            // All mapping from here on runs outside the try block. A cast or lookup failure below
            // propagates to the caller instead of being logged and turned into null.
            DataTable dt = dsIntake.Tables["Participant"];

            // Only the first Participant row is used. With no row, p keeps its constructor
            // defaults and no children are attached.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                p.ParticipantID = (int)dr["ParticipantID"];
                p.LastName = (string)dr["LastName"];
                p.FirstName = (string)dr["FirstName"];
                p.MI = (string)dr["MI"];
                p.Sex = (string)dr["Sex"];

                //Children
                {
                    // Every row in Children is attached to this participant. The rows are not
                    // filtered here, so the procedure's result set decides which children appear.
                    foreach (DataRow row in dsIntake.Tables["Children"].Rows)
                    {
                        // Each Child is created with the participant's ID, so it is linked to the
                        // participant read above.
                        Child c = new Child(p.ParticipantID) { ChildID = (int)row["ChildID"], LastName = (string)row["LastName"], FirstName = (string)row["FirstName"], MI = (string)row["MI"] };

                        p.Children.Add(c);
                    }
                }
            }
            // The flags are cleared even when no Participant row was found, so an empty
            // Participant is still reported as existing and unmodified.
            p.IsNew = false;
            p.IsChanged = false;
            #endregion

            #region Intake
            dt = dsIntake.Tables["Intake"];

            // Only the first Intake row is mapped. With no row, none of the fields, lists or flags
            // below are touched.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                // IntakeID comes from the argument. ParticipantID comes from the Participant
                // table, not from the Intake row, so it holds a database value only when that
                // table had a row.
                i.IntakeID = intakeID;
                i.ParticipantID = p.ParticipantID;
                i.ShelterID = (int)dr["ShelterID"];
                i.IntakeTypeID = (int)dr["IntakeTypeID"];
                // Nullable lookup IDs follow one pattern: DBNull becomes null, otherwise the int
                // is unboxed. Columns read with a plain cast, such as LanguageID, must never be
                // NULL, because casting DBNull to int throws.
                if (dr["AbuserRelationshipID"] == DBNull.Value)
                    i.AbuserRelationshipID = null;
                else
                    i.AbuserRelationshipID = (int)dr["AbuserRelationshipID"];

                if (dr["MaritalStatusID"] == DBNull.Value)
                    i.MaritalStatusID = null;
                else
                    i.MaritalStatusID = (int)dr["MaritalStatusID"];

                i.LanguageID = (int)dr["LanguageID"];
                i.CitizenshipID = (int)dr["CitizenshipID"];
                i.ReligionID = (int)dr["ReligionID"];
                i.CountyID = (int)dr["CountyID"];
                i.ReservationID = (int)dr["ReservationID"];

                // Unlike the other optional lookups, the two substance IDs map a database NULL to
                // -1 rather than null. Callers therefore see -1, not null, for a missing value.
                if (dr["SubstanceAbuseID"] == DBNull.Value)
                    i.SubstanceAbuseID = -1;
                else
                    i.SubstanceAbuseID = (int)dr["SubstanceAbuseID"];

                if (dr["SubstanceTreatmentID"] == DBNull.Value)
                    i.SubstanceTreatmentID = -1;
                else
                    i.SubstanceTreatmentID = (int)dr["SubstanceTreatmentID"];

                i.LocationID = (int)dr["LocationID"];

                if (dr["CourtOutcomeID"] == DBNull.Value)
                    i.CourtOutcomeID = null;
                else
                    i.CourtOutcomeID = (int)dr["CourtOutcomeID"];
                
                if (dr["ExitDestinationID"] == DBNull.Value)
                    i.ExitDestinationID = null;
                else
                    i.ExitDestinationID = (int)dr["ExitDestinationID"];

                if (dr["ExitReasonID"] == DBNull.Value)
                    i.ExitReasonID = null;
                else
                    i.ExitReasonID = (int)dr["ExitReasonID"];

                if (dr["ExitHousingID"] == DBNull.Value)
                    i.ExitHousingID = null;
                else
                    i.ExitHousingID = (int)dr["ExitHousingID"];

                i.EmploymentID = (int)dr["EmploymentID"];
                i.EmploymentExitID = (int)dr["EmploymentExitID"];
                i.PriorResidenceID = (int)dr["PriorResidenceID"];
                i.ReferralSourceID = (int)dr["ReferralSourceID"];
                // EntryDate is read with a direct cast, so it is set whenever this block runs. The
                // task due dates below depend on that.
                i.EntryDate = (DateTime)dr["EntryDate"];
                // ExitDate stays null while the participant has not exited.
                if (dr["ExitDate"] != DBNull.Value)
                    i.ExitDate = (DateTime)dr["ExitDate"];
                else
                    i.ExitDate = null;

                // Completion, continuation and risk flags are plain bools; their columns must hold
                // non-null bit values.
                i.EntryDataComplete = (bool)dr["EntryDataComplete"];
                i.ExitDataComplete = (bool)dr["ExitDataComplete"];
                i.IsContinuation = (bool)dr["IsContinuation"];
                i.IsHighRisk = (bool)dr["IsHighRisk"];

                i.PoliceReport = (bool)dr["PoliceReport"];
                i.PreviousReport = (bool)dr["PreviousReport"];
                i.DVArrestClient = (bool)dr["DVArrestClient"];
                i.DVArrestBatterer = (bool)dr["DVArrestBatterer"];
                i.PreviousArrestClient = (bool)dr["PreviousArrestClient"];
                i.PreviousArrestBatterer = (bool)dr["PreviousArrestBatterer"];
                i.CurrentProtectionOrder = (bool)dr["CurrentProtectionOrder"];
                i.PreviousProtectionOrder = (bool)dr["PreviousProtectionOrder"];
                i.EmergencyMedClient = (bool)dr["EmergencyMedClient"];
                i.EmergencyMedBatterer = (bool)dr["EmergencyMedBatterer"];
                i.CourtCase = (bool)dr["CourtCase"];
                i.ProtectionOrder = (bool)dr["ProtectionOrder"];
                i.StillInRelationship = (bool)dr["StillInRelationship"];
                i.IsAbuserVeteran = (bool)dr["IsAbuserVeteran"];

                if (dr["LastAbuseDate"] == DBNull.Value)
                    i.LastAbuseDate = null;
                else
                    i.LastAbuseDate = (DateTime)dr["LastAbuseDate"];

                i.ExtensionWavier = (bool)dr["ExtensionWavier"];

                // PermanentSafeHousing is a nullable bool, so it keeps three states: unknown
                // (null), true or false.
                if (dr["PermanentSafeHousing"] == DBNull.Value)
                    i.PermanentSafeHousing = null;
                else
                    i.PermanentSafeHousing = (bool)dr["PermanentSafeHousing"];

                //Entry Income and Assitance
                if (dr["IncomeEntry"] == DBNull.Value)
                    i.IncomeEntry = null;
                else
                    i.IncomeEntry = (int)dr["IncomeEntry"];

                // Entry benefit flags. The exit block further down reads the same benefits from
                // columns with an Exit suffix, in nearly the same order.
                i.TANF_Eligible = (bool)dr["TANF_Eligible"];
                i.SSI = (bool)dr["SSI"];
                i.SSDI = (bool)dr["SSDI"];
                i.SS = (bool)dr["SS"];
                i.GenPubAssistance = (bool)dr["GenPubAssistance"];
                i.TANF = (bool)dr["TANF"];
                i.ChildSupport = (bool)dr["ChildSupport"];
                i.VetBenefits = (bool)dr["VetBenefits"];
                i.EmploymentIncome = (bool)dr["EmploymentIncome"];
                i.UnemploymentBenefits = (bool)dr["UnemploymentBenefits"];
                i.Medicare = (bool)dr["Medicare"];
                i.Medicaid = (bool)dr["Medicaid"];
                i.FoodStamps = (bool)dr["FoodStamps"];
                i.NoFinancialResources = (bool)dr["NoFinancialResources"];
                i.WIC = (bool)dr["WIC"];
                i.LowIncomeHousing = (bool)dr["LowIncomeHousing"];
                i.KidsCare = (bool)dr["KidsCare"];
                i.AHCCCS = (bool)dr["AHCCCS"];
                i.CashAssistance = (bool)dr["CashAssistance"];
                i.IncomeOther = (string)dr["IncomeOther"];

                //Exit income and Assistance
                if (dr["IncomeExit"] == DBNull.Value)
                    i.IncomeExit = null;
                else
                    i.IncomeExit = (int)dr["IncomeExit"];

                // Exit benefit flags mirror the entry set, with the Exit suffix added to each
                // column name.
                i.SSIexit = (bool)dr["SSIexit"];
                i.SSDIexit = (bool)dr["SSDIexit"];
                i.SSexit = (bool)dr["SSexit"];
                i.GenPubAssistanceExit = (bool)dr["GenPubAssistanceExit"];
                i.TANFexit = (bool)dr["TANFexit"];
                i.ChildSupportExit = (bool)dr["ChildSupportExit"];
                i.VetBenefitsExit = (bool)dr["VetBenefitsExit"];
                i.EmploymentIncomeExit = (bool)dr["EmploymentIncomeExit"];
                i.UnemploymentBenefitsExit = (bool)dr["UnemploymentBenefitsExit"];
                i.MedicareExit = (bool)dr["MedicareExit"];
                i.MedicaidExit = (bool)dr["MedicaidExit"];
                i.FoodStampsExit = (bool)dr["FoodStampsExit"];
                i.NoFinancialResourcesExit = (bool)dr["NoFinancialResourcesExit"];
                i.WICexit = (bool)dr["WICexit"];
                i.LowIncomeHousingExit = (bool)dr["LowIncomeHousingExit"];
                i.KidsCareExit = (bool)dr["KidsCareExit"];
                i.AHCCCSexit = (bool)dr["AHCCCSexit"];
                i.CashAssistanceExit = (bool)dr["CashAssistanceExit"];

                i.IncomeOtherExit = (string)dr["IncomeOtherExit"];
                // HealthStatus and HealthComments use direct string casts, so a NULL in either
                // column throws instead of producing null.
                i.HealthStatus = (string)dr["HealthStatus"];
                i.HealthComments = (string)dr["HealthComments"];
                i.Medication = (bool)dr["Medication"];
                i.MentalIllness = (bool)dr["MentalIllness"];
                i.PhysDisability = (bool)dr["PhysDisability"];
                i.DevDisability = (bool)dr["DevDisability"];
                i.HIVAIDS = (bool)dr["HIVAIDS"];
                i.Pregnant = (bool)dr["Pregnant"];
                i.PreviousMedDiscussion = (bool)dr["PreviousMedDiscussion"];
                i.PregnantDuringDV = (bool)dr["PregnantDuringDV"];
                i.MiscarriageDuringDV = (bool)dr["MiscarriageDuringDV"];
                i.Allergies = (bool)dr["Allergies"];
                i.ChronicHealthCondition = (bool)dr["ChronicHealthCondition"];
                i.Deaf = (bool)dr["Deaf"];

                i.IncomeIncreased = (bool)dr["IncomeIncreased"];
                i.EducationGoals = (bool)dr["EducationGoals"];
                i.EducationImproved = (bool)dr["EducationImproved"];
                i.HealthPlanGoals = (bool)dr["HealthPlanGoals"];
                i.HealthImproved = (bool)dr["HealthImproved"];
                i.HasSafetyPlan = (bool)dr["HasSafetyPlan"];
                i.AccessResources = (bool)dr["AccessResources"];
                i.ServicesHelped = (bool)dr["ServicesHelped"];
                i.EmployedAfterExit = (bool)dr["EmployedAfterExit"];
                i.SafeHousing = (bool)dr["SafeHousing"];

                i.ThreeMonthContact = (bool)dr["ThreeMonthContact"];
                i.ThreeMonthSafelyHoused = (bool)dr["ThreeMonthSafelyHoused"];

                i.AbusePhysical = (bool)dr["AbusePhysical"];
                i.AbuseSexual = (bool)dr["AbuseSexual"];
                i.AbuseVerbalPsychological = (bool)dr["AbuseVerbalPsychological"];
                i.AbuseEconomic = (bool)dr["AbuseEconomic"];
                // The property AbuseAsChild is filled from the column AbusedAsChild. Because the
                // names differ, a rename on either side must keep this pairing.
                i.AbuseAsChild = (bool)dr["AbusedAsChild"];
                i.AbuseWitness = (bool)dr["AbuseWitness"];

                i.Address = (string)dr["Address"];
                i.City = (string)dr["City"];
                i.State = (string)dr["State"];
                i.Zip = (string)dr["Zip"];
                i.Phone = (string)dr["Phone"];

                // YearsSchooling and NumberChildren are nullable, so an unanswered value stays
                // null rather than becoming 0.
                if (dr["YearsSchooling"] == DBNull.Value)
                    i.YearsSchooling = null;
                else
                    i.YearsSchooling = (int)dr["YearsSchooling"];

                if (dr["NumberChildren"] == DBNull.Value)
                    i.NumberChildren = null;
                else
                    i.NumberChildren = (int)dr["NumberChildren"];

                i.Room = (string)dr["Room"];
                i.Bed = (string)dr["Bed"];

                //Hotline Call Connected to Intake
                if (dr["CallID"] != DBNull.Value)
                {
                    // A Call is attached only when the row carries a CallID. Its date, hotline
                    // shelter and walk-in flag come from the same row; otherwise IntakeCall keeps
                    // its default.
                    DateTime entryDate = (DateTime)dr["CallDate"];
                    i.IntakeCall = new Call(entryDate, (int)dr["HotlineShelterID"], (bool)dr["WalkIn"]) { CallID = (int)dr["CallID"] };
                }

                //Hotline Intervention linked to Calls id Intake
                if (dr["InterventionID"] != DBNull.Value)
                    i.InterventionID = (int)dr["InterventionID"];

                //Intake Tracking
                i.CreatedBy = (string)dr["CreatedBy"];
                i.CreatedDate = (DateTime)dr["CreatedDate"];
                i.ModifiedBy = (string)dr["ModifiedBy"];
                i.ModifiedDate = (DateTime)dr["ModifiedDate"];

                //LINKED INTAKES (continues from other shelter)
                if (dsIntake.Tables["LinkedIntake"].Rows.Count > 0)
                {
                    // Only the first LinkedIntake row is used. When there is none, the origin
                    // fields keep their defaults, which marks an intake that does not continue
                    // from another shelter.
                    DataRow oRow = dsIntake.Tables["LinkedIntake"].Rows[0];
                    i.OriginIntakeID = (int)oRow["OriginIntakeID"];
                    i.OriginShelter = (string)oRow["OriginShelter"];
                    i.OriginEntryDate = (DateTime)oRow["OriginEntryDate"];
                }

                //STAFF CONTACTS
                foreach (DataRow row in dsIntake.Tables["IntakeStaff"].Rows)
                {
                    // Each staff row adds its StaffID together with that person's StaffRole.
                    i.IntakeStaff.Add((int)row["StaffID"], (string)row["StaffRole"]);
                }

                //VICTIM TYPES
                foreach (DataRow row in dsIntake.Tables["VictimTypes"].Rows)
                {
                    // Every VictimTypes row adds one ID; the list is filled in result-set order.
                    i.VictimTypeID.Add((int)row["VictimTypeID"]);
                }

                //PHASES
                foreach (DataRow row in dsIntake.Tables["IntakePhases"].Rows)
                {
                    // The phase ID and name are set in the initializer; the three optional dates
                    // follow, each mapping DBNull to null.
                    IntakePhase ip = new IntakePhase()
                    {
                        PhaseID = (int)row["PhaseID"],
                        PhaseName = (string)row["PhaseName"],

                    };
                    if (row["BeginDate"] == DBNull.Value)
                        ip.BeginDate = null;
                    else
                        ip.BeginDate = (DateTime)row["BeginDate"];

                    if (row["ProjectedEnd"] == DBNull.Value)
                        ip.ProjectedEnd = null;
                    else
                        ip.ProjectedEnd = (DateTime)row["ProjectedEnd"];

                    if (row["CompletedDate"] == DBNull.Value)
                        ip.CompletedDate = null;
                    else
                        ip.CompletedDate = (DateTime)row["CompletedDate"];

                    // ProjectedLength is a required int. The flags are cleared after it, once
                    // every phase field is set.
                    ip.ProjectedLength = (int)row["ProjectedLength"];
                    ip.IsNew = false;
                    ip.IsChanged = false;
                    i.IntakePhases.Add(ip);
                }

                //TASKS
                foreach (DataRow row in dsIntake.Tables["IntakeTasks"].Rows)
                {
                    // Tasks are not stored with a due date here; each one is derived from the
                    // intake's entry date.
                    IntakeTask it = new IntakeTask() { TaskID = (int)row["TaskID"], Task = (string)row["Task"] };

                    int dtc = (int)row["DaysToComplete"];
                    // The due date is EntryDate shifted by DaysToComplete: an entry at noon on the
                    // 3rd with DaysToComplete 7 gives a due date at noon on the 10th. EntryDate
                    // was set from a non-null column above, so GetValueOrDefault does not fall
                    // back to DateTime.MinValue here.
                    it.DueDate = i.EntryDate.GetValueOrDefault().AddDays(dtc);

                    if (row["CompletedDate"] == DBNull.Value)
                        it.CompletedDate = null;
                    else
                        it.CompletedDate = (DateTime)row["CompletedDate"];

                    it.IsNew = false;
                    it.IsChanged = false;

                    i.IntakeTasks.Add(it);
                }

                //QUESTIONNAIRES
                foreach (DataRow row in dsIntake.Tables["Questionnaires"].Rows)
                {
                    // CompletedDate is read with a direct cast, so every questionnaire row must
                    // carry a completion date. The flags are set inside the initializer.
                    Questionnaire q = new Questionnaire()
                    {
                        QuestionnaireID = (int)row["QuestionnaireID"],
                        SurveyName = (string)row["SurveyName"],
                        CompletedDate = (DateTime)row["CompletedDate"],
                        IsNew = false,
                        IsChanged = false
                    };
                    i.Questionnaires.Add(q);
                }

                //PETS
                foreach (DataRow row in dsIntake.Tables["Pets"].Rows)
                {
                    // Named p3 because p already holds the participant in this method.
                    Pet p3 = new Pet()
                    {
                        PetID = (int)row["PetID"],
                        PetTypeID = (int)row["PetTypeID"],
                        PetType = (string)row["PetType"],
                        Name = (string)row["Name"],
                        Breed = (string)row["Breed"],
                        IsAbused = (bool)row["IsAbused"],
                        IsVaccinated = (bool)row["IsVaccinated"]
                    };

                    // RetainedOnExit stays null until the exit outcome for the pet is recorded.
                    if (row["RetainedOnExit"] == DBNull.Value)
                        p3.RetainedOnExit = null;
                    else
                        p3.RetainedOnExit = (bool)row["RetainedOnExit"];

                    p3.IsNew = false;
                    p3.IsChanged = false;

                    i.Pets.Add(p3);
                }

                //CHILDREN JOINED
                foreach (DataRow row in dsIntake.Tables["ChildIntakes"].Rows)
                {
                    // Each ChildIntake is built from its ChildID and takes IntakeID from the
                    // intake being assembled, not from the row.
                    ChildIntake cintake = new ChildIntake((int)row["ChildID"])
                    {
                        IntakeID = i.IntakeID,
                        ChildIntakeID = (int)row["ChildIntakeID"],
                        EntryDate = (DateTime)row["EntryDate"]
                    };

                    if (row["ExitDate"] == DBNull.Value)
                        cintake.ExitDate = null;
                    else
                        cintake.ExitDate = (DateTime)row["ExitDate"];

                    cintake.TanfEligible = (bool)row["TanfEligible"];
                    cintake.SSI = (bool)row["SSI"];
                    cintake.SSDI = (bool)row["SSDI"];
                    cintake.TANF = (bool)row["TANF"];
                    cintake.WIC = (bool)row["WIC"];
                    cintake.AHCCCS = (bool)row["AHCCCS"];
                    cintake.LowIncomeHousing = (bool)row["LowIncomeHousing"];
                    cintake.KidsCare = (bool)row["KidsCare"];
                    cintake.FoodStamps = (bool)row["FoodStamps"];
                    cintake.CashAssistance = (bool)row["CashAssistance"];

                    cintake.AbusePhysical = (bool)row["AbusePhysical"];
                    cintake.AbuseSexual = (bool)row["AbuseSexual"];
                    cintake.AbuseVerbalPsychological = (bool)row["AbuseVerbalPsychological"];
                    cintake.AbuseEconomic = (bool)row["AbuseEconomic"];
                    cintake.AbuseWitness = (bool)row["AbuseWitness"];

                    cintake.MentalIllness = (bool)row["MentalIllness"];
                    cintake.PhysDisability = (bool)row["PhysDisability"];
                    cintake.DevDisability = (bool)row["DevDisability"];
                    cintake.ChronicHealthCondition = (bool)row["ChronicHealthCondition"];
                    cintake.HIVAIDS = (bool)row["HIVAIDS"];

                    // Here SubstanceAbuseID is a required int. Unlike the intake-level field, a
                    // NULL is not mapped to -1.
                    cintake.SubstanceAbuseID = (int)row["SubstanceAbuseID"];

                    cintake.HealthPlanGoal = (bool)row["HealthPlanGoal"];
                    cintake.HealthImproved = (bool)row["HealthImproved"];

                    cintake.Room = (string)row["Room"];
                    cintake.Bed = (string)row["Bed"];

                    cintake.CreatedBy = (string)row["CreatedBy"];
                    cintake.CreatedDate = (DateTime)row["CreatedDate"];
                    cintake.ModifiedBy = (string)row["ModifiedBy"];
                    cintake.ModifiedDate = (DateTime)row["ModifiedDate"];

                    //CHILD ABSENCES
                    foreach (DataRow row2 in dsIntake.Tables["ChildAbsences"].Rows)
                    {
                        // Each child intake scans the whole ChildAbsences table and keeps rows
                        // whose ChildIntakeID matches, so absences are grouped under the right
                        // child. The work grows with the number of child intakes times the number
                        // of absences.
                        if ((int)row2["ChildIntakeID"] == cintake.ChildIntakeID)
                        {
                            // DateOut is required; DateReturn stays null while the child is still
                            // away.
                            ChildAbsence childAbsence = new ChildAbsence() { DateOut = (DateTime)row2["DateOut"] };

                            if (row2["DateReturn"] == DBNull.Value)
                                childAbsence.DateReturn = null;
                            else
                                childAbsence.DateReturn = (DateTime)row2["DateReturn"];

                            childAbsence.IsNew = false;
                            childAbsence.IsChanged = false;
                            cintake.ChildAbsences.Add(childAbsence);
                        }
                    }
                    
                    i.ChildIntakes.Add(cintake);
                    // The child intake's flags are cleared after it is added to the list and after
                    // its absences are attached, so it is reported as unchanged.
                    cintake.IsNew = false;
                    cintake.IsChanged = false;
                }
                // The intake's flags are cleared only when an Intake row was found; an empty
                // result leaves the constructor defaults in place.
                i.IsNew = false;
                i.IsChanged = false;
            }
            
            #endregion

            // The pair is returned even when some result sets were empty; null is returned only on
            // a database failure caught above.
            return new Tuple<Intake, Participant>(i, p);
        }
    }
}
