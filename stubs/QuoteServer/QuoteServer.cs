// Stand-in for the vendor's quote server: serves the lines of a feed file to the stand-in client
// (stubs/QuoteCom) over TCP on this machine. Usage: mono QuoteServer.exe PORT FEEDFILE
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Intelligence
{
    public static class QuoteServer
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Quote server listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts serving the feed file on the port (0: any free one) and returns the port.</summary>
        public static int Start(int port, string feedPath)
        {
            string[][] feed = File.ReadAllLines(feedPath, Utf8).Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('|')).ToArray();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, feed)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client, string[][] feed)
        {
            HashSet<string> subscribed = new HashSet<string>();
            try
            {
                using (client)
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Utf8);
                    StreamWriter writer = new StreamWriter(client.GetStream(), Utf8) { AutoFlush = true, NewLine = "\n" };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine(line);
                        string[] words = line.Split(' ');
                        string[] keys = words.Length > 1 ? words[1].Split('|') : new string[0];
                        switch (words[0])
                        {
                            case "LOGIN":
                                if (words.Length > 2 && words[1].Length > 0 && words[2].Length > 0)
                                {
                                    writer.WriteLine("STATUS|LOGIN_SUCCESS|" + words[1]);
                                    writer.WriteLine("TIME|" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                                }
                                else
                                    writer.WriteLine("STATUS|LOGIN_FAIL|id and password must not be empty");
                                break;
                            case "SUB":
                                foreach (string key in keys)
                                    if (subscribed.Add(key))
                                        Send(writer, feed.Where(f => f[1] == key));
                                break;
                            case "UNSUB":
                                subscribed.ExceptWith(keys);
                                break;
                            case "GET":
                                string[] dts = words[1].Split(',');
                                Send(writer, feed.Where(f => dts.Contains(f[0]) && words.Skip(2).All(w => f.Skip(1).Contains(w))));
                                break;
                            case "RECOVER":
                                List<string[]> lines = feed.Where(f => f[0] == "40015" && f[1] == words[1]
                                    && string.CompareOrdinal(f[2], words[2]) >= 0 && string.CompareOrdinal(f[2], words[3]) <= 0).ToList();
                                writer.WriteLine("40002|" + words[1] + "|0|" + lines.Count);
                                Send(writer, lines);
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The client closed the connection.
            }
        }

        private static void Send(StreamWriter writer, IEnumerable<string[]> lines)
        {
            foreach (string[] line in lines)
                writer.WriteLine(string.Join("|", line));
        }
    }
}
