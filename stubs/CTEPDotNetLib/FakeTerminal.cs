// Stands in for a CTEP payment terminal: it connects in to the listening Service over loopback and
// answers each sale from its amount. Amounts ending in 13 cents are refused by the card; amounts
// ending in 99 cents are approved but the link drops before the answer (the terminal reconnects a
// second later and keeps the sale as its last transaction). It keeps its last sale and its totals
// per acquirer, card brand and service for the period since it started.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CTEPDotNetLib.Transactions.Retail;

namespace CTEPDotNetLib
{
    internal sealed class FakeTerminal
    {
        const string Acquirer = "99900003", BrandName = "Bancontact", Brand = "Bancontact";
        readonly int Port;
        readonly string Identifier;
        readonly DateTime PeriodOpened = DateTime.Now;
        readonly Dictionary<string, long[]> Totals = new Dictionary<string, long[]>();
        volatile bool Running;
        TcpClient Link;
        Dictionary<string, string> Last;
        int Sequence;
        volatile bool Busy, ResetRequested;

        internal FakeTerminal(int port)
        {
            Port = port;
            Identifier = port.ToString("D8");
        }

        internal void Start()
        {
            Running = true;
            new Thread(Run) { IsBackground = true, Name = "CTEP terminal " + Port }.Start();
        }

        internal void Stop()
        {
            Running = false;
            Link?.Close();
        }

        void Run()
        {
            while (Running)
            {
                try
                {
                    using (Link = new TcpClient())
                    {
                        Link.Connect(IPAddress.Loopback, Port);
                        Send("HELLO", new Dictionary<string, string>
                        {
                            ["identifier"] = Identifier, ["model"] = "CTEP stand-in", ["serial"] = "SN" + Identifier,
                            ["software"] = "1.0", ["emv"] = "EMV 4.3",
                        });
                        var reader = new StreamReader(Link.GetStream(), Encoding.UTF8);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            Handle(Wire.Parse(line, out var fields), fields);
                    }
                }
                catch (Exception)
                {
                    // not listening yet, or the link broke: try again
                }
                Thread.Sleep(1000);
            }
        }

        void Handle(string verb, Dictionary<string, string> request)
        {
            if (verb == "RESET")
            {
                ResetRequested = Busy;
                return;
            }
            if (Busy)
            {
                Send("RESULT", Answer(verb, "Rejected", "1802", "Unexpected message"));
                return;
            }
            switch (verb)
            {
                case "SALE":
                    ResetRequested = false;
                    Busy = true;
                    new Thread(() => RunSale(request)) { IsBackground = true }.Start();
                    break;
                case "LAST":
                    Send("RESULT", Last == null ? Answer("LAST", "Rejected", "2808", "No transaction found")
                        : new Dictionary<string, string>(Last) { ["kind"] = "LAST" });
                    break;
                case "CARDINFO":
                    var info = Answer("CARDINFO", "None", "0000", "");
                    info["pan"] = ClippedPan;
                    info["token"] = "TK" + Identifier;
                    Send("RESULT", info);
                    break;
                case "BALANCE":
                    Send("RESULT", Balance(request["acquirer"]));
                    break;
            }
        }

        string ClippedPan => "6703XXXXXXXXX" + Identifier.Substring(4);

