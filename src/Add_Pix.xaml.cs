/*
 * Shows a PIX top-up page that asks a server for the current PIX state, sends a new amount or a
 * cancel request, and shows the reply. Each request goes through Esperar_Estado. It writes a small
 * frame into the shared Globales.Fn_Trama buffer, raises Globales.Fn_Enviar and polls
 * Globales.Fn_Respondio until a reply is in that same buffer. The reply is read in order by the
 * Cargar_Str readers: a status byte, three tagged doubles and a length-prefixed code string. These
 * fill the balance, amount, fee, total and QR code fields. Globales.Add_PIX_Is_Load is true while
 * the page is showing.
 */
namespace SelfServiceApp;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Add_Pix : ContentPage
{
	bool Esperar_Estado_Busy;
    string Mi_Id_QR = "";
    public Add_Pix()
	{

        Globales.Add_PIX_Is_Load = true;


		InitializeComponent();
    
    }

	protected override async void OnAppearing()
	{
        // MainDisplayInfo.Height is in physical pixels, so screens under 2000 pixels tall hide the
        // top logo.
        if (DeviceDisplay.MainDisplayInfo.Height < 2000)
        {
            Logo_Arriba.IsVisible = false;

        }

        Globales.Add_PIX_Is_Load = true;

        // Case 0 sends no amount and only fetches the current state, so the page is refilled on
        // every appearance.
        Esperar_Estado(0);

    }

    protected override async void OnDisappearing()
    {
        Globales.Add_PIX_Is_Load = false;
        Globales.Boton_ESPERAR = false;

    }


    private void On_Evento_Tapped(object sender, TappedEventArgs args)
    {

        // Sets Globales.Nueva_Venta and hides the amount and code views before closing this modal
        // page; the pop is not awaited.
        Globales.Nueva_Venta = true;
        Adicionar_Valor.IsVisible = false;
        Codigo_PIX.IsVisible = false;
        Barcode_txt.IsVisible = false;
        Navigation.PopModalAsync();
    }

    /// <summary>
    /// Rounds to cents and pads the decimals with the current culture's separator: under pt-BR 5
    /// gives "5,00", 5,5 gives "5,5" + "0".
    /// </summary>
    private string Dobl_2_decimales(double N)
    {

        N = Math.Round(N, 2);

        string mStr = N.ToString();
        // The comma is checked before the dot, so either culture's separator is found; the default
        // ToString adds no group separators.
        int pos = mStr.IndexOf(",");

        if (pos == -1)
        {
            pos = mStr.IndexOf(".");

        }
        if (pos == -1)
        {
            mStr = mStr + System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "00";


        }
        else
        {
            // True only when exactly one digit follows the separator, e.g. "12,3" has length 4 and
            // pos 2, so it becomes "12,30".
            if ((mStr.Length - 2) == pos)
            {
                mStr = mStr + "0";

            }

        }

        return mStr;

    }

    /// <summary>
    /// Same as Dobl_2_decimales, then left-pads with spaces to at least 7 chars, e.g. 5 gives "
    /// 5,00".
    /// </summary>
    private string Dobl_2_decimales_Len_8(double N)
    {

        N = Math.Round(N, 2);

        string mStr = N.ToString();
        int pos = mStr.IndexOf(",");

        if (pos == -1)
        {
            pos = mStr.IndexOf(".");

        }
        if (pos == -1)
        {
            mStr = mStr + System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "00";

        }
        else
        {
            if ((mStr.Length - 2) == pos)
            {
                mStr = mStr + "0";

            }
        }

        while (mStr.Length < 7) mStr = " " + mStr;

        return mStr;

    }

    /// <summary>
    /// Reads a length-prefixed string: the byte at Trama_Pos gives the length, capped at size_of,
    /// and up to that many bytes go into Texto, stopping at a zero byte. It returns the count
    /// before the zero, e.g. [3,'A','B',0] gives "AB" and 2 and moves Trama_Pos by 4; a length of 0
    /// returns 0. It returns -1 whenever Trama_Pos reaches Max_Trama, even right after the last
    /// byte, so a string must not end the frame.
    /// </summary>
    private int Cargar_Str(byte[] Texto, byte[] Trama, ref int Trama_Pos, int Max_Trama, int size_of)
    {
        int i;
        int Len_Texto = -1;
        int Len_trama = Trama[Trama_Pos++];


        if (Trama_Pos >= Max_Trama)
            return -1;


        if (size_of < Len_trama) Len_trama = size_of;

        for (i = 0; i < Len_trama; i++)
        {

            Texto[i] = Trama[Trama_Pos++];

            if (Trama_Pos >= Max_Trama)
                return -1;

            if (Texto[i] == 0)
                break;
            Len_Texto = i;

        }
        return Len_Texto + 1;

    }

