/*
 * Reads lookup lists from stored procedures into dictionaries keyed by list name, each mapping
 * display text to an integer id. Each fill call consumes one or two result sets from a shared
 * reader and then advances it. The order of calls in each method must therefore match the order in
 * which the procedure returns its result sets; a mismatch silently files rows under the wrong
 * name. The caller supplies the connection and it is never closed here. Only RetrieveLookups opens
 * it, so the other public methods need it already open.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace RaltaZo.Server
{
    static class Lookups
    {
        /// <summary>
        /// Merges the simple lists and the paired lists into one dictionary; Add throws if both
        /// sides share a name, which the names used below do not.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> RetrieveLookups(SqlConnection conn)
        {
            // Only a Closed connection is opened; one that is already open is reused as is.
            if (conn.State == ConnectionState.Closed)
            {
                try	
		        {
                    conn.Open();
		        }
		        catch
		        {
			        throw;      // the caller logs why the lookups could not be read
		        }
            }
            Dictionary<string, Dictionary<string, int>> lookups = NormalTables(conn);
            Dictionary<string, Dictionary<string, int>> otherLookups = OtherTables(conn);

            foreach (KeyValuePair<string, Dictionary<string, int>> pair in otherLookups)
            {
                lookups.Add(pair.Key, pair.Value);
            }
            return lookups;
        }
        /// <summary>
        /// Every list here is one result set of proc_GetLookupsNormal, read by FillNormalTable with
        /// a sort order chosen per list.
        /// </summary>
        private static Dictionary<string, Dictionary<string, int>> NormalTables(SqlConnection conn)
        {
            Dictionary<string, Dictionary<string, int>> lookups = new Dictionary<string, Dictionary<string, int>>();

            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_GetLookupsNormal";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // The first thirteen lists are ordered by id, Language and Location by text,
                    // and the remaining fourteen keep the procedure's row order.
                    lookups.Add("CallType", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("Citizenship", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("ClientType", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("County", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("CourtOutcome", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("Employment", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("HousingType", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("IntakeType", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("MaritalStatus", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("RequestOutcome", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("Reservation", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("SubstanceProblem", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("ReturnStatus", FillNormalTable(dr, SortBy.Value));
                    lookups.Add("Language", FillNormalTable(dr, SortBy.Key));
                    lookups.Add("Location", FillNormalTable(dr, SortBy.Key));
                    lookups.Add("Shelter", FillNormalTable(dr, SortBy.None));
                    lookups.Add("Service", FillNormalTable(dr, SortBy.None));
                    lookups.Add("Program", FillNormalTable(dr, SortBy.None));
                    lookups.Add("ServiceProvidersCurrent", FillNormalTable(dr, SortBy.None));
                    lookups.Add("ServiceProvidersAll", FillNormalTable(dr, SortBy.None));
                    lookups.Add("Tribe", FillNormalTable(dr, SortBy.None));
                    lookups.Add("Religion", FillNormalTable(dr, SortBy.None));
                    lookups.Add("Vehicle", FillNormalTable(dr, SortBy.None));
                    lookups.Add("TripPurpose", FillNormalTable(dr, SortBy.None));
                    lookups.Add("Topic", FillNormalTable(dr, SortBy.None));
                    lookups.Add("HotlineShelters", FillNormalTable(dr, SortBy.None));
                    lookups.Add("PetType", FillNormalTable(dr, SortBy.None));
                    lookups.Add("CounselingResult", FillNormalTable(dr, SortBy.None));
                    lookups.Add("ServiceLocation", FillNormalTable(dr, SortBy.None));
                    dr.Close();
                }
            }
            return lookups;
        }

        /// <summary>
        /// None keeps the reader's row order, Value sorts by id and Key sorts by display text.
        /// </summary>
        enum SortBy {None, Value, Key}

        /// <summary>
        /// Reads one result set where column 0 is the int id and column 1 the text, then moves the
        /// reader on to the next set.
        /// </summary>
        private static Dictionary<string, int> FillNormalTable(SqlDataReader dr, SortBy sortBy)
        {
            Dictionary<string, int> table = new Dictionary<string, int>();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    string nextKey = dr.GetString(1);
                    // Repeated texts get "+" appended until unique, so three rows named Other
                    // become Other, Other+ and Other++, each keeping its own id.
                    while (table.ContainsKey(nextKey))
                    {
                        nextKey += "+";
                    }
                    table.Add(nextKey, dr.GetInt32(0));
                }
            }
            else
            {
                // An empty result set still yields one entry, text "<Enter new item>" with id -1.
                table.Add("<Enter new item>", -1);
            }
            // Advancing here is what lets the next call read the next list.
            dr.NextResult();
            switch (sortBy)
            {
                case SortBy.Value:
                    // The dictionary is rebuilt from the sorted sequence; a dictionary filled
                    // without removals enumerates in insertion order, which is what carries the
                    // sort to callers.
                    table = table.OrderBy((x) => x.Value).ToDictionary((x) => x.Key, (x) => x.Value);
                    break;
                case SortBy.Key:
                    table = table.OrderBy((x) => x.Key).ToDictionary((x) => x.Key, (x) => x.Value);
                    break;
            }
            return table;
        }
        /// <summary>
        /// Each list here takes two result sets from proc_GetLookupsOther; VictimType is derived
        /// afterwards rather than read.
        /// </summary>
        private static Dictionary<string, Dictionary<string, int>> OtherTables(SqlConnection conn)
        {
            Dictionary<string, Dictionary<string, int>> lookups = new Dictionary<string, Dictionary<string, int>>();
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_GetLookupsOther";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    lookups.Add("AbuserRelationship", FillOtherTable(dr));
                    lookups.Add("CallSubject", FillOtherTable(dr));
                    lookups.Add("Ethnicity", FillOtherTable(dr));
                    lookups.Add("ExitDestination", FillOtherTable(dr));
                    lookups.Add("ExitHousing", FillOtherTable(dr));
                    lookups.Add("ExitReason", FillOtherTable(dr));
                    lookups.Add("HotlineReferral", FillOtherTable(dr));
                    lookups.Add("ReasonDenied", FillOtherTable(dr));
                    lookups.Add("ReferralSource", FillOtherTable(dr));
                    lookups.Add("ReferralType", FillOtherTable(dr));
                    lookups.Add("PriorResidence", FillOtherTable(dr));
                    dr.Close();
                }
            }
            
            Dictionary<string, int> victims = new Dictionary<string, int>();
            // VictimType keeps CallSubject entries with ids 3 through 99, so ids 1 and 2 and the
            // id-100 row are left out; an entry with id 3 is kept, "---x---" with id 100 is not.
            foreach (KeyValuePair<string, int> pair in lookups["CallSubject"])
            {
                if (pair.Value > 2 && pair.Value < 100)
                {
                    victims.Add(pair.Key, pair.Value);
                }
            }
            lookups.Add("VictimType", victims);

            return lookups;
        }
        /// <summary>
        /// Builds one list from two consecutive result sets and leaves the reader positioned past
        /// both.
        /// </summary>
        private static Dictionary<string, int> FillOtherTable(SqlDataReader dr)
        {
            Dictionary<string, int> table = new Dictionary<string, int>();
            while (dr.Read())
            {
                // A row with id 100 is stored with its text wrapped in three dashes on each side;
                // other rows keep their text.
                if (dr.GetInt32(0) != 100)
                {
                    table.Add(dr.GetString(1), dr.GetInt32(0));
                }
                else
                {
                    table.Add("---" + dr.GetString(1) + "---", dr.GetInt32(0));
                }
            }
            dr.NextResult();
            // Rows of the second set are appended unchanged; texts must be unique across both
            // sets, since Add throws on a repeat here, unlike FillNormalTable.
            while (dr.Read())
            {
                table.Add(dr.GetString(1), dr.GetInt32(0));
            }
            dr.NextResult();
            // No placeholder is added, so two empty sets give an empty list.
            return table;
        }

        /// <summary>
        /// Reloads only the two staff lists, under the same names NormalTables uses; the connection
        /// must already be open.
        /// </summary>
        public static Dictionary<string, Dictionary<string, int>> FillStaffLookups(SqlConnection conn)
        {
            Dictionary<string, Dictionary<string, int>> lookups = new Dictionary<string, Dictionary<string, int>>();
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_FillStaffLookups";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    lookups.Add("ServiceProvidersCurrent", FillNormalTable(dr, SortBy.None));
                    lookups.Add("ServiceProvidersAll", FillNormalTable(dr, SortBy.None));
                    dr.Close();
                }
            }
            return lookups;
        }
        /// <summary>
        /// Returns the one list from proc_FillServiceLookup in the procedure's row order, or the
        /// "&lt;Enter new item&gt;" placeholder if it has no rows.
        /// </summary>
        public static Dictionary<string, int> FillServiceLookup(SqlConnection conn)
        {
            Dictionary<string, int> lookups = new Dictionary<string, int>();
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_FillServiceLookup";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // The empty dictionary created above is replaced by the filled one.
                    lookups = FillNormalTable(dr, SortBy.None);
                }
            }
            return lookups;
        }
        public static Dictionary<string, int> FillProgramLookup(SqlConnection conn)
        {
            Dictionary<string, int> lookups = new Dictionary<string, int>();
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_FillProgramLookup";
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // Same pattern as FillServiceLookup, reading proc_FillProgramLookup's single
                    // result set.
                    lookups = FillNormalTable(dr, SortBy.None);
                }
            }
            return lookups;
        }
    }
}
