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
			AdjustSelectionDates( ref fromDate, ref toDate );

			DataTable d = new DataTable( "Calls" );

			using(SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using(SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetUnlinkedIntakeCalls";
				m.Parameters.AddWithValue( "@FromDate", fromDate );
				m.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving unlinked calls: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving unlinked calls: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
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

			DataTable d = new DataTable( "Intakes" );

			using(SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using(SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetUnlinkedIntakes";
				m.Parameters.AddWithValue( "@FromDate", fromDate );
				m.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving unlinked intakes: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving unlinked intakes: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
		}

		/// <summary>
		/// Retrieve all current beds and current assignments (all currently assigned beds).
		/// </summary>
		/// <param name="entryDate">Current date.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetCurrentBedsAndAssignments( DateTime entryDate, string connectString )
		{
			DataSet s = new DataSet( "BedsAndAssignments" );
			string[] t = new string[] { "Beds", "Occupants" };

			using ( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using ( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetCurrentBedsAndAssignments";
				m.Parameters.AddWithValue( "@EntryDate", entryDate );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						s.Load( r, LoadOption.OverwriteChanges, t );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					s = null;
					AppendLog( "Error retrieving current beds: " + x.Message );
				}
				catch( Exception x )
				{
					s = null;
					AppendLog( "Error retrieving current beds: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return s;
		}

		/// <summary>
		/// Retrieve all intakes for a given client.
		/// </summary>
		/// <param name="clientID">The client's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetClientIntakes( int clientID, ClientType clientType, string connectString )
		{
			DataTable d = new DataTable( "Intakes" );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetClientIntakes";
				m.Parameters.AddWithValue( "@ClientID", clientID );
				m.Parameters.AddWithValue( "@ClientTypeID", ( int ) clientType );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving intakes: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving intakes: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
		}

		/// <summary>
		/// Retrieve the services and referrals for an intake.
		/// </summary>
		/// <param name="clientType">The type of client the intake is for (participant, abuser, or community member).</param>
		/// <param name="intakeID">The intake's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetIntakeServicesAndReferrals( ClientType clientType, int intakeID, string connectString )
		{
			DataSet d = new DataSet( "IntakeServicesAndReferrals" );
			string[] t = new string[] { "Services", "Referrals" };

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetIntakeServicesAndReferrals";
				m.Parameters.AddWithValue( "@IntakeID", intakeID );
				m.Parameters.AddWithValue( "@ClientType", ( int ) clientType );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r, LoadOption.OverwriteChanges, t );
						r.Close();
					}

					DataTable s = d.Tables["Services"];
					DataTable s2 = s.Clone();
					s2.TableName = "Services";
					s2.Columns["StaffName"].ReadOnly = false;
					s2.Columns["StaffName"].MaxLength = -1;
					int j = 0;
					DataRow u = s2.NewRow();
					foreach( DataRow w in s.Rows )
					{
						if( ( int ) w["SessionID"] != j )
						{
							j = ( int ) w["SessionID"];
							u = s2.NewRow();
							u.ItemArray = w.ItemArray;
							s2.Rows.Add( u );
						}
						else
						{
							u["StaffName"] = ( string ) u["StaffName"] + "; " + ( string ) w["StaffName"];
						}
					}

					DataTable r2 = d.Tables["Referrals"];
					DataTable r3 = r2.Clone();
					r3.TableName = "Referrals";
					r3.Columns["StaffName"].ReadOnly = false;
					r3.Columns["StaffName"].MaxLength = -1;
					int y = 0;
					u = r3.NewRow();
					foreach( DataRow z in r2.Rows )
					{
						if( ( int ) z["ReferralID"] != y )
						{
							y = ( int ) z["ReferralID"];
							u = r3.NewRow();
							u.ItemArray = z.ItemArray;
							r3.Rows.Add( u );
						}
						else
						{
							u["StaffName"] = ( string ) u["StaffName"] + "; " + ( string ) z["StaffName"];
						}
					}

					d = new DataSet( "IntakeServicesAndReferrals" );
					d.Tables.Add( s2 );
					d.Tables.Add( r3 );
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving intake services/referrals: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving intake services/referrals: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
		}

		/// <summary>
		/// Retrieve the survey results for an intake.
		/// </summary>
		/// <param name="intakeID">The intake's ID.</param>
		/// <param name="connectString">The database connection string.</param>
		public DataTable GetSurveyResults( int intakeID, string connectString )
		{
			DataTable d = new DataTable( "Surveys" );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandText = "proc_GetSurveyResults";
				m.CommandType = CommandType.StoredProcedure;
				m.Parameters.AddWithValue( "@IntakeID", intakeID );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving survey results: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving survey results: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
		}

		/// <summary>
		/// Retrieve all surveys, survey questions, survey narratives, and goals.
		/// </summary>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetSurveyLists( string connectString )
		{
			string[] t = new string[] { "Surveys", "Grants", "Questions", "Goals", "SurveyQuestions", "SurveyNarratives", "GrantSurveys" };
			return GetDataSet(
				connectString,
				t,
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
			DataTable d = new DataTable( "Questionnaires" );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetIntakeQuestionnaires";
				m.Parameters.AddWithValue( "@IntakeID", intakeID );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving intake questionnaires: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving intake questionnaires: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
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
			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;

				try
				{
					c.Open();

					if( startUp )
					{
						dt = new DataTable( "Beds" );
						m.CommandText = "proc_GetAllBeds";
						using( SqlDataReader r = m.ExecuteReader() )
						{
							dt.Load( r );
							r.Close();
							results.Tables.Add( dt );
						}
					}

					dt = new DataTable( "Assignments" );
					m.CommandText = "proc_GetBedAssignments";
					m.Parameters.AddWithValue( "@AsOfDate", asOfDate );
					using( SqlDataReader r = m.ExecuteReader() )
					{
						dt.Load( r );
						r.Close();
						results.Tables.Add( dt );
					}
				}
				catch( SqlException x )
				{
					results = null;
					AppendLog( "Error retrieving beds/assignment data: " + x.Message );
				}
				catch( Exception x )
				{
					results = null;
					AppendLog( "Error retrieving beds/assignment data: " + x.Message );
				}
				finally
				{
					c.Close();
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

			DataTable d = new DataTable( "Notes" );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = "proc_GetNotesIndividual";
				m.Parameters.AddWithValue( "@ClientID", clientID );
				m.Parameters.AddWithValue( "@ClientTypeID", ( int ) clientType );
				m.Parameters.AddWithValue( "@ClientNotes", clientNotes );
				m.Parameters.AddWithValue( "@SessionNotes", sessionNotes );
				m.Parameters.AddWithValue( "@FromDate", fromDate );
				m.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving individual notes: " + x.Message );
				}
				catch( Exception x )
				{
					AppendLog( "Error retrieving individual notes: " + x.Message );
					d = null;
				}
				finally
				{
					c.Close();
				}
			}

			return d;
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
			DataSet s = new DataSet( "ReleaseLists" );

			AdjustSelectionDates( ref fromDate, ref toDate );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.Parameters.AddWithValue( "@FromDate", fromDate );
				m.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					c.Open();

					if( !haveAllParticipants )
					{
						string[] t = new string[] { "Participants", "OptionalIDs", "IntakeData" };
						m.CommandText = ! byEditDate ?
							"proc_GetActivityParticipants" :
							"proc_GetActivityParticipantsByEditDate";
						using( SqlDataReader r = m.ExecuteReader() )
						{
							s.Load( r, LoadOption.OverwriteChanges, t );
							r.Close();
							s.Tables.Remove( s.Tables["IntakeData"] );
						}
					}

					m.CommandText = "proc_GetInfoReleases";
					m.Parameters.AddWithValue( "@ByEventDate", ! byEditDate );
					DataTable t2 = new DataTable( "InfoReleases" );
					using( SqlDataReader r = m.ExecuteReader() )
					{
						t2.Load( r );
						r.Close();
						s.Tables.Add( t2 );
					}

					if( startUp )
					{
						string[] t = new string[] { "ReleaseTypes", "InfoEntities"};
						m.Parameters.Clear();
						m.CommandText = "proc_GetInfoReleaseLookups";
						DataSet r2 = new DataSet();
						using( SqlDataReader r = m.ExecuteReader() )
						{
							r2.Load( r, LoadOption.OverwriteChanges, t );
							r.Close();
						}
						s.Merge( r2 );
					}
				}
				catch( SqlException x )
				{
					s = null;
					AppendLog( "Error retrieving release lists: " + x.Message );
				}
				catch( Exception x )
				{
					s = null;
					AppendLog( "Error retrieving release lists: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return s;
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
			DataSet s = new DataSet( "AssessmentLists" );

			AdjustSelectionDates( ref fromDate, ref toDate );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.Parameters.AddWithValue( "@FromDate", fromDate );
				m.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					c.Open();
					if( ! haveAllClients )
					{
						string[] t = new string[] { "Participants", "OptionalIdentifiers", "IntakeData" };
						m.CommandText = byEditDate ?
							"proc_GetActivityParticipantsByEditDate" :
							"proc_GetActivityParticipants";
						using( SqlDataReader r = m.ExecuteReader() )
						{
							s.Load( r, LoadOption.OverwriteChanges, t );
							r.Close();
						}
					}

					m.CommandText = "proc_GetAssessments";
					m.Parameters.AddWithValue( "@ByEditDate", byEditDate );
					DataTable t2 = new DataTable( "Assessments" );
					using( SqlDataReader r = m.ExecuteReader() )
					{
						t2.Load( r );
						r.Close();
						s.Tables.Add( t2 );
					}

					if( startUp )
					{
						m.Parameters.Clear();
						m.CommandText = "proc_GetAssessmentItems";
						t2 = new DataTable( "Items" );
						using( SqlDataReader r = m.ExecuteReader() )
						{
							t2.Load( r );
							r.Close();
							s.Tables.Add( t2 );
						}
					}
				}
				catch( SqlException x )
				{
					s = null;
					AppendLog( "Error retrieving assessment data: " + x.Message );
				}
				catch( Exception x )
				{
					AppendLog( "Error retrieving assessment data: " + x.Message );
					s = null;
				}
				finally
				{
					c.Close();
				}
			}

			return s;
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
			DataSet s = new DataSet( "NoteLists" );

			AdjustSelectionDates( ref fromDate, ref toDate );

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.Parameters.AddWithValue( "@FromDate", fromDate );
				m.Parameters.AddWithValue( "@ToDate", toDate );

				try
				{
					c.Open();
					if( ! haveAllClients )
					{
						m.CommandText = ! byEditDate ?
							"proc_GetActivityClients" :
							"proc_GetActivityClientsByEditDate";
						string[] t = new string[] { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };
						using( SqlDataReader r = m.ExecuteReader() )
						{
							s.Load( r, LoadOption.OverwriteChanges, t );
							r.Close();
							s.Tables.Remove( s.Tables["IntakeData"] );
						}
					}

					m.CommandText = "proc_GetClientNotes";
					m.Parameters.AddWithValue( "@ByNoteDate", ! byEditDate );
					DataTable t2 = new DataTable( "Notes" );
					using( SqlDataReader r = m.ExecuteReader() )
					{
						t2.Load( r );
						r.Close();
						s.Tables.Add( t2 );
					}
				}
				catch( SqlException x )
				{
					s = null;
					AppendLog( "Error retrieving note lists: " + x.Message );
				}
				catch( Exception x )
				{
					s = null;
					AppendLog( "Error retrieving note lists: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return s;
		}

		/// <summary>
		/// Retrieve intake tasks and phases.
		/// </summary>
		/// <param name="connectString">The database connection string.</param>
		public DataSet GetIntakeTasksAndPhases( string connectString )
		{
			string[] t = new string[] { "ParticipantTasks", "ParticipantPhases", "Tasks", "Phases" };
			return GetDataSet(
				connectString,
				t,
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
			DataTable d = new DataTable( recordType.ToString() );
			string s;

			switch( recordType )
			{
			case RecordType.Abuser:
				s = "proc_GetDeletedAbusers";
				break;
			case RecordType.AbuserAlert:
				s = "proc_GetDeletedAbuserAlerts";
				break;
			case RecordType.AbuserIntake:
				s = "proc_GetDeletedAbuserIntakes";
				break;
			case RecordType.Alias:
				s = "proc_GetDeletedAliases";
				break;
			case RecordType.Call:
				s = "proc_GetDeletedCalls";
				break;
			case RecordType.Child:
				s = "proc_GetDeletedChildren";
				break;
			case RecordType.ChildAlias:
				s = "proc_GetDeletedChildAliases";
				break;
			case RecordType.ChildIntake:
				s = "proc_GetDeletedChildIntakes";
				break;
			case RecordType.Credential:
				s = "proc_GetDeletedCredentials";
				break;
			case RecordType.EmergencyContact:
				s = "proc_GetDeletedEmergencyContacts";
				break;
			case RecordType.Grant:
				s = "proc_GetDeletedGrants";
				break;
			case RecordType.Grantor:
				s = "proc_GetDeletedGrantors";
				break;
			case RecordType.InformationRelease:
				s = "proc_GetDeletedInfoReleases";
				break;
			case RecordType.Intake:
				s = "proc_GetDeletedIntakes";
				break;
			case RecordType.Note:
				s = "proc_GetDeletedNotes";
				break;
			case RecordType.Participant:
				s = "proc_GetDeletedParticipants";
				break;

			case RecordType.Presentation:
				s = "proc_GetDeletedPresentations";
				break;
			case RecordType.Questionnaire:
				s = "proc_GetDeletedQuestionnaires";
				break;
			case RecordType.Referral:
				s = "proc_GetDeletedReferrals";
				break;
			case RecordType.ReportNarrative:
				s = "proc_GetDeletedReportNarratives";
				break;
			case RecordType.ServiceSession:
				s = "proc_GetDeletedServiceSessions";
				break;
			case RecordType.StaffMember:
				s = "proc_GetDeletedStaff";
				break;
			case RecordType.Survey:
				s = "proc_GetDeletedSurveys";
				break;
			case RecordType.TrainingSession:
				s = "proc_GetDeletedTrainingSessions";
				break;
			case RecordType.VolunteerActivity:
				s = "proc_GetDeletedVolunteerActivities";
				break;
			case RecordType.Assessment:
				s = "proc_GetDeletedAssessments";
				break;
			case RecordType.CommunityMember:
				s = "proc_GetDeletedCommunityMembers";
				break;
			case RecordType.Intervention:
				s = "proc_GetDeletedInterventions";
				break;
			case RecordType.ParticipantFile:
				s = "proc_GetDeletedParticipantFiles";
				break;

			default:
				d = null;
				AppendLog( "Deleted record: unsupported record type '" + recordType.ToString() + "'." );
				return d;
			}

			using( SqlConnection c = new SqlConnection( serverInfo + Credentials( connectString ) ) )
			using( SqlCommand m = c.CreateCommand() )
			{
				m.CommandType = CommandType.StoredProcedure;
				m.CommandText = s;

				try
				{
					c.Open();
					using( SqlDataReader r = m.ExecuteReader() )
					{
						d.Load( r );
						r.Close();
					}
				}
				catch( SqlException x )
				{
					d = null;
					AppendLog( "Error retrieving deleted records: " + x.Message );
				}
				catch( Exception x )
				{
					d = null;
					AppendLog( "Error retrieving deleted records: " + x.Message );
				}
				finally
				{
					c.Close();
				}
			}

			return d;
		}

		#endregion
	}
}
