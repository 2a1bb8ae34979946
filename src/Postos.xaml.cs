/*
 * Fills the bound Postos_CLS model through a request sent via shared Globales fields.
 * Genera_Content_Str writes a two-byte command into Globales.Fn_Trama, sets Fn_Enviar, then blocks
 * while it polls Fn_Respondio. The request runs on first appearance and on pull-to-refresh, with
 * IsOcupado set around each run.
 */
namespace SelfServiceApp;
using SelfServiceApp.Postos_CLS_V;

public partial class Postos : ContentPage
{

    /// <summary>
    /// Re-entry guard, cleared on every return path of Genera_Content_Str.
    /// </summary>
    bool Genera_Content_Str_Busy = false;

	private Postos_CLS Mi_Postos_CLS = new Postos_CLS_V.Postos_CLS();

	public Postos()
	{
		InitializeComponent();
	}
    /// <summary>
    /// Limits the initial load to the first OnAppearing, while the logo check runs every time.
    /// </summary>
    bool Pase = false;
    protected override async void OnAppearing()
    {
        if (DeviceDisplay.MainDisplayInfo.Height < 2000)
        {
            this.Logo_Arriba.IsVisible = false;
        }
        if (Pase == true)
        {
            return;
        }
        Pase = true;
        Mi_Postos_CLS.IsOcupado = true;
        this.BindingContext = Mi_Postos_CLS;
        Genera_Content_Str();
        Mi_Postos_CLS.IsOcupado = false;
    }

    /// <summary>
    /// Copies a length-prefixed string from Trama into Texto, capped at size_of and stopping at a
    /// zero byte. It returns the count before that zero, or -1 if any read leaves Trama_Pos at or
    /// past Max_Trama. Example: 3,'A','B',0 followed by more bytes gives "AB", returns 2 and
    /// advances Trama_Pos by 4.
    /// </summary>
    private Int32 Cargar_Str(Byte[] Texto, Byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
    {
        Int32 Index;
        Int32 Str_Len;
        Int32 Ultimo;
        Ultimo = -1;
        Str_Len = Trama[Trama_Pos++];

        if (Trama_Pos >= Max_Trama)
        {
            return -1;
        }

        if (size_of < Str_Len)
        {
            Str_Len = size_of;
        }
        for (Index = 0; Index < Str_Len; Index++)
        {
            Texto[Index] = Trama[Trama_Pos++];
            if (Trama_Pos >= Max_Trama)
            {
                return -1;
            }
            if (Texto[Index] == 0)
            {
                break;
            }

            Ultimo = Index;
        }

        return Ultimo + 1;
    }

    private void Genera_Content_Str()
    {

        if (Genera_Content_Str_Busy)
        {
            return;
        }
        Genera_Content_Str_Busy = true;

        int index, j, Espera;
        Byte[] Comando = new Byte[20];

        index = 0;
        Comando[index++] = 5;
        Comando[index++] = 1;

        for (j = 0; j < index; j++)
        {
            Globales.Fn_Trama[j] = Comando[j];
        }
        Globales.Fn_Trama_Len = index;

        // The reply flags are cleared before Fn_Enviar is set last.
        Globales.Fn_Espero_Fn = 51;
        Globales.Fn_Encryptada = true;
        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;

        Espera = 0;

        // After 21 sleeps of 500 ms, about 10.5 seconds, Espera reaches 21 and the wait fails.
        while (Globales.Fn_Respondio == 0)
        {
            if (Espera > 20)
            {
                DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
                Genera_Content_Str_Busy = false;
                return;
            }
            Thread.Sleep(500);
            Espera++;
        }

        if (Globales.Fn_Respuesta == 0)
        {
            DisplayActionSheet("DB ERROR #3", "", "OK");
            Genera_Content_Str_Busy = false;
            return;
        }
        
        Mi_Postos_CLS.Lista_Leer = Globales.Fn_Trama_Len;

        Genera_Content_Str_Busy = false;
    }

    private void Refreshing_Event(Object sender, EventArgs e)
    {
        if (Globales.Boton_ESPERAR)
        {
            return;
        }
        Globales.Boton_ESPERAR = true;
        Mi_Postos_CLS.IsOcupado = true;
        Genera_Content_Str();
        // Stops the refresh spinner after the blocking reload, whether or not it succeeded.
        Mi_RefreshView.IsRefreshing = false;
        Mi_Postos_CLS.IsOcupado = false;
        Globales.Boton_ESPERAR = false;
    }
}
