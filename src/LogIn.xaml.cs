using Plugin.Fingerprint.Abstractions;
using Plugin.Fingerprint;

namespace SelfServiceApp;

public partial class LogIn : ContentPage
{
    string titulo;

    bool Mi_Boton_ESPERAR;

    protected override async void OnAppearing() 
    {
        if (DeviceDisplay.MainDisplayInfo.Height < 2000)
        {
            Logo_Arriba.IsVisible = false;
        }
    }
    public LogIn()
    {
        titulo = "Mi Login";

        InitializeComponent();

#if ANDROID
        string A = "";
        A = Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.Token;
        if (A.Length == 0)
            A = Preferences.Get("Token", string.Empty);
        if (A.Length > 0)
        {
            Globales.Token = A;
            Globales.Token_ReSend = 20;
        }
#endif

        Telefono_txt.Text = Globales.Telefono;
        Referido_txt.Text = Globales.Referido;
        CPF_txt.Text = Globales.CPF;
        Nomes_txt.Text = Globales.Nomes;

        if (Globales.Estado == 2)
        {
            SubTitulo.Text = "ENTRAR";
            ETAPA1.IsVisible = false;
            ETAPA2.IsVisible = false;
            ETAPA3.IsVisible = true;
            Verificar_Version();
            Entrar_Biometria();
        }
    }

