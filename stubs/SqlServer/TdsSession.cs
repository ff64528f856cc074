// Stand-in for SQL Server: one client connection (pre-login, login, batches, RPC, transactions) answered from MariaDB.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace Elrovia.Stubs.SqlServer
{
    public class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        private const int SelectCommand = 0xC1;
        private static int _lastSpid = 50;
        private static long _lastTransaction;

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly TdsWriter _out;
        private MySqlConnection _db;
        private byte[] _transaction = new byte[0]; // descriptor of the open transaction; empty when there is none

        public TdsSession(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            _out = new TdsWriter(_stream, Interlocked.Increment(ref _lastSpid));
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] message = TdsReader.ReadMessage(_stream, out byte type, out byte status);
                    if (message == null || !Answer(type, status, new TdsReader(message)))
                    {
                        break;
                    }
                    _out.Flush(true);
                }
            }
            catch (IOException)
            {
                // the client has gone
            }
            finally
            {
                _db?.Dispose();
                _client.Close();
            }
        }

        /// <summary>Answers one request; false ends the session (failed login).</summary>
        private bool Answer(byte type, byte status, TdsReader r)
        {
            try
            {
                if ((status & 0x18) != 0) // RESETCONNECTION(SKIPTRAN): a pooled connection taken again
                {
                    ResetConnection();
                }
                switch (type)
                {
                    // The pre-login answer is fixed whatever the client sends: no encryption and
                    // version 11.0.2100, unlike SQL Server, which can negotiate TLS.
                    case PreLogin:
                        // VERSION 11.0.2100, ENCRYPTION NOT_SUP, INSTOPT ok, MARS off: token, offset, length (big-endian)
                        _out.Bytes(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 11, 0, 0x08, 0x34, 0, 0, 2, 0, 0 });
                        return true;
                    case Login7:
                        return Login(r);
                    case SqlBatch:
                        r.SkipAllHeaders();
                        Execute(r.Rest(), new List<MySqlParameter>(), false);
                        return true;
                    case Rpc:
                        r.SkipAllHeaders();
                        ExecuteRpc(r);
                        return true;
                    case TransactionManager:
                        r.SkipAllHeaders();
                        TransactionRequest(r);
                        return true;
                    case Attention:
                        // Mono's SqlClient sends it (cancel) only once the answer is read: acknowledge it.
                        _out.DoneToken(TdsWriter.Done, TdsWriter.Attention, 0, 0);
                        return true;
                    default:
                        throw new NotSupportedException($"TDS message type 0x{type:X2} is not supported.");
                }
            }
            catch (Exception e) when (!(e is IOException))
            {
                // Every failure becomes one error carrying MariaDB's error number, or 50000 for
                // any other exception, not SQL Server's own numbers, and the session goes on.
                _out.ErrorToken(e is MySqlException m ? m.Number : 50000, e.Message);
                _out.DoneToken(TdsWriter.Done, TdsWriter.Error, 0, 0);
                return true;
            }
        }

        /// <summary>LOGIN7: opens the MariaDB connection with the login's user, password and database.</summary>
        private bool Login(TdsReader r)
        {
            r.Int(); // length
            r.Int(); // TDS version
            int packetSize = r.Int();
            string user = Encoding.Unicode.GetString(r.Field(40)), database = Encoding.Unicode.GetString(r.Field(68));
            byte[] password = r.Field(44);
            for (int i = 0; i < password.Length; i++)
            {
                int b = password[i] ^ 0xA5;
                password[i] = (byte)(b >> 4 | (b & 0x0F) << 4);
            }
            var settings = new ElroviaSettings();
            var mariaDb = new MySqlConnectionStringBuilder
            {
                Server = settings.MariaDbHost,
                Port = uint.Parse(settings.MariaDbPort),
                UserID = user,
                Password = Encoding.Unicode.GetString(password),
                Database = database,
                AllowUserVariables = true, // @names that are no parameters stay variables, as in T-SQL
                ConvertZeroDateTime = true,
            };
            // Login name and password are not checked here but handed to MariaDB, which accepts or
            // refuses them; SQL Server checks its own logins.
            _db = new MySqlConnection(mariaDb.ConnectionString);
            try
            {
                _db.Open();
            }
            catch (MySqlException e)
            {
                _out.ErrorToken(18456, $"Login failed for user '{user}'. {e.Message}");
                _out.DoneToken(TdsWriter.Done, TdsWriter.Error, 0, 0);
                _out.Flush(true);
                return false;
            }
            _out.EnvChange(1, database, "master");
            _out.EnvChange(7, TdsWriter.Collation, new byte[0]);
            const string program = "Elrovia TDS on MariaDB";
            _out.Byte(0xAD); // LOGINACK: interface, TDS 7.4, program name, version 11.0.2100
            _out.UShort(10 + 2 * program.Length);
            _out.Bytes(new byte[] { 1, 0x74, 0, 0, 4 });
            _out.BVarChar(program);
            _out.Bytes(new byte[] { 11, 0, 0x08, 0x34 });
            _out.EnvChange(4, packetSize.ToString(), "4096");
            _out.DoneToken(TdsWriter.Done, 0, 0, 0);
            _out.Flush(true);
            _out.PacketSize = packetSize;
            return true;
        }

        /// <summary>RPC: sp_executesql (statement, declarations, values) or a stored procedure by name (CALL, parameters by order).</summary>
        private void ExecuteRpc(TdsReader r)
        {
            while (!r.AtEnd)
            {
                int length = r.UShort(), id = length == 0xFFFF ? r.UShort() : 0;
                // Only procedure id 10 (sp_executesql) is accepted; SQL Server also takes the
                // others, such as sp_prepare.
                string name = id == 10 ? "sp_executesql"
                    : id != 0 ? throw new NotSupportedException($"RPC procedure id {id} is not supported.") : r.Unicode(length);
                r.UShort(); // option flags
                var parameters = new List<MySqlParameter>();
                while (!r.AtEnd && r.Peek() < 0x80)
                {
                    string parameter = r.BVarChar();
                    // The flags are not used, so an output parameter is read as an input and no
                    // value comes back, unlike SQL Server.
                    r.Byte(); // status flags
                    parameters.Add(new MySqlParameter(parameter.Length > 0 ? parameter : "@p" + parameters.Count, TdsValues.Read(r) ?? DBNull.Value));
                }
                if (!r.AtEnd)
                {
                    r.Byte(); // batch separator
                }
                name = Regex.Replace(name, @"^(\[?dbo\]?\.)?\[?|\]$", "", RegexOptions.IgnoreCase);
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string sql = (string)parameters[0].Value;
                    parameters.RemoveRange(0, Math.Min(2, parameters.Count));
                    Execute(sql, parameters, true);
                }
                else
                {
                    Execute($"CALL {name}({string.Join(", ", parameters.Select(p => p.ParameterName))})", parameters, true);
                }
            }
        }

        /// <summary>Runs T-SQL on MariaDB; answers each result set (COLMETADATA, ROWs, DONE) and the affected count.</summary>
        private void Execute(string sql, List<MySqlParameter> parameters, bool rpc)
        {
            byte done = rpc ? TdsWriter.DoneInProc : TdsWriter.Done;
            try
            {
                using (var command = new MySqlCommand(SqlRewriter.Rewrite(sql), _db))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                            {
                                continue;
                            }
                            TdsColumn[] columns = TdsColumn.Of(reader);
                            TdsColumn.WriteMetadata(_out, columns);
                            long rows = 0;
                            for (; reader.Read(); rows++)
                            {
                                TdsColumn.WriteRow(_out, columns, reader);
                                _out.Flush(false);
                            }
                            _out.DoneToken(done, TdsWriter.More | TdsWriter.Count, SelectCommand, rows);
                        }
                        while (reader.NextResult());
                        int affected = reader.RecordsAffected;
                        _out.DoneToken(done, (affected >= 0 ? TdsWriter.Count : 0) | (rpc ? TdsWriter.More : 0), 0, Math.Max(affected, 0));
                    }
                }
            }
            catch (MySqlException e)
            {
                _out.ErrorToken(e.Number, e.Message);
                _out.DoneToken(rpc ? TdsWriter.DoneProc : TdsWriter.Done, TdsWriter.Error, 0, 0);
                return;
            }
            if (rpc)
            {
                // The return status is always 0, whatever the procedure returned.
                _out.Byte(0x79); // RETURNSTATUS 0
                _out.Int(0);
                _out.DoneToken(TdsWriter.DoneProc, 0, 0, 0);
            }
        }

        /// <summary>Transaction manager request: begin, commit, rollback, each answered with its ENVCHANGE.</summary>
        private void TransactionRequest(TdsReader r)
        {
            int request = r.UShort();
            if (request == 5)
            {
                // Level 5, SNAPSHOT in SQL Server, runs as REPEATABLE READ here.
                string level = new[] { null, "READ UNCOMMITTED", "READ COMMITTED", "REPEATABLE READ", "SERIALIZABLE", "REPEATABLE READ" }[r.Byte()];
                RunMariaDb((level != null ? "SET TRANSACTION ISOLATION LEVEL " + level + "; " : "") + "START TRANSACTION");
                _transaction = BitConverter.GetBytes(Interlocked.Increment(ref _lastTransaction));
                _out.EnvChange(8, _transaction, new byte[0]);
            }
            else if (request == 7 || request == 8)
            {
                RunMariaDb(request == 7 ? "COMMIT" : "ROLLBACK");
                _out.EnvChange(request == 7 ? 9 : 10, new byte[0], _transaction);
                _transaction = new byte[0];
            }
            else
            {
                // Other requests, such as a save point, give an error here, while SQL Server
                // accepts them.
                throw new NotSupportedException($"Transaction request {request} is not supported.");
            }
            _out.DoneToken(TdsWriter.Done, 0, 0, 0);
        }

        /// <summary>A pooled connection taken again: roll back what the last user left open, acknowledge the reset.</summary>
        private void ResetConnection()
        {
            // SQL Server's reset also clears session settings and temporary objects; here only an
            // open transaction is rolled back.
            if (_transaction.Length > 0)
            {
                RunMariaDb("ROLLBACK");
                _transaction = new byte[0];
            }
            _out.EnvChange(18, new byte[0], new byte[0]);
        }

        private void RunMariaDb(string sql)
        {
            using (var command = new MySqlCommand(sql, _db))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
