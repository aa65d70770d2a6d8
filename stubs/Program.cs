// Starts the stand-ins for NetDocuments, the PerfectLaw export interface (both on one HTTP port)
// and SQL Server (a TDS port), on loopback, with their state from a seed JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace Stubs
{
    public static class StandIns
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: stubs.exe <seed.json> <http port> <tds port>");
                return;
            }
            Start(args[0], int.Parse(args[1]), int.Parse(args[2]));
            Console.WriteLine("NetDocuments and PerfectLaw on http://127.0.0.1:" + args[1] + "/, SQL Server on 127.0.0.1," + args[2]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts all three stand-ins and returns their state.</summary>
        public static Seed Start(string seedFile, int httpPort, int tdsPort)
        {
            Seed seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedFile));
            seed.BaseUrl = "http://127.0.0.1:" + httpPort + "/";

            seed.Database = new SqliteConnection("Data Source=:memory:");
            seed.Database.Open();
            foreach (string sql in seed.Sql)
                using (SqliteCommand command = new SqliteCommand(sql, seed.Database))
                    command.ExecuteNonQuery();
            new TdsServer(seed.Database, tdsPort).Start();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(seed.BaseUrl);
            listener.Start();
            NetDocumentsStub netDocuments = new NetDocumentsStub(seed);
            PerfectLawStub perfectLaw = new PerfectLawStub(seed);
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        lock (seed)
                        {
                            // Both services share one listener and one port and are told apart by
                            // path, whereas the real NetDocuments and PerfectLaw services are
                            // reached at their own base URLs.
                            if (context.Request.Url.AbsolutePath.StartsWith("/exports/"))
                                perfectLaw.Handle(context);
                            else
                                netDocuments.Handle(context);
                        }
                    }
                    catch (Exception e)
                    {
                        Reply(context, 500, new { error = e.Message });
                    }
                }
            }) { IsBackground = true }.Start();
            return seed;
        }

        public static string Body(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
                return reader.ReadToEnd();
        }

        public static void Reply(HttpListenerContext context, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
