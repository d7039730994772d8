using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using WWClient;
using Xunit;

/// <summary>WWService under mono-service (it listens on the fixed port 6127) driven through WWClient.</summary>
public class WWServiceTests
{
    const string Endpoint = "http://127.0.0.1:6127";

    sealed class Service : IDisposable
    {
        public readonly string Folder, EventLog;
        Process process;

        public Service(string portList = null)
        {
            Folder = Directory.CreateTempSubdirectory("wwservice-").FullName;
            EventLog = Path.Combine(Folder, "eventlog");
            foreach (var file in Directory.GetFiles(Path.Combine(Suite.Bin, "WWService")).Where(f => f.EndsWith(".exe") || f.EndsWith(".dll")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            if (portList != null) File.WriteAllText(Path.Combine(Folder, "port.list"), portList);
            Start();
        }

        public void Start()
        {
            var lockFile = Path.Combine(Folder, "lock");
            File.Delete(lockFile);
            var info = new ProcessStartInfo("mono-service", ["-l:" + lockFile, "-d:" + Folder, "-m:WWService", "WWService.exe"]);
            info.Environment["MONO_EVENTLOG_TYPE"] = "local:" + EventLog;
            Process.Start(info)!.WaitForExit();
            process = Process.GetProcessById(Eventually(() => File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile), out var pid) ? pid : 0, pid => pid > 0, 20));
        }

        /// <summary>SIGTERM as a service manager stops it; true when the process ends.</summary>
        public bool Stop()
        {
            Process.Start("kill", ["-TERM", process.Id.ToString()])!.WaitForExit();
            return process.WaitForExit(20000);
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
        }
    }

    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static T Eventually<T>(Func<T> read, Func<T, bool> done, int seconds = 60)
    {
        var watch = Stopwatch.StartNew();
        for (var value = read(); ; Thread.Sleep(200), value = read())
            if (done(value) || watch.Elapsed.TotalSeconds > seconds) return value;
    }

    static List<string> StatusesUntilFinal(WWComClass client, string id)
    {
        var seen = new List<string>();
        Eventually(() => { var s = client.GetTransacStatus(id); if (seen.LastOrDefault() != s.Status) seen.Add(s.Status); return s.StatusCode; },
            code => code >= 2 && code <= 5);
        return seen;
    }

    /// <summary>Once the service listens: a client made while it is down falls back to an unchecked binding.</summary>
    static WWComClass Connect()
    {
        Eventually(() => { try { new TcpClient().Connect(IPAddress.Loopback, 6127); return true; } catch (SocketException) { return false; } }, up => up);
        return new WWComClass(Endpoint);
    }

    [Fact]
    public void SalesOnTwoTerminalsThenTheListSurvivesARestart()
    {
        using var service = new Service();
        var client = Connect();
        Assert.Equal("1.0.0.0", client.ServiceVersion());

        int port1 = FreePort(), port2 = FreePort();
        Assert.Equal("OK", client.AddTerminal(port1, "Till 1"));
        Assert.Equal("OK", client.AddTerminal(port2, "Till 2"));
        Assert.StartsWith("Port " + port1 + " already exist", client.AddTerminal(port1, "again"));
        string terminal1 = port1.ToString("D8"), terminal2 = port2.ToString("D8");
        var list = Eventually(client.GetTerminalList, l => l.Split('\n').Length > 2);
        Assert.Contains(terminal1 + "*Till 1", list);
        Assert.Contains(terminal2 + "*Till 2", list);
        Assert.Equal(-1, client.NewTransac(5, "00000000", "").StatusCode);

        // A sale waits 10 s after the terminal's previous one, holding the service's dispatcher, so
        // sales asked for meanwhile on the other terminal are still waiting.
        var first = client.NewTransac(3, terminal1, "");
        Assert.Equal(2, Eventually(() => client.GetTransacStatus(first.Description), s => s.StatusCode >= 2).StatusCode);
        var refused = client.NewTransac(10.13, terminal1, "");
        Eventually(() => client.GetTransacStatus(refused.Description).Status, s => s == "OnTerminal");
        Assert.Equal(-7, client.NewTransac(1, terminal1, "").StatusCode);

        var removed = client.NewTransac(7, terminal2, "");
        Assert.Equal("Cancelled", client.RemoveTransaction(removed.Description).Status);
        Assert.Equal(5, client.GetTransacStatus(removed.Description).StatusCode);

        var approved = client.NewTransac(12.50, terminal2, "Receipt @transacid");
        var approvedStatuses = StatusesUntilFinal(client, approved.Description);
        Assert.Equal(["Waiting", "OnTerminal", "Ok"], approvedStatuses);
        var response = client.GetTransactionReponse(approved.Description);
        Assert.Equal(("Ok", "Bancontact", 12.50), (response.State, response.CardName, response.AuthorizedAmount));
        Assert.Matches("^[0-9]{6}$", response.AuthorizationCode);
        Assert.Contains("APPROVED", response.CustomerTicket);
        Assert.Contains("Receipt " + approved.Description, response.CustomerTicket);
        Assert.Contains("MERCHANT COPY", response.MerchantTicket);

        var refusedStatus = Eventually(() => client.GetTransacStatus(refused.Description), s => s.StatusCode >= 2);
        Assert.Equal(("Error", "Refused by card"), (refusedStatus.Status, refusedStatus.Description));
        Assert.Equal("Refused by card", client.GetTransactionReponse(refused.Description).Message);

        var last = client.GetLastTransaction(terminal2);
        Assert.Equal((response.AuthorizationCode, "Ok"), (last.AuthorizationCode, last.State));

        Assert.True(service.Stop(), "the service process ended after stop");
        Assert.NotEmpty(Directory.GetFiles(service.EventLog, "*.log", SearchOption.AllDirectories));
        service.Start();
        Assert.Equal([port1 + "*Till 1", port2 + "*Till 2"], Connect().GetPortListened());
        Assert.True(service.Stop());
    }

    [Fact]
    public void AStartThatFailsKeepsThePortList()
    {
        var blocker = new TcpListener(IPAddress.Any, 6127);
        blocker.Start();
        try
        {
            using var service = new Service("4001*Counter 2\n");
            Assert.True(Eventually(() => Directory.Exists(service.EventLog) && Directory.GetFiles(service.EventLog, "*.log", SearchOption.AllDirectories).Any(f => File.ReadAllText(f).Contains("Service Closed")), closed => closed), "the failed start closed the service");
            Assert.Equal("4001*Counter 2\n", File.ReadAllText(Path.Combine(service.Folder, "port.list")));
        }
        finally { blocker.Stop(); }
    }
}
