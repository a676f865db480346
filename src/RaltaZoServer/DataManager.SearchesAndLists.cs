/*
 * Reads records from SQL Server through stored procedures, opening a new connection on each call
 * from the serverInfo field joined to the Credentials result for the caller's connect string. Most
 * methods name a procedure, add its parameters and either load the result sets straight into a
 * DataTable or DataSet or map each row into an entity object such as Child, Campus, Shelter, Room,
 * Bed or RoomBedAssignment. Errors raised while a query runs are passed to AppendLog and the
 * method returns null, so a caller can tell a failure (null) from a search with no matches (an
 * empty list or table). GetShelterCollections and the two services-list methods pass their query
 * to GetDataSet rather than opening a connection themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;

using RaltaZo.Shared;

namespace RaltaZo.Server
{
    partial class DataManager : IDataManager
    {
        #region Lists

        /// <summary>
        /// Builds one Child per row returned by proc_GetChildren for the given participant, passing
        /// participantID to each Child's constructor rather than reading it from the row. It
        /// returns an empty list when the participant has no children and null when the query or
        /// the row mapping fails.
        /// </summary>
        public List<Child> GetParticipantsChildren(int participantID, string connectString)
        {
            List<Child> children = new List<Child>();

            // The using blocks dispose the command and connection even when an exception escapes,
            // on top of the explicit Close in the finally block.
            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_GetChildren";
                command.Parameters.AddWithValue("@ParticipantID", participantID);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every column cast here has no DBNull check, so a null in any of them
                            // (MI, for example) throws InvalidCastException inside the try and the
                            // whole call returns null rather than a partial list.
                            Child child = new Child(participantID)
                            {
                                ChildID = (Int32)reader["ChildID"],
                                EthnicityID = (Int32)reader["EthnicityID"],
                                FirstName = (string)reader["FirstName"],
                                MI = (string)reader["MI"],
                                LastName = (string)reader["LastName"],
                                Sex = (string)reader["Sex"],
                                DOB = (DateTime)reader["DOB"],
                                CreatedDate = (DateTime)reader["CreatedDate"],
                                CreatedBy = (string)reader["CreatedBy"],
                                ModifiedDate = (DateTime)reader["ModifiedDate"],
                                ModifiedBy = (string)reader["ModifiedBy"]
                            };
                            // TribeID is the one nullable column handled here: a database null
                            // becomes the sentinel -1, so code reading Child.TribeID must treat -1
                            // as "no tribe" rather than as a real ID.
                            if (reader["TribeID"] == DBNull.Value)
                            {
                                child.TribeID = -1;
                            }
                            else
                            {
                                child.TribeID = (int)reader["TribeID"];
                            }
                            // Both flags are cleared once every field is filled, so the child
                            // starts out as an already stored record with no pending changes.
                            child.IsNew = false;
                            child.IsChanged = false;
                            children.Add(child);
                        }
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    // Dropping the partly filled list means a caller never sees only some of the
                    // children after a failure.
                    children = null;
                    AppendLog("Error retrieving participant's children: " + e.Message);
                }
                catch (Exception e)
                {
                    children = null;
                    AppendLog("Error retrieving participant's children: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return children;
        }
        #endregion
        #region Audits (DataSet)

        /// <summary>
        /// Runs proc_AuditRecords over the given date range and returns every result set it yields
        /// as a named table inside one DataSet called FlaggedRecords, or null on error.
        /// </summary>
        public DataSet AuditRecords(DateTime fromDate, DateTime toDate, string connectString)
        {
            DataSet dataSet = new DataSet("FlaggedRecords");
            // DataSet.Load gives the procedure's result sets these names in order: the first
            // result set becomes Services1, the second Services2, and so on through all 18.
            // Adding, removing or reordering a result set in the procedure means changing this
            // array to match, or tables will carry the wrong names.
            string[] tableNames = {"Services1", "Services2", "Referrals1", "Referrals2", "Continuation", 
                                   "Absences", "ShelterType", "BedAssignment", "ChildEntryExit", "MissingChildExit",
                                   "BadLinkedCall", "LateLinkedCall", "OverlappingIntakes", "VictimType", 
                                   "SubstanceAbuse", "Ethnicity", "Demographics", "AbuserRelationship"};

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandText = "proc_AuditRecords";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@StartDate", fromDate);
                command.Parameters.AddWithValue("@EndDate", toDate);
                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // OverwriteChanges loads the rows as unchanged originals, so the returned
                        // tables report no pending edits.
                        dataSet.Load(reader, LoadOption.OverwriteChanges, tableNames);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    // Any exception replaces the whole DataSet with null, even if some tables were
                    // already loaded.
                    dataSet = null;
                    AppendLog("Error retrieving audit lists: " + e.Message);
                }
                catch (Exception e)
                {
                    dataSet = null;
                    AppendLog("Error retrieving audit lists: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataSet;
        }

        #endregion

        #region AbuserAlerts

        /// <summary>
        /// Returns the rows from proc_GetAbuserAlerts as a single table, or null on error.
        /// </summary>
        public DataTable GetAbuserAlerts(bool currentOnly, string connectString)
        {
            DataTable dataTable = new DataTable("AbuserAlerts");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_GetAbuserAlerts";

                // The flag is sent to the procedure as the integer 1 or 0 rather than as a bool,
                // e.g. currentOnly = true sends @CurrentOnly = 1.
                int current;
                if (currentOnly)
                {
                    current = 1;
                }
                else
                {
                    current = 0;
                }
                command.Parameters.AddWithValue("@CurrentOnly", current);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // DataTable.Load takes its columns from the reader's schema, so the table
                        // has whatever columns the procedure returns.
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    dataTable = null;
                    AppendLog("Error retrieving abuser alerts: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error retrieving abuser alerts: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return dataTable;
        }

        #endregion

        #region Searches (DataTable)

        /// <summary>
        /// Searches calls with optional filters: any ID argument below zero (the -1 sentinel) and
        /// any empty name string leaves that filter out, so the procedure must declare defaults for
        /// every optional parameter. The name arguments must not be null, because their Length is
        /// read before the try block and a NullReferenceException would reach the caller instead of
        /// being logged.
        /// </summary>
        public DataTable SearchCalls(DateTime? fromDate, DateTime? toDate, int shelterID, string firstName, string lastName,
                                           string mi, int numberChildren, int callTypeID, int callSubjectID, int referralSourceID,
                                           int locationID, int requestOutcomeID, int reasonDeniedID, int hotlineReferralID,
                                           string connectString)
        {
            DataTable dataTable = new DataTable("Calls");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_SearchCalls";

                // The date range is always sent: a missing fromDate becomes 1900-01-01 and a
                // missing toDate becomes 2079-01-01, so a call with both null searches that whole
                // span.
                command.Parameters.AddWithValue("@FromDate", fromDate ?? new DateTime(1900, 1, 1));
                command.Parameters.AddWithValue("@ToDate", toDate ?? new DateTime(2079, 1, 1));

                // The test is > -1, so zero is a real filter value and is sent; numberChildren =
                // 0, for example, sends @NumberChildren = 0, while -1 sends nothing.
                if (shelterID > -1)
                {
                    command.Parameters.AddWithValue("@ShelterID", shelterID);
                }
                if (numberChildren > -1)
                {
                    command.Parameters.AddWithValue("@NumberChildren", numberChildren);
                }
                if (callTypeID > -1)
                {
                    command.Parameters.AddWithValue("@CallTypeID", callTypeID);
                }
                if (callSubjectID > -1)
                {
                    command.Parameters.AddWithValue("@CallSubjectID", callSubjectID);
                }
                if (referralSourceID > -1)
                {
                    command.Parameters.AddWithValue("@ReferralSourceID", referralSourceID);
                }
                if (locationID > -1)
                {
                    command.Parameters.AddWithValue("@LocationID", locationID);
                }
                if (requestOutcomeID > -1)
                {
                    command.Parameters.AddWithValue("@RequestOutcomeID", requestOutcomeID);
                }
                if (reasonDeniedID > -1)
                {
                    command.Parameters.AddWithValue("@ReasonDeniedID", reasonDeniedID);
                }
                if (hotlineReferralID > -1)
                {
                    command.Parameters.AddWithValue("@HotlineReferralID", hotlineReferralID);
                }
                // An empty string omits the name filter; any non-empty value, even a single space,
                // is sent as given.
                if (lastName.Length > 0)
                {
                    command.Parameters.AddWithValue("@LastName", lastName);
                }
                if (firstName.Length > 0)
                {
                    command.Parameters.AddWithValue("@FirstName", firstName);
                }
                if (mi.Length > 0)
                {
                    command.Parameters.AddWithValue("@MI", mi);
                }

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    // Returning null, not an empty table, lets the caller tell a failed search
                    // from one with no matches.
                    dataTable = null;
                    AppendLog("Error searching calls: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error searching calls: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Searches people by name, choosing between two procedures by the exact flag, and returns
        /// the matching rows as a table named Names, or null on error.
        /// </summary>
        public DataTable SearchNames(string firstName, string mi, string lastName, bool includeAlias,
                                           Enums.ClientType clientTypeID, bool exact, string connectString)
        {
            DataTable dataTable = new DataTable("Names");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;

                // The exact flag selects which procedure runs instead of being passed as a
                // parameter, so both procedures must accept the same five parameters.
                if (exact)
                {
                    command.CommandText = "proc_SearchNamesExact";
                }
                else
                {
                    command.CommandText = "proc_SearchNamesLike";
                }

                // Unlike SearchCalls, every name part is always sent here, empty or not, so the
                // procedure itself decides how empty values match.
                command.Parameters.AddWithValue("@FirstName", firstName);
                command.Parameters.AddWithValue("@MI", mi);
                command.Parameters.AddWithValue("@LastName", lastName);
                command.Parameters.AddWithValue("@IncludeAlias", includeAlias);
                // The enum is sent as its underlying integer value, so the procedure's
                // ClientTypeID values must line up with the Enums.ClientType members.
                command.Parameters.AddWithValue("@ClientTypeID", (int)clientTypeID);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    dataTable = null;
                    AppendLog("Error searching names: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error searching names: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Returns the rows proc_SearchDOB yields for the two dates and client type; dob1 and dob2
        /// are passed through unchanged, so any ordering or range meaning between them is decided
        /// by the procedure.
        /// </summary>
        public DataTable SearchDOB(DateTime dob1, DateTime dob2, Enums.ClientType clientTypeID, string connectString)
        {
            DataTable dataTable = new DataTable("DOB");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_SearchDOB";

                command.Parameters.AddWithValue("@DOB1", dob1);
                command.Parameters.AddWithValue("@DOB2", dob2);
                command.Parameters.AddWithValue("@ClientTypeID", (int)clientTypeID);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    dataTable = null;
                    AppendLog("Error searching DOBs: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error searching DOBs: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTable;
        }

        public DataTable SearchOptionalID(string optionalID, bool exactMatch, Enums.ClientType clientTypeID, string connectString)
        {
            DataTable dataTable = new DataTable("OptionalIDs");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_SearchOptionalID";

                // The identifier is sent as given, with no trimming or empty check, so an empty
                // string is passed on to the procedure as a value to match.
                command.Parameters.AddWithValue("@OptionalID", optionalID);
                command.Parameters.AddWithValue("@ExactMatch", exactMatch);
                command.Parameters.AddWithValue("@ClientTypeID", (int)clientTypeID);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    dataTable = null;
                    AppendLog("Error searching Optional Identifiers: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error searching Optional Identifiers: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Searches by SSN either as one whole value or as three separate parts, depending on
        /// exact, and returns a table named SSNs, or null on error.
        /// </summary>
        public DataTable SearchSSN(string ssn, string ssn1, string ssn2, string ssn3, bool exact, string connectString)
        {
            DataTable dataTable = new DataTable("SSNs");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;

                // An exact search sends only ssn and ignores ssn1 to ssn3; a partial search sends
                // only the three parts and ignores ssn, so the caller fills whichever set matches
                // the exact flag.
                if (exact)
                {
                    command.CommandText = "proc_SearchSSNExact";
                    command.Parameters.AddWithValue("@SSN", ssn);
                }
                else
                {
                    command.CommandText = "proc_SearchSSNLike";
                    command.Parameters.AddWithValue("@SSN1", ssn1);
                    command.Parameters.AddWithValue("@SSN2", ssn2);
                    command.Parameters.AddWithValue("@SSN3", ssn3);
                }

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    dataTable = null;
                    AppendLog("Error searching SSNs: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error searching SSNs: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Finds intakes at one shelter whose entry or exit date falls in the given range, picking
        /// the entry-date or exit-date procedure by the entryDate flag; both procedures receive the
        /// same four parameters.
        /// </summary>
        public DataTable SearchEntryExitDates(int shelterID, DateTime fromDate, DateTime toDate, bool entryDate,
                                                     Enums.ClientType clientTypeID, string connectString)
        {
            DataTable dataTable = new DataTable("Intakes");

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                if (entryDate)
                {
                    command.CommandText = "proc_SearchEntryDates";
                }
                else
                {
                    command.CommandText = "proc_SearchExitDates";
                }

                // shelterID is always sent here, with no -1 check like the one in SearchCalls, so
                // any sentinel value reaches the procedure as it is.
                command.Parameters.AddWithValue("@ShelterID", shelterID);
                command.Parameters.AddWithValue("@ClientTypeID", (int)clientTypeID);
                command.Parameters.AddWithValue("@FromDate", fromDate);
                command.Parameters.AddWithValue("@ToDate", toDate);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    dataTable = null;
                    AppendLog("Error searching Entry/Exit dates: " + e.Message);
                }
                catch (Exception e)
                {
                    dataTable = null;
                    AppendLog("Error searching Entry/Exit dates: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataTable;
        }
        #endregion
        #region Update Collections

        /// <summary>
        /// Loads campuses, shelters, rooms, beds and room-bed assignments in one query and maps
        /// each table into a list of entity objects, returned together as a five-item tuple in that
        /// order. It returns null when GetDataSet returns null. The row mapping runs outside any
        /// try block, so an unexpected DBNull or type mismatch in a column throws to the caller
        /// instead of being logged.
        /// </summary>
        public Tuple<List<Campus>, List<Shelter>, List<Room>, List<Bed>, List<RoomBedAssignment>> GetShelterCollections(string connectString)
        {
            List<Campus> campuses = new List<Campus>();

            List<Shelter> shelters = new List<Shelter>();

            List<Room> rooms = new List<Room>();

            List<Bed> beds = new List<Bed>();

            List<RoomBedAssignment> assignments = new List<RoomBedAssignment>();

            // These names must match the table names looked up in the loops below; a name present
            // here but missing from the DataSet would make Tables[...] return null and the loop
            // throw.
            string[] tableNames = { "Campuses", "Shelters", "Rooms", "Beds", "Assignments" };

            DataSet dataSet = GetDataSet(connectString, tableNames, "ShelterCollections", "proc_GetShelterCollections",
                                               "Error retrieving shelter collections");

            // A null DataSet here becomes a null tuple, so the caller sees one failure result
            // instead of five empty lists.
            if (dataSet == null)
            {
                return null;
            }

            foreach (DataRow dataRow in dataSet.Tables["Campuses"].Rows)
            {
                // Each object is marked as neither new nor changed, so it starts as an unmodified
                // copy of its stored row; the same happens for every entity type below.
                Campus campus = new Campus
                {
                    CampusID = (Int32)dataRow["CampusID"],
                    CampusName = (string)dataRow["CampusName"],
                    IsCurrent = (bool)dataRow["IsCurrent"],
                    CreatedBy = (string)dataRow["CreatedBy"],
                    CreatedDate = (DateTime)dataRow["CreatedDate"],
                    ModifiedBy = (string)dataRow["ModifiedBy"],
                    ModifiedDate = (DateTime)dataRow["ModifiedDate"],
                    IsNew = false,
                    IsChanged = false
                };
                campuses.Add(campus);
            }

            foreach (DataRow dataRow in dataSet.Tables["Shelters"].Rows)
            {
                Shelter shelter = new Shelter()
                {
                    ShelterID = (Int32)dataRow["ShelterID"]
                };
                // A shelter with no campus gets CampusID -1, the same "none" sentinel that
                // GetParticipantsChildren uses for TribeID.
                if (dataRow["CampusID"] != DBNull.Value)
                {
                    shelter.CampusID = (Int32)dataRow["CampusID"];
                }
                else
                {
                    shelter.CampusID = -1;
                }
                shelter.ShelterName = (string)dataRow["ShelterName"];
                shelter.HousingTypeID = (int)dataRow["HousingTypeID"];
                shelter.ShelterTypeID = (int)dataRow["ShelterTypeID"];
                shelter.Residential = (bool)dataRow["Residential"];
                shelter.NonResidential = (bool)dataRow["NonResidential"];
                shelter.Hotline = (bool)dataRow["Hotline"];
                shelter.IsLicensed = (bool)dataRow["IsLicensed"];
                shelter.IsCurrent = (bool)dataRow["IsCurrent"];
                shelter.RelatedRecords = (bool)dataRow["RelatedRecords"];
                shelter.CreatedBy = (string)dataRow["CreatedBy"];
                shelter.CreatedDate = (DateTime)dataRow["CreatedDate"];
                shelter.ModifiedBy = (string)dataRow["ModifiedBy"];
                shelter.ModifiedDate = (DateTime)dataRow["ModifiedDate"];
                shelter.IsNew = false;
                shelter.IsChanged = false;
                shelters.Add(shelter);
            }

            foreach (DataRow dataRow in dataSet.Tables["Rooms"].Rows)
            {
                Room room = new Room
                {
                    RoomID = (Int32)dataRow["RoomID"],
                    ShelterID = (Int32)dataRow["ShelterID"],
                    ShelterName = (string)dataRow["ShelterName"],
                    RoomNumber = (string)dataRow["RoomNumber"],
                    ServiceStart = (DateTime)dataRow["ServiceStart"],
                };
                // A database null in ServiceEnd becomes a null end date, leaving the room's
                // service period open-ended; beds below use the same rule.
                if (dataRow["ServiceEnd"] == DBNull.Value)
                {
                    room.ServiceEnd = null;
                }
                else
                {
                    room.ServiceEnd = (DateTime)dataRow["ServiceEnd"];
                }
                room.CreatedBy = (string)dataRow["CreatedBy"];
                room.CreatedDate = (DateTime)dataRow["CreatedDate"];
                room.ModifiedBy = (string)dataRow["ModifiedBy"];
                room.ModifiedDate = (DateTime)dataRow["ModifiedDate"];
                room.IsNew = false;
                room.IsChanged = false;
                rooms.Add(room);
            }

            foreach (DataRow dataRow in dataSet.Tables["Beds"].Rows)
            {
                Bed bed = new Bed
                {
                    BedID = (Int32)dataRow["BedID"],
                    ShelterID = (Int32)dataRow["ShelterID"],
                    ShelterName = (string)dataRow["ShelterName"],
                    Description = (string)dataRow["Description"],
                    IsCrib = (bool)dataRow["IsCrib"],
                    ServiceStart = (DateTime)dataRow["ServiceStart"]
                };
                if (dataRow["ServiceEnd"] == DBNull.Value)
                {
                    bed.ServiceEnd = null;
                }
                else
                {
                    bed.ServiceEnd = (DateTime)dataRow["ServiceEnd"];
                }
                bed.CreatedBy = (string)dataRow["CreatedBy"];
                bed.CreatedDate = (DateTime)dataRow["CreatedDate"];
                bed.ModifiedBy = (string)dataRow["ModifiedBy"];
                bed.ModifiedDate = (DateTime)dataRow["ModifiedDate"];
                bed.IsNew = false;
                bed.IsChanged = false;
                beds.Add(bed);
            }

            foreach (DataRow dataRow in dataSet.Tables["Assignments"].Rows)
            {
                RoomBedAssignment assignment = new RoomBedAssignment()
                {
                    BedID = (Int32)dataRow["BedID"],
                    RoomID = (Int32)dataRow["RoomID"],
                    ShelterID = (Int32)dataRow["ShelterID"],
                    CreatedBy = (string)dataRow["CreatedBy"],
                    CreatedDate = (DateTime)dataRow["CreatedDate"],
                    DateAssigned = (DateTime)dataRow["DateAssigned"]
                };
                // A null DateMoved keeps the assignment's end open; a date means the bed was moved
                // out on that date.
                if (dataRow["DateMoved"] == DBNull.Value)
                {
                    assignment.DateMoved = null;
                }
                else
                {
                    assignment.DateMoved = (DateTime)dataRow["DateMoved"];
                }
                assignment.IsChanged = false;
                assignment.IsNew = false;
                assignment.ModifiedBy = (string)dataRow["ModifiedBy"];
                assignment.ModifiedDate = (DateTime)dataRow["ModifiedDate"];
                assignment.RoomBedAssignmentID = (Int32)dataRow["RoomBedAssignmentID"];
                assignment.RoomNumber = (string)dataRow["RoomNumber"];
                assignments.Add(assignment);
            }

            // The tuple's item order is campuses, shelters, rooms, beds, assignments, and callers
            // read the lists by position, so this order must not change.
            return new Tuple<List<Campus>, List<Shelter>, List<Room>,
                   List<Bed>, List<RoomBedAssignment>>
                   (campuses, shelters, rooms, beds, assignments);
        }

        /// <summary>
        /// Returns the beds of one shelter as of a date in two sorted lists: Item1 holds the beds
        /// from the procedure's first result set (named InRooms) and Item2 those from its second
        /// (named Unassigned). It returns null on error.
        /// </summary>
        public Tuple<List<Bed>, List<Bed>> GetShelterBeds(DateTime asOfDate, int shelterID, string connectString)
        {
            List<Bed> metUnits = new List<Bed>();
            List<Bed> notMet = new List<Bed>();

            // The tuple is built before any rows are read and holds references to the same two
            // lists, so adding beds to metUnits and notMet below fills the tuple's lists directly;
            // only the catch blocks replace it with null.
            Tuple<List<Bed>, List<Bed>> twoLists = new Tuple<List<Bed>, List<Bed>>(metUnits, notMet);

            DataSet dataSet = new DataSet("ShelterBeds");
            // The loop below reads the tables by position, 0 then 1, so these names are labels
            // only; what matters is that the procedure returns the in-room beds first and the
            // unassigned beds second.
            string[] tablenames = { "InRooms", "Unassigned" };

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_GetShelterBeds";
                command.Parameters.AddWithValue("@AsOfDate", asOfDate);
                command.Parameters.AddWithValue("@ShelterID", shelterID);

                try
                {
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dataSet.Load(reader, LoadOption.OverwriteChanges, tablenames);
                        reader.Close();
                    }

                    DataTable dataTable;
                    // The bound of 2 assumes exactly two result sets; if the procedure returns
                    // fewer, Tables[1] throws and the catch turns the whole result into null.
                    for (int i = 0; i < 2; i++)
                    {
                        dataTable = dataSet.Tables[i];
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // ShelterID is taken from the argument rather than the row, and
                            // ShelterName is not filled here, unlike the beds built in
                            // GetShelterCollections.
                            Bed bed = new Bed
                            {
                                BedID = (Int32)dataRow["BedID"],
                                ShelterID = shelterID,
                                Description = (string)dataRow["Description"],
                                IsCrib = (bool)dataRow["IsCrib"],
                                ServiceStart = (DateTime)dataRow["ServiceStart"]
                            };
                            if (dataRow["ServiceEnd"] == DBNull.Value)
                            {
                                bed.ServiceEnd = null;
                            }
                            else
                            {
                                bed.ServiceEnd = (DateTime)dataRow["ServiceEnd"];
                            }
                            bed.CreatedBy = (string)dataRow["CreatedBy"];
                            bed.CreatedDate = (DateTime)dataRow["CreatedDate"];
                            bed.ModifiedBy = (string)dataRow["ModifiedBy"];
                            bed.ModifiedDate = (DateTime)dataRow["ModifiedDate"];
                            bed.IsNew = false;
                            bed.IsChanged = false;
                            // RoomID is cast without a DBNull check in both tables, so the
                            // procedure must return a non-null RoomID even for the Unassigned
                            // rows, or the cast throws and the whole call returns null.
                            bed.RoomID = (Int32)dataRow["RoomID"];
                            // i = 0 is the first result set and goes to metUnits; i = 1 goes to
                            // notMet.
                            if (i == 0)
                            {
                                metUnits.Add(bed);
                            }
                            else
                            {
                                notMet.Add(bed);
                            }
                        }
                    }
                    // List.Sort with no comparer uses Bed's default comparison, so the order of
                    // each list depends on how Bed compares itself.
                    metUnits.Sort();
                    notMet.Sort();
                }
                catch (SqlException e)
                {
                    twoLists = null;
                    AppendLog("Error retrieving shelter beds: " + e.Message);
                }
                catch (Exception e)
                {
                    twoLists = null;
                    AppendLog("Error retrieving shelter beds: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return twoLists;

        }

        /// <summary>
        /// Asks GetDataSet for the nine services-related result sets of proc_GetServicesLists,
        /// named in result-set order by this array.
        /// </summary>
        public DataSet GetServicesLists(string connectString)
        {
            string[] tablenames = { "Services", "Grantors", "Programs", "Focuses", "GrantorServices",
                                    "MappedServices", "ProgramServices","ServiceFocus", "ShelterServices"};
            return GetDataSet(connectString, tablenames, "ServicesLists",
                              "proc_GetServicesLists", "Error retrieving services lists:");
        }

        /// <summary>
        /// A smaller query than GetServicesLists: only services, programs and focuses, using the
        /// same three table names as the first, second and fourth tables there.
        /// </summary>
        public DataSet GetHotlineLists(string connectString)
        {
            string[] tablenames = { "Services", "Programs", "Focuses"};
            return GetDataSet(connectString, tablenames, "ServiceLists",
                              "proc_GetServicesProgramsFocuses", "Error retrieving Services/Programs/Focuses.");
        }
        #endregion

        #region Unlinked

        /// <summary>
        /// Loads unlinked calls and unlinked intakes into one DataSet using two procedure calls
        /// over the same open connection, with separate date ranges for each. Both ranges go
        /// through AdjustSelectionDates first, and any error in either query makes the whole result
        /// null.
        /// </summary>
        public DataSet GetUnlinkedIntakesAndCalls(DateTime entryDate, DateTime endDate, DateTime firstCall,
                                                        DateTime lastCall, string connectString)
        {
            // Both pairs are passed by ref, so the dates used in the queries are the adjusted
            // values, not the caller's originals.
            AdjustSelectionDates(ref firstCall, ref lastCall);
            AdjustSelectionDates(ref entryDate, ref endDate);

            DataSet dataSet = new DataSet("Unlinked");
            DataTable intakesTable = new DataTable("Intakes");
            DataTable callsTable = new DataTable("Calls");
            // The tables are added in this order, so Intakes is Tables[0] and Calls is Tables[1]
            // even though the calls are loaded first.
            dataSet.Tables.Add(intakesTable);
            dataSet.Tables.Add(callsTable);

            using (SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "proc_GetUnlinkedIntakeCalls";
                // The two parameter objects are kept so the second procedure can reuse them;
                // proc_GetUnlinkedIntakes must therefore also take @FromDate and @ToDate.
                SqlParameter firstCallParam = command.Parameters.AddWithValue("@FromDate", firstCall);
                SqlParameter lastCallParam = command.Parameters.AddWithValue("@ToDate", lastCall);

                try
                {
                    connection.Open();

                    // The reader has to be disposed before the command runs again, because the
                    // connection allows only one open reader at a time unless MARS is enabled.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        callsTable.Load(reader);
                        reader.Close();
                    }

                    // Only the procedure name and the two parameter values change; the same
                    // command and connection carry the intake query, with entryDate and endDate
                    // now in @FromDate and @ToDate.
                    command.CommandText = "proc_GetUnlinkedIntakes";
                    firstCallParam.Value = entryDate;
                    lastCallParam.Value = endDate;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        intakesTable.Load(reader);
                        reader.Close();
                    }
                }
                catch (SqlException e)
                {
                    // If the intake query fails after the calls were loaded, the calls are thrown
                    // away too, so the caller never gets only half of the data.
                    dataSet = null;
                    AppendLog("Error retrieving unlinked calls and intakes: " + e.Message);
                }
                catch (Exception e)
                {
                    dataSet = null;
                    AppendLog("Error retrieving calls and intakes: " + e.Message);
                }
                finally
                {
                    connection.Close();
                }
            }

            return dataSet;
        }
        #endregion
    }
}
