// Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
// SQL Server can't be had. This file: the system procedures RaltaZo calls and proc_AlterLoginSysAdmin (logins live
// in master.db; database users and role members in RaltaZo.db's hidden tables sys_users / sys_rolemembers, so
// backups carry them).
namespace SqlServerStandIn;

static class SystemProcs
{
    /// <summary>
    /// Only these database roles exist here, and Role fails with 15014 for any other name, whereas
    /// SQL Server also has its other fixed database roles and any role created in the database.
    /// </summary>
    static readonly string[] Roles = ["db_owner", "db_backupoperator", "db_datareader", "db_datawriter",
        "ClientDataUser", "HotlineUser", "LimitedUser", "ReadOnlyUser", "StaffDataUser"];

    public static void Run(Db db, Server server, Writer w, string name, List<RpcParam> ps)
    {
        // an argument by name, or by position when the client sent no name
        string? Arg(string param, int position)
        {
            var p = ps.FirstOrDefault(x => x.Name.Equals(param, StringComparison.OrdinalIgnoreCase))
                    ?? (position < ps.Count && ps[position].Name.Length == 0 ? ps[position] : null);
            return p?.Value is { } v and not DBNull ? Conv.ToStr(v) : null;
        }
        Login LoginOf(string? login) => server.FindLogin(login ?? "")
            ?? throw new SqlError(15007, $"'{login}' is not a valid login or you do not have permission.");
        string User(string? user) => db.Query("SELECT Name FROM sys_users WHERE Name = ?", user).FirstOrDefault()?[0] as string
            ?? throw new SqlError(15410, $"User or role '{user}' does not exist in this database.");
        string Role(string? role) => Roles.FirstOrDefault(r => r.Equals(role, StringComparison.OrdinalIgnoreCase))
            ?? throw new SqlError(15014, $"The role '{role}' does not exist in the current database.");
        void Result(string[] names, ColType[] types, IEnumerable<object?[]> rows) =>
            w.Result(Db.Result(names, types, rows), Writer.DoneInProc);
        const ColType S = ColType.NVarChar, B = ColType.VarBinary;

        switch (name.ToLowerInvariant())
        {
            case "sp_addlogin":
                server.AddLogin(Arg("@loginame", 0) ?? throw new SqlError(15600, "sp_addlogin needs @loginame."),
                                Arg("@passwd", 1) ?? "", Arg("@defdb", 2) ?? "master");
                break;
            case "sp_droplogin":
                server.DropLogin(Arg("@loginame", 0) ?? "");
                break;
            case "sp_password":
            {
                var own = Arg("@loginame", 2) is not { } named || named.Equals(db.Login, StringComparison.OrdinalIgnoreCase);
                var login = server.FindLogin(Arg("@loginame", 2) ?? db.Login)
                    ?? throw new SqlError(15151, $"Cannot alter the login '{Arg("@loginame", 2)}', because it does not exist or you do not have permission.");
                var old = Arg("@old", 0);
                // Changing another login's password needs neither the old password nor any
                // permission here, while SQL Server requires ALTER ANY LOGIN permission to change
                // another login's password.
                if (own && !(old == null && login.SysAdmin) && old != login.Password)
                    throw new SqlError(15211, "Old (current) password incorrect for user. The password was not changed.");
                server.SetLogin(login.Name, "Password", Arg("@new", 1) ?? "");
                break;
            }
            case "sp_addsrvrolemember":
            case "sp_dropsrvrolemember":
            {
                var role = Arg("@rolename", 1);
                // Only sysadmin is accepted, so SQL Server's other fixed server roles, such as
                // securityadmin, are rejected here with 15402 instead of being granted or revoked.
                if (!"sysadmin".Equals(role, StringComparison.OrdinalIgnoreCase))
                    throw new SqlError(15402, $"'{role}' is not a fixed server role.");
                server.SetLogin(LoginOf(Arg("@loginame", 0)).Name, "SysAdmin", name.StartsWith("sp_add", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                break;
            }
            case "sp_grantdbaccess":
            {
                var login = LoginOf(Arg("@loginame", 0));
                var user = Arg("@name_in_db", 1) ?? login.Name;
                if (db.Query("SELECT 1 FROM sys_users WHERE Name = ?", user).Count > 0)
                    throw new SqlError(15023, $"User, group, or role '{user}' already exists in the current database.");
                if (db.HasUser(login.Sid))
                    throw new SqlError(15063, "The login already has an account under a different user name.");
                db.Query("INSERT INTO sys_users SELECT ?, ?, ?, ifnull(max(UserID), 4) + 1 FROM sys_users", user, login.Name, login.Sid);
                break;
            }
            case "sp_dropuser":
            {
                var user = Arg("@name_in_db", 0);
                db.Atomic(() =>
                {
                    db.Query("DELETE FROM sys_rolemembers WHERE Member = ?", user);
                    if (db.Update("DELETE FROM sys_users WHERE Name = ?", user) == 0)
                        throw new SqlError(15008, $"User '{user}' does not exist in the current database.");
                });
                break;
            }
            case "sp_addrolemember":
                db.Query("INSERT OR IGNORE INTO sys_rolemembers VALUES (?, ?)", Role(Arg("@rolename", 0)), User(Arg("@membername", 1)));
                break;
            case "sp_droprolemember":
                db.Query("DELETE FROM sys_rolemembers WHERE Role = ? AND Member = ?", Role(Arg("@rolename", 0)), User(Arg("@membername", 1)));
                break;
            case "sp_helpsrvrolemember":
            {
                var role = Arg("@srvrolename", 0);
                // A role other than sysadmin gives an empty result here, where SQL Server lists
                // the members of its other fixed server roles too.
                var admins = role == null || role.Equals("sysadmin", StringComparison.OrdinalIgnoreCase)
                    ? server.Logins().Where(l => l.SysAdmin) : [];
                Result(["ServerRole", "MemberName", "MemberSID"], [S, S, B], admins.Select(l => new object?[] { "sysadmin", l.Name, l.Sid }));
                break;
            }
            case "sp_helprolemember":
                Result(["DbRole", "MemberName", "MemberSID"], [S, S, B],
                    db.Query("SELECT m.Role, u.Name, u.Sid FROM sys_rolemembers m JOIN sys_users u ON u.Name = m.Member " +
                             "WHERE ?1 IS NULL OR m.Role = ?1 ORDER BY m.Role, u.Name", Arg("@rolename", 0)));
                break;
            case "sp_helpuser":
            {
                var logins = server.Logins();
                var rows = new List<object?[]>();
                foreach (var u in db.Query("SELECT Name, Sid, UserID FROM sys_users WHERE ?1 IS NULL OR Name = ?1 ORDER BY Name", Arg("@name_in_db", 0)))
                {
                    var login = logins.FirstOrDefault(l => l.Sid.AsSpan().SequenceEqual((byte[])u[1]!));
                    var roles = db.Query("SELECT Role FROM sys_rolemembers WHERE Member = ? ORDER BY Role LIKE 'db!_%' ESCAPE '!', Role", u[0])
                                  .Select(r => r[0]).DefaultIfEmpty("public");
                    // DefSchemaName is always dbo here, while SQL Server reports each user's own
                    // default schema.
                    rows.AddRange(roles.Select(role => new[] { u[0], role, login?.Name, login?.DefaultDb, "dbo", u[2], u[1] }));
                }
                Result(["UserName", "RoleName", "LoginName", "DefDBName", "DefSchemaName", "UserID", "SID"], [S, S, S, S, S, ColType.Int, B], rows);
                break;
            }
            case "proc_alterloginsysadmin":
            {
                // SaveUser's edit of a user: the password (when changed) and a move from @OldRole to @NewRole,
                // "SysAdmin" being the server role (its logins have no database user)
                var login = server.FindLogin(Arg("@UserName", 2) ?? "")
                    ?? throw new SqlError(15151, $"Cannot alter the login '{Arg("@UserName", 2)}', because it does not exist or you do not have permission.");
                string? oldRole = Arg("@OldRole", 3), newRole = Arg("@NewRole", 4);
                bool admin = "SysAdmin".Equals(newRole, StringComparison.OrdinalIgnoreCase);
                if (!admin) newRole = Role(newRole);
                if (Arg("@PasswordChanged", 5) == "1") server.SetLogin(login.Name, "Password", Arg("@Password", 1) ?? "");
                if (string.Equals(oldRole, newRole, StringComparison.OrdinalIgnoreCase)) break;
                db.Atomic(() =>
                {
                    db.Query("DELETE FROM sys_rolemembers WHERE Member IN (SELECT Name FROM sys_users WHERE Sid = ?1) AND (?2 OR Role = ?3)", login.Sid, admin ? 1 : 0, oldRole);
                    if (admin) { db.Query("DELETE FROM sys_users WHERE Sid = ?", login.Sid); return; }
                    db.Query("INSERT INTO sys_users SELECT ?1, ?1, ?2, (SELECT ifnull(max(UserID), 4) + 1 FROM sys_users) " +
                             "WHERE NOT EXISTS (SELECT 1 FROM sys_users WHERE Sid = ?2)", login.Name, login.Sid);
                    db.Query("INSERT OR IGNORE INTO sys_rolemembers SELECT ?1, Name FROM sys_users WHERE Sid = ?2 " +
                             "UNION SELECT 'db_backupoperator', Name FROM sys_users WHERE Sid = ?2", newRole, login.Sid);
                });
                server.SetLogin(login.Name, "SysAdmin", admin ? 1 : 0);
                break;
            }
            default:
                throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        }
    }
}
