/*
 * Drives a page that scans a pump QR code and runs a fueling or product purchase through three
 * request/reply exchanges with a server. Each exchange writes a small frame into the shared
 * Globales.Fn_* fields and sets Fn_Enviar. It then sleeps in 500 ms steps until Fn_Respondio is
 * set, with the reply left in Fn_Trama. On appearing, Esperar_Estado asks whether a fueling is
 * already running and shows either the progress view or the scanner. A scan leads to Busca_Bomba,
 * which loads pump and price details, and the buttons then call Abastecer_Bomba to place the
 * order; Busca_Bomba_Str_Busy keeps exchanges from overlapping, and the Cargar_* helpers read
 * reply fields in fixed order by advancing a shared cursor.
 */
using Camera.MAUI.ZXingHelper;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using SelfServiceApp.ViewModel;

namespace SelfServiceApp;

public partial class Abastecer : ContentPage
{

	public Abastecer()
	{
		// Abasteciendo is cleared before the page shows, so the first OnAppearing copies false
		// into Busca_Bomba_Stop and scanning is allowed until Esperar_Estado reports otherwise.
		Globales.Abastecer_Is_Load = true;
		Globales.Abastecer_Abasteciendo = false;
		InitializeComponent();
	}

	protected override async void OnAppearing()
	{
		// MainDisplayInfo.Height is in pixels, so the top logo is dropped only on screens shorter
		// than 2000 physical pixels.
		if (DeviceDisplay.Current.MainDisplayInfo.Height < 2000)
		{
			Logo_Arriba.IsVisible = false;
			}
		// Uses the fueling state from the last status query; Esperar_Estado below refreshes both
		// it and Busca_Bomba_Stop.
		Busca_Bomba_Stop = Globales.Abastecer_Abasteciendo;
		Globales.Adelante_En_Fila = 0;
		Globales.Abastecer_Info = "AGUARDE NA FILA";
		Globales.Abastecer_Abastecido = 0.00;
		Globales.Abastecer_Is_Load = true;
		// The status query decides which view is shown: the scanner when idle, the queue and
		// progress view when a fueling is active.
		Esperar_Estado();
	}
	protected override async void OnDisappearing()
	{
		Globales.Abastecer_Is_Load = false;
		Globales.Boton_ESPERAR = false;
	}
	/// <summary>
	/// Selects the first camera and restarts it on the main thread; skipped while Busca_Bomba_Stop
	/// is set so a found pump or running fueling keeps the camera off.
	/// </summary>
	private void cameraView_CamerasLoaded(object sender, EventArgs e)
	{
		if (Busca_Bomba_Stop== true) return;
		if (cameraView.Cameras.Count > 0)
		{
			cameraView.Camera = cameraView.Cameras.First();

			MainThread.BeginInvokeOnMainThread(async () =>
			{

				await cameraView.StopCameraAsync();
				await cameraView.StartCameraAsync();
			});

		}
	}
    /// <summary>
    /// Only the first decoded result is used, combined into "Format: text".
    /// </summary>
    private void cameraView_BarcodeDetected(object sender, BarcodeEventArgs args)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
			// The stop flag is tested inside the main-thread callback, so scans queued before a
			// pump was found are still dropped.
			if (Busca_Bomba_Stop == true) return;

            string Res = $"{args.Result[0].BarcodeFormat}: {args.Result[0].Text}";

