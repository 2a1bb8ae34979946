/*
 * A balance page that loads data on its first appearance, when Globales.Nueva_Venta is set, or on
 * pull-to-refresh. Each load writes a two-byte request into the shared Globales frame buffer,
 * raises Fn_Enviar and polls the Globales reply flags until an answer arrives or about ten seconds
 * pass, then copies Globales.Fn_Trama_Len into the Saldo_CLS binding context. Every load and each
 * navigation button first checks and takes the shared Globales.Boton_ESPERAR flag, so an action is
 * skipped while another holds it.
 */
using System;
using Microsoft.Maui.Controls;
using static Microsoft.Maui.Controls.Button;
using System.Threading;
using ZXing;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;
using Plugin.FirebasePushNotification;
using Firebase.Storage;
using Microsoft.VisualBasic;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using System.Runtime.CompilerServices;
using SelfServiceApp.Saldo_CLS_V;
using Microsoft.Maui.Devices;

namespace SelfServiceApp;

public partial class Saldo : ContentPage
{
    /// <summary>
    /// Re-entrance guard for Genera_Content_Str; every return path clears it so later loads are not
    /// locked out.
    /// </summary>
    private bool Genera_Content_Str_Busy = false;
    private Saldo_CLS Mi_Saldo_CLS = new Saldo_CLS();
    /// <summary>
    /// False until the first load completes, so the first appearance always loads even when
    /// Nueva_Venta is clear.
    /// </summary>
    private bool Pase = false;
    //***********************************
    public Saldo()
	{
		InitializeComponent();

    }
    //***********************************
    protected async override void OnAppearing()
    {
        // MainDisplayInfo.Height is in pixels, so the top logo is hidden on screens shorter than
        // 2000 px.
        if (DeviceDisplay.MainDisplayInfo.Height < 2000)
        {
            Logo_Arriba.IsVisible = false;
        }
        if (Globales.Nueva_Venta || (!Pase))
        {
            if (!Pase)
            {
                this.BindingContext = Mi_Saldo_CLS;
            }
            // Boton_ESPERAR is shared across pages; if another action holds it, this load is
            // skipped and Nueva_Venta stays set for the next appearance.
            if (Globales.Boton_ESPERAR)
            {
                return;
            }
            Globales.Nueva_Venta = false;
            Globales.Boton_ESPERAR = true;
            Mi_Saldo_CLS.IsOcupado = true;
            Genera_Content_Str();
            Mi_RefreshView.IsRefreshing = false;
            Mi_Saldo_CLS.IsOcupado = false;
            Globales.Boton_ESPERAR = false;
            Pase = true;
        }
    }
    //***********************************
    private int Cargar_Str(byte[] Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
    {
        int t, Retorno, len;
        //
        Retorno = -1;
        // The first byte is a length prefix. For example, bytes [3,'A','B',0] at position 0 copy
        // 'A' and 'B', stop at the zero, return 2 and leave Trama_Pos at 4. The rest of the
        // declared length is not skipped.
        len = Trama[Trama_Pos++];
        if (Trama_Pos >= Max_Trama)
        {
            return -1;
        }
        // The copy is clamped to the caller's buffer size.
        if (size_of < len)
        {
            len = size_of;
        }
        for (t = 0; t < len; t++)
        {
            Texto[t] = Trama[Trama_Pos++];
            if (Trama_Pos >= Max_Trama)
            {
                return -1;
            }
            if (Texto[t] != 0) Retorno = t;
            else break;
        }
        // Returns the count of bytes before the first zero, or 0 when the first byte is zero.
        return Retorno + 1;
    }
    //***********************************
    private int CInt_char_2(byte[] Mensaje, int offset)
    {
        int Retorno;
        byte Bajo;
        //
        Retorno = 0;
        // Little-endian 16-bit read: bytes [0x34,0x12] give 0x1234 (4660), always in the range 0
        // to 65535.
        Bajo = Mensaje[0 + offset];
        Retorno = Mensaje[1 + offset];
        Retorno <<= 8;
        Retorno += Bajo;
        return Retorno;
    }
    //***********************************
    private void Genera_Content_Str()
    {
        if (Genera_Content_Str_Busy)
        {
            return;
        }
        Genera_Content_Str_Busy = true;
        int t;
        int i;
        byte[] Trama = new byte[20];
        //++++++++++++
        t = 0;
        // The request is just the two bytes 5 and 3, so Fn_Trama_Len becomes 2.
        Trama[t++] = 5;
        Trama[t++] = 3;
        for (i = 0; i < t; i++)
        {
            Globales.Fn_Trama[i] = Trama[i];
        }
        Globales.Fn_Trama_Len = t;

        // Fields of Globales are set before Fn_Enviar, which is assigned last, after the reply
        // flags are cleared.
        Globales.Fn_Espero_Fn = 53;
        Globales.Fn_Encryptada = true;
        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;
        // Checks at t = 0 to 20 with a 500 ms sleep after each, and fails at t = 21, so the wait
        // is about 10.5 s. Thread.Sleep blocks the calling thread, which is the UI thread for the
        // shown callers.
        for (t = 0; t < 25; t++)
        {
            if (Globales.Fn_Respondio != 0)
            {
                break;
            }
            if (t > 20)
            {
                DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
                Genera_Content_Str_Busy = false;
                return;
            }
            Thread.Sleep(500);
        }
        // Fn_Respuesta stays 0 when the reply carries no answer, which is reported as a database
        // error.
        if (Globales.Fn_Respuesta == 0)
        {
            DisplayActionSheet("DB ERROR #3", "", "OK");
            Genera_Content_Str_Busy = false;
            return;
        }

        Mi_Saldo_CLS.Lista_Leer = Globales.Fn_Trama_Len;

        Genera_Content_Str_Busy = false;
    }
    //***********************************
    private void Refreshing_Event(object sender, EventArgs e)  //REFRESHING...
    {
        if (Globales.Boton_ESPERAR)
        {
            return;
        }
        Globales.Boton_ESPERAR = true;
        Mi_Saldo_CLS.IsOcupado = true;
        Genera_Content_Str();
        Mi_RefreshView.IsRefreshing = false;
        Mi_Saldo_CLS.IsOcupado = false;
        Globales.Boton_ESPERAR = false;
    }
    //***********************************
    private void Button_HACER_PIX(object sender, EventArgs e)
    {
        if (Globales.Boton_ESPERAR)
        {
            return;
        }
        Mi_Saldo_CLS.IsOcupado = true;
        // Boton_ESPERAR stays set after the modal is pushed, so the other guarded actions here
        // remain skipped until the flag is cleared.
        Globales.Boton_ESPERAR = true;
        Navigation.PushModalAsync(new Add_Pix());
        Mi_Saldo_CLS.IsOcupado = false;
    }
    //***********************************
    private void Button_ABASTECER(object sender, EventArgs e)
    {
        if (Globales.Boton_ESPERAR)
        {
            return;
        }
        Mi_Saldo_CLS.IsOcupado = true;
        Globales.Boton_ESPERAR = true;
        // The push is not awaited, so IsOcupado clears right away rather than when the page is
        // shown.
        Navigation.PushModalAsync(new Abastecer());
        Mi_Saldo_CLS.IsOcupado = false;
    }
}
