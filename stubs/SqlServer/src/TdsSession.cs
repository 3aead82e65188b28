// Stand-in for Microsoft SQL Server: one client connection, in the part of the TDS protocol (7.x) that
// System.Data.SqlClient uses: pre-login without encryption, SQL login, SQL batches and RPC calls with string or
// integer parameters, answered with one result set, return status, DONE and ERROR tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    class TdsSession
    {
        // Packet types
        private const byte SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        // Tokens
        private const byte ColMetadata = 0x81, Row = 0xD1, ReturnStatus = 0x79, Error = 0xAA, LoginAck = 0xAD, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE;
        private const ushort DoneFinal = 0x00, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        /// <summary>
        /// Fixed; the server agrees to the packet size a client asks for at login, within its
        /// limits, but here the request is not read.
        /// </summary>
        private const int PacketSize = 4096;
        // Latin1_General_CI_AS
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient mClient;
        private readonly Stream mStream;
        private readonly Catalog mCatalog;
        private readonly string mLogin, mPassword;

        public TdsSession(TcpClient client, Catalog catalog, string login, string password)
        {
            mClient = client;
            mStream = client.GetStream();
            mCatalog = catalog;
            mLogin = login;
            mPassword = password;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    var reply = new MemoryStream();
                    var writer = new BinaryWriter(reply, Encoding.Unicode);
                    bool close = false;
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(writer); break;
                        case Login7: close = !WriteLogin(writer, message); break;
                        case SqlBatch: WriteBatch(writer, message); break;
                        case Rpc: WriteRpc(writer, message); break;
                        case Attention: WriteDone(writer, Done, DoneAttention, 0); break;
                        default: return;
                    }
                    Send(reply.ToArray());
                    if (close)
                        return;
                }
            }
            catch (Exception ex)
            {
                // A message it cannot read ends this connection, not the server.
                if (!(ex is IOException))
                    Console.Error.WriteLine("Connection closed: " + ex.Message);
            }
            finally
            {
                mClient.Close();
            }
        }

        /// <summary>Reads the packets of one message up to the one marked end of message.</summary>
        private byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(header))
                    return null;
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body))
                    return null;
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = mStream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        private void Send(byte[] data)
        {
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = TabularResult;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                // Bytes 4 and 5 stay zero; the server puts the session's id (SPID) there.
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                mStream.Write(packet, 0, packet.Length);
                if (last)
                    break;
            }
        }

        /// <summary>Version 15.0.2000, encryption not supported, no instance, no MARS.</summary>
        private static void WritePreLogin(BinaryWriter writer)
        {
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; offset += options[i].Length, i++)
                writer.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
            writer.Write((byte)0xFF);
            foreach (byte[] option in options)
                writer.Write(option);
        }

        /// <summary>Checks the SQL login and the database asked for; false when the login failed.</summary>
        private bool WriteLogin(BinaryWriter writer, byte[] login)
        {
            Func<int, string> field = at => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
            string user = field(40), database = field(68);
            // The password travels with each byte's halves swapped and xor-ed with 0xA5.
            string password = Encoding.Unicode.GetString(login.Skip(BitConverter.ToUInt16(login, 44)).Take(BitConverter.ToUInt16(login, 46) * 2)
                .Select(b => (byte)(((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4) & 0xFF)).ToArray());
            if (database.Length == 0)
                database = "master";

            SqlError error = null;
            // Integrated (Windows) logins are refused; the server can accept them.
            if ((login[25] & 0x80) != 0)
                error = new SqlError(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
            else if (!string.Equals(user, mLogin, StringComparison.OrdinalIgnoreCase) || password != mPassword)
                error = new SqlError(18456, 14, "Login failed for user '{0}'.", user);
            else if (!mCatalog.Execute("SELECT Name,FileName FROM SysDatabases", null).Rows.Any(d => string.Equals(d[0], database, StringComparison.OrdinalIgnoreCase)))
                error = new SqlError(4060, 11, "Cannot open database \"{0}\" requested by the login. The login failed.", database);
            if (error != null)
            {
                WriteError(writer, error);
                WriteDone(writer, Done, DoneError, 0);
                return false;
            }

            // The server's answer here also holds a language change and informational messages on
            // the database and language context; this one has neither.
            WriteEnvChange(writer, 1, database, "");
            WriteToken(writer, EnvChange, w => { w.Write((byte)7); w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0); });
            WriteEnvChange(writer, 4, PacketSize.ToString(), PacketSize.ToString());
            WriteToken(writer, LoginAck, w =>
            {
                w.Write((byte)1);
                // The client's TDS version, answered in network order.
                w.Write(login.Skip(4).Take(4).Reverse().ToArray());
                WriteBVarChar(w, "SQL Server stand-in");
                w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            WriteDone(writer, Done, DoneFinal, 0);
            return true;
        }

        private void WriteBatch(BinaryWriter writer, byte[] message)
        {
            // The batch text follows the ALL_HEADERS block, whose first four bytes give its length.
            int start = BitConverter.ToInt32(message, 0);
            WriteResult(writer, Done, () => mCatalog.Execute(Encoding.Unicode.GetString(message, start, message.Length - start), null));
        }

        private void WriteRpc(BinaryWriter writer, byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            // The headers, such as the transaction descriptor, are skipped unread.
            reader.ReadBytes(reader.ReadInt32() - 4);
            ushort nameLength = reader.ReadUInt16();
            // A few system procedures travel by number; 10 is sp_executesql.
            string procedure = nameLength != 0xFFFF ? ReadChars(reader, nameLength) : reader.ReadUInt16().ToString();
            // Other procedure numbers pass on as digits and end as not found, while the server
            // knows each numbered system procedure, such as sp_prepare and sp_execute.
            if (procedure == "10")
                procedure = "sp_executesql";
            reader.ReadUInt16();
            var parameters = new List<KeyValuePair<string, string>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = ReadChars(reader, reader.ReadByte());
                // The status flags are skipped, so an output parameter gets no value back, unlike
                // the server, which returns one for each.
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, string>(name, ReadValue(reader)));
            }
            WriteResult(writer, DoneProc, () => mCatalog.Call(procedure, parameters));
        }

        private static string ReadChars(BinaryReader reader, int count)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(count * 2));
        }

        /// <summary>A parameter's TYPE_INFO and value, as text; null for NULL.</summary>
        private static string ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    Encoding encoding = type > 0xE0 ? Encoding.Unicode : Encoding.GetEncoding(28591);
                    ushort maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    if (maxLength != 0xFFFF)
                    {
                        ushort length = reader.ReadUInt16();
                        return length == 0xFFFF ? null : encoding.GetString(reader.ReadBytes(length));
                    }
                    // (max) values come in chunks after their total length.
                    if (reader.ReadUInt64() == ulong.MaxValue)
                        return null;
                    var value = new MemoryStream();
                    for (uint chunk; (chunk = reader.ReadUInt32()) != 0; )
                        value.Write(reader.ReadBytes((int)chunk), 0, (int)chunk);
                    return encoding.GetString(value.ToArray());
                case 0x26:
                    reader.ReadByte();
                    byte size = reader.ReadByte();
                    return size == 0 ? null : size == 1 ? reader.ReadByte().ToString() : size == 2 ? reader.ReadInt16().ToString() : size == 4 ? reader.ReadInt32().ToString() : reader.ReadInt64().ToString();
                case 0x38:
                    return reader.ReadInt32().ToString();
                default:
                    // Any other type (dates, decimals, binary and the like) closes the connection,
                    // where the server reads every TDS type.
                    throw new InvalidDataException("TDS type 0x" + type.ToString("X2") + " is not spoken here.");
            }
        }

        /// <summary>A row set with its rows, the return status of a procedure, then DONE; or the error.</summary>
        private void WriteResult(BinaryWriter writer, byte doneToken, Func<Catalog.Result> run)
        {
            Catalog.Result result;
            try
            {
                result = run();
            }
            catch (SqlError error)
            {
                WriteError(writer, error);
                WriteDone(writer, doneToken, DoneError, 0);
                return;
            }
            if (result.Columns != null)
            {
                writer.Write(ColMetadata);
                writer.Write((ushort)result.Columns.Length);
                foreach (string column in result.Columns)
                {
                    // User type, flags (nullable), nvarchar(260) with the server's collation, the name.
                    writer.Write(0);
                    writer.Write((ushort)1);
                    writer.Write((byte)0xE7);
                    // Both columns are described as nvarchar(260); in the server the name column
                    // is sysname, an nvarchar(128).
                    writer.Write((ushort)520);
                    writer.Write(Collation);
                    WriteBVarChar(writer, column);
                }
                foreach (string[] row in result.Rows)
                {
                    writer.Write(Row);
                    foreach (string value in row)
                    {
                        writer.Write((ushort)(value.Length * 2));
                        writer.Write(Encoding.Unicode.GetBytes(value));
                    }
                }
            }
            if (doneToken == DoneProc)
            {
                writer.Write(ReturnStatus);
                // Always status 0; a procedure on the server returns the status its code sets.
                writer.Write(0);
            }
            WriteDone(writer, doneToken, result.Columns != null ? DoneCount : DoneFinal, result.Rows.Count);
        }

        private static void WriteError(BinaryWriter writer, SqlError error)
        {
            WriteToken(writer, Error, w =>
            {
                w.Write(error.Number);
                w.Write(error.State);
                w.Write(error.Class);
                w.Write((ushort)error.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(error.Message));
                WriteBVarChar(w, Environment.MachineName);
                // The procedure name stays empty and the line is always 1; the server names the
                // procedure and line where the error arose.
                WriteBVarChar(w, "");
                w.Write(1);
            });
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long rowCount)
        {
            writer.Write(token);
            writer.Write(status);
            // The current-command field is the same for every statement; the server sets it to the
            // kind of statement that finished.
            writer.Write((ushort)0xC1);
            writer.Write(rowCount);
        }

        private static void WriteEnvChange(BinaryWriter writer, byte type, string value, string oldValue)
        {
            WriteToken(writer, EnvChange, w => { w.Write(type); WriteBVarChar(w, value); WriteBVarChar(w, oldValue); });
        }

        /// <summary>A token whose body is preceded by its length.</summary>
        private static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> body)
        {
            var data = new MemoryStream();
            body(new BinaryWriter(data, Encoding.Unicode));
            writer.Write(token);
            writer.Write((ushort)data.Length);
            writer.Write(data.ToArray());
        }

        private static void WriteBVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
