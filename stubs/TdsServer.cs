// Stand-in for SQL Server, for tries and tests only: it speaks the part of the TDS protocol that
// System.Data.SqlClient uses (no TLS) and runs the SQL on one in-memory SQLite database.
// CREATE PROCEDURE keeps the procedure's body; an RPC call runs that body with its parameters bound.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs;

public class TdsServer
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly Regex CreateProcedure = new(@"^(?:\s*--[^\n]*\n)*\s*CREATE\s+PROC(?:EDURE)?\s+\[?(\w+)\]?.*?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex DatePart = new(@"\b(DATEADD|DATEDIFF)\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);
    readonly SqliteConnection db = new("Data Source=:memory:");
    readonly Dictionary<string, string> procedures = new(StringComparer.OrdinalIgnoreCase);
    readonly TcpListener listener;

    public TdsServer(int port)
    {
        db.Open();
        db.CreateFunction("GETDATE", () => DateTime.Now, isDeterministic: false);
        // Any date part other than MONTH counts days in this stub, unlike SQL Server, which also
        // honours parts such as YEAR or HOUR.
        db.CreateFunction("DATEADD", (string part, int n, DateTime date) => IsMonth(part) ? date.AddMonths(n) : date.AddDays(n));
        db.CreateFunction("DATEDIFF", (string part, DateTime start, DateTime end) =>
            IsMonth(part) ? (end.Year - start.Year) * 12 + end.Month - start.Month : (end.Date - start.Date).Days);
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    static bool IsMonth(string part) => part.Equals("MONTH", StringComparison.OrdinalIgnoreCase);

    /// <summary>Runs a script's batches (separated by GO lines); throws on the first error.</summary>
    public void Load(string path)
    {
        foreach (var batch in Regex.Split(File.ReadAllText(path), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (batch.Trim().Length > 0)
                Run(batch, new List<SqliteParameter>());
    }

    public void Start()
    {
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
                _ = Serve(await listener.AcceptTcpClientAsync());
        });
    }

    async Task Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var (type, data) = await Receive(stream);
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply);
                    try
                    {
                        if (type == 0x12) // PRELOGIN: VERSION 15.0, ENCRYPTION 2 (not supported)
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
                        else if (type == 0x10) // LOGIN7
                            Login(w);
                        else if (type == 0x01) // SQL batch
                            Run(Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0)), new List<SqliteParameter>(), w);
                        else if (type == 0x03) // RPC
                            Call(data, w);
                        else
                            Done(w, 0, 0);
                    }
                    catch (Exception e) when (e is SqliteException or KeyNotFoundException or NotSupportedException)
                    {
                        reply.SetLength(0);
                        Error(w, e.Message);
                    }
                    await Send(stream, reply.ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
        }
    }

    static async Task<(byte, byte[])> Receive(Stream stream)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            await stream.ReadExactlyAsync(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            await stream.ReadExactlyAsync(body);
            message.Write(body);
            if ((header[1] & 1) == 1)
                return (header[0], message.ToArray());
        }
    }

    static async Task Send(Stream stream, byte[] reply)
    {
        const int size = 4096 - 8;
        for (int offset = 0, id = 1; ; offset += size, id++)
        {
            var length = Math.Min(size, reply.Length - offset);
            var last = offset + length >= reply.Length;
            await stream.WriteAsync(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id, 0 });
            await stream.WriteAsync(reply.AsMemory(offset, length));
            if (last)
                break;
        }
    }

    /// <summary>
    /// Any user and password are accepted here, unlike SQL Server, which checks them and refuses a
    /// bad login.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        w.Write((byte)0xE3); // ENVCHANGE: SQL collation
        w.Write((ushort)8);
        w.Write((byte)7);
        w.Write((byte)5);
        w.Write(Collation);
        w.Write((byte)0);
        var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
        w.Write((byte)0xAD); // LOGINACK: TDS 7.4
        w.Write((ushort)(10 + name.Length));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(name.Length / 2) });
        w.Write(name);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        Done(w, 0, 0);
    }

    void Call(byte[] data, BinaryWriter w)
    {
        var pos = BitConverter.ToInt32(data, 0);
        var nameLength = BitConverter.ToUInt16(data, pos) * 2;
        if (nameLength == 0xFFFF * 2)
            throw new NotSupportedException("RPC by procedure id is not supported");
        var name = Encoding.Unicode.GetString(data, pos + 2, nameLength);
        pos += 2 + nameLength + 2;
        var parameters = new List<SqliteParameter>();
        while (pos < data.Length)
        {
            var parameter = Encoding.Unicode.GetString(data, pos + 1, data[pos] * 2);
            pos += 1 + data[pos] * 2 + 1;
            object value;
            // Only INTN and BIGVARCHAR parameters are read, unlike SQL Server, which also takes
            // NVARCHAR, DATETIME and other types.
            if (data[pos] == 0x26) // INTN
            {
                var length = data[pos + 2];
                value = length == 0 ? DBNull.Value : length == 4 ? BitConverter.ToInt32(data, pos + 3) : BitConverter.ToInt64(data, pos + 3);
                pos += 3 + length;
            }
            else if (data[pos] == 0xA7) // BIGVARCHAR
            {
                var length = BitConverter.ToUInt16(data, pos + 8);
                value = length == 0xFFFF ? DBNull.Value : Encoding.Latin1.GetString(data, pos + 10, length);
                pos += 10 + (length == 0xFFFF ? 0 : length);
            }
            else
                throw new NotSupportedException($"parameter type 0x{data[pos]:X2} is not supported");
            parameters.Add(new SqliteParameter(parameter, value));
        }
        if (!procedures.TryGetValue(name, out var body))
            throw new KeyNotFoundException($"Could not find stored procedure '{name}'.");
        Run(body, parameters, w);
    }

    void Run(string sql, List<SqliteParameter> parameters, BinaryWriter? w = null)
    {
        // One shared SQLite connection under this lock runs every client's batches one at a time,
        // unlike SQL Server, which runs sessions side by side.
        lock (db)
        {
            var procedure = CreateProcedure.Match(sql);
            if (procedure.Success)
            {
                procedures[procedure.Groups[1].Value] = procedure.Groups[2].Value;
                if (w != null)
                    Done(w, 0, 0);
                return;
            }
            using var command = db.CreateCommand();
            command.CommandText = DatePart.Replace(sql, "$1('$2',");
            command.Parameters.AddRange(parameters);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0 && w != null)
                    Rows(w, reader);
            } while (reader.NextResult());
            if (w != null)
                Done(w, 0x10, Math.Max(reader.RecordsAffected, 0));
        }
    }

    static void Rows(BinaryWriter w, SqliteDataReader reader)
    {
        w.Write((byte)0x81); // COLMETADATA, every column NVARCHAR(4000)
        w.Write((ushort)reader.FieldCount);
        for (var i = 0; i < reader.FieldCount; i++)
        {
            w.Write(new byte[] { 0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F });
            w.Write(Collation);
            w.Write((byte)reader.GetName(i).Length);
            w.Write(Encoding.Unicode.GetBytes(reader.GetName(i)));
        }
        long count = 0;
        for (; reader.Read(); count++)
        {
            w.Write((byte)0xD1); // ROW
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // Each value goes out as invariant-culture text, so a client reads every column as
                // a string, unlike SQL Server, which sends each column in its own type.
                var value = reader.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)!);
                w.Write((ushort)(value?.Length ?? 0xFFFF));
                if (value != null)
                    w.Write(value);
            }
        }
        Done(w, 0x11, count);
    }

    static void Done(BinaryWriter w, ushort status, long count)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(count);
    }

    static void Error(BinaryWriter w, string message)
    {
        var text = Encoding.Unicode.GetBytes(message);
        w.Write((byte)0xAA); // ERROR, class 16
        w.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
        // Every error gets number 50000, class 16 and state 1, unlike SQL Server, which sends the
        // actual error's number.
        w.Write(50000);
        w.Write(new byte[] { 1, 16 });
        w.Write((ushort)(text.Length / 2));
        w.Write(text);
        w.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
        Done(w, 0x02, 0);
    }
}
