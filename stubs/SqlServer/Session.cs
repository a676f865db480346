// Stand-in for Microsoft SQL Server (TDS on loopback, data in SQLite), used to run RaltaZo Server where
// SQL Server can't be had. This file: one client connection - PRELOGIN, LOGIN7, then SQL batches, RPCs,
// transaction-manager requests and attentions, each answered with one token stream.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

sealed class Session(TcpClient client, Server server)
{
    static long lastTransaction;
    readonly Packets io = new(client.GetStream());
    Db? db;            // this connection's SQLite connection to RaltaZo.db (also for sessions in master)
    long transaction;  // descriptor of the open transaction, 0 when none

    public void Run()
    {
        try
        {
            while (io.Read() is { } m)
            {
                var w = new Writer();
                bool keep = Handle(m.Type, m.Status, m.Data, w);
                io.Send(w.ToArray());
                if (!keep) break;
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { db?.Dispose(); client.Close(); }
    }

    bool Handle(byte type, byte status, byte[] data, Writer w)
    {
        if (type == 18) { Prelogin(w); return true; }
        if (type == 16) return Login(data, w);
        if (db == null) { w.Error(new SqlError(50000, "Login first.", 20)); return false; }
        // A pooled-connection reset here only rolls back an open transaction. SQL Server's reset
        // also clears other session state, such as SET options and temp tables.
        if ((status & 0x08) != 0 && db.InTransaction) { db.Exec("ROLLBACK"); transaction = 0; }   // pooled connection reset
        var r = new Reader(data);
        byte done = type == 3 ? Writer.DoneProc : Writer.DoneToken;
        try
        {
            switch (type)
            {
                case 1:
                    r.SkipAllHeaders();
                    db.Batch(w, r.Rest(), new(StringComparer.OrdinalIgnoreCase), inProc: false);
                    w.Done(Writer.DoneToken, 0);
                    break;
                case 3:
                    r.SkipAllHeaders();
                    Rpc(r, w);
                    break;
                case 14:
                    r.SkipAllHeaders();
                    Transaction(r, w);
                    w.Done(Writer.DoneToken, 0);
                    break;
                case 6:
                    // An attention is only acknowledged. Each message is handled to completion
                    // before the next one is read, so no running request is ever cancelled, unlike
                    // in SQL Server.
                    w.Done(Writer.DoneToken, Writer.Attn);
                    break;
                default:
                    throw new SqlError(50000, $"The stand-in does not take TDS messages of type {type}.");
            }
        }
        catch (Exception e)
        {
            w.Error(e as SqlError ?? new SqlError(50000, e.Message));
            w.Done(done, Writer.Failed);
        }
        return true;
    }

    static void Prelogin(Writer w)
    {
        // options VERSION, ENCRYPTION (2 = ENCRYPT_NOT_SUP: no TLS), INSTOPT, MARS; then their data
        int offset = 4 * 5 + 1;
        foreach (var (token, length) in new (byte, int)[] { (0, 6), (1, 1), (2, 1), (4, 1) })
        {
            w.Byte(token); w.Byte((byte)(offset >> 8)); w.Byte((byte)offset); w.Byte(0); w.Byte((byte)length);
            offset += length;
        }
        w.Byte(0xFF);
        w.Bytes([15, 0, 0x07, 0xD0, 0, 0, /*encryption*/ 2, /*instopt*/ 0, /*mars*/ 0]);
    }

    bool Login(byte[] d, Writer w)
    {
        int U16(int at) => BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at));
        string Str(int at) => Encoding.Unicode.GetString(d, U16(at), 2 * U16(at + 2));
        var user = Str(40);
        var pw = d.AsSpan(U16(44), 2 * U16(46)).ToArray();
        for (int i = 0; i < pw.Length; i++) { pw[i] ^= 0xA5; pw[i] = (byte)(pw[i] >> 4 | pw[i] << 4); }
        var requested = Str(68);
        string database;
        try
        {
            var login = server.FindLogin(user);
            if (login == null || login.Password != Encoding.Unicode.GetString(pw))
                throw new SqlError(18456, $"Login failed for user '{user}'.", 14);
            var name = requested.Length > 0 ? requested : login.DefaultDb;
            database = Server.DatabaseName(name)
                ?? throw new SqlError(4060, $"Cannot open database \"{name}\" requested by the login. The login failed.", 11);
            // Sessions that log in to master also get a connection to RaltaZo.db, so they see
            // RaltaZo's tables. Only logins that are not sysadmin and want RaltaZo must have a
            // user in sys_users.
            db = new Db(server, server.RaltaZoFile, login.Name);
            if (database == "RaltaZo" && !login.SysAdmin && !db.HasUser(login.Sid))
                throw new SqlError(916, $"The server principal \"{login.Name}\" is not able to access the database \"RaltaZo\" under the current security context.", 14);
        }
        catch (SqlError e)
        {
            w.Error(e);
            w.Done(Writer.DoneToken, Writer.Failed);
            db?.Dispose();
            db = null;
            return false;
        }
        int size = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        io.Size = Math.Clamp(size == 0 ? 4096 : size, 512, 32767);
        w.EnvString(1, database, "master");
        w.EnvBytes(7, TypeInfo.Collation, []);
        w.EnvString(2, "us_english", "");
        w.LoginAck();
        w.EnvString(4, io.Size.ToString(), "4096");
        w.Done(Writer.DoneToken, 0);
        return true;
    }

