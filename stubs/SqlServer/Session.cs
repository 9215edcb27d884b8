// One client connection of the SQL Server stand-in: reads TDS messages and answers them.
using System.Data;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

public class Session
{
    private readonly TcpClient _client;
    private readonly NetworkStream _stream;
    private readonly Settings _settings;
    private readonly Storage _storage;
    private int _packetSize = 4096;
    private BulkInsert _bulk;

    public Session(TcpClient client, Settings settings, Storage storage)
    {
        _client = client;
        _stream = client.GetStream();
        _settings = settings;
        _storage = storage;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, payload) = ReadMessage();
                if (payload == null) break;
                var answer = new TdsWriter();
                switch (type)
                {
                    case 0x12: PreLogin(answer); break;
                    case 0x10:
                        if (!Login(payload, answer)) { answer.Send(_stream, _packetSize); return; }
                        break;
                    case 0x01: Batch(payload, answer); break;
                    case 0x03: Rpc(payload, answer); break;
                    case 0x07: BulkLoad(payload, answer); break;
                    // Message types with no case here, such as an attention or a transaction
                    // manager request, get a bare final DONE and nothing else happens. SQL Server
                    // acknowledges an attention with the attention flag set in DONE and answers a
                    // transaction request with a transaction ENVCHANGE.
                    default: answer.Done(0xFD, TdsWriter.DoneFinal, 0); break;
                }
                answer.Send(_stream, _packetSize);
            }
        }
        catch (IOException)
        {
        }
        finally
        {
            _client.Close();
        }
    }

    private (byte, byte[]) ReadMessage()
    {
        var message = new MemoryStream();
        byte type = 0;
        while (true)
        {
            var header = ReadExactly(8);
            if (header == null) return (0, null);
            type = header[0];
            var length = header[2] << 8 | header[3];
            var body = ReadExactly(length - 8);
            if (body == null) return (0, null);
            message.Write(body, 0, body.Length);
            if ((header[1] & 1) != 0) return (type, message.ToArray());
        }
    }

    private byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        for (var read = 0; read < count;)
        {
            var n = _stream.Read(buffer, read, count - read);
            if (n == 0) return null;
            read += n;
        }
        return buffer;
    }

    /// <summary>
    /// Version 16, and no encryption: the login and all that follows go in the clear.
    /// </summary>
    private static void PreLogin(TdsWriter answer)
    {
        var options = new (byte Token, byte[] Data)[]
        {
            (0x00, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0 }),
            (0x03, new byte[0]),
            (0x04, new byte[] { 0 })
        };
        var offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            answer.Byte(token);
            answer.Byte((byte)(offset >> 8));
            answer.Byte((byte)offset);
            answer.Byte((byte)(data.Length >> 8));
            answer.Byte((byte)data.Length);
            offset += data.Length;
        }
        answer.Byte(0xFF);
        foreach (var (_, data) in options) answer.Bytes(data);
    }

    /// <summary>
    /// Checks the SQL login of LOGIN7 against the settings.
    /// </summary>
    private bool Login(byte[] payload, TdsWriter answer)
    {
        var packetSize = BitConverter.ToInt32(payload, 8);
        string Field(int at) => Encoding.Unicode.GetString(payload, BitConverter.ToUInt16(payload, at), BitConverter.ToUInt16(payload, at + 2) * 2);
        var user = Field(40);
        var passwordAt = BitConverter.ToUInt16(payload, 44);
        var passwordBytes = payload.Skip(passwordAt).Take(BitConverter.ToUInt16(payload, 46) * 2)
            .Select(b => (byte)((b ^ 0xA5) << 4 & 0xF0 | (b ^ 0xA5) >> 4)).ToArray();
        var password = Encoding.Unicode.GetString(passwordBytes);
        if (user != _settings.Login || password != _settings.Password)
        {
            answer.Error(18456, "Login failed for user '" + user + "'.", _settings.ServerName, 14);
            answer.Done(0xFD, TdsWriter.DoneError, 0);
            return false;
        }
        if (packetSize >= 512 && packetSize <= 32767) _packetSize = packetSize;
        // The database named in LOGIN7 is never read. The session always reports the configured
        // database, whereas SQL Server switches to the database named or fails the login.
        answer.EnvChange(1, _settings.Database, "master");
        answer.EnvChangeCollation();
        answer.EnvChange(2, "us_english", "");
        answer.EnvChange(4, _packetSize.ToString(), "4096");
        answer.LoginAck(_settings.ServerName);
        answer.Done(0xFD, TdsWriter.DoneFinal, 0);
        return true;
    }

    private void Batch(byte[] payload, TdsWriter answer)
    {
        var reader = new TdsReader(payload);
        reader.SkipAllHeaders();
        var sql = Encoding.Unicode.GetString(payload, reader.Position, payload.Length - reader.Position);
        try
        {
            if (BulkInsert.TryStart(sql, _storage, answer, out var bulk))
            {
                _bulk = bulk;
                return;
            }
            var (tables, affected) = _storage.Execute(sql, new List<TdsParameter>());
            foreach (var table in tables)
            {
                answer.Table(table);
                answer.Done(0xFD, TdsWriter.DoneMore | TdsWriter.DoneCount, table.Rows.Count);
            }
            answer.Done(0xFD, TdsWriter.DoneCount, affected);
        }
        catch (Exception ex)
        {
            Fail(answer, 0xFD, ex);
        }
    }

    private void BulkLoad(byte[] payload, TdsWriter answer)
    {
        try
        {
            var rows = _bulk.Load(new TdsReader(payload));
            answer.Done(0xFD, TdsWriter.DoneCount, rows);
        }
        catch (Exception ex)
        {
            Fail(answer, 0xFD, ex);
        }
        _bulk = null;
    }

    /// <summary>
    /// Procedure id 10 is the only one known. Any other id becomes "?", which then fails as an
    /// unknown procedure, whereas SQL Server accepts all of its numbered system procedures.
    /// </summary>
    private static readonly Dictionary<int, string> ProcIds = new() { [10] = "sp_executesql" };

    private void Rpc(byte[] payload, TdsWriter answer)
    {
        var reader = new TdsReader(payload);
        reader.SkipAllHeaders();
        while (!reader.AtEnd)
        {
            var nameLength = reader.UShort();
            var name = nameLength == 0xFFFF ? ProcIds.GetValueOrDefault(reader.UShort(), "?") : reader.Unicode(nameLength);
            // The option flags of the call are read and ignored.
            reader.UShort();
            var parameters = new List<TdsParameter>();
            while (!reader.AtEnd && reader.Peek() != 0xFF && reader.Peek() != 0x80)
            {
                var p = new TdsParameter { Name = reader.BVarChar() };
                p.Output = (reader.Byte() & 1) != 0;
                reader.TypeInfo(p);
                p.Value = reader.Value(p);
                parameters.Add(p);
            }
            var more = !reader.AtEnd;
            if (more) reader.Byte();
            try
            {
                var result = _storage.Call(name, parameters);
                foreach (var table in result.Tables)
                {
                    answer.Table(table);
                    answer.Done(0xFF, TdsWriter.DoneMore | TdsWriter.DoneCount, table.Rows.Count);
                }
                answer.ReturnStatus(result.ReturnValue);
                for (var i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i].Output) answer.ReturnValue(i, parameters[i]);
                }
                answer.Done(0xFE, (ushort)((more ? TdsWriter.DoneMore : 0) | TdsWriter.DoneCount), result.Affected);
            }
            catch (Exception ex)
            {
                Fail(answer, 0xFE, ex);
            }
        }
    }

    private void Fail(TdsWriter answer, byte doneToken, Exception ex)
    {
        var error = ex as SqlError;
        Console.WriteLine("error: " + ex.Message);
        answer.Error(error?.Number ?? 50000, ex.Message, _settings.ServerName);
        answer.Done(doneToken, TdsWriter.DoneError, 0);
    }
}

/// <summary>
/// An error to send as SQL Server's error of that number.
/// </summary>
public class SqlError : Exception
{
    public int Number { get; }

    public SqlError(int number, string message) : base(message)
    {
        Number = number;
    }
}
