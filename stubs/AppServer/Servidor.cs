// The server stand-in's answers to each message of shared/PROTOCOL.md, computed from its state, and
// the pump stand-in that fills a queued order and reports it with 5/8 about every second.
using System.Globalization;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SelfServiceApp;

namespace AppServer;

class Sesion
{
    public TcpClient Cliente;
    public Device Device;      // after the challenge (3/3) is passed
    public int[] Reto;
    public Device Pendiente;   // named in 3/2, not yet proved
}

class Llenado
{
    public Account Cuenta;
    public Pump Pump;
    public Station Station;
    public double Autorizado, Llenado_Valor, Price;
    public int Orden, Adelante, Estado = 1;
    public string Info = "AGUARDE NA FILA";
}

class Servidor
{
    const string Id_Mensaje = "SELFSERVICEAPP";
    const string Alfabeto = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    readonly Estado estado;
    readonly Seed seed;
    readonly TextWriter log;
    readonly AES128 aes = new();
    readonly List<Sesion> sesiones = new();
    readonly List<Llenado> llenados = new();
    public int Milisegundos_Por_Paso = 1000;

    public Servidor(Estado estado, Seed seed, TextWriter log)
    {
        this.estado = estado;
        this.seed = seed;
        this.log = log;
        aes.AES128_Set_Key();
    }

    void Log(string s) { lock (log) log.WriteLine(s); }

    static string Azar(int n) => new(Enumerable.Range(0, n).Select(_ => Alfabeto[RandomNumberGenerator.GetInt32(Alfabeto.Length)]).ToArray());

    static double Valor(string s) =>
        double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;

    static string Reales(double v) => v.ToString("0.00", CultureInfo.GetCultureInfo("pt-BR"));

    void Enviar(Sesion s, byte[] payload, bool cifrar = true)
    {
        byte[] t = Trama.Armar(payload, cifrar, aes);
        try { lock (s) s.Cliente.GetStream().Write(t); } catch (Exception) { }
    }

