using System.Diagnostics;
using System.Text;
using AppServer;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelfServiceApp.Tests;

// A writer that two threads may use at once (the app's and the server's outputs).
class Registro : TextWriter
{
    readonly StringBuilder sb = new();
    public override Encoding Encoding => Encoding.UTF8;
    public override void Write(char value) { lock (sb) sb.Append(value); }
    public override void Write(string value) { lock (sb) sb.Append(value); }
    public override string ToString() { lock (sb) return sb.ToString(); }
}

// The server stand-in on a free loopback port and the app, started in this process by the phone
// stand-in as Android starts it. One app per process: the jobs run in order on it.
public class App_Fixture : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "selfservice-tests-" + Guid.NewGuid().ToString("N")[..8]);
    internal readonly Registro ServerLog = new(), PhoneOut = new();
    internal readonly Servidor Server;
    internal readonly Estado Estado;
    public readonly int Port;
    public readonly Phone Phone;
    public const string Telefono = "11987654321", Cpf = "52998224725";

    public App_Fixture()
    {
        Estado = Estado.Cargar(Path.Combine(Dir, "server"));
        Server = new Servidor(Estado, Estado.Leer_Seed(), ServerLog) { Milisegundos_Por_Paso = 500 };
        Port = Server.Escuchar(0, 1);
        Environment.SetEnvironmentVariable("SELFSERVICE_SERVER", "127.0.0.1");
        Environment.SetEnvironmentVariable("SELFSERVICE_PORT", Port.ToString());
        Phone = Phone.Start(Path.Combine(Dir, "phone"), PhoneOut);
    }

    public string Run(string command) => Phone.Run(command);

    public void Dispose()
    {
        foreach (var p in Other_Phone.Started) p.Dispose();
    }

    // Polls the screen until it shows every text, as a person waits for the page.
    public string Screen(params string[] texts)
    {
        string s = "";
        for (int i = 0; i < 100; i++)
        {
            s = Phone.Run("show");
            if (texts.All(s.Contains)) return s;
            Thread.Sleep(100);
        }
        throw new XunitException("screen never showed " + string.Join(", ", texts) + ":\n" + s);
    }

    internal static string Until(Func<string> text, string expected, int seconds = 15)
    {
        var sw = Stopwatch.StartNew();
        string s;
        while (!(s = text()).Contains(expected))
        {
            if (sw.Elapsed.TotalSeconds > seconds) throw new XunitException("never saw " + expected + " in:\n" + s);
            Thread.Sleep(100);
        }
        return s;
    }

    public string Sms(string phone) =>
        System.Text.RegularExpressions.Regex.Matches(Until(() => ServerLog.ToString(), "SMS to " + phone), "SMS to " + phone + ": (\\d{4})")[^1].Groups[1].Value;
}

// Another start of the app, as its own process (the phone stand-in's program), with its own data.
public sealed class Other_Phone : IDisposable
{
    readonly Process p;
    readonly Registro salida = new();
    internal static readonly List<Other_Phone> Started = new();

    public Other_Phone(App_Fixture f, string dataDir, int port = 0)
    {
        var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Phone.dll")}\" --data \"{dataDir}\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        psi.Environment["SELFSERVICE_SERVER"] = "127.0.0.1";
        psi.Environment["SELFSERVICE_PORT"] = (port > 0 ? port : f.Port).ToString();
        p = Process.Start(psi);
        Started.Add(this);
        p.OutputDataReceived += (s, e) => { if (e.Data != null) salida.WriteLine(e.Data); };
        p.BeginOutputReadLine();
    }

    public string Output => salida.ToString();
    public bool Exited => p.WaitForExit(15000);

    public string Send(string command, string expected)
    {
        int antes = Output.Length;
        p.StandardInput.WriteLine(command);
        return App_Fixture.Until(() => Output[antes..], expected, 30);
    }

    public void Dispose()
    {
        if (!p.HasExited) p.Kill();
    }
}

// Runs the tests of a class in the order of their names (Job01_..., Job02_...).
public class By_Name : ITestCaseOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
        testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
}
