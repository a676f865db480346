// Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
// SQL Server can't be had. This file: one SQLite connection and what runs on it - SQL batches (with the few
// T-SQL statements RaltaZo sends handled here), stored procedures from Database/*.sql, result-set typing.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

sealed class Db : IDisposable
{
    readonly Server server;
    readonly SqliteConnection conn;
    (int Number, string Message)? raised;   // set by RAISERROR() just before it fails the statement
    sqlite3 H => conn.Handle!;
    public readonly string Login;

    public Db(Server server, string file, string login = "", bool create = false)
    {
        this.server = server;
        Login = login;
        conn = new SqliteConnection(Connection(file, create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite));
        conn.CreateFunction("GETDATE", () => Conv.DateText(DateTime.Now));
        conn.CreateFunction("GETUTCDATE", () => Conv.DateText(DateTime.UtcNow));
        conn.CreateFunction("NEWID", () => Guid.NewGuid().ToString().ToUpperInvariant());
        conn.CreateFunction("SUSER_SNAME", () => Login);
        conn.CreateFunction("LEN", (string? s) => s?.TrimEnd(' ').Length);
        conn.CreateFunction("SERVERPROPERTY", (string? name) => server.Property(name));
        conn.CreateFunction<object?, object?, object?>("RAISERROR", (number, message) =>
        {
            raised = ((int)(number == null ? 50000 : Conv.ToLong(number) ?? 50000), message == null ? "" : Conv.ToStr(message));
            throw new InvalidOperationException(raised.Value.Message);
        });
        conn.Open();
        Exec("PRAGMA busy_timeout = 10000; PRAGMA foreign_keys = ON");
    }

    static string Connection(string file, SqliteOpenMode mode) =>
        new SqliteConnectionStringBuilder { DataSource = file, Mode = mode, Pooling = false }.ToString();

    public void Dispose() => conn.Dispose();
    public bool InTransaction => raw.sqlite3_get_autocommit(H) == 0;

    // ---- plain SQLite access ----
    public void Exec(string sql)
    {
        raised = null;
        if (raw.sqlite3_exec(H, sql) != raw.SQLITE_OK) throw Fail();
    }

    /// <summary>Runs one statement with positional (?) arguments; returns its rows.</summary>
    public List<object?[]> Query(string sql, params object?[] args)
    {
        using var stmt = Prepare(sql, out _)!;
        for (int i = 0; i < args.Length; i++) Bind(stmt, i + 1, args[i]);
        return Step(stmt);
    }
    public int Update(string sql, params object?[] args) { Query(sql, args); return raw.sqlite3_changes(H); }

    sqlite3_stmt? Prepare(string sql, out string tail)
    {
        raised = null;
        if (raw.sqlite3_prepare_v2(H, sql, out var stmt, out tail) != raw.SQLITE_OK) { stmt?.Dispose(); throw Fail(); }
        return stmt == null || stmt.IsInvalid ? null : stmt;
    }

    static void Bind(sqlite3_stmt stmt, int i, object? v)
    {
        switch (v)
        {
            case null: raw.sqlite3_bind_null(stmt, i); break;
            case long l: raw.sqlite3_bind_int64(stmt, i, l); break;
            case int n: raw.sqlite3_bind_int64(stmt, i, n); break;
            case double d: raw.sqlite3_bind_double(stmt, i, d); break;
            case byte[] b: raw.sqlite3_bind_blob(stmt, i, b); break;
            default: raw.sqlite3_bind_text(stmt, i, Conv.ToStr(v)); break;
        }
    }

    List<object?[]> Step(sqlite3_stmt stmt)
    {
        var rows = new List<object?[]>();
        int n = raw.sqlite3_column_count(stmt), rc;
        while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
        {
            var row = new object?[n];
            for (int i = 0; i < n; i++)
                row[i] = raw.sqlite3_column_type(stmt, i) switch
                {
                    raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                    raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                    raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                    raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                    _ => null,
                };
            rows.Add(row);
        }
        if (rc != raw.SQLITE_DONE) throw Fail();
        return rows;
    }

