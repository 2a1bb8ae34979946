// Stand-in for the app's server (shared/PROTOCOL.md): listens on 127.0.0.1, keeps its state in a
// data folder, prints the SMS it would send, and takes "pix-paid PHONE" on its input as the bank.
// dotnet run --project stubs/AppServer -- [--port 54000] [--data DIR] [--ping SECONDS]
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
int puerto = servidor.Escuchar(port, ping);
Console.WriteLine($"AppServer listening on 127.0.0.1:{puerto}, data in {Path.GetFullPath(data)}");
string linea;
while ((linea = Console.ReadLine()) != null)
    Console.WriteLine(servidor.Comando(linea));
await Task.Delay(Timeout.Infinite);
