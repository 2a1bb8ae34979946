// The server stand-in's state: the seed (stations, pumps, products, newest app version) and what it
// keeps in its data folder (devices, accounts with their movements, messages, PIX and notes).
using System.Text.Json;

namespace AppServer;

class Station { public string Id, Name, Address, Coordinates, Image, Hours; public Dictionary<string, double> Prices = new(); }
class Pump { public string Qr, Station, Name, Fuel, Photo; public int Number; public double TankLitres; public bool Maintenance; }
class Product { public string Qr, Station, Name, Photo; public double Price, Points; }

class Seed
{
    public double AppVersion, OpeningBalance, PixFee;
    public string PixKey;
    public List<Station> Stations = new();
    public List<Pump> Pumps = new();
    public List<Product> Products = new();
}

class Device { public string Id, Key, Name, Phone, PendingPhone, Token; public int Type; }

class Movement { public DateTime Date; public string Desc; public double Money, Points; }

class Message
{
    public int Id, Texto_Size = 16, Foto_HR;
    public string Texto, Foto = "", Link = "", Endereco = "";
    public DateTime Created;
    public bool Delivered;
}

class Pix { public double Amount, Fee; public string TxId, Code; public DateTime Created; }

class Account
{
    public string Phone, Cpf, Name, Referrer, Code;
    public bool Confirmed;
    public List<Movement> Movements = new();
    public List<Message> Messages = new();
    public Pix Pix;
    public double Money => Math.Round(Movements.Sum(m => m.Money), 2);
    public double Points => Math.Round(Movements.Sum(m => m.Points), 2);
}

class Note { public DateTime Date; public string Phone, Subject, Text; }

class Estado
{
    public Dictionary<string, Device> Devices = new();
    public Dictionary<string, Account> Accounts = new();
    public List<Note> Notes = new();
    public int NextMessageId = 1, NextOrder = 1;

    static readonly JsonSerializerOptions Opciones = new() { IncludeFields = true, WriteIndented = true };
    [System.Text.Json.Serialization.JsonIgnore] public string Archivo;

    public static Estado Cargar(string carpeta)
    {
        Directory.CreateDirectory(carpeta);
        string archivo = Path.Combine(carpeta, "state.json");
        var e = File.Exists(archivo) ? JsonSerializer.Deserialize<Estado>(File.ReadAllText(archivo), Opciones) : new Estado();
        e.Archivo = archivo;
        return e;
    }

    public void Guardar() => File.WriteAllText(Archivo, JsonSerializer.Serialize(this, Opciones));

    public static Seed Leer_Seed() =>
        JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), Opciones);

    public void Mensaje(Account a, string texto, string link = "")
    {
        a.Messages.Add(new Message { Id = NextMessageId++, Texto = texto, Link = link, Created = DateTime.Now });
    }
}
