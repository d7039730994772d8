// Stands in for the CTEP library's Terminal, TerminalEvent, Version and CTEPError types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace CTEPDotNetLib
{
    /// <summary>A connected terminal: who it is, and the requests waiting for its answer.</summary>
    public class Terminal
    {
        readonly Engine Engine;
        readonly TcpClient Link;
        readonly Dictionary<string, string> Hello;
        readonly Dictionary<string, Action<Dictionary<string, string>>> Pending = new Dictionary<string, Action<Dictionary<string, string>>>();
        internal bool NotificationsEnabled;

        internal Terminal(Engine engine, TcpClient link, Dictionary<string, string> hello)
        {
            Engine = engine;
            Link = link;
            Hello = hello;
        }

        public string identifier() => Hello["identifier"];
        public string model() => Hello["model"];
        public string serialNumber() => Hello["serial"];
        public string softwareVersion() => Hello["software"];
        public string EMVKernelVersion() => Hello["emv"];
        public void enableNotifications(bool enable) => NotificationsEnabled = enable;

        /// <summary>Aborts what the terminal is doing; a running sale answers with an error.</summary>
        public void resetTransaction() => Send("RESET", new Dictionary<string, string>());

        internal string CurrencyCode => Engine.CurrencyCode;

        /// <summary>Sends a request; its answer (RESULT kind=verb) goes to onResult on the link's thread.</summary>
        internal void Request(string verb, Dictionary<string, string> fields, Action<Dictionary<string, string>> onResult)
        {
            if (!Link.Connected) throw new InvalidOperationException("No connection with terminal " + identifier());
            lock (Pending) Pending[verb] = onResult;
            Send(verb, fields);
        }

        internal void Complete(Dictionary<string, string> fields)
        {
            Action<Dictionary<string, string>> onResult;
            lock (Pending)
            {
                if (!Pending.TryGetValue(fields["kind"], out onResult)) return;
                Pending.Remove(fields["kind"]);
            }
            onResult(fields);
        }

        void Send(string verb, Dictionary<string, string> fields)
        {
            var line = Wire.Format(verb, fields);
            Engine.Trace("> " + line);
            var bytes = Encoding.UTF8.GetBytes(line + "\n");
            lock (Link) Link.GetStream().Write(bytes, 0, bytes.Length);
        }

        internal void Close() => Link.Close();
    }

    public class TerminalEvent
    {
        readonly TerminalEvents Event;

        internal TerminalEvent(TerminalEvents terminalEvent) => Event = terminalEvent;

        public TerminalEvents type() => Event;

        /// <summary>The event's name in words, e.g. "insert card".</summary>
        public string description() =>
            Regex.Replace(Event.ToString(), "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ").ToLowerInvariant();
    }

    public static class Version
    {
        /// <summary>
        /// This reads the version of the assembly that holds this stub, so it reports no version of
        /// the real CTEP library.
        /// </summary>
        public static string getLibraryVersion() => typeof(Version).Assembly.GetName().Version.ToString();
    }

    public class CTEPError
    {
        readonly CTEPErrorCode Code;
        readonly string Description, IncidentCode;

        internal CTEPError(Dictionary<string, string> fields)
        {
            Code = (CTEPErrorCode)Enum.Parse(typeof(CTEPErrorCode), fields["error"]);
            Description = fields.TryGetValue("description", out var description) ? description : "";
            IncidentCode = fields.TryGetValue("incident", out var incident) ? incident : "0000";
        }

        public CTEPErrorCode code() => Code;
        public string description() => Description;
        public string incidentCode() => IncidentCode;
    }
}
