/*
 * Loads and saves case records through stored procedures, opening one SqlConnection per call from
 * serverInfo plus Credentials(connectString). Reads either map result sets field by field into
 * shared model objects (Credential, CommunityMember, Participant, Child) or hand them over as
 * DataTables. ModifyTables reshapes the Notes, ServiceSessions and Referrals lists for both
 * GetParticipantLists and GetChildData. Every method catches its own exceptions: saves report them
 * through SaveResult.OK and Message, while reads log through AppendLog and return null, or a null
 * DataSet. SaveIntervention alone uses a transaction, so its intervention save and staff links
 * commit or roll back together.
 */
using RaltaZo.Shared;
using System;
using System.ServiceModel;
using System.Data;
using System.Data.SqlClient;

namespace RaltaZo.Server
{
  internal partial class DataManager : IDataManager
  {
#region Intake
    /// <summary>
    /// Saves one intake phase with proc_SaveIntakePhase and reports the outcome instead of
    /// throwing. Any exception from opening or executing becomes OK = false, with the provider's
    /// message appended after a line break.
    /// </summary>
    public SaveResult SaveIntakePhase(IntakePhase ip, string connectString)
    {
      // Starts as a success; only the catch blocks below set OK to false.
      SaveResult result = new SaveResult(true);

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_SaveIntakePhase";

          cmd.Parameters.AddWithValue("@IsNew", ip.IsNew);
          cmd.Parameters.AddWithValue("@PhaseID", ip.PhaseID);
          cmd.Parameters.AddWithValue("@IntakeID", ip.IntakeID);
          cmd.Parameters.AddWithValue("@BeginDate", ip.BeginDate);

          // Unset nullable dates, here and for CompletedDate below, are sent as DBNull.Value,
          // which SqlClient passes as SQL NULL. A parameter whose value is plain null would
          // instead be treated as not supplied.
          if (ip.ProjectedEnd.HasValue)
          {
            cmd.Parameters.AddWithValue("@ProjectedEnd", ip.ProjectedEnd.GetValueOrDefault());
          }
          else
          {
            cmd.Parameters.AddWithValue("@ProjectedEnd", DBNull.Value);
          }

          if (ip.CompletedDate.HasValue)
          {
            cmd.Parameters.AddWithValue("@CompletedDate", ip.CompletedDate.GetValueOrDefault());
          }
          else
          {
            cmd.Parameters.AddWithValue("@CompletedDate", DBNull.Value);
          }

          try
          {
            conn.Open();
            cmd.ExecuteNonQuery();
            result.OK = true;
          }
          catch (SqlException ex)
          {
            result.OK = false;
            result.Message = "Unable to save intake phase." + Environment.NewLine + ex.Message;
          }
          catch (Exception ex)
          {
            result.OK = false;
            result.Message = "Unable to save intake phase." + Environment.NewLine + ex.Message;
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Saves an intervention and its service session, then links each staff ID to that session, all
    /// inside one transaction. Returns the SaveResult paired with a session ID. For an existing
    /// record that ID is the caller's own SessionID; when IsNew is true it is the ID written back
    /// by proc_SaveIntervention.
    /// </summary>
    public Tuple<SaveResult, int> SaveIntervention(Intervention i, SaveArg saveArg)
    {
      SaveResult result = new SaveResult(true);
      bool isNew = i.IsNew;
      // sessionID keeps the incoming value unless the new-record branch below replaces it with the
      // procedure's output.
      int sessionID = i.Session.SessionID;

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(saveArg.ConnectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_SaveIntervention";

          // Both IDs are InputOutput: the procedure receives the current values and can write back
          // generated IDs, which are read after ExecuteNonQuery.
          SqlParameter idP = cmd.Parameters.AddWithValue("@InterventionID", i.InterventionID);
          idP.Direction = ParameterDirection.InputOutput;

          SqlParameter sessIDP = cmd.Parameters.AddWithValue("@SessionID", i.Session.SessionID);
          sessIDP.Direction = ParameterDirection.InputOutput;

          // The DateTime the procedure returns through @GetDate becomes result.ModifiedDate after
          // execution.
          SqlParameter dateP = cmd.Parameters.Add("@GetDate", SqlDbType.DateTime);
          dateP.Direction = ParameterDirection.Output;


          cmd.Parameters.AddWithValue("@IsNew", isNew);
          cmd.Parameters.AddWithValue("@UserName", saveArg.UserName);
          cmd.Parameters.AddWithValue("@ClientID", i.ClientID);
          cmd.Parameters.AddWithValue("@ClientTypeID", (int)i.ClientType);
          cmd.Parameters.AddWithValue("@IntakeID", i.IntakeID);

          // note new columns need to be added at end of parameter list so that stored procedure does not need to change
          cmd.Parameters.AddWithValue("@PoliceReport", i.PoliceReport);
          cmd.Parameters.AddWithValue("@PreviousReport", i.PreviousReport);
          cmd.Parameters.AddWithValue("@DVArrestClient", i.DVArrestClient);
          cmd.Parameters.AddWithValue("@DVArrestBatterer", i.DVArrestBatterer);
          cmd.Parameters.AddWithValue("@PreviousArrestClient", i.PreviousArrestClient);
          cmd.Parameters.AddWithValue("@PreviousArrestBatterer", i.PreviousArrestBatterer);
          cmd.Parameters.AddWithValue("@CurrentProtectionOrder", i.CurrentProtectionOrder);
          cmd.Parameters.AddWithValue("@PreviousProtectionOrder", i.PreviousProtectionOrder);
          cmd.Parameters.AddWithValue("@EmergencyMedClient", i.EmergencyMedClient);
          cmd.Parameters.AddWithValue("@EmergencyMedBatterer", i.EmergencyMedBatterer);
          cmd.Parameters.AddWithValue("@LawAgencyID", i.LawAgencyID);
          cmd.Parameters.AddWithValue("@Abuser", i.Abuser);
          cmd.Parameters.AddWithValue("@AbuserRelationshipID", i.AbuserRelationshipID);
          cmd.Parameters.AddWithValue("@Address", i.Address);
          cmd.Parameters.AddWithValue("@City", i.City);
          cmd.Parameters.AddWithValue("@State", i.State);
          cmd.Parameters.AddWithValue("@Zip", i.Zip);
          cmd.Parameters.AddWithValue("@Phone", i.Phone);
          cmd.Parameters.AddWithValue("@CountyID", i.CountyID);
          cmd.Parameters.AddWithValue("@LocationID", i.LocationID);
          cmd.Parameters.AddWithValue("@ReservationID", i.ReservationID);
          cmd.Parameters.AddWithValue("@Advocacy", i.Advocacy);


          // service session parameters
          cmd.Parameters.AddWithValue("@ProgramID", i.Session.ProgramID);
          cmd.Parameters.AddWithValue("@ServiceID", i.Session.ServiceID);
          cmd.Parameters.AddWithValue("@SessionDate", i.Session.SessionDate);
          cmd.Parameters.AddWithValue("@SessionHours", i.Session.SessionHours);
          cmd.Parameters.AddWithValue("@NumberStaff", i.Session.NumberStaff);


          // Declared outside try so the catch blocks can reach it. It stays null if Open or
          // BeginTransaction throws, which is why Rollback is called with ?.
          SqlTransaction transaction = null;
          try
          {
            conn.Open();
            // The intervention save and every staff insert below run in this Serializable
            // transaction, so an exception in any of them rolls all of them back.
            transaction = conn.BeginTransaction(IsolationLevel.Serializable);
            cmd.Transaction = transaction;

            cmd.ExecuteNonQuery();

            // Output IDs are read back only for new records; for an existing record result.ID is
            // not assigned here and sessionID keeps the caller's value.
            if (isNew)
            {
              result.ID = (int)idP.Value;
              sessionID = (int)sessIDP.Value;
            }

            result.ModifiedDate = (System.DateTime)dateP.Value;
            result.OK = true;

            // The same command is reused for the staff links. Clear detaches every parameter,
            // sessIDP included, so sessIDP can be added back as a plain input holding the resolved
            // session ID. Example: StaffID {4, 9} runs proc_InsertStaffSession twice, first with
            // @StaffID 4, then with 9.
            if (i.Session.StaffID.Count > 0)
            {
              cmd.Parameters.Clear();
              cmd.CommandText = "proc_InsertStaffSession";
              sessIDP.Value = sessionID;
              sessIDP.Direction = ParameterDirection.Input;
              cmd.Parameters.Add(sessIDP);
              SqlParameter staffIDP = cmd.Parameters.Add("@StaffID", SqlDbType.Int);

              foreach (int id in i.Session.StaffID)
              {
                staffIDP.Value = id;
                cmd.ExecuteNonQuery();
              }
            }

            // Commit comes only after the staff loop, so an exception from any insert reaches a
            // catch and also undoes the intervention save.
            transaction.Commit();
          }
          catch (SqlException ex)
          {
            transaction?.Rollback();
            result.OK = false;
            result.Message = "Unable to save intervention." + Environment.NewLine + ex.Message;
          }
          catch (Exception ex)
          {
            transaction?.Rollback();
            result.OK = false;
            result.Message = "Unable to save intervention." + Environment.NewLine + ex.Message;
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return new Tuple<SaveResult, int>(result, sessionID);
    }
#endregion

#region Util
    /// <summary>
    /// Loads proc_GetParticipantFileInfo's rows into a DataTable named ParticipantFiles. On any
    /// exception it logs and returns null, so callers can tell an error (null) from a participant
    /// with no rows (an empty table).
    /// </summary>
    public DataTable GetParticipantFileInfo(int participantID, string connectString)
    {
      DataTable dt = new DataTable("ParticipantFiles");

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetParticipantFileInfo";
          cmd.Parameters.AddWithValue("@ParticipantID", participantID);

          try
          {
            conn.Open();
            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
              dt.Load(rdr);
              rdr.Close();
            }
          }
          catch (SqlException ex)
          {
            dt = null;
            AppendLog("Error retrieving participant file info: " + ex.Message);
          }
          catch (Exception ex)
          {
            AppendLog("Error retrieving participant file info: " + ex.Message);
            dt = null;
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
    /// Fetches one file's content with ExecuteScalar, which reads only the first column of the
    /// first row. With no row, ExecuteScalar returns null and so does this method. A database NULL
    /// arrives as DBNull, whose cast to byte[] throws; the catch logs it and returns null.
    /// </summary>
    public byte[] GetParticipantFile(int fileID, string connectString)
    {
      byte[] bytes = null;

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetParticipantFile";
          cmd.Parameters.AddWithValue("@FileID", fileID);

          try
          {
            conn.Open();
            bytes = (Byte[])cmd.ExecuteScalar();
          }
          catch (SqlException ex)
          {
            bytes = null;
            AppendLog("Error retrieving participant file: " + ex.Message);
          }
          catch (Exception ex)
          {
            bytes = null;
            AppendLog("Error retrieving participant file: " + ex.Message);
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return bytes;
    }
#endregion

#region Credential
    /// <summary>
    /// Builds a Credential from proc_GetCredential. Only the first row's credential columns are
    /// read, while StaffID is read from every row into StaffIDs. Returns null when there is no row,
    /// or when an exception is caught and logged.
    /// </summary>
    public Credential GetCredential(int credentialID, string connectString)
    {
      Credential credential = new Credential();

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetCredential";
          cmd.Parameters.AddWithValue("@CredentialID", credentialID);

          try
          {
            conn.Open();

            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
              // Returning from inside the using and try still runs the finally, so the connection
              // is closed on this path too.
              if (!rdr.HasRows)
              {
                return null;
              }

              rdr.Read();
              credential.CredentialID = credentialID;
              credential.CredentialName = (string)rdr["Credential"];
              credential.Frequency = (int)rdr["Frequency"];
              // Derived, not read: a Frequency of -1 or higher sets IsRequirement true, and -2 or
              // lower sets it false. For example, 12 gives true and -2 gives false.
              credential.IsRequirement = credential.Frequency > -2;
              credential.IsSubject = (bool)rdr["IsSubject"];
              credential.IsCurrent = (bool)rdr["IsCurrent"];
              credential.CreatedBy = (string)rdr["CreatedBy"];
              credential.CreatedDate = (DateTime)rdr["CreatedDate"];
              credential.ModifiedBy = (string)rdr["ModifiedBy"];
              credential.ModifiedDate = (DateTime)rdr["ModifiedDate"];

              // A NULL StaffID on the first row adds nothing, which leaves StaffIDs empty when
              // that row carries no staff.
              if (rdr["StaffID"] != DBNull.Value)
              {
                credential.StaffIDs.Add((int)rdr["StaffID"]);
              }

              while (rdr.Read())
              {
                credential.StaffIDs.Add((int)rdr["StaffID"]);
              }

              rdr.Close();
              credential.IsNew = false;
              credential.IsChanged = false;
            }
          }
          catch (SqlException ex)
          {
            credential = null;
            AppendLog("Error retrieving credential: " + ex.Message);
          }
          catch (Exception ex)
          {
            credential = null;
            AppendLog("Error retrieving credential: " + ex.Message);
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return credential;
    }



#endregion

#region Community Member
    /// <summary>
    /// Loads a community member from four result sets, named by position as Member, Services,
    /// Referrals and Notes. The first Member row fills the scalar fields, and the other three
    /// tables are assigned to the member as loaded. Returns null when Member has no rows, or when
    /// an exception is caught and logged.
    /// </summary>
    public CommunityMember GetCommunityMember(int memberID, string connectString)
    {
      CommunityMember member = new CommunityMember() { MemberID = memberID };
      string[] tables = { "Member", "Services", "Referrals", "Notes" };
      DataSet data = new DataSet("MemberData");

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetCommunityMember";
          cmd.Parameters.AddWithValue("@MemberID", memberID);

          try
          {
            conn.Open();

            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
              // Load names result sets in the order of the tables array, so the procedure's
              // result-set order must match it.
              data.Load(rdr, LoadOption.OverwriteChanges, tables);
              rdr.Close();
            }

            // The connection is closed as soon as the DataSet is filled, before mapping. The
            // finally therefore closes it only when an exception left it open.
            conn.Close();
            System.Data.DataTable member_tbl = data.Tables["Member"];

            if (member_tbl.Rows.Count == 0)
            {
              return null;
            }

            System.Data.DataRow r = member_tbl.Rows[0];
            member.IsCurrent = (bool)r["IsCurrent"];
            member.FirstName = (string)r["FirstName"];
            member.MI = (string)r["MI"];
            member.LastName = (string)r["LastName"];

            // DOB is nullable for members, whereas the Participant and Child loaders cast DOB
            // directly.
            if (r["DOB"] == DBNull.Value)
            {
              member.DOB = null;
            }
            else
            {
              member.DOB = (DateTime)r["DOB"];
            }

            member.Sex = (string)r["Sex"];
            member.EthnicityID = (int)r["EthnicityID"];
            member.TribeID = (int)r["TribeID"];
            member.OptionalIdentifier = (string)r["OptionalIdentifier"];
            member.VictimTypeID = (int)r["VictimTypeID"];
            member.IsYouth = (bool)r["IsYouth"];
            member.CreatedBy = (string)r["CreatedBy"];
            member.CreatedDate = (DateTime)r["CreatedDate"];
            member.ModifiedBy = (string)r["ModifiedBy"];
            member.ModifiedDate = (DateTime)r["ModifiedDate"];

            member.Services = data.Tables["Services"];
            member.Referrals = data.Tables["Referrals"];
            member.Notes = data.Tables["Notes"];

            ////  NOT CHANGED WHEN FETCHED

            member.IsNew = false;
            member.IsChanged = false;

          }
          catch (SqlException ex)
          {
            member = null;
            AppendLog("Error retrieving community member: " + ex.Message);
          }
          catch (Exception ex)
          {
            member = null;
            AppendLog("Error retrieving community member: " + ex.Message);
          }
          finally
          {
            if (conn.State == ConnectionState.Open)
            {
              conn.Close();
            }
          }
        }
      }

      return member;
    }
#endregion

#region Participant
    /// <summary>
    /// Builds a Participant with its children, aliases and emergency contacts from four result sets
    /// of proc_GetParticipantComplete, read in order with NextResult. With no participant row the
    /// result is null; an exception is logged and also gives null.
    /// </summary>
    public Participant GetParticipant(int participantID, string connectString)
    {
      Participant participant = new Participant() { ParticipantID = participantID };

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetParticipantComplete";
          cmd.Parameters.AddWithValue("@ParticipantID", participantID);

          try
          {
            conn.Open();
            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
              if (rdr == null || !rdr.HasRows)
              {
                participant = null;
              }
              else
              {
                rdr.Read();
                participant.EthnicityID = (int)rdr["EthnicityID"];
                participant.FirstName = (string)rdr["FirstName"];
                participant.LastName = (string)rdr["LastName"];
                participant.MI = (string)rdr["MI"];
                participant.OptionalIdentifier = (string)rdr["OptionalIdentifier"];
                participant.Sex = (string)rdr["Sex"];
                participant.SSN = (string)rdr["SSN"];
                participant.Veteran = (bool)rdr["Veteran"];
                participant.ChronicallyHomeless = (bool)rdr["ChronicallyHomeless"];
                participant.LGBT = (bool)rdr["LGBT"];
                participant.ReturnStatusID = (int)rdr["ReturnStatusID"];
                participant.ReturnIssue = (string)rdr["ReturnIssue"];
                participant.DOB = (DateTime)rdr["DOB"];
                participant.CreatedBy = (string)rdr["CreatedBy"];
                participant.CreatedDate = (DateTime)rdr["CreatedDate"];
                participant.ModifiedBy = (string)rdr["ModifiedBy"];
                participant.ModifiedDate = (DateTime)rdr["ModifiedDate"];

                // A NULL TribeID becomes -1, the same substitution made for each child below and
                // in GetChildData.
                if (rdr["TribeID"] == DBNull.Value)
                {
                  participant.TribeID = -1;
                }
                else
                {
                  participant.TribeID = (int)rdr["TribeID"];
                }

                // A non-NULL RhbaEligible switches on the whole optional block: UseRHBA is set
                // true and the remaining columns are read, with only T19ApplicationDate allowed to
                // be NULL. Otherwise UseRHBA and these fields are left as the Participant
                // constructor set them.
                if (rdr["RhbaEligible"] != DBNull.Value)
                {
                  participant.UseRHBA = true;
                  participant.RhbaEligible = (bool)rdr["RhbaEligible"];
                  participant.EnrollmentStatus = (string)rdr["EnrollmentStatus"];
                  participant.Title19Eligible = (bool)rdr["Title19Eligible"];
                  participant.DiagnosticCode = (string)rdr["DiagnosticCode"];
                  participant.Diagnosis = (string)rdr["Diagnosis"];
                  participant.Comments = (string)rdr["Comments"];
                  participant.T19ApplicationStatus = (string)rdr["T19ApplicationStatus"];

                  if (rdr["T19ApplicationDate"] == DBNull.Value)
                  {
                    participant.T19ApplicationDate = null;
                  }
                  else
                  {
                    participant.T19ApplicationDate = (DateTime)rdr["T19ApplicationDate"];
                  }

                  participant.AhcccsID = (string)rdr["AhcccsID"];
                  participant.CisID = (string)rdr["CisID"];
                }

                // get children
                rdr.NextResult();

                // NextResult above moved to the second result set. Each row becomes a Child tied
                // to participantID, with IsNew and IsChanged cleared before it is added.
                while (rdr.Read())
                {
                  Child c = new Child(participantID);
                  c.ChildID = (int)rdr["ChildID"];
                  c.EthnicityID = (int)rdr["EthnicityID"];
                  c.FirstName = (string)rdr["FirstName"];
                  c.MI = (string)rdr["MI"];
                  c.LastName = (string)rdr["LastName"];
                  c.Sex = (string)rdr["Sex"];
                  c.DOB = (DateTime)rdr["DOB"];
                  c.CreatedDate = (DateTime)rdr["CreatedDate"];
                  c.CreatedBy = (string)rdr["CreatedBy"];
                  c.ModifiedDate = (DateTime)rdr["ModifiedDate"];
                  c.ModifiedBy = (string)rdr["ModifiedBy"];

                  if (rdr["TribeID"] == DBNull.Value)
                  {
                    c.TribeID = -1;
                  }
                  else
                  {
                    c.TribeID = (int)rdr["TribeID"];
                  }

                  c.IsNew = false;
                  c.IsChanged = false;
                  participant.Children.Add(c);
                }

                // get aliases
                rdr.NextResult();

                while (rdr.Read())
                {
                  // Alias takes the owner's ID: participantID here, but childID in GetChildData.
                  Alias a = new Alias(participantID);
                  a.AliasID = (int)rdr["AliasID"];
                  a.FirstName = (string)rdr["FirstName"];
                  a.MI = (string)rdr["MI"];
                  a.LastName = (string)rdr["LastName"];
                  a.CreatedBy = (string)rdr["CreatedBy"];
                  a.CreatedDate = (DateTime)rdr["CreatedDate"];
                  a.ModifiedBy = (string)rdr["ModifiedBy"];
                  a.ModifiedDate = (DateTime)rdr["ModifiedDate"];
                  a.IsChanged = false;
                  a.IsNew = false;
                  participant.Aliases.Add(a);
                }

                // get emergency contacts
                rdr.NextResult();

                // Emergency contacts come from the fourth result set. The participant's own
                // IsChanged and IsNew flags are cleared only after all four sets are read.
                while (rdr.Read())
                {
                  EmerContact ec = new EmerContact(participantID);
                  ec.EmerContactID = (int)rdr["EmerContactID"];
                  ec.Relationship = (string)rdr["Relationship"];
                  ec.ContactName = (string)rdr["ContactName"];
                  ec.Address = (string)rdr["Address"];
                  ec.City = (string)rdr["City"];
                  ec.State = (string)rdr["State"];
                  ec.Zip = (string)rdr["Zip"];
                  ec.Phone = (string)rdr["Phone"];
                  ec.CreatedDate = (DateTime)rdr["CreatedDate"];
                  ec.CreatedBy = (string)rdr["CreatedBy"];
                  ec.ModifiedDate = (DateTime)rdr["ModifiedDate"];
                  ec.ModifiedBy = (string)rdr["ModifiedBy"];
                  ec.IsChanged = false;
                  ec.IsNew = false;
                  participant.EmerContacts.Add(ec);
                }
                participant.IsChanged = false;
                participant.IsNew = false;
              }

              rdr.Close();
            }
          }
          catch (SqlException ex)
          {
            participant = null;
            AppendLog("Error retrieving participant: " + ex.Message);
          }
          catch (Exception ex)
          {
            participant = null;
            AppendLog("Error retrieving participant: " + ex.Message);
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return participant;
    }

    /// <summary>
    /// Loads five result sets, named by position as Intakes, Notes, ServiceSessions, Referrals and
    /// Files, then has ModifyTables rewrite three of them in place. Any exception, including one
    /// raised inside ModifyTables, discards the whole DataSet, logs, and returns null.
    /// </summary>
    public DataSet GetParticipantLists(int participantID, string connectString)
    {
      DataSet data = new DataSet("ParticipantLists");
      string[] tables = { "Intakes", "Notes", "ServiceSessions", "Referrals", "Files" };

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetParticipantLists";
          cmd.Parameters.AddWithValue("@ParticipantID", participantID);

          try
          {
            conn.Open();

            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
              data.Load(rdr, LoadOption.OverwriteChanges, tables);
              rdr.Close();
            }

            ModifyTables(ref data);
          }
          catch (SqlException ex)
          {
            data = null;
            AppendLog("Error retrieving participant lists: " + ex.Message);
          }
          catch (Exception ex)
          {
            data = null;
            AppendLog("Error retrieving participant lists: " + ex.Message);
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return data;
    }

    /// <summary>
    /// Rewrites three tables in place for GetParticipantLists and GetChildData. Both callers'
    /// DataSets must therefore hold Notes.NoteText, ServiceSessions with SessionID, NumberStaff and
    /// StaffName, and Referrals with ReferralID and StaffName. Loaded columns are made writable
    /// first, and StaffName gets MaxLength -1, meaning no length limit, so joined names are not
    /// rejected.
    /// </summary>
    private void ModifyTables(ref DataSet ds)
    {
      // NOTES
      DataColumn c = ds.Tables["Notes"].Columns["NoteText"];
      c.ReadOnly = false;
      int ord = c.Ordinal;

      foreach (DataRow n in ds.Tables["Notes"].Rows)
      {
        string text = (string)n[ord];

        // Notes of 70 characters or more are cut to their first 70 and get "..." appended. A
        // 100-character note becomes 73 characters, and one of exactly 70 keeps its text plus the
        // three dots.
        if (text.Length >= 70)
        {
          n[ord] = text.Substring(0, 70) + "...";
        }
      }

      // SERVICES
      DataTable serv_t = ds.Tables["ServiceSessions"];
      serv_t.Columns["StaffName"].ReadOnly = false;
      serv_t.Columns["StaffName"].MaxLength = -1;
      // last_sessID holds the SessionID of the row visited just before, which is the row directly
      // below, since the loop walks from the last row up.
      int last_sessID = 0;

      // Walking backwards lets row n+1 be removed without shifting any row still to be visited,
      // and rows sharing a SessionID must be adjacent to merge. Example with NumberStaff 2, rows
      // (7, Ann) then (7, Bob): row 1 becomes "2: Bob", then row 0 becomes "2: Bob; Ann" and row 1
      // is removed.
      for (int n = serv_t.Rows.Count - 1; n > -1; n--) 
      {
        DataRow r =  serv_t.Rows[n];
        string sName = (string)r["StaffName"];

        if ((int)r["SessionID"] == last_sessID)
        {
          if (sName.Length > 0)
          {
            r["StaffName"] = serv_t.Rows[n + 1]["StaffName"] + "; " + sName;
          }

          serv_t.Rows.Remove(serv_t.Rows[n + 1]);
        }
        else
        {
          // The first row seen for a session gets its staff count as a prefix, or holds just the
          // count when it has no name; NumberStaff 3 with no name gives "3".
          string staffText = ((int)r["NumberStaff"]).ToString();

          if (sName.Length > 0)
          {
            r["StaffName"] = staffText + ": " + sName;
          }
          else
          {
            r["StaffName"] = staffText;
          }
        }

        last_sessID = (int)r["SessionID"];
      }


      // REFERRALS
      DataTable refer_t = ds.Tables["Referrals"];
      refer_t.Columns["StaffName"].ReadOnly = false;
      refer_t.Columns["StaffName"].MaxLength = -1;
      int last_referralID = 0;

      // Referrals merge the same way, keyed on ReferralID but with no count prefix, and a lone row
      // with a NULL StaffName becomes an empty string. Example: rows (4, Ann) then (4, Bob) end as
      // one row holding "Bob; Ann".
      for (int i = refer_t.Rows.Count - 1; i > -1; i--)
      {
        DataRow r = refer_t.Rows[i];

        if ((int)r["ReferralID"] == last_referralID)
        {
          if (r["StaffName"] != DBNull.Value)
          {
            r["StaffName"] = refer_t.Rows[i + 1]["StaffName"] + "; " + r["StaffName"];
          }

          refer_t.Rows.Remove(refer_t.Rows[i + 1]);
        }
        else if (r["StaffName"] == DBNull.Value)
        {
          r["StaffName"] = "";
        }

        last_referralID = (int)r["ReferralID"];
      }
    }
#endregion

#region Child  
    /// <summary>
    /// Loads a child and its related lists from six result sets, named by position in tables. The
    /// Child and Aliases tables become a Child object with its aliases and are then removed from
    /// the DataSet. ModifyTables reshapes the remaining lists as it does for a participant. On any
    /// caught exception, the tuple's DataSet is null after logging.
    /// </summary>
    public Tuple<Child, DataSet> GetChildData(int childID, string connectString)
    {
      Child c = new Child();
      DataSet ds = new DataSet("ChildLists");
      string[] tables = { "Child", "Aliases", "ChildIntakes", "ServiceSessions", "Referrals", "Notes" };

      using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
      {
        using (SqlCommand cmd = conn.CreateCommand())
        {
          cmd.CommandType = CommandType.StoredProcedure;
          cmd.CommandText = "proc_GetChildData";
          cmd.Parameters.AddWithValue("@ChildID", childID);

          try
          {
            conn.Open();
            using (SqlDataReader rdr = cmd.ExecuteReader())
            {
              ds.Load(rdr, LoadOption.OverwriteChanges, tables);
              rdr.Close();
            }

            // get child
            DataTable child_t = ds.Tables["Child"];
            c.ChildID = childID;
            // When the Child table has no rows, Rows[0] throws. The catch then sets ds to null,
            // and the returned Child carries only the ChildID assigned above.
            System.Data.DataRow r = child_t.Rows[0];
            c.FirstName = (string)r["FirstName"];
            c.MI = (string)r["MI"];
            c.LastName = (string)r["LastName"];
            c.ParticipantID = (int)r["ParticipantID"];
            c.DOB = (DateTime)r["DOB"];
            c.EthnicityID = (int)r["EthnicityID"];
            c.Sex = (string)r["Sex"];

            if (r["TribeID"] == DBNull.Value)
            {
              c.TribeID = -1;
            }
            else
            {
              c.TribeID = (int)r["TribeID"];
            }

            c.CreatedBy = (string)r["CreatedBy"];
            c.CreatedDate = (DateTime)r["CreatedDate"];
            c.ModifiedBy = (string)r["ModifiedBy"];
            c.ModifiedDate = (DateTime)r["ModifiedDate"];
            c.ParentName = (string)r["ParentName"];

            // get aliases
            foreach (DataRow rr in ds.Tables["Aliases"].Rows) 
            {
              Alias a = new Alias(childID);
              a.AliasID = (int)rr["AliasID"];
              a.FirstName = (string)rr["FirstName"];
              a.MI = (string)rr["MI"];
              a.LastName = (string)rr["LastName"];
              a.CreatedBy = (string)rr["CreatedBy"];
              a.CreatedDate = (DateTime)rr["CreatedDate"];
              a.ModifiedBy = (string)rr["ModifiedBy"];
              a.ModifiedDate = (DateTime)rr["ModifiedDate"];
              a.IsChanged = false;
              a.IsNew = false;
              c.Aliases.Add(a);
            }

            //// NOT CHANGED
            c.IsNew = false;
            c.IsChanged = false;

            // remove child and alias tables - all we need now is the combined lists
            ds.Tables.Remove(ds.Tables["Child"]);
            ds.Tables.Remove(ds.Tables["Aliases"]);
            // Notes, ServiceSessions and Referrals are still present after the removals, as
            // ModifyTables requires; an exception inside it also sets ds to null.
            ModifyTables(ref ds);
          }
          catch (SqlException ex)
          {
            ds = null;
            AppendLog("Error retrieving child data: " + ex.Message);
          }
          catch (Exception ex)
          {
            ds = null;
            AppendLog("Error retrieving child data: " + ex.Message);
          }
          finally
          {
            conn.Close();
          }
        }
      }

      return new Tuple<Child, DataSet>(c, ds);
    }

    #endregion
  }
}
