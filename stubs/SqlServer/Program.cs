// Stand-in for SQL Server: a TDS 7.4 endpoint on 127.0.0.1 that runs each RPC as the MariaDB stored procedure
// of the same name, with MariaDB doing the data work. Usage: SqlServer <port> [MariaDB server settings].
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using MySqlConnector;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string mariaDb = args.Length > 1 ? args[1] : "Server=127.0.0.1;Port=3306";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, mariaDb).Run());
}

/// <summary>One client connection, with its own MariaDB connection.</summary>
class TdsSession
{
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly string mariaDb;
    MySqlConnection db;
    string database = "";
    int packetSize = 4096;
    bool inTransaction, resetAck;
    long transactionId;
    byte packetId;
    MemoryStream output = new();

    public TdsSession(TcpClient client, string mariaDb)
    {
        this.client = client;
        this.mariaDb = mariaDb;
        stream = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out byte[] body))
            {
                // On a reset flag the stub only rolls back an open transaction, whereas SQL
                // Server's connection reset also clears the rest of the session state.
                if ((status & 0x08) != 0)
                    Reset();
                switch (type)
                {
                    case 0x12: Prelogin(); break;
                    case 0x10: Login(body); break;
                    case 0x03: Rpc(body); break;
                    case 0x0E: TransactionManager(body); break;
                    case 0x06: Done(0xFD, 0x20, 0, 0); break;
                    // SQL batches (type 1) land here and get an empty DONE without being run,
                    // unlike SQL Server, which executes them.
                    default: Done(0xFD, 0, 0, 0); break;
                }
                Send();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"SQL Server stand-in: connection ended: {e.Message}");
        }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    #region Packets

    bool ReadMessage(out byte type, out byte status, out byte[] body)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = status = 0;
        body = null;
        for (bool first = true; ; first = false)
        {
            if (!ReadExact(header))
                return false;
            if (first)
            {
                type = header[0];
                status = header[1];
            }
            var data = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExact(data))
                return false;
            message.Write(data);
            if ((header[1] & 0x01) != 0)
                break;
        }
        body = message.ToArray();
        return true;
    }

    bool ReadExact(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                return false;
        return true;
    }

    void Send()
    {
        byte[] data = output.ToArray();
        output = new MemoryStream();
        int room = packetSize - 8;
        for (int offset = 0; offset < data.Length || offset == 0; offset += room)
        {
            int length = Math.Min(room, data.Length - offset);
            bool last = offset + length >= data.Length;
            int total = length + 8;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(total >> 8), (byte)total, 0, 0, packetId++, 0 });
            stream.Write(data, offset, length);
            if (last)
                break;
        }
    }

    #endregion

    #region Writing tokens

    void Byte(int b) => output.WriteByte((byte)b);
    void Bytes(byte[] b) => output.Write(b);
    void U16(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    void I32(int v) => Bytes(BitConverter.GetBytes(v));
    void I64(long v) => Bytes(BitConverter.GetBytes(v));
    void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    void Done(int token, int status, int command, long rows)
    {
        Byte(token);
        U16(status);
        U16(command);
        I64(rows);
    }

    void EnvChange(int type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        U16(3 + newValue.Length + oldValue.Length);
        Byte(type);
        Byte(newValue.Length);
        Bytes(newValue);
        Byte(oldValue.Length);
        Bytes(oldValue);
    }

    void EnvChange(int type, string newValue, string oldValue)
    {
        Byte(0xE3);
        U16(3 + 2 * (newValue.Length + oldValue.Length));
        Byte(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    void Error(int number, string message, string procedure)
    {
        message = message.Length > 2000 ? message[..2000] : message;
        Byte(0xAA);
        U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * "MariaDB".Length + 1 + 2 * procedure.Length + 4);
        I32(number);
        Byte(1);
        Byte(16);
        UsVarChar(message);
        BVarChar("MariaDB");
        BVarChar(procedure);
        I32(1);
    }

    /// <summary>The TDS type that carries a .NET value type.</summary>
    static byte Kind(Type type) =>
        type == typeof(int) || type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort) ? (byte)4
        : type == typeof(long) || type == typeof(uint) || type == typeof(ulong) ? (byte)8
        : type == typeof(bool) ? (byte)0x68 : type == typeof(decimal) ? (byte)0x6A
        : type == typeof(double) || type == typeof(float) ? (byte)0x6D
        : type == typeof(DateTime) ? (byte)0x6F : (byte)0xE7;

    void TypeInfo(byte kind, int scale)
    {
        switch (kind)
        {
            case 4: case 8: Byte(0x26); Byte(kind); break;
            case 0x68: Byte(0x68); Byte(1); break;
            // Every decimal column and output is declared with precision 38 whatever its real
            // precision, where SQL Server sends the column's own precision.
            case 0x6A: Byte(0x6A); Byte(17); Byte(38); Byte(scale); break;
            case 0x6D: Byte(0x6D); Byte(8); break;
            case 0x6F: Byte(0x6F); Byte(8); break;
            default: Byte(0xE7); U16(8000); Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
        }
    }

    void Value(byte kind, int scale, object value)
    {
        bool isNull = value == null || value is DBNull;
        if (kind == 0xE7)
        {
            if (isNull) { U16(0xFFFF); return; }
            string text = value is DateTime d ? d.ToString("s") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            // Text longer than 4000 characters is cut off, where SQL Server would return the whole
            // value.
            byte[] bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text[..4000] : text);
            U16(bytes.Length);
            Bytes(bytes);
            return;
        }
        if (isNull) { Byte(0); return; }
        switch (kind)
        {
            case 4: Byte(4); I32(Convert.ToInt32(value)); break;
            case 8: Byte(8); I64(Convert.ToInt64(value)); break;
            case 0x68: Byte(1); Byte(Convert.ToBoolean(value) ? 1 : 0); break;
            case 0x6D: Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); break;
            case 0x6F:
                var date = (DateTime)value;
                Byte(8);
                I32((date.Date - new DateTime(1900, 1, 1)).Days);
                I32((int)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            case 0x6A:
                decimal number = Math.Round((decimal)value, scale);
                var unscaled = new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, scale));
                var bytes16 = new byte[16];
                unscaled.ToByteArray(isUnsigned: true).CopyTo(bytes16, 0);
                Byte(17);
                Byte(number < 0 ? 0 : 1);
                Bytes(bytes16);
                break;
        }
    }

    #endregion

    #region Requests

    void Reset()
    {
        if (inTransaction)
            Execute("ROLLBACK");
        inTransaction = false;
        resetAck = true;
    }

    void Prelogin()
    {
        // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), then the data.
        byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        int offset = data.Length * 5 + 1;
        for (int option = 0; option < data.Length; option++)
        {
            Bytes(new byte[] { (byte)option, (byte)(offset >> 8), (byte)offset, 0, (byte)data[option].Length });
            offset += data[option].Length;
        }
        Byte(0xFF);
        foreach (byte[] d in data)
            Bytes(d);
    }

    void Login(byte[] body)
    {
        string Text(int at) => Encoding.Unicode.GetString(body, BitConverter.ToUInt16(body, at), 2 * BitConverter.ToUInt16(body, at + 2));
        var password = new byte[2 * BitConverter.ToUInt16(body, 46)];
        for (int i = 0; i < password.Length; i++)
        {
            int b = body[BitConverter.ToUInt16(body, 44) + i] ^ 0xA5;
            password[i] = (byte)(((b << 4) & 0xF0) | (b >> 4));
        }
        packetSize = Math.Clamp(BitConverter.ToInt32(body, 8), 512, 32767);
        // When the login names no database the stub picks Vault, where SQL Server would use the
        // login's default database.
        database = Text(68).Length > 0 ? Text(68) : "Vault";
        try
        {
            db = new MySqlConnection($"{mariaDb};User ID={Text(40)};Password={Encoding.Unicode.GetString(password)};Database={database};SslMode=None");
            db.Open();
        }
        catch (MySqlException e)
        {
            Error(18456, $"Login failed for user '{Text(40)}'. {e.Message}", "");
            Done(0xFD, 0x02, 0, 0);
            return;
        }
        const string program = "SQL Server stand-in";
        Byte(0xAD);
        U16(1 + 4 + 1 + 2 * program.Length + 4);
        Byte(1);
        Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(program);
        Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        EnvChange(1, database, "master");
        EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, Array.Empty<byte>());
        EnvChange(4, packetSize.ToString(), "4096");
        Done(0xFD, 0, 0, 0);
    }

    void TransactionManager(byte[] body)
    {
        int at = (int)BitConverter.ToUInt32(body, 0);
        int request = BitConverter.ToUInt16(body, at);
        byte[] descriptor = BitConverter.GetBytes(transactionId);
        if (request == 5)
            Begin();
        else if (request == 7 || request == 8)
        {
            Execute(request == 7 ? "COMMIT" : "ROLLBACK");
            inTransaction = false;
            EnvChange(request == 7 ? 9 : 10, Array.Empty<byte>(), descriptor);
            int flag = at + 2 + 1 + 2 * body[at + 2];
            if (flag < body.Length && body[flag] != 0)
                Begin();
        }
        Done(0xFD, 0, 0, 0);
    }

    void Begin()
    {
        Execute("START TRANSACTION");
        inTransaction = true;
        EnvChange(8, BitConverter.GetBytes(++transactionId), Array.Empty<byte>());
    }

    void Execute(string sql)
    {
        using var command = new MySqlCommand(sql, db);
        command.ExecuteNonQuery();
    }

    /// <summary>Runs the RPC as the MariaDB procedure of the same name: every result set, output values, return status.</summary>
    void Rpc(byte[] body)
    {
        if (resetAck)
        {
            EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
            resetAck = false;
        }
        int at = (int)BitConverter.ToUInt32(body, 0);
        int nameLength = BitConverter.ToUInt16(body, at);
        at += 2;
        string procedure = Encoding.Unicode.GetString(body, at, 2 * nameLength);
        at += 2 * nameLength + 2;
        var command = new MySqlCommand(string.Join(".", procedure.Split('.').Select(part => "`" + part.Trim('[', ']') + "`")), db)
        {
            CommandType = CommandType.StoredProcedure
        };
        var outputs = new List<(int ordinal, string name, byte sentType)>();
        for (int ordinal = 0; at < body.Length && body[at] != 0xFF && body[at] != 0x80; ordinal++)
        {
            string name = Encoding.Unicode.GetString(body, at + 1, 2 * body[at]);
            at += 1 + 2 * body[at];
            bool isOutput = (body[at++] & 0x01) != 0;
            byte sentType = body[at];
            var parameter = new MySqlParameter(name.TrimStart('@'), ReadValue(body, ref at) ?? DBNull.Value);
            if (isOutput)
            {
                parameter.Direction = ParameterDirection.InputOutput;
                outputs.Add((ordinal, name, sentType));
            }
            command.Parameters.Add(parameter);
        }
        long start = output.Length;
        try
        {
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0)
                        ResultSet(reader);
                } while (reader.NextResult());
            }
            Byte(0x79);
            I32(0);
            foreach (var (ordinal, name, sentType) in outputs)
            {
                object value = command.Parameters[name.TrimStart('@')].Value;
                byte kind = value == null || value is DBNull ? (sentType == 0x26 ? (byte)4 : sentType == 0x68 ? (byte)0x68 : (byte)0xE7) : Kind(value.GetType());
                Byte(0xAC);
                U16(ordinal);
                BVarChar(name);
                Byte(0x01);
                I32(0);
                U16(0x0001);
                TypeInfo(kind, 4);
                Value(kind, 4, value);
            }
            Done(0xFE, 0, 0xE0, 0);
        }
        catch (MySqlException e)
        {
            output.SetLength(start);
            // Output written for this RPC is dropped. Every MariaDB failure is then reported as
            // error 50000 at class 16, unlike SQL Server, which sends each error's own number and
            // severity.
            Error(50000, e.Message, procedure);
            Done(0xFE, 0x02, 0xE0, 0);
        }
    }

    void ResultSet(MySqlDataReader reader)
    {
        var schema = reader.GetColumnSchema();
        var kinds = new byte[reader.FieldCount];
        var scales = new int[reader.FieldCount];
        Byte(0x81);
        U16(reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            kinds[i] = Kind(reader.GetFieldType(i));
            scales[i] = Math.Min(schema[i].NumericScale ?? 4, 38);
            I32(0);
            U16(0x0001);
            TypeInfo(kinds[i], scales[i]);
            BVarChar(reader.GetName(i));
        }
        long rows = 0;
        for (; reader.Read(); rows++)
        {
            Byte(0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
                Value(kinds[i], scales[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
        }
        Done(0xFF, 0x10, 0xC1, rows);
    }

    /// <summary>Reads a parameter value of the types SqlClient sends.</summary>
    static object ReadValue(byte[] body, ref int at)
    {
        byte type = body[at++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:
            {
                at++;
                int length = body[at++];
                int start = at;
                at += length;
                if (length == 0)
                    return null;
                if (type == 0x68)
                    return body[start] != 0;
                if (type == 0x6D)
                    return length == 8 ? BitConverter.ToDouble(body, start) : BitConverter.ToSingle(body, start);
                if (type == 0x6F)
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(body, start))
                        .AddTicks(BitConverter.ToUInt32(body, start + 4) * TimeSpan.TicksPerSecond / 300);
                return length == 8 ? BitConverter.ToInt64(body, start) : length == 4 ? BitConverter.ToInt32(body, start)
                    : length == 2 ? BitConverter.ToInt16(body, start) : body[start];
            }
            case 0x6A: case 0x6C:
            {
                int scale = body[at + 2];
                at += 3;
                int length = body[at++];
                int start = at;
                at += length;
                if (length == 0)
                    return null;
                var unscaled = new BigInteger(body.AsSpan(start + 1, length - 1), isUnsigned: true);
                decimal value = (decimal)unscaled / (decimal)Math.Pow(10, scale);
                return body[start] == 1 ? value : -value;
            }
            case 0xE7: case 0xA7: case 0xEF: case 0xAF:
            {
                int maxLength = BitConverter.ToUInt16(body, at);
                at += 7;
                byte[] bytes;
                if (maxLength == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(body, at);
                    at += 8;
                    if (total == ulong.MaxValue)
                        return null;
                    var chunks = new MemoryStream();
                    for (int chunk; (chunk = (int)BitConverter.ToUInt32(body, at)) != 0; at += 4 + chunk)
                        chunks.Write(body, at + 4, chunk);
                    at += 4;
                    bytes = chunks.ToArray();
                }
                else
                {
                    int length = BitConverter.ToUInt16(body, at);
                    at += 2;
                    if (length == 0xFFFF)
                        return null;
                    bytes = body[at..(at + length)];
                    at += length;
                }
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            }
            default:
                // Parameter types SQL Server accepts but this reader does not know end the whole
                // connection through Run's catch, instead of failing only the call.
                throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
    }

    #endregion
}
