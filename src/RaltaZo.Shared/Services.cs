/*
 * Defines the serializable records for service delivery and client follow-up. ServiceSession is
 * the hub: it lists staff IDs and ClientSession rows and can carry a Trip, a SessionNote and
 * TangibleGoods. IsTrip, HasNote and HasGoods are stored apart from the objects they describe.
 * Program, Focus and Service are lookup definitions linked through lists of service IDs. Referral,
 * Note, InfoRelease, Assessment, Intervention and Questionnaire are per-client or per-intake
 * records, and Survey with its Questions defines what a Questionnaire answers. As with the intake
 * records, only DataMember properties are serialized, and deserialization runs no constructors or
 * initializers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // a service session given by staff to clients, with its trip, note and tangible goods
    [DataContract]
    public class ServiceSession
    {
        /// <summary>
        /// Trip and SessionNote each carry their own SessionID. Nothing here keeps those equal to
        /// this one.
        /// </summary>
        [DataMember]
        public int SessionID { get; set; }
        [DataMember]
        public int ProgramID { get; set; }
        [DataMember]
        public int ServiceID { get; set; }
        /// <summary>
        /// A plain int here, while CallService.FocusID is nullable, so there is no null here to
        /// mean no focus.
        /// </summary>
        [DataMember]
        public int FocusID { get; set; }
        [DataMember]
        public DateTime SessionDate { get; set; }
        [DataMember]
        public double SessionHours { get; set; }
        /// <summary>
        /// Stored separately from StaffID, and nothing keeps NumberStaff equal to StaffID.Count.
        /// </summary>
        [DataMember]
        public int NumberStaff { get; set; }
        [DataMember]
        public int LocationID { get; set; }
        /// <summary>
        /// Nothing checks this against the chosen Service's ByPhone and InPerson flags.
        /// </summary>
        [DataMember]
        public bool ByPhone { get; set; }
        [DataMember]
        public List<int> StaffID { get; set; } = new List<int>();
        [DataMember]
        public List<ClientSession> ClientSessions { get; set; } = new List<ClientSession>();
        /// <summary>
        /// IsTrip is a stored flag, and Trip has no initializer. Trip stays null until assigned,
        /// whatever IsTrip says, so check Trip itself before reading it.
        /// </summary>
        [DataMember]
        public bool IsTrip { get; set; }
        [DataMember]
        public Trip Trip { get; set; }
        /// <summary>
        /// Same pattern as IsTrip: SessionNote is null until assigned, regardless of HasNote.
        /// </summary>
        [DataMember]
        public bool HasNote { get; set; }
        [DataMember]
        public SessionNote SessionNote { get; set; }
        /// <summary>
        /// TangibleGoods starts as an empty list when built in code, so HasGoods and the list's
        /// contents can disagree. Neither updates the other.
        /// </summary>
        [DataMember]
        public bool HasGoods { get; set; }
        [DataMember]
        public List<TangibleGood> TangibleGoods { get; set; } = new List<TangibleGood>();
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
    }

    // a client taking part in a service session
    [DataContract]
    public class ClientSession
    {
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public int IntakeID { get; set; }
        /// <summary>
        /// Typed as Enums.ClientType rather than int. The same enum types the client on Referral,
        /// Note, Intervention and Questionnaire.
        /// </summary>
        [DataMember]
        public Enums.ClientType ClientTypeID { get; set; }
        /// <summary>
        /// Type and FullName are text fields that the constructor leaves null.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string FullName { get; set; }

        /// <summary>
        /// This is the only constructor, and it sets the three identifying fields. A ClientSession
        /// therefore always gets a client, intake and client type when built in code.
        /// </summary>
        public ClientSession(int clientID, int intakeID, Enums.ClientType clientTypeID)
        {
            ClientID = clientID;
            IntakeID = intakeID;
            ClientTypeID = clientTypeID;
        }
    }

    // a trip given as a service session
    [DataContract]
    public class Trip
    {
        [DataMember]
        public int SessionID { get; set; }
        [DataMember]
        public int PurposeID { get; set; }
        /// <summary>
        /// Destination is free text, and DestinationCountyID is a separate lookup ID. The two are
        /// not checked against each other.
        /// </summary>
        [DataMember]
        public string Destination { get; set; }
        [DataMember]
        public bool OneWay { get; set; }
        /// <summary>
        /// Holds one leg's distance. OneWay is a separate flag, and nothing here turns the two into
        /// a total distance.
        /// </summary>
        [DataMember]
        public double MilesOneWay { get; set; }
        [DataMember]
        public int DestinationCountyID { get; set; }
        /// <summary>
        /// Nullable, so a trip with no vehicle holds null rather than 0.
        /// </summary>
        [DataMember]
        public int? VehicleID { get; set; }

        /// <summary>
        /// The only constructor requires the session's ID. PurposeID and DestinationCountyID stay 0
        /// until assigned.
        /// </summary>
        public Trip(int sessionID)
        {
            SessionID = sessionID;
        }
    }

    // the note of a service session
    [DataContract]
    public class SessionNote
    {
        [DataMember]
        public int SessionID { get; set; }
        [DataMember]
        public string Note { get; set; }
        /// <summary>
        /// StartTime and EndTime are plain strings. They are not parsed, and no duration is worked
        /// out from them.
        /// </summary>
        [DataMember]
        public string StartTime { get; set; }
        [DataMember]
        public string EndTime { get; set; }

        /// <summary>
        /// The only constructor requires the session's ID. Note, StartTime and EndTime stay null
        /// until assigned.
        /// </summary>
        public SessionNote(int sessionID)
        {
            SessionID = sessionID;
        }
    }

    // tangible goods handed out in a service session
    [DataContract]
    public class TangibleGood
    {
        /// <summary>
        /// The good is held both as text and as an ID, and this class does not tie them together.
        /// </summary>
        [DataMember]
        public string GoodType { get; set; }
        [DataMember]
        public int GoodTypeID { get; set; }
        [DataMember]
        public int Quantity { get; set; }

        /// <summary>
        /// All three values come from the caller. Quantity is not range-checked, so 0 or a negative
        /// number is stored as given.
        /// </summary>
        public TangibleGood(string goodType, int goodTypeID, int quantity)
        {
            GoodType = goodType;
            GoodTypeID = goodTypeID;
            Quantity = quantity;
        }
    }

    // a program, with the services it offers
    [DataContract]
    public class Program
    {
        [DataMember]
        public int ProgramID { get; set; }
        [DataMember]
        public string ProgramName { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// A list of service IDs with duplicates allowed. Nothing here checks them against existing
        /// Service records.
        /// </summary>
        [DataMember]
        public List<int> ProgramServices { get; set; } = new List<int>();
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a service focus, with the services it applies to
    [DataContract]
    public class Focus
    {
        [DataMember]
        public int FocusID { get; set; }
        [DataMember]
        public string FocusName { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// Same shape as Program.ProgramServices: a list of service IDs that this focus applies to.
        /// </summary>
        [DataMember]
        public List<int> ServiceFocus { get; set; } = new List<int>();
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a service type
    [DataContract]
    public class Service
    {
        [DataMember]
        public int ServiceID { get; set; }
        [DataMember]
        public string ServiceName { get; set; }
        /// <summary>
        /// The group, family, phone and in-person flags are independent, and any combination is
        /// allowed.
        /// </summary>
        [DataMember]
        public bool IsGroup { get; set; }
        [DataMember]
        public bool IsFamily { get; set; }
        [DataMember]
        public bool ByPhone { get; set; }
        [DataMember]
        public bool InPerson { get; set; }
        /// <summary>
        /// Service has no IsCurrent flag like Program and Focus. A null DiscontinuedDate means no
        /// discontinuation date is set.
        /// </summary>
        [DataMember]
        public DateTime? DiscontinuedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a referral of a client to an agency, with the staff who made it
    [DataContract]
    public class Referral
    {
        [DataMember]
        public int ReferralID { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public Enums.ClientType ClientTypeID { get; set; }
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public int ReferralTypeID { get; set; }
        [DataMember]
        public DateTime? ReferralDate { get; set; }
        /// <summary>
        /// A stored count. Nothing here ties it to StaffID or to the number of Referral records.
        /// </summary>
        [DataMember]
        public int NumberReferrals { get; set; }
        [DataMember]
        public string Agency { get; set; }
        [DataMember]
        public List<int> StaffID { get; set; } = new List<int>();
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Referral is the only record in these contracts with DeletedBy and DeletedDate.
        /// DeletedDate is nullable and stays null until set.
        /// </summary>
        [DataMember]
        public string DeletedBy { get; set; }
        [DataMember]
        public DateTime? DeletedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a note on a client
    [DataContract]
    public class Note
    {
        [DataMember]
        public int NoteID { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public Enums.ClientType ClientTypeID { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedDate and ModifiedDate, which read DateTime.MinValue when unset.
        /// </summary>
        [DataMember]
        public DateTime? NoteDate { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string NoteText { get; set; }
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
        /// The only constructor requires the client and client type. NoteID stays 0, and the text
        /// fields stay null until assigned.
        /// </summary>
        public Note(int clientID, Enums.ClientType clientTypeID)
        {
            ClientID = clientID;
            ClientTypeID = clientTypeID;
        }
    }

    // a participant's information release to entities
    [DataContract]
    public class InfoRelease
    {
        [DataMember]
        public int ReleaseID { get; set; }
        [DataMember]
        public int ParticipantID { get; set; }
        [DataMember]
        public int ReleaseTypeID { get; set; }
        /// <summary>
        /// Both ends of the period are nullable, and nothing here checks that FromDate is on or
        /// before ToDate.
        /// </summary>
        [DataMember]
        public DateTime? FromDate { get; set; }
        [DataMember]
        public DateTime? ToDate { get; set; }
        /// <summary>
        /// A list of entity IDs with duplicates allowed.
        /// </summary>
        [DataMember]
        public List<int> ReleaseEntities { get; set; } = new List<int>();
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
    }

    // a self-sufficiency assessment of an intake (domain ID to status ID)
    [DataContract]
    public class Assessment
    {
        [DataMember]
        public int AssessmentID { get; set; }
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public DateTime AssessmentDate { get; set; }
        /// <summary>
        /// Maps each domain ID to one status ID. Assigning items[3] = 2 and then items[3] = 4
        /// leaves a single entry, 3 → 4, while Add with an existing key throws.
        /// </summary>
        [DataMember]
        public Dictionary<int, int> AssessmentItems { get; set; } = new Dictionary<int, int>();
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
    }

    // a hotline intervention for a participant or community member, with its service session
    [DataContract]
    public class Intervention
    {
        [DataMember]
        public int InterventionID { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        /// <summary>
        /// Here the client type property is named ClientType. ClientSession, Referral and Note call
        /// the same enum ClientTypeID.
        /// </summary>
        [DataMember]
        public Enums.ClientType ClientType { get; set; }
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public string ClientName { get; set; }
        [DataMember]
        public DateTime EntryDate { get; set; }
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
        public int LawAgencyID { get; set; }
        [DataMember]
        public string Abuser { get; set; }
        /// <summary>
        /// A plain int here but int? on Intake. Filling it from an Intake needs an explicit
        /// conversion, which throws when the source is null.
        /// </summary>
        [DataMember]
        public int AbuserRelationshipID { get; set; }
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
        public int CountyID { get; set; }
        [DataMember]
        public int LocationID { get; set; }
        [DataMember]
        public int ReservationID { get; set; }
        /// <summary>
        /// Advocacy is free text and not checked here.
        /// </summary>
        [DataMember]
        public string Advocacy { get; set; }
        /// <summary>
        /// One ServiceSession per intervention, held as a full object with no initializer, so it is
        /// null until assigned.
        /// </summary>
        [DataMember]
        public ServiceSession Session { get; set; }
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
    }

    // a client's answers to a survey (question ID to response, narrative ID to text)
    [DataContract]
    public class Questionnaire
    {
        [DataMember]
        public int QuestionnaireID { get; set; }
        [DataMember]
        public int SurveyID { get; set; }
        [DataMember]
        public string SurveyName { get; set; }
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public Enums.ClientType ClientType { get; set; }
        [DataMember]
        public DateTime CompletedDate { get; set; }
        /// <summary>
        /// Kept as a string, so values with leading zeros or letters are stored unchanged.
        /// </summary>
        [DataMember]
        public string ControlNumber { get; set; }
        /// <summary>
        /// Keyed by question ID, with an int answer. Nothing here caps an answer at that Question's
        /// MaxRating.
        /// </summary>
        [DataMember]
        public Dictionary<int, int> QuestionResponses { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by narrative ID. To find the text for a description, look up the ID in
        /// Survey.SurveyNarratives first. For example, if SurveyNarratives["Comments"] is 7, the
        /// answer is NarrativeResponses[7].
        /// </summary>
        [DataMember]
        public Dictionary<int, string> NarrativeResponses { get; set; } = new Dictionary<int, string>();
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
    }

    // a survey question
    [DataContract]
    public class Question
    {
        [DataMember]
        public int QuestionID { get; set; }
        [DataMember]
        public int QuestionNumber { get; set; }
        [DataMember]
        public string QuestionText { get; set; }
        [DataMember]
        public string Outcome { get; set; }
        [DataMember]
        public int GoalID { get; set; }
        /// <summary>
        /// The top of the rating scale for this question. It is not applied to stored answers here.
        /// </summary>
        [DataMember]
        public int MaxRating { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// The category flags are independent, so one question can belong to several categories.
        /// </summary>
        [DataMember]
        public bool IsSafety { get; set; }
        [DataMember]
        public bool IsResource { get; set; }
        [DataMember]
        public bool IsShelter { get; set; }
        [DataMember]
        public bool IsServices { get; set; }
        [DataMember]
        public bool IsCounseling { get; set; }
        [DataMember]
        public bool IsGroup { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a survey, with its questions, narratives (description to narrative ID) and grants
    [DataContract]
    public class Survey
    {
        [DataMember]
        public int SurveyID { get; set; }
        [DataMember]
        public string SurveyName { get; set; }
        /// <summary>
        /// Stored only as a flag. Nothing here clears Questionnaire.ClientID for anonymous surveys.
        /// </summary>
        [DataMember]
        public bool IsAnonymous { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// Holds full Question objects in list order. Nothing here sorts by QuestionNumber or
        /// checks that numbers are unique.
        /// </summary>
        [DataMember]
        public List<Question> SurveyQuestions { get; set; } = new List<Question>();
        /// <summary>
        /// Keyed by description text, so two narratives with the same description cannot both be
        /// stored. This is the reverse direction of Questionnaire.NarrativeResponses, which is
        /// keyed by ID.
        /// </summary>
        [DataMember]
        public Dictionary<string, int> SurveyNarratives { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// A list of grant IDs with duplicates allowed.
        /// </summary>
        [DataMember]
        public List<int> GrantID { get; set; } = new List<int>();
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
    }
}
