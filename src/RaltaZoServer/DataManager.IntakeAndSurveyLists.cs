using System;
using System.Data;
using System.Data.SqlClient;

using RaltaZo.Shared;
using RaltaZo.Shared.Enums;

namespace RaltaZo.Server
{
	internal partial class DataManager : IDataManager
	{
		#region Editor Supporting Methods

		/// <summary>
		/// Retrieve calls created between the dates that have not been linked into Intakes.
		/// </summary>
		/// <param name="fromDate">The start date for the retrieval. Times are ignored.</param>
		/// <param name="toDate">The end date for the retrieval. Times are ignored.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetUnlinkedCalls( DateTime fromDate, DateTime toDate, string connectString )
		{
			// Times are discarded and an unset bound is widened, so a default DateTime selects
			// everything on that side.
			AdjustSelectionDates( ref fromDate, ref toDate );

			DataTable dt = new DataTable( "Calls" );

			// As in every query in this file, a failure is logged and null is returned rather than
			// thrown, so callers must test the result for null.
			using(SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using(SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetUnlinkedIntakeCalls";
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving unlinked calls: " + ex.Message );
				}
				catch( Exception ex )
				{
					dt = null;
					AppendLog( "Error retrieving unlinked calls: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Retrieve intakes created between the dates that have no calls linked to them.
		/// </summary>
		/// <param name="fromDate">The start date for the retrieval. Times are ignored.</param>
		/// <param name="toDate">The end date for the retrieval. Times are ignored.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetUnlinkedIntakes( DateTime fromDate, DateTime toDate, string connectString )
		{
			AdjustSelectionDates( ref fromDate, ref toDate );

			DataTable dt = new DataTable( "Intakes" );

			using(SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using(SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetUnlinkedIntakes";
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving unlinked intakes: " + ex.Message );
				}
				catch( Exception ex )
				{
					dt = null;
					AppendLog( "Error retrieving unlinked intakes: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Retrieve all current beds and current assignments (all currently assigned beds).
		/// </summary>
		/// <param name="entryDate">Current date.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetCurrentBedsAndAssignments( DateTime entryDate, string connectString )
		{
			DataSet ds = new DataSet( "BedsAndAssignments" );
			// Result sets are named in the order the procedure returns them: first Beds, then
			// Occupants.
			string[] tables = new string[] { "Beds", "Occupants" };

			using ( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using ( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetCurrentBedsAndAssignments";
				cmd.Parameters.AddWithValue( "@EntryDate", entryDate );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						ds.Load( reader, LoadOption.OverwriteChanges, tables );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					ds = null;
					AppendLog( "Error retrieving current beds: " + ex.Message );
				}
				catch( Exception ex )
				{
					ds = null;
					AppendLog( "Error retrieving current beds: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Retrieve all intakes for a given client.
		/// </summary>
		/// <param name="clientID">The client's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetClientIntakes( int clientID, ClientType clientType, string connectString )
		{
			DataTable dt = new DataTable( "Intakes" );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetClientIntakes";
				cmd.Parameters.AddWithValue( "@ClientID", clientID );
				cmd.Parameters.AddWithValue( "@ClientTypeID", ( int ) clientType );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving intakes: " + ex.Message );
				}
				catch( Exception ex )
				{
					dt = null;
					AppendLog( "Error retrieving intakes: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Retrieve the services and referrals for an intake.
		/// </summary>
		/// <param name="clientType">The type of client the intake is for (participant, abuser, or community member).</param>
		/// <param name="intakeID">The intake's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetIntakeServicesAndReferrals( ClientType clientType, int intakeID, string connectString )
		{
			DataSet ds = new DataSet( "IntakeServicesAndReferrals" );
			// Load names the two result sets in this order. A procedure returning them the other
			// way round would swap the contents.
			string[] tables = new string[] { "Services", "Referrals" };

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetIntakeServicesAndReferrals";
				cmd.Parameters.AddWithValue( "@IntakeID", intakeID );
				cmd.Parameters.AddWithValue( "@ClientType", ( int ) clientType );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						ds.Load( reader, LoadOption.OverwriteChanges, tables );
						reader.Close();
					}

					// Clone copies only the schema, so the merged table starts empty and is not
					// attached to any DataSet.
					DataTable services = ds.Tables["Services"];
					DataTable combinedServices = services.Clone();
					combinedServices.TableName = "Services";
					// Loaded columns keep the length limit and read-only setting reported by the
					// reader. The joined staff names need neither restriction.
					combinedServices.Columns["StaffName"].ReadOnly = false;
					combinedServices.Columns["StaffName"].MaxLength = -1;
					// Only adjacent rows are merged, so each session's rows must come back
					// together. 0 marks "no session yet".
					int sessionID = 0;
					// This row is only a placeholder and is never added to the table. The first
					// matching row replaces it.
					DataRow combinedRow = combinedServices.NewRow();
					foreach( DataRow serviceRow in services.Rows )
					{
						if( ( int ) serviceRow["SessionID"] != sessionID )
						{
							sessionID = ( int ) serviceRow["SessionID"];
							combinedRow = combinedServices.NewRow();
							// The first row of a session supplies every column. Later rows add
							// only their StaffName, so "Ann" then "Bo" gives "Ann; Bo".
							combinedRow.ItemArray = serviceRow.ItemArray;
							combinedServices.Rows.Add( combinedRow );
						}
						else
						{
							// A DBNull StaffName fails the string cast. The general catch then
							// turns the whole result into null.
							combinedRow["StaffName"] = ( string ) combinedRow["StaffName"] + "; " + ( string ) serviceRow["StaffName"];
						}
					}

					DataTable referrals = ds.Tables["Referrals"];
					DataTable combinedReferrals = referrals.Clone();
					combinedReferrals.TableName = "Referrals";
					combinedReferrals.Columns["StaffName"].ReadOnly = false;
					combinedReferrals.Columns["StaffName"].MaxLength = -1;
					// Referrals use the same rule keyed on ReferralID: adjacent rows with the same
					// ID become one row with joined staff names.
					int referralID = 0;
					combinedRow = combinedReferrals.NewRow();
					foreach( DataRow referralRow in referrals.Rows )
					{
						if( ( int ) referralRow["ReferralID"] != referralID )
						{
							referralID = ( int ) referralRow["ReferralID"];
							combinedRow = combinedReferrals.NewRow();
							combinedRow.ItemArray = referralRow.ItemArray;
							combinedReferrals.Rows.Add( combinedRow );
						}
						else
						{
							combinedRow["StaffName"] = ( string ) combinedRow["StaffName"] + "; " + ( string ) referralRow["StaffName"];
						}
					}

					// The merged tables replace the loaded ones, so the returned set holds only
					// Services and Referrals.
					ds = new DataSet( "IntakeServicesAndReferrals" );
					ds.Tables.Add( combinedServices );
					ds.Tables.Add( combinedReferrals );
				}
				catch( SqlException ex )
				{
					ds = null;
					AppendLog( "Error retrieving intake services/referrals: " + ex.Message );
				}
				catch( Exception ex )
				{
					ds = null;
					AppendLog( "Error retrieving intake services/referrals: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Retrieve the survey results for an intake.
		/// </summary>
		/// <param name="intakeID">The intake's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetSurveyResults( int intakeID, string connectString )
		{
			DataTable dt = new DataTable( "Surveys" );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandText = "proc_GetSurveyResults";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue( "@IntakeID", intakeID );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving survey results: " + ex.Message );
				}
				catch( Exception ex )
				{
					dt = null;
					AppendLog( "Error retrieving survey results: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Retrieve all surveys, survey questions, survey narratives, and goals.
		/// </summary>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetSurveyLists( string connectString )
		{
			// Names must follow the order of the result sets from proc_GetSurveyLists. Inserting
			// or reordering one mislabels every later table.
			string[] tables = new string[] { "Surveys", "Grants", "Questions", "Goals", "SurveyQuestions", "SurveyNarratives", "GrantSurveys" };
			return GetDataSet(
				connectString,
				tables,
				"SurveyLists",
				"proc_GetSurveyLists",
				"Error retrieving survey lists"
			);
		}

		/// <summary>
		/// Retrieve the questionnaires for an intake.
		/// </summary>
		/// <param name="intakeID">The intake's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetIntakeQuestionnaires( int intakeID, string connectString )
		{
			DataTable dt = new DataTable( "Questionnaires" );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetIntakeQuestionnaires";
				cmd.Parameters.AddWithValue( "@IntakeID", intakeID );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving intake questionnaires: " + ex.Message );
				}
				catch( Exception ex )
				{
					dt = null;
					AppendLog( "Error retrieving intake questionnaires: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Retrieve all beds, and all bed assignments, by a given date.
		/// </summary>
		/// <param name="startUp">'true' = first call to the method; so include all beds; 'false' = not first call.</param>
		/// <param name="asOfDate">The effective date for the assignments to be retrieved.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetBedAssignmentData( bool startUp, DateTime asOfDate, string connectString )
		{
			DataSet results = new DataSet( "BedAssignmentData" );

			DataTable dt;
			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;

				try
				{
					conn.Open();

					// Beds is loaded only on the first call. Later calls return just the
					// Assignments table.
					if( startUp )
					{
						dt = new DataTable( "Beds" );
						cmd.CommandText = "proc_GetAllBeds";
						using( SqlDataReader reader = cmd.ExecuteReader() )
						{
							dt.Load( reader );
							reader.Close();
							results.Tables.Add( dt );
						}
					}

					dt = new DataTable( "Assignments" );
					cmd.CommandText = "proc_GetBedAssignments";
					// The parameter is added only after proc_GetAllBeds has run, so that procedure
					// is called without it.
					cmd.Parameters.AddWithValue( "@AsOfDate", asOfDate );
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
						results.Tables.Add( dt );
					}
				}
				catch( SqlException ex )
				{
					// A failure in the second query also discards the Beds table already loaded,
					// so the caller gets null rather than a partial set.
					results = null;
					AppendLog( "Error retrieving beds/assignment data: " + ex.Message );
				}
				catch( Exception ex )
				{
					results = null;
					AppendLog( "Error retrieving beds/assignment data: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return results;
		}

		#endregion

		#region Report Queries

		/// <summary>
		/// Retrieve the notes for specific client for a date range .
		/// </summary>
		/// <param name="clientID">The client's ID.</param>
		/// <param name="clientNotes">True = include client notes.</param>
		/// <param name="sessionNotes">True = include session notes.</param>
		/// <param name="fromDate">The start date for the retrieval. Times are ignored.</param>
		/// <param name="toDate">The end date for the retrieval. Times are ignored.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetNotesIndividual( int clientID, ClientType clientType, bool clientNotes, bool sessionNotes, DateTime fromDate, DateTime toDate, string connectString )
		{
			AdjustSelectionDates( ref fromDate, ref toDate );

			DataTable dt = new DataTable( "Notes" );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetNotesIndividual";
				cmd.Parameters.AddWithValue( "@ClientID", clientID );
				cmd.Parameters.AddWithValue( "@ClientTypeID", ( int ) clientType );
				cmd.Parameters.AddWithValue( "@ClientNotes", clientNotes );
				cmd.Parameters.AddWithValue( "@SessionNotes", sessionNotes );
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving individual notes: " + ex.Message );
				}
				catch( Exception ex )
				{
					AppendLog( "Error retrieving individual notes: " + ex.Message );
					dt = null;
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Retrieve the information release lists.
		/// </summary>
		/// <param name="fromDate">Optional. The starting date for the release selections. Used to determine released intakes/</param>
		/// <param name="toDate">Optional. The ending date for the release selections. Used to determine released intakes.</param>
		/// <param name="startUp">True = called by BeginInits() in a report.</param>
		/// <param name="haveAllParticipants">True = already have all needed client data.</param>
		/// <param name="byEditDate">True = Date selection method is by edit date. False = date type is by event date.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetInfoReleaseLists( DateTime fromDate, DateTime toDate, bool startUp, bool haveAllParticipants, bool byEditDate, string connectString )
		{
			DataSet ds = new DataSet( "ReleaseLists" );

			AdjustSelectionDates( ref fromDate, ref toDate );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				// These two date parameters stay on the command and are sent to both the
				// participant query and the release query.
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();

					if( !haveAllParticipants )
					{
						// The participant procedure returns three result sets. IntakeData is named
						// here only so it can be dropped after loading.
						string[] tables = new string[] { "Participants", "OptionalIDs", "IntakeData" };
						cmd.CommandText = ! byEditDate ?
							"proc_GetActivityParticipants" :
							"proc_GetActivityParticipantsByEditDate";
						using( SqlDataReader reader = cmd.ExecuteReader() )
						{
							ds.Load( reader, LoadOption.OverwriteChanges, tables );
							reader.Close();
							ds.Tables.Remove( ds.Tables["IntakeData"] );
						}
					}

					cmd.CommandText = "proc_GetInfoReleases";
					// This procedure takes the inverse flag: true means selection by event date,
					// so the caller's byEditDate is negated.
					cmd.Parameters.AddWithValue( "@ByEventDate", ! byEditDate );
					DataTable dt = new DataTable( "InfoReleases" );
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
						ds.Tables.Add( dt );
					}

					if( startUp )
					{
						string[] tables = new string[] { "ReleaseTypes", "InfoEntities"};
						// The lookup procedure runs with no parameters, so the dates and flag
						// added earlier are cleared first.
						cmd.Parameters.Clear();
						cmd.CommandText = "proc_GetInfoReleaseLookups";
						// The lookups load into a separate set and Merge then copies ReleaseTypes
						// and InfoEntities into the result.
						DataSet lookups = new DataSet();
						using( SqlDataReader reader = cmd.ExecuteReader() )
						{
							lookups.Load( reader, LoadOption.OverwriteChanges, tables );
							reader.Close();
						}
						ds.Merge( lookups );
					}
				}
				catch( SqlException ex )
				{
					ds = null;
					AppendLog( "Error retrieving release lists: " + ex.Message );
				}
				catch( Exception ex )
				{
					ds = null;
					AppendLog( "Error retrieving release lists: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Retrieve all assessments, assessment items/scores, and assessment item types.
		/// </summary>
		/// <param name="fromDate">Optional. The starting date for the assessment selections. Used to determine assessed clients.</param>
		/// <param name="toDate">Optional. The ending date for the assessment selections. Used to determine assessed clients.</param>
		/// <param name="startUp">True = called by BeginInits() in a report.</param>
		/// <param name="haveAllClients">True = already have all needed client data.</param>
		/// <param name="byEditDate">True = Date selection method is by edit date. False = date type is by event date.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetAssessmentLists( DateTime fromDate, DateTime toDate, bool startUp, bool haveAllClients, bool byEditDate, string connectString )
		{
			DataSet ds = new DataSet( "AssessmentLists" );

			AdjustSelectionDates( ref fromDate, ref toDate );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();
					if( ! haveAllClients )
					{
						// Unlike the release and note lists, IntakeData stays in the result here.
						// The second table is named OptionalIdentifiers, not OptionalIDs.
						string[] tables = new string[] { "Participants", "OptionalIdentifiers", "IntakeData" };
						// The ternary is written the other way round from the release lists, but
						// it maps byEditDate to the same procedures.
						cmd.CommandText = byEditDate ?
							"proc_GetActivityParticipantsByEditDate" :
							"proc_GetActivityParticipants";
						using( SqlDataReader reader = cmd.ExecuteReader() )
						{
							ds.Load( reader, LoadOption.OverwriteChanges, tables );
							reader.Close();
						}
					}

					cmd.CommandText = "proc_GetAssessments";
					// This procedure takes byEditDate as given, not inverted as in the release and
					// note queries.
					cmd.Parameters.AddWithValue( "@ByEditDate", byEditDate );
					DataTable dt = new DataTable( "Assessments" );
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
						ds.Tables.Add( dt );
					}

					if( startUp )
					{
						// Item types are fetched only at start-up and without any parameters.
						cmd.Parameters.Clear();
						cmd.CommandText = "proc_GetAssessmentItems";
						dt = new DataTable( "Items" );
						using( SqlDataReader reader = cmd.ExecuteReader() )
						{
							dt.Load( reader );
							reader.Close();
							ds.Tables.Add( dt );
						}
					}
				}
				catch( SqlException ex )
				{
					ds = null;
					AppendLog( "Error retrieving assessment data: " + ex.Message );
				}
				catch( Exception ex )
				{
					AppendLog( "Error retrieving assessment data: " + ex.Message );
					ds = null;
				}
				finally
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Retrieve client notes for a date range.
		/// </summary>
		/// <param name="fromDate">Optional. The starting date for the note selections. Used to determine note participants.</param>
		/// <param name="toDate">Optional. The ending date for the note selections. Used to determine note participants.</param>
		/// <param name="haveAllClients">True = already have all needed client data.</param>
		/// <param name="byEditDate">True = Date selection method is by edit date. False = date type is by event date.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetNoteLists( DateTime fromDate, DateTime toDate, bool haveAllClients, bool byEditDate, string connectString )
		{
			DataSet ds = new DataSet( "NoteLists" );

			AdjustSelectionDates( ref fromDate, ref toDate );

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue( "@FromDate", fromDate );
				cmd.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					conn.Open();
					if( ! haveAllClients )
					{
						// true for byEditDate selects the edit-date procedure. The date bounds
						// already on the command go to either one.
						cmd.CommandText = ! byEditDate ?
							"proc_GetActivityClients" :
							"proc_GetActivityClientsByEditDate";
						// Six result sets are named in procedure order. IntakeData is dropped
						// after loading, so five client tables remain.
						string[] tables = new string[] { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };
						using( SqlDataReader reader = cmd.ExecuteReader() )
						{
							ds.Load( reader, LoadOption.OverwriteChanges, tables );
							reader.Close();
							ds.Tables.Remove( ds.Tables["IntakeData"] );
						}
					}

					cmd.CommandText = "proc_GetClientNotes";
					// This flag is inverted: true selects notes by note date.
					cmd.Parameters.AddWithValue( "@ByNoteDate", ! byEditDate );
					DataTable dt = new DataTable( "Notes" );
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
						ds.Tables.Add( dt );
					}
				}
				catch( SqlException ex )
				{
					ds = null;
					AppendLog( "Error retrieving note lists: " + ex.Message );
				}
				catch( Exception ex )
				{
					ds = null;
					AppendLog( "Error retrieving note lists: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return ds;
		}

		/// <summary>
		/// Retrieve intake tasks and phases.
		/// </summary>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetIntakeTasksAndPhases( string connectString )
		{
			string[] tables = new string[] { "ParticipantTasks", "ParticipantPhases", "Tasks", "Phases" };
			return GetDataSet(
				connectString,
				tables,
				"TasksAndPhases",
				"proc_GetTaskAndPhaseStatus",
				"Error retrieving intake tasks and phases:"
			);
		}

		/// <summary>
		/// Retrieve all records of a given type that were marked as deleted.
		/// </summary>
		/// <param name="recordType">The type of record to retrieve.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetDeletedRecords( RecordType recordType, string connectString )
		{
			// The table is named after the record type, e.g. "Intake", so callers can tell results
			// apart by TableName.
			DataTable dt = new DataTable( recordType.ToString() );
			string proc;

			switch( recordType )
			{
			case RecordType.Abuser:
				proc = "proc_GetDeletedAbusers";
				break;
			case RecordType.AbuserAlert:
				proc = "proc_GetDeletedAbuserAlerts";
				break;
			case RecordType.AbuserIntake:
				proc = "proc_GetDeletedAbuserIntakes";
				break;
			case RecordType.Alias:
				proc = "proc_GetDeletedAliases";
				break;
			case RecordType.Call:
				proc = "proc_GetDeletedCalls";
				break;
			case RecordType.Child:
				proc = "proc_GetDeletedChildren";
				break;
			case RecordType.ChildAlias:
				proc = "proc_GetDeletedChildAliases";
				break;
			case RecordType.ChildIntake:
				proc = "proc_GetDeletedChildIntakes";
				break;
			case RecordType.Credential:
				proc = "proc_GetDeletedCredentials";
				break;
			case RecordType.EmergencyContact:
				proc = "proc_GetDeletedEmergencyContacts";
				break;
			case RecordType.Grant:
				proc = "proc_GetDeletedGrants";
				break;
			case RecordType.Grantor:
				proc = "proc_GetDeletedGrantors";
				break;
			case RecordType.InformationRelease:
				proc = "proc_GetDeletedInfoReleases";
				break;
			case RecordType.Intake:
				proc = "proc_GetDeletedIntakes";
				break;
			case RecordType.Note:
				proc = "proc_GetDeletedNotes";
				break;
			case RecordType.Participant:
				proc = "proc_GetDeletedParticipants";
				break;

			case RecordType.Presentation:
				proc = "proc_GetDeletedPresentations";
				break;
			case RecordType.Questionnaire:
				proc = "proc_GetDeletedQuestionnaires";
				break;
			case RecordType.Referral:
				proc = "proc_GetDeletedReferrals";
				break;
			case RecordType.ReportNarrative:
				proc = "proc_GetDeletedReportNarratives";
				break;
			case RecordType.ServiceSession:
				proc = "proc_GetDeletedServiceSessions";
				break;
			case RecordType.StaffMember:
				proc = "proc_GetDeletedStaff";
				break;
			case RecordType.Survey:
				proc = "proc_GetDeletedSurveys";
				break;
			case RecordType.TrainingSession:
				proc = "proc_GetDeletedTrainingSessions";
				break;
			case RecordType.VolunteerActivity:
				proc = "proc_GetDeletedVolunteerActivities";
				break;
			case RecordType.Assessment:
				proc = "proc_GetDeletedAssessments";
				break;
			case RecordType.CommunityMember:
				proc = "proc_GetDeletedCommunityMembers";
				break;
			case RecordType.Intervention:
				proc = "proc_GetDeletedInterventions";
				break;
			case RecordType.ParticipantFile:
				proc = "proc_GetDeletedParticipantFiles";
				break;

			// An unsupported type is logged and returns null without opening a connection.
			default:
				dt = null;
				AppendLog( "Deleted record: unsupported record type '" + recordType.ToString() + "'." );
				return dt;
			}

			using( SqlConnection conn = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand cmd = conn.CreateCommand() )
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = proc;

				try
				{
					conn.Open();
					using( SqlDataReader reader = cmd.ExecuteReader() )
					{
						dt.Load( reader );
						reader.Close();
					}
				}
				catch( SqlException ex )
				{
					dt = null;
					AppendLog( "Error retrieving deleted records: " + ex.Message );
				}
				catch( Exception ex )
				{
					dt = null;
					AppendLog( "Error retrieving deleted records: " + ex.Message );
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		#endregion
	}
}
