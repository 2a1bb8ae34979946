using System.Net.Sockets;
using System.Reflection;
using AppServer;
using Microsoft.Maui;
using PhoneHost;
using Xunit;

namespace SelfServiceApp.Tests;

/// <summary>
/// xUnit creates one App_Fixture for every class in this collection and disposes it after the last
/// test.
/// </summary>
[CollectionDefinition("App")]
public class App_Collection : ICollectionFixture<App_Fixture> { }

// One test a job of shared/DESIGN.md, played on the phone as a person would, in order.
[Collection("App")]
[TestCaseOrderer("SelfServiceApp.Tests.By_Name", "SelfServiceApp.Tests")]
public class Jobs
{
    readonly App_Fixture f;
    /// <summary>
    /// Static because xUnit builds a new Jobs instance for each test; the process Job04 starts must
    /// still be reachable in Job05, Job06 and Job16.
    /// </summary>
    static Other_Phone second;
    public Jobs(App_Fixture f) { this.f = f; }

    string Run(string command) => f.Run(command);
    string Screen(params string[] texts) => f.Screen(texts);

    /// <summary>
    /// Elegir answers only the first open alert, so the button must belong to the alert that
    /// appeared first.
    /// </summary>
    void Choose(string button, string alert)
    {
        // Only ALERT lines are searched, so the same words on the page itself do not end the wait.
        App_Fixture.Until(() => string.Join("\n", Run("show").Split('\n').Where(l => l.StartsWith("ALERT:"))), alert);
        Assert.Equal("ok", Run("choose " + button));
    }

    /// <summary>
    /// The command answers are ignored, so a missing field does not fail here; the Screen or Choose
    /// that follows catches it.
    /// </summary>
    void Sign_up(string cpf, string pass1, string pass2)
    {
        Run("type Telefono_txt " + App_Fixture.Telefono);
        Run("type CPF_txt " + cpf);
        Run("type Nomes_txt Maria da Silva");
        Run("type Pass1_txt " + pass1);
        Run("type Pass2_txt " + pass2);
        Run("tap ENVIAR");
    }

    [Fact]
    public void Job01_Start_registers_the_device_and_opens_on_log_in()
    {
        Screen("CADASTRO", "[Telefono_txt: ]", "(ENVIAR)");
        // The device id must be 32 characters long and already registered on the server when the
        // sign-up page shows.
        Assert.Equal(32, Globales.Id_RND.Length);
        lock (f.Estado) Assert.True(f.Estado.Devices.ContainsKey(Globales.Id_RND));
        Assert.Equal(1, Globales.Estado);
        // Before log in, a tab cannot be opened: Pestana answers with the page that stays shown.
        Assert.Equal("stays on Log in", Run("tab Saldo"));

        // With no server on its port, the app still opens on Log in, after its wait for the server.
        var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
        // Listening on port 0 yields a free port; the listener is stopped at once so that nothing
        // answers there when the offline phone connects.
        l.Start();
        int closed = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        using var offline = new Other_Phone(f, Path.Combine(f.Dir, "offline"), closed);
        // Send waits up to 30 seconds for the text in the output written after the command, which
        // covers the app's wait for the server.
        offline.Send("show", "CADASTRO");
    }

    [Fact]
    public void Job02a_Sign_up_refuses_a_bad_CPF_and_mismatched_passwords()
    {
        // This CPF differs from App_Fixture.Cpf only in its last digit.
        Sign_up("52998224724", "1234", "1234");
        Choose("OK", "Precisa competar seu CPF");
        Sign_up(App_Fixture.Cpf, "1234", "4321");
        Choose("OK", "Precisa repetir uma senha");
        // Neither refused form may lead the server to send an SMS.
        Assert.DoesNotContain("SMS to", f.ServerLog.ToString());
    }

    [Fact]
    public void Job02b_Sign_up_asks_for_the_SMS_code()
    {
        Sign_up(App_Fixture.Cpf, "1234", "1234");
        Screen("INSIRA O CÓDIGO DE SMS", "[CODIGO_txt: ]");
        // Sms takes the last four-digit code logged for the number, so the most recent sending is
        // the one used.
        Assert.Matches("^\\d{4}$", f.Sms(App_Fixture.Telefono));
    }

