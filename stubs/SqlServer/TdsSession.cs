// Stand-in for SQL Server, which can't be had here: one client connection, in TDS 7.4: PRELOGIN,
// LOGIN7, SQL batches and RPC sp_executesql, answered with result sets, counts and errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    public class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Login7 = 0x10, PreLogin = 0x12, Reply = 0x04;
        private const byte IntN = 0x26, BitN = 0x68, FloatN = 0x6D, DecimalN = 0x6A, NumericN = 0x6C, DateTimeN = 0x6F, NVarChar = 0xE7;
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private const int PacketSize = 4096;
        // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        private readonly TcpClient client;
        private readonly Stream stream;
        private readonly Database database;

        public TdsSession(TcpClient client, Database database)
        {
            this.client = client;
            stream = client.GetStream();
            this.database = database;
        }

        public void Run()
        {
            using (client)
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(out type)) != null)
                    {
                        var answer = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                        switch (type)
                        {
                            // The answer always declares encryption unsupported and never sets up
                            // TLS, unlike SQL Server, so a client that requires encryption fails
                            // at this step.
                            case PreLogin: WritePreLogin(answer); break;
                            // Nothing in the LOGIN7 message is read. Any user name and password
                            // are accepted and the reported database is always master, whereas SQL
                            // Server checks the credentials and switches to the requested catalog.
                            case Login7: WriteLogin(answer); break;
                            case SqlBatch: Execute(answer, Encoding.Unicode.GetString(message, Headers(message), message.Length - Headers(message)), null, false); break;
                            case Rpc:
                                try
                                {
                                    ExecuteRpc(answer, new BinaryReader(new MemoryStream(message), Encoding.Unicode));
                                }
                                catch (NotSupportedException ex)
                                {
                                    WriteError(answer, ex.Message, DoneProc);
                                }
                                break;
                            // Attention messages, which SQL Server uses to cancel a running
                            // request, land here and get an error like any other unhandled type.
                            default: WriteError(answer, "Unsupported TDS message type " + type, Done); break;
                        }
                        Send(((MemoryStream)answer.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        /// <summary>One whole message, from packets up to the one marked end of message.</summary>
        private byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header))
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(data))
                    return null;
                message.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        private void Send(byte[] payload)
        {
            int offset = 0;
            byte packet = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packet++, 0 }, 0, 8);
                stream.Write(payload, offset, length);
                offset += length;
            } while (offset < payload.Length);
        }

        /// <summary>The length of the ALL_HEADERS block that starts a batch or RPC message.</summary>
        private static int Headers(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private static void WritePreLogin(BinaryWriter answer)
        {
            // options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data
            byte[][] data = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = data.Length * 5 + 1;
            for (byte option = 0; option < data.Length; option++)
            {
                answer.Write(new byte[] { option, (byte)(offset >> 8), (byte)offset, 0, (byte)data[option].Length });
                offset += data[option].Length;
            }
            answer.Write((byte)0xFF);
            foreach (byte[] value in data)
                answer.Write(value);
        }

        private static void WriteLogin(BinaryWriter answer)
        {
            WriteEnvChange(answer, 1, BVarChar("SELREVIK"), BVarChar("master"));
            WriteEnvChange(answer, 7, new byte[] { 5 }, Collation, new byte[] { 0 });
            byte[] program = BVarChar("SqlServer stand-in");
            answer.Write((byte)0xAD);
            answer.Write((ushort)(1 + 4 + program.Length + 4));
            answer.Write((byte)1);
            answer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            answer.Write(program);
            answer.Write(new byte[] { 11, 0, 0, 0 });
            // The packet size is always 4096, whatever size the client asked for in LOGIN7,
            // whereas SQL Server grants the requested size.
            WriteEnvChange(answer, 4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString()));
            WriteDone(answer, Done, 0, 0);
        }

        private static void WriteEnvChange(BinaryWriter answer, byte type, params byte[][] values)
        {
            int length = 1;
            foreach (byte[] value in values)
                length += value.Length;
            answer.Write((byte)0xE3);
            answer.Write((ushort)length);
            answer.Write(type);
            foreach (byte[] value in values)
                answer.Write(value);
        }

        private static byte[] BVarChar(string text)
        {
            byte[] bytes = new byte[1 + text.Length * 2];
            bytes[0] = (byte)text.Length;
            Encoding.Unicode.GetBytes(text, 0, text.Length, bytes, 1);
            return bytes;
        }

        /// <summary>An RPC of sp_executesql: the statement, the declarations, then the values.</summary>
        private void ExecuteRpc(BinaryWriter answer, BinaryReader request)
        {
            request.BaseStream.Position = request.ReadInt32();
            // Only sp_executesql called by its numeric procedure ID is run. A procedure called by
            // name, or any other procedure, gets an error, while SQL Server runs it.
            if (request.ReadUInt16() != 0xFFFF || request.ReadUInt16() != 10)
            {
                WriteError(answer, "Only sp_executesql is supported", DoneProc);
                return;
            }
            request.ReadUInt16();
            string statement = null;
            var parameters = new Dictionary<string, object>();
            for (int index = 0; request.BaseStream.Position < request.BaseStream.Length; index++)
            {
                string name = new string(request.ReadChars(request.ReadByte()));
                request.ReadByte();
                object value = ReadValue(request);
                if (index == 0)
                    statement = (string)value;
                else if (index > 1)
                    parameters[name] = value;
            }
            Execute(answer, statement, parameters, true);
        }

        private static object ReadValue(BinaryReader request)
        {
            byte type = request.ReadByte();
            switch (type)
            {
                case IntN:
                case BitN:
                case FloatN:
                case DateTimeN:
                {
                    request.ReadByte();
                    byte length = request.ReadByte();
                    if (length == 0)
                        return null;
                    if (type == BitN)
                        return request.ReadByte() != 0;
                    if (type == FloatN)
                        return length == 4 ? request.ReadSingle() : request.ReadDouble();
                    if (type == DateTimeN)
                        return Epoch.AddDays(request.ReadInt32()).AddMilliseconds(Math.Round(request.ReadUInt32() / 0.3));
                    return length == 4 ? request.ReadInt32() : (object)request.ReadInt64();
                }
                case DecimalN:
                case NumericN:
                {
                    request.ReadByte();
                    request.ReadByte();
                    byte scale = request.ReadByte();
                    byte length = request.ReadByte();
                    if (length == 0)
                        return null;
                    bool positive = request.ReadByte() == 1;
                    byte[] magnitude = new byte[16];
                    request.Read(magnitude, 0, length - 1);
                    return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                }
                case NVarChar:
                {
                    ushort size = request.ReadUInt16();
                    request.ReadBytes(5);
                    byte[] bytes = size == 0xFFFF ? ReadPlp(request) : ReadShortValue(request);
                    if (bytes == null)
                        return null;
                    return Encoding.Unicode.GetString(bytes);
                }
                default:
                    // Parameters of any other type, such as varchar, varbinary, uniqueidentifier
                    // or datetime2, raise NotSupportedException, which Run turns into an error
                    // answer, whereas SQL Server accepts them.
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported");
            }
        }

        private static byte[] ReadShortValue(BinaryReader request)
        {
            ushort length = request.ReadUInt16();
            return length == 0xFFFF ? null : request.ReadBytes(length);
        }

        /// <summary>A value in chunks of PLP form, as nvarchar(max) comes.</summary>
        private static byte[] ReadPlp(BinaryReader request)
        {
            if (request.ReadUInt64() == ulong.MaxValue)
                return null;
            var bytes = new MemoryStream();
            for (uint chunk; (chunk = request.ReadUInt32()) != 0;)
                bytes.Write(request.ReadBytes((int)chunk), 0, (int)chunk);
            return bytes.ToArray();
        }

        private void Execute(BinaryWriter answer, string tsql, IDictionary<string, object> parameters, bool rpc)
        {
            string error;
            List<Result> results = database.Execute(tsql, parameters, out error);
            byte done = rpc ? DoneInProc : Done;
            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].Names != null)
                    WriteRows(answer, results[i]);
                bool last = !rpc && error == null && i == results.Count - 1;
                WriteDone(answer, done, (ushort)(DoneCount | (last ? 0 : DoneMore)), results[i].Count);
            }
            if (error != null)
                WriteError(answer, error, rpc ? DoneProc : Done);
            else if (rpc)
            {
                answer.Write((byte)0x79);
                answer.Write(0);
                WriteDone(answer, DoneProc, 0, 0);
            }
            else if (results.Count == 0)
                WriteDone(answer, Done, 0, 0);
        }

        private static void WriteDone(BinaryWriter answer, byte token, ushort status, long count)
        {
            answer.Write(token);
            answer.Write(status);
            answer.Write((ushort)0);
            answer.Write(count);
        }

        private static void WriteError(BinaryWriter answer, string message, byte done)
        {
            byte[] server = BVarChar("SqlServer");
            answer.Write((byte)0xAA);
            answer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
            answer.Write(50000);
            answer.Write((byte)1);
            answer.Write((byte)16);
            answer.Write((ushort)message.Length);
            answer.Write(Encoding.Unicode.GetBytes(message));
            answer.Write(server);
            answer.Write((byte)0);
            answer.Write(1);
            WriteDone(answer, done, DoneError, 0);
        }

        /// <summary>COLMETADATA and one ROW a row, each column typed after its declared type.</summary>
        private static void WriteRows(BinaryWriter answer, Result result)
        {
            int columns = result.Names.Length;
            byte[] types = new byte[columns];
            byte[] scales = new byte[columns];
            answer.Write((byte)0x81);
            answer.Write((ushort)columns);
            for (int i = 0; i < columns; i++)
            {
                types[i] = TdsType(result, i, out scales[i]);
                answer.Write(0);
                answer.Write((ushort)1);
                answer.Write(types[i]);
                switch (types[i])
                {
                    // Any column whose declared type contains INT, BIGINT included, is described
                    // as a 4-byte int, and decimals always as precision 38 with the largest scale
                    // among their values, whereas SQL Server describes each column with its
                    // declared size, precision and scale.
                    case IntN: case FloatN: case DateTimeN: answer.Write((byte)(types[i] == IntN ? 4 : 8)); break;
                    case BitN: answer.Write((byte)1); break;
                    case DecimalN: answer.Write(new byte[] { 17, 38, scales[i] }); break;
                    // All remaining columns, whatever their declared length, go out as
                    // nvarchar(max) in PLP chunks; SQL Server sends varchar or nvarchar columns
                    // with their declared length.
                    default: answer.Write((ushort)0xFFFF); answer.Write(Collation); break;
                }
                answer.Write(BVarChar(result.Names[i]));
            }
            foreach (object[] row in result.Rows)
            {
                answer.Write((byte)0xD1);
                for (int i = 0; i < columns; i++)
                    WriteValue(answer, types[i], scales[i], row[i]);
            }
        }

        /// <summary>
        /// The TDS type of a column after its declared type, or after its values where it has none.
        /// </summary>
        private static byte TdsType(Result result, int column, out byte scale)
        {
            string declared = result.Types[column];
            scale = 0;
            object sample = result.Rows.Select(r => r[column]).FirstOrDefault(v => !(v is DBNull));
            if (declared == "BLOB")
                declared = sample is long ? "INT" : sample is double ? "FLOAT" : "NVARCHAR";
            if (declared.Contains("BIT"))
                return BitN;
            if (declared.Contains("INT"))
                return IntN;
            if (declared.Contains("FLOAT") || declared.Contains("REAL") || declared.Contains("DOUBLE"))
                return FloatN;
            if (declared.Contains("DATE"))
                return DateTimeN;
            if (declared.Contains("DECIMAL") || declared.Contains("NUMERIC"))
            {
                foreach (object[] row in result.Rows)
                    if (!(row[column] is DBNull))
                        scale = Math.Max(scale, (byte)(decimal.GetBits(Convert.ToDecimal(row[column], CultureInfo.InvariantCulture))[3] >> 16));
                return DecimalN;
            }
            return NVarChar;
        }

        private static void WriteValue(BinaryWriter answer, byte type, byte scale, object value)
        {
            bool isNull = value is DBNull;
            switch (type)
            {
                case IntN:
                    answer.Write((byte)(isNull ? 0 : 4));
                    if (!isNull) answer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;
                case BitN:
                    answer.Write((byte)(isNull ? 0 : 1));
                    if (!isNull) answer.Write(Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                    break;
                case FloatN:
                    answer.Write((byte)(isNull ? 0 : 8));
                    if (!isNull) answer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case DateTimeN:
                    answer.Write((byte)(isNull ? 0 : 8));
                    if (!isNull)
                    {
                        DateTime date = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        answer.Write((date.Date - Epoch).Days);
                        answer.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                    break;
                case DecimalN:
                    answer.Write((byte)(isNull ? 0 : 17));
                    if (!isNull)
                    {
                        decimal number = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), scale);
                        int[] bits = decimal.GetBits(decimal.Truncate(Math.Abs(number) * (decimal)Math.Pow(10, scale)));
                        answer.Write((byte)(number < 0 ? 0 : 1));
                        answer.Write(bits[0]);
                        answer.Write(bits[1]);
                        answer.Write(bits[2]);
                        answer.Write(0);
                    }
                    break;
                default:
                    if (isNull)
                    {
                        answer.Write(ulong.MaxValue);
                        break;
                    }
                    byte[] bytes = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    answer.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        answer.Write(bytes.Length);
                        answer.Write(bytes);
                    }
                    answer.Write(0);
                    break;
            }
        }
    }
}
