// Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
// SQL Server can't be had. This file: the command line, the listener and the server-wide state (logins in
// master.db, the RaltaZo database file, the procedures read from Database/*.sql).
//   dotnet SqlServer.dll --port 14330 --data DIR --login sa --password 'Secret#1'
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        var opt = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i].TrimStart('-').ToLowerInvariant()] = args[i + 1];
        if (!opt.TryGetValue("port", out var port) || !opt.TryGetValue("data", out var data)
            || !opt.TryGetValue("login", out var login) || !opt.TryGetValue("password", out var password))
        {
            Console.Error.WriteLine("usage: SqlServer --port PORT --data DIR --login NAME --password PASSWORD");
            return 2;
        }
        Server server;
        try { server = new Server(Path.GetFullPath(data), login, password); }
        catch (Exception e) { Console.Error.WriteLine("cannot start: " + e.Message); return 1; }

        var listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client, server).Run()) { IsBackground = true }.Start();
        }
    }
}

sealed record Login(string Name, string Password, string DefaultDb, bool SysAdmin, byte[] Sid);

sealed class Server
{
    public readonly string RaltaZoFile, BackupDir, DataDir;
    /// <summary>Procedure name → body (SQLite statements), from Database/*.sql.</summary>
    public readonly Dictionary<string, string> Procs = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Column name → declared type, over every table of the RaltaZo schema (types result columns).</summary>
    public volatile Dictionary<string, string> ColumnTypes = new(StringComparer.OrdinalIgnoreCase);
    readonly Db master;

    public Server(string dir, string login, string password)
    {
        SQLitePCL.Batteries_V2.Init();
        RaltaZoFile = Path.Combine(dir, "RaltaZo.db");
        BackupDir = Path.Combine(dir, "Backup") + Path.DirectorySeparatorChar;
        DataDir = Path.Combine(dir, "DATA") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(BackupDir);
        Directory.CreateDirectory(DataDir);
        var sqlDir = Path.Combine(AppContext.BaseDirectory, "Database");

        master = new Db(this, Path.Combine(dir, "master.db"), create: true);
        master.Exec("CREATE TABLE IF NOT EXISTS Logins(Name TEXT PRIMARY KEY COLLATE NOCASE, Password TEXT NOT NULL, " +
                    "DefaultDb TEXT, SysAdmin INT NOT NULL DEFAULT 0, Sid BLOB NOT NULL)");
        if (FindLogin(login) == null)
            master.Query("INSERT INTO Logins VALUES (?, ?, 'master', 1, x'01')", login, password);

        if (!File.Exists(RaltaZoFile))
        {
            var fresh = RaltaZoFile + ".new";
            File.Delete(fresh);
            using (var db = new Db(this, fresh, create: true))
                db.Exec(File.ReadAllText(Path.Combine(sqlDir, "schema.sql")));
            File.Move(fresh, RaltaZoFile);
        }
        using (var db = new Db(this, RaltaZoFile)) Prepare(db);
        foreach (var file in Directory.GetFiles(sqlDir, "*.sql").Order())
            if (!Path.GetFileName(file).Equals("schema.sql", StringComparison.OrdinalIgnoreCase))
                LoadProcedures(file);
    }

    /// <summary>WAL mode (readers never wait for a writer), the hidden user tables (they travel with backups),
    /// the column types; at start and after RESTORE.</summary>
    public void Prepare(Db db)
    {
        db.Exec("PRAGMA journal_mode = WAL;" +
                "CREATE TABLE IF NOT EXISTS sys_users(Name TEXT PRIMARY KEY COLLATE NOCASE, LoginName TEXT, Sid BLOB, UserID INT);" +
                "CREATE TABLE IF NOT EXISTS sys_rolemembers(Role TEXT COLLATE NOCASE, Member TEXT COLLATE NOCASE, PRIMARY KEY(Role, Member))");
        RefreshColumnTypes(db);
    }