    [Fact]
    public void Job03_SMS_code_confirms_and_a_wrong_one_is_refused()
    {
        string code = f.Sms(App_Fixture.Telefono);
        // Adding one modulo 10000 always gives a different four-digit code: 1234 gives 1235, and
        // 9999 gives 0000.
        Run("type CODIGO_txt " + ((int.Parse(code) + 1) % 10000).ToString("0000"));
        Run("tap CONFIRMAR");
        Choose("OK", "CÓDIGO DE SMS INVALIDO");
        Run("type CODIGO_txt " + code);
        Run("tap CONFIRMAR");
        Screen("ENTRAR", "[Pass_txt: ]", "(BIOMETRIA)");
        lock (f.Estado) Assert.True(f.Estado.Accounts[App_Fixture.Telefono].Confirmed);
    }

    [Fact]
    public void Job04_Password_enters_a_wrong_one_warns_and_a_second_start_asks_for_it()
    {
        // The stored Pass preference must not equal the password that was typed.
        Assert.NotEqual("1234", Microsoft.Maui.Storage.Preferences.Get("Pass", ""));
        Run("type Pass_txt 9999");
        Run("tap ENTRAR");
        // The newline requires the warning to be printed on the line just above the ENTRAR button.
        Screen("Senha errada\n(ENTRAR)");
        Choose("OK", "Senha errada");
        Run("type Pass_txt 1234");
        Run("tap ENTRAR");
        // Mostrar marks the current tab with an asterisk, so this waits for the tab bar with Saldo
        // selected.
        Screen("tabs: *Saldo");

        string copy = Path.Combine(f.Dir, "phone2");
        Directory.CreateDirectory(copy);
        // GetFiles is not recursive: only the files at the top of the phone data folder are
        // copied, enough for the second process to start as the same registered device.
        foreach (var file in Directory.GetFiles(Path.Combine(f.Dir, "phone")))
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
        second = new Other_Phone(f, copy);
        second.Send("show", "[Pass_txt: ]");
        // The second start must ask only for the password, never show the sign-up form.
        Assert.DoesNotContain("[Telefono_txt", second.Output);
    }

    [Fact]
    public void Job05_Fingerprint_enters()
    {
        // The finger command answers with the sensor state, so Ok confirms it was set.
        second.Send("finger ok", "Ok");
        // The fingerprint stub logs this line only when an activity resolver was set.
        second.Send("tap BIOMETRIA", "fingerprint asked");
        second.Send("show", "tabs: *Saldo");
    }

    [Fact]
    public void Job06_Newer_version_is_offered_and_the_store_opens()
    {
        // The update offer must have appeared by now, without any command asking for it.
        Assert.Contains("alert: Atualizar APP", second.Output);
        second.Send("choose Atualizar", "opens: https://play.google.com/store/apps/details?id=com.postoselfservice");
        // Dispose kills the process, but the field stays set, so Job16 can still read its output.
        second.Dispose();
    }

    [Fact]
    public void Job07_Saldo_shows_the_balance_statement_and_refreshes()
    {
        Run("tab Saldo");
        Screen("Saldo R$100,00", "Saldo inicial", "100,00");
        // The movement is added straight into server state; the refresh must fetch it: 100,00
        // minus 5,00 gives 95,00.
        lock (f.Estado) f.Estado.Accounts[App_Fixture.Telefono].Movements.Add(new Movement { Date = DateTime.Now, Desc = "Ajuste", Money = -5 });
        Run("refresh");
        Screen("Saldo R$95,00", "-5,00", "Ajuste");
    }

    [Fact]
    public void Job08_Pontos_shows_the_points_statement_and_refreshes()
    {
        // Added before the tab opens, so the first load already includes it; the later 5 points
        // bring the total in the title from 10,00 to 15,00.
        lock (f.Estado) f.Estado.Accounts[App_Fixture.Telefono].Movements.Add(new Movement { Date = DateTime.Now, Desc = "Bonus", Points = 10 });
        Run("tab Pontos");
        Screen("== Pontos 10,00", "Bonus");
        lock (f.Estado) f.Estado.Accounts[App_Fixture.Telefono].Movements.Add(new Movement { Date = DateTime.Now, Desc = "Promo", Points = 5 });
        Run("refresh");
        Screen("== Pontos 15,00", "Promo");
    }

