// Stand-in for SQL Server: a TDS 7.4 listener that runs the SQL it is sent on SQLite. It speaks
// what SqlClient needs: prelogin without encryption, login, SQL batches, sp_executesql with
// nvarchar and int parameters, result sets of nvarchar columns, row counts and errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace Stubs
{
    public class TdsServer
    {
        private const int PacketSize = 4096;
        // Latin1_General_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly SqliteConnection database;
        private readonly TcpListener listener;

        public TdsServer(SqliteConnection database, int port)
        {
            this.database = database;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        if (type == 0x12)
                            Send(stream, PreLogin());
                        else if (type == 0x10)
                            Send(stream, Login());
                        else if (type == 0x01)
                        {
                            int headers = BitConverter.ToInt32(message, 0);
                            Send(stream, Run(Encoding.Unicode.GetString(message, headers, message.Length - headers), new List<KeyValuePair<string, object>>(), 0xFD));
                        }
                        else if (type == 0x03)
                            Send(stream, Rpc(message));
                        else if (type == 0x06)
                            Send(stream, Done(new BinaryWriter(new MemoryStream()), 0xFD, 0x20, 0));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // A message is one or more packets; the last has the end-of-message bit set.
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, data, data.Length))
                    return null;
                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            byte packetId = 1;
            for (int offset = 0; offset < payload.Length || offset == 0; offset += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, length);
                if (last)
                    break;
            }
        }

        // Options VERSION, ENCRYPTION (2: not supported, so no TLS), INSTOPT, THREADID, MARS.
        private static byte[] PreLogin()
        {
            byte[][] values = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            MemoryStream payload = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int option = 0; option < values.Length; option++)
            {
                payload.Write(new byte[] { (byte)option, (byte)(offset >> 8), (byte)offset, 0, (byte)values[option].Length }, 0, 5);
                offset += values[option].Length;
            }
            payload.WriteByte(0xFF);
            foreach (byte[] value in values)
                payload.Write(value, 0, value.Length);
            return payload.ToArray();
        }

        // ENVCHANGE database, SQL collation and packet size, LOGINACK for TDS 7.4, DONE.
        private static byte[] Login()
        {
            // Every login is acknowledged without looking at the user name, password or database
            // it carries, unlike SQL Server, which checks the credentials and refuses bad ones.
            BinaryWriter writer = new BinaryWriter(new MemoryStream());
            Token(writer, 0xE3, w => { w.Write((byte)1); BVarChar(w, "zalreTec"); BVarChar(w, "master"); });
            Token(writer, 0xE3, w => { w.Write((byte)7); w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0); });
            Token(writer, 0xE3, w => { w.Write((byte)4); BVarChar(w, PacketSize.ToString()); BVarChar(w, PacketSize.ToString()); });
            Token(writer, 0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 0x04 }); BVarChar(w, "SQLite stand-in"); w.Write(new byte[] { 11, 0, 0x0C, 0x38 }); });
            return Done(writer, 0xFD, 0, 0);
        }

        // RPC: sp_executesql, whose first two parameters are the statement and the declarations.
        private byte[] Rpc(byte[] message)
        {
            int pos = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, pos);
            // The procedure name, or the procedure id that follows 0xFFFF, is skipped and never
            // checked, so any RPC runs as if it were sp_executesql, whereas SQL Server runs the
            // procedure that the request names.
            pos += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (pos < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, pos + 1, message[pos] * 2);
                pos += 1 + message[pos] * 2 + 1;
                byte type = message[pos++];
                object value;
                if (type == 0x26)
                {
                    int length = message[pos + 1];
                    value = length == 0 ? null : length == 8 ? BitConverter.ToInt64(message, pos + 2)
                        : length == 4 ? BitConverter.ToInt32(message, pos + 2) : length == 2 ? BitConverter.ToInt16(message, pos + 2) : (object)message[pos + 2];
                    pos += 2 + length;
                }
                else if (type == 0xE7 || type == 0xEF)
                {
                    bool plp = BitConverter.ToUInt16(message, pos) == 0xFFFF;
                    pos += 2 + 5;
                    value = plp ? ReadPlp(message, ref pos) : ReadUs(message, ref pos);
                }
                else
                    return Error(new BinaryWriter(new MemoryStream()), "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2"), 0xFE);
                parameters.Add(new KeyValuePair<string, object>(name, value));
            }
            return Run((string)parameters[0].Value, parameters.Skip(2).ToList(), 0xFE);
        }

        private static string ReadUs(byte[] message, ref int pos)
        {
            int length = BitConverter.ToUInt16(message, pos);
            pos += 2;
            if (length == 0xFFFF)
                return null;
            pos += length;
            return Encoding.Unicode.GetString(message, pos - length, length);
        }

        private static string ReadPlp(byte[] message, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(message, pos);
            pos += 8;
            if (total == ulong.MaxValue)
                return null;
            MemoryStream value = new MemoryStream();
            for (int chunk; (chunk = BitConverter.ToInt32(message, pos)) != 0; pos += chunk)
                value.Write(message, pos += 4, chunk);
            pos += 4;
            return Encoding.Unicode.GetString(value.ToArray());
        }

        // Runs the SQL and answers its first result set as nvarchar columns, then DONE (doneToken
        // 0xFD for a batch, 0xFE DONEPROC for RPC) with the row count; a failure as an ERROR token.
        private byte[] Run(string sql, List<KeyValuePair<string, object>> parameters, byte doneToken)
        {
            BinaryWriter writer = new BinaryWriter(new MemoryStream());
            // All client connections share one SQLite connection under one lock, so a transaction
            // begun by one client is seen by every other, unlike SQL Server, where each session
            // has its own.
            lock (database)
            {
                try
                {
                    using (SqliteCommand command = new SqliteCommand(sql, database))
                    {
                        foreach (KeyValuePair<string, object> parameter in parameters)
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            long count = 0;
                            if (reader.FieldCount > 0)
                            {
                                writer.Write((byte)0x81);
                                writer.Write((ushort)reader.FieldCount);
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    // Each column is described as nullable nvarchar(4000) and each
                                    // value is sent as an invariant-culture string, whatever its
                                    // SQLite type, whereas SQL Server describes every column by
                                    // its own type.
                                    writer.Write(0u);
                                    writer.Write((ushort)0x0001);
                                    writer.Write((byte)0xE7);
                                    writer.Write((ushort)8000);
                                    writer.Write(Collation);
                                    BVarChar(writer, reader.GetName(i));
                                }
                                for (; reader.Read(); count++)
                                {
                                    writer.Write((byte)0xD1);
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        if (reader.IsDBNull(i))
                                        {
                                            writer.Write((ushort)0xFFFF);
                                            continue;
                                        }
                                        byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                                        writer.Write((ushort)value.Length);
                                        writer.Write(value);
                                    }
                                }
                            }
                            while (reader.NextResult())
                            {
                            }
                            if (reader.FieldCount == 0)
                                return Done(writer, doneToken, 0x10, Math.Max(0, reader.RecordsAffected), 0);
                            return Done(writer, doneToken, 0x10, count);
                        }
                    }
                }
                catch (Exception e)
                {
                    return Error(writer, e.Message, doneToken);
                }
            }
        }

        private static byte[] Error(BinaryWriter writer, string text, byte doneToken)
        {
            Token(writer, 0xAA, w =>
            {
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)text.Length);
                w.Write(Encoding.Unicode.GetBytes(text));
                BVarChar(w, "stubs");
                BVarChar(w, "");
                w.Write(1);
            });
            return Done(writer, doneToken, 0x02, 0);
        }

        // curCommand 0xC1 is SELECT, whose count SqlClient leaves out of RecordsAffected.
        private static byte[] Done(BinaryWriter writer, byte token, ushort status, long count, ushort curCommand = 0xC1)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(curCommand);
            writer.Write(count);
            return ((MemoryStream)writer.BaseStream).ToArray();
        }

        // A token with a USHORT length before its data.
        private static void Token(BinaryWriter writer, byte token, Action<BinaryWriter> data)
        {
            BinaryWriter body = new BinaryWriter(new MemoryStream());
            data(body);
            byte[] bytes = ((MemoryStream)body.BaseStream).ToArray();
            writer.Write(token);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        private static void BVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
