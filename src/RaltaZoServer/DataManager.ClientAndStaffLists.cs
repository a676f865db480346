/*
 * Supplies the server's list and lookup data. Each public method builds a SQL Server connection
 * string from serverInfo (Globals.ServerInfo in one case) plus the text Credentials derives from
 * the caller's connectString, then runs one or more stored procedures and returns the rows as a
 * DataTable or DataSet. Several methods reshape rows after loading: they fold several staff rows
 * for one session or referral into a single row, shorten note text, or flag non-current surveys.
 * Most date-range queries pass their bounds through AdjustSelectionDates first. Methods that open
 * their own connection log failures through AppendLog and return null, so callers must test for
 * null; others delegate to GetDataTable or GetDataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using RaltaZo.Shared;
using RaltaZo.Shared.Enums;

namespace RaltaZo.Server {
    partial class DataManager : IDataManager {
        // client sessions
        public DataTable GetClientServiceSessions(int clientID, ClientType clientType, string connectString) {
            // Returns one row per service session for the client, or null if the query or the
            // merging below fails.
            var svcList = new DataTable("Services");
            // The connection string is serverInfo followed by whatever Credentials builds from
            // connectString.
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetClientServiceSessions";
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    // ClientType is sent as its underlying int value.
                    cmd.Parameters.AddWithValue("@ClientTypeID", (int)clientType);
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            svcList.Load(rdr);
                            rdr.Close();
                        }
                        // adjust for concatenated staff names for multiple staff/single session
                        svcList.Columns["StaffName"].ReadOnly = false;
                        // Columns filled by DataTable.Load can carry a read-only flag and a
                        // maximum length taken from the reader's schema. Lifting both lets the
                        // column hold the longer, rewritten staff strings built below.
                        svcList.Columns["StaffName"].MaxLength = -1;
                        // key holds the SessionID of the row visited just before, the one at iRow
                        // + 1. A match means the two rows are neighbours belonging to the same
                        // session.
                        var key = 0;
                        // Walks from the last row to the first, so removing the row at iRow + 1
                        // never shifts an index still to be visited. Merging relies on the
                        // procedure returning the rows of one session next to each other.
                        for (var iRow = svcList.Rows.Count - 1; iRow > -1; iRow--) {
                            var row = svcList.Rows[iRow];
                            // The cast needs StaffName to be a non-null string in every row. A
                            // DBNull value raises InvalidCastException, which the general catch
                            // turns into a null result.
                            var name = (string)row["StaffName"];
                            // Same session as the row just processed. That later row already holds
                            // the built-up text, so the text is carried onto this row and the
                            // later row is deleted. Example: rows (SessionID 7, NumberStaff 2,
                            // "Lee") then (7, 2, "Ray"). The last row is seen first and becomes
                            // "2: Ray"; the first row then becomes "2: Ray; Lee" and the "Ray" row
                            // is removed, leaving one row.
                            if ((int)row["SessionID"] == key) {
                                if (name.Length > 0) {
                                    // Names accumulate in reverse row order: each earlier row's
                                    // name is appended after the text built so far.
                                    row["StaffName"] = svcList.Rows[iRow + 1]["StaffName"] + "; " + name;
                                }
                                else {
                                    // An empty name adds nothing, so the carried text is kept as
                                    // it is instead of gaining a trailing "; ".
                                    row["StaffName"] = svcList.Rows[iRow + 1]["StaffName"];
                                }
                                // Only the row at iRow + 1 is removed, which lies past the loop
                                // position. Index iRow still refers to the surviving, merged row.
                                svcList.Rows.Remove(svcList.Rows[iRow + 1]);
                            }
                            else {
                                // First row met for a session, which is the last in table order.
                                // The staff text starts with the NumberStaff count: 3 and "Ann"
                                // give "3: Ann", and a session with no name shows just "3". The
                                // cast requires NumberStaff to be a non-null int.
                                var number = ((int)row["NumberStaff"]).ToString();
                                if (name.Length > 0) {
                                    row["StaffName"] = number + ": " + name;
                                }
                                else {
                                    row["StaffName"] = number;
                                }
                            }
                            // Recorded after the row is rewritten, so the next (earlier) row is
                            // compared against this session.
                            key = (int)row["SessionID"];
                        }
                    }
                    catch (SqlException exc) {
                        // SqlException and every other exception are handled the same way: the
                        // message is logged and null is returned, so a partly merged table never
                        // reaches the caller.
                        AppendLog("Error retrieving client service records: " + exc.Message);
                        svcList = null;
                    }
                    catch (Exception exc) {
                        AppendLog("Error retrieving client service records: " + exc.Message);
                        svcList = null;
                    }
                    finally { conn.Close(); }
                }
            }
            return svcList;
        }

        // client notes
        public DataTable GetNotes(int clientID, ClientType clientTypeID, bool truncateNote, string connectString) {
            // Returns the client's notes. When truncateNote is set, long note text is shortened in
            // the returned table only. Returns null on any error.
            var notes = new DataTable("Notes");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetNotes";
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@ClientTypeID", (int)clientTypeID);
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            notes.Load(rdr);
                            rdr.Close();
                        }
                        if (truncateNote) {
                            var noteCol = notes.Columns["NoteText"];
                            noteCol.ReadOnly = false;
                            // The ordinal is looked up once and reused for every row, instead of a
                            // name lookup per row.
                            var colID = noteCol.Ordinal;
                            foreach (DataRow row in notes.Rows) {
                                // Requires NoteText to be non-null in every row. A DBNull value
                                // fails the cast, and the catch returns null for the whole list.
                                var note = (string)row[colID];
                                // A note of 70 characters or more keeps its first 70 and gains
                                // "...". A 100-character note becomes 73 characters; a note of
                                // exactly 70 loses nothing but still gets the ellipsis.
                                if (note.Length >= 70) {
                                    row[colID] = note.Substring(0, 70) + "...";
                                }
                            }
                        }
                    }
                    catch (Exception exc) {
                        // This is the only catch, so SqlException lands here too, with the same
                        // log-and-null result.
                        AppendLog("Error retrieving notes: " + exc.Message);
                        notes = null;
                    }
                    finally { conn.Close(); }
                }
            }
            return notes;
        }

        // client referrals
        public DataTable GetClientReferrals(int clientID, ClientType clientTypeID, string connectString) {
            // Returns the client's referrals with one row per referral. When a referral has
            // several staff rows, their names are joined with "; ". Returns null on any error.
            var rfrsList = new DataTable("Referrals");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetClientReferrals";
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@ClientTypeID", (int)clientTypeID);
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            rfrsList.Load(rdr);
                            rdr.Close();
                        }
                        // adjust for concatenated staff names for multiple staff/single referral
                        rfrsList.Columns["StaffName"].ReadOnly = false;
                        // As in the session list, the loaded column may be read-only or
                        // length-limited, so both limits are lifted before names are joined.
                        rfrsList.Columns["StaffName"].MaxLength = -1;
                        // key is the ReferralID of the row visited previously, at iRow + 1.
                        // Merging needs the procedure to return the rows of one referral next to
                        // each other.
                        var key = 0;
                        // Walks backwards, so removing the later duplicate row leaves lower
                        // indices unchanged.
                        for (var iRow = rfrsList.Rows.Count - 1; iRow > -1; iRow--) {
                            var row = rfrsList.Rows[iRow];
                            if ((int)row["ReferralID"] == key) {
                                // Unlike the session list, StaffName may be DBNull here and is
                                // tested rather than cast, and no staff count is prefixed.
                                if (row["StaffName"] != DBNull.Value) {
                                    // Example: rows (ReferralID 4, "Kim") then (4, "Joe"). The
                                    // last row is seen first and kept as "Joe"; the first row then
                                    // becomes "Joe; Kim" and the "Joe" row is removed. If the
                                    // later row had no staff it already holds "", giving "; Kim".
                                    row["StaffName"] = rfrsList.Rows[iRow + 1]["StaffName"] + "; " + row["StaffName"];
                                }
                                else {
                                    // A null name contributes nothing, so this row simply takes
                                    // the text accumulated so far.
                                    row["StaffName"] = rfrsList.Rows[iRow + 1]["StaffName"];
                                }
                                rfrsList.Rows.Remove(rfrsList.Rows[iRow + 1]);
                            }
                            else if (row["StaffName"] == DBNull.Value) {
                                // Only the first row met for a referral needs this. Merged rows
                                // copy their text from the later row, which by then is never
                                // DBNull.
                                row["StaffName"] = ""; // to sort at top
                            }
                            // Updated after the row is handled, so the next (earlier) row is
                            // compared with this referral.
                            key = (int)row["ReferralID"];
                        }
                    }
                    catch (SqlException exc) {
                        AppendLog("Error retrieving referral records: " + exc.Message);
                        rfrsList = null;
                    }
                    catch (Exception exc) {
                        AppendLog("Error retrieving referral records: " + exc.Message);
                        rfrsList = null;
                    }
                    finally { conn.Close(); }
                }
            }
            return rfrsList;
        }

        // for ClientCalls list
        public DataTable GetCallsAndWalkIns(DateTime fromDate, DateTime toDate, bool byCallDate, string connectString) {
            // fromDate and toDate are value parameters, so the ref call changes only this method's
            // copies, not the caller's. The adjusted values are what get bound below.
            AdjustSelectionDates(ref fromDate, ref toDate);
            var calls = new DataTable("Calls");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetCallsAndWalkIns";
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    // byCallDate is passed through to the procedure unchanged.
                    cmd.Parameters.AddWithValue("@ByCallDate", byCallDate);
                    try {
                        conn.Open();
                        using (SqlDataReader rdr = cmd.ExecuteReader()) {
                            calls.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        // Only SqlException is caught here. Any other exception from opening or
                        // loading propagates to the caller instead of producing null.
                        AppendLog("Call retrieval error: " + exc.Message);
                        calls = null;
                    }
                    finally { conn.Close(); }
                }
            }
            return calls;
        }

        // credentials
        public DataSet GetCredentials(bool currentOnly, string connectString) {
            // The names are assigned to the reader's result sets in order: the procedure's first
            // result set becomes Credentials and the second becomes Staff.
            var tables = new string[] { "Credentials", "Staff"};
            var results = new DataSet("CredentialsLists");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetCredentials";
                    cmd.Parameters.AddWithValue("@CurrentOnly", currentOnly);
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            // LoadOption.OverwriteChanges sets both current and original values,
                            // so the loaded rows come back unchanged rather than marked as edits.
                            results.Load(rdr, LoadOption.OverwriteChanges, tables);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        // Either exception type discards the DataSet and returns null after
                        // logging.
                        results = null;
                        AppendLog("Error retrieving credentials: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving credentials: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }

        // for Training list definitions list
        public DataSet GetTrainingLists(string connectString) {
            // Delegates to GetDataSet with the result-set names in order, the DataSet name
            // "Training", the procedure name and the log message prefix.
            var tables = new string[] { "Staff", "Subjects"};
            return GetDataSet(connectString, tables, "Training", "proc_GetTrainingLists", "Error retrieving training lists:");
        }

        /// <summary>
        /// Returns training sessions in the adjusted date range, with bySessionDate passed to the
        /// procedure unchanged. Returns null after logging on any error.
        /// </summary>
        public DataTable GetTrainingSessions(DateTime fromDate, DateTime toDate, bool bySessionDate, string connectString) {
            var results = new DataTable("TrainingSessions");
            // Adjusts this method's copies of the bounds before they are bound as parameters.
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetTrainingSessions";
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    cmd.Parameters.AddWithValue("@BySessionDate", bySessionDate);
                    try {
                        conn.Open();
                        using (SqlDataReader rdr = cmd.ExecuteReader()) {
                            results.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving training lists: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving training lists: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }

        // for TrainingRequirementsReport
        public DataTable GetStaffTrainingRequirements(DateTime sessionDate, int subjectID, string connectString) {
            // Runs one lookup for a single date and subject. sessionDate is passed as given,
            // without AdjustSelectionDates. Any exception is logged and yields null.
            var results = new DataTable("STR");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetStaffTrainingRequirements";
                    cmd.Parameters.AddWithValue("@SessionDate", sessionDate);
                    cmd.Parameters.AddWithValue("@SubjectID", subjectID);
                    try {
                        conn.Open();
                        using (SqlDataReader rdr = cmd.ExecuteReader()) {
                            results.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving staff training requirements: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }

        // for Presentation list definitions list
        public DataSet GetPresentationLists(string connectString) {
            // The procedure's first result set is loaded as Staff and the second as Topics.
            var tables = new string[] { "Staff", "Topics" };
            var results = new DataSet("Outreach");
            // This method builds its connection string from Globals.ServerInfo, whereas the other
            // methods here use the serverInfo member.
            using (var conn = new SqlConnection(Globals.ServerInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandText = "proc_GetPresentationLists";
                    cmd.CommandType = CommandType.StoredProcedure;
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            results.Load(rdr, LoadOption.OverwriteChanges, tables);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving presentation lists: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving presentation lists: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }

        // for Presentation list
        public DataTable GetPresentations(DateTime fromDate, DateTime toDate, bool byPresentationDate, string connectString) {
            // Returns presentations in the adjusted date range, with byPresentationDate passed to
            // the procedure unchanged. Returns null after logging on any error.
            var results = new DataTable("Presentations");
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetPresentations";
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    cmd.Parameters.AddWithValue("@ByPresentationDate", byPresentationDate);
                    try {
                        conn.Open();
                        using (SqlDataReader rdr = cmd.ExecuteReader()) {
                            results.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving presentations: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving presentations: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }

        // for Volunteers list
        public DataTable GetVolunteers(string connectString) {
            // Takes no query parameters. Returns the procedure's whole result, or null after
            // logging on any error.
            var volunts = new DataTable("Volunteers");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetVolunteers";
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            volunts.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        volunts = null;
                        AppendLog("Error retrieving volunteers: " + exc.Message);
                    }
                    catch (Exception exc) {
                        volunts = null;
                        AppendLog("Error retrieving volunteers: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return volunts;
        }

        // for ActivitiesForVolunteersReport
        public DataTable GetVolunteerActivities(DateTime fromDate, DateTime toDate, bool byActivityDate, string connectString) {
            // Follows the other range queries: bounds adjusted first, byActivityDate passed
            // through unchanged, null after logging on any error.
            var results = new DataTable("VolunteerActivities");
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetVolunteerActivities";
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    cmd.Parameters.AddWithValue("@ByActivityDate", byActivityDate);
                    try {
                        conn.Open();
                        using (SqlDataReader rdr = cmd.ExecuteReader()) {
                            results.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving volunteer activities: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving volunteer activities: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }

        // for Staff list
        public DataTable GetStaffMembers(string connectString) {
            // Loads proc_GetStaffMembers into a table named Staff. Returns null after logging on
            // any error.
            var volunts = new DataTable("Staff");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetStaffMembers";
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            volunts.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        volunts = null;
                        AppendLog("Error retrieving staff list: " + exc.Message);
                    }
                    catch (Exception exc) {
                        volunts = null;
                        AppendLog("Error retrieving staff list: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return volunts;
        }
        // extended staff list -- for current staff list and required session
        public DataSet GetStaffMembersExt(string connectString) {
            // Two result sets are expected, loaded in order as Staff and Requirements.
            var tables = new string[] { "Staff", "Requirements" };
            var results = new DataSet("StaffExt");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetStaffMembersExt";
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            results.Load(rdr, LoadOption.OverwriteChanges, tables);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving extended staff lists: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving extended staff lists: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }
        /// <summary>
        /// Single-table lookup delegated to GetDataTable, passing the table name, procedure name
        /// and log message.
        /// </summary>
        public DataTable GetPhases(string connectString) {
            return GetDataTable(connectString, "Phases", "proc_GetPhases", "Error retrieving phases");
        }
        // grant tasks
        public DataTable GetTasks(string connectString) {
            // Same delegation as GetPhases, here for the Tasks table.
            return GetDataTable(connectString, "Tasks", "proc_GetTasks", "Error retrieving tasks");
        }
        // grantors/surveys/grants
        public DataSet GetGrantorLists(string connectString) {
            // Four result sets are expected, named in order Surveys, Grantors, GrantorServices and
            // Grants.
            var tables = new string[] { "Surveys", "Grantors", "GrantorServices", "Grants" };
            return GetDataSet(connectString, tables, "GrantorLists", "proc_GetGrantorLists", "Error retrieving grantor lists");
        }
        public DataTable GetReportNarratives(DateTime startDate, DateTime endDate, bool byReportDate, string connectString) {
            var results = new DataTable("Narratives");
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetReportNarratives";
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);
                    cmd.Parameters.AddWithValue("@ByReportDate", byReportDate);
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            results.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving report narratives: " + exc.Message);
                    }
                    catch (Exception exc) {
                        AppendLog("Error retrieving report narratives: " + exc.Message);
                        results = null;
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }
        /// <summary>
        /// Loads seven named result sets for the adjusted range. The procedure must return them in
        /// the listed order, Participants first and IntakeData last.
        /// </summary>
        public DataSet GetInterventionLists(DateTime fromDate, DateTime toDate, string connectString) {
            var tables = new string[] { "Participants", "CommunityMembers", "LawAgencies", "Services", "Programs", "Interventions", "IntakeData" };
            var results = new DataSet("InterventionLists");
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetInterventionLists";
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    try {
                        conn.Open();
                        using (var rdr = cmd.ExecuteReader()) {
                            results.Load(rdr, LoadOption.OverwriteChanges, tables);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving intervention lists: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving intervention lists: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }
        /// <summary>
        /// Returns intervention records for the adjusted range, with byActivityDate passed through
        /// unchanged. Returns null after logging on any error.
        /// </summary>
        public DataTable GetInterventions(DateTime fromDate, DateTime toDate, bool byActivityDate, string connectString) {
            var results = new DataTable("Interventions");
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetInterventions";
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    cmd.Parameters.AddWithValue("@ByActivityDate", byActivityDate);
                    try {
                        conn.Open();
                        using (SqlDataReader rdr = cmd.ExecuteReader()) {
                            results.Load(rdr);
                            rdr.Close();
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving intervention records: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving intervention records: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }
        /// <summary>
        /// Builds the service-session DataSet from up to three procedure calls, all on one open
        /// connection with one reused command. Client tables are fetched only when haveAllClients
        /// is false, Sessions always, and the service lookup tables only when startUp is true. Any
        /// failure discards everything and returns null.
        /// </summary>
        public DataSet GetServiceSessionsLists(DateTime fromDate, DateTime toDate, bool startUp, bool haveAllClients, bool byEditDate, string connectString) {
            var results = new DataSet("ServiceSessionLists");
            // The adjusted bounds are bound once and stay on the command for both the client query
            // and the session query.
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    try {
                        conn.Open();
                        // When the caller already holds every client, the client result sets are
                        // skipped and the DataSet starts with Sessions.
                        if (!haveAllClients) {
                            var clientTables = new string[] { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };
                            // byEditDate chooses which client procedure runs. Both receive only
                            // @FromDate and @ToDate, because @ByEditDate is added afterwards.
                            cmd.CommandText = (byEditDate) ? "proc_GetActivityClientsByEditDate" : "proc_GetActivityClients";
                            using (var rdrClients = cmd.ExecuteReader()) {
                                results.Load(rdrClients, LoadOption.OverwriteChanges, clientTables);
                                rdrClients.Close();
                            }
                        }
                        // The same command is re-pointed. The date parameters remain, and
                        // @ByEditDate is added only after the client query has run, so only this
                        // procedure receives it.
                        cmd.CommandText = "proc_GetServiceSessions";
                        cmd.Parameters.AddWithValue("@ByEditDate", byEditDate);

                        // Sessions is loaded into a standalone table, handed to
                        // CombineStaffServiceSessions by ref, and only then added to results.
                        var sessions = new DataTable("Sessions");
                        using (var rdrActivities = cmd.ExecuteReader()) {
                            sessions.Load(rdrActivities);
                            rdrActivities.Close();
                            // clean up staff session counting
                            CombineStaffServiceSessions(ref sessions);
                            // CombineStaffServiceSessions receives the table by ref and so may
                            // replace the instance. Whatever sessions refers to afterwards is what
                            // goes into results.
                            results.Tables.Add(sessions);
                        };
                        if (startUp) {
                            var serviceTables = new string[] { "Services", "Programs", "Focuses", "Goods" };
                            // The lookup procedure is run with no parameters, so the dates and
                            // @ByEditDate are cleared first.
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_GetServicesProgramsFocusesGoods";
                            // The lookup tables are loaded, in order Services, Programs, Focuses
                            // and Goods, into a separate unnamed DataSet. Merge then adds them to
                            // results alongside the tables already there.
                            var serviceData = new DataSet();
                            using (var rdrServices = cmd.ExecuteReader()) {
                                serviceData.Load(rdrServices, LoadOption.OverwriteChanges, serviceTables);
                                rdrServices.Close();
                            }
                            results.Merge(serviceData);
                        }
                    }
                    catch (SqlException exc) {
                        results = null;
                        AppendLog("Error retrieving service session lists: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving service session lists: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }
        /// <summary>
        /// Delegates to GetDataSet with six result-set names, the same names used for the client
        /// tables in the session and questionnaire lists.
        /// </summary>
        public DataSet GetAllClientsAndIntakeData(string connectString) {
            var tables = new string[] { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };
            return GetDataSet(connectString, tables, "AllClients", "proc_GetAllClientsAndIntakeData", "Error retrieving all client/intake data:");
        }
        /// <summary>
        /// Like GetAllClientsAndIntakeData, but with only three result sets: Participants,
        /// OptionalIDs and IntakeData.
        /// </summary>
        public DataSet GetAllParticipantsAndIntakeData(string connectString) {
            var tables = new string[] { "Participants", "OptionalIDs", "IntakeData" };
            return GetDataSet(connectString, tables, "AllParticipants", "proc_GetAllParticipantsAndIntakeData", "Error retrieving all participants/intake data:");
        }
        /// <summary>
        /// Follows the same steps as GetServiceSessionsLists on one connection and command:
        /// optional client tables, then Questionnaires, then Surveys when startUp is true. Returns
        /// null after logging on any error.
        /// </summary>
        public DataSet GetQuestionnaireLists(DateTime fromDate, DateTime toDate, bool startUp, bool haveAllClients, bool byEditDate, string connectString) {
            var results = new DataSet("QuestionnaireLists");
            AdjustSelectionDates(ref fromDate, ref toDate);
            using (var conn = new SqlConnection(serverInfo + Credentials(connectString))) {
                using (var cmd = conn.CreateCommand()) {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);
                    try {
                        conn.Open();
                        if (!haveAllClients) {
                            // Both client procedures receive only the adjusted dates; @ByEditDate
                            // is added afterwards.
                            cmd.CommandText = (byEditDate) ? "proc_GetActivityClientsByEditDate" : "proc_GetActivityClients";
                            var clientTables = new string[] { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };
                            using (var rdrClients = cmd.ExecuteReader()) {
                                results.Load(rdrClients, LoadOption.OverwriteChanges, clientTables);
                                rdrClients.Close();
                            }
                        }
                        // The dates stay bound and @ByEditDate is added, so proc_GetQuestionnaires
                        // receives all three parameters.
                        cmd.CommandText = "proc_GetQuestionnaires";
                        cmd.Parameters.AddWithValue("@ByEditDate", byEditDate);
                        var questionnaires = new DataTable("Questionnaires");
                        using (var rdrSessions = cmd.ExecuteReader()) {
                            questionnaires.Load(rdrSessions);
                            rdrSessions.Close();
                            results.Tables.Add(questionnaires);

                        }
                        if (startUp) {
                            // proc_GetSurveys is run with no parameters, so the earlier ones are
                            // cleared first.
                            cmd.Parameters.Clear();
                            cmd.CommandText = "proc_GetSurveys";
                            // The variable is reused for the Surveys table. The Questionnaires
                            // table already added to results stays there.
                            questionnaires = new DataTable("Surveys");
                            using (var rdrSurveys = cmd.ExecuteReader()) {
                                questionnaires.Load(rdrSurveys);
                                rdrSurveys.Close();
                                // mark the non-current surveys
                                questionnaires.Columns["SurveyName"].ReadOnly = false;
                                // Lifting the read-only flag and the length limit lets each name
                                // grow by the "*" prefix.
                                questionnaires.Columns["SurveyName"].MaxLength = -1;
                                foreach (DataRow row in questionnaires.Rows) {
                                    // Requires IsCurrent to be a non-null bool in every row. A
                                    // survey named "Intake" with IsCurrent false becomes
                                    // "*Intake", so it stays in the list but is marked.
                                    if (!((bool)row["IsCurrent"])) {
                                        row["SurveyName"] = "*" + row["SurveyName"];
                                    }
                                }
                                results.Tables.Add(questionnaires);
                            }
                        }
                    }
                    catch (SqlException exc) {
                        // Either exception type discards every table loaded so far and returns
                        // null after logging.
                        results = null;
                        AppendLog("Error retrieving questioinnaire lists: " + exc.Message);
                    }
                    catch (Exception exc) {
                        results = null;
                        AppendLog("Error retrieving questioinnaire lists: " + exc.Message);
                    }
                    finally { conn.Close(); }
                }
            }
            return results;
        }
    }
}