    private async void Entrar_Biometria()
    {
        var request = new AuthenticationRequestConfiguration(
           "ENTRAR",
           "Entrar com biometria");


        var CFP_Dispo = await CrossFingerprint.Current.GetAvailabilityAsync();
        if (CFP_Dispo == FingerprintAvailability.Available)
        {
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
            if (result.Authenticated)
            {
                Globales.Pass_LogIn_OK = true;
                await Shell.Current.GoToAsync("///Home/Saldo");
            }
        }
    }
    private async void Verificar_Version()
    {
        if(Globales.LastVersion > Globales.Mi_LastVersion)
        {
            var answer = await Application.Current.MainPage.DisplayAlert("Atualizar APP", "Tem uma nova versão disponible", "Atualizar", "Não");
            if (answer)
            {
                string Web = "";
                try
                {
                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        Web = "http://itunes.apple.com/lookup?bundleId=com.postoselfservice";
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        Web = "https://play.google.com/store/apps/details?id=com.postoselfservice";
                    }

                    await Browser.Default.OpenAsync(Web, BrowserLaunchMode.SystemPreferred);

                }
                catch (Exception ex)
                {
                    // An unexpected error occured. No browser may be installed on the device.
                }
            }
        }
    }

    bool Valid_CPF(string Nro)
    {
        if (Nro.Length != 11)
            return false;

        for (int i = 0; i < Nro.Length; i++)
        {
            if (Nro[i] < 48 || Nro[i] > 57)
                return false;
        }

        if (
            Nro == "00000000000" ||
            Nro == "11111111111" ||
            Nro == "22222222222" ||
            Nro == "33333333333" ||
            Nro == "44444444444" ||
            Nro == "55555555555" ||
            Nro == "66666666666" ||
            Nro == "77777777777" ||
            Nro == "88888888888" ||
            Nro == "99999999999")
            return false;

        int Calc, Dig, Pos;

        int Tot;

        for (int i = 0; i < 2; i++)
        {
            Tot = 0;
            for (int j = 0; j < (9 + i); j++)
            {
                Dig = Nro[j] - 48;
                Tot = Tot + Dig * (10 + i - j);
            }
            Calc = 11 - (Tot - ((Tot / 11) * 11));
            if ((Calc == 10) || (Calc == 11))
                Calc = 0;
            Pos = Nro[9 + i] - 48;
            if (Calc != Pos)
            {
                return false;
            }
        }

        return true;
    }

    // The password is kept as a PBKDF2 hash, salted with the phone number stored beside it.
    string Pass_Hash(string Pass)
    {
        return Convert.ToHexString(System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(Pass, System.Text.Encoding.ASCII.GetBytes(Preferences.Get("Telefono", string.Empty)), 100000, System.Security.Cryptography.HashAlgorithmName.SHA256, 32));
    }

    private async void Button_Enviar(System.Object sender, System.EventArgs e)
    {
        string Nro = Telefono_txt.Text;
        string Nome = Nomes_txt.Text;
        string CPF = CPF_txt.Text;
        string P1 = Pass1_txt.Text;
        string P2 = Pass2_txt.Text;
        string Referido = Referido_txt.Text;

        int x;

        if (Nro == null) { await DisplayActionSheet("Precisa competar seu telefone com codigo de area", "", "OK"); return; }
        if (Nro.Length != 11) { await DisplayActionSheet("Precisa competar seu telefone com codigo de area", "", "OK"); return; }

        x = Referido.Length;
        if (x > 0 && x != 11) { await DisplayActionSheet("O telefone referido (OPCIONAL) e com codigo de area", "", "OK"); return; }

        if (CPF == null) { await DisplayActionSheet("Precisa competar seu CPF", "", "OK"); return; }
        if (CPF.Length != 11) { await DisplayActionSheet("Precisa competar seu CPF", "", "OK"); return; }

        if (Nome == null) { await DisplayActionSheet("Precisa competar seu nome completo", "", "OK"); return; }
        if (Nome.Length < 7) { await DisplayActionSheet("Precisa competar seu nome completo", "", "OK"); return; }

        if (Valid_CPF(CPF) == false)
        {
            await DisplayActionSheet("Precisa competar seu CPF", "", "OK"); 
            return;
        }

        if (P1 == null) { await DisplayActionSheet("Precisa registrar uma senha de 4 a 8 numeros", "", "OK"); return; }
        if (P1.Length < 4) { await DisplayActionSheet("Precisa registrar uma senha de 4 a 8 numeros", "", "OK"); return; }

        if (P2 == null) { await DisplayActionSheet("Precisa repetir uma senha de 4 a 8 numeros", "", "OK"); return; }
        if (P2.Length < 4) { await DisplayActionSheet("Precisa repetir uma senha de 4 a 8 numeros", "", "OK"); return; }
        if (P1 != P2) { await DisplayActionSheet("Precisa repetir uma senha de 4 a 8 numeros", "", "OK"); return; }

        Preferences.Set("Telefono", Nro);
        Preferences.Set("CPF", CPF);
        Preferences.Set("Nomes", Nome);
        Preferences.Set("Pass", Pass_Hash(P1));
        Preferences.Set("Referido", Referido);

        Globales.Telefono = Preferences.Get("Telefono", string.Empty);
        Globales.Referido = Preferences.Get("Referido", string.Empty);
        Globales.CPF = Preferences.Get("CPF", string.Empty);
        Globales.Nomes = Preferences.Get("Nomes", string.Empty);

        byte[] Trama = new byte[220];
        int Large = 0;

        Trama[Large] = 4; Large++;
        Trama[Large] = 1; Large++;

        Trama[Large] = 11; Large++;
        for (x = 0; x < 11; x++)
        {
            Trama[Large] = (byte)Nro[x]; Large++;
        }

        Trama[Large] = 11; Large++;
        for (x = 0; x < 11; x++)
        {
            Trama[Large] = (byte)CPF[x]; Large++;
        }

        Trama[Large] = (byte)Nome.Length; Large++;
        for (x = 0; x < Nome.Length; x++)
        {
            Trama[Large] = (byte)Nome[x]; Large++;
        }

        if (Referido.Length == 11)
        {
            Trama[Large] = 11; Large++;
            for (x = 0; x < 11; x++)
            {
                Trama[Large] = (byte)Referido[x]; Large++;
            }
        }
        else
        {
            Trama[Large] = 0; Large++;
        }
        
        for (x = 0; x < Large; x++)
        {
            Globales.Fn_Trama[x] = Trama[x];
        }
        Globales.Fn_Trama_Len = Large;

        Globales.Fn_Espero_Fn = 41;
        Globales.Fn_Encryptada = true;

        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;

        x = 0; while (Globales.Fn_Respondio == 0) { if (x > 20) { await DisplayActionSheet("N o foi posible conectar com o servidor", "", "OK"); return; } else { System.Threading.Thread.Sleep(500); x++; } }

        if (Globales.Fn_Respuesta == 1)
        {
            SubTitulo.Text = "INSIRA O CÓDIGO DE SMS";
            ETAPA1.IsVisible = false;
            ETAPA2.IsVisible = true;
            ETAPA3.IsVisible = false;
        }
        else
        {
            await DisplayActionSheet("DB ERROR #1", "", "OK"); return;
        }
    }

    private async void Button_SMS(System.Object sender, System.EventArgs e)
    {
        int x;

        string SMS = CODIGO_txt.Text;

        if (SMS == null) { await DisplayActionSheet("Precisa competar o codigo enviado por SMS para o telefone " + Globales.Telefono, "", "OK"); return; }
        if (SMS.Length != 4) { await DisplayActionSheet("Precisa competar o codigo enviado por SMS para o telefone " + Globales.Telefono, "", "OK"); return; }

        byte[] Trama = new byte[20];
        int Large = 0;

        Trama[Large] = 4; Large++;
        Trama[Large] = 2; Large++;

        Trama[Large] = 4; Large++;
        for (x = 0; x < 4; x++)
        {
            Trama[Large] = (byte)SMS[x]; Large++;
        }

        for (x = 0; x < Large; x++)
        {
            Globales.Fn_Trama[x] = Trama[x];
        }
        Globales.Fn_Trama_Len = Large;

        Globales.Fn_Espero_Fn = 42;
        Globales.Fn_Encryptada = true;

        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;

        x = 0; while (Globales.Fn_Respondio == 0) { if (x > 20) { await DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK"); return; } else { System.Threading.Thread.Sleep(500); x++; } }

        if (Globales.Fn_Respuesta == 1)
        {
            SubTitulo.Text = "ENTRAR";
            ETAPA1.IsVisible = false;
            ETAPA2.IsVisible = false;
            ETAPA3.IsVisible = true;
            Verificar_Version();
            Entrar_Biometria();
        }
        else if (Globales.Fn_Respuesta == 2)
        {
            await DisplayActionSheet("DB ERROR #2", "", "OK"); return;
        }
        else if (Globales.Fn_Respuesta == 3)
        {
            await DisplayActionSheet("CÓDIGO DE SMS INVALIDO", "", "OK"); return;
        }
    }

    private async void Button_Entrar(System.Object sender, System.EventArgs e)
    {
        if (Mi_Boton_ESPERAR == true)
            return;

        Mi_Boton_ESPERAR = true;

        string PW = Pass_txt.Text;

        if (PW == null) 
        { 
            Advertencia.IsVisible = true;
            await DisplayActionSheet("Senha errada", "", "OK");
            Mi_Boton_ESPERAR = false;
            return; 
        }
        if (PW.Length < 4)
        {
            Advertencia.IsVisible = true;
            await DisplayActionSheet("Senha errada", "", "OK");
            Mi_Boton_ESPERAR = false;
            return;
        }

        string Pass = Preferences.Get("Pass", string.Empty);
        if (PW == Pass) // earlier versions kept it in plain text
            Preferences.Set("Pass", Pass = Pass_Hash(PW));
        if (Pass_Hash(PW) != Pass)
        {
            Advertencia.IsVisible = true;
            await DisplayActionSheet("Senha errada", "", "OK");
            Mi_Boton_ESPERAR = false;
            return;
        }

        Globales.Pass_LogIn_OK = true;
        await Shell.Current.GoToAsync("///Home/Saldo");
    }

    private async void Button_Biometria(System.Object sender, System.EventArgs e)
    {
        Entrar_Biometria();
    }
}
