// Stand-in for Microsoft SQL Server (a host program that no registry serves), for the detach programs: it listens
// on 127.0.0.1 and speaks the part of TDS that System.Data.SqlClient uses (TdsSession); its catalog (Catalog) keeps
// the attached databases in master.tsv beside this program. Lines typed on its console run as batches too.
// Usage: mono SqlServer.exe [port (1433; 0 picks a free one)] [login (sa)] [password (empty)]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string login = args.Length > 1 ? args[1] : "sa";
            string password = args.Length > 2 ? args[2] : "";
            var catalog = new Catalog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "master.tsv"));

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => new TdsSession(client, catalog, login, password).Run()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            // The console is a client too: each line is a batch; rows and errors are printed.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    Catalog.Result result = catalog.Execute(line, null);
                    if (result.Columns != null)
                    {
                        Console.WriteLine(string.Join("\t", result.Columns));
                        foreach (string[] row in result.Rows)
                            Console.WriteLine(string.Join("\t", row));
                        Console.WriteLine("({0} rows affected)", result.Rows.Count);
                    }
                    else
                        Console.WriteLine("Commands completed successfully.");
                }
                catch (SqlError error)
                {
                    Console.WriteLine("Msg {0}, Level {1}, State {2}: {3}", error.Number, error.Class, error.State, error.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
