// Stand-in for the vendor's quote client library: the packet classes, enums and client delegates
// that QuoteComPlus uses. A packet holds one line of the stand-in quote server's feed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intelligence
{
    public enum COM_STATUS { CONNECT_READY, CONNECT_FAIL, SYNCING, LOGIN_FAIL, LOGIN_SUCCESS }
    public enum MARKET_EXCHANGE { SGX, HKEX, CME, CBOT, EUREXX, COMEX, NYMEX, NYBOT, TOCOM, JPX, ICE_EU, ENXT }
    public enum MARKET_FLAG { FUTURE, OPTION, STOCK, FUTURE_SPREAD, OPTION_SPREAD }
    public enum FOREIGN_SESSION { EC, EC1 }
    public enum Security_Market { WARRANT_TSE, WARRANT_OTC, WARRANT_STOCK }
    public enum IdxKind { TYPE, MARKET }

    public delegate void OnQRcvMessage_EventHandler(object sender, PackageBase package);
    public delegate void OnQGetStatus_EventHandler(object sender, COM_STATUS status, byte[] msg);
    public delegate void OnQRcvServerTime_EventHandler(object sender, DateTime serverTime);

    /// <summary>One packet line, <c>DT|key|field|field...</c>.</summary>
    public class PackageBase
    {
        private string text;
        public ushort DT { get; private set; }
        public string Key { get; private set; }
        public string[] Fields { get; private set; }

        internal static PackageBase Parse(string line)
        {
            string[] parts = line.Split('|');
            ushort dt = ushort.Parse(parts[0]);
            Type type;
            if (!SharedTypes.TryGetValue(dt, out type))
                type = typeof(PackageBase).Assembly.GetType("Intelligence.PI" + dt.ToString("00000")) ?? typeof(PackageBase);
            PackageBase package = (PackageBase)Activator.CreateInstance(type);
            package.DT = dt;
            package.Key = parts.Length > 1 ? parts[1] : "";
            package.Fields = parts.Skip(2).ToArray();
            package.text = parts.Length > 1 ? line.Substring(parts[0].Length + 1) : "";
            return package;
        }

        // Packet codes that share another code's class.
        private static readonly Dictionary<ushort, Type> SharedTypes = new Dictionary<ushort, Type>
        {
            { 20009, typeof(PI20070) }, { 20022, typeof(PI20020) }, { 20082, typeof(PI20080) },
            { 31031, typeof(PI31001) }, { 32001, typeof(PI31001) }, { 32031, typeof(PI31001) },
            { 31032, typeof(PI31002) }, { 32002, typeof(PI31002) }, { 32032, typeof(PI31002) },
            { 32011, typeof(PI31011) }, { 32021, typeof(PI31021) }, { 32026, typeof(PI31026) },
            { 1805, typeof(PT01805) },
        };

        internal string Field(int index)
        {
            return index < Fields.Length ? Fields[index] : "";
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class PI05005 : PackageBase { }
    public class PI20008 : PackageBase { }
    public class PI20020 : PackageBase { }
    public class PI20021 : PackageBase { }
    public class PI20023 : PackageBase { }
    public class PI20026 : PackageBase { }
    public class PI20030 : PackageBase { }
    public class PI20070 : PackageBase { }
    public class PI20080 : PackageBase { }
    public class PI20140 : PackageBase { }
    public class PI30001 : PackageBase { }
    public class PI30002 : PackageBase { }
    public class PI30003 : PackageBase { }
    public class PI30026 : PackageBase { }
    public class PI31001 : PackageBase { }
    public class PI31002 : PackageBase { }
    public class PI31011 : PackageBase { }
    public class PI31021 : PackageBase { }
    public class PI31022 : PackageBase { }
    public class PI31026 : PackageBase { }
    public class PI40015 : PackageBase { }
    public class PI40020 : PackageBase { }
    public class PI40021 : PackageBase { }
    public class PI40022 : PackageBase { }
    public class PI40026 : PackageBase { }
    public class PI40060 : PackageBase { }
    public class PI40080 : PackageBase { }
    public class PT01805 : PackageBase { }

    /// <summary>A foreign product: exchange name, flag name, session name, comid, comym, text.</summary>
    public class PI40003 : PackageBase
    {
        public string Comid { get { return Field(3); } }

        public string ToString2()
        {
            return ToString() + Environment.NewLine;
        }
    }

    /// <summary>The start of a replay: its symbol, status and the number of packets that follow.</summary>
    public class PI40002 : PackageBase
    {
        public string Topic { get { return Key; } }
        public int Status { get { return int.Parse(Field(0)); } }
        public uint RecoverCount { get { return uint.Parse(Field(1)); } }
    }

    /// <summary>The parts of a foreign full comid.</summary>
    public class BasicSymbol
    {
        public string ComID, ComYM, ComYM2, Day, CP, StrikePrice;
    }
}
