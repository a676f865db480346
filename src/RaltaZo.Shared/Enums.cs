namespace RaltaZo.Shared.Enums
{
    /// <summary>
    /// UnknownUser is first and so 0, so default(UserRole) and any unset field of this type read as
    /// UnknownUser.
    /// </summary>
    public enum UserRole { UnknownUser, AdminUser, Hotline, ReadOnly, Limited, Staff, Client }

    // the database's ClientTypeID values (xClientType), 1 a participant; None (not set) lets WCF carry an unset value
    public enum ClientType { None = 0, Participant = 1, Child = 2, Abuser = 3, CommunityMember = 4 }

    // the kinds of record DeleteRecord, GetDeletedRecords, EradicateRecords, RestoreRecords and SaveEntry name
    public enum RecordType
    {
        /// <summary>
        /// Members take implicit values in declaration order, so inserting one into this
        /// alphabetical list renumbers every member after it. Anything that stores or casts these
        /// by number would shift.
        /// </summary>
        Abuser,
        AbuserAlert,
        AbuserIntake,
        Alias,
        Assessment,
        Bed,
        Call,
        Campus,
        Child,
        ChildAlias,
        ChildIntake,
        ClientSession,
        CommunityMember,
        Credential,
        EmergencyContact,
        Focus,
        Grant,
        Grantor,
        InformationRelease,
        Intake,
        Intervention,
        Note,
        Participant,
        ParticipantFile,
        Phase,
        Presentation,
        Question,
        Questionnaire,
        Referral,
        ReportNarrative,
        Room,
        RoomBedAssignment,
        ServiceSession,
        Shelter,
        StaffMember,
        Survey,
        Task,
        TrainingSession,
        VolunteerActivity
    }
}
