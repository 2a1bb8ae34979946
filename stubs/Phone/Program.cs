// The phone stand-in: starts the app as Android does and takes the commands of shared/DESIGN.md
// on its input, one a line.
// SELFSERVICE_SERVER=127.0.0.1 dotnet run --project stubs/Phone -- [--data DIR]
string data = "phone-data";
for (int i = 0; i + 1 < args.Length; i += 2)
    if (args[i] == "--data") data = args[i + 1];

PhoneHost.Screen.Quitting += () => Environment.Exit(0);
var phone = Phone.Start(data, Console.Out);
Console.WriteLine(phone.Run("show"));
string linea;
while (!phone.Closed && (linea = Console.ReadLine()) != null)
{
    if (linea.Trim() == "quit") break;
    Console.WriteLine(phone.Run(linea));
}
Environment.Exit(0);