    // Listens on 127.0.0.1 (port 0: a free one) and pings the connected apps every ping seconds.
    public int Escuchar(int port, int ping)
    {
        var oyente = new TcpListener(System.Net.IPAddress.Loopback, port);
        oyente.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(ping));
                Pings();
            }
        });
        Task.Run(async () =>
        {
            while (true)
            {
                var cliente = await oyente.AcceptTcpClientAsync();
                _ = Task.Run(() => Atender(cliente));
            }
        });
        return ((System.Net.IPEndPoint)oyente.LocalEndpoint).Port;
    }

    public void Atender(TcpClient cliente)
    {
        var s = new Sesion { Cliente = cliente };
        lock (sesiones) sesiones.Add(s);
        Enviar(s, new byte[] { 1, 1 }, false);
        var buffer = new List<byte>();
        byte[] lectura = new byte[4096];
        try
        {
            int n;
            while ((n = cliente.GetStream().Read(lectura, 0, lectura.Length)) > 0)
            {
                buffer.AddRange(lectura.Take(n));
                foreach (var (payload, cifrada) in Trama.Sacar(buffer, aes))
                {
                    try { lock (estado) Mensaje(s, payload, cifrada); }
                    catch (FormatException e) { Log("bad message " + payload[0] + "/" + payload[1] + ": " + e.Message); }
                }
            }
        }
        catch (IOException) { }
        lock (sesiones) sesiones.Remove(s);
        cliente.Close();
    }

    public void Pings()
    {
        lock (sesiones)
            foreach (var s in sesiones.Where(s => s.Device != null))
                Enviar(s, new byte[] { 1, 0 });
    }

    IEnumerable<Sesion> Sesiones_De(string phone)
    {
        lock (sesiones) return sesiones.Where(s => s.Device?.Phone == phone).ToList();
    }

    // The bank stand-in, on the server's input.
    public string Comando(string linea)
    {
        var p = linea.Trim().Split(' ', 2);
        if (p.Length == 2 && p[0] == "pix-paid")
            lock (estado)
            {
                if (!estado.Accounts.TryGetValue(p[1].Trim(), out var a) || a.Pix == null)
                    return "no PIX pending for " + p[1];
                double v = a.Pix.Amount;
                a.Movements.Add(new Movement { Date = DateTime.Now, Desc = "PIX recebido", Money = v });
                estado.Mensaje(a, "PIX de R$" + Reales(v) + " creditado na sua conta");
                a.Pix = null;
                estado.Guardar();
                return "PIX of R$" + Reales(v) + " credited to " + a.Phone;
            }
        return "commands: pix-paid PHONE";
    }

    void Mensaje(Sesion s, byte[] d, bool cifrada)
    {
        if (d.Length < 2) return;
        int g = d[0], f = d[1];
        var r = new Lector(d, 2);
        if (g == 1)
        {
            Log("ping answered by " + (s.Device?.Name ?? "?") + ": " + Encoding.ASCII.GetString(d, 1, d.Length - 1).TrimEnd('\0'));
            return;
        }
        if (g == 3)
        {
            Registro(s, f, r);
            return;
        }
        if (s.Device == null) return;
        if (g == 4)
        {
            Cadastro(s, f, r);
            return;
        }
        if (g != 5) return;
        estado.Accounts.TryGetValue(s.Device.Phone ?? "", out var a);
        if (a == null || !a.Confirmed)
        {
            if (f != 4 && f != 10) Enviar(s, new Escritor(5, f, 0).ToArray());
            return;
        }
        switch (f)
        {
            case 1: Enviar(s, Postos()); break;
            case 2: Enviar(s, Extrato(2, "Pontos " + Reales(a.Points), a.Movements.Where(m => m.Points != 0).Select(m => (m, m.Points)))); break;
            case 3: Enviar(s, Extrato(3, "Saldo R$" + Reales(a.Money), a.Movements.Where(m => m.Money != 0).Select(m => (m, m.Money)))); break;
            case 4: Mensajes(s, a, r); break;
            case 5: Enviar(s, Buscar(a, r.Str())); break;
            case 6: Enviar(s, Comprar(a, r.Byte(), r.Str(), r.Str())); break;
            case 7: Enviar(s, Llenado_Actual(7, a)); break;
            case 9: Enviar(s, Pix_Caso(a, r)); break;
            case 10:
                r.Byte();
                var nota = new Note { Date = DateTime.Now, Phone = a.Phone, Subject = r.Str(), Text = r.Str() };
                estado.Notes.Add(nota);
                estado.Guardar();
                Log($"NOTE from {a.Phone}: {nota.Subject}: {nota.Text}");
                break;
        }
    }

    void Registro(Sesion s, int f, Lector r)
    {
        if (r.Raw(Id_Mensaje.Length) != Id_Mensaje) return;
        if (f == 1)
        {
            var dev = new Device { Id = Azar(32), Key = Azar(255), Type = r.Byte(), Name = r.Str() };
            estado.Devices[dev.Id] = dev;
            estado.Guardar();
            Log("new device " + dev.Name);
            Enviar(s, new Escritor(3, 1).Raw(dev.Id).Raw(dev.Key).ToArray());
        }
        else if (f == 2)
        {
            if (!estado.Devices.TryGetValue(r.Raw(32), out var dev))
            {
                Enviar(s, new byte[] { 1, 2 });   // unknown here: the app starts over as a new device
                return;
            }
            s.Pendiente = dev;
            s.Reto = Enumerable.Range(0, 4).Select(_ => RandomNumberGenerator.GetInt32(255)).ToArray();
            var w = new Escritor(3, 2);
            foreach (int x in s.Reto) w.Byte(x);
            Enviar(s, w.ToArray());
        }
        else if (f == 3 && s.Pendiente != null && s.Reto != null)
        {
            string respuesta = r.Raw(4);
            bool ok = Enumerable.Range(0, 4).All(i => respuesta[i] == s.Pendiente.Key[s.Reto[i]]);
            s.Reto = null;
            if (!ok)
            {
                Log("device " + s.Pendiente.Name + " failed its challenge");
                s.Cliente.Close();
                return;
            }
            s.Device = s.Pendiente;
            bool registrado = s.Device.Phone != null && estado.Accounts.TryGetValue(s.Device.Phone, out var a) && a.Confirmed;
            Enviar(s, registrado ? new Escritor(3, 3, 1).Dbl(seed.AppVersion).ToArray() : new Escritor(3, 3, 0).ToArray());
        }
    }

    static bool Digitos(string s, int n) => s.Length == n && s.All(char.IsAsciiDigit);

    static bool Cpf_Valido(string c)
    {
        if (!Digitos(c, 11) || c.Distinct().Count() == 1) return false;
        for (int i = 0; i < 2; i++)
        {
            int tot = 0;
            for (int j = 0; j < 9 + i; j++) tot += (c[j] - '0') * (10 + i - j);
            int dig = 11 - tot % 11;
            if (dig >= 10) dig = 0;
            if (dig != c[9 + i] - '0') return false;
        }
        return true;
    }

    void Cadastro(Sesion s, int f, Lector r)
    {
        var dev = s.Device;
        if (f == 1)
        {
            string phone = r.Str(), cpf = r.Str(), name = r.Str(), referrer = r.Str();
            if (!Digitos(phone, 11) || !Cpf_Valido(cpf) || name.Trim().Length < 7 || (referrer != "" && !Digitos(referrer, 11)))
            {
                Enviar(s, new byte[] { 4, 1, 0 });
                return;
            }
            if (!estado.Accounts.TryGetValue(phone, out var a))
                estado.Accounts[phone] = a = new Account { Phone = phone };
            if (!a.Confirmed)
            {
                a.Cpf = cpf;
                a.Name = name;
                a.Referrer = referrer;
            }
            a.Code = RandomNumberGenerator.GetInt32(10000).ToString("0000");
            dev.PendingPhone = phone;
            estado.Guardar();
            Log($"SMS to {phone}: {a.Code}");
            Enviar(s, new byte[] { 4, 1, 1 });
        }
        else if (f == 2)
        {
            string code = r.Str();
            if (dev.PendingPhone == null || !estado.Accounts.TryGetValue(dev.PendingPhone, out var a))
            {
                Enviar(s, new byte[] { 4, 2, 2 });
                return;
            }
            if (code != a.Code)
            {
                Enviar(s, new byte[] { 4, 2, 3 });
                return;
            }
            if (!a.Confirmed)
            {
                a.Confirmed = true;
                a.Movements.Add(new Movement { Date = DateTime.Now, Desc = "Saldo inicial", Money = seed.OpeningBalance });
                estado.Mensaje(a, "Bem-vindo ao Self Service, " + a.Name + "!", "https://www.fuelapp.example/bem-vindo");
            }
            a.Code = null;
            foreach (var old in estado.Devices.Values.Where(d => d.Phone == a.Phone && d != dev))
            {
                old.Phone = null;
                lock (sesiones)
                    foreach (var os in sesiones.Where(x => x.Device == old))
                        Enviar(os, new byte[] { 1, 2 });
            }
            dev.Phone = a.Phone;
            dev.PendingPhone = null;
            estado.Guardar();
            Log("account " + a.Phone + " confirmed on " + dev.Name);
            Enviar(s, new byte[] { 4, 2, 1 });
        }
        else if (f == 3)
        {
            dev.Token = r.Str();
            estado.Guardar();
            Log("push token of " + dev.Name + " stored");
            Enviar(s, new byte[] { 4, 3, 1 });
        }
    }

    byte[] Postos()
    {
        var w = new Escritor(5, 1, 1).Count(seed.Stations.Count);
        foreach (var st in seed.Stations)
            w.Str(st.Image).Str(st.Hours).Str(st.Name)
             .Str(string.Join("  ", st.Prices.Select(p => p.Key + " R$" + Reales(p.Value))))
             .Str(st.Address).Str(st.Coordinates);
        return w.ToArray();
    }

    static byte[] Extrato(int f, string titulo, IEnumerable<(Movement m, double v)> filas)
    {
        var lista = filas.Reverse().Take(100).ToList();
        var w = new Escritor(5, f, 1).Str(titulo).Count(lista.Count);
        foreach (var (m, v) in lista)
            w.Str(m.Date.ToString("dd/MM/yy HH:mm")).Str(m.Desc).Str((v < 0 ? "-" : "") + Reales(Math.Abs(v)));
        return w.ToArray();
    }

    void Mensajes(Sesion s, Account a, Lector r)
    {
        if (r.Byte() == 1)
        {
            int n = r.Int();
            for (int i = 0; i < n && !r.Fin; i++)
            {
                int id = r.Int();
                var m = a.Messages.FirstOrDefault(x => x.Id == id);
                if (m != null) m.Delivered = true;
            }
            estado.Guardar();
            return;
        }
        // None new: 1 with a count of 0, as Notificaciones reads 0 as a server fault.
        var nuevos = a.Messages.Where(m => !m.Delivered).Take(50).ToList();
        var w = new Escritor(5, 4, 1).Count(nuevos.Count);
        foreach (var m in nuevos)
            w.Int(m.Id).Str(m.Texto).Int(m.Texto_Size).Str(m.Foto).Int(m.Foto_HR).Str(m.Link).Str(m.Endereco)
             .Str(m.Created.ToString("dd/MM/yy HH:mm"), 17).Str("", 17);
        Enviar(s, w.ToArray());
    }

    Llenado Corriendo(Account a)
    {
        lock (llenados) return llenados.FirstOrDefault(l => l.Cuenta == a);
    }

    byte[] Buscar(Account a, string qr)
    {
        if (Corriendo(a) != null) return new byte[] { 5, 5, 7 };
        var pump = seed.Pumps.FirstOrDefault(p => p.Qr == qr);
        var prod = seed.Products.FirstOrDefault(p => p.Qr == qr);
        if (pump != null && !pump.Maintenance)
        {
            var st = seed.Stations.First(x => x.Id == pump.Station);
            return new Escritor(5, 5, 1).Dbl(a.Money).Dbl(st.Prices[pump.Fuel]).Str(pump.Name, 22).Str(st.Name, 51)
                .Str(st.Address, 51).Str(pump.Photo, 201).Int(pump.Number).Dbl(0).Dbl(a.Points).ToArray();
        }
        if (prod != null)
        {
            var st = seed.Stations.First(x => x.Id == prod.Station);
            return new Escritor(5, 5, 1).Dbl(a.Money).Dbl(prod.Price).Str(prod.Name, 22).Str(st.Name, 51)
                .Str(st.Address, 51).Str(prod.Photo, 201).Int(0).Dbl(prod.Points).Dbl(a.Points).ToArray();
        }
        return new byte[] { 5, 5, 0 };
    }

    byte[] Comprar(Account a, int modo, string qr, string monto)
    {
        var prod = seed.Products.FirstOrDefault(p => p.Qr == qr);
        if (prod != null)
        {
            if (modo == 1 ? prod.Points <= 0 || a.Points < prod.Points : a.Money < prod.Price)
                return new byte[] { 5, 6, 2 };
            a.Movements.Add(modo == 1
                ? new Movement { Date = DateTime.Now, Desc = prod.Name, Points = -prod.Points }
                : new Movement { Date = DateTime.Now, Desc = prod.Name, Money = -prod.Price, Points = Math.Floor(prod.Price) });
            estado.Mensaje(a, "Compra concluida: " + prod.Name);
            estado.Guardar();
            Log($"{a.Phone} bought {prod.Name}");
            return new byte[] { 5, 6, 9 };
        }
        var pump = seed.Pumps.FirstOrDefault(p => p.Qr == qr);
        if (pump == null || pump.Maintenance || modo != 0) return new byte[] { 5, 6, 0 };
        if (Corriendo(a) != null) return new byte[] { 5, 6, 7 };
        double valor = Math.Round(Valor(monto), 2);
        if (valor < 1 || valor > a.Money) return new byte[] { 5, 6, 2 };
        var st = seed.Stations.First(x => x.Id == pump.Station);
        var l = new Llenado { Cuenta = a, Pump = pump, Station = st, Autorizado = valor, Price = st.Prices[pump.Fuel], Orden = estado.NextOrder++ };
        lock (llenados)
        {
            l.Adelante = llenados.Count(x => x.Pump == pump);
            llenados.Add(l);
        }
        estado.Guardar();
        Log($"{a.Phone} queued order {l.Orden} at {pump.Name} for R${Reales(valor)}, {l.Adelante} ahead");
        _ = Task.Run(() => Bomba(l));
        return new Escritor(5, 6, 1).Dbl(a.Money).Dbl(l.Price).Int(l.Orden).Int(l.Adelante).ToArray();
    }

    // The pump stand-in: waits for the orders ahead, fills two litres a step up to the authorised
    // amount or the tank, charges what was filled and credits a point a real.
    async Task Bomba(Llenado l)
    {
        double litros = 0;
        while (l.Estado != 0)
        {
            await Task.Delay(Milisegundos_Por_Paso);
            lock (estado)
            {
                lock (llenados) l.Adelante = llenados.TakeWhile(x => x != l).Count(x => x.Pump == l.Pump);
                if (l.Adelante > 0)
                    l.Info = "AGUARDE NA FILA";
                else if (l.Llenado_Valor < l.Autorizado && litros < l.Pump.TankLitres)
                {
                    litros = Math.Min(litros + 2, l.Pump.TankLitres);
                    l.Llenado_Valor = Math.Min(Math.Round(litros * l.Price, 2), l.Autorizado);
                    l.Estado = 2;
                    l.Info = "ABASTECENDO";
                }
                else
                {
                    l.Estado = 0;
                    l.Info = "ABASTECIMENTO CONCLUIDO";
                    lock (llenados) llenados.Remove(l);
                    var a = l.Cuenta;
                    a.Movements.Add(new Movement { Date = DateTime.Now, Desc = "Abastecimento " + l.Pump.Name, Money = -l.Llenado_Valor, Points = Math.Floor(l.Llenado_Valor) });
                    estado.Mensaje(a, "Abastecimento concluido: R$" + Reales(l.Llenado_Valor) + " em " + l.Station.Name);
                    estado.Guardar();
                    Log($"order {l.Orden} done: R${Reales(l.Llenado_Valor)}");
                }
                var w = new Escritor(5, 8, l.Estado).Dbl(l.Llenado_Valor).Str(l.Info, 50).Int(l.Adelante).ToArray();
                foreach (var s in Sesiones_De(l.Cuenta.Phone)) Enviar(s, w);
            }
        }
    }

    byte[] Llenado_Actual(int f, Account a)
    {
        var l = Corriendo(a);
        if (l == null) return new byte[] { 5, (byte)f, 1, 0 };
        return new Escritor(5, f, 1, l.Estado).Dbl(l.Llenado_Valor).Dbl(l.Autorizado).Dbl(a.Money).Dbl(l.Price)
            .Str(l.Pump.Name, 22).Str(l.Station.Name, 51).Str(l.Station.Address, 51).Str(l.Pump.Photo, 201)
            .Str(l.Info, 50).Int(l.Orden).Int(l.Adelante).ToArray();
    }

    byte[] Pix_Caso(Account a, Lector r)
    {
        int caso = r.Byte(), resultado = 1;
        if (caso == 1 && a.Pix == null)
        {
            double v = Math.Round(Valor(r.Str()), 2);
            if (v < 1)
                resultado = 12;
            else
            {
                string tx = Azar(20);
                a.Pix = new Pix { Amount = v, Fee = seed.PixFee, TxId = tx, Created = DateTime.Now, Code = Pix_Codigo(seed.PixKey, v + seed.PixFee, tx) };
                Log($"PIX of R${Reales(v)} for {a.Phone} waits for payment ({tx})");
            }
        }
        else if (caso == 2 && a.Pix != null)
        {
            if (DateTime.Now - a.Pix.Created < TimeSpan.FromMinutes(1))
                resultado = 21;
            else
                a.Pix = null;
        }
        estado.Guardar();
        var p = a.Pix;
        return new Escritor(5, 9, resultado, p == null ? 0 : 1).Dbl(a.Money).Dbl(p?.Amount ?? 0).Dbl(p?.Fee ?? 0).Str(p?.Code ?? "").ToArray();
    }

    // A PIX copy-and-paste code (EMV fields, CRC16-CCITT at the end) for the amount and transaction.
    static string Pix_Codigo(string chave, double total, string tx)
    {
        static string F(string id, string v) => id + v.Length.ToString("00") + v;
        string s = F("00", "01") + F("26", F("00", "BR.GOV.BCB.PIX") + F("01", chave)) + F("52", "0000") + F("53", "986")
                 + F("54", total.ToString("0.00", CultureInfo.InvariantCulture)) + F("58", "BR") + F("59", "SELF SERVICE")
                 + F("60", "SAO PAULO") + F("62", F("05", tx)) + "6304";
        int crc = 0xFFFF;
        foreach (byte b in Encoding.ASCII.GetBytes(s))
        {
            crc ^= b << 8;
            for (int i = 0; i < 8; i++) crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
        }
        return s + (crc & 0xFFFF).ToString("X4");
    }
}
