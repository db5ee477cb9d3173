// Stand-in for Mamut's SQL Server: just enough TDS for System.Data.SqlClient to log in with a SQL
// login and run a query, each batch on the Mamut stand-in's SQLite file (MAMUT_STANDIN_DB).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace Selletec.ErpLink.Mamut.StandIns
{
    /// <summary>
    /// SQL Server over TDS on a loopback port: byte[] values go out as VARBINARY(MAX), the rest as
    /// NVARCHAR(MAX) text, a SQLite error as an ERROR token.
    /// </summary>
    public class TdsServer
    {
        const int PACKET_DATA_SIZE = 4096 - 8;

        // VERSION (token 0, offset 11, 6 bytes), ENCRYPTION (token 1, offset 17, 1 byte), terminator,
        // then the version and ENCRYPTION = 2 (not supported).
        static readonly byte[] PRELOGIN_RESPONSE = { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 };

        readonly TcpListener _listener;

        /// <param name="port">The loopback port, 0 for a free one.</param>
        public TdsServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// The port it listens on.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Starts serving in the background.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops serving.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    while (true)
                    {
                        byte type;
                        byte[] message = Read(stream, out type);
                        var output = new MemoryStream();
                        var writer = new BinaryWriter(output);
                        // Only prelogin, login, SQL batch and attention messages get content back;
                        // any other type, such as an RPC request, gets one empty last packet,
                        // where SQL Server would run it.
                        switch (type)
                        {
                            case 0x12:
                                writer.Write(PRELOGIN_RESPONSE);
                                break;
                            case 0x10:
                                // Any login is accepted: the LOGIN7 message is never read, unlike
                                // SQL Server, which checks the login name and password.
                                WriteToken(writer, 0xAD, token =>
                                {
                                    token.Write((byte)1);
                                    token.Write(new byte[] { 0x74, 0, 0, 4 });
                                    WriteName(token, "Mamut stand-in");
                                    token.Write(new byte[] { 16, 0, 0, 0 });
                                });
                                WriteDone(writer, 0, 0);
                                break;
                            case 0x01:
                                int headersLength = BitConverter.ToInt32(message, 0);
                                Run(writer, Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength));
                                break;
                            case 0x06:
                                WriteDone(writer, 0x20, 0);
                                break;
                        }
                        Send(stream, output.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static void Run(BinaryWriter writer, string query)
        {
            var rows = new List<object[]>();
            string[] names;
            try
            {
                // Each batch opens its own SQLite connection, so no session state such as an open
                // transaction or a temporary table carries over to the next batch, unlike a SQL
                // Server session.
                using (var connection = new SqliteConnection("Data Source=" + (Environment.GetEnvironmentVariable("MAMUT_STANDIN_DB") ?? "mamut.db")))
                {
                    connection.Open();
                    SqliteCommand command = connection.CreateCommand();
                    // The batch runs as SQLite SQL with only ISNULL( renamed; T-SQL that SQLite
                    // lacks gives an ERROR token where SQL Server would run it.
                    command.CommandText = query.Replace("ISNULL(", "IFNULL(", StringComparison.OrdinalIgnoreCase);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                }
            }
            catch (SqliteException ex)
            {
                WriteToken(writer, 0xAA, token =>
                {
                    // Every SQLite error goes out as number 50000, state 1, class 16, not as SQL
                    // Server's own error number for that fault.
                    token.Write(50000);
                    token.Write((byte)1);
                    token.Write((byte)16);
                    token.Write((ushort)ex.Message.Length);
                    token.Write(Encoding.Unicode.GetBytes(ex.Message));
                    WriteName(token, "Mamut stand-in");
                    WriteName(token, "");
                    token.Write(1);
                });
                WriteDone(writer, 0x02, 0);
                return;
            }

            if (names.Length > 0)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)names.Length);
                for (int i = 0; i < names.Length; i++)
                {
                    writer.Write(0);
                    writer.Write((ushort)1);
                    if (rows.Any(row => row[i] is byte[]))
                    {
                        writer.Write((byte)0xA5);
                        writer.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        writer.Write((byte)0xE7);
                        writer.Write((ushort)0xFFFF);
                        writer.Write(new byte[] { 9, 4, 0xD0, 0, 0x34 });
                    }
                    WriteName(writer, names[i]);
                }
            }

            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                foreach (object value in row)
                {
                    if (value is DBNull)
                    {
                        writer.Write(ulong.MaxValue);
                        continue;
                    }
                    byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.Write((ulong)bytes.Length);
                    if (bytes.Length > 0)
                    {
                        writer.Write(bytes.Length);
                        writer.Write(bytes);
                    }
                    writer.Write(0);
                }
            }
            WriteDone(writer, 0x10, rows.Count);
        }

        static byte[] Read(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                var data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            }
            while ((header[1] & 1) == 0);
            type = header[0];
            return message.ToArray();
        }

        static void Send(Stream stream, byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PACKET_DATA_SIZE, message.Length - offset);
                byte status = (byte)(offset + length == message.Length ? 1 : 0);
                stream.Write(new byte[] { 4, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(message, offset, length);
                offset += length;
            }
            while (offset < message.Length);
        }

        static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> writeBody)
        {
            var body = new MemoryStream();
            writeBody(new BinaryWriter(body));
            writer.Write(token);
            writer.Write((ushort)body.Length);
            writer.Write(body.ToArray());
        }

        static void WriteName(BinaryWriter writer, string name)
        {
            writer.Write((byte)name.Length);
            writer.Write(Encoding.Unicode.GetBytes(name));
        }

        static void WriteDone(BinaryWriter writer, ushort status, long count)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(count);
        }
    }
}
