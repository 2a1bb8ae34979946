// The wire format of shared/PROTOCOL.md, from the server's side: frames (length, cipher flag,
// payload, checksum) and the field encodings (str, int, dbl, count, byte).
using System.Text;
using SelfServiceApp;

namespace AppServer;

class Escritor
{
    readonly List<byte> b = new();
    public Escritor(params int[] bytes) { foreach (var x in bytes) b.Add((byte)x); }
    public Escritor Byte(int x) { b.Add((byte)x); return this; }
    public Escritor Count(int x) { b.Add((byte)x); b.Add((byte)(x >> 8)); return this; }
    public Escritor Int(int x) { b.Add(4); b.AddRange(BitConverter.GetBytes(x)); return this; }
    public Escritor Dbl(double x) { b.Add(8); b.AddRange(BitConverter.GetBytes(x)); return this; }
    public Escritor Raw(string s) { b.AddRange(Encoding.ASCII.GetBytes(s)); return this; }
    public Escritor Str(string s, int max = 255)
    {
        if (s.Length > max) s = s[..max];
        b.Add((byte)s.Length);
        return Raw(s);
    }
    public byte[] ToArray() => b.ToArray();
}

class Lector
{
    readonly byte[] d;
    public int Pos;
    public Lector(byte[] d, int pos) { this.d = d; Pos = pos; }
    public bool Fin => Pos >= d.Length;
    public int Byte() => Pos < d.Length ? d[Pos++] : throw new FormatException("short frame");
    public string Raw(int n)
    {
        if (Pos + n > d.Length) throw new FormatException("short frame");
        string s = Encoding.ASCII.GetString(d, Pos, n);
        Pos += n;
        return s;
    }
    public string Str() => Raw(Byte()).TrimEnd('\0');
    public int Int()
    {
        if (Byte() != 4) throw new FormatException("int expected");
        int x = BitConverter.ToInt32(d, Pos);
        Pos += 4;
        return x;
    }
}

static class Trama
{
    static int Suma(byte[] t, int desde, int hasta)
    {
        int chk = 0;
        for (int i = desde; i < hasta; i++)
        {
            chk += t[i];
            if (chk > 32767) chk -= 32767;
        }
        return chk;
    }

    public static byte[] Armar(byte[] payload, bool cifrar, AES128 aes)
    {
        byte[] cuerpo = payload;
        if (cifrar)
        {
            int bloques = (payload.Length + 14) / 15;
            cuerpo = new byte[bloques * 16];
            for (int i = 0; i < bloques; i++)
            {
                byte[] bloque = new byte[16];
                Array.Copy(payload, i * 15, bloque, 0, Math.Min(15, payload.Length - i * 15));
                bloque[15] = (byte)Random.Shared.Next(256);
                aes.AES_Encrypt(bloque);
                Array.Copy(bloque, 0, cuerpo, i * 16, 16);
            }
        }
        int len = cuerpo.Length + 5;
        byte[] t = new byte[len];
        t[0] = (byte)len; t[1] = (byte)(len >> 8);
        t[2] = (byte)(cifrar ? 1 : 0);
        Array.Copy(cuerpo, 0, t, 3, cuerpo.Length);
        int chk = Suma(t, 2, len - 2);
        t[len - 2] = (byte)chk; t[len - 1] = (byte)(chk >> 8);
        return t;
    }

    // Takes the complete frames off the front of buffer; a frame with a wrong checksum drops what
    // is buffered. Returns the payloads, deciphered where the frame says so.
    public static List<(byte[] Payload, bool Cifrada)> Sacar(List<byte> buffer, AES128 aes)
    {
        var salida = new List<(byte[], bool)>();
        while (buffer.Count >= 6)
        {
            int len = buffer[0] | buffer[1] << 8;
            if (len < 6) { buffer.Clear(); break; }
            if (buffer.Count < len) break;
            byte[] t = buffer.GetRange(0, len).ToArray();
            buffer.RemoveRange(0, len);
            if (Suma(t, 2, len - 2) != (t[len - 2] | t[len - 1] << 8)) { buffer.Clear(); break; }
            if (t[2] == 0)
            {
                salida.Add((t[3..(len - 2)], false));
                continue;
            }
            var payload = new List<byte>();
            for (int p = 3; p + 16 <= len - 2; p += 16)
            {
                byte[] bloque = t[p..(p + 16)];
                aes.AES_Decrypt(bloque);
                payload.AddRange(bloque.Take(15));
            }
            salida.Add((payload.ToArray(), true));
        }
        return salida;
    }
}
