// Stand-in for SQL Server, which can't be had here: a console program that speaks as much TDS 7.4
// as System.Data.SqlClient uses for this project's calls, and keeps the data in SQLite.
//
//   SqlServer <port> <database file> [script.sql ...]
//
// It runs the scripts (db/schema.sql makes a fresh database), then listens on 127.0.0.1 at the
// port until it is stopped.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var database = new Database("Data Source=" + args[1]);
            foreach (string script in args.Skip(2))
            {
                string error;
                database.Execute(File.ReadAllText(script), null, out error);
                if (error != null)
                {
                    Console.Error.WriteLine(script + ": " + error);
                    Environment.Exit(1);
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1," + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, database).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
