/*
 * Saves service sessions, questionnaires, organization details, TANF thresholds, abuser alerts and
 * the campus, shelter, room and bed records by calling SQL Server stored procedures. Each method
 * opens its own connection from the shared serverInfo prefix joined to
 * Credentials(saveArg.ConnectString). It fills a parameter set, runs the procedure, and copies any
 * generated ID and the @GetDate output into a SaveResult. Exceptions are not thrown to the caller:
 * they become OK = false with a message. SaveServiceSession and SaveQuestionnaire write a parent
 * row and then child rows inside one serializable transaction, reusing the parent key across
 * several procedures; the other methods make a single call with no transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using RaltaZo.Shared;

namespace RaltaZo.Server
{
	partial class DataManager : IDataManager
	{
		/// <summary>
		/// Saves a session row and then its staff, client, trip, note and goods rows in one
		/// transaction, returning the key and server timestamp in the SaveResult.
		/// </summary>
		public SaveResult SaveServiceSession(ServiceSession session, SaveArg saveArg)
		{
			var result = new SaveResult(true);
			// Read once, so the @IsNew flag sent to the procedure and the later ID read-back are
			// decided by the same value.
			var isNew = session.IsNew;
			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_SaveServiceSession";

				// InputOutput serves both cases: for an existing session it carries the key in,
				// and for a new one the procedure writes the generated key back, which is read
				// after ExecuteNonQuery.
				var sessionParam = cmd.Parameters.AddWithValue("@SessionID", session.SessionID);
				sessionParam.Direction = ParameterDirection.InputOutput;

				cmd.Parameters.AddWithValue("@IsNew", isNew);
				cmd.Parameters.AddWithValue("@ProgramID", session.ProgramID);
				cmd.Parameters.AddWithValue("@ServiceID", session.ServiceID);
				cmd.Parameters.AddWithValue("@FocusID", session.FocusID);
				cmd.Parameters.AddWithValue("@SessionDate", session.SessionDate);
				cmd.Parameters.AddWithValue("@SessionHours", session.SessionHours);
				cmd.Parameters.AddWithValue("@NumberStaff", session.NumberStaff);
				cmd.Parameters.AddWithValue("@LocationID", session.LocationID);
				cmd.Parameters.AddWithValue("@ByPhone", session.ByPhone);
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

				// The procedure fills this with its server timestamp, which becomes
				// result.ModifiedDate.
				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				// Declared outside the try so the catch blocks can roll back; it stays null if
				// Open or BeginTransaction throws, hence the null-conditional Rollback calls.
				SqlTransaction tran = null;
				try
				{
					conn.Open();
					// Serializable isolation keeps the parent row and every child insert below in
					// one unit, so a failure anywhere undoes all of them.
					tran = conn.BeginTransaction(IsolationLevel.Serializable);
					// SqlClient refuses to execute a command on a connection with a pending local
					// transaction unless the command is enlisted in that transaction.
					cmd.Transaction = tran;
					cmd.ExecuteNonQuery();

					if (isNew)
					{
						// The generated key comes back boxed as an int and is copied onto the
						// session so the caller sees it. Switching the parameter to Input with
						// that same value lets it feed the child procedures as a plain key.
						session.SessionID = (int)sessionParam.Value;
						sessionParam.Direction = ParameterDirection.Input;
						sessionParam.Value = session.SessionID;
					}

					result.ModifiedDate = (DateTime)getDateParam.Value;
					result.ID = session.SessionID;
					// Runs on both paths, so in the existing-session case @SessionID is also no
					// longer treated as an output by the child calls.
					sessionParam.Direction = ParameterDirection.Input;

					// The guard skips the child procedure entirely when no staff are attached.
					if (session.StaffID.Count > 0)
					{
						// Clear detaches sessionParam from the collection so that the same
						// SqlParameter object can be added again; a parameter may belong to only
						// one collection at a time.
						cmd.Parameters.Clear();
						cmd.CommandText = "proc_InsertStaffSession";
						cmd.Parameters.Add(sessionParam);

						// One typed parameter is reused and only its Value changes: with StaffID
						// [3, 7], proc_InsertStaffSession runs twice, with @StaffID 3 and then 7.
						var staffIDParam = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
						foreach (var id in session.StaffID)
						{
							staffIDParam.Value = id;
							cmd.ExecuteNonQuery();
						}
					}

					
					// This block has no count guard; with no client sessions the parameters are
					// prepared but the loop executes nothing.
					cmd.Parameters.Clear();
					cmd.Parameters.Add(sessionParam);
					cmd.CommandText = "proc_InsertClientSession";
					var clientID = cmd.Parameters.Add("@ClientID", SqlDbType.Int);
					var intakeID = cmd.Parameters.Add("@IntakeID", SqlDbType.Int);
					var clientTypeID = cmd.Parameters.Add("@ClientTypeID", SqlDbType.Int);
					foreach (var cs in session.ClientSessions)
					{
						clientID.Value = cs.ClientID;
						intakeID.Value = cs.IntakeID;
						// The client type is cast to int so the parameter carries its numeric
						// value.
						clientTypeID.Value = (int)cs.ClientTypeID;
						cmd.ExecuteNonQuery();
					}


					// Exactly one trip row is written, and only when the session is flagged as a
					// trip.
					if (session.IsTrip)
					{
						cmd.Parameters.Clear();
						cmd.Parameters.Add(sessionParam);
						cmd.CommandText = "proc_InsertTrip";
						cmd.Parameters.AddWithValue("@PurposeID", session.Trip.PurposeID);
						cmd.Parameters.AddWithValue("@Destination", session.Trip.Destination);
						cmd.Parameters.AddWithValue("@OneWay", session.Trip.OneWay);
						cmd.Parameters.AddWithValue("@MilesOneWay", session.Trip.MilesOneWay);
						cmd.Parameters.AddWithValue("@DestinationCountyID", session.Trip.DestinationCountyID);
						// A null Nullable<int> would box to a plain null, which SqlClient does not
						// send as SQL NULL; DBNull.Value is sent instead.
						if (!session.Trip.VehicleID.HasValue)
						{
							cmd.Parameters.AddWithValue("@VehicleID", DBNull.Value);
						}
						else
						{
							cmd.Parameters.AddWithValue("@VehicleID", session.Trip.VehicleID);
						}
						cmd.ExecuteNonQuery();
					}

					// At most one note row is written, using the note's start and end times and
					// its text.
					if (session.HasNote)
					{
						cmd.Parameters.Clear();
						cmd.Parameters.Add(sessionParam);
						cmd.CommandText = "proc_InsertSessionNote";
						cmd.Parameters.AddWithValue("@StartTime", session.SessionNote.StartTime);
						cmd.Parameters.AddWithValue("@EndTime", session.SessionNote.EndTime);
						cmd.Parameters.AddWithValue("@Note", session.SessionNote.Note);
						cmd.ExecuteNonQuery();
					}


					// Each tangible good becomes its own proc_InsertTangibleGoods call, reusing
					// the two typed parameters: goods (5, 2) and (8, 1) give two executions.
					if(session.HasGoods)
					{
						cmd.Parameters.Clear();
						cmd.Parameters.Add(sessionParam);
						var goodTypeID = cmd.Parameters.Add("@GoodTypeID", SqlDbType.Int);
						var qty = cmd.Parameters.Add("@Quantity", SqlDbType.Int);
						cmd.CommandText = "proc_InsertTangibleGoods";
						foreach (var good in session.TangibleGoods)
						{
							goodTypeID.Value = good.GoodTypeID;
							qty.Value = good.Quantity;
							cmd.ExecuteNonQuery();
						}
					}

					// Commit runs only after every child call has succeeded. An exception before
					// this line rolls back the parent row as well, although session.SessionID may
					// already hold the key assigned above.
					tran.Commit();
					result.OK = true;
				}
				catch (SqlException sx)
				{
					// Both catch blocks act the same apart from the exception type: roll back if a
					// transaction was started, then report the failure in the result.
					tran?.Rollback();
					result.OK = false;
					result.Message = "Unable to save service session." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					tran?.Rollback();
					result.OK = false;
					result.Message = "Unable to save service session." + Environment.NewLine + ex.Message;
				}
				finally
				{
					// The using blocks dispose the connection as well; closing here releases it as
					// soon as the work ends, on both success and failure.
					conn.Close();
				}
			}

			return result;
		}


		/// <summary>
		/// Inserts or updates a questionnaire and then writes its question and narrative responses,
		/// all in one serializable transaction.
		/// </summary>
		public SaveResult SaveQuestionnaire(Questionnaire q, SaveArg saveArg)
		{
			var result = new SaveResult(true);
			// Read once, so the choice of procedure and the ID read-back follow the same branch.
			var isNew = q.IsNew;

			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				// The parameter's role depends on the case: it is an Output on insert, so the
				// procedure supplies the new key, and it is an input holding the existing key on
				// update.
				var ID = cmd.Parameters.Add("@QuestionnaireID", SqlDbType.Int);
				if(isNew)
				{
					cmd.CommandText = "proc_InsertQuestionnaire";
					ID.Direction = ParameterDirection.Output;
				}
				else
				{
					cmd.CommandText = "proc_UpdateQuestionnaire";
					ID.Value = q.QuestionnaireID;
				}
				cmd.Parameters.AddWithValue("@SurveyID", q.SurveyID);
				cmd.Parameters.AddWithValue("@IntakeID", q.IntakeID);
				cmd.Parameters.AddWithValue("@CompletedDate", q.CompletedDate);
				cmd.Parameters.AddWithValue("@ControlNumber", q.ControlNumber);
				cmd.Parameters.AddWithValue("@ClientTypeID", (int)q.ClientType);
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				SqlTransaction tran = null;
				try
				{
					conn.Open();

					tran = conn.BeginTransaction(IsolationLevel.Serializable);
					cmd.Transaction = tran;
					// The parent row is written first, because the response procedures below need
					// its key.
					cmd.ExecuteNonQuery();
					if (isNew)
					{
						// The new key is copied back to the questionnaire. The parameter is then
						// turned into an input holding that value, so that ID.Value reads the same
						// on both paths.
						q.QuestionnaireID = (int)ID.Value;
						ID.Direction = ParameterDirection.Input;
						ID.Value = q.QuestionnaireID;
					}

					result.ModifiedDate = (DateTime)getDateParam.Value;
					result.ID = q.QuestionnaireID;

					// Each entry pairs a question ID (Key) with an integer response (Value) and
					// gets its own call; for example {12: 3, 15: 1} runs the procedure twice.
					if(q.QuestionResponses.Count > 0)
					{
						cmd.Parameters.Clear();
						// The key is read from ID.Value and sent as a fresh parameter; at this
						// point it holds the key on both the insert and update paths.
						cmd.Parameters.AddWithValue("@QuestionnaireID", (int)ID.Value);
						var qIDParam = cmd.Parameters.Add("@QuestionID", SqlDbType.Int);
						var responseParam = cmd.Parameters.Add("@Response", SqlDbType.Int);
						cmd.CommandText = "proc_InsertQuestionResponses";
						foreach (var qr in q.QuestionResponses)
						{
							qIDParam.Value = qr.Key;
							responseParam.Value = qr.Value;
							cmd.ExecuteNonQuery();
						}
					}

					// Same pattern as the question responses, with text answers keyed by narrative
					// ID and sent as VarChar.
					if (q.NarrativeResponses.Count > 0)
					{
						cmd.Parameters.Clear();
						cmd.CommandText = "proc_InsertNarrativeResponse";
						cmd.Parameters.AddWithValue("@QuestionnaireID", (int)ID.Value);
						var nIDParam = cmd.Parameters.Add("@NarrativeID", SqlDbType.Int);
						var narrativeParam = cmd.Parameters.Add("@Narrative", SqlDbType.VarChar);
						foreach(var nr in q.NarrativeResponses)
						{
							nIDParam.Value = nr.Key;
							narrativeParam.Value = nr.Value;
							cmd.ExecuteNonQuery();
						}
					}

					// Success is not set here; it relies on the state SaveResult(true) starts
					// with, and only the catch blocks change it.
					tran.Commit();
				}
				catch (SqlException sx)
				{
					// Undoes the parent row and any responses already written, then returns the
					// failure message.
					tran?.Rollback();
					result.OK = false;
					result.Message = "Unable to save questionnaire." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					tran?.Rollback();
					result.OK = false;
					result.Message = "Unable to save questionnaire." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Writes the organization's contact details in a single procedure call, with no
		/// transaction, generated key or timestamp.
		/// </summary>
		public SaveResult SaveOrganizationData(Organization org, SaveArg saveArg)
		{
			var result = new SaveResult(true);

			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_SaveOrganizationData";
				// No @UserName or @GetDate is sent here, so the result carries only OK and
				// Message.
				cmd.Parameters.AddWithValue("@Organization", org.OrgName);
				cmd.Parameters.AddWithValue("@Address1", org.Address1);
				cmd.Parameters.AddWithValue("@Address2", org.Address2);
				cmd.Parameters.AddWithValue("@City", org.City);
				cmd.Parameters.AddWithValue("@State", org.State);
				cmd.Parameters.AddWithValue("@Zip", org.Zip);
				cmd.Parameters.AddWithValue("@Phone", org.Phone);
				cmd.Parameters.AddWithValue("@Fax", org.Fax);
				cmd.Parameters.AddWithValue("@County", org.County);
				cmd.Parameters.AddWithValue("@Director", org.Director);
				cmd.Parameters.AddWithValue("@Email", org.Email);

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					result.OK = true;
				}
				catch (SqlException sx)
				{
					result.OK = false;
					result.Message = "Unable to save organization data." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save organization data." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}


		/// <summary>
		/// Saves the three TANF threshold integers in one procedure call, tagged with the saving
		/// user.
		/// </summary>
		public SaveResult SaveTanfValues(int baseLevel, int increment, int percentFPL, SaveArg saveArg)
		{
			var result = new SaveResult(true);
			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{				
				cmd.CommandText = "proc_SaveTanfValues";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@BaseLevel", baseLevel);
				cmd.Parameters.AddWithValue("@Increment", increment);
				cmd.Parameters.AddWithValue("@PercentFPL", percentFPL);
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
				// On success nothing is assigned to the result, so it keeps the state it was
				// constructed with.
				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
				}
				catch (SqlException sx)
				{
					// Only failures change the result, through OK and Message.
					result.OK = false;
					result.Message = "Unable to save TANF values." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save TANF values." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}


		/// <summary>
		/// Inserts or updates one abuser alert record, including an optional image, in a single
		/// call without a transaction.
		/// </summary>
		public SaveResult SaveAbuserAlert(AbuserAlert alert, SaveArg saveArg)
		{
			var result = new SaveResult(true);
			var isNew = alert.IsNew;
			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_SaveAbuserAlert";
				// For a new alert this is an Output that the procedure fills with the generated
				// key; for an existing alert it carries the key in.
				var alertID = cmd.Parameters.Add("@AlertID", SqlDbType.Int);
				if (isNew)
				{
					alertID.Direction = ParameterDirection.Output;
				}
				else
				{
					alertID.Value = alert.AlertID;
				}
				// An explicit @IsNew flag is sent as well, so the procedure can tell an insert
				// from an update.
				cmd.Parameters.AddWithValue("@IsNew", alert.IsNew);
				cmd.Parameters.AddWithValue("@ParticipantID", alert.ParticipantID);
				cmd.Parameters.AddWithValue("@FirstName", alert.FirstName);
				cmd.Parameters.AddWithValue("@LastName", alert.LastName);
				cmd.Parameters.AddWithValue("@MI", alert.MI);
				cmd.Parameters.AddWithValue("@AbuserRelationshipID", alert.AbuserRelationshipID);
				cmd.Parameters.AddWithValue("@Address", alert.Address);
				cmd.Parameters.AddWithValue("@City", alert.City);
				cmd.Parameters.AddWithValue("@State", alert.State);
				cmd.Parameters.AddWithValue("@Zip", alert.Zip);
				cmd.Parameters.AddWithValue("@Sex", alert.Sex);
				cmd.Parameters.AddWithValue("@Height", alert.Height);
				cmd.Parameters.AddWithValue("@Weight", alert.Weight);
				cmd.Parameters.AddWithValue("@EyeColor", alert.EyeColor);
				cmd.Parameters.AddWithValue("@FacialHair", alert.FacialHair);
				cmd.Parameters.AddWithValue("@HairColor", alert.HairColor);
				cmd.Parameters.AddWithValue("@HairLength", alert.HairLength);
				cmd.Parameters.AddWithValue("@SkinTone", alert.SkinTone);
				cmd.Parameters.AddWithValue("@Marks", alert.Marks);
				cmd.Parameters.AddWithValue("@EthnicityID", alert.EthnicityID);
				cmd.Parameters.AddWithValue("@Vehicle", alert.Vehicle);
				cmd.Parameters.AddWithValue("@VehicleLicense", alert.VehicleLicense);
				cmd.Parameters.AddWithValue("@VehicleColor", alert.VehicleColor);
				cmd.Parameters.AddWithValue("@IsArmed", alert.IsArmed);

				// The parameter is typed as VarBinary explicitly; a missing image is sent as
				// DBNull.Value so that the column receives SQL NULL.
				var imageParam = cmd.Parameters.Add("@Image", SqlDbType.VarBinary);
				if (alert.Image == null)
				{
					imageParam.Value = DBNull.Value;
				}
				else
				{
					imageParam.Value = alert.Image;
				}

				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					// The key is read back only for inserts; for updates alert.AlertID already
					// holds it.
					if (isNew)
					{
						alert.AlertID = (int)alertID.Value;
					}
					result.ModifiedDate = (DateTime)getDateParam.Value;
					result.ID = alert.AlertID;
					result.OK = true;
				}
				catch (SqlException sx)
				{
					result.OK = false;
					result.Message = "Unable to save abuser alert data." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save abuser alert data." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}


		/// <summary>
		/// Inserts or updates a campus, choosing the procedure from IsNew and returning the new key
		/// and timestamp.
		/// </summary>
		public SaveResult SaveCampus(Campus campus, SaveArg saveArg)
		{
			var result = new SaveResult(true);

			using(var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using(var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				// This is an Output on insert and holds the existing key on update, so the same
				// parameter serves both procedures.
				var ID = cmd.Parameters.Add("@CampusID", SqlDbType.Int);
				if(campus.IsNew)
				{
					cmd.CommandText = "proc_InsertCampus";
					ID.Direction = ParameterDirection.Output;
				}
				else
				{
					cmd.CommandText = "proc_UpdateCampus";
					ID.Value = campus.CampusID;
				}
				cmd.Parameters.AddWithValue("@CampusName", campus.CampusName);
				cmd.Parameters.AddWithValue("@IsCurrent", campus.IsCurrent);
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					// result.ID is assigned only on insert; on update it keeps its constructed
					// value.
					if(campus.IsNew)
					{
						result.ID = (int)ID.Value;
					}
					result.ModifiedDate = (DateTime)getDateParam.Value;
				}
				catch (SqlException sx)
				{
					result.OK = false;
					result.Message = "Unable to save campus." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save campus." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}


		/// <summary>
		/// Inserts or updates a shelter under its campus, with the same insert/update split and ID
		/// handling as SaveCampus.
		/// </summary>
		public SaveResult SaveShelter(Shelter shelter, SaveArg saveArg)
		{
			var result = new SaveResult(true);

			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				var ID = cmd.Parameters.Add("@ShelterID", SqlDbType.Int);
				if (shelter.IsNew)
				{
					cmd.CommandText = "proc_InsertShelter";
					ID.Direction = ParameterDirection.Output;
				}
				else
				{
					cmd.CommandText = "proc_UpdateShelter";
					ID.Value = shelter.ShelterID;
				}
				cmd.Parameters.AddWithValue("@CampusID", shelter.CampusID);
				cmd.Parameters.AddWithValue("@ShelterName", shelter.ShelterName);
				cmd.Parameters.AddWithValue("@HousingTypeID", shelter.HousingTypeID);
				cmd.Parameters.AddWithValue("@IsLicensed", shelter.IsLicensed);
				cmd.Parameters.AddWithValue("@IsCurrent", shelter.IsCurrent);
				cmd.Parameters.AddWithValue("@ShelterTypeID", shelter.ShelterTypeID);
				cmd.Parameters.AddWithValue("@Residential", shelter.Residential);
				cmd.Parameters.AddWithValue("@NonResidential", shelter.NonResidential);
				cmd.Parameters.AddWithValue("@Hotline", shelter.Hotline);
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					// Only an insert reads back the generated ShelterID.
					if (shelter.IsNew)
					{
						result.ID = (int)ID.Value;
					}
					result.ModifiedDate = (DateTime)getDateParam.Value;
					result.OK = true;
				}
				catch (SqlException sx)
				{
					result.OK = false;
					result.Message = "Unable to save shelter." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save shelter." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		}



		public SaveResult SaveRoom(Room room, SaveArg saveArg)
		{
			var result = new SaveResult(true);
			using(var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using(var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				var roomID = cmd.Parameters.Add("@RoomID", SqlDbType.Int);
				if (room.IsNew)
				{
					cmd.CommandText = "proc_InsertRoom";
					roomID.Direction = ParameterDirection.Output;
				}
				else
				{
					cmd.CommandText = "proc_UpdateRoom";
					// InputOutput on update lets the procedure both receive the key and write back
					// a status value through the same parameter.
					roomID.Direction = ParameterDirection.InputOutput;
					roomID.Value = room.RoomID;
				}
				cmd.Parameters.AddWithValue("@ShelterID", room.ShelterID);
				cmd.Parameters.AddWithValue("@RoomNumber", room.RoomNumber);
				cmd.Parameters.AddWithValue("@ServiceStart", room.ServiceStart);
				// An open-ended room has no ServiceEnd and is sent as DBNull.Value.
				if (room.ServiceEnd.HasValue)
				{
					cmd.Parameters.AddWithValue("@ServiceEnd", room.ServiceEnd);
				}
				else
				{
					cmd.Parameters.AddWithValue("@ServiceEnd", DBNull.Value);
				}
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					if (room.IsNew)
					{
						result.ID = (int)roomID.Value;
					}
					else
					{
						// different shelter ID number in DB
						if (roomID.Value != DBNull.Value && (int)roomID.Value == -1) 
						{ 
							// DBNull is checked first because casting it to int would throw. For
							// example, updating room 42 with a new ShelterID, where the procedure
							// writes -1, gives OK = false, ID = -1 and this guidance message.
							result.OK = false;
							result.ID = -1;
							result.Message = "This room has been previously used by clients in a different shelter"
								+ Environment.NewLine + "You need to 'End Service' for this room in the current shelter, then"
								+ Environment.NewLine + "create a new one in the new shelter.";
						}
					}
					// The timestamp is read even when the -1 refusal was reported.
					result.ModifiedDate = (DateTime)getDateParam.Value;
				}
				catch (SqlException sx)
				{
					result.OK = false;
					result.Message = "Unable to save room." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save room." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		} // SaveRoom



		/// <summary>
		/// Inserts or updates a bed, with the same -1 refusal handling as SaveRoom when the bed is
		/// tied to a different shelter.
		/// </summary>
		public SaveResult SaveBed(Bed bed, SaveArg saveArg)
		{
			var result = new SaveResult(true);
			using (var conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			using (var cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				var bedID = cmd.Parameters.Add("@BedID", SqlDbType.Int);
				if (bed.IsNew)
				{
					cmd.CommandText = "proc_InsertBed";
					bedID.Direction = ParameterDirection.Output;
				}
				else
				{
					cmd.CommandText = "proc_UpdateBed";
					bedID.Direction = ParameterDirection.InputOutput;
					// The existing key is sent as InputOutput so the procedure can replace it with
					// -1 to refuse the change.
					bedID.Value = bed.BedID;
				}
				cmd.Parameters.AddWithValue("@ShelterID", bed.ShelterID);
				cmd.Parameters.AddWithValue("@Description", bed.Description);
				cmd.Parameters.AddWithValue("@IsCrib", bed.IsCrib);
				cmd.Parameters.AddWithValue("@ServiceStart", bed.ServiceStart);
				
				// A bed still in service has no ServiceEnd and is sent as SQL NULL.
				if (bed.ServiceEnd.HasValue)
				{
					cmd.Parameters.AddWithValue("@ServiceEnd", bed.ServiceEnd);
				}
				else
				{
					cmd.Parameters.AddWithValue("@ServiceEnd", DBNull.Value);
				}
				cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
				var getDateParam = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
				getDateParam.Direction = ParameterDirection.Output;

				try
				{
					conn.Open();
					cmd.ExecuteNonQuery();
					if (bed.IsNew)
					{
						result.ID = (int)bedID.Value;
					}
					else
					{
						// different shelter ID number in DB
						if (bedID.Value != DBNull.Value && (int)bedID.Value == -1)
						{
							// Reached only on update when the procedure wrote -1 back. The save is
							// reported as failed, with ID -1 and a message telling the user to end
							// the bed's service and create a new bed instead.
							result.OK = false;
							result.ID = -1;
							result.Message = "The bed has been previously assigned to a client in a different shelter."
								+ Environment.NewLine + "You need to 'End Service' for this bed in the current shelter, then"
								+ Environment.NewLine + "create a new one in the new shelter.";
						}
					}
					// The server timestamp is copied into the result whether or not the -1 refusal
					// was reported.
					result.ModifiedDate = (DateTime)getDateParam.Value;
				}
				catch (SqlException sx)
				{
					result.OK = false;
					result.Message = "Unable to save bed." + Environment.NewLine + sx.Message;
				}
				catch (Exception ex)
				{
					result.OK = false;
					result.Message = "Unable to save bed." + Environment.NewLine + ex.Message;
				}
				finally
				{
					conn.Close();
				}
			}
			return result;
		} // SaveBed


	} // DataManager
} // namespace
