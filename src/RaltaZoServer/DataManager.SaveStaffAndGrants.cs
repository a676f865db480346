using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using RaltaZo.Shared;

namespace RaltaZo.Server 
{
	internal partial class DataManager : IDataManager {

		public SaveResult SaveTopic(Topic topic, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			bool isNewTopic = topic.IsNew;
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter parmTopicID = cmd.Parameters.Add("@TopicID", SqlDbType.Int);

					if (isNewTopic)
					{
                        cmd.CommandText = "proc_InsertTopic";
						parmTopicID.Direction = ParameterDirection.Output;
					}
					else
					{
                        cmd.CommandText = "proc_UpdateTopic";
						parmTopicID.Value = topic.TopicID;
					}
					cmd.Parameters.AddWithValue("@Topic", topic.TopicName);
					cmd.Parameters.AddWithValue("@IsCurrent", topic.IsCurrent);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
					try
					{                        
						conn.Open();
						cmd.ExecuteNonQuery();
						if (isNewTopic)
						{
							// Only an insert returns an ID. For an update saveResult.ID keeps its
							// initial value.
							saveResult.ID = (int)parmTopicID.Value;
						}
						saveResult.OK = true;
					}
					catch (SqlException sqlEx)
					{
						saveResult.OK = false;
						// SQL Server error 2627 is a unique key violation. ID -1 tells the caller
						// the name duplicates an existing topic, which may be non-current.
						if (sqlEx.Number == 2627)
						{  //unique constraint violation
							saveResult.Message = "Topic '" + topic.TopicName + "' is already in list (possibly non-current).";
							saveResult.ID = -1;
						}
						else
						{
							saveResult.Message = "Unable to save topic." + Environment.NewLine + sqlEx.Message;
						}
					}
					catch (Exception ex)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save topic." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

		public SaveResult SaveVolunteerActivity(VolunteerActivity activity, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			bool isNew = activity.IsNew;
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter parmActivityID = cmd.Parameters.Add("@ActivityID", SqlDbType.Int);
                    // One procedure serves both insert and update. @ActivityID is an output for a
                    // new activity and an input otherwise, and @IsNew tells the procedure which
                    // case applies.
                    cmd.CommandText = "proc_SaveVolunteerActivity";
					if (isNew)
					{
						parmActivityID.Direction = ParameterDirection.Output;
					}
					else
					{
						parmActivityID.Value = activity.ActivityID;
					}
					cmd.Parameters.AddWithValue("@IsNew", activity.IsNew);
					cmd.Parameters.AddWithValue("@Activity", activity.Activity);
					cmd.Parameters.AddWithValue("@ActivityDate", activity.ActivityDate);
					cmd.Parameters.AddWithValue("@OneTimeVolunteers", activity.OneTimeVolunteers);
					cmd.Parameters.AddWithValue("@OneTimeHours", activity.OneTimeHours);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					SqlTransaction trans = null;
					try
					{
						conn.Open();
						// The activity and its volunteer rows commit or roll back together.
						// Serializable holds the locks taken until Commit.
						trans = conn.BeginTransaction(IsolationLevel.Serializable);
						cmd.Transaction = trans;

						cmd.ExecuteNonQuery();

						if (isNew)
						{
							activity.ActivityID = (int)parmActivityID.Value;
						}
						saveResult.ID = activity.ActivityID;
						saveResult.ModifiedDate = (DateTime)parmGetDate.Value;
						
						// Output values (@ActivityID, @GetDate) must be read before this Clear,
						// which drops the parameter objects holding them. The same command and
						// transaction then run proc_InsertVolunteer with its own parameter set.
						cmd.Parameters.Clear();

						//save volunteers after activity is saved (foreign key)
                        cmd.CommandText = "proc_InsertVolunteer";
						cmd.Parameters.AddWithValue("@ActivityID", activity.ActivityID);
						SqlParameter parmStaffID = cmd.Parameters.Add("@StaffID", SqlDbType.Int);
						SqlParameter parmVolunteerHours = cmd.Parameters.Add("@Hours", SqlDbType.Float);
						// Item1 is the staff ID and Item2 the hours, and each pair is one insert.
						// An empty StaffHours saves the activity alone.
						foreach (Tuple<int, double> volunteer in activity.StaffHours)
						{					
							parmStaffID.Value = volunteer.Item1;
							parmVolunteerHours.Value = volunteer.Item2;
							cmd.ExecuteNonQuery();
						}
						trans.Commit();

						saveResult.OK = true;
					}
					catch (SqlException sqlEx)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						saveResult.OK = false;
						saveResult.Message = "Unable to save volunteer activity.\n" + sqlEx.Message;
					}
					catch (Exception ex)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						saveResult.OK = false;
						saveResult.Message = "Unable to save volunteer activity.\n" + ex.Message;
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
		/// Saves the staff member and its requirements in one transaction, then reloads the service
		/// provider lookups. Item2 holds the current providers and Item3 all providers.
		/// </summary>
		public Tuple<SaveResult, Dictionary<string, int>, Dictionary<string, int>> SaveStaffMember(StaffMember staffMember, SaveArg saveArg)
		{
			SaveResult result = new SaveResult(true);
			Dictionary<string, int> providersCurrent = new Dictionary<string, int>();
			Dictionary<string, int> providersAll = new Dictionary<string, int>();
			Tuple<SaveResult, Dictionary<string, int>, Dictionary<string, int>> saveAndLookups =
				new Tuple<SaveResult, Dictionary<string, int>, Dictionary<string,int>>(result, providersCurrent, providersAll);

			bool isNew = staffMember.IsNew;
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter parmStaffID = cmd.Parameters.Add("@StaffID", SqlDbType.Int);

					if (isNew)
					{
                        cmd.CommandText = "proc_InsertStaffMember";
						parmStaffID.Direction = ParameterDirection.Output;
					}
					else
					{
                        cmd.CommandText = "proc_UpdateStaffMember";
						parmStaffID.Value = staffMember.StaffID;
					}

					cmd.Parameters.AddWithValue("@FirstName", staffMember.FirstName);
					cmd.Parameters.AddWithValue("@MI", staffMember.MI);
					cmd.Parameters.AddWithValue("@LastName", staffMember.LastName);
					cmd.Parameters.AddWithValue("@Title", staffMember.Title);
					cmd.Parameters.AddWithValue("@ServiceProvider", staffMember.ServiceProvider);
					cmd.Parameters.AddWithValue("@Status", staffMember.Status);
					// A null Value makes ADO.NET leave the parameter out of the call, so
					// DBNull.Value is sent to store SQL NULL.
					if (staffMember.DateLeft == null)
					{
						cmd.Parameters.AddWithValue("@DateLeft", DBNull.Value);
					}
					else
					{
						cmd.Parameters.AddWithValue("@DateLeft", staffMember.DateLeft);
					}
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					SqlTransaction trans = null;
					try
					{
						conn.Open();
						trans = conn.BeginTransaction(IsolationLevel.Serializable);
						cmd.Transaction = trans;

						cmd.ExecuteNonQuery();

						if (isNew)
						{
							staffMember.StaffID = (int)parmStaffID.Value;
						}
						// This is read here, before the requirement step clears the parameters.
						result.ModifiedDate = Convert.ToDateTime(cmd.Parameters["@GetDate"].Value);
						result.ID = staffMember.StaffID;
						result.OK = true;

						//save staff requirements after staffMember is saved
						if (staffMember.StaffRequirements.Count > 0)
						{
                            cmd.CommandText = "proc_InsertStaffRequirement";
							cmd.Parameters.Clear();
							cmd.Parameters.AddWithValue("@StaffID", staffMember.StaffID);
							SqlParameter parmRequirementID = cmd.Parameters.Add("@RequirementID", SqlDbType.Int);
							SqlParameter parmDateComplete = cmd.Parameters.Add("@CompletedDate", SqlDbType.DateTime);
							SqlParameter parmDateDue = cmd.Parameters.Add("@DueDate", SqlDbType.DateTime);
							foreach (StaffRequirement requirement in staffMember.StaffRequirements)
							{
								//staff must be saved before these
								parmRequirementID.Value = requirement.RequirementID;
								// The three parameters are shared across rows, so both dates are
								// set on every pass. A null date becomes DBNull.Value, and a date
								// from the previous requirement is never carried over.
								if (requirement.CompletedDate == null)
								{
									parmDateComplete.Value = DBNull.Value;
								}
								else
								{
									parmDateComplete.Value = requirement.CompletedDate;
								}
								if (requirement.DueDate == null)
								{
									parmDateDue.Value = DBNull.Value;
								}
								else
								{
									parmDateDue.Value = requirement.DueDate;
								}

								cmd.ExecuteNonQuery();
							}
						}


						trans.Commit();
						trans = null;		// committed: a failed lookup refresh has nothing to roll back
						result.OK = true;
						// The lookups are reloaded on the same open connection after commit, so
						// they reflect this save.
						Dictionary<string, Dictionary<string, int>> lookups = Lookups.FillStaffLookups(conn);
						providersCurrent = lookups["ServiceProvidersCurrent"];
						providersAll = lookups["ServiceProvidersAll"];
					}
					catch (SqlException sqlEx)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						result.OK = false;
						result.Message = "Unable to save staff member." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						result.OK = false;
						result.Message = "Unable to save staff member." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			// The dictionaries come from the lookup refresh when it ran. On failure they are the
			// empty ones created at the top.
			return new Tuple<SaveResult, Dictionary<string, int>, Dictionary<string, int>>(result, providersCurrent, providersAll);
		}

		public 
			Tuple<SaveResult, SaveResult, Dictionary<string, int>, Dictionary<string, int>> SaveStaffMemberExt(
			StaffMember staffMember, StaffMemberExt staffMemberExt, SaveArg saveArg)
		{
			bool isNew = staffMember.IsNew;
			// The staff member and the ext use separate connections. SaveStaffMember has already
			// committed when the ext save starts, so a failed ext save leaves the staff member
			// saved: Item1 reports OK and Item2 reports the failure.
			var result1 = SaveStaffMember(staffMember, saveArg);
			SaveResult result = result1.Item1;
			Dictionary<string, int> providersCurrent = result1.Item2;
			Dictionary<string, int> providersAll = result1.Item3;
			SaveResult ext = new SaveResult(false);
			var results = new Tuple<SaveResult, SaveResult, Dictionary<string, int>, Dictionary<string, int>>(result, ext, providersCurrent, providersAll);
			// After a failed staff save the ext is not attempted, and Item2 goes back exactly as
			// constructed.
			if (!result.OK)
			{
				return results;
			}

			//save ext
			isNew = staffMemberExt.IsNew;
			if (isNew)
			{
				// A new ext takes the staff ID that SaveStaffMember just returned. An existing ext
				// keeps its own StaffID.
				staffMemberExt.StaffID = result.ID;
			}
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					if (isNew)
					{
                        cmd.CommandText = "proc_InsertStaffMemberExt";
					}
					else
					{
                        cmd.CommandText = "proc_UpdateStaffMemberExt";
					}

					cmd.Parameters.AddWithValue("@StaffID", staffMemberExt.StaffID);
					cmd.Parameters.AddWithValue("@Address", staffMemberExt.Address);
					cmd.Parameters.AddWithValue("@City", staffMemberExt.City);
					cmd.Parameters.AddWithValue("@State", staffMemberExt.State);
					cmd.Parameters.AddWithValue("@Zip", staffMemberExt.Zip);
					cmd.Parameters.AddWithValue("@WorkPhone", staffMemberExt.WorkPhone);
					cmd.Parameters.AddWithValue("@Ext", staffMemberExt.Ext);
					cmd.Parameters.AddWithValue("@MobilePhone", staffMemberExt.MobilePhone);
					cmd.Parameters.AddWithValue("@HomePhone", staffMemberExt.HomePhone);
					cmd.Parameters.AddWithValue("@Email", staffMemberExt.Email);
					cmd.Parameters.AddWithValue("@Rehire", staffMemberExt.Rehire);
					// When Rehire is true the stored comment is cleared to an empty string,
					// whatever RehireComment holds.
					if (staffMemberExt.Rehire)
					{
						cmd.Parameters.AddWithValue("@RehireComment", "");
					}
					else
					{
						cmd.Parameters.AddWithValue("@RehireComment", staffMemberExt.RehireComment);
					}

					if (staffMemberExt.DOB != null)
					{
						cmd.Parameters.AddWithValue("@DOB", staffMemberExt.DOB);
					}
					else
					{
						cmd.Parameters.AddWithValue("@DOB", DBNull.Value);
					}
					if (staffMemberExt.HireDate != null)
					{
						cmd.Parameters.AddWithValue("@HireDate", staffMemberExt.HireDate);
					}
					else
					{
						cmd.Parameters.AddWithValue("@HireDate", DBNull.Value);
					}
					if (staffMemberExt.LastEvalDate != null)
					{
						cmd.Parameters.AddWithValue("@LastEvalDate", staffMemberExt.LastEvalDate);
					}
					else
					{
						cmd.Parameters.AddWithValue("@LastEvalDate", DBNull.Value);
					}

					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					try
					{
						conn.Open();
						cmd.ExecuteNonQuery();
						ext.OK = true;
					}
					catch (SqlException sqlEx)
					{
						ext.OK = false;
						ext.Message = "Unable to save confidential staff member data." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						ext.OK = false;
						ext.Message = "Unable to save confidential staff member data." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return new Tuple<SaveResult, SaveResult, Dictionary<string, int>, Dictionary<string, int>>(result, ext, providersCurrent, providersAll);
		}

		public SaveResult SavePhase(Phase phase, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			bool isNewPhase = phase.IsNew;
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					cmd.CommandText = "proc_SavePhase";

					// One procedure handles insert and update. @IsNew selects the path, and
					// @PhaseID carries the existing ID in and, for a new phase, the assigned ID
					// out.
					SqlParameter parmPhaseID = cmd.Parameters.AddWithValue("@PhaseID", phase.PhaseID);
					parmPhaseID.Direction = ParameterDirection.InputOutput;
					cmd.Parameters.AddWithValue("@IsNew", phase.IsNew);
					cmd.Parameters.AddWithValue("@PhaseName", phase.PhaseName);
					cmd.Parameters.AddWithValue("@Sequence", phase.Sequence);
					cmd.Parameters.AddWithValue("@IntakeTypeID", phase.IntakeTypeID);
					cmd.Parameters.AddWithValue("@ProjectedLength", phase.ProjectedLength);
					cmd.Parameters.AddWithValue("@IsCurrent", phase.IsCurrent);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);					
					parmGetDate.Direction = ParameterDirection.Output;
					try
					{
						conn.Open();
						cmd.ExecuteNonQuery();
						if (isNewPhase)
						{
							saveResult.ID = (int)parmPhaseID.Value;
						}
						// The cast throws if @GetDate comes back NULL, and the general catch then
						// reports the save as failed.
						saveResult.ModifiedDate = (DateTime)parmGetDate.Value;
						saveResult.OK = true;
					}
					catch (SqlException sqlEx)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save phase." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save phase." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

		public SaveResult SaveTask(Task task, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			bool isNewTask = task.IsNew;
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

                    cmd.CommandText = "proc_SaveTask";
					// Same pattern as phases: @TaskID goes in for an update and returns the
					// assigned ID when @IsNew is true.
					SqlParameter parmTaskID = cmd.Parameters.AddWithValue("@TaskID", task.TaskID);
					parmTaskID.Direction = ParameterDirection.InputOutput;
					cmd.Parameters.AddWithValue("@IsNew", task.IsNew);
					cmd.Parameters.AddWithValue("@TaskName", task.TaskName);
					cmd.Parameters.AddWithValue("@IntakeTypeID", task.IntakeTypeID);
					cmd.Parameters.AddWithValue("@DaysToComplete", task.DaysToComplete);
					cmd.Parameters.AddWithValue("@IsCurrent", task.IsCurrent);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					try
					{
						conn.Open();
						cmd.ExecuteNonQuery();
						if (isNewTask)
						{
							saveResult.ID = (int)parmTaskID.Value;
						}
						saveResult.ModifiedDate = (DateTime)parmGetDate.Value;
						saveResult.OK = true;
					}
					catch (SqlException sqlEx)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save task." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save task." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

		public SaveResult SaveGrant(Grant grant, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			bool isNewGrant = grant.IsNew;
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter parmGrantID = cmd.Parameters.Add("@GrantID", SqlDbType.Int);

					if (isNewGrant)
					{
						cmd.CommandText = "proc_InsertGrant";
						parmGrantID.Direction = ParameterDirection.Output;
					}
					else
					{
						cmd.CommandText = "proc_UpdateGrant";
						parmGrantID.Value = grant.GrantID;
					}
					cmd.Parameters.AddWithValue("@GrantorID", grant.GrantorID);
					cmd.Parameters.AddWithValue("@ContractNumber", grant.ContractNumber);
					cmd.Parameters.AddWithValue("@GrantStart", grant.GrantStart);
					cmd.Parameters.AddWithValue("@GrantEnd", grant.GrantEnd);
					cmd.Parameters.AddWithValue("@Prorate", grant.Prorate);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					SqlTransaction trans = null;
					try
					{
						conn.Open();
						trans = conn.BeginTransaction(IsolationLevel.Serializable);
						cmd.Transaction = trans;

						cmd.ExecuteNonQuery();

						if (isNewGrant)
						{
							grant.GrantID = (int)parmGrantID.Value;
						}
						saveResult.ModifiedDate = (DateTime)parmGetDate.Value;

						//save targets after grant is saved (foreign key)
						cmd.Parameters.Clear();
						cmd.CommandText = "proc_InsertGrantTarget";
						cmd.Parameters.AddWithValue("@GrantID", grant.GrantID);
						SqlParameter parmTargetID = cmd.Parameters.Add("@TargetID", SqlDbType.Int);
						SqlParameter parmTargetTypeID = cmd.Parameters.Add("@TargetTypeID", SqlDbType.Int);
						// All targets go through one procedure and are told apart by
						// @TargetTypeID: 1 for shelters, 2 for programs, 4 for staff. The type is
						// set inside each loop because the parameter is shared.
						foreach (int shelterID in grant.Shelters)
						{
							parmTargetTypeID.Value = 1;
							parmTargetID.Value = shelterID;
							cmd.ExecuteNonQuery();
						}
						foreach (int programID in grant.Programs)
						{
							parmTargetTypeID.Value = 2;
							parmTargetID.Value = programID;
							cmd.ExecuteNonQuery();
						}
						foreach (int staffID in grant.Staff)
						{
							parmTargetTypeID.Value = 4;
							parmTargetID.Value = staffID;
							cmd.ExecuteNonQuery();
						}

						//save surveys
						cmd.Parameters.Clear();
						cmd.CommandText = "proc_InsertGrantSurveys";
						cmd.Parameters.AddWithValue("@GrantID", grant.GrantID);
						SqlParameter parmSurveyID = cmd.Parameters.Add("@SurveyID", SqlDbType.Int);
						foreach (int surveyID in grant.Surveys)
						{
							parmSurveyID.Value = surveyID;
							cmd.ExecuteNonQuery();
						}

						trans.Commit();
						// The ID is copied into the result only after Commit. On failure
						// saveResult.ID keeps its initial value.
						saveResult.ID = grant.GrantID;
						saveResult.OK = true;
					}
					catch (SqlException sqlEx)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						saveResult.OK = false;
						saveResult.Message = "Unable to save grant." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						saveResult.OK = false;
						saveResult.Message = "Unable to save grant." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return saveResult;
		}

		public Tuple<SaveResult, Grantor> SaveGrantor(Grantor grantor, SaveArg saveArg)
		{
			SaveResult result = new SaveResult(true);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

                    cmd.CommandText = "proc_SaveGrantor";

					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					// @GrantorID is InputOutput so one procedure can take an existing ID or return
					// a new one, as chosen by @IsNew.
					SqlParameter parmGrantorID = cmd.Parameters.AddWithValue("@GrantorID", grantor.GrantorID);
					parmGrantorID.Direction = ParameterDirection.InputOutput;
					cmd.Parameters.AddWithValue("@Grantor", grantor.GrantorName);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

					cmd.Parameters.AddWithValue("@IsNew", grantor.IsNew);

					SqlTransaction trans = null;
					try
					{
						conn.Open();
						trans = conn.BeginTransaction(IsolationLevel.Serializable);
						cmd.Transaction = trans;
						cmd.ExecuteNonQuery();

						DateTime getDate = (DateTime)parmGetDate.Value;
						if (grantor.IsNew)
						{
							grantor.GrantorID = (int)parmGrantorID.Value;
							grantor.CreatedBy = saveArg.UserName;
							grantor.CreatedDate = getDate;
						}
						grantor.ModifiedDate = getDate;
						grantor.ModifiedBy = saveArg.UserName;
						result.ID = grantor.GrantorID;
						result.ModifiedDate = getDate;

						//save services, if any
						if (grantor.GrantorServices.Count > 0)
						{
                            cmd.CommandText = "proc_SaveGrantorService";
                            cmd.Parameters.Remove(cmd.Parameters["@Grantor"]);
                            cmd.Parameters.Remove(cmd.Parameters["@IsNew"]);
							// The service procedure reuses @GrantorID and @GetDate as inputs, so
							// every service row receives the grantor's ID and the timestamp
							// proc_SaveGrantor returned. @Grantor and @IsNew are dropped so only
							// the service parameters are sent.
							parmGetDate.Direction = ParameterDirection.Input;
							parmGrantorID.Direction = ParameterDirection.Input;
							SqlParameter parmGrantorServiceID = cmd.Parameters.Add("@GrantorServiceID", SqlDbType.Int);
							parmGrantorServiceID.Direction = ParameterDirection.InputOutput;
							SqlParameter parmGrantorService = cmd.Parameters.Add("@GrantorService", SqlDbType.VarChar);
							SqlParameter parmIsCurrent = cmd.Parameters.Add("@IsCurrent", SqlDbType.Bit);
							SqlParameter parmIsDeleted = cmd.Parameters.Add("@IsDeleted", SqlDbType.Bit);
							foreach (GrantorService gs in grantor.GrantorServices)
							{
								parmGrantorServiceID.Value = gs.GrantorServiceID;
								parmGrantorService.Value = gs.GrantorServiceName;
								parmIsCurrent.Value = gs.IsCurrent;
								// A service counts as deleted when DeletedDate is set. It is still
								// sent, with @IsDeleted true, and leaves the in-memory list only
								// after the commit below.
								parmIsDeleted.Value = gs.DeletedDate != null;
								cmd.ExecuteNonQuery();
								// A negative GrantorServiceID marks a service not yet stored, and
								// the InputOutput parameter brings back the ID assigned to it.
								// Existing services keep their ID.
								if (gs.GrantorServiceID < 0)
								{
									gs.GrantorServiceID = (int)parmGrantorServiceID.Value;
									// @GetDate is an input now, so its Value is still the
									// grantor's save time. A new service's CreatedDate therefore
									// equals the grantor's ModifiedDate rather than a fresh server
									// time.
									gs.CreatedDate = (DateTime)parmGetDate.Value;
									gs.CreatedBy = saveArg.UserName;
								}
								gs.IsNew = false;
							}
						}

						trans.Commit();
						//remove deleted services
						for (int i = grantor.GrantorServices.Count - 1; i >= 0; i--)
						{
							GrantorService gs = grantor.GrantorServices[i];
							if (gs.DeletedDate != null)
							{
								grantor.GrantorServices.Remove(gs);
							}
						}
						grantor.IsNew = false;
						grantor.IsChanged = false;
						result.OK = true;
					}
					catch (SqlException sqlEx)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						result.OK = false;
						result.Message = "Unable to save grantor." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						if (trans != null)
						{
							trans.Rollback();
						}
						result.OK = false;
						result.Message = "Unable to save grantor." + Environment.NewLine + ex.Message;
					}
					finally
					{
						conn.Close();
					}
				}
			}
			return new Tuple<SaveResult, Grantor>(result, grantor);
		}

