/*
 * Loads single records for the server's data layer. Each public method opens its own SqlConnection
 * built from serverInfo plus Credentials(connectString), runs a stored procedure keyed by the
 * record's ID, and copies the columns into a RaltaZo.Shared object marked IsNew = false and
 * IsChanged = false. Nullable columns are mapped to sentinels such as -1, null or an empty string.
 * Several procedures return more than one result set, which are read in order with NextResult to
 * fill lists such as staff, services or topics. Errors are not rethrown: they are written through
 * AppendLog, the method returns null (or a null DataSet), and a finally block closes the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using RaltaZo.Shared;

namespace RaltaZo.Server
{
    internal partial class DataManager : IDataManager
    {

        #region Retrieve Data

        #region Abuser

        /// <summary>
        /// Returns the abuser record together with a DataSet holding every result set that
        /// proc_GetAbuserData produces, so the caller gets both the typed object and the related
        /// lists in one round trip. On any error the tuple still comes back, with a null DataSet
        /// and an Abuser that may be only partly filled.
        /// </summary>
        public Tuple<Abuser, DataSet> GetAbuserData(int abuserID, string connectString)
        {

            Abuser abuser = new Abuser();
            DataSet ds = new DataSet("AbuserLists");

            // DataSet.Load assigns these names to the result sets by position: the first result
            // set becomes "Abuser", the second "AbuserIntakes", and so on through "Notes". The
            // order must match the order in which the procedure returns its SELECTs.
            string[] tableNames = new string[] { "Abuser", "AbuserIntakes", "ServiceSessions", "Referrals", "Notes" };

            // The connection string is the serverInfo field with the text returned by
            // Credentials(connectString) appended to it; every method in this class builds its
            // connection the same way.
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetAbuserData";
                    comm.Parameters.AddWithValue("@AbuserID", abuserID);

                    try
                    {
                        con.Open();

                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            // Load reads every result set from the reader in a single call.
                            // OverwriteChanges makes the loaded values both the current and the
                            // original row versions, so the new tables start with no pending
                            // changes.
                            ds.Load(dReader, LoadOption.OverwriteChanges, tableNames);
                            dReader.Close();
                        }

                        // The Abuser fields come from the first row of the first named table. If
                        // that table has no rows, Rows[0] throws, the general catch sets ds to
                        // null, and the returned Abuser carries only the AbuserID assigned on the
                        // next line.
                        DataTable dt = ds.Tables["Abuser"];
                        abuser.AbuserID = abuserID;
                        DataRow dr = dt.Rows[0];
                        abuser.FirstName = (string)dr["FirstName"];
                        abuser.MI = (String)dr["MI"];
                        abuser.LastName = (string)dr["LastName"];
                        abuser.Sex = (string)dr["Sex"];
                        abuser.DOB = (DateTime)dr["DOB"];
                        abuser.EthnicityID = (int)dr["EthnicityID"];
                        // A database NULL in TribeID is stored as -1 because the property is read
                        // as a plain int. GetAbuser and GetChild use the same -1 sentinel.
                        if (dr["TribeID"] == DBNull.Value)
                            abuser.TribeID = -1;
                        else

                            abuser.TribeID = (int)dr["TribeID"];
                        abuser.CreatedBy = (string)dr["CreatedBy"];
                        abuser.CreatedDate = (DateTime)dr["CreatedDate"];
                        abuser.ModifiedBy = (string)dr["ModifiedBy"];
                        abuser.ModifiedDate = (DateTime)dr["ModifiedDate"];

                        // The flags are cleared because the object now mirrors the stored row
                        // exactly, so nothing on it is new or modified yet.
                        abuser.IsNew = false;
                        abuser.IsChanged = false;

                        // ModifyTables receives the DataSet by reference, so it can adjust the
                        // tables or replace the whole DataSet before it is returned. It runs only
                        // after the Abuser row has been read successfully.
                        ModifyTables(ref ds);
                    }
                    catch (SqlException ex)
                    {
                        // Only the DataSet is cleared on failure. The abuser variable keeps
                        // whatever fields were set before the exception.
                        ds = null;
                        AppendLog("Error retrieving abuser data: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ds = null;
                        AppendLog("Error retrieving abuser data: " + ex.Message);
                    }
                    finally
                    {
                        // Close in finally runs whether or not an exception was caught; the
                        // enclosing using then disposes the same connection, and closing an
                        // already closed connection does not raise an error.
                        con.Close();
                    }
                }
            }

            // The tuple pairs the typed record with the table set; Item2 is null whenever an
            // exception was logged.
            return new Tuple<Abuser, DataSet>(abuser, ds);
        }

        /// <summary>
        /// Loads one child by ID. When the procedure returns no row, the result is the object
        /// created by new Child(), with no fields copied and ChildID not assigned. A null result
        /// therefore means an error was logged, not that the child is missing.
        /// </summary>
        public Child GetChild(int childID, string connectString)
        {
            Child child = new Child();
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetChild";
                    comm.Parameters.AddWithValue("@ChildID", childID);

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            // Only the first row is read; any further rows or result sets are
                            // ignored.
                            if (dReader != null && dReader.HasRows)
                            {
                                dReader.Read();
                                child.ChildID = childID;
                                child.ParticipantID = (int)dReader["ParticipantID"];
                                child.FirstName = (string)dReader["FirstName"];
                                child.MI = (string)dReader["MI"];
                                child.LastName = (string)dReader["LastName"];
                                child.Sex = (string)dReader["Sex"];
                                child.EthnicityID = (int)dReader["EthnicityID"];
                                child.DOB = (DateTime)dReader["DOB"];
                                child.CreatedBy = (string)dReader["CreatedBy"];
                                child.CreatedDate = (DateTime)dReader["CreatedDate"];
                                child.ModifiedBy = (string)dReader["ModifiedBy"];
                                child.ModifiedDate = (DateTime)dReader["ModifiedDate"];
                                // A NULL TribeID becomes -1, the same sentinel that the abuser
                                // loaders use.
                                if (dReader["TribeID"] == DBNull.Value)
                                    child.TribeID = -1;
                                else
                                    child.TribeID = (int)dReader["TribeID"];
                                // The two deletion fields are set as a pair: when DeletedDate is
                                // NULL the record counts as not deleted and DeletedBy becomes an
                                // empty string, and otherwise both come from the row.
                                if (dReader["DeletedDate"] == DBNull.Value)
                                {
                                    child.DeletedDate = null;
                                    child.DeletedBy = "";
                                }
                                else
                                {
                                    child.DeletedDate = (DateTime)dReader["DeletedDate"];
                                    child.DeletedBy = (string)(dReader["DeletedBy"]);
                                }

                                child.IsNew = false;
                                child.IsChanged = false;
                            }
                            dReader.Close();
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // Setting child to null is what the caller sees of a failure; the message
                        // goes to the log only.
                        child = null;
                        AppendLog("Error retrieving child: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        child = null;
                        AppendLog("Error retrieving child: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return child;
        }

        #endregion

        #region Participant

        /// <summary>
        /// Loads one emergency contact. The participantID argument is passed to the EmerContact
        /// constructor rather than read from the row, and it is the only input besides the contact
        /// ID.
        /// </summary>
        public EmerContact GetEmerContact(int emerContactID, int participantID, string connectString)
        {
            EmerContact contact = new EmerContact(participantID);
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetEmerContact";
                    // The parameter is added with an explicit SqlDbType.Int instead of
                    // AddWithValue; either way the procedure receives the integer ID.
                    comm.Parameters.Add("@EmerContactID", SqlDbType.Int).Value = emerContactID;

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            // Unlike GetChild, a missing row here yields null, so callers cannot
                            // tell "not found" from an error by the return value alone.
                            if (dReader != null && dReader.HasRows)
                            {
                                dReader.Read();
                                contact.EmerContactID = emerContactID;
                                contact.ContactName = (string)dReader["ContactName"];
                                contact.Relationship = (string)dReader["Relationship"];
                                contact.Phone = (string)dReader["Phone"];
                                contact.Address = (string)dReader["Address"];
                                contact.City = (string)dReader["City"];
                                contact.State = (string)dReader["State"];
                                contact.Zip = (string)dReader["Zip"];
                                contact.CreatedBy = (string)dReader["CreatedBy"];
                                contact.CreatedDate = (DateTime)dReader["CreatedDate"];
                                contact.ModifiedBy = (string)dReader["ModifiedBy"];
                                contact.ModifiedDate = (DateTime)dReader["ModifiedDate"];

                                contact.IsChanged = false;
                                contact.IsNew = false;
                            }
                            else
                                contact = null;

                            dReader.Close();
                            dReader.Dispose();
                        }
                    }
                    catch (SqlException ex)
                    {
                        contact = null;
                        AppendLog("Error retrieving contact: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        contact = null;
                        AppendLog("Error retrieving contact: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return contact;
        }

        /// <summary>
        /// Loads an alias from either the child alias procedure or the participant alias procedure,
        /// chosen by isChild. Both procedures are expected to return the same columns, apart from
        /// the column that names the owner.
        /// </summary>
        public Alias GetAlias(int aliasID, bool isChild, string connectString)
        {
            // The constructor argument 0 is replaced by ClientID once the row is read, or the
            // object is discarded when no row is found.
            Alias alias = new Alias(0);
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    // The isChild flag is used twice: here to pick the procedure, and again when
                    // the owner ID is read. For example, isChild = true runs proc_GetChildAlias
                    // and then reads the ChildID column.
                    if (isChild)
                        comm.CommandText = "proc_GetChildAlias";
                    else
                        comm.CommandText = "proc_GetAlias";
                    comm.Parameters.AddWithValue("@AliasID", aliasID);

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            if (dReader == null || !dReader.HasRows)
                            {
                                alias = null;
                            }
                            else
                            {
                                dReader.Read();
                                alias.AliasID = aliasID;
                                // ClientID holds the owner's ID in either case, so callers must
                                // remember which kind of client they asked about.
                                if (isChild)
                                    alias.ClientID = (int)dReader["ChildID"];
                                else
                                    alias.ClientID = (int)dReader["ParticipantID"];
                                alias.FirstName = (string)dReader["FirstName"];
                                alias.MI = (string)dReader["MI"];
                                alias.LastName = (string)dReader["LastName"];
                                alias.CreatedBy = (string)dReader["CreatedBy"];
                                alias.CreatedDate = (DateTime)dReader["CreatedDate"];
                                alias.ModifiedBy = (string)dReader["ModifiedBy"];
                                alias.ModifiedDate = (DateTime)dReader["ModifiedDate"];
                                alias.DeletedBy = (string)dReader["DeletedBy"];
                                // DeletedBy is read directly on the line above, while DeletedDate
                                // is checked for NULL and mapped to a null date.
                                if (dReader["DeletedDate"] == DBNull.Value)
                                    alias.DeletedDate = null;
                                else
                                    alias.DeletedDate = (DateTime)dReader["DeletedDate"];

                                alias.IsNew = false;
                                alias.IsChanged = false;
                            }
                            dReader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        alias = null;
                        AppendLog("Error retrieving alias: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        alias = null;
                        AppendLog("Error retrieving alias: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return alias;
        }

        /// <summary>
        /// Loads only the abuser row, without the related tables that GetAbuserData returns. It
        /// also reads the deletion fields that GetAbuserData does not set.
        /// </summary>
        public Abuser GetAbuser(int abuserID, string connectString)
        {
            // The ID is set up front from the argument, so the procedure's result does not need to
            // echo it back.
            Abuser abuser = new Abuser() { AbuserID = abuserID };
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetAbuser";
                    comm.Parameters.Add("@AbuserID", SqlDbType.Int).Value = abuserID;

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            // When there is no row, null is returned without logging anything; a
                            // logged message means an exception occurred instead.
                            if (dReader == null || !dReader.HasRows)
                            {
                                abuser = null;
                            }
                            else
                            {
                                dReader.Read();
                                abuser.EthnicityID = (int)dReader["EthnicityID"];
                                abuser.FirstName = (string)dReader["FirstName"];
                                abuser.LastName = (string)dReader["LastName"];
                                abuser.MI = (string)dReader["MI"];
                                abuser.Sex = (string)dReader["Sex"];
                                abuser.DOB = (DateTime)dReader["DOB"];
                                abuser.CreatedBy = (string)dReader["CreatedBy"];
                                abuser.CreatedDate = (DateTime)dReader["CreatedDate"];
                                abuser.ModifiedBy = (string)dReader["ModifiedBy"];
                                abuser.ModifiedDate = (DateTime)dReader["ModifiedDate"];
                                if (dReader["TribeID"] == DBNull.Value)
                                    abuser.TribeID = -1;
                                else
                                    abuser.TribeID = (int)dReader["TribeID"];
                                // A NULL DeletedDate means not deleted, and DeletedBy becomes an
                                // empty string so that the property is never null for a live
                                // record.
                                if (dReader["DeletedDate"] == DBNull.Value)
                                {
                                    abuser.DeletedDate = null;
                                    abuser.DeletedBy = "";
                                }
                                else
                                {
                                    abuser.DeletedDate = (DateTime)dReader["DeletedDate"];
                                    abuser.DeletedBy = (string)(dReader["DeletedBy"]);
                                }

                                abuser.IsNew = false;
                                abuser.IsChanged = false;
                            }
                            dReader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        abuser = null;
                        // Both catch blocks log the error and return null; only the text of the
                        // message differs.
                        AppendLog("Error retrieving abiser: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        abuser = null;
                        AppendLog("Error retrieving abuser: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return abuser;
        }

        #endregion

        #region Call related

        /// <summary>
        /// Loads a call and its child lists from four consecutive result sets: the call row,
        /// hotline referral IDs, call services, and the staff assigned to each service session. The
        /// result sets must arrive in that order because each NextResult only moves forward.
        /// </summary>
        public Call GetCall(int callID, string connectString)
        {
            // The call starts from a placeholder built with DateTime.MinValue and -1. When the
            // procedure returns no row, this placeholder is what comes back, marked as not new and
            // unchanged.
            Call call = new Call(DateTime.MinValue, -1, false);
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetCall";
                    comm.Parameters.AddWithValue("@CallID", callID);

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            // All reads of the additional result sets sit inside this check, so a
                            // call with no row also skips the referral, service and staff result
                            // sets.
                            if (dReader != null && dReader.HasRows)
                            {
                                dReader.Read();
                                call.CallID = callID;
                                call.ShelterID = (int)dReader["ShelterID"];
                                call.CallTypeID = (int)dReader["CallTypeID"];
                                call.CallSubjectID = (int)dReader["CallSubjectID"];
                                call.ReferralSourceID = (int)dReader["ReferralSourceID"];
                                call.LocationID = (int)dReader["LocationID"];
                                // CallDate is unboxed straight into a nullable DateTime.
                                call.CallDate = (DateTime?)dReader["CallDate"];
                                call.FirstName = (string)dReader["FirstName"];
                                call.MI = (string)dReader["MI"];
                                call.LastName = (string)dReader["LastName"];
                                call.Sex = (string)dReader["Sex"];
                                call.Anonymous = (bool)dReader["Anonymous"];
                                call.NumberChildren = (int)dReader["NumberChildren"];
                                call.Note = (string)dReader["Note"];
                                call.Initials = (string)dReader["Initials"];
                                call.IntakeID = (int)dReader["IntakeID"];
                                call.TurnAway = (bool)dReader["TurnAway"];
                                call.ContactType = (int)dReader["ContactType"];
                                // A non-NULL RequestOutcomeID is what marks a shelter request.
                                // When it is NULL, ShelterRequested, RequestOutcomeID and
                                // ReasonDeniedID are left as the constructor set them.
                                if (dReader["RequestOutcomeID"] != DBNull.Value)
                                {
                                    call.ShelterRequested = true;
                                    call.RequestOutcomeID = (int)dReader["RequestOutcomeID"];
                                    // A request with no denial reason gets ReasonDeniedID = -1.
                                    // For example, an outcome with a NULL ReasonDeniedID sets
                                    // ShelterRequested = true and ReasonDeniedID = -1.
                                    if (dReader["ReasonDeniedID"] == DBNull.Value)
                                        call.ReasonDeniedID = -1;
                                    else
                                        call.ReasonDeniedID = (int)dReader["ReasonDeniedID"];
                                }
                                call.CreatedBy = (string)dReader["CreatedBy"];
                                call.CreatedDate = (DateTime)dReader["CreatedDate"];
                                call.ModifiedBy = (string)dReader["ModifiedBy"];
                                call.ModifiedDate = (DateTime)dReader["ModifiedDate"];

                                // get hotline referrals
                                dReader.NextResult();
                                // The second result set holds one HotlineReferralID per row, which
                                // is appended to the call's existing HotlineReferrals list.
                                while (dReader.Read())
                                    call.HotlineReferrals.Add((int)dReader["HotlineReferralID"]);

                                // get call services
                                dReader.NextResult();
                                // The third result set holds one service per row. Each row becomes
                                // a CallService that keeps its SessionID, so the staff rows can be
                                // matched to it afterwards.
                                while (dReader.Read())
                                {
                                    CallService cs = new CallService();
                                    // FocusID is the only nullable column in a service row, and it
                                    // maps to null rather than to a sentinel.
                                    if (dReader["FocusID"] == DBNull.Value)
                                        cs.FocusID = null;
                                    else
                                        cs.FocusID = (int)dReader["FocusID"];
                                    cs.NumberStaff = (int)dReader["NumberStaff"];
                                    cs.ProgramID = (int)dReader["ProgramID"];
                                    cs.ServiceID = (int)dReader["ServiceID"];
                                    cs.SessionHours = (double)dReader["SessionHours"];
                                    cs.SessionID = (int)dReader["SessionID"];
                                    call.CallServices.Add(cs);
                                }

                                // get staff; ServiceSession_StaffID
                                dReader.NextResult();
                                // The fourth result set is loaded into a DataTable instead of
                                // being streamed, so that it can be filtered once for each service
                                // after the reader is closed.
                                DataTable dt = new DataTable();
                                dt.Load(dReader);
                                dReader.Close();

                                // add staffIDs to call services list
                                foreach (CallService cs in call.CallServices)
                                {
                                    // The filter is built as text from the service's SessionID.
                                    // For example, SessionID 12 produces "SessionID = 12", and
                                    // every matching row adds its StaffID to that service's
                                    // StaffID list.
                                    DataRow[] rows = dt.Select("SessionID = " + cs.SessionID);
                                    for (int i = 0; i < rows.Length; i++)
                                        cs.StaffID.Add((int)rows[i]["StaffID"]);
                                }

                                // set service provided status
                                if (call.CallServices.Count > 0)
                                    call.ServiceProvided = true;
                            }
                        }
                        // These flags are set even when no row was found, so the placeholder call
                        // from the constructor also appears unchanged.
                        call.IsNew = false;
                        call.IsChanged = false;
                    }
                    catch (SqlException ex)
                    {
                        // Any failure, including one in the additional result sets, discards the
                        // whole call rather than returning it partly filled.
                        call = null;
                        AppendLog("Error retrieving call: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        call = null;
                        AppendLog("Error retrieving call: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return call;
        }

        #endregion

        #region Services

        /// <summary>
        /// Loads a referral and then runs a second procedure on the same connection and command to
        /// collect the IDs of the staff linked to it.
        /// </summary>
        public Referral GetReferral(int referralID, string connectString)
        {
            Referral referral = new Referral() { ReferralID = referralID };
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetReferral";
                    comm.Parameters.Add("@ReferralID", SqlDbType.Int).Value = referralID;

                    try
                    {
                        con.Open();
                        // The reader is declared outside a using block because the same variable
                        // is assigned again for the staff query and closed by hand.
                        SqlDataReader dReader = comm.ExecuteReader();
                        if (dReader == null || !dReader.HasRows)
                        {
                            referral = null;
                        }
                        else
                        {
                            dReader.Read();
                            referral.ClientID = (int)dReader["ClientID"];
                            // ClientTypeID is unboxed directly to Enums.ClientType, which works
                            // when the column holds a value of the enum's underlying integer type.
                            referral.ClientTypeID = (Enums.ClientType)dReader["ClientTypeID"];
                            referral.IntakeID = (int)dReader["IntakeID"];
                            referral.ReferralTypeID = (int)dReader["ReferralTypeID"];
                            referral.ReferralDate = (DateTime?)(dReader["ReferralDate"]);
                            referral.NumberReferrals = (int)dReader["NumberReferrals"];
                            referral.Agency = (string)dReader["Agency"];
                            referral.CreatedDate = (DateTime)dReader["CreatedDate"];
                            referral.CreatedBy = (string)dReader["CreatedBy"];
                            referral.ModifiedBy = (string)dReader["ModifiedBy"];
                            referral.ModifiedDate = (DateTime)dReader["ModifiedDate"];
                            if (dReader["DeletedDate"] == DBNull.Value)
                            {
                                referral.DeletedDate = null;
                                referral.DeletedBy = "";
                            }
                            else
                            {
                                referral.DeletedDate = (DateTime)dReader["DeletedDate"];
                                referral.DeletedBy = (string)(dReader["DeletedBy"]);
                            }
                            // The first reader has to be closed before the next ExecuteReader on
                            // this connection, because a SqlConnection allows one open reader at a
                            // time unless multiple active result sets are enabled.
                            dReader.Close();

                            using (DataTable dt = new DataTable())
                            {
                                // Only the procedure name changes; the command keeps its
                                // @ReferralID parameter, so proc_GetStaffReferrals receives the
                                // same ID.
                                comm.CommandText = "proc_GetStaffReferrals";
                                dReader = comm.ExecuteReader();

                                dt.Load(dReader);
                                dReader.Close();
                                dReader.Dispose();

                                // StaffID is always replaced with a new list, so a referral with
                                // no staff rows ends up with an empty list rather than null.
                                referral.StaffID = new List<int>();
                                if (dt.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        referral.StaffID.Add((int)dr["StaffID"]);
                                    }
                                }
                            }
                            // The flags are cleared only after both the referral row and its staff
                            // list have loaded.
                            referral.IsNew = false;
                            referral.IsChanged = false;
                        }
                    }
                    catch (SqlException ex)
                    {
                        referral = null;
                        AppendLog("Error retrieving referral: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        referral = null;
                        AppendLog("Error retrieving referral: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return referral;
        }

        #endregion

        #region Notes

        /// <summary>
        /// Loads one note. Unlike most loaders in this class, it creates the object only after a
        /// row is read, because the Note constructor needs the client ID and client type from that
        /// row.
        /// </summary>
        public Note GetNote(int noteID, string connectString)
        {

            // Starting from null means that both "no row" and an error return null.
            Note note = null;

            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetNote";
                    comm.Parameters.AddWithValue("@NoteID", noteID);

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            if (dReader != null && dReader.HasRows)
                            {
                                dReader.Read();
                                // The object initializer runs after the constructor, so the ID,
                                // text, dates and audit fields are filled on top of the client
                                // values passed in.
                                note = new Note((int)dReader["ClientID"], (Enums.ClientType)dReader["ClientTypeID"])
                                {
                                    NoteID = noteID,
                                    NoteText = (string)dReader["NoteText"],
                                    NoteDate = (DateTime?)dReader["NoteDate"],
                                    Subject = (string)dReader["Subject"],
                                    CreatedBy = (string)(dReader["CreatedBy"]),
                                    CreatedDate = (DateTime)(dReader["CreatedDate"]),
                                    ModifiedBy = (string)(dReader["ModifiedBy"]),
                                    ModifiedDate = (DateTime)(dReader["ModifiedDate"]),
                                    IsChanged = false,
                                    IsNew = false
                                };
                            }
                            else
                                note = null;

                            dReader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A single catch handles SqlException and every other exception in the
                        // same way.
                        note = null;
                        AppendLog("Error retrieving note: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return note;

        }

        #endregion

        #region Training

        /// <summary>
        /// Loads a training session row and then the IDs of its staff from a second result set.
        /// </summary>
        public TrainingSession GetTrainingSession(int sessionID, string connectString)
        {
            TrainingSession session = new TrainingSession();
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetTrainingSession";
                    comm.Parameters.AddWithValue("@SessionID", sessionID);

                    try
                    {
                        con.Open();
                        // As in GetReferral, the reader is not in a using block and is closed
                        // explicitly after the try body.
                        SqlDataReader dReader = comm.ExecuteReader();
                        if (dReader == null || !dReader.HasRows)
                        {
                            session = null;
                        }
                        else
                        {
                            // get session info
                            dReader.Read();
                            session.SessionID = sessionID;
                            session.SubjectID = (int)dReader["SubjectID"];
                            session.SessionDate = (DateTime)dReader["SessionDate"];
                            session.SessionHours = (double)dReader["SessionHours"];
                            // A NULL PrepHours is stored as -1, whereas GetPresentation uses null
                            // for its missing hours.
                            if (dReader["PrepHours"] == DBNull.Value)
                                session.PrepHours = -1;
                            else
                                session.PrepHours = (double)dReader["PrepHours"];
                            session.SessionNote = (string)dReader["SessionNote"];
                            session.Facilitators = (string)dReader["Facilitators"];
                            session.OnSite = (bool)dReader["OnSite"];
                            session.CreatedBy = (string)dReader["CreatedBy"];
                            session.CreatedDate = (DateTime)dReader["CreatedDate"];
                            session.ModifiedBy = (string)dReader["ModifiedBy"];
                            session.ModifiedDate = (DateTime)dReader["ModifiedDate"];
                            // DeletedBy is read directly, while DeletedDate is checked for NULL.
                            session.DeletedBy = (string)(dReader["DeletedBy"]);
                            if (dReader["DeletedDate"] == DBNull.Value)
                                session.DeletedDate = null;
                            else
                                session.DeletedDate = (DateTime)dReader["DeletedDate"];

                            // get staff
                            dReader.NextResult();
                            // The second result set holds one StaffID per row, which is appended
                            // to the session's StaffID list.
                            while (dReader.Read())
                                session.StaffID.Add((int)dReader["StaffID"]);
                            dReader.Close();

                            session.IsChanged = false;
                            session.IsNew = false;
                        }
                        dReader.Close();
                        dReader.Dispose();
                    }
                    catch (SqlException ex)
                    {
                        session = null;
                        AppendLog("Error retrieving training session: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // The general catch logs first and then clears the session; the result is
                        // the same as in the SqlException branch.
                        AppendLog("Error retrieving training session: " + ex.Message);
                        session = null;
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return session;
        }

        #endregion

        #region Outreach activities

        /// <summary>
        /// Loads a presentation or outreach activity from three result sets: the main row, its
        /// staff IDs and its topic IDs, read in that order.
        /// </summary>
        public Presentation GetPresentation(int presentationID, string connectString)
        {
            Presentation presentation = new Presentation();
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetPresentation";
                    comm.Parameters.AddWithValue("@PresentationID", presentationID);

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            if (dReader == null || !dReader.HasRows)
                            {
                                presentation = null;
                            }
                            else
                            {
                                dReader.Read();
                                presentation.PresentationID = presentationID;
                                presentation.PresentationDate = (DateTime)dReader["PresentationDate"];
                                // Both hour values are nullable here, so a NULL column stays null
                                // instead of becoming a -1 sentinel.
                                if (dReader["PresentationHours"] == DBNull.Value)
                                    presentation.PresentationHours = null;
                                else
                                    presentation.PresentationHours = (double)dReader["PresentationHours"];
                                if (dReader["PrepHours"] == DBNull.Value)
                                    presentation.PrepHours = null;
                                else
                                    presentation.PrepHours = (double)dReader["PrepHours"];
                                presentation.NumberAttended = (int)dReader["NumberAttended"];
                                presentation.Location = (string)dReader["Location"];
                                presentation.Note = (string)dReader["Note"];
                                // The IsPresentation flag lets the same object represent either a
                                // presentation or another kind of outreach activity.
                                presentation.IsPresentation = (bool)dReader["IsPresentation"];
                                presentation.YouthTargeted = (bool)dReader["YouthTargeted"];
                                presentation.CreatedBy = (string)dReader["CreatedBy"];
                                presentation.CreatedDate = (DateTime)dReader["CreatedDate"];
                                presentation.ModifiedBy = (string)dReader["ModifiedBy"];
                                presentation.ModifiedDate = (DateTime)dReader["ModifiedDate"];
                            }

                            // get staff
                            dReader.NextResult();
                            // The second result set supplies the StaffID of each row, appended to
                            // the presentation's StaffID list.
                            while (dReader.Read())
                                presentation.StaffID.Add((int)dReader["StaffID"]);

                            // get topics
                            dReader.NextResult();
                            // The third result set supplies one TopicID per row for the TopicID
                            // list.
                            while (dReader.Read())
                                presentation.TopicID.Add((int)dReader["TopicID"]);
                            dReader.Close();

                            // The flags are cleared once the staff and topic lists have loaded.
                            presentation.IsChanged = false;
                            presentation.IsNew = false;
                        }
                    }
                    catch (SqlException ex)
                    {
                        presentation = null;
                        AppendLog("Error retrieving outreach activity: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        presentation = null;
                        AppendLog("Error retrieving outreach activity: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return presentation;
        }

        #endregion

        #region Volunteer Activity

        /// <summary>
        /// Loads a volunteer activity in which every returned row repeats the activity columns and
        /// adds one staff member's hours. The activity fields are taken from the first row only.
        /// </summary>
        public VolunteerActivity GetVolunteeryActivity(int activityID, string connectString)
        {
            // ActivityID comes from the argument rather than from the row.
            VolunteerActivity va = new VolunteerActivity() { ActivityID = activityID };
            using (SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (SqlCommand comm = con.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_GetVolunteerActivity";
                    comm.Parameters.AddWithValue("@ActivityID", activityID);

                    try
                    {
                        con.Open();
                        using (SqlDataReader dReader = comm.ExecuteReader())
                        {
                            // The first Read is not guarded by HasRows. With no rows, the first
                            // column access throws, the catch logs it, and null is returned.
                            dReader.Read();
                            va.Activity = (string)dReader["Activity"];
                            va.ActivityDate = (DateTime)dReader["ActivityDate"];
                            va.OneTimeVolunteers = (int)dReader["OneTimeVolunteers"];
                            va.OneTimeHours = (double)dReader["OneTimeHours"];
                            va.CreatedBy = (string)dReader["CreatedBy"];
                            va.CreatedDate = (DateTime)dReader["CreatedDate"];
                            va.ModifiedBy = (string)dReader["ModifiedBy"];
                            va.ModifiedDate = (DateTime)dReader["ModifiedDate"];

                            // The first row's StaffID and Hours pair is added here because that
                            // row has already been consumed by the Read above.
                            va.StaffHours.Add(new Tuple<int, double>((int)dReader["StaffID"], (double)dReader["Hours"]));

                            // Each remaining row adds one more (StaffID, Hours) pair. For example,
                            // three rows produce three pairs in StaffHours.
                            while (dReader.Read())
                                va.StaffHours.Add(new Tuple<int, double>((int)dReader["StaffID"], (double)dReader["Hours"]));

                            va.IsNew = false;
                            va.IsChanged = false;
                            dReader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A failure on any row discards the whole activity instead of returning it
                        // with only some of its staff hours.
                        va = null;
                        AppendLog("Error retrieving volunteer activity: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        va = null;
                        AppendLog("Error retrieving volunteer activity: " + ex.Message);
                    }
                    finally
                    {
                        con.Close();
                    }
                }
            }
            return va;
        }

        #endregion

        #endregion

    }
}
