/*
 * Defines the serializable shapes for staff and their confidential details, the credentials and
 * requirements they hold, training sessions, facilitators, outreach presentations and topics,
 * volunteer activity, grants and grantors, report narratives, the organization's contact record,
 * and database users. These are plain DataContract property bags with no methods. They refer to
 * each other only through integer IDs or lists of them: StaffMember.StaffID is the key that
 * Credential.StaffIDs, TrainingSession.StaffID, Presentation.StaffID, VolunteerActivity.StaffHours
 * and Grant.Staff hold. The list properties are given empty lists when built in code. Most types
 * also carry IsNew/IsChanged flags and audit fields that the caller must set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // a staff member, with the requirements set for him/her
    [DataContract]
    public class StaffMember
    {
        [DataMember]
        public int StaffID { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string MI { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public bool ServiceProvider { get; set; }
        /// <summary>
        /// Status is a bare int, and nothing here limits its values.
        /// </summary>
        [DataMember]
        public int Status { get; set; }
        [DataMember]
        public DateTime? DateLeft { get; set; }
        /// <summary>
        /// The initializer runs only when the object is built in code. DataContractSerializer does
        /// not run constructors or initializers, so a deserialized member gets only the list the
        /// data contains.
        /// </summary>
        [DataMember]
        public List<StaffRequirement> StaffRequirements { get; set; } = new List<StaffRequirement>();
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

    // a staff member's confidential data
    [DataContract]
    public class StaffMemberExt
    {
        /// <summary>
        /// This uses the same StaffID key as StaffMember, but it is a separate object. Loading or
        /// sending one does not bring the other.
        /// </summary>
        [DataMember]
        public int StaffID { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Zip { get; set; }
        [DataMember]
        public string WorkPhone { get; set; }
        [DataMember]
        public string Ext { get; set; }
        [DataMember]
        public string MobilePhone { get; set; }
        [DataMember]
        public string HomePhone { get; set; }
        [DataMember]
        public string Email { get; set; }
        /// <summary>
        /// The three dates are nullable, so an unknown date is null rather than DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? DOB { get; set; }
        [DataMember]
        public DateTime? HireDate { get; set; }
        [DataMember]
        public DateTime? LastEvalDate { get; set; }
        [DataMember]
        public bool Rehire { get; set; }
        /// <summary>
        /// This is free text next to the Rehire bool, and nothing ties the two together.
        /// </summary>
        [DataMember]
        public string RehireComment { get; set; }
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

    // a requirement (credential) of a staff member
    [DataContract]
    public class StaffRequirement
    {
        [DataMember]
        public int RequirementID { get; set; }
        [DataMember]
        public string RequirementName { get; set; }
        /// <summary>
        /// Frequency is an int whose unit is not defined here. This class has no IsNew/IsChanged
        /// flags or audit fields.
        /// </summary>
        [DataMember]
        public int Frequency { get; set; }
        /// <summary>
        /// Both dates may be null independently, so a requirement can have a completion date
        /// without a due date.
        /// </summary>
        [DataMember]
        public DateTime? DueDate { get; set; }
        [DataMember]
        public DateTime? CompletedDate { get; set; }
    }

    // a credential (training subject/requirement), with the staff it is required of
    [DataContract]
    public class Credential
    {
        [DataMember]
        public int CredentialID { get; set; }
        [DataMember]
        public string CredentialName { get; set; }
        [DataMember]
        public int Frequency { get; set; }
        /// <summary>
        /// IsRequirement and IsSubject are separate bools, so a credential may be both, either or
        /// neither.
        /// </summary>
        [DataMember]
        public bool IsRequirement { get; set; }
        [DataMember]
        public bool IsSubject { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        /// <summary>
        /// A List&lt;int&gt; does not block duplicates, so the same staff ID can appear twice
        /// unless the filler prevents it.
        /// </summary>
        [DataMember]
        public List<int> StaffIDs { get; set; } = new List<int>();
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

    // a staff training session, with its attendees
    [DataContract]
    public class TrainingSession
    {
        [DataMember]
        public int SessionID { get; set; }
        [DataMember]
        public int SubjectID { get; set; }
        [DataMember]
        public DateTime SessionDate { get; set; }
        /// <summary>
        /// These hours are non-nullable doubles, so missing values read as 0. Presentation uses
        /// nullable hours instead.
        /// </summary>
        [DataMember]
        public double SessionHours { get; set; }
        [DataMember]
        public double PrepHours { get; set; }
        [DataMember]
        public bool OnSite { get; set; }
        [DataMember]
        public string SessionNote { get; set; }
        /// <summary>
        /// Facilitators is a single string, not a list of Facilitator IDs.
        /// </summary>
        [DataMember]
        public string Facilitators { get; set; }
        /// <summary>
        /// Despite the singular name, this holds one ID per attending staff member.
        /// </summary>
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
        [DataMember]
        public string DeletedBy { get; set; }
        /// <summary>
        /// DeletedBy and DeletedDate pair up. A null DeletedDate leaves the session undeleted in
        /// this object.
        /// </summary>
        [DataMember]
        public DateTime? DeletedDate { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a training facilitator
    [DataContract]
    public class Facilitator
    {
        [DataMember]
        public int FacilitatorID { get; set; }
        [DataMember]
        public string FacilitatorName { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
    }

    // an outreach presentation, with its staff and topics
    [DataContract]
    public class Presentation
    {
        [DataMember]
        public int PresentationID { get; set; }
        [DataMember]
        public DateTime PresentationDate { get; set; }
        /// <summary>
        /// These hours are nullable, so an unentered value stays null instead of reading as 0.
        /// </summary>
        [DataMember]
        public double? PresentationHours { get; set; }
        [DataMember]
        public double? PrepHours { get; set; }
        [DataMember]
        public int NumberAttended { get; set; }
        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public bool YouthTargeted { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public bool IsPresentation { get; set; }
        /// <summary>
        /// StaffID and TopicID are both lists of IDs, one entry per staff member or topic.
        /// </summary>
        [DataMember]
        public List<int> StaffID { get; set; } = new List<int>();
        [DataMember]
        public List<int> TopicID { get; set; } = new List<int>();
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

    // a presentation topic
    [DataContract]
    public class Topic
    {
        [DataMember]
        public int TopicID { get; set; }
        [DataMember]
        public string TopicName { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a volunteer activity, with the hours of each staff volunteer (staff ID, hours)
    [DataContract]
    public class VolunteerActivity
    {
        [DataMember]
        public int ActivityID { get; set; }
        [DataMember]
        public string Activity { get; set; }
        [DataMember]
        public DateTime ActivityDate { get; set; }
        /// <summary>
        /// The one-time volunteer count and hours are totals that sit outside StaffHours, and
        /// nothing here adds them together.
        /// </summary>
        [DataMember]
        public int OneTimeVolunteers { get; set; }
        [DataMember]
        public double OneTimeHours { get; set; }
        /// <summary>
        /// Each Tuple pairs Item1 (staff ID) with Item2 (hours). Tuple is immutable, so changing
        /// hours means replacing the entry. The list allows one staff ID to appear more than once.
        /// </summary>
        [DataMember]
        public List<Tuple<int, double>> StaffHours { get; set; } = new List<Tuple<int, double>>();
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

    // a grant, with the shelters, programs, services, staff and surveys it targets
    [DataContract]
    public class Grant
    {
        [DataMember]
        public int GrantID { get; set; }
        [DataMember]
        public int GrantorID { get; set; }
        [DataMember]
        public string ContractNumber { get; set; }
        /// <summary>
        /// GrantStart and GrantEnd are required dates, and nothing here checks their order.
        /// </summary>
        [DataMember]
        public DateTime GrantStart { get; set; }
        [DataMember]
        public DateTime GrantEnd { get; set; }
        /// <summary>
        /// Prorate is a plain double, and nothing here limits its range.
        /// </summary>
        [DataMember]
        public double Prorate { get; set; }
        /// <summary>
        /// Each of these five lists holds only IDs, not objects. An empty list and an untouched
        /// initializer look the same.
        /// </summary>
        [DataMember]
        public List<int> Shelters { get; set; } = new List<int>();
        [DataMember]
        public List<int> Programs { get; set; } = new List<int>();
        [DataMember]
        public List<int> Services { get; set; } = new List<int>();
        [DataMember]
        public List<int> Staff { get; set; } = new List<int>();
        [DataMember]
        public List<int> Surveys { get; set; } = new List<int>();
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

    // a grantor, with its services
    [DataContract]
    public class Grantor
    {
        [DataMember]
        public int GrantorID { get; set; }
        [DataMember]
        public string GrantorName { get; set; }
        /// <summary>
        /// This list is filled by the caller and, like the other initialized lists, is empty when
        /// built in code.
        /// </summary>
        [DataMember]
        public List<GrantorService> GrantorServices { get; set; } = new List<GrantorService>();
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

    // a grantor's service (a set DeletedDate deletes it on save)
    [DataContract]
    public class GrantorService
    {
        [DataMember]
        public int GrantorServiceID { get; set; }
        [DataMember]
        public string GrantorServiceName { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public DateTime? DeletedDate { get; set; }
        /// <summary>
        /// There is no IsChanged here, so IsNew and DeletedDate are the only markers this service
        /// carries.
        /// </summary>
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a narrative item of a report
    [DataContract]
    public class NarrativeItem
    {
        /// <summary>
        /// ReportNumber, Item and ReportDate are plain fields, and nothing here makes them unique
        /// together.
        /// </summary>
        [DataMember]
        public int NarrativeID { get; set; }
        [DataMember]
        public int ReportNumber { get; set; }
        [DataMember]
        public string Item { get; set; }
        [DataMember]
        public DateTime ReportDate { get; set; }
        [DataMember]
        public string Narrative { get; set; }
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

    // the organization's name and contact data
    [DataContract]
    public class Organization
    {
        /// <summary>
        /// There is no ID or IsNew, only IsChanged, so each instance stands for a single record.
        /// </summary>
        [DataMember]
        public string OrgName { get; set; }
        [DataMember]
        public string Address1 { get; set; }
        [DataMember]
        public string Address2 { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string Zip { get; set; }
        [DataMember]
        public string Phone { get; set; }
        [DataMember]
        public string Fax { get; set; }
        [DataMember]
        public string County { get; set; }
        [DataMember]
        public string Director { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a database user and its role
    [DataContract]
    public class User
    {
        [DataMember]
        public string UserName { get; set; }
        /// <summary>
        /// Password is a plain string sent with the other members. PasswordChanged is a separate
        /// flag that nothing here ties to edits of Password.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string DbRole { get; set; }
        /// <summary>
        /// OldRole sits next to DbRole, so both the current role value and the one held in OldRole
        /// travel together.
        /// </summary>
        [DataMember]
        public string OldRole { get; set; }
        [DataMember]
        public bool PasswordChanged { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        /// <summary>
        /// IsOrphan is a plain flag, and nothing in this class computes it.
        /// </summary>
        [DataMember]
        public bool IsOrphan { get; set; }
    }
}
