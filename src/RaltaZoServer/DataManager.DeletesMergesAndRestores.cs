/*
 * Removes, merges and restores server-side records through SQL Server stored procedures, and also
 * supplies the lookup lists and startup data that go with them. Each public method builds its own
 * SqlConnection by joining serverInfo with the result of Credentials. It then sets up a
 * stored-procedure command, opens the connection inside a try block and closes it in finally, so
 * no connection is kept between calls. Errors raised while a command runs are caught. The write
 * methods report them through OK and Message on a MethodResult or SaveResult, and
 * GetOtherMergeCategories logs them and returns null. Merges, client-session deletes, eradications
 * and restores run inside a Serializable transaction that is rolled back on any caught exception.
 * DeleteRecord, DeleteIntakeCall and EradicateBedAssignment run their single command without one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using System.Collections.Generic;
using RaltaZo.Shared;
using RaltaZo.Shared.Enums;

namespace RaltaZo.Server
{
    partial class DataManager : IDataManager
    {
        #region Public Methods

        public MethodResult DeleteRecord(RecordType recordType, int objectID, SaveArg saveArg)
        {
            MethodResult retVal = new MethodResult(true);
            SqlCommand cmd;
            // saveArg.ConnectString is read before the try block, so saveArg must be non-null. An
            // exception thrown here or in Credentials reaches the caller instead of becoming a
            // failed result.
            SqlConnection con = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString));

            using (cmd = con.CreateCommand())
            {
                // With StoredProcedure, CommandText is treated as a procedure name only, and
                // values travel as named parameters, not as SQL text.
                cmd.CommandType = CommandType.StoredProcedure;

                // strParam carries the parameter name the chosen procedure expects. Names repeat
                // across types: ServiceSession and TrainingSession both send @SessionID, and Alias
                // and ChildAlias both send @AliasID. Only the procedure name tells those pairs
                // apart.
                string strParam = "";
                switch (recordType)
                {
                    case RecordType.Abuser:
                        cmd.CommandText = "proc_DeleteAbuser";
                        strParam = "@AbuserID";
                        break;
                    case RecordType.AbuserIntake:
                        cmd.CommandText = "proc_DeleteAbuserIntake";
                        strParam = "@AbuserIntakeID";
                        break;
                    case RecordType.Call:
                        cmd.CommandText = "proc_DeleteCall";
                        strParam = "@CallID";
                        break;
                    case RecordType.Child:
                        cmd.CommandText = "proc_DeleteChild";
                        strParam = "@ChildID";
                        break;
                    case RecordType.ChildIntake:
                        cmd.CommandText = "proc_DeleteChildIntake";
                        strParam = "@ChildIntakeID";
                        break;
                    case RecordType.EmergencyContact:
                        cmd.CommandText = "proc_DeleteEmerContact";
                        strParam = "@EmerContactID";
                        break;
                    case RecordType.Focus:
                        cmd.CommandText = "proc_DeleteFocus";
                        strParam = "@FocusID";
                        break;
                    case RecordType.Grant:
                        cmd.CommandText = "proc_DeleteGrant";
                        strParam = "@GrantID";
                        break;
                    // Intake maps to the participant-intake procedure, while AbuserIntake and
                    // ChildIntake have their own procedures above.
                    case RecordType.Intake:
                        cmd.CommandText = "proc_DeleteParticipantIntake";
                        strParam = "@IntakeID";
                        break;
                    // Both the procedure name and the parameter name here are shortened forms of
                    // the enum member name, so neither could be built from recordType.ToString().
                    case RecordType.InformationRelease:
                        cmd.CommandText = "proc_DeleteInfoRelease";
                        strParam = "@ReleaseID";
                        break;
                    case RecordType.Questionnaire:
                        cmd.CommandText = "proc_DeleteQuestionnaire";
                        strParam = "@QuestionnaireID";
                        break;
                    case RecordType.Participant:
                        cmd.CommandText = "proc_DeleteParticipant";
                        strParam = "@ParticipantID";
                        break;
                    case RecordType.Note:
                        cmd.CommandText = "proc_DeleteNote";
                        strParam = "@NoteID";
                        break;
                    case RecordType.Question:
                        cmd.CommandText = "proc_DeleteQuestion";
                        strParam = "@QuestionID";
                        break;
                    case RecordType.Referral:
                        cmd.CommandText = "proc_DeleteReferral";
                        strParam = "@ReferralID";
                        break;
                    case RecordType.ServiceSession:
                        cmd.CommandText = "proc_DeleteServiceSession";
                        strParam = "@SessionID";
                        break;
                    case RecordType.Shelter:
                        cmd.CommandText = "proc_DeleteShelter";
                        strParam = "@ShelterID";
                        break;
                    case RecordType.StaffMember:
                        cmd.CommandText = "proc_DeleteStaffMember";
                        strParam = "@StaffID";
                        break;
                    case RecordType.Survey:
                        cmd.CommandText = "proc_DeleteSurvey";
                        strParam = "@SurveyID";
                        break;
                    case RecordType.AbuserAlert:
                        cmd.CommandText = "proc_DeleteAbuserAlert";
                        strParam = "@AlertID";
                        break;
                    case RecordType.Presentation:
                        cmd.CommandText = "proc_DeletePresentation";
                        strParam = "@PresentationID";
                        break;
                    case RecordType.Credential:
                        cmd.CommandText = "proc_DeleteCredential";
                        strParam = "@CredentialID";
                        break;
                    case RecordType.TrainingSession:
                        cmd.CommandText = "proc_DeleteTrainingSession";
                        strParam = "@SessionID";
                        break;
                    case RecordType.VolunteerActivity:
                        cmd.CommandText = "proc_DeleteVolunteerActivity";
                        strParam = "@ActivityID";
                        break;
                    case RecordType.Alias:
                        cmd.CommandText = "proc_DeleteAlias";
                        strParam = "@AliasID";
                        break;
                    case RecordType.ChildAlias:
                        cmd.CommandText = "proc_DeleteChildAlias";
                        strParam = "@AliasID";
                        break;
                    case RecordType.ReportNarrative:
                        cmd.CommandText = "proc_DeleteReportNarrative";
                        strParam = "@NarrativeID";
                        break;
                    case RecordType.Grantor:
                        cmd.CommandText = "proc_DeleteGrantor";
                        strParam = "@GrantorID";
                        break;
                    case RecordType.Phase:
                        cmd.CommandText = "proc_DeletePhase";
                        strParam = "@PhaseID";
                        break;
                    case RecordType.Assessment:
                        cmd.CommandText = "proc_DeleteAssessment";
                        strParam = "@AssessmentID";
                        break;
                    case RecordType.CommunityMember:
                        cmd.CommandText = "proc_DeleteCommunityMember";
                        strParam = "@MemberID";
                        break;
                    case RecordType.Task:
                        cmd.CommandText = "proc_DeleteTask";
                        strParam = "@TaskID";
                        break;
                    case RecordType.Intervention:
                        cmd.CommandText = "proc_DeleteIntervention";
                        strParam = "@InterventionID";
                        break;
                    case RecordType.ParticipantFile:
                        cmd.CommandText = "proc_DeleteParticipantFile";
                        strParam = "@FileID";
                        break;
                }

                // AddWithValue infers the SQL type from the CLR value, so objectID goes as an int
                // and the user name as a string. The same @UserName is added whichever delete
                // procedure was chosen.
                cmd.Parameters.AddWithValue(strParam, objectID);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                try
                {
                    // Open sits inside the try, so a failed connection is reported through retVal
                    // the same way as an error raised by the procedure.
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException se)
                {
                    // The SqlException branch and the general branch build the same message. They
                    // differ only in the exception type they catch.
                    retVal.OK = false;
                    retVal.Message = "Error deleting record." + Environment.NewLine + se.Message;
                }
                catch (Exception ex)
                {
                    retVal.OK = false;
                    retVal.Message = "Error deleting record." + Environment.NewLine + ex.Message;
                }
                finally
                {
                    // Close runs whether or not execution succeeded. Closing a SqlConnection that
                    // never opened does nothing, so this also covers an Open that threw.
                    con.Close();
                }
            }
       
            return retVal;
        }

        public MethodResult DeleteClientSession(int sessionID, int clientID, ClientType clientType, SaveArg saveArg)
        {
            MethodResult retVal = new MethodResult(true);
            SqlConnection con = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString));
            // trans stays null until BeginTransaction succeeds. The catch blocks use ?. so that a
            // failure in Open or BeginTransaction skips the rollback instead of raising a
            // NullReferenceException inside the handler.
            SqlTransaction trans = null;

            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_DeleteClientSession";
                cmd.Parameters.AddWithValue("@SessionID", sessionID);
                cmd.Parameters.AddWithValue("@ClientID", clientID);
                cmd.Parameters.AddWithValue("@ClientTypeID", (int)clientType);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                try
                {
                    con.Open();
                    // Serializable isolation keeps range locks until commit, so other transactions
                    // cannot insert into or change the ranges the procedure reads while it runs.
                    trans = con.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = trans;
                    cmd.ExecuteNonQuery();
                    // Commit is reached only when the procedure returned without throwing. An
                    // exception before this line leaves the work to the rollback in the catch
                    // blocks.
                    trans.Commit();
                    retVal.OK = true;
                }
                catch (SqlException se)
                {
                    trans?.Rollback();
                    retVal.Message = "Error deleting record." + Environment.NewLine + se.Message;
                    retVal.OK = false;
                }
                catch (Exception ex)
                {
                    trans?.Rollback();
                    retVal.Message = "Error deleting record." + Environment.NewLine + ex.Message;
                    retVal.OK = false;
                }
                finally
                {
                    con.Close();
                }

                // By this point the transaction has either committed or been rolled back, so
                // disposing it only releases the object after the connection has closed.
                trans?.Dispose();
            }
            return retVal;
        }

        public MethodResult DeleteIntakeCall(int intakeID, int callID, string connectString)
        {

            MethodResult retVal = new MethodResult(true);
            SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString));

            try
            {
                // Here the command is created inside the try, so an exception while creating or
                // configuring it is also turned into a failed result.
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "proc_DeleteIntakeCall";
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@IntakeID", intakeID);
                    cmd.Parameters.AddWithValue("@CallID", callID);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlException se)
            {
                retVal.Message = se.Message;
                retVal.OK = false;
            }
            catch (Exception ex)
            {
                retVal.Message = ex.Message;
                retVal.OK = false;
            }
            finally
            {
                con.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Loads seven lookup lists in one round trip and returns them keyed by category name, each
        /// mapping a display name to its integer ID. The procedure's result sets are consumed in
        /// this fixed order: campuses, credentials, release types, release entities, focuses, good
        /// types and law agencies. Each set has the ID in column 0 and the name in column 1. Any
        /// error yields null, never a partial result.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> GetOtherMergeCategories(string connectString)
        {

            // additionalCategories also serves as the error flag. The catch blocks set it to null,
            // and the check after the using block then returns null before any inner dictionary is
            // attached.
            Dictionary<string, Dictionary<string, int>> additionalCategories = new Dictionary<string, Dictionary<string, int>>();
            Dictionary<string, int> credentials = new Dictionary<string, int>();
            Dictionary<string, int> releases = new Dictionary<string, int>();
            Dictionary<string, int> campuses = new Dictionary<string, int>();
            Dictionary<string, int> entities = new Dictionary<string, int>();
            Dictionary<string, int> focuses = new Dictionary<string, int>();
            Dictionary<string, int> goodTypes = new Dictionary<string, int>();
            Dictionary<string, int> lawAgencies = new Dictionary<string, int>();
            SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString));

            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_GetOtherMergeCategories";

                try
                {
                    con.Open();
                    // The reader moves forward only, and each NextResult advances to the next
                    // result set. Moving a block or dropping a NextResult would put every later
                    // list under the wrong category.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Names become dictionary keys, so a repeated name gets '+' appended until
                        // it no longer collides. Three rows named North become North, North+ and
                        // North++, each keeping its own ID. A NULL in either column makes the
                        // typed getter throw, which fails the whole call.
                        string s = reader.GetString(1);
                        while (campuses.ContainsKey(s)) s += "+";
                        campuses.Add(s, reader.GetInt32(0));
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        // Each list is de-duplicated on its own, so the same name can appear
                        // without a suffix in two different lists.
                        string s = reader.GetString(1);
                        while (credentials.ContainsKey(s)) s += "+";
                        credentials.Add(s, reader.GetInt32(0));
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        string s = reader.GetString(1);
                        while (releases.ContainsKey(s)) s += "+";
                        releases.Add(s, reader.GetInt32(0));
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        string s = reader.GetString(1);
                        while (entities.ContainsKey(s)) s += "+";
                        entities.Add(s, reader.GetInt32(0));
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        string s = reader.GetString(1);
                        while (focuses.ContainsKey(s)) s += "+";
                        focuses.Add(s, reader.GetInt32(0));
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        string s = reader.GetString(1);
                        while (goodTypes.ContainsKey(s)) s += "+";
                        goodTypes.Add(s, reader.GetInt32(0));
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        string s = reader.GetString(1);
                        while (lawAgencies.ContainsKey(s)) s += "+";
                        lawAgencies.Add(s, reader.GetInt32(0));
                    }

                    reader.Close();
                }
                catch (SqlException se)
                {
                    additionalCategories = null;
                    // The message goes only to AppendLog because this method returns a bare
                    // dictionary with no error field; the caller sees nothing but null.
                    AppendLog("Error retrieving additional categories: " + se.Message);
                }
                catch (Exception ex)
                {
                    additionalCategories = null;
                    AppendLog("Error retrieving additional categories: " + ex.Message);
                }
                finally
                {
                    con.Close();
                }
            }
            if (additionalCategories == null)
                return null;

            // Code that reads the result must use these exact key strings. They are plural forms
            // and differ from the singular category names that MergeCategory accepts.
            additionalCategories.Add("Credentials", credentials);
            additionalCategories.Add("ReleaseTypes", releases);
            additionalCategories.Add("Campuses", campuses);
            additionalCategories.Add("ReleaseEntities", entities);
            additionalCategories.Add("Focuses", focuses);
            additionalCategories.Add("GoodTypes", goodTypes);
            additionalCategories.Add("LawAgencies", lawAgencies);

            return additionalCategories;
        }

        public SaveResult MergeCategory(string dictionary, int sourceID, int targetID, string connectString)
        {
            SaveResult retval = new SaveResult(true);
            string proc;

            switch (dictionary)
            {
                case "AbuserRelationship": proc = "proc_MergeAbuserRelationship"; break;
                case "CallSubject": proc = "proc_MergeCallSubject"; break;
                case "Ethnicity": proc = "proc_MergeEthnicity"; break;
                case "ExitDestination": proc = "proc_MergeExitDestination"; break;
                case "ExitHousing": proc = "proc_MergeExitHousing"; break;
                case "ExitReason": proc = "proc_MergeExitReason"; break;
                case "HotlineReferral": proc = "proc_MergeHotlineReferral"; break;
                case "Language": proc = "proc_MergeLanguage"; break;
                case "Location": proc = "proc_MergeLocation"; break;
                case "PriorResidence": proc = "proc_MergePriorResidence"; break;
                case "Program": proc = "proc_MergeProgram"; break;
                case "TripPurpose": proc = "proc_MergeTripPurpose"; break;
                case "ReasonDenied": proc = "proc_MergeReasonDenied"; break;
                case "ReferralSource": proc = "proc_MergeReferralSource"; break;
                case "ReferralType": proc = "proc_MergeReferralType"; break;
                case "Religion": proc = "proc_MergeReligion"; break;
                case "Service": proc = "proc_MergeService"; break;
                case "Shelter": proc = "proc_MergeShelter"; break;
                case "Topic": proc = "proc_MergeTopic"; break;
                case "Tribe": proc = "proc_MergeTribe"; break;
                case "Vehicle": proc = "proc_MergeVehicle"; break;
                case "Campus": proc = "proc_MergeCampus"; break;
                case "Credential": proc = "proc_MergeCredential"; break;
                case "Facilitator": proc = "proc_MergeFacilitator"; break;
                case "ReleaseType": proc = "proc_MergeReleaseType"; break;
                // The key 'Entity' selects the release-entity procedure, so here the category key
                // and the procedure name do not share a stem.
                case "Entity": proc = "proc_MergeReleaseEntity"; break;
                case "Focus": proc = "proc_MergeFocus"; break;
                case "GoodType": proc = "proc_MergeGoodType"; break;
                case "ServiceLocation": proc = "proc_MergeServiceLocation"; break;
                case "LawAgency": proc = "proc_MergeLawAgency"; break;
                default:
                    proc = "";
                    retval.OK = false;
                    retval.Message = "Unknown category:  " + dictionary;
                    return retval;
            }

            SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString));
            SqlTransaction trans = null;

            // The return statement sits inside the using block, so the command is disposed as the
            // method exits, after finally has already closed the connection.
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = proc;
                cmd.Parameters.AddWithValue("@SourceID", sourceID);
                cmd.Parameters.AddWithValue("@TargetID", targetID);

                try
                {
                    con.Open();
                    trans = con.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = trans;
                    cmd.ExecuteNonQuery();
                    // Commit runs only after the procedure finishes without throwing; otherwise
                    // the catch blocks roll back whatever the procedure did.
                    trans.Commit();
                }
                catch (SqlException se)
                {
                    trans?.Rollback();
                    retval.OK = false;
                    retval.Message = "Unable to merge items." + Environment.NewLine + se.Message;
                }
                catch (Exception ex)
                {
                    trans?.Rollback();
                    retval.OK = false;
                    retval.Message = "Unable to merge items." + Environment.NewLine + ex.Message;
                }
                finally
                {
                    con.Close();
                }

                return retval;
            }
        }

        public MethodResult MergeChildren(int sourceChildID, int targetChildID, SaveArg saveArg)
        {
            MethodResult retVal = new MethodResult(true);
            SqlConnection con = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString));
            SqlTransaction trans = null;

            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_MergeChildren";
                cmd.Parameters.AddWithValue("@FromChildID", sourceChildID);
                cmd.Parameters.AddWithValue("@ToChildID", targetChildID);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                try
                {
                    con.Open();
                    trans = con.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = trans;
                    cmd.Transaction = trans;
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch (SqlException se)
                {
                    // A null trans means Open or BeginTransaction failed, so there is nothing to
                    // roll back.
                    trans?.Rollback();
                    retVal.Message = "Error merging children." + Environment.NewLine + se.Message;
                    retVal.OK = false;
                }
                catch (Exception ex)
                {
                    trans?.Rollback();
                    retVal.Message = "Error merging children." + Environment.NewLine + ex.Message;
                    retVal.OK = false;
                }
                finally
                {
                    con.Close();
                }

                trans?.Dispose();
            }
            return retVal;
        }

        public MethodResult MergeParticipants(int sourceParticipantID, int targetParticipantID, SaveArg saveArg)
        {
            MethodResult retVal = new MethodResult(true);
            SqlConnection con = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString));
            SqlTransaction trans = null;

            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_MergeParticipants";
                cmd.Parameters.AddWithValue("@FromParticipantID", sourceParticipantID);
                cmd.Parameters.AddWithValue("@ToParticipantID", targetParticipantID);
                cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

                try
                {
                    con.Open();
                    trans = con.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = trans;
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch (SqlException se)
                {
                    trans?.Rollback();
                    retVal.Message = "Error merging participants." + Environment.NewLine + se.Message;
                    retVal.OK = false;
                }
                catch (Exception ex)
                {
                    trans?.Rollback();
                    retVal.Message = "Error merging participants." + Environment.NewLine + ex.Message;
                    retVal.OK = false;
                }
                finally
                {
                    con.Close();
                }

                trans?.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Runs the record type's eradicate procedure once for each ID, all inside one Serializable
        /// transaction, and passes no user name. Only the types listed in the switch are accepted.
        /// Any other type, such as Focus or Task, returns OK false with an explanatory message
        /// without opening a connection.
        /// </summary>
        public MethodResult EradicateRecords(RecordType recordType, List<int> idValues, string connectString)
        {
            MethodResult retVal = new MethodResult(true);
            string proc = "proc_Eradicate" + recordType.ToString();

            switch (recordType) {
                case RecordType.Abuser:
                    proc = "proc_EradicateAbuser";
                    break;
                case RecordType.AbuserAlert:
                    proc = "proc_EradicateAbuserAlert";
                    break;
                case RecordType.AbuserIntake:
                    proc = "proc_EradicateAbuserIntake";
                    break;
                case RecordType.Alias:
                    proc = "proc_EradicateAlias";
                    break;
                case RecordType.Bed:
                    proc = "proc_EradicateBed";
                    break;
                case RecordType.Call:
                    proc = "proc_EradicateCall";
                    break;
                case RecordType.Campus:
                    proc = "proc_EradicateCampus";
                    break;
                case RecordType.Child:
                    proc = "proc_EradicateChild";
                    break;
                case RecordType.ChildAlias:
                    proc = "proc_EradicateChildAlias";
                    break;
                case RecordType.ChildIntake:
                    proc = "proc_EradicateChildIntake";
                    break;
                case RecordType.ClientSession:
                    proc = "proc_EradicateClientSession";
                    break;
                case RecordType.Credential:
                    proc = "proc_EradicateCredential";
                    break;
                case RecordType.EmergencyContact:
                    proc = "proc_EradicateEmergencyContact";
                    break;
                case RecordType.Grant:
                    proc = "proc_EradicateGrant";
                    break;
                case RecordType.Grantor:
                    proc = "proc_EradicateGrantor";
                    break;
                // InformationRelease maps to the shortened name proc_EradicateInfoRelease, which
                // differs from the enum member name.
                case RecordType.InformationRelease:
                    proc = "proc_EradicateInfoRelease";
                    break;
                case RecordType.Intake:
                    proc = "proc_EradicateIntake";
                    break;
                case RecordType.Note:
                    proc = "proc_EradicateNote";
                    break;
                case RecordType.Participant:
                    proc = "proc_EradicateParticipant";
                    break;
                case RecordType.Phase:
                    proc = "proc_EradicatePhase";
                    break;
                case RecordType.Presentation:
                    proc = "proc_EradicatePresentation";
                    break;
                case RecordType.Questionnaire:
                    proc = "proc_EradicateQuestionnaire";
                    break;
                case RecordType.Referral:
                    proc = "proc_EradicateReferral";
                    break;
                case RecordType.ReportNarrative:
                    proc = "proc_EradicateReportNarrative";
                    break;
                case RecordType.Room:
                    proc = "proc_EradicateRoom";
                    break;
                case RecordType.RoomBedAssignment:
                    proc = "proc_EradicateRoomBedAssignment";
                    break;
                case RecordType.ServiceSession:
                    proc = "proc_EradicateServiceSession";
                    break;
                case RecordType.Shelter:
                    proc = "proc_EradicateShelter";
                    break;
                case RecordType.StaffMember:
                    proc = "proc_EradicateStaffMember";
                    break;
                case RecordType.Survey:
                    proc = "proc_EradicateSurvey";
                    break;
                case RecordType.TrainingSession:
                    proc = "proc_EradicateTrainingSession";
                    break;
                case RecordType.VolunteerActivity:
                    proc = "proc_EradicateVolunteerActivity";
                    break;
                case RecordType.Assessment:
                    proc = "proc_EradicateAssessment";
                    break;
                case RecordType.CommunityMember:
                    proc = "proc_EradicateCommunityMember";
                    break;
                case RecordType.Intervention:
                    proc = "proc_EradicateIntervention";
                    break;
                // Returning here means a type with no entry above never reaches the database.
                default:
                    retVal.Message = "There is no 'Eradicate' procedure for this record type.";
                    retVal.OK = false;
                    return retVal;
            }

            SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString));
            using (SqlCommand cmd = con.CreateCommand())
            {
                // trans is declared before the try so the catch blocks can reach it, and it stays
                // null until BeginTransaction succeeds.
                SqlTransaction trans = null;

                try
                {
                    con.Open();
                    trans = con.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = trans;
                    cmd.CommandText = proc;
                    cmd.CommandType = CommandType.StoredProcedure;
                    // A single @ID parameter is created once and only its value is replaced on
                    // each pass, so the command runs again and again with the same parameter
                    // collection. With ids [12, 40, 7] the procedure runs three times in that
                    // order. If the call for 40 throws, the rollback also undoes the work done for
                    // 12.
                    SqlParameter param = cmd.Parameters.Add("@ID", SqlDbType.Int);
                    // An empty list executes nothing and commits an empty transaction, so the
                    // result is OK true. A null list throws inside the try, which rolls back and
                    // reports failure.
                    foreach (int value in idValues)
                    {
                        param.Value = value;
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
                catch (SqlException se)
                {
                    trans?.Rollback();
                    retVal.OK = false;
                    retVal.Message = "Unable to delete records." + Environment.NewLine + se.Message;
                }
                catch (Exception ex)
                {
                    trans?.Rollback();
                    retVal.OK = false;
                    retVal.Message = "Unable to delete records." + Environment.NewLine + ex.Message;
                }
                finally
                {
                    con.Close();
                }

                trans?.Dispose();
                return retVal;
            }
        }

        /// <summary>
        /// Runs proc_EradicateBedAssignment once, identifying the assignment by intake ID, client
        /// type ID and the date-in value instead of a single row ID. No explicit transaction is
        /// used. The client type arrives already as an int, not as a ClientType.
        /// </summary>
        public MethodResult EradicateBedAssignment(int intakeID, int clientTypeID, DateTime dateIn, string connectString)
        {
            MethodResult retVal = new MethodResult(true);
            SqlConnection con = new SqlConnection(serverInfo + Credentials(connectString));
            
            using (SqlCommand cmd = con.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "proc_EradicateBedAssignment";
                cmd.Parameters.AddWithValue("@IntakeID", intakeID);
                cmd.Parameters.AddWithValue("@ClientTypeID", clientTypeID);
                // AddWithValue with a DateTime produces a DateTime-typed parameter that carries
                // the time of day as well as the date.
                cmd.Parameters.AddWithValue("@DateIn", dateIn);

                try
                {
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException se)
                {
                    retVal.OK = false;
                    retVal.Message = "Error deleting bed assignment." + Environment.NewLine + se.Message;
                }
                catch (Exception ex)
                {
                    retVal.OK = false;
                    retVal.Message = "Error deleting bed assignment." + Environment.NewLine + ex.Message;
                }
                finally
                {
                    con.Close();
                }
            }
            return retVal;
        }

        public MethodResult RestoreRecords(RecordType recordType, bool restoreAll, List<int> idValues, SaveArg saveArg)
        {
            MethodResult result = new MethodResult(true);
            string proc = "proc_Restore" + recordType.ToString();
            SqlConnection con = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString));

            using (SqlCommand cmd = con.CreateCommand())
            {
                // trans sits outside the try so both catch blocks can roll it back. A null value
                // means the failure came before the transaction started.
                SqlTransaction trans = null;

                try
                {
                    con.Open();
                    trans = con.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Transaction = trans;
                    cmd.CommandText = proc;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    cmd.Parameters.AddWithValue("@RestoreAll", restoreAll);
                    // With ids [3, 9] and restoreAll false, the command runs twice, with @ID 3 and
                    // then 9. An error on 9 rolls back the restore of 3 as well, and the message
                    // starts with 'Unable to restore records.'.
                    SqlParameter param = cmd.Parameters.Add("@ID", SqlDbType.Int);
                    foreach (int value in idValues)
                    {
                        param.Value = value;
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
                catch (SqlException se)
                {
                    trans?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to restore records." + Environment.NewLine + se.Message;
                }
                catch (Exception ex)
                {
                    trans?.Rollback();
                    result.OK = false;
                    result.Message = "Unable to restore records." + Environment.NewLine + ex.Message;
                }
                finally
                {
                    con.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Delegates to the shared GetDataTable helper, passing the connection string, the table
        /// name TanfValues, the procedure and an error message string.
        /// </summary>
        public DataTable GetTANFvalues(string connectString)
        {
            return GetDataTable(connectString, "TanfValues", "proc_GetTANFvalues", "Error retrieving TANF values");
        }

        /// <summary>
        /// Delegates to GetDataSet, passing the four table names in this order together with the
        /// data set name DelinquentData, the procedure and an error message string.
        /// </summary>
        public DataSet GetDelinquentData(string connectString)
        {
            string[] tables = { "IntakeData", "ExtendedCrisis", "InactiveNonResidents", "UnlinkedCalls" };

            DataSet dataset = GetDataSet(connectString, tables, "DelinquentData", "proc_GetDelinquentData", "Error retrieving delinquent data");

            return dataset;
        }

        /// <summary>
        /// Builds the startup DataSet from the delinquent data plus a TanfValues table. The
        /// delinquent query runs first, and if it yields null the method returns null without
        /// querying TANF values. When the TANF query yields null, an empty table with that name is
        /// added instead, so any non-null result contains a table named TanfValues.
        /// </summary>
        public DataSet GetStartupData(string connectString)
        {
            DataSet ds = GetDelinquentData(connectString);
            if (ds == null)
                return null;

            DataTable tanfValues = GetTANFvalues(connectString);
            if (tanfValues == null)
                ds.Tables.Add(new DataTable("TanfValues"));
            else
                ds.Tables.Add(tanfValues);

            return ds;
        }
        #endregion

    }
}
