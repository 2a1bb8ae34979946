/*
 * Parses replies built with Escritor into statement, points and station lists, checks that the
 * private frame reader drops a frame with an altered last byte and joins one that arrives in two
 * pieces, and saves and reloads messages. Each test writes its input into shared Globales buffers
 * before reading it back.
 */
using System.Reflection;
using AppServer;
using Xunit;

namespace SelfServiceApp.Tests;

// The rules the jobs rest on: the reply readers, the frame reader and the message store.
[Collection("App")]
public class Rules
{
    readonly App_Fixture f;
    public Rules(App_Fixture f) { this.f = f; }

    /// <summary>
    /// Writes a reply to the start of the shared buffer and returns its length plus one as the
    /// value for Lista_Leer, so a 20-byte reply gives 21.
    /// </summary>
    static int Put(byte[] data)
    {
        Array.Copy(data, Globales.Fn_Trama, data.Length);
        return data.Length + 1;
    }

    [Fact]
    public void Saldo_reads_a_statement_into_title_rows_and_colours()
    {
        var reply = new Escritor().Str("Saldo R$45,50").Count(2)
            .Str("01/12/26 10:00").Str("PIX recebido").Str("50,00")
            .Str("02/12/26 11:30").Str("Abastecimento").Str("-4,50").ToArray();
        var saldo = new Saldo_CLS_V.Saldo_CLS { Lista_Leer = Put(reply) };
        Assert.Equal("Saldo R$45,50", saldo.Titulo);
        // The colour follows the value's sign: 50,00 is Green and -4,50 is Red.
        Assert.Collection(saldo.Lista,
            r => Assert.Equal(("01/12/26 10:00", "PIX recebido", "50,00", "Green"), (r.Fecha_Str, r.Desc_Str, r.Valor_Str, r.Color_Str)),
            r => Assert.Equal(("02/12/26 11:30", "Abastecimento", "-4,50", "Red"), (r.Fecha_Str, r.Desc_Str, r.Valor_Str, r.Color_Str)));
    }

    [Fact]
    public void Short_or_cut_replies_are_read_without_a_crash()
    {
        // Only the first byte is counted, and it is set to 200, so both readers must return empty
        // lists.
        Globales.Fn_Trama[0] = 200;
        Assert.Empty(new Pontos_CLS_V.Pontos_CLS { Lista_Leer = 1 }.Lista);
        Assert.Empty(new Postos_CLS_V.Postos_CLS { Lista_Leer = 1 }.Lista);

        // The count promises two rows, but the second row stops after its date, so only the first
        // row is kept.
        var cut = new Escritor().Str("Pontos 3,00").Count(2).Str("01/12/26").Str("Bonus").Str("3,00").Str("02/12/26").ToArray();
        Assert.Single(new Pontos_CLS_V.Pontos_CLS { Lista_Leer = Put(cut) }.Lista);
        // Two stations are counted, but only one full six-string record follows.
        var station = new Escritor().Count(2).Str("posto.png").Str("24h").Str("Centro").Str("R$5,89").Str("Rua A").Str("-23.5,-46.6").Str("posto.png").ToArray();
        Assert.Equal("-23.5,-46.6", Assert.Single(new Postos_CLS_V.Postos_CLS { Lista_Leer = Put(station) }.Lista).Coordenada);
    }

    [Fact]
    public void Frame_reader_drops_a_bad_checksum_and_joins_a_split_frame()
    {
        var shell = (AppShell)PhoneHost.Screen.Window.Page;
        // The reader is private, so reflection calls it on the live shell page.
        var reader = typeof(AppShell).GetMethod("Mensaje_Cliente_In", BindingFlags.Instance | BindingFlags.NonPublic);
        var aes = new AES128();
        aes.AES128_Set_Key();
        byte[] frame = Trama.Armar(new Escritor(5, 3, 1).Str("Saldo R$7,00").Count(0).ToArray(), true, aes);

        Globales.Fn_Espero_Fn = 53;
        Globales.Fn_Respondio = 0;
        byte[] bad = (byte[])frame.Clone();
        // Altering the last byte must make the reader drop the frame without answering.
        bad[^1] ^= 0x55;
        reader.Invoke(shell, new object[] { bad, bad.Length });
        Assert.Equal(0, Globales.Fn_Respondio);

        // Seven bytes alone must not answer, and the reader must keep them for the next call.
        reader.Invoke(shell, new object[] { frame[..7], 7 });
        Assert.Equal(0, Globales.Fn_Respondio);
        reader.Invoke(shell, new object[] { frame[7..], frame.Length - 7 });
        // This is cleared before the asserts so that a failure does not leave it set.
        Globales.Fn_Espero_Fn = 0;
        Assert.Equal((1, 1), (Globales.Fn_Respondio, Globales.Fn_Respuesta));
        var saldo = new Saldo_CLS_V.Saldo_CLS { Lista_Leer = Globales.Fn_Trama_Len };
        Assert.Equal("Saldo R$7,00", saldo.Titulo);
    }

    [Fact]
    public void Messages_saved_are_read_back()
    {
        // The messages and their count are kept so that they can be restored and saved again at
        // the end.
        var before = (Globales.Mensajes.ToArray(), Globales.To_Mensajes);
        Globales.To_Mensajes = 2;
        Globales.Mensajes[0] = new Mensajes_type { Id = 3, Texto = "Promo", Texto_Size = 16, Foto = "", Foto_HR = 0, Link = "https://x.example", Endereco = "Rua A", Fecha_Creado = "01/12/26 10:00", Fecha_Ver = "", Es_Nuevo = true };
        Globales.Mensajes[1] = new Mensajes_type { Id = 9, Texto = "Oi", Texto_Size = 20, Foto = "f.png", Foto_HR = 80, Link = "", Endereco = "", Fecha_Creado = "02/12/26 11:00", Fecha_Ver = "03/12/26", Es_Nuevo = false };
        var saved = Globales.Mensajes[..2];
        Globales.Mensajes_Salvar();
        Globales.To_Mensajes = 0;
        Globales.Mensajes[0] = Globales.Mensajes[1] = default;
        Globales.Mensajes_Leer();
        Assert.Equal(2, Globales.To_Mensajes);
        Assert.Equal(saved, Globales.Mensajes[..2]);

        (Globales.Mensajes, Globales.To_Mensajes) = before;
        Globales.Mensajes_Salvar();
    }
}