    [Fact]
    public void Job09_Postos_lists_the_stations_and_opens_the_map()
    {
        Run("tab Postos");
        Screen("#1", "Posto Self Service Centro", "Gasolina R$5,89", "#2", "Rod. Anhanguera km 25, Osasco");
        // tap-row taps the first element with a tap gesture in the second row.
        Assert.Equal("ok", Run("tap-row 2"));
        App_Fixture.Until(() => f.PhoneOut.ToString(), "opens: geo:-23.4721,-46.7790");
    }

    [Fact]
    public void Job10_Mensagens_fetches_stores_marks_seen_deletes_and_follows_pushes()
    {
        Run("tab Notificaciones");
        Screen("#1", "Bem-vindo ao Self Service, Maria da Silva!");
        // The server marks the first message as delivered once the app has fetched it.
        App_Fixture.Until(() => { lock (f.Estado) return f.Estado.Accounts[App_Fixture.Telefono].Messages[0].Delivered.ToString(); }, "True");
        Assert.NotEmpty(Microsoft.Maui.Storage.Preferences.Get("Mensajes", ""));
        Assert.StartsWith("Bem-vindo", Globales.Mensajes[0].Texto);

        Assert.Equal("ok", Run("swipe 1 Visto"));
        // After one Visto, the swipe item is disabled on that row.
        Assert.Equal("disabled: Visto", Run("swipe 1 Visto"));
        Assert.False(Globales.Mensajes[0].Es_Nuevo);
        Run("tap-row 1");
        App_Fixture.Until(() => f.PhoneOut.ToString(), "opens: https://www.fuelapp.example/bem-vindo");

        Run("push Promo de hoje");
        // A push changes the tab's title and icon to the new-messages form while the tab is shown.
        Screen("*Novas Mensagens <mensagens_nova.png>");
        Run("tab Saldo");
        Run("tab Notificaciones");
        // Leaving and reopening the tab resets the title and icon and raises no alert.
        Assert.DoesNotContain("ALERT:", Screen("*Mensagens <mensagens.png>", "#1", "Bem-vindo"));

        Assert.Equal("ok", Run("swipe 1 Apagar"));
        Assert.DoesNotContain("Bem-vindo", Run("show"));
        // Deleting the only message leaves the count at zero.
        Assert.Equal(0, Globales.To_Mensajes);
    }

    [Fact]
    public void Job11_Fotos_takes_discards_and_sends_a_price_photo()
    {
        Run("tab Notificaciones");
        // Tocar also matches an element by its image file name.
        Run("tap foto_boton.png");
        Screen("Foto do preço", "[camera on]", "(Tirar foto)");
        Run("photo");
        Screen("[camera off]", "(Enviar)", "(Descartar)");
        Run("tap Descartar");
        // Screen compares with case, so after a discard the button must read Tirar Foto; the photo
        // command still finds it, because Tocar compares button text ignoring case.
        Screen("[camera on]", "(Tirar Foto)");
        Run("photo");
        Run("tap Enviar");
        Choose("OK", "Obrigado pela foto");
        // The logged note carries the device id followed by an underscore, the same prefix as the
        // uploaded file name.
        App_Fixture.Until(() => f.ServerLog.ToString(), $"NOTE from {App_Fixture.Telefono}: Foto precio: {Globales.Id_RND}_");
        // The storage stub writes uploads under firebase-storage/BUCKET in the phone data folder;
        // exactly one file must be there.
        var upload = Directory.GetFiles(Path.Combine(f.Dir, "phone", "firebase-storage", "YOUR_FIREBASE_PROJECT.appspot.com"));
        Assert.StartsWith(Globales.Id_RND + "_", Path.GetFileName(Assert.Single(upload)));
        Assert.DoesNotContain("(modal)", Screen("*Mensagens"));
    }

    [Fact]
    public void Job12_Comentarios_sends_a_message_to_the_station()
    {
        Run("tab Notificaciones");
        Run("tap comentario_boton.png");
        Screen("Escreva sua mensagem para o posto", "[Comentario_txt: ]");
        Run("tap Enviar");
        Choose("OK", "Escreva sua mensagem");
        Assert.DoesNotContain("Comentario:", f.ServerLog.ToString());
        Run("type Comentario_txt Falta papel no banheiro");
        Run("tap Enviar");
        App_Fixture.Until(() => f.ServerLog.ToString(), $"NOTE from {App_Fixture.Telefono}: Comentario: Falta papel no banheiro");
        Choose("OK", "Obrigado pela mensagem");
        Assert.DoesNotContain("(modal)", Screen("*Mensagens"));
    }

