/*
 * Test support: a single quote server for the whole test process, listening on a free loopback
 * port with a fixed feed, and a Client wrapper that turns QuoteComPlus's status, message and
 * recover events into text lines. Answers from the server can come after a call has returned, so
 * tests poll those lines with Saw, Count and Until instead of reading them at once. LoggedIn
 * connects and logs in, and hands the client back only after the login answer has been seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Intelligence;

namespace QuoteComPlusTests
{
    /// <summary>The stand-in quote server, started once in this process with the tests' feed.</summary>
    static class Server
    {
        /// <summary>
        /// Each line is DT|key|fields. The server matches SUB and RECOVER against the key column,
        /// and GET against the DT plus any extra words found anywhere after the DT; it skips lines
        /// that start with #. The 20023 lines carry TYPE or MARKET as their first field so that a
        /// GET with that word finds them.
        /// </summary>
        const string Feed = @"# products
20008|TW.TAIFEX.TXF1|TXF|2|3|1
20008|TW.TAIFEX.KM41|KM4|1|0|2|PM
20008|TW.TAIFEX.KM42|KM4|1|0|2|PM
5005|TW.TAIFEX|quote list
20026|TW.TAIFEX.TXF1|close 17000
20020|TW.TAIFEX.TXF1|last 17010
20020|TW.TAIFEX.MXF1|last 17020
20022|TW.TAIFEX.MXF1|match 5
20021|TW.TAIFEX.TE1|trial 900
20070|2330|depth 600
20020|2330|match 601
20023|INDEX|TYPE|TSE index 23000
20023|NEWINDEX|MARKET|new index 100
20023|AVGINDEX|MARKET|average index 50
20023|TAIEX|MARKET|market index 23000
30001|2330|TSE|TSMC
30001|2317|TSE|Hon Hai
30001|6488|OTC|GlobalWafers
30002|03001P|TSE|2330|TSMC put
30002|70001U|OTC|6488|GW call
30002|04001C|STOCK|2330|TSMC stock warrant
30003|03001P|1.25
30003|2330|600
30003|2317|100
40015|TW.TAIFEX.TXF1|0845|r1
40015|TW.TAIFEX.TXF1|0900|r2
40015|TW.TAIFEX.TXF1|0930|r3
40003|NQ,202612,,,,|CME|FUTURE|EC|NQ|202612|Nasdaq Dec
40003|NQ,202703,,,,|CME|FUTURE|EC|NQ|202703|Nasdaq Mar
40003|ES,202612,,,,|CME|FUTURE|EC|ES|202612|S&P Dec
40020|ES,202612,,,,|ES last 6000
40020|YM,202612,,,,|YM last 44000
40021|NQ,202612,,,,|NQ tick 21000
40022|CL,202612,202703,,,|CL spread 0.5
40060|HSI|HSI index 20000
1805|SGX.CN|A50
1805|SGX.TW|MSCI TW
";
        /// <summary>
        /// Start passes port 0, so the operating system picks a free port, and the port it picked
        /// is kept for every test.
        /// </summary>
        public static readonly int Port = Start();

        static int Start()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Feed);
            return QuoteServer.Start(0, path);
        }
    }

    /// <summary>A QuoteComPlus with its events recorded as text lines.</summary>
    sealed class Client : IDisposable
    {
        public readonly QuoteComPlus Quote = new QuoteComPlus();
        readonly List<string> events = new List<string>();

        public Client()
        {
            Quote.OnGetStatus += (status, text) => Add((COM_STATUS)status + " " + text);
            Quote.OnRcvMessage += (dt, text) => Add(dt + " " + text);
            Quote.OnRecoverStatus += (topic, status, count) => Add("Recover " + topic + " " + status + " " + count);
        }

        /// <summary>Connects to the stand-in server, logs in as <paramref name="id"/> and waits for the answer.</summary>
        public static Client LoggedIn(string id = "user")
        {
            Client client = new Client();
            // The port is cast to short unchecked, so a port above 32767 becomes negative; for
            // example, 40000 becomes -25536.
            client.Quote.Connect("127.0.0.1", unchecked((short)Server.Port));
            client.Quote.Login(id, "pw");
            Xunit.Assert.True(client.Saw("LOGIN_SUCCESS " + id));
            return client;
        }

        public void Add(string e)
        {
            lock (events)
                events.Add(e);
        }

        public int Count(string e)
        {
            // Lines are matched by ordinal prefix, so "CONNECT_FAIL " counts every failure
            // whatever message follows it.
            lock (events)
                return events.Count(x => x.StartsWith(e, StringComparison.Ordinal));
        }

        public bool Saw(string e, int times = 1)
        {
            // Returns false after the five-second timeout instead of throwing, so callers wrap the
            // call in Assert.True.
            return Until(() => Count(e) >= times);
        }

        public static bool Until(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > 5000)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Quote.Dispose();
        }
    }
}
