// Stand-in for the app's server (shared/PROTOCOL.md): listens on 127.0.0.1, keeps its state in a
// data folder, prints the SMS it would send, and takes "pix-paid PHONE" on its input as the bank.
// dotnet run --project stubs/AppServer -- [--port 54000] [--data DIR] [--ping SECONDS]
using System.Net;
using System.Net.Sockets;
using AppServer;

int port = 54000, ping = 30;
string data = "appserver-data";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--ping") ping = int.Parse(args[i + 1]);
}

var servidor = new Servidor(Estado.Cargar(data), Estado.Leer_Seed(), Console.Out);
var oyente = new TcpListener(IPAddress.Loopback, port);
oyente.Start();
Console.WriteLine($"AppServer listening on 127.0.0.1:{((IPEndPoint)oyente.LocalEndpoint).Port}, data in {Path.GetFullPath(data)}");
_ = Task.Run(async () =>
{
    while (true)
    {
        await Task.Delay(TimeSpan.FromSeconds(ping));
        servidor.Pings();
    }
});
_ = Task.Run(() =>
{
    string linea;
    while ((linea = Console.ReadLine()) != null)
        Console.WriteLine(servidor.Comando(linea));
});
while (true)
{
    var cliente = await oyente.AcceptTcpClientAsync();
    _ = Task.Run(() => servidor.Atender(cliente));
}
