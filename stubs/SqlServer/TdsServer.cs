// Stand-in for SQL Server (not available here): a TDS listener on 127.0.0.1 whose sessions run each statement on MariaDB.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Elrovia.Stubs.SqlServer
{
    public class TdsServer
    {
        private static readonly Dictionary<int, TdsServer> Servers = new Dictionary<int, TdsServer>();
        private readonly TcpListener _listener;

        private TdsServer(IPEndPoint endPoint)
        {
            _listener = new TcpListener(endPoint);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "TDS listener" }.Start();
        }

        /// <summary>
        /// Listens on the host and port of the SqlClient connection string ("Data Source=127.0.0.1,14330"), unless this
        /// process already does, and returns. MariaDB is found at ELROVIA_MARIADB_HOST/ELROVIA_MARIADB_PORT.
        /// </summary>
        public static TdsServer Start(string connectionString)
        {
            string[] source = new SqlConnectionStringBuilder(connectionString).DataSource.Replace("tcp:", "").Split(',');
            string host = source[0].Trim();
            int port = source.Length > 1 ? int.Parse(source[1]) : 1433;
            var address = host == "." || host == "(local)" || host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                ? IPAddress.Loopback : IPAddress.Parse(host);
            lock (Servers)
            {
                if (!Servers.TryGetValue(port, out TdsServer server))
                {
                    Servers[port] = server = new TdsServer(new IPEndPoint(address, port));
                }
                return server;
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsSession(client).Run) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }
    }
}
