using System;
using System.Collections.Generic;
using System.ServiceModel;
using SessionDictionary = System.Collections.Generic.Dictionary<string, RaltaZo.Shared.ClientSession>;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using Shared = RaltaZo.Shared;
#if! Standalone
using System.Data.SqlClient;
#endif

namespace RaltaZo.Server {
    internal partial class DataManager: Shared.IDataManager {

        /// <summary>
        /// Saves an updated/new room/bed assignment.
        /// </summary>
        /// <param name="currentAssignment">Current assignment.  Is Nothing if new assignment.</param>
        /// <param name="newAssignment">New assignment if current assignment is being changed.  Is Nothing if same.</param>
        /// <param name="saveArg"></param>
        /// <returns></returns>
        public Shared.SaveResult SaveRoomBedAssignments(
                Shared.RoomBedAssignment currentAssignment,
                Shared.RoomBedAssignment newAssignment,
                Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            try {
                using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
                using(SqlCommand command = connection.CreateCommand()) {
                    SqlParameter
                        roomIDparam = null,
                        dateAssignedParam = null,
                        dateMovedParam = null,
                        getDateParam = null,
                        rbaParam = null;
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    roomIDparam = command.Parameters.Add("@RoomID", System.Data.SqlDbType.Int);
                    dateAssignedParam = command.Parameters.Add("@DateAssigned", System.Data.SqlDbType.SmallDateTime);
                    dateMovedParam = command.Parameters.Add("@DateMoved", System.Data.SqlDbType.SmallDateTime);
                    getDateParam = command.Parameters.Add("@GetDate", System.Data.SqlDbType.SmallDateTime);
                    rbaParam = command.Parameters.Add("@RoomBedAssignmentID", System.Data.SqlDbType.Int);
                    command.Parameters.AddWithValue("@BedID", (newAssignment ?? currentAssignment).BedID);
                    command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    getDateParam.Direction = System.Data.ParameterDirection.Output;
                    if(currentAssignment != null) {
                        command.CommandText = "proc_UpdateRoomBedAssignment";
                        roomIDparam.Value = currentAssignment.RoomID;
                        dateAssignedParam.Value = currentAssignment.DateAssigned;
                        if(currentAssignment.DateMoved.HasValue) {
                            dateMovedParam.Value = currentAssignment.DateMoved;
                        } else {
                            dateMovedParam.Value = DBNull.Value;
                        }
                        rbaParam.Value = currentAssignment.RoomBedAssignmentID;
                    }
                    SqlTransaction trans = null;
                    try {
                        connection.Open();
                        trans = connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
                        command.Transaction = trans;
                        if(currentAssignment != null) {
                            command.ExecuteNonQuery();
                        }
                        if(newAssignment != null) {
                            command.CommandText = "proc_InsertRoomBedAssignment";
                            roomIDparam.Value = newAssignment.RoomID;
                            dateAssignedParam.Value = newAssignment.DateAssigned;
                            if(newAssignment.DateMoved.HasValue) {
                                dateMovedParam.Value = newAssignment.DateMoved;
                            } else {
                                dateMovedParam.Value = DBNull.Value;
                            }
                            rbaParam.Direction = System.Data.ParameterDirection.Output;
                            command.ExecuteNonQuery();
                            result.ID = (int)rbaParam.Value;
                            result.ModifiedDate = (DateTime)getDateParam.Value;
                        }
                        trans.Commit();
                        result.OK = true;
                    } catch(SqlException sqlEx) {
                        if(trans != null) trans.Rollback();
                        result.Message = "Error saving room/bed assignment." + Environment.NewLine + sqlEx.Message;
                        result.OK = false;
                    } catch(Exception ex) {
                        if(trans != null) trans.Rollback();
                        result.Message = "Error saving room/bed assignment." + Environment.NewLine + ex.Message;
                        result.OK = false;
                    } finally {
                        connection.Close();
                    }
                }
            } catch(Exception ex) {
                result.OK = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Saves a program
        /// </summary>
        /// <param name="program">the program to save</param>
        /// <param name="saveArg"></param>
        /// <returns>SaveResult and updated program lookup for caching</returns>
        public Tuple<Shared.SaveResult, Dictionary<string, int>> SaveProgram(
                Shared.Program program,
                Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            Dictionary<string, int> programLookup = new Dictionary<string, int>();
            bool isNew = program.IsNew;
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter programIDParam = command.Parameters.Add("@ProgramID", System.Data.SqlDbType.Int);
                if(isNew) {
                    command.CommandText = "proc_InsertProgram";
                    programIDParam.Direction = System.Data.ParameterDirection.Output;
                } else {
                    command.CommandText = "proc_UpdateProgram";
                    programIDParam.Value = program.ProgramID;
                }
                command.Parameters.AddWithValue("@Program", program.ProgramName);
                command.Parameters.AddWithValue("@IsCurrent", program.IsCurrent);
                command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter getDateParam = command.Parameters.Add("@GetDate", System.Data.SqlDbType.DateTime);
                getDateParam.Direction = System.Data.ParameterDirection.Output;
                SqlTransaction trans = null;
                try {
                    connection.Open();
                    trans = connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
                    command.Transaction = trans;
                    command.ExecuteNonQuery();
                    if(isNew) {
                        program.ProgramID = (int)programIDParam.Value;
                    }
                    result.ModifiedDate = (DateTime)getDateParam.Value;
                    result.ID = program.ProgramID;
                    if(program.ProgramServices != null && program.ProgramServices.Count > 0) {
                        command.Parameters.Clear();
                        command.CommandText = "proc_InsertProgramService";
                        programIDParam = command.Parameters.Add("@ProgramID", System.Data.SqlDbType.Int);
                        programIDParam.Value = program.ProgramID;
                        SqlParameter rsParam = command.Parameters.Add("@ServiceID", System.Data.SqlDbType.Int);
                        foreach(int rsid in program.ProgramServices) {
                            rsParam.Value = rsid;
                            command.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                    trans = null;       // committed: a failed lookup refresh has nothing to roll back
                    result.OK = true;
                    programLookup = Lookups.FillProgramLookup(connection);
                } catch(SqlException sqlEx) {
                    if(trans != null) trans.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save program." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    if(trans != null) trans.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save program." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return new Tuple<Shared.SaveResult, Dictionary<string, int>>(result, programLookup);
        }

        /// <summary>
        /// Saves a focus
        /// </summary>
        /// <param name="focus">the focus to save</param>
        /// <param name="saveArg"></param>
        /// <returns>SaveResult</returns>
        public Shared.SaveResult SaveFocus(
                Shared.Focus focus,
                Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            bool isNew = focus.IsNew;
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter focusIDParam = command.Parameters.Add("@FocusID", System.Data.SqlDbType.Int);
                if(isNew) {
                    command.CommandText = "proc_InsertFocus";
                    focusIDParam.Direction = System.Data.ParameterDirection.Output;
                } else {
                    command.CommandText = "proc_UpdateFocus";
                    focusIDParam.Value = focus.FocusID;
                }
                command.Parameters.AddWithValue("@Focus", focus.FocusName);
                command.Parameters.AddWithValue("@IsCurrent", focus.IsCurrent);
                command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter getDateParam = command.Parameters.Add("@GetDate", System.Data.SqlDbType.DateTime);
                getDateParam.Direction = System.Data.ParameterDirection.Output;
                SqlTransaction trans = null;
                try {
                    connection.Open();
                    trans = connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
                    command.Transaction = trans;
                    command.ExecuteNonQuery();
                    if(isNew) {
                        focus.FocusID = (int)focusIDParam.Value;
                    }
                    result.ModifiedDate = (DateTime)getDateParam.Value;
                    result.ID = focus.FocusID;
                    if(focus.ServiceFocus != null && focus.ServiceFocus.Count > 0) {
                        command.Parameters.Clear();
                        command.CommandText = "proc_InsertFocusService";
                        focusIDParam = command.Parameters.AddWithValue("@FocusID", focus.FocusID);
                        SqlParameter rsParam = command.Parameters.Add("@ServiceID", System.Data.SqlDbType.Int);
                        foreach(int rsid in focus.ServiceFocus) {
                            rsParam.Value = rsid;
                            command.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                    result.OK = true;
                } catch(SqlException sqlEx) {
                    if(trans != null) trans.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save focus." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    if(trans != null) trans.Rollback();
                    result.OK = false;
                    result.Message = "Unable to save focus." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Saves a service
        /// </summary>
        /// <param name="service">the service to save</param>
        /// <param name="saveArg"></param>
        /// <returns>Savve result and service lookup for caching.</returns>
        public Tuple<Shared.SaveResult, Dictionary<string, int>> SaveService(
                Shared.Service service,
                Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            Dictionary<string, int> serviceLookup = new Dictionary<string, int>();
            bool isNew = service.IsNew;
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "proc_SaveService";
                SqlParameter serviceIDparam = command.Parameters.AddWithValue("@ServiceID", service.ServiceID);
                serviceIDparam.Direction = System.Data.ParameterDirection.InputOutput;
                command.Parameters.AddWithValue("@IsNew", service.IsNew);
                command.Parameters.AddWithValue("@ServiceName", service.ServiceName);
                command.Parameters.AddWithValue("@IsGroup", service.IsGroup);
                command.Parameters.AddWithValue("@IsFamily", service.IsFamily);
                command.Parameters.AddWithValue("@ByPhone", service.ByPhone);
                command.Parameters.AddWithValue("@InPerson", service.InPerson);
                if(!service.DiscontinuedDate.HasValue) {
                    command.Parameters.AddWithValue("@DiscontinuedDate", DBNull.Value);
                } else {
                    command.Parameters.AddWithValue("@DiscontinuedDate", service.DiscontinuedDate);
                }
                command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter getDateParam = command.Parameters.Add("@GetDate", System.Data.SqlDbType.DateTime);
                getDateParam.Direction = System.Data.ParameterDirection.Output;
                try {
                    connection.Open();
                    command.ExecuteNonQuery();
                    if(isNew) {
                        result.ID = (int)serviceIDparam.Value;
                    }
                    result.ModifiedDate = (DateTime)getDateParam.Value;
                    result.OK = true;
                    serviceLookup = Lookups.FillServiceLookup(connection);
                } catch(SqlException sqlEx) {
                    result.OK = false;
                    result.Message = "Unable to save service." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to save service." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return new Tuple<Shared.SaveResult, Dictionary<string, int>>(result, serviceLookup);
        }

        public Shared.SaveResult SaveServiceMap(int serviceFocusID, int grantorServiceID, int grantorID, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "proc_MapService";
                command.Parameters.AddWithValue("@ServiceFocusID", serviceFocusID);
                command.Parameters.AddWithValue("@GrantorServiceID", grantorServiceID);
                command.Parameters.AddWithValue("@GrantorID", grantorID);
                command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter newMapParam = command.Parameters.Add("@NewMap", System.Data.SqlDbType.Bit);
                newMapParam.Direction = System.Data.ParameterDirection.Output;
                try {
                    connection.Open();
                    command.ExecuteScalar();
                    if(!(bool)newMapParam.Value) {
                        result.Message = ("This shelter service is already mapped to a grantor service.");
                        result.OK = false;
                    }
                } catch(SqlException sqlEx) {
                    result.OK = false;
                    result.Message = "Unable to map service." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to map service." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return result;
        }

        public Shared.SaveResult SaveServiceUnmap(int serviceFocusID, int grantorID, string connectString) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(connectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "proc_UnmapService";
                command.Parameters.AddWithValue("@ServiceFocusID", serviceFocusID);
                command.Parameters.AddWithValue("@GrantorID", grantorID);
                try {
                    connection.Open();
                    command.ExecuteNonQuery();
                } catch(SqlException sqlEx) {
                    result.OK = false;
                    result.Message = "Unable to unmap service." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to unmap service." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return result;
        }

        public Shared.SaveResult LinkIntakeToCall(int callID, int intakeID, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "proc_LinkIntakeToCall";
                command.Parameters.AddWithValue("@IntakeID", intakeID);
                command.Parameters.AddWithValue("@CallID", callID);
                command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                SqlParameter getDateParam = command.Parameters.Add("@GetDate", System.Data.SqlDbType.DateTime);
                getDateParam.Direction = System.Data.ParameterDirection.Output;
                try {
                    connection.Open();
                    command.ExecuteNonQuery();
                    result.ModifiedDate = (DateTime)getDateParam.Value;
                } catch(SqlException sqlEx) {
                    result.OK = false;
                    result.Message = "Unable to link intake to call." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    result.OK = false;
                    result.Message = "Unable to link intake to call." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return result;
        }
        
        public Shared.SaveResult SaveNewIntake(Shared.Intake intake,
                List<Shared.BedAssignment> bedAssignments, Shared.SaveArg saveArg) {
            Shared.SaveResult result = new Shared.SaveResult(true);
            using(SqlConnection connection = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            using(SqlCommand command = connection.CreateCommand()) {
                SqlTransaction trans = null;
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "proc_SaveNewIntake";
                command.Parameters.AddWithValue("@ShelterID", intake.ShelterID);
                command.Parameters.AddWithValue("@IntakeTypeID", intake.IntakeTypeID);
                command.Parameters.AddWithValue("@EntryDate", intake.EntryDate);
                command.Parameters.AddWithValue("@ParticipantID", intake.ParticipantID);
                command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                command.Parameters.Add("@GetDate", System.Data.SqlDbType.DateTime).Direction =
                        System.Data.ParameterDirection.Output;
                SqlParameter intakeIDparam = command.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                intakeIDparam.Direction = System.Data.ParameterDirection.InputOutput;
                try {
                    connection.Open();
                    trans = connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
                    command.Transaction = trans;
                    command.ExecuteNonQuery();
                    if(intake.IntakeID == 0) {
                        intake.IntakeID = (int)intakeIDparam.Value;
                    }
                    result.ID = intake.IntakeID;
                    var childIntakeIDs = new Dictionary<int, int>(); //save for use with room/bed assignments
                    if(intake.ChildIntakes.Count > 0) {
                        command.Parameters.Clear();
                        command.CommandText = "proc_SaveNewChildIntake";
                        SqlParameter childIDparam = command.Parameters.Add("@ChildID", System.Data.SqlDbType.Int);
                        command.Parameters.AddWithValue("@IntakeID", intake.IntakeID);
                        command.Parameters.AddWithValue("@EntryDate", intake.EntryDate);
                        command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                        SqlParameter childIntakeIDparam = command.Parameters.Add("@ChildIntakeID", 
                                System.Data.SqlDbType.Int);
                        childIntakeIDparam.Direction = System.Data.ParameterDirection.Output;
                        foreach(Shared.ChildIntake ci in intake.ChildIntakes) {
                            childIDparam.Value = ci.ChildID;
                            command.ExecuteNonQuery();
                            childIntakeIDs.Add(ci.ChildID, (int)childIntakeIDparam.Value);
                        }
                    }
                    if(bedAssignments.Count > 0) {
                        command.Parameters.Clear();
                        command.CommandText = "proc_InsertIntakeBed";
                        intakeIDparam = command.Parameters.Add("@IntakeID", System.Data.SqlDbType.Int);
                        SqlParameter ctIDparam = command.Parameters.Add("@ClientTypeID", System.Data.SqlDbType.Int);
                        SqlParameter bedIDparam = command.Parameters.Add("@BedID", System.Data.SqlDbType.Int);
                        SqlParameter dateInParam = command.Parameters.Add("@DateIn", System.Data.SqlDbType.SmallDateTime);
                        command.Parameters.AddWithValue("@DateOut", DBNull.Value);
                        command.Parameters.AddWithValue("@UserName", saveArg.UserName);
                        foreach(var ba in bedAssignments) {
                            ctIDparam.Value = ba.ClientTypeID;
                            bedIDparam.Value = ba.BedID;
                            dateInParam.Value = intake.EntryDate;
                            if(ba.ClientTypeID == (int)Enums.ClientType.Participant) {
                                intakeIDparam.Value = intake.IntakeID;
                            } else {
                                intakeIDparam.Value = childIntakeIDs[ba.ClientID];
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                } catch(SqlException sqlEx) {
                    if(trans != null) trans.Rollback();
                    result.OK = false;
                    result.Message = "Error saving intake record." + Environment.NewLine + sqlEx.Message;
                } catch(Exception ex) {
                    if(trans != null) trans.Rollback();
                    result.OK = false;
                    result.Message = "Error saving intake record." + Environment.NewLine + ex.Message;
                } finally {
                    connection.Close();
                }
            }
            return result;
        }

    }
}