    void Rpc(Reader r, Writer w)
    {
        while (!r.End)
        {
            int n = r.UShort();
            var name = n != 0xFFFF ? r.Chars(n) : r.UShort() == 10 ? "sp_executesql" : "sp_unsupported";
            r.UShort();   // option flags
            var ps = new List<RpcParam>();
            while (!r.End && r.Peek() is not (0x80 or 0xFF or 0xFE))
            {
                var pname = r.BVarChar();
                bool output = (r.Byte() & 0x01) != 0;
                var t = r.TypeInfo();
                ps.Add(new RpcParam(pname, output, t, t.Type == 0xF3 ? r.TvpValue() : r.Value(t)));
            }
            if (!r.End) r.Byte();   // separator of batched RPCs
            db!.Rpc(w, name, ps, more: !r.End);
        }
    }

    void Transaction(Reader r, Writer w)
    {
        byte[] Descriptor() => BitConverter.GetBytes(transaction);
        void Begin()
        {
            // BEGIN IMMEDIATE takes SQLite's database-wide write lock at the start of the
            // transaction. Another session's write then waits up to the 10-second busy timeout and
            // fails with error 1222, while SQL Server locks only the rows and pages it touches.
            db!.Exec("BEGIN IMMEDIATE");
            transaction = Interlocked.Increment(ref lastTransaction);
            w.EnvBytes(8, Descriptor(), []);
        }
        int request = r.UShort();
        switch (request)
        {
            case 5:   // TM_BEGIN_XACT: isolation level, name
                r.Byte(); r.BVarChar();
                Begin();
                break;
            case 7:   // TM_COMMIT_XACT: name, flags (1 = begin a new one)
            case 8:   // TM_ROLLBACK_XACT
            {
                bool commit = request == 7;
                var name = r.BVarChar();
                bool again = (r.Byte() & 1) != 0;
                if (!commit && name.Length > 0) { db!.Exec($"ROLLBACK TO \"{name}\""); break; }
                if (commit) db!.Exec("COMMIT");
                else if (db!.InTransaction) db.Exec("ROLLBACK");
                w.EnvBytes((byte)(commit ? 9 : 10), [], Descriptor());
                transaction = 0;
                if (again) Begin();
                break;
            }
            case 9:   // TM_SAVE_XACT: name
                db!.Exec($"SAVEPOINT \"{r.BVarChar()}\"");
                break;
            default:
                throw new SqlError(50000, "The stand-in supports only local transactions (begin, commit, rollback, save).");
        }
    }
}