    /// <summary>
    /// Joins two bytes little-endian into an int, e.g. 0x34, 0x12 gives 0x1234.
    /// </summary>
    private int CInt_char_2(byte[] Mensaje, int offset)
    {

        int mInt = 0;
        byte mChar1;

        mChar1 = Mensaje[offset];
        mInt = Mensaje[offset + 1];
        mInt = mInt << 8;

        return mChar1 | mInt;
    }

    /// <summary>
    /// Expects a tag byte of 8 and then eight bytes, which BitConverter reads in the platform's
    /// byte order; all nine bytes are then skipped. A short frame or any other tag returns 0
    /// without moving Trama_Pos, so the next read starts at the same byte.
    /// </summary>
    private double Cargar_Str_Dbl(byte[] Trama, ref int Trama_Pos, int Max_Trama)
    {

        double dValue;

        if ((Trama_Pos + 9) > Max_Trama) return 0;
        if (Trama[Trama_Pos] != 8) return 0;

        dValue = BitConverter.ToDouble(Trama, Trama_Pos + 1);

        Trama_Pos = Trama_Pos + 9;

        return dValue;


    }

    /// <summary>
    /// Expects a tag byte of 4 and then four little-endian bytes. A short frame returns 0 with
    /// Trama_Pos unchanged, but a wrong tag still uses up the tag byte before returning 0.
    /// </summary>
    private int Cargar_Str_Int(byte[] Trama, ref int Trama_Pos, int Max_Trama)
    {
        int Byte_1 = 0, Byte_2 = 0, Byte_3 = 0;

        if ((Trama_Pos + 5) > Max_Trama) return 0;
        if (Trama[Trama_Pos++] != 4) return 0;

        byte Byte_0 = Trama[Trama_Pos++];
        Byte_1 = Trama[Trama_Pos++];
        Byte_1 = Byte_1 << 8;

        Byte_2 = Trama[Trama_Pos++];
        Byte_2 = Byte_2 << 16;

        Byte_3 = Trama[Trama_Pos++];
        Byte_3 = Byte_3 << 24;

        return Byte_0 | Byte_1 | Byte_2 | Byte_3;
    }

   /// <summary>
   /// Case 1 sends the amount typed in Adicionar_Valor.
   /// </summary>
   private async void Button_Enviar(object sender, EventArgs e)
    {

        Esperar_Estado(1);

    }

    private async void Button_Copiar(object sender, EventArgs e)
    {
        await Clipboard.Default.SetTextAsync(Codigo_PIX.Text);

    }

    private async void Button_Cancelar(object sender, EventArgs e)
    {


        // Only the ANULAR choice sends case 2; any other answer does nothing.
        if (await DisplayActionSheet("Tem certeza que quer anular o PIX?", "ANULAR", "N o") == "ANULAR")
        {
            Esperar_Estado(2);
        }
       
    }

