// Stand-in for Microsoft SQL Server, which no machine here runs and no registry serves. It listens on
// 127.0.0.1 (port 1433, or the second argument) and speaks the part of TDS 7.4 that System.Data.SqlClient
// and EF6 use: PRELOGIN without TLS, LOGIN7, SQL batches, sp_executesql calls with NVARCHAR parameters
// and transaction requests. The T-SQL is rewritten only as far as those statements need and run by
// SQLite: each database is the file <name>.db in the data folder named by the first argument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

static class Program
{
    static string dataDir;

    static void Main(string[] args)
    {
        dataDir = Directory.CreateDirectory(args[0]).FullName;
        if (!File.Exists(DbPath("master")))
            File.WriteAllBytes(DbPath("master"), new byte[0]);
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on " + listener.LocalEndpoint + ", data in " + dataDir);
        while (true)
        {
            NetworkStream stream = listener.AcceptTcpClient().GetStream();
            new Thread(() => new Session(stream).Run()) { IsBackground = true }.Start();
        }
    }

    public static string DbPath(string name) => Path.Combine(dataDir, name + ".db");

    public static string[] Databases() =>
        Directory.GetFiles(dataDir, "*.db").Select(Path.GetFileNameWithoutExtension).ToArray();
}

class Session
{
    const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    readonly Stream stream;
    SqliteConnection db;
    SqliteTransaction tx;
    long txId;
    byte packetId;

    public Session(Stream stream)
    {
        this.stream = stream;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                (byte type, byte[] data) = Read();
                var w = new TokenWriter();
                if (type == 0x12)
                    w.Write(PreLogin);
                else if (type == 0x10 && !Login(data, w))
                {
                    Send(w.ToArray());
                    return;
                }
                else if (type == 0x01)
                    Execute(Encoding.Unicode.GetString(data, Headers(data), data.Length - Headers(data)), new (string, string)[0], w, false);
                else if (type == 0x03)
                    Rpc(data, w);
                else if (type == 0x0E)
                    Transaction(data, w);
                else if (type == 0x06)
                    w.Done(0xFD, 0x20, 0);
                Send(w.ToArray());
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
        finally
        {
            tx?.Dispose();
            db?.Dispose();
            stream.Dispose();
        }
    }

