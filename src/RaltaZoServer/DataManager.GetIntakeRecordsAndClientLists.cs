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
		public Intake GetOriginIntakeData(int originIntakeID, string connectString)
		{
			Intake i = new Intake();

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandText = "proc_GetOriginIntakeData";
					d.CommandType = CommandType.StoredProcedure;

					d.Parameters.AddWithValue("@IntakeID", originIntakeID);

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							if (!r.HasRows)
							{
								AppendLog("Origin intake data not found.");
								i = null;
							}
							else
							{
								r.Read();

								i.DVArrestClient = (bool)r["DVArrestClient"];
								i.DVArrestBatterer = (bool)r["DVArrestBatterer"];
								i.PreviousArrestClient = (bool)r["PreviousArrestClient"];
								i.PreviousArrestBatterer = (bool)r["PreviousArrestBatterer"];
								i.EmergencyMedClient = (bool)r["EmergencyMedClient"];
								i.EmergencyMedBatterer = (bool)r["EmergencyMedBatterer"];
								i.PreviousReport = (bool)r["PreviousReport"];
								i.PoliceReport = (bool)r["PoliceReport"];
								i.ProtectionOrder = (bool)r["ProtectionOrder"];
								i.PreviousProtectionOrder = (bool)r["PreviousProtectionOrder"];
								if (r["LastAbuseDate"] == DBNull.Value)
									i.LastAbuseDate = null;
								else
									i.LastAbuseDate = (DateTime)r["LastAbuseDate"];
								i.AbuserRelationshipID = (int)r["AbuserRelationshipID"];
								i.AbuseEconomic = (bool)r["AbuseEconomic"];
								i.AbusePhysical = (bool)r["AbusePhysical"];
								i.AbuseSexual = (bool)r["AbuseSexual"];
								i.AbuseVerbalPsychological = (bool)r["AbuseVerbalPsychological"];
								i.AbuseWitness = (bool)r["AbuseWitness"];
								i.AbuseAsChild = (bool)r["AbusedAsChild"];
								i.PregnantDuringDV = (bool)r["PregnantDuringDV"];
								i.MiscarriageDuringDV = (bool)r["MiscarriageDuringDV"];

								i.LanguageID = (int)r["LanguageID"];
								i.CitizenshipID = (int)r["CitizenshipID"];
								i.MaritalStatusID = (int)r["MaritalStatusID"];
								i.ReligionID = (int)r["ReligionID"];

								if (r["YearsSchooling"] == DBNull.Value)
									i.YearsSchooling = null;
								else
									i.YearsSchooling = (int)r["YearsSchooling"];
								if (r["NumberChildren"] == DBNull.Value)
									i.NumberChildren = null;
								else
									i.NumberChildren = (int)r["NumberChildren"];

								i.Address = (string)r["Address"];
								i.City = (string)r["City"];
								i.State = (string)r["State"];
								i.Zip = (string)r["Zip"];
								i.Phone = (string)r["Phone"];
								i.CountyID = (int)r["CountyID"];
								i.LocationID = (int)r["LocationID"];
								i.ReservationID = (int)r["ReservationID"];

								i.HealthStatus = (string)r["HealthStatus"];
								i.PreviousMedDiscussion = (bool)r["PreviousMedDiscussion"];
								i.MentalIllness = (bool)r["MentalIllness"];
								i.HIVAIDS = (bool)r["HIVAIDS"];
								i.DevDisability = (bool)r["DevDisability"];
								i.PhysDisability = (bool)r["PhysDisability"];
								i.Allergies = (bool)r["Allergies"];
								i.Pregnant = (bool)r["Pregnant"];
								i.ChronicHealthCondition = (bool)r["ChronicHealthCondition"];
								i.Medication = (bool)r["Medication"];
								i.SubstanceAbuseID = (int)r["SubstanceAbuseID"];
								i.SubstanceTreatmentID = (int)r["SubstanceTreatmentID"];
								i.HealthComments = (string)r["HealthComments"];
								i.EmploymentID = (int)r["EmploymentID"];

								if (r["IncomeEntry"] == DBNull.Value)
									i.IncomeEntry = null;
								else
									i.IncomeEntry = (int)r["IncomeEntry"];
								i.SS = (bool)r["SS"];
								i.SSI = (bool)r["SSI"];
								i.SSDI = (bool)r["SSDI"];
								i.TANF = (bool)r["TANF"];
								i.GenPubAssistance = (bool)r["GenPubAssistance"];
								i.WIC = (bool)r["WIC"];
								i.AHCCCS = (bool)r["AHCCCS"];
								i.Medicare = (bool)r["Medicare"];
								i.Medicaid = (bool)r["Medicaid"];
								i.UnemploymentBenefits = (bool)r["UnemploymentBenefits"];
								i.EmploymentIncome = (bool)r["EmploymentIncome"];
								i.VetBenefits = (bool)r["VetBenefits"];
								i.ChildSupport = (bool)r["ChildSupport"];
								i.KidsCare = (bool)r["KidsCare"];
								i.LowIncomeHousing = (bool)r["LowIncomeHousing"];
								i.FoodStamps = (bool)r["FoodStamps"];
								i.CashAssistance = (bool)r["CashAssistance"];
								i.NoFinancialResources = (bool)r["NoFinancialResources"];
								i.TANF_Eligible = (bool)r["TANF_Eligible"];
								i.IncomeOther = (string)r["IncomeOther"];

								r.NextResult();
								while (r.Read())
									i.VictimTypeID.Add((int)r["VictimTypeID"]);
								r.Close();
							}
						}
					}
					catch(SqlException ex)
					{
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
						c.Close();
					}
				}
			}

			return i;
		}
		#endregion

		public InfoRelease GetInfoRelease(int releaseID, string connectString)
		{
			InfoRelease i = new InfoRelease();

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					d.CommandText = "proc_GetInfoRelease";

					d.Parameters.AddWithValue("@ReleaseID", releaseID);

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							if (r == null || !r.HasRows)
							{
								i = null;
							}
							else
							{
								r.Read();

								i.ReleaseID = releaseID;
								i.ReleaseTypeID = (int)r["ReleaseTypeID"];
								i.ParticipantID = (int)r["ParticipantID"];
								i.FromDate = r["FromDate"] as DateTime?;
								i.ToDate = r["ToDate"] as DateTime?;
								i.CreatedBy = (string)r["CreatedBy"];
								i.CreatedDate = (DateTime)r["CreatedDate"];
								i.ModifiedBy = (string)r["ModifiedBy"];
								i.ModifiedDate = (DateTime)r["ModifiedDate"];

								i.ReleaseEntities.Add((int)r["EntityID"]);
								while (r.Read())
									i.ReleaseEntities.Add((int)r["EntityID"]);

								r.Close();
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
						c.Close();
					}
				}
			}

			return i;
		}

		public AbuserIntake GetAbuserIntake(int abuserIntakeID, string connectString)
		{
			AbuserIntake a = new AbuserIntake() { AbuserIntakeID = abuserIntakeID };

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					d.CommandText = "proc_GetAbuserIntake";

					d.Parameters.AddWithValue("@AbuserIntakeID", abuserIntakeID);

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							if (r == null || !r.HasRows)
							{
								a = null;
							}
							else
							{
								r.Read();

								a.AbuserID = (int)r["AbuserID"];
								a.ProgramID = (int)r["ProgramID"];
								a.VictimRelationshipID = (int)r["VictimRelationshipID"];
								a.SubstanceAbuseID = (int)r["SubstanceAbuseID"];
								a.SubstanceTreatmentID = (int)r["SubstanceTreatmentID"];
								a.CounselingStatusID = (int)r["CounselingStatusID"];
								a.CounselingResultID = (int)r["CounselingResultID"];
								a.EntryDate = (DateTime)r["EntryDate"];
								if (r["ExitDate"] == DBNull.Value)
									a.ExitDate = null;
								else
									a.ExitDate = (DateTime)r["ExitDate"];

								a.TANF = (bool)r["TANF"];
								a.WIC = (bool)r["WIC"];
								a.SSI = (bool)r["SSI"];
								a.SSDI = (bool)r["SSDI"];
								a.FoodStamps = (bool)r["FoodStamps"];
								a.LowIncomeHousing = (bool)r["LowIncomeHousing"];
								a.AHCCCS = (bool)r["AHCCCS"];
								a.CashAssistance = (bool)r["CashAssistance"];
								if (r["Income"] == DBNull.Value)
									a.Income = null;
								else
									a.Income = (int)r["Income"];

								a.AbusePhysical = (bool)r["AbusePhysical"];
								a.AbuseSexual = (bool)r["AbuseSexual"];
								a.AbuseVerbalPsychological = (bool)r["AbuseVerbalPsychological"];
								a.AbuseEconomic = (bool)r["AbuseEconomic"];
								a.AbusedAsChild = (bool)r["AbusedAsChild"];
								a.AbuseWitness = (bool)r["AbuseWitness"];

								a.CreatedDate = (DateTime)r["CreatedDate"];
								a.CreatedBy = (string)r["CreatedBy"];
								a.ModifiedBy = (string)r["ModifiedBy"];
								a.ModifiedDate = (DateTime)r["ModifiedDate"];

								a.IsNew = false;
								a.IsChanged = false;
							}
							r.Close();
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
						c.Close();
					}
				}
			}

			return a;
		}

		public Assessment GetAssessment(int assessmentID, string connectString)
		{
			Assessment a = new Assessment() { AssessmentID = assessmentID };

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			using (SqlCommand d = c.CreateCommand())
			{
				d.CommandType = CommandType.StoredProcedure;
				d.CommandText = "proc_GetAssessment";

				d.Parameters.AddWithValue("@AssessmentID", assessmentID);

				try
				{
					c.Open();
					using (SqlDataReader r = d.ExecuteReader())
					{
						r.Read();
						a.IntakeID = (int)r["IntakeID"];
						a.AssessmentDate = (DateTime)r["AssessmentDate"];
						a.CreatedBy = (string)r["CreatedBy"];
						a.CreatedDate = (DateTime)r["CreatedDate"];
						a.ModifiedBy = (string)r["ModifiedBy"];
						a.ModifiedDate = (DateTime)r["ModifiedDate"];

						r.NextResult();
						while (r.Read())
							a.AssessmentItems.Add((int)r["DomainID"], (int)r["StatusID"]);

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
					c.Close();
				}

				return a;
			}
		}

		public Intervention GetIntervention(int interventionID, string connectString)
		{
			Intervention i = new Intervention() { InterventionID = interventionID };

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			using (SqlCommand d = c.CreateCommand())
			{
				d.CommandType = CommandType.StoredProcedure;
				d.CommandText = "proc_GetIntervention";

				d.Parameters.AddWithValue("@InterventionID", interventionID);

				try
				{
					c.Open();
					using (SqlDataReader r = d.ExecuteReader())
					{
						r.Read();

						i.ClientID = (int)r["ClientID"];
						i.ClientType = (Enums.ClientType)r["ClientTypeID"];
						i.IntakeID = (int)r["IntakeID"];

						if (i.ClientType == Enums.ClientType.Participant)
							i.ClientName = (string)r["ParticipantName"];
						else
							i.ClientName = (string)r["MemberName"];

						if (r["EntryDate"] != DBNull.Value)
							i.EntryDate = (DateTime)r["EntryDate"];

						i.PoliceReport = (bool)r["PoliceReport"];
						i.PreviousReport = (bool)r["PreviousReport"];
						i.DVArrestClient = (bool)r["DVArrestClient"];
						i.DVArrestBatterer = (bool)r["DVArrestBatterer"];
						i.PreviousArrestClient = (bool)r["PreviousArrestClient"];
						i.PreviousArrestBatterer = (bool)r["PreviousArrestBatterer"];
						i.CurrentProtectionOrder = (bool)r["CurrentProtectionOrder"];
						i.PreviousProtectionOrder = (bool)r["PreviousProtectionOrder"];
						i.EmergencyMedClient = (bool)r["EmergencyMedClient"];
						i.EmergencyMedBatterer = (bool)r["EmergencyMedBatterer"];

						i.LawAgencyID = (int)r["LawAgencyID"];
						i.Abuser = (string)r["Abuser"];
						i.AbuserRelationshipID = (int)r["AbuserRelationshipID"];

						i.Address = (string)r["Address"];
						i.City = (string)r["City"];
						i.State = (string)r["State"];
						i.Zip = (string)r["Zip"];
						i.Phone = (string)r["Phone"];
						i.CountyID = (int)r["CountyID"];
						i.LocationID = (int)r["LocationID"];
						i.ReservationID = (int)r["ReservationID"];

						i.Advocacy = (string)r["Advocacy"];

						i.ModifiedBy = (string)r["ModifiedBy"];
						i.ModifiedDate = (DateTime)r["ModifiedDate"];
						i.CreatedBy = (string)r["CreatedBy"];
						i.CreatedDate = (DateTime)r["CreatedDate"];

						ServiceSession s = new ServiceSession()
						{
							SessionID = (int)r["SessionID"],
							SessionDate = (DateTime)r["SessionDate"],
							SessionHours = (double)r["SessionHours"],
							ServiceID = (int)r["ServiceID"],
							ProgramID = (int)r["ProgramID"],
							NumberStaff = (int)r["NumberStaff"]
						};

						if (r["StaffID"] != DBNull.Value)
						{
							s.StaffID.Add((int)r["StaffID"]);
							while (r.Read())
								s.StaffID.Add((int)r["StaffID"]);
						}

						r.Close();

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
					c.Close();
				}
			}

			return i;
		}

		public DataTable GetDuplicateDOBs(string connectString)
		{
			DataTable t = new DataTable("Duplicates");

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					d.CommandText = "proc_DuplicatedParticipants";

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							t.Load(r);
							r.Close();
						}
					}
					catch (SqlException ex)
					{
						t = null;
						AppendLog("Error retrieving duplicated participants: " + ex.Message);
					}
					catch (Exception ex)
					{
						t = null;
						AppendLog("Error retrieving duplicated participants: " + ex.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}

			return t;
		}

		public Dictionary<string, int> GetDelinquentSettings(string connectString)
		{
			Dictionary<string, int> d2 = new Dictionary<string, int>();

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					d.CommandText = "proc_GetPrompts";

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							if (r.HasRows)
							{
								r.Read();
								d2.Add(r.GetName(0), r.GetInt32(0));
								d2.Add(r.GetName(1), r.GetInt32(1));
								d2.Add(r.GetName(2), r.GetInt32(2));
							}
							r.Close();
						}
					}
					catch (SqlException ex)
					{
						d2 = null;
						AppendLog("Error retrieving delinquent settings: " + ex.Message);
					}
					catch (Exception ex)
					{
						d2 = null;
						AppendLog("Error retrieving delinquent settings: " + ex.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}

			return d2;
		}

		public DataTable GetTanfValues(string connectString)
		{
			DataTable dt = new DataTable("TANF");

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			using (SqlCommand d = c.CreateCommand())
			{
				d.CommandText = "proc_GetTANFvalues";
				d.CommandType = CommandType.StoredProcedure;

				try
				{
					c.Open();
					using (SqlDataReader r = d.ExecuteReader())
					{
						dt.Load(r);
						r.Close();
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
					c.Close();
				}
			}

			return dt;
		}

		public DataTable GetParticipants(bool allParticipants, string connectString)
		{
			DataTable dt = new DataTable("Participants");

			using (SqlConnection c = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					if (allParticipants)
						d.CommandText = "proc_AllParticipants";
					else
						d.CommandText = "proc_CurrentParticipants";

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							dt.Load(r);
							r.Close();
						}
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving participants: " + ex.Message);
						dt = null;
					}
					finally
					{
						c.Close();
					}
				}
			}

			return dt;
		}

		public DataTable GetChildren(bool allChildren, string connectString)
		{
			DataTable dt = new DataTable("Children");

			using (SqlConnection c = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					if (allChildren)
						d.CommandText = "proc_AllChildren";
					else
						d.CommandText = "proc_CurrentChildren";

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							dt.Load(r);
							r.Close();
						}
					}
					catch (Exception ex)
					{
						dt = null;
						AppendLog("Error retrieving children: " + ex.Message);
					}
					finally
					{
						c.Close();
					}
				}
			}

			return dt;
		}

		public DataTable GetAbusers(bool allAbusers, string connectString)
		{
			DataTable dt = new DataTable("Abusers");

			using (SqlConnection c = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					if (allAbusers)
						d.CommandText = "proc_AllAbusers";
					else
						d.CommandText = "proc_CurrentAbusers";

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							dt.Load(r);
							r.Close();
						}
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving abusers: " + ex.Message);
						dt = null;
					}
					finally
					{
						c.Close();
					}
				}
			}

			return dt;
		}

		public DataTable GetCommunityMembers(bool allMembers, string connectString)
		{
			DataTable dt = new DataTable("Members");

			using (SqlConnection c = new SqlConnection(Globals.ServerInfo + Credentials(connectString))) 
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;
					d.CommandText = "proc_GetCommunityMembers";

					d.Parameters.AddWithValue("@AllMembers", allMembers);

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							dt.Load(r);
							r.Close();
						}
					}
					catch (Exception ex)
					{
						AppendLog("Error retrieving community members: " + ex.Message);
						dt = null;
					}
					finally
					{
						c.Close();
					}
				}
			}

			return dt;
		}

		public DataSet GetClients(bool all, string connectString)
		{
			string[] tables = { "Participants", "Children", "Abusers", "OptionalIDs", "CommunityMembers" };

			DataSet ds = new DataSet("Clients");

			using (SqlConnection c = new SqlConnection(Globals.ServerInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandText = "proc_GetClients";
					d.CommandType = CommandType.StoredProcedure;
					d.Parameters.AddWithValue("@All", all);

					try
					{
						c.Open();
						using (SqlDataReader r = d.ExecuteReader())
						{
							ds.Load(r, LoadOption.OverwriteChanges, tables);
							r.Close();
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
						c.Close();
					}
				}
			}

			return ds;
		}

		public DataSet GetReferralLists(DateTime fromDate, DateTime toDate, bool haveAllClients, bool byReferralDate, string connectString)
		{
			DataSet ds = new DataSet("ReferralLists");

			// Make enough adjustment to dates to accommodate time entries
			AdjustSelectionDates(ref fromDate, ref toDate);

			using (SqlConnection c = new SqlConnection(serverInfo + Credentials(connectString)))
			{
				using (SqlCommand d = c.CreateCommand())
				{
					d.CommandType = CommandType.StoredProcedure;

					d.Parameters.AddWithValue("@FromDate", fromDate);
					d.Parameters.AddWithValue("@ToDate", toDate);

					try
					{
						c.Open();
						if (!haveAllClients)
						{
							if (byReferralDate)
								d.CommandText = "proc_GetActivityClients";
							else
								d.CommandText = "proc_GetActivityClientsByEditDate";
							string[] tables = { "Participants", "OptionalIDs", "Children", "Abusers", "Community", "IntakeData" };

							using (SqlDataReader r = d.ExecuteReader())
							{
								ds.Load(r, LoadOption.OverwriteChanges, tables);
								r.Close();
							}
						}

						d.CommandText = "proc_GetReferrals";
						d.Parameters.AddWithValue("@ByReferralDate", byReferralDate);

						DataTable dt = new DataTable("Referrals");

						using (SqlDataReader r = d.ExecuteReader())
						{
							dt.Load(r);
							r.Close();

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
						c.Close();
					}
				}
			}

			return ds;
		}
	}
}