    [Fact]
    public void Job13_Add_Pix_refuses_zero_creates_copies_and_keeps_a_new_code()
    {
        Run("tab Saldo");
        // The PIX button is found even though it is hidden, and the answer says so.
        Assert.Equal("ok (pressed a hidden element)", Run("tap Hacer PIX"));
        // The balance is still 95,00 from Job07, since Job08 changed only points.
        Screen("Saldo atual R$95,00", "[Adicionar_Valor: 0,00]");
        Run("tap GERAR PIX");
        Choose("OK", "Deve adicionar um valor minimo de R$1,00");
        Run("type Adicionar_Valor 50,00");
        Run("tap GERAR PIX");
        // The fee is added to the amount: 50,00 plus 0,99 gives a total of 50,99.
        string s = Screen("Taixa R$0,99", "Total R$50,99", "[QR: 000201", "(CANCELAR PIX)");
        Run("tap COPIAR");
        Assert.StartsWith("000201", Telefono.ClipboardText);
        // The copied text must equal the code shown in the QR image.
        Assert.Contains("[QR: " + Telefono.ClipboardText + "]", s);
        Run("tap CANCELAR PIX");
        Choose("ANULAR", "Tem certeza que quer anular o PIX?");
        Choose("OK", "aguarde m nimo 1 minuto");

        // The server's pix-paid command credits the PIX, and closing the screen shows the new
        // balance: 95,00 plus 50,00 gives 145,00.
        Assert.StartsWith("PIX of R$50,00 credited", f.Server.Comando("pix-paid " + App_Fixture.Telefono));
        Run("tap X");
        Screen("Saldo R$145,00", "PIX recebido", "50,00");
    }

    [Fact]
    public void Job14_Abastecer_pays_a_pump_follows_the_fill_resumes_it_and_pays_a_product_with_points()
    {
        Run("tap Abastecer");
        Screen("[camera on]");
        // A code without a pump path is refused.
        Run("scan https://qrpumps-host.example");
        Choose("OK", "Codigo QR invalido ou bico em manutençao");
        Run("scan https://qrpumps-host.example/B1");
        // The amount starts at the whole balance, 145,00.
        Screen("Bomba 1 Gasolina R$", "Posto Self Service Centro", "5,89", "Saldo R$145,00", "[Abastecer_Valor: 145,00]");
        // With no text after the name, the field is emptied.
        Run("type Abastecer_Valor");
        Run("tap Abastecer");
        Choose("OK", "O valor minimo por abastecimento e R$1,00");
        Run("type Abastecer_Valor 0,50");
        Run("tap Abastecer");
        Choose("OK", "O valor minimo por abastecimento e R$1,00");
        Run("type Abastecer_Valor 100,00");
        Run("tap Abastecer");
        Screen("Ordem na fila 00");
        // Leaving through the logo and pressing Abastecer again must return to the same fill in
        // the queue.
        Run("tap Logo_Arriba");
        Run("tap Abastecer");
        Screen("Ordem na fila 00", "Bomba 1 Gasolina R$");
        Screen("ABASTECIMENTO CONCLUIDO", "Abastecido R$100,00");
        Run("tap Logo_Arriba");
        // 145,00 minus the 100,00 filled leaves 45,00.
        Screen("Saldo R$45,00", "Abastecimento Bomba 1 Gasolina", "-100,00");

        Run("tap Abastecer");
        Run("scan https://qrpumps-host.example/P1");
        Screen("Agua mineral 500ml", "Valor em Pontos 35");
        Run("tap Enviar_Abastecer_Pontos");
        Choose("OK", "Venda concluida com suceso");
        // The product's 35 points come off the account's points.
        lock (f.Estado) Assert.Equal(115 - 35, f.Estado.Accounts[App_Fixture.Telefono].Points);
    }