    /// <summary>The SQLite error as a SQL Server error (RAISERROR's own number and text when it raised it).</summary>
    SqlError Fail()
    {
        if (raised is var (number, message)) { raised = null; return new SqlError(number, message); }
        var msg = raw.sqlite3_errmsg(H).utf8_to_string();
        int n = msg switch
        {
            _ when msg.StartsWith("UNIQUE constraint") => 2627,
            _ when msg.StartsWith("NOT NULL constraint") => 515,
            _ when msg.StartsWith("FOREIGN KEY constraint") || msg.StartsWith("CHECK constraint") => 547,
            _ when msg.StartsWith("no such table") => 208,
            _ when msg.StartsWith("no such column") => 207,
            _ when msg.StartsWith("no such function") => 195,
            _ when msg.Contains("syntax error") => 102,
            _ when msg.StartsWith("database is locked") => 1222,
            _ => 50000,
        };
        return new SqlError(n, msg);
    }

    // ---- batches ----
    static readonly Regex Rewrites = new(@"('(?:[^']|'')*')|\bISNULL\s*\(|\bN(?=')|(?:\[dbo\]|\bdbo)\.", RegexOptions.IgnoreCase);
    static readonly Regex Trivia = new(@"^(?:\s|;|--[^\n]*|/\*.*?\*/)*", RegexOptions.Singleline);
    static readonly Regex Statement = new(@"^(?:'(?:[^']|'')*'|[^';])*");
    const RegexOptions I = RegexOptions.IgnoreCase;
    /// <summary>
    /// USE, SET and ALTER DATABASE statements are accepted and ignored here, while SQL Server
    /// switches the database or changes session and database options; the match runs only to the
    /// end of the line or the next semicolon.
    /// </summary>
    static readonly Regex NoOp = new(@"^(?:USE\s+\S+|SET\s+[^;\r\n]*|ALTER\s+DATABASE\b[^;\r\n]*)", I);
    static readonly Regex Backup = new(@"^(BACKUP|RESTORE)\s+DATABASE\s+\[?(\w+)\]?\s+(?:TO|FROM)\s+DISK\s*=\s*'((?:[^']|'')*)'[^;\r\n]*", I);
    static readonly Regex Print = new(@"^PRINT\s+'((?:[^']|'')*)'", I);
    static readonly Regex ExecProc = new(@"^EXEC(?:UTE)?\s+([\w.\[\]]+)[ \t]*([^;\r\n]*)", I);
    static readonly Regex ExecArg = new(@"\G\s*,?\s*(@\w+)\s*=\s*('(?:[^']|'')*'|[^,\s]+)(?:\s+OUT(?:PUT)?)?", I);
    static readonly Regex OpenRowset = new(@"OPENROWSET\s*\(\s*BULK\s+'((?:[^']|'')*)'\s*,\s*SINGLE_BLOB\s*\)", I);
    static readonly Regex TypedAlias = new(@"^(.+):([A-Za-z0-9]+)$");

    static string Literal(string quoted) => quoted.Replace("''", "'");

    /// <summary>Runs SQL text: T-SQL statements the stand-in knows, else SQLite statements one by one. Writes results.</summary>
    public void Batch(Writer w, string sql, Dictionary<string, object?> vars, bool inProc)
    {
        byte done = inProc ? Writer.DoneInProc : Writer.DoneToken;
        var rest = Rewrites.Replace(sql, m => m.Groups[1].Success ? m.Value : m.Value[0] is 'I' or 'i' ? "ifnull(" : "");
        while ((rest = rest[Trivia.Match(rest).Length..]).Length > 0)
        {
            if (Special(w, ref rest, done, vars)) continue;
            var stmt = Prepare(rest, out rest);
            if (stmt != null) using (stmt) Run(w, stmt, vars, done);
        }
    }

