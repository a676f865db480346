/*
 * Defines the WCF data contracts for client records: participants with nested children, aliases
 * and emergency contacts, community members, abusers, abuser intakes and abuser alerts. Each class
 * is marked [DataContract] and every property is a [DataMember], so a whole record crosses the
 * service boundary in IDataManager calls such as GetParticipant and SaveParticipant. Records point
 * at each other by integer IDs rather than object references: Child and EmerContact carry
 * ParticipantID, Alias carries ClientID, AbuserIntake carries AbuserID and AbuserAlert carries
 * ParticipantID. Every class carries CreatedBy, CreatedDate, ModifiedBy and ModifiedDate plus
 * IsNew and IsChanged flags. Only Child, Alias and Abuser also carry DeletedBy and a nullable
 * DeletedDate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // a participant (the adult client) with children, aliases and emergency contacts
    [DataContract]
    public class Participant
    {
        /// <summary>
        /// The key other records use to point back here: Child.ParticipantID,
        /// EmerContact.ParticipantID and AbuserAlert.ParticipantID hold this value, and
        /// GetParticipant and GetParticipantLists take it.
        /// </summary>
        [DataMember]
        public int ParticipantID { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Sex { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a participant with no date set holds DateTime.MinValue, not
        /// null; Child and CommunityMember use DateTime? for the same field.
        /// </summary>
        [DataMember]
        public DateTime DOB { get; set; }
        /// <summary>
        /// EthnicityID and TribeID are plain ints, so an unassigned value is 0 rather than null.
        /// </summary>
        [DataMember]
        public int EthnicityID { get; set; }
        [DataMember]
        public int TribeID { get; set; }
        [DataMember]
        public string OptionalIdentifier { get; set; }
        [DataMember]
        public string SSN { get; set; }
        [DataMember]
        public bool Veteran { get; set; }
        [DataMember]
        public bool ChronicallyHomeless { get; set; }
        [DataMember]
        public bool LGBT { get; set; }
        [DataMember]
        public int ReturnStatusID { get; set; }
        [DataMember]
        public string ReturnIssue { get; set; }
        [DataMember]
        public bool UseRHBA { get; set; }
        [DataMember]
        public bool RhbaEligible { get; set; }
        [DataMember]
        public string EnrollmentStatus { get; set; }
        [DataMember]
        public bool Title19Eligible { get; set; }
        [DataMember]
        public string DiagnosticCode { get; set; }
        [DataMember]
        public string Diagnosis { get; set; }
        [DataMember]
        public string Comments { get; set; }
        [DataMember]
        public string T19ApplicationStatus { get; set; }
        /// <summary>
        /// Nullable, so null means no application date is recorded, separate from the
        /// T19ApplicationStatus text.
        /// </summary>
        [DataMember]
        public DateTime? T19ApplicationDate { get; set; }
        [DataMember]
        public string AhcccsID { get; set; }
        [DataMember]
        public string CisID { get; set; }
        /// <summary>
        /// The initializer runs only when code creates a Participant with new. The data contract
        /// serializer builds objects without running constructors or initializers, so on a
        /// deserialized Participant this list, like Aliases and EmerContacts, is whatever the
        /// message carried and can be null if it carried null or no value.
        /// </summary>
        [DataMember]
        public List<Child> Children { get; set; } = new List<Child>();
        [DataMember]
        public List<Alias> Aliases { get; set; } = new List<Alias>();
        [DataMember]
        public List<EmerContact> EmerContacts { get; set; } = new List<EmerContact>();
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Plain data members; nothing in this class sets IsNew or IsChanged, so they reach the
        /// service exactly as the sending code left them.
        /// </summary>
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a participant's child
    [DataContract]
    public class Child
    {
        [DataMember]
        public int ChildID { get; set; }
        [DataMember]
        public int ParticipantID { get; set; }
        [DataMember]
        public string ParentName { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Sex { get; set; }
        /// <summary>
        /// Nullable here, unlike Participant.DOB, so a child's birth date can be left unset as
        /// null.
        /// </summary>
        [DataMember]
        public DateTime? DOB { get; set; }
        [DataMember]
        public int EthnicityID { get; set; }
        [DataMember]
        public int TribeID { get; set; }
        /// <summary>
        /// These aliases belong to the child, kept apart from Participant.Aliases; since an Alias
        /// has no field telling whose it is, GetAlias and SaveAlias take a separate isChild flag.
        /// </summary>
        [DataMember]
        public List<Alias> Aliases { get; set; } = new List<Alias>();
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        [DataMember]
        public string DeletedBy { get; set; }
        /// <summary>
        /// Nullable, so null means no deletion date is set; Participant and EmerContact have no
        /// deletion fields at all.
        /// </summary>
        [DataMember]
        public DateTime? DeletedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }

        /// <summary>
        /// Leaves ParticipantID at 0 and Aliases at its empty-list initializer.
        /// </summary>
        public Child()
        {
        }
        /// <summary>
        /// Sets only the parent link; ChildID stays 0 and the other fields stay at their defaults.
        /// </summary>
        public Child(int participantID)
        {
            ParticipantID = participantID;
        }
    }

    // another name of a participant or child (ClientID is the participant's or the child's ID)
    [DataContract]
    public class Alias
    {
        [DataMember]
        public int AliasID { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        [DataMember]
        public string DeletedBy { get; set; }
        [DataMember]
        public DateTime? DeletedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }

        /// <summary>
        /// Alias has no parameterless constructor, so code that creates one must pass the owning
        /// client's ID; the data contract serializer needs no constructor to rebuild it.
        /// </summary>
        public Alias(int clientID)
        {
            ClientID = clientID;
        }
    }

    // a participant's emergency contact
    [DataContract]
    public class EmerContact
    {
        [DataMember]
        public int EmerContactID { get; set; }
        /// <summary>
        /// Links the contact to its participant; GetEmerContact takes this ID together with the
        /// contact's own.
        /// </summary>
        [DataMember]
        public int ParticipantID { get; set; }
        [DataMember]
        public string ContactName { get; set; }
        [DataMember]
        public string Relationship { get; set; }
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
        /// The only constructor, so every EmerContact built in code starts with its participant
        /// set.
        /// </summary>
        public EmerContact(int participantID)
        {
            ParticipantID = participantID;
        }
    }

    // a community member served by the shelter, with its service, referral and note lists
    [DataContract]
    public class CommunityMember
    {
        [DataMember]
        public int MemberID { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public DateTime? DOB { get; set; }
        [DataMember]
        public string Sex { get; set; }
        [DataMember]
        public int EthnicityID { get; set; }
        [DataMember]
        public int TribeID { get; set; }
        [DataMember]
        public string OptionalIdentifier { get; set; }
        [DataMember]
        public int VictimTypeID { get; set; }
        [DataMember]
        public bool IsYouth { get; set; }
        /// <summary>
        /// Services, Referrals and Notes are DataTables rather than typed lists. A DataTable can be
        /// serialized only when its TableName is set, so any table placed here needs a name before
        /// the member crosses the wire.
        /// </summary>
        [DataMember]
        public DataTable Services { get; set; }
        [DataMember]
        public DataTable Referrals { get; set; }
        [DataMember]
        public DataTable Notes { get; set; }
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

    // an abuser
    [DataContract]
    public class Abuser
    {
        [DataMember]
        public int AbuserID { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Sex { get; set; }
        /// <summary>
        /// Non-nullable like Participant.DOB, so an abuser with no date set holds
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime DOB { get; set; }
        [DataMember]
        public int EthnicityID { get; set; }
        [DataMember]
        public int TribeID { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        [DataMember]
        public string DeletedBy { get; set; }
        [DataMember]
        public DateTime? DeletedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // an abuser's intake into an abuser program
    [DataContract]
    public class AbuserIntake
    {
        [DataMember]
        public int AbuserIntakeID { get; set; }
        /// <summary>
        /// Ties the intake to an Abuser record by ID; the Abuser object itself is not nested here.
        /// </summary>
        [DataMember]
        public int AbuserID { get; set; }
        [DataMember]
        public int ProgramID { get; set; }
        [DataMember]
        public int VictimRelationshipID { get; set; }
        [DataMember]
        public int SubstanceAbuseID { get; set; }
        [DataMember]
        public int SubstanceTreatmentID { get; set; }
        [DataMember]
        public int CounselingStatusID { get; set; }
        [DataMember]
        public int CounselingResultID { get; set; }
        [DataMember]
        public DateTime EntryDate { get; set; }
        /// <summary>
        /// EntryDate is required, while ExitDate is nullable, so null means no exit date is
        /// recorded.
        /// </summary>
        [DataMember]
        public DateTime? ExitDate { get; set; }
        [DataMember]
        public bool TANF { get; set; }
        [DataMember]
        public bool WIC { get; set; }
        [DataMember]
        public bool SSI { get; set; }
        [DataMember]
        public bool SSDI { get; set; }
        [DataMember]
        public bool FoodStamps { get; set; }
        [DataMember]
        public bool LowIncomeHousing { get; set; }
        [DataMember]
        public bool AHCCCS { get; set; }
        [DataMember]
        public bool CashAssistance { get; set; }
        /// <summary>
        /// Nullable, so a missing income (null) stays distinct from an income of 0.
        /// </summary>
        [DataMember]
        public int? Income { get; set; }
        [DataMember]
        public bool AbusePhysical { get; set; }
        [DataMember]
        public bool AbuseSexual { get; set; }
        [DataMember]
        public bool AbuseVerbalPsychological { get; set; }
        [DataMember]
        public bool AbuseEconomic { get; set; }
        [DataMember]
        public bool AbusedAsChild { get; set; }
        [DataMember]
        public bool AbuseWitness { get; set; }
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

    // an alert describing a participant's abuser
    [DataContract]
    public class AbuserAlert
    {
        [DataMember]
        public int AlertID { get; set; }
        /// <summary>
        /// The alert is tied to a participant only; it has no AbuserID, and the abuser is described
        /// by the text fields that follow.
        /// </summary>
        [DataMember]
        public int ParticipantID { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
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
        public string Sex { get; set; }
        /// <summary>
        /// Height and Weight are free-text strings, not numbers, so nothing here checks units or
        /// ranges.
        /// </summary>
        [DataMember]
        public string Height { get; set; }
        [DataMember]
        public string Weight { get; set; }
        [DataMember]
        public string EyeColor { get; set; }
        [DataMember]
        public string FacialHair { get; set; }
        [DataMember]
        public string HairColor { get; set; }
        [DataMember]
        public string HairLength { get; set; }
        [DataMember]
        public string SkinTone { get; set; }
        [DataMember]
        public string Marks { get; set; }
        [DataMember]
        public int EthnicityID { get; set; }
        [DataMember]
        public string Vehicle { get; set; }
        [DataMember]
        public string VehicleLicense { get; set; }
        [DataMember]
        public string VehicleColor { get; set; }
        [DataMember]
        public bool IsArmed { get; set; }
        /// <summary>
        /// Raw image bytes, null when no image is set; the whole array travels in every message
        /// that carries the alert.
        /// </summary>
        [DataMember]
        public byte[] Image { get; set; }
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
