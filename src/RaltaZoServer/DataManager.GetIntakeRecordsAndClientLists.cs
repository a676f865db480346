/*
 * Loads intake, release, assessment and intervention records and client lists from SQL Server
 * stored procedures, returning them as shared model objects, DataTables or DataSets. Each method
 * builds its connection string from a server part (the serverInfo field or Globals.ServerInfo)
 * plus Credentials(connectString). It then runs one or two procedures and maps result columns by
 * name. Any exception is caught, written through AppendLog and turned into a null return, so
 * callers must treat null as "not found or failed". The record loaders other than
 * GetOriginIntakeData also mark their result IsNew = false and IsChanged = false, so it starts as
 * an unmodified, already-stored record.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using System.ServiceModel;
using System.ServiceProcess;

using System.Collections.Generic;

using RaltaZo.Shared;

namespace RaltaZo.Server
{
	partial class DataManager : IDataManager
	{
		#region Intake
		/// <summary>
		/// Reads one intake from two result sets: the first row of the first set fills the scalar
		/// fields, and every row of the second set adds one VictimTypeID. Returns null when the
		/// first set is empty or on any error. Only LastAbuseDate, YearsSchooling, NumberChildren
		/// and IncomeEntry are checked for DBNull. A NULL in any other column makes its direct cast
		/// throw InvalidCastException, which the general catch turns into a null return.
		/// </summary>
		public Intake GetOriginIntakeData(int originIntakeID, string connectString)
		{
			// Created up front so the mapping below can fill it in place; every failure path
			// replaces it with null rather than returning a half-filled object.
			Intake i = new Intake();

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "proc_GetOriginIntakeData";
					cmd.CommandType = CommandType.StoredProcedure;

					cmd.Parameters.AddWithValue("@IntakeID", originIntakeID);

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							// HasRows looks only at the first result set, so an intake with no
							// victim-type rows is still returned, just with nothing added to
							// VictimTypeID.
							if (!reader.HasRows)
							{
								AppendLog("Origin intake data not found.");
								i = null;
							}
							else
							{
								// Only the first row is used; any further rows in the first result
								// set are skipped when NextResult is called below.
								reader.Read();

								i.DVArrestClient = (bool)reader["DVArrestClient"];
								i.DVArrestBatterer = (bool)reader["DVArrestBatterer"];
								i.PreviousArrestClient = (bool)reader["PreviousArrestClient"];
								i.PreviousArrestBatterer = (bool)reader["PreviousArrestBatterer"];
								i.EmergencyMedClient = (bool)reader["EmergencyMedClient"];
								i.EmergencyMedBatterer = (bool)reader["EmergencyMedBatterer"];
								i.PreviousReport = (bool)reader["PreviousReport"];
								i.PoliceReport = (bool)reader["PoliceReport"];
								i.ProtectionOrder = (bool)reader["ProtectionOrder"];
								i.PreviousProtectionOrder = (bool)reader["PreviousProtectionOrder"];
								// Nullable columns follow this pattern: a database NULL becomes a
								// null property instead of failing the cast.
								if (reader["LastAbuseDate"] == DBNull.Value)
									i.LastAbuseDate = null;
								else
									i.LastAbuseDate = (DateTime)reader["LastAbuseDate"];
								i.AbuserRelationshipID = (int)reader["AbuserRelationshipID"];
								i.AbuseEconomic = (bool)reader["AbuseEconomic"];
								i.AbusePhysical = (bool)reader["AbusePhysical"];
								i.AbuseSexual = (bool)reader["AbuseSexual"];
								i.AbuseVerbalPsychological = (bool)reader["AbuseVerbalPsychological"];
								i.AbuseWitness = (bool)reader["AbuseWitness"];
								// The property AbuseAsChild is filled from the column
								// AbusedAsChild; renaming either side must keep this pairing.
								i.AbuseAsChild = (bool)reader["AbusedAsChild"];
								i.PregnantDuringDV = (bool)reader["PregnantDuringDV"];
								i.MiscarriageDuringDV = (bool)reader["MiscarriageDuringDV"];

								i.LanguageID = (int)reader["LanguageID"];
								i.CitizenshipID = (int)reader["CitizenshipID"];
								i.MaritalStatusID = (int)reader["MaritalStatusID"];
								i.ReligionID = (int)reader["ReligionID"];

								if (reader["YearsSchooling"] == DBNull.Value)
									i.YearsSchooling = null;
								else
									i.YearsSchooling = (int)reader["YearsSchooling"];
								if (reader["NumberChildren"] == DBNull.Value)
									i.NumberChildren = null;
								else
									i.NumberChildren = (int)reader["NumberChildren"];

								i.Address = (string)reader["Address"];
								i.City = (string)reader["City"];
								i.State = (string)reader["State"];
								i.Zip = (string)reader["Zip"];
								i.Phone = (string)reader["Phone"];
								i.CountyID = (int)reader["CountyID"];
								i.LocationID = (int)reader["LocationID"];
								i.ReservationID = (int)reader["ReservationID"];

								i.HealthStatus = (string)reader["HealthStatus"];
								i.PreviousMedDiscussion = (bool)reader["PreviousMedDiscussion"];
								i.MentalIllness = (bool)reader["MentalIllness"];
								i.HIVAIDS = (bool)reader["HIVAIDS"];
								i.DevDisability = (bool)reader["DevDisability"];
								i.PhysDisability = (bool)reader["PhysDisability"];
								i.Allergies = (bool)reader["Allergies"];
								i.Pregnant = (bool)reader["Pregnant"];
								i.ChronicHealthCondition = (bool)reader["ChronicHealthCondition"];
								i.Medication = (bool)reader["Medication"];
								i.SubstanceAbuseID = (int)reader["SubstanceAbuseID"];
								i.SubstanceTreatmentID = (int)reader["SubstanceTreatmentID"];
								i.HealthComments = (string)reader["HealthComments"];
								i.EmploymentID = (int)reader["EmploymentID"];

								if (reader["IncomeEntry"] == DBNull.Value)
									i.IncomeEntry = null;
								else
									i.IncomeEntry = (int)reader["IncomeEntry"];
								i.SS = (bool)reader["SS"];
								i.SSI = (bool)reader["SSI"];
								i.SSDI = (bool)reader["SSDI"];
								i.TANF = (bool)reader["TANF"];
								i.GenPubAssistance = (bool)reader["GenPubAssistance"];
								i.WIC = (bool)reader["WIC"];
								i.AHCCCS = (bool)reader["AHCCCS"];
								i.Medicare = (bool)reader["Medicare"];
								i.Medicaid = (bool)reader["Medicaid"];
								i.UnemploymentBenefits = (bool)reader["UnemploymentBenefits"];
								i.EmploymentIncome = (bool)reader["EmploymentIncome"];
								i.VetBenefits = (bool)reader["VetBenefits"];
								i.ChildSupport = (bool)reader["ChildSupport"];
								i.KidsCare = (bool)reader["KidsCare"];
								i.LowIncomeHousing = (bool)reader["LowIncomeHousing"];
								i.FoodStamps = (bool)reader["FoodStamps"];
								i.CashAssistance = (bool)reader["CashAssistance"];
								i.NoFinancialResources = (bool)reader["NoFinancialResources"];
								i.TANF_Eligible = (bool)reader["TANF_Eligible"];
								i.IncomeOther = (string)reader["IncomeOther"];

								// Moves to the second result set; if the procedure returns only
								// one set, NextResult returns false and the loop below adds
								// nothing.
								reader.NextResult();
								while (reader.Read())
									i.VictimTypeID.Add((int)reader["VictimTypeID"]);
								reader.Close();
							}
						}
					}
					catch(SqlException ex)
					{
						// Both catch blocks handle errors the same way: log the message and return
						// null.
						AppendLog("Error retrieving origin intake data: " + ex.Message);
						i = null;
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving origin intake data: " + ex.Message);
						i = null;
					}
					finally
					{
						// Runs on success and failure alike; the enclosing using would also
						// dispose the connection, so this only closes it earlier.
						conn.Close();
					}
				}
			}

			return i;
		}
		#endregion

		/// <summary>
		/// Loads one information release. The procedure returns one row per released entity, and
		/// the header columns are repeated on each row. The header is taken from the first row and
		/// the EntityID of every row is collected. For example, a release covering 3 entities
		/// yields 3 rows and ReleaseEntities gains 3 ids. Returns null with no log entry when
		/// nothing matches, and null with a log entry on error.
		/// </summary>
		public InfoRelease GetInfoRelease(int releaseID, string connectString)
		{
			InfoRelease i = new InfoRelease();

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "proc_GetInfoRelease";

					cmd.Parameters.AddWithValue("@ReleaseID", releaseID);

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							if (reader == null || !reader.HasRows)
							{
								i = null;
							}
							else
							{
								reader.Read();

								// ReleaseID comes from the argument, not from a column, so the
								// procedure need not return it.
								i.ReleaseID = releaseID;
								i.ReleaseTypeID = (int)reader["ReleaseTypeID"];
								i.ParticipantID = (int)reader["ParticipantID"];
								// The "as DateTime?" conversion yields null for DBNull, so
								// open-ended date ranges load without a separate null check.
								i.FromDate = reader["FromDate"] as DateTime?;
								i.ToDate = reader["ToDate"] as DateTime?;
								i.CreatedBy = (string)reader["CreatedBy"];
								i.CreatedDate = (DateTime)reader["CreatedDate"];
								i.ModifiedBy = (string)reader["ModifiedBy"];
								i.ModifiedDate = (DateTime)reader["ModifiedDate"];

								// The first row was already consumed by Read above, so its
								// EntityID is added before the loop reads the remaining rows.
								i.ReleaseEntities.Add((int)reader["EntityID"]);
								while (reader.Read())
									i.ReleaseEntities.Add((int)reader["EntityID"]);

								reader.Close();
								// Marks the freshly loaded release as stored and unmodified.
								i.IsNew = false;
								i.IsChanged = false;
							}
						}
					}
					catch (SqlException ex)
					{
						i = null;
						AppendLog("Error retrieving information release: " + ex.Message);
					}
					catch (Exception ex)
					{
						i = null;
						AppendLog("Error retrieving information release: " + ex.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}

			return i;
		}

		/// <summary>
		/// Loads one abuser intake from the first row of a single result set; AbuserIntakeID is set
		/// from the argument before the query runs. Returns null when no row matches or on error.
		/// ExitDate and Income are the only columns checked for DBNull.
		/// </summary>
		public AbuserIntake GetAbuserIntake(int abuserIntakeID, string connectString)
		{
			AbuserIntake a = new AbuserIntake() { AbuserIntakeID = abuserIntakeID };

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "proc_GetAbuserIntake";

					cmd.Parameters.AddWithValue("@AbuserIntakeID", abuserIntakeID);

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							if (reader == null || !reader.HasRows)
							{
								// Discards the object created above, whose only set value was the
								// ID, so callers get null instead of a mostly empty intake.
								a = null;
							}
							else
							{
								reader.Read();

								a.AbuserID = (int)reader["AbuserID"];
								a.ProgramID = (int)reader["ProgramID"];
								a.VictimRelationshipID = (int)reader["VictimRelationshipID"];
								a.SubstanceAbuseID = (int)reader["SubstanceAbuseID"];
								a.SubstanceTreatmentID = (int)reader["SubstanceTreatmentID"];
								a.CounselingStatusID = (int)reader["CounselingStatusID"];
								a.CounselingResultID = (int)reader["CounselingResultID"];
								a.EntryDate = (DateTime)reader["EntryDate"];
								if (reader["ExitDate"] == DBNull.Value)
									a.ExitDate = null;
								else
									a.ExitDate = (DateTime)reader["ExitDate"];

								a.TANF = (bool)reader["TANF"];
								a.WIC = (bool)reader["WIC"];
								a.SSI = (bool)reader["SSI"];
								a.SSDI = (bool)reader["SSDI"];
								a.FoodStamps = (bool)reader["FoodStamps"];
								a.LowIncomeHousing = (bool)reader["LowIncomeHousing"];
								a.AHCCCS = (bool)reader["AHCCCS"];
								a.CashAssistance = (bool)reader["CashAssistance"];
								if (reader["Income"] == DBNull.Value)
									a.Income = null;
								else
									a.Income = (int)reader["Income"];

								a.AbusePhysical = (bool)reader["AbusePhysical"];
								a.AbuseSexual = (bool)reader["AbuseSexual"];
								a.AbuseVerbalPsychological = (bool)reader["AbuseVerbalPsychological"];
								a.AbuseEconomic = (bool)reader["AbuseEconomic"];
								a.AbusedAsChild = (bool)reader["AbusedAsChild"];
								a.AbuseWitness = (bool)reader["AbuseWitness"];

								a.CreatedDate = (DateTime)reader["CreatedDate"];
								a.CreatedBy = (string)reader["CreatedBy"];
								a.ModifiedBy = (string)reader["ModifiedBy"];
								a.ModifiedDate = (DateTime)reader["ModifiedDate"];

								a.IsNew = false;
								a.IsChanged = false;
							}
							// Reached on both branches; the using block would also close the
							// reader.
							reader.Close();
						}
					}
					catch (SqlException ex)
					{
						a = null;
						AppendLog("Error retrieving abuser intake: " + ex.Message);
					}
					catch (Exception ex)
					{
						a = null;
						AppendLog("Error retrieving abuser intake: " + ex.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}

			return a;
		}

		/// <summary>
		/// Loads one self-sufficiency assessment: the header from the first result set, then one
		/// DomainID/StatusID pair per row of the second. There is no HasRows check. If no header
		/// row comes back, reading IntakeID throws InvalidOperationException, and the general catch
		/// logs it and returns null.
		/// </summary>
		public Assessment GetAssessment(int assessmentID, string connectString)
		{
			Assessment a = new Assessment() { AssessmentID = assessmentID };

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			using (SqlCommand cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetAssessment";

				cmd.Parameters.AddWithValue("@AssessmentID", assessmentID);

				try
				{
					conn.Open();
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						reader.Read();
						a.IntakeID = (int)reader["IntakeID"];
						a.AssessmentDate = (DateTime)reader["AssessmentDate"];
						a.CreatedBy = (string)reader["CreatedBy"];
						a.CreatedDate = (DateTime)reader["CreatedDate"];
						a.ModifiedBy = (string)reader["ModifiedBy"];
						a.ModifiedDate = (DateTime)reader["ModifiedDate"];

						// Switches to the item result set; each row adds its domain together with
						// the status recorded for it.
						reader.NextResult();
						while (reader.Read())
							a.AssessmentItems.Add((int)reader["DomainID"], (int)reader["StatusID"]);

						a.IsNew = false;
						a.IsChanged = false;
					}
				}
				catch (SqlException ex)
				{
					a = null;
					AppendLog("Error retrieving self-sufficiency assessment: " + ex.Message);
				}
				catch (Exception ex)
				{
					a = null;
					AppendLog("Error retrieving self-sufficiency assessment: " + ex.Message);
				}
				finally
				{
					conn.Close();
				}

				// Returning inside the using blocks is fine: the connection and command are
				// disposed after the return value is set.
				return a;
			}
		}

		/// <summary>
		/// Loads one intervention and its service session from a single result set. Each row
		/// repeats the intervention and session columns and carries one StaffID. The first row
		/// fills the intervention and session, and further rows only add staff ids. Returns null on
		/// any error, including an empty result, because reading a column with no current row
		/// throws.
		/// </summary>
		public Intervention GetIntervention(int interventionID, string connectString)
		{
			Intervention i = new Intervention() { InterventionID = interventionID };

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			using (SqlCommand cmd = conn.CreateCommand())
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "proc_GetIntervention";

				cmd.Parameters.AddWithValue("@InterventionID", interventionID);

				try
				{
					conn.Open();
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						reader.Read();

						i.ClientID = (int)reader["ClientID"];
						// Unboxes the integer ClientTypeID directly into the enum, which works
						// because the enum's underlying type is int; the value then decides which
						// name column below is read.
						i.ClientType = (Enums.ClientType)reader["ClientTypeID"];
						i.IntakeID = (int)reader["IntakeID"];

						// Participants take their name from ParticipantName and every other client
						// type from MemberName, so the procedure must return both columns.
						if (i.ClientType == Enums.ClientType.Participant)
							i.ClientName = (string)reader["ParticipantName"];
						else
							i.ClientName = (string)reader["MemberName"];

						// When EntryDate is NULL the property is left at the value the
						// Intervention constructor gave it.
						if (reader["EntryDate"] != DBNull.Value)
							i.EntryDate = (DateTime)reader["EntryDate"];

						i.PoliceReport = (bool)reader["PoliceReport"];
						i.PreviousReport = (bool)reader["PreviousReport"];
						i.DVArrestClient = (bool)reader["DVArrestClient"];
						i.DVArrestBatterer = (bool)reader["DVArrestBatterer"];
						i.PreviousArrestClient = (bool)reader["PreviousArrestClient"];
						i.PreviousArrestBatterer = (bool)reader["PreviousArrestBatterer"];
						i.CurrentProtectionOrder = (bool)reader["CurrentProtectionOrder"];
						i.PreviousProtectionOrder = (bool)reader["PreviousProtectionOrder"];
						i.EmergencyMedClient = (bool)reader["EmergencyMedClient"];
						i.EmergencyMedBatterer = (bool)reader["EmergencyMedBatterer"];

						i.LawAgencyID = (int)reader["LawAgencyID"];
						i.Abuser = (string)reader["Abuser"];
						i.AbuserRelationshipID = (int)reader["AbuserRelationshipID"];

						i.Address = (string)reader["Address"];
						i.City = (string)reader["City"];
						i.State = (string)reader["State"];
						i.Zip = (string)reader["Zip"];
						i.Phone = (string)reader["Phone"];
						i.CountyID = (int)reader["CountyID"];
						i.LocationID = (int)reader["LocationID"];
						i.ReservationID = (int)reader["ReservationID"];

						i.Advocacy = (string)reader["Advocacy"];

						i.ModifiedBy = (string)reader["ModifiedBy"];
						i.ModifiedDate = (DateTime)reader["ModifiedDate"];
						i.CreatedBy = (string)reader["CreatedBy"];
						i.CreatedDate = (DateTime)reader["CreatedDate"];

						// The session is built from the first row only. The direct cast to double
						// requires SessionHours to arrive as a double, i.e. a SQL float column.
						ServiceSession s = new ServiceSession()
						{
							SessionID = (int)reader["SessionID"],
							SessionDate = (DateTime)reader["SessionDate"],
							SessionHours = (double)reader["SessionHours"],
							ServiceID = (int)reader["ServiceID"],
							ProgramID = (int)reader["ProgramID"],
							NumberStaff = (int)reader["NumberStaff"]
						};

						// A NULL StaffID on the first row is taken to mean no staff, and the
						// remaining rows are not read. Otherwise every row adds one id, so two
						// staff rows give StaffID a list of two.
						if (reader["StaffID"] != DBNull.Value)
						{
							s.StaffID.Add((int)reader["StaffID"]);
							while (reader.Read())
								s.StaffID.Add((int)reader["StaffID"]);
						}

						reader.Close();

						// The session is attached only after all staff rows are read.
						i.Session = s;
						i.IsNew = false;
						i.IsChanged = false;
					}
				}
				catch (SqlException ex)
				{
					i = null;
					AppendLog("Error retrieving intervention: " + ex.Message);
				}
				catch (Exception ex)
				{
					i = null;
					AppendLog("Error retrieving intervention: " + ex.Message);
				}
				finally
				{
					conn.Close();
				}
			}

			return i;
		}

		/// <summary>
		/// Returns whatever rows proc_DuplicatedParticipants produces, in a table named
		/// "Duplicates". Returns null on error, and an empty table when nothing is duplicated.
		/// </summary>
		public DataTable GetDuplicateDOBs(string connectString)
		{
			DataTable dt = new DataTable("Duplicates");

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "proc_DuplicatedParticipants";

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							// DataTable.Load reads the first result set into the table, creating
							// its columns from the reader's schema.
							dt.Load(reader);
							reader.Close();
						}
					}
					catch (SqlException ex)
					{
						dt = null;
						AppendLog("Error retrieving duplicated participants: " + ex.Message);
					}
					catch (Exception ex)
					{
						dt = null;
						AppendLog("Error retrieving duplicated participants: " + ex.Message);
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
		/// Returns a settings map built from the first row of proc_GetPrompts: the first three
		/// columns become entries keyed by column name. Returns an empty dictionary when no row
		/// exists and null on error. GetInt32 requires each of these columns to be an int, and the
		/// column order fixes which three are taken. Two columns with the same name make Add throw,
		/// which also ends in a null return.
		/// </summary>
		public Dictionary<string, int> GetDelinquentSettings(string connectString)
		{
			Dictionary<string, int> settings = new Dictionary<string, int>();

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "proc_GetPrompts";

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							if (reader.HasRows)
							{
								reader.Read();
								settings.Add(reader.GetName(0), reader.GetInt32(0));
								settings.Add(reader.GetName(1), reader.GetInt32(1));
								settings.Add(reader.GetName(2), reader.GetInt32(2));
							}
							reader.Close();
						}
					}
					catch (SqlException ex)
					{
						settings = null;
						AppendLog("Error retrieving delinquent settings: " + ex.Message);
					}
					catch (Exception ex)
					{
						settings = null;
						AppendLog("Error retrieving delinquent settings: " + ex.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}

			return settings;
		}

		/// <summary>
		/// Returns the rows of proc_GetTANFvalues as a table named "TANF", or null on error.
		/// </summary>
		public DataTable GetTanfValues(string connectString)
		{
			DataTable dt = new DataTable("TANF");

			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			using (SqlCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = "proc_GetTANFvalues";
				cmd.CommandType = CommandType.StoredProcedure;

				try
				{
					conn.Open();
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						dt.Load(reader);
						reader.Close();
					}
				}
				catch (SqlException ex)
				{
					dt = null;
					AppendLog("Error retrieving TANF values: " + ex.Message);
				}
				catch (Exception ex)
				{
					dt = null;
					AppendLog("Error retrieving TANF values: " + ex.Message);
				}
				finally
				{
					conn.Close();
				}
			}

			return dt;
		}

		/// <summary>
		/// Returns participants as a table named "Participants". The flag selects between two
		/// procedures: all participants when true, current participants when false. Unlike the
		/// methods above, it builds its connection string from Globals.ServerInfo and has a single
		/// general catch.
		/// </summary>
		public DataTable GetParticipants(bool allParticipants, string connectString)
		{
			DataTable dt = new DataTable("Participants");

			using (SqlConnection conn = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					if (allParticipants)
						cmd.CommandText = "proc_AllParticipants";
					else
						cmd.CommandText = "proc_CurrentParticipants";

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							dt.Load(reader);
							reader.Close();
						}
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving participants: " + ex.Message);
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
		/// Returns children the same way as GetParticipants: the flag chooses between the
		/// all-children and current-children procedures, and the result is null on error.
		/// </summary>
		public DataTable GetChildren(bool allChildren, string connectString)
		{
			DataTable dt = new DataTable("Children");

			using (SqlConnection conn = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					if (allChildren)
						cmd.CommandText = "proc_AllChildren";
					else
						cmd.CommandText = "proc_CurrentChildren";

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							dt.Load(reader);
							reader.Close();
						}
					}
					catch (Exception ex)
					{
						dt = null;
						AppendLog("Error retrieving children: " + ex.Message);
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
		/// Returns abusers the same way: the flag chooses between the all-abusers and
		/// current-abusers procedures, and the result is null on error.
		/// </summary>
		public DataTable GetAbusers(bool allAbusers, string connectString)
		{
			DataTable dt = new DataTable("Abusers");

			using (SqlConnection conn = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					if (allAbusers)
						cmd.CommandText = "proc_AllAbusers";
					else
						cmd.CommandText = "proc_CurrentAbusers";

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							dt.Load(reader);
							reader.Close();
						}
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving abusers: " + ex.Message);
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

		public DataTable GetCommunityMembers(bool allMembers, string connectString)
		{
			DataTable dt = new DataTable("Members");

			using (SqlConnection conn = new SqlConnection(Globals.ServerInfo + Credentials(connectString))) 
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "proc_GetCommunityMembers";

					cmd.Parameters.AddWithValue("@AllMembers", allMembers);

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							dt.Load(reader);
							reader.Close();
						}
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving community members: " + ex.Message);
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

		public DataSet GetClients(bool all, string connectString)
		{
			// The names are matched to result sets by position, so this order must follow the
			// order in which the procedure returns its sets.
			string[] tables = { "Participants", "Children", "Abusers", "OptionalIDs", "CommunityMembers" };

			DataSet ds = new DataSet("Clients");

			using (SqlConnection conn = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = "proc_GetClients";
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@All", all);

					try
					{
						conn.Open();
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							// OverwriteChanges loads the rows in the Unchanged state, so the
							// DataSet starts with no pending edits.
							ds.Load(reader, LoadOption.OverwriteChanges, tables);
							reader.Close();
						}
					}
					catch (SqlException ex)
					{
						ds = null;
						AppendLog("Error retrieving clients: " + ex.Message);
					}
					catch (Exception ex)
					{
						ds = null;
						AppendLog("Error retrieving clients: " + ex.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Builds the data for referral lists over a date range. When haveAllClients is false, it
		/// first loads six client and intake tables from an activity procedure chosen by
		/// byReferralDate. It always loads a final "Referrals" table, so when haveAllClients is
		/// true that is the only table returned. Returns null if either query fails.
		/// </summary>
		public DataSet GetReferralLists(DateTime fromDate, DateTime toDate, bool haveAllClients, bool byReferralDate, string connectString)
		{
			DataSet ds = new DataSet("ReferralLists");

			// Make enough adjustment to dates to accommodate time entries
			AdjustSelectionDates(ref fromDate, ref toDate);

			// The dates were adjusted above before being bound here, so both procedures see the
			// widened range.
			using (SqlConnection conn = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand cmd = conn.CreateCommand())
				{
					cmd.CommandType = CommandType.StoredProcedure;

					cmd.Parameters.AddWithValue("@FromDate", fromDate);
					cmd.Parameters.AddWithValue("@ToDate", toDate);

					try
					{
						conn.Open();
						// One command is reused for both queries. @ByReferralDate is added only
						// after the client query has run, so the activity procedure receives just
						// the two date parameters.
						if (!haveAllClients)
						{
							// By referral date when true, by edit date when false; the same flag
							// is later passed to proc_GetReferrals.
							if (byReferralDate)
								cmd.CommandText = "proc_GetActivityClients";
							else
								cmd.CommandText = "proc_GetActivityClientsByEditDate";
							// These names differ from GetClients: a different order, "Community"
							// instead of "CommunityMembers", plus "IntakeData". Consumers of this
							// DataSet must use these names.
							string[] tables = { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };

							using (SqlDataReader reader = cmd.ExecuteReader())
							{
								ds.Load(reader, LoadOption.OverwriteChanges, tables);
								reader.Close();
							}
						}

						// The command keeps @FromDate and @ToDate from before, so only the flag
						// needs adding for the referrals procedure.
						cmd.CommandText = "proc_GetReferrals";
						cmd.Parameters.AddWithValue("@ByReferralDate", byReferralDate);

						DataTable dt = new DataTable("Referrals");

						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							dt.Load(reader);
							reader.Close();

							// Added after loading so the table keeps the fixed name "Referrals"
							// whether or not the client tables were loaded.
							ds.Tables.Add(dt);
						}
					}
					catch (SqlException ex)
					{
						ds = null;
						AppendLog("Error retrieving referral lists: " + ex.Message);
					}
					catch (Exception ex)
					{
						ds = null;
						AppendLog("Error retrieving referral lists: " + ex.Message);
					}
					finally
					{
						conn.Close();
					}
				}
			}

			return ds;
		}
	}
}