    bool Special(Writer w, ref string rest, byte done, Dictionary<string, object?> vars)
    {
        Match m;
        if ((m = NoOp.Match(rest)).Success) { }
        else if ((m = Backup.Match(rest)).Success)
        {
            // BACKUP and RESTORE work only on database RaltaZo here and fail with error 3201 for
            // any other name, including master, while SQL Server backs up and restores any
            // database.
            if (Server.DatabaseName(m.Groups[2].Value) != "RaltaZo")
                throw new SqlError(3201, $"The stand-in backs up and restores only database RaltaZo, not '{m.Groups[2].Value}'.");
            if (m.Groups[1].Value.Equals("BACKUP", StringComparison.OrdinalIgnoreCase)) BackupTo(Literal(m.Groups[3].Value));
            else RestoreFrom(Literal(m.Groups[3].Value));
        }
        else if ((m = Print.Match(rest)).Success) w.Message(false, 0, Literal(m.Groups[1].Value), 0);
        else if ((m = ExecProc.Match(rest)).Success)
        {
            var ps = new List<RpcParam>();
            var args = m.Groups[2].Value;
            int at = 0;
            // Arguments are taken only in the form @name = value, where the value is a quoted
            // literal, a variable, NULL or a number, and each one is sent typed as NVarChar. SQL
            // Server's EXEC also takes positional arguments, but anything left over here fails
            // with error 102.
            for (Match a; at < args.Length && (a = ExecArg.Match(args, at)).Success; at += a.Length)
            {
                var v = a.Groups[2].Value;
                object? value = v.StartsWith('\'') ? Literal(v[1..^1])
                    : v.StartsWith('@') ? vars.GetValueOrDefault(v)
                    : v.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null
                    : long.TryParse(v, out var l) ? l
                    : double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : v;
                ps.Add(new RpcParam(a.Groups[1].Value, false, TypeInfo.Of(ColType.NVarChar), value));
            }
            if (args[at..].Trim().Length > 0)
                throw new SqlError(102, $"Incorrect syntax near '{args[at..].Trim()}' (EXEC takes @name = literal or @variable arguments here).");
            Rpc(w, m.Groups[1].Value, ps, more: true, nested: done == Writer.DoneInProc);
            rest = rest[m.Length..];
            return true;
        }
        else
        {
            var stmt = Statement.Match(rest).Value;
            // A statement that contains OPENROWSET(BULK ..., SINGLE_BLOB) is not run at all. The
            // stub only returns the file's bytes as a BulkColumn result, so an INSERT ... SELECT
            // around it stores nothing, unlike SQL Server.
            if ((m = OpenRowset.Match(stmt)).Success)
            {
                var file = Literal(m.Groups[1].Value);
                if (!File.Exists(file)) throw new SqlError(4860, $"Cannot bulk load. The file \"{file}\" does not exist.");
                w.Result(Result(["BulkColumn"], [ColType.VarBinary], [[File.ReadAllBytes(file)]]), done);
            }
            else if (stmt.Contains("sys.database_principals", StringComparison.OrdinalIgnoreCase))
            {
                var sids = server.Logins().Select(l => Convert.ToHexString(l.Sid)).ToHashSet();
                var orphans = Query("SELECT Name, Sid FROM sys_users ORDER BY Name")
                    .Where(u => !sids.Contains(Convert.ToHexString((byte[])u[1]!))).Select(u => new[] { u[0] });
                w.Result(Result(["Orphan"], [ColType.NVarChar], orphans), done);
            }
            else return false;
            rest = rest[stmt.Length..];
            return true;
        }
        w.Done(done, Writer.More);
        rest = rest[m.Length..];
        return true;
    }

    public static ResultSet Result(string[] names, ColType[] types, IEnumerable<object?[]> rows) => new()
    {
        Columns = names.Select((n, i) => new Column(n, TypeInfo.Of(types[i]))).ToList(),
        Rows = rows.ToList(),
    };