		public SaveResult SaveReportNarrative(NarrativeItem narrative, SaveArg saveArg)
		{
			SaveResult saveResult = new SaveResult(true);
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "proc_SaveReportNarrative";
					SqlParameter parmGetDate = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
					parmGetDate.Direction = ParameterDirection.Output;

					SqlParameter parmNarrativeID = cmd.Parameters.AddWithValue("@NarrativeID", narrative.NarrativeID);
					parmNarrativeID.Direction = ParameterDirection.InputOutput;
					cmd.Parameters.AddWithValue("@ReportNumber", narrative.ReportNumber);
					cmd.Parameters.AddWithValue("@Item", narrative.Item);
					cmd.Parameters.AddWithValue("@ReportDate", narrative.ReportDate);
					cmd.Parameters.AddWithValue("@Narrative", narrative.Narrative);
					cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);

					try
					{
						conn.Open();
						cmd.ExecuteNonQuery();
						// The ID comes back only for a new narrative. For an update saveResult.ID
						// keeps its initial value.
						if (narrative.IsNew)
						{
							saveResult.ID = (int)parmNarrativeID.Value;
						}
						saveResult.ModifiedDate = (DateTime)parmGetDate.Value;
						saveResult.OK = true;
					}
					catch (SqlException sqlEx)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save narrative." + Environment.NewLine + sqlEx.Message;
					}
					catch (Exception ex)
					{
						saveResult.OK = false;
						saveResult.Message = "Unable to save narrative." + Environment.NewLine + ex.Message;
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
