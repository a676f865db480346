namespace RaltaZo.Shared.Enums
{
    public enum UserRole { UnknownUser, AdminUser, Hotline, ReadOnly, Limited, Staff, Client }
}