    // A message is one or more packets: an 8-byte header (type, status, big-endian length, ...),
    // the last one marked end-of-message in the status.
    (byte, byte[]) Read()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var part = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(part);
            body.Write(part);
        } while ((header[1] & 1) == 0);
        return (header[0], body.ToArray());
    }

    void Send(byte[] data)
    {
        const int max = 4096 - 8;
        int offset = 0;
        do
        {
            int n = Math.Min(max, data.Length - offset);
            bool last = offset + n == data.Length;
            stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, ++packetId, 0 });
            stream.Write(data, offset, n);
            offset += n;
        } while (offset < data.Length);
    }

    // VERSION 13.0, ENCRYPTION not supported, no instance, no MARS.
    static readonly byte[] PreLogin =
    {
        0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
        13, 0, 0, 0, 0, 0, 2, 0, 0
    };

    /// <summary>
    /// The stub reads only the database name from LOGIN7, at the offset and length stored at bytes
    /// 68 and 70. It ignores the user name and password, whereas SQL Server authenticates the login
    /// before opening the database.
    /// </summary>
    bool Login(byte[] d, TokenWriter w)
    {
        string name = Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, 68), BitConverter.ToUInt16(d, 70) * 2);
        if (name == "")
            name = "master";
        if (!File.Exists(Program.DbPath(name)))
        {
            w.Error(4060, 11, "Cannot open database \"" + name + "\" requested by the login. The login failed.");
            w.Done(0xFD, 0x02, 0);
            return false;
        }
        db = new SqliteConnection("Data Source=" + Program.DbPath(name));
        db.Open();
        // In this stub, db_id gives the database's position in the data folder's file listing plus
        // one, or null if the file is missing. It does not give an id fixed when the database was
        // created, as SQL Server does.
        db.CreateFunction("db_id", (string n) => File.Exists(Program.DbPath(n)) ? Array.IndexOf(Program.Databases(), n) + 1L : (long?)null);
        // The stub's serverproperty knows only EngineEdition and returns null for every other
        // property name, unlike SQL Server, which answers many properties.
        db.CreateFunction("serverproperty", (string p) => p.Equals("EngineEdition", StringComparison.OrdinalIgnoreCase) ? 3L : (long?)null);
        db.CreateFunction("databases", () => JsonSerializer.Serialize(Program.Databases()));
        w.EnvChange(1, name, "master");
        w.EnvChange(7, TokenWriter.Collation, new byte[0]);
        w.Token(0xAD, t =>
        {
            t.Write((byte)1);
            t.Write(new byte[] { 0x74, 0, 0, 4 });
            t.BVarChar("Microsoft SQL Server");
            t.Write(new byte[] { 13, 0, 0, 0 });
        });
        // The stub reports the client's requested packet size, read from LOGIN7 byte 8, as the new
        // size. Send still splits every reply at 4096 bytes, whereas SQL Server sends packets of
        // the size it reports.
        w.EnvChange(4, BitConverter.ToInt32(d, 8).ToString(), "4096");
        w.Done(0xFD, 0, 0);
        return true;
    }

    // Requests after the login start with ALL_HEADERS, whose first 4 bytes give its whole length.
    static int Headers(byte[] d) => BitConverter.ToInt32(d, 0);

    // sp_executesql: the statement, the declarations, then the named values, all NVARCHAR.
    void Rpc(byte[] d, TokenWriter w)
    {
        int p = Headers(d);
        int nameLength = BitConverter.ToUInt16(d, p);
        p += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
        var values = new List<(string, string)>();
        while (p < d.Length)
        {
            string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
            p += 1 + d[p] * 2;
            // Any parameter type other than NVARCHAR (0xE7) throws here, and Run then ends the
            // whole connection, whereas SQL Server accepts every parameter type.
            if (d[p + 1] != 0xE7)
                throw new NotSupportedException("parameter type 0x" + d[p + 1].ToString("X2"));
            int length = BitConverter.ToUInt16(d, p + 9);
            p += 11;
            values.Add((name, length == 0xFFFF ? null : Encoding.Unicode.GetString(d, p, length)));
            p += length == 0xFFFF ? 0 : length;
        }
        // The stub ignores the procedure name and treats every RPC as sp_executesql. It takes the
        // first value as the statement, skips the declaration list, and binds the rest by name.
        Execute(values[0].Item2, values.Skip(2), w, true);
    }

    void Transaction(byte[] d, TokenWriter w)
    {
        int request = BitConverter.ToUInt16(d, Headers(d));
        if (request == 5)
        {
            tx = db.BeginTransaction();
            w.EnvChange(8, BitConverter.GetBytes(++txId), new byte[0]);
        }
        else
        {
            if (request == 7)
                tx.Commit();
            else
                tx.Rollback();
            tx.Dispose();
            tx = null;
            w.EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], BitConverter.GetBytes(txId));
        }
        w.Done(0xFD, 0, 0);
    }

    void Execute(string sql, IEnumerable<(string, string)> parameters, TokenWriter w, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            sql = Statement(sql);
            int count = 0;
            if (sql.Trim() != "")
            {
                using (SqliteCommand cmd = Command(sql))
                {
                    foreach ((string name, string value) in parameters)
                        cmd.Parameters.AddWithValue(name, (object)value ?? DBNull.Value);
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                            if (reader.FieldCount > 0)
                                w.Done(done, 0x11, w.Rows(reader));
                        while (reader.NextResult());
                        count = reader.RecordsAffected;
                    }
                }
            }
            if (!rpc)
                w.Done(0xFD, (ushort)(count >= 0 ? 0x10 : 0), Math.Max(count, 0));
            else
            {
                if (count >= 0)
                    w.Done(0xFF, 0x11, count);
                w.Write((byte)0x79);
                w.Write(0);
                w.Done(0xFE, 0, 0);
            }
        }
        catch (Exception e)
        {
            // The stub maps SQLite's constraint error (code 19) to 2627 and every other failure to
            // 50000, unlike SQL Server's specific error numbers and states.
            w.Error(e is SqliteException s && s.SqliteErrorCode == 19 ? 2627 : 50000, 16, e.Message);
            w.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0);
        }
    }

    SqliteCommand Command(string sql)
    {
        SqliteCommand cmd = db.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = Translate(sql);
        return cmd;
    }

    // The T-SQL control statements: IF ... [ELSE ...], EXECUTE sp_executesql N'...', CREATE DATABASE
    // (makes the file) and ALTER DATABASE (nothing to change in SQLite).
    string Statement(string sql)
    {
        Match m = Regex.Match(sql, @"^\s*IF\s+(.+?)\s+((?:SELECT|EXEC\w*)\b.*?)(?:\s+ELSE\s+(.*))?$", Opts);
        if (m.Success)
        {
            using (SqliteCommand cmd = Command("SELECT CASE WHEN " + m.Groups[1].Value + " THEN 1 ELSE 0 END"))
                sql = (long)cmd.ExecuteScalar() == 1 ? m.Groups[2].Value : m.Groups[3].Value;
        }
        m = Regex.Match(sql, @"^\s*EXEC\w*\s+sp_executesql\s+N'((?:[^']|'')*)'\s*$", Opts);
        if (m.Success)
            sql = m.Groups[1].Value.Replace("''", "'");
        m = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+\[?(\w+)", Opts);
        if (m.Success)
            File.WriteAllBytes(Program.DbPath(m.Groups[1].Value), new byte[0]);
        // ALTER DATABASE is accepted and does nothing here, whereas SQL Server would apply the
        // change.
        return m.Success || Regex.IsMatch(sql, @"^\s*ALTER\s+DATABASE\b", Opts) ? "" : sql;
    }

    // T-SQL to SQLite, outside string literals: types, [dbo]., [names], 0x literals, TRUNCATE, INSERT
    // without INTO, the catalog views, + beside a string; N'...' loses its N; TOP (n) becomes LIMIT n.
    static string Translate(string sql)
    {
        string[] parts = Regex.Split(sql, @"((?<!\w)N?'(?:[^']|'')*')");
        for (int i = 0; i < parts.Length; i += 2)
        {
            string p = Regex.Replace(parts[i], @"\[(\w+)\]\((max|\d+)\)", "$1", Opts);
            p = Regex.Replace(p, @"\[dbo\]\.", "", Opts);
            p = Regex.Replace(p, @"\[([^\]]*)\]", "\"$1\"");
            p = Regex.Replace(p, @"\b0x([0-9A-F]*)", "X'$1'", Opts);
            p = Regex.Replace(p, @"\bTRUNCATE\s+TABLE\b", "DELETE FROM", Opts);
            p = Regex.Replace(p, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", Opts);
            p = Regex.Replace(p, @"\bINFORMATION_SCHEMA\.TABLES\b",
                "(SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", Opts);
            p = Regex.Replace(p, @"\bsys\.databases\b", "(SELECT value AS name FROM json_each(databases()))", Opts);
            if (i > 0)
                p = Regex.Replace(p, @"^\s*\+", " ||");
            if (i < parts.Length - 1)
                p = Regex.Replace(p, @"\+\s*$", "|| ");
            parts[i] = p;
            if (i < parts.Length - 1)
                parts[i + 1] = parts[i + 1].TrimStart('N');
        }
        sql = string.Concat(parts);
        Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\((\d+)\)", Opts);
        return top.Success ? "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value : sql;
    }
}

class TokenWriter : BinaryWriter
{
    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public TokenWriter() : base(new MemoryStream())
    {
    }

    public byte[] ToArray() => ((MemoryStream)OutStream).ToArray();

    public void BVarChar(string s)
    {
        Write((byte)s.Length);
        Write(Encoding.Unicode.GetBytes(s));
    }

    public void Token(byte token, Action<TokenWriter> body)
    {
        var t = new TokenWriter();
        body(t);
        Write(token);
        Write((ushort)t.ToArray().Length);
        Write(t.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Token(0xE3, t => { t.Write(type); t.BVarChar(newValue); t.BVarChar(oldValue); });

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Token(0xE3, t =>
        {
            t.Write(type);
            t.Write((byte)newValue.Length);
            t.Write(newValue);
            t.Write((byte)oldValue.Length);
            t.Write(oldValue);
        });

    public void Error(int number, byte severity, string message) =>
        Token(0xAA, t =>
        {
            t.Write(number);
            t.Write((byte)1);
            t.Write(severity);
            t.Write((ushort)message.Length);
            t.Write(Encoding.Unicode.GetBytes(message));
            t.BVarChar("");
            t.BVarChar("");
            t.Write(1);
        });

    public void Done(byte token, ushort status, long count)
    {
        Write(token);
        Write(status);
        Write((ushort)0);
        Write(count);
    }

    // COLMETADATA and ROW tokens for one result set. A column holding blobs is varbinary(max), one
    // holding only integers is int, any other nvarchar.
    public int Rows(SqliteDataReader r)
    {
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            r.GetValues(row);
            rows.Add(row);
        }
        var kinds = new byte[r.FieldCount];
        Write((byte)0x81);
        Write((ushort)r.FieldCount);
        for (int i = 0; i < kinds.Length; i++)
        {
            object[] values = rows.Select(row => row[i]).Where(v => v != DBNull.Value).ToArray();
            // Column types come from the returned values, not from declared column types as in SQL
            // Server. A column that is all null, or any column of an empty result, is reported as
            // nvarchar.
            kinds[i] = values.Any(v => v is byte[]) ? (byte)0xA5 : values.Any() && values.All(v => v is long) ? (byte)0x26 : (byte)0xE7;
            Write(0);
            Write((ushort)1);
            Write(kinds[i]);
            if (kinds[i] == 0x26)
                Write((byte)4);
            else if (kinds[i] == 0xA5)
                Write((ushort)0xFFFF);
            else
            {
                Write((ushort)8000);
                Write(Collation);
            }
            BVarChar(r.GetName(i));
        }
        foreach (object[] row in rows)
        {
            Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++)
                Value(kinds[i], row[i]);
        }
        return rows.Count;
    }

    void Value(byte kind, object v)
    {
        bool isNull = v == DBNull.Value;
        if (kind == 0x26)
        {
            Write((byte)(isNull ? 0 : 4));
            if (!isNull)
                Write((int)(long)v);
        }
        else if (kind == 0xA5)
        {
            Write(isNull ? ulong.MaxValue : (ulong)((byte[])v).Length);
            if (!isNull && ((byte[])v).Length > 0)
            {
                Write(((byte[])v).Length);
                Write((byte[])v);
            }
            if (!isNull)
                Write(0);
        }
        else if (isNull)
            Write((ushort)0xFFFF);
        else
        {
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            Write((ushort)text.Length);
            Write(text);
        }
    }
}
