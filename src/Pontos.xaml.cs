/*
 * On its first appearance the page binds a Pontos_CLS, sends a short request through shared
 * Globales fields, blocks until a reply flag is set or a timeout passes, and stores the reply
 * length in Lista_Leer. Pull-to-refresh repeats the same request. IsOcupado is raised around each
 * request. Two helpers read length-prefixed strings and little-endian 16-bit values out of byte
 * frames.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Camera.MAUI;

using Plugin.Fingerprint.Abstractions;
using SelfServiceApp.Pontos_CLS_V;
using SelfServiceApp.Datos_Model_V;

namespace SelfServiceApp;

public partial class Pontos : ContentPage
{
    /// <summary>
    /// Stops re-entry into Genera_Content_Str while a request is already waiting.
    /// </summary>
    bool Genera_Content_Str_Busy;
    /// <summary>
    /// Pase limits the binding and first load to the first OnAppearing.
    /// </summary>
    Pontos_CLS Mi_Pontos_CLS = new Pontos_CLS();  bool Pase;  // Data Binding 
    public Pontos()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        // MainDisplayInfo.Height is in pixels, so screens under 2000 pixels tall hide the top
        // logo; this check runs on every appearance.
        if(Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Height<2000)
        {
            Logo_Arriba.IsVisible = false;
        }

        if (Pase)
            return;

        Pase = true;

        Mi_Pontos_CLS.IsOcupado = true;

        this.BindingContext = Mi_Pontos_CLS;

        Genera_Content_Str();

        Mi_Pontos_CLS.IsOcupado = false;
    }
    /// <summary>
    /// Reads a length byte at Trama_Pos, clamps the length to size_of, and copies bytes into Texto
    /// until a zero byte appears. It returns the count copied, or -1 once Trama_Pos reaches
    /// Max_Trama. Example: frame 3,'A','B',0 from position 0 with Max_Trama 10 returns 2 and leaves
    /// Trama_Pos at 4. A zero length returns 0.
    /// </summary>
    int Cargar_Str(byte[] Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
    {
        int i, Cnt = -1, Str_Len;

        Str_Len = Trama[Trama_Pos++];  // Cargar Cantidad de Caracteres

        if (Trama_Pos >= Max_Trama)
            return -1;

        if (size_of < Str_Len)
            Str_Len = size_of;

        for (i = 0; i < Str_Len; i++)
        {
            Texto[i] = Trama[Trama_Pos++];  // Cargar Caractter

            if (Trama_Pos >= Max_Trama)
                return -1;

            if (Texto[i] == 0)
                break;

            Cnt = i;   // Cantidad de Caracteres Cargados
        }

        Cnt = Cnt + 1; // Cantidad de Caracteres Recibido

        return Cnt; // Retorno Cantidad de Bytes Cargados
    }

    // convertir Bytes a Entero
    int CInt_char_2(byte[] Mensaje, int offset)
    {
        int intValue2 = 0;
        byte intValue1 = 0;
        int Int_val_1 = 0;
        int Int_val_2 = 0;

        intValue1 = Mensaje[offset + 0];
        Int_val_1 = intValue1;

        intValue2 = Mensaje[offset + 1];
        Int_val_2 = intValue2;
        // Little-endian: offset holds the low byte and offset+1 the high byte, so 0x34,0x12 gives
        // 0x1234 (4660); results range from 0 to 65535.
        Int_val_2 = Int_val_2 << 8;

        return Int_val_1 | Int_val_2;
    }

    void Genera_Content_Str()
    {
        if (Genera_Content_Str_Busy)
            return;

        Genera_Content_Str_Busy = true;

        int i, Cnt, timeout;
        Byte[] Texto = new Byte[20];

        // A two-byte request is copied into the shared Globales.Fn_Trama buffer, along with its
        // length, the expected reply code and the encryption flag.
        Cnt = 0;
        Texto[Cnt++] = 5;
        Texto[Cnt++] = 2;

        for (i = 0; i < Cnt; i++)
        {
            Globales.Fn_Trama[i] = Texto[i];
        }

        Globales.Fn_Trama_Len = Cnt;

        Globales.Fn_Espero_Fn = 52;
        Globales.Fn_Encryptada = true;

        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        // The reply flags are cleared before Fn_Enviar is raised, so a stale reply cannot end the
        // wait.
        Globales.Fn_Enviar = 1;

        timeout = 0;
        // Polls every 500 ms on the calling thread; after 21 sleeps (about 10.5 s), timeout
        // reaches 21 and the connection message is shown.
        while (Globales.Fn_Respondio == 0)
        {
            if (timeout > 20)
            {
                DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
                Genera_Content_Str_Busy = false;
                return;
            }
            System.Threading.Thread.Sleep(500);
            timeout++;
        } // Espera de respuesta....

        if (Globales.Fn_Respuesta == 0)
        {
            DisplayActionSheet("DB ERROR #3", "", "OK");
            Genera_Content_Str_Busy = false;
            return;
        }

        // Lista_Leer takes whatever length Globales.Fn_Trama_Len holds after the reply.
        Mi_Pontos_CLS.Lista_Leer = Globales.Fn_Trama_Len;
        Genera_Content_Str_Busy = false;
    }

    private void Refreshing_Event(object sender, EventArgs e)
    {
        // The shared Globales.Boton_ESPERAR flag drops this refresh while it is set.
        if (Globales.Boton_ESPERAR)
            return;

        Globales.Boton_ESPERAR = true;
        Mi_Pontos_CLS.IsOcupado = true;

        Genera_Content_Str();

        // Stops the pull-to-refresh spinner once the blocking request returns, whether it
        // succeeded or failed.
        Mi_RefreshView.IsRefreshing = false;
        Mi_Pontos_CLS.IsOcupado = false;

        Globales.Boton_ESPERAR = false;
    }

} // Cierre de Page
