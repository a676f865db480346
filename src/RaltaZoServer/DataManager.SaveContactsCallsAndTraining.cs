/*
 * Saves client, call and training records through SQL Server stored procedures, with each method
 * opening its own connection built from serverInfo plus Credentials(saveArg.ConnectString). Each
 * method either picks an insert or update procedure, or passes an @IsNew flag to a single save
 * procedure. It binds the record's fields and saveArg.UserName, then reads the new key and the
 * server's modified timestamp back through output parameters. Methods that also write link rows
 * (staff, topics, hotline referrals, call services) run every command in one serializable
 * transaction, so the parent row and its children commit or roll back together. Errors raised
 * while executing come back in the SaveResult with OK false and a message holding the driver's
 * text, except non-SQL errors in SaveCall, which propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;

namespace RaltaZo.Server {
    internal partial class DataManager : RaltaZo.Shared.IDataManager {
        #region Saving
        public Shared.SaveResult SaveAlias(Shared.Alias alias, bool isChild, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = alias.IsNew;
            // A fresh connection per call; the using blocks dispose the command and connection
            // even if an exception escapes the try below.
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                // The same @AliasID parameter serves both cases: an output slot the insert
                // procedure fills, or the input key telling the update procedure which row to
                // change.
                SqlParameter paramID = cmd.Parameters.Add("@AliasID", SqlDbType.Int);
                if (newRecord) {
                    if (isChild) cmd.CommandText = "proc_InsertChildAlias"; else cmd.CommandText = "proc_InsertAlias";
                    paramID.Direction = ParameterDirection.Output;
                }
                else {
                    if (isChild) cmd.CommandText = "proc_UpdateChildAlias"; else cmd.CommandText = "proc_UpdateAlias";
                    paramID.Value = alias.AliasID;
                }
                if (isChild) cmd.Parameters.AddWithValue("@ChildID", alias.ClientID);
                else cmd.Parameters.AddWithValue("@ParticipantID", alias.ClientID);
                cmd.Parameters.AddWithValue("@FirstName", alias.FirstName);
                cmd.Parameters.AddWithValue("@MI", alias.MI);
                cmd.Parameters.AddWithValue("@LastName", alias.LastName);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                // The procedures report the server-side modification timestamp through @GetDate,
                // which the caller receives as result.ModifiedDate.
                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;
                try {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    // Output values exist only after ExecuteNonQuery; if the procedure leaves the
                    // key or @GetDate as DBNull, the cast throws and the general catch reports the
                    // save as failed.
                    if (newRecord) result.ID = (int)paramID.Value;
                    result.OK = true;
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;
                }
                catch (SqlException ex) {
                    result.OK = false;
                    result.Message = "Unable to save alias." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    // Non-SQL errors, such as a failed cast of an output value, produce the same
                    // message as SQL errors, so callers cannot tell them apart from the text
                    // prefix alone.
                    result.OK = false;
                    result.Message = "Unable to save alias." + Environment.NewLine + ex.Message;
                }
                finally { conn.Close(); }
            }
            return result;
        }
        /// <summary>
        /// Uses the same insert-or-update pattern as SaveAlias for an emergency contact, with no
        /// transaction because only one procedure call is made.
        /// </summary>
        public Shared.SaveResult SaveEmerContact(Shared.EmerContact emerContact, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = emerContact.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter paramID = cmd.Parameters.Add("@EmerContactID", SqlDbType.Int);
                if (newRecord) {
                    cmd.CommandText = "proc_InsertEmerContact";
                    paramID.Direction = ParameterDirection.Output;
                }
                else {
                    cmd.CommandText = "proc_UpdateEmerContact";
                    paramID.Value = emerContact.EmerContactID;
                }
                // Unlike aliases, the owner is always bound as @ParticipantID; there is no child
                // variant.
                cmd.Parameters.AddWithValue("@ParticipantID", emerContact.ParticipantID);
                cmd.Parameters.AddWithValue("@ContactName", emerContact.ContactName);
                cmd.Parameters.AddWithValue("@Relationship", emerContact.Relationship);

                cmd.Parameters.AddWithValue("@Address", emerContact.Address);
                cmd.Parameters.AddWithValue("@City", emerContact.City);
                cmd.Parameters.AddWithValue("@State", emerContact.State);
                cmd.Parameters.AddWithValue("@Zip", emerContact.Zip);

                cmd.Parameters.AddWithValue("@Phone", emerContact.Phone);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;

                try {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    if (newRecord) result.ID = (int)paramID.Value;
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;
                    result.OK = true;
                }
                catch (SqlException ex) {
                    result.OK = false;
                    result.Message = "Unable to save emergency contact record." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to save emergency contact record." + Environment.NewLine + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Saves a referral and then links each staff member in referral.StaffID to it, all inside
        /// one serializable transaction, so a failure in any staff link also undoes the referral
        /// insert or update. For new records, ReferralID is written back onto the referral object
        /// before the commit, and result.ID is taken from it only after the commit succeeds.
        /// </summary>
        public Shared.SaveResult SaveReferral(Shared.Referral referral, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = referral.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter paramID = cmd.Parameters.Add("@ReferralID", SqlDbType.Int);
                if (newRecord) {
                    cmd.CommandText = "proc_InsertReferral";
                    paramID.Direction = ParameterDirection.Output; 
                }
                else  {
                    cmd.CommandText = "proc_UpdateReferral";
                    paramID.Value = referral.ReferralID;
                }
                cmd.Parameters.AddWithValue("@ClientID", referral.ClientID);
                cmd.Parameters.AddWithValue("@ClientTypeID", referral.ClientTypeID);
                cmd.Parameters.AddWithValue("@IntakeID", referral.IntakeID);
                cmd.Parameters.AddWithValue("@ReferralTypeID", referral.ReferralTypeID);
                cmd.Parameters.AddWithValue("@ReferralDate", referral.ReferralDate);
                cmd.Parameters.AddWithValue("@NumberReferrals", referral.NumberReferrals);
                cmd.Parameters.AddWithValue("@Agency", referral.Agency);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;

                // Declared outside try so the catch blocks can roll back; it stays null if Open or
                // BeginTransaction throws, which is why Rollback is called with the
                // null-conditional operator.
                SqlTransaction transaction = null;
                try {
                    conn.Open();
                    transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                    // A command on a connection with a pending local transaction must be enlisted
                    // in it before executing. The assignment also carries over to the later
                    // link-row executions on this same command.
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    // The @ReferralID parameter object is reused for the staff links, so after an
                    // insert it becomes an input holding the new key. Example: the insert returns
                    // 57, then StaffID [3, 8] produces two proc_InsertStaffReferral calls, (57, 3)
                    // and (57, 8). For an update it already holds the existing key as input.
                    if (newRecord) {
                        referral.ReferralID = (int)paramID.Value;
                        paramID.Direction = ParameterDirection.Input;
                        paramID.Value = referral.ReferralID;
                    }
                    // Taken from the first procedure's output before the command is reconfigured
                    // for link rows.
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;
                    // A null or empty StaffID list skips linking entirely, and the referral alone
                    // is committed.
                    if (referral.StaffID != null && referral.StaffID.Count > 0) {
                        // Clear drops all referral-procedure parameters, including paramID, so
                        // only the key and @StaffID are sent to the link procedure.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_InsertStaffReferral";
                        cmd.Parameters.Add(paramID);
                        SqlParameter param = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                        // One execution per list entry; duplicate IDs are sent again and left to
                        // the procedure to accept or reject.
                        foreach (int staffID in referral.StaffID) {
                            param.Value = staffID;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                    result.ID = referral.ReferralID;
                    result.OK = true;
                }
                catch (SqlException ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save referral data." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save referral data." + Environment.NewLine + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Saves a note with the same insert-or-update pattern as SaveAlias, in a single call
        /// without a transaction.
        /// </summary>
        public Shared.SaveResult SaveNote(Shared.Note note, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = note.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter paramID = cmd.Parameters.Add("@NoteID", SqlDbType.Int);
                if (newRecord) {
                    cmd.CommandText = "proc_InsertNote";
                    paramID.Direction = ParameterDirection.Output;
                }
                else {
                    cmd.CommandText = "proc_UpdateNote";
                    paramID.Value = note.NoteID;
                }
                cmd.Parameters.AddWithValue("@ClientID", note.ClientID);
                // ClientTypeID is cast to int, so the procedure receives its numeric value.
                cmd.Parameters.AddWithValue("@ClientTypeID", (int)note.ClientTypeID);
                cmd.Parameters.AddWithValue("@NoteDate", note.NoteDate);
                cmd.Parameters.AddWithValue("@Subject", note.Subject);
                cmd.Parameters.AddWithValue("@NoteText", note.NoteText);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;
                try {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    if (newRecord) result.ID = (int)paramID.Value;
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;
                    result.OK = true;
                }
                catch (SqlException ex) {
                    result.OK = false;
                    result.Message = "Unable to save note." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to save note." + Environment.NewLine + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        public Shared.SaveResult SaveCall(Shared.Call call, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = call.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_SaveCall";

                // @CallID is InputOutput: it sends the existing key for an update and receives the
                // generated key for an insert. AddWithValue infers its SQL type from call.CallID.
                SqlParameter paramID = cmd.Parameters.AddWithValue("@CallID", call.CallID);
                paramID.Direction = ParameterDirection.InputOutput;
                cmd.Parameters.AddWithValue("@IsNew", call.IsNew);
                cmd.Parameters.AddWithValue("@Sex", call.Sex);
                cmd.Parameters.AddWithValue("@Anonymous", call.Anonymous);
                cmd.Parameters.AddWithValue("@TurnAway", call.TurnAway);
                cmd.Parameters.AddWithValue("@ContactType", call.ContactType);
                cmd.Parameters.AddWithValue("@ShelterID", call.ShelterID);
                cmd.Parameters.AddWithValue("@CallTypeID", call.CallTypeID);
                cmd.Parameters.AddWithValue("@CallSubjectID", call.CallSubjectID);
                cmd.Parameters.AddWithValue("@ReferralSourceID", call.ReferralSourceID);
                cmd.Parameters.AddWithValue("@LocationID", call.LocationID);
                
                cmd.Parameters.AddWithValue("@CallDate", call.CallDate);
                // for some odd reason the DataGridView sometimes add a bogus "-1" row and causes problem later
                if (call.NumberChildren < 0) cmd.Parameters.AddWithValue("@NumberChildren", 0);
                else cmd.Parameters.AddWithValue("@NumberChildren", call.NumberChildren);
                cmd.Parameters.AddWithValue("@Note", call.Note);
                cmd.Parameters.AddWithValue("@FirstName", call.FirstName);
                cmd.Parameters.AddWithValue("@LastName", call.LastName);
                cmd.Parameters.AddWithValue("@MI", call.MI);
                cmd.Parameters.AddWithValue("@Initials", call.Initials);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                cmd.Parameters.AddWithValue("@ShelterRequested", call.ShelterRequested);
                cmd.Parameters.AddWithValue("@RequestOutcomeID", call.RequestOutcomeID);
                cmd.Parameters.AddWithValue("@ReasonDeniedID", call.ReasonDeniedID);

                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;
                SqlTransaction transaction = null;
                    try {
                        conn.Open();
                        transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                        cmd.Transaction = transaction;
                        cmd.ExecuteNonQuery();
                        // For an existing call the key is not read back, so call.CallID keeps its
                        // own value and result.ID matches it.
                        if (newRecord) call.CallID = (int)paramID.Value;
                        result.ID = call.CallID;
                        if (call.HotlineReferrals != null && call.HotlineReferrals.Count > 0) {
                            // Clearing removes every parameter of the save procedure, including
                            // the InputOutput @CallID, so the key is added back as a plain input
                            // for the link procedure.
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_InsertHotlineReferral";
                            cmd.Parameters.AddWithValue("@CallID", call.CallID);
                            SqlParameter param = cmd.Parameters.Add("@HotlineReferralID", SqlDbType.Int);
                            // A single @HotlineReferralID parameter is reassigned and executed
                            // once per list entry, always with the same call key.
                            for (int i = 0; i < call.HotlineReferrals.Count; i++) {
                                param.Value = call.HotlineReferrals[i];
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // save call services
                        if (call.CallServices.Count > 0) {
                            // Staff-to-session pairs are buffered because each session key is
                            // known only after its service row is inserted, and the staff rows
                            // need a different procedure and parameter set. Example: a service
                            // with StaffID [4, 9] returning session 101 and a second with StaffID
                            // [4] returning 102 yield (4,101), (9,101), (4,102), so three staff
                            // rows are written after both services.
                            List<Tuple<int, int>> staffSessionIds = new List<Tuple<int, int>>();
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_InsertCallService";
                            cmd.Parameters.AddWithValue("@CallID", call.CallID);
                            SqlParameter paramSessionID = cmd.Parameters.Add("@SessionID", SqlDbType.Int);
                            // Output only: the procedure returns a new session key on every
                            // execution, read immediately after each call before the next service
                            // overwrites it.
                            paramSessionID.Direction = ParameterDirection.Output;
                            SqlParameter paramProgramID = cmd.Parameters.Add("@ProgramID", SqlDbType.Int);
                            SqlParameter paramServiceID = cmd.Parameters.Add("@ServiceID", SqlDbType.Int);
                            SqlParameter paramFocusID = cmd.Parameters.Add("@FocusID", SqlDbType.Int);
                            SqlParameter paramSessionHours = cmd.Parameters.Add("@SessionHours", SqlDbType.Float);
                            SqlParameter paramNumberStaff = cmd.Parameters.Add("@NumberStaff", SqlDbType.Int);

                            foreach (Shared.CallService cs in call.CallServices) {
                                paramProgramID.Value = cs.ProgramID;
                                paramServiceID.Value = cs.ServiceID;
                                // A missing focus is sent as DBNull so the column receives SQL
                                // NULL.
                                if (!cs.FocusID.HasValue) paramFocusID.Value = DBNull.Value;
                                else paramFocusID.Value = cs.FocusID;
                                paramSessionHours.Value = cs.SessionHours;
                                paramNumberStaff.Value = cs.NumberStaff;

                                cmd.ExecuteNonQuery();
                                int sID = (int)paramSessionID.Value;
                                foreach (int staffID in cs.StaffID) staffSessionIds.Add(new Tuple<int, int>(staffID, sID));
                            }
                            // save staff sessions
                            if (staffSessionIds.Count > 0) {
                                // The two parameters are created once and their values are swapped
                                // per pair, looked up by name on each iteration.
                                cmd.Parameters.Clear();
                                cmd.CommandText = "proc_InsertStaffCallService";
                                cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                                cmd.Parameters.Add("@SessionID", SqlDbType.Int);
                                foreach (var tup in staffSessionIds) {
                                    cmd.Parameters["@StaffID"].Value = tup.Item1;
                                    cmd.Parameters["@SessionID"].Value = tup.Item2;
                                    cmd.ExecuteNonQuery();
                                }
                            }

                        }
                        // modifiedDateParam still holds the value the save procedure returned,
                        // even though the command's parameters have been cleared since then; it is
                        // read before the commit.
                        result.ModifiedDate = (DateTime)modifiedDateParam.Value;
                        transaction.Commit();
                    }
                    catch (SqlException ex) {
                        transaction?.Rollback();
                        // On success this method never assigns result.OK, so it keeps whatever the
                        // SaveResult(true) constructor set; only this catch sets it to false.
                        result.Message = "Error saving call record.\n" + ex.Message;
                        result.OK = false;
                    }
                    finally {
                        conn.Close();
                    }
            }
            return result;
        }
        /// <summary>
        /// Saves a credential and, when it is a requirement with staff assigned, adds a staff
        /// requirement row for each staff ID, all in one serializable transaction.
        /// </summary>
        public Shared.SaveResult SaveCredential(Shared.Credential credential, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = credential.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter paramID = cmd.Parameters.Add("@CredentialID", SqlDbType.Int);
                if (newRecord) {
                    cmd.CommandText = "proc_InsertCredential";
                    paramID.Direction = ParameterDirection.Output;
                }
                else {
                    cmd.CommandText = "proc_UpdateCredential";
                    paramID.Value = credential.CredentialID;
                }
                cmd.Parameters.AddWithValue("@Credential", credential.CredentialName);
                cmd.Parameters.AddWithValue("@Frequency", credential.Frequency);
                cmd.Parameters.AddWithValue("@IsSubject", credential.IsSubject);
                cmd.Parameters.AddWithValue("@IsCurrent", credential.IsCurrent);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;
                SqlTransaction transaction = null;
                try {
                    conn.Open();
                    transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    if (newRecord) credential.CredentialID = (int)paramID.Value;
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;
                    result.ID = credential.CredentialID;
                    // OK is set before the staff rows are written; if one of those fails, the
                    // catch resets it to false and the rollback also discards the credential save.
                    result.OK = true;
                    // Because && short-circuits, StaffIDs is read only when IsRequirement is true;
                    // a non-requirement credential never touches the list.
                    if (credential.IsRequirement && credential.StaffIDs.Count > 0) { // add staff requirements
                        cmd.CommandText = "proc_AddStaffRequirement";
                        cmd.Parameters.Clear();
                        // The credential's key, whether new or existing, is passed as
                        // @RequirementID.
                        cmd.Parameters.AddWithValue("@RequirementID", credential.CredentialID);
                        SqlParameter param = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                        foreach (int id in credential.StaffIDs) {
                            param.Value = id;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (SqlException ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save credential.\n" + ex.Message;
                }
                catch (Exception ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save credential.\n" + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Saves a training session, then in one serializable transaction records attendance for
        /// session.StaffID and marks a requirement completed for each ID in the separate staffIDs
        /// argument. The two lists feed different procedures and may differ: attendance rows are
        /// keyed by the session, and requirement updates by the session's SubjectID.
        /// </summary>
        public Shared.SaveResult SaveTrainingSession(Shared.TrainingSession session, List<int> staffIDs, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = session.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_SaveTrainingSession";

                cmd.Parameters.AddWithValue("@IsNew", newRecord);
                // InputOutput like @CallID in SaveCall, with @IsNew telling the procedure whether
                // to insert or update.
                SqlParameter paramID = cmd.Parameters.AddWithValue("@SessionID", session.SessionID);
                paramID.Direction = ParameterDirection.InputOutput;
                cmd.Parameters.AddWithValue("@SubjectID", session.SubjectID);
                cmd.Parameters.AddWithValue("@SessionDate", session.SessionDate);
                cmd.Parameters.AddWithValue("@SessionHours", session.SessionHours);
                cmd.Parameters.AddWithValue("@PrepHours", session.PrepHours);
                cmd.Parameters.AddWithValue("@OnSite", session.OnSite);
                cmd.Parameters.AddWithValue("@SessionNote", session.SessionNote);
                cmd.Parameters.AddWithValue("@Facilitators", session.Facilitators);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;

                SqlTransaction transaction = null;
                try {
                    conn.Open();
                    transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    if (newRecord) session.SessionID = (int)paramID.Value;
                    result.ID = session.SessionID;
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;

                    // An empty attendance list skips these rows; the requirement updates below
                    // still run.
                    if (session.StaffID.Count > 0) {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_InsertStaffTraining";
                        cmd.Parameters.AddWithValue("@SessionID", session.SessionID);
                        SqlParameter param = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                        foreach (int id in session.StaffID) {
                            param.Value = id;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Example: a session with SubjectID 12 and staffIDs [5, 7] calls
                    // proc_UpdateStaffRequirement twice, each time with RequirementID 12 and the
                    // session date as CompletedDate, once for staff 5 and once for staff 7.
                    if (staffIDs.Count > 0) { // add staff requirements
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_UpdateStaffRequirement";
                        cmd.Parameters.AddWithValue("@RequirementID", session.SubjectID);
                        cmd.Parameters.AddWithValue("@CompletedDate", session.SessionDate);
                        SqlParameter param = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                        foreach (int id in staffIDs) {
                            param.Value = id;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                    // OK is assigned only after Commit, so a failure in any link call leaves it
                    // false through the catch.
                    result.OK = true;
                }
                catch (SqlException ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save training session data." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save training session data." + Environment.NewLine + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        /// <summary>
        /// Saves a facilitator name and current flag in a single call, without a transaction or a
        /// modified-date output; only new records get result.ID.
        /// </summary>
        public Shared.SaveResult SaveFacilitator(Shared.Facilitator facilitator, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = facilitator.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter paramID = cmd.Parameters.Add("@FacilitatorID", SqlDbType.Int);
                if (newRecord) {
                    cmd.CommandText = "proc_InsertFacilitator";
                    paramID.Direction = ParameterDirection.Output;
                }
                else {
                    cmd.CommandText = "proc_UpdateFacilitator";
                    paramID.Value = facilitator.FacilitatorID;
                }
                cmd.Parameters.AddWithValue("@Facilitator", facilitator.FacilitatorName);
                cmd.Parameters.AddWithValue("@IsCurrent", facilitator.IsCurrent);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                try {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    if (newRecord) result.ID = (int)paramID.Value;
                    result.OK = true;
                }
                catch (SqlException ex) {
                    result.OK = false;
                    // SQL Server error 2627 is a primary key or unique constraint violation, taken
                    // here to mean the name already exists. result.ID is set to -1 so the caller
                    // can tell this case apart from other failures.
                    if (ex.Number == 2627) {
                        result.Message = "Facilitator '" + facilitator.FacilitatorName + "' is already in list (possibly non-current).";
                        result.ID = -1;
                    }
                    else result.Message = "Unable to save facilitator." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to save facilitator." + Environment.NewLine + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        public Shared.SaveResult SavePresentation(Shared.Presentation presentation, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool newRecord = presentation.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using (SqlCommand cmd = conn.CreateCommand()) {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_SavePresentation";

                SqlParameter paramID = cmd.Parameters.AddWithValue("@PresentationID", presentation.PresentationID);
                paramID.Direction = ParameterDirection.InputOutput;
                cmd.Parameters.AddWithValue("@IsNew", presentation.IsNew);
                cmd.Parameters.AddWithValue("@PresentationDate", presentation.PresentationDate);
                // Optional hours are sent as DBNull when absent, so the columns receive SQL NULL
                // rather than a number.
                if (presentation.PresentationHours.HasValue) cmd.Parameters.AddWithValue("@PresentationHours", presentation.PresentationHours);
                else cmd.Parameters.AddWithValue("@PresentationHours", DBNull.Value);
                if (presentation.PrepHours.HasValue) cmd.Parameters.AddWithValue("@PrepHours", presentation.PrepHours);
                else cmd.Parameters.AddWithValue("@PrepHours", DBNull.Value);
                cmd.Parameters.AddWithValue("@NumberAttended", presentation.NumberAttended);
                cmd.Parameters.AddWithValue("@Location", presentation.Location);
                cmd.Parameters.AddWithValue("@YouthTargeted", presentation.YouthTargeted);
                cmd.Parameters.AddWithValue("@Note", presentation.Note);
                cmd.Parameters.AddWithValue("@IsPresentation", presentation.IsPresentation);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                SqlParameter modifiedDateParam = cmd.Parameters.Add("@GetDAte", SqlDbType.DateTime);
                modifiedDateParam.Direction = ParameterDirection.Output;

                SqlTransaction transaction = null;
                try {
                    conn.Open();
                    transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    if (newRecord) presentation.PresentationID = (int)paramID.Value;
                    result.ID = presentation.PresentationID;
                    result.ModifiedDate = (DateTime)modifiedDateParam.Value;

                    // Staff and topic links are inserted only after the main row exists, since
                    // both need its key; for an update the existing PresentationID is used.
                    if (presentation.StaffID.Count > 0) {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_InsertStaffPresentation";
                        cmd.Parameters.AddWithValue("@PresentationID", presentation.PresentationID);
                        SqlParameter param = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
                        foreach (int id in presentation.StaffID) {
                            param.Value = id;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    if (presentation.TopicID.Count > 0) {
                        cmd.Parameters.Clear();
                        cmd.CommandText = "proc_InsertPresentationTopic";
                        cmd.Parameters.AddWithValue("@PresentationID", presentation.PresentationID);
                        SqlParameter param = cmd.Parameters.Add("@TopicID", SqlDbType.Int);
                        foreach (int id in presentation.TopicID) {
                            param.Value = id;
                            cmd.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                    result.OK = true;
                }
                catch (SqlException ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save presentation data." + Environment.NewLine + ex.Message;
                }
                catch (Exception ex) {
                    transaction?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save presentation data." + Environment.NewLine + ex.Message;
                }
                finally {
                    conn.Close();
                }
            }
            return result;
        }
        #endregion
    }
}
