/*
 * Defines the serializable shapes for campuses, shelters, rooms, beds, and the records that assign
 * clients to beds and beds to rooms. Only Bed has any behaviour, an ordering by description. The
 * types link to each other only through integer IDs (CampusID, ShelterID, RoomID, BedID), plus a
 * copied ShelterName in Room and Bed, so whoever fills them must keep them consistent.
 * DataContractSerializer writes only members marked [DataMember]. Most types also carry
 * IsNew/IsChanged flags and created/modified audit fields that nothing here sets.
 */
using System;
using System.Runtime.Serialization;

namespace RaltaZo.Shared
{
    // a campus grouping shelters
    [DataContract]
    public class Campus
    {
        /// <summary>
        /// Shelter.CampusID points at this key. A Campus built in code has 0 here until the caller
        /// assigns an ID.
        /// </summary>
        [DataMember]
        public int CampusID { get; set; }
        [DataMember]
        public string CampusName { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public string CreatedBy { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public string ModifiedBy { get; set; }
        [DataMember]
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// These flags are plain auto-properties. Editing another property does not raise
        /// IsChanged, so code that changes a field must set the flag itself.
        /// </summary>
        [DataMember]
        public bool IsNew { get; set; }
        [DataMember]
        public bool IsChanged { get; set; }
    }

    // a shelter (or non-residential/hotline site)
    [DataContract]
    public class Shelter
    {
        [DataMember]
        public int ShelterID { get; set; }
        /// <summary>
        /// This is only an integer reference to Campus.CampusID, and nothing here checks that the
        /// campus exists.
        /// </summary>
        [DataMember]
        public int CampusID { get; set; }
        [DataMember]
        public string ShelterName { get; set; }
        [DataMember]
        public int HousingTypeID { get; set; }
        [DataMember]
        public int ShelterTypeID { get; set; }
        /// <summary>
        /// Residential, NonResidential and Hotline are independent bools, so a shelter may have any
        /// combination of them, including none.
        /// </summary>
        [DataMember]
        public bool Residential { get; set; }
        [DataMember]
        public bool NonResidential { get; set; }
        [DataMember]
        public bool Hotline { get; set; }
        [DataMember]
        public bool IsLicensed { get; set; }
        [DataMember]
        public bool IsCurrent { get; set; }
        [DataMember]
        public bool RelatedRecords { get; set; }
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

    // a room of a shelter
    [DataContract]
    public class Room
    {
        [DataMember]
        public int RoomID { get; set; }
        [DataMember]
        public int ShelterID { get; set; }
        /// <summary>
        /// This is a copy carried next to ShelterID. Renaming the Shelter does not update it.
        /// </summary>
        [DataMember]
        public string ShelterName { get; set; }
        [DataMember]
        public string RoomNumber { get; set; }
        /// <summary>
        /// Both service dates are nullable, so either end may be missing. Nothing here checks that
        /// ServiceStart comes before ServiceEnd.
        /// </summary>
        [DataMember]
        public DateTime? ServiceStart { get; set; }
        [DataMember]
        public DateTime? ServiceEnd { get; set; }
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

    // a bed of a shelter; lists of beds sort by description
    [DataContract]
    public class Bed : IComparable<Bed>
    {
        [DataMember]
        public int BedID { get; set; }
        [DataMember]
        public int ShelterID { get; set; }
        [DataMember]
        public string ShelterName { get; set; }
        [DataMember]
        public int RoomID { get; set; }
        /// <summary>
        /// Description is the only key CompareTo uses, so it sets the order of a sorted list of
        /// beds.
        /// </summary>
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool IsCrib { get; set; }
        [DataMember]
        public DateTime? ServiceStart { get; set; }
        [DataMember]
        public DateTime? ServiceEnd { get; set; }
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
        /// A null other returns 1, which sorts null entries first. string.Compare with
        /// CurrentCulture compares character by character, so "Bed 10" sorts before "Bed 2" because
        /// '1' precedes '2'. A bed whose Description is null sorts before any bed with text.
        /// CompareTo has no [DataMember] and is not serialized.
        /// </summary>
        public int CompareTo(Bed other)
        {
            return other == null ? 1 : string.Compare(Description, other.Description, StringComparison.CurrentCulture);
        }
    }

    // a client's bed assignment within an intake (ClientTypeID 1: participant, else child)
    [DataContract]
    public class BedAssignment
    {
        /// <summary>
        /// This record has no ID of its own, only the intake, client and bed IDs. It carries IsNew
        /// but no IsChanged or audit fields.
        /// </summary>
        [DataMember]
        public int IntakeID { get; set; }
        [DataMember]
        public int ClientID { get; set; }
        [DataMember]
        public int ClientTypeID { get; set; }
        [DataMember]
        public int BedID { get; set; }
        [DataMember]
        public DateTime DateIn { get; set; }
        /// <summary>
        /// DateIn is not nullable, so if it is never set it holds DateTime.MinValue. DateOut may be
        /// null.
        /// </summary>
        [DataMember]
        public DateTime? DateOut { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
    }

    // a bed's assignment to a room
    [DataContract]
    public class RoomBedAssignment
    {
        [DataMember]
        public int RoomBedAssignmentID { get; set; }
        [DataMember]
        public int RoomID { get; set; }
        [DataMember]
        public string RoomNumber { get; set; }
        [DataMember]
        public int BedID { get; set; }
        [DataMember]
        public int ShelterID { get; set; }
        /// <summary>
        /// DateAssigned and DateMoved are both nullable, and nothing here orders them.
        /// </summary>
        [DataMember]
        public DateTime? DateAssigned { get; set; }
        [DataMember]
        public DateTime? DateMoved { get; set; }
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
