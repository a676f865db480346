/*
 * Declares the WCF service contract through which clients reach the data layer, with each method
 * marked [OperationContract] and grouped under comments that name the DataManager partial file
 * behind it. Every operation except GetLog, ClearLog and TestConnection picks its database through
 * either a bare connection string or a SaveArg. Most save operations take a SaveArg, while reads
 * and a few saves take the string. Reads return the Clients.cs data contracts and other shared
 * types, loose DataTable or DataSet results, or tuples that bundle several results into one round
 * trip. Writes return SaveResult or MethodResult, and every parameter and return type must be
 * serializable by WCF, as the [DataContract] classes in Clients.cs are.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using RaltaZo.Reporting;

namespace RaltaZo.Shared
{
    // the service contract RaltaZo clients call: every public DataManager operation
    [ServiceContract]
    public interface IDataManager
    {
        // DataManager.cs: log, connection, start-up, backups, user role
        [OperationContract]
        string GetLog();
        /// <summary>
        /// ClearLog reports through a MethodResult while GetLog returns the log as one string;
        /// neither takes a connection string, so the caller cannot pick which database's log they
        /// touch.
        /// </summary>
        [OperationContract]
        MethodResult ClearLog();
        /// <summary>
        /// Takes no arguments, so whatever connection it checks is decided by the service, not by
        /// the caller.
        /// </summary>
        [OperationContract]
        bool TestConnection();
        /// <summary>
        /// Bundles four results in one reply: Item1 is a KeyValuePair&lt;string, int&gt; of the
        /// type GetServerInfo returns, Item2 a dictionary of dictionaries of the type
        /// RetrieveLookups returns, Item3 an Enums.UserRole as UserRole returns, and Item4 a
        /// DataTable. Callers read them by position, so reordering the type arguments breaks every
        /// caller.
        /// </summary>
        [OperationContract]
        Tuple<KeyValuePair<string, int>, Dictionary<string, Dictionary<string, int>>, Enums.UserRole, DataTable> GetStartupInfo(SaveArg saveArg);
        /// <summary>
        /// Returns the same KeyValuePair&lt;string, int&gt; shape as Item1 of GetStartupInfo, but
        /// takes a bare connection string instead of a SaveArg.
        /// </summary>
        [OperationContract]
        KeyValuePair<string, int> GetServerInfo(string connectString);
        /// <summary>
        /// Returns only a MethodResult; a role comes from UserRole or GetStartupInfo, which take a
        /// SaveArg instead.
        /// </summary>
        [OperationContract]
        MethodResult DBlogin(string connectString, string userName);
        /// <summary>
        /// RunSqlScript, GetDataSet and GetDataTable all take SQL text from the caller;
        /// RunSqlScript answers with a MethodResult, the other two with a DataSet or DataTable.
        /// </summary>
        [OperationContract]
        MethodResult RunSqlScript(string script, string connectString);
        [OperationContract]
        DataTable GetBackupData(string connectString);
        [OperationContract]
        MethodResult SaveBackupSettings(bool backupAutomatic, int backupFrequency, string backupPath, string tempPath, bool backupOnServer, string connectString);
        /// <summary>
        /// The backup comes back as one byte array in a single reply; serverCopy is the only choice
        /// the caller makes besides the database.
        /// </summary>
        [OperationContract]
        byte[] BackupDatabase(bool serverCopy, string connectString);
        [OperationContract]
        MethodResult BackupToServer(string connectString);
        [OperationContract]
        DataTable GetBackupFiles(string connectString);
        [OperationContract]
        DataTable GetBackupFileInfo(string connectString);
        /// <summary>
        /// RestoreDB names the backup by a backupFile string and a dataDirectory, while
        /// RestoreDatabase below takes the backup itself as a byte array, the type BackupDatabase
        /// returns.
        /// </summary>
        [OperationContract]
        MethodResult RestoreDB(string backupFile, string dataDirectory, string connectString);
        [OperationContract]
        MethodResult RestoreDatabase(byte[] backupFile, string connectString);
        /// <summary>
        /// Takes an array of backupFile strings and returns a DataTable, the same type
        /// GetBackupFiles returns.
        /// </summary>
        [OperationContract]
        DataTable DeleteBackupFiles(string[] backupFile, string connectString);
        /// <summary>
        /// Written as Enums.UserRole because this file has no using for RaltaZo.Shared.Enums.
        /// </summary>
        [OperationContract]
        Enums.UserRole UserRole(SaveArg saveArg);

        // DataManager.SaveSurveysAbusersAndAssessments.cs: bed assignments, goals, questions, surveys, abusers, info releases, entries, assessments, goods, intake tasks
        [OperationContract]
        SaveResult SaveBedAssignments(List<BedAssignment> assignments, SaveArg saveArg);
        /// <summary>
        /// Takes only the goal text and a SaveArg, with no ID or isNew flag, unlike
        /// SaveTangibleGoodType below.
        /// </summary>
        [OperationContract]
        SaveResult SaveGoal(string goal, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveQuestion(Question q, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveSurvey(Survey s, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveAbuser(Abuser a, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveAbuserIntake(AbuserIntake ai, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveInfoRelease(InfoRelease i, SaveArg saveArg);
        /// <summary>
        /// Saves a text entry against any record: recordType and recordID name the record, and
        /// isNew travels as its own argument since the entry is a bare string with no flags of its
        /// own.
        /// </summary>
        [OperationContract]
        SaveResult SaveEntry(string entry, bool isNew, Enums.RecordType recordType, int recordID, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveAssessment(Assessment a, SaveArg saveArg);
        /// <summary>
        /// Takes each field as a separate argument rather than a data contract, with goodTypeID and
        /// isNew identifying the row.
        /// </summary>
        [OperationContract]
        SaveResult SaveTangibleGoodType(bool isNew, int goodTypeID, string goodType, bool isCurrent, SaveArg saveArg);
        /// <summary>
        /// SaveIntakeTask and SaveIntakePhase take a bare connection string, not the SaveArg the
        /// neighbouring saves take.
        /// </summary>
        [OperationContract]
        SaveResult SaveIntakeTask(IntakeTask it, string connectString);

        // DataManager.ParticipantsAndChildren.cs: intake phases, interventions, participant files, credentials, community members, participants, children
        [OperationContract]
        SaveResult SaveIntakePhase(IntakePhase ip, string connectString);
        /// <summary>
        /// Returns an int beside its SaveResult, read as Item2 of the tuple.
        /// </summary>
        [OperationContract]
        Tuple<SaveResult, int> SaveIntervention(Intervention i, SaveArg saveArg);
        [OperationContract]
        DataTable GetParticipantFileInfo(int participantID, string connectString);
        /// <summary>
        /// GetParticipantFile returns one file's bytes by fileID, while GetParticipantFileInfo
        /// returns a DataTable keyed by participantID; SaveParticipantFile sends the bytes with
        /// size, name and extension strings.
        /// </summary>
        [OperationContract]
        byte[] GetParticipantFile(int fileID, string connectString);
        [OperationContract]
        Credential GetCredential(int credentialID, string connectString);
        [OperationContract]
        CommunityMember GetCommunityMember(int memberID, string connectString);
        /// <summary>
        /// Returns the Participant contract from Clients.cs with its Children, Aliases and
        /// EmerContacts lists inside it; GetParticipantLists returns further data for the same ID
        /// as a DataSet.
        /// </summary>
        [OperationContract]
        Participant GetParticipant(int participantID, string connectString);
        [OperationContract]
        DataSet GetParticipantLists(int participantID, string connectString);
        /// <summary>
        /// Pairs a Child with a DataSet, where GetChild below returns the Child alone;
        /// GetAbuserData has the same shape for abusers.
        /// </summary>
        [OperationContract]
        Tuple<Child, DataSet> GetChildData(int childID, string connectString);

        // DataManager.GetAbusersCallsAndTraining.cs: abusers, children, contacts, aliases, calls, referrals, notes, training, presentations, volunteer activities
        [OperationContract]
        Tuple<Abuser, DataSet> GetAbuserData(int abuserID, string connectString);
        [OperationContract]
        Child GetChild(int childID, string connectString);
        /// <summary>
        /// Takes the participant's ID as well as the contact's, matching EmerContact, whose only
        /// constructor needs a ParticipantID.
        /// </summary>
        [OperationContract]
        EmerContact GetEmerContact(int emerContactID, int participantID, string connectString);
        /// <summary>
        /// An Alias has no field telling a child's alias from a participant's, so the caller
        /// supplies isChild here and again to SaveAlias.
        /// </summary>
        [OperationContract]
        Alias GetAlias(int aliasID, bool isChild, string connectString);
        [OperationContract]
        Abuser GetAbuser(int abuserID, string connectString);
        [OperationContract]
        Call GetCall(int callID, string connectString);
        [OperationContract]
        Referral GetReferral(int referralID, string connectString);
        [OperationContract]
        Note GetNote(int noteID, string connectString);
        [OperationContract]
        TrainingSession GetTrainingSession(int sessionID, string connectString);
        [OperationContract]
        Presentation GetPresentation(int presentationID, string connectString);
        [OperationContract]
        VolunteerActivity GetVolunteeryActivity(int activityID, string connectString);

        // DataManager.DeletesMergesAndRestores.cs: deletes, merges, eradication, restores, TANF values, delinquent and start-up data
        [OperationContract]
        MethodResult DeleteRecord(Enums.RecordType recordType, int objectID, SaveArg saveArg);
        /// <summary>
        /// Needs clientID and clientType beside the session ID; clientType is an Enums.ClientType,
        /// where None is 0.
        /// </summary>
        [OperationContract]
        MethodResult DeleteClientSession(int sessionID, int clientID, Enums.ClientType clientType, SaveArg saveArg);
        [OperationContract]
        MethodResult DeleteIntakeCall(int intakeID, int callID, string connectString);
        /// <summary>
        /// Returns the same dictionary-of-dictionaries shape as RetrieveLookups; MergeCategory
        /// below names a dictionary by a string and takes a source and a target ID.
        /// </summary>
        [OperationContract]
        Dictionary<string, Dictionary<string, int>> GetOtherMergeCategories(string connectString);
        [OperationContract]
        SaveResult MergeCategory(string dictionary, int sourceID, int targetID, string connectString);
        [OperationContract]
        MethodResult MergeChildren(int sourceChildID, int targetChildID, SaveArg saveArg);
        /// <summary>
        /// MergeChildren and MergeParticipants both take the source ID first and the target ID
        /// second, so swapping the arguments swaps the roles of the two records.
        /// </summary>
        [OperationContract]
        MethodResult MergeParticipants(int sourceParticipantID, int targetParticipantID, SaveArg saveArg);
        /// <summary>
        /// Takes a list of IDs and a bare connection string, where DeleteRecord and RestoreRecords
        /// take a SaveArg; GetDeletedRecords lists records by the same Enums.RecordType.
        /// </summary>
        [OperationContract]
        MethodResult EradicateRecords(Enums.RecordType recordType, List<int> idValues, string connectString);
        [OperationContract]
        MethodResult EradicateBedAssignment(int intakeID, int clientTypeID, DateTime dateIn, string connectString);
        /// <summary>
        /// Takes both a restoreAll flag and an idValues list; this contract leaves their handling
        /// to the service.
        /// </summary>
        [OperationContract]
        MethodResult RestoreRecords(Enums.RecordType recordType, bool restoreAll, List<int> idValues, SaveArg saveArg);
        [OperationContract]
        DataTable GetTANFvalues(string connectString);
        [OperationContract]
        DataSet GetDelinquentData(string connectString);
        [OperationContract]
        DataSet GetStartupData(string connectString);

        // DataManager.ReportsAndParticipantSaves.cs: report data, participant files, community members, delinquent settings, participants, children
        [OperationContract]
        DataSet GetReportData(DateTime startDate, DateTime endDate, string[] tableNames, string datasetName, ReportsCommon.Reports reportNumber, string connectString);
        /// <summary>
        /// The report queries share a date range, a tableNames array and a datasetName;
        /// GetSurveyReportData narrows by intake type and survey IDs, and GetGenericReportData by
        /// lists of shelter, program, service and staff IDs.
        /// </summary>
        [OperationContract]
        DataSet GetSurveyReportData(DateTime startDate, DateTime endDate, string[] tableNames, string datasetName, int intakeTypeID, List<int> surveyID, string connectString);
        [OperationContract]
        DataSet GetGenericReportData(DateTime startDate, DateTime endDate, string[] tableNames, string datasetName, List<int> shelterID, List<int> programID, List<int> serviceID, List<int> staffID, string connectString);
        [OperationContract]
        DataTable CompareSurveys(DateTime startDate, DateTime endDate, int surveyID, string connectString);
        /// <summary>
        /// fileSize travels as a string, not a number, alongside the raw bytes, the file name and
        /// the extension.
        /// </summary>
        [OperationContract]
        SaveResult SaveParticipantFile(int participantID, int fileID, Byte[] fileData, string fileSize, string fileName, string extension, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveCommunityMember(CommunityMember member, SaveArg saveArg);
        /// <summary>
        /// Takes a Dictionary&lt;string, int&gt;, the same shape GetDelinquentSettings returns, so
        /// a dictionary read there fits this argument unchanged.
        /// </summary>
        [OperationContract]
        SaveResult SaveDelinquentSettings(Dictionary<string, int> delinquentSessings, SaveArg saveArg);
        /// <summary>
        /// SaveParticipant and SaveChild take the Clients.cs contracts whole, nested lists and
        /// IsNew and IsChanged flags included.
        /// </summary>
        [OperationContract]
        SaveResult SaveParticipant(Participant participant, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveChild(Child child, SaveArg saveArg);

        // DataManager.SaveStaffAndGrants.cs: topics, volunteer activities, staff, phases, tasks, grants, grantors, report narratives
        [OperationContract]
        SaveResult SaveTopic(Topic topic, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveVolunteerActivity(VolunteerActivity activity, SaveArg saveArg);
        /// <summary>
        /// Returns its SaveResult with two Dictionary&lt;string, int&gt; values; SaveStaffMemberExt
        /// below also takes a StaffMemberExt and returns a second SaveResult.
        /// </summary>
        [OperationContract]
        Tuple<SaveResult, Dictionary<string, int>, Dictionary<string, int>> SaveStaffMember(StaffMember staffMember, SaveArg saveArg);
        [OperationContract]
        Tuple<SaveResult, SaveResult, Dictionary<string, int>, Dictionary<string, int>> SaveStaffMemberExt(StaffMember staffMember, StaffMemberExt staffMemberExt, SaveArg saveArg);
        [OperationContract]
        SaveResult SavePhase(Phase phase, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveTask(Task task, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveGrant(Grant grant, SaveArg saveArg);
        /// <summary>
        /// Returns the Grantor together with its SaveResult, where most saves return a SaveResult
        /// alone.
        /// </summary>
        [OperationContract]
        Tuple<SaveResult, Grantor> SaveGrantor(Grantor grantor, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveReportNarrative(NarrativeItem narrative, SaveArg saveArg);

        // DataManager.SaveProgramsAndServices.cs: room/bed assignments, programs, focuses, services, service maps, call links, new intakes
        [OperationContract]
        SaveResult SaveRoomBedAssignments(RoomBedAssignment currentAssignment, RoomBedAssignment newAssignment, SaveArg saveArg);
        /// <summary>
        /// SaveProgram and SaveService return a Dictionary&lt;string, int&gt; as Item2 beside their
        /// SaveResult.
        /// </summary>
        [OperationContract]
        Tuple<SaveResult, Dictionary<string, int>> SaveProgram(Program program, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveFocus(Focus focus, SaveArg saveArg);
        [OperationContract]
        Tuple<SaveResult, Dictionary<string, int>> SaveService(Service service, SaveArg saveArg);
        /// <summary>
        /// Takes a SaveArg, while SaveServiceUnmap below takes a bare connection string; both name
        /// the mapping by serviceFocusID and grantorID.
        /// </summary>
        [OperationContract]
        SaveResult SaveServiceMap(int serviceFocusID, int grantorServiceID, int grantorID, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveServiceUnmap(int serviceFocusID, int grantorID, string connectString);
        [OperationContract]
        SaveResult LinkIntakeToCall(int callID, int intakeID, SaveArg saveArg);
        /// <summary>
        /// Takes bed assignments together with the intake in one call, where SaveIntake takes the
        /// intake alone and SaveBedAssignments the list alone.
        /// </summary>
        [OperationContract]
        SaveResult SaveNewIntake(Intake intake, List<BedAssignment> bedAssignments, SaveArg saveArg);

        // DataManager.SearchesAndLists.cs: children, audits, abuser alerts, searches, shelter collections and beds, service lists, unlinked lists
        [OperationContract]
        List<Child> GetParticipantsChildren(int participantID, string connectString);
        [OperationContract]
        DataSet AuditRecords(DateTime fromDate, DateTime toDate, string connectString);
        [OperationContract]
        DataTable GetAbuserAlerts(bool currentOnly, string connectString);
        /// <summary>
        /// The only search whose dates are DateTime?, so either date may be passed as null; every
        /// other filter is an int or a string.
        /// </summary>
        [OperationContract]
        DataTable SearchCalls(DateTime? fromDate, DateTime? toDate, int shelterID, string firstName, string lastName, string mi, int numberChildren, int callTypeID, int callSubjectID, int referralSourceID, int locationID, int requestOutcomeID, int reasonDeniedID, int hotlineReferralID, string connectString);
        /// <summary>
        /// SearchNames, SearchDOB, SearchOptionalID and SearchEntryExitDates filter by an
        /// Enums.ClientType, while SearchSSN takes none.
        /// </summary>
        [OperationContract]
        DataTable SearchNames(string firstName, string mi, string lastName, bool includeAlias, Enums.ClientType clientTypeID, bool exact, string connectString);
        [OperationContract]
        DataTable SearchDOB(DateTime dob1, DateTime dob2, Enums.ClientType clientTypeID, string connectString);
        [OperationContract]
        DataTable SearchOptionalID(string optionalID, bool exactMatch, Enums.ClientType clientTypeID, string connectString);
        /// <summary>
        /// Takes a whole ssn string, three more strings ssn1, ssn2 and ssn3, and an exact flag.
        /// </summary>
        [OperationContract]
        DataTable SearchSSN(string ssn, string ssn1, string ssn2, string ssn3, bool exact, string connectString);
        [OperationContract]
        DataTable SearchEntryExitDates(int shelterID, DateTime fromDate, DateTime toDate, bool entryDate, Enums.ClientType clientTypeID, string connectString);
        /// <summary>
        /// Returns five lists in one tuple, campuses, shelters, rooms, beds and room/bed
        /// assignments, as Item1 through Item5; GetShelterBeds below returns two bed lists for one
        /// shelter as of a date.
        /// </summary>
        [OperationContract]
        Tuple<List<Campus>, List<Shelter>, List<Room>, List<Bed>, List<RoomBedAssignment>> GetShelterCollections(string connectString);
        [OperationContract]
        Tuple<List<Bed>, List<Bed>> GetShelterBeds(DateTime asOfDate, int shelterID, string connectString);
        [OperationContract]
        DataSet GetServicesLists(string connectString);
        [OperationContract]
        DataSet GetHotlineLists(string connectString);
        [OperationContract]
        DataSet GetUnlinkedIntakesAndCalls(DateTime entryDate, DateTime endDate, DateTime firstCall, DateTime lastCall, string connectString);

        // DataManager.IntakeAndSurveyLists.cs: unlinked lists, beds, client intakes, surveys, questionnaires, report lists, deleted records
        [OperationContract]
        DataTable GetUnlinkedCalls(DateTime fromDate, DateTime toDate, string connectString);
        [OperationContract]
        DataTable GetUnlinkedIntakes(DateTime fromDate, DateTime toDate, string connectString);
        [OperationContract]
        DataSet GetCurrentBedsAndAssignments(DateTime entryDate, string connectString);
        [OperationContract]
        DataTable GetClientIntakes(int clientID, Enums.ClientType clientType, string connectString);
        [OperationContract]
        DataSet GetIntakeServicesAndReferrals(Enums.ClientType clientType, int intakeID, string connectString);
        [OperationContract]
        DataTable GetSurveyResults(int intakeID, string connectString);
        [OperationContract]
        DataSet GetSurveyLists(string connectString);
        [OperationContract]
        DataTable GetIntakeQuestionnaires(int intakeID, string connectString);
        /// <summary>
        /// Like GetCurrentBedsAndAssignments, returns a DataSet for a date, with an added startUp
        /// flag.
        /// </summary>
        [OperationContract]
        DataSet GetBedAssignmentData(bool startUp, DateTime asOfDate, string connectString);
        [OperationContract]
        DataTable GetNotesIndividual(int clientID, Enums.ClientType clientType, bool clientNotes, bool sessionNotes, DateTime fromDate, DateTime toDate, string connectString);
        /// <summary>
        /// These list loaders share a date range and boolean flags (startUp, haveAllClients or
        /// haveAllParticipants, byEditDate), all passed through to the service.
        /// </summary>
        [OperationContract]
        DataSet GetInfoReleaseLists(DateTime fromDate, DateTime toDate, bool startUp, bool haveAllParticipants, bool byEditDate, string connectString);
        [OperationContract]
        DataSet GetAssessmentLists(DateTime fromDate, DateTime toDate, bool startUp, bool haveAllClients, bool byEditDate, string connectString);
        [OperationContract]
        DataSet GetNoteLists(DateTime fromDate, DateTime toDate, bool haveAllClients, bool byEditDate, string connectString);
        [OperationContract]
        DataSet GetIntakeTasksAndPhases(string connectString);
        /// <summary>
        /// Takes the same Enums.RecordType that DeleteRecord, RestoreRecords and EradicateRecords
        /// take, and returns a DataTable.
        /// </summary>
        [OperationContract]
        DataTable GetDeletedRecords(Enums.RecordType recordType, string connectString);

        // DataManager.SaveIntake.cs: intakes
        [OperationContract]
        SaveResult SaveIntake(Intake intake, SaveArg saveArg);

        // DataManager.GetStaffGrantsAndSurveys.cs: staff, grants, narratives, service sessions, questionnaires, surveys, organization, abuser alerts, shelters
        [OperationContract]
        StaffMember GetStaffMember(int staffID, string connectString);
        /// <summary>
        /// Returns the StaffMember and StaffMemberExt pair, the same two objects SaveStaffMemberExt
        /// takes.
        /// </summary>
        [OperationContract]
        Tuple<StaffMember, StaffMemberExt> GetStaffMemberExt(int staffID, string connectString);
        [OperationContract]
        Grant GetGrant(int grantID, string connectString);
        [OperationContract]
        NarrativeItem GetReportNarrative(int narrativeID, string connectString);
        [OperationContract]
        ServiceSession GetServiceSession(int sessionID, string connectString);
        [OperationContract]
        Questionnaire GetQuestionnaire(int questionnaireID, string connectString);
        [OperationContract]
        Survey GetSurvey(int surveyID, string connectString);
        [OperationContract]
        Organization GetOrganizationData(string connectString);
        [OperationContract]
        AbuserAlert GetAbuserAlert(int alertID, string connectString);
        [OperationContract]
        Shelter GetShelter(int shelterID, string connectString);

        // DataManager.GetIntakeRecordsAndClientLists.cs: origin intakes, info releases, abuser intakes, assessments, interventions, client lists, referral lists
        [OperationContract]
        Intake GetOriginIntakeData(int originIntakeID, string connectString);
        [OperationContract]
        InfoRelease GetInfoRelease(int releaseID, string connectString);
        [OperationContract]
        AbuserIntake GetAbuserIntake(int abuserIntakeID, string connectString);
        [OperationContract]
        Assessment GetAssessment(int assessmentID, string connectString);
        [OperationContract]
        Intervention GetIntervention(int interventionID, string connectString);
        /// <summary>
        /// Takes no date and returns a DataTable, while DuplicateDOBs takes one date and returns a
        /// MethodResult.
        /// </summary>
        [OperationContract]
        DataTable GetDuplicateDOBs(string connectString);
        /// <summary>
        /// Returns the Dictionary&lt;string, int&gt; shape that SaveDelinquentSettings takes.
        /// </summary>
        [OperationContract]
        Dictionary<string, int> GetDelinquentSettings(string connectString);
        [OperationContract]
        DataTable GetTanfValues(string connectString);
        /// <summary>
        /// GetParticipants, GetChildren, GetAbusers and GetCommunityMembers each take one bool and
        /// return a DataTable; GetClients takes the same kind of flag and returns a DataSet.
        /// </summary>
        [OperationContract]
        DataTable GetParticipants(bool allParticipants, string connectString);
        [OperationContract]
        DataTable GetChildren(bool allChildren, string connectString);
        [OperationContract]
        DataTable GetAbusers(bool allAbusers, string connectString);
        [OperationContract]
        DataTable GetCommunityMembers(bool allMembers, string connectString);
        [OperationContract]
        DataSet GetClients(bool all, string connectString);
        [OperationContract]
        DataSet GetReferralLists(DateTime fromDate, DateTime toDate, bool haveAllClients, bool byReferralDate, string connectString);

        // DataManager.SaveContactsCallsAndTraining.cs: aliases, contacts, referrals, notes, calls, credentials, training, facilitators, presentations
        [OperationContract]
        SaveResult SaveAlias(Alias alias, bool isChild, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveEmerContact(EmerContact emerContact, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveReferral(Referral referral, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveNote(Note note, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveCall(Call call, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveCredential(Credential credential, SaveArg saveArg);
        /// <summary>
        /// The staff attending travel as a separate list of IDs beside the session.
        /// </summary>
        [OperationContract]
        SaveResult SaveTrainingSession(TrainingSession session, List<int> staffIDs, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveFacilitator(Facilitator facilitator, SaveArg saveArg);
        [OperationContract]
        SaveResult SavePresentation(Presentation presentation, SaveArg saveArg);

        // DataManager.UsersAndLookups.cs: users, indexes, lookups, duplicate DOBs, no-shows, ad-hoc SQL, report lists
        [OperationContract]
        DataTable GetUsers(string connectString);
        [OperationContract]
        MethodResult SaveUser(User user, string connectString);
        [OperationContract]
        MethodResult DeleteUser(User user, string connectString);
        /// <summary>
        /// Takes the old and new passwords and a connection string, but no user name.
        /// </summary>
        [OperationContract]
        MethodResult ChangePassword(string oldPassword, string newPassword, string connectString);
        [OperationContract]
        MethodResult RebuildIndexes(string connectString);
        /// <summary>
        /// Returns dictionaries keyed by string, each inner dictionary mapping strings to ints; the
        /// same shape comes back as Item2 of GetStartupInfo.
        /// </summary>
        [OperationContract]
        Dictionary<string, Dictionary<string, int>> RetrieveLookups(string connectString);
        /// <summary>
        /// Names a dictionary by dictionaryKey and returns a Dictionary&lt;string, int&gt; as Item2
        /// with its SaveResult.
        /// </summary>
        [OperationContract]
        Tuple<SaveResult, Dictionary<string, int>> LookupAddNewEntry(string newEntry, string dictionaryKey, bool other, SaveArg saveArg);
        [OperationContract]
        MethodResult DuplicateDOBs(DateTime dob, string connectString);
        /// <summary>
        /// Takes only the call ID and a SaveArg.
        /// </summary>
        [OperationContract]
        MethodResult ChangeCallToNoShow(int callID, SaveArg saveArg);
        /// <summary>
        /// GetDataSet takes an array of table names beside the SQL, while GetDataTable takes a
        /// single name.
        /// </summary>
        [OperationContract]
        DataSet GetDataSet(string sql, string[] tables, string connectString);
        [OperationContract]
        DataTable GetDataTable(string sql, string table, string connectString);
        [OperationContract]
        DataSet GetReportLists(string connectString);

        // DataManager.ClientAndStaffLists.cs: client lists, calls, credentials, training, presentations, volunteers, staff, phases, tasks, grantors, interventions
        [OperationContract]
        DataTable GetClientServiceSessions(int clientID, Enums.ClientType clientType, string connectString);
        /// <summary>
        /// truncateNote lets the caller ask for shortened note text in the returned DataTable.
        /// </summary>
        [OperationContract]
        DataTable GetNotes(int clientID, Enums.ClientType clientTypeID, bool truncateNote, string connectString);
        [OperationContract]
        DataTable GetClientReferrals(int clientID, Enums.ClientType clientTypeID, string connectString);
        /// <summary>
        /// This and the date-range lists below take a flag (byCallDate, bySessionDate,
        /// byPresentationDate, byActivityDate, byReportDate) beside the range.
        /// </summary>
        [OperationContract]
        DataTable GetCallsAndWalkIns(DateTime fromDate, DateTime toDate, bool byCallDate, string connectString);
        [OperationContract]
        DataSet GetCredentials(bool currentOnly, string connectString);
        [OperationContract]
        DataSet GetTrainingLists(string connectString);
        [OperationContract]
        DataTable GetTrainingSessions(DateTime fromDate, DateTime toDate, bool bySessionDate, string connectString);
        [OperationContract]
        DataTable GetStaffTrainingRequirements(DateTime sessionDate, int subjectID, string connectString);
        [OperationContract]
        DataSet GetPresentationLists(string connectString);
        [OperationContract]
        DataTable GetPresentations(DateTime fromDate, DateTime toDate, bool byPresentationDate, string connectString);
        [OperationContract]
        DataTable GetVolunteers(string connectString);
        [OperationContract]
        DataTable GetVolunteerActivities(DateTime fromDate, DateTime toDate, bool byActivityDate, string connectString);
        [OperationContract]
        DataTable GetStaffMembers(string connectString);
        [OperationContract]
        DataSet GetStaffMembersExt(string connectString);
        [OperationContract]
        DataTable GetPhases(string connectString);
        [OperationContract]
        DataTable GetTasks(string connectString);
        [OperationContract]
        DataSet GetGrantorLists(string connectString);
        [OperationContract]
        DataTable GetReportNarratives(DateTime startDate, DateTime endDate, bool byReportDate, string connectString);
        [OperationContract]
        DataSet GetInterventionLists(DateTime fromDate, DateTime toDate, string connectString);
        [OperationContract]
        DataTable GetInterventions(DateTime fromDate, DateTime toDate, bool byActivityDate, string connectString);
        [OperationContract]
        DataSet GetServiceSessionsLists(DateTime fromDate, DateTime toDate, bool startUp, bool haveAllClients, bool byEditDate, string connectString);
        [OperationContract]
        DataSet GetAllClientsAndIntakeData(string connectString);
        [OperationContract]
        DataSet GetAllParticipantsAndIntakeData(string connectString);
        [OperationContract]
        DataSet GetQuestionnaireLists(DateTime fromDate, DateTime toDate, bool startUp, bool haveAllClients, bool byEditDate, string connectString);

        // DataManager.SaveSessionsAndShelters.cs: service sessions, questionnaires, organization, TANF values, abuser alerts, campuses, shelters, rooms, beds
        [OperationContract]
        SaveResult SaveServiceSession(ServiceSession session, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveQuestionnaire(Questionnaire q, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveOrganizationData(Organization org, SaveArg saveArg);
        /// <summary>
        /// Takes three ints as separate arguments; GetTanfValues and GetTANFvalues both return a
        /// DataTable.
        /// </summary>
        [OperationContract]
        SaveResult SaveTanfValues(int baseLevel, int increment, int percentFPL, SaveArg saveArg);
        /// <summary>
        /// The AbuserAlert sent here carries its Image byte array inside the message.
        /// </summary>
        [OperationContract]
        SaveResult SaveAbuserAlert(AbuserAlert alert, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveCampus(Campus campus, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveShelter(Shelter shelter, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveRoom(Room room, SaveArg saveArg);
        [OperationContract]
        SaveResult SaveBed(Bed bed, SaveArg saveArg);

        // DataManager.GetRoomsBedsAndIntakes.cs: rooms, beds, room/bed assignments, intakes
        [OperationContract]
        Room GetRoom(int roomID, string connectString);
        [OperationContract]
        Bed GetBed(int bedID, string connectString);
        [OperationContract]
        RoomBedAssignment GetRoomBedAssignment(int roomBedAssignmentID, string connectString);
        /// <summary>
        /// Returns an Intake and a Participant together in one tuple.
        /// </summary>
        [OperationContract]
        Tuple<Intake, Participant> GetIntake(int intakeID, string connectString);
    }
}