    public void RefreshColumnTypes(Db db)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var col in db.Query("SELECT c.name, c.type FROM sqlite_master t, pragma_table_info(t.name) c " +
                                     "WHERE t.type = 'table' AND t.name NOT LIKE 'sqlite%' AND t.name NOT LIKE 'sys!_%' ESCAPE '!' AND c.type <> ''"))
            map.TryAdd((string)col[0]!, (string)col[1]!);
        ColumnTypes = map;
    }

    static readonly Regex ProcHeader = new(@"^(?:\s|--[^\n]*)*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)[^\n]*(.*)$",
                                           RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>Reads one procedure file: blocks separated by lines holding only GO, each "CREATE PROCEDURE name" + body.</summary>
    void LoadProcedures(string file)
    {
        foreach (var block in Regex.Split(File.ReadAllText(file), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            var m = ProcHeader.Match(block);
            if (!m.Success)
            {
                if (Regex.Replace(block, @"--[^\n]*", "").Trim().Length > 0)
                    throw new InvalidDataException($"{file}: a block does not start with CREATE PROCEDURE: {block.Trim()[..Math.Min(60, block.Trim().Length)]}");
                continue;
            }
            var name = ProcName(m.Groups[1].Value);
            if (!Procs.TryAdd(name, m.Groups[2].Value))
                throw new InvalidDataException($"{file}: procedure {name} is defined twice");
        }
    }

    public static string ProcName(string name) => name.Split('.')[^1].Trim('[', ']');

    /// <summary>
    /// Only RaltaZo and master are known databases here. Any other name gives null, which LOGIN7
    /// turns into error 4060 and BACKUP or RESTORE into error 3201.
    /// </summary>
    public static string? DatabaseName(string name) =>
        name.Equals("RaltaZo", StringComparison.OrdinalIgnoreCase) ? "RaltaZo"
        : name.Equals("master", StringComparison.OrdinalIgnoreCase) ? "master" : null;

    /// <summary>
    /// Version, level and edition are fixed texts here, not values read from a running engine.
    /// Property names the stub does not list give null, as SQL Server does for unknown names.
    /// </summary>
    public string? Property(string? name) => name?.ToLowerInvariant() switch
    {
        "instancedefaultbackuppath" => BackupDir,
        "instancedefaultdatapath" => DataDir,
        "productversion" => "15.0.2000.5",
        "productlevel" => "RTM",
        "edition" => "Developer Edition (64-bit)",
        "servername" or "machinename" => Environment.MachineName,
        _ => null,
    };

    // ---- logins (master.db; one connection behind a lock) ----
    T Master<T>(Func<Db, T> f) { lock (master) return f(master); }

    public List<Login> Logins(string? name = null) => Master(m =>
        m.Query("SELECT Name, Password, DefaultDb, SysAdmin, Sid FROM Logins WHERE ?1 IS NULL OR Name = ?1 ORDER BY Name", name)
         .Select(r => new Login((string)r[0]!, (string)r[1]!, r[2] as string ?? "master", (long)r[3]! != 0, (byte[])r[4]!)).ToList());
    public Login? FindLogin(string name) => Logins(name).FirstOrDefault();

    public void AddLogin(string name, string password, string defaultDb) => Master(m =>
    {
        if (m.Query("SELECT 1 FROM Logins WHERE Name = ?", name).Count > 0)
            throw new SqlError(15025, $"The server principal '{name}' already exists.");
        return m.Query("INSERT INTO Logins VALUES (?, ?, ?, 0, ?)", name, password, defaultDb, RandomNumberGenerator.GetBytes(16));
    });
    public void DropLogin(string name)
    {
        if (Master(m => m.Update("DELETE FROM Logins WHERE Name = ?", name)) == 0)
            throw new SqlError(15151, $"Cannot drop the login '{name}', because it does not exist or you do not have permission.");
    }
    public void SetLogin(string name, string column, object value)
    {
        if (Master(m => m.Update($"UPDATE Logins SET {column} = ? WHERE Name = ?", value, name)) == 0)
            throw new SqlError(15007, $"'{name}' is not a valid login or you do not have permission.");
    }
}
