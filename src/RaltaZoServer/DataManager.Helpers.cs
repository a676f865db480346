/*
 * Holds shared helpers for the data service. Two loaders each run a parameterless stored procedure
 * and return its results as a DataTable or a DataSet. A reshaper folds the per-staff rows of each
 * session into one row, and a date helper widens a selection range. The loaders build their
 * connection string from serverInfo plus Credentials(connectString), and they own and close the
 * connection. On any error they log through AppendLog and return null instead of throwing, so
 * callers must test for null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;

using RaltaZo.Reporting;
using RaltaZo.Shared;


namespace RaltaZo.Server
{
    partial class DataManager : IDataManager
    {
        private static readonly string logFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\SBserver\log.txt";
        /// <summary>
        /// Read once, when DataManager's static fields are initialized, so Globals.ServerInfo must
        /// already be set by then; later changes to it are not seen here.
        /// </summary>
        private static readonly string serverInfo = Globals.ServerInfo;

        private static bool backupAutomatic = false;
        private static int backupFrequency = 10000;
        private static DateTime backupDate = DateTime.MinValue;
        private bool firstLogin = true;        

        /// <summary>
        /// Expects rows sorted so each SessionID's rows are adjacent; only consecutive rows with
        /// the same SessionID merge, and the last row of each run survives carrying the joined
        /// Staff text.
        /// </summary>
        private void CombineStaffServiceSessions(ref DataTable dt)
        {
            dt.Columns.Add(new DataColumn("Staff", typeof(string)));
            dt.Columns["Staff"].MaxLength = -1;
            dt.Columns["Staff"].ReadOnly = false;

            // Rows are collected here and removed after the loop because removing from dt.Rows
            // while enumerating it would throw.
            List<DataRow> staffRowsToRemove = new List<DataRow>();

            int sessionID = -1;
            // j is the index of dr, so dt.Rows[j-1] in the else branch is the previous row, which
            // belongs to the same session.
            int j = 0;
            string staffNames = "";
            foreach (DataRow dr in dt.Rows)
            {
                String staffName = (string)dr["StaffName"];

                if ((int)dr["SessionID"] != sessionID)
                {
                    sessionID = (int)dr["SessionID"];
                    // Staff text begins with the session's staff count; rows (session 7, count 2,
                    // Ann) then (7, 2, Bob) give "2: Ann" then "2: Ann; Bob", and the first row is
                    // removed.
                    staffNames = ((int)dr["NumberStaff"]).ToString();
                    // An empty first name leaves only the count, so a later name follows as "2;
                    // Bob".
                    if (staffName.Length > 0)
                    {
                        staffNames += ": " + staffName;
                    }
                }
                else
                {
                    staffRowsToRemove.Add(dt.Rows[j-1]);
                    staffNames += "; " + staffName;
                }
                dr["Staff"] = staffNames;
                j++;
            }
            foreach (DataRow drds in staffRowsToRemove)
            {
                dt.Rows.Remove(drds);
            }
        }
        private DataTable GetDataTable(string connectString, string tableName, string storedProcedure, string errorMsg)
        {
            DataTable dt = new DataTable(tableName);
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = storedProcedure;
                try
                {
                    conn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        dt.Load(dr);
                        dr.Close();
                    }
                }
                catch (SqlException e)
                {
                    // Null tells the caller the load failed; the cause is recorded only in the
                    // log.
                    dt = null;
                    AppendLog(errorMsg + ":  " + e.Message);
                }
                catch (Exception e)
                {
                    dt = null;
                    AppendLog(errorMsg + ":  " + e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return dt;
        }
        private DataSet GetDataSet(string connectString, string[] tables, string dataSetName, string storedProcedure, string errorMsg)
        {
            DataSet ds = new DataSet(dataSetName);
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = storedProcedure;
                try
                {
                    conn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Result sets map to table names by position, the first set into
                        // tables[0], the second into tables[1], and so on.
                        ds.Load(dr, LoadOption.OverwriteChanges, tables);
                        dr.Close();
                    }
                }
                catch (SqlException e)
                {
                    ds = null;
                    AppendLog(errorMsg + ":  " + e.Message);
                }
                catch (Exception e)
                {
                    ds = null;
                    AppendLog(errorMsg + ":  " + e.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return ds;
        }
        /// <summary>
        /// A DateTime.MinValue bound means no limit and is widened to a fixed earliest or latest
        /// date; both bounds are then trimmed to their day.
        /// </summary>
        private void AdjustSelectionDates(ref DateTime fromDate, ref DateTime toDate)
        {
            if (fromDate == DateTime.MinValue)
            {
                // Both literal dates have equal day and month, so DateTime.Parse reads them the
                // same in month-first and day-first cultures.
                fromDate = DateTime.Parse("1/1/1900");
            }
            if (toDate == DateTime.MinValue)
            {
                toDate = DateTime.Parse("6/6/2079");
            }
            fromDate = fromDate.Date;
            toDate = toDate.Date;
            // toDate ends at 23:59:00 of its day, so a toDate of 14:10 becomes 23:59 that day,
            // while fromDate drops to midnight.
            toDate = toDate.AddHours(23);
            toDate = toDate.AddMinutes(59);
        }
    }
}