        void RunSale(Dictionary<string, string> request)
        {
            foreach (var step in new[] { TerminalEvents.TransactionStarted, TerminalEvents.InsertCard, TerminalEvents.CardInserted,
                TerminalEvents.PINEntry, TerminalEvents.RemoveCard, TerminalEvents.CardRemoved })
            {
                Send("EVENT", new Dictionary<string, string> { ["event"] = ((int)step).ToString() });
                Thread.Sleep(100);
                if (ResetRequested)
                {
                    Busy = false;
                    Send("RESULT", Answer("SALE", "Rejected", "2628", "Transaction cancelled by the cash register"));
                    return;
                }
            }
            var cents = long.Parse(request["cents"], CultureInfo.InvariantCulture);
            var refused = cents % 100 == 13;
            var result = refused ? Answer("SALE", "Rejected", "4206", "Refused by card") : Answer("SALE", "None", "0000", "");
            foreach (var name in new[] { "action", "id", "text", "proprietary" })
                result[name] = request[name];
            var currency = request["currency"] == "" ? "EUR" : request["currency"];
            result["authorized"] = refused ? "0" : request["cents"];
            result["acquirer"] = Acquirer;
            result["brandname"] = BrandName;
            result["brand"] = Brand;
            result["pan"] = ClippedPan;
            result["signature"] = "0";
            result["backup"] = "0";
            if (!refused)
            {
                result["authorization"] = (++Sequence).ToString("D6");
                Count(request["action"], cents, currency);
            }
            result["clientticket"] = Ticket(result, cents, currency, refused, "CARDHOLDER COPY");
            result["merchantticket"] = Ticket(result, cents, currency, refused, "MERCHANT COPY");
            Last = result;
            Busy = false;
            if (cents % 100 == 99)
            {
                Link.Close();
                return;
            }
            Send("RESULT", result);
            Send("EVENT", new Dictionary<string, string> { ["event"] = ((int)TerminalEvents.TerminalIdle).ToString() });
        }

        string Ticket(Dictionary<string, string> sale, long cents, string currency, bool refused, string copy) => string.Join("\n",
            BrandName.ToUpperInvariant(), copy, "Terminal: " + Identifier, "Date: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
            "Card: " + ClippedPan, (sale["action"] == "Refund" ? "REFUND " : "SALE ") + currency + " " + (cents / 100.0).ToString("0.00", CultureInfo.InvariantCulture),
            refused ? "REFUSED" : "Authorization: " + sale["authorization"], refused ? sale["description"] : "APPROVED", sale["text"]);

        void Count(string action, long cents, string currency)
        {
            var service = action == "Refund" ? "refundService" : "saleService";
            lock (Totals)
            {
                var key = service + "|" + currency;
                if (!Totals.TryGetValue(key, out var counter)) Totals[key] = counter = new long[2];
                counter[0]++;
                counter[1] += cents;
            }
        }

        Dictionary<string, string> Balance(string acquirer)
        {
            if (acquirer != Acquirer) return Answer("BALANCE", "Rejected", "2000", "Unknown acquirer identifier");
            var answer = Answer("BALANCE", "None", "0000", "");
            lock (Totals)
            {
                var i = 0;
                foreach (var total in Totals.OrderBy(t => t.Key))
                {
                    var key = total.Key.Split('|');
                    answer["service" + i] = key[0];
                    answer["currency" + i] = key[1];
                    answer["brandname" + i] = BrandName;
                    answer["brand" + i] = Brand;
                    answer["number" + i] = total.Value[0].ToString(CultureInfo.InvariantCulture);
                    answer["total" + i] = total.Value[1].ToString(CultureInfo.InvariantCulture);
                    // The period number is always 0001, and its opening time is when this
                    // FakeTerminal was created, because nothing in this stub closes a period or
                    // starts a new one.
                    answer["period" + i] = "0001";
                    answer["opened" + i] = PeriodOpened.ToString("o");
                    i++;
                }
                answer["count"] = i.ToString();
            }
            return answer;
        }

        Dictionary<string, string> Answer(string kind, string error, string incident, string description) => new Dictionary<string, string>
        {
            ["kind"] = kind, ["terminal"] = Identifier, ["time"] = DateTime.Now.ToString("o"),
            ["error"] = error, ["incident"] = incident, ["description"] = description,
        };

        void Send(string verb, Dictionary<string, string> fields)
        {
            var bytes = Encoding.UTF8.GetBytes(Wire.Format(verb, fields) + "\n");
            lock (this) Link.GetStream().Write(bytes, 0, bytes.Length);
        }
    }
}