    /// <summary>One SQLite statement: a result set, or (all columns named @x or RAISERROR(..)) assignment / check, or a row count.</summary>
    void Run(Writer w, sqlite3_stmt stmt, Dictionary<string, object?> vars, byte done)
    {
        for (int i = 1, n = raw.sqlite3_bind_parameter_count(stmt); i <= n; i++)
            Bind(stmt, i, vars.GetValueOrDefault(raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string() ?? ""));
        int cols = raw.sqlite3_column_count(stmt);
        var names = Enumerable.Range(0, cols).Select(i => raw.sqlite3_column_name(stmt, i).utf8_to_string()).ToArray();
        long before = raw.sqlite3_total_changes(H);
        var rows = Step(stmt);
        if (cols == 0)
        {
            var text = raw.sqlite3_sql(stmt).utf8_to_string();
            if (Regex.IsMatch(text, @"^\s*(CREATE|ALTER|DROP)\b", I)) server.RefreshColumnTypes(this);
            if (raw.sqlite3_stmt_readonly(stmt) == 0) w.Done(done, Writer.More | Writer.Count, raw.sqlite3_total_changes(H) - before);
        }
        else if (names.All(n => n.StartsWith('@') || n.StartsWith("RAISERROR", StringComparison.OrdinalIgnoreCase)))
        {
            // A SELECT whose columns are all @-named assigns from the first row only and sends no
            // result. When there is no row, the variables keep their values.
            if (rows.Count > 0) for (int i = 0; i < cols; i++) if (names[i].StartsWith('@')) vars[names[i]] = rows[0][i];
        }
        else
        {
            var rs = new ResultSet { Rows = rows };
            for (int i = 0; i < cols; i++)
            {
                var name = names[i];
                ColType? type = null;
                if (TypedAlias.Match(name) is { Success: true } a) { name = a.Groups[1].Value; type = TypeOf(a.Groups[2].Value); }
                var decl = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                type ??= decl != null ? TypeOf(decl) : server.ColumnTypes.TryGetValue(name, out var d) ? TypeOf(d) : null;
                type ??= rows.Select(r => r[i]).FirstOrDefault(v => v != null) switch
                {
                    long => ColType.Int, double => ColType.Float, byte[] => ColType.VarBinary, _ => ColType.NVarChar,
                };
                // Columns declared INT but holding a value outside the Int32 range are sent as
                // BigInt. In the TypeOf mapping, MONEY, DECIMAL and NUMERIC all go out as Float,
                // whereas SQL Server sends them with their declared types.
                if (type == ColType.Int && rows.Any(r => r[i] is long l && (l > int.MaxValue || l < int.MinValue))) type = ColType.BigInt;
                rs.Columns.Add(new Column(name, TypeInfo.Of(type.Value)));
            }
            w.Result(rs, done);
        }
    }

    /// <summary>Declared SQL type → the type sent to the client.</summary>
    static ColType TypeOf(string decl) => decl.Split('(')[0].Trim().ToUpperInvariant() switch
    {
        "INT" or "INTEGER" or "SMALLINT" or "TINYINT" => ColType.Int,
        "BIGINT" => ColType.BigInt,
        "BIT" or "BOOLEAN" or "BOOL" => ColType.Bit,
        "DATETIME" or "DATE" or "DATETIME2" => ColType.DateTime,
        "SMALLDATETIME" => ColType.SmallDateTime,
        "FLOAT" or "REAL" or "DOUBLE" or "MONEY" or "SMALLMONEY" or "DECIMAL" or "NUMERIC" => ColType.Float,
        "BLOB" or "VARBINARY" or "BINARY" or "IMAGE" => ColType.VarBinary,
        _ => ColType.NVarChar,
    };