    [Fact]
    public void Job15_Push_token_is_sent_until_the_server_stores_it()
    {
        // The push stub wrote this token into the phone data folder when it initialized.
        string token = File.ReadAllText(Path.Combine(f.Dir, "phone", "push_token"));
        App_Fixture.Until(() => { lock (f.Estado) return f.Estado.Devices[Globales.Id_RND].Token ?? ""; }, token);
        // Once the server stores the token, the app clears its own copy.
        App_Fixture.Until(() => Globales.Token == "" ? "forgotten" : "kept", "forgotten");
    }

    [Fact]
    public void Job16_Notifications_setting_is_asked_when_off_and_notifications_are_cleared()
    {
        // Exactly one activity may have been started: the app notification settings of this
        // package.
        var intent = Assert.Single(Telefono.StartedActivities);
        Assert.Equal(Android.Provider.Settings.ActionAppNotificationSettings, intent.Action);
        Assert.Equal("com.example.fuelapp", intent.Extras[Android.Provider.Settings.ExtraAppPackage]);
        // The second phone never printed a request to open settings.
        Assert.DoesNotContain("opens settings", second.Output);

        Run("push Abastecimento liberado");
        Assert.Contains("Abastecimento liberado", Telefono.Notifications.Shown);
        MauiApplication.Current.Services.GetRequiredService<INotificationService>().ClearAllNotifications();
        // Clearing through the app's notification service must empty the shade.
        Assert.Empty(Telefono.Notifications.Shown);
    }

    [Fact]
    public void Job17_Pings_are_answered_and_a_replaced_device_wipes_its_data_and_quits()
    {
        App_Fixture.Until(() => f.ServerLog.ToString(), "ping answered by");

        // The server's side resets the connection: a refresh meanwhile finds no server; then the
        // app connects again, answers pings and refreshes.
        Run("tab Saldo");
        // The sessions list is private, so it is read through reflection and locked while it is
        // walked.
        var sesiones = (List<Sesion>)typeof(Servidor).GetField("sesiones", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Server);
        lock (sesiones)
            foreach (var s in sesiones.Where(s => s.Device?.Id == Globales.Id_RND))
            {
                // A zero linger time makes Close reset the connection instead of closing it in
                // order.
                s.Cliente.Client.LingerState = new LingerOption(true, 0);
                s.Cliente.Close();
            }
        // Only log text written after this point counts, so the earlier ping lines cannot end the
        // wait.
        int antes = f.ServerLog.ToString().Length;
        Run("refresh");
        Choose("OK", "Não foi posible conectar com o servidor");
        // Reconnecting shows as a new ping answered after the reset.
        App_Fixture.Until(() => f.ServerLog.ToString()[antes..], "ping answered by");
        lock (f.Estado) f.Estado.Accounts[App_Fixture.Telefono].Movements.Add(new Movement { Date = DateTime.Now, Desc = "Reconectado", Money = 1 });
        Run("refresh");
        Screen("Reconectado");

        string a = Path.Combine(f.Dir, "old"), b = Path.Combine(f.Dir, "new");
        using var old = new Other_Phone(f, a);
        using var nuevo = new Other_Phone(f, b);
        // Both phones register the same number one after the other, and the later registration
        // replaces the earlier device.
        foreach (var p in new[] { old, nuevo })
        {
            p.Send("type Telefono_txt 21912345678", "ok");
            p.Send("type CPF_txt 11144477735", "ok");
            p.Send("type Nomes_txt Joao Pereira", "ok");
            p.Send("type Pass1_txt 5555", "ok");
            p.Send("type Pass2_txt 5555", "ok");
            p.Send("tap ENVIAR", "ok");
            // The phones sign up in turn, so the last logged code is the one sent for this phone.
            p.Send("type CODIGO_txt " + f.Sms("21912345678"), "ok");
            p.Send("tap CONFIRMAR", "ok");
            p.Send("show", "[Pass_txt: ]");
        }
        App_Fixture.Until(() => old.Output, "app closed");
        // Exited waits up to 15 seconds for the process to end.
        Assert.True(old.Exited);
        // The old device's preferences must keep an empty device id.
        Assert.Contains("\"Id_RND\":\"\"", File.ReadAllText(Path.Combine(a, "preferences.json")));
        Assert.DoesNotContain("app closed", nuevo.Output);
    }
}