    /// <summary>
    /// Runs on the UI thread and blocks it with Thread.Sleep while polling Globales.Fn_Respondio,
    /// up to 21 checks of 500 ms, about 10.5 s. Esperar_Estado_Busy drops re-entrant calls, and
    /// every exit path must clear it or the page stops answering.
    /// </summary>
    private void Esperar_Estado(byte Fn_Case)
    {
        if (Esperar_Estado_Busy) return;

        Esperar_Estado_Busy = true;


        int E = 0;
        int i, Len, Len_Trama;

        byte[] Trama_Temp = new byte[200];


        E = 0;
        // The request frame is bytes 5 and 9, then Fn_Case; case 1 adds a length byte and the
        // amount text, one char per byte.
        Trama_Temp[E++] = 5;
        Trama_Temp[E++] = 9;
        Trama_Temp[E++] = Fn_Case;
        if (Fn_Case == 1)
        {
            string mStr = Adicionar_Valor.Text;

            // TryParse uses the current culture, so under pt-BR "10,50" parses. Any positive value
            // passes this check, and the server's reply code 12 reports the minimum.
            if (!double.TryParse(mStr, out double mValor) || mValor <= 0)
            {
                DisplayActionSheet("Deve adicionar um valor minimo de R$1,00", "", "OK");
                Esperar_Estado_Busy = false;
                return;
            }


            // The raw text is sent, not the parsed number.
            Trama_Temp[E++] = (byte)mStr.Length;
            for (i = 0; i < mStr.Length; i++) Trama_Temp[E++] = (byte)mStr[i];


        }



        // The reply is later read from this same shared buffer.
        for (i = 0; i < E; i++) Globales.Fn_Trama[i] = Trama_Temp[i];
        Globales.Fn_Trama_Len = E;


        Globales.Fn_Espero_Fn = 59;

        

        // Both result fields are reset before Fn_Enviar is set, so a stale reply cannot end the
        // wait early.
        Globales.Fn_Encryptada = true;
        Globales.Fn_Respuesta = 0;
        Globales.Fn_Respondio = 0;
        Globales.Fn_Enviar = 1;
        int timeout = 0;
        while (Globales.Fn_Respondio == 0)
        {
            if (timeout > 20)
            {
                DisplayActionSheet("N o foi posible conectar com o servidor", "", "OK");
                Esperar_Estado_Busy = false;
                return;
            }
            System.Threading.Thread.Sleep(500);
            timeout++;

        }



        Len_Trama = Globales.Fn_Trama_Len;
        // Parsing reads a copy, so later writes to Globales.Fn_Trama do not change it.
        byte[] Unidad_Trama = new byte[Globales.Fn_Trama_Len];
        Array.Copy(Globales.Fn_Trama, 0, Unidad_Trama, 0, Len_Trama);

        Cargar.IsVisible = true;

        byte[] Id_QR = new byte[256];
        byte Respuesta = (byte)Globales.Fn_Respuesta;



        E = 0;
        // Reply layout: a status byte (1 shows the cancel button), then balance, PIX amount and
        // fee as tagged doubles, then the length-prefixed PIX code.
        byte Pago = Unidad_Trama[E];
        E++;


        Globales.Abastecer_Saldo = Cargar_Str_Dbl(Unidad_Trama, ref E, Len_Trama);

        double mPixValor = 0;
        double Pix_Comis = 0;

        mPixValor = Cargar_Str_Dbl(Unidad_Trama, ref E, Len_Trama);
        Pix_Comis = Cargar_Str_Dbl(Unidad_Trama, ref E, Len_Trama);

        Saldo_Actual.Text = "Saldo atual R$" + Dobl_2_decimales(Globales.Abastecer_Saldo);
        Adicionar_Valor.Text = Dobl_2_decimales(mPixValor);

       Len = Cargar_Str(Id_QR, Unidad_Trama, ref E, Len_Trama, 255);
        // With no code, or with reply code 12, the page is reset for a new amount; otherwise the
        // code is shown and the amount field is locked.
        if ((Len < 1) || (Respuesta == 12))
        {
            Codigo_PIX.Text = "";
            Barcode_txt.Barcode = "";

            Taixa_txt.Text = "Taixa R$0,00";
            Total_txt.Text = "Total R$0,00";

            Taixa_txt.IsVisible = false;
            Total_txt.IsVisible = false;

            Cargando.IsVisible = false;
            Generar_PIX_Btn.IsVisible = true;

            Adicionar_Valor.IsEnabled = true;

        }
        else
        {

            Codigo_PIX.Text = System.Text.Encoding.ASCII.GetString(Id_QR, 0, Len);
            Barcode_txt.Barcode = Codigo_PIX.Text;

            Taixa_txt.Text = "Taixa R$" + Dobl_2_decimales(Pix_Comis);
            // Total is amount plus fee, e.g. 10 + 0.99 shows "Total R$10,99" under pt-BR.
            Total_txt.Text = "Total R$" + Dobl_2_decimales(mPixValor + Pix_Comis);
       
            Taixa_txt.IsVisible = true;
            Total_txt.IsVisible = true;

            Cargando.IsVisible = true;
            Generar_PIX_Btn.IsVisible= false;

            Adicionar_Valor.IsEnabled = false;

        }

        //Puede eliminar PIX
        if(Pago == 1)
        {
            Cancelar_PIX.IsVisible = true;
        }
        else
        {
            Cancelar_PIX.IsVisible = false;
        }

        //Mensaje de error
        if (Respuesta == 11) DisplayActionSheet("PIX fora do ar, intente mais tarde", "", "OK");
        // Codes 11, 12 and 21 each show a sheet that is not awaited, so the busy flag clears right
        // after.
        if (Respuesta == 12) DisplayActionSheet("Valor minimo R$1,00", "", "OK");
        if (Respuesta == 21) DisplayActionSheet("N o pode eliminar o c digo PIX aguarde m nimo 1 minuto e intente novamente", "", "OK");


        Esperar_Estado_Busy = false;
    }

}
