/*
 * Thin server-side wrappers turn user administration, index maintenance, lookup lists,
 * duplicate-birthdate checks and generic queries into SQL Server calls, mostly stored procedures.
 * Each public method builds its connection string from the shared DataManager.serverInfo
 * (Globals.ServerInfo in RetrieveLookups) plus Credentials(connectString), opens a fresh
 * connection, and closes it in a finally block. Failures are caught: some methods return null and
 * write to AppendLog, and others return a MethodResult or SaveResult with OK false and a message.
 * SaveUser calls DeleteUser first when the user is orphaned, so the two share the role and login
 * naming rules ("SysAdmin" versus database roles).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;

namespace RaltaZo.Server
{
	internal partial class DataManager : RaltaZo.Shared.IDataManager
	{
		/// <summary>
		/// Builds one row per login. Sysadmin server-role members come first, then members of five
		/// application database roles, and finally the Orphan flag is set on matching rows; returns
		/// null if any SqlException occurs.
		/// </summary>
		public DataTable GetUsers(string connectString)
		{
			DataTable oDataTable = new DataTable("Users");
			// Names already placed in the table; checked in both role passes so each member
			// appears once, and a sysadmin who also holds a database role keeps "SysAdmin".
			List<string> oList = new List<string>();

			oDataTable.Columns.Add(new DataColumn("DbRole", typeof(string)));
			oDataTable.Columns.Add(new DataColumn("MemberName", typeof(string)));
			oDataTable.Columns.Add(new DataColumn("Orphan", typeof(bool)));
			// Every row starts as not orphaned; only the third query can set it to true.
			oDataTable.Columns["Orphan"].DefaultValue = false;
			
			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				try
				{
					oSqlCommand.CommandText = "sp_helpsrvrolemember";
					oSqlConnection.Open();
					string sMemberName;
					string sServerRole;
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						while (oSqlDataReader.Read())
						{
							sMemberName = (string)oSqlDataReader["MemberName"];
							sServerRole = (string)oSqlDataReader["ServerRole"];
							// Keeps only sysadmin members whose names contain no backslash, so
							// domain-style names such as DOMAIN\name are skipped; repeats are
							// ignored.
							if (!oList.Contains(sMemberName) && sServerRole == "sysadmin" && !sMemberName.Contains(@"\"))
							{
								oList.Add(sMemberName);
								DataRow oRow = oDataTable.NewRow();
								oRow["MemberName"] = sMemberName;
								oRow["DbRole"] = "SysAdmin";
								oDataTable.Rows.Add(oRow);
							}
						}
						oSqlDataReader.Close();
					}
					
					// Reuses the same command, still of stored-procedure type, to list database
					// role members.
					oSqlCommand.CommandText = "sp_helprolemember";
					string dbRole;
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						while (oSqlDataReader.Read())
						{
							dbRole = (string)oSqlDataReader["DbRole"];
							// Only these five role names are reported; members of any other role,
							// such as db_backupoperator granted in SaveUser, are not added.
							if (dbRole == "ClientDataUser" ||
								dbRole == "HotlineUser" ||
								dbRole == "LimitedUser" ||
								dbRole == "ReadOnlyUser" ||
								dbRole == "StaffDataUser")
							{
								sMemberName = (string)oSqlDataReader["MemberName"];
								if (!oList.Contains(sMemberName))
								{
									DataRow oRow = oDataTable.NewRow();
									oRow["MemberName"] = sMemberName;
									oRow["DbRole"] = dbRole;
									oDataTable.Rows.Add(oRow);
									oList.Add(sMemberName);
								}
							}
						}
						oSqlDataReader.Close();
					}

					// Switches to text because the orphan check is an inline query rather than a
					// procedure.
					oSqlCommand.CommandType = CommandType.Text;
					// Finds SQL users in the current database whose SID has no matching server
					// login, meaning the login was dropped or the database came from another
					// server.
					oSqlCommand.CommandText = "SELECT dp.name AS Orphan " +
						"FROM sys.database_principals AS dp " +
						"LEFT JOIN sys.server_principals AS sp " +
						"    ON dp.SID = sp.SID " +
						"WHERE sp.SID IS NULL " +
						"    AND authentication_type_desc = 'INSTANCE' " +
						"    AND dp.type_desc = 'SQL_USER'";
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						while (oSqlDataReader.Read())
						{
							string sre = (string)oSqlDataReader["Orphan"];
							// Orphans are only flagged on rows already collected; an orphan in
							// none of the listed roles is not added.
							if (oList.Contains(sre))
							{
								// Doubles apostrophes so the name stays a valid string literal
								// inside the DataTable filter expression, e.g. a'b becomes 'a''b'.
								DataRow[] select = oDataTable.Select("MemberName = '" + sre.Replace("'", "''") + "'");
								if(select.Length > 0)
								{
									select[0]["Orphan"] = true;
								}
							}
						}
					}
				}
				catch (SqlException ex)
				{
					AppendLog("Error retrieving users: " + ex.Message);
					// Any rows already collected are discarded; callers get null rather than a
					// partial list.
					oDataTable = null;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return oDataTable;
		}//GetUsers

		/// <summary>
		/// Creates a login or alters an existing one, depending on user.IsNew. Sysadmins get the
		/// sysadmin server role; other users get database access, their role and db_backupoperator.
		/// An orphaned user is deleted and re-created first.
		/// </summary>
		public RaltaZo.Shared.MethodResult SaveUser(RaltaZo.Shared.User user, string connectString)
		{
			RaltaZo.Shared.MethodResult methodResult = new RaltaZo.Shared.MethodResult(true);
			if (user.IsOrphan)
			{
				// An orphan has a database user without a server login, so it is removed entirely
				// and then rebuilt through the new-user path below.
				methodResult = DeleteUser(user, connectString);
				if (!methodResult.OK)
				{
					methodResult.Message = "Unable to delete 'orphaned' user before re-creating." + Environment.NewLine + methodResult.Message;
					return methodResult;
				}
				// Forces the creation branch even if the caller marked the user as existing.
				user.IsNew = true;
			}

			SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString));
			SqlCommand oSqlCommand = oSqlConnection.CreateCommand();
			oSqlCommand.CommandType = CommandType.StoredProcedure;
			if (user.IsNew)
			{
				oSqlCommand.CommandText = "sp_addlogin";
				// This parameter object is kept because it is added again to the sp_grantdbaccess
				// call after the collection is cleared.
				SqlParameter oSqlParameter = oSqlCommand.Parameters.Add("@loginame", SqlDbType.NVarChar, 128);
				oSqlParameter.Value = user.UserName;
				oSqlCommand.Parameters.Add("@passwd", SqlDbType.NVarChar, 128).Value = user.Password;
				// New logins default to the RaltaZo database.
				oSqlCommand.Parameters.AddWithValue("@defdb", "RaltaZo");
				try
				{
					oSqlConnection.Open();
					oSqlCommand.ExecuteScalar();
				}
				catch (SqlException oSqlException)
				{
					// SQL error 15025 (the login already exists) is tolerated for non-sysadmin
					// users, so an existing login is reused and given database access. A sysadmin,
					// or any other error, stops here. The connection opened above stays open for
					// the next calls.
					if (oSqlException.Number != 15025 || (oSqlException.Number == 15025 && user.DbRole == "SysAdmin"))
					{
						methodResult.Message = "Unable to create new login." + Environment.NewLine + oSqlException.Message;
						methodResult.OK = false;
						oSqlConnection.Close();
						return methodResult;
					}
				}

				oSqlCommand.Parameters.Clear();
				if (user.DbRole != "SysAdmin")
				{

					oSqlCommand.CommandText = "sp_grantdbaccess";
					// Reattaches the saved @loginame parameter, still holding user.UserName,
					// alongside @name_in_db.
					oSqlCommand.Parameters.Add(oSqlParameter);
					oSqlCommand.Parameters.Add("@name_in_db", SqlDbType.NVarChar, 128);
					oSqlCommand.Parameters["@name_in_db"].Value = user.UserName;
					try
					{
						oSqlCommand.ExecuteScalar();
					}
					catch (SqlException oSqlException)
					{
						methodResult.Message = "Unable to grant db access.\n" + oSqlException.Message;
						methodResult.OK = false;
						oSqlConnection.Close();
						return methodResult;
					}
					oSqlCommand.Parameters.Clear();
					oSqlCommand.CommandText = "sp_addrolemember";
					// @rolename is later reassigned in place, so the same command adds the user
					// first to user.DbRole and then to db_backupoperator.
					oSqlCommand.Parameters.AddWithValue("@rolename", user.DbRole);
					oSqlCommand.Parameters.AddWithValue("@membername", user.UserName);
					try
					{
						oSqlCommand.ExecuteScalar();
						//every user gets role to backup his/her own db
						oSqlCommand.Parameters["@rolename"].Value = "db_backupoperator";
						oSqlCommand.ExecuteScalar();

					}
					catch (SqlException oSqlException)
					{
						methodResult.Message = "Unable to assign user role.\n" + oSqlException.Message;
						methodResult.OK = false;
						// The finally block below still closes the connection on this early
						// return.
						return methodResult;
					}
					finally // make sure connection gets closed
					{
						oSqlConnection.Close();
					}
				}
				else
				{
					//add SysAdmin user to sysadmin srvrole
					oSqlCommand.CommandText = "sp_addsrvrolemember";
					// No database user is created for sysadmins; the server role alone gives them
					// access.
					oSqlCommand.Parameters.Add("@loginame", SqlDbType.NVarChar, 128);
					oSqlCommand.Parameters["@loginame"].Value = user.UserName;
					oSqlCommand.Parameters.AddWithValue("@rolename", "sysadmin");
					try
					{
						oSqlCommand.ExecuteScalar();
					}
					catch (SqlException oSqlException)
					{
						methodResult.Message = "Unable to assign user to SysAdmin role." +
							Environment.NewLine +
							oSqlException.Message;
						methodResult.OK = false;
						oSqlConnection.Close();
						return methodResult;
					}
					finally // make sure connection gets closed
					{
						oSqlConnection.Close();
					}
				}
			}
			else
			{
				// Existing users are updated by one procedure that takes old and new role,
				// password and a flag telling whether the password was changed.
				oSqlCommand.CommandText = "proc_AlterLoginSysAdmin";
				oSqlCommand.Parameters.AddWithValue("@MustChange", false);
				oSqlCommand.Parameters.AddWithValue("@Password", user.Password);
				oSqlCommand.Parameters.AddWithValue("@UserName", user.UserName);
				// With no recorded old role, the current role is sent as both old and new, so the
				// procedure sees no role change.
				if (user.OldRole == null)
				{
					oSqlCommand.Parameters.AddWithValue("@OldRole", user.DbRole);
				}
				else
				{
					oSqlCommand.Parameters.AddWithValue("@OldRole", user.OldRole);
				}
				oSqlCommand.Parameters.AddWithValue("@NewRole", user.DbRole);
				oSqlCommand.Parameters.AddWithValue("@PasswordChanged", user.PasswordChanged);
				try
				{
					oSqlConnection.Open();
					oSqlCommand.ExecuteNonQuery();
				}
				catch (SqlException oSqlException)
				{
					// Error 15151 here means the login is missing, so the message tells the user
					// to delete and re-create instead of showing the raw server text.
					if (oSqlException.Number == 15151)
					{
						methodResult.Message = "There is no server login for this user." +
							Environment.NewLine +
							"Delete the user and then re-create as new.";
					}
					else
					{
						methodResult.Message = "Unable to alter user login.\n" + oSqlException.Message;
					}
					methodResult.OK = false;
				}
				catch (Exception oSqlException)
				{
					methodResult.Message = "Unable to alter user login.\n" + oSqlException.Message;
					methodResult.OK = false;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return methodResult;
		}//SaveUser

		/// <summary>
		/// Removes a user in dependency order: role membership, then database user, then server
		/// login for normal users, or server role membership, then login for sysadmins. Returns OK
		/// false with a message on failure.
		/// </summary>
		public RaltaZo.Shared.MethodResult DeleteUser(RaltaZo.Shared.User user, string connectString)
		{
			RaltaZo.Shared.MethodResult methodResult = new RaltaZo.Shared.MethodResult(true);
			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				// Any role other than "SysAdmin" is treated as a database role to drop the member
				// from.
				if (user.DbRole != "SysAdmin")
				{
					try
					{
						oSqlCommand.CommandText = "sp_droprolemember";
						oSqlCommand.Parameters.AddWithValue("@rolename", user.DbRole);
						oSqlCommand.Parameters.AddWithValue("@membername", user.UserName);
						oSqlConnection.Open();
						oSqlCommand.ExecuteNonQuery();

						oSqlCommand.Parameters.Clear();
						oSqlCommand.CommandText = "sp_dropuser";
						oSqlCommand.Parameters.AddWithValue("@name_in_db", user.UserName);
						oSqlCommand.ExecuteNonQuery();
						oSqlCommand.Parameters.Clear();
						oSqlCommand.CommandText = "sp_droplogin";
						oSqlCommand.Parameters.AddWithValue("@loginame", user.UserName);
						oSqlCommand.ExecuteNonQuery();
					}
					catch (SqlException oSqlException)
					{
						// Error 15007 is ignored, per the existing note, so deleting an already
						// removed user still reports success. Steps after the failing one are
						// skipped either way.
						if (oSqlException.Number != 15007) //must have already been deleted
						{
							methodResult.OK = false;
							methodResult.Message = "Error deleting database user.\n" + oSqlException.Message;
						}
					}
					catch (Exception oSqlException)
					{
						methodResult.OK = false;
						methodResult.Message = "Error deleting database user.\n" + oSqlException.Message;
					}
					finally // make sure connection gets closed
					{
						oSqlConnection.Close();
					}
				}
				else
				{
					//drop user from sysadmin server role and delete the login
					oSqlCommand.CommandText = "sp_dropsrvrolemember";
					oSqlCommand.Parameters.AddWithValue("@rolename", "sysadmin");
					oSqlCommand.Parameters.Add("@loginame", SqlDbType.NVarChar, 128);
					oSqlCommand.Parameters["@loginame"].Value = user.UserName;
					try
					{
						oSqlConnection.Open();
						oSqlCommand.ExecuteScalar();
						oSqlCommand.Parameters.Clear();
						oSqlCommand.CommandText = "sp_droplogin";
						oSqlCommand.Parameters.Add("@loginame", SqlDbType.NVarChar, 128);
						oSqlCommand.Parameters["@loginame"].Value = user.UserName;
						oSqlCommand.ExecuteScalar();
					}
					catch (SqlException oSqlException)
					{
						methodResult.OK = false;
						methodResult.Message = "Error deleting SysAdmin user." +
							Environment.NewLine +
							oSqlException.Message;
					}
					finally // make sure connection gets closed
					{
						oSqlConnection.Close();
					}
				}
			}
			return methodResult;
		}//deleteUser

		/// <summary>
		/// Changes the password of the login named in the credentials via sp_password, which
		/// receives no login name. OK false and a message on any failure.
		/// </summary>
		public RaltaZo.Shared.MethodResult ChangePassword(string oldPassword, string newPassword, string connectString)
		{
			global::RaltaZo.Shared.MethodResult methodResult = new RaltaZo.Shared.MethodResult(true);
			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				oSqlCommand.CommandText = "sp_password";
				oSqlCommand.Parameters.AddWithValue("@old", oldPassword);
				oSqlCommand.Parameters.AddWithValue("@new", newPassword);
				try
				{
					oSqlConnection.Open();
					oSqlCommand.ExecuteScalar();
				}
				catch (SqlException oSqlException)
				{
					methodResult.OK = false;
					methodResult.Message = "Error changing password." +
						Environment.NewLine +
						oSqlException.Message;
				}
				catch (Exception oSqlException)
				{
					methodResult.OK = false;
					methodResult.Message = "Error changing password." +
						Environment.NewLine +
						oSqlException.Message;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return methodResult;
		}//changePassword


		/// <summary>
		/// Calls proc_RebuildIndexes once per table name, all on one open connection.
		/// </summary>
		public RaltaZo.Shared.MethodResult RebuildIndexes(string connectString)
		{
			// Fixed list of table names, each passed in turn as @TableName; a table added to the
			// schema is not rebuilt unless listed here.
			string[] tables = new string[] { "AbuserAlertImages", "AbuserAlerts", "AbuserIntakes", "Abusers",
				"Aliases", "AssessmentItems", "Assessments", "Beds",
				"Calls", "CallServices", "Campuses", "ChildAbsences",
				"ChildAliases", "ChildIntakes", "Children", "ClientSessions",
				"CommunityMembers", "Credentials", "DomainStatus", "EmerContacts",
				"Focus", "Goals", "Grantors", "GrantorServices",
				"Grants", "GrantSurveys", "GrantTargets", "HotlineReferrals",
				"InfoEntities", "InfoReleases", "IntakeBeds", "IntakeCalls",
				"IntakePhase", "Intakes", "IntakeStaff", "IntakeTasks",
				"Interventions", "LinkedIntakes", "MatrixDomains", "MatrixStatus",
				"NarrativeResponses", "Notes", "ParticipantFiles", "Participants",
				"Pets", "Phases", "Presentations", "PresentationTopics",
				"Programs", "ProgramServices", "Questionnaires", "QuestionResponses",
				"Questions", "Referrals", "ReleaseEntities", "ReleaseTypes",
				"ReportNarratives", "RHBA", "RoomBedAssignments", "Rooms",
				"ServiceFocus", "ServiceMap", "Services", "SessionNotes",
				"Sessions", "ShelterRequests", "Shelters", "Staff",
				"StaffCallService", "StaffExt", "StaffPresentations", "StaffReferrals",
				"StaffRequirements", "StaffSessions", "StaffTraining", "SurveyNarratives",
				"SurveyQuestions", "Surveys", "TANF", "TangibleGoods",
				"Tasks", "TrainingSessions", "TribalAffiliation", "Trips",
				"Vehicles", "VolunteerActivities", "VolunteerActivity", "xAbuserRelationship",
				"xCallSubject", "xCallType", "xCitizenship", "xClientType",
				"xCounselingResult", "xCounselingStatus", "xCounty", "xCourtOutcome",
				"xEmployment", "xEthnicity", "xExitDestination", "xExitHousing",
				"xExitReason", "xGoodType", "xHotlineReferral", "xHousingType",
				"xIntakeType", "xLanguage", "xLawEnforcementAgency", "xLocation",
				"xMaritalStatus", "xPetType", "xPriorResidence", "xReasonDenied",
				"xReferralSource", "xReferralType", "xReligion", "xRequestOutcome",
				"xReservation", "xReturnStatus", "xServiceLocation", "xShelterType",
				"xSubstanceProblem", "xTask", "xTopic", "xTribe",
				"xTripPurpose", "zShelterData", "zsSettings" };
			RaltaZo.Shared.MethodResult methodResult = new RaltaZo.Shared.MethodResult(true);
			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandText = "proc_RebuildIndexes";
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				SqlParameter oParameter = oSqlCommand.Parameters.Add("@TableName", SqlDbType.VarChar);

				try
				{
					oSqlConnection.Open();
					// The loop sits inside the try, so the first failing table ends the run and
					// the later tables are left untouched.
					for (int i = 0; i < tables.Length; i++)
					{
						oParameter.Value = tables[i];
						oSqlCommand.ExecuteNonQuery();
					}
				}
				catch (SqlException oSqlException)
				{
					methodResult.OK = false;
					methodResult.Message = "Error rebuilding indexes." + Environment.NewLine + oSqlException.Message;
				}
				catch (Exception oSqlException)
				{
					methodResult.OK = false;
					methodResult.Message = "Error rebuilding indexes." + Environment.NewLine + oSqlException.Message;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return methodResult;
		}//RebuildIndexes

		/// <summary>
		/// Opens the connection and passes it to Lookups.RetrieveLookups, which fills the nested
		/// dictionaries; returns null on any exception after logging it.
		/// </summary>
		public Dictionary<string, Dictionary<string, int>> RetrieveLookups(string connectString)
		{
			Dictionary<string, Dictionary<string, int>> dictionaryCollection;
			// Uses Globals.ServerInfo rather than DataManager.serverInfo, unlike the other methods
			// here.
			using (SqlConnection dbConnection = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				try
				{
					dbConnection.Open();
					dictionaryCollection = Lookups.RetrieveLookups(dbConnection);
				}
				catch (Exception ex)
				{
					AppendLog("Error retrieving lookups, " + ex.Message);
					dictionaryCollection = null;
				}
				finally
				{
					dbConnection.Close();
				}
			}
			return dictionaryCollection;
		}//RetrieveLookups

		/// <summary>
		/// Adds an entry to the lookup list named by dictionaryKey and returns the procedure's
		/// return value as the new ID together with the refreshed list, mapping text to ID.
		/// </summary>
		public Tuple<RaltaZo.Shared.SaveResult, Dictionary<string, int>> LookupAddNewEntry(string newEntry, string dictionaryKey, bool other, RaltaZo.Shared.SaveArg saveArg)
		{
			RaltaZo.Shared.SaveResult saveResult = new RaltaZo.Shared.SaveResult(true);
			Dictionary<string, int> dictionary = new Dictionary<string, int>();

			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(saveArg.ConnectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				// The other flag selects a second procedure; both receive the same parameters.
				if (other)
				{
					oSqlCommand.CommandText = "proc_LookupAddOtherEntry";
				}
				else
				{
					oSqlCommand.CommandText = "proc_LookupAddNewEntry";
				}

				oSqlCommand.Parameters.AddWithValue("@DictionaryKey", dictionaryKey);
				oSqlCommand.Parameters.AddWithValue("@NewEntry", newEntry);
				oSqlCommand.Parameters.AddWithValue("@UserName", saveArg.UserName);
				SqlParameter returnParameter = oSqlCommand.Parameters.Add("@ReturnValue", SqlDbType.Int);
				// Receives the procedure's RETURN value, which is read into saveResult.ID.
				returnParameter.Direction = ParameterDirection.ReturnValue;

				try
				{
					oSqlConnection.Open();
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						// An empty result set marks the save as failed, although the return value
						// is still copied into ID afterwards.
						if (oSqlDataReader.HasRows)
						{
							while (oSqlDataReader.Read())
							{
								// Column 0 is the integer ID and column 1 the display text. A
								// repeated text throws from Dictionary.Add, which the generic
								// catch reports as a failed add.
								dictionary.Add(oSqlDataReader.GetString(1), oSqlDataReader.GetInt32(0));
							}
						}
						else
						{
							saveResult.OK = false;
						}
						oSqlDataReader.Close();
					}
					// Return values are only filled in once the reader has been closed, so this
					// read must come after the using block.
					saveResult.ID = (int)returnParameter.Value;
				}
				catch (SqlException ex)
				{
					saveResult.OK = false;
					saveResult.Message = "Unable to add '" + newEntry + "'." + Environment.NewLine + ex.Message;
				}
				catch (Exception ex)
				{
					saveResult.OK = false;
					saveResult.Message = "Unable to add '" + newEntry + "'." + Environment.NewLine + ex.Message;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			// The dictionary is always returned, empty or partly filled on failure, so callers
			// should check saveResult.OK first.
			return new Tuple<RaltaZo.Shared.SaveResult, Dictionary<string, int>>(saveResult, dictionary);
		}//LookupAddNewEntry

		/// <summary>
		/// OK is inverted here: true means other participants share this birthdate, and Message
		/// lists them with a confirmation question. False with an empty message means no match, and
		/// false with text means the check failed.
		/// </summary>
		public RaltaZo.Shared.MethodResult DuplicateDOBs(DateTime dob, string connectString)
		{
			RaltaZo.Shared.MethodResult methodResult = new RaltaZo.Shared.MethodResult(false, "");
			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandText = "proc_DuplicateDOBs";
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				// SmallDateTime holds only dates from 1900-01-01 through 2079-06-06; a birthdate
				// outside that range fails and is reported through the catch.
				oSqlCommand.Parameters.Add("@DOB", SqlDbType.SmallDateTime).Value = dob;
				try
				{
					oSqlConnection.Open();
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						if (oSqlDataReader != null && oSqlDataReader.HasRows)
						{
							methodResult.OK = true;
							StringBuilder sb = new StringBuilder("The following participant(s) have the same DOB, " + dob.ToShortDateString() + ".\n");
							while (oSqlDataReader.Read())
							{
								// Column 0 of each row is appended as one line of the prompt.
								sb.Append(oSqlDataReader.GetSqlString(0) + "\n");
							}
							sb.Append("Is this participant already entered?");
							methodResult.Message = sb.ToString();
						}
						oSqlDataReader.Close();
					}
				}
				catch (Exception oSqlException)
				{
					methodResult.Message = "Unable to check for duplicate DOBs." + Environment.NewLine + oSqlException.Message;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return methodResult; // caller will handle user prompt
		}//DuplicateDOBs

		/// <summary>
		/// Runs proc_ChangeCallToNoShow for one call, passing the acting user name. Returns OK
		/// false with a message on any exception.
		/// </summary>
		public RaltaZo.Shared.MethodResult ChangeCallToNoShow(int callID, RaltaZo.Shared.SaveArg saveArg)
		{
			RaltaZo.Shared.MethodResult methodResult = new RaltaZo.Shared.MethodResult(true, "");

			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(saveArg.ConnectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.StoredProcedure;
				oSqlCommand.CommandText = "proc_ChangeCallToNoShow";

				oSqlCommand.Parameters.AddWithValue("@CallID", callID);
				oSqlCommand.Parameters.AddWithValue("@UserName", saveArg.UserName);
				try
				{
					oSqlConnection.Open();
					oSqlCommand.ExecuteNonQuery();
				}
				catch (SqlException oSqlException)
				{
					methodResult.Message = "Unable to change record to 'No Show'." + Environment.NewLine + oSqlException.Message;
					methodResult.OK = false;
				}
				catch (Exception oSqlException)
				{
					methodResult.Message = "Unable to change record to 'No Show'." + Environment.NewLine + oSqlException.Message;
					methodResult.OK = false;
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}

			}
			return methodResult;
		}//ChangeCallToNoShow

		/// <summary>
		/// Runs arbitrary SQL text and loads each result set into the DataSet, naming them in order
		/// from tables. Returns null after logging on failure.
		/// </summary>
		public DataSet GetDataSet(string sql, string[] tables, string connectString)
		{
			DataSet oDataSet = new DataSet("DataSet");
			// The connection is not in a using block; the finally below closes it.
			SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString));
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.Text;
				oSqlCommand.CommandText = sql;
				try
				{
					oSqlConnection.Open();
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						// The first result set becomes tables[0], the second tables[1], and so on.
						oDataSet.Load(oSqlDataReader, LoadOption.OverwriteChanges, tables);
						oSqlDataReader.Close();
					}
				}
				catch (SqlException ex)
				{
					oDataSet = null;
					AppendLog("Error retrieving dataset: " + ex.Message);
				}
				catch (Exception ex)
				{
					oDataSet = null;
					AppendLog("Error retrieving dataset: " + ex.Message);
				}
				finally  // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return oDataSet;
		}//GetDataSet

		/// <summary>
		/// Runs arbitrary SQL text and loads the first result set into a DataTable named by table;
		/// returns null after logging on failure.
		/// </summary>
		public DataTable GetDataTable(string sql, string table, string connectString)
		{
			DataTable oDataTable = new DataTable(table);
			using (SqlConnection oSqlConnection = new SqlConnection(DataManager.serverInfo + Credentials(connectString)))
			using (SqlCommand oSqlCommand = oSqlConnection.CreateCommand())
			{
				oSqlCommand.CommandType = CommandType.Text;
				oSqlCommand.CommandText = sql;
				try
				{
					oSqlConnection.Open();
					using (SqlDataReader oSqlDataReader = oSqlCommand.ExecuteReader())
					{
						oDataTable.Load(oSqlDataReader);
						oSqlDataReader.Close();
					}
				}
				catch (SqlException ex)
				{
					oDataTable = null;
					AppendLog("Error retrieving datatable: " + ex.Message);
				}
				catch (Exception ex)
				{
					oDataTable = null;
					AppendLog("Error retrieving datatable: " + ex.Message);
				}
				finally // make sure connection gets closed
				{
					oSqlConnection.Close();
				}
			}
			return oDataTable;
		}//GetDataTable

		public DataSet GetReportLists(string connectString)
		{
			// The four names label the result sets in the order the procedure returns them.
			string[] tables = new string[] { "Organization", "Surveys", "Grants", "Staff" };
			// Uses a five-argument GetDataSet overload that takes the connect string, the table
			// names, the set name "ReportLists", the procedure proc_GetReportLists and a log
			// message.
			return GetDataSet(connectString, tables, "ReportLists", "proc_GetReportLists", "Error retrieving report lists");
		}//GetReportLists
	}//DataManager
}//namespace
