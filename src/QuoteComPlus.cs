/*
 * Wraps a QuoteCom market-data client as a COM-visible object that turns the client's callbacks
 * into its own events and the client's results into plain strings. The constructor creates the
 * client and hooks its status, message and server-time callbacks. Those handlers decode each
 * callback and raise this class's events, and replay start packets also raise the recover event.
 * Connect comes before Login, which resets the connect-attempt counter, and most other public
 * methods forward to the same single quotecom instance. One-character exchange, market and session
 * codes pass through GetExchangeEnum, GetMarketFlag and GetSessionFlag, each of which falls back
 * to a default for an unknown code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.IO;
using System.Linq;

namespace Intelligence
{
    /// <summary>
    /// The fixed Guid gives the class a stable COM identity. AutoDual exposes its public methods
    /// and properties through a dual interface that is laid out from those members, so reordering
    /// or removing them can break early-bound clients. ComSourceInterfaces lets COM clients receive
    /// OnGetStatus, OnRcvMessage, OnRcvServerTime and OnRecoverStatus through IQuoteComEvent.
    /// </summary>
    [Guid("3EA88EAC-D889-4935-AE0A-90E686E109CE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IQuoteComEvent))]
    public class QuoteComPlus : IDisposable
    {
        private const string Prod_WarrantInfo = "TSEWarrantInfo.xml";
        private const string Prod_WarrantPrice = "TSEWarrantPrice.xml";
        private const string Prod_StockPrice = "TSEStockPrice.xml";
        const string PRODUCT_BASE_FUT = "TW.TAIFEX.P08.Sv";
        const string PRODUCT_BASE_OPT = "TW.TAIFEX.OP08.Sv";

        /// <summary>
        /// Every call goes through this single client. Init creates it, and Dispose disposes it and
        /// sets it to null. It is public, so outside code can also call the client directly or
        /// replace it.
        /// </summary>
        public QuoteCom quotecom = null;
        /// <summary>
        /// These are the backing delegates for the four public events. The add and remove accessors
        /// update them with a compare-and-swap loop, and the private callback handlers invoke them.
        /// A null field means nobody has subscribed.
        /// </summary>
        OnPQGetStatus_EventHandler OnPQGetStatus;
        OnPQRcvMessage_EventHandler OnPQRcvMessage;
        OnPQRcvServerTime_EventHandler OnPQRcvServerTime;
        OnPQRecover_EvenHandler OnPQRecover;
        /// <summary>
        /// Counts the Connect calls that reached quotecom.Connect since construction or since Login
        /// last ran. Connect stops calling the client once this reaches 3.
        /// </summary>
        private int recontime = 0; //重連次數
        /// <summary>
        /// Host and Port hold the values last passed to Connect, with Port already converted to
        /// ushort. ServerHost and ServerPort instead read what the client itself reports.
        /// </summary>
        public string Host = null;
        public ushort Port = 0;
        private string _ID = null;
        private string _PWD = null;
        [ComVisible(true)]
        private MARKET_EXCHANGE IntellExe;
        private MARKET_FLAG IntellMarket;
        private FOREIGN_SESSION IntellSession;
        public short bp;
        /// <summary>
        /// Decodes the status message bytes handed to OnQuoteGetStatus into the string passed to
        /// OnGetStatus subscribers.
        /// </summary>
        private UTF8Encoding utf8_encoder = new UTF8Encoding();
        private string ustrDelimiter = " ";
        #region "loadProduct"
        //讀入的基本資料,即代碼轉換檔 Key:套餐代號_Symbol,後續再考慮會否影響效能及刪除不需要的商品
        private Dictionary<string, PI20008> _Map_ProductBase = new Dictionary<string, PI20008>();
        //讀入 XML TSEStockInfo 所有商品Key: SecNo資料 =來源: 交易所(TAIFEX)
        private Dictionary<string, PI30001> _Map_Product_T30 = new Dictionary<string, PI30001>();
        //讀入 XML TSEStockInfo 所有商品Key: SecNo資料 = 來源: 櫃買中心(僅支援興櫃商品)
        Dictionary<string, PI30001> _Map_Product_OT30 = new Dictionary<string, PI30001>();
        //讀入 XML WarrantInfo 所有TSE商品Key: WarrentID
        private Dictionary<string, PI30002> _Map_Warrant_TSE = new Dictionary<string, PI30002>();
        //讀入 XML WarrantInfo 所有OTC商品Key: WarrentID
        private Dictionary<string, PI30002> _Map_Warrant_OTC = new Dictionary<string, PI30002>();
        // 讀入 XML WarrantInfo 所有STOCK商品Key:台股股票代號 value:List<PI30002>
        private Dictionary<string, List<PI30002>> _Map_Warrant_STK = new Dictionary<string, List<PI30002>>();
        //讀入 XML WarrantPrice 所有Key: WarrentID
        private Dictionary<string, PI30003> _Map_Warrant_Price = new Dictionary<string, PI30003>();
        //讀入 XML 台股商品報價檔
        private Dictionary<string, PI30003> _Map_Stock_Price = new Dictionary<string, PI30003>();
        #endregion
        #region "定義事件的delegate FirstConn":
        //定義事件的delegate FirstConn
        public event OnPQGetStatus_EventHandler OnGetStatus
        {
            // Adds a handler without a lock. The accessor reads the current delegate, combines it
            // with value, and stores the result only if the field still holds what was read.
            // Example: the field holds A and two threads add B and C at once. One CompareExchange
            // stores A+B; the other gets A+B back instead of A, loops, and stores A+B+C, so
            // neither handler is lost.
            add
            {
                // The field is read once here. Each later iteration starts from the value
                // CompareExchange returned, which is already the field's current content, so no
                // second read is needed.
                OnPQGetStatus_EventHandler _GetStatus = OnPQGetStatus;
                OnPQGetStatus_EventHandler assumed;
                do
                {
                    assumed = _GetStatus;
                    OnPQGetStatus_EventHandler _temp = (OnPQGetStatus_EventHandler)Delegate.Combine(assumed, value);
                    // CompareExchange returns the field's value from before the call. That value
                    // equals assumed only when the swap happened, which is what ends the loop.
                    _GetStatus = System.Threading.Interlocked.CompareExchange(ref OnPQGetStatus, _temp, assumed);
                } while (_GetStatus != assumed);
            }
            // Removal uses the same loop with Delegate.Remove. Delegate.Remove drops the last
            // occurrence of value from the invocation list and returns the list unchanged when
            // value is absent. Removing the only handler leaves the field null, which the raise
            // sites treat as having no subscriber.
            remove
            {
                OnPQGetStatus_EventHandler _GetStatus = OnPQGetStatus;
                OnPQGetStatus_EventHandler assumed;
                do
                {
                    assumed = _GetStatus;
                    OnPQGetStatus_EventHandler _temp = (OnPQGetStatus_EventHandler)Delegate.Remove(assumed, value);
                    _GetStatus = System.Threading.Interlocked.CompareExchange(ref OnPQGetStatus, _temp, assumed);
                } while (_GetStatus != assumed);
            }
        }
        //定義事件的delegate OnRcvMessage
        public event OnPQRcvMessage_EventHandler OnRcvMessage
        {
            // The message event's add accessor repeats the lock-free loop. OnQuoteRcvMessage
            // invokes this delegate once per packet, passing the packet type and its text.
            add
            {
                OnPQRcvMessage_EventHandler _RcvMessage = OnPQRcvMessage;
                OnPQRcvMessage_EventHandler assumed;
                do
                {
                    assumed = _RcvMessage;
                    OnPQRcvMessage_EventHandler _temp = (OnPQRcvMessage_EventHandler)Delegate.Combine(assumed, value);
                    _RcvMessage = System.Threading.Interlocked.CompareExchange(ref OnPQRcvMessage, _temp, assumed);
                } while (_RcvMessage != assumed);
            }
            // Same remove loop. Once the last handler is gone, OnQuoteRcvMessage writes a log line
            // for each packet instead of raising the event.
            remove
            {
                OnPQRcvMessage_EventHandler _RcvMessage = OnPQRcvMessage;
                OnPQRcvMessage_EventHandler assumed;
                do
                {
                    assumed = _RcvMessage;
                    OnPQRcvMessage_EventHandler _temp = (OnPQRcvMessage_EventHandler)Delegate.Remove(assumed, value);
                    _RcvMessage = System.Threading.Interlocked.CompareExchange(ref OnPQRcvMessage, _temp, assumed);
                } while (_RcvMessage != assumed);
            }
        }
        public event OnPQRcvServerTime_EventHandler OnRcvServerTime
        {
            add
            {
                OnPQRcvServerTime_EventHandler _RcvServerTime = OnPQRcvServerTime;
                OnPQRcvServerTime_EventHandler assumed;
                do
                {
                    assumed = _RcvServerTime;
                    OnPQRcvServerTime_EventHandler _temp = (OnPQRcvServerTime_EventHandler)Delegate.Combine(assumed, value);
                    // The server-time event uses the same compare-and-swap loop.
                    // OnQuoteRcvServerTime invokes it with each time the server sends.
                    _RcvServerTime = System.Threading.Interlocked.CompareExchange(ref OnPQRcvServerTime, _temp, assumed);
                } while (_RcvServerTime != assumed);
            }
            // Removing a server-time handler uses the same retry loop. With no handler left,
            // OnQuoteRcvServerTime drops each time without logging.
            remove
            {
                OnPQRcvServerTime_EventHandler _RcvServerTime = OnPQRcvServerTime;
                OnPQRcvServerTime_EventHandler assumed;
                do
                {
                    assumed = _RcvServerTime;
                    OnPQRcvServerTime_EventHandler _temp = (OnPQRcvServerTime_EventHandler)Delegate.Remove(assumed, value);
                    _RcvServerTime = System.Threading.Interlocked.CompareExchange(ref OnPQRcvServerTime, _temp, assumed);
                } while (_RcvServerTime != assumed);
            }
        }
        public event OnPQRecover_EvenHandler OnRecoverStatus
        {
            add
            {
                OnPQRecover_EvenHandler _Recover = OnPQRecover;
                OnPQRecover_EvenHandler assumed;
                do
                {
                    assumed = _Recover;
                    OnPQRecover_EvenHandler _temp = (OnPQRecover_EvenHandler)Delegate.Combine(assumed, value);
                    // The recover event uses the same compare-and-swap loop. The packet dispatcher
                    // raises it for each replay start packet (40002).
                    _Recover = System.Threading.Interlocked.CompareExchange(ref OnPQRecover, _temp, assumed);
                } while (_Recover != assumed);
            }
            // Removal mirrors the other events. When no recover handler remains, a 40002 packet is
            // neither cast nor reported through this event, but OnRcvMessage still fires for it.
            remove
            {
                OnPQRecover_EvenHandler _Recover = OnPQRecover;
                OnPQRecover_EvenHandler assumed;
                do
                {
                    assumed = _Recover;
                    OnPQRecover_EvenHandler _temp = (OnPQRecover_EvenHandler)Delegate.Remove(assumed, value);
                    _Recover = System.Threading.Interlocked.CompareExchange(ref OnPQRecover, _temp, assumed);
                } while (_Recover != assumed);
            }
        }
        #endregion
        /// <summary>
        /// Reads straight from the client, so this throws NullReferenceException after Dispose. It
        /// reflects the client's own Host, which can differ from the public Host field that Connect
        /// sets.
        /// </summary>
        public string ServerHost
        {
            get { return quotecom.Host; }
        }
        public ushort ServerPort
        {
            get { return quotecom.Port; }
        }
        /// <summary>
        /// All setup runs through Init, so the client and its callback wiring exist before any
        /// event can be subscribed. If the client constructor throws, the exception leaves this
        /// constructor.
        /// </summary>
        public QuoteComPlus()
        {
            Init();
        }

        public bool QDebugLog = true;
        public bool FQDebugLog = true;
        //測試帳號密碼, 僅限測試
        private string ID = "YOUR_ID";
        private string Pwd = "YOUR_PASSWORD";

        #region "Init":
        //初始化QuoteCom元件
        private void Init()
        {
            // Builds the client with an empty host, port 8000 and the folder of the executing
            // assembly, then hooks three client callbacks. Connect later passes its own host and
            // port to the client.
            try
            {
                //測試環境設定
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                #region "KS行情Server"
                // The empty host and 8000 are only the values given to the constructor.
                // quotecom.Connect receives whatever Connect is called with.
                quotecom = new QuoteCom("", 8000, "API", "YOUR_SERVICE_KEY", dllPath);
                #endregion

                //設定事件事件
                quotecom.OnRcvMessage += new OnQRcvMessage_EventHandler(OnQuoteRcvMessage);
                // The handlers are hooked before any Connect call, so they are in place for the
                // first status change and the first packet.
                quotecom.OnGetStatus += new OnQGetStatus_EventHandler(OnQuoteGetStatus);
                quotecom.OnRcvServerTime += new OnQRcvServerTime_EventHandler(OnQuoteRcvServerTime);
                // Turns on the client's own debug logging. The two WriterLog calls that follow
                // record that Init ran and which folder was passed.
                quotecom.FQDebugLog = true;
                quotecom.WriterLog("Init Test");
                quotecom.WriterLog("DLLPATH = " + dllPath);
            }
            catch (Exception ex)
            {
                // Without a client there is no log to write to, so the original error is thrown.
                if (quotecom == null)
                    throw;
                // A failure after construction is logged and swallowed. The object is still built,
                // but callbacks hooked after the failing step stay unhooked, and their events
                // never fire.
                quotecom.WriterLog("QuoteTest:QuoteCom元件初始失敗!" + ex.ToString());
            }
        }
        #endregion
        #region "QuoteCom 事件":
        /// <summary>
        /// Callback 取得 QuoteCom Server的連線狀態
        /// </summary>
        private void OnQuoteGetStatus(object sender, COM_STATUS status, byte[] msg)
        {
            // The sender is cast once so that the catch block logs through the client that raised
            // the callback.
            QuoteCom fquotecom = (QuoteCom)sender;
            try
            {
                // Each handled status is forwarded as its integer COM_STATUS value plus the
                // decoded message, so COM clients compare against those numbers. Any status not
                // listed here raises nothing and logs nothing.
                switch (status)
                {
                    case COM_STATUS.CONNECT_READY: //已連線
                        if (OnPQGetStatus != null)
                        {
                            // Every branch decodes the full msg buffer as UTF-8. A null msg
                            // throws, the catch below logs it, and no status event is raised.
                            OnPQGetStatus((int)COM_STATUS.CONNECT_READY, utf8_encoder.GetString(msg, 0, msg.Length));
                        }
                        quotecom.WriterLog("Connect Ready  Test");
                        break;
                    case COM_STATUS.CONNECT_FAIL:
                        if (OnPQGetStatus != null)
                        {
                            OnPQGetStatus((int)COM_STATUS.CONNECT_FAIL, utf8_encoder.GetString(msg, 0, msg.Length));
                        }
                        quotecom.WriterLog("Connect Fail Test");
                        break;
                    // Syncing is forwarded but not logged, unlike the other four handled statuses.
                    case COM_STATUS.SYNCING://同步中
                        if (OnPQGetStatus != null)
                        {
                            OnPQGetStatus((int)COM_STATUS.SYNCING, utf8_encoder.GetString(msg, 0, msg.Length));
                        }
                        break;
                    // Login failure is logged once before the event is raised. That entry is
                    // already written if a subscriber throws and control jumps to the catch.
                    case COM_STATUS.LOGIN_FAIL:
                        quotecom.WriterLog("QuoteTest: QuoteCom Login Fail.");
                        if (OnPQGetStatus != null)
                        {
                            OnPQGetStatus((int)COM_STATUS.LOGIN_FAIL, utf8_encoder.GetString(msg, 0, msg.Length));
                        }
                        quotecom.WriterLog("Login Fail Test");
                        break;
                    // Login itself returns nothing, so this status and LOGIN_FAIL are how
                    // subscribers learn how a login went.
                    case COM_STATUS.LOGIN_SUCCESS: //已授權
                        if (OnPQGetStatus != null)
                        {
                            OnPQGetStatus((int)COM_STATUS.LOGIN_SUCCESS, utf8_encoder.GetString(msg, 0, msg.Length));
                        }
                        quotecom.WriterLog("Login OK Test");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs the status with the exception message. An enum concatenated into a string
                // prints its name, giving for example "QuoteCom OnGetStatus Exception:LOGIN_FAIL:"
                // followed by the message.
                fquotecom.WriterLog("QuoteCom OnGetStatus Exception:" + status + ":" + ex.Message);
            }
        }
        /// <summary>
        /// Callback 取得 QuoteCom Server的時間
        /// </summary>
        private void OnQuoteRcvServerTime(object sender, DateTime serverTime)
        {
            // Passes the DateTime through unchanged. With no subscriber, the time is dropped.
            if (OnPQRcvServerTime != null)
            {
                OnPQRcvServerTime(serverTime);
            }
        }
        /// <summary>
        /// Callback 取得 QuoteCom From Server pQuote封包,並解讀及執行事件
        /// </summary>
        private void OnQuoteRcvMessage(object sender, PackageBase package)
        {
            // retMsg starts empty, so packet types that set no text still reach OnRcvMessage with
            // an empty string. These include 20060, 20081, 40002, 40003, 40023 to 40025 and any
            // number not listed.
            string retMsg = "";

            try
            {
                // Dispatches on the packet's DT number. Each case casts to the packet class for
                // that number and keeps its ToString text. Several numbers share a class; for
                // example, 20022 uses PI20020 and 20082 uses PI20080. A new number therefore needs
                // the class whose layout matches it.
                switch (package.DT)
                {
                    #region "XSP編表封包"
                    case 5005:
                        retMsg = ((PI05005)package).ToString();
                        break;
                    #endregion

                    case 20008:
                        retMsg = ((PI20008)package).ToString();
                        break;
                    // 20009 and 20070 share a single cast to PI20070. An InvalidCastException from
                    // any cast here is caught below and only logged, and then no event is raised
                    // for that packet.
                    case 20009:
                    case 20070://on depth
                        retMsg = ((PI20070)package).ToString();
                        break;
                    case 20020://on quote
                        retMsg = ((PI20020)package).ToString();
                        break;
                    case 20021://on experiment
                        retMsg = ((PI20021)package).ToString();
                        break;
                    case 20022://on match
                        retMsg = ((PI20020)package).ToString();
                        break;
                    case 20023://on index
                        retMsg = ((PI20023)package).ToString();
                        break;
                    case 20030://on delay
                        retMsg = ((PI20030)package).ToString();
                        break;
                    case 20060:
                        //成交量分價
                        break;
                    case 20080://輪詢
                        retMsg = ((PI20080)package).ToString();
                        break;
                    case 20081:
                        break;
                    case 20082://輪詢
                        retMsg = ((PI20080)package).ToString();
                        break;
                    case 20026:
                        retMsg = ((PI20026)package).ToString();
                        break;
                    case 20140:
                        //交易日
                        retMsg = ((PI20140)package).ToString();
                        break;
                    case 31001:
                        retMsg = ((PI31001)package).ToString();
                        break;
                    // 32001, 31031 and 32031 are formatted with PI31001, like 31001 itself. The
                    // same sharing appears below for PI31002, PI31011, PI31021 and PI31026.
                    case 32001:
                    case 31031:
                    case 32031:
                        retMsg = ((PI31001)package).ToString();
                        break;
                    case 31002:
                        retMsg = ((PI31002)package).ToString();
                        break;
                    case 32002:
                    case 31032:
                    case 32032:
                        retMsg = ((PI31002)package).ToString();
                        break;
                    case 30026:
                        retMsg = ((PI30026)package).ToString();
                        break;
                    case 31011:
                        retMsg = ((PI31011)package).ToString();
                        break;
                    case 32011:
                        retMsg = ((PI31011)package).ToString();
                        break;
                    case 31021:
                        retMsg = ((PI31021)package).ToString();
                        break;
                    case 32021:
                        retMsg = ((PI31021)package).ToString();
                        break;
                    case 31022:
                        retMsg = ((PI31022)package).ToString();
                        break;
                    case 31026://成交分價
                        retMsg = ((PI31026)package).ToString();
                        break;
                    case 32026:
                        retMsg = ((PI31026)package).ToString();
                        break;

                    #region "收到封包補齊部分(defon)"
                    // A replay start packet is cast only when someone listens, and its topic,
                    // status and count go to OnRecoverStatus. retMsg stays empty, so OnRcvMessage
                    // then also fires with 40002 and an empty string.
                    case 40002:
                        //檔案開始誌時間
                        if (OnPQRecover != null)
                        {
                            PI40002 p40002 = (PI40002)package;
                            OnPQRecover(p40002.Topic, p40002.Status, p40002.RecoverCount);
                        }
                        break;
                    case 40003:
                        //收到重播檔的封包後要組到的事件
                        break;
                    case 40015:
                        //重播檔案串流(重播回應)
                        retMsg = ((PI40015)package).ToString();
                        break;
                    #endregion
                    #region "外盤"
                    case 40020:
                        retMsg = ((PI40020)package).ToString();
                        break;
                    case 40021:
                        retMsg = ((PI40021)package).ToString();
                        break;
                    case 40022:
                        retMsg = ((PI40022)package).ToString();
                        break;
                    case 40060:
                        retMsg = ((PI40060)package).ToString();
                        break;
                    case 40080:
                        retMsg = ((PI40080)package).ToString();
                        break;
                    case 40023:
                        break;
                    case 40024:
                        break;
                    case 40025:
                        break;
                    case 40026:
                        retMsg = ((PI40026)package).ToString();
                        break;
                    #endregion

                }
                // Every packet that gets past the switch raises OnRcvMessage once, whatever its
                // DT. Without a subscriber, each packet adds a log line instead.
                if (OnPQRcvMessage != null)
                {
                    OnPQRcvMessage(package.DT, retMsg);
                }
                else
                    quotecom.WriterLog("TP:OnRcvMessage Event Not Register .");
            }
            catch (Exception ex)
            {
                // Cast failures and exceptions from OnRcvMessage subscribers both end here. They
                // are logged with the packet's DT and do not propagate back into the client.
                quotecom.WriterLog("QuoteCom OnRcvData Exception:" + package.DT + ":" + ex.Message);
            }

        }
        #endregion
        #region "各IMarket代碼轉換"
        private void IMarket(string fMarket)
        {
            switch (fMarket)
            {
                case "FUT":
                    this.IntellMarket = MARKET_FLAG.FUTURE;
                    break;
                case "FUT_SPREAD":
                    this.IntellMarket = MARKET_FLAG.FUTURE_SPREAD; break;
                case "OPT":
                    this.IntellMarket = MARKET_FLAG.OPTION; break;
                case "OPT_SPREAD":
                    this.IntellMarket = MARKET_FLAG.OPTION_SPREAD; break;
                case "STK":
                    this.IntellMarket = MARKET_FLAG.STOCK; break;
            }
        }
        #endregion
        #region "各ISession代碼轉換"
        private void ISession(string fSession)
        {
            switch (fSession)
            {
                case "EC":
                    this.IntellSession = FOREIGN_SESSION.EC; break;
                case "EC1":
                    this.IntellSession = FOREIGN_SESSION.EC1; break;
            }
        }
        #endregion
        #region "各國交易所代碼轉換"
        private void IExchange(string fExe)
        {
            switch (fExe)
            {
                case "EURX":
                case "EUREX":
                    this.IntellExe = MARKET_EXCHANGE.EUREXX; break;
                case "SGX":
                    this.IntellExe = MARKET_EXCHANGE.SGX;
                    break;
                case "CME":
                    this.IntellExe = MARKET_EXCHANGE.CME;
                    break;
                case "COMEX":
                    this.IntellExe = MARKET_EXCHANGE.COMEX;
                    break;
                case "NYMEX":
                    this.IntellExe = MARKET_EXCHANGE.NYMEX;
                    break;
                case "CBOT":
                    this.IntellExe = MARKET_EXCHANGE.CBOT;
                    break;
                case "HKEX":
                    this.IntellExe = MARKET_EXCHANGE.HKEX;
                    break;
                case "NYBOT":
                    this.IntellExe = MARKET_EXCHANGE.NYBOT;
                    break;
                case "TOCOM":
                    this.IntellExe = MARKET_EXCHANGE.TOCOM;
                    break;
                case "ICE_EU":
                    this.IntellExe = MARKET_EXCHANGE.ICE_EU;
                    break;
                case "JPX":
                    this.IntellExe = MARKET_EXCHANGE.JPX;
                    break;
                case "ENXT":
                    this.IntellExe = MARKET_EXCHANGE.ENXT;
                    break;
            }
        }
        #endregion
        //(連線)
        #region "=====QuoteCom 功能===="

        public void Connect(string Host, short Port)
        {
            // Host and Port are stored before the attempt-limit check, so they hold the latest
            // arguments whether or not the client is called.
            this.Host = Host;
            // The short argument is reinterpreted as ushort, so negative values wrap: -1 becomes
            // 65535. A port above 32767 such as 40000 has to be passed as -25536 to arrive as
            // 40000.
            this.Port = (ushort)Port;
            quotecom.WriterLog("TEST, 測試是否收到");
            // Only the first three calls since construction or the last Login reach the client.
            // With recontime at 0, 1 and 2, the call connects and counts up. At 3, the call only
            // sets reconnect to false.
            if (recontime < 3)
            {
                quotecom.WriterLog("Connect Test");
                quotecom.Connect(Host, this.Port);
                recontime++;
            }
            else
                reconnect = false;
        }
        bool reconnect = false;
        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="id">帳號</param>
        /// <param name="pwd">密碼</param>
        public void Login(string id, string pwd)
        {

            quotecom.WriterLog("Login Test");
            // The client receives the id, the password and a space character as its third
            // argument. The outcome is not checked here; OnQuoteGetStatus forwards LOGIN_SUCCESS
            // or LOGIN_FAIL when the client reports them.
            quotecom.Login(id, pwd, ' ');
            quotecom.WriterLog("Login Test " + id);
            // Resetting the counter lets Connect call the client up to three more times after each
            // Login call, whether the login succeeded or not.
            recontime = 0;

        }
        /// <summary>
        /// 功能1.訂閱商品行情
        /// </summary>
        public short SubQuote(string QuoteId)
        {
            // This single-id method calls the client's SubQuotes, the same call SubQuotes makes,
            // so one id and a list go through the same path. The short result is the client's
            // code, which GetSubQuoteMsg can turn into text.
            return quotecom.SubQuotes(QuoteId);
        }
        public short SubQuotes(string QuoteList)
        {
            return quotecom.SubQuotes(QuoteList);
        }
        public void UnsubQuote(string QuoteId)
        {
            quotecom.UnsubQuote(QuoteId);
        }
        public void UnsubQuotes(string QuoteList)
        {
            // A list that is empty or only whitespace returns without calling the client. A null
            // list throws from Trim.
            if (QuoteList.Trim().Length == 0)
                return;
            quotecom.UnsubQuotes(QuoteList);

        }

        /// <summary>
        ///功能2.讀取報價序列表
        /// </summary>
        public short RetriveQuoteList()
        {
            // Like the other Retrive methods, this returns only the client's short code and no
            // data.
            return quotecom.RetriveQuoteList();
        }
        /// <summary>
        /// 功能3.Q4 詢問期交所開高低收資料
        /// </summary>
        public short RetriveClosePrice()
        {
            return quotecom.RetriveClosePrice();
        }
        /// <summary>
        /// 功能4.Q5詢問LastPriceXXXX
        /// </summary>
        /// <param name="symbol"></param>
        public short RetriveLastPrice(string symbol)
        {
            return quotecom.RetriveLastPrice(symbol);
        }
        #region "GetXSP商品套餐代號資料(20008)"
        /// <summary>
        /// An empty string means the client had no PI20008 record for the symbol; a found record is
        /// returned as its ToString text.
        /// </summary>
        public string GetProdcutBase(string symbol)
        {
            PI20008 p20008 = quotecom.GetProdcutBase(symbol);
            if (p20008 != null)
            {
                return p20008.ToString();
            }
            else
            {
                return "";
            }
        }
        #endregion
        /// <summary>
        /// Same shape as GetProdcutBase but uses the client's PM lookup. Both return an empty
        /// string rather than null when nothing is found.
        /// </summary>
        public string GetProductBasePM(string symbol)
        {
            PI20008 p20008 = quotecom.GetProdcutBasePM(symbol);
            if (p20008 != null)
            {
                return p20008.ToString();
            }
            else
            {
                return "";
            }
        }
        #region "GetXSP的履約價小數位數(20008)By  Symbol"
        /// <summary>
        /// 功能5.在XSP模式下，取得在20008封包中，履約價的顯示小數位數。
        /// </summary>
        /// <param name="symbol"></param>
        public int GetStrikePriceDecimal(string symbol)
        {
            return quotecom.GetStrikePriceDecimal(symbol);
        }
        #endregion
        #region "GetXSP的價格小數位數(20008)By  Symbol"
        /// <summary>
        /// 功能6.在XSP模式下，取得在20008封包中，價格的顯示小數位數
        /// </summary>
        /// <param name="symbol"></param>
        public int GetPriceDecimal(string symbol)
        {
            return quotecom.GetPriceDecimal(symbol);
        }
        #endregion
        #region "查XSP取得台指期準備時間(AskTaifexSession ) By Symbol"

        /// <summary>
        /// 功能7.取得台指期準備時間(AskTaifexSession)
        /// </summary>
        /// <param name="symbol"></param>
        public int AskTaifexSession(string symbol)
        {
            return quotecom.AskTaifexSession(symbol);
        }
        #endregion
        #region "讀取PM模式所使用的編表(Retrieve PM Mode Quote List) By PM商品群取得報價序列表"
        //讀取編表
        public short RetriveQuoteListPM()
        {
            return quotecom.RetriveQuoteListPM();
        }
        #endregion
        #region "取得PM商品清單(GetProductBaseList By PM商品群取得產品群)"
        /// <summary>
        /// 取得PM商品清單,ex: comid[KM4] => TSE,OTC,SGX
        /// </summary>
        /// <param name="comid"></param>
        /// <returns></returns>
        public string GetProductBaseListPM(string comid)
        {
            // Names are joined with "|", so TSE, OTC and SGX become "TSE|OTC|SGX". A null list
            // returns null, unlike the single-record getters, which return an empty string.
            List<string> list = quotecom.GetProductBaseListPM(comid);

            if (list != null)
            {
                return string.Join("|", list.ToArray());
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region "訂閱所有正在成交的商品串流(SubQuotesMatch)By Intell"
        /// <summary>
        /// SubQuotesMatch and SubQuotesDepth each pass a list to the client and return its code.
        /// SubQuotesStock below calls both.
        /// </summary>
        public short SubQuotesMatch(string QuoteIdList)
        {
            return quotecom.SubQuotesMatch(QuoteIdList);
        }
        #endregion
        #region "訂閱所有正在成交的商品串流(SubQuotesDepth)By Intell "
        public short SubQuotesDepth(string QuoteIdList)
        {
            return quotecom.SubQuotesDepth(QuoteIdList);
        }
        #endregion
        #region "訂閱股票市場所有商品Not Xsp (SubQuotesStock) By Intell"
        /// <summary>
        /// Subscribes the same list to both streams, matches first and then depth. Both return
        /// codes are discarded, and the method returns nothing.
        /// </summary>
        public void SubQuotesStock(string QuoteIdList)
        {
            //全 適用
            SubQuotesMatch(QuoteIdList);
            SubQuotesDepth(QuoteIdList);
        }
        #endregion
        #region "退訂閱股票市場所有商品(UnSubQuotesStock)By Intell"
        /// <summary>
        /// Unsubscribes in the same order, matches then depth, and reports no status.
        /// </summary>
        public void UnSubQuotesStock(string QuoteIdList)
        {
            UnSubQuotesMatch(QuoteIdList);
            UnSubQuotesDepth(QuoteIdList);
        }
        #endregion
        #region "退訂閱股票商品(UnSubQuotesMatch)By Intell"
        public void UnSubQuotesMatch(string QuoteIdList)
        {
            quotecom.UnSubQuotesMatch(QuoteIdList);
        }
        #endregion
        #region "退訂閱股票商品(UnSubQuotesDepth) By Intell"
        public void UnSubQuotesDepth(string QuoteIdList)
        {
            quotecom.UnSubQuotesDepth(QuoteIdList);
        }
        #endregion
        #region "查詢上市產品資料封包編碼30001"

        public short RetriveProductTSE()
        {
            return quotecom.RetriveProductTSE();
        }

        #endregion
        #region "查詢上櫃產品資料封包編碼30001"
        public short RetriveProductOTC()
        {
            return quotecom.RetriveProductOTC();
        }

        #endregion

        #region "取得台股上市商品清單(Not Xsp)"
        public string GetProductListTSC()
        {
            // Symbols are joined with ";", not the "|" used by the PM and foreign lists, so two
            // symbols A and B become "A;B". A caller that splits results must pick the separator
            // per method. A null list returns null.
            List<string> list = quotecom.GetProductListTSC();

            if (list != null)
            {
                return string.Join(";", list.ToArray());
            }
            else
            {
                return null;
            }
        }


        #endregion
        #region "取得台股上櫃商品清單(Not Xsp)"
        /// <summary>
        /// Same as the listed-stock list: ";" as the separator, null for a null list, and an empty
        /// string for an empty list.
        /// </summary>
        public string GetProductListOTC()
        {
            List<string> list = quotecom.GetProductListOTC();

            if (list != null)
            {
                return string.Join(";", list.ToArray());
            }
            else
            {
                return null;
            }

        }
        #endregion
        /// <summary>
        /// 取得股票(not Xsp Key By 股票代號)的產品基本資料
        /// </summary>
        /// <param name="stkno">股票代號</param>
        /// <returns></returns>
        public string GetProductSTOCK(string stkno)
        {
            // Looks up one stock by its code. A missing product gives an empty string, not null.
            PI30001 product = quotecom.GetProductSTOCK(stkno);
            if (product != null)
            {
                return product.ToString();
            }
            else
            {
                return "";
            }
        }
        #region "查詢股市報價資料封包編碼30003"
        /// <summary>
        /// 功能18.詢問股市LastPice by Intell
        /// </summary>
        /// <param name="QuoteIdList"></param>
        public short RetriveLastPriceStock(string QuoteIdList)
        {
            return quotecom.RetriveLastPriceStock(QuoteIdList);
        }
        # endregion
        #endregion
        #region "=====QuoteComAPI  Warrnat 功能=====(Market by tse,otc) "

        /// <summary>
        ///功能20.要求本日權證基本資料檔路徑
        /// </summary>
        public short RetriveWarrantInfo()
        {
            return quotecom.RetriveWarrantInfo();
        }
        #region "查詢權證清單"

        /// <summary>
        /// 取得權證商品代號for Intell WarrantInfo By Market
        /// 0:上市權證 1:上櫃權證 2:股票權證
        /// </summary>
        public string GetWarrantList(string market)
        {
            // The market defaults to listed warrants, so any string other than "0", "1" or "2",
            // including null, fetches the same list as "0".
            Security_Market _market = Security_Market.WARRANT_TSE;
            switch (market)
            {
                case "0":
                    _market = Security_Market.WARRANT_TSE;
                    break;
                case "1":
                    _market = Security_Market.WARRANT_OTC;
                    break;
                case "2":
                    _market = Security_Market.WARRANT_STOCK;
                    break;
            }
            List<PI30002> _lstWdInfo = quotecom.GetWarrantList(_market);
            if (_lstWdInfo == null)
                return "";
            StringBuilder sb = new StringBuilder();
            // Records are concatenated with no separator, so the boundary between warrants comes
            // only from each PI30002's ToString text. A null list and an empty list both give an
            // empty string.
            for (int i = 0; i < _lstWdInfo.Count(); i++)
            {
                sb.Append(_lstWdInfo[i].ToString());
            }
            return sb.ToString();
        }

        #endregion
        #region "取得權證資料"
        /// <summary>
        /// 取得權證相信資并回WarrnatInfo for Intell By warrantid
        /// </summary>
        public string GetWarrantInfo(string warrantid)
        {
            PI30002 _pi30002 = quotecom.GetWarrantInfo(warrantid);
            // An unknown or not yet downloaded warrantid gives an empty string.
            if (_pi30002 == null)
                return "";
            return _pi30002.ToString();
        }
        #endregion
        #region "取得標的股票權證"
        /// <summary>
        /// 取得標的股票權證
        /// </summary>
        /// <param name="targetstock"></param>
        /// <returns></returns>
        public string GetWarrantTargetStock(string targetstock)
        {
            // Gets the warrants for one target stock and concatenates them the same way as
            // GetWarrantList. A null list and an empty list both give an empty string.
            List<PI30002> _lstWdInfo = quotecom.GetWarrantTargetStock(targetstock);
            if (_lstWdInfo == null)
                return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _lstWdInfo.Count(); i++)
                sb.Append(_lstWdInfo[i].ToString());
            return sb.ToString();
        }
        #endregion
        #region "要求本日權證價格檔路徑(RetriveWarrantPrice)By Intell"
        public short RetriveWarrantPrice()
        {
            return quotecom.RetriveWarrantPrice();
        }
        #endregion
        #region " 取得權證最近行情(GetWarrantPrice)By Intell"
        public string GetWarrantPrice(string warrantid)
        {
            // Unlike the other single-record lookups, a missing price returns a fixed message
            // instead of an empty string. Callers cannot test for emptiness to detect a miss here.
            PI30003 _pi30003 = quotecom.GetWarrantPrice(warrantid);
            if (_pi30003 == null)
                return "查無資料,可能未連線/未下載/無此商品!!";
            else
                return _pi30003.ToString();
        }
        #endregion
        #endregion
        #region "=====QuoteCom 補行情功能====="
        /// <summary>
        /// 重播功能
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="stime"></param>
        /// <param name="etime"></param>
        public short RetriveRecover(string symbol, string stime, string etime)
        {
            // The symbol and the start and end times pass to the client as given, with no parsing
            // here. The short result is the client's code.
            return quotecom.RetriveRecover(symbol, stime, etime);
        }

        #endregion
        #region "訂閱/退/取得Index(SubQuotesIndex,UnSubQuotesIndex,RetriveLastIndex)"
        public short SubQuotesIndex()
        {
            return quotecom.SubQuotesIndex();
        }
        public void UnSubQuotesIndex()
        {
            quotecom.UnSubQuotesIndex();
        }
        public short RetriveLastIndex(string kind)
        {
            // Only "2" selects MARKET. "1", any other string and null all select TYPE.
            IdxKind _kind;
            switch (kind)
            {
                case "1":
                    _kind = IdxKind.TYPE;
                    break;
                case "2":
                    _kind = IdxKind.MARKET;
                    break;
                default:
                    _kind = IdxKind.TYPE;
                    break;
            }
            return quotecom.RetriveLastIndex(_kind);
        }
        #endregion
        #region "QuoteComLive 方法功能"
        /// <summary>
        /// The exchange and market codes are converted to enums first, so a wrong code subscribes
        /// under CME or FUTURE instead of failing. See GetExchangeEnum and GetMarketFlag.
        /// </summary>
        public short SubQuote(string exchangeID, string sflag, string fullcomid)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.SubQuote(exchange, flag, fullcomid);
        }

        /// <summary>
        /// 訂閱指數商品
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="comid"></param>
        /// <returns></returns>
        public short SubQuoteIndex(string exchangeID, string sflag, string comid)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.SubQuoteIndex(exchange, flag, comid);
        }
        public short UnSubQuoteIndex(string exchangeID, string sflag, string comid)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.UnSubQuoteIndex(exchange, flag, comid);
        }
        /// <summary>
        /// This overload passes the parts and an empty comym2 straight to the client's own
        /// SubQuote. The eight-argument overload instead builds fullcomid with GenForeignFullComID
        /// and subscribes by that id.
        /// </summary>
        public short SubQuote(string exchangeID, string sflag, string comid, string comym, string day, string cp, string strikeprice)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.SubQuote(exchange, flag, comid, comym, day, cp, strikeprice, "");
        }

        /// <summary>
        /// Pairs with the three-argument SubQuote: the same codes and fullcomid unsubscribe the
        /// same product, and the client's code is returned.
        /// </summary>
        public short UnSubQuote(string exchangeID, string sflag, string fullcomid)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.UnSubQuote(exchange, flag, fullcomid);
        }
        public short UnSubQuote(string exchangeID, string sflag, string comid, string comym, string day, string cp, string strikeprice)
        {
            // This forwards to the eight-argument overload with an empty comym2, which builds the
            // full comid itself.
            return UnSubQuote(exchangeID, sflag, comid, comym, day, cp, strikeprice, "");
        }

        public short RetriveLastPrice(string exchangeID, string sflag, string sfs, string fullcomid)
        {
            // The raw codes are logged before conversion, so the log shows what the caller sent
            // even when an unknown code falls back to a default.
            quotecom.WriterLog("RetriveLastPrice (" + exchangeID + ", " + sflag + ", " + sfs + ", " + fullcomid + ")");
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            FOREIGN_SESSION session = this.GetSessionFlag(sfs);

            return quotecom.RetriveLastPrice(exchange, flag, session, fullcomid, 10);
        }

        public short RetriveQuoteList(string exchangeID, string sflag)
        {
            quotecom.WriterLog("RetriveQuoteList (" + exchangeID + ", " + sflag + ")");
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.RetriveQuoteList(exchange, flag);
        }
        /// <summary>
        /// Requests the futures, options and futures-spread lists for one exchange, in that order.
        /// The codes from the first two calls are discarded, so only the third is returned. Option
        /// spreads and stocks are not requested.
        /// </summary>
        public short RetriveQuoteList(string exchangeID)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            quotecom.RetriveQuoteList(exchange, MARKET_FLAG.FUTURE);
            quotecom.RetriveQuoteList(exchange, MARKET_FLAG.OPTION);
            return quotecom.RetriveQuoteList(exchange, MARKET_FLAG.FUTURE_SPREAD);
        }
        /// <summary>
        /// Fetches the whole product list for the exchange, market and session, and keeps only
        /// entries whose Comid text equals comid exactly. The comparison is ordinal and
        /// case-sensitive. Each kept entry is rendered with ToString2 and concatenated in list
        /// order, so with comid "KMK" every KMK entry is appended and all others are skipped.
        /// </summary>
        public string GetProductList(string exchangeID, string sflag, string sfs, string comid, int defaultmon = 0, string Specialcomm = "")
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            FOREIGN_SESSION session = this.GetSessionFlag(sfs);

            List<PI40003> _data = quotecom.GetProductList(exchange, flag, session, defaultmon, Specialcomm);
            if (_data == null)
                return "";

            // The empty-comid check comes after the fetch, so an empty comid still calls the
            // client but always returns an empty string.
            if (comid == "")
                return "";
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < _data.Count(); i++)
            {
                if (_data[i].Comid.ToString() == comid)
                {
                    sb.Append(_data[i].ToString2());
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// 取得商品清單(ComID List)
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="sfs"></param>
        /// <returns></returns>
        public string GetComidList(string exchangeID, string sflag, string sfs)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            FOREIGN_SESSION session = this.GetSessionFlag(sfs);
            // Comids are joined with "|". A null list returns null, and an empty list returns an
            // empty string.
            List<string> list = quotecom.GetComidList(exchange, flag, session);

            if (list != null)
            {
                return string.Join("|", list.ToArray());
            }
            else
            {
                return null;
            }
        }

        public string GetProdcutBase(string exchangeID, string sflag, string sfs, string comid, string comym, string day, string cp, string strikeprice)
        {
            // Forwards with an empty comym2 to the nine-argument overload. That overload builds
            // the full id and then looks it up through the four-argument overload.
            return this.GetProdcutBase(exchangeID, sflag, sfs, comid, comym, day, cp, strikeprice, "");
        }
        /// <summary>
        /// 重要,將FullComgId Key 回傳價以取得商品基本資料
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="sfs"></param>
        /// <param name="fullcomid"></param>
        /// <returns></returns>
        public string GetProdcutBase(string exchangeID, string sflag, string sfs, string fullcomid)
        {
            // The session matters only for this lookup. GenForeignFullComID takes no session, so
            // the same full id is looked up under EC or EC1 depending on sfs.
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            FOREIGN_SESSION session = this.GetSessionFlag(sfs);

            PI40003 _data = quotecom.GetProdcutBase(exchange, flag, session, fullcomid);
            // An unknown fullcomid gives an empty string.
            if (_data == null)
                return "";
            return _data.ToString();
        }
        /// <summary>
        /// 取得國外商品代號
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="comid"></param>
        /// <param name="comym"></param>
        /// <param name="day"></param>
        /// <param name="cp"></param>
        /// <param name="strikeprice"></param>
        /// <returns></returns>
        public string GenForeignFullComID(string exchangeID, string sflag, string comid, string comym, string day, string cp, string strikeprice)
        {
            // Forwards with an empty comym2; the eight-argument overload does the code conversion.
            return this.GenForeignFullComID(exchangeID, sflag, comid, comym, day, cp, strikeprice, "");
        }
        /// <summary>
        /// 分解國外商品代號
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="fullcomid"></param>
        /// <returns></returns>
        public string AnalysisFSymbol(string exchangeID, string sflag, string fullcomid)
        {
            // Splits a full foreign id into its parts and renders them as numbered fields. Parts
            // KMK, 201012, empty, 1000, empty and 0 give "1=KMK|2=201012|3=|4=1000|5=|6=0|",
            // always ending with a trailing "|". When the client returns no parts, the result is
            // an empty string.
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            BasicSymbol _bsm;
            // The return code is not reported. The output depends only on whether _bsm came back
            // non-null.
            quotecom.AnalysisFSymbol(exchange, flag, fullcomid, out _bsm);
            StringBuilder sb = new StringBuilder();
            if (_bsm != null)
            {
                string comid = _bsm.ComID;
                string comym = _bsm.ComYM;
                string comym2 = _bsm.ComYM2;
                string day = _bsm.Day;
                string cp = _bsm.CP;
                string strikeprice = _bsm.StrikePrice;
                // Callers parse by these numbers: 1 comid, 2 comym, 3 comym2, 4 day, 5 cp, 6
                // strikeprice. StringBuilder.Append of a null string appends nothing, so a null
                // part leaves an empty field such as "3=|".
                sb.Append("1=").Append(comid).Append("|")
                    .Append("2=").Append(comym).Append("|")
                    .Append("3=").Append(comym2).Append("|")
                    .Append("4=").Append(day).Append("|")
                    .Append("5=").Append(cp).Append("|")
                    .Append("6=").Append(strikeprice).Append("|");
            }
            else
            {
                sb.Append("");
            }
            return sb.ToString();
        }

        public void LoadProductForeighSvXML()
        {
            quotecom.LoadProductForeighSvXML();
        }
        public string GetProductBaseList()
        {
            // Product names are joined with "|". A null list returns null.
            List<string> list = quotecom.GetProductBaseList();

            if (list != null)
            {
                return string.Join("|", list.ToArray());
            }
            else
            {
                return null;
            }
        }
        public string GetProductBase(string exchangeID, string sflag, string Symbol)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            // Looks up by exchange, market and Symbol, with no session. The result is a PT01805
            // record's text, a different record class from the PI40003 that GetProdcutBase uses.
            PT01805 _data = quotecom.GetProductBase(exchange, flag, Symbol);
            // Like the foreign lookup, an unknown Symbol gives an empty string.
            if (_data == null)
                return "";
            return _data.ToString();
        }
        public string GetComYM(string exchangeID, string sflag, string symbol)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            // Months are joined with ";", so two months A and B become "A;B". A null list gives
            // the fixed not-found message rather than an empty string or null.
            List<string> list = quotecom.GetComYM(exchange, flag, symbol);
            if (list == null)
                return "查無資料,可能未連線/未下載/無此商品!!";
            return string.Join(";", list.ToArray());
        }
        #endregion

        /// <summary>
        /// The new-index and average-index streams each have their own subscribe and unsubscribe
        /// pair. Only the subscribe calls return the client's code.
        /// </summary>
        public short SubQuotesNewIndex()
        {
            return quotecom.SubQuotesNewIndex();
        }

        public short SubQuotesAvgIndex()
        {
            return quotecom.SubQuotesAvgIndex();
        }
        public void UnSubQuotesNewIndex()
        {
            quotecom.UnSubQuotesNewIndex();
        }
        public void UnSubQuotesAvgIndex()
        {
            quotecom.UnSubQuotesAvgIndex();
        }
        /// <summary>
        /// 取得國外商品代號
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="comid"></param>
        /// <param name="comym"></param>
        /// <param name="day"></param>
        /// <param name="cp"></param>
        /// <param name="strikeprice"></param>
        /// <param name="comym2"></param>
        /// <returns></returns>
        public string GenForeignFullComID(string exchangeID, string sflag, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            // Only the exchange and market codes are converted. The remaining parts reach the
            // client as given, and the string it builds is returned unchanged.
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            return quotecom.GenForeignFullComID(exchange, flag, comid, comym, day, cp, strikeprice, comym2);
        }

        public string GetProdcutBase(string exchangeID, string sflag, string sfs, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            // The id is built with the same generator that the eight-argument SubQuote and
            // UnSubQuote use, so the same arguments look up the product those overloads act on.
            string fullcomid = quotecom.GenForeignFullComID(exchange, flag, comid, comym, day, cp, strikeprice, comym2);

            return GetProdcutBase(exchangeID, sflag, sfs, fullcomid);
        }

        public short RetriveLastPrice(string exchangeID, string sflag, string sfs, string comid, string comym, string day, string cp, string strikeprice)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            FOREIGN_SESSION session = this.GetSessionFlag(sfs);
            // Unlike the eight-argument SubQuote, this does not build a full id. It hands the
            // parts and an empty comym2 to the client.
            return quotecom.RetriveLastPrice(exchange, flag, session, comid, comym, day, cp, strikeprice, "");
        }
        public short SubQuote(string exchangeID, string sflag, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);

            // The eight-argument SubQuote and UnSubQuote build fullcomid the same way, so calling
            // UnSubQuote with the same arguments targets the id that was subscribed.
            string fullcomid = quotecom.GenForeignFullComID(exchange, flag, comid, comym, day, cp, strikeprice, comym2);
            return quotecom.SubQuote(exchange, flag, fullcomid);
        }

        /// <summary>
        /// Xsp模式取消訂閱國外商品 Call SubQuote(arg.) Inteli
        /// string exchangeID = "8";
        /// string sflag = "0";
        /// string comid = "KMK";
        /// string comym = "201012";
        /// string day = "1000";
        /// string cp = "";
        /// string strikeprice = "0";
        /// string comym2="";
        /// </summary>
        /// <param name="exchangeID"></param>
        /// <param name="sflag"></param>
        /// <param name="comid"></param>
        /// <param name="comym"></param>
        /// <param name="day"></param>
        /// <param name="cp"></param>
        /// <param name="strikeprice"></param>
        /// <param name="comym2"></param>
        /// <returns></returns>
        public short UnSubQuote(string exchangeID, string sflag, string comid, string comym, string day, string cp, string strikeprice, string comym2)
        {
            MARKET_EXCHANGE exchange = this.GetExchangeEnum(exchangeID);
            MARKET_FLAG flag = this.GetMarketFlag(sflag);
            // Unknown exchange or market codes fall back to CME and FUTURE here too. An
            // unsubscribe with a mistyped code therefore builds a different id than the one
            // subscribed.
            string fullcomid = quotecom.GenForeignFullComID(exchange, flag, comid, comym, day, cp, strikeprice, comym2);
            return quotecom.UnSubQuote(exchange, flag, fullcomid);
        }
        private void SendRecoverRequest(string qvalue)
        {
        }
        #region "QuoteCom 未提功能"
        public void Processed()
        {
        }
        public void Logout()
        {
        }
        #endregion

        #region "GetSubQuoteMsg,取回SubQuoteXX報價串流傳回的回應值解釋(方便除錯用)"
        /// <summary>
        /// Turns a short status code into text without touching the client, so it also works after
        /// Dispose. 0 gives an empty string, and -1 to -8 give fixed messages. Any other value
        /// gives the generic text with the number appended, so 5 becomes "[其它]錯誤代碼: 5".
        /// </summary>
        public string GetSubQuoteMsg(short istatus)
        {
            string subMsg = "";
            switch (istatus)
            {
                case 0:
                    break;
                case -1:
                    subMsg = "未連線";
                    break;
                case -2:
                    subMsg = "無權限";
                    break;
                case -3:
                    subMsg = "超出可報價檔數";
                    break;
                case -4:
                    subMsg = "非TW.開頭";
                    break;
                case -5:
                    subMsg = "檔案(XML)下載有誤!";
                    break;
                case -6:
                    subMsg = "XML解析有誤!!";
                    break;
                case -7:
                    subMsg = "時間起迄格式有誤,請輸入4碼(hhmm) !!";
                    break;
                case -8:
                    subMsg = "商品代碼未輸入";
                    break;
                default:
                    subMsg = "[其它]錯誤代碼: " + istatus;
                    break;
            }
            return subMsg;
        }
        #endregion

        /// <summary>
        /// 比對封包編碼更換為交易所代號
        /// </summary>
        /// <param name="exchangeid"></param>
        /// <returns></returns>
        private string GetExchangeName(string exchangeid)
        {
            string ret = "";
            switch (exchangeid)
            {
                case "1":
                    ret = "SGX";
                    break;
                case "2":
                    ret = "HKEX";
                    break;
                case "3":
                    ret = "CME";
                    break;
                case "4":
                    ret = "CBOT";
                    break;
                case "5":
                    ret = "EURX";
                    break;
                case "6":
                    ret = "COMEX";
                    break;
                case "7":
                    ret = "NYMEX";
                    break;
                case "8":
                    ret = "NYBOT";
                    break;
                case "9":
                    ret = "TOCOM";
                    break;
                case "A":
                    ret = "JPX";
                    break;
                case "B":
                    ret = "ICE_EU";
                    break;
                case "C":
                    ret = "ENXT";
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Maps the one-character codes "1" to "9" and "A" to "C" onto exchanges. Matching is exact
        /// and case-sensitive, so "a", "D", an empty string and null all return CME, the same as
        /// "3".
        /// </summary>
        private MARKET_EXCHANGE GetExchangeEnum(string exchangeid)
        {
            MARKET_EXCHANGE ret = MARKET_EXCHANGE.CME;
            switch (exchangeid)
            {
                case "1":
                    ret = MARKET_EXCHANGE.SGX; break;
                case "2":
                    ret = MARKET_EXCHANGE.HKEX; break;
                case "3":
                    ret = MARKET_EXCHANGE.CME; break;
                case "4":
                    ret = MARKET_EXCHANGE.CBOT; break;
                case "5":
                    ret = MARKET_EXCHANGE.EUREXX; break;
                case "6":
                    ret = MARKET_EXCHANGE.COMEX; break;
                case "7":
                    ret = MARKET_EXCHANGE.NYMEX; break;
                case "8":
                    ret = MARKET_EXCHANGE.NYBOT; break;
                case "9":
                    ret = MARKET_EXCHANGE.TOCOM; break;
                case "A":
                    ret = MARKET_EXCHANGE.JPX; break;
                case "B":
                    ret = MARKET_EXCHANGE.ICE_EU; break;
                case "C":
                    ret = MARKET_EXCHANGE.ENXT; break;
            }
            return ret;
        }

        /// <summary>
        /// "0" to "4" each select a market. Any other value, including null, returns FUTURE, the
        /// same as "0".
        /// </summary>
        private MARKET_FLAG GetMarketFlag(string mFlag)
        {
            MARKET_FLAG ret = MARKET_FLAG.FUTURE;
            switch (mFlag)
            {
                case "0":
                    ret = MARKET_FLAG.FUTURE; break;
                case "1":
                    ret = MARKET_FLAG.OPTION; break;
                case "2":
                    ret = MARKET_FLAG.STOCK; break;
                case "3":
                    ret = MARKET_FLAG.FUTURE_SPREAD; break;//FUT_SPREAD
                case "4":
                    ret = MARKET_FLAG.OPTION_SPREAD; break;//OPT_SPREAD
            }
            return ret;
        }
        /// <summary>
        /// "1" gives EC1. "0" and every other value, including null, give EC.
        /// </summary>
        private FOREIGN_SESSION GetSessionFlag(string sSession)
        {
            FOREIGN_SESSION ret = FOREIGN_SESSION.EC;
            switch (sSession)
            {
                case "0":
                    ret = FOREIGN_SESSION.EC; break;
                case "1":
                    ret = FOREIGN_SESSION.EC1; break;
            }
            return ret;
        }

        #region "解構子,去除物件用"
        public void Dispose()
        {
            try
            {
                // Clearing the field after disposing the client makes a second Dispose skip the
                // client. From then on, every other method that uses quotecom throws
                // NullReferenceException.
                if (quotecom != null)
                {
                    quotecom.Dispose();
                    quotecom = null;
                }
                GC.SuppressFinalize(this);
            }
            catch
            {
            }
        }
        #endregion
        #region "自訂,主要是為了記錄QuoteCom COM+ 內部交握流程到log檔--"
        public void WriteLog(string sText)
        {
            // Writes through the client's logger, the same one the handlers use, so caller entries
            // interleave with the wrapper's own. After Dispose this throws NullReferenceException.
            quotecom.WriterLog(sText);
        }
        #endregion

    }
}