    // ---- procedures ----
    /// <summary>An RPC: a system procedure, sp_executesql or a procedure from Database/*.sql. Writes through DONEPROC
    /// (a nested EXEC inside a procedure only sends its result sets).</summary>
    public void Rpc(Writer w, string name, List<RpcParam> ps, bool more = false, bool nested = false)
    {
        name = Server.ProcName(name);
        var vars = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in ps) vars[p.Name] = p.Value is Tvp ? null : p.Value;
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            Batch(w, ps.Count > 0 && ps[0].Value != null ? Conv.ToStr(ps[0].Value!) : "", vars, inProc: true);
        else if (server.Procs.TryGetValue(name, out var body))
            Atomic(() =>
            {
                foreach (var p in ps) if (p.Value is Tvp t) LoadTvp(p.Name, t);
                Batch(w, body, vars, inProc: true);
            }, writes: Writes.IsMatch(body));
        else
            SystemProcs.Run(this, server, w, name, ps);   // the procedures written in C#; others: error 2812
        if (nested) return;
        w.ReturnStatus(vars.GetValueOrDefault("@RETURN_VALUE") is { } rv ? (int)(Conv.ToLong(rv) ?? 0) : 0);
        for (int i = 0; i < ps.Count; i++)
            if (ps[i].Output) w.ReturnValue(i, ps[i].Name, ps[i].Type, vars.GetValueOrDefault(ps[i].Name));
        w.Done(Writer.DoneProc, more ? Writer.More : 0);
    }

    static readonly Regex Writes = new(@"\b(INSERT|UPDATE|DELETE|REPLACE|CREATE|DROP|ALTER|EXEC|EXECUTE)\b", I);

    /// <summary>Runs the action as one unit: its own transaction (taking the write lock first when it writes, so
    /// concurrent writers queue instead of failing), or a savepoint inside the client's transaction.</summary>
    public void Atomic(Action action, bool writes = true)
    {
        bool outer = !InTransaction;
        Exec(!outer ? "SAVEPOINT rpc" : writes ? "BEGIN IMMEDIATE" : "BEGIN");
        try { action(); Exec(outer ? "COMMIT" : "RELEASE rpc"); }
        catch
        {
            if (InTransaction) raw.sqlite3_exec(H, outer ? "ROLLBACK" : "ROLLBACK TO rpc; RELEASE rpc");
            throw;
        }
    }

    /// <summary>A table-valued parameter @X becomes TEMP table tvp_X.</summary>
    void LoadTvp(string param, Tvp tvp)
    {
        // A table-valued parameter @X is readable only as TEMP table tvp_X, not under the
        // parameter's own name as in SQL Server. It is dropped and reloaded on each call, and a
        // table type with no columns becomes a single ID INT column.
        var table = "\"tvp_" + param.TrimStart('@') + "\"";
        Exec($"DROP TABLE IF EXISTS temp.{table}");
        if (tvp.Columns.Count == 0) { Exec($"CREATE TEMP TABLE {table} (ID INT)"); return; }
        Exec($"CREATE TEMP TABLE {table} ({string.Join(", ", tvp.Columns.Select(c => $"\"{c.Name}\" {c.Type.SqlName}"))})");
        var insert = $"INSERT INTO temp.{table} VALUES ({string.Join(", ", tvp.Columns.Select(_ => "?"))})";
        foreach (var row in tvp.Rows) Query(insert, row);
    }

    public bool HasUser(byte[] sid) => Query("SELECT 1 FROM sys_users WHERE Sid = ?", sid).Count > 0;

    // ---- BACKUP / RESTORE ----
    void BackupTo(string file)
    {
        if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(file))))
            throw new SqlError(3201, $"Cannot open backup device '{file}'. Operating system error 3(The system cannot find the path specified.).");
        File.Delete(file);
        // The backup file is a SQLite database made by VACUUM INTO, not a SQL Server .bak. The
        // file is set back to journal_mode DELETE, so it stands alone without WAL side files.
        Exec($"VACUUM INTO '{file.Replace("'", "''")}'");
        using var copy = new SqliteConnection(Connection(file, SqliteOpenMode.ReadWrite));
        copy.Open();
        using var cmd = copy.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode = DELETE";
        cmd.ExecuteNonQuery();
    }

    /// <summary>Copies the backup into the live RaltaZo.db with SQLite's backup API: open connections stay valid and see it.</summary>
    void RestoreFrom(string file)
    {
        if (!File.Exists(file))
            throw new SqlError(3201, $"Cannot open backup device '{file}'. Operating system error 2(The system cannot find the file specified.).");
        try
        {
            using var source = new SqliteConnection(Connection(file, SqliteOpenMode.ReadWrite));
            using var target = new SqliteConnection(Connection(server.RaltaZoFile, SqliteOpenMode.ReadWrite));
            source.Open();
            target.Open();
            using (var cmd = source.CreateCommand()) { cmd.CommandText = "PRAGMA quick_check"; cmd.ExecuteScalar(); }
            using (var cmd = target.CreateCommand()) { cmd.CommandText = "PRAGMA busy_timeout = 10000"; cmd.ExecuteNonQuery(); }
            source.BackupDatabase(target);
        }
        catch (SqliteException e)
        {
            throw new SqlError(3013, $"RESTORE DATABASE is terminating abnormally. '{file}': {e.Message}");
        }
        // The restore overwrites RaltaZo.db while other sessions keep their connections open,
        // where SQL Server requires exclusive access. Prepare then re-adds the sys_ tables and
        // reloads the column types.
        server.Prepare(this);
    }
}
