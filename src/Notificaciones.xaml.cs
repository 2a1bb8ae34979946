/*
 * A notifications page that fetches messages from a server by exchanging them through shared
 * fields on Globales. Genera_Content_Str writes a short request frame, raises Fn_Enviar, then
 * blocks in a polling loop until Fn_Respondio is set or about ten seconds pass. OnAppearing,
 * pull-to-refresh and the swipe actions all end by resetting Lista_Leer on the bound object. Two
 * flags guard re-entry: Genera_Content_Str_Busy for the request, and Globales.Boton_ESPERAR for
 * the buttons that open modal pages.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace SelfServiceApp;

public partial class Notificaciones : ContentPage
{
	public class NotificationReceivedMessage : ValueChangedMessage<string>
	{
		public NotificationReceivedMessage(string message) : base(message)
		{
		}
	}

	private bool Pase = false;
	private bool Genera_Content_Str_Busy = false;
    private SelfServiceApp.Notificaciones_CLS_V.Notificaciones_CLS Mi_Notificaciones_CLS = new Notificaciones_CLS_V.Notificaciones_CLS();
    public Notificaciones()
    {
     	this.InitializeComponent();
  	}

    protected override async void OnAppearing()
    {
        // The top logo is hidden only on displays shorter than 2000 pixels.
        if (DeviceDisplay.MainDisplayInfo.Height < 2000)
        {
            Logo_Arriba.IsVisible = false;
        }


        if (Globales.Nuevos_Mensajes == true)
        {
            Genera_Content_Str();
        }
        // This is sent on every appearance, before the first-time guard below returns.
        WeakReferenceMessenger.Default.Send(new NotificationReceivedMessage("Mensagens"));
        // Pase makes the binding setup and the first load run only once for this page instance.
        if (Pase == true) { return; }
        Pase = true;


        Mi_Notificaciones_CLS.IsOcupado = true;

        BindingContext = Mi_Notificaciones_CLS;


        Genera_Content_Str();

        Mi_Notificaciones_CLS.IsOcupado = false;
    }

    /// <summary>
    /// Reads a length-prefixed string: the first byte is the length, capped at size_of, and bytes
    /// are copied into Texto until a zero byte. It returns the count before the zero, or -1 once
    /// Trama_Pos reaches Max_Trama, even right after the last byte. Example: with Trama
    /// [3,'a','b',0] at position 0 and a large Max_Trama, it copies 'a' and 'b', stops at 0,
    /// returns 2 and leaves Trama_Pos at 4.
    /// </summary>
    int Cargar_Str(byte[] Texto, byte[]Trama, ref int Trama_Pos, int Max_Trama , int size_of)
	{
		int i, s = -1, l;

		l = Trama[Trama_Pos++];
		if (Trama_Pos >= Max_Trama) {return -1;}
		if (size_of < l) { l = size_of; }
		for (i = 0; i < l; i++)
		{
			Texto[i] = Trama[Trama_Pos++];
			if (Trama_Pos >= Max_Trama) {return -1;}
			if (Texto[i] == 0) break;
			s = i;
		}

		return s + 1;
	}

    void Genera_Content_Str()
    {
        // A call made while a request is still pending returns at once instead of sending a second
        // one.
        if (Genera_Content_Str_Busy == true) { return; }
        Genera_Content_Str_Busy = true;

        int Trama_Len, i, k;
        byte[] Trama = new byte[20];

        Trama_Len = 0;

        // The request frame has three bytes: the destination, the command and a zero.
        Trama[Trama_Len++] = (byte)BK.SERVIDOR;
        Trama[Trama_Len++] = (byte)PC.MENSAJE_LEER;
        Trama[Trama_Len++] = 0;
        for (i = 0; i < Trama_Len; i++) { Globales.Fn_Trama[i] = Trama[i]; }
        Globales.Fn_Trama_Len = Trama_Len;
        Globales.Fn_Espero_Fn = Fn_Numero.MENSAJE_1_LEER;
        Globales.Fn_Encryptada = true;

        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;

        k = 0;
        // Each pass sleeps 500 ms, and the check fails once k reaches 21, so the wait lasts about
        // 10.5 seconds.
        while (Globales.Fn_Respondio == 0)
        {
            if (k > 20)
            {
                DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
                Genera_Content_Str_Busy = false;
                return;
            }
            Thread.Sleep(500);
            k++;
        }

        // A reply with Fn_Respuesta still at 0 is treated as a database error.
        if (Globales.Fn_Respuesta == 0)
        {
            DisplayActionSheet("DB ERROR #3", "", "OK");
            Genera_Content_Str_Busy = false;
            return;
        }


		Mi_Notificaciones_CLS.Lista_Leer = 0; 

        Genera_Content_Str_Busy = false;
	}




    private void Refreshing_Event(object sender, EventArgs e)
    {
        Genera_Content_Str();
        Mi_RefreshView.IsRefreshing = false;
        WeakReferenceMessenger.Default.Send(new NotificationReceivedMessage("Mensagens"));
    }
    void On_Evento_Tapped(object? sender, TappedEventArgs args)
    {
        try
        {

            string Myurl;
            // A null parameter throws here, and the empty catch swallows it. An empty string is
            // skipped.
            Myurl = args.Parameter!.ToString()!;

            if (Myurl != "")
            {
                Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(Myurl);
            }
        }catch(Exception)
        {

        }
    }

    void Visto_Fn(object sender, EventArgs e)
    {
        var mi = ((SwipeItem)sender);

        // CommandParameter must hold an integer message id. Otherwise, Int32.Parse throws.
        Globales.Mensaje_NO_ES_MAS_NUEVO(Int32.Parse(mi.CommandParameter!.ToString()!));
        Mi_Notificaciones_CLS.Lista_Leer = 0;
       
    }
    void Apagar_Fn(object sender, EventArgs e)
    {
        var mi = ((SwipeItem)sender);
        Globales.Mensaje_Borrar(Int32.Parse(mi.CommandParameter!.ToString()!));
        Mi_Notificaciones_CLS.Lista_Leer = 0; 
    }

    void Button_Foto(System.Object sender, System.EventArgs e)
    {

        // While Boton_ESPERAR is set, repeated taps do not push more modal pages.
        if (Globales.Boton_ESPERAR) { return; };
        Globales.Boton_ESPERAR = true;

     
        Navigation.PushModalAsync(new Fotos());
        

    }
   

    void Button_Comentario(System.Object sender, System.EventArgs e)
    {

        if (Globales.Boton_ESPERAR) { return; };
        Globales.Boton_ESPERAR = true;


        Navigation.PushModalAsync(new Comentarios());


    }
    
}
