/*
 * Stores intake, survey, goal, question, abuser, release, assessment and lookup records by calling
 * SQL Server stored procedures through SqlClient, and reports the outcome in a SaveResult instead
 * of throwing. Each method builds its connection from the serverInfo field joined to Credentials
 * of the caller's connect string, fills the procedure's parameters, executes it, and in most cases
 * reads back output parameters for a new key and a server timestamp. The methods that also write
 * child rows (bed assignments, surveys, information releases and assessments) run every call in
 * one serializable transaction. They reuse a single command by clearing its parameters and
 * switching the procedure name, so a failure in any call rolls back the whole save. Both catch
 * blocks in every method turn an exception into OK false with a fixed prefix plus the exception
 * text, so callers must check OK before trusting ID or ModifiedDate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using RaltaZo.Shared;


namespace RaltaZo.Server
{
    internal partial class DataManager : IDataManager
    {
        #region Implementation of IDataManager

        //----------------------------------------------------------------------
        /// <summary>
        /// Save a set of bed assignments.
        /// </summary>
        public SaveResult SaveBedAssignments(List<BedAssignment> assignments, SaveArg saveArg)
        {
            // Writes every assignment in the list inside one serializable transaction, so the
            // batch is stored whole or not at all. An empty list opens and commits a transaction
            // with no calls and still returns a successful result. No ID or timestamp is returned;
            // the result carries only OK and, on failure, a message.
            SaveResult saveResult = new SaveResult(true);

            // The connection string is the serverInfo field followed by whatever Credentials
            // returns for the caller's connect string. The using blocks dispose the connection and
            // the command even when an exception leaves the method early.
            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The five per-row parameters are created once, and only their Values change
                    // inside the loop, so the insert and update procedures must both accept
                    // exactly these names. UserName is set once and is the same for the whole
                    // batch.
                    SqlParameter par_intakeID = cmd.Parameters.Add("@IntakeID", SqlDbType.Int);
                    SqlParameter par_clientTypeID = cmd.Parameters.Add("@ClientTypeID", SqlDbType.Int);
                    SqlParameter par_bedID = cmd.Parameters.Add("@BedID", SqlDbType.Int);
                    SqlParameter par_dateIn = cmd.Parameters.Add("@DateIn", SqlDbType.SmallDateTime);
                    SqlParameter par_dateOut = cmd.Parameters.Add("@DateOut", SqlDbType.SmallDateTime);
                    cmd.Parameters.Add("@UserName", SqlDbType.VarChar).Value = saveArg.UserName;

                    // Declared outside the try so the catch blocks can tell whether a transaction
                    // was started. If Open or BeginTransaction throws, txn is still null and there
                    // is nothing to roll back.
                    SqlTransaction txn = null;
                    try
                    {
                        cnn.Open();
                        txn = cnn.BeginTransaction(IsolationLevel.Serializable);
                        // A command on a connection with a pending local transaction has to be
                        // enlisted in it explicitly, or ExecuteNonQuery throws; every later call
                        // in the loop uses this same enlisted command.
                        cmd.Transaction = txn;

                        foreach (BedAssignment assignment in assignments)
                        {
                            // IsNew chooses the procedure for each row, so one batch can mix
                            // inserts of new assignments with updates of existing ones while
                            // sharing the same parameter objects.
                            if (assignment.IsNew)
                            {
                                cmd.CommandText = "proc_InsertIntakeBed";
                            }
                            else
                            {
                                cmd.CommandText = "proc_UpdateIntakeBed";
                            }
                            par_intakeID.Value = assignment.IntakeID;
                            par_clientTypeID.Value = assignment.ClientTypeID;
                            par_bedID.Value = assignment.BedID;
                            par_dateIn.Value = assignment.DateIn;
                            // A null DateOut is stored as SQL NULL through DBNull.Value, because a
                            // parameter whose Value is null is treated as not supplied. The cast
                            // in the other branch unwraps the value before assigning it.
                            if (assignment.DateOut == null)
                            {
                                par_dateOut.Value = DBNull.Value;
                            }
                            else
                            {
                                par_dateOut.Value = (DateTime)assignment.DateOut;
                            }
                            // If this call fails on any row, control jumps to a catch that rolls
                            // back the rows already written earlier in the loop.
                            cmd.ExecuteNonQuery();
                        }

                        // Reached only after every row's call has returned without an exception.
                        txn.Commit();

                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        // Both catch blocks do the same three things: roll back if a transaction
                        // was started, set OK false, and prefix the exception text with a fixed
                        // message. They differ only in the exception type they catch.
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Error saving bed assignments." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Error saving bed assignments." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        // Close is also performed by the using dispose; closing an already closed
                        // SqlConnection does nothing, so the double close is harmless.
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }
        //----------------------------------------------------------------------

        //----------------------------------------------------------------------
        /// <summary>
        /// Save a Goal.
        /// </summary>
        public SaveResult SaveGoal(string goal, SaveArg saveArg)
        {
            // Inserts a new goal only; there is no update path here. On success OK is left as the
            // SaveResult constructor set it, and ID and ModifiedDate come from the procedure's two
            // output parameters.
            SaveResult saveResult = new SaveResult(true);

            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_InsertGoal";
                    // AddWithValue infers the SQL type from the runtime value, so the goal text
                    // and the user name are sent as NVarChar parameters.
                    cmd.Parameters.AddWithValue("@Goal", goal);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                    // The output parameters carry the new goal's key and the server's timestamp
                    // back; their Values are only filled in after ExecuteNonQuery returns.
                    SqlParameter par_ID = cmd.Parameters.Add("@GoalID", SqlDbType.Int);
                    par_ID.Direction = ParameterDirection.Output;

                    SqlParameter par = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par.Direction = ParameterDirection.Output;
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();

                        // If the procedure leaves either output NULL, its Value is DBNull and the
                        // cast throws InvalidCastException. The general catch below then turns
                        // that into a failed result.
                        saveResult.ID = (int)par_ID.Value;
                        saveResult.ModifiedDate = (DateTime)par.Value;
                    }
                    catch (SqlException sqle)
                    {
                        // No transaction is opened in this method, so failure handling only marks
                        // the result and keeps the message.
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save goal." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save goal." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Save a question.
        /// </summary>
        public SaveResult SaveQuestion(Question q, SaveArg saveArg)
        {
            // One procedure handles both insert and update, with @IsNew telling it which.
            // QuestionID travels both ways, so a newly created key comes back through the same
            // parameter that carried the question's current ID.
            SaveResult saveResult = new SaveResult(true);
            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveQuestion";
                    SqlParameter par = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par.Direction = ParameterDirection.Output;

                    // InputOutput lets this one parameter send q.QuestionID and also receive the
                    // procedure's value. For a new question, whatever QuestionID currently holds
                    // is sent, and only the returned value is used.
                    SqlParameter par_qid = cmd.Parameters.AddWithValue("@QuestionID", q.QuestionID);
                    par_qid.Direction = ParameterDirection.InputOutput;

                    // The boolean properties are sent as Bit parameters, since AddWithValue maps
                    // bool to Bit.
                    cmd.Parameters.AddWithValue("@IsNew", q.IsNew);
                    cmd.Parameters.AddWithValue("@Question", q.QuestionText);
                    cmd.Parameters.AddWithValue("@Outcome", q.Outcome);
                    cmd.Parameters.AddWithValue("@GoalID", q.GoalID);
                    cmd.Parameters.AddWithValue("@MaxRating", q.MaxRating);
                    cmd.Parameters.AddWithValue("@IsCurrent", q.IsCurrent);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    cmd.Parameters.AddWithValue("@IsSafety", q.IsSafety);
                    cmd.Parameters.AddWithValue("@IsResource", q.IsResource);
                    cmd.Parameters.AddWithValue("@IsShelter", q.IsShelter);
                    cmd.Parameters.AddWithValue("@IsServices", q.IsServices);
                    cmd.Parameters.AddWithValue("@IsCounseling", q.IsCounseling);
                    cmd.Parameters.AddWithValue("@IsGroup", q.IsGroup);
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        // For an update the returned ID is not copied, so saveResult.ID is not
                        // assigned. Callers keep their own question ID when IsNew was false.
                        if (q.IsNew)
                        {
                            saveResult.ID = (int)par_qid.Value;
                        }
                        saveResult.ModifiedDate = (DateTime)par.Value;
                    }
                    catch (SqlException sqle)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save question." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save question." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        /// <summary>
        /// Save a survey.
        /// </summary>
        public SaveResult SaveSurvey(Survey s, SaveArg saveArg)
        {
            SaveResult saveResult = new SaveResult(true);
            // Read once and used for every insert/update branch below, both when building
            // parameters and when reading results.
            bool isNew = s.IsNew;
            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The same @SurveyID parameter is an output for inserts and an input carrying
                    // s.SurveyID for updates; only its direction and value differ.
                    SqlParameter par_ID = cmd.Parameters.Add("@SurveyID", SqlDbType.Int);
                    if (isNew)
                    {
                        cmd.CommandText = "proc_InsertSurvey";
                        par_ID.Direction = ParameterDirection.Output;
                    }
                    else
                    {
                        cmd.CommandText = "proc_UpdateSurvey";
                        par_ID.Value = s.SurveyID;
                    }
                    cmd.Parameters.AddWithValue("@SurveyName", s.SurveyName);
                    cmd.Parameters.AddWithValue("@IsCurrent", s.IsCurrent);
                    cmd.Parameters.AddWithValue("@IsAnonymous", s.IsAnonymous);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                    SqlParameter par = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par.Direction = ParameterDirection.Output;
                    if (!isNew)
                    {
                        // Only the update procedure gets @Success. The insert procedure instead
                        // signals a name clash through the ID it returns.
                        SqlParameter par_success = cmd.Parameters.Add("@Success", SqlDbType.Bit);
                        par_success.Direction = ParameterDirection.Output;
                    }
                    SqlTransaction txn = null;
                    try
                    {
                        cnn.Open();
                        // The header and all child rows share this transaction, so a clash or a
                        // failed child insert leaves none of them stored.
                        txn = cnn.BeginTransaction(IsolationLevel.Serializable);
                        cmd.Transaction = txn;
                        cmd.ExecuteNonQuery();

                        // Example: inserting a survey whose name is already taken returns -1, so
                        // OK becomes false and the message names the clash. s.SurveyID is then
                        // also set to -1 on the caller's object. A fresh name returning 42 sets
                        // both saveResult.ID and s.SurveyID to 42.
                        if (isNew)
                        {
                            saveResult.ID = (int)par_ID.Value;
                            if (saveResult.ID == -1)
                            {
                                saveResult.Message = "Another survey is already named '" + s.SurveyName + "'.";
                                saveResult.OK = false;
                            }
                            s.SurveyID = saveResult.ID;
                        }
                        else
                        {
                            // Read by name from the collection. The bit arrives as a bool; a
                            // DBNull here would throw on the cast and be caught below.
                            saveResult.OK = (bool)cmd.Parameters["@Success"].Value;
                            if (!saveResult.OK)
                            {
                                saveResult.Message = "Another survey is already named '" + s.SurveyName + "'.";
                            }
                        }
                        // On a clash the transaction is rolled back at once, no child rows are
                        // attempted and OK stays false; the catch blocks are not involved.
                        if (!saveResult.OK)
                        {
                            txn.Rollback();
                        }
                        else
                        {
                            // Read before the parameter collection is cleared for the child
                            // procedures, while the output parameter is still part of the command.
                            saveResult.ModifiedDate = (DateTime)par.Value;

                            //  Related grants
                            if (s.GrantID.Count > 0)
                            {
                                // Each child procedure has its own parameter list, so the
                                // collection is cleared and rebuilt. The command keeps its
                                // transaction, so these calls belong to the same unit of work as
                                // the header. Example: grants 3 and 7 for survey 42 make two
                                // calls, (42,3) then (42,7).
                                cmd.Parameters.Clear();
                                cmd.CommandText = "proc_InsertGrantSurveys";
                                cmd.Parameters.AddWithValue("@SurveyID", s.SurveyID);
                                SqlParameter par_g = cmd.Parameters.Add("@GrantID", SqlDbType.Int);

                                // Runs only when the survey has at least one grant; otherwise the
                                // block is skipped and no grant procedure is called.
                                foreach (int g in s.GrantID)
                                {
                                    par_g.Value = g;
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            //  Survey questions
                            if (s.SurveyQuestions.Count > 0)
                            {
                                cmd.Parameters.Clear();
                                // Each question is linked together with its QuestionNumber taken
                                // from the question object. The number stored is that property,
                                // not the question's position in the list.
                                cmd.CommandText = "proc_InsertSurveyQuestions";
                                cmd.Parameters.AddWithValue("@SurveyID", s.SurveyID);
                                SqlParameter par_q = cmd.Parameters.Add("@QuestionID", SqlDbType.Int);
                                SqlParameter par_n = cmd.Parameters.Add("@QuestionNumber", SqlDbType.Int);

                                // Example: questions 12 and 5 numbered 1 and 2 under survey 42
                                // produce calls (42,12,1) and (42,5,2).
                                foreach (Question q in s.SurveyQuestions)
                                {
                                    par_q.Value = q.QuestionID;
                                    par_n.Value = q.QuestionNumber;
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            //  Survey narratives
                            if (s.SurveyNarratives.Count > 0)
                            {
                                cmd.Parameters.Clear();
                                // Each narrative pair's key is sent as @Description, one call per
                                // pair. VarChar with no size set takes its size from each assigned
                                // value.
                                cmd.CommandText = "proc_InsertSurveyNarrative";
                                cmd.Parameters.AddWithValue("@SurveyID", s.SurveyID);
                                SqlParameter par_d = cmd.Parameters.Add("@Description", SqlDbType.VarChar);

                                foreach (KeyValuePair<string, int> nar in s.SurveyNarratives)
                                {
                                    par_d.Value = nar.Key;
                                    cmd.ExecuteNonQuery();
                                }
                            }

                            // Committing only here means a failure in any child insert undoes the
                            // header save as well.
                            txn.Commit();
                        }
                    }
                    catch (SqlException sqle)
                    {
                        // The transaction exists only if Open and BeginTransaction succeeded; this
                        // guard also covers failures during the child inserts.
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Error saving survey." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Error saving survey." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Save an Abuser.
        /// </summary>
        public SaveResult SaveAbuser(Abuser a, SaveArg saveArg)
        {
            // Inserts or updates an abuser depending on IsNew with a single procedure call and no
            // transaction. For inserts the new record's key comes back through @AbuserID.
            SaveResult saveResult = new SaveResult(true);
            bool isNew = a.IsNew;

            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Output for inserts, and an input carrying the existing AbuserID for updates.
                    // The procedure name chosen alongside must match that direction.
                    SqlParameter par_ID = cmd.Parameters.Add("@AbuserID", SqlDbType.Int);
                    if (isNew)
                    {
                        cmd.CommandText = "proc_InsertAbuser";
                        par_ID.Direction = ParameterDirection.Output;
                    }
                    else
                    {
                        cmd.CommandText = "proc_UpdateAbuser";
                        par_ID.Value = a.AbuserID;
                    }
                    // The name, sex, birth date and lookup IDs are passed as they are held;
                    // AddWithValue infers each SQL type from the runtime value.
                    cmd.Parameters.AddWithValue("@FirstName", a.FirstName);
                    cmd.Parameters.AddWithValue("@LastName", a.LastName);
                    cmd.Parameters.AddWithValue("@MI", a.MI);
                    cmd.Parameters.AddWithValue("@Sex", a.Sex);
                    cmd.Parameters.AddWithValue("@DOB", a.DOB);
                    cmd.Parameters.AddWithValue("@EthnicityID", a.EthnicityID);
                    cmd.Parameters.AddWithValue("@TribeID", a.TribeID);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    SqlParameter par = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par.Direction = ParameterDirection.Output;
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        // On update ID is not assigned; only ModifiedDate is refreshed from the
                        // server's output.
                        if (isNew)
                        {
                            saveResult.ID = (int)par_ID.Value;
                        }
                        saveResult.ModifiedDate = (DateTime)par.Value;
                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save abuser." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save abuser." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        /// <summary>
        /// Save Abuser Intake.
        /// </summary>
        public SaveResult SaveAbuserIntake(AbuserIntake ai, SaveArg saveArg)
        {
            // One procedure inserts or updates, and the caller's key value decides which result to
            // read. An AbuserIntakeID of 0 is treated here as a new record whose key is read back
            // from the same InputOutput parameter.
            SaveResult saveResult = new SaveResult(true);
            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveAbuserIntake";
                    // For a new intake 0 is sent and the procedure's value replaces it; for an
                    // existing intake the current ID is sent and the returned value is ignored.
                    SqlParameter par_ai = cmd.Parameters.AddWithValue("@AbuserIntakeID", ai.AbuserIntakeID);
                    par_ai.Direction = ParameterDirection.InputOutput;
                    cmd.Parameters.AddWithValue("@AbuserID", ai.AbuserID);
                    cmd.Parameters.AddWithValue("@ProgramID", ai.ProgramID);
                    cmd.Parameters.AddWithValue("@VictimRelationshipID", ai.VictimRelationshipID);
                    cmd.Parameters.AddWithValue("@SubstanceAbuseID", ai.SubstanceAbuseID);
                    cmd.Parameters.AddWithValue("@SubstanceTreatmentID", ai.SubstanceTreatmentID);
                    cmd.Parameters.AddWithValue("@CounselingStatusID", ai.CounselingStatusID);
                    cmd.Parameters.AddWithValue("@CounselingResultID", ai.CounselingResultID);
                    cmd.Parameters.AddWithValue("@EntryDate", ai.EntryDate);
                    // A null ExitDate or Income is sent as DBNull.Value, because a parameter whose
                    // Value is null counts as not supplied, and the procedure would then report it
                    // missing unless it has a default.
                    if (ai.ExitDate != null)
                    {
                        cmd.Parameters.AddWithValue("@ExitDate", ai.ExitDate);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@ExitDate", DBNull.Value);
                    }
                    cmd.Parameters.AddWithValue("@TANF", ai.TANF);
                    cmd.Parameters.AddWithValue("@WIC", ai.WIC);
                    cmd.Parameters.AddWithValue("@SSI", ai.SSI);
                    cmd.Parameters.AddWithValue("@SSDI", ai.SSDI);
                    cmd.Parameters.AddWithValue("@FoodStamps", ai.FoodStamps);
                    cmd.Parameters.AddWithValue("@LowIncomeHousing", ai.LowIncomeHousing);
                    cmd.Parameters.AddWithValue("@AHCCCS", ai.AHCCCS);
                    cmd.Parameters.AddWithValue("@CashAssistance", ai.CashAssistance);
                    if (ai.Income != null)
                    {
                        cmd.Parameters.AddWithValue("@Income", ai.Income);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@Income", DBNull.Value);
                    }

                    cmd.Parameters.AddWithValue("@AbusePhysical", ai.AbusePhysical);
                    cmd.Parameters.AddWithValue("@AbuseSexual", ai.AbuseSexual);
                    cmd.Parameters.AddWithValue("@AbuseVerbalPsychological", ai.AbuseVerbalPsychological);
                    cmd.Parameters.AddWithValue("@AbuseEconomic", ai.AbuseEconomic);
                    cmd.Parameters.AddWithValue("@AbusedAsChild", ai.AbusedAsChild);
                    cmd.Parameters.AddWithValue("@AbuseWitness", ai.AbuseWitness);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    // Added last, after the input parameters; SqlClient binds stored procedure
                    // parameters by name, so this order does not affect the call.
                    SqlParameter par = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par.Direction = ParameterDirection.Output;
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        // Example: a new intake sent with ID 0 that the procedure returns as 15
                        // gives saveResult.ID 15. An existing intake with ID 9 leaves
                        // saveResult.ID unassigned. The object's own AbuserIntakeID is not updated
                        // here.
                        if (ai.AbuserIntakeID == 0)
                        {
                            saveResult.ID = (int)par_ai.Value;
                        }
                        saveResult.ModifiedDate = (DateTime)par.Value;
                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save abuser intake." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save abuser intake." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }
        //----------------------------------------------------------------------

        /// <summary>
        /// Save Information Release.
        /// </summary>
        public SaveResult SaveInfoRelease(InfoRelease i, SaveArg saveArg)
        {
            // Saves a release record and then inserts its entity links in one serializable
            // transaction. For a new release the generated ID is written back to the InfoRelease
            // object, so the link inserts that follow use it.
            SaveResult saveResult = new SaveResult(true);

            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveInfoRelease";

                    // Sent as an input for existing releases. Only for new ones is the direction
                    // switched to InputOutput below, so the procedure's value can be read back.
                    SqlParameter par = cmd.Parameters.AddWithValue("@ReleaseID", i.ReleaseID);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    cmd.Parameters.AddWithValue("@ParticipantID", i.ParticipantID);
                    cmd.Parameters.AddWithValue("@ReleaseTypeID", i.ReleaseTypeID);
                    // The cast to object lets ?? choose DBNull.Value when the nullable date has no
                    // value; without it the two operands would share no common type.
                    cmd.Parameters.AddWithValue("@FromDate", (object)i.FromDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ToDate", (object)i.ToDate ?? DBNull.Value);
                    if (i.IsNew)
                    {
                        par.Direction = ParameterDirection.InputOutput;
                    }
                    SqlParameter par_d = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par_d.Direction = ParameterDirection.Output;

                    SqlTransaction txn = null;
                    try
                    {
                        cnn.Open();
                        txn = cnn.BeginTransaction(IsolationLevel.Serializable);
                        cmd.Transaction = txn;
                        cmd.ExecuteNonQuery();

                        // Read before the parameter list is cleared for the entity inserts.
                        saveResult.ModifiedDate = (DateTime)par_d.Value;
                        if (i.IsNew)
                        {
                            saveResult.ID = (int)par.Value;
                            i.ReleaseID = saveResult.ID;
                        }

                        // Entity inserts run for new and existing releases alike. An empty
                        // ReleaseEntities list makes no calls, but the release itself is still
                        // committed.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_InsertReleaseEntity";
                        cmd.Parameters.AddWithValue("@ReleaseID", i.ReleaseID);
                        SqlParameter par_e = cmd.Parameters.Add("@EntityID", SqlDbType.Int);

                        // Example: release 20 with entities 4 and 9 makes two calls, (20,4) then
                        // (20,9). If the second fails, the release row and the first link are both
                        // rolled back.
                        foreach (int e in i.ReleaseEntities)
                        {
                            par_e.Value = e;
                            cmd.ExecuteNonQuery();
                        }

                        txn.Commit();

                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        // Rollback undoes both the release save and any links already inserted in
                        // this transaction.
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save information release." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save information release." +
                                             Environment.NewLine + ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        /// <summary>
        /// Save a program, contact or other entry
        /// </summary>
        //----------------------------------------------------------------------
        public SaveResult SaveEntry(string entry, bool isNew, Enums.RecordType recordType, int recordID, SaveArg saveArg)
        {
            // Saves a single text entry for the record kind named by recordType through one
            // procedure. The record ID travels both ways, and for a new entry the procedure's
            // value becomes saveResult.ID.
            SaveResult saveResult = new SaveResult(true);
            if (isNew)
            {
                // Zero is sent for new entries regardless of the caller's recordID. The change
                // stays local because the int parameter is passed by value.
                recordID = 0;   //  recordID is OUTPUT value
            }
            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveEntry";
                    cmd.Parameters.AddWithValue("@Entry", entry);
                    SqlParameter par_recordID = cmd.Parameters.AddWithValue("@RecordID", recordID);
                    par_recordID.Direction = ParameterDirection.InputOutput;
                    // The enum is sent as its member name, not its number, so renaming a member
                    // changes the text the procedure receives.
                    cmd.Parameters.AddWithValue("@RecordType", recordType.ToString());
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    SqlParameter par = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par.Direction = ParameterDirection.Output;
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        // Uses the caller's isNew flag rather than testing the ID. An update
                        // leaves saveResult.ID unassigned even though the parameter was two-way.
                        if (isNew)
                        {
                            saveResult.ID = (int)par_recordID.Value;
                        }
                        saveResult.ModifiedDate = (DateTime)par.Value;
                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save entry." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save entry." +
                                             Environment.NewLine + ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }
        //----------------------------------------------------------------------

        /// <summary>
        /// Save an Assessment.
        /// </summary>
        public SaveResult SaveAssessment(Assessment a, SaveArg saveArg)
        {
            // Saves an assessment header and its items in one serializable transaction. An
            // AssessmentID of 0 marks a new assessment, whose generated key is written back to the
            // object before the items are saved under it.
            SaveResult saveResult = new SaveResult(true);

            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveAssessment";

                    // Input-only for existing assessments; it is made InputOutput below only when
                    // the ID is 0.
                    SqlParameter par = cmd.Parameters.AddWithValue("@AssessmentID", a.AssessmentID);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    cmd.Parameters.AddWithValue("@IntakeID", a.IntakeID);
                    cmd.Parameters.AddWithValue("@AssessmentDate", a.AssessmentDate);
                    if (a.AssessmentID == 0)
                    {
                        par.Direction = ParameterDirection.InputOutput;
                    }
                    SqlParameter par_d = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par_d.Direction = ParameterDirection.Output;

                    SqlTransaction txn = null;
                    try
                    {
                        cnn.Open();
                        txn = cnn.BeginTransaction(IsolationLevel.Serializable);
                        cmd.Transaction = txn;
                        cmd.ExecuteNonQuery();

                        saveResult.ModifiedDate = (DateTime)par_d.Value;
                        // The object still holds 0 for a new assessment at this point, so this
                        // test matches the one that set the parameter direction above.
                        if (a.AssessmentID == 0)
                        {
                            saveResult.ID = (int)par.Value;
                            a.AssessmentID = saveResult.ID;
                        }

                        // The item procedure has a different parameter set, so the collection is
                        // rebuilt. The command keeps the open transaction, so the items commit or
                        // roll back together with the header.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_SaveAssessmentItem";
                        cmd.Parameters.AddWithValue("@AssessmentID", a.AssessmentID);
                        SqlParameter par_domain = cmd.Parameters.Add("@DomainID", SqlDbType.Int);
                        SqlParameter par_status = cmd.Parameters.Add("@StatusID", SqlDbType.Int);
                        // AssessmentItems maps a domain ID to a status ID. Example: {5:2, 8:1}
                        // under assessment 31 makes calls (31,5,2) and (31,8,1). An empty map
                        // saves only the header.
                        foreach (KeyValuePair<int, int> pair in a.AssessmentItems)
                        {
                            par_domain.Value = pair.Key;
                            par_status.Value = pair.Value;
                            cmd.ExecuteNonQuery();
                        }

                        txn.Commit();
                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        // A failure in the header or in any item undoes all rows written in this
                        // transaction. For a new assessment, the ID already copied onto the object
                        // is not reset.
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save assessment." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        if (txn != null)
                        {
                            txn.Rollback();
                        }
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save assessment." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        /// <summary>
        /// Save a tangible good type.
        /// </summary>
        public SaveResult SaveTangibleGoodType(bool isNew, int goodTypeID, string goodType, bool isCurrent, SaveArg saveArg)
        {
            // Inserts or updates a good type through one procedure. @IsNew tells it which, and
            // @GoodTypeID is always two-way, but its returned value is used only for new types. On
            // success OK stays as the constructor set it.
            SaveResult saveResult = new SaveResult(true);

            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveTangibleGoodType";

                    SqlParameter par_d = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    par_d.Direction = ParameterDirection.Output;

                    // For a new type the caller's goodTypeID is still sent; only the value coming
                    // back is used.
                    SqlParameter par = cmd.Parameters.AddWithValue("@GoodTypeID", goodTypeID);
                    par.Direction = ParameterDirection.InputOutput;

                    cmd.Parameters.AddWithValue("@IsNew", isNew);
                    cmd.Parameters.AddWithValue("@GoodType", goodType);
                    cmd.Parameters.AddWithValue("@IsCurrent", isCurrent);
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        if (isNew)
                        {
                            saveResult.ID = (int)par.Value;
                        }
                        // Read for both inserts and updates; a DBNull here throws on the cast and
                        // turns into a failed result.
                        saveResult.ModifiedDate = (DateTime)par_d.Value;
                    }
                    catch (SqlException sqle)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save tangible good type." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save tangible good type." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }

        /// <summary>
        /// Saves intake task data
        /// </summary>
        public SaveResult SaveIntakeTask(IntakeTask it, string connectString)
        {
            // Takes a connect string directly instead of a SaveArg, sends no user name and reads
            // no output. The result therefore carries only OK and, on failure, a message.
            SaveResult saveResult = new SaveResult(true);

            using (SqlConnection cnn = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_SaveIntakeTask";
                    // @IsNew and @TaskID are both passed so the procedure itself decides between
                    // insert and update for this intake and task pair.
                    cmd.Parameters.AddWithValue("@IsNew", it.IsNew);
                    cmd.Parameters.AddWithValue("@TaskID", it.TaskID);
                    cmd.Parameters.AddWithValue("@IntakeID", it.IntakeID);
                    // The conditional supplies either the completion date or DBNull.Value, so a
                    // task with no completion date is stored as SQL NULL.
                    cmd.Parameters.AddWithValue("@CompletedDate", it.CompletedDate.HasValue ? it.CompletedDate.Value : DBNull.Value);
                    try
                    {
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        saveResult.OK = true;
                    }
                    catch (SqlException sqle)
                    {
                        // No transaction is used here; a failure only marks the result and keeps
                        // the exception text after the fixed prefix.
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save intake task." +
                                             Environment.NewLine +
                                             sqle.Message;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save intake task." +
                                             Environment.NewLine +
                                             ex.Message;
                    }
                    finally
                    {
                        cnn.Close();
                    }
                }
            }
            return saveResult;
        }
        #endregion Implementation of IDataManager
    }
}
