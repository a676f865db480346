/*
 * Loads single records from SQL Server through stored procedures and maps their rows onto shared
 * model objects: staff members, with or without extended details, grants, report narratives,
 * service sessions, questionnaires, surveys, organization settings, abuser alerts and shelters.
 * Each method builds its connection string from the serverInfo field plus
 * Credentials(connectString), opens a connection and runs one named procedure. All of them except
 * the organization lookup pass an integer key. Result sets are read strictly in the order the
 * procedure returns them. Any exception is logged through AppendLog and turned into a null return,
 * so callers get null both for a failure and, where HasRows is checked, for a missing record.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using RaltaZo.Shared.Enums;
using RaltaZo.Shared;

namespace RaltaZo.Server
{
    internal partial class DataManager : IDataManager
    {
        /// <summary>
        /// Runs two procedures on one connection and one command. The first fills the staff fields
        /// from its single row, and the second appends each returned requirement to
        /// staff.StaffRequirements. The result is null when the first procedure yields no rows or
        /// when any exception is raised.
        /// </summary>
        public StaffMember GetStaffMember(int staffID, string connectString)
        {
            // Starts as an empty object so the mapping below can assign into it. It is swapped for
            // null in the not-found and error paths, so the caller never receives a half-filled
            // default object from those paths.
            StaffMember staff = new StaffMember();

            // The connection string is serverInfo followed directly by whatever Credentials
            // returns for connectString. The using blocks dispose the connection and command
            // whichever way the method leaves.
            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    // StoredProcedure makes CommandText a procedure name rather than SQL text. The
                    // parameter names added below must match the names the procedure declares.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetStaffMember";

                    // AddWithValue infers the SQL type from the int argument. The parameter stays
                    // attached to cmd, so when CommandText is switched to
                    // proc_GetStaffRequirements the same @StaffID value is sent again without
                    // being re-added.
                    cmd.Parameters.AddWithValue("@StaffID", staffID);

                    try
                    {
                        // Opening inside the try means a connection or login failure is logged and
                        // reported as null, like any other error.
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // No rows means the procedure found no staff member with this ID, and
                            // that is reported with the same null value used for errors.
                            if ((rdr == null) || (!rdr.HasRows))
                            {
                                staff = null;
                            }
                            else
                            {
                                // Only the first row is consumed. Any further rows in this result
                                // set are skipped when the reader is closed.
                                rdr.Read();
                                // StaffID is taken from the argument, not from the row.
                                staff.StaffID = staffID;
                                // The string, bool, int and DateTime columns here are cast
                                // directly. A database NULL in any of them throws
                                // InvalidCastException, which the general catch turns into a null
                                // result. DateLeft is the only nullable column in this row.
                                staff.FirstName = (string)rdr["FirstName"];
                                staff.MI = (string)rdr["MI"];
                                staff.LastName = (string)rdr["LastName"];
                                staff.Title = (string)rdr["Title"];
                                staff.ServiceProvider = (bool)rdr["ServiceProvider"];
                                staff.Status = (int)rdr["Status"];
                                // DateLeft may be NULL in the database and maps to a null DateLeft
                                // rather than a default date.
                                if (rdr["DateLeft"] == DBNull.Value)
                                {
                                    staff.DateLeft = null;
                                }
                                else
                                {
                                    staff.DateLeft = (DateTime)rdr["DateLeft"];
                                }
                                staff.CreatedDate = (DateTime)rdr["CreatedDate"];
                                staff.CreatedBy = (string)rdr["CreatedBy"];
                                staff.ModifiedBy = (string)rdr["ModifiedBy"];
                                staff.ModifiedDate = (DateTime)rdr["ModifiedDate"];
                                // Clearing both flags marks the object as an unmodified record
                                // loaded from storage, not a new or edited one.
                                staff.IsNew = false;
                                staff.IsChanged = false;
                            }

                            // The reader has to be closed before cmd executes again, because a
                            // SqlConnection without multiple active result sets allows only one
                            // open reader at a time.
                            rdr.Close();
                        }

                        // Reuses the same command and its @StaffID parameter, so both procedures
                        // are keyed by the same staff member.
                        cmd.CommandText = "proc_GetStaffRequirements";
                        
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // Each row becomes one StaffRequirement. An empty result adds nothing,
                            // and the staff member is still returned.
                            while (rdr.Read())
                            {
                                var requirement = new StaffRequirement { RequirementID = (int)rdr["RequirementID"] };

                                // CompletedDate and DueDate are both nullable. DBNull becomes null
                                // so that an outstanding or undated requirement is kept distinct
                                // from a real date.
                                if (rdr["CompletedDate"] == DBNull.Value)
                                {
                                    requirement.CompletedDate = null;
                                }
                                else
                                {
                                    requirement.CompletedDate = (DateTime)rdr["CompletedDate"];
                                }

                                if (rdr["DueDate"] == DBNull.Value)
                                {
                                    requirement.DueDate = null;
                                }
                                else
                                {
                                    requirement.DueDate = (DateTime)rdr["DueDate"];
                                }
                                requirement.RequirementName = (string)rdr["RequirementName"];
                                requirement.Frequency = (int)rdr["Frequency"];
                                // The list is used without being allocated here, so StaffMember
                                // must provide a non-null StaffRequirements collection.
                                staff.StaffRequirements.Add(requirement);
                            }

                            rdr.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors, such as a failed login, a missing procedure or a timeout,
                        // are logged with their message and swallowed. The caller sees only the
                        // null result.
                        staff = null;
                        AppendLog("Error retrieving staff member: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Other failures are handled the same way. These include
                        // InvalidCastException from a NULL in a directly cast column and
                        // IndexOutOfRangeException from a column name the procedure does not
                        // return.
                        staff = null;
                        AppendLog("Error retrieving staff member: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return staff;
        }

        /// <summary>
        /// One procedure returns a joined result in which every row repeats the staff columns and
        /// may carry extended-detail columns and requirement columns. The first row fills staff,
        /// ext and the first requirement, and later rows add only requirements. StaffIDse and
        /// StaffIDsr are the presence markers for the extended part and the requirement part. The
        /// tuple is null when there are no rows or when any error occurs.
        /// </summary>
        public Tuple<StaffMember, StaffMemberExt> GetStaffMemberExt(int staffID, string connectString)
        {
            StaffMember staff = new StaffMember();
            StaffMemberExt ext = new StaffMemberExt();

            // The tuple holds references to staff and ext, so the fields filled in below are
            // visible through it. Setting staffExt to null drops both objects at once.
            Tuple<StaffMember, StaffMemberExt> staffExt = new Tuple<StaffMember, StaffMemberExt>(staff, ext); 

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetStaffMemberExt";

                    cmd.Parameters.AddWithValue("@StaffID", staffID);

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // No rows means no such staff member, and the whole tuple is returned
                            // as null rather than a pair of empty objects.
                            if ((rdr == null) || (!rdr.HasRows))
                            {
                                staffExt = null;
                            }
                            else
                            {
                                // This single Read positions on the first row. The staff, extended
                                // and first requirement values are all taken from it before the
                                // loop further down reads any more rows.
                                rdr.Read();
                                staff.StaffID = staffID;
                                staff.FirstName = (string)rdr["FirstName"];
                                staff.MI = (string)rdr["MI"];
                                staff.LastName = (string)rdr["LastName"];
                                staff.Title = (string)rdr["Title"];
                                staff.ServiceProvider = (bool)rdr["ServiceProvider"];
                                staff.Status = (int)rdr["Status"];
                                if (rdr["DateLeft"] == DBNull.Value)
                                {
                                    staff.DateLeft = null;
                                }
                                else
                                {
                                    staff.DateLeft = (DateTime)rdr["DateLeft"];
                                }
                                staff.CreatedDate = (DateTime)rdr["CreatedDate"];
                                staff.CreatedBy = (string)rdr["CreatedBy"];
                                staff.ModifiedBy = (string)rdr["ModifiedBy"];
                                staff.ModifiedDate = (DateTime)rdr["ModifiedDate"];
                                staff.IsNew = false;
                                staff.IsChanged = false;

                                // A NULL StaffIDse means the row has no extended record. ext is
                                // then left with its constructor defaults, and its IsNew and
                                // IsChanged flags are not set here, but it is still returned as
                                // the second tuple item.
                                if (rdr["StaffIDse"] != DBNull.Value)
                                {
                                    ext.StaffID = staffID;
                                    ext.Address = (string)rdr["Address"];
                                    ext.City = (string)rdr["City"];
                                    // DOB, HireDate and LastEvalDate are the nullable dates of the
                                    // extended record. The other extended columns are cast
                                    // directly and must be non-NULL whenever StaffIDse is present.
                                    if (rdr["DOB"] == DBNull.Value)
                                    {
                                        ext.DOB = null;
                                    }
                                    else
                                    {
                                        ext.DOB = (DateTime)rdr["DOB"];
                                    }
                                    ext.Email = (string)rdr["Email"];
                                    ext.Ext = (string)rdr["Ext"];
                                    if (rdr["HireDate"] == DBNull.Value)
                                    {
                                        ext.HireDate = null;
                                    }
                                    else
                                    {
                                        ext.HireDate = (DateTime)rdr["HireDate"];
                                    }
                                    ext.HomePhone = (string)rdr["HomePhone"];
                                    if (rdr["LastEvalDate"] == DBNull.Value)
                                    {
                                        ext.LastEvalDate = null;
                                    }
                                    else
                                    {
                                        ext.LastEvalDate = (DateTime)rdr["LastEvalDate"];
                                    }
                                    ext.MobilePhone = (string) rdr["MobilePhone"];
                                    ext.State = (string)rdr["State"];
                                    ext.WorkPhone = (string)rdr["WorkPhone"];
                                    ext.Zip = (string)rdr["Zip"];
                                    ext.Rehire = (bool)rdr["Rehire"];
                                    // When Rehire is true, the RehireComment column is not read at
                                    // all and the comment becomes an empty string. When Rehire is
                                    // false, the column is read and must not be NULL.
                                    if(ext.Rehire)
                                    {
                                        ext.RehireComment = "";
                                    }
                                    else
                                    {
                                        ext.RehireComment = (string)rdr["RehireComment"];
                                    }
                                    // The extended record's audit columns carry an Se suffix so
                                    // they can sit on the same row as the staff record's
                                    // CreatedBy, CreatedDate, ModifiedBy and ModifiedDate.
                                    ext.CreatedBy = (string)rdr["CreatedBySe"];
                                    ext.CreatedDate = (DateTime)rdr["CreatedDateSe"];
                                    ext.ModifiedBy = (string)rdr["ModifiedBySe"];
                                    ext.ModifiedDate = (DateTime)rdr["ModifiedDateSe"];
                                    ext.IsNew = false;
                                    ext.IsChanged = false;
                                }

                                // A non-NULL StaffIDsr means the first row carries a requirement.
                                // It is built here because the earlier Read already consumed that
                                // row, and the loop below would otherwise start from the second
                                // row.
                                if (rdr["StaffIDsr"] != DBNull.Value)
                                {
                                    // RequirementID, RequirementName and Frequency are cast
                                    // directly. Only DueDate and CompletedDate may be NULL.
                                    var requirement = new StaffRequirement { RequirementID = (int)rdr["RequirementID"], RequirementName = (string)rdr["RequirementName"] };

                                    if (rdr["DueDate"] == DBNull.Value)
                                    {
                                        requirement.DueDate = null;
                                    }
                                    else
                                    {
                                        requirement.DueDate = (DateTime)rdr["DueDate"];
                                    }
                                    if (rdr["CompletedDate"] == DBNull.Value)
                                    {
                                        requirement.CompletedDate = null;
                                    }
                                    else
                                    {
                                        requirement.CompletedDate = (DateTime)rdr["CompletedDate"];
                                    }
                                    requirement.Frequency = (int)rdr["Frequency"];
                                    staff.StaffRequirements.Add(requirement);

                                    // Each later row contributes one more requirement, and its
                                    // repeated staff and extended columns are ignored. For
                                    // example, three joined rows give one requirement from the
                                    // first row and two from this loop, so StaffRequirements holds
                                    // three. Rows after the first are read only when the first row
                                    // carries a requirement.
                                    while (rdr.Read())
                                    {
                                        //Get the remaining requirements
                                        requirement = new StaffRequirement { RequirementID = (int)rdr["RequirementID"], RequirementName = (string)rdr["RequirementName"] };
                                        if (rdr["DueDate"] == DBNull.Value)
                                        {
                                            requirement.DueDate = null;
                                        }
                                        else
                                        {
                                            requirement.DueDate = (DateTime)rdr["DueDate"];
                                        }
                                        if (rdr["CompletedDate"] == DBNull.Value)
                                        {
                                            requirement.CompletedDate = null;
                                        }
                                        else
                                        {
                                            requirement.CompletedDate = (DateTime)rdr["CompletedDate"];
                                        }
                                        requirement.Frequency = (int)rdr["Frequency"];
                                        staff.StaffRequirements.Add(requirement);
                                    }

                                }

                                // Closing the reader here happens only on the found path. On the
                                // no-rows path, the using block disposes the reader instead.
                                rdr.Close();

                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        staffExt = null;
                        AppendLog("Error retrieving staff member: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        staffExt = null;
                        AppendLog("Error retrieving staff member: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return staffExt;
        }

        /// <summary>
        /// The first result set has one row per grant target, with the grant's own columns repeated
        /// on each row. The second lists the surveys linked to the grant. Targets are split into
        /// four ID lists by TargetTypeID, and the method returns null when there are no rows or
        /// when anything throws.
        /// </summary>
        public Grant GetGrant(int grantID, string connectString)
        {
            Grant grant = new Grant();

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetGrant";

                    cmd.Parameters.AddWithValue("@GrantID", grantID);

                    try
                    {

                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if ((rdr == null) || (!rdr.HasRows))
                            {
                                grant = null;
                            }
                            else
                            {
                                // The grant columns come from the first row only. Later rows are
                                // read just for their TargetID and TargetTypeID.
                                rdr.Read();

                                grant.GrantID = grantID;
                                grant.GrantorID = (int) rdr["GrantorID"];
                                grant.ContractNumber = (string)rdr["ContractNumber"];
                                grant.GrantStart = (DateTime)rdr["GrantStart"];
                                grant.GrantEnd = (DateTime)rdr["GrantEnd"];
                                // Prorate is unboxed as double, so the column must come back as a
                                // float value. Any other numeric type makes the cast throw and the
                                // method return null.
                                grant.Prorate = (double) rdr["Prorate"];
                                grant.CreatedBy = (string) rdr["CreatedBy"];
                                grant.CreatedDate = (DateTime) rdr["CreatedDate"];
                                grant.ModifiedBy = (string) rdr["ModifiedBy"];
                                grant.ModifiedDate = (DateTime)rdr["ModifiedDate"];
                                grant.IsNew = false;
                                grant.IsChanged = false;

                                // Declared outside the first-row block so that block and the loop
                                // below can share the same two variables.
                                int id;
                                int targetType;
                                // A NULL TargetTypeID on the first row means that row carries no
                                // target, so nothing is added for it. The loop below still runs,
                                // and it casts TargetTypeID on later rows without a NULL check.
                                if (rdr["TargetTypeID"] != DBNull.Value)
                                {
                                    id = (int) rdr["TargetID"];
                                    targetType = (int) rdr["TargetTypeID"];
                                    // Routes the target by type. For example, TargetTypeID 3 with
                                    // TargetID 17 adds 17 to grant.Services. Any type outside 1 to
                                    // 4 matches no case and is dropped without an error.
                                    switch (targetType)
                                    {
                                        case 1:
                                            grant.Shelters.Add(id);
                                            break;
                                        case 2:
                                            grant.Programs.Add(id);
                                            break;
                                        case 3:
                                            grant.Services.Add(id);
                                            break;
                                        case 4:
                                            grant.Staff.Add(id);
                                            break;
                                    }
                                }

                                // Same routing as for the first row, applied to every remaining
                                // row of the first result set.
                                while (rdr.Read())
                                {
                                    id = (int) rdr["TargetID"];
                                    targetType = (int) rdr["TargetTypeID"];
                                    switch (targetType)
                                    {
                                        case 1:
                                            grant.Shelters.Add(id);
                                            break;
                                        case 2:
                                            grant.Programs.Add(id);
                                            break;
                                        case 3:
                                            grant.Services.Add(id);
                                            break;
                                        case 4:
                                            grant.Staff.Add(id);
                                            break;
                                    }
                                }

                                // Moves to the second result set, the survey IDs. If the procedure
                                // returns only one set, NextResult returns false and the following
                                // loop reads nothing.
                                rdr.NextResult();

                                while (rdr.Read())
                                {
                                    // Each row contributes one survey ID. Surveys stays empty when
                                    // the grant has none.
                                    grant.Surveys.Add((int) rdr["SurveyID"]);
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        grant = null;
                        AppendLog("Error retrieving grant: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        grant = null;
                        AppendLog("Error retrieving grant: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return grant;
        }

        /// <summary>
        /// Maps the single row returned for a report narrative. The result is null when there is no
        /// such narrative or when an error occurs.
        /// </summary>
        public NarrativeItem GetReportNarrative(int narrativeID, string connectString)
        {
            NarrativeItem narrative = new NarrativeItem();

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetReportNarrative";

                    cmd.Parameters.AddWithValue("@NarrativeID", narrativeID);

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr == null || !rdr.HasRows)
                            {
                                narrative = null;
                            }
                            else
                            {
                                // Only the first row is used. Every column read below is cast
                                // directly and must be non-NULL.
                                rdr.Read();

                                // NarrativeID is taken from the argument rather than from the row.
                                narrative.NarrativeID = narrativeID;
                                narrative.ReportNumber = (int) rdr["ReportNumber"];
                                narrative.Item = (string) rdr["Item"];
                                narrative.ReportDate = (DateTime) rdr["ReportDate"];
                                narrative.Narrative = (string) rdr["Narrative"];
                                narrative.CreatedBy = (string) rdr["CreatedBy"];
                                narrative.CreatedDate = (DateTime) rdr["CreatedDate"];
                                narrative.ModifiedBy = (string) rdr["ModifiedBy"];
                                narrative.ModifiedDate = (DateTime) rdr["ModifiedDate"];
                                narrative.IsChanged = false;
                                narrative.IsNew = false;
                            }
                            
                            rdr.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        narrative = null;
                        AppendLog("Error retrieving report narrative: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        narrative = null;
                        AppendLog("Error retrieving report narrative: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return narrative;
        }

        /// <summary>
        /// One procedure returns four result sets in a fixed order. They are the session row with
        /// optional trip and note columns, then the assigned staff IDs, then the clients, then the
        /// tangible goods. Each NextResult call moves to the next set, so the reading order here
        /// must match the procedure's output order.
        /// </summary>
        public ServiceSession GetServiceSession(int sessionID, string connectString)
        {
            // SessionID is set from the argument up front. It is also passed to the Trip and
            // SessionNote constructors below.
            ServiceSession serviceSession = new ServiceSession {SessionID = sessionID};

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetServiceSession";

                    cmd.Parameters.AddWithValue("@SessionID", sessionID);

                    try
                    {
                        connection.Open();

                        SqlDataReader rdr = cmd.ExecuteReader();
                        // The result of Read is not checked. When the procedure returns no session
                        // row, the first column access throws InvalidOperationException, and the
                        // general catch returns null.
                        rdr.Read();

                        serviceSession.ServiceID = (int) rdr["ServiceID"];
                        serviceSession.ProgramID = (int) rdr["ProgramID"];
                        serviceSession.FocusID = (int) rdr["FocusID"];
                        serviceSession.SessionDate = (DateTime) rdr["SessionDate"];
                        // SessionHours is unboxed as double and NumberStaff as int, so the column
                        // types must match exactly or the cast throws.
                        serviceSession.SessionHours = (double) rdr["SessionHours"];
                        serviceSession.NumberStaff = (int) rdr["NumberStaff"];
                        serviceSession.LocationID = (int) rdr["LocationID"];
                        serviceSession.ByPhone = (bool) rdr["ByPhone"];
                        serviceSession.CreatedBy = (string) rdr["CreatedBy"];
                        serviceSession.CreatedDate = (DateTime) rdr["CreatedDate"];
                        serviceSession.ModifiedBy = (string) rdr["ModifiedBy"];
                        serviceSession.ModifiedDate = (DateTime) rdr["ModifiedDate"];

                        // A non-NULL PurposeID signals that trip columns are present. Destination,
                        // OneWay, MilesOneWay and DestinationCountyID must then be non-NULL, and
                        // only VehicleID may be NULL, in which case it becomes a null int?.
                        if (rdr["PurposeID"] != DBNull.Value)
                        {
                            serviceSession.IsTrip = true;
                            serviceSession.Trip = new Trip(sessionID)
                            {
                                PurposeID = (int) rdr["PurposeID"],
                                Destination = (string) rdr["Destination"],
                                OneWay = (bool) rdr["OneWay"],
                                MilesOneWay = (double) rdr["MilesOneWay"],
                                DestinationCountyID = (int) rdr["DestinationCountyID"],
                                VehicleID = rdr["VehicleID"] == DBNull.Value ? null : (int?) rdr["VehicleID"]
                            };
                        }

                        // A non-NULL Note signals that a session note is present. StartTime and
                        // EndTime are read as strings and must be non-NULL whenever Note is.
                        if (rdr["Note"] != DBNull.Value)
                        {
                            serviceSession.HasNote = true;
                            serviceSession.SessionNote = new SessionNote(sessionID)
                            {
                                Note = (string) rdr["Note"],
                                StartTime = (string) rdr["StartTime"],
                                EndTime = (string) rdr["EndTime"]
                            };
                        }

                        // The second result set holds one StaffID per row. Each ID is appended to
                        // serviceSession.StaffID, which must already exist.
                        rdr.NextResult();

                        while (rdr.Read())
                        {
                            serviceSession.StaffID.Add((int) rdr["StaffID"]);
                        }

                        // The third result set holds the clients attached to the session.
                        rdr.NextResult();

                        while (rdr.Read())
                        {
                            // ClientTypeID is unboxed straight to ClientType. This succeeds only
                            // when the column's boxed type is the enum's underlying type.
                            ClientSession clientSesh = new ClientSession((int) rdr["ClientID"], (int) rdr["IntakeID"],
                                (ClientType) rdr["ClientTypeID"])
                            {
                                Type = (string) rdr["Type"],
                                FullName = (string) rdr["FullName"]
                            };
                            serviceSession.ClientSessions.Add(clientSesh);
                        }

                        // The fourth result set holds the tangible goods handed out in the
                        // session.
                        rdr.NextResult();

                        // HasRows is checked before any Read, so HasGoods is true exactly when at
                        // least one goods row exists. Otherwise it keeps whatever the
                        // ServiceSession constructor set.
                        if (rdr.HasRows)
                        {
                            serviceSession.HasGoods = true;
                        }

                        while (rdr.Read())
                        {
                            TangibleGood good = new TangibleGood((string) rdr["GoodType"], (int) rdr["GoodTypeID"],
                                (int) rdr["Quantity"]);

                            serviceSession.TangibleGoods.Add(good);
                        }

                        // The reader is closed explicitly here because it was not opened in a
                        // using block.
                        rdr.Close();

                        // The flags are cleared only after all four result sets have been read. An
                        // exception partway through skips this step, and the method returns null
                        // instead.
                        serviceSession.IsChanged = false;
                        serviceSession.IsNew = false;
                    }
                    catch (SqlException ex)
                    {
                        serviceSession = null;
                        AppendLog("Error retrieving service session: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        serviceSession = null;
                        AppendLog("Error retrieving service session: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return serviceSession;
        }

        /// <summary>
        /// Reads three result sets: the questionnaire header, then numeric answers keyed by
        /// QuestionID, then free-text answers keyed by NarrativeID. HasRows is not checked. A
        /// missing questionnaire makes the first column access throw, and the method returns null.
        /// </summary>
        public Questionnaire GetQuestionnaire(int questionnaireID, string connectString)
        {
            Questionnaire quest = new Questionnaire {QuestionnaireID = questionnaireID};

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetQuestionnaire";

                    cmd.Parameters.AddWithValue("@QuestionnaireID", questionnaireID);

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            rdr.Read();

                            quest.SurveyID = (int) rdr["SurveyID"];
                            quest.IntakeID = (int) rdr["IntakeID"];
                            quest.CompletedDate = (DateTime) rdr["CompletedDate"];
                            quest.ControlNumber = (string) rdr["ControlNumber"];
                            // ClientTypeID is unboxed directly to the ClientType enum, just as in
                            // GetServiceSession.
                            quest.ClientType = (ClientType) rdr["ClientTypeID"];
                            quest.ClientID = (int) rdr["ClientID"];
                            quest.CreatedBy = (string) rdr["CreatedBy"];
                            quest.CreatedDate = (DateTime) rdr["CreatedDate"];
                            quest.ModifiedBy = (string) rdr["ModifiedBy"];
                            quest.ModifiedDate = (DateTime) rdr["ModifiedDate"];

                            // The second result set holds one numeric response per question.
                            rdr.NextResult();

                            while (rdr.Read())
                            {
                                // Each row supplies a QuestionID key and an integer Response
                                // value.
                                quest.QuestionResponses.Add((int) rdr["QuestionID"], (int) rdr["Response"]);
                            }

                            // The third result set holds one text response per narrative item.
                            rdr.NextResult();

                            while (rdr.Read())
                            {
                                // The key here is NarrativeID and the value is the text.
                                // GetSurvey's SurveyNarratives takes its arguments the other way
                                // round, with the description first.
                                quest.NarrativeResponses.Add((int) rdr["NarrativeID"], (string) rdr["Narrative"]);
                            }

                            rdr.Close();
                            quest.IsNew = false;
                            quest.IsChanged = false;
                        }
                    }
                    catch (SqlException ex)
                    {
                        quest = null;
                        AppendLog("Error retrieving questionnaire: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        quest = null;
                        AppendLog("Error retrieving questionnaire: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return quest;

        }

        /// <summary>
        /// Reads four result sets in order: the survey header, its questions, its narrative items
        /// and the IDs of the grants it is linked to. HasRows is not checked, so a missing survey
        /// surfaces as an exception that becomes a null return.
        /// </summary>
        public Survey GetSurvey(int surveyID, string connectString)
        {
            Survey survey = new Survey {SurveyID = surveyID};

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetSurvey";

                    cmd.Parameters.AddWithValue("@SurveyID", surveyID);

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            rdr.Read();

                            survey.SurveyName = (string) rdr["SurveyName"];
                            survey.IsAnonymous = (bool) rdr["IsAnonymous"];
                            survey.IsCurrent = (bool) rdr["IsCurrent"];
                            survey.CreatedBy = (string) rdr["CreatedBy"];
                            survey.CreatedDate = (DateTime) rdr["CreatedDate"];
                            survey.ModifiedBy = (string) rdr["ModifiedBy"];
                            survey.ModifiedDate = (DateTime) rdr["ModifiedDate"];

                            // The second result set holds one row per question.
                            rdr.NextResult();
                            while (rdr.Read())
                            {
                                Question quest = new Question
                                {
                                    QuestionID = (int) rdr["QuestionID"],
                                    QuestionNumber = (int) rdr["QuestionNumber"],
                                    QuestionText = (string) rdr["Question"],
                                    MaxRating = (int) rdr["MaxRating"]
                                };

                                survey.SurveyQuestions.Add(quest);
                            }

                            // The third result set holds the narrative items. Each is added with
                            // its Description first and its NarrativeID second.
                            rdr.NextResult();

                            while (rdr.Read())
                            {
                                survey.SurveyNarratives.Add((string) rdr["Description"], (int) rdr["NarrativeID"]);
                            }

                            // The fourth result set holds the grants this survey is attached to,
                            // mirroring Grant.Surveys filled in GetGrant.
                            rdr.NextResult();

                            while (rdr.Read())
                            {
                                survey.GrantID.Add((int) rdr["GrantID"]);
                            }

                            rdr.Close();
                            survey.IsNew = false;
                            survey.IsChanged = false;
                        }
                    }
                    catch (SqlException ex)
                    {
                        survey = null;
                        AppendLog("Error retrieving survey: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        survey = null;
                        AppendLog("Error retrieving survey: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return survey;
        }

        /// <summary>
        /// Reads organization settings stored as name-value rows and assigns each recognized name
        /// to the matching Organization property. The procedure takes no parameters. No rows gives
        /// null, as does any error. Only IsChanged is cleared on success.
        /// </summary>
        public Organization GetOrganizationData(string connectString)
        {
            Organization org = new Organization();

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetOrganizationData";

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if ((rdr == null) || (!rdr.HasRows))
                            {
                                org = null;
                            }
                            else
                            {
                                while (rdr.Read())
                                {
                                    // Both columns are cast directly, so a NULL Item or ItemValue
                                    // throws and the whole result becomes null.
                                    string item = (string)rdr["Item"];
                                    string itemVal = (string)rdr["ItemValue"];

                                    // A string switch compares ordinally and is case-sensitive.
                                    // For example, an Item of "city" matches no case and is
                                    // ignored, as is any unknown name. If a name appears twice,
                                    // the later row overwrites the earlier value.
                                    switch (item)
                                    {
                                        case "Organization":
                                            org.OrgName = itemVal;
                                            break;
                                        case "Address1":
                                            org.Address1 = itemVal;
                                            break;
                                        case "Address2":
                                            org.Address2 = itemVal;
                                            break;
                                        case "City":
                                            org.City = itemVal;
                                            break;
                                        case "State":
                                            org.State = itemVal;
                                            break;
                                        case "Zip":
                                            org.Zip = itemVal;
                                            break;
                                        case "Phone":
                                            org.Phone = itemVal;
                                            break;
                                        case "Fax":
                                            org.Fax = itemVal;
                                            break;
                                        case "County":
                                            org.County = itemVal;
                                            break;
                                        case "Director":
                                            org.Director = itemVal;
                                            break;
                                        case "Email":
                                            org.Email = itemVal;
                                            break;
                                    }
                                }

                                rdr.Close();

                                // The Organization object has no IsNew flag set here, unlike the
                                // other loaders. Only IsChanged is reset.
                                org.IsChanged = false;

                            }

                        }

                    }
                    catch (SqlException ex)
                    {
                        org = null;
                        AppendLog("Error retrieving organization data: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        org = null;
                        AppendLog("Error retrieving organization data: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }

                }

            }

            return org;
        }

        /// <summary>
        /// Maps the single row returned for an abuser alert. The result is null when there is no
        /// such alert or when an error occurs.
        /// </summary>
        public AbuserAlert GetAbuserAlert(int alertID, string connectString)
        {
            AbuserAlert alert = new AbuserAlert();

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetAbuserAlert";

                    cmd.Parameters.AddWithValue("@AlertID", alertID);

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if ((rdr == null) || (!rdr.HasRows))
                            {
                                alert = null;
                            }
                            else
                            {
                                // Only the first row is read. Every column except Image is cast
                                // directly and must be non-NULL.
                                rdr.Read();

                                alert.AlertID = alertID;
                                alert.ParticipantID = (int) rdr["ParticipantID"];
                                alert.FirstName = (string) rdr["FirstName"];
                                alert.LastName = (string) rdr["LastName"];
                                alert.MI = (string) rdr["MI"];
                                // AbuserRelationshipID and EthnicityID are kept as raw int IDs
                                // rather than being converted to enums.
                                alert.AbuserRelationshipID = (int)rdr["AbuserRelationshipID"];
                                alert.Address = (string) rdr["Address"];
                                alert.City = (string) rdr["City"];
                                alert.State = (string) rdr["State"];
                                alert.Zip = (string) rdr["Zip"];
                                alert.Sex = (string) rdr["Sex"];
                                alert.Height = (string) rdr["Height"];
                                alert.Weight = (string) rdr["Weight"];
                                alert.EyeColor = (string) rdr["EyeColor"];
                                alert.FacialHair = (string) rdr["FacialHair"];
                                alert.HairColor = (string) rdr["HairColor"];
                                alert.HairLength = (string) rdr["HairLength"];
                                alert.SkinTone = (string) rdr["SkinTone"];
                                alert.Marks = (string) rdr["Marks"];
                                alert.EthnicityID = (int)rdr["EthnicityID"];
                                alert.Vehicle = (string) rdr["Vehicle"];
                                alert.VehicleLicense = (string) rdr["VehicleLicense"];
                                alert.VehicleColor = (string) rdr["VehicleColor"];
                                alert.IsArmed = (bool) rdr["IsArmed"];
                                // Image is a binary column that may be NULL. A NULL becomes a null
                                // byte array, so callers must check Image before using it.
                                alert.Image = rdr["Image"] == DBNull.Value ? null : (byte[]) rdr["Image"];
                                alert.CreatedDate = (DateTime) rdr["CreatedDate"];
                                alert.CreatedBy = (string) rdr["CreatedBy"];
                                alert.ModifiedDate = (DateTime) rdr["ModifiedDate"];
                                alert.ModifiedBy = (string) rdr["ModifiedBy"];
                                alert.IsChanged = false;
                                alert.IsNew = false;
                            }

                            rdr.Close();

                        }
                    }
                    catch (SqlException ex)
                    {
                        alert = null;
                        AppendLog("Error retrieving abuser alert: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        alert = null;
                        AppendLog("Error retrieving abuser alert: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return alert;
        }

        /// <summary>
        /// Maps the single row returned for a shelter. ShelterID is taken from the argument. The
        /// result is null when there is no such shelter or when an error occurs.
        /// </summary>
        public Shelter GetShelter(int shelterID, string connectString)
        {
            Shelter shelter = new Shelter {ShelterID = shelterID};

            using (var connection = new SqlConnection(serverInfo + Credentials(connectString)))
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "proc_GetShelter";

                    cmd.Parameters.AddWithValue("@ShelterID", shelterID);

                    try
                    {
                        connection.Open();

                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if ((rdr == null) || (!rdr.HasRows))
                            {
                                shelter = null;
                            }
                            else
                            {
                                rdr.Read();

                                // The columns are all cast directly and must be non-NULL.
                                // Residential, NonResidential and Hotline are independent bools,
                                // so a shelter can have any combination of them set.
                                shelter.CampusID = (int) rdr["CampusID"];
                                shelter.ShelterName = (string) rdr["ShelterName"];
                                shelter.IsLicensed = (bool) rdr["IsLicensed"];
                                shelter.IsCurrent = (bool) rdr["IsCurrent"];
                                shelter.ShelterTypeID = (int)rdr["ShelterTypeID"];
                                shelter.Residential = (bool) rdr["Residential"];
                                shelter.NonResidential = (bool) rdr["NonResidential"];
                                shelter.Hotline = (bool) rdr["Hotline"];
                                shelter.CreatedBy = (string) rdr["CreatedBy"];
                                shelter.CreatedDate = (DateTime) rdr["CreatedDate"];
                                shelter.ModifiedBy = (string) rdr["ModifiedBy"];
                                shelter.ModifiedDate = (DateTime) rdr["ModifiedDate"];
                                shelter.IsChanged = false;
                                shelter.IsNew = false;
                            }

                            rdr.Close();

                        }
                    }
                    catch (SqlException ex)
                    {
                        shelter = null;
                        AppendLog("Error retrieving shelter: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        shelter = null; 
                        AppendLog("Error retrieving shelter: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return shelter;
        }
    }
}
