// Stand-in for the vendor's quote client class QuoteCom: it talks to the stand-in quote server
// (stubs/QuoteServer) in text lines over TCP, keeps the latest packet per DT and key, and answers
// the look-ups from what has come. Only the members that QuoteComPlus calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Intelligence
{
    public class QuoteCom : IDisposable
    {
        private static readonly Encoding Utf8 = new UTF8Encoding(false);
        private static readonly object LogLock = new object();
        private readonly string path;
        private readonly Dictionary<ushort, Dictionary<string, PackageBase>> cache = new Dictionary<ushort, Dictionary<string, PackageBase>>();
        private TcpClient tcp;
        private StreamWriter writer;
        private volatile bool loggedIn;

        public event OnQRcvMessage_EventHandler OnRcvMessage;
        public event OnQGetStatus_EventHandler OnGetStatus;
        public event OnQRcvServerTime_EventHandler OnRcvServerTime;

        public string Host { get; private set; }
        public ushort Port { get; private set; }
        public bool FQDebugLog { get; set; }

        public QuoteCom(string host, ushort port, string appName, string serviceKey, string path)
        {
            Host = host;
            Port = port;
            this.path = path;
        }

        public void WriterLog(string text)
        {
            if (!FQDebugLog)
                return;
            lock (LogLock)
                File.AppendAllText(Path.Combine(path, "QuoteCom.log"), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff ") + text + Environment.NewLine);
        }

        #region connection
        public void Connect(string host, ushort port)
        {
            Dispose();
            Host = host;
            Port = port;
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (Exception ex)
            {
                client.Close();
                RaiseStatus(COM_STATUS.CONNECT_FAIL, ex.Message);
                return;
            }
            writer = new StreamWriter(client.GetStream(), Utf8) { AutoFlush = true, NewLine = "\n" };
            tcp = client;
            StreamReader reader = new StreamReader(client.GetStream(), Utf8);
            new Thread(() => Read(client, reader)) { IsBackground = true }.Start();
            RaiseStatus(COM_STATUS.CONNECT_READY, host + ":" + port);
        }

        public short Login(string id, string pwd, char c)
        {
            return Send("LOGIN " + id + " " + pwd, false);
        }

        public void Dispose()
        {
            TcpClient client = tcp;
            tcp = null;
            loggedIn = false;
            if (client != null)
                client.Close();
        }

        private short Send(string line, bool needLogin = true)
        {
            if (tcp == null)
                return -1;
            if (needLogin && !loggedIn)
                return -2;
            try
            {
                lock (writer)
                    writer.WriteLine(line);
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        private void Read(TcpClient client, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    Receive(line);
            }
            catch (Exception)
            {
            }
            if (tcp == client)
                Dispose();
        }

        private void Receive(string line)
        {
            string[] parts = line.Split(new[] { '|' }, 3);
            if (parts[0] == "STATUS")
            {
                COM_STATUS status = (COM_STATUS)Enum.Parse(typeof(COM_STATUS), parts[1]);
                if (status == COM_STATUS.LOGIN_SUCCESS)
                    loggedIn = true;
                RaiseStatus(status, parts.Length > 2 ? parts[2] : "");
                return;
            }
            if (parts[0] == "TIME")
            {
                if (OnRcvServerTime != null)
                    OnRcvServerTime(this, DateTime.ParseExact(parts[1], "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                return;
            }
            PackageBase package = PackageBase.Parse(line);
            lock (cache)
            {
                if (!cache.ContainsKey(package.DT))
                    cache[package.DT] = new Dictionary<string, PackageBase>();
                cache[package.DT][package.Key] = package;
            }
            if (OnRcvMessage != null)
                OnRcvMessage(this, package);
        }

        private void RaiseStatus(COM_STATUS status, string text)
        {
            if (OnGetStatus != null)
                OnGetStatus(this, status, Utf8.GetBytes(text));
        }
        #endregion

        #region subscriptions
        private static string[] Split(string list)
        {
            return (list ?? "").Split(new[] { '|', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        private short Sub(string command, string list)
        {
            string[] keys = Split(list);
            if (keys.Length == 0)
                return -8;
            return Send(command + " " + string.Join("|", keys));
        }

        public short SubQuotes(string list)
        {
            if (Split(list).Any(s => !s.StartsWith("TW.")))
                return -4;
            return Sub("SUB", list);
        }
        public short UnsubQuote(string id) { return Sub("UNSUB", id); }
        public short UnsubQuotes(string list) { return Sub("UNSUB", list); }
        public short SubQuotesMatch(string list) { return Sub("SUB", list); }
        public short UnSubQuotesMatch(string list) { return Sub("UNSUB", list); }
        public short SubQuotesDepth(string list) { return Sub("SUB", list); }
        public short UnSubQuotesDepth(string list) { return Sub("UNSUB", list); }
        public short SubQuote(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string fullcomid) { return Sub("SUB", fullcomid); }
        public short SubQuote(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            return SubQuote(exchange, flag, GenForeignFullComID(exchange, flag, comid, comym, day, cp, strikeprice, comym2));
        }
        public short UnSubQuote(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string fullcomid) { return Sub("UNSUB", fullcomid); }
        public short SubQuoteIndex(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string comid) { return Sub("SUB", comid); }
        public short UnSubQuoteIndex(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string comid) { return Sub("UNSUB", comid); }
        public short SubQuotesIndex() { return Sub("SUB", "INDEX"); }
        public short UnSubQuotesIndex() { return Sub("UNSUB", "INDEX"); }
        public short SubQuotesNewIndex() { return Sub("SUB", "NEWINDEX"); }
        public short UnSubQuotesNewIndex() { return Sub("UNSUB", "NEWINDEX"); }
        public short SubQuotesAvgIndex() { return Sub("SUB", "AVGINDEX"); }
        public short UnSubQuotesAvgIndex() { return Sub("UNSUB", "AVGINDEX"); }
        #endregion

        #region requests
        private short Get(string dts, params string[] words)
        {
            if (words.Any(w => string.IsNullOrEmpty(w)))
                return -8;
            return Send(string.Join(" ", new[] { "GET", dts }.Concat(words)));
        }

        public short RetriveQuoteList() { return Get("5005,20008"); }
        public short RetriveQuoteListPM() { return Get("20008", "PM"); }
        public short RetriveClosePrice() { return Get("20026"); }
        public short RetriveLastPrice(string symbol) { return Get("20020", symbol); }
        public short RetriveProductTSE() { return Get("30001", "TSE"); }
        public short RetriveProductOTC() { return Get("30001", "OTC"); }
        public short RetriveWarrantInfo() { return Get("30002"); }
        public short RetriveWarrantPrice() { return Get("30003"); }
        public short RetriveLastIndex(IdxKind kind) { return Get("20023", kind.ToString()); }
        public short RetriveQuoteList(MARKET_EXCHANGE exchange, MARKET_FLAG flag) { return Get("40003", exchange.ToString(), flag.ToString()); }
        public short LoadProductForeighSvXML() { return Get("1805"); }

        public short RetriveLastPriceStock(string list)
        {
            string[] ids = Split(list);
            if (ids.Length == 0)
                return -8;
            short ret = 0;
            foreach (string id in ids)
                ret = Get("30003", id);
            return ret;
        }

        public short RetriveLastPrice(MARKET_EXCHANGE exchange, MARKET_FLAG flag, FOREIGN_SESSION session, string fullcomid, int count)
        {
            return Get("40020", fullcomid);
        }

        public short RetriveLastPrice(MARKET_EXCHANGE exchange, MARKET_FLAG flag, FOREIGN_SESSION session, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            return Get("40020", GenForeignFullComID(exchange, flag, comid, comym, day, cp, strikeprice, comym2));
        }

        public short RetriveRecover(string symbol, string stime, string etime)
        {
            if (string.IsNullOrEmpty(symbol))
                return -8;
            if (!Regex.IsMatch(stime ?? "", "^[0-9]{4}$") || !Regex.IsMatch(etime ?? "", "^[0-9]{4}$"))
                return -7;
            return Send("RECOVER " + symbol + " " + stime + " " + etime);
        }
        #endregion

        #region look-ups
        private List<PackageBase> Cached(ushort dt)
        {
            lock (cache)
                return cache.ContainsKey(dt) ? cache[dt].Values.ToList() : null;
        }

        private T Find<T>(ushort dt, string key) where T : PackageBase
        {
            List<PackageBase> all = Cached(dt);
            return all == null ? null : all.FirstOrDefault(p => p.Key == key) as T;
        }

        private List<T> Matching<T>(ushort dt, Func<PackageBase, bool> match) where T : PackageBase
        {
            List<PackageBase> all = Cached(dt);
            return all == null ? null : all.Where(match).OfType<T>().ToList();
        }

        private List<string> Keys(ushort dt, Func<PackageBase, bool> match)
        {
            List<PackageBase> all = Cached(dt);
            return all == null ? null : all.Where(match).Select(p => p.Key).ToList();
        }

        private int ProductField(string symbol, int index)
        {
            int value;
            PI20008 product = GetProdcutBase(symbol);
            return product != null && int.TryParse(product.Field(index), out value) ? value : -1;
        }

        public PI20008 GetProdcutBase(string symbol) { return Find<PI20008>(20008, symbol); }

        public PI20008 GetProdcutBasePM(string symbol)
        {
            PI20008 product = GetProdcutBase(symbol);
            return product != null && product.Field(4) == "PM" ? product : null;
        }

        public int GetPriceDecimal(string symbol) { return ProductField(symbol, 1); }
        public int GetStrikePriceDecimal(string symbol) { return ProductField(symbol, 2); }
        public int AskTaifexSession(string symbol) { return ProductField(symbol, 3); }

        public List<string> GetProductBaseListPM(string comid)
        {
            return Keys(20008, p => p.Field(0) == comid && p.Field(4) == "PM");
        }

        public List<string> GetProductListTSC() { return Keys(30001, p => p.Field(0) == "TSE"); }
        public List<string> GetProductListOTC() { return Keys(30001, p => p.Field(0) == "OTC"); }
        public PI30001 GetProductSTOCK(string stkno) { return Find<PI30001>(30001, stkno); }

        public List<PI30002> GetWarrantList(Security_Market market)
        {
            string name = market.ToString().Substring("WARRANT_".Length);
            return Matching<PI30002>(30002, p => p.Field(0) == name);
        }

        public PI30002 GetWarrantInfo(string warrantid) { return Find<PI30002>(30002, warrantid); }
        public List<PI30002> GetWarrantTargetStock(string targetstock) { return Matching<PI30002>(30002, p => p.Field(1) == targetstock); }
        public PI30003 GetWarrantPrice(string warrantid) { return Find<PI30003>(30003, warrantid); }

        public List<PI40003> GetProductList(MARKET_EXCHANGE exchange, MARKET_FLAG flag, FOREIGN_SESSION session, int defaultmon, string special)
        {
            return Matching<PI40003>(40003, p => p.Field(0) == exchange.ToString() && p.Field(1) == flag.ToString() && p.Field(2) == session.ToString());
        }

        public List<string> GetComidList(MARKET_EXCHANGE exchange, MARKET_FLAG flag, FOREIGN_SESSION session)
        {
            List<PI40003> list = GetProductList(exchange, flag, session, 0, "");
            return list == null ? null : list.Select(p => p.Comid).Distinct().ToList();
        }

        public PI40003 GetProdcutBase(MARKET_EXCHANGE exchange, MARKET_FLAG flag, FOREIGN_SESSION session, string fullcomid)
        {
            return Find<PI40003>(40003, fullcomid);
        }

        public List<string> GetComYM(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string comid)
        {
            List<PI40003> list = Matching<PI40003>(40003, p => p.Field(0) == exchange.ToString() && p.Field(1) == flag.ToString() && p.Field(3) == comid);
            return list == null || list.Count == 0 ? null : list.Select(p => p.Field(4)).Distinct().ToList();
        }

        public List<string> GetProductBaseList() { return Keys(1805, p => true); }
        public PT01805 GetProductBase(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string symbol) { return Find<PT01805>(1805, symbol); }
        #endregion

        #region foreign symbols
        public string GenForeignFullComID(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            return string.Join(",", comid, comym, comym2, day, cp, strikeprice);
        }

        public short AnalysisFSymbol(MARKET_EXCHANGE exchange, MARKET_FLAG flag, string fullcomid, out BasicSymbol symbol)
        {
            string[] parts = (fullcomid ?? "").Split(',');
            symbol = null;
            if (parts.Length != 6)
                return -1;
            symbol = new BasicSymbol { ComID = parts[0], ComYM = parts[1], ComYM2 = parts[2], Day = parts[3], CP = parts[4], StrikePrice = parts[5] };
            return 0;
        }
        #endregion
    }
}