			// Adding 20 skips the host name, which is 20 characters long; for a payload ending in
			// "qrpumps-host.example/AB12" the remainder is "/AB12", and the slash strip below
			// leaves "AB12" as the pump id. Codes without the host are ignored.
			int i = Res.IndexOf("qrpumps-host.example" );
			if (i>0 )
			{
				Res = Res.Substring(i+20);
				if (Res.StartsWith("/"))
				{
                    Res = Res.Substring(1);
                }
				Busca_Bomba(Res);

			}


        });
    }
    /// <summary>
    /// Same close path as a completed sale in Abastecer_Bomba, but without a server exchange or
    /// message.
    /// </summary>
    private void On_Evento_Tapped(object sender, TappedEventArgs args)
    {
		Globales.Nueva_Venta = true;
		Abastecer_Valor.IsVisible = false;
        Navigation.PopModalAsync();
    }


	/// <summary>
	/// Formats to two decimals with the culture's separator: under pt-BR 3 gives "3,00" and 3,5
	/// gives "3,50".
	/// </summary>
	String Dobl_2_decimales(double N)
	{
		// Rounding first caps the fraction at two digits, so only the no-separator and one-digit
		// cases need padding; 2.999 becomes 3 and then "3,00" under pt-BR. Both ',' and '.' are
		// checked, so either culture separator is recognized.
		N = Math.Round(N,2);
		String str = N.ToString();
		int i = str.IndexOf(',');
		if (i == -1)
		{
			i = str.IndexOf('.');
		}
		if (i == -1)
		{
			str += System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "00";
		}
		else if(i == str.Length -2)
		{
			str += "0";
		}


		return str;
	}
	/// <summary>
	/// Repeats the rounding and separator padding of Dobl_2_decimales, then left-pads the result.
	/// </summary>
	String Dobl_2_decimales_Len_8(double N)
	{
		N = Math.Round(N, 2);
		String str = N.ToString();
		int i = str.IndexOf(',');
		if (i == -1)
		{
			i = str.IndexOf('.');
		}
		if (i == -1)
		{
			str += System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "00";
		}
		else if (i == str.Length - 2)
		{
			str += "0";
		}

		// Left-pads with spaces to at least 7 characters: 3,5 gives "   3,50".
		while(str.Length < 7)
		{
			str = " "+ str;
		}

		return str;
	}
   /// <summary>
   /// Reads a length-prefixed string: one length byte, then up to min(length, size_of) bytes,
   /// stopping at a zero byte. Returns the count of characters before the zero or the limit, 0 for
   /// an empty string, or -1 whenever the cursor reaches Max_Trama, even after the last byte, so a
   /// string must be followed by more data. Example: bytes 3,'A','B',0 give "AB" and return 2. The
   /// cursor stops just past the last byte read, so unread bytes of the declared length are not
   /// skipped.
   /// </summary>
   private int Cargar_Str(byte[] Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
    {
        int i;
        int ret;
        int lenStr;
        ret = -1;
        lenStr = Trama[Trama_Pos++];
        if(Trama_Pos >= Max_Trama)
        {
            return -1;
        }
        if (size_of < lenStr) lenStr = size_of;

        for (i = 0; i < lenStr; i++)
        {
            Texto[i] = Trama[Trama_Pos++];
            if (Trama_Pos >= Max_Trama)
            {
                return -1;
            }
            if (Texto[i] == 0)
            {
                break;
            }
            ret = i;
        }
        return ret+1;
    }

	/// <summary>
	/// Reads a tagged 32-bit integer: tag 0 returns 0 and leaves Out unchanged, tag 4 reads four
	/// little-endian bytes and returns 5, any other tag returns -1. There is no Max_Trama argument;
	/// reading past the array raises an exception that becomes -1. Example: 4,0x10,0x27,0,0 sets
	/// Out to 10000.
	/// </summary>
	static int Cargar_Int(ref int Out, byte[] Trama, ref int Trama_Pos)
	{
		int N1;
		int N2;
		int N3;
		int N4;
		int Tipo;

		try { 

		Tipo = Trama[Trama_Pos++];
		if (Tipo == 0)
		{
			return 0;
		}
		if (Tipo != 4)
		{
			return -1;
		}
		N1 = Trama[Trama_Pos++];
		N2 = Trama[Trama_Pos++];
		N2 <<= 8;
		N3 = Trama[Trama_Pos++];
		N3 <<= 16;
		N4 = Trama[Trama_Pos++];
		N4 <<= 24;
		}
		catch (Exception)
		{
			return -1;
		}

		// The top byte shifted by 24 lands in the sign bit, so values of 0x80 or more in the last
		// byte give a negative result.
		Out = N1 | N2 | N3 | N4;

		return 5;
	}

	/// <summary>
	/// Combines two bytes little-endian: 0x34 then 0x12 give 0x1234.
	/// </summary>
	int CInt_char_2(byte []Mensaje, int offset)
	{
		int Res = 0;
		byte B;

		B = Mensaje[offset];

		Res = Mensaje[offset + 1];
		Res <<= 8;

		Res |= B;

		return Res;
	}
	/// <summary>
	/// Reads a tag byte 8 followed by an 8-byte double in BitConverter's machine byte order. If
	/// fewer than 9 bytes remain or the tag differs, it returns 0 without moving the cursor, so the
	/// next field is read from the same place.
	/// </summary>
	private double Cargar_Str_Dbl(byte[] Trama, ref int Trama_Pos, int Max_Trama)
	{
		double Din;

		if ((Trama_Pos + 9) > Max_Trama) return 0;

		if (Trama[Trama_Pos] != 8) return 0;
		Din = BitConverter.ToDouble(Trama, Trama_Pos+1);
		Trama_Pos = Trama_Pos + 9;
	
		return Din;
	}
	/// <summary>
	/// Reads a tag byte 4 and a little-endian 32-bit integer, returning 0 when fewer than 5 bytes
	/// remain. A wrong tag also returns 0, but unlike Cargar_Str_Dbl the tag byte has already been
	/// consumed.
	/// </summary>
	private int Cargar_Str_Int(byte[] Trama, ref int Trama_Pos, int Max_Trama)
	{
		int N1;
		int N2;
		int N3;
		int N4;
		int Din;
		if ((Trama_Pos + 5) > Max_Trama) return 0;

		if(Trama[Trama_Pos++] != 4) return 0;
		N2 = 0;
		N3 = 0;
		N4 = 0;
		N1 = Trama[Trama_Pos++];

		N2 = Trama[Trama_Pos++];
		N2 <<= 8;
		N3 = Trama[Trama_Pos++];
		N3 <<= 16;
		N4 = Trama[Trama_Pos++];
		N4 <<= 24;
		Din = N1 | N2 | N3 | N4;

		return Din;
	}

    /// <summary>
    /// Mode 0 pays with money; Button_Enviar_Pontos sends mode 1 to pay with points.
    /// </summary>
    private async void Button_Enviar(object sender, EventArgs e)
    {
        Abastecer_Bomba(0);
    }
    private async void Button_Enviar_Pontos(object sender, EventArgs e)
    {
        Abastecer_Bomba(1);
    }



    /// <summary>
    /// Set by Busca_Bomba after a scan and sent again by Abastecer_Bomba to name the same pump.
    /// </summary>
    private String Mi_Id_QR = "";

	/// <summary>
	/// Shared by all three exchanges so only one frame is in the Globales.Fn_* fields at a time;
	/// every exit path that returns to the user clears it.
	/// </summary>
	private bool Busca_Bomba_Str_Busy;
	/// <summary>
	/// When true, scans are ignored and the camera is not restarted; set once a pump is loaded or a
	/// fueling is running, cleared when the server reports idle.
	/// </summary>
	private bool Busca_Bomba_Stop;
    private void Busca_Bomba(string Id_QR)
    {
        // The 50-character cap keeps the id within the single length byte and the 200-byte frame.
        if (Id_QR.Length > 50) return;

        if (Busca_Bomba_Str_Busy == true) return;

        Busca_Bomba_Str_Busy = true;

        int i;
		int Trama_Pos;
		int Respondio;
        byte[] New_Trama = new byte[200];



        Trama_Pos = 0;

        New_Trama[Trama_Pos++] = (byte)'\x5'; // Version
        New_Trama[Trama_Pos++] = (byte)'\x5'; // Nueva conexion
        // Frame layout is version 5, function 5, id length, then each id character cast to one
        // byte, so only the low byte of each char is sent.
        New_Trama[Trama_Pos++] = (byte)Id_QR.Length;

        for (i = 0; i < Id_QR.Length; i++)
        {
            New_Trama[Trama_Pos++] = (byte)Id_QR[i];
        }

        for (i = 0; i < Trama_Pos; i++)
        {
            Globales.Fn_Trama[i] = New_Trama[i];
        }
		Mi_Id_QR = Id_QR;

        Globales.Fn_Trama_Len = Trama_Pos;
        // Fn_Espero_Fn names the reply function this request expects; each exchange uses its own
        // value (55, 56, 57).
        Globales.Fn_Espero_Fn = 55;
        Globales.Fn_Encryptada = true;
        // Setting Fn_Enviar hands the frame to whatever sends it. The reply comes back in
        // Fn_Trama, Fn_Respuesta and Fn_Respondio, so both response fields are zeroed before it is
        // set.
        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;

		Respondio = 0;
		// Polls every 500 ms; the counter passes 20 after 21 sleeps, about 10.5 s. The wait is
		// Thread.Sleep, so the reply must be written by code on another thread.
		while (Globales.Fn_Respondio == 0)
		{
			if(Respondio > 20)
			{
				DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
				Busca_Bomba_Str_Busy = false;
				return;
			}
			Thread.Sleep(500);
			Respondio++;
		}

		// Reply code 0 means an invalid code or pump under maintenance, and 7 means a fueling is
		// already in progress; any other code falls through to parse the reply frame.
		if (Globales.Fn_Respuesta == 0)
		{
			DisplayActionSheet("Codigo QR invalido ou bico em manutençao", "", "OK");
                Busca_Bomba_Str_Busy = false;
                return;
		}
		if (Globales.Fn_Respuesta == 7)
		{
			DisplayActionSheet("Abastecimento em andamento", "", "OK");
                Busca_Bomba_Str_Busy = false;
                return;
		}
        int Len;
		int Dat_Res;

		Len = Globales.Fn_Trama_Len;
        // The reply is copied out of the shared buffer so later exchanges cannot change it while
        // it is parsed.
        byte[] Inc_Data = new byte[Globales.Fn_Trama_Len];

		Array.Copy(Globales.Fn_Trama, 0, Inc_Data, 0, Len);

		byte[] Str_Pump = new byte[22];
		byte[] Str_Posto = new byte[51];
		byte[] Str_Direccion = new byte[51];
		byte[] Str_Foto = new byte[201];


		int Pagar_Con_Puntos = 0;

        double Valor_Puntos = 0;
        double Saldo_Puntos = 0;
		

        Trama_Pos = 0;

        // Reply order: balance, price, pump name, station, address, photo source, payment mode,
        // points value, points balance. The string buffer sizes are one more than the length
        // passed to Cargar_Str except for the pump (22).
        Globales.Abastecer_Saldo = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);
        Globales.Abastecer_Price = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);

		Dat_Res = Cargar_Str(Str_Pump, Inc_Data, ref Trama_Pos, Len, 22);
		if (Dat_Res == -1)
		{
            Busca_Bomba_Str_Busy = false; 
            return;
		}

		Abastecer_Pump.Text = System.Text.Encoding.ASCII.GetString(Str_Pump, 0, Dat_Res) + " R$";


		Dat_Res = Cargar_Str(Str_Posto, Inc_Data, ref Trama_Pos, Len, 51);
		if (Dat_Res == -1){
            Busca_Bomba_Str_Busy = false; 
            return; }

		Abastecer_Posto.Text = System.Text.Encoding.ASCII.GetString(Str_Posto, 0, Dat_Res);


		Dat_Res = Cargar_Str(Str_Direccion, Inc_Data, ref Trama_Pos, Len, 51);
		if (Dat_Res == -1){
            Busca_Bomba_Str_Busy = false; 
            return; }
		Abastecer_Dir.Text = System.Text.Encoding.ASCII.GetString(Str_Direccion, 0, Dat_Res);


		Dat_Res = Cargar_Str(Str_Foto, Inc_Data, ref Trama_Pos, Len, 201);
		if (Dat_Res== -1){
            Busca_Bomba_Str_Busy = false; 
            return; }

		Foto.Source = System.Text.Encoding.ASCII.GetString(Str_Foto, 0, Dat_Res);

		// A tag-0 mode leaves Pagar_Con_Puntos at 0, which selects the product-purchase branch
		// below.
		Dat_Res = Cargar_Int(ref Pagar_Con_Puntos, Inc_Data, ref Trama_Pos);
		if (Dat_Res == -1){
            Busca_Bomba_Str_Busy = false; 
            return; }

        Valor_Puntos = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);
        Saldo_Puntos = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);
		



		// A zero or negative price hides the amount entry and the pay button, so no order can be
		// placed.
		if (Globales.Abastecer_Price <= 0)
		{
			Valor_Cap.IsVisible = false;
			Abastecer_Valor.IsVisible = false;
			Enviar_Abastecer.IsVisible = false;

		}


		// A positive mode means fueling up to an amount the user types; otherwise a fixed-price
		// product is bought, with a points button offered only when the points value is positive.
		if (Pagar_Con_Puntos > 0)//Compra cerrada Pump
		{
			Enviar_Abastecer.Text = "Abastecer";
			Valor_Cap.Text = "Valor a abastecer R$";
			Abastecer_Valor.IsVisible = true;
			Leyenda.Text = "Confira se e a bomba certa e o posto onde quer abastecer, confira também o valor por litro, uma vez liberada a bomba não poderá modificar o pedido, se o valor abastecido for menor que o valor liberado só se desconta de sua conta o valor abastecido.";
			Abastecer_Pontos_Saldo.IsVisible=false;
			Valor_Pontos_Cap.IsVisible=false;
			Enviar_Abastecer_Pontos.IsVisible=false;

		}
		else //Compra produtos
		{
			Enviar_Abastecer.Text = "Fazer Pagamento";
			Valor_Cap.Text = "Valor do produto R$" + Dobl_2_decimales(Globales.Abastecer_Price);
			Abastecer_Valor.IsVisible = false;
			Leyenda.Text = "Confira se e o produto certo e o posto onde quere comprar o produto, confira também o valor unitario do produto, uma vez feita a compra não poderá modificar o pedido. Solicite sua N.F. no caixa.";
			if (Valor_Puntos > 0)
			{
				Abastecer_Pontos_Saldo.Text = "Saldo Pontos " + Dobl_2_decimales(Saldo_Puntos);
                Abastecer_Pontos_Saldo.IsVisible = true;
				Valor_Pontos_Cap.Text = "Valor em Pontos " + Dobl_2_decimales(Valor_Puntos);
				Valor_Pontos_Cap.IsVisible=true;
				Enviar_Abastecer_Pontos.IsVisible=true;
			}
			else
			{
				Abastecer_Pontos_Saldo.IsVisible = false;
				Valor_Pontos_Cap.IsVisible=false;
				Enviar_Abastecer_Pontos.IsVisible=false;
			}
		}

        Abastecer_Saldo.Text = "Saldo R$" + Dobl_2_decimales(Globales.Abastecer_Saldo);
        // The amount field is prefilled with the balance, and this text is what Abastecer_Bomba
        // parses and sends even when the field is hidden.
        Abastecer_Valor.Text = Dobl_2_decimales(Globales.Abastecer_Saldo);
        Abastecer_Price.Text = " " + Dobl_2_decimales(Globales.Abastecer_Price) + " ";
 

        // Once a pump is loaded the camera is stopped and scans are blocked, switching the view
        // from scanner to order form.
        cameraView.StopCameraAsync();

		Busca_Bomba_Stop = true;

        Escanear.IsVisible = false;
        Cargar.IsVisible = true;



        Busca_Bomba_Str_Busy = false;


    }

	private void Abastecer_Bomba(byte PAGA_CON_PONTOS)
	{
		if (Mi_Id_QR.Length > 50) return;

		if (Busca_Bomba_Str_Busy == true) return;

		Busca_Bomba_Str_Busy = true;

		// Parses with the current culture, matching Dobl_2_decimales output, so "3,50" reads as
		// 3.5 under pt-BR.
		double.TryParse(Abastecer_Valor.Text, out Globales.Abastecer_Valor);

		// The R$1,00 minimum applies only to money payments; an empty or unreadable amount counts
		// as 0.
		if ((PAGA_CON_PONTOS==0) && (Globales.Abastecer_Valor < 1))
		{
			DisplayActionSheet("O valor minimo por abastecimento e R$1,00", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}
        int i;
        int Trama_Pos;
        int Respondio;
		int Str_Len;

        byte[] New_Trama = new byte[200];



        Trama_Pos = 0;

        New_Trama[Trama_Pos++] = (byte)'\x5'; // Version
        New_Trama[Trama_Pos++] = (byte)'\x6'; // Abastecer

        // Frame: version 5, function 6, payment mode, id length and id bytes, then the amount text
        // length and its characters as typed.
        New_Trama[Trama_Pos++] = PAGA_CON_PONTOS;

        New_Trama[Trama_Pos++] = (byte)Mi_Id_QR.Length;

        for (i = 0; i < Mi_Id_QR.Length; i++)
        {
            New_Trama[Trama_Pos++] = (byte)Mi_Id_QR[i];
        }

		Str_Len = Abastecer_Valor.Text.Length;
        New_Trama[Trama_Pos++] = (byte)Str_Len;
		for (i = 0; i < Str_Len; i++)
		{
			New_Trama[Trama_Pos++] = (byte)(Abastecer_Valor.Text[i]);
		}

        for (i = 0; i < Trama_Pos; i++)
        {
            Globales.Fn_Trama[i] = New_Trama[i];
        }

        Globales.Fn_Trama_Len = Trama_Pos;
        Globales.Fn_Espero_Fn = 56;
        Globales.Fn_Encryptada = true;
        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;

		Respondio = 0;
		// Same polling as Busca_Bomba but with a 30 limit, 31 sleeps or about 15.5 s.
		while (Globales.Fn_Respondio == 0)
		{
			if(Respondio > 30)
			{
				DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
				Busca_Bomba_Str_Busy = false;
				return;
			}
			Thread.Sleep(500);
			Respondio++;
		}

		if (Globales.Fn_Respuesta == 0)
		{
			DisplayActionSheet("Codigo QR invalido ou bico em manutençao", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}
		if (Globales.Fn_Respuesta == 2)
		{
			DisplayActionSheet("Saldo insuficiente", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}

		if (Globales.Fn_Respuesta == 3)
		{
			DisplayActionSheet("Extrato não modifico contate o gerente do posto", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}
		if (Globales.Fn_Respuesta == 4)
		{
			DisplayActionSheet("DB error contate o gerente do posto", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}
		if (Globales.Fn_Respuesta == 5)
		{
			DisplayActionSheet("Posto sem conexão contate o gerente do posto", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}
		if (Globales.Fn_Respuesta == 6)
		{
			DisplayActionSheet("Não entro na fila contate o gerente do posto", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}

		if (Globales.Fn_Respuesta ==7)
		{
			DisplayActionSheet("Abastecimento em andamento", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}
		if (Globales.Fn_Respuesta == 8)
		{
			DisplayActionSheet("VENDING MACHINE FUERA DE LINEA", "", "OK");
			Busca_Bomba_Str_Busy = false;
			return;
		}


		// Code 9 means the sale finished at once, so the page closes instead of showing the queue;
		// this path returns with the busy flag still set.
		if (Globales.Fn_Respuesta == 9)
		{
			Globales.Nueva_Venta = true;
			DisplayActionSheet("Venda concluida com suceso", "", "OK");
            Abastecer_Valor.IsVisible = false;
            Navigation.PopModalAsync();
			return;
        }

		// Any other code means the order was queued; the reply carries balance, price, order
		// number and the count ahead in the queue.
		Enviar_Abastecer.IsEnabled = false;


		int Len;
        int Trama_PosV;

        Len = Globales.Fn_Trama_Len;
        byte[] Inc_Data = new byte[Globales.Fn_Trama_Len];

        Array.Copy(Globales.Fn_Trama, 0, Inc_Data, 0, Len);



        Trama_PosV = 0;

        Globales.Abastecer_Saldo = Cargar_Str_Dbl(Inc_Data, ref Trama_PosV, Len);
        Globales.Abastecer_Price = Cargar_Str_Dbl(Inc_Data, ref Trama_PosV, Len);
        Globales.Abastecer_Orden = Cargar_Str_Int(Inc_Data, ref Trama_PosV, Len);
		Globales.Adelante_En_Fila = Cargar_Str_Int(Inc_Data, ref Trama_PosV, Len);


        Abastecer_Saldo.Text = "Saldo R$" + Dobl_2_decimales(Globales.Abastecer_Saldo);
        Abastecer_Price.Text = " " + Dobl_2_decimales(Globales.Abastecer_Price) + " ";
		Enviar_Abastecer.IsVisible = false;
		Abastecer_Valor.IsEnabled = false;

		Cargando.IsVisible = true;
		string StrV = Globales.Abastecer_Orden.ToString();

		// Pads to three digits and keeps the last three: 7 gives "007", 1234 gives "234".
		while (StrV.Length < 3)
		{
			StrV = "0" + StrV;
		}

		int Diferencia = StrV.Length - 3;
		StrV = StrV.Substring(Diferencia, 3); 

        Abastecer_Orden.Text = "Ordem na fila " + StrV;

        Busca_Bomba_Str_Busy = false;
    }

	/// <summary>
	/// Frame is only version 5 and function 7. Fn_Respuesta is not checked here; the reply frame is
	/// read in every case once Fn_Respondio is set.
	/// </summary>
	private void Esperar_Estado()
	{
		if (Busca_Bomba_Str_Busy == true) return;

		Busca_Bomba_Str_Busy = true;

		int i;
		int Trama_Pos;
		int Respondio;

        byte[] New_Trama = new byte[200];



		Trama_Pos = 0;

		New_Trama[Trama_Pos++] = (byte)'\x5'; // Version
		New_Trama[Trama_Pos++] = (byte)'\x7'; // Esperar estado



		for (i = 0; i < Trama_Pos; i++)
		{
			Globales.Fn_Trama[i] = New_Trama[i];
		}

		Globales.Fn_Trama_Len = Trama_Pos;
		Globales.Fn_Espero_Fn = 57;
		Globales.Fn_Encryptada = true;
		Globales.Fn_Respuesta = 0;
		Globales.Fn_Respondio = 0;
		Globales.Fn_Enviar = 1;

		Respondio = 0;
		while (Globales.Fn_Respondio == 0)
		{
			if (Respondio > 20)
			{
				DisplayActionSheet("Não foi posible conectar com o servidor", "", "OK");
				Busca_Bomba_Str_Busy = false ;
				return;
			}
			Thread.Sleep(500);
			Respondio++;
		}

        int Len;
        int Dat_Res;

        Len = Globales.Fn_Trama_Len;
        byte[] Inc_Data = new byte[Globales.Fn_Trama_Len];

        Array.Copy(Globales.Fn_Trama, 0, Inc_Data, 0, Len);

		byte[] Str_Pump = new byte[22];
        byte[] Str_Posto = new byte[51];
        byte[] Str_Direccion = new byte[51];
        byte[] Str_Foto = new byte[201];
        byte[] Str_Info = new byte[50];



        Trama_Pos = 0;


		// The first reply byte is the fueling flag: 0 means idle, so the scanner is shown, the
		// camera started and scanning unblocked.
		if (Inc_Data[0] == 0)
		{
			Globales.Abastecer_Abasteciendo = false;
		}
		else
		{
			Globales.Abastecer_Abasteciendo = true;
		}
        Trama_Pos +=  1;

		if (Globales.Abastecer_Abasteciendo == false)
		{
		Escanear.IsVisible = true;
		Cargar.IsVisible = false;
        Cargando.IsVisible = false;
        cameraView.StartCameraAsync();
        Busca_Bomba_Stop = false;

        Busca_Bomba_Str_Busy = false;

		return;
		}


        cameraView.StopCameraAsync();

        Busca_Bomba_Stop = true;

        // Active-fueling reply order: amount fueled, amount released, balance, price, pump,
        // station, address, photo, info text (up to 50 bytes), order number, count ahead.
        Globales.Abastecer_Abastecido = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);
        Globales.Abastecer_Valor = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);
        Globales.Abastecer_Saldo = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);
        Globales.Abastecer_Price = Cargar_Str_Dbl(Inc_Data, ref Trama_Pos, Len);

        Dat_Res = Cargar_Str(Str_Pump, Inc_Data, ref Trama_Pos, Len, 22);
        if (Dat_Res == -1)
        {
			Busca_Bomba_Str_Busy = false ;

			DisplayActionSheet("ERROR de DADOS", "", "OK");
            return;
        }

		string Out_Str_Pump = System.Text.Encoding.ASCII.GetString(Str_Pump, 0, Dat_Res) + " R$";




        Dat_Res = Cargar_Str(Str_Posto, Inc_Data, ref Trama_Pos, Len, 51);
        if (Dat_Res == -1)
        {
            Busca_Bomba_Str_Busy = false; 
			DisplayActionSheet("ERROR de DADOS", "", "OK");
            return;
        }

		string Out_Str_Posto =System.Text.Encoding.ASCII.GetString(Str_Posto, 0, Dat_Res);



        Dat_Res = Cargar_Str(Str_Direccion, Inc_Data, ref Trama_Pos, Len, 51);
        if (Dat_Res == -1)
        {
			Busca_Bomba_Str_Busy = false;

			DisplayActionSheet("ERROR de DADOS", "", "OK");
            return;
        }

		string Out_Str_Direccion = System.Text.Encoding.ASCII.GetString(Str_Direccion, 0, Dat_Res);


        Dat_Res = Cargar_Str(Str_Foto, Inc_Data, ref Trama_Pos, Len, 201);
        if (Dat_Res == -1)
        {
			Busca_Bomba_Str_Busy = false;

			DisplayActionSheet("ERROR de DADOS", "", "OK");
            return;
        }

		string Out_Str_Foto = System.Text.Encoding.ASCII.GetString(Str_Foto, 0, Dat_Res);

		Dat_Res = Cargar_Str(Str_Info, Inc_Data, ref Trama_Pos, Len, 50);
		if (Dat_Res == -1)
		{
			Busca_Bomba_Str_Busy = false;

			DisplayActionSheet("ERROR de DADOS", "", "OK");
			return;
		}
		Globales.Abastecer_Info = System.Text.Encoding.ASCII.GetString(Str_Info, 0, Dat_Res);




        Globales.Abastecer_Orden = Cargar_Str_Int(Inc_Data, ref Trama_Pos, Len);
        Globales.Adelante_En_Fila = Cargar_Str_Int(Inc_Data, ref Trama_Pos, Len);




        // UI updates are grouped so a failure in any of them shows one error and still reaches the
        // busy-flag reset below.
        try
		{
			Foto.Source = Out_Str_Foto;
			Abastecer_Dir.Text = Out_Str_Direccion;
			Abastecer_Posto.Text  = Out_Str_Posto;
			Abastecer_Pump.Text= Out_Str_Pump;

            Abastecer_Saldo.Text = "Saldo R$" + Dobl_2_decimales(Globales.Abastecer_Saldo);
			Abastecer_Valor.Text = Dobl_2_decimales(Globales.Abastecer_Valor);
            Abastecer_Price.Text = " " + Dobl_2_decimales(Globales.Abastecer_Price) + " ";



            string StrV = Globales.Abastecer_Orden.ToString();
            while (StrV.Length < 3)
            {
                StrV = "0" + StrV;
            }
            int Diferencia = StrV.Length - 3;
            StrV = StrV.Substring(Diferencia, 3);
            Abastecer_Orden.Text = "Ordem na fila " + StrV;


            Enviar_Abastecer.IsVisible = false;
            Abastecer_Valor.IsEnabled = false;

            Escanear.IsVisible = false;
            Cargar.IsVisible = true;
            Cargando.IsVisible = true;
        }
		catch(Exception)
		{
            DisplayActionSheet("Error de atualisação #2", "", "OK");
        }

        Busca_Bomba_Str_Busy = false;

    }

}
