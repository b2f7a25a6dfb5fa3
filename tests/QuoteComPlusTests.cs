/*
 * Exercises QuoteComPlus end to end against the quote server on loopback, with a fresh Client for
 * each scenario. Each test checks both the short return codes and the text that the look-ups and
 * events produce. The codes pinned down here are -1 before a connection or after Dispose, -2
 * before login, -4 for a list with an entry that does not start with "TW.", -7 for a malformed
 * replay time, and 0 once a request is sent. Answers arrive on the connection's reader, so tests
 * wait with Saw or Until before reading cached data. They often wait on the last line of an
 * answer, since the server sends a feed's lines in order.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Intelligence;
using Xunit;

namespace QuoteComPlusTests
{
    public class QuoteComPlusTests
    {
        /// <summary>
        /// Binds an ephemeral loopback port and releases it at once, giving a port that a connect
        /// is expected to find closed. The port is returned as an unchecked short, as Connect takes
        /// it.
        /// </summary>
        static short DeadPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return unchecked((short)port);
        }

        /// <summary>
        /// The tests expect QuoteComPlus to write QuoteCom.log in the folder of the assembly that
        /// holds it.
        /// </summary>
        static readonly string LogPath = Path.Combine(Path.GetDirectoryName(typeof(QuoteComPlus).Assembly.Location), "QuoteCom.log");

        [Fact]
        public void ConnectAndLogin()
        {
            using (Client c = new Client())
            {
                c.Quote.Connect("127.0.0.1", unchecked((short)Server.Port));
                Assert.Equal("127.0.0.1", c.Quote.ServerHost);
                Assert.Equal(Server.Port, c.Quote.ServerPort);
                // Count is used here, not Saw, because QuoteCom raises CONNECT_READY inside
                // Connect itself, before Connect returns.
                Assert.Equal(1, c.Count("CONNECT_READY 127.0.0.1:" + Server.Port));
                // The empty password makes QuoteCom send "LOGIN alice " with nothing after the
                // last space. The server splits this into an empty third word and answers
                // LOGIN_FAIL.
                c.Quote.Login("alice", "");
                Assert.True(c.Saw("LOGIN_FAIL id and password must not be empty"));
                DateTime serverTime = default(DateTime);
                // The handler is added before the successful login, because the server sends its
                // TIME line right after LOGIN_SUCCESS.
                c.Quote.OnRcvServerTime += time => serverTime = time;
                c.Quote.Login("alice", "secret");
                Assert.True(c.Saw("LOGIN_SUCCESS alice"));
                Assert.True(Client.Until(() => serverTime != default(DateTime)));
                // The server formats its time to whole seconds, so it can lie slightly before now;
                // the range allows one minute back.
                Assert.InRange(serverTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
                // QuoteCom's WriterLog writes only when FQDebugLog is set, so this line also
                // expects QuoteComPlus to turn that on.
                Assert.Contains("Login Test alice", File.ReadAllText(LogPath));
            }
            using (Client c = new Client())
            {
                short dead = DeadPort();
                for (int i = 0; i < 3; i++)
                    c.Quote.Connect("127.0.0.1", dead);
                // QuoteCom raises CONNECT_FAIL inside Connect, so all three failures are counted
                // without waiting.
                Assert.Equal(3, c.Count("CONNECT_FAIL "));
                c.Quote.Connect("127.0.0.1", unchecked((short)Server.Port));
                // After three failed attempts, this connect to a live port is expected not to
                // happen. No CONNECT_READY appears, and a subscription gets -1, the code for no
                // connection.
                Assert.Equal(0, c.Count("CONNECT_READY 127.0.0.1:" + Server.Port));
                Assert.Equal(-1, c.Quote.SubQuotes("TW.TAIFEX.MXF1"));
            }
        }

        [Fact]
        public void QuoteSubscriptions()
        {
            using (Client c = new Client())
            {
                // QuoteCom's Send returns -1 while there is no connection, and -2 once connected
                // but not yet logged in.
                Assert.Equal(-1, c.Quote.SubQuotes("TW.TAIFEX.MXF1"));
                c.Quote.Connect("127.0.0.1", unchecked((short)Server.Port));
                Assert.Equal(-2, c.Quote.SubQuotes("TW.TAIFEX.MXF1"));
            }
            using (Client c = Client.LoggedIn())
            {
                // "MXF2" does not start with "TW.", so the whole list is refused with -4 and
                // nothing is sent.
                Assert.Equal(-4, c.Quote.SubQuotes("TW.TAIFEX.MXF1|MXF2"));
                Assert.Equal(0, c.Quote.SubQuotes("TW.TAIFEX.MXF1"));
                Assert.True(c.Saw("20020 TW.TAIFEX.MXF1|last 17020"));
                // One SUB key brings every feed line with that key, here both the 20020 and the
                // 20022 line.
                Assert.True(c.Saw("20022 TW.TAIFEX.MXF1|match 5"));
                Assert.Equal(0, c.Quote.SubQuote("TW.TAIFEX.TE1"));
                Assert.True(c.Saw("20021 TW.TAIFEX.TE1|trial 900"));
                c.Quote.UnsubQuotes("TW.TAIFEX.MXF1");
                c.Quote.SubQuotes("TW.TAIFEX.MXF1");
                // UNSUB removes the key from the server's set for this connection, so subscribing
                // again resends it. Saw with 2 counts both deliveries.
                Assert.True(c.Saw("20020 TW.TAIFEX.MXF1|last 17020", 2));

                c.Quote.SubQuotesStock("2330");
                Assert.True(c.Saw("20070 2330|depth 600"));
                // The index packets come after the stock's, so by then both subscriptions are answered.
                c.Quote.SubQuotesIndex();
                c.Quote.SubQuotesNewIndex();
                c.Quote.SubQuotesAvgIndex();
                Assert.True(c.Saw("20023 INDEX|TYPE|TSE index 23000"));
                Assert.True(c.Saw("20023 NEWINDEX|MARKET|new index 100"));
                Assert.True(c.Saw("20023 AVGINDEX|MARKET|average index 50"));
                // The server sends a key's lines only when the key first enters the connection's
                // set, so a count of one holds even if 2330 was named by more than one SUB.
                Assert.Equal(1, c.Count("20070 2330|depth 600"));
                // GET 20023 returns every 20023 line with the kind word among its fields. TAIEX is
                // the line this call is expected to add.
                c.Quote.RetriveLastIndex("2");
                Assert.True(c.Saw("20023 TAIEX|MARKET|market index 23000"));
            }
        }

        [Fact]
        public void QuoteListAndProductBase()
        {
            using (Client c = Client.LoggedIn())
            {
                Assert.Equal(0, c.Quote.RetriveQuoteList());
                Assert.True(c.Saw("20008 TW.TAIFEX.TXF1|TXF|2|3|1"));
                // The product is expected as the packet's text, which is everything after "DT|".
                Assert.Equal("TW.TAIFEX.TXF1|TXF|2|3|1", c.Quote.GetProdcutBase("TW.TAIFEX.TXF1"));
                // The fields after the key are TXF, 2, 3 and 1, so fields 1, 2 and 3 give the
                // price decimals 2, the strike decimals 3 and the session 1.
                Assert.Equal(2, c.Quote.GetPriceDecimal("TW.TAIFEX.TXF1"));
                Assert.Equal(3, c.Quote.GetStrikePriceDecimal("TW.TAIFEX.TXF1"));
                Assert.Equal(1, c.Quote.AskTaifexSession("TW.TAIFEX.TXF1"));
                Assert.Equal(0, c.Quote.RetriveClosePrice());
                Assert.True(c.Saw("20026 TW.TAIFEX.TXF1|close 17000"));
                Assert.Equal(0, c.Quote.RetriveLastPrice("TW.TAIFEX.TXF1"));
                Assert.True(c.Saw("20020 TW.TAIFEX.TXF1|last 17010"));
            }
            using (Client c = Client.LoggedIn())
            {
                Assert.Equal(0, c.Quote.RetriveQuoteListPM());
                // Waits on KM42, the last PM line in the feed. Lines reach the client in feed
                // order over one connection, so KM41 is already cached by then.
                Assert.True(Client.Until(() => c.Quote.GetProductBasePM("TW.TAIFEX.KM42") != ""));
                Assert.Equal("TW.TAIFEX.KM41|KM4|1|0|2|PM", c.Quote.GetProductBasePM("TW.TAIFEX.KM41"));
                Assert.Equal("TW.TAIFEX.KM41|TW.TAIFEX.KM42", c.Quote.GetProductBaseListPM("KM4"));
            }
        }

        [Fact]
        public void StockProducts()
        {
            using (Client c = Client.LoggedIn())
            {
                // With no 30001 packet cached yet, the list is expected as null.
                Assert.Null(c.Quote.GetProductListTSC());
                c.Quote.RetriveProductTSE();
                Assert.True(Client.Until(() => c.Quote.GetProductListTSC() == "2330;2317"));
                // With 30001 data cached but no OTC entry, the list is expected as "" rather than
                // null.
                Assert.Equal("", c.Quote.GetProductListOTC());
                c.Quote.RetriveProductOTC();
                Assert.True(Client.Until(() => c.Quote.GetProductListOTC() == "6488"));
                Assert.Equal("2330|TSE|TSMC", c.Quote.GetProductSTOCK("2330"));
                // RetriveLastPriceStock sends one GET 30003 per id. The wait below is on 2317, the
                // second id, so the 2330 line is already cached when it is read.
                Assert.Equal(0, c.Quote.RetriveLastPriceStock("2330;2317"));
                Assert.True(Client.Until(() => c.Quote.GetWarrantPrice("2317") == "2317|100"));
                Assert.Equal("2330|600", c.Quote.GetWarrantPrice("2330"));
            }
        }

        [Fact]
        public void Warrants()
        {
            using (Client c = Client.LoggedIn())
            {
                // Unlike the stock product lists, an empty warrant list is expected as "" even
                // before any 30002 data has arrived.
                Assert.Equal("", c.Quote.GetWarrantList("0"));
                c.Quote.RetriveWarrantInfo();
                // The market numbers follow the order of Security_Market: 0 is TSE, 1 is OTC and 2
                // is STOCK.
                Assert.True(Client.Until(() => c.Quote.GetWarrantList("2") == "04001C|STOCK|2330|TSMC stock warrant"));
                Assert.Equal("03001P|TSE|2330|TSMC put", c.Quote.GetWarrantList("0"));
                Assert.Equal("70001U|OTC|6488|GW call", c.Quote.GetWarrantList("1"));
                Assert.Equal("70001U|OTC|6488|GW call", c.Quote.GetWarrantInfo("70001U"));
                Assert.Equal("", c.Quote.GetWarrantInfo("99999X"));
                // Both warrants whose target stock is 2330 come back joined with no separator.
                Assert.Equal("03001P|TSE|2330|TSMC put04001C|STOCK|2330|TSMC stock warrant", c.Quote.GetWarrantTargetStock("2330"));
                c.Quote.RetriveWarrantPrice();
                Assert.True(Client.Until(() => c.Quote.GetWarrantPrice("03001P") == "03001P|1.25"));
                // An unknown warrant gets a fixed not-found message instead of "".
                Assert.Equal("查無資料,可能未連線/未下載/無此商品!!", c.Quote.GetWarrantPrice("99999X"));
            }
        }

        [Fact]
        public void Replay()
        {
            using (Client c = Client.LoggedIn())
            {
                // "900" has three digits and fails the four-digit time check, so -7 is returned
                // and nothing is sent.
                Assert.Equal(-7, c.Quote.RetriveRecover("TW.TAIFEX.TXF1", "900", "0930"));
                // The server compares times as ordinal strings, inclusive at both ends. So 0845
                // falls before 0850 and is left out, while 0900 and 0930 are sent. The header
                // 40002 line with status 0 and count 2 comes first and is reported as a recover
                // event.
                Assert.Equal(0, c.Quote.RetriveRecover("TW.TAIFEX.TXF1", "0850", "0930"));
                Assert.True(c.Saw("Recover TW.TAIFEX.TXF1 0 2"));
                Assert.True(c.Saw("40015 TW.TAIFEX.TXF1|0900|r2"));
                Assert.True(c.Saw("40015 TW.TAIFEX.TXF1|0930|r3"));
                Assert.Equal(0, c.Count("40015 TW.TAIFEX.TXF1|0845|r1"));
            }
        }

        [Fact]
        public void ForeignSymbols()
        {
            using (Client c = new Client())
            {
                // QuoteCom joins comid, comym, comym2, day, cp and strike with commas, giving
                // "NQ,202612,202703,15,C,21000".
                string id = c.Quote.GenForeignFullComID("3", "1", "NQ", "202612", "15", "C", "21000", "202703");
                // The six parts are expected numbered 1 to 6 in BasicSymbol order, each followed
                // by "|".
                Assert.Equal("1=NQ|2=202612|3=202703|4=15|5=C|6=21000|", c.Quote.AnalysisFSymbol("3", "1", id));
                // "NQ" has one part instead of six, so QuoteCom's AnalysisFSymbol returns -1 and
                // the text is expected to be "".
                Assert.Equal("", c.Quote.AnalysisFSymbol("3", "0", "NQ"));
            }
        }

        [Fact]
        public void ForeignQuotesAndData()
        {
            using (Client c = Client.LoggedIn())
            {
                Assert.Equal(0, c.Quote.RetriveQuoteList("3"));
                // The comids come from field 3 of the cached 40003 lines with duplicates removed,
                // so NQ, NQ, ES gives "NQ|ES".
                Assert.True(Client.Until(() => c.Quote.GetComidList("3", "0", "0") == "NQ|ES"));
                string nl = Environment.NewLine;
                // Each product line is followed by a newline, and the trailing "NQ" argument is
                // expected to keep only NQ products.
                Assert.Equal("NQ,202612,,,,|CME|FUTURE|EC|NQ|202612|Nasdaq Dec" + nl + "NQ,202703,,,,|CME|FUTURE|EC|NQ|202703|Nasdaq Mar" + nl,
                    c.Quote.GetProductList("3", "0", "0", "NQ"));
                // The distinct values of field 4 (the contract month) are joined with ";".
                Assert.Equal("202612;202703", c.Quote.GetComYM("3", "0", "NQ"));
                Assert.Equal("ES,202612,,,,|CME|FUTURE|EC|ES|202612|S&P Dec", c.Quote.GetProdcutBase("3", "0", "0", "ES,202612,,,,"));
                Assert.Equal("", c.Quote.GetProdcutBase("3", "0", "0", "ZZ,202612,,,,"));

                Assert.Equal(0, c.Quote.SubQuote("3", "0", "ES,202612,,,,"));
                Assert.True(c.Saw("40020 ES,202612,,,,|ES last 6000"));
                // With an empty day, cp, strike and comym2, the join gives "NQ,202612,,,,", which
                // matches the key used in the feed.
                Assert.Equal(0, c.Quote.SubQuote("3", "0", "NQ", "202612", "", "", ""));
                Assert.True(c.Saw("40021 NQ,202612,,,,|NQ tick 21000"));
                // Passing comym2 puts it third: "CL,202612,202703,,,".
                Assert.Equal(0, c.Quote.SubQuote("7", "3", "CL", "202612", "", "", "", "202703"));
                Assert.True(c.Saw("40022 CL,202612,202703,,,|CL spread 0.5"));
                Assert.Equal(0, c.Quote.SubQuoteIndex("2", "0", "HSI"));
                Assert.True(c.Saw("40060 HSI|HSI index 20000"));
                Assert.Equal(0, c.Quote.RetriveLastPrice("3", "0", "0", "ES,202612,,,,"));
                // The subscription above already delivered this line once, so the GET brings it a
                // second time.
                Assert.True(c.Saw("40020 ES,202612,,,,|ES last 6000", 2));
                Assert.Equal(0, c.Quote.RetriveLastPrice("3", "0", "0", "YM", "202612", "", "", ""));
                Assert.True(c.Saw("40020 YM,202612,,,,|YM last 44000"));

                c.Quote.LoadProductForeighSvXML();
                // The 1805 packets are cached under their key, and the two keys are joined with
                // "|".
                Assert.True(Client.Until(() => c.Quote.GetProductBaseList() == "SGX.CN|SGX.TW"));
                Assert.Equal("SGX.TW|MSCI TW", c.Quote.GetProductBase("1", "0", "SGX.TW"));
                Assert.Equal("", c.Quote.GetProductBase("1", "0", "SGX.ZZ"));
            }
        }

        [Fact]
        public void MessagesLogAndDispose()
        {
            using (Client c = Client.LoggedIn())
            {
                Assert.Equal("非TW.開頭", c.Quote.GetSubQuoteMsg(-4));
                // A code with no message of its own gets a generic one that ends with the code.
                Assert.Equal("[其它]錯誤代碼: 9", c.Quote.GetSubQuoteMsg(9));
                string marker = Guid.NewGuid().ToString();
                // A fresh Guid makes the line unique in a log file shared by other tests and
                // earlier runs.
                c.Quote.WriteLog(marker);
                Assert.Contains(marker, File.ReadAllText(LogPath));
                // The test expects Dispose to clear the quotecom field. The old QuoteCom then
                // returns -1, because it has no connection anymore.
                QuoteCom client = c.Quote.quotecom;
                c.Quote.Dispose();
                Assert.Null(c.Quote.quotecom);
                Assert.Equal(-1, client.SubQuotes("TW.TAIFEX.MXF1"));
            }
        }
    }
}
