/*
 * Server-side data access that turns report requests and record saves into SQL Server
 * stored-procedure calls. Each call uses its own connection, built from serverInfo followed by
 * what Credentials returns for the caller's connect string. The report methods map their arguments
 * to procedure parameters, turning ID lists into one-column tables through ListIntToDatatable.
 * They then load the returned result sets into a DataSet or DataTable; when opening or reading
 * fails they log through AppendLog and return null instead of throwing. The save methods send an
 * entity's fields, read back output parameters for the generated ID and the server's modification
 * time, and report success or the error text in a SaveResult. SaveCommunityMember and
 * SaveParticipant run inside a serializable transaction that is rolled back on failure; the other
 * saves run without one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using RaltaZo.Shared;
using RaltaZo.Reporting;

namespace RaltaZo.Server
{
	partial class DataManager : IDataManager
	{
		/// <summary>
		/// Picks the stored procedure for reportNumber, runs it with the date range and the
		/// report's numeric value, and loads the returned result sets into a DataSet named
		/// datasetName. Result sets are matched to tableNames by position: the first fills
		/// tableNames[0], the second tableNames[1], and so on. The caller must therefore list names
		/// in the order the procedure returns its sets. Returns null, after logging, when opening
		/// or reading fails.
		/// </summary>
		public DataSet GetReportData(DateTime startDate, DateTime endDate, string[] tableNames, string datasetName, ReportsCommon.Reports reportNumber, string connectString)
		{
			string procedureName;
			// Procedure names do not always follow the enum names (Director runs
			// rpt_DirectorsReport, StaffServices runs rpt_ServicesByStaff), so a new report needs
			// its own case here rather than a derived name.
			switch (reportNumber)
			{
				case ReportsCommon.Reports.AbuserServices:
					procedureName = "rpt_AbuserServices";
					break;
				case ReportsCommon.Reports.AbuserStatus:
					procedureName = "rpt_AbuserStatus";
					break;
				case ReportsCommon.Reports.ACJC:
					procedureName = "rpt_ACJC";
					break;
				case ReportsCommon.Reports.Assessments:
					procedureName = "rpt_Assessments";
					break;
				case ReportsCommon.Reports.BatteredImmigrantWomen:
					procedureName = "rpt_BatteredImmigrantWomen";
					break;
				case ReportsCommon.Reports.BedAssignments:
					procedureName = "rpt_BedAssignments";
					break;
				case ReportsCommon.Reports.BedAssignments2:
					procedureName = "rpt_BedAssignments2";
					break;
				case ReportsCommon.Reports.ClientSummary:
					procedureName = "rpt_ClientSummary";
					break;
				case ReportsCommon.Reports.Demographics:
					procedureName = "rpt_Demographics";
					break;
				case ReportsCommon.Reports.DESoutcomes:
					procedureName = "rpt_DESoutcomes";
					break;
				case ReportsCommon.Reports.Director:
					procedureName = "rpt_DirectorsReport";
					break;
				case ReportsCommon.Reports.DVLAP:
					procedureName = "rpt_DVLAP";
					break;
				case ReportsCommon.Reports.DVLAPinvoice:
					procedureName = "rpt_DVLAPinvoice";
					break;
				// The three DVSR variants fall through to one procedure; the @ReportNumber value
				// sent below is the only argument that differs between their calls.
				case ReportsCommon.Reports.DVSR:
				case ReportsCommon.Reports.DVSRfy18:
				case ReportsCommon.Reports.DVSR2:
					procedureName = "rpt_DVSR";
					break;
				case ReportsCommon.Reports.DVSRdetails:
					procedureName = "rpt_DVSRdetails";
					break;
				// Runs the same procedure as DVSRdetails; only @ReportNumber tells the two calls
				// apart.
				case ReportsCommon.Reports.DVSRdetailsAnon:
					procedureName = "rpt_DVSRdetails";
					break;
				case ReportsCommon.Reports.ExitData:
					procedureName = "rpt_ExitData";
					break;
				case ReportsCommon.Reports.HotlineSummary:
					procedureName = "rpt_HotlineCallSummary";
					break;
				case ReportsCommon.Reports.HUD:
					procedureName = "rpt_HUD";
					break;
				case ReportsCommon.Reports.InfoReleases:
					procedureName = "rpt_InformationRelease";
					break;
				case ReportsCommon.Reports.IntakeData:
					procedureName = "rpt_IntakeData";
					break;
				case ReportsCommon.Reports.InterventionPerformanceMeasures:
					procedureName = "rpt_DesInterventionPerformanceMeasures";
					break;
				case ReportsCommon.Reports.LocationsServed:
					procedureName = "rpt_LocationsServed";
					break;
				case ReportsCommon.Reports.NavajoNation:
					procedureName = "rpt_NavajoNation";
					break;
				case ReportsCommon.Reports.NewClients:
					procedureName = "rpt_NewClients";
					break;
				case ReportsCommon.Reports.ParticipantRoster:
					procedureName = "rpt_ParticipantRoster";
					break;
				case ReportsCommon.Reports.PermanentSafeHousing:
					procedureName = "rpt_PermanentSafeHousing";
					break;
				case ReportsCommon.Reports.PetRoster:
					procedureName = "rpt_PetRoster";
					break;
				case ReportsCommon.Reports.PhaseStatus:
					procedureName = "rpt_PhaseStatus";
					break;
				case ReportsCommon.Reports.ReferralAgencies:
					procedureName = "rpt_ReferralAgencies";
					break;
				case ReportsCommon.Reports.ReferralsByType:
					procedureName = "rpt_ReferralsByType";
					break;
				case ReportsCommon.Reports.ReferralSource:
					procedureName = "rpt_ReferralSources";
					break;
				case ReportsCommon.Reports.RepeatParticipants:
					procedureName = "rpt_RepeatParticipants";
					break;
				case ReportsCommon.Reports.ResidentCountByDay:
					procedureName = "rpt_ResidentCountByDay";
					break;
				case ReportsCommon.Reports.RhbaParticipants:
					procedureName = "rpt_RhbaParticipants";
					break;
				case ReportsCommon.Reports.RhbaServices:
					procedureName = "rpt_RhbaServices";
					break;
				case ReportsCommon.Reports.RSHN:
					procedureName = "rpt_RSHN";
					break;
				case ReportsCommon.Reports.RSHNspreadsheet:
					procedureName = "rpt_RSHNspreadsheet";
					break;
				// SafeHomeQuarterly runs the FVPSA quarterly procedure, which is a different
				// procedure from rpt_FVPSA in the next case.
				case ReportsCommon.Reports.SafeHomeQuarterly:
					procedureName = "rpt_FVPSAquarterly";
					break;
				case ReportsCommon.Reports.FVPSA:
					procedureName = "rpt_FVPSA";
					break;
				case ReportsCommon.Reports.ServiceFocus:
					procedureName = "rpt_ServiceAndFocus";
					break;
				case ReportsCommon.Reports.ServiceFocusSummary:
					procedureName = "rpt_ServiceFocusSummary";
					break;
				case ReportsCommon.Reports.ServiceLocations:
					procedureName = "rpt_ServiceLocations";
					break;
				case ReportsCommon.Reports.ServicesByClient:
					procedureName = "rpt_ServicesByClient";
					break;
				case ReportsCommon.Reports.ServicesByProgram:
					procedureName = "rpt_ServicesByProgram";
					break;
				case ReportsCommon.Reports.ServicesByType:
					procedureName = "rpt_ServicesByType";
					break;
				case ReportsCommon.Reports.ServicesSummary:
					procedureName = "rpt_ServicesSummary";
					break;
				case ReportsCommon.Reports.StaffAdvocates:
					procedureName = "rpt_StaffAdvocates";
					break;
				case ReportsCommon.Reports.StaffMemberTraining:
					procedureName = "rpt_StaffMemberTraining";
					break;
				case ReportsCommon.Reports.StaffPresentations:
					procedureName = "rpt_StaffPresentations";
					break;
				case ReportsCommon.Reports.StaffReferrals:
					procedureName = "rpt_ReferralsByStaff";
					break;
				case ReportsCommon.Reports.StaffRequirements:
					procedureName = "rpt_StaffRequirements";
					break;
				case ReportsCommon.Reports.StaffRoster:
					procedureName = "rpt_StaffRoster";
					break;
				case ReportsCommon.Reports.StaffServices:
					procedureName = "rpt_ServicesByStaff";
					break;
				case ReportsCommon.Reports.StaffServicesToClients:
					procedureName = "rpt_StaffServicesToClients";
					break;
				// Shares rpt_StaffMemberTraining with StaffMemberTraining; only @ReportNumber
				// differs.
				case ReportsCommon.Reports.StaffTrainingPaginated:
					procedureName = "rpt_StaffMemberTraining";
					break;
				case ReportsCommon.Reports.STOP:
					procedureName = "rpt_STOP";
					break;
				case ReportsCommon.Reports.STOPsa:
					procedureName = "rpt_STOPsa";
					break;
				case ReportsCommon.Reports.TangibleGoods:
					procedureName = "rpt_TangibleGoods";
					break;
				case ReportsCommon.Reports.TaskStatus:
					procedureName = "rpt_TaskStatus";
					break;
				case ReportsCommon.Reports.TrainingSessions:
					procedureName = "rpt_TrainingSessions";
					break;
				case ReportsCommon.Reports.TripLog:
					procedureName = "rpt_TripLog";
					break;
				case ReportsCommon.Reports.VictimsServed:
					procedureName = "rpt_VictimsServed";
					break;
				case ReportsCommon.Reports.VOCA:
					procedureName = "rpt_VOCA";
					break;
				// Shares rpt_VOCA with VOCA; only @ReportNumber differs.
				case ReportsCommon.Reports.VOCA_new:
					procedureName = "rpt_VOCA";
					break;
				case ReportsCommon.Reports.VolunteerActivities:
					procedureName = "rpt_VolunteerActivities";
					break;
				case ReportsCommon.Reports.ZipCodesServed:
					procedureName = "rpt_ZipCodesServed";
					break;
				// Any value without a case leaves the name empty. ExecuteReader then throws
				// because CommandText is not set, the general catch logs it, and the method
				// returns null.
				default:
					procedureName = "";
					break;
			}

			// Replaced by null in the catch blocks, so callers must test for null, not for an
			// empty set, to detect a failed query.
			DataSet reportData = new DataSet(datasetName);
			// The using blocks dispose the command and connection even though the finally block
			// below has already closed the connection.
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = System.Data.CommandType.StoredProcedure;
					comm.CommandText = procedureName;
					comm.Parameters.AddWithValue("@StartDate", startDate);
					comm.Parameters.AddWithValue("@EndDate", endDate);
					// Sent as the enum's integer value, so renumbering or reordering
					// ReportsCommon.Reports changes what every procedure receives.
					comm.Parameters.AddWithValue("@ReportNumber", (int)reportNumber);
					try
					{
						conn.Open();
						using (SqlDataReader reader = comm.ExecuteReader())
						{
							// With OverwriteChanges the loaded rows come in as unchanged, so the
							// DataSet reports no pending edits.
							reportData.Load(reader, LoadOption.OverwriteChanges, tableNames);
							reader.Close();
						}
					}
					catch (SqlException se)
					{
						// Both catch blocks behave the same way: the caller sees only null, and
						// the message survives only in the log.
						reportData = null;
						AppendLog("Error retrieving report data: " + se.Message);
					}
					catch (Exception e)
					{
						reportData = null;
						AppendLog("Error retrieving report data: " + e.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return reportData;
		}

		/// <summary>
		/// Runs rpt_SurveyReportData for a date range and a set of survey IDs, loading the result
		/// sets into tableNames by position as GetReportData does. Returns null after logging when
		/// the query fails.
		/// </summary>
		public DataSet GetSurveyReportData(DateTime startDate, DateTime endDate, string[] tableNames, string datasetName, int intakeTypeID, List<int> surveyID, string connectString)
		{
			// Built before the try, so a null surveyID list throws out of the method instead of
			// being logged. An empty list sends a table with no rows.
			DataTable dtSurveyIDs = ListIntToDatatable(surveyID, "SurveyIDs");

			DataSet reportData = new DataSet(datasetName);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = System.Data.CommandType.StoredProcedure;
					comm.CommandText = "rpt_SurveyReportData";
					comm.Parameters.AddWithValue("@StartDate", startDate);
					comm.Parameters.AddWithValue("@EndDate", endDate);
					// Passing a DataTable makes AddWithValue infer a structured (table-valued)
					// parameter. Its single int column ID must match the table type the procedure
					// declares.
					comm.Parameters.AddWithValue("@SurveyIDs", dtSurveyIDs);
					try
					{
						conn.Open();
						using (SqlDataReader reader = comm.ExecuteReader())
						{
							reportData.Load(reader, LoadOption.OverwriteChanges, tableNames);
							reader.Close();
						}
					}
					catch (SqlException se)
					{
						reportData = null;
						AppendLog("Error retrieving survey report data: " + se.Message);
					}
					catch (Exception e)
					{
						reportData = null;
						AppendLog("Error retrieving survey report data: " + e.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return reportData;
		}

		/// <summary>
		/// Runs rpt_GenericReport filtered by four ID lists (shelter, program, service, staff),
		/// each sent as a one-column table parameter. Loads the result sets into tableNames by
		/// position and returns null after logging on failure.
		/// </summary>
		public DataSet GetGenericReportData(DateTime startDate, DateTime endDate, string[] tableNames, string datasetName, List<int> shelterID, List<int> programID,
			List<int> serviceID, List<int> staffID, string connectString)
		{
			// All four lists are converted before connecting. A null list throws here, outside the
			// try, and escapes to the caller; duplicate IDs stay as separate rows.
			DataTable dtShelterIDs = ListIntToDatatable(shelterID, "ShelterIDs");
			DataTable dtProgramIDs = ListIntToDatatable(programID, "ProgramIDs");
			DataTable dtServiceIDs = ListIntToDatatable(serviceID, "ServiceIDs");
			DataTable dtStaffIDs = ListIntToDatatable(staffID, "StaffIDs");

			DataSet reportData = new DataSet(datasetName);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					// Each table parameter below is sent as a structured value. An empty list
					// still sends its parameter, as a table with zero rows.
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "rpt_GenericReport";
					comm.Parameters.AddWithValue("@StartDate", startDate);
					comm.Parameters.AddWithValue("@EndDate", endDate);
					comm.Parameters.AddWithValue("@ShelterIDs", dtShelterIDs);
					comm.Parameters.AddWithValue("@ProgramIDs", dtProgramIDs);
					comm.Parameters.AddWithValue("@ServiceIDs", dtServiceIDs);
					comm.Parameters.AddWithValue("@StaffIDs", dtStaffIDs);
					try
					{
						conn.Open();
						using (SqlDataReader reader = comm.ExecuteReader())
						{
							reportData.Load(reader, LoadOption.OverwriteChanges, tableNames);
							reader.Close();
						}
					}
					catch (SqlException se)
					{
						reportData = null;
						AppendLog("Error retrieving generic report data: " + se.Message);
					}
					catch (Exception e)
					{
						reportData = null;
						AppendLog("Error retrieving generic report data: " + e.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return reportData;
		}

		/// <summary>
		/// Loads the result of rpt_CompareSurveys into a table named CompareSurveys. DataTable.Load
		/// reads only the first result set, and there is no table-name mapping as in the DataSet
		/// methods. Returns null with a log entry on failure.
		/// </summary>
		public DataTable CompareSurveys(DateTime startDate, DateTime endDate, int surveyID, string connectString)
		{
			DataTable dt = new DataTable("CompareSurveys");
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = System.Data.CommandType.StoredProcedure;
					comm.CommandText = "rpt_CompareSurveys";
					comm.Parameters.AddWithValue("@StartDate", startDate);
					comm.Parameters.AddWithValue("@EndDate", endDate);
					comm.Parameters.AddWithValue("@SurveyID", surveyID);
					try
					{
						conn.Open();
						using (SqlDataReader reader = comm.ExecuteReader())
						{
							dt.Load(reader);
							reader.Close();
						}
					}
					catch (SqlException se)
					{
						// The log text matches GetSurveyReportData's, so a log line alone does not
						// show which of the two methods failed.
						dt = null;
						AppendLog("Error retrieving survey report data: " + se.Message);
					}
					catch (Exception e)
					{
						dt = null;
						AppendLog("Error retrieving survey report data: " + e.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return dt;
		}

		/// <summary>
		/// Wraps a list of ints as a DataTable with one int column named ID and one row per
		/// element, in list order. For example, [4, 9, 4] gives three rows: 4, 9, 4. tableName only
		/// names the DataTable; the SQL parameter name is set by the caller.
		/// </summary>
		private DataTable ListIntToDatatable(List<int> listInt, string tableName)
		{
			DataTable table = new DataTable(tableName);
			table.Columns.Add(new DataColumn("ID", typeof(int)));

			// Throws NullReferenceException when listInt is null, and yields zero rows for an
			// empty list.
			foreach (int i in listInt)
			{
				DataRow row = table.NewRow();
				row["ID"] = i;
				table.Rows.Add(row);
			}

			return table;
		}

		public SaveResult SaveParticipantFile(int participantID, int fileID, Byte[] fileData, string fileSize, string fileName, string extension, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = CommandType.StoredProcedure;
					comm.CommandText = "proc_InsertParticipantFile";
					SqlParameter fileIDParam = comm.Parameters.AddWithValue("@FileID", fileID);
					// InputOutput, so the given fileID is also sent to the procedure, while the
					// returned value is read only when fileID is 0.
					fileIDParam.Direction = ParameterDirection.InputOutput;
					comm.Parameters.AddWithValue("@ParticipantID", participantID);
					comm.Parameters.AddWithValue("@FileData", fileData);
					comm.Parameters.AddWithValue("@ShortFileName", fileName);
					comm.Parameters.AddWithValue("@FileSize", fileSize);
					comm.Parameters.AddWithValue("@Extension", extension);
					comm.Parameters.AddWithValue("@UserName", saveArg.UserName);
					// Added with an explicit type because an output-only parameter has no value to
					// infer one from.
					SqlParameter getDate = comm.Parameters.Add("@GetDate", SqlDbType.DateTime);
					getDate.Direction = ParameterDirection.Output;

					try
					{
						conn.Open();
						comm.ExecuteNonQuery();

						if (fileID == 0)
						{
							// The cast expects the procedure to write an int. A null value here
							// throws InvalidCastException, which the general catch turns into a
							// failed result.
							saveResult.ID = (int)fileIDParam.Value;
						}
						saveResult.ModifiedDate = (DateTime)getDate.Value;
						saveResult.OK = true;
					}
					catch (SqlException e)
					{
						saveResult.OK = false;
						saveResult.Message = "Error saving record." + Environment.NewLine + e.Message;
					}
					catch (Exception ex)
					{
						saveResult.OK = false;
						saveResult.Message = "Error saving record." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

		public SaveResult SaveCommunityMember(CommunityMember member, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = System.Data.CommandType.StoredProcedure;
					comm.CommandText = "proc_SaveCommunityMember";
					SqlParameter memberIDParam = comm.Parameters.AddWithValue("@MemberID", member.MemberID);
					memberIDParam.Direction = ParameterDirection.InputOutput;
					comm.Parameters.AddWithValue("@IsNew", member.IsNew);
					comm.Parameters.AddWithValue("@IsCurrent", member.IsCurrent);
					comm.Parameters.AddWithValue("@FirstName", member.FirstName);
					comm.Parameters.AddWithValue("@MI", member.MI);
					comm.Parameters.AddWithValue("@LastName", member.LastName);
					comm.Parameters.AddWithValue("@Sex", member.Sex);
					// A missing DOB is sent as DBNull.Value. A parameter whose Value is a C# null
					// is not sent at all, so the procedure would not get @DOB.
					if (member.DOB.HasValue)
					{
						comm.Parameters.AddWithValue("@DOB", member.DOB);
					}
					else
					{
						comm.Parameters.AddWithValue("@DOB", DBNull.Value);
					}
					comm.Parameters.AddWithValue("@EthnicityID", member.EthnicityID);
					comm.Parameters.AddWithValue("@TribeID", member.TribeID);
					comm.Parameters.AddWithValue("@OptionalIdentifier", member.OptionalIdentifier);
					comm.Parameters.AddWithValue("@VictimTypeID", member.VictimTypeID);
                    comm.Parameters.AddWithValue("@IsYouth", member.IsYouth);
                    comm.Parameters.AddWithValue("@UserName", saveArg.UserName);
					SqlParameter getDate = comm.Parameters.Add("@GetDate", SqlDbType.DateTime);
					getDate.Direction = ParameterDirection.Output;

					SqlTransaction transaction = null;
					try
					{
						conn.Open();
						// Serializable isolation keeps range locks until Commit or Rollback, which
						// are reached in every path after Open succeeds.
						transaction = conn.BeginTransaction(IsolationLevel.Serializable);
						comm.Transaction = transaction;
						comm.ExecuteNonQuery();

						if (member.IsNew)
						{
							saveResult.ID = (int)memberIDParam.Value;
						}
						// Both output values are read before Commit. If either cast throws, the
						// catch rolls the write back instead of committing a row whose ID the
						// caller never received.
						saveResult.ModifiedDate = (DateTime)getDate.Value;

						transaction.Commit();
						saveResult.OK = true;
					}
					catch (SqlException e)
					{
						// transaction is still null when Open or BeginTransaction failed, so there
						// is nothing to roll back.
						if (transaction != null)
							transaction.Rollback();
						saveResult.OK = false;
						saveResult.Message = "Error saving record." + Environment.NewLine + e.Message;
					}
					catch (Exception ex)
					{
						if (transaction != null)
							transaction.Rollback();
						saveResult.OK = false;
						saveResult.Message = "Error saving record." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

		/// <summary>
		/// Updates three prompt thresholds through proc_UpdatePrompts. The dictionary must hold the
		/// keys MaxDaysToComplete, MaxDaysInactive and MaxDaysSinceCall, and other keys are
		/// ignored. A missing key throws KeyNotFoundException while the command is built, before
		/// the try, so it escapes to the caller instead of becoming a failed SaveResult. Success
		/// leaves saveResult as constructed, with no ID or date.
		/// </summary>
		public SaveResult SaveDelinquentSettings(Dictionary<string, int> delinquentSessings, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand comm = conn.CreateCommand())
				{
					comm.CommandType = System.Data.CommandType.StoredProcedure;
					comm.CommandText = "proc_UpdatePrompts";
					comm.Parameters.AddWithValue("@MaxDaysToComplete", delinquentSessings["MaxDaysToComplete"]);
					comm.Parameters.AddWithValue("MaxDaysInactive", delinquentSessings["MaxDaysInactive"]);
					comm.Parameters.AddWithValue("@MaxDaysSinceCall", delinquentSessings["MaxDaysSinceCall"]);

					try
					{
						conn.Open();
						comm.ExecuteNonQuery();
					}
					catch (SqlException e)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save delinquent settings." + Environment.NewLine + e.Message;
					}
					catch (Exception ex)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save delinquent settings." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

        /// <summary>
        /// Saves a participant with proc_SaveParticipant and, when UseRHBA is set, the RHBA details
        /// with proc_InsertRHBA. Both calls run in one serializable transaction, so a failure in
        /// the RHBA call also undoes the participant save. The same command object is reused for
        /// the second call.
        /// </summary>
        public SaveResult SaveParticipant(Participant participant, SaveArg saveArg)
        {
            SaveResult saveResult = new SaveResult(true);
            // Read once, so the value sent as @IsNew and the branch that copies the new ID always
            // agree.
            bool isNew = participant.IsNew;
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand comm = conn.CreateCommand())
                {
                    //Saving Participant
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.CommandText = "proc_SaveParticipant";
                    comm.Parameters.AddWithValue("@IsNew", isNew);
                    SqlParameter participantIDParam = comm.Parameters.AddWithValue("@ParticipantID", participant.ParticipantID);
                    // InputOutput, so the procedure can return a generated ID for a new
                    // participant. The Value of this same parameter object later feeds
                    // @ParticipantID of the RHBA call, so a new participant's RHBA row gets the
                    // freshly assigned ID.
                    participantIDParam.Direction = ParameterDirection.InputOutput;
                    comm.Parameters.AddWithValue("@FirstName", participant.FirstName);
                    comm.Parameters.AddWithValue("@LastName", participant.LastName);
                    comm.Parameters.AddWithValue("@MI", participant.MI);
                    comm.Parameters.AddWithValue("@OptionalIdentifier", participant.OptionalIdentifier);
                    comm.Parameters.AddWithValue("@Sex", participant.Sex);
                    comm.Parameters.AddWithValue("@DOB", participant.DOB);
                    comm.Parameters.AddWithValue("@Veteran", participant.Veteran);
                    comm.Parameters.AddWithValue("@ChronicallyHomeless", participant.ChronicallyHomeless);
                    comm.Parameters.AddWithValue("@LGBT", participant.LGBT);
                    comm.Parameters.AddWithValue("@ReturnStatusID", participant.ReturnStatusID);
                    comm.Parameters.AddWithValue("@ReturnIssue", participant.ReturnIssue);
                    comm.Parameters.AddWithValue("@SSN", participant.SSN);
                    comm.Parameters.AddWithValue("@EthnicityID", participant.EthnicityID);
                    comm.Parameters.AddWithValue("@TribeID", participant.TribeID);
                    comm.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    SqlParameter getDate = comm.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    getDate.Direction = ParameterDirection.Output;

                    SqlTransaction transaction = null;
                    try
                    {
                        conn.Open();
                        transaction = conn.BeginTransaction(IsolationLevel.Serializable);
                        comm.Transaction = transaction;
                        comm.ExecuteNonQuery();

                        if (isNew)
                        {
                            saveResult.ID = (int)participantIDParam.Value;
                        }
                        // Read before Commit, so a failed cast rolls back the participant write
                        // along with anything after it.
                        saveResult.ModifiedDate = (DateTime)getDate.Value;
                        // Cleared only after the outputs are read, because the RHBA procedure
                        // takes a different parameter list; participantIDParam keeps its Value
                        // after leaving the collection. CommandType and Transaction stay set, so
                        // the next call runs as a stored procedure in the same transaction.
                        comm.Parameters.Clear();



                        //Save RHBA
                        if (participant.UseRHBA)
                        {
                            comm.CommandText = "proc_InsertRHBA";
                            comm.Parameters.AddWithValue("@ParticipantID", participantIDParam.Value);
                            comm.Parameters.AddWithValue("@RhbaEligible", participant.RhbaEligible);
                            comm.Parameters.AddWithValue("@EnrollmentStatus", participant.EnrollmentStatus);
                            comm.Parameters.AddWithValue("@Title19Eligible", participant.Title19Eligible);
                            comm.Parameters.AddWithValue("@DiagnosticCode", participant.DiagnosticCode);
                            comm.Parameters.AddWithValue("@Diagnosis", participant.Diagnosis);
                            comm.Parameters.AddWithValue("@Comments", participant.Comments);
                            comm.Parameters.AddWithValue("@T19ApplicationStatus", participant.T19ApplicationStatus);
                            // A missing application date goes out as DBNull.Value so that the
                            // parameter is still sent.
                            if (participant.T19ApplicationDate.HasValue)
                            {
                                comm.Parameters.AddWithValue("@T19ApplicationDate", participant.T19ApplicationDate);
                            }
                            else
                            {
                                comm.Parameters.AddWithValue("@T19ApplicationDate", DBNull.Value);
                            }
                            comm.Parameters.AddWithValue("@AhcccsID", participant.AhcccsID);
                            comm.Parameters.AddWithValue("@CisID", participant.CisID);
                            comm.ExecuteNonQuery();
                        }


                        // Commits only after both calls. When UseRHBA is false, the commit covers
                        // the participant save alone.
                        transaction.Commit();
                        saveResult.OK = true;
                    }
                    catch (SqlException e)
                    {
                        // Rolls back both procedures' work; transaction is null only when the
                        // failure came from Open or BeginTransaction.
                        if (transaction != null)
                            transaction.Rollback();
                        saveResult.OK = false;
                        saveResult.Message = "Error saving record.\n" + e.Message;
                    }
                    catch (Exception ex)
                    {
                        if (transaction != null)
                            transaction.Rollback();
                        saveResult.OK = false;
                        saveResult.Message = "Error saving record.\n" + ex.Message;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return saveResult;
        }

        public SaveResult SaveChild(Child child, SaveArg saveArg)
        {
            SaveResult saveResult = new SaveResult(true);
            bool isNew = child.IsNew;
            if (child.DOB.HasValue == false)
            {
                saveResult.OK = false;
                saveResult.Message = "DOB is required.";
                return saveResult;
            }
            using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
            {
                using (SqlCommand comm = conn.CreateCommand())
                {
                    comm.CommandType = CommandType.StoredProcedure;
                    // Given an explicit Int type because on insert the parameter is output-only
                    // and has no value to infer a type from.
                    SqlParameter childIDParam = comm.Parameters.Add("@ChildID", SqlDbType.Int);
                    if (isNew)
                    {
                        comm.CommandText = "proc_InsertChild";
                        childIDParam.Direction = ParameterDirection.Output;
                    }
                    else
                    {
                        comm.CommandText = "proc_UpdateChild";
                        childIDParam.Value = child.ChildID;
                    }
                    comm.Parameters.AddWithValue("@ParticipantID", child.ParticipantID);
                    comm.Parameters.AddWithValue("@FirstName", child.FirstName);
                    comm.Parameters.AddWithValue("@LastName", child.LastName);
                    comm.Parameters.AddWithValue("@MI", child.MI);
                    comm.Parameters.AddWithValue("@Sex", child.Sex);
                    comm.Parameters.AddWithValue("@DOB", child.DOB);
                    comm.Parameters.AddWithValue("@EthnicityID", child.EthnicityID);
                    comm.Parameters.AddWithValue("@TribeID", child.TribeID);
                    comm.Parameters.AddWithValue("@UserName", saveArg.UserName);
                    SqlParameter getDate = comm.Parameters.Add("@GetDate", SqlDbType.DateTime);
                    getDate.Direction = ParameterDirection.Output;
                    try
                    {
                        conn.Open();
                        comm.ExecuteNonQuery();
                        if (isNew)
                        {
                            // Written back onto the caller's Child object as well as into
                            // saveResult.ID below.
                            child.ChildID = (int)childIDParam.Value;
                        }
                        saveResult.ModifiedDate = (DateTime)getDate.Value;
                        // Set for both branches, unlike the other save methods; on an update this
                        // returns the ID that was sent.
                        saveResult.ID = child.ChildID;
                        saveResult.OK = true;
                    }
                    catch (Exception ex)
                    {
                        saveResult.OK = false;
                        saveResult.Message = "Unable to save child record.\n" + ex.Message;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return saveResult;
        }


    }
}
