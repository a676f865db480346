/*
 * Defines the serializable records that describe one shelter stay. Intake is the root: it holds
 * entry, exit, income, health and abuse answers as scalar fields, lists of ChildIntake,
 * IntakePhase, IntakeTask, Questionnaire and Pet, and an optional Call with its CallService rows.
 * Phase and Task are per-type definitions, and IntakePhase and IntakeTask rows refer to them by
 * ID. Only members marked DataMember are serialized, and DataContractSerializer builds objects
 * without running constructors or property initializers. Every class except CallService has an
 * IsNew flag, most also have IsChanged, and nothing in this file sets either one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // a participant's intake (stay) at a shelter, with its children, phases, tasks, pets and staff
    [DataContract]
    public class Intake
    {
        /// <summary>
        /// A plain int, so an Intake built in code starts with 0 here until an ID is assigned.
        /// </summary>
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public int ParticipantID { get; set; }
        [DataMember]
        public int ShelterID { get; set; }
        [DataMember]
        public int IntakeTypeID { get; set; }
        /// <summary>
        /// Nullable, so null means no date has been set. The non-nullable dates further down read
        /// DateTime.MinValue when unset instead.
        /// </summary>
        [DataMember]
        public DateTime? EntryDate { get; set; }
        [DataMember]
        public DateTime? ExitDate { get; set; }
        /// <summary>
        /// The entry and exit completion flags are independent bools. Nothing in this class works
        /// them out from the fields they describe.
        /// </summary>
        [DataMember]
        public bool EntryDataComplete { get; set; }
        [DataMember]
        public bool ExitDataComplete { get; set; }
        [DataMember]
        public bool IsContinuation { get; set; }
        [DataMember]
        public bool IsHighRisk { get; set; }
        /// <summary>
        /// OriginIntakeID can be null but OriginEntryDate cannot. With no origin assigned, the ID
        /// is null while the date still holds DateTime.MinValue, so test the ID, not the date, to
        /// see whether an origin exists.
        /// </summary>
        [DataMember]
        public int? OriginIntakeID { get; set; }
        [DataMember]
        public string OriginShelter { get; set; }
        [DataMember]
        public DateTime OriginEntryDate { get; set; }
        /// <summary>
        /// Holds the whole Call object and has no initializer, so it is null until one is assigned.
        /// Call has its own IntakeID, and nothing here keeps the two links matching.
        /// </summary>
        [DataMember]
        public Call IntakeCall { get; set; }
        [DataMember]
        public int InterventionID { get; set; }
        [DataMember]
        public string Room { get; set; }
        [DataMember]
        public string Bed { get; set; }
        /// <summary>
        /// The nullable lookup IDs can be absent. The plain int IDs after them (language,
        /// citizenship, religion, county, reservation, location) read 0 when unset.
        /// </summary>
        [DataMember]
        public int? AbuserRelationshipID { get; set; }
        [DataMember]
        public int? MaritalStatusID { get; set; }
        [DataMember]
        public int LanguageID { get; set; }
        [DataMember]
        public int CitizenshipID { get; set; }
        [DataMember]
        public int ReligionID { get; set; }
        [DataMember]
        public int CountyID { get; set; }
        [DataMember]
        public int ReservationID { get; set; }
        [DataMember]
        public int LocationID { get; set; }
        [DataMember]
        public int? SubstanceAbuseID { get; set; }
        [DataMember]
        public int? SubstanceTreatmentID { get; set; }
        [DataMember]
        public int? CourtOutcomeID { get; set; }
        [DataMember]
        public int? ExitDestinationID { get; set; }
        [DataMember]
        public int? ExitReasonID { get; set; }
        [DataMember]
        public int? ExitHousingID { get; set; }
        /// <summary>
        /// EmploymentID and EmploymentExitID are separate entry and exit values, and neither one is
        /// copied from the other.
        /// </summary>
        [DataMember]
        public int EmploymentID { get; set; }
        [DataMember]
        public int EmploymentExitID { get; set; }
        [DataMember]
        public int PriorResidenceID { get; set; }
        [DataMember]
        public int ReferralSourceID { get; set; }
        [DataMember]
        public bool PoliceReport { get; set; }
        [DataMember]
        public bool PreviousReport { get; set; }
        [DataMember]
        public bool DVArrestClient { get; set; }
        [DataMember]
        public bool DVArrestBatterer { get; set; }
        [DataMember]
        public bool PreviousArrestClient { get; set; }
        [DataMember]
        public bool PreviousArrestBatterer { get; set; }
        [DataMember]
        public bool CurrentProtectionOrder { get; set; }
        [DataMember]
        public bool PreviousProtectionOrder { get; set; }
        [DataMember]
        public bool EmergencyMedClient { get; set; }
        [DataMember]
        public bool EmergencyMedBatterer { get; set; }
        [DataMember]
        public bool CourtCase { get; set; }
        [DataMember]
        public bool ProtectionOrder { get; set; }
        [DataMember]
        public bool StillInRelationship { get; set; }
        [DataMember]
        public bool IsAbuserVeteran { get; set; }
        [DataMember]
        public DateTime? LastAbuseDate { get; set; }
        [DataMember]
        public bool ExtensionWavier { get; set; }
        /// <summary>
        /// bool? holds three states: true, false, or null for no answer. The plain bool flags
        /// around it read false when unanswered.
        /// </summary>
        [DataMember]
        public bool? PermanentSafeHousing { get; set; }
        /// <summary>
        /// Nullable, so an amount that was never recorded (null) is distinct from a recorded 0.
        /// </summary>
        [DataMember]
        public int? IncomeEntry { get; set; }
        /// <summary>
        /// TANF_Eligible is the one entry-side income flag with no exit twin further down.
        /// </summary>
        [DataMember]
        public bool TANF_Eligible { get; set; }
        /// <summary>
        /// Every field from SSI through IncomeOther has an exit twin below, in the same order, for
        /// example SSI and SSIexit or AHCCCS and AHCCCSexit. Adding a benefit here without its twin
        /// leaves the entry and exit sets out of step.
        /// </summary>
        [DataMember]
        public bool SSI { get; set; }
        [DataMember]
        public bool SSDI { get; set; }
        [DataMember]
        public bool SS { get; set; }
        [DataMember]
        public bool GenPubAssistance { get; set; }
        [DataMember]
        public bool TANF { get; set; }
        [DataMember]
        public bool ChildSupport { get; set; }
        [DataMember]
        public bool VetBenefits { get; set; }
        [DataMember]
        public bool EmploymentIncome { get; set; }
        [DataMember]
        public bool UnemploymentBenefits { get; set; }
        [DataMember]
        public bool Medicare { get; set; }
        [DataMember]
        public bool Medicaid { get; set; }
        [DataMember]
        public bool FoodStamps { get; set; }
        /// <summary>
        /// Stored apart from the benefit flags. Setting it clears none of them, so
        /// NoFinancialResources and, say, SNAP-style FoodStamps can both be true.
        /// </summary>
        [DataMember]
        public bool NoFinancialResources { get; set; }
        [DataMember]
        public bool WIC { get; set; }
        [DataMember]
        public bool LowIncomeHousing { get; set; }
        [DataMember]
        public bool KidsCare { get; set; }
        [DataMember]
        public bool AHCCCS { get; set; }
        [DataMember]
        public bool CashAssistance { get; set; }
        [DataMember]
        public string IncomeOther { get; set; }
        /// <summary>
        /// Exit-side copy of IncomeEntry, also nullable. It starts null and is never derived from
        /// the entry amount.
        /// </summary>
        [DataMember]
        public int? IncomeExit { get; set; }
        [DataMember]
        public bool SSIexit { get; set; }
        [DataMember]
        public bool SSDIexit { get; set; }
        [DataMember]
        public bool SSexit { get; set; }
        [DataMember]
        public bool GenPubAssistanceExit { get; set; }
        [DataMember]
        public bool TANFexit { get; set; }
        [DataMember]
        public bool ChildSupportExit { get; set; }
        [DataMember]
        public bool VetBenefitsExit { get; set; }
        [DataMember]
        public bool EmploymentIncomeExit { get; set; }
        [DataMember]
        public bool UnemploymentBenefitsExit { get; set; }
        [DataMember]
        public bool MedicareExit { get; set; }
        [DataMember]
        public bool MedicaidExit { get; set; }
        [DataMember]
        public bool FoodStampsExit { get; set; }
        [DataMember]
        public bool NoFinancialResourcesExit { get; set; }
        [DataMember]
        public bool WICexit { get; set; }
        [DataMember]
        public bool LowIncomeHousingExit { get; set; }
        [DataMember]
        public bool KidsCareExit { get; set; }
        [DataMember]
        public bool AHCCCSexit { get; set; }
        [DataMember]
        public bool CashAssistanceExit { get; set; }
        /// <summary>
        /// Free text with no fixed choices, like IncomeOther on the entry side.
        /// </summary>
        [DataMember]
        public string IncomeOtherExit { get; set; }
        /// <summary>
        /// HealthStatus and HealthComments are free text. The flags after them are independent
        /// booleans, and any number of them may be true at once.
        /// </summary>
        [DataMember]
        public string HealthStatus { get; set; }
        [DataMember]
        public string HealthComments { get; set; }
        [DataMember]
        public bool Medication { get; set; }
        [DataMember]
        public bool MentalIllness { get; set; }
        [DataMember]
        public bool PhysDisability { get; set; }
        [DataMember]
        public bool DevDisability { get; set; }
        [DataMember]
        public bool HIVAIDS { get; set; }
        [DataMember]
        public bool Pregnant { get; set; }
        [DataMember]
        public bool PreviousMedDiscussion { get; set; }
        [DataMember]
        public bool PregnantDuringDV { get; set; }
        [DataMember]
        public bool MiscarriageDuringDV { get; set; }
        [DataMember]
        public bool Allergies { get; set; }
        [DataMember]
        public bool ChronicHealthCondition { get; set; }
        [DataMember]
        public bool Deaf { get; set; }
        /// <summary>
        /// These outcome flags are plain bools, so a false value cannot be told apart from a
        /// question never asked.
        /// </summary>
        [DataMember]
        public bool IncomeIncreased { get; set; }
        [DataMember]
        public bool EducationGoals { get; set; }
        [DataMember]
        public bool EducationImproved { get; set; }
        [DataMember]
        public bool HealthPlanGoals { get; set; }
        [DataMember]
        public bool HealthImproved { get; set; }
        [DataMember]
        public bool HasSafetyPlan { get; set; }
        [DataMember]
        public bool AccessResources { get; set; }
        [DataMember]
        public bool ServicesHelped { get; set; }
        [DataMember]
        public bool EmployedAfterExit { get; set; }
        [DataMember]
        public bool SafeHousing { get; set; }
        [DataMember]
        public bool ThreeMonthContact { get; set; }
        [DataMember]
        public bool ThreeMonthSafelyHoused { get; set; }
        /// <summary>
        /// The abuse-type flags are independent, so one intake can mark several kinds at once.
        /// </summary>
        [DataMember]
        public bool AbusePhysical { get; set; }
        [DataMember]
        public bool AbuseSexual { get; set; }
        [DataMember]
        public bool AbuseVerbalPsychological { get; set; }
        [DataMember]
        public bool AbuseEconomic { get; set; }
        [DataMember]
        public bool AbuseAsChild { get; set; }
        [DataMember]
        public bool AbuseWitness { get; set; }
        /// <summary>
        /// Contact fields are unvalidated strings. Zip and Phone are not parsed or checked for
        /// format here.
        /// </summary>
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Zip { get; set; }
        [DataMember]
        public string Phone { get; set; }
        [DataMember]
        public int? YearsSchooling { get; set; }
        /// <summary>
        /// A stored count that is separate from ChildIntakes. Nothing here keeps it equal to
        /// ChildIntakes.Count, and it can be null.
        /// </summary>
        [DataMember]
        public int? NumberChildren { get; set; }
        /// <summary>
        /// Keyed by int, so each key holds one name: Dictionary.Add throws on a repeated key, and
        /// the indexer overwrites the earlier value. Like the lists below, it is created by an
        /// initializer that DataContractSerializer does not run, so after deserialization it is
        /// null if the payload left it out.
        /// </summary>
        [DataMember]
        public Dictionary<int, string> IntakeStaff { get; set; } = new Dictionary<int, string>();
        /// <summary>
        /// A list, not a set, so the same victim type ID can appear twice. Nothing here removes
        /// duplicates.
        /// </summary>
        [DataMember]
        public List<int> VictimTypeID { get; set; } = new List<int>();
        /// <summary>
        /// Kept in the order items are added. Nothing here sorts phases by Phase.Sequence or tasks
        /// by DueDate.
        /// </summary>
        [DataMember]
        public List<IntakePhase> IntakePhases { get; set; } = new List<IntakePhase>();
        [DataMember]
        public List<IntakeTask> IntakeTasks { get; set; } = new List<IntakeTask>();
        [DataMember]
        public List<Questionnaire> Questionnaires { get; set; } = new List<Questionnaire>();
        [DataMember]
        public List<Pet> Pets { get; set; } = new List<Pet>();
        [DataMember]
        public List<ChildIntake> ChildIntakes { get; set; } = new List<ChildIntake>();
        /// <summary>
        /// CreatedDate and ModifiedDate are non-nullable, so they read DateTime.MinValue until
        /// assigned. CreatedBy and ModifiedBy are null until assigned.
        /// </summary>
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Both flags default to false, and the class never changes them on its own, even when
        /// other properties are set.
        /// </summary>
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a child's part in a participant's intake
    [DataContract]
    public class ChildIntake
    {
        [DataMember]
        public int ChildIntakeID { get; set; }
        [DataMember]
        public int ChildID { get; set; }
        [DataMember]
        public int IntakeID { get; set; }
        /// <summary>
        /// Non-nullable, unlike Intake.EntryDate. It stays at DateTime.MinValue until assigned
        /// because the constructor does not set it.
        /// </summary>
        [DataMember]
        public DateTime EntryDate { get; set; }
        [DataMember]
        public DateTime? ExitDate { get; set; }
        [DataMember]
        public string Room { get; set; }
        [DataMember]
        public string Bed { get; set; }
        /// <summary>
        /// The child records only entry-side benefits. There are no exit twins like the parent's
        /// *Exit fields.
        /// </summary>
        [DataMember]
        public bool TanfEligible { get; set; }
        [DataMember]
        public bool SSI { get; set; }
        [DataMember]
        public bool SSDI { get; set; }
        [DataMember]
        public bool TANF { get; set; }
        [DataMember]
        public bool WIC { get; set; }
        [DataMember]
        public bool AHCCCS { get; set; }
        [DataMember]
        public bool LowIncomeHousing { get; set; }
        [DataMember]
        public bool KidsCare { get; set; }
        [DataMember]
        public bool FoodStamps { get; set; }
        [DataMember]
        public bool CashAssistance { get; set; }
        [DataMember]
        public bool AbusePhysical { get; set; }
        [DataMember]
        public bool AbuseSexual { get; set; }
        [DataMember]
        public bool AbuseVerbalPsychological { get; set; }
        [DataMember]
        public bool AbuseEconomic { get; set; }
        [DataMember]
        public bool AbuseWitness { get; set; }
        [DataMember]
        public bool MentalIllness { get; set; }
        [DataMember]
        public bool PhysDisability { get; set; }
        [DataMember]
        public bool DevDisability { get; set; }
        [DataMember]
        public bool ChronicHealthCondition { get; set; }
        [DataMember]
        public bool HIVAIDS { get; set; }
        /// <summary>
        /// A plain int here but int? on Intake. Copying the parent's value needs an explicit
        /// conversion, which throws when the source is null.
        /// </summary>
        [DataMember]
        public int SubstanceAbuseID { get; set; }
        [DataMember]
        public bool HealthPlanGoal { get; set; }
        [DataMember]
        public bool HealthImproved { get; set; }
        /// <summary>
        /// Absences carry no ID of their own and no link back to the child. They exist only inside
        /// this list.
        /// </summary>
        [DataMember]
        public List<ChildAbsence> ChildAbsences { get; set; } = new List<ChildAbsence>();
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }

        /// <summary>
        /// This is the only constructor, so code cannot write new ChildIntake() and must supply the
        /// child's ID. ChildIntakeID and IntakeID stay 0 and EntryDate stays DateTime.MinValue
        /// until assigned. The serializer still creates instances without calling this constructor.
        /// </summary>
        public ChildIntake(int childID)
        {
            ChildID = childID;
        }
    }

    // a child's absence during an intake
    [DataContract]
    public class ChildAbsence
    {
        /// <summary>
        /// DateOut is always a value, while DateReturn is nullable, so null means no return has
        /// been recorded yet.
        /// </summary>
        [DataMember]
        public DateTime DateOut { get; set; }
        [DataMember]
        public DateTime? DateReturn { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a phase of an intake
    [DataContract]
    public class IntakePhase
    {
        [DataMember]
        public int IntakeID { get; set; }
        /// <summary>
        /// PhaseID points at a Phase definition. PhaseName is a separate copy of the text, and
        /// nothing here keeps it equal to Phase.PhaseName.
        /// </summary>
        [DataMember]
        public int PhaseID { get; set; }
        [DataMember]
        public string PhaseName { get; set; }
        [DataMember]
        public DateTime? BeginDate { get; set; }
        /// <summary>
        /// ProjectedEnd and ProjectedLength are stored separately. Nothing here computes the end
        /// from BeginDate plus the length.
        /// </summary>
        [DataMember]
        public DateTime? ProjectedEnd { get; set; }
        /// <summary>
        /// Null while the phase is not marked complete.
        /// </summary>
        [DataMember]
        public DateTime? CompletedDate { get; set; }
        [DataMember]
        public int ProjectedLength { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a task of an intake
    [DataContract]
    public class IntakeTask
    {
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public int TaskID { get; set; }
        [DataMember]
        public string Task { get; set; }
        /// <summary>
        /// DueDate always holds a value, while CompletedDate is null until set. Task.DaysToComplete
        /// is not applied to DueDate anywhere in this class.
        /// </summary>
        [DataMember]
        public DateTime DueDate { get; set; }
        [DataMember]
        public DateTime? CompletedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a pet accompanying a participant
    [DataContract]
    public class Pet
    {
        [DataMember]
        public int PetID { get; set; }
        [DataMember]
        public int PetTypeID { get; set; }
        /// <summary>
        /// The type is held both as an ID and as display text, and the two are not tied together
        /// here.
        /// </summary>
        [DataMember]
        public string PetType { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Breed { get; set; }
        [DataMember]
        public bool IsVaccinated { get; set; }
        [DataMember]
        public bool IsAbused { get; set; }
        /// <summary>
        /// Three states: true, false, or null for not yet known.
        /// </summary>
        [DataMember]
        public bool? RetainedOnExit { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a phase definition of an intake type
    [DataContract]
    public class Phase
    {
        [DataMember]
        public int PhaseID { get; set; }
        [DataMember]
        public string PhaseName { get; set; }
        /// <summary>
        /// An ordering value. Nothing here makes it unique within an IntakeTypeID or sorts by it.
        /// </summary>
        [DataMember]
        public int Sequence { get; set; }
        [DataMember]
        public int IntakeTypeID { get; set; }
        [DataMember]
        public int ProjectedLength { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// Phase and Task have IsNew but no IsChanged, unlike the intake records.
        /// </summary>
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a task definition of an intake type
    [DataContract]
    public class Task
    {
        /// <summary>
        /// The class name Task also exists in System.Threading.Tasks. A file that imports both
        /// namespaces must qualify it as RaltaZo.Shared.Task.
        /// </summary>
        [DataMember]
        public int TaskID { get; set; }
        [DataMember]
        public string TaskName { get; set; }
        [DataMember]
        public int IntakeTypeID { get; set; }
        [DataMember]
        public int DaysToComplete { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a hotline call or walk-in, with its hotline referrals and services
    [DataContract]
    public class Call
    {
        [DataMember]
        public int CallID { get; set; }
        /// <summary>
        /// Nullable even though the constructor takes a non-nullable DateTime. Only later
        /// assignment or deserialization can leave it null.
        /// </summary>
        [DataMember]
        public DateTime? CallDate { get; set; }
        [DataMember]
        public int ShelterID { get; set; }
        [DataMember]
        public bool WalkIn { get; set; }
        [DataMember]
        public int ContactType { get; set; }
        [DataMember]
        public int CallTypeID { get; set; }
        [DataMember]
        public int CallSubjectID { get; set; }
        [DataMember]
        public int ReferralSourceID { get; set; }
        [DataMember]
        public int LocationID { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Sex { get; set; }
        /// <summary>
        /// Anonymous is stored apart from the name fields, and setting it clears none of them.
        /// </summary>
        [DataMember]
        public bool Anonymous { get; set; }
        [DataMember]
        public int NumberChildren { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public string Initials { get; set; }
        /// <summary>
        /// A plain int, so a call with no intake reads 0 rather than null.
        /// </summary>
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public bool TurnAway { get; set; }
        [DataMember]
        public bool ShelterRequested { get; set; }
        [DataMember]
        public int RequestOutcomeID { get; set; }
        [DataMember]
        public int ReasonDeniedID { get; set; }
        [DataMember]
        public bool ServiceProvided { get; set; }
        /// <summary>
        /// IDs only, with duplicates allowed. CallServices, in contrast, holds full objects.
        /// </summary>
        [DataMember]
        public List<int> HotlineReferrals { get; set; } = new List<int>();
        [DataMember]
        public List<CallService> CallServices { get; set; } = new List<CallService>();
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }

        /// <summary>
        /// This is the only constructor. It sets the date, shelter and walk-in flag. Every other
        /// field, including IntakeID, keeps its default. The DateTime argument is lifted into the
        /// nullable property, so a Call built here always has a date.
        /// </summary>
        public Call(DateTime callDate, int shelterID, bool walkIn)
        {
            CallDate = callDate;
            ShelterID = shelterID;
            WalkIn = walkIn;
        }
    }

    // a service given during a call, with its staff
    [DataContract]
    public class CallService
    {
        [DataMember]
        public int SessionID { get; set; }
        [DataMember]
        public int ProgramID { get; set; }
        [DataMember]
        public int ServiceID { get; set; }
        /// <summary>
        /// Nullable here but a plain int on ServiceSession.FocusID. Copying a CallService into a
        /// session needs a value for the null case.
        /// </summary>
        [DataMember]
        public int? FocusID { get; set; }
        /// <summary>
        /// A double, so fractional hours such as 1.5 are kept exactly as given.
        /// </summary>
        [DataMember]
        public double SessionHours { get; set; }
        /// <summary>
        /// A count stored separately from StaffID. Nothing keeps NumberStaff equal to
        /// StaffID.Count.
        /// </summary>
        [DataMember]
        public int NumberStaff { get; set; }
        [DataMember]
        public List<int> StaffID { get; set; } = new List<int>();
    }
}
